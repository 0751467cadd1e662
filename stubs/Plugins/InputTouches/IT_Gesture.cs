// Stand-in for the Input.Touches plugin: raises its gesture events from UnityEngine.Input (mouse buttons 0 and 2, touches), read each frame by a hidden object made on first subscription.
using UnityEngine;

public class DragInfo
{
	public Vector2 pos;
	public Vector2 delta;
	public int index;
	public int fingerCount;

	public DragInfo(Vector2 pos, Vector2 delta, int index, int fingerCount)
	{
		this.pos = pos;
		this.delta = delta;
		this.index = index;
		this.fingerCount = fingerCount;
	}
}

public class PinchInfo
{
	// Change of the distance between two touches since the last frame, in pixels.
	public float magnitude;

	public PinchInfo(float magnitude)
	{
		this.magnitude = magnitude;
	}
}

public static class IT_Gesture
{
	public delegate void DraggingHandler(DragInfo dragInfo);
	public delegate void MouseHandler(Vector2 pos);
	public delegate void TouchHandler(Touch touch);
	public delegate void PinchHandler(PinchInfo pinchInfo);

	private static DraggingHandler dragging, draggingEnd, mfDragging, mfDraggingEnd;
	private static MouseHandler mouse1Down, mouse1Up, mouse3Down, mouse3Up;
	private static TouchHandler touchDown, touchUp;
	private static PinchHandler pinch;
	private static IT_GesturePump pump;

	public static event DraggingHandler onDraggingE { add { Pump(); dragging += value; } remove { dragging -= value; } }
	public static event DraggingHandler onDraggingEndE { add { Pump(); draggingEnd += value; } remove { draggingEnd -= value; } }
	public static event DraggingHandler onMFDraggingE { add { Pump(); mfDragging += value; } remove { mfDragging -= value; } }
	public static event DraggingHandler onMFDraggingEndE { add { Pump(); mfDraggingEnd += value; } remove { mfDraggingEnd -= value; } }
	public static event MouseHandler onMouse1DownE { add { Pump(); mouse1Down += value; } remove { mouse1Down -= value; } }
	public static event MouseHandler onMouse1UpE { add { Pump(); mouse1Up += value; } remove { mouse1Up -= value; } }
	public static event MouseHandler onMouse3DownE { add { Pump(); mouse3Down += value; } remove { mouse3Down -= value; } }
	public static event MouseHandler onMouse3UpE { add { Pump(); mouse3Up += value; } remove { mouse3Up -= value; } }
	public static event TouchHandler onTouchDownE { add { Pump(); touchDown += value; } remove { touchDown -= value; } }
	public static event TouchHandler onTouchUpE { add { Pump(); touchUp += value; } remove { touchUp -= value; } }
	public static event PinchHandler onPinchE { add { Pump(); pinch += value; } remove { pinch -= value; } }

	private static void Pump()
	{
		// Whenever no pump exists, the listeners of all eleven events are dropped before the new
		// one is added; the plugin's events are plain static events that keep their listeners
		// until removed.
		if (pump == null)
		{
			// No pump: a new engine world (the old one, with its listeners, was torn down).
			dragging = draggingEnd = mfDragging = mfDraggingEnd = null;
			mouse1Down = mouse1Up = mouse3Down = mouse3Up = null;
			touchDown = touchUp = null;
			pinch = null;
			GameObject go = new GameObject("IT_Gesture");
			Object.DontDestroyOnLoad(go);
			pump = go.AddComponent<IT_GesturePump>();
		}
	}

	internal static void Drag(bool multiFinger, DragInfo info)
	{
		(multiFinger ? mfDragging : dragging)?.Invoke(info);
	}

	internal static void DragEnd(bool multiFinger, DragInfo info)
	{
		(multiFinger ? mfDraggingEnd : draggingEnd)?.Invoke(info);
	}

	internal static void Button(int button, bool down, Vector2 pos)
	{
		MouseHandler handler = button == 0 ? (down ? mouse1Down : mouse1Up) : (down ? mouse3Down : mouse3Up);
		handler?.Invoke(pos);
	}

	internal static void TouchEvent(bool down, Touch touch)
	{
		(down ? touchDown : touchUp)?.Invoke(touch);
	}

	internal static void Pinch(float magnitude)
	{
		pinch?.Invoke(new PinchInfo(magnitude));
	}
}

internal class IT_GesturePump : MonoBehaviour
{
	// Mouse button 0 drags singly (the left button); button 2 (the middle one) drags as a
	// multi-finger drag.
	private readonly int[] buttons = { 0, 2 };
	private readonly Vector2[] lastPos = new Vector2[2];
	private readonly bool[] isDragging = new bool[2];
	private float lastPinchDistance = -1f;

	private void Update()
	{
		Vector2 pos = Input.mousePosition;
		for (int i = 0; i < buttons.Length; i++)
		{
			int button = buttons[i];
			bool multi = button != 0;
			if (Input.GetMouseButtonDown(button))
			{
				lastPos[i] = pos;
				isDragging[i] = false;
				IT_Gesture.Button(button, true, pos);
			}
			else if (Input.GetMouseButton(button) && pos != lastPos[i])
			{
				isDragging[i] = true;
				IT_Gesture.Drag(multi, new DragInfo(pos, pos - lastPos[i], button, multi ? 2 : 1));
				lastPos[i] = pos;
			}
			if (Input.GetMouseButtonUp(button))
			{
				// The button's up comes before the drag's end: a release handler still sees the drag.
				IT_Gesture.Button(button, false, pos);
				if (isDragging[i])
				{
					isDragging[i] = false;
					IT_Gesture.DragEnd(multi, new DragInfo(pos, pos - lastPos[i], button, multi ? 2 : 1));
				}
			}
		}

		Touch[] touches = Input.touches;
		foreach (Touch touch in touches)
		{
			if (touch.phase == TouchPhase.Began)
			{
				IT_Gesture.TouchEvent(true, touch);
			}
			else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
			{
				IT_Gesture.TouchEvent(false, touch);
			}
		}
		if (touches.Length >= 2)
		{
			float distance = Vector2.Distance(touches[0].position, touches[1].position);
			if (lastPinchDistance >= 0f && distance != lastPinchDistance)
			{
				IT_Gesture.Pinch(distance - lastPinchDistance);
			}
			lastPinchDistance = distance;
		}
		else
		{
			lastPinchDistance = -1f;
		}
	}
}
