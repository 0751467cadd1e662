using System.Text;

public static class StringExtensions
{
	/// <summary>
	/// True when the text holds a letter of the Arabic script (Arabic, Persian, Urdu), including the
	/// presentation forms, so it needs reshaping before display.
	/// </summary>
	public static bool HasArabicCharacters(this string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}

		foreach (char c in text)
		{
			if ((c >= '\u0600' && c <= '\u06FF') || (c >= '\u0750' && c <= '\u077F') || (c >= '\u08A0' && c <= '\u08FF')
				|| (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Keeps only ASCII letters, digits and underscores, so the result is safe as a file or upload
	/// name: "My_Model (2)!" gives "My_Model2".
	/// </summary>
	public static string RemoveSpecialCharacters(this string text)
	{
		StringBuilder sb = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '_')
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}
}
