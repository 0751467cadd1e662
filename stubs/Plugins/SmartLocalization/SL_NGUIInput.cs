// Stand-in for the SmartLocalization NGUI bridge: keeps the typed text of a UIInput before right-to-left shaping.
using ArabicSupport;
using UnityEngine;

public class SL_NGUIInput : MonoBehaviour
{
	string rawText;

	// The UIInput's own value, unless it shows the shaped form of the raw text set here.
	public string textBeforeFixes
	{
		get
		{
			UIInput input = GetComponent<UIInput>();
			if (input == null)
				return rawText;
			string shown = input.value;
			if (rawText != null && (shown == rawText || shown == ArabicFixer.Fix(rawText, false, false)))
				return rawText;
			return shown;
		}
		set { rawText = value; }
	}

	public static bool HasArabicCharacters(string text)
	{
		if (string.IsNullOrEmpty(text))
			return false;
		foreach (char c in text)
			if ((c >= '\u0600' && c <= '\u06FF') || (c >= '\u0750' && c <= '\u077F') || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
				return true;
		return false;
	}
}
