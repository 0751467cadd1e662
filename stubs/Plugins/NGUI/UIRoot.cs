// Stand-in for NGUI: UIRoot (pixel-perfect root; one UI unit is one pixel).
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public float pixelSizeAdjustment { get { return 1f; } }
}
