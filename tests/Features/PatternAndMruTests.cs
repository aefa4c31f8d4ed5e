/*
 * Checks PatternBuilder, which turns find-window text into .NET regex patterns and replacement
 * strings. Also checks MruList's save and load through a throwaway registry key under the current
 * user, which is removed afterwards.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Devart.Shell.Utils;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests.Features
{
	public class PatternAndMruTests
	{
		[Fact]
		public void WholeWordAndTaggedReferencesReplaceAsTheFindWindowBuildsThem()
		{
			int tagged;
			// Two tagged groups, (\w+) and (\d); (?:x|y) does not capture.
			string pattern = PatternBuilder.EncloseByWholeWord(PatternBuilder.MakeRegexPattern(@"(\w+)=(?:x|y)(\d)", out tagged));
			Assert.Equal(2, tagged);

			string replacement = PatternBuilder.MakeReplacePattern(@"\2:\1\3\.", tagged);

			// \1 and \2 become ${1} and ${2}. \3 is above the tagged count and \. is not a group
			// number, so both stay literal.
			Assert.Equal(@"${2}:${1}\3\.", replacement);
			// Only "a=x7" is a whole-word match, and it becomes "7:a\3\."; in "ab=x7b" the digit
			// is followed by a word character, so that text stays.
			Assert.Equal("7:a\\3\\. ab=x7b", Regex.Replace("a=x7 ab=x7b", pattern, replacement));
		}

		[Fact]
		public void CountsOnlyCapturingGroupsOutsideSets()
		{
			int tagged;
			PatternBuilder.MakeRegexPattern(@"[(](?<n>a)(?'m'b)(?<=c)(?!d)\(", out tagged);
			// Only the named groups (?<n>a) and (?'m'b) count; "(" inside a set, the escaped \(,
			// and the lookarounds do not.
			Assert.Equal(2, tagged);
			// With no tagged groups, \1 is left as written.
			Assert.Equal(@"\1", PatternBuilder.MakeReplacePattern(@"\1", 0));
		}

		[Fact]
		public void MruListRoundTripsThroughTheRegistry()
		{
			string root = @"Software\ProgramTestsFeatures\" + Guid.NewGuid().ToString("N");
			try
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(root))
				{
					MruList saved = new MruList();
					saved.MaxCount = 3;
					saved.ItemName = "Find";
					foreach (string item in new[] { "one", "", "two", "one", "three", "four" })
						saved.AddItem(item);
					saved.SaveToRegistry(key, "List");
					saved.ItemList.RemoveAt(0);
					saved.SaveToRegistry(key, "List");

					MruList loaded = new MruList();
					loaded.ItemName = "Find";
					loaded.LoadFromRegistry(key, "List");

					Assert.Equal(new[] { "two", "three" }, loaded.ItemList.Cast<string>().ToArray());
					using (RegistryKey list = key.OpenSubKey("List"))
						Assert.Equal(new[] { "Find0", "Find1" }, list.GetValueNames().OrderBy(n => n).ToArray());
				}
			}
			finally
			{
				// Passing false keeps DeleteSubKeyTree from throwing when the key is missing; the
				// shared parent is removed only once it has no subkeys left.
				Registry.CurrentUser.DeleteSubKeyTree(root, false);
				using (RegistryKey parent = Registry.CurrentUser.OpenSubKey(@"Software\ProgramTestsFeatures"))
					if (parent != null && parent.SubKeyCount == 0)
						Registry.CurrentUser.DeleteSubKeyTree(@"Software\ProgramTestsFeatures", false);
			}
		}
	}
}
