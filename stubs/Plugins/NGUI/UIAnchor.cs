// Stand-in for NGUI: UIAnchor (holder).
using UnityEngine;

/// <summary>
/// Never positions the object, unlike NGUI's UIAnchor.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Side side = Side.Center;
	public Vector2 relativeOffset = Vector2.zero;
}
