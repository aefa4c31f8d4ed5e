// Stand-in for Crownwood.DotNetMagic.Docking.FloatingForm (outside library not available): a tool-window form holding the zone of floating windows; closing it hides its contents, moving or sizing it is kept in them.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Docking
{
	public class FloatingForm : Form
	{
		private readonly DockingManager manager;
		private readonly Zone zone;
		private bool closing;
		private bool placing;

		internal FloatingForm(DockingManager manager)
		{
			this.manager = manager;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			StartPosition = FormStartPosition.Manual;
			zone = new Zone(manager, State.Floating);
			Controls.Add(zone);
		}

		public Zone Zone
		{
			get { return zone; }
		}

		internal void SetPlace(Rectangle bounds)
		{
			placing = true;
			Bounds = bounds;
			placing = false;
		}

		internal void RefreshTitle()
		{
			WindowContent window = zone.Windows.Count > 0 ? zone.Windows[0] as WindowContent : null;
			Content c = window == null ? null : window.CurrentContent;
			Text = c == null ? string.Empty : (string.IsNullOrEmpty(c.FullTitle) ? c.Title : c.FullTitle);
		}

		internal void CloseByManager()
		{
			closing = true;
			if (Visible)
				Close();
			Dispose();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			manager.OnFloatingFormActivated(this);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (!closing && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				manager.CloseFloatingForm(this);
			}
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			if (!placing && Visible)
				manager.OnFloatingFormMoved(this);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (!placing && Visible)
				manager.OnFloatingFormMoved(this);
		}
	}
}
