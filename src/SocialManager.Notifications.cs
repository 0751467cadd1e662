using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using DataModel;
using JsonFx.Json;

public partial class SocialManager : MonoBehaviour
{

    /// <summary>
    /// Builds a question request. A logged-in user is identified by the session credentials, and
    /// sEmail is ignored. A logged-out user is identified only by sEmail. The reply is routed to
    /// pReceiver under the "SendQuestion" tag.
    /// </summary>
    public void SendQuestion(int nType, string sEmail, string sMessage, string sDesignID, GameObject pReceiver)		// Sends a question to the user services
    {
        WWWForm pForm = new WWWForm();
        // if logged in
        if (m_bIsLoggedIn)
        {
            string sTokenResponse = GetToken(false);
            string sSessionToken = m_sSessionToken;
            pForm.AddField("username", m_sUsername);
            // For every application except Maker3D, the username is also sent as the "email"
            // field. The same check appears in the other credential blocks below.
            if(application != EnuApplication.Maker3D)
                pForm.AddField("email", m_sUsername);
            // The "password" field carries the session token, not the user's password.
            pForm.AddField("password", sSessionToken);
            pForm.AddField("token", sTokenResponse);
        }
        else
            pForm.AddField("email", sEmail);
        // common params

        pForm.AddField("type", nType);
        pForm.AddField("message", sMessage);
        // The DesignUID field is left out when the caller passes String.Empty, so questions that
        // are not about a design send no design field at all.
        if (sDesignID != String.Empty) // if there is a designuid, send it
            pForm.AddField("DesignUID", sDesignID);
        pForm.AddField("method", "SendQuestion");
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "SendQuestion", pReceiver, 20f, 3, null, null));
    }

    /// <summary>
    /// Unlike SendQuestion, there is no email fallback here. A logged-out call sends only subject,
    /// message and method.
    /// </summary>
    public void SendNotification(string sSubject, string sMessage, GameObject pReceiver)		// Sends a notification to the user services
    {
        WWWForm pForm = new WWWForm();

        // if logged in
        if (m_bIsLoggedIn)
        {
            string sTokenResponse = GetToken(false);
            string sSessionToken = m_sSessionToken;
            pForm.AddField("username", m_sUsername);
            if(application != EnuApplication.Maker3D)
                pForm.AddField("email", m_sUsername);
            pForm.AddField("password", sSessionToken);
            pForm.AddField("token", sTokenResponse);
            // user_id is added only in the logged-in branch, because OnLoggedOut resets m_nUserID
            // to 0.
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("subject", sSubject);
        pForm.AddField("message", sMessage);
        pForm.AddField("method", "SendNotification");
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "SendNotification", pReceiver, 20f, 3, null, null));
    }


    /// <summary>
    /// The credential fields are sent whether or not the user is logged in. After logout they hold
    /// the empty strings set by OnLoggedOut, and only user_id depends on m_bIsLoggedIn.
    /// </summary>
    public void GetUserNotifications(GameObject pReceiver)		// Requests the user's notifications from the user services
    {
        WWWForm pForm = new WWWForm();

        string sTokenResponse = GetToken(false);
        string sSessionToken = m_sSessionToken;
        pForm.AddField("username", m_sUsername);
        if(application != EnuApplication.Maker3D)
            pForm.AddField("email", m_sUsername);
        if (m_bIsLoggedIn) {
            pForm.AddField("user_id", m_nUserID); // Only for logged in user
        }
        pForm.AddField("password", sSessionToken);
        pForm.AddField("token", sTokenResponse);
        // Sends the app version with the request, as SendSchoolDetails and ShareOnActivityFeed
        // also do.
        pForm.AddField("version", appVersion);

        pForm.AddField("method", "GetUserNotifications");
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "GetUserNotifications", pReceiver, 20f, 3, null, null));
    }

    // Tell the service the notification has been shown to the user
    public void NotificationShownToUser(int notification_id)
    {
        // Reads the token before the form is built. The credential block here has no "email" or
        // "version" field, unlike GetUserNotifications.
        string sTokenResponse = GetToken(false);
        string sSessionToken = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sSessionToken);
        pForm.AddField("token", sTokenResponse);
        if (m_bIsLoggedIn) {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("notification_id", notification_id);
        pForm.AddField("method", "NotificationShownToUser");

        // Passes a null receiver, so no GameObject is handed the reply for this acknowledgement.
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "NotificationShownToUser", null, 20f, 3, null, null));
    }

    // Tell the service to close the In-app notification
    public void CloseInAppNotification(int notification_id)
    {
        // Uses the same field set as NotificationShownToUser and differs only in the method name.
        string sTokenResponse = GetToken(false);
        string sSessionToken = m_sSessionToken;

        WWWForm pForm = new WWWForm();
        pForm.AddField("username", m_sUsername);
        pForm.AddField("password", sSessionToken);
        pForm.AddField("token", sTokenResponse);
        if (m_bIsLoggedIn) {
            pForm.AddField("user_id", m_nUserID);
        }
        pForm.AddField("notification_id", notification_id);
        pForm.AddField("method", "CloseInAppNotification");

        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "CloseInAppNotification", null, 20f, 3, null, null));
    }

    // get whether app should currently be censoring words
    public void GetShouldCensor()
    {
        // Sends only the method name, with no credentials, so it can run before login.
        WWWForm pForm = new WWWForm();
        pForm.AddField("method", "GetShouldCensor");
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "GetShouldCensor", null, 20f, 3, null, null));
    }

    /// <summary>
    /// Uses the same credential block as GetUserNotifications, then appends the three school
    /// contact fields.
    /// </summary>
    public void SendSchoolDetails(string contactName, string contactEmail, string schoolName, GameObject pReceiver) {

        WWWForm pForm = new WWWForm ();

        string sTokenResponse = GetToken(false);
        string sSessionToken = m_sSessionToken;
        pForm.AddField("username", m_sUsername);
        if(application != EnuApplication.Maker3D)
            pForm.AddField("email", m_sUsername);
        if (m_bIsLoggedIn) {
            pForm.AddField("user_id", m_nUserID); // Only for logged in user
        }
        pForm.AddField("password", sSessionToken);
        pForm.AddField("token", sTokenResponse);
        pForm.AddField("version", appVersion);

        pForm.AddField("method", "SendSchoolDetails");
        pForm.AddField ("contact_name", contactName);
        pForm.AddField ("contact_email", contactEmail);
        pForm.AddField ("school_name", schoolName);
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "SendSchoolDetails", pReceiver, 20f, 3, null, null));
    }
    
    /// <summary>
    /// Uses the same credential block as GetUserNotifications. The share payload field names are
    /// capitalised ("Description", "DesignUID").
    /// </summary>
    public void ShareOnActivityFeed(string description, string designUID, GameObject pReceiver) {
        
        WWWForm pForm = new WWWForm ();
        
        string sTokenResponse = GetToken(false);
        string sSessionToken = m_sSessionToken;
        pForm.AddField("username", m_sUsername);
        if(application != EnuApplication.Maker3D)
            pForm.AddField("email", m_sUsername);
        if (m_bIsLoggedIn) {
            pForm.AddField("user_id", m_nUserID); // Only for logged in user
        }
        pForm.AddField("password", sSessionToken);
        pForm.AddField("token", sTokenResponse);
        pForm.AddField("version", appVersion);
        
        pForm.AddField("method", "ShareOnActivityFeed");
        pForm.AddField ("Description", description);
        pForm.AddField ("DesignUID", designUID);
        StartCoroutine(PerformQuery(m_sServiceUrl, pForm, "ShareOnActivityFeed", pReceiver, 20f, 3, null, null));
    }

    /// <summary>
    /// Tears down all per-user state across the app's singletons, then shows either the group login
    /// screen or the normal login screen.
    /// </summary>
    public void OnLoggedOut()
    {

        // Logs the analytics event first, because the email, username and user id it reports are
        // cleared just below.
        LogAnalyticsEvent("Account", "Logout (normal)", m_sEmail + " : " + m_sUsername + " : " + m_nUserID);

        m_bIsLoggedIn = false;

        UserSettings.Instance.ClearPointsInformation();

        m_sEmail = string.Empty;
        m_sUsername = string.Empty;

        if ((HeroEditor.Instance != null))
        {
            HeroEditor.Instance.goToEditHero = false;
            HeroEditor.Instance.waitingForHeroReward = false;
            HeroEditor.Instance.ClearEditorHero();
        }

        // During a group login the stored password and group username are kept, so the group login
        // screen shown at the end still has them.
        if (!Instance.m_bGroupLoginActive) {
            m_sPassword = string.Empty;
            m_sGroupUsername = string.Empty;
        }
        m_sSessionToken = string.Empty;
        // Resetting the user id to 0 keeps later requests from sending a stale user_id.
        m_nUserID = 0;
        m_bCanExportKeychain = false;
        m_bCanExportDoodler = false;
        m_bCanExportAvatar = false;
        m_bCanExportBlocker = false;
        m_bCanExportToyDesigner = false;
        m_bCanExportGears = false;
        m_googleUID = string.Empty;

        UserSettings.Instance.wasInShop = false;

        UserSettings.Instance.heroPictureRenderer.GetComponent<MakeGrayscale>().SetTexture(null);
        if (HeroEditor.Instance != null)
        {
            HeroEditor.Instance.skinColour = Color.white;
            // Restores the default hair colour, brown (155, 95, 14) on a 0–255 scale, together
            // with a white skin colour.
            HeroEditor.Instance.hairColour = new Color(155f/255f, 95f/255f, 14f/255f);
        }

        if (Competition.Instance != null && Competition.Instance.currentCompetitionDetails != null) {
            Competition.Instance.ClearCurrentCompetition();
        }

        // Closes the competition entry page and the competition zone only if they are currently
        // active.
        if (Competition.Instance.entryPanel.activeSelf) {
            Competition.Instance.ToggleCompetitionEntryPage(false);
        }
        if (Competition.Instance.zonePanel.activeSelf) {
            Competition.Instance.DisplayCompetitionZone(false, false, true);
        }

        if (SelectedGalleryItem.Instance != null) {
            SelectedGalleryItem.Instance.ResetPurchaseState();
        }

        if (ImageEditor.Instance != null) {
            ImageEditor.Instance.OnCancelButtonClicked(null);
        }

        if (ShapeExplorer.Instance.rootObject.activeInHierarchy)
        {
            ShapeExplorer.Instance.Close();
        }

        ShapeExplorer.Instance.ResetInternalPacks();

        // Empties the block, shape and hero pack lists so the next user's packs are loaded fresh.
        // The no-unlocks-left flags are reset with them.
        ShapeExplorer.Instance.blockPackDatas.Clear();
        ShapeExplorer.Instance.shapePackDatas.Clear();
        ShapeExplorer.Instance.heroPackDatas.Clear();

        ShapeExplorer.Instance.userHasNoShaperUnlocksLeft = false;
        ShapeExplorer.Instance.userHasNoBlockerUnlocksLeft = false;
        ShapeExplorer.Instance.userHasNoHeroUnlocksLeft = false;

        if (ChallengeManager.Instance != null)
        {
            ChallengeManager.Instance.ClearChallenges();
            ChallengeManager.Instance.HideChallengeScreen();
            ChallengeManager.Instance.activeTab.gameObject.SetActive(true);
            ChallengeManager.Instance.completedTab.gameObject.SetActive(true);
            ChallengeManager.Instance.newlyCompletedIndicatorObject.SetActive(false);
        }

        if (ShapePanelManager.Instance != null)
        {
            ShapeExplorer.Instance.StopCoroutine("GetSmallShapePackImagesCoroutine");
            ShapePanelManager.Instance.newShapesBadge.SetActive(false);
        }

        if (VoxelPanelManager.Instance!=null)
        {
            VoxelPanelManager.Instance.newShapesBadge.SetActive(false);
        }

        // Remove any pending in-app notifications
        NotificationsManager.Instance.ClearInAppNotifications();
        // Backdates the last set-password notification time to one hour before now.
        NotificationsManager.Instance.lastSetPasswordNotification = DateTime.Now.Subtract(new TimeSpan(1,0,0));
        // Turns off notification polling, after the pending in-app notifications have been
        // cleared.
        NotificationsManager.Instance.SwitchPollingStatus(false);
        ShapeExplorer.Instance.outOfOrderSign.SetActive(false);

        if (DesignManager.Instance.UIPanel3D && DesignManager.Instance.UIPanel3D.activeSelf)
            DesignManager.Instance.UIPanel3D.SetActive(false);

        if (DesignManager.Instance.UIPanelDoodler && DesignManager.Instance.UIPanelDoodler.activeSelf)
			DesignManager.Instance.UIPanelDoodler.SetActive(false);

        if (DesignManager.Instance.UIPanelVoxel && DesignManager.Instance.UIPanelVoxel.activeSelf)
            DesignManager.Instance.UIPanelVoxel.SetActive(false);

        // Display the unlock code/key info for users that arent paid up
		UserSettings.Instance.unlockCodeInput.gameObject.SetActive(true);
        UserSettings.Instance.licenseKeyDescription.SetActive(false);
		UserSettings.Instance.sectionUnlocked.SetActive(false);
        UserSettings.Instance.unlockCodeInput.value = string.Empty;
		
        // Log out of the website too
        SampleWebView.onLogOut();
        
        // This branch runs only while the design editor is open. It discards unsaved shape edits,
        // then leaves the editor.
        if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled) {
            if (BuyOptions.Instance != null) {
                Destroy(BuyOptions.Instance.gameObject); // only one in the scene when in editor
            }

            if (ShapeEditor.IsShapeEditorEnabled) {
			    ShapeEditor.Instance.DiscardChanges();
			}

			DesignInfo pCurrDesign = ShapeManager.Instance.GetDesign();
			if (pCurrDesign != null)
			{
				// Sets the design's last-change time to the last save time and clears the snapshot
				// and rotation flags before LeaveEditor is called. For Pictodeck, the colour
				// pickers' change flags are cleared as well.
				pCurrDesign.lastChange = ShapeManager.Instance.lastChangeSaveTime;
				ShapeManager.Instance.needsASnapshot = false;
				ShapeManager.Instance.viewRotatedSinceSave = false;
                if (Instance.application == EnuApplication.Pictodeck) {
                    ShapeManager.Instance.wheelsColorPicker.hasAnyColorChanged = false;
                    ShapeManager.Instance.trucksColorPicker.hasAnyColorChanged = false;
                }
			}
			
			DesignManager.Instance.LeaveEditor(false, false);
            ShapeManager.Instance.HideLoadingIndicator();
        }
        // Designs, meshes and user settings are cleared after the editor has been left, whether or
        // not it was open.
        DesignManager.Instance.ClearDesigns();
        MeshManager.Instance.ClearMeshes();
        UserSettings.Instance.Clear();

        if (ShapeManager.Instance) {
            ShapeManager.Instance.lastEditedDesignId = string.Empty;
        }

        HandleSocialEvents.Instance.ClearLists();
        DesignManager.Instance.HideLoadingIndicator();
		HandleSocialEvents.Instance.isLoggedIn = false;
		
		// Clears the in-progress flag so that a later login or logout can proceed.
		m_bLoggingInOutInProgress = false;
        
        Application.runInBackground = false;

        // The gallery item and menu popups are closed only when none of the listed login steps is
        // on screen.
        if (!LoginRegistationManagerNew.Instance.loginStep1_5.activeInHierarchy
            && !LoginRegistationManagerNew.Instance.loginStep2.activeInHierarchy
            && !LoginRegistationManagerNew.Instance.loginStep3a.activeInHierarchy
            && !LoginRegistationManagerNew.Instance.loginStep3b1.activeInHierarchy
            && !LoginRegistationManagerNew.Instance.loginStep3b2.activeInHierarchy
        )
        {
            if (null != SelectedGalleryItem.Instance && SelectedGalleryItem.Instance.gameObject.activeSelf)
                DesignManager.Instance.HideSelectedGalleryItem(false);

            if (null != PopupManager.Instance.currentMenuPopup) { 
                if (PopupManager.Instance.currentMenuPopup.name == "ModuleSelection")
                    Destroy(PopupManager.Instance.currentMenuPopup.transform.parent.gameObject); // parent because popup has background
                else if (PopupManager.Instance.currentMenuPopup.name == "ActionSelectionPopup")
                    Destroy(PopupManager.Instance.currentMenuPopup.gameObject);
            }
        }

        // A group login returns to the group login screen and keeps the saved auto-login
        // preferences. Otherwise auto-login, the display name and the saved user id are reset and
        // saved before the normal login screen is shown.
        if (m_bGroupLoginActive) {
            LoginRegistationManagerNew.Instance.ShowGroupLoginScreen();
            LoginRegistationManagerNew.Instance.userButtonLabel.text = string.Empty;
            UserSettings.Instance.UpdateProfileButton(false, false, false);
            UserSettings.Instance.HideMasterPanel();
            ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);
            ReferenceManagerSplash.Instance.loginScreenCamera.enabled = true;
            ReferenceManagerSplash.Instance.loginScreenCamera.GetComponent<UICamera>().enabled = true;
            LoginRegistationManagerNew.Instance.loginScreenShowRequested = true;
        }
        else {
            PlayerPrefs.SetInt("AutoLogin", 0);
            PlayerPrefs.SetString("DisplayName", string.Empty);
            PlayerPrefs.SetInt("UserID", 0);
            PlayerPrefs.Save();
            LoginRegistationManagerNew.Instance.ShowLoginScreen(false);
        }
    }

    private string CleanUnicode(string textStore)
    {
        List<string> matches = new List<string>();
        int start = -1;
        while (true)
        {
            // The loop ends when IndexOf returns -1, or at an escape with fewer than four
            // characters after it. Because the search restarts at start + 1, every occurrence
            // before that is found, including ones that overlap.
            start = textStore.IndexOf("\\u", start + 1);
            // An escape takes six characters: the backslash, the u and four hex digits. end is the
            // index just past it, so end equal to Length still fits.
            int end = start + 6; // \uxxxx
            if (start > -1 && end <= textStore.Length)
            {
                // idend is the length of the digit part, end minus idstart, which is always 4. For
                // example, start 3 gives idstart 5 and a Substring of length 4.
                int idstart = start + 2, idend = end - idstart;
                matches.Add(textStore.Substring(idstart, idend));
            }
            else
                break;
        }
        foreach (string m in matches)
        {
            int unicode;
            // Digits that are not valid hex, such as "zz12", fail TryParse and are skipped, so
            // that text is left unchanged.
            if (!Int32.TryParse(m, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out unicode))
                continue;
            // Replace removes every occurrence of that escape in the string, so a repeated match
            // finds nothing more to remove on its later passes.
            if (unicode >= 0xD800 && unicode <= 0xDFFF)
                textStore = textStore.Replace("\\u" + m, "");
        }
        return textStore;
    }

    /// <summary>
    /// Linear search of _repliesPending that returns the first reply whose id matches, or null when
    /// none does.
    /// </summary>
    private ReplyToProcess GetReplyById(string id)
    {
        foreach (ReplyToProcess reply in _repliesPending)
        {
            if (reply.id == id)
                return reply;
        }
        return null;
    }

    /// <summary>
    /// Spending more than the current balance logs an error and returns before any change, so the
    /// balance never goes negative through this method. Example: with tokens 10, spending 3 leaves
    /// 7, updates the profile label to "7" and calls AwardTokens(-3, null).
    /// </summary>
    public void UsedTokens(int numSpent) {
        if (numSpent > tokens) {
            Debug.LogError("user spent more tokens than they owen... shouldn't reach here");
            return;
        }
        tokens -= numSpent;
        UserSettings.Instance.buttonProfileTokensLabel.text = "" + tokens;
        AwardTokens(-numSpent, null);
    }

    /// <summary>
    /// There is no range check here, so a negative numGained lowers the balance. The label update
    /// can be skipped, but AwardTokens is called either way.
    /// </summary>
    public void GainedTokens(int numGained, bool updateLabel = true) {
        tokens += numGained;
        if (updateLabel) {
            UserSettings.Instance.buttonProfileTokensLabel.text = "" + tokens;
        }
        AwardTokens(numGained, null);
    }

}
