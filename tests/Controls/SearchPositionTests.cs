/*
 * Checks SearchPosition's comparisons: the ordering operators compare the row path element by
 * element and then the column. The == and != operators compare contents while Equals compares
 * references, and Clone gives the copy its own row array.
 */
using Devart.Shell.Controls;
using Xunit;

namespace Program.Tests.Controls
{
	public class SearchPositionTests
	{
		[Fact]
		public void OrderingIsLexicographicOnTheRowPathThenColumn()
		{
			// Row path 2,5 lies inside row 2, so it sorts after row 2 at column 3 and before row
			// 3.
			SearchPosition nested = new SearchPosition(new[] { 2, 5 }, 0);
			SearchPosition outer = new SearchPosition(new[] { 2 }, 3);
			SearchPosition next = new SearchPosition(new[] { 3 }, 0);

			Assert.True(nested >= outer);
			Assert.False(nested <= outer);
			Assert.True(nested <= next);
			Assert.False(nested >= next);
			Assert.True(new SearchPosition(new[] { 2 }, 4) >= outer);
		}

		[Fact]
		public void OperatorsCompareContentWhileEqualsKeepsIdentity()
		{
			SearchPosition a = new SearchPosition(new[] { 1, 2 }, 1);
			SearchPosition b = new SearchPosition(new[] { 1, 2 }, 1);

			Assert.True(a == b);
			Assert.False(a != b);
			Assert.False(a.Equals(b));

			SearchPosition copy = new SearchPosition(new int[0], 0);
			copy.Clone(a);
			copy.viewLocation[0] = 9;
			Assert.Equal(1, a.viewLocation[0]);
		}
	}
}
