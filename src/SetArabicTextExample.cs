/*
 * Shows the raw text in a GUIText next to ArabicFixer's output, with both fix options off.
 */
using UnityEngine;

public class SetArabicTextExample : MonoBehaviour {

	public string text;
	
	void Start () {
		GetComponent<GUIText>().text = "This sentence (wrong display):\n" + text + 
			"\n\nWill appear correctly as:\n" + ArabicSupport.ArabicFixer.Fix(text, false, false);
	}

	void Update () {
	
	}
}
