// Stand-in for NGUI: UIButtonColor (tints the target widget per state).
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;

	Color mDefaultColor;
	bool mInitDone;
	protected State mState = State.Normal;

	UIWidget TargetWidget
	{
		get
		{
			GameObject go = tweenTarget != null ? tweenTarget : gameObject;
			return go.GetComponent<UIWidget>();
		}
	}

	void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		UIWidget w = TargetWidget;
		mDefaultColor = w != null ? w.color : Color.white;
	}

	public Color defaultColor
	{
		get { Init(); return mDefaultColor; }
		set
		{
			Init();
			mDefaultColor = value;
			if (mState == State.Normal) SetState(State.Normal, true);
		}
	}

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	/// <summary>
	/// The instant argument is ignored: the widget colour is set at once, where NGUI tweens it to
	/// the state colour over the button's duration unless instant is true.
	/// </summary>
	public virtual void SetState(State state, bool instant)
	{
		Init();
		mState = state;
		UIWidget w = TargetWidget;
		if (w == null) return;
		switch (state)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = mDefaultColor; break;
		}
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
	}
}
