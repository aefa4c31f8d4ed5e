// Stand-in for DevExpress.XtraEditors list boxes (outside library not available): an owner-drawn ListBox; the image list box keeps all its items and shows those that pass its filter, drawing through a view info and item painter.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors
{
	public class ListBoxDrawItemEventArgs : EventArgs
	{
		private readonly DrawItemEventArgs drawArgs;
		private GraphicsCache cache;

		public ListBoxDrawItemEventArgs(DrawItemEventArgs drawArgs, object item, AppearanceObject appearance)
		{
			this.drawArgs = drawArgs;
			Item = item;
			Appearance = new AppearanceObject();
			Appearance.Assign(appearance);
			if (!appearance.Options.UseFont)
				Appearance.Font = drawArgs.Font;
			// A selected item is drawn in the selection colours.
			bool selected = (drawArgs.State & DrawItemState.Selected) != 0;
			if (selected || !appearance.Options.UseForeColor)
				Appearance.ForeColor = selected ? SystemColors.HighlightText : drawArgs.ForeColor;
			if (selected || !appearance.Options.UseBackColor)
				Appearance.BackColor = selected ? SystemColors.Highlight : drawArgs.BackColor;
		}

		public object Item { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public bool Handled { get; set; }

		public int Index
		{
			get { return drawArgs.Index; }
		}

		public DrawItemState State
		{
			get { return drawArgs.State; }
		}

		public Rectangle Bounds
		{
			get { return drawArgs.Bounds; }
		}

		public Graphics Graphics
		{
			get { return drawArgs.Graphics; }
		}

		public GraphicsCache Cache
		{
			get { return cache ?? (cache = new GraphicsCache(drawArgs.Graphics)); }
		}

		internal void DrawDefault()
		{
			drawArgs.DrawBackground();
			string text = Item == null ? string.Empty : Item.ToString();
			TextRenderer.DrawText(Graphics, text, Appearance.Font, Bounds, drawArgs.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			drawArgs.DrawFocusRectangle();
		}
	}

	public delegate void ListBoxDrawItemEventHandler(object sender, ListBoxDrawItemEventArgs e);

	/// <summary>
	/// Derives from the WinForms ListBox in this stub, unlike DevExpress, whose BaseListBoxControl
	/// is not a ListBox, so ListBox members and events reach callers here that DevExpress does not
	/// offer.
	/// </summary>
	public class BaseListBoxControl : ListBox
	{
		private readonly UserLookAndFeel lookAndFeel;
		private readonly AppearanceObject appearance = new AppearanceObject();
		private readonly ListBoxScrollInfo scrollInfo = new ListBoxScrollInfo();
		private BaseListBoxViewInfo viewInfo;
		private SortOrder sortOrder = SortOrder.None;

		public new event ListBoxDrawItemEventHandler DrawItem;

		public BaseListBoxControl()
		{
			lookAndFeel = new UserLookAndFeel(this);
			DrawMode = DrawMode.OwnerDrawFixed;
			IntegralHeight = false;
		}

		public new event MeasureItemEventHandler MeasureItem
		{
			add
			{
				base.MeasureItem += value;
				DrawMode = DrawMode.OwnerDrawVariable;
			}
			remove { base.MeasureItem -= value; }
		}

		public UserLookAndFeel LookAndFeel
		{
			get { return lookAndFeel; }
		}

		public AppearanceObject Appearance
		{
			get { return appearance; }
		}

		public ListBoxScrollInfo ScrollInfo
		{
			get { return scrollInfo; }
		}

		public SortOrder SortOrder
		{
			get { return sortOrder; }
			set
			{
				sortOrder = value;
				// WinForms Sorted only sorts ascending, so SortOrder.Descending gives ascending
				// order in this stub, unlike DevExpress, which sorts descending.
				Sorted = value != SortOrder.None;
			}
		}

		public BaseListBoxViewInfo ViewInfo
		{
			get { return viewInfo ?? (viewInfo = (BaseListBoxViewInfo)CreateViewInfo()); }
		}

		protected virtual BaseStyleControlViewInfo CreateViewInfo()
		{
			return new BaseListBoxViewInfo(this);
		}

		public new virtual void BeginUpdate()
		{
			base.BeginUpdate();
		}

		public new virtual void EndUpdate()
		{
			base.EndUpdate();
		}

		public void SelectAll()
		{
			if (SelectionMode != SelectionMode.MultiSimple && SelectionMode != SelectionMode.MultiExtended)
				return;
			BeginUpdate();
			for (int i = 0; i < base.Items.Count; i++)
				SetSelected(i, true);
			EndUpdate();
		}

		public void UnSelectAll()
		{
			ClearSelected();
		}

		internal int GetItemCount()
		{
			return base.Items.Count;
		}

		public object GetItem(int index)
		{
			return index >= 0 && index < base.Items.Count ? base.Items[index] : null;
		}

		protected virtual object GetDataSourceValue(int index, string dataMember)
		{
			object item = GetItem(index);
			if (item == null || string.IsNullOrEmpty(dataMember))
				return item;
			System.Reflection.PropertyInfo property = item.GetType().GetProperty(dataMember);
			return property != null ? property.GetValue(item, null) : null;
		}

		internal virtual Image GetItemImage(int index)
		{
			return null;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (e.Index < 0 || e.Index >= base.Items.Count)
			{
				e.DrawBackground();
				return;
			}
			object item = base.Items[e.Index];
			if (DrawItem != null)
			{
				ListBoxDrawItemEventArgs args = new ListBoxDrawItemEventArgs(e, item, appearance);
				DrawItem(this, args);
				if (args.Handled)
					return;
			}
			using (GraphicsCache cache = new GraphicsCache(e.Graphics))
			{
				ListBoxItemObjectInfoArgs info = ViewInfo.CreateItemInfoArgs(cache, e.Index, e.Bounds, e.State);
				ObjectPainter.DrawObject(cache, ViewInfo.ItemPainter, info);
			}
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if (m.Msg == 0x114)
				scrollInfo.RaiseHScroll(this);
			else if (m.Msg == 0x115 || m.Msg == 0x20A)
				scrollInfo.RaiseVScroll(this);
		}
	}

	public class ListBoxControl : BaseListBoxControl
	{
	}

	public class BaseImageListBoxControl : BaseListBoxControl
	{
		private readonly ImageListBoxItemCollection items = new ImageListBoxItemCollection();
		private readonly ListBoxDataAdapter dataAdapter;
		private ImageList imageList;

		public BaseImageListBoxControl()
		{
			dataAdapter = new ListBoxDataAdapter(this);
			items.ListChanged += delegate { RefreshVisibleItems(); };
		}

		public new ImageListBoxItemCollection Items
		{
			get { return items; }
		}

		public ImageList ImageList
		{
			get { return imageList; }
			set
			{
				imageList = value;
				if (value != null)
					ItemHeight = Math.Max(ItemHeight, value.ImageSize.Height + 2);
				Invalidate();
			}
		}

		public ListBoxDataAdapter DataAdapter
		{
			get { return dataAdapter; }
		}

		protected override BaseStyleControlViewInfo CreateViewInfo()
		{
			return new ImageListBoxViewInfo(this);
		}

		internal override Image GetItemImage(int index)
		{
			ImageListBoxItem item = GetItem(index) as ImageListBoxItem;
			if (item == null || ImageList == null || item.ImageIndex < 0 || item.ImageIndex >= ImageList.Images.Count)
				return null;
			return ImageList.Images[item.ImageIndex];
		}

		/// <summary>Shows the items that pass the filter, keeping the selected ones selected.</summary>
		internal void RefreshVisibleItems()
		{
			CriteriaOperator filter = null;
			if (!string.IsNullOrEmpty(dataAdapter.FilterExpression))
				filter = CriteriaOperator.Parse(dataAdapter.FilterExpression);
			List<object> selected = new List<object>();
			foreach (object item in SelectedItems)
				selected.Add(item);
			base.BeginUpdate();
			try
			{
				base.Items.Clear();
				foreach (object item in items)
				{
					object current = item;
					if (ReferenceEquals(filter, null) || filter.Fit(delegate(string name) { return current == null ? null : current.ToString(); }))
						base.Items.Add(item);
				}
				foreach (object item in selected)
				{
					int index = base.Items.IndexOf(item);
					if (index >= 0)
						SetSelected(index, true);
				}
			}
			finally
			{
				base.EndUpdate();
			}
		}
	}

	public class ImageListBoxControl : BaseImageListBoxControl
	{
	}

	public class ListBoxDataAdapter
	{
		private readonly BaseImageListBoxControl owner;
		private string filterExpression = string.Empty;

		internal ListBoxDataAdapter(BaseImageListBoxControl owner)
		{
			this.owner = owner;
		}

		public string FilterExpression
		{
			get { return filterExpression; }
			set
			{
				filterExpression = value ?? string.Empty;
				owner.RefreshVisibleItems();
			}
		}
	}
}
