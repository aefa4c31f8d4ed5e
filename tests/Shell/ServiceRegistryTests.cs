/*
 * Tests how the shell finds services and modules through the registry. Services are listed under
 * Services with a Module value, modules under Modules with Assembly and Class values, and startup
 * modules are marked with Startup. Several tests build the ShellHost by hand, so entries can be
 * written before Initialize reads them. Each test then asks ServiceManager for services or modules
 * and checks what was created, loaded, reported or marked, and what disposing the shell clears.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Devart.Common;
using Devart.Shell;
using Devart.Shell.ErrorReport;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests.Shell
{
	/// <summary>
	/// This Guid is the service's id: the Services entry is named by it, and GetService compares
	/// against it.
	/// </summary>
	[Guid("5B1D3C5E-8A47-4C1E-9F11-2B7C3A9D0E41")]
	public interface IRegistryTestService
	{
	}

	/// <summary>
	/// A module the shell loads from its Modules entry; it supplies IRegistryTestService.
	/// </summary>
	public class RegistryTestModule : IModule, IRegistryTestService
	{
		public int Attached;

		public void Attach() { Attached++; }
		public void Detach() { }
		public void SetupUI() { }
		/// <summary>
		/// Answers only for IRegistryTestService, returning the module itself as the service.
		/// </summary>
		public object GetService(Guid serviceId) { return serviceId == typeof(IRegistryTestService).GUID ? this : null; }
		public IToolWindowControl CreateToolWindowControl(Guid windowId) { return null; }
	}

	/// <summary>
	/// A module that logs its life: "attach", "detach", "dispose".
	/// </summary>
	public class LoggingTestModule : IModule, IDisposable
	{
		/// <summary>
		/// Static because the shell creates the module; it is shared across tests and cleared
		/// before use.
		/// </summary>
		public static readonly List<string> Log = new List<string>();

		public void Attach() { Log.Add("attach"); }
		public void Detach() { Log.Add("detach"); }
		public void Dispose() { Log.Add("dispose"); }
		public void SetupUI() { Log.Add("setup"); }
		public object GetService(Guid serviceId) { return null; }
		public IToolWindowControl CreateToolWindowControl(Guid windowId) { return null; }
	}

	[Collection("Shell")]
	public class ServiceRegistryTests
	{
		[Fact]
		public void ServiceRegisteredForTheShellIsCreatedOnFirstUseAndKept()
		{
			using (ShellHost host = ShellHost.Start())
			{
				Assert.Same(host.Shell, ServiceManager.Shell);
				Assert.True(ServiceManager.IsServiceRegistered(typeof(IOptionService)));
				// Registered from the host's Services entries, but not created until something
				// asks for it.
				Assert.False(ServiceManager.IsServiceLoaded(typeof(IOptionService)));

				int created = 0;
				// Counts only creations of the option service among all ServiceCreated events.
				ServiceCreatedEventHandler handler = delegate(Guid id, object service) { if (id == typeof(IOptionService).GUID) created++; };
				ServiceManager.ServiceCreated += handler;
				try
				{
					IOptionService options = ServiceManager.Options;
					Assert.IsType<OptionService>(options);
					// A second read returns the same instance and does not raise ServiceCreated
					// again.
					Assert.Same(options, ServiceManager.Options);
					Assert.Equal(1, created);
					Assert.Contains(typeof(IOptionService).GUID, ServiceManager.ListLoadedServices());
				}
				finally
				{
					// ServiceCreated is static, so the handler is removed even if an assert fails.
					ServiceManager.ServiceCreated -= handler;
				}
			}
		}

		[Fact]
		public void MissingServicesKeyStopsStartupWithAppStartupFailed()
		{
			using (ShellHost host = new ShellHost())
			{
				TestShell shell = host.CreateShell();
				// No Services key was written under this root, so InitializeCore fails with the
				// AppStartupFailed message.
				MessageException ex = Assert.Throws<MessageException>(() => shell.InitializeCore());
				Assert.Equal(ErrorsRes.AppStartupFailed, ex.Message);
			}
		}

		[Fact]
		public void ServiceOfAnotherModuleLoadsThatModuleFromItsEntryOnce()
		{
			using (ShellHost host = new ShellHost())
			{
				Guid moduleId = Guid.NewGuid();
				host.RegisterService(typeof(IRegistryTestService).GUID.ToString("B"), moduleId.ToString("B"));
				host.RegisterModule(moduleId, typeof(RegistryTestModule));
				host.Initialize();

				// Initialize does not load the module; asking for its service does, and LoadModule
				// afterwards returns that same instance, attached once.
				Assert.False(((ModuleManager)ServiceManager.Modules).IsModuleLoaded(moduleId));
				RegistryTestModule module = Assert.IsType<RegistryTestModule>(ServiceManager.GetService<IRegistryTestService>());
				Assert.Same(module, ServiceManager.Modules.LoadModule(moduleId));
				Assert.Equal(1, module.Attached);
			}
		}

		[Fact]
		public void EntriesWithoutAGuidNameOrAModuleAreSkipped()
		{
			using (ShellHost host = new ShellHost())
			{
				Guid good = Guid.NewGuid(), noModule = Guid.NewGuid();
				// An entry whose name is not a Guid and one with no Module value are both left
				// out, while the good entry registers.
				host.RegisterService("not-a-guid", ShellHost.ShellModule);
				host.RegisterService(noModule.ToString("B"), null);
				host.RegisterService(good.ToString("B"), ShellHost.ShellModule);
				host.Initialize();

				Assert.True(ServiceManager.IsServiceRegistered(good));
				Assert.False(ServiceManager.IsServiceRegistered(noModule));
			}
		}

		[Fact]
		public void ModuleThatFailsToLoadIsReportedMarkedAndRetriedOnlyAfterReset()
		{
			using (ShellHost host = new ShellHost())
			{
				Guid moduleId = Guid.NewGuid(), serviceId = Guid.NewGuid();
				host.RegisterService(serviceId.ToString("B"), moduleId.ToString("B"));
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(host.Root + @"Modules\" + moduleId.ToString("B")))
				{
					key.SetValue("Assembly", typeof(RegistryTestModule).Assembly.Location);
					// A class name the assembly does not contain makes the module load fail.
					key.SetValue("Class", "No.Such.Module");
				}
				host.Initialize();

				Assert.Null(ServiceManager.GetService(serviceId));
				Assert.Single(host.Reported);
				string mark = host.Root + @"Modules\" + moduleId.ToString("B");
				// The failed load is marked with LoadFailed = 1 under the user's key for the
				// module.
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(mark))
					Assert.Equal(1, Convert.ToInt32(key.GetValue("LoadFailed")));

				// A second request neither retries nor reports: Reported still holds one error.
				Assert.Null(ServiceManager.GetService(serviceId));
				Assert.Single(host.Reported);

				((ModuleManager)ServiceManager.Modules).ResetModulesLoading();
				Assert.Null(Registry.CurrentUser.OpenSubKey(mark));
				Assert.Null(ServiceManager.GetService(serviceId));
				Assert.Equal(2, host.Reported.Count);
			}
		}

		[Fact]
		public void DisposeUnloadsServicesKeepsRegistrationsAndRemovesTheHooks()
		{
			using (ShellHost host = ShellHost.Start())
			{
				IGlobalsService globals = ServiceManager.Globals;
				globals["x"] = 1;
				host.Shell.Dispose();
				// Cleared so that the host's own Dispose does not dispose the shell a second time.
				host.Shell = null;

				Assert.False(ServiceManager.IsServiceLoaded(typeof(IShell)));
				Assert.True(ServiceManager.IsServiceRegistered(typeof(IOptionService)));
				// The globals object fetched earlier is unusable after the dispose; the test
				// expects a NullReferenceException.
				Assert.Throws<NullReferenceException>(() => globals.GetVariableExists("x"));
				// The static hooks the shell set are cleared: the exception handler, the
				// unhandled-exception helper and SyncInvoke.
				Assert.Null(ServiceManager.HandleExceptionDelegate);
				Assert.Null(UnhandledExceptionHelper.Instance);
				Assert.Null(ServiceManager.SyncInvoke);
			}
		}

		[Fact]
		public void OnlyStartupModulesLoadAtStartAndTheShellUnloadsWhatItLoaded()
		{
			using (ShellHost host = ShellHost.Start())
			{
				Guid startup = Guid.NewGuid(), later = Guid.NewGuid();
				host.RegisterModule(startup, typeof(LoggingTestModule));
				host.RegisterModule(later, typeof(LoggingTestModule));
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(host.Root + @"Modules\" + startup.ToString("B"), true))
					key.SetValue("Startup", 1);
				// Cleared after registering and before loading, so the log holds only this test's
				// entries.
				LoggingTestModule.Log.Clear();
				ModuleManager modules = (ModuleManager)ServiceManager.Modules;

				modules.LoadStartupModules();
				Assert.True(modules.IsModuleLoaded(startup));
				Assert.False(modules.IsModuleLoaded(later));

				host.Shell.Dispose();
				host.Shell = null;
				// Disposing the shell detaches and disposes the one module it loaded; no setup
				// entry appears.
				Assert.Equal(new[] { "attach", "detach", "dispose" }, LoggingTestModule.Log);
			}
		}
	}
}
