using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using ArabicSupport;
using SmartLocalization;

public class DesignManager : MonoBehaviour
{
    /// <summary>
    /// Text of the search whose results are on screen. ConfigureGalleryForSearch sets it and
    /// UpdateDesignButtons clears it. ConfigureGalleryOnlineState re-applies the curator caption
    /// for it whenever it is non-empty and the device is online.
    /// </summary>
    public string currentResultsForText = string.Empty;
    public UIButton endGroupButton;
    public GameObject browserItemTemplate;
    public GameObject gridPanel;
    public UILabel backButtonLabel;
    public GameObject galleryRoot;
    public GameObject selectedGalleryItemRoot;
    public Renderer sphereRenderer;
   
    public GameObject buyDesignControls;
    public UILabel buyDesignLabel;
    public GameObject buyDesignCuratorPrefab;   
    /// <summary>
    /// Scene instance of buyDesignCuratorPrefab. ShowBuyDesignControls creates it on first use, and
    /// HideBuyDesignControls destroys it, either at once or when its slide-off tween ends, so the
    /// next show creates a fresh one.
    /// </summary>
    GameObject _buyDesignCurator;   
    public Transform curatorOnscreenTransform;
    public Transform curatorOffscreenTransform;
    public float buyDesignCuratorScale;

    public GameObject searchSortOptions;
    public GameObject searchScopeOptions;
    public GameObject searchCompetitionOptions;
    /// <summary>
    /// Local x positions of the World, School and Class scope buttons, read once in Awake in that
    /// order. SetVisibleGallerySortButtons reuses them as slots so that visible buttons pack to the
    /// left; under a School policy, School takes slot 0 and Class slot 1 while World is hidden.
    /// </summary>
    private float[] scopelocalXPositions;

    //gallery buttons
    public UIButtonSelectable buttonGallery;
    public UIButtonSelectable buttonMyDesigns;
    public UIButtonSelectable buttonLikedDesigns;
    public UIButtonSelectable buttonModuleDesigns; //can use this one for curator
    public UIButtonSelectable buttonOtherUsersDesigns;

    public UIButtonSelectable buttonFeaturedDesigns;

    //sort buttons
    public UIButtonSelectable buttonHot;
    public UIButtonSelectable buttonTop;
    public UIButtonSelectable buttonNewest;
    
    //scope buttons
    public UIButtonSelectable buttonWorld;
    public UIButtonSelectable buttonSchool;
    public UIButtonSelectable buttonClass;

    //competition sort buttons
    public UIButtonSelectable buttonHallOfFame;
    public UIButtonSelectable buttonCurrentEntries;
    
    public UIButton buttonSearch;
    public GameObject[] objectsToTweenOnStart;

    public GameObject[] objectsToDisableForMyDesigns;
    public GameObject buttonClearResultsObject;
    public UILabel offlineLabel;

    //Data members...
    public List<DesignInfo> ownedDesigns = new List<DesignInfo>();

    /// <summary>
    /// Gallery search results kept by position: the design at list index i belongs to gallery index
    /// i. AddSearchResults can leave null placeholders when a later page arrives before an earlier
    /// one, so every reader skips null entries.
    /// </summary>
    public List<DesignInfo> searchedDesigns = new List<DesignInfo>();
    /// <summary>
    /// Designs whose details were opened. AddPreviewedDesign and AddSearchResults replace entries
    /// with the same globalUID, so each design appears at most once and the newest object wins.
    /// </summary>
    public List<DesignInfo> previewedDesigns = new List<DesignInfo>();

    //Normal or Hero modules
    [HideInInspector]
    public int currentModuleTypeSelected = -1;

    /// <summary>
    /// Module of the current gallery or editor session. Start and ClearDesigns set it to Normal.
    /// Competition switches the sort bar layout and search text in ChangeGallery, and Curator
    /// changes routing in LeaveEditor and the designs shown offline.
    /// </summary>
    [HideInInspector]
    public EnuDesignType currentModule = EnuDesignType.NoModule;

    /// <summary>
    /// Set only from outside the code shown here; nothing below reads it.
    /// </summary>
    [HideInInspector]
    public GameObject currentModuleButtonSelected = null;

    /// <summary>
    /// True when a module filter is active; FilterGalleryByModule keeps it equal to
    /// currentModuleTypeSelected != -1, so -1 always means no filter.
    /// </summary>
    [HideInInspector]
    public bool isModuleSelected = false;

    /// <summary>
    /// True while another user's designs are shown. ChangeGallery sets it, and OnChangeLanguage
    /// then leaves the back-button label as it is.
    /// </summary>
    [HideInInspector]
    public bool isOtherUserDesigns = false;

    public int currentModulePopupIndex = 2;

    public SpeechBubble curatorSpeechBubble;
    /// <summary>
    /// Tab order walked by SelectNextGallery and SelectPreviousGallery. Inactive tabs are skipped,
    /// and the walk wraps from one end to the other.
    /// </summary>
    public UIButtonSelectable[] galleryTabsInOrder;

    //Offline gallery item
    public GameObject offlineGalleryItem;

    //buttons to disable for curator when a gallery item is selected
    public GameObject[] selectedGalleryItemsToDisableForCurator;

    [HideInInspector]
    public UIButtonSelectable currentGallery = null; //the gallery currently being shown
    [HideInInspector]
    public UIButtonSelectable previousGallery = null; //the gallery most recently shown - allows us to determine if cutome search has been made since coming back to a gallery

    //the string of search options we used last time the same gallery was shown (assuming it was a search)
    [HideInInspector]
    public string searchOptionsWhenSwitchingGalleries = string.Empty;

    /// <summary>
    /// Read and reset by LeaveEditor to decide whether to return straight to the selected gallery
    /// item; GoToEditor clears it for new designs.
    /// </summary>
    [HideInInspector]
    public bool designFromGallery = false;
    
    /// <summary>
    /// Cache of designs evicted from the other lists, paired with recentlyUsedDesignKeys.
    /// ClearDesignDictionary appends cleared designs here and trims the oldest key once
    /// PerfManager.maxCachedDesigns is reached; GetDesign moves a cache hit to the newest end.
    /// </summary>
    public List<DesignInfo> recentlyUsedDesigns = new List<DesignInfo>();

    /// <summary>
    /// Cache order for recentlyUsedDesigns by globalUID, oldest at First. Eviction always takes
    /// First, and GetDesign re-adds a key at Last when it is used.
    /// </summary>
    public LinkedList<string> recentlyUsedDesignKeys = new LinkedList<string>();

    /// <summary>
    /// Every ShowDesigns enumerator started through StartShowDesigns. ChangeGallery stops them all
    /// and clears this list, so an earlier gallery's coroutine cannot write into the freshly reset
    /// grid.
    /// </summary>
    private List<IEnumerator> _showDesignsIEnumerators = new List<IEnumerator>();

    [HideInInspector]
    public List<GameObject> browserItemList = new List<GameObject>();
    public GameObject menuButtons;
    /// <summary>
    /// Scratch list that MakerAssets.LoadLocalDesigns fills while the LoadLocalDesigns coroutine
    /// waits; it is emptied before and after each load.
    /// </summary>
    [HideInInspector]
    public List<DesignInfo> localDesignList = new List<DesignInfo>();
    public GameObject createNewDesignInfoPanel;
    public UILabel createNewDesignInfoLabel;

    public GameObject buttonResultsCreate;
    public GameObject buttonResultsSearch;

    /// <summary>
    /// Set once any featured page has arrived; ClearFeaturedDesigns resets both featured flags.
    /// </summary>
    public bool featuredDesignsReceived = false;
    /// <summary>
    /// Set when a featured page comes back shorter than requested with no search text.
    /// OnGalleryEndReached then stops doing any work.
    /// </summary>
    public bool allFeaturedDesignsReceived = false;

    public int totalFeaturedDesigns = -1; //will stay -1 if doing a search, otherwise, will be set to the total current featured designs

    public List<DesignInfo> featuredDesigns = new List<DesignInfo>();

    [HideInInspector]
    public Vector2 locationForNewDesign = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
    [HideInInspector]
    public string actionForNewDesign = string.Empty;
    /// <summary>
    /// Search-options string recorded at the end of each ChangeGallery. When the user then moves
    /// online to My Designs, it is copied into searchOptionsWhenSwitchingGalleries so returning to
    /// the old gallery can reuse searchedDesigns.
    /// </summary>
    private string previousSearchOptions = string.Empty;

    /// <summary>
    /// Assigned in Awake. Many methods write Instance.field, which refers to this same object once
    /// Awake has run.
    /// </summary>
    public static DesignManager Instance;

    /// <summary>
    /// Wrap-grid item currently selected; SetCurrentGalleryItem keeps it and selectedDesign in
    /// step.
    /// </summary>
    [HideInInspector]
    public GameObject selectedGalleryItem;
    [HideInInspector]
    public DesignInfo selectedDesign;

    public GameObject playbackPanelPrefab;
    public UIPanel mainHomeScreenPanel;

    public LoadingIndicator loadingIndicator;

    [HideInInspector]
    public bool isPreview = false;

    public Camera playbackCamera;
    public GameObject playbackDataParent;
    /// <summary>
    /// True while a ShowDesigns coroutine is between its start and the point where it hides the
    /// loading indicator.
    /// </summary>
    private bool isCoroutineRunning = false;

    public GameObject mapNavPopup;
    public GameObject prefabImageTarget;
    public GameObject UIPanel3D;
    public GameObject UIPanelDoodler;
    public GameObject UIPanelVoxel;
    public GameObject UIPanelGears;
    public UniflowGallery uniflowGallery;

    [HideInInspector]
    public bool duplicatedOthersDesign = false;

    /// <summary>
    /// Set by LeaveEditor before it saves a never-saved design. When LeaveEditor runs again after
    /// the save, it sends the user to My Designs with the new design shown, then clears this flag.
    /// </summary>
    public bool creatingNewDesign = false;
    /// <summary>
    /// True when the last LeaveEditor call started a silent save and returned before tearing down
    /// the editor.
    /// </summary>
    public bool savingDesignInLeaveEditor = false;

    [HideInInspector]
    public bool needsScrollViewReset = false;
    
    /// <summary>
    /// Seconds per full turn of the complete-screen camera spin; iTween RotateBy with z = -1
    /// rotates one whole revolution per loop.
    /// </summary>
    public float cameraSpinSpeed = 20.0f;

    /// <summary>
    /// Lower and upper bounds, in base units, that SetBaseSize clamps width and depth to.
    /// </summary>
    public Vector2 minBaseSize = new Vector2(40f, 40f);
    public Vector2 maxBaseSize = new Vector2(150f, 150f);

    /// <summary>
    /// True while StartRotateEditorShapesCamera has the editor camera parented to the spinning
    /// pivot. LeaveEditor checks it to undo a spin that never ended.
    /// </summary>
    public bool completeRotationActive = false;
    /// <summary>
    /// Camera rotation, position and parent saved by StartRotateEditorShapesCamera and restored by
    /// StopRotatingEditorShapesCamera.
    /// </summary>
    private Quaternion _origCameraRotation;
    private Vector3 _origCameraPosition;
    private Transform _shapesCameraParent;
    private GameObject _rotationParent;
    private Coroutine videoCaptureCoroutine;

    /// <summary>
    /// Colour settings restored by ResetCurrentColor when the colour picker is cancelled. They are
    /// assigned outside the code shown.
    /// </summary>
    [HideInInspector]
    public Color origColor;
    [HideInInspector]
    public float origMetallic;
    [HideInInspector]
    public float origSmoothness;
    [HideInInspector]
    public float origNormal;

    private int sTime;
    
    /// <summary>
    /// Recycled NGUI grid of BrowserItemClick children. Its onInitializeItem callback is
    /// GalleryItemWrapped, hooked in Awake, and maxIndex and minContent bound how far it scrolls.
    /// </summary>
    public UIWrapContent wrapContent;
    
	// Use this for initialization
	void Awake () 
    {
        // In either of these two scenes without a splash reference manager, the object removes
        // itself before it can become Instance. Start makes the same test and returns, so nothing
        // below runs in that case.
        if((ReferenceManagerSplash.Instance == null) && (Application.loadedLevelName == "Maker3DStart" || Application.loadedLevelName == "Maker3DEditor"))
        {
	        Destroy(this.gameObject);
            return;
        }

        Instance = this;

        selectedDesign = null;
        // Home positions of three gallery tab buttons, saved before any layout code moves them.
        originalAllButtonPosition = buttonGallery.transform.localPosition;
        originalLikedButtonPosition = buttonLikedDesigns.transform.localPosition;
        originalMineButtonPosition = buttonMyDesigns.transform.localPosition;
        // From here on, every row the wrap grid recycles is routed to GalleryItemWrapped.
        wrapContent.onInitializeItem += GalleryItemWrapped;
        // Order matters: World, School, Class become slots 0, 1, 2 for
        // SetVisibleGallerySortButtons.
        scopelocalXPositions = new float[] { buttonWorld.transform.localPosition.x, buttonSchool.transform.localPosition.x, buttonClass.transform.localPosition.x };

    }
    
    /// <summary>
    /// First and last gallery index covered by the wrap rows on screen. GalleryItemWrapped slides
    /// this window by columnCount as rows wrap, ResetGallery sets it to 0..nLimit, and
    /// AddSearchResults only redraws pages that overlap it.
    /// </summary>
    public int currentGalleryStartIndex = 0;
    public int currentGalleryEndIndex = 16;

    private int _currentDesignIndex = 0;

    /// <summary>
    /// Debounce flag for OnGalleryEndReached, held true for one second by OnGalleryEndReachedDelay.
    /// </summary>
    private bool _galleryEndReachedRunning = false;

    void Start()
    {
        if((ReferenceManagerSplash.Instance == null) && (Application.loadedLevelName == "Maker3DStart" || Application.loadedLevelName == "Maker3DEditor"))
        {
            return;
        }
        
        // Fresh gallery state: no gallery, no module filter, Normal module.
        currentGallery = null;
        isModuleSelected = false;
        currentModuleTypeSelected = -1;
        currentModule = EnuDesignType.Normal;

        // The My Designs tab object is replaced by the one UserSettings owns. Every later
        // comparison of currentGallery or isSelected therefore uses that button.
        buttonMyDesigns = UserSettings.Instance.buttonMyDesigns;
        
        selectedGalleryItemRoot.SetActive(false);
        // Baseline search options, so that the first ChangeGallery has something to compare
        // against before deciding whether cached results are reusable.
        searchOptionsWhenSwitchingGalleries = Search.Instance.GetCurrentSearchOptions(false);

        // Language tracking is wired only for the application value tested here; OnDestroy removes
        // the handler if a LanguageManager still exists.
        if(SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            LanguageManager lm = LanguageManager.Instance;
            lm.OnChangeLanguage += OnChangeLanguage;

            // Called once by hand so labels match the language already loaded.
            OnChangeLanguage(lm);
        }
        
        foreach(GameObject go in objectsToTweenOnStart)
        {
            // Each listed object turns one full revolution about z every 7 seconds, looping
            // without end.
            iTween.RotateBy(go, iTween.Hash("z", -1.0f, "time", 7.0f, "easetype", "linear", "looptype", "loop"));
        }
    }

    void Update()
    {
    }

    int _globalMissedDesignsCount = 0;   

    public void FetchFeaturedDesigns()
    {
    }

    void OnDestroy()
    {
        if(LanguageManager.HasInstance)
        {
            LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
        }
    }

    /// <summary>
    /// Re-localises the gallery chrome. The empty-state text is rebuilt from whether the wrap grid
    /// has active children, the sort and scope bars are laid out again, and the back-button label
    /// follows the current tab.
    /// </summary>
    void OnChangeLanguage(LanguageManager thisLanguageManager)
    {
        FinishChangingTheGallery(wrapContent.GetActiveChildCount() > 0);

        // This also clears currentResultsForText and, in a competition, selects Current Entries
        // rather than Hall of Fame.
        UpdateDesignButtons(false);

        if(backButtonLabel)
        {
            // My Designs and Liked get their own labels; any other tab gets the all-designs label
            // unless another user's designs are shown, in which case the label is left untouched.
            if(currentGallery == buttonMyDesigns)
            {
                backButtonLabel.text = LanguageManager.Instance.GetTextValue("GalleryPanel2");
            }
            else if(currentGallery == buttonLikedDesigns)
            {
                backButtonLabel.text = LanguageManager.Instance.GetTextValue("GalleryPanel1");
            }
            else if(!isOtherUserDesigns)
            {
                backButtonLabel.text = LanguageManager.Instance.GetTextValue("GalleryPanel15");
            }

            // For the fa-IR culture the label is run through ArabicFixer after it is set;
            // ChangeGallery and FinishChangingTheGallery do the same for their labels.
            if(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" && !isOtherUserDesigns)
            {
                backButtonLabel.text = ArabicFixer.Fix(backButtonLabel.text, false, false);
            }
        }
    }
    
    private int childIndex = 0;
    private bool currentlyResettingGallery = false;
    public GameObject heartParticlePrefab;

    public bool onlineLastGalleryChange = false;

    /// <summary>
    /// Moves to the next active tab after the current one, wrapping to index 0. With four tabs and
    /// the current one at index 3, i goes 4, reset to 0, then 1 and 2, and the first active
    /// non-null tab is chosen.
    /// </summary>
    public void SelectNextGallery()
    {
        // The stop condition re-reads the current index every pass, so the walk ends on returning
        // to the starting tab if no other tab is active.
        for(int i=GetIndexOfCurrentGallery()+1;i!=GetIndexOfCurrentGallery();i++)
        {
            if(i>=galleryTabsInOrder.Length) i = 0;

            if(galleryTabsInOrder[i] != null && galleryTabsInOrder[i].gameObject.activeSelf)
            {
                ChangeGallery(galleryTabsInOrder[i],true);
                break;
            }
        }
    }

    /// <summary>
    /// Mirror of SelectNextGallery going backwards. With four tabs and the current at 0, it checks
    /// 3, 2, then 1, and opens the first active one.
    /// </summary>
    public void SelectPreviousGallery()
    {
        int currentGalleryIndex = GetIndexOfCurrentGallery();

        int i=currentGalleryIndex-1;
        while(true)
        {
            if(i<0) i = galleryTabsInOrder.Length-1;
            
            if(galleryTabsInOrder[i].gameObject.activeSelf)
            {
                ChangeGallery(galleryTabsInOrder[i], true);
                break;
            }
            i--;
        }
    }

    /// <summary>
    /// Position of currentGallery in galleryTabsInOrder, or -1 when currentGallery is null or not
    /// in the array.
    /// </summary>
    int GetIndexOfCurrentGallery()
    {
        return System.Array.IndexOf(galleryTabsInOrder, currentGallery);
    }

    private Vector3 originalFeaturedButtonPosition;
    private Vector3 originalMineButtonPosition;
    private Vector3 originalLikedButtonPosition;
    private Vector3 originalAllButtonPosition;

    /// <summary>
    /// Shows the scope buttons allowed by the viewing policy and moves the sort buttons beside
    /// them. Policies not listed leave the layout as it was.
    /// </summary>
    public void SetVisibleGallerySortButtons(EnuPolicyScope viewingPolicy)
    {
        // Class scope, or a user with codeID 0, gets no scope choice at all, so the sort bar
        // slides left to x = 60.
        if(viewingPolicy == EnuPolicyScope.Class || UserSettings.Instance.codeID == 0)
        {
            searchScopeOptions.SetActive(false);
            searchSortOptions.transform.localPosition = new Vector3(60,0,0);
        }
        else if(viewingPolicy == EnuPolicyScope.School)
        {
            // School scope hides World and shifts School and Class into the first two saved slots
            // so no gap is left.
            buttonWorld.gameObject.SetActive(false);
            buttonSchool.gameObject.SetActive(true);
            buttonClass.gameObject.SetActive(true);
            searchScopeOptions.SetActive(true);
            searchSortOptions.transform.localPosition = new Vector3(344,0,0);
            buttonSchool.transform.localPosition = new Vector2(scopelocalXPositions[0], buttonSchool.transform.localPosition.y);
            buttonClass.transform.localPosition = new Vector2(scopelocalXPositions[1], buttonClass.transform.localPosition.y);
        }
        else if(viewingPolicy == EnuPolicyScope.AllSchools || viewingPolicy == EnuPolicyScope.Worldwide)
        {
            buttonWorld.gameObject.SetActive(true);
            buttonSchool.gameObject.SetActive(true);
            buttonClass.gameObject.SetActive(true);
            searchScopeOptions.SetActive(true);
            searchSortOptions.transform.localPosition = new Vector3(344,0,0);
            buttonWorld.transform.localPosition = new Vector2(scopelocalXPositions[0], buttonWorld.transform.localPosition.y);
            buttonSchool.transform.localPosition = new Vector2(scopelocalXPositions[1], buttonSchool.transform.localPosition.y);
            buttonClass.transform.localPosition = new Vector2(scopelocalXPositions[2], buttonClass.transform.localPosition.y);
        }
    }

    /// <summary>
    /// Chooses between the competition bar and the normal sort/scope bar from currentModule.
    /// hallOfFame only matters for competitions, where it picks which of the two entry toggles is
    /// selected.
    /// </summary>
    public void UpdateDesignButtons(bool hallOfFame = false)
    {
        //competitions are actually a special kind of module, so we need to check to see if the competition options should be visible
        if(currentModule == EnuDesignType.Competition)
        {
            searchScopeOptions.SetActive(false);
            searchSortOptions.transform.localPosition = new Vector3(260,0,0);
            searchCompetitionOptions.SetActive(true);
            if (hallOfFame)
            {
                buttonHallOfFame.ChangeSelection(true);
                buttonCurrentEntries.ChangeSelection(false);
            }
            else
            {
                buttonCurrentEntries.ChangeSelection(true);
                buttonHallOfFame.ChangeSelection(false);
            }
        }
        else
        {
            searchScopeOptions.SetActive(true);
            searchSortOptions.SetActive(true);
            searchCompetitionOptions.SetActive(false);
        }

        // For non-competition modules the policy can still hide the scope buttons that the branch
        // above just re-enabled.
        if(currentModule != EnuDesignType.Competition)
        {
            SetVisibleGallerySortButtons(SocialManager.Instance.m_eViewingPolicy);
        }
        
        // Forgets the previous search caption, so ConfigureGalleryOnlineState will not restore it.
        currentResultsForText = string.Empty;
    }

    /// <summary>
    /// Shows the search caption in the curator bubble and reveals the clear-results button.
    /// GalleryItemWrapped and ChangeGallery also read the active state of that button as "a search
    /// is on screen".
    /// </summary>
    public void ConfigureGalleryForSearch(string sInputText)
    {
        currentResultsForText = sInputText;

        string curatorText = sInputText;
 
        // sInputText must be non-empty, since its first character is read without a length check.
        // Only texts starting with '_' get the special competition and challenge captions.
        if(sInputText[0] == '_')
        {
            // When the search value includes 'cid' it is a call to get entries for a competition
            if(sInputText.Contains("cid") == true)
            {
                curatorText = LanguageManager.Instance.GetTextValue("SearchCompetition");
            }
            //When the search value contains challenge it is a teacher challenge!
            else if(sInputText.Contains("_challenge") == true)
            {
                // "_challenge" is 10 characters long, so the remainder is parsed as the challenge
                // id: "_challenge42" gives 42. A non-numeric remainder makes int.Parse throw, and
                // the id must exist in ChallengeManager for title to be read.
                int nChallengeId = int.Parse(sInputText.Substring(10));
                Challenge teacherChallenge = ChallengeManager.Instance.GetChallengeById(nChallengeId);
                curatorText = teacherChallenge.title;
            }
        }

        curatorSpeechBubble.SaySomething("Search", curatorText);

        buttonClearResultsObject.SetActive(true);
    }

    /// <summary>
    /// Re-applies the search caption when online and toggles the offline label. Offline, both the
    /// scope and sort bars are hidden, since they only shape server searches.
    /// </summary>
    public void ConfigureGalleryOnlineState()
    {
        if(SocialManager.IsConnectedToInternet && currentResultsForText != string.Empty)
        {
            ConfigureGalleryForSearch(currentResultsForText);
        }

        offlineLabel.gameObject.SetActive(!SocialManager.IsConnectedToInternet);

        if(!SocialManager.IsConnectedToInternet)
        {
            searchScopeOptions.SetActive(false);
            searchSortOptions.SetActive(false);
        }
    }

    /// <summary>
    /// Linear scan by globalUID that skips null placeholders. ListContainsDesign,
    /// GetIndexOfDesignInList and GetDesignInfoFromList all return on the first match, so
    /// duplicates beyond it are never seen.
    /// </summary>
    public bool ListContainsDesign(List<DesignInfo> listToSearch, string designId)
    {
        foreach(DesignInfo designInfo in listToSearch)
        {
            if(designInfo == null) continue;
            
            if(designInfo.globalUID == designId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Index of the first entry with this globalUID, or -1. Callers usually check
    /// ListContainsDesign first and then index the list with this result.
    /// </summary>
    public int GetIndexOfDesignInList(List<DesignInfo> listToSearch, string designId)
    {
        for(int i=0;i<listToSearch.Count;i++)
        {
            DesignInfo designInfo = listToSearch[i];
            
            if(designInfo == null) continue;
            
            if(designInfo.globalUID == designId)
            {
                return i;
            }
        }

        return -1;
    }

    public DesignInfo GetDesignInfoFromList(List<DesignInfo> listToSearch, string designId)
    {
        foreach(DesignInfo designInfo in listToSearch)
        {
            if(designInfo == null) continue;
            
            if(designInfo.globalUID == designId)
            {
                return designInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Keeps the selected design's textures when memory is short, since the selected item may still
    /// be on screen.
    /// </summary>
    public void ClearSearchedDesigns()
    {
        ClearDesignDictionary(searchedDesigns, true);
    }

    /// <summary>
    /// The received flags are reset along with the list, so the next featured page is counted from
    /// scratch by UpdateFeaturedDesigns.
    /// </summary>
    public void ClearFeaturedDesigns()
    {
        ClearDesignDictionary(featuredDesigns, true);

        featuredDesignsReceived = false;
        allFeaturedDesignsReceived = false;
    }

    /// <summary>
    /// Empties designs, deciding what happens to each design first. On a low-memory device or
    /// state, textures are destroyed, optionally sparing selectedDesign; otherwise each design
    /// moves into the recently-used cache.
    /// </summary>
    private void ClearDesignDictionary(List<DesignInfo> designs, bool keepSelectedDesign = false)
    {
        if(PerfManager.Instance != null && (PerfManager.Instance.IsLowMemoryDevice()|| PerfManager.Instance.IsInLowMemoryState()))
        {
            foreach(DesignInfo designInfo in designs)
            {
                if(designInfo != null)
                {
                    if(!keepSelectedDesign || designInfo != selectedDesign)
                    {
                        designInfo.DestroyTextures(false);
                    }
                }
            }
        }
        else
        {
            // Clearing the cache itself skips the loop, because the loop adds to and removes from
            // recentlyUsedDesigns while enumerating designs; the cached designs are simply
            // dropped, keeping their textures.
            if(designs != recentlyUsedDesigns)
            {
                foreach(DesignInfo designInfo in designs)
                {
                    if(designInfo == null) continue;
                    
                    // A design already in the cache is taken out first, so re-adding it below
                    // moves it to the newest end instead of duplicating it.
                    recentlyUsedDesigns.Remove(designInfo);

                    if(recentlyUsedDesignKeys.Contains(designInfo.globalUID))
                    {
                        recentlyUsedDesignKeys.Remove(designInfo.globalUID);
                    }

                    // Keeps the cache within maxCachedDesigns by evicting the oldest key before
                    // each add. With a limit of 3 and keys [a, b, c], clearing d evicts a
                    // (destroying a's textures) and leaves [b, c, d]; a key whose design is no
                    // longer cached is simply dropped.
                    if(recentlyUsedDesignKeys.Count >= PerfManager.Instance.maxCachedDesigns)
                    {
                        if(ListContainsDesign(recentlyUsedDesigns, recentlyUsedDesignKeys.First.Value))
                        {
                            DesignInfo designInfoToRemove = recentlyUsedDesigns[GetIndexOfDesignInList(recentlyUsedDesigns, recentlyUsedDesignKeys.First.Value)];
                            designInfoToRemove.DestroyTextures(false);

                            recentlyUsedDesigns.RemoveAt(GetIndexOfDesignInList(recentlyUsedDesigns, recentlyUsedDesignKeys.First.Value));                            
                            recentlyUsedDesignKeys.RemoveFirst();                            
                        }
                        else
                        {
                            recentlyUsedDesignKeys.RemoveFirst();
                        }
                    }

                    recentlyUsedDesigns.Add(designInfo);
                    recentlyUsedDesignKeys.AddLast(designInfo.globalUID);
                }
            }
        }

        // designs is emptied on every path.
        designs.Clear();
    }
    
    /// <summary>
    /// Full reset of gallery data and gallery state. The cache is cleared last because the earlier
    /// calls push their designs into it; clearing it last drops those too.
    /// </summary>
    public void ClearDesigns()
    {
        ClearDesignDictionary(ownedDesigns);
        ClearDesignDictionary(searchedDesigns);
        ClearDesignDictionary(previewedDesigns);
        ClearFeaturedDesigns();
        ClearDesignDictionary(recentlyUsedDesigns);

        currentGallery = null;
        previousGallery = null;
        currentModule = EnuDesignType.Normal;
        isModuleSelected = false;
        currentModuleTypeSelected = -1;

        ResetGallery();
    }
    
    /// <summary>
    /// The gallery's module filter: only designs of that type (an EnuDesignType value, -1 for all)
    /// are searched for, or shown of the user's own.
    /// </summary>
    public void FilterGalleryByModule(int designType)
    {
        // Stores the filter, then reopens the current gallery (or the main gallery when none is
        // open) without clearing the search text, so the same search reruns with the new module.
        isModuleSelected = designType != -1;
        currentModuleTypeSelected = designType;
        ChangeGallery(currentGallery != null ? currentGallery : buttonGallery, false);
    }

    /// <summary>
    /// Called when the grid scrolls to its end. Further pages are requested by GalleryItemWrapped,
    /// so this method only rate-limits, logs analytics and warns when memory is low.
    /// </summary>
    public void OnGalleryEndReached()
    {
        if(_galleryEndReachedRunning)
        {
            return;
        }

        // Restarts the one-second window by name; calls that arrive inside the window return at
        // the top.
        StopCoroutine("OnGalleryEndReachedDelay");
        StartCoroutine("OnGalleryEndReachedDelay");

        // My Designs in the profile shows local data only, and a finished featured list has
        // nothing more to fetch.
        if(buttonMyDesigns.isSelected && UserSettings.Instance.profileMasterPanel.activeSelf)
        {
            return;
        }

        if(allFeaturedDesignsReceived)
        {
            return;
        }
        
        SocialManager.Instance.LogAnalyticsEvent("Gallery","Load more gallery results");

        // In a low-memory state, an info popup is shown unless another popup is already up, then
        // the method returns.
        if(PerfManager.Instance != null && PerfManager.Instance.IsInLowMemoryState())
        {
            if(PopupManager.Instance.CurrentPopup == null && PopupManager.Instance.currentMenuPopup == null)
            {
                if(SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle1"), lm.GetTextValue("PopupContent1"), lm.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Low memory", "Your device is running low on memory - no more search results can be retrieved.", "OK");
                }
                
            }
            
            return;
        }
    }

    /// <summary>
    /// Holds _galleryEndReachedRunning true for one second.
    /// </summary>
    IEnumerator OnGalleryEndReachedDelay()
    {
        _galleryEndReachedRunning = true;

        yield return new WaitForSeconds(1.0f);

        _galleryEndReachedRunning = false;
    }

    /// <summary>
    /// Looks a design up by globalUID in this order: owned, featured, searched, previewed, then the
    /// recently-used cache, returning the first hit or null. A cache hit also moves its key to the
    /// newest end so it is evicted last.
    /// </summary>
    public DesignInfo GetDesign(string id)
    {
        DesignInfo design = null;
        
        if(ListContainsDesign(ownedDesigns, id))
        {
            design = GetDesignInfoFromList(ownedDesigns, id);
        }
        else if(ListContainsDesign(featuredDesigns, id))
        {
            design = GetDesignInfoFromList(featuredDesigns, id);
        }
        else if(ListContainsDesign(searchedDesigns, id))
        {
            design = GetDesignInfoFromList(searchedDesigns, id);
        }
        else if(ListContainsDesign(previewedDesigns, id))
        {
            design = GetDesignInfoFromList(previewedDesigns, id);
        }
        else if(ListContainsDesign(recentlyUsedDesigns, id))
        {
            recentlyUsedDesignKeys.Remove(id);
            recentlyUsedDesignKeys.AddLast(id);
            design = GetDesignInfoFromList(recentlyUsedDesigns, id);
        }

        return design;
    }

    /// <summary>
    /// After login, takes over designs saved under no author or the default user, drops owned
    /// designs by other real users, and fixes the author of the design open in the editor. It does
    /// nothing while logged out.
    /// </summary>
    public void RecheckOwnedDesigns()
    {
        if(SocialManager.IsLoggedIn)
        {
            // Loops over a copy because ownedDesigns.Remove runs inside the loop.
            foreach(DesignInfo designInfo in new List<DesignInfo>(ownedDesigns))
            {
                // authorID 0, or the default user id while a different real user is logged in,
                // marks a design made before signing in: it is re-stamped with the current user
                // and its metadata saved.
                if(designInfo.authorID == 0 || (designInfo.authorID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID))
                {
                    designInfo.authorID = SocialManager.Instance.m_nUserID;
                    designInfo.authorName = SocialManager.Instance.m_sUsername;
                    designInfo.authorPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
                    designInfo.SaveMetadata();
                }
                else if(designInfo.authorID != SocialManager.Instance.m_nUserID && designInfo.authorID != SocialManager.Instance.m_nDefaultUserID)
                {
                    ownedDesigns.Remove(designInfo);
                }

                //make sure the buyerID for their owned designs is set back to zero
                designInfo.buyerID = 0;
            }

            //ensure the current design's authorID is correct (can happen if it's been saved before the user signs in and thus takes on the default user)
            if(ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                DesignInfo curDesign = ShapeManager.Instance.GetDesign();

                if(curDesign != null)
                {
                    if(curDesign.authorID == 0 || (curDesign.authorID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID))
                    {
                        curDesign.authorID = SocialManager.Instance.m_nUserID;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that loads designs from disk into localDesignList through MakerAssets and then
    /// merges them into ownedDesigns. A design is added only when absent and authored by the
    /// current user or the default user.
    /// </summary>
    public IEnumerator LoadLocalDesigns()
    {
        localDesignList.Clear();

        yield return StartCoroutine(MakerAssets.Instance.LoadLocalDesigns());
        
        foreach(DesignInfo designInfo in localDesignList)
        {
            if(!DesignInfo.ListContains(ownedDesigns, designInfo))
            {
                // With a real user id, orphaned designs (author 0 or the default user) are first
                // re-stamped to that user, so the ownership test below accepts them.
                if(SocialManager.Instance.m_nUserID != 0)
                {
                    if(designInfo.authorID == 0 || (designInfo.authorID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID))
                    {
                        designInfo.authorID = SocialManager.Instance.m_nUserID;
                        designInfo.authorName = SocialManager.Instance.m_sUsername;
                        designInfo.authorPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
                        
                        designInfo.SaveMetadata();
                    }
                }

                if(designInfo.authorID == SocialManager.Instance.m_nUserID || designInfo.authorID == SocialManager.Instance.m_nDefaultUserID)
                {
                    ownedDesigns.Add(designInfo);
                }
            }
        }
        
        localDesignList.Clear();
        
        // Clears the MakerAssets loading flag only after the merge, so code waiting on that flag
        // sees ownedDesigns complete.
        MakerAssets.Instance.isLoadingLocalDesigns = false;
    }

    /// <summary>
    /// Wrap-grid callback each time a child is recycled to a new row. It maps the child to a
    /// gallery index, fills it from the current source list, slides the visible index window, and
    /// on the first column of a row requests missing detail data or the next page of results.
    /// </summary>
    public void GalleryItemWrapped(GameObject galleryObject, int index, int realIndex, bool changingGallery)
    {
        if(galleryObject == null || wrapContent == null)
        {
            Debug.Log("GalleryItemWrapped with null galleryObject " + galleryObject + " or wrapContent " + wrapContent);
            return;
        }
        
        // realIndex is 0 or negative as rows go down. With columnCount 4, realIndex -3 and index
        // 6, indexInRow is 2 and childIndex is 3*4 + 2 = 14.
        int indexInRow = index % wrapContent.columnCount;
        childIndex = (-realIndex * wrapContent.columnCount) + indexInRow;

        BrowserItemClick browserItem = galleryObject.GetComponent<BrowserItemClick>();
        if(browserItem == null)
        {
            Debug.Log("GalleryItemWrapped with null browserItem");
            return;
        }

        // The index is set and the old contents cleared before any early return, so a recycled
        // child never shows the previous row's design.
        browserItem.galleryIndex = childIndex;
        browserItem.Clear(true);

        // During a gallery change only the clear is wanted; ShowDesigns fills the items
        // afterwards.
        if(changingGallery)
        {
            return;
        }

        bool gotItem = false;

        List<DesignInfo> savedItems = new List<DesignInfo>();
        // Offline, the source is the owned designs (My Designs) or MakerAssets' default designs,
        // trimmed to the selected module when a filter is active.
        if(!SocialManager.Instance.m_bIsConnectedToInternet)
        {
            savedItems.AddRange(currentGallery == buttonMyDesigns? GetFilteredOwnedDesigns() : MakerAssets.Instance.defaultDesigns);
            
            if(isModuleSelected)
            {
                for(int j = savedItems.Count-1; j >= 0; j--)
                {
                    if((int)savedItems[j].designType != currentModuleTypeSelected)
                    {
                        savedItems.RemoveAt(j);
                    }
                }
            }
        }
        
        // Source list: offline uses savedItems; the main, other-user and liked tabs, or any
        // visible search, use searchedDesigns; My Designs uses the filtered owned list; any other
        // tab gives null and the method stops.
        List<DesignInfo> listTemplate = !SocialManager.Instance.m_bIsConnectedToInternet? savedItems : (currentGallery == buttonGallery || currentGallery == buttonOtherUsersDesigns || currentGallery == buttonLikedDesigns || buttonClearResultsObject.gameObject.activeSelf)? searchedDesigns : (currentGallery == buttonMyDesigns)? GetFilteredOwnedDesigns() : null;

        if(listTemplate == null)
        {
            Debug.LogWarning("listTemplate is null in GalleryItemWrapped - aborting");
            return;
        }

        // A copy, so the lookups below use one snapshot even if the source list changes while
        // coroutines run.
        List<DesignInfo> SortedList = new List<DesignInfo>(listTemplate);

        if(!currentlyResettingGallery)
        {
            // Rows past the end of the data are only logged; the child stays cleared.
            if(childIndex >= SortedList.Count)
            {
                Debug.Log("Sorted list doesn't match list template - child index - " + childIndex + " list has " + SortedList.Count);
            }
            else if(childIndex >= 0)
            {
                if(SortedList[childIndex] != null)
                {
                    if(!browserItem.gameObject.activeSelf)
                    {
                        browserItem.gameObject.SetActive(true);
                    }

                    browserItem.SetDesignInfo(SortedList[childIndex]);
                    browserItem.RefreshDesignInfo();

                    // A cached thumbnail is shown at once. Otherwise, when online with a URL, the
                    // cover picture is fetched, passing galleryIndex so the reply can find this
                    // child even after it is recycled again.
                    Texture2D designTexture = SortedList[childIndex].GetThumbnailSnapshot();
                    if(designTexture != null)
                    {
                        browserItem.OnImageReceived();
                    }
                    else if(SortedList[childIndex].GetThumbnailSnapshot() == null && SortedList[childIndex].thumbnailUrl != string.Empty && SocialManager.IsConnectedToInternet)
                    {
                        StartCoroutine(
                            SocialManager.Instance.GetCoverPicture(
                                SortedList[childIndex], true, true, 
                                browserItem.gameObject,
                                string.Empty, browserItem.galleryIndex));
                    }
                    
                    gotItem = true;
                }
                else
                {
                    // A null slot is a placeholder left by AddSearchResults; the child stays empty
                    // until the real design arrives.
                    Debug.LogWarning("Trying to set gallery item with null designInfo in searchedList (probably filled with null because we received later results first)");
                    
                    for(int j=0;j<SortedList.Count;j++)
                    {
                        if(SortedList[j] == null)
                        {
                            Debug.Log("idx " + j + " - is null");
                        }
                    }
                }
            }
        }

        int firstGalleryIndexInRow = (-realIndex * wrapContent.columnCount);
        // The window moves once per row, on its first column. With columnCount 4 and window 0..16,
        // a row at realIndex -5 spans 20..23, so the end becomes 23 and the start 4; scrolling
        // back to row 0 sets the start to 0 and the end to 19.
        if(indexInRow == 0)
        {
            int lastGalleryIndexInRow = firstGalleryIndexInRow + wrapContent.columnCount - 1;

            if(firstGalleryIndexInRow < currentGalleryStartIndex)
            {
                currentGalleryStartIndex = firstGalleryIndexInRow;
                currentGalleryEndIndex -= wrapContent.columnCount;
            }
            else if(lastGalleryIndexInRow > currentGalleryEndIndex)
            {
                currentGalleryEndIndex = lastGalleryIndexInRow;
                currentGalleryStartIndex += wrapContent.columnCount;
            }
        }

        if(!currentlyResettingGallery)
        {
            // handle required additional data for the last row being set
            if(indexInRow == 0 && SocialManager.Instance.m_bIsConnectedToInternet)
            {
                // Collects up to columnCount designs in this row that lack full data, and requests
                // them in one batched call instead of one per item.
                List<string> incompleteDesignIds = new List<string>();
                
                for(int i=0;i<wrapContent.columnCount;i++)
                {
                    int itemIndex = childIndex + i;

                    if(SortedList.Count > itemIndex)
                    {
                        DesignInfo designInfoToCheck = SortedList[itemIndex];
                        if(designInfoToCheck != null && !designInfoToCheck.isAllDataLoaded)
                        {
                            incompleteDesignIds.Add(designInfoToCheck.globalUID);
                        }
                    }
                }

                if(incompleteDesignIds.Count > 0)
                {
                    SocialManager.Instance.GetAdditionalDesignInfo(incompleteDesignIds, HandleSocialEvents.Instance.gameObject);
                }
            }
            
            // handle getting more Gallery items
            if(indexInRow == 0 && SocialManager.Instance.m_bIsConnectedToInternet && !gotItem && (childIndex < thisGalleryCompleteItemCount || thisGalleryCompleteItemCount == -1))
            {
                // Asks for more results when the first column of a row is online and found no
                // design, and the total is unknown (-1) or not yet reached. The offset is the
                // first index of the last row: window end 23 with 4 columns gives 20.
                int lastColumnInRow = currentGalleryEndIndex - wrapContent.columnCount + 1;
                Search.Instance.OnSubmit(Search.Instance.sPreviousInputText, false, lastColumnInRow);
            }
            else if(!gotItem && thisGalleryCompleteItemCount != -1 && childIndex >= (thisGalleryCompleteItemCount-1))
            {
                // With a known total and no design found, an item at or beyond the last known
                // position is hidden.
                browserItem.gameObject.SetActive(false);
            }
        }
    }


    // Sorts the specified list with the current sort options
    public void SortWithCurrentSortOptions(ref List<DesignInfo> designsToSort)
    {
        // Sorts the list in place from Search's order and direction. "dates" uses creationDate,
        // "likes" uses likes, "hot" is always descending by hotScore, and any other order uses
        // CompareViews; "desc" swaps the comparison arguments. List.Sort is not stable, so ties
        // may swap.
        Debug.Log("sorting owned designs with options - " + Search.Instance.sCurrentOrderBy + " " + Search.Instance.sCurrentShowBy);

        if(Search.Instance.sCurrentOrderBy == "dates")
        {
            if(Search.Instance.sCurrentShowBy == "desc")
            {
                designsToSort.Sort((d1,d2)=>d2.creationDate.CompareTo(d1.creationDate));
            }
            else
            {
                designsToSort.Sort((d1,d2)=>d1.creationDate.CompareTo(d2.creationDate));
            }
        }
        else if(Search.Instance.sCurrentOrderBy == "likes")
        {
            if(Search.Instance.sCurrentShowBy == "desc")
            {
                designsToSort.Sort((d1,d2)=>d2.likes.CompareTo(d1.likes));
            }
            else
            {
                designsToSort.Sort((d1,d2)=>d1.likes.CompareTo(d2.likes));
            }
        }
        else if(Search.Instance.sCurrentOrderBy == "hot")
        {
            designsToSort.Sort((d1,d2)=>d2.hotScore.CompareTo(d1.hotScore));
        }
        else
        {
            if(Search.Instance.sCurrentShowBy == "desc")
            {
                designsToSort.Sort((d1,d2)=>d2.CompareViews(d1));
            }
            else
            {
                designsToSort.Sort((d1,d2)=>d1.CompareViews(d2));
            }
        }
    }

    /// <summary>
    /// Adds a newly saved design once and, if My Designs is open in the profile, rebuilds that
    /// gallery so it appears.
    /// </summary>
    public void AddNewOwnedDesign(DesignInfo canvasInfo)
    {
        if(!DesignInfo.ListContains(ownedDesigns, canvasInfo))
        {
            ownedDesigns.Add(canvasInfo);
        }
        
        if(buttonMyDesigns.isSelected && UserSettings.Instance.profileMasterPanel.activeSelf)
        {
            ChangeGallery(buttonMyDesigns);
        }
    }

    /// <summary>
    /// Puts canvasInfo in place of every older object with the same globalUID, in selectedDesign,
    /// ownedDesigns, searchedDesigns and previewedDesigns, so later actions work on the latest
    /// data. New designs are appended to previewedDesigns.
    /// </summary>
    public void AddPreviewedDesign(DesignInfo canvasInfo, bool addToGallery = true)
    {
        if(Instance.selectedDesign != null && Instance.selectedDesign.globalUID == canvasInfo.globalUID)
        {
            Instance.selectedDesign = canvasInfo;
        }

        if(ListContainsDesign(ownedDesigns, canvasInfo.globalUID))
        {
            ownedDesigns[GetIndexOfDesignInList(ownedDesigns, canvasInfo.globalUID)] = canvasInfo;
        }

        if(ListContainsDesign(searchedDesigns, canvasInfo.globalUID))
        {
            searchedDesigns[GetIndexOfDesignInList(searchedDesigns, canvasInfo.globalUID)] = canvasInfo;
        }

        if(ListContainsDesign(previewedDesigns, canvasInfo.globalUID))
        {
            previewedDesigns[GetIndexOfDesignInList(previewedDesigns, canvasInfo.globalUID)] = canvasInfo;
        }
        else
        {
            previewedDesigns.Add(canvasInfo);
        }
    }

    /// <summary>
    /// Asks the user to confirm; the popup calls DeleteDesignConfirmation on this GameObject with
    /// the answer.
    /// </summary>
    public void DeleteDesignByUserRequest()
    {
        if(SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            LanguageManager lm = LanguageManager.Instance;
            PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("DialogTitle7"), lm.GetTextValue("DialogContent8"), lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"), this.gameObject, "DeleteDesignConfirmation");    
        }
        else
        {
            PopupManager.Instance.ShowYesNoPopup("Delete design", "Are you sure? Deleting a design cannot be undone.", "YES", "NO", this.gameObject, "DeleteDesignConfirmation");    
        }
        
    }

    /// <summary>
    /// On confirmation, soft-deletes the design being edited, or else the selected one. It marks
    /// the design deleted, saves that locally and on the server where possible, clears the
    /// selection, and either leaves the editor or reruns the last search.
    /// </summary>
    public void DeleteDesignConfirmation(bool bConfirmed)
    {
        if(bConfirmed)
        {
            // When in shape editor, deleting will use the editor's design version
            DesignInfo designToDelete = ((ShapeManager.Instance != null) && ShapeManager.Instance.isEditorEnabled) ? ShapeManager.Instance.GetDesign() : selectedDesign;
            
            // mark as deleted since we don't actually delete it from database
            designToDelete.isDeleted = true;

            // Clears the resume target so a later "Resume" in GoToEditor cannot reopen the deleted
            // design.
            if(ShapeManager.Instance != null && ShapeManager.Instance.lastEditedDesignId == designToDelete.globalUID)
            {
                ShapeManager.Instance.lastEditedDesignId = string.Empty;
            }

            // Only owned designs are persisted; metadata is saved only when the design's data is
            // loaded, and the server is told only when logged in and online.
            if(DesignInfo.ListContains(ownedDesigns, designToDelete))
            {
                if(designToDelete.isDataLoaded)
                {
                    designToDelete.SaveMetadata();
                }

                if(SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
                {
                    SocialManager.Instance.DeleteLevel(designToDelete.globalUID, HandleSocialEvents.Instance.gameObject);
                }
                
                // Rebuilding My Designs drops the design at once, because GetFilteredOwnedDesigns
                // excludes deleted entries.
                ChangeGallery(buttonMyDesigns);
            }

            selectedGalleryItem = null;
            selectedDesign = null;
            HideSelectedGalleryItem(true);
            // The id is passed before anything else can replace it.
            ChallengeManager.Instance.RemoveDesignFromAnyChallenges(designToDelete.globalUID);

            //if you delete a design in the shapeeditor, the user should end up in the gallery a bit like leave editor
            if(ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                // Deleting from inside the editor empties the canvas and leaves the editor.
                ShapeManager.Instance.ClearCanvas(true);
                Instance.LeaveEditor();
            }
            else if(Instance.currentGallery == null)
            {
                // currentGallery is null after ClearGalleryItems, so the previous tab is restored
                // and its last search submitted again.
                Instance.currentGallery = Instance.previousGallery;
                Search.Instance.OnSubmit(Search.Instance.sPreviousInputText);
            }
        }
    }

    /// <summary>
    /// Count of owned designs that are not deleted and not Hero, the same set
    /// GetFilteredOwnedDesigns returns with no module filter.
    /// </summary>
    int GetOwnedDesignsCount()
    {
        int cnt = ownedDesigns.Where(s => s.isDeleted == false && s.designType != EnuDesignType.Hero).Count();

        return cnt;
    }

    /// <summary>
    /// Removes the object from the owned, searched, previewed and cache lists and has MakerAssets
    /// delete its canvas. featuredDesigns and recentlyUsedDesignKeys are left as they are.
    /// </summary>
    public void DeleteDesign(DesignInfo designToRemove)
    {
        ownedDesigns.Remove(designToRemove);
        
        searchedDesigns.Remove(designToRemove);

        previewedDesigns.Remove(designToRemove);

        recentlyUsedDesigns.Remove(designToRemove);

        MakerAssets.Instance.DeleteCanvas(designToRemove);
    }

    /// <summary>
    /// Starts an STL export of the selected design: viaApp shows an info popup and requests the
    /// mesh file; otherwise an e-mail input popup opens, typed Gears for gear designs and
    /// ModelArchive for the rest.
    /// </summary>
    public void SelectStlDownloadMethod(bool viaApp)
    {
        DesignInfo designToEmail = selectedDesign;

        if(viaApp)
        {
            LanguageManager lm = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleGettingStl"), lm.GetTextValue("PopupContentGettingStl"), lm.GetTextValue("ButtonOk"));     

            SocialManager.Instance.GetMeshFile(designToEmail.globalUID, false, false, true);
        }
        else
        {
            SocialManager.Instance.LogAnalyticsScreen("Export STL to email popup");
            PopupManager.Instance.ShowTextInputPopup((designToEmail.designType == EnuDesignType.Gears)? EnuTextInputPopupType.Gears : EnuTextInputPopupType.ModelArchive, PopupType.enter_email);
        }
    }

    /// <summary>
    /// Merges a page of featured results and shows them. With no search text and no module, only
    /// the newly added designs are shown; otherwise the full featured list is filtered by module or
    /// by title and tags.
    /// </summary>
    public void UpdateFeaturedDesigns(List<DesignInfo> searchResults, bool showResults = true, int startIndex = 0, EnuDesignType module = EnuDesignType.NoModule)
    {
        string searchString = Search.Instance.sPreviousInputText.ToLower();
        List<DesignInfo> newFeaturedDesigns = new List<DesignInfo>();

        if(searchResults != null)
        {
            foreach(DesignInfo designInfo in searchResults)
            {
                // Only designs not already held are appended, so a repeated page adds nothing and
                // shows nothing.
                if(!DesignInfo.ListContains(featuredDesigns, designInfo))
                {
                    newFeaturedDesigns.Add(designInfo);
                    featuredDesigns.Add(designInfo);
                }
            }

            featuredDesignsReceived = true;
            
            // The expected page size is nLimit for the first page and one row for later pages.
            // With nLimit 16, a first page of 10 and no search text marks the featured list
            // complete and ends the gallery at its size.
            int searchLimit = startIndex == 0 ? Search.Instance.nLimit : wrapContent.columnCount;
            if(searchResults.Count < searchLimit && searchString == string.Empty)
            {
                allFeaturedDesignsReceived = true;
                SetEndOfGallery(featuredDesigns.Count);
            }
        }
        
        if(showResults)
        {
            // A known featured total overrides the end set above.
            if(totalFeaturedDesigns != -1)
            {
                SetEndOfGallery(totalFeaturedDesigns);
            }

            if(searchString == string.Empty && module == EnuDesignType.NoModule)
            {
                // A null searchResults means a redraw of everything already held.
                StartShowDesigns(searchResults == null? featuredDesigns : newFeaturedDesigns, startIndex);
            }
            else
            {
                List<DesignInfo> resultsToShow;

                // A module with no search text shows every held featured design of that module,
                // starting at index 0.
                if(searchString == string.Empty && module != EnuDesignType.NoModule)
                {
                    resultsToShow = new List<DesignInfo>();

                    List<DesignInfo> listToSearch = new List<DesignInfo>(featuredDesigns);

                    foreach(DesignInfo designInfo in listToSearch)
                    {
                        if(designInfo.designType == module)
                        {
                            resultsToShow.Add(designInfo);
                        }
                    }                  

                    StartShowDesigns(resultsToShow);
                }
                else
                {
                    // Commas and spaces both split the lower-cased search into tokens. A design
                    // matches when its lower-cased title contains the whole search string, or when
                    // any tag text equals a token: "red car" matches a title "Red Car Racer" or a
                    // tag "car".
                    List<string> searchTags = new List<string>(searchString.Replace(',',' ').Split(new[]{' '}, System.StringSplitOptions.RemoveEmptyEntries));

                    if(searchTags.Count == 0)
                    {
                        resultsToShow = featuredDesigns;
                    }
                    else
                    {
                        resultsToShow = new List<DesignInfo>();

                        List<DesignInfo> listToSearch = new List<DesignInfo>(featuredDesigns);

                        foreach(DesignInfo designInfo in listToSearch)
                        {
                            if(designInfo.title.ToLower().Contains(searchString))
                            {
                                resultsToShow.Add(designInfo);
                            }
                            else
                            {
                                foreach(DataModel.DataModelTag tag in designInfo.tagDatas)
                                {
                                    if(searchTags.Contains(tag.text))
                                    {
                                        resultsToShow.Add(designInfo);
                                        break;
                                    }
                                }
                            }
                        }
                    }                  

                    StartShowDesigns(resultsToShow);
                }
            }
        }
    }

    /// <summary>
    /// Stores a page of search results at its gallery positions, starting at startIndex, and draws
    /// it when the page overlaps the visible window. Designs already present are not stored again,
    /// but they still take up their position in idx.
    /// </summary>
    public void AddSearchResults(List<DesignInfo> searchResults, int startIndex)
    {
        int newDesignsCount = 0;

        int idx = 0;

        foreach (DesignInfo searched_design in searchResults)
        {
            if(!DesignInfo.ListContains(searchedDesigns, searched_design))
            {
                int itemIndex = startIndex + idx;
                // An existing slot, such as a null placeholder, is overwritten in place.
                if(searchedDesigns.Count > itemIndex)
                {
                    searchedDesigns[itemIndex] = searched_design;
                }
                else
                {
                    // Fill all the available results so far with nulls, so that when we add an item at itemIndex it is in the correct place
                    if(searchedDesigns.Count < itemIndex)
                    {
                        // Pads with nulls so the first item of a later page lands at its index.
                        // With 16 stored and a page at 32, 16 nulls are added and the first result
                        // goes to 32; the rest of the page then appends.
                        int emptySpacesNeeded = (startIndex - searchedDesigns.Count);
                        for(int i=0;i<emptySpacesNeeded; i++)
                        {
                            searchedDesigns.Add(null);
                        }
                    }

                    searchedDesigns.Add(searched_design);
                }

                newDesignsCount++;
            }

            // Keeps any previewed copy in step with the newer search object.
            if(ListContainsDesign(previewedDesigns, searched_design.globalUID))
            {
                previewedDesigns[GetIndexOfDesignInList(previewedDesigns, searched_design.globalUID)] = searched_design;
            }

            ++idx;
        }

        // Only update the gallery list if the results are within the current gallery range
        if(startIndex + newDesignsCount < currentGalleryStartIndex || startIndex > currentGalleryEndIndex)
        {
            // Stored pages outside the window are not drawn; GalleryItemWrapped fills them when
            // their rows scroll in.
            return;
        }

        StartShowDesigns(searchResults, startIndex);
    }
    
    /// <summary>
    /// Clears every grid item, scrolls to the top, and resets the index window, end marker and
    /// maxIndex. keepSelectedDesign keeps the current selection, and showItems decides whether
    /// cleared items stay active.
    /// </summary>
    public void ResetGallery(bool keepSelectedDesign = false, bool showItems = false)
    {
        // While this flag is set, GalleryItemWrapped only clears items, so the repositioning below
        // cannot fill items or request pages.
        currentlyResettingGallery = true;

        if(!keepSelectedDesign)
        {
            SetCurrentGalleryItem(null);
        }

        gridPanel.GetComponent<UIScrollView>().ResetPosition();

        foreach(Transform child in wrapContent.transform)
        {
            if(!keepSelectedDesign || (child != selectedGalleryItem))
            {
                child.GetComponent<BrowserItemClick>().Clear(showItems);
            }

            child.gameObject.SetActive(showItems);
        }

        _globalMissedDesignsCount = 0;

        // maxIndex 500 lets the grid scroll freely until SetEndOfGallery learns the real total,
        // and -1 marks that total as unknown.
        wrapContent.ResetChildPositions(true);
        wrapContent.maxIndex = 500;
        currentGalleryStartIndex = 0;
        currentGalleryEndIndex = Search.Instance.nLimit;
        thisGalleryCompleteItemCount = -1;

        if(offlineGalleryItem != null)
        {
            offlineGalleryItem.gameObject.SetActive(false);
        }

        currentlyResettingGallery = false;
    }

    // The total number of designs in the league we've sent the search for - used to check for the end of the gallery
    public int thisGalleryCompleteItemCount = -1;

    /// <summary>
    /// Limits scrolling to totalDesigns items. maxIndex becomes the number of whole rows, at least
    /// 1: 10 designs in 4 columns gives 2. A repeated call with the same total returns at once.
    /// </summary>
    public void SetEndOfGallery(int totalDesigns)
    {
        if(totalDesigns == thisGalleryCompleteItemCount) return;
            
        int wrapContentMaxIndex = totalDesigns / wrapContent.columnCount;
        if(wrapContentMaxIndex <= 0)
        {
            wrapContentMaxIndex = 1;
        }

        wrapContent.maxIndex = wrapContentMaxIndex;        
        thisGalleryCompleteItemCount = totalDesigns;

        // When the window already lies past the new end, the scroll bar is pulled back in
        // proportion. A window end of 23 in 4 columns is row 5; with a maximum of 2 the bar is set
        // to 2/5 = 0.4 and items at index 10 or beyond are hidden.
        int currentWrapRealIndex = currentGalleryEndIndex / wrapContent.columnCount;
        
        if(currentWrapRealIndex > wrapContentMaxIndex)
        {
            float maxReached = ((float)wrapContentMaxIndex) / ((float)currentWrapRealIndex);

            gridPanel.GetComponent<UIScrollView>().currentMomentum = Vector3.zero;
            gridPanel.GetComponent<UIScrollView>().verticalScrollBar.Set(maxReached, true);
            
            foreach(Transform child in wrapContent.transform)
            {
                BrowserItemClick browserItemClick = child.GetComponent<BrowserItemClick>();

                if(browserItemClick.galleryIndex >= totalDesigns)
                {
                    child.gameObject.SetActive(false);        
                }
            }            

            //Set a min content to not go higher
            wrapContent.minContent.y = -wrapContentMaxIndex * wrapContent.itemSize + 620f;

            // minContent.y is also lowered so the view cannot scroll above the last row.
            Debug.Log("SetEndOfGallery: currentGalleryEndIndex: " + currentGalleryEndIndex + " totalDesigns " + totalDesigns + " setting scroll value to " + maxReached + " and wrapcontent.mincontent to " + (-wrapContentMaxIndex * wrapContent.itemSize));
        }
    }

    /// <summary>
    /// Finds the grid child holding this gallery index. It returns null when that row is not on
    /// screen, and callers skip the item in that case.
    /// </summary>
    public BrowserItemClick GetBrowserItemByIndex(int index)
    {
        foreach(Transform child in wrapContent.transform)
        {
            if(child.GetComponent<BrowserItemClick>().galleryIndex == index)
            {
                return child.GetComponent<BrowserItemClick>();
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the grid child showing the design with this globalUID, or null.
    /// </summary>
    public BrowserItemClick GetBrowserItemByDesignUid(string designUID)
    {
        foreach(Transform child in wrapContent.transform)
        {
            BrowserItemClick browserItemClick = child.GetComponent<BrowserItemClick>();
            if(browserItemClick.designInfo != null && browserItemClick.designInfo.globalUID == designUID)
            {
                return browserItemClick;
            }
        }

        return null;
    }
    /// <summary>
    /// Merges owned designs received from the server. A new design whose parent is the one the user
    /// just bought is opened in the editor straight away, and matching search entries are replaced
    /// by the owned object.
    /// </summary>
    public void AddOwnedDesigns(List<DesignInfo> receivedOwnedDesigns)
    {
        foreach(DesignInfo owned_info in receivedOwnedDesigns)
        {
            if(!DesignInfo.ListContains(ownedDesigns, owned_info))
            {
                ownedDesigns.Add(owned_info);

                // waitingToEditPurchasedParentUID is set elsewhere when a purchase is in flight;
                // it is reset after the first match so only one editor opens.
                if(owned_info.parentUID != null && SelectedGalleryItem.Instance && SelectedGalleryItem.Instance.waitingToEditPurchasedParentUID != string.Empty && SelectedGalleryItem.Instance.waitingToEditPurchasedParentUID == owned_info.parentUID)
                {
                    selectedDesign = owned_info;

                    StartGoToEditor("Edit", SelectedGalleryItem.Instance.editButton);

                    //reset the field that stores the parent UID for the design we're trying to purchase
                    SelectedGalleryItem.Instance.waitingToEditPurchasedParentUID = string.Empty;
                }
            }
            
            if(ListContainsDesign(searchedDesigns, owned_info.globalUID))
            {
                searchedDesigns[GetIndexOfDesignInList(searchedDesigns, owned_info.globalUID)] = owned_info;
            }
        }
    }

    /// <summary>
    /// Owned designs that are not deleted, limited to the selected module when a filter is on; with
    /// no filter, Hero designs are left out.
    /// </summary>
    private List<DesignInfo> GetFilteredOwnedDesigns()
    {
        List<DesignInfo> filteredOwnedDesigns;

        if(isModuleSelected)
        {
            filteredOwnedDesigns = ownedDesigns.Where(s => s.isDeleted == false && (int)s.designType == currentModuleTypeSelected).ToList();
        }
        else
        {
            filteredOwnedDesigns = ownedDesigns.Where(s => s.isDeleted == false && s.designType != EnuDesignType.Hero).ToList();
        }

        return filteredOwnedDesigns;
    }

    private List<DesignInfo> GetFilteredFeaturedDesigns()
    {
        List<DesignInfo> filteredFeaturedDesigns;

        if(isModuleSelected)
        {
            filteredFeaturedDesigns = featuredDesigns.Where(s => s.isDeleted == false && (int)s.designType == currentModuleTypeSelected).ToList();
        }
        else
        {
            filteredFeaturedDesigns = featuredDesigns.Where(s => s.isDeleted == false).ToList();
        }

        return filteredFeaturedDesigns;
    }

    /// <summary>
    /// Sorts ownedDesigns in place, then filters and shows them starting at gallery index 0.
    /// </summary>
    public void ShowFilteredOwnedDesigns()
    {
        SortWithCurrentSortOptions(ref ownedDesigns);

        List<DesignInfo> filteredOwnedDesigns = GetFilteredOwnedDesigns();

        // The resetting flag stops any wrap callbacks raised while the end is moved from filling
        // items or requesting pages.
        currentlyResettingGallery = true;
        SetEndOfGallery(isModuleSelected? filteredOwnedDesigns.Count : GetOwnedDesignsCount());
        currentlyResettingGallery = false;

        StartShowDesigns(filteredOwnedDesigns);
    }

    /// <summary>
    /// Starts ShowDesigns and records its enumerator, so ChangeGallery can stop it by reference.
    /// </summary>
    public void StartShowDesigns(List<DesignInfo> designList, int startIndex=0)
    {
        IEnumerator enumerator = ShowDesigns(designList, startIndex);
        StartCoroutine(enumerator);

        _showDesignsIEnumerators.Add(enumerator);
    }

    /// <summary>
    /// Coroutine that writes a list of designs into the grid items for gallery indexes startIndex
    /// onward. Offline it may substitute default designs; it then waits a frame, fills visible
    /// items, requests missing details, and finally sets the empty-state panel. With isImageMaker
    /// set, only that last step runs.
    /// </summary>
    public IEnumerator ShowDesigns(List<DesignInfo> designList, int startIndex=0)
    {
        if(!SocialManager.Instance.isImageMaker)
        {
            isCoroutineRunning = true;

            if(!SocialManager.IsConnectedToInternet)
            {
                // Offline, outside My Designs in the profile, an empty list is filled from
                // MakerAssets' default designs. The items are added to the list object that was
                // passed in, so a shared list such as searchedDesigns keeps them.
                if(!buttonMyDesigns.isSelected || !UserSettings.Instance.profileMasterPanel.activeSelf)
                {
                    if(designList.Count == 0)
                    {
                        ResetGallery();

                        foreach(DesignInfo canvasInfo in MakerAssets.Instance.defaultDesigns)
                        {
                            // The Liked tab takes liked defaults; other tabs take defaults of the
                            // selected module, or all defaults on the main tab with no filter.
                            // Curator designs are skipped unless the Curator module is active.
                            if(buttonLikedDesigns.isSelected && canvasInfo.isLikedByMe)
                            {
                                if(currentModule != EnuDesignType.Curator && canvasInfo.designType == EnuDesignType.Curator)
                                {
                                    continue;
                                }
                                
                                designList.Add(canvasInfo);
                            }
                            else if(!buttonLikedDesigns.isSelected && ((isModuleSelected && (int)canvasInfo.designType == currentModuleTypeSelected)
                                    || (buttonGallery.isSelected && !isModuleSelected)))
                            {
                                if(currentModule != EnuDesignType.Curator && canvasInfo.designType == EnuDesignType.Curator)
                                {
                                    continue;
                                }
                                
                                designList.Add(canvasInfo);
                            }
                        }

                        SetEndOfGallery(designList.Count);
                    }
                }
            }

            // Only the first page refreshes the online/offline chrome.
            if(startIndex == 0)
            {
                Instance.ConfigureGalleryOnlineState();
            }

            if(currentGallery == buttonGallery || currentGallery == buttonLikedDesigns || currentGallery == buttonOtherUsersDesigns)
            {
                // A short page marks the end of the search results. On the first page with nLimit
                // 16, 9 results end the gallery at searchedDesigns.Count, which here is 9.
                if(((startIndex != 0) && designList.Count < wrapContent.columnCount) || ((startIndex == 0) && (designList.Count < Search.Instance.nLimit)))
                {
                    SetEndOfGallery(searchedDesigns.Count);
                }
            }

            //when resetting the gallery, wait a frame to allow all of our reset methods to do their thing
            //before populating the gallery items with structured information
            yield return null;

            //populate the filled in on screen items with the data from the designList
            List<string> designIdsNeedingMoreData = new List<string>();
            if(designList.Count > 0)
            {
                for(int i=0; i<designList.Count; i++)
                {
                    // Indexes without an on-screen item are skipped; GalleryItemWrapped fills them
                    // as their rows arrive.
                    BrowserItemClick browserItemClick = GetBrowserItemByIndex(startIndex + i);
                    if(browserItemClick == null) continue;

                    DesignInfo designInfo = designList[i];
                    if(designInfo == null) continue;
                                    
                    if(designInfo.GetThumbnailSnapshot() == null && designInfo.thumbnailUrl != string.Empty && SocialManager.IsConnectedToInternet)
                    {
                        StartCoroutine(SocialManager.Instance.GetCoverPicture(designInfo, true, true, browserItemClick.gameObject, string.Empty, browserItemClick.galleryIndex));
                    }

                    browserItemClick.SetDesignInfo(designInfo);
                    
                    browserItemClick.gameObject.SetActive(true);

                    browserItemClick.RefreshDesignInfo();

                    if(!designInfo.isAllDataLoaded)
                    {
                        designIdsNeedingMoreData.Add(designInfo.globalUID);
                    }
                }

                // A page shorter than a row hides the rest of that row. At startIndex 20 with 2
                // designs and 4 columns, items 22 and 23 are deactivated.
                if(designList.Count < wrapContent.columnCount)
                {
                    for(int i=0; i<(wrapContent.columnCount - designList.Count); i++)
                    {
                        int itemIndex = startIndex + designList.Count + i;
                        
                        BrowserItemClick browserItemClick = GetBrowserItemByIndex(itemIndex);
                        if(browserItemClick == null) continue;
                        
                        browserItemClick.gameObject.SetActive(false);
                    }
                }
            }

            // One batched request for every design on the page that lacks full data.
            if(designIdsNeedingMoreData.Count > 0)
            {
                SocialManager.Instance.GetAdditionalDesignInfo(designIdsNeedingMoreData, HandleSocialEvents.Instance.gameObject);
            }

            if(startIndex == 0)
            {            
                gridPanel.GetComponent<UIScrollView>().ResetPosition();

                //fix to stop gallery item makerbeams popping up again after changing galleries and coming back to a previously viewed one
                gridPanel.GetComponent<UIScrollView>().ResetPosition();
            }      

            isCoroutineRunning = false;
            
            HideLoadingIndicator();    
        }

        // Reports whether anything is shown: a non-empty list or a later page hides the
        // empty-state panel.
        FinishChangingTheGallery(designList.Count > 0 || startIndex > 0);

        yield return null;
    }

    /// <summary>
    /// Moves the selection to browserItem, or clears it when null. The previous item is deselected,
    /// its preview closed and its photo textures released; a new item sets selectedDesign and opens
    /// the detail view.
    /// </summary>
    public void SetCurrentGalleryItem(GameObject browserItem)
    {
        if(selectedGalleryItem != null)
        {
            //this calls for the SelectedGalleryItem to close a preview player if its open before we view something else
            SelectedGalleryItem.Instance.OnSelectionLost(true);
            selectedGalleryItem.GetComponent<BrowserItemClick>().SelectOrDeselect();

            //null out the texture references for images in our design if they're present
            if(selectedDesign != null)
            {
                // Dropping the texture references lets the images be unloaded once nothing else
                // holds them.
                foreach(PhotoInfo photoInfo in selectedDesign.photoList)
                {
                    photoInfo.photoHiRes = null;
                    photoInfo.photoThumbnail = null;
                }
            }

        }
            
        selectedGalleryItem = browserItem;

        if(selectedGalleryItem != null)
        {
            BrowserItemClick browserItem_ = selectedGalleryItem.GetComponent<BrowserItemClick>();
            selectedDesign = browserItem_.designInfo;
            browserItem_.SelectOrDeselect();
            Instance.HideLoadingIndicator();
            ShowSelectedGalleryItem(true);
        }
        else
        {
            // Clearing also closes the detail view, but only when it is open.
            if(SelectedGalleryItem.Instance.gameObject.activeSelf)
            {
                selectedDesign = null;
                HideSelectedGalleryItem(true);
            }
        }
    }


    /// <summary>
    /// Slides the buyer curator on screen and shows the purchase prompt for selectedDesign. A cost
    /// of 0 shows the free text; otherwise &lt;cost&gt; in the localized question is replaced by
    /// the price.
    /// </summary>
    public void ShowBuyDesignControls()
    {
        if(_buyDesignCurator == null)
        {
            _buyDesignCurator = Instantiate(buyDesignCuratorPrefab, curatorOffscreenTransform.position, curatorOffscreenTransform.rotation) as GameObject;
        }
        else
        {
            // Stops an unfinished slide-off, so the curator is not destroyed just after being
            // re-shown.
            iTween.Stop(_buyDesignCurator);
        }

        _buyDesignCurator.transform.localScale = Vector3.one * buyDesignCuratorScale;

        iTween.MoveTo(_buyDesignCurator, iTween.Hash("position", curatorOnscreenTransform.position,
                                                     "time", 0.75f,
                                                     "easetype", iTween.EaseType.easeOutQuad));

        if(selectedDesign.cost == 0)
        {
            buyDesignLabel.text = LanguageManager.Instance.GetTextValue("CuratorFreeDesign");
        }
        else
        {
            buyDesignLabel.text = LanguageManager.Instance.GetTextValue("CuratorPurchaseQuestion").Replace("<cost>", selectedDesign.cost.ToString());
        }
        
        buyDesignControls.SetActive(true);
    }

    /// <summary>
    /// Hides the prompt. instant destroys the curator now; otherwise it slides off in 0.5 s and
    /// iTween calls DestroyBuyDesignCurator on this GameObject when done. It does nothing when no
    /// curator exists.
    /// </summary>
    public void HideBuyDesignControls(bool instant=false)
    {
        if(_buyDesignCurator == null)
        {
            return;
        }

        if(instant)
        {
            Destroy(_buyDesignCurator);
        }
        else
        {
            iTween.MoveTo(_buyDesignCurator, iTween.Hash("position", curatorOffscreenTransform.position,
                                                         "time", 0.5f,
                                                         "easetype", iTween.EaseType.linear,
                                                         "oncomplete", "DestroyBuyDesignCurator",
                                                         "oncompletetarget", this.gameObject));        
        }

        buyDesignControls.SetActive(false);
    }

    private void DestroyBuyDesignCurator()
    {
        Destroy(_buyDesignCurator);
    }

    /// <summary>
    /// Spends selectedDesign.cost tokens and saves the editor's design as a new design owned by the
    /// user, dated now.
    /// </summary>
    public void PurchaseActiveDesign()
    {
        SocialManager.Instance.UsedTokens(selectedDesign.cost);

        DesignInfo design = ShapeManager.Instance.GetDesign();

        design.modificationDate = DateTime.Now;
        design.creationDate = DateTime.Now;
        
        design.lastChange = DateTime.Now.Ticks;

        HandleSocialEvents.Instance.SaveChanges(design, false);

        // Marks the user as owner so FinishGoingToEditor does not offer the purchase again, then
        // restores the editing panel.
        ownerOfCurrentDesign = true;

        HideBuyDesignControls();

        ShapeManager.Instance.ShowHideEditorSlidePanel(true, true);
    }

    /// <summary>
    /// Swaps the gallery grid for the selected-item view, turning off the home bars camera.
    /// swingPic gives the picture a 2-second punch swing from a reset hinge.
    /// </summary>
    public void ShowSelectedGalleryItem(bool swingPic = false)
    {
        SelectedGalleryItem.Instance.UpdateInfo();
        galleryRoot.SetActive(false);

        if(ReferenceManagerStart.Instance.uiBarsHomeScreenCamera != null)
        {
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = false;
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = false;
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(false);
        }

        if(currentGallery == buttonMyDesigns)
        {
            UserSettings.Instance.profileSortTabsParent.SetActive(false);
        }
        
        iTween.Stop(SelectedGalleryItem.Instance.itemHinge);
        SelectedGalleryItem.Instance.itemHinge.transform.localRotation = Quaternion.identity;

        selectedGalleryItemRoot.SetActive(true);

        if(swingPic)
        {
            iTween.PunchRotation(SelectedGalleryItem.Instance.itemHinge,iTween.Hash("z",1.9f,"islocal",true,"time",2.0f));
        }

        SelectedGalleryItem.Instance.PopulateTopComment();
        
        // Curator line: "EnterGallery" when no active item is selected, "SelectDesign" otherwise,
        // or "EnterCompetition" when the selected design is the user's own.
        string curatorSpeechString = selectedGalleryItem == null || !selectedGalleryItem.activeSelf? "EnterGallery" : "SelectDesign";
        if(curatorSpeechString == "SelectDesign" && selectedDesign != null && selectedDesign.authorID == SocialManager.Instance.m_nUserID)
        {
            curatorSpeechString = "EnterCompetition";
        }

        curatorSpeechBubble.SaySomething(curatorSpeechString);
    }

    /// <summary>
    /// Closes the detail view and restores the grid. When online, a price changed by the design's
    /// owner is stored first. ignoreHomeScreenCameras leaves the home bars camera off.
    /// </summary>
    public void HideSelectedGalleryItem(bool ignoreHomeScreenCameras = false)
    {
        SelectedGalleryItem.Instance.StopCoroutine("ShowTopComment");
        SelectedGalleryItem.Instance.CancelComment();
        SelectedGalleryItem.Instance.ResetPurchaseState();

        // store the cost of the design if the owner changed it
        if((selectedDesign != null) && SocialManager.Instance.m_bIsConnectedToInternet)
        {   
            // Saves only when the current user is the author and the chosen price differs from the
            // stored one.
            if((selectedDesign.authorID == SocialManager.Instance.m_nUserID) && (selectedDesign.cost != SelectedGalleryItem.Instance.GetSelectedCost()))
            {
                int iNewCost = SelectedGalleryItem.Instance.GetSelectedCost();
                selectedDesign.cost = iNewCost;
                selectedDesign.modificationDate = DateTime.Now;
                
                HandleSocialEvents.Instance.SaveChanges(selectedDesign, false);
            }
        }

        galleryRoot.SetActive(true);

        if(ReferenceManagerStart.Instance.uiBarsHomeScreenCamera != null && !ignoreHomeScreenCameras)
        {
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = true;
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = true;
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(true);
        }
               
        if(currentGallery == buttonMyDesigns)
        {
            UserSettings.Instance.profileSortTabsParent.SetActive(true);

            // My Designs speech: no designs says "ShowNone", 1 to 4 says "ShowSome", 5 or more
            // says "ShowLots".
            if(ownedDesigns.Count == 0)
            {
                UserSettings.Instance.speechBubbleMyDesigns.SaySomething("ShowNone");
            }
            else if(ownedDesigns.Count < 5)
            {
                UserSettings.Instance.speechBubbleMyDesigns.SaySomething("ShowSome");
            }
            else
            {
                UserSettings.Instance.speechBubbleMyDesigns.SaySomething("ShowLots");
            }
        }
        
        selectedGalleryItemRoot.SetActive(false);

        if(SelectedGalleryItem.Instance.commentsPanel != null)
        {
            SelectedGalleryItem.Instance.commentsPanel.SetActive(false);
        }
        
        curatorSpeechBubble.Hide();
    }

    public void StartChangeGalleryWhenLoaded(UIButtonSelectable galleryButton)
    {
        StartCoroutine(ChangeGalleryWhenLoaded(galleryButton));
    }

    /// <summary>
    /// For My Designs, shows the spinner and waits frame by frame until owned designs have arrived,
    /// or the connection drops, before opening the tab; other tabs open at once.
    /// </summary>
    public IEnumerator ChangeGalleryWhenLoaded(UIButtonSelectable galleryButton)
    {
        if(galleryButton == buttonMyDesigns)
        {
            ShowLoadingIndicator();

            createNewDesignInfoPanel.SetActive(false);
            isOtherUserDesigns = false;
            
            while(HandleSocialEvents.Instance.isWaitingForOwnedDesigns && SocialManager.Instance.m_bIsConnectedToInternet)
            {
                yield return null;
            }
        }
        
        ChangeGallery(galleryButton);
    }

    [HideInInspector] public bool inMyDesignsView = false;

    /// <summary>
    /// Switches to galleryButton. It resets the grid, tab selection and labels, stops pending
    /// ShowDesigns coroutines, optionally clears the search, then shows owned designs, reuses
    /// cached search results or submits a new search. hallOfFame picks the competition sub-view.
    /// </summary>
    public void ChangeGallery(UIButtonSelectable galleryButton, bool clearCurrentSearch=true, bool hallOfFame = false)
    {
        if(MakerAssets.showTimeStamps)
        {
            Debug.LogWarning("Timestamp: " + new TimeSpan(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + " - DesignManager->ChangeGallery beginning - changing to " + galleryButton.name + " from " + (Instance.currentGallery != null? Instance.currentGallery.name : "none") + " previous " + (previousGallery != null? previousGallery.name : "none"));
        }

        ShowLoadingIndicator();
    
        LoginRegistationManagerNew.Instance.backButton.SetActive(true);
        
        // Layout first, so the search options read below reflect the competition toggles.
        UpdateDesignButtons(hallOfFame);
        
        createNewDesignInfoPanel.SetActive(false);

        // The grid must be cleared before any new results are drawn into it.
        ResetGallery();

        string galleryNameForLoggingPurposes = string.Empty;

        if(galleryButton == buttonMyDesigns)
        {         
            galleryNameForLoggingPurposes = "my designs";

            galleryButton.ChangeSelection(true);

            if(!galleryRoot.activeSelf)
            {
                galleryRoot.SetActive(true);
            }

            isOtherUserDesigns = false;
        }
        else if(galleryButton == buttonLikedDesigns)
        {
            galleryNameForLoggingPurposes = "liked designs";
            buttonGallery.ChangeSelection(false);
            isOtherUserDesigns = false;

            if(backButtonLabel)
            {
                if(SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    backButtonLabel.text = LanguageManager.Instance.GetTextValue("GalleryPanel1");
                }
                else
                {
                    backButtonLabel.text = "My Favourites";
                }
            }
        }
        else if(galleryButton == buttonOtherUsersDesigns)
        {
            galleryNameForLoggingPurposes = "other user's designs";
            buttonGallery.ChangeSelection(false);
            buttonLikedDesigns.ChangeSelection(false);
            isOtherUserDesigns = true;
        }
        else
        {
            galleryNameForLoggingPurposes = "all designs";
            buttonGallery.ChangeSelection(true);
            buttonLikedDesigns.ChangeSelection(false);
            isOtherUserDesigns = false;

            if(backButtonLabel)
            {
                if(SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    backButtonLabel.text = LanguageManager.Instance.GetTextValue("GalleryPanel15");
                }
                else
                {
                    backButtonLabel.text = "All Designs";
                }
            }
        }

        // The fa-IR culture gets its label passed through ArabicFixer after it is chosen.
        if(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            backButtonLabel.text = ArabicFixer.Fix(backButtonLabel.text, false, false);
        }

        // Stops every ShowDesigns still running from earlier switches, so stale results cannot
        // land in the new gallery.
        if(_showDesignsIEnumerators.Count > 0)
        {
            foreach(IEnumerator enumerator in _showDesignsIEnumerators)
            {
                if(enumerator != null)
                {
                    StopCoroutine(enumerator);
                }
            }
            
            _showDesignsIEnumerators.Clear();
        }

        // With clearCurrentSearch, the input box and Search's stored text are emptied, so the new
        // gallery starts unfiltered.
        if(clearCurrentSearch)
        {
            Search.Instance.input.value = string.Empty;
            Search.Instance.input.label.text = string.Empty;
            Search.Instance.sPreviousInputText = string.Empty;
            
            buttonClearResultsObject.SetActive(false);
        }

        string currentSearchOptions = Search.Instance.GetCurrentSearchOptions(hallOfFame);

        // Going online from another tab to My Designs remembers the tab and its options, so
        // switching back can reuse searchedDesigns unchanged.
        if(galleryButton == buttonMyDesigns && SocialManager.IsConnectedToInternet && onlineLastGalleryChange && currentGallery != buttonMyDesigns)
        {
            previousGallery = currentGallery;
            searchOptionsWhenSwitchingGalleries = previousSearchOptions;
        }

        // Other users' designs never become currentGallery; the previous tab stays current.
        if(galleryButton != buttonOtherUsersDesigns)
        {        
            currentGallery = galleryButton;
        }

        if(galleryButton == buttonMyDesigns)
        {
            ShowFilteredOwnedDesigns();
        }
        else
        {
            // Returning to the remembered tab with identical options and module type redraws
            // searchedDesigns without a new request; any difference clears them and submits a
            // fresh search.
            if(previousGallery == galleryButton && searchOptionsWhenSwitchingGalleries == currentSearchOptions && Search.Instance.nPreviousType == currentModuleTypeSelected)
            {
                StartShowDesigns(searchedDesigns);
            }
            else
            {
                ClearSearchedDesigns();
                    
                string previousText = Search.Instance.sPreviousInputText;

                if(currentModule == EnuDesignType.Competition)
                {
                    if (!Instance.buttonHallOfFame.isSelected)
                    {
                        // Current competition entries are fetched with "_cid" plus the competition
                        // id as the search text; Hall of Fame keeps the normal text.
                        previousText = "_cid" + Competition.Instance.currentCompetitionDetails.id;
                    }
                }

                Search.Instance.OnSubmit(previousText);
            }
            
            // The remembered tab is good for one return only.
            previousGallery = null;
        }

        previousSearchOptions = Search.Instance.GetCurrentSearchOptions(hallOfFame);

        if (currentModule == EnuDesignType.Competition)
        {
            galleryNameForLoggingPurposes = hallOfFame ? "hall of fame" : "current entries";
        }

        // Competition views are logged as "hall of fame" or "current entries" rather than by tab
        // name.
        SocialManager.Instance.LogAnalyticsEvent("Gallery","Switch gallery to " + galleryNameForLoggingPurposes);
    }

    /// <summary>
    /// Shows the empty-gallery panel with a message fitting the tab and the connection state, or
    /// hides it when galleryItemsExist is true.
    /// </summary>
    private void FinishChangingTheGallery(bool galleryItemsExist)
    {
        if(!galleryItemsExist)
        {
            string defaultDesignName = "designs";
            defaultDesignName = LanguageManager.Instance.GetTextValue("DetailsPanel24");

            //if the user is looking at their designs
            if(buttonMyDesigns.isSelected && UserSettings.Instance.profileMasterPanel.activeSelf && Search.Instance.sPreviousInputText == string.Empty)
            {
                // My Designs in the profile with no search text invites the user to create a
                // design; the localized text puts the design word in place of <arg>.
                string defaultText = "You have not created any " + defaultDesignName + ". Create one now!";
                if(SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    defaultText = LanguageManager.Instance.GetTextValue("DetailsPanel22").Replace("<arg>", defaultDesignName);
                }
                
                createNewDesignInfoLabel.text = defaultText;
            }
            else if(buttonLikedDesigns.isSelected)
            {
                // Liked tab: online means nothing liked yet; offline means no liked designs could
                // be found.
                string defaultText = string.Empty;
                if(SocialManager.IsConnectedToInternet)
                {
                    defaultText = "You have not liked any " + defaultDesignName + ".";
                }
                else
                {
                    defaultText = "You are offline and we cannot find any liked " + defaultDesignName + ".";
                }

                if(SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    if(SocialManager.IsConnectedToInternet)
                    {
                        defaultText = LanguageManager.Instance.GetTextValue("DetailsPanel23").Replace("<arg>", defaultDesignName);
                    }
                    else
                    {
                        defaultText = LanguageManager.Instance.GetTextValue("DetailsPanelLikedOffline").Replace("<arg>", defaultDesignName);
                    }
                }

                createNewDesignInfoLabel.text = defaultText;
            }
            //if the user is getting no results their search
            else
            {
                // Any other empty result blames the server when offline and the search when
                // online.
                if(!SocialManager.IsConnectedToInternet)
                {
                    string defaultText = "There was a problem accessing the server. Want to design from scratch?";
                    if(SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        defaultText = LanguageManager.Instance.GetTextValue("DetailsPanel19");
                    }
                    
                    createNewDesignInfoLabel.text = defaultText;
                }
                else
                {
                    string defaultText = "There were no " + defaultDesignName + " found for your search.";
                    if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        defaultText = LanguageManager.Instance.GetTextValue("DetailsPanel21").Replace("<arg>", defaultDesignName);
                    }

                    createNewDesignInfoLabel.text = defaultText;
                }
            }

            if(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                createNewDesignInfoLabel.text = ArabicFixer.Fix(createNewDesignInfoLabel.text, false, false);
            }
            
            // The panel stays hidden if the chosen text ends up empty.
            createNewDesignInfoPanel.SetActive(createNewDesignInfoLabel.text != string.Empty);
        }
        else
        {
            createNewDesignInfoPanel.SetActive(false);
        }
    }


    /// <summary>
    /// Leaves the gallery for the competition zone, the challenge screen or the module popup, in
    /// that order of precedence, then turns off the home screen cameras.
    /// </summary>
    public void LeaveGallery()
    {
        if (currentModule == EnuDesignType.Competition)
        {
            Competition.Instance.selectingNewEntry = false;
            Competition.Instance.browsingCompetitionEntries = false;
            Competition.Instance.DisplayCompetitionZone(true, false, true);
        }
        else if(ChallengeManager.Instance.cameThroughChallenge)
        {
            ChallengeManager.Instance.ShowChallengeScreen();
        }
        else
        {
            PopupManager.Instance.ShowModuleSelectionPopup(null);
        }

        EventManager.EnableHomeScreenCameras(false, false, false);
    }

    /// <summary>
    /// Hides the gallery-only controls and moves the sort bar to x = 562 for the My Designs view;
    /// SetUIBarsToGallery undoes this.
    /// </summary>
    public void SetUIBarsToMyDesigns()
    {
        foreach(GameObject disableObject in objectsToDisableForMyDesigns)
        {
            disableObject.SetActive(false);
        }

        searchSortOptions.transform.localPosition = new Vector2(562, 0);
        
        inMyDesignsView = true;
    }

    public void SetUIBarsToGallery()
    {
        foreach(GameObject disableObject in objectsToDisableForMyDesigns)
        {
            disableObject.SetActive(true);
        }

        // Re-lays out the sort and scope bars, which also clears currentResultsForText.
        UpdateDesignButtons();

        inMyDesignsView = false;
    }

    /// <summary>
    /// Hides the tutorial prompt, tells an open menu's UniflowGallery the tutorial is no longer
    /// showing, and refreshes the profile button and level-up check.
    /// </summary>
    public void CloseTutorialPrompt()
    {
        iTween.Stop(ReferenceManagerStart.Instance.tutorialPromptObject);
        ReferenceManagerStart.Instance.tutorialPromptObject.SetActive(false);

        if(PopupManager.Instance.currentMenuPopup != null)
        {
            UniflowGallery uniflowGallery = PopupManager.Instance.currentMenuPopup.GetComponentInChildren<UniflowGallery>();
            uniflowGallery.ShowingTutorial(false);
        }

        UserSettings.Instance.UpdateProfileButton(true, true);
        UserSettings.Instance.CheckLevelUp();
    }

    #region LOADING_METHODS
    /// <summary>
    /// Hiding is deferred two frames by the coroutine below, so a spinner shown in the same frame
    /// is not cancelled before it appears.
    /// </summary>
    public void HideLoadingIndicator()
    {
        StartCoroutine(HideLoadingIndicatorAfterDelay());
    }

    private IEnumerator HideLoadingIndicatorAfterDelay()
    {
        //wait two frames for this loading indicator to show after the search thing is called...
        //otherwise the next or the next next frame may be shown as well before it gets hidden that we dont need to see after a result comes back.
        yield return null;
        yield return null;

        if(loadingIndicator)
        {
            loadingIndicator.gameObject.SetActive(false);
        }
    }

    public void ShowLoadingIndicator(bool blackWithNoSpinner=false)
    {
        loadingIndicator.gameObject.SetActive(true);
    }
    #endregion

    #region SOCIAL METHODS
    /// <summary>
    /// Turns editor objects and panels on or off for designType. isDesignOwner decides whether
    /// editing panels appear, and it is stored in ownerOfCurrentDesign for FinishGoingToEditor.
    /// </summary>
    public void ConfigureEditor(EnuDesignType designType, bool isDesignOwner = true)
    {
        ownerOfCurrentDesign = isDesignOwner;
        
        // Gears has no shape grid, so its scroll bar is hidden; only Voxel keeps the out-of-bounds
        // marker, which this step may hide for other types.
        ReferenceManagerStart.Instance.shape3DGridScrollBar.gameObject.SetActive(designType != EnuDesignType.Gears);
        if(designType != EnuDesignType.Voxel)
            ReferenceManagerEditor.Instance.baseOutOfBoundsObject.SetActive(false);

        // Ensures a colour is selected, using the first palette swatch when none is.
        if(ReferenceManagerStart.Instance.currentColor == null)
        {
            ReferenceManagerStart.Instance.SetCurrentColor(ReferenceManagerStart.Instance.paletteButtons[0].transform);
        }

        if(SocialManager.Instance.isImageMaker)
        {
            TurnOnEditorLights();
        }

        // Curator hides every editor object and the hero panel.
        if(designType == EnuDesignType.Curator)
        {
            ReferenceManagerStart.Instance.heroPanel.SetActive(false);

            if(ReferenceManagerEditor.Instance.avatarObject)
            {
                ReferenceManagerEditor.Instance.avatarObject.SetActive(false);
            }
            if(ReferenceManagerEditor.Instance.doodlerObject)
            {
                ReferenceManagerEditor.Instance.doodlerObject.SetActive(false);
            }
            if(ReferenceManagerEditor.Instance.voxelObject)
            {
                ReferenceManagerEditor.Instance.voxelObject.SetActive(false);
            }
            if(ReferenceManagerEditor.Instance.platformObject)
            {
                ReferenceManagerEditor.Instance.platformObject.SetActive(false);
            }
        }
        else if(designType == EnuDesignType.Shaper
                || designType == EnuDesignType.Normal
                || designType == EnuDesignType.ToyDesigner
                || designType == EnuDesignType.Gears
                || designType == EnuDesignType.Avatar
                || designType == EnuDesignType.Hero)
        {
            if(ReferenceManagerEditor.Instance.avatarObject)
            {
                ReferenceManagerEditor.Instance.avatarObject.SetActive(designType == EnuDesignType.Avatar);
            }
            if(ReferenceManagerEditor.Instance.doodlerObject)
            {
                ReferenceManagerEditor.Instance.doodlerObject.SetActive(false);
            }
            if(ReferenceManagerEditor.Instance.voxelObject)
            {
                ReferenceManagerEditor.Instance.voxelObject.SetActive(false);
            }
            if(ReferenceManagerEditor.Instance.platformObject)
            {
                // The platform is hidden for Gears and Hero designs and in competitions.
                ReferenceManagerEditor.Instance.platformObject.SetActive(designType != EnuDesignType.Gears && currentModule != EnuDesignType.Competition && designType != EnuDesignType.Hero);
            }

            // Challenge completion panels follow whether a challenge is active, except for Avatar
            // designs.
            if (designType != EnuDesignType.Avatar)
            {
                foreach (GameObject go in ReferenceManagerStart.Instance.completeChallenge3DPanelObjects)
                {
                    go.SetActive(ChallengeManager.Instance.activeChallenge != null);
                }
            }

            // Editing panels appear only for the design's owner outside competitions; Hero uses
            // heroPanel in place of the shape slide panel.
            bool showSlidePanel = currentModule != EnuDesignType.Competition && isDesignOwner;
            if(designType == EnuDesignType.Hero)
            {
                ReferenceManagerStart.Instance.slidePanel3D.gameObject.SetActive(false);

                ReferenceManagerStart.Instance.heroPanel.SetActive(showSlidePanel);

                if(HeroEditor.Instance.editorHero != null)
                {
                    HeroEditor.Instance.editorHero.gameObject.SetActive(true);
                }
            }
            else
            {
                ReferenceManagerStart.Instance.heroPanel.SetActive(false);
                ReferenceManagerStart.Instance.slidePanel3D.gameObject.SetActive(showSlidePanel);
            }

            if(designType == EnuDesignType.Avatar)
            {
                ReferenceManagerStart.Instance.buttonAttributes.gameObject.SetActive(true);
            }

        }
        else if(designType == EnuDesignType.Doodler)
        {
            ReferenceManagerStart.Instance.heroPanel.SetActive(false);

            if(ReferenceManagerEditor.Instance.avatarObject)
            {
                ReferenceManagerEditor.Instance.avatarObject.SetActive(false);
            }
            if(ReferenceManagerEditor.Instance.doodlerObject)
            {
                ReferenceManagerEditor.Instance.doodlerObject.SetActive(true);
            }
            if(ReferenceManagerEditor.Instance.voxelObject)
            {
                ReferenceManagerEditor.Instance.voxelObject.SetActive(false);
            }
            if(ReferenceManagerEditor.Instance.platformObject)
            {
                ReferenceManagerEditor.Instance.platformObject.SetActive(currentModule != EnuDesignType.Competition);
            }

            bool showSlidePanel = currentModule != EnuDesignType.Competition && isDesignOwner;
            ReferenceManagerStart.Instance.slidePanelDoodler.gameObject.SetActive(showSlidePanel);
            // Doodler designs have no colour palette.
            ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(false);
        }
        else if(designType == EnuDesignType.Voxel)
        {
            ReferenceManagerStart.Instance.heroPanel.SetActive(false);

            if(ReferenceManagerEditor.Instance.avatarObject)
            {
                ReferenceManagerEditor.Instance.avatarObject.SetActive(false);
            }
            if(ReferenceManagerEditor.Instance.doodlerObject)
            {
                ReferenceManagerEditor.Instance.doodlerObject.SetActive(false);
            }
            if(ReferenceManagerEditor.Instance.voxelObject)
            {
                ReferenceManagerEditor.Instance.voxelObject.SetActive(true);
            }
            if(ReferenceManagerEditor.Instance.platformObject)
            {
                ReferenceManagerEditor.Instance.platformObject.SetActive(currentModule != EnuDesignType.Competition);
            }

            bool showSlidePanel = currentModule != EnuDesignType.Competition && isDesignOwner;
            ReferenceManagerStart.Instance.slidePanelVoxel.gameObject.SetActive(showSlidePanel);

            // Voxel keeps the palette outside competitions and points the colour viewport at the
            // voxel colour area.
            ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(currentModule != EnuDesignType.Competition);
            ReferenceManagerStart.Instance.viewportColorOptions.topLeft = ReferenceManagerStart.Instance.voxelColorTopLeft;
            ReferenceManagerStart.Instance.viewportColorOptions.bottomRight = ReferenceManagerStart.Instance.voxelColorBottomRight;
            ReferenceManagerStart.Instance.blockerUndoButton.UpdateColor(false,true);
            ReferenceManagerStart.Instance.blockerRedoButton.UpdateColor(false,true);
        }

        // Base bounds bars are shown only for Voxel, and never in the image-maker build.
        foreach(GameObject g in ReferenceManagerEditor.Instance.baseBoundsBars)
            g.SetActive(designType == EnuDesignType.Voxel && !SocialManager.Instance.isImageMaker);

        // Whatever the type, the editor camera orbits the platform target.
        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().target = ReferenceManagerEditor.Instance.cameraOrbitTargetPlatform;
    }

    public void TurnOnEditorLights()
    {
        ReferenceManagerEditor.Instance.platformLight.enabled = true;
        ReferenceManagerEditor.Instance.directionalLighting.SetActive(true);
    }

    /// <summary>
    /// First owned Hero design, or null. The image-maker build returns ProductCreator's current
    /// design instead.
    /// </summary>
    public DesignInfo GetUserHero()
    {
        if(!SocialManager.Instance.isImageMaker)
        {
            foreach (DesignInfo owned_info in ownedDesigns)
            {
                if(owned_info.designType == EnuDesignType.Hero)
                {
                    return owned_info;
                }
            }
        }
        else
        {
            return ProductCreator.Instance.currentDesign;
        }

        return null;
    }

    /// <summary>
    /// Completes an editor entry once design data has loaded: it swaps cameras, starts filling the
    /// canvas and runs FinishGoingToEditor with the design ready.
    /// </summary>
    public void FinishLoadingDesign()
    {
        EventManager.EnableHomeScreenCameras(false,false,false);
        EventManager.EnableEditorCameras(true);
        if(SelectedGalleryItem.Instance.gameObject.activeSelf)
            SelectedGalleryItem.Instance.gameObject.SetActive(false);

        ShapeManager.Instance.StartFillCanvas();
        FinishGoingToEditor(true);
        gettingMeshesForDesign = false;
    }

    /// <summary>
    /// Starts again the editor entry that a design-data request was made for, recognised from the
    /// receiver's GameObject name. Customise-style receivers duplicate and Edit-style receivers
    /// edit; any other receiver triggers a save instead.
    /// </summary>
    public void RetryLoadingDesign(GameObject receiver)
    {
        if(receiver.name.Contains("Customise") || receiver.name == "Button (Expand)" || receiver.name == "competition_manager")
        {
            StartGoToEditor("Customise", receiver);
        }
        else if(receiver.name == "Button (Edit)" || receiver.name == "challenge_manager" || receiver.name == "User Settings")
        {
            StartGoToEditor("Edit", receiver);
        }
        else
        {
            if(ShapeEditor.IsShapeEditorEnabled)
            {
                ShapeEditor.Instance.ShowSaveDialog();
            }

            if(!ShapeEditor.IsShapeEditorEnabled && SocialManager.Instance.isImageMaker)
            {
                EventManager.SaveToDisk(ShapeManager.Instance.GetDesign().globalUID, ShapeManager.Instance.GetDesign().title, ShapeManager.Instance.GetDesign().designType);
            }
        }
    }
        
    /// <summary>
    /// Runs GoToEditor as a coroutine; action is "Customise", "Edit", "Resume" or anything else,
    /// which is treated as creating a new design.
    /// </summary>
    public void StartGoToEditor(string action, GameObject button = null, bool showChallengeDescription = false)
    {
        StartCoroutine(GoToEditor(action, button, showChallengeDescription));
    }

    /// <summary>
    /// Enters the editor. It works out the design type and ownership from action, configures the
    /// editor, then loads the design or requests its data, and two frames later refreshes the
    /// type-specific panels.
    /// </summary>
    IEnumerator GoToEditor(string action, GameObject button, bool showChallengeDescription)
    {
        SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();

        ShapeManager.SetVectorLineCamera(ReferenceManagerStart.Instance.otherUICamera);

        // Two frames let the full-screen loading indicator appear before the heavy loading below.
        yield return null;
        yield return null;

        // Drawer contents are built once, and not while other data is still awaited.
        if(!PopulateAssets.Instance.hasPopulatedDrawers && !HandleSocialEvents.Instance.IsWaitingForData)
        {
            PopulateAssets.Instance.PopulateItemsInDrawers();
        }
        
        if(NotificationsManager.Instance != null && NotificationsManager.Instance.cameThroughNotification)
        {
            NotificationsManager.Instance.cameThroughNotification = false;
        }

        if(ReferenceManagerSplash.Instance && ReferenceManagerSplash.Instance.poweredBySprite != null)
        {
            ReferenceManagerSplash.Instance.poweredBySprite.SetActive(false);
        }

        EnuDesignType designType;
        bool isDesignOwner = false;
        
        // Customise and Edit use selectedDesign and make its challenge active; Resume uses the
        // last edited design; anything else becomes "Create" in the current module, owned by the
        // user.
        if (selectedDesign != null && (action == "Customise" || action == "Edit"))
        {
            Challenge challengeData = ChallengeManager.Instance.GetChallengeByDesignId(selectedDesign.globalUID);
            if(challengeData != null)
            {
                ChallengeManager.Instance.activeChallenge = challengeData;
            }

            designType = selectedDesign.designType;
            isDesignOwner = selectedDesign.authorID == SocialManager.Instance.m_nUserID;
        }
        else if(action == "Resume" && ShapeManager.Instance.lastEditedDesignId != string.Empty)
        {
            Challenge challengeData = ChallengeManager.Instance.GetChallengeByDesignId(ShapeManager.Instance.lastEditedDesignId);
            if(challengeData != null)
            {
                ChallengeManager.Instance.activeChallenge = challengeData;
            }

            designType = GetDesign(ShapeManager.Instance.lastEditedDesignId).designType;
            isDesignOwner = GetDesign(ShapeManager.Instance.lastEditedDesignId).authorID == SocialManager.Instance.m_nUserID;
        }
        else 
        {
            designType = currentModule;
            action = "Create";
            isDesignOwner = true;
        }
        
        // Configuration runs before loading so the right editor objects exist when the design
        // arrives.
        ConfigureEditor(designType, isDesignOwner);

        if(ReferenceManagerEditor.Instance.doodlerPainter)
        {
            ReferenceManagerEditor.Instance.doodlerPainter.ClearModel();
            ReferenceManagerEditor.Instance.doodlerPainter.ClearCurves();
        }

        Debug.Log ("GoToEditor in module " + designType.ToString () + "with action " + action);

        DesignInfo canvasInfo = null;
        if(action == "Customise" || action == "Edit")
        {
            canvasInfo = selectedDesign;

            if(action == "Customise")
            {
                duplicatedOthersDesign = true;
            }

            // An unloaded selectedDesign is swapped for a loaded copy of the same id from the
            // lists when one exists.
            if(!canvasInfo.isDataLoaded)
            {
                DesignInfo currentDesign = GetDesign(canvasInfo.globalUID);
                if(currentDesign != null && currentDesign.isDataLoaded)
                {
                    canvasInfo = currentDesign;
                }
            }

            // Loaded data goes straight to ShapeManager. Without a ShapeManager the editor scene
            // is not loaded yet, so the load is queued for after the scene loads.
            if(canvasInfo.isDataLoaded)
            {
                if(ShapeManager.Instance != null)
                {
                    string stage = action == "Customise"?  "Duplicate design" : "Edit design";
                    SocialManager.Instance.LogAnalyticsEvent("Gallery", stage, canvasInfo.globalUID + " : " + canvasInfo.title);

                    bool isReady = ShapeManager.Instance.LoadDesign(canvasInfo, button, null, canvasInfo.designType, action == "Customise");
                    FinishGoingToEditor(isReady);
                }
                else
                {
                    ShowLoadingIndicator ();
                    if(SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        LoginRegistationManagerNew.Instance.SetDesignToLoadAfterLoadingEditorScene(button, canvasInfo.designType);
                    }
                }
            }
            else if(canvasInfo.designType != EnuDesignType.Curator && !Competition.Instance.browsingCompetitionEntries)
            {
                // Unloaded data is requested with a receiver that RetryLoadingDesign can
                // recognise: the pressed button, the expand button for Curator designs, or the
                // Competition object while browsing entries.
                SocialManager.Instance.GetDesignData(canvasInfo.globalUID, button);
            }
            else if(canvasInfo.designType == EnuDesignType.Curator)
            {
                SocialManager.Instance.GetDesignData(canvasInfo.globalUID, SelectedGalleryItem.Instance.expandButton);
            }
            else
            {
                SocialManager.Instance.GetDesignData(canvasInfo.globalUID, Competition.Instance.gameObject);
            }
            
            if(SocialManager.Instance.m_bIsConnectedToInternet)
            {
                // The server is told the design is being edited, flagged as a copy when someone
                // else's design is being customised.
                SocialManager.Instance.UserEditingDesign(duplicatedOthersDesign && canvasInfo.authorID != SocialManager.Instance.m_nUserID, null);
            }
        }
        else if(action == "Resume" && ShapeManager.Instance.lastEditedDesignId != string.Empty)
        {
            canvasInfo = GetDesign(ShapeManager.Instance.lastEditedDesignId);
            SocialManager.Instance.LogAnalyticsEvent("Gallery", "Resume edit design", canvasInfo.globalUID + " : " + canvasInfo.title);

            // Resume always loads as a Shaper design and never as a copy.
            bool isDesignReady = ShapeManager.Instance.LoadDesign(canvasInfo, button, null, EnuDesignType.Shaper, false);
            FinishGoingToEditor(isDesignReady);
        }
        else
        {
            if(ShapeManager.Instance != null)
            {
                if(!TutorialManager.Instance.IsATutorialRunning())
                {
                    SocialManager.Instance.LogAnalyticsEvent("ActionMenu", "Create new design", ShapeManager.Instance.GetFriendlyModuleName(designType));
                }

                if(designType == EnuDesignType.Avatar)
                {
                    Controller.Instance.ShowGenderPanel();
                }
                
                // A null design creates a new one of designType.
                bool isDesignReady = ShapeManager.Instance.LoadDesign(null, gameObject, null, designType, true);
                FinishGoingToEditor(isDesignReady);
            }
            else
            {
                ShowLoadingIndicator();

                LoginRegistationManagerNew.Instance.SetDesignToLoadAfterLoadingEditorScene(gameObject, designType);
            }

            designFromGallery = false;
        }

        // Two more frames let the loaded design settle before the panels read it.
        yield return null;
        yield return null;

        // Type-specific panels are refreshed only for editable types, outside competitions, and
        // for the owner.
        if(designType != EnuDesignType.Avatar && designType != EnuDesignType.Doodler && currentModule != EnuDesignType.Competition && isDesignOwner)
        {
            if(designType == EnuDesignType.Voxel)
            {
                Singleton<World>.Instance.modifyTerrain.SelectColour(ReferenceManagerStart.Instance.currentColor, true);

                if(VoxelPanelManager.Instance != null)
                {
                    VoxelPanelManager.Instance.RefreshUserCategories();
                }
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().HandleDesignBoundsVisibilty();
            }
            else if(designType == EnuDesignType.Shaper || designType == EnuDesignType.ToyDesigner)
            {
                if(ShapePanelManager.Instance != null)
                {
                    ShapePanelManager.Instance.RefreshUserCategories();
                }
            }
            else if(designType == EnuDesignType.Hero)
            {
                HeroEditor.Instance.ResetPanel();
            }
        }
        
        if(ChallengeManager.Instance.activeChallenge != null && showChallengeDescription)
        {
            if(ChallengeManager.Instance.activeChallenge.id > 4) //don't show the description for the first 4 scripted challenges
            {
                ChallengeManager.Instance.ShowChallengeDescription();
            }
        }
    }

    /// <summary>
    /// Frees the gallery lists while keeping the selected design, which is re-added at index 0 of
    /// the emptied search list. The grid is reset with the selection kept, and the open tab is
    /// moved to previousGallery with currentGallery set to null, so DeleteDesignConfirmation knows
    /// to rerun the search.
    /// </summary>
    public void ClearGalleryItems()
    {
        ClearSearchedDesigns();
        ClearFeaturedDesigns();
        
        if(selectedDesign != null && selectedGalleryItem != null)
        {
            searchedDesigns.Add(selectedDesign);
        }
        
        ResetGallery(true);

        if(currentGallery != null)
        {
            previousGallery = currentGallery;
        }

        currentGallery = null;
    }

    /// <summary>
    /// Final editor set-up once a design is loaded, run only when isReady is true. It selects the
    /// tools tab, applies background colour and challenge text, closes menus, frees gallery memory
    /// on low-memory devices, swaps cameras, and sets dimension, palette, purchase and tutorial
    /// state.
    /// </summary>
    public void FinishGoingToEditor(bool isReady)
    {
        if(isReady)
        {
            TurnOnEditorLights();

            DesignInfo editedDesign = ShapeManager.Instance.GetDesign();

            SetVisibleTab(ReferenceManagerStart.Instance.toolsTabButton);

            // A design with a stored background colour gets it both in the scene and on the
            // matching swatch.
            if(ShapeManager.Instance.GetDesign().bgColor != null)
            {
                UpdateSelectedBgColorButton(ShapeManager.Instance.GetDesign().bgColor);
                SetBackgroundColor(editedDesign.bgColor);
            }

            if(ChallengeManager.Instance.activeChallenge != null)
            {
                ReferenceManagerStart.Instance.challengeTitleLabel.text = ChallengeManager.Instance.activeChallenge.title;
                ReferenceManagerStart.Instance.challengeDescriptionLabel.text = ChallengeManager.Instance.activeChallenge.subtitle;
            }
            
            // The open menu popup is destroyed through its parent.
            if(PopupManager.Instance.currentMenuPopup != null)
            {
                Destroy(PopupManager.Instance.currentMenuPopup.transform.parent.gameObject);
            }

            // On low-memory devices the gallery data is dropped while editing.
            if(PerfManager.Instance != null && (PerfManager.Instance.IsLowMemoryDevice() || PerfManager.Instance.IsInLowMemoryState()))
            {
                ClearGalleryItems();
            }

            SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();

            EventManager.EnableHomeScreenCameras(false,false,false);
            EventManager.EnableEditorCameras(true);

            if(SelectedGalleryItem.Instance.gameObject.activeSelf)
            {
                SelectedGalleryItem.Instance.gameObject.SetActive(false);
            }

            ShapeManager.Instance.isEditorEnabled = true;

            if(TextPanelState.Instance != null)
            {
                TextPanelState.Instance.OnLayerSelect(null, false);
            }

            if(DimensionsManager.Instance != null)
            {
                ReferenceManagerStart.Instance.dimensionsButton.ChangeSelection(DimensionsManager.Instance._enabled);
            }

            ShapeManager.Instance.rotationHandlesOn = false;

            if(editedDesign.designType == EnuDesignType.Voxel)
            {
                ReferenceManagerStart.Instance.blockerUIDimensionInfo.SetActive(DimensionsManager.Instance._enabled);
                if(DimensionsManager.Instance._enabled)
                {
                    Singleton<World>.Instance.SetDimensionsFromData();
                }
            }
            else
            {
                // The dimensions button works for every type except ToyDesigner, which needs the
                // advanced control toggle on.
                ReferenceManagerStart.Instance.dimensionsButton.enabled = editedDesign.designType != EnuDesignType.ToyDesigner || (ShapePanelManager.Instance && ShapePanelManager.Instance.advancedControlToggle.value);
            }

            if (editedDesign.designType == EnuDesignType.Hero)
            {
                NGUITools.SetLayer(HeroEditor.Instance.editorHero.gameObject, LayerMask.NameToLayer("Shapes"));
            }

            // Mode evaluation runs after isEditorEnabled and the type flags above are set.
            ShapeManager.Instance.EvaluateMode();
            Competition.Instance.SetCompetitionDescriptionPanelState(currentModule == EnuDesignType.Competition, editedDesign.designType);

            if(currentModule != EnuDesignType.Competition && editedDesign.designType != EnuDesignType.Avatar && editedDesign.designType != EnuDesignType.Doodler && editedDesign.designType != EnuDesignType.Hero)
            {
                ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(true);
                ReferenceManagerStart.Instance.viewportColorOptions.topLeft = editedDesign.designType == EnuDesignType.Voxel? ReferenceManagerStart.Instance.voxelColorTopLeft : ReferenceManagerStart.Instance.shaperColorTopLeft;
                ReferenceManagerStart.Instance.viewportColorOptions.bottomRight = editedDesign.designType == EnuDesignType.Voxel? ReferenceManagerStart.Instance.voxelColorBottomRight : ReferenceManagerStart.Instance.shaperColorBottomRight;
            }

            // Someone else's design outside a competition offers the purchase prompt when it has a
            // price (cost not -1) and the user has enough tokens.
            if(!ownerOfCurrentDesign && currentModule != EnuDesignType.Competition && selectedDesign.cost != -1 && SocialManager.Instance.tokens >= selectedDesign.cost)
            {
                ShowBuyDesignControls();
            }

            // Tutorials other than "character" shield the tabs and hide the palette.
            if(TutorialManager.Instance.IsATutorialRunning() && TutorialManager.Instance.currentTutorial != "character")
            {
                ReferenceManagerStart.Instance.panelShield.SetActive(true);
                ToggleShieldOnTabButtons(true);
                ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    /// <summary>
    /// Handles a palette swatch tap. A new swatch, or a selected shape whose material differs from
    /// it, applies the colour; tapping the current swatch again closes an open custom picker or
    /// else opens it. Except when closing the picker, the material sliders are set to the swatch
    /// values.
    /// </summary>
    public void ChangeColour(PaletteColor paletteColor)
    {
        bool sameColour = false;
        //check to see if we're dealing with the same colour as the thing we've currently selected so we know whether to display the shape colour options
        if(ShapeManager.Instance.selectedShapes.Count > 0 && ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.color == paletteColor.GetComponent<Renderer>().material.color &&
           (ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.GetFloat("_Metallic") == paletteColor.metallic &&
            ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.GetFloat("_Glossiness") == paletteColor.smoothness &&
            ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.GetFloat("_BumpScale") == paletteColor.normalStrength))
        {
            // Same colour means the first selected shape matches the swatch in colour and in
            // metallic, glossiness and bump scale.
            sameColour = true;
        }

        bool changeFromSliders = true;

        if(ReferenceManagerStart.Instance.currentColor != paletteColor.transform || (!sameColour && ShapeManager.Instance.selectedShapes.Count > 0))
        {
            ReferenceManagerStart.Instance.SetCurrentColor(paletteColor.transform);
            
            Color toChange = paletteColor.GetComponent<Renderer>().material.color;

            // Voxel designs pick the colour in the voxel world; other designs colour the selected
            // shapes through ShapeManager.
            if(ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
            {
                Singleton<World>.Instance.modifyTerrain.SelectColour(paletteColor.transform, true);
            }
            else
            {
                ShapeManager.Instance.SetMaker3DColor(toChange, paletteColor);
            }
        }
        else if(ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.activeSelf)
        {
            // Closing the picker leaves the sliders as the user last set them.
            HideColourPicker();
            changeFromSliders = false;
        }
        else
        {
            ShapeManager.Instance.ShowColourPicker();
        }

        if(changeFromSliders)
        {
            ReferenceManagerStart.Instance.sliderMetallic.value = paletteColor.metallic;
            ReferenceManagerStart.Instance.sliderSmoothness.value = paletteColor.smoothness;
            ReferenceManagerStart.Instance.sliderNormalStrength.value = paletteColor.normalStrength;
        }
    }

    /// <summary>
    /// Hides the custom colour picker and brings back the palette, except in competitions and for
    /// Doodler, Hero and Avatar designs. Outside tutorials it unshields the tabs, and it advances a
    /// tutorial that is waiting for the picker to close.
    /// </summary>
    public void HideColourPicker()
    {
        EnuDesignType activeDesignType = (ShapeManager.Instance.GetDesign() != null)? ShapeManager.Instance.GetDesign().designType: EnuDesignType.NoModule;

        if(ReferenceManagerStart.Instance.shaperCustomColorPickerPanel)
        {
            ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.SetActive(false);
        }

        EnuDesignType activeDesignType2 = (ShapeManager.Instance.GetDesign() != null)? ShapeManager.Instance.GetDesign().designType: EnuDesignType.NoModule;
        if(currentModule != EnuDesignType.Competition && activeDesignType2 != EnuDesignType.Doodler && activeDesignType2 != EnuDesignType.Hero && activeDesignType2 != EnuDesignType.Avatar)
        {
            ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(true);
        }

        if(!TutorialManager.Instance.IsATutorialRunning())
        {
            ToggleShieldOnTabButtons(false);
        }

        if(TutorialManager.Instance != null && TutorialManager.Instance.awaitingHiddenColourPicker)
        {
            TutorialManager.Instance.ProgressTutorial();
        }
    }

    /// <summary>
    /// Puts back the colour and material values saved in the orig fields on the picker, the preview
    /// sphere, the current swatch and every selected shape.
    /// </summary>
    public void ResetCurrentColor()
    {
        //Restore original values (excluding position and rotation) if cancel button is pressed...
        ColorPicker.Instance.activeColor = origColor;
        // The picker cursor is refreshed after activeColor is set so the two agree.
        ColorPicker.Instance.RefreshCursor();

        sphereRenderer.material.SetFloat("_Metallic", origMetallic);
        sphereRenderer.material.SetFloat("_Glossiness", origSmoothness);
        sphereRenderer.material.SetFloat("_BumpScale", origNormal);

        //this changes the swatch that the shapes actually assign values from
        PaletteColor curColor = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
        
        // The swatch component is restored as well as its material, because shapes take their
        // values from the component.
        curColor.metallic = origMetallic;
        curColor.smoothness = origSmoothness;
        curColor.normalStrength = origNormal;
        
        ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_Metallic", origMetallic);
        ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_Glossiness", origSmoothness);
        ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.SetFloat("_BumpScale", origNormal);

        if(ShapeManager.Instance.selectedShapes.Count > 0)
        {
            //change the color of any selected shapes as well
            foreach(GameObject shape in ShapeManager.Instance.selectedShapes)
            {
                // Each shape is stamped at ShapeManager's current time.
                ViewShape currentShapeViewScript = shape.GetComponent<ViewShape>();
                currentShapeViewScript.SetColor("_Color", origColor, ShapeManager.Instance.CurrentTime);
                currentShapeViewScript.SetMetallic(origMetallic, ShapeManager.Instance.CurrentTime);
                currentShapeViewScript.SetSmoothness(origSmoothness, ShapeManager.Instance.CurrentTime);
                currentShapeViewScript.SetNormalStrength(origNormal, ShapeManager.Instance.CurrentTime);
            }
        }
    }

    /// <summary>
    /// Restores custom background swatches from PlayerPrefs under "BG_" plus the button name.
    /// Stored values are hex, with '#' added when missing so ColorUtility can parse them.
    /// </summary>
    public void LoadLocalBackgroundColorPalette()
    {
        for(int i=0; i< ReferenceManagerStart.Instance.bgColorButtons.Length; i++)
        {
            string buttonName = ReferenceManagerStart.Instance.bgColorButtons[i].name;
            
            if(PlayerPrefs.HasKey("BG_" + buttonName))
            {
                string savedSwatch = PlayerPrefs.GetString("BG_" + buttonName);

                if(!savedSwatch.StartsWith("#"))
                {
                    savedSwatch = "#" + savedSwatch;
                }

                Color finalColor = new Color();

                ColorUtility.TryParseHtmlString(savedSwatch, out finalColor);

                // After the sprite colour changes, SetColourByThreshold re-derives its look from
                // it.
                ReferenceManagerStart.Instance.bgColorButtons[i].transform.Find("color").GetComponent<UISprite>().color = finalColor;
                ReferenceManagerStart.Instance.bgColorButtons[i].GetComponent<SetColourByThreshold>().SetFromSource();
            }
        }
    }

    /// <summary>
    /// Stores the colour as RRGGBB without alpha: (255, 128, 0) becomes "FF8000".
    /// </summary>
    public void SaveLocalBackgroundColor(string buttonName, Color32 color)
    {
        string hexName = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");

        PlayerPrefs.SetString("BG_" + buttonName, hexName);
    }

    /// <summary>
    /// Cancel undoes the picker's changes before closing it.
    /// </summary>
    public void CancelColorPicker()
    {
        ResetCurrentColor();

        HideColourPicker();
    }

    /// <summary>
    /// Sets the scene gradient from a hex string with or without '#': the top takes the colour and
    /// the bottom a 20% darker copy. In the editor, the '#' form is also stored in the edited
    /// design.
    /// </summary>
    public void SetBackgroundColor(string hexCode)
    {
        Color color = new Color();
        string hexColor = hexCode.StartsWith("#")? hexCode : "#" + hexCode;

        ColorUtility.TryParseHtmlString(hexColor, out color);

        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = color;
        // -0.2 multiplies each channel by 0.8, so red 0.5 becomes 0.4.
        ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = ChangeColorBrightness(color, -0.2f);

        if(ShapeManager.Instance.isEditorEnabled)
        {
            ShapeManager.Instance.GetDesign().bgColor = hexColor;
        }
    }

    /// <summary>
    /// Converts to RRGGBB hex and reuses the string overload, so the design stores the same format
    /// either way.
    /// </summary>
    public void SetBackgroundColor(Color32 color)
    {
        string hexCode = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");

        SetBackgroundColor(hexCode);
    }

    /// <summary>
    /// Reads width and depth from the inputs, 80 when empty, clamps them to
    /// minBaseSize..maxBaseSize, writes the clamped values back, and scales the base. Non-numeric
    /// text makes int.Parse throw.
    /// </summary>
    public void SetBaseSize(UIInput widthLabel, UIInput heightLabel)
    {
        float x = 80;
        float z = 80;

        if(!String.IsNullOrEmpty(widthLabel.value))
        {
            x = Mathf.Clamp(int.Parse(widthLabel.value), (int)minBaseSize.x, (int)maxBaseSize.x);
        }

        if(!String.IsNullOrEmpty(heightLabel.value))
        {
            z = Mathf.Clamp(int.Parse(heightLabel.value), (int)minBaseSize.y, (int)maxBaseSize.y);
        }

        widthLabel.value = x.ToString();
        heightLabel.value = z.ToString();

        // Apply size to the base
        Vector3 baseScale = new Vector3((1.1f / 32.0f) * x, 2.75f, (1.1f / 32.0f) * z);
        // Each unit scales the base by 1.1/32 and tiles the texture by 32/160 = 0.2, so 64 gives a
        // scale of 2.2 and a tiling of 12.8.
        Vector2 baseTextureTiling = new Vector2((32.0f / 160.0f) * x, (32.0f / 160.0f) * z);

        ReferenceManagerEditor.Instance.baseObject.transform.localScale = baseScale;
        ReferenceManagerEditor.Instance.baseObject.GetComponent<MeshRenderer>().material.mainTextureScale = baseTextureTiling;
    }

    public static Color ChangeColorBrightness(Color color, float correctionFactor)
    {
        float red = color.r;
        float green = color.g;
        float blue = color.b;

        if(correctionFactor < 0)
        {
            // A negative factor scales each channel by 1 + factor: -0.2 turns (0.5, 0.5, 1) into
            // (0.4, 0.4, 0.8).
            correctionFactor = 1 + correctionFactor;
            red *= correctionFactor;
            green *= correctionFactor;
            blue *= correctionFactor;
        }
        else
        {
            red = (255 - red) * correctionFactor + red;
            green = (255 - green) * correctionFactor + green;
            blue = (255 - blue) * correctionFactor + blue;
        }

        return new Color(red, green, blue);
    }

    /// <summary>
    /// Leaves the editor. It closes open overlays, silently saves a changed design and returns, or
    /// deletes an empty one; otherwise it tears the editor down and sends the user to the right
    /// screen. A save or a pending shape-editor dialog ends the call early, and LeaveEditor is
    /// expected to be called again afterwards.
    /// </summary>
    public void LeaveEditor(bool fromNotification = false, bool viewMoreChallengeDesigns = false)
    {
        // Normal is the fallback type when the editor holds no design.
        EnuDesignType currentModuleInEditor = EnuDesignType.Normal;
        DesignInfo editorDesignInfo = ShapeManager.Instance.GetDesign();
        if(editorDesignInfo != null)
        {
            currentModuleInEditor = editorDesignInfo.designType;
        }

        //reset in case something got stuck
        if(completeRotationActive)
        {
            CancelCompleteSpin(false);
        }

        // Overlays are closed before any save or teardown.
        if(ChallengeManager.Instance.galleryRootObject.activeSelf)
        {
            ChallengeManager.Instance.CloseChallengeGallery();
        }

        if(HelpManager.Instance.helping || HelpManager.Instance.currentMoviePanel.activeSelf)
        {
            HelpManager.Instance.CloseMoviePanel();
        }

        if(ShapePanelManager.Instance && ShapePanelManager.Instance.categoryRootPanel.activeSelf)
        {
            ShapePanelManager.Instance.CloseCategoryPanel();
        }

        if(VoxelPanelManager.Instance && VoxelPanelManager.Instance.categoryRootPanel.activeSelf)
        {
            VoxelPanelManager.Instance.CloseCategoryPanel();
        }
        
        // With the shape editor open, only that editor is dealt with: a drawing is discarded,
        // otherwise the save dialog is shown, and this call returns.
        if(ShapeEditor.IsShapeEditorEnabled)
        {
            if(ShapeEditor.Instance.drawShape)
            {
                ShapeEditor.Instance.DiscardChanges();
                return;
            }
            else
            {
                ShapeEditor.Instance.ShowSaveDialog();
                return;
            }
        }
        
        // Resets to the tools tab and hides the palette before teardown.
        SetVisibleTab(ReferenceManagerStart.Instance.toolsTabButton);
        ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(false);

        if(ShapePanelManager.Instance != null && !ShapeEditor.IsShapeEditorEnabled && ShapePanelManager.Instance.drawButton.isSelected)
        {
            ShapePanelManager.Instance.drawButton.ChangeSelection(false);
            ShapePanelManager.Instance.OnDrawButtonClicked();
        }
        
        if(ReferenceManagerStart.Instance.shaperCustomColorPickerPanel != null && ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.activeSelf)
        {
            HideColourPicker();
        }

        // Gears stops the running machine; Avatar drops its pose data.
        if(currentModuleInEditor == EnuDesignType.Gears)
        {
            GearsManager.Instance.ToggleMachinePower(false, false);
            GearsManager.Instance.gearVariablesPanel.SetActive(false);
        }
        else if(currentModuleInEditor == EnuDesignType.Avatar)
        {
            Controller.Instance.characterPoser.ClearBoneData();
        }

        ChallengeManager.Instance.challengeDescriptionObject.SetActive(false);
        MaskedMakers.Instance.HideMaskedMakersOnCompleteScreen(true);
        HideBuyDesignControls(true);

        if(ShapeCapture.Instance.rootPanel.activeInHierarchy)
        {
            ShapeCapture.Instance.Cancel(false);
        }

        //if the editor isn't empty, silenty save the design that was being edited
        if(editorDesignInfo != null && currentModule != EnuDesignType.Curator && !Competition.Instance.browsingCompetitionEntries)
        {
            // A save is needed when the design changed since the last save, the view of a saved
            // design was rotated, a snapshot is pending, or a saved design has no thumbnail while
            // no login change is in progress.
            if((editorDesignInfo.lastChange != ShapeManager.Instance.lastChangeSaveTime) || (ShapeManager.Instance.viewRotatedSinceSave && !editorDesignInfo.neverSaved) || ShapeManager.Instance.needsASnapshot || (!editorDesignInfo.neverSaved && editorDesignInfo.snapshotThumbnail == null && !SocialManager.Instance.m_bLoggingInOutInProgress))
            {
                // Only non-empty designs are saved here; empty ones fall through to the deletion
                // checks below.
                if(!DesignIsEmpty(editorDesignInfo))
                {
                    // The first real design, Hero excluded, is reported once and congratulated
                    // with a popup.
                    if(!SocialManager.Instance.userHasCreatedFirstDesign && editorDesignInfo.designType != EnuDesignType.Hero)
                    {
                        SocialManager.Instance.userHasCreatedFirstDesign = true;

                        SocialManager.Instance.UserCreatedFirstDesign();

                        LanguageManager lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle2"), lm.GetTextValue("PopupContent2"), lm.GetTextValue("ButtonOk"));        
                    }

                    // A never-saved design sets creatingNewDesign, so the routing after the save
                    // opens it in My Designs.
                    if(editorDesignInfo.neverSaved)
                    {
                        Instance.creatingNewDesign = true;
                    }

                    ShapeManager.Instance.SaveCanvas(true, fromNotification);

                    // The save runs on its own, and this flag records that this call stopped
                    // before teardown.
                    savingDesignInLeaveEditor = true;
                    return;
                }
            }
        }

        savingDesignInLeaveEditor = false;

        // An empty design of the user's own: if it was saved before, the user is asked whether to
        // delete it; if it was never saved and is the resume target, it is deleted without asking.
        if(editorDesignInfo != null && DesignIsEmpty(editorDesignInfo) && editorDesignInfo.authorID == SocialManager.Instance.m_nUserID)
        {
            if(!editorDesignInfo.neverSaved)
            {
                if(SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("DialogTitle7"), lm.GetTextValue("DialogContent9"), lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"), this.gameObject, "DeleteDesignConfirmation");
                }
                else
                {
                    PopupManager.Instance.ShowYesNoPopup("Delete Design", "Are you sure you want to delete this design?", "YES", "NO", this.gameObject, "DeleteDesignConfirmation", PopupType.message, 10, false);
                }

                return;
            }
            else if(ShapeManager.Instance.lastEditedDesignId == editorDesignInfo.globalUID)
            {
                // Empty design, but never saved and it was the last edited design.
                DeleteDesignConfirmation(true);
                // DeleteDesignConfirmation clears the canvas and calls LeaveEditor again, so this
                // call stops.
                return;
            }
        }

        // Editor teardown: mode, canvas, type-specific data and every editor object are cleared or
        // hidden.
        ShapeManager.Instance.ResetMode();

        if(ReferenceManagerSplash.Instance && ReferenceManagerSplash.Instance.poweredBySprite != null)
        {
            ReferenceManagerSplash.Instance.poweredBySprite.SetActive(true);
        }

        ShapeManager.Instance.HideMessageAtTop();
        ShapeManager.Instance.ClearCanvas(true);

        if(editorDesignInfo != null && currentModuleInEditor == EnuDesignType.Doodler)
        {
            Singleton<DoodlerIO>.Instance.painter.ClearModel();
            Singleton<DoodlerIO>.Instance.painter.ClearCurves();
        }
        else if(editorDesignInfo != null && currentModuleInEditor == EnuDesignType.Gears)
        {
            GearsManager.Instance.RemoveGearsFromList();
        }
        else if(currentModuleInEditor == EnuDesignType.Hero)
        {
            // The Hero model goes back to the "Hero" layer, undoing the "Shapes" layer set on
            // entry.
            NGUITools.SetLayer(HeroEditor.Instance.editorHero.gameObject, LayerMask.NameToLayer("Hero"));
        }

        if(ReferenceManagerEditor.Instance.avatarObject)
        {
            ReferenceManagerEditor.Instance.avatarObject.SetActive(false);
        }
        if(ReferenceManagerEditor.Instance.doodlerObject)
        {
            ReferenceManagerEditor.Instance.doodlerObject.SetActive(false);
        }
        if(ReferenceManagerEditor.Instance.voxelObject)
        {
            ReferenceManagerEditor.Instance.voxelObject.SetActive(false);
        }
        if(ReferenceManagerEditor.Instance.platformObject)
        {
            ReferenceManagerEditor.Instance.platformObject.SetActive(false);
        }
        if(ReferenceManagerEditor.Instance.directionalLighting)
        {
            ReferenceManagerEditor.Instance.directionalLighting.SetActive(false);
        }

        if(WarningManager.Instance != null)
        {
            WarningManager.Instance.ClearAllWarnings(true);
        }

        if(TutorialManager.Instance != null && TutorialManager.Instance.IsATutorialRunning())
        {
            TutorialManager.Instance.ExitAllTutorials();
        }

        if(Singleton<DoodlerIO>.Instance != null)
        {
            Singleton<DoodlerIO>.Instance.doodlerIsActive = false;
        }

        if(Controller.Instance != null)
        {
            Controller.Instance.SetActive(false);
        }

        if(Singleton<World>.Instance != null)
        {
            Singleton<World>.Instance.isActive = false;
        }

        if(ReferenceManagerSplash.Instance.poweredBySprite != null)
        {
            ReferenceManagerSplash.Instance.poweredBySprite.SetActive(false);
        }

        ColorPicker.EnableOrDisableDropper(false);

        ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(false);
        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
        ShapeManager.Instance.selectedAttachmentPoint = null;

        // The editor is marked off before the routing below, which may start GoToEditor again.
        ShapeManager.Instance.isEditorEnabled = false;
        EventManager.EnableEditorCameras(false);
        // The hero model stays visible only when the profile panel is open.
        if (HeroEditor.Instance.editorHero != null)
        {
            HeroEditor.Instance.editorHero.gameObject.SetActive(UserSettings.Instance.profileMasterPanel.activeSelf);
        }

        // Routing runs in strict precedence, first match wins: a pending hero edit, viewing more
        // challenge designs, a non-competition notification, a competition notification, browsing
        // competition entries, the Curator module, a newly created design, a challenge, an
        // ordinary owned or empty session, a design from the gallery or a copy, and finally the
        // module popup.
        if(HeroEditor.Instance.goToEditHero)
        {
            HeroEditor.Instance.goToEditHero = false;
            // A pending hero edit opens the user's Hero, or creates one when none exists.
            if(GetUserHero() !=null)
            {
                selectedDesign = GetUserHero();                
                StartGoToEditor("Edit", UserSettings.Instance.gameObject);
            }
            else
                StartGoToEditor("Create", UserSettings.Instance.gameObject);

        }
        else if(viewMoreChallengeDesigns)
        {
            // Viewing more challenge designs returns to the main gallery tab with the home cameras
            // on.
            if(currentGallery != buttonGallery)
            {
                currentGallery = buttonGallery;
            }

            buttonMyDesigns.ChangeSelection(false);
            
            EventManager.EnableHomeScreenCameras(true, false, false);
            
            SetVisibleGallerySortButtons(SocialManager.Instance.m_eViewingPolicy);

            galleryRoot.SetActive(true);
        }
        else if(fromNotification && NotificationsManager.Instance.lastNotificationTypeClicked != "competition")
        {
            // Teacher-challenge notifications open the challenge screen; other notifications open
            // the design in My Designs, plus its comments for "comment" notifications.
            if(NotificationsManager.Instance.lastNotificationTypeClicked == "teacher_challenge")
            {
                ChallengeManager.Instance.ShowChallengeScreen();
            }
            else
            {
                EventManager.EnableHomeScreenCameras(true, true, false);
                
                if(selectedDesign != null)
                {
                    UserSettings.Instance.OnShowProfileMasterPanelClicked();
                    UserSettings.Instance.profileSettings.SetActive(false);
                    UserSettings.Instance.OnShowMyDesignsClicked(true);
                    ShowSelectedGalleryItem(true);
                    UserSettings.Instance.buttonProfile.ChangeSelection(false);
                }
                
                //if they selected to view their comments, show the panel
                if(NotificationsManager.Instance.lastNotificationTypeClicked == "comment")
                {
                    SelectedGalleryItem.Instance.ShowCommentsPanel();
                }
            }
        }
        else if(fromNotification && NotificationsManager.Instance.lastNotificationTypeClicked == "competition")
        {
            // Competition notifications return to the competition zone.
            SoftEnableHomeScreenCameras();
            HideSelectedGalleryItem(true);
            Competition.Instance.DisplayCompetitionZone(true, false, true);
        }
        else if(Competition.Instance.browsingCompetitionEntries)
        {
            // Leaving while browsing competition entries returns to the home cameras with the
            // competition description panel off.
            EventManager.EnableHomeScreenCameras(true, false, false);
            Competition.Instance.SetCompetitionDescriptionPanelState(false, EnuDesignType.Normal);
        }
        else if(currentModule == EnuDesignType.Curator)
        {
            // Curator sessions return to the module gallery with the selected item open.
            ChangeGallery(buttonModuleDesigns, true);
            EventManager.EnableHomeScreenCameras(true, false, false);
            ShowSelectedGalleryItem();
        }
        //for new designs, when saving is complete go to the module gallery and show the new Design
        else if(editorDesignInfo != null && creatingNewDesign && editorDesignInfo.designType != EnuDesignType.Hero)
        {
            // A just-created design is shown in My Designs with the "CreatedDesign" speech, and
            // creatingNewDesign is cleared.
            UserSettings.Instance.OnShowProfileMasterPanelClicked();
            UserSettings.Instance.OnHideProfileSettingsClicked();
            UserSettings.Instance.buttonProfile.ChangeSelection(false);
            UserSettings.Instance.OnShowMyDesignsClicked(false);

            UserSettings.Instance.speechBubbleMyDesigns.SaySomething("CreatedDesign");

            selectedDesign = editorDesignInfo;
            ShowSelectedGalleryItem();

            creatingNewDesign = false;
        }
        else if(ChallengeManager.Instance.cameThroughChallenge)
        {
            EventManager.EnableHomeScreenCameras(true, false, false);
            ChallengeManager.Instance.ShowChallengeScreen();
        }
        else if(editorDesignInfo == null && !duplicatedOthersDesign || (editorDesignInfo != null && !editorDesignInfo.neverSaved && editorDesignInfo.designType != EnuDesignType.Hero))
        {
            // && binds tighter than ||: this runs when there was no design and nothing was
            // duplicated, or when a saved non-Hero design was open, and lands in My Designs.
            UserSettings.Instance.OnShowProfileMasterPanelClicked();
            UserSettings.Instance.OnHideProfileSettingsClicked();
            UserSettings.Instance.buttonProfile.ChangeSelection(false);
            UserSettings.Instance.OnShowMyDesignsClicked(false);
            if(selectedDesign != null)
            {
                HideSelectedGalleryItem(true);
            }
        }
        //if the design was new or owned and from the gallery, skip the showcase and pop up straight away after they've done the save animation
        else if(designFromGallery || duplicatedOthersDesign)
        {
            // Designs opened from the gallery, or copies, return straight to the selected item.
            EventManager.EnableHomeScreenCameras(true, false, false);
            designFromGallery = false;
            if(selectedDesign != null)
            {
                ShowSelectedGalleryItem();
            }
        }
        else
        {
            if(ShapeManager.Instance != null)
            {
                SoftEnableHomeScreenCameras();
            }

            HideSelectedGalleryItem(true);
            // The fallback restores the default home gradient and shows the module popup, opening
            // the profile too for Hero designs.
            ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = new Color(129f/255f, 199f/255f, 197f/255f);
            ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = new Color(16f/255f, 174f/255f, 168f/255f);
            
            PopupManager.Instance.ShowModuleSelectionPopup(null);
            if(editorDesignInfo != null)
            {
                if(editorDesignInfo.designType == EnuDesignType.Hero)
                {
                    UserSettings.Instance.OnShowProfileMasterPanelClicked();
                }
            }
        }   

        // Per-session flags and the active challenge are cleared whichever route ran.
        duplicatedOthersDesign = false;

        // Unity unloads assets that nothing references any more, such as textures the editor
        // released.
        Resources.UnloadUnusedAssets();

        ChallengeManager.Instance.activeChallenge = null;

        UserSettings.Instance.LeftEditor();
        ShapeExplorer.Instance.Reset();

        // Outside the image-maker build, the font store is destroyed unless Chinese fonts were
        // used, and on low-memory devices it is destroyed regardless.
        if(TTFTextFontStore.Instance != null && !SocialManager.Instance.isImageMaker)
        {
            if((!TextPanelState.Instance.chineseFontsUsed ||PerfManager.Instance.IsLowMemoryDevice() || PerfManager.Instance.IsLowMemoryDevice()))
            {
                Destroy(TTFTextFontStore.Instance.gameObject);
            }
        }
    }

    /// <summary>
    /// Switches off the doodler, avatar controller and running tutorials, and hides the editor
    /// objects and lighting. It does not touch the cameras themselves.
    /// </summary>
    private void SoftEnableHomeScreenCameras()
    {
        if(Singleton<DoodlerIO>.Instance != null)
        {
            Singleton<DoodlerIO>.Instance.doodlerIsActive = false;
        }
        if(Controller.Instance != null)
        {
            Controller.Instance.SetActive(false);
        }
        if(TutorialManager.Instance.IsATutorialRunning())
        {
            TutorialManager.Instance.ExitAllTutorials();
        }
        if(ReferenceManagerEditor.Instance.avatarObject)
        {
            ReferenceManagerEditor.Instance.avatarObject.SetActive(false);
        }
        if(ReferenceManagerEditor.Instance.doodlerObject)
        {
            ReferenceManagerEditor.Instance.doodlerObject.SetActive(false);
        }
        if(ReferenceManagerEditor.Instance.voxelObject)
        {
            ReferenceManagerEditor.Instance.voxelObject.SetActive(false);
        }
        if(ReferenceManagerEditor.Instance.platformObject)
        {
            ReferenceManagerEditor.Instance.platformObject.SetActive(false);
        }
        if(ReferenceManagerEditor.Instance.directionalLighting)
        {
            ReferenceManagerEditor.Instance.directionalLighting.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the panel for the pressed editor tab and styles all tabs. The challenge tab also
    /// spawns a masked maker; any other tab destroys it. The printer tab is placed and shown only
    /// when SocialManager enables it.
    /// </summary>
    public void SetVisibleTab(UIButton button)
    {
        if(button == ReferenceManagerStart.Instance.challengeTabButton)
        {
            // Random.Range with ints excludes the upper bound, so the male and female models each
            // have a one-in-two chance.
            string makerName = UnityEngine.Random.Range(0, 2) == 0 ? "masked_maker_male" : "masked_maker_female";
            
            GameObject newMakerObj = Instantiate(Resources.Load<GameObject>("masked_makers/" + makerName), ReferenceManagerStart.Instance.challengeMakerTransform.position, ReferenceManagerStart.Instance.challengeMakerTransform.rotation) as GameObject;
            newMakerObj.transform.localScale = Vector3.one * ReferenceManagerStart.Instance.challengeMakerScale;
            newMakerObj.transform.parent = ReferenceManagerStart.Instance.challengeMakerTransform;
            newMakerObj.transform.localPosition = Vector3.zero;
            newMakerObj.transform.localRotation = Quaternion.identity;
            ReferenceManagerStart.Instance.challengeMaker = newMakerObj;
            // The new model and all its children go on the "DropDown" layer.
            SetLayerRecursively(newMakerObj, LayerMask.NameToLayer("DropDown"));
        }
        else if(ReferenceManagerStart.Instance.challengeMaker != null)
        {
            Destroy(ReferenceManagerStart.Instance.challengeMaker);
        }
        
        // NoModule when the editor holds no design.
        EnuDesignType importantModuleType = ShapeManager.Instance.GetDesign() != null? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule;

        if(importantModuleType == EnuDesignType.Shaper && ShapePanelManager.Instance != null && ShapePanelManager.Instance.categoryRootPanel.activeSelf)
        {
            ShapePanelManager.Instance.CloseCategoryPanel();
        }
        else if(importantModuleType == EnuDesignType.Voxel && VoxelPanelManager.Instance != null && VoxelPanelManager.Instance.categoryRootPanel.activeSelf)
        {
            VoxelPanelManager.Instance.CloseCategoryPanel();
        }

        ReferenceManagerStart.Instance.workspacePanel.SetActive(button == ReferenceManagerStart.Instance.workspaceTabButton);
        ReferenceManagerStart.Instance.challengePanel.SetActive(button == ReferenceManagerStart.Instance.challengeTabButton);
        ReferenceManagerStart.Instance.printerPanel.SetActive(button == ReferenceManagerStart.Instance.printerTabButton);

        bool isTutorialRestricted = TutorialManager.Instance.IsATutorialRunning() && !TutorialManager.Instance.ColorsAreVisible();
        // The palette shows only on the tools tab, outside competitions, for types other than
        // Avatar, Hero and Doodler, and not while a tutorial hides colours.
        ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(!isTutorialRestricted && button == ReferenceManagerStart.Instance.toolsTabButton
                                                                                               && currentModule != EnuDesignType.Competition
                                                                                               && importantModuleType != EnuDesignType.Avatar
                                                                                               && importantModuleType != EnuDesignType.Hero
                                                                                               && importantModuleType != EnuDesignType.Doodler);
        ReferenceManagerStart.Instance.challengeTabButton.gameObject.SetActive(ChallengeManager.Instance.activeChallenge != null);

        // The active tab is light grey and inactive tabs darker; the challenge and printer tabs
        // use white when active.
        Color colorToUseForTabToolsPanel = new Color(242f / 255, 242f / 255, 244f / 255);
        Color colorToUseForInactiveTabToolsPanel = new Color(165f/ 255, 169f / 255, 171f / 255);
        
        ReferenceManagerStart.Instance.printerTabButton.gameObject.SetActive(SocialManager.Instance.showPrinterTab);

        if(SocialManager.Instance.showPrinterTab)
        {
            float tabHeight = ReferenceManagerStart.Instance.toolsTabButton.GetComponent<UISprite>().localSize.y;
            float yPos = ReferenceManagerStart.Instance.toolsTabButton.transform.localPosition.y;
            float Yfloat = 0;
            int verticalSpace = 2;
            
            if(ReferenceManagerStart.Instance.challengeTabButton.gameObject.activeSelf)
            {
                ++verticalSpace;
            }
            int spaceBetweenTabButtons = 2;
            // The printer tab sits 2 tab heights plus 2 units per step above the tools tab, 3
            // steps when the challenge tab is visible: a height of 60 at y 100 gives 100 + 2 * 62
            // = 224.
            Yfloat = yPos + verticalSpace * (spaceBetweenTabButtons + tabHeight);
            
            ReferenceManagerStart.Instance.printerTabButton.transform.localPosition = new Vector3(ReferenceManagerStart.Instance.printerTabButton.transform.localPosition.x, Yfloat, ReferenceManagerStart.Instance.printerTabButton.transform.localPosition.z);


            ReferenceManagerStart.Instance.printerTabButton.GetComponent<UISprite>().color = (button == ReferenceManagerStart.Instance.printerTabButton) ? Color.white : colorToUseForInactiveTabToolsPanel;
            ReferenceManagerStart.Instance.printerTabButton.GetComponent<UIButton>().defaultColor = (button == ReferenceManagerStart.Instance.printerTabButton) ? Color.white : colorToUseForInactiveTabToolsPanel;
        }
        
        ReferenceManagerStart.Instance.workspaceTabButton.GetComponent<UISprite>().color = (button == ReferenceManagerStart.Instance.workspaceTabButton) ? colorToUseForTabToolsPanel : colorToUseForInactiveTabToolsPanel;
        ReferenceManagerStart.Instance.workspaceTabButton.GetComponent<UIButton>().defaultColor = (button == ReferenceManagerStart.Instance.workspaceTabButton) ? colorToUseForTabToolsPanel : colorToUseForInactiveTabToolsPanel;
        ReferenceManagerStart.Instance.toolsTabButton.GetComponent<UISprite>().color = (button == ReferenceManagerStart.Instance.toolsTabButton) ? colorToUseForTabToolsPanel : colorToUseForInactiveTabToolsPanel;
        ReferenceManagerStart.Instance.toolsTabButton.GetComponent<UIButton>().defaultColor = (button == ReferenceManagerStart.Instance.toolsTabButton) ? colorToUseForTabToolsPanel : colorToUseForInactiveTabToolsPanel;
        ReferenceManagerStart.Instance.challengeTabButton.GetComponent<UISprite>().color = (button == ReferenceManagerStart.Instance.challengeTabButton) ? Color.white : colorToUseForInactiveTabToolsPanel;
        ReferenceManagerStart.Instance.challengeTabButton.GetComponent<UIButton>().defaultColor = (button == ReferenceManagerStart.Instance.challengeTabButton) ? Color.white : colorToUseForInactiveTabToolsPanel;
    }

    /// <summary>
    /// Marks the swatch closest to hexColor, and stores it as the selected background button, or
    /// null when no swatch is close enough. A null hexColor changes nothing.
    /// </summary>
    public void UpdateSelectedBgColorButton(string hexColor)
    {
        if(hexColor == null)
        {
            return;
        }

        Color color = new Color();
        string prefixedHexColor = hexColor.StartsWith("#")? hexColor : "#" + hexColor;

        ColorUtility.TryParseHtmlString(prefixedHexColor, out color);
        int colourMatch = -1;

        for(int i=0; i < ReferenceManagerStart.Instance.bgColorButtons.Length; i++)
        {
            Color buttonColor = ReferenceManagerStart.Instance.bgColorButtons[i].transform.Find("color").GetComponent<UISprite>().color;

            //compare using a sqrMagnitude threshold
            Vector3 delta = new Vector3(color.r - buttonColor.r, color.g - buttonColor.g, color.b - buttonColor.b);    
            float diffMagSqr = delta.sqrMagnitude;
            // A swatch matches when the squared RGB distance is under 0.05: a difference of (0.1,
            // 0.1, 0.1) gives 0.03 and matches, while (0.2, 0.2, 0) gives 0.08 and does not. The
            // first match wins.
            if(diffMagSqr < 0.05f)
            {
                colourMatch = i;
                break;
            }
        }

        // Exactly one swatch, or none, shows its selection marker (child 0).
        for(int i=0; i < ReferenceManagerStart.Instance.bgColorButtons.Length; i++)
        {            
            ReferenceManagerStart.Instance.bgColorButtons[i].transform.GetChild(0).gameObject.SetActive(i == colourMatch);
        }   

        if(colourMatch == -1)
        {
            ReferenceManagerStart.Instance.selectedBgColorButton = null;
        }
        else
        {
            ReferenceManagerStart.Instance.selectedBgColorButton = ReferenceManagerStart.Instance.bgColorButtons[colourMatch];
        }
    }


    /// <summary>
    /// Tapping the swatch that is both selected and matching the scene colour opens the custom
    /// picker, saving the colour so Cancel can restore it; any other tap selects the swatch and
    /// applies its colour.
    /// </summary>
    public void BackgroundColorButtonPressed(UIButton button)
    {
        Color currentSelectedColor  = ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop;
        Color buttonColor = button.transform.Find("color").GetComponent<UISprite>().color;

        Vector3 delta = new Vector3(currentSelectedColor.r - buttonColor.r, currentSelectedColor.g - buttonColor.g, currentSelectedColor.b - buttonColor.b);    
        float diffMagSqr = delta.sqrMagnitude;
        bool colourMatch = (diffMagSqr < 0.05f);

        if(colourMatch && button == ReferenceManagerStart.Instance.selectedBgColorButton)
        {
            ReferenceManagerStart.Instance.origColor = buttonColor;

            ReferenceManagerStart.Instance.backgroundCustomColorPanel.SetActive(true);
            ReferenceManagerStart.Instance.backgroundCustomColorPicker.activeColor = buttonColor;
            ReferenceManagerStart.Instance.backgroundCustomColorPicker.RefreshCursor();

            ToggleShieldOnTabButtons(true);
        }
        else
        {
            ReferenceManagerStart.Instance.selectedBgColorButton = button;

            SetBackgroundColor(buttonColor);
            
            foreach(UIButton currentButton in ReferenceManagerStart.Instance.bgColorButtons)
            {
                currentButton.transform.GetChild(0).gameObject.SetActive(currentButton == button);
            }
        }
    }

    /// <summary>
    /// Restores the saved colour, then closes the panel.
    /// </summary>
    public void CancelBackgroundColorChange()
    {
        RevertBackgroundColor();

        CloseBackgroundColorPanel();
    }

    /// <summary>
    /// Restores the colour saved when the custom picker opened, on the scene, the selected swatch
    /// and the picker. It expects selectedBgColorButton to be set, which opening the picker
    /// ensures.
    /// </summary>
    public void RevertBackgroundColor()
    {
        SetBackgroundColor(ReferenceManagerStart.Instance.origColor);

        ReferenceManagerStart.Instance.selectedBgColorButton.transform.Find("color").GetComponent<UISprite>().color = ReferenceManagerStart.Instance.origColor;

        ReferenceManagerStart.Instance.backgroundCustomColorPicker.activeColor = ReferenceManagerStart.Instance.origColor;
        ReferenceManagerStart.Instance.backgroundCustomColorPicker.RefreshCursor();

        ReferenceManagerStart.Instance.selectedBgColorButton.GetComponent<SetColourByThreshold>().SetFromSource();
    }

    public void CloseBackgroundColorPanel()
    {
        ReferenceManagerStart.Instance.backgroundCustomColorPanel.SetActive(false);

        ToggleShieldOnTabButtons(false);
    }
    
    /// <summary>
    /// Tab shields block tab changes while a picker or tutorial step is active.
    /// </summary>
    public void ToggleShieldOnTabButtons(bool active)
    {
        foreach(GameObject shield in ReferenceManagerStart.Instance.tabShields)
        {
            shield.SetActive(active);
        }
    }
	
    public void EnableDimensionsButton(UISprite icon)
    {
        icon.spriteName = "MAK_Editor Buttons_ruler visible";
    }
    
    public void DisableDimensionsButton(UISprite icon)
    {
        icon.spriteName = "MAK_Editor Buttons_ruler invisible";
    }
	
    public void EndGrouping()
    {
        ShapeManager.Instance.ToggleGrouping();
    }

    /// <summary>
    /// Empty means no shapes for Shaper, Normal, ToyDesigner and Gears, an empty voxel world for
    /// Voxel, or no curves for Doodler. Every other type counts as non-empty.
    /// </summary>
    public bool DesignIsEmpty(DesignInfo editedDesign)
    {
        if(editedDesign.designType == EnuDesignType.Shaper || editedDesign.designType == EnuDesignType.Normal || editedDesign.designType == EnuDesignType.ToyDesigner || editedDesign.designType == EnuDesignType.Gears)
        {
            if(ShapeManager.Instance.shapes.Count == 0)
            {
                return true;
            }
        }
        if(editedDesign.designType == EnuDesignType.Voxel)
        {
            if(Singleton<World>.Instance.IsDesignEmpty())
            {
                return true;
            }
        }
        if(editedDesign.designType == EnuDesignType.Doodler)
        {
            if(Singleton<DoodlerIO>.Instance.painter.Doodle.curves.Count == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// true in GetComponentsInChildren includes inactive children, so the whole hierarchy changes
    /// layer.
    /// </summary>
    public void SetLayerRecursively(GameObject go, int layerNumber)
    {
        foreach(Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }

    /// <summary>
    /// Starts the complete-design flow. An empty design is only logged, and nothing happens while a
    /// tutorial runs; otherwise the editor UI is hidden, the avatar animation paused, and the
    /// snapshot coroutine started.
    /// </summary>
    public void CompleteDesignButtonPressed()
    {
        if(DesignIsEmpty(ShapeManager.Instance.GetDesign()))
        {
            SocialManager.Instance.LogAnalyticsEvent("Editor", "pressed finish design on empty design");
        }
        else if(!TutorialManager.Instance.IsATutorialRunning())
        {
            if(ReferenceManagerStart.Instance.challengePanel.activeSelf)
                ReferenceManagerStart.Instance.challengePanel.SetActive(false);

            SocialManager.Instance.LogAnalyticsEvent("Editor", "pressed finish design");
            SocialManager.Instance.LogAnalyticsScreen("Complete Design step 1");

            ShapeManager.Instance.DeselectAllShapes();
            
            // The author picture on the complete screen copies the hero picture texture, including
            // its emission map.
            CompleteStepsHandler.Instance.authorRenderer.sharedMaterial.mainTexture = UserSettings.Instance.heroPictureRenderer.sharedMaterial.mainTexture;

            CompleteStepsHandler.Instance.authorRenderer.sharedMaterial.SetTexture("_EmissionMap",UserSettings.Instance.heroPictureRenderer.sharedMaterial.mainTexture);

            if(ShapeManager.Instance.GetDesign().designType == EnuDesignType.Avatar)
            {
                ReferenceManagerStart.Instance.completeAvatarButton.SetActive(false);
                ReferenceManagerStart.Instance.completeChallengeAvatarObject.SetActive(false);
                Controller.Instance.HideUIPanels();
            
                // animationWasPlaying lets CancelCompleteSpin resume only an animation that was
                // playing.
                if(Controller.Instance.umaData.umaGenerator.animatorPlaying)
                {
                    Controller.Instance.avatarAnimation.Pause();                
                    Controller.Instance.avatarAnimation.animationWasPlaying = true;
                }
            }
            
            ShapeManager.Instance.ShowHideEditorSlidePanel(false, true);
            ReferenceManagerStart.Instance.tabButtonParent.SetActive(false);
            // Started by name, so it can also be stopped by name.
            StartCoroutine("CompleteReadyForSnapshot");
        }
    }

    /// <summary>
    /// Stops the spin. The orbit script first reads the camera's current orientation, so manual
    /// orbiting continues from there.
    /// </summary>
    public void PauseCompleteRotation()
    {
        if(_rotationParent != null)
        {
            //needs to update it's internal values from the current orientation of the object its attached to!
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues();
            iTween.Stop(_rotationParent);
        }
    }

    /// <summary>
    /// Restarts the looping spin at cameraSpinSpeed seconds per turn.
    /// </summary>
    public void ResumeCompletedRotation()
    {
        if(_rotationParent != null)
        {
            iTween.RotateBy(_rotationParent, iTween.Hash("z", -1.0f, "time", cameraSpinSpeed, "easetype", "linear", "looptype", "loop"));
        }
    }

    /// <summary>
    /// Ends the complete screen: it undoes any spin, hides the panel, syncs the orbit script,
    /// optionally slides the editor panel back, and restores the avatar UI and animation.
    /// </summary>
    public void CancelCompleteSpin(bool slideInPanel)
    {
        if(_rotationParent != null)
        {
            StopRotatingEditorShapesCamera();
        }

        CompleteStepsHandler.Instance.StopButtonJiggling();
        CompleteStepsHandler.Instance.completeMasterPanel.SetActive(false);
        
        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues();

        if(slideInPanel)
        {
            ShapeManager.Instance.ShowHideEditorSlidePanel(true, false);
        }

        if(ShapeManager.Instance.GetDesign().designType == EnuDesignType.Avatar)
        {
            ReferenceManagerStart.Instance.completeAvatarButton.SetActive(true);
            ReferenceManagerStart.Instance.completeChallengeAvatarObject.SetActive(ChallengeManager.Instance.activeChallenge != null);
            Controller.Instance.ShowUIPanels();

            if(Controller.Instance.avatarAnimation.animationWasPlaying)
            {
                Controller.Instance.avatarAnimation.Play();
            }
        }

        MaskedMakers.Instance.HideMaskedMakersOnCompleteScreen(false);

        UserSettings.Instance.profileButtonRoot.SetActive(true);
    }

    /// <summary>
    /// Marks the design shared, prepares it for saving when it changed since the last save, waits
    /// for the snapshot-and-save coroutine, then after 0.75 s opens the complete panel with the
    /// full-resolution snapshot.
    /// </summary>
    public IEnumerator CompleteReadyForSnapshot()
    {
        DesignInfo designInfo = ShapeManager.Instance.GetDesign();

        designInfo.isShared = true;

        if((ShapeManager.Instance != null) && (ShapeManager.Instance.GetDesign() != null))
        {
            if(ShapeManager.Instance.GetDesign().lastChange != ShapeManager.Instance.lastChangeSaveTime)
            {
                ShapeManager.Instance.PrepareCanvasToSave();
                designInfo.modificationDate = DateTime.Now;
            }
        }
        
        ChallengeManager.Instance.HideChallengeDescription();

        yield return StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false, false, true, false));

        yield return new WaitForSeconds(0.75f);
        ShowCompletePanel(ShapeManager.Instance.GetDesign().GetFullResSnapshot(false), designInfo.title, SocialManager.Instance.m_sUsername);
    }
    
    /// <summary>
    /// Fills the complete panel with the picture, title, description and author. The first time
    /// through it starts the mini tutorial, and the playback panel appears only for an unfinished
    /// active challenge while online. The photo overlay fades out afterwards.
    /// </summary>
    public void ShowCompletePanel(Texture2D texture, string picName, string authorName, bool resetPolaroidIcons=true)
    {        
        HelpManager.Instance.CloseMoviePanel();
        
        CompleteStepsHandler.Instance.hasDoneLastStep = false;
        
        ReferenceManagerStart.Instance.polaroidTitleInput.value = picName;
        ReferenceManagerStart.Instance.polaroidTitleInput.gameObject.SetActive(true);

        ReferenceManagerStart.Instance.polaroidDescriptionInput.value = ShapeManager.Instance.GetDesign().description;

        CompleteStepsHandler.Instance.broadcastUsernameLabel.text = SocialManager.Instance.m_sUsername + ":";
        
        // The public strikethrough shows when the design is not shared.
        CompleteStepsHandler.Instance.strikethroughPublic.SetActive(!ShapeManager.Instance.GetDesign().isShared);
        
        if(authorName != string.Empty)
        {
            string authorLabel = LanguageManager.Instance.GetTextValue("DetailsPanel1");
            if(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                authorLabel = ArabicFixer.Fix(authorLabel, false, false);   
            }

            ReferenceManagerStart.Instance.polaroidAuthorLabel.text = authorLabel + " " + authorName;
            ReferenceManagerStart.Instance.polaroidAuthorLabel.gameObject.SetActive(true);
        }
        else
        {
            ReferenceManagerStart.Instance.polaroidAuthorLabel.gameObject.SetActive(false);
        }

        // With a snapshot, the overlay is set to its colour and shown so it can fade; without one,
        // the photo is hidden.
        if(texture != null)
        {
            ReferenceManagerStart.Instance.polaroidUITexture.mainTexture = texture;

            ReferenceManagerStart.Instance.polaroidOverlaySprite.color = ReferenceManagerStart.Instance.polaroidOverlayColour;
            ReferenceManagerStart.Instance.polaroidOverlaySprite.gameObject.SetActive(true);
            
            ReferenceManagerStart.Instance.polaroidUITexture.gameObject.SetActive(true);
        }
        else
        {
            ReferenceManagerStart.Instance.polaroidUITexture.gameObject.SetActive(false);
        }

        CompleteStepsHandler.Instance.StopButtonJiggling();
        
        if(!SocialManager.Instance.userHasUsedFinishProcess)
        {
            CompleteStepsHandler.Instance.StartMiniTutorial();
        }
        else
        {
            CompleteStepsHandler.Instance.tutorial = false;
            CompleteStepsHandler.Instance.SetShieldVisibility(false); //in case the mini tutorial got stopped partway with the check on the shield that's active..
        }

        bool showPlayBackPanel = ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.status != "complete" && SocialManager.IsConnectedToInternet;
        CompleteStepsHandler.Instance.ResetToStandardPanel(showPlayBackPanel);
        CompleteStepsHandler.Instance.completeMasterPanel.SetActive(true);
        
        StartCoroutine(FadeOutPolaroidOverlay());
    }
    
    /// <summary>
    /// Lowers the overlay alpha by 0.01 per frame until it reaches zero: from 1.0 this takes 100
    /// frames. It does nothing if the overlay is hidden.
    /// </summary>
    private IEnumerator FadeOutPolaroidOverlay()
    {
        if(!ReferenceManagerStart.Instance.polaroidOverlaySprite.gameObject.activeSelf)
        {
            yield break;
        }
        
        while(ReferenceManagerStart.Instance.polaroidOverlaySprite.color.a > 0.0f)
        {
            Color adjustedColour = ReferenceManagerStart.Instance.polaroidOverlaySprite.color;
            adjustedColour.a -= 0.01f;
            ReferenceManagerStart.Instance.polaroidOverlaySprite.color = adjustedColour;

            yield return null;
        }
    }

    /// <summary>
    /// Closes the complete screen and saves a changed title or description. It then shows the
    /// challenge gallery for an active challenge when online, unless skipGallery is set; otherwise
    /// it restores the editor, rewards a first design, and leaves the editor.
    /// </summary>
    public void EndCompleteDesignProcess(bool skipGallery = false, bool viewMoreChallengeDesigns = false)
    {
        // The finish-process reward is granted only once and only online.
        if(SocialManager.Instance.m_bIsConnectedToInternet && !SocialManager.Instance.userHasUsedFinishProcess)
        {
            SocialManager.Instance.userHasUsedFinishProcess = true;
            SocialManager.Instance.AwardPoints("used_finish_process");
        }

        if(ReferenceManagerStart.Instance.toonCountdown.activeSelf)
        {
            ReferenceManagerStart.Instance.toonCountdown.SetActive(false);
        }

        CompleteStepsHandler.Instance.StopButtonJiggling();
        CompleteStepsHandler.Instance.completeMasterPanel.SetActive(false);
        CompleteStepsHandler.Instance.CurrentCompleteStep = 1;
        CompleteStepsHandler.Instance.tutorial = false;
        
        CompleteStepsHandler.Instance.authorRenderer.sharedMaterial.mainTexture = null;
        CompleteStepsHandler.Instance.authorRenderer.sharedMaterial.SetTexture("_EmissionMap",null);

        CancelCompleteSpin(false);

        ChallengeManager.Instance.ClearMeshReward();
        
        DesignInfo canvasInfo = ShapeManager.Instance.GetDesign();

        string updatedTitle = ReferenceManagerStart.Instance.polaroidTitleInput.value;
        string updatedDescription = ReferenceManagerStart.Instance.polaroidDescriptionInput.value;

        if(updatedTitle != canvasInfo.title || canvasInfo.description != updatedDescription)
        {
            canvasInfo.title = updatedTitle;
            canvasInfo.description = updatedDescription;
            canvasInfo.modificationDate = DateTime.Now;

            // Save time is matched to lastChange before saving, so LeaveEditor does not see this
            // edit as unsaved and save again.
            ShapeManager.Instance.lastChangeSaveTime = canvasInfo.lastChange;

            HandleSocialEvents.Instance.SaveChanges(canvasInfo, false);
        }

        if(!skipGallery && ChallengeManager.Instance.activeChallenge != null && SocialManager.Instance.m_bIsConnectedToInternet)
        {
            ChallengeManager.Instance.ShowChallengeGallery();
        }
        else
        {
            ShapeManager.Instance.ShowHideEditorSlidePanel(true, false);
            UserSettings.Instance.profileButtonRoot.SetActive(true);

            if(!SocialManager.Instance.userHasCreatedFirstDesign)
            {
                SocialManager.Instance.userHasCreatedFirstDesign = true;
                SocialManager.Instance.UserCreatedFirstDesign();

                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle2"), lm.GetTextValue("PopupContent2"), lm.GetTextValue("ButtonOk"));        
            }

            // viewMoreChallengeDesigns is passed on to choose LeaveEditor's gallery route.
            LeaveEditor(false, viewMoreChallengeDesigns);
        }
    }

    public void SubmitSelectedGalleryItemDescription()
    {
        SubmitDesignDescription(false);
    }

    /// <summary>
    /// Saves a new description for the editor's design, or the selected gallery design when
    /// fromCompleteProcess is false. Empty or unchanged text is ignored. In the complete-panel
    /// tutorial, a filled title with all shields active advances the step.
    /// </summary>
    public void SubmitDesignDescription(bool fromCompleteProcess = true) //fromCompleteProcess false for design gallery
    {
        string description = string.Empty;
        
        // The description comes from the input that fired the event, or else from the polaroid
        // description field.
        if(UIInput.current != null)
        {
            description =  UIInput.current.value;
            UIInput.current.RemoveFocus();
        }
        else
        {
            description = ReferenceManagerStart.Instance.polaroidDescriptionInput.value;
        }

        DesignInfo editedDesign  = fromCompleteProcess? ShapeManager.Instance.GetDesign() : selectedDesign;

        if(description != string.Empty && editedDesign.description != description)
        {
            editedDesign.description = description;
            editedDesign.modificationDate = DateTime.Now;

            ShapeManager.Instance.lastChangeSaveTime = editedDesign.lastChange;

            HandleSocialEvents.Instance.SaveChanges(editedDesign, false);
        }

        //if you reset the title, allow the file to save again
        if(fromCompleteProcess &&
           CompleteStepsHandler.Instance.tutorial && 
           ReferenceManagerStart.Instance.polaroidTitleInput.value != string.Empty &&
           CompleteStepsHandler.Instance.AllShieldsActive())
        {
            CompleteStepsHandler.Instance.AdvanceCompleteStep();
        }
    }

    private void StartRotateEditorShapesCamera()
    {
        // Creates a pivot at the orbit target plus its position shift, parents the editor camera
        // to it, and spins it; the camera's parent, rotation and position are saved first so
        // StopRotatingEditorShapesCamera can restore them.
        _rotationParent = new GameObject();

        _shapesCameraParent = ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent;
        _origCameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation;
        _origCameraPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;

        CameraOrbit editorCameraOrbitScript = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();

        _rotationParent.transform.position = editorCameraOrbitScript.target.transform.position + editorCameraOrbitScript.totalPositionShift;

        ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent = _rotationParent.transform;

        completeRotationActive = true;
        
        iTween.RotateBy(_rotationParent, iTween.Hash("z", -1.0f, "time", cameraSpinSpeed, "easetype", "linear", "looptype", "loop"));
    }

    private void StopRotatingEditorShapesCamera()
    {
        // The camera is re-parented before the pivot is destroyed, so it is not destroyed with it.
        ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent = _shapesCameraParent.transform;
        Destroy(_rotationParent);

        ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = _origCameraRotation;
        ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = _origCameraPosition;

        CameraOrbit editorCameraOrbitScript = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
        // The orbit script re-reads the restored transform so dragging starts from there.
        editorCameraOrbitScript.UpdateInternalValues();

        completeRotationActive = false;
    }
    
    [HideInInspector]
    public bool gettingMeshesForDesign = false;    
    
    /// <summary>
    /// Sliders reset by StartCountdown; recordingTimeSlider fills over the 30-second recording.
    /// </summary>
    public GameObject[] uiBlockers;
    public UISlider micSensitivitySlider;
    public UISlider recordingTimeSlider;
    /// <summary>
    /// Whether the user owns the design in the editor; set by ConfigureEditor and
    /// PurchaseActiveDesign, read by FinishGoingToEditor.
    /// </summary>
    public bool ownerOfCurrentDesign = false;
    
    /// <summary>
    /// Starts a video capture. It clears rewards and the panel, closes and deletes any previous
    /// movie file, starts the camera spin, and runs the countdown.
    /// </summary>
    public void StartRecordingVideo()
    {
        ChallengeManager.Instance.ClearMeshReward();
        CompleteStepsHandler.Instance.ClearForRecord();

        if(HelpManager.Instance.currentMoviePanel.transform.parent.gameObject.activeSelf)
        {
            HelpManager.Instance.CloseMoviePanel();

            if(File.Exists(HelpManager.Instance._currentMovie.path))
            {
                File.Delete(HelpManager.Instance._currentMovie.path);
            }
        }

        CompleteStepsHandler.Instance.deleteVideoWarningObject.SetActive(false);

        StartRotateEditorShapesCamera();
    
        videoCaptureCoroutine = StartCoroutine(StartCountdown());
    }

    /// <summary>
    /// Countdown before recording. It waits 1 s, shows the countdown effect, resets the sliders
    /// after 4 s, and starts recording once the effect's duration less 2.5 s has passed; recording
    /// then runs for 30 s. A 10 s effect gives 7.5 s in total, so 3.5 s after the slider reset.
    /// </summary>
    public IEnumerator StartCountdown()
    {
        ShapeManager.Instance.showLogo = true;
        yield return new WaitForSeconds(1.0f);
        ParticleSystem countdownPS = ReferenceManagerStart.Instance.toonCountdown.GetComponent<ParticleSystem>();
        float duration = countdownPS.duration;
        ReferenceManagerStart.Instance.toonCountdown.SetActive(true);
        float totalWaitTime = duration-2.5f;
        float showMicTime = 4.0f;
        float remainingTime = totalWaitTime-showMicTime;

        yield return new WaitForSeconds(showMicTime);

        micSensitivitySlider.value = 0f;
        recordingTimeSlider.value = 0f;

        yield return new WaitForSeconds(remainingTime);
        
        // If something hid the countdown in the meantime, recording never starts.
        if(ReferenceManagerStart.Instance.toonCountdown.activeSelf)
        {
            CompleteStepsHandler.Instance.StartRecording();
            // Every 0.01 s the slider grows by 0.000333, which is 0.0333 per second, so it fills
            // in about 30 s, the 2 + 28 s waited below.
            InvokeRepeating("IncreaseElapsedRecordingTime", 0.0f, 0.01f);
            
            yield return new WaitForSeconds(2.0f);
            
            ReferenceManagerStart.Instance.toonCountdown.SetActive(false);
            
            yield return new WaitForSeconds(28.0f);
        }
    }

    private IEnumerator VideoRecordingEnded()
    {
        CancelInvoke("IncreaseElapsedRecordingTime");
        micSensitivitySlider.value = 0f;
        ShapeManager.Instance.showLogo = false;
        
        StopRotatingEditorShapesCamera();

        CompleteStepsHandler.Instance.FinishRecording();

        yield return new WaitForSeconds(1.0f);

        ShortVideo tempShortVideo = CreateShortVideoFromLastCapture();
        
        HelpManager.Instance.PlayShortVideo(tempShortVideo);
        CompleteStepsHandler.Instance.hasDoneLastStep = true;
    }

    private void IncreaseElapsedRecordingTime()
    {
        recordingTimeSlider.value += 0.00333333333333333f / 10.0f;
    }

    /// <summary>
    /// Describes the last capture, capture.mov in the persistent data folder, as a local ShortVideo
    /// with title "capture" and extension ".mov".
    /// </summary>
    public ShortVideo CreateShortVideoFromLastCapture()
    {
        string shortMovie = Application.persistentDataPath + "/capture.mov";
        
        string movieTitle = Path.GetFileNameWithoutExtension(shortMovie);
        string movieExtension = Path.GetExtension(shortMovie);
        Debug.Log(movieTitle + "-------" + movieExtension);

        return new ShortVideo()
        {
            localFile = true, 
                title = movieTitle, 
                extension = movieExtension, 
                path = shortMovie, 
                isMovieCapture = true
        };
    }
    
    /// <summary>
    /// Moves the capture into the photo album; on success, the OK button calls PressedOKAfterSave
    /// to reset the panel.
    /// </summary>
    public void SaveCapturedVideoToDisk()
    {
        CompleteStepsHandler.Instance.deleteVideoWarningObject.SetActive(false);

        if(ReferenceManagerSplash.Instance.iOSVidCap.MoveVideoToAlbum("capture"))
        {
            PopupManager.Instance.ShowInfoPopup("Saved to Photo Album", "Your video has been saved to your photo album", "OK", this.gameObject, "PressedOKAfterSave");
        }
        else
        {
            PopupManager.Instance.ShowInfoPopup("Error saving to Photo Album", "There was a problem saving your video to the photo album", "OK");
        }
    }
    
    public void PressedOKAfterSave()
    {
        CompleteStepsHandler.Instance.ResetToStandardPanel(false);
    }
    
    /// <summary>
    /// Deletes the current movie file and returns the complete panel to its standard state.
    /// </summary>
    public void DeleteCapturedVideoConfirmation()
    {
        File.Delete(HelpManager.Instance._currentMovie.path);
        CompleteStepsHandler.Instance.ResetToStandardPanel(false);
    }
        
    /// <summary>
    /// Shares the design to the activity feed for 2 tokens. The checks run in order (enough tokens,
    /// non-empty text, terms accepted), and the first failing one pops in its error. On success the
    /// tokens are spent and the standard panel returns.
    /// </summary>
    public void DoActivityShare()
    {
        if(SocialManager.Instance.tokens >= 2)
        {
            if(CompleteStepsHandler.Instance.broadcastInput.value != string.Empty)
            {
                if(CompleteStepsHandler.Instance.broadcastTermsToggle.value == true)
                {
                    CompleteStepsHandler.Instance.broadcastErrorTerms.SetActive(false);
                    CompleteStepsHandler.Instance.broadcastErrorTokens.SetActive(false);
                    CompleteStepsHandler.Instance.descriptionError.SetActive(false);
                    SocialManager.Instance.ShareOnActivityFeed(CompleteStepsHandler.Instance.broadcastInput.value, ShapeManager.Instance.GetDesign().globalUID, HandleSocialEvents.Instance.gameObject);
                    PopupManager.Instance.ShowInfoPopup("Success!", "Your design will be reviewed and posted soon!", LanguageManager.Instance.GetTextValue("ButtonOk"));
                    SocialManager.Instance.UsedTokens(2);
                    CompleteStepsHandler.Instance.broadcastPanel.SetActive(false);
                    CompleteStepsHandler.Instance.standardMasterPanel.SetActive(true);
                    MaskedMakers.Instance.ShowMaskedMakersOnCompleteScreen();
                    
                    // While shield 3 is active in the tutorial, the step is advanced. With the
                    // record button hidden, the last step is marked done first so the advance
                    // moves past it.
                    if(CompleteStepsHandler.Instance.buttonShields[3].activeSelf)
                    {
                        //fix a problem where the email option is hidden and the 'updates' option is selected in tutorial, this makes it skip the email option
                        if(!CompleteStepsHandler.Instance.recordButton.activeSelf)
                        {
                            CompleteStepsHandler.Instance.hasDoneLastStep = true;
                        }
                        
                        CompleteStepsHandler.Instance.AdvanceCompleteStep();
                    }
                }
                else
                {
                    // Error pop-in: scale from zero to one over 0.5 s with easeOutBack, after any
                    // running tween is stopped.
                    CompleteStepsHandler.Instance.broadcastErrorTerms.transform.localScale = Vector3.zero;
                    CompleteStepsHandler.Instance.broadcastErrorTerms.SetActive(true);
                    iTween.Stop(CompleteStepsHandler.Instance.broadcastErrorTerms);
                    iTween.ScaleTo(CompleteStepsHandler.Instance.broadcastErrorTerms, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
                }
            }
            else
            {
                CompleteStepsHandler.Instance.descriptionError.transform.localScale = Vector3.zero;
                CompleteStepsHandler.Instance.descriptionError.SetActive(true);
                iTween.Stop(CompleteStepsHandler.Instance.descriptionError);
                iTween.ScaleTo(CompleteStepsHandler.Instance.descriptionError, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
            }
        }
        else
        {
            CompleteStepsHandler.Instance.broadcastErrorTokens.transform.localScale = Vector3.zero;
            CompleteStepsHandler.Instance.broadcastErrorTokens.SetActive(true);
            iTween.Stop(CompleteStepsHandler.Instance.broadcastErrorTokens);
            iTween.ScaleTo(CompleteStepsHandler.Instance.broadcastErrorTokens, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
        }
    }
}
