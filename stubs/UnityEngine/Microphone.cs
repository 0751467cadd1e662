// Stand-in for the Unity engine: microphone input (this machine has no recording devices).
namespace UnityEngine
{
	public static class Microphone
	{
		public static string[] devices => new string[0];
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) => null;
		public static void End(string deviceName) { }
		public static bool IsRecording(string deviceName) => false;
		public static int GetPosition(string deviceName) => 0;
	}
}
