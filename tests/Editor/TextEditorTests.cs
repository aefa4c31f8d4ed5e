/*
 * Drives editors created by EditorHost through typing, appends, compound undo units on the OLE
 * undo manager, two commands and caret events. It also checks the XML editor that the text editor
 * service creates and how the service tracks the active editor. Setting Text directly is treated
 * as the starting state, and the undo checks read HRESULTs, where 0 is S_OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Devart.Ole.UndoManager;
using Devart.Shell;
using Xunit;
using ShellTextEditor = Devart.Shell.TextEditor.TextEditor;

namespace Program.Tests.Editor
{
	/// <summary>
	/// The text editor as the text editor service creates it: edits and their events, compound
	/// undo steps through its undo manager, its commands, and the service that creates it.
	/// </summary>
	[Collection("Shell")]
	public class TextEditorTests
	{
		private static readonly string NL = Environment.NewLine;

		[Fact]
		public void TypedAndAppendedTextRaiseTextChangedAndMarkTheEditorModified()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				int changes = 0;
				editor.TextChanged += delegate { changes++; };
				// Assigning Text gives the starting state and does not set Modified.
				editor.Text = "ab";
				Assert.False(editor.Modified);

				// The counter is reset so that only the typed key is counted.
				changes = 0;
				editor.CaretPosition = new Point(2, 0);
				editor.SyntaxEdit.ProcessKeyPress('c');
				Assert.Equal("abc", editor.Text);
				Assert.True(changes > 0);
				Assert.True(editor.Modified);

				// Cleared so the check below sees AppendText set it again.
				editor.Modified = false;
				changes = 0;
				editor.AppendText(NL + "d");
				Assert.Equal("abc" + NL + "d", editor.Text);
				Assert.True(changes > 0);
				Assert.True(editor.Modified);
			}
		}

		[Fact]
		public void CompoundActionUndoesAndRedoesAsOneNamedStep()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "a";
				// b and c form one undo unit named Fill; d is a unit of its own.
				editor.StartCompoundAction("Fill");
				editor.AppendText("b");
				editor.AppendText("c");
				editor.FinishCompoundAction();
				editor.AppendText("d");
				IOleUndoManager undo = (IOleUndoManager)editor.UndoManager;

				// Undoing to null takes back only the top unit, the d.
				undo.UndoTo(null);
				Assert.Equal("abc", editor.Text);
				string description;
				// The returned description belongs to the next unit to undo, which carries the
				// compound name.
				Assert.Equal(0, undo.GetLastUndoDescription(out description));
				Assert.Equal("Fill", description);

				// The Fill unit undoes b and c in one step.
				undo.UndoTo(null);
				Assert.Equal("a", editor.Text);
				undo.RedoTo(null);
				Assert.Equal("abc", editor.Text);
			}
		}

		[Fact]
		public void UndoOrRedoToAnEarlierUnitAlsoTakesTheStepsBeforeIt()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "a";
				editor.StartCompoundAction("Fill");
				editor.AppendText("b");
				editor.FinishCompoundAction();
				editor.AppendText("c");
				IOleUndoManager undo = (IOleUndoManager)editor.UndoManager;
				IEnumOleUndoUnits units;
				undo.EnumUndoable(out units);
				IOleUndoUnit[] top = new IOleUndoUnit[2];
				int fetched;
				// Units come top first: top[0] is the c append and top[1] is the Fill unit.
				Assert.Equal(0, units.Next(2, top, out fetched));

				// Undoing to the Fill unit also undoes the c above it.
				Assert.Equal(0, undo.UndoTo(top[1]));
				Assert.Equal("a", editor.Text);
				// With both units undone, another UndoTo(null) returns 1 instead of 0.
				Assert.Equal(1, undo.UndoTo(null));

				undo.EnumRedoable(out units);
				// The redo stack also lists top first, so top[1] is now the c unit, and redoing to
				// it replays Fill first.
				Assert.Equal(0, units.Next(2, top, out fetched));
				Assert.Equal(0, undo.RedoTo(top[1]));
				Assert.Equal("abc", editor.Text);
			}
		}

		[Fact]
		public void CompoundActionWithoutEditsNamesNoEarlierStep()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "a";
				editor.AppendText("b");
				editor.StartCompoundAction("Nothing");
				// The compound action wrapped no edit, so no unit named Nothing exists and the
				// description read is empty.
				editor.FinishCompoundAction();

				string description;
				((IOleUndoManager)editor.UndoManager).GetLastUndoDescription(out description);
				Assert.Equal(string.Empty, description);
			}
		}

		[Fact]
		public void ReadOnlyEditorStillTakesAppendedLinesWithoutBecomingModified()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "start";
				editor.ReadOnly = true;
				// AppendText still writes to a read-only editor; the trailing line break opens an
				// empty third line.
				editor.AppendText("a" + NL + "b" + NL);

				Assert.Equal("starta" + NL + "b" + NL, editor.Text);
				Assert.Equal(3, editor.LinesCount);
				Assert.False(editor.Modified);
			}
		}

		/// <summary>
		/// A stub command whose Enabled and Checked the editor sets in UpdateCommand; only its Name
		/// differs between the two commands used here.
		/// </summary>
		private sealed class TestCommand : ICommand
		{
			private readonly string name;

			public TestCommand(string name)
			{
				this.name = name;
			}

			public string Name { get { return name; } }
			public string Group { get { return "TextEditor"; } }
			public string Text { get; set; }
			public string ToolTip { get; set; }
			public bool Enabled { get; set; }
			public bool Visible { get; set; }
			public bool Checked { get; set; }
		}

		[Fact]
		public void MakeUpperIsEnabledBySelectionAndKeepsTheSelectionChanged()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "abc def";
				TestCommand command = new TestCommand("MakeUpper");
				// Nothing is selected yet, so MakeUpper stays disabled.
				editor.UpdateCommand(command, null);
				Assert.False(command.Enabled);

				// Selects def, columns 4 to 7.
				editor.SyntaxEdit.Selection.SetSelection(QWhale.Editor.SelectionType.Stream, new Point(4, 0), new Point(7, 0));
				editor.UpdateCommand(command, null);
				Assert.True(command.Enabled);
				Assert.Equal(CommandStatus.Supported, editor.InvokeCommand(command, null));

				// Only the selection is upper-cased, and it stays selected.
				Assert.Equal("abc DEF", editor.Text);
				Assert.Equal("DEF", editor.SyntaxEdit.Selection.SelectedText);
			}
		}

		/// <summary>
		/// Edit > Advanced > Word Wrap breaks a long line at the view's width, after a space, for
		/// the display lines, the point mapping and the caret's Down; run again, it is one line.
		/// </summary>
		[Fact]
		public void WordWrapCommandBreaksALongLineAtTheViewsWidthAndJoinsItAgain()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				// The 28 words joined by spaces make 139 characters on one line, and the test
				// expects that line to wrap in a 400-pixel view.
				editor.Size = new Size(400, 300);
				string words = string.Join(" ", Enumerable.Repeat("word", 28));
				editor.Text = words + NL + "end";
				QWhale.Editor.SyntaxEdit edit = editor.SyntaxEdit;
				QWhale.Editor.DisplayLines lines = edit.DisplayLines;
				TestCommand command = new TestCommand("WordWrap");
				editor.InvokeCommand(command, null);
				// UpdateCommand reports the wrap state as Checked.
				editor.UpdateCommand(command, null);
				Assert.True(command.Checked);

				string first = lines[0];
				Assert.True(lines.Count > 3 && first.Length < 60, lines.Count + " " + first);
				Assert.EndsWith("word ", first);
				// The wrapped pieces, each ending in its space, join back into the whole line.
				Assert.Equal(words, string.Concat(Enumerable.Range(0, lines.Count - 1).Select(i => lines[i])));
				Assert.Equal("end", lines[lines.Count - 1]);
				Assert.Equal(new Point(2, 1), lines.PointToDisplayPoint(new Point(first.Length + 2, 0)));
				Assert.Equal(new Point(first.Length + 2, 0), lines.DisplayPointToPoint(2, 1));
				editor.CaretPosition = new Point(2, 0);
				typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(edit, new object[] { new KeyEventArgs(Keys.Down) });
				Assert.Equal(new Point(first.Length + 2, 0), editor.CaretPosition);

				// Invoking the command again turns wrapping off: there is one display line per
				// real line, and points map to themselves.
				editor.InvokeCommand(command, null);
				Assert.Equal(new[] { words, "end" }, Enumerable.Range(0, lines.Count).Select(i => lines[i]));
				Assert.Equal(new Point(first.Length + 2, 0), lines.PointToDisplayPoint(new Point(first.Length + 2, 0)));
			}
		}

		[Fact]
		public void CaretPositionChangedReportsTheOldAndNewCaret()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "abc";
				List<string> moves = new List<string>();
				// Each move is recorded as old>new, using Point.ToString.
				editor.CaretPositionChanged += delegate(object sender, CaretPositionChangedEventArgs e) { moves.Add(e.OldPosition + ">" + e.NewPosition); };

				editor.CaretPosition = new Point(2, 0);
				Assert.Equal(new[] { new Point(0, 0) + ">" + new Point(2, 0) }, moves);
				editor.SyntaxEdit.ProcessKeyPress('x');
				// The typed x moves the caret from column 2 to column 3.
				Assert.Equal(new Point(2, 0) + ">" + new Point(3, 0), moves[moves.Count - 1]);
			}
		}

		[Fact]
		public void ServiceGivesXmlACodeEditorWithErrorHintsAndForgetsADisposedActiveEditor()
		{
			using (EditorHost host = EditorHost.Start())
			{
				ITextEditorService service = ServiceManager.TextEditors;
				// GetProperty returns an object, so the expected value is a boxed true.
				using (Devart.Shell.TextEditor.CodeEditor xml = Assert.IsType<Devart.Shell.TextEditor.CodeEditor>(service.CreateEditor(TextEditorType.Xml)))
					Assert.Equal(true, xml.GetProperty("ShowErrorHints"));

				ShellTextEditor editor = EditorHost.CreateEditor();
				service.ActiveEditor = editor;
				int changed = 0;
				// Subscribed after the assignment, so only the disposal is counted.
				service.ActiveEditorChanged += delegate { changed++; };
				editor.Dispose();
				// Disposing the active editor clears the service's reference and raises
				// ActiveEditorChanged once.
				Assert.Null(service.ActiveEditor);
				Assert.Equal(1, changed);
			}
		}
	}
}
