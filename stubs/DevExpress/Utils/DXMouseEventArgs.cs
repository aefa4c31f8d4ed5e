// Stand-in for DevExpress.Utils.DXMouseEventArgs (outside library not available): mouse event arguments that a handler can mark handled.
using System.Windows.Forms;

namespace DevExpress.Utils
{
	public class DXMouseEventArgs : MouseEventArgs
	{
		public DXMouseEventArgs(MouseButtons buttons, int clicks, int x, int y, int delta)
			: base(buttons, clicks, x, y, delta)
		{
		}

		public bool Handled { get; set; }

		public static DXMouseEventArgs GetMouseArgs(MouseEventArgs e)
		{
			DXMouseEventArgs args = e as DXMouseEventArgs;
			return args ?? new DXMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		}
	}
}
