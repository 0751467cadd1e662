// Stand-in for the iTween plugin: a tween is a component on its target that moves, turns, scales, tints or interpolates a value over time.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// iTween's EaseType also has the Quint, Circ, Elastic and spring curves, which this stub
	/// leaves out, so giving one of those names as an "easetype" string makes Enum.Parse in Launch
	/// throw.
	/// </summary>
	public enum EaseType
	{
		linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart, easeInExpo, easeOutExpo, easeInOutExpo,
		easeInSine, easeOutSine, easeInOutSine, easeInBack, easeOutBack, easeInOutBack,
		easeInBounce, easeOutBounce, easeInOutBounce, punch
	}

	public enum LoopType { none, loop, pingPong }

	private enum Kind { Move, Rotate, Scale, Color, Value, PunchRotation, PunchScale, ShakePosition, ShakeRotation }

	private Kind kind;
	private Hashtable args;
	private float duration = 1f;
	private float delayLeft;
	private float elapsed;
	private EaseType ease = EaseType.easeOutExpo;
	private LoopType loop = LoopType.none;
	private bool isLocal;
	private bool started;
	private bool reverse;
	private Vector3 from, to, amount;
	private Vector3[] path;
	private Renderer[] renderers;
	private Color[] fromColors;
	private Color toColor;
	private object fromValue, toValue;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, Kind.Rotate, args); }
	public static void RotateTo(GameObject target, Vector3 rotation, float time) { Launch(target, Kind.Rotate, Hash("rotation", rotation, "time", time)); }
	public static void RotateBy(GameObject target, Hashtable args) { args["by"] = true; Launch(target, Kind.Rotate, args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args); }
	public static void ColorTo(GameObject target, Hashtable args) { Launch(target, Kind.Color, args); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }
	public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, Kind.PunchRotation, args); }
	public static void PunchRotation(GameObject target, Vector3 amount, float time) { Launch(target, Kind.PunchRotation, Hash("amount", amount, "time", time)); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, Kind.PunchScale, args); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, Kind.ShakePosition, args); }
	public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, Kind.ShakeRotation, args); }

	public static void Stop(GameObject target)
	{
		Stop(target, false);
	}

	public static void Stop(GameObject target, bool includeChildren)
	{
		if (target == null)
		{
			return;
		}
		foreach (iTween tween in includeChildren ? target.GetComponentsInChildren<iTween>() : target.GetComponents<iTween>())
		{
			tween.enabled = false;
			Destroy(tween);
		}
	}

	private static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		if (target == null)
		{
			return;
		}
		// A new tween replaces a running one of the same kind on the same object.
		foreach (iTween running in target.GetComponents<iTween>())
		{
			if (running.kind == kind && running.enabled)
			{
				running.enabled = false;
				Destroy(running);
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		// Only "time" sets the length here; iTween also accepts "speed" instead, which this stub
		// ignores.
		tween.duration = args.ContainsKey("time") ? ToFloat(args["time"]) : 1f;
		tween.delayLeft = args.ContainsKey("delay") ? ToFloat(args["delay"]) : 0f;
		tween.isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		if (kind == Kind.PunchRotation || kind == Kind.PunchScale || kind == Kind.ShakePosition || kind == Kind.ShakeRotation)
		{
			tween.ease = EaseType.linear;
		}
		if (args.ContainsKey("easetype"))
		{
			object e = args["easetype"];
			tween.ease = e is EaseType et ? et : (EaseType)Enum.Parse(typeof(EaseType), e.ToString(), true);
		}
		if (args.ContainsKey("looptype"))
		{
			object l = args["looptype"];
			tween.loop = l is LoopType lt ? lt : (LoopType)Enum.Parse(typeof(LoopType), l.ToString(), true);
		}
	}

	private static float ToFloat(object value)
	{
		return Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	// The vector under key (a Vector3 or a Transform's value), else start with any "x", "y", "z" replaced.
	private Vector3 ReadVector(string key, Vector3 start, Func<Transform, Vector3> fromTransform)
	{
		if (args.ContainsKey(key))
		{
			object v = args[key];
			if (v is Transform t)
			{
				return fromTransform(t);
			}
			return (Vector3)v;
		}
		if (args.ContainsKey("x")) start.x = ToFloat(args["x"]);
		if (args.ContainsKey("y")) start.y = ToFloat(args["y"]);
		if (args.ContainsKey("z")) start.z = ToFloat(args["z"]);
		return start;
	}

	private Vector3 Position
	{
		get { return isLocal ? transform.localPosition : transform.position; }
		set { if (isLocal) transform.localPosition = value; else transform.position = value; }
	}

	private Vector3 Euler
	{
		get { return isLocal ? transform.localEulerAngles : transform.eulerAngles; }
		set { if (isLocal) transform.localEulerAngles = value; else transform.eulerAngles = value; }
	}

	private void Begin()
	{
		switch (kind)
		{
			case Kind.Move:
				from = Position;
				// The path is followed for position only; iTween's "orienttopath" and "lookahead"
				// keys, which turn the object along the path, are ignored here.
				if (args.ContainsKey("path"))
				{
					object p = args["path"];
					Vector3[] nodes = p is Transform[] ts ? Array.ConvertAll(ts, t => t.position) : (Vector3[])p;
					bool moveToPath = !args.ContainsKey("movetopath") || (bool)args["movetopath"];
					if (nodes != null && nodes.Length > 0)
					{
						path = new Vector3[nodes.Length + (moveToPath ? 1 : 0)];
						if (moveToPath)
						{
							path[0] = from;
						}
						nodes.CopyTo(path, moveToPath ? 1 : 0);
					}
					to = path != null ? path[path.Length - 1] : from;
				}
				else
				{
					to = ReadVector("position", from, t => isLocal ? t.localPosition : t.position);
				}
				break;
			case Kind.Rotate:
				from = Euler;
				if (args.ContainsKey("by"))
				{
					to = from + ReadVector("amount", Vector3.zero, t => t.eulerAngles) * 360f;
				}
				else
				{
					Vector3 target = ReadVector("rotation", from, t => isLocal ? t.localEulerAngles : t.eulerAngles);
					to = from + new Vector3(Mathf.DeltaAngle(from.x, target.x), Mathf.DeltaAngle(from.y, target.y), Mathf.DeltaAngle(from.z, target.z));
				}
				break;
			case Kind.Scale:
				from = transform.localScale;
				to = ReadVector("scale", from, t => t.localScale);
				break;
			case Kind.Color:
				renderers = GetComponentsInChildren<Renderer>();
				fromColors = new Color[renderers.Length];
				for (int i = 0; i < renderers.Length; i++)
				{
					fromColors[i] = renderers[i].material != null ? renderers[i].material.color : Color.white;
				}
				// Only the "color" key is read here, and child renderers are always tinted;
				// iTween's separate "r", "g", "b", "a" keys and its "includechildren" switch are
				// ignored.
				toColor = args.ContainsKey("color") ? (Color)args["color"] : Color.white;
				break;
			case Kind.Value:
				fromValue = args["from"];
				toValue = args["to"];
				break;
			case Kind.PunchRotation:
			case Kind.ShakeRotation:
				from = Euler;
				amount = ReadVector("amount", Vector3.zero, t => t.eulerAngles);
				break;
			case Kind.PunchScale:
				from = transform.localScale;
				amount = ReadVector("amount", Vector3.zero, t => t.localScale);
				break;
			case Kind.ShakePosition:
				from = Position;
				amount = ReadVector("amount", Vector3.zero, t => t.position);
				break;
		}
	}

	private object Apply(float p, bool finished)
	{
		float e = Ease(ease, p);
		switch (kind)
		{
			case Kind.Move:
				Position = path != null ? PathPoint(path, e) : Vector3.LerpUnclamped(from, to, e);
				break;
			case Kind.Rotate:
				Euler = Vector3.LerpUnclamped(from, to, e);
				break;
			case Kind.Scale:
				transform.localScale = Vector3.LerpUnclamped(from, to, e);
				break;
			case Kind.Color:
				for (int i = 0; i < renderers.Length; i++)
				{
					if (renderers[i] != null && renderers[i].material != null)
					{
						renderers[i].material.color = Color.LerpUnclamped(fromColors[i], toColor, e);
					}
				}
				break;
			case Kind.Value:
				return Interpolate(fromValue, toValue, e);
			case Kind.PunchRotation:
				Euler = from + amount * Punch(p);
				break;
			case Kind.PunchScale:
				transform.localScale = from + amount * Punch(p);
				break;
			case Kind.ShakeRotation:
				Euler = finished ? from : from + Shake(amount, p);
				break;
			case Kind.ShakePosition:
				Position = finished ? from : from + Shake(amount, p);
				break;
		}
		return null;
	}

	private static object Interpolate(object a, object b, float t)
	{
		if (a is Color ca)
		{
			return Color.LerpUnclamped(ca, (Color)b, t);
		}
		if (a is Vector3 va)
		{
			return Vector3.LerpUnclamped(va, (Vector3)b, t);
		}
		if (a is Vector2 v2)
		{
			return v2 + ((Vector2)b - v2) * t;
		}
		if (a is Rect ra)
		{
			Rect rb = (Rect)b;
			return new Rect(Mathf.LerpUnclamped(ra.x, rb.x, t), Mathf.LerpUnclamped(ra.y, rb.y, t), Mathf.LerpUnclamped(ra.width, rb.width, t), Mathf.LerpUnclamped(ra.height, rb.height, t));
		}
		return Mathf.LerpUnclamped(ToFloat(a), ToFloat(b), t);
	}

	private static Vector3 Shake(Vector3 amount, float p)
	{
		float fade = 1f - p;
		return new Vector3(UnityEngine.Random.Range(-amount.x, amount.x), UnityEngine.Random.Range(-amount.y, amount.y), UnityEngine.Random.Range(-amount.z, amount.z)) * fade;
	}

	// A decaying swing that starts and ends at 0.
	private static float Punch(float p)
	{
		if (p <= 0f || p >= 1f)
		{
			return 0f;
		}
		const float period = 0.3f;
		return Mathf.Pow(2f, -10f * p) * Mathf.Sin(p * 2f * Mathf.PI / period);
	}

	// Catmull-Rom curve through the nodes, t from 0 (first node) to 1 (last).
	private static Vector3 PathPoint(Vector3[] nodes, float t)
	{
		int n = nodes.Length;
		if (n == 1)
		{
			return nodes[0];
		}
		float scaled = Mathf.Clamp(t, 0f, 1f) * (n - 1);
		int i = Mathf.Min((int)scaled, n - 2);
		float u = scaled - i;
		Vector3 p0 = i > 0 ? nodes[i - 1] : nodes[0] * 2f - nodes[1];
		Vector3 p1 = nodes[i];
		Vector3 p2 = nodes[i + 1];
		Vector3 p3 = i + 2 < n ? nodes[i + 2] : nodes[n - 1] * 2f - nodes[n - 2];
		return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
	}

	private void Callback(string key, object value)
	{
		if (!args.ContainsKey(key) || !(args[key] is string method))
		{
			return;
		}
		GameObject target = args.ContainsKey(key + "target") ? args[key + "target"] as GameObject : gameObject;
		if (target == null)
		{
			return;
		}
		object parameter = args.ContainsKey(key + "params") ? args[key + "params"] : value;
		if (parameter == null)
		{
			target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			target.SendMessage(method, parameter, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void Update()
	{
		if (args == null)
		{
			return;
		}
		if (delayLeft > 0f)
		{
			delayLeft -= Time.deltaTime;
			if (delayLeft > 0f)
			{
				return;
			}
		}
		if (!started)
		{
			started = true;
			Begin();
			Callback("onstart", null);
		}
		// Scaled Time.deltaTime is always used here; iTween's "ignoretimescale" key, which lets a
		// tween run while time is paused, has no effect.
		elapsed += Time.deltaTime;
		float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
		bool finished = t >= 1f;
		object value = Apply(reverse ? 1f - t : t, finished && loop == LoopType.none);
		Callback("onupdate", value);
		if (!finished)
		{
			return;
		}
		Callback("oncomplete", null);
		switch (loop)
		{
			case LoopType.none:
				enabled = false;
				Destroy(this);
				break;
			case LoopType.loop:
				elapsed = 0f;
				break;
			case LoopType.pingPong:
				elapsed = 0f;
				reverse = !reverse;
				break;
		}
	}

	private static float Ease(EaseType type, float t)
	{
		const float back = 1.70158f;
		switch (type)
		{
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return t * (2f - t);
			case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3f);
			case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * Mathf.Pow(1f - t, 3f);
			case EaseType.easeInQuart: return t * t * t * t;
			case EaseType.easeOutQuart: return 1f - Mathf.Pow(1f - t, 4f);
			case EaseType.easeInOutQuart: return t < 0.5f ? 8f * Mathf.Pow(t, 4f) : 1f - 8f * Mathf.Pow(1f - t, 4f);
			case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInOutExpo: return t < 0.5f ? Ease(EaseType.easeInExpo, 2f * t) * 0.5f : 0.5f + Ease(EaseType.easeOutExpo, 2f * t - 1f) * 0.5f;
			case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
			case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
			case EaseType.easeInOutSine: return 0.5f * (1f - Mathf.Cos(t * Mathf.PI));
			case EaseType.easeInBack: return t * t * ((back + 1f) * t - back);
			case EaseType.easeOutBack: { float u = t - 1f; return u * u * ((back + 1f) * u + back) + 1f; }
			case EaseType.easeInOutBack: return t < 0.5f ? Ease(EaseType.easeInBack, 2f * t) * 0.5f : 0.5f + Ease(EaseType.easeOutBack, 2f * t - 1f) * 0.5f;
			case EaseType.easeInBounce: return 1f - Ease(EaseType.easeOutBounce, 1f - t);
			case EaseType.easeOutBounce:
				if (t < 1f / 2.75f) return 7.5625f * t * t;
				if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
				if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
				t -= 2.625f / 2.75f;
				return 7.5625f * t * t + 0.984375f;
			case EaseType.easeInOutBounce: return t < 0.5f ? Ease(EaseType.easeInBounce, 2f * t) * 0.5f : 0.5f + Ease(EaseType.easeOutBounce, 2f * t - 1f) * 0.5f;
			case EaseType.punch: return Punch(t);
			default: return t;
		}
	}
}
