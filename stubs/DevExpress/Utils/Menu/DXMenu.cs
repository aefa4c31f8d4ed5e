// Stand-in for DevExpress.Utils.Menu (outside library not available): menu items that keep caption, image, state and click handlers, in a popup menu's item list, shown through a ContextMenuStrip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils.Menu
{
	public class DXMenuItem
	{
		private string caption = string.Empty;
		private bool enabled = true;
		private bool visible = true;

		public event EventHandler Click;

		public DXMenuItem()
		{
		}

		public DXMenuItem(string caption)
		{
			Caption = caption;
		}

		public DXMenuItem(string caption, EventHandler click)
			: this(caption)
		{
			if (click != null)
				Click += click;
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value ?? string.Empty; }
		}

		public Image Image { get; set; }
		public bool BeginGroup { get; set; }
		public object Tag { get; set; }

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public void GenerateClickEvent()
		{
			if (enabled)
				OnClick();
		}

		protected virtual void OnClick()
		{
			if (Click != null)
				Click(this, EventArgs.Empty);
		}
	}

	public class DXMenuCheckItem : DXMenuItem
	{
		public DXMenuCheckItem()
		{
		}

		public DXMenuCheckItem(string caption, bool check)
			: base(caption)
		{
			Checked = check;
		}

		public bool Checked { get; set; }

		protected override void OnClick()
		{
			Checked = !Checked;
			base.OnClick();
		}
	}

	public class DXMenuItemCollection : IEnumerable<DXMenuItem>
	{
		private readonly List<DXMenuItem> items = new List<DXMenuItem>();

		public int Count
		{
			get { return items.Count; }
		}

		public DXMenuItem this[int index]
		{
			get { return items[index]; }
		}

		public int Add(DXMenuItem item)
		{
			items.Add(item);
			return items.Count - 1;
		}

		public void Remove(DXMenuItem item)
		{
			items.Remove(item);
		}

		public void Clear()
		{
			items.Clear();
		}

		public IEnumerator<DXMenuItem> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public class DXPopupMenu : DXMenuItem
	{
		private readonly DXMenuItemCollection items = new DXMenuItemCollection();

		public DXPopupMenu()
		{
		}

		public DXPopupMenu(string caption)
			: base(caption)
		{
		}

		public DXMenuItemCollection Items
		{
			get { return items; }
		}

		/// <summary>
		/// Each visible item becomes a flat ToolStripMenuItem, so a nested DXPopupMenu shows no
		/// sub-items; DevExpress opens the items of a nested menu as a sub-menu.
		/// </summary>
		public void ShowPopup(Control control, Point pos)
		{
			ContextMenuStrip strip = new ContextMenuStrip();
			foreach (DXMenuItem item in items)
			{
				if (!item.Visible)
					continue;
				if (item.BeginGroup && strip.Items.Count > 0)
					strip.Items.Add(new ToolStripSeparator());
				DXMenuItem menuItem = item;
				ToolStripMenuItem stripItem = new ToolStripMenuItem(item.Caption, item.Image);
				stripItem.Enabled = item.Enabled;
				DXMenuCheckItem checkItem = item as DXMenuCheckItem;
				if (checkItem != null)
					stripItem.Checked = checkItem.Checked;
				stripItem.Click += delegate { menuItem.GenerateClickEvent(); };
				strip.Items.Add(stripItem);
			}
			strip.Closed += delegate { strip.BeginInvoke(new MethodInvoker(strip.Dispose)); };
			strip.Show(control, pos);
		}
	}
}
