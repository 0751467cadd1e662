// Stand-in for NGUI: NGUIText (static text settings loaded by UILabel.UpdateNGUIText; approximate measuring).
using UnityEngine;

public static class NGUIText
{
	public static int fontSize = 16;
	public static int rectWidth = 1000000;
	public static int rectHeight = 1000000;

	public static Vector2 CalculatePrintedSize(string text)
	{
		return UILabel.Measure(text, fontSize);
	}
}
