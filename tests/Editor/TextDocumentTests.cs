/*
 * Opens text documents from temporary files through EditorHost and the editor factory. The tests
 * check encoding, the modified and new flags, read-only state, saving in place or under another
 * name, and undo and redo routed to the document's editor.
 */
using System;
using System.IO;
using System.Text;
using Devart.Shell;
using Devart.Shell.TextEditor;
using Xunit;
using ShellTextEditor = Devart.Shell.TextEditor.TextEditor;

namespace Program.Tests.Editor
{
	/// <summary>
	/// Text documents as the editor factory opens them from a file, and saving them back.
	/// </summary>
	[Collection("Shell")]
	public class TextDocumentTests
	{
		private static readonly string NL = Environment.NewLine;

		[Fact]
		public void LoadsAFileInItsEncodingAndSavesItBackUnmodified()
		{
			using (EditorHost host = EditorHost.Start())
			{
				// Non-ASCII letters, so the file's encoding decides what is read back.
				string text = "Gr\u00FC\u00DFe" + NL + "zwei";
				string path = host.TempFile(".txt", text, Encoding.Unicode);
				ShellTextEditor editor;
				using (TextDocument document = EditorHost.OpenDocument(path, out editor))
				{
					Assert.Equal(text, editor.Text);
					Assert.Equal(Encoding.Unicode.CodePage, document.Encoding.CodePage);
					Assert.False(document.Modified);
					Assert.False(document.IsNew);

					editor.AppendText("!");
					Assert.True(document.Modified);
					// A null path saves to the document's own file.
					document.Save(null, 0, false);

					Assert.False(document.Modified);
					Assert.False(editor.Modified);
					byte[] bytes = File.ReadAllBytes(path);
					// FF FE is the UTF-16 little-endian byte order mark, so the file keeps the
					// encoding it was read in.
					Assert.Equal(new byte[] { 0xFF, 0xFE }, new byte[] { bytes[0], bytes[1] });
					Assert.Equal(text + "!", File.ReadAllText(path, Encoding.Unicode));
				}
			}
		}

		[Fact]
		public void SavingUnderANewNameMovesTheDocumentToIt()
		{
			using (EditorHost host = EditorHost.Start())
			{
				string path = host.TempFile(".txt", "one", Encoding.UTF8);
				string other = host.TempFile(".log", null, null);
				ShellTextEditor editor;
				using (TextDocument document = EditorHost.OpenDocument(path, out editor))
				{
					editor.AppendText("two");
					// Saving to another path moves the document to it and clears Modified, leaving
					// the original file unchanged.
					document.Save(other, 0, false);

					Assert.Equal(other, document.Moniker);
					Assert.Equal(Path.GetFileName(other), document.Name);
					Assert.Equal("onetwo", File.ReadAllText(other));
					Assert.Equal("one", File.ReadAllText(path));
					Assert.False(document.Modified);
				}
			}
		}

		[Fact]
		public void ReadOnlyFileOpensAsAReadOnlyDocument()
		{
			using (EditorHost host = EditorHost.Start())
			{
				string path = host.TempFile(".txt", "one", Encoding.UTF8);
				// The file attribute alone makes the document read-only.
				File.SetAttributes(path, FileAttributes.ReadOnly);
				ShellTextEditor editor;
				using (TextDocument document = EditorHost.OpenDocument(path, out editor))
					Assert.True(document.ReadOnly);
			}
		}

		[Fact]
		public void NewXmlDocumentStartsUnmodifiedWithItsDeclarationAndSavesAsUtf8()
		{
			using (EditorHost host = EditorHost.Start())
			{
				string path = host.TempFile(".xml", null, null);
				IEditorFactory factory = (IEditorFactory)ServiceManager.Modules.LoadModule(TextEditorModule.ModuleId).GetService(TextEditorModule.EditorFactoryId);
				// The last argument asks for a new document. The .xml extension yields an
				// XmlDocument, which starts unmodified even though its declaration is already in
				// place.
				using (TextDocument document = (TextDocument)factory.CreateDocument(path, null, null, null, true))
				{
					Assert.IsType<XmlDocument>(document);
					Assert.True(document.IsNew);
					Assert.False(document.Modified);

					document.Save(path, 0, false);
					byte[] bytes = File.ReadAllBytes(path);
					// EF BB BF is the UTF-8 byte order mark, written before the XML declaration.
					Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new byte[] { bytes[0], bytes[1], bytes[2] });
					Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", File.ReadAllText(path));
					// The first save ends the new state.
					Assert.False(document.IsNew);
				}
			}
		}

		[Fact]
		public void DocumentUndoesAndRedoesThroughItsEditor()
		{
			using (EditorHost host = EditorHost.Start())
			{
				string path = host.TempFile(".txt", "one", Encoding.UTF8);
				ShellTextEditor editor;
				using (TextDocument document = EditorHost.OpenDocument(path, out editor))
				{
					// A freshly opened document has nothing to undo; the editor's append is the
					// first step.
					Assert.False(document.CanUndo);
					editor.AppendText("two");
					Assert.True(document.CanUndo);
					Assert.False(document.CanRedo);

					document.Undo();
					Assert.Equal("one", editor.Text);
					Assert.True(document.CanRedo);
					document.Redo();
					Assert.Equal("onetwo", editor.Text);
				}
			}
		}
	}
}
