/*
 * Drives the login and account-creation screens: it restores saved credentials at start, accepts
 * launch links, QR codes and web sign-in tokens, walks new users through the username, licence and
 * password steps, and offers a class-filtered student picker for group logins. Button handlers
 * collect input and send requests to SocialManager with this object as the reply target.
 * HandleReplies then branches on each reply's request_type to move the steps forward or show
 * errors. A successful login ends in the HideLoginScreen coroutine, which loads the editor scene
 * if needed, animates the screen away and runs any action queued before login. Credentials, the
 * recent-username list and the auto-login flag are kept in PlayerPrefs, and other components reach
 * this class through the static Instance set in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LoginRegistationManagerNew : MonoBehaviour {
    /// <summary>
    /// Set in Awake to the latest instance, so it stays null until Awake has run; other components
    /// call into the login flow through it.
    /// </summary>
    public static LoginRegistationManagerNew Instance;

    /// <summary>
    /// Becomes true only at the end of Start, after saved credentials and any launch link have been
    /// written into SocialManager.
    /// </summary>
    public bool hasStarted = false;
    /// <summary>
    /// Becomes true only when the launch URI contains "-no-webview"; Start then hides the web-based
    /// sign-in button and the label beside it.
    /// </summary>
    public bool webviewDisabled = false;
    /// <summary>
    /// Set by HideLoginScreen. OnApplicationPause clears it on resume when no user ID is held. The
    /// quit analytics events read it to pick their wording.
    /// </summary>
    public bool hasLoggedInThisSession = false;

    [HideInInspector]
    public string usernameInputText = string.Empty;
    [HideInInspector]
    public string passwordInputText = string.Empty;
    /// <summary>
    /// Trimmed licence code that SubmitLicenceCode reads before asking UserSettings to verify it.
    /// </summary>
    private string licenceInputText = string.Empty;
    [HideInInspector]
    public string thingToDoAfterLogin = string.Empty;
    public string ttfTextScene = "TTFTextFontStore";
    /// <summary>
    /// Scene names that LoadStartScene and LoadEditorScene load additively on top of the current
    /// scene.
    /// </summary>
    public string startScene = "Maker3DStart";
    public string editorScene = "Maker3DEditor";
    public bool showLoginScreenOnStart = true;
    /// <summary>
    /// When non-empty at the end of Start, it marks that something must happen after login;
    /// HideLoginScreen previews it when online and then clears it.
    /// </summary>
    private string designToPreview = string.Empty;
    /// <summary>
    /// Licence field length seen on the previous frame. Update compares against it so a code is
    /// submitted once, on the change to eight characters, and not on every frame.
    /// </summary>
    private int previousLicenceLength = 0;
    /// <summary>
    /// Path of a mesh file to import once a user is logged in. It is filled from Android launch
    /// data, from LoadSTL, or on resume while nobody is logged in.
    /// </summary>
    public string stlToLoadAfterLogin = string.Empty;
    [HideInInspector]
    public bool showSharePanelAfterLoggingIn;

    public GameObject loadingIndicatorParent;
    [HideInInspector]
    public LoadingIndicator loadingIndicator;
    /// <summary>
    /// Small spinner over the licence tick. While it exists, Update stops watching the licence
    /// field, so a pending verification is not submitted a second time.
    /// </summary>
    private LoadingIndicator licenceInputLoadingIndicator;
    /// <summary>
    /// Starts true and is set again by ShowLoginScreen. HideLoginScreen runs its post-login block
    /// only when this is true and then clears it, so that block runs once for each showing of the
    /// login screen.
    /// </summary>
    public bool loginScreenShowRequested = true;

    /// <summary>
    /// True from startup and from each ShowLoginScreen until HideLoginScreen finishes its
    /// post-login block.
    /// </summary>
    public bool inLoginProcess = true;
    [HideInInspector]
    public bool doSomethingAfterLogin;
    [HideInInspector]
    public DesignInfo designToUseAfterLogin;

    public GameObject tiledBackground;
    [HideInInspector]
    public GameObject loadDesignCaller;
    [HideInInspector]
    public EnuDesignType loadDesignType;
    public UIPopupListEx languageListLogin;

    public GameObject schoologyButton;
    public GameObject labelOrLoginWith;
    public TweenColor makersLogoTweener;
    public GameObject step1Msg;
    public GameObject debugLabel;
    public UIPopupListEx usernameListStep1;
    public GameObject okButtonStep1;
    public GameObject loginButtonStep1;
    public UIInput newUsernameStep1;
    public UILabel existingUsernameStep1;
    public UIInput existingUsernameInputStep1;
    public UIInput passwordStep1Input;
    public UILabel newUserInputLabel, loginUserInputLabel;
    public UISprite newUserSlicedSprite, loginUserSlicedSprite;
    public Color errorTextColor, errorSpriteColor;
    /// <summary>
    /// Colours captured in Start from the existing-username label so that each login attempt can
    /// undo the error colouring. The sprite colour is always taken as white.
    /// </summary>
    private Color originalTextColor, originalSpriteColor;
    public UIButton newUsernameSubmitButton;
    public Color acceptSuggestedUsernameButtonColor;

    /// <summary>
    /// True after the server suggested a free username and it was placed in the field. Editing the
    /// field or opening the create panel clears it; submitting while it is true logs an acceptance
    /// event.
    /// </summary>
    private bool _usernameSuggested;
    /// <summary>
    /// True from submitting a new username until the reply. It sends errors to the speech bubble,
    /// sends success to the school question, and makes HideLoginScreen show the tutorial prompt.
    /// </summary>
    private bool creatingUser;

    public QRCodeDecodeController qrCodeController;
    public GameObject qrPefab;
    /// <summary>
    /// Scanner instance that LoginWithQR creates and that QRResult or CancelQR destroys.
    /// </summary>
    private GameObject _qrObject;
    public GameObject qrUIPanel;

    public GameObject okButtonStep1_5;
    public UIInput inputUsernameStep1_5;
    public UILabel messageLabelStep1_5;

    public GameObject schoolQuestionPanel;
    public UILabel messageLabelStep2;
    public GameObject skipLicenceButtonStep2;
    public UIInput inputLicenceStep2;

    public GameObject okButtonStep3a;
    public GameObject categorySectionStep3a;
    public UIInput inputPasswordStep3a, inputFullNameStep3a;
    public UILabel labelLicenceDescriptionStep3a;
    public UIPopupListEx categoryListStep3a;
    public UISprite iconLicenceTick;

    public GameObject okButtonStep3b1, skipButtonStep3b1;

    public GameObject okButtonStep3b2;
    public UIInput inputPasswordStep3b2;
    public UIInput inputEmailStep3b2;
    public UIInput inputSchoolStep3b2;
    public UIInput schoolNameInputStep3b2;

    /// <summary>
    /// Every toggle must be ticked for UpdateAutoLoginFlag to store auto login. Start and
    /// ShowLoginScreen tick them all.
    /// </summary>
    public UIToggle[] autoLoginCheckboxes;

    public GameObject autoLoginCubeLoadingParent;

    /// <summary>
    /// Loading cubes that ShowLoadingCube switches on and HideLoadingCubes switches off along with
    /// their parent.
    /// </summary>
    public GameObject[] autoLoginLoadingCubes;
    /// <summary>
    /// Progress boxes that FillLoadingCube fills one at a time as login replies arrive;
    /// HideLoginScreen fills any that are still empty.
    /// </summary>
    public GameObject[] autoLoadingCubeEmptyBoxes;
    /// <summary>
    /// Index of the next empty box to fill. It equals the box count once all boxes are full.
    /// </summary>
    public int _loadingCubeIndex;

    public GameObject backButton;
    public GameObject logoutButton;
    public UILabel userButtonLabel;

    public GameObject loginStep0;
    public GameObject loginStep1;
    public GameObject loginStep1_5;
    public GameObject loginStep2;
    public GameObject loginStep2b;
    public GameObject loginStep3a;
    public GameObject loginStep3b1;
    public GameObject loginStep3b2;
    public TweenAlpha mainPanelTweener;

    public GameObject loginUserPanel;
    public GameObject createNewUserPanel;
    public GameObject switch_createPanel;
    public GameObject switch_loginPanel;

    // VARIABLES RELATING TO THE WAY THE APP LOGS IN STUDENTS,
    // TAKING INTO AACOUNT AVAILABLE CLASSES, STUDENTS, ETC.
    public GameObject massLoginScreen;
    /// <summary>
    /// Row prefab for the student grid. It must have a UIButton, a StudentDetails component and a
    /// child named LabelName that carries a UILabel.
    /// </summary>
    public GameObject studentDetailsPrefab;
    public GameObject popupPasswordAskPrefab;
    /// <summary>
    /// Open per-student password popup, or null. A successful login destroys it.
    /// </summary>
    public GameObject popupPasswordAsk;
    public UIGrid studentsGrid;
    /// <summary>
    /// Label of the last student picked. OnSubmitStudentPassword reuses it when a password is typed
    /// into the popup.
    /// </summary>
    public UILabel selectedStudentName;
    public UILabel classNameLabel;
    public UILabel numStudentsLabel;
    [HideInInspector]
    public System.Collections.Generic.List<string> classNamesList;

    public UIPopupListEx classesPopup;

    public GameObject createStudentPopupPrefab;
    [HideInInspector]
    public GameObject popupCreateStudent;

    public GameObject scrollingBackground;

    /// <summary>
    /// Registers the singleton and clears pending design state before any Start runs, then logs
    /// device details.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        loadDesignCaller = null;
        designToUseAfterLogin = null;

        Debug.Log("Device type: " + SystemInfo.deviceType + " / name: "
            + SystemInfo.deviceName + " / model: " + SystemInfo.deviceModel
            + " / operating system: " + SystemInfo.operatingSystem + " / Application.platform: " + Application.platform);
    }

    /// <summary>
    /// Wires the step buttons, loads the recent-username list, and decides from saved prefs and
    /// launch data whether to attempt auto login. The decision is written back to the AutoLogin
    /// pref.
    /// </summary>
    private void Start()
    {
        // These step buttons get their click handlers here. loginButtonStep1 is optional, so it is
        // checked before its handler is added.
        UIEventListener.Get(okButtonStep1_5).onClick += OnOkButtonStep1_5Clicked;
        if (loginButtonStep1)
        {
            UIEventListener.Get(loginButtonStep1).onClick += OnLoginButtonPressed;
        }
        UIEventListener.Get(skipLicenceButtonStep2).onClick += OnSkipLicenceButtonStep2Clicked;
        UIEventListener.Get(okButtonStep3a).onClick += OnOkButtonStep3aClicked;
        UIEventListener.Get(okButtonStep3b1).onClick += OnOkButtonStep3b1Clicked;
        UIEventListener.Get(skipButtonStep3b1).onClick += OnSkipButtonStep3b1Clicked;
        UIEventListener.Get(okButtonStep3b2).onClick += OnOkButtonStep3b2Clicked;

        // existingUsernameStep1 is present only in the layout with an existing-username field;
        // without it the original colours keep their defaults.
        if (existingUsernameStep1)
        {
            originalTextColor = existingUsernameStep1.color;
            originalSpriteColor = Color.white;
        }

        // UserList holds recent usernames separated by commas. Empty entries are dropped, so
        // "u1,,u2" adds two items after whatever the popup already lists.
        string userList = PlayerPrefs.GetString("UserList", string.Empty);
        if (userList != string.Empty)
        {

            string[] users = userList.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string user in users)
            {
                usernameListStep1.items.Add(user);
            }
        }

        ReferenceManagerSplash.Instance.loginScreenCamera.enabled = true;
        ReferenceManagerSplash.Instance.loginScreenCamera.GetComponent<UICamera>().enabled = true;

        bool autoLogin = false;
        // AutoLogin defaults to 1 when it was never saved, so a first run that has a stored
        // username attempts auto login. Without a username, auto login is forced off.
        int autoLoginFlag = PlayerPrefs.GetInt("AutoLogin", 1);

        if (autoLoginFlag == 1)
        {
            autoLogin = true;
        }
        string passwordMD5 = PlayerPrefs.GetString("Password", string.Empty);
        string passwordHash = PlayerPrefs.GetString("PasswordHash", string.Empty);
        string username = PlayerPrefs.GetString("Username", string.Empty);
        if (username.Length == 0)
        {
            autoLogin = false;
        }

        // PasswordHash is stored already hashed and is handed to SocialManager unchanged.
        if (autoLogin && passwordHash.Length > 0)
        {
            SocialManager.Instance.m_sUsername = username;
            SocialManager.Instance.m_sPassword = passwordHash;
        }
        else if (autoLogin && passwordMD5.Length > 0) // this is necessary until we have everybody updated with password hashes as their PlayerPrefs
        {
            SocialManager.Instance.m_sUsername = username;
            SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(passwordMD5);
        }
        else
        {
            // With no usable credentials, the password becomes the GetMd5Hash of the stored
            // default user password and auto login is off.
            SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultUserPassword"));
            autoLogin = false;
        }

        // On Android, the launch URI and a mesh file path are read from static Java string fields.
        // The file path is kept so it can be imported after login.
        string uriData = MakerAssets.GetStaticFieldFromAndroid("uriData", "Ljava/lang/String;");
        stlToLoadAfterLogin = MakerAssets.GetStaticFieldFromAndroid("stlData", "Ljava/lang/String;");
        Debug.Log("Launch uri " + uriData);
        
        // The check runs only when a launch URI was returned.
        if (uriData != null && uriData.Contains("-no-webview") == true)
        {
            webviewDisabled = true;
            schoologyButton.SetActive(false);
            labelOrLoginWith.SetActive(false);
        }

        // A login link in the launch URI overrides saved credentials. ProcessLoginData stores its
        // token, its result becomes the auto-login decision, and the username field is left empty.
        string loginData = GetLaunchLoginData(uriData);
        if (loginData != null)
        {
            autoLogin = ProcessLoginData(loginData);
            username = string.Empty;
        }

        // Saved back so that UpdateAutoLoginFlag and later launch links read this run's decision.
        PlayerPrefs.SetInt("AutoLogin", autoLogin ? 1 : 0);

        foreach (UIToggle toggle in autoLoginCheckboxes)
        {
            toggle.startsActive = true;
            toggle.value = true; // by default, keep users logged in
        }

        // Pre-fills the username field from prefs, unless a launch link cleared it above.
        usernameInputText = username;

        // A pending preview queues work for after login.
        if (designToPreview != string.Empty)
        {
            doSomethingAfterLogin = true;
        }

        hasStarted = true;
    }

    /// <summary>
    /// Imports a mesh file at once when a user is logged in; otherwise it remembers the path in
    /// stlToLoadAfterLogin. Null or empty paths are ignored.
    /// </summary>
    public void LoadSTL(string path)
    {
        Debug.Log("Loading STL from " + path);
        if (string.IsNullOrEmpty(path) == false)
        {
            if (SocialManager.IsLoggedIn == true)
            {
                MeshImporter.Instance.StartSTLUpload(path);
            }
            else
            {
                stlToLoadAfterLogin = path;
            }
        }
    }

    /// <summary>
    /// Runs every frame. It watches the licence field for a complete code, advances the back-key
    /// timer, and handles the double-press to quit.
    /// </summary>
    private void Update()
    {
        // Watches the field only while the school question is open and no verification is pending.
        // Example: typing the eighth character moves the length from 7 to 8 and submits once;
        // staying at 8 does nothing; deleting back to 7 hides the tick or cross.
        if (schoolQuestionPanel.activeSelf && licenceInputLoadingIndicator == null)
        {
            int inputTextLength = inputLicenceStep2.value.Length;
            if (inputTextLength == 8 && previousLicenceLength != 8)
            {
                SubmitLicenceCode();
            }
            else if (previousLicenceLength == 8 && inputTextLength != 8)
            {
                iconLicenceTick.enabled = false;
            }

            previousLicenceLength = inputTextLength;
        }

        // countTime starts after the first qualifying Escape press; totalTime then counts seconds
        // since that press.
        if (countTime)
        {
            totalTime += Time.deltaTime;
        }

        // Escape is the Android back key in Unity. Because && binds tighter than ||, the check
        // passes when the module-selection popup is current and the back button is hidden, or
        // whenever login step 1 is active.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PopupManager.Instance.currentMenuPopup != null && PopupManager.Instance.currentMenuPopup.name == "ModuleSelection" && !backButton.activeInHierarchy || loginStep1.activeInHierarchy)
            {
                Debug.Log("current popupname = " + (PopupManager.Instance.currentMenuPopup != null ? PopupManager.Instance.currentMenuPopup.name : "null") + " isloginstep1 active = " + loginStep1.activeSelf);
                // Double-press to quit. The first press shows a toast and starts the clock; a
                // press within MaxTimeBetweenTaps (6 s) quits; a later press resets the clock, so
                // the press after that counts as a first press again.
                if (totalTime == 0)
                {
                    MakerAssets.CallActivityFunction("ShowToastNotification", new object[] { SmartLocalization.LanguageManager.Instance.GetTextValue("AndroidBackAgain") });
                    countTime = true;
                }
                else if (totalTime > 0 && totalTime < MaxTimeBetweenTaps)
                {
                    Application.Quit();
                }
                else
                {
                    // Restrt the total time here
                    countTime = false;
                    totalTime = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Unity calls this with true when the app goes to the background and with false when it comes
    /// back.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == false)
        {
            // User manually resumed using app
            if (SocialManager.Instance.m_nUserID == 0)
            {
                hasLoggedInThisSession = false;
            }
        }

        // Event label: pausing sends "Quit" or "Quit without logging in", and resuming sends
        // "Resumed".
        string suffix = (pauseStatus == true ? "Quit" + (hasLoggedInThisSession == true ? string.Empty : " without logging in") : "Resumed");

        // On resume, a mesh file passed in by Android is handled the same way as in LoadSTL.
        if (pauseStatus == false)
        {
            string filePath = MakerAssets.GetStaticFieldFromAndroid("stlData", "Ljava/lang/String;");
            if (string.IsNullOrEmpty(filePath) == false)
            {
                if (SocialManager.IsLoggedIn == true)
                {
                    MeshImporter.Instance.StartSTLUpload(filePath);
                }
                else
                {
                    stlToLoadAfterLogin = filePath;
                }
            }
        }

        SocialManager.Instance.LogAnalyticsEvent("Application", suffix);
    }

    /// <summary>
    /// Logs the no-login quit event only when no login happened this session.
    /// </summary>
    void OnApplicationQuit()
    {
        if (hasLoggedInThisSession == false)
        {
            SocialManager.Instance.LogAnalyticsEvent("Application", "Quit without logging in");
        }
    }

    /// <summary>
    /// Starts QR login. It hides the scrolling background, clears the speech bubble and spawns the
    /// scanner prefab, whose decode event calls QRResult. The spinner shows straight away.
    /// </summary>
    public void LoginWithQR()
    {
        scrollingBackground.SetActive(false);
        MaskedMakers.Instance.SaySomething(string.Empty, string.Empty);
        _qrObject = Instantiate(qrPefab, Vector3.zero, Quaternion.identity) as GameObject;
        qrCodeController = _qrObject.GetComponentInChildren<QRCodeDecodeController>();
        qrCodeController.onQRScanFinished += QRResult;

        ShowLoadingIndicator();
    }

    /// <summary>
    /// Stops and destroys the scanner, then sends the decoded text. The reply comes back as
    /// LoginWithQR in HandleReplies.
    /// </summary>
    private void QRResult(string qr)
    {
        qrCodeController.StopWork();
        Destroy(_qrObject);

        qrUIPanel.SetActive(false);
        ShowLoadingIndicator();

        scrollingBackground.SetActive(true);

        SocialManager.Instance.LoginWithQR(qr, gameObject);
    }

    /// <summary>
    /// Stops and destroys the scanner and goes back to login step 1 with the background restored.
    /// </summary>
    public void CancelQR()
    {
        qrCodeController.StopWork();
        Destroy(_qrObject);

        qrUIPanel.SetActive(false);
        loginStep1.SetActive(true);
        scrollingBackground.SetActive(true);
    }

    /*====================  START GOOGLE LOGIN METHODS  ==================*/
    public void LoginWithGoogle()
    {
        SocialManager.Instance.GoogleAuthPreLogin(gameObject);
        ShowLoadingIndicator();
    }
    /*=================== END GOOGLE LOGIN METHODS =====================*/

    /*====================  START SCHOOLOGY METHODS  ==================*/
    public void LoginWithOAuth()
    {
        Application.runInBackground = true;
        SocialManager.Instance.m_bLoggingInOutInProgress = false;
        SocialManager.Instance.SchoologyAuthPreLogin(gameObject);
        ShowLoadingIndicator();
    }

    /// <summary>
    /// Called once the web sign-in has approved the token. It closes the web view and requests the
    /// account login, whose reply is LoginWithSchoology.
    /// </summary>
    public void SchoologyTokenApproved()
    {
        Debug.Log("SchoologyTokenApproved");
        UserSettings.Instance.HideWebView();
        ShowLoadingIndicator();
        SocialManager.Instance.LoginWithSchoology(gameObject);
    }

    /// <summary>
    /// Google counterpart of SchoologyTokenApproved; its reply is LoginWithGoogle.
    /// </summary>
    public void GoogleTokenApproved()
    {
        Debug.Log("Google token approved");
        UserSettings.Instance.HideWebView();
        ShowLoadingIndicator();
        SocialManager.Instance.LoginWithGoogle(gameObject);
    }
    /*=================== END SCHOOLOGY METHODS =====================*/

    public void FillLoadingCube()
    {
        if (autoLoginCubeLoadingParent.activeSelf == false)
        {
            // If loading cubes were hidden already and now we are here, means we just checked out the app or anything else - so no need to update loading cubes anymore
            return;
        }

        // The bounds check stops filling once every box is full. Example: with four boxes, the
        // fifth call finds index 4 and does nothing.
        if (_loadingCubeIndex >= 0 && _loadingCubeIndex < autoLoadingCubeEmptyBoxes.Length)
        {
            autoLoadingCubeEmptyBoxes[_loadingCubeIndex].GetComponent<UITweener>().PlayForward();
            ++_loadingCubeIndex;
        }
    }

    /// <summary>
    /// Logs in without a server request. It restores UserID and Username from prefs, clears both
    /// when the stored ID is 0, and hands control to HandleSocialEvents.OnLoggedIn.
    /// </summary>
    public void LoginDefaultUser()
    {
        ShowLoadingIndicator();
        SocialManager.Instance.m_nUserID = PlayerPrefs.GetInt("UserID", 0);
        if (SocialManager.Instance.m_nUserID != 0)
        {
            SocialManager.Instance.m_sUsername = PlayerPrefs.GetString("Username", string.Empty);
        }
        else
        {
            SocialManager.Instance.m_nUserID = 0;
            SocialManager.Instance.m_sUsername = string.Empty;
        }

        HandleSocialEvents.Instance.OnLoggedIn();
    }

    /// <summary>
    /// Switches to the create-account panel with an empty name field. Any previous username
    /// suggestion is forgotten first.
    /// </summary>
    public void OnCreateNewUserButtonPressed()
    {
        if (_usernameSuggested)
        {
            ResetSubmitUsernameButton();
        }

        loginUserPanel.SetActive(false);
        createNewUserPanel.SetActive(true);
        newUsernameStep1.value = string.Empty;
        SocialManager.Instance.LogAnalyticsScreen("Create New User");
    }

    private void ResetSubmitUsernameButton()
    {
        _usernameSuggested = false;
    }

    /// <summary>
    /// Closes the creation, school-question and password panels and returns to the login panel.
    /// </summary>
    public void OnBackToLoginButtonPressed()
    {
        createNewUserPanel.SetActive(false);
        schoolQuestionPanel.SetActive(false);
        loginStep3a.SetActive(false);
        loginUserPanel.SetActive(true);
        // Resets the home-scene camera to its default position and an orthographic size of 60.
        ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.position;
        ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 60;
        MaskedMakers.Instance.SaySomething(string.Empty, string.Empty);

        // A user who is still logged in is logged out; otherwise only the screen view is logged.
        if (SocialManager.IsLoggedIn == true)
        {
            LogOut();
        }
        else
        {
            SocialManager.Instance.LogAnalyticsScreen("Login");
        }
    }

    /// <summary>
    /// Handles a login link that arrives while the app is running. Unlike Start, it ignores whether
    /// the link parsed and leaves the AutoLogin pref alone.
    /// </summary>
    public void ReceiveLaunchLoginData(string uri)
    {
        string loginData = GetLaunchLoginData(uri);
        ProcessLoginData(loginData);
    }

    /// <summary>
    /// Extracts the query part of a login link. Example: "cynera:login?id=5&amp;token=x" gives
    /// "login?id=5&amp;token=x" after the scheme; the "login/?" form is not found, so the "login?"
    /// form yields "id=5&amp;token=x". Null is returned for an empty URI, a missing scheme or a
    /// missing login path.
    /// </summary>
    private string GetLaunchLoginData(string uri)
    {
        if (string.IsNullOrEmpty(uri) == false)
        {
            Debug.Log("GetLaunchLoginData " + uri);
            string afterUriScheme = GetURISubstring(uri, "cynera:");
            Debug.Log("string after uri scheme= " + afterUriScheme);


            if (afterUriScheme != string.Empty)
            {
                // check for first url variation
                string loginData = GetURISubstring(afterUriScheme, "login/?");

                if (loginData == string.Empty)
                {
                    // check for second url variation
                    loginData = GetURISubstring(afterUriScheme, "login?");
                }

                Debug.Log("Launch login data " + loginData);
                if (loginData != string.Empty)
                {
                    return loginData;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the text after the first occurrence of str, or an empty string when str is absent or
    /// uri is null or empty. Only the second piece is kept, so "a?b?c" split on "?" returns "b".
    /// </summary>
    private string GetURISubstring(string uri, string str)
    {
        string substr = string.Empty;
        if (string.IsNullOrEmpty(uri) == false)
        {
            string[] s = uri.Split(new string[] { str }, System.StringSplitOptions.None);
            Debug.Log(s.Length);
            if (s.Length > 1)
            {
                substr = s[1];
            }
        }

        return substr;
    }

    /// <summary>
    /// Reads id and token from an &amp;-separated query and stores the token in SocialManager. Both
    /// id= and token= pieces are expected.
    /// </summary>
    private bool ProcessLoginData(string loginData)
    {
        if (string.IsNullOrEmpty(loginData) == false)
        {
            string id = string.Empty;
            string token = string.Empty;

            var autoLoginFlag = PlayerPrefs.GetInt("AutoLogin", 1);
            bool autoLogin = autoLoginFlag == 1;

            string[] strings = loginData.Split(new string[] { "&" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (strings.Length > 0)
            {
                // Takes the first piece that contains "id=" and keeps what follows it, with quotes
                // trimmed; id="42" gives 42. The id is parsed but not stored.
                string param_id = strings.Where(s => s.Contains("id=")).FirstOrDefault();
                var tempStrs = param_id.Split(new string[] { "id=" }, System.StringSplitOptions.RemoveEmptyEntries);
                if (tempStrs.Length > 0)
                {
                    id = tempStrs[0].Trim('"');
                }

                string param_token = strings.Where(s => s.Contains("token=")).FirstOrDefault();
                tempStrs = param_token.Split(new string[] { "token=" }, System.StringSplitOptions.RemoveEmptyEntries);
                if (tempStrs.Length > 0)
                {
                    token = tempStrs[0].Trim('"');
                }

                // Only the token goes to SocialManager; the username and password are blanked so
                // no saved credentials go with it.
                SocialManager.Instance.m_sOauthToken = token;
                SocialManager.Instance.m_sUsername = string.Empty;
                SocialManager.Instance.m_sPassword = string.Empty;

                // Returns true whenever the data splits into at least one piece. Start uses this
                // result as its auto-login decision.
                return true;
            }
        }

        // Null or empty data, or data made only of "&" characters, returns false.
        return false;
    }

    /// <summary>
    /// Deletes the spinner and clears the reference, so the next ShowLoadingIndicator can create a
    /// fresh one.
    /// </summary>
    public void HideLoadingIndicator()
    {
        if (loadingIndicator)
        {
            loadingIndicator.DeleteMe();
            loadingIndicator = null;
        }
    }

    /// <summary>
    /// Removes the licence spinner and shows a tick on success or a cross on failure. The icon
    /// stays visible until Update sees the code change away from eight characters.
    /// </summary>
    public void HideLicenceInputLoadingIndicator(bool hasSucceeded)
    {
        if (licenceInputLoadingIndicator)
        {
            licenceInputLoadingIndicator.DeleteMe();
            licenceInputLoadingIndicator = null;
        }

        iconLicenceTick.spriteName = hasSucceeded == true ? "MAK_LicenseTick" : "MAK_LicenseCross";
        iconLicenceTick.enabled = true;
    }

    /// <summary>
    /// Creates the spinner only if none exists. Its size keeps a height of 768 units and scales the
    /// width by the aspect ratio using integer arithmetic; on a 1920x1080 screen, 1920*768/1080
    /// gives 1365. Panel depth 11 sets its draw order.
    /// </summary>
    public void ShowLoadingIndicator()
    {
        if (loadingIndicator == null)
        {
            loadingIndicator = PopupManager.CreateLoadingIndicator(loadingIndicatorParent).GetComponent<LoadingIndicator>();
            loadingIndicator.GetComponent<UIPanel>().depth = 11;
            loadingIndicator.SetSize(new Vector3(Screen.width * 768 / Screen.height, 768, 1));
        }
    }

    /// <summary>
    /// For the Maker3D application it uses localised button text, reports back to this object, and
    /// turns off the colliders of an open create-student popup. Other applications get a fixed "OK"
    /// with no receiver.
    /// </summary>
    public void ShowInfoPopup(string sTitle, string sMessage)
    {
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            PopupManager.Instance.ShowInfoPopup(sTitle, sMessage, SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonOk"), gameObject, string.Empty, false, PopupType.message);

            if (popupCreateStudent)
            {
                popupCreateStudent.GetComponent<PopupCreateAccount>().EnableDisableColliders(false);
            }
        }
        else
        {
            PopupManager.Instance.ShowInfoPopup(sTitle, sMessage, "OK", null, string.Empty, false, PopupType.message);
        }
    }

    /// <summary>
    /// Does nothing if the cube parent is already hidden; otherwise it hides every cube and then
    /// the parent.
    /// </summary>
    public void HideLoadingCubes()
    {
        if (autoLoginCubeLoadingParent.activeSelf == false)
        {
            return;
        }

        foreach (GameObject cube in autoLoginLoadingCubes)
        {
            cube.SetActive(false);
        }

        autoLoginCubeLoadingParent.SetActive(false);
    }

    private void ShowLoadingCube(GameObject cube)
    {
        cube.SetActive(true);
        cube.GetComponent<TweenColor>().PlayForward();
    }

    /// <summary>
    /// Opens the group student picker in place of login step 1. It builds either a class filter or
    /// a single-class label and fills the grid.
    /// </summary>
    public void ShowGroupLoginScreen()
    {
        // Cleared here and set again only when a student is picked. LogOut and the success handler
        // read it to tell a group login from an individual one.
        SocialManager.Instance.m_bGroupLoginChosen = false;

        massLoginScreen.SetActive(true);
        loginStep1.SetActive(false);

        MaskedMakers.Instance.boySpeechBubble.SetActive(false);
        MaskedMakers.Instance.girlSpeechBubble.SetActive(false);

        backButton.SetActive(false);
        HideSlowLoginWarning();
        HideLoadingIndicator();

        // Shows the total number of students; choosing a class replaces it with that class's
        // count.
        numStudentsLabel.text = SocialManager.Instance.studentDetailsList.Count.ToString();
        ClearStudentsGrid();
        if (classNamesList.Count > 1)
        {
            classNameLabel.gameObject.SetActive(false);
            classesPopup.gameObject.SetActive(true);
            classesPopup.items.Clear();
            // The handler is added only when onChange holds exactly one delegate, so reopening the
            // screen does not add it again.
            if (classesPopup.onChange.Count == 1)
            {
                EventDelegate onDropdownChange = new EventDelegate(this, "OnClassesPopupSelectionChanged");
                EventDelegate.Add(classesPopup.onChange, onDropdownChange);
            }

            // For the fa-IR culture the text is reshaped with ArabicFixer before display; the same
            // step appears wherever localised text is shown below.
            string allClassesStr = SmartLocalization.LanguageManager.Instance.GetTextValue("LoginStepGroupAllClasses");
            if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                allClassesStr = ArabicSupport.ArabicFixer.Fix(allClassesStr, false, false);
            }

            // The first popup item always means all classes, and OnClassesPopupSelectionChanged
            // relies on index 0 for that. Setting the value to it fires onChange, which fills the
            // grid.
            classesPopup.items.Add(allClassesStr);
            classesPopup.items.AddRange(classNamesList);
            classesPopup.value = allClassesStr;
        }
        else
        {
            // Single-class case: the only name is shown as a label and every student is listed.
            classNameLabel.text = classNamesList[0];
            classNameLabel.gameObject.SetActive(true);
            classesPopup.gameObject.SetActive(false);
            LoadGrid(SocialManager.Instance.studentDetailsList);
        }

        studentsGrid.Reposition();
    }

    /// <summary>
    /// Rebuilds the grid for the chosen class. Index 0 lists all students; any other item lists
    /// only students whose className matches exactly and updates the count label.
    /// </summary>
    public void OnClassesPopupSelectionChanged()
    {
        Debug.Log("OnClassesPopupSelectionChanged " + classesPopup.items.Count);
        if (classesPopup.items.Count == 0)
        {
            return;
        }

        string selectedClass = classesPopup.value;

        ClearStudentsGrid();

        if (classesPopup.value == classesPopup.items[0])
        {
            LoadGrid(SocialManager.Instance.studentDetailsList);
        }
        else
        {
            var selectedStudents = SocialManager.Instance.studentDetailsList.Where(s => s.className == selectedClass).ToList();

            numStudentsLabel.text = selectedStudents.Count().ToString();
            LoadGrid(selectedStudents);
        }
    }

    /// <summary>
    /// Destroys every current row. Unity performs Destroy at the end of the frame, so the old rows
    /// stay children until then.
    /// </summary>
    public void ClearStudentsGrid()
    {
        System.Collections.Generic.List<Transform> childList = studentsGrid.GetChildList();
        foreach (Transform child in childList)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Adds one row for a newly created student and recounts the students whose class equals the
    /// popup's current value.
    /// </summary>
    public void AddStudentToGrid(StudentDetails student)
    {
        GameObject newStudentPrefab = Instantiate(studentDetailsPrefab) as GameObject;
        newStudentPrefab.transform.parent = studentsGrid.transform;
        newStudentPrefab.transform.localPosition = Vector3.zero;
        newStudentPrefab.transform.localScale = Vector3.one;
        UIButton nameButton = newStudentPrefab.GetComponentInChildren<UIButton>();
        UILabel studentNameLabel = newStudentPrefab.transform.Find("LabelName").GetComponent<UILabel>();

        // The EventDelegate binds OnStudentSelected by name, and its first parameter slot receives
        // this row's label, so a click logs in as the name shown.
        EventDelegate onStudentSelected = new EventDelegate(this, "OnStudentSelected");
        onStudentSelected.parameters[0].value = studentNameLabel;
        EventDelegate.Add(nameButton.onClick, onStudentSelected);

        StudentDetails sDetails = newStudentPrefab.GetComponent<StudentDetails>();
        sDetails.SetDetails(student);

        studentsGrid.enabled = true;
        studentsGrid.Reposition();
        string selectedClass = classesPopup.value;
        var selectedStudents = SocialManager.Instance.studentDetailsList.Where(s => s.className == selectedClass).ToList();
        numStudentsLabel.text = selectedStudents.Count().ToString();
    }

    /// <summary>
    /// Builds one row per student in list order, then repositions the grid and scrolls back to the
    /// start. An empty list leaves an empty grid.
    /// </summary>
    private void LoadGrid(List<StudentDetails> selectedStudents)
    {
        foreach (StudentDetails student in selectedStudents)
        {
            GameObject newStudentPrefab = Instantiate(studentDetailsPrefab) as GameObject;
            newStudentPrefab.transform.parent = studentsGrid.transform;
            newStudentPrefab.transform.localPosition = Vector3.zero;
            newStudentPrefab.transform.localScale = Vector3.one;
            UIButton nameButton = newStudentPrefab.GetComponentInChildren<UIButton>();
            UILabel studentNameLabel = newStudentPrefab.transform.Find("LabelName").GetComponent<UILabel>();

            EventDelegate onStudentSelected = new EventDelegate(this, "OnStudentSelected");
            onStudentSelected.parameters[0].value = studentNameLabel;
            EventDelegate.Add(nameButton.onClick, onStudentSelected);

            StudentDetails sDetails = newStudentPrefab.GetComponent<StudentDetails>();
            sDetails.SetDetails(student);
        }

        studentsGrid.enabled = true;
        studentsGrid.Reposition();
        // The grid's parent must carry a UIScrollView.
        studentsGrid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
    }

    public void OnCreateStudentUserButtonPressed()
    {
        popupCreateStudent = PopupManager.CreatePopup(createStudentPopupPrefab);
    }

    /// <summary>
    /// Called from the password popup. It hashes the typed password and repeats the login for the
    /// same student with userEnteredPassword set, so the shared group password is not used.
    /// </summary>
    public void OnSubmitStudentPassword(GameObject go = null)
    {
        PopupUserPassword p = popupPasswordAsk.GetComponent<PopupUserPassword>();
        SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(p.newPasswordInput.value);
        OnStudentSelected(selectedStudentName, true);
    }

    /// <summary>
    /// Group login for one student. The group password is used unless the student typed their own,
    /// and the group username goes in as the third argument. A wrong password comes back as a
    /// LoginUser error, which opens or recolours the password popup.
    /// </summary>
    public void OnStudentSelected(UILabel usernameLabel, bool userEnteredPassword = false)
    {
        selectedStudentName = usernameLabel;
        SocialManager.Instance.m_bGroupLoginChosen = true;
        if (!userEnteredPassword)
        {
            SocialManager.Instance.m_sPassword = SocialManager.Instance.m_sGroupPassword;
        }

        SocialManager.Instance.LoginUser(usernameLabel.text, gameObject, SocialManager.Instance.m_sGroupUsername);
        ShowLoadingIndicator();
    }

    /// <summary>
    /// Stops the login timeout count. A popup is removed only when currentPopupData names one of
    /// the two login connection popups; other popups stay.
    /// </summary>
    private void HideSlowLoginWarning()
    {
        HandleSocialEvents.Instance.countingForLoginTimeout = false;

        if (PopupManager.Instance.currentPopupData == "SlowConnectionOnLogin" || PopupManager.Instance.currentPopupData == "ConnectionErrorInfoDuringLogin")
        {
            PopupManager.Instance.currentPopupData = string.Empty;
            if (PopupManager.Instance.CurrentPopup != null)
            {
                PopupManager.Instance.CurrentPopup.gameObject.SetActive(false);
                Destroy(PopupManager.Instance.CurrentPopup.gameObject);
            }
        }
    }

    /// <summary>
    /// Coroutine that ends a login and must be started with StartCoroutine. It loads the editor
    /// scene if needed, finishes the loading animation, waits for the logo fade, runs any queued
    /// action once, restores the right panels and cameras, and refreshes profile and gallery state.
    /// </summary>
    public IEnumerator HideLoginScreen(bool showMakersIntro = false)
    {
        if (MakerAssets.showTimeStamps)
        {
            Debug.LogWarning("Timestamp: " + new System.TimeSpan(System.DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + " - LoginRegistrationManager->HideLoginScreen beginning");
        }

        hasLoggedInThisSession = true;
        // The editor scene is loaded on the first login. The loading coroutine runs on MakerAssets
        // and is awaited here, before anything that uses ShapeManager.
        if (ShapeManager.Instance == null)
        {
            yield return MakerAssets.Instance.StartCoroutine(LoadEditorScene());
        }

        HideSlowLoginWarning();

        // Completes the progress animation. Boxes that replies did not fill get their scale tween,
        // then after 0.2 s every box plays its colour tween. Example: with four boxes and index 1,
        // boxes 1 to 3 are filled here.
        if (autoLoginCubeLoadingParent.activeSelf)
        {
            int i = _loadingCubeIndex;
            if (_loadingCubeIndex < autoLoadingCubeEmptyBoxes.Length)
            {
                // Fill in the remaining cubes that didn't get a chance to be filled in
                for (; i < autoLoadingCubeEmptyBoxes.Length; ++i)
                {
                    autoLoadingCubeEmptyBoxes[i].GetComponent<TweenScale>().PlayForward();
                }
            }

            yield return new WaitForSeconds(0.2f);
            foreach (GameObject cube in autoLoadingCubeEmptyBoxes)
            {
                cube.GetComponent<TweenColor>().PlayForward();
            }
        }

        if (makersLogoTweener != null)
        {
            makersLogoTweener.enabled = true;
        }

        if (mainPanelTweener != null)
        {
            mainPanelTweener.enabled = true;
        }

        loginStep0.SetActive(false);
        if (ReferenceManagerSplash.Instance && ReferenceManagerSplash.Instance.poweredBySprite)
        {
            ReferenceManagerSplash.Instance.poweredBySprite.SetActive(true);
        }

        // Outside image-maker mode, this waits frame by frame until the logo tween has disabled
        // itself and the logo's material alpha is 0, so the screen changes only after the fade.
        if (!SocialManager.Instance.isImageMaker)
        {
            while (makersLogoTweener != null && (makersLogoTweener.enabled || makersLogoTweener.gameObject.GetComponent<Renderer>().sharedMaterial.color.a > 0))
            {
                yield return null;
            }
        }

        debugLabel.SetActive(false);
        massLoginScreen.SetActive(false);
        HideLoadingIndicator();
        ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);

        // Image-maker mode ends the logo tween at once by setting its duration to 0, then opens
        // the Shaper editor directly with the home cameras off.
        if (SocialManager.Instance.isImageMaker)
        {
            if (makersLogoTweener != null)
            {
                makersLogoTweener.duration = 0;
                makersLogoTweener.enabled = true;
            }
            DesignManager.Instance.ConfigureEditor(EnuDesignType.Shaper);
            EventManager.EnableHomeScreenCameras(false, false, false);
            EventManager.EnableEditorCameras(true);
            ShapeManager.Instance.isEditorEnabled = true;
        }

        // The post-login block runs once for each showing of the login screen; repeat calls go
        // straight to the profile refresh below.
        if (loginScreenShowRequested)
        {
            loginScreenShowRequested = false;

            if (doSomethingAfterLogin)
            {
                // A queued design is swapped for the DesignManager copy with the same globalUID,
                // or registered as a previewed design when none exists, and is then shown as the
                // selected gallery item.
                if (designToUseAfterLogin != null)
                {
                    DesignInfo d = DesignManager.Instance.GetDesign(designToUseAfterLogin.globalUID);

                    if (d != null)
                    {
                        designToUseAfterLogin = d;
                    }
                    else
                    {
                        DesignManager.Instance.AddPreviewedDesign(designToUseAfterLogin);
                    }
                    Debug.Log("Showing gallery item " + designToUseAfterLogin.globalUID);

                    DesignManager.Instance.SetCurrentGalleryItem(null);
                    DesignManager.Instance.selectedDesign = designToUseAfterLogin;
                    DesignManager.Instance.ShowSelectedGalleryItem();
                }

                // Follow-ups that need the network. A pending preview takes priority; otherwise a
                // logged-in, non-default user gets the queued action.
                if (SocialManager.IsConnectedToInternet)
                {
                    if (designToPreview != string.Empty)
                    {
                        StartCoroutine(SocialManager.Instance.PreviewDesign(designToPreview, false, HandleSocialEvents.Instance.gameObject));
                    }
                    else if (SocialManager.IsLoggedIn && !SocialManager.IsDefaultUser)
                    {
                        // Compares the gallery's selected design with the queued one. A mismatch
                        // shows an error popup whose title depends on thingToDoAfterLogin.
                        if (DesignManager.Instance.selectedDesign != designToUseAfterLogin)
                        {
                            if (SocialManager.Instance.application == EnuApplication.Maker3D)
                            {
                                SmartLocalization.LanguageManager _smartLocalization = SmartLocalization.LanguageManager.Instance;
                                PopupManager.Instance.ShowInfoPopup(thingToDoAfterLogin == "order_a_print" ? _smartLocalization.GetTextValue("PopupTitle15") :
                                    (thingToDoAfterLogin == "export_to_stl" ? _smartLocalization.GetTextValue("PopupTitle16") :
                                    (thingToDoAfterLogin == "report_design" ? _smartLocalization.GetTextValue("PopupTitle44") : _smartLocalization.GetTextValue("PopupTitle45"))),
                                    _smartLocalization.GetTextValue("PopupContent32"),
                                    _smartLocalization.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message);
                            }
                            else
                            {
                                PopupManager.Instance.ShowInfoPopup(thingToDoAfterLogin == "order_a_print" ? "Order a print Error" : (thingToDoAfterLogin == "export_to_stl" ? "Export to STL Error" :
                                    (thingToDoAfterLogin == "report_design" ? "Report Design Error" : "Error")),
                                    "Ooops, the requested design seems to be missing. Please try again.",
                                    "OK", null, string.Empty, false, PopupType.message);
                            }
                        }
                        else
                        {
                            if (thingToDoAfterLogin == "report_design")
                            {
                                PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.ReportDesign, PopupType.message);
                            }
                            else if (thingToDoAfterLogin == "export_to_stl")
                            {
                                // Export permission is checked per design type with the
                                // m_bCanExport flags. A locked type opens a buy, restore or cancel
                                // popup that reports to MakerAssets, with currentPopupData set to
                                // "stl." plus the lower-case type name, for example "stl.voxel".
                                if ((designToUseAfterLogin.designType == EnuDesignType.Avatar && !SocialManager.Instance.m_bCanExportAvatar) || (designToUseAfterLogin.designType == EnuDesignType.Doodler && !SocialManager.Instance.m_bCanExportDoodler) ||
                                    (designToUseAfterLogin.designType == EnuDesignType.Shaper && !SocialManager.Instance.m_bCanExportKeychain) || (designToUseAfterLogin.designType == EnuDesignType.Voxel && !SocialManager.Instance.m_bCanExportBlocker) ||
                                    designToUseAfterLogin.designType == EnuDesignType.ToyDesigner && !SocialManager.Instance.m_bCanExportToyDesigner)
                                {
                                    EnuDesignType designTypeToDisplay = designToUseAfterLogin.designType;
                                    // NoModule designs are treated as Shaper for the purchase
                                    // prompt.
                                    if (designTypeToDisplay == EnuDesignType.NoModule)
                                    {
                                        designTypeToDisplay = EnuDesignType.Shaper;
                                    }
                                    string upgradeType = designTypeToDisplay.ToString();
                                    PopupManager.Instance.currentPopupData = "stl." + upgradeType.ToLower();

                                    // Localised module names are used only for the Maker3D
                                    // application; other applications fall back to fixed English
                                    // names.
                                    SmartLocalization.LanguageManager _smartLocalization = SocialManager.Instance.application == EnuApplication.Maker3D ? SmartLocalization.LanguageManager.Instance : null;

                                    if (designTypeToDisplay == EnuDesignType.Shaper)
                                    {
                                        upgradeType = _smartLocalization != null ? _smartLocalization.GetTextValue("ModuleMenu13") : "Shaper";
                                    }
                                    else if (designTypeToDisplay == EnuDesignType.Voxel)
                                    {
                                        upgradeType = _smartLocalization != null ? _smartLocalization.GetTextValue("ModuleMenu11") : "Blocker";
                                    }
                                    else if (designTypeToDisplay == EnuDesignType.Avatar)
                                    {
                                        upgradeType = _smartLocalization != null ? _smartLocalization.GetTextValue("ModuleMenu10") : "Character";
                                    }
                                    else if (designTypeToDisplay == EnuDesignType.ToyDesigner)
                                    {
                                        upgradeType = _smartLocalization != null ? _smartLocalization.GetTextValue("ModuleMenu21") : "Toy Designer";
                                    }
                                    else if (designTypeToDisplay == EnuDesignType.Gears)
                                    {
                                        upgradeType = _smartLocalization != null ? _smartLocalization.GetTextValue("ModuleMenu23") : "Gears";
                                    }

                                    if (_smartLocalization != null)
                                    {
                                        PopupManager.Instance.ShowThreeButtonsPopup(_smartLocalization.GetTextValue("DialogTitle4"), _smartLocalization.GetTextValue("DialogContent5").Replace("<arg>", upgradeType), _smartLocalization.GetTextValue("ButtonBuy"), _smartLocalization.GetTextValue("ButtonRestore"), _smartLocalization.GetTextValue("ButtonCancel"), MakerAssets.Instance.gameObject, "ConfirmSTLPurchasePopup", PopupType.message);
                                    }
                                    else
                                    {
                                        PopupManager.Instance.ShowThreeButtonsPopup("Purchase required", "Please purchase the " + upgradeType + " export addon to continue.", "BUY", "RESTORE", "CANCEL", MakerAssets.Instance.gameObject, "ConfirmSTLPurchasePopup", PopupType.message);
                                    }
                                }
                                else
                                {
                                    // Allowed exports open the email-entry popup, with a
                                    // gear-specific variant for Gears designs.
                                    PopupManager.Instance.ShowTextInputPopup((designToUseAfterLogin.designType == EnuDesignType.Gears ? EnuTextInputPopupType.ExportToStlGear : EnuTextInputPopupType.ExportToStl), PopupType.enter_email);
                                }
                            }
                        }
                    }
                }

                // Cleared only here, after the queued action was attempted.
                doSomethingAfterLogin = false;
            }

            // The queued action, preview and design are reset after every handled login, even when
            // nothing was queued.
            thingToDoAfterLogin = string.Empty;
            designToPreview = string.Empty;

            designToUseAfterLogin = null;

            // When the editor is already open, the side panel for the current design type comes
            // back: the shapes panel for NoModule, Shaper and ToyDesigner, and the models panel
            // for Doodler. An open gallery item is hidden.
            if (ShapeManager.Instance.isEditorEnabled == true)
            {
                if (!SocialManager.Instance.isImageMaker)
                {
                    DesignInfo descriptor = ShapeManager.Instance.GetDesign();

                    if (descriptor != null)
                    {
                        if (descriptor.designType == EnuDesignType.NoModule || descriptor.designType == EnuDesignType.Shaper)
                        {
                            if (ShapeManager.Instance.scrollViewShapes3DPanel)
                            {
                                ShapeManager.Instance.scrollViewShapes3DPanel.SetActive(true);
                            }
                        }
                    }

                    if (descriptor != null && descriptor.designType == EnuDesignType.Doodler)
                    {
                        if (ShapeManager.Instance.scrollViewModelsPanel)
                        {
                            ShapeManager.Instance.scrollViewModelsPanel.SetActive(true);
                        }
                    }

                    if (descriptor != null && descriptor.designType == EnuDesignType.ToyDesigner)
                    {
                        ShapeManager.Instance.scrollViewShapes3DPanel.SetActive(true);
                    }

                    if (SelectedGalleryItem.Instance.gameObject.activeSelf)
                    {
                        SelectedGalleryItem.Instance.gameObject.SetActive(false);
                    }
                }

                EventManager.EnableEditorCameras(true);
            }
            else
            {
                // Without the editor, the controller is switched off. If no gallery item is
                // showing, the module is reset to NoModule and module selection is offered;
                // otherwise the home cameras return for the gallery item.
                if (Controller.Instance != null)
                {
                    Controller.Instance.SetActive(false);
                }

                if (!SocialManager.Instance.isImageMaker)
                {
                    if (SelectedGalleryItem.Instance == null || !SelectedGalleryItem.Instance.gameObject.activeSelf)
                    {
                        DesignManager.Instance.currentModule = EnuDesignType.NoModule;
                        if (!showMakersIntro)
                        {
                            PopupManager.Instance.ShowModuleSelectionPopup();
                        }
                    }
                    else
                    {
                        EventManager.EnableHomeScreenCameras(true, false, false);
                        if (SelectedGalleryItem.Instance.gameObject.activeSelf)
                        {
                            SelectedGalleryItem.Instance.gameObject.SetActive(true);
                        }
                    }
                }
            }

            // Frees assets left over from the login screen before the main screens take over.
            Resources.UnloadUnusedAssets();
            HideLoadingIndicator();
            ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);

            if (ReferenceManagerSplash.Instance && ReferenceManagerSplash.Instance.poweredBySprite)
            {
                ReferenceManagerSplash.Instance.poweredBySprite.SetActive(true);
            }

            showSharePanelAfterLoggingIn = false;

            loginStep3a.SetActive(false);

            PopupManager.Instance.ShowModuleSelectionPopup();

            // The user just created an account and we have just hidden the login screen...
            // so we should now show the tutorial prompt
            if (creatingUser)
            {
                // Hides the module-selection objects, then scales the tutorial prompt in from zero
                // over one second with an easeOutBack curve.
                PopupManager.Instance.currentMenuPopup.ToggleModuleSelectObjects(false);

                ReferenceManagerStart.Instance.tutorialPromptObject.transform.localScale = Vector3.zero;
                ReferenceManagerStart.Instance.tutorialPromptObject.SetActive(true);
                iTween.ScaleTo(ReferenceManagerStart.Instance.tutorialPromptObject, iTween.Hash("scale", Vector3.one, "time", 1.0f, "easetype", "easeOutBack"));
            }

            // Ends the login phase. runInBackground goes back off after any web sign-in that
            // turned it on, except in image-maker mode.
            inLoginProcess = false;
            if (!SocialManager.Instance.isImageMaker)
            {
                Application.runInBackground = false;
            }
        }

        // Runs on every call, including repeat calls. It refreshes the profile button and the
        // liked-designs button, and fetches featured designs when none have been received.
        UserSettings.Instance.UpdateProfileButton(!creatingUser, true, false);

        if (SocialManager.IsLoggedIn == true)
        {
            DesignManager.Instance.buttonLikedDesigns.isEnabled = true;
            if (!DesignManager.Instance.featuredDesignsReceived)
            {
                DesignManager.Instance.FetchFeaturedDesigns();
            }
        }
        else
        {
            DesignManager.Instance.buttonLikedDesigns.isEnabled = false;
        }

        NotificationsManager.Instance.ShowInAppNotifications();
    }

    /// <summary>
    /// Waits for the end of the current frame, then loads the start scene additively. With
    /// HasProLicense it loads asynchronously and yields each frame until done; otherwise it loads
    /// in one blocking call.
    /// </summary>
    public IEnumerator LoadStartScene()
    {
        yield return new WaitForEndOfFrame();
        if (Application.HasProLicense())
        {
            AsyncOperation ao = Application.LoadLevelAdditiveAsync(startScene);
            while (ao.isDone == false)
            {
                yield return null;
            }
        }
        else
        {
            Application.LoadLevelAdditive(startScene);
        }
    }

    /// <summary>
    /// Waits for the start scene's ReferenceManagerStart, loads the editor scene in the same way as
    /// LoadStartScene, then waits until ReferenceManagerEditor exists and reports hasStarted.
    /// </summary>
    private IEnumerator LoadEditorScene()
    {
        while (ReferenceManagerStart.Instance == null)
        {
            yield return null;
        }

        if (Application.HasProLicense())
        {
            AsyncOperation ao = Application.LoadLevelAdditiveAsync(editorScene);
            while (ao.isDone == false)
            {
                yield return null;
            }
        }
        else
        {
            Application.LoadLevelAdditive(editorScene);
        }

        while (ReferenceManagerEditor.Instance == null || ReferenceManagerEditor.Instance.hasStarted == false)
        {
            yield return null;
        }

        // If the editor shapes camera is disabled, the newly loaded Doodler, controller and, for
        // Maker3D, World components are deactivated.
        if (ReferenceManagerSplash.Instance.editorShapesCamera.enabled == false)
        {
            if (Singleton<DoodlerIO>.Instance != null)
            {
                Singleton<DoodlerIO>.Instance.doodlerIsActive = false;
            }
            if (Controller.Instance != null)
            {
                Controller.Instance.SetActive(false);
            }
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                if (Singleton<World>.Instance != null)
                {
                    Singleton<World>.Instance.isActive = false;
                }
            }
            if (Controller.Instance != null)
            {
                Controller.Instance.SetActive(false);
            }
        }

        // A design requested before the scene existed is retried after three more frames and then
        // forgotten.
        if (loadDesignCaller != null)
        {
            yield return null;
            yield return null;
            yield return null;
            DesignManager.Instance.RetryLoadingDesign(loadDesignCaller);
            loadDesignCaller = null;
        }
    }

    /// <summary>
    /// Returns to the login screen. It resets state and cameras, hides editor or home panels, and
    /// shows either the login panel or, with firstRun, the create-account panel.
    /// </summary>
    public void ShowLoginScreen(bool firstRun = false)
    {
        inLoginProcess = true;

        // Auto login is turned off whenever the login screen is shown. A later successful login
        // with every checkbox ticked turns it back on through UpdateAutoLoginFlag.
        PlayerPrefs.SetInt("AutoLogin", 0);
        PlayerPrefs.SetString("LastMeshInfoUpdateForCurrentUser", string.Empty);

        tiledBackground.SetActive(true);
        HideLoadingCubes();

        if (!SocialManager.Instance.isImageMaker)
        {
            Application.runInBackground = false;
        }

        MaskedMakers.Instance.SaySomething(string.Empty, string.Empty);

        // Makes the next HideLoginScreen run its post-login block.
        loginScreenShowRequested = true;

        // step1Msg exists only in the layout with an existing-username field. That layout resets
        // the field to its default text, clears the error colours and resets creatingUser.
        if (step1Msg != null)
        {
            existingUsernameInputStep1.value = existingUsernameInputStep1.defaultText;
            step1Msg.SetActive(true);
            loginStep0.SetActive(false);

            loginUserInputLabel.color = originalTextColor;
            loginUserSlicedSprite.color = originalSpriteColor;

            creatingUser = false;
        }

        ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);
        ReferenceManagerSplash.Instance.loginScreenCamera.enabled = true;
        ReferenceManagerSplash.Instance.loginScreenCamera.GetComponent<UICamera>().enabled = true;

        // The editor's panels and cameras are hidden when the editor is open; otherwise the home
        // cameras are turned off if the start scene is loaded.
        if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
        {
            if (!SocialManager.Instance.isImageMaker)
            {
                if (ShapeManager.Instance.scrollViewShapes3DPanel)
                {
                    ShapeManager.Instance.scrollViewShapes3DPanel.SetActive(false);
                }
                if (ShapeManager.Instance.scrollViewModelsPanel)
                {
                    ShapeManager.Instance.scrollViewModelsPanel.SetActive(false);
                }
            }
            EventManager.EnableEditorCameras(false);
        }
        else if (ReferenceManagerStart.Instance != null)
        {
            EventManager.EnableHomeScreenCameras(false, false, false);
        }

        UserSettings.Instance.HideMasterPanel();
        userButtonLabel.text = string.Empty;
        UserSettings.Instance.UpdateProfileButton(false, false, false);

        // When offline, a connection error is shown and the step panels are left as they were.
        if (!SocialManager.IsConnectedToInternet)
        {
            SocialManager.Instance.ShowConnectionErrorInfoDuringLogin();
            return;
        }

        foreach (UIToggle toggle in autoLoginCheckboxes)
        {
            toggle.startsActive = true;
            toggle.value = true;
        }

        backButton.SetActive(false);
        createNewUserPanel.SetActive(false);
        schoolQuestionPanel.SetActive(false);
        loginStep1.SetActive(true);
        passwordStep1Input.value = string.Empty;
        loginStep1_5.SetActive(false);
        loginStep2.SetActive(false);
        loginStep3a.SetActive(false);
        loginStep3b1.SetActive(false);
        loginStep3b2.SetActive(false);

        HideLoadingIndicator();

        // firstRun opens the create-account panel instead of the login panel and skips the
        // analytics screen event.
        if (firstRun)
        {
            createNewUserPanel.SetActive(true);
            loginUserPanel.SetActive(false);
        }
        else
        {
            createNewUserPanel.SetActive(false);
            loginUserPanel.SetActive(true);
            SocialManager.Instance.LogAnalyticsScreen("Login");
        }
    }

    /// <summary>
    /// Logs the current user out, or leaves group mode when the student picker is showing.
    /// </summary>
    public void LogOut()
    {
        // Saved passwords and the auto-login flag are wiped for individual users only; during
        // group login the stored credentials are kept.
        if (!SocialManager.Instance.m_bGroupLoginChosen)
        {
            PlayerPrefs.SetString("Password", String.Empty);
            PlayerPrefs.SetString("PasswordHash", String.Empty);
            PlayerPrefs.SetInt("AutoLogin", 0);
            PlayerPrefs.Save();
        }

        // Leaving the student picker only exits group mode, returns to the login screen and resets
        // the licence input. SocialManager.LogoutUser is not called on this path.
        if (massLoginScreen.activeSelf)
        {
            SocialManager.Instance.studentDetailsList = null;
            SocialManager.Instance.m_bGroupLoginActive = false;
            massLoginScreen.SetActive(false);
            ShowLoginScreen();
            UserSettings.Instance.unlockCodeInput.gameObject.SetActive(true);
            UserSettings.Instance.licenseKeyDescription.SetActive(false);
            UserSettings.Instance.Clear();
            return;
        }

        // The drawers are marked as needing to be filled again for the next user.
        if (PopulateAssets.Instance != null)
        {
            PopulateAssets.Instance.hasPopulatedDrawers = false;
        }

        if (DesignManager.Instance != null)
        {
            DesignManager.Instance.ShowLoadingIndicator(false);
        }

        SocialManager.Instance.LogoutUser();

        // Hides whichever menu popup is current. For module selection that means its parent
        // object.
        if (PopupManager.Instance.currentMenuPopup != null)
        {
            if (PopupManager.Instance.currentMenuPopup.name == "ModuleSelection")
            {
                PopupManager.Instance.currentMenuPopup.transform.parent.gameObject.SetActive(false);
            }
            else if (PopupManager.Instance.currentMenuPopup.name == "ActionSelectionPopup")
            {
                PopupManager.Instance.currentMenuPopup.gameObject.SetActive(false);
            }
        }
        if (ReferenceManagerSplash.Instance.poweredBySprite != null)
        {
            ReferenceManagerSplash.Instance.poweredBySprite.SetActive(false);
        }

        // After logout the current module is Shaper with popup index 2.
        DesignManager.Instance.currentModule = EnuDesignType.Shaper;
        DesignManager.Instance.currentModulePopupIndex = 2;
        SocialManager.Instance.OnLoggedOut();
    }

    /// <summary>
    /// State for the Escape double-press in Update: whether the clock is running, the seconds since
    /// the first press, and the 6-second window for the second press.
    /// </summary>
    bool countTime = false;
    float totalTime = 0f;
    private const float MaxTimeBetweenTaps = 6f;

    /// <summary>
    /// Auto login is on only when every checkbox is ticked; an empty array counts as all ticked.
    /// The pref is written only when the value changes, and the resulting flag is returned.
    /// Example: a stored 0 with both boxes ticked writes 1 and returns true.
    /// </summary>
    public bool UpdateAutoLoginFlag()
    {
        bool autoLoginFlag = PlayerPrefs.GetInt("AutoLogin", 0) == 1;
        bool updateFlag = true;
        foreach (UIToggle toggle in autoLoginCheckboxes)
        {
            if (toggle.value == false)
            {
                updateFlag = false;
            }
        }
        if (autoLoginFlag != updateFlag)
        {
            PlayerPrefs.SetInt("AutoLogin", updateFlag ? 1 : 0);
            autoLoginFlag = updateFlag;
        }
        return autoLoginFlag;
    }

    /// <summary>
    /// Handles replies to requests sent with this object, choosing a branch by
    /// aData["request_type"]. Pre-login and QR replies use result 1 for success; login replies use
    /// result 0 for failure.
    /// </summary>
    private void HandleReplies(Dictionary<string, object> aData)
    {
        string requestSource = (string)aData["request_type"];
        if (requestSource == "CreateAccount")
        {
        }
        else if (requestSource == "SchoologyAuthPreLogin")
        {
            // The Schoology request token is kept in SocialManager. A callback address on the
            // application server carries it, is forced to https and URL-escaped into the sign-in
            // address opened in the web view. A school_id, when present, adds a school parameter
            // first.
            if (aData.ContainsKey("request_token"))
            {
                SocialManager.Instance.m_sOauthToken = (string)aData["request_token"];
                string oauth_callback_url = SocialManager.Instance.m_sApplicationServerAddress + "soauth.php" + "?oauth_token=" +
                    aData["request_token"];
                oauth_callback_url = oauth_callback_url.Replace("http:", "https:");
                string schoolIdParam = aData.ContainsKey("school_id") ? "school=" + (string)aData["school_id"] + "&" : string.Empty;

                string webViewLoginUrl = "https://app.schoology.com/login/ldap?" + schoolIdParam +
                    "destination=oauth%2Fauthorize%2F%3Foauth_callback=" + WWW.EscapeURL(oauth_callback_url);

                HideLoadingIndicator();
                UserSettings.Instance.ShowWebView(webViewLoginUrl);
            }
        }
        else if (requestSource == "GoogleAuthPreLogin")
        {
            // On success, the web sign-in address opens and the uid_ref is kept for
            // GoogleCreateAccount; otherwise a connection error popup shows. The spinner is hidden
            // either way.
            if ((int)aData["result"] == 1)
            {
                string webViewLoginUrl = (string)aData["url"];
                SocialManager.Instance.m_googleUID = (string)aData["uid_ref"];
                UserSettings.Instance.ShowWebView(webViewLoginUrl);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("ConnectionErrorTitle"),
                      SmartLocalization.LanguageManager.Instance.GetTextValue("ConnectionErrorTryAgain"),
                      SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message);
            }

            HideLoadingIndicator();
        }
        else if (requestSource == "LoginWithQR")
        {
            // A valid QR code returns a username and password, and these are used for an ordinary
            // LoginUser request. An invalid code goes back to step 1 and the boy reports it.
            if ((int)aData["result"] == 1)
            {
                string username = (string)aData["username"];
                string password = (string)aData["password"];
                SocialManager.Instance.m_sPassword = password;
                SocialManager.Instance.LoginUser(username, gameObject);
            }
            else
            {
                HideLoadingIndicator();
                loginStep1.SetActive(true);
                qrUIPanel.SetActive(false);

                string invalidMessage = SmartLocalization.LanguageManager.Instance.GetTextValue("MaskedMakerInvalidQr");
                if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                {
                    invalidMessage = ArabicSupport.ArabicFixer.Fix(invalidMessage, false, false);
                }

                MaskedMakers.Instance.SaySomething("boy", invalidMessage);
            }
        }
        else if ((requestSource == "LoginWithSchoology" && aData.ContainsKey("user_name_suggestion")) || (requestSource == "LoginWithGoogle" && aData.ContainsKey("user_name_suggestion")))
        {
            Application.runInBackground = false;
            SocialManager.Instance.m_bLoggingInOutInProgress = false;
            HideLoadingIndicator();

            Debug.Log("Show user name " + aData["user_name_suggestion"]);
            loginStep1_5.SetActive(true);
            loginStep1.SetActive(false);

            inputUsernameStep1_5.value = (string)aData["user_name_suggestion"];
            inputUsernameStep1_5.isSelected = true;
            MaskedMakers.Instance.SaySomething("boy", SmartLocalization.LanguageManager.Instance.GetTextValue("MMCanICallYou").Replace("<arg>", inputUsernameStep1_5.value));
        }
        else if (requestSource == "LoginUser" || requestSource == "CreateAccountWithUsername" || requestSource == "LoginWithSchoology" ||
            requestSource == "SchoologyCreateAccount" || requestSource == "LoginWithGoogle" || requestSource == "GoogleCreateAccount")
        {
            if ((int)aData["result"] == 0)
            {
                // A Schoology login failure without a schoology_error flag is retried at once with
                // a new LoginWithSchoology request.
                if (requestSource == "LoginWithSchoology" && !aData.ContainsKey("schoology_error"))
                {
                    UserSettings.Instance.HideWebView();
                    ShowLoadingIndicator();
                    SocialManager.Instance.m_bLoggingInOutInProgress = false;
                    SocialManager.Instance.LoginWithSchoology(gameObject);
                }
                else
                {
                    HideLoadingIndicator();

                    // msgKey, when present, replaces the raw message with its localised text. The
                    // text checks below still use the lower-cased raw message.
                    string errorMsg = aData.ContainsKey("msg") ? (string)aData["msg"] : string.Empty;
                    string msgKey = aData.ContainsKey("msgKey") ? (string)aData["msgKey"] : string.Empty;
                    string errorMsgLowerCase = errorMsg.ToLower();
                    SmartLocalization.LanguageManager localizationManager = SmartLocalization.LanguageManager.Instance;

                    if (msgKey != string.Empty && localizationManager != null)
                    {
                        errorMsg = localizationManager.GetTextValue(msgKey);
                    }

                    // During account creation, errors go to the speech bubble or a popup and end
                    // the handler. A connection error returns before creatingUser is reset.
                    if (creatingUser && step1Msg != null)
                    {
                        if (aData.ContainsKey("connectionError") == true)
                        {
                            return;
                        }
                        else if (errorMsgLowerCase.Contains("account with selected username already exists in the database"))
                        {
                            // The username-taken reply carries the requested and the suggested
                            // name. The <arg> and <arg2> placeholders in the message take them,
                            // and the suggestion is put into the field with _usernameSuggested
                            // set.
                            string requestedUsername = (string)aData["requested_username"];
                            string suggestedUsername = (string)aData["suggested_username"];

                            SocialManager.Instance.LogAnalyticsEvent("Create User", "has been suggested username", suggestedUsername);
                            SocialManager.Instance.LogAnalyticsEvent("Create New User", "tried to create account with in-use username", requestedUsername);
                            string msg = SmartLocalization.LanguageManager.Instance.GetTextValue("MMSorryTaken");

                            bool argFound = msg.Contains("<arg>");
                            if (argFound)
                            {
                                msg = msg.Replace("<arg>", requestedUsername).Replace("<arg2>", suggestedUsername);
                            }

                            if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                            {
                                msg = ArabicSupport.ArabicFixer.Fix(msg, false, false);
                            }

                            // Highlights the suggested name by inserting the colour tag before it
                            // and the closing tags after it. suffixIndex adds the prefix length
                            // because the first insert moved the text. Example: with the
                            // 11-character prefix and a 5-letter name at index 20, the closing
                            // tags go at 36.
                            if (argFound)
                            {
                                // Formatting the message
                                string prefix = "[c][00b38f]";
                                int prefixIndex = msg.IndexOf(suggestedUsername);
                                int suffixIndex = prefixIndex + prefix.Length + suggestedUsername.Length;

                                msg = msg.Insert(prefixIndex, prefix);
                                msg = msg.Insert(suffixIndex, "[-][/c]");
                            }

                            MaskedMakers.Instance.SaySomething("boy", msg);

                            newUsernameStep1.value = suggestedUsername;
                            _usernameSuggested = true;
                        }
                        else
                        {
                            ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitle3"), errorMsg);
                        }

                        creatingUser = false;

                        return;
                    }

                    // Wrong password. On step 1 the boy says so. Elsewhere, for Maker3D, a group
                    // login opens or recolours the student password popup, and an individual login
                    // shows a popup whose OK calls IncorrectPasswordPopupOK.
                    if (errorMsgLowerCase.Contains("password incorrect"))
                    {
                        if (requestSource == "LoginUser")
                        {
                            if (loginStep1.activeSelf)
                            {
                                MaskedMakers.Instance.SaySomething("boy", SmartLocalization.LanguageManager.Instance.GetTextValue("MMPasswordIncorrect"), false);
                                SocialManager.Instance.LogAnalyticsEvent("Login", "incorrect password entered");
                            }
                            else
                            {
                                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                                {
                                    if (SocialManager.Instance.m_bGroupLoginChosen)
                                    {
                                        if (popupPasswordAsk != null)
                                        {
                                            ShowUserPasswordPopup(true);
                                        }
                                        else
                                        {
                                            ShowUserPasswordPopup();
                                        }
                                    }
                                    else
                                    {
                                        PopupManager.Instance.ShowIncorrectPasswordPopup(localizationManager.GetTextValue("PopupTitle3"), errorMsg, localizationManager.GetTextValue("ButtonOk"), gameObject, "IncorrectPasswordPopupOK");
                                    }
                                }
                            }
                        }
                    }
                    else if (aData.ContainsKey("schoology_error"))
                    {
                        if (loginStep1.activeSelf)
                        {
                            MaskedMakers.Instance.SaySomething("girl", SmartLocalization.LanguageManager.Instance.GetTextValue("MMLoginError"));
                        }
                        else
                        {
                            ShowLoginScreen();
                        }
                    }
                    else if (!aData.ContainsKey("connectionError"))
                    {
                        if (loginStep1.activeSelf)
                        {
                            bool userNotFound = errorMsgLowerCase.Contains("cannot be found");
                            if (userNotFound)
                            {
                                MaskedMakers.Instance.SaySomething("girl", SmartLocalization.LanguageManager.Instance.GetTextValue("MMUserNotFound"));
                            }
                            else
                            {
                                MaskedMakers.Instance.SaySomething("girl", SmartLocalization.LanguageManager.Instance.GetTextValue("MMLoginError"));
                            }
                            HideLoadingIndicator();
                            return;
                        }

                        if (SocialManager.Instance.application == EnuApplication.Maker3D)
                        {
                            ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitle3"), errorMsg);
                        }
                        else
                        {
                            ShowInfoPopup("Login Error", errorMsg);
                        }

                        // We only want to Clear the auto login flag in case PHP returns an error, 
                        // otherwise the user must persist on login screen while the
                        // request goes and get the subsequent call to the login function from python
                        var autoLoginFlag = PlayerPrefs.GetInt("AutoLogin", 1);
                        bool autoLogin = autoLoginFlag == 1;
                        PlayerPrefs.SetInt("AutoLogin", 0);
                    }
                }
            }
            else
            {
                // Success path. It closes the password popup, advances the progress boxes, stores
                // profile data and either continues account creation or finishes the login.
                if (MakerAssets.showTimeStamps)
                {
                    Debug.LogWarning("Timestamp: " + new System.TimeSpan(System.DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + " - login user response");
                }

                if (popupPasswordAsk)
                {
                    Destroy(popupPasswordAsk);
                }

                FillLoadingCube();


                // Profile fields default to empty strings when absent; Location is also guarded
                // against a null value.
                string Description = aData.ContainsKey("Description") ? (string)aData["Description"] : string.Empty;
                string Location = aData.ContainsKey("Location") ? (string)aData["Location"] : string.Empty;
                if (Location == null)
                {
                    Location = string.Empty;
                }
                string AccountCreationDate = string.Empty;
                DateTime accountCreationDateTime = DateTime.UtcNow;
                // AccountCreationDate is parsed, marked as UTC and converted to local time;
                // without it the current time is used. Either way it is displayed as day,
                // abbreviated month and year.
                if (aData.ContainsKey("AccountCreationDate"))
                {
                    // UTC (Zulu) format e.g. "2014-12-30 22:25:33"
                    AccountCreationDate = (string)aData["AccountCreationDate"];
                    accountCreationDateTime = DateTime.Parse(AccountCreationDate);
                    accountCreationDateTime = DateTime.SpecifyKind(accountCreationDateTime, DateTimeKind.Utc).ToLocalTime();
                }
                AccountCreationDate = accountCreationDateTime.ToString("d MMM, yyyy");

                // For individual logins, the username moves to the top of the recent list, just
                // below the fixed first item, which never goes into UserList. The list is capped
                // at 11 items, so at most ten names are kept. Example: [first, b, c] after logging
                // in as c becomes [first, c, b], saved as "c,b".
                if (SocialManager.Instance.m_bGroupLoginChosen == false)
                {
                    usernameListStep1.items.Remove(SocialManager.Instance.m_sUsername);
                    usernameListStep1.items.Insert(1, SocialManager.Instance.m_sUsername);
                    while (usernameListStep1.items.Count > 11)
                    {
                        usernameListStep1.items.RemoveAt(11);
                    }

                    string userList = usernameListStep1.items[1];
                    for (int i = 2; i < usernameListStep1.items.Count; i++)
                    {
                        userList += "," + usernameListStep1.items[i];
                    }

                    PlayerPrefs.SetString("UserList", userList);
                    usernameListStep1.value = SocialManager.Instance.m_sUsername;

                    UserSettings.Instance.userNameLabel.text = SocialManager.Instance.m_sUsername;
                    // The password hash is stored only when auto login stays on. Otherwise
                    // DisplayName and UserID are reset, so LoginDefaultUser will not reuse them.
                    // The old plain Password key is always deleted.
                    var bAutoLogin = UpdateAutoLoginFlag();

                    PlayerPrefs.SetString("Username", SocialManager.Instance.m_sUsername);
                    PlayerPrefs.SetString("PasswordHash", bAutoLogin ? SocialManager.Instance.m_sPassword : string.Empty);
                    PlayerPrefs.DeleteKey("Password");

                    if (bAutoLogin == false)
                    {
                        PlayerPrefs.SetString("DisplayName", string.Empty);
                        PlayerPrefs.SetInt("UserID", 0);
                    }

                    PlayerPrefs.Save();
                }

                // Check if this user has a current competition
                if (Competition.Instance != null && aData.ContainsKey("ValidCompetition"))
                {
                    Dictionary<string, object> validCompetition = (Dictionary<string, object>)aData["ValidCompetition"];
                    int currentCompetitionUID = Competition.Instance.SetCompetitionFromArray(validCompetition);
                }

                string PictureUrl = aData.ContainsKey("PictureUrl") ? (string)aData["PictureUrl"] : string.Empty;

                // An account-creation reply for an existing user is then treated as an ordinary
                // login.
                if (aData.ContainsKey("creatingExistingUser"))
                {
                    creatingUser = false;
                }

                // The unlock code arrives as a string and a null code counts as 0. Only a positive
                // code with a description updates the category list and the user's category
                // settings; codes and category UIDs are read with int.Parse.
                if (SocialManager.Instance.application == EnuApplication.Maker3D && !creatingUser)
                {
                    string codeString = (string)aData["UnlockCode"];
                    int unlockCode = 0;

                    if (codeString != null)
                    {
                        unlockCode = int.Parse(codeString);
                    }

                    if (unlockCode > 0 && aData.ContainsKey("CodeDescription"))
                    {
                        string codeDescription = (string)aData["CodeDescription"];
                        int codeCategory = int.Parse((string)aData["CodeCategory"]);

                        Dictionary<int, string> categories = new Dictionary<int, string>();
                        if (aData.ContainsKey("Categories"))
                        {
                            Dictionary<string, object>[] categoryResults = (Dictionary<string, object>[])aData["Categories"];
                            foreach (Dictionary<string, object> category in categoryResults)
                            {
                                int categoryUID = int.Parse((string)category["CategoryUID"]);
                                string categoryName = (string)category["CategoryName"];
                                categories.Add(categoryUID, categoryName);
                            }
                        }

                        UserSettings.Instance.UpdateCategoryList(ref categories);
                        UserSettings.Instance.UpdateUserCategorySettings(unlockCode, codeDescription, codeCategory);
                    }
                }

                // The hero fields are passed on only when heroUID is present; heroUpdatedAt
                // defaults to empty.
                if (aData.ContainsKey("heroUID"))
                {
                    string heroUID = (string)aData["heroUID"];
                    string heroUpdatedAt = aData.ContainsKey("heroUpdatedAt") ? (string)aData["heroUpdatedAt"] : string.Empty;
                    UserSettings.Instance.SetInfo(SocialManager.Instance.m_sUsername, Description, AccountCreationDate, PictureUrl, heroUID, heroUpdatedAt);
                }
                else
                {
                    UserSettings.Instance.SetInfo(SocialManager.Instance.m_sUsername, Description, AccountCreationDate, PictureUrl);
                }

                // New accounts go on to the school question with the licence field cleared and the
                // user already marked as logged in. Existing users finish through
                // HandleSocialEvents.OnLoggedIn, with the new-to-heroes notice shown when flagged.
                if (creatingUser)
                {
                    HideLoadingIndicator();
                    createNewUserPanel.SetActive(false);
                    inputLicenceStep2.value = string.Empty;
                    schoolQuestionPanel.SetActive(true);
                    HandleSocialEvents.Instance.GetInfoForNewAccount();
                    SocialManager.Instance.LogAnalyticsScreen("Create New User - school question");
                    HandleSocialEvents.Instance.isLoggedIn = true;
                }
                else
                {
                    if (aData.ContainsKey("newToHeroes"))
                    {
                        UserSettings.Instance.newToHeroesObject.SetActive(true);
                    }
                    HandleSocialEvents.Instance.OnLoggedIn();
                }
            }
        }
    }

    /// <summary>
    /// The first call creates the per-student password popup, shifted by -3 on z and named after
    /// its prefab. When it already exists, only the border colour changes: red for a wrong
    /// password, and back to its normal colour otherwise.
    /// </summary>
    public void ShowUserPasswordPopup(bool incorrectPassword = false)
    {
        if (popupPasswordAsk)
        {
            PopupUserPassword p = popupPasswordAsk.GetComponent<PopupUserPassword>();
            if (incorrectPassword)
            {
                p.passwordUIInputBorder.color = Color.red;
            }
            else
            {
                p.passwordUIInputBorder.color = p.passwordUIInputBorderColor;
            }
        }
        else
        {
            popupPasswordAsk = PopupManager.CreatePopup(popupPasswordAskPrefab);
            popupPasswordAsk.transform.localPosition -= new Vector3(0, 0, 3);
            popupPasswordAsk.name = popupPasswordAskPrefab.name;
        }
    }

    /// <summary>
    /// OK on the wrong-password popup returns to the login screen, which also switches auto login
    /// off.
    /// </summary>
    public void IncorrectPasswordPopupOK()
    {
        ShowLoginScreen();
    }

    /// <summary>
    /// Queues a design load for LoadEditorScene to retry once the editor scene has started.
    /// </summary>
    public void SetDesignToLoadAfterLoadingEditorScene(GameObject caller, EnuDesignType type)
    {
        loadDesignCaller = caller;
        loadDesignType = type;
    }

    /// <summary>
    /// Shows the category step after a licence code is accepted. Category names are ordered by
    /// ascending UID and the first is selected; for example {5:"B", 2:"A"} lists A then B with A
    /// selected. An empty map leaves an empty list.
    /// </summary>
    public void UpdateLicenceSection(ref Dictionary<int, string> categories, string codeDescription)
    {
        Debug.Log("UpdateLicenseSection " + codeDescription);

        if (categories.Count > 0)
        {
            List<int> categoryUIDs = new List<int>(categories.Keys);
            categoryUIDs.Sort((c1, c2) => c1.CompareTo(c2));
            List<string> categoryNames = new List<string>();
            foreach (int uid in categoryUIDs)
            {
                categoryNames.Add(categories[uid]);
            }

            categoryListStep3a.items = categoryNames;
            categoryListStep3a.value = categoryNames[0];
        }
        else
        {
            categoryListStep3a.items = new List<string>();
            categoryListStep3a.value = string.Empty;
        }

        categorySectionStep3a.SetActive(true);
        schoolQuestionPanel.SetActive(false);

        labelLicenceDescriptionStep3a.text = codeDescription;
        HideLicenceInputLoadingIndicator(true);

        // With no valid code ID, the tick is hidden and the length tracker is reset, so typing
        // eight characters again submits again.
        if (UserSettings.Instance.GetCodeID() == 0)
        {
            iconLicenceTick.enabled = false;
            previousLicenceLength = 0;
        }

        inputPasswordStep3a.value = string.Empty;
        loginStep3a.SetActive(true);

        string choosePasswordStr = SmartLocalization.LanguageManager.Instance.GetTextValue("LoginChoosePassword");
        if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            choosePasswordStr = ArabicSupport.ArabicFixer.Fix(choosePasswordStr, false, false);
        }

        MaskedMakers.Instance.SaySomething("girl", choosePasswordStr);

        SocialManager.Instance.LogAnalyticsScreen("Create New User - enter school info");
    }

    /// <summary>
    /// The step1Msg layout copies the chosen name into the existing-username field. The other
    /// layout fills the new-username field and treats the first item as an empty choice.
    /// </summary>
    public void OnUsernameDropdownOptionChanged()
    {
        string inputField = usernameListStep1.value;
        if (step1Msg != null)
        {
            existingUsernameInputStep1.value = inputField;
        }
        else
        {
            newUsernameStep1.value = inputField == usernameListStep1.items[0] ? string.Empty : inputField;
        }
    }

    /// <summary>
    /// Toggles the visible step's password field between plain and masked text. The button reads
    /// Hide while the text shows and Show while it is masked; the field is refreshed and takes
    /// focus again.
    /// </summary>
    public void ShowHidePasswordButtonPressed(UILabel label)
    {
        if (loginStep3a.activeSelf)
        {
            inputPasswordStep3a.inputType = (inputPasswordStep3a.inputType == UIInput.InputType.Standard) ? UIInput.InputType.Password : UIInput.InputType.Standard;
            label.text = (inputPasswordStep3a.inputType == UIInput.InputType.Standard) ? SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonHide").ToUpper() : SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonShow").ToUpper();
            if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                label.text = ArabicSupport.ArabicFixer.Fix(label.text, false, false);
            }
            inputPasswordStep3a.UpdateLabel();
            UIInput.selection = inputPasswordStep3a;
        }
        else if (loginStep3b2.activeSelf)
        {
            inputPasswordStep3b2.inputType = (inputPasswordStep3b2.inputType == UIInput.InputType.Standard) ? UIInput.InputType.Password : UIInput.InputType.Standard;
            label.text = (inputPasswordStep3b2.inputType == UIInput.InputType.Standard) ? SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonHide").ToUpper() : SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonShow").ToUpper();
            if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                label.text = ArabicSupport.ArabicFixer.Fix(label.text, false, false);
            }
            inputPasswordStep3b2.UpdateLabel();
            UIInput.selection = inputPasswordStep3b2;
        }
    }

    /// <summary>
    /// Back navigation as a single priority chain: only the first open screen in this order is
    /// closed, and then a pending shop return may reopen the shape explorer. A new screen must be
    /// placed where its check should take precedence over the others.
    /// </summary>
    public void OnBackButtonClicked(GameObject go = null)
    {
        if (LevelUpStinger.Instance.rootObject.activeInHierarchy)
        {
            LevelUpStinger.Instance.Close();
        }
        else if (MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy)
        {
            MeshImporter.Instance.CloseMeshImporter();
        }
        else if (ChallengeManager.Instance.rootObject.activeInHierarchy)
        {
            if (UserSettings.Instance.profileMasterPanel.activeSelf)
            {
                UserSettings.Instance.currentPageShowing = UserSettings.EnuSettingsPage.None;
                ChallengeManager.Instance.rootObject.transform.GetChild(0).gameObject.SetActive(true);
                ChallengeManager.Instance.activeTab.gameObject.SetActive(true);
                ChallengeManager.Instance.completedTab.gameObject.SetActive(true);
                UserSettings.Instance.HideMasterPanel();
            }
            else
            {
                ChallengeManager.Instance.HideChallengeScreen();
                ChallengeManager.Instance.cameThroughChallenge = false;
                DesignManager.Instance.currentModule = EnuDesignType.NoModule;
                PopupManager.Instance.ShowModuleSelectionPopup();
            }
        }
        else if (loginStep1.activeInHierarchy && createNewUserPanel.activeInHierarchy)
        {
            OnBackToLoginButtonPressed();
        }
        else if (loginStep1_5.activeInHierarchy)
        {
            loginStep1.SetActive(true);
            passwordStep1Input.value = string.Empty;
            loginStep1_5.SetActive(false);
            UserSettings.Instance.UpdateProfileButton(false, false, false);
        }
        else if (loginStep2.activeInHierarchy)
        {
            LogOut();
        }
        else if (loginStep3a.activeInHierarchy || loginStep3b2.activeInHierarchy)
        {
            inputLicenceStep2.value = string.Empty;
            iconLicenceTick.enabled = false;
            loginStep2.SetActive(true);

            string chosenPath = string.Format("{0} {1},\n{2}", SmartLocalization.LanguageManager.Instance.GetTextValue("LoginStep10"), usernameInputText, SmartLocalization.LanguageManager.Instance.GetTextValue("LoginStep15"));
            MaskedMakers.Instance.SaySomething("boy", chosenPath);
            loginStep3a.SetActive(false);
            loginStep3b2.SetActive(false);
        }
        else if (loginStep3b1.activeInHierarchy)
        {
            loginStep2.SetActive(true);
            string chosenPath = string.Format("{0} {1},\n{2}", SmartLocalization.LanguageManager.Instance.GetTextValue("LoginStep10"), usernameInputText, SmartLocalization.LanguageManager.Instance.GetTextValue("LoginStep15"));
            MaskedMakers.Instance.SaySomething("boy", chosenPath);
            loginStep3b1.SetActive(false);
        }
        else if (ShapeExplorer.Instance.rootObject.activeInHierarchy && !UserSettings.Instance.profileMasterPanel.activeInHierarchy)
        {
            ShapeExplorer.Instance.Close();
        }
        else if (ReferenceManagerSplash.Instance.infoPanel && ReferenceManagerSplash.Instance.infoPanel.activeSelf)
        {
            ReferenceManagerSplash.Instance.infoPanel.SetActive(false);
            PopupManager.Instance.ShowModuleSelectionPopup();
        }
        else if (ReferenceManagerStart.Instance != null && ReferenceManagerStart.Instance.webView != null && ReferenceManagerStart.Instance.webView.visible)
        {
            UserSettings.Instance.HideWebView(SocialManager.IsLoggedIn);
            if (DesignManager.Instance.currentModule == EnuDesignType.Curator)
            {
                SelectedGalleryItem.Instance.gameObject.SetActive(true);
            }
            else if (SocialManager.IsLoggedIn)
            {
                PopupManager.Instance.ShowModuleSelectionPopup();
            }
        }
        else if (Competition.Instance != null && Competition.Instance.entryPanel.activeSelf)
        {
            Competition.Instance.ToggleCompetitionEntryPage(false);
        }
        else if (Competition.Instance != null && Competition.Instance.zonePanel.activeSelf)
        {
            Competition.Instance.DisplayCompetitionZone(false, false, true);
            PopupManager.Instance.ShowModuleSelectionPopup();
        }
        else if (SelectedGalleryItem.Instance != null && SelectedGalleryItem.Instance.gameObject.activeSelf)
        {
            bool returnToChallenge = SelectedGalleryItem.Instance.fromChallengePolaroid;
            DesignManager.Instance.HideSelectedGalleryItem();
            if (NotificationsManager.Instance.cameThroughNotification)
            {
                NotificationsManager.Instance.cameThroughNotification = false;
                EventManager.EnableHomeScreenCameras(false, false, false);
                UserSettings.Instance.HideMasterPanel();
                PopupManager.Instance.ShowModuleSelectionPopup();
            }
            else if (returnToChallenge)
            {
                SelectedGalleryItem.Instance.fromChallengePolaroid = false;
                ChallengeManager.Instance.ShowChallengeScreen();
            }
            else if (DesignManager.Instance.currentGallery == null)
            {
                Search.Instance.OnSubmit(Search.Instance.input.value);
            }
            else
            {
                bool mydesigns = DesignManager.Instance.currentGallery == DesignManager.Instance.buttonMyDesigns;
                EventManager.EnableHomeScreenCameras(true, mydesigns, true);
                if (mydesigns)
                {
                    ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = true;
                    ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = true;
                    ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(true);
                }
            }
        }
        else if (UserSettings.Instance.profileMasterPanel.activeInHierarchy)
        {
            UserSettings.Instance.HideMasterPanel();
            if (ShapeManager.Instance.isEditorEnabled)
            {
                EnuDesignType designType = ShapeManager.Instance.GetDesign().designType;
                bool isUsersDesignAndModuleIsCorrect = (DesignManager.Instance.currentModule != EnuDesignType.Competition) && DesignManager.Instance.ownerOfCurrentDesign;
                if (designType == EnuDesignType.Voxel)
                {
                    ReferenceManagerStart.Instance.slidePanelVoxel.gameObject.SetActive(isUsersDesignAndModuleIsCorrect);
                }
                else if (designType == EnuDesignType.Doodler)
                {
                    ReferenceManagerStart.Instance.slidePanelDoodler.gameObject.SetActive(isUsersDesignAndModuleIsCorrect);
                }
                else if (designType == EnuDesignType.Shaper || designType == EnuDesignType.NoModule || designType == EnuDesignType.Gears || designType == EnuDesignType.ToyDesigner)
                {
                    ReferenceManagerStart.Instance.slidePanel3D.gameObject.SetActive(isUsersDesignAndModuleIsCorrect);
                }
                else if (designType == EnuDesignType.Hero)
                {
                    HeroEditor.Instance.heroPanel.SetActive(true);
                }
            }
            else if (PopupManager.Instance.currentMenuPopup != null)
            {
                if (PopupManager.Instance.currentMenuPopup.name == "ModuleSelection")
                {
                    backButton.SetActive(false);
                    PopupManager.Instance.currentMenuPopup.transform.parent.gameObject.SetActive(true);
                }
                else if (PopupManager.Instance.currentMenuPopup.name == "ActionSelectionPopup")
                {
                    PopupManager.Instance.currentMenuPopup.gameObject.SetActive(true);
                }
            }
            else if (Competition.Instance.goBackToZone)
            {
                Competition.Instance.DisplayCompetitionZone(true, false, true);
            }
            else if (!ReferenceManagerStart.Instance.homePageCamera.enabled && !ShapeManager.Instance.isEditorEnabled)
            {
                PopupManager.Instance.ShowModuleSelectionPopup();
            }
        }
        else if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
        {
            // In the editor, an open completion panel or challenge description closes first;
            // otherwise the editor is left.
            if (CompleteStepsHandler.Instance.completeMasterPanel.activeSelf)
            {
                DesignManager.Instance.EndCompleteDesignProcess();
            }
            else if (ChallengeManager.Instance.largeChallengeDescriptionObject.activeSelf || ChallengeManager.Instance.challengeDescriptionObject.activeSelf)
            {
                ChallengeManager.Instance.HideChallengeDescription();
            }
            else if (!CompleteStepsHandler.Instance.completeMasterPanel.activeInHierarchy)
            {
                DesignManager.Instance.LeaveEditor();
            }
        }
        else
        {
            // Fallback for the home page: it returns to the competition zone, the challenge screen
            // or module selection and turns the home cameras off.
            if (PopupManager.Instance.currentMenuPopup != null && PopupManager.Instance.currentMenuPopup.name == "ModuleSelection")
            {
                Debug.Log("Error - back button shouldn't be showing when ModuleSelection is active");
                return;
            }

            if (ReferenceManagerStart.Instance.homePageCamera.enabled)
            {
                if (DesignManager.Instance.currentModule == EnuDesignType.Competition)
                {
                    Competition.Instance.selectingNewEntry = false;
                    Competition.Instance.browsingCompetitionEntries = false;
                    Competition.Instance.DisplayCompetitionZone(true, false, true);
                }
                else if (ChallengeManager.Instance.cameThroughChallenge)
                {
                    ChallengeManager.Instance.ShowChallengeScreen();
                }
                else
                {
                    PopupManager.Instance.ShowModuleSelectionPopup();
                }
                EventManager.EnableHomeScreenCameras(false, false, false);
            }
        }

        // After closing something, a user who came from the shop is sent back to the shape
        // explorer, unless module selection or the profile panel is showing.
        if (UserSettings.Instance.wasInShop && !UserSettings.Instance.profileMasterPanel.activeSelf)
        {
            if (PopupManager.Instance.currentMenuPopup == null || (PopupManager.Instance.currentMenuPopup != null && PopupManager.Instance.currentMenuPopup.name != "ModuleSelection"))
            {
                UserSettings.Instance.wasInShop = false;
                ShapeExplorer.Instance.rootObject.SetActive(true);
                ShapeExplorer.Instance.Open(false);
            }
        }
    }

    /// <summary>
    /// Replaces every character outside printable ASCII (codes 32 to 126) with a space. Replace
    /// changes every copy of that character at once and keeps the length, so the index loop stays
    /// in range. Example: a tab between "a" and "b" becomes a space.
    /// </summary>
    public void OnInputUsernameTextChanged()
    {
        for (int i = 0; i < newUsernameStep1.value.Length; i++)
        {
            if (newUsernameStep1.value[i] < 32 || newUsernameStep1.value[i] >= 127)
            {
                newUsernameStep1.value = newUsernameStep1.value.Replace(newUsernameStep1.value[i], ' ');
            }
        }

        // Any edit after a suggestion counts as rejecting it; the analytics event is logged only
        // while the field is visible.
        if (_usernameSuggested)
        {
            if (newUsernameStep1.gameObject.activeInHierarchy)
            {
                SocialManager.Instance.LogAnalyticsEvent("Create New User", "edited suggested username");
            }
            ResetSubmitUsernameButton();
        }
    }

    /// <summary>
    /// Pressing submit in the new-username field acts like the OK button.
    /// </summary>
    public void OnInputUsernameStep1Submit()
    {
        OnOkButtonStep1Clicked();
    }

    /// <summary>
    /// Validates the new-username label, which must be longer than one character and not the
    /// literal "Username" default text. It rejects email-like names, then creates the account with
    /// the trimmed name and the stored default password.
    /// </summary>
    void OnOkButtonStep1Clicked(GameObject go = null)
    {
        MaskedMakers.Instance.SaySomething(string.Empty, string.Empty);

        if (newUserInputLabel.text.Length > 1 && newUserInputLabel.text.Equals("Username") == false)
        {
            // Check to see if they are using an email
            if (System.Text.RegularExpressions.Regex.IsMatch(newUserInputLabel.text, @"^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+(?:[A-Z]{2,4}|museum)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                MaskedMakers.Instance.SaySomething("boy", SmartLocalization.LanguageManager.Instance.GetTextValue("MMDontUseEmail"));
                return;
            }

            creatingUser = true;
            usernameInputText = newUsernameStep1.value.Trim();
            newUsernameStep1.value = usernameInputText;
        }
        else
        {
            return;
        }

        // The trimmed name must still be longer than one character; shorter names get a localised
        // popup for Maker3D and a fixed message otherwise.
        if (usernameInputText.Length > 1)
        {
            creatingUser = true;
            passwordInputText = PlayerPrefs.GetString("DefaultUserPassword");
            ShowLoadingIndicator();

            if (_usernameSuggested)
            {
                SocialManager.Instance.LogAnalyticsEvent("Create New User", "accepted suggested username", usernameInputText);
            }
            else
            {
                SocialManager.Instance.LogAnalyticsEvent("Create New User", "trying to create account with username", usernameInputText);
            }

            SocialManager.Instance.CreateAccountWithUsername(usernameInputText, passwordInputText, gameObject);
        }
        else if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitle80"), SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContent74"));
        }
        else
        {
            SocialManager.Instance.LogAnalyticsEvent("Create New User", "tried to create account with too short name", usernameInputText);
            ShowInfoPopup("Username Error", "Your name is too short.");
        }
    }
    /// <summary>
    /// Moves hover and keyboard focus from the username field to the password field.
    /// </summary>
    public void OnInputLoginStep1Submit()
    {
        UICamera.hoveredObject = passwordStep1Input.gameObject;
        UICamera.selectedObject = passwordStep1Input.gameObject;
    }

    /// <summary>
    /// Manual login. The label text "Username" counts as an empty field and stops the attempt. The
    /// trimmed password is hashed with GetMd5Hash, and an empty password sends the hashed default
    /// user password instead.
    /// </summary>
    public void OnLoginButtonPressed(GameObject go = null)
    {
        loginUserInputLabel.color = originalTextColor;
        loginUserSlicedSprite.color = originalSpriteColor;

        if (existingUsernameStep1.text.Equals("Username") == false)
        {
            creatingUser = false;
            usernameInputText = existingUsernameInputStep1.value.Trim();
            existingUsernameInputStep1.value = usernameInputText;
        }
        else
        {
            return;
        }

        passwordInputText = passwordStep1Input.value.Trim();
        passwordStep1Input.value = passwordInputText;

        passwordStep1Input.isSelected = false;

        if (passwordInputText != string.Empty)
        {
            SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(passwordInputText);
        }
        else
        {
            SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultUserPassword"));
        }
        ShowLoadingIndicator();
        SocialManager.Instance.LogAnalyticsEvent("Login", "Manual log in", usernameInputText);
        SocialManager.Instance.LoginUser(usernameInputText, gameObject);
    }

    public void OnInputUsernameStep1_5Submit()
    {
        OnOkButtonStep1_5Clicked();
    }

    /// <summary>
    /// Creates the account for a web sign-in: Google when a Google uid was stored by the pre-login
    /// reply, otherwise Schoology.
    /// </summary>
    private void OnOkButtonStep1_5Clicked(GameObject go = null)
    {
        ShowLoadingIndicator();
        if (SocialManager.Instance.m_googleUID != string.Empty)
        {
            SocialManager.Instance.GoogleCreateAccount(inputUsernameStep1_5.value, gameObject);
        }
        else
        {
            SocialManager.Instance.SchoologyCreateAccount(inputUsernameStep1_5.value, gameObject);
        }
    }

    /// <summary>
    /// Skipping the licence goes to the non-student password step with its fields cleared.
    /// </summary>
    private void OnSkipLicenceButtonStep2Clicked(GameObject go = null)
    {
        loginStep3b2.SetActive(true);
        inputPasswordStep3b2.value = string.Empty;
        inputEmailStep3b2.value = string.Empty;
        schoolNameInputStep3b2.value = string.Empty;
        MaskedMakers.Instance.SaySomething("girl", SmartLocalization.LanguageManager.Instance.GetTextValue("MMChoosePassword"));
        loginStep2.SetActive(false);
    }

    public void OnInputLicenceStep3aSubmit()
    {
    }

    /// <summary>
    /// Submitting the full name moves focus to the password field.
    /// </summary>
    public void OnInputFullNameStep3aSubmit()
    {
        inputPasswordStep3a.isSelected = true;
    }

    public void OnInputPasswordStep3aSubmit()
    {
        UIInput.current.RemoveFocus();
    }

    /// <summary>
    /// Requires a verified licence (a code ID other than 0) and a trimmed password of at least six
    /// characters. A short password gets a spoken hint and a flash of the field.
    /// </summary>
    private void OnOkButtonStep3aClicked(GameObject go = null)
    {
        passwordInputText = inputPasswordStep3a.value.Trim();
        inputPasswordStep3a.value = passwordInputText;

        if (UserSettings.Instance.GetCodeID() == 0)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitle81"), SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContent75"));
            }
            else
            {
                ShowInfoPopup("Set Info Error", "You have to submit a valid License Key if you want to proceed.");
            }
        }
        else if (passwordInputText.Length >= 6)
        {
            // A category name that UserSettings does not recognise returns -1 and is sent as
            // category 0.
            int category = UserSettings.Instance.GetCodeForCategory(categoryListStep3a.value);

            if (category == -1)
            {
                category = 0;
            }

            ShowLoadingIndicator();
            SocialManager.Instance.SetStudentInfo(passwordInputText, string.Empty, category, HandleSocialEvents.Instance.gameObject);
        }
        else
        {
            MaskedMakers.Instance.SaySomething("boy", SmartLocalization.LanguageManager.Instance.GetTextValue("MMPasswordLength"));
            StartCoroutine(FlashSprite(inputPasswordStep3a.gameObject, 6));
            SocialManager.Instance.LogAnalyticsEvent("Create User", "tried to submit a short password", passwordInputText);
        }
    }

    /// <summary>
    /// Users outside a school get worldwide gallery sorting and finish login through
    /// OnLoggedIn(true).
    /// </summary>
    public void NotInSchoolButtonPressed()
    {
        DesignManager.Instance.SetVisibleGallerySortButtons(EnuPolicyScope.Worldwide);
        HandleSocialEvents.Instance.OnLoggedIn(true);
    }

    /// <summary>
    /// Sends the trimmed code for verification only when it is exactly eight characters and
    /// VerifyUnlockCode accepts it. The keyboard is hidden and a small spinner replaces the tick
    /// until HideLicenceInputLoadingIndicator reports the result.
    /// </summary>
    private void SubmitLicenceCode()
    {
        licenceInputText = inputLicenceStep2.value.Trim();
        if (licenceInputText.Length == 8 && UserSettings.Instance.VerifyUnlockCode(licenceInputText, inputLicenceStep2))
        {
            inputLicenceStep2.HideTouchScreenKeyboard();
            iconLicenceTick.enabled = false;
            licenceInputLoadingIndicator = PopupManager.CreateLoadingIndicator(inputLicenceStep2.gameObject).GetComponent<LoadingIndicator>();
            licenceInputLoadingIndicator.SetSize(iconLicenceTick.transform.localScale);
            licenceInputLoadingIndicator.transform.localPosition = iconLicenceTick.transform.localPosition - new Vector3(0, 0, 3);
        }
    }

    /// <summary>
    /// Opens the non-student password step with empty email, school and password fields.
    /// </summary>
    private void OnOkButtonStep3b1Clicked(GameObject go = null)
    {
        inputEmailStep3b2.value = string.Empty;
        schoolNameInputStep3b2.value = string.Empty;
        inputPasswordStep3b2.value = string.Empty;
        loginStep3b2.SetActive(true);
        MaskedMakers.Instance.SaySomething("girl", SmartLocalization.LanguageManager.Instance.GetTextValue("MMChoosePassword"));
        loginStep3b1.SetActive(false);
    }

    /// <summary>
    /// Skips the optional details and finishes login with the spinner showing.
    /// </summary>
    public void OnSkipButtonStep3b1Clicked(GameObject go = null)
    {
        ShowLoadingIndicator();
        HandleSocialEvents.Instance.OnLoggedIn();
    }

    /// <summary>
    /// Submit handlers here chain focus from the password field to the email field to the school
    /// field, and the last one submits the form.
    /// </summary>
    public void OnInputPasswordStep3b2Submit()
    {
        inputEmailStep3b2.isSelected = true;
    }

    public void OnInputEmailStep3b2Submit()
    {
        inputSchoolStep3b2.isSelected = true;
    }

    public void OnSchoolStep3b2Submit()
    {
        OnOkButtonStep3b2Clicked();
    }

    /// <summary>
    /// Non-student details: a trimmed password of at least six characters and a valid email are
    /// required, while the school name may be empty.
    /// </summary>
    private void OnOkButtonStep3b2Clicked(GameObject go = null)
    {
        passwordInputText = inputPasswordStep3b2.value.Trim();
        inputPasswordStep3b2.value = passwordInputText;

        string emailInputText = inputEmailStep3b2.value.Trim();
        inputEmailStep3b2.value = emailInputText;

        string schoolInputText = schoolNameInputStep3b2.value.Trim();
        schoolNameInputStep3b2.value = schoolInputText;

        if (passwordInputText.Length >= 6)
        {
            // An empty email fails the same way as a malformed one, with the same email pattern
            // used for usernames.
            if (emailInputText == string.Empty || (emailInputText != string.Empty && !System.Text.RegularExpressions.Regex.IsMatch(emailInputText, @"^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+(?:[A-Z]{2,4}|museum)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
            {
                MaskedMakers.Instance.SaySomething("boy", SmartLocalization.LanguageManager.Instance.GetTextValue("MMEmailInvalid"));
                StartCoroutine(FlashSprite(inputEmailStep3b2.gameObject, 6));
            }
            else
            {
                ShowLoadingIndicator();
                SocialManager.Instance.SetNonStudentInfo(passwordInputText, emailInputText, schoolInputText, HandleSocialEvents.Instance.gameObject);
            }
        }
        else
        {
            MaskedMakers.Instance.SaySomething("boy", SmartLocalization.LanguageManager.Instance.GetTextValue("MMPasswordLength"));
            StartCoroutine(FlashSprite(inputPasswordStep3b2.gameObject, 6));
        }
    }

    /// <summary>
    /// Needs a child named flash_background that carries a UISprite.
    /// </summary>
    private IEnumerator FlashSprite(GameObject parentObject, int timesToFlash)
    {
        // To flash, we set the sprite's colour to fully visible, wait a bit, then set it to fully transparent

        UISprite sprite = parentObject.transform.Find("flash_background").GetComponent<UISprite>();

        Color myColour = sprite.color;

        if (timesToFlash % 2 != 0)
        {
            timesToFlash--; // Make sure we end up fully transparent if we'll be flashing
                            // as we should end up transparent
        }

        bool _display = true;
        // Alternates alpha between 1 and 0 every 0.15 s. Six flashes give three visible and three
        // hidden steps over 0.9 s and end hidden.
        for (int i = 0; i < timesToFlash; i++)
        {
            Color newColour = myColour;

            myColour.a = _display ? 1 : 0;
            sprite.color = myColour;
            _display = !_display;

            yield return new WaitForSeconds(0.15f);
        }
    }
}
