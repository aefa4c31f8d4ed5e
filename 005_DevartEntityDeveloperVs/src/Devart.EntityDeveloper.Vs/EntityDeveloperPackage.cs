using System;
using System.Runtime.InteropServices;
using Devart.Common.Vs;
using Devart.Shell;
using Devart.Shell.Vs;
using EnvDTE;
using Microsoft.VisualStudio.Shell;

namespace Devart.EntityDeveloper.Vs
{
	/// <summary>
	/// The Visual Studio package the tool windows belong to.
	/// </summary>
	[Guid("2ECFB4A0-E70B-408C-9D9F-1332FB5D4FE5")]
	[ProvideToolWindow(typeof(ModelExplorerToolWindow))]
	[ProvideToolWindow(typeof(DatabaseExplorerToolWindow))]
	[ProvideToolWindow(typeof(DiagramOverviewToolWindow))]
	public sealed class EntityDeveloperPackage : Package
	{
		/// <summary>
		/// True in Visual Studio 2012 (11.0) and later, whose tool windows follow the IDE's colour
		/// themes.
		/// </summary>
		public static bool UseThemes
		{
			get { return VcUtils.VsVersionNumber() >= 11; }
		}

		/// <summary>
		/// Starts the shell whose services the panes, wizards and debugger bridge read through
		/// ServiceManager; its registry root is the package's key under Visual Studio's.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			DTE dte = (DTE) GetService(typeof(DTE));
			ShellInitParameters parameters = new ShellInitParameters();
			parameters.IdeType = IdeType.VisualStudio;
			parameters.RegistryRoot = dte.RegistryRoot + @"\Packages\" + GetType().GUID.ToString("B") + @"\";
			new VsShell(parameters).Start();
		}
	}
}
