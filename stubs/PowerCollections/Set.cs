// Stand-in for Wintellect.PowerCollections.Set (outside library not available): an unordered set over a HashSet.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
	public class Set<T> : IEnumerable<T>
	{
		private readonly HashSet<T> items = new HashSet<T>();

		public int Count
		{
			get { return items.Count; }
		}

		public bool Add(T item)
		{
			// True when the item is new; the library's Set returns true when it replaces an equal
			// one.
			return items.Add(item);
		}

		public void AddMany(IEnumerable<T> collection)
		{
			foreach (T item in collection)
				items.Add(item);
		}

		public void ForEach(Action<T> action)
		{
			foreach (T item in items)
				action(item);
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
