// Stand-in for DevExpress.XtraEditors.Filtering.FilterColumn (outside library not available): what a filter editor knows of a column, and a list of them.
using System;
using System.Collections;
using System.Drawing;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Filtering
{
	public abstract class FilterColumn
	{
		public abstract string FieldName { get; }
		public abstract string ColumnCaption { get; }
		public abstract Type ColumnType { get; }
		public abstract RepositoryItem ColumnEditor { get; }
		public abstract Image Image { get; }

		public override string ToString()
		{
			return ColumnCaption;
		}
	}

	public class FilterColumnCollection : CollectionBase
	{
		public FilterColumn this[int index]
		{
			get { return (FilterColumn)List[index]; }
		}

		public FilterColumn this[string fieldName]
		{
			get
			{
				foreach (FilterColumn column in List)
					if (column.FieldName == fieldName)
						return column;
				return null;
			}
		}

		public int Add(FilterColumn column)
		{
			return List.Add(column);
		}

		public bool Contains(FilterColumn column)
		{
			return List.Contains(column);
		}

		public int IndexOf(FilterColumn column)
		{
			return List.IndexOf(column);
		}
	}
}
