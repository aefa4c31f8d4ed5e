// Stand-in for DevExpress.XtraEditors.Controls item types (outside library not available): combo-box and image list items and their collections, kept in plain lists.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.XtraEditors.Controls
{
	public enum EditValueChangedFiringMode { Default, Buffered }

	public class ListItemCollectionBase : IList
	{
		private readonly List<object> items = new List<object>();
		private int updateCount;

		public event EventHandler ListChanged;

		public int Count
		{
			get { return items.Count; }
		}

		public object this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; OnChanged(); }
		}

		public virtual int Add(object item)
		{
			items.Add(item);
			OnChanged();
			return items.Count - 1;
		}

		public void Insert(int index, object item)
		{
			items.Insert(index, item);
			OnChanged();
		}

		public void Remove(object item)
		{
			int index = IndexOf(item);
			if (index >= 0)
				RemoveAt(index);
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
			OnChanged();
		}

		public void Clear()
		{
			items.Clear();
			OnChanged();
		}

		public bool Contains(object item)
		{
			return IndexOf(item) >= 0;
		}

		public int IndexOf(object item)
		{
			for (int i = 0; i < items.Count; i++)
				if (object.Equals(items[i], item))
					return i;
			return -1;
		}

		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			if (updateCount > 0 && --updateCount == 0)
				OnChanged();
		}

		protected void OnChanged()
		{
			if (updateCount == 0 && ListChanged != null)
				ListChanged(this, EventArgs.Empty);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		bool IList.IsReadOnly
		{
			get { return false; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)items).CopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}
	}

	public class ComboBoxItemCollection : ListItemCollectionBase
	{
	}

	public class ImageComboBoxItem
	{
		public ImageComboBoxItem()
			: this(string.Empty, null, -1)
		{
		}

		public ImageComboBoxItem(string description, object value, int imageIndex)
		{
			Description = description;
			Value = value;
			ImageIndex = imageIndex;
		}

		public string Description { get; set; }
		public object Value { get; set; }
		public int ImageIndex { get; set; }

		public override string ToString()
		{
			return Description ?? string.Empty;
		}
	}

	public class ImageComboBoxItemCollection : ComboBoxItemCollection
	{
		public ImageComboBoxItem GetItem(object value)
		{
			foreach (object item in this)
			{
				ImageComboBoxItem imageItem = item as ImageComboBoxItem;
				if (imageItem != null && object.Equals(imageItem.Value, value))
					return imageItem;
			}
			return null;
		}
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public enum FilterModes { StartsWith, Contains }

	public class ImageListBoxItem
	{
		private int imageIndex = -1;

		public ImageListBoxItem()
		{
		}

		public ImageListBoxItem(object value, int imageIndex)
		{
			Value = value;
			this.imageIndex = imageIndex;
		}

		public object Value { get; set; }

		public virtual int ImageIndex
		{
			get { return imageIndex; }
			set { imageIndex = value; }
		}

		public override string ToString()
		{
			return Value == null ? string.Empty : Value.ToString();
		}
	}

	public class ImageListBoxItemCollection : ListItemCollectionBase
	{
		public new ImageListBoxItem this[int index]
		{
			get { return (ImageListBoxItem)base[index]; }
		}
	}
}
