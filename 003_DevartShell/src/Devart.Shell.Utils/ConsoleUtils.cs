using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// Lays out command-line help: one switch per entry, its description in a column after the
	/// longest switch name, wrapped to the width available, then the samples.
	/// </summary>
	public static class ConsoleUtils
	{
		private const int DefaultConsoleWidth = 80;
		private const string ColumnGap = "  ";

		/// <summary>
		/// Console layout: widths are counted in characters of the console window (80 when there
		/// is no console).
		/// </summary>
		public static string FormatOptionsDescription(IDictionary<string, string> options, string samples)
		{
			int width = DefaultConsoleWidth;
			try
			{
				if (Console.WindowWidth > 0)
					width = Console.WindowWidth;
			}
			catch (Exception)
			{
				// No console window: keep the default width.
			}
			// One column is kept free so a full line does not wrap by itself.
			return Format(options, samples, width - 1, delegate(string text) { return text.Length; });
		}

		/// <summary>
		/// Dialog layout: widths are measured with the font on the graphics and lines are wrapped
		/// within maxWidth pixels.
		/// </summary>
		public static string FormatOptionsDescription(IDictionary<string, string> options, string samples, Graphics graphics, Font font, int maxWidth)
		{
			// The column is made of blanks, which MeasureString leaves out unless told otherwise.
			using (StringFormat format = new StringFormat(StringFormat.GenericDefault))
			{
				format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				return Format(options, samples, maxWidth, delegate(string text)
				{
					return (int)Math.Ceiling(graphics.MeasureString(text, font, int.MaxValue, format).Width);
				});
			}
		}

		private static string Format(IDictionary<string, string> options, string samples, int maxWidth, Converter<string, int> measure)
		{
			StringBuilder sb = new StringBuilder();
			if (options != null && options.Count > 0)
			{
				int nameWidth = 0;
				foreach (string name in options.Keys)
					nameWidth = Math.Max(nameWidth, name.Length);
				string indent = new string(' ', nameWidth) + ColumnGap;
				foreach (KeyValuePair<string, string> option in options)
				{
					string prefix = option.Key.PadRight(nameWidth) + ColumnGap;
					List<string> lines = Wrap(option.Value ?? string.Empty, maxWidth - Math.Max(measure(prefix), measure(indent)), measure);
					for (int i = 0; i < lines.Count; i++)
					{
						if (sb.Length > 0)
							sb.AppendLine();
						sb.Append(i == 0 ? prefix : indent).Append(lines[i]);
					}
				}
			}
			if (!string.IsNullOrEmpty(samples))
			{
				if (sb.Length > 0)
				{
					sb.AppendLine();
					sb.AppendLine();
				}
				sb.Append(samples);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Breaks at blanks so that each line fits; a single word longer than the width keeps its
		/// own line. Line breaks in the text are kept.
		/// </summary>
		private static List<string> Wrap(string text, int width, Converter<string, int> measure)
		{
			List<string> lines = new List<string>();
			foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
			{
				StringBuilder line = new StringBuilder();
				foreach (string word in paragraph.Split(' '))
				{
					if (line.Length > 0 && measure(line + " " + word) > width)
					{
						lines.Add(line.ToString());
						line.Length = 0;
					}
					if (line.Length > 0)
						line.Append(' ');
					line.Append(word);
				}
				lines.Add(line.ToString());
			}
			return lines;
		}
	}
}
