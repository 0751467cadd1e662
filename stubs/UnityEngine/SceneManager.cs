// Stand-in for the Unity engine: SceneManagement (scenes are EngineHost's registered builders).
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal string sceneName;
		public string name => sceneName;
	}

	public class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => EngineHost.LoadScene(sceneName, mode == LoadSceneMode.Additive);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => EngineHost.LoadSceneAsync(sceneName, mode == LoadSceneMode.Additive);
		/// <summary>
		/// Only the name is set. Unity's Scene also has a path and a buildIndex.
		/// </summary>
		public static Scene GetActiveScene() => new Scene { sceneName = EngineHost.activeScene };
	}
}
