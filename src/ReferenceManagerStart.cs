/*
 * Holds inspector-assigned references to scene objects and UI widgets and, once the scene starts,
 * hands many of them to other singleton managers. Awake publishes the component through the static
 * Instance. Start then pushes competition widgets, tutorial anchors, a snapshot-hiding entry and
 * click handlers into those managers, unless it exits early in the two Maker3D scenes when no
 * splash manager exists. A language-change handler subscribed in Start and removed in OnDestroy
 * swaps the English and Chinese objects and the broadcast button. The remaining methods are UI
 * callbacks for palette and animation selection, block size, the blocker mode panel's scale tween
 * and opening the settings panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BabylonExport.Entities;

/// <summary>
/// This class is purely for referencing game objects that are later referenced by another script
/// </summary>
public class ReferenceManagerStart : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; other scripts and this class's own methods reach the scene references through
	/// it, and the component whose Awake ran most recently is the one stored.
	/// </summary>
	public static ReferenceManagerStart Instance;

	public List<Camera> sceneCameras = new List<Camera>();
	public UIRoot mainUiRoot;

    public Shader pictoMainShader;

	public GameObject tutorialPromptObject;

	public GameObject topNavBarRight;
	
	public GameObject isoGalleryScene;
	public GameObject recordButton;
	/// <summary>
	/// OnLanguageChanged hides it for the two Chinese language codes and shows it for every other
	/// language.
	/// </summary>
	public GameObject broadcastButton;
	/// <summary>
	/// Starts true, but Awake sets it false; OnLanguageChanged moves recordButton only while it is
	/// true.
	/// </summary>
	private bool _deviceHasRecord = true;
	
	public UILabel challengeTitleLabel;
	public UILabel challengeDescriptionLabel;

	public Transform challengeMakerTransform;
	public float challengeMakerScale;
	public GameObject challengeMaker;
	public GameObject tabButtonParent;
	public UIButton toolsTabButton;
	public UIButton workspaceTabButton;
	public UIButton challengeTabButton;
	public UIButton printerTabButton;
	public GameObject workspacePanel;
	public GameObject challengePanel;
	public GameObject printerPanel;
	/// <summary>
	/// Start loads its texture from Resources rather than relying on the inspector.
	/// </summary>
	public UITexture printerBackground;
	
	public GameObject backgroundCustomColorPanel;
	public ColorPicker backgroundCustomColorPicker;
	public UIButton selectedBgColorButton;
	
	public GameObject[] tabShields;

	public Color origColor;
	public UIButton[] bgColorButtons;
	public GameObject panelShield;
	public ColorPicker colorPicker;
	public PaletteColor[] paletteButtons;
	public UISprite[] paletteSelectHighlight;
	public UIViewport viewportColorOptions;
	
	private void Awake(){
	  // Assigned in Awake so Instance is in place before any Start runs, including this
	  // component's own Start, which reads webView through it.
	  Instance = this;
		_deviceHasRecord = false;
	}
	
	// Use this for initialization
	void Start () 
    {
        // With no splash manager in the Maker3DStart or Maker3DEditor scene, the method returns
        // before any wiring, so no competition, tutorial or language hooks are set up. Later lines
        // read ReferenceManagerSplash.Instance.popupsCamera, which needs a non-null splash
        // manager.
        if (ReferenceManagerSplash.Instance == null)
        {
            if (Application.loadedLevelName == "Maker3DStart" || Application.loadedLevelName == "Maker3DEditor")
            {
                return;
            }
        }

        // Resources.Load returns null when no asset exists at that path, and the as cast gives
        // null if the asset is not a Texture2D, so the background can end up with no texture.
        printerBackground.mainTexture = Resources.Load("Backgrounds/minitoy small") as Texture2D;

		// The web view object is switched on only when login has not disabled it; otherwise it
		// keeps the state it has in the scene.
		if(!LoginRegistationManagerNew.Instance.webviewDisabled)
		{
			Instance.webView.gameObject.SetActive(true);
		}
		
		//if the popups camera is not already set to be hidden when taking snapshots
		if( !GetSnapShot.Instance.panelsToHide.Contains(ReferenceManagerSplash.Instance.popupsCamera.gameObject))
		{			
			GetSnapShot.Instance.panelsToHide.Add(ReferenceManagerSplash.Instance.popupsCamera.gameObject);
		}
		
		// Local designs are loaded here only when MakerAssets is flagged to load them.
		if (MakerAssets.Instance.isLoadingLocalDesigns)
			MakerAssets.Instance.LoadLocalContent();

		
		// The tutorial mask anchors are passed on only when the running application is Maker3D; in
		// other applications TutorialManager keeps whatever it already holds.
		if(SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			TutorialManager.Instance.firstShaperColour = firstShaperColour;
			TutorialManager.Instance.firstBlockerColour = firstBlockerColour;
			TutorialManager.Instance.blockerSliderPos = blockerSliderPos;
			TutorialManager.Instance.doodlerModelsPos = doodlerModelsPos;
			TutorialManager.Instance.doodlerMenuOptions = doodlerMenuOptions;
		}
      
        licenseUrlLabel.text = SocialManager.Instance.appServerAddressLive;

		//Write competition stuff to the instance
		if(Competition.Instance != null)
		{
			Competition.Instance.entryPanel = entryPanel;
			Competition.Instance.entry_titleLabel = entry_titleLabel;
			Competition.Instance.entry_descriptionLabel = entry_descriptionLabel;
			Competition.Instance.entry_designNameInput = entry_designNameInput;
			Competition.Instance.entry_designDescriptionInput = entry_designDescriptionInput;
			Competition.Instance.entry_agreedToggle = entry_agreedToggle;
			Competition.Instance.entry_designPicture = entry_designPicture;
			Competition.Instance.entry_ageRangePopup = entry_ageRangePopup;
			Competition.Instance.entry_emailInput = entry_emailInput;
			
			Competition.Instance.zonePanel = zonePanel;
			Competition.Instance.zone_bannerImage = zone_bannerImage;
			Competition.Instance.zone_bannerLoadingIndicator = zone_bannerLoadingIndicator;
			Competition.Instance.zone_titleLabel = zone_titleLabel;
			Competition.Instance.currentUserSubmission = currentUserSubmission;
			// The zone-prefixed entry panels map onto Competition fields without the prefix,
			// existingEntryPanel and noExistingEntryPanel.
			Competition.Instance.existingEntryPanel = zone_existingEntryPanel;
			Competition.Instance.noExistingEntryPanel = zone_noExistingEntryPanel;
	
			Competition.Instance.daysLabel = daysLabel;
			Competition.Instance.hoursLabel = hoursLabel;
			Competition.Instance.minutesLabel = minutesLabel;
			Competition.Instance.secondsLabel = secondsLabel;
	
			Competition.Instance.competitionDescriptionPanel = competitionDescriptionPanel;
			Competition.Instance.descriptionPanel_descriptionObject = descriptionPanel_descriptionObject;
			Competition.Instance.descriptionPanel_loadingObject = descriptionPanel_loadingObject;
			Competition.Instance.descriptionPanel_descriptionLabel = descriptionPanel_descriptionLabel;
			Competition.Instance.descriptionPanel_userLabel = descriptionPanel_userLabel;
			Competition.Instance.descriptionPanel_titleLabel = descriptionPanel_titleLabel;
			Competition.Instance.descriptionPanel_likeButton = descriptionPanel_likeButton;
			Competition.Instance.descriptionPanel_heartSprite = descriptionPanel_heartSprite;
			Competition.Instance.hallOfFameResultLabel = hallOfFameResultLabel;
			Competition.Instance.hallOfFameDecisionLabel = hallOfFameDecisionLabel;
			Competition.Instance.hallOfFameTabDescription = hallOfFameTabDescription;
			Competition.Instance.hallOfFameTabDecision = hallOfFameTabDecision;
			Competition.Instance.hallOfFamePanelRibbonSprite = hallOfFamePanelRibbonSprite;
			
			
			//Assign button events
			entry_submitButton.onClick.Add(new EventDelegate(Competition.Instance.OnSubmitDesignButtonClicked));
			// Pressing submit in the name field and leaving the field both run
			// OnTitleTextboxSubmit, so the title is handled however the user finishes editing.
			entry_designNameInput.onSubmit.Add(new EventDelegate(Competition.Instance.OnTitleTextboxSubmit));
			entry_designNameInput.onDeselect.Add(new EventDelegate(Competition.Instance.OnTitleTextboxSubmit));
			
			zone_hallOfFameButton.onClick.Add(new EventDelegate(Competition.Instance.GoToHallOfFame));
			entry_termsButton.onClick.Add(new EventDelegate(Competition.Instance.ShowTermsAndConditions));
			zone_tipsButton.onClick.Add(new EventDelegate(Competition.Instance.ShowTips));
			// The entry panel's see-entries button and the zone's current-entries button lead to
			// the same handler, just as the entry and zone submit buttons both call
			// OnSubmitDesignButtonClicked.
			entry_seeEntriesButton.onClick.Add(new EventDelegate(Competition.Instance.GoToCurrentEntries));
			zone_currentEntriesButton.onClick.Add(new EventDelegate(Competition.Instance.GoToCurrentEntries));
			
			zone_replaceEntryButton.onClick.Add(new EventDelegate(Competition.Instance.ChooseNewEntry));
			zone_submitButton.onClick.Add(new EventDelegate(Competition.Instance.OnSubmitDesignButtonClicked));
		}
		
		// The reward cancel click is routed through a UIEventListener on the button's GameObject
		// to NotificationsManager, separately from the button's own onClick list.
		UIEventListener.Get(rewardCancelButton.gameObject).onClick += NotificationsManager.Instance.RewardCancelButtonPressed;
		// The language handler is subscribed here and unsubscribed again in OnDestroy.
		SmartLocalization.LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;

	}

	private void OnDestroy()
	{
		// Checking HasInstance first keeps teardown from touching LanguageManager.Instance when no
		// manager exists. Removing a handler that was never added, as after Start's early return,
		// does nothing.
		if (SmartLocalization.LanguageManager.HasInstance)
			SmartLocalization.LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
	}

	/// <summary>
	/// Invoked by LanguageManager on each language change after Start subscribes it; Start does not
	/// call it directly, so the scene's own layout stands until the first change.
	/// </summary>
	private void OnLanguageChanged(SmartLocalization.LanguageManager thisLanguageManager)
	{
		// Only the codes "zh-CHS" and "zh-HK" select the Chinese layout; any other code, including
		// other Chinese variants, takes the English branch.
		if (thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-CHS" || thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-HK")
		{
			chineseGo.SetActive(true);
			englishGo.SetActive(false);
			broadcastButton.SetActive(false);

			if (_deviceHasRecord)
			{
				// When a record button is present, it moves to y 222 in the Chinese layout, where
				// the broadcast button is hidden, and to y 142 when the broadcast button is shown;
				// its x is kept.
				recordButton.transform.localPosition = new Vector2(recordButton.transform.localPosition.x, 222);
			}
		}
		else
		{
			englishGo.SetActive(true);
			chineseGo.SetActive(false);
			broadcastButton.SetActive(true);

			if (_deviceHasRecord)
			{
				recordButton.transform.localPosition = new Vector2(recordButton.transform.localPosition.x, 142);
			}

		}
	}

	public void SetColourColliderState(bool isEnabled)
    {
    }

    public Transform shaperColorTopLeft;
	public Transform shaperColorBottomRight;
	public Transform voxelColorTopLeft;
	public Transform voxelColorBottomRight;
	
	/// <summary>
	/// SetCurrentColor sets this to the palette button transform it was last given.
	/// </summary>
	public Transform currentColor;
	
	public UISlider sliderMetallic;
	public UISlider sliderSmoothness;
	public UISlider sliderNormalStrength;
	
	public ShapeEditor shapeEditor;
	public Transform pointForShapeEditorTopLeft;
	public Transform pointForShapeEditorBottomRight;
	
	public Transform gradientSectionTopLeftAnchor;
	public Transform gradientSectionBottomRightAnchor;
	
	public Transform modelDrawerTopLeftAnchor;
	public Transform modelDrawerBottomRightAnchor;
	
	public Transform shapeEditorTopLeftAnchor;
	public Transform shapeEditorBottomRightAnchor;
	
	public Transform boardOverlays;
	
	public UIButtonSelectable button3DView;
	public UILabel labelLayerCount;
	public GameObject saveIcon;
	
	public GameObject messagePanel;
	public UILabel messageLabel;
	public UISprite messageSprite;
	
	public GameObject buttonMenu3D;
	public PanelSlider slidePanel3D;
	
	public GameObject heroPanel;
	public UISprite[] heroColorPresets;

	public GameObject buttonMenuDoodler;
	public PanelSlider slidePanelDoodler;
	
	public GameObject buttonMenuVoxel;
	public PanelSlider slidePanelVoxel;
	
	public UIButtonSelectable undoButton;
	public UIButtonSelectable redoButton;
	public UIButtonSelectable groupButton;
	public UIButtonSelectable ungroupButton;

	public GameObject text3d;
	
	public GameObject buttonMaximise;
	
	public GameObject maker3DInput;
	public GameObject homePageCameraRoot;
	public GameObject bendShapePanel;
	
	public GameObject galleryBackground;
	
	
	public UIScrollBar shape3DGridScrollBar;
	public UIScrollBar shape2DGridScrollBar;
	public UIScrollBar doodlerModelScrollBar;

	
	#region Token award panel
	
	public GameObject tokenAwardPanel;
	public UILabel tokenPanelHeaderLabel;
	public UILabel tokenPanelMessageLabel;
	public Transform tokenStartTransform;
	public Transform tokenEndTransform;
	public GameObject pigObject;
	public TextMesh pigObjectText;
	/// <summary>
	/// Start routes its clicks to NotificationsManager.RewardCancelButtonPressed.
	/// </summary>
	public UIButton rewardCancelButton;
	#endregion

	public BoxCollider[] colourColliders;
	
	#region Competition Panels
	
	//Entry panel
	public GameObject entryPanel;
	/// <summary>
	/// Start copies these entry panel widgets into Competition and gives the buttons Competition's
	/// handlers; nothing is copied or wired when Competition.Instance is null.
	/// </summary>
	public UILabel entry_titleLabel;
	public UILabel entry_descriptionLabel;
	public UIInput entry_designNameInput;
	public UIInput entry_designDescriptionInput;
	public UIToggle entry_agreedToggle;
	public UITexture entry_designPicture;
	public UIButton entry_submitButton;
	public UIButton entry_termsButton;
	public UIButton entry_seeEntriesButton;
	public UIPopupList entry_ageRangePopup;
	public UIInput entry_emailInput;
	
	//Competition zone panel
	public GameObject zonePanel;
	public BrowserItemClick currentUserSubmission;
	public UIButton zone_tipsButton;
	public UIButton zone_currentEntriesButton;
	public UIButton zone_hallOfFameButton;
	public UIButton zone_termsAndConditionsButton;
	public UITexture zone_bannerImage;
	public GameObject zone_bannerLoadingIndicator;
	public UILabel zone_titleLabel;
	public GameObject zone_existingEntryPanel;
	public GameObject zone_noExistingEntryPanel;
	public UIButton zone_replaceEntryButton;
	public UIButton zone_addEntryButton;
	public UIButton zone_submitButton;
	
	//Time until competition ends
	public UILabel daysLabel;
	public UILabel hoursLabel;
	public UILabel minutesLabel;
	public UILabel secondsLabel;
	
	//Competition Description panel
	public GameObject competitionDescriptionPanel;
	public GameObject descriptionPanel_descriptionObject;
	public GameObject descriptionPanel_loadingObject;
	public UILabel descriptionPanel_descriptionLabel;
	public UILabel descriptionPanel_userLabel;
	public UILabel descriptionPanel_titleLabel;
	public UIButtonSelectable descriptionPanel_likeButton;
	public UISprite descriptionPanel_heartSprite;
	
	//Hall of fame results panel
	public UILabel hallOfFameResultLabel;
	public UILabel hallOfFameDecisionLabel;
	public UISprite hallOfFamePanelRibbonSprite;
	public UIButtonSelectable hallOfFameTabDescription;
	public UIButtonSelectable hallOfFameTabDecision;
	
	#endregion
	
	#region Tutorial Mask Anchors
	
	/// <summary>
	/// Start passes these five anchors to TutorialManager only in the Maker3D application.
	/// </summary>
	public Transform firstShaperColour;
	public Transform firstBlockerColour;
	public Transform blockerSliderPos;
	public Transform doodlerModelsPos;
	public Transform doodlerMenuOptions;
	
	public GameObject materialButtonHighlight;
	public GameObject materialButtonTextBubble;
	
	public GameObject shapesPositionIndicator;
	public GameObject textPositionIndicator;
	public GameObject colourPositionIndicator;
	public GameObject undoPositionIndicator;
	public GameObject singleColourPositionIndicator;

	public UIButtonSelectable[] singleColours;

	public BoxCollider[] collidersToLockForShaperTutorial;

	#endregion
	
	public GameObject blockerModeIndicator1;
	public GameObject blockerModeIndicator2;
	
	#region avatar
	
	public GameObject UIPanelAvatar;
	public GameObject avatarSilhouettePanel;
	public GameObject avatarModePanel;
	public GameObject avatarAnimationsPanel;
	public GameObject avatarPlayPausePanel;
	public GameObject avatarGenderPanel;
	
	public UILabel avatarDimensionLabel;
	public UIPopupListEx avatarPopup;
	public UISlider avatarAnimationSlider;
	public GameObject[] sliderParentObjects;

    public UISprite silhouetteSprite;
    public Transform silhouettePos;

    public Transform poseTabPos;
    public Transform attributeTabPos;
    public Transform buttonAttributes;

    public GameObject avatarFinishButton;
    #endregion

    #region Blocker/Mask
    /// <summary>
    /// Switching the animation stamps the design's lastChange with the current tick count, so the
    /// design counts as modified; it moves on the tutorial that waits for a new animation.
    /// </summary>
    public void OnAnimationSelectionChanged()
	{
		Controller.Instance.avatarAnimation.SwitchAnimation( true, avatarPopup.value );
		DesignInfo design = ShapeManager.Instance.GetDesign();
		design.lastChange = System.DateTime.Now.Ticks;
		if (TutorialManager.Instance.awaitingNewAnimation)
		{
			TutorialManager.Instance.ProgressTutorial();
		}
	}
	
	public void SetCurrentColor(Transform paletteButton)
	{
		// The transform is stored before the loop, even when it matches none of the palette
		// buttons.
		currentColor = paletteButton;
		
		foreach(PaletteColor button in paletteButtons)
		{
			// Each palette button's first child acts as its selection marker and is shown only on
			// the button whose transform equals paletteButton, so no marker shows if paletteButton
			// is not in the array. Every button needs at least one child.
			bool isSelected = button.transform == paletteButton;
			button.transform.GetChild(0).gameObject.SetActive(isSelected);
            if (isSelected)
            {
                // Only the selected button refreshes its colour, through its SetColourByThreshold
                // component.
                button.GetComponent<SetColourByThreshold>().SetFromSource();
            }
		}
	}
	#endregion

    #region Block Size
    public UISlider blockSizeSlider;
    public UISprite[] blockSizeIcons;
    public Camera previewCamera;

    public UILabel blockSizeLabel;

    public UIToggle invertImageCheckbox;
    public UILabel invertImageLabel;
    
    public UIButtonSelectable selectableCamera;
    public UIButtonSelectable selectableAdd;
    public UIButtonSelectable selectableBoxAdd;
    public UIButtonSelectable selectableFace;
    public UIButtonSelectable selectableBrushAdd;
    public UIButtonSelectable selectableFillPaint;
    public UIButtonSelectable selectableSubtract;
    public UIButtonSelectable selectableBoxPaint;
    public UIButtonSelectable selectablePaint;
    public UIButtonSelectable selectableBoxSubtract;
    public UIButtonSelectable[] allBlockerModeButtons;
    public GameObject blockerUIDimensionInfo;
    public GameObject blockSizePanel;

    public UIButton blockSizeUpButton;
    public UIButton blockSizeDownButton;
    public UISprite blockSizeSprite;

    public UIButtonSelectable blockerUndoButton;
    public UIButtonSelectable blockerRedoButton;
    #endregion

    #region 3D CompleteChallenge

    public GameObject[] completeChallenge3DPanelObjects;
    public GameObject[] completeChallengeVoxelPanelObjects;
    public GameObject[] completeChallengeDoodlerPanelObjects;
    public GameObject completeChallengeAvatarObject;
    public GameObject completeAvatarButton;
    #endregion

    /// <summary>
    /// Start writes the live server address from SocialManager into this label.
    /// </summary>
    public UILabel licenseUrlLabel;

    public GameObject doodlerModelPanel;
    public GameObject doodlerDeleteButton;
    public GameObject doodlerClearAllButton;
    public GameObject doodlerFinishButton;

    public GameObject gearVariablesPanel;
    public UISlider machineSpeedSlider;

    public UISlider gearToothCountSlider;
    public UISlider gearToothLengthSlider;
    public UISlider gearToothWidthSlider;
    public UISlider gearToothAngleSlider;
    public UISlider gearToothSkewSlider;
    public UISlider gearToothValleySlider;
    public UISlider gearToothValleyAngleSlider;
    public UISlider gearToothTwistSlider;
    public UIToggle displayBaseMaterialsToggle;

    public void SetBlockSize()
    {
        // The slider's 0 to 1 value maps to block sizes 1 to 5 by truncation. For example, 0 gives
        // 1, 0.5 gives 3, 0.74 gives 3.96 and so 3, and only 1 reaches 5.
        Singleton<World>.Instance.modifyTerrain.selectedBlockSize = (int)(blockSizeSlider.value * 4 + 1);

        // The icon size for block size n sits at index n-1, so blockSizeIconSizes needs at least
        // five entries; its x and y, cast to int, become the sprite's width and height.
        Instance.blockSizeSprite.SetDimensions((int)Singleton<World>.Instance.modifyTerrain.blockSizeIconSizes[Singleton<World>.Instance.modifyTerrain.selectedBlockSize - 1].x, (int)Singleton<World>.Instance.modifyTerrain.blockSizeIconSizes[Singleton<World>.Instance.modifyTerrain.selectedBlockSize - 1].y);
    }

    /// <summary>
    /// The pressed mode button is compared by reference against the selectable fields above.
    /// </summary>
    public void SelectedBlockerMode(UIButtonSelectable button)
    {
        // Only the add, subtract and paint modes give the block size panel full width (x scale 1);
        // every other mode collapses it to x scale 0.
        float x = 0;

        if (button == selectableAdd || button == selectableSubtract || button == selectablePaint)
        {
            x = 1;
        }

        // No tween starts when the panel already has the target x scale. Otherwise any running
        // iTween on the panel is stopped first, so the new tween does not compete with it.
        if (blockSizePanel.transform.localScale.x != x)
        {
            iTween.Stop(blockSizePanel);
            StartCoroutine(RunScaleTween(x));
        }
    }

    IEnumerator RunScaleTween(float x)
    {
        // Waiting one frame means the panel's active state is read on the next frame, after
        // changes made in the same frame as the mode click.
        yield return null;

        // While the panel is active in the hierarchy, iTween scales it over 0.5 seconds with a
        // cubic ease-out. An inactive panel is set to the target scale at once, with y and z reset
        // to 1, so it already has that width when shown.
        if(blockSizePanel.activeInHierarchy)
            iTween.ScaleTo(blockSizePanel, iTween.Hash("x", x, "time", 0.5f, "easetype", "easeOutCubic"));
       else
            blockSizePanel.transform.localScale = new Vector3(x, 1, 1);
    }


    public Camera homePageCamera;
    public Camera uiBarsHomeScreenCamera;
    public Camera uiBarsEditorScreenCamera;
    public Camera otherUICamera;
    public Camera FoldOutCategoryCamera;

    public UIButtonSelectable dimensionsButton;
    public UISprite dimensionSprite;
    public UIButtonSelectable scaleModeButton;

    /// <summary>
    /// Start may switch this on, but no method in this class switches it off.
    /// </summary>
    public SampleWebView webView;

    public GameObject materialPropertiesPanel;
    public GameObject normalPropertyPanel;

    public UIDragScrollView shape3DDragCollider;
    public GameObject shape3DInShapePanelGrid;
    public GameObject shape3DInToyDesignerGrid;
    public GameObject shape3DInGearsGrid;
    public GameObject shape3DInVoxelGrid;
    public GameObject doodlerShapeGrid;

    public UIScrollView shape3DInShapePanelDraggablePanel;
    public UIScrollView shape3DInToyDesignerDraggablePanel;
    public UIScrollView shape3DInGearsDraggablePanel;
    public UIScrollView shape3DInVoxelDraggablePanel;
    public UIScrollView doodlerShapeGridDraggablePanel;

   
    public GameObject shaperCustomColorPickerPanel;
    public GameObject categoryButtonPrefab;

    public void ShowConnectionSettings()
    {
        // The profile panel is opened and the settings button clicked only when the settings panel
        // is not already active, so calling this while settings are showing changes nothing.
        if(!UserSettings.Instance.settingsSettings.activeInHierarchy)
        {
            UserSettings.Instance.OnShowProfileMasterPanelClicked();
            UserSettings.Instance.buttonSettings.OnClick();
        }
    }

    #region Toon

    public GameObject polaroidObject;

    public Color polaroidOverlayColour;
    public UITexture polaroidUITexture;
    public UISprite polaroidOverlaySprite;

    public Transform polaroidOffScreen;
    public Transform polaroidOnScreen;
    
    public GameObject flashObject;
    
    public UIInput polaroidTitleInput;
    public UIInput polaroidDescriptionInput;
    public UILabel polaroidAuthorLabel;

    public GameObject drawnPolaroid;
    public UILabel drawnPolaroidTitleLabel;
    public UILabel drawnPolaroidAuthorLabel;

	public GameObject toonCountdown;
	/// <summary>
	/// OnLanguageChanged keeps englishGo and chineseGo mutually exclusive: after each language
	/// change, exactly one of them is active.
	/// </summary>
	public GameObject englishGo;
	public GameObject chineseGo;

    #endregion
}
