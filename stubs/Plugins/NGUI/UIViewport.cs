// Stand-in for NGUI: UIViewport (sets this camera's screen rectangle from two UI anchor transforms).
using UnityEngine;

/// <summary>
/// Sets the camera rect from two anchors; unlike NGUI, fullSize never sets orthographicSize here.
/// </summary>
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	void LateUpdate()
	{
		OneShotUpdate();
	}

	public void OneShotUpdate()
	{
		Camera cam = GetComponent<Camera>();
		if (cam == null || sourceCamera == null || topLeft == null || bottomRight == null) return;
		Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
		Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
		float w = Mathf.Max(1, Screen.width), h = Mathf.Max(1, Screen.height);
		cam.rect = new Rect(tl.x / w, br.y / h, (br.x - tl.x) / w, (tl.y - br.y) / h);
	}
}
