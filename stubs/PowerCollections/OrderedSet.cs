// Stand-in for Wintellect.PowerCollections.OrderedSet (outside library not available): a sorted set of distinct items kept in a sorted list.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
	public class OrderedSet<T> : IEnumerable<T>
	{
		private readonly List<T> items = new List<T>();
		private readonly IComparer<T> comparer;

		public OrderedSet(Comparison<T> comparison)
			: this(Comparer<T>.Create(comparison))
		{
		}

		public OrderedSet(IComparer<T> comparer)
		{
			this.comparer = comparer;
		}

		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Returns false when an equal item is already in the set; the set is left unchanged then.
		/// </summary>
		public bool Add(T item)
		{
			int index = items.BinarySearch(item, comparer);
			if (index >= 0)
				return false;
			items.Insert(~index, item);
			return true;
		}

		public T[] ToArray()
		{
			return items.ToArray();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
