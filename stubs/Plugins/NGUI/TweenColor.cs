// Stand-in for NGUI: TweenColor (colour of the widget, light or renderer material on this object).
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	public Color value
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) return w.color;
			Light l = GetComponent<Light>();
			if (l != null) return l.color;
			Renderer r = GetComponent<Renderer>();
			if (r != null && r.material != null) return r.material.color;
			return Color.black;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) { w.color = value; return; }
			Light l = GetComponent<Light>();
			if (l != null) { l.color = value; return; }
			Renderer r = GetComponent<Renderer>();
			if (r != null && r.material != null) r.material.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }
}
