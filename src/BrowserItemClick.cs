/*
 * Drives one gallery tile for a design. SetDesignInfo binds a DesignInfo and subscribes to its
 * change event. RefreshDesignInfo fills the labels and icons, then either applies the thumbnail
 * through OnImageReceived or shows a loading indicator until that method runs. OnImageReceived
 * crops the texture into the picture widget, reveals the body with a punch-scale animation and
 * updates the central preview when this tile is selected. OnClick sends the click to competition
 * screens when they are active; otherwise it counts a view and calls SelectDesign. Clear and
 * ResetImage return the tile to an empty loading state.
 */
using UnityEngine;
using SmartLocalization;
using System;
using ArabicSupport;

public class BrowserItemClick : MonoBehaviour 
{
	/// <summary>
	/// Null means the tile is empty, as after Clear. OnEnable, OnClick, SelectDesign,
	/// OnImageReceived and OnDesignChanged check for null; the like, refresh and comment methods
	/// expect it to be set.
	/// </summary>
	[HideInInspector] public DesignInfo designInfo;
	public int galleryIndex;
	/// <summary>
	/// When true, OnClick flags SelectedGalleryItem.fromChallengePolaroid, and SelectDesign also
	/// leaves the editor and hides the challenge screen.
	/// </summary>
	public bool isPolaroid;
	public GameObject loadingParent;
	public GameObject bodyParent;
	public UISprite background;
	public UIButtonSelectable selectableButton;
	public UITexture designPicture;
	public UILabel labelAuthor;
	public UILabel labelTitle;
	public UILabel labelDescription;
	public UILabel labelLikes;
	public UILabel labelViews;
	public UILabel labelComments;
	public UISprite spriteEditable;
	public UISprite spriteShared;
	public UISprite spriteComments;
	public GameObject winnerRibbonObject;
	/// <summary>
	/// Selects the 2.08 zoom factor used for the UV crop in OnImageReceived.
	/// </summary>
	public bool inShapeExplorer;
	public GameObject noResultObject;
	public GameObject remixObject;
	public UISprite heartSprite;
	/// <summary>
	/// Flipped by SelectOrDeselect; OnImageReceived reads it to decide whether the central preview
	/// also needs refreshing.
	/// </summary>
	[HideInInspector] public bool isSelected;
	public LoadingIndicator loadingIndicator;

	/// <summary>
	/// The particle spawned when liking; it is destroyed on unlike or in Clear.
	/// </summary>
	private GameObject _heartParticle;

	// check to refresh the image in case there's a thread waiting on us after a dropped internet connection
	private void OnEnable()
	{
		if(designInfo != null)
		{
			Texture2D image = designInfo.GetThumbnailSnapshot();
			// The thumbnail may have arrived while the tile was disabled, so a snapshot that
			// differs from the displayed texture is re-applied.
			if(image != null && designPicture.mainTexture != image)
			{
				OnImageReceived();
			}
		}
	}

	private void OnDisable()
	{

	}

	private void OnDestroy()
	{
		// Removes the subscription so the DesignInfo event no longer calls OnDesignChanged on a
		// destroyed tile.
		if(designInfo != null)
			designInfo.onDesignChangedE -= OnDesignChanged;
	}
	
	public void LikeUnlikeButtonClicked(UISprite btn)
	{
		// The heart and count update immediately from the current isLikedByMe and likes;
		// designInfo itself is not changed here, and EventManager.LikeOrUnlikeDesign carries the
		// actual like.
		bool isLiking = !designInfo.isLikedByMe;
		btn.spriteName = isLiking ? "MAK_Heart Solid" : "MAK_Heart Outline";
		if(isLiking)
		{
			_heartParticle = NGUITools.AddChild(heartSprite.gameObject, DesignManager.Instance.heartParticlePrefab);
		}
		else if(_heartParticle != null)
		{
			Destroy(_heartParticle);
		}

		// With 5 likes, liking shows 6 and unliking shows 4; unliking at 0 stays at 0 rather than
		// going negative.
		int intendedNewTotalLikes = isLiking ? (designInfo.likes + 1) : designInfo.likes > 0 ? designInfo.likes-1 : 0;
		labelLikes.text = intendedNewTotalLikes.ToString();
		EventManager.LikeOrUnlikeDesign(designInfo);
	}

	public void SelectOrDeselect()
	{
		isSelected = !isSelected;
		if(selectableButton != null) selectableButton.ChangeSelection(isSelected);
	}

	public void OnClick()
	{
		// zone channel
		if(Competition.Instance != null)
		{
			// With the zone panel open, the design opens on the competition entry page, and the
			// return skips view counting and SelectDesign. selectedDesign is assigned even when
			// designInfo is null, but the page opens only for a real design.
			if(Competition.Instance.zonePanel.activeSelf) // in the zone and need to check if we are allowed to open competition panel
			{
				Competition.Instance.goBackToZone = true;
				Competition.Instance.DisplayCompetitionZone(false,false,true);
		 		
				DesignManager.Instance.selectedDesign = designInfo;
		 		if(designInfo != null)
		 		{
		 			Competition.Instance.SetDesignOnCompetitionEntryPage(DesignManager.Instance.selectedDesign);
		 			// tidy up
						EventManager.EnableHomeScreenCameras(false,false,false);
			 			Competition.Instance.ToggleCompetitionEntryPage(true);	
		 		}
		 		return;
			}
			else if(DesignManager.Instance.currentModule == EnuDesignType.Competition)
			{
				// In the Competition module the click opens the entry in the editor instead of the
				// gallery flow.
				DesignManager.Instance.selectedDesign = designInfo;
				Competition.Instance.GoToEditorAndViewEntry();
				return;
			}
		}
		
		// non-zone (normal channel)
		if(designInfo != null && 
		   designInfo.authorID != 0 && 
		   designInfo.authorID != SocialManager.Instance.m_nUserID &&		
		   designInfo.authorID != SocialManager.Instance.m_nDefaultUserID &&
		   SocialManager.IsConnectedToInternet &&
		   !HandleSocialEvents.Instance.designsViewed.Contains( designInfo.globalUID ) )
		{
			// boost view count
			designInfo.views++;
			// A view counts only for another user's design (author not 0, not the current or
			// default user), only while online, and only the first time its globalUID is clicked,
			// as tracked in designsViewed. The label is raised locally and IncrementViewCount
			// sends the increment.
			labelViews.text = ((designInfo.views).ToString());
			// update db only once per user per design
			HandleSocialEvents.Instance.designsViewed.Add( designInfo.globalUID );
			SocialManager.Instance.IncrementViewCount( designInfo.globalUID );
			// tracking
			if( isPolaroid )
				SelectedGalleryItem.Instance.fromChallengePolaroid = true;
			
			SocialManager.Instance.LogAnalyticsEvent("Gallery", "Select design", designInfo.globalUID+" : "+designInfo.title);
		}
		SelectDesign();
	}

	public void CommentOnDesign()
	{
		SocialManager.Instance.LogAnalyticsEvent("Gallery", "pressed comment on challenge polaroid", designInfo.globalUID+" : "+designInfo.title);
		// OnClick runs first so the design is selected and its view counted before the comments
		// panel opens.
		OnClick();
		SelectedGalleryItem.Instance.ShowCommentsPanel();
		SelectedGalleryItem.Instance.AddComment(null);
	}

	public void SelectDesign()
	{
		if(designInfo == null) return;
		DesignManager.Instance.SetCurrentGalleryItem(gameObject);

	    if (isPolaroid)
	    {
		    // cameThroughChallenge is forced true only for the duration of these calls and then
		    // restored, so they see the flag without it staying set.
		    bool prevEntry = ChallengeManager.Instance.cameThroughChallenge; 
	      ChallengeManager.Instance.cameThroughChallenge = true;
	      DesignManager.Instance.LeaveEditor(false, false);
	      ChallengeManager.Instance.HideChallengeScreen();
	      EventManager.EnableHomeScreenCameras(false, false, false);
	      UserSettings.Instance.profileButtonRoot.SetActive(true);
	      ChallengeManager.Instance.cameThroughChallenge = prevEntry; 
	    }
	}

	public void OnImageReceived()
	{
		// arrives either from load design, or on the webplayer from a backup system to reattempt loading of thumbnails
		if(designInfo != null)
		{
			Texture2D image = designInfo.GetThumbnailSnapshot();
			
			if(image != null)
			{
				designPicture.mainTexture = image;

				designPicture.name = "Picture size: "+designPicture.mainTexture.width+"x"+designPicture.mainTexture.height;
				
				// The crop shows the widget's pixel size out of the texture, centred. For a
				// 200-wide widget and a 400-wide texture at zoom 1, x is 0.5 and the rect starts
				// at 0.25. At zoom 2.08, x is 1.04 and the start is -0.02.
				float zoom = inShapeExplorer ? 2.08f : 1f;
				float x = zoom * designPicture.width / designPicture.mainTexture.width;
				float y = zoom * designPicture.height / designPicture.mainTexture.height;
				designPicture.uvRect = new Rect(0.5f*(1f - x), 0.5f*(1f - y), x, y);
			}

			// The indicator is hidden even when no snapshot was found.
			if(loadingIndicator)
				loadingIndicator.gameObject.SetActive(false);

			if(isSelected) 
			{
				// if this is the currently selected design, then refresh the center preview too (so will place the image if the center preview is already on)
				if(SelectedGalleryItem.Instance.gameObject.activeSelf)
				{
					// Passes true when either the full snapshot or the thumbnail exists.
					SelectedGalleryItem.Instance.RefreshDesignImage((designInfo.snapshotTexture != null || image != null));
				}
				else
				{
					SelectedGalleryItem.Instance.HideLoadingIndicator();
				}
			}

			// Any non-empty status shows the ribbon: "winner" picks the winner sprite and every
			// other value picks runner-up. The ribbon isn't hidden here, only in Clear.
			if(winnerRibbonObject != null && designInfo.competitionStatus != string.Empty)
			{
				winnerRibbonObject.SetActive(true);
				winnerRibbonObject.GetComponent<UISprite>().spriteName = designInfo.competitionStatus == "winner" ?  "MAK_Gallery - Winner" : "MAK_Gallery - Runner Up";
			}

			if(bodyParent != null)
			{
				// loadingParent must be assigned whenever bodyParent is.
				loadingParent.SetActive(false);
				bodyParent.SetActive(true);
				iTween.PunchScale(bodyParent, iTween.Hash("amount", Vector3.one*0.2f, "time", 1f));
			}
		}
	}

	public void SetDesignInfo(DesignInfo canvasInfo)
	{
		// note - this has a delay before the image arrives
		designInfo = canvasInfo;
		// Only binds and subscribes; the image arrives later, and RefreshDesignInfo has to run to
		// fill the tile.
		designInfo.onDesignChangedE += OnDesignChanged;
	}

	public void RefreshDesignInfo(bool ignoreImages=false)
	{
		if(labelTitle)
		{
			// An empty title falls back to the localized default text.
			string titleText = (designInfo.title == string.Empty? LanguageManager.Instance.GetTextValue("DetailsPanel31") : designInfo.title);
			
			// format for Arabic text that NGUI doesn't support (Arabic as language, or with arabic characters)
			if(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" || SL_NGUIInput.HasArabicCharacters(titleText))
				labelTitle.text = ArabicFixer.Fix(titleText, false, false);
			else
				labelTitle.text = titleText;


			// tweener for long titles
			TweenPosition tween = labelTitle.GetComponent<TweenPosition>();
			if(tween != null)
			{
				int width = labelTitle.width;
				UIPanel panel = labelTitle.transform.parent.GetComponent<UIPanel>();

				// Long text scrolls. A 300-wide label in a 200-wide panel exceeds 190, so to.x
				// becomes -(100)-20 = -120 and duration 120/6 = 20, a constant speed of 6 units
				// per second.
				if( width > panel.width - 10 ) // small buffer
				{
					if(!tween.enabled) tween.enabled = true;
					
					tween.to.x = -(width - panel.width) - 20;
					// to.x is negative here, so the duration uses its magnitude.
					tween.duration = Mathf.Abs(tween.to.x) / 6; // same speed in each direction;
					
					tween.PlayForward();
				}
				else
				{
					if(tween.enabled)
					{	
						tween.enabled = false;
						// The title resets to the origin, while the author label below keeps its
						// y.
						labelTitle.transform.localPosition = Vector3.zero;
					}
				}
			}

		}
		if(labelAuthor != null)
		{
			labelAuthor.text = "by "+designInfo.authorName;
			
			// tweener for long author names
			TweenPosition tween = labelAuthor.GetComponent<TweenPosition>();
			if(tween != null)
			{
				int width = labelAuthor.width;
				UIPanel panel = labelAuthor.transform.parent.GetComponent<UIPanel>();
				
				if( width > panel.width - 10 ) // small buffer
				{
					if(!tween.enabled) tween.enabled = true;
					
					tween.to.x = -(width - panel.width) - 20;
					tween.duration = Mathf.Abs(tween.to.x) / 6; // same speed in each direction;
					
					tween.PlayForward();
				}
				else
				{
					if(tween.enabled)
					{	
						tween.enabled = false;
						labelAuthor.transform.localPosition = new Vector3(0f, labelAuthor.transform.localPosition.y,0f);
					}
				}
			}
		}

		if(labelLikes != null) labelLikes.text = (designInfo.likes).ToString();
		if(labelViews != null) labelViews.text = (designInfo.views).ToString();
		if(labelComments != null) 
		{
			labelComments.text = (designInfo.comments).ToString();
			labelComments.enabled = (designInfo.comments > 0);
		}
		// The edit icon shows for authorID 0, the current or default user's designs, or
		// customisable designs, the same author checks OnClick uses to skip view counting.
		if(spriteEditable != null) spriteEditable.enabled = (designInfo.authorID == 0 || designInfo.authorID == SocialManager.Instance.m_nUserID || designInfo.authorID == SocialManager.Instance.m_nDefaultUserID || designInfo.isCustomisable);
		if(spriteShared != null) spriteShared.enabled = designInfo.isShared;
		if(spriteComments != null) spriteComments.enabled = designInfo.comments > 0;
		// The remix marker appears when the design has a parent UID.
		if(remixObject != null) remixObject.SetActive(designInfo.parentUID != string.Empty);
		if(heartSprite) heartSprite.spriteName = designInfo.isLikedByMe ? "MAK_Heart Solid" : "MAK_Heart Outline";

		if(!ignoreImages) // ignore images sometimes you only want to update text.
		{
			// If a thumbnail is already loaded it is applied now; otherwise, if a URL exists, a
			// loader is shown. With neither, the picture is left untouched.
			if(designInfo.snapshotThumbnail != null)
			{
				OnImageReceived();
			}
			else if(designInfo.thumbnailUrl != string.Empty)
			{
				if(loadingIndicator != null)
				{
					loadingIndicator.gameObject.SetActive(true);
				}
				else
				{
					// The indicator is created once and kept in the field, so later refreshes only
					// reactivate it.
					loadingIndicator = PopupManager.CreateLoadingIndicator(designPicture.transform.parent.gameObject).GetComponent<LoadingIndicator>();
					loadingIndicator.SetSize(designPicture.transform.localScale);
					
					// loading indicator is created separately from the script into a UI panel, so place it over the picture here.
					loadingIndicator.transform.localPosition = new Vector3(designPicture.transform.localPosition.x,designPicture.transform.localPosition.y,loadingIndicator.transform.localPosition.z);
				
					// 	forward on to us
					loadingIndicator.forwardEvents.onHover = true;	
					loadingIndicator.forwardEvents.onPress = true;
					// Hover and press events on the indicator are forwarded to this tile, so the
					// covered picture still reacts.
					loadingIndicator.forwardEvents.target = gameObject;
				}
			}
		}
	}

	//----------------------------------------------------------------------------------
	
	private void OnDesignChanged()
	{
		if(designInfo != null)
		{
			RefreshDesignInfo(false);
			
			// The central panel updates only when it is visible and showing this very DesignInfo
			// instance.
			if( ReferenceEquals(DesignManager.Instance.selectedDesign, designInfo) && SelectedGalleryItem.Instance.gameObject.activeSelf) 
				SelectedGalleryItem.Instance.UpdateInfo();
		}
	}
	
	
	//----------------------------------------------------------------------------------
	
	public void Clear(bool showLoadingIndicator)
	{
		// ResetImage runs before designInfo is cleared because it uses designInfo to free
		// textures.
		ResetImage();
		
		winnerRibbonObject.SetActive(false);
		remixObject.SetActive(false);
		heartSprite.spriteName = "MAK_Heart Outline";
		
		labelTitle.text =  string.Empty;
		labelAuthor.text = string.Empty;
		labelLikes.text =  string.Empty;
		labelViews.text = string.Empty;
		labelComments.text =  string.Empty;

		designInfo = null;

		if(_heartParticle != null)
		{
			Destroy(_heartParticle);
		}
		
		// Requires loadingIndicator to exist when showLoadingIndicator is true.
		if(showLoadingIndicator)
			loadingIndicator.gameObject.SetActive(true);
		
		
		// base is hidden until image loaded.
		if(bodyParent != null)
		{
			// Stops any punch-scale animation and resets the scale, so the next reveal starts from
			// 1.
			iTween.Stop(bodyParent);
			bodyParent.transform.localScale = Vector3.one;
			bodyParent.SetActive(false);
			loadingParent.SetActive(true);
		}
		
	}

	public void ResetImage()
	{
		
		// Textures are freed only on low-memory devices; otherwise the design keeps them and only
		// the widget reference is dropped.
		if(designInfo != null && PerfManager.Instance != null && PerfManager.Instance.IsLowMemoryDevice())
		{
			designInfo.DestroyTextures(false);
		}
		
		designPicture.mainTexture = null;
	}


}
