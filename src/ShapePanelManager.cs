/*
 * Drives the shape panel UI: it tracks the user's current shape category, shows that category's
 * thumbnail on the category button, builds and tears down a list of category buttons, and switches
 * between drawer, editor and draw modes. Each thumbnail comes from one of two sources. Internal or
 * "_offline" categories use a bundled resource, with a "_chinese" suffix when the loaded culture
 * code contains "zh". Other categories use a PNG file named by pack id under the UI textures path.
 * UserCategoryChanged then refills the shape grid from cached mesh ids, builds that cache from
 * local meshes when offline, or requests meshes online and shows a loading indicator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SmartLocalization;

public class ShapePanelManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awoken ShapePanelManager.
	/// </summary>
	public static ShapePanelManager Instance;

	public GameObject		shaperSection;
	public GameObject		toyDesignerSection;
	public GameObject		gearsSection;

	public UIPanel			colorsPanel;

	public GameObject		undoButton;
	public GameObject		finishButton;
	public GameObject		categoryButton;
	public GameObject		plusOne;
	public GameObject		categoryRootPanel;
	public GameObject		categoryButtonLoadingObject;
	
	public UITexture		editorCategoryButtonTexture;
	public UIGrid			categoryButtonGrid;
	public UIScrollView 	categoryScrollView;

	public GameObject 		newShapesBadge;

	public UIButtonSelectable editorButton;
	public UIButtonSelectable switchButton;
	public UIButtonSelectable drawButton;
	public UIButtonSelectable showMagnificationOnDrawButton;
	public UIButton			exploreShapesButton;

	public GameObject		headingDrawer;
	public GameObject		headingSwitch;
	public UILabel			headingEditor;

	public GameObject		panelDrawer;
	public GameObject		panelEditor;

	public GameObject[]		menuItems;

	public GameObject		cameraDrawerGrid;
	public GameObject		cameraEditorGrid;

	public GameObject		drawerGridDisableOverlay;
	public GameObject		editorGridDisableOverlay;

	public Transform		drawerBottomRight;

	public UITable			menuTable;
	public UIScrollView   	menuPanel;

	public GameObject		tableSection3D;
	public GameObject		shapeRotationPoint;
	public UIPopupListEx	popupListMeshTags;
	public UIToggle			advancedControlToggle;
	public GameObject		tableSectionMachine;
	public GameObject  		tableSectionBuildingMaterials;
	public GameObject		tableSectionShaperControls;

	/// <summary>
	/// Filled by CategoryButtonPressed, walked by CategoryImageReceived, and emptied by
	/// CloseCategoryPanel after it destroys each button's object.
	/// </summary>
	private List<CategoryButton> 	_categoryButtons = new List<CategoryButton>(); 

	public GameObject 	helpButton;
	public GameObject 	shapesLoadingIndicator;
	public GameObject	labelGoOnline;

	public GameObject[] shaperExclusiveButtons;

	void Awake()
	{
		Instance = this;

		// Shapes already present in the 3D grid mean nothing is loading, so the indicator is
		// hidden from the start.
		if(ReferenceManagerStart.Instance != null && ReferenceManagerStart.Instance.shape3DInShapePanelGrid.transform.childCount > 0)
		{
			shapesLoadingIndicator.SetActive(false);
		}

		DesignManager.Instance.LoadLocalBackgroundColorPalette();
	}

	void Start()
	{
		#pragma warning disable 618
		((UIEventListener.Get(drawButton.gameObject)).onClick) += OnDrawButtonClicked;
		#pragma warning restore 618

		// The magnify preference defaults to on (1) the first time it is read; the toggle mirrors
		// the stored value and OnMagnifyButtonClicked writes changes back.
		if(showMagnificationOnDrawButton != null)
		{
			if (!PlayerPrefs.HasKey("DrawShapeMagnify")) 
			{
				PlayerPrefs.SetInt("DrawShapeMagnify", 1);
			}
			
			showMagnificationOnDrawButton.ChangeSelection((PlayerPrefs.GetInt("DrawShapeMagnify")==1));

			#pragma warning disable 618
			((UIEventListener.Get(showMagnificationOnDrawButton.gameObject)).onClick) += OnMagnifyButtonClicked;
			#pragma warning restore 618
		}

		RefreshUserCategories();

		// The badge appears when any category still has new shapes; UserCategoryChanged hides it
		// once the last such entry is removed.
		if(UserSettings.Instance.newShapesInCategory.Count > 0)
		{
			newShapesBadge.SetActive(true);
		}
	}

	void OnDisable()
	{
		// If the "+1" animation is still running when the panel is disabled, the pending Invoke is
		// cancelled and the finish step runs now, so the button's scale and image are not left
		// mid-tween.
		if(plusOne.activeSelf)
		{
			CancelInvoke("CategoryButtonTweenFinished");
			CategoryButtonTweenFinished();
		}
	}

	public void RefreshUserCategories()
	{
		// Sets the category button thumbnail for the stored category. If the matching PNG is
		// missing, nothing changes here, and the loading object keeps whatever state it had.
		string currentCategory = UserSettings.Instance.currentCategory;

		//set category button image
		if(currentCategory == string.Empty)
		{
			// An empty current category falls back to the first internal pack's category for the
			// image only; the stored setting is not changed.
			currentCategory = ShapeExplorer.Instance.shaperInternalPackDatas[0].packCategory;
		}

		if(ShapeExplorer.Instance.IsInternalCategory(currentCategory) || currentCategory == "_offline")
		{
			// Example: culture "zh-CN" with category "_drawn" loads
			// "internal_shape_packs/_drawn_shaper_small_chinese".
			string chinese = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh") ? "_chinese" : string.Empty;
			editorCategoryButtonTexture.mainTexture = (Texture)Resources.Load("internal_shape_packs/" + currentCategory + "_shaper_small" + chinese) as Texture2D;
			categoryButtonLoadingObject.SetActive(false);
		}
		else{
			//get pack id for this category
			int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(currentCategory);
			// A missing pack id is only logged, and the path becomes "shape_pack_small_-1.png".
			if(packId == -1)
			{
				Debug.LogError("pack id not found and not internal pack - " + currentCategory);
			}
			//load locally
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(MakerAssets.PATH_UI_TEXTURES + "shape_pack_small_" + packId + ".png");
			if(fileInfo.Exists)
			{
				System.IO.Stream fileStream = fileInfo.OpenRead();
				byte[] dataFile = new byte[fileInfo.Length];
				// The buffer holds the whole file, and LoadImage resizes the 4x4 placeholder
				// texture to the decoded PNG.
				fileStream.Read(dataFile, 0, (int) fileInfo.Length);
				fileStream.Close();
			
				Texture2D tex = new Texture2D(4, 4);
				tex.LoadImage(dataFile);
				
				editorCategoryButtonTexture.mainTexture = (Texture)tex;
				categoryButtonLoadingObject.SetActive(false);
			}
		}
	}

	public void CategoryButtonPressed()
	{
		// Acts as a toggle: a second press closes the panel and destroys the buttons built by the
		// first press.
		if(categoryRootPanel.activeSelf)
		{
			CloseCategoryPanel();
		}
		else
		{
			categoryRootPanel.SetActive(true);
			
			//create the buttons
			foreach(string category in UserSettings.Instance.userCategories)
			{
				// One button per user category, created under the grid; the button matching the
				// current category starts selected.
				GameObject catButton = NGUITools.AddChild(categoryButtonGrid.gameObject, ReferenceManagerStart.Instance.categoryButtonPrefab, Vector3.zero);
				CategoryButton cb = catButton.GetComponent<CategoryButton>();
				cb.SetCategory(category);

				if(UserSettings.Instance.currentCategory == category)
				{
					cb.Select();
				}
				_categoryButtons.Add(cb);
			}
			
			// Layout is deferred to a coroutine because the new children need a frame before the
			// grid can measure them.
			StartCoroutine(RepositionCategoryGrid());
		}
	}

	private IEnumerator RepositionCategoryGrid()
	{
		//need to reposition 2x (yes, really!) to achieve correct bounds with scrollview
		yield return null;
		// The grid is repositioned one frame after creation and the scroll view reset one frame
		// later, so each step uses the bounds produced by the step before it.
		categoryButtonGrid.Reposition();
		yield return null;
		categoryScrollView.ResetPosition();
	}

	public void CloseCategoryPanel()
	{
		categoryRootPanel.SetActive(false);

		categoryScrollView.ResetPosition();
		
		foreach(CategoryButton cb in _categoryButtons)
		{
			// Destroying the buttons on close lets the next open rebuild them from the current
			// userCategories list without duplicates.
			Destroy(cb.gameObject);
		}
		
		_categoryButtons.Clear();
	}

	public void ShapeAddedToCategory()
	{
		if(UserSettings.Instance.currentCategory != "_drawn")
		{
			// Unless the current category is "_drawn", the button pulses between scale 1 and 1.1
			// and briefly shows the "_drawn" thumbnail; CategoryButtonTweenFinished puts back the
			// current category's image.
			iTween.ScaleTo(categoryButton, iTween.Hash( "scale", Vector3.one * 1.1f, "delay", 0.15f, "time", 1.0f, "easetype", "easeOutBack", "looptype", "pingPong"));

			string chinese = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh") ? "_chinese" : string.Empty;
			editorCategoryButtonTexture.mainTexture = (Texture)Resources.Load("internal_shape_packs/_drawn_shaper_small" + chinese) as Texture2D;
		}

		// Stopping any earlier tween lets repeated additions restart the "+1" from (111, -97). It
		// rises to local y -50 over 2 seconds, and cleanup runs 0.5 seconds after that.
		iTween.Stop(plusOne);
		plusOne.transform.localPosition = new Vector2(111, -97);
		plusOne.SetActive(true);

		iTween.MoveTo(plusOne, iTween.Hash("y", -50f, "islocal", true, "time", 2f, "easetype", "easeOutCubic"));
		Invoke("CategoryButtonTweenFinished", 2.5f);
	}

	public void CategoryButtonTweenFinished()
	{
		// Ends the ping-pong pulse and restores scale 1 before reloading the current category's
		// thumbnail.
		iTween.Stop(categoryButton);
		categoryButton.transform.localScale = Vector3.one;

		if(ShapeExplorer.Instance.IsInternalCategory(UserSettings.Instance.currentCategory) || UserSettings.Instance.currentCategory == "_offline")
		{
			// Unlike the other loaders, this one tolerates a null loaded culture.
			string chinese = LanguageManager.Instance.CurrentlyLoadedCulture != null && LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh") ? "_chinese" : string.Empty;
			editorCategoryButtonTexture.mainTexture = (Texture)Resources.Load("internal_shape_packs/" + UserSettings.Instance.currentCategory + "_shaper_small" + chinese) as Texture2D;
			categoryButtonLoadingObject.SetActive(false);
		}
		else
		{
			//get pack id for this category
			int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(UserSettings.Instance.currentCategory);
			if(packId == -1)
			{
				Debug.LogError("pack id not found and not internal pack");
			}
			
			//load locally
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(MakerAssets.PATH_UI_TEXTURES + "shape_pack_small_" + packId + ".png");
			if(fileInfo.Exists)
			{
				System.IO.Stream fileStream = fileInfo.OpenRead();
				byte[] dataFile = new byte[fileInfo.Length];
				fileStream.Read(dataFile, 0, (int) fileInfo.Length);
				fileStream.Close();
				
				Texture2D tex = new Texture2D(4, 4);
				tex.LoadImage(dataFile);
				
				editorCategoryButtonTexture.mainTexture = (Texture)tex;
				categoryButtonLoadingObject.SetActive(false);
			}
			else{
				// With no local PNG yet, the loading object stays visible until
				// CategoryImageReceived triggers a refresh.
				categoryButtonLoadingObject.SetActive(true);
			}
		}

		iTween.Stop(plusOne);
		plusOne.SetActive(false);
	}

	public void CategoryImageReceived(int packId)
	{
		// Called with a pack id whose image has arrived; it refreshes every open button for that
		// pack.
		foreach (CategoryButton cb in _categoryButtons) 
		{
			if(cb.packId == packId)
			{
				cb.SetImageFromDisk();
			}
		}

		// Example: pack id 42 matches the current category "_42", so the main button thumbnail is
		// reloaded as well.
		if(UserSettings.Instance.currentCategory == "_" + packId)
		{
			RefreshUserCategories();
		}
	}

	///<summary>Called after user picks a category, AND when signin occurs (since category DEFAULTS - except in drawn shapes pack use case)</summary>
	public void UserCategoryChanged(string newCategory, bool forceUpdate = false)
	{
		// Re-selecting the active category does nothing unless forceUpdate is set.
		if(!forceUpdate && UserSettings.Instance.currentCategory == newCategory)
		{
			return;
		}

		// Opening a category clears its new-shapes entry.
		if(UserSettings.Instance.newShapesInCategory.ContainsKey(newCategory))
		{
			UserSettings.Instance.newShapesInCategory.Remove(newCategory);

			if(UserSettings.Instance.newShapesInCategory.Count == 0)
			{
				newShapesBadge.SetActive(false);
			}
		}

		// Hidden up front; it is shown again only when the offline scan finds no meshes.
		labelGoOnline.SetActive(false);

		if(ShapeExplorer.Instance.IsInternalCategory(newCategory) || newCategory == "_offline")
		{
			string chinese = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Contains("zh") ? "_chinese" : string.Empty;
			editorCategoryButtonTexture.mainTexture = (Texture)Resources.Load("internal_shape_packs/" + newCategory + "_shaper_small" + chinese) as Texture2D;
			categoryButtonLoadingObject.SetActive(false);
		}
		else
		{
			//get pack id for this category
			int packId = ShapeExplorer.Instance.GetCardPackIdFromCategoryString(newCategory);
			if(packId == -1)
			{
				Debug.LogError("pack id not found and not internal pack");
			}

			//load locally
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(MakerAssets.PATH_UI_TEXTURES + "shape_pack_small_" + packId + ".png");
			if(fileInfo.Exists)
			{
				System.IO.Stream fileStream = fileInfo.OpenRead();
				byte[] dataFile = new byte[fileInfo.Length];
				fileStream.Read(dataFile, 0, (int) fileInfo.Length);
				fileStream.Close();
			
				Texture2D tex = new Texture2D(4, 4);
				tex.LoadImage(dataFile);
				
				editorCategoryButtonTexture.mainTexture = (Texture)tex;
				categoryButtonLoadingObject.SetActive(false);
			}
			else{
				categoryButtonLoadingObject.SetActive(true);
			}
		}
		
		// A cached mesh id list for the category lets the grid refill directly, using the current
		// design's type, or NoModule when there is no design.
		if(HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(newCategory))
		{
			UserSettings.Instance.currentCategory = newCategory;

			PopulateAssets.Instance.PopulateShapes(false, ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule);
		}
		else
		{
			UserSettings.Instance.currentCategory = newCategory;

			// Offline or in image-maker mode, the category list is built from local meshes tagged
			// with the category name.
			if(!SocialManager.Instance.m_bIsConnectedToInternet || SocialManager.Instance.isImageMaker)
			{
				//look for meshes locally and create local categories list
				List<string> shortcutMeshIds = new List<string>();

				foreach(KeyValuePair<string, DataModelMesh> mesh in MeshManager.Instance.Meshes)
				{
					var meshValue = mesh.Value;
					if(meshValue.ContainsTag(newCategory))
					{
						shortcutMeshIds.Add(meshValue.uniqueID);
					}
				}

				if(shortcutMeshIds.Count > 0)
				{
					if(HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(newCategory))
					{
						HandleSocialEvents.Instance.meshInCategoriesIds.Remove(newCategory);
					}

					// Caching the ids means the next switch to this category takes the cached
					// branch above instead of scanning again.
					HandleSocialEvents.Instance.meshInCategoriesIds.Add(newCategory, new List<string>(shortcutMeshIds));
					PopulateAssets.Instance.ClearShapes(false);
					PopulateAssets.Instance.PopulateShapes(false, ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule);
				}
				else
				{
					PopulateAssets.Instance.ClearShapes(false);

					if (shortcutMeshIds.Count == 0)
					{
						labelGoOnline.SetActive(true);
					}
				}
			}
			else
			{
				//request new shapes for this category
				SocialManager.Instance.GetMeshInfoForCategory(newCategory, false, HandleSocialEvents.Instance.gameObject);
				PopulateAssets.Instance.ClearShapes(false);
				shapesLoadingIndicator.SetActive(true);
			}
		}
	}

	public void OnEditorButtonClicked(GameObject go=null)
	{
		// While the shape editor is enabled, the editor button stays selected outside draw mode.
		// In draw mode, the press deselects it and opens the save dialog.
		if (ShapeEditor.IsShapeEditorEnabled)
		{
			if (!drawButton.isSelected)
			{
				editorButton.ChangeSelection(true);
				return;
			}
			else
			{
				editorButton.ChangeSelection(false);
				ShapeEditor.Instance.ShowSaveDialog();
				return;
			}
		}

		else if (editorButton.isSelected)
		{
			// Were we drawing?
			if (drawButton.isSelected)
			{
				drawButton.ChangeSelection(false);
				OnDrawButtonClicked(null);
			}
			else if (switchButton.isSelected)
			{
				switchButton.ChangeSelection(false);

				if(headingDrawer != null){
					headingDrawer.SetActive(true);
				}

				if(headingSwitch != null){
					headingSwitch.SetActive(false);
				}


				drawerGridDisableOverlay.SetActive(false);
			}

			RefreshEditorPanel();
		}
		
		// Outside Maker3D, the drawer panel and camera show only when neither draw nor editor is
		// selected; the editor panel and camera show otherwise.
		if(SocialManager.Instance.application != EnuApplication.Maker3D)
		{
			if(editorButton.isSelected)
			{
				ShapeEditor.Instance.editorAdditionalOptions.SetActive(true);
				ShapeEditor.Instance.advancedOptions.SetActive(true);

				ShapeEditor.Instance.buttonDrawNew.transform.parent.gameObject.SetActive(false);
				ShapeEditor.Instance.buttonAdvancedOptions.transform.parent.gameObject.SetActive(false);
			}
			
			panelDrawer.SetActive(!drawButton.isSelected && !editorButton.isSelected);
			panelEditor.SetActive(drawButton.isSelected || editorButton.isSelected);
			
			cameraDrawerGrid.SetActive(!drawButton.isSelected && !editorButton.isSelected);
			cameraEditorGrid.SetActive(drawButton.isSelected || editorButton.isSelected);
		}
	}

	public void OnDrawButtonClicked(GameObject go=null)
	{
		// The draw button's current selection is taken as the requested mode.
		// OnEditorButtonClicked deselects it and then calls this method to leave draw mode.
		SocialManager.Instance.LogAnalyticsEvent("Editor", "pressed draw button", string.Empty);

		// In help mode, the press plays the Draw movie and undoes the selection instead of
		// switching mode.
		if (HelpManager.Instance.helping)
		{
			HelpManager.Instance.PlayMovie("Draw");
			drawButton.ChangeSelection(false);
			return;
		}
		else if(HelpManager.Instance.currentMoviePanel.activeSelf)
		{
			HelpManager.Instance.CloseMoviePanel();
		}

		
		if (TutorialManager.Instance)
		{
			// A locked tutorial returns before drawShape is synced, so the button state and editor
			// mode can differ until the next press.
			if (TutorialManager.Instance.IsDrawPanelLocked())
			{
				return;
			}

			if (TutorialManager.Instance.awaitingDrawPress)
			{
				TutorialManager.Instance.ProgressTutorial(0);
			}
		}
		
		ShapeEditor.Instance.drawShape = drawButton.isSelected;

		//do not always show curvature options when switching between modes
		if(ShapeEditor.Instance.curveOptions)
		{
			ShapeEditor.Instance.curveOptions.SetActive(!ShapeEditor.Instance.drawShape);
		}
		
		bool draw = drawButton.isSelected;
		panelEditor.SetActive(draw);

		if(ShapeManager.Instance.scrollViewShapes3DPanel)
		{
			ShapeManager.Instance.scrollViewShapes3DPanel.SetActive(!draw);
		}

		foreach (GameObject g in menuItems)
		{
			g.SetActive(!draw);
		}
		
		// A table that is inactive in the hierarchy is flagged to reposition when it next updates,
		// instead of being laid out now.
		if(menuTable.gameObject.activeInHierarchy)
		{
			menuTable.Reposition();
		}
		else
		{
			menuTable.repositionNow = true;
		}

		// Entering draw mode deselects shapes, clears the shape id, starts a new shape, hides the
		// palette row and shields the tab buttons. Leaving it pulls the menu scroll view back
		// within bounds.
		if(draw)
		{
			ShapeManager.Instance.DeselectAllShapes();
			ShapeEditor.Instance.ClearShapeId();
			ShapeEditor.Instance.CreateOrEditShape(true);
			ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(false);
			DesignManager.Instance.ToggleShieldOnTabButtons(true);
		}
		else
		{
			menuPanel.RestrictWithinBounds(false);
		}

		ShapeManager.Instance.SetBirdsEyeView();

		// Undo and redo colors are refreshed after every mode change.
		ShapeEditor.Instance.undoButton.UpdateColor(false, true);
		ShapeEditor.Instance.redoButton.UpdateColor(false, true);
	}

	void OnMagnifyButtonClicked(GameObject go=null)
	{
		PlayerPrefs.SetInt("DrawShapeMagnify", showMagnificationOnDrawButton.isSelected ? 1 : 0);
	}
	
	// Refresh the editor panel when we change from drawer to editor mode
	void RefreshEditorPanel()
	{
		if (headingEditor != null)
		{
			headingEditor.text = "SHAPES - Draw a shape, then tap option on the right";
		}
		// The id is cleared before CreateOrEditShape so the editor starts a new shape rather than
		// reopening the last one.
		ShapeEditor.Instance.ClearShapeId();
		ShapeEditor.Instance.CreateOrEditShape(true);
	}

	public void OnMeshTagSelected()
	{
		PopulateAssets.Instance.SetTagForGridShapes(true);
	}

	public void OnAdvancedOptionsChanged()
	{
		// The mode is re-evaluated first, then the dimensions button is enabled only while the
		// advanced toggle is on.
		ShapeManager.Instance.EvaluateMode();
		ReferenceManagerStart.Instance.dimensionsButton.enabled = advancedControlToggle.value;
	}

	public void OnButtonTapWhenDisabled()
	{
		ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenAdvancedFirst"));
	}

	public void EnableDisableShaperExclusiveButtons(bool enable)
	{
		// Shows or hides every object in shaperExclusiveButtons together.
		foreach (GameObject go in shaperExclusiveButtons)
		{
			go.SetActive(enable);
		}
	}
}
