/*
 * Turns off the chosen behaviour at start, falling back to the first MonoBehaviour on this object
 * when none is assigned, then turns it back on only when enableOnAndroid is set, and logs the
 * outcome.
 */
using UnityEngine;

public class EnableObjectByPlatform : MonoBehaviour {

	public MonoBehaviour target;

	public bool enableInEditor = true;
	public bool enableOnWindows = true;
	public bool enableOniOS = true;
	public bool enableOnAndroid = true;

	// Use this for initialization
	void Start () {
		if(target == null) {
			target = GetComponents<MonoBehaviour>()[0];
		}

		target.enabled = false;

		if(enableOnAndroid) {
			target.enabled = true;
		}

		Debug.Log("target " + target.name + " is " + (target.enabled ? "enabled" : "disabled"));
	}
}
