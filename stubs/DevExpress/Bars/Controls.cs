// Stand-in for DevExpress.XtraBars.Controls (outside library not available): the contract of windows that take part in the bars' menu handling.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars.Controls
{
	/// <summary>Mouse state handed to an IBarObject when a click happens while a menu is open.</summary>
	public class MouseInfoArgs
	{
		private readonly MouseButtons buttons;
		private readonly Point location;

		public MouseInfoArgs(MouseButtons buttons, Point location)
		{
			this.buttons = buttons;
			this.location = location;
		}

		public MouseButtons Buttons
		{
			get { return buttons; }
		}

		public Point Location
		{
			get { return location; }
		}
	}

	/// <summary>A window that belongs to the bars: open menus stay open while it is clicked or focused.</summary>
	public interface IBarObject
	{
		bool IsBarObject { get; }
		BarManager Manager { get; }
		bool ShouldCloseOnLostFocus(Control newFocus);
		bool ShouldCloseOnOuterClick(MouseInfoArgs e);
		BarMenuCloseType ShouldCloseMenuOnClick(MouseInfoArgs e, Control child);
	}
}
