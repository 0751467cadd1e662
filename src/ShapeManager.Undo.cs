/*
 * Lays out the editor camera's helper planes each frame and keeps two stacks of DesignEditorState
 * steps for undo and redo across the shape and hero editors. Each AddToUndo overload pushes a
 * snapshot stamped with the previous lastChange, clears the redo stack and stamps lastChange with
 * the current time. Undo takes the top step, records the live state as a redo step, then applies
 * the snapshot in a way chosen by its action type; Redo does the same in the other direction. Both
 * finish by restoring lastChange from the step, removing it, refreshing the buttons and
 * recomputing bounds and mode. Deleted shapes are rebuilt by UnDoDeletedObjects, which points
 * every stored step at the new object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Image2Stl;
using Pathfinding.Serialization.JsonFx;
using VacuumShaders.TextureAdjustments;

public partial class ShapeManager : MonoBehaviour
{
	#region Monobehaviour Methods

	/// <summary>
	/// Runs every frame; besides the layout work it resets snap face displays in Maker3D and keeps
	/// the logo plane in step with showLogo.
	/// </summary>
	void Update() {

		if(SocialManager.Instance.application == EnuApplication.Maker3D) {
			if(currentShapeAction!=ShapeActionType.Move) {
				// The snap face displays are reset whenever the current action is not a move, so
				// they only stay visible while moving.
				ResetSnapFaceDisplays(null);
			}
		}

		if (SocialManager.Instance.isImageMaker && ProductCreator.meshRendering) {
			// Set shape x, y position
			if(shapes.Count>2) {
				// Needs at least three shapes: index 0 is used as the logo shape and index 2 as
				// the shape placed next to it.
				ViewShape logoShape = (shapes[0]).GetComponent<ViewShape>();
				ViewShape shapesShape = (shapes[2]).GetComponent<ViewShape>();
				Bounds bounds = shapesShape.meshForDisplay.bounds;

				// Current offset of the shape from the logo shape, in world space.
				Vector3 initialDifference = shapesShape.transform.position - logoShape.transform.position;

				// Absolute cosine between world forward and the camera's view direction: 1 when
				// the camera looks along z, 0 when it looks across it.
				float forwardFactor = Mathf.Abs(Vector3.Dot(Vector3.forward,ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward));

				// Desired offset grows with extents.x + extents.y. With extents 5 and 5 (sum 10)
				// and forwardFactor 1 it is right*0.4 - up*0.5 and the z term is 0; with
				// forwardFactor 0 the up term drops out and the z term becomes 1.0.
				Vector3 desiredRelativeChange = ReferenceManagerSplash.Instance.editorShapesCamera.transform.right
					*(bounds.extents.x+bounds.extents.y)*0.04f
						- forwardFactor*ReferenceManagerSplash.Instance.editorShapesCamera.transform.up*(bounds.extents.x+bounds.extents.y)*0.05f
						+ 0.1f*(bounds.extents.x+bounds.extents.y)*(1-forwardFactor)*Vector3.forward;

				// Passes the gap between the desired and the current offset, so the amount sent
				// shrinks as the shape nears its target.
				shapesShape.Move((desiredRelativeChange-initialDifference),currentTime,true,true);
			}
			// The camera's first child serves as a back plane anchored 127 pixels in from the
			// top-left corner, 100 units in front of the camera.
			Transform backPlaneTransform = ReferenceManagerSplash.Instance.editorShapesCamera.transform.GetChild(0);
			backPlaneTransform.position = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenToWorldPoint(new Vector3(127,Screen.height - 127,100));
			// Scale follows the field of view: at 50 degrees each axis has magnitude 800, at 25
			// degrees 400; x and z are negated.
			backPlaneTransform.localScale = new Vector3(-1,1,-1)*800*ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView/50;
		}

		// The plane's active state follows showLogo every frame, so only showLogo needs to be set
		// elsewhere.
		ReferenceManagerSplash.Instance.logoPlane.SetActive(showLogo);
		if(showLogo) {
			// Puts the logo at 98% of screen width and 2% of height, 10 units in front of the
			// camera.
			ReferenceManagerSplash.Instance.logoPlane.transform.position =  ReferenceManagerSplash.Instance.editorShapesCamera.ScreenToWorldPoint(new Vector3(0.98f*Screen.width,0.02f*Screen.height,10));
			// A second point at 80% of width and the same depth gives the world length of 18% of
			// screen width at that depth.
			Vector3 initialVector = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenToWorldPoint(new Vector3(0.80f*Screen.width,0.02f*Screen.height,10));
			float initialDistance = (ReferenceManagerSplash.Instance.logoPlane.transform.position - initialVector).magnitude;
			
			// Scale is that length times 300 * 0.361 (108.3), so the logo keeps the same size on
			// screen whatever the camera's field of view.
			ReferenceManagerSplash.Instance.logoPlane.transform.localScale = Vector3.one*300*0.361f*initialDistance;
		}
	}

	
	/// <summary>
	/// Returns this object's local-to-world matrix.
	/// </summary>
	private Matrix4x4 GetContainerTransform() {
		return transform.localToWorldMatrix;
	}
	#endregion
	
	#region Undo/Redo

	/// <summary>
	/// Records the selected shapes, or when none are selected the unselected objects being moved,
	/// along with all their descendants, as one undo step.
	/// </summary>
	public void AddSelectedAndChildrenToUndo(EnuUndoRedoType type) {

		List<GameObject> shapesToAdd = null;

		if(Instance.selectedShapes.Count>0) {
			// Copying keeps the selection list unchanged while children are appended below.
			shapesToAdd = new List<GameObject>(selectedShapes);
		} else {
			shapesToAdd = new List<GameObject>(unselectedObjectsMoving);
		}

		// Count is read again on every pass, so children appended during the loop are visited in
		// turn and grandchildren are collected too; the Contains check stops any shape from being
		// added twice.
		for(int i = 0; i<shapesToAdd.Count; i++) {
			GameObject shape = shapesToAdd[i];
			ViewShape shapeComponent = shape.GetComponent<ViewShape>();
			foreach(GameObject otherShape in shapes) {
				ViewShape otherShapeComponent = otherShape.GetComponent<ViewShape>();
				if(!shapesToAdd.Contains(otherShape) && otherShapeComponent.dataModelShape.modelBase.parentShapeID == shapeComponent.dataModelShape.modelBase.shapeID) {
					shapesToAdd.Add(otherShape);
				}
			}
		}

		AddToUndo(shapesToAdd,type);
	}
	
	/// <summary>
	/// Each overload stamps the new step with the previous lastChange, which Undo restores when the
	/// step is undone.
	/// </summary>
	public void AddToUndo(GameObject undoObject,EnuUndoRedoType type) {
		DesignEditorState undoState = new DesignEditorState(undoObject,type,editCanvasSaveInfo.lastChange);
		
		undoStates.Add(undoState);
		
		// A fresh edit starts a new history branch, so earlier redo steps are dropped.
		redoStates.Clear();
		
		// The buttons are set directly here, where RefreshUndoRedoButtons would check for null
		// first.
		undoButton.isEnabled = true;
		redoButton.isEnabled = false;

		// Ticks counts 100-nanosecond intervals of local time, so every new step gets a later
		// stamp than the one before.
		editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
	}
	
	/// <summary>
	/// parent_id defaults to an empty string; Undo and Redo of a deletion only touch the parent
	/// link when it is not empty.
	/// </summary>
	public void AddToUndo(List<GameObject> undoObjects,EnuUndoRedoType type, string parent_id = "") {
		DesignEditorState undoState = new DesignEditorState(undoObjects,type,editCanvasSaveInfo.lastChange,parent_id);
		
		undoStates.Add(undoState);
		
		redoStates.Clear();

		undoButton.isEnabled = true;
		redoButton.isEnabled = false;
		
		editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
	}

	/// <summary>
	/// Stores which part was added and which was removed in a slot; Undo brings back the removed
	/// one.
	/// </summary>
	public void AddToUndo(DataModel.MeshType meshType, string addedPartName, string removedPartName)
	{
		DesignEditorState undoState = new DesignEditorState(meshType, addedPartName, removedPartName, editCanvasSaveInfo.lastChange);

		undoStates.Add(undoState);

		redoStates.Clear();

		undoButton.isEnabled = true;
		redoButton.isEnabled = false;

		editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
	}

	/// <summary>
	/// Stores a part's preset crep target colours and hue targets; Undo copies them back one index
	/// at a time.
	/// </summary>
	public void AddToUndo(DataModel.MeshType meshType, Color[] crepTargets, Color[] hueTargets)
	{
		DesignEditorState undoState = new DesignEditorState(meshType, crepTargets, hueTargets, editCanvasSaveInfo.lastChange);

		undoStates.Add(undoState);

		redoStates.Clear();

		undoButton.isEnabled = true;
		redoButton.isEnabled = false;

		editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
	}

	/// <summary>
	/// Stores one colour, used by the skin and hair colour steps.
	/// </summary>
	public void AddToUndo(DataModel.MeshType meshType, Color colour)
	{
		DesignEditorState undoState = new DesignEditorState(meshType, colour, editCanvasSaveInfo.lastChange);

		undoStates.Add(undoState);

		redoStates.Clear();

		undoButton.isEnabled = true;
		redoButton.isEnabled = false;

		editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
	}

	/// <summary>
	/// Stores a whole hero, which Undo reloads through LoadHeroFromData.
	/// </summary>
	public void AddToUndo(DataModel.DataModelHero dataModelHero)
	{
		DesignEditorState undoState = new DesignEditorState(dataModelHero, editCanvasSaveInfo.lastChange);

		undoStates.Add(undoState);

		redoStates.Clear();

		undoButton.isEnabled = true;
		redoButton.isEnabled = false;

		editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
	}

	/// <summary>
	/// While the shape editor is on, undo is handed to it and these stacks are left as they are.
	/// </summary>
	public void Undo() {

		if(ShapeEditor.IsShapeEditorEnabled) {
			ShapeEditor.Instance.UndoRedo(true);
			return;
		}
		
		// The tutorial hooks run before the empty-stack check, so pressing undo advances the
		// tutorial even when there is nothing to undo.
		if(TutorialManager.Instance!=null) {
			if(TutorialManager.Instance.inputNeeded=="undo") {
				TutorialManager.Instance.ProgressTutorial(0);
			}
			if(TutorialManager.Instance.currentTutorial == "shaper") {
				TutorialManager.Instance.RemoveScaleTweener();
			}
		}

		if(undoStates.Count==0) {
			return;
		}

		// The step stays on the stack until the end of the method and is then removed by
		// reference.
		DesignEditorState undoAction = undoStates[undoStates.Count-1];
		

		// The redo step is built from the live objects before ExtractInformation writes the
		// snapshot back; built afterwards, it would only hold the restored state.
		if(undoAction.actionType==EnuUndoRedoType.Move || undoAction.actionType==EnuUndoRedoType.Scale || undoAction.actionType==EnuUndoRedoType.Rotate || undoAction.actionType==EnuUndoRedoType.ColorChange || undoAction.actionType==EnuUndoRedoType.TextureChange || undoAction.actionType==EnuUndoRedoType.OutlineThickness || undoAction.actionType==EnuUndoRedoType.BooleanChange) {
			List<GameObject> currentStates = new List<GameObject>();
			
			foreach(UndoRedoState state in undoAction.shapeStatesList) {
				currentStates.Add(state.UnDoObject);
			}
			
			DesignEditorState redoAction = new DesignEditorState(currentStates,undoAction.actionType,editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);

			foreach(UndoRedoState state in undoAction.shapeStatesList) {
				// The flag is true only for BooleanChange, which is also the only case here that
				// calls ActionComplete afterwards.
				state.ExtractInformation(undoAction.actionType == EnuUndoRedoType.BooleanChange);
			}

			if(undoAction.actionType == EnuUndoRedoType.BooleanChange) {
				ActionComplete();
			}

		} else if (undoAction.actionType == EnuUndoRedoType.ShapeChange) {
			// Mesh IDs are read from every snapshot before any state is written back, and the
			// counter i pairs each ID with its state in list order.
			List<GameObject> currentStates = new List<GameObject>();
			List<string> meshIDs = new List<string>();
			
			foreach(UndoRedoState state in undoAction.shapeStatesList) {
				currentStates.Add(state.UnDoObject);
				meshIDs.Add(state.GetDataModelShape().modelBase.meshUID);
			}
			
			DesignEditorState redoAction = new DesignEditorState(currentStates,EnuUndoRedoType.ShapeChange,editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);
			
			int i =0;
			foreach(UndoRedoState state in undoAction.shapeStatesList) {
				DataModelMesh dataMesh = MeshManager.Instance.GetMeshData(meshIDs[i]);
				ViewShape viewShape = state.UnDoObject.GetComponent<ViewShape>();
				// The mesh UID and mesh info are set before ExtractInformation runs, and the layer
				// button gets the same mesh when the shape has one.
				viewShape.dataModelShape.modelBase.meshUID = dataMesh.uniqueID;
				
				viewShape.SetMeshInfo(dataMesh);
				
				state.ExtractInformation(false);
				if(viewShape.layerButton) {
					viewShape.layerButton.SetMeshInfo(dataMesh);
				}
				i+=1;
			}
		} else if(undoAction.actionType == EnuUndoRedoType.TextChange) {
			// The redo step captures the current text shapes first; each snapshot is then applied
			// and the shared text mesh rebuilt from the text and font it holds.
			List<GameObject> currentStates = new List<GameObject>();
			
			foreach(UndoRedoState state in undoAction.shapeStatesList) {
				currentStates.Add(state.UnDoObject);
			}
			
			DesignEditorState redoAction = new DesignEditorState(currentStates,undoAction.actionType,editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);

			foreach(UndoRedoState state in undoAction.shapeStatesList) {
				// Reads the saved text and font from the stored buffer, then rebuilds the shape's text mesh.
				DataModelShape dataModelShape = new DataModelShape();
				dataModelShape.DoDeserialize(state.bufferDataModelShape);
				state.ExtractInformation(false);
				RebuildTextMesh(dataModelShape);
			}
			// Reselecting the selected text refreshes the text panel with the restored content.
			if(isTextSelected) {
				TextPanelState.Instance.OnLayerSelect(selectedText,true);
			}
		}
		else  if(undoAction.actionType==EnuUndoRedoType.NewType || undoAction.actionType==EnuUndoRedoType.NewDrawnShape) {
			// Undoing an addition deletes the shapes; the redo step is recorded as DeleteType so
			// that Redo rebuilds them through UnDoDeletedObjects.
			List<GameObject> currentStates = new List<GameObject>();
			
			foreach(UndoRedoState state in undoAction.shapeStatesList) {
				currentStates.Add(state.UnDoObject);
			}
			
			DesignEditorState redoAction = new DesignEditorState(currentStates,EnuUndoRedoType.DeleteType,editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);

			// Saved before the loop, because removing the selected text object clears the
			// selection.
			bool wasTextSelected = isTextSelected;
			
			foreach(UndoRedoState undoState in undoAction.shapeStatesList) {

				// A drawn shape owns its own mesh, so undoing it also takes the mesh out of the
				// drawn category, the visible grid, the online drawer when connected, and
				// MeshManager.
				if(undoAction.actionType == EnuUndoRedoType.NewDrawnShape) {
					if(TutorialManager.Instance!=null && TutorialManager.Instance.awaitingDrawnShapeUndo) {
						TutorialManager.Instance.ProgressTutorial(0);
					}

					string meshUID = undoState.GetDataModelShape().modelBase.meshUID;
					DataModel.MeshType meshType = (DataModel.MeshType)0;
					DataModelMesh meshDataRemove = MeshManager.Instance.GetMeshData(undoState.GetDataModelShape().modelBase.meshUID);
					if(meshDataRemove!=null) { 
						meshType = meshDataRemove.meshType;
					}
					
					if(HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey("_drawn")) {
						HandleSocialEvents.Instance.meshInCategoriesIds["_drawn"].Remove(meshUID);
					}
					
					if(UserSettings.Instance.currentCategory == "_drawn") {
						ShapeExplorer.Instance.RemoveShapeFromGrid(ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>(),meshUID);
					}
					
					if(SocialManager.Instance.m_bIsConnectedToInternet) {
						SocialManager.Instance.RemoveMeshFromDrawer(meshUID, EnuDesignType.Shaper, HandleSocialEvents.Instance.gameObject);
					}
					MeshManager.Instance.RemoveMesh(meshUID);
				}

				// Gear shapes are reported to GearsManager before the object is destroyed.
				if(undoState.UnDoObject.GetComponent<ViewShape>().IsGear) {
					GearsManager.Instance.ShapeDeleted(undoState.UnDoObject.GetComponent<ViewShape>());
				}

				// The shape is taken out of every list that refers to it before Destroy; the redo
				// step keeps its snapshot, and UnDoDeletedObjects later replaces the reference.
				dataShapes.Remove(undoState.UnDoObject.GetComponent<ViewShape>().dataModelShape);
				shapes.Remove(undoState.UnDoObject);
				
				if(selectedShapes.Exists(m=>m==undoState.UnDoObject)) {
					selectedShapes.Remove(undoState.UnDoObject);
				}
				
				if(isTextSelected && undoState.UnDoObject == selectedText) {				
					TextPanelState.Instance.OnLayerSelect(null,false);
				}	
				
				// Index -1 means the shape has no layer button, so there is nothing to delete.
				int index = layersButtonList.FindIndex(m=>m.shape == undoState.UnDoObject);
				
				if(index>=0) {
					layersButtonList[index].DeleteMe();
					layersButtonList.RemoveAt(index);
				}

				Destroy(undoState.UnDoObject);
			}
			
			// The layer count label shows the remaining buttons and is hidden when none are left.
			if(labelLayerCount!=null) {
				labelLayerCount.text = layersButtonList.Count.ToString();
				labelLayerCount.enabled = layersButtonList.Count>0;
			}

			RefreshLayerPositions();
			
			// If the text selection was lost in the loop, another text layer is searched for and
			// selected.
			if(wasTextSelected) {
				FindAndSelectTextLayer();
			}
			
			OnSelectionChanged();
		}
		else if(undoAction.actionType==EnuUndoRedoType.DeleteType) {
			// Undoing a deletion rebuilds each shape from its snapshot and gives it a new layer
			// button.
			List<GameObject> newObjects = new List<GameObject>();
			ViewShape lastAddedObject = null;
			
			foreach(UndoRedoState undoState in undoAction.shapeStatesList) {
				lastAddedObject = UnDoDeletedObjects(undoState);
				GameObject newObject = lastAddedObject.gameObject;
				
				newObjects.Add(newObject);

				lastAddedObject.layerButton = AddLayerButton(newObject, false, null);
			}
			
			RefreshLayerPositions();

			// A non-empty parentUID restores the design's parent link locally, and also on the
			// server when the canvas has been saved before.
			if(undoAction.parentUID != string.Empty) {
				if (!editCanvasSaveInfo.neverSaved) {
					SocialManager.Instance.ChangeParentId(editCanvasSaveInfo.globalUID, undoAction.parentUID, HandleSocialEvents.Instance.gameObject);
				}
				editCanvasSaveInfo.parentUID = undoAction.parentUID;
			}

			
			// The redo step is built after rebuilding, so it refers to the new objects and keeps
			// the parent ID for Redo to clear again.
			DesignEditorState redoAction = new DesignEditorState(newObjects,EnuUndoRedoType.NewType,editCanvasSaveInfo.lastChange, undoAction.parentUID);
			redoStates.Add(redoAction);
		}
		else if(undoAction.actionType==EnuUndoRedoType.ZChange) {
			// Z changes move shapes in depth; after the snapshot is restored, shapes is re-sorted
			// and the layers are repositioned to match.
			List<GameObject> currentStates = new List<GameObject>();
			
			foreach(UndoRedoState state in undoAction.shapeStatesList) {
				currentStates.Add(state.UnDoObject);
			}

			DesignEditorState redoAction = new DesignEditorState(currentStates,EnuUndoRedoType.ZChange,editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);

			foreach(UndoRedoState state in undoAction.shapeStatesList) {
				state.ExtractInformation(false);
			}

			shapes.Sort(
				delegate(GameObject g1, GameObject g2)
				{
					// Sorts by local z in descending order: z values 3, 1, 2 end up as 3, 2, 1.
					return g2.transform.localPosition.z.CompareTo(g1.transform.localPosition.z);
				}
			);
			
			RepostionLayers();
			
		}
		else if(undoAction.actionType == EnuUndoRedoType.ChangeHeroPart) {
			// Selects the part that was removed; the redo step swaps the two names, so Redo's
			// SelectPart on removedPartName brings back the part that had been added.
			HeroEditor.Instance.SelectPart(undoAction.meshType, undoAction.removedPartName, null, true);

			DesignEditorState redoAction = new DesignEditorState(undoAction.meshType, undoAction.removedPartName, undoAction.addedPartName, editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);
		}
		else if(undoAction.actionType == EnuUndoRedoType.ChangeHeroPresetColour) {
			// The part's current colours are copied out before the stored ones are written, so the
			// redo step holds what is being replaced.
			HeroPart part = HeroEditor.Instance.GetPartInSlot(undoAction.meshType);

			Color[] currentCrepTargets = new Color[part.crep.Length];
			Color[] currentHueTargets = new Color[part.hueTargets.Length];
			
			for(int i = 0; i < part.crep.Length; i++) {
				currentCrepTargets[i] = part.crep[i].targetColor;
			}
			
			for(int i = 0; i < part.hueTargets.Length; i++) {
				currentHueTargets[i] = part.hueTargets[i];
			}

			for(int i = 0; i < part.crep.Length; i++) {
				// The stored arrays are indexed up to the part's own lengths, so they must be at
				// least that long.
				part.crep[i].targetColor = undoAction.crepTargets[i];
			}
			
			for(int i = 0; i < part.hueTargets.Length; i++) {
				part.hueTargets[i] = undoAction.hueTargets[i];
			}

			part.UpdateColours();

			DesignEditorState redoAction = new DesignEditorState(undoAction.meshType, currentCrepTargets, currentHueTargets, editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);
		}
		else if(undoAction.actionType == EnuUndoRedoType.ChangeHeroSkinColour) {

			// The current skin colour is captured for redo before the stored one is applied.
			DesignEditorState redoAction = new DesignEditorState(undoAction.meshType, HeroEditor.Instance.skinColour, editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);
			HeroEditor.Instance.SetSkinColour(undoAction.singleColour, true);
		}
		else if(undoAction.actionType == EnuUndoRedoType.ChangeHeroHairColour) {

			DesignEditorState redoAction = new DesignEditorState(undoAction.meshType, HeroEditor.Instance.hairColour, editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);
			HeroEditor.Instance.SetHairColour(undoAction.singleColour);
		}
		else if(undoAction.actionType == EnuUndoRedoType.CompleteHeroChange) {

			DesignEditorState redoAction = new DesignEditorState(undoAction.dataModelHero, editCanvasSaveInfo.lastChange);
			redoStates.Add(redoAction);
			HeroEditor.Instance.LoadHeroFromData(undoAction.dataModelHero, false, true);
		}


		// Restores the stamp recorded when the step was made, then removes the step.
		editCanvasSaveInfo.lastChange = undoAction.modificationTime;
		undoStates.Remove(undoAction);
		RefreshUndoRedoButtons();

		// Bounds and mode are recomputed after every kind of step.
		CalculateBounds();
		EvaluateMode();
	}

	/// <summary>
	/// Undo run over the redo stack: each step first records the live state as a new undo step
	/// and then applies the stored one. An undone addition comes back as a DeleteType step and
	/// an undone deletion as a NewType step, as Undo records them.
	/// </summary>
	public void Redo() {

		// While the shape editor is on, redo is handed to it and these stacks are left as they
		// are.
		if(ShapeEditor.IsShapeEditorEnabled) {
			ShapeEditor.Instance.UndoRedo(false);
			return;
		}

		if(redoStates.Count==0) {
			return;
		}

		DesignEditorState redoAction = redoStates[redoStates.Count-1];

		// The live objects are collected once, before any branch, and used for the undo step that
		// most branches record.
		List<GameObject> currentStates = new List<GameObject>();
		foreach(UndoRedoState state in redoAction.shapeStatesList) {
			currentStates.Add(state.UnDoObject);
		}

		// ZChange shares this path with the transform types; only after writing back does it
		// re-sort shapes by depth and reposition the layers.
		if(redoAction.actionType==EnuUndoRedoType.Move || redoAction.actionType==EnuUndoRedoType.Scale || redoAction.actionType==EnuUndoRedoType.Rotate || redoAction.actionType==EnuUndoRedoType.ColorChange || redoAction.actionType==EnuUndoRedoType.TextureChange || redoAction.actionType==EnuUndoRedoType.OutlineThickness || redoAction.actionType==EnuUndoRedoType.BooleanChange || redoAction.actionType==EnuUndoRedoType.ZChange) {
			undoStates.Add(new DesignEditorState(currentStates,redoAction.actionType,editCanvasSaveInfo.lastChange));

			foreach(UndoRedoState state in redoAction.shapeStatesList) {
				state.ExtractInformation(redoAction.actionType == EnuUndoRedoType.BooleanChange);
			}

			if(redoAction.actionType == EnuUndoRedoType.BooleanChange) {
				ActionComplete();
			}
			else if(redoAction.actionType == EnuUndoRedoType.ZChange) {
				shapes.Sort(
					delegate(GameObject g1, GameObject g2)
					{
						return g2.transform.localPosition.z.CompareTo(g1.transform.localPosition.z);
					}
				);
				RepostionLayers();
			}
		} else if(redoAction.actionType == EnuUndoRedoType.ShapeChange) {
			// As in Undo, the live state is recorded before each snapshot's mesh and data are
			// applied.
			undoStates.Add(new DesignEditorState(currentStates,EnuUndoRedoType.ShapeChange,editCanvasSaveInfo.lastChange));

			foreach(UndoRedoState state in redoAction.shapeStatesList) {
				// The stored snapshot holds the mesh the shape had before the undo.
				DataModelMesh dataMesh = MeshManager.Instance.GetMeshData(state.GetDataModelShape().modelBase.meshUID);
				ViewShape viewShape = state.UnDoObject.GetComponent<ViewShape>();
				viewShape.dataModelShape.modelBase.meshUID = dataMesh.uniqueID;
				viewShape.SetMeshInfo(dataMesh);
				state.ExtractInformation(false);
				if(viewShape.layerButton) {
					viewShape.layerButton.SetMeshInfo(dataMesh);
				}
			}
		} else if(redoAction.actionType == EnuUndoRedoType.TextChange) {
			// Here the text comes from GetDataModelShape, while Undo deserializes the stored
			// buffer.
			undoStates.Add(new DesignEditorState(currentStates,redoAction.actionType,editCanvasSaveInfo.lastChange));

			foreach(UndoRedoState state in redoAction.shapeStatesList) {
				DataModelShape dataModelShape = state.GetDataModelShape();
				state.ExtractInformation(false);
				RebuildTextMesh(dataModelShape);
			}
			if(isTextSelected) {
				TextPanelState.Instance.OnLayerSelect(selectedText,true);
			}
		} else if(redoAction.actionType == EnuUndoRedoType.DeleteType) {
			// An undone addition: the shapes are rebuilt from their snapshots.
			List<GameObject> newObjects = new List<GameObject>();
			foreach(UndoRedoState state in redoAction.shapeStatesList) {
				ViewShape addedObject = UnDoDeletedObjects(state);
				newObjects.Add(addedObject.gameObject);
				addedObject.layerButton = AddLayerButton(addedObject.gameObject, false, null);
			}
			RefreshLayerPositions();

			// The rebuilt objects are recorded as a NewType step, so a later Undo deletes them
			// again.
			undoStates.Add(new DesignEditorState(newObjects,EnuUndoRedoType.NewType,editCanvasSaveInfo.lastChange));
		} else if(redoAction.actionType == EnuUndoRedoType.NewType) {
			// An undone deletion: the same shapes are deleted again, with the parent link the
			// deletion had removed.
			undoStates.Add(new DesignEditorState(currentStates,EnuUndoRedoType.DeleteType,editCanvasSaveInfo.lastChange,redoAction.parentUID));

			bool wasTextSelected = isTextSelected;
			// Text selection is saved before the shapes are removed, in case the selected text is
			// among them.
			RemoveShapes(currentStates);

			// The parent link that Undo restored is cleared again, on the server too when the
			// canvas has been saved.
			if(redoAction.parentUID != string.Empty) {
				if(!editCanvasSaveInfo.neverSaved) {
					SocialManager.Instance.ChangeParentId(editCanvasSaveInfo.globalUID, string.Empty, HandleSocialEvents.Instance.gameObject);
				}
				editCanvasSaveInfo.parentUID = string.Empty;
			}

			if(wasTextSelected) {
				FindAndSelectTextLayer();
			}
			OnSelectionChanged();
		} else if(redoAction.actionType == EnuUndoRedoType.ChangeHeroPart) {
			// removedPartName here holds the part that was first added, as Undo swapped the names.
			HeroEditor.Instance.SelectPart(redoAction.meshType, redoAction.removedPartName, null, true);
			undoStates.Add(new DesignEditorState(redoAction.meshType, redoAction.removedPartName, redoAction.addedPartName, editCanvasSaveInfo.lastChange));
		} else if(redoAction.actionType == EnuUndoRedoType.ChangeHeroPresetColour) {
			HeroPart part = HeroEditor.Instance.GetPartInSlot(redoAction.meshType);

			Color[] currentCrepTargets = new Color[part.crep.Length];
			Color[] currentHueTargets = new Color[part.hueTargets.Length];
			// Each index is saved and overwritten in one pass, where Undo uses separate loops.
			for(int i = 0; i < part.crep.Length; i++) {
				currentCrepTargets[i] = part.crep[i].targetColor;
				part.crep[i].targetColor = redoAction.crepTargets[i];
			}
			for(int i = 0; i < part.hueTargets.Length; i++) {
				currentHueTargets[i] = part.hueTargets[i];
				part.hueTargets[i] = redoAction.hueTargets[i];
			}
			part.UpdateColours();

			undoStates.Add(new DesignEditorState(redoAction.meshType, currentCrepTargets, currentHueTargets, editCanvasSaveInfo.lastChange));
		} else if(redoAction.actionType == EnuUndoRedoType.ChangeHeroSkinColour) {
			// The current colour is captured for the undo step before the stored one is applied.
			undoStates.Add(new DesignEditorState(redoAction.meshType, HeroEditor.Instance.skinColour, editCanvasSaveInfo.lastChange));
			HeroEditor.Instance.SetSkinColour(redoAction.singleColour, true);
		} else if(redoAction.actionType == EnuUndoRedoType.ChangeHeroHairColour) {
			undoStates.Add(new DesignEditorState(redoAction.meshType, HeroEditor.Instance.hairColour, editCanvasSaveInfo.lastChange));
			HeroEditor.Instance.SetHairColour(redoAction.singleColour);
		} else if(redoAction.actionType == EnuUndoRedoType.CompleteHeroChange) {
			undoStates.Add(new DesignEditorState(redoAction.dataModelHero, editCanvasSaveInfo.lastChange));
			HeroEditor.Instance.LoadHeroFromData(redoAction.dataModelHero, false, true);
		}

		// The redo step holds the timestamp of the state it brings back.
		editCanvasSaveInfo.lastChange = redoAction.modificationTime;
		// The lastChange stamp is set from the step before it is removed.
		redoStates.Remove(redoAction);
		RefreshUndoRedoButtons();

		CalculateBounds();
		EvaluateMode();
	}

	/// <summary>
	/// Rebuilds the shared Text3d mesh for a text shape's text and font and copies its geometry
	/// into the shape's mesh data.
	/// </summary>
	void RebuildTextMesh(DataModelShape dataModelShape) {
		// Builds the text on the shared Text3d object, then copies that mesh into the shape's mesh
		// data.
		string newText = dataModelShape.modelBase.text;
		TTFText textComponent = Text3d.GetComponent<TTFText>();
		textComponent.FontId = dataModelShape.modelBase.fontName;
		textComponent.Text = newText;
		textComponent.RebuildMesh();
		
		DataModelMesh meshData = MeshManager.Instance.Meshes[dataModelShape.modelBase.meshUID];
		
		Mesh newMesh = Text3d.GetComponent<MeshFilter>().mesh;
		newMesh.name = "Text3d "+newText;
		
		meshData.isBaseDataLoaded = true;
		// Clone gives the mesh data its own arrays, apart from the Text3d mesh that the next
		// rebuild replaces.
		meshData.vertices = (Vector3[]) newMesh.vertices.Clone();
		meshData.uv = (Vector2[]) newMesh.uv.Clone();
		meshData.triangles = (int[]) newMesh.triangles.Clone();
		
		// Outline points are taken from the new geometry before OnMeshChanged is raised.
		meshData.ExtractOutlinePoints();
		meshData.OnMeshChanged();
	}

	/// <summary>
	/// Each button is enabled only while its stack holds at least one step; a missing button is
	/// skipped.
	/// </summary>
	public void RefreshUndoRedoButtons() {
		if(undoButton != null) {
			undoButton.isEnabled = undoStates.Count > 0;
		}
		if(redoButton != null) {
			redoButton.isEnabled = redoStates.Count > 0;
		}
	}

	/// <summary>
	/// Rebuilds a deleted shape from its undo snapshot and returns its view. The new object keeps
	/// the old uniqueId and layer depth, and every undo or redo step that pointed at the destroyed
	/// object is pointed at the new one, so older steps still reach the shape.
	/// </summary>
	public ViewShape UnDoDeletedObjects(UndoRedoState undoState) {
		// The destroyed object is kept so its references can be found in both stacks.
		GameObject oldObject = undoState.UnDoObject;
		GameObject newObject = AddShape(undoState.GetDataModelShape(), null, false, false, true);
		ViewShape viewShape = newObject.GetComponent<ViewShape>();

		// The rebuilt shape is added to dataShapes and keeps its old uniqueId and z value.
		dataShapes.Add(viewShape.dataModelShape);
		viewShape.uniqueId = undoState.uniqueID;
		viewShape.zValue = undoState.zValue;

		foreach(List<DesignEditorState> stack in new List<DesignEditorState>[] { undoStates, redoStates }) {
			foreach(DesignEditorState state in stack) {
				foreach(UndoRedoState shapeState in state.shapeStatesList) {
					// ReferenceEquals compares real references; Unity's == would report a
					// destroyed object as equal to null.
					if(object.ReferenceEquals(shapeState.UnDoObject, oldObject)) {
						shapeState.UnDoObject = newObject;
					}
				}
			}
		}
		// The state passed in is also pointed at the new object.
		undoState.UnDoObject = newObject;

		return viewShape;
	}
	#endregion
}
