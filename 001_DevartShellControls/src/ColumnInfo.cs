/*
 * Records a grid column's width, grouping, filter, sort and visible position, and writes them back
 * later onto a column with the same field name. EqualsTo compares two records so a caller can tell
 * whether the layout changed.
 */
using System;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid;
using DevExpress.Data;

namespace Devart.Shell.Controls
{
	public class ColumnInfo
	{
		private string name;
		private int width;
		private ColumnFilterInfo filterInfo;
		private ColumnFilterMode filterMode;
		private ColumnSortMode sortMode;
		private ColumnSortOrder sortOrder;
		private int sortIndex;
		private int visibleIndex;
		private bool groupped;

		public ColumnInfo(GridColumn c)
		{
			name = c.FieldName;
			width = c.Width;
			// Only whether the column is grouped is kept, not its group position. A GroupIndex of
			// -1 means ungrouped.
			groupped = c.GroupIndex > -1;
			// Builds a fresh ColumnFilterInfo from the column's filter parts instead of holding
			// the column's own instance.
			filterInfo = new ColumnFilterInfo(c.FilterInfo.Type, c.FilterInfo.Value, c.FilterInfo.FilterCriteria, c.FilterInfo.DisplayText);
			filterMode = c.FilterMode;
			sortIndex = c.SortIndex;
			sortMode = c.SortMode;
			sortOrder = c.SortOrder;
			visibleIndex = c.VisibleIndex;
		}

		public string Name
		{
			get { return name; }
		}

		public int SortIndex
		{
			get { return sortIndex; }
		}

		public int VisibleIndex
		{
			get { return visibleIndex; }
			set { visibleIndex = value; }
		}

		public bool Update(GridColumn c)
		{
			return Update(c, false);
		}

		public bool Update(GridColumn c, bool ignoreVisibleIndex)
		{
			return Update(c, ignoreVisibleIndex, false);
		}

		public bool Update(GridColumn c, bool ignoreVisibleIndex, bool ignoreGroupIndex)
		{
			// On a field-name mismatch it returns false and leaves the column untouched, so a
			// caller can offer one record to every column.
			if (c.FieldName != name)
				return false;

			c.Width = width;

			if (!ignoreGroupIndex && groupped)
				c.Group();
			
			if (c.OptionsFilter.AllowFilter)
			{
				c.FilterInfo = filterInfo;
				// The stored filter is handed over once. After that filterInfo is null, so a later
				// Update assigns null and EqualsTo treats the filter as absent.
				filterInfo = null;
				if (c.FilterMode != filterMode)
					c.FilterMode = filterMode;
			}
			else
			{
				if (c.FilterInfo != null)
					c.FilterInfo = null;
			}

			if (c.OptionsColumn.AllowSort != DevExpress.Utils.DefaultBoolean.False)
			{
				c.SortMode = sortMode;
				c.SortOrder = sortOrder;
			}

			if (!ignoreVisibleIndex)
				c.VisibleIndex = visibleIndex;
			return true;
		}

		public bool EqualsTo(ColumnInfo columnInfo, bool ignoreVisibleIndex)
		{
			bool result = columnInfo.name == name &&
				columnInfo.width == width &&
				columnInfo.groupped == groupped &&
				columnInfo.filterMode == filterMode &&
				columnInfo.sortIndex == sortIndex &&
				columnInfo.sortMode == sortMode &&
				columnInfo.sortOrder == sortOrder &&
				(ignoreVisibleIndex || columnInfo.visibleIndex == visibleIndex);

			if (result)
			{
				// Filters are compared with Equals only when both exist. Otherwise they match only
				// when both are null.
				if (filterInfo != null && columnInfo.filterInfo != null)
				{
					result = columnInfo.filterInfo.Equals(filterInfo);
				}
				else
					result = filterInfo == columnInfo.filterInfo;
			}

			return result;
		}
	}
}
