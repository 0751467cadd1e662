// Stand-in for NGUI: UIScrollView (moves its content under the panel's clip region).
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

	public Movement movement = Movement.Horizontal;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	public Vector3 currentMomentum = Vector3.zero;
	public bool resetPositionNow = false;
	public OnDragNotification onDragFinished;
	public OnDragNotification onEndReached;

	UIPanel mPanel;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	bool Clipped { get { return panel != null && panel.clipping != UIDrawCall.Clipping.None; } }

	public bool shouldMoveHorizontally
	{
		get { return Clipped && Mathf.RoundToInt(bounds.size.x - panel.width) > 0; }
	}

	public bool shouldMoveVertically
	{
		get { return Clipped && Mathf.RoundToInt(bounds.size.y - panel.height) > 0; }
	}

	public void InvalidateBounds() { }

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel == null) return;
		Vector2 co = panel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		panel.clipOffset = co;
	}

	// Moves the visible window by delta (in the content's space).
	void MoveView(float dx, float dy)
	{
		if (dx != 0f || dy != 0f) MoveRelative(new Vector3(-dx, -dy, 0f));
	}

	public void ResetPosition()
	{
		currentMomentum = Vector3.zero;
		if (!Clipped) return;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		float dx = shouldMoveHorizontally ? b.min.x - (clip.x - clip.z * 0.5f) : 0f;
		float dy = shouldMoveVertically ? b.max.y - (clip.y + clip.w * 0.5f) : 0f;
		MoveView(dx, dy);
	}

	public void PositionAtEnd()
	{
		currentMomentum = Vector3.zero;
		if (!Clipped) return;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		float dx = shouldMoveHorizontally ? b.max.x - (clip.x + clip.z * 0.5f) : 0f;
		float dy = shouldMoveVertically ? b.min.y - (clip.y - clip.w * 0.5f) : 0f;
		MoveView(dx, dy);
	}

	// Keeps the visible window inside the content where the content overflows it.
	public bool RestrictWithinBounds(bool instant)
	{
		if (!Clipped) return false;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		float dx = 0f, dy = 0f;
		if (shouldMoveHorizontally)
		{
			float left = clip.x - clip.z * 0.5f, right = clip.x + clip.z * 0.5f;
			if (left < b.min.x) dx = b.min.x - left;
			else if (right > b.max.x) dx = b.max.x - right;
		}
		if (shouldMoveVertically)
		{
			float bottom = clip.y - clip.w * 0.5f, top = clip.y + clip.w * 0.5f;
			if (top > b.max.y) dy = b.max.y - top;
			else if (bottom < b.min.y) dy = b.min.y - bottom;
		}
		MoveView(dx, dy);
		return dx != 0f || dy != 0f;
	}

	// Host call: the user drags to the end. A wrapped list first wraps one more row, then the
	// window moves to the end of the content and onEndReached is raised.
	public void ScrollToEnd()
	{
		UIWrapContent wrap = GetComponentInChildren<UIWrapContent>();
		if (wrap != null) wrap.ScrollRows(1);
		PositionAtEnd();
		if (onEndReached != null) onEndReached();
	}

	void LateUpdate()
	{
		if (resetPositionNow)
		{
			resetPositionNow = false;
			ResetPosition();
		}
	}
}
