// Stand-in for DevExpress.XtraGrid.Scrolling (outside library not available): the grid control's vertical scroll bar.
using System.Windows.Forms;

namespace DevExpress.XtraGrid.Scrolling
{
	public class VCrkScrollBar : VScrollBar
	{
		public VCrkScrollBar()
		{
			TabStop = false;
		}
	}
}
