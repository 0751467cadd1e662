// Stand-in for the SetColourByThreshold script: makes the target widgets dark or light depending on the brightness of the source widget's colour.
using UnityEngine;

public class SetColourByThreshold : MonoBehaviour
{
	public UIWidget source;
	public UIWidget[] targets = new UIWidget[0];
	public float threshold = 0.5f;
	public Color darkColour = Color.black;
	public Color lightColour = Color.white;

	public void SetFromSource()
	{
		UIWidget from = source != null ? source : GetComponentInChildren<UIWidget>();
		if (from == null || targets == null)
		{
			return;
		}
		Color colour = from.color.grayscale > threshold ? darkColour : lightColour;
		foreach (UIWidget target in targets)
		{
			if (target != null && target != from)
			{
				target.color = colour;
			}
		}
	}
}
