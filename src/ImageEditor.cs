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

	/// <summary>
	/// Sends the part of the photo inside the frame (a square as wide as the photo's shorter side
	/// at its own size, centred) as the selected design's photo, then closes.
	/// </summary>
	public void OnOkButtonClicked(GameObject go)
	{
		UITexture photo = Photo;
		Texture2D tex = photo != null ? photo.mainTexture as Texture2D : null;
		DesignInfo design = DesignManager.Instance.selectedDesign;
		if (tex != null && design != null)
		{
			float scale = photo.transform.localScale.x;
			Vector3 offset = photo.transform.localPosition;
			int size = Mathf.Min(Mathf.RoundToInt(Mathf.Min(tex.width, tex.height) / scale), tex.width, tex.height);
			int x = Mathf.Clamp(Mathf.RoundToInt(tex.width * 0.5f - offset.x / scale - size * 0.5f), 0, tex.width - size);
			int y = Mathf.Clamp(Mathf.RoundToInt(tex.height * 0.5f - offset.y / scale - size * 0.5f), 0, tex.height - size);
			Texture2D square = new Texture2D(size, size, TextureFormat.RGB24, false);
			square.SetPixels(tex.GetPixels(x, y, size, size));
			square.Apply();
			design.currentPhotoTexture = square;
			SocialManager.Instance.AddDesignPhoto(design.globalUID, square.EncodeToJPG(), null, HandleSocialEvents.Instance.gameObject);
		}
		OnCancelButtonClicked(go);
	}

	public void OnCancelButtonClicked(GameObject go)
	{
		Instance = null;
		Destroy(gameObject);
	}
}
