/*
 * Shows a randomly chosen localized line for a named category in an animated bubble. SaySomething
 * finds the category's keys and picks one. It resolves the key through LanguageManager and fills
 * placeholders from the social, shape and design singletons. It then sets the label and scales the
 * bubble in; Hide just deactivates it.
 */
using UnityEngine;
using System;
using SmartLocalization;

[Serializable]
public class SpeechKey {
	public string category;	
	public string[] keys;
}

public class SpeechBubble : MonoBehaviour {

	public GameObject speechBubbleObject;
	public UILabel speechLabel;

	public SpeechKey[] speechKeys;

	/// <summary>
	/// Linear search: the first entry with a matching category wins, and null is returned when none
	/// matches.
	/// </summary>
	private SpeechKey GetSpeechKeyByCategory(string category)
	{
		foreach (SpeechKey key in speechKeys)
		{
			if (key.category == category)
				return key;
		}
		return null;
	}
	public void SaySomething(string category, string stringArg = "")
	{
		string content = string.Empty;

		SpeechKey speech = GetSpeechKeyByCategory (category);
		if (speech != null) {
			// With int arguments the upper bound is excluded, so every index of keys can be
			// picked.
			string randomKey = speech.keys [UnityEngine.Random.Range (0, speech.keys.Length)];
			Debug.Log(LanguageManager.Instance.GetTextValue(randomKey));
			if (string.IsNullOrEmpty (LanguageManager.Instance.GetTextValue (randomKey))) {
				Debug.LogError ("Localization doesn't contain \"" + randomKey + "\"");
				return;
			}
				
			content = LanguageManager.Instance.GetTextValue (randomKey).Replace ("<arg>", SocialManager.Instance.m_sUsername);
			// Only the first of these placeholders found is replaced, while <arg> above is always
			// replaced with the username.
			if (content.Contains("<tok>"))
			{
				content = content.Replace("<tok>", ShapeExplorer.Instance.displayCard.dataModelMesh.cost.ToString());
			}
			else if (content.Contains("<cost>"))
			{
				content = content.Replace("<cost>", DesignManager.Instance.selectedDesign.cost.ToString());
			}
			else if (content.Contains("<string>"))
			{
                content = content.Replace("<string>", stringArg);
			}
			if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
				content = ArabicSupport.ArabicFixer.Fix (content, false, false);
		}

		speechLabel.text = content;
		// The scale is reset before the tween so the bubble grows from nothing; an unknown
		// category leaves content empty, which hides the bubble.
		speechBubbleObject.transform.localScale = Vector3.zero;
		if (content != string.Empty) {
			
			speechBubbleObject.SetActive (true);
			iTween.ScaleTo (speechBubbleObject, iTween.Hash (	"scale", Vector3.one, "time", 0.75f, 
			                                                  "easetype", "easeOutBack"));
		}
		else
			speechBubbleObject.SetActive (false);
	}
	public void Hide()
	{
		speechBubbleObject.SetActive (false);
	}
}
