/*
 * Asks the IsoWorld singleton to change maps from one object to another when a Hero-tagged
 * collider enters this trigger.
 */
using UnityEngine;

public class AvatarWarper : MonoBehaviour
{
	public GameObject from;
	public GameObject to;

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Hero")
		{
			IsoWorld.Instance.ChangeMap(from, to);
		}
	}
}
