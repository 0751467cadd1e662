/*
 * Wires up the editor scene. In Awake it hands cameras, anchors and UI references from the
 * already-running ReferenceManagerStart and ReferenceManagerSplash singletons to this scene's
 * viewports, painters and touch handler, and to the ShapeManager, GetSnapShot and CameraOrbit
 * singletons. It also publishes itself as Instance. Start then swaps the orbit camera's base
 * material to the platform base and raises hasStarted so other code can tell setup has finished.
 * Awake depends on those other singletons existing first.
 */
using RollerAsset;
using System.Collections.Generic;
using UnityEngine;


public class ReferenceManagerEditor : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no duplicate check, so a second copy of this component overwrites the
    /// reference.
    /// </summary>
    public static ReferenceManagerEditor Instance;
	/// <summary>
	/// Becomes true only at the end of Start, after the platform base material has been applied.
	/// </summary>
	public bool hasStarted;

    public GameObject avatarObject;
    public GameObject doodlerObject;
    public GameObject voxelObject;
    public GameObject platformObject;
    public GameObject baseObject;
    public Light platformLight;
    public GameObject directionalLighting;
    public MeshRenderer platformBaseRenderer;
    public PaintCurveMeshComponent doodlerPainter;

    public ParticleSystem confettiParticleSystem;

    public GameObject[] blockerDimensionsX;
    public GameObject[] blockerDimensionsY;
    public GameObject[] blockerDimensionsZ;

    public UILabel[] blockerDimensionsLabels;

    public List<Camera> sceneCameras = new List<Camera> ();

    public UIGrid gradientGrid;

    public Transform cameraOrbitTargetPlatform;
    public GameObject shapeEditorBackground;

    public UIButtonSelectable drawButton;

    public UIViewport modelDrawerCameraViewport;
    public UIViewport shapeEditorCameraViewport;

    public PaintCurveMeshComponent paintCurveMeshComponent;
    public BasicTouch basicTouch;

    public ProductCreator productCreator;

    public GameObject[] baseBoundsBars;
    public GameObject baseOutOfBoundsObject;
    public BoxCollider hitboxCollider;
    public Transform topCenterTransform;

    /// <summary>
    /// Reads ReferenceManagerStart, ReferenceManagerSplash, ShapeManager, GetSnapShot and
    /// SocialManager through their Instance fields, so all of them must be assigned before this
    /// Awake runs.
    /// </summary>
    void Awake ()
    {
        Instance = this;

        // Both viewports are optional and are skipped when unassigned. Only the model drawer
        // viewport gets an immediate OneShotUpdate, so it is laid out at once.
        if (modelDrawerCameraViewport != null)
        {
            modelDrawerCameraViewport.sourceCamera = ReferenceManagerStart.Instance.otherUICamera;
            modelDrawerCameraViewport.topLeft = ReferenceManagerStart.Instance.modelDrawerTopLeftAnchor;
            modelDrawerCameraViewport.bottomRight = ReferenceManagerStart.Instance.modelDrawerBottomRightAnchor;
            modelDrawerCameraViewport.OneShotUpdate();
        }
        
        if (shapeEditorCameraViewport)
        {
            shapeEditorCameraViewport.sourceCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
            shapeEditorCameraViewport.topLeft = ReferenceManagerStart.Instance.shapeEditorTopLeftAnchor;
            shapeEditorCameraViewport.bottomRight = ReferenceManagerStart.Instance.shapeEditorBottomRightAnchor;
        }
        
        // A temporary base material taken from baseObject; Start replaces it with the platform
        // base renderer's material.
        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit> ().baseMaterial = baseObject.GetComponent<Renderer> ().material;

        // Copies the UI controls ShapeManager drives from the start and splash managers into the
        // shared ShapeManager, so those managers must already hold them.
        ShapeManager.Instance.saveIcon = ReferenceManagerStart.Instance.saveIcon;
        ShapeManager.Instance.messagePanel = ReferenceManagerStart.Instance.messagePanel;
        ShapeManager.Instance.messageLabel = ReferenceManagerStart.Instance.messageLabel;
        ShapeManager.Instance.messageSprite = ReferenceManagerStart.Instance.messageSprite;
        ShapeManager.Instance.boardOverlays = ReferenceManagerStart.Instance.boardOverlays;
        ShapeManager.Instance.trucksCheckbox = ReferenceManagerSplash.Instance.trucksCheckbox;
        ShapeManager.Instance.button3DView = ReferenceManagerStart.Instance.button3DView;
        ShapeManager.Instance.wheelsColorPicker = ReferenceManagerSplash.Instance.wheelsColorPicker;
        ShapeManager.Instance.trucksColorPicker = ReferenceManagerSplash.Instance.trucksColorPicker;
        ShapeManager.Instance.wheelsColorButton = ReferenceManagerSplash.Instance.wheelsColorButton;
        ShapeManager.Instance.trucksColorButton = ReferenceManagerSplash.Instance.trucksColorButton;
        ShapeManager.Instance.labelLayerCount = ReferenceManagerStart.Instance.labelLayerCount;
        ShapeManager.Instance.undoButton = ReferenceManagerStart.Instance.undoButton;
        ShapeManager.Instance.redoButton = ReferenceManagerStart.Instance.redoButton;
        ShapeManager.Instance.groupButton = ReferenceManagerStart.Instance.groupButton;
        ShapeManager.Instance.ungroupButton = ReferenceManagerStart.Instance.ungroupButton;
        ShapeManager.Instance.Text3d = ReferenceManagerStart.Instance.text3d;
        ShapeManager.Instance.ButtonMaximise = ReferenceManagerStart.Instance.buttonMaximise;
        ShapeManager.Instance.Maker3DInput = ReferenceManagerStart.Instance.maker3DInput;

		if (modelDrawerCameraViewport)
		{
			// Registers the viewports so GetSnapShot can hide them.
			GetSnapShot.Instance.panelsToHide.Add(modelDrawerCameraViewport.gameObject);
		}

		if (shapeEditorCameraViewport)
		{
			GetSnapShot.Instance.panelsToHide.Add(shapeEditorCameraViewport.gameObject);
		}

		if (paintCurveMeshComponent)
		{
			paintCurveMeshComponent.cam = ReferenceManagerSplash.Instance.editorShapesCamera;
		}

		if (basicTouch)
		{
			basicTouch.uiCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
		}

        // Unlike the viewports, painter and touch handler, productCreator has no null check and
        // must be assigned in the scene.
        productCreator.playbackCamera = ReferenceManagerSplash.Instance.editorShapesCamera;

        // Only in the Maker3D application does the orbit camera circle the platform target, and
        // the shape editor get this scene's background.
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().target = cameraOrbitTargetPlatform;
            ReferenceManagerStart.Instance.shapeEditor.editorBackground = shapeEditorBackground;
        }
    }

    void Start ()
	{
		// Runs after every Awake, so this value wins over the one set from baseObject.
		ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().baseMaterial = platformBaseRenderer.material;
		hasStarted = true;
	}
}
