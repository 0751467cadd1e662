// Stand-in for NGUI: UITexture (a widget showing one texture).
using UnityEngine;

public class UITexture : UIBasicSprite
{
	Texture mTexture;
	Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public override Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	public Rect uvRect
	{
		get { return mRect; }
		set { mRect = value; }
	}
}
