using System;
using System.IO;
using Devart.Shell;

namespace Devart.Shell.Vs
{
	/// <summary>
	/// The shell as the Visual Studio package runs it: its registry root is the package's key under
	/// Visual Studio's root, its documents are VsDocumentService's, its tool windows and output are
	/// Visual Studio's frames and Output window.
	/// </summary>
	public class VsShell : ShellBase
	{
		public VsShell(ShellInitParameters parameters)
			: base(parameters)
		{
		}

		/// <summary>
		/// Registers the shell's core services and those the package's parts read through
		/// ServiceManager.
		/// </summary>
		public override void Start()
		{
			InitializeCore();
		}

		public override string ConfigFolder
		{
			get { return Path.GetTempPath(); }
		}

		protected override void RegisterCoreServices()
		{
			base.RegisterCoreServices();
			ServiceManager.AddService(typeof(IDocumentService).GUID, new VsDocumentService());
			ServiceManager.AddService(typeof(IWindowService).GUID, new VsWindowService());
			ServiceManager.AddService(typeof(IOutputService).GUID, new VsOutputService());
		}
	}
}
