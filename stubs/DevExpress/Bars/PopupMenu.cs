// Stand-in for DevExpress.XtraBars.PopupMenu (outside library not available): keeps its links and shows them at a point
// as a ContextMenuStrip.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
	[ToolboxItem(false)]
	public class PopupMenu : Component, ILinksOwner, ISupportInitialize
	{
		private readonly BarItemLinkCollection itemLinks;
		private readonly LinksInfo linksPersistInfo;
		private BarManager manager;
		private string name = string.Empty;
		private ContextMenuStrip menu;

		public event EventHandler Popup;

		public PopupMenu()
		{
			itemLinks = new BarItemLinkCollection(this);
			linksPersistInfo = new LinksInfo(itemLinks);
		}

		public PopupMenu(IContainer container)
			: this()
		{
			if (container != null)
				container.Add(this);
		}

		public PopupMenu(BarManager manager)
			: this()
		{
			Manager = manager;
		}

		public BarManager Manager
		{
			get { return manager; }
			set
			{
				manager = value;
				if (manager != null)
					foreach (BarItemLink link in itemLinks)
						if (link.Item.Manager == null)
							link.Item.Manager = manager;
			}
		}

		public string Name
		{
			get { return name; }
			set { name = value ?? string.Empty; }
		}

		public BarItemLinkCollection ItemLinks
		{
			get { return itemLinks; }
		}

		public LinksInfo LinksPersistInfo
		{
			get { return linksPersistInfo; }
		}

		public BarItemLink AddItem(BarItem item)
		{
			return itemLinks.Add(item);
		}

		public void ClearLinks()
		{
			itemLinks.Clear();
		}

		/// <summary>Shows the links as a context menu at a screen point.</summary>
		public void ShowPopup(Point point)
		{
			HidePopup();
			if (menu == null)
			{
				// The popup here is a WinForms ContextMenuStrip refilled from the links on each
				// call. DevExpress shows its own painted popup window instead.
				menu = new ContextMenuStrip();
			}
			EventHandler handler = Popup;
			if (handler != null)
				handler(this, EventArgs.Empty);
			FillDropDown(menu.Items);
			if (menu.Items.Count > 0)
				menu.Show(point);
		}

		public void HidePopup()
		{
			if (menu != null && menu.Visible)
				menu.Close();
		}

		/// <summary>Fills a drop-down (of a split button or menu item) with this popup's links.</summary>
		internal void FillDropDown(ToolStripItemCollection items)
		{
			BarItemLinkCollection.Fill(items, itemLinks, LinkHostKind.Menu);
		}

		void ILinksOwner.OnLinksChanged()
		{
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && menu != null)
			{
				menu.Dispose();
				menu = null;
			}
			base.Dispose(disposing);
		}
	}
}
