// Stand-in for Crownwood.DotNetMagic.Controls.TabControl (outside library not available): a plain painted tab strip over the selected page; keeps pages, selection and the page events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Controls
{
	public class TabControl : Control
	{
		private const int CloseSize = 14;
		private readonly TabPageCollection tabPages;
		private readonly List<Rectangle> tabRects = new List<Rectangle>();
		private readonly List<Rectangle> closeRects = new List<Rectangle>();
		private Rectangle closeRect;
		private TabPage selected;
		private bool enableSelectPage = true;
		private bool closeButtonsOnTabs;
		private bool showClose;
		private VisualStyle style = VisualStyle.Plain;

		public TabControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw, true);
			tabPages = new TabPageCollection(this);
		}

		#region Properties

		public TabPageCollection TabPages
		{
			get { return tabPages; }
		}

		public TabPage SelectedTab
		{
			get { return selected; }
			set
			{
				if (value == null || tabPages.Contains(value))
					SelectPage(value, false);
			}
		}

		public int SelectedIndex
		{
			get { return selected == null ? -1 : tabPages.IndexOf(selected); }
			set { SelectedTab = value >= 0 && value < tabPages.Count ? tabPages[value] : null; }
		}

		/// <summary>
		/// While false, adding a page to an empty control does not select it. Turning it back on
		/// selects the first shown page when nothing is selected.
		/// </summary>
		public bool EnableSelectPage
		{
			get { return enableSelectPage; }
			set
			{
				enableSelectPage = value;
				if (value && selected == null)
					SelectPage(FindShownPage(0, 1), false);
			}
		}

		public VisualStyle Style
		{
			get { return style; }
			set { style = value; Invalidate(); }
		}

		public bool CloseButtonsOnTabs
		{
			get { return closeButtonsOnTabs; }
			set { closeButtonsOnTabs = value; Invalidate(); }
		}

		public bool ShowClose
		{
			get { return showClose; }
			set { showClose = value; Invalidate(); }
		}

		/// <summary>
		/// These look and behaviour settings are only stored in this stub: nothing here reads them,
		/// so the tabs are always drawn plain with no scroll arrows, hot tracking, separators or
		/// tooltips, unlike the library, where setting them changes how the tabs look and act.
		/// </summary>
		public VisualAppearance Appearance { get; set; }
		public IDE2005Style IDE2005Style { get; set; }
		public bool IDE2005HeaderBorder { get; set; }
		public bool IDE2005PixelBorder { get; set; }
		public bool IDEPixelBorder { get; set; }
		public bool IDEPixelArea { get; set; }
		public bool OfficeHeaderBorder { get; set; }
		public bool OfficePixelBorder { get; set; }
		public OfficeStyle OfficeStyle { get; set; }
		public bool ShowArrows { get; set; }
		public bool DrawTabSeparators { get; set; }
		public bool HotTrack { get; set; }
		public bool ShowDropSelect { get; set; }
		public bool ToolTips { get; set; }
		public bool TextTips { get; set; }
		public bool DragOverSelect { get; set; }

		private int HeaderHeight
		{
			get { return Font.Height + 8; }
		}

		public override Rectangle DisplayRectangle
		{
			get
			{
				Rectangle r = ClientRectangle;
				int header = Math.Min(HeaderHeight, r.Height);
				return new Rectangle(r.X + 1, r.Y + header, Math.Max(0, r.Width - 2), Math.Max(0, r.Height - header - 1));
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			PerformLayout();
		}

		#endregion

		#region Events

		public event EventHandler SelectionChanged;

		/// <summary>
		/// Raised when the focus enters the selected page.
		/// </summary>
		public event EventHandler PageGotFocus;

		internal event TabbedGroups.PageRemovingHandler PageRemoving;
		internal event EventHandler<TabPageEventArgs> ClosePressed;
		internal event EventHandler<TabPageEventArgs> PageContextMenu;
		internal event EventHandler PagesChanged;

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		protected virtual void OnPageGotFocus(EventArgs e)
		{
			if (PageGotFocus != null)
				PageGotFocus(this, e);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Makes newPage the selected page. With force the selection events are raised even when
		/// the page is already selected.
		/// </summary>
		public void ActivatePage(TabPage newPage, TabPage oldPage, bool force)
		{
			if (newPage != null && !tabPages.Contains(newPage))
				return;
			SelectPage(newPage, force);
		}

		public TabPage TabPageFromPoint(Point point)
		{
			LayoutTabs();
			for (int i = 0; i < tabRects.Count; i++)
				if (tabRects[i].Contains(point))
					return tabPages[i];
			return null;
		}

		private void SelectPage(TabPage page, bool force)
		{
			if (page == selected && !force)
				return;
			TabPage old = selected;
			selected = page;
			if (page != null)
				((Control)page).Visible = true;
			if (old != null && old != page && tabPages.Contains(old))
				((Control)old).Visible = false;
			Invalidate();
			OnSelectionChanged(EventArgs.Empty);
		}

		private TabPage FindShownPage(int start, int step)
		{
			for (int i = start; i >= 0 && i < tabPages.Count; i += step)
				if (tabPages[i].Visible)
					return tabPages[i];
			return null;
		}

		internal void OnPageInserted(TabPage page)
		{
			((Control)page).Visible = false;
			Controls.Add(page);
			page.Enter += Page_Enter;
			page.Disposed += Page_Disposed;
			if (selected == null && enableSelectPage && page.Visible)
				SelectPage(page, false);
			Invalidate();
			if (PagesChanged != null)
				PagesChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Chooses the page selected after the removal (the next shown one, else the previous one),
		/// lets PageRemoving change it, then takes the page out.
		/// </summary>
		internal void OnPageRemoving(TabPage page, int index)
		{
			if (page == selected)
			{
				TabPage next = FindShownPage(index + 1, 1) ?? FindShownPage(index - 1, -1);
				if (PageRemoving != null)
					PageRemoving(page, ref next);
				selected = null;
				if (next != null && next != page && tabPages.Contains(next))
					SelectPage(next, false);
				else
					SelectPage(null, true);
			}
		}

		internal void OnPageRemoved(TabPage page)
		{
			page.Enter -= Page_Enter;
			page.Disposed -= Page_Disposed;
			Controls.Remove(page);
			((Control)page).Visible = true;
			Invalidate();
			if (PagesChanged != null)
				PagesChanged(this, EventArgs.Empty);
		}

		internal void OnPageVisibleChanged(TabPage page)
		{
			if (!page.Visible && page == selected)
			{
				int index = tabPages.IndexOf(page);
				SelectPage(FindShownPage(index + 1, 1) ?? FindShownPage(index - 1, -1), false);
			}
			else if (page.Visible && selected == null && enableSelectPage)
				SelectPage(page, false);
			Invalidate();
		}

		private void Page_Disposed(object sender, EventArgs e)
		{
			tabPages.Remove((TabPage)sender);
		}

		private void Page_Enter(object sender, EventArgs e)
		{
			if (sender == selected)
				OnPageGotFocus(EventArgs.Empty);
		}

		#endregion

		#region Keyboard and mouse

		/// <summary>
		/// Ctrl+Tab and Ctrl+Shift+Tab move to the next and previous shown page, wrapping round.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if ((keyData & ~Keys.Shift) == (Keys.Control | Keys.Tab) && tabPages.Count > 1)
			{
				int step = (keyData & Keys.Shift) != 0 ? -1 : 1;
				int index = SelectedIndex;
				for (int n = 0; n < tabPages.Count; n++)
				{
					index = (index + step + tabPages.Count) % tabPages.Count;
					if (tabPages[index].Visible)
					{
						SelectPage(tabPages[index], false);
						FocusSelected();
						return true;
					}
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			TabPage page = TabPageFromPoint(e.Location);
			if (page != null && e.Button == MouseButtons.Left && !InCloseBox(e.Location))
			{
				SelectPage(page, false);
				FocusSelected();
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			TabPage page = TabPageFromPoint(e.Location);
			if (e.Button == MouseButtons.Left && InCloseBox(e.Location))
			{
				TabPage target = closeButtonsOnTabs ? page : selected;
				if (target != null && ClosePressed != null)
					ClosePressed(this, new TabPageEventArgs(target));
			}
			else if (e.Button == MouseButtons.Right && e.Y < HeaderHeight && PageContextMenu != null)
				PageContextMenu(this, new TabPageEventArgs(page));
			if (page != null)
				page.OnCaptionMouseUp(e);
			base.OnMouseUp(e);
		}

		private bool InCloseBox(Point point)
		{
			LayoutTabs();
			if (showClose && closeRect.Contains(point))
				return true;
			if (closeButtonsOnTabs)
				foreach (Rectangle r in closeRects)
					if (r.Contains(point))
						return true;
			return false;
		}

		private void FocusSelected()
		{
			if (selected != null && !selected.ContainsFocus)
			{
				if (!selected.SelectNextControl(null, true, true, true, false))
					Focus();
			}
		}

		#endregion

		#region Painting

		/// <summary>
		/// Tabs run left to right at their text width; when they do not fit they share the width.
		/// Hidden pages get an empty rectangle.
		/// </summary>
		private void LayoutTabs()
		{
			tabRects.Clear();
			closeRects.Clear();
			int header = HeaderHeight;
			int right = Width - 2;
			closeRect = Rectangle.Empty;
			if (showClose)
			{
				closeRect = new Rectangle(right - CloseSize, (header - CloseSize) / 2, CloseSize, CloseSize);
				right = closeRect.Left - 2;
			}
			int[] widths = new int[tabPages.Count];
			int total = 0;
			for (int i = 0; i < tabPages.Count; i++)
			{
				TabPage page = tabPages[i];
				if (!page.Visible)
					continue;
				int w = TextRenderer.MeasureText(page.Title, Font).Width + 12;
				if (page.DisplayImage != null)
					w += 18;
				if (closeButtonsOnTabs)
					w += CloseSize + 2;
				widths[i] = w;
				total += w;
			}
			int available = Math.Max(0, right - 2);
			int x = 2;
			for (int i = 0; i < tabPages.Count; i++)
			{
				int w = widths[i];
				if (total > available && total > 0)
					w = w * available / total;
				Rectangle r = w > 0 ? new Rectangle(x, 2, w, header - 2) : Rectangle.Empty;
				tabRects.Add(r);
				closeRects.Add(closeButtonsOnTabs && w > 0 ?
					new Rectangle(r.Right - CloseSize - 2, r.Top + (r.Height - CloseSize) / 2, CloseSize, CloseSize) : Rectangle.Empty);
				x += w;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(SystemColors.Control);
			LayoutTabs();
			int header = HeaderHeight;
			using (Pen border = new Pen(SystemColors.ControlDark))
			{
				for (int i = 0; i < tabRects.Count; i++)
				{
					Rectangle r = tabRects[i];
					if (r.Width <= 0)
						continue;
					TabPage page = tabPages[i];
					if (page == selected)
						g.FillRectangle(SystemBrushes.Window, r);
					g.DrawRectangle(border, r.X, r.Y, r.Width - 1, r.Height);
					Rectangle text = new Rectangle(r.X + 6, r.Y, r.Width - 12, r.Height);
					Image image = page.DisplayImage;
					if (image != null)
					{
						g.DrawImage(image, new Rectangle(text.X, r.Y + (r.Height - 16) / 2, 16, 16));
						text.X += 18;
						text.Width -= 18;
					}
					if (closeButtonsOnTabs)
					{
						text.Width -= CloseSize + 2;
						DrawClose(g, closeRects[i]);
					}
					TextRenderer.DrawText(g, page.Title, Font, text, ForeColor,
						TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
				}
				if (showClose)
					DrawClose(g, closeRect);
				g.DrawRectangle(border, 0, header, Width - 1, Height - header - 1);
			}
			base.OnPaint(e);
		}

		private void DrawClose(Graphics g, Rectangle r)
		{
			if (r.IsEmpty)
				return;
			r.Inflate(-3, -3);
			g.DrawLine(SystemPens.ControlText, r.Left, r.Top, r.Right, r.Bottom);
			g.DrawLine(SystemPens.ControlText, r.Left, r.Bottom, r.Right, r.Top);
		}

		#endregion
	}

	/// <summary>
	/// Pages of a TabControl in tab order.
	/// </summary>
	public class TabPageCollection : IEnumerable
	{
		private readonly List<TabPage> list = new List<TabPage>();
		private readonly TabControl owner;

		internal TabPageCollection(TabControl owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return list.Count; }
		}

		public TabPage this[int index]
		{
			get { return list[index]; }
		}

		public TabPage Add(TabPage page)
		{
			Insert(list.Count, page);
			return page;
		}

		/// <summary>
		/// A page that sits in another tab control is moved from there.
		/// </summary>
		public void Insert(int index, TabPage page)
		{
			if (page == null)
				throw new ArgumentNullException("page");
			if (list.Contains(page))
				return;
			TabControl previous = page.Parent as TabControl;
			if (previous != null)
				previous.TabPages.Remove(page);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), page);
			owner.OnPageInserted(page);
		}

		public void Remove(TabPage page)
		{
			int index = list.IndexOf(page);
			if (index >= 0)
				RemoveAt(index);
		}

		public void RemoveAt(int index)
		{
			TabPage page = list[index];
			owner.OnPageRemoving(page, index);
			list.Remove(page);
			owner.OnPageRemoved(page);
		}

		public void Clear()
		{
			while (list.Count > 0)
				RemoveAt(list.Count - 1);
		}

		public bool Contains(TabPage page)
		{
			return list.Contains(page);
		}

		public int IndexOf(TabPage page)
		{
			return list.IndexOf(page);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	internal class TabPageEventArgs : EventArgs
	{
		public readonly TabPage Page;

		public TabPageEventArgs(TabPage page)
		{
			Page = page;
		}
	}
}
