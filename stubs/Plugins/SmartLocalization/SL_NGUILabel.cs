// Stand-in for the SmartLocalization NGUI bridge: sets the UILabel on this object to the text of localizedKey.
using System.Collections;
using ArabicSupport;
using SmartLocalization;
using UnityEngine;

public class SL_NGUILabel : MonoBehaviour
{
	public string localizedKey = "INSERT_KEY_HERE";

	void Start()
	{
		LanguageManager languageManager = LanguageManager.Instance;
		languageManager.OnChangeLanguage += OnChangeLanguage;
		OnChangeLanguage(languageManager);
	}

	void OnDestroy()
	{
		if (LanguageManager.HasInstance)
			LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
	}

	public IEnumerator RefreshLabel()
	{
		OnChangeLanguage(LanguageManager.Instance);
		yield break;
	}

	void OnChangeLanguage(LanguageManager languageManager)
	{
		UILabel label = GetComponent<UILabel>();
		if (label == null)
			return;
		string text = languageManager.GetTextValue(localizedKey);
		if (languageManager.CurrentlyLoadedCulture.languageCode == "fa-IR")
			text = ArabicFixer.Fix(text, false, false);
		label.text = text;
	}
}
