/*
 * Polls a social service for the user's notifications, turns each accepted reply entry into an
 * InAppNotification, and shows the entries one at a time in a banner that cycles on a timer.
 * SwitchPollingStatus runs the coroutine that requests notifications, and HandleReplies filters
 * the results by closed ids and by the configured notificationTypes before AddInAppNotification
 * builds each entry. Update opens or hides the banner according to IsInValidPlaceForNotification
 * and rotates entries through SetNextInAppNotification, whose shrink tween calls back into
 * RevealNextNotification. Clicks and close presses dispatch by type and usually end in
 * CloseNotification, which records the id and then advances or hides. Awake must run before the
 * others, since it sets Instance and caches the banner tweener.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;

public class NotificationsManager : MonoBehaviour {

	//--------------------------------------------------------------------------
	// VARIABLES
	//--------------------------------------------------------------------------

	public static NotificationsManager Instance										= null;

	/// <summary>
	/// Set to true by OpenTargetDesign when it closes a menu popup or competition panel on the way
	/// to a design. Nothing in this class resets it.
	/// </summary>
	public bool cameThroughNotification = false;

	/// <summary>
	/// Entries are matched by exact typeName. A type missing here is dropped in HandleReplies and
	/// would get an empty sprite name and a white background.
	/// </summary>
	public NotificationType[] notificationTypes;
		
	/// <summary>
	/// Recorded before dispatch so that OpenTargetDesign can tell a comment notification apart and
	/// open the comments panel for it.
	/// </summary>
	public string lastNotificationTypeClicked										= string.Empty;

					
	/// <summary>
	/// Null before the first show and right after CloseNotification. The click, close and redraw
	/// methods read it without a check, so they expect an entry to be on display.
	/// </summary>
	public InAppNotification currentlyDisplayedInAppNotification					= null;
	/// <summary>
	/// Display order of the banner. Ids are unique within it because AddInAppNotification rejects
	/// an id that is already present.
	/// </summary>
	public List<InAppNotification> inAppNotifications								= new List<InAppNotification>();

	/// <summary>
	/// Time.time of the last show or rotation. With notificationScrollTime at 7, a banner shown at
	/// t=10 rotates on the first frame after t=17.
	/// </summary>
	private float _lastNotificationScroll											= 0;
	public float notificationScrollTime												= 7.0f;
	/// <summary>
	/// Ids the user has closed. HandleReplies skips them so a later poll cannot bring them back.
	/// Only ClearInAppNotifications empties this list.
	/// </summary>
	public List<int> notificationIdsClosed											= new List<int>();
	
	private float _secondsBetweenPolls												= 60;
	
	public string targetDesignUID													= string.Empty;
	
	/// <summary>
	/// Disabled while the banner shrinks and re-enabled in NotificationTweenComplete once it has
	/// grown back, so the banner cannot be tapped mid-animation.
	/// </summary>
	public BoxCollider[] notificationColliders;

	public GameObject inAppNotificationObject;
	public UISprite inAppNotificationIconBackground;
	public UISprite inAppNotificationIcon;
	public UILabel inAppNotificationLabel;
	public UITexture inAppNotificationTexture;

	public DateTime lastSetPasswordNotification										= DateTime.Now;

	//Private
	private bool _displayingInAppNotifications = false;
	private TweenScale _inAppNotificationTweener;
	private TweenScale _iconTweener;

	/// <summary>
	/// Downloaded icon textures keyed by notification id. This class owns them and destroys each
	/// one when its entry is closed or the list is cleared.
	/// </summary>
	private Dictionary<int, Texture2D> inAppNotificationIcons						= new Dictionary<int, Texture2D>();

	//--------------------------------------------------------------------------
	// METHODS
	//--------------------------------------------------------------------------

	void Awake()
	{
		Instance = this;
		// Both lookups throw if the banner or icon references are unassigned in the inspector.
		_inAppNotificationTweener = inAppNotificationObject.GetComponent<TweenScale>();
		_iconTweener = inAppNotificationIcon.GetComponent<TweenScale>();
	}

	public void RegisterForNotifications() {
	}

	void Update() {
		// While the banner is shown, the entries rotate every notificationScrollTime seconds and
		// the banner is hidden as soon as the screen becomes unsuitable. Otherwise the banner is
		// reopened once there are entries and the screen allows it.
		if(_displayingInAppNotifications) {
			if(Time.time > _lastNotificationScroll + notificationScrollTime) {
				// The timer resets even with a single entry, so nothing happens until a second
				// entry arrives and the next interval ends.
				_lastNotificationScroll = Time.time;
				if(inAppNotifications.Count > 1) {
					SetNextInAppNotification(true);
				}
			}
			
			// The hide is immediate. On a later frame the else branch reopens the banner once the
			// blocking screen is gone.
			if(!IsInValidPlaceForNotification()) {
				HideInAppNotifications();
			}
		} else {
			if(inAppNotifications.Count > 0 && IsInValidPlaceForNotification()) {
				ShowInAppNotifications();
			}
		}
	}

	//NOTIFICATION MANAGEMENT

	//Control
	public bool _fetchingNotifications = false;
	public void SwitchPollingStatus(bool pollState) {
		_fetchingNotifications = pollState;
		// Any running poll loop is stopped before a new one starts, so repeated calls with true
		// never run two loops. The string form is used because StopCoroutine by name only stops
		// coroutines that were started by name.
		StopCoroutine("FetchNotificationCoroutine");
		if(_fetchingNotifications) {
			StartCoroutine("FetchNotificationCoroutine");
		}
	}

	public System.Collections.IEnumerator FetchNotificationCoroutine() {
		// The loop ends at the next check after polling is switched off. No request is sent while
		// a login is in progress, and the wait is repeated frame by frame until the login
		// finishes.
		while(_fetchingNotifications) {
			while(LoginRegistationManagerNew.Instance.inLoginProcess) {
				yield return null;
			}
			SocialManager.Instance.GetUserNotifications(this.gameObject);
			yield return new WaitForSeconds(_secondsBetweenPolls);
		}
	}

	private void HandleReplies(Dictionary<string, object> aData) {
		// Every value is read as a string and cast. Every key except design_id is required, since
		// a missing key throws at the indexer. The id and tokens fields must parse as integers,
		// and is_localized counts as true only when it is "t".
		string requestType = (string)aData["request_type"];
		if(requestType == "GetUserNotifications") {
			if(aData.ContainsKey("Notifications")) {
				bool gotInAppNotification = false;
				Dictionary<string, object>[] results = (Dictionary<string, object>[])aData["Notifications"];
				foreach(Dictionary<string, object> result in results) {
					int resultId = int.Parse((string)result["id"]);
					if(!notificationIdsClosed.Contains(resultId)) {
						string type = (string)result["type_of"];
						if(VersionContainsNotificationType(type)) {
							AddInAppNotification(	resultId, 
							                     	type, 
							                     	(string)result["image_url"], 
							                     	(string)result["text"], 
							                     	(string)result["text_argument"],
							                     	result.ContainsKey("design_id") ? (string)result["design_id"] : string.Empty,
							                     	(string)result["message"],
													(string)result["message_argument"],
													(string)result["message_argument_2"],
													int.Parse((string)result["tokens"]),
							                        (string)result["is_localized"] == "t");

							// This flag is set even when AddInAppNotification rejects a duplicate
							// id and returns null. A repeat poll may therefore call
							// ShowInAppNotifications, which returns early when the banner is
							// already active.
							gotInAppNotification = true;
						}
					}
				}
				
				if(!_displayingInAppNotifications && gotInAppNotification) {
					ShowInAppNotifications();
				}
			}
		}
	}

	private bool VersionContainsNotificationType(string typeName) {
		// Linear search with an exact, case-sensitive comparison.
		foreach(NotificationType type in notificationTypes) {
			if(type.typeName == typeName) {
				return true;
			}
		}
		return false;
	}

	public bool InAppNotificationExists(int id) {
		foreach(InAppNotification notification in inAppNotifications) {
			if(notification.id == id) {
				return true;
			}
		}
		return false;
	}

	public InAppNotification AddInAppNotification(	int id, 
	                                               	string type, 
	                                               	string icon_url, 
													string text, 
	                                               	string text_argument = "", 
													string target_design_uid = "",

													string message = "",
													string message_argument = "",
													string message_argument_2 = "",

													int tokens = 0,

													bool isLocalized = false,

	                                               	string location = "") {

		// A duplicate id yields null and leaves the list untouched.
		if(InAppNotificationExists(id)) {
			return null;
		}
		
		InAppNotification notification = new InAppNotification();

		notification.id = id;
		notification.type = type;
		notification.target_uid = target_design_uid;
		notification.tokens = tokens;
		notification.location = location;

		// A mesh_ready entry replaces any pending mesh_uploaded entries. The loop runs backwards
		// so RemoveAt does not skip the element after each removal. If the displayed entry was
		// removed, IndexOf later returns -1 and the rotation restarts at index 0.
		if(type == "mesh_ready") {
			bool removed = false;
			for(int i=inAppNotifications.Count-1; i>=0; i--) {
				if(inAppNotifications[i] != null && inAppNotifications[i].type == "mesh_uploaded") {
					inAppNotifications.RemoveAt(i);
					removed = true;
				}
			}

			if(removed) {
				HideInAppNotifications();
			}
		}

		// When localized, text and message are keys into the loaded language table rather than
		// display text.
		string textReplacement = isLocalized ? SmartLocalization.LanguageManager.Instance.GetTextValue(text) : text;
		if(text_argument != null && text_argument != string.Empty) {
			// For prompt_to_review, the text argument is an integer A/B key rather than a
			// substitution, so any <arg> in that text stays in place. int.Parse throws if the
			// argument is not numeric.
			if(type == "prompt_to_review") {
				notification.ab_key = int.Parse(text_argument);
			} else {
				textReplacement = textReplacement.Replace("<arg>", text_argument);
			}
		}

		string messageReplacement = isLocalized ? SmartLocalization.LanguageManager.Instance.GetTextValue(message) : message;
		if(message_argument != null && message_argument != string.Empty) {
			messageReplacement = messageReplacement.Replace("<arg>", message_argument);

			// <arg2> is only replaced when the first message argument is present.
			if(message_argument_2 != null && message_argument_2 != string.Empty) {
				messageReplacement = messageReplacement.Replace("<arg2>", message_argument_2);
			}
		}

		if(messageReplacement != null && messageReplacement.Contains("http")) {
			int start = messageReplacement.IndexOf("http");
			int end = messageReplacement.IndexOf(' ', start);
			if(end == -1) {
				end = messageReplacement.Length;
			}

			notification.url = messageReplacement.Substring(start, end-start);
			
			messageReplacement = messageReplacement.Insert(end, "[-][/c]");
			messageReplacement = messageReplacement.Insert(start, "[c][0066ff]");
		}

		// Persian text is reshaped after argument substitution so that the inserted arguments are
		// reshaped too.
		if(isLocalized && SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR") {
			textReplacement = ArabicSupport.ArabicFixer.Fix(textReplacement, false, false);
			messageReplacement = ArabicSupport.ArabicFixer.Fix(messageReplacement, false, false);
		}
		
		notification.text = textReplacement;
		notification.message = messageReplacement;

		if(type == "comment") {
			if(icon_url == null || icon_url == string.Empty) {
				icon_url = "atlas://mm_1";
			}
			
			if(icon_url.StartsWith("atlas://")) {
				notification.pictureName = icon_url.Substring(8);
			} else {
				notification.pictureName = icon_url;
			}
		} else {
			// Other types with a web address download their icon in the background. Until the
			// download finishes, the texture widget keeps whatever it showed before.
			if(icon_url != null && icon_url.Contains("http")) {
				notification.custom_icon = true;
				
				StartCoroutine(LoadNotificationIcon(icon_url, id));
			}
		}
		
		inAppNotifications.Add(notification);
		return notification;
	}

	/// <summary>
	/// Points the current entry at the one before the target, wrapping to the last, because
	/// ShowInAppNotifications advances by one before showing. With three entries and the target at
	/// index 0, the current entry becomes index 2, so index 0 is shown. A target not in the list
	/// gives IndexOf -1, so the first entry is shown.
	/// </summary>
	public void ShowSpecificNotification(InAppNotification notification) {
		if(inAppNotifications.Count > 1) {
			int currentIndex = 0;

			int notificationIndex = inAppNotifications.IndexOf(notification);
			if(notificationIndex > 0) {
				currentIndex = notificationIndex - 1;
			} else {
				currentIndex = inAppNotifications.Count - 1;
			}
			
			currentlyDisplayedInAppNotification = inAppNotifications[currentIndex];
		}
		ShowInAppNotifications();
	}

	/// <summary>
	/// Advances the current entry by one with wraparound and returns false only when the list is
	/// empty. With updateDisplayed set, it shrinks the banner over 0.75 s and redraws in
	/// RevealNextNotification. The shrink is skipped when the pick is unchanged and the banner is
	/// already active.
	/// </summary>
	private bool SetNextInAppNotification(bool updateDisplayed) {
		if(inAppNotifications.Count == 0) {
			return false;
		}
		
		int currentIndex = currentlyDisplayedInAppNotification != null ? inAppNotifications.IndexOf(currentlyDisplayedInAppNotification) : -1;
		int lastNotificationId = currentlyDisplayedInAppNotification != null ? currentlyDisplayedInAppNotification.id : -1;
		
		// With three entries and the current one at index 2, the next index is 3, which wraps to
		// 0. With no current entry, -1 becomes 0.
		int nextIndex = currentIndex+1;
		if(nextIndex >= inAppNotifications.Count) {
			nextIndex = 0;
		}

		currentlyDisplayedInAppNotification = inAppNotifications[nextIndex];
		if(updateDisplayed) {
			if(lastNotificationId != currentlyDisplayedInAppNotification.id || !inAppNotificationObject.activeSelf) {
				iTween.ScaleTo(inAppNotificationObject, iTween.Hash("y", 0, "time", 0.75f, "easetype", "easeInQuad", "oncomplete", "RevealNextNotification", "oncompletetarget", this.gameObject));
				foreach(BoxCollider c in notificationColliders) {
					c.enabled = false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Invoked by name as the iTween completion callback of the shrink started in
	/// SetNextInAppNotification.
	/// </summary>
	private void RevealNextNotification() {
		UpdateCurrentNotification();
	}

	public void ClearInAppNotifications() {
		inAppNotifications.Clear();

		// Closed ids are forgotten too, so a later poll can bring back notifications the user had
		// dismissed. The banner itself is not hidden here.
		notificationIdsClosed.Clear();
		
		foreach(int key in inAppNotificationIcons.Keys) {
			Destroy(inAppNotificationIcons[key]);
		}
		inAppNotificationIcons.Clear();
		currentlyDisplayedInAppNotification = null;
	}
	
	public void ShowInAppNotifications() {
		// Returns without changing state when offline, when the screen is unsuitable, when the
		// banner is already open or when there is nothing to show.
		if(!SocialManager.Instance.m_bIsConnectedToInternet) {
			return;
		}

		if(!IsInValidPlaceForNotification()) {
			return;
		}
		
		if(inAppNotificationObject.activeSelf) {
			return;
		}

		int lastNotificationId = currentlyDisplayedInAppNotification != null ? currentlyDisplayedInAppNotification.id : -1;

		// Passing false advances the pick without starting the shrink tween, since the banner is
		// about to open anyway.
		if(!SetNextInAppNotification(false)) {
			return;
		}
		
		_lastNotificationScroll = Time.time;
		_displayingInAppNotifications = true;

		inAppNotificationObject.SetActive(true);
		
		// The banner is tweened open again, as HideInAppNotifications left it at y-scale 0.
		_inAppNotificationTweener.ResetToBeginning();
		_inAppNotificationTweener.PlayForward();

		// The redraw, and its shown-to-user report, is skipped when the same entry is shown again.
		if(lastNotificationId != currentlyDisplayedInAppNotification.id) {
			UpdateCurrentNotification();
		}
	}

	public void HideInAppNotifications() {
		if(inAppNotificationObject == null) {
			return;
		}

		// The tweener is disabled so it cannot keep scaling the hidden object. The y scale of 0
		// makes the next show animate from closed. The list and the current entry are kept.
		_displayingInAppNotifications = false;
		inAppNotificationObject.GetComponent<TweenScale>().enabled = false;
		inAppNotificationObject.transform.localScale = new Vector3(1, 0, 1);
		inAppNotificationObject.SetActive(false);
	}

	private void UpdateCurrentNotification() {
		// Only non-negative ids are reported to the server, and CloseNotification treats -99 as a
		// special id, so ids below zero do not go to the server.
		if(currentlyDisplayedInAppNotification.id >= 0) {
			SocialManager.Instance.NotificationShownToUser(currentlyDisplayedInAppNotification.id);
		}
		
		inAppNotificationLabel.text = currentlyDisplayedInAppNotification.text;

		// A downloaded icon shows the texture widget alone, while atlas icons show the sprite and
		// its coloured background instead.
		inAppNotificationTexture.gameObject.SetActive(currentlyDisplayedInAppNotification.custom_icon);
		inAppNotificationIcon.gameObject.SetActive(!currentlyDisplayedInAppNotification.custom_icon);
		inAppNotificationIconBackground.gameObject.SetActive(!currentlyDisplayedInAppNotification.custom_icon);
		
		if(currentlyDisplayedInAppNotification.custom_icon) {
			if(inAppNotificationIcons.ContainsKey(currentlyDisplayedInAppNotification.id)) {
				inAppNotificationTexture.mainTexture = inAppNotificationIcons[currentlyDisplayedInAppNotification.id];
			}
		} else {
			inAppNotificationIcon.spriteName = GetIconNameForType(currentlyDisplayedInAppNotification.type);
			inAppNotificationIcon.MakePixelPerfect();
		}
		inAppNotificationIconBackground.color = GetIconColourForType(currentlyDisplayedInAppNotification.type);

		// The banner grows back only when it is partly collapsed. The colliders are re-enabled in
		// NotificationTweenComplete, so when no growth is needed they stay as they were.
		if(inAppNotificationObject.transform.localScale.y < 1) {
			iTween.ScaleTo(inAppNotificationObject, iTween.Hash("y", 1, "time", 0.75f, "easetype", "easeOutQuad", "oncomplete", "NotificationTweenComplete", "oncompletetarget", this.gameObject));
		}

		inAppNotificationIcon.MakePixelPerfect();
	}

	void NotificationTweenComplete() {
		foreach(BoxCollider c in notificationColliders) {
			c.enabled = true;
		}
	}

	private string GetIconNameForType(string type) {
		foreach(NotificationType notifType in notificationTypes) {
			if(notifType.typeName == type) {
				return notifType.iconName;
			}
		}

		return string.Empty;
	}

	private Color GetIconColourForType(string type) {
		foreach(NotificationType notifType in notificationTypes) {
			if(notifType.typeName == type) {
				return notifType.iconColor;
			}
		}
		
		return Color.white;
	}
	
	/// <summary>
	/// Downloads the image, and LoadImageIntoTexture resizes the 4x4 placeholder to the image. The
	/// first texture stored for an id is kept. The texture is applied at once if that entry is the
	/// one on display.
	/// </summary>
	private IEnumerator LoadNotificationIcon(string address, int notificationId) {
		WWW www = new WWW(address);
		yield return www;
		
		Texture2D tex = null;
		tex = new Texture2D(4, 4);
		www.LoadImageIntoTexture(tex);

		if(!inAppNotificationIcons.ContainsKey(notificationId)) {
			inAppNotificationIcons.Add(notificationId, tex);
		}
		
		if(currentlyDisplayedInAppNotification != null && currentlyDisplayedInAppNotification.id == notificationId) {
			inAppNotificationTexture.mainTexture = inAppNotificationIcons[notificationId];
		}
	}

	public void CloseNotificationButtonPressed() {
		// Tokens are credited when the banner is closed as well as when it is opened. Only the
		// token labels that are currently visible are refreshed.
		if(currentlyDisplayedInAppNotification.type == "tokens") {
			SocialManager.Instance.GainedTokens(currentlyDisplayedInAppNotification.tokens, true);

			if(UserSettings.Instance.profileSettingsTokenCountLabel.gameObject.activeInHierarchy) {
				UserSettings.Instance.profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens.ToString() + SocialManager.Instance.tokenLocalisation(SocialManager.Instance.tokens);
			}

			if(ShapeExplorer.Instance.userTokenCountLabel.gameObject.activeInHierarchy) {
				ShapeExplorer.Instance.userTokenCountLabel.text = SocialManager.Instance.tokens.ToString() + SocialManager.Instance.tokenLocalisation(SocialManager.Instance.tokens);
            }

        } else if (currentlyDisplayedInAppNotification.type == "prompt_to_review") {
            SocialManager.Instance.LogAnalyticsEvent("Notifications", "closed review notification / " + currentlyDisplayedInAppNotification.ab_key, currentlyDisplayedInAppNotification.ab_key.ToString());
        }

		SocialManager.Instance.LogAnalyticsEvent("Notifications", "close notification", currentlyDisplayedInAppNotification.type);

		CloseNotification();
	}

	public void CloseNotification(int forcedId = -1) {
		// A forcedId of -1 means the displayed entry's id. A forcedId only changes which id is
		// recorded, stripped of its texture and reported to the server; the entry removed from the
		// list is always the displayed one. The id -99 is never recorded as closed.
		int deleteId = forcedId == -1 ?  currentlyDisplayedInAppNotification.id : forcedId;
		if(deleteId != -99) {
			notificationIdsClosed.Add(deleteId);
        }
		
		inAppNotifications.Remove(currentlyDisplayedInAppNotification);
		
		if(inAppNotificationIcons.ContainsKey(deleteId)) {
			Destroy(inAppNotificationIcons[deleteId]);
			inAppNotificationIcons.Remove(deleteId);
		}

		if(deleteId >= 0) {
			SocialManager.Instance.CloseInAppNotification(deleteId);
		}

		// Clearing the current entry makes SetNextInAppNotification restart at index 0.
		currentlyDisplayedInAppNotification = null;

		// The banner is hidden when the list is now empty, otherwise the next entry is drawn
		// straight away without a tween.
		if(!SetNextInAppNotification(false)) {
			HideInAppNotifications();
		} else {
			UpdateCurrentNotification();
		}
	}

	public void OnInAppNotificationClicked() {
		lastNotificationTypeClicked = currentlyDisplayedInAppNotification.type;

		// Reset on every click, before the per-type handling.
		Competition.Instance.browsingCompetitionEntries = false;

		SocialManager.Instance.LogAnalyticsEvent("Notifications", "notification clicked", currentlyDisplayedInAppNotification.type);

		// Types without a case do nothing, so the banner stays up. The design-opening cases close
		// only once the design is available locally. mesh_ready leaves the notification open.
		switch(currentlyDisplayedInAppNotification.type) {
		case "competition":
			Competition.Instance.OnCompetitionNotificationClicked();
			break;

		case "liked":
			OpenTargetDesign();
			break;

		case "liked_multiple":
		case "comment_multiple":
		case "mesh_uploaded":
			CloseNotification();
			break;

		case "comment":
			OpenTargetDesign();
			break;

		case "featured":
			OpenTargetDesign();
			break;

		case "mesh_ready":
			OpenImportedMesh();
			break;

		case "message":
		case "direct_message":
			ShowMessage();
			break;

		case "graphics_change":
			if(!UserSettings.Instance.settingsSettings.activeInHierarchy) {
				UserSettings.Instance.OnShowProfileMasterPanelClicked();
				UserSettings.Instance.buttonSettings.OnClick();
			}

			CloseNotification();
			break;

		case "tokens":
			ShowTokenAward();
			break;

		case "set_password":
			if(!UserSettings.Instance.settingsSettings.activeInHierarchy) {
				UserSettings.Instance.OnShowProfileMasterPanelClicked();
				UserSettings.Instance.buttonSettings.OnClick();
			}

			CloseNotification();
			break;

		case "in_school_prompt":
			SocialManager.Instance.LogAnalyticsScreen("School details popup");
			PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.SchoolDetails, PopupType.enter_email);

			CloseNotification();
			break;

		case "teacher_challenge":

			SocialManager.Instance.GetUsersActiveChallenges(HandleSocialEvents.Instance.gameObject);
			OpenChallengeList();
			CloseNotification();
			break;

        case "prompt_to_review":
            // The popup reads the message before CloseNotification clears the current entry, so
            // this order matters. The popup's answer is sent by name to ThisUserLovesTheApp on
            // this object.
            SocialManager.Instance.LogAnalyticsEvent("Notifications", "opened review notification / " + currentlyDisplayedInAppNotification.ab_key, currentlyDisplayedInAppNotification.ab_key.ToString());

            LanguageManager lm = LanguageManager.Instance;
            PopupManager.Instance.ShowYesNoPopup("Question", currentlyDisplayedInAppNotification.message, lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"), this.gameObject, "ThisUserLovesTheApp", PopupType.message);

			CloseNotification();
			break;

		case "design_stl_ready":
			MakerAssets.Instance.ShowFileInput(FileInputType.Stl);

			CloseNotification();
			break;
		}
	}

	public bool IsInValidPlaceForNotification() {
		// Returns false while a login, tutorial, profile panel, popup, mesh importer screen,
		// level-up stinger, masked makers, completion panel or upload progress is showing.
		if(LoginRegistationManagerNew.Instance.inLoginProcess) {
			return false;
		}
		if(TutorialManager.Instance.IsATutorialRunning()) {
			return false;
		}
		if(UserSettings.Instance.profileMasterPanel.activeSelf) {
			return false;
		}
		if(PopupManager.Instance.CurrentPopup != null || PopupManager.Instance.currentTextPopup != null) {
			return false;
		}
		if(MeshImporter.Instance.panel.activeInHierarchy) {
			return false;
		}
		if(LevelUpStinger.Instance.IsVisible) {
			return false;
		}
		if(MaskedMakers.Instance.AreVisible) {
			return false;
		}
		if(CompleteStepsHandler.Instance.completeMasterPanel.activeSelf) {
			return false;
		}
		if(MeshImporter.Instance != null && MeshImporter.Instance.uploadProgressObject.activeSelf) {
			return false;
		}

		return true;
	}

    public void ThisUserLovesTheApp(bool lovesIt) {

        LanguageManager lm = LanguageManager.Instance;
        // A yes leads to a second yes/no popup whose answer reaches WriteAReview. A no opens the
        // feedback text input instead.
        if(lovesIt) {
            PopupManager.Instance.ShowYesNoPopup("Question", "That's great! Will you take a minute to rate CyneRa for us? Together we can create a whole world of Makers!", lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"), this.gameObject, "WriteAReview", PopupType.message);
        } else {
            PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.Feedback, PopupType.message);
		}
	}

	public void WriteAReview(bool willWrite) {
		if(willWrite) {
			// Application.OpenURL hands this market: address to the platform.
			Application.OpenURL("market://details?id=com.cynera.cynera");
		}
	}

	public void OpenTargetDesign() {
		// The design is looked up in the local cache, and the result is null when it is not there
		// yet.
		DesignManager.Instance.selectedDesign = DesignManager.Instance.GetDesign(currentlyDisplayedInAppNotification.target_uid);

		// Closes whichever overlay is in front: a menu popup, the editor or a competition panel.
		// Leaving the editor skips the gallery navigation below.
		bool goBackToGallery = true;
		if(PopupManager.Instance.currentMenuPopup != null) {
			// A popup whose name contains "Action" is destroyed itself. Any other popup is
			// destroyed through its parent object.
			if(PopupManager.Instance.currentMenuPopup.name.Contains("Action")) {
				Destroy(PopupManager.Instance.currentMenuPopup.gameObject);
			} else {
				Destroy(PopupManager.Instance.currentMenuPopup.transform.parent.gameObject);
			}

			cameThroughNotification = true;
		} else if (ShapeManager.Instance.isEditorEnabled) {
			DesignManager.Instance.LeaveEditor(true, false);

			goBackToGallery = false;
		} else if (Competition.Instance.zonePanel.activeSelf || Competition.Instance.entryPanel.activeSelf) {
			if (Competition.Instance.zonePanel.activeSelf) {
				Competition.Instance.DisplayCompetitionZone(false, false, true);
			} else {
				Competition.Instance.ToggleCompetitionEntryPage(false);
			}
			EventManager.EnableHomeScreenCameras(true);
			cameThroughNotification = true;
		}

		if(goBackToGallery) {
			UserSettings.Instance.OnShowProfileMasterPanelClicked();
			UserSettings.Instance.profileSettings.SetActive(false);
			UserSettings.Instance.OnShowMyDesignsClicked(true);
			DesignManager.Instance.ShowSelectedGalleryItem(true);

			UserSettings.Instance.buttonProfile.ChangeSelection(false);
		}

		if(DesignManager.Instance.selectedDesign != null) {
			if(DesignManager.Instance.selectedDesign.GetThumbnailSnapshot() == null &&
			   DesignManager.Instance.selectedDesign.thumbnailUrl != string.Empty && SocialManager.IsConnectedToInternet) {

				StartCoroutine(SocialManager.Instance.GetCoverPicture(DesignManager.Instance.selectedDesign, false, false, SelectedGalleryItem.Instance.gameObject, string.Empty, -1));
			}

			// Requests up to 10 comments for a comment notification. The ids already loaded are
			// sent as a comma-joined list, for example "4,7" for two comments.
			if(lastNotificationTypeClicked == "comment") {
				SelectedGalleryItem.Instance.ShowCommentsPanel();
				string[] commentIdentifiers = new string[DesignManager.Instance.selectedDesign.commentList.Count];
				for(int i=0; i<DesignManager.Instance.selectedDesign.commentList.Count; i++) {
					commentIdentifiers[i] = DesignManager.Instance.selectedDesign.commentList[i].id.ToString();
				}
				
				string existingComments = string.Join(",", commentIdentifiers);
				SocialManager.Instance.GetComments(DesignManager.Instance.selectedDesign.globalUID, 0, existingComments, 10, HandleSocialEvents.Instance.gameObject);
			}

			CloseNotification();
		} else {
			// When the design is not cached, it is fetched by uid. loadReason tells the loader to
			// open comments, and the notification stays open here.
			SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
			SelectedGalleryItem.Instance.loadReason = lastNotificationTypeClicked == "comment" ? SelectedGalleryItem.enuLoadReason.Comments : SelectedGalleryItem.enuLoadReason.None;
			StartCoroutine(SocialManager.Instance.PreviewDesign(currentlyDisplayedInAppNotification.target_uid, false, HandleSocialEvents.Instance.gameObject));
		}

		// Cleared on every path.
		ChallengeManager.Instance.cameThroughChallenge = false;
	}

	public void OpenChallengeList() {

		// Uses the same overlay closing as OpenTargetDesign. The challenge screen is skipped only
		// when the editor was being left.
		bool goBackToHomeScreen = true;


		if(PopupManager.Instance.currentMenuPopup != null) {
			if(PopupManager.Instance.currentMenuPopup.name.Contains("Action")) {
				Destroy(PopupManager.Instance.currentMenuPopup.gameObject);
			} else {
				Destroy(PopupManager.Instance.currentMenuPopup.transform.parent.gameObject);
			}
		} else if (ShapeManager.Instance.isEditorEnabled) {
			DesignManager.Instance.LeaveEditor(true, false);
			
			goBackToHomeScreen = false;
		} else if (Competition.Instance.zonePanel.activeSelf || Competition.Instance.entryPanel.activeSelf) {
			if (Competition.Instance.zonePanel.activeSelf) {
				Competition.Instance.DisplayCompetitionZone(false, false, true);
			} else {
				Competition.Instance.ToggleCompetitionEntryPage(false);
			}
		} 

		if(goBackToHomeScreen) {
			ChallengeManager.Instance.ShowChallengeScreen();

		}
	}

	private void OpenImportedMesh() {
		// Passes the notification id along with the target uid. The banner entry is not closed
		// here.
		MeshImporter.Instance.OpenMesh(currentlyDisplayedInAppNotification.id, currentlyDisplayedInAppNotification.target_uid);
	}

	private void ShowMessage() {
		LanguageManager lm = LanguageManager.Instance;
		
		// The url is the link extracted from the message by AddInAppNotification.
		PopupManager.Instance.ShowInfoPopup(	lm.GetTextValue("PopupTitleMessage"),
		                                    currentlyDisplayedInAppNotification.message,
		                                    lm.GetTextValue("ButtonOk"), null, string.Empty, false,
		                                    PopupType.message,
		                                    string.Empty,
		                                    currentlyDisplayedInAppNotification.url);

		CloseNotification();
	}

	private void ShowTokenAward() {
		LanguageManager lm = LanguageManager.Instance;

		// The pig label is set to the balance before the award so that each dropped token can
		// count it up by one.
		ReferenceManagerStart.Instance.pigObjectText.text = SocialManager.Instance.tokens.ToString();
		SocialManager.Instance.GainedTokens(currentlyDisplayedInAppNotification.tokens, true);

		ReferenceManagerStart.Instance.tokenPanelHeaderLabel.text = currentlyDisplayedInAppNotification.message;
		ReferenceManagerStart.Instance.tokenPanelMessageLabel.text = lm.GetTextValue("RewardTokensEarned").Replace("<arg>", currentlyDisplayedInAppNotification.tokens.ToString());
		
		ReferenceManagerStart.Instance.tokenAwardPanel.SetActive(true);

		// The token count is passed before CloseNotification clears the current entry.
		StartCoroutine(CreateLevelTokensToDrop(currentlyDisplayedInAppNotification.tokens));
		CloseNotification();
	}

	/// <summary>
	/// Waits 1 s, then spawns one token every 0.35 s, each falling for 1 s. Three tokens spawn at
	/// 1.0, 1.35 and 1.7 s. Only the token and its direct children are moved to the Popups layer.
	/// </summary>
	private System.Collections.IEnumerator CreateLevelTokensToDrop(int numTokens) {
		yield return new WaitForSeconds(1);
		for(int i=0; i<numTokens; i++) {
			GameObject token = NGUITools.AddChild(ReferenceManagerStart.Instance.tokenStartTransform.gameObject, LevelUpStinger.Instance.tokenPrefab);
			token.layer = LayerMask.NameToLayer("Popups");
			foreach(Transform child in token.transform) {
				child.gameObject.layer = LayerMask.NameToLayer("Popups");
			}
			token.name = i.ToString();

			iTween.MoveTo(token, iTween.Hash("position", ReferenceManagerStart.Instance.tokenEndTransform.transform.position, 
			                                 "time", 1f, 
			                                 "easetype", "easeInQuart", 
			                                 "oncomplete", "TokenDropComplete",
			                                 "oncompletetarget", this.gameObject,
			                                 "oncompleteparams", token));

			yield return new WaitForSeconds(0.35f);
		}
	}

	/// <summary>
	/// Receives the token passed as oncompleteparams, removes it, shakes the pig and adds one to
	/// its counter.
	/// </summary>
	void TokenDropComplete(GameObject token) {
		Destroy(token);

		iTween.PunchRotation(ReferenceManagerStart.Instance.pigObject, iTween.Hash("z", 5f, "islocal", true, "time", 0.5f));
		// Assumes the label still holds a plain integer; it is set to the balance before the
		// award in ShowTokenAward.
		ReferenceManagerStart.Instance.pigObjectText.text = (int.Parse(ReferenceManagerStart.Instance.pigObjectText.text) + 1).ToString();
	}

	public void RewardCancelButtonPressed(GameObject go = null) {
		ReferenceManagerStart.Instance.tokenAwardPanel.SetActive(false);
	}

	public void RewardShopButtonPressed(GameObject go = null) {
        ReferenceManagerStart.Instance.tokenAwardPanel.SetActive(false);
        // Hides the award panel and opens the shape explorer.
        ShapeExplorer.Instance.Open(false);
    }
}
