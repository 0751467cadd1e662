// Stand-in for the Unity engine: base Object (identity, destroyed-is-null, Destroy, Find, Instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Base object whose destroyed flag makes ==, the bool conversion and Equals treat it as null;
	/// destroying, finding and cloning go to Engine.
	/// </summary>
	public class Object
	{
		static int nextId;
		int instanceId = ++nextId;
		string objectName = "";
		internal bool destroyed;

		public string name
		{
			get => GetName();
			set => SetName(value);
		}

		internal virtual string GetName() => objectName;
		internal virtual void SetName(string value) => objectName = value;

		public int GetInstanceID() => instanceId;

		public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
		public override int GetHashCode() => instanceId;
		public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

		public static implicit operator bool(Object o) => !IsNull(o);

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			// Other types are flagged at once and t is ignored, whereas Unity delays every
			// destruction until after the current update loop.
			if (obj is GameObject || obj is Component) Engine.ScheduleDestroy(obj, t);
			else obj.destroyed = true;
		}

		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy assets unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.LiveGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				else foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}

		public static Object Instantiate(Object original) => Engine.Clone(original, null, null, null);

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, position, rotation, null);

		public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, null, null, parent);

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, null);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, position, rotation, null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, null, null, parent);

		internal Object ShallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = ++nextId;
			return copy;
		}
	}
}
