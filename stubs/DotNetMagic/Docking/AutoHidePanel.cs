// Stand-in for Crownwood.DotNetMagic.Docking.AutoHidePanel and TabStub (outside library not available): the strip at one side holding a tab per auto-hidden content, grouped by the window they came from; a click or hover slides the content out.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DnmTabPage = Crownwood.DotNetMagic.Controls.TabPage;

namespace Crownwood.DotNetMagic.Docking
{
	public class AutoHidePanel : Panel
	{
		private const int Thickness = 24;
		private const int Gap = 8;

		private readonly DockingManager manager;
		private readonly State state;
		private readonly List<TabStub> stubs = new List<TabStub>();

		internal AutoHidePanel(DockingManager manager, State state)
		{
			this.manager = manager;
			this.state = state;
			switch (state)
			{
				case State.DockLeft:
					Dock = DockStyle.Left;
					Width = Thickness;
					break;
				case State.DockRight:
					Dock = DockStyle.Right;
					Width = Thickness;
					break;
				case State.DockTop:
					Dock = DockStyle.Top;
					Height = Thickness;
					break;
				default:
					Dock = DockStyle.Bottom;
					Height = Thickness;
					break;
			}
			Visible = false;
		}

		internal State State
		{
			get { return state; }
		}

		internal DockingManager DockingManager
		{
			get { return manager; }
		}

		internal bool Vertical
		{
			get { return state == State.DockLeft || state == State.DockRight; }
		}

		public TabStub TabStubForContent(Content c)
		{
			foreach (TabStub stub in stubs)
				if (stub.Contents.Contains(c))
					return stub;
			return null;
		}

		public DnmTabPage TabPageForContent(Content c)
		{
			TabStub stub = TabStubForContent(c);
			return stub == null ? null : stub.TabPages[stub.Contents.IndexOf(c)];
		}

		/// <summary>
		/// Slides the content of that tab out and gives it the focus.
		/// </summary>
		public void OnPageClicked(TabStub ts, int index)
		{
			if (ts != null && index >= 0 && index < ts.Contents.Count)
				manager.OpenAutoHide(ts.Contents[index], true);
		}

		/// <summary>
		/// Slides the content of that tab out without the focus.
		/// </summary>
		public void OnPageOver(TabStub ts, int index)
		{
			if (ts != null && index >= 0 && index < ts.Contents.Count)
				manager.OpenAutoHide(ts.Contents[index], false);
		}

		internal void SetStubs(List<KeyValuePair<string, List<Content>>> groups)
		{
			bool same = groups.Count == stubs.Count;
			for (int i = 0; same && i < groups.Count; i++)
				same = stubs[i].Holds(groups[i].Value);
			if (!same)
			{
				SuspendLayout();
				foreach (TabStub stub in stubs)
				{
					Controls.Remove(stub);
					stub.Dispose();
				}
				stubs.Clear();
				int offset = 2;
				foreach (KeyValuePair<string, List<Content>> group in groups)
				{
					TabStub stub = new TabStub(this, group.Value);
					if (Vertical)
						stub.Location = new Point(1, offset);
					else
						stub.Location = new Point(offset, 1);
					offset += (Vertical ? stub.Height : stub.Width) + Gap;
					stubs.Add(stub);
					Controls.Add(stub);
				}
				ResumeLayout();
			}
			else
				RefreshStubs();
			Visible = stubs.Count > 0;
		}

		internal void RefreshStubs()
		{
			foreach (TabStub stub in stubs)
				stub.RefreshPages();
		}
	}

	/// <summary>
	/// One group of tabs of an auto-hide strip: a page and a button per content.
	/// </summary>
	public class TabStub : Panel
	{
		private readonly AutoHidePanel panel;
		private readonly List<Content> contents;
		private readonly List<DnmTabPage> tabPages = new List<DnmTabPage>();
		private readonly List<StubButton> buttons = new List<StubButton>();

		internal TabStub(AutoHidePanel panel, List<Content> contents)
		{
			this.panel = panel;
			this.contents = new List<Content>(contents);
			for (int i = 0; i < contents.Count; i++)
			{
				DnmTabPage page = new DnmTabPage(contents[i].Title);
				page.Tag = contents[i];
				tabPages.Add(page);
				StubButton button = new StubButton(this, i);
				buttons.Add(button);
				Controls.Add(button);
			}
			RefreshPages();
		}

		public List<DnmTabPage> TabPages
		{
			get { return tabPages; }
		}

		internal List<Content> Contents
		{
			get { return contents; }
		}

		internal AutoHidePanel AutoHidePanel
		{
			get { return panel; }
		}

		internal bool Holds(List<Content> list)
		{
			if (list.Count != contents.Count)
				return false;
			for (int i = 0; i < list.Count; i++)
				if (list[i] != contents[i])
					return false;
			return true;
		}

		internal void RefreshPages()
		{
			int offset = 0;
			for (int i = 0; i < contents.Count; i++)
			{
				tabPages[i].Title = contents[i].Title;
				tabPages[i].ImageList = contents[i].ImageList;
				tabPages[i].ImageIndex = contents[i].ImageIndex;
				StubButton button = buttons[i];
				button.Measure();
				if (panel.Vertical)
					button.Location = new Point(0, offset);
				else
					button.Location = new Point(offset, 0);
				offset += panel.Vertical ? button.Height : button.Width;
				button.Invalidate();
			}
			if (panel.Vertical)
				Size = new Size(22, Math.Max(1, offset));
			else
				Size = new Size(Math.Max(1, offset), 22);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				foreach (DnmTabPage page in tabPages)
					page.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// A plain tab: image and title, written downwards on the left and right strips.
		/// </summary>
		private sealed class StubButton : Control
		{
			private readonly TabStub stub;
			private readonly int index;

			public StubButton(TabStub stub, int index)
			{
				this.stub = stub;
				this.index = index;
				SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			}

			private Image TabImage
			{
				get
				{
					DnmTabPage page = stub.tabPages[index];
					if (page.ImageList != null && page.ImageIndex >= 0 && page.ImageIndex < page.ImageList.Images.Count)
						return page.ImageList.Images[page.ImageIndex];
					return null;
				}
			}

			internal void Measure()
			{
				int length = TextRenderer.MeasureText(stub.tabPages[index].Title, Font).Width + 12 + (TabImage != null ? 18 : 0);
				Size = stub.panel.Vertical ? new Size(22, length) : new Size(length, 22);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				Graphics g = e.Graphics;
				g.Clear(SystemColors.Control);
				g.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
				if (stub.panel.Vertical)
				{
					g.TranslateTransform(Width, 0);
					g.RotateTransform(90);
				}
				int x = 4;
				Image image = TabImage;
				if (image != null)
				{
					g.DrawImage(image, new Rectangle(x, 3, 16, 16));
					x += 18;
				}
				int length = stub.panel.Vertical ? Height : Width;
				TextRenderer.DrawText(g, stub.tabPages[index].Title, Font, new Rectangle(x, 0, length - x, 22), ForeColor,
					TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
			}

			protected override void OnMouseEnter(EventArgs e)
			{
				base.OnMouseEnter(e);
				stub.panel.OnPageOver(stub, index);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				base.OnMouseDown(e);
				if (e.Button == MouseButtons.Left)
					stub.panel.OnPageClicked(stub, index);
				else if (e.Button == MouseButtons.Right)
				{
					ContentCollection cc = new ContentCollection();
					cc.Add(stub.contents[index]);
					stub.panel.DockingManager.OnShowContextMenu(cc, Control.MousePosition);
				}
			}
		}
	}
}
