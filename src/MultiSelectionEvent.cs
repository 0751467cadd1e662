/*
 * Drives the attached selectable button from multi-selection events: "on" follows the event flag
 * and "off" takes its opposite.
 */
using UnityEngine;


public class MultiSelectionEvent : MonoBehaviour {


	public enum multiSelectionType
	{
		on,
		off
	}

	public multiSelectionType multiselection;


	// Use this for initialization
	void Start () {
		// Subscribed here; unsubscribed in OnDestroy.
		EventDelegatemanager.onMultiSelection += onMultiSelection;
	}

	void OnDestroy () {
		EventDelegatemanager.onMultiSelection -= onMultiSelection;
	}
	
	
	void onMultiSelection(bool selection)
	{
		if(multiselection == multiSelectionType.on)
		{
		 GetComponent<UIButtonSelectable>().ChangeSelection(selection);
			print ("event Received ON");
		}
		else
		{
			GetComponent<UIButtonSelectable>().ChangeSelection(!selection);
			print ("event Received Off");
		}
	}
}
