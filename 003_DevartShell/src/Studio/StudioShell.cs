/*
 * Runs the studio application from process start to exit. The constructor parses the process
 * command line and decides between Windows and console mode. Start then expands /argfile
 * references, loads the argument-to-module map from the registry, validates the options and either
 * runs the main form's message loop or hands the work to a command-line provider, setting the
 * process exit code. In Windows mode it builds the menus and popup bars, registers service
 * factories according to feature flags and wires command handlers. It also watches the main form's
 * window procedure for file lists sent by other instances and for files dropped from the shell.
 * State shared across these steps lives in commandLine, argumentMap, mainArgument, filesToOpen and
 * the toolbar-toggle map, so Start must run after construction and in the order its numbered steps
 * show.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using Microsoft.Win32;
using DevExpress.XtraBars;

using Devart.Common;
using Devart.Shell.CommonRes;
using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.ErrorReport;
using Devart.Shell.Studio.Controls;
using Devart.Shell.Utils;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// Shell subclass for studio-style products; its GUI mode is kept in the StudioInitParameters
	/// passed to the constructor, and it also serves user settings export, import and reset by
	/// category name.
	/// </summary>
	public class StudioShell: Shell, IUserSettings
	{
		#region public static Start()
		/// <summary>
		/// Creates, runs and disposes one shell. Every exception is swallowed here, including the
		/// OperationAbortedException that TreatException throws, so the process exit code is
		/// whatever Environment.ExitCode held when the failure happened.
		/// </summary>
		public static void Start(StudioInitParameters parameters)
		{
			try
			{
				using (StudioShell shell = new StudioShell(parameters)) 
				{
					shell.Start();
				}
			}
			catch { }
		}
		#endregion

		#region private void TreatException(Exception ex)
		/// <summary>
		/// Reports a failure, then unwinds. A MessageException raised while no exception handler
		/// delegate is registered gets a plain error box titled with the application name; every
		/// other case goes to the service manager's handler. The method then throws
		/// OperationAbortedException, which Start treats as a quiet stop and the static Start
		/// swallows.
		/// </summary>
		private void TreatException(Exception ex)
		{
			if (!(ServiceManager.HandleExceptionDelegate == null && ex is MessageException))
				ServiceManager.HandleException(this, ex);
			else
				MessageBox.Show(ex.Message, ApplicationName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			throw new OperationAbortedException();
		}
		#endregion

		#region private fields
		/// <summary>
		/// Switch names are lowercase because ValidateCommandLineParameter lowercases the incoming
		/// name before matching it against these constants.
		/// </summary>
		private const string CmdLineOptionUsage = "help";
		private const string CmdLineOptionUsageShort = "?";
		private const string CmdLineOptionSetup = "setup";
		private const string CmdLineOptionSplash = "splash";
		private const string CmdLineOptionReset = "reset";
		private const string CmdLineOptionTime = "time";
		private const string CmdLineOptionArgfile = "argfile";
		private const string CmdLineOptionConsole = "console";

		/// <summary>
		/// Win32 WM_ACTIVATEAPP message. Its wParam is nonzero when the application is being
		/// activated and zero when it is being deactivated.
		/// </summary>
		private const int WM_ACTIVATEAPP = 0x001C;

		/// <summary>
		/// Cleared on the first idle tick after the main form becomes visible, so the startup work
		/// in Application_Idle runs at most once.
		/// </summary>
		private bool firstIdleTick = true;

		private CommandLine commandLine;

		/// <summary>
		/// Leading argument that names a command-line provider. PreProcessCommandLine sets it, and
		/// RunCommandLineProvider resolves it through argumentMap.
		/// </summary>
		private string mainArgument;
		/// <summary>
		/// Full paths of the files given on the command line that were not handed to another
		/// running instance. OnFirstIdle opens them.
		/// </summary>
		private IList<string> filesToOpen;

		/// <summary>
		/// Maps a provider argument name to the GUID of the module that serves it. The comparer
		/// makes lookups case-insensitive, so "Export" and "export" hit the same entry.
		/// </summary>
		private Dictionary<string, Guid> argumentMap = 
			new Dictionary<string, Guid>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Maps each ToggleToolbar command to the command bar it shows or hides; filled by
		/// RegisterStudioCommandHandlers.
		/// </summary>
		private Hashtable commandToolbars = new Hashtable();
		
		/// <summary>
		/// Kept as object and cast through the MainForm property. It stays null outside Windows
		/// mode and is cleared by Dispose, which is why event handlers check it first.
		/// </summary>
		private object mainForm;
		#endregion 
		
		#region public StudioShell(StudioInitParameters parameters)
		/// <summary>
		/// Order matters. The command line must be parsed before DetectGUIMode, which looks for
		/// /console, and the mode must be known before InitializeCore, which sets the caption
		/// format only in Windows mode. Environment variables in the raw command line are expanded
		/// before parsing, so %TEMP% arrives as its value. When UseCommandLine is false the command
		/// line is created but never parsed. Any failure goes through TreatException, which throws
		/// OperationAbortedException out of the constructor.
		/// </summary>
		public StudioShell(StudioInitParameters parameters)
			: base(parameters)
		{
			try
			{
				commandLine = CreateCommandLine();
				if (parameters.UseCommandLine)
					commandLine.Parse(Environment.ExpandEnvironmentVariables(Environment.CommandLine));
				DetectGUIMode();
				InitializeCore();
			}
			catch (Exception ex)
			{
				TreatException(ex);
			}
		}
		#endregion

		#region public override void Start()
		public override void Start()
		{
			try
			{
				// Preset to failure. Every early return, such as after showing help, and every
				// exception leaves 1. Only the three mode branches below overwrite it.
				Environment.ExitCode = 1;

				// 00: we allocate console here because we want to show header and in this case. This is common for all shells \\
				if (GUIMode == GUIMode.Console)
				{
					// AutoUseConsole is set when /console was given to the windowed executable. In
					// that case the process borrows the parent's console, or opens a new one; it
					// exits with code 200 if neither works.
					if (((StudioInitParameters)InitParameters).AutoUseConsole)
					{
						if (!UnsafeNativeMethods.AttachConsole(UnsafeNativeMethods.ATTACH_PARENT_PROCESS))
						{
							if(!UnsafeNativeMethods.AllocConsole())
								Environment.Exit(200);
						}
						// The parent shell may leave the cursor after its prompt, so a line break
						// is written first to start the header at column zero.
						if (Console.CursorLeft > 0)
							Console.WriteLine();
					}
					
					// The header is printed before the command line is examined, so usage errors
					// and help text appear under it.
					ShowCommandLineMessage(GetCommandLineHeader());
				}

				// 01: expand command line and re-parse \\
				ExpandCommandLine(commandLine);
				// 02: get command line providers \\
				ReadCommandLineProviders(); // common \\
				// 03: validate command line \\
				ValidateCommandLine();
				// 04: process command line \\
				if (!PreProcessCommandLine())
					return;

				// Three outcomes. Windows runs the message loop and reports 0 once it ends.
				// Console runs ConsoleMain with the UI cache loaded. Any other mode runs the
				// provider directly without loading the UI cache.
				if (GUIMode == GUIMode.Windows)
				{
					// 05: W: open windows form and show splash screen  \\
					StartInWindowsMode(); // common \\
					Environment.ExitCode = 0;
				}
				else if (GUIMode == GUIMode.Console)
				{
					// 05: C: initialize some settings and then perform desired action \\
					Environment.ExitCode = StartInConsoleMode(); // common
				}
				else
				{
					// Other modes still need the core settings before a provider can do its work.
					InitializeCoreSettings();
					Environment.ExitCode = RunCommandLineProvider(); // RunCommandLineProvider is Ok for code sharing... common \\
				}
			}
			catch (CommandLineUsageException ex)
			{
				// A null argument and option name produce the general usage text with the error at
				// its top. The exit code keeps the preset 1.
				ShowCommandLineMessage(GetCommandLineOptionDescription(null, null, ex.Message));
			}
			catch (OperationAbortedException)
			{
				// do nothing because it is not a real exception //
			}
			catch (Exception ex)
			{
				// TreatException throws OperationAbortedException from inside this catch. That
				// exception is not caught by the sibling catch clause; it leaves Start after the
				// finally block runs and is swallowed by the static Start.
				TreatException(ex);
			}
			finally
			{
				// close console app \\
				if (GUIMode == GUIMode.Console)
					Console.Out.Close();
			}
		}

		#endregion

		#region ReadCommandLineProviders
		private void ReadCommandLineProviders()
		{
			// Registry layout, under HKEY_LOCAL_MACHINE: each subkey name under
			// CommandLineArguments is a provider argument, and that subkey's default value is the
			// module GUID as a string.
			string key = RegistryRoot + @"CommandLineArguments";

			RegistryKey modulesKey = Registry.LocalMachine.OpenSubKey(key);
			// Without the key the map stays empty, and only the built-in switches pass validation.
			if (modulesKey == null)
				return;
			string[] argumentKeys = modulesKey.GetSubKeyNames();
			foreach (string argumentKey in argumentKeys)
			{
				// A default value that is not a GUID string makes the Guid constructor throw, and
				// Start reports it through TreatException. Subkey names that differ only in case
				// overwrite each other because of the map's comparer.
				argumentMap[argumentKey] = new Guid((string)modulesKey.OpenSubKey(argumentKey).GetValue(""));
			}
		}
		#endregion

		#region RunCommandLineProvider
		/// <summary>
		/// Returns the exit code for the provider run. No provider, or a provider that does not
		/// support the current mode, gives 0; a DoWork result of true gives 0 and false gives 1.
		/// DoWork is always passed GUIMode.Console, whichever mode was checked.
		/// </summary>
		private int RunCommandLineProvider()
		{
			ICommandLineProvider provider = GetCommandLineProvider(mainArgument);
			if (provider != null && provider.IsGUIModeSupported(GUIMode))
			{
				if (!provider.DoWork(GUIMode.Console, (Devart.Shell.Utils.ICommandLine)commandLine))
					return 1;
				else
					return 0;
			}
			return 0;
		}
		#endregion

		#region private ICommandLineProvider GetCommandLineProvider()
		/// <summary>
		/// A null or empty argument yields null. An argument missing from argumentMap raises a
		/// usage error naming it. A known argument loads its module by GUID and asks that module's
		/// ICommandLineSupport for the provider of this exact argument.
		/// </summary>
		private ICommandLineProvider GetCommandLineProvider(string mainArgument)
		{
			ICommandLineProvider provider = null;
			if (!string.IsNullOrEmpty(mainArgument) )
			{
				if (!argumentMap.ContainsKey(mainArgument))
					throw new CommandLineUsageException(
						string.Format(ShellSR.CmdLineInvalidSwitch, mainArgument));

				provider = (ServiceManager.Modules.LoadModule(argumentMap[mainArgument]) as ICommandLineSupport).GetCommandLineProvider(mainArgument);            
			}
			return provider;
		}
		#endregion

		#region private int StartInConsoleMode()
		/// <summary>
		/// Console path: settings and UI cache first, because ConsoleMain and the providers it runs
		/// rely on them. ConsoleMain is the override point for derived shells.
		/// </summary>
		private int StartInConsoleMode()
		{
			InitializeCoreSettings();
			LoadUICache();
			return ConsoleMain(commandLine);
		}
		#endregion

		#region StartInWindowsMode
		/// <summary>
		/// Windows startup. Visual styles are enabled before any form exists, and the splash screen
		/// is shown while services load; /splash additionally enters the splash form's modal loop.
		/// The main form comes from the IMainForm factory registered in RegisterObjectsWithGuid.
		/// Layout is loaded before command handlers are registered, so the toolbar list built by
		/// RegisterStudioCommandHandlers sees the loaded bars. The form handlers and the idle
		/// handler are attached before Application.Run, which blocks until the main form closes.
		/// </summary>
		private void StartInWindowsMode()
		{
			Application.EnableVisualStyles();

			// Reads the Shell/ShowSplash option as a bool; the cast assumes the option service
			// returns a boxed bool.
			if ((bool)ServiceManager.Options.GetValue("Shell", "ShowSplash") == true)
			{
				SplashForm.Show((StudioInitParameters)(IShellInitParameters)InitParameters);
				if (commandLine.HasOption(CmdLineOptionSplash))
					SplashForm.EnterModalLoop();
			}

			ServiceManager.RegisterService(typeof(IMainForm).GUID, typeof(ShellBase).GUID);
			InitializeCoreSettings(); // this is ok for code sharing... \\
			LoadUICache();

			MainForm mainForm = (MainForm)ServiceManager.GetService(typeof(IMainForm));
			this.mainForm = mainForm;
			mainForm.CaptionBase = ((StudioInitParameters)(IShellInitParameters)InitParameters).MainFormCaption;
			SplashForm.Update();
			// Preloads the base services in the order InitializeBaseServices fixes, before startup
			// modules are loaded below.
			InitializeBaseServices(); // is ok for code sharing... \\

			// check new installation is available \\
			if (UpdateHelper.CheckNewProductAvailable(ProductInfo))
				return;

			if (GUIMode == GUIMode.Windows)
				ServiceManager.Modules.LoadStartupModules();

			// Forces the window handle to exist so it can be reparented to the desktop window and
			// used by the layout manager before the form is shown.
			mainForm.CreateControl();
			UnsafeNativeMethods.SetParent(mainForm.Handle, UnsafeNativeMethods.GetDesktopWindow());

			// A saved layout for this application code is tried first; if none loads, the default
			// windows layout from resources and the default toolbar layout are applied.
			if (!StudioLayoutManager.LoadLayout(GetApplicationCode()))
			{
				ResetWindowsLayout();
				ResetToolbarsLayout();
			}

			SplashForm.Update();

			RegisterCommandHandlers();

			mainForm.Load += new EventHandler(mainForm_Load);
			mainForm.WindowProcedure += new WndProcDelegate(mainForm_WindowProcedure);
			mainForm.Closing += new CancelEventHandler(mainForm_Closing);
			mainForm.Closed += new EventHandler(mainForm_Closed);

			Application.Idle += new EventHandler(Application_Idle);

			SplashForm.Hide();
			
			Application.Run(mainForm);

			// Runs after the message loop has ended, that is, after the main form has closed.
			ErrorReport.UnhandledExceptionHelper.Initialize(false);
		}
		#endregion

		#region public override void InitializeCore()
		/// <summary>
		/// The caption format must be set before base initialization creates any top-level window;
		/// console mode skips it.
		/// </summary>
		public override void InitializeCore()
		{
			if (GUIMode == GUIMode.Windows)
				DefineAplicationName(InitParameters.ApplicationName);

			base.InitializeCore();
		}
		#endregion InitializeCore()

		#region private void DefineAplicationName(string name) 
		/// <summary>
		/// define main form title
		/// </summary>
		private void DefineAplicationName(string name)
		{
			// Windows Forms uses SafeTopLevelCaptionFormat as the format for top-level window
			// captions.
			Application.SafeTopLevelCaptionFormat = name;
		}
		#endregion

		#region public override void Dispose()
		/// <summary>
		/// The console is freed only when Start attached or allocated it (AutoUseConsole). Clearing
		/// mainForm makes the handlers that test it do nothing. The shortcut manager is disposed
		/// only if it was already loaded, so disposal does not look up a service that was never
		/// created. Base disposal runs last.
		/// </summary>
		public override void Dispose()
		{
			if (GUIMode == GUIMode.Console)
				if (((StudioInitParameters)InitParameters).AutoUseConsole)
				{
					UnsafeNativeMethods.FreeConsole();
				}
			mainForm = null;
			ServiceManager.MainWindow = null;
			if (ServiceManager.IsServiceLoaded(typeof(IShortcutManager)))
			{
				IDisposable disposableShortcurManager = ServiceManager.Shortcuts as IDisposable;
				if (disposableShortcurManager != null)
					disposableShortcurManager.Dispose();
			}
			base.Dispose();
		}
		#endregion

		#region protected IList<string> FilesToOpen
		/// <summary>
		/// Lets derived shells read or replace the list of files that OnFirstIdle opens.
		/// </summary>
		protected IList<string> FilesToOpen
		{
			get { return filesToOpen; }
			set { filesToOpen = value; }
		}
		#endregion

		#region private MainForm MainForm
		/// <summary>
		/// Casts the stored form; yields null while mainForm is null, so callers check the field
		/// before using members.
		/// </summary>
		private MainForm MainForm
		{
			get { return (MainForm)mainForm; }
		}
		#endregion

		#region protected virtual CommandLine CreateCommandLine()
		/// <summary>
		/// '/' starts a switch and ':' separates its value, as in /argfile:args.txt. This is called
		/// from the constructor, so an override runs before a derived class's constructor body.
		/// </summary>
		protected virtual CommandLine CreateCommandLine()
		{
			return new CommandLine('/', ':');
		}
		#endregion

		#region protected virtual int ConsoleMain(CommandLine)
		/// <summary>
		/// Default console action: run the provider named by mainArgument and return its exit code.
		/// </summary>
		protected virtual int ConsoleMain(CommandLine commandLine)
		{
			return RunCommandLineProvider();
		}
		#endregion

		#region protected virtual void InitializeBaseServices()
		/// <summary>
		/// Each GetService call makes the service manager produce that service now; the results are
		/// discarded. The order fixes which services exist before startup modules load.
		/// </summary>
		protected virtual void InitializeBaseServices()
		{
			ServiceManager.GetService(typeof(IOptionService));
			ServiceManager.GetService(typeof(ICommandService));
			ServiceManager.GetService(typeof(ICommandBarService));
			ServiceManager.GetService(typeof(IWindowService));
			ServiceManager.GetService(typeof(IShortcutManager));
			ServiceManager.GetService(typeof(IDocumentService));
			ServiceManager.GetService(typeof(IProjectService));
		}
		#endregion

		#region protected override void RegisterCommandHandlers()
		/// <summary>
		/// Base handlers are registered first, then the studio handlers.
		/// </summary>
		protected override void RegisterCommandHandlers()
		{
			base.RegisterCommandHandlers();
			RegisterStudioCommandHandlers();
		}
		#endregion

		#region protected virtual void OnFirstIdle()
		/// <summary>
		/// Files from the command line are opened only now, once the main form is visible and idle.
		/// </summary>
		protected virtual void OnFirstIdle()
		{
			if (filesToOpen != null)
				foreach (string fileName in filesToOpen)
					OpenFile(fileName, null);
			// The layout loaded at start gave the bars that follow the UI contexts their saved
			// Visible; the active contexts decide those.
			StudioUIContextsService.UpdateCommandBars(ServiceManager.UIContexts.ActiveContexts);
		}
		#endregion

		#region protected override bool OnIdeClosing()
		/// <summary>
		/// The result is used as the Cancel flag of the main form's Closing event, so true keeps
		/// the application open. When the base does not cancel, the form is brought forward and the
		/// project is closed; closing proceeds only if CloseProject returns true.
		/// </summary>
		protected override bool OnIdeClosing()
		{
			bool result = base.OnIdeClosing();
			//if not closed, try to close the project
			if (!result)
			{
				//return window if closed
				MainForm.Activate();
				//close project if saved or user decides close
				result = !base.CloseProject(null, SaveOptions.None);
			}
			// true = cancel closing, false = let the form close.
			return result;
		}
		#endregion

		#region protected override void OnBeforeIdeClosed()
		/// <summary>
		/// Layout is saved only in Windows mode, where the form exists; the active tool window is
		/// stored as the initial one.
		/// </summary>
		protected override void OnBeforeIdeClosed()
		{
			base.OnBeforeIdeClosed();
			if (mainForm == null)
				return;
			StudioLayoutManager.SaveLayout(GetApplicationCode(), GetInitialToolWindow());
		}
		#endregion

		#region protected virtual IToolWindow GetInitialToolWindow()
		/// <summary>
		/// The active window when it is a tool window, otherwise null; derived shells may choose
		/// another.
		/// </summary>
		protected virtual IToolWindow GetInitialToolWindow()
		{
			return ServiceManager.Windows.ActiveWindow as IToolWindow;
		}
		#endregion

		#region protected virtual void ValidateCommandLineParameter(string optionName, CommandLine commandLine)
		/// <summary>
		/// Checks one switch name, or the leading argument, against the built-in set after
		/// lowercasing, so "/Splash" matches "splash". The empty name, which holds bare file
		/// arguments, and the GUI-only switches are rejected in console mode: the empty name raises
		/// a usage error with an empty message, and the others raise an "invalid for console"
		/// message. argfile, console, help and ? are always accepted. Any other name is an unknown
		/// switch. Derived shells override this to accept their own switches.
		/// </summary>
		protected virtual void ValidateCommandLineParameter(string optionName, CommandLine commandLine)
		{
			switch (optionName.ToLowerInvariant())
			{
				case "":
				case 	CmdLineOptionSplash:
				case CmdLineOptionSetup:
				case CmdLineOptionReset:
				case CmdLineOptionTime:
					if (GUIMode == GUIMode.Console)
					{
						if (string.IsNullOrEmpty(optionName))
							throw new CommandLineUsageException(string.Empty);
						throw new CommandLineUsageException(
							string.Format(CultureInfo.CurrentCulture, ShellSR.CmdLineInvalidSwitchForConsole, optionName));
					}
					return;
				case CmdLineOptionArgfile:
				case CmdLineOptionConsole:
				case CmdLineOptionUsage:
				case CmdLineOptionUsageShort:
					return;
				default:
					throw new CommandLineUsageException(
						string.Format(CultureInfo.CurrentCulture, ErrorsRes.CmdLineUnknownSwitch, optionName));
			}
		}
		#endregion

		#region protected virtual void ProcessCommandLineOption(CommandLineOption)
		/// <summary>
		/// The empty-named option carries bare file arguments. When ProcessOpenFileOption hands
		/// them to another instance, OperationAbortedException stops Start quietly.
		/// </summary>
		protected virtual void ProcessCommandLineOption(CommandLineOption option, CommandLine commandLine)
		{
			switch (option.Name)
			{
				case "": if (ProcessOpenFileOption()) throw new OperationAbortedException(); break;
			}
		}
		#endregion

		#region private ExpandCommandLine(CommandLine)

		/// <summary>
		/// this method checks for a special switch /argfile:filename and expand command line with data of specified file
		/// </summary>
		/// <param name="mainCommandLine"></param>
		private void ExpandCommandLine(CommandLine mainCommandLine)
		{
			// Rebuilds the whole command line as text and parses it again. The quoted executable
			// path comes first; each option is then appended as its own argument text, except
			// /argfile, whose file contents are appended in its place. For example, "app.exe
			// /argfile:a.txt" with a.txt holding "/setup" becomes "\"app.exe\" /setup". Expansion
			// is a single pass, so an /argfile inside the file is not read. An ArgumentException
			// from reading or parsing becomes a usage error.
			try
			{
				if (mainCommandLine.Options.Count > 0)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append('"').Append(mainCommandLine.ExecutablePath).Append('"');
					for (int i = 0; i < mainCommandLine.Options.Count; ++i)
					{
						CommandLineOption option = mainCommandLine.Options[i];
						if (option.Name == CmdLineOptionArgfile)
						{
							// /argfile needs a value; a bare /argfile is reported as an invalid
							// switch.
							if (string.IsNullOrEmpty(option.Value))
								throw new CommandLineUsageException(
									string.Format(ShellSR.CmdLineInvalidSwitch, CmdLineOptionArgfile));

							string content = ReadArgumentFileContents(option.Value);
							if (!string.IsNullOrEmpty(content))
								sb.Append(" ").Append(content);
						}
						else
							sb.Append(" ").Append(option.GetArgumentsLine());
					}
					mainCommandLine.Parse(sb.ToString());
				}
			}
			catch (ArgumentException ex)
			{
				throw new CommandLineUsageException(ex.Message, ex);
			}
		}
		#endregion

		#region private string ReadArgumentFileContents(string)
		/// <summary>
		/// A missing file raises a usage error naming it. The encoding comes from
		/// FileUtils.GetFileEncoding. Carriage returns and line feeds become spaces so a file with
		/// one switch per line joins into one line, and environment variables in it are expanded.
		/// An empty file returns empty text, which the caller skips.
		/// </summary>
		private string ReadArgumentFileContents(string filePath)
		{
			string content = null;
			if (File.Exists(filePath))
			{
				content = File.ReadAllText(filePath,
					FileUtils.GetFileEncoding(filePath));
				if (!string.IsNullOrEmpty(content))
					content = Environment.ExpandEnvironmentVariables(
						content.Replace('\r', ' ').Replace('\n', ' '));
			}
			else
				throw new CommandLineUsageException(string.Format(ShellSR.CmdLineFileNotFound, filePath));
			return content;
		}
		#endregion

		#region private ValidateCommandLine()
		/// <summary>
		/// Drops every /console option in any letter case, since DetectGUIMode has already consumed
		/// it; iterating backwards keeps RemoveAt from shifting options that have not been visited
		/// yet. When the leading argument names a registered provider, validation stops there and
		/// that provider receives the remaining options unchecked. Otherwise the argument and each
		/// remaining option go through ValidateCommandLineParameter.
		/// </summary>
		private void ValidateCommandLine()
		{
			// the options with empty values exist in a command line 
			// only when no /console:... option specified for a built-in command
			for (int i = commandLine.Options.Count - 1; i >= 0; --i)
			{
				if (commandLine.Options[i].Name.ToLowerInvariant() == CmdLineOptionConsole)
				{
					commandLine.Options.RemoveAt(i);
				}
			}
			if (commandLine.Argument != null && argumentMap.ContainsKey(commandLine.Argument))
				return;
			if (!string.IsNullOrEmpty(commandLine.Argument))
				ValidateCommandLineParameter(commandLine.Argument, commandLine);

			foreach (CommandLineOption option in commandLine.Options)
			{
				ValidateCommandLineParameter(option.Name, commandLine);
			}
		}
		#endregion

		#region private bool PreProcessCommandLine()
		/// <summary>
		/// Returns false to end Start early, which leaves exit code 1. Console mode with nothing to
		/// do shows the general usage. Bare file arguments with no leading argument go to
		/// ProcessOpenFileOption. Help is shown when asked for or when there is no leading
		/// argument. /reset resets module loading and continues. /setup builds the UI cache and
		/// stops. Otherwise the leading argument becomes mainArgument for the provider run.
		/// </summary>
		private bool PreProcessCommandLine()
		{
			if (GUIMode == GUIMode.Console && commandLine.Options.Count == 0 && string.IsNullOrEmpty(commandLine.Argument))
			{
				ShowCommandLineMessage(GetCommandLineOptionDescription(string.Empty, null, null));
				return false;
			}

			if (commandLine.Options.Count > 0 || !string.IsNullOrEmpty(commandLine.Argument))
			{
				if ((string.IsNullOrEmpty(commandLine.Argument) && commandLine.Options.Count > 0) &&
					commandLine.Options[0].Name == "")
				{
					// Stops when the files were handed to another instance; otherwise they are
					// queued in filesToOpen and startup continues.
					return !ProcessOpenFileOption();
				}
				if (IsShouldShowHelpForCommandLine(commandLine))
				{			
					// A built-in switch name used as the argument is shown as general help (empty
					// argument). A provider argument is shown as that provider's help. A value on
					// /?, as in "tool /?:opt", narrows the help to that one switch.
					mainArgument = commandLine.Argument;
					string argument;
					switch (commandLine.Argument)
					{
						case CmdLineOptionReset:
						case CmdLineOptionSetup:
						case CmdLineOptionUsage:
						case CmdLineOptionUsageShort:
						case CmdLineOptionConsole:
						case CmdLineOptionArgfile:

							argument = string.Empty;
							break;
						default:
							argument = commandLine.Argument;
							break;
					}

					ICommandLineOption helpOption = commandLine.GetOption(CmdLineOptionUsageShort);
					if (helpOption != null)
						ShowCommandLineMessage(GetCommandLineOptionDescription(argument, helpOption.Value, null));
					else
						ShowCommandLineMessage(GetCommandLineOptionDescription(argument, null, null));
					return false;
				}
				else if (commandLine.HasOption(CmdLineOptionReset))
					((ModuleManager)ServiceManager.Modules).ResetModulesLoading();
				if (commandLine.HasOption(CmdLineOptionSetup))
				{					
					CreateUICache(false);
					return false;
				}
				mainArgument = commandLine.Argument;
			}
			return true;
		}

		/// <summary>
		/// True for /help or /?, for an empty leading argument, or when the argument is "console"
		/// in any case.
		/// </summary>
		private bool IsShouldShowHelpForCommandLine(CommandLine theCommandLine)
		{
			return theCommandLine.HasOption(CmdLineOptionUsage) || theCommandLine.HasOption(CmdLineOptionUsageShort) ||
				string.IsNullOrEmpty(theCommandLine.Argument) ||
				theCommandLine.Argument.ToLowerInvariant() == CmdLineOptionConsole;
		}
		#endregion

		#region bool ProcessOpenFileOption()
		/// <summary>
		/// Returns true only when the files were delivered to another running instance. Each bare
		/// path is made absolute against the current directory. Unless OpenFilesInNewInstance is
		/// set and another instance exists, the list is serialized as an Int32 count followed by
		/// BinaryWriter length-prefixed UTF-8 strings. It is then sent with WM_COPYDATA to each
		/// other instance that has a main window, with wParam set to that instance's process id.
		/// For one path "C:\a.txt" that is 4 + 1 + 8 = 13 bytes. The first nonzero reply ends the
		/// search. Any exception is traced, and the files are then opened here.
		/// </summary>
		private bool ProcessOpenFileOption()
		{
			ICommandLineOption filesToOpenOption = commandLine.GetOption(string.Empty);
			if (filesToOpenOption == null || filesToOpenOption.Attributes.Count == 0)
				return false;

			IList<string> arguments = new List<string>(filesToOpenOption.Attributes.Count);
			foreach (ICommandLineOption attrFile in filesToOpenOption.Attributes)
			{
				arguments.Add(Path.GetFullPath(attrFile.Value));
			}

			if (!((StudioInitParameters)InitParameters).OpenFilesInNewInstance)
			{
				try
				{
					IList<Process> instances = MiscUtils.GetCurrentProcessInstances();
					if (instances != null && instances.Count > 1)
					{
						Process currentInstance = Process.GetCurrentProcess();
						// The same layout is read back by mainForm_WindowProcedure in the
						// receiving instance, which checks that wParam equals its own process id.
						MemoryStream stream = new MemoryStream();
						BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
						writer.Write(arguments.Count);
						foreach (string argument in arguments)
							writer.Write(argument ?? string.Empty);
						writer.Flush();
						stream.Flush();

						int dataLength = (int)stream.Length;

						if (dataLength > 0)
						{
							byte[] data = new byte[dataLength];
							stream.Seek(0, SeekOrigin.Begin);
							stream.Read(data, 0, dataLength);
							IntPtr ptrData = Marshal.AllocCoTaskMem(dataLength);
							Marshal.Copy(data, 0, ptrData, dataLength);

							NativeMethods.COPYDATASTRUCT cds;
							cds = new NativeMethods.COPYDATASTRUCT();
							cds.cbData = dataLength;
							cds.dwData = (IntPtr)0;
							cds.lpData = ptrData;

							foreach (Process process in instances)
							{
								// SendMessage waits for the receiver's window procedure; a reply
								// of 1 means it accepted the list.
								if (process.Id != currentInstance.Id && process.MainWindowHandle != (IntPtr)0)
								{
									int result = (int) UnsafeNativeMethods.SendMessage(process.MainWindowHandle,
													  Messages.WM_COPYDATA, process.Id, ref cds);
									if (result != 0)
									{
										// the file was sent to another process
										return true;
									}
								}
							}
						}
					}
				}
				catch(Exception e)
				{
					Tracer.WriteException(e);
				}
			}

			// No instance took the files, so this instance opens them once it is idle.
			filesToOpen = arguments;
			return false;
		}
		#endregion
		
		private string GetCommandLineHeader()
		{
			StringBuilder stb = new StringBuilder();
			stb.AppendFormat(CultureInfo.CurrentCulture,
				"{0} version {1}", ProductInfo.GetString(ProductInfoString.BriefName), ProductInfo.Version);
			stb.AppendLine();
			string copyright = ProductInfo.GetString(ProductInfoString.Copyright);
			if (string.IsNullOrEmpty(copyright))
			{
				stb.AppendFormat(ServiceManager.Shell.LocaleInfo, StringsRes.DevartCopyrightFormat, "2004 - 2011");
				stb.AppendLine();
			}
			else
				stb.AppendLine(copyright);
			return stb.ToString();
		}

		#region private string GetCommandLineOptionDescription()
		/// <summary>
		/// Builds help text. An empty argument gives general help covering every provider plus
		/// setup, reset and argfile. Otherwise the text covers one provider's argument, or only one
		/// switch when optionName names a known switch. An empty optionName counts as the main
		/// error and adds the usage heading and the "available switches" heading. A non-empty
		/// errorMessage is placed first.
		/// </summary>
		private string GetCommandLineOptionDescription(string argument, string optionName, string errorMessage)
		{
			StringBuilder stb = new StringBuilder();
			string samples = string.Empty;

			bool isMainError = string.IsNullOrEmpty(optionName);
			if (!string.IsNullOrEmpty(errorMessage))
			{
				stb.AppendLine();
				stb.AppendFormat(ShellSR.CmdLineInvalid, errorMessage);
				stb.AppendLine();
			}
			if (isMainError)
			{
				stb.AppendLine();
				stb.AppendLine(ShellSR.CmdLineUsage);
			}
			string exeName = Path.GetFileNameWithoutExtension(commandLine.ExecutablePath);
			IDictionary<string, string> optionsDescription = null;
			if (string.IsNullOrEmpty(argument))
			{
				stb.AppendFormat(CultureInfo.CurrentCulture,
					ShellSR.CmdLineAllParameters, exeName);
				stb.AppendLine();
				stb.AppendLine();
				stb.AppendFormat(CultureInfo.CurrentCulture,
					ShellSR.CmdLineMainDescription, exeName);

				// Form the desription for all switches \\
				optionsDescription = new Dictionary<string, string>();
				IList<Type> providers = new List<Type>();
				// Several arguments can map to one provider, so each provider type is asked once
				// and its argument descriptions are not listed twice; each key gets a "/" prefix.
				foreach (KeyValuePair<string, Guid> mapEntry in argumentMap)
				{
					ICommandLineProvider provider = (ServiceManager.Modules.LoadModule(mapEntry.Value) as ICommandLineSupport).GetCommandLineProvider(mapEntry.Key);
					if (provider != null && !providers.Contains(provider.GetType()))
					{
						providers.Add(provider.GetType());
						IDictionary<string, string> providerOptions = provider.GetArgumentsDescription();
						foreach (KeyValuePair<string, string> argument4Desc in providerOptions)
						{
							optionsDescription.Add("/" + argument4Desc.Key, argument4Desc.Value);
						}
					}
				}
				optionsDescription.Add("/" + CmdLineOptionSetup, ShellSR.CmdLineArgumentSetup);
				optionsDescription.Add("/" + CmdLineOptionReset, ShellSR.CmdLineArgumentReset);
				optionsDescription.Add("/" + CmdLineOptionArgfile, ShellSR.CmdLineDescArgfile);
			}
			else
			{
				ICommandLineProvider provider = GetCommandLineProvider(argument);
				if (provider != null)
				{
					// SortedList orders the provider's switches by name for display.
					optionsDescription = new SortedList<string, string>(provider.GetOptionsDescription(argument));
					samples = provider.GetSamples(argument, null);
				}

				string propDesc;
				// When the requested switch exists, the list shrinks to that single entry and its
				// specific samples.
				if (!isMainError && optionsDescription.TryGetValue(optionName, out propDesc))
				{
					// Show the desription for switches \\
					optionsDescription.Clear();
					samples = provider.GetSamples(argument, optionName);
					optionsDescription.Add(optionName, propDesc);
				}
				else
				{
					// Add the desription for parameter \\ 
					stb.AppendFormat(CultureInfo.CurrentCulture,
						ShellSR.CmdLineOptionParameters, exeName, argument);
					stb.AppendLine();
					stb.AppendLine();

					// Show description for parameter
					string explanation;
					// An entry with an empty key describes the argument itself; it is printed as
					// prose and removed so it does not appear among the switches.
					if (optionsDescription.TryGetValue(string.Empty, out explanation))
					{
						stb.Append(explanation);
						optionsDescription.Remove(string.Empty);
					}
				}
			}
			
			// append new line after description header
			stb.AppendLine();

			// Add the desription for switches \\
			if (isMainError)
			{
				stb.AppendLine();
				stb.AppendLine(ShellSR.CmdLineAvailableSwitches);
				stb.AppendLine();
			}
			// The Windows message box text is wrapped by measured width, 400 pixels in Tahoma,
			// using a Graphics from a throwaway control's handle; console text uses plain
			// formatting. Other modes get no switch list.
			if (GUIMode == GUIMode.Windows)
			{
				const int maxWidth = 400;
				using (Graphics gr = Graphics.FromHwnd(new Control().Handle))
				{
					stb.AppendLine(ConsoleUtils.FormatOptionsDescription(
						optionsDescription, samples, gr, WinUtils.FontTahoma, maxWidth));
				}
			}
			else if (GUIMode == GUIMode.Console)
			{
				stb.AppendLine(ConsoleUtils.FormatOptionsDescription(optionsDescription, samples));
			}

			stb.AppendLine();

			// Add the generic notice
			if (string.IsNullOrEmpty(argument))
				stb.AppendFormat(CultureInfo.CurrentCulture,
					ShellSR.CmdLineOptionUsage, exeName);
			return stb.ToString();
		}
		#endregion

		#region private void ShowCommandLineMessage(string message)
		/// <summary>
		/// Windows mode shows an information box with a single Close button, console mode writes to
		/// standard output, and any other mode shows nothing.
		/// </summary>
		private void ShowCommandLineMessage(string message)
		{
			if (GUIMode == GUIMode.Windows)
				ServiceManager.Messages.ShowCustomMessage(null, message, null,
				   new string[] { GlossaryRes.CloseButton }, 0, 0, MessageBoxIcon.Information);
			else if (GUIMode == GUIMode.Console)
				Console.WriteLine(message);
		}
		#endregion

		#region private void DetectGUIMode()
		/// <summary>
		/// Console mode is chosen in two cases. In the first, the entry assembly carries the same
		/// public key token as this assembly and exactly one title attribute reading
		/// "ConsoleLauncher"; the launcher already owns a console, so AutoUseConsole is cleared. In
		/// the second, /console is on the command line; AutoUseConsole is set so Start attaches or
		/// allocates a console. Otherwise the mode from the init parameters stays.
		/// </summary>
		private void DetectGUIMode()
		{
			// check actually running application //
			Assembly entry = Assembly.GetEntryAssembly();
			Assembly thisAssemlby = typeof(StudioShell).Assembly;
			if (entry != null)
			{
				byte[] entryToken = entry.GetName().GetPublicKeyToken();
				byte[] thisAssemblyToken = thisAssemlby.GetName().GetPublicKeyToken();
				bool isAssembliesFromTheOneProject = false;
				// The tokens are compared byte by byte; a null token, from an unsigned assembly,
				// or tokens of different lengths never match.
				if (entryToken != null && thisAssemblyToken != null && entryToken.Length == thisAssemblyToken.Length)
				{
					isAssembliesFromTheOneProject = true;
					for (int i = 0; i < entryToken.Length && isAssembliesFromTheOneProject; ++i)
						if (entryToken[i] != thisAssemblyToken[i])
							isAssembliesFromTheOneProject = false;
				}
				// to use console only assemlies are from the one project and title is ConsoleLauncher //
				if (isAssembliesFromTheOneProject)
				{
					object[] attributes = entry.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
					if (attributes != null && attributes.Length == 1 && ((AssemblyTitleAttribute)attributes[0]).Title == "ConsoleLauncher")
					{
						((StudioInitParameters)InitParameters).AutoUseConsole = false;
						GUIMode = GUIMode.Console;
						return;
					}
				}
			}

			// check command line //
			if (commandLine.HasOption(CmdLineOptionConsole))
			{
				((StudioInitParameters)InitParameters).AutoUseConsole = true;
				GUIMode = GUIMode.Console;
				return;
			}
		}
		#endregion

		/// <summary>
		/// Imported shortcuts are saved right away so they persist beyond this session.
		/// </summary>
		private static void LoadShortcuts(XmlTextReader xmlIn)
		{
			ShortcutManager shortcutManager = (ShortcutManager)ServiceManager.Shortcuts;
			shortcutManager.LoadFromXml(xmlIn);
			shortcutManager.Save();
		}

		#region protected virtual bool ResetWindowsLayout()
		/// <summary>
		/// Loads the default layout resource named in the init parameters and reports whether it
		/// loaded; the startup path ignores the result.
		/// </summary>
		protected virtual bool ResetWindowsLayout()
		{
			StudioInitParameters parameters = (StudioInitParameters)InitParameters;
			return StudioLayoutManager.LoadLayout(parameters.DefaultLayoutResourceAssembly, parameters.DefaultLayoutResourceName);
		}
		#endregion

		#region private void ResetToolbarsLayout() 
		private void ResetToolbarsLayout()
		{
			((StudioCommandBarService)ServiceManager.CommandBars).ResetToolbarsLayout();
		}
		#endregion

		#region private void ShowErrorReportInConsoleMode(object sender, Exception ex, bool terminating, bool fatal, bool showMessage)
		/// <summary>
		/// Installed by the GUIMode setter as the unhandled-exception reporter in console mode. It
		/// always prints the error message. When showMessage is false it also copies the generated
		/// report next to the executable. The file name is "Error Report", the current time and,
		/// for retries, " (i)", with spaces, dots and colons turned into underscores; for example,
		/// attempt 2 ends in "_(2).txt".
		/// </summary>
		private void ShowErrorReportInConsoleMode(object sender, Exception ex, bool terminating, bool fatal, bool showMessage)
		{
			Console.WriteLine(string.Format(ErrorsRes.ErrorGeneral, ex.Message));
			if (!showMessage)
			{
				try
				{
					string appPath = Path.GetDirectoryName(commandLine.ExecutablePath);

					string recordFile = null;
					// Up to 10 names are tried. If all exist, the last one is still used and
					// File.Copy, which does not overwrite, throws; the catch then prints the
					// failure notice.
					for (int i = 0; i < 10; i++)
					{
						string fullPathString = string.Format("{0} {1}{2}", "Error Report", DateTime.Now.ToString(), (i != 0 ? " (" + i + ")" : ""));
						fullPathString = fullPathString.Replace(' ', '_');
						fullPathString = fullPathString.Replace('.', '_');
						fullPathString = fullPathString.Replace(':', '_');
						recordFile = Path.Combine(appPath, fullPathString + ".txt");
						if (!File.Exists(recordFile))
							break;
					}

					Devart.Shell.ErrorReport.UnexpectedError unExpEx = new UnexpectedError(ex, sender, terminating, fatal);
					File.Copy(unExpEx.ReportFilePath, recordFile);

					string company = ProductInfo.GetString(ProductInfoString.Company);
					Console.WriteLine(string.Format(ShellSR.ErrorReportFileSendTip, company, recordFile));
				}
				catch
				{
					Console.WriteLine(ShellSR.FailedGenerateErrorReport);
				}
			}
		}
		#endregion

		#region private void ResetToolbarsCustomization()
		/// <summary>
		/// Resets each bar the user customized, leaving the status bar and main menu untouched. The
		/// bar collection is enumerated through CollectionBase.
		/// </summary>
		private void ResetToolbarsCustomization()
		{
			IMainForm storageObj = (IMainForm)ServiceManager.GetService(typeof(IMainForm));
			BarManager manager = (BarManager)storageObj.BarManager;
			foreach (Bar bar in (CollectionBase)manager.Bars)
			{
				if (!bar.IsStatusBar && !bar.IsMainMenu)
				{
					if (bar.IsCustomizedByUser)
						bar.Reset();
				}
			}
		}
		#endregion

		#region protected override void RegisterObjectsWithGuid()
		/// <summary>
		/// Registers factories, not instances; the service manager calls a factory when the service
		/// or tool window is first requested. Core services are always registered. Optional
		/// services and their tool windows depend on feature flags: the output window, property
		/// browser and error list each add both a service and a control, and find/replace adds two
		/// controls.
		/// </summary>
		protected override void RegisterObjectsWithGuid()
		{
			base.RegisterObjectsWithGuid();

			var parameters = (StudioInitParameters)InitParameters;

			RegisterObjectWithGuid(typeof(IMainForm).GUID, new ObjectCreator(CreateMainForm));
			RegisterObjectWithGuid(typeof(ICommandService).GUID, new ObjectCreator(CreateCommandService));
			RegisterObjectWithGuid(typeof(ICommandBarService).GUID, new ObjectCreator(CreateCommandBarService));
			RegisterObjectWithGuid(typeof(IDocumentService).GUID, new ObjectCreator(CreateDocumentService));
			RegisterObjectWithGuid(typeof(IFileChangeService).GUID, new ObjectCreator(CreateFileChangeService));
			RegisterObjectWithGuid(typeof(IWindowService).GUID, new ObjectCreator(CreateWindowService));
			RegisterObjectWithGuid(typeof(IStatusBarService).GUID, new ObjectCreator(CreateStatusBarService));

			if (parameters.Features.Shortcuts)
				RegisterObjectWithGuid(typeof(IShortcutManager).GUID, new ObjectCreator(CreateShortcutManager));
			if (parameters.Features.OutputWindow)
				RegisterObjectWithGuid(typeof(IOutputService).GUID, new ObjectCreator(CreateOutputService));
			if (parameters.Features.PropertyBrowser)
				RegisterObjectWithGuid(typeof(IPropertyBrowserService).GUID, new ObjectCreator(CreatePropertyBrowserService));
			if (parameters.Features.ErrorList)
				RegisterObjectWithGuid(typeof(IErrorListService).GUID, new ObjectCreator(CreateErrorListService));

			if (parameters.Features.DocumentOutline)
				RegisterObjectWithGuid(ToolWindows.Outline, new ObjectCreator(CreateOutlineWindowControl));
			if (parameters.Features.OutputWindow)
				RegisterObjectWithGuid(ToolWindows.Output, new ObjectCreator(CreateOutputControl));
			if (parameters.Features.PropertyBrowser)
				RegisterObjectWithGuid(ToolWindows.PropertyBrowser, new ObjectCreator(CreatePropertyBrowserControl));
			if (parameters.Features.ErrorList)
				RegisterObjectWithGuid(ToolWindows.ErrorList, new ObjectCreator(CreateErrorListControl));
			if (parameters.Features.FindReplace)
			{
				RegisterObjectWithGuid(ToolWindows.FindReplace, new ObjectCreator(CreateFindReplaceControl));
				RegisterObjectWithGuid(ToolWindows.FindResults, new ObjectCreator(CreateFindResultsControl));
			}
		}
		#endregion

		#region private object CreateCommandBarService()
		private object CreateCommandBarService()
		{
			return new StudioCommandBarService();
		}
		#endregion

		#region protected override object CreateUIContextsService()
		protected override object CreateUIContextsService()
		{
			return new StudioUIContextsService();
		}
		#endregion

		#region private object CreateCommandService()
		private object CreateCommandService()
		{
			return new CommandService();
		}
		#endregion

		#region private object CreateDocumentService()
		private object CreateDocumentService()
		{
			return new DocumentService();
		}
		#endregion  private object CreateDocumentService()
		
		#region private object CreateErrorListService()
		/// <summary>
		/// The feature check repeats the one made at registration, so a call with the feature off
		/// yields null instead of a service. The other optional factories below follow the same
		/// rule.
		/// </summary>
		private object CreateErrorListService()
		{
			if (((StudioInitParameters)InitParameters).Features.ErrorList)
				return new ErrorListService();
			return null;
		}
		#endregion private object CreateErrorListService()

		#region private object CreateFileChangeService()
		private object CreateFileChangeService()
		{
			// The file change service is constructed with the service manager's SyncInvoke.
			return new FileChangeService(ServiceManager.SyncInvoke);
		}
		#endregion private object CreateFileChangeService()
		
		#region private object CreateMainForm()
		private object CreateMainForm()
		{
			return new MainForm();
		}
		#endregion

		#region private object CreateOutputService()
		private object CreateOutputService()
		{
			if (((StudioInitParameters)InitParameters).Features.OutputWindow)
				return new StudioOutputService();
			return null;
		}
		#endregion

		#region private object CreatePropertyBrowserService()
		private object CreatePropertyBrowserService()
		{
			if (((StudioInitParameters)InitParameters).Features.PropertyBrowser)
				return new PropertyBrowserService();
			return null;
		}
		#endregion

		#region private object CreateShortcutManager()
		private object CreateShortcutManager()
		{
			if (((StudioInitParameters)InitParameters).Features.Shortcuts)
				return new ShortcutManager();
			return null;
		}
		#endregion private object CreateShortcutManager()

		#region private object CreateStatusBarService()
		private object CreateStatusBarService()
		{
			return new StudioStatusBarService();
		}
		#endregion private object CreateStatusBarService()

		#region private object CreateWindowService()
		private object CreateWindowService()
		{
			return new StudioWindowService();
		}
		#endregion

		#region UI services

		#region private object CreateOutlineWindowControl()
		/// <summary>
		/// Tool window factories return null when their feature is off, matching the conditional
		/// registration above.
		/// </summary>
		private object CreateOutlineWindowControl()
		{
			if (((StudioInitParameters)InitParameters).Features.DocumentOutline)
				return new OutlineWindowControl();
			return null;
		}
		#endregion

		#region private object CreateOutputControl()
		private object CreateOutputControl()
		{
			if (((StudioInitParameters)InitParameters).Features.OutputWindow)
				return new OutputControl();
			return null;
		}
		#endregion

		#region private object CreatePropertyBrowserControl()
		private object CreatePropertyBrowserControl()
		{
			if (((StudioInitParameters)InitParameters).Features.PropertyBrowser)
				return new PropertyBrowserControl();
			return null;
		}
		#endregion

		#region private object CreateErrorListControl()
		private object CreateErrorListControl()
		{
			if (((StudioInitParameters)InitParameters).Features.ErrorList)
				return new ErrorListControl();
			return null;
		}
		#endregion

		#region private object CreateFindReplaceControl()
		private object CreateFindReplaceControl()
		{
			if (((StudioInitParameters)InitParameters).Features.FindReplace)
				return new FindReplaceControl();
			return null;
		}
		#endregion
		#region private object CreateFindResultsControl()
		private object CreateFindResultsControl()
		{
			if (((StudioInitParameters)InitParameters).Features.FindReplace)
				return new FindResultsControl();
			return null;
		}
		#endregion
		#endregion

		#region public override void SetupUI()
		/// <summary>
		/// Command bars are defined after base UI setup; the shortcut manager is requested only
		/// after the bars and their commands exist.
		/// </summary>
		public override void SetupUI()
		{
			base.SetupUI();
			SetupCommandBars();
			ServiceManager.GetService(typeof(IShortcutManager));
		}
		#endregion

		#region GUIMode
		/// <summary>
		/// Stored in the init parameters rather than in a field. The setter acts only on a real
		/// change. Switching to Console installs ShowErrorReportInConsoleMode as the error
		/// reporter; switching to any other mode clears the reporter delegate.
		/// </summary>
		public override GUIMode GUIMode
		{
			get { return ((StudioInitParameters)InitParameters).GUIMode; }
			set
			{
				StudioInitParameters parameters = (StudioInitParameters)InitParameters;
				if (parameters.GUIMode != value)
				{
					parameters.GUIMode = value;
					Devart.Shell.ErrorReport.UnhandledExceptionHelper.ReportDelegate =
						value == GUIMode.Console
							? new Devart.Shell.ErrorReport.UnhandledExceptionHelper.
									ReportExceptionDelegate(ShowErrorReportInConsoleMode)
							: null;
				}
			}
		}
		#endregion

		#region ## IUserSettings Members
		/// <summary>
		/// Writes one settings category to XML. Nothing is written when settings management is off.
		/// Category names must match exactly, and unknown ones are ignored. Shortcuts are exported
		/// only when that feature is on.
		/// </summary>
		public void ExportSettings(string category, XmlTextWriter writer)
		{
			IShellFeatures features = InitParameters.Features;
			if (!features.SettingsManagment)
				return;

			if (category == "Shortcuts")
			{
				if (features.Shortcuts)
					((ShortcutManager)ServiceManager.Shortcuts).SaveToXml(writer);
			}
			else if (category == "ToolbarCustomization")
				StudioLayoutManager.SaveToolBarsToXml(writer);
			else if (category == "WindowLayouts")
				StudioLayoutManager.SaveWindowLayoutsToXml(GetInitialToolWindow(), writer);
			else if (category == "FindAndReplace")
				FindReplaceControl.SaveOptionsToXml(writer);
		}

		/// <summary>
		/// Reads one settings category. Shortcuts are loaded and saved directly. Any other category
		/// removes the tabbed windows and changes layout between BeginLayout and EndLayout, with
		/// EndLayout in finally so a failed import still ends the batch.
		/// </summary>
		public void ImportSettings(string category, XmlTextReader reader)
		{	
			IShellFeatures features = InitParameters.Features;
			if (!features.SettingsManagment)
				return;

			if (category == "Shortcuts")
			{
				if (features.Shortcuts)
					LoadShortcuts(reader);
			}
			else
			{
                IStudioWindowService studioWindowService = ServiceManager.Windows as IStudioWindowService;
                studioWindowService.BeginLayout();
                try
                {
                    studioWindowService.RemoveTabbedWindows();
    				if (category == "ToolbarCustomization")
    					StudioLayoutManager.LoadToolBarsFromXml(reader);
    				else if (category == "WindowLayouts")
    				{
    					StudioLayoutManager.LoadWindowLayoutsFromXml(reader);
    					// Leaves the reader past the window layout element when the loader stopped
    					// inside it, so the caller's next read starts at the following element.
    					if (reader.NodeType != XmlNodeType.EndElement)
    						reader.Skip();
    
    					// A tabbed layout read from the file is applied again through
    					// SetWindowLayout.
    					if (StudioLayoutManager.Layout == WindowsLayout.Tabbed)
    					{
    						//Since exported tabs apparently has problems with ownership
    						//set windows layout to at least dockable (as it was exported 
    						//from tabs not vs-like as it was left to before tab appearance and default)
    						StudioLayoutManager.SetWindowLayout(StudioLayoutManager.Layout);
    					}
    				}
    				else if (category == "FindAndReplace")
    					FindReplaceControl.LoadOptionsFromXml(reader);
                }
                finally
                {
                    studioWindowService.EndLayout();
                }
			}
		}

		/// <summary>
		/// Restores one category to defaults when settings management is on. Toolbars get both the
		/// default layout and a reset of user customizations; shortcuts are reset only when that
		/// feature is on.
		/// </summary>
		public void ResetSettings(string category)
		{
			IShellFeatures features = InitParameters.Features;
			if (!features.SettingsManagment)
				return;

			if (category == "ToolbarCustomization")
			{
				ResetToolbarsLayout();
				ResetToolbarsCustomization();
			}
			else if (category == "WindowLayouts")
				ResetWindowsLayout();
			else if (features.Shortcuts && category == "Shortcuts")
				((ShortcutManager)ServiceManager.Shortcuts).ResetSettings(category);
			else if (category == "FindAndReplace")
				FindReplaceControl.ResetOptions();
		}

		#endregion

		#region ## IOptionContainer Members
		/// <summary>
		/// The "EnvKeyboard" page, matched in any case, exists only when both the options window
		/// and shortcuts features are on; otherwise null is returned. Other ids go to the base
		/// shell.
		/// </summary>
		public override IOptionPage CreateOptionPage(string id)
		{
			IShellFeatures features = InitParameters.Features;
			if (string.Compare(id, "EnvKeyboard", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				if (features.OptionsWindow && features.Shortcuts)
					return new EnvShortcutOptions();
				else
					return null;
			}
			return base.CreateOptionPage(id);
		}

		/// <summary>
		/// The "Shell" group, matched in any case, is the studio's own option group; other ids go
		/// to the base shell.
		/// </summary>
		public override IOptionGroup CreateOptionGroup(string id)
		{
			if (string.Compare(id, "Shell", StringComparison.InvariantCultureIgnoreCase) == 0)
				return new StudioShellOptionGroup();
			return base.CreateOptionGroup(id);
		}
		#endregion

		#region private void Application_Idle(object sender, EventArgs e)
		/// <summary>
		/// Does startup work once, on the first idle tick after the main form is visible. The flag
		/// is cleared before the work, so a failure is reported once and not retried on every idle
		/// tick.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			if (firstIdleTick && mainForm != null && !MainForm.IsDisposed && MainForm.Visible)
			{
				try
				{
					firstIdleTick = false;
					// With /time, reports seconds from process start to this tick, rounded to
					// three decimals (2.34567 shows as 2.346).
					if (commandLine.HasOption(CmdLineOptionTime))
					{
						Process current = Process.GetCurrentProcess();
						DateTime startTime = current.StartTime;
						TimeSpan elapsed = DateTime.Now - startTime;
						double sec = elapsed.TotalSeconds;
						MessageBox.Show(MainForm, "Startup time till first idle tick is " + Math.Round(sec,3) + " seconds", "Profiling", MessageBoxButtons.OK,
							MessageBoxIcon.Information);
					}

					OnFirstIdle();
					// The update check runs after the command-line files are opened, and only when
					// the Shell/CheckUpdatesOnStartup option is true.
					if ((bool)ServiceManager.Options.GetValue("Shell", "CheckUpdatesOnStartup") == true)
						UpdateHelper.CheckUpdatesStartup(ProductInfo);
				}
				catch (Exception ex)
				{
					ServiceManager.HandleException(this, ex);
				}
			}
		}
		#endregion

		#region private void PropertyBrowser_SelectionChanged(object curSelection, object prevSelection)
		/// <summary>
		/// The caption can depend on the property browser's selection, so it is rebuilt when the
		/// selection changes.
		/// </summary>
		private void PropertyBrowser_SelectionChanged(object curSelection, object prevSelection)
		{
			if (mainForm != null)
				MainForm.UpdateCaption();
		}
		#endregion

		#region private void Documents_DocumentReloaded(IDocument document)
		/// <summary>
		/// A reloaded document can change the caption, so it is rebuilt.
		/// </summary>
		private void Documents_DocumentReloaded(IDocument document)
		{
			if (mainForm != null)
				MainForm.UpdateCaption();
		}
		#endregion

		#region private void mainForm_Load(object sender, EventArgs e)
		/// <summary>
		/// Runs when the main form loads. Each subscription or message is made only when its
		/// service exists, since optional features may not be registered. It sets the status bar to
		/// Ready, logs the start time to the General output pane and reactivates the active window.
		/// </summary>
		private void mainForm_Load(object sender, EventArgs e)
		{
			if (ServiceManager.PropertyBrowser != null)
				ServiceManager.PropertyBrowser.SelectionChanged += new BrowseObjectChangedEventHandler(PropertyBrowser_SelectionChanged);
			if (ServiceManager.Documents != null)
				ServiceManager.Documents.DocumentReloaded += new DocumentEventHandler(Documents_DocumentReloaded);
			if (ServiceManager.StatusBar != null)
				ServiceManager.StatusBar.SetText(GlossaryRes.Ready);
			if (ServiceManager.Output != null)
				ServiceManager.Output.OutputString("General", String.Format(CultureInfo.CurrentCulture, ShellSR.ApplicationStarted, DateTime.Now), false);

			if (ServiceManager.Windows != null && ServiceManager.Windows.ActiveWindow != null)
				ServiceManager.Windows.ActiveWindow.Activate(); 
		}
		#endregion

		#region private bool mainForm_WindowProcedure(ref Message m)
		/// <summary>
		/// Returns true when this handler consumed the message.
		/// </summary>
		private bool mainForm_WindowProcedure(ref Message m)
		{
			if (m.Msg == Messages.WM_COPYDATA)
			{
				// Accepted only when wParam carries this process's id, as ProcessOpenFileOption
				// sends it; other WM_COPYDATA messages pass through.
				if (Process.GetCurrentProcess().Id == (int)m.WParam)
				{
					NativeMethods.COPYDATASTRUCT cds = new NativeMethods.COPYDATASTRUCT();
					try
					{
						cds = (NativeMethods.COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.COPYDATASTRUCT));
						if (cds.cbData > 0)
						{
							byte[] data = new byte[cds.cbData];
							Marshal.Copy(cds.lpData, data, 0, cds.cbData);
							MemoryStream fs = new MemoryStream(data);
							BinaryReader reader = new BinaryReader(fs, Encoding.UTF8);
							// Reads the Int32 count and the length-prefixed UTF-8 strings in the
							// order the sender wrote them.
							int count = reader.ReadInt32();
							IList<string> args = new List<string>();
							for (int i = 0; i < count; i++)
								args.Add(reader.ReadString());
							// Set to 1 before the files are opened, so the sender sees acceptance
							// even if opening then fails.
							m.Result = new IntPtr(1);
							if (MainForm.WindowState == FormWindowState.Minimized)
								UnsafeNativeMethods.ShowWindow(MainForm.Handle, ShowWindowReason.Restore);
							UnsafeNativeMethods.SetForegroundWindow(MainForm.Handle);

							foreach (string fileToOpen in args)
								OpenFile(fileToOpen, null);
							return true;
						}
					}
					catch (MessageException ex)
					{
						Tracer.WriteException(ex);
						IMessageService msgSvc = ServiceManager.Messages;
						if (msgSvc != null)
							msgSvc.ShowError(MainForm, ex);
						return true;
					}
					catch (Exception ex)
					{
						Tracer.WriteException(ex);
					}
				}
			}
			else if (m.Msg == WM_ACTIVATEAPP)
			{
				// File change events are raised only while the application is active; they are
				// paused while it is in the background.
				if (ServiceManager.IsServiceLoaded(typeof(IFileChangeService)))
					ServiceManager.FileChange.EnableRaisingEvents = m.WParam.ToInt32() != 0;
			}
			else if (m.Msg == Messages.WM_DROPFILES)
			{
				try
				{
					byte[] fileBytes = null;
					// Index -1 asks DragQueryFileW for the number of dropped files.
					int szDropFiles = UnsafeNativeMethods.DragQueryFileW(m.WParam, -1, null, 0);
					int fileNameLength;
					List<string> droppedNames = new List<string>(szDropFiles);
					for (int i = 0; i < szDropFiles; i++)
					{
						// With a null buffer DragQueryFileW returns the name length in characters;
						// each UTF-16 character is 2 bytes, plus 2 for the terminator. For
						// "C:\a.txt" (8 characters) the buffer is 18 bytes, and 16 of them are
						// decoded.
						fileNameLength = UnsafeNativeMethods.DragQueryFileW(m.WParam, i, null, 0) * 2 + 2;
						fileBytes = new byte[fileNameLength];
						UnsafeNativeMethods.DragQueryFileW(m.WParam, i, fileBytes, fileNameLength);
						string fileNameString = Encoding.Unicode.GetString(fileBytes, 0, fileNameLength - 2);
						droppedNames.Add(fileNameString);
					}

					//check if drop target is IDependedDocument
					foreach (IDocument doc in ServiceManager.Documents)
					{
						if (doc is IDependedDocument)
						{
							if (doc.Window != null)
							{
								if (doc.Window.ActiveView != null)
								{
									if (doc.Window.ActiveView.Control is Control)
									{
										if (((Control)doc.Window.ActiveView.Control).Visible)
										{
											Point cursorPos = Cursor.Position;
											cursorPos = ((Control)doc.Window.ActiveView.Control).PointToClient(cursorPos);
											Rectangle bounds = ((Control)doc.Window.ActiveView.Control).Bounds;
											if (bounds.Contains(cursorPos))
												return false;
										}
									}
								}
							}
						}
					}

					// An application-supplied drop handler, when set, receives all dropped names
					// and replaces the default handling.
					if (ServiceManager.GetService<Devart.Shell.IShell>().InitParameters.Features.AppDropFilesHandler != null)
					{
						ServiceManager.GetService<Devart.Shell.IShell>().InitParameters.Features.AppDropFilesHandler.Invoke(droppedNames);
					}
					else
					{

						// Each file is first offered as text to the first created tool window
						// under the cursor whose hosted control is an IHierarchyDropTarget. If no
						// target reports an effect, the file is opened as a document.
						foreach (string nameProcessing in droppedNames)
						{
							DragDropEffects result = DragDropEffects.None;
							foreach (IWindow window in ServiceManager.Windows)
							{
								IToolWindow twnd = window as IToolWindow;
								if (twnd == null)
									continue;

								if (!twnd.IsControlCreated)
									continue;

								if (twnd.HostedControl == null)
									continue;

								if (twnd.HostedControl is IHierarchyDropTarget)
								{
									Point cursorPos = Cursor.Position;
									cursorPos = twnd.HostedControl.PointToClient(cursorPos);
									Rectangle bounds = twnd.HostedControl.Bounds;
									if (bounds.Contains(cursorPos))
									{
										(twnd.HostedControl as IHierarchyDropTarget).Drop(new DataObject(DataFormats.Text, nameProcessing), 0, null, null, out result);
										break;
									}
								}
							}
							if (result == DragDropEffects.None)
								OpenFile(nameProcessing, null);
						}
					}
					// Handled only when at least one file was dropped.
					return szDropFiles != 0;
				}
				catch (Exception ex)
				{					
					ServiceManager.HandleException(this, ex);
				}
				finally
				{
					// The drop handle is released on every path, including the early return and
					// after an exception.
					UnsafeNativeMethods.DragFinish(m.WParam);
				}

			}
			return false;
		}
		#endregion

		/// <summary>
		/// Cancel comes from OnIdeClosing; the layout is saved only when the close goes ahead.
		/// </summary>
		private void mainForm_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = OnIdeClosing();
			if (!e.Cancel)
				OnBeforeIdeClosed();
		}

		/// <summary>
		/// The idle handler is removed once the form has closed, so no idle work outlives the main
		/// form.
		/// </summary>
		private void mainForm_Closed(object sender, EventArgs e)
		{
			Application.Idle -= new EventHandler(Application_Idle);
		}

		#region protected void SetupCommandBars()
		/// <summary>
		/// Defines bars first and then their controls. The number passed with each item sets its
		/// order within its parent. For example, File &gt; Recent Files at 2510 sits between Print
		/// (2020) and Exit (3010). The two window popups and the undo/redo list popups are always
		/// created. Edit, View, Tools and Window are created whenever their Menu flag is set, and
		/// their Hide flags only make them start hidden.
		/// </summary>
		protected void SetupCommandBars()
		{
			ICommandService commands = ServiceManager.Commands;
			ICommandBarService storageManager = ServiceManager.CommandBars;
			StudioInitParameters parameters = (StudioInitParameters)InitParameters;

			storageManager.AddCommandBar(CommandBarType.PopupMenu, "PopupToolWindow", null, null, 0, false, null, null, Guid.Empty);
			storageManager.AddCommandBar(CommandBarType.PopupMenu, "PopupDocumentWindow", null, null, 0, false, null, null, Guid.Empty);
			storageManager.AddCommandBar(CommandBarType.PopupList, "PopupUndoList", null, null, 0, false, "UndoListPopup", "Standard", Guid.Empty);
			storageManager.AddCommandBar(CommandBarType.PopupList, "PopupRedoList", null, null, 0, false, "RedoListPopup", "Standard", Guid.Empty);

			storageManager.AddCommandBar(CommandBarType.Menu, "CRMainMenu", ShellSR.MainMenuBar_DisplayName, null, 0, true, null, null, Guid.Empty);
			if (parameters.UI.MenuFile)
				storageManager.AddCommandBar(CommandBarType.Menu, "CRFileMenu", ShellSR.FileBar_DisplayName, "CRMainMenu", 510, true, null, null, Guid.Empty);
			if (parameters.UI.MenuEdit)
				storageManager.AddCommandBar(CommandBarType.Menu, "CREditMenu", ShellSR.EditBar_DisplayName, "CRMainMenu", 520, !parameters.UI.HideMenuEdit, null, null, Guid.Empty);
			if (parameters.UI.MenuView)
				storageManager.AddCommandBar(CommandBarType.Menu, "CRViewMenu", ShellSR.ViewBar_DisplayName, "CRMainMenu", 530, !parameters.UI.HideMenuView, null, null, Guid.Empty);
			if (parameters.UI.MenuTools)
				storageManager.AddCommandBar(CommandBarType.Menu, "CRToolsMenu", ShellSR.ToolsBar_DisplayName, "CRMainMenu", 570, !parameters.UI.HideMenuTools, null, null, Guid.Empty);
			if (parameters.UI.MenuWindow)
				storageManager.AddCommandBar(CommandBarType.Menu, "CRWindowMenu", ShellSR.WindowBar_DisplayName, "CRMainMenu", 580, !parameters.UI.HideMenuWindows, null, null, Guid.Empty);
			if (parameters.UI.MenuHelp)
				storageManager.AddCommandBar(CommandBarType.Menu, "CRHelpMenu", ShellSR.MenuHelp_DisplayName, "CRMainMenu", 590, true, null, null, Guid.Empty);

			//child file bars
			if (parameters.UI.MenuFile)
			{
				if (parameters.UI.MenuFileNew)
					storageManager.AddCommandBar(CommandBarType.Menu, "CRFileNew", ShellSR.NewBar_DisplayName, "CRFileMenu", 510, true, null, null, Guid.Empty);
				// The recent-files submenu is tied to the RecentFilesMenu command, whose update
				// handler disables it while the list is empty.
				storageManager.AddCommandBar(CommandBarType.Menu, "CRRecentFilesMenu", ShellSR.FileRecentFilesBar_DisplayName, "CRFileMenu", 2510, true, "RecentFilesMenu", "Standard", Guid.Empty);
			}
			if (parameters.UI.MenuEdit)
			{
				if (parameters.Features.FindReplace)
					storageManager.AddCommandBar(CommandBarType.Menu, "CRFindReplaceMenu", ShellSR.EditFindReplaceBar_DisplayName, "CREditMenu", 2510, true, null, null, Guid.Empty);
			}
			if (parameters.UI.MenuView && parameters.UI.MenuViewOtherWindows)
			{
				storageManager.AddCommandBar(CommandBarType.Menu, "CRViewOtherWindowsMenu", ShellSR.ViewOtherWindowsBar_DisplayName, "CRViewMenu", 2510, true, null, null, Guid.Empty);
			}
			if (parameters.UI.MenuView && parameters.UI.MenuViewToolbars)
			{
				storageManager.AddCommandBar(CommandBarType.Menu, "CRViewToolbarsMenu", ShellSR.ViewToolbarsBar_DisplayName, "CRViewMenu", 3010, true, null, null, Guid.Empty);
			}

			if (parameters.UI.MenuRecentFiles)
				storageManager.AddCommandBar(CommandBarType.PopupMenu, "PopupRecentFiles", null, null, 0, false, null, null, Guid.Empty);

			// ## subcommands ##
			if (parameters.UI.MenuFileNew)
				storageManager.AddBarControl(CommandBarControlType.Command, "NewFile", "Standard", "CRFileNew", 2510, null);

			if (parameters.UI.MenuFile)
			{
				if (parameters.UI.Opening)
					storageManager.AddBarControl(CommandBarControlType.Command, "Open", "Standard", "CRFileMenu", 520, null);

				storageManager.AddBarControl(CommandBarControlType.Command, "Close", "Standard", "CRFileMenu", 530, null);

				storageManager.AddBarControl(CommandBarControlType.Command, "Save", "Standard", "CRFileMenu", 1510, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "SaveAs", "Standard", "CRFileMenu", 1520, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "SaveAll", "Standard", "CRFileMenu", 1530, null);
				if (parameters.UI.Printing)
				{
					storageManager.AddBarControl(CommandBarControlType.Command, "PageSetup", "Standard", "CRFileMenu", 2010, null);
					storageManager.AddBarControl(CommandBarControlType.Command, "Print", "Standard", "CRFileMenu", 2020, null);
				}

				storageManager.AddBarControl(CommandBarControlType.Command, "Exit", "Standard", "CRFileMenu", 3010, null);
			}

			if (parameters.UI.MenuEdit)
			{
				storageManager.AddBarControl(CommandBarControlType.Command, "Undo", "Standard", "CREditMenu", 1010, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "Redo", "Standard", "CREditMenu", 1020, null);

				storageManager.AddBarControl(CommandBarControlType.Command, "Cut", "Standard", "CREditMenu", 1510, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "Copy", "Standard", "CREditMenu", 1520, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "Paste", "Standard", "CREditMenu", 1530, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "Delete", "Standard", "CREditMenu", 1540, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "SelectAll", "Standard", "CREditMenu", 2010, null);
			}

			if (parameters.UI.MenuView)
			{
				// These View items depend on the feature flags, and for output and properties also
				// on the IDE type being Studio.
				if (parameters.Features.OutputWindow && IdeType == IdeType.Studio)
					storageManager.AddBarControl(CommandBarControlType.Command, "ShowOutput", "Standard", "CRViewMenu", 2010, null);
				if (parameters.Features.ErrorList)
					storageManager.AddBarControl(CommandBarControlType.Command, "ShowErrorList", "Standard", "CRViewMenu", 2020, null);
				if (parameters.Features.PropertyBrowser && IdeType == IdeType.Studio)
					storageManager.AddBarControl(CommandBarControlType.Command, "ShowProperties", "Standard", "CRViewMenu", 2030, null);
			}
			if (parameters.Features.FindReplace)
			{
				if (parameters.UI.MenuEdit)
				{
					storageManager.AddBarControl(CommandBarControlType.Command, "Find", "Standard", "CRFindReplaceMenu", 510, null);
					storageManager.AddBarControl(CommandBarControlType.Command, "Replace", "Standard", "CRFindReplaceMenu", 520, null);
					storageManager.AddBarControl(CommandBarControlType.Command, "FindInFiles", "Standard", "CRFindReplaceMenu", 530, null);
					storageManager.AddBarControl(CommandBarControlType.Command, "ReplaceInFiles", "Standard", "CRFindReplaceMenu", 540, null);
				}
				if(parameters.UI.MenuView)
					storageManager.AddBarControl(CommandBarControlType.Command, "ShowFindResults", "Standard", "CRViewOtherWindowsMenu", 530, null);
			}
			if (parameters.Features.DocumentOutline && parameters.UI.MenuView)
				storageManager.AddBarControl(CommandBarControlType.Command, "ShowDocOutline", "Standard", "CRViewOtherWindowsMenu", 540, null);

			if (parameters.UI.MenuView && parameters.UI.MenuViewToolbars)
			{
				if (parameters.UI.ToolbarsCustomization)
					storageManager.AddBarControl(CommandBarControlType.Command, "CustomizeUI", "Standard", "CRViewToolbarsMenu", 100, null);
			}
			if (parameters.UI.MenuTools)
			{
				// Skin items map to visual styles in ChangeSkin_Invoke and ChangeSkin_Update.
				storageManager.AddCommandBar(CommandBarType.Menu, "CRSkinsMenu", ShellSR.SkinMenu_DisplayName, "CRToolsMenu", 2510, true, "SkinMenu", "Standard", Guid.Empty);
				storageManager.AddBarControl(CommandBarControlType.Command, "SkinSilver", "Standard", "CRSkinsMenu", 510, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "SkinBlue", "Standard", "CRSkinsMenu", 520, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "SkinBlack", "Standard", "CRSkinsMenu", 530, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "SkinWindowsSeven", "Standard", "CRSkinsMenu", 540, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "SkinOldStyle", "Standard", "CRSkinsMenu", 550, null);

				if (parameters.Features.SettingsManagment)
					storageManager.AddBarControl(CommandBarControlType.Command, "SettingsWizard", "Standard", "CRToolsMenu", 2510, null);
				if (parameters.UI.ToolbarsCustomization)
					storageManager.AddBarControl(CommandBarControlType.Command, "CustomizeUI", "Standard", "CRToolsMenu", 2520, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "ResetToolbars", "Standard", "CRToolsMenu", 2530, null);
			}
			if (parameters.UI.MenuTools && parameters.Features.OptionsWindow)
				storageManager.AddBarControl(CommandBarControlType.Command, "Options", "Standard", "CRToolsMenu", 2540, null);

			if (parameters.UI.MenuHelp)
				storageManager.AddBarControl(CommandBarControlType.Command, "About", "Standard", "CRHelpMenu", 4030, null);

			if (parameters.UI.MenuWindow)
			{
				storageManager.AddBarControl(CommandBarControlType.Command, "HideWindow", "Standard", "CRWindowMenu", 510, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "Dockable", "Standard", "CRWindowMenu", 520, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "Tabbed", "Standard", "CRWindowMenu", 530, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "AutoHide", "Standard", "CRWindowMenu", 540, null);

				storageManager.AddBarControl(CommandBarControlType.Command, "AutoHideAll", "Standard", "CRWindowMenu", 1010, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "NewHorizontalGroup", "Standard", "CRWindowMenu", 1020, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "NewVerticalGroup", "Standard", "CRWindowMenu", 1030, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "NextGroup", "Standard", "CRWindowMenu", 1040, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "PreviousGroup", "Standard", "CRWindowMenu", 1050, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "CloseAllWindows", "Standard", "CRWindowMenu", 1060, null);
				storageManager.AddBarControl(CommandBarControlType.Command, "ResetWindowsLayout", "Standard", "CRWindowMenu", 1070, null);

				if (parameters.UI.OpenedWindows)
					storageManager.AddBarControl(CommandBarControlType.Command, "Windows", "Standard", "CRWindowMenu", 3099, null); // window extension items \\
			}

			// POPUP MENU for Tool Window \\
			storageManager.AddBarControl(CommandBarControlType.Command, "HideWindow", "Standard", "PopupToolWindow", 1010, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "Tabbed", "Standard", "PopupToolWindow", 1020, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "Dockable", "Standard", "PopupToolWindow", 1030, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "AutoHide", "Standard", "PopupToolWindow", 1040, null);

			storageManager.AddBarControl(CommandBarControlType.Command, "Prominent", "Standard", "PopupToolWindow", 1320, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "Rebalance", "Standard", "PopupToolWindow", 1330, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "NewHorizontalGroup", "Standard", "PopupToolWindow", 1520, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "NewVerticalGroup", "Standard", "PopupToolWindow", 1530, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "NextGroup", "Standard", "PopupToolWindow", 1540, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "PreviousGroup", "Standard", "PopupToolWindow", 1550, null);

			// POPUP MENU for Document \\
			storageManager.AddBarControl(CommandBarControlType.Command, "Save", "Standard", "PopupDocumentWindow", 530, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "Close", "Standard", "PopupDocumentWindow", 540, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "CloseAllButThis", "Standard", "PopupDocumentWindow", 550, null);

			storageManager.AddBarControl(CommandBarControlType.Command, "CopyFullPath", "Standard", "PopupDocumentWindow", 1020, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "OpenContaningFolder", "Standard", "PopupDocumentWindow", 1030, null);

			storageManager.AddBarControl(CommandBarControlType.Command, "Prominent", "Standard", "PopupDocumentWindow", 1520, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "Rebalance", "Standard", "PopupDocumentWindow", 1530, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "NewHorizontalGroup", "Standard", "PopupDocumentWindow", 2020, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "NewVerticalGroup", "Standard", "PopupDocumentWindow", 2030, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "NextGroup", "Standard", "PopupDocumentWindow", 2040, null);
			storageManager.AddBarControl(CommandBarControlType.Command, "PreviousGroup", "Standard", "PopupDocumentWindow", 2050, null);

			//create recent files commands
			if (parameters.UI.MenuRecentFiles)
			{
				// Thirty fixed slots, RecentFile0 to RecentFile29. Each is placed both in File >
				// Recent Files (order i) and in the recent-files popup (order i + 100).
				// RecentFile_Update hides the slots beyond the current list.
				for (int i = 0; i < 30; i++)
				{
					commands.AddCommand("RecentFile" + i, "Standard", "", "", "", -1, CommandBehaviour.NoUndo);
					storageManager.AddBarControl(CommandBarControlType.Command, "RecentFile" + i, "Standard", "CRRecentFilesMenu", i, null);
					storageManager.AddBarControl(CommandBarControlType.Command, "RecentFile" + i, "Standard", "PopupRecentFiles", i + 100, null);
				}
				commands.AddCommand("RecentFilesMenu", "Standard", "", "", "", -1, CommandBehaviour.Default);
			}

			// WINDOWS EXTENSION \\
			if (parameters.UI.OpenedWindows)
			{
				// Thirty window slots at orders 3000 to 3029 in the Window menu.
				for (int i = 0; i < 30; i++)
				{
					commands.AddCommand("RecentWindow" + i, "Standard", "", "", "", -1, CommandBehaviour.NoUndo);
					storageManager.AddBarControl(CommandBarControlType.Command, "RecentWindow" + i, "Standard", "CRWindowMenu", 3000 + i, null);
				}
			}
		}
		#endregion SetupCommandBars()

		#region protected void RegisterStudioCommandHandlers()
		/// <summary>
		/// Builds one ToggleToolbar&lt;name&gt; command for each toolbar, sorted by display name,
		/// and places it at that index in View &gt; Toolbars; commandToolbars records which bar
		/// each command controls. Then it binds handlers to the fixed commands, skins and recent
		/// files.
		/// </summary>
		protected void RegisterStudioCommandHandlers()
		{
			ICommandBar viewToolbars = ServiceManager.CommandBars["CRViewToolbarsMenu"];
			if (viewToolbars != null)
			{
				SortedList buttons = new SortedList();
				foreach (ICommandBar bar in ServiceManager.CommandBars)
				{
					if (bar.Type == CommandBarType.Toolbar)
						buttons.Add(bar.DisplayName, bar);
				}
				ICommandService commands = ServiceManager.Commands;
				for (int i = 0; i < buttons.Count; ++i)
				{
					ICommandBar bar = (ICommandBar)buttons.GetByIndex(i);
					ICommand cmd = commands.AddCommand("ToggleToolbar" + bar.Name, "Standard", "", bar.DisplayName, "", -1, CommandBehaviour.Default);
					viewToolbars.AddControl(cmd, CommandBarControlType.Command, i);
					commandToolbars.Add(cmd, bar);
					RegisterCommandHandlers(cmd.Name, cmd.Group, new CommandHandler(ToggleToolbar_Invoke), new CommandHandler(ToggleToolbar_Update));
				}
			}

			RegisterCommandHandlers("Exit", "Standard", new CommandHandler(Exit_Invoke), null);
			RegisterCommandHandlers("CustomizeUI", "Standard", new CommandHandler(CustomizeUI_Invoke), null);
			RegisterCommandHandlers("ResetToolbars", "Standard", new CommandHandler(ResetToolbars_Invoke), null);
			RegisterCommandHandlers("ResetWindowsLayout", "Standard", new CommandHandler(ResetWindowsLayout_Invoke), null);

			RegisterCommandHandlers("Feedback", "Standard", new CommandHandler(Feedback_Invoke), new CommandHandler(Feedback_Update));
			RegisterCommandHandlers("SuggestFeature", "Standard", new CommandHandler(SuggestFeature_Invoke), new CommandHandler(SuggestFeature_Update));
			RegisterCommandHandlers("About", "Standard", new CommandHandler(About_Invoke), new CommandHandler(About_Update));
			RegisterCommandHandlers("CopyFullPath", "Standard", new CommandHandler(CopyFullPath_Invoke), new CommandHandler(CopyFullPath_Update));
			RegisterCommandHandlers("OpenContaningFolder", "Standard", new CommandHandler(OpenContaningFolder_Invoke), new CommandHandler(OpenContaningFolder_Update));
			RegisterCommandHandlers("CheckUpdates", "Standard", new CommandHandler(CheckUpdates_Invoke), new CommandHandler(CheckUpdates_Update));

			RegisterCommandHandlers("SkinMenu", "Standard", null, new CommandHandler(SkinMenu_Update));
			RegisterCommandHandlers("SkinSilver", "Standard", new CommandHandler(ChangeSkin_Invoke), new CommandHandler(ChangeSkin_Update));
			RegisterCommandHandlers("SkinBlue", "Standard", new CommandHandler(ChangeSkin_Invoke), new CommandHandler(ChangeSkin_Update));
			RegisterCommandHandlers("SkinBlack", "Standard", new CommandHandler(ChangeSkin_Invoke), new CommandHandler(ChangeSkin_Update));
			RegisterCommandHandlers("SkinWindowsSeven", "Standard", new CommandHandler(ChangeSkin_Invoke), new CommandHandler(ChangeSkin_Update));
			RegisterCommandHandlers("SkinOldStyle", "Standard", new CommandHandler(ChangeSkin_Invoke), new CommandHandler(ChangeSkin_Update));

			// File > Recent Files: RecentFile0, RecentFile1, ... show the document service's recent files.
			RegisterCommandHandlers("RecentFilesMenu", "Standard", null, new CommandHandler(RecentFilesMenu_Update));
			// Registers handlers until the first missing RecentFileN command, so the count follows
			// what SetupCommandBars created: 30 slots, or none when the recent files menu is off.
			for (int i = 0; ServiceManager.Commands.FindCommand("RecentFile" + i, "Standard") != null; i++)
				RegisterCommandHandlers("RecentFile" + i, "Standard", new CommandHandler(RecentFile_Invoke), new CommandHandler(RecentFile_Update));

		}
		#endregion private void RegisterStudioCommandHandlers()

		#region private void CustomizeUI_Invoke(ICommand command, ref CommandStatus status, object instance)
		/// <summary>
		/// Opens the bar manager's customization dialog.
		/// </summary>
		private void CustomizeUI_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			((BarManager)this.MainForm.BarManager).Customize();
		}
		#endregion private void CustomizeUI_Invoke(ICommand command, ref CommandStatus status, object instance)

		#region private void ResetToolbars_Invoke(ICommand command, ref CommandStatus status, object instance)
		/// <summary>
		/// Toolbars are reset only after the user confirms.
		/// </summary>
		private void ResetToolbars_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (ServiceManager.Messages.AskQuestion(null, ShellSR.AppOptionsForm_ResetToolbars))
				ResetToolbarsLayout();
		}
		#endregion private void ResetToolbars_Invoke(ICommand command, ref CommandStatus status, object instance)

		/// <summary>
		/// The windows layout is reset only after the user confirms.
		/// </summary>
		private void ResetWindowsLayout_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (ServiceManager.Messages.AskQuestion(null, ShellSR.AppOptionsForm_ResetWindows))
				ResetWindowsLayout();
		}

		#region private void Exit_Invoke(ICommand command, ref CommandStatus status, object instance)
		/// <summary>
		/// Posting WM_CLOSE lets the close run after the current command returns and go through
		/// mainForm_Closing, where OnIdeClosing can cancel it.
		/// </summary>
		private void Exit_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (mainForm != null && !MainForm.IsDisposed && MainForm.IsHandleCreated)
				UnsafeNativeMethods.PostMessage(MainForm.Handle, Messages.WM_CLOSE, 0, 0);
		}
		#endregion private void Exit_Invoke(ICommand command, ref CommandStatus status, object instance)

		#region private void ToggleToolbar_Update(ICommand command, ref CommandStatus status, object instance)
		/// <summary>
		/// A command without a mapped bar, the Hashtable returning null, is disabled; otherwise its
		/// check mark mirrors the bar's visibility.
		/// </summary>
		private void ToggleToolbar_Update(ICommand command, ref CommandStatus status, object instance)
		{
			ICommandBar bar = commandToolbars[command] as ICommandBar;
			if (bar == null)
			{
				status = CommandStatus.Disabled;
				return;
			}

			command.Checked = bar.Visible;
		}
		#endregion private void ToggleToolbar_Update(ICommand command, ref CommandStatus status, object instance)

		#region private void ToggleToolbar_Invoke(ICommand command, ref CommandStatus status, object instance)
		/// <summary>
		/// Flips the visibility of the mapped bar; a command without one is disabled instead.
		/// </summary>
		private void ToggleToolbar_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ICommandBar bar = commandToolbars[command] as ICommandBar;
			if (bar == null)
			{
				status = CommandStatus.Disabled;
				return;
			}

			bar.Visible = !bar.Visible;
		}
		#endregion private void ToggleToolbar_Invoke(ICommand command, ref CommandStatus status, object instance)

		#region command handlers

		#region protected virtual void Feedback_Update(ICommand command, ref CommandStatus status, object instance)
		/// <summary>
		/// Shown and enabled only when product info supplies a feedback link.
		/// </summary>
		protected virtual void Feedback_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = command.Visible = !string.IsNullOrEmpty(ProductInfo.GetString(ProductInfoString.Feedback));
		}
		#endregion

		#region protected virtual void Feedback_Invoke(ICommand command, ref CommandStatus status, object instance)
		protected virtual void Feedback_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			MiscUtils.OpenLinkNewWindow(ServiceManager.Shell.ProductInfo.GetString(ProductInfoString.Feedback));
		}
		#endregion

		#region protected virtual void SuggestFeature_Update(ICommand command, ref CommandStatus status, object instance)
		/// <summary>
		/// Shown and enabled only when product info supplies a feature-suggestion link.
		/// </summary>
		protected virtual void SuggestFeature_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = command.Visible = !string.IsNullOrEmpty(ProductInfo.GetString(ProductInfoString.SuggestFeature));
		}
		#endregion

		#region protected virtual void SuggestFeature_Invoke(ICommand command, ref CommandStatus status, object instance)
		protected virtual void SuggestFeature_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			MiscUtils.OpenLinkNewWindow(ServiceManager.Shell.ProductInfo.GetString(ProductInfoString.SuggestFeature));
		}
		#endregion

		#region protected virtual void About_Update(ICommand command, ref CommandStatus status, object instance)
		protected virtual void About_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = command.Visible = true;
		}
		#endregion

		#region protected virtual void About_Invoke(ICommand command, ref CommandStatus status, object instance)
		/// <summary>
		/// An application-supplied About handler replaces the default About form, which is filled
		/// from product info.
		/// </summary>
		protected virtual void About_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (ServiceManager.GetService<Devart.Shell.IShell>().InitParameters.Features.AppAboutFormHandler != null)
			{
				ServiceManager.GetService<Devart.Shell.IShell>().InitParameters.Features.AppAboutFormHandler.Invoke(ProductInfo);
			}
			else
			{
				AboutFormInitParameters parameters = AboutFormInitParameters.FromProductInfo(ProductInfo);
				AboutForm.Show(ref parameters);
			}
		}
		#endregion

		#region protected virtual void CheckUpdates_Update(ICommand command, ref CommandStatus status, object instance)
		/// <summary>
		/// Keeps the command disabled whatever the state.
		/// </summary>
		protected virtual void CheckUpdates_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = false;
		}
		#endregion

		#region protected virtual void CheckUpdates_Invoke(ICommand command, ref CommandStatus status, object instance)
		protected virtual void CheckUpdates_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			UpdateHelper.CheckUpdates(ProductInfo, false);
		}
		#endregion

		/// <summary>
		/// Shown only for a file-backed active document that implements IPersistFileFormat, and
		/// enabled only once it is no longer new. A null active document makes the first test
		/// false, and the short-circuits stop before doc.IsNew is read.
		/// </summary>
		private void CopyFullPath_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument doc = ServiceManager.Documents.ActiveDocument;
			command.Visible = doc is IPersistFileFormat && ServiceManager.Documents.IsFileDocument(doc.Moniker);
			command.Enabled = command.Visible && !doc.IsNew;
		}

		private void CopyFullPath_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IPersistFileFormat fileFormat = ServiceManager.Documents.ActiveDocument as IPersistFileFormat;
			if (fileFormat != null)
				MiscUtils.SetDataToClipboard(fileFormat.FileName);
		}

		/// <summary>
		/// Same visibility and enabling rule as CopyFullPath_Update.
		/// </summary>
		private void OpenContaningFolder_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument doc = ServiceManager.Documents.ActiveDocument;
			command.Visible = doc is IPersistFileFormat && ServiceManager.Documents.IsFileDocument(doc.Moniker);
			command.Enabled = command.Visible && !doc.IsNew;
		}

		/// <summary>
		/// Explorer's /select switch opens the folder with the file highlighted; the path is quoted
		/// so spaces survive.
		/// </summary>
		private void OpenContaningFolder_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IPersistFileFormat fileFormat = ServiceManager.Documents.ActiveDocument as IPersistFileFormat;
			if (fileFormat != null)
				Process.Start("explorer", "/select,\"" + fileFormat.FileName + "\"");
		}

		#region Recent files
		/// <summary>
		/// The submenu is enabled only while the document service holds at least one recent file.
		/// </summary>
		private static void RecentFilesMenu_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = ((DocumentService)ServiceManager.Documents).RecentFiles.Count > 0;
		}

		/// <summary>
		/// RecentFileN shows the N-th recent file as "&amp;N+1 path"; the items past the list's end
		/// are hidden.
		/// </summary>
		private static void RecentFile_Update(ICommand command, ref CommandStatus status, object instance)
		{
			// For example, RecentFile2 with five recent files is shown as "&3 <short path>" with
			// the full path as tooltip; with two files it is hidden. The ampersand makes the digit
			// the item's access key.
			StringCollection files = ((DocumentService)ServiceManager.Documents).RecentFiles;
			int index = RecentFileIndex(command);
			command.Visible = command.Enabled = index < files.Count;
			if (command.Visible)
			{
				command.Text = string.Format(CultureInfo.CurrentCulture, "&{0} {1}", index + 1, FileUtils.GetShortPath(files[index]));
				command.ToolTip = files[index];
			}
		}

		/// <summary>
		/// N of the RecentFileN command.
		/// </summary>
		private static int RecentFileIndex(ICommand command)
		{
			// "RecentFile12" gives Substring(10) = "12", so index 12. A name not following that
			// pattern throws FormatException.
			return int.Parse(command.Name.Substring("RecentFile".Length), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Opens the file; one that is gone is taken out of the list when the user agrees.
		/// </summary>
		private void RecentFile_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			// The index is read against the list as it is at invoke time; declining the question
			// leaves the missing entry in place.
			DocumentService documents = (DocumentService)ServiceManager.Documents;
			int index = RecentFileIndex(command);
			string file = documents.RecentFiles[index];
			if (File.Exists(file))
				OpenFile(file, null);
			else if (ServiceManager.Messages.AskQuestion(null, file + Environment.NewLine + Environment.NewLine + ShellSR.InvalidRecentFile))
				documents.SetRecentFile(file, false);
		}
		#endregion

		private static void SkinMenu_Update(ICommand command, ref CommandStatus status, object instance)
		{
			// The skin submenu is always shown and enabled.
			command.Visible = command.Enabled = true;
		}
		/// <summary>
		/// Checks only the item matching the current visual style. A style not listed here leaves
		/// every skin item unchecked.
		/// </summary>
		private static void ChangeSkin_Update(ICommand command, ref CommandStatus status, object instance)
		{
			bool isChecked = false;
			switch (ServiceManager.VisualStyle.Style)
			{
				case VisualStyle.Whidbey: isChecked = command.Name == "SkinSilver"; break;
				case VisualStyle.Blue: isChecked = command.Name == "SkinBlue"; break;
				case VisualStyle.Black: isChecked = command.Name == "SkinBlack"; break;
				case VisualStyle.WindowsSeven: isChecked = command.Name == "SkinWindowsSeven"; break;
				case VisualStyle.Style2003: isChecked = command.Name == "SkinOldStyle"; break;
			}
			command.Enabled = true;
			command.Checked = isChecked;

		}
		/// <summary>
		/// Any name not listed, including SkinSilver, falls back to Whidbey. The style is written
		/// through the Shell option group, and finishing the edit sits in finally so the group edit
		/// is closed even if SetValue throws.
		/// </summary>
		private static void ChangeSkin_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			VisualStyle style = VisualStyle.Whidbey;
			switch (command.Name)
			{
				case "SkinBlue": style = VisualStyle.Blue; break;
				case "SkinBlack": style = VisualStyle.Black; break;
				case "SkinWindowsSeven": style = VisualStyle.WindowsSeven; break;
				case "SkinOldStyle": style = VisualStyle.Style2003; break;
			}

			IOptionGroup group = ServiceManager.Options.StartEditGroup("Shell");
			try
			{
				group.SetValue("VisualStyle", style);
			}
			finally
			{
				ServiceManager.Options.FinishEditGroup("Shell", true);
			}
		}

		#endregion

	}
}
