/*
 * Drives one configurable dialog: a Show method fills its labels, tints the coloured background
 * and buttons from one colour, grows the background to fit the message, and records a receiver
 * GameObject plus a method name. When a button is clicked, its handler reports the choice through
 * Unity's SendMessage. The handler passes a position string when the other buttons of a
 * multi-button layout are active, and otherwise a bool or no argument. It then clears
 * PopupManager's current popup (the left button only when it is this one) and destroys the popup
 * object. A Show method must run before any click, because the receiver starts null and the
 * message starts empty, and then the handlers send nothing. Update separately polls a licence
 * input for eight-character codes and applies a resize that ShowInfoPopup defers to the next
 * frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ArabicSupport;
using SmartLocalization;

public class SimplePopup : MonoBehaviour
{
    public GameObject popupRoot = null;
    public bool singleButton = false;
    public bool yesNoButtons = false;

    public UILabel titleLabel = null;
    public UILabel messageLabel = null;

    public UISprite background = null;
    public UISprite colouredBackground = null;
    public UISprite colouredButtonBackground = null;
    public UISprite icon = null;

    public UIToggle toggle = null;
    public TweenColor tweenColour = null;
    public GameObject imageStrip = null;

    /// <summary>
    /// Faces revealed by ShowMaskedMakers; a null array makes that method do nothing.
    /// </summary>
    public GameObject[] maskedMakerFaces = null;

    public UIButtonSelectable buttonLeft = null;
    public UIButtonSelectable buttonRight = null;
    public UIButtonSelectable buttonCenter = null;
    public UIButtonSelectable buttonBottomLeft = null;
    public UIButtonSelectable buttonBottomRight = null;
    public UIButtonSelectable buttonBottomCenter = null;

    /// <summary>
    /// Both items are filled by ShowReplaceSubmissionPopup: this one with the user's existing
    /// competition entry, the next with the currently selected design.
    /// </summary>
    public BrowserItemClick currentSubmission = null;
    public BrowserItemClick newSubmission = null;

    /// <summary>
    /// An empty string makes OnPopupClicked ignore clicks, so the popup stays open.
    /// </summary>
    public string onClickUrl = string.Empty;        // url to open when the popup is clicked

    /// <summary>
    /// Hidden by the info, yes/no, three-button and five-button setups and shown only by
    /// ShowIncorrectPasswordPopup.
    /// </summary>
    public GameObject incorrectPasswordRegion = null;

    public UILabel clickLabel = null;
    public UILabel linkLabel = null;

    public UIInput titleInput = null;
    public UIInput descriptionInput = null;

    /// <summary>
    /// Set only by ShowEditMeshPopup; when non-null, OnLeftButtonClicked copies the title and
    /// description inputs back into it before responding.
    /// </summary>
    DataModelMesh _dataModelMesh = null;

    public UIInput licenseInput = null;

    public UISprite licenseTick = null;

    /// <summary>
    /// Non-null while a licence submission is pending; Update stops polling the input until
    /// HideLicenceInputLoadingIndicator deletes it and clears this field.
    /// </summary>
    LoadingIndicator _licenceInputLoadingIndicator = null;

    public UISprite titleImage = null;

    public Transform borderTransform = null;

    /// <summary>
    /// Target and method name for SendMessage; a null receiver or an empty message makes every
    /// button handler skip the response but still close the popup.
    /// </summary>
    GameObject responseReceiver = null;
    string responseMessage = string.Empty;

    /// <summary>
    /// Input length seen on the previous poll, so a submission fires on the transition to eight
    /// characters rather than on every frame at eight.
    /// </summary>
    int _previousLicenseLength = 0;

    /// <summary>
    /// Set by ShowInfoPopup so that the height adjustment runs on the next Update; the other Show
    /// methods resize inline instead.
    /// </summary>
    bool adjustRequired = false;

    void Update()
    {
        // Polling happens only in the Maker3D application, only when a licence input exists, and
        // only when no submission is pending.
        if (SocialManager.Instance.application == EnuApplication.Maker3D && licenseInput != null && _licenceInputLoadingIndicator == null)
        {
            int newLicenceCodeLength = licenseInput.value.Length;

            // Example: a user types the eighth character, so the length goes from 7 to 8 and the
            // code is submitted. The next frame sees 8 after 8 and does nothing. Deleting a
            // character (8 to 7) hides the tick or cross.
            if (newLicenceCodeLength == 8 && _previousLicenseLength != 8)
            {
                // _previousLicenseLength is still set to 8 below in this frame, so once the
                // indicator is cleared the same code is not resubmitted unless its length changes.
                _licenceInputLoadingIndicator = UserSettings.Instance.SubmitLicenceCode(licenseInput, licenseTick);
            }
            else if (_previousLicenseLength == 8 && newLicenceCodeLength != 8)
            {
                licenseTick.enabled = false;
            }

            _previousLicenseLength = newLicenceCodeLength;
        }

        if (adjustRequired)
        {
            // AdjustBackgroundHeight clears adjustRequired first, so the resize runs once per
            // ShowInfoPopup call.
            AdjustBackgroundHeight();
        }
    }

    /// <summary>
    /// Always finishes any pending indicator as a success, which shows the tick and notifies
    /// PopupManager. If the stored code ID is 0, it then hides the tick and resets the remembered
    /// length. An input that still holds eight characters is then submitted again on the next
    /// Update.
    /// </summary>
    public void UpdateLicenceSection()
    {
        // CHECK LICENCE CODE
        HideLicenceInputLoadingIndicator(true);

        if (UserSettings.Instance.GetCodeID() == 0)
        {
            licenseTick.enabled = false;
            _previousLicenseLength = 0;
        }
    }

    /// <summary>
    /// hasSucceeded picks the tick or cross sprite, and the sprite is enabled in both cases; only
    /// success calls PopupManager.LicenseKeyAdded.
    /// </summary>
    public void HideLicenceInputLoadingIndicator(bool hasSucceeded)
    {
        // Unity's object-to-bool conversion is false for both null and destroyed objects, so a
        // missing indicator is skipped.
        if (_licenceInputLoadingIndicator)
        {
            _licenceInputLoadingIndicator.DeleteMe();
            _licenceInputLoadingIndicator = null;
        }

        licenseTick.spriteName = hasSucceeded ? "MAK_LicenseTick" : "MAK_LicenseCross";
        licenseTick.enabled = true;

        if (hasSucceeded)
        {
            PopupManager.Instance.LicenseKeyAdded();
        }
    }

    /// <summary>
    /// Sets up the single-button layout: the left and right buttons are hidden when assigned,
    /// leaving the center button as the only choice. Its click therefore goes down the no-argument
    /// branch of OnCenterButtonClicked.
    /// </summary>
    public void ShowInfoPopup(string sTitle, string sMessage, string sButtonLabel, GameObject pResponseReceiver, string sResponseMessage, Color backgroundColour, string spriteName)
    {
        if (buttonLeft)
        {
            buttonLeft.gameObject.SetActive(false);
        }

        if (buttonRight)
        {
            buttonRight.gameObject.SetActive(false);
        }

        if (incorrectPasswordRegion)
        {
            incorrectPasswordRegion.SetActive(false);
        }

        titleLabel.text = sTitle;
        messageLabel.text = sMessage;
        buttonCenter.GetComponentInChildren<UILabel>().text = sButtonLabel;

        colouredBackground.color = backgroundColour;
        // The button strip reuses the background's RGB at lower alpha: for a colour of (1, 0, 0,
        // 1) it becomes (1, 0, 0, 0.25), with hover at 0.15 and pressed at 0.5 alpha.
        colouredButtonBackground.color = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, 0.25f);

        buttonCenter.hover = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, 0.15f);
        buttonCenter.pressed = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, 0.5f);
        buttonCenter.ResetDefaultColours(true, false);

        icon.spriteName = spriteName;

        // The resize is deferred to Update rather than computed here from the label's height.
        adjustRequired = true;

        singleButton = true;
        responseMessage = sResponseMessage;
        responseReceiver = pResponseReceiver;

        // tiwtch focus to ok button
        UIInput.selection = null;
        // Making the center button the selected object lets keyboard or controller confirmation go
        // to it immediately.
        UICamera.selectedObject = buttonCenter.gameObject;
    }


    /// <summary>
    /// Only prefills the inputs from the mesh and stores the response target. Edits reach the mesh
    /// only when the left button is clicked while the right and center buttons are not both active.
    /// </summary>
    public void ShowEditMeshPopup(DataModelMesh dataModelMesh, GameObject pResponseReceiver, string sResponseMessage)
    {
        _dataModelMesh = dataModelMesh;
        titleInput.value = dataModelMesh.localisedName;
        descriptionInput.value = dataModelMesh.localisedDescription;

        responseMessage = sResponseMessage;
        responseReceiver = pResponseReceiver;

    }

    public void ShowMaskedMakers()
    {
        if (maskedMakerFaces == null)
        {
            return;
        }

        // Each face starts at zero scale, is activated, then bounces up to full size over 0.75
        // seconds.
        foreach (GameObject maskedMakerFace in maskedMakerFaces)
        {
            maskedMakerFace.transform.localScale = Vector3.zero;
            maskedMakerFace.SetActive(true);

            iTween.ScaleTo(maskedMakerFace, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBounce"));
        }
    }

    /// <summary>
    /// Grows the background by the message height beyond one line, taking the font size as the
    /// height of one line. Example: a label 72 high with font size 24 adds 48. A one-line label
    /// adds 0, and a label shorter than its font size would shrink the background.
    /// </summary>
    private void AdjustBackgroundHeight()
    {
        adjustRequired = false;

        int messageHeight = messageLabel.height - messageLabel.fontSize;

        background.height = background.height + messageHeight;

        if (borderTransform != null)
        {
            // The border sprite is sized to match the new background exactly.
            borderTransform.GetComponent<UISprite>().SetDimensions((int)background.width, (int)background.height);
        }

        // Anchoring both horizontal edges to the background with zero offset makes the coloured
        // band span the background's full width; its height is not changed here.
        colouredBackground.leftAnchor.SetHorizontal(background.transform, 0f);
        colouredBackground.rightAnchor.SetHorizontal(background.transform, 0f);
    }






    /// <summary>
    /// Left is the yes button and right is the no button, with both labels upper-cased; the center
    /// button is hidden. Only the left button receives the tinted hover and pressed colours.
    /// </summary>
    public void ShowYesNoPopup(string sTitle, string sMessage, string sButtonLabelYes, string sButtonLabelNo, GameObject pResponseReceiver, string sResponseMessage, Color backgroundColour, string spriteName, bool displayToggle = false)
    {
        buttonCenter.gameObject.SetActive(false);

        incorrectPasswordRegion.SetActive(false);

        titleLabel.text = sTitle;
        messageLabel.text = sMessage;
        buttonLeft.GetComponentInChildren<UILabel>().text = sButtonLabelYes.ToUpper();
        buttonRight.GetComponentInChildren<UILabel>().text = sButtonLabelNo.ToUpper();

        colouredBackground.color = backgroundColour;
        colouredButtonBackground.color = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, 0.25f);

        buttonLeft.hover = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, 0.15f);
        buttonLeft.pressed = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, 0.5f);
        buttonLeft.ResetDefaultColours(true, false);

        icon.spriteName = spriteName;

        // The camera icon also brings up the image strip.
        if (spriteName == "p-camera")
        {
            imageStrip.SetActive(true);
        }

        if (displayToggle)
        {
            // A visible toggle makes OnLeftButtonClicked refuse to close until the toggle is
            // ticked, flashing tweenColour instead.
            toggle.gameObject.SetActive(true);
        }

        // Grows only for multi-line messages, and by the same amount as AdjustBackgroundHeight:
        // with height 60 and font 20, both backgrounds gain 40 and the border follows.
        if (messageLabel.height > messageLabel.fontSize)
        {
            int messageHeight = messageLabel.height - messageLabel.fontSize;

            background.SetDimensions(background.width, background.height + messageHeight);
            colouredBackground.SetDimensions(colouredBackground.width, colouredBackground.height + messageHeight);

            if (borderTransform != null)
            {
                borderTransform.GetComponent<UISprite>().SetDimensions(background.width, background.height);
            }
        }

        // With the center button hidden, the left click sends true and the right click sends false
        // to the receiver.
        yesNoButtons = true;
        responseMessage = sResponseMessage;
        responseReceiver = pResponseReceiver;
    }




    /// <summary>
    /// Shows the selected design beside the user's existing competition entry, which is looked up
    /// by ID among the owned designs.
    /// </summary>
    public void ShowReplaceSubmissionPopup(GameObject pResponseReceiver, string sResponseMessage)
    {
        // SETUP DATA FOR NEW SUBMISSION

        newSubmission.SetDesignInfo(DesignManager.Instance.selectedDesign);

        // SETUP DATA FOR CURRENT SUBMISSION
        string userSubmissionID = Competition.Instance.currentCompetitionDetails.userSubmission.design_id;

        currentSubmission.SetDesignInfo(DesignManager.Instance.GetDesignInfoFromList(DesignManager.Instance.ownedDesigns, userSubmissionID));

        // REFRESH THIS NEW SUBMISSION TOOLTIP
        newSubmission.RefreshDesignInfo(false);

        // REFRESH THE CURRENT SUBMISSION TOOLTIP
        currentSubmission.RefreshDesignInfo(false);

        // CHECK IF WE HAVE A THUMBNAIL IMAGE FOR THE BROWSER ITEM
        if (newSubmission.designInfo.GetThumbnailSnapshot() == null && newSubmission.designInfo.thumbnailUrl != string.Empty
            && SocialManager.IsConnectedToInternet)
        {
            // A cover picture is requested only when no thumbnail snapshot is cached, a thumbnail
            // URL exists and the device is online; otherwise the item keeps what it has.
            StartCoroutine(SocialManager.Instance.GetCoverPicture(newSubmission.designInfo, true, true, newSubmission.gameObject, string.Empty, -1));
        }

        // CHECK IF WE HAVE A THUMBNAIL IMAGE FOR CURRENT SUBMISSION
        if (currentSubmission.designInfo.GetThumbnailSnapshot() == null && currentSubmission.designInfo.thumbnailUrl != string.Empty
            && SocialManager.IsConnectedToInternet)
        {
            StartCoroutine(SocialManager.Instance.GetCoverPicture(currentSubmission.designInfo, true, true, currentSubmission.gameObject, string.Empty, -1));
        }

        responseMessage = sResponseMessage;
        responseReceiver = pResponseReceiver;
    }

    /// <summary>
    /// Left, center and right are all shown and labelled in upper case. Because all three are
    /// active, the handlers send "left", "center" or "right" rather than a bool.
    /// </summary>
    public void ShowThreeButtonsPopup(string sTitle, string sMessage, string sLeftButtonLabel, string sCenterButtonLabel, string sRightButtonLabel, GameObject pResponseReceiver, string sResponseMessage, Color backgroundColour, string spriteName)
    {
        incorrectPasswordRegion.SetActive(false);

        titleLabel.text = sTitle;
        messageLabel.text = sMessage;
        buttonLeft.GetComponentInChildren<UILabel>().text = sLeftButtonLabel.ToUpper();
        buttonCenter.GetComponentInChildren<UILabel>().text = sCenterButtonLabel.ToUpper();
        buttonRight.GetComponentInChildren<UILabel>().text = sRightButtonLabel.ToUpper();

        colouredBackground.color = backgroundColour;
        colouredButtonBackground.color = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, 0.25f);

        buttonLeft.hover = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, 0.15f);
        buttonLeft.pressed = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, 0.5f);
        buttonLeft.ResetDefaultColours(true, false);

        icon.spriteName = spriteName;

        // Disabling every UIKeyBinding on the center button stops its key shortcuts from picking
        // the middle option in this layout.
        UIKeyBinding[] keyBindings = buttonCenter.GetComponents<UIKeyBinding>();

        foreach (UIKeyBinding keyBinding in keyBindings)
        {
            keyBinding.enabled = false;
        }

        // Same multi-line growth as in ShowYesNoPopup: both backgrounds gain the extra height, and
        // the border matches the main one.
        if (messageLabel.height > messageLabel.fontSize)
        {
            int messageHeight = messageLabel.height - messageLabel.fontSize;

            background.SetDimensions(background.width, background.height + messageHeight);
            colouredBackground.SetDimensions(colouredBackground.width, colouredBackground.height + messageHeight);

            if (borderTransform != null)
            {
                borderTransform.GetComponent<UISprite>().SetDimensions(background.width, background.height);
            }
        }

        responseMessage = sResponseMessage;
        responseReceiver = pResponseReceiver;
    }


    /// <summary>
    /// Hides the bottom-center button and leaves five choices. The three top buttons stay active,
    /// so the bottom-left and bottom-right clicks send their names as strings. Labels keep their
    /// given case, unlike in the three-button layout.
    /// </summary>
    public void ShowFiveButtonsPopup(string sTitle, string sMessage, string sLeftTopButtonLabel, string sCenterTopButtonLabel, string sRightTopButtonLabel, string sLeftBotButtonLabel, string sRightBotButtonLabel, GameObject pResponseReceiver, string sResponseMessage)
    {
        incorrectPasswordRegion.SetActive(false);

        buttonBottomCenter.gameObject.SetActive(false);

        titleLabel.text = sTitle;
        messageLabel.text = sMessage;
        buttonLeft.GetComponentInChildren<UILabel>().text = sLeftTopButtonLabel;
        buttonCenter.GetComponentInChildren<UILabel>().text = sCenterTopButtonLabel;
        buttonRight.GetComponentInChildren<UILabel>().text = sRightTopButtonLabel;
        buttonBottomLeft.GetComponentInChildren<UILabel>().text = sLeftBotButtonLabel;
        buttonBottomRight.GetComponentInChildren<UILabel>().text = sRightBotButtonLabel;

        // Each button's collider and sprite are made 20 units narrower. The outer buttons also
        // move 10 units outward, so their outer edges stay put while the gaps between buttons
        // widen. A 200-wide sprite becomes 180.
        Vector3 buttonSized = new Vector3(20f, 0, 0f);
        (buttonLeft.GetComponent<Collider>() as BoxCollider).size = (buttonLeft.GetComponent<Collider>() as BoxCollider).size - buttonSized;
        UISprite buttonSprite = buttonLeft.GetComponentInChildren<UISprite>();
        buttonSprite.SetDimensions((int)buttonSprite.width - 20, (int)buttonSprite.height);
        buttonLeft.transform.localPosition = buttonLeft.transform.localPosition - new Vector3(10, 0, 0);

        (buttonRight.GetComponent<Collider>() as BoxCollider).size = (buttonRight.GetComponent<Collider>() as BoxCollider).size - buttonSized;
        buttonSprite = buttonRight.GetComponentInChildren<UISprite>();
        buttonSprite.SetDimensions((int)buttonSprite.width - 20, (int)buttonSprite.height);
        buttonRight.transform.localPosition = buttonRight.transform.localPosition + new Vector3(10, 0, 0);

        (buttonCenter.GetComponent<Collider>() as BoxCollider).size = (buttonCenter.GetComponent<Collider>() as BoxCollider).size - buttonSized;
        buttonSprite = buttonCenter.GetComponentInChildren<UISprite>();
        buttonSprite.SetDimensions((int)buttonSprite.width - 20, (int)buttonSprite.height);


        (buttonBottomLeft.GetComponent<Collider>() as BoxCollider).size = (buttonBottomLeft.GetComponent<Collider>() as BoxCollider).size - buttonSized;
        buttonSprite = buttonBottomLeft.GetComponentInChildren<UISprite>();
        buttonSprite.SetDimensions((int)buttonSprite.width - 20, (int)buttonSprite.height);
        buttonBottomLeft.transform.localPosition = buttonBottomLeft.transform.localPosition - new Vector3(10, 0, 0);

        (buttonBottomRight.GetComponent<Collider>() as BoxCollider).size = (buttonBottomRight.GetComponent<Collider>() as BoxCollider).size - buttonSized;
        buttonSprite = buttonBottomRight.GetComponentInChildren<UISprite>();
        buttonSprite.SetDimensions((int)buttonSprite.width - 20, (int)buttonSprite.height);
        buttonBottomRight.transform.localPosition = buttonBottomRight.transform.localPosition + new Vector3(10, 0, 0);

        // Only the main background and border grow here; the coloured background keeps its height.
        if (messageLabel.height > messageLabel.fontSize)
        {
            int messageHeight = messageLabel.height - messageLabel.fontSize;

            background.SetDimensions(background.width, background.height + messageHeight);

            if (borderTransform != null)
            {
                borderTransform.GetComponent<UISprite>().SetDimensions(background.width, background.height);
            }
        }

        responseMessage = sResponseMessage;
        responseReceiver = pResponseReceiver;
    }



    /// <summary>
    /// Stores only the response target; all other content comes from the popup's own setup.
    /// </summary>
    public void ShowCreatePopup(GameObject pResponseReceiver, string sResponseMessage)
    {
        responseMessage = sResponseMessage;
        responseReceiver = pResponseReceiver;
    }

    /// <summary>
    /// Builds on the info layout with PopupManager's blue and an empty icon sprite name, then
    /// reveals the region that holds the forgotten-password link.
    /// </summary>
    public void ShowIncorrectPasswordPopup(string sTitle, string sMessage, string sButtonLabel, GameObject pResponseReceiver, string sResponseMessage)
    {
        ShowInfoPopup(sTitle, sMessage, sButtonLabel, pResponseReceiver, sResponseMessage, PopupManager.Instance.blue, string.Empty);

        incorrectPasswordRegion.SetActive(true);

        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            // SETUP CLICK HERE LINK
            linkLabel.fontSize = clickLabel.fontSize;

            var languageManager = LanguageManager.Instance;

            clickLabel.text = languageManager.GetTextValue("PopupContent79");
            linkLabel.text = languageManager.GetTextValue("PopupContent80");

            // For the Persian culture, both strings are passed through ArabicFixer before display.
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                clickLabel.text = ArabicFixer.Fix(clickLabel.text, false, false);
                linkLabel.text = ArabicFixer.Fix(linkLabel.text, false, false);
            }

            if (clickLabel.text.Contains(linkLabel.text + 1))
            {
                // This branch splits the sentence: the link label is placed after the lead-in
                // text, and the link text inside clickLabel gets an NGUI colour tag. The link
                // label then shows the link text underlined.
                string tempText = linkLabel.text;

                linkLabel.text = clickLabel.text.Remove(clickLabel.text.IndexOf(linkLabel.text));
                linkLabel.transform.localPosition = clickLabel.transform.localPosition + new Vector3(linkLabel.width, 0, 0);

                clickLabel.text = clickLabel.text.Replace(tempText, string.Format("[00000000]{0}[-]", tempText));

                linkLabel.text = string.Format("[u]{0}[/u]", tempText);
            }
            else
            {
                // Otherwise the whole sentence becomes the link: the link label takes the click
                // text, position and width, wraps by resizing its height, and the click label is
                // hidden.
                linkLabel.text = clickLabel.text;
                linkLabel.transform.localPosition = clickLabel.transform.localPosition;

                linkLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
                linkLabel.width = clickLabel.width;

                clickLabel.enabled = false;
            }

            // The collider is fitted to the text, then padded by half the font size in width and a
            // full font size in height. At font 20, that adds 10 by 20 so that taps near the text
            // still hit.
            linkLabel.ResizeCollider();
            (linkLabel.GetComponent<Collider>() as BoxCollider).size += new Vector3(linkLabel.fontSize * 0.5f, linkLabel.fontSize, 0);
        }

        // Applies in every application and makes room for the link: a click label 40 high at font
        // 20 adds 60 to the background.
        int messageHeight = clickLabel.height + clickLabel.fontSize;

        background.SetDimensions(background.width, background.height + messageHeight);

        if (borderTransform != null)
        {
            borderTransform.GetComponent<UISprite>().SetDimensions(background.width, background.height);
        }
    }

    public void ToggleModuleSelectObjects(bool visible)
    {
        UniflowGallery _gallery = GetComponentInChildren<UniflowGallery>();

        _gallery.ShowingTutorial(true);
    }

    // The module selection popup's module buttons call this (onClick, the module set on each
    // button): a new design in that module.
    public void SelectModule(EnuDesignType module)
    {
        DesignManager.Instance.currentModule = module;
        DesignManager.Instance.StartGoToEditor("Create");
    }



    /// <summary>
    /// Acts only when this object is named "PopupIncorrectPassword". Online, it sends a reset link
    /// for the username typed at login, hides the loading indicator and destroys itself without
    /// clearing CurrentPopup. Offline, it shows a connection-error popup, localised in Maker3D, and
    /// stays open.
    /// </summary>
    public void OnClick()
    {
        // IF THIS IS THE INCORRECT PASSWORD POPUP....
        if (this.gameObject.name == "PopupIncorrectPassword")
        {
            // IF WE HAVE A NETWORK CONNECTION....
            if (SocialManager.IsConnectedToInternet)
            {
                // SEND MAIL, THEN DESTROY POPUP
                SocialManager.Instance.SendForgetPasswordLink(LoginRegistationManagerNew.Instance.usernameInputText, HandleSocialEvents.Instance.gameObject);

                DesignManager.Instance.ShowLoadingIndicator(false);

                Destroy(this.gameObject);
            }
            else
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    // SHOW NO CONNECTION POPUP
                    var languageManager = LanguageManager.Instance;

                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle70"), languageManager.GetTextValue("ConnectionError"), languageManager.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Password Recovery Error", "No network connection available.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
                }
            }
        }
    }

    void OnLeftButtonClicked()
    {
        // While a shown toggle is unticked, the click only replays the colour tween; nothing is
        // sent and the popup stays open.
        if (toggle != null && toggle.gameObject.activeSelf && toggle.value == false)
        {
            tweenColour.ResetToBeginning();
            tweenColour.PlayForward();
        }
        else
        {
            if (responseReceiver != null && responseMessage != string.Empty)
            {
                // The string is sent only in layouts where the right and center buttons are both
                // active (three- and five-button). Yes/no, edit-mesh and similar layouts get true
                // instead.
                if (buttonRight.gameObject.activeSelf && buttonCenter != null && buttonCenter.gameObject.activeSelf)
                {
                    responseReceiver.SendMessage(responseMessage, "left");
                }
                else
                {
                    // IF THIS IS EDIT MESH, UPDATE THE DATA MODEL MESH. OTHERWISE JUST CALL THE RESPONSE RECEIVER WITH TRUE
                    if (_dataModelMesh != null)
                    {
                        _dataModelMesh.meshName = titleInput.value;
                        _dataModelMesh.localisedName = titleInput.value;
                        _dataModelMesh.localisedDescription = descriptionInput.value;
                    }

                    responseReceiver.SendMessage(responseMessage, true);
                }
            }

            // Clears the manager's reference only when it points at this popup, so a popup
            // registered elsewhere is left alone.
            if (PopupManager.Instance.CurrentPopup == this)
            {
                PopupManager.Instance.CurrentPopup = null;
            }

            Destroy(this.gameObject);
        }
    }

    void OnRightButtonClicked()
    {
        if (responseReceiver != null && responseMessage != string.Empty)
        {
            // "right" when the left and center buttons are both active; otherwise false, the no
            // answer of the yes/no layout.
            if (buttonLeft.gameObject.activeSelf && buttonCenter != null && buttonCenter.gameObject.activeSelf)
            {
                responseReceiver.SendMessage(responseMessage, "right");
            }
            else
            {
                responseReceiver.SendMessage(responseMessage, false);
            }
        }

        PopupManager.Instance.CurrentPopup = null;
        Destroy(this.gameObject);
    }

    public void OnCenterButtonClicked()
    {
        if (responseReceiver != null && responseMessage != string.Empty)
        {
            // "center" when the left and right buttons are both active. Otherwise this is the
            // single-button info layout: the popup unregisters itself and sends the message with
            // no argument. DontRequireReceiver suppresses Unity's error when the receiver lacks
            // that method.
            if (buttonRight.gameObject.activeSelf && buttonLeft.gameObject.activeSelf)
            {
                responseReceiver.SendMessage(responseMessage, "center");
            }
            else
            {
                PopupManager.Instance.UnsetCurrentInfoPopup(this);
                responseReceiver.SendMessage(responseMessage, SendMessageOptions.DontRequireReceiver);
            }
        }

        PopupManager.Instance.CurrentPopup = null;

        // FIX TO BRING THE MESH CAMERA COLLIDER BACK OUT AND ALLOW COMP ENTRY SELECTION
        if (MeshImporter.Instance.panel.activeSelf)
        {
            MeshImporter.Instance.ReenableMeshCamera();
        }

        // IF THERE IS A CREATE PUPUP TO COLLIDERS ON AGAIN
        if (LoginRegistationManagerNew.Instance.popupCreateStudent)
        {
            LoginRegistationManagerNew.Instance.popupCreateStudent.GetComponent<PopupCreateAccount>().EnableDisableColliders(true);
        }

        Destroy(this.gameObject);
    }

    void OnBottomLeftButtonClicked()
    {
        if (responseReceiver != null && responseMessage != string.Empty)
        {
            // "bottomLeft" when the right and center buttons are active, as in the five-button
            // layout; otherwise true.
            if (buttonRight.gameObject.activeSelf && buttonCenter.gameObject.activeSelf)
            {
                responseReceiver.SendMessage(responseMessage, "bottomLeft");
            }
            else
            {
                responseReceiver.SendMessage(responseMessage, true);
            }
        }

        PopupManager.Instance.CurrentPopup = null;
        Destroy(this.gameObject);
    }

    void OnBottomRightButtonClicked()
    {
        if (responseReceiver != null && responseMessage != string.Empty)
        {
            // "bottomRight" when the left and center buttons are active; otherwise false.
            if (buttonLeft.gameObject.activeSelf && buttonCenter.gameObject.activeSelf)
            {
                responseReceiver.SendMessage(responseMessage, "bottomRight");
            }
            else
            {
                responseReceiver.SendMessage(responseMessage, false);
            }
        }

        PopupManager.Instance.CurrentPopup = null;
        Destroy(this.gameObject);
    }

    public void OnBottomCenterButtonClicked()
    {
        if (responseReceiver != null && responseMessage != string.Empty)
        {
            // "bottomCenter" when the left and right buttons are both active. Otherwise it
            // unregisters and sends with no argument using default options, where Unity logs an
            // error if the receiver has no such method.
            if (buttonRight.gameObject.activeSelf && buttonLeft.gameObject.activeSelf)
            {
                responseReceiver.SendMessage(responseMessage, "bottomCenter");
            }
            else
            {
                PopupManager.Instance.UnsetCurrentInfoPopup(this);
                responseReceiver.SendMessage(responseMessage);
            }
        }

        PopupManager.Instance.CurrentPopup = null;
        Destroy(this.gameObject);
    }

    public void OnPopupClicked()
    {
        // Opens the URL and then closes the popup; with an empty URL the click is ignored.
        if (onClickUrl != string.Empty)
        {
            Application.OpenURL(onClickUrl);

            PopupManager.Instance.CurrentPopup = null;
            Destroy(this.gameObject);
        }
    }
}
