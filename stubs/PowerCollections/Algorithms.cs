// Stand-in for Wintellect.PowerCollections.Algorithms (outside library not available): binary search over a sorted list.
using System.Collections;

namespace Wintellect.PowerCollections
{
	public static class Algorithms
	{
		/// <summary>
		/// Searches a list sorted by comparer, which is called as Compare(listItem, item). Returns
		/// how many items compare equal to item; index is the first of them, or the place where
		/// item would be inserted when none does.
		/// </summary>
		public static int BinarySearch(IList list, object item, IComparer comparer, out int index)
		{
			int low = 0;
			int high = list.Count - 1;
			while (low <= high)
			{
				int middle = low + (high - low) / 2;
				int result = comparer.Compare(list[middle], item);
				if (result < 0)
					low = middle + 1;
				else if (result > 0)
					high = middle - 1;
				else
				{
					int first = middle;
					while (first > low && comparer.Compare(list[first - 1], item) == 0)
						first--;
					int last = middle;
					while (last < high && comparer.Compare(list[last + 1], item) == 0)
						last++;
					index = first;
					return last - first + 1;
				}
			}
			index = low;
			return 0;
		}
	}
}
