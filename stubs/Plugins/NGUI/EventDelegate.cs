// Stand-in for NGUI: EventDelegate (callback or target + method name, with parameters).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;
		public Type expectedType = typeof(void);
		object mValue;
		internal bool hasValue;

		public Parameter() { }
		public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }
		public Parameter(object val) { value = val; }

		public object value
		{
			get
			{
				// Here a value set to null still counts as set and is returned; NGUI checks the
				// stored value for null instead, so a null there falls back to the object's field.
				if (hasValue) return mValue;
				if (obj != null && !string.IsNullOrEmpty(this.field))
				{
					Type t = obj.GetType();
					const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
					FieldInfo fi = t.GetField(this.field, flags);
					if (fi != null) return fi.GetValue(obj);
					PropertyInfo pi = t.GetProperty(this.field, flags);
					if (pi != null) return pi.GetValue(obj, null);
				}
				return obj;
			}
			set { mValue = value; hasValue = true; }
		}
	}

	MonoBehaviour mTarget;
	string mMethodName;
	Callback mCallback;
	MethodInfo mMethod;
	Parameter[] mParameters;
	bool mCached;

	public bool oneShot = false;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target { get { return mTarget; } set { Set(value, mMethodName); } }
	public string methodName { get { return mMethodName; } set { Set(mTarget, value); } }

	public Parameter[] parameters
	{
		get
		{
			Cache();
			return mParameters;
		}
	}

	public bool isValid
	{
		get
		{
			if (mCallback != null) return !(mCallback.Target is UnityEngine.Object o) || o != null;
			return mTarget != null && !string.IsNullOrEmpty(mMethodName);
		}
	}

	public void Set(Callback call)
	{
		Clear();
		if (call == null) return;
		mCallback = call;
		mTarget = call.Target as MonoBehaviour;
		mMethodName = call.Method.Name;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		Clear();
		mTarget = target;
		mMethodName = methodName;
	}

	void Clear()
	{
		mTarget = null;
		mMethodName = null;
		mCallback = null;
		mMethod = null;
		mParameters = null;
		mCached = false;
	}

	void Cache()
	{
		if (mCached) return;
		mCached = true;
		if (mCallback != null)
		{
			mParameters = new Parameter[0];
			return;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
			{
				if (m.Name == mMethodName) { mMethod = m; break; }
			}
		}
		if (mMethod == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			mParameters = new Parameter[0];
			return;
		}
		ParameterInfo[] info = mMethod.GetParameters();
		mParameters = new Parameter[info.Length];
		for (int i = 0; i < info.Length; ++i) mParameters[i] = new Parameter { expectedType = info[i].ParameterType };
	}

	public bool Execute()
	{
		if (mCallback != null)
		{
			if (!isValid) return false;
			mCallback();
			return true;
		}
		if (mTarget == null) return false;
		Cache();
		if (mMethod == null) return false;
		ParameterInfo[] info = mMethod.GetParameters();
		object[] args = new object[info.Length];
		for (int i = 0; i < info.Length; ++i)
		{
			Parameter p = i < mParameters.Length ? mParameters[i] : null;
			object v = p != null ? p.value : null;
			if (v == null && (p == null || !p.hasValue) && info[i].HasDefaultValue) v = info[i].DefaultValue;
			else if (v != null && !info[i].ParameterType.IsInstanceOfType(v) && v is IConvertible)
				v = Convert.ChangeType(v, info[i].ParameterType.IsEnum ? Enum.GetUnderlyingType(info[i].ParameterType) : info[i].ParameterType);
			args[i] = v;
		}
		try
		{
			mMethod.Invoke(mMethod.IsStatic ? null : mTarget, args);
		}
		catch (TargetInvocationException ex)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
		}
		return true;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback cb)
		{
			if (mCallback != null) return mCallback.Equals(cb);
			return ReferenceEquals(mTarget, cb.Target) && mMethodName == cb.Method.Name;
		}
		if (obj is EventDelegate del)
		{
			if (mCallback != null && del.mCallback != null) return mCallback.Equals(del.mCallback);
			return ReferenceEquals(mTarget, del.mTarget) && mMethodName == del.mMethodName;
		}
		return false;
	}

	public override int GetHashCode() { return mMethodName != null ? mMethodName.GetHashCode() : 0; }

	public override string ToString()
	{
		return mTarget != null ? mTarget.GetType().Name + "/" + mMethodName : mMethodName;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count;)
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				// This stub catches and logs every exception, in the editor as well; NGUI's list
				// Execute catches them only in builds and lets them propagate in the editor.
				try
				{
					del.Execute();
				}
				catch (Exception ex)
				{
					Debug.LogError(ex.ToString());
				}
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		foreach (EventDelegate del in list) if (del != null && del.isValid) return true;
		return false;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list) if (d != null && d.Equals(callback)) return d;
		EventDelegate del = new EventDelegate(callback) { oneShot = oneShot };
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev.oneShot); }

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate d in list) if (d != null && d.Equals(ev)) return;
		// This stub adds ev itself and overwrites its oneShot; NGUI adds a new EventDelegate
		// copying ev's target, method and parameters, leaving ev unchanged.
		ev.oneShot = oneShot;
		list.Add(ev);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
