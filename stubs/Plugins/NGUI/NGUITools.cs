// Stand-in for NGUI: NGUITools (child creation, layers, parent and camera look-ups).
using UnityEngine;

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		Attach(parent, go);
		return go;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		Attach(parent, go);
		return go;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab, Vector3 localPosition)
	{
		GameObject go = AddChild(parent, prefab);
		if (go != null) go.transform.localPosition = localPosition;
		return go;
	}

	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		string name = typeof(T).Name;
		go.name = name.StartsWith("UI") ? name.Substring(2) : name;
		return go.AddComponent<T>();
	}

	static void Attach(GameObject parent, GameObject go)
	{
		if (go == null || parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		return FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform t) where T : Component
	{
		for (; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
	}

	// The first enabled camera that draws the layer, or null.
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		Camera any = null;
		foreach (Camera cam in Object.FindObjectsOfType<Camera>())
		{
			if (!cam.enabled || !cam.gameObject.activeInHierarchy) continue;
			if ((cam.cullingMask & mask) != 0) return cam;
			if (any == null) any = cam;
		}
		// When no enabled camera draws the layer, this stub returns the first enabled camera it
		// met; NGUI returns null in that case.
		return any;
	}
}
