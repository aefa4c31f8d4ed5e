// Stand-in for DevExpress.XtraGrid.Views.Grid.GridView (outside library not available): a table view painted plainly
// on the grid control (headers, group rows, cells, focus and selection), with group rows, master-detail rows from
// DataTable relations, cell selection, column menus and clipboard copy.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.Handler;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid.Handler;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
	public class GridOptionsView : ColumnViewOptionsView
	{
		public GridOptionsView()
		{
			ShowGroupPanel = ShowIndicator = ShowColumnHeaders = ShowVertLines = ShowHorzLines = ColumnAutoWidth = true;
		}
		public bool ShowGroupPanel { get; set; }
		public bool ShowIndicator { get; set; }
		public bool ShowColumnHeaders { get; set; }
		public bool ShowVertLines { get; set; }
		public bool ShowHorzLines { get; set; }
		public bool ColumnAutoWidth { get; set; }
		public bool RowAutoHeight { get; set; }
	}

	public class GridOptionsSelection : ColumnViewOptionsSelection
	{
		public GridOptionsSelection() { EnableAppearanceFocusedCell = EnableAppearanceHideSelection = UseIndicatorForSelection = true; }
		public GridMultiSelectMode MultiSelectMode { get; set; }
		public bool InvertSelection { get; set; }
		public bool EnableAppearanceFocusedCell { get; set; }
		public bool EnableAppearanceHideSelection { get; set; }
		public bool UseIndicatorForSelection { get; set; }
	}

	public class GridOptionsCustomization
	{
		public GridOptionsCustomization() { AllowColumnMoving = AllowFilter = AllowGroup = AllowSort = AllowColumnResizing = true; }
		public bool AllowColumnMoving { get; set; }
		public bool AllowFilter { get; set; }
		public bool AllowGroup { get; set; }
		public bool AllowSort { get; set; }
		public bool AllowColumnResizing { get; set; }
	}

	public class GridOptionsNavigation
	{
		public GridOptionsNavigation() { UseTabKey = true; }
		public bool UseTabKey { get; set; }
	}

	/// <summary>The view's appearances (plain: only colors are used).</summary>
	public class GridViewAppearances
	{
		public GridViewAppearances()
		{
			Row = new AppearanceObject();
			FocusedRow = new AppearanceObject();
			FocusedCell = new AppearanceObject();
			GroupRow = new AppearanceObject();
		}
		public AppearanceObject Row { get; private set; }
		public AppearanceObject FocusedRow { get; private set; }
		public AppearanceObject FocusedCell { get; private set; }
		public AppearanceObject GroupRow { get; private set; }
	}

	/// <summary>The views a grid control holds.</summary>
	public class ViewRepository
	{
		readonly GridView owner;
		internal ViewRepository(GridView owner) { this.owner = owner; }
		public ViewCollection Views { get { return owner.GridControl == null ? new ViewCollection(null) : owner.GridControl.ViewCollection; } }
	}

	public class GridView : ColumnView
	{
		// The layout of the view; also read by name through reflection.
		private GridViewInfo fViewInfo;
		readonly HashSet<GridCell> selectedCells = new HashSet<GridCell>();
		readonly Dictionary<int, BaseView> details = new Dictionary<int, BaseView>();
		readonly GridHeaderPainter headerPainter = new GridHeaderPainter();
		readonly GridGroupRowPainter groupPainter = new GridGroupRowPainter();
		int topRowIndex;
		GridState state = GridState.Normal;
		int selectionAnchor = DataController.InvalidRow;
		GridViewMenu lastMenu;

		public GridView()
		{
			fViewInfo = new GridViewInfo(this);
			OptionsCustomization = new GridOptionsCustomization();
			OptionsNavigation = new GridOptionsNavigation();
			Appearance = new GridViewAppearances();
			PaintAppearance = new GridViewAppearances();
			ViewRepository = new ViewRepository(this);
			BestFitMaxRowCount = -1;
		}

		protected override ColumnViewOptionsSelection CreateOptionsSelection() { return new GridOptionsSelection(); }
		protected override ColumnViewOptionsView CreateOptionsView() { return new GridOptionsView(); }

		#region Options and appearance
		public new GridOptionsView OptionsView { get { return (GridOptionsView)OptionsViewCore; } }
		public new GridOptionsSelection OptionsSelection { get { return (GridOptionsSelection)OptionsSelectionCore; } }
		public GridOptionsCustomization OptionsCustomization { get; private set; }
		public GridOptionsNavigation OptionsNavigation { get; private set; }
		public GridViewAppearances Appearance { get; private set; }
		public GridViewAppearances PaintAppearance { get; private set; }
		public ViewRepository ViewRepository { get; private set; }
		public GridState State { get { return IsEditing ? GridState.Editing : state; } }
		public bool IsDefaultState { get { return State == GridState.Normal; } }
		protected internal void SetState(GridState value) { state = value; }

		protected internal new GridViewInfo ViewInfo { get { return fViewInfo; } }
		protected internal override BaseViewInfo ViewInfoCore { get { return fViewInfo; } }
		protected internal override bool CanSynchronized { get { return GridControl != null && !IsDetailView; } }
		protected internal virtual bool CanShowHint { get { return true; } }
		protected override BaseViewHandler CreateHandler() { return new GridHandler(this); }
		#endregion

		#region Events
		public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader;
		public event RowObjectCustomDrawEventHandler CustomDrawGroupRow;
		public event RowCellCustomDrawEventHandler CustomDrawCell;
		public event CustomRowCellEditEventHandler CustomRowCellEdit;
		public event RowCellStyleEventHandler RowCellStyle;
		public event GridMenuEventHandler ShowGridMenu;
		public event CustomMasterRowEventHandler MasterRowExpanded;
		public event MasterRowCanExpandEventHandler MasterRowCollapsing;
		#endregion

		#region Groups
		public override bool IsGroupRow(int rowHandle) { return DataController.IsGroupRowHandle(rowHandle); }

		public int GetRowLevel(int rowHandle)
		{
			GroupRowInfo g = DataController.GroupInfo.GetGroupRowInfoByHandle(rowHandle);
			if (g != null && rowHandle < 0) return g.Level;
			return DataController.GroupedColumnCount;
		}

		public int GetChildRowCount(int rowHandle)
		{
			GroupRowInfo g = rowHandle < 0 ? DataController.GroupInfo.GetGroupRowInfoByHandle(rowHandle) : null;
			if (g == null) return 0;
			return g.Children.Count > 0 ? g.Children.Count : g.ChildControllerRowCount;
		}

		public int GetChildRowHandle(int rowHandle, int childIndex)
		{
			GroupRowInfo g = rowHandle < 0 ? DataController.GroupInfo.GetGroupRowInfoByHandle(rowHandle) : null;
			if (g == null || childIndex < 0) return DataController.InvalidRow;
			if (g.Children.Count > 0)
				return childIndex < g.Children.Count ? g.Children[childIndex].Handle : DataController.InvalidRow;
			return childIndex < g.ChildControllerRowCount ? g.ChildControllerRow + childIndex : DataController.InvalidRow;
		}

		public int GetParentRowHandle(int rowHandle)
		{
			GroupRowInfo g = rowHandle < 0 ? DataController.GroupInfo.GetGroupRowInfoByHandle(rowHandle) : null;
			if (g != null) return g.ParentGroup == null ? DataController.InvalidRow : g.ParentGroup.Handle;
			GroupRowInfo parent = DataController.GetParentGroupRow(rowHandle);
			return parent == null ? DataController.InvalidRow : parent.Handle;
		}

		public int GetDataRowHandleByGroupRowHandle(int groupRowHandle)
		{
			GroupRowInfo g = DataController.GroupInfo.GetGroupRowInfoByHandle(groupRowHandle);
			return g == null ? DataController.InvalidRow : g.ChildControllerRow;
		}

		public bool GetRowExpanded(int rowHandle)
		{
			GroupRowInfo g = rowHandle < 0 ? DataController.GroupInfo.GetGroupRowInfoByHandle(rowHandle) : null;
			return g != null && g.Expanded;
		}

		public void SetRowExpanded(int rowHandle, bool expanded) { SetRowExpanded(rowHandle, expanded, false); }

		public void SetRowExpanded(int rowHandle, bool expanded, bool recursive)
		{
			if (!IsGroupRow(rowHandle) || (GetRowExpanded(rowHandle) == expanded && !recursive)) return;
			DataController.ChangeExpanded(rowHandle, expanded, recursive);
			LayoutChanged();
		}

		public void ExpandAllGroups()
		{
			DataController.ExpandAll(true);
			LayoutChanged();
		}

		public void CollapseAllGroups()
		{
			DataController.ExpandAll(false);
			LayoutChanged();
		}

		internal GridColumn GetGroupRowColumn(int rowHandle)
		{
			GroupRowInfo g = DataController.GroupInfo.GetGroupRowInfoByHandle(rowHandle);
			if (g == null) return null;
			foreach (GridColumn c in Columns)
				if (c.ColumnHandle == g.ColumnIndex) return c;
			return null;
		}

		internal object GetGroupRowValue(int rowHandle)
		{
			GroupRowInfo g = DataController.GroupInfo.GetGroupRowInfoByHandle(rowHandle);
			return g == null ? null : g.GroupValue;
		}

		public string GetGroupRowDisplayText(int rowHandle)
		{
			GroupRowInfo g = DataController.GroupInfo.GetGroupRowInfoByHandle(rowHandle);
			GridColumn column = GetGroupRowColumn(rowHandle);
			if (g == null || column == null) return string.Empty;
			string value = GetColumnDisplayText(DataController.GetListSourceRowIndex(g.ChildControllerRow), column, g.GroupValue);
			return column.Caption + ": " + value;
		}
		#endregion

		#region Master-detail
		IList<DataRelation> GetRelations(int rowHandle)
		{
			DataRowView row = GetRow(rowHandle) as DataRowView;
			List<DataRelation> result = new List<DataRelation>();
			if (row != null)
				foreach (DataRelation r in row.Row.Table.ChildRelations)
					result.Add(r);
			return result;
		}

		public int GetRelationCount(int rowHandle) { return IsDataRow(rowHandle) ? GetRelations(rowHandle).Count : 0; }
		public bool IsMasterRow(int rowHandle) { return GetRelationCount(rowHandle) > 0; }

		public bool IsMasterRowEmpty(int rowHandle)
		{
			DataRowView row = GetRow(rowHandle) as DataRowView;
			if (row == null) return true;
			foreach (DataRelation r in GetRelations(rowHandle))
				if (row.Row.GetChildRows(r).Length > 0) return false;
			return true;
		}

		public bool CanExpandMasterRow(int rowHandle) { return IsMasterRow(rowHandle) && !IsMasterRowEmpty(rowHandle); }

		public bool GetMasterRowExpanded(int rowHandle) { return details.ContainsKey(DataController.GetListSourceRowIndex(rowHandle)); }

		public void SetMasterRowExpanded(int rowHandle, bool expanded) { SetMasterRowExpanded(rowHandle, 0, expanded); }

		public void SetMasterRowExpanded(int rowHandle, int relationIndex, bool expanded)
		{
			if (!IsMasterRow(rowHandle) || GetMasterRowExpanded(rowHandle) == expanded) return;
			int key = DataController.GetListSourceRowIndex(rowHandle);
			if (expanded)
			{
				IList<DataRelation> relations = GetRelations(rowHandle);
				if (relationIndex < 0 || relationIndex >= relations.Count) return;
				ColumnView detail = (ColumnView)CreateInstance();
				detail.ParentInfo = new ViewParentInfo(this, new MasterRowInfo(rowHandle, relationIndex));
				detail.SourceRowHandle = rowHandle;
				if (detail.GridControl != GridControl) detail.SetGridControl(GridControl);
				detail.SetDataSource(((DataRowView)GetRow(rowHandle)).CreateChildView(relations[relationIndex]), string.Empty);
				if (detail.Columns.Count == 0) detail.PopulateColumns();
				details[key] = detail;
				if (GridControl != null) GridControl.OnDetailViewCreated(detail);
				if (MasterRowExpanded != null) MasterRowExpanded(this, new CustomMasterRowEventArgs(rowHandle, relationIndex));
			}
			else
			{
				MasterRowCanExpandEventArgs can = new MasterRowCanExpandEventArgs(rowHandle, relationIndex, true);
				if (MasterRowCollapsing != null) MasterRowCollapsing(this, can);
				if (!can.Allow) return;
				BaseView detail = details[key];
				details.Remove(key);
				if (GridControl != null) GridControl.OnDetailViewRemoved(detail);
				detail.Dispose();
			}
			LayoutChanged();
		}

		public BaseView GetDetailView(int rowHandle, int relationIndex)
		{
			BaseView detail;
			if (!details.TryGetValue(DataController.GetListSourceRowIndex(rowHandle), out detail)) return null;
			return detail.ParentInfo.MasterRow.RelationIndex == relationIndex ? detail : null;
		}

		protected internal override BaseView CreateInstance()
		{
			GridView view = (GridView)base.CreateInstance();
			view.SetGridControl(GridControl);
			return view;
		}
		#endregion

		#region Selection
		public bool IsCellSelect { get { return OptionsSelection.MultiSelect && OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect; } }

		public void SelectCell(int rowHandle, GridColumn column)
		{
			if (!IsCellSelect)
			{
				SelectRow(rowHandle);
				return;
			}
			if (!IsValidRowHandle(rowHandle)) return;
			selectedCells.Add(new GridCell(rowHandle, column));
			DataController.Selection.SetSelected(rowHandle, true);
		}

		public void UnselectCell(int rowHandle, GridColumn column)
		{
			selectedCells.Remove(new GridCell(rowHandle, column));
			bool any = false;
			foreach (GridCell c in selectedCells)
				if (c.RowHandle == rowHandle) { any = true; break; }
			if (!any) DataController.Selection.SetSelected(rowHandle, false);
		}

		public bool IsCellSelected(int rowHandle, GridColumn column)
		{
			if (!IsCellSelect) return IsRowSelected(rowHandle);
			return selectedCells.Contains(new GridCell(rowHandle, column));
		}

		public override void ClearSelection()
		{
			selectedCells.Clear();
			base.ClearSelection();
		}

		public override void SelectAll()
		{
			if (IsCellSelect)
				for (int i = 0; i < RowCount; i++)
					foreach (GridColumn c in VisibleColumns)
						selectedCells.Add(new GridCell(GetVisibleRowHandle(i), c));
			base.SelectAll();
		}

		/// <summary>Selects the focused cell (or row) in addition to the current selection.</summary>
		public void SelectFocusedCell()
		{
			if (IsCellSelect) SelectCell(FocusedRowHandle, FocusedColumn);
			else SelectRow(FocusedRowHandle);
		}

		/// <summary>Updates the selection after the focus moved: Shift extends it, Control toggles, otherwise it is reset.</summary>
		protected internal virtual void SelectFocusedCellCore(KeyEventArgs e)
		{
			if (!OptionsSelection.MultiSelect) return;
			Keys modifiers = e == null ? Control.ModifierKeys : e.Modifiers;
			int row = FocusedRowHandle;
			if ((modifiers & Keys.Shift) != 0 && selectionAnchor != DataController.InvalidRow)
			{
				ClearSelection();
				SelectRange(selectionAnchor, row);
				return;
			}
			selectionAnchor = row;
			if ((modifiers & Keys.Control) != 0)
			{
				bool selected = IsCellSelect ? IsCellSelected(row, FocusedColumn) : IsRowSelected(row);
				if (selected)
				{
					if (IsCellSelect) UnselectCell(row, FocusedColumn);
					else UnselectRow(row);
				}
				else SelectFocusedCell();
				return;
			}
			ClearSelection();
			SelectFocusedCell();
		}
		#endregion

		#region Layout
		public int TopRowIndex
		{
			get { return topRowIndex; }
			set
			{
				int max = Math.Max(0, RowCount - (fViewInfo.IsReady ? fViewInfo.VisibleRowCapacity : 1));
				int v = Math.Max(0, Math.Min(max, value));
				if (v == topRowIndex) return;
				topRowIndex = v;
				LayoutChanged();
			}
		}

		/// <summary>
		/// LeftCoord only stores the value in this stub, unlike DevExpress, where setting it
		/// scrolls the view horizontally.
		/// </summary>
		public int LeftCoord { get; set; }

		public override void MakeRowVisible(int rowHandle)
		{
			int index = GetVisibleIndex(rowHandle);
			if (index < 0) return;
			int capacity = fViewInfo.IsReady ? fViewInfo.VisibleRowCapacity : 1;
			if (index < topRowIndex) TopRowIndex = index;
			else if (index >= topRowIndex + capacity) TopRowIndex = index - capacity + 1;
		}

		public RowVisibleState IsRowVisible(int rowHandle)
		{
			GridRowInfo row = fViewInfo.GetGridRowInfo(rowHandle);
			if (row == null) return RowVisibleState.Hidden;
			return row.Bounds.Bottom <= fViewInfo.ViewRects.Rows.Bottom ? RowVisibleState.Visible : RowVisibleState.Partially;
		}

		public override void LayoutChanged()
		{
			if (GridControl != null && !IsLockUpdate && fViewInfo.IsReady)
				fViewInfo.Calc(null, fViewInfo.Bounds);
			base.LayoutChanged();
		}

		protected internal override int GetColumnVisibleWidth(GridColumn column)
		{
			GridColumnInfoArgs info = fViewInfo.ColumnsInfo[column];
			return info == null ? column.width : info.Bounds.Width;
		}

		protected internal virtual bool CanResizeColumn(GridColumn column)
		{
			return column != null && column.OptionsColumn.AllowSize && !column.OptionsColumn.FixedWidth && OptionsCustomization.AllowColumnResizing;
		}

		protected internal virtual int GetColumnMinWidth(GridColumn column) { return column.MinWidth; }
		protected internal virtual int GetColumnMaxWidth(GridColumn column) { return column.MaxWidth; }
		protected internal virtual int GetColumnIndent(GridColumn column) { return column != null && column.VisibleIndex == 0 ? fViewInfo.LevelIndentWidth : 0; }

		public override int CalcColumnBestWidth(GridColumn column) { return base.CalcColumnBestWidth(column); }

		public override void BestFitColumns()
		{
			BeginUpdate();
			try
			{
				foreach (GridColumn c in VisibleColumns.ToArray())
					if (CanResizeColumn(c))
						c.width = Math.Max(GetColumnMinWidth(c), CalcColumnBestWidth(c));
			}
			finally
			{
				EndUpdate();
			}
		}

		public new GridHitInfo CalcHitInfo(Point pt)
		{
			if (!fViewInfo.IsReady && GridControl != null && GridControl.MainView == this)
				fViewInfo.Calc(null, GridControl.GetViewBounds());
			return fViewInfo.CalcGridHitInfo(pt);
		}

		public GridHitInfo CalcHitInfo(int x, int y) { return CalcHitInfo(new Point(x, y)); }
		protected override BaseHitInfo CalcHitInfoCore(Point pt) { return CalcHitInfo(pt); }

		protected internal override Rectangle GetCellEditorBounds(int rowHandle, GridColumn column)
		{
			MakeRowVisible(rowHandle);
			if (fViewInfo.IsReady) fViewInfo.Calc(null, fViewInfo.Bounds);
			GridCellInfo cell = fViewInfo.GetGridCellInfo(rowHandle, column);
			return cell == null ? Rectangle.Empty : Rectangle.Intersect(cell.Bounds, fViewInfo.ViewRects.Rows);
		}

		protected internal override RepositoryItem GetRowCellRepositoryItem(int rowHandle, GridColumn column)
		{
			RepositoryItem item = base.GetRowCellRepositoryItem(rowHandle, column);
			if (CustomRowCellEdit != null && column != null)
			{
				CustomRowCellEditEventArgs e = new CustomRowCellEditEventArgs(rowHandle, column, item);
				CustomRowCellEdit(this, e);
				item = e.RepositoryItem;
			}
			return item;
		}

		/// <summary>
		/// InvalidateRow, InvalidateRowCell and InvalidateColumnHeader ignore their arguments and
		/// repaint the whole view in this stub, unlike DevExpress, which invalidates only the area
		/// of that row, cell or header.
		/// </summary>
		public void InvalidateRow(int rowHandle) { Invalidate(); }
		public void InvalidateRowCell(int rowHandle, GridColumn column) { Invalidate(); }
		public void InvalidateColumnHeader(GridColumn column) { Invalidate(); }
		#endregion

		#region Sorting by mouse, menus, customization
		protected internal virtual void DoMouseSortColumn(GridColumn column, Keys key)
		{
			if (!CanSortColumn(column) || !OptionsCustomization.AllowSort || !UpdateCurrentRow()) return;
			ColumnSortOrder order = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
			BeginDataUpdate();
			try
			{
				if (key != Keys.Shift && key != Keys.Control && column.GroupIndex < 0)
					ClearSorting();
				OnBeforeMouseSortColumn();
				column.SortOrder = key == Keys.Control ? ColumnSortOrder.None : order;
			}
			finally
			{
				EndDataUpdateCore(true);
			}
		}

		protected internal void RaiseShowGridMenu(GridMenuEventArgs e)
		{
			if (ShowGridMenu != null) ShowGridMenu(this, e);
		}

		/// <summary>Shows the grid's own menu unless a handler disallowed it.</summary>
		protected internal virtual void DoShowGridMenu(GridMenuEventArgs e)
		{
			RaiseShowGridMenu(e);
			if (e.Allow && e.Menu != null && e.Menu.Items.Count > 0 && GridControl != null)
				e.Menu.ShowPopup(GridControl, e.Point);
		}

		/// <summary>Builds and shows the column menu for a hit at a point.</summary>
		protected internal void ShowColumnMenu(GridHitInfo hit)
		{
			if (hit.Column == null && hit.HitTest != GridHitTest.ColumnPanel && !hit.InGroupPanel) return;
			lastMenu = new GridViewColumnMenu(this, hit.Column);
			GridMenuEventArgs e = new GridMenuEventArgs(hit.InGroupPanel ? GridMenuType.Group : GridMenuType.Column, lastMenu, hit.HitPoint, true);
			e.HitInfo = hit;
			DoShowGridMenu(e);
		}

		/// <summary>
		/// showPoint is ignored here and a modal dialog is shown, unlike DevExpress, which opens
		/// its non-modal Customization Form near the given point.
		/// </summary>
		public virtual void ColumnsCustomization(Point showPoint)
		{
			using (Form form = new ColumnCustomizationForm(this))
				form.ShowDialog(GridControl);
		}

		protected virtual void GetHeadersText(StringBuilder sb)
		{
			List<string> captions = new List<string>();
			foreach (GridColumn c in VisibleColumns)
				captions.Add(c.Caption);
			sb.Append(string.Join("\t", captions.ToArray()));
			sb.Append(Environment.NewLine);
		}

		/// <summary>Copies the selected rows' display texts, tab separated, to the clipboard.</summary>
		public void CopyToClipboard()
		{
			string text = GetSelectedText();
			if (text.Length > 0)
				Clipboard.SetText(text);
		}

		protected internal string GetSelectedText()
		{
			StringBuilder sb = new StringBuilder();
			int[] rows = GetSelectedRows();
			if (rows.Length == 0) return string.Empty;
			GetHeadersText(sb);
			foreach (int row in rows)
			{
				List<string> cells = new List<string>();
				if (IsGroupRow(row))
					cells.Add(GetGroupRowDisplayText(row));
				else
					foreach (GridColumn c in VisibleColumns)
						if (!IsCellSelect || IsCellSelected(row, c))
							cells.Add(GetRowCellDisplayText(row, c));
				sb.Append(string.Join("\t", cells.ToArray()));
				sb.Append(Environment.NewLine);
			}
			return sb.ToString();
		}
		#endregion

		#region Painting
		protected internal override void Draw(DXPaintEventArgs e, Rectangle bounds)
		{
			GraphicsCache cache = new GraphicsCache(e);
			ViewDrawArgs args = CreateDrawArgs(e, cache);
			fViewInfo.Calc(e.Graphics, bounds);
			Graphics g = args.Cache.Graphics;
			g.FillRectangle(SystemBrushes.Window, bounds);
			DrawGroupPanel(g);
			DrawHeaders(args.Cache);
			foreach (GridRowInfo row in fViewInfo.RowsInfo)
			{
				if (row is GridGroupRowInfo)
					DrawGroupRow(args.Cache, (GridGroupRowInfo)row);
				else
					DrawDataRow(args.Cache, (GridDataRowInfo)row);
				DrawIndicator(g, row);
			}
			if (BorderStyle != DevExpress.XtraEditors.Controls.BorderStyles.NoBorder)
				ControlPaint.DrawBorder(g, bounds, SystemColors.ControlDark, ButtonBorderStyle.Solid);
		}

		void DrawGroupPanel(Graphics g)
		{
			Rectangle r = fViewInfo.ViewRects.GroupPanel;
			if (r.IsEmpty) return;
			g.FillRectangle(SystemBrushes.ControlDark, r);
			List<GridColumn> grouped = GroupedColumns;
			if (grouped.Count == 0)
			{
				TextRenderer.DrawText(g, GridLocalizer.Active.GetLocalizedString(GridStringId.GridGroupPanelText), Control.DefaultFont,
					Rectangle.Inflate(r, -6, 0), SystemColors.ControlLightLight, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				return;
			}
			int x = r.Left + 6;
			foreach (GridColumn c in grouped)
			{
				int w = TextRenderer.MeasureText(c.Caption, Control.DefaultFont).Width + 12;
				Rectangle box = new Rectangle(x, r.Top + 4, w, r.Height - 8);
				g.FillRectangle(SystemBrushes.Control, box);
				ControlPaint.DrawBorder3D(g, box, Border3DStyle.RaisedInner);
				TextRenderer.DrawText(g, c.Caption, Control.DefaultFont, box, SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
				x += w + 6;
			}
		}

		void DrawHeaders(GraphicsCache cache)
		{
			Rectangle panel = fViewInfo.ViewRects.ColumnPanel;
			if (panel.Height == 0) return;
			Graphics g = cache.Graphics;
			Rectangle corner = new Rectangle(fViewInfo.ViewRects.Bounds.Left, panel.Top, fViewInfo.ViewRects.IndicatorWidth + fViewInfo.LevelIndentWidth, panel.Height);
			if (corner.Width > 0)
			{
				g.FillRectangle(SystemBrushes.Control, corner);
				ControlPaint.DrawBorder3D(g, corner, Border3DStyle.RaisedInner);
			}
			Rectangle rest = Rectangle.FromLTRB(fViewInfo.ColumnsInfo.Count > 0 ? fViewInfo.ColumnsInfo[fViewInfo.ColumnsInfo.Count - 1].Bounds.Right : corner.Right, panel.Top, panel.Right, panel.Bottom);
			if (rest.Width > 0) g.FillRectangle(SystemBrushes.Control, rest);
			foreach (GridColumnInfoArgs info in fViewInfo.ColumnsInfo)
			{
				info.Cache = cache;
				info.State = HotColumn == info.Column ? ObjectState.Hot : (PressedColumn == info.Column ? ObjectState.Pressed : ObjectState.Normal);
				ColumnHeaderCustomDrawEventArgs e = new ColumnHeaderCustomDrawEventArgs(cache, headerPainter, info);
				if (CustomDrawColumnHeader != null) CustomDrawColumnHeader(this, e);
				if (!e.Handled) headerPainter.DrawObject(info);
			}
		}

		internal GridColumn HotColumn { get; set; }
		internal GridColumn PressedColumn { get; set; }

		void DrawGroupRow(GraphicsCache cache, GridGroupRowInfo info)
		{
			info.Cache = cache;
			info.State = IsRowSelected(info.RowHandle) ? ObjectState.Selected : ObjectState.Normal;
			AppearanceObject appearance = new AppearanceObject();
			appearance.Assign(PaintAppearance.GroupRow);
			if (appearance.BackColor.IsEmpty) appearance.BackColor = SystemColors.Control;
			RowObjectCustomDrawEventArgs e = new RowObjectCustomDrawEventArgs(cache, info.RowHandle, groupPainter, info, appearance);
			if (CustomDrawGroupRow != null) CustomDrawGroupRow(this, e);
			if (e.Handled) return;
			Color back = info.RowHandle == FocusedRowHandle ? SystemColors.Highlight : appearance.BackColor;
			using (SolidBrush b = new SolidBrush(back))
				cache.Graphics.FillRectangle(b, info.Bounds);
			groupPainter.DrawObject(info);
		}

		void DrawDataRow(GraphicsCache cache, GridDataRowInfo row)
		{
			Graphics g = cache.Graphics;
			bool focusedRow = row.RowHandle == FocusedRowHandle;
			bool hasFocus = GridControl != null && GridControl.ContainsFocus;
			bool selected = IsRowSelected(row.RowHandle) || (focusedRow && !OptionsSelection.MultiSelect);
			if (OptionsSelection.InvertSelection) selected = focusedRow;
			foreach (GridCellInfo cell in row.Cells)
			{
				GridColumn column = cell.Column;
				bool cellSelected = IsCellSelect ? IsCellSelected(row.RowHandle, column) : selected;
				bool focusedCell = focusedRow && column == FocusedColumn;
				AppearanceObject appearance = new AppearanceObject();
				appearance.Assign(PaintAppearance.Row);
				if (column.AppearanceCell.Options.UseTextOptions) appearance.TextOptions.Assign(column.AppearanceCell.TextOptions);
				if (column.AppearanceCell.Options.UseForeColor) appearance.ForeColor = column.AppearanceCell.ForeColor;
				if (column.AppearanceCell.Options.UseBackColor) appearance.BackColor = column.AppearanceCell.BackColor;
				Color back = appearance.BackColor.IsEmpty ? SystemColors.Window : appearance.BackColor;
				Color fore = appearance.ForeColor.IsEmpty ? SystemColors.WindowText : appearance.ForeColor;
				if (cellSelected && (hasFocus || OptionsSelection.EnableAppearanceHideSelection))
				{
					back = hasFocus ? SystemColors.Highlight : SystemColors.Control;
					fore = hasFocus ? SystemColors.HighlightText : SystemColors.ControlText;
				}
				if (focusedCell && OptionsSelection.EnableAppearanceFocusedCell && !PaintAppearance.FocusedCell.BackColor.IsEmpty)
					back = PaintAppearance.FocusedCell.BackColor;
				appearance.BackColor = back;
				appearance.ForeColor = fore;
				RowCellStyleEventArgs style = new RowCellStyleEventArgs(row.RowHandle, column, appearance);
				if (RowCellStyle != null) RowCellStyle(this, style);
				object value = GetRowCellValue(row.RowHandle, column);
				string text = GetRowCellDisplayText(row.RowHandle, column);
				RowCellCustomDrawEventArgs custom = new RowCellCustomDrawEventArgs(cache, cell.Bounds, appearance, row.RowHandle, column, value, text);
				if (CustomDrawCell != null) CustomDrawCell(this, custom);
				if (custom.Handled) continue;
				using (SolidBrush b = new SolidBrush(appearance.BackColor))
					g.FillRectangle(b, cell.Bounds);
				RepositoryItem item = GetRowCellRepositoryItem(row.RowHandle, column);
				if (item is RepositoryItemCheckEdit)
				{
					CheckState state = ((RepositoryItemCheckEdit)item).GetStateByValue(value);
					Rectangle box = new Rectangle(cell.Bounds.Left + (cell.Bounds.Width - 13) / 2, cell.Bounds.Top + (cell.Bounds.Height - 13) / 2, 13, 13);
					if (state == CheckState.Indeterminate) ControlPaint.DrawMixedCheckBox(g, box, ButtonState.Checked | ButtonState.Flat);
					else ControlPaint.DrawCheckBox(g, box, (state == CheckState.Checked ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat);
				}
				else
				{
					TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
					if (appearance.TextOptions.HAlignment == HorzAlignment.Far) flags |= TextFormatFlags.Right;
					else if (appearance.TextOptions.HAlignment == HorzAlignment.Center) flags |= TextFormatFlags.HorizontalCenter;
					TextRenderer.DrawText(g, custom.DisplayText, appearance.Font ?? Control.DefaultFont, cell.CellValueRect, appearance.ForeColor, flags);
				}
				if (focusedCell && hasFocus && !IsEditing)
					ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(cell.Bounds, -1, -1));
				if (OptionsView.ShowVertLines)
					g.DrawLine(SystemPens.ControlLight, cell.Bounds.Right - 1, cell.Bounds.Top, cell.Bounds.Right - 1, cell.Bounds.Bottom - 1);
				if (OptionsView.ShowHorzLines)
					g.DrawLine(SystemPens.ControlLight, cell.Bounds.Left, cell.Bounds.Bottom - 1, cell.Bounds.Right - 1, cell.Bounds.Bottom - 1);
			}
		}

		void DrawIndicator(Graphics g, GridRowInfo row)
		{
			Rectangle r = row.IndicatorRect;
			if (r.Width == 0) return;
			g.FillRectangle(SystemBrushes.Control, r);
			ControlPaint.DrawBorder3D(g, r, Border3DStyle.RaisedInner);
			if (row.RowHandle == FocusedRowHandle)
			{
				int cy = r.Top + r.Height / 2;
				g.FillPolygon(SystemBrushes.ControlText, new[] { new Point(r.Left + 4, cy - 4), new Point(r.Left + 4, cy + 4), new Point(r.Left + 9, cy) });
			}
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (BaseView detail in details.Values)
					detail.Dispose();
				details.Clear();
			}
			base.Dispose(disposing);
		}
	}
}
