/*
 * Part of ShapeManager that picks the editor's manipulation mode and draws the helpers for it,
 * plus a small ShapePackObject card behaviour. EvaluateMode chooses Attachment, Normal or
 * ThirdDimension from the design type, the _modes list and the camera's angle to the first
 * selected shape or the voxel origin. It then hides controls, recalculates bounds and sets camera
 * pitch limits. Create3DBoxBorder builds a box from four control buttons' positions and passes
 * point pairs to DrawLines, which creates or updates camera-facing Vectrosity lines.
 * ShapePackObject flips a card with iTween and swaps its front texture partway through.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using BabylonExport.Entities;
using Vectrosity;

public partial class ShapeManager : MonoBehaviour 
{
	public enum ShapeActionType
	{
		None,
		Move,
		Scale,
		Shear,
		Rotate,
		Extrude,
		Raise,
		Rotate3D,
		Rotate3Dx,
		Rotate3Dy,
		Rotate3Dz,
		Rotate3Dfree,
		CameraOrbit,
		CameraPan,
		CameraZoom,
		BendCenter,
		Loading, 
		AdjustGear,
		DrawJoiningRod,
		Delete,
		Flip,
		Capture,
		SelectDimension,
		DoNothing
	}
	public enum ActionType
	{
		None,
		Move,
		Rotate,
		Scale,
		Shear
	}
	/// <summary>
	/// Values for _mode; EvaluateMode only assigns Attachment, ThirdDimension, Normal or whatever
	/// _modes[0] holds.
	/// </summary>
	public enum EnuManipulationMode
	{
		Both,
		Normal,
		ThirdDimension,
		Attachment,
		NotSet,
		Off
	}
	
	private enum EnuDragType
	{
		none,
		SingleMove,
		MultiMove,
		MultiRotation,
		MultiScale,
		Shear,
		Zoom
	}
	
	private enum EnuSelectContolType
	{
		None,
		Move,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		BottomLeft,
		Left
	}

	/// <summary>
	/// Read here as Instance.attachmentPointPrefab, Instance.selectedShapes and more without a null
	/// check, so it must be set before these methods run.
	/// </summary>
	public static ShapeManager Instance = null;

	/// <summary>
	/// Acts only when something is selected and the first selected shape has attachment points;
	/// other selected shapes get no markers.
	/// </summary>
	private void CreateAttachmentDisplay()
	{
		if (selectedShapes.Count > 0)
		{
			var shape = selectedShapes[0].GetComponent<ViewShape>();
			if (shape.dataModelMesh.attachmentPoints != null && shape.dataModelMesh.attachmentPoints.Length > 0)
			{
				// Markers are rebuilt only when the count changes; with an equal count the
				// existing GameObjects are reused and just repositioned, so the selected marker
				// reference stays valid.
				if (_attachmentPoints == null || _attachmentPoints.Length != shape.dataModelMesh.attachmentPoints.Length)
				{
					if (_attachmentPoints != null)
					{
						// Cleared before the markers are destroyed so it never points at a
						// destroyed object; the check below then picks the first new marker.
						selectedAttachmentPoint = null;
						foreach (var ap in _attachmentPoints)
						{
							Destroy(ap);
						}
					}
					_attachmentPoints = new GameObject[shape.dataModelMesh.attachmentPoints.Length];
					for (var i = 0; i < shape.dataModelMesh.attachmentPoints.Length; i++)
					{
						_attachmentPoints[i] = CreateManipulationControl(Instance.attachmentPointPrefab, "AttachmentPoint", null);
						_attachmentPoints[i].layer = LayerMask.NameToLayer("Shapes");
						// Enlarges the prefab's own scale fifty times, e.g. a localScale of 0.02
						// becomes 1.
						_attachmentPoints[i].transform.localScale *= 50;
					}
				}
				if (selectedAttachmentPoint == null)
				{
					selectedAttachmentPoint = _attachmentPoints[0];
				}
				for (var i = 0; i < shape.dataModelMesh.attachmentPoints.Length; i++)
				{
					var sprite = _attachmentPoints[i].GetComponent<UISprite>();
					// The model point goes through the mesh transform matrix, is scaled per axis
					// by currentScale/20 (a scale of 20 leaves it unchanged, 40 doubles it), then
					// the shape's local-to-world matrix gives the world position.
					var pointVector = shape.meshTransformMatrix.MultiplyPoint(shape.dataModelMesh.attachmentPoints[i]);
					pointVector.Scale(shape.currentScale / 20);
					_attachmentPoints[i].transform.position =
						shape.transform.localToWorldMatrix.MultiplyPoint(pointVector);
					_attachmentPoints[i].transform.rotation = shape.transform.rotation *
					                                          Quaternion.Euler(shape.dataModelMesh.attachmentRotations[i]);
					var attachmentVisual = _attachmentPoints[i].GetChildByName("AttachmentVisual");
					// A marker that ShapeAtPosition reports as lying on a shape is hidden and
					// loses its collider so it cannot be clicked; otherwise both are switched back
					// on.
					if (ShapeAtPosition(_attachmentPoints[i].transform.position))
					{
						if (attachmentVisual != null && attachmentVisual.GetComponent<Renderer>() != null)
						{
							attachmentVisual.GetComponent<Renderer>().enabled = false;
						}
						_attachmentPoints[i].GetComponent<Collider>().enabled = false;
					}
					else
					{
						if (attachmentVisual != null && attachmentVisual.GetComponent<Renderer>() != null)
						{
							attachmentVisual.GetComponent<Renderer>().enabled = true;
						}
						_attachmentPoints[i].GetComponent<Collider>().enabled = true;
					}
					var tween = attachmentVisual.GetComponent<TweenColor>();
					var tweeners = attachmentVisual.GetComponents<UITweener>();
					// Only the selected marker keeps its tweeners running; each other marker's
					// tweeners are played forward, reset to their start and disabled, leaving them
					// at their starting look.
					if (Instance.selectedAttachmentPoint == _attachmentPoints[i])
					{
						foreach (var tweener in tweeners)
						{
							tweener.enabled = true;
						}
					}
					else 
					{
						foreach (var tweener in tweeners)
						{
							tweener.PlayForward();
							tweener.ResetToBeginning();
							tweener.enabled = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The front face uses the current world positions of the rotate, scale and shear controls plus
	/// a fourth button; the back face is those points pushed along the rotated back direction by
	/// the computed depth. The voxel corner arguments are read only in the voxel branch.
	/// </summary>
	private void Create3DBoxBorder(Vector3 voxelWorldBottomLeftFront, Vector3 voxelWorldTopRightBack, bool dotted = true)
	{
		var tlf = _rotate.transform.position;
		var trf = _scale.transform.position;
		var blf = _shear.transform.position;
		// The fourth corner: the menu button, or the delete button in the other variants' 2D layout (no menu there).
		var mlf = (SocialManager.Instance.application == EnuApplication.Maker3D ? _menu : _delete).transform.position;

		// depthMod is a unit vector, so the back face sits exactly depth units behind the front
		// face.
		var depthMod = currentSelectionRotation * Vector3.back;
		var depth = 0.0f;

		var center3D = Vector3.zero;

		if (editCanvasSaveInfo.designType == EnuDesignType.Voxel)
		{
			var center = new Vector3(0.5f*(voxelWorldTopRightBack.x + voxelWorldBottomLeftFront.x), 0.5f*(voxelWorldTopRightBack.y + voxelWorldBottomLeftFront.y), voxelWorldTopRightBack.z);
			var extents = new Vector3(0.5f*(voxelWorldTopRightBack.x - voxelWorldBottomLeftFront.x), 0.5f*(voxelWorldTopRightBack.y - voxelWorldBottomLeftFront.y),
																0.5f*(voxelWorldTopRightBack.z - voxelWorldBottomLeftFront.z));
			// Voxel depth is the z span plus one, e.g. corners at z 0 and 3 give a depth of 4.
			depth = (voxelWorldTopRightBack.z - voxelWorldBottomLeftFront.z) + 1f;
			center3D = new Vector3(0.5f*(voxelWorldTopRightBack.x + voxelWorldBottomLeftFront.x), 0.5f*(voxelWorldTopRightBack.y + voxelWorldBottomLeftFront.y), 0.5f*(voxelWorldTopRightBack.z + voxelWorldBottomLeftFront.z));

			// In the voxel case every front corner moves half a unit along +z before the back
			// corners are derived from it.
			var extrudeHandlePosition = new Vector3(0.0f, 0.0f, 0.5f);
			tlf += extrudeHandlePosition;
			trf += extrudeHandlePosition;
			blf += extrudeHandlePosition;
			mlf += extrudeHandlePosition;
		} else if (selectedShapes.Count == 1)
		{
			// A single shape uses its shared mesh's local z size as depth and the world position
			// of its display mesh's bounds center as the start of the rotation line.
			depth = selectedShapes[0].GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
			var vs = selectedShapes[0].GetComponent<ViewShape>();
			var mb = vs.meshForDisplay.bounds;
			center3D = vs.transform.localToWorldMatrix.MultiplyPoint(mb.center);
		} else
		{
			// Each shape spans half its mesh depth either side of its center z; the smallest rear
			// and largest front over all shapes set the depth, e.g. centers at z 0 and 5 with
			// depth 2 give -1 and 6, so a depth of 7.
			var rearmost = float.NegativeInfinity;
			var frontmost = float.PositiveInfinity;
			foreach (var shape in selectedShapes)
			{
				center3D += shape.GetComponent<ViewShape>().GetBound(true).center;
				var dpth = shape.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
				var vs = shape.GetComponent<ViewShape>();
				var mb = vs.meshForDisplay.bounds;
				var shapeMiddle = vs.transform.localToWorldMatrix.MultiplyPoint(mb.center);
				var shapeRear = shapeMiddle.z - dpth/2;
				var shapeFront = shapeMiddle.z + dpth/2;
				if (shapeRear < frontmost) 
				{
					frontmost = shapeRear;
				}
				if (shapeFront > rearmost)
				{
					rearmost = shapeFront;
				}
			}
			depth = Mathf.Abs(frontmost-rearmost);
			// center3D ends up as the average of the shapes' GetBound(true) centers.
			center3D.x = center3D.x / selectedShapes.Count;
			center3D.y = center3D.y / selectedShapes.Count;
			center3D.z = center3D.z / selectedShapes.Count;
		}
		var tlb = tlf + depthMod*depth;
		var trb = trf + depthMod*depth;
		var blb = blf + depthMod*depth;
		var mlb = mlf + depthMod*depth;
		
		// Lines are discrete, so each array is four point pairs: here tlf-mlf, tlb-mlb, trf-blf
		// and trb-blb.
		var pointsX = new Vector3[] {tlf, mlf, tlb, mlb, trf, blf, trb, blb};
		DrawLines(ref _3DlinesX, pointsX, false, linecolor, dotted);
		
		var pointsY = new Vector3[] {tlb, trb, tlf, trf, mlb, blb, mlf, blf};
		DrawLines(ref _3DlinesY, pointsY, false, linecolor, dotted);

		// The front-to-back edges pass rotate = true, so DrawLines turns them 90 degrees about the
		// camera's right axis instead of computing a camera-facing twist.
		var pointsZ = new Vector3[] {tlf, tlf + depthMod*depth, trf, trf + depthMod*depth, blf, blf + depthMod*depth, mlf, mlf + depthMod*depth}; 
		DrawLines(ref _3DlinesZ, pointsZ, true, linecolor, dotted);

		// A gray line joins center3D to the 3D rotate handle; when rotationHandlesOn is set it is
		// made inactive right after being drawn.
		if (mode == EnuManipulationMode.ThirdDimension)
		{
			var rotationHandlesVector = _rotate3D.transform.position;
			var rotationLinePoints = new Vector3[]{center3D, rotationHandlesVector};
			DrawLines(ref _3DrotatePoints, rotationLinePoints, true, Color.gray);
			if (rotationHandlesOn)
			{
				_3DrotatePoints.active = false;
			}
		}
	}

	/// <summary>
	/// Rotates the caller's array in place, creates the line on first use or copies the points into
	/// the existing one, then gives the line object the inverse rotation so the geometry faces the
	/// camera while its world placement matches the input. At least two points are needed, and an
	/// existing line must hold at least as many points as are passed.
	/// </summary>
	private void DrawLines(ref VectorLine line, Vector3[] points, bool rotate, Color color, bool dotted = true)
	{
		// this is for rotating the lines towards the camera
		var rotation = Quaternion.identity;
		// if it's a rotation line we make it point straight up
		if (rotate)
		{
			rotation = Quaternion.AngleAxis(90.0f, ReferenceManagerSplash.Instance.editorShapesCamera.transform.right);
		// otherwise we need to calculate the rotation amount to turn it towards the camera	
		} else
		{
			// The twist axis is the first segment's direction; the angle between the
			// camera-to-first-point ray and world +z sets how far the line turns around it.
			var objLine = points[1]-points[0];
			objLine.Normalize();
			var origPosition = points[0];
			var camPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
			var normal = Vector3.forward;   // I am assuming that normal of the camera is always only in the negative z-direction
			// camera ray
        	var cameraToPoint = origPosition - camPosition;
        	// get the angle
        	var angle = Vector3.Angle(cameraToPoint, normal);
        	// set the rotation quaternion
        	rotation = Quaternion.AngleAxis(angle, objLine);
        	// check if we need to flip the angle because of the way the camera is tilted relative to the object
        	// E.G. If we are looking at the top right corner of the cube 
        	// we want to negate the rotation so the line isn't offset in the wrong direction which is the case for one of the two modifier lines
			if (Vector3.Dot(objLine, ReferenceManagerSplash.Instance.editorShapesCamera.transform.right) < 0)
			{
				rotation = Quaternion.Inverse(rotation);
			}
		}
		// rotate all the points
		for (var i = 0; i < points.Length; i++)
		{
			points[i] = rotation*points[i];
		}
		// if no volume exists yet, create one from the points
		if (line == null)
		{
			// dotted chooses the material, selectionLineMaterial when true and
			// subtractionLineMaterial when false; width scales with currentControlScaler both here
			// and on update.
			line = new VectorLine("Lines", points, dotted ? selectionLineMaterial : subtractionLineMaterial, currentControlScaler*selectionLineWidth, LineType.Discrete);
		// otherwise just move the points
		} else
		{
			line.lineWidth = currentControlScaler*selectionLineWidth;
			for (var i = 0; i < points.Length; i++)
			{
				line.points3[i] = points[i];
			}
		}
		// rotate the visual line around its center to point at the camera
		line.vectorObject.transform.rotation = Quaternion.Inverse(rotation);
		// more setup stuff
		var lineMaterial = line.vectorObject.GetComponent<Renderer>().material;
		// Colour is applied only to dotted lines, so the others keep their material's colour.
		if (dotted) lineMaterial.color = color;
		// Texture tiling follows the first segment's length, e.g. a length of 3 repeats the
		// texture three times, with a fixed quarter offset.
		var len = (points[1]-points[0]).magnitude;
		lineMaterial.mainTextureScale = new Vector2(len, 1);
		lineMaterial.mainTextureOffset = new Vector2(0.25f, 0);
		line.active = true;
		line.Draw3D();

		line.vectorObject.layer = LayerMask.NameToLayer("Shapes");
	}

	/// <summary>
	/// The (-1, 1) pivot places selectionActionPivot at the selection's top-left corner: center
	/// plus (-extents.x, +extents.y). Mirroring is reset to none and per-shape pivots are
	/// recomputed.
	/// </summary>
	public void SetResizeValues()
	{
		shapesNormalizedPivot = new Vector2(-1, 1);
		selectionActionPivot = currentSelectionBounds.center + new Vector3(currentSelectionBounds.extents.x * shapesNormalizedPivot.x, currentSelectionBounds.extents.y * shapesNormalizedPivot.y, 0);
		isCurrentResizeMirror = Vector2.one;
		CalculateShapesPivots();
	}

	/// <summary>
	/// Uses the (-1, -1) bottom-left pivot; unlike SetResizeValues it leaves selectionActionPivot
	/// and the mirror state as they were.
	/// </summary>
	public void SetShearValues()
	{
		shapesNormalizedPivot = new Vector2(-1, -1);

		CalculateShapesPivots();
	}
	
	// takes in a directional delta from the mouse or finger and ignores the axis that doesn't have a resize line on it in that direction
	private Vector3 SetOneSideMoveDelta(Vector3 delta)
	{
		var point = new Vector2(delta.x, delta.y).normalized;
		// Atan2(x, y) measures from +y, so 0 is up, ±90 sideways, ±180 down. Within 30° of
		// vertical only y is kept, between 60° and 120° only x, and the diagonal bands return
		// zero; e.g. delta (1, 1) is 45° and gives zero.
		var angle = Mathf.Atan2(point.x, point.y) * Mathf.Rad2Deg;
		if (Mathf.Abs(angle) < 120 && Mathf.Abs(angle) > 60)
		{
			return new Vector3(delta.x, 0f, 0f);
		}
		if (Mathf.Abs(angle) < 30 || Mathf.Abs(angle) > 150)
		{
			return new Vector3(0f, delta.y, 0f);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Fills shapesPivotPoints in selectedShapes order. Each pivot is the renderer bounds center
	/// offset by extents times shapesNormalizedPivot, with x and y also multiplied by the first
	/// keyframe's scaleX and scaleY; both setters above assign a Vector2, so the z offset is 0.
	/// </summary>
	private void CalculateShapesPivots()
	{
		shapesPivotPoints.Clear();

		for (int i = 0; i < selectedShapes.Count; i++)
		{
			var vs = selectedShapes[i].GetComponent<ViewShape>();
			var pivotPoint = vs.GetComponent<Renderer>().bounds.center + new Vector3(vs.GetComponent<Renderer>().bounds.extents.x*shapesNormalizedPivot.x*vs.dataModelShape.modelBase.keyframes[0].scaleX,
																				vs.GetComponent<Renderer>().bounds.extents.y*shapesNormalizedPivot.y*vs.dataModelShape.modelBase.keyframes[0].scaleY,
																				vs.GetComponent<Renderer>().bounds.extents.z*shapesNormalizedPivot.z);
			shapesPivotPoints.Add(pivotPoint);
		}
	}

	// This function uses barycentric coordinates to determine of a point p lies in the given triangle v1, v2, v3.
	// the setup is that a = v1, b = v2, c = v3, p = p
	private bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
	{
		var v0 = c - a;
	    var v1 = b - a;
	    var v2 = p - a;

	    // Compute dot products
	    var dot00 = Vector2.Dot(v0, v0);
	    var dot01 = Vector2.Dot(v0, v1);
	    var dot02 = Vector2.Dot(v0, v2);
	    var dot11 = Vector2.Dot(v1, v1);
	    var dot12 = Vector2.Dot(v1, v2);
	
	    // Compute barycentric coordinates
	    var invDenom = 1.0f / (dot00 * dot11 - dot01 * dot01);
	    var u = (dot11 * dot02 - dot01 * dot12) * invDenom;
	    var v = (dot00 * dot12 - dot01 * dot02) * invDenom;
	
	    // Check if point is in triangle
	    return u >= 0f && v >= 0f && u + v < 1f;
	}

	/// <summary>
	/// Reflects current across mirror, i.e. 2*mirror - current, e.g. 7 around 5 gives 3.
	/// </summary>
	private float MirrorFloatAround(float current, float mirror)
	{
		return (current - mirror)*-1.0f + mirror;
	}

	/// <summary>
	/// True when val lies in [min, max] including the ends, because clamping leaves it unchanged;
	/// e.g. with 0 and 1, 1.0 is true and 1.5 clamps to 1 and is false.
	/// </summary>
	private bool FloatInsideRange(float min, float max, float val)
	{
		var clampedValue = Mathf.Clamp(val, min, max);
		if (Mathf.Approximately(clampedValue, val))
		{
			return true;
		}
		return false;
	}

	#region selectedShapes

	public void SetMaker3DColor(Color color, PaletteColor paletteColor)
	{
		// While the tutorial waits for a colour, a selection advances it and the colour is still
		// applied; with nothing selected a prompt is shown and the method returns before recording
		// undo.
		if (TutorialManager.Instance.awaitingNewColour)
		{
			if (selectedShapes.Count > 0)
			{
				TutorialManager.Instance.ProgressTutorial(TutorialManager.EnuShapeSelectionTutorialProgressType.Colour);
			}
			else if (TutorialManager.Instance.awaitingNewColour)
			{
				TutorialManager.Instance.ShowPrompt("Select the shape first!");
				return;
			}
		}
		
		// Undo is recorded for the whole selection before any shape is changed.
		Instance.AddToUndo(Instance.selectedShapes, EnuUndoRedoType.ColorChange);
		
		foreach (var go in Instance.selectedShapes)
		{
			var shape = go.GetComponent<ViewShape>();
			shape.SetColor("_Color", color, Instance.CurrentTime, false);
			shape.SetMetallic(paletteColor.metallic, Instance.CurrentTime, false);
			shape.SetSmoothness(paletteColor.smoothness, Instance.CurrentTime, false);
			shape.SetNormalStrength(paletteColor.normalStrength, Instance.CurrentTime);
		}
		// Kept as the last chosen colour and flagged as set since the current selection.
		colorMaker3DObject = color;
		colorWasSetSinceSelection = true;
	}
	#endregion

	/// <summary>
	/// Returns whether _mode changed; nothing happens while the editor is off or grouping is
	/// active. A toy design with advanced controls off is set to Attachment and reports a change on
	/// every call, even if it already was Attachment.
	/// </summary>
	public bool EvaluateMode()
	{
		var modeChanged = false;
		if (!isEditorEnabled || groupingActive)
		{
			return modeChanged;
		}
		
		if (editCanvasSaveInfo != null && editCanvasSaveInfo.designType == EnuDesignType.ToyDesigner && ShapePanelManager.Instance != null && !ShapePanelManager.Instance.advancedControlToggle.value)
		{
			_mode = EnuManipulationMode.Attachment;
			modeChanged = true;
		}
		else if (editCanvasSaveInfo != null && (_modes.Count == 2 || _modes.Count == 0))
		{
			var yValue = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().y;

			// also keep in mind that if no shape is selected mode should be 3D by default
			if (selectedShapes.Count > 0 || editCanvasSaveInfo.designType == EnuDesignType.Voxel)
			{
				var diff = editCanvasSaveInfo.designType == EnuDesignType.Voxel
					? Vector3.zero - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position
					: selectedShapes[0].transform.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
				// The angle is between the shape's forward (world back for voxels) and the
				// camera-to-shape ray; between 65° and 115° the view is edge-on and ThirdDimension
				// is chosen, below 65° or above 115° gives Normal, and exactly 65° or 115° keeps
				// the current mode.
				var angle = Vector3.Angle(
					editCanvasSaveInfo.designType == EnuDesignType.Voxel ? Vector3.back : selectedShapes[0].transform.forward, 
					diff);
				if (angle > 65f && angle < 115f && _mode != EnuManipulationMode.ThirdDimension)
				{
					// if we are highly zoomed in on the 3D controls then we can hide the camera control icon
					if (TutorialManager.Instance != null)
					{
						TutorialManager.Instance.HideLowerCameraGestureIcon();
					}
					_mode = EnuManipulationMode.ThirdDimension;
					manipulationControlsReverse = false;
					modeChanged = true;
				} 
				else if (angle < 65f || angle > 115f)
				{
					if (_mode != EnuManipulationMode.Normal)
					{
						_mode = EnuManipulationMode.Normal;
						modeChanged = true;
					}
				}
				// Runs after either branch and so sets the final value; e.g. 120° reverses the
				// controls, 90° does not.
				manipulationControlsReverse = angle > 115f;
			}
			else if (yValue < loweredManipulationControlsThreshold && _mode != EnuManipulationMode.ThirdDimension)
			{
				_mode = EnuManipulationMode.ThirdDimension;
				modeChanged = true;
			} else if (yValue > loweredManipulationControlsThreshold && _mode != EnuManipulationMode.Normal)
			{
				_mode = EnuManipulationMode.Normal;
				modeChanged = true;
			}
		} else
		{
			if (_mode != _modes[0])
			{
				_mode = _modes[0];
				modeChanged = true;
			}
		}
		
		// Controls are hidden and bounds recalculated only on a change with a selection; camera
		// limits are refreshed on every call that passes the first check.
		if (modeChanged && selectedShapes.Count > 0)
		{
			HideManipulationControls(false);
			CalculateBounds();
		}

		SetCameraYLimits();
		return modeChanged;
	}

	/// <summary>
	/// Applies only the pitch threshold rule, ignoring selection, design type and _modes, and
	/// neither hides controls nor recomputes bounds.
	/// </summary>
	public void ResetMode()
	{
		var yValue = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().y;
		if (yValue < loweredManipulationControlsThreshold && _mode != EnuManipulationMode.ThirdDimension)
		{
			_mode = EnuManipulationMode.ThirdDimension;
		} else if (yValue > loweredManipulationControlsThreshold && _mode != EnuManipulationMode.Normal)
		{
			_mode = EnuManipulationMode.Normal;
		}
	}

	private void SetCameraYLimits()
	{
		var cam = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
		// A single allowed mode narrows the pitch range: Normal alone allows 40 to 89, any other
		// single mode 10 to 40; otherwise -45 to 89 is allowed.
		if (_modes.Count == 1)
		{
			cam.yMaxLimit = _modes.Contains(EnuManipulationMode.Normal) ? 89 : 40;
			cam.yMinLimit = _modes.Contains(EnuManipulationMode.Normal) ? 40 : 10;
		}
		else
		{
			cam.yMaxLimit = 89;
			cam.yMinLimit = -45;
		}
	}
}
/// <summary>
/// A pack card that forwards its clicks to ShapeExplorer.SelectPack while enabled and flips half a
/// turn on request.
/// </summary>
public class ShapePackObject : MonoBehaviour
{
    public float packFlipTime = 0.5f;
    
    public ShapeExplorer.ShapePackData packData;
    
    public UITexture frontTexture;

    public GameObject loadingIndicator;
    
    private bool _isFlipped;
    
    private bool _flipping;
    /// <summary>
    /// True from BeginFlip until iTween calls FlipComplete.
    /// </summary>
    public bool IsFlipping
    {
        get { return _flipping; }
    }

    private void Awake()
    {
        // Needs a UIDragCamera on the same object and ShapeExplorer.Instance set before Awake.
        GetComponent<UIDragCamera>().draggableCamera = ShapeExplorer.Instance.featuredDraggableCamera;
    }

    private void OnEnable()
    {
        var uIEventListener = UIEventListener.Get(gameObject);
        // Added in OnEnable and removed in OnDisable, so enabling and disabling repeatedly leaves
        // at most one handler attached.
        uIEventListener.onClick += ShapeExplorer.Instance.SelectPack;
    }

    private void OnDisable()
    {
        var uIEventListener = UIEventListener.Get(gameObject);
        uIEventListener.onClick -= ShapeExplorer.Instance.SelectPack;
    }

    public void SetData(ShapeExplorer.ShapePackData packData)
    {
        this.packData = packData;
        LoadPackInfo();
    }

    public void LoadPackInfo()
    {
    }

    public void CreateCards()
    {
    }

    /// <summary>
    /// Leaves _isFlipped as it was, so the next flip sets the texture from that flag, not from this
    /// reset.
    /// </summary>
    public void ResetToFrontFace()
    {
        transform.localRotation = Quaternion.identity;
        frontTexture.gameObject.SetActive(true);
    }

    /// <summary>
    /// Ignored while a flip runs. _isFlipped toggles at once; iTween's RotateBy reads y 0.5 as half
    /// a turn, 180°, and starts it after the delay.
    /// </summary>
    public void BeginFlip(float delay = 0f)
    {
        if (_flipping)
            return;

        _flipping = true;
        _isFlipped = !_isFlipped;
        
        iTween.RotateBy(gameObject, iTween.Hash(
            "y", 0.5f, "delay", delay,
            "islocal", true,
            "time", packFlipTime,
            "easetype", "easeOutCubic",
            "oncomplete", "FlipComplete",
            "oncompletetarget", gameObject
        ));
        
        StartCoroutine(FlipPackUVs(delay));
    }
    
    IEnumerator FlipPackUVs(float delay)
    {
        // The texture switches after the delay plus a third of packFlipTime, e.g. about 0.17 s for
        // the default 0.5 s with no delay, and shows only when not flipped.
        yield return new WaitForSeconds(delay + packFlipTime/3.0f);
        frontTexture.gameObject.SetActive(!_isFlipped);
    }

    /// <summary>
    /// iTween calls this by its name through oncomplete; renaming it would leave IsFlipping stuck
    /// true and block every later flip.
    /// </summary>
    private void FlipComplete()
    {
        _flipping = false;
    }

    public void UnlockMesh(string meshId)
    {
        if (packData.meshIdsInPack.Contains(meshId))
        {
        }
    }

    /// <summary>
    /// Only clears the selection of ShapeExplorer's featured button.
    /// </summary>
    public void ShowMorePressed(GameObject go = null)
    {
        ShapeExplorer.Instance.featuredUiButton.ChangeSelection(false);
    }
}
