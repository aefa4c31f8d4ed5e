// Stand-in for Crownwood.DotNetMagic.Controls.TabPage (outside library not available): a Panel holding one page's controls, with the title, tooltip and image its tab control shows.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
	[ToolboxItem(false)]
	public class TabPage : Panel
	{
		private string title;
		private string toolTip = string.Empty;
		private Image image;
		private ImageList imageList;
		private int imageIndex = -1;
		private bool shown = true;

		public TabPage() : this(string.Empty)
		{
		}

		public TabPage(string title)
		{
			this.title = title ?? string.Empty;
			base.Text = this.title;
			Dock = DockStyle.Fill;
		}

		public string Title
		{
			get { return title; }
			set
			{
				title = value ?? string.Empty;
				base.Text = title;
				OnPageChanged();
			}
		}

		public string ToolTip
		{
			get { return toolTip; }
			set { toolTip = value ?? string.Empty; }
		}

		public Image Image
		{
			get { return image; }
			set
			{
				image = value;
				OnPageChanged();
			}
		}

		public ImageList ImageList
		{
			get { return imageList; }
			set
			{
				imageList = value;
				OnPageChanged();
			}
		}

		public int ImageIndex
		{
			get { return imageIndex; }
			set
			{
				imageIndex = value;
				OnPageChanged();
			}
		}

		/// <summary>
		/// Whether the page is listed in its tab control. The control itself shows only the selected
		/// page, so this is kept apart from the control's own visibility.
		/// </summary>
		public new bool Visible
		{
			get { return shown; }
			set
			{
				if (shown == value)
					return;
				shown = value;
				TabControl owner = Parent as TabControl;
				if (owner != null)
					owner.OnPageVisibleChanged(this);
			}
		}

		/// <summary>
		/// Raised when a mouse button is released over the page's tab.
		/// </summary>
		public event MouseEventHandler CaptionMouseUp;

		protected internal virtual void OnCaptionMouseUp(MouseEventArgs e)
		{
			if (CaptionMouseUp != null)
				CaptionMouseUp(this, e);
		}

		internal Image DisplayImage
		{
			get
			{
				if (image != null)
					return image;
				if (imageList != null && imageIndex >= 0 && imageIndex < imageList.Images.Count)
					return imageList.Images[imageIndex];
				return null;
			}
		}

		private void OnPageChanged()
		{
			TabControl owner = Parent as TabControl;
			if (owner != null)
				owner.Invalidate();
		}
	}
}
