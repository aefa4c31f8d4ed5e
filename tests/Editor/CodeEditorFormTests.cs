using System.Drawing;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.TextEditor;
using Xunit;

namespace Program.Tests.Editor
{
	/// <summary>
	/// The code editor dialog, as the text editor service hands it out: its editor comes from the
	/// same service and takes snippets.
	/// </summary>
	[Collection("Shell")]
	public class CodeEditorFormTests
	{
		[Fact]
		public void FormsCodeEditorInsertsSnippetsAtTheCaretUnlessReadOnly()
		{
			using (EditorHost host = EditorHost.Start())
			using (CodeEditorForm form = Assert.IsType<CodeEditorForm>(ServiceManager.TextEditors.CreateCodeEditorForm()))
			{
				ICodeEditorForm dialog = form;
				CodeEditor editor = Assert.IsType<CodeEditor>(dialog.Editor);
				editor.Text = "ab";
				editor.CaretPosition = new Point(1, 0);
				editor.InsertCodeSnippet("X");
				Assert.Equal("aXb", editor.Text);

				editor.ReadOnly = true;
				editor.InsertCodeSnippet("Y");
				Assert.Equal("aXb", editor.Text);
			}
		}

		/// <summary>
		/// A long description wraps within the dialog, and the editor starts below its lines.
		/// </summary>
		[Fact]
		public void ALongDescriptionWrapsAboveTheEditor()
		{
			using (EditorHost host = EditorHost.Start())
			using (CodeEditorForm form = Assert.IsType<CodeEditorForm>(ServiceManager.TextEditors.CreateCodeEditorForm()))
			{
				ICodeEditorForm dialog = form;
				dialog.CodeDescription = string.Concat(System.Linq.Enumerable.Repeat("A description of the code. ", 20));
				Assert.NotEqual(System.IntPtr.Zero, form.Handle);

				Assert.True(form.Controls["lbCaption"].Right <= form.ClientSize.Width);
				Assert.True(((Control)dialog.Editor).Top > 8 + 2 * form.Controls["lbCaption"].Font.Height);
			}
		}
	}
}
