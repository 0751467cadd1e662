// Stand-in for the Unity engine: asset bundle holders (no bundle files are read).
namespace UnityEngine
{
	public class AssetBundle : Object
	{
	}

	public class AssetBundleManifest : Object
	{
	}

	public class AnimationCurve
	{
	}
}
