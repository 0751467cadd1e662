/*
 * Positions the on-screen handles and menu buttons that let the owner of a design rotate, shear,
 * scale and otherwise edit the current selection, either around a shape's local bounds or around a
 * box of voxels. Each control is created lazily the first time it is needed and then kept in a
 * field, so later calls only move, turn and resize the existing objects. Menu buttons are laid out
 * in rows and columns from the bounds corners using a step of 45 times the button's world scale
 * times 1.2, and the 3D controls are sized by currentControlScaler, which comes from how many
 * screen pixels a fixed panel offset covers. After placing the controls, the 3D paths pick a
 * manipulation mode if none is set, draw the box border, switch the controls on and start the
 * icon-state coroutine. ShapeAtPosition is a separate lookup of a shape by its position.
 */
using UnityEngine;
using PicaVoxel;

public partial class ShapeManager : MonoBehaviour
{
	/// <summary>
	/// Places the controls around bounds, which the 3D branch treats as local to the first selected
	/// shape and the 2D branch reads as world x and y. The rotation argument is copied onto the
	/// flat corner controls. When the application is Maker3D this reads selectedShapes[0], so at
	/// least one shape must be selected before calling.
	/// </summary>
	void CreateManipulationControls(Bounds bounds, Quaternion rotation)
	{
		// Returning here leaves any controls from an earlier call exactly as they were; nothing is
		// hidden, moved or rescaled.
		if (GetDesign().designType == EnuDesignType.Curator 
			|| Competition.Instance.browsingCompetitionEntries
			|| !DesignManager.Instance.ownerOfCurrentDesign)//cant manipulate design for curator,companion or if not owner
		{
			return;
		}

		// Rotate, shear and scale are used by both the 3D and 2D branches, so they are created
		// before the branch; each is made once and reused on later calls.
		if (_rotate == null)
		{
			_rotate = CreateManipulationControl(rotateIcon, "RotateIcon");
		}

        if (_shear == null)
		{
			_shear = CreateManipulationControl(shearIcon, "ShearIcon");
		}

		if (_scale == null)
		{
			_scale = CreateManipulationControl(scaleIcon, "ScaleIcon");
		}

        // The scale control's Background child shows the all-directions sprite when proportional
        // scaling is on; when it is off, the sprite name is left as it already is.
        scaleSprite = _scale.transform.Find("Background").GetComponent<UISprite>();
        if (scaleSprite != null)
        {
            if (GetOptionScaleProportional())
            {
                scaleSprite.spriteName = "edit-scale_all_directions";
            }
        }

		// Maker3D gets the full 3D set of handles and menu buttons; any other application falls
		// through to the else branch, which places four flat corner buttons.
		if (SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			if (_menu == null)
			{
				_menu = CreateManipulationControl(menuIcon, "MenuIcon");
			}

			// MenuItems is an empty parent under the manipulation panel with unit scale and zero
			// offset, so buttons parented to it get the same scale as controls parented straight
			// to the panel.
			if (_menuItemParent == null)
			{
				_menuItemParent = new GameObject();
                _menuItemParent.name = "MenuItems";
				_menuItemParent.transform.parent = panelManipulationControl.transform;
				_menuItemParent.transform.localScale = Vector3.one;
				_menuItemParent.transform.localPosition = Vector3.zero;
			}

			// MenuBooleanItems nests inside MenuItems and holds only the intersect and subtract
			// buttons, so anything done to the MenuItems object also reaches them through the
			// hierarchy.
			if (_menuBooleanItemParent == null)
			{
				_menuBooleanItemParent = new GameObject();
				_menuBooleanItemParent.name = "MenuBooleanItems";
				_menuBooleanItemParent.transform.parent = _menuItemParent.transform;
				_menuBooleanItemParent.transform.localScale = Vector3.one;
				_menuBooleanItemParent.transform.localPosition = Vector3.zero;
            }

			// Delete exists twice. This one sits in the menu column, while _nonMenuDelete is
			// parented to the panel itself and later placed on the menu button's own spot.
			if (_delete == null)
			{
				_delete = CreateManipulationControl(deleteIcon, "DeleteIcon", _menuItemParent.transform);
			}

			if (_nonMenuDelete == null)
			{
				_nonMenuDelete = CreateManipulationControl(deleteIcon, "DeleteIcon");
			}

			if (_flip == null)
			{
				_flip = CreateManipulationControl(flipIcon, "FlipIcon", _menuItemParent.transform);
			}

			if (_duplicate == null)
			{
				_duplicate = CreateManipulationControl(duplicateIcon, "DuplicateIcon", _menuItemParent.transform);
			}

			if (_snapping == null)
			{
				_snapping = CreateManipulationControl (snappingIcon, "SnappingIcon", _menuItemParent.transform);
			}

			// The group and bend buttons (read back as "GroupIcon" and "BendIcon" on release) start
			// grouping and bending; they sit in the menu column below duplicate.
			if (_group == null)
			{
				_group = CreateManipulationControl(groupIcon, "GroupIcon", _menuItemParent.transform);
			}

			if (_bend == null)
			{
				_bend = CreateManipulationControl(bendIcon, "BendIcon", _menuItemParent.transform);
			}

			if (_menuBoolean == null)
			{
				_menuBoolean = CreateManipulationControl (menuBooleanIcon, "MenuBooleanIcon", _menuItemParent.transform);
			}

			if (_intersect == null)
			{
				_intersect = CreateManipulationControl (intersectIcon, "IntersectIcon", _menuBooleanItemParent.transform);
			}
		
			if (_subtract == null)
			{
				_subtract = CreateManipulationControl (subtractIcon, "SubtractIcon", _menuBooleanItemParent.transform);
			}

            // Both buttons point selectableButtonRoot at their shared MenuBooleanItems parent,
            // which ties intersect and subtract to the same root. This runs on every call, not
            // only when the buttons are first made.
            _intersect.GetComponent<UIButtonSelectable>().selectableButtonRoot = _intersect.transform.parent;
            _subtract.GetComponent<UIButtonSelectable>().selectableButtonRoot = _subtract.transform.parent;

			if (_extrude == null)
			{
				_extrude = CreateManipulationControl (extrudeIcon, "ExtrudeIcon");
			}

			if (_raise == null)
			{
				_raise = CreateManipulationControl (raiseIcon, "RaiseIcon");
			}

			if (_rotate3D == null)
			{
				_rotate3D = CreateManipulationControl(rotateIcon, "Rotate3DIcon");
			}
		
			// When help mode is running, the help buttons are refreshed now that the full control
			// set exists.
			if (HelpManager.Instance.helping)
			{
				HelpManager.Instance.UpdateValidHelpButtons();
			}
		
			// The Vector2 converts to a Vector3 with z = 0, so padding pushes corners outward in x
			// and y but not in depth.
			Vector3 padding = Vector2.one * paddingMaker3D;
			
			// Only the first selected shape positions the controls; its localToWorldMatrix turns
			// each local corner below into a world position.
			GameObject selectedShape = selectedShapes[0];
			ViewShape selectedShapeshape = selectedShape.GetComponent<ViewShape>();
		
			#region Create Rotate Corner Control:  Top right on model.
			
			Vector3 modelRotation;
			
			float cornerPosY;
			
			{
				Matrix4x4 modelRotationMatrix = selectedShape.transform.localToWorldMatrix;
				// modelRotation is the world position of the centre of the bounds' +z face. It is
				// used only at the end, to set the raise button's selection state.
				modelRotation = modelRotationMatrix.MultiplyPoint(bounds.center + new Vector3(0, 0, bounds.extents.z));
				
				// For a flipped model, the x of each corner below is negated, so a control placed
				// on the left in local space moves to the right and the reverse.
				float modelRotationValue = 1f;
				if (selectedShapeshape.dataModelShape.modelBase.isFlipped)
				{
					modelRotationValue = -1f;
				}
				
				// Top-right corner: one padding beyond the x and y extents, on the +z face. For
				// example, extents (2, 1, 0.5), padding 0.5 and no flip give a local offset of
				// (2.5, 1.5, 0.5) from the bounds centre.
				Vector3 corner = new Vector3(modelRotationValue * (bounds.extents.x + padding.x),
				                                 bounds.extents.y + padding.y,
				                                 bounds.extents.z);
				
              
				_rotate.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                // The flat controls take the rotation passed in rather than the shape's own, so
                // they keep whatever facing the caller chose.
                _rotate.transform.rotation = rotation;
                _rotate.transform.localScale = Vector3.one;
				
				//Figure out what size the icons should be.
				CameraOrbit cam = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
                // Size is measured in screen pixels. The orbit target is moved into panel space
                // and shifted 135/20 = 6.75 panel units along the camera's right axis. It is then
                // moved back to world space, and both points are projected to the screen.
                Vector3 origin = cam.GetCurrentTargetPos();
				Vector3 originLocal = panelManipulationControl.transform.worldToLocalMatrix.MultiplyPoint(origin);
				Vector3 originScreen = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(origin);

				Vector3 ppp = ReferenceManagerSplash.Instance.editorShapesCamera.transform.right;
				Vector3 ppplocal = panelManipulationControl.transform.worldToLocalMatrix.MultiplyVector(ppp);
				
				Vector3 pppLocalDesired = panelManipulationControl.transform.localToWorldMatrix.MultiplyPoint(originLocal + ppplocal * 135.0f / 20.0f);
				Vector3 pppScreen = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(pppLocalDesired);
				Vector3 diff = pppScreen - originScreen;
				Vector3 units = pppLocalDesired - origin;
				
				// dist is the mean of the absolute x and y pixel differences, so a purely
				// horizontal shift of 20 pixels gives a dist of 10.
				float dist = 0.5f * (Mathf.Abs(diff.x) + Mathf.Abs(diff.y));

				// currentControlScaler aims that offset at 30 pixels, and the next line pulls it
				// 20% back towards 1. For example, dist 15 gives 2, which becomes 1.8; dist 60
				// gives 0.5, which becomes 0.6.
				currentControlScaler = 30.0f / dist;

				//Scale the control size down to reduce the effect:
				currentControlScaler = 1f + (currentControlScaler - 1f) * 0.8f;
                
                float width_20 = currentControlScaler * dist;
				
				// currentControlScaler is a field, so the value stays on the instance after this
				// call; each 3D control below is scaled by it.
				_rotate.transform.localScale = currentControlScaler * Vector3.one;
				
				#endregion

				#region Create shear control: Bottom left on model.
			
				// Shear goes to the bottom-left corner: x and y are both pushed out past the
				// extents by padding, and x is mirrored for flipped models.
				corner = new Vector3(modelRotationValue * (-bounds.extents.x - padding.x),
				                     -bounds.extents.y - padding.y,
				                     bounds.extents.z);
				
				_shear.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _shear.transform.rotation = rotation;
				_shear.transform.localScale = currentControlScaler * Vector3.one;
			
				#endregion
		
				#region Create Scale Corner Control:  Bottom right on model.
                corner = new Vector3(modelRotationValue * ( bounds.extents.x + padding.x),
				                     -bounds.extents.y - padding.y,
				                     bounds.extents.z);
				
				_scale.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _scale.transform.rotation = rotation;
				_scale.transform.localScale = currentControlScaler * Vector3.one;
			
				#endregion
		
				#region Create Menu Corner Control:  Top Left on model.
				corner = new Vector3(modelRotationValue * (-bounds.extents.x - padding.x),
				                     bounds.extents.y + padding.y,
				                     bounds.extents.z);
				
				_menu.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _menu.transform.rotation = rotation;
				_menu.transform.localScale = currentControlScaler * Vector3.one; 
				// menuCorner keeps the menu's local offset so that _nonMenuDelete can be placed on
				// exactly the same spot below.
				Vector3 menuCorner = corner;
				
				#endregion
		
				#region Create Delete Corner Control:  Top left on model.
				// Delete sits one button step up and one step left of the menu corner, diagonally
				// out from it. The step is lossyScale × 45 × 1.2. lossyScale is read before this
				// call sets localScale, so it reflects the scale the button already had, including
				// its parents. For example, a lossyScale of 0.01 gives a step of 0.54.
				corner = new Vector3(modelRotationValue * (-bounds.extents.x - padding.x - _delete.transform.lossyScale.x * 45 * 1.2f),
				                     bounds.extents.y + padding.y + _delete.transform.lossyScale.y * 45 * 1.2f,
				                     bounds.extents.z);
				
				_delete.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _delete.transform.rotation = rotation;
                _delete.transform.localScale = currentControlScaler * Vector3.one;

				// _nonMenuDelete shares the menu button's position and rotation; its scale is not
				// set here.
				_nonMenuDelete.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + menuCorner);
                _nonMenuDelete.transform.rotation = rotation;

				#endregion
		
				#region Create Combine Corner Control:  Top left on model.
				// The boolean buttons run leftward along the menu's row at 1.2, 2.4 and 3.6 steps:
				// menuBoolean first, then intersect, then subtract.
				corner = new Vector3(modelRotationValue * (-bounds.extents.x - padding.x - _menuBoolean.transform.lossyScale.x * 45 * 1.2f),
				                     bounds.extents.y + padding.y,
                                     bounds.extents.z);
                
				_menuBoolean.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _menuBoolean.transform.rotation = rotation;
				_menuBoolean.transform.localScale = currentControlScaler * Vector3.one;
				#endregion
		
				#region Create Intersect Corner Control:  Top left on model.
				
				// Intersect is parented to MenuBooleanItems, but its position is set in world
				// space like every other control here.
				corner = new Vector3(modelRotationValue * (-bounds.extents.x - padding.x - _intersect.transform.lossyScale.x * 45 * 2.4f),
				                     bounds.extents.y + padding.y,
				                     bounds.extents.z);
				
				_intersect.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _intersect.transform.rotation = rotation;
				_intersect.transform.localScale = currentControlScaler * Vector3.one;
				#endregion
		
				#region Create Subtract Corner Control:  Top left on model.
				
				corner = new Vector3(modelRotationValue * (-bounds.extents.x - padding.x - _subtract.transform.lossyScale.x * 45 * 3.6f),
				                     bounds.extents.y + padding.y,
				                     bounds.extents.z);
				
				_subtract.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _subtract.transform.rotation = rotation;
				_subtract.transform.localScale = currentControlScaler * Vector3.one;
				#endregion

				// For ToyDesigner canvases, the left column below is raised by one button step;
				// for other design types, cornerPosY stays 0. This check reads editCanvasSaveInfo,
				// not GetDesign().
				cornerPosY = 0;
				if (editCanvasSaveInfo.designType == EnuDesignType.ToyDesigner)
				{
					cornerPosY = _menuBoolean.transform.lossyScale.y * 45 * 1.2f;
				}
		
				#region Create Snapping Control:  Left on shape handles.              
				// Snapping, flip and duplicate form a column one step left of the bounds, at 1, 2
				// and 3 steps below the menu row before cornerPosY is added. For example, a step
				// of 0.54 puts flip 1.08 below the padded top edge.
				corner = new Vector3(modelRotationValue * (-bounds.extents.x - padding.x - _snapping.transform.lossyScale.x * 45 * 1.2f),
				                     bounds.extents.y + padding.y + cornerPosY - _snapping.transform.lossyScale.y * 45 * 1.2f,
				                     bounds.extents.z);
				
				_snapping.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _snapping.transform.rotation = rotation;
				_snapping.transform.localScale = currentControlScaler * Vector3.one;
				#endregion

				#region Create Flip Corner Control:  Left on shape handles.
					corner = new Vector3(modelRotationValue * (-bounds.extents.x - padding.x - _flip.transform.lossyScale.x * 45 * 1.2f),
					                     bounds.extents.y + padding.y + cornerPosY - _flip.transform.lossyScale.y * 45 * 2.4f,
					                     bounds.extents.z);
				
				_flip.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _flip.transform.rotation = rotation;
				_flip.transform.localScale = currentControlScaler * Vector3.one;
				#endregion
		
				#region Create Duplicate Corner Control:  Left on shape handles.
				corner = new Vector3(modelRotationValue * (-bounds.extents.x - padding.x - _duplicate.transform.lossyScale.x * 45 * 1.2f),
				                     bounds.extents.y + padding.y + cornerPosY - _duplicate.transform.lossyScale.y * 45 * 3.6f,
				                     bounds.extents.z);
				                     
				
				_duplicate.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
                _duplicate.transform.rotation = rotation;
				_duplicate.transform.localScale = currentControlScaler * Vector3.one;
				// Group and bend continue the column from the duplicate position, one and two more
				// steps down. The offset is subtracted in local y only, so the flip does not
				// mirror it.
				_group.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + corner - new Vector3(0, _group.transform.lossyScale.y * 45 * 1.2f, 0));
				_group.transform.rotation = rotation;
				_group.transform.localScale = currentControlScaler * Vector3.one;
				_bend.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + corner - new Vector3(0, _bend.transform.lossyScale.y * 45 * 2.4f, 0));
				_bend.transform.rotation = rotation;
				_bend.transform.localScale = currentControlScaler * Vector3.one;
				#endregion

				#region Create Extrude Other Corner Control.
				// Extrude floats on the local -z side, 7 × scaler beyond the face, so the gap
				// grows with the icon size. It looks along the camera's view, with its up set to
				// the shape's forward axis.
				corner = new Vector3(0, 0, -bounds.extents.z - 7.0f * currentControlScaler);
				_extrude.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
					bounds.center + corner);
				_extrude.transform.rotation = Quaternion.LookRotation(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, selectedShape.transform.forward);
				_extrude.transform.localScale = currentControlScaler * Vector3.one;
				#endregion
		
				#region Create Raise Other Corner Control.
				// Raise mirrors extrude on the +z side, at the same 7 × scaler gap.
				corner = new Vector3(0, 0, bounds.extents.z + 7.0f * currentControlScaler);
            
				_raise.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(
                    bounds.center + corner);
				_raise.transform.rotation = Quaternion.LookRotation(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, selectedShape.transform.forward);
				_raise.transform.localScale = currentControlScaler * Vector3.one;
				#endregion
		
                #region Create Rotate3D Icon
                corner = new Vector3(0, 0, -bounds.extents.z - 7.0f * currentControlScaler);
                
                Vector3 extents = Vector3.zero;
                // The two dot products measure how closely the camera's view matches the shape's
                // right and up axes. The axis with the larger magnitude wins, and its sign picks
                // which edge of the -z face gets the icon. For example, adotx 0.8 and adoty 0.3
                // put the icon at (0, -ey, -ez) and turn it to look along -right.
                float adotx = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, selectedShape.transform.right);
                float adoty = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, selectedShape.transform.up);
                if (Mathf.Abs(adotx) > Mathf.Abs(adoty))
				{
                    if (adotx > 0)
					{
                        extents = new Vector3(0, -bounds.extents.y, -bounds.extents.z);
                        // Each case looks along one shape axis with the shape's forward as up,
                        // then adds a -90° turn about the icon's own z axis.
                        _rotate3D.transform.rotation = Quaternion.LookRotation(-selectedShape.transform.right, selectedShape.transform.forward) * Quaternion.AngleAxis(-90f, Vector3.forward);
                    }
                    else
					{
                        extents = new Vector3(0, bounds.extents.y, -bounds.extents.z);
                        _rotate3D.transform.rotation = Quaternion.LookRotation( selectedShape.transform.right, selectedShape.transform.forward) * Quaternion.AngleAxis(-90f, Vector3.forward);
                    }
                }
                else
				{
                    if (adoty > 0)
					{
                        extents = new Vector3(bounds.extents.x, 0, -bounds.extents.z);
                        _rotate3D.transform.rotation = Quaternion.LookRotation(-selectedShape.transform.up, selectedShape.transform.forward) * Quaternion.AngleAxis(-90f, Vector3.forward);
                    }
                    else
					{
                        extents = new Vector3(-bounds.extents.x, 0, -bounds.extents.z);
                        _rotate3D.transform.rotation = Quaternion.LookRotation(selectedShape.transform.up, selectedShape.transform.forward) * Quaternion.AngleAxis(-90f, Vector3.forward);
                    }
                }
                
                _rotate3D.transform.position = selectedShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + extents);
                _rotate3D.transform.localScale = currentControlScaler * Vector3.one;
                #endregion

                // Raise is shown selected when the world z of the +z face centre is more than 1
                // away from zero in either direction.
                _raise.GetComponent<UIButtonSelectable>().ChangeSelection(Mathf.Abs(modelRotation.z) > 1f);
            }

			// An Off mode is resolved first so the checks below see a real mode. Normal and
			// ThirdDimension draw the box border, Attachment shows the attachment display, and any
			// other mode draws neither.
			if (mode == EnuManipulationMode.Off)
			{
				EvaluateMode();
			}
            if (mode == EnuManipulationMode.Normal || mode == EnuManipulationMode.ThirdDimension)
			{
				Create3DBoxBorder(Vector3.zero,Vector3.zero);
            }
			else if (mode == EnuManipulationMode.Attachment)
			{
				CreateAttachmentDisplay ();
			}

            // The rotation handles are instantiated from the prefab once, and only if the prefab
            // is assigned. On each call they are reparented to the current shape, placed at its
            // bounds centre with no local rotation, and scaled like the icons.
            if (rotationHandles == null && rotationHandlePrefab != null)
            {
                rotationHandles = Instantiate(rotationHandlePrefab) as GameObject;
            }

            if (rotationHandles != null)
            {
                rotationHandles.transform.parent = selectedShape.transform;
                rotationHandles.transform.localPosition = bounds.center;
                rotationHandles.transform.localRotation = Quaternion.identity;
                rotationHandles.transform.localScale = currentControlScaler * Vector3.one;
            }

            // The controls are switched on only after all positions are set. SetIconState then
            // runs as a coroutine, so its work can continue over later frames.
            SetActiveManipulationControls(true);
            StartCoroutine(SetIconState());
		}
		else
		{
			//Create single button corners for 2D: (rotate-delete-shear-scale)
			if (_delete == null)
			{
				// Outside Maker3D, delete is parented to the panel directly rather than to a menu
				// parent.
				_delete = CreateManipulationControl(deleteIcon, "DeleteIcon");
			}
		
			// Here the bounds are read in world x and y with no shape transform, and the corners
			// are projected at a fixed world z of 2.
			float right = bounds.center.x + bounds.extents.x;
			float top = bounds.center.y + bounds.extents.y;
			float left = bounds.center.x - bounds.extents.x;
			float bottom = bounds.center.y - bounds.extents.y;
		
			Vector3 topRight = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(right, top, 2));
			Vector3 bottomLeft = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(left, bottom, 2));
			
			// Screen positions become panel coordinates centred on the middle of the screen. Half
			// the screen size is subtracted, the result is rounded to whole pixels and multiplied
			// by the UI root's pixel size adjustment, and then 30 units are added outward. For
			// example, width 1000, topRight.x 700 and adjustment 1 give 200 + 30 = 230.
			topRight = new Vector3(((Mathf.Round(topRight.x - (Screen.width * 0.5f)) * ReferenceManagerStart.Instance.mainUiRoot.pixelSizeAdjustment) + 30),
			                       ((Mathf.Round(topRight.y - (Screen.height * 0.5f)) * ReferenceManagerStart.Instance.mainUiRoot.pixelSizeAdjustment) + 30),
			                       2.0f);
			
			bottomLeft = new Vector3(((Mathf.Round(bottomLeft.x - (Screen.width * 0.5f))) * ReferenceManagerStart.Instance.mainUiRoot.pixelSizeAdjustment - 30),
			                         ((Mathf.Round(bottomLeft.y - (Screen.height * 0.5f))) * ReferenceManagerStart.Instance.mainUiRoot.pixelSizeAdjustment - 30),
			                         2.0f);
			
			// Each control uses localPosition, so the values above are read in the panel's space.
			// The scale and delete corners combine the x of one computed point with the y of the
			// other.
			_rotate.transform.localPosition = topRight;
			_shear.transform.localPosition = bottomLeft;
			_scale.transform.localPosition = new Vector3(topRight.x, bottomLeft.y, 2);
			_delete.transform.localPosition = new Vector3(bottomLeft.x, topRight.y, 2);

			_rotate.SetActive(true);
			_shear.SetActive(true);
			_scale.SetActive(true);
			_delete.SetActive(true);

			// The 2D branch skips mode evaluation and draws the border with zero arguments.
			Create3DBoxBorder(Vector3.zero,Vector3.zero);
		}
	}

    /// <summary>
    /// Turns the box's BottomLeftFront and TopRightBack voxels into world positions through the
    /// current frame of the terrain's voxel object, then passes them to the overload below. A null
    /// box does nothing.
    /// </summary>
    public void CreateVoxelManipulationControls(PicaVoxelBox bounds, Vector3 rotation, bool showIcons = true)
    {
        if (bounds != null)
        {
            CreateVoxelManipulationControls(
                Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(bounds.BottomLeftFront), 
                Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(bounds.TopRightBack), 
                rotation, 
                showIcons);
        }
    }

    /// <summary>
    /// In the voxel version, corners are world positions and the box turns by a single quantised
    /// angle around its centre rather than through a shape transform. Its menu has delete, flip,
    /// duplicate and capture, but no snapping, group, bend or boolean buttons. Outside Maker3D it
    /// only creates rotate, shear and scale and does not place them.
    /// </summary>
    public void CreateVoxelManipulationControls(Vector3 bottomLeftFront, Vector3 topRightBack, Vector3 rotationQuantised, bool showIcons = true)
    {
        // This is the same ownership guard as the shape path; returning here leaves existing
        // controls untouched.
        if (GetDesign().designType == EnuDesignType.Curator
            || Competition.Instance.browsingCompetitionEntries
            || !DesignManager.Instance.ownerOfCurrentDesign)//cant manipulate design for curator,companion or if not owner
        {
            return;
        }
        
        if (_rotate == null)
        {
            _rotate = CreateManipulationControl(rotateIcon, "RotateIcon");
        }

        if (_shear == null)
        {
            _shear = CreateManipulationControl(shearIcon, "ShearIcon");
        }

        if (_scale == null)
        {
            _scale = CreateManipulationControl(scaleIcon, "ScaleIcon");
        }
        
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            if (_menu == null)
            {
                _menu = CreateManipulationControl(menuIcon, "MenuIcon");
            }

            if (_menuItemParent == null)
            {
                _menuItemParent = new GameObject();
                _menuItemParent.name = "MenuItems";
                _menuItemParent.transform.parent = panelManipulationControl.transform;
                _menuItemParent.transform.localScale = Vector3.one;
                _menuItemParent.transform.localPosition = Vector3.zero;
            }

            if (_delete == null)
            {
                _delete = CreateManipulationControl(deleteIcon, "DeleteIcon", _menuItemParent.transform);
            }
                        
            if (_flip == null)
            {
                _flip = CreateManipulationControl(flipIcon, "FlipIcon", _menuItemParent.transform);
            }

            if (_duplicate == null)
            {
                _duplicate = CreateManipulationControl(duplicateIcon, "DuplicateIcon", _menuItemParent.transform);
            }

            // Capture exists only in the voxel path, where it joins the menu column two steps
            // below flip.
            if (_capture == null)
            {
                _capture = CreateManipulationControl(captureIcon, "CaptureIcon", _menuItemParent.transform);
            }
            
            if (_extrude == null)
            {
                _extrude = CreateManipulationControl(extrudeIcon, "ExtrudeIcon");
            }

            if (_raise == null)
            {
                _raise = CreateManipulationControl(raiseIcon, "RaiseIcon");
            }
            
            if (_rotate3D == null)
            {
                _rotate3D = CreateManipulationControl(rotateIcon, "Rotate3DIcon");
            }
            
            //Figure out what size the icons should be.
            CameraOrbit cam = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
            // Sizing matches the shape path: currentControlScaler aims the 6.75-unit panel offset
            // at 30 pixels and is damped 20% towards 1.
            Vector3 origin = cam.GetCurrentTargetPos();
            Vector3 originLocal = panelManipulationControl.transform.worldToLocalMatrix.MultiplyPoint(origin);
            Vector3 originScreen = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(origin);

            Vector3 ppp = ReferenceManagerSplash.Instance.editorShapesCamera.transform.right;
            Vector3 ppplocal = panelManipulationControl.transform.worldToLocalMatrix.MultiplyVector(ppp);

            Vector3 pppLocalDesired = panelManipulationControl.transform.localToWorldMatrix.MultiplyPoint(originLocal + ppplocal * 135.0f / 20.0f);
            Vector3 pppScreen = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(pppLocalDesired);
            Vector3 diff = pppScreen - originScreen;
            Vector3 units = pppLocalDesired - origin;

            float dist = 0.5f * (Mathf.Abs(diff.x) + Mathf.Abs(diff.y));

            currentControlScaler = 30.0f / dist;

            //Scale the control size down to reduce the effect:
            currentControlScaler = 1f + (currentControlScaler - 1f) * 0.8f;

            float width_20 = currentControlScaler * dist;

            // half adds half a unit beyond each x and y extent, doing the job that padding does in
            // the shape path.
            Vector3 half = Vector3.one * 0.5f;
            Vector3 bounds_center = new Vector3(0.5f * (topRightBack.x + bottomLeftFront.x), 0.5f * (topRightBack.y + bottomLeftFront.y), 0.5f * (topRightBack.z + bottomLeftFront.z));
            // extents.z is taken as front minus back, the reverse of x and y, and the corners
            // below use -extents.z. Before rotation, the flat controls therefore lie on the plane
            // z = topRightBack.z. For example, front z 4 and back z 0 give centre 2, extents.z 2,
            // and a corner at z = 2 − 2 = 0.
            Vector3 extents = new Vector3(0.5f * (topRightBack.x - bottomLeftFront.x), 0.5f * (topRightBack.y - bottomLeftFront.y), 0.5f * (bottomLeftFront.z - topRightBack.z));
            Vector3 corner = new Vector3(extents.x + half.x,
                                     extents.y + half.y,
                                     -extents.z);

            Quaternion rot = Quaternion.identity;
            // Only one axis of rotationQuantised is used: the first non-zero of x, y and z, in
            // that order, turning about the negative of that axis. For example, (0, 90, 0) gives a
            // 90° turn about -y, and all zeros gives s = 0, which is the identity rotation.
            float s = rotationQuantised.x != 0 ? rotationQuantised.x : (rotationQuantised.y != 0 ? rotationQuantised.y : rotationQuantised.z);
            Vector3 axis = rotationQuantised.x != 0 ? new Vector3(-1f, 0f, 0f) : (rotationQuantised.y != 0 ? new Vector3(0f, -1f, 0f) : new Vector3(0f, 0f, -1f));
            rot = Quaternion.AngleAxis(s, axis);

            // Each position is rot applied to an offset from the centre, so the whole layout turns
            // about bounds_center. rot is also stored in currentSelectionRotation so it is
            // available after this call.
            _rotate.transform.position = rot * corner + bounds_center;
            _rotate.transform.rotation = rot;
            _rotate.transform.localScale = currentControlScaler * Vector3.one;
            currentSelectionRotation = rot;

            corner = new Vector3(-extents.x - half.x,
                     -extents.y - half.y,
                     -extents.z);

            _shear.transform.position = rot * corner + bounds_center;
            _shear.transform.rotation = rot;
            _shear.transform.localScale = currentControlScaler * Vector3.one;

            corner = new Vector3(extents.x + half.x,
                                     -extents.y - half.y,
                                     -extents.z);

            _scale.transform.position = rot * corner + bounds_center;
            _scale.transform.rotation = rot;
            _scale.transform.localScale = currentControlScaler * Vector3.one;

            corner = new Vector3(-extents.x - half.x,
                                     extents.y + half.y,
                                     -extents.z);

            _menu.transform.position = rot * corner + bounds_center;
            _menu.transform.rotation = rot;
            _menu.transform.localScale = currentControlScaler * Vector3.one;

            // buttonSpacing comes from the menu button's world scale, and this one value spaces
            // the whole menu column. Delete goes diagonally up-left of the menu, then flip,
            // duplicate and capture go one step left at 0, 1 and 2 steps down.
            float buttonSpacing = _menu.transform.lossyScale.x * 45 * 1.2f;
            corner = new Vector3(-extents.x - half.x - buttonSpacing,
                                     extents.y + half.y + buttonSpacing,
                                     -extents.z);

            _delete.transform.position = rot * corner + bounds_center;
            _delete.transform.rotation = rot;
            _delete.transform.localScale = currentControlScaler * Vector3.one;

            corner = new Vector3(-extents.x - half.x - buttonSpacing,
                                     extents.y + half.y,
                                     -extents.z);

            _flip.transform.position = rot * corner + bounds_center;
            _flip.transform.rotation = rot;
            _flip.transform.localScale = currentControlScaler * Vector3.one;

            corner = new Vector3(-extents.x - half.x - buttonSpacing,
                                     extents.y + half.y - buttonSpacing,
                                     -extents.z);

            _duplicate.transform.position = rot * corner + bounds_center;
            _duplicate.transform.rotation = rot;
            _duplicate.transform.localScale = currentControlScaler * Vector3.one;

            corner = new Vector3(-extents.x - half.x - buttonSpacing,
                                     extents.y + half.y - buttonSpacing * 2,
                                     -extents.z);

            _capture.transform.position = rot * corner + bounds_center;
            _capture.transform.rotation = rot;
            _capture.transform.localScale = currentControlScaler * Vector3.one;

            // Before rotation, extrude sits on the bottomLeftFront z plane shifted by −7 × scaler,
            // and raise sits on the topRightBack z plane shifted by +7 × scaler. Both look along
            // the camera's view with world forward as up.
            corner = new Vector3(0, 0, extents.z - 7.0f * currentControlScaler);
            _extrude.transform.position = rot * corner + bounds_center;
            _extrude.transform.rotation = Quaternion.LookRotation(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, Vector3.forward);
            _extrude.transform.localScale = currentControlScaler * Vector3.one;

            corner = new Vector3(0, 0, -extents.z + 7.0f * currentControlScaler);
            _raise.transform.position = rot * corner + bounds_center;
            _raise.transform.rotation = Quaternion.LookRotation(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, Vector3.forward);
            _raise.transform.localScale = currentControlScaler * Vector3.one;

            Vector3 rotationVector = Vector3.zero;
            // Unlike the shape path, the facing test uses world right and up. The icon is placed 2
            // units past the y or x extent in the box's centre plane, and rot then turns that
            // offset with the box.
            float adotx = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, Vector3.right);
            float adoty = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, Vector3.up);
            if (Mathf.Abs(adotx) > Mathf.Abs(adoty))
            {
                if (adotx > 0)
                {
                    rotationVector = new Vector3(0, -extents.y - 2, 0);
                    _rotate3D.transform.rotation = Quaternion.LookRotation(-Vector3.right, Vector3.forward) * Quaternion.AngleAxis(-90f, Vector3.forward);
                }
                else
                {
                    rotationVector = new Vector3(0, extents.y + 2, 0);
                    _rotate3D.transform.rotation = Quaternion.LookRotation(Vector3.right, Vector3.forward) * Quaternion.AngleAxis(-90f, Vector3.forward);
                }
            }
            else
            {
                if (adoty > 0)
                {
                    rotationVector = new Vector3(extents.x + 2, 0, 0);
                    _rotate3D.transform.rotation = Quaternion.LookRotation(-Vector3.up, Vector3.forward) * Quaternion.AngleAxis(-90f, Vector3.forward);
                }
                else
                {
                    rotationVector = new Vector3(-extents.x - 2, 0, 0);
                    _rotate3D.transform.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward) * Quaternion.AngleAxis(-90f, Vector3.forward);
                }
            }

            _rotate3D.transform.position = rot * rotationVector + bounds_center;
            _rotate3D.transform.localScale = currentControlScaler * Vector3.one;

            // After an Off mode is resolved, the border is drawn from the real corners. showIcons
            // is passed to the border and also decides whether SetActiveManipulationControls turns
            // the controls on or off.
            if (mode == EnuManipulationMode.Off)
            {
                EvaluateMode();
            }

            Create3DBoxBorder(bottomLeftFront, topRightBack, showIcons);
            SetActiveManipulationControls(showIcons);
            StartCoroutine(SetIconState());
        }

        
    }

	/// <summary>
	/// Returns the first shape in shapes within 0.1 units of position (squared distance under
	/// 0.01), or null when none is that close or the list is empty. For example, a shape at (1, 0,
	/// 0) matches (1.05, 0, 0), squared distance 0.0025, but not (1.2, 0, 0), squared distance
	/// 0.04.
	/// </summary>
	public GameObject ShapeAtPosition(Vector3 position)
	{
		foreach (GameObject go in shapes)
		{
			if ((position - go.transform.position).sqrMagnitude < 0.01f)
			{
				return go;
			}
		}

		return null;
	}
}
