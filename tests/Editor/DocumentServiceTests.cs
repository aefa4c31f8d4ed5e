using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Controls;
using Program.Tests.Features;
using Program.Tests.Shell;
using Xunit;
using ShellTextEditor = Devart.Shell.TextEditor.TextEditor;

namespace Program.Tests.Editor
{
	/// <summary>
	/// The document service opening files through the registered editor factory, closing opened
	/// text documents (the save prompt about modified ones is answered from a timer), and
	/// watching their files; its questions go to a message service put in the shell's place.
	/// </summary>
	[Collection("Shell")]
	public class DocumentServiceTests
	{
		/// <summary>
		/// Files opened in the document service, each with the text appended unless null.
		/// </summary>
		private sealed class Closing
		{
			public readonly AnsweringMessageService Messages = new AnsweringMessageService();
			public readonly DocumentService Documents = new DocumentService();
			public readonly List<IDocument> Closed = new List<IDocument>();
			public readonly List<string> Paths = new List<string>();
			public readonly List<TextDocument> Opened = new List<TextDocument>();
			public readonly List<ShellTextEditor> Editors = new List<ShellTextEditor>();
			/// <summary>
			/// The items the save prompt listed; null when none showed.
			/// </summary>
			public List<string> Prompted;

			public Closing(EditorHost host, params string[] appended)
			{
				ServiceManager.AddService(typeof(IMessageService).GUID, Messages);
				Documents.DocumentClosed += delegate(IDocument document) { Closed.Add(document); };
				foreach (string text in appended)
				{
					Paths.Add(host.TempFile(".txt", "one", Encoding.UTF8));
					ShellTextEditor editor;
					Opened.Add(EditorHost.OpenDocument(Paths[Paths.Count - 1], out editor));
					Editors.Add(editor);
					Documents.AddDocument(Opened[Opened.Count - 1]);
					if (text != null)
						editor.AppendText(text);
				}
			}

			/// <summary>
			/// Closes the documents; the save prompt, when it shows, is answered by clicking the
			/// button named after the items named in unselect are clicked off.
			/// </summary>
			public bool Close(string button, params string[] unselect)
			{
				bool closed = false;
				Action close = delegate { closed = Documents.CloseDocuments(Opened.ToArray()); };
				if (button == null)
					close();
				else
					SettingsWizardTests.RunModal(close, delegate(Form form) { return form is SavePromptForm; }, delegate(Form form)
					{
						System.Windows.Forms.ListBox list = (System.Windows.Forms.ListBox)form.Controls.Find("lbxDocuments", true)[0];
						Prompted = new List<string>();
						foreach (object item in list.Items)
							Prompted.Add(item.ToString());
						foreach (string item in unselect)
							list.SetSelected(Prompted.IndexOf(item), false);
						((Button)form.Controls.Find(button, true)[0]).PerformClick();
					});
				if (!closed)
					foreach (TextDocument document in Opened)
					{
						Documents.RemoveDocument(document);
						document.Dispose();
					}
				return closed;
			}
		}

		[Fact]
		public void ClosingModifiedDocumentsListsThemAndYesSavesThoseLeftSelected()
		{
			using (EditorHost host = EditorHost.Start())
			{
				Closing closing = new Closing(host, "two", "three", null);
				Assert.True(closing.Close("btYes", closing.Paths[1]));

				Assert.Equal(new[] { closing.Paths[0], closing.Paths[1] }, closing.Prompted);
				Assert.Equal("onetwo", File.ReadAllText(closing.Paths[0]));
				Assert.Equal("one", File.ReadAllText(closing.Paths[1]));
				Assert.Equal(closing.Opened.ToArray(), closing.Closed.ToArray());
				Assert.Equal(0, closing.Documents.Count);
			}
		}

		[Fact]
		public void CancelKeepsTheDocumentOpenAndNoClosesWithoutSaving()
		{
			using (EditorHost host = EditorHost.Start())
			{
				Closing cancelled = new Closing(host, "two");
				Assert.False(cancelled.Close("btCancel"));
				Assert.Empty(cancelled.Closed);
				Assert.Equal("one", File.ReadAllText(cancelled.Paths[0]));

				Closing unsaved = new Closing(host, "two");
				Assert.True(unsaved.Close("btNo"));
				Assert.Single(unsaved.Closed);
				Assert.Equal("one", File.ReadAllText(unsaved.Paths[0]));
			}
		}

		[Fact]
		public void AnUnmodifiedDocumentClosesWithoutAQuestion()
		{
			using (EditorHost host = EditorHost.Start())
			{
				Closing closing = new Closing(host, (string)null);
				Assert.True(closing.Close(null));
				Assert.Null(closing.Prompted);
				Assert.Single(closing.Closed);
			}
		}

		/// <summary>
		/// A change on disk reloads an unmodified document; for a modified one the user is asked
		/// first (the message service answers Yes); the service's own save is no change.
		/// </summary>
		[Fact]
		public void AChangedFileReloadsItsDocumentAskingFirstWhenModified()
		{
			using (EditorHost host = EditorHost.Start())
			{
				Closing watched = new Closing(host, (string)null);
				ShellTextEditor editor = watched.Editors[0];
				Thread.Sleep(200);
				File.WriteAllText(watched.Paths[0], "outside");
				Assert.True(ShellHost.Pump(delegate { return editor.Text == "outside"; }));
				Assert.Empty(watched.Messages.Texts);

				editor.AppendText("!");
				Assert.True(watched.Documents.SaveDocument(watched.Opened[0], SaveOptions.None, null));
				editor.AppendText("?");
				ShellHost.Pump(delegate { return false; }, 1000);
				Assert.Empty(watched.Messages.Texts);

				File.WriteAllText(watched.Paths[0], "again");
				Assert.True(ShellHost.Pump(delegate { return editor.Text == "again"; }));
				Assert.Contains(ShellSR.OutsideEditorFileModification, Assert.Single(watched.Messages.Texts));
				Assert.False(watched.Opened[0].Modified);
				Assert.True(watched.Close(null));
			}
		}

		[Fact]
		public void OpeningAFileUsesTheFactoryRegisteredForItsExtensionOnce()
		{
			using (EditorHost host = EditorHost.Start())
			{
				DocumentService documents = new DocumentService();
				string path = host.TempFile(".XML", "<a/>", Encoding.UTF8);
				IDocument document = documents.CreateDocument(path, "Text", Guid.Empty, false, null, null, null);
				using ((IDisposable)document)
				{
					XmlDocument xml = Assert.IsType<XmlDocument>(document);
					Assert.Equal("<a/>", ((ShellTextEditor)xml.Views["Code"].Control).Text);
					Assert.Same(document, documents.CreateDocument(path, null, Guid.Empty, false, null, null, null));
					Assert.Equal(1, documents.Count);
				}
			}
		}
	}
}
