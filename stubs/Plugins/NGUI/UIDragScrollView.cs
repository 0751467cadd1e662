// Stand-in for NGUI: UIDragScrollView (holder linking a collider to its scroll view).
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
