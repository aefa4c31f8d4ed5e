// Stand-in for Crownwood.DotNetMagic.Docking.Window, WindowContent, WindowContentTabbed and WindowDetail (outside library not available): a panel showing the contents of one place, as tabs when there are several, under a plain caption with auto-hide and close buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DnmTabControl = Crownwood.DotNetMagic.Controls.TabControl;
using DnmTabPage = Crownwood.DotNetMagic.Controls.TabPage;

namespace Crownwood.DotNetMagic.Docking
{
	public class Window : Panel
	{
		private readonly DockingManager manager;
		private readonly State state;

		internal Window(DockingManager manager, State state)
		{
			this.manager = manager;
			this.state = state;
		}

		internal DockingManager DockingManager
		{
			get { return manager; }
		}

		public State State
		{
			get { return state; }
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			manager.OnWindowGotFocus(this);
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			manager.OnWindowLostFocus(this);
		}
	}

	/// <summary>
	/// A window that shows contents; CurrentContent is the one in front.
	/// </summary>
	public class WindowContent : Window
	{
		private readonly ContentCollection contents = new ContentCollection();
		private readonly List<WindowDetail> windowDetails = new List<WindowDetail>();
		private Content currentContent;

		internal WindowContent(DockingManager manager, State state) : base(manager, state)
		{
		}

		public ContentCollection Contents
		{
			get { return contents; }
		}

		public Content CurrentContent
		{
			get { return currentContent; }
		}

		public List<WindowDetail> WindowDetails
		{
			get { return windowDetails; }
		}

		/// <summary>
		/// Makes this the active window and hands the focus to the content in front.
		/// </summary>
		public void WindowDetailGotFocus(WindowDetail wd)
		{
			DockingManager.OnWindowGotFocus(this);
			if (currentContent != null && currentContent.Control != null && !ContainsFocus && currentContent.Control.CanFocus)
				currentContent.Control.Focus();
		}

		internal void SetCurrent(Content c)
		{
			currentContent = c;
		}

		internal virtual void SetContents(List<Content> list)
		{
			contents.Clear();
			foreach (Content c in list)
				contents.Add(c);
			if (currentContent == null || !contents.Contains(currentContent))
				currentContent = list.Count > 0 ? list[0] : null;
		}

		internal virtual void SelectContent(Content c)
		{
			if (contents.Contains(c))
				currentContent = c;
		}

		internal virtual void RefreshContents()
		{
		}
	}

	/// <summary>
	/// Shows one content directly, or several on the pages of a tab control.
	/// </summary>
	public class WindowContentTabbed : WindowContent
	{
		private readonly WindowDetail caption;
		private readonly Panel body;
		private DnmTabControl tabControl;
		private readonly List<DnmTabPage> pages = new List<DnmTabPage>();
		private bool isSlideOut;
		private bool filling;

		internal WindowContentTabbed(DockingManager manager, State state) : base(manager, state)
		{
			body = new Panel();
			body.Dock = DockStyle.Fill;
			caption = new WindowDetail(this);
			caption.Dock = DockStyle.Top;
			Controls.Add(body);
			Controls.Add(caption);
			WindowDetails.Add(caption);
			BorderStyle = BorderStyle.FixedSingle;
		}

		internal string Key;

		internal bool IsSlideOut
		{
			get { return isSlideOut; }
			set { isSlideOut = value; }
		}

		internal override void SetContents(List<Content> list)
		{
			bool same = list.Count == Contents.Count;
			for (int i = 0; same && i < list.Count; i++)
				same = Contents[i] == list[i];
			if (same)
			{
				RefreshContents();
				return;
			}
			filling = true;
			Detach();
			base.SetContents(list);
			if (list.Count > 1)
			{
				if (tabControl == null)
				{
					tabControl = new DnmTabControl();
					tabControl.Dock = DockStyle.Fill;
					tabControl.Style = DockingManager.Style;
					tabControl.SelectionChanged += new EventHandler(TabControl_SelectionChanged);
					body.Controls.Add(tabControl);
				}
				tabControl.Visible = true;
				foreach (Content c in list)
				{
					DnmTabPage page = new DnmTabPage(c.Title);
					page.ImageList = c.ImageList;
					page.ImageIndex = c.ImageIndex;
					page.Tag = c;
					pages.Add(page);
					if (c.Control != null)
					{
						// Hidden while it moves in, so showing it raises VisibleChanged.
						c.Control.Visible = false;
						c.Control.Dock = DockStyle.Fill;
						page.Controls.Add(c.Control);
						c.Control.Visible = true;
					}
					tabControl.TabPages.Add(page);
				}
				tabControl.SelectedTab = pages[Contents.IndexOf(CurrentContent)];
			}
			else if (list.Count == 1 && list[0].Control != null)
			{
				if (tabControl != null)
					tabControl.Visible = false;
				list[0].Control.Visible = false;
				list[0].Control.Dock = DockStyle.Fill;
				body.Controls.Add(list[0].Control);
				list[0].Control.Visible = true;
			}
			filling = false;
			caption.RefreshDetail();
		}

		internal override void SelectContent(Content c)
		{
			base.SelectContent(c);
			int index = Contents.IndexOf(c);
			if (tabControl != null && index >= 0 && index < pages.Count)
				tabControl.SelectedTab = pages[index];
			caption.RefreshDetail();
		}

		internal override void RefreshContents()
		{
			for (int i = 0; i < pages.Count && i < Contents.Count; i++)
			{
				pages[i].Title = Contents[i].Title;
				pages[i].ImageList = Contents[i].ImageList;
				pages[i].ImageIndex = Contents[i].ImageIndex;
			}
			caption.RefreshDetail();
			FloatingForm form = FindForm() as FloatingForm;
			if (form != null)
				form.RefreshTitle();
		}

		/// <summary>
		/// Takes the content controls out (they are not disposed with this window).
		/// </summary>
		private void Detach()
		{
			foreach (Content c in Contents)
			{
				Control control = c.Control;
				if (control != null && control.Parent != null && (control.Parent == body || pages.Contains(control.Parent as DnmTabPage)))
					control.Parent.Controls.Remove(control);
			}
			if (tabControl != null)
				tabControl.TabPages.Clear();
			foreach (DnmTabPage page in pages)
				page.Dispose();
			pages.Clear();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Detach();
			base.Dispose(disposing);
		}

		/// <summary>
		/// A tab chosen in the active window makes its content the active one. Tabs that change
		/// while the window is refilled (SetContents) leave the current content as it is.
		/// </summary>
		private void TabControl_SelectionChanged(object sender, EventArgs e)
		{
			DnmTabPage page = tabControl.SelectedTab;
			if (!filling && page != null && page.Tag is Content && Contents.Contains((Content)page.Tag))
			{
				SetCurrent((Content)page.Tag);
				caption.RefreshDetail();
				DockingManager.OnCurrentContentChanged(this);
			}
		}
	}

	/// <summary>
	/// The caption of a window: the title of the content in front, an auto-hide and a close button.
	/// A click activates the window, a double click floats or docks it, the right button opens
	/// the manager's context menu.
	/// </summary>
	public class WindowDetail : Panel
	{
		private readonly WindowContent parentWindow;
		private readonly Label title;
		private readonly Label autoHide;
		private readonly Label close;
		private readonly Label position;

		internal WindowDetail(WindowContent parentWindow)
		{
			this.parentWindow = parentWindow;
			Height = 20;
			BackColor = SystemColors.ControlDark;
			title = new Label();
			title.Dock = DockStyle.Fill;
			title.TextAlign = ContentAlignment.MiddleLeft;
			title.AutoEllipsis = true;
			title.MouseDown += new MouseEventHandler(Caption_MouseDown);
			title.DoubleClick += new EventHandler(Caption_DoubleClick);
			autoHide = NewButton("_");
			autoHide.Click += new EventHandler(AutoHide_Click);
			close = NewButton("x");
			close.Click += new EventHandler(Close_Click);
			position = NewButton("v");
			position.Click += new EventHandler(Position_Click);
			Controls.Add(title);
			Controls.Add(position);
			Controls.Add(autoHide);
			Controls.Add(close);
		}

		private static Label NewButton(string text)
		{
			Label button = new Label();
			button.Text = text;
			button.Dock = DockStyle.Right;
			button.Width = 18;
			button.TextAlign = ContentAlignment.MiddleCenter;
			button.BorderStyle = BorderStyle.FixedSingle;
			button.BackColor = SystemColors.Control;
			return button;
		}

		internal void RefreshDetail()
		{
			Content c = parentWindow.CurrentContent;
			if (c == null)
				return;
			title.Text = string.IsNullOrEmpty(c.FullTitle) ? c.Title : c.FullTitle;
			close.Visible = c.CloseButton;
			autoHide.Visible = parentWindow.State != State.Floating;
			position.Visible = parentWindow.DockingManager.AllowRedocking && !IsSlideOut;
			Visible = c.CaptionBar;
		}

		private void Caption_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				parentWindow.WindowDetailGotFocus(this);
			else if (e.Button == MouseButtons.Right)
				parentWindow.DockingManager.OnShowContextMenu(parentWindow.Contents.Copy(), Control.MousePosition);
		}

		private void Caption_DoubleClick(object sender, EventArgs e)
		{
			if (!IsSlideOut)
				parentWindow.DockingManager.ToggleFloating(parentWindow);
		}

		private void AutoHide_Click(object sender, EventArgs e)
		{
			if (parentWindow.CurrentContent != null)
				parentWindow.DockingManager.ToggleContentAutoHide(parentWindow.CurrentContent);
		}

		private bool IsSlideOut
		{
			get
			{
				WindowContentTabbed tabbed = parentWindow as WindowContentTabbed;
				return tabbed != null && tabbed.IsSlideOut;
			}
		}

		/// <summary>
		/// Offers the sides to dock the content in front at, or floating it alone.
		/// </summary>
		private void Position_Click(object sender, EventArgs e)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			AddPosition(menu, "Dock Left", State.DockLeft);
			AddPosition(menu, "Dock Right", State.DockRight);
			AddPosition(menu, "Dock Top", State.DockTop);
			AddPosition(menu, "Dock Bottom", State.DockBottom);
			if (parentWindow.DockingManager.AllowFloating && (parentWindow.State != State.Floating || parentWindow.Contents.Count > 1))
				AddPosition(menu, "Float", State.Floating);
			menu.Show(position, new Point(0, position.Height));
		}

		private void AddPosition(ContextMenuStrip menu, string text, State state)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text);
			item.Tag = state;
			item.Click += new EventHandler(PositionItem_Click);
			menu.Items.Add(item);
		}

		private void PositionItem_Click(object sender, EventArgs e)
		{
			Content c = parentWindow.CurrentContent;
			if (c == null)
				return;
			State state = (State)((ToolStripItem)sender).Tag;
			if (state == State.Floating)
				parentWindow.DockingManager.Float(new List<Content>(new Content[] { c }));
			else
				parentWindow.DockingManager.DockContentAt(c, state);
		}

		private void Close_Click(object sender, EventArgs e)
		{
			if (parentWindow.CurrentContent != null)
				parentWindow.DockingManager.CloseContent(parentWindow.CurrentContent);
		}
	}
}
