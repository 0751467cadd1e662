// Stand-in for NGUI: UIDragCamera (holder linking a collider to a draggable camera).
using UnityEngine;

public class UIDragCamera : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;
}
