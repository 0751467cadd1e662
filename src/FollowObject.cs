/*
 * In each LateUpdate, copies the target's position and rotation. When both objects have cameras,
 * it also copies the field of view and viewport rect, and the enabled state if matchEnabledState
 * is set.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour
{
	public GameObject target;
	public bool matchEnabledState = false;
	private Camera targetCamera;
	private Camera _camera;

	void Start()
	{
		if (target)
		{
			targetCamera = target.GetComponent<Camera>();
		}

		_camera = GetComponent<Camera>();
	}

	void LateUpdate()
	{
		if (target)
		{
			transform.position = target.transform.position;
			transform.rotation = target.transform.rotation;

			if (_camera && targetCamera)
			{
				// Fetches the camera again if the target now points at a different object.
				if (targetCamera.gameObject != target)
				{
					targetCamera = target.GetComponent<Camera>();
				}
				
				if (matchEnabledState)
				{
					_camera.enabled = targetCamera.enabled;
				}
				
				_camera.fieldOfView = targetCamera.fieldOfView;
				_camera.rect = targetCamera.rect;
			}
		}
	}
}
