using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Devart.Shell;
using Xunit;
using ShellTextEditor = Devart.Shell.TextEditor.TextEditor;

namespace Program.Tests.Editor
{
	/// <summary>
	/// The document service opening files through the registered editor factory, and closing an
	/// opened text document; the question about a modified one is answered by a message service
	/// put in the shell's place (buttons Yes, No, Cancel).
	/// </summary>
	[Collection("Shell")]
	public class DocumentServiceTests
	{
		private const int Yes = 0, No = 1, Cancel = 2;

		/// <summary>
		/// A file "one" opened in the document service, with appended text unless null.
		/// </summary>
		private sealed class Closing
		{
			public readonly AnsweringMessageService Messages = new AnsweringMessageService();
			public readonly DocumentService Documents = new DocumentService();
			public readonly List<IDocument> Closed = new List<IDocument>();
			public readonly string Path;
			public readonly TextDocument Document;

			public Closing(EditorHost host, int answer, string appended)
			{
				Messages.CustomAnswer = answer;
				ServiceManager.AddService(typeof(IMessageService).GUID, Messages);
				Documents.DocumentClosed += delegate(IDocument document) { Closed.Add(document); };
				Path = host.TempFile(".txt", "one", Encoding.UTF8);
				ShellTextEditor editor;
				Document = EditorHost.OpenDocument(Path, out editor);
				Documents.AddDocument(Document);
				if (appended != null)
					editor.AppendText(appended);
			}

			public bool Close()
			{
				bool closed = Documents.CloseDocuments(new IDocument[] { Document });
				if (!closed)
					Document.Dispose();
				return closed;
			}
		}

		[Fact]
		public void ClosingAModifiedDocumentAsksAndOnYesSavesThenCloses()
		{
			using (EditorHost host = EditorHost.Start())
			{
				Closing closing = new Closing(host, Yes, "two");
				Assert.True(closing.Close());

				Assert.Single(closing.Messages.Texts);
				Assert.Contains(closing.Path, closing.Messages.Texts[0]);
				Assert.Equal("onetwo", File.ReadAllText(closing.Path));
				Assert.Same(closing.Document, Assert.Single(closing.Closed));
				Assert.Equal(0, closing.Documents.Count);
			}
		}

		[Fact]
		public void CancelKeepsTheDocumentOpenAndNoClosesWithoutSaving()
		{
			using (EditorHost host = EditorHost.Start())
			{
				Closing cancelled = new Closing(host, Cancel, "two");
				Assert.False(cancelled.Close());
				Assert.Empty(cancelled.Closed);
				Assert.Equal(1, cancelled.Documents.Count);
				Assert.Equal("one", File.ReadAllText(cancelled.Path));

				Closing unsaved = new Closing(host, No, "two");
				Assert.True(unsaved.Close());
				Assert.Single(unsaved.Closed);
				Assert.Equal("one", File.ReadAllText(unsaved.Path));
			}
		}

		[Fact]
		public void AnUnmodifiedDocumentClosesWithoutAQuestion()
		{
			using (EditorHost host = EditorHost.Start())
			{
				Closing closing = new Closing(host, Cancel, null);
				Assert.True(closing.Close());
				Assert.Empty(closing.Messages.Texts);
				Assert.Single(closing.Closed);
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
