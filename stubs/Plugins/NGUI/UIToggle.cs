// Stand-in for NGUI: UIToggle (a checkbox or radio button; a click flips it).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	static readonly List<UIToggle> list = new List<UIToggle>();

	public static UIToggle current;

	public int group = 0;
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone || !mStarted) Set(value, true);
		}
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive, true);
	}

	void OnClick()
	{
		if (enabled) value = !value;
	}

	public void Set(bool state, bool notify = true)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state) return;

		if (group != 0 && state)
		{
			foreach (UIToggle other in list.ToArray())
				if (other != this && other.group == group) other.Set(false, notify);
		}

		mIsActive = state;
		// The sprite's alpha jumps straight to 1 or 0 here, while NGUI fades it with a short tween
		// unless instantTween is set.
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;

		if (notify && current == null)
		{
			UIToggle tog = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = tog;
			}
		}
	}
}
