// Stand-in for the Unity engine: Debug logging (standard error, one line per message) and Application.logMessageReceived.
using System;
using System.Threading;

namespace UnityEngine
{
	public sealed class Debug
	{
		static readonly object gate = new object();
		[ThreadStatic] static bool raising;
		internal static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

		public static void Log(object message) => Write(LogType.Log, message);
		public static void Log(object message, Object context) => Write(LogType.Log, message);
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogError(object message, Object context) => Write(LogType.Error, message);
		public static void LogException(Exception exception)
		{
			string trace = exception.StackTrace ?? "";
			string[] frames = Array.FindAll(trace.Replace("\r", "").Split('\n', StringSplitOptions.RemoveEmptyEntries),
				f => !f.Contains("System.Reflection.") && !f.Contains("InvokeStub_"));
			string where = frames.Length == 0 ? "" : " |" + string.Join(" |", frames, 0, Math.Min(4, frames.Length));
			Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, trace, where);
		}

		public static void LogException(Exception exception, Object context) => LogException(exception);

		/// <summary>
		/// DrawLine and DrawRay draw nothing in this stub, while Unity draws them in the Scene
		/// view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

		static void Write(LogType type, object message)
		{
			// Only errors capture a stack trace for log listeners here, while Unity by default
			// passes one for plain logs and warnings as well.
			string trace = type == LogType.Error ? new System.Diagnostics.StackTrace(2, false).ToString() : "";
			Write(type, message == null ? "Null" : message.ToString(), trace, "");
		}

		static void Write(LogType type, string text, string stackTrace, string suffix)
		{
			lock (gate)
			{
				Console.Error.WriteLine("[" + type + "] " + text.Replace("\r", "").Replace("\n", "\\n") + suffix);
				Console.Error.Flush();
			}
			if (raising || Thread.CurrentThread.ManagedThreadId != mainThreadId) return;
			raising = true;
			try { Application.RaiseLog(text, stackTrace, type); }
			catch (Exception) { }
			finally { raising = false; }
		}
	}
}
