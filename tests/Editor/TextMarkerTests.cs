/*
 * Exercises the editor's marker collection on a shell TextEditor created inside a started
 * EditorHost. Each test sets the text and adds a marker on a span. It then edits through
 * SyntaxEdit's selection and asserts three things: where the marker now sits, which line
 * GetMarkers files it under, and which TextMarkerChanged or TextMarkerDeleted events fired.
 * InsertLineAtTop and DeleteLine are the two shared edits, and both go through the selection as
 * ordinary text changes. The xUnit Shell collection keeps these tests from running in parallel
 * with the other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Devart.Shell;
using QWhale.Editor;
using Xunit;
using ShellTextEditor = Devart.Shell.TextEditor.TextEditor;

namespace Program.Tests.Editor
{
	/// <summary>
	/// Markers of the editor's collection follow the lines they were put on and report when their
	/// line goes.
	/// </summary>
	[Collection("Shell")]
	public class TextMarkerTests
	{
		/// <summary>
		/// Used both to join the starting text and in the inserted line, so each joined piece is
		/// exactly one editor line.
		/// </summary>
		private static readonly string NL = Environment.NewLine;

		private static void InsertLineAtTop(ShellTextEditor editor)
		{
			editor.CaretPosition = new Point(0, 0);
			editor.SyntaxEdit.Selection.SelectedText = "new" + NL;
		}

		private static void DeleteLine(ShellTextEditor editor, int line)
		{
			// Selects a stream from the start of the line to the start of the next, so replacing
			// it with nothing removes that line and its break; the line after it moves up into its
			// place.
			editor.SyntaxEdit.Selection.SetSelection(SelectionType.Stream, new Point(0, line), new Point(0, line + 1));
			editor.SyntaxEdit.Selection.SelectedText = string.Empty;
		}

		[Fact]
		public void BookmarkMovesWithALineInsertedAboveAndReportsItsRemoval()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				// Four lines, numbered 0 to 3.
				editor.Text = string.Join(NL, "l0", "l1", "l2", "l3");
				List<string> events = new List<string>();
				editor.Markers.TextMarkerChanged += delegate { events.Add("changed"); };
				editor.Markers.TextMarkerDeleted += delegate { events.Add("deleted"); };
				ITextMarker marker = editor.Markers.Add(TextMarkerType.Bookmark, new TextSpan(0, 2, 0, 2));

				InsertLineAtTop(editor);
				Assert.Equal(3, marker.TextSpan.Top);
				Assert.Null(editor.Markers.GetMarkers(2));
				Assert.Same(marker, editor.Markers.GetMarkers(3)[0]);
				// The move raises exactly one changed event and no deleted event.
				Assert.Equal(new[] { "changed" }, events);

				DeleteLine(editor, 3);
				Assert.Equal(0, editor.Markers.Count);
				Assert.Equal(new[] { "changed", "deleted" }, events);
			}
		}

		[Fact]
		public void SyntaxErrorWaveLineIsFiledUnderTheLineItMovedToAndGoesWithIt()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = string.Join(NL, "l0", "bad", "l2");
				int deleted = 0;
				editor.Markers.TextMarkerDeleted += delegate { deleted++; };
				ITextMarker marker = editor.Markers.Add(TextMarkerType.SyntaxError, new TextSpan(0, 1, 3, 1));

				InsertLineAtTop(editor);
				Assert.Equal(2, marker.TextSpan.Top);
				IList<ITextMarker> onLine = editor.Markers.GetMarkers(2);
				Assert.NotNull(onLine);
				Assert.Same(marker, onLine[0]);

				DeleteLine(editor, 2);
				Assert.Equal(0, editor.Markers.Count);
				Assert.Equal(1, deleted);
			}
		}

		[Fact]
		public void TodoItemIsRefusedWithoutAnAddingHandlerAndACancelledAddIsNotFiled()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "l0";
				Assert.Null(editor.Markers.Add(TextMarkerType.TodoItem, new TextSpan(0, 0, 2, 0)));

				// A handler that sets Cancel turns away even an Error marker, and nothing is added
				// to the collection.
				editor.Markers.TextMarkerAdding += delegate(object sender, TextMarkerEventArgs e) { e.Cancel = true; };
				Assert.Null(editor.Markers.Add(TextMarkerType.Error, new TextSpan(0, 0, 2, 0)));
				Assert.Equal(0, editor.Markers.Count);
			}
		}

		[Fact]
		public void RetypedLineMarkerKeepsFollowingItsLineWhileABookmarkRefusesANewType()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = string.Join(NL, "l0", "l1");
				ITextMarker marker = editor.Markers.Add(TextMarkerType.Error, new TextSpan(0, 1, 2, 1));
				marker.MarkerType = TextMarkerType.ErrorMarker;
				// After retyping, the source holds exactly one line style, and its index is that
				// of the style named ErrorMarker.
				Assert.Equal(1, editor.SyntaxEdit.Source.LineStyles.Count);
				Assert.Equal(editor.SyntaxEdit.LineStyles.IndexOfName("ErrorMarker"), editor.SyntaxEdit.Source.LineStyles[0].Index);

				InsertLineAtTop(editor);
				// The retyped marker still moves with its line, from 1 to 2.
				Assert.Equal(2, marker.TextSpan.Top);
				Assert.Same(marker, editor.Markers.GetMarkers(2)[0]);

				ITextMarker bookmark = editor.Markers.Add(TextMarkerType.Bookmark, new TextSpan(0, 0, 0, 0));
				// A bookmark's type cannot be changed; setting it throws.
				Assert.Throws<InvalidOperationException>(() => bookmark.MarkerType = TextMarkerType.Error);
			}
		}

		[Fact]
		public void MultiLineMarkerKeepsItsStartWhenALineIsInsertedAbove()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = string.Join(NL, "l0", "l1", "l2", "l3", "l4");
				int deleted = 0;
				editor.Markers.TextMarkerDeleted += delegate { deleted++; };
				ITextMarker marker = editor.Markers.Add(TextMarkerType.ErrorMarker, new TextSpan(0, 1, 0, 3));

				InsertLineAtTop(editor);
				// Both ends shift by one, from (0,1)-(0,3) to (0,2)-(0,4), and the marker is filed
				// under its start line.
				Assert.Equal(new Point(0, 2), marker.TextSpan.Start);
				Assert.Equal(new Point(0, 4), marker.TextSpan.End);
				Assert.Same(marker, editor.Markers.GetMarkers(2)[0]);

				editor.SyntaxEdit.Selection.SetSelection(SelectionType.Stream, new Point(0, 2), new Point(0, 5));
				editor.SyntaxEdit.Selection.SelectedText = string.Empty;
				Assert.Equal(0, editor.Markers.Count);
				Assert.Equal(1, deleted);
			}
		}

		[Fact]
		public void MultiLineMarkerEndsOnTheLineBeforeItsDeletedLastLine()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = string.Join(NL, "l0", "l1", "l2", "l3", "l4");
				ITextMarker marker = editor.Markers.Add(TextMarkerType.ErrorMarker, new TextSpan(0, 1, 0, 3));

				DeleteLine(editor, 3);
				Assert.Equal(new Point(0, 1), marker.TextSpan.Start);
				Assert.Equal(new Point(0, 2), marker.TextSpan.End);
			}
		}
	}
}
