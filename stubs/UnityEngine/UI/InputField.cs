// Stand-in for the Unity engine: the uGUI input field (text and focus holder).
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public virtual void Select() { }
	}

	public class InputField : Selectable
	{
		string value = "";

		public string text
		{
			get => value;
			set => this.value = value ?? "";
		}

		public bool isFocused { get; private set; }

		public override void Select() => ActivateInputField();

		public void ActivateInputField() => isFocused = true;

		// A mouse press elsewhere ends the editing (the event system deselects the field).
		void Update()
		{
			if (isFocused && Input.GetMouseButtonDown(0)) isFocused = false;
		}
	}
}
