/*
 * Runs the in-app design competition: it holds the current competition and the user's own entry,
 * shows the competition zone with its banner and countdown, runs the entry form, and fills the
 * entry description and hall-of-fame panel. Server data comes in through SetCompetitionFromArray
 * into currentCompetitionDetails, which most other methods read without a null check, so it has to
 * be set before the zone or the entry form opens. Submissions and description requests go out
 * through SocialManager with this gameObject, and HandleReplies handles the replies by their
 * request_type string. The goBackToZone and selectingNewEntry flags decide where closing the entry
 * form leads, while _defaultAgeGroupValue and _submissionIdToReplace carry state from opening the
 * form to submitting and replacing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ArabicSupport;
using UnityEngine;

public class Competition : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so whichever Competition wakes last is the one every static caller reaches.
	/// </summary>
	public static Competition Instance;

	/// <summary>
	/// Set by SearchCurrentCompetitionInGallery; when false, SetCompetitionDescriptionPanelState
	/// hides the description and decision tabs.
	/// </summary>
	public bool inHallOfFame;
	/// <summary>
	/// IsWaitingForDesign searches this list, and PreviewDesignReply removes an id from it once
	/// that design's reply arrives.
	/// </summary>
	private List<string> _designIdsIAmWaitingFor = new List<string>();
	public CompetitionDetails currentCompetitionDetails;
	/// <summary>
	/// The zone's tile for the user's own entry; DisplayCompetitionZone swaps its design info only
	/// when it shows a different design from the submission.
	/// </summary>
	public BrowserItemClick currentUserSubmission;
    /// <summary>
    /// While true, opening the entry form leaves the selected gallery item alone, and closing the
    /// form calls ChooseNewEntry again instead of showing that item.
    /// </summary>
    public bool selectingNewEntry;
	public bool browsingCompetitionEntries;

	public GameObject existingEntryPanel;
	public GameObject noExistingEntryPanel;

	public Color alterableTextColour;
	public Color unalterableTextColour;

	/// <summary>
	/// Set from ExistingSubmissionId in a failed submit reply and sent back by ReplaceSubmission
	/// when the user agrees to replace.
	/// </summary>
	private string _submissionIdToReplace = string.Empty;
	
	/// <summary>
	/// The age-group prompt text, cached the first time the form opens; SubmitDesignEntry treats a
	/// popup still holding this text as "no age chosen".
	/// </summary>
	private string _defaultAgeGroupValue = string.Empty;

	public string termsText;

	public GameObject entryPanel;
	public UILabel entry_titleLabel;
	public UILabel entry_descriptionLabel;
	public UIInput entry_designNameInput;
	public UIInput entry_designDescriptionInput;
	public UIToggle entry_agreedToggle;
	public UITexture entry_designPicture;
	public UIPopupList entry_ageRangePopup;
	public UIInput entry_emailInput;

	public GameObject zonePanel;
	public UITexture zone_bannerImage;
	public GameObject zone_bannerLoadingIndicator;
	public UILabel zone_countdownLabel;
	public UILabel zone_titleLabel;

	/// <summary>
	/// When true, closing the entry form reopens the competition zone. The close path clears it
	/// first, and DisplayCompetitionZone clears it too.
	/// </summary>
	public bool goBackToZone;

	public GameObject competitionDescriptionPanel;
	public GameObject descriptionPanel_descriptionObject;
	public GameObject descriptionPanel_loadingObject;
	public UILabel descriptionPanel_descriptionLabel;
	public UILabel descriptionPanel_userLabel;
	public UILabel descriptionPanel_titleLabel;
	public UIButtonSelectable descriptionPanel_likeButton;
	public UISprite descriptionPanel_heartSprite;

	public UISprite hallOfFamePanelRibbonSprite;
	public UILabel hallOfFameResultLabel;
	public UILabel hallOfFameDecisionLabel;
	public UIButtonSelectable hallOfFameTabDescription;
	public UIButtonSelectable hallOfFameTabDecision;
	
	private int _currentSlotIndex;
	private int _judgesCommentBackgroundHeight;
	private int _judgesLabelHeight;

	public UILabel daysLabel, hoursLabel, minutesLabel, secondsLabel;

	void Awake()
	{
		Debug.Log("Competition awake");
		Instance = this;
	}

	/// <summary>
	/// Refreshes the countdown every frame while the zone shows. Each field is padded to two
	/// digits, so 3 days 4 hours shows "03" and "04", while 120 days shows "120", and after the end
	/// time the values turn negative, such as "-01".
	/// </summary>
	private void Update()
	{
		if(zonePanel != null && zonePanel.activeInHierarchy)
		{
			var timeRemaining = currentCompetitionDetails.end_time - DateTime.UtcNow;
			daysLabel.text = timeRemaining.Days.ToString("00");
			hoursLabel.text = timeRemaining.Hours.ToString("00");
			minutesLabel.text = timeRemaining.Minutes.ToString("00");
			secondsLabel.text = timeRemaining.Seconds.ToString("00");
		}
	}

	/// <summary>
	/// Reads a parsed server response. The competition entry that comes last in the array wins,
	/// since each pass overwrites the same details object, and its id is returned. An empty array
	/// returns -1. Ids arrive as strings and go through int.Parse, so a non-numeric id throws.
	/// </summary>
	public int SetCompetitionFromArray(Dictionary<string, object> aCompetitionArray)
	{
		var competitionId = -1;

		var competitionDetailsArray = (Dictionary<string, object>[])aCompetitionArray["Competition"];

		foreach(var competitionData in competitionDetailsArray)
		{
			competitionId = int.Parse((string)competitionData["id"]);
			var title = (string)competitionData["title"];
			var description = (string)competitionData["description"];
			var tips = (string)competitionData["email_tips"];
			var subject = (string)competitionData["email_subject"];
			var subjectExt = (string)competitionData["email_subject_extended"];
			var jury = (string)competitionData["email_jury"];
			var prize = (string)competitionData["email_prize"];
			var termsAndConditions = (string)competitionData["terms_and_conditions"];
			var email_title = (string)competitionData["email_title"];
			var language = (string)competitionData["language"];
			var endTime = Convert.ToDateTime((string)competitionData["end_time"]);

			// SetCurrentCompetition reuses the existing details object, so a userSubmission set
			// earlier stays in place when this response has no CurrentUserSubmission key.
			Instance.SetCurrentCompetition(competitionId, title, description, tips, subject, email_title, subjectExt, jury, prize, termsAndConditions, language, endTime);
		}
		
		if(aCompetitionArray.ContainsKey("CurrentUserSubmission"))
		{
			var currentUserSubmissionArray = (Dictionary<string, object>[])aCompetitionArray["CurrentUserSubmission"];

			// Every entry overwrites userSubmission, so only the last one is kept.
			foreach(var userSubmissionData in currentUserSubmissionArray)
			{
				var newSubmission = new CompetitionSubmission();
				newSubmission.id = int.Parse((string)userSubmissionData["id"]);
				newSubmission.design_id = (string)userSubmissionData["design_id"];
				newSubmission.submission_description = (string)userSubmissionData["description"];
				currentCompetitionDetails.userSubmission = newSubmission;
			}
		}

		return competitionId;
	}

	/// <summary>
	/// Records a locally chosen design as the user's entry before the server knows about it, with
	/// id -1 in place of a server id and an empty description.
	/// </summary>
	public void SetNewUserSubmission(string designUID)
	{
		var newSubmission = new CompetitionSubmission();
		newSubmission.id = -1;
		newSubmission.design_id = designUID;
		newSubmission.submission_description = string.Empty;
		currentCompetitionDetails.userSubmission = newSubmission;
	}

	/// <summary>
	/// Fills the single shared details object, creating it on first use, so every field is
	/// overwritten on each call.
	/// </summary>
	public void SetCurrentCompetition(int cId, string cTitle, string cDescription, string cTips, string cSubject,
		string cEmailTitle, string cSubjectExt, string cJury, string cPrize, string cTermsAndConditions, string language, DateTime endTime) {
		if (currentCompetitionDetails == null)
			currentCompetitionDetails = new CompetitionDetails();
		
		currentCompetitionDetails.id = cId;
		currentCompetitionDetails.title = cTitle;
		currentCompetitionDetails.description = cDescription;
		currentCompetitionDetails.tips = cTips;
		currentCompetitionDetails.subject = cSubject;
		currentCompetitionDetails.email_title = cEmailTitle;
		currentCompetitionDetails.subjectExt = cSubjectExt;
		currentCompetitionDetails.jury = cJury;
		currentCompetitionDetails.prize = cPrize;
		// The banner address combines the active server address, the competition id and the loaded
		// language code. For id 42 it ends in get_small_banner/42.jpg with the language code as
		// the l parameter, so the banner follows both competition and language.
		currentCompetitionDetails.banner_url = SocialManager.Instance.activeWebServerAddress + "/competitions/get_small_banner/" + cId + ".jpg?l=" + SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
		currentCompetitionDetails.termsAndConditions = cTermsAndConditions;
		currentCompetitionDetails.language = language;
		currentCompetitionDetails.end_time = endTime;
		Debug.Log("Current competition is " + cTitle);
	}

	/// <summary>
	/// After this call, methods that read currentCompetitionDetails and have no null check fail.
	/// OnWinButtonPressed checks for null and shows a "no competition" popup.
	/// </summary>
	public void ClearCurrentCompetition() {
		currentCompetitionDetails = null;
	}

	public void GoToEditorAndViewEntry() {
		DesignManager.Instance.StartGoToEditor("Customise", SelectedGalleryItem.Instance.customiseButtonSmall, false);
	}

	/// <summary>
	/// Opens the panel in its loading state and asks the server for the selected design's entry
	/// description. The FetchCompetitionEntryDescription branch of HandleReplies swaps the loading
	/// object for the filled-in description.
	/// </summary>
	public void SetCompetitionDescriptionPanelState(bool show, EnuDesignType designType = EnuDesignType.Normal) {
		if(show) {
			competitionDescriptionPanel.SetActive(true);
			descriptionPanel_descriptionObject.SetActive(false);
			descriptionPanel_likeButton.gameObject.SetActive(false);
			descriptionPanel_loadingObject.SetActive(true);
			// Both tabs are turned on before the description tab's OnClick runs, so the click acts
			// on an active tab. The tabs are then hidden again outside the hall of fame.
			hallOfFameTabDescription.gameObject.SetActive(true);
			hallOfFameTabDecision.gameObject.SetActive(true);
			hallOfFameTabDescription.OnClick();
			
			if (!inHallOfFame)
			{
				hallOfFameTabDescription.gameObject.SetActive(false);
				hallOfFameTabDecision.gameObject.SetActive(false);
			}
			
			SocialManager.Instance.FetchCompetitionEntryDescription(currentCompetitionDetails.id, DesignManager.Instance.selectedDesign.globalUID, gameObject);
		}
		else {
			competitionDescriptionPanel.SetActive(false);
		}
	}

	public bool IsWaitingForDesign(string design_id) {
		foreach(var id in _designIdsIAmWaitingFor) {
			if(id == design_id) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Toggles the entry form. Opening it needs a current competition. If the user already has an
	/// entry for a different design, the form opens only after a yes in the replace popup, which
	/// calls ReplacePopupResponse by name, so renaming that method breaks the popup. The same
	/// design opens straight away, and a later submit then updates that entry.
	/// </summary>
	public void OnWinButtonPressed(GameObject go = null) {
        SocialManager.Instance.LogAnalyticsEvent("Gallery", "Pressed win button", string.Empty);
		var action = !entryPanel.activeSelf;
		if(action) {
			if(currentCompetitionDetails == null) {
				PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("CompNoCompetitionTitle"), SmartLocalization.LanguageManager.Instance.GetTextValue("CompNoCompetitionContent"), SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonOk"));
				return;
			}

			if(currentCompetitionDetails.userSubmission != null && DesignManager.Instance.selectedDesign.globalUID != currentCompetitionDetails.userSubmission.design_id) {
				PopupManager.Instance.ShowReplaceSubmissionPopup(gameObject, "ReplacePopupResponse");
				return;
			}
			ToggleCompetitionEntryPage(true);
		}
		else {
			ToggleCompetitionEntryPage(false);
		}
	}

	/// <summary>
	/// Opening hides My Designs, fills the form from the competition and the selected design, and
	/// prefills the email. Closing resets the terms toggle and description, then goes back to the
	/// zone, the gallery item or the new-entry gallery, checked in that order.
	/// </summary>
	public void ToggleCompetitionEntryPage(bool enabling) {
		if(enabling) {
			UserSettings.Instance.settingsMyDesigns.SetActive(false);

            if(!selectingNewEntry)
			   SelectedGalleryItem.Instance.gameObject.SetActive(false);

			entry_titleLabel.text = currentCompetitionDetails.title;
			// Subject, extended subject, jury, tips and prize are joined with blank lines between
			// them. An empty field still leaves its pair of line breaks.
			entry_descriptionLabel.text = currentCompetitionDetails.subject + "\n\n" + currentCompetitionDetails.subjectExt + "\n\n" + currentCompetitionDetails.jury + "\n\n" + currentCompetitionDetails.tips + "\n\n" + currentCompetitionDetails.prize;

			SetDesignOnCompetitionEntryPage(DesignManager.Instance.selectedDesign);
			entryPanel.SetActive(true);

			// Runs only on the first open. On later opens the popup keeps whatever age the user
			// last chose, and the cached prompt text remains the value that SubmitDesignEntry
			// rejects.
			if(_defaultAgeGroupValue == string.Empty) {
				entry_ageRangePopup.value = SmartLocalization.LanguageManager.Instance.GetTextValue("CompChooseAgeGroup");
				// For the fa-IR culture the prompt is passed through ArabicFixer.Fix before
				// caching. GetDescriptionPrompt makes the same change, so the comparisons in
				// SubmitDesignEntry still match.
				if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
					entry_ageRangePopup.value = ArabicFixer.Fix(entry_ageRangePopup.value, false, false);
				_defaultAgeGroupValue = entry_ageRangePopup.value;
			}

			if(SocialManager.Instance.m_sEmail != string.Empty) {
				entry_emailInput.value = SocialManager.Instance.m_sEmail;
			}
			else {
				entry_emailInput.value = string.Empty;
			}

            SocialManager.Instance.LogAnalyticsScreen("Competition entry");
		}
		else {
			UserSettings.Instance.settingsMyDesigns.SetActive(true);
			entryPanel.SetActive(false);
			entry_agreedToggle.value = false;
			entry_designDescriptionInput.value = string.Empty;

            // goBackToZone is reset before DisplayCompetitionZone runs, so the next close does not
            // bounce back to the zone again.
            if(goBackToZone) {
                goBackToZone = false;
                DisplayCompetitionZone(true, false, true);
            }
            else if(!selectingNewEntry) {
                SelectedGalleryItem.Instance.gameObject.SetActive(true);
            }
            else {
                ChooseNewEntry();
            }
		}
	}

	/// <summary>
	/// Receives the answer from the popup opened in OnWinButtonPressed. A no leaves the form
	/// closed.
	/// </summary>
	public void ReplacePopupResponse(bool opt) {
		if(opt) {
			ToggleCompetitionEntryPage(true);
		}
	}

	public void ShowTermsAndConditions() {
		SocialManager.Instance.LogAnalyticsEvent("Competition", "Terms and conditions button pressed", string.Empty);
		PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleTerms"), currentCompetitionDetails.termsAndConditions, "OK");
	}

	public void ShowTips() {
		SocialManager.Instance.LogAnalyticsEvent("Competition", "More info button pressed", string.Empty);
		PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonMoreInfo"), currentCompetitionDetails.tips, "OK", null, string.Empty, false, PopupType.message, currentCompetitionDetails.language);
	}

	/// <summary>
	/// Closes the zone without refetching, restores the profile button and returns to the module
	/// picker.
	/// </summary>
	public void ZoneBackButtonPress() {
		DisplayCompetitionZone(false, false, true);
		UserSettings.Instance.UpdateProfileButton(true, true);

		PopupManager.Instance.ShowModuleSelectionPopup();
	}

	/// <summary>
	/// Clears whatever is in front before showing the zone, taking the first match of: an open menu
	/// popup, the editor, the entry form, then the home screen or gallery item. Leaving the editor
	/// skips showing the zone.
	/// </summary>
	public void OnCompetitionNotificationClicked()
	{
		var zoneVisible = true;

		if(PopupManager.Instance.currentMenuPopup != null) {
			// Popups named with "Action" are destroyed directly. Any other popup is destroyed
			// through its parent object, which removes its container as well.
			if(PopupManager.Instance.currentMenuPopup.name.Contains("Action")) {
				Destroy(PopupManager.Instance.currentMenuPopup.gameObject);
			}
			else {
				Destroy(PopupManager.Instance.currentMenuPopup.transform.parent.gameObject);
			}
		}
		else if(ShapeManager.Instance.isEditorEnabled) {
			DesignManager.Instance.LeaveEditor();
			zoneVisible = false;
		}
		else if(Instance.entryPanel.activeSelf) {
			Instance.ToggleCompetitionEntryPage(false);
		}
		else if(ReferenceManagerStart.Instance.homePageCamera.enabled || SelectedGalleryItem.Instance.gameObject.activeSelf) {
			EventManager.EnableHomeScreenCameras(false);

			if(SelectedGalleryItem.Instance.gameObject.activeSelf) {
				DesignManager.Instance.HideSelectedGalleryItem();
            }
		}

		if(zoneVisible) {
			DisplayCompetitionZone(true, false, false);
        }

        NotificationsManager.Instance.CloseNotification();
	}

	/// <summary>
	/// Showing the zone switches the current module to Competition, resets the slot index, starts
	/// the banner load and picks the existing-entry or no-entry panel. Hiding it destroys the
	/// banner texture so the next visit loads it again.
	/// </summary>
	public void DisplayCompetitionZone(bool visible, bool dontShowVisible = false, bool fetchNewDesigns = true) {
		zonePanel.SetActive(visible);

		if(visible) {
            EventManager.EnableHomeScreenCameras(false);
            DesignManager.Instance.currentModule = EnuDesignType.Competition;
			DesignManager.Instance.currentModulePopupIndex = 0;
			goBackToZone = false;

			LoginRegistationManagerNew.Instance.backButton.SetActive(true);
			zone_titleLabel.text = currentCompetitionDetails.title;
			_currentSlotIndex = 0;
			StartCoroutine(RefreshBannerImage());

            if(currentCompetitionDetails.userSubmission != null) {
                noExistingEntryPanel.SetActive(false);
                existingEntryPanel.SetActive(true);
            }
			else if(currentCompetitionDetails.userSubmission == null) {
                existingEntryPanel.SetActive(false);
                noExistingEntryPanel.SetActive(true);
            }

            if(currentCompetitionDetails.userSubmission != null && currentUserSubmission != null) {
				// The entry tile is rebuilt only when it has no design or shows a different design
				// from the submission. The design must be among ownedDesigns; if it is not, the
				// tile is left as it was.
				if(currentUserSubmission.designInfo == null || currentCompetitionDetails.userSubmission.design_id != currentUserSubmission.designInfo.globalUID) {
					if(DesignManager.Instance.ListContainsDesign(DesignManager.Instance.ownedDesigns, currentCompetitionDetails.userSubmission.design_id)) {
						currentUserSubmission.designInfo = DesignManager.Instance.GetDesignInfoFromList(DesignManager.Instance.ownedDesigns, currentCompetitionDetails.userSubmission.design_id);
						currentUserSubmission.RefreshDesignInfo(false);
						currentUserSubmission.labelDescription.text = currentCompetitionDetails.userSubmission.submission_description;
						currentUserSubmission.labelTitle.text = currentUserSubmission.designInfo.title;

						// A cover picture is downloaded only when there is no thumbnail snapshot,
						// the design has a thumbnail URL and the device is online.
						if(currentUserSubmission.designInfo != null && currentUserSubmission.designInfo.GetThumbnailSnapshot() == null && currentUserSubmission.designInfo.thumbnailUrl != string.Empty && SocialManager.IsConnectedToInternet) {
							StartCoroutine(SocialManager.Instance.GetCoverPicture(currentUserSubmission.designInfo, true, true, currentUserSubmission.gameObject));
                        }
					}
				}
			}

            if(SocialManager.Instance.m_bIsConnectedToInternet) {
                SocialManager.Instance.LogAnalyticsScreen("Competition zone");
                SocialManager.Instance.AwardPoints("visit_competition_zone", null);
            }
        }
		else 
        {
			Destroy(zone_bannerImage.mainTexture);
		}
	}

	/// <summary>
	/// Loads the zone banner from a disk cache or the server. The cache directory keeps one file
	/// per competition id, and every other .jpg in it is deleted. For competition 7,
	/// competition_7.jpg stays and competition_6.jpg is removed.
	/// </summary>
	private IEnumerator RefreshBannerImage()
	{
		// A small placeholder texture; LoadImage resizes it to the cached image.
		var tex = new Texture2D(4, 4);
		zone_bannerLoadingIndicator.gameObject.SetActive(true);

        var directory = MakerAssets.PATH_UI_TEXTURES + "competitions\\";
		if(!Directory.Exists(directory)) {
			Directory.CreateDirectory(directory);
		}

		var filePath = directory + "competition_" + currentCompetitionDetails.id + ".jpg";
		var fileImage = new FileInfo(filePath);
		
		var files = Directory.GetFiles(directory, "*.jpg");
		foreach(var f in files) {
			var info = new FileInfo(f);
			if(info.Name != "competition_" + currentCompetitionDetails.id.ToString() + ".jpg") {
				File.Delete(f);
			}
		}

		if(fileImage.Exists) {
			Debug.Log("texture exists in " + filePath);
			FileStream fs = fileImage.OpenRead();
			byte[] tempBytes = new byte[fileImage.Length];
			// Reads the whole cached file into memory in one call, sized from the file length.
			fs.Read(tempBytes, 0, (int)fileImage.Length);
			fs.Close();

			tex.LoadImage(tempBytes);
		}
		else {
			var location = currentCompetitionDetails.banner_url;
			// The download puts its result into m_dRequestedTextures under the URL. The entry is
			// taken out straight after, so the dictionary does not keep the texture.
			yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, string.Empty, 2, true));
			tex = SocialManager.Instance.m_dRequestedTextures[location];
			SocialManager.Instance.m_dRequestedTextures.Remove(location);

            if(tex != null) {
				Debug.Log("files doesn't exist. Saving to " + filePath);
				var fs = fileImage.OpenWrite();
				var bytes = tex.EncodeToPNG();
				
				// OpenWrite does not truncate an existing file, so the length is set to zero
				// before writing.
				fs.SetLength(0);
				fs.Flush();
				fs.Write(bytes, 0, bytes.Length);
				fs.Close();
			}
		}

		// The download can finish after the zone has closed. The texture is applied only while the
		// zone is still showing.
		if(zonePanel.activeInHierarchy) {
			zone_bannerLoadingIndicator.gameObject.SetActive(false);
			zone_bannerImage.mainTexture = tex;
		}
	}

	/// <summary>
	/// Called when a design the zone asked for arrives. It removes that id from the waiting list
	/// and moves on to the next slot.
	/// </summary>
	public void PreviewDesignReply(DesignInfo designInfo) {
		_designIdsIAmWaitingFor.Remove(designInfo.globalUID);

		_currentSlotIndex++;
	}
	
	

	/// <summary>
	/// Fills the form's name, description and picture from a design. The description shows the
	/// existing entry's text if there is one, otherwise the localized prompt, which
	/// SubmitDesignEntry rejects if it is left unchanged.
	/// </summary>
	public void SetDesignOnCompetitionEntryPage(DesignInfo designInfo) {
		if(designInfo.title != string.Empty) {
			var designName = designInfo.title;
            if(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                designName = ArabicFixer.Fix(designName, false, false);
            entry_designNameInput.value = designName;
        }
		else {
			entry_designNameInput.value = string.Empty;
		}

		if(currentCompetitionDetails.userSubmission != null) {
			entry_designDescriptionInput.value = currentCompetitionDetails.userSubmission.submission_description;
        }
		else {
			entry_designDescriptionInput.value = GetDescriptionPrompt();
        }

		var sp = designInfo.GetThumbnailSnapshot();
		if(sp != null) {
			entry_designPicture.mainTexture = sp;
			// The object name records the texture size, for example "Picture size: 400x300", so it
			// can be read in the hierarchy.
			entry_designPicture.name = "Picture size: " + entry_designPicture.mainTexture.width + "x" + entry_designPicture.mainTexture.height;

			// Center-crops the snapshot at its native pixel scale. For a 200x200 widget and a
			// 400x300 texture, scale is 0.5 by about 0.667, giving a UV rect at 0.25, 0.167 of
			// that size. A texture smaller than the widget gives scales above 1 and a negative
			// offset.
			var scaleX = (float)entry_designPicture.width / entry_designPicture.mainTexture.width;
			var scaleY = (float)entry_designPicture.height / entry_designPicture.mainTexture.height;
			entry_designPicture.uvRect = new UnityEngine.Rect (0.5f*(1-scaleX), 0.5f*(1-scaleY), scaleX, scaleY);
        }
	}

	/// <summary>
	/// Saves a title typed on the entry form straight into the selected design. It trims the input
	/// and then removes inner CR, LF and tab characters without putting spaces in their place, so
	/// "my\tdesign" becomes "mydesign".
	/// </summary>
	public void OnTitleTextboxSubmit() {
		var inputValue = UIInput.current.value;
		inputValue = inputValue.Trim();

		var designInfo = DesignManager.Instance.selectedDesign;

		inputValue = inputValue.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty);
		designInfo.title = inputValue;
		designInfo.modificationDate = DateTime.Now;
		var timestamp = designInfo.modificationDate.ToUniversalTime().ToString(SocialManager.TIMESTAMP_FORMAT);

		// The frame count assumes 30 frames per second, so a 2.5-second animation gives 75 frames.
		var totalFrames = Mathf.RoundToInt(designInfo.GetAnimationLength() * 30f);

		HandleSocialEvents.Instance.SaveChanges(designInfo, false, totalFrames);
		
		// An empty title clears the field. Any other title is also copied to the gallery item's
		// label in its normal colour.
		if(inputValue == string.Empty)
			entry_designNameInput.value = string.Empty;
		else {
			SelectedGalleryItem.Instance.titleLabel.text = inputValue;
			SelectedGalleryItem.Instance.titleLabel.color = SelectedGalleryItem.Instance.titleNormalColour;
		}
	}

	public void OnSubmitDesignButtonClicked() {
        SocialManager.Instance.LogAnalyticsEvent("Competition", "Submit design button pressed", DesignManager.Instance.selectedDesign.globalUID);
		SubmitDesignEntry();
	}
	
	/// <summary>
	/// Checks the form in a fixed order and stops at the first failure with a popup: terms agreed,
	/// description entered and not the prompt, design titled, age chosen, then email. Only after
	/// all of these does it store a valid email and send the entry.
	/// </summary>
	public void SubmitDesignEntry() {
		if(!entry_agreedToggle.value) {
			PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleTerms"), SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentMustAgreeToTerms"), "OK");
			return;
		}
		else if(entry_designDescriptionInput.value == string.Empty || entry_designDescriptionInput.value == GetDescriptionPrompt()) {
			PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleSubmissionError"), SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentMustEnterDescription"), "OK");
			return;
		}
		else if(DesignManager.Instance.selectedDesign.title == string.Empty) {
			PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleSubmissionError"), SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentMustEnterTitle"), "OK");
			return;
		}
		else if(entry_ageRangePopup.value == _defaultAgeGroupValue) {
			PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleSubmissionError"), SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentMustChooseAge"), "OK");
			return;
		}
		else {
			var email = entry_emailInput.value.Trim();
			var emailValid = Regex.IsMatch(email, @"^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+(?:[A-Z]{2,4}|museum)$", RegexOptions.IgnoreCase);

			// An invalid or empty email blocks submission only when GetCodeID returns 0. Otherwise
			// the entry goes out without updating the stored email.
			if(!emailValid && UserSettings.Instance.GetCodeID() == 0) {
                PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleSubmissionError"), SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentEmailRequired"), "OK");
				return;
			}

			if(emailValid) {
				// A valid email is pushed to the server and copied into SocialManager and the
				// settings field, so later forms prefill it.
				SocialManager.Instance.SetEmail(email, HandleSocialEvents.Instance.gameObject);
				SocialManager.Instance.m_sEmail = email;
				UserSettings.Instance.emailInput.value = email;
			}

			if(SocialManager.Instance.m_bIsConnectedToInternet) {
				// When an entry exists its design id is sent, so the server can tell a new entry
				// from a change. Otherwise an empty string is sent. The reply is handled by the
				// SubmitDesignToCompetition branch of HandleReplies.
				var existingEntryID = (currentCompetitionDetails != null && currentCompetitionDetails.userSubmission != null) ? currentCompetitionDetails.userSubmission.design_id : string.Empty;
				var designInfo = DesignManager.Instance.selectedDesign;
				SocialManager.Instance.SubmitDesignToCompetition(currentCompetitionDetails.id, designInfo.globalUID, entry_designDescriptionInput.value, entry_ageRangePopup.value, gameObject, existingEntryID);
				DesignManager.Instance.ShowLoadingIndicator(false);
			}
			else if(!SocialManager.IsConnectedToInternet) {
				if(SocialManager.Instance.application == EnuApplication.Maker3D) {
					var language = SmartLocalization.LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(language.GetTextValue("PopupTitle17"), language.GetTextValue("ConnectionError"), language.GetTextValue("ButtonOk"));
				}
				else {
					PopupManager.Instance.ShowInfoPopup("Network Error", "No network connection available.", "OK");
                }
            }
		}
	}

	/// <summary>
	/// Answer to the server's "already entered" question: a yes sends the entry again, naming the
	/// submission it replaces.
	/// </summary>
	public void ReplaceSubmission(bool replace) {
		if(replace) {
			// Sends the submission id taken from the server's ExistingSubmissionId reply, not the
			// existing design id that SubmitDesignEntry sends.
			SocialManager.Instance.SubmitDesignToCompetition(currentCompetitionDetails.id, DesignManager.Instance.selectedDesign.globalUID, entry_designDescriptionInput.value, entry_ageRangePopup.value, gameObject, _submissionIdToReplace);
			DesignManager.Instance.ShowLoadingIndicator(false);
		}
	}

	/// <summary>
	/// Same text as the one SubmitDesignEntry compares against. For fa-IR, both pass through
	/// ArabicFixer.Fix, so the match holds.
	/// </summary>
	private string GetDescriptionPrompt() {
		var prompt = SmartLocalization.LanguageManager.Instance.GetTextValue("CompEnterDescription");
		if(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			prompt = ArabicFixer.Fix(prompt, false, false);
		return prompt;
	}

	/// <summary>
	/// Hides the zone and opens My Designs in the gallery. Until selectingNewEntry is changed,
	/// closing the entry form returns here.
	/// </summary>
	public void ChooseNewEntry() {
		selectingNewEntry = true;
		DesignManager.Instance.StartChangeGalleryWhenLoaded(DesignManager.Instance.buttonMyDesigns);
		zonePanel.SetActive(false);

		EventManager.EnableHomeScreenCameras(true);
	}

	public void GoToHallOfFame() {
		SearchCurrentCompetitionInGallery(true);
	}

	/// <summary>
	/// Unlike GoToHallOfFame, this also sets the current module to Competition before searching.
	/// </summary>
	public void GoToCurrentEntries() {
		DesignManager.Instance.currentModule = EnuDesignType.Competition;
		SearchCurrentCompetitionInGallery(false);
	}

	/// <summary>
	/// Closes the entry form before checking the zone, because closing the form can reopen the zone
	/// when goBackToZone is set. The gallery item is hidden after both for the same reason. Then it
	/// clears earlier search results and opens the gallery filtered for hall-of-fame or current
	/// entries.
	/// </summary>
	public void SearchCurrentCompetitionInGallery(bool hallOfFame) {
		inHallOfFame = hallOfFame;
		browsingCompetitionEntries = true;
		if(!ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled) {
			EventManager.EnableHomeScreenCameras(true);
        }

		if(entryPanel.activeInHierarchy) {
			ToggleCompetitionEntryPage(false);
		}

		if(zonePanel.activeInHierarchy) {
			DisplayCompetitionZone(false, false, true);
        }

		if(SelectedGalleryItem.Instance.gameObject.activeSelf) {
			SelectedGalleryItem.Instance.gameObject.SetActive(false);
        }

        LoginRegistationManagerNew.Instance.backButton.SetActive(true);
        UserSettings.Instance.UpdateProfileButton(true, true);
        
		DesignManager.Instance.ClearSearchedDesigns();
		DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonGallery, true, hallOfFame);
	}

	/// <summary>
	/// Dispatches server replies by request_type. In both branches a result of 0 means failure.
	/// Unknown request types are ignored.
	/// </summary>
	private void HandleReplies(Dictionary<string, object> aData) {
		var requestType = (string)aData["request_type"];

		if(requestType == "SubmitDesignToCompetition") {
			DesignManager.Instance.HideLoadingIndicator();

			// A failed submit that names an existing submission becomes a replace question,
			// answered through ReplaceSubmission by name. Any other failure shows a generic error.
			if((int)aData["result"] == 0) {
				if(aData.ContainsKey("ExistingSubmissionId")) {
					var existingSubId = (string)aData["ExistingSubmissionId"];
					var existingSubName = (string)aData["ExistingSubmissionName"];
					_submissionIdToReplace = existingSubId;
					PopupManager.Instance.ShowYesNoPopup("Previous Submission", "You have already submit your '" + existingSubName + "' design for this competition. Would you like to replace it?", "REPLACE", "CANCEL", gameObject, "ReplaceSubmission", PopupType.message, 10);
				}
				else {
					PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleSubmissionError"), SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentSubmissionError"), "OK");
                }
			}
			else {
				var designInfo = DesignManager.Instance.selectedDesign;
				
				var content = string.Empty;

				// The "updated" key separates an edit of the current entry from a new entry. For a
				// new entry the <arg> placeholder in the message becomes the design title.
				if(aData.ContainsKey("updated")) {
					content = SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentSubmissionUpdated");
                }
				else {
					content = SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentSubmissionChanged").Replace("<arg>", designInfo.title);
                }

				PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleDesignSubmit"), content, "OK");

				if(aData.ContainsKey("updated")) {
					currentCompetitionDetails.userSubmission.submission_description = (string)aData["description"];
					// Doubled single quotes in the returned description are collapsed for display,
					// so "it''s" shows as "it's".
					currentUserSubmission.labelDescription.text = currentCompetitionDetails.userSubmission.submission_description.Replace("''", "'");
					SocialManager.Instance.LogAnalyticsEvent("Competition", "Current submission successfully updated", DesignManager.Instance.selectedDesign.globalUID);
				}
				else {
					var newSubmission = new CompetitionSubmission();
					newSubmission.id = int.Parse((string)aData["submission_id"]);
					newSubmission.design_id = DesignManager.Instance.selectedDesign.globalUID;
					// A new entry gets its server id and a description with doubled quotes
					// collapsed. The zone reads it as the user's entry from then on.
					newSubmission.submission_description = ((string)aData["description"]).Replace("''", "'");

					currentCompetitionDetails.userSubmission = newSubmission;
					SocialManager.Instance.LogAnalyticsEvent("Competition", "Submit design successful", DesignManager.Instance.selectedDesign.globalUID);
				}

				// Closing the form then leads back to the zone, the gallery item or new-entry
				// selection, as decided in ToggleCompetitionEntryPage.
				ToggleCompetitionEntryPage(false);
			}
		}
		else if(requestType == "FetchCompetitionEntryDescription") {
			if((int)aData["result"] != 0)
			{
				// Replies for a design that is no longer selected are dropped, so a late answer
				// cannot fill the panel with the wrong entry.
				if ((string)aData["design_id"] != DesignManager.Instance.selectedDesign.globalUID)
				{
					return;
				}
				var language = SmartLocalization.LanguageManager.Instance;
			    var like = DesignManager.Instance.selectedDesign.isLikedByMe ? language.GetTextValue("DetailsPanel10") : language.GetTextValue("DetailsPanel9");
                if(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                    like = ArabicFixer.Fix(like, false, false);

				descriptionPanel_heartSprite.spriteName = DesignManager.Instance.selectedDesign.isLikedByMe ? "galleryRedHeart" : "galleryWhiteHeart";
				descriptionPanel_loadingObject.SetActive(false);
				descriptionPanel_descriptionObject.SetActive(true);
				descriptionPanel_descriptionLabel.text = (string)aData["description"];
				descriptionPanel_titleLabel.text = DesignManager.Instance.selectedDesign.title == string.Empty ? "untitled" : DesignManager.Instance.selectedDesign.title;
				// The bracketed hex code and [-] are NGUI colour markup around the author name.
				descriptionPanel_userLabel.text = "by [FFBE00]" + DesignManager.Instance.selectedDesign.authorName + "[-]";
				descriptionPanel_likeButton.gameObject.SetActive(true);
				descriptionPanel_likeButton.ChangeSelection(DesignManager.Instance.selectedDesign.isLikedByMe);
                Competition.Instance.descriptionPanel_likeButton.GetComponentInChildren<UILabel>().text = like;
				
				if(aData.ContainsKey("hall_of_fame_array")) {
					var winner = DesignManager.Instance.selectedDesign.competitionStatus == "winner";

					var hofData = (Dictionary<string, object>)aData["hall_of_fame_array"];
					// Only the teacher_email_title and judges_comment keys are used; any other key
					// in the hall-of-fame data is skipped.
					foreach(var kvp in hofData) {
						if(kvp.Key == "teacher_email_title") {
							// The rank word depends on the design's status: "winner" gives Winner,
							// and any other status gives Runner-up.
							var rankString = winner ? "[fada9e]Winner[-]" : "[259ff8]Runner-up[-]";
							hallOfFameResultLabel.text = "Awarded " + rankString + " in the '" + (string)kvp.Value + "' competition";
						}
						else if(kvp.Key == "judges_comment") {
							hallOfFameDecisionLabel.text = "'" + kvp.Value + "'";
						}
					}

					hallOfFamePanelRibbonSprite.spriteName = GetSpriteNameFromSubmissionStatus(DesignManager.Instance.selectedDesign.competitionStatus);
				}
			}
			else {
				Debug.Log("Couldn't get description for design : " + DesignManager.Instance.selectedDesign.globalUID);
			}
		}
	}

	/// <summary>
	/// Only the exact status "winner" gets the gold medal. Any other value, including null or
	/// empty, gets silver.
	/// </summary>
	public string GetSpriteNameFromSubmissionStatus(string status) {
		if(status == "winner")
			return "goldmedal_large";

		return "silvermedal_large";
	}

	private void Shuffle(List<CompetitionSubmission> list) {
		System.Random rng = new System.Random();
		int n = list.Count;  
		while(n > 1) {  
			n--;  
			int k = rng.Next(n + 1);
			CompetitionSubmission value = list[k];  
			list[k] = list[n];  
			list[n] = value;  
		}  
	}
}
