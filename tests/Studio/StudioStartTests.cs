using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.ErrorReport;
using Devart.Shell.Studio;
using DevExpress.XtraBars;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests.Studio
{
	[Collection("Shell")]
	public class StudioStartTests
	{
		/// <summary>
		/// StudioShell.Start as Studio/Program.cs calls it, on the installation data of Studio.reg:
		/// once the main form is up, its main menu is read and the form is closed, and the start
		/// returns with exit code 0 and no error reported.
		/// </summary>
		[Fact]
		public void TheShellStartsWithItsMainMenuAndEndsWhenTheMainFormCloses()
		{
			List<string> menu = null;
			List<Exception> reported = new List<Exception>();
			int exitCode = Environment.ExitCode;
			EventHandler idle = delegate
			{
				MainForm form = ServiceManager.TryGetService<IMainForm>() as MainForm;
				if (menu != null || form == null || !form.Visible)
					return;
				menu = new List<string>();
				foreach (BarItemLink link in ((BarManager)form.BarManager).MainMenu.ItemLinks)
					menu.Add(link.Caption.Replace("&", string.Empty));
				form.Close();
			};
			// Should the form never show, whatever is open is closed so that the run ends.
			Timer guard = new Timer();
			guard.Interval = 20000;
			guard.Tick += delegate
			{
				guard.Stop();
				foreach (Form open in ToList(Application.OpenForms))
					open.Close();
			};

			using (StudioHost host = new StudioHost())
			{
				// The user has turned off the update check on startup (it would go to the network).
				using (RegistryKey shellOptions = Registry.CurrentUser.CreateSubKey(host.Root + @"Options\Shell"))
					shellOptions.SetValue("CheckUpdatesOnStartup", 0, RegistryValueKind.DWord);
				UnhandledExceptionHelper.ReportDelegate = delegate(object sender, Exception ex, bool terminating, bool fatal, bool showMessage)
				{
					reported.Add(ex);
				};
				Application.Idle += idle;
				guard.Start();
				try
				{
					Environment.ExitCode = 1;
					StudioShell.Start(host.CreateParameters(GUIMode.Windows));
					Assert.Equal(0, Environment.ExitCode);
				}
				finally
				{
					guard.Dispose();
					Application.Idle -= idle;
					UnhandledExceptionHelper.ReportDelegate = null;
					Environment.ExitCode = exitCode;
				}
			}

			Assert.Empty(reported);
			Assert.NotNull(menu);
			Assert.Equal(new[] { "File", "Edit", "View" }, menu.GetRange(0, 3).ToArray());
			Assert.Contains("Help", menu);
		}

		private static List<Form> ToList(FormCollection forms)
		{
			List<Form> list = new List<Form>();
			foreach (Form form in forms)
				list.Add(form);
			return list;
		}
	}
}
