// Stands in for NuGetConsole.Host.PowerShell of Visual Studio's NuGet console: the host that runs
// the console's commands. No PowerShell and no package source are here: the host reads the
// Install-Package command it is given and records the install on the console.
using System;
using System.Text.RegularExpressions;
using NuGet.SolutionRestoreManager;
using NuGet.VisualStudio;

namespace NuGetConsole.Host.PowerShell.Implementation
{
	public static class PowerShellHostService
	{
		public static IHost CreateHost(string name, RestoreEventPublisher publisher, bool isAsync)
		{
			if (publisher == null)
				throw new ArgumentNullException("publisher");
			return new PowerShellHost(name);
		}
	}

	internal sealed class PowerShellHost : IHost
	{
		private static readonly Regex InstallPackage = new Regex(@"^Install-Package '((?:[^']|'')*)'(?: -Version:'((?:[^']|'')*)')?( -PreRelease)?(?: -ProjectName:'((?:[^']|'')*)')?");
		private readonly string name;
		private bool initialized;

		public PowerShellHost(string name)
		{
			this.name = name;
		}

		public void Initialize(IConsole console)
		{
			initialized = true;
		}

		/// <summary>
		/// Records "Installed package 'name' version into project 'project'" for an Install-Package
		/// command; any other command fails.
		/// </summary>
		public void Execute(IConsole console, string command, object[] inputs)
		{
			if (!initialized)
				throw new InvalidOperationException(name + " isn't initialized.");
			Match match = InstallPackage.Match(command);
			if (!match.Success)
				throw new NotSupportedException("The term '" + command.Split(' ')[0] + "' is not recognized.");
			console.WriteLine(string.Format("Installed package '{0}' {1}{2} into project '{3}'.",
				Unquote(match.Groups[1].Value),
				match.Groups[2].Success ? Unquote(match.Groups[2].Value) : "(latest)",
				match.Groups[3].Success ? " (pre-release)" : string.Empty,
				match.Groups[4].Success ? Unquote(match.Groups[4].Value) : "(default)"));
		}

		private static string Unquote(string value)
		{
			return value.Replace("''", "'");
		}
	}
}
