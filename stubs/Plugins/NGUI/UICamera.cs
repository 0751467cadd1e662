// Stand-in for NGUI: UICamera (event state; the host delivers clicks with UICamera.Notify).
using System.Reflection;
using UnityEngine;

/// <summary>
/// Unlike NGUI's UICamera, this stub has no Update and casts no rays, so touch, hover and selection
/// change only through Notify.
/// </summary>
public class UICamera : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
	}

	public static UICamera current;
	public static Camera currentCamera;
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static GameObject hoveredObject;
	public static RaycastHit lastHit;
	public static VoidDelegate onClick;

	static GameObject mSelected;

	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			if (old != null && old.activeInHierarchy) old.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			if (mSelected != null && mSelected == value) mSelected.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	public static bool inputHasFocus
	{
		get
		{
			if (mSelected == null || !mSelected.activeInHierarchy) return false;
			UIInput input = mSelected.GetComponent<UIInput>();
			return input != null && input.enabled;
		}
	}

	// Sends funcName to go the way NGUI does after a raycast hit it. OnPress(true) and OnClick also
	// make go the selected object; OnClick raises the static onClick first.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;

		// NGUI's Notify only sends the message to an active go, but this one first moves
		// currentTouch, hoveredObject and lastHit onto go.
		currentCamera = NGUITools.FindCameraForLayer(go.layer);
		current = currentCamera != null ? currentCamera.GetComponent<UICamera>() : null;
		Vector2 mouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		currentTouch.lastPos = currentTouch.pos;
		currentTouch.pos = mouse;
		currentTouch.delta = mouse - currentTouch.lastPos;
		currentTouch.current = go;
		hoveredObject = go;
		lastHit = MakeHit(go);

		if (funcName == "OnPress" && obj is bool pressed)
		{
			if (pressed)
			{
				currentTouch.pressed = go;
				currentTouch.totalDelta = Vector2.zero;
				selectedObject = go;
			}
		}
		else if (funcName == "OnClick")
		{
			selectedObject = go;
			if (onClick != null) onClick(go);
		}

		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// A hit on go's collider at its position (the engine's RaycastHit keeps its collider in a field).
	static RaycastHit MakeHit(GameObject go)
	{
		object boxed = new RaycastHit();
		Collider col = go.GetComponent<Collider>();
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		foreach (FieldInfo f in typeof(RaycastHit).GetFields(flags))
		{
			if (f.FieldType == typeof(Collider) && col != null) f.SetValue(boxed, col);
			else if (f.FieldType == typeof(Transform)) f.SetValue(boxed, go.transform);
		}
		RaycastHit hit = (RaycastHit)boxed;
		hit.point = go.transform.position;
		return hit;
	}
}
