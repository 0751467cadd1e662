using UnityEngine;

/// <summary>
/// Touch input of the editor view; uiCamera is the camera its touches are cast from.
/// </summary>
public class BasicTouch : MonoBehaviour
{
	public Camera uiCamera;
}
