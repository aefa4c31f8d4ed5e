using System.Collections.Generic;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Studio;
using DevExpress.XtraBars;
using Program.Tests.Studio;
using Xunit;

namespace Program.Tests.Windows
{
	[Collection("Shell")]
	public class OutputWindowTests
	{
		/// <summary>
		/// A line the output service writes to the General pane appears in the Output window's
		/// text once the service flushes it (its delay timer).
		/// </summary>
		[Fact]
		public void ALineWrittenToThePaneShowsInTheOutputWindow()
		{
			using (StudioHost host = new StudioHost())
			{
				TextBox text = null;
				StudioWindowRun.Run(host,
					StudioWindowRun.Do(delegate
					{
						IToolWindow window = ServiceManager.Output.Window;
						window.Activate();
						text = StudioWindowRun.Find<TextBox>(window.HostedControl, "tbOutput");
						ServiceManager.Output.OutputString(OutputService.GeneralPane, "probe line one", true);
					}),
					delegate { return text.Text.Contains("probe line one"); });
			}
		}

		/// <summary>
		/// Lines written while the Output window was never shown (it was closed when Studio last
		/// closed) are in it when it is first shown; Clear All on the window empties it and the pane.
		/// </summary>
		[Fact]
		public void TextWrittenBeforeTheWindowExistsShowsAndClearAllEmptiesIt()
		{
			using (StudioHost host = new StudioHost())
			{
				TextBox text = null;
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate { ServiceManager.Output.Window.Close(); }));
				StudioWindowRun.Run(host,
					StudioWindowRun.Do(delegate
					{
						IToolWindow window = ServiceManager.Output.Window;
						window.Close();
						Assert.False(window.IsControlCreated);
						ServiceManager.Output.OutputString(OutputService.GeneralPane, "early line", false);
						window.Activate();
						text = StudioWindowRun.Find<TextBox>(window.HostedControl, "tbOutput");
					}),
					delegate { return text.Text.Contains("early line"); },
					StudioWindowRun.Do(delegate
					{
						ServiceManager.Commands.InvokeCommand("ClearAll", "Standard", null);
						Assert.Equal(string.Empty, text.Text);
						ServiceManager.Output.OutputString(OutputService.GeneralPane, "after clear", false);
					}),
					delegate { return text.Text.Contains("after clear"); },
					StudioWindowRun.Do(delegate
					{
						Assert.DoesNotContain("early line", text.Text);
					}));
			}
		}
			/// <summary>
		/// Clearing the displayed pane drops also the text written to it just before, which waits
		/// for the delayed flush: it does not come back after the clear.
		/// </summary>
		[Fact]
		public void ClearingThePaneDropsTextWaitingForTheFlush()
		{
			using (StudioHost host = new StudioHost())
			{
				TextBox text = null;
				StudioWindowRun.Run(host,
					StudioWindowRun.Do(delegate
					{
						IToolWindow window = ServiceManager.Output.Window;
						window.Activate();
						text = StudioWindowRun.Find<TextBox>(window.HostedControl, "tbOutput");
					}),
					delegate { return text.Text.Length > 0; },
					StudioWindowRun.Do(delegate
					{
						ServiceManager.Output.OutputString(OutputService.GeneralPane, "before clear", false);
						ServiceManager.Output.Clear(OutputService.GeneralPane);
						ServiceManager.Output.OutputString(OutputService.GeneralPane, "after clear", false);
					}),
					delegate { return text.Text.Contains("after clear"); },
					StudioWindowRun.Do(delegate
					{
						Assert.DoesNotContain("before clear", text.Text);
					}));
			}
		}

		/// <summary>
		/// With the Output window active, Edit > Select All selects its text and Edit > Copy,
		/// enabled then, puts the text on the clipboard.
		/// </summary>
		[Fact]
		public void SelectAllAndCopyTakeTheOutputWindowsText()
		{
			using (StudioHost host = new StudioHost())
			{
				TextBox text = null;
				StudioWindowRun.Run(host,
					StudioWindowRun.Do(delegate
					{
						IToolWindow window = ServiceManager.Output.Window;
						window.Activate();
						text = StudioWindowRun.Find<TextBox>(window.HostedControl, "tbOutput");
						ServiceManager.Output.OutputString(OutputService.GeneralPane, "copied line", false);
					}),
					delegate { return text.Text.Contains("copied line"); },
					StudioWindowRun.Do(delegate
					{
						text.Focus();
						Clipboard.Clear();
						StudioWindowRun.Click(StudioWindowRun.FindItem("CREditMenu", "Standard", "SelectAll"));
						Assert.Equal(text.Text, text.SelectedText);
						BarItem copy = StudioWindowRun.FindItem("CREditMenu", "Standard", "Copy");
						ServiceManager.Commands.UpdateCommand("Copy", "Standard", null);
						Assert.True(copy.Enabled);
						StudioWindowRun.Click(copy);
						Assert.Equal(text.Text, Clipboard.GetText());
					}));
			}
		}

		/// <summary>
		/// An error written to the Output window is linked (for the double click that navigates to
		/// it) to the line of the window that shows it, also when the Shell option ShowEventTime
		/// stamps the first write of a cleared pane. (The double click itself is not raised here:
		/// Mono's TextBox.GetLineFromCharIndex counts lines from 1.)
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AnErrorIsLinkedToTheLineThatShowsIt(bool showEventTime)
		{
			using (StudioHost host = new StudioHost())
			{
				TextBox text = null;
				Error error = new Error(null, ErrorCategory.Error, "bad thing", "probe.sql", new TextSpan());
				int shownLine = -1;
				List<int> linkedLines = new List<int>();
				StudioWindowRun.Run(host,
					StudioWindowRun.Do(delegate
					{
						ServiceManager.Options.StartEditGroup("Shell").SetValue("ShowEventTime", showEventTime);
						ServiceManager.Options.FinishEditGroup("Shell", true);
						IToolWindow window = ServiceManager.Output.Window;
						window.Activate();
						text = StudioWindowRun.Find<TextBox>(window.HostedControl, "tbOutput");
						ServiceManager.Output.Clear(OutputService.GeneralPane);
						ServiceManager.Output.OutputErrorString(OutputService.GeneralPane, "bad thing", error);
					}),
					delegate { return text.Text.Contains("bad thing"); },
					StudioWindowRun.Do(delegate
					{
						string shown = text.Text;
						shownLine = shown.Substring(0, shown.IndexOf("bad thing")).Split('\n').Length - 1;
						foreach (OutputPane pane in ((StudioOutputService)ServiceManager.Output).Panes)
							if (pane.Name == OutputService.GeneralPane)
								foreach (KeyValuePair<int, IError> link in ((StudioOutputPane)pane).Errors)
									if (link.Value == error)
										linkedLines.Add(link.Key);
					}));
				Assert.Equal(new[] { shownLine }, linkedLines.ToArray());
			}
		}

		/// <summary>
		/// Without an Output window the text is dropped, and more than the 10 MB output limit
		/// dropped so does not hold up a later write from another thread.
		/// </summary>
		[Fact]
		public void TextDroppedWithoutAWindowDoesNotBlockLaterWritesFromAnotherThread()
		{
			using (Program.Tests.Shell.ShellHost host = Program.Tests.Shell.ShellHost.Start())
			{
				StudioOutputService output = new StudioOutputService();
				output.OutputString(OutputService.GeneralPane, new string('x', 10 * 1048576 + 1), false);
				System.Threading.Thread writer = new System.Threading.Thread(delegate() { output.OutputString(OutputService.GeneralPane, "x", false); });
				writer.IsBackground = true;
				writer.Start();
				bool returned = writer.Join(3000);
				if (!returned)
					writer.Abort();
				Assert.True(returned);
			}
		}
	}
}
