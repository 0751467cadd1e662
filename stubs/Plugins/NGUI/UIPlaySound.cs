// Stand-in for NGUI: UIPlaySound (holder; there is no audio).
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;
	public float volume = 1f;
}
