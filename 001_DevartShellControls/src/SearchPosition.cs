/*
 * A position in a search over a grid, made of a path of row indexes through nested views and a
 * column index. The operators compare positions lexicographically: path entries first, then path
 * length, then column.
 */
using System;
using System.Collections.Generic;

namespace Devart.Shell.Controls
{
	internal class SearchPosition
	{
		public List<int> viewLocation;
		public int column;

		public SearchPosition(int[] rowArray, int column)
		{
			viewLocation = new List<int>(rowArray);
			this.column = column;
		}

		public void Clone(SearchPosition original)
		{
			// Copies the other position into this instance, with its own list, instead of
			// returning a new object.
			viewLocation = new List<int>(original.viewLocation);
			this.column = original.column;
		}

		/// <summary>
		/// Equality needs the same column, the same path length and equal entries. Both operands
		/// must be non-null.
		/// </summary>
		public static bool operator == (SearchPosition p1, SearchPosition p2)
		{
			if (p1.viewLocation.Count == p2.viewLocation.Count && p1.column == p2.column)
			{
				for (int i = 0; i < p1.viewLocation.Count; i++)
				{
					int index1 = p1.viewLocation[i];
					int index2 = p2.viewLocation[i];
					if (index1 != index2)
						return false;
				}

				return true;
			}

			return false;
		}

		public static bool operator != (SearchPosition p1, SearchPosition p2)
		{
			if (p1.column != p2.column)
				return true;

			if (p1.viewLocation.Count == p2.viewLocation.Count)
			{
				for (int i = 0; i < p1.viewLocation.Count; i++)
				{
					int index1 = p1.viewLocation[i];
					int index2 = p2.viewLocation[i];
					if (index1 != index2)
						return true;
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// The first differing index decides. If one path is a prefix of the other, the longer path
		/// is greater. Equal paths fall back to the column. For example, [1,2] &gt;= [1,3] is
		/// false, [1,2] &gt;= [1] is true, and [1,2] column 3 &gt;= [1,2] column 1 is true.
		/// </summary>
		public static bool operator >= (SearchPosition p1, SearchPosition p2)
		{
			int p1IndexCount = p1.viewLocation.Count;
			int p2IndexCount = p2.viewLocation.Count;
			int number = Math.Min(p1IndexCount, p2IndexCount) - 1;
			int index1, index2;
			for (int i = 0; i <= number; ++i)
			{
				index1 = p1.viewLocation[i];
				index2 = p2.viewLocation[i];
				if (index1 > index2)
					return true;
				if (index1 != index2)
					return false;
			}

			if (p1.viewLocation.Count > p2.viewLocation.Count)
				return true;
			
			if (p1.viewLocation.Count == p2.viewLocation.Count && p1.column >= p2.column)
				return true;

			return false;
		}

		/// <summary>
		/// Mirrors &gt;= with the comparisons reversed: a shorter path that is a prefix counts as
		/// smaller.
		/// </summary>
		public static bool operator <= (SearchPosition p1, SearchPosition p2)
		{
			int p1IndexCount = p1.viewLocation.Count;
			int p2IndexCount = p2.viewLocation.Count;
			int number = Math.Min(p1IndexCount, p2IndexCount) - 1;
			int index1, index2;
			for (int i = 0; i <= number; ++i)
			{
				index1 = p1.viewLocation[i];
				index2 = p2.viewLocation[i];
				if (index1 < index2)
					return true;
				if (index1 != index2)
					return false;
			}

			if (p1.viewLocation.Count < p2.viewLocation.Count)
				return true;
			
			if (p1.viewLocation.Count == p2.viewLocation.Count && p1.column <= p2.column)
				return true;

			return false;
		}

		/// <summary>
		/// Equals and GetHashCode keep the reference behaviour of object, unlike the value
		/// comparison of == and !=.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

	}
}
