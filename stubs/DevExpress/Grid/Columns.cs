// Stand-in for DevExpress.XtraGrid columns (outside library not available): a column keeps its field, caption,
// visibility and position, width, sort, group and filter state; the view it belongs to applies them to the rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
	public enum ColumnSortMode { Default, Value, DisplayText, Custom }
	public enum ColumnFilterMode { Value, DisplayText }
}

namespace DevExpress.XtraGrid.Columns
{
	public enum ColumnFilterType { None, Value, Custom, AutoFilter }

	/// <summary>A column's filter: a criteria applied by the view to its rows.</summary>
	public class ColumnFilterInfo
	{
		public static readonly ColumnFilterInfo Empty = new ColumnFilterInfo();

		public ColumnFilterInfo() { Type = ColumnFilterType.None; DisplayText = string.Empty; }

		public ColumnFilterInfo(string filterString) : this(filterString, filterString) { }

		public ColumnFilterInfo(string filterString, string displayText)
			: this(string.IsNullOrEmpty(filterString) ? ColumnFilterType.None : ColumnFilterType.Custom, null, CriteriaOperator.Parse(filterString), displayText) { }

		public ColumnFilterInfo(CriteriaOperator filterCriteria) : this(ColumnFilterType.Custom, null, filterCriteria, null) { }

		public ColumnFilterInfo(ColumnFilterType type, object value, CriteriaOperator filterCriteria, string displayText)
		{
			Type = ReferenceEquals(filterCriteria, null) && value == null ? ColumnFilterType.None : type;
			Value = value;
			FilterCriteria = filterCriteria;
			DisplayText = displayText ?? CriteriaOperator.ToString(filterCriteria);
		}

		public ColumnFilterType Type { get; private set; }
		public object Value { get; private set; }
		public CriteriaOperator FilterCriteria { get; private set; }
		public string DisplayText { get; private set; }
		public string FilterString { get { return CriteriaOperator.ToString(FilterCriteria); } }

		public override bool Equals(object obj)
		{
			ColumnFilterInfo other = obj as ColumnFilterInfo;
			return other != null && other.Type == Type && Equals(other.Value, Value) && other.FilterString == FilterString;
		}

		public override int GetHashCode() { return FilterString.GetHashCode(); }
	}

	public class OptionsColumn
	{
		public OptionsColumn()
		{
			AllowEdit = AllowFocus = AllowMove = AllowSize = AllowGroup = ShowCaption = ShowInCustomizationForm = true;
			AllowSort = DefaultBoolean.Default;
		}
		public bool AllowEdit { get; set; }
		public bool AllowFocus { get; set; }
		public bool AllowMove { get; set; }
		public bool AllowSize { get; set; }
		public bool AllowGroup { get; set; }
		public DefaultBoolean AllowSort { get; set; }
		public bool ReadOnly { get; set; }
		public bool FixedWidth { get; set; }
		public bool ShowCaption { get; set; }
		public bool ShowInCustomizationForm { get; set; }
	}

	public class OptionsColumnFilter
	{
		public OptionsColumnFilter() { AllowFilter = true; }
		public bool AllowFilter { get; set; }
	}

	public class GridColumn : Component
	{
		internal const int DefaultWidth = 75;
		string fieldName = string.Empty;
		string name = string.Empty;
		string caption;
		int visibleIndex = -1;
		// Read and written by views (best fit) without the notifications of Width.
		protected internal int width = DefaultWidth;
		int sortIndex = -1;
		int groupIndex = -1;
		ColumnSortOrder sortOrder = ColumnSortOrder.None;
		ColumnFilterInfo filterInfo = ColumnFilterInfo.Empty;
		RepositoryItem columnEdit;

		public GridColumn()
		{
			OptionsColumn = new OptionsColumn();
			OptionsFilter = new OptionsColumnFilter();
			AppearanceCell = new AppearanceObject();
			AppearanceHeader = new AppearanceObject();
			MinWidth = 20;
		}

		internal GridColumnCollection Collection { get; set; }
		public ColumnView View { get { return Collection == null ? null : Collection.View; } }

		public string Name { get { return name; } set { name = value ?? string.Empty; } }
		public string FieldName
		{
			get { return fieldName; }
			set { fieldName = value ?? string.Empty; if (View != null) View.OnColumnChanged(this, true); }
		}
		public string Caption
		{
			get { return string.IsNullOrEmpty(caption) ? fieldName : caption; }
			set { caption = value; if (View != null) View.OnColumnChanged(this, false); }
		}
		public object Tag { get; set; }
		public OptionsColumn OptionsColumn { get; private set; }
		public OptionsColumnFilter OptionsFilter { get; private set; }
		public AppearanceObject AppearanceCell { get; private set; }
		public AppearanceObject AppearanceHeader { get; private set; }
		public Type ColumnType
		{
			get
			{
				DataColumnInfo info = View == null ? null : View.DataController.Columns[fieldName];
				return info == null ? typeof(object) : info.Type;
			}
		}

		public int Width
		{
			get { return width; }
			set
			{
				int w = Math.Max(MinWidth, value);
				if (MaxWidth > 0) w = Math.Min(MaxWidth, w);
				if (w == width) return;
				width = w;
				if (View != null) View.OnColumnChanged(this, false);
			}
		}
		public int MinWidth { get; set; }
		public int MaxWidth { get; set; }
		public int VisibleWidth { get { return View == null ? width : View.GetColumnVisibleWidth(this); } }

		public bool Visible
		{
			get { return VisibleIndex >= 0; }
			set
			{
				if (value == Visible) return;
				VisibleIndex = value ? (View == null ? 0 : View.VisibleColumns.Count) : -1;
			}
		}

		public int VisibleIndex
		{
			get { return View == null ? visibleIndex : View.VisibleColumns.IndexOf(this); }
			set
			{
				visibleIndex = value < 0 ? -1 : value;
				if (View != null) View.SetColumnVisibleIndex(this, visibleIndex);
			}
		}
		internal int StoredVisibleIndex { get { return visibleIndex; } }

		/// <summary>Position of the column in the view's Columns.</summary>
		public int AbsoluteIndex { get { return Collection == null ? -1 : Collection.IndexOf(this); } }
		/// <summary>Index of the bound field in the data controller, or -1.</summary>
		public int ColumnHandle { get { return View == null ? -1 : View.DataController.Columns.GetColumnIndex(fieldName); } }

		public RepositoryItem ColumnEdit
		{
			get { return columnEdit; }
			set { columnEdit = value; if (View != null) View.OnColumnChanged(this, false); }
		}
		/// <summary>The editor used for the column's cells: ColumnEdit or the default one for its type.</summary>
		public RepositoryItem RealColumnEdit { get { return columnEdit ?? (View == null ? null : View.GetDefaultRepositoryItem(this)); } }

		public ColumnSortMode SortMode { get; set; }
		public ColumnFilterMode FilterMode { get; set; }

		public ColumnSortOrder SortOrder
		{
			get { return sortOrder; }
			set
			{
				if (sortOrder == value) return;
				sortOrder = value;
				if (value == ColumnSortOrder.None)
					sortIndex = -1;
				else if (sortIndex < 0)
					sortIndex = View == null ? 0 : View.GetNextSortIndex();
				if (View != null) View.OnColumnSortChanged(this);
			}
		}

		public int SortIndex
		{
			get { return sortIndex; }
			set
			{
				sortIndex = value;
				if (value < 0) sortOrder = ColumnSortOrder.None;
				else if (sortOrder == ColumnSortOrder.None) sortOrder = ColumnSortOrder.Ascending;
				if (View != null) View.OnColumnSortChanged(this);
			}
		}

		internal void SetSortCore(ColumnSortOrder order, int index)
		{
			sortOrder = order;
			sortIndex = index;
		}

		public int GroupIndex
		{
			get { return groupIndex; }
			set
			{
				if (groupIndex == value) return;
				groupIndex = value < 0 ? -1 : value;
				if (groupIndex >= 0 && sortOrder == ColumnSortOrder.None)
					sortOrder = ColumnSortOrder.Ascending;
				if (View != null) View.OnColumnGroupChanged(this);
			}
		}
		internal void SetGroupIndexCore(int index) { groupIndex = index; }

		public void Group() { if (groupIndex < 0) GroupIndex = View == null ? 0 : View.GetNextGroupIndex(); }
		public void UnGroup() { GroupIndex = -1; }

		public ColumnFilterInfo FilterInfo
		{
			get { return filterInfo; }
			set
			{
				filterInfo = value ?? ColumnFilterInfo.Empty;
				if (View != null) View.OnColumnFilterChanged(this);
			}
		}

		public void ClearFilter() { FilterInfo = ColumnFilterInfo.Empty; }

		public void BestFit() { if (View != null) Width = View.CalcColumnBestWidthCore(this); }

		public override string ToString() { return Caption; }
	}

	public class GridColumnCollection : CollectionBase
	{
		public GridColumnCollection(ColumnView view) { View = view; }
		public ColumnView View { get; private set; }

		public GridColumn this[int index] { get { return index >= 0 && index < Count ? (GridColumn)List[index] : null; } }

		public GridColumn this[string fieldName]
		{
			get { return ColumnByFieldName(fieldName) ?? ColumnByName(fieldName); }
		}

		public GridColumn ColumnByFieldName(string fieldName)
		{
			foreach (GridColumn c in List)
				if (string.Equals(c.FieldName, fieldName, StringComparison.OrdinalIgnoreCase))
					return c;
			return null;
		}

		public GridColumn ColumnByName(string name)
		{
			foreach (GridColumn c in List)
				if (c.Name == name)
					return c;
			return null;
		}

		public void Add(GridColumn column) { if (!List.Contains(column)) List.Add(column); }
		public void AddRange(GridColumn[] columns) { foreach (GridColumn c in columns) Add(c); }
		public void Remove(GridColumn column) { List.Remove(column); }
		public bool Contains(GridColumn column) { return List.Contains(column); }
		public int IndexOf(GridColumn column) { return List.IndexOf(column); }

		protected override void OnInsertComplete(int index, object value)
		{
			GridColumn c = (GridColumn)value;
			c.Collection = this;
			if (View != null) View.OnColumnAdded(c);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			GridColumn c = (GridColumn)value;
			if (View != null) View.OnColumnRemoved(c);
			c.Collection = null;
		}

		protected override void OnClearComplete()
		{
			if (View != null) View.OnColumnsCleared();
		}

		protected override void OnClear()
		{
			foreach (GridColumn c in List)
				c.Collection = null;
		}
	}

	/// <summary>The visible columns in display order.</summary>
	public class GridColumnReadOnlyCollection : IEnumerable
	{
		internal readonly List<GridColumn> Items = new List<GridColumn>();
		public GridColumn this[int index] { get { return index >= 0 && index < Items.Count ? Items[index] : null; } }
		public int Count { get { return Items.Count; } }
		public int IndexOf(GridColumn column) { return Items.IndexOf(column); }
		public bool Contains(GridColumn column) { return Items.Contains(column); }
		public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
		public GridColumn[] ToArray() { return Items.ToArray(); }
	}
}
