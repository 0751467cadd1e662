using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A button that stays pressed in once selected. On its own a click toggles it; with a
/// selectableButtonRoot it is one of a group (the buttons under that root with the same root), and a
/// click selects it and deselects the others. onClickWhenSelecting runs when a click selects it.
/// Its UIWidget shows the state: the default colour, hover, pressed (also while selected) or grey
/// when disabled.
/// </summary>
public class UIButtonSelectable : MonoBehaviour
{
	public Transform selectableButtonRoot;
	public bool isSelected;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public List<EventDelegate> onClickWhenSelecting = new List<EventDelegate>();

	private Color _defaultColour = Color.white;
	private bool _defaultColourKnown;
	private bool _hovered;
	private bool _pressedDown;

	/// <summary>
	/// A disabled button has its collider switched off (the component itself when it has none).
	/// </summary>
	public bool isEnabled
	{
		get
		{
			Collider buttonCollider = GetComponent<Collider>();
			return enabled && (buttonCollider == null || buttonCollider.enabled);
		}
		set
		{
			Collider buttonCollider = GetComponent<Collider>();
			if (buttonCollider != null)
			{
				buttonCollider.enabled = value;
			}
			else
			{
				enabled = value;
			}
			UpdateColor(value, false);
		}
	}

	void Awake()
	{
		StoreDefaultColour();
	}

	void Start()
	{
		UpdateColor(isEnabled, true);
	}

	public void OnClick()
	{
		if (!isEnabled)
		{
			return;
		}

		_pressedDown = false;
		bool wasSelected = isSelected;

		if (selectableButtonRoot != null)
		{
			foreach (UIButtonSelectable other in selectableButtonRoot.GetComponentsInChildren<UIButtonSelectable>(true))
			{
				if (other != this && other.selectableButtonRoot == selectableButtonRoot && other.isSelected)
				{
					other.ChangeSelection(false);
				}
			}
			ChangeSelection(true);
		}
		else
		{
			ChangeSelection(!isSelected);
		}

		if (isSelected && !wasSelected)
		{
			EventDelegate.Execute(onClickWhenSelecting);
		}
	}

	void OnHover(bool isOver)
	{
		_hovered = isOver;
		UpdateColor(isEnabled, false);
	}

	void OnPress(bool isPressed)
	{
		_pressedDown = isPressed && isEnabled;
		UpdateColor(isEnabled, false);
	}

	/// <summary>
	/// Shows the button pressed, as for a key shortcut that stands for a click.
	/// </summary>
	public void OnPressed()
	{
		_pressedDown = true;
		UpdateColor(isEnabled, true);
	}

	public void ChangeSelection(bool selected)
	{
		isSelected = selected;
		UpdateColor(isEnabled, true);
	}

	/// <summary>
	/// Drops any hover or press left over and shows the state again with the current hover and
	/// pressed colours.
	/// </summary>
	public void ResetDefaultColours(bool shouldBeEnabled, bool immediate)
	{
		_hovered = false;
		_pressedDown = false;
		UpdateColor(shouldBeEnabled, immediate);
	}

	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget == null)
		{
			return;
		}

		StoreDefaultColour();
		if (!shouldBeEnabled)
		{
			widget.color = Color.grey;
		}
		else if (isSelected || _pressedDown)
		{
			widget.color = pressed;
		}
		else if (_hovered)
		{
			widget.color = hover;
		}
		else
		{
			widget.color = _defaultColour;
		}
	}

	private void StoreDefaultColour()
	{
		if (_defaultColourKnown)
		{
			return;
		}

		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			_defaultColour = widget.color;
			_defaultColourKnown = true;
		}
	}
}
