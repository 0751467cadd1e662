// Stand-in for the TTFText plugin: the scene object listing the embedded fonts.
using System.Collections.Generic;
using UnityEngine;

public class TTFTextFontStoreFont
{
	public string fontid;
}

public class TTFTextFontStore : MonoBehaviour
{
	public static TTFTextFontStore Instance { get; private set; }

	public List<TTFTextFontStoreFont> embeddedFonts = new List<TTFTextFontStoreFont>();

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
