using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

/// <summary>
/// A drop-down list of strings. Setting value to a new item raises onChange with current set to
/// this list; SetValueSilently changes it without the event. The chosen item is shown on the
/// UILabel under it, through the language file when isLocalized is set.
/// </summary>
public class UIPopupListEx : MonoBehaviour
{
	public static UIPopupListEx current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public bool isLocalized;

	private string _selectedItem;

	public string value
	{
		get
		{
			return _selectedItem;
		}
		set
		{
			if (_selectedItem == value)
			{
				return;
			}

			SetValueSilently(value);

			UIPopupListEx previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}

	public void SetValueSilently(string newValue)
	{
		_selectedItem = newValue;

		UILabel label = GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = isLocalized && !string.IsNullOrEmpty(newValue) && LanguageManager.Instance != null
				? LanguageManager.Instance.GetTextValue(newValue)
				: newValue;
		}
	}
}
