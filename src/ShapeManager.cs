using System.Collections.Generic;
using UnityEngine;
using DataModel;
using Vectrosity;

using Debug = UnityEngine.Debug;

/// <summary>
/// This is a class to hold all the custom models and the functionality for creating, editing, changing the colour, exporting, deleting, saving/loading etc of them.
/// </summary>
public partial class ShapeManager : MonoBehaviour
{
    //------------------------------------------------------------------
    public GameObject editorSkybox;
    public bool showLogo;

    //------------------------------------------------------------------
    public float globalShapeScalingFactor = 1;
    public float globalShapeExtrudeAmount = 1.6f;
    public int subdivisionAmountForModifiers = 16;
    public float minimumShapeScale = 1;
    public float maximumShapeScale = 200;

    //-------------------------------------------------------------------

    public GameObject attachmentPointPrefab;
    public GameObject selectedAttachmentPoint;

    //------------------------------------------------------------------
    public float defaultShapeMetallic = 0.165f;
    public float defaultShapeSmoothness = 0.35f;
    public float defaultShapeNormalStrength  = 0.75f;

    public float shapeArrowMoveAmount = 1f;

    //-------------------------------------------------------------------
    public List<GameObject> shapes = new List<GameObject>();//a straight list of all the 3d shapes

    public List<DataModelShape> dataShapes = new List<DataModelShape>();

    public List<GameObject> selectedShapes = new List<GameObject>();//a straight list of the selected 3d shapes

    public string lastEditedDesignId = string.Empty;

    public Bounds currentSelectionBounds = new Bounds(Vector3.zero, Vector3.zero);

    public Bounds currentLocalBounds = new Bounds(Vector3.zero, Vector3.zero);

    public Quaternion currentSelectionRotation = Quaternion.identity;
    //------------------------------------------------------------------
    private List<DesignEditorState> undoStates = new List<DesignEditorState>();
    private List<DesignEditorState> redoStates = new List<DesignEditorState>();
    public List<LayerButton> layersButtonList = new List<LayerButton>();
    private LoadingIndicator loadingIndicator;
    public bool colorWasSetSinceSelection;

    //defines these pulbic cause need to access from animation
    public Transform canvas;
    public Transform boardOverlays;
    //------------------------------------------------------------------

    /// <summary>
    /// Toggles for the buildables controls
    /// </summary>
    public UIToggle trucksCheckbox;

    /// <summary>
	/// buttons for the shaper state
	/// </summary>
	public UIButtonSelectable button3DView;

    public MaterialColorPicker wheelsColorPicker;
    public MaterialColorPicker trucksColorPicker;
    public UIButtonSelectable wheelsColorButton;
    public UIButtonSelectable trucksColorButton;
    //------------------------------------------------------------------

    //------------------------------------------------------------------
    public Material snapTargetMaterial;
    public Material silhouettedDiffuseMaterial;

    [HideInInspector]
    public bool isEditorEnabled;
    
    private GameObject currentLayer;
    public UILabel labelLayerCount;
    public GameObject shapeButton;
    public GameObject layersButton2;
    public GameObject layersGrid;
    public UIScrollView layersDraggablePanel;

    [HideInInspector]
    public bool isMultiSelect;

    public GameObject scrollViewShapes3DPanel;
    public GameObject scrollViewModelsPanel;

    public UIButtonSelectable undoButton;
    public UIButtonSelectable redoButton;
    public bool newDrawnShape;

    public UIButtonSelectable groupButton;
    public UIButtonSelectable ungroupButton;

    public ColorPicker shaperCustomColorPicker;

    [HideInInspector]
    public bool isTextSelected;
    [HideInInspector]
    public GameObject selectedText;
    public GameObject Text3d;

    #region manipulation controls gameobjects
    public GameObject menuIcon;
    public GameObject menuBooleanIcon;
    public GameObject bendIcon;
    public GameObject intersectIcon;
    public GameObject subtractIcon;
    public GameObject snappingIcon;
    public GameObject groupIcon;
    public GameObject optionScaleIcon;
    public GameObject applyBooleanIcon;
    public GameObject flipIcon;
    public GameObject duplicateIcon;
    public GameObject captureIcon;
    public GameObject deleteIcon;
    public GameObject rotateIcon;
    public GameObject scaleIcon;
    public GameObject shearIcon;
    public GameObject extrudeIcon;
    public GameObject raiseIcon;
    public Material selectionLineMaterial;
    public Material subtractionLineMaterial;
    public float selectionLineWidth;
    public GameObject panelManipulationControl;
    #endregion

    private Color linecolor = new Color32(50, 223, 227, 255);

    public GameObject bendCenterIcon;

    public ParticleSystem groundParticle;
    public ParticleSystem boltParticle;

    public float maximumShapeHeight = 50f;
    public float minimumShapeHeight = 1.6f;

    public List<string> missingMeshes = new List<string>();//for storing the mesh names of the missing model starting layers when the shaper is loaded without internet access

    private List<Vector3> shapesPivotPoints = new List<Vector3>();

    ShapeManager.EnuManipulationMode _mode;
    private List<ShapeManager.EnuManipulationMode> _modes = new List<ShapeManager.EnuManipulationMode>();

    private float currentTime;

    [HideInInspector]
    public List<GameObject> unselectedObjectsMoving = new List<GameObject>();
    
    // Zoom
    public float zoomMax = 10f;
    public float zoomMin = 0.05f;
    public float zoomInStep = 1;
    public float addAngle = 180f;

    //string storing name of shape to add
    public string shapeToAdd = "";

    public float paddingMaker3D = 10f;
    public float paddingNormal = 0.1f;

    private Vector3 bendCenterOffset = new Vector3(0f, 11f, 0f);

    /// <summary>
    /// Toolbar panel
    /// </summary>
    public bool manipulationControlsReverse;
    public GameObject _menu;
    public GameObject _menuItemParent;
    public GameObject _menuBoolean;
    public GameObject _menuBooleanItemParent;

    public GameObject _delete;
    public GameObject _nonMenuDelete;
    public GameObject _rotate;
    public GameObject _bend;
    public GameObject _intersect;
    public GameObject _subtract;
    public GameObject _flip;
    public GameObject _duplicate;
    public GameObject _capture;
    public GameObject _snapping;
    public GameObject _group;

    public GameObject _scale;
    private UISprite scaleSprite;
    public GameObject _shear;
    public GameObject _extrude;
    public GameObject _raise;

    public GameObject _rotate3D;
    public GameObject _bendCenter;

    public GameObject[] _attachmentPoints;

    private bool _menuShowing;
    private bool _menuBooleanShowing;

    private VectorLine _3DlinesX, _3DlinesY, _3DlinesZ;
    private VectorLine _3DrotatePoints;

    private float surfaceThicknessThreshold = 0.001f;
    private float loweredManipulationControlsThreshold = 25f;
    private float currentControlScaler = 1;

    // save info for edit canvas
    private DesignInfo editCanvasSaveInfo;

    [HideInInspector]
    public bool needsASnapshot;
    public bool viewRotatedSinceSave;

    public bool bIsWaitingForMissingMeshes;

    [HideInInspector]
    public long lastChangeSaveTime;

    /// <summary>
    /// Maximise shape
    /// </summary>
    public GameObject ButtonMaximise;

    /// <summary>
	/// shape moving
	/// </summary>
	public ShapeActionType currentShapeAction;

    #region Shape Actions
    /// <summary>
    /// input tracking
    /// </summary>
    [HideInInspector]
    public ActionType actionType;
    public bool anyActionMade;
    public bool uiActionMade;

    private Vector3 shapesNormalizedPivot;
    private Vector3 selectionActionPivot;
    #endregion

    private Vector2 isCurrentResizeMirror;

    public const float DEFAULT_ZOOM_FACTOR = 4f;


    //Maker 3D
    public UIButtonSelectable buttonZoomIn;
    public UIButtonSelectable buttonZoomNormal;

    public UIButtonSelectable button3DZoomIn;
    public UIButtonSelectable button3DZoomNormal;

    public Material materialMaker3DObject;
    public Material wireframeMaterialMaker3DObject;
    public Color colorMaker3DObject;

    public GameObject Maker3DTextGO;
    public GameObject Maker3DInput;

    public GameObject scrollViewStickerSheet;
    public GameObject scrollViewGalleryStickerSheet;

    private bool isLoading;
    public bool editColourVisible;

    /// <summary>
    /// Shaper Specific Tutorial
    /// </summary>
    public bool shaperTutorialActive;

    /// <summary>
    /// Rotation Handle
    /// </summary>
    public GameObject rotationHandlePrefab;
    public GameObject rotationHandles;
    public bool rotationHandlesOn;

    /// <summary>
	/// panel containing the save icon
	/// </summary>
	public GameObject saveIcon;

    /// <summary>
	/// panel used to show notifications for a period of time
	/// </summary>
	public GameObject messagePanel;

	public UILabel messageLabel;
	public UISprite messageSprite;

    public bool shouldStackOnOtherShapes;

    private bool _usedScale;
    private bool _usedShear;
    private bool _usedRotate;
    private bool _usedExtrude;
    private bool _usedRaise;
    private bool _usedFlip;
    private bool _usedSnap;

    public bool groupingActive;

    /// <summary>
    /// Upload progress bar
    /// </summary>
    public static UploadProgressBar progressBar;

    public float CurrentTime
    {
        get
        {
            return currentTime;
        }
        set
        {
            currentTime = value;
        }
    }

    /// <summary>
    /// Gets the select shape. for editing during colour selection (in Pickcolour.cs)
    /// </summary>
    /// <returns>The selected shape.</returns>
    public ViewShape GetSelectedShape()
    {
        if (currentLayer != null)
            return currentLayer.GetComponent<ViewShape>();

        return null;
    }

    public ShapeManager.EnuManipulationMode mode
    {
        get { return _mode; }
        set
        {
            // The getter returns _mode, which this setter never writes; assigning a value toggles
            // its membership in _modes (removed if present, added if absent), and EvaluateMode
            // then works from that list.
            if (_modes.Contains(value))
            {
                _modes.Remove(value);
            }
            else
            {
                _modes.Add(value);
            }
            EvaluateMode();
        }
    }

    /// <summary>
    /// Singleton initialisation
    /// </summary>
    void Awake()
    {
        // In the Maker3DStart and Maker3DEditor scenes, with no splash reference manager, Awake
        // returns before Instance is assigned and before _modes is filled, so this component stays
        // unregistered.
        if (ReferenceManagerSplash.Instance == null)
        {
            if (Application.loadedLevelName == "Maker3DStart" || Application.loadedLevelName == "Maker3DEditor")
            {
                return;
            }
        }
        
        ShapeManager.Instance = this;

        // _modes starts with Normal and ThirdDimension, so the first assignment of either of these
        // to mode removes it rather than adding it.
        this._modes.Add(EnuManipulationMode.Normal);
        this._modes.Add(EnuManipulationMode.ThirdDimension);

        // The palette is loaded only in Maker3D, the only case where shaperCustomColorPicker is
        // taken from the start reference manager.
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            //check the reference exists in the scene
            shaperCustomColorPicker = ReferenceManagerStart.Instance.colorPicker;

            LoadLocalColourPalette();
        }
    }

    /// <summary>
    /// Gets the name corresponding to the specific EnuDesignType- designed to handle
    /// friendly text. Likely to need to work via localisation, but for now it is 
    /// hardcoded for Shaper/Blocker (was previously being treated as a shaper)
    /// </summary>
    public string GetFriendlyModuleName(EnuDesignType designType)
    {
        // SketchBook shares the Shaper name. Types not listed fall back to the enum name.
        if (designType == EnuDesignType.Shaper || designType == EnuDesignType.SketchBook)
        {
            return "Shaper";
        }
        else if (designType == EnuDesignType.Voxel)
        {
            return "Blocker";
        }
        else if (designType == EnuDesignType.Avatar)
        {
            return "Character";
        }
        else if (designType == EnuDesignType.Gears)
        {
            return "Cogger";
        }

        return designType.ToString();
    }

    /// <summary>
    /// Persist and load the user home colours created in the Shaper from the last session
    /// </summary>
    private void LoadLocalColourPalette()
    {
        for (int i = 0; i < ReferenceManagerStart.Instance.paletteButtons.Length; i++)
        {
            string name = ReferenceManagerStart.Instance.paletteButtons[i].name;

            // Keys are built from the button name. Buttons with no saved colour keep their scene
            // material. Missing metallic, smoothness or normal values fall back to the defaults.
            if (PlayerPrefs.HasKey("ShaperColour_" + name))
            {
                int colour  = PlayerPrefs.GetInt("ShaperColour_" + name);
                ReferenceManagerStart.Instance.paletteButtons[i].metallic = PlayerPrefs.GetFloat("ShaperMetallic_" + name, defaultShapeMetallic);
                ReferenceManagerStart.Instance.paletteButtons[i].smoothness = PlayerPrefs.GetFloat("ShaperSmoothness_" + name, defaultShapeSmoothness);
                ReferenceManagerStart.Instance.paletteButtons[i].normalStrength = PlayerPrefs.GetFloat("ShaperNormalStrength_" + name, defaultShapeNormalStrength);

                // Reading Renderer.material gives this renderer its own material instance, so
                // changing one palette button does not change the others.
                Material item = ReferenceManagerStart.Instance.paletteButtons[i].gameObject.GetComponent<Renderer>().material;

                item.color = ColorPicker.IntToColor(colour);
                item.SetFloat("_Metallic", ReferenceManagerStart.Instance.paletteButtons[i].metallic);
                item.SetFloat("_Glossiness", ReferenceManagerStart.Instance.paletteButtons[i].smoothness);
                item.SetFloat("_BumpScale", ReferenceManagerStart.Instance.paletteButtons[i].normalStrength);
            }
        }
    }

    /// <summary>
    /// Save the colour the current home palette button was changed to
    /// </summary>
    public void SaveLocalColour()
    {
        string name = ReferenceManagerStart.Instance.currentColor.name;

        // This writes the same key names that LoadLocalColourPalette reads, and they are keyed by
        // the current button's name.
        PlayerPrefs.SetInt("ShaperColour_" + name, ColorPicker.ColorToInt( ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color));

        PlayerPrefs.SetFloat("ShaperMetallic_" + name, ReferenceManagerStart.Instance.sliderMetallic.value);
        PlayerPrefs.SetFloat("ShaperSmoothness_" + name, ReferenceManagerStart.Instance.sliderSmoothness.value);
        PlayerPrefs.SetFloat("ShaperNormalStrength_" + name, ReferenceManagerStart.Instance.sliderNormalStrength.value);

        // Voxel designs also pass the colour to the terrain modifier so blocks use it straight
        // away.
        if (Instance.GetDesign().designType == EnuDesignType.Voxel)
        {
            Singleton<World>.Instance.modifyTerrain.SelectColour(ReferenceManagerStart.Instance.currentColor, true);
        }
    }

    public void UpdateColourPicker(Color col)
    {
        shaperCustomColorPicker.activeColor = col;
        shaperCustomColorPicker.PointAtActiveColor();
        shaperCustomColorPicker.RefreshCursor();
    }

    /// <summary>
    /// Hook up to events and hide any unused buttons.
    /// </summary>
    void Start()
    {
        EventDelegatemanager.onMultiSelection += new EventDelegatemanager.MultiSelectionHandelder(onMultiselection);
        if (SocialManager.Instance.application != EnuApplication.Maker3D)
        {
            _mode = ShapeManager.EnuManipulationMode.Normal;
        }
        else
        {
            // here for testing
            globalShapeScalingFactor = 20f;
        }
        
        if (SocialManager.Instance.application == EnuApplication.Pictodeck)
        {
            // Only Pictodeck uses the wheel and truck colour pickers.
            wheelsColorPicker.Init();
            trucksColorPicker.Init();
        }
    }

    void OnDestroy()
    {
        EventDelegatemanager.onMultiSelection -= onMultiselection;
    }


    /// <summary>
    /// Sets the camera of all current vectorlines. Can optionally destroy this camera after we've found it, as we've probably just made it.
    /// </summary>
    /// <param name="cam"></param>
    public static void SetVectorLineCamera(Camera cam, bool destroy = false)
    {
        VectorLine.SetCamera(cam);
        if (destroy)
        {
            // The camera destroyed is the one VectorLine reports after SetCamera, which is the one
            // just passed in.
            Destroy(VectorLine.GetCamera().gameObject);
        }
    }

    public void HideLoadingIndicator()
    {
        // The reference is cleared after DeleteMe, so the next ShowLoadingIndicator creates a new
        // indicator.
        if (loadingIndicator)
        {
            loadingIndicator.DeleteMe();
            loadingIndicator = null;
        }
    }

    /// <summary>
    /// Show the loading indicator.
    /// </summary>
    public void ShowLoadingIndicator(bool blackWithNoSpinner = false)
    {
        // An existing indicator is reused, so blackWithNoSpinner can be applied to one that is
        // already showing.
        if (!loadingIndicator)
        {
            loadingIndicator = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject).GetComponent<LoadingIndicator>();
            // The width is scaled to a height of 768 with integer maths. A 1920×1080 screen gives
            // 1920*768/1080 = 1365.
            loadingIndicator.SetSize(new Vector3(Screen.width * 768 / Screen.height, 768, 1));
        }

        if (blackWithNoSpinner)
        {
            // Children are found by name. The background keeps its current alpha and only its
            // colour turns black.
            UISprite bg = loadingIndicator.transform.Find("Background (Overlay)").GetComponent<UISprite>();
            bg.color = new Color(0, 0, 0, bg.color.a);
            Transform spinner = loadingIndicator.transform.Find("Sprite(LoadingIndicator)");
            // Destroying the spinner is permanent for this indicator; hiding and showing again
            // creates a new indicator that has one.
            if (spinner != null)
                Destroy (spinner.gameObject);
        }
    }

    /// <summary>
    /// Returns the shape with the given id in the scene, or null if there are no shapes with that ID.
    /// </summary>
    /// <param name="shapeId">Shape identifier.</param>
    public GameObject GetShapeById (int shapeId)
    {
        foreach(GameObject shape in shapes)
        {
            // This is a linear search, and the first shape with a matching id is returned.
            if (shape.GetComponent<ViewShape>().dataModelShape.modelBase.shapeID == shapeId)
            {
                return shape;
            }
        }
        return null;
    }

    /// <summary>
	/// Handle the GameMessage sent out by DesignManager when entering multiselect
	/// </summary>
	/// <param name="message">Message.</param>
	private void onMultiselection(bool flag)
	{
		isMultiSelect = flag;

        if (!isMultiSelect && selectedShapes.Count > 0)
        {
            //Toggling off. If we've selected a text, ensure that we only have that text (in line with TextArt guy's expectations)
            string groupUID = selectedShapes[selectedShapes.Count-1].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID;
            
            //If the top selected shape is not in a group, then just keep the top shape
            if (groupUID != string.Empty)
            {
                //Search through the selection, removing anything that doesn't share the same group. 
                for (int i=selectedShapes.Count-2; i>=0; i--)
                {
                    if (selectedShapes[i].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID != groupUID)
                    {
                        selectedShapes.RemoveAt(i);
                    }
                }
            }
            else
            {
                // An ungrouped top shape becomes the whole selection.
                GameObject topShape = selectedShapes[selectedShapes.Count-1];
                selectedShapes.Clear();
                selectedShapes.Add(topShape);
            }
            
            //And sniff for text to see if we need to open the panel.
            bool outsniffTextFound = false;
            // This searches from the newest selection down, and only the first text found opens
            // the text panel.
            for (int i=selectedShapes.Count-1; i>=0; i--)
            {
                if (selectedShapes[i].GetComponent<ViewShape>().dataModelShape.modelBase.isText)
                {
                    TextPanelState.Instance.OnLayerSelect(selectedShapes[i], true);
                    outsniffTextFound = true;
                    break;
                }
            }

            // The text panel is closed only when no text is left in the selection and a text was
            // selected before.
            if (outsniffTextFound == false && isTextSelected)
            {
                TextPanelState.Instance.OnLayerSelect(null, false);
            }

            // Bounds are recomputed only after the selection has been trimmed, so they cover the
            // shapes that remain.
            CalculateBounds();
            EventDelegatemanager.ShapeSelectAndDeselect();
        }
	}


    private void InitialiseBend(ViewShape viewShape)
    {
        MegaBend bendable = viewShape.gameObject.AddComponent<MegaBend>();

        // Find out the selection's half width
        Bounds shapeBounds = viewShape.GetBound();
        // The half width sets a symmetric bend region; a selection 10 units wide gives from = -5
        // and to = +5.
        float ex = shapeBounds.size.x / 2f;

        // Make sure the bend covers the entire width of shape selection
        bendable.from = -ex;
        bendable.to = +ex;
        bendable.doRegion = true;

        // Do the same to all its children
        foreach (Transform child in viewShape.transform)
        {
            MegaBend childBendable = child.gameObject.AddComponent<MegaBend>();
            childBendable.from = bendable.from;
            childBendable.to = bendable.to;
            childBendable.doRegion = true;
        }

        // We need to do it this way to allow for undo 
        // which assumes everything obeys data model if they want full undo support
        SetupBendModifier(viewShape);
    }

    /// <summary>
    /// Applies the bend stored in the data model (angle, then the x and y offset of the bend
    /// centre) to the MegaBend of the shape and of its children, so an undo that restores the
    /// data model also restores the bend.
    /// </summary>
    public void SetupBendModifier(ViewShape viewShape)
    {
        var bendParams = viewShape.GetModifierParams(DataModel.ModifierType.Bend);
        Vector3 offset = new Vector3(bendParams[1], bendParams[2], 0f);

        MegaBend bendComp = viewShape.GetComponent<MegaBend>();
        if (bendComp != null)
        {
            bendComp.angle = bendParams[0];
            bendComp.Offset = offset;
        }

        foreach (Transform child in viewShape.transform)
        {
            MegaBend childBend = child.gameObject.GetComponent<MegaBend>();
            if (childBend != null)
            {
                childBend.angle = bendParams[0];
                childBend.Offset = offset;
            }
        }
    }

    /// <summary>
    /// Drags the bend centre widget by the pointer movement. The centre sits at the shape position
    /// minus bendCenterOffset minus the MegaBend offset, so moving it by the delta takes the delta
    /// off the offset; only x and y are kept, as parameters 1 and 2 of the bend modifier.
    /// </summary>
    public void AdjustBendCenter(Vector3 currentMousePos, Vector3 previousMousePos)
    {
        if (selectedShapes.Count == 0 || _bendCenter == null)
        {
            return;
        }

        MegaBend bendComp = selectedShapes[0].GetComponent<MegaBend>();
        if (bendComp == null)
        {
            return;
        }

        Vector3 delta = currentMousePos - previousMousePos;
        bendComp.Offset = new Vector3(bendComp.Offset.x - delta.x, bendComp.Offset.y - delta.y, 0f);

        foreach (Transform child in selectedShapes[0].transform)
        {
            MegaBend childBend = child.gameObject.GetComponent<MegaBend>();
            if (childBend != null)
            {
                childBend.Offset = bendComp.Offset;
            }
        }

        ViewShape viewShape = selectedShapes[0].GetComponent<ViewShape>();
        var mParams = viewShape.GetModifierParams(DataModel.ModifierType.Bend);
        mParams[1] = bendComp.Offset.x;
        mParams[2] = bendComp.Offset.y;
        viewShape.SetModifierParams(DataModel.ModifierType.Bend, mParams);

        _bendCenter.transform.position = selectedShapes[0].transform.position - bendCenterOffset - bendComp.Offset;

        CalculateBounds();
        anyActionMade = true;
    }

    /// <summary>
    /// Sets the angle of the bend modifier
    /// </summary>
    public void AdjustBendAngle()
    {
        float angle = UIProgressBar.current.value;

        // Bending always works on the first selected shape.
        MegaBend bendComp = selectedShapes[0].GetComponent<MegaBend>();
        if (bendComp != null)
        {
            // The slider value (0 to 1) becomes degrees; 0.25 gives 90.
            bendComp.angle = angle * 360f;
        }

        foreach (Transform child in selectedShapes[0].transform)
        {
            MegaBend colMeshBend = child.gameObject.GetComponent<MegaBend>();
            if (colMeshBend != null)
            {
                colMeshBend.angle = angle * 360f;
            }
        }

        ViewShape viewShape = selectedShapes[0].GetComponent<ViewShape>();
        var mParams = viewShape.GetModifierParams(DataModel.ModifierType.Bend);
        // Parameter 0 holds the angle in degrees; ToggleBendMode divides it by 360 to restore the
        // slider position.
        mParams[0] = angle * 360f;
        selectedShapes[0].GetComponent<ViewShape>().SetModifierParams(DataModel.ModifierType.Bend, mParams);

        CalculateBounds();
        anyActionMade = true;
    }

    public void ToggleBendMode()
    {
        GameObject bendModeUI = ReferenceManagerStart.Instance.bendShapePanel;
        bendModeUI.SetActive(!bendModeUI.activeSelf);

        if (bendModeUI.activeSelf)
        {
            UISlider bendAmountSlider = bendModeUI.GetComponentInChildren<UISlider>();

            // The Contains check keeps AdjustBendAngle from being added again each time the panel
            // opens, which would run it several times per slider change.
            EventDelegate eventDelegate = new EventDelegate(this, "AdjustBendAngle");
            if (bendAmountSlider && !bendAmountSlider.onChange.Contains(eventDelegate))
            {
                EventDelegate.Add(bendAmountSlider.onChange, AdjustBendAngle);
            }

            // Draw the center of the bend
            if (_bendCenter == null)
            {
                _bendCenter = CreateManipulationControl(bendCenterIcon, "BendCenterIcon");
            }

            ViewShape viewShape = selectedShapes[0].GetComponent<ViewShape>();

            // On the first opening the bend modifier is added and initialised. On later openings
            // the slider and centre widget are restored from the stored parameters.
            if (!viewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.Bend))
            {
                viewShape.AddModifier(ModifierType.Bend);
                InitialiseBend(viewShape);
            }
            else
            {
                var bendParams = viewShape.GetModifierParams(DataModel.ModifierType.Bend);
                
                bendAmountSlider.value = bendParams[0] / 360f;
                // Parameters 1 and 2 offset the centre in x and y below bendCenterOffset. A shape
                // at the origin with parameters 2 and 3 puts the centre at (-2, -14, 0).
                _bendCenter.transform.position = selectedShapes[0].transform.position - bendCenterOffset - new Vector3(bendParams[1], bendParams[2], 0);
            }
        }
        else
        {
            // Get rid of the bend center widget
            if (_bendCenter != null)
            {
                // The centre widget is destroyed and its reference cleared, so the next opening
                // creates a fresh one.
                Destroy(_bendCenter);
                _bendCenter = null;
            }
        }

        anyActionMade = true;
    }

    public void ToggleMenu()
    {
        if (_menu)
        {
            _menuShowing = !_menuShowing;

			//if the menu was closed, there is a tutorial task to progress.
			if (TutorialManager.Instance != null && _menuShowing && TutorialManager.Instance.awaitingMenuPress == true)
				TutorialManager.Instance.ProgressTutorial(0);

            SetActiveManipulationControls();
            StartCoroutine(SetIconState());
        }


        uiActionMade = true;
    }

    public void ToggleMenuBoolean()
    {
        if (_menuBoolean)
        {
            _menuBooleanShowing = !_menuBooleanShowing;
            SetActiveManipulationControls();
            StartCoroutine(SetIconState());
        }


        uiActionMade = true;
    }
    
    public void ToggleIntersectMode()
    {
        if (HelpManager.Instance.helping)
        {
			HelpManager.Instance.PlayMovie("BooleanIntersect");
            return;
        }
        else if (TutorialManager.Instance != null && TutorialManager.Instance.IsATutorialRunning())
        {
            // The tutorials don't want the user to be able to press these to continue the tutorial, so handle it here.
            return;
        }

        // Undo is recorded before the modifiers change, so the snapshot holds the state from
        // before the toggle.
        Instance.AddToUndo(selectedShapes[0], EnuUndoRedoType.BooleanChange);
        ViewShape viewShape = selectedShapes[0].GetComponent<ViewShape>();

        // The mesh is rebuilt right away only when the modifier is removed. Adding it leaves the
        // rebuild for later, because the boolean rebuild can be slow.
        if (viewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGIntersect))
        {
            viewShape.RemoveModifier(ModifierType.CSGIntersect);
            viewShape.OnMeshChanged();
        }
        else
        {
            // Intersect and subtract are mutually exclusive on one shape, so adding one removes
            // the other.
            viewShape.AddModifier(ModifierType.CSGIntersect);
            // In case you have subtract, as these modifiers are mutually exclusive.
            if (viewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGSubtract))
            {
                viewShape.RemoveModifier(ModifierType.CSGSubtract);
            }
        }

        // A missing key reads as 0, so isolated mode is the default. In that mode only the toggled
        // shape keeps a boolean modifier.
        bool isolatedMode = PlayerPrefs.GetInt("SubtractIntersectOnDownload", 0) == 0;

        // If subtract or intersect are in isolated mode, every other shape needs to have subtract and intersect shut off.
        if (isolatedMode)
        {
            // Go through every shape
            foreach (GameObject otherGo in shapes)
            {
                ViewShape otherViewShape = otherGo.GetComponent<ViewShape>();
                // If the shape in the iteration is the shape we toggled, ignore it.
                if (otherViewShape == viewShape)
                {
                    continue;
                }

                // Otherwise, if the shape was intersect mode, shut it off and update the mesh
                if (otherViewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGIntersect))
                {
                    otherViewShape.RemoveModifier(ModifierType.CSGIntersect);
                    otherViewShape.OnMeshChanged();
                }
                // Or subtract
                else if (otherViewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGSubtract))
                {
                    otherViewShape.RemoveModifier(ModifierType.CSGSubtract);
                    otherViewShape.OnMeshChanged();
                }
            }

        }
        
        anyActionMade = true;
    }    
    public void ToggleSubtractMode()
    {
        // Toggle the subtract mode onto the selected shape
        // Don't immediately update the mesh.. this would lag the game, especially with concave shapes.
        // Rather, wait for the user to select the size again to render it as usual..
        if (HelpManager.Instance.helping)
        {
			HelpManager.Instance.PlayMovie("BooleanSubtract");
            return;
        }
        else if (TutorialManager.Instance != null && TutorialManager.Instance.IsATutorialRunning())
        {
            // The tutorials don't want the user to be able to press these to continue the tutorial, so handle it here.
            return;
        }

        // Undo is taken before the toggle, as in ToggleIntersectMode.
        Instance.AddToUndo(selectedShapes[0], EnuUndoRedoType.BooleanChange);
        ViewShape viewShape = selectedShapes[0].GetComponent<ViewShape>();

        if (viewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGSubtract))
        {
            viewShape.RemoveModifier(ModifierType.CSGSubtract);
            viewShape.OnMeshChanged();
        }
        else
        {
            viewShape.AddModifier(ModifierType.CSGSubtract);
            // In case you have intersect, as these modifiers are mutually exclusive.
            if (viewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGIntersect))
            {
                viewShape.RemoveModifier(ModifierType.CSGIntersect);
            }
        }


        // This is the same isolated-mode rule as intersect, read from the same preference key.
        bool isolatedMode = PlayerPrefs.GetInt("SubtractIntersectOnDownload", 0) == 0;

        // If subtract or intersect are in isolated mode, every other shape needs to have subtract and intersect shut off.
        if (isolatedMode)
        {
            // Go through every shape
            foreach (GameObject otherGo in shapes)
            {
                ViewShape otherViewShape = otherGo.GetComponent<ViewShape>();
                // If the shape in the iteration is the shape we toggled, ignore it.
                if (otherViewShape == viewShape)
                {
                    continue;
                }

                // Otherwise, if the shape was intersect mode, shut it off and update the mesh
                if (otherViewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGIntersect))
                {
                    otherViewShape.RemoveModifier(ModifierType.CSGIntersect);
                    otherViewShape.OnMeshChanged();
                }
                // Or subtract
                else if (otherViewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGSubtract))
                {
                    otherViewShape.RemoveModifier(ModifierType.CSGSubtract);
                    otherViewShape.OnMeshChanged();
                }
            }
        }

        anyActionMade = true;
    }

    public void ApplyOrIgnoreBoolean()
    {
        ViewShape viewShape = selectedShapes[0].GetComponent<ViewShape>();
        bool isSubtract  = viewShape.dataModelShape.GetCSGType() == ModifierType.CSGSubtract;
        bool isIntersect = viewShape.dataModelShape.GetCSGType() == ModifierType.CSGIntersect;

        if (isSubtract || isIntersect)
        {
        }
        else
        {
            // The ignore flag is flipped only for shapes that are neither subtracting nor
            // intersecting.
            viewShape.dataModelShape.modelBase.isIgnoringBoolean = !viewShape.dataModelShape.modelBase.isIgnoringBoolean;
            anyActionMade = true;
            ActionComplete();
        }

        anyActionMade = true;
    }

    protected void ResetModifiers()
    {
        foreach (GameObject go in shapes)
        {
            ViewShape viewShape = go.GetComponent<ViewShape>();
            // Wipe the modifiers, to reset the intersects and subtracts.
            if (viewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGIntersect))
            {
                // Only the mesh of a shape that actually lost a modifier is rebuilt.
                viewShape.RemoveModifier(ModifierType.CSGIntersect);
                viewShape.OnMeshChanged();
            }
            // Or subtract
            else if (viewShape.dataModelShape.modelBase.modifiers.Contains(ModifierType.CSGSubtract))
            {
                viewShape.RemoveModifier(ModifierType.CSGSubtract);
                viewShape.OnMeshChanged();
            }


        }
    }

    /// <summary>
    /// Toggle grouping mode.. should ony be available when a selection has been made.
    /// </summary>
    public void ToggleGrouping()
    {
        groupingActive = !groupingActive;

        if (groupingActive)
        {
            HideManipulationControls(true);

            if (DimensionsManager.Instance._enabled)
            {
                DimensionsManager.Instance.SetAllActive(false);
            }

            // The shield, tab shields and palette hide while grouping and are restored in the same
            // order when grouping ends.
            ReferenceManagerStart.Instance.panelShield.SetActive(true);
            DesignManager.Instance.ToggleShieldOnTabButtons(true);
            ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(false);

            string groupUID = selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID;
            // Only the first selected shape gets a new GUID when its group is blank. The other
            // selected shapes are not changed here.
            if (groupUID == string.Empty)
            {
                //IF THE FIRST ONE HAS BLANK GUID AS THIS IS SAME THEN GROUP THEM ALL
                selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID = SocialManager.Instance.GenerateGUID();
            }

            foreach (GameObject go in shapes)
            {
                // Unselected shapes are hidden behind a wireframe while grouping. An existing
                // wireframe object is reused rather than created again.
                if (!selectedShapes.Contains(go))
                {
                    // If we don't already have a wireframe object, create it.
                    ViewShape viewShape = go.GetComponent<ViewShape>();
                    if (viewShape.wireframeObject == null)
                    {
                        viewShape.wireframeObject = viewShape.AddWireframeObject(viewShape.transform, viewShape.meshForCollision);
                    }
                    // Otherwise, just unhide the existing wireframe
                    else
                    {
                        viewShape.wireframeObject.SetActive(true);
                    }
                    go.GetComponent<Renderer>().enabled = false;
                }
            }
            DesignManager.Instance.endGroupButton.gameObject.SetActive(true);
        }
        else
        {
            // Ending grouping with a single shape clears its groupUID, so no one-member group is
            // left behind.
            if (selectedShapes.Count == 1)
            {
                selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID = string.Empty;
            }

            foreach (GameObject go in shapes)
            {// don't leave any stragglers with wiremesh on if group mode is exited, however, ensure they have modifiers first (as should they not, they have the original collider, e.g. scaled shapes that have escaped from the brief holding state)
                ViewShape checkShape = go.GetComponent<ViewShape>();
                // Only shapes with no modifiers get their renderer back here. Shapes with
                // modifiers keep their wireframe state.
                if (checkShape.wireframeObject != null && checkShape.wireframeObject.activeSelf == true && checkShape.dataModelShape.modelBase.modifiers.Count == 0)
                {
                    checkShape.wireframeObject.SetActive(false);
                    go.GetComponent<Renderer>().enabled = true;
                }
            }

            if (DimensionsManager.Instance._enabled)
            {
                DimensionsManager.Instance.SetAllActive(true);
            }

            ReferenceManagerStart.Instance.panelShield.SetActive(false);
            DesignManager.Instance.ToggleShieldOnTabButtons(false);
            ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(true);
            DesignManager.Instance.endGroupButton.gameObject.SetActive(false);

            SetActiveManipulationControls();
        }
    }

    public void ToggleSnapping()
    {
        // The tutorials don't want the user to be able to press these to continue the tutorial, so handle it here.
        if (HelpManager.Instance.helping)
        {
			HelpManager.Instance.PlayMovie("Snap");
            return;
        }
        else if (TutorialManager.Instance != null && TutorialManager.Instance.IsATutorialRunning())
        {
            return;
        }

        // Points are awarded only online, and at most once for each ShapeManager. Toggling offline
        // leaves _usedSnap false, so a later online use still awards them.
        if (SocialManager.Instance.m_bIsConnectedToInternet)
        {
            if (_usedSnap == false)
            {
                _usedSnap = true;
                SocialManager.Instance.AwardPoints("used_control_snap");
            }
        }

        // New system, just toggle whether the data model shape is snapping or not
        foreach (GameObject go in selectedShapes)
        {
            ViewShape script = go.GetComponent<ViewShape>();
            
            // A shape is dropped onto what lies below it only when ToggleSnapping returns true.
            if (script.ToggleSnapping())
            {
                SnapShapeToBelow(go, false, false, true);
            }
        }
        uiActionMade = true;
    }

	public bool GetOptionScaleProportional ()
	{
		// While the mesh importer panel is open with an object loaded, scaling is always
		// proportional.
		if(MeshImporter.Instance.panel.activeSelf && MeshImporter.Instance.CurrentObject != null){
			return true;
		}

		// With no save info the design is treated as Shaper.
		EnuDesignType design = ( editCanvasSaveInfo != null ) ? editCanvasSaveInfo.designType : EnuDesignType.Shaper;
		// Gears designs are always proportional and ignore the stored preference.
		if(design == EnuDesignType.Gears)
		{
			return true;
		}

		// ToyDesigner defaults to proportional scaling and other types do not. The key is per
		// type, for example "OptionScaleProportional-Voxel".
		int defaultVal = ( design == EnuDesignType.ToyDesigner ) ? 1 : 0;

		return PlayerPrefs.GetInt ("OptionScaleProportional-" + design.ToString (), defaultVal) == 1;
	}

}
