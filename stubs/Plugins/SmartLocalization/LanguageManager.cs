// Stand-in for the SmartLocalization plugin: LanguageManager, reading plain key=value files from Resources/Localization.
using System.Collections.Generic;
using UnityEngine;

namespace SmartLocalization
{
	public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

	public class LanguageManager : MonoBehaviour
	{
		public const string DefaultLanguage = "en-GB";

		static readonly SmartCultureInfo[] cultures =
		{
			new SmartCultureInfo("en-GB", "English (United Kingdom)", "English (United Kingdom)"),
			new SmartCultureInfo("en-US", "English (United States)", "English (United States)"),
			new SmartCultureInfo("zh-CHS", "Chinese (Simplified)", "中文(简体)"),
			new SmartCultureInfo("zh-HK", "Chinese (Traditional)", "中文(繁體)"),
			new SmartCultureInfo("ja-JP", "Japanese", "日本語"),
			new SmartCultureInfo("ko-KR", "Korean", "한국어"),
			new SmartCultureInfo("fa-IR", "Persian", "فارسی"),
		};

		static LanguageManager instance;

		readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		public event ChangeLanguageEventHandler OnChangeLanguage;

		public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

		public static LanguageManager Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject("LanguageManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<LanguageManager>();
					instance.Load(FindCulture(DefaultLanguage));
				}
				return instance;
			}
		}

		public static bool HasInstance
		{
			get { return instance != null; }
		}

		void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}

		public string GetTextValue(string key)
		{
			string value;
			if (key != null && texts.TryGetValue(key, out value) && value.Length > 0)
				return value;
			return key;
		}

		public bool IsLanguageSupported(string languageCode)
		{
			return FindCulture(languageCode) != null && HasFile(languageCode);
		}

		public bool IsLanguageSupported(SmartCultureInfo cultureInfo)
		{
			return cultureInfo != null && IsLanguageSupported(cultureInfo.languageCode);
		}

		public SmartCultureInfo GetSupportedSystemLanguage()
		{
			string code;
			switch (Application.systemLanguage)
			{
				case SystemLanguage.English: code = "en-GB"; break;
				case SystemLanguage.Chinese:
				case SystemLanguage.ChineseSimplified: code = "zh-CHS"; break;
				case SystemLanguage.ChineseTraditional: code = "zh-HK"; break;
				case SystemLanguage.Japanese: code = "ja-JP"; break;
				case SystemLanguage.Korean: code = "ko-KR"; break;
				default: return null;
			}
			return IsLanguageSupported(code) ? FindCulture(code) : null;
		}

		public void ChangeLanguage(SmartCultureInfo cultureInfo)
		{
			ChangeLanguage(cultureInfo != null ? cultureInfo.languageCode : null);
		}

		public void ChangeLanguage(string languageCode)
		{
			if (!IsLanguageSupported(languageCode))
			{
				Debug.LogError("LanguageManager: language not supported: " + languageCode);
				return;
			}
			Load(FindCulture(languageCode));
			if (OnChangeLanguage != null)
				OnChangeLanguage(this);
		}

		void Load(SmartCultureInfo culture)
		{
			texts.Clear();
			// The language's own file wins; the neutral file (e.g. "en" for "en-GB") fills the rest.
			Read(culture.languageCode);
			int dash = culture.languageCode.IndexOf('-');
			if (dash > 0)
				Read(culture.languageCode.Substring(0, dash));
			CurrentlyLoadedCulture = culture;
		}

		void Read(string fileName)
		{
			TextAsset asset = Resources.Load<TextAsset>("Localization/" + fileName);
			if (asset == null)
				return;
			string content = System.Text.Encoding.UTF8.GetString(asset.bytes).TrimStart('\uFEFF');
			foreach (string rawLine in content.Split('\n'))
			{
				string line = rawLine.TrimEnd('\r');
				int eq = line.IndexOf('=');
				if (line.StartsWith("#") || eq <= 0)
					continue;
				string key = line.Substring(0, eq).Trim();
				if (!texts.ContainsKey(key))
					texts[key] = line.Substring(eq + 1).Replace("\\n", "\n");
			}
		}

		static bool HasFile(string languageCode)
		{
			if (Resources.Load<TextAsset>("Localization/" + languageCode) != null)
				return true;
			int dash = languageCode.IndexOf('-');
			return dash > 0 && Resources.Load<TextAsset>("Localization/" + languageCode.Substring(0, dash)) != null;
		}

		static SmartCultureInfo FindCulture(string languageCode)
		{
			foreach (SmartCultureInfo culture in cultures)
				if (culture.languageCode == languageCode)
					return culture;
			return null;
		}
	}
}
