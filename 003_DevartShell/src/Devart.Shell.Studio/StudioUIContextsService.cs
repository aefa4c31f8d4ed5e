using System;
using System.Collections.Generic;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// The UI contexts of the Studio shell. When the active contexts change, the toolbars that follow
	/// the contexts (Visibility.Hidden) are shown while an active context lists them, and the tool
	/// windows a context lists come and go with it; a window the user closed stays closed.
	/// </summary>
	internal class StudioUIContextsService : UIContextsService
	{
		/// <summary>
		/// The tool windows listed by the contexts active at the last change.
		/// </summary>
		private List<IToolWindow> contextWindows = new List<IToolWindow>();

		protected override void OnActiveContextsChanged()
		{
			IUIContextCollection active = ActiveContexts;
			if (ServiceManager.IsServiceLoaded(typeof(ICommandBarService)))
				UpdateCommandBars(active);
			if (ServiceManager.IsServiceLoaded(typeof(IWindowService)))
				UpdateToolWindows(active);
			base.OnActiveContextsChanged();
		}

		internal static void UpdateCommandBars(IUIContextCollection active)
		{
			ICommandBarService bars = ServiceManager.CommandBars;
			List<ICommandBar> listed = new List<ICommandBar>();
			foreach (IUIContext context in active)
			{
				for (int i = 0; i < context.CommandBars.Count; i++)
				{
					// A name given before its bar existed is replaced by the bar, which is what
					// StudioToolBar looks for in the context.
					string name = context.CommandBars[i] as string;
					if (name != null && bars[name] != null)
						context.CommandBars[i] = bars[name];
					ICommandBar bar = context.CommandBars[i] as ICommandBar;
					if (bar != null)
						listed.Add(bar);
				}
			}
			// StudioToolBar.Visible set from code keeps the Hidden state.
			foreach (ICommandBar bar in bars)
			{
				if (bar.Type == CommandBarType.Toolbar && bar.Visibility == Visibility.Hidden)
					bar.Visible = listed.Contains(bar);
			}
		}

		private void UpdateToolWindows(IUIContextCollection active)
		{
			List<IToolWindow> listed = new List<IToolWindow>();
			foreach (IUIContext context in active)
			{
				foreach (IToolWindow window in context.ToolWindows)
					if (!listed.Contains(window))
						listed.Add(window);
			}
			// Only windows shown with their context (Visible) follow it; Hidden (closed by the user)
			// and Invisible (shown outside any context) windows are left as they are.
			foreach (IToolWindow window in contextWindows)
			{
				if (!listed.Contains(window) && window.Visibility == WindowVisibility.Visible)
					SetVisible(window, false);
			}
			foreach (IToolWindow window in listed)
			{
				if (window.Visibility == WindowVisibility.Visible)
					SetVisible(window, true);
			}
			contextWindows = listed;
		}

		/// <summary>
		/// Shows or hides the window without changing its Visibility.
		/// </summary>
		private static void SetVisible(IToolWindow window, bool visible)
		{
			StudioToolWindow studioWindow = window as StudioToolWindow;
			if (studioWindow == null)
			{
				window.Visible = visible;
				return;
			}
			bool changing = studioWindow.InnerVisibleChanging;
			studioWindow.InnerVisibleChanging = true;
			try
			{
				studioWindow.Visible = visible;
			}
			finally
			{
				studioWindow.InnerVisibleChanging = changing;
			}
		}

		public override void Unload()
		{
			contextWindows.Clear();
			base.Unload();
		}
	}
}
