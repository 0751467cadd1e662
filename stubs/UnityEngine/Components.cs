// Stand-in for the Unity engine: lights, particles, animation, audio, text components (plain holders; nothing is drawn or played).
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public float duration { get; set; } = 5f;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public Vector3 startRotation3D { get; set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public class Animator : Behaviour
	{
		public string currentState { get; private set; }

		public void Play(string stateName) => currentState = stateName;
	}

	public class Animation : Behaviour
	{
		public string clipName { get; private set; }

		/// <summary>
		/// Both Play overloads always return true here, while Unity returns false when there is no
		/// clip that can be played.
		/// </summary>
		public bool Play() { clipName = clipName ?? ""; return true; }
		public bool Play(string animation) { clipName = animation; return true; }
	}

	public class AudioBehaviour : Behaviour { }

	public class AudioSource : AudioBehaviour { }

	public class GUIElement : Behaviour { }

	public class GUIText : GUIElement
	{
		public string text { get; set; } = "";
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}
}
