// Stand-in for the Unity engine: Input (keys, mouse, axes, touches), fed by EngineHost between frames.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public sealed class Input
	{
		internal enum Kind { Press, Release, Scroll, Text }

		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<(Kind kind, KeyCode key, float amount, string text)> queued = new List<(Kind, KeyCode, float, string)>();
		static readonly List<(Kind kind, KeyCode key, float amount, string text)> nextFrame = new List<(Kind, KeyCode, float, string)>();
		static Vector3 mouse, pendingMouse, lastMouse;
		static float scroll;
		static string typed = "";
		internal static Touch[] touchList = new Touch[0];

		public static Vector3 mousePosition => mouse;
		public static bool anyKey => held.Count > 0;
		public static bool anyKeyDown => down.Count > 0;
		public static string inputString => typed;
		public static int touchCount => touchList.Length;
		public static Touch[] touches => (Touch[])touchList.Clone();
		public static Touch GetTouch(int index) => touchList[index];
		public static bool touchSupported => false;
		public static bool mousePresent => true;
		public static bool multiTouchEnabled { get; set; }
		public static bool imeIsSelected => false;
		public static string compositionString => "";

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetKey(string name) => GetKey(KeyFromName(name));
		public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
		public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Mouse ScrollWheel": return scroll;
				case "Mouse X": return (mouse.x - lastMouse.x) * 0.1f;
				case "Mouse Y": return (mouse.y - lastMouse.y) * 0.1f;
				case "Horizontal": return (held.Contains(KeyCode.RightArrow) ? 1f : 0f) - (held.Contains(KeyCode.LeftArrow) ? 1f : 0f);
				case "Vertical": return (held.Contains(KeyCode.UpArrow) ? 1f : 0f) - (held.Contains(KeyCode.DownArrow) ? 1f : 0f);
				default: return 0f;
			}
		}

		public static float GetAxisRaw(string axisName) => GetAxis(axisName);

		static KeyCode KeyFromName(string name)
		{
			switch (name)
			{
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left alt": return KeyCode.LeftAlt;
				case "right alt": return KeyCode.RightAlt;
				case "return": case "enter": return KeyCode.Return;
				case "escape": return KeyCode.Escape;
				case "backspace": return KeyCode.Backspace;
				case "delete": return KeyCode.Delete;
				case "tab": return KeyCode.Tab;
				case "space": return KeyCode.Space;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
			}
			return System.Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
		}

		// ----- host side -----

		internal static void Queue(Kind kind, KeyCode key, float amount = 0f, string text = null) => queued.Add((kind, key, amount, text));
		internal static void QueueNextFrame(Kind kind, KeyCode key) => nextFrame.Add((kind, key, 0f, null));
		internal static void MoveMouse(Vector3 position) => pendingMouse = position;

		internal static void BeginFrame()
		{
			down.Clear();
			up.Clear();
			scroll = 0f;
			typed = "";
			lastMouse = mouse;
			mouse = pendingMouse;
			var events = queued.ToArray();
			queued.Clear();
			queued.AddRange(nextFrame);
			nextFrame.Clear();
			foreach (var e in events)
			{
				switch (e.kind)
				{
					case Kind.Press:
						if (held.Add(e.key)) down.Add(e.key);
						break;
					case Kind.Release:
						if (held.Remove(e.key)) up.Add(e.key);
						break;
					case Kind.Scroll:
						scroll += e.amount;
						break;
					case Kind.Text:
						typed += e.text;
						break;
				}
			}
		}

		internal static void Reset()
		{
			held.Clear(); down.Clear(); up.Clear(); queued.Clear(); nextFrame.Clear();
			mouse = pendingMouse = lastMouse = Vector3.zero;
			scroll = 0f;
			typed = "";
			touchList = new Touch[0];
		}
	}
}
