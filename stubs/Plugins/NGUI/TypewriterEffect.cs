// Stand-in for NGUI: TypewriterEffect (holder; the label's text is shown whole).
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
	public int charsPerSecond = 20;

	public void ResetToBeginning() { }
}
