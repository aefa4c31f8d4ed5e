using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using Devart.Shell;
using Devart.Shell.ErrorReport;
using Devart.Shell.Studio;
using Devart.Shell.Utils;
using Microsoft.Win32;
using Program.Tests.Shell;

namespace Program.Tests.Studio
{
	/// <summary>
	/// The installation data of Studio/Studio.reg written under a throwaway registry root (the
	/// shell tests' ShellHost keeps and deletes the root), a throwaway configuration folder, and
	/// StudioShell started on them as Studio/Program.cs starts it.
	/// </summary>
	internal sealed class StudioHost : IDisposable
	{
		public readonly ShellHost Keys = new ShellHost();
		public readonly string ConfigFolderName = "ProgramTestsStudio" + Guid.NewGuid().ToString("N");
		public int ExitCode;

		public StudioHost()
		{
			try
			{
				WriteStudioReg();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public string Root
		{
			get { return Keys.Root; }
		}

		/// <summary>
		/// The keys and string values of Studio.reg, with Software\Studio\ replaced by Root.
		/// </summary>
		private void WriteStudioReg()
		{
			const string prefix = @"Software\Studio";
			RegistryKey key = null;
			foreach (string rawLine in File.ReadAllLines(FindStudioReg()))
			{
				string line = rawLine.Trim();
				if (line.StartsWith("["))
				{
					if (key != null)
						key.Close();
					string path = line.Substring(1, line.Length - 2);
					RegistryKey hive = path.StartsWith("HKEY_LOCAL_MACHINE\\") ? Registry.LocalMachine : Registry.CurrentUser;
					path = path.Substring(path.IndexOf('\\') + 1);
					if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
						throw new InvalidOperationException("Studio.reg key outside " + prefix + ": " + path);
					key = hive.CreateSubKey(Root + path.Substring(prefix.Length).TrimStart('\\'));
				}
				else if (line.StartsWith("\"") && key != null)
				{
					int separator = line.IndexOf("\"=\"");
					string name = line.Substring(1, separator - 1);
					string value = line.Substring(separator + 3, line.Length - separator - 4);
					key.SetValue(name, value.Replace("\\\"", "\"").Replace("\\\\", "\\"));
				}
			}
			if (key != null)
				key.Close();
		}

		private static string FindStudioReg()
		{
			for (DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(typeof(StudioHost).Assembly.Location)); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(Path.Combine(dir.FullName, "Studio"), "Studio.reg");
				if (File.Exists(path))
					return path;
			}
			throw new FileNotFoundException("Studio/Studio.reg was not found above the test folder.");
		}

		/// <summary>
		/// HKLM\Root\CommandLineArguments\argument, its default value the module's GUID.
		/// </summary>
		public void RegisterCommandLineArgument(string argument, Guid moduleId, Type moduleType)
		{
			Keys.RegisterModule(moduleId, moduleType);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root + @"CommandLineArguments\" + argument))
				key.SetValue("", moduleId.ToString("B"));
		}

		/// <summary>
		/// As Studio/Program.cs, on this root and folder; the process command line is not read.
		/// </summary>
		public StudioInitParameters CreateParameters(GUIMode mode)
		{
			StudioInitParameters parameters = new StudioInitParameters();
			parameters.ApplicationName = "Studio";
			parameters.IdeType = IdeType.Studio;
			parameters.RegistryRoot = Root;
			parameters.ConfigFolderName = ConfigFolderName;
			parameters.ProductInfo = new TestProductInfo();
			parameters.MainFormCaption = "Studio";
			parameters.DefaultLayoutResourceAssembly = Assembly.Load("Studio");
			parameters.DefaultLayoutResourceName = "Studio.DefaultLayout.xml";
			parameters.Features.ProjectSupport = false;
			parameters.UseCommandLine = false;
			parameters.GUIMode = mode;
			return parameters;
		}

		/// <summary>
		/// Starts the shell in console mode on "Studio.exe " + arguments and returns what it wrote
		/// to Console.Out; ExitCode gets the exit code it set. The process's exit code, console
		/// and error reporter are put back afterwards.
		/// </summary>
		public string RunConsole(string arguments)
		{
			TextWriter console = Console.Out;
			int exitCode = Environment.ExitCode;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				using (StudioShell shell = new CommandLineStudioShell(CreateParameters(GUIMode.Console), "\"Studio.exe\" " + arguments))
					shell.Start();
				ExitCode = Environment.ExitCode;
			}
			finally
			{
				Console.SetOut(console);
				Environment.ExitCode = exitCode;
				UnhandledExceptionHelper.ReportDelegate = null;
			}
			return output.ToString();
		}

		public void Dispose()
		{
			Keys.Dispose();
			// A started shell stays subscribed to the static ServiceCreated after it is disposed (the
			// program starts one shell a process); later tests must not reach the disposed shell.
			typeof(ServiceManager).GetField("ServiceCreated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ConfigFolderName);
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
		}

		private sealed class TestProductInfo : IProductInfo
		{
			public Version Version { get { return new Version(1, 0, 0, 0); } }
			public BuildType BuildType { get { return BuildType.Beta; } }
			public Icon Icon { get { return SystemIcons.Application; } }

			public string GetString(ProductInfoString id)
			{
				switch (id)
				{
					case ProductInfoString.Name:
					case ProductInfoString.Title:
					case ProductInfoString.BriefName:
					case ProductInfoString.Copyright:
						return "Studio";
					case ProductInfoString.ProductVersion:
						return "1.0";
				}
				return null;
			}
		}
	}

	/// <summary>
	/// StudioShell on a given command line instead of the process's: the line is parsed by the
	/// shell's own CommandLine (CreateCommandLine), which the constructor calls before anything
	/// else reads it.
	/// </summary>
	internal sealed class CommandLineStudioShell : StudioShell
	{
		[ThreadStatic]
		private static string pendingLine;

		public CommandLineStudioShell(StudioInitParameters parameters, string line)
			: base(Keep(parameters, line))
		{
		}

		private static StudioInitParameters Keep(StudioInitParameters parameters, string line)
		{
			pendingLine = line;
			return parameters;
		}

		protected override CommandLine CreateCommandLine()
		{
			CommandLine commandLine = base.CreateCommandLine();
			commandLine.Parse(pendingLine);
			return commandLine;
		}
	}

	/// <summary>
	/// A module that answers the main argument "export" with itself as the command-line
	/// provider, and records what the shell asked of it.
	/// </summary>
	public class ExportCommandLineModule : IModule, ICommandLineSupport, ICommandLineProvider
	{
		public static readonly Guid Id = new Guid("{3C0E9A51-7F2B-4D8E-9A1C-6B5D4E3F2A10}");

		/// <summary>
		/// The arguments GetOptionsDescription was asked for.
		/// </summary>
		public static readonly List<string> DescribedArguments = new List<string>();
		/// <summary>
		/// The command line DoWork was given, as its options' arguments lines; null before.
		/// </summary>
		public static string WorkedOn;

		public static void Reset()
		{
			DescribedArguments.Clear();
			WorkedOn = null;
		}

		public void Attach() { }
		public void Detach() { }
		public void SetupUI() { }
		public object GetService(Guid serviceId) { return null; }
		public IToolWindowControl CreateToolWindowControl(Guid windowId) { return null; }

		public ICommandLineProvider GetCommandLineProvider(string argument)
		{
			return this;
		}

		public bool IsGUIModeSupported(GUIMode mode)
		{
			return true;
		}

		public bool DoWork(GUIMode mode, ICommandLine commandLine)
		{
			StringBuilder line = new StringBuilder();
			foreach (CommandLineOption option in ((CommandLine)commandLine).Options)
				line.Append(line.Length > 0 ? " " : string.Empty).Append(option.GetArgumentsLine());
			WorkedOn = line.ToString();
			return true;
		}

		public IDictionary<string, string> GetArgumentsDescription()
		{
			Dictionary<string, string> arguments = new Dictionary<string, string>();
			arguments.Add("export", "Exports a table.");
			return arguments;
		}

		public IDictionary<string, string> GetOptionsDescription(string argument)
		{
			DescribedArguments.Add(argument);
			Dictionary<string, string> options = new Dictionary<string, string>();
			options.Add(string.Empty, "Exports a table to a file.");
			options.Add("file", "The file to write.");
			options.Add("table", "The table to export.");
			return options;
		}

		public string GetSamples(string argument, string optionName)
		{
			return optionName == null ? "sample: Studio /export /table:t /file:t.sql" : "sample: Studio /export /" + optionName + ":t.sql";
		}
	}
}
