using System;
using System.Windows.Forms;
using Devart.Shell;
using Microsoft.VisualStudio.Shell;

namespace Devart.Shell.Vs
{
	/// <summary>
	/// A Visual Studio tool window showing the control of the shell's tool window whose id is the
	/// GUID of the pane's class (ToolWindowsVisibilityHelper finds them by the same GUID).
	/// </summary>
	public abstract class VsToolWindowPane : ToolWindowPane
	{
		public override IWin32Window Window
		{
			get
			{
				IWindowService windows = ServiceManager.Windows;
				IToolWindow toolWindow = windows != null ? windows.FindToolWindow(GetType().GUID) : null;
				return toolWindow != null ? toolWindow.HostedControl : null;
			}
		}
	}
}
