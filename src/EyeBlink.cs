/*
 * Empty component with no start or per-frame behaviour.
 */
using UnityEngine;

public class EyeBlink : MonoBehaviour
{
	void Start()
	{

	}

	void Update()
	{

	}
}
