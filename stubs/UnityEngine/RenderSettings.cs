// Stand-in for the Unity engine: scene render settings (values only).
namespace UnityEngine
{
	public static class RenderSettings
	{
		public static float ambientIntensity { get; set; } = 1f;
	}
}
