/*
 * Runs searches through the ISearchable behind an editor's SearchTarget and checks where the caret
 * and selection land. The editor belongs either to a document opened from a temporary file or is
 * created alone. Find sets the text and options that FindNext, FindPrevious and ReplaceCurrent
 * then reuse. FindAll and ReplaceAll collect results into a list, and TrackResults keeps their
 * spans in step with later edits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Devart.Shell;
using Xunit;
using ShellTextEditor = Devart.Shell.TextEditor.TextEditor;

namespace Program.Tests.Editor
{
	/// <summary>
	/// Find, find next and replace all through the search target of the editor of an opened text
	/// document.
	/// </summary>
	[Collection("Shell")]
	public class EditorSearchTests
	{
		private static readonly string NL = Environment.NewLine;

		[Fact]
		public void FindFindNextAndReplaceAllHonourCaseWholeWordAndRegex()
		{
			using (EditorHost host = EditorHost.Start())
			{
				string path = host.TempFile(".txt", "Foo food foo" + NL + "xfoo foo", Encoding.UTF8);
				ShellTextEditor editor;
				using (TextDocument document = EditorHost.OpenDocument(path, out editor))
				{
					ISearchable search = (ISearchable)editor.SearchTarget;
					Assert.True(search.Find("foo", TextSearchOptions.CaseSensitive | TextSearchOptions.WholeWord, null));
					Assert.Equal(new Point(12, 0), editor.CaretPosition);
					Assert.True(search.FindNext());
					Assert.Equal(new Point(8, 1), editor.CaretPosition);

					List<ISearchResult> found = new List<ISearchResult>();
					// With no options every foo counts, inside words and in any case: Foo, food,
					// foo, xfoo, foo.
					Assert.True(search.FindAll("foo", TextSearchOptions.None, null, found));
					Assert.Equal(5, found.Count);

					List<ISearchResult> replaced = new List<ISearchResult>();
					// The pattern argument is null and the Regex drives the match. It is
					// case-sensitive, and \b keeps it off Foo and xfoo, so food, foo and foo
					// become boo through the $1 group.
					Assert.Equal(3, search.ReplaceAll(null, "b$1", TextSearchOptions.None, new Regex(@"\bf(o+)d?\b"), replaced));
					Assert.Equal("Foo boo boo" + NL + "xfoo boo", editor.Text);
					// Each replaced result carries the document's file path as its moniker.
					Assert.Equal(path, replaced[0].Moniker);
					Assert.True(document.Modified);
				}
			}
		}

		/// <summary>
		/// As Find and Replace hands it over with "Use: Regular expressions": the expression, with
		/// the pattern flag the text search options carry. Find Next goes on with the expression.
		/// </summary>
		[Fact]
		public void FindNextGoesOnWithTheRegularExpressionOfTheFind()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "little fox" + NL + "second lane forward";
				ISearchable search = (ISearchable)editor.SearchTarget;
				Regex expression = new Regex("l[a-z]+e [ft]", RegexOptions.Multiline | RegexOptions.IgnoreCase);
				Assert.True(search.Find("l[a-z]+e [ft]", TextSearchOptions.UseWildcards, expression));
				Assert.Equal("little f", editor.SyntaxEdit.Selection.SelectedText);

				Assert.True(search.FindNext());
				Assert.Equal("lane f", editor.SyntaxEdit.Selection.SelectedText);
			}
		}

		[Fact]
		public void FindPreviousSearchesBackOnceAndLeavesTheSearchGoingForward()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "a x a x a";
				ISearchable search = (ISearchable)editor.SearchTarget;
				Assert.True(search.Find("a", TextSearchOptions.None, null));
				Assert.True(search.FindNext());
				// Matches of a lie at columns 0, 4 and 8; after the second one the caret stands at
				// 5.
				Assert.Equal(new Point(5, 0), editor.CaretPosition);

				Assert.True(search.FindPrevious());
				// Going back selects the a at column 0 with the caret before it, and the Backwards
				// flag is cleared again, so the next FindNext moves forward to column 4 once more.
				Assert.Equal(new Point(0, 0), editor.CaretPosition);
				Assert.Equal(TextSearchOptions.None, search.Options & TextSearchOptions.Backwards);

				Assert.True(search.FindNext());
				Assert.Equal(new Point(5, 0), editor.CaretPosition);
			}
		}

		[Fact]
		public void TrackedResultsMoveWithEditsBeforeThem()
		{
			using (EditorHost host = EditorHost.Start())
			{
				string path = host.TempFile(".txt", "abc foo", Encoding.UTF8);
				ShellTextEditor editor;
				using (TextDocument document = EditorHost.OpenDocument(path, out editor))
				{
					ISearchable search = (ISearchable)editor.SearchTarget;
					List<ISearchResult> found = new List<ISearchResult>();
					search.FindAll("foo", TextSearchOptions.None, null, found);
					search.TrackResults(found);
					SearchResult result = (SearchResult)found[0];
					Assert.Equal(new Point(4, 0), result.TextSpan.Start);

					editor.CaretPosition = new Point(0, 0);
					editor.SyntaxEdit.ProcessKeyPress('x');
					editor.SyntaxEdit.ProcessKeyPress('y');
					// Two characters typed at the line start shift the tracked span right by two.
					Assert.Equal(new Point(6, 0), result.TextSpan.Start);

					editor.SyntaxEdit.Selection.SetSelection(QWhale.Editor.SelectionType.Stream, new Point(0, 0), new Point(2, 0));
					editor.SyntaxEdit.Selection.SelectedText = string.Empty;
					// Deleting them moves it back to column 4.
					Assert.Equal(new Point(4, 0), result.TextSpan.Start);

					editor.SyntaxEdit.Selection.SelectedText = "top" + NL;
					Assert.Equal(new Point(4, 1), result.TextSpan.Start);
				}
			}
		}

		[Fact]
		public void ReplaceCurrentReplacesTheLastMatchAndMovesToTheNext()
		{
			using (EditorHost host = EditorHost.Start())
			using (ShellTextEditor editor = EditorHost.CreateEditor())
			{
				editor.Text = "foo Foo";
				ISearchable search = (ISearchable)editor.SearchTarget;
				Assert.True(search.Find("foo", TextSearchOptions.None, null));
				// Find selects the first foo, ignoring case; ReplaceCurrent replaces it with x and
				// selects the next match, Foo.
				Assert.True(search.ReplaceCurrent("x", TextSearchOptions.None, null));

				Assert.Equal("x Foo", editor.Text);
				Assert.Equal("Foo", editor.SyntaxEdit.Selection.SelectedText);
			}
		}
	}
}
