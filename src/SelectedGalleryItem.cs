/*
 * Runs the detail panel for the design held in DesignManager.Instance.selectedDesign. Awake
 * publishes the singleton Instance, wires the author and parent labels and builds an eight-slot
 * photo strip. UpdateInfo then fills titles, author picture, the "from" parent line, cost slider,
 * counters and owner-only buttons, and RefreshLocalizableTexts and RefreshSelectableButtons run
 * again whenever the language changes. Comments use a panel built from a prefab on first use:
 * AddComment opens an input row, SubmitComment inserts the comment locally and sends it through
 * SocialManager, and DeleteComment removes it. Purchases go through a two-step yes/no flow tracked
 * by purchaseQuestionActive and editQuestionActive, and server requests are given
 * HandleSocialEvents.Instance.gameObject as their receiver.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ArabicSupport;
using SmartLocalization;

/// <summary>
/// One instance is reachable through the static Instance, which Awake sets and OnDestroy clears.
/// Most methods read the design to show from DesignManager.Instance.selectedDesign rather than
/// taking it as an argument, so that must be set before UpdateInfo or any refresh runs.
/// </summary>
public class SelectedGalleryItem : MonoBehaviour
{
	//UI references
	public Transform selectdItemBackground;
	public UILabel titleLabel;
	public UILabel authorLabel;
	public GameObject authorPictureLoadingIndicator;
	public Renderer authorPicRenderer;
	public UILabel creationDateLabel;
	
	//Area variables;
	public List<PhotoSelector> galleryItems = new List<PhotoSelector>();
	public GameObject duplicateButton;
	
	//Other
	public UIInput mineDescriptionInput;
	public UILabel notMineDescriptionLabel;
	public GameObject costHinge;
	public UILabel costLabel;
	public GameObject costExtensionObject;
	public UISlider costSlider;
	public UISprite costNotForSaleSprite;
	public GameObject costFreeObject;
	public UISprite editIconSprite;
	public GameObject itemHinge;
	public GameObject editableIcons;
	
	//Buttons variables
	public Collider purchaseDesignCollider;
	public GameObject yesNoPanel;
	public GameObject descriptionPanel;
	public int descriptionLabelShift;
	public GameObject titleTextbox;
	public Transform commentsPanelParent;
	
	//Social area
	public UILabel viewsLabel;
	public UILabel likesLabel;
	public UILabel favoriteLabel;
	
	/// <summary>
	/// Holds the id of the comment ShowTopComment last picked as the most popular one for the
	/// featured line.
	/// </summary>
	public int featuredCommentId;
	public UILabel featuredCommentText;
	public GameObject featuredCommentPicture;
	
	public GameObject dynamicCommentPrefab;
	/// <summary>
	/// Non-null only while a new-comment input row exists. AddComment returns early while it is
	/// set, so at most one row exists at a time, and CancelComment destroys the row and sets this
	/// back to null.
	/// </summary>
	public GameObject dynamicCommentObj;
	public Vector3 dynamicCommentLocalPosition;
	/// <summary>
	/// While the input row is open, AddComment moves the comments panel down by this amount and
	/// shrinks its clip height by the same amount. CancelComment undoes both from the values saved
	/// in CreateCommentsPanel.
	/// </summary>
	public float dynamicCommentHeight;
	public float replyCommentYOffset;
	
	/// <summary>
	/// Set only in Awake, and not at all in the two early-return scenes, so other code must allow
	/// it to be null there.
	/// </summary>
	public static SelectedGalleryItem Instance;

	public UITexture designImage;
	public GameObject photoPrefab;
	public UIGrid photoGalleryGrid;
	public UIScrollView photoGalleryPanel;
	/// <summary>
	/// Written by ShowOrHideRemoveButtons when it changes at least one slot's remove button.
	/// </summary>
	[HideInInspector] public bool areRemoveButtonsVisible = false;
	/// <summary>
	/// Cleared when a photo page comes back with fewer than loadedPhotosLimit photos, which stops
	/// OnGalleryEndReached from asking for more. ResetPhotoGallery sets it back to true for the
	/// next design.
	/// </summary>
	[HideInInspector] public bool lastSearchSucceed = true;
	/// <summary>
	/// Page size for photo requests. UpdatePhotoGallery compares a page's count with it, and
	/// OnGalleryEndReached asks the server for this many.
	/// </summary>
	[HideInInspector] public int loadedPhotosLimit = 6;
	public Transform endLoadingIndicatorAnchor;
	/// <summary>
	/// Set when OnGalleryEndReached sends a photo request and cleared only by
	/// HideEndLoadingIndicator, so at most one page request is outstanding.
	/// </summary>
	private bool isPhotoGalleryRequestRunning = false;
	
	/// <summary>
	/// Comments is an alias with the same value as DesignComment, so a loadReason set through
	/// either name compares equal to both.
	/// </summary>
	public enum enuLoadReason
	{
		DesignLike,
		DesignComment,
		Parent,
		None,
		Comments = DesignComment
	}
	
	public UISprite winnerRibbon;
	
	public GameObject customiseButtonSmall;
	public UILabel customiseButtonLabel;
	public GameObject editButton;
	public GameObject deleteButton;
	public GameObject buyButton;
	public GameObject saveButton;
	public GameObject commentsPanelPrefab;
	public GameObject commentsPanel;
	public UIButtonSelectable commentsButton;
	public UIButtonSelectable showCommentsButton;
	public UILabel commentsButtonLabel;
	public UIButtonSelectable likeButtonSmall;
	public UISprite likeButtonSmallSprite;
	public UIButtonSelectable likeThumbIcon;
	public UIButtonSelectable shareButton;
	public UIButton winButton;
	public GameObject expandButton;
	public UIPanel playbackPanel;	
	public Color titleHintTextColour = new Color(0.7f, 0.7f, 0.7f);
	public Color titleNormalColour = Color.black;
	public Color userNameColourInComments;
	public GameObject startPlaybackButton;
	public UIButtonSelectable reportAbuseButton;
	public UIButtonSelectable addCommentButton;
	
	public CommentList commentList;
	public UIScrollBar scrollBar;
	
	public GameObject wikiLinkButton;
	/// <summary>
	/// Holds the UID of a just-purchased design while no owned design with that parentUID has been
	/// found yet. ResetPurchaseState clears it.
	/// </summary>
	[HideInInspector] public string waitingToEditPurchasedParentUID = string.Empty;
	private string _currentWikiLink = string.Empty;
	/// <summary>
	/// Spinner over playbackPanel. The Show and Hide methods create it once and delete it, and a
	/// non-null value means one is showing.
	/// </summary>
	LoadingIndicator loadingIndicator;
	/// <summary>
	/// Spinner under the popups camera that covers the whole screen, used while a parent design
	/// that is not cached is loaded.
	/// </summary>
	LoadingIndicator fullScreenLoadingIndicator;

	//Competion/Parent variables
	public GameObject parentInfo;
	public GameObject deletedParent;
	public GameObject existingParent;
	public UILabel parentFromLabel;
	public UILabel parentTitleLabel;
	public UILabel parentAuthorLabel;
	public GameObject clonedObject;
	public GameObject commentCountCircle;
	public Color likeButtonColor;
	public Color likeButtonNoColor;

	/// <summary>
	/// Records what the next server load is for. OnParentTitleClicked sets it to Parent before it
	/// starts PreviewDesign.
	/// </summary>
	public enuLoadReason loadReason;

	/// <summary>
	/// These four values are the comments panel's clipping and placement as CreateCommentsPanel
	/// first finds them, taken before AddComment can shift anything. CancelComment writes them
	/// back.
	/// </summary>
	private UIPanel originalCommentPanel;
	private Vector4 originalPanelClippingRange;
	private Vector3 originalPanelPosition;
	private Vector2 originalPanelOffset;
	public bool fromChallengePolaroid;
	/// <summary>
	/// Tells YesButtonPressed which question the yes/no panel is answering: the purchase itself, or
	/// whether to edit the purchased copy next.
	/// </summary>
	[HideInInspector] public bool purchaseQuestionActive = false;
	[HideInInspector] public bool editQuestionActive = false;

	/// <summary>
	/// The last heart particle spawned by RefreshSelectableButtons, attached under the like
	/// button's sprite.
	/// </summary>
	private GameObject _heartParticle;


	/// <summary>
	/// Wires the author, parent author and parent title labels to their click handlers. It also
	/// wires the win button when a Competition exists, then builds the photo strip so the slots
	/// exist before Start calls UpdateInfo.
	/// </summary>
	void Awake()
	{
		if (ReferenceManagerSplash.Instance == null) // don't proceed if we come from the simple editor
		{
			// The early return happens only when the splash reference manager is missing and the
			// scene is one of these two. In every other case setup goes ahead.
			if (Application.loadedLevelName == "Maker3DStart" || Application.loadedLevelName == "Maker3DEditor")
			{
				return;
			}
		}

		Instance = this;
		UIEventListener.Get(authorLabel.gameObject).onClick += OnAuthorLabelClicked;
		UIEventListener.Get(parentAuthorLabel.gameObject).onClick += OnParentAuthorLabelClicked;
		UIEventListener.Get(parentTitleLabel.gameObject).onClick += OnParentTitleClicked;

		if (Competition.Instance != null)
		{
			UIEventListener.Get(winButton.gameObject).onClick += Competition.Instance.OnWinButtonPressed;
		}
		ResetPhotoGallery();
	}

	/// <summary>
	/// Fills the panel once at startup. In EnuApplication.Maker3D it also subscribes to language
	/// changes and calls the handler right away, so the current language is applied without waiting
	/// for a change.
	/// </summary>
	void Start()
	{
		designImage.name = "GalleryItem DesignImage";

		// When the inspector leaves playbackPanel empty, it is looked up by this child path, so
		// the child must keep that exact name.
		if (!playbackPanel)
		{
			playbackPanel = transform.Find("Panel (Playback)").GetComponent<UIPanel>();

		}

		UpdateInfo();

		if (SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			LanguageManager smartLocalizationLanguageManager = LanguageManager.Instance;
			
			smartLocalizationLanguageManager.OnChangeLanguage += OnChangeLanguage;
			OnChangeLanguage(smartLocalizationLanguageManager);
		}
	}
	
	/// <summary>
	/// The language handler is removed only when a LanguageManager exists. Clearing Instance stops
	/// other scripts from reaching a destroyed panel.
	/// </summary>
	void OnDestroy ()
	{
		if (LanguageManager.HasInstance)
		{
			LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
		}

		Instance = null;
	}

	/// <summary>
	/// Re-applies every translated text on the panel for the selected design. The featured-comment
	/// line changes in two cases: if the design has comments but none are downloaded yet and the
	/// device is online, it shows the DetailsPanel34 text; if the design has zero comments, it
	/// shows DetailsPanel17. Once comments are downloaded, the featured text is left as it is.
	/// </summary>
	void OnChangeLanguage(LanguageManager thisLanguageManager)
	{
		var selectedDesign = DesignManager.Instance.selectedDesign;
		if (selectedDesign == null)
		{
			return;
		}

		var languageManager = LanguageManager.Instance;
		
		RefreshLocalizableTexts(selectedDesign);
		
		//
		// Comments
		if (selectedDesign.comments > 0)
		{
			if (selectedDesign.commentList != null && selectedDesign.commentList.Count == 0)
			{
				if (SocialManager.IsConnectedToInternet) 
				{
					featuredCommentText.text = languageManager.GetTextValue("DetailsPanel34");
					// The text goes through ArabicFixer.Fix when the UI culture is fa-IR or when
					// the translated string itself contains Arabic characters.
					if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" ||
					    featuredCommentText.text.HasArabicCharacters())
					{
						featuredCommentText.text = ArabicFixer.Fix(featuredCommentText.text, false, false);
					}
				}
			}
		}
		else
		{
			featuredCommentText.text = languageManager.GetTextValue("DetailsPanel17");
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				featuredCommentText.text = ArabicFixer.Fix(featuredCommentText.text, false, false);
			}
		}
		
		RefreshSelectableButtons();
		if (commentList != null)
		{
			commentList.UpdateCountLabel();
		}

	}

	/// <summary>
	/// Click and end-of-scroll handlers are added here and removed in OnDisable, so switching the
	/// panel off and on many times doesn't pile up duplicate delegates. It uses the same early
	/// return for the two scenes as Awake.
	/// </summary>
	void OnEnable()
	{
		if (ReferenceManagerSplash.Instance == null) // don't proceed if we come from the simple editor
		{
			if (Application.loadedLevelName == "Maker3DStart" || Application.loadedLevelName == "Maker3DEditor")
			{
				return;
			}
		}
		
		// Both comment buttons open the same panel through OnCommentsButtonClicked.
		UIEventListener.Get(commentsButton.gameObject).onClick += OnCommentsButtonClicked;
		UIEventListener.Get(showCommentsButton.gameObject).onClick += OnCommentsButtonClicked;

		if (descriptionPanel != null)
		{
			// The collider searched here comes from wikiLinkButton, the same one OnDisable searches.
			var descriptionPanelCollider = wikiLinkButton.GetComponentInChildren<Collider>();
			if(descriptionPanelCollider)
			{
				UIEventListener.Get(descriptionPanelCollider.gameObject).onClick += OnLinkClicked;
			}
		}
		
		if (SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			photoGalleryPanel.onEndReached += OnGalleryEndReached;
		}
	}

	/// <summary>
	/// Unity also calls OnDisable while the object is being destroyed, so each reference and
	/// SocialManager.Instance is checked before use. It also clears fromChallengePolaroid, so that
	/// flag only lasts while the panel stays enabled.
	/// </summary>
	void OnDisable()
	{
		if (commentsButton != null)
		{
			UIEventListener.Get(commentsButton.gameObject).onClick -= OnCommentsButtonClicked;
		}
		if (showCommentsButton != null)
		{
			UIEventListener.Get(showCommentsButton.gameObject).onClick -= OnCommentsButtonClicked;
		}
		
		if (descriptionPanel != null)
		{
			var descriptionPanelCollider = wikiLinkButton.GetComponentInChildren<Collider>();
			if(descriptionPanelCollider)
			{
				UIEventListener.Get(descriptionPanelCollider.gameObject).onClick -= OnLinkClicked;
			}
		}
		
		if (SocialManager.Instance && SocialManager.Instance.application == EnuApplication.Maker3D && photoGalleryPanel)
		{
			photoGalleryPanel.onEndReached -= OnGalleryEndReached;
		}
		fromChallengePolaroid = false;
	}
	
	/// <summary>
	/// Turns the gap between now and a UTC date into localized text such as "5 hours ago". All
	/// thresholds are in seconds. Within each range the TimeSpan part it reads equals the whole
	/// amount: under 45 minutes ts.Minutes is the total number of minutes, under 24 hours ts.Hours
	/// is the total number of hours, under 30 days ts.Days is the total number of days. With
	/// futureTime set, the subtraction is reversed and no "ago" text is added.
	/// </summary>
	public string GetRelativeTimespan(DateTime creationDate, bool futureTime)
	{
		int iSecond = 1;
		int iMinute = 60 * iSecond;
		int iHour = 60 * iMinute;
		int iDay = 24 * iHour;
		int iMonth = 30 * iDay;
		
		var ts = futureTime ? new TimeSpan (creationDate.Ticks - DateTime.UtcNow.Ticks) : new TimeSpan (DateTime.UtcNow.Ticks - creationDate.Ticks);
		// The range is picked from the absolute number of seconds. For a past date the gap is
		// positive, since DateTime.UtcNow is later.
		double dDelta = Math.Abs (ts.TotalSeconds);
		
		LanguageManager smartLocalizationLanguageManager = LanguageManager.Instance;
		
		string timeAgo = futureTime ? string.Empty : smartLocalizationLanguageManager.GetTextValue ("TimeAgo");

		string sResult = string.Empty;
		if (dDelta < iMinute) {
			sResult = ts.Seconds + " " + (ts.Seconds == 1 ? smartLocalizationLanguageManager.GetTextValue ("TimeSecond") : smartLocalizationLanguageManager.GetTextValue ("TimeSeconds")) + " " + timeAgo;
		} else if (dDelta < 2 * iMinute) {
			sResult = "1 " + smartLocalizationLanguageManager.GetTextValue ("TimeMinute") + " " + timeAgo;
		} else if (dDelta < 45 * iMinute) {
			sResult = ts.Minutes + " " + smartLocalizationLanguageManager.GetTextValue ("TimeMinutes") + " " + timeAgo;
		} else if (dDelta < 90 * iMinute) {
			sResult = "1 " + smartLocalizationLanguageManager.GetTextValue ("TimeHour") + " " + timeAgo;
		} else if (dDelta < 24 * iHour) {
			sResult = ts.Hours + " " + smartLocalizationLanguageManager.GetTextValue ("TimeHours") + " " + timeAgo;
		} else if (dDelta < 48 * iHour) {
			// Between 24 and 48 hours the result is only the "yesterday" text, with no number and
			// no "ago" suffix.
			sResult = smartLocalizationLanguageManager.GetTextValue ("TimeYesterday");
		} else if (dDelta < 30 * iDay) {
			sResult = ts.Days + " " + smartLocalizationLanguageManager.GetTextValue ("TimeDays") + " " + timeAgo;
		} else if (dDelta < 365 * iDay) {
			// Months are whole 30-day blocks: 75 days gives floor(75/30) = 2, shown with the
			// plural TimeMonths text.
			int months = Convert.ToInt32 (Math.Floor ((double)ts.Days / 30));
			sResult = months + " " + (months <= 1 ? smartLocalizationLanguageManager.GetTextValue ("TimeMonth") : smartLocalizationLanguageManager.GetTextValue ("TimeMonths")) + " " + timeAgo;
		} else {
			// Years are whole 365-day blocks: 800 days gives 2. A count of 0 or 1 uses the
			// singular text.
			int years = Convert.ToInt32 (Math.Floor ((double)ts.Days / 365));
			sResult = years + " " + (years <= 1 ? smartLocalizationLanguageManager.GetTextValue ("TimeYear") : smartLocalizationLanguageManager.GetTextValue ("TimeYears")) + " " + timeAgo;
		}

		// The fa-IR adjustment runs once on the whole string, after the number and words have been
		// joined.
		if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			sResult = ArabicFixer.Fix(sResult, false, false);
		}
		return sResult;
	}

	/// <summary>
	/// Rebuilds the photo strip to exactly eight slots, in EnuApplication.Maker3D only. Slot 0
	/// always holds the design's own image and starts selected. Slot 1 starts with the plus sign,
	/// which marks the next free slot for AddPhotoGalleryItem. OnGalleryEndReached is detached at
	/// the start and attached again at the end, so it can't run while the slots are being rebuilt
	/// and the scroll position reset.
	/// </summary>
	private void ResetPhotoGallery()
	{
		if (SocialManager.Instance.application != EnuApplication.Maker3D)
		{
			return;
		}
		photoGalleryPanel.onEndReached -= OnGalleryEndReached;

		HideEndLoadingIndicator();
		lastSearchSucceed = true;

		for (int i = galleryItems.Count-1; i >= 8; i--)
		{
			GameObject currentItem = galleryItems[i].gameObject;
			// Slots past index 7 are moved out from under the grid before Destroy. Destroy takes
			// effect only at the end of the frame, and moving them first keeps the grid from
			// laying them out in the meantime.
			currentItem.transform.parent = currentItem.transform.parent.parent;
			Destroy(currentItem);
			galleryItems.RemoveAt(i);
		}

		for (int mycounter = 0; mycounter < galleryItems.Count; mycounter++)
		{
			// Slots that are kept are reset rather than recreated, so photos from the previous
			// design don't stay on screen.
			galleryItems[mycounter].Reset();
		}

		for (int i = galleryItems.Count; i < 8; i++)
		{
			GameObject newObject = Instantiate(photoPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			newObject.transform.parent = photoGalleryGrid.transform;
			newObject.transform.localPosition = Vector3.zero;
			newObject.transform.localScale = Vector3.one;
			newObject.name = photoPrefab.name;
			PhotoSelector newPhotoSelector = newObject.GetComponent<PhotoSelector>();
			galleryItems.Add(newPhotoSelector);
		}
	
		galleryItems[0].backgroundSprite.enabled = false;
		galleryItems[0].textureObject.enabled = true;
		galleryItems[0].selectionSprite.enabled = true;

		galleryItems[1].plusSprite.enabled = true;

		photoGalleryPanel.resetPositionNow = true;

		// The grid can lay out its children right away only when it is active. Otherwise
		// repositionNow asks NGUI to do it on the grid's next update.
		if (photoGalleryGrid.gameObject.activeSelf && photoGalleryGrid.gameObject.activeInHierarchy)
		{
			photoGalleryGrid.Reposition();
		}
		else
		{
			photoGalleryGrid.repositionNow = true;
		}
		photoGalleryPanel.onEndReached += OnGalleryEndReached;

	}


	/// <summary>
	/// Deletes a comment and all of its replies on the server, removes the comment from the cached
	/// list and destroys its row. commentObj can be any child of the row, because the Comment is
	/// found by searching up the hierarchy. Offline, the method only shows the connection popup and
	/// changes nothing.
	/// </summary>
	public void DeleteComment(GameObject commentObj)
	{
		if (!SocialManager.Instance.m_bIsConnectedToInternet)
		{
			PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionError"), "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
		}
		else
		{
			SocialManager.Instance.LogAnalyticsEvent("Gallery", "Deleted comment", string.Empty);

			Comment comment = commentObj.GetComponentInParent<Comment>();
			
			// Delete replies if it has any
			if (comment.replySection != null)
			{
				int iCount = comment.replySection.transform.childCount;
				// Each reply gets its own DeleteComment request, sent before the request for its
				// parent comment.
				for (int i = 0; i < iCount; i++)
				{
					GameObject replyCommentGameObject = comment.replySection.transform.GetChild(i).gameObject;
					Comment replyComment = replyCommentGameObject.GetComponent<Comment>();
					SocialManager.Instance.DeleteComment(replyComment.commentData.id, DesignManager.Instance.selectedDesign.globalUID, HandleSocialEvents.Instance.gameObject);
				}
			}
			
			// Delete the commentd
			SocialManager.Instance.DeleteComment(comment.commentData.id, DesignManager.Instance.selectedDesign.globalUID, HandleSocialEvents.Instance.gameObject);
			
			// Delete from cached design
			commentList.RemoveCommentFromList(comment.commentData.id);
			
			UITable replyTable = null;
			
			// Delete from GUI
			Destroy(comment.gameObject);
			// Destroy is deferred to the end of the frame, so the row is still under its UITable
			// here and GetComponentInParent can find the reply table. A reply (parentId > 0) needs
			// both its reply table and the outer list laid out again; a top-level comment needs
			// only the outer list.
			if (comment.commentData.parentId > 0)
			{
				replyTable = comment.GetComponentInParent<UITable>();
				StartCoroutine(RepositionRepliesInFrames(replyTable));
			}
			else
			{
				StartCoroutine(RepositionInFrames());
			}
		}
	}

	/// <summary>
	/// Waits three frames so the destroyed row has left the hierarchy before the reply table and
	/// then the outer container are laid out again.
	/// </summary>
	IEnumerator RepositionRepliesInFrames(UITable replyTable)
	{
		yield return null;
		yield return null;
		yield return null;

		replyTable.Reposition();
		commentList.container.Reposition();
	}

	IEnumerator RepositionInFrames()
	{
		yield return null;
		yield return null;
		yield return null;

		commentList.container.Reposition();

	}
		
	/// <summary>
	/// Opens one input row at the top of the comments panel. When a parentComment is given, the new
	/// comment is marked as a reply to it. Offline, or while a row is already open, nothing is
	/// created.
	/// </summary>
	public void AddComment(Comment parentComment = null)
	{
		if (!SocialManager.Instance.m_bIsConnectedToInternet)
		{
			PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionError"), "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
		}
		else
		{
			if(dynamicCommentObj != null)
			{
				// Comment creation in progress
				return;
			}
			
			dynamicCommentObj = Instantiate(dynamicCommentPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			if (commentsPanel != null)
			{
				UIPanel commentPanel = commentsPanel.GetComponentInChildren<UIPanel>();
				// Moves the panel down by dynamicCommentHeight, raises the clip centre by half
				// that amount and cuts the clip height by the full amount. The bottom edge stays
				// where it was and the top edge drops. For example, with a height of 60: panel
				// -60, centre +30, height -60, so the bottom stays put and the top comes down by
				// 60, which leaves a strip for the input row.
				commentPanel.transform.localPosition = commentPanel.transform.localPosition - new Vector3(0, dynamicCommentHeight, 0);
				commentPanel.baseClipRegion = new Vector4( commentPanel.baseClipRegion.x, commentPanel.baseClipRegion.y + dynamicCommentHeight/2, commentPanel.baseClipRegion.z, commentPanel.baseClipRegion.w - dynamicCommentHeight);
				dynamicCommentObj.transform.parent = commentsPanel.transform.GetChild(0);
			}
			dynamicCommentObj.transform.localPosition = dynamicCommentLocalPosition;
			dynamicCommentObj.transform.localScale = Vector3.one;
			
			Transform userPicture = dynamicCommentObj.transform.Find("Sprite (UserPicture)");
			if (userPicture != null)
			{
				UITexture userPictureTexture = userPicture.GetComponent<UITexture>();
				// The row shows the current user's hero picture, the same texture used for the
				// user's own author picture.
				userPictureTexture.mainTexture = UserSettings.Instance.heroPictureRenderer.sharedMaterial.mainTexture;
			}
			
			// The row goes on the Popups layer and its input gets focus right away, so the user
			// can start typing at once.
			dynamicCommentObj.layer = LayerMask.NameToLayer("Popups");
			dynamicCommentObj.GetComponentInChildren<UIInput>().isSelected = true;
			
			if (parentComment != null)
			{
				if (dynamicCommentObj.GetComponent<Comment>().commentData == null)
				{
					dynamicCommentObj.GetComponent<Comment>().commentData = new Comment.CommentData();
				}
				// Replies are kept one level deep. Replying to comment 10 gives parentId 10.
				// Replying to its reply 15, whose parentId is 10, also gives parentId 10.
				if (parentComment.commentData.parentId > 0)
				{
					// If replying to a reply, attach to the same parent
					dynamicCommentObj.GetComponent<Comment>().commentData.parentId = parentComment.commentData.parentId;
				}
				else
				{
					// If clicked on Reply button on a comment
					dynamicCommentObj.GetComponent<Comment>().commentData.parentId = parentComment.commentData.id;
				}
				
				dynamicCommentObj.GetComponent<Comment>().commentData.parentCommentDataGO = parentComment.gameObject;
			}

			// Submitting the input calls SubmitComment. Cancelling goes through CancelComment,
			// which restores the panel.
			EventDelegate.Add(dynamicCommentObj.GetComponentInChildren<UIInput>().onSubmit, SubmitComment);
		}
	}
	
	/// <summary>
	/// Destroys the open input row and puts the comments panel back to the geometry saved by
	/// CreateCommentsPanel. SubmitComment also calls it after a successful submit. With no row
	/// open, it does nothing.
	/// </summary>
	public void CancelComment()
	{
		if (dynamicCommentObj == null)
		{
			return;
		}

		SocialManager.Instance.LogAnalyticsEvent("Gallery", "Cancelled adding a comment", string.Empty);
		Destroy(dynamicCommentObj);
		dynamicCommentObj = null;
		originalCommentPanel.transform.localPosition = originalPanelPosition;
		originalCommentPanel.clipOffset = originalPanelOffset;
		originalCommentPanel.baseClipRegion = originalPanelClippingRange;
	}
	
	/// <summary>
	/// Sends the text in the open input row as a new comment. The comment is first added at the top
	/// of the design's cached list and the count goes up, so it shows before the server replies.
	/// Blank or whitespace-only text empties the field and shows an error popup instead, and the
	/// row stays open.
	/// </summary>
	public void SubmitComment()
	{
		if (!SocialManager.Instance.m_bIsConnectedToInternet)
		{
			PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionError"), "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
		}
		else
		{
			SL_NGUIInput textSubmitted = dynamicCommentObj.GetComponentInChildren<SL_NGUIInput>();
			
			// The text is taken from SL_NGUIInput.textBeforeFixes and trimmed, not from the
			// displayed UIInput value.
			string stringToAdd = textSubmitted.textBeforeFixes.Trim();
			if (stringToAdd != string.Empty)
			{
				DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
				DateTime dateToAdd = DateTime.UtcNow;
				// The time is formatted with SocialManager.TIMESTAMP_FORMAT and parsed back, so
				// the local record keeps the same precision as the timestamp sent to the server.
				string commentToAddTime = dateToAdd.ToString(SocialManager.TIMESTAMP_FORMAT);
				
				//Show the comment on top so the user knows that its added....
				int parentId = 0;
				Comment dynamicComment = dynamicCommentObj.GetComponent<Comment>();
				if (dynamicComment.commentData != null && dynamicComment.commentData.parentId > 0)
				{
					parentId = dynamicComment.commentData.parentId;
				}
				
				Comment.CommentData currentUserComment = new Comment.CommentData();
				currentUserComment.userId = SocialManager.Instance.m_nUserID;
				currentUserComment.userName = SocialManager.Instance.m_sUsername;
				currentUserComment.userPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
				currentUserComment.text = stringToAdd;
				currentUserComment.date = DateTime.Parse(commentToAddTime);
				
				// The reply link comes from the data AddComment attached to the row. If that has
				// no parent id, the parent comment's own id is used, provided it is positive.
				if (dynamicComment.commentData != null && dynamicComment.commentData.parentCommentDataGO != null)
				{
					currentUserComment.parentCommentDataGO = dynamicComment.commentData.parentCommentDataGO;
					if (parentId > 0)
					{
						currentUserComment.parentId = parentId;
					}
					else if (currentUserComment.parentCommentDataGO.GetComponent<Comment>().commentData.id > 0)
					{
						currentUserComment.parentId = currentUserComment.parentCommentDataGO.GetComponent<Comment>().commentData.id;
					}
				}
				
				// Index 0 puts the new comment first. OnCommentListChanged lets the design's
				// listeners react to the new entry and the larger count.
				selectedDesign.commentList.Insert(0, currentUserComment);
				selectedDesign.comments++;
				selectedDesign.OnCommentListChanged();
				
				// The id argument is taken from the first entry of the list, which after the
				// insert above is the new local record.
				SocialManager.Instance.AddComment(selectedDesign.globalUID, commentToAddTime, stringToAdd, selectedDesign.commentList.Count > 0 ? selectedDesign.commentList[0].id : 0, HandleSocialEvents.Instance.gameObject, parentId);
				
				if (selectedDesign.commentList.Count == 0)
				{
					ShowTopComment();
				}
				CancelComment();
			}
			else
			{
				UIInput commentInputField = dynamicCommentObj.GetComponentInChildren<UIInput>();
				commentInputField.value = string.Empty;
				
				if (SocialManager.Instance.application == EnuApplication.Maker3D)
				{
					LanguageManager smartLocalizationLanguageManager = LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(smartLocalizationLanguageManager.GetTextValue("PopupTitle7"), smartLocalizationLanguageManager.GetTextValue("PopupContent9"), smartLocalizationLanguageManager.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
				}
				else
				{
					PopupManager.Instance.ShowInfoPopup("Comment Error", "The comment cannot be empty", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
				}
			}
		}
	}
	
	/// <summary>
	/// Fills the whole panel from selectedDesign. The order matters. The author picture is cleared
	/// first, so the previous design's face doesn't stay visible while the new one loads. The
	/// comment list is reset only when the design has changed. The photo strip is rebuilt before
	/// the texts. Label colliders are sized after the texts, because they use each label's printed
	/// width.
	/// </summary>
	public void UpdateInfo()
	{
		if (DesignManager.Instance.selectedDesign == null)
		{
			return;
		}
		
		authorPicRenderer.sharedMaterial.mainTexture = null;
		authorPicRenderer.sharedMaterial.SetTexture("_EmissionMap", null);
		authorPictureLoadingIndicator.SetActive(true);

		DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
		if (commentList != null && selectedDesign != commentList.designInfo)
		{
			ResetCommentsList();
			commentList.SetDesignInfo(selectedDesign);

		}

		// The photo strip shows this design's photos: its first page, further ones as it scrolls.
		ResetPhotoGallery();
		UpdatePhotoGallery(selectedDesign);

		RefreshLocalizableTexts(selectedDesign);
		
		//change label hinge - for the height of the text
		BoxCollider authCollider = authorLabel.GetComponent<Collider>() as BoxCollider;
		authCollider.center = new Vector3(authorLabel.printedSize.x * 0.5f, authCollider.center.y, 0.0f);
		authCollider.size = new Vector3(authorLabel.printedSize.x, authCollider.size.y, 0.0f);

		if (selectedDesign.parentUID == string.Empty)
		{
			parentInfo.SetActive(false);
			parentFromLabel.gameObject.SetActive(false);
			clonedObject.SetActive(false);
		}
		else
		{
			// A parentUID equal to this fixed value shows deletedParent instead of existingParent
			// and hides clonedObject.
			if (selectedDesign.parentUID == "00000000-0000-0000-0000-000000000000")
			{
				deletedParent.SetActive(true);
				existingParent.SetActive(false);
				clonedObject.SetActive(false);
			}
			else
			{
				deletedParent.SetActive(false);
				// The parent author label is placed right after the parent title, at the title's x
				// plus its rounded printed width.
				parentAuthorLabel.transform.localPosition = parentTitleLabel.transform.localPosition + new Vector3(Mathf.Round(parentTitleLabel.printedSize.x), 0, 0);
				existingParent.SetActive(true);
				clonedObject.SetActive(true);
				
				authCollider = parentTitleLabel.GetComponent<Collider>() as BoxCollider;
				authCollider.center = new Vector3(parentTitleLabel.printedSize.x * 0.5f, authCollider.center.y, 0.0f);
				authCollider.size = new Vector3(parentTitleLabel.printedSize.x, authCollider.size.y, 0.0f);
			
				authCollider = parentAuthorLabel.GetComponent<Collider>() as BoxCollider;
				authCollider.center = new Vector3(parentAuthorLabel.printedSize.x * 0.5f, authCollider.center.y, 0.0f);
				authCollider.size = new Vector3(parentAuthorLabel.printedSize.x, authCollider.size.y, 0.0f);
			}

			parentFromLabel.gameObject.SetActive(true);
			// parentInfo is placed right after the "from" label in the same way.
			parentInfo.transform.localPosition = parentFromLabel.transform.localPosition + new Vector3(Mathf.Round(parentFromLabel.printedSize.x), 0, 0);

			parentInfo.SetActive(true);
		}

		// Here the design counts as the user's own only when authorID equals m_nUserID. The delete
		// and customise block below also treats authorID 0 and the default user id as the user's
		// own.
		bool isMine = (selectedDesign.authorID == SocialManager.Instance.m_nUserID);
		notMineDescriptionLabel.gameObject.SetActive(!isMine);
		mineDescriptionInput.gameObject.SetActive(isMine);
		purchaseDesignCollider.enabled = !isMine;
		duplicateButton.SetActive(isMine);
			
		// A cost of -1 means not for sale: the slider goes to its top position and only the
		// not-for-sale sprite shows.
		if (selectedDesign.cost == -1)
		{
			costSlider.Set(1, true);
			costLabel.gameObject.SetActive(false);
			costFreeObject.SetActive(false);
			costNotForSaleSprite.gameObject.SetActive(true);

		}
		else
		{
			costNotForSaleSprite.gameObject.SetActive(false);
			costFreeObject.SetActive(selectedDesign.cost == 0);
			costLabel.gameObject.SetActive(selectedDesign.cost > 0);
			costLabel.text = selectedDesign.cost.ToString();
			// Costs map onto the slider as cost / 51. For example, 0 gives 0 with the free marker,
			// and 25 gives about 0.49 with label "25". GetSelectedCost reverses this mapping.
			float sliderValue = (float)selectedDesign.cost / 51.0f;
			costSlider.Set(sliderValue, true);
		}
			

		if (isMine)
		{
			mineDescriptionInput.value = selectedDesign.description;
		}
		else if (selectedDesign.description != string.Empty)
		{
			notMineDescriptionLabel.text = selectedDesign.description;
		}
		else
		{
			string emptyDesc = LanguageManager.Instance.GetTextValue("ShapeExplorerEmptyDescription");
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				emptyDesc = ArabicFixer.Fix(emptyDesc, false, false);
			}
			
			notMineDescriptionLabel.text = emptyDesc;
		}

		costExtensionObject.SetActive(isMine);
		editIconSprite.spriteName = isMine ? "MAK_Design Tools" : "MAK_Magnify";
		
		editableIcons.SetActive(isMine);
		
		viewsLabel.text = selectedDesign.views.ToString();
		likesLabel.text = selectedDesign.likes.ToString();
		
		commentsButtonLabel.text = selectedDesign.comments.ToString();
		commentCountCircle.SetActive(selectedDesign.comments > 0);
		
		// authorID 0, the user's own id and the default user id all get the delete button and lose
		// the customise and report buttons. OnSelectionLost(true) then closes any open title
		// editor.
		if (selectedDesign.authorID == 0 || selectedDesign.authorID == SocialManager.Instance.m_nUserID || selectedDesign.authorID == SocialManager.Instance.m_nDefaultUserID)
		{
			deleteButton.SetActive(true);
			customiseButtonSmall.SetActive(false);
			reportAbuseButton.gameObject.SetActive(false);
			
			OnSelectionLost(true);
		}
		else
		{
			deleteButton.SetActive(false);
			customiseButtonSmall.SetActive(true);
			reportAbuseButton.gameObject.SetActive(true);
		}
		
		if (buyButton != null)
		{
			// The buy button is driven only for EnuApplication.Pictodeck and
			// EnuApplication.StickABug. It shows once the full-resolution snapshot is loaded.
			if (SocialManager.Instance.application == EnuApplication.Pictodeck || SocialManager.Instance.application == EnuApplication.StickABug)
			{
				buyButton.SetActive(selectedDesign.snapshotTexture != null);
			}
		}
		
		if (saveButton != null && SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			saveButton.SetActive(true);
		}
		RefreshSelectableButtons();

		// The argument says whether any image is ready, full snapshot or thumbnail. With false,
		// RefreshDesignImage clears the image and asks for the cover picture.
		RefreshDesignImage(selectedDesign != null && (selectedDesign.snapshotTexture != null || selectedDesign.GetThumbnailSnapshot() != null));

		// Any non-empty competitionStatus shows the ribbon. "winner" in any letter case picks the
		// winner sprite, and any other value picks the runner-up sprite.
		winnerRibbon.gameObject.SetActive(selectedDesign.competitionStatus != string.Empty);

		if (winnerRibbon.gameObject.activeSelf)
		{
			winnerRibbon.spriteName = selectedDesign.competitionStatus.ToLower() == "winner" ? "MAK_Gallery - Winner" : "MAK_Gallery - Runner Up";
		}
	}

	/// <summary>
	/// Slider change handler, which reads the slider value from UIProgressBar.current. The value
	/// times 51 is rounded to a whole step: 0 shows the free marker, 51 shows not-for-sale, and
	/// anything in between shows the number. For example, 0.3 gives 15.3, shown as 15.
	/// </summary>
	public void AdjustedCostSlider()
	{
		float value = UIProgressBar.current.value;
		int sliderInteger = Mathf.RoundToInt(value * 51);
		
		costLabel.gameObject.SetActive(sliderInteger < 51 && sliderInteger > 0);
		costNotForSaleSprite.gameObject.SetActive(sliderInteger == 51);
		costFreeObject.SetActive(sliderInteger == 0);
		costLabel.text = sliderInteger.ToString();
	}
	
	/// <summary>
	/// Applies the same 0 to 51 scale as AdjustedCostSlider, but maps the top step to -1, the
	/// not-for-sale value UpdateInfo reads. A slider set from cost 25 (25/51) gives back 25.
	/// </summary>
	public int GetSelectedCost()
	{
		int returnValue = Mathf.RoundToInt(costSlider.value * 51);
		if (returnValue > 50)
		{
			returnValue = -1;
		}

		return returnValue;
	}
	

	/// <summary>
	/// Puts the yes/no flow back to its start: panel hidden, both question flags cleared, and no
	/// purchased UID waiting.
	/// </summary>
	public void ResetPurchaseState()
	{
		yesNoPanel.SetActive(false);
		editQuestionActive = false;
		purchaseQuestionActive = false;
		waitingToEditPurchasedParentUID = string.Empty;
	}
	
	/// <summary>
	/// Decides what the curator says when the purchase area is pressed. Offline shows a popup. A
	/// cost of -1 is refused. A free design (cost 0) and a paid design the user has enough tokens
	/// for both open the yes/no panel with purchaseQuestionActive set, so the next Yes buys it. A
	/// paid design the user can't afford only gets the not-enough-tokens line.
	/// </summary>
	public void PurchaseDesignButtonPressed()
	{
		if (!SocialManager.Instance.m_bIsConnectedToInternet)
		{
			LanguageManager smartLocalizationLanguageManager = LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup(smartLocalizationLanguageManager.GetTextValue("PopupTitle17"), smartLocalizationLanguageManager.GetTextValue("ConnectionError"), smartLocalizationLanguageManager.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
		}
		else if (DesignManager.Instance.selectedDesign.cost == -1)
		{
			DesignManager.Instance.curatorSpeechBubble.SaySomething("NotForSale", string.Empty);
		}
		else if (DesignManager.Instance.selectedDesign.cost == 0)
		{
			DesignManager.Instance.curatorSpeechBubble.SaySomething("FreeDesign", string.Empty);
			yesNoPanel.SetActive(true);
			purchaseQuestionActive = true;
		}
		else
		{
			if (SocialManager.Instance.tokens >= DesignManager.Instance.selectedDesign.cost)
			{
				DesignManager.Instance.curatorSpeechBubble.SaySomething("PurchaseQuestion", string.Empty);
				yesNoPanel.SetActive(true);
				purchaseQuestionActive = true;
			}
			else
			{
				DesignManager.Instance.curatorSpeechBubble.SaySomething("NotEnoughTokens", string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Yes answers one of two questions in turn. Answering the purchase question buys the design,
	/// and ConfirmPurchase then sets editQuestionActive, so the panel now asks about editing.
	/// Answering the edit question looks in ownedDesigns for the design whose parentUID is the
	/// purchased design's UID and opens it in the editor as "Edit".
	/// </summary>
	public void YesButtonPressed()
	{
		if (purchaseQuestionActive)
		{
			ConfirmPurchase();
			purchaseQuestionActive = false;
		}
		else if (editQuestionActive)
		{
			DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
			
			waitingToEditPurchasedParentUID = selectedDesign.globalUID;
			foreach (DesignInfo di in DesignManager.Instance.ownedDesigns)
			{
				if (di.parentUID != string.Empty)
				{
					if (di.parentUID == waitingToEditPurchasedParentUID)
					{
						DesignManager.Instance.selectedDesign = di;
						DesignManager.Instance.StartGoToEditor("Edit", editButton, false);
						waitingToEditPurchasedParentUID = string.Empty;
						
						editQuestionActive = false;
						break;
					}
				}
			}
			
			// If no owned copy was found, the purchased UID stays in
			// waitingToEditPurchasedParentUID, and the panel is hidden while DesignManager's
			// loading indicator is called.
			if (waitingToEditPurchasedParentUID != string.Empty) 
			{
				yesNoPanel.SetActive(false);

				DesignManager.Instance.ShowLoadingIndicator(false);
			}

			editQuestionActive = false;
		}
	}

	public void NoButtonPressed()
	{
		CancelYesNo();
		purchaseQuestionActive = false;
		editQuestionActive = false;
	}

	
	/// <summary>
	/// Buys the design, then moves the yes/no flow on to the edit question.
	/// </summary>
	public void ConfirmPurchase()
	{
		PurchaseDesign();
		editQuestionActive = true;
	}
	
	/// <summary>
	/// A copy of the design image flies to the profile bar. Its screen position is converted to
	/// centre-origin coordinates: on a 1024×768 screen, a point at (800, 600) becomes (288, 216).
	/// Tokens are taken off locally and the label updated before the purchase request goes to the
	/// server.
	/// </summary>
	public void PurchaseDesign() 
	{
		GameObject go = Instantiate(designImage.gameObject) as GameObject;

		Vector3 myPos = ReferenceManagerStart.Instance.homePageCamera.WorldToScreenPoint(designImage.transform.position);
		UserSettings.Instance.SpinAnimationToProfileBar(new Vector2(myPos.x - Screen.width / 2, myPos.y - Screen.height / 2), go);
		DesignManager.Instance.curatorSpeechBubble.SaySomething("SuccessfulPurchase", string.Empty);

		DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
		SocialManager.Instance.tokens -= selectedDesign.cost;
		UserSettings.Instance.buttonProfileTokensLabel.text = SocialManager.Instance.tokens.ToString();

		SocialManager.Instance.PurchaseDesign (DesignManager.Instance.selectedDesign.globalUID, HandleSocialEvents.Instance.gameObject);
	}
	
	public void CancelYesNo()
	{
		yesNoPanel.SetActive(false);
		DesignManager.Instance.curatorSpeechBubble.Hide();
	}

	/// <summary>
	/// Handles only replies of type "GetDesignCompetitionStatus". The ribbon is turned on only when
	/// the result is 1, the status is "winner" and the reply's design_id is still the selected
	/// design. Other statuses leave the ribbon as it is.
	/// </summary>
	void HandleReplies(Dictionary<string, object> aData)
	{
		string sRequestType = (string)aData["request_type"];
		
		if (sRequestType == "GetDesignCompetitionStatus")
		{
			if ((int)aData["result"] == 1 && aData.ContainsKey("status"))
			{
				Debug.Log("Got competition status of a design");
				if (DesignManager.Instance.selectedDesign != null &&
				    DesignManager.Instance.selectedDesign.globalUID == (string)aData["design_id"])
				{
					if ((string)aData["status"] == "winner" && winnerRibbon != null)
						winnerRibbon.gameObject.SetActive(true);
				}
			} else {
				Debug.Log("Couldn't get competition status of a design. Might not exist.");
			}
		}
	}
	
	
	/// <summary>
	/// Fills title, author, picture, date, parent line and description for the given design. In
	/// EnuApplication.Maker3D the strings come from LanguageManager; other applications keep the
	/// English defaults set below. The fa-IR check reads the loaded culture in every application.
	/// </summary>
	private void RefreshLocalizableTexts(DesignInfo selectedDesign)
	{
		LanguageManager smartLocalizationLanguageManager = SocialManager.Instance.application == EnuApplication.Maker3D ? LanguageManager.Instance : null;
		
		string txtCreatedOn = "Created on";
		string txtBy = "by";
		string txtDefaultAuthorName = "unnamed";
		string txtUntitled = "untitled";
		string txtAddTitle = "Tap here to add a title";
		string txtDesignWithoutDescription = "no description";
		
		if (smartLocalizationLanguageManager)
		{
			txtCreatedOn = smartLocalizationLanguageManager.GetTextValue("DetailsPanel6");
			txtBy = smartLocalizationLanguageManager.GetTextValue("DetailsPanel1");
			txtDefaultAuthorName = smartLocalizationLanguageManager.GetTextValue("DetailsPanel33");
			txtUntitled = smartLocalizationLanguageManager.GetTextValue("DetailsPanel31");
			txtAddTitle = smartLocalizationLanguageManager.GetTextValue("DetailsPanel4");
			txtDesignWithoutDescription = smartLocalizationLanguageManager.GetTextValue("ShapeExplorerEmptyDescription");
		}
		
		if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			txtCreatedOn = ArabicFixer.Fix(txtCreatedOn, false, false);
			txtBy = ArabicFixer.Fix(txtBy, false, false);
			txtDefaultAuthorName = ArabicFixer.Fix(txtDefaultAuthorName, false, false);
			txtUntitled = ArabicFixer.Fix(txtUntitled, false, false);
			txtAddTitle = ArabicFixer.Fix(txtAddTitle, false, false);
			txtDesignWithoutDescription = ArabicFixer.Fix(txtDesignWithoutDescription, false, false);
		}
		
		
		// An empty title shows the "add a title" hint to its author and "untitled" to everyone
		// else, both in the hint colour.
		if (selectedDesign.title == string.Empty)
		{
			if (selectedDesign.authorID == SocialManager.Instance.m_nUserID)
			{
				titleLabel.text = txtAddTitle;
			}
			else
			{
				titleLabel.text = txtUntitled;
			}
			titleLabel.color = titleHintTextColour;
		}
		else
		{
			titleLabel.text = selectedDesign.title;
			// A stored title is adjusted for the design's own languageCode or for Arabic
			// characters in it, not for the current UI language.
			if (selectedDesign.languageCode == "fa-IR" ||
			    titleLabel.text.HasArabicCharacters())
			{
				titleLabel.text = ArabicFixer.Fix(titleLabel.text, false, false);
			}
			titleLabel.color = titleNormalColour;
		}
		

		authorLabel.text = string.Format("{0} {1}", txtBy, selectedDesign.authorName);

		// Picture source, in order: the user's own hero picture; the bundled default picture when
		// the URL is empty or contains "atlas"; a texture already loaded for that user; or a
		// download. The emission map is set to the same texture each time.
		if (selectedDesign.authorID == SocialManager.Instance.m_nUserID)
		{
			authorPictureLoadingIndicator.SetActive(false);
			authorPicRenderer.sharedMaterial.mainTexture = UserSettings.Instance.heroPictureRenderer.sharedMaterial.mainTexture;
			authorPicRenderer.sharedMaterial.SetTexture("_EmissionMap", UserSettings.Instance.heroPictureRenderer.sharedMaterial.mainTexture);
		}
		else if (selectedDesign.authorPictureUrl == null || selectedDesign.authorPictureUrl == string.Empty ||
		         selectedDesign.authorPictureUrl.Contains("atlas"))
		{
			authorPictureLoadingIndicator.SetActive(false);
			authorPicRenderer.sharedMaterial.mainTexture = Resources.Load("default_hero_pics/full") as Texture2D;
			authorPicRenderer.sharedMaterial.SetTexture("_EmissionMap", Resources.Load("default_hero_pics/full") as Texture2D);
		}
		else
		{
			authorPicRenderer.sharedMaterial.mainTexture = FindUserPicture(selectedDesign.authorID);
			
			if (authorPicRenderer.sharedMaterial.mainTexture == null)
			{
				// The download runs as a coroutine on SocialManager, so it keeps going even if
				// this panel is switched off. It writes into this renderer's material, and the
				// loading indicator stays on in this branch.
				SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetUserPicture(SocialManager.Instance.m_sApplicationServerAddress + selectedDesign.authorPictureUrl, authorPicRenderer.sharedMaterial));
			}
			else
			{
				authorPicRenderer.sharedMaterial.SetTexture("_EmissionMap", FindUserPicture(selectedDesign.authorID));
				authorPictureLoadingIndicator.SetActive(false);
			}
		}

		// The date is converted to UTC because GetRelativeTimespan measures against
		// DateTime.UtcNow.
		creationDateLabel.text = GetRelativeTimespan(selectedDesign.creationDate.ToUniversalTime(),false);

		// The parent line "from {title} by {author}" must fit in 278 units. Both labels start out
		// resizing freely so their full printed widths can be measured before one or both are
		// clamped.
		int max__width = 278;
		if(selectedDesign.parentUID != string.Empty && selectedDesign.parentUID != "00000000-0000-0000-0000-000000000000")
		{
			parentAuthorLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
			parentAuthorLabel.width = max__width;
			parentAuthorLabel.height = 12;
			
			parentAuthorLabel.text = string.Format(" {0} {1}", txtBy, selectedDesign.parentAuthorName != string.Empty ? selectedDesign.parentAuthorName : txtDefaultAuthorName);
			parentAuthorLabel.UpdateNGUIText();
			string authorFullText = string.Format(" {0} {1}", txtBy, selectedDesign.parentAuthorName != string.Empty ? selectedDesign.parentAuthorName : txtDefaultAuthorName);
			float authorWidth = NGUIText.CalculatePrintedSize(authorFullText).x;
			
			parentTitleLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
			parentTitleLabel.width = max__width;
			parentTitleLabel.height = 12;
			
			parentTitleLabel.text = selectedDesign.parentTitle != string.Empty ? 
				(selectedDesign.parentLanguageCode == "fa-IR" ? ArabicFixer.Fix(selectedDesign.parentTitle) : selectedDesign.parentTitle) 
				: txtUntitled;
			parentTitleLabel.UpdateNGUIText();
			string titleFullText = selectedDesign.parentTitle != string.Empty ? (selectedDesign.parentLanguageCode == "fa-IR" ? ArabicFixer.Fix(selectedDesign.parentTitle) : selectedDesign.parentTitle) : txtUntitled;
			float titleWidth = NGUIText.CalculatePrintedSize(titleFullText).x;
			
			// We have to show the "from {Name} {Title}" - check the widths to see if we need to wrap them and how
			if (parentFromLabel.width + authorWidth + titleWidth > max__width)
			{
				int availableWidth = max__width - parentFromLabel.width;
				if (availableWidth > titleWidth + authorWidth)
				{
					parentAuthorLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
					parentTitleLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
				}
				else
				{
					int halfAvailableWidth = Mathf.RoundToInt((float)availableWidth / 2);
					if (titleWidth < halfAvailableWidth)
					{
						parentTitleLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
						
						parentAuthorLabel.overflowMethod = UILabel.Overflow.ClampContent;
						parentAuthorLabel.width = Mathf.RoundToInt((float)availableWidth - titleWidth);
					}
					else if (authorWidth < halfAvailableWidth)
					{
						parentAuthorLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
						
						parentTitleLabel.overflowMethod = UILabel.Overflow.ClampContent;
						parentTitleLabel.width = Mathf.RoundToInt((float)availableWidth - authorWidth);
					}
					else
					{
						parentAuthorLabel.overflowMethod = UILabel.Overflow.ClampContent;
						parentAuthorLabel.width = halfAvailableWidth;
						
						parentTitleLabel.overflowMethod = UILabel.Overflow.ClampContent;
						parentTitleLabel.width = halfAvailableWidth;
					}
				}
			}
			
			// The left anchors are reset after the widths change, and both labels are updated so
			// the new widths and overflow modes take effect now.
			parentAuthorLabel.leftAnchor.absolute = 0;
			parentTitleLabel.leftAnchor.absolute = 4;
			
			parentAuthorLabel.UpdateNGUIText();
			parentTitleLabel.UpdateNGUIText();
		}
		
		// For the user's own design the description input is set here to the real description.
		if (selectedDesign.authorID == SocialManager.Instance.m_nUserID)
		{
			mineDescriptionInput.value = selectedDesign.description;
		}
		else 
		{
			if (selectedDesign.description == string.Empty)
			{
				notMineDescriptionLabel.text = txtDesignWithoutDescription; 
			}
			else
			{
				notMineDescriptionLabel.text = selectedDesign.description;
			}
		}
	}
	
	/// <summary>
	/// Looks for an already loaded picture of a user. It returns the author picture when the
	/// selected design belongs to userId, otherwise the picture of the first comment by that user
	/// that has one, otherwise null. It never starts a download.
	/// </summary>
	public Texture2D FindUserPicture(int userId)
	{
		var selectedDesign = DesignManager.Instance.selectedDesign;
		
		if (selectedDesign != null && 
			selectedDesign.authorID == userId && 
		    authorPicRenderer.sharedMaterial.mainTexture != null)
		{
			return authorPicRenderer.sharedMaterial.mainTexture as Texture2D;
		}
		
		if (commentList != null)
		{
			foreach (Comment comment in commentList.commentList)
			{
				if (comment.commentData.userId == userId && comment.userPicture.mainTexture != null)
				{
					return comment.userPicture.mainTexture as Texture2D;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Adds each photo already cached on the design to the strip. A page smaller than
	/// loadedPhotosLimit means the server has no more: for example, 4 photos with a limit of 6
	/// clears lastSearchSucceed.
	/// </summary>
	private void UpdatePhotoGallery (DesignInfo currentDesign)
	{
		if (currentDesign == null)
		{
			return;
		}

		for (int i = 0; i < currentDesign.photoList.Count; i++)
		{
			AddPhotoGalleryItem(currentDesign.photoList[i]);
		}

		if (currentDesign.photoList.Count < loadedPhotosLimit)
		{
			lastSearchSucceed = false;
		}
	}
	
	/// <summary>
	/// Puts a photo into the first slot that shows the plus sign and moves the plus sign to the
	/// next slot. When the last slot is used, a new slot is added. Returns null for photos that are
	/// not accepted, unless the design is the user's: its author accepts or removes them there.
	/// </summary>
	public PhotoSelector AddPhotoGalleryItem(PhotoInfo info)
	{
		if (!info.isAccepted && DesignManager.Instance.selectedDesign.authorID != SocialManager.Instance.m_nUserID)
		{
			return null;
		}

		PhotoSelector photoSelector = null;
		// The search starts at 1 because slot 0 holds the design image and never takes a photo.
		for (int i = 1; i < galleryItems.Count; i++)
		{
			if (galleryItems[i].plusSprite.enabled)
			{
				galleryItems[i].plusSprite.enabled = false;
				galleryItems[i].SetPhotoInfo(info);

				// When the last slot gets filled, a new empty slot with the plus sign is added, so
				// there is always one plus slot after the photos. The value returned is the slot
				// that received the photo, not the new one.
				if (i == galleryItems.Count - 1)
				{
					GameObject newObject = Instantiate(photoPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					newObject.transform.parent = photoGalleryGrid.transform;
					newObject.transform.localPosition = Vector3.zero;
					newObject.transform.localScale = Vector3.one;
					newObject.name = photoPrefab.name;
					photoSelector = newObject.GetComponent<PhotoSelector>();
					galleryItems.Add(photoSelector);
					photoSelector.plusSprite.enabled = true;

					if (photoGalleryGrid.gameObject.activeSelf && photoGalleryGrid.gameObject.activeInHierarchy)
					{
						photoGalleryGrid.Reposition();
					}
					else
					{
						photoGalleryGrid.repositionNow = true;
					}
				}
				else
				{
					galleryItems[i+1].plusSprite.enabled = true;
				}
				
				photoSelector = galleryItems[i];
				break;
			}
		}

		return photoSelector;
	}
	
	/// <summary>
	/// Removes one photo slot. If that slot was selected, the selection moves first to the slot
	/// before it, which ends at slot 0 at worst. The slot is moved out from under the grid before
	/// Destroy, and an empty slot is added whenever fewer than eight remain.
	/// </summary>
	public void RemovePhotoGalleryItem(PhotoSelector itemSelector)
	{
		for (int i = 1; i < galleryItems.Count; i++)
		{
			if (galleryItems[i] == itemSelector)
			{
				if (galleryItems[i].selectionSprite.enabled)
				{
					SelectPhotoGalleryItem(galleryItems[i-1]);
				}

				galleryItems[i].transform.parent = galleryItems[i].transform.parent.parent;
				Destroy(galleryItems[i].gameObject);
				galleryItems.RemoveAt(i);
				if (galleryItems.Count < 8)
				{
					GameObject newObject = Instantiate(photoPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					newObject.transform.parent = photoGalleryGrid.transform;
					newObject.transform.localPosition = Vector3.zero;
					newObject.transform.localScale = Vector3.one;
					newObject.name = photoPrefab.name;
					galleryItems.Add(newObject.GetComponent<PhotoSelector>());
				}

				if (photoGalleryGrid.gameObject.activeSelf && photoGalleryGrid.gameObject.activeInHierarchy)
				{
					photoGalleryGrid.Reposition();
				}
				else
				{
					photoGalleryGrid.repositionNow = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Marks exactly one slot as selected and shows its image in designImage. Every slot that is
	/// not selected drops its photoHiRes so only one full-size photo stays loaded. A chosen slot
	/// with no photo, other than slot 0, can't be selected, so the selection falls back to slot 0
	/// and the design image.
	/// </summary>
	public void SelectPhotoGalleryItem(PhotoSelector itemSelector)
	{
		bool photoFound = false;
		PhotoSelector curPhotoSelector = null;
		for (int i = 0; i < galleryItems.Count; i++)
		{
			if (galleryItems[i] == itemSelector)
			{
				galleryItems[i].selectionSprite.enabled = true;
				curPhotoSelector = galleryItems[i];
				photoFound = true;
			}
			else
			{
				galleryItems[i].selectionSprite.enabled = false;
				if (galleryItems[i].photoInfo != null)
				{
					galleryItems[i].photoInfo.photoHiRes = null;
				}
			}
		}
		
		if (curPhotoSelector.photoInfo == null && curPhotoSelector != galleryItems[0])
		{
			curPhotoSelector.selectionSprite.enabled = false;
			photoFound = false;
		}

		if (!photoFound)
		{
			galleryItems[0].selectionSprite.enabled = true;
		}

		if (galleryItems[0].selectionSprite.enabled)
		{
			RefreshDesignImage(galleryItems[0].textureObject.mainTexture != null);
		}
		else
		{
			RefreshPhotoImage(curPhotoSelector.photoInfo);
		}
	}

	/// <summary>
	/// Closes the comments panel and resets the featured comment line. A design with comments but
	/// none downloaded shows the loading text and, when online, asks for up to 10 comments. A
	/// design with none shows GalleryNoComments.
	/// </summary>
	public void PopulateTopComment()
	{
		if(commentsPanel != null)
		{
			if (commentsPanel.activeSelf)
			{
				commentsPanel.SetActive(false);
			}
		}
		DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
		if (selectedDesign != null && selectedDesign.comments > 0)
		{
			if (selectedDesign.commentList.Count == 0)
			{
				if (SocialManager.IsConnectedToInternet) 
				{
					featuredCommentText.text = LanguageManager.Instance.GetTextValue("DetailsPanel34");
					if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
					{
						featuredCommentText.text = ArabicFixer.Fix(featuredCommentText.text, false, false);
					}
					SocialManager.Instance.GetComments(selectedDesign.globalUID, 0, string.Empty, 10, HandleSocialEvents.Instance.gameObject);
				}
			}
		}
		else
		{
			featuredCommentText.text = LanguageManager.Instance.GetTextValue("GalleryNoComments");
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				featuredCommentText.text = ArabicFixer.Fix(featuredCommentText.text, false, false);
			}
			
			// The NGUI colour tag is added after the Arabic adjustment, so the markup itself is
			// never passed through ArabicFixer.Fix.
			featuredCommentText.text = "[c][A5A9ABFF]" + featuredCommentText.text;
		}
	}

	/// <summary>
	/// Shows the comment CommentList.GetMostPopularComment picks from the cached list: the author
	/// name in the tag colour, then the text. The text is adjusted when it is fa-IR or contains
	/// Arabic characters.
	/// </summary>
	public void ShowTopComment()
	{
		Comment.CommentData commentToDisplay = CommentList.GetMostPopularComment(DesignManager.Instance.selectedDesign.commentList);
		featuredCommentId = commentToDisplay.id;
		string commentText = commentToDisplay.text;
		
		if (commentToDisplay.languageCode == "fa-IR" || commentText.HasArabicCharacters())
		{
			commentText = ArabicFixer.Fix(commentText, false, false);
		}
		
		featuredCommentText.text = string.Format("[c][A5A9ABFF]{0}: [-][/c]{1}", commentToDisplay.userName, commentText);
	}
	
	public void HideLoadingIndicator()
	{
		if (loadingIndicator)
		{
			loadingIndicator.DeleteMe();
			loadingIndicator = null;
		}
	}
	
	/// <summary>
	/// Parks the end-of-strip spinner under the scroll panel's parent and hides it. Clearing
	/// isPhotoGalleryRequestRunning here is what lets OnGalleryEndReached send the next page
	/// request.
	/// </summary>
	public void HideEndLoadingIndicator()
	{
		if (endLoadingIndicatorAnchor.gameObject.activeSelf)
		{
			endLoadingIndicatorAnchor.parent = photoGalleryPanel.transform.parent;
			endLoadingIndicatorAnchor.gameObject.SetActive(false);
		}
		isPhotoGalleryRequestRunning = false;
	}
	
	public void HideFullScreenLoadingIndicator()
	{
		if (fullScreenLoadingIndicator)
		{
			fullScreenLoadingIndicator.DeleteMe();
			fullScreenLoadingIndicator = null;
		}
	}
	
	/// <summary>
	/// Created at most once. It is sized to playbackPanel's final clip region, where z and w are
	/// its width and height.
	/// </summary>
	public void ShowLoadingIndicator()
	{
		if (loadingIndicator != null)
		{
			return;
		}
		
		loadingIndicator = PopupManager.CreateLoadingIndicator(playbackPanel.gameObject).GetComponent<LoadingIndicator>();
		
		Vector4 _clipRegion = playbackPanel.finalClipRegion;
		loadingIndicator.SetSize (new Vector3(_clipRegion.z, _clipRegion.w, 1.0f));
	}
	
	public void ShowFullScreenLoadingIndicator()
	{
		if (fullScreenLoadingIndicator != null)
		{
			return;
		}
		
		fullScreenLoadingIndicator = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject).GetComponent<LoadingIndicator>();
		// The height is fixed at 768 and the width follows the screen's aspect ratio in integer
		// maths: 1920×1080 gives 1920·768/1080 = 1365.
		fullScreenLoadingIndicator.SetSize (new Vector3(Screen.width * 768 / Screen.height, 768, 1.0f));
	}

	
	/// <summary>
	/// Shows the selected design's snapshot in designImage, and in EnuApplication.Maker3D also in
	/// slot 0. bIsSet says whether a texture is ready. When it isn't, the image is cleared and, if
	/// online, the cover picture is requested with this object as the receiver.
	/// </summary>
	public void RefreshDesignImage(bool bIsSet)
	{
		DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
		
		if (selectedDesign != null && bIsSet)
		{
			HideLoadingIndicator();
			
			if (selectedDesign.snapshotTexture == null)
			{
				// A missing full snapshot is loaded locally through GetFullResSnapshot for the
				// user's own, default-user or bundled default designs. If it is still missing and
				// a URL exists, the cover is downloaded, and until then the thumbnail is shown.
				if (selectedDesign.authorID == 0 ||
				    selectedDesign.authorID == SocialManager.Instance.m_nUserID || 
				    selectedDesign.authorID == SocialManager.Instance.m_nDefaultUserID ||
				    DesignInfo.ListContains(MakerAssets.Instance.defaultDesigns, selectedDesign))
				{
					selectedDesign.GetFullResSnapshot(false);
				}
				
				if (selectedDesign.snapshotTexture == null && selectedDesign.snapshotUrl != string.Empty)
				{
					DesignManager.Instance.StartCoroutine(SocialManager.Instance.GetCoverPicture(selectedDesign, false, true, gameObject));
				}
			}
			
			Texture2D textureToSet = selectedDesign.snapshotTexture != null ? selectedDesign.snapshotTexture : selectedDesign.GetThumbnailSnapshot();
			
			// Scale factors compare the widget size to the texture size. If either is above 1,
			// both are divided so the larger becomes 1 and the uvRect shows a centred window of
			// the texture at the widget's aspect ratio. For example, a 400×300 widget with a
			// 200×200 texture gives 2 and 1.5, then 1 and 0.75, so uvRect = (0, 0.125, 1, 0.75).
			float scaleFactorW = (float)designImage.width / textureToSet.width;
			float scaleFactorH = (float)designImage.height / textureToSet.height;
			if (scaleFactorW > 1 || scaleFactorH > 1)
			{
				//adjust to the ratio
				if (scaleFactorW > scaleFactorH)
				{
					scaleFactorH /= scaleFactorW;
					scaleFactorW = 1;
				}
				else
				{
					scaleFactorW /= scaleFactorH;
					scaleFactorH = 1;
				}
			}
			
			// In EnuApplication.Maker3D, designImage is replaced only while slot 0 is selected, so
			// a photo the user picked stays on screen. Slot 0's thumbnail is updated either way.
			if (SocialManager.Instance.application != EnuApplication.Maker3D || galleryItems[0].selectionSprite.enabled)
			{
				designImage.mainTexture = textureToSet;
				designImage.name = "GalleryItem DesignImage " + selectedDesign.title + ":" + selectedDesign.globalUID;
				if (designImage.mainTexture != null)
				{
					designImage.name += " w: " + designImage.mainTexture.width + " h: " + designImage.mainTexture.height;
				}
				designImage.uvRect = new Rect(0.5f * (1 - scaleFactorW), 0.5f * (1 - scaleFactorH), scaleFactorW, scaleFactorH);
			}
			if (SocialManager.Instance.application == EnuApplication.Maker3D)
			{
				galleryItems[0].textureObject.mainTexture = textureToSet;
				galleryItems[0].textureObject.uvRect = new Rect(0.5f * (1 - scaleFactorW), 0.5f * (1 - scaleFactorH), scaleFactorW, scaleFactorH);
			}

			if (buyButton != null)
			{
				if (SocialManager.Instance.application == EnuApplication.Pictodeck || SocialManager.Instance.application == EnuApplication.StickABug)
				{
					buyButton.SetActive(selectedDesign.snapshotTexture != null);
				}
			}
		}
		else
		{
			designImage.mainTexture = null;
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetCoverPicture(selectedDesign, false, true, gameObject));
			}
		}
		
		if (SocialManager.Instance.application != EnuApplication.Maker3D || galleryItems[0].selectionSprite.enabled)
		{
			designImage.enabled = bIsSet;
		}
		
		// Slot 0 shows its own spinner for as long as it has no texture.
		if (SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			if (galleryItems[0].textureObject.mainTexture == null)
			{
				galleryItems[0].ShowLoadingIndicator();
			}
			else
			{
				galleryItems[0].HideLoadingIndicator();
			}
		}
	}

	/// <summary>
	/// Shows a strip photo in designImage, using the high-res version when it is loaded and the
	/// thumbnail otherwise. It centres and crops it the same way as RefreshDesignImage, and turns
	/// the widget off when there is no texture.
	/// </summary>
	public void RefreshPhotoImage(PhotoInfo info)
	{
		DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
		
		if (selectedDesign != null && info != null && (info.photoHiRes != null || info.photoThumbnail != null))
		{
			designImage.mainTexture = info.photoHiRes != null ? info.photoHiRes : info.photoThumbnail;
			designImage.name = "GalleryItem DesignImage " + selectedDesign.title + ":" + selectedDesign.globalUID;
			if (designImage.mainTexture != null)
			{
				designImage.name += " w: " + designImage.mainTexture.width + " h: " + designImage.mainTexture.height;
			}
			float scaleFactorW = (float)designImage.width / designImage.mainTexture.width;
			float scaleFactorH = (float)designImage.height / designImage.mainTexture.height;
			if (scaleFactorW > 1 || scaleFactorH > 1)
			{
				//adjust to the ratio
				if (scaleFactorW > scaleFactorH)
				{
					scaleFactorH /= scaleFactorW;
					scaleFactorW = 1;
				}
				else
				{
					scaleFactorW /= scaleFactorH;
					scaleFactorH = 1;
				}
			}
			designImage.uvRect = new Rect(0.5f * (1 - scaleFactorW), 0.5f * (1 - scaleFactorH), scaleFactorW, scaleFactorH);
		}
		else
		{
			designImage.mainTexture = null;
		}

		designImage.enabled = designImage.mainTexture != null;
	}
	
	/// <summary>
	/// Goes over slots 1 to Count−2, leaving out slot 0 and the last slot, which holds the plus
	/// sign. Hiding clears every remove button. Showing skips empty slots, and photos that belong
	/// neither to the user nor to a design the user owns.
	/// </summary>
	public void ShowOrHideRemoveButtons(bool bShow)
	{
		for (int i = 1; i < galleryItems.Count-1; i++)
		{
			PhotoSelector selector = galleryItems[i];
			if (bShow && (selector.photoInfo == null || 
				((DesignManager.Instance.selectedDesign == null || DesignManager.Instance.selectedDesign.authorID != SocialManager.Instance.m_nUserID) && 
				 selector.photoInfo.ownerUID != SocialManager.Instance.m_nUserID)))
			{
				continue;
			}
			selector.removeButton.SetActive(bShow);
			areRemoveButtonsVisible = bShow;
		}
	}
	
	/// <summary>
	/// Updates the like and share buttons, and the share and win buttons' visibility, from the
	/// design's current state. A like request still running disables the like button. Otherwise it
	/// shows isLikedByMe with a solid or outline heart, and with showHeartParticle a heart particle
	/// is spawned on the SelectedGalleryItem layer.
	/// </summary>
	public void RefreshSelectableButtons(bool showHeartParticle = false)
	{
		var selectedDesign = DesignManager.Instance.selectedDesign;

		if (selectedDesign == null)
		{
			return;
		}

		LanguageManager smartLocalizationLanguageManager = SocialManager.Instance.application == EnuApplication.Maker3D ? LanguageManager.Instance : null;
		
		//
		// Strings
		string likeText = (selectedDesign.isLikedByMe ? (smartLocalizationLanguageManager ? smartLocalizationLanguageManager.GetTextValue("DetailsPanel12") : "Liked") : (smartLocalizationLanguageManager ? smartLocalizationLanguageManager.GetTextValue("DetailsPanel11") : "Like")).ToUpper();
		string likeThisText = (selectedDesign.isLikedByMe ? (smartLocalizationLanguageManager ? smartLocalizationLanguageManager.GetTextValue("DetailsPanel10") : "I Like This") : (smartLocalizationLanguageManager ? smartLocalizationLanguageManager.GetTextValue("DetailsPanel9") : "Like This")).ToUpper();
		string shareText = (selectedDesign.isShared ? (smartLocalizationLanguageManager ? smartLocalizationLanguageManager.GetTextValue("DetailsPanel14") : "Shared") : (smartLocalizationLanguageManager ? smartLocalizationLanguageManager.GetTextValue("DetailsPanel13") : "Share")).ToUpper();
		string followText = (selectedDesign.following ? (smartLocalizationLanguageManager ? smartLocalizationLanguageManager.GetTextValue("DetailsPanelFollowing") : "Following") : (smartLocalizationLanguageManager ? smartLocalizationLanguageManager.GetTextValue("DetailsPanelFollow") : "Follow")).ToUpper();

		if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			likeThisText = ArabicFixer.Fix(likeThisText, false, false);
			likeText = ArabicFixer.Fix(likeText, false, false);
			shareText = ArabicFixer.Fix(shareText, false, false);
			followText = ArabicFixer.Fix(followText, false, false);
		}
		
		//
		// Start hiding/showing stuff
		bool isMine = (selectedDesign.authorID == 0 || selectedDesign.authorID == SocialManager.Instance.m_nUserID || selectedDesign.authorID == SocialManager.Instance.m_nDefaultUserID);
		
		if (likeButtonSmall)
		{
			shareButton.gameObject.SetActive(isMine);

			if (Competition.Instance != null)
			{
				winButton.gameObject.SetActive(isMine);
				// Whenever a Competition exists, each refresh also has the My Designs speech
				// bubble say its competition line.
				UserSettings.Instance.speechBubbleMyDesigns.SaySomething("EnterCompetition", string.Empty);
			}
		}
		
		// Like / Unlike
		if (selectedDesign.isLikedRequestRunning)
		{
			likeButtonSmall.isEnabled = false;
			
			if (likeButtonSmall)
			{
				likeButtonSmall.isEnabled = false;
			}
		}
		else
		{
			likeButtonSmall.isEnabled = true;
			
			if (likeButtonSmall)
			{
				likeButtonSmall.isEnabled = true;
				likeButtonSmall.ChangeSelection(selectedDesign.isLikedByMe);
			}

			if (likeThumbIcon)
			{
				likeThumbIcon.ChangeSelection(selectedDesign.isLikedByMe);
			}
			
			likesLabel.text = selectedDesign.likes.ToString();
		
			likeButtonSmallSprite.spriteName = selectedDesign.isLikedByMe ? "MAK_Heart Solid" : "MAK_Heart Outline";

			if (showHeartParticle)
			{
				_heartParticle = NGUITools.AddChild(likeButtonSmallSprite.gameObject, DesignManager.Instance.heartParticlePrefab);
				DesignManager.Instance.SetLayerRecursively(_heartParticle, LayerMask.NameToLayer("SelectedGalleryItem"));
			}
		}
		
		// Share
		if (shareButton)
		{
			// While a share request is running, the button is disabled. Afterwards its selection
			// shows isShared.
			if (selectedDesign.isSharedRequestRunning)
			{
				shareButton.isEnabled = false;
			}
			else
			{
				shareButton.isEnabled = true;
				shareButton.ChangeSelection(selectedDesign.isShared);
			}
		}
		
	}

	//We need to reset the loaded comment list whenever a new design is loaded.
	private void ResetCommentsList()
	{
		// Setting commentList.enabled to false is what OnCommentsButtonClicked checks to know the
		// list hasn't been filled for the current design, so the next opening loads or builds it
		// again.
		if (commentList != null)
		{
			commentList.HideLoadingIndicator();
			commentList.Clear();
			if (commentList.container != null)
			{
				commentList.container.Reposition();
			}
			commentList.SetDesignInfo(null);
			commentList.enabled = false;
		}
	}

	/// <summary>
	/// Opens the comments panel in the same way as the comments buttons, with no sender object.
	/// </summary>
	public void ShowCommentsPanel()
	{
		OnCommentsButtonClicked(null);
	}

	/// <summary>
	/// Builds the comments panel from its prefab the first time it is needed. It saves the inner
	/// panel's original clipping and position before AddComment can change them. The list, add and
	/// close controls are found by fixed child paths, so the prefab must keep those names.
	/// </summary>
	private void CreateCommentsPanel()
	{
		commentsPanel = Instantiate(commentsPanelPrefab) as GameObject;
		commentsPanel.name = "CommentsPanel";
		commentsPanel.transform.parent = commentsPanelParent;
		commentsPanel.transform.localPosition = Vector3.zero;
		commentsPanel.transform.localScale = Vector3.one;
		
		originalCommentPanel = commentsPanel.GetComponentInChildren<UIPanel>();
		originalPanelClippingRange =  originalCommentPanel.baseClipRegion;
		originalPanelPosition = originalCommentPanel.transform.localPosition;
		originalPanelOffset = originalCommentPanel.clipOffset;
		
		UIWidget commentsPanelFrame = commentsPanel.transform.Find("PanelBackground").GetComponent<UIWidget>();
		
		commentList = commentsPanel.transform.Find("PanelBackground/CommentsDragPanel/table").GetComponent<CommentList>();
		commentList.enabled = false;
		commentList.SetDesignInfo(DesignManager.Instance.selectedDesign);
		
		addCommentButton = commentsPanel.transform.Find("PanelBackground/Button (AddComment)").GetComponent<UIButtonSelectable>();
		
		UIButtonSelectable closeButton = commentsPanel.transform.Find("PanelBackground/Button (Close)").GetComponent<UIButtonSelectable>();
		closeButton.onClickWhenSelecting.Add(new EventDelegate(CloseCommentsPanel));

	}
	
	/// <summary>
	/// An open input row is cancelled first, which also puts the panel's clip region back before
	/// the panel is hidden.
	/// </summary>
	public void CloseCommentsPanel()
	{
		if(dynamicCommentObj != null)
		{
			CancelComment();
		}
		
		commentsPanel.SetActive(false);
	}

	/// <summary>
	/// Opens the comments panel, creating it if needed. commentList.enabled marks whether the list
	/// is already filled for this design. The first time, it either requests up to 10 comments and
	/// shows a spinner, or builds the rows from cached comments. A design with no comments opens
	/// straight into a new input row. Scroll position and layout are reset on every opening.
	/// </summary>
	void OnCommentsButtonClicked(GameObject go)
	{
		if (!SocialManager.Instance.m_bIsConnectedToInternet)
		{
			PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionError"), "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
		}
		else
		{
			//
			// Get UI refs
			var selectedDesign = DesignManager.Instance.selectedDesign;
			
			if (commentsPanel == null)
			{
				CreateCommentsPanel();
			}

			if (commentsPanel == null || commentList == null)
			{
				Debug.LogError("comments panel or list null in OnCommentsButtonClicked " + commentsPanel + " - " + commentList);
				return;
			}

			commentsPanel.SetActive(true);
			
			if (selectedDesign != null && selectedDesign.comments > 0)
			{
				if (commentList.enabled == false)
				{
					SocialManager.Instance.LogAnalyticsEvent("Gallery", "View comments", selectedDesign.globalUID + " : " + selectedDesign.title);
					
					commentList.enabled = true;
					commentList.draggablePanel.ResetPosition();
					
					if (selectedDesign.commentList.Count == 0)
					{
						if (SocialManager.IsConnectedToInternet)
						{
							// Since we have no comments downloaded, try that now to get the current correct state
							SocialManager.Instance.GetComments (selectedDesign.globalUID, 0, string.Empty, 10, HandleSocialEvents.Instance.gameObject); // number of comments is low, we can load all. just make sure to change it if we change the limit in the API
							
							commentList.ShowMainLoadingIndicator();
						}
					}
					else
					{
						commentList.PopulateWithComments();
					}
				}
			}
			else
			{ 
				if (commentList.enabled == false)
				{
					commentList.enabled = true;
					AddComment();
				}
			}

			if (commentList.draggablePanel != null)
			{
				commentList.draggablePanel.ResetPosition();
			}
			if (commentList.container != null)
			{
				commentList.container.Reposition();
			}
		}
	}

	/// <summary>
	/// Only Curator designs with a non-empty link open it. The web view replaces the home screen,
	/// so the home cameras are switched off and this panel is hidden. Offline, a popup is shown
	/// instead.
	/// </summary>
	void OnLinkClicked(GameObject go)
	{
		var selectedDesign = DesignManager.Instance.selectedDesign;
		if (selectedDesign.designType == EnuDesignType.Curator)
		{
			if (_currentWikiLink.Length > 0)
			{
				if (SocialManager.Instance.m_bIsConnectedToInternet)
				{
					UserSettings.Instance.ShowWebView(_currentWikiLink);
					EventManager.EnableHomeScreenCameras(false, false, false);
					gameObject.SetActive(false);
				}
				else
				{
					LanguageManager LM = LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(LM.GetTextValue ("ConnectionRequiredTitle"), LM.GetTextValue ("ConnectionError"), LM.GetTextValue ("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Stores the edited title. It saves only when the input's text differs from the label.
	/// Carriage returns, newlines and tabs are removed, and the save passes the frame count at 30
	/// per second (a 2.5 s animation gives 75). Then the label, and the browser tile with the same
	/// UID, are updated; an empty value shows the hint again.
	/// </summary>
	public void OnTitleTextboxSubmit()
	{
		var input = UIInput.current.gameObject.GetComponent<SL_NGUIInput>();
		string value = input.textBeforeFixes;

		if(UIInput.current.value.Trim() != titleLabel.text)
		{
			value = value.Trim();
			var selectedDesign = DesignManager.Instance.selectedDesign;

			value = value.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty); // we don't allow any return character here

			selectedDesign.title = value;
			selectedDesign.modificationDate = DateTime.Now;

			int iFPS = Mathf.RoundToInt(selectedDesign.GetAnimationLength() * 30);
			HandleSocialEvents.Instance.SaveChanges(selectedDesign, false, iFPS);
		}
					
		if(value == string.Empty)
		{
			if (SocialManager.Instance.application == EnuApplication.Maker3D)
			{
				titleLabel.text = LanguageManager.Instance.GetTextValue("DetailsPanel4");
			}
			else
			{
				titleLabel.text = "Tap here to add a title";
			}
			
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" ||
			    titleLabel.text.HasArabicCharacters())
			{
				titleLabel.text = ArabicFixer.Fix(titleLabel.text, false, false);
			}
			
			titleLabel.color = titleHintTextColour;
		}
		else
		{				
			titleLabel.text = value;
			titleLabel.color = titleNormalColour;

			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" ||
			    titleLabel.text.HasArabicCharacters())
			{
				titleLabel.text = ArabicFixer.Fix(value, false, false);
			}
			
			// The title's language is recorded as the current UI culture, and
			// RefreshLocalizableTexts later uses it to decide how to display the title.
			DesignManager.Instance.selectedDesign.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
		}
		
		// Change in browser too
		foreach (Transform bi in DesignManager.Instance.wrapContent.transform)
		{
			BrowserItemClick bic = bi.GetComponent<BrowserItemClick>();
			if (bic != null && bic.designInfo != null && DesignManager.Instance.selectedDesign != null && 
			    bic.designInfo.globalUID == DesignManager.Instance.selectedDesign.globalUID)
			{
				bic.labelTitle.text = titleLabel.text;
				break;
			}
		}
		
		titleTextbox.SetActive(false);
		titleLabel.gameObject.SetActive(true);
		
	}
	
	/// <summary>
	/// Closes the title editor when forced, or when the textbox is showing but its UIInput is
	/// disabled. On devices PerfManager reports as low on memory, the selected design's textures
	/// are also destroyed.
	/// </summary>
	public void OnSelectionLost(bool forced)
	{
		if (forced || (titleTextbox.activeSelf && !titleTextbox.GetComponent<UIInput>().enabled))
		{
			titleLabel.gameObject.SetActive(true);
			titleTextbox.SetActive(false);
		}

		if (PerfManager.Instance.IsLowMemoryDevice())
		{
			DesignManager.Instance.selectedDesign.DestroyTextures(true);
		}
	}

	/// <summary>
	/// Called when the photo strip is scrolled to its end. Unless a request is running or the last
	/// page came back short, it puts the spinner at the right end and asks for the next page. The x
	/// position is the content width minus half the clip width: 900 and 300 give 750.
	/// </summary>
	public void OnGalleryEndReached()
	{
		DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
		if (!isPhotoGalleryRequestRunning && selectedDesign != null && lastSearchSucceed)
		{
			isPhotoGalleryRequestRunning = true;
			Bounds panelSize = photoGalleryPanel.bounds;
			Vector4 _clipRegion = photoGalleryPanel.panel.finalClipRegion;
			Vector3 panelPos = new Vector3(panelSize.size.x - _clipRegion.z * 0.5f, _clipRegion.y, 0.0f);
			
			endLoadingIndicatorAnchor.parent = photoGalleryPanel.transform;
			endLoadingIndicatorAnchor.localPosition = panelPos;
			endLoadingIndicatorAnchor.gameObject.SetActive(true);
			
			// Photos already loaded are sent as a comma-separated UID list, for example "3,7,9",
			// so the server doesn't send them again. An empty list sends an empty string.
			string ignoredPhotoUIDs = string.Empty;
			
			if (selectedDesign.photoList.Count > 0)
			{
				ignoredPhotoUIDs = selectedDesign.photoList[0].photoUID.ToString();
				for (int i = 1; i < selectedDesign.photoList.Count; i++)
				{
					ignoredPhotoUIDs += "," + selectedDesign.photoList[i].photoUID.ToString();
				}
			}
			SocialManager.Instance.GetMoreDesignPhotos(selectedDesign.globalUID, loadedPhotosLimit, ignoredPhotoUIDs, HandleSocialEvents.Instance.gameObject);
		}
	}
	
	/// <summary>
	/// Pressing the design closes the comments panel and ends any tutorial. The user's own designs
	/// open in the editor, as "Resume" when the design is the one edited last and "Edit" otherwise.
	/// Other designs open as "Customise" when isCustomisable is set, otherwise a popup is shown.
	/// </summary>
	public void OnClick()
	{
		if (commentsPanel != null)
		{
			if (commentsPanel.activeSelf)
			{
				CloseCommentsPanel();
			}
		}

		if(TutorialManager.Instance.IsATutorialRunning())
		{
			TutorialManager.Instance.ExitAllTutorials();
		}
		
		DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
		if (selectedDesign.authorID == 0 || selectedDesign.authorID == SocialManager.Instance.m_nUserID || selectedDesign.authorID == SocialManager.Instance.m_nDefaultUserID)
		{
			UserSettings.Instance.HideMasterPanel();
			if (ShapeManager.Instance.lastEditedDesignId == selectedDesign.globalUID)
			{
				DesignManager.Instance.StartGoToEditor("Resume", editButton, false);
			}
			else
			{
				DesignManager.Instance.StartGoToEditor("Edit", editButton, false);
			}
		}
		else
		{
			if (selectedDesign.isCustomisable)
			{
				EventManager.EnableHomeScreenCameras(false, false, false);
				DesignManager.Instance.StartGoToEditor("Customise", customiseButtonSmall, false);
			}
			else
			{
				LanguageManager smartLocalizationLanguageManager = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(smartLocalizationLanguageManager.GetTextValue("PopupTitle58"), smartLocalizationLanguageManager.GetTextValue("PopupContent78"), smartLocalizationLanguageManager.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
			}
		}
	}
	
	void OnAuthorLabelClicked(GameObject go)
	{
		DesignInfo design = DesignManager.Instance.selectedDesign;
		if (design != null)
		{
			ShowDesignsByAuthor(design.authorID, design.authorName);
		}
	}
	
	void OnParentAuthorLabelClicked(GameObject go)
	{
		DesignInfo design = DesignManager.Instance.selectedDesign;
		if (design != null)
		{
			ShowDesignsByAuthor(design.parentAuthorID, design.parentAuthorName);
		}
	}
	/// <summary>
	/// The user's own id or the default user id switches to the My Designs gallery. Any other
	/// author hides this panel and closes the profile panel and its menu popup. It then searches
	/// that author's designs, with the name shown in the search label.
	/// </summary>
	void ShowDesignsByAuthor(int authorUID, string authorName) {
		if (!SocialManager.IsConnectedToInternet)
		{
			if (SocialManager.Instance.application == EnuApplication.Maker3D)
			{
				LanguageManager smartLocalizationLanguageManager = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(smartLocalizationLanguageManager.GetTextValue("PopupTitle61"), smartLocalizationLanguageManager.GetTextValue("ConnectionError"), smartLocalizationLanguageManager.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
			}
			else
			{
				PopupManager.Instance.ShowInfoPopup("Search Error", "No network connection available.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
			}
		}
		else
		{
			if ((authorUID == SocialManager.Instance.m_nDefaultUserID || authorUID == SocialManager.Instance.m_nUserID))
			{
				if (DesignManager.Instance.currentGallery != DesignManager.Instance.buttonMyDesigns)
				{
					DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonMyDesigns, true);
				}
				DesignManager.Instance.HideSelectedGalleryItem(true);
			}
			else
			{
				DesignManager.Instance.HideSelectedGalleryItem(false);
				
				if (UserSettings.Instance.profileMasterPanel.activeSelf)
				{
					UserSettings.Instance.HideMasterPanel();
					if (PopupManager.Instance.currentMenuPopup != null)
					{
						Destroy(PopupManager.Instance.currentMenuPopup.transform.parent.gameObject);
					}
				}
				
				if (authorName == string.Empty)
				{
					if (SocialManager.Instance.application == EnuApplication.Maker3D)
					{
						authorName = SmartLocalization.LanguageManager.Instance.GetTextValue("DetailsPanel33");
						// A missing author name is replaced by the translated default name with
						// its first character upper-cased, so "abc" becomes "Abc".
						authorName = authorName[0].ToString().ToUpper() + authorName.Substring(1);
					}
					else
					{
						authorName = "Unnamed";
					}
					
					if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" ||
					    authorName.HasArabicCharacters())
					{
						authorName = ArabicFixer.Fix(authorName, false, false);
					}
				}
				
				Search.Instance.authorToSearchFor = authorUID;
				
				Search.Instance.input.value = string.Empty;
				Search.Instance.input.label.text = authorName;
				Search.Instance.sPreviousInputText = string.Empty;
				
				EventManager.EnableHomeScreenCameras(true, false, false);
				// The search was cleared above; clearing it again would blank the author's name,
				// which the search reads from the input's label.
				DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonOtherUsersDesigns, false);
			}
		}
	}
	
	/// <summary>
	/// Opens the parent design. When DesignManager already has it, it becomes the selection and its
	/// thumbnail is fetched if missing. Otherwise, when online, the full-screen spinner is shown,
	/// loadReason is set to Parent and PreviewDesign is requested with replies going to
	/// HandleSocialEvents.
	/// </summary>
	public void OnParentTitleClicked(GameObject go)
	{
		DesignInfo design = DesignManager.Instance.selectedDesign;
		if (design != null)
		{
			DesignInfo parentDesign = DesignManager.Instance.GetDesign(design.parentUID);
			
			if (parentDesign != null)
			{
				DesignManager.Instance.SetCurrentGalleryItem(null);
				DesignManager.Instance.selectedDesign = parentDesign;
				DesignManager.Instance.ShowSelectedGalleryItem(true);

				if (parentDesign.GetThumbnailSnapshot() == null && parentDesign.thumbnailUrl != string.Empty && SocialManager.IsConnectedToInternet)
				{
					HandleSocialEvents.Instance.StartCoroutine(SocialManager.Instance.GetCoverPicture(parentDesign, true, true, gameObject));
				}
			} 
			else 
			{
				if (SocialManager.IsConnectedToInternet) 
				{
					ShowFullScreenLoadingIndicator();
					Instance.loadReason = enuLoadReason.Parent;
					StartCoroutine (SocialManager.Instance.PreviewDesign (design.parentUID, false, HandleSocialEvents.Instance.gameObject));
					
				} 
				else 
				{
					if (SocialManager.Instance.application == EnuApplication.Maker3D)
					{
						LanguageManager smartLocalizationLanguageManager = LanguageManager.Instance;
						PopupManager.Instance.ShowInfoPopup(smartLocalizationLanguageManager.GetTextValue("PopupTitle61"), smartLocalizationLanguageManager.GetTextValue("ConnectionError"), smartLocalizationLanguageManager.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
					}
					else
					{
						PopupManager.Instance.ShowInfoPopup("Search Error", "No network connection available.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
					}
				}
			}
		}
	}
}
