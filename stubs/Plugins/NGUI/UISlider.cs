// Stand-in for NGUI: UISlider (a progress bar the user drags; press state gives isDragged).
using UnityEngine;

public class UISlider : UIProgressBar
{
	bool mDragged;

	public bool isDragged { get { return mDragged; } }

	protected virtual void OnPress(bool pressed)
	{
		if (pressed)
		{
			mDragged = true;
			return;
		}
		if (!mDragged) return;
		mDragged = false;
		if (onDragFinished != null) onDragFinished();
	}
}
