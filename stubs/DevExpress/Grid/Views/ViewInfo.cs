// Stand-in for the DevExpress.XtraGrid view info and hit info types (outside library not available): the layout of
// a grid view (header, rows, cells) computed from its columns and rows, and the answer to "what is at this point".
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Drawing
{
	/// <summary>A column header: its column, bounds, caption bounds and state.</summary>
	public class GridColumnInfoArgs : StyleObjectInfoArgs
	{
		public sealed class LayoutInfo
		{
			public int StartRow { get; set; }
			public int RowCount { get; set; }
		}

		public GridColumnInfoArgs(GridColumn column)
		{
			Column = column;
			Info = new LayoutInfo { StartRow = 0, RowCount = 1 };
			Caption = column == null ? string.Empty : column.Caption;
		}

		public GridColumn Column { get; private set; }
		public LayoutInfo Info { get; private set; }
		public string Caption { get; set; }
		public Rectangle CaptionRect { get; set; }
	}

	/// <summary>What a view paints with: the graphics cache and its view info.</summary>
	public class ViewDrawArgs
	{
		public ViewDrawArgs(GraphicsCache cache, BaseViewInfo viewInfo, Rectangle bounds)
		{
			Cache = cache;
			ViewInfo = viewInfo;
			Bounds = bounds;
		}
		public GraphicsCache Cache { get; private set; }
		public Graphics Graphics { get { return Cache.Graphics; } }
		public BaseViewInfo ViewInfo { get; private set; }
		public Rectangle Bounds { get; private set; }
	}

	/// <summary>Paints a column header plainly.</summary>
	public class GridHeaderPainter : ObjectPainter
	{
		public override void DrawObject(ObjectInfoArgs e)
		{
			GridColumnInfoArgs info = e as GridColumnInfoArgs;
			if (info == null || e.Graphics == null) return;
			Color back = (e.State & ObjectState.Hot) != 0 ? ControlPaint.Light(SystemColors.Control) : SystemColors.Control;
			using (SolidBrush b = new SolidBrush(back))
				e.Graphics.FillRectangle(b, e.Bounds);
			ControlPaint.DrawBorder3D(e.Graphics, e.Bounds, (e.State & ObjectState.Pressed) != 0 ? Border3DStyle.SunkenOuter : Border3DStyle.RaisedInner);
			if (info.Column != null && info.Column.OptionsColumn.ShowCaption)
				TextRenderer.DrawText(e.Graphics, info.Caption, Control.DefaultFont, info.CaptionRect, SystemColors.ControlText,
					TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			if (info.Column != null && info.Column.SortOrder != DevExpress.Data.ColumnSortOrder.None && info.Bounds.Width > 16)
			{
				int x = info.Bounds.Right - 12, y = info.Bounds.Top + info.Bounds.Height / 2;
				Point[] arrow = info.Column.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending
					? new[] { new Point(x, y + 2), new Point(x + 8, y + 2), new Point(x + 4, y - 2) }
					: new[] { new Point(x, y - 2), new Point(x + 8, y - 2), new Point(x + 4, y + 2) };
				e.Graphics.FillPolygon(SystemBrushes.ControlDark, arrow);
			}
		}
	}

	/// <summary>Paints a group row plainly: expand box and group text.</summary>
	public class GridGroupRowPainter : ObjectPainter
	{
		public override void DrawObject(ObjectInfoArgs e)
		{
			DevExpress.XtraGrid.Views.Grid.ViewInfo.GridGroupRowInfo info = e as DevExpress.XtraGrid.Views.Grid.ViewInfo.GridGroupRowInfo;
			if (info == null || e.Graphics == null) return;
			Rectangle box = info.ButtonBounds;
			if (!box.IsEmpty)
			{
				e.Graphics.FillRectangle(SystemBrushes.Window, box);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, box);
				int cy = box.Top + box.Height / 2, cx = box.Left + box.Width / 2;
				e.Graphics.DrawLine(SystemPens.ControlText, box.Left + 2, cy, box.Right - 2, cy);
				if (!info.Expanded)
					e.Graphics.DrawLine(SystemPens.ControlText, cx, box.Top + 2, cx, box.Bottom - 2);
			}
			Rectangle text = Rectangle.FromLTRB(box.IsEmpty ? info.Bounds.Left + 4 : box.Right + 4, info.Bounds.Top, info.Bounds.Right, info.Bounds.Bottom);
			TextRenderer.DrawText(e.Graphics, info.GroupText, new Font(Control.DefaultFont, FontStyle.Bold), text, SystemColors.ControlText,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}
	}
}

namespace DevExpress.XtraGrid.Views.Base.ViewInfo
{
	public class BaseHitInfo
	{
		public BaseHitInfo() { }
		public BaseHitInfo(Point hitPoint) { HitPoint = hitPoint; }
		public Point HitPoint { get; set; }
		public BaseView View { get; set; }
	}

	/// <summary>A view's computed layout.</summary>
	public abstract class BaseViewInfo
	{
		/// <summary>Gives a graphics object for measuring when none is at hand.</summary>
		public sealed class ViewGraphicsInfo
		{
			Bitmap bitmap;
			Graphics graphics;
			public Graphics AddGraphics(Graphics g)
			{
				if (g != null) return g;
				if (graphics == null)
				{
					bitmap = new Bitmap(1, 1);
					graphics = Graphics.FromImage(bitmap);
				}
				return graphics;
			}
			/// <summary>
			/// Does nothing in this stub, so the 1×1 measuring bitmap and graphics made by
			/// AddGraphics stay alive as long as this object. In DevExpress, AddGraphics and
			/// ReleaseGraphics are called in pairs, and the graphics is freed when the last
			/// AddGraphics is matched by a ReleaseGraphics.
			/// </summary>
			public void ReleaseGraphics() { }
		}

		protected BaseViewInfo(BaseView view)
		{
			View = view;
			GInfo = new ViewGraphicsInfo();
		}
		public BaseView View { get; private set; }
		public ViewGraphicsInfo GInfo { get; private set; }
		public Rectangle Bounds { get; protected set; }
		public bool IsReady { get; protected set; }
		public virtual void Calc(Graphics g, Rectangle bounds)
		{
			Bounds = bounds;
			IsReady = true;
		}
		public virtual BaseHitInfo CalcHitInfo(Point pt) { return new BaseHitInfo(pt); }
	}
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
	public enum GridHitTest
	{
		None = 0, Column = 1, ColumnEdge = 2, ColumnButton = 3, ColumnPanel = 4, ColumnFilterButton = 5, RowIndicator = 6,
		RowGroupButton = 7, RowDetail = 8, RowCell = 9, RowEdge = 10, Row = 11, EmptyRow = 12, GroupPanelColumn = 13,
		GroupPanel = 14, FilterPanel = 15, FilterPanelCloseButton = 16, FilterPanelText = 17, VScrollBar = 18, Footer = 19,
		HScrollBar = 20, RowPreview = 21, MasterTabPageHeader = 22, CustomizationForm = 23, RowFooter = 24
	}

	public class GridHitInfo : BaseHitInfo
	{
		public GridHitInfo() { RowHandle = DevExpress.Data.DataController.InvalidRow; }
		public GridHitTest HitTest { get; set; }
		public int RowHandle { get; set; }
		public GridColumn Column { get; set; }
		public bool IsValid { get { return HitTest != GridHitTest.None; } }
		public bool InRow { get { return HitTest == GridHitTest.Row || HitTest == GridHitTest.RowCell || HitTest == GridHitTest.RowIndicator || HitTest == GridHitTest.RowGroupButton || HitTest == GridHitTest.RowEdge || HitTest == GridHitTest.RowDetail; } }
		public bool InRowCell { get { return HitTest == GridHitTest.RowCell; } }
		public bool InColumn { get { return HitTest == GridHitTest.Column || HitTest == GridHitTest.ColumnButton || HitTest == GridHitTest.ColumnFilterButton || HitTest == GridHitTest.ColumnEdge; } }
		public bool InColumnPanel { get { return InColumn || HitTest == GridHitTest.ColumnPanel; } }
		public bool InGroupPanel { get { return HitTest == GridHitTest.GroupPanel || HitTest == GridHitTest.GroupPanelColumn; } }
		public bool InGroupColumn { get { return HitTest == GridHitTest.GroupPanelColumn; } }
		public bool InFilterPanel { get { return HitTest == GridHitTest.FilterPanel || HitTest == GridHitTest.FilterPanelCloseButton || HitTest == GridHitTest.FilterPanelText; } }
		public bool InGroupRow { get { return InRow && View is GridView && ((GridView)View).IsGroupRow(RowHandle); } }
	}

	public class GridViewRects
	{
		public Rectangle Bounds { get; set; }
		public Rectangle Client { get; set; }
		public Rectangle GroupPanel { get; set; }
		public Rectangle ColumnPanel { get; set; }
		public Rectangle Rows { get; set; }
		public Rectangle FilterPanel { get; set; }
		public int IndicatorWidth { get; set; }
		public int ColumnPanelLeft { get { return ColumnPanel.Left; } }
		public int ColumnPanelWidth { get { return ColumnPanel.Width; } }
	}

	public class GridRowInfo : ObjectInfoArgs
	{
		public GridRowInfo(GridViewInfo viewInfo, int rowHandle, int level)
		{
			ViewInfo = viewInfo;
			RowHandle = rowHandle;
			Level = level;
		}
		public GridViewInfo ViewInfo { get; private set; }
		public int RowHandle { get; set; }
		public int Level { get; set; }
		public int VisibleIndex { get; set; }
		public bool IsGroupRow { get; protected set; }
		public int RowLineHeight { get { return ViewInfo == null ? 20 : ViewInfo.RowHeight; } }
		public AppearanceObject Appearance { get; set; }
		public Rectangle IndicatorRect { get; set; }
		public Rectangle DataBounds { get; set; }
	}

	public class GridDataRowInfo : GridRowInfo
	{
		public GridDataRowInfo(GridViewInfo viewInfo, int rowHandle, int level) : base(viewInfo, rowHandle, level)
		{
			Cells = new List<GridCellInfo>();
			if (viewInfo != null)
			{
				GridRowInfo shown = viewInfo.RowsInfo.Find(r => r.RowHandle == rowHandle);
				Bounds = shown != null ? shown.Bounds : new Rectangle(viewInfo.ViewRects.Rows.Left, viewInfo.ViewRects.Rows.Top, viewInfo.ViewRects.Rows.Width, viewInfo.RowHeight);
			}
		}
		public List<GridCellInfo> Cells { get; private set; }
	}

	public class GridGroupRowInfo : GridRowInfo
	{
		public GridGroupRowInfo(GridViewInfo viewInfo, int rowHandle, int level) : base(viewInfo, rowHandle, level) { IsGroupRow = true; }
		public string GroupText { get; set; }
		public object EditValue { get; set; }
		public GridColumn Column { get; set; }
		public bool Expanded { get; set; }
		public Rectangle ButtonBounds { get; set; }
	}

	public class GridCellInfo
	{
		public GridCellInfo() { }
		public GridCellInfo(GridColumnInfoArgs columnInfo, GridDataRowInfo rowInfo, Rectangle bounds)
		{
			ColumnInfo = columnInfo;
			RowInfo = rowInfo;
			Bounds = bounds;
		}
		public GridColumnInfoArgs ColumnInfo { get; set; }
		public GridDataRowInfo RowInfo { get; set; }
		public GridColumn Column { get { return ColumnInfo == null ? null : ColumnInfo.Column; } }
		public int RowHandle { get { return RowInfo == null ? DevExpress.Data.DataController.InvalidRow : RowInfo.RowHandle; } }
		public Rectangle Bounds { get; set; }
		public Rectangle CellValueRect { get; set; }
		public AppearanceObject Appearance { get; set; }
		public BaseEditViewInfo ViewInfo { get; set; }
		public RepositoryItem Editor { get; set; }
		public ObjectState State { get; set; }
	}

	public class GridColumnsInfo : List<GridColumnInfoArgs>
	{
		public GridColumnInfoArgs this[GridColumn column] { get { return Find(c => c.Column == column); } }
	}

	/// <summary>Layout of a GridView: group panel, column headers, visible rows and their cells.</summary>
	public class GridViewInfo : BaseViewInfo
	{
		public const int LevelIndent = 16;
		public const int DefaultIndicatorWidth = 14;

		public GridViewInfo(GridView view) : base(view)
		{
			ViewRects = new GridViewRects();
			ColumnsInfo = new GridColumnsInfo();
			RowsInfo = new List<GridRowInfo>();
			Font font = Control.DefaultFont;
			RowHeight = font.Height + 6;
			ColumnRowHeight = font.Height + 8;
		}

		public new GridView View { get { return (GridView)base.View; } }
		public GridViewRects ViewRects { get; private set; }
		public GridColumnsInfo ColumnsInfo { get; private set; }
		public List<GridRowInfo> RowsInfo { get; private set; }
		public int RowHeight { get; set; }
		public int ColumnRowHeight { get; set; }
		public int LevelIndentWidth { get { return View.GroupCount * LevelIndent; } }
		/// <summary>Number of whole rows that fit the rows area.</summary>
		public int VisibleRowCapacity { get { return RowHeight <= 0 ? 0 : Math.Max(1, ViewRects.Rows.Height / RowHeight); } }

		public override void Calc(Graphics g, Rectangle bounds)
		{
			base.Calc(g, bounds);
			GridView view = View;
			ViewRects.Bounds = bounds;
			ViewRects.Client = bounds;
			ViewRects.IndicatorWidth = view.OptionsView.ShowIndicator ? DefaultIndicatorWidth : 0;
			int top = bounds.Top;
			ViewRects.GroupPanel = view.OptionsView.ShowGroupPanel ? new Rectangle(bounds.Left, top, bounds.Width, ColumnRowHeight + 8) : Rectangle.Empty;
			top += ViewRects.GroupPanel.Height;
			int headerHeight = view.OptionsView.ShowColumnHeaders ? ColumnRowHeight : 0;
			ViewRects.ColumnPanel = new Rectangle(bounds.Left + ViewRects.IndicatorWidth, top, Math.Max(0, bounds.Width - ViewRects.IndicatorWidth), headerHeight);
			top += headerHeight;
			ViewRects.Rows = new Rectangle(bounds.Left, top, bounds.Width, Math.Max(0, bounds.Bottom - top));
			CalcColumns();
			CalcRows();
		}

		/// <summary>
		/// Ignores masterControllerRow and returns a fixed size. The width is the view width minus
		/// one level indent, but at least 100. The height is six data rows plus one header row. For
		/// example, a 400-pixel-wide view with RowHeight 19 and ColumnRowHeight 21 gives 384×135.
		/// DevExpress instead sizes the detail area from the detail view of that master row.
		/// </summary>
		public Size CalcDetailRowSize(int masterControllerRow)
		{
			return new Size(Math.Max(ViewRects.Bounds.Width - LevelIndent, 100), RowHeight * 6 + ColumnRowHeight);
		}

		void CalcColumns()
		{
			ColumnsInfo.Clear();
			GridView view = View;
			int available = ViewRects.ColumnPanel.Width - LevelIndentWidth;
			List<GridColumn> columns = new List<GridColumn>();
			foreach (GridColumn c in view.VisibleColumns)
				columns.Add(c);
			Dictionary<GridColumn, int> widths = new Dictionary<GridColumn, int>();
			foreach (GridColumn c in columns)
				widths[c] = c.width;
			if (view.OptionsView.ColumnAutoWidth && available > 0 && columns.Count > 0)
			{
				int fixedSum = 0, flexSum = 0;
				foreach (GridColumn c in columns)
					if (c.OptionsColumn.FixedWidth) fixedSum += c.width; else flexSum += c.width;
				int flexAvailable = available - fixedSum;
				if (flexSum > 0 && flexAvailable > 0)
				{
					int used = 0;
					GridColumn last = null;
					foreach (GridColumn c in columns)
						if (!c.OptionsColumn.FixedWidth)
						{
							widths[c] = Math.Max(c.MinWidth, c.width * flexAvailable / flexSum);
							used += widths[c];
							last = c;
						}
					if (last != null) widths[last] = Math.Max(last.MinWidth, widths[last] + flexAvailable - used);
				}
			}
			int x = ViewRects.ColumnPanel.Left + LevelIndentWidth - view.LeftCoord;
			foreach (GridColumn c in columns)
			{
				GridColumnInfoArgs info = new GridColumnInfoArgs(c);
				info.Bounds = new Rectangle(x, ViewRects.ColumnPanel.Top, widths[c], ColumnRowHeight);
				info.CaptionRect = Rectangle.FromLTRB(info.Bounds.Left + 4, info.Bounds.Top, info.Bounds.Right - (c.SortOrder != DevExpress.Data.ColumnSortOrder.None ? 14 : 2), info.Bounds.Bottom);
				info.Appearance = c.AppearanceHeader;
				ColumnsInfo.Add(info);
				x += widths[c];
			}
		}

		void CalcRows()
		{
			RowsInfo.Clear();
			GridView view = View;
			int y = ViewRects.Rows.Top;
			for (int index = view.TopRowIndex; index < view.RowCount && y < ViewRects.Rows.Bottom; index++)
			{
				int handle = view.GetVisibleRowHandle(index);
				GridRowInfo row = CreateRowInfo(handle, index, y);
				RowsInfo.Add(row);
				y = row.Bounds.Bottom;
			}
		}

		GridRowInfo CreateRowInfo(int handle, int visibleIndex, int y)
		{
			GridView view = View;
			int level = view.GetRowLevel(handle);
			Rectangle bounds = new Rectangle(ViewRects.Bounds.Left, y, ViewRects.Bounds.Width, RowHeight);
			Rectangle indicator = new Rectangle(bounds.Left, y, ViewRects.IndicatorWidth, RowHeight);
			int dataLeft = ViewRects.ColumnPanel.Left + level * LevelIndent;
			if (view.IsGroupRow(handle))
			{
				GridGroupRowInfo g = new GridGroupRowInfo(this, handle, level);
				g.Bounds = Rectangle.FromLTRB(dataLeft, y, bounds.Right, y + RowHeight);
				g.IndicatorRect = indicator;
				g.VisibleIndex = visibleIndex;
				g.Expanded = view.GetRowExpanded(handle);
				g.Column = view.GetGroupRowColumn(handle);
				g.EditValue = view.GetGroupRowValue(handle);
				g.GroupText = view.GetGroupRowDisplayText(handle);
				g.ButtonBounds = new Rectangle(dataLeft + 3, y + (RowHeight - 9) / 2, 9, 9);
				g.DataBounds = g.Bounds;
				return g;
			}
			GridDataRowInfo row = new GridDataRowInfo(this, handle, level);
			row.Bounds = bounds;
			row.IndicatorRect = indicator;
			row.VisibleIndex = visibleIndex;
			row.DataBounds = Rectangle.FromLTRB(ViewRects.ColumnPanel.Left + LevelIndentWidth, y, bounds.Right, y + RowHeight);
			foreach (GridColumnInfoArgs column in ColumnsInfo)
			{
				Rectangle cellBounds = new Rectangle(column.Bounds.Left, y, column.Bounds.Width, RowHeight);
				GridCellInfo cell = new GridCellInfo(column, row, cellBounds);
				cell.CellValueRect = Rectangle.Inflate(cellBounds, -2, -1);
				row.Cells.Add(cell);
			}
			return row;
		}

		public GridRowInfo GetGridRowInfo(int rowHandle) { return RowsInfo.Find(r => r.RowHandle == rowHandle); }

		/// <summary>The cell of a shown row by row handle and column index in Columns.</summary>
		public GridCellInfo GetGridCellInfo(int rowHandle, int columnIndex)
		{
			GridColumn column = View.Columns[columnIndex];
			return column == null ? null : GetGridCellInfo(rowHandle, column);
		}

		public GridCellInfo GetGridCellInfo(int rowHandle, GridColumn column)
		{
			GridDataRowInfo row = GetGridRowInfo(rowHandle) as GridDataRowInfo;
			return row == null ? null : row.Cells.Find(c => c.Column == column);
		}

		public void CreateCellEditViewInfo(GridCellInfo cell, bool calc)
		{
			RepositoryItem item = View.GetRowCellRepositoryItem(cell.RowHandle, cell.Column);
			cell.Editor = item;
			if (item == null) return;
			cell.ViewInfo = item.CreateViewInfo();
			if (calc)
				CalcRowCellDrawInfoCore(cell.RowInfo, cell.ColumnInfo, cell, null, false);
		}

		public void CalcRowCellDrawInfoCore(GridDataRowInfo ri, GridColumnInfoArgs ci, GridCellInfo cell, GridColumnInfoArgs nextColumn, bool calcEditInfo)
		{
			if (cell.Bounds.IsEmpty && ri != null && ci != null)
				cell.Bounds = new Rectangle(ci.Bounds.Left, ri.Bounds.Top, ci.Bounds.Width, ri.RowLineHeight);
			cell.CellValueRect = Rectangle.Inflate(cell.Bounds, -2, -1);
			if (cell.ViewInfo != null)
			{
				cell.ViewInfo.Bounds = cell.Bounds;
				if (cell.Column != null && View.IsDataRow(cell.RowHandle))
				{
					object value = View.GetRowCellValue(cell.RowHandle, cell.Column);
					cell.ViewInfo.EditValue = value;
					cell.ViewInfo.SetDisplayText(View.GetRowCellDisplayText(cell.RowHandle, cell.Column));
				}
			}
		}

		public void RecalcColumnWidthes()
		{
			if (IsReady) Calc(null, Bounds);
		}

		/// <summary>Left edge of a column relative to the column panel.</summary>
		public int GetColumnLeftCoord(GridColumn column)
		{
			GridColumnInfoArgs info = ColumnsInfo[column];
			return info == null ? 0 : info.Bounds.Left - ViewRects.ColumnPanel.Left;
		}

		public GridColumn GetNearestColumn(Point pt)
		{
			GridColumnInfoArgs best = null;
			foreach (GridColumnInfoArgs info in ColumnsInfo)
			{
				if (pt.X >= info.Bounds.Left && pt.X < info.Bounds.Right) return info.Column;
				if (best == null || Math.Abs(info.Bounds.Left - pt.X) < Math.Abs(best.Bounds.Left - pt.X)) best = info;
			}
			return best == null ? null : best.Column;
		}

		public GridColumnInfoArgs CalcColumnHitInfo(Point pt, GridColumnsInfo columns)
		{
			foreach (GridColumnInfoArgs info in columns)
				if (pt.X >= info.Bounds.Left && pt.X < info.Bounds.Right)
					return info;
			return new GridColumnInfoArgs(null);
		}

		public override BaseHitInfo CalcHitInfo(Point pt) { return CalcGridHitInfo(pt); }

		public GridHitInfo CalcGridHitInfo(Point pt)
		{
			GridHitInfo hi = new GridHitInfo();
			hi.HitPoint = pt;
			hi.View = View;
			if (!IsReady || !ViewRects.Bounds.Contains(pt)) return hi;
			if (ViewRects.GroupPanel.Contains(pt))
			{
				hi.HitTest = GridHitTest.GroupPanel;
				return hi;
			}
			if (pt.Y >= ViewRects.ColumnPanel.Top && pt.Y < ViewRects.ColumnPanel.Bottom)
			{
				hi.HitTest = GridHitTest.ColumnPanel;
				foreach (GridColumnInfoArgs info in ColumnsInfo)
					if (pt.X >= info.Bounds.Left && pt.X < info.Bounds.Right)
					{
						hi.Column = info.Column;
						hi.HitTest = pt.X >= info.Bounds.Right - 3 ? GridHitTest.ColumnEdge : GridHitTest.Column;
					}
				return hi;
			}
			foreach (GridRowInfo row in RowsInfo)
			{
				if (pt.Y < row.Bounds.Top || pt.Y >= row.Bounds.Bottom) continue;
				hi.RowHandle = row.RowHandle;
				if (row.IndicatorRect.Width > 0 && row.IndicatorRect.Contains(pt))
				{
					hi.HitTest = GridHitTest.RowIndicator;
					return hi;
				}
				GridGroupRowInfo group = row as GridGroupRowInfo;
				if (group != null)
				{
					hi.HitTest = Rectangle.Inflate(group.ButtonBounds, 2, 2).Contains(pt) ? GridHitTest.RowGroupButton : GridHitTest.Row;
					hi.Column = GetNearestColumn(pt);
					return hi;
				}
				hi.HitTest = GridHitTest.Row;
				foreach (GridCellInfo cell in ((GridDataRowInfo)row).Cells)
					if (cell.Bounds.Contains(pt))
					{
						hi.Column = cell.Column;
						hi.HitTest = GridHitTest.RowCell;
					}
				return hi;
			}
			if (ViewRects.Rows.Contains(pt))
				hi.HitTest = GridHitTest.EmptyRow;
			return hi;
		}
	}
}
