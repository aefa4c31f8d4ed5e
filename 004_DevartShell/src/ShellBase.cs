/*
 * Base class for the shell host. It holds the start-up parameters, a per-user product identifier,
 * the locale and a temporary folder, and it fills the process-wide ServiceManager. The constructor
 * reads or creates the identifier. InitializeCore then maps services to modules from the machine
 * registry, installs the unhandled-exception helper and registers the core services, and
 * InitializeCoreSettings sets up the shared synchronous-invoke object. Further services are built
 * on request by GetService from a Guid-keyed table of creator delegates, commands go through a
 * CommandTargetHelper, and Dispose clears the shared state again.
 */
using System;
using System.Net.Sockets;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Collections;
using System.ComponentModel.Design;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Microsoft.Win32;
using Devart.Common;
using Devart.Common.LicensingCore;
using Devart.Shell;
using Devart.Shell.Editor;
using Devart.Shell.Utils;
using WinParmType = System.IntPtr;
using Devart.Shell.TextEditor;
using Devart.Shell.ErrorReport;

namespace Devart.Shell {
	#region ShellBase
	/// <summary>
	/// Subclasses supply Start and ConfigFolder. The attribute fixes typeof(ShellBase).GUID, which
	/// RegisterCoreServices uses to record this instance as a module.
	/// </summary>
	[GuidAttribute("011FC400-086D-48e2-A9C1-C015EA7FD660")]
	public abstract class ShellBase : IShell, IModule, ICommandTarget, IFilterCommands, IOptionProvider, IDisposable {

		#region Fields
		private ShellInitParameters initParameters;
		/// <summary>
		/// Stays null until the first GetService call, which fills it through
		/// RegisterObjectsWithGuid.
		/// </summary>
		private Hashtable objectByGuidCreators;
		private CultureInfo localeID;
		private CommandTargetHelper commandTargetHelper;
		private string productID = null;
		/// <summary>
		/// Created on demand by TemporaryDirectory and deleted in Dispose.
		/// </summary>
		private string temporaryDirectory;
		#endregion

		#region Abstract members
		public abstract void Start();

		public abstract string ConfigFolder {
			get;
		}
		#endregion

		#region Constructors        
		public ShellBase(ShellInitParameters parameters) {
			initParameters = parameters;
      // Starts as en-us whatever the machine culture is; LocaleInfo can replace it.
      localeID = CultureInfo.GetCultureInfo("en-us");
      commandTargetHelper = new CommandTargetHelper();

      RegistryKey key = null;
      try {
        productID = null;
        // The default value of the per-user RegistryRoot key holds the identifier. If the key
        // doesn't exist, productID stays null.
        key = Registry.CurrentUser.OpenSubKey(RegistryRoot, false);
        if (key != null) {
          productID = key.GetValue(null) as string;
          if (string.IsNullOrEmpty(productID)) {
            // A new identifier is written as 32 hex digits without dashes. The key is reopened
            // writable to store it, so later runs read the same value back.
            productID = Guid.NewGuid().ToString("N");
            key.Close();
            key = Registry.CurrentUser.OpenSubKey(RegistryRoot, true);
            key.SetValue(null, productID);
          }
        }
      }
      catch { 
        // If any registry step throws, this run still gets a fresh identifier, unless one was
        // already read.
        if(string.IsNullOrEmpty(productID))
          productID = Guid.NewGuid().ToString("N");
      }
      finally {
        if (key != null)
          key.Close();
      }
    }
		#endregion

		#region ShellBase

		#region InitParameters

		public IShellInitParameters InitParameters {
			get { return initParameters; }
		}
		#endregion

		#region ProductID
		public string ProductID {
			get { return productID; }
		}
		#endregion

    #region InitializeCore
    public virtual void InitializeCore() {
      GC.AddMemoryPressure(int.MaxValue);
      // DetectServices runs first and throws MessageException when the Services key is missing, so
      // nothing after it runs in that case.
      DetectServices();
      // The helper is initialised with true for any host other than Visual Studio.
      UnhandledExceptionHelper.Initialize(IdeType != IdeType.VisualStudio);
      UnhandledExceptionHelper.Instance.AddErrorHandler(new ShellErrorHandler(this));
      RegisterCoreServices();
    }
    #endregion

		#region InitializeCoreSettings
		public virtual void InitializeCoreSettings() {
      // An existing SyncInvoke object is kept; only a null one is replaced.
      if (ServiceManager.SyncInvoke == null) {
        ServiceManager.SyncInvoke = new SynchronizeInvokeEx();
      }
      ServiceManager.SyncInvoke.UnhandledError += new EventHandler<SyncInvokeCompleteEventArgs>(SyncInvoke_UnhandledError);
		}
		#endregion

    #region RegisterCoreServices
    protected virtual void RegisterCoreServices() {
      ServiceManager.AddService(typeof(IShell).GUID, this);
      ServiceManager.AddService(typeof(IGlobalsService).GUID, new GlobalsService());
      ServiceManager.AddService(typeof(IModuleManager).GUID, CreateModuleManager());
      ServiceManager.AddService(typeof(IErrorReportService).GUID, UnhandledExceptionHelper.Instance);
      ServiceManager.Modules.SetModuleInstance(typeof(ShellBase).GUID, this);
    }
    #endregion

    #region OnIdeClosing
    protected virtual bool OnIdeClosing() {
			bool cancel = false;
			if (IdeClosing != null) {
				// Handlers get the flag by reference and run in turn, so the value left by the
				// last handler is what is returned.
				IdeClosing(ref cancel);
			}
      return cancel;
    }
    #endregion

    #region OnBeforeIdeClosed
    protected virtual void OnBeforeIdeClosed() {
      if (ModulesUnloading != null) {
        ModulesUnloading();
      }
    }
    #endregion

    #region IsRegisteredProduct
    protected internal virtual bool IsRegisteredProduct(IProductInfo productInfo) {
      ILaysenseInfo li = productInfo as ILaysenseInfo;
      // Build type comes from the shell's own ProductInfo, while the license status comes from the
      // argument. Example: a Professional build whose ILaysenseInfo status is not Valid gives
      // false; a Standard build with no ILaysenseInfo gives true.
      return ((ProductInfo.BuildType == BuildType.Standard || ProductInfo.BuildType == BuildType.Professional)) &&
        (li == null || li.LaysenseStatus == LicenseStatus.Valid);
    }
    #endregion

		#region DetectServices
		protected void DetectServices() {
			RegistryKey registryKey = null;
      try {
        // "Services" is appended to RegistryRoot directly, with no separator added.
        registryKey = Registry.LocalMachine.OpenSubKey(RegistryRoot + @"Services", false);
      }
      catch (Exception ex) {
        Tracer.WriteException(ex);
      }
      // A missing or unreadable key stops start-up with a MessageException.
      if (registryKey == null) {
        throw new MessageException(ErrorsRes.AppStartupFailed);
      }
      string[] serviceNames = null;
      try {
        serviceNames = registryKey.GetSubKeyNames();
      }            
      catch(Exception ex) {
        Tracer.WriteException(ex);
      }
			try {
				if (serviceNames != null) {
					// Each subkey name must parse as a Guid, the service id; otherwise it is
					// traced and skipped. Its Module value names the module Guid. A missing value
					// makes the Guid constructor throw, which is traced, and Guid.Empty is not
					// registered.
					foreach (string service in serviceNames) {
						Guid serviceUID = Guid.Empty;
						try {
							serviceUID = new Guid(service);
						}
            catch (Exception ex) {
              Tracer.WriteException(ex);
							continue;
						}
            RegistryKey key = null;
            try { 
              key = registryKey.OpenSubKey(service, false);
            }
            catch (Exception ex) { 
              Tracer.WriteException(ex);
            }
            if (key != null) {
              try {
                Guid module = new Guid(key.GetValue(@"Module", null) as string);
                if (module != Guid.Empty) {
                  ServiceManager.RegisterService(serviceUID, module);
                }
              }
              catch(Exception ex) {
                Tracer.WriteException(ex);
              }
              finally {
                key.Close();
              }
            }
					}
				}
			}
			finally {
				// The Services key is closed even if registration throws.
				registryKey.Close();
			}
		}
		#endregion

		#region RegisterObjectsWithGuid
		protected virtual void RegisterObjectsWithGuid() {
			// The table is rebuilt from scratch. An override can call RegisterObjectWithGuid to
			// add more creators.
			objectByGuidCreators = new Hashtable();
			RegisterObjectWithGuid(typeof(IAsyncOperationService).GUID, new ObjectCreator(CreateAsyncOperationService));
			RegisterObjectWithGuid(typeof(INavigationService).GUID, new ObjectCreator(CreateNavigationService));
			RegisterObjectWithGuid(typeof(IImageRepository).GUID, new ObjectCreator(CreateImageService));
			RegisterObjectWithGuid(typeof(IOptionService).GUID, new ObjectCreator(CreateOptionService));
      RegisterObjectWithGuid(typeof(LanguageService.ILanguagesSupplierService).GUID, new ObjectCreator(CreateLanguagesSupplierService));
      RegisterObjectWithGuid(typeof(IUIContextsService).GUID, new ObjectCreator(CreateUIContextsService));
      RegisterObjectWithGuid(typeof(IWaitService).GUID, new ObjectCreator(CreateWaitService));
    }
    #endregion

		#region RegisterObjectWithGuid
		protected void RegisterObjectWithGuid(Guid id, ObjectCreator creator) {
			// Indexer assignment, so a repeated id replaces the earlier creator instead of
			// throwing.
			objectByGuidCreators[id] = creator;
        }
        #endregion

        #region Creation methods
        protected virtual object CreateModuleManager() {
            return new ModuleManager();
        }

        private object CreateNavigationService() {
            return new NavigationService();
        }

        private object CreateAsyncOperationService() {
            return new AsyncOperationService();
        }

        private object CreateImageService() {
            // Hands back the shared ImageService.ImageRepository instead of a new object.
            return ImageService.ImageRepository;
        }

        private object CreateWaitService() {
            return new WaitService();
        }

        protected object CreateOptionService() {
            return new OptionService();
        }

        private object CreateLanguagesSupplierService() {
            return new LanguageService.LanguagesSupplierService();
        }

        protected virtual object CreateUIContextsService() {
            return new UIContextsService();
        }
        #endregion
		#endregion
		#region IShell Members

		#region public properties
		public string ApplicationName {
			get {
				return initParameters.ApplicationName; 
			}
		}

		public IdeType IdeType {
			get { 
				return initParameters.IdeType; 
			}
		}

		public Version IdeVersion {
			get { 
				return initParameters.IdeVersion;
			}
        }

        public string IdeEdition {
            get {
                return initParameters.IdeEdition;
            }
        }

        public string RegistryRoot {
			get {
				return initParameters.RegistryRoot; 
			}
		}

		public IProductInfo ProductInfo {
			get {
				return initParameters.ProductInfo; 
			}
		}

		public CultureInfo LocaleInfo {
			get { 
				return localeID; 
			}
			set {
				if (ReferenceEquals(value, localeID))
					return;
				localeID = value;
			}
		}

		public string TemporaryDirectory {
			get {
				// The folder is created on first use, and again if it has since been removed from
				// disk.
				if (string.IsNullOrEmpty(temporaryDirectory) || !Directory.Exists(temporaryDirectory)) {
					temporaryDirectory = FileUtils.GenerateTempDirectoryPath();
					Directory.CreateDirectory(temporaryDirectory);
				}
				return temporaryDirectory;
			}
		}

		#endregion

		public event IdeClosingEventHandler IdeClosing;
        public event ModulesUnloadingEventHandler ModulesUnloading;

		#region public methods
		public virtual void Attach() {}

		public virtual void Detach() {}

		public virtual IToolWindowControl CreateToolWindowControl(Guid windowId) {
      // Tool windows are looked up in the same creator table. Null comes back when no creator
      // exists or the object is not an IToolWindowControl.
      return GetService(windowId) as IToolWindowControl;
		}

		public virtual void SetupUI() {}

		public virtual object GetService(Guid serviceId) {
			// An unknown id returns null. Each call runs the creator again, so apart from the
			// image repository every service comes back as a new instance.
			if (objectByGuidCreators == null) {
				RegisterObjectsWithGuid();
			}
			ObjectCreator creator = objectByGuidCreators[serviceId] as ObjectCreator;
			if (creator != null) {
				return creator();
			}
			return null;
		}
  
		public virtual IOptionGroup CreateOptionGroup(string id) {
			return null;
		}

		public virtual IOptionPage CreateOptionPage(string id) {
			return null;
		}
		#endregion
		#endregion
    #region ICommandTarget Members

    #region properties
    public String ShortcutContext {
      get {
        return string.Empty;
      }
    }
    #endregion

    public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update) {
      commandTargetHelper.RegisterCommandHandlers(commandName, commandGroup, invoke, update);
    }

    public CommandStatus UpdateCommand(ICommand command, object instance) {
      return commandTargetHelper.UpdateCommand(command, instance);
    }

    public CommandStatus InvokeCommand(ICommand command, object instance) {
      return commandTargetHelper.InvokeCommand(command, instance);
    }

    #endregion

    #region ICommandsFilter Members

    public void AddCommandsFilter(ICommandTarget target) {
      commandTargetHelper.AddCommandsFilter(target);
    }

    public void RemoveCommandsFilter(ICommandTarget target) {
      commandTargetHelper.RemoveCommandsFilter(target);
    }

    #endregion

    /// <summary>
    /// Errors raised through the synchronous-invoke object go to ServiceManager exception handling.
    /// </summary>
    private void SyncInvoke_UnhandledError(object sender, SyncInvokeCompleteEventArgs e) {
      ServiceManager.HandleException(sender, e.Exception);
    }

    #region Dispose
    public virtual void Dispose() {
			if (temporaryDirectory != null && temporaryDirectory != string.Empty) {
				FileUtils.DeleteTemporaryDirectory(temporaryDirectory);
			}
			// The module manager is taken before the services are removed, so modules are unloaded
			// after the service table is cleared.
			ModuleManager moduleManager = ServiceManager.Modules as ModuleManager;
      ServiceManager.RemoveAllServices();
			if (moduleManager != null) {
				moduleManager.UnloadAllModules();
      }
			// The tracer and exception helper close only after modules unload. SyncInvoke is
			// disposed last and reset to null, so a later InitializeCoreSettings creates a new
			// one.
			Tracer.Close();
      UnhandledExceptionHelper.Terminate();      
      if (ServiceManager.SyncInvoke != null) { 
        ServiceManager.SyncInvoke.Dispose();
        ServiceManager.SyncInvoke = null;
      }
		}
		#endregion
	}
	#endregion
}
