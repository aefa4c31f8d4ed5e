// Stands in for NuGet.Console of Visual Studio's NuGet console: the console that writes to the
// Package Manager pane of Visual Studio's Output window.
using System;
using Microsoft.VisualStudio.Shell.Interop;
using NuGet.VisualStudio;

namespace NuGetConsole
{
	public class OutputConsole : IConsole, IConsoleDispatcher
	{
		/// <summary>
		/// The Output window pane of the console.
		/// </summary>
		public static readonly Guid PackageManagerPane = new Guid("CEC55EC8-CC51-40E7-9243-57B87A6F6BEB");

		private readonly IVsOutputWindowPane pane;

		public OutputConsole(IVsOutputWindow outputWindow, IVsUIShell uiShell)
		{
			Guid paneId = PackageManagerPane;
			if (outputWindow != null && outputWindow.GetPane(ref paneId, out pane) != 0)
			{
				outputWindow.CreatePane(ref paneId, "Package Manager", 1, 0);
				outputWindow.GetPane(ref paneId, out pane);
			}
		}

		public IConsoleDispatcher Dispatcher
		{
			get { return this; }
		}

		/// <summary>
		/// The console's lines go straight to the pane: there is nothing to start.
		/// </summary>
		public void Start()
		{
		}

		public void WriteLine(string text)
		{
			if (pane != null)
				pane.OutputString(text + Environment.NewLine);
		}

		public void Clear()
		{
			if (pane != null)
				pane.Clear();
		}
	}
}
