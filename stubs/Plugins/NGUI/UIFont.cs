// Stand-in for NGUI: UIFont (holder).
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public int defaultSize = 16;
}
