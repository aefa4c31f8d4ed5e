using System.Collections.Generic;
using System.Windows.Forms;
using Devart.Shell;
using Program.Tests.Studio;
using Xunit;

namespace Program.Tests.Windows
{
	[Collection("Shell")]
	public class StatusBarTests
	{
		/// <summary>
		/// Text set through the status bar service shows in the main form's status strip.
		/// </summary>
		[Fact]
		public void TextSetThroughTheServiceShowsInTheStatusStrip()
		{
			using (StudioHost host = new StudioHost())
			{
				List<string> shown = new List<string>();
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate(Devart.Shell.Studio.MainForm form)
				{
					ServiceManager.GetService<IStatusBarService>().SetText("probe ready");
					shown = Shown(form);
				}));
				Assert.Contains(" probe ready", shown);
			}
		}

		/// <summary>
		/// Text set from another thread is passed to the UI thread and shows there.
		/// </summary>
		[Fact]
		public void TextSetFromAWorkerThreadShowsOnTheUIThread()
		{
			using (StudioHost host = new StudioHost())
			{
				System.Threading.Thread worker = null;
				StudioWindowRun.Run(host,
					StudioWindowRun.Do(delegate
					{
						worker = new System.Threading.Thread(delegate() { ServiceManager.GetService<IStatusBarService>().SetText("from worker"); });
						worker.Start();
					}),
					delegate(Devart.Shell.Studio.MainForm form) { return !worker.IsAlive && Shown(form).Contains(" from worker"); });
			}
		}

		/// <summary>
		/// Turning the Shell option ShowStatusBar off takes the status strip off the main form, and
		/// turning it on brings it back.
		/// </summary>
		[Fact]
		public void TheShowStatusBarOptionHidesAndShowsTheStatusStrip()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate(Devart.Shell.Studio.MainForm form)
				{
					Assert.Contains(StudioWindowRun.Strips(form), delegate(ToolStrip strip) { return strip is StatusStrip; });

					SetShowStatusBar(false);
					Assert.DoesNotContain(StudioWindowRun.Strips(form), delegate(ToolStrip strip) { return strip is StatusStrip; });

					SetShowStatusBar(true);
					Assert.Contains(StudioWindowRun.Strips(form), delegate(ToolStrip strip) { return strip is StatusStrip; });
				}));
			}
		}

		private static void SetShowStatusBar(bool value)
		{
			IOptionService options = ServiceManager.Options;
			options.StartEditGroup("Shell").SetValue("ShowStatusBar", value);
			options.FinishEditGroup("Shell", true);
		}

		internal static List<string> Shown(Control form)
		{
			List<string> shown = new List<string>();
			foreach (ToolStrip strip in StudioWindowRun.Strips(form))
				if (strip is StatusStrip && strip.Visible)
					foreach (ToolStripItem item in strip.Items)
						shown.Add(item.Text);
			return shown;
		}
	}
}
