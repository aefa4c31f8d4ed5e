/*
 * Tests the globals indexer: overwriting, null values, listing names, persistence and reading an
 * unknown name.
 */
using System;
using Devart.Shell;
using Xunit;

namespace Program.Tests.Shell
{
	[Collection("Shell")]
	public class GlobalsTests
	{
		[Fact]
		public void VariablesAreSetReadAndListed()
		{
			using (ShellHost host = ShellHost.Start())
			{
				IGlobalsService globals = ServiceManager.Globals;
				globals["count"] = 5;
				globals["count"] = 6;
				globals["empty"] = null;

				Assert.Equal(6, globals["count"]);
				Assert.True(globals.GetVariableExists("empty"));
				// A variable set to null still exists and reads back as null.
				Assert.Null(globals["empty"]);
				Assert.Equal(new[] { "count", "empty" }, Sorted(globals.GetVariableNames()));
				Assert.False(globals.GetVariablePersists("count"));
				Assert.Throws<ArgumentException>(() => globals["missing"]);
			}
		}

		private static string[] Sorted(string[] names)
		{
			// Ordinal sort so the comparison does not depend on the service's listing order.
			Array.Sort(names, StringComparer.Ordinal);
			return names;
		}
	}
}
