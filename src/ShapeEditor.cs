/*
 * Runs the in-app editor for drawing a new 2D shape or reshaping an existing one. It wires the
 * toolbar buttons (grid snapping, control-point visibility, line versus filled, sharp versus
 * smooth points, detail slider) to RuntimeEditor, which holds the curve being edited.
 * CreateOrEditShape opens a session: it loads any existing mesh data, shows the editor objects and
 * hides the original shape. SaveChanges or DiscardChanges closes it, and both restore the
 * surrounding UI. Undo and redo keep snapshots in two stacks. Each move swaps the editor's current
 * values into the same snapshot, so the snapshot can travel back the other way.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using System.Collections;
using System;
using System.Linq;

/// <summary>
/// Assumes one live instance, which Awake publishes through Instance.
/// </summary>
public class ShapeEditor : MonoBehaviour {
	public UIButtonSelectable buttonTypeLine;
	public UIButtonSelectable buttonTypeShape;
	public UIButtonSelectable buttonPointSharp;
	public UIButtonSelectable buttonPointSmooth;
	public UIButtonSelectable buttonPointDelete;
	public UIButtonSelectable buttonAdvancedOptions;
	public GameObject advancedOptions;
	public GameObject editorAdditionalOptions;
	public GameObject curveOptions;
	public GameObject editorBackground;
	public UIButtonSelectable undoButton;
	public UIButtonSelectable redoButton;
	public UIInput inputName;
	public UISlider sliderOutlineWidth;
	/// <summary>
	/// Recorded when a slider drag ends and passed on as its negation to SetAmountOfDetail in
	/// OnSliderChange.
	/// </summary>
	bool bIsOutlineSliderDragged = false;
	public UIButtonSelectable buttonEdit;
	public UIButtonSelectable buttonCustomise;
	public UIButtonSelectable buttonShowControls;
		
	public UIButtonSelectable buttonDrawNew;	
	public UIButtonSelectable buttonSnapToGrid;
	public UIButtonSelectable buttonIncreaseGridSize;
	public UIButtonSelectable buttonDecreaseGridSize;
		
	public GameObject gridSizeObject;	
	public UILabel gridSizeLabel;
	/// <summary>
	/// The increase and decrease buttons step this value, starting from 10, through 2, 4, 6, 8, 10,
	/// 20 and on up to 90.
	/// </summary>
	public int gridSize = 10;
	[HideInInspector]
	public bool snapToGrid;
	[HideInInspector]
	public bool showControlPoints = true;
		
	public GameObject shapeDrawerDisableControls;
	public GameObject shapeEditorDisableControls;
	public UIButtonSelectable tipButton;
	public GameObject meshCreator;
	[HideInInspector]
	public bool drawShape;
	/// <summary>
	/// Set by CreateOrEditShape; tells SaveChanges and DiscardChanges whether a selected original
	/// shape must be shown again.
	/// </summary>
	bool bCreatingNewShape = false;
	/// <summary>
	/// Tag texts copied from the shape being edited; SaveChanges turns them into tag records on the
	/// saved mesh, then empties the array.
	/// </summary>
	string[] aShapeTags;
	public UIScrollView shapePanel;

	/// <summary>
	/// Upper end of the detail range; the slider's 0–1 span is mapped onto 1–360.
	/// </summary>
	int MAX_CURVE_AMOUNT = 360;

	private static ShapeEditor instance;
	public static ShapeEditor Instance {
		get { return instance; }
	}

	public string SelectedShapeId {
		get { return sCurrentShapeId; }
	}

	/// <summary>
	/// Always false in the image-maker application; otherwise true only while the mesh creator
	/// object is active.
	/// </summary>
	public static bool IsShapeEditorEnabled {
		get {
            if (SocialManager.Instance.isImageMaker) return false;

			return instance != null && instance.meshCreator != null && instance.meshCreator.activeSelf;
		}
	}

    void Awake()
	{
		// Published before anything else so that other components can reach this editor through
		// Instance.
		instance = this;

		// Falls back to the shared reference holder when no mesh creator is assigned in the
		// inspector.
		if (meshCreator == null && ReferenceManagerSplash.Instance != null)
			meshCreator = ReferenceManagerSplash.Instance.meshCreator;

		// The true argument also finds RuntimeEditor components on inactive children; only the
		// first one found is initialised.
		RuntimeEditor[] runeds = meshCreator.GetComponentsInChildren<RuntimeEditor> (true);
		if (runeds != null && runeds.Length > 0)
			runeds [0].Init ();

        // The image maker never uses this editor, so its object is switched off after setup.
        if (SocialManager.Instance.isImageMaker) gameObject.SetActive(false);
	}
		
	void Start()
	{
		// Shows the starting grid size before either grid button has been pressed.
		gridSizeLabel.text = gridSize.ToString();
		sliderOutlineWidth.onDragFinished += OnSliderDragFinished;
		UIEventListener listener;
			
		if (undoButton == null)
			undoButton = ShapeManager.Instance.undoButton;

		if (redoButton == null)
			redoButton = ShapeManager.Instance.redoButton;

		if (buttonShowControls != null)
		{
			listener = UIEventListener.Get(buttonShowControls.gameObject);
			listener.onClick += OnShowControlsButtonClicked;
			// Called once with null so that showControlPoints and the curve buttons match the
			// button's starting selection.
			OnShowControlsButtonClicked(null);
		}
			
		if (buttonSnapToGrid != null)
		{
			listener = UIEventListener.Get(buttonSnapToGrid.gameObject);
			listener.onClick += OnSnapToGridButtonClicked;
			// Same one-time sync: snapToGrid and the grid-size panel follow the button's starting
			// selection.
			OnSnapToGridButtonClicked(null);
		}
		if (buttonIncreaseGridSize != null)
		{
			listener = UIEventListener.Get(buttonIncreaseGridSize.gameObject);
			// Both grid buttons share one handler, which tells them apart by comparing the clicked
			// object with the decrease button.
			listener.onClick += IncrementOrDecrementGridSize;
		}
		if (buttonDecreaseGridSize != null)
		{
			listener = UIEventListener.Get(buttonDecreaseGridSize.gameObject);
			listener.onClick += IncrementOrDecrementGridSize;
		}
			
		if (buttonAdvancedOptions != null)
		{
			listener = UIEventListener.Get(buttonAdvancedOptions.gameObject);
			listener.onClick += OnAdvancedOptionsButtonClicked;
		}
			
		if (buttonDrawNew != null) {
			listener = UIEventListener.Get(buttonDrawNew.gameObject);
			listener.onClick += OnDrawNewButtonClicked;
		}
	}
		
	void OnAdvancedOptionsButtonClicked(GameObject go)
	{
		SocialManager.Instance.LogAnalyticsEvent("Editor", "pressed advanced draw options button", buttonAdvancedOptions.isSelected.ToString());
		// Turning advanced mode off while more than one point exists would lose the drawing, so a
		// confirmation is shown instead. The popup is given this object and the name
		// DrawNewShapeFromAdvanced, whose bool parameter receives the yes/no answer.
		if (!buttonAdvancedOptions.isSelected && RuntimeEditor.Instance.GetPointCount() > 1) 
		{
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                var lm = SmartLocalization.LanguageManager.Instance;
                PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("PopupTitleDrawNew"),
                    lm.GetTextValue("PopupContentDrawNew"), lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonCancel"), base.gameObject, "DrawNewShapeFromAdvanced");
            }
            else
            {
                PopupManager.Instance.ShowYesNoPopup("Draw New Shape",
                    "This will clear your current shape! Is that okay?", "YES", "NO", base.gameObject, "DrawNewShapeFromAdvanced");
            }
			return;
		}

		advancedOptions.SetActive(buttonAdvancedOptions.isSelected);
		// With both history stacks empty, the undo and redo buttons are drawn greyed out.
		if (advancedOptions.activeSelf == true && undoStates.Count == 0 && redoStates.Count == 0)
		{
			Instance.undoButton.UpdateColor(false, true);
			Instance.redoButton.UpdateColor(false, true);
		}
		// Control points are visible only when the show-controls toggle and advanced mode are both
		// on.
		RuntimeEditor.Instance.ShowOrHideControls(showControlPoints && buttonAdvancedOptions.isSelected);
	}

	void OnDrawNewButtonClicked(GameObject go)
	{
		// A drawing with fewer than two points has nothing worth keeping, so no confirmation is
		// needed.
		if (RuntimeEditor.Instance.GetPointCount () < 2)
			return;

        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            var lm = SmartLocalization.LanguageManager.Instance;
            PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("PopupTitleDrawNew"),
                lm.GetTextValue("PopupContentDrawNew"), lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonCancel"), base.gameObject, "DrawNewShape");
        }
        else
        {
            PopupManager.Instance.ShowYesNoPopup("Draw New Shape",
                "This will clear your current shape! Is that okay?", "YES", "NO", base.gameObject, "DrawNewShape");
     
        }
	}


	public void DrawNewShapeFromAdvanced(bool proceed)
	{
		if(proceed)
		{
			// On yes the shape is cleared, advanced mode is switched off and the handler runs
			// again so that the panel follows. On no, the button is selected again, undoing the
			// toggle the user just made.
			DrawNewShape(true);
			buttonAdvancedOptions.ChangeSelection(false);
			OnAdvancedOptionsButtonClicked(null);
		}
		else
			buttonAdvancedOptions.ChangeSelection(true);
	}
		
	/// <summary>
	/// Also used as a popup callback, where false means the user declined and nothing changes. A
	/// new session starts with an empty name and empty undo and redo history.
	/// </summary>
	public void DrawNewShape(bool drawNew)
	{
		if(drawNew)
		{
			inputName.value = string.Empty;
			undoStates.Clear();
			redoStates.Clear();
			CreateOrEditShape(true);
		}
	}
		
	void OnShowControlsButtonClicked(GameObject go)
	{
		SocialManager.Instance.LogAnalyticsEvent("Editor", "draw shape show controls button pressed", buttonShowControls.isSelected.ToString());

		showControlPoints = buttonShowControls.isSelected;
		if (RuntimeEditor.Instance != null)
			RuntimeEditor.Instance.ShowOrHideControls(showControlPoints);

		// Keeps the sharp and smooth buttons in step with whether control points are shown.
		RefreshCurveButtonStates();
	}

	public void RefreshCurveButtonStates()
	{
		// Sharp and smooth only make sense while the controls can be seen. When hidden, both
		// buttons are disabled and greyed out.
		buttonPointSmooth.enabled = buttonShowControls.isSelected;
		buttonPointSharp.enabled = buttonShowControls.isSelected;

		if (!buttonShowControls.isSelected)
		{
			buttonPointSmooth.UpdateColor(false, true);
			buttonPointSharp.UpdateColor(false, true);
		}
	}
		
	void OnSnapToGridButtonClicked(GameObject go)
	{
		SocialManager.Instance.LogAnalyticsEvent("Editor", "draw shape grid buton pressed", buttonSnapToGrid.isSelected.ToString());
		snapToGrid = buttonSnapToGrid.isSelected;
		// The grid-size controls are shown only while snapping is on.
		gridSizeObject.SetActive(snapToGrid);
		if (RuntimeEditor.Instance != null)
			RuntimeEditor.Instance.ShowOrHideGrid();
	}

	public void IncrementOrDecrementGridSize(GameObject button)
	{
		SocialManager.Instance.LogAnalyticsEvent("Editor", "draw shape change grid size button pressed", button == buttonDecreaseGridSize.gameObject ? "decresed" : "increased");
		if(button == buttonDecreaseGridSize.gameObject)
		{
			// Below 10 the step is 2; from 10 upward it is 10. For example, 20 goes to 10, then 10
			// goes to 8, and the value stops at 2.
			if(gridSize > 2)
			{
				if(gridSize > 10)
				{
					gridSize -= 10;
				}
				else
				{
					gridSize -= 2;
				}
				gridSizeLabel.text = gridSize.ToString();
				RuntimeEditor.Instance.RefreshGrid();
			}

		}
		else
		{
			// Mirror of the decrease branch: 8 goes to 10, then 10 goes to 20, and the value stops
			// at 90.
			if(gridSize < 90)
			{
				if(gridSize < 10)
				{
					gridSize += 2;
				}
				else
				{
					gridSize += 10;
				}
				gridSizeLabel.text = gridSize.ToString();
				RuntimeEditor.Instance.RefreshGrid();
			}
		}
	}
		
	List<DataModel.DataModelTag> tagDatas = new List<DataModel.DataModelTag>();

	/// <summary>
	/// The stored list is replaced with the caller's list when the count differs or when any
	/// element compared by position with != differs. Otherwise the old list is kept.
	/// </summary>
	public void OnTagsSaved(List<DataModel.DataModelTag> aTags)
	{
		if (aTags.Count != tagDatas.Count)
			tagDatas = aTags;
		else
		{
			for (int n=0; n<aTags.Count; n++)
			{
				if (aTags[n] != tagDatas[n])
				{
					tagDatas = aTags;
					break;
				}
			}
		}
	}
		
	void OnSliderDragFinished()
	{
		bIsOutlineSliderDragged = sliderOutlineWidth.isDragged;
	}
	void OnSliderChange(float val)
	{
		if (RuntimeEditor.Instance == null)
			return;

        // Maps the slider's 0–1 value onto 1–MAX_CURVE_AMOUNT and rounds it. The editor is called
        // only when the rounded value is new.
        int newValue = Mathf.RoundToInt(RuntimeEditor.ConvertRange(0, 1f, 1, MAX_CURVE_AMOUNT, val));
        if (newValue != RuntimeEditor.Instance.GetAmountOfDetail())
        {
            int result = RuntimeEditor.Instance.SetAmountOfDetail(newValue, true, !bIsOutlineSliderDragged);
            // The editor may apply a different amount than asked, so the slider is moved to the
            // applied value and the drag flag is read again.
            if (result != newValue)
            {
                RefreshSlider(result);
                bIsOutlineSliderDragged = sliderOutlineWidth.isDragged;
            }
        }
	}

	/// <summary>
	/// Changes detail by the current point count, one extra vertex per point. For example, 100
	/// detail with 4 points becomes 104 or 96. Increases stay below 360 and decreases stay above 1.
	/// Only the slider value is set here.
	/// </summary>
	public void IncrementOrDecrementCurveCount(bool bIncrement)
	{
		int vecAmount = RuntimeEditor.Instance.GetAmountOfDetail();
		int ptAmount = RuntimeEditor.Instance.GetPointCount();

		if (bIncrement)
		{
			if (vecAmount + ptAmount < MAX_CURVE_AMOUNT)
				RefreshSlider(vecAmount + ptAmount);
		}
		else
		{
            if (vecAmount - ptAmount > 1)
                RefreshSlider(vecAmount - ptAmount);
        }
	}

	public void RefreshSlider(int curveAmount)
	{
        // Inverse of the mapping in OnSliderChange: a detail count in 1–MAX_CURVE_AMOUNT becomes a
        // slider position in 0–1.
        sliderOutlineWidth.value = RuntimeEditor.ConvertRange(1, MAX_CURVE_AMOUNT, 0, 1, curveAmount);
    }

	public void RefreshPointType(bool isPointSelected, bool isSmoothed)
	{
		// Ignored when no point is selected. Otherwise the sharp and smooth buttons are refreshed,
		// then made to show the selected point's type.
		if (isPointSelected)
		{
			RefreshCurveButtonStates();
			buttonPointSharp.ChangeSelection(!isSmoothed);
			buttonPointSmooth.ChangeSelection(isSmoothed);
		}
	}
	
	string sCurrentShapeId = string.Empty;
	
	public void ClearShapeId()
	{
		sCurrentShapeId = string.Empty;
	}

	public void ChangeShapeType()
	{
		// Ignored when neither type button is selected, for example mid-toggle.
		if (buttonTypeLine.isSelected || buttonTypeShape.isSelected)
			RuntimeEditor.Instance.SetShapeFill(buttonTypeShape.isSelected);
	}

	public void ChangePointType()
	{
		if (buttonPointSharp.isSelected || buttonPointSmooth.isSelected)
			RuntimeEditor.Instance.SetPointSmoothness(buttonPointSmooth.isSelected);
	}
		
	/// <summary>
	/// Coroutine. Shapes with two or fewer points are left unsaved, and shapes whose lines cross
	/// show an error popup and stay in the editor.
	/// </summary>
	public IEnumerator SaveChanges()
	{
		if (RuntimeEditor.Instance.GetPointCount () > 2)
		{
			if(RuntimeEditor.Instance.GetRageCurve().HasIntersectingLines())
			{
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    var lm = SmartLocalization.LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleIntersectingLines"),
                        lm.GetTextValue("PopupContentIntersectingLines"),
                        lm.GetTextValue("ButtonOk"), null, string.Empty);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Invalid Shape!",
                        "Your shape has some intersecting lines, and cannot be created. Remove them and try again",
                        "OK", null, string.Empty);
                }
			}
			else
			{			
				ShapeManager.Instance.ShowLoadingIndicator(false);
				// Two end-of-frame waits give the loading indicator time to appear before the
				// slower mesh creation.
				yield return new WaitForEndOfFrame();		
				yield return new WaitForEndOfFrame();

				SL_NGUIInput inputLocalisation = inputName.gameObject.GetComponent<SL_NGUIInput>();
				// Reads the localisation component's raw text rather than inputName.value, trimmed
				// of spaces.
				var sName = inputLocalisation.textBeforeFixes.Trim();
				if (sName == string.Empty)
					sName = "Shape";     //empty shape names are no longer allowed

				ShapeManager.SetVectorLineCamera (ReferenceManagerStart.Instance.otherUICamera, true);
				Bounds shapeBounds;
                // The mesh must be built from the editor's curve before CleanUp and Reset clear
                // that curve.
                DataModelMesh meshData = RuntimeEditor.Instance.CreateMeshObject(sName, out shapeBounds);
				RuntimeEditor.Instance.CleanUp ();

				meshCreator.SetActive (false);
				if (editorBackground)
					editorBackground.SetActive (false);
				RuntimeEditor.Instance.Reset (null, string.Empty);
				inputName.value = string.Empty;
				// Null entries are skipped, and no tags are added when mesh creation returned
				// null.
				foreach(string tag in aShapeTags)
				{
					if(tag != null && meshData != null)
					{
						DataModel.DataModelTag newTag = new DataModel.DataModelTag();
						newTag.text = tag;
						newTag.userID = SocialManager.Instance.m_nUserID;
						newTag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
						
						
						meshData.tagDatas.Add(newTag);
					}
				}
				aShapeTags = new string[0];

				// When editing, the original shape that CreateOrEditShape hid is shown again, and
				// the mesh data is told it changed.
				if (!bCreatingNewShape)
				{
                    if (ShapeManager.Instance.selectedShapes.Count == 1)
                    {
                        Renderer originalRenderer = ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>();
                        if (originalRenderer != null) originalRenderer.enabled = true;
                    }

					meshData.OnMeshChanged();
				}
				
				// Capture runs for new shapes, and for edits only when exactly one shape is
				// selected.
				if (bCreatingNewShape || ShapeManager.Instance.selectedShapes.Count == 1) ShapeCapture.Instance.OpenCaptureProcess (EnuDesignType.Shaper, meshData);
                
				if (!bCreatingNewShape)
                {
					ShapeManager.Instance.CalculateBounds ();
				}

				// Leaving draw mode also restores the palette and tab buttons that editing
				// covered.
				if (ShapePanelManager.Instance != null && ShapePanelManager.Instance.drawButton != null && ShapePanelManager.Instance.drawButton.isSelected)
				{
					ShapePanelManager.Instance.drawButton.ChangeSelection(false);
					ShapePanelManager.Instance.OnDrawButtonClicked(null);
					ShapeManager.Instance.EvaluateMode();
					ShapeManager.Instance.HideLoadingIndicator();
					ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(true);
					DesignManager.Instance.ToggleShieldOnTabButtons(false);
				}

				// History belongs to one editing session and is dropped once the shape is saved.
				undoStates.Clear();
				redoStates.Clear();


				ShapeManager.Instance.RefreshUndoRedoButtons();
            }
		}
	}

	public void ShowSaveDialog()
	{

		// With fewer than two points there is nothing to lose, so the editor goes straight back
		// without asking.
		if (RuntimeEditor.Instance.GetPointCount() < 2)
			LoginRegistationManagerNew.Instance.OnBackButtonClicked(null);		
        else
        {
            var lm = LanguageManager.Instance;
            PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("DialogTitle10"),
                lm.GetTextValue("DialogContent15"), lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"), base.gameObject, "ConfirmCancelEditor");
        }
	}

	/// <summary>
	/// Popup callback from ShowSaveDialog; true means the user chose to discard, and false leaves
	/// the session open.
	/// </summary>
	public void ConfirmCancelEditor(bool bDiscard)
	{		
		if ( bDiscard )
			DiscardChanges();
	}

	public void DiscardChanges()
	{
		// Follows the same teardown order as SaveChanges but builds no mesh: cleanup, re-show the
		// hidden original, hide the editor, clear history, restore the camera and the surrounding
		// UI.
		RuntimeEditor.Instance.CleanUp();

		if (!bCreatingNewShape && ShapeManager.Instance.selectedShapes.Count == 1)
		{
			Renderer originalRenderer = ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>();
			if (originalRenderer != null) originalRenderer.enabled = true;
		}
		
		meshCreator.SetActive (false);
		if (editorBackground)
			editorBackground.SetActive (false);
		inputName.value = string.Empty;

		undoStates.Clear();
		redoStates.Clear();
		
		ShapeManager.Instance.RefreshUndoRedoButtons();
		
		ShapeManager.SetVectorLineCamera (ReferenceManagerStart.Instance.otherUICamera, true);
		ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(true);
		DesignManager.Instance.ToggleShieldOnTabButtons(false);
		
		ShapePanelManager.Instance.drawButton.ChangeSelection(false);
		// Leaving draw mode goes through the panel's own handler, which turns off edit mode in the
		// shape drawer.
		ShapePanelManager.Instance.OnDrawButtonClicked (null);//disable edit mode on shape drawer back
	}

	/// <summary>
	/// Opens an editing session. The undo and redo buttons start disabled because the history is
	/// empty.
	/// </summary>
	public void CreateOrEditShape(bool bIsNew = true)
	{
		bCreatingNewShape = bIsNew;


		int amountOfDetail;
		bool bIsShape;
		string sShapeId = string.Empty;
			            		
		undoButton.isEnabled = false;
		redoButton.isEnabled = false;
						
		// Draw mode hides the curve options and shows a top message telling the user that lines
		// cannot cross.
		drawShape = ShapePanelManager.Instance.drawButton.isSelected;
		if (curveOptions)
			curveOptions.SetActive(!drawShape);
					
		if (drawShape == true)
		{
			string drawModeMsg = "Draw a shape, but remember that the lines cannot cross!";
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
                drawModeMsg = SmartLocalization.LanguageManager.Instance.GetTextValue("EditorScreen27");  //localized Message
			ShapeManager.Instance.ShowMessageAtTop(drawModeMsg, string.Empty);
		}

		DataModelMesh mCurrentShapeBeforeEdit = null;
		aShapeTags = new string[0];

        // A non-empty current id means the editor starts from that mesh's detail, fill and name.
        // Only an edit (bIsNew false) also keeps the id and copies the tag texts.
        if (sCurrentShapeId != string.Empty)
        {
			mCurrentShapeBeforeEdit = MeshManager.Instance.GetMeshData(sCurrentShapeId);
            amountOfDetail = mCurrentShapeBeforeEdit.vertexCount;
            bIsShape = mCurrentShapeBeforeEdit.isFilled;

            inputName.value = mCurrentShapeBeforeEdit.meshName;
            
			// Mesh data without control points cannot be rebuilt as a curve, so an error popup is
			// shown and the editor is not opened.
			if (mCurrentShapeBeforeEdit.points == null)
			{
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    var lm = SmartLocalization.LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupContent42"),
                        lm.GetTextValue("PopupContent43"), lm.GetTextValue("ButtonOk"), null, string.Empty);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Edit Shape Error", "Selected shape cannot be modified", "OK",
                        null, "");
                }
                return;
			}

			if (!bIsNew)
			{
				sShapeId = sCurrentShapeId;

				if(mCurrentShapeBeforeEdit.tagDatas.Count > 0)
				{
					aShapeTags = new string[mCurrentShapeBeforeEdit.tagDatas.Count];
					for(int i = 0; i < aShapeTags.Length; i++)
					{
						aShapeTags[i] = mCurrentShapeBeforeEdit.tagDatas[i].text;
					}
				}
			}
		}
		else
		{
			// A fresh shape starts filled at full detail (360).
			amountOfDetail = MAX_CURVE_AMOUNT;
			bIsShape = true;
		}

		buttonTypeLine.ChangeSelection(!bIsShape);
		buttonTypeShape.ChangeSelection(bIsShape);

		meshCreator.SetActive (true);

		if (editorBackground)
			editorBackground.SetActive (true);

		// The editor may clamp the requested detail, so the slider follows the value it actually
		// applied.
		RefreshSlider(RuntimeEditor.Instance.SetAmountOfDetail(amountOfDetail));
		RuntimeEditor.Instance.Reset (mCurrentShapeBeforeEdit, sShapeId);

        // When editing one selected shape, the original is hidden so that only the editable copy
        // shows. SaveChanges and DiscardChanges show it again.
        if (!bCreatingNewShape && ShapeManager.Instance.selectedShapes.Count == 1)
            ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().enabled = false;

		ShapeManager.Instance.HideManipulationControls(false);

		ShapeManager.SetVectorLineCamera (ReferenceManagerSplash.Instance.editorShapesCamera, false);
		            
        if (shapePanel)
			shapePanel.PositionAtEnd ();

		// During the shaper tutorial the mesh creator is switched off right after being opened.
		if (TutorialManager.Instance != null && ShapeManager.Instance.shaperTutorialActive)
			ReferenceManagerSplash.Instance.meshCreator.SetActive (false);
	}
		

	//! UNDO REDO STUFF
	List<ShapeEditorState> undoStates = new List<ShapeEditorState>();
	List<ShapeEditorState> redoStates = new List<ShapeEditorState>();

	/// <summary>
	/// Takes the newest snapshot from one stack. Before applying it, the editor's current values of
	/// the same kind are written into that snapshot, and it then moves to the other stack. Undo
	/// followed by redo therefore returns to the starting state.
	/// </summary>
	public void UndoRedo(bool isUndo)
	{
		List<ShapeEditorState> fromStates;
		List<ShapeEditorState> toStates;

		if (isUndo)
		{
			fromStates = undoStates;
			toStates = redoStates;
		}
		else
		{
			fromStates = redoStates;
			toStates = undoStates;
		}

		if (fromStates.Count == 0)
			return;

		// Each snapshot holds only the fields its action type needs; see GetShapeStateBase.
		ShapeEditorState state = fromStates[fromStates.Count - 1];
		if (state.actionType == EnuShapeEditorUndoRedoType.NodePosition)
		{
			// The stored arrays are kept in locals first, because GetShapeStateBase replaces them
			// with new arrays holding the current values.
			Vector3[] points = state.shapeData.points;
            Vector3[] controls = state.shapeData.controls;

            state.shapeData = GetShapeStateBase(state.shapeData, state.actionType);
			
			RageCurve curve = RuntimeEditor.Instance.GetRageCurve();
			if (curve != null)
			{
				var curvePoints = curve.points;
				// Controls are stored as pairs: point n uses in-control 2n and out-control 2n+1.
				// Points that already existed keep their smooth flag, and added points start as
				// true.
				curve.points = new RageSplinePoint[points.Length];
				for (int n=0; n<points.Length; n++)
                    curve.points[n] = new RageSplinePoint(points[n], controls[n * 2], controls[n * 2 + 1], 1, n < curvePoints.Length ? curvePoints[n].natural : true);				
				
				// Editor handles are created for points added by the restore. Extra handles are
				// removed from the highest index downward so that lower indices stay valid. For
				// example, going from 5 points to 3 removes 4, then 3.
				for (int n=curvePoints.Length; n<points.Length; n++)
					RuntimeEditor.Instance.CreateControl(n);

				for (int n=curvePoints.Length - 1; n>=points.Length; n--)
					RuntimeEditor.Instance.RemoveActiveControlAt(n);
			}

			RuntimeEditor.Instance.RefreshMesh ();

			RuntimeEditor.Instance.RefreshEditorGUI ();
		}
		else if (state.actionType == EnuShapeEditorUndoRedoType.PointTypeChange)
		{
			bool[] arrNaturalStates = state.shapeData.natural;
            Vector3[] controls = state.shapeData.controls;

            state.shapeData = GetShapeStateBase(state.shapeData, state.actionType);

			bool controlChanged = false;
			RageCurve curve = RuntimeEditor.Instance.GetRageCurve();
			if (curve != null)
			{
				RageSplinePoint[] pts = curve.points;
				RageSplinePoint pt;
				int nSelectedIndex = RuntimeEditor.Instance.GetActiveControlIndex();

				// The stored arrays are indexed by the curve's current point count, so the count
				// must not have changed since the snapshot. Only points whose smooth flag differs
				// are rewritten.
				for (int n=0; n<pts.Length; n++)
				{
					pt = pts[n];
					if (pt.natural != arrNaturalStates[n])
					{
						pt.natural = arrNaturalStates[n];
                        pt.inCtrl = controls[n * 2];
                        pt.outCtrl = controls[n * 2 + 1];
						RuntimeEditor.Instance.RefreshControl(n);
						controlChanged = true;

						// If the selected point changed, the sharp and smooth buttons are updated
						// to match.
						if (nSelectedIndex == n)
							RefreshPointType(true, pt.natural);
					}
				}
			}

			if (controlChanged)
				RuntimeEditor.Instance.RefreshMesh();
		}
		else if (state.actionType == EnuShapeEditorUndoRedoType.VertexCountChange)
		{
			int newVec = state.shapeData.vertexCount;
			
			state.shapeData = GetShapeStateBase(state.shapeData, state.actionType);
			// The slider follows the detail the editor actually applied.
			RefreshSlider(RuntimeEditor.Instance.SetAmountOfDetail(newVec, true));
		}
		else if (state.actionType == EnuShapeEditorUndoRedoType.ShapeTypeChange)
		{
			bool bIsShape = state.shapeData.isFilled;
			// The buttons are updated first. The snapshot then reads the fill from the editor,
			// which is still unchanged at that point.
			buttonTypeLine.ChangeSelection(!bIsShape);
			buttonTypeShape.ChangeSelection(bIsShape);

			state.shapeData = GetShapeStateBase(state.shapeData, state.actionType);

			RuntimeEditor.Instance.SetShapeFill(bIsShape, false);
		}
		
		toStates.Add (state);
		fromStates.RemoveAt (fromStates.Count - 1);
		
		redoButton.isEnabled = redoStates.Count > 0;
		undoButton.isEnabled = undoStates.Count > 0;
	}

	/// <summary>
	/// Must be called before an edit is applied, since UndoRedo restores exactly what is captured
	/// here. Any new edit makes the redo history invalid.
	/// </summary>
	public void AddToUndo(EnuShapeEditorUndoRedoType type)
	{
		DataModelMesh shapeData = GetShapeStateBase (null, type);
		ShapeEditorState state = new ShapeEditorState (shapeData, type);
		undoStates.Add (state);

		//remove all redo states
		redoStates.Clear ();

		undoButton.isEnabled = true;
		redoButton.isEnabled = false;
	}

	/// <summary>
	/// Drops the newest snapshot, for example when a recorded action did not happen. The redo stack
	/// is left alone.
	/// </summary>
	public void RemoveFromUndo()
	{
		if (undoStates.Count > 0)
		{
			undoStates.RemoveAt(undoStates.Count - 1);
			undoButton.isEnabled = undoStates.Count > 0;
		}
	}
		
	/// <summary>
	/// Fills meshData, or a new object marked as not on the server, with only the current values
	/// that the action type needs. Detail and fill are single values. Node moves capture points
	/// plus control pairs, and point-type changes capture smooth flags plus control pairs.
	/// </summary>
	public DataModelMesh GetShapeStateBase(DataModelMesh meshData, EnuShapeEditorUndoRedoType type)
	{
		if (meshData == null)
		{
			meshData = new DataModelMesh();
			meshData.isOnServer = false;
		}

		if (type == EnuShapeEditorUndoRedoType.VertexCountChange)
			meshData.vertexCount = RuntimeEditor.Instance.GetAmountOfDetail();
		else if (type == EnuShapeEditorUndoRedoType.ShapeTypeChange)
			meshData.isFilled = RuntimeEditor.Instance.GetShapeFill();
		else
		{
			RageCurve curve = RuntimeEditor.Instance.GetRageCurve();
			if (curve != null)
			{
				var pts = curve.points;
                // Two slots per point, in-control then out-control. For example, 4 points need 8
                // slots.
                meshData.controls = new Vector3[pts.Length * 2];

                if (type == EnuShapeEditorUndoRedoType.NodePosition)
				{
                    meshData.points = new Vector3[pts.Length];
                    for (int n=0; n<pts.Length; n++)
                    {
                        var pt = pts[n];
                        meshData.points[n] = pt.point;
                        meshData.controls[n * 2] = pt.inCtrl;
                        meshData.controls[n * 2 + 1] = pt.outCtrl;
                    }
                }
				else if (type == EnuShapeEditorUndoRedoType.PointTypeChange)
                {
                    meshData.natural = new bool[pts.Length];
                    for (int n=0; n<pts.Length; n++)
                    {
                        var pt = pts[n];
                        meshData.natural[n] = pt.natural;
                        meshData.controls[n * 2] = pt.inCtrl;
                        meshData.controls[n * 2 + 1] = pt.outCtrl;
                    }
                }
			}
		}

		return meshData;
	}
}
