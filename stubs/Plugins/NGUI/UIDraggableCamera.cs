// Stand-in for NGUI: UIDraggableCamera (holder).
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
	public Transform rootForBounds;
}
