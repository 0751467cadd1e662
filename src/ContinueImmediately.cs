using UnityEngine;

/// <summary>
/// This script loads a scene after a short delay.
/// </summary>
public class ContinueImmediately : MonoBehaviour {

	public string levelName;
	
	void Start () {
		// A 0.1 second delay lets this scene run its first frame before LoadLevel replaces it.
		Invoke("LoadLevel", 0.1f);
	}
	
	void LoadLevel() {
		Application.LoadLevel(levelName);
	}
}
