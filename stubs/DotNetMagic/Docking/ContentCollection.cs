// Stand-in for Crownwood.DotNetMagic.Docking.ContentCollection (outside library not available): an ordered list of contents; the manager's own list tells the manager when contents come and go.
using System.Collections;

namespace Crownwood.DotNetMagic.Docking
{
	public class ContentCollection : CollectionBase
	{
		private readonly DockingManager manager;

		public ContentCollection()
		{
		}

		internal ContentCollection(DockingManager manager)
		{
			this.manager = manager;
		}

		public Content this[int index]
		{
			get { return (Content)List[index]; }
		}

		/// <summary>
		/// The first content with this title, or null.
		/// </summary>
		public Content this[string title]
		{
			get
			{
				foreach (Content c in List)
					if (c.Title == title)
						return c;
				return null;
			}
		}

		public Content Add(Content value)
		{
			if (!Contains(value))
				List.Add(value);
			return value;
		}

		public void Insert(int index, Content value)
		{
			if (!Contains(value))
				List.Insert(index, value);
		}

		public void Remove(Content value)
		{
			if (Contains(value))
				List.Remove(value);
		}

		public bool Contains(Content value)
		{
			return List.Contains(value);
		}

		public int IndexOf(Content value)
		{
			return List.IndexOf(value);
		}

		public Content FindUniqueName(string uniqueName)
		{
			foreach (Content c in List)
				if (c.UniqueName == uniqueName)
					return c;
			return null;
		}

		/// <summary>
		/// A detached list holding the same contents in the same order.
		/// </summary>
		public ContentCollection Copy()
		{
			ContentCollection copy = new ContentCollection();
			foreach (Content c in List)
				copy.List.Add(c);
			return copy;
		}

		protected override void OnInsertComplete(int index, object value)
		{
			if (manager != null)
				manager.OnContentAdded((Content)value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			if (manager != null)
				manager.OnContentRemoved((Content)value);
		}

		protected override void OnClear()
		{
			if (manager != null)
				while (Count > 0)
					RemoveAt(Count - 1);
		}
	}
}
