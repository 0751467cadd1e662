// Stand-in for the Unity engine: immediate-mode GUI (no drawing; text sizes are estimated).
namespace UnityEngine
{
	public static class GUI
	{
		static GUISkin s_Skin;

		public static GUISkin skin
		{
			get { return s_Skin != null ? s_Skin : (s_Skin = new GUISkin()); }
			set { s_Skin = value; }
		}

		public static void Label(Rect position, string text) { }
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle label = new GUIStyle();
	}

	public class GUIStyle
	{
		public int fontSize;

		// about half an em per character and one line of text
		public Vector2 CalcSize(GUIContent content)
		{
			int size = fontSize > 0 ? fontSize : 12;
			string t = content != null && content.text != null ? content.text : "";
			return new Vector2(t.Length * size * 0.5f, size * 1.2f);
		}
	}

	public class GUIContent
	{
		public string text;

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
	}
}
