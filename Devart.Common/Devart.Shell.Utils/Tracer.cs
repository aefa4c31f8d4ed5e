/*
 * Writes categorized lines to System.Diagnostics.Trace, taking one lock around each line and each
 * indent change so that threads don't interleave them. Enter writes its line at the current indent
 * level and then raises the level by one. The caller keeps the level Enter returns and passes it
 * to Leave, which sets that level back even if blocks nested inside were never left.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// Writes the shell's trace through System.Diagnostics.Trace; Enter and Leave indent the lines
	/// written in between.
	/// </summary>
	public static class Tracer
	{
		private static readonly object syncRoot = new object();

		public static void WriteStartLine()
		{
			// The "u" pattern with the invariant culture keeps the time stamp's layout the same
			// under any current culture.
			WriteLine("Start", string.Format(CultureInfo.InvariantCulture, "{0:u} {1}", DateTime.Now, Environment.CommandLine));
		}

		/// <summary>
		/// Starts a block; returns the indent level to pass to Leave.
		/// </summary>
		public static int Enter(string name)
		{
			lock (syncRoot)
			{
				int level = Trace.IndentLevel;
				WriteLine("Enter", name);
				Trace.IndentLevel = level + 1;
				return level;
			}
		}

		public static void Leave(int level)
		{
			lock (syncRoot)
				Trace.IndentLevel = level;
		}

		public static void WriteException(Exception exception)
		{
			if (exception != null)
				WriteLine("Exception", exception.ToString());
		}

		public static void WriteErrorLine(string format, params object[] args)
		{
			WriteLine("Error", Format(format, args));
		}

		public static void WriteWarningLine(string format, params object[] args)
		{
			WriteLine("Warning", Format(format, args));
		}

		public static void WriteInfoLine(string format, params object[] args)
		{
			WriteLine("Info", Format(format, args));
		}

		public static void Close()
		{
			Trace.Flush();
		}

		private static string Format(string format, object[] args)
		{
			// With no arguments the format text is written as it is, so braces need no escaping:
			// WriteInfoLine("{x}") writes "{x}".
			return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
		}

		private static void WriteLine(string category, string text)
		{
			lock (syncRoot)
				Trace.WriteLine(text, category);
		}
	}
}
