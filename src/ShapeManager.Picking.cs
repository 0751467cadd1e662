/*
 * Works out what the pointer is over in the shape editor, then shows or hides the shape
 * manipulation icons to suit the current mode and design type. IsMouseOverCanvas tries a fixed,
 * prioritised series of raycasts, each with its own camera and layer mask, gated by which panels
 * are visible. A hit on general UI layers blocks the canvas; failing every check falls back to a
 * world point. SetActiveManipulationControls and HideManipulationControls switch the same icon
 * objects on and off, reading _mode, groupingActive, rotationHandlesOn and
 * editCanvasSaveInfo.designType. SetIconState waits one frame, then syncs the toggle icons with
 * the first selected shape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Vectrosity;
using DataModel;

public partial class ShapeManager : MonoBehaviour
{
	/// <summary>
	/// Whether the current mouse position is over the canvas.
	/// </summary>
	/// <returns><c>true</c> if mouse over canvas; otherwise, <c>false</c>.</returns>
	/// <param name="currentMousePixels">Current mouse pixels.</param>
	/// <param name="hitTransform">transform that was hit, if any.</param>

	public bool IsMouseOverCanvas(Vector2 currentMousePixels, out Transform hitTransform, out Vector3 mousePositionOnCanvas)
	{
		// One mask variable is reused by every stage; each stage returns on its first hit, so the
		// order of the blocks below sets which target wins when several overlap.
		int mask;
		// The level-up stinger is checked first, so while it is visible it takes priority over
		// every panel and shape below it.
		if (LevelUpStinger.Instance.IsVisible)
		{
			mask = 1 << LayerMask.NameToLayer("Stingers");
			Ray levelUpRay = ReferenceManagerSplash.Instance.popupsCamera.ScreenPointToRay(currentMousePixels);
			RaycastHit levelUpHitInfo;

			if (Physics.Raycast(levelUpRay, out levelUpHitInfo, Mathf.Infinity, mask))
			{
				hitTransform = levelUpHitInfo.collider.transform;

				mousePositionOnCanvas = levelUpHitInfo.point;

				return true;
			}
		}

		// && binds tighter than ||, so this block runs when either the importer panel or the
		// capture panel is active.
		if (MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy
			|| ShapeCapture.Instance != null && ShapeCapture.Instance.rootPanel.activeInHierarchy)
		{
			// The viewer is picked by the importer panel state. That panel is read only when the
			// importer instance exists.
			Camera viewer = MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy ? MeshImporter.Instance.modelCamera : ShapeCapture.Instance.CurrentCamera;

			// The imported mesh's manipulation handles are tried before the mesh itself, so a
			// handle in front of or on the mesh wins the pick.
			mask = 1 << LayerMask.NameToLayer("ImportedMeshManipulation");

			Ray ray = viewer.ScreenPointToRay(currentMousePixels);
			RaycastHit hitInfo;
			
			if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, mask))
			{
				hitTransform = hitInfo.collider.transform;

				mousePositionOnCanvas = hitInfo.point;

				return true;
			}

			mask = (1 << LayerMask.NameToLayer("ImportedMesh") | 
				    1 << LayerMask.NameToLayer("TransparentFX"));

			ray = viewer.ScreenPointToRay(currentMousePixels);
			
			if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, mask))
			{
				hitTransform = hitInfo.collider.transform;

				mousePositionOnCanvas = hitInfo.point;
				
				return true;
			}

			// The popups camera is used here, and a hit on the Popups layer counts only when the
			// collider name contains "model_background".
			mask = 1 << LayerMask.NameToLayer("Popups");

			viewer = ReferenceManagerSplash.Instance.popupsCamera;

			ray = viewer.ScreenPointToRay(currentMousePixels);
			
			if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, mask) &&
				hitInfo.collider.name.Contains("model_background"))
			{
				hitTransform = hitInfo.collider.transform;

				mousePositionOnCanvas = hitInfo.point;
				
				return true;
			}
		}

		// While the reward panel is open, its DropDown-layer colliders are picked through the
		// popups camera before the UI and shape checks.
		if (CompleteStepsHandler.Instance.standardRewardPanel.activeInHierarchy)
		{
			int levelCompleteMask = 1 << LayerMask.NameToLayer("DropDown");
			Ray levelRay = ReferenceManagerSplash.Instance.popupsCamera.ScreenPointToRay(currentMousePixels);
			RaycastHit levelHitInfo;
			
			if (Physics.Raycast(levelRay, out levelHitInfo, Mathf.Infinity, levelCompleteMask))
			{
				hitTransform = levelHitInfo.collider.transform;
				
				mousePositionOnCanvas = levelHitInfo.point;
				
				return true;
			}
		}

		if (ShapeExplorer.Instance.rootObject.activeInHierarchy)
		{
			int topLengthMask =  (1 << LayerMask.NameToLayer("ShapeExplorer") | 
			                      1 << LayerMask.NameToLayer("ColorScrollLayer"));
			Ray topLengthRay = ReferenceManagerSplash.Instance.popupsCamera.ScreenPointToRay(currentMousePixels);
			RaycastHit topLengthHitInfo;
			
			if (Physics.Raycast(topLengthRay, out topLengthHitInfo, Mathf.Infinity, topLengthMask))
			{
				hitTransform = topLengthHitInfo.collider.transform;
				
				mousePositionOnCanvas = topLengthHitInfo.point;
				
				return true;
			}
		}

		// These UI layers act as blockers. A hit returns false with a null transform and a zero
		// point, so callers treat the pointer as off the canvas. This is the only path that
		// returns false.
		mask = (1 << LayerMask.NameToLayer("UILayer") |
			    1 << LayerMask.NameToLayer("UIBars") | 
			    1 << LayerMask.NameToLayer("PopupLoadDrawerItems") |
			    1 << LayerMask.NameToLayer("MoviePlayer") |
			    1 << LayerMask.NameToLayer("Popups"));
		
		Ray uiRay = ReferenceManagerStart.Instance.otherUICamera.ScreenPointToRay(currentMousePixels);
		RaycastHit uiHitInfo;
		
		if (Physics.Raycast(uiRay, out uiHitInfo, Mathf.Infinity, mask))
		{
			hitTransform = null;
			
			mousePositionOnCanvas = Vector3.zero;
			
			return false;
		}

		// The skateboard camera is used only when it is assigned and enabled; otherwise picking
		// goes through the editor shapes camera.
		Camera shapeCamera = EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled ? EventManager.skateboard3DCamera : ReferenceManagerSplash.Instance.editorShapesCamera;

		mask = 1 << LayerMask.NameToLayer("ManipulationControls");

		Ray manipulationRay = shapeCamera.ScreenPointToRay(currentMousePixels);
		RaycastHit manipulationHitInfo;
		
		if (Physics.Raycast(manipulationRay, out manipulationHitInfo, Mathf.Infinity, mask))
		{
			hitTransform = manipulationHitInfo.collider.transform;

			mousePositionOnCanvas = manipulationHitInfo.point;

			return true;
		}

		mask = 1 << LayerMask.NameToLayer("Shapes") | 
			1 << LayerMask.NameToLayer("SaveOptionLayer") | 
				1 << LayerMask.NameToLayer("SelectFileLayer");

		Ray shapeRay = shapeCamera.ScreenPointToRay(currentMousePixels);
		RaycastHit shapeHitInfo;
		
		// Shape hits are ignored while the importer panel is active, so the pick falls through to
		// the fallback below.
		if (Physics.Raycast(shapeRay, out shapeHitInfo, Mathf.Infinity, mask) && (MeshImporter.Instance == null || !MeshImporter.Instance.panel.activeInHierarchy))
		{
			hitTransform = shapeHitInfo.collider.transform;

			mousePositionOnCanvas = shapeHitInfo.point;
			
			return true;
		}

		// The camera is chosen again. This time the importer's model camera is also a candidate,
		// tested with activeSelf rather than activeInHierarchy.
		shapeCamera = EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled ?
			EventManager.skateboard3DCamera : 
				MeshImporter.Instance != null && MeshImporter.Instance.panel.activeSelf ?
				MeshImporter.Instance.modelCamera : ReferenceManagerSplash.Instance.editorShapesCamera;

		// The Vector2 becomes a Vector3 with z 0, so the point is taken at zero distance from the
		// camera. It is set even when the raycast below misses.
		mousePositionOnCanvas = shapeCamera.ScreenToWorldPoint(currentMousePixels);

		Ray canvasRay = shapeCamera.ScreenPointToRay(currentMousePixels);
		RaycastHit canvasHitInfo;
		
		// This uses the same Shapes/SaveOptionLayer/SelectFileLayer mask as the previous stage but
		// without the importer check, so hitTransform may be a shape or null.
		if (Physics.Raycast(canvasRay, out canvasHitInfo, Mathf.Infinity, mask))
		{
			hitTransform = canvasHitInfo.collider.transform;
		}
		else
		{
			hitTransform = null;
		}

		// The fallback reports the pointer as over the canvas even when nothing was hit; callers
		// must handle a null hitTransform.
		return true;
	}

	public GameObject FindMouseHoveredShape(Vector2 mousePos)
	{
		// Only the Shapes layer is tested, always through the editor shapes camera, whatever
		// camera IsMouseOverCanvas would pick.
		int mask = 1 << LayerMask.NameToLayer("Shapes");
		Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(mousePos);
		RaycastHit hitInfo;
		GameObject foundShape = null;

		if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, mask))
		{
			// When the first hit is the background, the ray restarts just past the hit point,
			// moved along the ray by surfaceThicknessThreshold, so a shape behind or inside the
			// background surface can still be found.
			if (hitInfo.collider && hitInfo.collider.tag == "BackGround")
			{
				ray.origin = hitInfo.point + surfaceThicknessThreshold * ray.direction;

				// The second raycast overwrites hitInfo; on a miss its collider is null, which the
				// check below guards against.
				Physics.Raycast(ray, out hitInfo, Mathf.Infinity, mask);
			}

			// Only colliders tagged "Layer" count as shapes; any other hit returns null.
			if (hitInfo.collider && hitInfo.collider.tag == "Layer")
			{
				foundShape = hitInfo.collider.gameObject;
			}
		}

		return foundShape;
	}

	public void SetSelectedShapesBound()
	{
		Vector3 centerBound = Vector3.zero;
		
		// With no selection, currentSelectionBounds keeps its previous value.
		if (selectedShapes.Count == 0)
		{
			return;
		}

		// The start point is the mean of the centres from GetBound(true). For example, centres
		// (0,0,0) and (4,0,0) give (2,0,0).
		foreach (GameObject shape in selectedShapes)
		{
			centerBound += shape.GetComponent<ViewShape>().GetBound(true).center;
		}
		
		centerBound.x /= selectedShapes.Count;
		centerBound.y /= selectedShapes.Count;
		centerBound.z /= selectedShapes.Count;
		
		// A zero-size box at the mean is grown by each GetBound(false) box. For example, boxes
		// spanning x -1..1 and 3..5 give a final span of -1..5 with centre 2.
		currentSelectionBounds = new Bounds(centerBound, Vector3.zero);
		
		foreach (GameObject shape in selectedShapes)
		{
			currentSelectionBounds.Encapsulate(shape.GetComponent<ViewShape>().GetBound(false));
		}
	}

	/// <summary>
	/// With respectGrouping true, the three 3D axis lines stay visible while every other control is
	/// hidden.
	/// </summary>
	public void HideManipulationControls(bool respectGrouping = false)
	{
		
		if(_menu != null) { _menu.SetActive(false); }
		// Icons for shape
		if (_menuItemParent != null)
		{
			// _delete is hidden only when there is no _menuItemParent, matching how
			// SetActiveManipulationControls shows one or the other.
			_menuItemParent.SetActive(false);
		}
		else if(_delete != null)
		{ 		
			_delete.SetActive(false);
		}
		if (_nonMenuDelete != null) { _nonMenuDelete.SetActive(false); }
		if (_rotate != null) { _rotate.SetActive(false); }
		if (_shear != null) { _shear.SetActive(false); }
		if (_scale != null) { _scale.SetActive(false); }
		if (_extrude != null) { _extrude.SetActive(false); }
		if (_raise != null) { _raise.SetActive(false); }
		if (_rotate3D != null) { _rotate3D.SetActive(false); }
		if (rotationHandles != null) { rotationHandles.SetActive(false); }
		// The axis and rotate-point lines are Vectrosity lines, so they are toggled through their
		// active flag rather than SetActive.
		if(_3DlinesX != null && !respectGrouping) { _3DlinesX.active = false; }
		if(_3DlinesY != null && !respectGrouping) { _3DlinesY.active = false; }
		if(_3DlinesZ != null && !respectGrouping) { _3DlinesZ.active = false; }
		if(_3DrotatePoints != null) { _3DrotatePoints.active = false; }

		if (_attachmentPoints != null)
		{
			foreach (GameObject attachment in _attachmentPoints)
			{
				attachment.SetActive(false);
			}
		}
	}

	private Rect RectWithBounds(Bounds bounds)
	{
		Vector3 center = bounds.center;
		// Extents are half the size, so centre ± extents gives the eight box corners below.
		Vector3 size = bounds.extents;
		Vector2[] corners = new Vector2[]
		{
			ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x - size.x, center.y - size.y, center.z - size.z)),
			ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x + size.x, center.y - size.y, center.z - size.z)),
			ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x - size.x, center.y - size.y, center.z + size.z)),
			ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x + size.x, center.y - size.y, center.z + size.z)),
			ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x - size.x, center.y + size.y, center.z - size.z)),
			ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x + size.x, center.y + size.y, center.z - size.z)),
			ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x - size.x, center.y + size.y, center.z + size.z)),
			ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x + size.x, center.y + size.y, center.z + size.z))
		};

		// The screen rect is the min/max of the eight projected corners. For example, x values
		// ranging from 100 to 300 give x 100 and width 200; the z from WorldToScreenPoint is
		// dropped.
		Vector2 min = corners[0];
		Vector2 max = corners[0];

		foreach (Vector2 point in corners)
		{
			min = Vector2.Min(min, point);
			max = Vector2.Max(max, point);
		}

		return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
	}

	private void SetActiveManipulationControls(bool showIcons = true)
	{
		// While grouping is active, icon visibility is left exactly as it is.
		if(groupingActive)
		{
			return;
		}

		bool allShapesGear = false;

		// For Voxel designs, allShapesGear stays false. Otherwise it depends only on the first
		// selected shape, not on every shape.
		if (editCanvasSaveInfo.designType != EnuDesignType.Voxel)
		{
			allShapesGear = selectedShapes.Count > 0 && selectedShapes[0].GetComponent<ViewShape>().IsGear;
		}
		
		// Rotation handles never count as on for Gears designs, even when rotationHandlesOn is
		// set.
		bool rotationHandlesIsOn = rotationHandlesOn && editCanvasSaveInfo.designType != EnuDesignType.Gears;

        switch (_mode)
        {
            case EnuManipulationMode.Normal:

				if (_menu && editCanvasSaveInfo.designType != EnuDesignType.Gears)
				{					
					_menu.SetActive(!rotationHandlesIsOn && showIcons);
				}

				_rotate.SetActive(showIcons);
				_scale.SetActive(!rotationHandlesIsOn && showIcons);

				// Shear appears only when handles are off and icons are requested, outside Voxel
				// designs, and either outside Gears or when the first shape is a gear whose mesh
				// name contains "custom".
				bool shouldShowShearIconNormal = !rotationHandlesIsOn && 
					showIcons && 
						editCanvasSaveInfo.designType != EnuDesignType.Voxel && 
						(editCanvasSaveInfo.designType != EnuDesignType.Gears || 
				         (allShapesGear && 
				 		selectedShapes[0].GetComponent<ViewShape>().dataModelMesh.meshName.Contains("custom")));

				_shear.SetActive(shouldShowShearIconNormal);
				
				if (_snapping)
				{
					_snapping.SetActive(editCanvasSaveInfo.designType != EnuDesignType.Voxel);
				}
				if (_capture)
				{
					_capture.SetActive(editCanvasSaveInfo.designType == EnuDesignType.Voxel);
				}

				_flip.SetActive(!rotationHandlesIsOn && showIcons);
				_duplicate.SetActive(!rotationHandlesIsOn && showIcons);

				// change shear icon to cogger if first shape is a gear
				UISprite shearIconBackgroundNormal = _shear.transform.Find("Background").GetComponent<UISprite>();
				UIButtonSelectable shearIconSelectableNormal = _shear.GetComponent<UIButtonSelectable>();
				UIButtonSelectable raiseIconSelectableNormal = _raise.GetComponent<UIButtonSelectable>();

				// The shear slot doubles as the cogger control for gears; the sprite and colour
				// are changed only while the icon is active.
				if (allShapesGear)
				{					
					if (_shear.activeSelf)
					{
						shearIconBackgroundNormal.spriteName = "edit-cogger"; 
						shearIconBackgroundNormal.color = GearsManager.Instance.gearSettingsShowing ? GearsManager.Instance.selectedColour : GearsManager.Instance.defaultColour;
					}
				}
				else
				{
					if (_shear.activeSelf)
					{
						shearIconBackgroundNormal.spriteName = "edit-skew";
						// isEnabled is set only in the non-gear branch, so a cogger icon keeps
						// whatever enabled state it had before.
						shearIconSelectableNormal.isEnabled = editCanvasSaveInfo.designType != EnuDesignType.Gears;
					}
				}

				// The raise button is disabled for Gears here, although _raise is hidden further
				// down in Normal mode anyway.
				raiseIconSelectableNormal.enabled = editCanvasSaveInfo.designType != EnuDesignType.Gears;
				

				// Gears designs have no menu: the standalone delete icon replaces the menu and its
				// items.
				if(editCanvasSaveInfo.designType == EnuDesignType.Gears)
				{
					_nonMenuDelete.SetActive(!rotationHandlesIsOn);
					_menuItemParent.SetActive(false);
					_menu.SetActive(false);
				}
				else if (_menuShowing || _menu == null)
				{
					if (_menuItemParent)
					{
						_menuItemParent.SetActive(!rotationHandlesIsOn && showIcons);
					}
					else
					{
						_delete.SetActive(!rotationHandlesIsOn && showIcons);
					}
				}
				else
				{
					if(_menuItemParent)
					{
						_menuItemParent.SetActive(false);
					}
					else
					{
						_delete.SetActive(false);
					}
					if(_nonMenuDelete)
					{
						_nonMenuDelete.SetActive(false);
					}
				}

				if (_menuBoolean != null)
				{
					// The boolean menu is offered only outside ToyDesigner and Voxel designs; its
					// items also follow _menuBooleanShowing.
					if(editCanvasSaveInfo.designType != EnuDesignType.ToyDesigner &&
						editCanvasSaveInfo.designType != EnuDesignType.Voxel)
					{
						_menuBoolean.SetActive(!rotationHandlesIsOn && showIcons);

						if (_menuBooleanShowing)
						{
							if (_menuBooleanItemParent)
							{
								_menuBooleanItemParent.SetActive(!rotationHandlesIsOn && showIcons);
							}
						}
						else
						{
							if (_menuBooleanItemParent)
							{
								_menuBooleanItemParent.SetActive(false);
							}
						}
					}
					else
					{
						_menuBoolean.SetActive(false);
						_menuBooleanItemParent.SetActive(false);
					}
				}

				// The 3D-only controls are always hidden in Normal mode; rotation handles follow
				// rotationHandlesIsOn.
				if (_extrude)
				{					
					_extrude.SetActive(false);
				}
				if (_raise)
				{
					_raise.SetActive(false);
				}
				if (_rotate3D)
				{
					_rotate3D.SetActive(false);
				}
				if (rotationHandles)
				{
					rotationHandles.SetActive(rotationHandlesIsOn);
				}

				if (_attachmentPoints != null)
				{
					foreach (GameObject attachment in _attachmentPoints)
					{
						attachment.SetActive(false);
					}
				}
				
				// The dimensions button is enabled in Normal mode, disabled in Attachment mode and
				// left unchanged in ThirdDimension mode.
				ReferenceManagerStart.Instance.dimensionsButton.enabled = true;

                break;
            case EnuManipulationMode.ThirdDimension:

				// Entering the lowered view moves the tutorial on when it is waiting for that
				// step.
				if (shaperTutorialActive && TutorialManager.Instance.awaitingLoweredView)
				{
					TutorialManager.Instance.ProgressTutorial(0);
				}

				// In ThirdDimension mode all 2D icons and menus are hidden, and only extrude,
				// raise, 3D rotate and the handles are considered.
				if (_menu != null) { _menu.SetActive(false); }
				// Icons for shape
				if (_menuItemParent)
				{
					_menuItemParent.SetActive(false);
				}
				else
				{
					_delete.SetActive(false);
				}
				if(_nonMenuDelete)
				{
					_nonMenuDelete.SetActive(false);
				}
				if (_menuBooleanItemParent) { _menuBooleanItemParent.SetActive(false); }
				_rotate.SetActive(false);
				_shear.SetActive(false);
				_scale.SetActive(false);
				if (_extrude) { _extrude.SetActive(!rotationHandlesIsOn && showIcons); }// show if allowed, not disabled by 2D mode etc
				if (_raise) { _raise.SetActive(!rotationHandlesIsOn && showIcons); }// show if allowed, not disabled by 2D mode etc

				// make it so we can't modify a 'gear', apart from the rotation toggle
				if (_rotate3D && !allShapesGear) { _rotate3D.SetActive(showIcons); } // show if allowed, not disabled by 2D mode etc
				if (rotationHandles) { rotationHandles.SetActive(rotationHandlesIsOn); }

				if (_attachmentPoints != null)
				{
					foreach (GameObject attachment in _attachmentPoints)
					{
						attachment.SetActive(false);
					}
				}

                break;
            case EnuManipulationMode.Attachment:
				
				if (_menu != null) { _menu.SetActive(false); }
				// Icons for shape
				if (_menuItemParent)
				{
					_menuItemParent.SetActive(false);
				}
				else
				{
					_delete.SetActive(false);
				}
				if (_menuBooleanItemParent) { _menuBooleanItemParent.SetActive(false); }
				_rotate.SetActive(false);
				_shear.SetActive(false);
				_scale.SetActive(false);
				if (_extrude) { _extrude.SetActive(false); }
				if (_raise) { _raise.SetActive(false); }
				if (_rotate3D) { _rotate3D.SetActive(false); }
				if (rotationHandles) { rotationHandles.SetActive(false); }

				// Attachment mode hides every other icon and is the only mode that shows the
				// attachment points.
				if (_attachmentPoints != null)
				{
					foreach (GameObject attachment in _attachmentPoints)
					{
						attachment.SetActive(true);
					}
				}
				
				ReferenceManagerStart.Instance.dimensionsButton.enabled = false;

                break;
        }
    }

	private GameObject CreateManipulationControl(GameObject prefab, string name, Transform parent = null)
	{
		GameObject clone = (GameObject)Instantiate(prefab);

		clone.name = name;

		// With no parent given, the control goes under panelManipulationControl.
		if (!parent) { parent = panelManipulationControl.transform; }

		// Setting transform.parent keeps the world position, so the local scale is reset to one
		// afterwards to undo any scale inherited from the parent.
		clone.transform.parent = parent;
		clone.tag = "ManipulationControls";
		clone.transform.localScale = Vector3.one;

		// Only the clone's root object takes the panel's layer, so raycasts with that layer's mask
		// can hit the root collider.
		clone.layer = panelManipulationControl.layer;

		// Clones of these icon prefabs register their background or icon sprite as a help button.
		// "SlicedSprite (WhiteSquare)" is preferred over "Icon", and nothing is added when neither
		// child exists.
		if (prefab == rotateIcon || prefab == scaleIcon || prefab == shearIcon || 
			prefab == intersectIcon || prefab == snappingIcon || prefab == subtractIcon || 
			prefab == raiseIcon || prefab == extrudeIcon || prefab == flipIcon)
		{
			// Rotate3D icon has different layout, and if it's got a help button validated, it throws everything off
			if (name != "Rotate3DIcon")
			{
				if (clone.transform.Find("SlicedSprite (WhiteSquare)") != null) {
					HelpManager.Instance.validHelpButtons.Add(clone.transform.Find("SlicedSprite (WhiteSquare)").GetComponent<UISprite>()); }
				else if (clone.transform.Find("Icon") != null) {
					HelpManager.Instance.validHelpButtons.Add(clone.transform.Find("Icon").GetComponent<UISprite>()); }
			}
		}

		return clone;
	}
	
	public void SetBirdsEyeView()
	{
		// Resetting before PlayForward makes the camera tween restart from its beginning on every
		// call instead of continuing from its last position.
		ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<TweenTransform>().ResetToBeginning();
		ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<TweenTransform>().PlayForward();
		ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().BirdsEyeView();
	}

	IEnumerator SetIconState()
	{
		// Waits one frame before reading the selection, so it reflects state set by calls made
		// earlier in the same frame.
		yield return null;

		if (selectedShapes != null && selectedShapes.Count > 0)
		{
			ViewShape selectedViewShape = selectedShapes[0].GetComponent<ViewShape>();

			if (_intersect && _subtract && selectedViewShape != null)
			{
				UIButtonSelectable intersectUIButton = _intersect.GetComponent<UIButtonSelectable>();
				UIButtonSelectable subtractUIButton = _subtract.GetComponent<UIButtonSelectable>();
				
				// The intersect and subtract toggles are selected from the first shape's CSG type;
				// at most one of them can match.
				bool showingIntersectIcon = selectedViewShape.dataModelShape.GetCSGType() == ModifierType.Intersect;
				bool showingSubtractIcon = selectedViewShape.dataModelShape.GetCSGType() == ModifierType.Subtract;
				
				intersectUIButton.ChangeSelection(showingIntersectIcon);
				subtractUIButton.ChangeSelection(showingSubtractIcon);
			}
			
			// The snapping and flip toggles mirror the first shape's model flags, and the two menu
			// toggles mirror _menuShowing and _menuBooleanShowing.
			_snapping.GetComponent<UIButtonSelectable>().ChangeSelection(selectedViewShape.dataModelShape.modelBase.isSnapping);
			_flip.GetComponent<UIButtonSelectable>().ChangeSelection(selectedViewShape.dataModelShape.modelBase.isFlipped);
			_menu.GetComponent<UIButtonSelectable>().ChangeSelection(_menuShowing);
			_menuBoolean.GetComponent<UIButtonSelectable>().ChangeSelection(_menuBooleanShowing);
		}
	}
}
