// Stand-in for the Unity engine: GameObject (components, activation, lookups, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		string goName;
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal bool activeSelfFlag = true;
		internal bool dontDestroyOnLoad;
		internal bool isAsset;

		/// <summary>
		/// Here the tag is a plain field, so any string can be stored and CompareTag only compares
		/// text. Unity instead rejects a tag that is not defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any int is accepted here. Unity allows only layers 0 to 31.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, typeof(Transform)) { }

		public GameObject(string name, params Type[] components)
		{
			goName = name;
			bool hasTransform = false;
			foreach (Type t in components) if (typeof(Transform).IsAssignableFrom(t)) hasTransform = true;
			Transform tr = hasTransform ? (Transform)Activator.CreateInstance(Array.Find(components, t => typeof(Transform).IsAssignableFrom(t)), true) : new Transform();
			tr.gameObject = this;
			transformComponent = tr;
			this.components.Add(tr);
			Engine.Register(this);
			foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		internal override string GetName() => goName;
		internal override void SetName(string value) => goName = value;

		public GameObject gameObject => this;
		public Transform transform => transformComponent;

		public bool activeSelf => activeSelfFlag;

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed) return false;
				for (Transform t = transformComponent; t != null; t = t.parentTransform)
				{
					GameObject g = t.gameObject;
					if (!g.activeSelfFlag || g.isAsset) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			// A destroyed object silently ignores this call in this stub. Unity throws a
			// MissingReferenceException when a destroyed object is used.
			if (activeSelfFlag == value || destroyed) return;
			Engine.ChangeActivation(this, () => activeSelfFlag = value);
		}

		public bool CompareTag(string tag) => this.tag == tag;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in components)
				if (!c.destroyed && c is T t) results.Add(t);
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in transformComponent.children.ToArray())
			{
				c = child.gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(list, includeInactive);
			return list.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}

		internal void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components)
				if (!c.destroyed && c is T t) list.Add(t);
			foreach (Transform child in transformComponent.children.ToArray())
				child.gameObject.CollectInChildren(list, includeInactive);
		}

		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transformComponent; t != null; t = t.parentTransform)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			for (Transform t = transformComponent; t != null; t = t.parentTransform)
				any |= Engine.Deliver(t.gameObject, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);

		public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			List<GameObject> targets = new List<GameObject>();
			CollectActive(targets);
			bool any = false;
			foreach (GameObject g in targets) any |= Engine.Deliver(g, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		void CollectActive(List<GameObject> list)
		{
			if (!activeInHierarchy) return;
			list.Add(this);
			foreach (Transform child in transformComponent.children) child.gameObject.CollectActive(list);
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.LiveGameObjects())
			{
				if (go.goName != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
				Transform t = go.transformComponent;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0 && ok; i--)
				{
					t = t.parentTransform;
					ok = t != null && t.gameObject.goName == parts[i];
				}
				if (ok && rooted && t.parentTransform != null) ok = false;
				if (ok) return go;
			}
			return null;
		}
	}
}
