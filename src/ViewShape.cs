/*
 * ViewShape keeps one scene object's mesh, transform, material and colliders in step with a
 * DataModelShape and its DataModelMesh. Edits such as move, scale, rotate, extrude, colour,
 * gradient and gear sliders go to the data model first and then call EvaluateShape. EvaluateShape
 * reads the model's values at a given time, rebuilds vertices, places the transform, sets material
 * properties and refreshes colliders and print-size warnings. When no shape action is running, it
 * starts the ProcessAfterMegafiers coroutine, which refreshes the mesh collider and, for a shape
 * with a modifier, runs CSG against other shapes or gear pin subtractors while a shared progress
 * bar reports progress and can cancel. Gears go through GFGearGen and GearsManager for meshing,
 * connecting rods and pinholes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CsgUnityMaster;
using DataModel;
using SmartLocalization;
using UnityEngine;
using VacuumShaders.TextureAdjustments;

/// <summary>
/// Many methods call GetComponent&lt;MeshFilter&gt;() and GetComponent&lt;Renderer&gt;() without a
/// null check, so the object needs a MeshFilter. Awake adds a MeshRenderer if there is none.
/// </summary>
public class ViewShape : MonoBehaviour
{
    /// <summary>
    /// Static registry of instances. It is created lazily by the first Awake, and every instance
    /// adds itself to it there.
    /// </summary>
    public static List<ViewShape> allViewShapes;

    /// <summary>
    /// Set by SetupView to the current DateTime tick count written as a decimal string.
    /// </summary>
    public string uniqueId;

    /// <summary>
    /// Cached transform. It is assigned in Awake and again in SetupView, so it is valid before
    /// either OnMeshChanged or EvaluateShape moves it.
    /// </summary>
    public Transform _transform;

    /// <summary>
    /// Source of truth for position, rotation, scale, colours, modifiers and gear parameters.
    /// EvaluateShape reads it for every refresh.
    /// </summary>
    public DataModelShape dataModelShape;

    /// <summary>
    /// Geometry source. Its onMeshChangedE event is subscribed by SetMeshInfo and OnEnable, and
    /// unsubscribed by OnDisable, OnDestroy and the next SetMeshInfo.
    /// </summary>
    public DataModelMesh dataModelMesh;

    /// <summary>
    /// Mesh shown by the MeshFilter. It is often the same Mesh instance as meshForCollision, which
    /// is why every destroy step compares the two references before destroying the second.
    /// </summary>
    public Mesh meshForDisplay;

    /// <summary>
    /// Mesh used for colliders and wireframes. In the CSG path of EvaluateShape it keeps the
    /// unprocessed mesh while meshForDisplay takes the working copy. When an action starts, the
    /// display mesh is restored from it.
    /// </summary>
    public Mesh meshForCollision;

    /// <summary>
    /// Child named "collision_mesh", made by AddWireframeObject during CSG. Move in Maker3D finds
    /// it by that name and destroys it.
    /// </summary>
    public GameObject wireframeObject;

    /// <summary>
    /// Z of layer index 0. Higher layer indices get smaller z, as zValue = BOTTOM_LAYER_Z - index /
    /// layersPerUnitZ.
    /// </summary>
    public const float BOTTOM_LAYER_Z = 1.9f;

    public float localBottomLayer = BOTTOM_LAYER_Z;

    /// <summary>
    /// Set from HasRoomForPinholes by GearMeshRefresh and cleared by AdjustGearVariables.
    /// EvaluateShape copies it into the enabled state of each pin subtractor's collider.
    /// </summary>
    public bool gearPinholesVisible = true;

    /// <summary>
    /// When this is set and pinholes are visible, UpdatePinSubtractorPositions calls
    /// GearPinholeRefresh, which clears it.
    /// </summary>
    public bool gearNeedsPinholeRefresh;

    /// <summary>
    /// Request flag: the next EvaluateShape of a gear calls GearMeshRefresh, which clears it.
    /// AdjustGearVariables and RemovePinSubtractorCSG set it.
    /// </summary>
    public bool gearMeshUpdated;

    public bool aligningGearInProgress;

    /// <summary>
    /// Set by GearPinholeRefresh when it starts its union. CsgProgressHandler clears it once
    /// progress reaches 1 for shapes that have pin subtractors.
    /// </summary>
    public bool csgInProgress;

    /// <summary>
    /// Optional layer-list button. UpdateLayerIndex renames it to the current zValue.
    /// </summary>
    [HideInInspector]
    public LayerButton layerButton;

    /// <summary>
    /// Layer index given to SetupView. In Maker3D, EvaluateShape adds 0.001 of z per index, so
    /// index 3 sits 0.003 above the model's z.
    /// </summary>
    private int desiredLayerIndex;

    /// <summary>
    /// A non-null value is what makes IsGear true. EvaluateShape fills it from the GFGear component
    /// for gear meshes when it is still unset.
    /// </summary>
    [HideInInspector]
    public GFGearGen _gearGen;

    /// <summary>
    /// Objects touching this shape while it is selected. AddRemoveCollisionObject keeps the list
    /// free of duplicates and sorted by ascending collider min z.
    /// </summary>
    private List<GameObject> collidingObjects = new List<GameObject>();

    /// <summary>
    /// For gears, UpdatePinSubtractorPositions places entries 0 to 2, so the list needs at least
    /// three entries. For other meshes there is one entry per attachment point. Gear-design CSG
    /// adds these objects as merge partners.
    /// </summary>
    public List<GameObject> pinSubtractors = new List<GameObject>();

    public int[] connectedPinholes;

    public List<ViewShape> connectedShapes = new List<ViewShape>();

    /// <summary>
    /// Rods listed on this shape. For gear meshes, EvaluateShape refreshes each of them after the
    /// gear is rebuilt.
    /// </summary>
    public List<ConnectingRod> connectingRods = new List<ConnectingRod>();

    /// <summary>
    /// Hinge index recorded by CreateWorldPin.
    /// </summary>
    public int worldHingeIndex;

    /// <summary>
    /// Instantiated pin prefab. Its four child parts below are looked up by name in CreateWorldPin
    /// and nulled together in DestroyWorldPin.
    /// </summary>
    private GameObject worldPin;

    private GameObject _pinBase;

    private GameObject _pinMiddle;

    private GameObject _pinTop;

    private GameObject _jigsawBase;

    /// <summary>
    /// True while meshForDisplay holds a subdivided copy. EvaluateShape uses it to restore the base
    /// mesh and to choose between writing vertices in place and cloning fresh geometry.
    /// </summary>
    private bool subdivided;

    /// <summary>
    /// True once a CSG result has been applied. Like subdivided, it makes EvaluateShape rebuild
    /// from the base mesh rather than reuse the processed one.
    /// </summary>
    private bool appliedCSG;

    /// <summary>
    /// Set by any edit that changes geometry. ProcessAfterMegafiers reassigns the MeshCollider mesh
    /// and then clears it.
    /// </summary>
    private bool colliderNeedsUpdating;

    /// <summary>
    /// This field and the current* fields below are written by EvaluateShape through out parameters
    /// of dataModelShape.GetComponents. They hold these defaults only until the first evaluation.
    /// </summary>
    [HideInInspector]
    public float currentOutlineWidth = 0.5f;

    [HideInInspector]
    public Color currentColorOutline = Color.black;

    [HideInInspector]
    public float currentTexScaleX = 0.5f;

    [HideInInspector]
    public float currentTexScaleY = 0.5f;

    /// <summary>
    /// Set when the mesh changes or a shape action begins. Shapes with it set are skipped as CSG
    /// partners. It is cleared when an evaluation ends with no modifier, when a gear is evaluated,
    /// or when ProcessAfterMegafiers finishes with CSG.
    /// </summary>
    public bool evaluationPending;

    /// <summary>
    /// Modifier type of the shape whose CSG absorbed this one. ModifierType.None means the shape is
    /// still free to be merged.
    /// </summary>
    public ModifierType mergedByCSG;

    /// <summary>
    /// Shared materials captured by SetupView. RemoveModifier, RemovePinSubtractorCSG and
    /// EvaluateShape put these back after a modifier pass.
    /// </summary>
    public Material[] currentMaterials;

    /// <summary>
    /// Scale and matrix from the last EvaluateShape. UpdatePinSubtractorPositions and
    /// UpdatePinSubtractorZScale reuse them to map attachment points.
    /// </summary>
    public Vector3 currentScale;

    public Matrix4x4 meshTransformMatrix;

    /// <summary>
    /// Z used outside Maker3D. It comes from the layer index unless SetupView receives a non-zero
    /// explicit value.
    /// </summary>
    public float zValue;

    /// <summary>
    /// Layer steps per unit of z. At 500, index 1 lies 0.002 below BOTTOM_LAYER_Z. Because the
    /// field is static, Awake in Maker3D switches it to 50 for every instance, so one step becomes
    /// 0.02.
    /// </summary>
    public static float layersPerUnitZ = 500f;

    /// <summary>
    /// One progress bar shared by all shapes. EvaluateShape creates it only when none exists, and
    /// CsgProgressHandler or ProcessAfterMegafiers deletes it.
    /// </summary>
    public static UploadProgressBar progressBar = null;

    /// <summary>
    /// Set by the progress bar's cancel callback. The next CsgProgressHandler call consumes it and
    /// resets it.
    /// </summary>
    public static bool cancelCSG = false;

    [HideInInspector]
    public float currentGradRamp;

    [HideInInspector]
    public float currentGradTexRamp;

    [HideInInspector]
    public float currentTexOffsetX;

    [HideInInspector]
    public float currentTexOffsetY;

    /// <summary>
    /// Per-instance material cached in Awake. The Selected setter swaps its shader.
    /// </summary>
    private Material _mat;

    public bool isSelected;

    public float _pulseSpeed = 2f;

    public float _colourPulseDifference = 0.2f;

    public float _pulseThreshold = 0.8f;

    /// <summary>
    /// True exactly when _gearGen is assigned.
    /// </summary>
    public bool IsGear
    {
        get
        {
            if (_gearGen != null)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// These gradient properties read modelBase live, so they throw a NullReferenceException before
    /// SetupView has assigned dataModelShape.
    /// </summary>
    public GradientType GradientSelection
    {
        get
        {
            return dataModelShape.modelBase.baseGradient;
        }
    }

    public GradientType TextureGradientSelection
    {
        get
        {
            return dataModelShape.modelBase.textureGradient;
        }
    }

    public GradientOrientation GradientOrientation
    {
        get
        {
            return dataModelShape.modelBase.baseGradientOrientation;
        }
    }

    public GradientOrientation TextureGradientOrientation
    {
        get
        {
            return dataModelShape.modelBase.textureGradientOrientation;
        }
    }

    /// <summary>
    /// The setter changes the shader only when _mat exists and the value really changes. isSelected
    /// is updated in every case. The outline style depends on PerfManager's high-quality flag.
    /// </summary>
    public bool Selected
    {
        get
        {
            return isSelected;
        }
        set
        {
            if (_mat != null && value != isSelected)
            {
                if (value)
                {
                    if (!PerfManager.Instance.highQualityShadersOn)
                    {
                        _mat.shader = Shader.Find("Custom/SilhouettedDiffuse");
                        // The outline alpha is 50/85, about 0.59, so the outline is partly
                        // transparent.
                        _mat.SetColor("_OutlineColor", new Color(0.95294118f, 0.47058824f, 0.12549019f, 50f / 85f));
                        _mat.SetFloat("_Outline", 0.002f);
                    }
                    else
                    {
                        _mat.shader = Shader.Find("Custom/StandardOutlined");
                        _mat.SetColor("_OutlineColor", new Color(0.627451f, 0.91764706f, 0.90588236f, 50f / 85f));
                        // The high-quality path uses a thicker outline (0.005 against 0.002) and
                        // its own colour.
                        _mat.SetFloat("_Outline", 0.005f);
                    }
                }
                else if (!PerfManager.Instance.highQualityShadersOn)
                {
                    _mat.shader = Shader.Find("Custom/SilhouettedDiffuse");
                    // In low quality, deselecting keeps the silhouette shader and hides the
                    // outline through a zero alpha.
                    _mat.SetColor("_OutlineColor", new Color(0.95294118f, 0.47058824f, 0.12549019f, 0f));
                    _mat.SetFloat("_Outline", 0.002f);
                }
                else
                {
                    // In high quality, deselecting returns to the plain "Standard" shader, so no
                    // outline properties remain.
                    _mat.shader = Shader.Find("Standard");
                }
            }
            isSelected = value;
        }
    }

    /// <summary>
    /// Registers the instance, makes sure a renderer exists and picks the base material for the
    /// running application before caching it.
    /// </summary>
    private void Awake()
    {
        if (allViewShapes == null)
        {
            allViewShapes = new List<ViewShape>();
        }
        allViewShapes.Add(this);
        if (base.gameObject.GetComponent<MeshRenderer>() == null)
        {
            base.gameObject.AddComponent<MeshRenderer>();
        }
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            GetComponent<Renderer>().material = ShapeManager.Instance.materialMaker3DObject;
            // This write is to a static, so it changes z conversion for all shapes, including ones
            // created earlier.
            layersPerUnitZ = 50f;
        }
        else
        {
            GetComponent<Renderer>().material.shader = ReferenceManagerStart.Instance.pictoMainShader;
        }
        _transform = base.gameObject.transform;
        // Renderer.material returns a per-object material instance, so colour changes made later
        // on _mat do not reach other shapes.
        _mat = GetComponent<Renderer>().material;
    }

    /// <summary>
    /// Unsubscribing from the old mesh first means the shape listens to at most one mesh. Passing
    /// null throws on the subscribe. The final call builds the display mesh straight away instead
    /// of waiting for a change event.
    /// </summary>
    public void SetMeshInfo(DataModelMesh meshData)
    {
        if (dataModelMesh != null)
        {
            dataModelMesh.onMeshChangedE -= OnMeshChanged;
        }
        dataModelMesh = meshData;
        dataModelMesh.onMeshChangedE += OnMeshChanged;
        OnMeshChanged();
    }

    public DataModelMesh GetMeshInfo()
    {
        return dataModelMesh;
    }

    /// <summary>
    /// Binds the view to its data. It picks the Unity layer, works out z, creates a tick-based id,
    /// attaches the mesh (which builds and evaluates it) and then captures the materials.
    /// </summary>
    public void SetupView(DataModelShape dataShape, int layerIndex, float fTime, float _zValue = 0f, bool importingMesh = false, bool unlockingShape = false, bool drawnShape = false)
    {
        _transform = base.gameObject.transform;
        dataModelShape = dataShape;
        // Drawn or imported meshes go to ImportedMesh. Normal shapes go to Shapes. Shapes being
        // unlocked go to Popups while a mesh reward is awaited, otherwise to PopupScrollLayer.
        base.gameObject.layer = (drawnShape || importingMesh) ? LayerMask.NameToLayer("ImportedMesh") : ((!unlockingShape) ? LayerMask.NameToLayer("Shapes") : ((!ChallengeManager.Instance.awaitingMeshReward) ? LayerMask.NameToLayer("PopupScrollLayer") : LayerMask.NameToLayer("Popups")));
        desiredLayerIndex = layerIndex;
        // A z of 0 means "derive from layer", so an explicit z of exactly 0 cannot be requested
        // here.
        if (_zValue != 0f)
        {
            zValue = _zValue;
        }
        else
        {
            // Example: layerIndex 10 at 500 per unit gives 1.9 - 0.02 = 1.88.
            zValue = BOTTOM_LAYER_Z - (float)layerIndex / layersPerUnitZ;
        }
        uniqueId = DateTime.Now.Ticks.ToString();
        // Imported shapes take the importer's current mesh instead of looking the UID up in
        // MeshManager.
        DataModelMesh meshData = (!importingMesh) ? MeshManager.Instance.GetMeshData(dataShape.modelBase.meshUID) : MeshImporter.Instance.CurrentMesh;
        SetMeshInfo(meshData);
        // Captured after SetMeshInfo, so the materials are those present once the first mesh build
        // and evaluation have run.
        currentMaterials = GetComponent<Renderer>().sharedMaterials;
        // IsGear is only true here if _gearGen was already set, for example by EvaluateShape
        // during SetMeshInfo when a GFGear exists.
        if (IsGear)
        {
            if (_gearGen.gear == GearsManager.Instance.poweredGear)
            {
                dataModelShape.modelBase.hasPower = true;
            }
        }
    }

    /// <summary>
    /// Outside Maker3D, this recomputes z from the index and moves only the transform's z. In
    /// Maker3D, z is left as is and only the button label is refreshed.
    /// </summary>
    public void UpdateLayerIndex(int layerIndex)
    {
        if (SocialManager.Instance.application != EnuApplication.Maker3D)
        {
            zValue = BOTTOM_LAYER_Z - (float)layerIndex / layersPerUnitZ;
            _transform.localPosition = new Vector3(_transform.localPosition.x, _transform.localPosition.y, zValue);
        }
        if (layerButton)
        {
            layerButton.UpdateName(zValue.ToString());
        }
    }

    /// <summary>
    /// Inverse of the zValue formula, with +0.5 and floor rounding to the nearest index. Example: z
    /// 1.88 at 500 gives 0.02*500 + 0.5 = 10.5, which floors to 10. The rounding absorbs float
    /// error such as 9.9999.
    /// </summary>
    public int GetLayerIndex()
    {
        return Mathf.FloorToInt((BOTTOM_LAYER_Z - zValue) * layersPerUnitZ + 0.5f);
    }

    /// <summary>
    /// Adding inserts only when the object is absent and then re-sorts by the bounds min z of the
    /// MeshCollider if present, otherwise of any Collider. An added object with no collider at all
    /// makes the sort throw. Removing does nothing for an unknown object.
    /// </summary>
    public void AddRemoveCollisionObject(GameObject other, bool add)
    {
        if (add)
        {
            if (collidingObjects.FindAll(delegate(GameObject go)
            {
                return go == other;
            }).Count == 0)
            {
                collidingObjects.Add(other);
                // The sort key for each object is the min z of the MeshCollider bounds when there
                // is one, otherwise the Collider bounds.
                collidingObjects = collidingObjects.OrderBy((GameObject go) => go.GetComponent<MeshCollider>() == null ? go.GetComponent<Collider>().bounds.min.z : go.GetComponent<MeshCollider>().bounds.min.z).ToList();
            }
        }
        else if (collidingObjects.FindAll(delegate(GameObject go)
        {
            return go == other;
        }).Count > 0)
        {
            // Reached only after the presence check, so Remove always finds the object here.
            collidingObjects.Remove(other);
        }
    }

    /// <summary>
    /// Contacts are recorded only while this object is in the selected set. A duplicate in
    /// selectedShapes calls again, but the add is de-duplicated.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        foreach (GameObject selectedShape in ShapeManager.Instance.selectedShapes)
        {
            if (base.transform.gameObject == selectedShape)
            {
                AddRemoveCollisionObject(other.gameObject, true);
            }
        }
    }

    /// <summary>
    /// Mirrors OnTriggerEnter: contacts are dropped only while this object is selected.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        foreach (GameObject selectedShape in ShapeManager.Instance.selectedShapes)
        {
            if (base.transform.gameObject == selectedShape)
            {
                AddRemoveCollisionObject(other.gameObject, false);
            }
        }
    }

    /// <summary>
    /// On the first enable, Awake has just run and dataModelMesh is still null, so SetMeshInfo
    /// makes the first subscription. Later disable/enable cycles stay balanced with OnDisable.
    /// </summary>
    private void OnEnable()
    {
        if (dataModelMesh != null)
        {
            dataModelMesh.onMeshChangedE += OnMeshChanged;
        }
    }

    private void OnDisable()
    {
        if (dataModelMesh != null)
        {
            dataModelMesh.onMeshChangedE -= OnMeshChanged;
        }
    }

    /// <summary>
    /// Releases meshes. The filter's mesh is destroyed only when it is a separate copy, and the
    /// collision mesh only when it differs from the display mesh, so no Mesh is destroyed twice.
    /// </summary>
    private void OnDestroy()
    {
        if (dataModelMesh != null)
        {
            dataModelMesh.onMeshChangedE -= OnMeshChanged;
        }
        if (base.gameObject.GetComponent<MeshFilter>().sharedMesh != meshForDisplay)
        {
            UnityEngine.Object.Destroy(base.gameObject.GetComponent<MeshFilter>().sharedMesh);
        }
        if (meshForDisplay != null)
        {
            UnityEngine.Object.Destroy(meshForDisplay);
        }
        if (meshForCollision != null)
        {
            if (meshForCollision != meshForDisplay)
            {
                UnityEngine.Object.Destroy(meshForCollision);
            }
        }
    }

    /// <summary>
    /// Handler for mesh changes. It renames the object, regenerates the Mesh, replaces both mesh
    /// references, marks the shape pending and re-evaluates it, then applies a mirror flip.
    /// </summary>
    public void OnMeshChanged()
    {
        base.gameObject.name = dataModelMesh.meshName;
        // Base data is updated only when a design exists and it is not a Curator design.
        bool updateBaseData = ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Curator;
        Mesh mesh = MeshManager.Instance.GenerateMesh(base.gameObject, dataModelMesh, updateBaseData);
        if (meshForDisplay != null)
        {
            UnityEngine.Object.Destroy(meshForDisplay);
        }
        if (meshForCollision != null)
        {
            if (meshForCollision != meshForDisplay)
            {
                UnityEngine.Object.Destroy(meshForCollision);
            }
        }
        // After regeneration, display and collision share one Mesh instance until subdivision or
        // CSG separates them.
        meshForDisplay = (meshForCollision = mesh);
        evaluationPending = true;
        // In Maker3D, a text mesh whose z scale is 0 gets thickness through Extrude by the negated
        // global amount. Extrude itself calls EvaluateShape, so both branches evaluate.
        if (SocialManager.Instance.application == EnuApplication.Maker3D && dataModelMesh.meshType == MeshType.Text && dataModelShape.GetScale(ShapeManager.Instance.CurrentTime).z == 0f)
        {
            Extrude(0f - ShapeManager.Instance.globalShapeExtrudeAmount, 0f);
        }
        else
        {
            EvaluateShape(ShapeManager.Instance.CurrentTime);
        }
        Vector2 scale = dataModelShape.GetScale(ShapeManager.Instance.CurrentTime);
        // If exactly one of x or y is negative, the shape is mirrored, and all three localScale
        // axes are negated. Two negatives flip nothing.
        if ((scale.x < 0f && scale.y >= 0f) || (scale.x >= 0f && scale.y < 0f))
        {
            _transform.localScale *= -1f;
        }
    }

    /// <summary>
    /// On a gear, the gear first resets its own pin references. Pin sizes are then recomputed from
    /// the current bounds.
    /// </summary>
    public void SetPinReferences(bool onGear, GameObject jrPinPosition = null)
    {
        if (onGear)
        {
            _gearGen.gear.SetPinReferences();
        }
        UpdatePinDimensions();
    }

    /// <summary>
    /// Places the gear's pin along local z from the freshly recalculated world bounds depth.
    /// Non-gears, and gears without a pin, are left untouched.
    /// </summary>
    public void UpdatePinDimensions()
    {
        Vector3 size = GetBound(true).size;
        float pinBaseHeight = GearsManager.Instance.pinBaseHeight;
        if (IsGear && _gearGen.gear.pin != null)
        {
            // Example: with size.z 2 and pinBaseHeight 0.5, top is z 1, base is z -1.5 and the
            // start point is z 2.1.
            Vector3 topPosition = new Vector3(0f, 0f, size.z / 2f);
            Vector3 basePosition = new Vector3(0f, 0f, (0f - size.z) / 2f - pinBaseHeight);
            Vector3 startpos = basePosition + new Vector3(0f, 0f, 3.6f);
            _gearGen.gear.UpdatePinDimensions(basePosition, startpos, topPosition);
        }
    }

    /// <summary>
    /// Replaces any existing world pin with a new prefab instance flipped 180 degrees about x. A
    /// missing named child makes Find return null, and the .gameObject access then throws.
    /// </summary>
    public void CreateWorldPin(int hingeIndex)
    {
        if (worldPin != null)
        {
            DestroyWorldPin();
        }
        worldHingeIndex = hingeIndex;
        worldPin = UnityEngine.Object.Instantiate(GearsManager.Instance.pinWithJigsawBasePrefab, Vector3.zero, Quaternion.identity);
        worldPin.transform.localPosition = Vector3.zero;
        // The prefab's four parts are cached by child name so that DestroyWorldPin can release
        // them together.
        worldPin.transform.localEulerAngles = new Vector3(180f, 0f, 0f);
        _pinTop = worldPin.transform.Find("pin_top").gameObject;
        _pinMiddle = worldPin.transform.Find("pin_middle").gameObject;
        _pinBase = worldPin.transform.Find("pin_base").gameObject;
        _jigsawBase = worldPin.transform.Find("jigsaw_base").gameObject;
        _pinBase.transform.localScale = Vector3.one;
        _pinTop.transform.localScale = Vector3.one;
        UpdatePinDimensions();
    }

    /// <summary>
    /// Safe to call repeatedly: it acts only while a pin exists and clears all five references
    /// together.
    /// </summary>
    public void DestroyWorldPin()
    {
        if (worldPin != null)
        {
            UnityEngine.Object.Destroy(worldPin.gameObject);
            worldPin = null;
            _pinTop = null;
            _pinMiddle = null;
            _pinBase = null;
            _jigsawBase = null;
        }
    }

    /// <summary>
    /// Returns the shape at the other end of the first joining or hinged rod touching this shape.
    /// Base rods are ignored, and null means no such rod exists.
    /// </summary>
    public ViewShape GetJoinedShape()
    {
        List<ConnectingRod> allConnectingRodsToAndFromShape = GearsManager.Instance.GetAllConnectingRodsToAndFromShape(this);
        foreach (ConnectingRod item in allConnectingRodsToAndFromShape)
        {
            if (item.connectionType == ConnectingRod.ConnectionType.joiningRod || item.connectionType == ConnectingRod.ConnectionType.hingedRod)
            {
                // A rod stores its ends as viewOne and viewTwo, so whichever end is not this shape
                // is returned.
                return (item.viewOne != this) ? item.viewOne : item.viewTwo;
            }
        }
        return null;
    }

    public void OutputDebug(float fTime)
    {
    }

    /// <summary>
    /// The incoming vector is a delta passed on to dataModelShape.Move. ScaleAllChildShapes and
    /// Rotate3D compute it as new offset minus old offset. The transform is then set from the
    /// model's resulting position.
    /// </summary>
    public void Move(Vector3 vPosition, float fTime, bool allowMoveBelowZeroZ = true, bool moveChildren = true)
    {
        // Outside Maker3D, z in the model is forced to the layer z: the delta is zValue minus the
        // current z. Example: current z 0 and zValue 1.88 give a z delta of 1.88.
        if (SocialManager.Instance.application != EnuApplication.Maker3D)
        {
            Vector3 position = dataModelShape.GetPosition(fTime);
            vPosition = new Vector3(vPosition.x, vPosition.y, zValue - position.z);
        }
        else
        {
            // In Maker3D, the wireframe child is destroyed on move.
            vPosition = new Vector3(vPosition.x, vPosition.y, vPosition.z);
            Transform wireframeChild = transform.Find("collision_mesh");
            if (wireframeChild)
            {
                UnityEngine.Object.Destroy(wireframeChild.gameObject);
            }
            // The clamp keeps the world bounds centre from ending above z 0. Example: centre z
            // -0.3 with delta 0.5 would reach 0.2, so the delta is cut to 0.3.
            if (!allowMoveBelowZeroZ)
            {
                Vector3 worldCenter = transform.localToWorldMatrix.MultiplyPoint(meshForDisplay.bounds.center);
                if (vPosition.z + worldCenter.z > 0f)
                {
                    vPosition.z = 0f - worldCenter.z;
                }
            }
        }
        // moveChildren is false from Rotate3D, because RotateAllChildShapes moves the children
        // itself.
        dataModelShape.Move(vPosition, fTime, moveChildren);
        _transform.localPosition = dataModelShape.GetPosition(fTime);
        // Gear meshing runs for non-custom gears, except during an Extrude action.
        if (IsGear && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.Extrude && !dataModelMesh.meshName.Contains("custom"))
        {
            GFGear component = GetComponent<GFGear>();
            // -1 is an unset marker, so only the first move of a drag records the tooth count.
            if (component.toothCountBeforeMove == -1)
            {
                component.toothCountBeforeMove = dataModelShape.modelBase.toothCount;
            }
            // The base-rod state of every other non-custom gear is set from whether it currently
            // touches this gear.
            foreach (GFGear currentGear in GearsManager.Instance.currentGearList)
            {
                if (currentGear.view.dataModelMesh.meshName.Contains("custom"))
                {
                    continue;
                }
                if (component != currentGear)
                {
                    if (component.isTouching(currentGear))
                    {
                        GearsManager.Instance.SetShapesConnectedState(false, this, currentGear.view, true, ConnectingRod.ConnectionType.baseRod, null, null);
                    }
                    else
                    {
                        GearsManager.Instance.SetShapesConnectedState(false, this, currentGear.view, false, ConnectingRod.ConnectionType.baseRod, null, null);
                    }
                }
            }
            List<GFGear> touchingGears = _gearGen.gear.GetTouchingGears();
            ViewShape joinedShape = GetJoinedShape();
            // A joined gear and its joining rod are looked up only when the joined shape is itself
            // a gear. Otherwise both stay null and the rod updates below are skipped.
            GFGear joinedGear = (joinedShape == null || !joinedShape.IsGear) ? null : joinedShape._gearGen.gear;
            ConnectingRod connectingRod = (joinedGear == null) ? null : GearsManager.Instance.GetShapesConnectingRod(this, joinedShape, ConnectingRod.ConnectionType.joiningRod);
            if (touchingGears.Count > 0)
            {
                // Picks the touching gear whose centre is closest in world space. Ties keep the
                // earlier entry.
                GameObject nearestGear = touchingGears[0].gameObject;
                foreach (GFGear item in touchingGears)
                {
                    if (Vector3.Distance(gameObject.transform.position, item.transform.position) < Vector3.Distance(gameObject.transform.position, nearestGear.transform.position))
                    {
                        nearestGear = item.gameObject;
                    }
                }
                // This gear aligns to the nearest one.
                component.gearGen.Align(nearestGear.GetComponent<GFGear>().gearGen);
                if (joinedGear != null && connectingRod != null)
                {
                    // The flag passed is true when the nearest gear turns the other way from the
                    // joined gear and is not the joined gear itself.
                    connectingRod.UpdatePlacement(nearestGear.GetComponent<GFGear>().CCW != joinedGear.CCW && nearestGear != joinedGear);
                }
            }
            else if (joinedGear != null && connectingRod != null)
            {
                // Without a touching gear, the rod is placed with true, and the joined gear copies
                // this gear's rotation whenever the two differ.
                connectingRod.UpdatePlacement(true);
                if (base.transform.rotation != joinedGear.transform.rotation)
                {
                    joinedGear.MatchRotation(component);
                }
            }
            // Every rod touching this shape is rebuilt after the gear moved.
            foreach (ConnectingRod allConnectingRodsToAndFromShape in GearsManager.Instance.GetAllConnectingRodsToAndFromShape(this))
            {
                allConnectingRodsToAndFromShape.RefreshMesh();
            }
        }
    }

    /// <summary>
    /// Shear goes to the model, the collider is flagged stale and the shape is re-evaluated.
    /// </summary>
    public void Shear(Vector3 vCenter, Vector2 vShear, float fTime)
    {
        dataModelShape.Shear(vCenter, vShear, fTime);
        colliderNeedsUpdating = true;
        EvaluateShape(fTime);
    }

    /// <summary>
    /// Gears use only vScale.x, which multiplies the radius. Other meshes are scaled in the model.
    /// Both paths flag the collider, re-evaluate and then apply the mirror flip.
    /// </summary>
    public void Scale(Vector3 vCenter, Vector3 vScale, bool bLocalScale = false, float fTime = 0)
    {
        if (dataModelMesh.meshType == MeshType.Gear)
        {
            // Example: radius 2 with vScale.x 1.5 becomes 3, before the clamp to the GearsManager
            // limits.
            dataModelShape.modelBase.gearRadius *= vScale.x;
            dataModelShape.modelBase.gearRadius = Mathf.Clamp(dataModelShape.modelBase.gearRadius, GearsManager.Instance.minimumGearRadius, GearsManager.Instance.maximumGearRadius);
            ViewShape joinedShape = GetJoinedShape();
            if (joinedShape != null && joinedShape.IsGear)
            {
                GFGear gear = joinedShape._gearGen.gear;
                ConnectingRod shapesConnectingRod = GearsManager.Instance.GetShapesConnectingRod(this, joinedShape, ConnectingRod.ConnectionType.joiningRod);
                if (shapesConnectingRod != null)
                {
                    // The joining rod's placement follows whether the gear has room for pinholes.
                    shapesConnectingRod.UpdatePlacement(HasRoomForPinholes());
                }
            }
        }
        else
        {
            dataModelShape.Scale(vCenter, vScale, bLocalScale, fTime);
            // In Maker3D, the position offset from vCenter is also scaled in the shape's local
            // axes, and children follow. Example: a shape 2 units from the centre along a local
            // axis scaled by 2 ends 4 units away.
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                Vector3 position = dataModelShape.GetPosition(fTime);
                Vector3 offset = position - vCenter;
                Vector3 localOffset = base.transform.worldToLocalMatrix.MultiplyVector(offset);
                localOffset.Scale(vScale);
                offset = base.transform.localToWorldMatrix.MultiplyVector(localOffset);
                dataModelShape.SetPosition(fTime, vCenter + offset);
                ScaleAllChildShapes(vCenter, vScale, fTime);
            }
        }
        colliderNeedsUpdating = true;
        EvaluateShape(fTime);
        if ((vScale.x < 0f && vScale.y >= 0f) || (vScale.x >= 0f && vScale.y < 0f))
        {
            // Only x and y are negated, and only when exactly one scale component is negative.
            _transform.localScale = new Vector3(_transform.localScale.x * -1f, _transform.localScale.y * -1f, _transform.localScale.z);
        }
    }

    /// <summary>
    /// Children are shapes whose parentShapeID equals this shape's shapeID. Each one is moved by
    /// how much its top point's offset from vCenter grows under vScale in this shape's local axes.
    /// </summary>
    public void ScaleAllChildShapes(Vector3 vCenter, Vector3 vScale, float fTime)
    {
        foreach (GameObject shape in ShapeManager.Instance.shapes)
        {
            ViewShape component = shape.GetComponent<ViewShape>();
            if (component.dataModelShape.modelBase.parentShapeID == dataModelShape.modelBase.shapeID)
            {
                Bounds bounds = component.meshForDisplay.bounds;
                // The child's top is the centre of its local bounds pushed out by extents.z, in
                // world space.
                Vector3 childTop = shape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + new Vector3(0f, 0f, bounds.extents.z));
                Vector3 offset = childTop - vCenter;
                Vector3 localOffset = base.transform.worldToLocalMatrix.MultiplyVector(offset);
                localOffset.Scale(vScale);
                Vector3 scaledOffset = base.transform.localToWorldMatrix.MultiplyVector(localOffset);
                // Example: a top 1 unit from vCenter along local z, scaled by 3, ends 3 units
                // away, so the child moves by 2.
                Vector3 vPosition = scaledOffset - offset;
                component.Move(vPosition, fTime);
            }
        }
    }

    /// <summary>
    /// Rotates in the model, then turns the children about the same centre. The axis is -forward,
    /// matching the sign EvaluateShape uses when it rebuilds the rotation.
    /// </summary>
    public void Rotate(Vector3 vCenter, float fRotation, float fTime)
    {
        dataModelShape.Rotate(vCenter, fRotation, fTime);
        Quaternion worldRotation = Quaternion.AngleAxis(fRotation, -base.transform.forward);
        RotateAllChildShapes(vCenter, worldRotation, fTime);
        EvaluateShape(fTime);
    }

    /// <summary>
    /// Applies a world rotation to this shape about vCenter: it turns the transform, stores the
    /// matching snap rotation and orbits the position by moving with the offset change. The
    /// children are then handled recursively.
    /// </summary>
    public void Rotate3D(Vector3 vCenter, Quaternion worldRotation, float fTime)
    {
        Vector3 offset = base.transform.position - vCenter;
        Quaternion newRotation = worldRotation * base.transform.rotation;
        base.transform.rotation = newRotation;
        float rotation = dataModelShape.GetRotation(fTime);
        // Removes the model's own in-plane angle from the new rotation. This mirrors
        // EvaluateShape, which composes Euler(euler) with AngleAxis(rotation, -forward).
        Quaternion snapRotation = newRotation * Quaternion.AngleAxis(0f - rotation, -Vector3.forward);
        SetSnapRotation(snapRotation, fTime);
        Vector3 rotatedOffset = worldRotation * offset;
        Vector3 vPosition = rotatedOffset - offset;
        // Only this shape moves here. Its children are turned by the following
        // RotateAllChildShapes, each through its own Rotate3D.
        Move(vPosition, fTime, true, false);
        RotateAllChildShapes(vCenter, worldRotation, fTime);
    }

    /// <summary>
    /// Each direct child runs Rotate3D, which recurses to its own children, so the whole subtree
    /// turns about the same centre.
    /// </summary>
    public void RotateAllChildShapes(Vector3 vCenter, Quaternion worldRotation, float fTime)
    {
        foreach (GameObject shape in ShapeManager.Instance.shapes)
        {
            ViewShape component = shape.GetComponent<ViewShape>();
            if (component.dataModelShape.modelBase.parentShapeID == dataModelShape.modelBase.shapeID)
            {
                component.Rotate3D(vCenter, worldRotation, fTime);
            }
        }
    }

    /// <summary>
    /// Returns the change actually applied. For gears it is the thickness change after clamping,
    /// and for other meshes it is the drop in z scale divided by 50.
    /// </summary>
    public float Extrude(float extrudeDelta, float fTime)
    {
        float result = extrudeDelta;
        if (dataModelMesh.meshType == MeshType.Gear)
        {
            float gearThickness = dataModelShape.modelBase.gearThickness;
            // A positive delta thins the gear. Example: thickness 1, delta 0.3 and minimum 0.8
            // give 0.7, clamped to 0.8, so the result is 0.2.
            dataModelShape.modelBase.gearThickness -= extrudeDelta;
            dataModelShape.modelBase.gearThickness = Mathf.Clamp(dataModelShape.modelBase.gearThickness, GearsManager.Instance.minimumGearThickness, GearsManager.Instance.maximumGearThickness);
            float newThickness = dataModelShape.modelBase.gearThickness;
            result = gearThickness - newThickness;
        }
        else
        {
            float oldScaleZ = dataModelShape.GetScale(fTime).z;
            float scaleFactor = dataModelShape.Extrude(extrudeDelta, fTime);
            // The model returns a z scale factor, and children are moved by that factor about this
            // shape's position.
            ScaleAllChildShapes(base.transform.position, new Vector3(1f, 1f, scaleFactor), fTime);
            float newScaleZ = dataModelShape.GetScale(fTime).z;
            // Example: a z scale going from 100 to 90 returns 0.2.
            result = (oldScaleZ - newScaleZ) / 50f;
        }
        colliderNeedsUpdating = true;
        EvaluateShape(fTime);
        return result;
    }

    /// <summary>
    /// Raise goes to the model and the shape is re-evaluated.
    /// </summary>
    public void Raise(float raiseDelta, float fTime)
    {
        dataModelShape.Raise(raiseDelta, fTime);
        EvaluateShape(fTime);
    }

    /// <summary>
    /// The slider's name picks the gear field, and the value is mapped linearly into GearsManager's
    /// range for that field. An unknown name changes no field but still hides pinholes and requests
    /// a rebuild.
    /// </summary>
    public void AdjustGearVariables(GameObject slider, float value, float fTime)
    {
        // Example for any case: value 0.5 with minimum 10 and maximum 30 gives 20.
        switch (slider.name)
        {
            case "Slider (Angle)":
                dataModelShape.modelBase.toothAngleOffset = GearsManager.Instance.minimumGearToothAngle + value * (GearsManager.Instance.maximumGearToothAngle - GearsManager.Instance.minimumGearToothAngle);
                break;
            case "Slider (Width)":
                dataModelShape.modelBase.toothWidth = GearsManager.Instance.minimumGearToothWidth + value * (GearsManager.Instance.maximumGearToothWidth - GearsManager.Instance.minimumGearToothWidth);
                break;
            case "Slider (Count)":
            {
                // The int cast truncates, so minimum 10, maximum 30 and value 0.52 give 20.4,
                // stored as 20. The label shows the stored count.
                dataModelShape.modelBase.toothCount = (int)((float)GearsManager.Instance.minimumGearTeeth + value * (float)(GearsManager.Instance.maximumGearTeeth - GearsManager.Instance.minimumGearTeeth));
                UILabel component = slider.transform.Find("value_label").GetComponent<UILabel>();
                component.text = dataModelShape.modelBase.toothCount.ToString();
                break;
            }
            case "Slider (Length)":
                dataModelShape.modelBase.toothLength = GearsManager.Instance.minimumGearToothLength + value * (GearsManager.Instance.maximumGearToothLength - GearsManager.Instance.minimumGearToothLength);
                break;
            case "Slider (Skew)":
                dataModelShape.modelBase.toothSkew = GearsManager.Instance.minimumGearToothSkew + value * (GearsManager.Instance.maximumGearToothSkew - GearsManager.Instance.minimumGearToothSkew);
                break;
            case "Slider (Valley)":
                dataModelShape.modelBase.toothValleySize = GearsManager.Instance.minimumGearToothValley + value * (GearsManager.Instance.maximumGearToothValley - GearsManager.Instance.minimumGearToothValley);
                break;
            case "Slider (ValleyAngle)":
                dataModelShape.modelBase.toothValleyAngleOffset = GearsManager.Instance.minimumGearToothValleyAngle + value * (GearsManager.Instance.maximumGearToothValleyAngle - GearsManager.Instance.minimumGearToothValleyAngle);
                break;
            case "Slider (Twist)":
                dataModelShape.modelBase.twistAngle = GearsManager.Instance.minimumGearToothTwist + value * (GearsManager.Instance.maximumGearToothTwist - GearsManager.Instance.minimumGearToothTwist);
                break;
        }
        // Marks the gear as being adjusted, hides pinholes until GearMeshRefresh checks room
        // again, and queues the mesh rebuild that EvaluateShape performs.
        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.AdjustGear;
        ShapeManager.Instance.anyActionMade = true;
        gearPinholesVisible = false;
        gearMeshUpdated = true;
        EvaluateShape(fTime);
    }

    /// <summary>
    /// Builds a wireframe child on the Shapes layer that uses the given mesh as its sharedMesh, so
    /// it follows later vertex changes to that mesh.
    /// </summary>
    public GameObject AddWireframeObject(Transform shape, Mesh mesh)
    {
        GameObject wireframe = new GameObject();
        wireframe.name = "collision_mesh";
        // Identity local position, rotation and scale make the wireframe overlay its parent
        // exactly.
        wireframe.transform.parent = shape;
        wireframe.transform.localPosition = Vector3.zero;
        wireframe.transform.localRotation = Quaternion.identity;
        wireframe.transform.localScale = Vector3.one;
        wireframe.layer = LayerMask.NameToLayer("Shapes");
        MeshRenderer meshRenderer = wireframe.AddComponent<MeshRenderer>();
        MeshFilter meshFilter = wireframe.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = mesh;
        meshRenderer.material = ShapeManager.Instance.wireframeMaterialMaker3DObject;
        wireframe.AddComponent<TheAmazingWireframeGenerator>();
        return wireframe;
    }

    /// <summary>
    /// The yield moves this work to the next frame, after CsgProgressHandler has already returned
    /// false. The modifier is then removed, the mesh rebuilt and the action ended.
    /// </summary>
    private IEnumerator RemoveCancelledCSG()
    {
        yield return null;
        RemoveModifier(dataModelShape.GetCSGType());
        OnMeshChanged();
        ShapeManager.Instance.ActionComplete();
    }

    /// <summary>
    /// Progress callback for PerformCSG. It returns false once a cancel is pending and true
    /// otherwise.
    /// </summary>
    private bool CsgProgressHandler(float progress)
    {
        // Cancel resets the flag, deletes the shared progress bar and schedules removal of the
        // modifier.
        if (cancelCSG)
        {
            cancelCSG = false;
            progressBar.DeleteMe();
            progressBar = null;
            StartCoroutine(RemoveCancelledCSG());
            return false;
        }
        // Shapes with pin subtractors never drive the bar. They only clear csgInProgress when
        // progress reaches 1.
        if (pinSubtractors.Count > 0)
        {
            if (progress >= 1f)
            {
                csgInProgress = false;
            }
        }
        else if (progressBar)
        {
            // Other shapes move the shared bar, which is deleted at completion.
            progressBar.sliderValue = progress;
            if (progress >= 1f)
            {
                progressBar.DeleteMe();
                progressBar = null;
            }
        }
        return true;
    }

    private void CancelCSG()
    {
        cancelCSG = true;
    }

    /// <summary>
    /// Runs one frame after being started. It refreshes a stale mesh collider and, when doCSG is
    /// set, gathers merge partners and runs the CSG operation for this shape's modifier. The
    /// loading indicator is hidden at the end either way.
    /// </summary>
    private IEnumerator ProcessAfterMegafiers(bool doCSG)
    {
        yield return null;
        // CSG is shown only while the stored preference is 0, its default. An image maker building
        // anything other than an STL file turns it off.
        bool showCSG = PlayerPrefs.GetInt("SubtractIntersectOnDownload", 0) == 0;
        if (SocialManager.Instance.isImageMaker && SocialManager.Instance.productCreatorType != EnuProductType.STLFile)
        {
            showCSG = false;
        }
        if (colliderNeedsUpdating && GetComponent<Collider>())
        {
            if (GetComponent<Collider>().GetType() == typeof(MeshCollider))
            {
                MeshCollider meshCollider = (MeshCollider)GetComponent<Collider>();
                if (meshCollider)
                {
                    // Clearing and then reassigning sharedMesh makes the MeshCollider rebuild even
                    // when the same Mesh object is assigned again.
                    meshCollider.sharedMesh = null;
                    meshCollider.sharedMesh = meshForCollision;
                }
            }
            colliderNeedsUpdating = false;
        }
        if (doCSG)
        {
            CSGObject csgObject = base.gameObject.GetComponent<CSGObject>();
            if (csgObject == null)
            {
                csgObject = base.gameObject.AddComponent<CSGObject>();
            }
            // Gear designs merge with pin subtractors and get no wireframe. Other designs merge
            // with other shapes.
            bool gearsDesign = ShapeManager.Instance.GetDesign().designType == EnuDesignType.Gears;
            if (wireframeObject == null && !gearsDesign)
            {
                wireframeObject = AddWireframeObject(base.transform, meshForCollision);
            }
            else if (wireframeObject != null && !wireframeObject.activeSelf)
            {
                wireframeObject.SetActive(true);
            }
            // When CSG is not shown, a shape with a wireframe is drawn as the wireframe alone.
            if (!showCSG && wireframeObject != null)
            {
                base.gameObject.GetComponent<Renderer>().enabled = false;
            }
            List<GameObject> objectsToMerge = new List<GameObject>();
            objectsToMerge.Add(base.gameObject);
            // Partners are gathered only for non-gear designs with CSG shown.
            if (!gearsDesign)
            {
                if (showCSG)
                {
                    foreach (GameObject shape in ShapeManager.Instance.shapes)
                    {
                        ViewShape component = shape.GetComponent<ViewShape>();
                        // Shapes that ignore booleans are marked as merged but never added as
                        // partners.
                        if (component.dataModelShape.modelBase.isIgnoringBoolean)
                        {
                            component.mergedByCSG = dataModelShape.GetCSGType();
                            continue;
                        }
                        // A partner must be another shape that is not pending and not already
                        // merged by some CSG.
                        if (shape != base.gameObject && !component.evaluationPending && component.mergedByCSG == ModifierType.None)
                        {
                            objectsToMerge.Add(shape);
                            component.mergedByCSG = dataModelShape.GetCSGType();
                            // Each merged partner is hidden. For subtraction, it stays visible as
                            // a wireframe.
                            shape.GetComponent<Renderer>().enabled = false;
                            if (dataModelShape.GetCSGType() == ModifierType.Subtract)
                            {
                                if (component.wireframeObject == null)
                                {
                                    component.wireframeObject = AddWireframeObject(shape.transform, component.meshForCollision);
                                }
                                else if (!component.wireframeObject.activeSelf)
                                {
                                    component.wireframeObject.SetActive(true);
                                }
                            }
                        }
                        // The CSGObject is added to every shape that reaches this point, including
                        // this shape and shapes not chosen as partners.
                        CSGObject shapeCsgObject = shape.GetComponent<CSGObject>();
                        if (shapeCsgObject == null)
                        {
                            shapeCsgObject = shape.AddComponent<CSGObject>();
                        }
                    }
                }
            }
            else
            {
                foreach (GameObject pinSubtractor in pinSubtractors)
                {
                    objectsToMerge.Add(pinSubtractor);
                    CSGObject pinCsgObject = pinSubtractor.GetComponent<CSGObject>();
                    if (pinCsgObject == null)
                    {
                        pinCsgObject = pinSubtractor.AddComponent<CSGObject>();
                    }
                }
            }
            if (showCSG)
            {
                try
                {
                    // Subtract maps to subtraction, Intersect to intersection, and any other type
                    // to union.
                    CsgOperation.ECsgOperation operation = (dataModelShape.GetCSGType() != ModifierType.Subtract) ? ((dataModelShape.GetCSGType() != ModifierType.Intersect) ? CsgOperation.ECsgOperation.ECO_Union : CsgOperation.ECsgOperation.ECO_Intersection) : CsgOperation.ECsgOperation.ECO_Subtraction;
                    // The yield waits for the whole CSG coroutine before appliedCSG is set.
                    yield return StartCoroutine(csgObject.PerformCSG(operation, objectsToMerge.ToArray(), CsgProgressHandler));
                }
                finally
                {
                    appliedCSG = true;
                }
                if (!appliedCSG)
                {
                    appliedCSG = true;
                }
            }
            else
            {
                // With CSG not shown, the shared progress bar is removed.
                if (progressBar != null)
                {
                    progressBar.DeleteMe();
                }
                progressBar = null;
            }
            // Cleared in both branches, so this shape can again be merged by another shape's CSG.
            evaluationPending = false;
        }
        ShapeManager.Instance.HideLoadingIndicator();
    }

    /// <summary>
    /// Deactivates the wireframe child of every shape. Nothing is destroyed, so a later CSG pass
    /// can reactivate them.
    /// </summary>
    private void HideWireframes()
    {
        foreach (GameObject shape in ShapeManager.Instance.shapes)
        {
            ViewShape component = shape.GetComponent<ViewShape>();
            if (component.wireframeObject && component.wireframeObject.activeSelf)
            {
                component.wireframeObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Non-gears return false without side effects. For gears, the room check also switches pin
    /// subtractor renderers on or off, except for an image maker producing an STL file.
    /// </summary>
    public bool HasRoomForPinholes()
    {
        if (!IsGear)
        {
            return false;
        }
        // Example: pinholeRadius 0.2 and gap 0.1 give 0.2 + 0.1 + 0.4 = 0.7. Radius 2 with tooth
        // length 0.5 leaves 1.5, and with excess 0.3 the test value is -1.1, so there is room.
        float neededSpace = GearsManager.Instance.pinholeRadius + GearsManager.Instance.pinSubtractorGap + GearsManager.Instance.pinholeRadius * 2f;
        float innerRadius = _gearGen.radius - _gearGen.tipLength;
        // There is room when the inner radius (radius minus tooth length) is more than that need
        // less the required excess; the pin subtractors are then shown.
        if (neededSpace - innerRadius - GearsManager.Instance.excessRequiredForGearPinholes < 0f)
        {
            // Renderers are toggled only outside image-maker STL output.
            if (!SocialManager.Instance.isImageMaker || SocialManager.Instance.productCreatorType != EnuProductType.STLFile)
            {
                foreach (GameObject pinSubtractor in pinSubtractors)
                {
                    pinSubtractor.GetComponent<Renderer>().enabled = true;
                }
            }
            return true;
        }
        if (!SocialManager.Instance.isImageMaker || SocialManager.Instance.productCreatorType != EnuProductType.STLFile)
        {
            foreach (GameObject pinSubtractor in pinSubtractors)
            {
                pinSubtractor.GetComponent<Renderer>().enabled = false;
            }
        }
        return false;
    }

    /// <summary>
    /// Central refresh. It reads every model component at fTime, places the transform, rebuilds
    /// geometry (gear generation or transformed vertices with optional subdivision or CSG), sets
    /// the material, and refreshes colliders and warnings.
    /// </summary>
    public void EvaluateShape(float fTime)
    {
        // Image-maker mesh rendering turns off shadow casting.
        if (SocialManager.Instance.isImageMaker && ProductCreator.meshRendering)
        {
            base.gameObject.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        Vector3 position;
        float rotationIn;
        Vector3 scale;
        Matrix4x4 meshTransformMatrix;
        Color color;
        Color secondaryColor;
        Color gradientColor;
        Color texGradientColor;
        Vector3 euler;
        float metallic;
        float refraction;
        float normalStrength;
        // Several outputs are written straight into fields such as currentColorOutline and the
        // texture scale, offset and ramp values.
        dataModelShape.GetComponents(fTime, out position, out rotationIn, out scale, out meshTransformMatrix, out color, out secondaryColor, out currentColorOutline, out gradientColor, out texGradientColor, out currentTexScaleX, out currentTexScaleY, out currentTexOffsetX, out currentTexOffsetY, out currentGradRamp, out currentGradTexRamp, out currentOutlineWidth, out euler, out metallic, out refraction, out normalStrength);
        currentScale = scale;
        this.meshTransformMatrix = meshTransformMatrix;
        // A NaN in x, y or rotation leaves the transform where it was. z is not checked.
        if (!float.IsNaN(position.x) && !float.IsNaN(position.y) && !float.IsNaN(rotationIn))
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                _transform.localPosition = new Vector3(position.x, position.y, position.z + 0.001f * (float)desiredLayerIndex);
            }
            else
            {
                _transform.localPosition = new Vector3(position.x, position.y, zValue);
            }
            // Rotation is the stored Euler rotation followed by the in-plane angle about -forward.
            _transform.rotation = Quaternion.Euler(euler) * Quaternion.AngleAxis(rotationIn, -Vector3.forward);
        }
        // Base data is loaded on first use.
        if (!dataModelMesh.isBaseDataLoaded)
        {
            dataModelMesh.GetBaseData(true);
        }
        // Pin subtractors are repositioned on every evaluation so they follow shape changes.
        if (pinSubtractors.Count > 0)
        {
            UpdatePinSubtractorPositions();
        }
        // Gears are regenerated from their parameters rather than from vertices.
        if (dataModelMesh.meshType == MeshType.Gear)
        {
            if (_gearGen == null && GetComponent<GFGear>() != null)
            {
                _gearGen = GetComponent<GFGear>().gearGen;
            }
            // The gear is rebuilt only when a change has been flagged.
            if (gearMeshUpdated)
            {
                GearMeshRefresh();
            }
            // Pinhole colliders are enabled only while the pinholes are visible.
            foreach (GameObject pinSubtractor in pinSubtractors)
            {
                pinSubtractor.GetComponent<Collider>().enabled = gearPinholesVisible;
            }
            // Gears always finish the evaluation here. Then this shape's own rods, and any rod on
            // another shape that contains this shape, are rebuilt.
            UpdatePinDimensions();
            evaluationPending = false;
            if (connectingRods.Count > 0)
            {
                foreach (ConnectingRod connectingRod in connectingRods)
                {
                    connectingRod.RefreshMesh();
                }
            }
            foreach (GameObject shape in ShapeManager.Instance.shapes)
            {
                ViewShape component = shape.GetComponent<ViewShape>();
                foreach (ConnectingRod otherRod in component.connectingRods)
                {
                    if (otherRod.ContainsSingle(this))
                    {
                        otherRod.RefreshMesh();
                    }
                }
            }
        }
        else if ((int)dataModelMesh.meshType < 100)
        {
            // Vertices are rebuilt from the untouched source vertices on every evaluation, so
            // repeated calls do not compound the transform. Each one goes through
            // meshTransformMatrix and is then scaled per axis.
            Vector3[] transformedVertices = new Vector3[dataModelMesh.vertices.Length];
            for (int i = 0; i < dataModelMesh.vertices.Length; i++)
            {
                transformedVertices[i] = meshTransformMatrix.MultiplyPoint(dataModelMesh.vertices[i]);
                transformedVertices[i].Scale(scale);
            }
            // Subdivision needs both the model's request and fewer than 100 source vertices. An
            // 80-vertex shape subdivides and a 150-vertex one does not.
            int requiredForSubdivision = 100;
            // Reading MeshFilter.mesh can leave the filter holding its own copy. The display
            // reference then adopts that copy and the old display mesh is destroyed, with the
            // collision reference following when it was the same object.
            if (meshForDisplay != GetComponent<MeshFilter>().sharedMesh)
            {
                if (meshForCollision == meshForDisplay)
                {
                    meshForCollision = GetComponent<MeshFilter>().sharedMesh;
                }
                UnityEngine.Object.Destroy(meshForDisplay);
                meshForDisplay = GetComponent<MeshFilter>().sharedMesh;
            }
            Mesh mesh = null;
            MeshHelper meshHelper = GetComponent<MeshHelper>();
            // Both values may be forced off below while a shape action is running.
            bool subdivide = dataModelShape.GetRequiresSubdivision() && transformedVertices.Length < requiredForSubdivision;
            ModifierType csgType = dataModelShape.GetCSGType();
            // During any action except None, DrawJoiningRod and SelectDimension, modifiers are
            // suspended so the raw shape is edited.
            if (ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.None && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.DrawJoiningRod && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.SelectDimension)
            {
                // On the first evaluation of an action, a subdivided or CSG mesh is swapped back
                // to the base collision mesh and the original materials.
                if (!evaluationPending)
                {
                    if (subdivided || appliedCSG || subdivide || csgType != ModifierType.None)
                    {
                        meshForDisplay = meshForCollision;
                        GetComponent<MeshFilter>().sharedMesh = meshForDisplay;
                        GetComponent<Renderer>().sharedMaterials = currentMaterials;
                        subdivided = false;
                        appliedCSG = false;
                    }
                }
                // Stays pending until an evaluation with no action running clears it.
                evaluationPending = true;
                HideWireframes();
                subdivide = false;
                csgType = ModifierType.None;
                // The wire mesh is destroyed for all actions except camera orbit, move, rotate,
                // rotate 3D and raise.
                if (wireframeObject && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.Move && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.Rotate && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.Rotate3D && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.Raise)
                {
                    WireframeManager.DestroyWireMesh(meshForCollision);
                    wireframeObject = null;
                }
            }
            else if (csgType == ModifierType.None)
            {
                // With no action and no modifier there is nothing left to process.
                evaluationPending = false;
            }
            // The shared bar is created only once. Cancel is offered only when the design has no
            // loading indicator.
            if (subdivide || csgType != ModifierType.None)
            {
                if (!progressBar)
                {
                    bool offerCancel = DesignManager.Instance.loadingIndicator == null;
                    ShapeManager.Instance.HideLoadingIndicator();
                    if (offerCancel)
                    {
                        progressBar = PopupManager.CreateUploadProgressBar(ReferenceManagerSplash.Instance.popupsCamera.gameObject, LanguageManager.Instance.GetTextValue("PopupContent4"), CancelCSG, null).GetComponent<UploadProgressBar>();
                    }
                    else
                    {
                        progressBar = PopupManager.CreateUploadProgressBar(ReferenceManagerSplash.Instance.popupsCamera.gameObject, LanguageManager.Instance.GetTextValue("PopupContent4"), null, null).GetComponent<UploadProgressBar>();
                    }
                }
                // On an unprocessed mesh, vertices are written in place and the filter's mesh is
                // taken as the working mesh. Otherwise the working mesh is built fresh from a
                // clone of the mesh data.
                if (!subdivided && !appliedCSG)
                {
                    meshForDisplay.vertices = transformedVertices;
                    mesh = GetComponent<MeshFilter>().mesh;
                }
                else
                {
                    mesh = MeshManager.Instance.GetMesh(dataModelMesh.Clone());
                    mesh.vertices = transformedVertices;
                }
            }
            else
            {
                // Without modifiers, vertices are simply written into the display mesh.
                meshForDisplay.vertices = transformedVertices;
            }
            if (subdivide)
            {
                // Subdivision replaces both references with the working mesh, then subdivides it
                // by the global amount and tells any MegaModifyObject about the new mesh.
                UnityEngine.Object.Destroy(meshForDisplay);
                if (meshForCollision != null && meshForCollision != meshForDisplay)
                {
                    UnityEngine.Object.Destroy(meshForCollision);
                }
                meshForDisplay = (meshForCollision = mesh);
                GetComponent<MeshFilter>().sharedMesh = mesh;
                if (meshHelper == null)
                {
                    meshHelper = _transform.gameObject.AddComponent<MeshHelper>();
                }
                meshHelper.Subdivide(mesh, ShapeManager.Instance.subdivisionAmountForModifiers);
                subdivided = true;
                MegaModifyObject megaModifier = GetComponent<MegaModifyObject>();
                if (megaModifier)
                {
                    megaModifier.MeshUpdated();
                }
            }
            else if (csgType != ModifierType.None)
            {
                // For CSG, only the display mesh changes. The collision mesh keeps the unprocessed
                // geometry for later restoring.
                meshForDisplay = mesh;
                GetComponent<MeshFilter>().sharedMesh = mesh;
            }
            // A world pin, if present, is resized after the geometry changes.
            if (worldPin != null)
            {
                UpdatePinDimensions();
            }
            // Post-processing starts only when no action is running, and it performs CSG exactly
            // when a modifier is set.
            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.None)
            {
                StartCoroutine("ProcessAfterMegafiers", csgType != ModifierType.None);
            }
        }
        else
        {
            // Only a warning is logged, and the geometry is left unchanged.
            Debug.LogWarning("Attempting to load hero mesh in shaper");
        }
        Material material = GetComponent<Renderer>().material;
        // Maker3D uses colour plus the metallic, glossiness and bump-scale floats.
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            material.color = color;
            material.SetFloat("_Metallic", metallic);
            material.SetFloat("_Glossiness", refraction);
            material.SetFloat("_BumpScale", normalStrength);
            Color32 materialColor = material.color;
            int metallicPart = (int)(metallic / 255f);
            int refractionPart = (int)(refraction / 255f);
            int normalStrengthPart = (int)(normalStrength / 255f);
            // Hex components are written without padding, so RGB 255, 128, 0 gives "FF800".
            material.name = "Shape-" + materialColor.r.ToString("X") + materialColor.g.ToString("X") + materialColor.b.ToString("X") + "." + metallicPart.ToString("X") + "." + refractionPart.ToString("X") + "." + normalStrengthPart.ToString("X");
        }
        else
        {
            material.SetColor("_Color", color);
            material.SetColor("_Color2", secondaryColor);
            material.SetColor("_Gradient", gradientColor);
            material.SetColor("_TexGradient", texGradientColor);
            material.SetTextureScale("_MainTex", new Vector2(currentTexScaleX, currentTexScaleY));
            material.SetTextureOffset("_MainTex", new Vector2(currentTexOffsetX, currentTexOffsetY));
            // Ramp values go through ConvertRange with bounds 0 to 1 and 0 to 5.
            material.SetFloat("_Bound", RuntimeEditor.ConvertRange(0f, 1f, 0f, 5f, currentGradRamp));
            material.SetFloat("_TexBound", RuntimeEditor.ConvertRange(0f, 1f, 0f, 5f, currentGradTexRamp));
            // The shader's style codes are: None 0.5, Linear 0, Radial 1. Linear also sets the
            // orientation to 1 for any non-zero orientation value. Other gradient values leave the
            // previous settings.
            switch (dataModelShape.modelBase.baseGradient)
            {
                case GradientType.None:
                    material.SetFloat("_GradStyle", 0.5f);
                    break;
                case GradientType.Linear:
                    material.SetFloat("_GradStyle", 0f);
                    material.SetFloat("_GradOrientation", (dataModelShape.modelBase.baseGradientOrientation != 0) ? 1f : 0f);
                    break;
                case GradientType.Radial:
                    material.SetFloat("_GradStyle", 1f);
                    break;
            }
            switch (dataModelShape.modelBase.textureGradient)
            {
                case GradientType.None:
                    material.SetFloat("_TexGradStyle", 0.5f);
                    break;
                case GradientType.Linear:
                    material.SetFloat("_TexGradStyle", 0f);
                    material.SetFloat("_TexGradOrientation", (dataModelShape.modelBase.textureGradientOrientation != 0) ? 1f : 0f);
                    break;
                case GradientType.Radial:
                    material.SetFloat("_TexGradStyle", 1f);
                    break;
            }
        }
        // Colliders and warnings are refreshed outside the ImageMaker application, or when not in
        // image-maker mode with the editor shapes camera enabled.
        if (SocialManager.Instance.application != EnuApplication.ImageMaker || (!SocialManager.Instance.isImageMaker && ReferenceManagerSplash.Instance.editorShapesCamera.enabled))
        {
            ShapeManager.Instance.CalculateBounds();
            // Only in non-Curator designs, or for the mesh currently being imported.
            if ((ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Curator) || MeshImporter.Instance.CurrentMesh == dataModelMesh)
            {
                // Text gets a box collider fitted to freshly recalculated collision bounds.
                // Everything else gets a mesh collider using the collision mesh.
                if (dataModelShape.modelBase.isText)
                {
                    BoxCollider boxCollider = base.gameObject.GetComponent<BoxCollider>();
                    if (boxCollider == null)
                    {
                        boxCollider = base.gameObject.AddComponent<BoxCollider>();
                    }
                    meshForCollision.RecalculateBounds();
                    boxCollider.center = meshForCollision.bounds.center;
                    boxCollider.size = meshForCollision.bounds.size;
                    if (!SocialManager.Instance.isImageMaker)
                    {
                        GetTextWarnings();
                    }
                }
                else
                {
                    MeshCollider meshCollider = base.gameObject.GetComponent<MeshCollider>();
                    if (meshCollider == null)
                    {
                        meshCollider = base.gameObject.AddComponent<MeshCollider>();
                    }
                    meshCollider.sharedMesh = meshForCollision;
                    if (!SocialManager.Instance.isImageMaker)
                    {
                        GetShapeWarnings(GetBound(true));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies every gear parameter from the model into the generator, regenerates the gear and
    /// re-checks pinhole room. Then it queues a collider refresh without CSG and clears the rebuild
    /// request.
    /// </summary>
    public void GearMeshRefresh()
    {
        // Without the model or the generator there is nothing to rebuild, and gearMeshUpdated
        // stays set.
        if (dataModelShape == null || dataModelShape.modelBase == null || _gearGen == null)
        {
            return;
        }
        // Thickness is compared before the generator is overwritten, so pin subtractor depth is
        // rescaled only on a real change.
        bool thicknessChanged = _gearGen.thickness != dataModelShape.modelBase.gearThickness;
        _gearGen.radius = dataModelShape.modelBase.gearRadius;
        _gearGen.thickness = dataModelShape.modelBase.gearThickness;
        _gearGen.numberOfTeeth = dataModelShape.modelBase.toothCount;
        _gearGen.tipLength = dataModelShape.modelBase.toothLength;
        _gearGen.tipSize = dataModelShape.modelBase.toothWidth;
        _gearGen.tipAngleOffset = dataModelShape.modelBase.toothAngleOffset;
        _gearGen.skew = dataModelShape.modelBase.toothSkew;
        _gearGen.valleySize = dataModelShape.modelBase.toothValleySize;
        _gearGen.valleyAngleOffset = dataModelShape.modelBase.toothValleyAngleOffset;
        _gearGen.twistAngle = dataModelShape.modelBase.twistAngle;
        _gearGen.ggp.GenerateGear(_gearGen);
        if (thicknessChanged)
        {
            UpdatePinSubtractorZScale();
        }
        // Pinholes are shown exactly when the gear has room for them.
        gearPinholesVisible = HasRoomForPinholes();
        // The regenerated mesh makes the collider stale. The coroutine refreshes it one frame
        // later, without CSG.
        colliderNeedsUpdating = true;
        StartCoroutine("ProcessAfterMegafiers", false);
        gearMeshUpdated = false;
    }

    /// <summary>
    /// Lighter rebuild that changes only the tooth count. It touches no collider, pinholes or
    /// flags.
    /// </summary>
    public void GearToothCountRefresh()
    {
        _gearGen.numberOfTeeth = dataModelShape.modelBase.toothCount;
        _gearGen.ggp.GenerateGear(_gearGen);
    }

    /// <summary>
    /// Runs only for an image maker producing an STL file, and only when pin subtractors exist.
    /// </summary>
    public void GearPinholeRefresh()
    {
        if (!SocialManager.Instance.isImageMaker || SocialManager.Instance.productCreatorType != EnuProductType.STLFile)
        {
            return;
        }
        if (pinSubtractors.Count > 0)
        {
            List<GameObject> list = new List<GameObject>();
            list.Add(base.gameObject);
            // A fresh CSGObject is added to this object and every older one is destroyed, leaving
            // one per object. The loop below does the same for each pin subtractor.
            CSGObject csgObject = base.gameObject.AddComponent<CSGObject>();
            CSGObject[] components = base.gameObject.GetComponents<CSGObject>();
            foreach (CSGObject otherCsgObject in components)
            {
                if (otherCsgObject != null && otherCsgObject != csgObject)
                {
                    UnityEngine.Object.Destroy(otherCsgObject);
                }
            }
            foreach (GameObject pinSubtractor in pinSubtractors)
            {
                CSGObject pinCsgObject = pinSubtractor.AddComponent<CSGObject>();
                list.Add(pinSubtractor);
                CSGObject[] pinComponents = pinSubtractor.GetComponents<CSGObject>();
                foreach (CSGObject otherPinCsgObject in pinComponents)
                {
                    if (otherPinCsgObject != null && otherPinCsgObject != pinCsgObject)
                    {
                        UnityEngine.Object.Destroy(otherPinCsgObject);
                    }
                }
            }
            // Marked busy until CsgProgressHandler sees progress 1.
            csgInProgress = true;
            // The union is started without being awaited, so the collider refresh coroutine below
            // runs alongside it.
            StartCoroutine(csgObject.PerformCSG(CsgOperation.ECsgOperation.ECO_Union, list.ToArray(), CsgProgressHandler));
            gearNeedsPinholeRefresh = false;
            StartCoroutine("ProcessAfterMegafiers", false);
        }
    }

    /// <summary>
    /// Public entry point that queues the same one-frame-later post-processing EvaluateShape uses.
    /// </summary>
    public void ProcessMegafiers(bool doCSG)
    {
        StartCoroutine("ProcessAfterMegafiers", doCSG);
    }

    /// <summary>
    /// Gears place three subtractors 120 degrees apart around the centre, then drop or refresh the
    /// pinhole CSG depending on visibility. Other meshes place one subtractor per attachment point
    /// and update their depth.
    /// </summary>
    public void UpdatePinSubtractorPositions()
    {
        if (IsGear)
        {
            // Example: pinholeRadius 0.2 and gap 0.1 give distance 0.5, so the positions are (0,
            // 0.5), (-0.433, -0.25) and (0.433, -0.25).
            float pinDistance = GearsManager.Instance.pinholeRadius * 2f + GearsManager.Instance.pinSubtractorGap;
            Vector3 pinPosition = new Vector3(0f, pinDistance, 0f);
            pinSubtractors[0].transform.localPosition = pinPosition;
            pinPosition = Quaternion.Euler(0f, 0f, 120f) * pinPosition;
            pinSubtractors[1].transform.localPosition = pinPosition;
            pinPosition = Quaternion.Euler(0f, 0f, 120f) * pinPosition;
            pinSubtractors[2].transform.localPosition = pinPosition;
            // Hidden pinholes lose their CSG components, and the saved materials are put back if
            // they differ.
            if (!gearPinholesVisible)
            {
                if (base.GetComponent<CSGObject>() != null)
                {
                    RemovePinSubtractorCSG();
                }
                if (currentMaterials != null)
                {
                    if (GetComponent<Renderer>().sharedMaterials != currentMaterials)
                    {
                        GetComponent<Renderer>().sharedMaterials = currentMaterials;
                    }
                }
            }
            else if (gearPinholesVisible && gearNeedsPinholeRefresh)
            {
                // Runs only once a refresh has been requested, and GearPinholeRefresh clears that
                // request.
                GearPinholeRefresh();
            }
        }
        else
        {
            // pinSubtractors needs at least as many entries as there are attachment points.
            if (dataModelMesh.attachmentPoints != null && dataModelMesh.attachmentPoints.Length > 0)
            {
                for (int i = 0; i < dataModelMesh.attachmentPoints.Length; i++)
                {
                    // Each point goes through the last evaluated matrix and is scaled by
                    // currentScale / 20. z is then squashed to 0.55 of its value.
                    Vector3 a = meshTransformMatrix.MultiplyPoint(dataModelMesh.attachmentPoints[i]);
                    a.Scale(currentScale / 20f);
                    a.z *= 0.55f;
                    pinSubtractors[i].transform.localPosition = a;
                }
            }
            // Attachment points must be non-null when this runs, because UpdatePinSubtractorZScale
            // loops over them without a check.
            UpdatePinSubtractorZScale();
        }
    }

    public void UpdatePinSubtractorZScale()
    {
        // Only a null list is guarded. A gear with an empty list would fail at index 0.
        if (pinSubtractors == null)
        {
            return;
        }
        if (IsGear)
        {
            Vector3 localScale = pinSubtractors[0].transform.localScale;
            // Every gear subtractor gets the first one's scale with y set from thickness. Example:
            // thickness 1 gives y 0.6.
            localScale.y = _gearGen.thickness / 2f + 0.1f;
            foreach (GameObject pinSubtractor in pinSubtractors)
            {
                pinSubtractor.transform.localScale = localScale;
            }
            return;
        }
        for (int i = 0; i < dataModelMesh.attachmentPoints.Length; i++)
        {
            Vector3 a = meshTransformMatrix.MultiplyPoint(dataModelMesh.attachmentPoints[i]);
            a.Scale(currentScale / 20f);
            // Depth falls as the point's z rises. Example: z 1 gives y 1.5, and z 0 gives y 2.
            float y = -0.5f * a.z + 2f;
            Vector3 localScale = pinSubtractors[i].transform.localScale;
            localScale.y = y;
            pinSubtractors[i].transform.localScale = localScale;
        }
    }

    /// <summary>
    /// Removes the CSG components from this shape and its pin subtractors, restores the saved
    /// materials and requests a gear rebuild on the next evaluation.
    /// </summary>
    private void RemovePinSubtractorCSG()
    {
        CSGObject csgObject = GetComponent<CSGObject>();
        if (csgObject != null)
        {
            UnityEngine.Object.Destroy(csgObject);
        }
        foreach (GameObject pinSubtractor in pinSubtractors)
        {
            CSGObject pinCsgObject = pinSubtractor.GetComponent<CSGObject>();
            if (pinCsgObject != null)
            {
                UnityEngine.Object.Destroy(pinCsgObject);
            }
        }
        ViewShape viewShape = GetComponent<ViewShape>();
        GetComponent<Renderer>().sharedMaterials = viewShape.currentMaterials;
        viewShape.gearMeshUpdated = true;
    }

    /// <summary>
    /// Timeline hook: re-evaluates the shape at the given time.
    /// </summary>
    public void GoToTimeEvent(float i)
    {
        EvaluateShape(i);
    }

    /// <summary>
    /// Adds or removes the small-text warning from the filter mesh's local bounds, so the warning
    /// state follows the latest evaluation.
    /// </summary>
    public void GetTextWarnings()
    {
        if (WarningManager.Instance == null)
        {
            return;
        }
        Mesh sharedMesh = GetComponent<MeshFilter>().sharedMesh;
        int length = dataModelShape.modelBase.text.Length;
        // The text is small when its height is at or below the minimum, or its width is at or
        // below the character count times the per-character minimum. Example: 5 characters at 0.2
        // each warn at a width of 1 or less.
        if (sharedMesh.bounds.size.y <= WarningManager.Instance.textSizeYMinimum || sharedMesh.bounds.size.x <= (float)length * WarningManager.Instance.textCharacterXMinimum)
        {
            WarningManager.Instance.AddWarning("This text is small and may\nnot print clearly", base.gameObject);
        }
        else
        {
            WarningManager.Instance.RemoveWarning("This text is small and may\nnot print clearly", base.gameObject);
        }
    }

    /// <summary>
    /// Warns only when all three dimensions are at or below their minimums. Any one dimension above
    /// its minimum clears the warning.
    /// </summary>
    public void GetShapeWarnings(Bounds bounds)
    {
        if (WarningManager.Instance != null)
        {
            if (bounds.size.x > WarningManager.Instance.shapeMinimumSize || bounds.size.y > WarningManager.Instance.shapeMinimumSize || bounds.size.z > WarningManager.Instance.shapeMinimumHeight)
            {
                WarningManager.Instance.RemoveWarning("shape is small and may\nnot print clearly", base.gameObject);
            }
            else
            {
                WarningManager.Instance.AddWarning("shape is small and may\nnot print clearly", base.gameObject);
            }
        }
    }

    public void PlaybackStartEvent()
    {
    }

    public void PlaybackStopEvent()
    {
    }

    /// <summary>
    /// This setter and the gradient, outline and texture setters below write to the model or
    /// modelBase and then re-evaluate right away.
    /// </summary>
    public void SetGradRamp(float fValue, float fTime, string sColorTemp)
    {
        dataModelShape.SetGradRamp(fValue, fTime, sColorTemp);
        EvaluateShape(fTime);
    }

    public void SetGradientType(GradientType type)
    {
        dataModelShape.modelBase.baseGradient = type;
        EvaluateShape(ShapeManager.Instance.CurrentTime);
    }

    public void SetGradientOrientation(GradientOrientation orientation)
    {
        dataModelShape.modelBase.baseGradientOrientation = orientation;
        EvaluateShape(ShapeManager.Instance.CurrentTime);
    }

    public void SetTextureGradientType(GradientType type)
    {
        dataModelShape.modelBase.textureGradient = type;
        EvaluateShape(ShapeManager.Instance.CurrentTime);
    }

    public void SetTextureGradientOrientation(GradientOrientation orientation)
    {
        dataModelShape.modelBase.textureGradientOrientation = orientation;
        EvaluateShape(ShapeManager.Instance.CurrentTime);
    }

    public void SetOutlineWidth(float fValue, float fTime)
    {
        dataModelShape.SetOutlineWidth(fValue, fTime);
        EvaluateShape(fTime);
    }

    /// <summary>
    /// Pass-through that returns the model's new snapping state.
    /// </summary>
    public bool ToggleSnapping()
    {
        return dataModelShape.ToggleSnapping();
    }

    /// <summary>
    /// Stores the rotation only. No evaluation follows, so the transform is unchanged until the
    /// next EvaluateShape.
    /// </summary>
    public void SetSnapRotation(Quaternion rotation, float fTime)
    {
        dataModelShape.SetSnapRotation(rotation, fTime);
    }

    /// <summary>
    /// Only records the modifier and flags the collider. The caller must call EvaluateShape to
    /// apply it.
    /// </summary>
    public void AddModifier(ModifierType type)
    {
        dataModelShape.AddModifier(type);
        colliderNeedsUpdating = true;
    }

    /// <summary>
    /// Restores the saved materials and hides every shape's wireframe. No re-evaluation happens
    /// here.
    /// </summary>
    public void RemoveModifier(ModifierType type)
    {
        dataModelShape.RemoveModifier(type);
        GetComponent<Renderer>().sharedMaterials = currentMaterials;
        HideWireframes();
    }

    /// <summary>
    /// Parameters are read at time 0 whatever the current time is.
    /// </summary>
    public List<float> GetModifierParams(ModifierType type)
    {
        return dataModelShape.GetModifierParams(type, 0f);
    }

    public void SetModifierParams(ModifierType type, List<float> modifierParams, float fTime = 0f)
    {
        dataModelShape.SetModifierParams(type, modifierParams, 0f);
        colliderNeedsUpdating = true;
    }

    /// <summary>
    /// Passing evaluate false lets a caller change several properties and then call EvaluateShape
    /// once.
    /// </summary>
    public void SetColor(string colProperty, Color col, float fTime, bool evaluate = true)
    {
        dataModelShape.SetColor(col, colProperty, fTime);
        if (evaluate)
        {
            EvaluateShape(fTime);
        }
    }

    public void SetMetallic(float fValue, float fTime, bool evaluate = true)
    {
        dataModelShape.SetMetallic(fValue, fTime);
        if (evaluate)
        {
            EvaluateShape(fTime);
        }
    }

    public void SetSmoothness(float fValue, float fTime, bool evaluate = true)
    {
        dataModelShape.SetSmoothness(fValue, fTime);
        if (evaluate)
        {
            EvaluateShape(fTime);
        }
    }

    public void SetNormalStrength(float fValue, float fTime, bool evaluate = true)
    {
        dataModelShape.SetNormalStrength(fValue, fTime);
        if (evaluate)
        {
            EvaluateShape(fTime);
        }
    }

    /// <summary>
    /// The texture gradient uses the _Color2 and _TexGradient colours with its ramp keyed on
    /// _Color2. The base gradient uses _Color and _Gradient with its ramp keyed on _Color.
    /// </summary>
    public void SetGradientSettings(bool bIsTextureGradient, Color cColor, Color cColor2, GradientType type, float fGradientRamp, GradientOrientation orientation, float fTime)
    {
        if (bIsTextureGradient)
        {
            dataModelShape.SetColor(cColor, "_Color2", fTime);
            dataModelShape.SetColor(cColor2, "_TexGradient", fTime);
            dataModelShape.modelBase.textureGradient = type;
            dataModelShape.modelBase.textureGradientOrientation = orientation;
            dataModelShape.SetGradRamp(fGradientRamp, fTime, "_Color2");
        }
        else
        {
            dataModelShape.SetColor(cColor, "_Color", fTime);
            dataModelShape.SetColor(cColor2, "_Gradient", fTime);
            dataModelShape.modelBase.baseGradient = type;
            dataModelShape.modelBase.baseGradientOrientation = orientation;
            dataModelShape.SetGradRamp(fGradientRamp, fTime, "_Color");
        }
        EvaluateShape(fTime);
    }

    public void SetTextureScale(float valX, float valY, float fTime)
    {
        dataModelShape.SetTextureScale(valX, valY, fTime);
        EvaluateShape(fTime);
    }

    public void SetTextureOffset(float fOffsetX, float fOffsetY, float fTime)
    {
        dataModelShape.SetTextureOffset(fOffsetX, fOffsetY, fTime);
        EvaluateShape(fTime);
    }

    /// <summary>
    /// Returns world-space renderer bounds. Recalculating first refreshes the shared mesh bounds
    /// after vertices were written directly.
    /// </summary>
    public Bounds GetBound(bool recalculateMeshBounds = false)
    {
        if (recalculateMeshBounds)
        {
            GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();
        }
        return GetComponent<Renderer>().bounds;
    }

    /// <summary>
    /// Enlarges a shape whose world width or height is under 0.01, using local scaling about
    /// vCenter, and returns true when it did so. Example: a width of 0.005 gives an x factor of 2,
    /// while an axis already large enough keeps a factor of 1.
    /// </summary>
    public bool AssureMinimalSize(Vector3 vCenter, float fTime)
    {
        Bounds bound = GetBound(false);
        float minimumSize = 0.01f;
        if (Mathf.Abs(bound.size.x) < minimumSize || Mathf.Abs(bound.size.y) < minimumSize)
        {
            float factorX = minimumSize / bound.size.x;
            float factorY = minimumSize / bound.size.y;
            Vector2 factor = Vector2.one;
            // Only factors above 1 are used, so neither axis ever shrinks.
            factor.x = ((!(factorX > 1f)) ? 1f : factorX);
            factor.y = ((!(factorY > 1f)) ? 1f : factorY);
            Scale(vCenter, factor, true, fTime);
            return true;
        }
        return false;
    }
}
