using UnityEngine;

/// <summary>
/// The popup for placing a photo: the photo (the UITexture in the popup) is moved by dragging the
/// background and scaled by pinching or scrolling. Instance is set while the popup is open.
/// </summary>
public class ImageEditor : MonoBehaviour
{
	public static ImageEditor Instance;

	private const float MinScale = 0.1f;
	private const float MaxScale = 10f;
	private const float PinchToScale = 0.001f;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private UITexture Photo
	{
		get { return GetComponentInChildren<UITexture>(); }
	}

	/// <summary>
	/// Shows tex at its own size, centred.
	/// </summary>
	public void SetTexture(Texture2D tex)
	{
		UITexture photo = Photo;
		if (photo == null)
		{
			return;
		}

		photo.mainTexture = tex;
		photo.SetDimensions(tex.width, tex.height);
		photo.transform.localPosition = Vector3.zero;
		photo.transform.localScale = Vector3.one;
	}

	public void OnBackgroundDragged(GameObject go, Vector2 delta)
	{
		UITexture photo = Photo;
		if (photo != null)
		{
			photo.transform.localPosition += new Vector3(delta.x, delta.y, 0f);
		}
	}

	/// <summary>
	/// A positive delta enlarges the photo.
	/// </summary>
	public void OnPinchOccurred(float delta, bool fromMouse)
	{
		UITexture photo = Photo;
		if (photo != null)
		{
			float scale = Mathf.Clamp(photo.transform.localScale.x * (1f + delta * PinchToScale), MinScale, MaxScale);
			photo.transform.localScale = new Vector3(scale, scale, 1f);
		}
	}

	public void OnCancelButtonClicked(GameObject go)
	{
		Instance = null;
		Destroy(gameObject);
	}
}
