/*
 * Drives a modal text-entry popup with several modes: abuse reports, emailing a design as STL,
 * proxy credentials, feedback and school details. A caller instantiates it and calls
 * ShowTextInputPopup, which sets the mode and colours or, in proxy mode, loads the saved settings.
 * Start then lays out the box and focuses the first field. The left button checks the network, the
 * email and the message length, then hands the fields to SocialManager for the chosen mode; the
 * right and centre buttons only close the popup. A submit that finishes destroys the popup's
 * GameObject, while a failed check returns early and leaves it open.
 */
using UnityEngine;
using SmartLocalization;
using System.Text.RegularExpressions;
using System.Text;

/// <summary>
/// Popup modes. The value stored in type decides which field Start focuses, how ShowTextInputPopup
/// fills the popup and what OnLeftButtonClicked submits.
/// </summary>
public enum EnuTextInputPopupType
{ 
    ReportAbuse, 
    ReportComment,
    SendSTLEmail,
    SendSTLEmailGears,
    SetProxyCredentials,
    Feedback,
    SchoolDetails,
    // Names the callers use for the modes above.
    ExportStl = SendSTLEmail,
    ExportToStl = SendSTLEmail,
    ModelArchive = SendSTLEmail,
    ExportGears = SendSTLEmailGears,
    ExportToStlGear = SendSTLEmailGears,
    Gears = SendSTLEmailGears,
    ReportDesign = ReportAbuse
}

public class TextInputPopup : MonoBehaviour 
{
    public GameObject popupRoot;
	public UILabel titleLabel;
	public UILabel messageLabel;
	public UIInput textInput;
	public UIButtonSelectable buttonLeft;
	public UIButtonSelectable buttonRight;
    public UIButtonSelectable buttonCenter;

    public GameObject emailArea;
    public Transform emailLabel;
    /// <summary>
    /// Besides email addresses, this field holds the proxy host in proxy mode. thirdInput holds the
    /// port, or the value passed first to SendSchoolDetails, and fourthInput holds the proxy
    /// password.
    /// </summary>
    public UIInput emailInput;
    public UIInput thirdInput;
    public UIInput fourthInput;

    public Transform backgroundTransform;
    public Transform borderTransform;
    public UISprite colouredBackground;
    public UISprite colouredButtonBackground;
    public UISprite icon;

    /// <summary>
    /// Optional button set by the opener. Its selection is cleared when the popup closes through a
    /// successful left-button submit, the right button or the centre button.
    /// </summary>
    [HideInInspector]
    public UIButtonSelectable buttonToUncheck;

    /// <summary>
    /// Current mode; it stays ReportAbuse, the enum's first value, until ShowTextInputPopup assigns
    /// it.
    /// </summary>
    EnuTextInputPopupType type;
    public GameObject maskedMakerFace;
    public GameObject maskedMakerSpeechBubble;
    public GameObject incorrectEmailError;

    /// <summary>
    /// Runs once before the popup's first frame, so the mode it checks comes from a
    /// ShowTextInputPopup call made before then, normally right after instantiation.
    /// </summary>
    void Start()
    {
		int boxHeight = 768;
        // Centres the coloured box in a 768-unit area minus a 100-unit margin, then subtracts
        // another 100. Example: a background 300 high gives h = (768 - 300 - 100) * 0.5 = 184 and
        // newH = 84, so both background pieces move by 84.
        int h = (int)((boxHeight - colouredBackground.height - 100) * 0.5f);
        int vertOffset = 100;
        int newH = h - vertOffset;

        colouredBackground.transform.localPosition += new Vector3(0, newH, 0);
        backgroundTransform.localPosition += new Vector3(0, newH, 0);
        if (borderTransform != null) 
        {
            // The optional border copies the already shifted background position instead of adding
            // the offset itself.
            borderTransform.localPosition = backgroundTransform.localPosition;
        }

        // Modes whose main input is an email address focus the email field; all other modes focus
        // the message field.
        if (type == EnuTextInputPopupType.SendSTLEmail || type == EnuTextInputPopupType.SendSTLEmailGears || type == EnuTextInputPopupType.ReportAbuse)
        {
            emailInput.isSelected = true;
        }
        else
        {
            textInput.isSelected = true;
        }

    }

    public void ShowTextInputPopup(EnuTextInputPopupType eType, Color backgroundColour) 
    {
        // Proxy mode refills the fields from saved PlayerPrefs and keeps the default colours;
        // every other mode is tinted with backgroundColour.
        if ( eType == EnuTextInputPopupType.SetProxyCredentials )
        {
            //ProxyPopup
            type = EnuTextInputPopupType.SetProxyCredentials;

            string domain = PlayerPrefs.GetString("proxyDomain");
            string username = PlayerPrefs.GetString("proxyUsername");
            // A non-empty domain is joined to the user name with a backslash, so domain CORP and
            // user jo give CORP\jo; with no saved domain the field shows only the user name.
            textInput.value = (domain != string.Empty ? domain + "\\" : string.Empty) + username;
            string password = PlayerPrefs.GetString("proxyPassword");
            fourthInput.value = password;
            string address = PlayerPrefs.GetString("proxyHost");
            emailInput.value = address;
            string port = PlayerPrefs.GetString("proxyPort");
            thirdInput.value = port;
        }
        else
        {
            colouredBackground.color = backgroundColour;
            // The button background, hover and pressed colours reuse the tint's RGB at 25%, 15%
            // and 50% alpha.
            colouredButtonBackground.color = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, .25f); 
            buttonLeft.hover = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, .15f); 
            buttonLeft.pressed = new Color(backgroundColour.r, backgroundColour.g, backgroundColour.b, .5f);
            buttonLeft.ResetDefaultColours(true, false);
			
			type = eType;

            if ( type == EnuTextInputPopupType.SendSTLEmail || type == EnuTextInputPopupType.SendSTLEmailGears )
            {
                // Pre-populate email field with user's email address if we have it
                if ( SocialManager.IsLoggedIn && !SocialManager.IsDefaultUser && Regex.IsMatch( SocialManager.Instance.m_sEmail, @"^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+(?:[A-Z]{2,4}|museum)$", RegexOptions.IgnoreCase ) )
                {
                    emailInput.value = SocialManager.Instance.m_sEmail;
                }
            }

            if (type == EnuTextInputPopupType.Feedback)
            {
                // Without the mascot objects, the feedback popup opens with no animation.
                if (maskedMakerFace == null)
                    return;

                maskedMakerFace.transform.localScale = Vector3.zero;
                maskedMakerSpeechBubble.transform.localScale = Vector3.zero;

                maskedMakerFace.SetActive(true);
                maskedMakerSpeechBubble.SetActive(true);

                // Face and speech bubble grow from zero to full size with a bounce over 0.75 s,
                // and the bubble starts half a second after the face.
                iTween.ScaleTo(maskedMakerFace, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBounce"));
                iTween.ScaleTo(maskedMakerSpeechBubble, iTween.Hash("scale", Vector3.one, "delay", 0.5f, "time", 0.75f, "easetype", "easeOutBounce"));
            }
        }
    }



    /// <summary>
    /// Submit handler. The checks run in order: connectivity, then email, then message length. The
    /// first failure shows a message and returns without closing the popup.
    /// </summary>
    public void OnLeftButtonClicked() 
    {
        if (!SocialManager.IsConnectedToInternet)
        {
            // When offline in proxy mode, the entered proxy settings are still saved, with false
            // as the last argument where the online path passes true. The popup then closes
            // without clearing buttonToUncheck.
            if (type == EnuTextInputPopupType.SetProxyCredentials)
            {
                //We are in the login screen
                SocialManager.Instance.SetProxyInfo(true, emailInput.value, thirdInput.value, textInput.value, fourthInput.value, true, false);
                Destroy(gameObject);
                return;
            }

            // Maker3D shows localized texts and other applications get fixed English ones; the
            // same split repeats for every error below.
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("ConnectionErrorTitle"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Connection Error", "No network connection available.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
            }

            return;
        }

        if (textInput != null)
        {
            // Trimming happens before the length check, so surrounding spaces do not count toward
            // the five-character minimum.
            textInput.value = textInput.value.Trim();
        }

        string email = string.Empty;
        // Proxy mode skips the email and length checks entirely.
        if (type != EnuTextInputPopupType.SetProxyCredentials)
        {
            //check email first
            if (SocialManager.IsLoggedIn && !SocialManager.IsDefaultUser && type != EnuTextInputPopupType.SendSTLEmail && type != EnuTextInputPopupType.SendSTLEmailGears)
            {
                email = SocialManager.Instance.m_sEmail;
            }
            else
            {
                email = emailInput.value.Trim();
                emailInput.value = email;
                if (email == string.Empty)
                {
                    if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        LanguageManager lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle73"), lm.GetTextValue("PopupContent66"), lm.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
                    }
                    else
                    {
                        PopupManager.Instance.ShowInfoPopup("Email Error", "You need to provide your email address", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
                    }

                    return;
                }
                else if (!Regex.IsMatch(email, @"^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+(?:[A-Z]{2,4}|museum)$", RegexOptions.IgnoreCase))
                {
                    if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        LanguageManager lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle73"), lm.GetTextValue("PopupContent59"), lm.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
                    }
                    else
                    {
                        PopupManager.Instance.ShowInfoPopup("Email Error", "Email address is incorrect", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
                    }

                    return;
                }
                else
                {
                    // An account with no stored email adopts the address just entered, both in the
                    // settings field and through SetEmail.
                    if (SocialManager.Instance.m_sEmail == string.Empty)
                    {
                        UserSettings.Instance.emailInput.value = email;
                        SocialManager.Instance.SetEmail(email, null);
                    }
                }
            }

            // Exports and school details skip the length rule; other modes need at least five
            // characters after trimming, so abc is rejected.
            if (type != EnuTextInputPopupType.SendSTLEmail && type != EnuTextInputPopupType.SendSTLEmailGears && type != EnuTextInputPopupType.SchoolDetails && textInput.value.Length < 5)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle36"), lm.GetTextValue("PopupContent60"), lm.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Message Error", "The message you have entered is too short", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
                }

                return;
            }
        }

        // ReportAbuse and the export modes act on the design currently selected in DesignManager;
        // where a receiver is passed, it is HandleSocialEvents' GameObject.
        if (type == EnuTextInputPopupType.ReportAbuse)
        {
            SocialManager.Instance.ReportAbuse(1, email, textInput.value,
                DesignManager.Instance.selectedDesign.globalUID,
                string.Empty, string.Empty, 0,
                HandleSocialEvents.Instance.gameObject);
        }
        else if (type == EnuTextInputPopupType.ReportComment)
        {
        }
        else if (type == EnuTextInputPopupType.SendSTLEmail || type == EnuTextInputPopupType.SendSTLEmailGears)
        {
            SocialManager.Instance.ExportDesignToSTL(
                DesignManager.Instance.selectedDesign.globalUID,
                email, HandleSocialEvents.Instance.gameObject);
        }
        else if (type == EnuTextInputPopupType.SchoolDetails)
        {
            // strip out whitespace
            email = (emailInput.value.Trim());
            emailInput.value = email;
            if (!Regex.IsMatch(email, @"^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+(?:[A-Z]{2,4}|museum)$", RegexOptions.IgnoreCase))
            {
                incorrectEmailError.transform.localScale = Vector3.zero;
                incorrectEmailError.SetActive(true);
                iTween.ScaleTo(incorrectEmailError, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
                return;
            }
            // The confirmation popup is shown straight after the request call, without waiting for
            // any reply.
            SocialManager.Instance.SendSchoolDetails(thirdInput.value, email, textInput.value, HandleSocialEvents.Instance.gameObject);
            LanguageManager lm = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("DialogTitle13"), lm.GetTextValue("QuestionSchoolDetailsReceived"), lm.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
        else if (type == EnuTextInputPopupType.SetProxyCredentials)
        {
            // Online proxy saves pass true as the final argument, unlike the offline path above.
            SocialManager.Instance.SetProxyInfo(true, emailInput.value, thirdInput.value, textInput.value, fourthInput.value, true, true);
        }
        else if (type == EnuTextInputPopupType.Feedback)
        {
            // Joins device type, name, model, operating system and Unity platform into one line
            // that is sent with the feedback text.
            string sSystemInfo = "Device type: " + SystemInfo.deviceType.ToString() + " / name: " + SystemInfo.deviceName + " / model: " + SystemInfo.deviceModel + " / operating system: " + SystemInfo.operatingSystem + " / Application.platform: " + Application.platform;

            SocialManager.Instance.EmailUserQuestion(textInput.value, sSystemInfo, string.Empty, true, null);
        }

        if (buttonToUncheck != null)
        {
            buttonToUncheck.ChangeSelection(false);
        }

        Destroy(gameObject);
    }


    /// <summary>
    /// Cancel handler; it always closes the popup.
    /// </summary>
    public void OnRightButtonClicked() 
    {
        if (buttonToUncheck != null)
        {
            buttonToUncheck.ChangeSelection( false );
        }

        // Cancelling proxy entry also ends the pending connection test: it clears the in-progress
        // flag, hides the login loading indicator and cancels data retrieval.
        if (type == EnuTextInputPopupType.SetProxyCredentials)
        {
            //Cancelled while in login screen
            SocialManager.Instance.initialConnectionTestInProgress = false;
            LoginRegistationManagerNew.Instance.HideLoadingIndicator();
            HandleSocialEvents.Instance.CancelDataRetrieval(true);
        }

        Destroy( gameObject );
    }

    /// <summary>
    /// Closes like cancel and clears buttonToUncheck, but without the proxy cleanup.
    /// </summary>
    void OnCenterButtonClicked()
    {
        if (type == EnuTextInputPopupType.SendSTLEmail)
        {
        }

        if (buttonToUncheck != null)
        {
            buttonToUncheck.ChangeSelection(false);
        }

        Destroy(gameObject);
    }
	
}
