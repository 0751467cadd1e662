/*
 * Hides the visible panel when a UI click lands outside its collider; Awake sets the static
 * Instance and Start subscribes OnClick to UICamera.onClick.
 */
using UnityEngine;
using System.Collections.Generic;

public class GenericEventHandler : MonoBehaviour {
	
	public List<GameObject> buttonsToSkip;
	[HideInInspector]
	public PanelSlider visiblePanel;
	
	public static GenericEventHandler Instance;
	
	
	void Awake () {
		Instance = this;
	}		

	void Start(){
		UICamera.onClick += OnClick;
	}

	void OnClick (GameObject go)
	{
		if(visiblePanel && visiblePanel.panelCollider && !buttonsToSkip.Contains(UICamera.hoveredObject) && UICamera.hoveredObject.layer != LayerMask.NameToLayer("Popups")){
			// Using the collider's center z makes the bounds test compare only x and y.
			Vector3 ClickPos = new Vector3(UICamera.lastHit.point.x, UICamera.lastHit.point.y, visiblePanel.panelCollider.bounds.center.z);
			if(!visiblePanel.panelCollider.bounds.Contains(ClickPos)){
				visiblePanel.ForceHide();
				visiblePanel = null;
			}
		}
    }	
}
