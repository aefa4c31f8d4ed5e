using System;
using Devart.Shell.Controls;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// The "Shell" option group: splash screen, update check at startup, number of windows listed
	/// in the Window menu, status bar, event times in the output and the visual style.
	/// </summary>
	public class StudioShellOptionGroup : SimpleOptionGroup
	{
		public StudioShellOptionGroup()
		{
			AddOption("ShowSplash", true);
			AddOption("CheckUpdatesOnStartup", true);
			AddOption("WindowMenuItemsCount", 10);
			AddOption("ShowStatusBar", true);
			AddOption("ShowEventTime", false);
			AddOption("VisualStyle", VisualStyle.Whidbey);
		}
	}
}
