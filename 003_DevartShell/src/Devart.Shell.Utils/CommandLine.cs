using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Devart.Shell.Utils
{
	#region ICommandLineOption
	/// <summary>
	/// One switch of a command line: its name, its value after the separator and, for the unnamed
	/// option, the bare words as attributes.
	/// </summary>
	public interface ICommandLineOption
	{
		string Name { get; }
		string Value { get; }
		IList<ICommandLineOption> Attributes { get; }
	}
	#endregion

	#region ICommandLine
	/// <summary>
	/// A parsed command line as handed to command-line providers.
	/// </summary>
	public interface ICommandLine
	{
		string ExecutablePath { get; }
		string Argument { get; }
		bool HasOption(string name);
		ICommandLineOption GetOption(string name);
	}
	#endregion

	#region CommandLineOption
	/// <summary>
	/// A switch such as /name:value. The option with an empty name collects the bare words.
	/// </summary>
	public class CommandLineOption : ICommandLineOption
	{
		private string name;
		private string value;
		private List<ICommandLineOption> attributes = new List<ICommandLineOption>();
		private char switchChar;
		private char valueSeparator;

		public CommandLineOption(string name, string value, char switchChar, char valueSeparator)
		{
			this.name = name ?? string.Empty;
			this.value = value;
			this.switchChar = switchChar;
			this.valueSeparator = valueSeparator;
		}

		public string Name
		{
			get { return name; }
		}

		public string Value
		{
			get { return value; }
		}

		public IList<ICommandLineOption> Attributes
		{
			get { return attributes; }
		}

		/// <summary>
		/// The option as it is written on a command line, so that joining these texts and parsing
		/// them again gives the same options. The unnamed option gives its bare words.
		/// </summary>
		public string GetArgumentsLine()
		{
			StringBuilder sb = new StringBuilder();
			if (name.Length > 0)
			{
				sb.Append(switchChar).Append(Quote(name));
				if (value != null)
					sb.Append(valueSeparator).Append(Quote(value));
			}
			foreach (ICommandLineOption attribute in attributes)
			{
				if (sb.Length > 0)
					sb.Append(' ');
				sb.Append(Quote(attribute.Value));
			}
			return sb.ToString();
		}

		internal static string Quote(string text)
		{
			if (text == null)
				return string.Empty;
			if (text.Length > 0 && text.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
				return text;
			return "\"" + text.Replace("\"", "\\\"") + "\"";
		}

		public override string ToString()
		{
			return GetArgumentsLine();
		}
	}
	#endregion

	#region CommandLine
	/// <summary>
	/// Parses a whole command line: the executable path first, then switches introduced by the
	/// switch character with an optional value after the value separator, and bare words, which
	/// become the attributes of the option with an empty name. Argument is the name of the first
	/// switch, the main argument that selects a command-line provider.
	/// </summary>
	public class CommandLine : ICommandLine
	{
		private char switchChar;
		private char valueSeparator;
		private string executablePath = string.Empty;
		private string argument;
		private List<CommandLineOption> options = new List<CommandLineOption>();

		public CommandLine(char switchChar, char valueSeparator)
		{
			this.switchChar = switchChar;
			this.valueSeparator = valueSeparator;
		}

		public string ExecutablePath
		{
			get { return executablePath; }
		}

		public string Argument
		{
			get { return argument; }
		}

		public List<CommandLineOption> Options
		{
			get { return options; }
		}

		/// <summary>
		/// Names compare without regard to case.
		/// </summary>
		public bool HasOption(string name)
		{
			return GetOption(name) != null;
		}

		public ICommandLineOption GetOption(string name)
		{
			foreach (CommandLineOption option in options)
				if (string.Compare(option.Name, name ?? string.Empty, StringComparison.OrdinalIgnoreCase) == 0)
					return option;
			return null;
		}

		/// <summary>
		/// Replaces whatever an earlier call parsed. Throws ArgumentException on an unterminated
		/// quote or a switch without a name.
		/// </summary>
		public void Parse(string commandLine)
		{
			options.Clear();
			argument = null;
			executablePath = string.Empty;
			List<KeyValuePair<string, bool>> tokens = Split(commandLine ?? string.Empty);
			if (tokens.Count == 0)
				return;
			executablePath = tokens[0].Key;
			CommandLineOption unnamed = null;
			for (int i = 1; i < tokens.Count; i++)
			{
				string token = tokens[i].Key;
				// A quoted word starting with the switch character is a bare word, not a switch, and
				// so is a word whose name holds a path separator (an absolute path such as /srv/a.txt).
				if (token.Length > 0 && token[0] == switchChar && !tokens[i].Value && !IsPath(token))
				{
					string name = token.Substring(1);
					string value = null;
					int separator = name.IndexOf(valueSeparator);
					if (separator >= 0)
					{
						value = name.Substring(separator + 1);
						name = name.Substring(0, separator);
					}
					if (name.Length == 0)
						throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Invalid switch \"{0}\".", token));
					options.Add(new CommandLineOption(name, value, switchChar, valueSeparator));
					if (argument == null)
						argument = name;
				}
				else
				{
					if (unnamed == null)
					{
						unnamed = new CommandLineOption(string.Empty, null, switchChar, valueSeparator);
						options.Add(unnamed);
					}
					unnamed.Attributes.Add(new CommandLineOption(string.Empty, token, switchChar, valueSeparator));
				}
			}
		}

		/// <summary>
		/// True when the name part of the word (after the switch character, before any value
		/// separator) holds a path separator.
		/// </summary>
		private bool IsPath(string token)
		{
			int separator = token.IndexOf(valueSeparator);
			string name = separator > 0 ? token.Substring(1, separator - 1) : token.Substring(1);
			return name.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) >= 0;
		}

		/// <summary>
		/// Splits on blanks outside double quotes; quotes are removed and \" gives a quote. A quote
		/// may start in the middle of a token, as in /argfile:"C:\My Files\args.txt".
		/// </summary>
		private static List<KeyValuePair<string, bool>> Split(string text)
		{
			List<KeyValuePair<string, bool>> result = new List<KeyValuePair<string, bool>>();
			StringBuilder current = new StringBuilder();
			bool inToken = false, inQuotes = false, startsQuoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length && text[i + 1] == '"')
				{
					current.Append('"');
					inToken = true;
					i++;
				}
				else if (c == '"')
				{
					if (!inToken)
						startsQuoted = true;
					inQuotes = !inQuotes;
					inToken = true;
				}
				else if (!inQuotes && char.IsWhiteSpace(c))
				{
					if (inToken)
						AddToken(result, current, startsQuoted);
					inToken = false;
					startsQuoted = false;
				}
				else
				{
					current.Append(c);
					inToken = true;
				}
			}
			if (inQuotes)
				throw new ArgumentException("The command line has an unterminated quote.");
			if (inToken)
				AddToken(result, current, startsQuoted);
			return result;
		}

		private static void AddToken(List<KeyValuePair<string, bool>> result, StringBuilder current, bool quoted)
		{
			result.Add(new KeyValuePair<string, bool>(current.ToString(), quoted));
			current.Length = 0;
		}
	}
	#endregion

	#region CommandLineUsageException
	/// <summary>
	/// A command line the shell cannot run: its message is shown with the usage text.
	/// </summary>
	[Serializable]
	public class CommandLineUsageException : Exception
	{
		public CommandLineUsageException(string message)
			: base(message)
		{
		}

		public CommandLineUsageException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
	#endregion
}
