/*
 * Installs a NuGet package through older NuGet console APIs: it builds an Install-Package command
 * and runs it in NuGet's PowerShell host, reaching every NuGet type by reflection. Each lookup is
 * cached in a static field on first use and throws InvalidOperationException if the member is
 * missing. IsVS2015 checks whether NuGetConsole.OutputConsoleProvider loads from NuGet.Console.
 * That check decides which OutputConsoleProvider type creates the console, and whether the host is
 * created asynchronously. ExecNuGetCommand creates the host, obtains a console from a new
 * provider, starts its dispatcher, initializes the host with it, writes header lines and executes
 * the command.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Windows.Forms;

namespace Devart.EntityDeveloper.Vs {
    /// <summary>
    /// A static helper collection to work with older versions of the NuGet Package Manager. It uses reflection to call the NuGet API.
    /// </summary>
    static class NuGetOldExecutor {
        #region NuGetConsole reflection

        /// <summary>PowerShellHostService.CreateHost(string name, bool isAsync)</summary>
        static MethodInfo PowerShellHostService_CreateHostMethod {
            // Unlike the newer executor, CreateHost here takes only a name and an isAsync flag,
            // with no restore publisher.
            get {
                if (m_PowerShellHostService_CreateHostMethod == null) {
                    var powerShellHostServiceType = Type.GetType("NuGetConsole.Host.PowerShell.Implementation.PowerShellHostService, NuGetConsole.Host.PowerShell", true);
                    m_PowerShellHostService_CreateHostMethod = powerShellHostServiceType.GetMethod("CreateHost", BindingFlags.Static | BindingFlags.Public);
                    if (m_PowerShellHostService_CreateHostMethod == null)
                        throw new InvalidOperationException("NuGetConsole.Host.PowerShell.Implementation.PowerShellHostService.CreateHost not found.");
                }
                return m_PowerShellHostService_CreateHostMethod;
            }
        }

        /// <summary>
        /// The provider type comes from NuGet.Console when IsVS2015 holds and from
        /// NuGet.VisualStudio otherwise. Either type must have a public parameterless constructor,
        /// and the chosen one is cached for the process.
        /// </summary>
        static ConstructorInfo OutputConsoleProviderConstructor {
            get {
                if (m_OutputConsoleProviderConstructor == null) {
                    Type outputConsoleProviderType;
                    if (IsVS2015)
                    {
                        outputConsoleProviderType = Type.GetType("NuGetConsole.OutputConsoleProvider, NuGet.Console", true);
                    }
                    else
                    {
                        outputConsoleProviderType = Type.GetType("NuGet.VisualStudio.OutputConsoleProvider, NuGet.VisualStudio", true);
                    }
                    m_OutputConsoleProviderConstructor = outputConsoleProviderType.GetConstructor(new Type[0]);
                    if (m_OutputConsoleProviderConstructor == null)
                        throw new InvalidOperationException("NuGet.VisualStudio.OutputConsoleProvider constructor not found.");
                }
                return m_OutputConsoleProviderConstructor;
            }
        }

        /// <summary>OutputConsoleProvider.CreateOutputConsole(bool reinitialize)</summary>
        static MethodInfo OutputConsoleProvider_CreateOutputConsoleMethod {
            get {
                if (m_OutputConsoleProvider_CreateOutputConsoleMethod == null) {
					// The method is looked up on the DeclaringType of the cached constructor, so
					// it always belongs to the provider type chosen there.
					m_OutputConsoleProvider_CreateOutputConsoleMethod = OutputConsoleProviderConstructor.DeclaringType.GetMethod("CreateOutputConsole", new Type[] { typeof(bool) });
                    if (m_OutputConsoleProvider_CreateOutputConsoleMethod == null)
                        throw new InvalidOperationException("NuGet.VisualStudio.OutputConsoleProvider.CreateOutputConsole not found.");
                }
                return m_OutputConsoleProvider_CreateOutputConsoleMethod;
            }
        }

        /// <summary>IConsole.Dispatcher</summary>
        static PropertyInfo Console_DispatcherProperty {
            get {
                if (m_Console_DispatcherProperty == null) {
                    // IConsole is an interface here, so its PropertyInfo is read against the
                    // console object that CreateOutputConsole returns.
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
                    // Start is looked up on the property's declared type, not on the runtime type
                    // of the dispatcher object.
                    m_Dispatcher_StartMethod = Console_DispatcherProperty.PropertyType.GetMethod("Start", new Type[] { });
                    if (m_Dispatcher_StartMethod == null)
						throw new InvalidOperationException("NuGet.Console.Types.IConsoleDispatcher.Start not found.");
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
						throw new InvalidOperationException("NuGet.Console.Types.IConsole.WriteLine not found.");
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
						throw new InvalidOperationException("NuGet.Console.Types.IConsole.Clear not found.");
                }
                return m_Console_ClearMethod;
            }
        }

        /// <summary>IHost.Initialize</summary>
        static MethodInfo Host_InitializeMethod {
            get {
                if (m_Host_InitializeMethod == null) {
                    // Initialize is matched on the IConsole interface type.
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
                    // Matches Execute(IConsole, string, object[]); Host_Execute passes an empty
                    // array as the last argument.
                    m_Host_ExecuteMethod = HostType.GetMethod("Execute", new Type[] { ConsoleType, typeof(string), typeof(object[]) });
                    if (m_Host_ExecuteMethod == null)
						throw new InvalidOperationException("NuGetConsole.IHost.Execute not found.");
                }
                return m_Host_ExecuteMethod;
            }
        }

        static MethodInfo m_PowerShellHostService_CreateHostMethod;
        static MethodInfo m_OutputConsoleProvider_CreateOutputConsoleMethod;
		static ConstructorInfo m_OutputConsoleProviderConstructor;
        static PropertyInfo m_Console_DispatcherProperty;
        static MethodInfo m_Dispatcher_StartMethod;
        static MethodInfo m_Console_WriteLineMethod;
        static MethodInfo m_Console_ClearMethod;
        static MethodInfo m_Host_InitializeMethod;
        static MethodInfo m_Host_ExecuteMethod;
        static Type HostType {
            get {
                if (m_HostType == null)
                    m_HostType = Type.GetType("NuGetConsole.IHost, NuGet.Console.Types", true);
                return m_HostType;
            }
        }
        static Type ConsoleType {
            get {
                if (m_ConsoleType == null)
                    m_ConsoleType = Type.GetType("NuGetConsole.IConsole, NuGet.Console.Types", true);
                return m_ConsoleType;
            }
        }
        static Type m_HostType;
        static Type m_ConsoleType;
        /// <summary>
        /// The field stays null until the first probe, so both a true and a false result are
        /// cached.
        /// </summary>
        static bool? m_IsVS2015;

        static bool IsVS2015
        {
            get
            {
                if (!m_IsVS2015.HasValue)
                {
                    // The probe passes throwOnError false, so a missing type gives false instead
                    // of an exception. It uses the same type name that
                    // OutputConsoleProviderConstructor loads when the probe is true.
                    m_IsVS2015 = Type.GetType("NuGetConsole.OutputConsoleProvider, NuGet.Console", false) != null;
                }
                return m_IsVS2015.Value;
            }
        }

        static object PowerShellHostService_CreateHost(string name, bool isAsync) {
            // The arguments must match CreateHost(string, bool) in order.
            return PowerShellHostService_CreateHostMethod.Invoke(null, new object[] { name, isAsync });
        }

        /// <summary>
        /// Invokes the cached parameterless constructor, creating a new provider for each command.
        /// </summary>
        static object ConsoleService_Create()
        {
            return OutputConsoleProviderConstructor.Invoke(null);
        }

        /// <summary>
        /// Passes the reinitialize flag through; ExecNuGetCommand always passes false.
        /// </summary>
        static object OutputConsoleProvider_CreateOutputConsole(object provider, bool reinitialize) {
            return OutputConsoleProvider_CreateOutputConsoleMethod.Invoke(provider, new object[] { reinitialize });
        }

        private static void ConsoleDispatcher_Start(object console) {
            // Throws before calling Start if the console has no dispatcher.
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
        #endregion

        #region NuGet API Reflection

        /// <summary>
        /// Null and empty package names both throw. Example: "My.Package" with version "2" and no
        /// project gives "Install-Package 'My.Package' -Version:'2'", followed by the fixed -Source
        /// argument.
        /// </summary>
        public static void InstallPackage(string packageName, string version, bool preRelease, string targetProject) {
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

            ExecNuGetCommand(sb.ToString(), packageName);
        }

        static string QuotePowerShellString(string value) {
            // Doubles straight and typographic single quotes, which PowerShell treats alike inside
            // single-quoted strings, so "it's" becomes "'it''s'".
            return "'" + Regex.Replace(value, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
        }

        static void ExecNuGetCommand(string cmd, string packageName) {
            // With the NuGet.Console provider present, the host is created with isAsync true and
            // no completion line is written. Otherwise the host runs synchronously, and the
            // finally block writes the completion line after both success and a caught failure.
            bool silent = IsVS2015;
            object host = PowerShellHostService_CreateHost("Package Manager Host", silent);
			object m_OutputConsoleProvider = ConsoleService_Create(); // instantiate ConsoleService 
			object console = OutputConsoleProvider_CreateOutputConsole(m_OutputConsoleProvider, false); // get console to print commands output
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
