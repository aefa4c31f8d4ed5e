// Stand-in for DevExpress.Utils.Paint.XPaint (outside library not available): the painter object a graphics cache carries; drawing stays plain GDI+.
namespace DevExpress.Utils.Paint
{
	public class XPaint
	{
	}
}
