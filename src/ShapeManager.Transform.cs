/*
 * Handles shape selection in the editor and turns mouse drags into move, scale, shear and rotate
 * operations on ViewShape components. SelectOrDeselectShape edits selectedShapes, including whole
 * groups and grouping mode. OnSelectionChanged then refreshes everything that depends on that
 * list. The drag handlers share currentSelectionBounds, selectionActionPivot and currentTime, and
 * most end with CalculateBounds so the next drag frame reads fresh bounds. MoveShape snaps each
 * moved shape onto the surface behind it through SnapShapeToBelow, which raycasts, reparents via
 * parentShapeID and tints the parent's faces. In the Maker3D application, scale and shear act on
 * one shape in local space; otherwise they act on the whole selection in world space.
 */
using System.Collections.Generic;
using UnityEngine;
using DataModel;
using SmartLocalization;


public partial class ShapeManager : MonoBehaviour
{
	#region User Choices And Interactions
	/// <summary>
	/// Toggles one shape's membership in selectedShapes and keeps group members, gears and the text
	/// panel in step. It does not call OnSelectionChanged itself. In grouping mode, a selected
	/// shape joins the group being built and an unselected one leaves it.
	/// </summary>
	public void SelectOrDeselectShape(GameObject shape)
	{
		if (selectedShapes.Contains(shape)) {

			bool shouldResetText = false;
			selectedShapes.Remove (shape); //deselect
			ViewShape viewShape = shape.GetComponent<ViewShape> ();
			if (groupingActive) {
				// In grouping mode, deselecting takes the shape out of the group: its groupUID is
				// cleared and it is drawn only as a wireframe. The wireframe object is created the
				// first time it is needed and reused afterwards.
				viewShape.dataModelShape.modelBase.groupUID = string.Empty;
				if (viewShape.wireframeObject == null) {
					viewShape.wireframeObject = viewShape.AddWireframeObject (viewShape.transform, viewShape.meshForCollision);
				}
				else {
					viewShape.wireframeObject.SetActive (true);
				}
				shape.GetComponent<Renderer> ().enabled = false;
			}
			else if(viewShape.dataModelShape.modelBase.groupUID != string.Empty)
			{
				// Outside grouping mode, deselecting one member of a group drops every member that
				// shares its groupUID. The loop walks shapes, not selectedShapes, so removing
				// entries does not disturb the enumeration.
				foreach (GameObject go in shapes) {
					ViewShape goViewShape = go.GetComponent<ViewShape> ();
					if (goViewShape.dataModelShape.modelBase.groupUID == viewShape.dataModelShape.modelBase.groupUID
						&& selectedShapes.Contains(go)) {
						selectedShapes.Remove (go);
					}
				}
			}
			if (GearsManager.Instance != null) {
				GFGear gear = shape.GetComponent<GFGear> ();
				if (gear != null) {
					GearsManager.Instance.DeselectGears ();
				}
			}
			// shouldResetText is set only when the deselected shape is the text being edited. In
			// that case the text panel is closed and FindAndSelectTextLayer is asked to pick
			// another text layer.
			if (isTextSelected && selectedText == shape) {
				//deselect the current text
				TextPanelState.Instance.OnLayerSelect (null, false);
				shouldResetText = true;
			}
			if (shouldResetText) {
				FindAndSelectTextLayer ();
			}
		}
		else {
			// Outside grouping mode a click replaces the selection. In grouping mode shapes
			// accumulate, so a group can be built one click at a time.
			if (!groupingActive) {
				selectedShapes.Clear (); //deselect any previous
			}
			selectedShapes.Add (shape); //select
			ViewShape viewShape = shape.GetComponent<ViewShape> ();
			if (groupingActive) {
				// The new member copies the groupUID of selectedShapes[0], the first shape picked
				// in this session. For the very first shape, index 0 is the shape itself, so its
				// groupUID stays unchanged.
				viewShape.dataModelShape.modelBase.groupUID = selectedShapes [0].GetComponent<ViewShape> ().dataModelShape.modelBase.groupUID;
				viewShape.wireframeObject.SetActive (false);
				shape.GetComponent<Renderer> ().enabled = true;
			}
			else if(viewShape.dataModelShape.modelBase.groupUID != string.Empty)
			{
				// Selecting any member of a group pulls in all shapes with the same groupUID.
				// Shapes already in the list are skipped, so no duplicates are added.
				foreach (GameObject go in shapes) {
					ViewShape goViewShape = go.GetComponent<ViewShape> ();
					if (goViewShape.dataModelShape.modelBase.groupUID == viewShape.dataModelShape.modelBase.groupUID
						&& !selectedShapes.Contains(go)) {
						selectedShapes.Add (go);
					}
				}
			}
			if (_raise) {
				UIButtonSelectable raiseButton = _raise.GetComponent<UIButtonSelectable>();
				// The raise control is disabled for Gears designs and enabled for every other
				// design type.
				raiseButton.enabled = !(editCanvasSaveInfo.designType == EnuDesignType.Gears);
			}
			if (GearsManager.Instance != null) {
				GFGear gear = shape.GetComponent<GFGear> ();
				if (gear != null) {
					StartCoroutine (GearsManager.Instance.SelectGear (gear));
				}
			}
			bool shouldResetText = false;
			// Selecting a text shape opens it in the text panel. Otherwise, an open text panel is
			// closed unless a multi-selection is in progress.
			if (shape.GetComponent<ViewShape>().dataModelShape.modelBase.isText) {
				TextPanelState.Instance.OnLayerSelect (shape, true);
				shouldResetText = true;
			}
			if (!shouldResetText && isTextSelected && !isMultiSelect) {
				TextPanelState.Instance.OnLayerSelect (null, false); 
			}
		}
	}

	/// <summary>
	/// Rebuilds state that depends on selectedShapes and should run after that list changes. It
	/// resets per-selection fields, hides the custom colour picker and updates buttons, bend mode
	/// and gear panels. It also deletes empty, unselected text layers.
	/// </summary>
	public void OnSelectionChanged()
	{
		selectedAttachmentPoint = null;
		colorWasSetSinceSelection = false;
		if(ReferenceManagerStart.Instance.shaperCustomColorPickerPanel != null &&
			ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.activeSelf)
		{
			DesignManager.Instance.HideColourPicker();
		}

		// Bounds are recalculated first, so currentSelectionBounds matches the new selection
		// before the event is raised and the mode is evaluated.
		CalculateBounds();
		EventDelegatemanager.ShapeSelectAndDeselect();
		EvaluateMode();

		if (DimensionsManager.Instance != null && !groupingActive) {
			DimensionsManager.Instance.UpdateNow();
		}
		// With fewer than two shapes there is nothing to group or ungroup. With none selected,
		// bend mode is toggled off if active and gears are deselected. With exactly one, the gear
		// panel follows whether that shape is a gear.
		if (selectedShapes.Count < 2) {
			if (groupButton != null) {
				groupButton.isEnabled = false;
			}
			if (ungroupButton != null) {
				ungroupButton.isEnabled = false;
			}
			if (selectedShapes.Count == 0) {
				if (_bendCenter != null) {
					ToggleBendMode ();
				}
				if (GearsManager.Instance != null) {
					GearsManager.Instance.DeselectGears ();
				}
			}
			else if (selectedShapes.Count == 1) {
				ViewShape first = selectedShapes [0].GetComponent<ViewShape> ();
				if (GearsManager.Instance != null) {
					if (first.IsGear) {
						StartCoroutine (GearsManager.Instance.SelectGear (first._gearGen.gear));
					}
					else if (GearsManager.Instance.gearVariablesPanel.activeSelf) {
						GearsManager.Instance.gearVariablesPanel.SetActive (false);
					}
				}
			}
		}
		//Remove empty text layers
		List<GameObject> savedShapes = new List<GameObject>(selectedShapes);
		// DeleteShape works on selectedShapes, so the empty text layers are swapped into that
		// field and the real selection is restored from savedShapes afterwards. For example, with
		// selection [A] and shapes [A, T], where T is text with an empty string, removables is
		// [T], T is deleted and the selection returns to [A].
		List<GameObject> removables = new List<GameObject>();
		foreach(GameObject go in shapes)
		{
			ViewShape viewShape = go.GetComponent<ViewShape>();
			bool isSelected = selectedShapes.Contains(go);
			if (!isSelected && viewShape.dataModelShape.modelBase.isText && viewShape.dataModelShape.modelBase.text == string.Empty)
			{
				removables.Add(go);
			}
			// Every shape's Selected flag is synced in the same pass, including shapes about to be
			// deleted, which get false.
			viewShape.Selected = isSelected;
		}
		selectedShapes = removables;
		DeleteShape(true, false);
		selectedShapes = savedShapes;
	}

	public void MarkSelectedLayer()
	{
		foreach(LayerButton lb in layersButtonList)
		{
			lb.ToggleSelection();
		}
	}

	/// <summary>
	/// Moves each shape whose parentShapeID equals parentID by delta at the given time.
	/// </summary>
	public void MoveAllShapesWithParent(int parentID, Vector3 delta, float time)
	{
		foreach (GameObject viewShapeGO in shapes)
		{
			ViewShape viewShape = viewShapeGO.GetComponent<ViewShape>();
			if (viewShape.dataModelShape.modelBase.parentShapeID == parentID)
			{
				// This condition means the parent itself matched. It is logged and skipped so the
				// parent is not moved as if it were its own child.
				if (viewShape.dataModelShape.modelBase.shapeID == viewShape.dataModelShape.modelBase.parentShapeID)
				{
					Debug.LogError("Shape parented to itself! " + parentID);
					continue;
				}
				viewShape.Move(delta, time, true, true);
			}
		}
	}

	/// <summary>
	/// Scales each shape whose parentShapeID equals parentID about center. Unlike
	/// MoveAllShapesWithParent, there is no self-parent check here.
	/// </summary>
	public void ScaleAllShapesWithParent(int parentID, Vector3 center, Vector3 scale, float time)
	{
		foreach (GameObject viewShapeGO in shapes)
		{
			ViewShape viewShape = viewShapeGO.GetComponent<ViewShape>();
			if (viewShape.dataModelShape.modelBase.parentShapeID == parentID)
			{
				viewShape.Scale(center, scale, false, time);
			}
		}
	}

	/// <summary>
	/// Returns the eight corners of the mesh's local bounding box in world space, so the object's
	/// rotation and scale are applied. Without a MeshFilter it logs and returns null, so callers
	/// must check for null.
	/// </summary>
	public Vector3[] GetBoundsPointsNoAlloc(GameObject go)
	{
		Vector3[] points = new Vector3[8];
		MeshFilter mf = go.GetComponent<MeshFilter>();
		if (mf == null)
		{
			Debug.Log("No MeshFilter on object");
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = go.transform.position;
			}
			return null;
		}
		Transform transform = go.transform;
		Vector3 center = mf.mesh.bounds.center;
		Vector3 ext = mf.mesh.bounds.extents;

		// Corner order: indices 0 to 3 lie on the min-z side and 4 to 7 on the max-z side. Within
		// each side the order is min-x/max-y, max-x/max-y, min-x/min-y, max-x/min-y.
		points[0] = transform.TransformPoint(new Vector3(center.x - ext.x, center.y + ext.y, center.z - ext.z));
		points[1] = transform.TransformPoint(new Vector3(center.x + ext.x, center.y + ext.y, center.z - ext.z));
		points[2] = transform.TransformPoint(new Vector3(center.x - ext.x, center.y - ext.y, center.z - ext.z));
		points[3] = transform.TransformPoint(new Vector3(center.x + ext.x, center.y - ext.y, center.z - ext.z));
		points[4] = transform.TransformPoint(new Vector3(center.x - ext.x, center.y + ext.y, center.z + ext.z));
		points[5] = transform.TransformPoint(new Vector3(center.x + ext.x, center.y + ext.y, center.z + ext.z));
		points[6] = transform.TransformPoint(new Vector3(center.x - ext.x, center.y - ext.y, center.z + ext.z));
		points[7] = transform.TransformPoint(new Vector3(center.x + ext.x, center.y - ext.y, center.z + ext.z));

		return points;
	}
	/// Use the shape below as the parent for the current shape
	public bool SnapShapeToBelow(GameObject shape, bool attachmentMode = false,
		bool snapWithoutRotation = false, bool addUndoState = false)
	{
		// Places the shape on the first acceptable surface along a ray and makes the hit shape its
		// parent. It returns true only if such a surface was found. When attachmentMode is false,
		// it also turns the shape to face the surface.
		ViewShape viewShape = shape.GetComponent<ViewShape>();

		// Nothing happens unless the shape is marked as snapping, the mode is Attachment, or
		// snapWithoutRotation is set.
		if (!viewShape.dataModelShape.modelBase.isSnapping && mode != EnuManipulationMode.Attachment && !snapWithoutRotation)
		{
			return false;
		}

		Bounds bounds = viewShape.meshForDisplay.bounds;

		Vector3 rayOrigin = (shape.transform.localToWorldMatrix.MultiplyPoint(bounds.center));
		// rayOrigin is the mesh centre in world space, and snapCenterRayOrigin is the centre of
		// its +z face. For ToyDesigner designs with non-plane meshes, the stored position is used
		// as the snap origin instead.
		Vector3 snapCenterRayOrigin = (shape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + new Vector3(0, 0, bounds.extents.z)));

		Quaternion surfaceRotation = Quaternion.identity;
		float angleZ = viewShape.dataModelShape.GetRotation(currentTime);
		Vector3 currentPosition = viewShape.dataModelShape.GetPosition(currentTime);
		if (editCanvasSaveInfo.designType == EnuDesignType.ToyDesigner
			&&  MeshManager.Instance.GetMeshData(viewShape.dataModelShape.modelBase.meshUID).meshType != DataModel.MeshType.Plane)
		{
			snapCenterRayOrigin = currentPosition;
		}
		// The raycasts below only see colliders on the "Shapes" layer.
		int layerMask = 1 << LayerMask.NameToLayer("Shapes");

		Camera cam = ReferenceManagerSplash.Instance.editorShapesCamera;
		Ray ray = new Ray();
		if (!attachmentMode)
		{
			// The ray starts 100 units behind the snap origin along the cast direction, so
			// surfaces up to 100 units in front of the origin can still be hit. The direction is
			// the camera forward normally, or the shape's own forward in attachmentMode.
			ray = new Ray(snapCenterRayOrigin - 100 * cam.transform.forward, cam.transform.forward);
		}
		else
		{
			ray = new Ray(snapCenterRayOrigin - 100 * shape.transform.forward, shape.transform.forward);
		}

		RaycastHit hit;
		bool finalized = true;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
		{
			// Each rejected hit causes a new cast starting surfaceThicknessThreshold past that hit
			// point. The loop stops at an acceptable collider, or sets finalized to false when
			// nothing further is hit. In Attachment mode without attachmentMode, a hit is also
			// rejected unless ShapeHasParent(shape, hit collider) holds. In attachmentMode, the
			// background is rejected as well.
			while (finalized && (hit.collider.tag == "ManipulationControls"
				|| hit.collider.gameObject == shape
				|| (ShapeHasParent(hit.collider.gameObject, shape))
				|| (!attachmentMode && mode == EnuManipulationMode.Attachment && !ShapeHasParent(shape, hit.collider.gameObject))
				|| (attachmentMode && hit.collider.tag == "BackGround")
				))
			{ //ignore itself, all its ancestors and control points
				// The origin is first stepped along the camera forward, then replaced in
				// attachmentMode so the step matches the direction the ray was cast.
				ray.origin = hit.point + surfaceThicknessThreshold * cam.transform.forward;
				if (attachmentMode)
				{
					ray.origin = hit.point + surfaceThicknessThreshold * shape.transform.forward;
				}
				finalized = Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask);
			}
			if (finalized)
			{
				if (addUndoState)
				{
					AddToUndo(selectedShapes[0], EnuUndoRedoType.Move);
				}
				// The shape's forward is pointed into the surface (along -normal), with
				// Vector3.back as the up hint.
				surfaceRotation = Quaternion.LookRotation(-hit.normal, Vector3.back);
				Vector3 hitPoint = hit.point;
				if (!attachmentMode)
				{
					Quaternion oldRotation = viewShape.transform.rotation;
					// The new rotation is the surface rotation followed by the shape's own z
					// angle, so the in-plane rotation survives snapping. adjustment is the change
					// from the old world rotation, and it is applied to child shapes so they turn
					// with their parent.
					viewShape.transform.localRotation = surfaceRotation * Quaternion.AngleAxis(angleZ, -Vector3.forward);
					Quaternion adjustment = viewShape.transform.rotation * Quaternion.Inverse(oldRotation);
					viewShape.RotateAllChildShapes(viewShape.transform.position, adjustment, currentTime);

				}
				// By default the translation moves the snap origin onto the hit point. For plane
				// meshes, the centre is instead placed half a depth behind the hit. Example: a
				// plane with extents.z 0.5 and an identity transform hitting at (0,0,3) gets
				// trueTranslation (0,0,2.5), so its +z face lands on z=3.
				Vector3 translation = hitPoint - snapCenterRayOrigin;

				if (MeshManager.Instance.GetMeshData(viewShape.dataModelShape.modelBase.meshUID).meshType == DataModel.MeshType.Plane)
				{
					Vector3 trueTranslation = hitPoint;
					Vector3 zBump = new Vector3(0, 0, bounds.extents.z);
					Vector3 snapDisplacement = shape.transform.localToWorldMatrix.MultiplyVector(zBump);
					trueTranslation = hitPoint - snapDisplacement;
					translation = trueTranslation - rayOrigin;
				}
				// Both the transform and the data model are moved, so the view and the stored
				// shape agree at currentTime.
				viewShape.transform.localPosition += translation;
				viewShape.dataModelShape.Move(translation, currentTime, true);

				if (!attachmentMode)
				{
					viewShape.dataModelShape.SetSnapRotation(surfaceRotation, currentTime);
				}


				Mesh parentMesh = null;
				Material material = null;
				// The hit shape becomes the parent through parentShapeID. A hit collider without a
				// ViewShape sets parentShapeID to -1.
				ViewShape hitViewShape = hit.collider.GetComponent<ViewShape>();
				if (hitViewShape)
				{
					parentMesh = hitViewShape.meshForDisplay;
					material = hitViewShape.GetComponent<Renderer>().material;
					viewShape.dataModelShape.modelBase.parentShapeID = hitViewShape.dataModelShape.modelBase.shapeID;
				}
				else
				{
					viewShape.dataModelShape.modelBase.parentShapeID = -1;
				}
				// For parent meshes under 1000 vertices, every vertex whose normal lies within
				// about 36.9 degrees of the hit normal (dot > 0.8) gets the highlight colour and
				// the rest get white. This marks the face being snapped to.
				if (parentMesh != null && material != null && parentMesh.vertexCount < 1000)
				{
					Color[] colors = new Color[parentMesh.vertexCount];
					for (int i = 0; i < parentMesh.vertexCount; i++)
					{
						if (Vector3.Dot(parentMesh.normals[i], hit.normal) > 0.8f)
						{
							colors[i] = new Color(0.9529412f, 0.47058824f, 0.1254902f);
						}
						else
						{
							colors[i] = Color.white;
						}
					}
					parentMesh.colors = colors;
					material.shader = Shader.Find("Custom/VertexColored");
					ResetSnapFaceDisplays(hit.collider.gameObject);
				}
				else
				{
					ResetSnapFaceDisplays(null);
				}
			}
		}
		if (!finalized)
		{
			ResetSnapFaceDisplays(null);
		}
		return finalized;
	}

	/// <summary>
	/// Drags the selection, or the unselected objects being moved, by the mouse delta, snapping
	/// each shape after its move. Moving is refused while the rotation handles are shown, with a
	/// message that is localised only in Maker3D.
	/// </summary>
	public void MoveShape(Vector3 currentMousePos, Vector3 previousMousePos, bool oneSideMovement)
	{
		if (rotationHandles != null && rotationHandles.activeSelf) {
			string message = "Exit rotate mode to move shape";
			if (SocialManager.Instance.application == EnuApplication.Maker3D) {
				message = LanguageManager.Instance.GetTextValue("EditorScreen41");
			}
			Instance.ShowMessageAtTop(message, "edit-rotate");
			return;
		}
		if (shaperTutorialActive && TutorialManager.Instance.needShapeMovement) {
			TutorialManager.Instance.cameraMovementReceived += 2f;
		}
		Vector3 delta = currentMousePos - previousMousePos;
		if (oneSideMovement) {
			delta = SetOneSideMoveDelta(delta);
		}
		// Dividing by the canvas scale converts mouse motion into canvas units, and the step is
		// then capped at length 10. Example: a canvas scale of 2 with mouse delta (60,80,0) gives
		// (30,40,0), which is clamped to (6,8,0).
		delta /= canvas.localScale.x;
		delta = Vector3.ClampMagnitude(delta, 10f);
		if (selectedShapes.Count > 0) {
			if (SocialManager.Instance.application == EnuApplication.Maker3D) {
				// In Maker3D the selection centre is kept within 100 units of the origin. Example:
				// centre (99,0,0) with delta (5,0,0) gives newCenter (104,0,0), clamped to
				// (100,0,0), so the delta becomes (1,0,0).
				Vector3 newCenter = currentSelectionBounds.center + delta;
				Vector3 clampedCenter = Vector3.ClampMagnitude(newCenter, 100f);
				delta = clampedCenter - currentSelectionBounds.center;
			}
			foreach (GameObject go in selectedShapes) {
				ViewShape viewShape = go.GetComponent<ViewShape>();
				// In Gears designs, z movement is removed unless the current action is Extrude.
				if (editCanvasSaveInfo.designType == EnuDesignType.Gears && currentShapeAction != ShapeActionType.Extrude) {
					delta.z = 0f;
				}
				viewShape.Move(delta, currentTime, false, true);
				SnapShapeToBelow(go, false, false, false);
			}
			if (_bendCenter != null) {
				MegaBend bend = selectedShapes[0].GetComponent<MegaBend>();
				if (bend != null) {
					// The bend centre follows the first selected shape, offset by bendCenterOffset
					// and the bend's own Offset.
					_bendCenter.transform.position = selectedShapes[0].transform.position - bendCenterOffset - bend.Offset;
				}
			}
		}
		else if (unselectedObjectsMoving.Count > 0) {
			foreach (GameObject go in unselectedObjectsMoving) {
				// delta is overwritten here, so each later object in the list starts from the
				// clamped delta of the one before it.
				Vector3 newPosition = go.transform.position + delta;
				Vector3 clampedPosition = Vector3.ClampMagnitude(newPosition, 100f);
				delta = clampedPosition - go.transform.position;
				ViewShape viewShape = go.GetComponent<ViewShape>();
				if (editCanvasSaveInfo.designType == EnuDesignType.Gears && currentShapeAction != ShapeActionType.Extrude) {
					delta.z = 0f;
				}
				viewShape.Move(delta, currentTime, false, true);
				viewShape.Selected = true;
				bool snapped = SnapShapeToBelow(go, false, false, false);
				// In Attachment mode, an object that lands on no surface is moved back, so it only
				// moves while over something it can attach to.
				if (!snapped && mode == EnuManipulationMode.Attachment) {
					viewShape.Move(-delta, currentTime, false, true);
				}
			}
		}
		CalculateBounds();
		ActionBegun();
	}

	/// <summary>
	/// Applies a typed dimension value. A label containing "Depth" extrudes to the value; any other
	/// label goes through ScaleShape with desiredSize. Avatar designs are ignored. The active input
	/// field is deselected first.
	/// </summary>
	public void SetDimensionOfSelected(string dimensionLabelName, float value)
	{
		if (UIInput.current != null) {
			UIInput.current.isSelected = false;
		}
		if (editCanvasSaveInfo.designType != EnuDesignType.Avatar) {
			if (dimensionLabelName.Contains("Depth")) {
				ExtrudeShape(Vector3.zero, Vector3.zero, value, null);
			}
			else {
				ScaleShape(Vector3.zero, Vector3.zero, false, false, value, dimensionLabelName, false);
			}
			DimensionsManager.Instance.UpdateNow();
		}
	}

	/// <summary>
	/// The _used flags limit each control's AwardPoints call to once. Clearing them lets each
	/// control award points again.
	/// </summary>
	public void ResetHasUsedBools()
	{
		_usedSnap = false;
		_usedShear = false;
		_usedScale = false;
		_usedRotate = false;
		_usedRaise = false;
		_usedFlip = false;
		_usedExtrude = false;
	}

	/// <summary>
	/// Scales by mouse drag or to a typed size. desiredSize -1 means a drag. The Maker3D path works
	/// on one shape in its local space; the other path scales the whole selection about
	/// selectionActionPivot.
	/// </summary>
	public void ScaleShape(Vector3 currentMousePos, Vector3 previousMousePos, bool keepAspectRatio, bool resizeFromCenter,
		float desiredSize = -1f, string axisLabel = "", bool meshImport = false)
	{
		if (shaperTutorialActive && TutorialManager.Instance.IsScaleShapeLocked()) {
			return;
		}
		if (shaperTutorialActive && TutorialManager.Instance.needShapeScale) {
			TutorialManager.Instance.cameraMovementReceived += 2f;
		}
		else if (TutorialManager.Instance != null && TutorialManager.Instance.inputNeeded == "manipulationDescriptions") {
			TutorialManager.Instance.ToggleTooltip("ScaleIcon");
		}
		if (SocialManager.Instance.application == EnuApplication.Maker3D) {
			if (SocialManager.Instance.m_bIsConnectedToInternet && !_usedScale) {
				_usedScale = true;
				SocialManager.Instance.AwardPoints("used_control_scale", null, false, -1);
			}
			GameObject shape = meshImport ? MeshImporter.Instance.CurrentObject : selectedShapes[0];
			ViewShape viewShape = shape.GetComponent<ViewShape>();
			Bounds bounds = viewShape.meshForCollision.bounds;
			if (viewShape.pinSubtractors.Count > 0) {
				viewShape.gearPinholesVisible = false;
				viewShape.gearMeshUpdated = true;
			}
			// The pivot sits on the +y edge, so y is negated to make motion away from that edge
			// grow the shape.
			Vector3 localDelta = shape.transform.worldToLocalMatrix.MultiplyVector(currentMousePos - previousMousePos);
			localDelta.y = -localDelta.y;
			// The pivot is the top +z corner on the min-x side, or the max-x side when the shape
			// is flipped. The x delta is mirrored for flipped shapes so the drag still grows away
			// from the pivot.
			selectionActionPivot = shape.transform.localToWorldMatrix.MultiplyPoint(new Vector3(
				bounds.center.x + (viewShape.dataModelShape.modelBase.isFlipped ? bounds.extents.x : -bounds.extents.x),
				bounds.center.y + bounds.extents.y,
				bounds.center.z + bounds.extents.z));
			if (viewShape.dataModelShape.modelBase.isFlipped) {
				localDelta.x = -localDelta.x;
			}
			// Proportional mode adds the delta twice. Example: size (2,2,1) with localDelta
			// (0.5,0,0) gives (2.5,2,1), or (3,2,1) when proportional.
			Vector3 newSize = bounds.size + localDelta;
			if (GetOptionScaleProportional()) {
				newSize += localDelta;
			}
			// For a typed size, the shape's position becomes the pivot and one axis is set: Width
			// or any gear sets x, Height sets y, anything else sets z.
			if (desiredSize != -1f) {
				selectionActionPivot = viewShape.dataModelShape.GetPosition(currentTime);
				newSize = bounds.size;
				if (axisLabel.Contains("Width") || viewShape.IsGear) {
					newSize.x = desiredSize;
				}
				else if (axisLabel.Contains("Height")) {
					newSize.y = desiredSize;
				}
				else {
					newSize.z = desiredSize;
				}
			}
			if (SocialManager.Instance.application == EnuApplication.Maker3D) {
				// Only x and y are clamped to the range minimumShapeScale to maximumShapeScale; z
				// is not clamped.
				newSize.x = Mathf.Clamp(newSize.x, minimumShapeScale, maximumShapeScale);
				newSize.y = Mathf.Clamp(newSize.y, minimumShapeScale, maximumShapeScale);
			}
			// The factors are the new size over the old size per axis. Example: (3,2,1) over
			// (2,2,1) gives (1.5,1,1).
			Vector3 scale = new Vector3(newSize.x / bounds.size.x, newSize.y / bounds.size.y, newSize.z / bounds.size.z);
			if (GetOptionScaleProportional()) {
				if (desiredSize != -1f) {
					// Proportional scaling uses one uniform factor: the typed axis's factor, or
					// for drags the factor of whichever of x and y moved more. It is applied about
					// the shape's position.
					float uniformScale = axisLabel.Contains("Width") || viewShape.IsGear ? scale.x : axisLabel.Contains("Height") ? scale.y : scale.z;
					scale = Vector3.one * uniformScale;
				}
				else {
					float dominantScale = Mathf.Abs(localDelta.x) > Mathf.Abs(localDelta.y) ? scale.x : scale.y;
					scale = Vector3.one * dominantScale;
				}
				selectionActionPivot = viewShape.dataModelShape.GetPosition(currentTime);
			}
			viewShape.Scale(selectionActionPivot, scale, true, currentTime);
			// After a typed size, a gear re-checks whether pinholes fit and refreshes them. A
			// non-gear takes meshForDisplay as its collision mesh.
			if (desiredSize != -1f && viewShape.IsGear) {
				viewShape.gearPinholesVisible = viewShape.HasRoomForPinholes();
				if (viewShape.gearPinholesVisible) {
					viewShape.GearPinholeRefresh();
				}
			}
			else if (desiredSize != -1f && !viewShape.IsGear) {
				viewShape.meshForCollision = viewShape.meshForDisplay;
			}
		}
		else {
			Vector3 delta = currentMousePos - previousMousePos;
			Vector3 pivot = selectionActionPivot;
			// An axis grows when the drag points the same way as the pivot-to-centre direction.
			// Example: pivot left of centre with delta.x 3 and width 10 gives width 13 and scale.x
			// 1.3; delta.x -3 gives 7 and 0.7.
			int directionX = currentSelectionBounds.center.x - selectionActionPivot.x >= 0f ? 1 : -1;
			int directionY = currentSelectionBounds.center.y - selectionActionPivot.y >= 0f ? 1 : -1;
			bool growX = Mathf.Approximately(Mathf.Sign(directionX), Mathf.Sign(delta.x));
			bool growY = Mathf.Approximately(Mathf.Sign(directionY), Mathf.Sign(delta.y));
			Vector3 size = currentSelectionBounds.size;
			// Resizing from the centre grows an axis when the mouse moved farther from the centre.
			// The delta is doubled because both sides move.
			if (resizeFromCenter) {
				pivot = currentSelectionBounds.center;
				growX = Mathf.Abs(currentMousePos.x - pivot.x) >= Mathf.Abs(previousMousePos.x - pivot.x);
				growY = Mathf.Abs(currentMousePos.y - pivot.y) >= Mathf.Abs(previousMousePos.y - pivot.y);
				delta.x *= 2f;
				delta.y *= 2f;
			}
			// With aspect kept, the axis that moved less follows the other in proportion to the
			// size. Example: size (4,2) and delta (2,0.5) gives delta.y 1. Mixed grow/shrink
			// cancels the step.
			if (keepAspectRatio) {
				if (growX == growY) {
					if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
						delta.y = delta.x * (size.y / size.x);
					}
					else {
						delta.x = delta.y * (size.x / size.y);
					}
				}
				else {
					delta = Vector3.zero;
				}
			}
			Vector3 newSize = size;
			newSize.x = growX ? newSize.x + Mathf.Abs(delta.x) : newSize.x - Mathf.Abs(delta.x);
			newSize.y = growY ? newSize.y + Mathf.Abs(delta.y) : newSize.y - Mathf.Abs(delta.y);
			// Depth is never scaled on this path.
			Vector3 scale = new Vector3(newSize.x / size.x, newSize.y / size.y, 1f);
			foreach (GameObject go in selectedShapes) {
				ViewShape viewShape = go.GetComponent<ViewShape>();
				viewShape.Scale(pivot, scale, false, currentTime);
			}
		}
		CalculateBounds();
		if (!meshImport) {
			ActionBegun();
		}
	}

	/// <summary>
	/// The parameter shadows the shapes field; only the passed list is checked, about
	/// selectionActionPivot.
	/// </summary>
	public void AssureMinimalShapeSize(List<GameObject> shapes)
	{
		foreach (GameObject go in shapes) {
			ViewShape viewShape = go.GetComponent<ViewShape>();
			viewShape.AssureMinimalSize(selectionActionPivot, currentTime);
		}
		CalculateBounds();
	}

	/// <summary>
	/// Applies a horizontal shear. In Maker3D it uses the local x delta times 0.05 on the first
	/// selected shape, about selectionActionPivot; a local x delta of 4 shears by 0.2. Otherwise it
	/// uses the world x delta on every selected shape, about the selection centre.
	/// </summary>
	public void ShearShape(Vector3 currentMousePos, Vector3 previousMousePos)
	{
		if (shaperTutorialActive && TutorialManager.Instance.IsShearShapeLocked()) {
			return;
		}
		if (shaperTutorialActive && TutorialManager.Instance.needShapeShear) {
			TutorialManager.Instance.cameraMovementReceived += 2f;
		}
		else if (TutorialManager.Instance != null && TutorialManager.Instance.inputNeeded == "manipulationDescriptions") {
			TutorialManager.Instance.ToggleTooltip("ShearIcon");
		}
		if (SocialManager.Instance.application == EnuApplication.Maker3D) {
			if (SocialManager.Instance.m_bIsConnectedToInternet && !_usedShear) {
				_usedShear = true;
				SocialManager.Instance.AwardPoints("used_control_shear", null, false, -1);
			}
			GameObject shape = selectedShapes[0];
			ViewShape viewShape = shape.GetComponent<ViewShape>();
			Vector3 localDelta = shape.transform.worldToLocalMatrix.MultiplyVector(currentMousePos - previousMousePos);
			Vector2 shear = new Vector2(localDelta.x, 0f);
			shear *= 0.05f;
			viewShape.Shear(selectionActionPivot, shear, currentTime);
		}
		else {
			Vector3 delta = currentMousePos - previousMousePos;
			Vector3 center = currentSelectionBounds.center;
			Vector3 size = currentSelectionBounds.size;
			Vector3 newSize = size;
			newSize.x = newSize.x + delta.x;
			newSize.y = newSize.y + delta.y;
			// newSize minus size equals the mouse delta, and the Scale call then zeroes the y
			// component.
			Vector2 shear = new Vector2(newSize.x - size.x, newSize.y - size.y);
			shear.Scale(new Vector2(1f, 0f));
			foreach (GameObject go in selectedShapes) {
				ViewShape viewShape = go.GetComponent<ViewShape>();
				viewShape.Shear(center, shear, currentTime);
			}
		}
		CalculateBounds();
		ActionBegun();
	}

	/// <summary>
	/// Rotates the selection about a pivot by the signed angle the mouse swept around it. Connected
	/// gears that the first gear is not touching turn by the same angle.
	/// </summary>
	public void RotateShape(Vector3 currentMousePos, Vector3 previousMousePos)
	{
		if (shaperTutorialActive && TutorialManager.Instance.IsRotateShapeLocked()) {
			return;
		}
		if (shaperTutorialActive && TutorialManager.Instance.needShapeRotate) {
			TutorialManager.Instance.cameraMovementReceived += 4f;
		}
		else if (TutorialManager.Instance != null && TutorialManager.Instance.inputNeeded == "manipulationDescriptions") {
			TutorialManager.Instance.ToggleTooltip("RotateIcon");
		}
		if (selectedShapes.Count <= 0) {
			return;
		}
		if (SocialManager.Instance.m_bIsConnectedToInternet && !_usedRotate) {
			_usedRotate = true;
			SocialManager.Instance.AwardPoints("used_control_rotate", null, false, -1);
		}
		GameObject firstShape = selectedShapes[0];
		ViewShape firstViewShape = firstShape.GetComponent<ViewShape>();
		// A single shape turns about the centre of the selection bounds' +z face. For several
		// shapes, the pivot is replaced by the centre of their combined bounds, built in the first
		// shape's local space.
		Vector3 pivot = currentSelectionBounds.center + new Vector3(0f, 0f, currentSelectionBounds.extents.z);
		if (selectedShapes.Count > 1) {
			Bounds groupBounds = firstViewShape.meshForDisplay.bounds;
			foreach (GameObject go in selectedShapes) {
				if (go == firstShape) {
					continue;
				}
				Bounds shapeBounds = go.GetComponent<ViewShape>().meshForDisplay.bounds;
				shapeBounds.center = firstShape.transform.worldToLocalMatrix.MultiplyPoint(go.transform.position) - new Vector3(0f, 0f, shapeBounds.extents.z);
				groupBounds.Encapsulate(shapeBounds);
			}
			pivot = firstShape.transform.localToWorldMatrix.MultiplyPoint(groupBounds.center);
		}
		Vector3 fromDirection = previousMousePos - pivot;
		Vector3 toDirection = currentMousePos - pivot;
		float angle = Vector3.Angle(fromDirection, toDirection);
		// The sign comes from the side of fromDirection that toDirection lies on. Example: from
		// (1,0,0) with forward (0,0,1) gives side (0,-1,0); to (0,1,0) has dot -1, so the angle is
		// -90.
		Vector3 side = Vector3.Cross(fromDirection, firstShape.transform.forward);
		if (Vector3.Dot(toDirection, side) < 0f) {
			angle = -angle;
		}
		foreach (GameObject go in selectedShapes) {
			ViewShape viewShape = go.GetComponent<ViewShape>();
			viewShape.Rotate(pivot, angle, currentTime);
		}
		if (firstViewShape.IsGear) {
			foreach (ViewShape connected in firstViewShape.connectedShapes) {
				if (firstViewShape.IsGear && connected.IsGear && !firstViewShape._gearGen.gear.isTouching(connected._gearGen.gear)) {
					Bounds gearBounds = firstViewShape.meshForCollision.bounds;
					// The point is the +z face centre of the first gear's collision bounds, taken
					// in the connected gear's local space.
					Vector3 gearCenter = connected.transform.localToWorldMatrix.MultiplyPoint(gearBounds.center + new Vector3(0f, 0f, gearBounds.extents.z));
					connected.Rotate(gearCenter, angle, currentTime);
				}
			}
		}
		CalculateBounds();
		ActionBegun();
	}
	#endregion
}
