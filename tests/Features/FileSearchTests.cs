/*
 * Drives Find in Files over a temporary folder tree. The constructor writes a.txt and b.sql at the
 * top and c.txt in a subfolder. FileSearchProvider lists the files that match a mask and a
 * subfolder flag, and Targets walks them as searchable items. FindAll and ReplaceAll then run on
 * each item, and the results are checked against the file contents. The last test opens the named
 * folder set dialog and deletes a set. Dispose removes the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using Devart.Shell;
using Program.Tests.Studio;
using Program.Tests.Windows;
using Xunit;

namespace Program.Tests.Features
{
	[Collection("Shell")]
	public class FileSearchTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "ProgramTestsFind_" + Guid.NewGuid().ToString("N"));

		public FileSearchTests()
		{
			Directory.CreateDirectory(Path.Combine(folder, "sub"));
			// "foo" stands alone once, inside "foobar" once, and as "FOO" on the second line, so
			// whole-word and case options give different counts.
			File.WriteAllText(Path.Combine(folder, "a.txt"), "foo bar foobar\nFOO");
			File.WriteAllText(Path.Combine(folder, "b.sql"), "foo");
			File.WriteAllText(Path.Combine(folder, "sub", "c.txt"), "x foo");
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Walks the provider's targets as Find in Files does: SearchTarget, then NextTarget until null.
		/// </summary>
		private static List<ISearchable> Targets(FileSearchProvider provider)
		{
			List<ISearchable> targets = new List<ISearchable>();
			// Reading SearchTarget starts the walk, and each read of NextTarget moves on; null
			// ends it.
			for (ITextSearchProvider target = provider.SearchTarget; target != null; target = provider.NextTarget)
				targets.Add((ISearchable)target);
			return targets;
		}

		[Fact]
		public void FindsAndReplacesAWholeWordInTheFilteredFiles()
		{
			StringCollection dirs = new StringCollection();
			dirs.Add(folder);
			FileSearchProvider provider = new FileSearchProvider(dirs, "*.txt", true);
			// "*.txt" with subfolders on matches a.txt and sub/c.txt, but not b.sql.
			Assert.Equal(2, provider.ItemCount);

			List<ISearchResult> found = new List<ISearchResult>();
			foreach (ISearchable target in Targets(provider))
				target.FindAll("foo", TextSearchOptions.WholeWord, null, found);
			// Whole word without case matching finds "foo" and "FOO" in a.txt and "foo" in c.txt,
			// which makes 3; "foobar" is skipped.
			Assert.Equal(3, found.Count);
			Assert.Equal("FOO", found[1].MatchTextLine);

			int replaced = 0;
			foreach (ISearchable target in Targets(provider))
				replaced += target.ReplaceAll("foo", "baz", TextSearchOptions.WholeWord | TextSearchOptions.CaseSensitive, null, null);

			// Adding CaseSensitive leaves "FOO" alone, so only 2 replacements are made, and b.sql
			// stays as written because the mask excludes it.
			Assert.Equal(2, replaced);
			Assert.Equal("baz bar foobar\nFOO", File.ReadAllText(Path.Combine(folder, "a.txt")));
			Assert.Equal("x baz", File.ReadAllText(Path.Combine(folder, "sub", "c.txt")));
			Assert.Equal("foo", File.ReadAllText(Path.Combine(folder, "b.sql")));
		}

		[Fact]
		public void WithoutSubfoldersOnlyTheTopFolderIsSearched()
		{
			StringCollection dirs = new StringCollection();
			dirs.Add(folder);
			// Two masks joined by "; " with subfolders off match a.txt and b.sql, but not
			// sub/c.txt.
			FileSearchProvider provider = new FileSearchProvider(dirs, "*.sql; *.txt", false);

			Assert.Equal(2, provider.ItemCount);
			provider.SetSearchFilter("");
			Assert.Equal(2, provider.ItemCount);
			// "c.*" matches neither top-level file, since c.txt lies only in the skipped
			// subfolder.
			provider.SetSearchFilter("c.*");
			Assert.Equal(0, provider.ItemCount);
		}

		/// <summary>
		/// Deleting the shown named folder set empties the list, so the remove button goes off
		/// (it takes the last selected folder).
		/// </summary>
		[Fact]
		public void DeletingANamedFolderSetLeavesNothingToRemove()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					Dictionary<string, string[]> sets = new Dictionary<string, string[]>();
					sets["A"] = new[] { folder };
					sets["B"] = new[] { folder };
					// Both sets point at the temporary folder, and the form opens on set "A".
					using (ChooseFolderForm form = new ChooseFolderForm(sets, "A"))
					{
						form.Show();
						StudioWindowRun.Find<Button>(form, "btnDelete").PerformClick();
						Assert.Equal(0, StudioWindowRun.Find<ListBox>(form, "lbxSelectedFolders").Items.Count);
						Assert.False(StudioWindowRun.Find<Button>(form, "btnRemoveFolder").Enabled);
					}
				}));
			}
		}
	}
}
