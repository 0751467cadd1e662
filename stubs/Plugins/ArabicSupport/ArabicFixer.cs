// Stand-in for the ArabicSupport plugin: shapes Arabic/Persian letters into presentation forms and orders the line for left-to-right display.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
	public static class ArabicFixer
	{
		// Letter -> { isolated, final, initial, medial }; letters that never join to the next one have only the first two.
		static readonly Dictionary<char, char[]> forms = new Dictionary<char, char[]>
		{
			{ '\u0621', new[] { '\uFE80' } },
			{ '\u0622', new[] { '\uFE81', '\uFE82' } },
			{ '\u0623', new[] { '\uFE83', '\uFE84' } },
			{ '\u0624', new[] { '\uFE85', '\uFE86' } },
			{ '\u0625', new[] { '\uFE87', '\uFE88' } },
			{ '\u0626', new[] { '\uFE89', '\uFE8A', '\uFE8B', '\uFE8C' } },
			{ '\u0627', new[] { '\uFE8D', '\uFE8E' } },
			{ '\u0628', new[] { '\uFE8F', '\uFE90', '\uFE91', '\uFE92' } },
			{ '\u0629', new[] { '\uFE93', '\uFE94' } },
			{ '\u062A', new[] { '\uFE95', '\uFE96', '\uFE97', '\uFE98' } },
			{ '\u062B', new[] { '\uFE99', '\uFE9A', '\uFE9B', '\uFE9C' } },
			{ '\u062C', new[] { '\uFE9D', '\uFE9E', '\uFE9F', '\uFEA0' } },
			{ '\u062D', new[] { '\uFEA1', '\uFEA2', '\uFEA3', '\uFEA4' } },
			{ '\u062E', new[] { '\uFEA5', '\uFEA6', '\uFEA7', '\uFEA8' } },
			{ '\u062F', new[] { '\uFEA9', '\uFEAA' } },
			{ '\u0630', new[] { '\uFEAB', '\uFEAC' } },
			{ '\u0631', new[] { '\uFEAD', '\uFEAE' } },
			{ '\u0632', new[] { '\uFEAF', '\uFEB0' } },
			{ '\u0633', new[] { '\uFEB1', '\uFEB2', '\uFEB3', '\uFEB4' } },
			{ '\u0634', new[] { '\uFEB5', '\uFEB6', '\uFEB7', '\uFEB8' } },
			{ '\u0635', new[] { '\uFEB9', '\uFEBA', '\uFEBB', '\uFEBC' } },
			{ '\u0636', new[] { '\uFEBD', '\uFEBE', '\uFEBF', '\uFEC0' } },
			{ '\u0637', new[] { '\uFEC1', '\uFEC2', '\uFEC3', '\uFEC4' } },
			{ '\u0638', new[] { '\uFEC5', '\uFEC6', '\uFEC7', '\uFEC8' } },
			{ '\u0639', new[] { '\uFEC9', '\uFECA', '\uFECB', '\uFECC' } },
			{ '\u063A', new[] { '\uFECD', '\uFECE', '\uFECF', '\uFED0' } },
			{ '\u0641', new[] { '\uFED1', '\uFED2', '\uFED3', '\uFED4' } },
			{ '\u0642', new[] { '\uFED5', '\uFED6', '\uFED7', '\uFED8' } },
			{ '\u0643', new[] { '\uFED9', '\uFEDA', '\uFEDB', '\uFEDC' } },
			{ '\u0644', new[] { '\uFEDD', '\uFEDE', '\uFEDF', '\uFEE0' } },
			{ '\u0645', new[] { '\uFEE1', '\uFEE2', '\uFEE3', '\uFEE4' } },
			{ '\u0646', new[] { '\uFEE5', '\uFEE6', '\uFEE7', '\uFEE8' } },
			{ '\u0647', new[] { '\uFEE9', '\uFEEA', '\uFEEB', '\uFEEC' } },
			{ '\u0648', new[] { '\uFEED', '\uFEEE' } },
			{ '\u0649', new[] { '\uFEEF', '\uFEF0' } },
			{ '\u064A', new[] { '\uFEF1', '\uFEF2', '\uFEF3', '\uFEF4' } },
			{ '\u067E', new[] { '\uFB56', '\uFB57', '\uFB58', '\uFB59' } },
			{ '\u0686', new[] { '\uFB7A', '\uFB7B', '\uFB7C', '\uFB7D' } },
			{ '\u0698', new[] { '\uFB8A', '\uFB8B' } },
			{ '\u06A9', new[] { '\uFB8E', '\uFB8F', '\uFB90', '\uFB91' } },
			{ '\u06AF', new[] { '\uFB92', '\uFB93', '\uFB94', '\uFB95' } },
			{ '\u06CC', new[] { '\uFBFC', '\uFBFD', '\uFBFE', '\uFBFF' } },
		};

		// Alef variant -> lam-alef ligature { isolated, final }.
		static readonly Dictionary<char, char[]> lamAlef = new Dictionary<char, char[]>
		{
			{ '\u0622', new[] { '\uFEF5', '\uFEF6' } },
			{ '\u0623', new[] { '\uFEF7', '\uFEF8' } },
			{ '\u0625', new[] { '\uFEF9', '\uFEFA' } },
			{ '\u0627', new[] { '\uFEFB', '\uFEFC' } },
		};

		const char Lam = '\u0644';
		const char Tatweel = '\u0640';

		public static string Fix(string str)
		{
			return Fix(str, false, false);
		}

		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			if (string.IsNullOrEmpty(str) || !HasArabicLetter(str))
				return str;
			string[] lines = str.Split('\n');
			for (int i = 0; i < lines.Length; i++)
				lines[i] = Reorder(Shape(lines[i], showTashkeel, useHinduNumbers));
			return string.Join("\n", lines);
		}

		static bool HasArabicLetter(string str)
		{
			foreach (char c in str)
				if (forms.ContainsKey(c))
					return true;
			return false;
		}

		static bool IsTashkeel(char c)
		{
			return (c >= '\u064B' && c <= '\u0652') || c == '\u0670';
		}

		static bool JoinsNext(char c)
		{
			char[] f;
			return c == Tatweel || (forms.TryGetValue(c, out f) && f.Length == 4);
		}

		static bool JoinsPrevious(char c)
		{
			char[] f;
			return c == Tatweel || (forms.TryGetValue(c, out f) && f.Length >= 2);
		}

		static string Shape(string line, bool showTashkeel, bool useHinduNumbers)
		{
			List<char> chars = new List<char>(line.Length);
			foreach (char c in line)
			{
				if (IsTashkeel(c) && !showTashkeel)
					continue;
				chars.Add(useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
			}

			StringBuilder shaped = new StringBuilder(chars.Count);
			char previous = ' ';
			for (int i = 0; i < chars.Count; i++)
			{
				char c = chars[i];
				if (IsTashkeel(c))
				{
					shaped.Append(c);
					continue;
				}
				int nextIndex = NextLetterIndex(chars, i);
				char next = nextIndex < 0 ? ' ' : chars[nextIndex];
				bool joinPrevious = JoinsNext(previous);
				char[] ligature;
				if (c == Lam && lamAlef.TryGetValue(next, out ligature))
				{
					shaped.Append(ligature[joinPrevious ? 1 : 0]);
					for (int k = i + 1; k < nextIndex; k++)
						shaped.Append(chars[k]);
					i = nextIndex;
					previous = next;
					continue;
				}
				char[] f;
				if (forms.TryGetValue(c, out f))
				{
					bool joinNext = f.Length == 4 && JoinsPrevious(next);
					int form = f.Length == 1 ? 0 : joinPrevious ? (joinNext ? 3 : 1) : (joinNext ? 2 : 0);
					shaped.Append(f[form]);
				}
				else
				{
					shaped.Append(c);
				}
				previous = c;
			}
			return shaped.ToString();
		}

		static int NextLetterIndex(List<char> chars, int i)
		{
			for (int k = i + 1; k < chars.Count; k++)
				if (!IsTashkeel(chars[k]))
					return k;
			return -1;
		}

		static bool IsLeftToRight(char c)
		{
			return char.IsLetterOrDigit(c) && !(c >= '\u0600' && c <= '\u06FF' && !(c >= '\u0660' && c <= '\u0669') && !(c >= '\u06F0' && c <= '\u06F9'))
				&& !(c >= '\uFB50' && c <= '\uFDFF') && !(c >= '\uFE70' && c <= '\uFEFF');
		}

		// Reverses the line, keeping runs of left-to-right text (Latin words, numbers) in reading order.
		static string Reorder(string line)
		{
			List<string> segments = new List<string>();
			int i = 0;
			while (i < line.Length)
			{
				if (IsLeftToRight(line[i]))
				{
					int end = i;
					for (int k = i + 1; k < line.Length; k++)
					{
						if (IsLeftToRight(line[k]))
							end = k;
						else if (!IsNeutral(line[k]))
							break;
					}
					segments.Add(line.Substring(i, end - i + 1));
					i = end + 1;
				}
				else
				{
					segments.Add(Mirror(line[i]).ToString());
					i++;
				}
			}
			segments.Reverse();
			return string.Concat(segments);
		}

		static bool IsNeutral(char c)
		{
			return c == ' ' || c == '.' || c == ',' || c == ':' || c == '-' || c == '/' || c == '_' || c == '\'';
		}

		static char Mirror(char c)
		{
			switch (c)
			{
				case '(': return ')';
				case ')': return '(';
				case '[': return ']';
				case ']': return '[';
				case '{': return '}';
				case '}': return '{';
				case '<': return '>';
				case '>': return '<';
				default: return c;
			}
		}
	}
}
