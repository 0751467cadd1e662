/*
 * Editor canvas actions for the shape editor: option toggles (proportional scaling, rotation
 * handles, mirroring), camera zoom and reset, adding shapes, deleting shapes, and short-lived UI
 * such as the save icon and the top message. Shapes are tracked in the shared lists shapes,
 * dataShapes and selectedShapes. The mesh-ID overload of AddShape appends to both dataShapes and
 * shapes, and AddAndSelectShape then selects the last entry of shapes. Deletion runs DeleteShape,
 * which records undo and then calls RemoveShapes, followed by OnSelectionChanged and
 * ActionComplete. The zoom methods finish in OnZoom, which recomputes mesh bounds, rebuilds the
 * manipulation controls and updates the zoom buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml.Serialization;
using SmartLocalization;
using RENDERER = System.Int32;
using MESH = System.Int32;
using VERTEXBUFFER = System.Int32;
using INDEXBUFFER = System.Int32;
using EFFECT = System.Int32;
using Vectrosity;


public partial class ShapeManager : MonoBehaviour
{
    /// <summary>
    /// Inverts the stored proportional-scale option and returns the new value. The value is
    /// persisted to PlayerPrefs as 1 or 0, and the scale button sprite is updated to match.
    /// </summary>
    public bool ToggleOptionScale()
    {
        bool opt = GetOptionScaleProportional();
        opt = !opt;

        // Each design type keeps its own setting, and Shaper is used when no canvas is open.
        // Concatenating an enum gives its name, so a Voxel canvas uses the key
        // "OptionScaleProportional-Voxel".
        string prefsKey = "OptionScaleProportional-" + (editCanvasSaveInfo == null ? EnuDesignType.Shaper : editCanvasSaveInfo.designType);
        PlayerPrefs.SetInt(prefsKey, opt ? 1 : 0);

        if (scaleSprite != null)
        {
            if (opt)
            {
                scaleSprite.spriteName = "edit-scale_all_directions";
            }
            else
            {
                scaleSprite.spriteName = "edit-scale";
            }
        }

        return opt;
    }
    
    /// <summary>
    /// Mirrors the first selected shape only, so at least one shape must be selected or the index
    /// access throws. In help mode it plays the Mirror movie instead and changes nothing.
    /// </summary>
    public void FlipShape()
    { 
        if (HelpManager.Instance.helping)
        {
            HelpManager.Instance.PlayMovie("Mirror");
            return;
        }

        // _usedFlip is set before the award call, so the points are awarded at most once while
        // this instance lives, and only while online.
        if (SocialManager.Instance.m_bIsConnectedToInternet && !_usedFlip)
        {
            _usedFlip = true;
            SocialManager.Instance.AwardPoints("used_control_flip");
        }

        var shape = selectedShapes[0].GetComponent<ViewShape>();
        // The isFlipped flag and the negated x scale are changed together. The data-model overload
        // of AddShape reapplies the flag by negating x again when it rebuilds a shape.
        shape.dataModelShape.modelBase.isFlipped = !shape.dataModelShape.modelBase.isFlipped;
        shape.transform.localScale = new Vector3(-shape.transform.localScale.x, shape.transform.localScale.y, shape.transform.localScale.z);
        Bounds boundsAfterFlip = shape.meshForCollision.bounds;
        // The manipulation controls are rebuilt from the collision mesh bounds so they surround
        // the mirrored shape, keeping the current selection rotation.
        CreateManipulationControls(boundsAfterFlip, currentSelectionRotation);
        ActionComplete();

        uiActionMade = true;
    }

    public bool ToggleRotationHandles()
    {
        // The handles are toggled first so that the dimension overlay and the 3D rotate points
        // below read the new value.
        rotationHandlesOn = !rotationHandlesOn;
        if (selectedShapes.Count > 0)
        {
            SetActiveManipulationControls(true);
            StartCoroutine(SetIconState());
        }

        if (DimensionsManager.Instance._enabled)
        {
            // The dimension overlay is shown only while the rotation handles are off, and it is
            // refreshed right away when it comes back on.
            DimensionsManager.Instance.SetAllActive(!rotationHandlesOn, Instance.mode);
            if (!rotationHandlesOn)
                DimensionsManager.Instance.UpdateNow();
        }

        if (_3DrotatePoints != null)
        {
            // While the handles are on, the 3D rotate points are hidden. When the handles are off,
            // the points return only in ThirdDimension mode; in other modes they keep their
            // current state.
            if (rotationHandlesOn)
                _3DrotatePoints.active = false;
            else if (mode == EnuManipulationMode.ThirdDimension)
                _3DrotatePoints.active = true;
        }


        return rotationHandlesOn;
    }

    public void SelectAttachmentPoint(Transform attachmentPoint)
    {
        selectedAttachmentPoint = attachmentPoint.gameObject;
        CreateAttachmentDisplay();
        uiActionMade = true;
    }

    /// <summary>
    /// Double-tap style zoom. At the default orthographic size it zooms in. Otherwise it recenters
    /// when the bottom panel is visible, or returns to normal zoom unless the shape editor is open.
    /// </summary>
    public void ZoomEvent(bool zoomAtTouchPosition)
    {
        if (ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize == DEFAULT_ZOOM_FACTOR)
            ZoomIn(zoomAtTouchPosition);
        else
        {
            if (PanelSlider.bottomPanelVisible)
                ReCenterDesignToCamera();
            else
            {
                if (ShapeEditor.IsShapeEditorEnabled)
                    return;
                ZoomCanvasToNormal();
            }
        }
    }

    public void ZoomIn(bool zoomAtTouchPosition = false)
    {
        // The step is negated so the pinch handler narrows the field of view, which zooms in.
        OnPinchOccurred(-zoomInStep, 1.0f, zoomAtTouchPosition);
    }

    /// <summary>
    /// Changes the active camera's field of view by val * 0.15 * 0.5. For example, val = -10
    /// narrows it by 0.75 degrees, and the result is clamped between zoomMin and zoomMax. OnZoom
    /// runs even when no camera was changed.
    /// </summary>
    public void OnPinchOccurred(float val, float zoomMultiplier, bool zoomAtTouchPosition)
    {
        if (TutorialManager.Instance.IsCameraZoomLocked())
            return;

        if (TutorialManager.Instance.needCameraZoom || TutorialManager.Instance.inputNeeded == "cameraZoom")
            TutorialManager.Instance.cameraMovementReceived += 5;

        float zoomScale = 0.5f;

        float movementVal = val * 0.15f;

        var modelViewerModel = MeshImporter.Instance.CurrentObject;
        bool modelViewerEnabled = modelViewerModel != null;

        var captureModel = ShapeCapture.Instance.rootPanel.activeSelf;

        if (ShapeManager.Instance.GetDesign() != null || modelViewerEnabled || captureModel)
        {
            // The camera is chosen in priority order: the model viewer's camera if a model is
            // loaded, then the capture camera if the capture panel is open, and otherwise the
            // editor camera. The chosen camera must carry a CameraOrbit component.
            var camera = modelViewerEnabled ? MeshImporter.Instance.modelCamera : (captureModel ? ShapeCapture.Instance.CurrentCamera : ReferenceManagerSplash.Instance.editorShapesCamera);
            camera.gameObject.GetComponent<CameraOrbit>().StopZoom();
            camera.fieldOfView += movementVal * zoomScale;
            // The capture camera may zoom further in, down to 0.4 × zoomMin.
            camera.fieldOfView = Mathf.Clamp(camera.fieldOfView, captureModel ? 0.4f * zoomMin : zoomMin, zoomMax);
        }

        OnZoom();
    }

    /// <summary>
    /// Opens the custom colour picker unless the tutorial locks it, and advances the tutorial when
    /// it is waiting for the picker. GetDesign() must return a design here because its designType
    /// is read.
    /// </summary>
    public void ShowColourPicker()
    {
        if (TutorialManager.Instance != null)
        {
            if (TutorialManager.Instance.IsCustomColourLocked())
                return;

            if (TutorialManager.Instance.awaitingColourPicker)
                TutorialManager.Instance.ProgressTutorial();
        }

        SocialManager.Instance.LogAnalyticsEvent("Editor", "Open colour picker");

        EnuDesignType designType = GetDesign().designType;
        // The preview sphere is loaded with the current palette colour before the picker panel is
        // shown.
        SetSphereRendererToCurrentColor();

        DesignManager.Instance.ToggleShieldOnTabButtons(true);

        ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.SetActive(true);
        // The palette buttons' parent and the normal property panel are hidden while the picker is
        // open.
        ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(false);
        ReferenceManagerStart.Instance.normalPropertyPanel.SetActive(false);
    }

    /// <summary>
    /// Copies the current palette colour onto the preview sphere: colour, metallic, smoothness and
    /// normal strength. These go into the shader properties _Metallic, _Glossiness and _BumpScale,
    /// and the same four values are also stored in DesignManager's orig fields.
    /// </summary>
    public void SetSphereRendererToCurrentColor()
    {
        DesignManager.Instance.sphereRenderer.material.color = ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color;
        PaletteColor paletteColour = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
        DesignManager.Instance.sphereRenderer.material.SetFloat("_Metallic", paletteColour.metallic);
        DesignManager.Instance.sphereRenderer.material.SetFloat("_Glossiness", paletteColour.smoothness);
        DesignManager.Instance.sphereRenderer.material.SetFloat("_BumpScale", paletteColour.normalStrength);

        DesignManager.Instance.origColor = ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color;
        DesignManager.Instance.origMetallic = paletteColour.metallic;
        DesignManager.Instance.origSmoothness = paletteColour.smoothness;
        DesignManager.Instance.origNormal = paletteColour.normalStrength;
    }

    /// <summary>
    /// Resets the view. Outside Maker3D this means the default orthographic size with the camera at
    /// the origin. In Maker3D, Voxel and Hero designs get their stored camera position, rotation
    /// and field of view; other designs, or no design, fall back to CameraOrbit.ResetView.
    /// </summary>
    public void ZoomCanvasToNormal()
    {
        if (SocialManager.Instance.application != EnuApplication.Maker3D)
        {
            ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize = DEFAULT_ZOOM_FACTOR;
            ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = new Vector3(0, 0, 0);
        }
        else
        {
            if (GetDesign() != null)
            {
                if (GetDesign().designType == EnuDesignType.Voxel)
                {
                    ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = DesignInfo.defaultBlockerCameraPosition;
                    ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles = DesignInfo.defaultBlockerCameraRotation;
                    ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = DesignInfo.defaultBlockerCameraFOV;
                    // The transform was set directly, so CameraOrbit is told to update its
                    // internal values from it.
                    ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<CameraOrbit>().UpdateInternalValues();
                }
                else if (GetDesign().designType == EnuDesignType.Hero)
                {
                    ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = DesignInfo.defaultHeroCameraPosition;
                    ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles = DesignInfo.defaultHeroCameraRotation;
                    ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = DesignInfo.defaultHeroCameraFOV;
                    ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<CameraOrbit>().UpdateInternalValues();
                }
                else
                    ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<CameraOrbit>().ResetView();
            }
            else
                ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<CameraOrbit>().ResetView();
        }

        OnZoom();
    }

    /// <summary>
    /// Outside Maker3D this restores the default size and moves the camera to y = -640. In Maker3D
    /// it does nothing, not even calling OnZoom.
    /// </summary>
    public void ReCenterDesignToCamera()
    {
        if (SocialManager.Instance.application != EnuApplication.Maker3D)
        {
            ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize = DEFAULT_ZOOM_FACTOR;
            ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = new Vector3(0, -640, 0);

            OnZoom();
        }
        else
        {

        }
    }

    /// <summary>
    /// Runs after every zoom change. It recomputes the bounds of each live shape's shared mesh,
    /// then rebuilds the controls around the selection, or around the voxel brush when nothing is
    /// selected on a Voxel canvas.
    /// </summary>
    public void OnZoom()
    {
        foreach (var gameObject in shapes)
        {
            // Unity's bool conversion skips entries whose objects have been destroyed.
            if (gameObject)
            {
                var mf = gameObject.GetComponent<MeshFilter>();
                if (mf)
                {
                    var mesh = mf.sharedMesh;
                    if (mesh)
                        mesh.RecalculateBounds();
                }
            }
        }

        if (selectedShapes.Count > 0)
        {
            CalculateBounds();
        }
        else
        {
            if (editCanvasSaveInfo != null && editCanvasSaveInfo.designType == EnuDesignType.Voxel)
            {
                PicaVoxel.PicaVoxelBox baseBounds = VoxelPersistance.BrushSourceBounds;
                CreateVoxelManipulationControls(baseBounds, VoxelPersistance.BrushRotationQuantised, true);
            }
        }

        // The normal-zoom button is enabled only when the size differs from the default. The
        // zoom-in button stays enabled while the size is at least 1 / zoomMax; with zoomMax = 4
        // that is a size of 0.25 or more.
        if (buttonZoomNormal)
            buttonZoomNormal.isEnabled = ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize != DEFAULT_ZOOM_FACTOR;
        if (buttonZoomIn)
            buttonZoomIn.isEnabled = ReferenceManagerSplash.Instance.editorShapesCamera.orthographicSize >= (1f / zoomMax);
    }

    /// <summary>
    /// Creates a new shape from a mesh ID. It builds the data model, creates the GameObject on the
    /// canvas and sets up the view. It then handles gears, attachment, snapping, colour, undo, the
    /// layer button and attachment points in that order, and returns null when the gear limit is
    /// hit.
    /// </summary>
    public GameObject AddShape(string textureID, string meshID, Vector3 vInitialPosition, bool isText = false, string fontName = "", string text = "", bool addToUndo = true)
    {
        // The check uses >, so with maxGears = 10 an add is still allowed at 10 shapes and refused
        // from 11 on. A localized popup explains the refusal.
        if (editCanvasSaveInfo.designType == EnuDesignType.Gears && shapes.Count > GearsManager.Instance.maxGears)
        {
            PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitleMaxGears"), LanguageManager.Instance.GetTextValue("PopupContentMaxGears"), LanguageManager.Instance.GetTextValue("ButtonOk"));
            return null;
        }

        DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshID);

        // Every axis starts at the mesh's initialScale, and 2D meshes get z = 0. With initialScale
        // 2, a 2D mesh starts at (2, 2, 0).
        Vector3 scale = Vector3.one * mesh.initialScale;
        if (mesh.meshType == DataModel.MeshType.TwoDimensional)
            scale.z = 0;

        DataModelShape dataShape = DataModelShape.CreateShape(meshID, textureID, vInitialPosition, scale);            
        dataShape.modelBase.isText = isText;
        dataShape.modelBase.text = text;
        dataShape.modelBase.fontName = fontName;

        dataShapes.Add(dataShape);

        GameObject obj = new GameObject(mesh.meshName); 
        obj.transform.parent = canvas;

        ViewShape shape = obj.AddComponent<ViewShape>();
        // Gear meshes are set up before SetupView.
        if (mesh.meshType == DataModel.MeshType.Gears)
        {
            GearsManager.Instance.SetupGear(obj);
        }
       

        // Maker3D uses the seven-argument SetupView, and the other applications use the
        // six-argument one. The index passed is shapes.Count, which becomes the new shape's index
        // once it is appended below.
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            shape.SetupView(dataShape, shapes.Count, currentTime, 0, false, false, false);
        }
        else
        {
            shape.SetupView(dataShape, shapes.Count, currentTime, 0, false, false);
        }

        // On a Gears canvas each shape gets a number. Gear meshes are moved back 2.5 on z and
        // their meshes processed, while other shapes receive pinhole subtractors and are flagged
        // for a pinhole refresh.
        if (editCanvasSaveInfo.designType == EnuDesignType.Gears)
        {
            GearsManager.Instance.AssignShapeNumber(shape);
            if (mesh.meshType == DataModel.MeshType.Gears)
            {
                obj.transform.position -= new Vector3(0, 0f, 2.5f);
                GearsManager.Instance.ProcessViewShapeUpdates(shape, true);
                shape.gearMeshUpdated = true;
            }
            else
            {
                GearsManager.Instance.AddPinholeSubtractors(shape);
                shape.gearNeedsPinholeRefresh = true;
            }
        }

        // The shape is appended only after SetupView, so the index passed earlier matches its
        // position in shapes.
        shapes.Add(obj);

        if (mode == EnuManipulationMode.Attachment)
        {
            // In attachment mode with a chosen point, the shape takes that point's rotation both
            // as its snap rotation and as its transform rotation.
            if (selectedAttachmentPoint != null)
            {
                shape.SetSnapRotation(selectedAttachmentPoint.transform.rotation, currentTime);
                shape.transform.rotation = selectedAttachmentPoint.transform.rotation;
            }
        }

        // The attachment flag passed to the snap is true only when the shape was placed on an
        // attachment point.
        SnapShapeToBelow(obj, mode == EnuManipulationMode.Attachment && selectedAttachmentPoint != null, false, false);

        // In Maker3D the new shape takes the current palette colour and material values. Only the
        // last setter gets true as its final argument.
        if (SocialManager.Instance.application == EnuApplication.Maker3D && ReferenceManagerStart.Instance.currentColor)
        {
            PaletteColor paletteColour = ReferenceManagerStart.Instance.currentColor.GetComponent<PaletteColor>();
            shape.SetColor("_Color", ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color, Instance.CurrentTime, false);
            shape.SetMetallic(paletteColour.metallic, Instance.currentTime, false);
            shape.SetSmoothness(paletteColour.smoothness, Instance.currentTime, false);
            shape.SetNormalStrength(paletteColour.normalStrength, Instance.currentTime, true);
        }

        if (addToUndo)
        {
            // newDrawnShape is consumed here, so only the next shape after drawing is recorded as
            // NewDrawnShape and later adds are recorded as NewType.
            if (newDrawnShape)
            {
                AddToUndo(obj, EnuUndoRedoType.NewDrawnShape);
                newDrawnShape = false;
            }
            else
                AddToUndo(obj, EnuUndoRedoType.NewType);
        }
      
        shape.layerButton = AddLayerButton(obj, false, null);
        if(shape.dataModelMesh.attachmentPoints != null)
        {
            // One empty child named "AttachmentPoint" is created for each mesh attachment point,
            // using the rotation at the same index. attachmentRotations must therefore be at least
            // as long as attachmentPoints.
            for (int i = 0; i < shape.dataModelMesh.attachmentPoints.Length; ++i)
            {
                GameObject attachmentPoint=new GameObject();
                attachmentPoint.transform.parent = obj.transform;
                attachmentPoint.transform.localPosition = shape.dataModelMesh.attachmentPoints[i];
                attachmentPoint.transform.localRotation = Quaternion.Euler(shape.dataModelMesh.attachmentRotations[i]);
                attachmentPoint.name = "AttachmentPoint";
            }

        }

        // Shadows are cast from both faces. obj must have a Renderer by this point.
        obj.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;

        // Analytics records the text for text shapes and the mesh ID otherwise.
        SocialManager.Instance.LogAnalyticsEvent("Editor", isText ? "Add text" : "Add shape", isText ? text : meshID);

        return obj;
    }

    /// <summary>
    /// Rebuilds a shape from an existing data model, optionally under a parent object. It returns
    /// null on the gear limit, with no popup, or when an identical shape already exists. Undo and
    /// the layer button are added only for shapes without a parent.
    /// </summary>
    public GameObject AddShape(DataModelShape dataShape, GameObject parentObject, bool addLayerButton, bool addUndoAction = false, bool duplicated = false)
    {

        if (editCanvasSaveInfo.designType == EnuDesignType.Gears && shapes.Count > GearsManager.Instance.maxGears)
        {
            return null;
        }

        //do not add duplicated shapes
        if(!duplicated)
        foreach (var existingShape in shapes)
        {
            var viewShapeComponent = existingShape.GetComponent<ViewShape>();
            // A duplicate means the same mesh UID with equal position, rotation, snap rotation and
            // scale at currentTime. Unity's == on vectors and quaternions tolerates tiny
            // differences. The check is skipped when duplicated is true.
            if (viewShapeComponent.dataModelShape.modelBase.meshUID == dataShape.modelBase.meshUID &&
                viewShapeComponent.dataModelShape.GetPosition(currentTime) == dataShape.GetPosition(currentTime) &&
                viewShapeComponent.dataModelShape.GetRotation(currentTime) == dataShape.GetRotation(currentTime) &&
                viewShapeComponent.dataModelShape.GetSnapRotation(currentTime) == dataShape.GetSnapRotation(currentTime) &&
                viewShapeComponent.dataModelShape.GetScale(currentTime) == dataShape.GetScale(currentTime)
                )
            {
                Debug.Log("Ignoring shape because it has duplicate");
                return null;
            }
        }

        // The object is created before the mesh lookup and renamed once a mesh is known.
        GameObject obj = new GameObject();

        DataModelMesh mesh = MeshManager.Instance.GetMeshData(dataShape.modelBase.meshUID);

        // If the mesh UID is unknown, the first ThreeDimensional mesh in MeshManager.Meshes is
        // used, and the data shape's meshUID is rewritten to it. At least one 3D mesh must be
        // registered for this to work.
        if (mesh == null)
        {
            foreach (var item in MeshManager.Instance.Meshes)
            {
                var candidate = item.Value as DataModelMesh;
                if (candidate != null)
                {
                    if (candidate.meshType == DataModel.MeshType.ThreeDimensional)
                    {
                        mesh = candidate;
                        break;
                    }
                }
            }

            dataShape.modelBase.meshUID = mesh.uniqueID;
        }

        obj.name = mesh.meshName;

        // The object is parented to parentObject if given, otherwise to the canvas, and its local
        // scale is then reset to one.
        obj.transform.parent = (parentObject != null)? parentObject.transform : canvas;

        obj.transform.localScale = Vector3.one;

        ViewShape shape = obj.AddComponent<ViewShape>();

        if (mesh.meshType == DataModel.MeshType.Gears)
        {
            GearsManager.Instance.SetupGear(obj, dataShape);            
        }
        
        shape.SetupView(dataShape, shapes.Count, currentTime, 0, false, false, false);

        // On a Gears canvas only duplicated shapes get a new shape number. Non-gear shapes receive
        // pinhole subtractors. Gear meshes are processed, refreshed and have their pin dimensions
        // updated, and their pinholes are refreshed immediately only when the shape is not a
        // duplicate and its pinholes are visible.
        if (editCanvasSaveInfo.designType == EnuDesignType.Gears)
        {
            if(duplicated)
                GearsManager.Instance.AssignShapeNumber(shape);
            if(mesh.meshType != DataModel.MeshType.Gears)
            {
                GearsManager.Instance.AddPinholeSubtractors(shape);
                shape.gearNeedsPinholeRefresh = true;
            }
            else
            {
                GearsManager.Instance.ProcessViewShapeUpdates(shape, true);
                shape.gearMeshUpdated = true;
                shape.gearNeedsPinholeRefresh = true;
                shape.GearMeshRefresh();
                if (!duplicated && shape.gearPinholesVisible)
                    shape.GearPinholeRefresh();
                shape.UpdatePinDimensions();
            }
        }

        // Shapes saved with a Bend modifier get their bend set up again.
        if (dataShape.modelBase.modifiers.Contains(DataModel.ModifierType.Bend))
        {
            InitialiseBend(shape);
        }
        // Saved mirroring is restored by negating the x scale, matching FlipShape.
        if(dataShape.modelBase.isFlipped)
            shape.transform.localScale = new Vector3(-shape.transform.localScale.x, shape.transform.localScale.y, shape.transform.localScale.z);



        shapes.Add(obj);

        // Only top-level shapes get an undo entry and a layer button; children of parentObject get
        // neither.
        if (parentObject == null)
        {
            if (addUndoAction)
                AddToUndo(obj, EnuUndoRedoType.NewType);


            if (addLayerButton)
                shape.layerButton = AddLayerButton(obj, false, null);
        }

        if (shape.dataModelMesh.attachmentPoints != null)
        {
            for (int i = 0; i < shape.dataModelMesh.attachmentPoints.Length; ++i)
            {
                GameObject attachmentPoint = new GameObject();
                attachmentPoint.transform.parent = obj.transform;
                attachmentPoint.transform.localPosition = shape.dataModelMesh.attachmentPoints[i];
                attachmentPoint.transform.localRotation = Quaternion.Euler(shape.dataModelMesh.attachmentRotations[i]);
                attachmentPoint.name = "AttachmentPoint";
            }

        }

        obj.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;


       
        #region Graphogram Mesure

        // Image-maker test mode: a 3D test mesh is moved so its display-bounds centre, scaled by
        // initialScale and taken to world space, lands on the origin.
        if (SocialManager.Instance.isImageMaker && ProductCreator.meshTypeForTest == (int)DataModel.MeshType.ThreeDimensional)
        {

            if (ProductCreator.meshRendering || ProductCreator.meshTester)
            {
                
                Bounds shapeBounds = shape.meshForDisplay.bounds;

                // With an identity transform, a centre of (0, 1, 0) and initialScale 2 give (0, 2,
                // 0), so the shape is moved by (0, -2, 0).
                Vector3 shapeCenter = shape.transform.localToWorldMatrix.MultiplyPoint(mesh.initialScale * shapeBounds.center);
                shape.Move(-shapeCenter, currentTime, true, true);
            }

        }

        // In image-maker rendering, the shape's layer and shader depend on how many shapes exist
        // after this add. The first goes on the ManipulationControls layer, the second on Water
        // with an unlit colour shader, and later ones use UnlitAlpha.
        if (SocialManager.Instance.isImageMaker && ProductCreator.meshRendering)
        {
            Bounds shapeBounds = shape.meshForDisplay.bounds;
            Vector3 shapeCenter = shape.transform.localToWorldMatrix.MultiplyPoint(mesh.initialScale * shapeBounds.center);
            Vector3 shapeCenter08 = shape.transform.localToWorldMatrix.MultiplyPoint(mesh.initialScale * 1.08f * shapeBounds.center);
            Vector3 shapeSize = shape.transform.localToWorldMatrix.MultiplyVector(mesh.initialScale * 1.08f * shapeBounds.extents);

            if (shapes.Count == 1)
            {
                obj.layer = LayerMask.NameToLayer("ManipulationControls");
            }
            else if (shapes.Count == 2)
            {
                obj.layer = LayerMask.NameToLayer("Water");
                obj.GetComponent<Renderer>().material.shader = Shader.Find("Unlit/UnlitColourOnly");
                if (ProductCreator.meshTypeForTest == (int)DataModel.MeshType.ThreeDimensional)
                    shape.Move(-(shapeCenter08 - shapeCenter), currentTime);
            }
            else
            {
                obj.GetComponent<Renderer>().material.shader = Shader.Find("UnlitAlpha");
                if (ProductCreator.meshTypeForTest == (int)DataModel.MeshType.ThreeDimensional)
                    shape.Move(new Vector3(0.08f * shapeSize.x, 0f, 0.2f * shapeSize.x), currentTime);
            }
        }

        #endregion Graphogram Mesure


        return obj;
    }

    /// <summary>
    /// Runs a BooleanRT subtraction with each shape as obj1 and each selected shape in turn as
    /// obj2. BooleanRT is added to a shape if missing. The selected shapes are then disabled.
    /// </summary>
    public void SubtractShape()
    {
        List<GameObject> shapesToDelete = new List<GameObject>();

        BooleanRT booleanRT;

        foreach (var objShape in shapes)
        {
            booleanRT = objShape.GetComponent<BooleanRT>();

            if (booleanRT == null)
                booleanRT = objShape.AddComponent<BooleanRT>();

            booleanRT.type = BooleanRTLib.BooleanType.Subtract;
            booleanRT.obj1 = objShape.transform;

            foreach (var selectedShape in selectedShapes)
            {
                booleanRT.obj2 = selectedShape.transform;
                booleanRT.ExecuteNow();

                shapesToDelete.Add(selectedShape);
            }
        }

        // Disabling waits until both loops finish because DisableShape removes entries from shapes
        // and selectedShapes, which the loops iterate. Disabled shapes are deactivated, not
        // destroyed.
        foreach (var shapeToDelete in shapesToDelete)
        {
            DisableShape(shapeToDelete);
        }
    }

    /// <summary>
    /// Returns true as soon as any shape has a CSG operation in progress. Every entry of shapes
    /// must carry a ViewShape.
    /// </summary>
    public bool ProcessingCSGs()
    {
        bool processing = false;

        foreach (var shape in shapes)
        {
            var viewShape = shape.GetComponent<ViewShape>();
            if (viewShape.csgInProgress)
            {
                processing = true;
                break;
            }
        }

        return processing;
    }
    
    /// <summary>
    /// Adds a mesh as a new shape and makes it the only selection. This relies on AddShape having
    /// appended the new object as the last entry of shapes.
    /// </summary>
    public void AddAndSelectShape(Vector3 pos, string uniqueID, bool clearSelection = true, bool stackOnOtherShapes = false)
    {
        if (TutorialManager.Instance != null)
            if (TutorialManager.Instance.IsAddShapesLocked())
                return;

        DataModelMesh mesh = MeshManager.Instance.GetMeshData(uniqueID);

        // The mesh's base data is loaded on demand before the shape is built.
        if (mesh != null && !mesh.isBaseDataLoaded)
            mesh.GetBaseData();

        if (TutorialManager.Instance.IsAwaitingAddedShape())
            TutorialManager.Instance.ProgressTutorial();
        
        // In attachment mode with a chosen point, the point's world position replaces the
        // requested position.
        if (mode == EnuManipulationMode.Attachment)
        {
            if (selectedAttachmentPoint != null)
            {
                pos = selectedAttachmentPoint.transform.position;
            }
        }

        
        // After the first shape, each gear is placed on a circle of radius 60, with addAngle
        // decreasing by 0.4 radians per add. From addAngle 0 the next gear lands near (55.3,
        // -23.4).
        if (MeshManager.Instance.GetMeshData(uniqueID).meshType == DataModel.MeshType.Gears)
        {
            if (shapes.Count > 0)
            {
                addAngle -= 0.4f;
                pos = new Vector3(60 * Mathf.Cos(addAngle), 60 * Mathf.Sin(addAngle), pos.z);
            }
        }

        AddShape(string.Empty, uniqueID, pos);

        HideLoadingIndicator();
                
        selectedShapes.Clear();

        selectedShapes.Add(shapes[shapes.Count - 1]);

        // Any text selection is cleared through the text panel before the selection change is
        // announced.
        if (isTextSelected)
            TextPanelState.Instance.OnLayerSelect(null, false);

        OnSelectionChanged();

        // The raise reset is skipped for shapes placed on an attachment point, so the attachment
        // position is kept.
        if (mode != EnuManipulationMode.Attachment || selectedAttachmentPoint == null)
            Instance.ResetRaise(stackOnOtherShapes);

        

        ActionComplete();

    }
   
    /// <summary>
    /// Slides the editor panel in or out and sets the menu button and tab buttons to match. The
    /// panel and button depend on the design type: Voxel and Doodler have their own, and the 3D
    /// pair is the default. Avatar designs, and calls with no canvas open, do nothing.
    /// </summary>
    public void ShowHideEditorSlidePanel(bool showPanel, bool hideSlideButton)
    {
        if (editCanvasSaveInfo == null || editCanvasSaveInfo.designType == EnuDesignType.Avatar)
            return;

        var panel = ReferenceManagerStart.Instance.slidePanel3D;
        var button = ReferenceManagerStart.Instance.buttonMenu3D;

        if (editCanvasSaveInfo.designType == EnuDesignType.Voxel)
        {
            panel = ReferenceManagerStart.Instance.slidePanelVoxel;
            button = ReferenceManagerStart.Instance.buttonMenuVoxel;
        }
        else if (editCanvasSaveInfo.designType == EnuDesignType.Doodler)
        {
            panel = ReferenceManagerStart.Instance.slidePanelDoodler;
            button = ReferenceManagerStart.Instance.buttonMenuDoodler;
        }
    
        // The panel slides when the requested state differs from isSlideIn and it is not already
        // moving, or whenever it is moving. For example, with showPanel true and the panel already
        // slid in and still, there is no slide.
        if ((showPanel != panel.isSlideIn && !panel.currentlySliding) || panel.currentlySliding)
        {
            // The Voxel panel also shows or hides the block size panel.
            if (panel == ReferenceManagerStart.Instance.slidePanelVoxel)
                ReferenceManagerStart.Instance.blockSizePanel.SetActive(showPanel);
           
            panel.StartSliding();
        }
        else
        {
            // When asked to show a panel that is inactive while its button is also hidden, the
            // panel is activated and slid in if it is not in yet.
            if (showPanel)
                if (!panel.gameObject.activeSelf && !button.activeSelf)
                {
                    panel.gameObject.SetActive(true);
                    if (!panel.isSlideIn)
                        panel.StartSliding();
                }
        }

        // remove Slide buttonMenu as well
        if (!showPanel && hideSlideButton)
        {
            button.SetActive(false);
            Debug.Log("buttonMenu " + button.name + " set to " + (showPanel ? "false" : "true"));
        }
        else
        {
            // Showing the panel hides the button. Hiding the panel shows the button unless
            // hideSlideButton is set.
            if (showPanel)
                button.SetActive(false);
            else if (!hideSlideButton)
                button.SetActive(true);
        }

        // Tab buttons are shown only with the panel, and never in the Competition module or on
        // Doodler or Hero canvases.
        if (showPanel && DesignManager.Instance.currentModule != EnuDesignType.Competition 
            && editCanvasSaveInfo.designType != EnuDesignType.Doodler 
            && editCanvasSaveInfo.designType != EnuDesignType.Hero 
        )
        {
            ReferenceManagerStart.Instance.tabButtonParent.SetActive(true);
        }
        else
        {
            ReferenceManagerStart.Instance.tabButtonParent.SetActive(false);
        }
    }

    /// <summary>
    /// Scene-view debugging. It draws the selection bounds in magenta and, for the first selected
    /// shape, its collision bounds, its +z face centre and its data-model position.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireCube(currentSelectionBounds.center, currentSelectionBounds.size);

        if (selectedShapes.Count > 0)
        {
            Gizmos.color = Color.green;
            GameObject obj = selectedShapes[0];
            var shape = obj.GetComponent<ViewShape>();
            var bounds = shape.meshForCollision.bounds;
            // Adding extents.z to the local centre gives the centre of the bounds' +z face, which
            // is then taken to world space.
            Vector3 v3 = obj.transform.localToWorldMatrix.MultiplyPoint(bounds.center + new Vector3(0f, 0f, bounds.extents.z));
            Gizmos.DrawSphere(v3, 1f);

            Gizmos.color = Color.red;
            Vector3 posOffset = shape.dataModelShape.GetPosition(currentTime);
            Gizmos.DrawSphere(posOffset, 1f);

            //center
            Gizmos.color = Color.green;
            // The matrix is set last so the earlier spheres use the default matrix, while the wire
            // cube is drawn in the shape's local space.
            Gizmos.matrix = obj.transform.localToWorldMatrix;
            Gizmos.DrawWireCube(bounds.center, bounds.size);
        }
    }

    /// <summary>
    /// Takes a shape out of the shape and selection lists and deactivates it. Unlike RemoveShapes
    /// it keeps the object, its dataShapes entry and its layer button.
    /// </summary>
    void DisableShape(GameObject go)
    {
        shapes.Remove(go);
        selectedShapes.Remove(go);
        go.SetActive(false);
    }

    void DestroyShape(int index)
    {
        // Removes only the list entry at the index and leaves the GameObject in the scene.
        shapes.RemoveAt(index);
    }

    void resetLayout()
    {
        // Empties the shape list only; the objects and the other lists are left as they are.
        shapes.Clear();
    }

    /// <summary>
    /// Deletes the shapes in selectedShapes. The undo step is a DeleteType holding a snapshot of
    /// each shape, which UnDoDeletedObjects rebuilds from. Deleting every shape of a remix also
    /// drops its parent link, and the parent is kept in the undo step so undo can put it back.
    /// OnSelectionChanged swaps in the unselected empty text layers to remove them, so the
    /// selection refresh only runs when selected shapes were deleted.
    /// </summary>
    public void DeleteShape(bool addToUndo = true, bool clearingCanvas = false)
    {
        // With nothing selected there is nothing to delete and no undo step is recorded.
        if (selectedShapes.Count == 0)
        {
            return;
        }

        // The list is copied because RemoveShapes removes each shape from selectedShapes while
        // looping over this list.
        List<GameObject> shapesToDelete = new List<GameObject>(selectedShapes);
        // Clearing the canvas counts as deleting the selection even when no shape has isSelected
        // set.
        bool deletingSelection = clearingCanvas || shapesToDelete.Exists(go => go.GetComponent<ViewShape>().isSelected);

        if (deletingSelection && !clearingCanvas && TutorialManager.Instance != null && TutorialManager.Instance.awaitingDelete)
        {
            TutorialManager.Instance.ProgressTutorial();
        }

        string removedParentUID = string.Empty;
        // The parent link is dropped only when every shape on the canvas is being deleted and the
        // design has a parent.
        if (shapesToDelete.Count == shapes.Count && editCanvasSaveInfo.parentUID != string.Empty)
        {
            removedParentUID = editCanvasSaveInfo.parentUID;
        }

        if (addToUndo)
        {
            // removedParentUID stays empty unless the parent link is being dropped.
            AddToUndo(shapesToDelete, EnuUndoRedoType.DeleteType, removedParentUID);
        }
        else
        {
            // Without an undo step the canvas is still marked as changed, using the current time
            // in ticks.
            editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
        }

        // Read before removal because RemoveShapes can clear the text selection when the selected
        // text is deleted.
        bool wasTextSelected = isTextSelected;
        RemoveShapes(shapesToDelete);

        if (removedParentUID != string.Empty)
        {
            // Without a parent_id the server removes the design's parent.
            if (!editCanvasSaveInfo.neverSaved)
            {
                // Never-saved designs skip the server call; both cases clear parentUID locally
                // below.
                SocialManager.Instance.ChangeParentId(editCanvasSaveInfo.globalUID, string.Empty, HandleSocialEvents.Instance.gameObject);
            }
            editCanvasSaveInfo.parentUID = string.Empty;
        }

        if (deletingSelection)
        {
            // An active bend centre means bend mode is on, so it is toggled off before the
            // selection refresh.
            if (_bendCenter != null)
            {
                ToggleBendMode();
            }
            if (wasTextSelected)
            {
                FindAndSelectTextLayer();
            }
            OnSelectionChanged();
            ActionComplete();
        }
    }

    /// <summary>
    /// Clear all: every shape is deleted as one undo step.
    /// </summary>
    public void DeleteAllShapes(bool addToUndo)
    {
        if (shapes.Count == 0)
        {
            return;
        }

        // The selection becomes a copy of every shape, and clearingCanvas = true makes DeleteShape
        // refresh the selection regardless of each shape's isSelected flag.
        selectedShapes = new List<GameObject>(shapes);
        DeleteShape(addToUndo, true);
    }

    /// <summary>
    /// Takes shapes off the canvas: gear bookkeeping, the shape lists, the text panel and the layer
    /// buttons, then destroys them. Undo records are the caller's job.
    /// </summary>
    void RemoveShapes(List<GameObject> shapesToRemove)
    {
        // Read once. On a Gears canvas every removed shape is reported to GearsManager; elsewhere
        // only gear shapes are.
        bool isGearsDesign = editCanvasSaveInfo.designType == EnuDesignType.Gears;

        foreach (GameObject go in shapesToRemove)
        {
            ViewShape viewShape = go.GetComponent<ViewShape>();
            if (isGearsDesign || viewShape.IsGear)
            {
                GearsManager.Instance.ShapeDeleted(viewShape);
            }

            // The shape is removed from dataShapes, shapes, the selection and the moving list
            // before it is destroyed, so none of them keeps a reference to it.
            dataShapes.Remove(viewShape.dataModelShape);
            shapes.Remove(go);
            selectedShapes.Remove(go);
            unselectedObjectsMoving.Remove(go);

            // If the shape being removed is the selected text, the text panel is deselected first.
            if (isTextSelected && go == selectedText)
            {
                TextPanelState.Instance.OnLayerSelect(null, false);
            }

            RemoveLayerButton(viewShape);
            Destroy(go);
        }

        // Layer positions are recomputed once, after all removals.
        RefreshLayerPositions();
    }

    /// <summary>
    /// Long press on the canvas: the shape (or gear rod) under the pointer is deleted when it is
    /// one that ElectrifyShape was sparking, that is a selected shape or a connecting rod.
    /// </summary>
    public void DeleteShapeAtMousePosition(Vector2 mousePos)
    {
        // Particles stop before the checks, so the sparks end even when nothing is deleted.
        StopParticle();

        // Only the owner of the current design can delete by long press.
        if (!DesignManager.Instance.ownerOfCurrentDesign)
        {
            return;
        }

        Transform canvasItem;
        Vector3 mousePosOnCanvas;
        // The pointer must be over the canvas on an item that has a Collider.
        if (!IsMouseOverCanvas(mousePos, out canvasItem, out mousePosOnCanvas) || canvasItem == null || canvasItem.GetComponent<Collider>() == null)
        {
            return;
        }

        GameObject go = canvasItem.GetComponent<Collider>().gameObject;
        // A connecting rod found on the hit object or its parents takes priority and is removed by
        // its own coroutine.
        ConnectingRod rod = go.GetComponentInParent<ConnectingRod>();
        if (rod != null)
        {
            StartCoroutine(rod.DeleteRod());
        }
        else if (go.GetComponent<ViewShape>() != null && selectedShapes.Contains(go))
        {
            // The current shape action is reset and an action is marked as made before deleting,
            // with an undo step recorded.
            currentShapeAction = ShapeActionType.None;
            anyActionMade = true;
            DeleteShape(true, false);
        }
    }

    /// <summary>
    /// Sparks at the held point while the pointer is held still on a selected shape; the bolts join
    /// in for the second half of the 1.5 s hold that ends in DeleteShapeAtMousePosition.
    /// </summary>
    public void ElectrifyShape(Vector3 position, float heldTime)
    {
        if (groundParticle != null)
        {
            groundParticle.transform.position = position;
            // Play is called only when the effect is stopped, so per-frame calls during the hold
            // just move it.
            if (!groundParticle.isPlaying)
            {
                groundParticle.Play();
            }
        }

        if (boltParticle != null && heldTime > 0.75f)
        {
            boltParticle.transform.position = position;
            if (!boltParticle.isPlaying)
            {
                boltParticle.Play();
            }
        }
    }

    public void StopParticle()
    {
        if (groundParticle != null && groundParticle.isPlaying)
        {
            groundParticle.Stop();
        }
        if (boltParticle != null && boltParticle.isPlaying)
        {
            boltParticle.Stop();
        }
    }

    public void ShowSaveIcon()
    {
        // Only while the editor is enabled. Each child of the save icon must have a UITweener,
        // which is restarted from the beginning.
        if (isEditorEnabled)
        {
            saveIcon.SetActive(true);
            foreach (Transform starTrans in saveIcon.transform)
            {
                UITweener tweener = starTrans.GetComponent<UITweener>();
                tweener.ResetToBeginning();
                tweener.PlayForward();
            }
            // The icon is hidden by name after 3 seconds.
            Invoke("HideSaveIcon", 3.0f);
        }
    }

    public void HideSaveIcon()
    {
        saveIcon.SetActive(false);
    }

    public void ShowMessageAtTop(string sText, string spriteName = "")
    {
        // Persian text goes through ArabicFixer before display.
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            sText = ArabicSupport.ArabicFixer.Fix(sText, false, false);
        }

        // Cancelling the pending hide means each message stays 3 seconds from the latest call
        // rather than from an earlier one.
        CancelInvoke("HideMessageAtTop");
        messagePanel.SetActive(true);


        messageLabel.text = sText;

        // An empty spriteName hides the icon, and any other value switches it to that sprite.
        if (spriteName != string.Empty)
        {
            messageSprite.spriteName = spriteName;
            messageSprite.enabled = false;
            messageSprite.enabled = true;
        }
        else
        {
            messageSprite.enabled = false;
        }
        Invoke("HideMessageAtTop", 3.0f);
    }

    public void HideMessageAtTop()
    {
        // Cancelling here also stops an already scheduled hide from firing after a direct call.
        CancelInvoke("HideMessageAtTop");
        messagePanel.SetActive(false);
    }

   
    /// <summary>
    /// Clears vertex colours on every unselected shape except objToKeepDisplaying and restores the
    /// Maker3D object shader. Shapes with no vertex colours are left untouched.
    /// </summary>
    private void ResetSnapFaceDisplays(GameObject objToKeepDisplaying)
    {
        foreach (var gameObject in shapes)
        {
            var shape = gameObject.GetComponent<ViewShape>();
            if (shape)
            {
                if (!shape.isSelected && gameObject != objToKeepDisplaying)
                {
                    if (shape.meshForDisplay)
                    {
                        if (shape.meshForDisplay.colors.Length > 0)
                        {
                            shape.meshForDisplay.colors = new Color[0];
                            shape.GetComponent<Renderer>().material.shader = materialMaker3DObject.shader;
                        }
                    }
                }
            }
        }
    }

}
