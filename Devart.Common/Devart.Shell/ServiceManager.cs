using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	/// <summary>
	/// A service the shell unloads when it removes its services.
	/// </summary>
	public interface IService
	{
		void Unload();
	}

	public delegate void ServiceCreatedEventHandler(Guid serviceId, object service);

	public delegate void ExceptionHandlerDelegate(object sender, Exception exception);

	/// <summary>
	/// The shell's service locator. A service is known by the GUID of its interface. It is either
	/// added as an instance (AddService) or registered with the module that owns it
	/// (RegisterService); a registered service is created through the module's GetService on first
	/// use and kept from then on.
	/// </summary>
	public static class ServiceManager
	{
		private static readonly object syncRoot = new object();
		private static readonly Dictionary<Guid, object> loadedServices = new Dictionary<Guid, object>();
		private static readonly List<Guid> loadOrder = new List<Guid>();
		private static readonly Dictionary<Guid, Guid> serviceModules = new Dictionary<Guid, Guid>();
		private static ISynchronizeInvokeEx syncInvoke;
		private static IWin32Window mainWindow;
		private static ExceptionHandlerDelegate handleExceptionDelegate;
		private static bool isUnloading;

		/// <summary>
		/// Raised for every service added or created, after it is stored.
		/// </summary>
		public static event ServiceCreatedEventHandler ServiceCreated;

		#region Registry

		/// <summary>
		/// Records the module that owns a service; the service is created when first asked for.
		/// </summary>
		public static void RegisterService(Guid serviceId, Guid moduleId)
		{
			CheckServiceId(serviceId);
			lock (syncRoot)
			{
				serviceModules[serviceId] = moduleId;
				isUnloading = false;
			}
		}

		/// <summary>
		/// Stores a service instance, replacing an earlier one with the same id.
		/// </summary>
		public static void AddService(Guid serviceId, object service)
		{
			if (service == null)
				throw new ArgumentNullException("service");
			CheckServiceId(serviceId);
			lock (syncRoot)
			{
				if (!loadedServices.ContainsKey(serviceId))
					loadOrder.Add(serviceId);
				loadedServices[serviceId] = service;
				isUnloading = false;
			}
			OnServiceCreated(serviceId, service);
		}

		/// <summary>
		/// Service ids are interface GUIDs; an interface without a Guid attribute has an empty one
		/// under Mono, which would mix services up.
		/// </summary>
		private static void CheckServiceId(Guid serviceId)
		{
			if (serviceId == Guid.Empty)
				throw new ArgumentException("A service id must not be empty; give the service interface a Guid attribute.", "serviceId");
		}

		public static bool IsServiceLoaded(Guid serviceId)
		{
			lock (syncRoot)
				return loadedServices.ContainsKey(serviceId);
		}

		public static bool IsServiceLoaded(Type serviceType)
		{
			return IsServiceLoaded(serviceType.GUID);
		}

		/// <summary>
		/// True for a service that is loaded or has an owning module.
		/// </summary>
		public static bool IsServiceRegistered(Guid serviceId)
		{
			lock (syncRoot)
				return loadedServices.ContainsKey(serviceId) || serviceModules.ContainsKey(serviceId);
		}

		public static bool IsServiceRegistered(Type serviceType)
		{
			return IsServiceRegistered(serviceType.GUID);
		}

		/// <summary>
		/// The ids of all services, loaded or registered.
		/// </summary>
		public static Guid[] ListServices()
		{
			lock (syncRoot)
			{
				List<Guid> result = new List<Guid>(loadOrder);
				foreach (Guid serviceId in serviceModules.Keys)
					if (!loadedServices.ContainsKey(serviceId))
						result.Add(serviceId);
				return result.ToArray();
			}
		}

		/// <summary>
		/// The ids of the services created so far, in creation order.
		/// </summary>
		public static Guid[] ListLoadedServices()
		{
			lock (syncRoot)
				return loadOrder.ToArray();
		}

		/// <summary>
		/// Drops every loaded service, newest first, calling IService.Unload on those that have it.
		/// Registrations stay, so the services can be created again. IsUnloading stays true until
		/// a service is added or registered again.
		/// </summary>
		public static void RemoveAllServices()
		{
			List<object> services = new List<object>();
			lock (syncRoot)
			{
				isUnloading = true;
				for (int i = loadOrder.Count - 1; i >= 0; i--)
					services.Add(loadedServices[loadOrder[i]]);
				loadedServices.Clear();
				loadOrder.Clear();
			}
			foreach (object service in services)
			{
				IService unloadable = service as IService;
				if (unloadable == null)
					continue;
				try
				{
					unloadable.Unload();
				}
				catch (Exception ex)
				{
					Tracer.WriteException(ex);
				}
			}
		}

		public static bool IsUnloading
		{
			get { return isUnloading; }
		}

		#endregion

		#region Getting services

		/// <summary>
		/// Returns the service, creating a registered one through its module on first use. Returns
		/// null when the service is unknown or its module does not supply it.
		/// </summary>
		public static object GetService(Guid serviceId)
		{
			Guid moduleId;
			lock (syncRoot)
			{
				object service;
				if (loadedServices.TryGetValue(serviceId, out service))
					return service;
				if (!serviceModules.TryGetValue(serviceId, out moduleId))
					return null;
			}
			IModuleManager modules = Modules;
			if (modules == null)
				return null;
			IModule module = modules.LoadModule(moduleId);
			if (module == null)
				return null;
			object created = module.GetService(serviceId);
			if (created == null)
				return null;
			lock (syncRoot)
			{
				object service;
				// The module may have added the service itself while creating it.
				if (loadedServices.TryGetValue(serviceId, out service))
					return service;
				loadedServices[serviceId] = created;
				loadOrder.Add(serviceId);
			}
			OnServiceCreated(serviceId, created);
			return created;
		}

		public static object GetService(Type serviceType)
		{
			return GetService(serviceType.GUID);
		}

		public static T GetService<T>() where T : class
		{
			return GetService(typeof(T).GUID) as T;
		}

		/// <summary>
		/// Returns the service only when it is already loaded; nothing is created.
		/// </summary>
		public static object TryGetService(Guid serviceId)
		{
			object service;
			lock (syncRoot)
				loadedServices.TryGetValue(serviceId, out service);
			return service;
		}

		public static T TryGetService<T>() where T : class
		{
			return TryGetService(typeof(T).GUID) as T;
		}

		private static void OnServiceCreated(Guid serviceId, object service)
		{
			ServiceCreatedEventHandler handler = ServiceCreated;
			if (handler != null)
				handler(serviceId, service);
		}

		#endregion

		#region Exceptions

		/// <summary>
		/// Set by the shell's error reporting; HandleException goes to it when set.
		/// </summary>
		public static ExceptionHandlerDelegate HandleExceptionDelegate
		{
			get { return handleExceptionDelegate; }
			set { handleExceptionDelegate = value; }
		}

		/// <summary>
		/// Reports an exception to the user. Without a handler an aborted operation is only traced,
		/// a MessageException shows its text and any other exception shows as an error.
		/// </summary>
		public static void HandleException(object sender, Exception exception)
		{
			ExceptionHandlerDelegate handler = handleExceptionDelegate;
			if (handler != null)
			{
				handler(sender, exception);
				return;
			}
			Tracer.WriteException(exception);
			if (exception is OperationAbortedException)
				return;
			IMessageService messages = TryGetService<IMessageService>();
			if (messages != null)
				messages.ShowError(mainWindow, exception.Message);
			else
				MessageBox.Show(mainWindow, exception.Message, Application.ProductName, MessageBoxButtons.OK,
					exception is MessageException ? MessageBoxIcon.Warning : MessageBoxIcon.Error);
		}

		/// <summary>
		/// Writes an exception to the trace only.
		/// </summary>
		public static void TraceException(object sender, Exception exception)
		{
			Tracer.WriteException(exception);
		}

		#endregion

		#region Shell services

		public static IWin32Window MainWindow
		{
			get { return mainWindow; }
			set { mainWindow = value; }
		}

		/// <summary>
		/// Set by the shell at start; not a registered service.
		/// </summary>
		public static ISynchronizeInvokeEx SyncInvoke
		{
			get { return syncInvoke; }
			set { syncInvoke = value; }
		}

		public static IShell Shell
		{
			get { return GetService<IShell>(); }
		}

		public static IModuleManager Modules
		{
			get { return GetService<IModuleManager>(); }
		}

		public static IVisualStyleService VisualStyle
		{
			get { return GetService<IVisualStyleService>(); }
		}

		public static IImageRepository Images
		{
			get { return GetService<IImageRepository>(); }
		}

		public static IWindowService Windows
		{
			get { return GetService<IWindowService>(); }
		}

		public static IDocumentService Documents
		{
			get { return GetService<IDocumentService>(); }
		}

		public static IHelpService Help
		{
			get { return GetService<IHelpService>(); }
		}

		public static IOptionService Options
		{
			get { return GetService<IOptionService>(); }
		}

		public static IMessageService Messages
		{
			get { return GetService<IMessageService>(); }
		}

		public static IStatusBarService StatusBar
		{
			get { return GetService<IStatusBarService>(); }
		}

		public static IDebuggerService Debugger
		{
			get { return GetService<IDebuggerService>(); }
		}

		public static IWaitService Wait
		{
			get { return GetService<IWaitService>(); }
		}

		public static ICommandBarService CommandBars
		{
			get { return GetService<ICommandBarService>(); }
		}

		public static IShortcutManager Shortcuts
		{
			get { return GetService<IShortcutManager>(); }
		}

		public static ICommandService Commands
		{
			get { return GetService<ICommandService>(); }
		}

		public static IGlobalsService Globals
		{
			get { return GetService<IGlobalsService>(); }
		}

		public static IErrorListService ErrorList
		{
			get { return GetService<IErrorListService>(); }
		}

		public static IFileChangeService FileChange
		{
			get { return GetService<IFileChangeService>(); }
		}

		public static IUIContextsService UIContexts
		{
			get { return GetService<IUIContextsService>(); }
		}

		public static IUIShell UIShell
		{
			get { return GetService<IUIShell>(); }
		}

		/// <summary>
		/// The shell's locale, or the current UI culture before there is a shell.
		/// </summary>
		public static System.Globalization.CultureInfo CultureInfo
		{
			get
			{
				IShell shell = TryGetService<IShell>();
				return shell != null && shell.LocaleInfo != null ? shell.LocaleInfo : System.Globalization.CultureInfo.CurrentUICulture;
			}
		}

		public static IProjectService Projects
		{
			get { return GetService<IProjectService>(); }
		}

		public static ITextEditorService TextEditors
		{
			get { return GetService<ITextEditorService>(); }
		}

		public static IPropertyBrowserService PropertyBrowser
		{
			get { return GetService<IPropertyBrowserService>(); }
		}

		public static IOutputService Output
		{
			get { return GetService<IOutputService>(); }
		}

		#endregion
	}
}
