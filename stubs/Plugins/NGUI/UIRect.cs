// Stand-in for NGUI: UIRect (base of widgets and panels) with its four anchor points.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;
		public UIRect rect;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			rect = target != null ? target.GetComponent<UIRect>() : null;
			Set(relative, absolute);
		}

		/// <summary>
		/// Here the parent becomes the target, relative becomes 0 and absolute the rounded
		/// localPos; NGUI keeps target and relative and sets absolute to localPos minus the target
		/// edge's position.
		/// </summary>
		public void SetHorizontal(Transform parent, float localPos)
		{
			target = parent;
			rect = parent != null ? parent.GetComponent<UIRect>() : null;
			relative = 0f;
			absolute = Mathf.FloorToInt(localPos + 0.5f);
		}

		public void SetVertical(Transform parent, float localPos) { SetHorizontal(parent, localPos); }
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }

	public bool isAnchored
	{
		get { return leftAnchor.target || rightAnchor.target || topAnchor.target || bottomAnchor.target; }
	}

	public void SetAnchor(Transform t)
	{
		leftAnchor.target = rightAnchor.target = topAnchor.target = bottomAnchor.target = t;
		UIRect r = t != null ? t.GetComponent<UIRect>() : null;
		leftAnchor.rect = rightAnchor.rect = topAnchor.rect = bottomAnchor.rect = r;
	}

	public void SetAnchor(GameObject go) { SetAnchor(go != null ? go.transform : null); }

	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		SetAnchor(go);
		leftAnchor.Set(0f, left);
		bottomAnchor.Set(0f, bottom);
		rightAnchor.Set(1f, right);
		topAnchor.Set(1f, top);
	}
}
