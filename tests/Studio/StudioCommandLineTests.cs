/*
 * Runs StudioShell in console mode on given command lines through StudioHost and checks the
 * printed text, the exit code it sets, and what the export module recorded. The constructor clears
 * the module's static records and registers the module for the main argument "export". Dispose
 * tears the host down, so nothing from one test reaches the next.
 */
using System;
using System.IO;
using Devart.Shell;
using Xunit;

namespace Program.Tests.Studio
{
	/// <summary>
	/// StudioShell's command-line jobs, run as the program runs them: the shell started in
	/// console mode on a command line, with a module registered for the main argument "export".
	/// </summary>
	[Collection("Shell")]
	public class StudioCommandLineTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own host, with its own
		/// registry root and configuration folder.
		/// </summary>
		private readonly StudioHost host = new StudioHost();

		public StudioCommandLineTests()
		{
			// WorkedOn and DescribedArguments are static, so without this reset they would keep
			// values from earlier tests.
			ExportCommandLineModule.Reset();
			host.RegisterCommandLineArgument("export", ExportCommandLineModule.Id, typeof(ExportCommandLineModule));
		}

		public void Dispose()
		{
			host.Dispose();
		}

		[Fact]
		public void AnUnknownSwitchEndsInTheUsageError()
		{
			string output = host.RunConsole("/bogus");

			Assert.Contains(string.Format(ShellSR.CmdLineInvalid, string.Format(ErrorsRes.CmdLineUnknownSwitch, "bogus")), output);
			Assert.Contains(ShellSR.CmdLineUsage, output);
			// The general usage lists the providers' arguments.
			Assert.Contains("Exports a table.", output);
			// Exit code 1 and a null WorkedOn show that the run stopped at the usage error without
			// reaching the provider.
			Assert.Equal(1, host.ExitCode);
			Assert.Null(ExportCommandLineModule.WorkedOn);
		}

		[Fact]
		public void AWindowsOnlySwitchIsAUsageErrorInConsoleMode()
		{
			string output = host.RunConsole("/splash");

			Assert.Contains(string.Format(ShellSR.CmdLineInvalidSwitchForConsole, "splash"), output);
			Assert.Equal(1, host.ExitCode);
		}

		[Fact]
		public void TheSwitchesOfAnArgumentFileAreReadAsIfGiven()
		{
			string file = Path.GetTempFileName();
			try
			{
				// The argument file holds one switch per line, one of them with a quoted value
				// containing a space; its switches take the place of /argfile, ahead of /table:t
				// given after it.
				File.WriteAllText(file, "/export\r\n/file:\"my table.sql\"\r\n");
				host.RunConsole("/argfile:\"" + file + "\" /table:t");

				Assert.Equal("/export /file:\"my table.sql\" /table:t", ExportCommandLineModule.WorkedOn);
				Assert.Equal(0, host.ExitCode);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void AMissingArgumentFileIsAUsageError()
		{
			string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".args");
			string output = host.RunConsole("/argfile:" + missing);

			Assert.Contains(string.Format(ShellSR.CmdLineFileNotFound, missing), output);
			Assert.Null(ExportCommandLineModule.WorkedOn);
			Assert.Equal(1, host.ExitCode);
		}

		[Fact]
		public void HelpOnOneSwitchShowsOnlyThatSwitchOfTheArgumentsProvider()
		{
			string output = host.RunConsole("/export /?:file");

			Assert.Contains("The file to write.", output);
			Assert.Contains("sample: Studio /export /file:t.sql", output);
			Assert.DoesNotContain("The table to export.", output);
			// Only the "export" argument was described, and DoWork never ran.
			Assert.Equal(new[] { "export" }, ExportCommandLineModule.DescribedArguments);
			Assert.Null(ExportCommandLineModule.WorkedOn);
		}

		[Fact]
		public void EveryConsoleSwitchIsRemovedBeforeTheProviderRuns()
		{
			// Both repeated /console switches are missing from what DoWork saw, leaving /export
			// and /file:a.sql.
			host.RunConsole("/export /console /console /file:a.sql");

			Assert.Equal("/export /file:a.sql", ExportCommandLineModule.WorkedOn);
			Assert.Equal(0, host.ExitCode);
		}
	}
}
