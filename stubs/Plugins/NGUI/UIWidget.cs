// Stand-in for NGUI: UIWidget (size, colour, depth; no rendering).
using UnityEngine;

public class UIWidget : UIRect
{
	protected Color mColor = Color.white;
	protected int mWidth = 100;
	protected int mHeight = 100;
	protected int mDepth = 0;

	public virtual Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; color = c; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public virtual int width
	{
		get { return mWidth; }
		set { mWidth = Mathf.Max(2, value); }
	}

	public virtual int height
	{
		get { return mHeight; }
		set { mHeight = Mathf.Max(2, value); }
	}

	public Vector2 localSize { get { return new Vector2(width, height); } }

	public virtual Texture mainTexture { get { return null; } set { } }

	public bool isVisible
	{
		get { return enabled && gameObject.activeInHierarchy && mColor.a > 0.001f; }
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	public virtual void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (tex != null) SetDimensions(tex.width, tex.height);
	}

	/// <summary>
	/// This method is empty here, while NGUI resizes the widget's box collider to its dimensions.
	/// </summary>
	public void ResizeCollider() { }

	public virtual void MarkAsChanged() { }
}
