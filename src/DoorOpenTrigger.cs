/*
 * Plays the door root's named open animation when a Hero-tagged collider enters the trigger, and
 * its close animation when that collider leaves.
 */
using UnityEngine;

public class DoorOpenTrigger : MonoBehaviour
{
	public GameObject doorRoot;
	public string openAnimName;
	public string closeAnimName;
	private Animator _anim;

	void Awake()
	{
		_anim = doorRoot.GetComponent<Animator>();
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Hero")
		{
			_anim.Play(openAnimName);
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag == "Hero")
		{
			_anim.Play(closeAnimName);
		}
	}
}
