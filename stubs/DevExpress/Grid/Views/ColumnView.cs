// Stand-in for DevExpress.XtraGrid.Views.Base.ColumnView (outside library not available): columns over the data
// controller's rows; focused row and column, selection, sorting, grouping and column filters, cell values and
// display texts, and in-place editing through repository item editors placed over the cell.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Filter;
using DevExpress.XtraGrid.FilterEditor;

namespace DevExpress.XtraGrid.Views.Base
{
	public class ColumnViewOptionsBehavior
	{
		public ColumnViewOptionsBehavior() { Editable = true; }
		public bool Editable { get; set; }
		public bool ReadOnly { get; set; }
		/// <summary>
		/// This defaults to false here, and ShowEditor never reads it. In DevExpress it defaults to
		/// true, and the editor's text is selected when the editor opens.
		/// </summary>
		public bool AutoSelectAllInEditor { get; set; }
	}

	public class ColumnViewOptionsSelection
	{
		public bool MultiSelect { get; set; }
	}

	public class ColumnViewOptionsView
	{
		public ColumnViewOptionsView() { ShowFilterPanelMode = ShowFilterPanelMode.Default; }
		public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
	}

	public class ColumnViewOptionsFilter
	{
		public ColumnViewOptionsFilter() { ColumnFilterPopupMaxRecordsCount = -1; AllowFilterEditor = true; }
		public int ColumnFilterPopupMaxRecordsCount { get; set; }
		public bool AllowFilterEditor { get; set; }
	}

	public abstract class ColumnView : BaseView, IDataControllerSort
	{
		readonly GridColumnCollection columns;
		readonly GridColumnReadOnlyCollection visibleColumns = new GridColumnReadOnlyCollection();
		readonly DataController dataController = new DataController();
		int focusedRowHandle = DataController.InvalidRow;
		GridColumn focusedColumn;
		BaseEdit activeEditor;
		GridCell editingCell;
		CriteriaOperator activeFilterCriteria;
		bool activeFilterEnabled = true;
		readonly Dictionary<Type, RepositoryItem> defaultItems = new Dictionary<Type, RepositoryItem>();

		protected ColumnView()
		{
			columns = new GridColumnCollection(this);
			OptionsBehavior = CreateOptionsBehavior();
			OptionsSelectionCore = CreateOptionsSelection();
			OptionsViewCore = CreateOptionsView();
			OptionsFilter = new ColumnViewOptionsFilter();
			ShowButtonMode = ShowButtonModeEnum.Default;
			dataController.SortClient = this;
			dataController.FilterPredicate = RowFitsFilter;
			dataController.ListChanged += OnDataController_ListChanged;
			dataController.VisibleRowCountChanged += OnDataController_VisibleRowCountChanged;
			dataController.SelectionChanged += OnDataController_SelectionChanged;
			dataController.RowsRefreshing += delegate { focusedListSourceRow = dataController.GetListSourceRowIndex(focusedRowHandle); };
			dataController.RowsRefreshed += delegate
			{
				int handle = dataController.GetControllerRowHandle(focusedListSourceRow);
				if (focusedListSourceRow >= 0 && handle >= 0 && handle != focusedRowHandle && !IsEditing)
					focusedRowHandle = handle;
			};
		}

		int focusedListSourceRow = DataController.InvalidRow;

		protected virtual ColumnViewOptionsBehavior CreateOptionsBehavior() { return new ColumnViewOptionsBehavior(); }
		protected virtual ColumnViewOptionsSelection CreateOptionsSelection() { return new ColumnViewOptionsSelection(); }
		protected virtual ColumnViewOptionsView CreateOptionsView() { return new ColumnViewOptionsView(); }

		#region Options
		public ColumnViewOptionsBehavior OptionsBehavior { get; private set; }
		protected ColumnViewOptionsSelection OptionsSelectionCore { get; private set; }
		protected ColumnViewOptionsView OptionsViewCore { get; private set; }
		public ColumnViewOptionsSelection OptionsSelection { get { return OptionsSelectionCore; } }
		public ColumnViewOptionsView OptionsView { get { return OptionsViewCore; } }
		public ColumnViewOptionsFilter OptionsFilter { get; private set; }
		public ShowButtonModeEnum ShowButtonMode { get; set; }
		public bool Editable { get { return OptionsBehavior.Editable && !OptionsBehavior.ReadOnly; } }
		#endregion

		#region Data
		public DataController DataController { get { return dataController; } }
		protected internal DataController DataControllerCore { get { return dataController; } }

		protected internal virtual void SetDataSource(object dataSource, string dataMember)
		{
			CloseEditor();
			dataController.SetDataSource(dataSource, dataMember);
			if (columns.Count == 0 && dataController.IsReady && ParentView == null)
				PopulateColumns();
			ApplySortAndGroup();
			if (RowCount > 0 && !IsValidRowHandle(focusedRowHandle))
				DoChangeFocusedRowInternal(GetVisibleRowHandle(0), true);
			else if (RowCount == 0 && focusedRowHandle != DataController.InvalidRow)
				DoChangeFocusedRowInternal(DataController.InvalidRow, true);
			LayoutChanged();
		}

		public virtual void PopulateColumns()
		{
			BeginUpdate();
			try
			{
				columns.Clear();
				foreach (DataColumnInfo info in dataController.Columns)
				{
					GridColumn c = new GridColumn();
					c.FieldName = info.Name;
					c.Name = "col" + info.Name;
					c.Caption = info.Caption;
					columns.Add(c);
					c.Visible = true;
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		public override int RowCount { get { return dataController.VisibleCount; } }
		public override int DataRowCount { get { return dataController.VisibleListSourceRowCount; } }

		public virtual bool IsValidRowHandle(int rowHandle) { return dataController.IsValidControllerRow(rowHandle) || dataController.IsGroupRowHandle(rowHandle); }
		public virtual bool IsDataRow(int rowHandle) { return dataController.IsValidControllerRow(rowHandle); }
		public virtual bool IsGroupRow(int rowHandle) { return dataController.IsGroupRowHandle(rowHandle); }
		public int GetVisibleRowHandle(int visibleIndex) { return dataController.GetVisibleRowHandle(visibleIndex); }
		public int GetVisibleIndex(int rowHandle) { return dataController.GetVisibleIndex(rowHandle); }
		public int GetRowHandle(int dataSourceIndex) { return dataController.GetControllerRowHandle(dataSourceIndex); }
		public int GetDataSourceRowIndex(int rowHandle) { return dataController.GetListSourceRowIndex(rowHandle); }

		public object GetRow(int rowHandle) { return dataController.GetRow(rowHandle); }

		public DataRow GetDataRow(int rowHandle)
		{
			object row = GetRow(rowHandle);
			DataRowView view = row as DataRowView;
			return view != null ? view.Row : row as DataRow;
		}


		public object GetRowCellValue(int rowHandle, GridColumn column)
		{
			if (column == null) return null;
			if (IsGroupRow(rowHandle))
			{
				GroupRowInfo g = dataController.GroupInfo.GetGroupRowInfoByHandle(rowHandle);
				return g != null && g.ColumnIndex == column.ColumnHandle ? g.GroupValue : null;
			}
			return dataController.GetRowValue(rowHandle, column.ColumnHandle);
		}

		public object GetRowCellValue(int rowHandle, string fieldName)
		{
			GridColumn column = columns.ColumnByFieldName(fieldName);
			if (column != null)
				return GetRowCellValue(rowHandle, column);
			return dataController.GetRowValue(rowHandle, dataController.Columns.GetColumnIndex(fieldName));
		}

		public virtual void SetRowCellValue(int rowHandle, GridColumn column, object value)
		{
			if (column == null || !IsDataRow(rowHandle)) return;
			dataController.SetRowValue(rowHandle, column.ColumnHandle, value);
			RaiseCellValueChanged(new CellValueChangedEventArgs(rowHandle, column, value));
			Invalidate();
		}


		public object GetFocusedRowCellValue(GridColumn column) { return GetRowCellValue(focusedRowHandle, column); }
		public object GetFocusedRowCellValue(string fieldName) { return GetRowCellValue(focusedRowHandle, fieldName); }
		public void SetFocusedRowCellValue(GridColumn column, object value) { SetRowCellValue(focusedRowHandle, column, value); }

		public string GetRowCellDisplayText(int rowHandle, GridColumn column)
		{
			if (column == null) return string.Empty;
			RepositoryItem item = IsDataRow(rowHandle) ? GetRowCellRepositoryItem(rowHandle, column) : column.RealColumnEdit;
			BaseEditViewInfo bev = item == null ? null : item.CreateViewInfo();
			return GetRowCellDisplayTextCore(rowHandle, column, bev, GetRowCellValue(rowHandle, column));
		}

		public string GetRowCellDisplayText(int rowHandle, string fieldName) { return GetRowCellDisplayText(rowHandle, columns[fieldName]); }
		public string GetFocusedDisplayText() { return GetRowCellDisplayText(focusedRowHandle, focusedColumn); }

		protected virtual string GetRowCellDisplayTextCore(int rowHandle, GridColumn column, BaseEditViewInfo bev, object value)
		{
			return GetColumnDisplayText(GetDataSourceRowIndex(rowHandle), column, value, bev == null ? null : bev.Item);
		}

		internal string GetColumnDisplayText(int listSourceRow, GridColumn column, object value)
		{
			return GetColumnDisplayText(listSourceRow, column, value, column.RealColumnEdit);
		}

		string GetColumnDisplayText(int listSourceRow, GridColumn column, object value, RepositoryItem item)
		{
			string text = item != null && !(item is RepositoryItemCheckEdit) ? item.GetDisplayText(value)
				: (value == null || value is DBNull ? string.Empty : Convert.ToString(value));
			CustomColumnDisplayTextEventArgs e = new CustomColumnDisplayTextEventArgs(listSourceRow, column, value, text);
			RaiseCustomColumnDisplayText(e);
			return e.DisplayText ?? string.Empty;
		}

		public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;

		protected internal virtual void RaiseCustomColumnDisplayText(CustomColumnDisplayTextEventArgs e)
		{
			if (CustomColumnDisplayText != null) CustomColumnDisplayText(this, e);
		}

		public virtual void RefreshData()
		{
			dataController.RefreshData();
			LayoutChanged();
		}

		public event EventHandler RowCountChanged;

		protected virtual void OnDataController_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (focusedRowHandle != DataController.InvalidRow && !IsValidRowHandle(focusedRowHandle))
				DoChangeFocusedRowInternal(RowCount > 0 ? GetVisibleRowHandle(RowCount - 1) : DataController.InvalidRow, true);
			else if (focusedRowHandle == DataController.InvalidRow && RowCount > 0)
				DoChangeFocusedRowInternal(GetVisibleRowHandle(0), true);
			LayoutChanged();
		}

		protected virtual void OnDataController_VisibleRowCountChanged(object sender, EventArgs e)
		{
			if (RowCountChanged != null) RowCountChanged(this, EventArgs.Empty);
			LayoutChanged();
		}
		#endregion

		#region Columns
		public GridColumnCollection Columns { get { return columns; } }
		public GridColumnReadOnlyCollection VisibleColumns { get { return visibleColumns; } }

		internal void OnColumnAdded(GridColumn column)
		{
			if (column.StoredVisibleIndex >= 0)
				SetColumnVisibleIndex(column, column.StoredVisibleIndex);
			if (column.GroupIndex >= 0 || column.SortOrder != ColumnSortOrder.None)
				ApplySortAndGroup();
			if (!column.FilterInfo.Equals(ColumnFilterInfo.Empty))
				OnColumnFilterChanged(column);
			LayoutChanged();
		}

		internal void OnColumnRemoved(GridColumn column)
		{
			visibleColumns.Items.Remove(column);
			if (focusedColumn == column)
				FocusedColumn = null;
			LayoutChanged();
		}

		internal void OnColumnsCleared()
		{
			visibleColumns.Items.Clear();
			focusedColumn = null;
			LayoutChanged();
		}

		internal void SetColumnVisibleIndex(GridColumn column, int index)
		{
			List<GridColumn> items = visibleColumns.Items;
			int old = items.IndexOf(column);
			if (index < 0)
			{
				if (old < 0) return;
				items.RemoveAt(old);
				if (focusedColumn == column)
					FocusedColumn = null;
			}
			else
			{
				if (old == index) return;
				if (old >= 0) items.RemoveAt(old);
				items.Insert(Math.Min(index, items.Count), column);
			}
			OnColumnVisibilityChanged(column);
			LayoutChanged();
		}

		protected virtual void OnColumnVisibilityChanged(GridColumn column) { }

		internal void OnColumnChanged(GridColumn column, bool fieldChanged)
		{
			if (fieldChanged)
			{
				ApplySortAndGroup();
				OnColumnFilterChanged(column);
			}
			LayoutChanged();
		}

		internal protected virtual int GetColumnVisibleWidth(GridColumn column) { return column.width; }

		/// <summary>The editor used by default for cells of this column's data type.</summary>
		internal RepositoryItem GetDefaultRepositoryItem(GridColumn column)
		{
			Type type = column.ColumnType;
			Type key = type == typeof(bool) || type == typeof(bool?) ? typeof(bool) : typeof(object);
			RepositoryItem item;
			if (!defaultItems.TryGetValue(key, out item))
			{
				item = key == typeof(bool) ? (RepositoryItem)new RepositoryItemCheckEdit() : new RepositoryItemTextEdit();
				defaultItems[key] = item;
			}
			return item;
		}

		internal int CalcColumnBestWidthCore(GridColumn column) { return CalcColumnBestWidth(column); }

		/// <summary>
		/// Measures with the default control font only, unlike DevExpress, which measures with the
		/// view's appearance settings. Row handles 0 up to the limit are taken as the first data
		/// rows.
		/// </summary>
		public virtual int CalcColumnBestWidth(GridColumn column)
		{
			using (Bitmap bmp = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				Font font = Control.DefaultFont;
				int width = TextRenderer.MeasureText(g, column.Caption, font).Width + 12;
				int max = Math.Min(DataRowCount, BestFitMaxRowCount > 0 ? BestFitMaxRowCount : int.MaxValue);
				for (int i = 0; i < max; i++)
					width = Math.Max(width, TextRenderer.MeasureText(g, GetRowCellDisplayText(i, column), font).Width + 8);
				return Math.Max(column.MinWidth, width);
			}
		}

		public int BestFitMaxRowCount { get; set; }

		public virtual void BestFitColumns()
		{
			BeginUpdate();
			try
			{
				foreach (GridColumn c in visibleColumns.ToArray())
					if (!c.OptionsColumn.FixedWidth)
						c.width = CalcColumnBestWidth(c);
			}
			finally
			{
				EndUpdate();
			}
		}
		#endregion

		#region Focus
		public event FocusedRowChangedEventHandler FocusedRowChanged;
		public event FocusedColumnChangedEventHandler FocusedColumnChanged;

		public int FocusedRowHandle
		{
			get { return focusedRowHandle; }
			set
			{
				if (value == focusedRowHandle) return;
				if (IsEditing && !CloseEditorAndPost()) return;
				DoChangeFocusedRowInternal(value, true);
			}
		}

		/// <summary>Moves the focus; the view's Handler and selection follow it.</summary>
		protected virtual void DoChangeFocusedRowInternal(int newRowHandle, bool updateCurrentRow)
		{
			if (newRowHandle != DataController.InvalidRow && !IsValidRowHandle(newRowHandle))
				return;
			int prev = focusedRowHandle;
			if (prev == newRowHandle) return;
			focusedRowHandle = newRowHandle;
			OnFocusedRowChanged(prev, newRowHandle);
			if (FocusedRowChanged != null) FocusedRowChanged(this, new FocusedRowChangedEventArgs(prev, newRowHandle));
			MakeRowVisible(newRowHandle);
			Invalidate();
		}

		protected virtual void OnFocusedRowChanged(int prevRowHandle, int rowHandle)
		{
			if (!OptionsSelection.MultiSelect && rowHandle != DataController.InvalidRow)
			{
				dataController.Selection.SetAll(new int[] { rowHandle });
			}
		}

		public virtual void MakeRowVisible(int rowHandle) { }

		public GridColumn FocusedColumn
		{
			get { return focusedColumn; }
			set
			{
				if (value == focusedColumn) return;
				if (IsEditing && !CloseEditorAndPost()) return;
				GridColumn prev = focusedColumn;
				focusedColumn = value;
				if (FocusedColumnChanged != null) FocusedColumnChanged(this, new FocusedColumnChangedEventArgs(prev, value));
				Invalidate();
			}
		}

		public void MoveFirst() { FocusedRowHandle = GetVisibleRowHandle(0); }
		public void MoveLast() { FocusedRowHandle = GetVisibleRowHandle(RowCount - 1); }
		public void MoveNext() { MoveBy(1); }
		public void MovePrev() { MoveBy(-1); }

		public void MoveBy(int delta)
		{
			if (RowCount == 0) return;
			int index = GetVisibleIndex(focusedRowHandle) + delta;
			FocusedRowHandle = GetVisibleRowHandle(Math.Max(0, Math.Min(RowCount - 1, index)));
		}

		/// <summary>
		/// This only posts the active editor. DevExpress also ends the focused row's edit and
		/// raises ValidateRow, an event this class does not declare.
		/// </summary>
		public virtual bool UpdateCurrentRow() { return !IsEditing || PostEditor(); }
		#endregion

		#region Selection
		public event DevExpress.Data.SelectionChangedEventHandler SelectionChanged;

		void OnDataController_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
		{
			if (SelectionChanged != null) SelectionChanged(this, e);
			Invalidate();
		}

		public virtual int SelectedRowsCount
		{
			get
			{
				if (!OptionsSelection.MultiSelect)
					return IsValidRowHandle(focusedRowHandle) ? 1 : 0;
				return dataController.Selection.GetSelectedRows().Length;
			}
		}

		public virtual int[] GetSelectedRows()
		{
			if (!OptionsSelection.MultiSelect)
				return IsValidRowHandle(focusedRowHandle) ? new int[] { focusedRowHandle } : new int[0];
			return dataController.Selection.GetSelectedRows();
		}

		public virtual bool IsRowSelected(int rowHandle)
		{
			if (!OptionsSelection.MultiSelect)
				return rowHandle == focusedRowHandle && IsValidRowHandle(rowHandle);
			return dataController.Selection.GetSelected(rowHandle);
		}

		public virtual void SelectRow(int rowHandle)
		{
			if (!IsValidRowHandle(rowHandle)) return;
			if (!OptionsSelection.MultiSelect)
			{
				FocusedRowHandle = rowHandle;
				return;
			}
			dataController.Selection.SetSelected(rowHandle, true);
		}

		public virtual void UnselectRow(int rowHandle) { dataController.Selection.SetSelected(rowHandle, false); }

		public void SelectRange(int startRowHandle, int endRowHandle)
		{
			int a = GetVisibleIndex(startRowHandle), b = GetVisibleIndex(endRowHandle);
			if (a < 0 || b < 0) return;
			for (int i = Math.Min(a, b); i <= Math.Max(a, b); i++)
				SelectRow(GetVisibleRowHandle(i));
		}

		public virtual void ClearSelection() { dataController.Selection.Clear(); }

		public virtual void SelectAll()
		{
			if (!OptionsSelection.MultiSelect) return;
			List<int> all = new List<int>();
			for (int i = 0; i < RowCount; i++)
				all.Add(GetVisibleRowHandle(i));
			dataController.Selection.SetAll(all);
		}
		#endregion

		#region Sorting and grouping
		public event CustomColumnSortEventHandler CustomColumnSort;
		public event EventHandler EndGrouping;

		internal int GetNextSortIndex()
		{
			int max = -1;
			foreach (GridColumn c in columns)
				if (c.SortOrder != ColumnSortOrder.None && c.GroupIndex < 0) max = Math.Max(max, c.SortIndex);
			return max + 1;
		}

		internal int GetNextGroupIndex()
		{
			int max = -1;
			foreach (GridColumn c in columns)
				max = Math.Max(max, c.GroupIndex);
			return max + 1;
		}

		internal void OnColumnSortChanged(GridColumn column) { ApplySortAndGroup(); }
		internal void OnColumnGroupChanged(GridColumn column) { ApplySortAndGroup(); }

		public int GroupCount
		{
			get
			{
				int n = 0;
				foreach (GridColumn c in columns)
					if (c.GroupIndex >= 0) n++;
				return n;
			}
		}

		public List<GridColumn> GroupedColumns
		{
			get
			{
				List<GridColumn> list = new List<GridColumn>();
				foreach (GridColumn c in columns)
					if (c.GroupIndex >= 0) list.Add(c);
				list.Sort((a, b) => a.GroupIndex.CompareTo(b.GroupIndex));
				return list;
			}
		}

		public List<GridColumn> SortedColumns
		{
			get
			{
				List<GridColumn> list = new List<GridColumn>();
				foreach (GridColumn c in columns)
					if (c.SortOrder != ColumnSortOrder.None && c.GroupIndex < 0) list.Add(c);
				list.Sort((a, b) => a.SortIndex.CompareTo(b.SortIndex));
				return list;
			}
		}

		/// <summary>Hands grouped then sorted columns to the data controller and rebuilds the rows.</summary>
		protected void ApplySortAndGroup()
		{
			if (IsDataUpdateLocked) return;
			bool grouping = GroupCount > 0 || dataController.GroupedColumnCount > 0;
			dataController.SortInfo.Clear();
			int groups = 0;
			List<GridColumn> grouped = GroupedColumns;
			for (int i = 0; i < grouped.Count; i++)
			{
				grouped[i].SetGroupIndexCore(i);
				DataColumnInfo info = dataController.Columns[grouped[i].FieldName];
				if (info == null) continue;
				dataController.SortInfo.Add(new DataColumnSortInfo(info, grouped[i].SortOrder == ColumnSortOrder.Descending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending));
				groups++;
			}
			List<GridColumn> sorted = SortedColumns;
			for (int i = 0; i < sorted.Count; i++)
			{
				sorted[i].SetSortCore(sorted[i].SortOrder, i);
				DataColumnInfo info = dataController.Columns[sorted[i].FieldName];
				if (info != null)
					dataController.SortInfo.Add(new DataColumnSortInfo(info, sorted[i].SortOrder));
			}
			dataController.GroupedColumnCount = groups;
			dataController.RefreshData();
			if (grouping && EndGrouping != null) EndGrouping(this, EventArgs.Empty);
			LayoutChanged();
		}

		protected override void OnDataUpdateEnded(bool sortOnly)
		{
			ApplySortAndGroup();
			base.OnDataUpdateEnded(sortOnly);
		}

		public virtual void ClearSorting()
		{
			BeginDataUpdate();
			try
			{
				foreach (GridColumn c in columns)
					if (c.GroupIndex < 0)
						c.SortOrder = ColumnSortOrder.None;
			}
			finally
			{
				EndDataUpdate();
			}
		}

		public virtual void ClearGrouping()
		{
			BeginDataUpdate();
			try
			{
				foreach (GridColumn c in columns)
					if (c.GroupIndex >= 0)
					{
						c.GroupIndex = -1;
						c.SortOrder = ColumnSortOrder.None;
					}
			}
			finally
			{
				EndDataUpdate();
			}
		}

		protected internal virtual bool CanSortColumn(GridColumn column)
		{
			return column != null && column.OptionsColumn.AllowSort != DefaultBoolean.False && dataController.Columns[column.FieldName] != null;
		}

		protected virtual void OnBeforeMouseSortColumn() { }

		bool IDataControllerSort.RequireDisplayText(DataColumnInfo column)
		{
			GridColumn c = columns.ColumnByFieldName(column.Name);
			return c != null && c.SortMode == ColumnSortMode.DisplayText;
		}

		string IDataControllerSort.GetDisplayText(int listSourceRow, DataColumnInfo info, object value)
		{
			GridColumn c = columns.ColumnByFieldName(info.Name);
			return c == null ? Convert.ToString(value) : GetColumnDisplayText(listSourceRow, c, value);
		}

		int? IDataControllerSort.CompareRows(int listSourceRow1, int listSourceRow2, DataColumnInfo column, object value1, object value2)
		{
			GridColumn c = columns.ColumnByFieldName(column.Name);
			if (c == null || c.SortMode != ColumnSortMode.Custom || CustomColumnSort == null)
				return null;
			CustomColumnSortEventArgs e = new CustomColumnSortEventArgs(c, value1, value2, dataController.GetListSourceRow(listSourceRow1),
				dataController.GetListSourceRow(listSourceRow2), listSourceRow1, listSourceRow2, c.SortOrder);
			CustomColumnSort(this, e);
			return e.Handled ? e.Result : (int?)null;
		}
		#endregion

		#region Filtering
		internal void OnColumnFilterChanged(GridColumn column)
		{
			if (IsDataUpdateLocked) return;
			dataController.RefreshData();
			LayoutChanged();
		}

		public bool ActiveFilterEnabled
		{
			get { return activeFilterEnabled; }
			set { activeFilterEnabled = value; dataController.RefreshData(); LayoutChanged(); }
		}

		/// <summary>
		/// The getter combines the stored criteria and every column filter with And. The setter
		/// stores only the stored part and keeps the column filters. In DevExpress, assigning the
		/// active filter replaces the whole filter, column filters included; this is why
		/// ShowFilterEditor clears the column filters before assigning.
		/// </summary>
		public CriteriaOperator ActiveFilterCriteria
		{
			get
			{
				List<CriteriaOperator> parts = new List<CriteriaOperator>();
				if (!ReferenceEquals(activeFilterCriteria, null)) parts.Add(activeFilterCriteria);
				foreach (GridColumn c in columns)
					if (!ReferenceEquals(c.FilterInfo.FilterCriteria, null)) parts.Add(c.FilterInfo.FilterCriteria);
				if (parts.Count == 0) return null;
				return parts.Count == 1 ? parts[0] : new GroupOperator(GroupOperatorType.And, parts.ToArray());
			}
			set
			{
				activeFilterCriteria = value;
				dataController.RefreshData();
				LayoutChanged();
			}
		}

		public string ActiveFilterString
		{
			get { return CriteriaOperator.ToString(ActiveFilterCriteria); }
			set { ActiveFilterCriteria = CriteriaOperator.Parse(value); }
		}

		public void ClearColumnsFilter()
		{
			BeginDataUpdate();
			try
			{
				activeFilterCriteria = null;
				foreach (GridColumn c in columns)
					c.ClearFilter();
			}
			finally
			{
				EndDataUpdate();
			}
			dataController.RefreshData();
		}

		bool RowFitsFilter(int listSourceRow)
		{
			if (!activeFilterEnabled) return true;
			CriteriaOperator criteria = ActiveFilterCriteria;
			if (ReferenceEquals(criteria, null)) return true;
			return criteria.Fit(name =>
			{
				GridColumn c = columns.ColumnByName(name) ?? columns.ColumnByFieldName(name);
				string field = c != null ? c.FieldName : name;
				object value = dataController.GetListSourceRowValue(listSourceRow, field);
				if (c != null && c.FilterMode == ColumnFilterMode.DisplayText)
					return GetColumnDisplayText(listSourceRow, c, value);
				return value;
			});
		}

		protected bool IsRoundDateTime(GridColumn column)
		{
			Type t = column.ColumnType;
			return t == typeof(DateTime) || t == typeof(DateTime?);
		}

		/// <summary>The distinct values of a column for its filter list.</summary>
		protected virtual object[] GetFilterPopupValues(GridColumn column, bool showAll)
		{
			List<object> values = new List<object>();
			int count = showAll ? dataController.ListSourceRowCount : DataRowCount;
			for (int i = 0; i < count; i++)
			{
				int row = showAll ? i : GetDataSourceRowIndex(i);
				object v = dataController.GetListSourceRowValue(row, column.ColumnHandle);
				if (v != null && !(v is DBNull) && !values.Contains(v))
					values.Add(v);
			}
			values.Sort((a, b) => dataController.ValueComparer.Compare(a, b));
			return values.ToArray();
		}

		public virtual void ShowFilterEditor(GridColumn defaultColumn)
		{
			FilterColumnCollection filterColumns = new FilterColumnCollection();
			FilterColumn defaultFilterColumn = null;
			foreach (GridColumn c in columns)
			{
				if (!c.OptionsFilter.AllowFilter) continue;
				FilterColumn fc = new ViewFilterColumn(c);
				filterColumns.Add(fc);
				if (c == defaultColumn) defaultFilterColumn = fc;
			}
			using (Form form = CreateFilterBuilderDialog(filterColumns, defaultFilterColumn))
			{
				FilterBuilder builder = form as FilterBuilder;
				if (builder != null)
					builder.FilterString = ActiveFilterString;
				if (form.ShowDialog(GridControl) == DialogResult.OK && builder != null)
				{
					BeginDataUpdate();
					try
					{
						foreach (GridColumn c in columns)
							c.ClearFilter();
						ActiveFilterString = builder.FilterString;
					}
					finally
					{
						EndDataUpdate();
					}
				}
			}
		}

		protected virtual Form CreateFilterBuilderDialog(FilterColumnCollection filterColumns, FilterColumn defaultFilterColumn)
		{
			return new FilterBuilder(filterColumns, GridControl == null ? null : GridControl.MenuManager, LookAndFeel, this, defaultFilterColumn);
		}

		public virtual void ShowCustomFilterDialog(GridColumn column)
		{
			using (FilterCustomDialog dialog = CreateCustomFilterDialog(column))
			{
				if (dialog.ShowDialog(GridControl) == DialogResult.OK)
					column.FilterInfo = dialog.FilterInfo;
			}
		}

		protected virtual FilterCustomDialog CreateCustomFilterDialog(GridColumn column) { return new FilterCustomDialog(column); }
		#endregion

		#region Editing
		public event CancelEventHandler ShowingEditor;
		public event EventHandler ShownEditor;
		public event CellValueChangedEventHandler CellValueChanging;
		public event CellValueChangedEventHandler CellValueChanged;
		public event InvalidValueExceptionEventHandler InvalidValueException;

		public BaseEdit ActiveEditor { get { return activeEditor; } }
		public bool IsEditing { get { return activeEditor != null; } }
		protected internal GridCell EditingCell { get { return editingCell; } }

		protected internal virtual RepositoryItem GetRowCellRepositoryItem(int rowHandle, GridColumn column)
		{
			return column.RealColumnEdit;
		}

		protected internal virtual Rectangle GetCellEditorBounds(int rowHandle, GridColumn column) { return Rectangle.Empty; }

		public virtual void ShowEditor()
		{
			if (IsEditing || GridControl == null) return;
			GridColumn column = focusedColumn;
			int rowHandle = focusedRowHandle;
			if (column == null || !IsDataRow(rowHandle) || !Editable || !column.OptionsColumn.AllowEdit || !column.OptionsColumn.AllowFocus)
				return;
			CancelEventArgs cancel = new CancelEventArgs();
			if (ShowingEditor != null) ShowingEditor(this, cancel);
			if (cancel.Cancel) return;
			RepositoryItem item = GetRowCellRepositoryItem(rowHandle, column);
			if (item == null) return;
			Rectangle bounds = GetCellEditorBounds(rowHandle, column);
			if (bounds.IsEmpty) return;
			BaseEdit editor = item.CreateEditor();
			editor.Properties.Assign(item);
			if (column.OptionsColumn.ReadOnly || item.ReadOnly)
				editor.Properties.ReadOnly = true;
			editor.EditValue = GetRowCellValue(rowHandle, column);
			editor.Bounds = bounds;
			editingCell = new GridCell(rowHandle, column);
			activeEditor = editor;
			editor.EditValueChanging += OnActiveEditor_ValueChanging;
			editor.EditValueChanged += OnActiveEditor_ValueChanged;
			editor.KeyDown += OnActiveEditor_KeyDown;
			GridControl.Controls.Add(editor);
			editor.BringToFront();
			editor.Focus();
			RaiseShownEditor();
		}

		protected virtual void RaiseShownEditor() { if (ShownEditor != null) ShownEditor(this, EventArgs.Empty); }

		void OnActiveEditor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape) { HideEditor(); e.Handled = true; GridControl.Focus(); }
			else if (e.KeyCode == Keys.Enter) { CloseEditor(); e.Handled = true; GridControl.Focus(); }
		}

		protected virtual void OnActiveEditor_ValueChanging(object sender, ChangingEventArgs e)
		{
			if (editingCell == null || e.Cancel) return;
			if (CellValueChanging != null) CellValueChanging(this, new CellValueChangedEventArgs(editingCell.RowHandle, editingCell.Column, e.NewValue));
		}

		protected virtual void OnActiveEditor_ValueChanged(object sender, EventArgs e) { }

		/// <summary>Writes the editor's value to the cell; false when the value was refused.</summary>
		public virtual bool PostEditor()
		{
			if (activeEditor == null || editingCell == null) return true;
			object value = activeEditor.EditValue;
			object old = GetRowCellValue(editingCell.RowHandle, editingCell.Column);
			if (Equals(value, old) || (value == null && old is DBNull)) return true;
			try
			{
				SetRowCellValue(editingCell.RowHandle, editingCell.Column, value);
				return true;
			}
			catch (Exception ex)
			{
				InvalidValueExceptionEventArgs e = new InvalidValueExceptionEventArgs(ex.Message, value);
				RaiseInvalidValueException(e);
				return false;
			}
		}

		/// <summary>
		/// With a handler attached, no message is shown, whatever the handler does. In DevExpress,
		/// the event arguments carry an ExceptionMode that still shows the error by default.
		/// </summary>
		protected internal virtual void RaiseInvalidValueException(InvalidValueExceptionEventArgs e)
		{
			if (InvalidValueException != null) InvalidValueException(this, e);
			else if (GridControl != null && e.ErrorText != null)
				MessageBox.Show(GridControl, e.ErrorText);
		}

		public virtual void HideEditor()
		{
			BaseEdit editor = activeEditor;
			if (editor == null) return;
			activeEditor = null;
			editingCell = null;
			editor.EditValueChanging -= OnActiveEditor_ValueChanging;
			editor.EditValueChanged -= OnActiveEditor_ValueChanged;
			editor.KeyDown -= OnActiveEditor_KeyDown;
			if (editor.Parent != null)
				editor.Parent.Controls.Remove(editor);
			editor.Dispose();
			Invalidate();
		}

		public virtual void CloseEditor()
		{
			if (PostEditor())
				HideEditor();
		}

		bool CloseEditorAndPost()
		{
			bool posted = PostEditor();
			if (posted) HideEditor();
			return posted;
		}

		protected virtual void RaiseCellValueChanged(CellValueChangedEventArgs e)
		{
			if (CellValueChanged != null) CellValueChanged(this, e);
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				HideEditor();
				dataController.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>A grid column offered to the filter editor.</summary>
	public class ViewFilterColumn : FilterColumn
	{
		public ViewFilterColumn(GridColumn column) { Column = column; }
		public GridColumn Column { get; private set; }
		public override string FieldName { get { return Column.FieldName; } }
		public override string ColumnCaption { get { return Column.Caption; } }
		public override Type ColumnType { get { return Column.ColumnType; } }
		public override RepositoryItem ColumnEditor { get { return Column.RealColumnEdit; } }
		public override Image Image { get { return null; } }
	}
}
