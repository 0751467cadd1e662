// Stand-in for the Crosstales BadWord Filter: finds and masks whole words from a list, ignoring case.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Crosstales.BadWord
{
	public class BadWordFilter
	{
		readonly Regex pattern;
		public char ReplaceCharacter;

		public BadWordFilter(IEnumerable<string> words, char replaceCharacter = '*')
		{
			ReplaceCharacter = replaceCharacter;
			string[] clean = words.Where(w => !string.IsNullOrWhiteSpace(w)).Select(w => Regex.Escape(w.Trim())).Distinct().OrderByDescending(w => w.Length).ToArray();
			if (clean.Length > 0)
				pattern = new Regex(@"(?<![\w])(" + string.Join("|", clean) + @")(?![\w])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		public List<string> GetAll(string text)
		{
			List<string> found = new List<string>();
			if (pattern != null && !string.IsNullOrEmpty(text))
				foreach (Match match in pattern.Matches(text))
					if (!found.Contains(match.Value))
						found.Add(match.Value);
			return found;
		}

		public string ReplaceAll(string text)
		{
			if (pattern == null || string.IsNullOrEmpty(text))
				return text;
			return pattern.Replace(text, m => new string(ReplaceCharacter, m.Length));
		}
	}
}
