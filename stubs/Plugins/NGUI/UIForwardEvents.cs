// Stand-in for NGUI: UIForwardEvents (passes the chosen NGUI messages on to a target object).
using UnityEngine;

public class UIForwardEvents : MonoBehaviour
{
	public GameObject target;
	public bool onHover = false;
	public bool onPress = false;
	public bool onClick = false;
	public bool onDoubleClick = false;
	public bool onSelect = false;
	public bool onSubmit = false;

	void Forward(bool wanted, string funcName, object arg)
	{
		if (!wanted || target == null) return;
		if (arg == null) target.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else target.SendMessage(funcName, arg, SendMessageOptions.DontRequireReceiver);
	}

	void OnHover(bool isOver) { Forward(onHover, "OnHover", isOver); }
	void OnPress(bool pressed) { Forward(onPress, "OnPress", pressed); }
	void OnClick() { Forward(onClick, "OnClick", null); }
	void OnDoubleClick() { Forward(onDoubleClick, "OnDoubleClick", null); }
	void OnSelect(bool selected) { Forward(onSelect, "OnSelect", selected); }
	void OnSubmit() { Forward(onSubmit, "OnSubmit", null); }
}
