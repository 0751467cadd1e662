/*
 * Shows one comment or reply in the UI and keeps it in sync with its data object. CommentData
 * holds a comment's fields and raises a change event. SetCommentData fills in the picture, author,
 * text, reshaping it when it is Persian or Arabic, and the date. It then calls
 * OnCommentDataChanged, which refreshes the like count, the like button, the reply colour and the
 * delete and edit controls. The component also subscribes to the data's event so later raises
 * refresh the view. SubmitCommentUpdate sends the owner's edited text to the server, or deletes
 * the comment when the text is empty.
 */
using UnityEngine;
using ArabicSupport;
using SmartLocalization;
using System.Collections.Generic;
using System;

public class Comment : MonoBehaviour
{
	/// <summary>
	/// Plain data for one comment. Views listen to onCommentDataChangedE, and OnCommentDataChanged
	/// raises it after fields change.
	/// </summary>
	public class CommentData
	{
		public int id;
		public string text;
		public int userId;
		public string userName;
		public string userPictureUrl;
		public DateTime date;
		public int likes;
		public int dislikes;
		public short myRate;
		public string languageCode;
		/// <summary>
		/// Zero marks a top-level comment. Together with parentCommentDataGO, it decides whether
		/// the comment is drawn as a reply.
		/// </summary>
		public int parentId;
		/// <summary>
		/// Replies attached to this comment. It stays null until CommentList.PopulateWithComments
		/// links children to it.
		/// </summary>
		public List<CommentData> repliesCmntData;
		public GameObject parentCommentDataGO;
		/// <summary>
		/// While true, RefreshSelectableButtons disables the like button.
		/// </summary>
		public bool isRateRequestRunning;

		public delegate void CommentDataChangeHandler();
		public event CommentDataChangeHandler onCommentDataChangedE;

		public CommentData() {}

		public CommentData( int nID, string sText, int nUserId, string sUserName, string sUserPictureUrl,
		                    DateTime oDate, int nLikes, int nDislikes, short nMyRate, string sLanguageCode)
		{
			this.id = nID;
			this.text = sText;
			this.userId = nUserId;
			this.userName = sUserName;
			this.userPictureUrl = sUserPictureUrl;
			this.date = oDate;
			this.likes = nLikes;
			this.dislikes = nDislikes;
			this.myRate = nMyRate;
			this.languageCode = sLanguageCode;
		}

		public CommentData( int nID, string sText, int nUserId, string sUserName, string sUserPictureUrl,
		                    DateTime oDate, int nLikes, int nDislikes, short nMyRate, string sLanguageCode, int _parentId)
		{
			id = nID;
			text = sText;
			userId = nUserId;
			userName = sUserName;
			userPictureUrl = sUserPictureUrl;
			date = oDate;
			likes = nLikes;
			dislikes = nDislikes;
			myRate = nMyRate;
			languageCode = sLanguageCode;
			parentId = _parentId;
		}

		public void OnCommentDataChanged()
		{
			if (onCommentDataChangedE != null)
				onCommentDataChangedE();
		}
	}

	public static class Date
    {
        /// <summary>
        /// The time is measured against DateTime.UtcNow, so datetime is expected in UTC. The tests
        /// run from years (Days / 365) down to 30-day months, 7-day weeks, days, hours and minutes,
        /// and the first match wins. For example, 20 days gives week = 2, so "2 weeks ago". Also,
        /// 364 days gives month = 12, so "12 months ago".
        /// </summary>
        public static string GetElapsedTime(DateTime datetime)
		{
            TimeSpan ts = DateTime.UtcNow.Subtract(datetime);

			int year = ts.Days / 365;
			int month = ts.Days / 30;
			int week = ts.Days / 7;
			
			if(year == 1)
			{
				return "A year ago";
			}
			else if(year > 1)
			{
				// An exact multiple of 365 days drops the "About" prefix. For example, 730 days
				// gives "2 years ago", while 800 days (800 % 365 = 70) gives "About 2 years ago".
				if( (ts.Days % 365) == 0 )
				{
					return ((int)(ts.TotalDays / 365)) + " years ago";
				}
				else
				{
					return "About " + (int)(ts.TotalDays / 365) + " years ago";
				}
			}
			else if(month == 1)
			{
				return "A month ago";
			}
			else if(month > 1 )
			{
				return month + " months ago";
			}
			else if(week == 1)
			{
				return "A week ago";
			}
			else if( week > 1)
			{
				return week + " weeks ago";
			}
			else if(ts.Days == 1)
			{
				return "Yesterday";
			}
			else if(ts.Days > 1 )
			{
				return ts.Days + " days ago";
			}
			else if( ts.Hours == 1)
			{
				return "An hour ago";
			}
			else if(ts.Hours > 1 && ts.Hours <= 24)
			{
				return ts.Hours + " hours ago";
			}
			else if(ts.Minutes == 1)
			{
				return "About a minute ago";
			}
            else if (ts.Minutes == 0)
				return "Less than a minute ago";
            else
                return ts.Minutes + " minutes ago";
		}
    }

	#region public variables
	
	[Header("Pics")]
	public GameObject heroPicLoadingIndicator;
	public UITexture				userPicture;
	[Header("Labels")]
	public UILabel					userName;
	public UILabel					date;
	public UILabel					authorLabel;
	[Space(5)]
	public UIInput					commentInput;
	[Space(5)]
	public UILabel					likesLabel;
	[Space(10)]
	public UIButtonSelectable		likeButton;
	[Header("Dividers")]
    public GameObject horizontalDivider;
	public GameObject verticalDivider;
	[Space(10)]
	[Header("Pems and Buttons")]
	public GameObject deleteButton;
    public GameObject replyButton;
    public GameObject replySection;
    [Space(5)]
    public UISprite messageBG;
    public UISprite pencil;
    public Color ourReplyColor;
    public Color othersReplyColor;
	
	[HideInInspector]
	public CommentData commentData;

	#endregion
	
	// Use this for initialization
	void Start ()
	{
	}
	
	/// <summary>
	/// When the component is re-enabled, it subscribes again to the data's change event. OnDisable
	/// removes one such subscription.
	/// </summary>
	void OnEnable()
	{
		if(commentData != null)
			commentData.onCommentDataChangedE += new CommentData.CommentDataChangeHandler(this.OnCommentDataChanged);
	}
	
	void OnDisable()
	{
		if(commentData != null)
			commentData.onCommentDataChangedE -= new CommentData.CommentDataChangeHandler(this.OnCommentDataChanged);
	}

	/// <summary>
	/// Fill the Comment background with textData and commentOwnner info
	/// </summary>
	/// <param name="newData">New data.</param>
	public void SetCommentData(CommentData newData)
	{
		commentData = newData;

		// Only URLs that exist and do not contain "atlas" are loaded as pictures. Anything else
		// falls back to the bundled default thumbnail.
		if(commentData.userPictureUrl != null && !(commentData.userPictureUrl.Contains("atlas")))
		{
			// The current user's own picture is reused from the hero renderer instead of being
			// downloaded.
			if(commentData.userId == SocialManager.Instance.m_nUserID)
			{
				heroPicLoadingIndicator.SetActive(false);
				userPicture.mainTexture = UserSettings.Instance.heroPictureRenderer.sharedMaterial.mainTexture;
			}
			else
			{
				userPicture.mainTexture = SelectedGalleryItem.Instance.FindUserPicture(commentData.userId);
				
				// A cached picture for this user is used when SelectedGalleryItem has one.
				// Otherwise the picture is fetched from the application server address plus the
				// relative URL, with the loading indicator shown.
				if(userPicture.mainTexture == null)
				{
					if(heroPicLoadingIndicator)
					{
						heroPicLoadingIndicator.SetActive(true);
					}
					SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetUserPicture(

						SocialManager.Instance.m_sApplicationServerAddress + commentData.userPictureUrl,
						null, userPicture,true,null));
				}
			}
		}
		else
		{
			heroPicLoadingIndicator.SetActive(false);
			userPicture.mainTexture = Resources.Load("default_hero_pics/thumb") as Texture2D;
		}

		authorLabel.text = newData.userName + ":";
		
		// Persian or Arabic text is shown reshaped by ArabicFixer. The unreshaped text is kept in
		// textBeforeFixes, which SubmitCommentUpdate later sends to the server.
		if(newData.languageCode == "fa-IR" || SL_NGUIInput.HasArabicCharacters(newData.text) )
		{
			SL_NGUIInput slInput = commentInput.GetComponentInChildren<SL_NGUIInput>();
			slInput.textBeforeFixes = newData.text;
		    commentInput.value = ArabicFixer.Fix(newData.text,false,false);
		}
		else
		{
			commentInput.value = newData.text;
		}
		
		date.text = SelectedGalleryItem.Instance.GetRelativeTimespan(newData.date, false);
		
		// The view is refreshed right away, so it does not wait for the first change event.
		OnCommentDataChanged();
		
		commentData.onCommentDataChangedE += new CommentData.CommentDataChangeHandler(this.OnCommentDataChanged);
	}



	/// <summary>
	/// The like button and like count are refreshed from the data first. The design's author, or
	/// the comment's writer, gets the delete button and the own-reply colour. Everyone else gets
	/// the other reply colour. In that case, the like button and label are shifted along x by the
	/// distance to the delete button. For example, with the delete button at x = 200 and the like
	/// button at x = 150, both move by 50.
	/// </summary>
	public void OnCommentDataChanged()
	{
		if(commentData == null)
			return;
		
		likesLabel.text = commentData.likes.ToString();
		RefreshSelectableButtons();
		
		if (commentData.myRate > 0)
			likeButton.ChangeSelection(true);
		else
			likeButton.ChangeSelection(false);
		
		if( DesignManager.Instance.selectedDesign.authorID == SocialManager.Instance.m_nUserID ||
		    commentData.userId == SocialManager.Instance.m_nUserID )
		{
            if (commentData.parentId != 0 || commentData.parentCommentDataGO != null)
            {
                // our reply
                messageBG.color = ourReplyColor;
            }

            if (pencil)
                pencil.gameObject.SetActive(commentData.userId == SocialManager.Instance.m_nUserID);

			deleteButton.SetActive(true);
			// Removing the handler before adding it keeps one DeleteComment handler on the button
			// across repeated refreshes.
			UIEventListener.Get(deleteButton).onClick -= SelectedGalleryItem.Instance.DeleteComment;
			UIEventListener.Get(deleteButton).onClick += SelectedGalleryItem.Instance.DeleteComment;
		}
		else
		{
            if (commentData.parentId != 0 || commentData.parentCommentDataGO != null)
            {
                // others' reply
                messageBG.color = othersReplyColor;
            }

            float diff = deleteButton.transform.localPosition.x - likeButton.transform.localPosition.x;
            likeButton.transform.localPosition = likeButton.transform.localPosition + new Vector3(diff, 0, 0);
            likesLabel.transform.localPosition = likesLabel.transform.localPosition + new Vector3(diff, 0, 0);
		}

		// Only the comment's writer can edit it. Enabling the collider makes the input clickable.
		bool commentCanBeUpdated = (commentData.userId == SocialManager.Instance.m_nUserID);
		if (commentCanBeUpdated)
		{
			commentInput.GetComponent<BoxCollider>().enabled = true;
			// The submit handler is added only when the list is empty, so repeated refreshes do
			// not stack handlers.
			if (commentInput.onSubmit.Count == 0)
			{
				commentInput.onSubmit.Add(new EventDelegate(SubmitCommentUpdate));

			}
		}
	}

	public void SubmitCommentUpdate()
	{
		UIInput.selection.isSelected = false;
		
		SL_NGUIInput slInput = commentInput.gameObject.GetComponent<SL_NGUIInput>();
		
		// The raw text is read instead of commentInput.value, because the displayed value may be
		// reshaped.
		string commentText = slInput.textBeforeFixes;
		
		// An empty edit deletes the comment instead of updating it.
		if(commentText == string.Empty)
		{
			SelectedGalleryItem.Instance.DeleteComment(this.gameObject);
		}
		else
		{
			SocialManager.Instance.UpdateComment(commentData.id, commentText, HandleSocialEvents.Instance.gameObject);
			
			// When this is the featured comment, its label is updated locally and reshaped by the
			// same rule used for display, based on the current culture or the presence of Arabic
			// characters.
			if(commentData.id == SelectedGalleryItem.Instance.featuredCommentId) // just mirror it
			{
				if(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" ||
				   SL_NGUIInput.HasArabicCharacters(commentText) )
				{
					commentText = ArabicFixer.Fix(commentText,false,false);
				}
				
				SelectedGalleryItem.Instance.featuredCommentText.text = commentText;
			}
		
			SocialManager.Instance.LogAnalyticsEvent("Gallery","Updated existing comment",string.Empty);	
		}
	}
	
	/// <summary>
	/// The like button stays disabled while a rating request for this comment is running.
	/// </summary>
	public void RefreshSelectableButtons()
	{
		//Like
		if(commentData.isRateRequestRunning)
		{
			likeButton.isEnabled = false;
		}
		else
		{
			likeButton.isEnabled = true;
		}
	}

    public void OnButtonReplyClicked()
    {
        replySection.SetActive(true);
    }
}
