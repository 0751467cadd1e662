// Stand-in for NGUI: UIPanel (depth, alpha and clip region kept as state).
using UnityEngine;

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	public int depth = 0;
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public Vector2 clipOffset = Vector2.zero;
	public Vector4 baseClipRegion = Vector4.zero;

	public override float alpha
	{
		get { return mAlpha; }
		// Only stores the clamped value; NGUI also marks the panel's widgets to redraw.
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public Vector4 finalClipRegion
	{
		get
		{
			if (clipping == UIDrawCall.Clipping.None) return new Vector4(0f, 0f, Screen.width, Screen.height);
			return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);
		}
	}

	public float width { get { return finalClipRegion.z; } }
	public float height { get { return finalClipRegion.w; } }
}
