/*
 * Each frame, projects the topLeft and bottomRight world points to screen pixels through cam, then
 * centres targetRectTransform on their rounded midpoint and sizes it to their rounded width plus 6
 * and their height.
 */
using UnityEngine;

public class InputFieldPositioner : MonoBehaviour
{
	public Transform topLeft;
	public Transform bottomRight;
	
	public Camera cam;
	
	public RectTransform targetRectTransform;
	
    void Update()
    {
		Vector3 screenTopLeft =  cam.WorldToScreenPoint( topLeft.position );
		Vector3 screenBottomRight =  cam.WorldToScreenPoint( bottomRight.position );
		
		targetRectTransform.anchoredPosition = new Vector2( Mathf.Round( 0.5f * (screenBottomRight.x + screenTopLeft.x) ), Mathf.Round( 0.5f * (screenTopLeft.y + screenBottomRight.y) ) );
		
		targetRectTransform.sizeDelta = new Vector2( Mathf.Round( screenBottomRight.x - screenTopLeft.x ) + 6.0f, Mathf.Round( screenTopLeft.y - screenBottomRight.y) );
    }
}
