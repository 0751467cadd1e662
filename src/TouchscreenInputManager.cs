/*
 * Empty component; its only member, OnEnable, does nothing.
 */
using UnityEngine;

public class TouchscreenInputManager : MonoBehaviour
{
	protected void OnEnable() {
	}
}
