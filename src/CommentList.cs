/*
 * Builds and maintains the scrollable list of comment views for one DesignInfo. SetDesignInfo must
 * be called first, because it subscribes to the design's list-change event and the other methods
 * read designInfo. PopulateWithComments turns top-level comments into views and nests replies
 * inside each parent's reply section. Scrolling to the end requests the next page through
 * SocialManager.GetComments. When the design later raises its change event, OnCommentListChanged
 * updates the count labels and rebuilds the list if data has grown. bIsRequestRunning blocks
 * overlapping page requests until two seconds after a response.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ArabicSupport;

public class CommentList : MonoBehaviour
{
	#region comment init
	
	public GameObject commentPrefab;
    public GameObject replyPrefab;
	
	public UITable container;	
	#endregion
	

	
	/// <summary>
	/// Holds the views of top-level comments only. Reply views live under each parent's
	/// replySection.
	/// </summary>
	public List<Comment> commentList = new List<Comment>();
	
	[HideInInspector]
	public DesignInfo designInfo;
	
	/// <summary>
	/// Set when a page request starts. It is cleared two seconds after the list changes, or at once
	/// if the object is inactive.
	/// </summary>
	bool bIsRequestRunning = false;
	
	public UIScrollView draggablePanel;
	
	public Transform endLoadingIndicatorAnchor;
	
	
	void OnEnable()
	{
		draggablePanel.onEndReached += OnGalleryEndReached;
	}
	void OnDisable()
	{
		draggablePanel.onEndReached -= OnGalleryEndReached;
	}
	
	/// <summary>
	/// Unsubscribing here stops the design from calling back into a destroyed list.
	/// </summary>
	void OnDestroy()
	{
		DisconnectEvent();
	}
	
	public void ConnectEvent()
	{
		if(designInfo != null)
			designInfo.onCommentListChangedE += new DesignInfo.CommentListChangeHandler(this.OnCommentListChanged);
	}
	public void DisconnectEvent()
	{
		if(designInfo != null)
			designInfo.onCommentListChangedE -= new DesignInfo.CommentListChangeHandler(this.OnCommentListChanged);
	}
	
	/// <summary>
	/// Loads more only when online, with no request running, more comments on the server than
	/// loaded (replies included), and at least one comment loaded. The indicator sits just under
	/// the content. For example, a clip height of 800 and content height of 1200 give
	/// y = 400 - 1200 = -800.
	/// </summary>
	public void OnGalleryEndReached()
	{
		if( !SocialManager.IsConnectedToInternet )
			return;
		
		if( !bIsRequestRunning &&
		    designInfo.comments > designInfo.commentList.Count &&
		    designInfo.commentList.Count > 0 )
		{
			Bounds b = draggablePanel.bounds;
			Vector4 clipRegion = draggablePanel.panel.finalClipRegion;
			
			Vector3 pos = new Vector3(0,clipRegion.w * 0.5f - b.size.y,0);
			
			endLoadingIndicatorAnchor.parent = draggablePanel.transform;
			endLoadingIndicatorAnchor.localPosition = pos;
			endLoadingIndicatorAnchor.gameObject.SetActive(true);
			
			bIsRequestRunning = true;
			
			// The request carries the last loaded id and every loaded id joined by commas, and
			// asks for 10 more. For example, ids 7, 9 and 12 give lastId 12 and "7,9,12".
			var lastId = designInfo.commentList[designInfo.commentList.Count-1].id;
			
			var commentIdsArray = new string[designInfo.commentList.Count];
			
			for(int i=0; i<designInfo.commentList.Count;i++)
				commentIdsArray[i] = designInfo.commentList[i].id.ToString();
			
			var commentIdStr = string.Join(",", commentIdsArray);
			
			SocialManager.Instance.GetComments(designInfo.globalUID,lastId, commentIdStr, 10,HandleSocialEvents.Instance.gameObject);
		}
	}
	
	
	/// <summary>
	/// The old design is unsubscribed before the swap, so only the new design drives this list.
	/// </summary>
	public void SetDesignInfo(DesignInfo design)
	{
		DisconnectEvent();
		designInfo = design;
		UpdateCountLabel();
		ConnectEvent();
	}
	
	
	
	/// <summary>
	/// Destroy only runs at the end of the frame, so each view is first reparented out of its
	/// container. This keeps a Reposition in the same frame from still counting it.
	/// </summary>
	public void Clear()
	{
        foreach (var c in commentList)
        {
            c.transform.parent = c.transform.parent.parent;
            Destroy(c.gameObject);
        }
		
		commentList.Clear();
        HideLoadingIndicator();
	}
	
	/// <summary>
	/// A matching top-level comment is removed from commentList only, and its GameObject is left
	/// alone. A matching reply is removed from its parent's repliesCmntData. The loop breaks right
	/// after a removal, because changing a list during foreach would throw on the next step.
	/// SingleOrDefault throws if two replies share the id.
	/// </summary>
	public void RemoveCommentFromList(int commentId)
	{
        foreach (var c in commentList)
        {
            if (c.commentData.id == commentId)
            {
                commentList.Remove(c);
                break;
            }
            else if (c.commentData.repliesCmntData != null)
            {
                Comment.CommentData childToRemove = c.commentData.repliesCmntData.Where(s => s.id == commentId).SingleOrDefault();
                if (childToRemove != null)
                {
                    int index = c.commentData.repliesCmntData.IndexOf(childToRemove);
                    int count = c.commentData.repliesCmntData.Count;
                    Debug.Log("index = " + index + " count = " + count);
                    // When the last reply is removed, the divider moves to the reply before it.
                    // For example, with 3 replies, removing index 2 turns on the divider of child
                    // 1. With a single reply, the parent's own divider comes back.
                    if (index == count - 1)
                    {
                        if (count == 1)
                            c.horizontalDivider.SetActive(true);
                        else
                            c.replySection.transform.GetChild(count-2).GetComponent<Comment>().horizontalDivider.SetActive(true);
                    }
                    c.commentData.repliesCmntData.Remove(childToRemove);
                    break;
                }
            }                
        }

		
	}
	
	public void PopulateWithComments()
	{
		Clear();
        // Top-level comments have parentId 0 and no parentCommentDataGO.
        var parentComments = designInfo.commentList.Where(s => s.parentId == 0 && s.parentCommentDataGO == null).ToList();
        //children are already in commentlist

        //remove comments with missing parents
        var childComments = designInfo.commentList.Where(s => s.parentId != 0 || s.parentCommentDataGO != null).ToList();
        if (childComments != null && childComments.Count > 0)
        {
            foreach (var c in childComments)
            {
                int i = c.parentId;
                // A reply whose parent id is not loaded is deleted on the server and dropped
                // locally, and the count label is updated. SingleOrDefault throws if two loaded
                // comments share that id.
                Comment.CommentData parentComment = designInfo.commentList.Where(s => s.id == i).SingleOrDefault();
                if (parentComment == null)
                {
                    SocialManager.Instance.DeleteComment(c.id, DesignManager.Instance.selectedDesign.globalUID, HandleSocialEvents.Instance.gameObject);
                    SelectedGalleryItem.Instance.commentList.RemoveCommentFromList(c.id);
                    designInfo.commentList.Remove(c);
                    UpdateCountLabel();
                }
                else
                {
                    if (parentComment.repliesCmntData == null)
                    {
                        parentComment.repliesCmntData = new List<Comment.CommentData>();

                    }
                    // The Contains check keeps repeated rebuilds from adding the same reply twice.
                    if (!parentComment.repliesCmntData.Contains(c))
                    {
                        parentComment.repliesCmntData.Add(c);
                    }
                }
            }
        }

		foreach(var commentData in parentComments)
		{
			GameObject commentItemGO = (GameObject)Instantiate(commentPrefab);
			PopupManager.SetLayer(commentItemGO,gameObject.layer);

			Comment comment = commentItemGO.GetComponent<Comment>();

            //parent comment
			comment.SetCommentData(commentData);

			commentItemGO.transform.parent = container.transform;
			commentItemGO.transform.localPosition = Vector3.zero;
			commentItemGO.transform.localScale = Vector3.one;

            if (commentData.repliesCmntData != null && commentData.repliesCmntData.Count > 0)
            {
                Debug.Log("Comment has " + commentData.repliesCmntData.Count + " replies");
                // A parent with replies hides its own divider. Only the last reply shows one,
                // which closes the group.
                comment.horizontalDivider.SetActive(false);
                for(int i = 0; i < commentData.repliesCmntData.Count; i++)
                { 
                    GameObject compItemGO = comment.replySection;
                    GameObject childCommentItemGO = (GameObject)Instantiate(replyPrefab);
                    PopupManager.SetLayer(childCommentItemGO, gameObject.layer);

                    Comment childComment = childCommentItemGO.GetComponent<Comment>();


                    childComment.SetCommentData(commentData.repliesCmntData[i]);

                    childCommentItemGO.transform.parent = comment.replySection.transform;
                    childCommentItemGO.transform.localPosition = Vector3.zero;
                    childCommentItemGO.transform.localScale = Vector3.one;
                    if (i < commentData.repliesCmntData.Count -1)
                    {
                        childComment.horizontalDivider.SetActive(false);
                    } 
                    else
                    {
                        childComment.horizontalDivider.SetActive(true);
                    }

                    // The reply table is repositioned once, after its last child is added.
                    if (i == commentData.repliesCmntData.Count - 1) //yes, the last child
                    {
                        UITable replySectionUITable = compItemGO.GetComponent<UITable>();

                        replySectionUITable.Reposition();
                    }
                }
            }
				


			
			commentList.Add(comment);
			
		}
		
		// The container is repositioned after all views exist, so the layout is worked out a
		// single time.
		container.Reposition();
		
		if( draggablePanel.verticalScrollBar != null && draggablePanel.verticalScrollBar.enabled)
			draggablePanel.verticalScrollBar.GetComponent<BoxCollider>().enabled = true;
		
		
	}
	/// <summary>
	/// The result is the first comment with the highest like count, since ties keep the earlier
	/// one. An empty list gives null. For example, likes of 3, 5 and 5 return the item at index 1.
	/// </summary>
	public static Comment.CommentData GetMostPopularComment(List<Comment.CommentData> commentList)
	{
		if (commentList.Count == 0)
			return null;
		
		// assume first item is most popular one
		var mostPopularComments = commentList[0];
		
		// check remaining 
		foreach(var commentData in commentList)
		{
			if(commentData.likes > mostPopularComments.likes)
				mostPopularComments = commentData;
		}
		
		return mostPopularComments;
	}
	
	
	/// <summary>
	/// The design's comment count is written to the gallery button label and, when one exists, to
	/// the browser item. The count circle is shown only when the count is above zero.
	/// </summary>
	public void UpdateCountLabel()
	{
		if(designInfo == null)
			return;
		
		SelectedGalleryItem.Instance.commentsButtonLabel.text = designInfo.comments.ToString();
		
		var designBrowserItem = DesignManager.Instance.GetBrowserItemByDesignUid(designInfo.globalUID);
		
		if(designBrowserItem)
		{
			designBrowserItem.labelComments.text = designInfo.comments.ToString();
		}
		
		SelectedGalleryItem.Instance.commentCountCircle.SetActive(designInfo.comments > 0);
		
		
	}
	private void OnCommentListChanged()
	{
		if(designInfo != null)
		{
			UpdateCountLabel();
			
			if(SelectedGalleryItem.Instance.gameObject.activeSelf && 
			   !SelectedGalleryItem.Instance.commentsButton.gameObject.activeSelf &&
			   designInfo.comments > 0)
			{
				SelectedGalleryItem.Instance.commentsButton.gameObject.SetActive(true);
			}
			
			// The list is rebuilt only when it is enabled and the design holds more comments than
			// there are top-level views.
			if(this.enabled && designInfo.commentList.Count > commentList.Count) // new comment added
			{
				PopulateWithComments();
			}
			
			HideLoadingIndicator();
			
			// Unity can start coroutines only on active objects, so an inactive list clears the
			// flag at once.
			if(base.gameObject.activeInHierarchy == true)
			{
				StartCoroutine(RequestFinished());
			}
			else
			{
				bIsRequestRunning = false;
			}
		}
	}
	
	IEnumerator RequestFinished()
	{
		yield return new WaitForSeconds(2.0f);
		bIsRequestRunning = false;
	}
	
	/// <summary>
	/// The indicator is moved back under the scroll view's parent before it is hidden, which undoes
	/// the reparenting done in OnGalleryEndReached.
	/// </summary>
	public void HideLoadingIndicator()
	{
		if(endLoadingIndicatorAnchor.gameObject.activeSelf)
		{
			endLoadingIndicatorAnchor.parent = draggablePanel.transform.parent;
			endLoadingIndicatorAnchor.gameObject.SetActive(false);
		}
	}
	
	public void ShowMainLoadingIndicator()
	{
	}
}
