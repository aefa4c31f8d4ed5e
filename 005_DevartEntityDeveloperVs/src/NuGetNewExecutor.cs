/*
 * Installs a NuGet package by building an Install-Package command and running it in NuGet's
 * PowerShell host inside Visual Studio. Every NuGet type is reached by reflection through its
 * assembly-qualified name. Each lookup is a static property that resolves and caches its member on
 * first use and throws InvalidOperationException if the member is missing. ExecNuGetCommand
 * creates the host with a fresh RestoreEventPublisher, and builds an OutputConsole from the
 * shell's output window and UI shell services. It starts the console dispatcher, initializes the
 * host with that console, writes header lines and then executes the command.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Forms;

namespace Devart.EntityDeveloper.Vs {
    /// <summary>
    /// A static helper collection to work with newer versions of the NuGet Package Manager. It uses reflection to call the NuGet API.
    /// </summary>
    static class NuGetNewExecutor {
        #region NuGetConsole reflection

        /// <summary>PowerShellHostService.CreateHost(string name, RestoreEventPublisher publisher, bool isAsync)</summary>
        static MethodInfo PowerShellHostService_CreateHostMethod {
            // The lookup happens once. Type.GetType with throwOnError set to true throws if the
            // assembly or type cannot be loaded.
            get {
                if (m_PowerShellHostService_CreateHostMethod == null) {
                    var powerShellHostServiceType = Type.GetType("NuGetConsole.Host.PowerShell.Implementation.PowerShellHostService, NuGetConsole.Host.PowerShell", true);
                    // This lookup is by name only, so more than one public static CreateHost
                    // overload would raise AmbiguousMatchException.
                    m_PowerShellHostService_CreateHostMethod = powerShellHostServiceType.GetMethod("CreateHost", BindingFlags.Static | BindingFlags.Public);
                    if (m_PowerShellHostService_CreateHostMethod == null)
                        throw new InvalidOperationException("NuGetConsole.Host.PowerShell.Implementation.PowerShellHostService.CreateHost not found.");
                }
                return m_PowerShellHostService_CreateHostMethod;
            }
        }

        /// <summary>IConsole.Dispatcher</summary>
        static PropertyInfo Console_DispatcherProperty {
            get {
                if (m_Console_DispatcherProperty == null) {
                    m_Console_DispatcherProperty = ConsoleType.GetProperty("Dispatcher");
                    if (m_Console_DispatcherProperty == null)
                        throw new InvalidOperationException("NuGetConsole.IConsole.Dispatcher not found.");
                }
                return m_Console_DispatcherProperty;
            }
        }

        /// <summary>NuGetConsole.IConsoleDispatcher.Start</summary>
        static MethodInfo Dispatcher_StartMethod {
            get {
                if (m_Dispatcher_StartMethod == null) {
                    // Start is looked up on the declared type of the Dispatcher property, not on
                    // the runtime type of the dispatcher object.
                    m_Dispatcher_StartMethod = Console_DispatcherProperty.PropertyType.GetMethod("Start", new Type[] { });
                    if (m_Dispatcher_StartMethod == null)
                        throw new InvalidOperationException("NuGet.VisualStudio.IConsoleDispatcher.Start not found.");
                }
                return m_Dispatcher_StartMethod;
            }
        }

        /// <summary>IConsole.WriteLine</summary>
        static MethodInfo Console_WriteLineMethod {
            get {
                if (m_Console_WriteLineMethod == null) {
                    // The parameter list selects the WriteLine(string) overload.
                    m_Console_WriteLineMethod = ConsoleType.GetMethod("WriteLine", new Type[] { typeof(string) });
                    if (m_Console_WriteLineMethod == null)
                        throw new InvalidOperationException("NuGet.VisualStudio.IConsole.WriteLine not found.");
                }
                return m_Console_WriteLineMethod;
            }
        }

        /// <summary>IConsole.Clear</summary>
        static MethodInfo Console_ClearMethod {
            get {
                if (m_Console_ClearMethod == null) {
                    m_Console_ClearMethod = ConsoleType.GetMethod("Clear", new Type[] { });
                    if (m_Console_ClearMethod == null)
                        throw new InvalidOperationException("NuGet.VisualStudio.IConsole.Clear not found.");
                }
                return m_Console_ClearMethod;
            }
        }

        /// <summary>IHost.Initialize</summary>
        static MethodInfo Host_InitializeMethod {
            get {
                if (m_Host_InitializeMethod == null) {
                    // The parameter type is the concrete OutputConsole type, so Initialize must
                    // accept exactly that type to be found.
                    m_Host_InitializeMethod = HostType.GetMethod("Initialize", new Type[] { ConsoleType });
                    if (m_Host_InitializeMethod == null)
                        throw new InvalidOperationException("NuGetConsole.IHost.Initialize not found.");
                }
                return m_Host_InitializeMethod;
            }
        }

        /// <summary>IHost.Execute</summary>
        static MethodInfo Host_ExecuteMethod {
            get {
                if (m_Host_ExecuteMethod == null) {
                    // Matches Execute(console, string, object[]); Host_Execute passes an empty
                    // array as the last argument.
                    m_Host_ExecuteMethod = HostType.GetMethod("Execute", new Type[] { ConsoleType, typeof(string), typeof(object[]) });
                    if (m_Host_ExecuteMethod == null)
                        throw new InvalidOperationException("NuGetConsole.IHost.Execute not found.");
                }
                return m_Host_ExecuteMethod;
            }
        }

        static MethodInfo m_PowerShellHostService_CreateHostMethod;
        static PropertyInfo m_Console_DispatcherProperty;
        static MethodInfo m_Dispatcher_StartMethod;
        static MethodInfo m_Console_WriteLineMethod;
        static MethodInfo m_Console_ClearMethod;
        static MethodInfo m_Host_InitializeMethod;
        static MethodInfo m_Host_ExecuteMethod;
        /// <summary>
        /// The host is resolved as an interface from NuGet.VisualStudio.Common, and its methods are
        /// looked up there.
        /// </summary>
        static Type HostType {
            get {
                if (m_HostType == null)
                    m_HostType = Type.GetType("NuGet.VisualStudio.IHost, NuGet.VisualStudio.Common", true);
                return m_HostType;
            }
        }
        /// <summary>
        /// This concrete class is both instantiated by Activator in ExecNuGetCommand and used for
        /// the WriteLine, Clear and Dispatcher lookups.
        /// </summary>
        static Type ConsoleType {
            get {
                if (m_ConsoleType == null)
                    m_ConsoleType = Type.GetType("NuGetConsole.OutputConsole, NuGet.Console", true);
                return m_ConsoleType;
            }
        }
        static Type m_HostType;
        static Type m_ConsoleType;
        /// <summary>
        /// Only the constructor is cached. The logger argument and the publisher are created anew
        /// on each call.
        /// </summary>
        static ConstructorInfo m_RestoreEventPublisher_Constructor;

        /// <summary>
        /// Constructs a Lazy&lt;ILogger&gt; with its parameterless constructor. It then finds the
        /// RestoreEventPublisher constructor whose single parameter is exactly that closed Lazy
        /// type.
        /// </summary>
        static object RestoreEventPublisher_Constructor() {
            var lazyType = typeof(System.Lazy<>).MakeGenericType(new[] { Type.GetType("NuGet.Common.ILogger, NuGet.Common", true) });
            object logger = lazyType.GetConstructor(new Type[0]).Invoke(null);

            if (m_RestoreEventPublisher_Constructor == null) {
                var restorePublisher = Type.GetType("NuGet.SolutionRestoreManager.RestoreEventPublisher, NuGet.SolutionRestoreManager", true);
                m_RestoreEventPublisher_Constructor = restorePublisher.GetConstructor(new[] { logger.GetType() });

                if (m_RestoreEventPublisher_Constructor == null)
                    throw new InvalidOperationException("NuGet.SolutionRestoreManager.RestoreEventPublisher constructor not found.");
            }
            return m_RestoreEventPublisher_Constructor.Invoke(new object[1] { logger });
        }

        /// <summary>
        /// Throws before calling Start if the console has no dispatcher.
        /// </summary>
        private static void ConsoleDispatcher_Start(object console) {
            var dispatcher = Console_DispatcherProperty.GetValue(console, null);
            if (dispatcher == null)
                throw new InvalidOperationException("NuGetConsole.IConsole.Dispatcher is null.");
            Dispatcher_StartMethod.Invoke(dispatcher, null);
        }

        private static void Console_WriteLine(object console, string text) {
            Console_WriteLineMethod.Invoke(console, new[] { text });
        }

        private static void Console_Clear(object console) {
            Console_ClearMethod.Invoke(console, null);
        }

        private static void Host_Initialize(object host, object console) {
            Host_InitializeMethod.Invoke(host, new[] { console });
        }

        private static void Host_Execute(object host, object console, string command) {
            Host_ExecuteMethod.Invoke(host, new[] { console, command, new object[] { } });
        }

        /// <summary>
        /// The argument order must match CreateHost(string, RestoreEventPublisher, bool). A new
        /// publisher is built for each host.
        /// </summary>
        private static object PowerShellHostService_CreateHost(string name, bool isAsync) {			
			return PowerShellHostService_CreateHostMethod.Invoke(null, new object[]{ name, RestoreEventPublisher_Constructor(), isAsync });
        }

        #endregion

        #region NuGet API Reflection

        /// <summary>
        /// Null and empty package names both throw. Example: "My.Package" with no version,
        /// preRelease true and project "App" gives "Install-Package 'My.Package' -PreRelease
        /// -ProjectName:'App'", followed by the fixed -Source argument.
        /// </summary>
        public static void InstallPackage(DTE dte, string packageName, string version, bool preRelease, string targetProject) {
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException("packageName");

            StringBuilder sb = new StringBuilder(200);
            sb.Append("Install-Package ");
            sb.Append(QuotePowerShellString(packageName));
            if (!string.IsNullOrEmpty(version)) {
                sb.Append(" -Version:");
                sb.Append(QuotePowerShellString(version));
            }
            if (preRelease)
                sb.Append(" -PreRelease");
            if (!string.IsNullOrEmpty(targetProject)) {
                sb.Append(" -ProjectName:");
                sb.Append(QuotePowerShellString(targetProject));
            }
            sb.Append(" -Source:\"https://www.nuget.org/api/v2/\"");

            ExecNuGetCommand(dte, sb.ToString(), packageName);
        }

        /// <summary>
        /// PowerShell treats the straight quote and these four typographic single quotes alike
        /// inside single-quoted strings. Doubling each one keeps it literal, so "it's" becomes
        /// "'it''s'".
        /// </summary>
        static string QuotePowerShellString(string value) {
            return "'" + Regex.Replace(value, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
        }

        static void ExecNuGetCommand(DTE dte, string cmd, string packageName) {
			// silent is always true here. The host is therefore created with isAsync true, and the
			// completion line in the finally block is never written.
			bool silent = true;
            object host = PowerShellHostService_CreateHost("Package Manager Host", silent);
            
			// The DTE object is cast to the OLE service provider so that ServiceProvider can fetch
			// the shell services. The OutputConsole constructor takes the output window first and
			// then the UI shell.
			var serviceProvider = new ServiceProvider(dte as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
			var uiShell = (IVsUIShell)serviceProvider.GetService(typeof(SVsUIShell));
			var outputWindow = (IVsOutputWindow) serviceProvider.GetService(typeof(SVsOutputWindow));
			object console = Activator.CreateInstance(ConsoleType, outputWindow, uiShell);
			// The dispatcher is started before the host is initialized with the console.
			ConsoleDispatcher_Start(console);

            Host_Initialize(host, console);

            // The console is cleared before the blank line, the header and the command text are
            // written. Application.DoEvents then lets pending UI messages be processed before
            // Execute runs.
            Console_Clear(console);
            Console_WriteLine(console, string.Empty);
            Console_WriteLine(console, "------ '" + packageName + "' NuGet package installation started ------");
            Console_WriteLine(console, cmd);
            Application.DoEvents();

            try {
                Host_Execute(host, console, cmd);
            } catch (Exception ex) {
                Console_WriteLine(console, string.Format("'{0}' NuGet package installation failed with message: '{1}'.", packageName, ex.Message));
            } finally {
                if (!silent)
                    Console_WriteLine(console, "------ '" + packageName + "' NuGet package installation compete ------");
            }
        }

        #endregion
    }
}
