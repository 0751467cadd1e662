// Stand-in for the Unity engine: MonoBehaviour (coroutines, Invoke timers) and ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Coroutine and Invoke calls are handed to Engine for this behaviour; StartCoroutine by name
	/// finds the method by reflection, and when the method is missing or throws it logs an error
	/// and returns null.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, enabledState;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

		public Coroutine StartCoroutine(string methodName, object value)
		{
			System.Reflection.MethodInfo m = Engine.FindMessageMethod(GetType(), methodName, value);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
			IEnumerator routine;
			try { routine = m.Invoke(this, args) as IEnumerator; }
			catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.routine == routine);

		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);

		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.methodName == methodName);

		public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

		public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);

		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);

		public void CancelInvoke() => Engine.CancelInvokes(this, null);

		public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);

		public bool IsInvoking() => Engine.IsInvoking(this, null);

		public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);

		public static void print(object message) => Debug.Log(message);
	}

	public class ScriptableObject : Object { }
}
