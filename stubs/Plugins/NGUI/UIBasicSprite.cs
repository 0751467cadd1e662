// Stand-in for NGUI: UIBasicSprite (shared sprite fields: gradient colours).
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public bool applyGradient = false;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
}
