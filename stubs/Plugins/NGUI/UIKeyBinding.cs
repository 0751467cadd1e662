// Stand-in for NGUI: UIKeyBinding (a key press clicks the object while the binding is enabled).
using UnityEngine;

public class UIKeyBinding : MonoBehaviour
{
	public KeyCode keyCode = KeyCode.None;

	void Update()
	{
		if (keyCode != KeyCode.None && !UICamera.inputHasFocus && Input.GetKeyDown(keyCode))
			UICamera.Notify(gameObject, "OnClick", null);
	}
}
