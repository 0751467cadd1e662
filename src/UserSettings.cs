/*
 * Drives the profile button, the profile, settings and question pages, the licence code box and
 * PlayerPrefs-backed preferences from one MonoBehaviour reached through Instance. AwardPoints
 * either queues an award for Update to replay or flies a particle star along a remapped iTween
 * path, and StarTrailComplete then moves the incoming slider or starts a level-up. Each frame
 * Update lerps both top sliders toward the incoming slider and calls LevelUp at the end of a
 * level-up fill, which releases the LevelUpAfterBarFilled coroutine. Update also auto-submits the
 * licence box, and UpdateUserCategorySettings applies a result. HideMasterPanel undoes the camera
 * and layer changes that OnShowProfileMasterPanelClicked makes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Text.RegularExpressions;
using SmartLocalization;
using DataModel;
using ArabicSupport;

/// <summary>
/// The component is reached through the static Instance, which Awake assigns. Before any Awake has
/// run Instance is null, and a second copy in a scene replaces the first as soon as its own Awake
/// runs.
/// </summary>
public class UserSettings : MonoBehaviour
{
    /// <summary>
    /// Settings is pinned to 5, so no member has the value 4 and Question becomes 6. The code here
    /// only compares members by name. The numbers matter only where a value is stored or cast to
    /// int.
    /// </summary>
    public enum EnuSettingsPage
    {
        None,
        Profile,
        Hero,
        MyDesigns,
        Settings = 5,
        Question
    }

    /// <summary>
    /// The show methods set this to Profile, Settings or Question, and HideMasterPanel sets it back
    /// to None. HideWebView reads it to decide whether to reopen the profile panel. Hero and
    /// MyDesigns are never assigned here.
    /// </summary>
    public EnuSettingsPage currentPageShowing;

    public GameObject newToHeroesObject;

    public GameObject dashboardButton;
    public GameObject dashboardLeaveQuestion;
    public GameObject spinPrefab;    //1.2.50
    /// <summary>
    /// This holds the root built by the most recent SpinAnimationToProfileBar call.
    /// SpinAnimationComplete destroys that root along with the object that was reparented under it.
    /// </summary>
    GameObject _spinObject;

    public string currentCategory = string.Empty;
    public string currentCategoryVoxel = string.Empty;
    public string currentCategoryHero = string.Empty;
    public List<string> userCategories = new List<string>(); //1.2.51
    public List<string> userCategoriesVoxel = new List<string>(); //1.2.51
    public List<string> userCategoriesHero = new List<string>(); //1.2.51

    public Dictionary<string, int> newShapesInCategory = new Dictionary<string, int>();
    public Dictionary<string, int> newBlocksInCategory = new Dictionary<string, int>();
    public Dictionary<string, int> newItemsInHeroCategory = new Dictionary<string, int>();

    public UIInput nameInput;
    public UILabel userNameLabel;
    /// <summary>
    /// This is the last name taken from SetInfo or accepted by SaveInfo. RefreshInputFields
    /// restores it into the name box, and SaveInfo compares against it to detect a change or to
    /// refill an emptied name.
    /// </summary>
    string sPreviousUserName;
    public UIInput descriptionInput;
    /// <summary>
    /// This is the description in its unfixed form. It is passed through ArabicFixer each time it
    /// is shown under fa-IR, and SaveInfo and SaveProfileSettings compare the trimmed input against
    /// it.
    /// </summary>
    string sPreviousDescription = string.Empty;
    public UILabel joinDateLabel;
    public UIInput emailInput;
    public UIInput unlockCodeInput;
    /// <summary>
    /// This maps a category code to its display name. UpdateCategoryList replaces the whole
    /// instance, and GetCodeForCategory and UpdateUserCategorySettings look names up in it.
    /// </summary>
    Dictionary<int, string> codeCategories = new Dictionary<int, string>();
    public GameObject licenseKeyDescription;
    public GameObject sectionUnlocked;
    public UILabel unlockedFor;
    public UIToggle measurementSystemToggle;
    public UILabel setMeasurementLabel;
    public UILabel logoutButtonLabel;
    public UISprite logoutButtonIcon;
    public UIPopupListEx categoryList;
    public UIPopupListEx languageList;
    public UILabel currentPasswordLabel;
    public UIInput currentPasswordInput;
    public UIInput newPasswordInput;
    public UIInput newPasswordConfirmationInput;
    public UISprite iconPasswordTick;
    public UISprite iconLicenceTick;
    /// <summary>
    /// Zero means no licence is applied. UpdateUserCategorySettings sets it and Clear resets it.
    /// OnShowSettingsClicked reopens and empties the code box only while it is still zero.
    /// </summary>
    public int codeID = 0;
    /// <summary>
    /// This is the category last confirmed through UpdateUserCategorySettings.
    /// OnDropdownOptionChanged sends SetCategory only when the chosen code differs from it, and it
    /// does not update this value itself.
    /// </summary>
    int categoryID = 0;
    public UIButtonSelectable proxyApplyButton;
    public UILabel proxyOverrideLabel;
    public UILabel goOfflineLabel;

    public GameObject passwordSubmitButton;

    public GameObject addChangePasswordButton;
    public UILabel addChangePasswordLabel;
    public PopupUserPassword popupPassword;
    public GameObject popupChangePasswordPrefab;
    public GameObject popupAddPasswordPrefab;

    public UISprite validCompetitionIndicator;
    //tabs to filter out which shape to see bvv
    public GameObject profileSortTabsParent;

    public UIButtonSelectable buttonProfileSettings;
    public GameObject profileButtonRoot;
    public Renderer heroPictureRenderer;
    public UISprite buttonProfileStarSprite;
    public UILabel buttonProfileLevelNumLabel;
    public UILabel buttonProfileTokensLabel;
    public UISprite buttonProfileTokensSprite;
    public UISlider buttonProfilePointsSliderTop;
    /// <summary>
    /// This list holds every star and token particle object still in flight. Each trail-complete
    /// handler removes its own object, and ClearPointsInformation destroys whatever is left.
    /// </summary>
    private List<GameObject> _starParticles = new List<GameObject>();
    public Transform starPathEndTransform;
    public Transform tokenPathEndTransform;
    /// <summary>
    /// Each of these tweens pulses the bar while a deferred level-up waits. Element 0 stands in for
    /// all of them when Update checks whether the pulse has started.
    /// </summary>
    public TweenColor[] profileBarTweenColours;
    /// <summary>
    /// LevelUp restores element 0's colour to the from colour of tween 0, so both arrays need at
    /// least one element.
    /// </summary>
    public UISprite[] profileBarColourSprites;
    /// <summary>
    /// This is the flight time in seconds for a normal star and for every token. A challenge star
    /// always flies for 1 second instead.
    /// </summary>
    public float starPrefabDuration = 2f;
    /// <summary>
    /// The value must be above zero. At zero, _progress never grows, so the lerp stays at its start
    /// and the fill never reaches its target.
    /// </summary>
    public float pointsBarFillSpeed = 0.25f;
    private float _initialSliderLerpValue = -1f;

    /// <summary>
    /// This bar and buttonProfilePointsSliderTop are the two displayed bars. Both are written with
    /// the same lerped value each frame.
    /// </summary>
    public UISlider profileSettingsPointsSliderTop;
    /// <summary>
    /// This is the target the two top bars chase. UpdateProfilePoints sets it, Update forces it to
    /// 1 during a level-up, and LevelUp zeroes it.
    /// </summary>
    public UISlider profileSettingsPointsIncomingPointsSlider;
    public UILabel profileSettingsPointsLabel;
    public UILabel profileSettingsLevelNameLabel;
    public UILabel profileSettingsLevelNumLabel;
    public UILabel profileSettingsMedalCount;
    public UILabel profileSettingsTokenCountLabel;
    public UIButtonSelectable buttonLogout;
    public GameObject colliderBehindWebView;

    public UILabel connectionIndicatorLabel;

    public GameObject profileMasterPanel;
    public GameObject profileSettings;
    public GameObject settingsMyDesigns;
    public GameObject settingsSettings;
    public GameObject questionSettings;
    public SpeechBubble speechBubbleMyDesigns;

    public UIButtonSelectable buttonProfile;
    public UIButtonSelectable buttonHero;
    public UIButtonSelectable buttonMyDesigns;
    public UIButtonSelectable buttonSettings;
    public UIButtonSelectable buttonQuestion;
    

    public UILabel commentLabel;
    public UILabel likesLabel;
    public UILabel viewsLabel;
    public UILabel downloadsLabel;
    public UILabel followsLabel;

    public UIToggle qualityToggle;
    public UILabel qualityToggleLabel;
    public UIPopupListEx qualityPopupList;

    public UIToggle blockerGridToggle;
    public UILabel blockerGridToggleLabel;
    public UIToggle blockerEditingAreaToggle;
    public UILabel blockerEditingAreaLabel;

    public UILabel multiBoolTitleLabel;
    public UILabel multiBoolDescriptionLabel;
    public UIToggle subtractIntersectProcessingToggle;

    public string[] internalCategories;
    public string[] internalCategoriesVoxel;
    public string[] internalCategoriesHero;

    public GameObject pointsStarPrefab;
    public GameObject tokenParticlePrefab;
    public GameObject expandedPointsStarPrefab;
    public iTweenPath[] starPaths;
    /// <summary>
    /// These are untouched copies of each path's nodes, keyed by path. AwardPoints and RewardTokens
    /// look a path up here, so every path they use must have been registered first, or the lookup
    /// throws KeyNotFoundException.
    /// </summary>
    private Dictionary<iTweenPath, List<Vector3>> _initialPathPoints = new Dictionary<iTweenPath, List<Vector3>>();
    public Transform bottomLeftAnchorTransform;

    public AnimationCurve starPrefabCurve;
    public AnimationCurve behindSliderCurve;
    public UILabel pointsGainLabel;
    /// <summary>
    /// Start fetches this from pointsGainLabel, so that label must carry a TweenColor.
    /// </summary>
    private TweenColor _pointsGainLabelTweenColour;

    /// <summary>
    /// StarTrailComplete sets this on a level-up, and UpdateProfilePoints sets it when not instant.
    /// Update clears it once the fill lands with no level-up pending, and ClearPointsInformation
    /// clears it too.
    /// </summary>
    private bool _profileSlidersNeedFilling;
    /// <summary>
    /// StarTrailComplete sets this when the shown level changes, and only LevelUp or
    /// ClearPointsInformation clear it. LevelUpAfterBarFilled waits on it.
    /// </summary>
    private bool _levellingUp;
    /// <summary>
    /// This is the lerp parameter for the current fill. It resets to 0 whenever a new lerp start is
    /// captured and then grows past 1.
    /// </summary>
    private float _progress;

    /// <summary>
    /// These are awards held back while the profile button is hidden or a level-up waits in the
    /// editor. Update drains the queue through ProcessIncomingPoints once the button is visible and
    /// nothing is waiting.
    /// </summary>
    public List<PointsAward> incomingPointsAwards = new List<PointsAward>();
    public ParticleSystem starPointsExplosionParticle;

    public UIToggle onlineToggle;
    public UIToggle proxyEnabledToggle;
    public UIInput proxyUsernameInput;
    public UIInput proxyPasswordInput;
    public UIInput proxyAddressInput;
    public UIInput proxyPortInput;

    /// <summary>
    /// This is non-null while a licence submission is pending. Update will not auto-submit while it
    /// exists, and HideLicenceInputLoadingIndicator deletes it and nulls it.
    /// </summary>
    public LoadingIndicator licenceInputLoadingIndicator;
    public LoadingIndicator webLoadingIndicator;

    /// <summary>
    /// Within this class only Clear touches this flag, and it resets it to false.
    /// </summary>
    [HideInInspector] public bool isWaitingForServerResponse = false;
    /// <summary>
    /// This is the raw, untrimmed input length seen on the previous frame. Comparing it with the
    /// current length lets Update act only on the frame the length crosses 8.
    /// </summary>
    int previousLicenceLength = 0;
    static UserSettings instance;

    public UIToggle showTipButtonsCheckbox;
    public GameObject[] tipButtons;
    public GameObject[] overlayShields;

    /// <summary>
    /// Clear resets this field and language. OnLanguageOptionChanged declares a local named
    /// language, so it does not write the field.
    /// </summary>
    public string country = string.Empty;
    public string language = string.Empty;
    public Color color;
    public Color disabledInputColour;
    public Color enabledInputTextColour;
    public Color disabledInputTextColour;
    public Color selectedColour;

    Color _fadingWhite = Color.white;

    public TweenScale maskerMakerHeadTweenScale;
    public GameObject speechBubbleObject;
    public UILabel speechBubbleLabel;
    public UIInput questionInput;
    public GameObject questionErrorObject;
    public TweenScale questionErrorTweenScale;
    public GameObject questionPanelPopup;
    /// <summary>
    /// In every two-label toggle handled here, the label for the side that is not chosen gets this
    /// colour and the chosen side is set to white.
    /// </summary>
    public Color toggleColor;
    GameObject avatarSelectPrefab;
    /// <summary>
    /// This is set when a level-up lands while the editor, a mesh download or the tutorial prompt
    /// is active. While it is set, queued awards are not replayed and a full bar keeps pulsing.
    /// LeftEditor, CheckLevelUp, AwardPoints outside the editor, opening the profile panel from the
    /// editor and ClearPointsInformation clear it.
    /// </summary>
    bool _waitingToLevelUp;

    /// <summary>
    /// OnShowProfileMasterPanelClicked sets this when it closes the shape explorer. Nothing in this
    /// class sets it back to false.
    /// </summary>
    public bool wasInShop = false;
    /// <summary>
    /// LoadHero holds this true from the point HeroEditor exists until it finishes, including while
    /// a hero preview download is awaited.
    /// </summary>
    public bool loadingHero;

    public static UserSettings Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// This assigns the singleton early, so other scripts' Start methods can already use Instance.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        _pointsGainLabelTweenColour = pointsGainLabel.GetComponent<TweenColor>();
        // UIEventListener.onClick passes the clicked GameObject, and that fills
        // UpdateProxyDetails' optional parameter.
        UIEventListener.Get(proxyApplyButton.gameObject).onClick += UpdateProxyDetails;
        for (int i = 0; i < starPaths.Length; i++)
        {
            // The node array is copied into a new list. Vector3 is a struct, so later in-place
            // edits of path.nodes leave the stored copy unchanged.
            List<Vector3> points = new List<Vector3>(starPaths[i].nodes);
            _initialPathPoints.Add(starPaths[i], points);
        }

        // With no stored key the default 0 leaves the grid lines off. OnBlockerLinesToggled writes
        // the key.
        blockerGridToggle.value = PlayerPrefs.GetInt("ShowBlockerLines", 0) == 1;
        // The large area is stored as 80 on each axis and the normal one as 40. Only X is read
        // back to restore the toggle.
        blockerEditingAreaToggle.value = PlayerPrefs.GetInt("BlockerEditingSizeX", 40) == 80;
        // With no stored key the subtract and intersect processing starts off, matching what
        // OnSubtractIntersectProcessingToggled writes for off.
        subtractIntersectProcessingToggle.value = PlayerPrefs.GetInt("SubtractIntersectOnDownload", 0) == 1;
    }

    // Update is called once per frame
    void Update()
    {
        // The licence box auto-submits on the frame its length first reaches 8. It is skipped
        // while a submit's loading indicator still exists, so one code is not sent twice.
        if (SocialManager.Instance.application == EnuApplication.Maker3D && licenceInputLoadingIndicator == null)
        {
            // The raw length is checked here, but SubmitLicenceCode trims it. For example, "
            // ABC1234" is 8 long raw and 7 trimmed, so nothing is sent. The tracker still records
            // 8, so no resubmit happens until the length changes.
            int currentLicenceLength = unlockCodeInput.value.Length;
            if (currentLicenceLength == 8)
            {
                if (previousLicenceLength != 8)
                {
                    // The indicator is null when the trimmed code is not 8 characters or
                    // verification failed. The frame gate on previousLicenceLength still stops a
                    // retry on the next frame.
                    licenceInputLoadingIndicator = SubmitLicenceCode(unlockCodeInput, iconLicenceTick);
                }
            }
            else
            {
                // The tick is hidden only on the frame the code stops being 8 characters long.
                if (previousLicenceLength == 8)
                {
                    iconLicenceTick.enabled = false;
                }
            }
            // The tracker is updated only in the Maker3D application and only while no submission
            // is pending, so the edge it detects is measured against the last frame on which it
            // ran.
            previousLicenceLength = currentLicenceLength;
        }
        if (_profileSlidersNeedFilling)
        {
            // The first pass and any pass during a level-up that has not yet forced the incoming
            // bar to full captures the current top value as the lerp start. -1 marks "no fill
            // running".
            if (_initialSliderLerpValue == -1f || _levellingUp && profileSettingsPointsIncomingPointsSlider.value != 1)
            {
                if (_levellingUp)
                {
                    // On a level-up the bar fills to the end of the old level before LevelUp
                    // resets it to zero.
                    profileSettingsPointsIncomingPointsSlider.value = 1;
                }
                // The start is taken from the button bar, and both top bars are always written
                // together. For example, a level-up found at 0.6 lerps from 0.6 up to the forced
                // 1.
                _initialSliderLerpValue = buttonProfilePointsSliderTop.value;
                _progress = 0;
            }
            // _progress climbs by pointsBarFillSpeed per second. At 0.25 a full fill takes 4
            // seconds, and Lerp clamps it once it passes 1.
            _progress += Time.deltaTime * pointsBarFillSpeed;
            // The start is fixed per fill but the target is read every frame. Changing the
            // incoming slider during a fill redirects it without restarting _progress.
            float lerpSliderValue = Mathf.Lerp(_initialSliderLerpValue, profileSettingsPointsIncomingPointsSlider.value, _progress);
            buttonProfilePointsSliderTop.value = lerpSliderValue;
            profileSettingsPointsSliderTop.value = lerpSliderValue;

            // Approximately is needed because the lerped float rarely equals the target exactly.
            if (Mathf.Approximately(lerpSliderValue, profileSettingsPointsIncomingPointsSlider.value))
            {
                // LevelUp zeroes all three bars. On the next frame value and target are both 0 and
                // _levellingUp is false, so the fill ends unless a wait is pending.
                if (_levellingUp && !_waitingToLevelUp)
                {
                    LevelUp();
                }
                else if (_levellingUp && _waitingToLevelUp)
                {
                    // With the wait pending, the bar sits at the full target and its colours pulse
                    // until something clears _waitingToLevelUp. After that the next matching frame
                    // calls LevelUp.
                    if (!profileBarTweenColours[0].enabled)
                    {
                        foreach (TweenColor tweenCol in profileBarTweenColours)
                        {
                            tweenCol.enabled = true;
                        }
                    }
                }
                else
                {
                    // The fill only ends when no deferred level-up is pending. Otherwise the check
                    // runs again next frame.
                    if (!_waitingToLevelUp)
                    {
                        _profileSlidersNeedFilling = false;
                        _initialSliderLerpValue = -1;
                    }
                }
            }
        }
        // Queued awards are only replayed once the profile button is visible, because the star
        // animation flies to it.
        if (incomingPointsAwards.Count > 0 && !_waitingToLevelUp && profileButtonRoot.gameObject.activeInHierarchy)
        {
            ProcessIncomingPoints();
        }
    }

    /// <summary>
    /// The path's nodes are registered for remapping. A path that is already present makes
    /// Dictionary.Add throw ArgumentException.
    /// </summary>
    public void AddTweenPathInitialPositions(iTweenPath path, List<Vector3> points)
    {
        _initialPathPoints.Add(path, points);
    }

    /// <summary>
    /// Once the wait is cleared, a bar that is already full calls LevelUp on its next matching
    /// frame, and Update may replay queued awards again.
    /// </summary>
    public void LeftEditor()
    {
        _waitingToLevelUp = false;
    }

    /// <summary>
    /// This is called only from Update, once a level-up fill has reached its target with no wait
    /// pending. It also releases LevelUpAfterBarFilled, which is waiting for _levellingUp to drop.
    /// </summary>
    void LevelUp()
    {
        // All three bars restart at zero for the new level, and the pulsing colour is stopped and
        // reset to its start colour.
        buttonProfilePointsSliderTop.value = 0f;
        profileSettingsPointsSliderTop.value = 0f;
        profileSettingsPointsIncomingPointsSlider.value = 0f;

        _levellingUp = false;

        foreach (TweenColor tweenCol in profileBarTweenColours)
        {
            tweenCol.enabled = false;
        }

        profileBarColourSprites[0].color = profileBarTweenColours[0].from;
    }

    void OnApplicationQuit()
    {
        return;
    }
    /// <summary>
    /// Before quitting, this saves an unsaved open design and polls every 0.25 s until no meshes
    /// remain off the server. After 5 polls, about 1.25 s, it offers an "EXIT NOW" popup once,
    /// which calls ExitNow.
    /// </summary>
    IEnumerator QuitWhenUploadsComplete()
    {           
        // When offline or logged out, nothing is saved or awaited and the application quits after
        // the end of the frame.
        if (SocialManager.IsConnectedToInternet && SocialManager.IsLoggedIn)
        {
            // The design is saved only when its last change is newer than the last save time.
            if (ShapeManager.Instance != null && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().lastChange != ShapeManager.Instance.lastChangeSaveTime)
            {
                ShapeManager.Instance.PrepareCanvasToSave();
                // The save coroutine is awaited, so the upload polling below only starts after the
                // save has finished.
                yield return StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false, false, false,false));
            }

            int meshesUploading = 0;
            int checkCount = 0;
            bool popupShown = false;
            while (true)
            {
                meshesUploading = MeshManager.Instance.GetNumMeshesNotOnServer();
                if (meshesUploading > 0)
                {
                    Debug.Log("Waiting for " + meshesUploading + " meshes to upload");
                    checkCount++;
                    // popupShown limits the popup to one showing. Polling continues behind it, so
                    // the application still quits by itself once no meshes remain off the server.
                    if(checkCount > 4 && !popupShown)
                    {                        
                        //stop loading indicators for desktop

                        LoginRegistationManagerNew.Instance.HideLoadingIndicator();
                        // The loading indicators are hidden before the popup is shown. The design
                        // and shape managers are touched only when both exist.
                        if (DesignManager.Instance != null && ShapeManager.Instance != null)
                        {
                            DesignManager.Instance.HideLoadingIndicator();
                            ShapeManager.Instance.HideLoadingIndicator();
                        }


                        PopupManager.Instance.ShowInfoPopup("Waiting For Upload", "We haven't finished uploading your shapes to our servers. Please wait. If you exit now some data may be lost.", "EXIT NOW", gameObject, "ExitNow", false);
                        popupShown = true;
                    }
                }
                else
                {
                    break;
                }                
                yield return new WaitForSeconds(0.25f);
            }
            
        }        
        yield return new WaitForEndOfFrame ();        
        Application.Quit();        
    }

    /// <summary>
    /// This quits at once, without the remaining upload checks the polling loop performs.
    /// </summary>
    void ExitNow()
    {
        Application.Quit();
    }

    /// <summary>
    /// This resets the profile and licence fields to a blank state. descriptionInput,
    /// sectionUnlocked and unlockCodeInput are used without null checks, so they must be assigned.
    /// </summary>
    public void Clear()
    {
        if (nameInput)
        {
            nameInput.value = string.Empty;
        }

        descriptionInput.value = string.Empty;

        if (joinDateLabel)
        {
            // This text is a fixed English string, unlike SetInfo, which prefixes the date with
            // SocialManager's localised text.
            joinDateLabel.text = "Creator since";
        }

        if (currentPasswordInput != null)
        {
            currentPasswordInput.value = string.Empty;
        }

        if (newPasswordInput != null)
        {
            newPasswordInput.value = string.Empty;
        }
        
        if (newPasswordConfirmationInput)
        {
            newPasswordConfirmationInput.value = string.Empty;
        }

        isWaitingForServerResponse = false;
        country = string.Empty;
        language = string.Empty;

        sectionUnlocked.SetActive(false);
        unlockCodeInput.value = string.Empty;
        // Passing codeCategories itself empties it. UpdateCategoryList clears that same instance
        // and reassigns it, so the dropdown ends up with no items and its colours disabled.
        UpdateCategoryList(ref codeCategories);
        codeID = 0;
        categoryID = 0;
    }
    /// <summary>
    /// Both label parameters may be null. They are recoloured only when both are given, and the
    /// label for the selected system turns white.
    /// </summary>
    public void OnMeasurementsToggled(UILabel label_inch,UILabel label_mm)
    {
        // The toggle being on means metric, stored as 0. Off means imperial, stored as 1.
        PlayerPrefs.SetInt("imperialMeasurements", (measurementSystemToggle.value == true) ? 0 : 1);
        LanguageManager languageManager = LanguageManager.Instance;
        setMeasurementLabel.text = languageManager.GetTextValue((measurementSystemToggle.value) ? "MetricLabel" : "ImperialLabel");
        if (label_inch != null && label_mm != null)
        {            
            if (measurementSystemToggle.value)
            {
                label_inch.color = toggleColor;
                label_mm.color = Color.white;
            }
            else
            {
                label_inch.color = Color.white;
                label_mm.color = toggleColor;
            }
        }
        // This is used for fa-IR here and elsewhere. ArabicFixer reshapes the localised text so
        // NGUI displays the joined right-to-left glyphs.
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            setMeasurementLabel.text = ArabicFixer.Fix(setMeasurementLabel.text, false, false);
        }
        // The dimensions flag is the inverse of the toggle: on means metric, so
        // usingImperialSystem is false.
        DimensionsManager.Instance.usingImperialSystem = !measurementSystemToggle.value;
		SocialManager.Instance.LogAnalyticsEvent("Account", "Switch measurement system", setMeasurementLabel.text);
    }

    /// <summary>
    /// This puts back the last known name and description and empties the password and licence
    /// boxes, discarding unsaved edits.
    /// </summary>
    public void RefreshInputFields()
    {
        if (nameInput)
        {
            nameInput.value = sPreviousUserName;
        }
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            descriptionInput.value = ArabicFixer.Fix(sPreviousDescription, false, false);            
        }
        else
            descriptionInput.value = sPreviousDescription;
        // The two password boxes are used without null checks here, while Clear checks them, so
        // callers of this method need both assigned.
        currentPasswordInput.value = string.Empty;
        newPasswordInput.value = string.Empty;
        if(newPasswordConfirmationInput)
        {
            newPasswordConfirmationInput.value = string.Empty;
        }

        if (unlockCodeInput)
        {
            unlockCodeInput.value = string.Empty;
        }
    }


    /// <summary>
    /// The indicator is activated and its TweenScale played forward. It needs that component.
    /// </summary>
    public void CompetitionIndicatorFadeIn()
    {
        validCompetitionIndicator.gameObject.SetActive(true);
        validCompetitionIndicator.GetComponent<TweenScale>().PlayForward();
    }

    /// <summary>
    /// This only deactivates the indicator, and a missing reference is allowed.
    /// </summary>
    public void HideCompetitionIndicator()
    {
        if (validCompetitionIndicator == null)
            return;
        validCompetitionIndicator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each award becomes its own star, so several queued awards fly at the same time. Every replay
    /// is a normal award, never a challenge reward.
    /// </summary>
    public void ProcessIncomingPoints()
    {
        // This iterates backwards so RemoveAt(i) does not shift entries not yet visited. Awards
        // for another user ID are dropped without being shown.
        for (int i = incomingPointsAwards.Count - 1; i >= 0; i--)
        {
            // Update calls this only when the button is active in the hierarchy and no level-up
            // waits. Under those conditions AwardPoints animates at once instead of queueing the
            // award again.
            if (SocialManager.Instance.m_nUserID == incomingPointsAwards[i].userId)
                AwardPoints(incomingPointsAwards[i].pointsValue, incomingPointsAwards[i].currentPoints, incomingPointsAwards[i].levelPointsStart, incomingPointsAwards[i].levelPointsEnd, incomingPointsAwards[i].userLevel, incomingPointsAwards[i].levelName, incomingPointsAwards[i].tokens, false);
            incomingPointsAwards.RemoveAt(i);
        }

    }

    /// <summary>
    /// Star and token objects are destroyed along with their iTween components, so their
    /// trail-complete handlers never run. The sliders and the gain label keep their current values.
    /// </summary>
    public void ClearPointsInformation()
    {
        if(_starParticles.Count > 0)
        {
            for (int i = _starParticles.Count - 1; i >= 0; i--)
            {
                // Every tracked particle object is destroyed and the list is cleared. Queued
                // awards and the three level-up flags are reset as well.
                Destroy(_starParticles[i]);
            }
            _starParticles.Clear();
        }
        incomingPointsAwards.Clear();
        _profileSlidersNeedFilling = false;
        _levellingUp = false;
        _waitingToLevelUp = false;       
    }

    /// <summary>
    /// currentPoints is the user's total, and levelPointsStart and levelPointsEnd bound the current
    /// level. userLevel is the level after this award, and StarTrailComplete compares it with the
    /// shown level.
    /// </summary>
    public void AwardPoints(int pointsValue, int currentPoints, int levelPointsStart, int levelPointsEnd, int userLevel, string levelName, int tokens, bool challengeReward = false)
    {
        if (SocialManager.Instance.isImageMaker)
            return;
        // When the profile button is hidden, or a level-up is waiting inside the editor, a normal
        // award is queued for Update to replay. A challenge reward instead forces the button
        // visible and animates now.
        if (!profileButtonRoot.activeSelf || (_waitingToLevelUp && ShapeManager.Instance.isEditorEnabled))
        {
            if (challengeReward)
            {
                // A challenge reward makes the button visible and falls through to animate. It
                // does not clear a pending wait.
                profileButtonRoot.SetActive(true);
            }
            else
            {
                incomingPointsAwards.Add(new PointsAward(SocialManager.Instance.m_nUserID, pointsValue, currentPoints, levelPointsStart, levelPointsEnd, userLevel, levelName, tokens));
                return;
            }
        }
        else if (_waitingToLevelUp && !ShapeManager.Instance.isEditorEnabled)
        {
            // Outside the editor a pending wait is dropped before this award animates.
            _waitingToLevelUp = false;
        }

        GameObject star = Instantiate(pointsStarPrefab);

        _starParticles.Add(star);

        // Emission is half the points value, clamped to 10..50. For example, 30 points gives 15
        // and 400 points gives 50. The child system runs 5 lower.
        int emission = Mathf.RoundToInt(pointsValue * 0.5f);
        emission = Mathf.Clamp(emission, 10, 50);
        star.GetComponent<ParticleSystem>().emissionRate = emission;
        // The child system always runs 5 below the clamped value. For example, at the minimum of
        // 10 the child emits 5.
        star.transform.GetChild(0).GetComponent<ParticleSystem>().emissionRate = emission - 5;

        // Awards over 100 points add the expanded star and halve the main emission, for example 50
        // to 25.
        if (pointsValue > 100)
        {
            GameObject expandedStar = Instantiate(expandedPointsStarPrefab);
            expandedStar.transform.parent = star.transform;
            expandedStar.transform.localPosition = Vector3.zero;

            // Any award over 100 already clamps to 50, so this always sets 25, while the child
            // keeps 45. For example, 150 points gives 75, clamped to 50, then halved to 25.
            star.GetComponent<ParticleSystem>().emissionRate = (int)(emission / 2f);
        }
        
        // The order of these values must match the indices StarTrailComplete casts them back from.
        List<object> args = new List<object>();
        args.Add(star);
        args.Add(pointsValue);
        args.Add(currentPoints);
        args.Add(levelPointsStart);
        args.Add(levelPointsEnd);
        args.Add(userLevel);
        args.Add(levelName);
        args.Add(tokens);
        args.Add(challengeReward);
        iTweenPath path;

        if (challengeReward)
        {
            path = ChallengeManager.Instance.challengeStarPath;
        }
        else
        {
            // Random.Range with int arguments excludes its upper bound, so any path can be chosen.
            // starPaths must not be empty.
            path = starPaths[UnityEngine.Random.Range(0, starPaths.Length)];
        }

        // This is the bar target relative to the bottom-left anchor, scaled from a 768-pixel-high
        // layout to the current screen height. For example, at 1080 the multiplier is 1.40625.
        Vector3 tempVec = (starPathEndTransform.localPosition - bottomLeftAnchorTransform.transform.localPosition);
        float scaleMultiplier = Screen.height / 768f;

        tempVec.x *= scaleMultiplier;
        tempVec.y *= scaleMultiplier;

        // ScreenToWorldPoint takes tempVec's z, the difference of the two local z values, as the
        // distance from the camera.
        Vector3 positionInWorldSpace = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(tempVec);
        Vector3 uiScaleRatio = new Vector3(-1.3333f, -1f, 0f);
        // For example, if screen origin maps to x -2.6666 and y -2, the ratio built below is (2,
        // 2, 1), doubling every path offset.
        Vector3 pointNodePosition = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(Vector3.zero);
        // This is the ratio between the camera's world position of screen origin and the fixed
        // -1.3333/-1 reference, used to stretch the stored path to the current viewport.
        Vector3 scaleRatio = new Vector3((pointNodePosition.x / uiScaleRatio.x), (pointNodePosition.y / uiScaleRatio.y), 1);

        // Every node is rebuilt from the untouched copy taken in Start, so repeated awards don't
        // compound the offset. The path is shifted so its last node sits on the target.
        Vector3 distance = _initialPathPoints[path][path.nodeCount - 1];
        for (int i = 0; i < path.nodeCount; i++)
        {
            path.nodes[i] = _initialPathPoints[path][i];
            path.nodes[i] -= distance;
            path.nodes[i].Scale(scaleRatio);
            path.nodes[i] += positionInWorldSpace;
        }
        // GetPath reads the nodes just rewritten. With movetopath false the star starts on the
        // path itself, and args reach StarTrailComplete on this object when the move ends.
        iTween.MoveTo(star, iTween.Hash("path", iTweenPath.GetPath(path.pathName), "movetopath", false, "time", (challengeReward ? 1f: starPrefabDuration), "easetype", "linear", "oncomplete", "StarTrailComplete", "oncompletetarget", this.gameObject, "oncompleteparams", args));
    }

    /// <summary>
    /// The token flies along the challenge path for starPrefabDuration seconds. The tokens value
    /// only rides along in args.
    /// </summary>
    public void RewardTokens(int tokens)
    {
        GameObject token = Instantiate(tokenParticlePrefab);

        _starParticles.Add(token);

        List<object> args = new List<object>();
        args.Add(token);
        args.Add(tokens);

        iTweenPath path;

        path = ChallengeManager.Instance.challengeStarPath;

        // This uses the same path remapping as AwardPoints, but it ends at the token counter and
        // always uses the challenge path.
        Vector3 tempVec = (tokenPathEndTransform.localPosition - bottomLeftAnchorTransform.transform.localPosition);
        float scaleMultiplier = Screen.height / 768f;

        tempVec.x *= scaleMultiplier;
        tempVec.y *= scaleMultiplier;

        Vector3 positionInWorldSpace = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(tempVec);
        Vector3 uiScaleRatio = new Vector3(-1.3333f, -1f, 0f);
        Vector3 pointNodePosition = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(Vector3.zero);
        Vector3 scaleRatio = new Vector3((pointNodePosition.x / uiScaleRatio.x), (pointNodePosition.y / uiScaleRatio.y), 1);

        Vector3 distance = _initialPathPoints[path][path.nodeCount - 1];
        for (int i = 0; i < path.nodeCount; i++)
        {
            path.nodes[i] = _initialPathPoints[path][i];
            path.nodes[i] -= distance;
            path.nodes[i].Scale(scaleRatio);
            path.nodes[i] += positionInWorldSpace;
        }
        // On arrival TokenTrailComplete runs on this object with the token and the amount in args.
        iTween.MoveTo(token, iTween.Hash("path", iTweenPath.GetPath(path.pathName), "movetopath", false, "time", starPrefabDuration, "easetype", "linear", "oncomplete", "TokenTrailComplete", "oncompletetarget", this.gameObject, "oncompleteparams", args));
    }
    
    /// <summary>
    /// The token is removed from tracking before emission stops, so a later ClearPointsInformation
    /// will not destroy it twice.
    /// </summary>
    void TokenTrailComplete(List<object> arguments)
    {
        GameObject token = (GameObject)arguments[0];
        _starParticles.Remove(token);
        int tokensReward = (int)arguments[1];
        // Emission stops so the trail fades out. The object is destroyed 3 seconds later so live
        // particles are not cut off.
        token.GetComponent<ParticleSystem>().enableEmission = false;

        // The label is read from SocialManager's current total, not from the tokens argument.
        buttonProfileTokensLabel.text = SocialManager.Instance.tokens.ToString();
        // When the standard reward panel is open, it is told the reward has arrived.
        if (CompleteStepsHandler.Instance.standardRewardPanel.activeSelf)
        {
            CompleteStepsHandler.Instance.RewardReceived();
        }
        Destroy(token, 3);
    }

    /// <summary>
    /// The arguments are unpacked by index in the exact order AwardPoints added them, so both lists
    /// must change together.
    /// </summary>
    void StarTrailComplete(List<object> arguments)
    {
        GameObject star = (GameObject)arguments[0];
        _starParticles.Remove(star);
        int pointsValue = (int)arguments[1];
        int currentPoints = (int)arguments[2];
        int levelPointsStart = (int)arguments[3];
        int levelPointsEnd = (int)arguments[4];
        int userLevel = (int)arguments[5];
        string levelName = (string)arguments[6];
        int tokens = (int)arguments[7];
        bool challengeReward = (bool)arguments[8];

        // The challenge manager is notified before any label or level work, and this happens only
        // for challenge rewards.
        if (challengeReward)
        {
            ChallengeManager.Instance.RewardResponseReceived();
        }
        
        starPointsExplosionParticle.Play();
        starPointsExplosionParticle.GetComponentInChildren<ParticleSystem>().Play();    //hack to deal with shuriken particle issues        
        star.GetComponent<ParticleSystem>().enableEmission = false;
        // GetComponentsInChildren includes the root itself. This also stops the expanded star
        // child that large awards attach.
        ParticleSystem[] systems = star.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem system in systems)
        {
            system.enableEmission = false;
        }
        Destroy(star, 3);

        // Points from stars that land while the gain label is still showing add to its total. The
        // label holds a bare number only while it reads "0", and otherwise carries a leading "+",
        // which int.Parse accepts.
        if (pointsGainLabel.text != "0")
        {
            // For example, with the label at "+30" and a 20-point star landing, int.Parse reads 30
            // and the label becomes "+50".
            int number = int.Parse(pointsGainLabel.text);
            pointsValue += number;
        }
        pointsGainLabel.text = "+" + pointsValue.ToString();
        // Restarting the colour tween keeps the label showing while stars land.
        // PointsGainTextFadeComplete sets it back to "0".
        _pointsGainLabelTweenColour.ResetToBeginning();
        _pointsGainLabelTweenColour.PlayForward();

        // A level-up is detected only by comparing against the level number currently shown on the
        // button.
        int currentLevel = int.Parse(buttonProfileLevelNumLabel.text);
        // Any difference, not only a higher level, takes the level-up path.
        if (currentLevel != userLevel)
        {
            _levellingUp = true;
            // The stinger waits while the editor, mesh downloads or the tutorial prompt are
            // active.
            _waitingToLevelUp = ShapeManager.Instance.isEditorEnabled || SocialManager.Instance.HasActiveMeshDownloads || ReferenceManagerStart.Instance.tutorialPromptObject.activeInHierarchy;
            // The coroutine waits until LevelUp clears _levellingUp after the bar has filled to
            // the end of the old level.
            StartCoroutine(LevelUpAfterBarFilled(currentPoints, levelPointsStart, levelPointsEnd, userLevel, levelName, tokens));
            // This starts the fill that Update forces to 1. The new points and level are applied
            // later by LevelUpAfterBarFilled.
            _profileSlidersNeedFilling = true;
        }
        else
        {
            // With the level unchanged, the incoming slider moves and Update animates the top bars
            // to it.
            UpdateProfilePoints(currentPoints, levelPointsStart, levelPointsEnd, false);
        }
    }

    /// <summary>
    /// With the label back at "0", the next star starts a fresh total instead of adding to the old
    /// one.
    /// </summary>
    public void PointsGainTextFadeComplete()
    {
        pointsGainLabel.text = "0";
    }

    /// <summary>
    /// This checks once per frame until the profile button is active in the hierarchy, then shows
    /// the stinger with the last argument true. LevelUpAfterBarFilled passes false.
    /// </summary>
    public IEnumerator LevelUpWhenLoginComplete(int userLevel, string levelName, int tokensForPreviousUse)
    {
        while (!profileButtonRoot.activeInHierarchy)
        {
            yield return null;
        }
        LevelUpStinger.Instance.ShowLevelUpStinger(userLevel, levelName, tokensForPreviousUse, true);
    }

    /// <summary>
    /// One coroutine runs per detected level change. It finishes when the bar has been reset, no
    /// mouse button is held, and the user is still logged in.
    /// </summary>
    private IEnumerator LevelUpAfterBarFilled(int currentPoints, int levelPointsStart, int levelPointsEnd, int userLevel, string levelName, int tokens)
    {
        // This also waits out a held mouse button, so the stinger does not interrupt a drag.
        while (_levellingUp || DesktopInputManager.Instance.isMouse1Down)
        {
            yield return null;
        }

        // If the user logged out during the wait, the level-up display is abandoned.
        if (!HandleSocialEvents.Instance.isLoggedIn)
        {
            yield break;
        }

        // The labels are written first, so the next StarTrailComplete compares against the new
        // level. The bar then refills from zero toward the new progress.
        UpdateLevel(userLevel, levelName, tokens);
        UpdateProfilePoints(currentPoints, levelPointsStart, levelPointsEnd, false);

        LevelUpStinger.Instance.ShowLevelUpStinger(userLevel, levelName, tokens, false);
    }

    /// <summary>
    /// When instant is false, only the incoming slider jumps and Update animates the top bars
    /// towards it.
    /// </summary>
    public void UpdateProfilePoints(int points, int levelPointsStart, int levelPointsEnd, bool instant)
    {
        // The progress is a fraction of the current level band. For example, points 150 in band
        // 100..300 gives (150-100)/200 = 0.25 and the label reads "50/200". A zero-width band
        // divides by zero.
        int pointsBetweenLevels = levelPointsEnd - levelPointsStart;
        float progress = (float)(points - levelPointsStart) / (float)pointsBetweenLevels;
        // Only the target moves here. When not instant, Update carries both top bars over to it.
        profileSettingsPointsIncomingPointsSlider.value = progress;
        if(instant)
        {
            buttonProfilePointsSliderTop.value = progress;
            profileSettingsPointsSliderTop.value = progress;
        }

        else
        {
            // The lerp start is captured from the current bar value on the next Update, because a
            // finished fill leaves _initialSliderLerpValue at -1.
            _profileSlidersNeedFilling = true;
        }
        
        // The label shows points gained within the band over the band's width, rebuilt from
        // progress rather than from points directly.
        profileSettingsPointsLabel.text = ((int)(progress * pointsBetweenLevels)).ToString() + "/" + pointsBetweenLevels.ToString();        
    }

    /// <summary>
    /// StarTrailComplete later parses buttonProfileLevelNumLabel to detect level-ups, so this must
    /// run with the user's level before awards arrive.
    /// </summary>
    public void UpdateLevel(int levelNum, string levelName, int tokens)
    {
        buttonProfileLevelNumLabel.text = levelNum.ToString();
        buttonProfileTokensLabel.text = tokens.ToString();

        profileSettingsLevelNumLabel.text = levelNum.ToString();
        profileSettingsLevelNameLabel.text = levelName;
        
    }
    //1.2.50
    public void SpinAnimationToProfileBar(Vector2 startPosition, GameObject objectToSpin)
    {
        // The new root sits under the popups camera at startPosition in local space, with z set to
        // 0, and gets a UIPanel at depth 10 to draw above other panels.
        GameObject spinObject = new GameObject();
        spinObject.transform.parent = ReferenceManagerSplash.Instance.popupsCamera.transform;
        spinObject.transform.localPosition = startPosition;
        UIPanel panel = spinObject.AddComponent<UIPanel>();
        panel.depth = 10;

        GameObject spinning = new GameObject();
        spinning.transform.parent = spinObject.transform;
        // The caller's object is reparented here, so it is destroyed along with the spin root in
        // SpinAnimationComplete.
        objectToSpin.transform.parent = spinning.transform;
        objectToSpin.transform.localPosition = Vector3.zero;
        spinObject.transform.localScale = Vector3.one;
        spinning.transform.localScale = Vector3.one;
          
        // The whole new subtree is moved to the Popups layer, including the caller's object and
        // its children.
        ChangeLayersRecursively(spinObject.transform, "Popups");
        _spinObject = spinObject;

        Vector2 targetPosition = ReferenceManagerSplash.Instance.popupsCamera.WorldToScreenPoint(buttonProfileSettings.transform.position);
                                                                                                                                             
        // The durations are spin 2 s, shrink 1.75 s and move 1 s. The move and spin start after a
        // 0.5 s delay.
        iTween.RotateBy(spinning, iTween.Hash("delay", 0.5f, "z", -1, "time", 7f - 5f, "easetype", "easeOutCubic"));
        iTween.ScaleTo(_spinObject, iTween.Hash("scale", Vector3.one * 0.1f, "time", 7f - 5.25f, "easetype", "easeInCubic"));
        // The move targets the profile button's transform, so the object ends on the button.
        // SpinAnimationComplete runs on this object when the move ends.
        iTween.MoveTo(_spinObject, iTween.Hash("delay", 0.5f, "position", buttonProfileSettings.transform, "time", 7f - 6f, "easetype", "easeInCubic", "oncomplete", "SpinAnimationComplete", "oncompletetarget", this.gameObject));

    }

    /// <summary>
    /// This sets the layer on the whole subtree so the Popups camera renders every child.
    /// </summary>
    void ChangeLayersRecursively(Transform trans, string name)
    {
        trans.gameObject.layer = LayerMask.NameToLayer(name);
        foreach (Transform child in trans)
        {
            ChangeLayersRecursively(child, name);
        }
    }

    /// <summary>
    /// The profile button shakes on its y axis for one second, and the spin root is destroyed half
    /// a second after the shake begins.
    /// </summary>
    IEnumerator SpinAnimationComplete()
    {                    
        iTween.ShakeRotation(buttonProfileSettings.gameObject, iTween.Hash("y", 20f, "time", 1f));
        yield return new WaitForSeconds(0.5f);

        // _spinObject holds only the latest spin, so it is the one destroyed here.
        Destroy(_spinObject);
    }

    /// <summary>
    /// Any running tween is stopped first, so a repeated press restarts the pop-in from scale zero.
    /// easeOutBack briefly overshoots full size.
    /// </summary>
    public void OnDashboardButtonPresssed()
    {
        iTween.Stop(dashboardLeaveQuestion);
        dashboardLeaveQuestion.transform.localScale = Vector3.zero;
        dashboardLeaveQuestion.SetActive(true);        
        iTween.ScaleTo(dashboardLeaveQuestion, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));        
    }

    /// <summary>
    /// The prompt is hidden, then the dashboard opens through Application.OpenURL with the current
    /// session token appended as a query value.
    /// </summary>
    public void GoToTeachersDashboard()
    {
        HideDashboardLeaveObject();
        Application.OpenURL("https://www.portal.example/dashboard?token=" + SocialManager.Instance.m_sClientSessionToken);
    }

    /// <summary>
    /// Stopping the tween first keeps an unfinished pop-in from running on the hidden object.
    /// </summary>
    public void HideDashboardLeaveObject()
    {
        iTween.Stop(dashboardLeaveQuestion);
        dashboardLeaveQuestion.SetActive(false);
    }

    public void OnCloseNewToHeroesPopupPressed()
    {
        newToHeroesObject.SetActive(false);
    }

    /// <summary>
    /// On means automatic quality, stored as ManualQuality 0, and hides the exclamation mark. Off
    /// means manual, stored as 1, and shows it. The two optional labels are recoloured only when
    /// both are given.
    /// </summary>
    public void OnQualityToggleToggled(UILabel message, UILabel exlamationMark, UILabel labelManual = null, UILabel labelAutomatic = null)
    {
        LanguageManager languageManager = LanguageManager.Instance;
        if (qualityToggle.value)
        {
            PlayerPrefs.SetInt("ManualQuality", 0);
            qualityPopupList.enabled = false;
            if (labelManual != null && labelAutomatic != null)
            {
                labelManual.color = toggleColor;
                labelAutomatic.color = Color.white;
            }
            // The explanation label's localisation key is swapped and refreshed through its
            // coroutine, so the text follows the current language.
            message.gameObject.GetComponent<SL_NGUILabel>().localizedKey = "UserSettingsQualityExplanationAutomatic";
            StartCoroutine(message.gameObject.GetComponent<SL_NGUILabel>().RefreshLabel());
            exlamationMark.enabled = false;
            qualityToggleLabel.text = languageManager.GetTextValue("QualityToggleAutomatic");
            // PerfManager is told whether quality is automatic, true for on and false for off.
            PerfManager.Instance.SetQualityStatus(true);
        }
        else
        {
            PlayerPrefs.SetInt("ManualQuality", 1);
            qualityPopupList.enabled = true;
            if (labelManual != null && labelAutomatic != null)
            {
                labelManual.color = Color.white;
                labelAutomatic.color = toggleColor;
            }
            message.gameObject.GetComponent<SL_NGUILabel>().localizedKey = "UserSettingsQualityExplanationManual";
            StartCoroutine(message.gameObject.GetComponent<SL_NGUILabel>().RefreshLabel());
            exlamationMark.enabled = true;
            qualityToggleLabel.text = languageManager.GetTextValue("QualityToggleManual");
            PerfManager.Instance.SetQualityStatus(false);
        }

        // The popup's button colours follow its enabled state. They are forced to Disabled when
        // quality is automatic, so the list looks inert.
        UIButtonColor[] colours = qualityPopupList.gameObject.GetComponents<UIButtonColor>();

        for (int i = 0; i < colours.Length; i++)
        {
            colours[i].enabled = qualityPopupList.enabled;
            if (!qualityPopupList.enabled)
            {
                colours[i].SetState(UIButtonColor.State.Disabled, true);                
            }
        }        

        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            qualityToggleLabel.text = ArabicSupport.ArabicFixer.Fix(qualityToggleLabel.text, false, false);
        }
    }

    /// <summary>
    /// The preference is stored as 1 or 0, and Start reads it back into the toggle. The two
    /// optional labels are recoloured only when both are given.
    /// </summary>
    public void OnBlockerLinesToggled(UILabel labelOff = null, UILabel labelOn = null)
    {
        LanguageManager languageManager = LanguageManager.Instance;
        if (blockerGridToggle.value)
        {
            PlayerPrefs.SetInt("ShowBlockerLines", 1);
            blockerGridToggleLabel.text = languageManager.GetTextValue("ButtonOn");
            if (labelOff != null && labelOn != null)
            {
                labelOff.color = toggleColor;
                labelOn.color = Color.white;
            }            
        }
        else
        {
            PlayerPrefs.SetInt("ShowBlockerLines", 0);
            blockerGridToggleLabel.text = languageManager.GetTextValue("ButtonOff");
            if (labelOff != null && labelOn != null)
            {
                labelOff.color = Color.white;
                labelOn.color = toggleColor;
            }            
        }
        // The editor textures are reapplied so the grid change shows at once when a World exists.
        if (World.Instance != null)
        {
            World.Instance.ApplyTexturesFromData();
        }

        
    }

    /// <summary>
    /// All three axes are written with the same size, 80 or 40. The sprite given the White name
    /// variant marks the chosen size. Both sprite parameters are used without null checks.
    /// </summary>
    public void OnBlockerEditAreaToggled(UISprite spriteNormal,UISprite spriteLarge)
    {
        LanguageManager languageManager = LanguageManager.Instance;
        if (blockerEditingAreaToggle.value)
        {
            PlayerPrefs.SetInt("BlockerEditingSizeX", 80);
            PlayerPrefs.SetInt("BlockerEditingSizeY", 80);
            PlayerPrefs.SetInt("BlockerEditingSizeZ", 80);
            blockerEditingAreaLabel.text = languageManager.GetTextValue("ButtonLarge");
            spriteNormal.spriteName = "MAK_BlockerSmall";
            spriteLarge.spriteName = "MAK_BlockerLargeWhite";
        }
        else
        {
            PlayerPrefs.SetInt("BlockerEditingSizeX", 40);
            PlayerPrefs.SetInt("BlockerEditingSizeY", 40);
            PlayerPrefs.SetInt("BlockerEditingSizeZ", 40);
            blockerEditingAreaLabel.text = languageManager.GetTextValue("ButtonNormal");
            spriteNormal.spriteName = "MAK_BlockerSmallWhite";
            spriteLarge.spriteName = "MAK_BlockerLarge";
        }
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            blockerEditingAreaLabel.text = ArabicFixer.Fix(blockerEditingAreaLabel.text, false, false);
        }
    }

    /// <summary>
    /// Only the preference and the optional label colours change here. Start reads the key back
    /// into the toggle.
    /// </summary>
    public void OnSubtractIntersectProcessingToggled(UILabel labelOff = null, UILabel labelOn = null)
    {
        LanguageManager languageManager = LanguageManager.Instance;
        if (subtractIntersectProcessingToggle.value)
        {
            PlayerPrefs.SetInt("SubtractIntersectOnDownload", 1);
            if (labelOff != null && labelOn != null)
            {
                labelOff.color = toggleColor;
                labelOn.color = Color.white;
            }
        }
        else
        {
            PlayerPrefs.SetInt("SubtractIntersectOnDownload", 0);
            if (labelOff != null && labelOn != null)
            {
                labelOff.color = Color.white;
                labelOn.color = toggleColor;
            }
        }
        
    }

    /// <summary>
    /// This follows SocialManager's connection flag. Online clears greyscale on the hero picture
    /// and uses the blank badge and coin sprites. Offline enables greyscale and switches to the
    /// Grey-named sprites and the second gradient.
    /// </summary>
    public void UpdateProfileOnlineStatus()
    {        
        if (SocialManager.Instance.m_bIsConnectedToInternet)
        {
            // The bar's foreground widget must be a UISprite. Otherwise the cast yields null and
            // setting the gradient throws.
            UISprite sprite = buttonProfilePointsSliderTop.foregroundWidget as UISprite;
            sprite.gradientTop = new Color(1f, 0.81176470588235294117647058823529f, 0f);
            sprite.gradientBottom = new Color(1f, 0.42745098039215686274509803921569f, 0f);
            heroPictureRenderer.gameObject.GetComponent<MakeGrayscale>().SetEnabled(false);
            buttonProfileStarSprite.spriteName = "MAK_Level Badge - Blank";
            buttonProfileTokensSprite.spriteName = "MAK_Coin Blank";
        }
        else
        {
            UISprite sprite = buttonProfilePointsSliderTop.foregroundWidget as UISprite;
            sprite.gradientTop = new Color(0.30196078431372549019607843137255f, 0.30980392156862745098039215686275f, 0.32941176470588235294117647058824f);
            sprite.gradientBottom = new Color(0.64705882352941176470588235294118f, 0.66274509803921568627450980392157f, 0.67058823529411764705882352941176f);
            heroPictureRenderer.gameObject.GetComponent<MakeGrayscale>().SetEnabled(true);
            buttonProfileStarSprite.spriteName = "MAK_Level Badge - Blank Grey";
            buttonProfileTokensSprite.spriteName = "MAK_Coin Blank Grey";
        }
    }

    public void UpdateProfileButton(bool show, bool colliderEnabled, bool maintainProfileSelection = false)
    {
        // The button is never shown over the login screen or an open web view, whatever the caller
        // asks for.
        show = show && !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf && !ReferenceManagerStart.Instance.webView.visible;
        profileButtonRoot.SetActive(show);
        // The collider follows its own argument, separate from whether the button is shown.
        buttonProfileSettings.GetComponent<Collider>().enabled = colliderEnabled;
        if (show)
        {
            if (SocialManager.IsLoggedIn)
            {
                LoginRegistationManagerNew.Instance.userButtonLabel.text = SocialManager.Instance.m_sUsername;
            }
            else
            {
                // When logged out, the picture and name fall back to the offline image and the
                // not-connected text.
                heroPictureRenderer.GetComponent<MakeGrayscale>().SetTexture(Resources.Load("default_hero_pics/offline") as Texture2D);
                LoginRegistationManagerNew.Instance.userButtonLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusNotConnected");
                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                {
                    LoginRegistationManagerNew.Instance.userButtonLabel.text = ArabicFixer.Fix(LoginRegistationManagerNew.Instance.userButtonLabel.text, false, false);
                }
            }
        }

        // The online styling is refreshed even when the button ends up hidden.
        UpdateProfileOnlineStatus();
    }

    public int GetCodeID()
    {
        return codeID;
    }

    public int GetCategoryID()
    {
        return categoryID;
    }

    /// <summary>
    /// heroUID and utcDateString default to empty, which skips the local thumbnail check. A
    /// download then happens whenever the picture URL qualifies and the device is online.
    /// </summary>
    public void SetInfo(string sName, string sDescription, string sDate, string  sPictureUrl, string heroUID = "", string utcDateString = "")
    {
        sPreviousUserName = sName;
        userNameLabel.text = sName;

        sPreviousDescription = sDescription;
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            descriptionInput.value = ArabicFixer.Fix(sPreviousDescription, false, false);            
        }
        else
            descriptionInput.value = sPreviousDescription;
        if (joinDateLabel)
        {
            // The join date is appended to SocialManager's localised prefix as given, without
            // reformatting.
            joinDateLabel.text = SocialManager.Instance.creatorSinceLocalisation + sDate;
        }

        if(SocialManager.Instance.application != EnuApplication.Maker3D)
        {
            if (SocialManager.IsLoggedIn && !SocialManager.IsDefaultUser)
            {
                logoutButtonLabel.text = SocialManager.Instance.logoutLocalisation;
                logoutButtonIcon.spriteName = "Close";
            }
            else
            {
                logoutButtonLabel.text = SocialManager.Instance.loginLocalisation;
                logoutButtonIcon.spriteName = "Correct";
            }
        }

        // The proxy fields are filled only when proxyEnabled is stored as 1. A missing key reads
        // as 0.
        if (PlayerPrefs.GetInt("proxyEnabled") == 1)
        {
            SetProxyInfo();
        }

        foreach (GameObject go in overlayShields)
        {
            // Overlay shields are active for a logged-out or default user, blocking the panels
            // beneath them.
            go.SetActive(!SocialManager.IsLoggedIn || SocialManager.IsDefaultUser); //1.2.51P15 block if not logged in
        }

        // Picture URLs containing "atlas" fall back to the bundled default thumbnail.
        if (sPictureUrl != null && sPictureUrl != string.Empty && !sPictureUrl.Contains("atlas"))
        {           
            bool readFromFile = false;
            // The cached thumbnail is looked for under the designs path as the hero UID followed
            // by "_thumb.png".
            if (heroUID != string.Empty)
            {
                FileInfo fileInfo = new FileInfo(MakerAssets.PATH_DESIGNS + heroUID + "_thumb.png");
                if (fileInfo.Exists)
                {
                    //load data
                    FileStream fileStream = fileInfo.OpenRead(); //The problem file is being open elsewhere, we need to open it in readonly. Thanks Unity for your undocumented code!
                    byte[] bytes = new byte[fileInfo.Length];
                    fileStream.Read(bytes, 0, (int)fileInfo.Length);
                    fileStream.Close();


                    if (utcDateString != string.Empty)
                    {
                        // DateTime.Parse throws FormatException on an unreadable string. For
                        // example, a server time of 12:00:10 against a file written at 12:00:00
                        // gives 10 seconds, so the cached image is used. A file newer than the
                        // server time gives a negative difference and is used too.
                        DateTime dtFromServer = DateTime.Parse(utcDateString);
                        // The local thumbnail is used only if the server date is at most 20 s
                        // newer than the file's write time. Otherwise the picture is downloaded
                        // when online.
                        if ((dtFromServer - fileInfo.LastWriteTimeUtc).TotalSeconds < 20)
                        {
                            readFromFile = true;
                            Texture2D localTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                            localTexture.LoadImage(bytes);
                            heroPictureRenderer.GetComponent<MakeGrayscale>().SetTexture(localTexture);                            
                        }
                    }
                }
            }

            if (!readFromFile && SocialManager.IsConnectedToInternet)
            {
                // The downloaded picture goes into the renderer's sharedMaterial, so every
                // renderer sharing that material changes with it.
                StartCoroutine(SocialManager.Instance.GetUserPicture(SocialManager.Instance.m_sApplicationServerAddress + sPictureUrl, heroPictureRenderer.GetComponent<Renderer>().sharedMaterial));
            }
            
        }
        else
        {
            // A null, empty or "atlas" URL loads the bundled thumbnail, and no download is made.
            heroPictureRenderer.GetComponent<MakeGrayscale>().SetTexture(Resources.Load("default_hero_pics/thumb") as Texture2D);
        }
        
    }

    /// <summary>
    /// This copies the stored proxy settings into the input boxes. The toggle is updated only if it
    /// exists.
    /// </summary>
    void SetProxyInfo()
    {
        if (proxyEnabledToggle != null)
        {
            proxyEnabledToggle.value = PlayerPrefs.GetInt("proxyEnabled") == 1;
        }

        // A stored domain is joined to the user name with a backslash. For example, domain CORP
        // and user name jdoe show as CORP\jdoe, while an empty domain shows only jdoe.
        proxyUsernameInput.value = (PlayerPrefs.GetString("proxyDomain") != string.Empty?PlayerPrefs.GetString("proxyDomain") + "\\":string.Empty) + PlayerPrefs.GetString("proxyUsername");
        proxyPasswordInput.value = PlayerPrefs.GetString("proxyPassword");
        proxyPortInput.value = PlayerPrefs.GetString("proxyPort");
        proxyAddressInput.value = PlayerPrefs.GetString("proxyHost");        
    }
    /// <summary>
    /// Checks run in order: logged in, then connected, then whether anything changed. For example,
    /// an unchanged name with an edited description still sends both values.
    /// </summary>
    public void SaveInfo()
    {
        if (!SocialManager.IsLoggedIn)
        {
            if(SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle17"), languageManager.GetTextValue("PopupContent8"), languageManager.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("User Info Error", "Oops! It seems that you are not logged in.", "OK");
            }
            return;
        }

        // Each failure popup uses localised text in the Maker3D application and fixed English text
        // otherwise.
        if (!SocialManager.IsConnectedToInternet)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle17"), languageManager.GetTextValue("ConnectionError"), languageManager.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("User Info Error", "No network connection available.", "OK");
            }
            return;
        }

        // Both values are trimmed, so adding spaces alone does not count as a change.
        string name = nameInput.value.Trim();
        string description = descriptionInput.value.Trim();

        // When neither the name (an empty name counts as unchanged) nor the description changed,
        // no request is sent.
        if(name == string.Empty || sPreviousUserName == name) //1.2.50
        {
            if (sPreviousDescription == description)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LoginRegistationManagerNew.Instance.OnBackButtonClicked();
                }
                return;
            }
        }

        // An emptied name reverts to the previous one rather than being sent blank.
        if (name == string.Empty)
        {
            nameInput.value = sPreviousUserName;
            name = sPreviousUserName;
        }
        else
        {
            // The cached name and description are updated before the request is sent.
            sPreviousUserName = name;
        }

        sPreviousDescription = description;
        DesignManager.Instance.ShowLoadingIndicator(false);
        // The request names HandleSocialEvents' object as the receiver for its response.
        SocialManager.Instance.SetUserInfo(name, description, HandleSocialEvents.Instance.gameObject);
    }

    #region Profile Settings
    /// <summary>
    /// The key is per user. For example, user 42 stores "ShowTips_42", and PlayerPrefs.Save writes
    /// it to disk at once.
    /// </summary>
    public void OnShowTipsCheckboxChanged() //1.2.50
    {        
        PlayerPrefs.SetInt("ShowTips_" + SocialManager.Instance.m_nUserID, (showTipButtonsCheckbox.value) ? 1 : 0);
        PlayerPrefs.Save();
        RefreshShowTips(false);
    }
    public void RefreshShowTips(bool bForce)
    {
        // User ID 0 always shows tips. Otherwise the stored per-user preference is used,
        // defaulting to shown.
        bool bShowTips = ((SocialManager.Instance.m_nUserID == 0 ? true : PlayerPrefs.GetInt("ShowTips_" + SocialManager.Instance.m_nUserID, 1) == 1)); //1.2.51 here and everywhere
        // Changing the checkbox value raises OnShowTipsCheckboxChanged, which refreshes the
        // buttons. Unless forced, this call stops there.
        if (showTipButtonsCheckbox != null && showTipButtonsCheckbox.value != bShowTips) //1.2.51
        {
            // For user 0 the checkbox still writes "ShowTips_0", but the read above ignores it and
            // keeps tips shown.
            showTipButtonsCheckbox.value = bShowTips;
            if (!bForce)
                return;
        }
        if (tipButtons != null)
        {
            // The loop stops at the first null entry, so later buttons are not touched.
            for (int i = 0; i < tipButtons.Length && tipButtons[i] != null; i++)
            {
                tipButtons[i].SetActive(bShowTips);
            }
        }
    }
    /// <summary>
    /// UIPopupListEx.current is only set while a change callback is running, so this must be called
    /// from categoryList.onChange.
    /// </summary>
    public void OnDropdownOptionChanged()
    {
        string currentValue = UIPopupListEx.current.value;
        int code = GetCodeForCategory(currentValue);

        // -1 means the chosen text is not a known category. A non-empty unknown value shows an
        // error and the list is cleared.
        if (code != -1)
        {
            // The server is called only when the category actually changes.
            if (code != categoryID)
            {
                DesignManager.Instance.ShowLoadingIndicator(false);
                // categoryID is not updated here, so until UpdateUserCategorySettings runs another
                // pick of a different code sends again.
                SocialManager.Instance.SetCategory(code, HandleSocialEvents.Instance.gameObject);
            }
        }
        else
        {
            if (currentValue != string.Empty)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle39"), languageManager.GetTextValue("PopupContent11"), languageManager.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Set Category Error", "Unknown error has occurred.", "OK");
                }
            }

            // With the handler attached, clearing the value raises this method again with an empty
            // value. That finds no code, shows no popup and finds the value already empty, so it
            // stops.
            if (UIPopupListEx.current.value != string.Empty)
            {
                UIPopupListEx.current.value = string.Empty;
            }
        }
    }
    /// <summary>
    /// The chosen name is passed to SocialManager. Then every label this class sets from code is
    /// rebuilt, because those labels hold text looked up by key rather than a localised key
    /// component.
    /// </summary>
    public void OnLanguageOptionChanged()
    {
        string language = string.Empty;
        // UIPopupList.current takes priority, and UIPopupListEx.current is used only when it is
        // null. With neither set the language name stays empty.
        if (UIPopupList.current)
        {
            language = UIPopupList.current.value;
        }
        else if (UIPopupListEx.current)
        {
            language = UIPopupListEx.current.value;
        }
        SocialManager.Instance.SetLanguageByName(language);

        LanguageManager languageManager = LanguageManager.Instance;

        // The count is followed by SocialManager's localised token word for that count.
        profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens + SocialManager.Instance.tokenLocalisation(SocialManager.Instance.tokens);

        // Connected shows the connected text. Otherwise forced offline mode shows not connected,
        // and any other case shows reconnecting.
        connectionIndicatorLabel.text = languageManager.GetTextValue(SocialManager.Instance.m_bIsConnectedToInternet ? "ConnectionStatusConnected" : ((SocialManager.Instance.forcedOfflineMode) ? "ConnectionStatusNotConnected" : "ConnectionStatusReconnecting"));
        if (!SocialManager.Instance.m_bIsConnectedToInternet)
        {
            LoginRegistationManagerNew.Instance.userButtonLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("ConnectionStatusNotConnected");            
        }

        if (qualityToggle.value)
        {
            qualityToggleLabel.text = languageManager.GetTextValue("QualityToggleAutomatic");
        }
        else
        {
            qualityToggleLabel.text = languageManager.GetTextValue("QualityToggleManual");
        }

        // The EditorScreen1 text is fetched here and later becomes the text panel's first font
        // item.
        string userSettingsQualitySuggestion = languageManager.GetTextValue("EditorScreen1");

        blockerGridToggleLabel.text = languageManager.GetTextValue((blockerGridToggle.value == true) ? "ButtonOn" : "ButtonOff");
        blockerEditingAreaLabel.text = languageManager.GetTextValue((blockerEditingAreaToggle.value == true) ? "ButtonLarge" : "ButtonNormal");

        multiBoolTitleLabel.text = languageManager.GetTextValue("UserSettingsSubtractIntersectProcessing");
        multiBoolDescriptionLabel.text = languageManager.GetTextValue("UserSettingsSubtractIntersectDescription");

        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            connectionIndicatorLabel.text = ArabicFixer.Fix(connectionIndicatorLabel.text, false, false);
            LoginRegistationManagerNew.Instance.userButtonLabel.text = ArabicFixer.Fix(LoginRegistationManagerNew.Instance.userButtonLabel.text, false, false);
            userSettingsQualitySuggestion = ArabicFixer.Fix(userSettingsQualitySuggestion, false, false);
            qualityToggleLabel.text = ArabicSupport.ArabicFixer.Fix(qualityToggleLabel.text, false, false);

            blockerGridToggleLabel.text = ArabicFixer.Fix(blockerGridToggleLabel.text, false, false);
            blockerEditingAreaLabel.text = ArabicFixer.Fix(blockerEditingAreaLabel.text, false, false);

            multiBoolTitleLabel.text = ArabicFixer.Fix(multiBoolTitleLabel.text, false, false);
            multiBoolDescriptionLabel.text = ArabicFixer.Fix(multiBoolDescriptionLabel.text, false, false);
        }

        // The text panel exists only in some scenes. When present, its first font item is replaced
        // and selected with SetValueSilently.
        if (TextPanelState.Instance != null)
        {
            TextPanelState.Instance.fontPopupEx.items[0] = userSettingsQualitySuggestion;
            TextPanelState.Instance.fontPopupEx.SetValueSilently(userSettingsQualitySuggestion);
        }
    }

    /// <summary>
    /// This returns the first code whose name matches, or -1 if none does.
    /// </summary>
    public int GetCodeForCategory(string category)
    {
        // ContainsValue rules out a missing name before the loop. The loop returns the first code
        // in dictionary order whose name matches exactly, case included.
        if (codeCategories.ContainsValue(category))
        {
            foreach (KeyValuePair<int, string> datum in codeCategories)
            {
                if (datum.Value == category)
                {
                    return datum.Key;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// This takes over the caller's dictionary instance. The change handler is detached while the
    /// items are rebuilt, so filling the list does not send SetCategory.
    /// </summary>
    public void UpdateCategoryList(ref Dictionary<int, string> categories)
    {
        // Without a dropdown the method returns before touching codeCategories, so the caller's
        // dictionary is not adopted.
        if (categoryList == null)
            return;
        // Clearing first empties whatever dictionary was held before, even when the caller passes
        // in that same instance.
        codeCategories.Clear();

        codeCategories = categories;

        EventDelegate.Remove(categoryList.onChange, OnDropdownOptionChanged);

        if (categories.Count > 0)
        {

            // For example, codes {3: "B", 1: "A"} produce the items A then B, and A becomes the
            // selected value.
            List<int> codes = new List<int>(categories.Keys);
            // The items are ordered by ascending code, and the first one becomes selected.
            codes.Sort((int c1, int c2) =>
            {
                return c1.CompareTo(c2);
            });

            List<string> items = new List<string>();
            foreach (int code in codes)
            {
                items.Add(categories[code]);
            }

            categoryList.items = items;
            // The handler is detached at this point, so selecting the first item sends no
            // SetCategory.
            categoryList.value = items[0];

            UIButtonColor[] colours = categoryList.gameObject.GetComponents<UIButtonColor>();

            // The button colours are enabled only when items exist, and disabled in the empty
            // branch below.
            for (int i = 0; i < colours.Length; i++)
            {
                colours[i].enabled = true;
            }
        }
        else
        {
            categoryList.items = new List<string>();
            categoryList.value = string.Empty;

            UIButtonColor[] colours = categoryList.gameObject.GetComponents<UIButtonColor>();

            for (int i = 0; i < colours.Length; i++)
            {
                colours[i].enabled = false;
            }
        }

        EventDelegate.Add(categoryList.onChange, OnDropdownOptionChanged);

    }

    /// <summary>
    /// The current codeID and the text already on unlockedFor are kept, so only the category
    /// changes.
    /// </summary>
    public void UpdateUserCategorySettings(int categoryUID)
    {
        string description = (unlockedFor)?unlockedFor.text:string.Empty;
        UpdateUserCategorySettings(codeID, description, categoryUID);
    }

    /// <summary>
    /// This applies a server result: the code, its description and the chosen category. It always
    /// shows the unlocked section and locks the code box.
    /// </summary>
    public void UpdateUserCategorySettings(int codeUID, string codeDescription, int categoryUID)
    {
        if (unlockedFor)
        {
            // A non-zero code means a licence is already applied, so its description replaces the
            // input box.
            if (codeUID != 0)
            {
                unlockedFor.text = codeDescription;
                unlockCodeInput.gameObject.SetActive(false);
                licenseKeyDescription.SetActive(true);
            }
            else
            {
                unlockCodeInput.gameObject.SetActive(true);
                licenseKeyDescription.SetActive(false);
            }
        }

        // Both IDs are stored before the dropdown is updated, so later change callbacks compare
        // against the new category.
        codeID = codeUID;
        categoryID = categoryUID;

        // The handler is detached so showing the saved category does not trigger a server call.
        EventDelegate.Remove(categoryList.onChange, OnDropdownOptionChanged);

        // A category code not in codeCategories leaves the dropdown blank.
        if (codeCategories.ContainsKey(categoryID))
        {
            categoryList.value = codeCategories[categoryID];
        }
        else
        {
            categoryList.value = string.Empty;
        }

        EventDelegate.Add(categoryList.onChange, OnDropdownOptionChanged);

        // This restores the trimmed code submitted through SubmitLicenceCode, and the field is
        // locked against further edits.
        unlockCodeInput.value = licenceInputText;                       
        // Deselecting and disabling the collider keeps the field from taking focus or edits until
        // OnShowSettingsClicked re-enables it.
        unlockCodeInput.GetComponent<UIInput>().isSelected = false;
        unlockCodeInput.GetComponent<Collider>().enabled = false;

        sectionUnlocked.SetActive(true);

        // The loading indicator is removed and the success sprite is shown.
        HideLicenceInputLoadingIndicator(true);
    }

    /// <summary>
    /// This holds the last trimmed code SubmitLicenceCode was given, which
    /// UpdateUserCategorySettings writes back into the box.
    /// </summary>
    string licenceInputText = string.Empty;

    /// <summary>
    /// This returns the loading indicator for a sent code, or null when nothing was sent. Update
    /// keeps the returned value in licenceInputLoadingIndicator.
    /// </summary>
    public LoadingIndicator SubmitLicenceCode(UIInput licenseInput, UISprite licenseTick)
    {
        // Only an exactly 8-character trimmed code is sent. The loading indicator sits at the
        // tick's place and size, slightly in front.
        licenceInputText = licenseInput.value.Trim();
        if (licenceInputText.Length == 8)
        {
            // Called from here with 8 characters, VerifyUnlockCode never reaches its empty-code
            // popup.
            if (VerifyUnlockCode(licenceInputText, licenseInput))
            {
                // The tick is hidden while the request is pending.
                // HideLicenceInputLoadingIndicator shows it again with the result.
                licenseTick.enabled = false;
                LoadingIndicator loadingIndicator = PopupManager.CreateLoadingIndicator(licenseInput.gameObject).GetComponent<LoadingIndicator>();
                loadingIndicator.SetSize(licenseTick.transform.localScale);
                loadingIndicator.transform.localPosition = licenseTick.transform.localPosition - new Vector3(0, 0, 3);
                return loadingIndicator;
            }
        }
        return null;
    }

    public bool VerifyUnlockCode(string inputString, UIInput licenseInput)
    {
        string shortenedCode = inputString.Trim();
        // The trimmed text is written back into the input, so the box shows the code as it was
        // sent.
        licenseInput.value = shortenedCode;
        if (shortenedCode.Length == 0)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle75"), languageManager.GetTextValue("PopupContent61"), languageManager.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("License Key Error", "No License Key entered.", "OK");
            }
            return false;
        }
        else
        {
            //submit licence

            SocialManager.Instance.VerifyCode(shortenedCode, HandleSocialEvents.Instance.gameObject);            
            // True only means a request was sent, not that the code was accepted.
            return true;
        }
    }

    /// <summary>
    /// This is safe to call when no indicator exists. The icon is still shown with the given result
    /// either way.
    /// </summary>
    public void HideLicenceInputLoadingIndicator(bool hasSucceeded)
    {
        if (licenceInputLoadingIndicator)
        {
            licenceInputLoadingIndicator.DeleteMe();
            licenceInputLoadingIndicator = null;
        }

        // The same icon shows a tick or a cross depending on the server result.
        iconLicenceTick.spriteName = hasSucceeded ? "MAK_LicenseTick" : "MAK_LicenseCross";
        iconLicenceTick.enabled = true;
    }

    /// <summary>
    /// The trimmed, unfixed description is compared against the cached one, and the server is
    /// called only on a change. The returned value is always false.
    /// </summary>
    public bool SaveProfileSettings()
    {
        // The description input must carry an SL_NGUIInput component, or this line throws.
        SL_NGUIInput sl = descriptionInput.gameObject.GetComponent<SL_NGUIInput>();

        // This reads the text before the right-to-left fix, so the fa-IR display form is never
        // saved or compared.
        string description = (sl.textBeforeFixes != null) ? sl.textBeforeFixes.Trim() : string.Empty;        

        if (sPreviousDescription != description) //1.2.51
        {
            if (!SocialManager.IsLoggedIn)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle17"), languageManager.GetTextValue("PopupContent8"), languageManager.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("User Info Error", "Oops! It seems that you are not logged in.", "OK");
                }
                return false;
            }

            // In forced offline mode the description is stored locally and the server is not
            // called.
            if (!SocialManager.IsConnectedToInternet && !SocialManager.Instance.forcedOfflineMode)//1.1.50
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle17"), languageManager.GetTextValue("ConnectionError"), languageManager.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("User Info Error", "No network connection available.", "OK");
                }
                return false;
            }                
                
            // The cache is updated before any request, so forced offline mode still records the
            // new description locally.
            sPreviousDescription = description;
            if (!SocialManager.Instance.forcedOfflineMode)
            {
                SocialManager.Instance.SetProfileSettings(description, HandleSocialEvents.Instance.gameObject);
            }
            // Every path returns false.
            return false; //1.2.51P14
        }
        return false;
    }

    public bool SaveEmailAddress()
    {
        // The trimmed address is written back into the box before any check.
        string email = emailInput.value.Trim();
        emailInput.value = email;

        // An unchanged address returns false with no request.
        if (email == SocialManager.Instance.m_sEmail)
        {
            return false;
        }

        // An empty address skips the format check and goes on to be sent. A badly formatted
        // address returns true after the error popup.
        if (email != string.Empty && !Regex.IsMatch(email, @"^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+(?:[A-Z]{2,4}|museum)$", RegexOptions.IgnoreCase))
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle81"), languageManager.GetTextValue("PopupContent65"), languageManager.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set Info Error", "Provided email address is not formatted correctly, please try again.", "OK");
            }
            return true;
        }

        if (!SocialManager.IsLoggedIn)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle17"), languageManager.GetTextValue("PopupContent8"), languageManager.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("User Info Error", "Oops! It seems that you are not logged in.", "OK");
            }
            return false;
        }

        if (!SocialManager.IsConnectedToInternet)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle17"), languageManager.GetTextValue("ConnectionError"), languageManager.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("User Info Error", "No network connection available.", "OK");
            }
            return false;
        }

        DesignManager.Instance.ShowLoadingIndicator(false);

        // True is returned once the request is sent. OnHideSettingsClicked calls this and does not
        // use the result.
        SocialManager.Instance.SetEmail(email, HandleSocialEvents.Instance.gameObject);
        return true;
    }

    /// <summary>
    /// Hiding only deactivates the error object. Showing opens the question popup and then either
    /// fills the speech bubble or, when offline, shows a connection popup over it.
    /// </summary>
    public void OnQuestionButtonPressed(bool show)
    {
        if (!show)
        {
            questionErrorObject.SetActive(false);
        }
        else
        {
            questionPanelPopup.SetActive(true);
            LanguageManager languageManager = LanguageManager.Instance;
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("ConnectionRequiredTitle"), languageManager.GetTextValue("ConnectionError"), languageManager.GetTextValue("ButtonOk"));
            }
            else
            {
                // The bubble is blanked before the localised speech is set, and under fa-IR the
                // speech is reshaped.
                speechBubbleLabel.text = string.Empty;
                string speech = LanguageManager.Instance.GetTextValue("QuestionSpeech");
                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                    speech = ArabicFixer.Fix(speech, false, false);
                speechBubbleLabel.text = speech;
            }
        }
    }

    /// <summary>
    /// The length check counts raw characters, so ten spaces pass it.
    /// </summary>
    public void OnAskButtonPressed()
    {
        // Questions need at least 10 characters. QuestionTextChanged hides the error once that
        // length is reached.
        if (questionInput.value.Length < 10)
        {
            if (!questionErrorObject.activeInHierarchy)
            {
                // The error pops in from zero scale. When the error is already showing, pressing
                // again changes nothing.
                questionErrorObject.transform.localScale = Vector3.zero;
                questionErrorObject.SetActive(true);
                questionErrorTweenScale.ResetToBeginning();
                questionErrorTweenScale.PlayForward();
            }
        }
        else
        {
            questionErrorObject.SetActive(false);
            // Device and platform details plus the output log are attached so the question can be
            // diagnosed.
            string extraInfo = "Device type: " + SystemInfo.deviceType + " / name: " + SystemInfo.deviceName + " / model: " + SystemInfo.deviceModel + " / operating system: " + SystemInfo.operatingSystem + " / Application.platform: " + Application.platform;
            // SocialManager supplies the log text, which is sent together with the question and
            // the device details.
            string outputLog = SocialManager.Instance.GetOutputLogData();

            SocialManager.Instance.EmailUserQuestion(questionInput.value, extraInfo, outputLog);
            questionPanelPopup.SetActive(false);

            string speech = LanguageManager.Instance.GetTextValue("QuestionHasBeenAsked");
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                speech = ArabicFixer.Fix(speech, false, false);
            speechBubbleLabel.text = speech;
            
        }
    }

    /// <summary>
    /// The coroutine is started by name, so StopCoroutine with the same string can cancel it.
    /// </summary>
    public void BoyTweenFinished()
    {
        StartCoroutine("TurnOffQuestionPanel");
    }

    /// <summary>
    /// After 2.5 seconds this only hides the error object. The popup itself stays as it is.
    /// </summary>
    IEnumerator TurnOffQuestionPanel()
    {
        yield return new WaitForSeconds(2.5f);
        OnQuestionButtonPressed(false);
    }

    /// <summary>
    /// This is called while typing. It hides a showing error once the raw length reaches 10.
    /// </summary>
    public void QuestionTextChanged()
    {
        if (questionErrorObject.activeInHierarchy && questionInput.value.Length >= 10)
        {
            questionErrorObject.SetActive(false);
        }
    }

    /// <summary>
    /// toggle is non-null only when a toggle change drives the call. OnGoOfflineToggled passes null
    /// and OnShowSettingsClicked passes nothing, so neither clears the proxy.
    /// </summary>
    public void SetEnabledStateOfProxyElements(UIToggle toggle = null)
    {
        // The proxy is editable only when online, the proxy toggle is on, and neither the config
        // file nor the registry sets the proxy.
        bool enabled = onlineToggle.value && proxyEnabledToggle.value && !SocialManager.Instance.proxySetByConfigFile && !SocialManager.Instance.proxySetByRegistry;
        if (!proxyEnabledToggle.value)
        {
            // This catches the checkmark still drawn at full alpha while the toggle reads off, and
            // forces both the value and the sprite to off.
            if (UnityExtension.GetChildByName(proxyEnabledToggle.gameObject, "Checkmark").GetComponent<UISprite>().color.a == 1)
            {
                Debug.Log("is checked " + proxyEnabledToggle.value);
                proxyEnabledToggle.Set(false, true);
                proxyEnabledToggle.value = false;
                Color color = UnityExtension.GetChildByName(proxyEnabledToggle.gameObject, "Checkmark").GetComponent<UISprite>().color;
                UnityExtension.GetChildByName(proxyEnabledToggle.gameObject, "Checkmark").GetComponent<UISprite>().color = new Color(color.r, color.g, color.b, 0f);
                color = UnityExtension.GetChildByName(proxyEnabledToggle.gameObject, "Checkmark").GetComponent<UISprite>().color;
                UnityExtension.GetChildByName(proxyEnabledToggle.gameObject, "Checkmark").GetComponent<UISprite>().MarkAsChanged();
            }
        }
        SL_NGUILabel label = proxyOverrideLabel.gameObject.GetComponent<SL_NGUILabel>();
        if (SocialManager.Instance.proxySetByConfigFile || SocialManager.Instance.proxySetByRegistry)
        {
            // When both flags are set, the config-file text wins over the registry text.
            label.localizedKey = (SocialManager.Instance.proxySetByConfigFile) ? "ConnectionProxyOverrideConfig" : "ConnectionProxyOverrideRegistry";
        }
        else if (proxyEnabledToggle.value)
        {
            label.localizedKey = "ConnectionProxyEnabled";
        }
        else
        {
            label.localizedKey = "ConnectionProxyDisabled";
        }
        StartCoroutine(label.RefreshLabel());

        // The apply button is shown exactly when the proxy toggle is on.
        if (proxyApplyButton != null)
            proxyApplyButton.gameObject.SetActive(proxyEnabledToggle.value);

        // When disabling is driven by a toggle, the proxy is cleared, except in WWW mode.
        if (!enabled && toggle != null && !SocialManager.Instance._useWWW)
        {
            SocialManager.Instance.SetProxyInfo(false, string.Empty, string.Empty, string.Empty, string.Empty, true, true);
        }
    }



    void SetEnabledStateOfInput(UIInput uiInput, bool state)
    {
        if (uiInput != null)
        {
            uiInput.enabled = state;
            Transform t = uiInput.transform.Find("Background");
            if (t)
            {
                t.GetComponent<UISprite>().color = (state ? Color.white : disabledInputColour);
            }

            Transform l = uiInput.transform.Find("Label");
            l.GetComponent<UILabel>().color = (state ? enabledInputTextColour : disabledInputTextColour);
        }
    }

    /// <summary>
    /// Nothing happens with the proxy toggle off. Otherwise all four fields are trimmed before
    /// being passed on.
    /// </summary>
    public void UpdateProxyDetails(GameObject go = null)
    {
        bool online = true; //1.2.50
        if (proxyEnabledToggle.value)
        {
            // Address and port are both required before proxy details are applied.
            if (proxyAddressInput.value == string.Empty || proxyPortInput.value == string.Empty)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitleMissing"), languageManager.GetTextValue("PopupContentMissingProxyInput"), languageManager.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Missing Details", "To connect to a proxy, we need to know the address and port.", "OK");
                }
                return;
            }

            // Inside this branch the first argument evaluates to true, because the toggle is on
            // and online is true.
            SocialManager.Instance.SetProxyInfo(proxyEnabledToggle.value == online,
                                                proxyAddressInput.value.Trim(),
                                                proxyPortInput.value.Trim(),
                                                proxyUsernameInput.value.Trim(),
                                                proxyPasswordInput.value.Trim(),
                                                true,
                                                true);
        }
    }

    public void ChangePasswordButtonPopup()
    {
        SL_NGUILabel sl = addChangePasswordButton.GetComponent<SL_NGUILabel>();

        // The label key set in OnShowSettingsClicked decides between the add and change password
        // popups.
        if (sl.localizedKey == "SettingsPasswordAdd")
        {
            ShowUserPasswordPopup(popupAddPasswordPrefab);            
        }
        else
        {
            ShowUserPasswordPopup(popupChangePasswordPrefab);            
        }
    }

    /// <summary>
    /// The popup is moved 5 units back on z and given the prefab's name. popupPassword then refers
    /// to the latest popup opened.
    /// </summary>
    public void ShowUserPasswordPopup(GameObject objectToUse)
    {
        GameObject passwordPopup = PopupManager.CreatePopup(objectToUse);
        passwordPopup.transform.localPosition -= new Vector3(0f, 0f, 5f);
        // The prefab's name lets code that checks popup names by string tell this popup apart.
        passwordPopup.name = objectToUse.name;
        popupPassword = passwordPopup.GetComponent<PopupUserPassword>();
        if (popupPassword.popupRoot != null)
        {
            popupPassword.popupRoot.transform.localScale = Vector3.zero;
            iTween.ScaleTo(popupPassword.popupRoot, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
        }
    }

    /// <summary>
    /// The toggle argument is not read. SocialManager.Instance.forcedOfflineMode is read before it
    /// is changed, so true here means the user is leaving offline mode.
    /// </summary>
    public void OnGoOfflineToggled(UIToggle toggle)
    {
        // The proxy label and apply button are refreshed first, with null so the proxy is not
        // cleared.
        SetEnabledStateOfProxyElements(null);
        // Leaving offline mode with the proxy on applies the proxy details instead of calling
        // SetForcedOfflineMode. Going offline greys out and locks the proxy toggle.
        if (SocialManager.Instance.forcedOfflineMode)
        {
            if (proxyEnabledToggle.value)
            {
                UpdateProxyDetails();
                proxyEnabledToggle.GetComponent<Collider>().enabled = true;
                proxyEnabledToggle.transform.Find("Label").GetComponent<UILabel>().color = selectedColour;
                proxyEnabledToggle.transform.Find("Background").GetComponent<UISprite>().color = selectedColour;
                proxyEnabledToggle.transform.Find("Checkmark").GetComponent<UISprite>().color = Color.white;
            }
            else
            {
                DesignManager.Instance.ShowLoadingIndicator(false);
                // The loading indicator is shown before forced offline mode is turned off, and the
                // proxy toggle is made clickable and recoloured again.
                SocialManager.Instance.SetForcedOfflineMode(false, true);
                proxyEnabledToggle.GetComponent<Collider>().enabled = true;
                proxyEnabledToggle.transform.Find("Label").GetComponent<UILabel>().color = selectedColour;
                proxyEnabledToggle.transform.Find("Background").GetComponent<UISprite>().color = selectedColour;
                proxyEnabledToggle.transform.Find("Checkmark").GetComponent<UISprite>().color = Color.white;
            }
        }
        else
        {
            // Entering offline mode disables the proxy toggle's collider and tints its label,
            // background and checkmark with disabledInputColour.
            SocialManager.Instance.SetForcedOfflineMode(true);
            proxyEnabledToggle.GetComponent<Collider>().enabled = false;
            proxyEnabledToggle.transform.Find("Label").GetComponent<UILabel>().color = disabledInputColour;
            proxyEnabledToggle.transform.Find("Background").GetComponent<UISprite>().color = disabledInputColour;
            proxyEnabledToggle.transform.Find("Checkmark").GetComponent<UISprite>().color = disabledInputColour;
            SocialManager.Instance.LogAnalyticsEvent("Connection", "Set offline mode active", string.Empty);
        }
    }
    #endregion

    #region OnClicks
    /// <summary>
    /// This returns early while the mesh importer panel is open. It does nothing when the profile
    /// panel is already active in the hierarchy.
    /// </summary>
    public void OnShowProfileMasterPanelClicked()
    {
        if (MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy)
            return;
        SocialManager.Instance.LogAnalyticsEvent("Account", "Pressed profile button", SocialManager.Instance.m_nUserID + ", " + SocialManager.Instance.m_sUsername);
        if (!profileMasterPanel.activeInHierarchy)
        {            
            settingsMyDesigns.SetActive(false);
            ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = new Color(0.68235295f, 0.87058824f, 0.8745098f);
            ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = new Color(0.49803922f, 0.8392157f, 0.827451f);
            LoginRegistationManagerNew.Instance.backButton.SetActive(true);
            profileSortTabsParent.SetActive(true);

            if (LevelUpStinger.Instance.rootObject.activeInHierarchy)
                LevelUpStinger.Instance.Close(false);
            if (HeroEditor.Instance.editorHero != null)
                HeroEditor.Instance.editorHero.gameObject.SetActive(true);

            // Inside the editor, the menu button or slide panel of the open design's module is
            // hidden. Which one depends on whether the slide panel is slid in.
            if (ShapeManager.Instance.isEditorEnabled)
            {
                EnuDesignType designType = ShapeManager.Instance.GetDesign().designType;

                if (ChallengeManager.Instance.challengeDescriptionObject.activeSelf)
                    ChallengeManager.Instance.HideChallengeDescription();

                if (TutorialManager.Instance.IsATutorialRunning())
                {
                    TutorialManager.Instance.tutorialUIParent.SetActive(false);
                }

                if (designType == EnuDesignType.Voxel)
                {
                    if (!ReferenceManagerStart.Instance.slidePanelVoxel.isSlideIn)
                        ReferenceManagerStart.Instance.buttonMenuVoxel.SetActive(false);
                    else
                        ReferenceManagerStart.Instance.slidePanelVoxel.gameObject.SetActive(false);
                }
                else if (designType == EnuDesignType.Doodler)
                {
                    if (!ReferenceManagerStart.Instance.slidePanelDoodler.isSlideIn)
                        ReferenceManagerStart.Instance.buttonMenuDoodler.SetActive(false);
                    else
                        ReferenceManagerStart.Instance.slidePanelDoodler.gameObject.SetActive(false);
                }
                else if (designType == EnuDesignType.Shaper || designType == EnuDesignType.Shaper || designType == EnuDesignType.Gears || designType == EnuDesignType.ToyDesigner)
                {
                    if (!ReferenceManagerStart.Instance.slidePanel3D.isSlideIn)
                        ReferenceManagerStart.Instance.buttonMenu3D.SetActive(false);
                    else
                        ReferenceManagerStart.Instance.slidePanel3D.gameObject.SetActive(false);
                }
                else if (designType == EnuDesignType.Hero)
                {
                    // The hero is moved to the Hero layer, which is added to the home camera's
                    // culling mask below, so it shows behind the panel.
                    NGUITools.SetLayer(HeroEditor.Instance.editorHero.gameObject, LayerMask.NameToLayer("Hero"));
                    HeroEditor.Instance.heroPanel.SetActive(false);
                }

                if(_waitingToLevelUp)
                {
                    _waitingToLevelUp = false;
                }


            }


            // The challenge screen's tabs and first child are hidden, but its root is left active.
            if (ChallengeManager.Instance.rootObject.activeInHierarchy)
            {
                ChallengeManager.Instance.activeTab.gameObject.SetActive(false);
                ChallengeManager.Instance.completedTab.gameObject.SetActive(false);
                ChallengeManager.Instance.rootObject.transform.GetChild(0).gameObject.SetActive(false);
            }

            if (ShapeExplorer.Instance.rootObject.activeSelf)
            {
                if (LevelUpStinger.Instance.luckyDipInProgress)
                {
                    LevelUpStinger.Instance.ResetLuckyDip();
                }
                ShapeExplorer.Instance.rootObject.SetActive(false);
                // This records the shop was open so leaving the panel can return to it.
                wasInShop = true; //when back go back to the shop
            }

            profileMasterPanel.SetActive(true);

            // For example, if Hero were layer 9, the OR adds bit 512 to the mask. HideMasterPanel
            // clears the same bit.
            int cullingMask = ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask;
            // The Hero layer is added to the home camera while the panel is open. HideMasterPanel
            // removes it again.
            ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask = cullingMask | (1 << LayerMask.NameToLayer("Hero"));
            // The editor cameras are switched off while the panel covers the screen.
            // HideMasterPanel turns them back on when the editor is open.
            EventManager.EnableEditorCameras(false);
            // An inactive profile page is opened by clicking its button, which selects it. An
            // active one is refreshed directly.
            if (!profileSettings.activeSelf)
            {
                buttonProfile.OnClick();
            }
            else
            {
                OnShowProfileSettingsClicked();
            }

            if (ReferenceManagerSplash.Instance.infoPanel && ReferenceManagerSplash.Instance.infoPanel.activeSelf)
                ReferenceManagerSplash.Instance.infoPanel.SetActive(false);

            if (SelectedGalleryItem.Instance.gameObject.activeSelf)
                DesignManager.Instance.HideSelectedGalleryItem(false);

            // Closing either competition panel sets goBackToZone, recording that the zone view was
            // open before the profile panel.
            if (Competition.Instance != null && Competition.Instance.entryPanel.activeSelf)
            {
                Competition.Instance.entryPanel.SetActive(false);
                Competition.Instance.goBackToZone = true;
            }

            if (Competition.Instance != null && Competition.Instance.zonePanel.activeSelf)
            {                                
                Competition.Instance.zonePanel.SetActive(false);
                Competition.Instance.goBackToZone = true;
            }
            
            // A ModuleSelection popup has its parent hidden and an ActionSelectionPopup hides
            // itself. The home cameras are disabled only when no menu popup exists.
            if (PopupManager.Instance.currentMenuPopup != null) //sometimes the popup manager is duff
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
            else if (ReferenceManagerStart.Instance.homePageCamera.enabled)
                EventManager.EnableHomeScreenCameras(false, false, false);
        }
    }

    /// <summary>
    /// The wait is cleared only outside the editor and while logged in. Update can then finish a
    /// full bar and replay queued awards.
    /// </summary>
    public void CheckLevelUp()
    {
        if (_waitingToLevelUp && !ShapeManager.Instance.isEditorEnabled && HandleSocialEvents.Instance.isLoggedIn)
        {
            _waitingToLevelUp = false;
        }
    }

    /// <summary>
    /// This restores the home gradient, removes the Hero layer from the culling mask and resets the
    /// camera to its default pose with size 60.
    /// </summary>
    public void HideMasterPanel()
    {
        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = new Color(0.5058824f, 0.78039217f, 0.77254903f);
        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = new Color(0.0627451f, 0.68235296f, 0.65882355f);
        HideDashboardLeaveObject();
        profileMasterPanel.SetActive(false);
        int cullingMask = ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask;
        ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask = cullingMask & (~(1 << LayerMask.NameToLayer("Hero")));
        currentPageShowing = EnuSettingsPage.None;
        buttonProfileSettings.ChangeSelection(false);

        // A logged-in user's description is saved when the panel closes.
        if (SocialManager.IsLoggedIn)
        {
            SaveProfileSettings();
        }

        // This also closes the settings page, which saves the email address and proxy details when
        // logged in.
        OnHideSettingsClicked();


        if(ReferenceManagerStart.Instance != null)
            EventManager.EnableHomeScreenCameras(false, true, false);

        if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
        {

            EventManager.EnableEditorCameras(true);

            if (TutorialManager.Instance.IsATutorialRunning())
            {
                TutorialManager.Instance.tutorialUIParent.SetActive(true);
            }


            // The hero returns to the Shapes layer in the hero editor. Otherwise the preview hero
            // is hidden.
            if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)
            {
                // In the hero editor the hero returns to the Shapes layer. It was moved to the
                // Hero layer when the panel opened.
                NGUITools.SetLayer(HeroEditor.Instance.editorHero.gameObject, LayerMask.NameToLayer("Shapes"));
            }
            else if (HeroEditor.Instance.editorHero != null)
                HeroEditor.Instance.editorHero.gameObject.SetActive(false);


        }
        else if(ShapeManager.Instance != null && HeroEditor.Instance.editorHero != null)
        { 
            HeroEditor.Instance.editorHero.gameObject.SetActive(false);
        }
        // The camera pose is reset even when the panel was not open.
        ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.position;
        ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.rotation;
        ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 60;
        currentPageShowing = EnuSettingsPage.None;
    }

    /// <summary>
    /// This returns early while the mesh importer panel is open. It resets the camera and marks the
    /// Profile page as showing.
    /// </summary>
    public void OnShowProfileSettingsClicked()
    {
        if (MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy)
            return;
        SocialManager.Instance.LogAnalyticsEvent("Account", "Pressed profile button", SocialManager.Instance.m_nUserID + ", " + SocialManager.Instance.m_sUsername);
        ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.position;
        ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.rotation;
        ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 60;
        currentPageShowing = EnuSettingsPage.Profile;

        SocialManager.Instance.LogAnalyticsScreen("User settings menu");
        // The user info is requested again on each call while online, so the stats can refresh.
        SetUserInfoInProfileSettings();
        // The token count and the description are refilled only when the page becomes active, not
        // when it is already showing.
        if (!profileSettings.activeInHierarchy)
        {
            profileSettings.SetActive(true);
            profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens + SocialManager.Instance.tokenLocalisation(SocialManager.Instance.tokens);
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                descriptionInput.value = ArabicFixer.Fix(sPreviousDescription, false, false);
            }
            else
                descriptionInput.value = sPreviousDescription;
        }
    }

    /// <summary>
    /// The description is saved only when the page was actually showing.
    /// </summary>
    public void OnHideProfileSettingsClicked()
    {
        if (profileSettings && profileSettings.activeSelf)
        {
            profileSettings.SetActive(false);
            SaveProfileSettings();
        }
    }

    /// <summary>
    /// This checks once per frame until HeroEditor exists. An image-maker session loads nothing.
    /// </summary>
    public IEnumerator LoadHero(bool ownedDesignsRetrieved)
    {
        while (HeroEditor.Instance == null)
        {
            yield return null;
        }

        loadingHero = true;
        if (HeroEditor.Instance.editorHero != null)
        {
            Debug.Log("Tried to load hero when already loaded");            
        }
        else if (!SocialManager.Instance.isImageMaker)
        {
            DesignInfo heroDesign = DesignManager.Instance.GetUserHero();
            // Stored hero data is built locally. A hero without data is fetched through
            // PreviewDesign, and loadingHero stays true until that finishes.
            if (heroDesign != null && heroDesign.heroData != null)
            {
                HeroEditor.Instance.LoadHeroFromData(heroDesign.heroData, true, false);
            }
            else if (heroDesign != null)
            {
                yield return StartCoroutine(SocialManager.Instance.PreviewDesign(heroDesign.globalUID, false, HandleSocialEvents.Instance.gameObject)); //1.2.56 previous hero function
            }
            else if(ownedDesignsRetrieved)
            {
                // Only once owned designs are known and no hero exists is a new hero created and
                // saved.
                ShapeManager.Instance.LoadDesign(null, gameObject, null, EnuDesignType.Hero, true, false);
                HandleSocialEvents.Instance.SaveChanges(ShapeManager.Instance.GetDesign(), true, ShapeManager.Instance.CurrentTime);
            }
        }
        loadingHero = false;
    }

    public void OnShowHeroClicked()
    {

        // Without an existing hero, the editor cannot be opened offline.
        if (!SocialManager.Instance.m_bIsConnectedToInternet && DesignManager.Instance.GetUserHero() == null)
        {
            //cant go to hero now, not connected to internet
            PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionError"), "OK");
            return;
        }

        // Any selected input is deselected, so it stops taking keyboard input before the screens
        // change.
        if (UICamera.selectedObject != null)
        {
            UIInput temp = UICamera.selectedObject.GetComponent<UIInput>();
            if (temp != null)
            {
                temp.isSelected = false;
            }
        }

        // The profile panel closes first, which saves settings and resets the home camera.
        HideMasterPanel();
        LoginRegistationManagerNew.Instance.backButton.SetActive(true);
        if (ChallengeManager.Instance.rootObject.activeSelf)
            ChallengeManager.Instance.HideChallengeScreen();

        //destroy active popups
        if (PopupManager.Instance.currentMenuPopup != null)
        {
            // An open menu popup is destroyed rather than just hidden.
            Destroy(PopupManager.Instance.currentMenuPopup.gameObject);
        }

        DesignInfo heroDesign = DesignManager.Instance.GetUserHero();

        if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.isEditorEnabled)
        {
            DesignInfo design = ShapeManager.Instance.GetDesign();
            // If the open design is the user's hero, its panel is reshown. Otherwise the editor is
            // left and goToEditHero is flagged for the hero.
            if (heroDesign != null && heroDesign.globalUID == design.globalUID)
            {
                HeroEditor.Instance.heroPanel.SetActive(true);
            }
            else
            {
                HeroEditor.Instance.goToEditHero = true;
                DesignManager.Instance.LeaveEditor(false,false);
            }
        }
        else
        {
            // Outside the editor, the module is set to Hero and the editor opens in "Edit" mode
            // for an existing hero or "Create" mode otherwise.
            DesignManager.Instance.currentModule = EnuDesignType.Hero;
            if (heroDesign != null)
            {
                DesignManager.Instance.selectedDesign = heroDesign;
                DesignManager.Instance.StartGoToEditor("Edit", gameObject, false);
            }
            else
            {
                DesignManager.Instance.StartGoToEditor("Create", gameObject, false);
            }
        }
    }

    /// <summary>
    /// ignoreSpeech skips the speech bubble. Every call still moves the camera to the My Designs
    /// pose at size 120.
    /// </summary>
    public void OnShowMyDesignsClicked(bool ignoreSpeech=false)
    {
        SocialManager.Instance.LogAnalyticsEvent("MyDesigns", "Pressed My Designs button", SocialManager.Instance.m_nUserID + ", " + SocialManager.Instance.m_sUsername);
        DesignManager.Instance.currentModule = EnuDesignType.Normal;
        DesignManager.Instance.ChangeGallery(buttonMyDesigns, true);
        EventManager.EnableHomeScreenCameras(true);
        ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformMyDesigns.position;
        ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformMyDesigns.rotation;
        ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 120;
        if (!ignoreSpeech)
        {
            // The speech picks none for 0 designs, some for 1 to 4, and lots for 5 or more.
            if (DesignManager.Instance.ownedDesigns.Count == 0)
            {
                speechBubbleMyDesigns.SaySomething("ShowNone");
            }
            else if (DesignManager.Instance.ownedDesigns.Count < 5)
            {
                speechBubbleMyDesigns.SaySomething("ShowSome");
            }
            else
            {
                speechBubbleMyDesigns.SaySomething("ShowLots");
            }
        }
        // The UI bars and their camera are set up only when the page becomes active.
        if (!settingsMyDesigns.activeInHierarchy)
        {
            settingsMyDesigns.SetActive(true);
            DesignManager.Instance.SetUIBarsToMyDesigns();
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(true);
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = true;
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = true;
        }
    }

    /// <summary>
    /// The home screen cameras are switched off even when the page was not showing.
    /// </summary>
    public void OnHideMyDesignsClicked()
    {        
        EventManager.EnableHomeScreenCameras(false);
        if (settingsMyDesigns && settingsMyDesigns.activeSelf)
        {
            settingsMyDesigns.SetActive(false);            
        }
    }

    /// <summary>
    /// Opening the page refills it from current state. Pressing again while it is open only
    /// reselects its button.
    /// </summary>
    public void OnShowSettingsClicked()
    {
        SocialManager.Instance.LogAnalyticsEvent("Settings", "Pressed settings button", SocialManager.Instance.m_nUserID + ", " + SocialManager.Instance.m_sUsername);
        if (!settingsSettings.activeSelf)
        {
            settingsSettings.SetActive(true);
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformHelp.position;
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformHelp.rotation;
            ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = new Color (0.8784314f, 0.8901961f, 0.8980392f);
            ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = new Color(0.64705884f, 0.6627451f, 0.67058825f);

            // The category colours are enabled only when the dropdown has items.
            UIButtonColor[] colours = categoryList.gameObject.GetComponents<UIButtonColor>(); //1.2.50

            for (int i = 0; i < colours.Length; i++)
            {
                colours[i].enabled = categoryList.items.Count > 0;
            }

            // The stored email replaces whatever was typed earlier.
            emailInput.value = SocialManager.Instance.m_sEmail;

            // With no licence applied, the code box and category list are reset and unlocked, and
            // the length tracker is zeroed so a new 8-character entry submits again.
            if (codeID == 0 && categoryList != null)
            {
                unlockCodeInput.GetComponent<Collider>().enabled = true;
                unlockCodeInput.value = string.Empty;
                categoryList.items = new List<string>();
                categoryList.value = string.Empty;
                iconLicenceTick.enabled = false;
                previousLicenceLength = 0;
            }


            SL_NGUILabel sl = addChangePasswordButton.GetComponent<SL_NGUILabel>();
            // Matching the stored default password means no password has been set yet, so "Add" is
            // offered.
            if (SocialManager.Instance.ComparePassword(PlayerPrefs.GetString("DefaultUserPassword")))
            {
                sl.localizedKey = "SettingsPasswordAdd";
            }
            else
            {
                sl.localizedKey = "SettingsPasswordChange";
            }
            addChangePasswordLabel.text = LanguageManager.Instance.GetTextValue(sl.localizedKey).ToUpper();
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                addChangePasswordLabel.text = ArabicFixer.Fix(addChangePasswordLabel.text, false, false);
            }

            // The language list is set to the current language's name through SetValueSilently.
            languageList.SetValueSilently(SocialManager.Instance.GetCurrentLanguageName());

            // Unlike SetInfo, the proxy fields are filled here whether or not the proxy is
            // enabled.
            SetProxyInfo();
            SetEnabledStateOfProxyElements();
            currentPageShowing = EnuSettingsPage.Settings;
        }
        else
        {
            buttonSettings.ChangeSelection(true);
        }
    }

    /// <summary>
    /// Email and proxy changes are written only on leaving this page. The gradient afterward
    /// depends on whether the profile panel is still open.
    /// </summary>
    public void OnHideSettingsClicked()
    {
        if (settingsSettings && settingsSettings.activeSelf)
        {
            // Email and proxy changes are saved on leaving, but only while logged in.
            if (SocialManager.IsLoggedIn) //1.2.51
            {
                // The result is not used, so a badly formatted address just shows its popup while
                // the page still closes.
                SaveEmailAddress();
                if (proxyEnabledToggle.value)
                {
                    if (SocialManager.Instance._useWWW || SocialManager.Instance.m_bIsConnectedToInternet)
                    {
                        UpdateProxyDetails(gameObject);
                    }
                }
            }

            settingsSettings.SetActive(false);
            if (profileMasterPanel.activeSelf)
            {
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = new Color(0.68235295f, 0.87058824f, 0.8745098f);
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = new Color(0.49803922f, 0.8392157f, 0.827451f);
            }
            else
            {
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = new Color(0.5058824f, 0.78039217f, 0.77254903f);
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = new Color(0.0627451f, 0.68235296f, 0.65882355f);
            }
        }
    }

    /// <summary>
    /// The camera moves to the help pose at size 120 and the question popup opens through
    /// OnQuestionButtonPressed.
    /// </summary>
    public void OnShowQuestionClicked()
    {
        SocialManager.Instance.LogAnalyticsEvent("Question", "Pressed question button", SocialManager.Instance.m_nUserID + ", " + SocialManager.Instance.m_sUsername);
        if (!questionSettings.activeSelf)
        {
            questionSettings.SetActive(true);
            OnQuestionButtonPressed(true);
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformHelp.position;
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformHelp.rotation;
            ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 120;
            currentPageShowing = EnuSettingsPage.Question;
        }
        else
        {
            buttonQuestion.ChangeSelection(true);
        }
    }

    public void OnHideQuestionClicked()
    {
        questionSettings.SetActive(false);
        OnQuestionButtonPressed(false);
    }

    /// <summary>
    /// When offline, no request is made and the stats keep their previous values.
    /// </summary>
    public void SetUserInfoInProfileSettings()
    {
        if (SocialManager.IsConnectedToInternet)
        {            
            SocialManager.Instance.GetUserInfo(SocialManager.Instance.m_nUserID, HandleSocialEvents.Instance.gameObject);
        }
    }

    public void FillUserData(int nComment, int nDownloads, int nViews, int nLikes, int nFollowers)
    {
        commentLabel.text = nComment.ToString();
        downloadsLabel.text = nDownloads.ToString();
        viewsLabel.text = nViews.ToString();
        likesLabel.text = nLikes.ToString();
        followsLabel.text = nFollowers.ToString();
    }
    #endregion
    #region WebView section
    /// <summary>
    /// Only one web loading indicator exists at a time. Further calls return while one is showing.
    /// </summary>
    public void ShowWebLoadingIndicator()
    {
        if (webLoadingIndicator == null)
        {
            webLoadingIndicator = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject).GetComponent<LoadingIndicator>();
            webLoadingIndicator.background.enabled = false;
            webLoadingIndicator.SetSize(buttonLogout.transform.localScale);
            webLoadingIndicator.transform.parent = buttonLogout.transform.parent;
            // The indicator is positioned in the logout button's space, then moved under the
            // popups camera.
            webLoadingIndicator.transform.localPosition = buttonLogout.transform.localPosition + new Vector3(10, 10, 0);
            // Setting Transform.parent keeps world position, so the indicator stays at the spot
            // beside the logout button after moving under the popups camera.
            webLoadingIndicator.transform.parent = ReferenceManagerSplash.Instance.popupsCamera.transform;
        }
    }

    public void HideWebLoadingIndicator()
    {
        if (webLoadingIndicator)
        {
            webLoadingIndicator.DeleteMe();
            webLoadingIndicator = null;
        }
    }

    /// <summary>
    /// This is ignored when the web view object is inactive. currentPageShowing is left unchanged,
    /// so HideWebView can reopen the profile panel later.
    /// </summary>
    public void ShowWebView(string url)
    {
        if (!ReferenceManagerStart.Instance.webView.gameObject.activeSelf)
            return;

        ReferenceManagerStart.Instance.webView.SetUrl(url);
        ReferenceManagerStart.Instance.webView.SetVisibility(true);
        colliderBehindWebView.SetActive(true);
        ShowWebLoadingIndicator();

        LoginRegistationManagerNew.Instance.backButton.SetActive(true);

        if (UICamera.selectedObject != null)
        {
            UIInput temp = UICamera.selectedObject.GetComponent<UIInput>();
            if (temp != null)
            {
                temp.isSelected = false;
            }
        }

        if (profileMasterPanel.activeSelf)
        {
            profileMasterPanel.SetActive(false);
        }

        ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);

        // The profile button is hidden and its collider disabled while the web page is showing.
        UpdateProfileButton(false, false);
    }

    /// <summary>
    /// This is ignored when the web view object is inactive. It hides the page and its loading
    /// indicator and brings back the home camera.
    /// </summary>
    public void HideWebView(bool showProfileButton = true)
    {
        Debug.Log("HideWebView " + showProfileButton);
        if (!ReferenceManagerStart.Instance.webView.gameObject.activeSelf)
            return;
        ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = true;
        ReferenceManagerStart.Instance.webView.SetVisibility(false);
        colliderBehindWebView.SetActive(false);
        HideWebLoadingIndicator();

        LoginRegistationManagerNew.Instance.backButton.SetActive(false);

        // The profile panel returns only if a settings page was showing before the web view
        // opened.
        if (currentPageShowing != EnuSettingsPage.None)
        {
            profileMasterPanel.SetActive(true);
        }

        // The login camera is restored before the profile button is updated, so during login
        // UpdateProfileButton keeps the button hidden.
        if (LoginRegistationManagerNew.Instance.inLoginProcess)
        {
            ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);
        }

        // showProfileButton decides both visibility and the collider. The login and web view
        // checks inside UpdateProfileButton can still hide the button.
        UpdateProfileButton(showProfileButton, showProfileButton, true);
    }
    #endregion
}
