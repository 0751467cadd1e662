using UnityEngine;

public class EnableAnchorWhenOnScreen : MonoBehaviour
{
	public UnityEngine.Camera _camera;
	protected UIAnchor anchor; 

	void Start ()
	{
		anchor = gameObject.GetComponent<UIAnchor>();
	}

	void Update ()
	{
		// Runs every frame, so the anchor follows any change to the camera viewport rect.
		anchor.enabled = IsCameraOnScreen();
	}

	bool IsCameraOnScreen()
	{
		// Viewport rects are normalized, so the screen spans 0 to 1 on each axis.
		if (_camera.rect.x > 1 || _camera.rect.y > 1) 
		{
			// camera is above the screen or to the right of the screen.
			return false;
		}

		if (_camera.rect.x < 0) 
		{
			// Example: x = -0.3 with width 0.2 ends at -0.1, wholly left of the screen.
			if (_camera.rect.width < -_camera.rect.x) 
			{
				return false;
			}
		}
		
		if (_camera.rect.y < 0) 
		{
			if (_camera.rect.height < -_camera.rect.y) 
			{
				return false;
			}
		}

		// If reach here, then the camera is at least overlapping partially with the screen.
		return true;
	}
}
