// Stand-in for the Unity engine: the frame clock (real time, advanced by EngineHost.Frame).
using System.Diagnostics;

namespace UnityEngine
{
	public sealed class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int captureFramerate { get; set; }
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

		internal const float maximumDeltaTime = 0.1f;
		internal static double Now => clock.Elapsed.TotalSeconds;

		/// <summary>
		/// captureFramerate is not read here. In Unity a nonzero value makes each frame step time
		/// by 1/captureFramerate, whatever real time has passed.
		/// </summary>
		internal static void Advance(float realDelta)
		{
			frameCount++;
			unscaledDeltaTime = realDelta;
			deltaTime = realDelta * timeScale;
			time += deltaTime;
		}
	}
}
