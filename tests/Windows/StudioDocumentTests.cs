using System;
using System.IO;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Studio;
using Program.Tests.Studio;
using Xunit;
using ShellTextEditor = Devart.Shell.TextEditor.TextEditor;

namespace Program.Tests.Windows
{
	/// <summary>
	/// Files opened in the running Studio, with the default shortcuts of Studio.reg and the File >
	/// Recent Files items.
	/// </summary>
	[Collection("Shell")]
	public class StudioDocumentTests : IDisposable
	{
		private readonly string path = Path.Combine(Path.GetTempPath(), "ProgramTestsStudio" + Guid.NewGuid().ToString("N") + ".txt");

		public StudioDocumentTests()
		{
			File.WriteAllText(path, "one");
		}

		public void Dispose()
		{
			File.Delete(path);
		}

		/// <summary>
		/// Ctrl+S through the shortcut manager saves the active document; while a modal dialog is up
		/// the keys are the dialog's.
		/// </summary>
		[Fact]
		public void CtrlSSavesTheActiveDocumentButNotUnderAModalDialog()
		{
			using (StudioHost host = new StudioHost())
			{
				bool takenUnderDialog = true;
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate(MainForm form)
				{
					ServiceManager.UIShell.OpenEditor(path, null, Guid.Empty, null, null, null);
					IDocument document = ServiceManager.Documents.ActiveDocument;
					((ShellTextEditor)document.Views[document.MapLogicalView("Text")].Control).AppendText("two");
					ShortcutManager shortcuts = (ShortcutManager)ServiceManager.Shortcuts;
					using (Form dialog = new Form())
					{
						dialog.Shown += delegate
						{
							takenUnderDialog = shortcuts.OnKeyDown(Keys.Control | Keys.S);
							dialog.Close();
						};
						dialog.ShowDialog(form);
					}
					Assert.Equal("one", File.ReadAllText(path));

					Assert.True(shortcuts.OnKeyDown(Keys.Control | Keys.S));
					Assert.False(document.Modified);
				}));
				Assert.False(takenUnderDialog);
				Assert.Equal("onetwo", File.ReadAllText(path));
			}
		}

		/// <summary>
		/// A file opened once is the first File > Recent Files item at the next start, and a click on
		/// it opens the file again.
		/// </summary>
		[Fact]
		public void TheNextStartReopensAFileFromRecentFiles()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					ServiceManager.UIShell.OpenEditor(path, null, Guid.Empty, null, null, null);
				}));
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					Assert.Equal(0, ServiceManager.Documents.Count);
					ICommand first = ServiceManager.Commands.FindCommand("RecentFile0", "Standard");
					ICommand second = ServiceManager.Commands.FindCommand("RecentFile1", "Standard");
					ServiceManager.Commands.UpdateCommand("RecentFile0", "Standard", null);
					ServiceManager.Commands.UpdateCommand("RecentFile1", "Standard", null);
					Assert.StartsWith("&1 ", first.Text);
					Assert.EndsWith(Path.GetFileName(path), first.Text);
					Assert.False(second.Visible);

					StudioWindowRun.Click(StudioWindowRun.FindItem("CRRecentFilesMenu", "Standard", "RecentFile0"));
					Assert.NotNull(ServiceManager.Documents.FindDocument(path));
				}));
			}
		}
	}
}
