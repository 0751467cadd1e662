/*
 * Implements the 3D manipulation gestures of the shape editor: extruding along a shape's local
 * depth axis, raising it, dropping it onto the shapes beneath it or the plane z = 0, rotating a
 * shape, imported object or avatar bone, and clearing 3D rotation. Drag gestures convert the
 * world-space mouse delta into the shape's local frame and keep only its z component, then apply
 * the change through ViewShape at currentTime. Gestures either call ActionBegun, which marks a
 * change and re-evaluates CSG shapes, or set anyActionMade directly. ActionComplete closes a
 * gesture: it resets the current action, stamps the save info and finishes CSG and gear updates.
 * IsMouseInSelectedBound tests whether a pointer lies inside the padded selection or the 3D handle
 * box.
 */
using DataModel;
using static DataModelSerializer;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class ShapeManager : MonoBehaviour
{
	/// <summary>
	/// Changes the depth of the first selected shape, or of joinedShape when this call is the
	/// recursive one. A forcedZDimension of -1 means the depth follows the mouse drag; any other
	/// value is a target depth. Cubes and gears go through ViewShape.Extrude, while every other
	/// mesh is scaled along its local z axis.
	/// </summary>
	public void ExtrudeShape(Vector3 currentMousePos, Vector3 previousMousePos, float forcedZDimension = -1f, GameObject joinedShape = null)
	{
		if (this.shaperTutorialActive)
		{
			// While the shaper tutorial is active and extrusion is locked, nothing is changed and
			// no points are awarded.
			if (TutorialManager.Instance.IsExtrudeShapeLocked())
			{
				return;
			}
			if (TutorialManager.Instance.needShapeExtrude)
			{
				TutorialManager.Instance.cameraMovementReceived += 3f;
			}
		}
		else if (TutorialManager.Instance.inputNeeded == "manipulationDescriptions")
		{
			TutorialManager.Instance.ToggleTooltip("ExtrudeIcon");
		}
		// _usedExtrude stays true once set, so these points are requested at most once per manager
		// instance, and only while online.
		if (SocialManager.Instance.m_bIsConnectedToInternet && !this._usedExtrude)
		{
			this._usedExtrude = true;
			SocialManager.Instance.AwardPoints("used_control_extrude", null, false, -1);
		}
		GameObject shapeObject = (joinedShape != null) ? joinedShape : this.selectedShapes[0];
		ViewShape shapeView = shapeObject.GetComponent<ViewShape>();
		// Only the local z part of the drag survives. For example, on an unrotated shape a world
		// drag of (1, 2, 3) becomes (0, 0, 3).
		Vector3 delta = shapeObject.transform.worldToLocalMatrix.MultiplyVector(currentMousePos - previousMousePos);
		delta.x = 0f;
		delta.y = 0f;
		DataModelMesh meshData = MeshManager.Instance.GetMeshData(shapeView.dataModelShape.modelBase.meshUID);
		// The joined shape is looked up only on the top-level call; on the recursive call
		// viewShape is null, so the recursion goes one level deep.
		ViewShape viewShape = (joinedShape == null) ? shapeView.GetJoinedShape() : null;
		ConnectingRod connectingRod = (viewShape == null) ? null : GearsManager.Instance.GetShapesConnectingRod(shapeView, viewShape, ConnectingRod.ConnectionType.hingedRod);
		// Pinholes are hidden during the gesture; ActionComplete rebuilds them after an Extrude if
		// HasRoomForPinholes allows it.
		if (shapeView.GetMeshInfo().meshType == MeshType.Gear)
		{
			shapeView.gearPinholesVisible = false;
			shapeView.gearMeshUpdated = true;
		}
		if (viewShape != null)
		{
			if (viewShape.IsGear)
			{
				viewShape._gearGen.gear.GetComponent<ViewShape>().gearPinholesVisible = false;
				viewShape._gearGen.gear.GetComponent<ViewShape>().gearMeshUpdated = true;
			}
			if (connectingRod != null)
			{
				// The rod's joints are removed before the resize; ActionComplete adds hinge joints
				// back after an Extrude when the rod is hinged.
				connectingRod.RemoveAllConfigJoints(false);
				connectingRod.RefreshHeight();
			}
		}
		if (meshData.meshType == MeshType.Cube || meshData.meshType == MeshType.Gear)
		{
			// A forced depth becomes a delta in which a positive value thins the shape. For a cube
			// whose scale.z is 500, the current depth is 500 / 50 = 10, so a forced depth of 6
			// gives delta.z = 4. For a gear 10 thick, a forced depth of 6 also gives 4.
			if (forcedZDimension != -1f)
			{
				if (meshData.meshType == MeshType.Gear)
				{
					delta.z = shapeView._gearGen.thickness - forcedZDimension;
				}
				else
				{
					delta.z = -(forcedZDimension - shapeView.dataModelShape.GetScale(this.currentTime).z / 50f);
				}
			}
			// delta.z is replaced by the value Extrude returns. The shape is then shifted by half
			// of that value along its local depth axis, converted back to world space.
			delta.z = shapeView.Extrude(delta.z, this.currentTime);
			Vector3 moveOffset = shapeObject.transform.localToWorldMatrix.MultiplyVector(0.5f * delta);
			shapeView.Move(moveOffset, this.currentTime, true, true);
			// The joined shape gets the same mouse data, so both bodies change together, but only
			// when this shape actually changed.
			if (viewShape != null && delta.z != 0f)
			{
				this.ExtrudeShape(currentMousePos, previousMousePos, forcedZDimension, viewShape.gameObject);
			}
			if (connectingRod)
			{
				connectingRod.RefreshPins();
			}
			// A forced gear resize finishes the action right away. Because the action type is
			// Extrude, ActionComplete refreshes the tooth count and the pinholes.
			if (forcedZDimension != -1f && shapeView.IsGear)
			{
				this.currentShapeAction = ShapeManager.ShapeActionType.Extrude;
				this.ActionComplete();
			}
		}
		else
		{
			Bounds bounds = shapeView.meshForDisplay.bounds;
			float depth = bounds.size.z;
			// Scale factor example: depth 10 and delta.z 2 give (10 - 2) / 10 = 0.8; a forced
			// depth of 6 gives 6 / 10 = 0.6.
			float scaleFactor = (forcedZDimension != -1f) ? (forcedZDimension / depth) : ((depth - delta.z) / depth);
			// Gears designs take their thickness limits from GearsManager instead of the manager's
			// own shape height limits.
			float minHeight = (this.editCanvasSaveInfo.designType != EnuDesignType.Gears) ? this.minimumShapeHeight : GearsManager.Instance.minimumGearThickness;
			float maxHeight = (this.editCanvasSaveInfo.designType != EnuDesignType.Gears) ? this.maximumShapeHeight : GearsManager.Instance.maximumGearThickness;
			// The result is clamped to the limits. With depth 10, a minimum of 2 and a factor of
			// 0.1, the depth would be 1, so the factor becomes 2 / 10 = 0.2.
			if (depth * scaleFactor < minHeight)
			{
				scaleFactor = minHeight / depth;
			}
			if (depth * scaleFactor > maxHeight)
			{
				scaleFactor = maxHeight / depth;
			}
			// The pivot is the centre of the face at the local +z extent. Scaling about it keeps
			// that face in place while the opposite face moves.
			Vector3 localOrigin = shapeObject.transform.localToWorldMatrix.MultiplyPoint(bounds.center + new Vector3(0f, 0f, bounds.extents.z));
			shapeView.Scale(localOrigin, new Vector3(1f, 1f, scaleFactor), true, this.currentTime);
			if (forcedZDimension != -1f && !shapeView.IsGear)
			{
				// After a forced resize of a non-gear, collisions use the display mesh.
				shapeView.meshForCollision = shapeView.meshForDisplay;
			}
			if (viewShape != null)
			{
				this.ExtrudeShape(currentMousePos, previousMousePos, forcedZDimension, viewShape.gameObject);
			}
			if (connectingRod)
			{
				connectingRod.RefreshPins();
			}
		}
		// These run on every call, the recursive one included, so ActionBegun can run twice for a
		// joined pair.
		this.CalculateBounds();
		this.ActionBegun();
	}

	/// <summary>
	/// Moves the first selected shape along its local depth axis by the full z part of the drag.
	/// Gears designs ignore it, and a locked tutorial step blocks it.
	/// </summary>
	public void RaiseShape(Vector3 currentMousePos, Vector3 previousMousePos)
	{
		if (this.GetDesign().designType == EnuDesignType.Gears)
		{
			return;
		}
		if (this.shaperTutorialActive)
		{
			if (TutorialManager.Instance.IsRaiseShapeLocked())
			{
				return;
			}
			if (TutorialManager.Instance.needShapeRaise)
			{
				TutorialManager.Instance.cameraMovementReceived += 5f;
			}
		}
		else if (TutorialManager.Instance.inputNeeded == "manipulationDescriptions")
		{
			TutorialManager.Instance.ToggleTooltip("RaiseIcon");
		}
		if (SocialManager.Instance.m_bIsConnectedToInternet && !this._usedRaise)
		{
			this._usedRaise = true;
			SocialManager.Instance.AwardPoints("used_control_raise", null, false, -1);
		}
		GameObject shapeObject = this.selectedShapes[0];
		ViewShape shapeView = shapeObject.GetComponent<ViewShape>();
		Vector3 delta = shapeObject.transform.worldToLocalMatrix.MultiplyVector(currentMousePos - previousMousePos);
		delta.x = 0f;
		delta.y = 0f;
		Vector3 moveOffset = shapeObject.transform.localToWorldMatrix.MultiplyVector(delta);
		shapeView.Move(moveOffset, this.currentTime, false, true);
		this.CalculateBounds();
		this.ActionBegun();
	}

	/// <summary>
	/// Drops the first selected shape along its forward axis. With stackOnShapes, the face at its
	/// local +z extent lands on the nearest other shape hit along that axis; otherwise it lands on
	/// the plane z = 0 at the same x and y.
	/// </summary>
	public void ResetRaise(bool stackOnShapes = true)
	{
		if (this.GetDesign().designType == EnuDesignType.Gears)
		{
			return;
		}
		GameObject shapeObject = this.selectedShapes[0];
		ViewShape shapeView = shapeObject.GetComponent<ViewShape>();
		Bounds bounds = shapeView.meshForDisplay.bounds;
		Vector3 bottomPoint = shapeObject.transform.localToWorldMatrix.MultiplyPoint(bounds.center + new Vector3(0f, 0f, bounds.extents.z));
		bool hitFound = false;
		Vector3 targetPoint = Vector3.zero;
		if (stackOnShapes)
		{
			// Only colliders on the Shapes layer are hit.
			int mask = 1 << LayerMask.NameToLayer("Shapes");
			// The ray starts 100 units behind the face, so its first hits can be the shape itself.
			Ray ray = new Ray(bottomPoint - 100f * shapeObject.transform.forward, shapeObject.transform.forward);
			RaycastHit raycastHit;
			if (Physics.Raycast(ray, out raycastHit, float.PositiveInfinity, mask))
			{
				hitFound = true;
				// Hits on the shape itself or on any of its descendants are skipped. The ray
				// restarts surfaceThicknessThreshold past each such hit. If nothing else is found,
				// hitFound ends false and the shape is not moved.
				while (hitFound && (raycastHit.collider.gameObject == shapeObject || this.ShapeHasParent(raycastHit.collider.gameObject, shapeObject)))
				{
					ray.origin = raycastHit.point + this.surfaceThicknessThreshold * shapeObject.transform.forward;
					hitFound = Physics.Raycast(ray, out raycastHit, float.PositiveInfinity, mask);
				}
				targetPoint = raycastHit.point;
			}
		}
		else
		{
			hitFound = true;
			targetPoint = new Vector3(bottomPoint.x, bottomPoint.y, 0f);
		}
		if (hitFound)
		{
			// Moving by the difference puts the face point exactly on the target point.
			shapeView.Move(targetPoint - bottomPoint, this.currentTime, true, true);
		}
		this.CalculateBounds();
		this.anyActionMade = true;
	}

	/// <summary>
	/// Returns true when parent is an ancestor of shapeToTest at any depth, by following
	/// parentShapeID through the shapes list recursively. It returns false if either object lacks a
	/// ViewShape, if a shape in the chain has no parent (-1), or if a parent ID matches no other
	/// shape. If several shapes share an ID, the first match is used.
	/// </summary>
	public bool ShapeHasParent(GameObject shapeToTest, GameObject parent)
	{
		ViewShape childView = shapeToTest.GetComponent<ViewShape>();
		ViewShape parentView = parent.GetComponent<ViewShape>();
		if (childView != null && parentView != null)
		{
			if (childView.dataModelShape.modelBase.parentShapeID == -1)
			{
				return false;
			}
			if (childView.dataModelShape.modelBase.parentShapeID == parentView.dataModelShape.modelBase.shapeID)
			{
				return true;
			}
			foreach (GameObject current in this.shapes)
			{
				ViewShape otherView = current.GetComponent<ViewShape>();
				if (current != shapeToTest && childView.dataModelShape.modelBase.parentShapeID == otherView.dataModelShape.modelBase.shapeID)
				{
					return this.ShapeHasParent(current, parent);
				}
			}
		}
		return false;
	}

	public void RotateShape3D(Vector3 currentMousePos, Vector3 previousMousePos, Vector3 allowedAxes, bool useCameraAxis)
	{
		if (TutorialManager.Instance != null && TutorialManager.Instance.inputNeeded == "manipulationDescriptions")
		{
			TutorialManager.Instance.ToggleTooltip("Rotate3DIcon");
		}
		bool isImporting = MeshImporter.Instance.panel.activeSelf && MeshImporter.Instance.CurrentObject != null;
		bool isPosingAvatar = !isImporting && this.editCanvasSaveInfo.designType == EnuDesignType.Avatar;
		// Picks the target in priority order: the importer's object while its panel is open, then
		// the posed bone in Avatar designs, then the first selected shape. With none of these, a
		// warning is logged and nothing rotates.
		GameObject target = (!isImporting) ? ((!isPosingAvatar) ? ((this.selectedShapes.Count <= 0) ? null : this.selectedShapes[0]) : Controller.Instance.characterPoser.CurrentBone) : MeshImporter.Instance.CurrentObject;
		if (target == null)
		{
			Debug.LogWarning("Null shape in RotateShape3D");
			return;
		}
		ViewShape viewShape = (!isPosingAvatar) ? target.GetComponent<ViewShape>() : null;
		// Shapes and imported objects pivot on the world centre of their display-mesh bounds;
		// bones pivot on their own position.
		Vector3 pivot = (!isPosingAvatar) ? target.transform.localToWorldMatrix.MultiplyPoint(viewShape.meshForDisplay.bounds.center) : target.transform.position;
		Vector3 currentOffset = currentMousePos - pivot;
		Vector3 previousOffset = previousMousePos - pivot;
		// Vector3.Angle is unsigned; the sign is set further down.
		float angle = Vector3.Angle(previousOffset, currentOffset);
		Quaternion rotation = Quaternion.identity;
		// When several axes are allowed, for example (1, 1, 0) with a squared length of 2, one
		// axis is chosen. It is right when the camera's forward lines up more with the target's
		// right than with its up; otherwise it is Vector3.forward.
		if (allowedAxes.sqrMagnitude > 1f)
		{
			float rightDot = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, target.transform.right);
			float upDot = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, target.transform.up);
			if (Mathf.Abs(rightDot) > Mathf.Abs(upDot))
			{
				allowedAxes = Vector3.right;
			}
			else
			{
				allowedAxes = Vector3.forward;
			}
		}
		Vector3 axis;
		// Axis mapping: x gives transform.right, y gives transform.forward, and anything else
		// gives transform.up. A collapsed Vector3.forward therefore rotates about up.
		if (allowedAxes.x == 1f)
		{
			axis = target.transform.right;
		}
		else if (allowedAxes.y == 1f)
		{
			axis = target.transform.forward;
		}
		else
		{
			axis = target.transform.up;
		}
		// The angle is negated when the current offset lies on the negative side of the plane
		// spanned by the previous offset and the axis.
		Vector3 rotationNormal = Vector3.Cross(previousOffset, -axis);
		if (Vector3.Dot(currentOffset, rotationNormal) < 0f)
		{
			angle = -angle;
		}
		Vector3 viewDirection = (pivot - ((!isImporting) ? ReferenceManagerSplash.Instance.editorShapesCamera.transform.position : MeshImporter.Instance.modelCamera.transform.position)).normalized;
		float axisDot = Vector3.Dot(axis, viewDirection);
		float axisAlignment = Mathf.Abs(axisDot);
		// When the axis is more than about 25.8 degrees (acos 0.9) away from the view direction,
		// the angle comes from the drag projected onto axis × view instead. 60 units of drag give
		// -180 degrees, so a drag of 10 gives -30. The debug rays show for 2 seconds in the
		// editor.
		if (axisAlignment < 0.9f)
		{
			Vector3 dragAxis = Vector3.Cross(axis, viewDirection);
			float dragAmount = Vector3.Dot(dragAxis, currentMousePos - previousMousePos);
			float dragScale = 60f;
			float dragAngle = -180f * dragAmount / dragScale;
			angle = dragAngle;
			Debug.DrawRay(pivot, 10f * axis, Color.blue, 2f);
			Debug.DrawRay(pivot, 10f * dragAxis, Color.cyan, 2f);
			Debug.DrawLine(previousMousePos, currentMousePos, Color.green, 2f);
			Debug.DrawRay(pivot, rotationNormal, Color.black, 2f);
		}
		// The importer snaps the rotation. Drag accumulates in currentRotationDrag and is rounded
		// to the nearest multiple of rotationSnapIncrement. With an increment of 15, an
		// accumulated 8 rounds to 15; if that differs from previousAngleIncrement, it is stored
		// and the accumulator restarts at 0. The snapped value is then the applied angle.
		if (MeshImporter.Instance.AcceptingRotation)
		{
			MeshImporter.Instance.currentRotationDrag += angle;
			int snappedAngle = (int)Mathf.Round(MeshImporter.Instance.currentRotationDrag / MeshImporter.Instance.rotationSnapIncrement) * MeshImporter.Instance.rotationSnapIncrement;
			if (snappedAngle != MeshImporter.Instance.previousAngleIncrement)
			{
				MeshImporter.Instance.previousAngleIncrement = snappedAngle;
				MeshImporter.Instance.currentRotationDrag = 0f;
			}
			angle = (float)snappedAngle;
			if (angle != 0f)
			{
				MeshImporter.Instance.ShowSnapRotation(allowedAxes, (int)(-(int)angle));
			}
		}
		rotation = Quaternion.AngleAxis(angle, axis);
		if (isPosingAvatar)
		{
			GameObject currentBone = Controller.Instance.characterPoser.CurrentBone;
			// Pre-multiplying applies the rotation in world space about the chosen axis.
			Quaternion boneRotation = rotation * currentBone.transform.rotation;
			currentBone.transform.rotation = boneRotation;
			Controller.Instance.characterPoser.isPosed = true;
			Controller.Instance.characterPoser.needsBoneRotationUpdate = true;
			// Posing points are requested at most once every 3 minutes of local clock time, and
			// only while online.
			if (SocialManager.Instance.m_bIsConnectedToInternet && DateTime.Now > Controller.Instance.characterPoser.lastHasPosedDailyCheck.AddMinutes(3.0))
			{
				Controller.Instance.characterPoser.lastHasPosedDailyCheck = DateTime.Now;
				SocialManager.Instance.AwardPoints("pose_character", null, false, -1);
			}
		}
		else
		{
			// Outside the importer, the selection bounds are recalculated after the rotation.
			viewShape.Rotate3D(pivot, rotation, this.currentTime);
			if (!isImporting)
			{
				this.CalculateBounds();
			}
		}
		if (!isImporting)
		{
			this.anyActionMade = true;
		}
	}

	/// <summary>
	/// Clears a shape's 3D tilt. It drops the snap rotation and restores the local rotation to the
	/// keyframed angle about -forward. Children are turned by the same delta, and the shape is then
	/// moved so that the centre of its collision bounds stays where it was.
	/// </summary>
	public void Reset3DRotation(GameObject shape)
	{
		ViewShape shapeView = shape.GetComponent<ViewShape>();
		Bounds bounds = shapeView.meshForCollision.bounds;
		Vector3 position = shape.transform.position;
		Vector3 center = shape.transform.localToWorldMatrix.MultiplyPoint(bounds.center);
		shapeView.dataModelShape.SetSnapRotation(Quaternion.identity, this.currentTime);
		Quaternion previousRotation = shapeView.transform.rotation;
		float angle = shapeView.dataModelShape.GetRotation(this.currentTime);
		shapeView.transform.localRotation = Quaternion.AngleAxis(angle, -Vector3.forward);
		Quaternion rotationDelta = shapeView.transform.rotation * Quaternion.Inverse(previousRotation);
		shapeView.RotateAllChildShapes(shapeView.transform.position, rotationDelta, this.currentTime);
		// Example: a centre offset of (1, 0, 0) and a 90 degree turn about z give a rotated offset
		// of (0, 1, 0), so the move is (1, -1, 0). That puts the centre back at position + (1, 0,
		// 0).
		Vector3 centerOffset = center - position;
		Vector3 rotatedOffset = rotationDelta * centerOffset;
		Vector3 moveOffset = centerOffset - rotatedOffset;
		shapeView.Move(moveOffset, this.currentTime, true, true);
		this.CalculateBounds();
		this.anyActionMade = true;
	}

	/// <summary>
	/// Marks a change and powers the machine off in Gears designs. It then re-enables the renderer
	/// of every non-gear shape. CSG shapes are re-evaluated live unless the current action is
	/// Rotate.
	/// </summary>
	public void ActionBegun()
	{
		this.anyActionMade = true;
		if (this.GetDesign().designType == EnuDesignType.Gears)
		{
			GearsManager.Instance.ToggleMachinePower(false, true, true);
		}
		bool evaluateCSG = this.currentShapeAction != ShapeManager.ShapeActionType.Rotate;
		foreach (GameObject shape in ShapeManager.Instance.shapes)
		{
			ViewShape shapeView = shape.GetComponent<ViewShape>();
			if (!shapeView.IsGear)
			{
				shapeView.GetComponent<Renderer>().enabled = true;
				if (shapeView.dataModelShape.GetCSGType() != ModifierType.None && evaluateCSG)
				{
					shapeView.EvaluateShape(this.currentTime);
				}
			}
		}
	}

	public bool ActionComplete()
	{
		// The finished action and its target are captured before currentShapeAction is reset to
		// None. The target is the first selected shape, else the first unselected moving object,
		// else null.
		ShapeManager.ShapeActionType completedAction = this.currentShapeAction;
		GameObject actionTarget = (this.selectedShapes.Count <= 0) ? ((this.unselectedObjectsMoving.Count <= 0) ? null : this.unselectedObjectsMoving[0]) : this.selectedShapes[0];
		this.currentShapeAction = ShapeManager.ShapeActionType.None;
		foreach (GameObject current in this.unselectedObjectsMoving)
		{
			if (current != null)
			{
				ViewShape movingView = current.GetComponent<ViewShape>();
				movingView.Selected = false;
			}
		}
		// Objects moved without being selected are deselected and forgotten.
		this.unselectedObjectsMoving.Clear();
		// lastChange is stamped only when a gesture actually changed something.
		if (this.anyActionMade)
		{
			this.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
		}
		this.anyActionMade = false;
		// These design types reset CSG state. The first pass clears mergedByCSG and re-enables
		// renderers on every non-gear shape before the second pass evaluates anything. Outside
		// Gears designs, every CSG shape is marked pending. All non-gear designs return true here,
		// Gears designs continue to the gear phase below, and all other design types return false.
		if (this.editCanvasSaveInfo.designType == EnuDesignType.Maker3D || this.editCanvasSaveInfo.designType == EnuDesignType.Shaper || this.editCanvasSaveInfo.designType == EnuDesignType.ToyDesigner || this.editCanvasSaveInfo.designType == EnuDesignType.Gears)
		{
			bool isGearsDesign = this.editCanvasSaveInfo.designType == EnuDesignType.Gears;
			foreach (GameObject shape in ShapeManager.Instance.shapes)
			{
				if (shape != null)
				{
					ViewShape shapeView = shape.GetComponent<ViewShape>();
					if (!shapeView.IsGear)
					{
						shapeView.mergedByCSG = ModifierType.None;
						shapeView.GetComponent<Renderer>().enabled = true;
					}
				}
			}
			foreach (GameObject shape in ShapeManager.Instance.shapes)
			{
				if (shape != null)
				{
					ViewShape shapeView = shape.GetComponent<ViewShape>();
					if (!shapeView.IsGear)
					{
						if (shapeView.dataModelShape.GetCSGType() != ModifierType.None && !isGearsDesign)
						{
							shapeView.evaluationPending = true;
						}
						bool isStlMaker = SocialManager.Instance.isImageMaker && SocialManager.Instance.productCreatorType == EnuProductType.STLFile;
						if (shapeView.evaluationPending)
						{
							if (!isGearsDesign || isStlMaker)
							{
								this.ShowLoadingIndicator(false);
							}
							shapeView.EvaluateShape(this.currentTime);
						}
					}
				}
			}
			this.EvaluateMode();
			if (!isGearsDesign)
			{
				return true;
			}
		}
		if (this.editCanvasSaveInfo.designType == EnuDesignType.Gears)
		{
			if (GearsManager.Instance.restoreMachinePower)
			{
				GearsManager.Instance.ToggleMachinePower(true, false, false);
			}
			// Moves always update power flow. Scale, Extrude and AdjustGear rebuild the gear;
			// custom gears also rebuild while alignment is in progress.
			bool updatePowerFlow = completedAction == ShapeManager.ShapeActionType.Move;
			bool refreshGear = completedAction == ShapeManager.ShapeActionType.Scale || completedAction == ShapeManager.ShapeActionType.Extrude || completedAction == ShapeManager.ShapeActionType.AdjustGear;
			if (actionTarget != null)
			{
				ViewShape targetView = actionTarget.GetComponent<ViewShape>();
				// All gear and joined-shape follow-up is skipped unless the target has pin
				// subtractors.
				if (targetView.pinSubtractors.Count > 0)
				{
					if (targetView.IsGear)
					{
						if (!refreshGear && targetView.dataModelMesh.meshName.Contains("custom"))
						{
							refreshGear = targetView.aligningGearInProgress;
						}
						if (refreshGear)
						{
							// toothCountBeforeMove uses -1 to mean "not recorded". After a Move
							// that changed the tooth count of a gear with no connected shapes, the
							// recorded count is restored. The record is then cleared.
							if (completedAction == ShapeManager.ShapeActionType.Move && targetView.dataModelShape.modelBase.toothCount != targetView._gearGen.gear.toothCountBeforeMove && targetView._gearGen.gear.toothCountBeforeMove != -1 && targetView.connectedShapes.Count == 0)
							{
								targetView.dataModelShape.modelBase.toothCount = targetView._gearGen.gear.toothCountBeforeMove;
							}
							targetView._gearGen.gear.toothCountBeforeMove = -1;
							targetView.GearToothCountRefresh();
							// Pinholes are rebuilt only when the gear has room for them.
							targetView.gearPinholesVisible = targetView.HasRoomForPinholes();
							if (targetView.gearPinholesVisible)
							{
								targetView.GearPinholeRefresh();
							}
						}
						if (targetView.aligningGearInProgress)
						{
							GearsManager.Instance.ProcessViewShapeUpdates(targetView, true, true);
						}
						targetView.aligningGearInProgress = false;
						if (targetView.gearPinholesVisible)
						{
							foreach (GameObject pinSubtractor in targetView.pinSubtractors)
							{
								if (pinSubtractor != null)
								{
									pinSubtractor.GetComponent<Collider>().enabled = false;
									pinSubtractor.GetComponent<Collider>().enabled = true;
								}
							}
						}
						// If scaling left the gear no longer touching its connected gear, the
						// connection is dropped and power flow is recomputed.
						if (completedAction == ShapeManager.ShapeActionType.Scale)
						{
							ViewShape gearConnectedToThisGear = GearsManager.Instance.GetGearConnectedToThisGear(targetView._gearGen.gear);
							if (gearConnectedToThisGear != null && !targetView._gearGen.gear.isTouching(gearConnectedToThisGear._gearGen.gear))
							{
								GearsManager.Instance.SetShapesConnectedState(false, targetView, gearConnectedToThisGear, false, ConnectingRod.ConnectionType.baseRod, null, null);
								updatePowerFlow = true;
							}
						}
					}
					// Follow-up for the shape joined to the target.
					if (completedAction == ShapeManager.ShapeActionType.Extrude || completedAction == ShapeManager.ShapeActionType.Move)
					{
						ViewShape joinedShape = targetView.GetJoinedShape();
						if (joinedShape != null)
						{
							// After an Extrude, the joined gear is regenerated and its pinholes
							// are rebuilt when they fit.
							if (joinedShape.IsGear && completedAction == ShapeManager.ShapeActionType.Extrude)
							{
								joinedShape._gearGen.ggp.GenerateGear(joinedShape._gearGen);
								joinedShape.gearPinholesVisible = joinedShape.HasRoomForPinholes();
								if (joinedShape.gearPinholesVisible)
								{
									joinedShape.GearPinholeRefresh();
									foreach (GameObject joinedPinSubtractor in joinedShape.pinSubtractors)
									{
										if (joinedPinSubtractor != null)
										{
											joinedPinSubtractor.GetComponent<Collider>().enabled = false;
											joinedPinSubtractor.GetComponent<Collider>().enabled = true;
										}
									}
								}
							}
							ConnectingRod connectingRod = GearsManager.Instance.GetShapesConnectingRod(targetView, joinedShape, ConnectingRod.ConnectionType.hingedRod);
							// After an Extrude, the hinged rod is preferred and the joining rod is
							// the fallback. Its height is refreshed, and hinge joints are added
							// back only for a hinged rod.
							if (completedAction == ShapeManager.ShapeActionType.Extrude)
							{
								if (connectingRod == null)
								{
									connectingRod = GearsManager.Instance.GetShapesConnectingRod(targetView, joinedShape, ConnectingRod.ConnectionType.joiningRod);
								}
								if (connectingRod != null)
								{
									connectingRod.RefreshHeight();
								}
								if (connectingRod != null && connectingRod.connectionType == ConnectingRod.ConnectionType.hingedRod)
								{
									connectingRod.AddHingeJoints(false);
								}
							}
							else if (connectingRod != null)
							{
								// After a Move, the first non-gear end of the hinged rod that is
								// not the target gets its updates processed.
								if (connectingRod.viewOne != targetView && !connectingRod.viewOne.IsGear)
								{
									GearsManager.Instance.ProcessViewShapeUpdates(connectingRod.viewOne, true, true);
								}
								else if (connectingRod.viewTwo != targetView && !connectingRod.viewTwo.IsGear)
								{
									GearsManager.Instance.ProcessViewShapeUpdates(connectingRod.viewTwo, true, true);
								}
							}
						}
					}
				}
			}
			if (updatePowerFlow)
			{
				GearsManager.Instance.UpdatePowerFlow(false, true);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Lazily evaluates the manipulation mode, then hit-tests the pointer against the current
	/// selection. Modes other than Normal, Attachment and ThirdDimension always return false.
	/// </summary>
	public bool IsMouseInSelectedBound(Vector3 mousePos)
	{
		if (this.mode == ShapeManager.EnuManipulationMode.NotSet)
		{
			this.EvaluateMode();
		}
		if (this.mode == ShapeManager.EnuManipulationMode.Normal || this.mode == ShapeManager.EnuManipulationMode.Attachment)
		{
			if (SocialManager.Instance.application == EnuApplication.Maker3D)
			{
				if (this.selectedShapes.Count > 0)
				{
					// For a single Maker3D selection, the test runs in the shape's local space
					// against its collision bounds. Those bounds are widened by paddingMaker3D on
					// each side, hence the factor of 2. Larger selections use the world selection
					// bounds without padding.
					if (this.selectedShapes.Count == 1)
					{
						GameObject shapeObject = this.selectedShapes[0];
						ViewShape shapeView = shapeObject.GetComponent<ViewShape>();
						Bounds bounds = shapeView.meshForCollision.bounds;
						Vector3 padding = Vector3.one * this.paddingMaker3D * 2f;
						Bounds paddedBounds = new Bounds(bounds.center, bounds.size + padding);
						Vector3 localMouse = shapeObject.transform.worldToLocalMatrix.MultiplyPoint(mousePos);
						Vector3 point = new Vector3(localMouse.x, localMouse.y, localMouse.z);
						if (paddedBounds.Contains(point))
						{
							return true;
						}
					}
					else if (this.currentSelectionBounds.Contains(mousePos))
					{
						return true;
					}
				}
			}
			else
			{
				// Other applications pad only x and y, and they test with z set to the bounds
				// centre, so depth never rules a point out.
				Vector2 padding2D = Vector2.one * this.paddingNormal * 2f;
				Bounds selectionBounds = new Bounds(this.currentSelectionBounds.center, new Vector3(this.currentSelectionBounds.size.x + padding2D.x, this.currentSelectionBounds.size.y + padding2D.y, this.currentSelectionBounds.size.z));
				Vector3 point = new Vector3(mousePos.x, mousePos.y, currentSelectionBounds.center.z);
				if (selectionBounds.Contains(point))
				{
					return true;
				}
			}
		}
		else if (this.mode == ShapeManager.EnuManipulationMode.ThirdDimension)
		{
			// In ThirdDimension mode, the box spans from the rotate handle to a corner placed
			// maximumShapeHeight behind the shear handle, along the selection's back direction.
			Vector3 rotatePosition = this._rotate.transform.position;
			Vector3 shearPosition = this._shear.transform.position;
			Vector3 backDirection = this.currentSelectionRotation * Vector3.back;
			Vector3 corner = shearPosition + backDirection * this.maximumShapeHeight;
			Vector3 size = rotatePosition - corner;
			Vector3 center = corner + size * 0.5f;
			Bounds handleBounds = new Bounds(center, size);
			Vector3 point = new Vector3(mousePos.x, mousePos.y, mousePos.z);
			if (handleBounds.Contains(point))
			{
				return true;
			}
		}
		return false;
	}
}
