// Stand-in for Unity's Standard Assets image effects: camera components holding their settings (there is no renderer).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
		public Shader blurShader;
		public float blurSpread = 0.6f;
		public int iterations = 3;
	}

	public class DepthOfField : MonoBehaviour
	{
		public Transform focalTransform;
	}

	public class BloomOptimized : MonoBehaviour
	{
	}

	public class ScreenSpaceAmbientOcclusion : MonoBehaviour
	{
	}

	public class VignetteAndChromaticAberration : MonoBehaviour
	{
	}
}
