using System.Globalization;
using System.Text;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// The pieces the find window's pattern menus insert, and the conversions of the Find what
	/// and Replace with texts into .NET regular expression and replacement patterns.
	/// </summary>
	public static class PatternBuilder
	{
		/// <summary>
		/// Indexed by the Tag of the pattern menu items: wildcard pieces (0, 2, 3, 18), regular
		/// expression pieces, and the closing strings that wrap a selection (6, 7, 8 close what
		/// 19, 16/17/18 and 20 open).
		/// </summary>
		public static readonly string[] RegexStrings = new string[]
		{
			"*",				// 0  wildcard: any characters
			".",				// 1  any single character
			"?",				// 2  wildcard: any single character
			"#",				// 3  wildcard: any single digit
			"^",				// 4  beginning of line
			@"\b(?=\w)",		// 5  beginning of word
			")",				// 6  closes a group
			"]",				// 7  closes a set
			")",				// 8  closes a tagged expression
			"$",				// 9  end of line
			@"\b(?<=\w)",		// 10 end of word
			@"\",				// 11 escape
			@"\b[A-Za-z_]\w*\b",	// 12 identifier
			@"\d+",				// 13 integer
			@"\n",				// 14 line break
			"+",				// 15 one or more
			"[",				// 16 any one character in the set
			"[^",				// 17 any one character not in the set
			"[!",				// 18 wildcard: any one character not in the set
			"(?:",				// 19 opens a group
			"(",				// 20 opens a tagged expression
			"|",				// 21 or
			"\"[^\"]*\"",		// 22 quoted string
			@"[ \t]",			// 23 space or tab
			"*"					// 24 zero or more
		};

		/// <summary>
		/// The .NET pattern for the Find what text typed as a regular expression, with the number
		/// of its tagged (capturing) expressions, which Replace with refers to as \1, \2 ...
		/// </summary>
		public static string MakeRegexPattern(string text, out int taggedExpCount)
		{
			taggedExpCount = 0;
			if (string.IsNullOrEmpty(text))
				return string.Empty;
			bool inSet = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\')
					i++;
				else if (inSet)
					inSet = c != ']';
				else if (c == '[')
					inSet = true;
				else if (c == '(')
				{
					// "(?<name>" and "(?'name'" capture; "(?:", "(?=", "(?<=" ... do not.
					if (i + 1 >= text.Length || text[i + 1] != '?')
						taggedExpCount++;
					else if (i + 2 < text.Length && (text[i + 2] == '\'' ||
						(text[i + 2] == '<' && i + 3 < text.Length && text[i + 3] != '=' && text[i + 3] != '!')))
						taggedExpCount++;
				}
			}
			return text;
		}

		/// <summary>
		/// Matches the pattern only where no word character touches it.
		/// </summary>
		public static string EncloseByWholeWord(string pattern)
		{
			return @"(?<!\w)(?:" + pattern + @")(?!\w)";
		}

		/// <summary>
		/// Turns the references \1 ... \n (n the number of tagged expressions) of a Replace with
		/// text into .NET group references; the rest of the text stays as typed.
		/// </summary>
		public static string MakeReplacePattern(string text, int taggedExpCount)
		{
			if (string.IsNullOrEmpty(text) || taggedExpCount <= 0)
				return text;
			StringBuilder sb = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					int group = text[i + 1] - '0';
					if (group >= 1 && group <= 9 && group <= taggedExpCount)
					{
						sb.AppendFormat(CultureInfo.InvariantCulture, "${{{0}}}", group);
						i++;
						continue;
					}
					// An escaped character is kept with its backslash.
					sb.Append(c).Append(text[++i]);
					continue;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
