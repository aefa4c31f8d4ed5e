/*
 * Tests FindReplaceUtils text search. Each case builds a searcher from a search string, a
 * replacement, TextSearchOptions and an optional Regex, assigns Text, then reads the first hit or
 * every hit. Hits give an Offset and a Length into the text, and results collected by
 * GetAllEntries also carry the matched line.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Devart.Shell;
using Xunit;

namespace Program.Tests.Controls
{
	public class FindReplaceUtilsTests
	{
		/// <summary>
		/// Uses an empty replacement and no Regex, so the search string and options alone decide
		/// the match. The tests expect null when nothing matches.
		/// </summary>
		private static ITextAddress First(string what, TextSearchOptions options, string text)
		{
			FindReplaceUtils searcher = new FindReplaceUtils(what, string.Empty, options, null);
			searcher.Text = text;
			return searcher.GetFirst();
		}

		[Fact]
		public void CaseMattersOnlyWhenAskedFor()
		{
			// The search ignores case by default, so "APPLE" matches "apple" at offset 3 with
			// length 5.
			ITextAddress hit = First("APPLE", TextSearchOptions.None, "an apple");
			Assert.Equal(3, hit.Offset);
			Assert.Equal(5, hit.Length);

			Assert.Null(First("APPLE", TextSearchOptions.CaseSensitive, "an apple"));
		}

		[Fact]
		public void WholeWordSkipsHitsInsideLongerWords()
		{
			Assert.Null(First("cat", TextSearchOptions.WholeWord, "concatenate"));
			Assert.Equal(2, First("cat", TextSearchOptions.WholeWord, "a cat.").Offset);
			// A word ending in a symbol still counts when it stands alone.
			Assert.Equal(4, First("c#", TextSearchOptions.WholeWord, "use c# now").Offset);
			Assert.Equal(4, First(".net", TextSearchOptions.WholeWord, "for .net apps").Offset);
		}

		[Fact]
		public void TextIsLiteralUnlessWildcardsAreOn()
		{
			// Without wildcards, regex symbols are plain text: "a.c" does not match "abc", and
			// "(x)" is found at offset 1 of "f(x)".
			Assert.Null(First("a.c", TextSearchOptions.None, "abc"));
			Assert.Equal(1, First("(x)", TextSearchOptions.None, "f(x)").Offset);

			// With wildcards, "b?n*a" matches "banana" at offset 2 with length 6, running to the
			// final "a" of "a banana".
			ITextAddress hit = First("b?n*a", TextSearchOptions.UseWildcards, "a banana");
			Assert.Equal(2, hit.Offset);
			Assert.Equal(6, hit.Length);
		}

		[Fact]
		public void AGivenExpressionIsUsedAsItIs()
		{
			// A given Regex replaces the search string. Here \d+ finds 1, 22 and 333, and the
			// second hit is at offset 4 with length 2.
			FindReplaceUtils searcher = new FindReplaceUtils("ignored", string.Empty, TextSearchOptions.None, new Regex(@"\d+"));
			searcher.Text = "a1 b22 c333";
			List<ISearchResult> results = new List<ISearchResult>();

			searcher.GetAllEntries(results);

			Assert.Equal(3, results.Count);
			Assert.Equal(4, ((ITextAddress)results[1]).Offset);
			Assert.Equal(2, ((ITextAddress)results[1]).Length);
			Assert.Equal("a1 b22 c333", results[2].MatchTextLine);
		}

		[Fact]
		public void BackwardsFindsTheLastHitFirst()
		{
			// Searching backwards reports the last "ab" first, at offset 8 of "ab, ab, ab".
			Assert.Equal(8, First("ab", TextSearchOptions.Backwards, "ab, ab, ab").Offset);
		}

		[Fact]
		public void AnEmptyMatchAtTheEndIsNoHit()
		{
			// $ matches an empty string at the end of "abc", and the test expects no result from
			// it.
			FindReplaceUtils searcher = new FindReplaceUtils(null, null, TextSearchOptions.None, new Regex("$"));
			searcher.Text = "abc";
			List<ISearchResult> results = new List<ISearchResult>();

			searcher.GetAllEntries(results);

			Assert.Empty(results);
		}
	}
}
