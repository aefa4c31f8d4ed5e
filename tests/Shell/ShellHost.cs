using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.ErrorReport;
using Devart.Shell.Studio;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests.Shell
{
	/// <summary>
	/// The shell keeps its services in the static ServiceManager, so the shell tests run one at a
	/// time and apart from every other collection.
	/// </summary>
	[CollectionDefinition("Shell", DisableParallelization = true)]
	public class ShellCollection
	{
	}

	/// <summary>
	/// The smallest ShellBase the tests can start: it offers the "Shell" option group (also as
	/// "Other", a second settings category) and the services that 003's Shell adds on top of
	/// ShellBase.
	/// </summary>
	internal sealed class TestShell : ShellBase
	{
		public TestShell(ShellInitParameters parameters)
			: base(parameters)
		{
		}

		public override void Start()
		{
		}

		public override string ConfigFolder
		{
			get { return Path.GetTempPath(); }
		}

		public override IOptionGroup CreateOptionGroup(string id)
		{
			return id == "Shell" || id == "Other" ? new StudioShellOptionGroup() : null;
		}

		protected override void RegisterObjectsWithGuid()
		{
			base.RegisterObjectsWithGuid();
			RegisterObjectWithGuid(typeof(ICommandService).GUID, delegate { return new CommandService(); });
			RegisterObjectWithGuid(typeof(IShortcutManager).GUID, delegate { return new ShortcutManager(); });
			RegisterObjectWithGuid(typeof(IErrorListService).GUID, delegate { return new ErrorListService(); });
			RegisterObjectWithGuid(typeof(IFileChangeService).GUID, delegate { return new FileChangeService(ServiceManager.SyncInvoke); });
		}

		/// <summary>
		/// As StudioShell does: the shortcut manager leaves the application's message filters.
		/// </summary>
		public override void Dispose()
		{
			IDisposable shortcuts = ServiceManager.TryGetService<IShortcutManager>() as IDisposable;
			if (shortcuts != null)
				shortcuts.Dispose();
			base.Dispose();
		}
	}

	/// <summary>
	/// A throwaway registry root (HKLM for the installation, HKCU for the user) with the shell's
	/// own services registered under Services, and the shell started on it. Dispose stops the
	/// shell and deletes both keys.
	/// </summary>
	internal sealed class ShellHost : IDisposable
	{
		public const string ShellModule = "{011FC400-086D-48e2-A9C1-C015EA7FD660}";

		public static readonly Type[] ShellServices = new Type[]
		{
			typeof(IOptionService), typeof(ICommandService), typeof(IShortcutManager),
			typeof(IErrorListService), typeof(IFileChangeService)
		};

		public readonly string Root;
		public TestShell Shell;
		public readonly List<Exception> Reported = new List<Exception>();
		/// <summary>
		/// For each reported error, whether the policy shows it as a plain message.
		/// </summary>
		public readonly List<bool> ShownAsMessage = new List<bool>();

		public ShellHost()
		{
			Root = @"Software\ProgramTestsShell\" + Guid.NewGuid().ToString("N") + @"\";
			Registry.CurrentUser.CreateSubKey(Root).Close();
		}

		/// <summary>
		/// The shell's product (ShellInitParameters.ProductInfo); none unless given to Start.
		/// </summary>
		public IProductInfo ProductInfo;

		/// <summary>
		/// Registers the shell's services and starts the shell.
		/// </summary>
		public static ShellHost Start(IProductInfo productInfo = null)
		{
			ShellHost host = new ShellHost();
			host.ProductInfo = productInfo;
			try
			{
				foreach (Type service in ShellServices)
					host.RegisterService(service.GUID.ToString("B"), ShellModule);
				host.Initialize();
				return host;
			}
			catch
			{
				host.Dispose();
				throw;
			}
		}

		/// <summary>
		/// HKLM\Root\Services\{name}, with "Module" set unless module is null.
		/// </summary>
		public void RegisterService(string name, string module)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root + @"Services\" + name))
				if (module != null)
					key.SetValue("Module", module);
		}

		public void RegisterModule(Guid moduleId, Type moduleType)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root + @"Modules\" + moduleId.ToString("B")))
			{
				key.SetValue("Assembly", moduleType.Assembly.Location);
				key.SetValue("Class", moduleType.FullName);
			}
		}

		public TestShell CreateShell()
		{
			ShellInitParameters parameters = new ShellInitParameters();
			parameters.ApplicationName = "ProgramTests";
			parameters.RegistryRoot = Root;
			parameters.IdeType = IdeType.Studio;
			parameters.ProductInfo = ProductInfo;
			return new TestShell(parameters);
		}

		/// <summary>
		/// Errors the shell reports go to Reported instead of a message box.
		/// </summary>
		public void Initialize()
		{
			Shell = CreateShell();
			Shell.InitializeCore();
			Shell.InitializeCoreSettings();
			UnhandledExceptionHelper.ReportDelegate = delegate(object sender, Exception ex, bool terminating, bool fatal, bool showMessage)
			{
				Reported.Add(ex);
				ShownAsMessage.Add(showMessage);
			};
		}

		/// <summary>
		/// Runs the UI thread's queue until the condition holds or the time (ms) has passed.
		/// </summary>
		public static bool Pump(Func<bool> until, int milliseconds = 3000)
		{
			for (int i = 0; i < milliseconds / 20; i++)
			{
				Application.DoEvents();
				if (until())
					return true;
				Thread.Sleep(20);
			}
			return until();
		}

		public void Dispose()
		{
			UnhandledExceptionHelper.ReportDelegate = null;
			if (Shell != null)
				Shell.Dispose();
			Shell = null;
			Registry.LocalMachine.DeleteSubKeyTree(Root, false);
			Registry.CurrentUser.DeleteSubKeyTree(Root, false);
			foreach (RegistryKey hive in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
				using (RegistryKey parent = hive.OpenSubKey(@"Software\ProgramTestsShell"))
					if (parent != null && parent.SubKeyCount == 0 && parent.ValueCount == 0)
						hive.DeleteSubKeyTree(@"Software\ProgramTestsShell", false);
		}
	}
}
