// Stand-in for the Unity engine: Input (keys, mouse buttons, mouse position, scroll wheel, touches), fed by EngineHost between frames.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public TouchPhase phase { get; set; }
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
	}

	public sealed class Input
	{
		internal enum Kind { Press, Release, Scroll, Text }

		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<(Kind kind, KeyCode key, float amount, string text)> queued = new List<(Kind, KeyCode, float, string)>();
		static readonly List<(Kind kind, KeyCode key, float amount, string text)> nextFrame = new List<(Kind, KeyCode, float, string)>();
		static Vector3 mouse, pendingMouse;
		static float scroll;
		static string typed = "";
		internal static Touch[] touchList = new Touch[0];

		public static Vector3 mousePosition => mouse;
		public static string inputString => typed;
		public static int touchCount => touchList.Length;
		public static Touch[] touches => (Touch[])touchList.Clone();

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

		/// <summary>
		/// Every axis except the scroll wheel reads 0 in this stub, including Unity's default axes
		/// such as Horizontal. An unknown axis name also gives 0 here, where Unity throws an
		/// ArgumentException.
		/// </summary>
		public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0f;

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
			mouse = pendingMouse;
			var events = queued.ToArray();
			queued.Clear();
			queued.AddRange(nextFrame);
			nextFrame.Clear();
			foreach (var e in events)
			{
				if (e.kind == Kind.Press && held.Add(e.key)) down.Add(e.key);
				else if (e.kind == Kind.Release && held.Remove(e.key)) up.Add(e.key);
				else if (e.kind == Kind.Scroll) scroll += e.amount;
				else if (e.kind == Kind.Text) typed += e.text;
			}
		}

		internal static void Reset()
		{
			held.Clear(); down.Clear(); up.Clear(); queued.Clear(); nextFrame.Clear();
			mouse = pendingMouse = Vector3.zero;
			scroll = 0f;
			typed = "";
			touchList = new Touch[0];
		}
	}
}
