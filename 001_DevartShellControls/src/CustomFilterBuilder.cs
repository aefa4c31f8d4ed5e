/*
 * A filter builder that disables its sbApply button when the view's grid control is in server
 * mode. Null view and grid are tolerated.
 */
using DevExpress.XtraGrid.FilterEditor;
using DevExpress.XtraEditors.Filtering;
using DevExpress.Utils;
using DevExpress.LookAndFeel;
using DevExpress.XtraGrid.Views.Base;

namespace Devart.Shell.Controls
{
	public class CustomFilterBuilder : FilterBuilder
	{
		public CustomFilterBuilder(FilterColumnCollection columns, IDXMenuManager manager, UserLookAndFeel lookAndFeel, ColumnView view, FilterColumn fColumn)
			: base(columns, manager, lookAndFeel, view, fColumn)
		{
			if (null != view && null != view.GridControl && view.GridControl.ServerMode)
				sbApply.Enabled = false;
		}
	}
}
