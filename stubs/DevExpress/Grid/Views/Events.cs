// Stand-in for the DevExpress.XtraGrid view event arguments and option enums (outside library not available).
using System;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.Data;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Menu;

namespace DevExpress.XtraGrid.Views.Base
{
	public enum ShowFilterPanelMode { Default, ShowAlways, Never }
	public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }

	/// <summary>A cell: row handle and column.</summary>
	public class GridCell
	{
		public GridCell(int rowHandle, GridColumn column)
		{
			RowHandle = rowHandle;
			Column = column;
		}
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public override bool Equals(object obj)
		{
			GridCell c = obj as GridCell;
			return c != null && c.RowHandle == RowHandle && c.Column == Column;
		}
		public override int GetHashCode() { return RowHandle ^ (Column == null ? 0 : Column.GetHashCode()); }
	}

	public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);
	public class FocusedRowChangedEventArgs : EventArgs
	{
		public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
		{
			PrevFocusedRowHandle = prevFocusedRowHandle;
			FocusedRowHandle = focusedRowHandle;
		}
		public int PrevFocusedRowHandle { get; private set; }
		public int FocusedRowHandle { get; private set; }
	}

	public delegate void FocusedColumnChangedEventHandler(object sender, FocusedColumnChangedEventArgs e);
	public class FocusedColumnChangedEventArgs : EventArgs
	{
		public FocusedColumnChangedEventArgs(GridColumn prevFocusedColumn, GridColumn focusedColumn)
		{
			PrevFocusedColumn = prevFocusedColumn;
			FocusedColumn = focusedColumn;
		}
		public GridColumn PrevFocusedColumn { get; private set; }
		public GridColumn FocusedColumn { get; private set; }
	}

	public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
	public class CellValueChangedEventArgs : EventArgs
	{
		public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
		{
			RowHandle = rowHandle;
			Column = column;
			Value = value;
		}
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public object Value { get; private set; }
	}

	public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
	public class CustomColumnDisplayTextEventArgs : EventArgs
	{
		public CustomColumnDisplayTextEventArgs(int listSourceRowIndex, GridColumn column, object value, string displayText)
		{
			ListSourceRowIndex = listSourceRowIndex;
			Column = column;
			Value = value;
			DisplayText = displayText;
		}
		public int ListSourceRowIndex { get; private set; }
		public GridColumn Column { get; private set; }
		public object Value { get; private set; }
		public string DisplayText { get; set; }
	}

	public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);
	public class CustomColumnSortEventArgs : EventArgs
	{
		public CustomColumnSortEventArgs(GridColumn column, object value1, object value2, object row1, object row2, int listSourceRow1, int listSourceRow2, ColumnSortOrder sortOrder)
		{
			Column = column;
			Value1 = value1;
			Value2 = value2;
			RowObject1 = row1;
			RowObject2 = row2;
			ListSourceRowIndex1 = listSourceRow1;
			ListSourceRowIndex2 = listSourceRow2;
			SortOrder = sortOrder;
		}
		public GridColumn Column { get; private set; }
		public object Value1 { get; private set; }
		public object Value2 { get; private set; }
		public object RowObject1 { get; private set; }
		public object RowObject2 { get; private set; }
		public int ListSourceRowIndex1 { get; private set; }
		public int ListSourceRowIndex2 { get; private set; }
		public DevExpress.Data.ColumnSortOrder SortOrder { get; private set; }
		public int Result { get; set; }
		public bool Handled { get; set; }
	}

	/// <summary>Base of the custom draw arguments: the painter and info of the object drawn.</summary>
	public class CustomDrawEventArgs : EventArgs
	{
		public CustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance)
		{
			Cache = cache;
			Bounds = bounds;
			Appearance = appearance;
		}
		public GraphicsCache Cache { get; private set; }
		public Graphics Graphics { get { return Cache.Graphics; } }
		public Rectangle Bounds { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public bool Handled { get; set; }
	}

	public class CustomDrawObjectEventArgs : CustomDrawEventArgs
	{
		public CustomDrawObjectEventArgs(GraphicsCache cache, ObjectPainter painter, ObjectInfoArgs info, AppearanceObject appearance)
			: base(cache, info.Bounds, appearance)
		{
			Painter = painter;
			Info = info;
			info.Cache = cache;
		}
		public ObjectPainter Painter { get; private set; }
		public ObjectInfoArgs Info { get; private set; }
	}

	public delegate void RowObjectCustomDrawEventHandler(object sender, RowObjectCustomDrawEventArgs e);
	public class RowObjectCustomDrawEventArgs : CustomDrawObjectEventArgs
	{
		public RowObjectCustomDrawEventArgs(GraphicsCache cache, int rowHandle, ObjectPainter painter, ObjectInfoArgs info, AppearanceObject appearance)
			: base(cache, painter, info, appearance)
		{
			RowHandle = rowHandle;
		}
		public int RowHandle { get; private set; }
	}

	public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
	public class RowCellCustomDrawEventArgs : CustomDrawEventArgs
	{
		public RowCellCustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, int rowHandle, GridColumn column, object cellValue, string displayText)
			: base(cache, bounds, appearance)
		{
			RowHandle = rowHandle;
			Column = column;
			CellValue = cellValue;
			DisplayText = displayText;
		}
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public object CellValue { get; private set; }
		public string DisplayText { get; set; }
	}
}

namespace DevExpress.XtraGrid.Views.Grid
{
	using DevExpress.XtraGrid.Views.Base;

	public enum GridMenuType { Unknown, Column, Group, Summary, Row, User }
	public enum GridState { Normal, Editing, Sizing, ColumnDragging, ColumnDown, ColumnFilterDown, Selection, CellSelection, RowDetailSizing, IncrementalSearch, CtrlA }
	public enum GridMultiSelectMode { RowSelect, CellSelect }
	public enum RowVisibleState { Hidden, Visible, Partially }

	public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);
	public class GridMenuEventArgs : EventArgs
	{
		public GridMenuEventArgs(GridMenuType menuType, GridViewMenu menu, Point point, bool allow)
		{
			MenuType = menuType;
			Menu = menu;
			Point = point;
			Allow = allow;
		}
		public GridMenuType MenuType { get; private set; }
		public GridViewMenu Menu { get; set; }
		public Point Point { get; private set; }
		public bool Allow { get; set; }
		public ViewInfo.GridHitInfo HitInfo { get; internal set; }
	}

	public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);
	public class ColumnHeaderCustomDrawEventArgs : CustomDrawObjectEventArgs
	{
		public ColumnHeaderCustomDrawEventArgs(GraphicsCache cache, ObjectPainter painter, GridColumnInfoArgs info)
			: base(cache, painter, info, info.Appearance)
		{
		}
		public GridColumn Column { get { return Info.Column; } }
		public new GridColumnInfoArgs Info { get { return (GridColumnInfoArgs)base.Info; } }
	}

	public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);
	public class CustomRowCellEditEventArgs : EventArgs
	{
		public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem item)
		{
			RowHandle = rowHandle;
			Column = column;
			RepositoryItem = item;
		}
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public RepositoryItem RepositoryItem { get; set; }
	}

	public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);
	public class RowCellStyleEventArgs : EventArgs
	{
		public RowCellStyleEventArgs(int rowHandle, GridColumn column, AppearanceObject appearance)
		{
			RowHandle = rowHandle;
			Column = column;
			Appearance = appearance;
		}
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public AppearanceObject Appearance { get; private set; }
	}

	public delegate void CustomMasterRowEventHandler(object sender, CustomMasterRowEventArgs e);
	public class CustomMasterRowEventArgs : EventArgs
	{
		public CustomMasterRowEventArgs(int rowHandle, int relationIndex)
		{
			RowHandle = rowHandle;
			RelationIndex = relationIndex;
		}
		public int RowHandle { get; private set; }
		public int RelationIndex { get; private set; }
	}

	public delegate void MasterRowCanExpandEventHandler(object sender, MasterRowCanExpandEventArgs e);
	public class MasterRowCanExpandEventArgs : CustomMasterRowEventArgs
	{
		public MasterRowCanExpandEventArgs(int rowHandle, int relationIndex, bool allow) : base(rowHandle, relationIndex) { Allow = allow; }
		public bool Allow { get; set; }
	}
}
