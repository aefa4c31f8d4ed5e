// Stand-in for DevExpress.XtraBars item links (BarItemLink, BarItemLinkCollection, LinkPersistInfo, LinksInfo)
// (outside library not available): the links of a bar, popup or sub-menu in order, with BeginGroup and user settings kept for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
	/// <summary>What a link is shown in, which decides the WinForms item it becomes.</summary>
	internal enum LinkHostKind { ToolBar, MainMenu, StatusBar, Menu }

	/// <summary>A bar, popup menu or sub-menu that holds links.</summary>
	internal interface ILinksOwner
	{
		BarManager Manager { get; }
		void OnLinksChanged();
	}

	public class BarItemLink
	{
		private readonly BarItem item;
		private BarItemLinkCollection collection;
		private bool beginGroup;
		private bool visible = true;
		private int userWidth;
		private string userCaption = string.Empty;
		private BarItemPaintStyle userPaintStyle = BarItemPaintStyle.Standard;
		internal ToolStripItem ToolItem;
		internal LinkPersistInfo PersistInfo;

		internal BarItemLink(BarItem item, BarItemLinkCollection collection)
		{
			this.item = item;
			this.collection = collection;
		}

		public BarItem Item
		{
			get { return item; }
		}

		public string Caption
		{
			get { return string.IsNullOrEmpty(userCaption) ? item.Caption : userCaption; }
		}

		public bool BeginGroup
		{
			get { return beginGroup; }
			set
			{
				if (beginGroup == value)
					return;
				beginGroup = value;
				Changed(true);
			}
		}

		public bool Visible
		{
			get { return visible; }
			set
			{
				if (visible == value)
					return;
				visible = value;
				Changed(false);
			}
		}

		public int UserWidth
		{
			get { return userWidth; }
			set { userWidth = value; Changed(false); }
		}

		public string UserCaption
		{
			get { return userCaption; }
			set { userCaption = value ?? string.Empty; Changed(false); }
		}

		public BarItemPaintStyle UserPaintStyle
		{
			get { return userPaintStyle; }
			set { userPaintStyle = value; Changed(false); }
		}

		internal BarItemLinkCollection Collection
		{
			get { return collection; }
			set { collection = value; }
		}

		/// <summary>Repaints the link's item, e.g. for the next frame of an animated glyph.</summary>
		public void Invalidate()
		{
			if (ToolItem != null)
				ToolItem.Invalidate();
		}

		internal void UpdateToolItem()
		{
			if (ToolItem != null && !ToolItem.IsDisposed)
				item.UpdateToolItem(ToolItem, this);
		}

		internal void PerformClick()
		{
			item.PerformClick(this);
		}

		private void Changed(bool layout)
		{
			if (layout && collection != null && collection.Owner != null)
				collection.Owner.OnLinksChanged();
			else
				UpdateToolItem();
		}
	}

	/// <summary>The ordered links of a bar, popup or sub-menu; a collection made with new() stands alone.</summary>
	public class BarItemLinkCollection : IEnumerable
	{
		private readonly List<BarItemLink> links = new List<BarItemLink>();
		private readonly ILinksOwner owner;

		public BarItemLinkCollection()
		{
		}

		internal BarItemLinkCollection(ILinksOwner owner)
		{
			this.owner = owner;
		}

		internal ILinksOwner Owner
		{
			get { return owner; }
		}

		public int Count
		{
			get { return links.Count; }
		}

		public BarItemLink this[int index]
		{
			get { return links[index]; }
		}

		public BarItemLink Add(BarItem item)
		{
			return Insert(links.Count, item);
		}

		public BarItemLink Add(BarItem item, bool beginGroup)
		{
			BarItemLink link = Add(item);
			link.BeginGroup = beginGroup;
			return link;
		}

		public BarItemLink Insert(int index, BarItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			BarItemLink link = new BarItemLink(item, this);
			links.Insert(index, link);
			if (owner != null)
			{
				item.AddLink(link);
				if (item.Manager == null && owner.Manager != null)
					item.Manager = owner.Manager;
				Changed();
			}
			return link;
		}

		public void Remove(BarItemLink link)
		{
			if (link == null || !links.Remove(link))
				return;
			Detach(link);
			Changed();
		}

		public int IndexOf(BarItemLink link)
		{
			return links.IndexOf(link);
		}

		public void Clear()
		{
			if (links.Count == 0)
				return;
			foreach (BarItemLink link in links)
				Detach(link);
			links.Clear();
			Changed();
		}

		public IEnumerator GetEnumerator()
		{
			return links.GetEnumerator();
		}

		private void Detach(BarItemLink link)
		{
			if (owner != null)
				link.Item.RemoveLink(link);
			link.Collection = null;
			link.ToolItem = null;
		}

		private void Changed()
		{
			if (owner != null)
				owner.OnLinksChanged();
		}

		/// <summary>Fills WinForms items from the links: separators for BeginGroup, containers unfolded in place.
		/// A separator shows only between shown items: none before the first or after the last.</summary>
		internal static void Fill(ToolStripItemCollection target, BarItemLinkCollection links, LinkHostKind kind)
		{
			// Links become WinForms ToolStrip items in this stub. DevExpress paints bar links
			// itself rather than through ToolStrip items.
			ClearItems(target);
			AddLinks(target, links, kind, false);
			ToolStripItem pending = null;
			bool shown = false;
			foreach (ToolStripItem ti in target)
			{
				if (ti is ToolStripSeparator)
				{
					ti.Available = false;
					if (shown)
						pending = ti;
				}
				else if (ti.Available)
				{
					if (pending != null)
						pending.Available = true;
					pending = null;
					shown = true;
				}
			}
		}

		internal static void ClearItems(ToolStripItemCollection target)
		{
			List<ToolStripItem> old = new List<ToolStripItem>();
			foreach (ToolStripItem ti in target)
				old.Add(ti);
			target.Clear();
			foreach (ToolStripItem ti in old)
				ti.Dispose();
		}

		private static bool AddLinks(ToolStripItemCollection target, BarItemLinkCollection links, LinkHostKind kind, bool beginGroup)
		{
			bool added = false;
			foreach (BarItemLink link in links)
			{
				bool group = link.BeginGroup || (beginGroup && !added);
				BarLinkContainerItem container = link.Item as BarLinkContainerItem;
				if (container != null)
				{
					if (link.Visible && container.IsShown)
						added |= AddLinks(target, container.ItemLinks, kind, group && target.Count > 0);
					continue;
				}
				if (group && target.Count > 0)
					target.Add(new ToolStripSeparator());
				ToolStripItem ti = link.Item.CreateToolItem(link, kind);
				link.ToolItem = ti;
				link.Item.UpdateToolItem(ti, link);
				target.Add(ti);
				added = true;
			}
			return added;
		}
	}

	/// <summary>Order and BeginGroup of one link as the designer code builds it; the link itself is made at once.</summary>
	public class LinkPersistInfo
	{
		private BarItem item;
		private bool beginGroup;
		private BarItemLink link;

		public LinkPersistInfo(BarItem item)
			: this(item, false)
		{
		}

		public LinkPersistInfo(BarItem item, bool beginGroup)
		{
			this.item = item;
			this.beginGroup = beginGroup;
		}

		internal LinkPersistInfo(BarItemLink link)
		{
			this.link = link;
			this.item = link.Item;
			this.beginGroup = link.BeginGroup;
		}

		public BarItem Item
		{
			get { return link != null ? link.Item : item; }
		}

		public bool BeginGroup
		{
			get { return link != null ? link.BeginGroup : beginGroup; }
			set
			{
				beginGroup = value;
				if (link != null)
					link.BeginGroup = value;
			}
		}

		public BarItemLink Link
		{
			get { return link; }
		}

		internal void Attach(BarItemLink link)
		{
			this.link = link;
			link.PersistInfo = this;
			link.BeginGroup = beginGroup;
		}
	}

	/// <summary>The persist view of an owner's links: adding creates the link, reading follows the current links.</summary>
	public class LinksInfo : IEnumerable
	{
		private readonly BarItemLinkCollection links;

		internal LinksInfo(BarItemLinkCollection links)
		{
			this.links = links;
		}

		public int Count
		{
			get { return links.Count; }
		}

		public LinkPersistInfo this[int index]
		{
			get { return InfoOf(links[index]); }
		}

		public void Add(LinkPersistInfo info)
		{
			if (info == null || info.Item == null)
				return;
			info.Attach(links.Add(info.Item));
		}

		public void AddRange(LinkPersistInfo[] infos)
		{
			foreach (LinkPersistInfo info in infos)
				Add(info);
		}

		public void Clear()
		{
			links.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			List<LinkPersistInfo> result = new List<LinkPersistInfo>(links.Count);
			foreach (BarItemLink link in links)
				result.Add(InfoOf(link));
			return result.GetEnumerator();
		}

		private static LinkPersistInfo InfoOf(BarItemLink link)
		{
			if (link.PersistInfo == null)
				link.PersistInfo = new LinkPersistInfo(link);
			return link.PersistInfo;
		}
	}
}
