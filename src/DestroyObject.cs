/*
 * Destroys whatever object is assigned to target when DestroyTarget runs.
 */
using UnityEngine;

public class DestroyObject : MonoBehaviour {
	public GameObject target;
	
	public DestroyObject () {}
	
	public void DestroyTarget () {
		Destroy(target);
	}
}
