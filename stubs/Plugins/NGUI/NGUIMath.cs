// Stand-in for NGUI: NGUIMath (bounds of the widgets under a transform, in its local space).
using UnityEngine;

public static class NGUIMath
{
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		if (content == null) return b;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			float hx = w.width * 0.5f, hy = w.height * 0.5f;
			Transform wt = w.transform;
			for (int c = 0; c < 4; ++c)
			{
				// Corners sit centred on the transform, ignoring the widget pivot that NGUI's
				// corners follow.
				Vector3 corner = new Vector3((c & 1) == 0 ? -hx : hx, (c & 2) == 0 ? -hy : hy, 0f);
				Vector3 p = relativeTo.InverseTransformPoint(wt.TransformPoint(corner));
				if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}
}
