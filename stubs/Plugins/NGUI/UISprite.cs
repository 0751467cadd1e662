// Stand-in for NGUI: UISprite (a named sprite from an atlas).
using UnityEngine;

public class UISprite : UIBasicSprite
{
	UIAtlas mAtlas;
	string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	public override Texture mainTexture { get { return mAtlas != null ? mAtlas.texture : null; } set { } }

	public override void MakePixelPerfect() { }
}
