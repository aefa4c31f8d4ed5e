/*
 * Checks how text editor options reach editors. Committing the Text option group updates a
 * document's editor, and the Tabs and Font Colors option pages, created by the text editor module,
 * are driven through their named controls. Each page is used in the order LoadToControls, control
 * edits, ValidateControls, then ApplyChanges or DiscardChanges.
 */
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Devart.Shell;
using Devart.Shell.TextEditor;
using QWhale.Editor;
using Xunit;
using ShellTextEditor = Devart.Shell.TextEditor.TextEditor;

namespace Program.Tests.Editor
{
	/// <summary>
	/// Changes applied to the "Text" option group reach the open editors.
	/// </summary>
	[Collection("Shell")]
	public class TextEditorOptionsTests
	{
		[Fact]
		public void AppliedTextOptionsReachADocumentsEditorButNotACustomizedOrInplacedOne()
		{
			using (EditorHost host = EditorHost.Start())
			{
				ShellTextEditor editor, customized;
				using (TextDocument document = EditorHost.OpenDocument(host.TempFile(".txt", "one", Encoding.UTF8), out editor))
				using (TextDocument other = EditorHost.OpenDocument(host.TempFile(".txt", "two", Encoding.UTF8), out customized))
				using (ShellTextEditor inplaced = EditorHost.CreateEditor())
				{
					// Setting the property on this editor directly keeps it from taking the
					// group's value later.
					customized.ShowLineNumbers = false;
					Assert.False(editor.ShowLineNumbers);

					// Changes are staged in the edit group and take effect when FinishEditGroup
					// commits them with true.
					ServiceManager.Options.StartEditGroup("Text").SetValue("ShowLineNumbers", true);
					ServiceManager.Options.FinishEditGroup("Text", true);

					Assert.True(editor.ShowLineNumbers);
					Assert.False(customized.ShowLineNumbers);
					// An editor created on its own, outside a document, also keeps its setting.
					Assert.False(inplaced.ShowLineNumbers);
				}
			}
		}

		/// <summary>
		/// Searches all descendants and takes the first control with the name; an unknown name
		/// fails on the empty array.
		/// </summary>
		private static T Find<T>(Control page, string name) where T : Control
		{
			return (T)page.Controls.Find(name, true)[0];
		}

		private static TextEditorTabsOptions CreateTabsPage()
		{
			IOptionProvider module = (IOptionProvider)ServiceManager.Modules.LoadModule(TextEditorModule.ModuleId);
			return (TextEditorTabsOptions)module.CreateOptionPage("TextEditorTabs");
		}

		[Fact]
		public void TabsPageAppliesTabSizeAndIndentStyleToOpenEditors()
		{
			using (EditorHost host = EditorHost.Start())
			{
				ShellTextEditor editor;
				using (TextDocument document = EditorHost.OpenDocument(host.TempFile(".txt", "one", Encoding.UTF8), out editor))
				using (TextEditorTabsOptions page = CreateTabsPage())
				{
					page.LoadToControls();
					// Block indent is expected to become AutoIndent with JumpToIndent on the
					// editor.
					Find<CheckEdit>(page, "rbBlockIndent").Checked = true;
					Find<TextEdit>(page, "edTabSize").Text = "8";
					page.ValidateControls();
					page.ApplyChanges();

					Assert.Equal(8, editor.SyntaxEdit.Lines.TabStops[0]);
					Assert.Equal(IndentOptions.AutoIndent | IndentOptions.JumpToIndent, editor.SyntaxEdit.IndentOptions);
				}
			}
		}

		[Fact]
		public void TabsPageRefusesATabSizeOutsideOneToSixty()
		{
			using (EditorHost host = EditorHost.Start())
			using (TextEditorTabsOptions page = CreateTabsPage())
			{
				page.LoadToControls();
				Find<TextEdit>(page, "edTabSize").Text = "61";
				// 61 lies above the 1 to 60 range, so validation throws a MessageException and
				// DiscardChanges then drops the edit.
				Assert.Throws<MessageException>(() => page.ValidateControls());
				page.DiscardChanges();
			}
		}

		[Fact]
		public void FontColorsPageShowsTheSelectedItemsOwnBoldAndItalic()
		{
			using (EditorHost host = EditorHost.Start())
			using (TextEditorFontColorsOptions page = (TextEditorFontColorsOptions)((IOptionProvider)ServiceManager.Modules.LoadModule(TextEditorModule.ModuleId)).CreateOptionPage("TextEditorFontColors"))
			{
				page.LoadToControls();
				Find<CheckEdit>(page, "chkItalic").Checked = true;
				// Brace Matching is stored Bold, not italic: the boxes show that, whatever Plain Text had.
				Find<ListBoxControl>(page, "lbItems").SelectedItem = "Brace Matching";
				Assert.True(Find<CheckEdit>(page, "chkBold").Checked);
				Assert.False(Find<CheckEdit>(page, "chkItalic").Checked);
				// Discarding keeps the unapplied Italic tick out of the stored options.
				page.DiscardChanges();
			}
		}
	}
}
