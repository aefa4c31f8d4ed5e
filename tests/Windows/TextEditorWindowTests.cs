using System;
using System.Collections.Generic;
using System.Drawing;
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
	/// A text file opened in the running Studio: its editor joined to the shell's commands, the
	/// document tab, the status bar and the Text toolbar.
	/// </summary>
	[Collection("Shell")]
	public class TextEditorWindowTests : IDisposable
	{
		private static readonly string NL = Environment.NewLine;
		private readonly string path = Path.Combine(Path.GetTempPath(), "ProgramTestsText" + Guid.NewGuid().ToString("N") + ".txt");

		public TextEditorWindowTests()
		{
			File.WriteAllText(path, "one" + NL + "two" + NL + "three" + NL + "\tfour");
		}

		public void Dispose()
		{
			File.Delete(path);
		}

		/// <summary>
		/// The file opened in a document window, as File > Open opens it, and its editor.
		/// </summary>
		private IDocumentWindow Open(out ShellTextEditor editor)
		{
			IDocumentWindow window = ServiceManager.UIShell.OpenEditor(path, null, Guid.Empty, null, null, null);
			editor = (ShellTextEditor)window.ActiveView.Control;
			return window;
		}

		/// <summary>
		/// Edits are dropped from the document's state, so that closing Studio asks nothing.
		/// </summary>
		private static void Unmodify(IDocumentWindow window)
		{
			((TextDocument)window.Document).SetModified(false);
		}

		/// <summary>
		/// The Text toolbar's bookmark buttons and Edit > Advanced > Increase Indent reach the editor
		/// of the active document window.
		/// </summary>
		[Fact]
		public void BookmarkAndIndentCommandsReachTheActiveDocumentsEditor()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					ShellTextEditor editor;
					IDocumentWindow window = Open(out editor);
					try
					{
						foreach (int line in new int[] { 1, 3 })
						{
							editor.CaretPosition = new Point(0, line);
							StudioWindowRun.Click(StudioWindowRun.FindItem("Text", "TextEditor", "ToggleBookmark"));
						}
						editor.CaretPosition = new Point(0, 0);
						StudioWindowRun.Click(StudioWindowRun.FindItem("Text", "TextEditor", "NextBookmark"));
						Assert.Equal(new Point(0, 1), editor.CaretPosition);
						StudioWindowRun.Click(StudioWindowRun.FindItem("Text", "TextEditor", "PrevBookmark"));
						Assert.Equal(new Point(0, 3), editor.CaretPosition);

						StudioWindowRun.Click(StudioWindowRun.FindItem("EditAdvancedMenu", "TextEditor", "IncreaseIndent"));
						Assert.Equal("\t\tfour", editor.SyntaxEdit.Lines[3]);
					}
					finally
					{
						Unmodify(window);
					}
				}));
			}
		}

		/// <summary>
		/// The first edit of an opened file marks its tab, a save clears the mark and the next edit
		/// brings it back.
		/// </summary>
		[Fact]
		public void TheTabIsMarkedModifiedByEachFirstEditAfterOpeningOrSaving()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					ShellTextEditor editor;
					IDocumentWindow window = Open(out editor);
					try
					{
						editor.SyntaxEdit.ProcessKeyPress('x');
						Assert.EndsWith("*", window.Caption);

						ServiceManager.Documents.SaveDocument(window.Document, SaveOptions.None, null);
						Assert.False(window.Caption.EndsWith("*"), window.Caption);
						editor.SyntaxEdit.ProcessKeyPress('y');
						Assert.EndsWith("*", window.Caption);
					}
					finally
					{
						Unmodify(window);
					}
				}));
			}
		}

		/// <summary>
		/// The status bar shows the caret of the active editor: line, column with the tab expanded
		/// (tab size 4) and character, all counted from 1.
		/// </summary>
		[Fact]
		public void TheStatusBarShowsTheCaretsLineColumnAndCharacter()
		{
			using (StudioHost host = new StudioHost())
			{
				List<string> shown = null;
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate(MainForm form)
				{
					ShellTextEditor editor;
					Open(out editor);
					// As the editor taking the focus makes it.
					ServiceManager.TextEditors.ActiveEditor = editor;
					editor.CaretPosition = new Point(2, 3);
					shown = StatusBarTests.Shown(form);
				}));
				Assert.Contains("Ln 4  Col 6  Ch 3", shown);
			}
		}

		/// <summary>
		/// The shell starts from its UI cache; a text document made active shows the Text toolbar,
		/// which the "Text" UI context lists. Studio closed with the document open writes the bar
		/// shown to the layout, yet the next start without a document hides it once it is idle.
		/// </summary>
		[Fact]
		public void TheTextToolbarShowsWithATextDocumentAfterAStartFromTheCache()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					Assert.False(ServiceManager.CommandBars["Text"].Visible);
					ShellTextEditor editor;
					Open(out editor).Activate();
					Assert.True(ServiceManager.CommandBars["Text"].Visible);
				}));
				StudioWindowRun.Run(host, delegate { return !ServiceManager.CommandBars["Text"].Visible; });
			}
		}

		/// <summary>
		/// An absolute path on the command line (starting with the switch character here) is a file
		/// to open, not a switch.
		/// </summary>
		[Fact]
		public void AnAbsolutePathOnTheCommandLineOpensTheFile()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, path, delegate
				{
					return ServiceManager.Documents.FindDocument(path) != null;
				});
			}
		}

		/// <summary>
		/// A name relative to the current folder is opened under its full path, as a file document
		/// that File > Recent Files lists.
		/// </summary>
		[Fact]
		public void ARelativeNameOnTheCommandLineOpensTheFileByItsFullPath()
		{
			string current = Environment.CurrentDirectory;
			using (StudioHost host = new StudioHost())
			{
				Environment.CurrentDirectory = Path.GetDirectoryName(path);
				try
				{
					StudioWindowRun.Run(host, Path.GetFileName(path),
						delegate { return ServiceManager.Documents.FindDocument(path) != null; },
						StudioWindowRun.Do(delegate { Assert.Equal(path, ((DocumentService)ServiceManager.Documents).RecentFiles[0]); }));
				}
				finally
				{
					Environment.CurrentDirectory = current;
				}
			}
		}
	}
}
