/*
 * Exercises the shell's CommandLine parser with '/' as the switch character and ':' before values.
 * The tests cover a quoted executable path, switches with and without values, and bare words
 * collected under the empty-named option. They also check that quoting and escapes survive a
 * rebuild from GetArgumentsLine and a second Parse, and that malformed input is rejected. The last
 * test checks how ConsoleUtils wraps option help text to a pixel width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Devart.Shell.Utils;
using Xunit;

namespace Program.Tests.Shell
{
	public class CommandLineTests
	{
		private static CommandLine Parse(string line)
		{
			// The shell's own switch and value characters (StudioShell.CreateCommandLine).
			CommandLine commandLine = new CommandLine('/', ':');
			commandLine.Parse(line);
			return commandLine;
		}

		[Fact]
		public void SwitchesValuesBareWordsAndHelpOnASwitchAreParsed()
		{
			// The executable is unquoted, and Argument is the first switch's name. /backup has no
			// value and is also found as "BACKUP". /?:conn gives the "?" option the value "conn".
			// a.sql and b.sql become attributes of the option named by the empty string.
			CommandLine commandLine = Parse("\"C:\\a b\\x.exe\" /backup /conn:\"my db\" a.sql b.sql /?:conn");

			Assert.Equal("C:\\a b\\x.exe", commandLine.ExecutablePath);
			Assert.Equal("backup", commandLine.Argument);
			Assert.Null(commandLine.GetOption("BACKUP").Value);
			Assert.Equal("my db", commandLine.GetOption("conn").Value);
			Assert.Equal("conn", commandLine.GetOption("?").Value);
			IList<ICommandLineOption> files = commandLine.GetOption(string.Empty).Attributes;
			Assert.Equal(new[] { "a.sql", "b.sql" }, new[] { files[0].Value, files[1].Value });
		}

		[Fact]
		public void ArgumentsLinesReparseToTheSameOptions()
		{
			// /argfile expansion rebuilds the line from each option's GetArgumentsLine, puts the
			// file's text in place of /argfile and parses the same CommandLine again.
			CommandLine commandLine = Parse("x.exe /first /argfile:\"C:\\My Files\\args.txt\" /q:\"say \\\"hi\\\"\" /empty:\"\" \"my file.sql\"");
			// The quoted value keeps its space, and the quotes are dropped.
			Assert.Equal("C:\\My Files\\args.txt", commandLine.GetOption("argfile").Value);

			StringBuilder line = new StringBuilder("\"x.exe\"");
			foreach (CommandLineOption option in commandLine.Options)
				line.Append(' ').Append(option.Name == "argfile" ? "/fromfile:1" : option.GetArgumentsLine());
			// Parsing again on the same instance replaces the earlier options, as the missing
			// argfile shows.
			commandLine.Parse(line.ToString());

			Assert.Equal("first", commandLine.Argument);
			Assert.False(commandLine.HasOption("argfile"));
			// Escaped quotes inside a value come back as plain quotes after the round trip, and ""
			// gives an empty string rather than null.
			Assert.Equal("say \"hi\"", commandLine.GetOption("q").Value);
			Assert.Equal(string.Empty, commandLine.GetOption("empty").Value);
			Assert.Equal("my file.sql", commandLine.GetOption(string.Empty).Attributes[0].Value);
			Assert.Equal("1", commandLine.GetOption("fromfile").Value);
		}

		[Fact]
		public void MalformedLinesAreRejectedAndAQuotedSwitchIsABareWord()
		{
			// An empty switch name and an unclosed quote both throw ArgumentException.
			Assert.Throws<ArgumentException>(() => Parse("x.exe /:value"));
			Assert.Throws<ArgumentException>(() => Parse("x.exe /conn:\"my db"));

			// A quoted word starting with '/' is a bare word, so no switch sets Argument.
			CommandLine commandLine = Parse("x.exe \"/notaswitch\"");
			Assert.Null(commandLine.Argument);
			Assert.Equal("/notaswitch", commandLine.GetOption(string.Empty).Attributes[0].Value);
		}

		[Fact]
		public void OptionDescriptionsWrapInAColumnAfterTheLongestSwitch()
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			options.Add("/backup", "Backs up the database to the file given after the switch, overwriting it when it exists.");
			options.Add("/x", "Short.");

			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Font font = new Font(FontFamily.GenericSansSerif, 10f))
			{
				// The width limit is in pixels, as MeasureString reports.
				int maxWidth = 300;
				string text = ConsoleUtils.FormatOptionsDescription(options, "sample: x /backup", graphics, font, maxWidth);
				string[] lines = text.Replace("\r\n", "\n").Split('\n');

				// Names are padded in characters; a proportional font makes the name column wider
				// than the blanks below it.
				Assert.StartsWith("/backup  Backs", lines[0]);
				int row = 1;
				// Continuation lines begin with nine blanks, the seven characters of "/backup"
				// plus two; row stops at the first line without them.
				while (lines[row].StartsWith("         "))
					row++;
				for (int i = 0; i < row; i++)
					Assert.True(graphics.MeasureString(lines[i].TrimEnd(), font).Width <= maxWidth, lines[i]);
				// The long description wrapped onto three lines or more.
				Assert.True(row > 2);
				// "/x" is padded to the same nine characters as the longest switch.
				Assert.Equal("/x       Short.", lines[row]);
				// A blank line separates the options from the sample text that follows them.
				Assert.Equal(new[] { string.Empty, "sample: x /backup" }, new[] { lines[row + 1], lines[row + 2] });
			}
		}
	}
}
