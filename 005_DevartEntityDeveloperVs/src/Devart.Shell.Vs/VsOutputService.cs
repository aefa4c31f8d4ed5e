using System;
using System.Collections.Generic;
using Devart.Shell;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.Shell.Vs
{
	/// <summary>
	/// The shell's output inside Visual Studio: its window is Visual Studio's Output window, and each
	/// shell pane is a pane there ("General" is Visual Studio's General pane).
	/// </summary>
	public class VsOutputService : IOutputService
	{
		private readonly IToolWindow window = new VsToolWindow(VSConstants.StandardToolWindows.Output, Guid.Empty, "Output");
		private readonly Dictionary<string, Guid> paneIds = new Dictionary<string, Guid>();
		private string activePane = string.Empty;

		public VsOutputService()
		{
			paneIds.Add(OutputService.GeneralPane, VSConstants.OutputWindowPaneGuid.GeneralPane_guid);
		}

		/// <summary>
		/// The Visual Studio pane of the shell pane, created on first use; null without an Output
		/// window.
		/// </summary>
		private IVsOutputWindowPane GetPane(string paneName)
		{
			IVsOutputWindow output = Package.GetGlobalService(typeof(SVsOutputWindow)) as IVsOutputWindow;
			if (output == null)
				return null;
			Guid paneId;
			if (!paneIds.TryGetValue(paneName, out paneId))
				paneIds.Add(paneName, paneId = Guid.NewGuid());
			IVsOutputWindowPane pane;
			if (output.GetPane(ref paneId, out pane) != VSConstants.S_OK)
			{
				output.CreatePane(ref paneId, paneName, 1, 1);
				output.GetPane(ref paneId, out pane);
			}
			return pane;
		}

		#region IOutputService

		public IToolWindow Window
		{
			get { return window; }
		}

		public string ActivePane
		{
			get { return activePane; }
			set
			{
				IVsOutputWindowPane pane = GetPane(value);
				if (pane != null)
					pane.Activate();
				activePane = value;
			}
		}

		public void OutputString(string paneName, string text, bool activatePane)
		{
			IVsOutputWindowPane pane = GetPane(paneName);
			if (pane == null)
				return;
			pane.OutputString(text + Environment.NewLine);
			if (activatePane)
				ActivePane = paneName;
		}

		public void OutputErrorString(string paneName, string text, IError error)
		{
			OutputString(paneName, text, false);
		}

		public void Clear(string paneName)
		{
			IVsOutputWindowPane pane = GetPane(paneName);
			if (pane != null)
				pane.Clear();
		}

		#endregion
	}
}
