/*
 * Tests exporting and importing user settings through UserSettingsManager on a running ShellHost.
 * Each test writes options, exports them to a temporary file, changes them, imports a chosen set
 * of categories and reads the options back. Every exception passed to the error callback is
 * collected so the tests can assert that none occurred.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Devart.Shell;
using Xunit;

namespace Program.Tests.Shell
{
	[Collection("Shell")]
	public class UserSettingsTests : IDisposable
	{
		/// <summary>
		/// A new GUID per test instance keeps runs from sharing a file; File.Delete in Dispose does
		/// not fail when no file was written.
		/// </summary>
		private readonly string file = Path.Combine(Path.GetTempPath(), "ProgramTestsShell_" + Guid.NewGuid().ToString("N") + ".settings");
		private readonly List<Exception> errors = new List<Exception>();

		public void Dispose()
		{
			File.Delete(file);
		}

		/// <summary>
		/// Records the exception and leaves handled as it was.
		/// </summary>
		private void OnError(UserSettingInfo info, IUserSettings controller, Exception exception, ref bool handled)
		{
			errors.Add(exception);
		}

		/// <summary>
		/// Each selected category is an entry with Guid.Empty and the given name; no names gives an
		/// empty selection.
		/// </summary>
		private static List<UserSettingInfo> Categories(params string[] names)
		{
			List<UserSettingInfo> list = new List<UserSettingInfo>();
			foreach (string name in names)
				list.Add(new UserSettingInfo(Guid.Empty, name));
			return list;
		}

		/// <summary>
		/// Each value gets its own StartEditGroup/FinishEditGroup pair, so two calls on the same
		/// group are two separate edits.
		/// </summary>
		private static void Set(string group, string name, object value)
		{
			ServiceManager.Options.StartEditGroup(group).SetValue(name, value);
			ServiceManager.Options.FinishEditGroup(group, true);
		}

		[Fact]
		public void ImportAppliesOnlyTheSelectedCategoriesWithTheirTypes()
		{
			using (ShellHost host = ShellHost.Start())
			{
				Set("Shell", "ShowSplash", false);
				Set("Other", "ShowSplash", false);
				Assert.True(UserSettingsManager.ExportSettings(file, Categories("Shell", "Other"), OnError));
				Set("Shell", "ShowSplash", true);
				Set("Other", "ShowSplash", true);

				// Only Other is selected: Shell keeps true and Other returns to the exported
				// false, yet the file still holds both exported categories.
				Assert.True(UserSettingsManager.ImportSettings(file, Categories("Other"), OnError));

				Assert.Equal(true, ServiceManager.Options.GetValue("Shell", "ShowSplash"));
				Assert.Equal(false, ServiceManager.Options.GetValue("Other", "ShowSplash"));
				Assert.Equal(2, UserSettingsManager.GetSettingsFromFile(file).Count);
				Assert.Empty(errors);
			}
		}

		/// <summary>
		/// A category with nothing to export is written as an empty element; one at the end of the
		/// file does not make the import fail.
		/// </summary>
		[Fact]
		public void ImportReadsAFileThatEndsWithAnEmptyCategory()
		{
			using (ShellHost host = ShellHost.Start())
			{
				Set("Shell", "ShowSplash", false);
				Assert.True(UserSettingsManager.ExportSettings(file, Categories("Shell", "Missing"), OnError));
				Set("Shell", "ShowSplash", true);

				Assert.True(UserSettingsManager.ImportSettings(file, Categories("Shell"), OnError));

				Assert.Equal(false, ServiceManager.Options.GetValue("Shell", "ShowSplash"));
				Assert.Empty(errors);
			}
		}

		[Fact]
		public void NothingSelectedExportsNothing()
		{
			using (ShellHost host = ShellHost.Start())
			{
				// With nothing selected, export returns false and writes no file, and importing
				// that absent file returns false as well.
				Assert.False(UserSettingsManager.ExportSettings(file, Categories(), OnError));
				Assert.False(File.Exists(file));
				Assert.False(UserSettingsManager.ImportSettings(file, Categories(), OnError));
			}
		}
	}
}
