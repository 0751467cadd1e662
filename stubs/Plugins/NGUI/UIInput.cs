// Stand-in for NGUI: UIInput (text input; value, selection, validation and submit/change events).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum InputType { Standard, AutoCorrect, Password }

	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public static UIInput current;
	public static UIInput selection;

	public UILabel label;
	public InputType inputType = InputType.Standard;
	public int characterLimit = 0;
	public OnValidate onValidate;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onDeselect = new List<EventDelegate>();

	string mValue = "";
	string mDefaultText;

	void Init()
	{
		if (mDefaultText == null && label != null) mDefaultText = label.text;
	}

	public string defaultText
	{
		get { Init(); return mDefaultText ?? ""; }
		set
		{
			Init();
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue; }
		set
		{
			Init();
			value = value ?? "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			ExecuteOnChange();
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (!value)
			{
				if (isSelected) UICamera.selectedObject = null;
			}
			else UICamera.selectedObject = gameObject;
		}
	}

	// Adds typed text at the end, one character at a time, through onValidate and the limit.
	public void Insert(string text)
	{
		// NGUI places the text at the caret and replaces any selected text; this stub always
		// appends.
		Init();
		string s = mValue;
		foreach (char ch in text)
		{
			if (ch == '\b')
			{
				if (s.Length > 0) s = s.Substring(0, s.Length - 1);
				continue;
			}
			if (characterLimit > 0 && s.Length >= characterLimit) break;
			char c = onValidate != null ? onValidate(s, s.Length, ch) : ch;
			if (c != 0) s += c;
		}
		value = s;
	}

	public void Submit()
	{
		if (!gameObject.activeInHierarchy) return;
		UIInput previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(onSubmit);
		}
		finally
		{
			current = previous;
		}
	}

	public void RemoveFocus()
	{
		if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
		if (selection == this) OnSelect(false);
	}

	public void UpdateLabel()
	{
		Init();
		if (label == null) return;
		if (string.IsNullOrEmpty(mValue)) label.text = isSelected ? "" : defaultText;
		else label.text = inputType == InputType.Password ? new string('*', mValue.Length) : mValue;
	}

	/// <summary>
	/// Empty body here; NGUI closes the on-screen keyboard on touch platforms.
	/// </summary>
	public void HideTouchScreenKeyboard() { }

	void ExecuteOnChange()
	{
		UIInput previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = previous;
		}
	}

	void OnSelect(bool isSelected)
	{
		Init();
		if (isSelected)
		{
			selection = this;
			UpdateLabel();
		}
		else if (selection == this)
		{
			selection = null;
			UpdateLabel();
			UIInput previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onDeselect);
			}
			finally
			{
				current = previous;
			}
		}
	}

	void OnDisable()
	{
		if (selection == this) RemoveFocus();
	}

	// While selected, typed characters arrive through Input.inputString; Return submits.
	void Update()
	{
		if (selection != this) return;
		string typed = Input.inputString;
		if (string.IsNullOrEmpty(typed)) return;
		foreach (char ch in typed)
		{
			if (ch == '\n' || ch == '\r')
			{
				Submit();
				if (selection != this) return;
			}
			else Insert(ch.ToString());
		}
	}
}
