/*
 * Empty component: its Start and Update do nothing.
 */
using UnityEngine;

public class ComposeScene : MonoBehaviour {
	
	void Start () {
	}

    void Update () {
    }
}
