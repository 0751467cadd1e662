using UnityEngine;

/// <summary>
/// Orbit and zoom of the skateboard 3D view (EventManager.skateboard3DCamera) around this object:
/// a pinch or scroll changes the distance, a pan turns the camera around, and a double tap
/// switches between the normal and the close view.
/// </summary>
public class SkateboardTouchActions : MonoBehaviour
{
	public static SkateboardTouchActions Instance;

	private const float NormalDistance = 10f;
	private const float MinDistance = 2f;
	private const float MaxDistance = 30f;
	private const float ZoomInFactor = 0.75f;
	private const float PinchToDistance = 0.01f;
	private const float PanToDegrees = 0.2f;
	private const float NormalPitch = 20f;

	private float _distance = NormalDistance;
	private float _yaw;
	private float _pitch = NormalPitch;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// A negative delta brings the camera closer.
	/// </summary>
	public void OnPinchOccurred(float delta, bool fromMouse)
	{
		_distance = Mathf.Clamp(_distance + delta * PinchToDistance, MinDistance, MaxDistance);
		ApplyView();
	}

	public void OnPanAroundOccurred(Vector3 positionShift)
	{
		_yaw += positionShift.x * PanToDegrees;
		_pitch = Mathf.Clamp(_pitch - positionShift.y * PanToDegrees, 5f, 85f);
		ApplyView();
	}

	/// <summary>
	/// A double tap: zooms in from the normal view, and back to it from a closer one.
	/// </summary>
	public void ZoomEvent(bool doubleTap)
	{
		if (_distance >= NormalDistance)
		{
			ZoomIn();
		}
		else
		{
			ZoomToNormal();
		}
	}

	public void ZoomIn()
	{
		_distance = Mathf.Max(MinDistance, _distance * ZoomInFactor);
		ApplyView();
	}

	public void ZoomToNormal()
	{
		_distance = NormalDistance;
		_yaw = 0f;
		_pitch = NormalPitch;
		ApplyView();
	}

	private void ApplyView()
	{
		Camera viewCamera = EventManager.skateboard3DCamera;
		if (viewCamera == null)
		{
			return;
		}

		Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);
		viewCamera.transform.rotation = rotation;
		viewCamera.transform.position = transform.position + rotation * new Vector3(0f, 0f, -_distance);
	}
}
