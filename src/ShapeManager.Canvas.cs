using Maker3DDataModel.Actions;
using Maker3DDataModel.Blueprint;
using Common.Persistence.Models;
using Common.Persistence.Models.Input;
using static BooleanRT;
using Common.Persistence;
using System;
using System.Collections.Generic;
using System.Collections;



using UnityEngine.SceneManagement;
using SocialPlatforms;
using UnityEngine;


using CatText = Maker3DDataModel.Blueprint.TextType;
using Maker3D.Catalogue.Manager;
using Common.Persistence.Models.Configs;

using Maker3DBytes = Common.Persistence.Models.Maker3DBytes;
using static PricingPlanManager;
using Maker3D.Catalogue.ScriptableObjects;
using Maker3D.Catalogue;
using Maker3D.Catalogue.API;
using SmartLocalization;

public partial class ShapeManager : MonoBehaviour
{
	public bool RequestContentIfRequired(GameObject caller)
	{
		// Offline and not in image maker mode: the user is told about missing meshes, and the list
		// is cleared so the return below is false and no request is sent.
		if (!SocialManager.IsConnectedToInternet && !SocialManager.Instance.isImageMaker)
		{
			int errorCounter = 0;

			if (missingMeshes.Count > 0)
				++errorCounter;
			
			// errorCounter only counts missing meshes here, so it is at most 1 and the single
			// error message is the one shown.
			if (errorCounter > 0)
			{
				if (errorCounter > 1)
				{
					if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
						var languageManager = LanguageManager.Instance;
						PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle68"),
							   													   languageManager.GetTextValue("PopupContent53"),
                                                                                   languageManager.GetTextValue("ButtonOk"));
					}
					else
					{
						PopupManager.Instance.ShowInfoPopup("Load Design Error", "Unfortunately some assets are missing and cannot be obtained from the server without network connection.", "OK");
					}
				}
				else
				{
					if (SocialManager.Instance.application == EnuApplication.Maker3D)
					{
						var languageManager = LanguageManager.Instance;
						PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle42"),
															missingMeshes.Count > 0
																? languageManager.GetTextValue("PopupContent54")
																: languageManager.GetTextValue("PopupContent56"),
																languageManager.GetTextValue("ButtonOk"));
					}
					else
					{
						PopupManager.Instance.ShowInfoPopup("Getting Data Error", "Unfortunately some " + (missingMeshes.Count > 0 ? "shapes" : "videos") + " are missing and cannot be obtained from the server without network connection.", "OK");
					}
				}   
			}
			
			missingMeshes.Clear();
		}

		if(SocialManager.Instance.isImageMaker && !SocialManager.IsConnectedToInternet)
		{
			Debug.Log("Requesting meshes when not connected to the internet! Should check to see if the file exported, or if this killed the export, or what");
		}
		
		// Returns true only when a request was sent. The caller then waits for OnMeshesReceived.
		if (missingMeshes.Count == 0)
			return false;

		if (missingMeshes.Count > 0)
		{
			string missingMeshesToRequest = string.Join(",", missingMeshes.ToArray());
			SocialManager.Instance.GetMissingMeshes(false, editCanvasSaveInfo.globalUID, missingMeshesToRequest, caller, true);
			
			bIsWaitingForMissingMeshes = true;
		}

		
		return true;
	}


	public bool OnMeshesReceived(string sDesignID)
	{
		// Only a reply for the design being edited ends the wait. Replies for other designs, or
		// replies that arrive when nothing is waiting, return false.
		if (bIsWaitingForMissingMeshes)
		{
			if (editCanvasSaveInfo != null && editCanvasSaveInfo.globalUID == sDesignID)
			{
				bIsWaitingForMissingMeshes = false;
				missingMeshes.Clear();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The design open in the editor, or null once ClearCanvas has run.
	/// </summary>
	public DesignInfo GetDesign()
	{
		return editCanvasSaveInfo;
	}

	/// <summary>
	/// Makes a design the one being edited: a new one of designType when design is null, a copy
	/// with the original as parent when createCopy is set (customising), otherwise the design
	/// itself. Meshes its shapes use that are not on this device are requested first; the method
	/// then returns false and the reply finishes the load through FinishLoadingDesign. Otherwise the
	/// canvas is filled now and it returns true, or, with callerFinishesLoading, the caller is sent
	/// FinishLoadingDesign to fill it itself (blocker designs send that from World.LoadData).
	/// </summary>
	public bool LoadDesign(DesignInfo design, GameObject caller, GameObject parentObject, EnuDesignType designType, bool createCopy, bool callerFinishesLoading = false)
	{
		// A design set earlier without the editor (the hero made at login) stops autosaving here.
		if (IsInvoking("AutoSaveDesign"))
		{
			CancelInvoke("AutoSaveDesign");
		}
		undoStates.Clear();
		redoStates.Clear();

		isLoading = design != null;

		if (design == null)
		{
			design = new DesignInfo();
			design.globalUID = SocialManager.Instance.GenerateGUID();
			design.designType = designType;
			design.authorID = SocialManager.Instance.m_nUserID;
			design.authorName = SocialManager.Instance.m_sUsername;
			design.creationDate = DateTime.Now;
			design.modificationDate = design.creationDate;
			design.neverSaved = true;
			if (designType == EnuDesignType.Hero)
			{
				design.heroData = new DataModel.DataModelHero();
			}
		}
		else if (createCopy)
		{
			// The copy gets its own shapes, so editing it leaves the original design untouched.
			DesignInfo copy = new DesignInfo();
			copy.globalUID = SocialManager.Instance.GenerateGUID();
			copy.parentUID = design.globalUID;
			copy.parentTitle = design.title;
			copy.parentAuthorID = design.authorID;
			copy.parentAuthorName = design.authorName;
			copy.designType = design.designType;
			copy.title = design.title;
			copy.description = design.description;
			copy.authorID = SocialManager.Instance.m_nUserID;
			copy.authorName = SocialManager.Instance.m_sUsername;
			copy.creationDate = DateTime.Now;
			copy.modificationDate = copy.creationDate;
			copy.neverSaved = true;
			copy.otherData = design.otherData;
			copy.doodleData = design.doodleData;
			copy.characterBoneData = design.characterBoneData;
			copy.heroData = design.heroData;
			copy.bgColor = design.bgColor;
			copy.cameraPosition = design.cameraPosition;
			copy.cameraRotation = design.cameraRotation;
			copy.cameraFOV = design.cameraFOV;
			foreach (DataModelShape shape in design.shapeList)
			{
				DataModelShape shapeCopy = new DataModelShape();
				shapeCopy.DoDeserialize(shape.DoSerialize());
				copy.shapeList.Add(shapeCopy);
			}
			design = copy;
		}

		editCanvasSaveInfo = design;
		dataShapes = new List<DataModelShape>(design.shapeList);
		lastChangeSaveTime = design.lastChange;
		needsASnapshot = false;
		viewRotatedSinceSave = false;

		if (!SocialManager.Instance.isImageMaker)
		{
			// The hero is not a design to resume.
			if (design.designType != EnuDesignType.Hero)
			{
				lastEditedDesignId = design.globalUID;
			}

			// A design keeps the view it was saved with; one without a saved view starts from the
			// module's normal view.
			if (parentObject == null)
			{
				if (isLoading && design.cameraPosition != DesignInfo.defaultCameraPosition)
				{
					Camera editorCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
					editorCamera.transform.localPosition = design.cameraPosition;
					editorCamera.transform.localEulerAngles = design.cameraRotation;
					editorCamera.fieldOfView = design.cameraFOV;
					editorCamera.GetComponent<CameraOrbit>().UpdateInternalValues();
				}
				else
				{
					ZoomCanvasToNormal();
				}
			}
		}

		if (SocialManager.Instance.application == EnuApplication.Pictodeck)
		{
			wheelsColorPicker.SetCurrentDesign(design);
			trucksColorPicker.SetCurrentDesign(design);
		}

		if (design.designType == EnuDesignType.Voxel)
		{
			// Loading the blocks reports a data change; the loaded design is not an edit.
			long lastChange = design.lastChange;
			Singleton<World>.Instance.LoadData(design.otherData);
			design.lastChange = lastChange;
		}
		else if (design.designType == EnuDesignType.Doodler && isLoading)
		{
			// A saved doodle brings its model, so FillCanvas adds no default one.
			Singleton<DoodlerIO>.Instance.painter.LoadDoodle(design.doodleData);
		}
		else if (design.designType == EnuDesignType.Hero && HeroEditor.Instance.editorHero == null)
		{
			// The hero is made once: from its saved parts, or with the default look when new.
			if (isLoading && design.heroData != null)
			{
				HeroEditor.Instance.LoadHeroFromData(design.heroData);
			}
			else
			{
				HeroEditor.Instance.CreateEditorHero(false);
			}
		}

		// Gear meshes are generated, every other shape needs its mesh data on this device.
		missingMeshes.Clear();
		foreach (DataModelShape dataShape in dataShapes)
		{
			string meshUID = dataShape.modelBase.meshUID;
			DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUID);
			bool hasMeshData = mesh != null && (mesh.meshType == DataModel.MeshType.Gear || mesh.isBaseDataLoaded || mesh.GetBaseData());
			if (!hasMeshData && !missingMeshes.Contains(meshUID))
			{
				missingMeshes.Add(meshUID);
			}
		}

		if (RequestContentIfRequired(caller))
		{
			return false;
		}

		if (!callerFinishesLoading)
		{
			StartFillCanvas(parentObject);
		}
		else if (design.designType != EnuDesignType.Voxel)
		{
			caller.SendMessage("FinishLoadingDesign");
		}

		return true;
	}

	public void StartFillCanvas(GameObject parentObject = null)
	{
		StartCoroutine(FillCanvas(parentObject));
	}
	public IEnumerator FillCanvas(GameObject parentObject = null)
	{
		// lastChange is saved here and restored at the end, so the shape adds done while loading
		// do not count as a user change.
		long lastChangeTime = editCanvasSaveInfo.lastChange;
        currentShapeAction = ShapeActionType.Loading;

		// In this product mode only the first shape whose mesh has not been generated yet is
		// added, reset to the origin at scale 20 with no rotation. The rest wait for later passes,
		// which skip meshes already listed in meshesGenerated.
		if (SocialManager.Instance.isImageMaker && SocialManager.Instance.productCreatorType == EnuProductType.BabylonMeshFromDesign)
        {
			foreach (DataModelShape dataShape in dataShapes)
            {
				if (ProductCreator.Instance.meshesGenerated.Contains(dataShape.modelBase.meshUID))
					continue;

				dataShape.modelBase.keyframes[0].positionX = 0;
				dataShape.modelBase.keyframes[0].positionY = 0;
				dataShape.modelBase.keyframes[0].positionZ = 0;
				dataShape.modelBase.keyframes[0].scaleX = 20;
				dataShape.modelBase.keyframes[0].scaleY = 20;
				dataShape.modelBase.keyframes[0].scaleZ = 20;
				dataShape.modelBase.keyframes[0].rotation = 0;
				dataShape.modelBase.keyframes[0].snapRotationX = 0;
				dataShape.modelBase.keyframes[0].snapRotationY = 0;
				dataShape.modelBase.keyframes[0].snapRotationZ = 0;

				AddShape(dataShape, parentObject, true);
				ProductCreator.Instance.meshesGenerated.Add(dataShape.modelBase.meshUID);
				break;
			}
		}
		else
        {
			foreach (DataModelShape dataShape in dataShapes)
			{
				AddShape(dataShape, parentObject, true);
			}
		}


		// The shapes syncronisation
		if (editCanvasSaveInfo.designType == EnuDesignType.Gears)
		{
            // Wait one frame so that the added shapes have started
            yield return null;

			// Runs a frame after the shapes are added, once their components have started, so the
			// gear pin and power state are computed on initialised shapes.
			foreach (GameObject shape in shapes)
			{
				ViewShape viewShape = shape.GetComponent<ViewShape>();
				if (viewShape != null)
					viewShape.UpdatePinSubtractorZScale();
			}
			GearsManager.Instance.SetJoinedShapes();
			GearsManager.Instance.UpdatePowerFlow(true, false);
		}

		// Generate new ids in case there was something wrong in the design, this will help to ensure that all ids are unique
		//.. first find the largest shape id
        DataModelShape.lastShapeID = 0;
		foreach (DataModelShape dataShape in dataShapes)
			DataModelShape.lastShapeID = (dataShape.modelBase.shapeID > DataModelShape.lastShapeID) ? dataShape.modelBase.shapeID : DataModelShape.lastShapeID;

		int startShapeID = DataModelShape.lastShapeID;

		// When an initial gear was added, the start is raised by one, so after the subtraction
		// below the first loaded shape gets id 0 instead of 1. The flag is reset so only one load
		// is affected.
		if (GearsManager.Instance.addedInitialGear)
		{
			startShapeID++;
			GearsManager.Instance.addedInitialGear = false;
		}

		// Renumber every shape to lastShapeID+1, +2, ... so the new ids can never collide with any
		// old id still waiting to be replaced. Parent references are rewritten before the shape's
		// own id changes, since the match uses the old id.
		foreach (DataModelShape dataShape in dataShapes)
		{
			DataModelShape.lastShapeID++;

			//.. change the parent id's first
			foreach (DataModelShape dataShapeToChange in dataShapes)
			{
				// A shape id of -1 is skipped so shapes with no parent (parentShapeID -1) are not
				// attached to it.
				if (dataShape.modelBase.shapeID != -1 && dataShapeToChange.modelBase.parentShapeID == dataShape.modelBase.shapeID)
					dataShapeToChange.modelBase.parentShapeID = DataModelShape.lastShapeID;
			}

			dataShape.modelBase.shapeID = DataModelShape.lastShapeID;
		}
		
		foreach (DataModelShape dataShape in dataShapes)
		{
			//.. in case the user has turned off edit mode, this number hasn't been reset, so subract the start id
			//.. otherwise animation ids will be wrong
			dataShape.modelBase.shapeID = dataShape.modelBase.shapeID - startShapeID;

			//.. fix any references that may have been missed earlier in case they are wrong
			dataShape.modelBase.parentShapeID = dataShape.modelBase.parentShapeID == -1 ? -1 : dataShape.modelBase.parentShapeID - startShapeID;
			// A parent id that matches no loaded shape is dropped to -1, so a dangling reference
			// cannot survive the renumbering.
			if (dataShape.modelBase.parentShapeID != -1)
			{
				bool isParentFound = false;
				foreach (DataModelShape shapeParentCheck in dataShapes)
				{
					if (shapeParentCheck.modelBase.shapeID == dataShape.modelBase.parentShapeID)
					{
						isParentFound = true;
						break;
					}
				}
            
				if (!isParentFound)
					dataShape.modelBase.parentShapeID = -1;
			}
		}

		// Keeps lastShapeID consistent with the shifted ids, so the next new shape gets the id
		// after the highest one.
		DataModelShape.lastShapeID -= startShapeID;


		if (!SocialManager.Instance.isImageMaker)
		{
			// There is no parentObject delegate , so we are not in in-game design
			if (parentObject == null)
			{
				PopulateAssets.Instance.UpdateGridShapes(editCanvasSaveInfo.designType);

				// we also re-enable the shape buttons here in case user just closed AR view and then re-opened another design, getting the buttons to reappear
				if (ShapePanelManager.Instance)
					ShapePanelManager.Instance.EnableDisableShaperExclusiveButtons(editCanvasSaveInfo.designType == EnuDesignType.Shaper);
				
				// Autosave starts 15 seconds after load and repeats every 30 seconds. ClearCanvas
				// cancels it.
				InvokeRepeating("AutoSaveDesign",15f,30f);

				// There are no shapes for the user so we should add a default shape
				if ((SocialManager.Instance.application == EnuApplication.Pictodeck ||
					SocialManager.Instance.application == EnuApplication.Maker3D) &&
					dataShapes.Count == 0 &&
					( editCanvasSaveInfo.designType == EnuDesignType.Shaper || editCanvasSaveInfo.designType == EnuDesignType.None ) )
				{
					if (ReferenceManagerEditor.Instance.doodlerPainter)
					{
						ReferenceManagerEditor.Instance.doodlerPainter.ClearModel();
						ReferenceManagerEditor.Instance.doodlerPainter.ClearCurves();
					}

					if (SocialManager.Instance.application == EnuApplication.Pictodeck)
					{
						DataModelMesh mesh = MeshManager.Instance.GetDefaultMeshDataByName("Rectangle");
						GameObject shape = AddShape(string.Empty, mesh.uniqueID, Vector3.zero);
						shape.GetComponent<ViewShape>().Scale(Vector3.zero, new Vector2(8.382f, 4.572f));
						selectedShapes.Add(shape);
					}

					CalculateBounds();
					EventDelegatemanager.ShapeSelectAndDeselect();
				}
				else if (editCanvasSaveInfo.designType == EnuDesignType.Doodler && !isLoading)
				{
					// If the design does not have any data in the model do not enable
					if (Singleton<DoodlerIO>.Instance.painter.gameObject.GetChildByName("MainObject").transform.childCount == 0)
					{
						shapes.Clear();				// clear main library reference just in case
						if (!Singleton<DoodlerIO>.Instance.doodlerTutorialActive)
						{
							Singleton<DoodlerIO>.Instance.painter.GetComponent<PaintCurveMeshComponent>().LoadModel("plaque_icon"); // Load a Simple Drop of Paint
						}
					}

					Singleton<DoodlerIO>.Instance.enabled = true;
				}
			}
			undoButton.isEnabled = false;
		}

		// Undo history is cleared after loading, so the shapes added while loading cannot be
		// undone one by one.
		undoStates.Clear();
		editCanvasSaveInfo.lastChange = lastChangeTime;

		// Waits frame by frame until no shape has evaluationPending, so the loading indicator is
		// hidden only after every shape has been evaluated.
		if (ActionComplete())
		{
			bool processing = true;
			while (processing)
			{
				processing = false;
				foreach (GameObject shape in Instance.shapes)
				{
					ViewShape viewShape = shape.GetComponent<ViewShape>();
					if (viewShape.evaluationPending)
					{
						processing = true;
						break;
					}
				}

				if (processing)
					yield return null;
			}
		}
		
		if (!SocialManager.Instance.isImageMaker && DesignManager.Instance != null)
			DesignManager.Instance.HideLoadingIndicator();
    }

	// LeaveEditor's choice of next screen, kept for the LeaveEditor call that follows the save.
	private bool leaveEditorFromNotification;

	/// <summary>
	/// Writes the canvas into the design: the shapes' data models in layer order, a doodle's curves
	/// and model, and the editor camera. Blocker designs keep their blocks in otherData, which
	/// ModifyTerrain updates on every change.
	/// </summary>
	public void PrepareCanvasToSave()
	{
		DesignInfo design = editCanvasSaveInfo;
		if (design == null)
		{
			return;
		}

		// Undo can swap a shape's data model for a new object, so the list is rebuilt from the
		// shapes on the canvas rather than from dataShapes.
		design.shapeList.Clear();
		foreach (GameObject shape in shapes)
		{
			design.shapeList.Add(shape.GetComponent<ViewShape>().dataModelShape);
		}
		dataShapes = new List<DataModelShape>(design.shapeList);
		if (design.designType == EnuDesignType.Doodler)
		{
			design.doodleData = Singleton<DoodlerIO>.Instance.painter.ToDataModel();
		}

		Camera editorCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
		design.cameraPosition = editorCamera.transform.localPosition;
		design.cameraRotation = editorCamera.transform.localEulerAngles;
		design.cameraFOV = editorCamera.fieldOfView;
		design.isDataLoaded = true;
	}

	/// <summary>
	/// Saves the design through HandleSocialEvents.SaveChanges (locally, then to the server when
	/// online). A snapshot is taken first when asked to, or when the design changed, the view turned
	/// or it has no thumbnail yet; autosaves skip it and leave needsASnapshot set instead. With
	/// bSnapshotOnly only the screenshot is taken, into GetSnapShot.snapShotTexture. With
	/// bLeaveEditor the editor is left once the save is done.
	/// </summary>
	public IEnumerator GetSnapshotAndSave(bool bIsAutoSave, bool bLeaveEditor, bool bForceSnapshot, bool bSnapshotOnly)
	{
		DesignInfo design = editCanvasSaveInfo;
		if (design == null)
		{
			yield break;
		}

		bool changed = design.lastChange != lastChangeSaveTime;
		bool takeSnapshot = bForceSnapshot || (!bIsAutoSave && (changed || needsASnapshot || viewRotatedSinceSave || design.snapshotThumbnail == null));

		if (takeSnapshot)
		{
			// The handles are kept out of the picture and put back afterwards.
			HideManipulationControls();
			yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshot(false));
			if (selectedShapes.Count > 0)
			{
				CalculateBounds();
			}

			if (!bSnapshotOnly)
			{
				design.DestroyTextures();
				design.snapshotTexture = GetSnapShot.Instance.snapShotTexture;
				design.CreateThumbnailSnapshot(design.designType == EnuDesignType.Hero);
				needsASnapshot = false;
				viewRotatedSinceSave = false;
			}
		}
		else if (bIsAutoSave && changed)
		{
			needsASnapshot = true;
		}

		if (bSnapshotOnly)
		{
			yield break;
		}

		if (changed)
		{
			design.modificationDate = DateTime.Now;
		}
		lastChangeSaveTime = design.lastChange;

		HandleSocialEvents.Instance.SaveChanges(design, bIsAutoSave, currentTime);

		if (bLeaveEditor)
		{
			DesignManager.Instance.LeaveEditor(leaveEditorFromNotification);
		}
	}

	/// <summary>
	/// Save on leaving the editor: LeaveEditor returns after calling this and is called again
	/// once the save is done, which then finds nothing left to save.
	/// </summary>
	public void SaveCanvas(bool leaveEditorAfterSave, bool fromNotification)
	{
		leaveEditorFromNotification = fromNotification;
		PrepareCanvasToSave();
		StartCoroutine(GetSnapshotAndSave(false, leaveEditorAfterSave, false, false));
	}

	/// <summary>
	/// Runs every 30 s while a design is open (FillCanvas starts it, ClearCanvas stops it). Only an
	/// owned, non-empty design with changes since the last save is saved, and never in the middle
	/// of a drag or while the shape editor is open.
	/// </summary>
	void AutoSaveDesign()
	{
		if (editCanvasSaveInfo == null || !isEditorEnabled || SocialManager.Instance.isImageMaker || !DesignManager.Instance.ownerOfCurrentDesign)
		{
			return;
		}
		if (currentShapeAction != ShapeActionType.None || ShapeEditor.IsShapeEditorEnabled)
		{
			return;
		}
		if (editCanvasSaveInfo.lastChange == lastChangeSaveTime || DesignManager.Instance.DesignIsEmpty(editCanvasSaveInfo))
		{
			return;
		}

		PrepareCanvasToSave();
		StartCoroutine(GetSnapshotAndSave(true, false, false, false));
	}

	
	/// <summary>
	/// Tears down the current design: timers, panels, shapes, undo and redo, the layer list and
	/// selection. Afterwards editCanvasSaveInfo is null, so anything that reads it must wait for
	/// the next load.
	/// </summary>
	public void ClearCanvas(bool removeRedundantAssetsData)
	{

		// stop any autosaving timing if we are moving away with the design
		if (IsInvoking("AutoSaveDesign"))
		{
			CancelInvoke("AutoSaveDesign");
		}


		if (!SocialManager.Instance.isImageMaker)
		{
            if (scrollViewModelsPanel && scrollViewModelsPanel.activeSelf)
                scrollViewModelsPanel.SetActive(false);

            if (scrollViewShapes3DPanel && scrollViewShapes3DPanel.activeSelf)
                scrollViewShapes3DPanel.SetActive(false);

			if (TextPanelState.Instance != null)
				TextPanelState.Instance.OnLayerSelect(null, false);
		}
		
		if (SocialManager.Instance.application == EnuApplication.Maker3D &&
			ReferenceManagerEditor.Instance.doodlerObject &&
			ReferenceManagerEditor.Instance.doodlerObject.activeSelf)
		{
			Singleton<DoodlerIO>.Instance.painter.ClearModel();
			Singleton<DoodlerIO>.Instance.painter.ClearCurves();
		}
		
		
		// Bend mode is toggled off before the shapes are destroyed.
		if (_bendCenter != null)
			ToggleBendMode();
		
		
		// Gear bookkeeping is updated for each shape before it is destroyed. GetDesign is called
		// inside the loop, so it must still be valid here.
		foreach (var shape in shapes)
		{
			if (GetDesign().designType == EnuDesignType.Gears)
				GearsManager.Instance.ShapeDeleted(shape.GetComponent<ViewShape>());

			UnityEngine.GameObject.Destroy(shape);
		}
		
        if(SocialManager.Instance.application == EnuApplication.Maker3D 
			&& editCanvasSaveInfo != null && editCanvasSaveInfo.designType == EnuDesignType.Voxel
			&& Singleton<World>.Instance != null)
        {
            Singleton<World>.Instance.ClearAllData();
        }

		undoStates.Clear();
		redoStates.Clear();

		shapes.Clear();
		// A new list is assigned instead of clearing the old one, so any list handed out earlier
		// keeps its contents.
		dataShapes = new List<DataModelShape>();
		selectedShapes.Clear();
		

		unselectedObjectsMoving.Clear();
		if (!SocialManager.Instance.isImageMaker && SocialManager.Instance.application != EnuApplication.Maker3D)
		{
			undoButton.isEnabled = false;
			redoButton.isEnabled = false;
			
			if (layersButtonList.Count > 0)
				foreach (LayerButton lb in layersButtonList)
					lb.DeleteMe();
			layersButtonList.Clear();

			
			layersGrid.GetComponent<UIGrid>().Reposition();
			layersDraggablePanel.resetPositionNow = true;

			if (labelLayerCount != null)
			{
				labelLayerCount.text = "0";
				labelLayerCount.enabled = false;
			}
		}

		currentLayer = null;

		editCanvasSaveInfo = null;
		needsASnapshot = false;

		viewRotatedSinceSave = false;

		// we don't want to preload a picker if the design doesn't have any material
		if (SocialManager.Instance.application == EnuApplication.Pictodeck)
		{
			wheelsColorPicker.SetCurrentDesign(null);
			trucksColorPicker.SetCurrentDesign(null);
		}
		
		
		CalculateBounds();

		// only clear mesh data if this is low memory device, otherwise we cache it for quicker loading next design
		if (removeRedundantAssetsData && PerfManager.Instance.IsLowMemoryDevice())
		{
			MeshManager.Instance.ClearMeshData();

		}

		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Returns null in Maker3D or when there is no layers grid. Callers must handle a missing
	/// button. The button is named after the shape's local z.
	/// </summary>
	public LayerButton AddLayerButton(GameObject g, bool isGroup, List<GameObject> shapeList)
	{
		if ( SocialManager.Instance.application == EnuApplication.Maker3D )
		{
			return null;
		}

		if (!layersGrid)
			return null;

		GameObject button = Instantiate(layersButton2);
		button.transform.parent = layersGrid.transform;
		button.transform.localScale = Vector3.one;
		button.transform.localPosition = Vector3.zero;

		float tempZ = g.transform.localPosition.z;

		button.name = tempZ.ToString();

		LayerButton layer = button.GetComponent<LayerButton>();
		if (isGroup)
		{
			DataModelShape[] childrenShapes = new DataModelShape[shapeList.Count];
			for (int i = 0; i < shapeList.Count; ++i)
			{
				childrenShapes[i] = shapeList[i].GetComponent<ViewShape>().dataModelShape;
			}
			layer.SetGroupInfo(childrenShapes);
		}
		else
		{
			layer.SetMeshInfo(g.GetComponent<ViewShape>().GetMeshInfo());
		}
		layer.shape = g;

		layersButtonList.Add(layer);

		if (labelLayerCount != null)
		{
			labelLayerCount.text = layersButtonList.Count.ToString();
			labelLayerCount.enabled = (layersButtonList.Count > 0);
		}
		
		layersGrid.GetComponent<UIGrid>().repositionNow = true;

		return layer;
	}

	public void RemoveLayerButton(ViewShape shape)
	{
		if (shape.layerButton != null)
		{
			layersButtonList.Remove(shape.layerButton);
			shape.layerButton.DeleteMe();
			shape.layerButton = null;

			if (labelLayerCount != null)
			{
				labelLayerCount.text = layersButtonList.Count.ToString();
				labelLayerCount.enabled = layersButtonList.Count > 0;
			}
			
			layersGrid.GetComponent<UIGrid>().repositionNow = true;
		}
	}

	public void DuplicateLayers()
	{
		// Is the shape editor active??
		if (ShapeEditor.IsShapeEditorEnabled)
		{
			// Show the save dialog in shape editor
			ShapeEditor.Instance.ShowSaveDialog();

			return;
		}

		if (selectedShapes.Count == 0)
			return;
		
		List<GameObject> shapesCreated = new List<GameObject>();
		
		foreach (GameObject baseShape in selectedShapes)
		{
			ViewShape baseShapeView = baseShape.GetComponent<ViewShape>();
			// The copy is made by a serialize and deserialize round trip, so later changes to the
			// copy leave the original's model alone.
			byte[] serialized = baseShapeView.dataModelShape.DoSerialize();
			DataModelShape shapeData = new DataModelShape();
			shapeData.DoDeserialize(serialized);

			// NOTE: we need to treat text meshes as a special case since for text meshes we want to make a copy so that the user can move it independently
			//..
			if (shapeData.modelBase.isText)
			{
				// A text shape gets its own cloned mesh under a new GUID, so editing the copy's
				// text does not change the original.
				DataModelMesh textMeshData = MeshManager.Instance.GetMeshData(shapeData.modelBase.meshUID);
				DataModelMesh newTextMeshData = textMeshData.Clone();
				newTextMeshData.uniqueID = SocialManager.Instance.GenerateGUID();
				
				shapeData.modelBase.meshUID = newTextMeshData.uniqueID;
				
				MeshManager.Instance.AddMeshData(newTextMeshData);
			}
            else
            {
				// when shape is duplicated, strip off any power, otherwise if you had a battery attached for instance then both shapes
				// would try to maintain power
                if (shapeData.modelBase.hasPower || shapeData.modelBase.isJoined)
				{
                    shapeData.modelBase.hasPower = false;
					shapeData.modelBase.isJoined = false;
				}
			}
			
			
			GameObject newMesh = AddShape(shapeData, null, true, false, true);
			shapesCreated.Add(newMesh);

			ViewShape newShapeView = newMesh.GetComponent<ViewShape>();
			
			// The copy gets the next free id, so it never shares an id with its source.
			DataModelShape.lastShapeID++;
			newShapeView.dataModelShape.modelBase.shapeID = DataModelShape.lastShapeID; //Set Difference
			
			if (SocialManager.Instance.application == EnuApplication.Maker3D)
			{
				newMesh.GetComponent<ViewShape>().Move( new Vector3(5f, 0, 0), currentTime, true, true );

				if (newShapeView.IsGear)
				{
					GearsManager.Instance.ProcessViewShapeUpdates(newShapeView, true);

					// Make sure the gears rotate when here when you duplicate a gear
					newShapeView.EvaluateShape(this.currentTime);
					GearsManager.Instance.UpdatePowerFlow(false, false);
				}
			}
		}
		
		// The new shapes are recorded in undo as one step, and they become the selection.
		if (shapesCreated.Count > 0)
			this.AddToUndo(shapesCreated,EnuUndoRedoType.NewType,string.Empty);
		
		selectedShapes.Clear();
		selectedShapes = shapesCreated;
		
		if (isTextSelected)
			FindAndSelectTextLayer();
		
		CalculateBounds();
		EventDelegatemanager.ShapeSelectAndDeselect();
	}
	
	// Handles shape replacement for when importing an SVG with a shape id
	public void ReplaceShape(string sMeshId)
    {
        if (selectedShapes.Count != 0)
        {
			List<GameObject> shapesToChange = new List<GameObject>();

			foreach (GameObject baseShape in selectedShapes)
			{
				ViewShape baseShapeView = baseShape.GetComponent<ViewShape>();
				//Is the selected shape text? if so we can't replace it
				if (!baseShapeView.dataModelShape.modelBase.isText)
				{
					shapesToChange.Add(baseShape);
				}
			}

			// The undo record is taken before the mesh is swapped, so the old mesh can be
			// restored. Text shapes are left out.
			AddToUndo(shapesToChange, EnuUndoRedoType.ShapeChange, string.Empty);

			DataModelMesh newMeshData = MeshManager.Instance.GetMeshData(sMeshId);

			for (int i = 0; i < shapesToChange.Count; ++i)
			{
				ViewShape baseShapeView = shapesToChange[i].GetComponent<ViewShape>();

				//When replacing a mesh then we need to update the model
				baseShapeView.dataModelShape.modelBase.meshUID = sMeshId;

				baseShapeView.SetMeshInfo(newMeshData);
				if (baseShapeView.layerButton)
				{
					baseShapeView.layerButton.SetMeshInfo(newMeshData);
				}
			}
			
			//Reposition manipulators
			CalculateBounds();
		}
	}

	// Change the Layer of the shape up on index
	public void LayerUp()
	{
		// Nothing to do when nothing is selected or every shape is selected. The shapes list is
		// ordered from bottom to top, so index+1 is the layer above.
		if (selectedShapes.Count == 0 || selectedShapes.Count >= shapes.Count)
			return;

		if (selectedShapes.Count == 1)
		{
			// Get current shape on current Layer
			GameObject currentShape = selectedShapes[0];
			
			float cz = currentShape.transform.localPosition.z;
			
			// Search this shape in the sorted list
			int cindex = shapes.FindIndex(m => m == currentShape);
			
			// Shape on the top, nothing to do
			if (cindex == (shapes.Count - 1)) return;
			
			// Get the next shape
			int nindex = cindex + 1;
			GameObject nextShape = shapes[nindex];
			
			// Get next shape Z
			float nz = nextShape.transform.localPosition.z;
			
			// Add to undo
			List<GameObject> layerObjects = new List<GameObject>();
			layerObjects.Add(currentShape);
			layerObjects.Add(nextShape);
			
			// Undo is recorded before the two shapes swap their list slots and z values.
			AddToUndo(layerObjects, EnuUndoRedoType.ZChange, string.Empty);

			// Swap the Z values
			shapes[cindex] = nextShape;
			nextShape.transform.localPosition = new Vector3(
				nextShape.transform.localPosition.x,
				nextShape.transform.localPosition.y,
				cz
				);
			
			// update layer button
			ViewShape nextShapeView = nextShape.GetComponent<ViewShape>();
			nextShapeView.zValue = cz;

			if (nextShapeView.layerButton )
			{
				nextShapeView.layerButton.UpdateName(cz.ToString());
			}

			shapes[nindex] = currentShape;
			currentShape.transform.localPosition = new Vector3(
				currentShape.transform.localPosition.x,
				currentShape.transform.localPosition.y,
				nz
				);
			
			// update layer button
			ViewShape currentShapeView = currentShape.GetComponent<ViewShape>();
			currentShapeView.zValue = nz;
			
			if (currentShapeView.layerButton )
			{
				currentShapeView.layerButton.UpdateName(nz.ToString());
			}
			
			layersGrid.GetComponent<UIGrid>().repositionNow = true;
		}
		else if(selectedShapes.Count < shapes.Count)
		{
			// Get a lists of the selected shapes to move and the index of the selected shapes in the current shapes list
			AddToUndo(shapes, EnuUndoRedoType.ZChange, string.Empty);
			
			List<GameObject> selectedShapesSorted = new List<GameObject>(selectedShapes);
			
			// Sorted by descending z, so the old indices are captured in that order before any
			// removal shifts positions.
			selectedShapesSorted.Sort((g1, g2) => g2.transform.localPosition.z.CompareTo(g1.transform.localPosition.z));
			
			List<int> selectedShapesOldIndex = new List<int>();
			foreach(GameObject selectedShape in selectedShapesSorted)
				selectedShapesOldIndex.Add(shapes.FindIndex(m => m == selectedShape));
			
			// Remove the selected shapes from the shapes list
			foreach(GameObject selectedShape in selectedShapesSorted)
				shapes.Remove(selectedShape);
			
			for (int i = 0; i < selectedShapesOldIndex.Count; i++)
			{
				// If the previous index is the end of the list, just add the shape to that end of the list
				int newIndex = selectedShapesOldIndex[i] + 1;
				// Each shape is put back one slot higher. At the end of the list it is appended,
				// so the top shape stays on top.
				if (newIndex > shapes.Count)
					shapes.Add(selectedShapesSorted[i]);
				else
					shapes.Insert(newIndex, selectedShapesSorted[i]);
			}
			RefreshLayerPositions();
		}
	}
	
	public void LayerDown()
	{
		if (selectedShapes.Count == 0 || selectedShapes.Count >= shapes.Count)
			return;
		
		if (selectedShapes.Count == 1)
		{
			// Get current shape on current Layer
			GameObject currentShape = selectedShapes[0];
			
			float cz = currentShape.transform.localPosition.z;
			
			//Search this shape in the sorted list
			int cindex = shapes.FindIndex(m => m == currentShape);
			
			if (cindex != 0)
			{
				//Get the next shape
				int nindex = cindex-1;
				GameObject nextShape = shapes[nindex];
				
				//Get next shape Z
				float nz = nextShape.transform.localPosition.z;

				//Add to undo
				List<GameObject> layerObjects = new List<GameObject>();
				layerObjects.Add(currentShape);
				layerObjects.Add(nextShape);
				AddToUndo(layerObjects, EnuUndoRedoType.ZChange, string.Empty);

				//Swap the Z values
				shapes[cindex] = nextShape;
				nextShape.transform.localPosition = new Vector3(
					nextShape.transform.localPosition.x,
					nextShape.transform.localPosition.y,
					cz
					);
				
				//update layer button
				ViewShape nextShapeView = nextShape.GetComponent<ViewShape>();
				nextShapeView.zValue = cz;

				if (nextShapeView.layerButton )
				{
					nextShapeView.layerButton.UpdateName(cz.ToString());
				}
				
				shapes[nindex] = currentShape;
				currentShape.transform.localPosition = new Vector3(
					currentShape.transform.localPosition.x,
					currentShape.transform.localPosition.y,
					nz
					);
				
				//Update layer button
				ViewShape currentShapeView = currentShape.GetComponent<ViewShape>();
				currentShapeView.zValue = nz;
				
				if (currentShapeView.layerButton )
				{
					currentShapeView.layerButton.UpdateName(nz.ToString());
				}

				layersGrid.GetComponent<UIGrid>().repositionNow = true;
			}
		}
		else if(selectedShapes.Count < shapes.Count)
		{
			// Get a lists of the selected shapes to move and the index of the selected shapes in the current shapes list
			AddToUndo(shapes, EnuUndoRedoType.ZChange, string.Empty);
			
			List<GameObject> selectedShapesSorted = new List<GameObject>(selectedShapes);
			
			selectedShapesSorted.Sort((g1, g2) => g2.transform.localPosition.z.CompareTo(g1.transform.localPosition.z));
			
			List<int> selectedShapesOldIndex = new List<int>();
			foreach(GameObject selectedShape in selectedShapesSorted)
				selectedShapesOldIndex.Add(shapes.FindIndex(m => m == selectedShape));
			
			// Remove the selected shapes from the shapes list
			foreach(GameObject selectedShape in selectedShapesSorted)
				shapes.Remove(selectedShape);
			
			for (int i = 0; i < selectedShapesOldIndex.Count; i++)
			{
				// If the next index is the start of the list, just add the shape to the start of the list
				int newIndex = selectedShapesOldIndex[i] - 1;
				// Each shape moves one slot lower, clamped to 0 at the bottom.
				if (newIndex < 0)
					newIndex = 0;
				
				shapes.Insert(newIndex, selectedShapesSorted[i]);
			}
			//Special case for previous calculation, we need to execute an additional interchange because the two selected already are in position.
			if(selectedShapesOldIndex[0] == 0 && selectedShapesOldIndex[1] == 1){
				shapes.Remove(selectedShapesSorted[0]);
				shapes.Insert(0,selectedShapesSorted[0]);
			}
			
			RefreshLayerPositions();
		}
	}
	
	//Set the layer at the top
	public void LayerTop()
	{
		if (selectedShapes.Count == 0 || selectedShapes.Count >= shapes.Count)
			return;
		
		// Get a lists of the selected shapes to move and the index of the selected shapes in the current shapes list
		AddToUndo(shapes, EnuUndoRedoType.ZChange, string.Empty);
		
		List<GameObject> selectedShapesSorted = new List<GameObject>(selectedShapes);
		
		// Sorted by descending z before AddRange, so the order within the group is set by this
		// sort.
		selectedShapesSorted.Sort((g1, g2) => g2.transform.localPosition.z.CompareTo(g1.transform.localPosition.z));

		foreach(GameObject selectedShape in selectedShapesSorted)
			shapes.Remove(selectedShape);

		// Add selected shapes
		shapes.AddRange(selectedShapesSorted);
		
		RefreshLayerPositions();

	}
	
	//Set the layer at the bottom
	public void LayerBottom()
	{
		if (selectedShapes.Count == 0 || selectedShapes.Count >= shapes.Count)
			return;
		
		AddToUndo(shapes, EnuUndoRedoType.ZChange, string.Empty);
		
		List<GameObject> selectedShapesSorted = new List<GameObject>(selectedShapes);
		
		selectedShapesSorted.Sort((g1, g2) => g2.transform.localPosition.z.CompareTo(g1.transform.localPosition.z));

		foreach(GameObject selectedShape in selectedShapesSorted)
			shapes.Remove(selectedShape);

		// Add selected shapes
		shapes.InsertRange(0, selectedShapesSorted);

		RefreshLayerPositions();
	}

	/// <summary>
	/// Writes each shape's list index back as its layer index, so the list order and the layer
	/// positions agree.
	/// </summary>
	void RefreshLayerPositions()
	{
		for (int i = 0; i < shapes.Count; ++i)
		{
			shapes[i].GetComponent<ViewShape>().UpdateLayerIndex(i);
		}

		if (layersGrid)
			layersGrid.GetComponent<UIGrid>().repositionNow = true;
	}

	public void RepostionLayers()
	{
		foreach (LayerButton button in layersButtonList)
		{
			button.UpdatePosition();
		}

		if (layersGrid)
			layersGrid.GetComponent<UIGrid>().repositionNow = true;
	}
	
	public void CalculateBounds()
	{
		SetSelectedShapesBound();
		
		if (selectedShapes.Count > 0)
		{
			currentSelectionRotation = selectedShapes[0].transform.localRotation;
		}
		
		if (selectedShapes.Count == 0)
		{
			HideManipulationControls();
		}


		

		if (!ShapeEditor.IsShapeEditorEnabled && selectedShapes.Count > 0)
		{
			if (selectedShapes.Count == 1)
			{
				GameObject shape = selectedShapes[0];
                ViewShape shapeView = shape.GetComponent<ViewShape>();
                // Bounds come from the mesh in its own local space. The other shapes are mapped
                // into the first shape's local frame before being combined.
                Bounds combinedBounds = shapeView.meshForDisplay.bounds;
				
				CreateManipulationControls(combinedBounds, currentSelectionRotation );
			}
			else
			{
				GameObject baseObject = selectedShapes[0];
                ViewShape baseShapeView = baseObject.GetComponent<ViewShape>();
                Bounds combinedBounds = baseShapeView.meshForDisplay.bounds;
				
				foreach (GameObject shape in selectedShapes)
				{
					if (shape == baseObject)
						continue;
					
					Bounds otherBounds = shape.GetComponent<ViewShape>().meshForDisplay.bounds;
					// The center is moved back by half the z extent to line it up with the base
					// shape's bounds in that frame.
					otherBounds.center = baseObject.transform.worldToLocalMatrix.MultiplyPoint(shape.transform.position) - new Vector3(0, 0, otherBounds.extents.z);
					
					combinedBounds.Encapsulate(otherBounds);
				}
				
				CreateManipulationControls(combinedBounds, currentSelectionRotation);
			}
			
		}

		if (DimensionsManager.Instance != null)
			DimensionsManager.Instance.UpdateNow();
	}
	
	public void DeselectAllShapes()
	{
		
		selectedShapes.Clear();
		
		CalculateBounds();
		EventDelegatemanager.ShapeSelectAndDeselect();

		if (isTextSelected)
			TextPanelState.Instance.OnLayerSelect(null, false);
		
		if (GearsManager.Instance != null)
			GearsManager.Instance.DeselectGears();
		
		if (_bendCenter != null)
			ToggleBendMode();
	}
	
	public void FindAndSelectTextLayer()
	{
		for (int i = selectedShapes.Count-1; i >= 0; --i)
		{
			ViewShape view = selectedShapes[i].GetComponent<ViewShape>();
			if (view.dataModelShape.modelBase.isText)
			{
				TextPanelState.Instance.OnLayerSelect(selectedShapes[i], true);
				break;
			}
		}
	}
	
	public void SelectShapeAtPosition(Vector2 mousePos)
	{
		if( Competition.Instance.browsingCompetitionEntries || 
			DesignManager.Instance.completeRotationActive ||
			!DesignManager.Instance.ownerOfCurrentDesign)
			return;
		
		GameObject hoveredShape = FindMouseHoveredShape( mousePos );
		
		bool shouldDoChangedAction = false;
		
		if (hoveredShape)
		{
			// While grouping, clicking the first selected shape does nothing. This indexes
			// selectedShapes[0], so it assumes grouping implies a selection.
			if (groupingActive && hoveredShape == selectedShapes[0])
			{
				return;
			}
			shouldDoChangedAction = true;
			
			SelectOrDeselectShape(hoveredShape);
		}
		else
		{
			if (groupingActive)
				return;
			
			// An empty click raises the change event only if something was actually selected
			// before.
			if (selectedShapes.Count > 0)
										shouldDoChangedAction = true;
			
			selectedShapes.Clear();
			
			if (isTextSelected)
				TextPanelState.Instance.OnLayerSelect(null, false);
		}

		// Once a selection exists, the list of unselected moving objects is dropped.
		if (selectedShapes.Count > 0 && unselectedObjectsMoving.Count > 0)
		{
			unselectedObjectsMoving.Clear();
		}
		
		if (shouldDoChangedAction)
			OnSelectionChanged();
	}
}
