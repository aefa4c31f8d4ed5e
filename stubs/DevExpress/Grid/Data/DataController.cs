// Stand-in for DevExpress.Data's data controller (outside library not available): keeps the bound list's rows,
// filters, sorts and groups them, maps row handles to list rows and keeps the row selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace DevExpress.Data
{
	public enum ColumnSortOrder { None, Ascending, Descending }

	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

	public class SelectionChangedEventArgs : EventArgs
	{
		public SelectionChangedEventArgs() : this(CollectionChangeAction.Refresh, int.MinValue) { }
		public SelectionChangedEventArgs(CollectionChangeAction action, int controllerRow)
		{
			Action = action;
			ControllerRow = controllerRow;
		}
		public CollectionChangeAction Action { get; private set; }
		public int ControllerRow { get; private set; }
	}

	/// <summary>A field of the bound list.</summary>
	public class DataColumnInfo
	{
		public DataColumnInfo(PropertyDescriptor descriptor, int index)
		{
			PropertyDescriptor = descriptor;
			Index = index;
		}
		public PropertyDescriptor PropertyDescriptor { get; private set; }
		public int Index { get; private set; }
		public string Name { get { return PropertyDescriptor.Name; } }
		public string Caption { get { return PropertyDescriptor.DisplayName; } }
		public Type Type { get { return PropertyDescriptor.PropertyType; } }
		public override string ToString() { return Name; }
	}

	public class DataColumnInfoCollection : List<DataColumnInfo>
	{
		public DataColumnInfo this[string name]
		{
			get
			{
				foreach (DataColumnInfo c in this)
					if (string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
						return c;
				return null;
			}
		}
		public int GetColumnIndex(string name)
		{
			DataColumnInfo c = this[name];
			return c == null ? -1 : c.Index;
		}
	}

	/// <summary>The list rows that pass the filter, in display (sorted) order.</summary>
	public class VisibleListSourceRowCollection
	{
		internal readonly List<int> Rows = new List<int>();
		public int VisibleRowCount { get { return Rows.Count; } }
		public int GetRow(int index) { return index >= 0 && index < Rows.Count ? Rows[index] : -1; }
		public int GetHandle(int listSourceRow) { return Rows.IndexOf(listSourceRow); }
	}

	public class DataControllerFilterHelper
	{
		internal DataControllerFilterHelper() { }
		public VisibleListSourceRowCollection VisibleListSourceRows { get; internal set; }
	}

	public class DataControllerHelper
	{
		readonly DataController controller;
		internal DataControllerHelper(DataController controller) { this.controller = controller; }
		public object GetRowValue(int listSourceRow, int column) { return controller.GetListSourceRowValue(listSourceRow, column); }
		public void SetRowValue(int listSourceRow, int column, object value) { controller.SetListSourceRowValue(listSourceRow, column, value); }
	}

	/// <summary>Lets the view take part in sorting and display text.</summary>
	public interface IDataControllerSort
	{
		bool RequireDisplayText(DataColumnInfo column);
		string GetDisplayText(int listSourceRow, DataColumnInfo info, object value);
		/// <summary>Returns null to use the default comparison.</summary>
		int? CompareRows(int listSourceRow1, int listSourceRow2, DataColumnInfo column, object value1, object value2);
	}

	public class GroupRowInfo
	{
		public int Handle { get; internal set; }
		public int Level { get; internal set; }
		public object GroupValue { get; internal set; }
		public int ColumnIndex { get; internal set; }
		/// <summary>Index (controller row) of the first data row of the group.</summary>
		public int ChildControllerRow { get; internal set; }
		public int ChildControllerRowCount { get; internal set; }
		public bool Expanded { get; set; }
		public GroupRowInfo ParentGroup { get; internal set; }
		internal readonly List<GroupRowInfo> Children = new List<GroupRowInfo>();
	}

	public class GroupRowInfoCollection : List<GroupRowInfo>
	{
		public GroupRowInfo GetGroupRowInfoByHandle(int handle)
		{
			int index = -handle - 1;
			return index >= 0 && index < Count ? this[index] : null;
		}
	}

	public class DataSelection
	{
		readonly DataController controller;
		readonly SortedSet<int> rows = new SortedSet<int>();
		internal DataSelection(DataController controller) { this.controller = controller; }
		public int Count { get { return rows.Count; } }
		public bool GetSelected(int rowHandle) { return rows.Contains(rowHandle); }
		public void SetSelected(int rowHandle, bool selected)
		{
			bool changed = selected ? rows.Add(rowHandle) : rows.Remove(rowHandle);
			if (changed)
				controller.RaiseSelectionChanged(new SelectionChangedEventArgs(selected ? CollectionChangeAction.Add : CollectionChangeAction.Remove, rowHandle));
		}
		public void Clear()
		{
			if (rows.Count == 0) return;
			rows.Clear();
			controller.RaiseSelectionChanged(new SelectionChangedEventArgs());
		}
		internal void SetAll(IEnumerable<int> handles)
		{
			rows.Clear();
			foreach (int h in handles)
				rows.Add(h);
			controller.RaiseSelectionChanged(new SelectionChangedEventArgs());
		}
		internal void Reset() { rows.Clear(); }
		internal IEnumerable<int> Handles { get { return rows; } }
		/// <summary>Puts the selection back on the same data rows after they got new handles.</summary>
		internal void Remap(IEnumerable<int> handles)
		{
			rows.Clear();
			foreach (int h in handles)
				if (h >= 0) rows.Add(h);
		}
		public int[] GetSelectedRows()
		{
			List<int> result = new List<int>(rows.Count);
			foreach (int h in rows)
				if (controller.IsValidControllerRow(h) || controller.IsGroupRowHandle(h))
					result.Add(h);
			result.Sort((a, b) => controller.GetVisibleIndex(a).CompareTo(controller.GetVisibleIndex(b)));
			return result.ToArray();
		}
	}

	/// <summary>Sort or group entry of the controller.</summary>
	public class DataColumnSortInfo
	{
		public DataColumnSortInfo(DataColumnInfo column, ColumnSortOrder order) { ColumnInfo = column; SortOrder = order; }
		public DataColumnInfo ColumnInfo { get; private set; }
		public ColumnSortOrder SortOrder { get; private set; }
	}

	/// <summary>
	/// Keeps the bound list and the derived visible rows. Data row handles are 0..n-1 in display order; group row
	/// handles are -1, -2, ... in display order.
	/// </summary>
	public class DataController : IDisposable
	{
		public const int InvalidRow = int.MinValue;
		object dataSource;
		string dataMember = string.Empty;
		IList list;
		readonly DataColumnInfoCollection columns = new DataColumnInfoCollection();
		readonly DataControllerFilterHelper filterHelper = new DataControllerFilterHelper();
		readonly GroupRowInfoCollection groupInfo = new GroupRowInfoCollection();
		readonly List<DataColumnSortInfo> sortInfo = new List<DataColumnSortInfo>();
		// Visible rows: non-negative entries are data row handles, negative ones group row handles.
		readonly List<int> visibleRows = new List<int>();
		int lockUpdate;
		bool refreshPending;

		public DataController()
		{
			filterHelper.VisibleListSourceRows = new VisibleListSourceRowCollection();
			Helper = new DataControllerHelper(this);
			Selection = new DataSelection(this);
			ValueComparer = new DataValueComparer();
		}

		#region Events
		public event ListChangedEventHandler ListChanged;
		public event EventHandler VisibleRowCountChanged;
		public event SelectionChangedEventHandler SelectionChanged;
		internal event EventHandler RowsRefreshing;
		internal event EventHandler RowsRefreshed;

		internal void RaiseSelectionChanged(SelectionChangedEventArgs e)
		{
			if (SelectionChanged != null) SelectionChanged(this, e);
		}
		#endregion

		#region Source
		public object DataSource
		{
			get { return dataSource; }
			set { SetDataSource(value, dataMember); }
		}

		public string DataMember
		{
			get { return dataMember; }
			set { SetDataSource(dataSource, value ?? string.Empty); }
		}

		public void SetDataSource(object source, string member)
		{
			IBindingList oldBinding = list as IBindingList;
			if (oldBinding != null)
				oldBinding.ListChanged -= OnSourceListChanged;
			dataSource = source;
			dataMember = member ?? string.Empty;
			list = ResolveList(source, dataMember);
			IBindingList binding = list as IBindingList;
			if (binding != null)
				binding.ListChanged += OnSourceListChanged;
			RebuildColumns();
			Selection.Reset();
			DoRefresh(true);
		}

		static IList ResolveList(object source, string member)
		{
			if (source == null)
				return null;
			DataSet ds = source as DataSet;
			if (ds != null)
			{
				if (!string.IsNullOrEmpty(member) && ds.Tables.Contains(member))
					return ds.Tables[member].DefaultView;
				return ds.Tables.Count > 0 ? ds.Tables[0].DefaultView : null;
			}
			IListSource listSource = source as IListSource;
			if (listSource != null)
				return listSource.GetList();
			IList l = source as IList;
			if (l != null)
				return l;
			IEnumerable e = source as IEnumerable;
			if (e != null)
			{
				ArrayList copy = new ArrayList();
				foreach (object o in e)
					copy.Add(o);
				return copy;
			}
			return null;
		}

		void RebuildColumns()
		{
			columns.Clear();
			if (list == null)
				return;
			PropertyDescriptorCollection props = null;
			ITypedList typed = list as ITypedList;
			if (typed != null)
				props = typed.GetItemProperties(null);
			else if (list.Count > 0 && list[0] != null)
				props = TypeDescriptor.GetProperties(list[0]);
			else
			{
				Type itemType = GetListItemType(list);
				if (itemType != null)
					props = TypeDescriptor.GetProperties(itemType);
			}
			if (props == null)
				return;
			foreach (PropertyDescriptor pd in props)
				columns.Add(new DataColumnInfo(pd, columns.Count));
		}

		static Type GetListItemType(IList l)
		{
			foreach (Type i in l.GetType().GetInterfaces())
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
					return i.GetGenericArguments()[0];
			return null;
		}

		void OnSourceListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded || e.ListChangedType == ListChangedType.PropertyDescriptorDeleted
				|| e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
				RebuildColumns();
			if (lockUpdate > 0)
			{
				refreshPending = true;
				return;
			}
			DoRefresh(false);
			if (ListChanged != null) ListChanged(this, e);
		}

		public IList ListSource { get { return list; } }
		public DataColumnInfoCollection Columns { get { return columns; } }
		public bool IsReady { get { return list != null; } }
		public int ListSourceRowCount { get { return list == null ? 0 : list.Count; } }
		public bool IsColumnValid(int column) { return column >= 0 && column < columns.Count; }
		#endregion

		#region Filter, sort, group
		/// <summary>Decides whether a list row passes the view's filter.</summary>
		public Predicate<int> FilterPredicate { get; set; }
		public IDataControllerSort SortClient { get; set; }
		public IComparer ValueComparer { get; set; }
		public DataControllerHelper Helper { get; private set; }
		public DataSelection Selection { get; private set; }
		protected internal DataControllerFilterHelper FilterHelper { get { return filterHelper; } }
		public GroupRowInfoCollection GroupInfo { get { return groupInfo; } }
		/// <summary>
		/// Here the sort and group entries are a plain list, and the group count is set separately
		/// through GroupedColumnCount. DevExpress keeps them in a DataColumnSortInfoCollection,
		/// which carries the group count itself.
		/// </summary>
		public List<DataColumnSortInfo> SortInfo { get { return sortInfo; } }
		public int GroupedColumnCount { get; set; }

		public int VisibleListSourceRowCount { get { return filterHelper.VisibleListSourceRows.VisibleRowCount; } }
		public int GetVisibleListSourceRowCount(VisibleListSourceRowCollection rows) { return rows == null ? ListSourceRowCount : rows.VisibleRowCount; }

		public void RefreshData() { DoRefresh(false); }

		void DoRefresh(bool raiseListChanged)
		{
			if (lockUpdate > 0)
			{
				refreshPending = true;
				return;
			}
			int oldVisible = visibleRows.Count;
			List<int> selectedSourceRows = new List<int>();
			foreach (int h in Selection.Handles)
				if (IsValidControllerRow(h)) selectedSourceRows.Add(GetListSourceRowIndex(h));
			if (RowsRefreshing != null) RowsRefreshing(this, EventArgs.Empty);
			Dictionary<string, bool> expanded = new Dictionary<string, bool>();
			foreach (GroupRowInfo g in groupInfo)
				expanded[GroupKey(g)] = g.Expanded;

			List<int> rows = filterHelper.VisibleListSourceRows.Rows;
			rows.Clear();
			for (int i = 0; i < ListSourceRowCount; i++)
				if (FilterPredicate == null || FilterPredicate(i))
					rows.Add(i);
			if (sortInfo.Count > 0)
				StableSort(rows, CompareListRows);

			groupInfo.Clear();
			List<GroupRowInfo> roots = new List<GroupRowInfo>();
			int groupLevels = Math.Min(GroupedColumnCount, sortInfo.Count);
			if (groupLevels > 0)
				BuildGroups(roots, null, 0, rows.Count, 0, groupLevels, expanded);
			BuildVisibleRows(roots, groupLevels);
			Selection.Remap(selectedSourceRows.ConvertAll(GetControllerRowHandle));
			if (RowsRefreshed != null) RowsRefreshed(this, EventArgs.Empty);

			if (raiseListChanged && ListChanged != null)
				ListChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
			if (VisibleRowCountChanged != null && (oldVisible != visibleRows.Count || raiseListChanged))
				VisibleRowCountChanged(this, EventArgs.Empty);
		}

		static void StableSort(List<int> rows, Comparison<int> comparison)
		{
			int[] keys = rows.ToArray();
			List<KeyValuePair<int, int>> indexed = new List<KeyValuePair<int, int>>();
			for (int i = 0; i < keys.Length; i++)
				indexed.Add(new KeyValuePair<int, int>(i, keys[i]));
			indexed.Sort((a, b) =>
			{
				int r = comparison(a.Value, b.Value);
				return r != 0 ? r : a.Key.CompareTo(b.Key);
			});
			rows.Clear();
			foreach (KeyValuePair<int, int> p in indexed)
				rows.Add(p.Value);
		}

		int CompareListRows(int row1, int row2)
		{
			foreach (DataColumnSortInfo s in sortInfo)
			{
				if (s.SortOrder == ColumnSortOrder.None)
					continue;
				int r = CompareValues(row1, row2, s.ColumnInfo);
				if (r != 0)
					return s.SortOrder == ColumnSortOrder.Descending ? -r : r;
			}
			return 0;
		}

		int CompareValues(int row1, int row2, DataColumnInfo column)
		{
			object v1 = GetListSourceRowValue(row1, column.Index);
			object v2 = GetListSourceRowValue(row2, column.Index);
			if (SortClient != null)
			{
				int? custom = SortClient.CompareRows(row1, row2, column, v1, v2);
				if (custom.HasValue)
					return custom.Value;
				if (SortClient.RequireDisplayText(column))
				{
					v1 = SortClient.GetDisplayText(row1, column, v1);
					v2 = SortClient.GetDisplayText(row2, column, v2);
				}
			}
			return ValueComparer.Compare(v1, v2);
		}

		void BuildGroups(List<GroupRowInfo> target, GroupRowInfo parent, int start, int end, int level, int levels, Dictionary<string, bool> expanded)
		{
			List<int> rows = filterHelper.VisibleListSourceRows.Rows;
			DataColumnInfo column = sortInfo[level].ColumnInfo;
			int i = start;
			while (i < end)
			{
				int j = i + 1;
				while (j < end && SameGroupValue(rows[i], rows[j], column))
					j++;
				GroupRowInfo g = new GroupRowInfo();
				g.Level = level;
				g.ColumnIndex = column.Index;
				g.GroupValue = GetListSourceRowValue(rows[i], column.Index);
				g.ChildControllerRow = i;
				g.ChildControllerRowCount = j - i;
				g.ParentGroup = parent;
				bool exp;
				g.Expanded = expanded.TryGetValue(GroupKey(g), out exp) && exp;
				target.Add(g);
				if (level + 1 < levels)
					BuildGroups(g.Children, g, i, j, level + 1, levels, expanded);
				i = j;
			}
		}

		bool SameGroupValue(int row1, int row2, DataColumnInfo column)
		{
			object v1 = GetListSourceRowValue(row1, column.Index), v2 = GetListSourceRowValue(row2, column.Index);
			if (SortClient != null && SortClient.RequireDisplayText(column))
			{
				v1 = SortClient.GetDisplayText(row1, column, v1);
				v2 = SortClient.GetDisplayText(row2, column, v2);
			}
			return ValueComparer.Compare(v1, v2) == 0;
		}

		static string GroupKey(GroupRowInfo g)
		{
			string key = string.Empty;
			for (GroupRowInfo p = g; p != null; p = p.ParentGroup)
				key = p.Level + ":" + Convert.ToString(p.GroupValue) + "|" + key;
			return key;
		}

		void BuildVisibleRows(List<GroupRowInfo> roots, int groupLevels)
		{
			visibleRows.Clear();
			if (groupLevels == 0)
			{
				for (int i = 0; i < filterHelper.VisibleListSourceRows.VisibleRowCount; i++)
					visibleRows.Add(i);
				return;
			}
			// Handles are given in tree order, so that -1 is the first group row.
			foreach (GroupRowInfo g in roots)
				AssignHandles(g);
			foreach (GroupRowInfo g in roots)
				AddVisible(g, groupLevels);
		}

		void AssignHandles(GroupRowInfo g)
		{
			groupInfo.Add(g);
			g.Handle = -groupInfo.Count;
			foreach (GroupRowInfo c in g.Children)
				AssignHandles(c);
		}

		void AddVisible(GroupRowInfo g, int groupLevels)
		{
			visibleRows.Add(g.Handle);
			if (!g.Expanded)
				return;
			if (g.Children.Count > 0)
				foreach (GroupRowInfo c in g.Children)
					AddVisible(c, groupLevels);
			else
				for (int i = 0; i < g.ChildControllerRowCount; i++)
					visibleRows.Add(g.ChildControllerRow + i);
		}

		/// <summary>Re-lists visible rows after a group was expanded or collapsed.</summary>
		public void ChangeExpanded(int groupRowHandle, bool expanded, bool recursive)
		{
			GroupRowInfo g = groupInfo.GetGroupRowInfoByHandle(groupRowHandle);
			if (g == null)
				return;
			SetExpanded(g, expanded, recursive);
			RebuildVisible();
		}

		public void ExpandAll(bool expanded)
		{
			foreach (GroupRowInfo g in groupInfo)
				g.Expanded = expanded;
			RebuildVisible();
		}

		static void SetExpanded(GroupRowInfo g, bool expanded, bool recursive)
		{
			g.Expanded = expanded;
			if (recursive)
				foreach (GroupRowInfo c in g.Children)
					SetExpanded(c, expanded, true);
		}

		void RebuildVisible()
		{
			int old = visibleRows.Count;
			List<GroupRowInfo> roots = groupInfo.FindAll(g => g.ParentGroup == null);
			visibleRows.Clear();
			foreach (GroupRowInfo g in roots)
				AddVisible(g, GroupedColumnCount);
			if (old != visibleRows.Count && VisibleRowCountChanged != null)
				VisibleRowCountChanged(this, EventArgs.Empty);
		}
		#endregion

		#region Rows
		/// <summary>Visible rows, group rows included.</summary>
		public int VisibleCount { get { return visibleRows.Count; } }
		public int GetVisibleRowHandle(int visibleIndex) { return visibleIndex >= 0 && visibleIndex < visibleRows.Count ? visibleRows[visibleIndex] : InvalidRow; }
		public int GetVisibleIndex(int rowHandle)
		{
			int index = visibleRows.IndexOf(rowHandle);
			if (index < 0 && IsValidControllerRow(rowHandle))
			{
				// A row inside a collapsed group: its visible position is that of the group.
				for (GroupRowInfo g = GetParentGroupRow(rowHandle); g != null && index < 0; g = g.ParentGroup)
					index = visibleRows.IndexOf(g.Handle);
			}
			return index;
		}
		public bool IsGroupRowHandle(int rowHandle) { return rowHandle < 0 && rowHandle != InvalidRow && groupInfo.GetGroupRowInfoByHandle(rowHandle) != null; }
		public bool IsValidControllerRow(int rowHandle) { return rowHandle >= 0 && rowHandle < filterHelper.VisibleListSourceRows.VisibleRowCount; }

		public GroupRowInfo GetParentGroupRow(int rowHandle)
		{
			if (!IsValidControllerRow(rowHandle))
				return null;
			GroupRowInfo result = null;
			foreach (GroupRowInfo g in groupInfo)
				if (rowHandle >= g.ChildControllerRow && rowHandle < g.ChildControllerRow + g.ChildControllerRowCount && (result == null || g.Level > result.Level))
					result = g;
			return result;
		}

		public int GetListSourceRowIndex(int rowHandle)
		{
			return IsValidControllerRow(rowHandle) ? filterHelper.VisibleListSourceRows.Rows[rowHandle] : InvalidRow;
		}

		public int GetControllerRowHandle(int listSourceRow) { return filterHelper.VisibleListSourceRows.GetHandle(listSourceRow); }

		public object GetListSourceRow(int listSourceRow)
		{
			return list != null && listSourceRow >= 0 && listSourceRow < list.Count ? list[listSourceRow] : null;
		}

		public object GetRow(int rowHandle) { return GetListSourceRow(GetListSourceRowIndex(rowHandle)); }

		public object GetListSourceRowValue(int listSourceRow, int column)
		{
			object row = GetListSourceRow(listSourceRow);
			if (row == null || !IsColumnValid(column))
				return null;
			return columns[column].PropertyDescriptor.GetValue(row);
		}

		public object GetListSourceRowValue(int listSourceRow, string fieldName)
		{
			return GetListSourceRowValue(listSourceRow, columns.GetColumnIndex(fieldName));
		}

		public void SetListSourceRowValue(int listSourceRow, int column, object value)
		{
			object row = GetListSourceRow(listSourceRow);
			if (row == null || !IsColumnValid(column))
				return;
			PropertyDescriptor pd = columns[column].PropertyDescriptor;
			if (value == null && row is DataRowView)
				value = DBNull.Value;
			else if (value != null && value != DBNull.Value && !pd.PropertyType.IsInstanceOfType(value))
			{
				Type target = Nullable.GetUnderlyingType(pd.PropertyType) ?? pd.PropertyType;
				try { value = Convert.ChangeType(value, target); }
				catch (Exception) { }
			}
			pd.SetValue(row, value);
			DataRowView drv = row as DataRowView;
			if (drv != null && drv.IsEdit)
				drv.EndEdit();
		}

		public object GetRowValue(int rowHandle, int column) { return GetListSourceRowValue(GetListSourceRowIndex(rowHandle), column); }
		public void SetRowValue(int rowHandle, int column, object value) { SetListSourceRowValue(GetListSourceRowIndex(rowHandle), column, value); }
		#endregion

		#region Update lock
		public int LockUpdate { get { return lockUpdate; } }
		public bool IsUpdateLocked { get { return lockUpdate > 0; } }
		public void BeginUpdate() { lockUpdate++; }
		public void EndUpdate()
		{
			if (lockUpdate > 0 && --lockUpdate == 0)
			{
				refreshPending = false;
				DoRefresh(true);
			}
		}
		/// <summary>Unlocks without rebuilding the rows unless the source changed meanwhile.</summary>
		public void CancelUpdate()
		{
			if (lockUpdate > 0 && --lockUpdate == 0 && refreshPending)
			{
				refreshPending = false;
				DoRefresh(true);
			}
		}
		#endregion

		public void Dispose()
		{
			IBindingList binding = list as IBindingList;
			if (binding != null)
				binding.ListChanged -= OnSourceListChanged;
			list = null;
		}
	}

	/// <summary>Orders nulls first, then by IComparable, then by text.</summary>
	public class DataValueComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			bool xn = x == null || x is DBNull, yn = y == null || y is DBNull;
			if (xn || yn)
				return xn == yn ? 0 : (xn ? -1 : 1);
			if (x.GetType() == y.GetType() && x is IComparable)
				return ((IComparable)x).CompareTo(y);
			if (x is IComparable)
			{
				try { return ((IComparable)x).CompareTo(Convert.ChangeType(y, x.GetType())); }
				catch (Exception) { }
			}
			return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
		}
	}
}
