// Stand-in for DevExpress.XtraEditors.Container (outside library not available): the base of controls that host in-place editors; callers import the namespace.
using System.Windows.Forms;

namespace DevExpress.XtraEditors.Container
{
	public class EditorContainer : Control
	{
	}
}
