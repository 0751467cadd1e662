/*
 * Orbits, pans and zooms a camera around a target by spinning an offset vector about the world Z
 * axis and then tilting it. The orbit angles x and y plus an accumulated pan shift decide where
 * DoOrbit places the camera. UpdateInternalValues rebuilds those angles and the shift from the
 * camera's real transform after something else has moved it, such as a tween that StopLerp ends.
 * Each frame, Update fades a platform material in or out and eases the field of view toward the
 * goal set by AdjustFieldOfView. Platform visibility follows the tilt angle, and the platform
 * collider is enabled only while the platform is visible.
 */
using UnityEngine;

public class CameraOrbit : MonoBehaviour
{
	public float zOffset = 20;
	public float distance = 10;
	public float minDistance = 85;
	public float maxDistance = 200;
	public float rotationSpeedMultiplier = 0.3f;
	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;

	public Camera _camera;
	public Transform target;
	public int requireMouseButton = 1;

	/// <summary>
	/// Alpha change per second while fading; at 5, a full fade between 1 and 0 takes about 0.2
	/// seconds.
	/// </summary>
	private float _fadePerSecond = 5;
	/// <summary>
	/// Holds the blend setup last applied by SwitchMaterialRenderingMode, so Update switches modes
	/// only once per fade.
	/// </summary>
	private string _currentMaterialStyle = "Opaque";

	/// <summary>
	/// Orbit spin in degrees about world Z; DoOrbit applies it as a negative Z rotation.
	/// </summary>
	public float x = 0.0f;
	/// <summary>
	/// Tilt in degrees; DoOrbit clamps it to yMinLimit..yMaxLimit, and UpdatePlatformVisibility
	/// uses -5 as the platform cut-off.
	/// </summary>
	public float y = 0.0f;

	/// <summary>
	/// Captured in Start after ResetAngles, and restored by ResetView and, for x, by BirdsEyeView.
	/// </summary>
	private float initialX;
	private float initialY;
	private float initialZ;
	private float initialDistance;
	private float initialFieldOfView;

	public Material baseMaterial;
	/// <summary>
	/// Goal state for the platform; Update moves baseMaterial alpha toward 1 when true and toward 0
	/// when false.
	/// </summary>
	private bool _visiblePlatform = false;

	/// <summary>
	/// While true, orbit or pan input first calls StopLerp, which hands control back to the orbit
	/// code.
	/// </summary>
	public bool cameraLerping;
	public float lerpSpeed;
	private Vector3 lerpPositionTarget = Vector3.zero;
	private Quaternion lerpRotationTarget = Quaternion.identity;
	/// <summary>
	/// Running sum of all pan moves; DoOrbit adds it to target.position so that orbiting keeps the
	/// panned centre.
	/// </summary>
	public Vector3 totalPositionShift = Vector3.zero;

	/// <summary>
	/// Set in Awake and restored by RevertToOriginalPositionAndRotation.
	/// </summary>
	private Vector3 _originalPosition;
	private Quaternion _originalRotation;

	private UnityStandardAssets.ImageEffects.DepthOfField _depthOfField;
	private GameObject _focalTransformObject;
	private int _layerMask;

	// Zooming Control
	public float zoomSpeed = 3.5f;
	/// <summary>
	/// Goal for the eased field of view; it is used only while _zooming is true.
	/// </summary>
	private float _targetFieldOfView;
	private bool _zooming = false;

	void Awake()
	{
		// get original position and rotation
		_originalPosition = transform.position;
		_originalRotation = transform.rotation;
		// get the depth of field effect on primary camera
		_depthOfField = GetComponent<UnityStandardAssets.ImageEffects.DepthOfField>();

		// The focal object is created only when a depth of field effect sits on this object, and
		// it becomes that effect's focus transform.
		if (_depthOfField)
		{
			_focalTransformObject = new GameObject();
			_focalTransformObject.name = "focal_transform";
			// Each layer name becomes one bit, so the mask matches objects on either layer.
			_layerMask = (1 << LayerMask.NameToLayer("Shapes")) | (1 << LayerMask.NameToLayer("SaveOptionLayer"));
			_depthOfField.focalTransform = _focalTransformObject.transform;
		}

		// Falls back to a Camera on this object when none was assigned, because Start and every
		// orbit method read _camera.
		if (_camera == null)
		{
			_camera = this.gameObject.GetComponent<Camera>();
		}
	}

	void Start()
	{
		// Derives x and y from the camera's current rotation before they are stored as the values
		// ResetView returns to.
		ResetAngles();

		initialX = x;
		initialY = y;
		initialZ = zOffset;
		initialDistance = distance;
		initialFieldOfView = _camera.fieldOfView;
		// make the rigidbody not change rotation

		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}

	void Update()
	{
		if (baseMaterial != null)
		{
			if (!_visiblePlatform)
			{
				// Fading out takes two steps: the first frame with alpha above 0 switches the
				// material to Fade, and later frames lower alpha by _fadePerSecond times the frame
				// time.
				if (baseMaterial.color.a > 0)
				{
					if (_currentMaterialStyle == "Opaque")
					{
						SwitchMaterialRenderingMode("Fade");
					}
					else
					{
						baseMaterial.color = new Color(baseMaterial.color.r, baseMaterial.color.g, baseMaterial.color.b, baseMaterial.color.a - (_fadePerSecond * Time.deltaTime));
					}
				}
			}

			// Fading in raises alpha while it is below 1 and switches back to Opaque only after
			// alpha reaches 1, so the material keeps blending for the whole fade.
			if (_visiblePlatform)
			{
				if (baseMaterial.color.a < 1)
				{
					baseMaterial.color = new Color(baseMaterial.color.r, baseMaterial.color.g, baseMaterial.color.b, baseMaterial.color.a + (_fadePerSecond * Time.deltaTime));
				}
				else if (_currentMaterialStyle == "Fade")
				{
					SwitchMaterialRenderingMode("Opaque");
				}
			}
		}

		if (_zooming)
		{
			// Each frame closes a share of the remaining gap equal to deltaTime times zoomSpeed,
			// which is about 6% at 3.5 and 60 fps. Zooming ends when Mathf.Approximately reports a
			// match, or sooner through StopZoom or orbit input.
			_camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, _targetFieldOfView, Time.deltaTime * zoomSpeed);

			if (Mathf.Approximately(_camera.fieldOfView, _targetFieldOfView))
			{
				_zooming = false;
			}
		}
	}

	/// <summary>
	/// Only sets the goal; Update moves the field of view toward it on later frames.
	/// </summary>
	public void AdjustFieldOfView(float newFOV)
	{
		_targetFieldOfView = newFOV;
		_zooming = true;
	}

	public void StopZoom()
	{
		_zooming = false;
	}

	public void StopLerp()
	{
		// Ends the tween state, stops any Controller tween, then re-derives x, y and the pan shift
		// from wherever the tween left the camera, so the next orbit continues from the current
		// view instead of jumping.
		cameraLerping = false;

		if (Controller.Instance != null)
		{
			Controller.Instance.StopTween();
		}

		UpdateInternalValues();
	}

	private void SwitchMaterialRenderingMode(string style)
	{
		_currentMaterialStyle = style;
		// Opaque uses One/Zero blending, writes depth and falls back to the shader's own queue
		// (-1). Fade blends by source alpha, stops writing depth and moves into the transparent
		// queue 3000. Both turn off the alpha test and premultiply keywords.
		if (_currentMaterialStyle == "Opaque")
		{
			baseMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
			baseMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
			baseMaterial.SetInt("_ZWrite", 1);
			baseMaterial.DisableKeyword("_ALPHATEST_ON");
			baseMaterial.DisableKeyword("_ALPHABLEND_ON");
			baseMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
			baseMaterial.renderQueue = -1;
		}
		else if (_currentMaterialStyle == "Fade")
		{
			baseMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
			baseMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
			baseMaterial.SetInt("_ZWrite", 0);
			baseMaterial.DisableKeyword("_ALPHATEST_ON");
			baseMaterial.EnableKeyword("_ALPHABLEND_ON");
			baseMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
			baseMaterial.renderQueue = 3000;
		}
	}

	void ResetAngles()
	{
		Vector3 angle = _camera.transform.eulerAngles;
		// Set camera rotation     
		x = angle.z;
		y = angle.x - 270;
	}

	public void RevertToOriginalPositionAndRotation()
	{
		// Restores the Awake transform and the starting field of view, clears panning, and
		// re-derives x and y from the restored rotation.
		transform.position = _originalPosition;
		transform.rotation = _originalRotation;
		_camera.fieldOfView = initialFieldOfView;
		totalPositionShift = Vector3.zero;
		ResetAngles();
	}

	private void CameraNeedsLerp()
	{
		// The image maker mode never enters the tweening state.
		if (!SocialManager.Instance.isImageMaker)
		{
			cameraLerping = true; // make this false to turn off the camera movement constraint
		}
	}

	public void SetPlatformVisibility(bool isVisible)
	{
		// A Competition module, or a Gears or Curator design, leaves the platform unchanged.
		if (DesignManager.Instance.currentModule == EnuDesignType.Competition || (ShapeManager.Instance.GetDesign() != null && (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Gears || ShapeManager.Instance.GetDesign().designType == EnuDesignType.Curator)))
			return;

		// Setting the flag, the blend mode and the final alpha together leaves Update nothing to
		// fade.
		_visiblePlatform = isVisible;
		// switch to fade or opaque depending on whether platform is visible
		SwitchMaterialRenderingMode(_visiblePlatform ? "Opaque" : "Fade");
		// immediately switch to being visible or invisible
		baseMaterial.color = new Color(baseMaterial.color.r, baseMaterial.color.g, baseMaterial.color.b, (_visiblePlatform) ? 1 : 0);
		// make sure collider on platform is appropriate
		Collider baseCollider = ReferenceManagerEditor.Instance.platformObject.GetComponent<Collider>();
		if (baseCollider != null)
		{
			baseCollider.enabled = _visiblePlatform;
		}
	}

	private void UpdatePlatformVisibility()
	{
		// Works only for the editor shapes camera with a design loaded, and skips Competition,
		// Gears and Curator designs.
		if (ReferenceManagerSplash.Instance.editorShapesCamera == _camera && ShapeManager.Instance.GetDesign() != null)
		{
			EnuDesignType designType = ShapeManager.Instance.GetDesign().designType;
			if (designType != EnuDesignType.Competition && designType != EnuDesignType.Gears && designType != EnuDesignType.Curator)
			{
				// make sure platform is visible when above a certain vertical angle and not visible otherwise
				if (y >= -5 && !_visiblePlatform || DesignManager.Instance.DesignIsEmpty(ShapeManager.Instance.GetDesign()))
				{
					// An empty design forces the platform visible at any tilt. Otherwise a tilt of
					// -5 or more shows it and anything lower hides it, so y = -10 hides it. Only
					// the flag changes here; Update performs the fade.
					_visiblePlatform = true;
				}
				else if (y < -5 && _visiblePlatform)
				{
					_visiblePlatform = false;
				}

				// make sure collider on platform is appropriate
				Collider baseCollider = ReferenceManagerEditor.Instance.platformBaseRenderer.gameObject.GetComponent<Collider>();
				if (baseCollider != null)
				{
					baseCollider.enabled = _visiblePlatform;
				}
			}
		}
	}

	public void DoOrbit(Vector2 delta)
	{
		// Manual orbit input pauses the design's automatic rotation and cancels any zoom or tween
		// before the delta is applied.
		if (_camera == ReferenceManagerSplash.Instance.editorShapesCamera && DesignManager.Instance.completeRotationActive)
		{
			DesignManager.Instance.PauseCompleteRotation();
		}

		if (_zooming)
			_zooming = false;

		if (cameraLerping)
		{
			// StopLerp first re-syncs x and y from the tweened transform, so the delta is added to
			// the view the user actually sees.
			StopLerp();
		}

		// A horizontal drag adds to x and a vertical drag subtracts from y, both scaled; a 10-unit
		// rightward drag at 0.3 adds 3 degrees.
		delta = rotationSpeedMultiplier * delta;
		x += delta.x;
		y -= delta.y;

		if (!cameraLerping)
        {
			// ClampAngle folds at most one full turn off values beyond ±360 and then clamps, so
			// with the defaults y stays within -20..80.
			y = ClampAngle(y, yMinLimit, yMaxLimit);
		}

		// order of rotation is important!!  give quaternion rotation then spin on camera's up vector

		// calculate rotation of camera
		Quaternion rotOrbit = new Quaternion();
		// The offset starts as (0, -distance, 0), is spun by -x about Z, then tilted by -y about
		// mainAxis, the horizontal axis perpendicular to it. With x = 0 and y = 0 it stays
		// straight along -Y.
		rotOrbit = Quaternion.Euler(0, 0, -x);
		// apply camera offset
		Vector3 zOffsetVector = new Vector3(0, -distance, 0);
		zOffsetVector = rotOrbit * zOffsetVector;
		// calculate this new position to determine new axis to spin around
		Vector3 mainAxis = Vector3.Cross(zOffsetVector, Vector3.forward);
		// calculate new rotation
		Quaternion rotUpDown = new Quaternion();
		rotUpDown = Quaternion.AngleAxis(-y, mainAxis);
		zOffsetVector = rotUpDown * zOffsetVector;

		// check on updating platform visibilty
		UpdatePlatformVisibility();

		// apply new rotation
		if (!cameraLerping)
		{
			// The camera looks back along the offset toward the centre, with its up vector
			// perpendicular to both the offset and the tilt axis, and sits at target plus pan
			// shift plus offset.
			_camera.transform.rotation = Quaternion.LookRotation(-zOffsetVector, Vector3.Cross(zOffsetVector, mainAxis));
			_camera.transform.position = target.position + totalPositionShift + zOffsetVector;
		}

		// determine whether to recalculate bounds of shapes
		bool calculatePickupBound = true;
		// In Maker3D, bounds are recalculated only when EvaluateMode returns false; in other
		// applications they always are whenever shapes are selected.
		if (SocialManager.Instance.application == EnuApplication.Maker3D)
		{
			calculatePickupBound = !ShapeManager.Instance.EvaluateMode();
		}

		if (calculatePickupBound && ShapeManager.Instance.selectedShapes.Count > 0)
		{
			ShapeManager.Instance.CalculateBounds();
		}
		else if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
		{
			ShapeManager.Instance.CreateVoxelManipulationControls(VoxelPersistance.BrushSourceBounds, VoxelPersistance.BrushRotationQuantised, true);
		}

		// Each orbit call adds 4 to the tutorial's movement counter while the tutorial is waiting
		// for camera movement.
		if (TutorialManager.Instance.needCameraMovement || TutorialManager.Instance.inputNeeded == "cameraSpin")
			TutorialManager.Instance.cameraMovementReceived += 4f;

		ShapeManager.Instance.viewRotatedSinceSave = true;

		if (_camera == ReferenceManagerSplash.Instance.editorShapesCamera)
			HandleDesignBoundsVisibilty();
	}

	public void HandleDesignBoundsVisibilty()
	{
		// Only voxel designs, or no design at all, reach the loop.
		if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
			return;

		// this is a hack but makes the corner boundaries disappear better (getting behind shapes)        
		for (int i = 0; i < ReferenceManagerEditor.Instance.baseBoundsBars.Length; i++)
		{
			// Each bar is tested at a point nudged 0.1 units further from the camera. Bars whose
			// nudged point falls inside the hitbox are hidden, and every bar is hidden in image
			// maker mode.
			Vector3 compVec = ReferenceManagerEditor.Instance.baseBoundsBars[i].transform.position + (ReferenceManagerEditor.Instance.baseBoundsBars[i].transform.position - this.transform.position).normalized * .1f;
			bool newState = !ReferenceManagerEditor.Instance.hitboxCollider.bounds.Contains(compVec) && !SocialManager.Instance.isImageMaker;
			ReferenceManagerEditor.Instance.baseBoundsBars[i].SetActive(newState);
		}
	}

	public void DoPan(Vector3 positionShift)
	{
		if (cameraLerping)
		{
			StopLerp();
		}

        // apply the pan motion.  don't include zoom control (y) multiplier with other 2 
        Camera targetCamera = MeshImporter.Instance.CurrentMesh != null ? MeshImporter.Instance.modelCamera : (ShapeCapture.Instance.rootPanel.activeSelf ? ShapeCapture.Instance.CurrentCamera : ReferenceManagerSplash.Instance.editorShapesCamera);
		targetCamera.transform.position += positionShift;
        totalPositionShift += positionShift;

		if (_camera == ReferenceManagerSplash.Instance.editorShapesCamera)
			HandleDesignBoundsVisibilty();
        
        ShapeManager.Instance.EvaluateMode();
    }

	public Vector3 GetCurrentTargetPos()
	{
		// Projects distance units along the camera's forward vector, the same point
		// UpdateInternalValues treats as the orbit centre.
		Vector3 currentTargetPos = _camera.transform.position + _camera.transform.forward * distance;
		return currentTargetPos;
	}

	// need this when pan is messing things up
	public void UpdateInternalValues()
	{
		// figure projected target position
		Vector3 curTargetPos = _camera.transform.position + _camera.transform.forward * distance;
		// The pan shift becomes whatever offset carries target.position onto the projected centre.
		totalPositionShift = curTargetPos - target.position;
		Vector3 updatedOffset = _camera.transform.position - curTargetPos;
		Vector3 projectedOffset = new Vector3(updatedOffset.x, updatedOffset.y, 0);

        // y is the angle between the offset and its XY projection, negated when the offset's z is
        // positive. For example, an offset of (0, -10, 10) gives y = -45, and its projection lies
        // on -Y, so x = 0.
        y = Vector3.Angle(projectedOffset, updatedOffset);
		if (updatedOffset.z > 0)
			y = -y;

		x = Vector3.Angle(projectedOffset, Vector3.down);
		if (updatedOffset.x > 0)
			x = -x;

		UpdatePlatformVisibility();
	}

	public void BirdsEyeView()
	{
		// Sets only the angles and clears panning; the view changes when DoOrbit next places the
		// camera.
		y = 90;
		x = initialX;
		totalPositionShift = Vector3.zero;
	}

	public void ResetView()
	{
		x = initialX;
		y = initialY;
		zOffset = initialZ;
		distance = initialDistance;
		_camera.fieldOfView = initialFieldOfView;
		totalPositionShift = Vector3.zero;
		// A zero delta re-places the camera from the restored angles without adding any rotation.
		DoOrbit(Vector2.zero);
		SetPlatformVisibility(true);
	}

	static bool RoughlyEqual(float a, float b)
	{
		// Values count as equal when they differ by less than 1.0; 2.4 and 3.3 match, while 2 and
		// 3 do not.
		float epsilon = 1.0f;
		return System.Math.Abs(a - b) < epsilon;
	}

	static float ClampAngle(float angle, float min, float max)
	{
		// Only one turn is added or removed, so -400 becomes -40 before clamping.
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp(angle, min, max);
	}
}
