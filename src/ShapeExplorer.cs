/*
 * Runs the in-game shape shop as a singleton component. It shows packs of shapes for three design
 * types (shaper, blocker, hero), lists a chosen pack's shapes as cards, sells single shapes or
 * whole packs for tokens, runs a lucky-dip prize machine and searches the server for shapes.
 * Server replies come back asynchronously through the HandleSocialEvents object, which feeds
 * AddFeaturedPacks, FillPackMeshes and AwardLuckyDip. Unlocking a shape moves its id to the front
 * of the shared per-category id lists in HandleSocialEvents, saves its metadata and marks it
 * unlocked in the shop cards and in the editor palette grids. Pack thumbnails are cached as files
 * in the UI texture folder and are deleted on a language change so they are fetched again.
 */
using DataModel;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ShapeExplorer : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it holds the most recently awakened instance and is null before any
    /// instance has woken.
    /// </summary>
    public static ShapeExplorer Instance;

    // Main shape explorer objects
    public GameObject rootObject;
    public GameObject packsPanel;
    public GameObject cardsPanel;
    public GameObject luckyDipPanel;
    public GameObject cardPrefab;
    public GameObject luckyDipRewardPanel;
    public Card luckyDipRewardCard;
    public UIDraggableCamera cardsDraggableCamera;
    /// <summary>
    /// The three sort buttons are compared by reference to pick a design type. Any button that is
    /// neither shaperButton nor blockerButton is treated as Hero.
    /// </summary>
    public UIButtonSelectable shaperButton;
    public UIButtonSelectable blockerButton;
    public UIButtonSelectable heroButton;
    /// <summary>
    /// Selecting this button shows the lucky-dip machine instead of loading packs.
    /// </summary>
    public UIButtonSelectable luckyDipButton;

    // Pack panel
    public UIGrid packsGrid;
    public GameObject cardsLoadingIndicator;

    // Cards panel
    public UIGrid cardsGrid;
    public GameObject selectedPackObject;
    public UITexture selectedPackTex;
    public GameObject displayCardPanel;
    public Card displayCard;
    public GameObject buyCardButton;
    public GameObject addToDesignButton;
    public UISlider cardsScrollBar;

    // Lucky Dip stuff
    public bool luckyDipInProgress;
    /// <summary>
    /// Set in UseLuckyDip and cleared in GiveReward. While it is true, further dips are refused,
    /// and AwardLuckyDip plays the card animation instead of unlocking silently.
    /// </summary>
    public GameObject luckyDipMachine;
    public GameObject dummyCardPrefab;
    public Transform cardDummyStartTransform;
    public Transform cardDummyEndTransform;
    /// <summary>
    /// Holds the prize from AwardLuckyDip until GiveReward shows it. GiveReward waits for it to be
    /// non-null and then resets it to null.
    /// </summary>
    private DataModelMesh _meshToAward;
    /// <summary>
    /// Falling card placeholder created by DropDummyCard and destroyed by GiveReward.
    /// </summary>
    private GameObject _dummyCard;

    // Shopkeep
    public SpeechBubble shopkeepSpeechBubble;

    // Predefined packs
    public GameObject minePanel;
    public GameObject searchPanel;
    public UIButtonSelectable featuredUiButton;
    public GameObject shapePackPrefabObject;
    /// <summary>
    /// Maximum number of mesh ids that FillPackMeshes copies into an internal pack. Server packs
    /// use a fixed 100. Example: an internal category with 40 ids keeps only the first 25.
    /// </summary>
    public int internalPackLimit = 25;
    /// <summary>
    /// Server packs for each design type. AddFeaturedPacks appends to these lists, and this class
    /// never removes from them. LoadPacks uses an empty list as the signal to request packs from
    /// the server.
    /// </summary>
    public List<ShapePackData> shapePackDatas = new List<ShapePackData>();
    public List<ShapePackData> blockPackDatas = new List<ShapePackData>();
    public List<ShapePackData> heroPackDatas = new List<ShapePackData>();
    /// <summary>
    /// Built-in packs, found by packCategory rather than packId. FillPackMeshes and
    /// AddShapeToInternalPack fill their mesh lists, and ResetInternalPacks empties them.
    /// </summary>
    public ShapePackData[] shaperInternalPackDatas;
    public ShapePackData[] blockerInternalPackDatas;
    public ShapePackData[] heroInternalPackDatas;    

    // User tokens
    public GameObject userTokensObject;
    public GameObject flashInsufficientTokensObject;
    public Transform minusTokenPositionLuckyDip;
    public Transform minusTokenPositionGeneric;
    public UILabel userTokenCountLabel;

    // Editable title/description (used for shape and pack info)
    public UIInput rightPanelTitle;
    public BoxCollider titleInputCollider;
    public GameObject editTitleBackgroundObject;

    // Featured
    private string _visibleLeftPanel = "featured";
    /// <summary>
    /// Set to true when LoadPacks sends a pack request, so further clicks do not send another. This
    /// class only ever sets it to true.
    /// </summary>
    public bool packsLoading = false;
    public UIScrollView featuredScrollPanel;
    public UIDraggableCamera featuredDraggableCamera;
    public GameObject packsLoadingIndicator;
    /// <summary>
    /// Read when the lucky-dip tab opens, to decide whether to show the out-of-order sign for the
    /// current design type.
    /// </summary>
    public bool userHasNoShaperUnlocksLeft = false;
    public bool userHasNoBlockerUnlocksLeft = false;
    public bool userHasNoHeroUnlocksLeft = false;
    public GameObject outOfOrderSign;
    public ParticleSystem rainbowUnlockParticle;

    // Selected shape in shape info panel
    public GameObject minusOnePrefab;
    public Card shapeInfoCard;
    public GameObject shapeInfoPanelObject;
    public BoxCollider descriptionInputCollider;
    public GameObject editDescriptionBackgroundObject;
    public UILabel shapeInfoUnlockCostLabel;
    public UILabel shapeInfoImportedByLabel;
    public GameObject shapeInfoUnlockButton;
    public GameObject shapeInfoEditObject;
    public GameObject shapeInfoOwnedObject;
    public TagsFlow shapeInfoPopularTags;
    public TagsFlow shapeInfoMyTags;
    public GameObject shapeInfoAddTagLargeObject;
    public GameObject shapeInfoAddTagSmallObject;
    public BrowserItemClick[] shapeInfoTopDesigns;
    public OnDragShape[] onDragShapeRelatedMeshes;
    public UILabel attributionLabel;
    public GameObject removeButton;    
    public GameObject topDesignsObject;
    public int topDesignsYPosWithUnlock;
    public int topDesignsYPosWithoutUnlock;

    // Right panel pack
    public GameObject packInfoPanelObject;
    public UILabel packInfoTitleLabel;
    public UITexture packInfoTexture;
    public UILabel packInfoDescription;
    public UILabel packInfoCostLabel;
    public GameObject packInfoUnlockButton;
    public GameObject packInfoOwnedObject;
    public GameObject packInfoTopDesignParentObject;
    public BrowserItemClick[] packInfoTopDesigns;
    public ParticleSystem packInfoUnlockObjectParticleSystem;

    // Search
    public UILabel searchResultsLabel;
    public GameObject searchLoadingIndicator;
    public UIGrid searchGrid;
    public UIScrollView searchPanelScrollView;
    /// <summary>
    /// Search term remembered by SearchForShapes so that SearchResultsReceived can show it in the
    /// results label.
    /// </summary>
    public string awaitingSearch;
    public GameObject noResultsLabelObject;
    public UIInput searchInput;

    // Right hand side black panel
    public GameObject blackRightPanelObject;

    // Misc
    private bool _clicksLocked;
    public string CurrentCategory { get { return UserSettings.Instance.currentCategory; } }
    /// <summary>
    /// Empty string when no shape is selected.
    /// </summary>
    public string SelectedMeshId { get { return _currentlySelectedShape != null ? _currentlySelectedShape.uniqueID : string.Empty; } }
    /// <summary>
    /// -1 when no pack is being shown.
    /// </summary>
    public int SelectedPackId { get { return _currentlyDisplayedShapePack != null ? _currentlyDisplayedShapePack.packId : -1; } }
    public string SelectedPackCategory { get { return _currentlyDisplayedShapePack != null ? _currentlyDisplayedShapePack.packCategory : string.Empty; } }
    public string VisibleRightPanel { get { return _visibleRightPanel; } }
    /// <summary>
    /// Both flags come from which info panel is visible. UnlockShapeOrPack and UnlockPopupChoice
    /// test the shape case first, so the shape wins when both panels are active.
    /// </summary>
    private bool LookingAtShape { get { return shapeInfoPanelObject.activeSelf; } }
    private bool LookingAtPack { get { return packInfoPanelObject.activeSelf; } }
    private float _upperUnlockLabelY = 8;
    private float _lowerUnlockLabelY = -44;
    private int _currentLevelTutorialStage = -1;
    private string _visibleRightPanel = "luckyDip";
    private ShapePackData _currentlyDisplayedShapePack;
    private DataModelMesh _currentlySelectedShape;
    private bool _editorBarsCameraStateOnOpen;
    private OnDragShape _currentlySelectedDragShape;
    public UIButtonSelectable _selectedSortButton;
    /// <summary>
    /// Handle to the running small-image download, so GetSmallShapePackImages can stop it before
    /// starting a new one. The coroutine sets it back to null when it finishes.
    /// </summary>
    private IEnumerator _smallImageCoroutine;

    /// <summary>
    /// Publishes the singleton and defaults the sort button to shaper, so the first
    /// SortButtonSelected comparison and DesignTypeFromSortButton have a value.
    /// </summary>
    void Awake()
    {
        Instance = this;

        _selectedSortButton = shaperButton;
    }

    void Start()
    {
        // Paired with the unsubscribe in OnDestroy.
        LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
    }

    void OnDestroy()
    {
        // Checks HasInstance so that Instance is not accessed when no language manager exists.
        if (LanguageManager.HasInstance)
        {
            LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
        }
    }

    /// <summary>
    /// Cached pack images are language specific, because the download URL carries the language
    /// code. This deletes every top-level file in the UI texture folder whose name contains "pack",
    /// for example shape_pack_small_12.png, and then starts the download again.
    /// </summary>
    private void OnLanguageChanged(LanguageManager thisLanguageManager)
    {
        string folderPath = MakerAssets.PATH_UI_TEXTURES;
        DirectoryInfo source = new DirectoryInfo(folderPath);

        FileInfo[] filesNameArray = source.GetFiles("*", SearchOption.TopDirectoryOnly)
                        .Where(s => s.Name.Contains("pack"))
                        .ToArray();

        foreach (FileInfo file in filesNameArray)
        {
            File.Delete(file.FullName);
        }

        // The flag stays true until GetSmallShapePackImagesCoroutine reaches its end and clears
        // it.
        HandleSocialEvents.Instance.isFetchingShapePackSmallImages = true;

        GetSmallShapePackImages();
    }

    /// <summary>
    /// Get shape pack data by passing in the design type and category name.
    /// </summary>
    public ShapePackData GetShapePackData(EnuDesignType module, string category)
    {
        // Internal categories are searched in the module's internal array; all other categories
        // are searched in the module's server list. The first pack whose category matches is
        // returned, or null if none matches.
        List<ShapePackData> packDatas = new List<ShapePackData>();
        if (IsInternalCategory(category))
        {
            // Voxel maps to blocker packs and Shaper to shaper packs. Every other type, including
            // Hero and NoModule, maps to hero packs.
            packDatas = (module == EnuDesignType.Voxel) ?
                blockerInternalPackDatas.ToList() : (module == EnuDesignType.Shaper) ?
                shaperInternalPackDatas.ToList() : heroInternalPackDatas.ToList();
        }
        else
        {
            packDatas = (module == EnuDesignType.Shaper) ? shapePackDatas : (module == EnuDesignType.Voxel) ? blockPackDatas : heroPackDatas;
        }
        foreach (ShapePackData shapePackData in packDatas)
        {
            if (shapePackData.packCategory == category) return shapePackData;
        }
        return null;
    }

    /// <summary>
    /// Get shape pack data by passing in the pack id and category.
    /// </summary>
    public ShapePackData GetShapePackDataById(int id, string category)
    {
        // Internal packs are matched only by category, because the internal pack buttons built in
        // LoadPacks never set packId. Server packs are matched only by id, searching the shaper,
        // blocker and hero lists in that order.
        if (IsInternalCategory(category))
        {
            foreach (ShapePackData shapePackData in shaperInternalPackDatas) if (shapePackData.packCategory == category) return shapePackData;
            foreach (ShapePackData shapePackData in blockerInternalPackDatas) if (shapePackData.packCategory == category) return shapePackData;
            foreach (ShapePackData shapePackData in heroInternalPackDatas) if (shapePackData.packCategory == category) return shapePackData;
        }
        else
        {
            foreach (ShapePackData shapePackData in shapePackDatas) if (shapePackData.packId == id) return shapePackData;
            foreach (ShapePackData shapePackData in blockPackDatas) if (shapePackData.packId == id) return shapePackData;
            foreach (ShapePackData shapePackData in heroPackDatas) if (shapePackData.packId == id) return shapePackData;
        }
        return null;
    }

    public void ResetInternalPacks()
    {
        // Only the id lists are emptied. The next SelectPack of that pack sees a count of 0 and
        // asks the server again.
        foreach (ShapePackData shapePackData in shaperInternalPackDatas) shapePackData.meshIdsInPack.Clear();
        foreach (ShapePackData shapePackData in blockerInternalPackDatas) shapePackData.meshIdsInPack.Clear();
        foreach (ShapePackData shapePackData in heroInternalPackDatas) shapePackData.meshIdsInPack.Clear();
    }

    /// <summary>
    /// Open from main menu. Always goes to pack panel.
    /// </summary>
    public void OpenButtonClicked(GameObject callerObject = null)
    {
        // When offline, shows an error popup and does not open the shop.
        if (!SocialManager.Instance.m_bIsConnectedToInternet)
        {
            var ls = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(ls.GetTextValue("ConnectionErrorTitle"), ls.GetTextValue("PopupContentShapeExplorerOffline"), ls.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message);
            return;
        }
        Open();
    }    

    public void Open(bool showTutorial = false)
    {
        // Closes any help overlay, turns off the editor cameras and lighting, and hides the
        // palette holder (the parent of the first palette button) before showing the packs panel.
        if (HelpManager.Instance.helping) HelpManager.Instance.OnHelpButtonClicked();

        EventManager.EnableEditorCameras(false);
        ReferenceManagerEditor.Instance.directionalLighting.SetActive(false);

        // Hide shape/voxel/other designer palette button
        var holder = ReferenceManagerStart.Instance.paletteButtons[0].transform.parent;
        holder.gameObject.SetActive(false);

        cardsPanel.SetActive(false);
        luckyDipPanel.SetActive(false);
        packsPanel.SetActive(true);
        rootObject.SetActive(true);

        // With no design loaded, the shaper tab is chosen.
        var module = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.Shaper;
        if (module == EnuDesignType.Voxel)
        {
            // The button for the current design type is clicked. Its selection change reaches
            // SortButtonSelected, which fills the packs grid.
            if (blockerButton.isSelected) blockerButton.isSelected = false;
            blockerButton.OnClick();
        }
        else if (module == EnuDesignType.Hero)
        {
            if (heroButton.isSelected) heroButton.isSelected = false;
            heroButton.OnClick();
        }
        else
        {
            if (shaperButton.isSelected) shaperButton.isSelected = false;
            shaperButton.OnClick();
        }

        // Greeting is shown after the tab is set, because SortButtonSelected hides the speech
        // bubble on non-lucky-dip tabs.
        shopkeepSpeechBubble.SaySomething("EnterShop");
    }

    /// <summary>
    /// Open straight onto the cards panel with the given shape displayed.
    /// </summary>
    /// <param name="uid">Shape to display</param>
    public void OpenOnCard(string uid)
    {
        // Opens directly on the cards of the editor's current category and selects the shape uid.
        // Shaper uses currentCategory; every other type uses currentCategoryVoxel.
        var module = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.Shaper;

        EventManager.EnableEditorCameras(false);
        ReferenceManagerEditor.Instance.directionalLighting.SetActive(false);

        // Hide shape/voxel/other designer palette button
        var holder = ReferenceManagerStart.Instance.paletteButtons[0].transform.parent;
        holder.gameObject.SetActive(false);

        luckyDipPanel.SetActive(false);
        packsPanel.SetActive(false);
        cardsPanel.SetActive(true);
        rootObject.SetActive(true);

        // The same tab selection as in Open. If it reaches SortButtonSelected, that method clears
        // both grids and turns the cards panel off.
        if (module == EnuDesignType.Voxel)
        {
            if (blockerButton.isSelected) blockerButton.isSelected = false;
            blockerButton.OnClick();
        }
        else if (module == EnuDesignType.Hero)
        {
            if (heroButton.isSelected) heroButton.isSelected = false;
            heroButton.OnClick();
        }
        else
        {
            if (shaperButton.isSelected) shaperButton.isSelected = false;
            shaperButton.OnClick();
        }

        // The banner copies the editor's category button texture: the shape panel's for Shaper,
        // the voxel panel's for every other type.
        selectedPackTex.mainTexture = (module == EnuDesignType.Shaper) ?
            ShapePanelManager.Instance.editorCategoryButtonTexture.mainTexture : VoxelPanelManager.Instance.categoryButtonTexture.mainTexture;
        selectedPackObject.SetActive(true);

        searchResultsLabel.gameObject.SetActive(false);
        noResultsLabelObject.SetActive(false);

        var packData = GetShapePackData(module, (module == EnuDesignType.Shaper) ? UserSettings.Instance.currentCategory : UserSettings.Instance.currentCategoryVoxel);
        // If no pack matches the category, no cards are built and the displayed pack becomes null.
        // SelectShape still shows the display card.
        if (packData != null) CreateCards(packData);
        _currentlyDisplayedShapePack = packData;

        // Switches the panels back, because the tab click above can leave the packs panel visible.
        packsPanel.SetActive(false);
        cardsPanel.SetActive(true);
        cardsGrid.Reposition();
        cardsGrid.enabled = true;

        // An empty uid would make SelectShape read from the null drag shape, so callers must pass
        // a real id.
        SelectShape(null, uid);
    }

    /// <summary>
    /// Works as a two-level back button. From packs it closes the shop; from cards it returns to
    /// the packs of the current sort button. When neither panel is active, it does nothing.
    /// </summary>
    public void CloseButtonPressed()
    {
        if (packsPanel.activeSelf)
        {
            Close();
        }
        else if (cardsPanel.activeSelf)
        {
            ClearGrid(cardsGrid);
            ClearGrid(packsGrid);
            cardsPanel.SetActive(false);
            packsPanel.SetActive(true);
            LoadPacks(_selectedSortButton);

            shopkeepSpeechBubble.Hide();
        }
    }

    public void Close()
    {
        // Tears down the shop and dismisses an uncollected lucky-dip reward.
        rootObject.SetActive(false);
        ClearGrid(packsGrid);
        ClearGrid(cardsGrid);
        cardsPanel.SetActive(false);

        if (luckyDipRewardPanel.activeSelf)
        {
            luckyDipRewardPanel.SetActive(false);
            luckyDipRewardCard.Clear();
        }

        // Back in the editor, the cameras are restored. Otherwise the module selection popup is
        // shown so the user picks a designer.
        if (ShapeManager.Instance.isEditorEnabled)
        {
            EventManager.EnableEditorCameras(true);
        }
        else
        {
            PopupManager.Instance.ShowModuleSelectionPopup(null, string.Empty);
        }

        ReferenceManagerEditor.Instance.directionalLighting.SetActive(true);

        // Show shape/voxel/other designer palette button
        var module = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule;
        // The palette is hidden for Competition, Hero, Avatar and Doodler. A missing design gives
        // NoModule, so the palette is shown again.
        if (DesignManager.Instance.currentModule != EnuDesignType.Competition && module != EnuDesignType.Hero
            && module != EnuDesignType.Avatar && module != EnuDesignType.Doodler)
        {
            var holder = ReferenceManagerStart.Instance.paletteButtons[0].transform.parent;
            holder.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Object.Destroy takes effect at the end of the frame, so the children still count until then.
    /// A grid cleared and refilled in the same frame briefly holds both the old and the new
    /// children.
    /// </summary>
    private void ClearGrid(UIGrid grid)
    {
        for (int i = grid.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(grid.transform.GetChild(i).gameObject);
        }
        // Clearing the cards grid also resets the pack banner and hides the enlarged card, because
        // they describe the cleared pack.
        if (grid == cardsGrid)
        {
            selectedPackTex.mainTexture = null;
            if (displayCard != null) displayCard.Clear();
            if (displayCardPanel != null) displayCardPanel.SetActive(false);
        }
    }

    // from ui button selectable on selection change
    public void SortButtonSelected(UIButtonSelectable uiButton)
    {
        // if this button is already selected, and there are shapes in packs grid, and the cards
        // panel is not active... ignore button click.
        if (_selectedSortButton == uiButton && !cardsPanel.activeSelf && packsGrid.transform.childCount > 0) return;

        // Leaves the current view by emptying both grids and, if cards were showing, going back to
        // the packs panel.
        ClearGrid(cardsGrid);
        ClearGrid(packsGrid);

        if (cardsPanel.activeSelf)
        {
            cardsPanel.SetActive(false);
            packsPanel.SetActive(true);
            shopkeepSpeechBubble.Hide();
        }
        
        if (uiButton == luckyDipButton)
        {
            // With no design loaded the type is Shaper. A type without a flag, such as Avatar,
            // always hides the sign.
            EnuDesignType module = ShapeManager.Instance.GetDesign() == null ? EnuDesignType.Shaper : ShapeManager.Instance.GetDesign().designType;
            if (module == EnuDesignType.Shaper && userHasNoShaperUnlocksLeft)
            {
                outOfOrderSign.SetActive(true);
            }
            else if (module == EnuDesignType.Voxel && userHasNoBlockerUnlocksLeft)
            {
                outOfOrderSign.SetActive(true);
            }
            else if (module == EnuDesignType.Hero && userHasNoHeroUnlocksLeft)
            {
                outOfOrderSign.SetActive(true);
            }
            else
            {
                outOfOrderSign.SetActive(false);
            }
            luckyDipPanel.SetActive(true);
            shopkeepSpeechBubble.SaySomething("LuckyDip");
        }
        else
        {
            luckyDipPanel.SetActive(false);
            // Switching away also throws away an uncollected lucky-dip reward card.
            if (luckyDipRewardPanel.activeSelf)
            {
                luckyDipRewardPanel.SetActive(false);
                luckyDipRewardCard.Clear();
                shopkeepSpeechBubble.Hide();
            }
            LoadPacks(uiButton);
            shopkeepSpeechBubble.Hide();
        }
    }

    private void LoadPacks(UIButtonSelectable sortButton)
    {
        // Any button other than the shaper or blocker button, including the lucky-dip button,
        // selects Hero here.
        EnuDesignType design = sortButton == shaperButton ? EnuDesignType.Shaper : sortButton == blockerButton ? EnuDesignType.Voxel : EnuDesignType.Hero;

        ShapePackData[] internalPackDatas = design == EnuDesignType.Voxel ?
                blockerInternalPackDatas : design == EnuDesignType.Shaper ?
                shaperInternalPackDatas : heroInternalPackDatas;
        // Internal pack buttons are rebuilt on every call, before the server packs. Their texture
        // comes from Resources under internal_shape_packs/<category>_<module>_small, with _chinese
        // added for Chinese cultures. Example: a shaper category named letters in a zh culture
        // loads internal_shape_packs/letters_shaper_small_chinese.
        foreach (ShapePackData internalPackData in internalPackDatas)
        {
            GameObject internalPackObject = NGUITools.AddChild(packsGrid.gameObject, shapePackPrefabObject);
            internalPackObject.name = "internal_pack" + internalPackData.orderBy;
            CategoryButton internalButton = internalPackObject.GetComponent<CategoryButton>();
            internalButton.module = design;
            internalButton.category = internalPackData.packCategory;
            string moduleString = design == EnuDesignType.Voxel ? "_blocker" : design == EnuDesignType.Shaper ? "_shaper" : "_hero";
            string languageString = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh") ? "_chinese" : string.Empty;
            Texture2D texture = Resources.Load("internal_shape_packs/" + internalPackData.packCategory + moduleString + "_small" + languageString) as Texture2D;
            internalButton.packTexture.mainTexture = texture;
            internalButton.loadingIndicator.SetActive(false);
            internalButton.shopPack = true;
            UIEventListener.Get(internalPackObject).onClick += SelectPack;
        }

        // && binds tighter than ||, so each design type is checked against its own list. Cached
        // server packs are built at once; otherwise one request is sent and only the internal
        // packs show until the reply arrives.
        if (design == EnuDesignType.Voxel && blockPackDatas.Count > 0 || design == EnuDesignType.Shaper && shapePackDatas.Count > 0 || design == EnuDesignType.Hero && heroPackDatas.Count > 0)
        {
            GenerateShapePacks(sortButton);
        }
        else if (!packsLoading)
        {
            packsLoading = true;
            packsLoadingIndicator.SetActive(true);
            SocialManager.Instance.GetShapePacks(design, HandleSocialEvents.Instance.gameObject);
        }

        // AddFeaturedPacks uses this button to choose which list to build when the server reply
        // arrives.
        _selectedSortButton = sortButton;
    }

    /// <summary>
    /// The same mapping as LoadPacks. The lucky-dip button, or any other button, gives Hero.
    /// </summary>
    private EnuDesignType DesignTypeFromSortButton(UIButtonSelectable sortButton)
    {
        if (sortButton == shaperButton) return EnuDesignType.Shaper;
        if (sortButton == blockerButton) return EnuDesignType.Voxel;
        return EnuDesignType.Hero;
    }

    /// <summary>
    /// Adds one button per server pack of the design type. Each button is named "pack" plus its
    /// orderBy value, and its image loads asynchronously through LoadPackImage. The grid is not
    /// cleared here, so callers clear packsGrid first.
    /// </summary>
    public void GenerateShapePacks(UIButtonSelectable sortButton)
    {
        packsLoadingIndicator.SetActive(false);
        EnuDesignType design = DesignTypeFromSortButton(sortButton);        
        List<ShapePackData> packDatas = design == EnuDesignType.Voxel ? blockPackDatas : design == EnuDesignType.Shaper ? shapePackDatas : heroPackDatas;
        foreach (var shapePackData in packDatas)
        {
            GameObject packObject = NGUITools.AddChild(packsGrid.gameObject, shapePackPrefabObject);
            packObject.name = "pack" + shapePackData.orderBy;
            var packData = packObject.GetComponent<CategoryButton>();
            packData.packId = shapePackData.packId;
            packData.shopPack = true;
            UIEventListener.Get(packObject).onClick += SelectPack;
            StartCoroutine(LoadPackImage(packData, shapePackData.updatedAt));
        }
        StartCoroutine(RepositionPackGrid());
    }

    /// <summary>
    /// Waits one frame so that children destroyed by ClearGrid in this frame are gone before the
    /// grid lays itself out.
    /// </summary>
    private IEnumerator RepositionPackGrid()
    {
        yield return null;
        packsGrid.repositionNow = true;
    }    

    /// <summary>
    /// Puts meshId at the front of the first internal pack whose category matches. Voxel searches
    /// the blocker packs; every other type searches the shaper packs. Nothing happens when no
    /// category matches, and an id already in the list is added a second time.
    /// </summary>
    public void AddShapeToInternalPack(EnuDesignType module, string category, string meshId)
    {
        ShapePackData[] internalPackDatas = (module == EnuDesignType.Voxel) ? blockerInternalPackDatas : shaperInternalPackDatas;
        foreach (ShapePackData internalPackData in internalPackDatas)
        {
            if (internalPackData.packCategory == category)
            {
                internalPackData.meshIdsInPack.Insert(0, meshId);
                return;
            }
        }
    }

    /// <summary>
    /// Initiates (or repeats) the loading of the small category textures.
    /// Automatically happens when language is changed.
    /// </summary>
    public void GetSmallShapePackImages()
    {
        // Restarting stops the old run first, so two downloads never write the same files at once.
        if (_smallImageCoroutine != null) StopCoroutine(_smallImageCoroutine);
        var message = GetSmallShapePackImagesCoroutine();
        StartCoroutine(message);
        _smallImageCoroutine = message;
    }

    /// <summary>
    /// Stops any swing in progress and resets the sign to its resting angle, then punches 5 degrees
    /// on the local z axis over 3 seconds. Repeated clicks therefore do not add up to larger
    /// swings.
    /// </summary>
    public void SwingSign()
    {
        iTween.Stop(outOfOrderSign);
        outOfOrderSign.transform.localEulerAngles = new Vector3(0, 180, 0);
        iTween.PunchRotation(outOfOrderSign, iTween.Hash("z", 5f, "islocal", true, "time", 3));
    }

    public void SearchForShapes(string searchTerm)
    {
        // An empty term is ignored.
        if (searchTerm == string.Empty)
        {
            return;
        }
        if (!SocialManager.Instance.m_bIsConnectedToInternet)
        {
            var ls = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(ls.GetTextValue("ConnectionErrorTitle"), ls.GetTextValue("ConnectionErrorTryAgain"), ls.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message);
            return;
        }
        // Switches to the cards panel with a spinner before the request, so the previous pack's
        // cards and banner disappear at once.
        searchResultsLabel.gameObject.SetActive(false);
        noResultsLabelObject.SetActive(false);
        selectedPackObject.SetActive(false);
        ClearGrid(packsGrid);
        ClearGrid(cardsGrid);
        packsPanel.SetActive(false);
        cardsPanel.SetActive(true);
        cardsLoadingIndicator.SetActive(true);
        awaitingSearch = searchTerm;
        // The type argument is the Voxel value for the blocker tab, -1 for the shaper tab, and 100
        // for any other tab. Results arrive later in SearchResultsReceived.
        SocialManager.Instance.GetMatchingMeshes(searchTerm, (_selectedSortButton == blockerButton) ? (int)DataModel.MeshType.Voxel : (_selectedSortButton == shaperButton) ? -1 : 100, 100, 0, false, HandleSocialEvents.Instance.gameObject);
    }

    public void SearchResultsReceived(List<DataModelMesh> searchedShapes)
    {
        // Builds one face-up thumbnail card per result, using MeshManager's data for each id. An
        // empty result shows the no-results label, and the grid is not repositioned.
        cardsLoadingIndicator.SetActive(false);
        searchResultsLabel.text = "Results for \"" + awaitingSearch + "\"";
        searchResultsLabel.gameObject.SetActive(true);
        foreach (var mesh in searchedShapes)
        {
            GameObject card = NGUITools.AddChild(cardsGrid.gameObject, cardPrefab);
            card.transform.localScale = cardPrefab.transform.localScale;
            card.GetComponent<Card>().useThumbnailImage = true;
            card.GetComponent<Card>().Flip(false, true);
            card.GetComponent<Card>().SetMesh(MeshManager.Instance.GetMeshData(mesh.uniqueID), true);
            card.GetComponent<Card>().uiDragCamera.draggableCamera = cardsDraggableCamera;
        }
        if (searchedShapes.Count > 0)
        {
            cardsGrid.Reposition();
        }
        else
        {
            noResultsLabelObject.SetActive(true);
        }
    }

    public void Reset()
    {
        // Clears the search grid only when PopulateAssets and the grid both exist. It then empties
        // the shop grids and forgets the selected shape and pack.
        if (PopulateAssets.Instance != null && searchGrid != null)
        {
            PopulateAssets.Instance.ClearShapeGrid(searchGrid.gameObject, searchPanelScrollView, 0);
        }
        ClearGrid(packsGrid);
        ClearGrid(cardsGrid);
        _currentlySelectedShape = null;
        _currentlyDisplayedShapePack = null;
    }

    /// <summary>
    /// Called from data server when a category is loaded
    /// </summary>
    public void FillPackMeshes(EnuDesignType module, string category)
    {
        // An unknown category is logged and ignored.
        var packData = GetShapePackData(module, category);
        if (packData == null)
        {
            Debug.LogError("Got meshes for non existant shape pack? pack category = " + category + ", module = " + module);
            return;
        }
        // Filled only while empty, so a repeated reply for the same category adds nothing.
        // AddRange copies the ids, so later reordering of the HandleSocialEvents lists does not
        // reorder the pack. Internal packs take at most internalPackLimit ids and server packs at
        // most 100. Example: 130 server ids give GetRange(0, 100). A type other than the three
        // listed leaves the pack empty.
        if (packData.meshIdsInPack.Count == 0)
        {
            int limit = IsInternalCategory(category) ? internalPackLimit : 100;
            if (module == EnuDesignType.Voxel)
            {
                packData.meshIdsInPack.AddRange((HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Count <= limit) ?
                HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category] : HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].GetRange(0, limit));
            }
            else if (module == EnuDesignType.Shaper)
            {
                packData.meshIdsInPack.AddRange((HandleSocialEvents.Instance.meshInCategoriesIds[category].Count <= limit) ?
                HandleSocialEvents.Instance.meshInCategoriesIds[category] : HandleSocialEvents.Instance.meshInCategoriesIds[category].GetRange(0, limit));
            }
            else if (module == EnuDesignType.Hero)
            {
                packData.meshIdsInPack.AddRange((HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].Count <= limit) ?
                HandleSocialEvents.Instance.meshInHeroCategoriesIds[category] : HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].GetRange(0, limit));
            }
        }
        // Cards are built only if the user is still looking at this pack. SelectPack records it in
        // _currentlyDisplayedShapePack before the reply arrives.
        if (cardsPanel.activeSelf && _currentlyDisplayedShapePack != null && _currentlyDisplayedShapePack.packId == packData.packId)
        {
            CreateCards(packData);
            if (cardsGrid.gameObject.activeSelf)
            {
                cardsGrid.Reposition();
            }
            else
            {
                cardsGrid.repositionNow = true;
            }
            cardsLoadingIndicator.SetActive(false);
        }
    }
    
    /// <summary>
    /// True if the category belongs to any internal pack of any design type.
    /// </summary>
    public bool IsInternalCategory(string category)
    {
        foreach (ShapePackData shapePackData in shaperInternalPackDatas) if (shapePackData.packCategory == category) return true;
        foreach (ShapePackData shapePackData in blockerInternalPackDatas) if (shapePackData.packCategory == category) return true;
        foreach (ShapePackData shapePackData in heroInternalPackDatas) if (shapePackData.packCategory == category) return true;
        return false;
    }

    public bool IsInternalPack(GameObject shapePackGameObject)
    {
        // Array.IndexOf uses reference equality here, because ShapePackData does not override
        // Equals. Only the very instances in the internal arrays count, not copies with the same
        // values.
        ShapePackData packData = shapePackGameObject.GetComponent<ShapePackObject>().packData;
        if (Array.IndexOf(shaperInternalPackDatas, packData) != -1) return true;
        if (Array.IndexOf(blockerInternalPackDatas, packData) != -1) return true;
        if (Array.IndexOf(heroInternalPackDatas, packData) != -1) return true;
        return false;
    }

    /// <summary>
    /// Serializable lets Unity store the internal pack arrays on this component. For server packs,
    /// packId is the number after the leading underscore of packCategory, for example 12 for "_12".
    /// </summary>
    [Serializable]
    public class ShapePackData
    {
        public string packName;
        public string packCategory;
        public int packCost;
        public string packDescription;
        public int packId;
        public int titleTextPosition;
        public string orderBy;
        public DateTime updatedAt;
        public List<string> meshIdsInPack = new List<string>();
    }

    public void SelectPack(GameObject packObject)
    {
        // Resolves the clicked button to its pack, empties both grids, and copies the button's
        // texture into the banner. The method expects the lookup to find a pack.
        CategoryButton cb = packObject.GetComponent<CategoryButton>();
        var packData = GetShapePackDataById(cb.packId, cb.category);

        ClearGrid(packsGrid);
        ClearGrid(cardsGrid);

        selectedPackTex.mainTexture = cb.packTexture.mainTexture;
        selectedPackObject.SetActive(true);

        searchResultsLabel.gameObject.SetActive(false);
        noResultsLabelObject.SetActive(false);

        // An empty pack is requested from the server by the current tab's type; the spinner shows
        // until FillPackMeshes builds the cards. A filled pack is shown at once.
        if (packData.meshIdsInPack.Count == 0)
        {
            EnuDesignType design = DesignTypeFromSortButton(_selectedSortButton);
            if (design == EnuDesignType.Voxel)
            {
                SocialManager.Instance.GetMeshInfoForVoxelCategory(packData.packCategory, true, HandleSocialEvents.Instance.gameObject);
            }
            else if (design == EnuDesignType.Shaper)
            {
                SocialManager.Instance.GetMeshInfoForCategory(packData.packCategory, true, HandleSocialEvents.Instance.gameObject);
            }
            else
            {
                SocialManager.Instance.GetMeshInfoForHeroCategory(packData.packCategory, true, HandleSocialEvents.Instance.gameObject);
            }
            cardsLoadingIndicator.SetActive(true);
        }
        else
        {
            CreateCards(packData);
        }
        _currentlyDisplayedShapePack = packData;
        packsPanel.SetActive(false);
        cardsPanel.SetActive(true);
        // Reposition only works on an active grid; otherwise the grid is flagged to lay out when
        // it next becomes active.
        if (cardsGrid.gameObject.activeSelf)
        {
            cardsGrid.Reposition();
        }
        else
        {
            cardsGrid.repositionNow = true;
        }
        cardsGrid.enabled = true;
        shopkeepSpeechBubble.SaySomething("SelectPack");
    }

    private void CreateCards(ShapePackData packData)
    {
        // Adds cards without clearing, so callers call it on an empty cardsGrid. Cards follow the
        // pack's id order, and the scroll bar is reset to the top.
        cardsLoadingIndicator.SetActive(false);
        cardsScrollBar.Set(0, true);
        foreach (var mesh in packData.meshIdsInPack)
        {
            GameObject card = NGUITools.AddChild(cardsGrid.gameObject, cardPrefab);
            card.transform.localScale = cardPrefab.transform.localScale;
            card.GetComponent<Card>().useThumbnailImage = true;
            card.GetComponent<Card>().Flip(false, true);
            card.GetComponent<Card>().SetMesh(MeshManager.Instance.GetMeshData(mesh), true);
            card.GetComponent<Card>().uiDragCamera.draggableCamera = cardsDraggableCamera;
        }
    }

    public void HideDisplayCard()
    {
        // Closes the enlarged card and silences the shopkeeper.
        displayCard.Clear();
        displayCardPanel.SetActive(false);
        shopkeepSpeechBubble.Hide();
    }

    public void SelectShape(OnDragShape onDragShape, string meshId = "")
    {
        // With no meshId the dragged shape's mesh is used, so onDragShape must be non-null.
        // Otherwise the mesh comes from MeshManager.
        var meshData = meshId == string.Empty ? onDragShape.GetMesh : MeshManager.Instance.GetMeshData(meshId);
        _currentlySelectedShape = meshData;
        displayCard.SetMesh(meshData, true);
        displayCardPanel.SetActive(true);
        // Buy shows only for locked shapes. Add-to-design shows only for unlocked shapes that fit
        // the open designer and whose type name does not contain "Hero".
        buyCardButton.SetActive(!displayCard.dataModelMesh.unlocked);
        addToDesignButton.SetActive(MeshMatchesCurrentDesign(meshData.meshType) && !meshData.meshType.ToString().Contains("Hero") && displayCard.dataModelMesh.unlocked);
        shopkeepSpeechBubble.SaySomething(meshData.unlocked ? "SelectCard" : "AskToBuy");
    }

    /// <summary>
    /// Checks whether mesh type matches current designer type
    /// </summary>
    private bool MeshMatchesCurrentDesign(DataModel.MeshType meshType)
    {
        // Voxel designs take Voxel meshes. Shaper designs take Shape or Doodle meshes. Hero
        // designs take any type whose name contains "Hero". With no design loaded, the type is
        // NoModule and nothing matches.
        var module = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule;
        bool matches = false;
        if (module == EnuDesignType.Voxel && meshType == MeshType.Voxel) matches = true;
        else if (module == EnuDesignType.Shaper && (meshType == MeshType.Shape || meshType == MeshType.Doodle)) matches = true;
        else if (module == EnuDesignType.Hero && meshType.ToString().Contains("Hero")) matches = true;
        return matches;
    }

    public void EditMeshInfo()
    {
        // The popup reports back by calling SetMeshInfo on this object by name.
        PopupManager.Instance.ShowEditMeshPopup(_currentlySelectedShape, gameObject, "SetMeshInfo");
    }

    /// <summary>
    /// Callback from popup
    /// </summary>
    public void SetMeshInfo(bool change)
    {
        // On a change, copies the edited name and description onto the info card, sends them to
        // the server, and saves locally. A null source link is sent as an empty string.
        if (change)
        {
            shapeInfoCard.titleLabel.text = _currentlySelectedShape.localisedName;
            shapeInfoCard.descriptionLabel.text = _currentlySelectedShape.localisedDescription;
            SocialManager.Instance.EditMesh(_currentlySelectedShape.uniqueID, _currentlySelectedShape.meshName, _currentlySelectedShape.localisedDescription, _currentlySelectedShape.cost, string.Empty, (_currentlySelectedShape.source_link != null) ? _currentlySelectedShape.source_link : string.Empty, null, false, HandleSocialEvents.Instance.gameObject);
            _currentlySelectedShape.SaveMetadata(false);
        }
    }

    private IEnumerator UpdateDescriptionCollider()
    {
        yield return null;
        yield return null;
    }

    /// <summary>
    /// Callback from popup
    /// </summary>
    public void UpdateMeshInfo()
    {
        // The server update is sent only when online, but the local rename and save always happen.
        // Both meshName and localisedName take the title field's text.
        if (SocialManager.Instance.m_bIsConnectedToInternet)
        {
            SocialManager.Instance.UpdateMeshInfo(_currentlySelectedShape.uniqueID, rightPanelTitle.value, string.Empty, HandleSocialEvents.Instance.gameObject);
        }
        _currentlySelectedShape.meshName = rightPanelTitle.value;
        _currentlySelectedShape.localisedName = rightPanelTitle.value;
        _currentlySelectedShape.SaveMetadata(false);
    }

    public void UseLuckyDip()
    {
        // A dip is refused while one is running, while the reward card is still showing, or while
        // the machine is out of order. In the out-of-order case the sign swings.
        if (luckyDipInProgress || outOfOrderSign.activeSelf || luckyDipRewardPanel.activeSelf)
        {
            if (outOfOrderSign.activeSelf) SwingSign();
            return;
        }
        // A dip needs at least one token. The token is taken locally and the label updated before
        // the server is asked.
        if (SocialManager.Instance.tokens < 1)
        {
            shopkeepSpeechBubble.SaySomething("NotEnoughTokens");
            return;
        }
        SocialManager.Instance.tokens--;
        UserSettings.Instance.buttonProfileTokensLabel.text = SocialManager.Instance.tokens.ToString();

        SocialManager.Instance.GetMeshForLuckyDip((ShapeManager.Instance.GetDesign() != null) ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.Shaper, HandleSocialEvents.Instance.gameObject, string.Empty);
        // The shake runs for up to 30 seconds; AwardLuckyDip stops it.
        iTween.ShakeRotation(luckyDipMachine, iTween.Hash("y", 2f, "time", 30));
        luckyDipInProgress = true;
    }

    public void AwardLuckyDip(DataModelMesh dataModelMesh)
    {
        // Stops the shake and resets the machine's pose whichever branch follows.
        iTween.Stop(luckyDipMachine);
        luckyDipMachine.transform.localEulerAngles = new Vector3(-90, 0, 0);
        // If the shop is closed, another tab is open, or no dip was started, the prize is unlocked
        // without animation.
        if (!rootObject.activeSelf || !luckyDipPanel.activeSelf || !luckyDipInProgress)
        {
            SilentlyUnlockShape(dataModelMesh);
        }
        else
        {
            _meshToAward = dataModelMesh;
            // The large image is downloaded only when it is not already cached as <id>_lrg.png.
            // The card drop starts at once either way.
            FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + dataModelMesh.uniqueID + "_lrg.png");
            if (fileInfo.Exists == false)
            {
                StartCoroutine("GetLuckyDipCardImage");
            }
            DropDummyCard();
        }
    }

    private IEnumerator GetLuckyDipCardImage()
    {
        // The id is read before the first yield, because GiveReward sets _meshToAward back to null
        // while the download is running.
        var meshId = _meshToAward.uniqueID;
        string location = "http://3d.shapestore.example/img/mesh/" + meshId + "_lrg.jpg";

        yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, string.Empty, 2, true, string.Empty));
        // LoadTexturePerformQuery leaves its result in m_dRequestedTextures under the URL. The
        // entry is removed after reading so the dictionary does not keep growing.
        Texture2D tex = SocialManager.Instance.m_dRequestedTextures[location];
        SocialManager.Instance.m_dRequestedTextures.Remove(location);

        if (tex != null)
        {
            FileInfo file = new FileInfo(MakerAssets.PATH_MESHES + meshId + "_lrg.png");
            FileStream stream = file.OpenWrite();

            byte[] bytes = tex.EncodeToPNG();

            // FileInfo.OpenWrite does not truncate an existing file, so SetLength(0) stops a
            // shorter new image from leaving old bytes at the end.
            stream.SetLength(0);
            stream.Flush();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();

            // Redraws the reward card only if it is still showing this same mesh.
            if (luckyDipRewardCard.gameObject.activeSelf && luckyDipRewardCard.dataModelMesh != null && luckyDipRewardCard.dataModelMesh.uniqueID == meshId)
            {
                luckyDipRewardCard.ShowImage(false);
            }
        }
    }

    private void DropDummyCard()
    {
        // Spawns the falling card with the base texture for the design type
        // (cards/card_shaper_base, card_blocker_base or card_hero_base). It moves from start to
        // end over 0.75 seconds.
        _dummyCard = Instantiate(dummyCardPrefab, cardDummyStartTransform.position, dummyCardPrefab.transform.rotation) as GameObject;

        string module = ShapeManager.Instance.GetDesign() == null ? "shaper" : ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel ? "blocker" :
            ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero ? "hero" : "shaper";
        Texture2D texture = Resources.Load("cards/card_" + module + "_base") as Texture2D;
        _dummyCard.GetComponent<Renderer>().material.SetTexture("_MainTex", texture);

        // iTween calls DummyCardDropped on this object by method name, so renaming that private
        // method breaks the chain.
        iTween.MoveTo(_dummyCard, iTween.Hash("position", cardDummyEndTransform.position, "time", 0.75f, "easetype", "easeOutCubic", "oncomplete", "DummyCardDropped", "oncompletetarget", gameObject));
    }

    private void DummyCardDropped()
    {
        // Started by name so that it can also be stopped by name.
        StartCoroutine("GiveReward");
    }

    /// <summary>
    /// Waits for the prize, then replaces the falling card with the real one. It turns the card to
    /// 10 degrees and lets FlipCard continue the sequence. The prize is marked unlocked in the
    /// grids and the dip state is reset.
    /// </summary>
    public IEnumerator GiveReward()
    {
        // Wait for mesh to be received
        while (_meshToAward == null)
            yield return null;

        Destroy(_dummyCard);

        luckyDipRewardCard.SetMesh(_meshToAward, false);
        luckyDipRewardPanel.SetActive(true);

        iTween.RotateTo(luckyDipRewardCard.gameObject, iTween.Hash("y", 10, "time", 0.75f, "easetype", "easeOutSine", "oncomplete", "FlipCard", "oncompletetarget", gameObject));
        UnlockShapeInGrids(_meshToAward.uniqueID, true);
        shopkeepSpeechBubble.SaySomething(_meshToAward.rarity == "Rainbow" ? "LuckyDipRewardRainbow" : "LuckyDipReward");

        _meshToAward = null;
        luckyDipInProgress = false;
    }

    private void FlipCard()
    {
        // Turns the card to face the user over 0.75 seconds. iTween then calls CardRotation by
        // name.
        iTween.RotateTo(luckyDipRewardCard.gameObject, iTween.Hash("y", -180, "time", 0.75f, "easetype", "easeInOutQuad", "oncomplete", "CardRotation", "oncompletetarget", gameObject));
    }

    private void CardRotation()
    {
        // Rainbow rarity gets its own line and a particle burst. The card then spins one full turn
        // every 10 seconds in a loop.
        shopkeepSpeechBubble.SaySomething(luckyDipRewardCard.dataModelMesh.rarity == "Rainbow" ? "LuckyDipRewardRainbow" : "LuckyDipReward");
        if (luckyDipRewardCard.dataModelMesh.rarity == "Rainbow")
        {
            rainbowUnlockParticle.gameObject.SetActive(true);
            rainbowUnlockParticle.Play();
        }
        iTween.RotateBy(luckyDipRewardCard.gameObject, iTween.Hash("y", 1f, "time", 10, "easetype", "easeInOutBack", "looptype", "loop"));
    }

    public void CollectReward()
    {
        // Dismisses the reward card; UseLuckyDip refuses new dips until this panel is closed.
        luckyDipRewardPanel.SetActive(false);
        luckyDipRewardCard.Clear();
        shopkeepSpeechBubble.Hide();
    }

    /// <summary>
    /// Waits two frames so the search grid's children exist, then selects its first shape. The grid
    /// must have at least one child.
    /// </summary>
    private IEnumerator ReselectTopLeftShape()
    {
        yield return null;
        yield return null;
        OnDragShape onDragShape = searchGrid.GetChild(0).GetComponentInChildren<OnDragShape>();
        SelectShape(onDragShape);
    }

    public void AttributionLinkClicked()
    {
        // Opens the shape's source link only when one is set.
        if (_currentlySelectedShape != null && _currentlySelectedShape.source_link != string.Empty)
        {
            Application.OpenURL(_currentlySelectedShape.source_link);
        }
    }

    public void AddToDesignButtonPressed()
    {
        // Requests base data first, so a load that finishes at once is caught by the second check
        // after Close.
        if (!_currentlySelectedShape.isBaseDataLoaded)
        {
            _currentlySelectedShape.GetBaseData(true);
        }
        // The shop closes before the shape is added, so the editor cameras are back on when it
        // appears.
        Close();
        if (_currentlySelectedShape.isBaseDataLoaded)
        {
            // Voxel designs add the shape as a capture through World; other designs place it at
            // the origin and select it.
            if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
            {
                StartCoroutine(World.Instance.AddCapture(_currentlySelectedShape));
            }
            else
            {
                ShapeManager.Instance.AddAndSelectShape(Vector3.zero, _currentlySelectedShape.uniqueID, true, false);
            }
        }
        else
        {
            // If the data is still missing, the id is parked in shapeToAdd and the mesh data is
            // requested, with this object as receiver.
            ShapeManager.Instance.ShowLoadingIndicator(false);
            ShapeManager.Instance.shapeToAdd = _currentlySelectedShape.uniqueID;
            SocialManager.Instance.GetMeshData(_currentlySelectedShape.uniqueID, gameObject);
        }
    }

    public void ImportStlButtonPressed()
    {
        if (SocialManager.Instance.m_bIsConnectedToInternet)
        {
            // The file dialog coroutine runs on MakerAssets, so it does not depend on this
            // component's coroutines.
            MakerAssets.Instance.StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Mesh, 1));
        }
        else
        {
            var ls = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(ls.GetTextValue("ConnectionRequiredTitle"), ls.GetTextValue("PopupContent8"), ls.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message);
        }
    }

    public void SetTopDesign(int index, DesignInfo designInfo, bool isPack)
    {
        // index selects the slot in the pack or shape top-designs array, so it must be within that
        // array. A null design stops the slot's spinner and shows its empty state.
        var topDesign = isPack ? packInfoTopDesigns[index] : shapeInfoTopDesigns[index];
        if (designInfo == null)
        {
            topDesign.loadingIndicator.gameObject.SetActive(false);
            topDesign.noResultObject.SetActive(true);
        }
        else
        {
            topDesign.designInfo = designInfo;
            topDesign.RefreshDesignInfo(false);
            // A cached snapshot is shown at once. Otherwise the cover is fetched only when a
            // thumbnail URL exists and the device is online.
            if (topDesign.designInfo.GetThumbnailSnapshot() != null)
            {
                topDesign.OnImageReceived();
            }
            else if (topDesign.designInfo.thumbnailUrl != string.Empty && SocialManager.IsConnectedToInternet)
            {
                StartCoroutine(SocialManager.Instance.GetCoverPicture(topDesign.designInfo, true, true, topDesign.gameObject, string.Empty));
            }
        }
    }

    public void FlashInsufficientTokens()
    {
        // Restarting by name stops an earlier flash, so quick clicks do not run two flashes
        // against each other.
        StopCoroutine("FlashInsufficientTokensCoroutine");
        StartCoroutine("FlashInsufficientTokensCoroutine");
    }

    private IEnumerator FlashInsufficientTokensCoroutine()
    {
        // Six toggles 0.25 seconds apart give three on/off blinks over 1.5 seconds, and the object
        // ends hidden.
        flashInsufficientTokensObject.SetActive(false);
        for (int i = 0; i < 6; i++)
        {
            flashInsufficientTokensObject.SetActive(!flashInsufficientTokensObject.activeSelf);
            yield return new WaitForSeconds(0.25f);
        }
        flashInsufficientTokensObject.SetActive(false);
    }

    public void ShowMinusTokens(int cost, bool luckyDip)
    {
        // Spins the token object two turns backwards over 2.5 seconds, then restarts the label
        // flash.
        iTween.RotateBy(userTokensObject, iTween.Hash("y", -2f, "islocal", true, "time", 2.5f, "easetype", "easeOutCubic"));
        StopCoroutine("FlashUserTokens");
        StartCoroutine("FlashUserTokens");
    }

    private IEnumerator FlashUserTokens()
    {
        // Sixteen toggles, 0.25 seconds apart, blink the label for 4 seconds. It starts visible,
        // and after an even number of toggles it ends visible.
        userTokenCountLabel.gameObject.SetActive(true);
        for (int i = 0; i < 16; i++)
        {
            yield return new WaitForSeconds(0.25f);
            userTokenCountLabel.gameObject.SetActive(!userTokenCountLabel.gameObject.activeSelf);
        }
    }

    private void MinusOneTweenComplete(GameObject minusOneObject)
    {
        Destroy(minusOneObject);
    }

    public void UnlockShapeOrPack()
    {
        // Funds are checked against the shape cost when the shape panel is open, otherwise against
        // the pack cost. Spending exactly the balance is allowed.
        if ((LookingAtShape && SocialManager.Instance.tokens < _currentlySelectedShape.cost)
            || (LookingAtPack && SocialManager.Instance.tokens < _currentlyDisplayedShapePack.packCost))
        {
            FlashInsufficientTokens();
            return;
        }

        // The message fills <arg1> with the balance, <arg2> with the localised "shape" or "pack"
        // word, and <arg3> with the cost. Example: balance 12 and cost 5 give 12 and 5 in those
        // places. The popup answers through UnlockPopupChoice by name.
        string unlockString = LanguageManager.Instance.GetTextValue(LookingAtShape ? "ShapeExplorerUnlockShape" : "ShapeExplorerUnlockPack");
        string message = LanguageManager.Instance.GetTextValue("ShapeExplorerUnlockMessage")
            .Replace("<arg1>", SocialManager.Instance.tokens.ToString())
            .Replace("<arg2>", unlockString)
            .Replace("<arg3>", LookingAtShape ? _currentlySelectedShape.cost.ToString() : _currentlyDisplayedShapePack.packCost.ToString());
        string title = LanguageManager.Instance.GetTextValue("ShapeExplorerUnlock") + " " + unlockString;
        PopupManager.Instance.ShowYesNoPopup(title, message, LanguageManager.Instance.GetTextValue("ButtonYes"), LanguageManager.Instance.GetTextValue("ButtonNo"), gameObject, "UnlockPopupChoice");
    }

    public void UnlockCard()
    {
        // Buys the enlarged card directly, without a confirmation popup.
        if (displayCard.dataModelMesh == null)
        {
            Debug.LogWarning("UnlockCard with null selected shape");
            return;
        }

        if (SocialManager.Instance.tokens < displayCard.dataModelMesh.cost)
        {
            shopkeepSpeechBubble.SaySomething("NotEnoughTokens");
            return;
        }
        // Example: 12 tokens and a cost of 5 leave 7. The cost is cast to int before subtracting.
        SocialManager.Instance.tokens -= (int)displayCard.dataModelMesh.cost;
        displayCard.dataModelMesh.unlocked = true;
        UserSettings.Instance.buttonProfileTokensLabel.text = SocialManager.Instance.tokens.ToString();
        string category = displayCard.dataModelMesh.category;

        // Remove followed by Insert(0) moves the id to the front of the category list, for example
        // [a, b, c] becomes [c, a, b]. An id not in the list is just inserted. The list is chosen
        // by the current tab, not by the mesh's own type.
        if (_selectedSortButton == blockerButton)
        {
            if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category] != null)
            {
                HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Remove(displayCard.dataModelMesh.uniqueID);
                HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Insert(0, displayCard.dataModelMesh.uniqueID);
            }
        }
        else if (_selectedSortButton == shaperButton)
        {
            if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInCategoriesIds[category] != null)
            {
                HandleSocialEvents.Instance.meshInCategoriesIds[category].Remove(displayCard.dataModelMesh.uniqueID);
                HandleSocialEvents.Instance.meshInCategoriesIds[category].Insert(0, displayCard.dataModelMesh.uniqueID);
            }
        }
        else if (_selectedSortButton == heroButton)
        {
            if (HandleSocialEvents.Instance.meshInHeroCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInHeroCategoriesIds[category] != null)
            {
                HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].Remove(displayCard.dataModelMesh.uniqueID);
                HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].Insert(0, displayCard.dataModelMesh.uniqueID);
            }
        }

        UnlockShapeInGrids(displayCard.dataModelMesh.uniqueID, true);

        // One full spin over 0.85 seconds. The buy button goes away and add-to-design appears if
        // the shape fits the open designer.
        iTween.RotateBy(displayCard.gameObject, iTween.Hash("y", 1f, "time", 0.85f, "easetype", "easeOutQuad"));
        displayCard.CardUnlocked();
        buyCardButton.SetActive(false);
        addToDesignButton.SetActive(MeshMatchesCurrentDesign(displayCard.dataModelMesh.meshType) && !displayCard.dataModelMesh.meshType.ToString().Contains("Hero"));
        shopkeepSpeechBubble.SaySomething("BuySomething");
        displayCard.dataModelMesh.SaveMetadata(false);
        // Local state is saved before the server call, so the card shows as owned even before the
        // server answers.
        SocialManager.Instance.UnlockShapes(new List<string> { displayCard.dataModelMesh.uniqueID }, displayCard.dataModelMesh.cost, HandleSocialEvents.Instance.gameObject);
        SocialManager.Instance.LogAnalyticsEvent("ShapeExplorer", "unlocked single shape", displayCard.dataModelMesh.meshName);
    }

    private string GetCategoryFromTags(DataModelMesh dataModelMesh, string excludeString = "")
    {
        // Returns the first tag that is one of the three source tags and not excludeString. Falls
        // back to "_shape_library". Example: tags [_imported, _drawn] with "_imported" excluded
        // give "_drawn".
        foreach (var item in dataModelMesh.tagDatas)
        {
            if (item.text != excludeString)
            {
                if (item.text == "_shape_library" || item.text == "_imported" || item.text == "_drawn")
                {
                    return item.text;
                }
            }
        }
        return "_shape_library";
    }

    private void UnlockPopupChoice(bool unlock)
    {
        // Runs only after the user confirms in the popup opened by UnlockShapeOrPack. The open
        // panel decides whether a shape or a pack is bought.
        if (unlock)
        {
            if (LookingAtShape)
            {
                if (_currentlySelectedShape == null)
                {
                    Debug.LogWarning("UnlockPopupChoice with null selected shape");
                    return;
                }

                SocialManager.Instance.tokens -= (int)_currentlySelectedShape.cost;
                UserSettings.Instance.buttonProfileTokensLabel.text = SocialManager.Instance.tokens.ToString();
                userTokenCountLabel.text = SocialManager.Instance.tokens.ToString() + SocialManager.Instance.tokenLocalisation(SocialManager.Instance.tokens);
                ShowMinusTokens((int)_currentlySelectedShape.cost, false);
                _currentlySelectedShape.unlocked = true;

                string category = _currentlySelectedShape.category;
                // The category list is chosen by the mesh's own type here: Voxel, any type whose
                // name contains "Hero", or otherwise shaper.
                EnuDesignType module = _currentlySelectedShape.meshType == DataModel.MeshType.Voxel ? EnuDesignType.Voxel : 
                    _currentlySelectedShape.meshType.ToString().Contains("Hero") ? EnuDesignType.Hero : EnuDesignType.Shaper;
                if (module == EnuDesignType.Voxel)
                {
                    if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category] != null)
                    {
                        HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Remove(_currentlySelectedShape.uniqueID);
                        HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Insert(0, _currentlySelectedShape.uniqueID);
                    }
                }
                else if (module == EnuDesignType.Hero)
                {
                    if (HandleSocialEvents.Instance.meshInHeroCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInHeroCategoriesIds[category] != null)
                    {
                        HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].Remove(_currentlySelectedShape.uniqueID);
                        HandleSocialEvents.Instance.meshInHeroCategoriesIds[category].Insert(0, _currentlySelectedShape.uniqueID);
                    }
                }
                else
                {
                    if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInCategoriesIds[category] != null)
                    {
                        HandleSocialEvents.Instance.meshInCategoriesIds[category].Remove(_currentlySelectedShape.uniqueID);
                        HandleSocialEvents.Instance.meshInCategoriesIds[category].Insert(0, _currentlySelectedShape.uniqueID);
                    }
                }

                // Called after unlocked is set, so SelectShape hides buy and shows add-to-design.
                // It also swaps _currentlySelectedShape for MeshManager's instance of the same id.
                SelectShape(null, _currentlySelectedShape.uniqueID);

                UnlockShapeInGrids(_currentlySelectedShape.uniqueID, true);
                shapeInfoCard.CardUnlocked();
                shapeInfoUnlockButton.SetActive(false);
                // Without the unlock button, the top designs move to their other configured
                // height.
                topDesignsObject.transform.localPosition = new Vector2(topDesignsObject.transform.localPosition.x, topDesignsYPosWithoutUnlock);


                _currentlySelectedShape.SaveMetadata(false);
                SocialManager.Instance.UnlockShapes(new List<string> { _currentlySelectedShape.uniqueID }, _currentlySelectedShape.cost, HandleSocialEvents.Instance.gameObject);
                SocialManager.Instance.LogAnalyticsEvent("ShapeExplorer", "unlocked single shape", _currentlySelectedShape.meshName);
            }
            else if (LookingAtPack)
            {
                if (_currentlyDisplayedShapePack == null)
                {
                    Debug.LogWarning("UnlockPopupChoice with null selected pack");
                    return;
                }
                // The full pack cost is charged once, whatever is owned. Example: a pack costing
                // 10 with 6 shapes, 2 already owned, takes 10 tokens and sends 4 ids.
                SocialManager.Instance.tokens -= _currentlyDisplayedShapePack.packCost;
                UserSettings.Instance.buttonProfileTokensLabel.text = SocialManager.Instance.tokens.ToString();
                userTokenCountLabel.text = SocialManager.Instance.tokens.ToString() + SocialManager.Instance.tokenLocalisation(SocialManager.Instance.tokens);
                ShowMinusTokens(_currentlyDisplayedShapePack.packCost, false);

                List<string> meshIdsToUnlock = new List<string>();
                bool refreshCategory = false;
                foreach (string meshId in _currentlyDisplayedShapePack.meshIdsInPack)
                {
                    DataModelMesh dataModelMesh = MeshManager.Instance.GetMeshData(meshId);
                    // Ids that MeshManager does not know and shapes already owned are skipped.
                    if (dataModelMesh != null && dataModelMesh.unlocked == false)
                    {
                        EnuDesignType module = dataModelMesh.meshType == DataModel.MeshType.Voxel ? EnuDesignType.Voxel :
                            dataModelMesh.meshType.ToString().Contains("Hero") ? EnuDesignType.Hero : EnuDesignType.Shaper;
                        if (module == EnuDesignType.Voxel)
                        {
                            if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(dataModelMesh.category) && HandleSocialEvents.Instance.meshInVoxelCategoriesIds[dataModelMesh.category] != null)
                            {
                                HandleSocialEvents.Instance.meshInVoxelCategoriesIds[dataModelMesh.category].Remove(meshId);
                                HandleSocialEvents.Instance.meshInVoxelCategoriesIds[dataModelMesh.category].Insert(0, meshId);
                            }
                            if (UserSettings.Instance.currentCategoryVoxel == dataModelMesh.category) refreshCategory = true;
                        }
                        else if (module == EnuDesignType.Hero)
                        {
                            if (HandleSocialEvents.Instance.meshInHeroCategoriesIds.ContainsKey(dataModelMesh.category) && HandleSocialEvents.Instance.meshInHeroCategoriesIds[dataModelMesh.category] != null)
                            {
                                HandleSocialEvents.Instance.meshInHeroCategoriesIds[dataModelMesh.category].Remove(meshId);
                                HandleSocialEvents.Instance.meshInHeroCategoriesIds[dataModelMesh.category].Insert(0, meshId);
                            }
                            HeroEditor.Instance.UnlockItemInPartsGrid(meshId);
                            // refreshCategory is never set true for heroes, as there is no new shapes badge.
                        }
                        else
                        {
                            if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(dataModelMesh.category) && HandleSocialEvents.Instance.meshInCategoriesIds[dataModelMesh.category] != null)
                            {
                                HandleSocialEvents.Instance.meshInCategoriesIds[dataModelMesh.category].Remove(meshId);
                                HandleSocialEvents.Instance.meshInCategoriesIds[dataModelMesh.category].Insert(0, meshId);
                            }
                            if (UserSettings.Instance.currentCategory == dataModelMesh.category) refreshCategory = true;
                        }
                        meshIdsToUnlock.Add(meshId);
                        dataModelMesh.unlocked = true;
                        // Per-shape editor refresh is turned off here. One refresh follows the
                        // loop if any unlocked shape is in the editor's current category.
                        UnlockShapeInGrids(meshId, false);
                        dataModelMesh.SaveMetadata(false);
                    }
                }
                if (refreshCategory) PopulateAssets.Instance.RefreshCurrentCategoryIndexes();
                // The server is told even when the list is empty, for example when every shape in
                // the pack was already owned.
                SocialManager.Instance.UnlockShapes(meshIdsToUnlock, _currentlyDisplayedShapePack.packCost, HandleSocialEvents.Instance.gameObject);
                SocialManager.Instance.LogAnalyticsEvent("ShapeExplorer", "unlocked shape pack", _currentlyDisplayedShapePack.packName);
            }
        }
    }

    public void SilentlyUnlockShape(DataModelMesh dataModelMesh)
    {
        // Unlocks a prize without tokens, popup or animation. Voxel meshes move to the front of
        // the voxel category list; all other types use the shape category list. The editor grids
        // are then updated.
        string meshId = dataModelMesh.uniqueID;
        string category = dataModelMesh.category;
        if (dataModelMesh.meshType == DataModel.MeshType.Voxel)
        {
            if (HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category] != null)
            {
                HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Remove(meshId);
                HandleSocialEvents.Instance.meshInVoxelCategoriesIds[category].Insert(0, meshId);
            }
        }
        else
        {
            if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(category) && HandleSocialEvents.Instance.meshInCategoriesIds[category] != null)
            {
                HandleSocialEvents.Instance.meshInCategoriesIds[category].Remove(meshId);
                HandleSocialEvents.Instance.meshInCategoriesIds[category].Insert(0, meshId);
            }
        }
        dataModelMesh.unlocked = true;
        dataModelMesh.SaveMetadata(false);
        UnlockShapeInGrids(dataModelMesh.uniqueID, true);
    }

    public void UnlockShapeInGrids(string meshId, bool refreshEditorGrid)
    {
        // The mesh must be known to MeshManager. Its type name chooses between the Voxel, Hero and
        // shaper branches.
        DataModel.MeshType meshType = MeshManager.Instance.GetMeshData(meshId).meshType;
        EnuDesignType module = meshType == DataModel.MeshType.Voxel ? EnuDesignType.Voxel :
            meshType.ToString().Contains("Hero") ? EnuDesignType.Hero : EnuDesignType.Shaper;
        if (module == EnuDesignType.Hero)
        {
            // Hero: only the first matching shop card is unlocked. HeroEditor updates its own
            // parts grid, so the editor refresh below is skipped.
            foreach (Transform childCardTransform in cardsGrid.transform)
            {
                Card childCard = childCardTransform.GetComponent<Card>();
                if (childCard.dataModelMesh.uniqueID == meshId)
                {
                    childCard.CardUnlocked();
                    break;
                }
            }
            HeroEditor.Instance.UnlockItemInPartsGrid(meshId);
            refreshEditorGrid = false; // handled in HeroEditor.UnlockItemInPartsGrid
        }
        else
        {
            // Every matching shop card is unlocked, since the grid can hold the same id more than
            // once.
            foreach (Transform childCardTransform in cardsGrid.transform)
            {
                Card childCard = childCardTransform.GetComponent<Card>();
                if (childCard.dataModelMesh.uniqueID == meshId)
                {
                    childCard.CardUnlocked();
                }
            }
            // If either palette grid already shows the shape, the module's own grid breaks its
            // chains and shows the new icon.
            if (GridContainsMeshButton(ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>(), meshId) ||
                GridContainsMeshButton(ReferenceManagerStart.Instance.shape3DInVoxelGrid.GetComponent<UIGrid>(), meshId))
            {
                if (module == EnuDesignType.Voxel)
                {
                    UnlockShapeInGrid(ReferenceManagerStart.Instance.shape3DInVoxelGrid.GetComponent<UIGrid>(), meshId, true);
                }
                else
                {
                    UnlockShapeInGrid(ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>(), meshId, true);
                }
            }
            else
            {
                // Otherwise the shape is counted as new in its category and the badge lights.
                // Example: two blocks unlocked in "_7" give newBlocksInCategory["_7"] = 2.
                string category = MeshManager.Instance.GetMeshData(meshId).category;
                if (module == EnuDesignType.Voxel)
                {
                    if (UserSettings.Instance.newBlocksInCategory.ContainsKey(category))
                    {
                        UserSettings.Instance.newBlocksInCategory[category]++;
                    }
                    else
                    {
                        UserSettings.Instance.newBlocksInCategory.Add(category, 1);
                    }
                    if (VoxelPanelManager.Instance != null) VoxelPanelManager.Instance.newShapesBadge.SetActive(true);
                }
                else
                {
                    if (UserSettings.Instance.newShapesInCategory.ContainsKey(category))
                    {
                        UserSettings.Instance.newShapesInCategory[category]++;
                    }
                    else
                    {
                        UserSettings.Instance.newShapesInCategory.Add(category, 1);
                    }
                    if (ShapePanelManager.Instance != null) ShapePanelManager.Instance.newShapesBadge.SetActive(true);
                }
                MeshManager.Instance.GetMeshData(meshId).newShape = true;
            }
            if (refreshEditorGrid)
            {
                // If the newly unlocked shape is in the category that's currently on screen in the editor,
                // we need to refresh the grid
                List<string> meshIddInEditorCategory = (module == EnuDesignType.Voxel) ? HandleSocialEvents.Instance.meshInVoxelCategoriesIds[UserSettings.Instance.currentCategoryVoxel] : HandleSocialEvents.Instance.meshInCategoriesIds[UserSettings.Instance.currentCategory];
                // Refreshes only when the editor's current category actually lists this id.
                if (meshIddInEditorCategory != null && meshIddInEditorCategory.Contains(meshId))
                {
                    PopulateAssets.Instance.RefreshCurrentCategoryIndexes();
                }
            }
        }
    }

    public string GetPackNameFromId(int id)
    {
        // Searches the shaper server packs, then the blocker ones; returns an empty string when no
        // id matches.
        foreach (ShapePackData packData in shapePackDatas)
        {
            if (packData.packId == id) return packData.packName;
        }
        foreach (ShapePackData packData in blockPackDatas)
        {
            if (packData.packId == id) return packData.packName;
        }
        return string.Empty;
    }

    public void UserCategoryChanged(string newCategory, bool forceUpdate = false)
    {
        // A cached category is shown at once and its first shape is selected, so searchGrid must
        // then have a child. forceUpdate passes the category through; otherwise an empty string is
        // passed.
        if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(newCategory)
            || HandleSocialEvents.Instance.meshInVoxelCategoriesIds.ContainsKey(newCategory)
            || HandleSocialEvents.Instance.meshInHeroCategoriesIds.ContainsKey(newCategory))
        {
            PopulateAssets.Instance.PopulateShapes(true,
                ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule,
                true, false, forceUpdate ? newCategory : string.Empty);
            OnDragShape onDragShape = searchGrid.GetChild(0).GetComponentInChildren<OnDragShape>();
            SelectShape(onDragShape);
        }
        else
        {
            // An uncached category is requested by design type, the shape list is cleared, and a
            // spinner is shown. A design must be loaded on this path.
            if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
            {
                SocialManager.Instance.GetMeshInfoForVoxelCategory(newCategory, true, HandleSocialEvents.Instance.gameObject);
            }
            else if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Shaper)
            {
                SocialManager.Instance.GetMeshInfoForCategory(newCategory, true, HandleSocialEvents.Instance.gameObject);
            }
            else if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)
            {
                SocialManager.Instance.GetMeshInfoForHeroCategory(newCategory, true, HandleSocialEvents.Instance.gameObject);
            }
            PopulateAssets.Instance.ClearShapes(true, false);
            searchLoadingIndicator.SetActive(true);
        }
    }

    public void AddFeaturedPacks(Dictionary<string, object>[] newShapePacks, EnuDesignType module)
    {
        foreach (Dictionary<string, object> packInfo in newShapePacks)
        {
            // Each pack's category looks like "_12": Substring(1) gives id 12, matching
            // GetCardPackIdFromCategoryString. int.Parse throws FormatException on non-numeric
            // cost, position or id. Convert.ToDateTime parses with the current culture.
            string category = (string)packInfo["category"];
            int id = int.Parse(category.Substring(1));
            string name = (string)packInfo["name"];
            int cost = int.Parse((string)packInfo["cost"]);
            int titleTextPosition = int.Parse((string)packInfo["text_position"]);
            string description = (string)packInfo["description"];
            string updatedAt = (string)packInfo["image_updated_at"];
            string orderBy = (string)packInfo["order_by"];
            DateTime date = Convert.ToDateTime(updatedAt);

            ShapePackData shapePackData = new ShapePackData {
                packId = id,
                packCategory = category,
                packName = name,
                packCost = cost,
                titleTextPosition = titleTextPosition,
                packDescription = description,
                orderBy = orderBy,
                updatedAt = date
            };
            // Packs are appended to the design's list and its user categories; adding the same
            // pack twice creates a second entry. Any other type drops the pack.
            if (module == EnuDesignType.Shaper)
            {
                shapePackDatas.Add(shapePackData);
                UserSettings.Instance.userCategories.Add(category);
            }
            else if (module == EnuDesignType.Voxel)
            {
                blockPackDatas.Add(shapePackData);
                UserSettings.Instance.userCategoriesVoxel.Add(category);
            }
            else if (module == EnuDesignType.Hero)
            {
                heroPackDatas.Add(shapePackData);
                UserSettings.Instance.userCategoriesHero.Add(category);
            }
        }

        // Rebuilds the pack buttons only while the shop is open on the featured view.
        if (rootObject.activeSelf && _visibleLeftPanel == "featured")
        {
            GenerateShapePacks(_selectedSortButton);
        }
    }

    private IEnumerator GetSmallShapePackImagesCoroutine()
    {
        // Only shaper and voxel user categories are covered. A category in both lists is treated
        // as shaper.
        List<string> combinedPacks = new List<string>();
        combinedPacks.AddRange(UserSettings.Instance.userCategories);
        combinedPacks.AddRange(UserSettings.Instance.userCategoriesVoxel);

        // Nothing is downloaded when the server address contains "dev"; the run then only clears
        // its handle and flag.
        if (!SocialManager.Instance.m_sApplicationServerAddress.Contains("dev"))
        {
            foreach (string category in combinedPacks)
            {
                // Only categories of the form underscore plus a number have a pack image.
                int packId = GetCardPackIdFromCategoryString(category);
                if (packId != -1)
                {
                    bool shaper = UserSettings.Instance.userCategories.Contains(category);
                    string moduleString = shaper ? "shape" : "block";
                    // Images are cached as shape_pack_small_<id>.png or block_pack_small_<id>.png
                    // and downloaded one at a time, only when the file is missing.
                    FileInfo imageFile = new FileInfo(MakerAssets.PATH_UI_TEXTURES + moduleString + "_pack_small_" + packId + ".png");
                    if (imageFile.Exists == false)
                    {
                        string location = SocialManager.Instance.activeWebServerAddress + "/shape_packs/get_small_image/" + packId + ".jpg?l="+LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                        yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, string.Empty, 2, true, string.Empty));
                        Texture2D tex = SocialManager.Instance.m_dRequestedTextures[location];
                        SocialManager.Instance.m_dRequestedTextures.Remove(location);
                        if (tex != null)
                        {
                            FileInfo file = new FileInfo(MakerAssets.PATH_UI_TEXTURES + moduleString + "_pack_small_" + packId + ".png");
                            FileStream stream = file.OpenWrite();

                            byte[] bytes = tex.EncodeToPNG();

                            // SetLength(0) truncates any older file that OpenWrite opened.
                            stream.SetLength(0);
                            stream.Flush();
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Close();

                            // Tells the open editor panel that this pack's image is on disk.
                            if (ShapePanelManager.Instance && shaper) ShapePanelManager.Instance.CategoryImageReceived(packId);
                            else if (VoxelPanelManager.Instance && !shaper) VoxelPanelManager.Instance.CategoryImageReceived(packId);
                        }
                    }
                }
            }
        }

        // These lines run only when the loop finishes. A run stopped by GetSmallShapePackImages
        // skips them, and the replacement run clears them.
        _smallImageCoroutine = null;
        HandleSocialEvents.Instance.isFetchingShapePackSmallImages = false;
    }

    public int GetCardPackIdFromCategoryString(string category)
    {
        // "_12" gives 12. "12", "_abc", an empty string or null give -1. Int32.TryParse also
        // accepts a sign, so "_-3" gives -3.
        if (category != null && category.Length > 0 && category[0] == '_')
        {
            string idWithoutUnderscore = category.Substring(1);
            int id = -1;
            if (Int32.TryParse(idWithoutUnderscore, out id))
            {
                return id;
            }
        }
        return -1;
    }

    private IEnumerator LoadPackImage(CategoryButton cb, DateTime serverUpdatedAt)
    {
        // Looks for the cached <shape|block|hero>_pack_small_<id>.png file, choosing the prefix
        // from the button's module field.
        DirectoryInfo directory = new DirectoryInfo(MakerAssets.PATH_UI_TEXTURES);
        string moduleString = cb.module == EnuDesignType.Shaper ? "shape" : (cb.module == EnuDesignType.Voxel ? "block" : "hero");
        FileInfo[] filesInDir = directory.GetFiles(moduleString + "_pack_small_" + cb.packId + ".png");
        if (filesInDir.Length > 0)
        {
            FileInfo foundFile = filesInDir[0];
            FileStream stream = foundFile.OpenRead();
            byte[] data = new byte[foundFile.Length];
            stream.Read(data, 0, (int)foundFile.Length);
            stream.Close();
            // The 4x4 size is only a starting size; LoadImage resizes the texture to the decoded
            // image.
            Texture2D tex = new Texture2D(4, 4);
            tex.LoadImage(data);
            cb.loadingIndicator.SetActive(false);
            cb.packTexture.mainTexture = tex;
        }
        else if (!SocialManager.Instance.m_sApplicationServerAddress.Contains("dev"))
        {
            // Cache miss: the image is downloaded, except on an address containing "dev", which
            // leaves the spinner showing.
            string location = SocialManager.Instance.activeWebServerAddress + "/shape_packs/get_small_image/" + cb.packId + ".jpg?l=" + LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, string.Empty, 2, true, string.Empty));
            Texture2D tex = SocialManager.Instance.m_dRequestedTextures[location];
            SocialManager.Instance.m_dRequestedTextures.Remove(location);
            if (tex != null)
            {
                // Unity's null check is also true for a destroyed button, for example one cleared
                // while the download ran. The texture is then not applied, but it is still saved.
                if (cb != null)
                {
                    cb.loadingIndicator.SetActive(false);
                    cb.packTexture.mainTexture = tex;
                }
                FileInfo file = new FileInfo(MakerAssets.PATH_UI_TEXTURES + moduleString + "_pack_small_" + cb.packId + ".png");
                FileStream stream = file.OpenWrite();
                // JPG bytes are saved under a .png name. Texture2D.LoadImage detects the format
                // from the data, so the cached file still loads.
                byte[] bytes = tex.EncodeToJPG();
                stream.SetLength(0);
                stream.Flush();
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
            }
        }
    }

    private bool GridContainsMeshButton(UIGrid grid, string meshId)
    {
        // A child matches when any OnDragShape under it has this id. Unity's bool conversion skips
        // children without one.
        foreach (Transform childTransform in grid.GetChildList())
        {
            OnDragShape onDragShape = childTransform.GetComponentInChildren<OnDragShape>();
            if (onDragShape && onDragShape.uniqueID == meshId)
            {
                return true;
            }
        }
        return false;
    }

    public OnDragShape GetShapeInGrid(UIGrid grid, string meshId)
    {
        // Returns the first matching shape component, or null.
        foreach (Transform childTransform in grid.GetChildList())
        {
            OnDragShape onDragShape = childTransform.GetComponentInChildren<OnDragShape>();
            if (onDragShape && onDragShape.uniqueID == meshId)
            {
                return onDragShape;
            }
        }
        return null;
    }

    /// <summary>
    /// Used from Ribbon and other modules who don't want to know about the _currentlySelectedShape
    /// </summary>
    public DataModelMesh GetSelectedShape()
    {
        // Returns null when nothing is selected.
        if (_currentlySelectedShape != null)
        {
            return _currentlySelectedShape;
        }
        return null;
    }

    public void RemoveShapeFromGrid(UIGrid grid, string meshId)
    {
        // Removes at most the first matching item. An inactive grid is flagged to lay itself out
        // later.
        foreach (Transform childTransform in grid.GetChildList())
        {
            OnDragShape onDragShape = childTransform.GetComponentInChildren<OnDragShape>();
            if (onDragShape && onDragShape.uniqueID == meshId)
            {
                Transform parentItemContainerTransform = childTransform;
                Destroy(parentItemContainerTransform.gameObject);
                grid.enabled = true;
                if (grid.gameObject.activeInHierarchy) {
                    grid.Reposition();
                } else {
                    grid.repositionNow = true;
                }
                return;
            }
        }
    }

    private void UnlockShapeInGrid(UIGrid grid, string meshId, bool showNewIcon)
    {
        // Only the first matching item is unlocked. showNewIcon also marks the mesh as new.
        foreach (Transform childTransform in grid.GetChildList())
        {
            OnDragShape onDragShape = childTransform.GetComponentInChildren<OnDragShape>();
            if (onDragShape && onDragShape.uniqueID == meshId)
            {
                onDragShape.BreakChains();
                if (showNewIcon)
                {
                    onDragShape.GetMesh.newShape = true;
                    onDragShape.newIconObject.SetActive(true);
                }
                return;
            }
        }
    }

    private bool IsShapePackFullyUnlocked(ShapePackObject shapePack)
    {
        // True when MeshManager reports every id in the pack as unlocked; an empty pack counts as
        // fully unlocked. Each id must be known to MeshManager.
        foreach (string meshId in shapePack.packData.meshIdsInPack)
        {
            if (!MeshManager.Instance.GetMeshData(meshId).unlocked)
            {
                return false;
            }
        }
        return true;
    }
}
