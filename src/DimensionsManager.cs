/*
 * Shows and edits the width, height and depth of the selected shape as floating input labels
 * placed next to the manipulation handles, and also drives the dimension readouts for voxel and
 * avatar designs. UpdateNow picks a branch by design type, builds the three labels from the prefab
 * through CreateGameObject the first time, then positions and fills them in millimetres or inches,
 * and shows or hides them through SetAllActive. A value typed into a label is submitted through
 * SetShapeDimension to ShapeManager, and leaving the field calls UpdateNow again so the text goes
 * back to the measured size. Start loads the unit choice and the on/off state from PlayerPrefs,
 * and the unit label is refreshed whenever the language changes.
 */
using UnityEngine;
using System.Collections.Generic;
using BabylonExport.Entities;
using SmartLocalization;

using ArabicSupport;

public class DimensionsManager : MonoBehaviour
{
    public GameObject prefab;

    /// <summary>
    /// Master switch for the shape and voxel readouts, loaded from PlayerPrefs in Start; the avatar
    /// branch of UpdateNow does not check it.
    /// </summary>
    public bool _enabled = false;

    public bool usingImperialSystem = false;
    private GameObject _widthDimensionLabelObject;
    private UILabel _widthDimensionLabel;
    private GameObject _heightDimensionLabelObject;
    private UILabel _heightDimensionLabel;
    private GameObject _depthDimensionLabelObject;
    private UILabel _depthDimensionLabel;
    GameObject previousShape;
    /// <summary>
    /// Millimetres to inches, the inverse of inchToMM (1 / 25.4); measured sizes are treated as
    /// millimetres and multiplied by this for display.
    /// </summary>
    public float mmToInch = 0.03937008f;
    public static DimensionsManager Instance;
    float inchToMM = 25.4f;

    void Awake()
    {
        // If more than one of these components wakes, the last one to do so is kept.
        Instance = this;
    }

    void Start()
    {
        if (PlayerPrefs.HasKey("dimensionsEnabled"))
        {
            // Stored as an int where 1 means on and any other value means off; with no key the
            // inspector value stays.
            _enabled = PlayerPrefs.GetInt("dimensionsEnabled") == 1;
            if (!_enabled)
            {
                // Only the off state swaps the ruler button sprite.
                ReferenceManagerStart.Instance.dimensionSprite.spriteName = "MAK_Editor Buttons_ruler invisible";
            }
        }
        if (PlayerPrefs.HasKey("imperialMeasurements"))
        {
            usingImperialSystem = PlayerPrefs.GetInt("imperialMeasurements") == 1;
        }

        // Subscribed before the first SetMeasurementLabel call so that later language switches
        // translate the unit label again.
        LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
        SetMeasurementLabel();
    }

    void OnDestroy()
    {
        // Unsubscribing is skipped when no language manager instance exists at teardown.
        if (LanguageManager.HasInstance)
        {
            LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
        }
    }

    private void OnLanguageChanged(LanguageManager thisLanguageManager)
    {
        SetMeasurementLabel();
    }

    private void SetMeasurementLabel()
    {
        if (usingImperialSystem)
        {
            // The toggle is set only for imperial, where false means imperial; in the metric
            // branch its current value is left unchanged.
            UserSettings.Instance.measurementSystemToggle.value = false;
            var a = LanguageManager.Instance;
            UserSettings.Instance.setMeasurementLabel.text = a.GetTextValue("ImperialLabel");
        }
        else
        {
            var a = LanguageManager.Instance;
            UserSettings.Instance.setMeasurementLabel.text = a.GetTextValue("MetricLabel");
        }


        // Persian text is passed through ArabicFixer to reshape its letters for display; other
        // languages keep the raw localized string.
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            UserSettings.Instance.setMeasurementLabel.text =
                ArabicFixer.Fix(UserSettings.Instance.setMeasurementLabel.text, false, false);
    }

    /// <summary>
    /// Instantiates one dimension label from the prefab. The prefab needs a child named
    /// SquashDetection that carries a UIWidget, and a UIInput somewhere below it; otherwise Find or
    /// the input lookup throws.
    /// </summary>
    private GameObject CreateGameObject(GameObject prefab, string name, EnuDesignType module)
    {
        GameObject newGO = (GameObject)Instantiate(prefab);
        newGO.name = name;
        // Avatar labels go on the SelectFileLayer layer under the avatar at 1/100 scale, and the
        // height label is turned 90 degrees about Z so that it runs vertically.
        if (module == EnuDesignType.Avatar)
        {
            newGO.layer = LayerMask.NameToLayer("SelectFileLayer");
            if (Controller.Instance.GetAvatar() != null)
            {
                newGO.transform.parent = Controller.Instance.GetAvatar().transform;
            }
            newGO.transform.localScale = Vector3.one * 0.01f;
            if (name == "HeightDimensionLabel")
            {
                newGO.transform.eulerAngles += new Vector3(0, 0, 90);
            }
        }
        else
        {
            newGO.tag = "ManipulationControls";
            // The label is parented to the editor canvas only when a shape is selected; otherwise
            // it stays at the scene root.
            if (ShapeManager.Instance.selectedShapes.Count > 0)
            {
                newGO.transform.parent = ShapeManager.Instance.canvas;
            }
            newGO.transform.localScale = Vector3.one * 0.2f;
            var squashDetectWidth = newGO.transform.Find("SquashDetection").gameObject;
            var widthHolderRect = squashDetectWidth.GetComponent<UIWidget>();
            // The SquashDetection widget is stretched between handles so its size follows the
            // space the label has. With NGUI anchors, relative 0 is the target's left or bottom
            // edge, 1 is its right or top edge, and the last argument is a pixel offset. The width
            // label spans from the shear handle's right edge to the scale handle's left edge.
            if (name == "WidthDimensionLabel")
            {
                widthHolderRect.leftAnchor.Set(ShapeManager.Instance._shear.transform.GetChild(0), 1, 0);
                widthHolderRect.rightAnchor.Set(ShapeManager.Instance._scale.transform.GetChild(0), 0, 0);
                widthHolderRect.topAnchor.Set(ShapeManager.Instance._shear.transform.GetChild(0), 1, 0);
                widthHolderRect.bottomAnchor.Set(ShapeManager.Instance._scale.transform.GetChild(0), 0, 0);
            }
            else if (name == "HeightDimensionLabel")
            {
                // The height label is measured vertically (horizontal is false). It spans from 36
                // px right of the shear handle's left edge to the menu handle's left edge, and its
                // top and bottom follow the shear handle's ForLabelPositioning child.
                Transform forLabelPositioning = ShapeManager.Instance._shear.transform.Find("ForLabelPositioning");
                TriggerOnSizeThreshold trigger = squashDetectWidth.GetComponent<TriggerOnSizeThreshold>();
                trigger.horizontal = false;
                widthHolderRect.leftAnchor.Set(ShapeManager.Instance._shear.transform.GetChild(0), 0, 36);
                widthHolderRect.rightAnchor.Set(ShapeManager.Instance._menu.transform.GetChild(0), 0, 0);
                widthHolderRect.topAnchor.Set(forLabelPositioning, 1, 0);
                widthHolderRect.bottomAnchor.Set(forLabelPositioning, 0, 0);
            }
            else
            {
                // The depth label has no squash area, so its widget is switched off.
                widthHolderRect.enabled = false;
            }
        }
        // Submitting applies the typed value; leaving the field rebuilds the text from the shape,
        // which discards text that was not submitted or was rejected.
        newGO.GetComponentInChildren<UIInput>().onSubmit.Add(new EventDelegate(SetShapeDimension));
        newGO.GetComponentInChildren<UIInput>().onDeselect.Add(new EventDelegate(UpdateNow));
        return newGO;
    }

    /// <summary>
    /// Applies a typed dimension to the selected shapes. UIInput.current is the input that fired
    /// onSubmit, and its name, set in UpdateNow (for example HeightDimensionLabel), tells
    /// ShapeManager which axis to change.
    /// </summary>
    public void SetShapeDimension()
    {
        float inputValue = 0;
        // float.TryParse uses the current culture's decimal separator; text that fails to parse is
        // ignored, and the field keeps it until it is deselected.
        bool validInput = float.TryParse(UIInput.current.value, out inputValue);
        if (validInput)
        {
            if (usingImperialSystem)
            {
                inputValue *= inchToMM;
            }
            // The value is capped at 100 mm after conversion and has no lower bound: 3 inches
            // becomes 76.2 mm, while 5 inches becomes 127 and is cut to 100.
            if (inputValue > 100)
            {
                inputValue = 100;
            }
            ShapeManager.Instance.SetDimensionOfSelected(UIInput.current.name, inputValue);
        }
    }

    /// <summary>
    /// Width and height labels show only in Normal mode and the depth label only in ThirdDimension,
    /// so the default Both shows none of the three even when active is true. Voxel designs also
    /// switch the blocker labels and the X, Y and Z objects by active alone.
    /// </summary>
    public void SetAllActive(bool active, ShapeManager.EnuManipulationMode mode = ShapeManager.EnuManipulationMode.Both)
    {
        if (_widthDimensionLabelObject != null)
            _widthDimensionLabelObject.SetActive(active && mode == ShapeManager.EnuManipulationMode.Normal);

        if (_heightDimensionLabelObject != null)
            _heightDimensionLabelObject.SetActive(active && mode == ShapeManager.EnuManipulationMode.Normal);

        if (_depthDimensionLabelObject != null)
            _depthDimensionLabelObject.SetActive(active && mode == ShapeManager.EnuManipulationMode.ThirdDimension);

        if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
        {
            foreach (UILabel label in ReferenceManagerEditor.Instance.blockerDimensionsLabels)
            {
                label.gameObject.SetActive(active);
            }
            foreach (GameObject o in ReferenceManagerEditor.Instance.blockerDimensionsX)
            {
                o.SetActive(active);
            }
            foreach (GameObject o in ReferenceManagerEditor.Instance.blockerDimensionsY)
            {
                o.SetActive(active);
            }
            foreach (GameObject o in ReferenceManagerEditor.Instance.blockerDimensionsZ)
            {
                o.SetActive(active);
            }
        }
    }

    /// <summary>
    /// Reparents whichever labels exist to parent; parent must not be null once any label has been
    /// created.
    /// </summary>
    public void SetParent(GameObject parent)
    {
        previousShape = parent;

        if (_widthDimensionLabelObject != null)
        {
            _widthDimensionLabelObject.transform.parent = parent.transform;
        }
        if (_heightDimensionLabelObject != null)
        {
            _heightDimensionLabelObject.transform.parent = parent.transform;
        }
        if (_depthDimensionLabelObject != null)
        {
            _depthDimensionLabelObject.transform.parent = parent.transform;
        }
    }

    public void UpdateNow()
    {
        // When rotation handles are on, a shaper design falls through to the final else branch and
        // the labels are hidden.
        if (_enabled && !ShapeManager.Instance.rotationHandlesOn &&
            ShapeManager.Instance.GetDesign() != null &&
            ShapeManager.Instance.GetDesign().designType != EnuDesignType.Avatar &&
            ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
        {
            List<GameObject> shapes = ShapeManager.Instance.selectedShapes;
            if (shapes.Count > 0)
            {
                // Only the first selected shape is measured.
                GameObject shape = shapes[0];
                // Each label is built once and then reused; renaming its inner UIInput lets
                // SetShapeDimension tell the axes apart.
                if (_widthDimensionLabelObject == null)
                {
                    _widthDimensionLabelObject = CreateGameObject(prefab, "WidthDimensionLabel", EnuDesignType.Shaper);
                    _widthDimensionLabel = _widthDimensionLabelObject.GetComponentInChildren<UILabel>();
                    _widthDimensionLabelObject.GetComponentInChildren<UIInput>().name = "WidthDimensionLabel";
                }
                if (_heightDimensionLabelObject == null)
                {
                    _heightDimensionLabelObject = CreateGameObject(prefab, "HeightDimensionLabel", EnuDesignType.Shaper);
                    _heightDimensionLabel = _heightDimensionLabelObject.GetComponentInChildren<UILabel>();
                    _heightDimensionLabelObject.GetComponentInChildren<UIInput>().name = "HeightDimensionLabel";
                }
                if (_depthDimensionLabelObject == null)
                {
                    _depthDimensionLabelObject = CreateGameObject(prefab, "DepthDimensionLabel", EnuDesignType.Shaper);
                    _depthDimensionLabel = _depthDimensionLabelObject.GetComponentInChildren<UILabel>();
                    _depthDimensionLabelObject.GetComponentInChildren<UIInput>().name = "DepthDimensionLabel";
                }

                // Width sits at the midpoint of the shear and scale handles, one unit back along
                // the scale handle's up; height sits at the midpoint of the rotate and scale
                // handles, one unit along the scale handle's right; depth is offset from height by
                // half the vector from the raise handle to the extrude handle.
                _widthDimensionLabelObject.transform.position = (ShapeManager.Instance._shear.transform.position + ShapeManager.Instance._scale.transform.position) / 2.0f - ShapeManager.Instance._scale.transform.up;
                _heightDimensionLabelObject.transform.position = (ShapeManager.Instance._rotate.transform.position + ShapeManager.Instance._scale.transform.position) / 2.0f + ShapeManager.Instance._scale.transform.right * 1;
                _depthDimensionLabelObject.transform.position = _heightDimensionLabelObject.transform.position + (ShapeManager.Instance._extrude.transform.position - ShapeManager.Instance._raise.transform.position) / 2.0f;

                // The depth label looks along the camera's position taken as a direction from the
                // world origin, with world forward as up, and is then turned 180 degrees about Y
                // and Z.
                var depthRotation = Quaternion.LookRotation(ReferenceManagerSplash.Instance.editorShapesCamera.transform.position, Vector3.forward) * Quaternion.Euler(0, 180, 180);
                // Width and height labels look against the shape's forward axis, with their up
                // along an edge between two handles, and are turned 180 degrees about Y.
                _widthDimensionLabelObject.transform.rotation = Quaternion.LookRotation(-shape.transform.forward, ShapeManager.Instance._menu.transform.position - ShapeManager.Instance._shear.transform.position) * Quaternion.Euler(0, 180, 0);
                _heightDimensionLabelObject.transform.rotation = Quaternion.LookRotation(-shape.transform.forward, ShapeManager.Instance._shear.transform.position - ShapeManager.Instance._scale.transform.position) * Quaternion.Euler(0, 180, 0);
                _depthDimensionLabelObject.transform.rotation = depthRotation;
                // The width and height tweens play forward when the controls are reversed and
                // backward otherwise; the depth label gets no tween call.
                if (ShapeManager.Instance.manipulationControlsReverse)
                {
                    _widthDimensionLabelObject.GetComponentInChildren<TweenTransform>().PlayForward();
                    _heightDimensionLabelObject.GetComponentInChildren<TweenTransform>().PlayForward();
                }
                else
                {
                    _widthDimensionLabelObject.GetComponentInChildren<TweenTransform>().PlayReverse();
                    _heightDimensionLabelObject.GetComponentInChildren<TweenTransform>().PlayReverse();
                }
                ViewShape vs = shape.GetComponent<ViewShape>();
                Bounds bounds = vs.meshForCollision.bounds;
                // Gears report their radius and thickness instead of mesh bounds, so width and
                // height are both the diameter.
                float width = vs.IsGear ? vs._gearGen.radius * 2 : bounds.size.x;
                float height = vs.IsGear ? vs._gearGen.radius * 2 : bounds.size.y;
                float thickness = vs.IsGear ? vs._gearGen.thickness : bounds.size.z;

                if (usingImperialSystem)
                {
                    width *= mmToInch;
                    height *= mmToInch;
                    thickness *= mmToInch;
                }

                // A 25.4 mm width shows as 1.00 followed by an inch mark in imperial (two
                // decimals), and as 25.4 with the localized millimetre unit in metric (one
                // decimal).
                _widthDimensionLabel.text = width.ToString(usingImperialSystem ? "F2" : "F1") + (usingImperialSystem ? " \"" : " " + LanguageManager.Instance.GetTextValue("MeasurementMM"));
                _heightDimensionLabel.text = height.ToString(usingImperialSystem ? "F2" : "F1") + (usingImperialSystem ? " \"" : " " + LanguageManager.Instance.GetTextValue("MeasurementMM"));
                _depthDimensionLabel.text = thickness.ToString(usingImperialSystem ? "F2" : "F1") + (usingImperialSystem ? " \"" : " " + LanguageManager.Instance.GetTextValue("MeasurementMM"));

                SetAllActive(true, ShapeManager.Instance.mode);
            }
            else
            {
                // With nothing selected, all labels are hidden using the default mode.
                SetAllActive(false);
            }
        }
        else if (_enabled && ShapeManager.Instance.GetDesign() != null &&
                 ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
        {
            // The default Both mode hides the three shape labels but shows the voxel blocker
            // objects, and World fills in their values.
            SetAllActive(true);
            World.Instance.SetDimensionsFromData();
            ReferenceManagerStart.Instance.blockerUIDimensionInfo.SetActive(true);
        }
        else if (ShapeManager.Instance.isEditorEnabled &&
            ShapeManager.Instance.GetDesign() != null &&
            ShapeManager.Instance.GetDesign().designType == EnuDesignType.Avatar &&
                 Controller.Instance != null)
        {
            // The avatar readout runs whenever the editor is enabled, whatever _enabled is, and
            // returns early when there is no avatar or no UMA data.
            GameObject avatar = Controller.Instance.GetAvatar();
            if (!avatar || Controller.Instance.umaData == null )
            {
                return;
            }
            Bounds bounds = Controller.Instance.umaData.myRenderer.localBounds;
            
            float height = avatar.transform.position.y + bounds.extents.x;
            // Only the width, taken from the renderer's local bounds, is displayed.
            float width = bounds.size.x;

            if (usingImperialSystem)
            {
                width *= mmToInch;
            }
            else
            {
                // The metric width is rounded to a whole number and printed in general format, so
                // 37.6 shows as 38 mm; imperial keeps two decimals.
                width = Mathf.RoundToInt(width);
            }
            ReferenceManagerStart.Instance.avatarDimensionLabel.text = width.ToString(usingImperialSystem ? "F2" : string.Empty) 
				+ (usingImperialSystem ? " \"" : " " + LanguageManager.Instance.GetTextValue("MeasurementMM"));
        }
        else
        {
            // Every other case hides the shape labels and the voxel dimension panel.
            SetAllActive(false);
            ReferenceManagerStart.Instance.blockerUIDimensionInfo.SetActive(false);
        }
    }

}
