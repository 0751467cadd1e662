// Stand-in for the Unity engine: what a coroutine can yield (waits, coroutines, async operations).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Coroutine parent;
		internal IEnumerator routine;
		internal string methodName;
		internal object wait;
		internal int waitFrame;
		internal bool waitInEndPhase;
		internal float resumeTime;
		internal bool done;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal float progressValue;

		public bool isDone => done;
		public float progress => done ? 1f : progressValue;
	}
}
