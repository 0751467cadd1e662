// Stand-in for NGUI: UIPopupList (a drop-down; the host picks an entry by setting value).
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<object> itemData = new List<object>();
	public float backgroundWidth = 0f;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set { Set(value, true); }
	}

	public void Set(string value, bool notify = true)
	{
		if (mSelectedItem == value) return;
		mSelectedItem = value;
		// Null also notifies here; NGUI sets a null selection without raising onChange.
		if (notify)
		{
			UIPopupList old = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = old;
			}
		}
	}
}
