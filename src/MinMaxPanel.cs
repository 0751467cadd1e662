/*
 * A toggle button that forwards its click to the current panel button of the active view, 3D
 * camera or editor, and rotates an icon to show whether that panel is selected.
 */
using UnityEngine;

public class MinMaxPanel : MonoBehaviour {

	public static MinMaxPanel Instance;
	public UIButtonSelectable[] panelButtonsEditor;
	public UIButtonSelectable[] panelButtons3DView;
	public UIButtonSelectable currentPanelInEditor;
	public UIButtonSelectable currentPanelIn3DView;
	public Transform iconTransform;
	
	// Use this for initialization
	void Awake () 
	{
		Instance = this;
	}


	void OnClick()
	{
        GameObject textureButtonGO;
        if (EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled)
        {
            textureButtonGO = currentPanelIn3DView.gameObject;
        }
        else
        {
            textureButtonGO = currentPanelInEditor.gameObject;
        }

		// The click sound is turned off around the forwarded click so that the target button stays
		// silent; SendMessage runs synchronously, so re-enabling afterwards is safe.
		textureButtonGO.GetComponent<UIPlaySound>().enabled = false;
		textureButtonGO.SendMessage("OnClick");
		textureButtonGO.GetComponent<UIPlaySound>().enabled = true;

	}
	
	/// <summary>
	/// Adopts the first selected button of the active view; if none is selected, the previous one
	/// stays current, and because it is unselected the icon turns 180 degrees.
	/// </summary>
	public void Refresh()
	{
		if (EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled)
		{
			foreach(UIButtonSelectable windowButton in panelButtons3DView)
			{
				if(windowButton.isSelected)
				{
					currentPanelIn3DView = windowButton;
					break;
				}
			}
            iconTransform.localEulerAngles = new Vector3(0.0f,0.0f, (currentPanelIn3DView.isSelected) ? 0 : 180);
		}
		else
		{
			if(ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
			{
				foreach(UIButtonSelectable windowButton in panelButtonsEditor)
				{
					if(windowButton.isSelected)
					{
						currentPanelInEditor = windowButton;
						break;
					}
				}
				iconTransform.localEulerAngles = new Vector3(0.0f, 0.0f, (currentPanelInEditor.isSelected) ? 0 : 180);
			}
		}
	}
}
