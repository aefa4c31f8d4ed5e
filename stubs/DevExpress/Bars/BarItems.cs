// Stand-in for the DevExpress.XtraBars bar items (BarItem, BarButtonItem, BarCheckItem, BarDropDownItem, BarSubItem,
// BarLinkContainerItem, BarStaticItem) (outside library not available): caption, image, enabled, visibility and checked
// state kept for real; each link shows as a ToolStripButton, ToolStripMenuItem, ToolStripSplitButton or label.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
	[ToolboxItem(false), DesignTimeVisible(false)]
	public class BarItem : Component
	{
		private readonly List<BarItemLink> links = new List<BarItemLink>();
		private BarManager manager;
		private BarManagerCategory category;
		private string caption = string.Empty;
		private string hint = string.Empty;
		private string description = string.Empty;
		private string name = string.Empty;
		private int id = -1;
		private bool enabled = true;
		private BarItemVisibility visibility = BarItemVisibility.Always;
		private int imageIndex = -1;
		private Image glyph;
		private BarItemPaintStyle paintStyle = BarItemPaintStyle.Standard;
		private int width;
		private object tag;

		public event ItemClickEventHandler ItemClick;

		public BarItem()
		{
		}

		public BarManager Manager
		{
			get { return manager; }
			set
			{
				if (manager == value)
					return;
				if (manager != null)
					manager.Items.Remove(this);
				manager = value;
				if (manager != null && !manager.Items.Contains(this))
					manager.Items.Add(this);
				UpdateLinks();
			}
		}

		internal void SetManager(BarManager value)
		{
			manager = value;
		}

		public BarManagerCategory Category
		{
			get { return category; }
			set { category = value; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value ?? string.Empty; UpdateLinks(); }
		}

		public string Hint
		{
			get { return hint; }
			set { hint = value ?? string.Empty; UpdateLinks(); }
		}

		public string Description
		{
			get { return description; }
			set { description = value ?? string.Empty; }
		}

		public string Name
		{
			get { return name; }
			set { name = value ?? string.Empty; }
		}

		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled == value)
					return;
				enabled = value;
				UpdateLinks();
			}
		}

		public BarItemVisibility Visibility
		{
			get { return visibility; }
			set
			{
				if (visibility == value)
					return;
				visibility = value;
				UpdateLinks();
			}
		}

		public int ImageIndex
		{
			get { return imageIndex; }
			set { imageIndex = value; UpdateLinks(); }
		}

		public Image Glyph
		{
			get { return glyph; }
			set { glyph = value; UpdateLinks(); }
		}

		public BarItemPaintStyle PaintStyle
		{
			get { return paintStyle; }
			set { paintStyle = value; UpdateLinks(); }
		}

		public virtual int Width
		{
			get { return width; }
			set { width = value; UpdateLinks(); }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		/// <summary>The item's links in every bar, popup and sub-menu, in the order they were made.</summary>
		public ReadOnlyCollection<BarItemLink> Links
		{
			get { return links.AsReadOnly(); }
		}

		/// <summary>The glyph, or the manager's image at ImageIndex.</summary>
		internal Image Image
		{
			get
			{
				if (glyph != null)
					return glyph;
				return manager == null ? null : manager.GetImage(imageIndex);
			}
		}

		internal bool IsShown
		{
			// OnlyInCustomizing counts as hidden here even while the customization form is open,
			// whereas DevExpress shows such items during customization.
			get { return visibility == BarItemVisibility.Always || visibility == BarItemVisibility.OnlyInRuntime; }
		}

		public void Refresh()
		{
			UpdateLinks();
		}

		internal void AddLink(BarItemLink link)
		{
			links.Add(link);
		}

		internal void RemoveLink(BarItemLink link)
		{
			links.Remove(link);
		}

		internal void UpdateLinks()
		{
			foreach (BarItemLink link in links.ToArray())
				link.UpdateToolItem();
		}

		internal void PerformClick(BarItemLink link)
		{
			if (enabled)
				OnClick(link);
		}

		protected virtual void OnClick(BarItemLink link)
		{
			ItemClickEventHandler handler = ItemClick;
			if (handler != null)
				handler(this, new ItemClickEventArgs(this, link));
		}

		internal virtual ToolStripItem CreateToolItem(BarItemLink link, LinkHostKind kind)
		{
			ToolStripItem ti = kind == LinkHostKind.Menu || kind == LinkHostKind.MainMenu
				? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			ti.Click += delegate { link.PerformClick(); };
			return ti;
		}

		internal virtual void UpdateToolItem(ToolStripItem ti, BarItemLink link)
		{
			ti.ToolTipText = string.IsNullOrEmpty(hint) ? link.Caption.Replace("&", string.Empty) : hint;
			ti.Enabled = enabled;
			ti.Available = link.Visible && IsShown;
			if (ti is ToolStripControlHost)
				return;
			ti.Text = link.Caption;
			ti.Image = Image;
			if (!(ti is ToolStripMenuItem))
			{
				BarItemPaintStyle style = link.UserPaintStyle != BarItemPaintStyle.Standard ? link.UserPaintStyle : paintStyle;
				if (style == BarItemPaintStyle.Caption)
					ti.DisplayStyle = ToolStripItemDisplayStyle.Text;
				else if (style == BarItemPaintStyle.CaptionGlyph)
					ti.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				else
					ti.DisplayStyle = ti.Image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
				int w = link.UserWidth > 0 ? link.UserWidth : width;
				if (w > 0)
				{
					ti.AutoSize = false;
					ti.Width = w;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && manager != null)
				manager.Items.Remove(this);
			base.Dispose(disposing);
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(caption) ? name : caption;
		}
	}

	/// <summary>A button with a pressed state: check style toggles Down, a GroupIndex makes the group exclusive.</summary>
	public class BarBaseButtonItem : BarItem
	{
		private BarButtonStyle buttonStyle = BarButtonStyle.Default;
		private bool down;
		private int groupIndex;

		public BarButtonStyle ButtonStyle
		{
			get { return buttonStyle; }
			set { buttonStyle = value; UpdateLinks(); }
		}

		public bool Down
		{
			get { return down; }
			set
			{
				if (down == value)
					return;
				down = value;
				if (down && groupIndex != 0 && Manager != null)
				{
					foreach (BarItem other in Manager.Items)
					{
						BarBaseButtonItem button = other as BarBaseButtonItem;
						if (button != null && button != this && button.groupIndex == groupIndex)
							button.Down = false;
					}
				}
				UpdateLinks();
			}
		}

		public int GroupIndex
		{
			get { return groupIndex; }
			set { groupIndex = value; }
		}

		internal virtual bool IsCheckButton
		{
			get { return buttonStyle == BarButtonStyle.Check || buttonStyle == BarButtonStyle.CheckDropDown || groupIndex != 0; }
		}

		protected override void OnClick(BarItemLink link)
		{
			if (IsCheckButton)
				Down = groupIndex != 0 || !down;
			base.OnClick(link);
		}

		internal override void UpdateToolItem(ToolStripItem ti, BarItemLink link)
		{
			base.UpdateToolItem(ti, link);
			ToolStripButton button = ti as ToolStripButton;
			if (button != null)
				button.Checked = down;
			ToolStripMenuItem menuItem = ti as ToolStripMenuItem;
			if (menuItem != null)
				menuItem.Checked = down;
		}
	}

	public class BarButtonItem : BarBaseButtonItem
	{
		private PopupMenu dropDownControl;

		public BarButtonItem()
		{
		}

		public BarButtonItem(BarManager manager, string caption)
		{
			Caption = caption;
			Manager = manager;
		}

		/// <summary>The popup shown by the arrow part of a drop-down button.</summary>
		public PopupMenu DropDownControl
		{
			get { return dropDownControl; }
			set { dropDownControl = value; UpdateLinks(); }
		}

		internal bool IsDropDown
		{
			get { return dropDownControl != null && (ButtonStyle == BarButtonStyle.DropDown || ButtonStyle == BarButtonStyle.CheckDropDown || this is BarDropDownItem); }
		}

		internal override ToolStripItem CreateToolItem(BarItemLink link, LinkHostKind kind)
		{
			if (!IsDropDown)
				return base.CreateToolItem(link, kind);
			if (kind == LinkHostKind.Menu || kind == LinkHostKind.MainMenu)
			{
				ToolStripMenuItem menuItem = new ToolStripMenuItem();
				menuItem.DropDownItems.Add(new ToolStripMenuItem());
				menuItem.DropDownOpening += delegate { dropDownControl.FillDropDown(menuItem.DropDownItems); };
				return menuItem;
			}
			ToolStripSplitButton split = new ToolStripSplitButton();
			split.ButtonClick += delegate { link.PerformClick(); };
			split.DropDownItems.Add(new ToolStripMenuItem());
			split.DropDownOpening += delegate { dropDownControl.FillDropDown(split.DropDownItems); };
			return split;
		}
	}

	/// <summary>A split button: the button part raises ItemClick, the arrow opens DropDownControl.</summary>
	public class BarDropDownItem : BarButtonItem
	{
		public BarDropDownItem()
		{
			ButtonStyle = BarButtonStyle.DropDown;
		}
	}

	public class BarCheckItem : BarBaseButtonItem
	{
		public BarCheckItem()
		{
		}

		public bool Checked
		{
			get { return Down; }
			set { Down = value; }
		}

		internal override bool IsCheckButton
		{
			get { return true; }
		}
	}

	/// <summary>A sub-menu: its links open as a drop-down of menu items.</summary>
	public class BarSubItem : BarItem, ILinksOwner
	{
		private readonly BarItemLinkCollection itemLinks;
		private readonly LinksInfo linksPersistInfo;

		public event EventHandler Popup;

		public BarSubItem()
		{
			itemLinks = new BarItemLinkCollection(this);
			linksPersistInfo = new LinksInfo(itemLinks);
		}

		public BarSubItem(BarManager manager, string caption)
			: this()
		{
			Caption = caption;
			Manager = manager;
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

		void ILinksOwner.OnLinksChanged()
		{
		}

		internal override ToolStripItem CreateToolItem(BarItemLink link, LinkHostKind kind)
		{
			ToolStripDropDownItem ti = kind == LinkHostKind.Menu || kind == LinkHostKind.MainMenu
				? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
			ti.DropDownItems.Add(new ToolStripMenuItem());
			ti.DropDownOpening += delegate
			{
				EventHandler handler = Popup;
				if (handler != null)
					handler(this, EventArgs.Empty);
				BarItemLinkCollection.Fill(ti.DropDownItems, itemLinks, LinkHostKind.Menu);
			};
			return ti;
		}
	}

	/// <summary>A group of links shown in place of its own link.</summary>
	public class BarLinkContainerItem : BarItem, ILinksOwner
	{
		private readonly BarItemLinkCollection itemLinks;
		private readonly LinksInfo linksPersistInfo;

		public BarLinkContainerItem()
		{
			itemLinks = new BarItemLinkCollection(this);
			linksPersistInfo = new LinksInfo(itemLinks);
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

		void ILinksOwner.OnLinksChanged()
		{
			foreach (BarItemLink link in Links)
				if (link.Collection != null && link.Collection.Owner != null)
					link.Collection.Owner.OnLinksChanged();
		}
	}

	/// <summary>A text panel: a label in toolbars and menus, a status label in the status bar.</summary>
	public partial class BarStaticItem : BarItem
	{
		private BarStaticItemSize autoSize = BarStaticItemSize.Content;
		private StringAlignment textAlignment = StringAlignment.Near;
		private int leftIndent;

		public BarStaticItemSize AutoSize
		{
			get { return autoSize; }
			set { autoSize = value; UpdateLinks(); }
		}

		public StringAlignment TextAlignment
		{
			get { return textAlignment; }
			set { textAlignment = value; UpdateLinks(); }
		}

		public int LeftIndent
		{
			get { return leftIndent; }
			set { leftIndent = value; UpdateLinks(); }
		}

		internal override ToolStripItem CreateToolItem(BarItemLink link, LinkHostKind kind)
		{
			ToolStripItem ti = kind == LinkHostKind.StatusBar ? new ToolStripStatusLabel() : new ToolStripLabel();
			ti.Click += delegate { link.PerformClick(); };
			return ti;
		}

		internal override void UpdateToolItem(ToolStripItem ti, BarItemLink link)
		{
			base.UpdateToolItem(ti, link);
			ti.DisplayStyle = ti.Image == null ? ToolStripItemDisplayStyle.Text
				: string.IsNullOrEmpty(ti.Text) ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
			ti.TextAlign = textAlignment == StringAlignment.Center ? ContentAlignment.MiddleCenter
				: textAlignment == StringAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
			ti.Margin = new Padding(leftIndent, ti.Margin.Top, ti.Margin.Right, ti.Margin.Bottom);
			ToolStripStatusLabel label = ti as ToolStripStatusLabel;
			if (label != null)
			{
				label.Spring = autoSize == BarStaticItemSize.Spring;
				label.BorderSides = BorderSides;
			}
			if (autoSize == BarStaticItemSize.None && Width > 0)
			{
				ti.AutoSize = false;
				ti.Width = Width;
			}
			else if (link.UserWidth <= 0)
				ti.AutoSize = true;
		}
	}
}
