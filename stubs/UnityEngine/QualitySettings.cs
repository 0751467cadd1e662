// Stand-in for the Unity engine: quality levels (Unity's default list); nothing is rendered with them.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_Level = 3;

		public static string[] names => (string[])s_Names.Clone();
		public static int antiAliasing { get; set; }
		public static int GetQualityLevel() => s_Level;
		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1); }
	}
}
