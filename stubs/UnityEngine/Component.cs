// Stand-in for the Unity engine: Component and Behaviour (a component's view of its GameObject, enabled flag).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get => owner;
			internal set => owner = value;
		}

		public Transform transform => owner?.transformComponent;

		internal override string GetName() => owner != null ? owner.name : "";
		internal override void SetName(string value) { if (owner != null) owner.name = value; }

		public string tag
		{
			get => owner.tag;
			set => owner.tag = value;
		}

		public bool CompareTag(string tag) => owner.tag == tag;

		// Engine hooks for the built-in components (cameras, colliders).
		internal virtual void OnAttach() { }
		internal virtual void OnDetach() { }

		/// <summary>
		/// Unity's Component also offers TryGetComponent and GetComponentsInParent, which this stub
		/// lacks.
		/// </summary>
		public T GetComponent<T>() => owner.GetComponent<T>();
		public Component GetComponent(Type type) => owner.GetComponent(type);
		public Component GetComponent(string type) => owner.GetComponent(type);
		public T[] GetComponents<T>() => owner.GetComponents<T>();
		public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
		public Component[] GetComponents(Type type) => owner.GetComponents(type);
		public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type) => owner.GetComponentInChildren(type);
		public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => owner.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
		public Component GetComponentInParent(Type type) => owner.GetComponentInParent(type);

		public void SendMessage(string methodName) => owner.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessageUpwards(methodName, value, options);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => owner.SendMessageUpwards(methodName, options);
		public void BroadcastMessage(string methodName) => owner.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object parameter) => owner.BroadcastMessage(methodName, parameter);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => owner.BroadcastMessage(methodName, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => owner.BroadcastMessage(methodName, parameter, options);
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get => enabledFlag;
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (this is MonoBehaviour mb && !destroyed) Engine.EnabledChanged(mb);
			}
		}

		public bool isActiveAndEnabled => enabledFlag && owner != null && owner.activeInHierarchy;
	}
}
