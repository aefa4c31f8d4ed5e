// Stand-in for DevExpress.XtraGrid menus and localized strings (outside library not available): the column header
// menu of a grid view (sort, group, hide, best fit, column chooser, filter editor) and the texts it shows.
using System;
using System.Collections.Generic;
using DevExpress.Data;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Localization
{
	public enum GridStringId
	{
		MenuColumnSortAscending, MenuColumnSortDescending, MenuColumnClearSorting, MenuColumnGroup, MenuColumnUnGroup,
		MenuColumnHide, MenuColumnColumnCustomization, MenuColumnBestFit, MenuColumnBestFitAllColumns, MenuColumnFilterEditor,
		MenuColumnClearFilter, MenuGroupPanelFullExpand, MenuGroupPanelFullCollapse, MenuGroupPanelClearGrouping,
		MenuGroupPanelShow, MenuGroupPanelHide, GridGroupPanelText, CustomizationCaption, FilterBuilderCaption,
		CustomFilterDialogCaption, CustomFilterDialogOkButton, CustomFilterDialogCancelButton, PrintDesignerGridView
	}

	/// <summary>Gives the grid's English texts; a derived localizer may replace them.</summary>
	public class GridLocalizer
	{
		static GridLocalizer active = new GridLocalizer();
		public static GridLocalizer Active { get { return active; } set { active = value ?? new GridLocalizer(); } }

		public virtual string GetLocalizedString(GridStringId id)
		{
			switch (id)
			{
				case GridStringId.MenuColumnSortAscending: return "Sort Ascending";
				case GridStringId.MenuColumnSortDescending: return "Sort Descending";
				case GridStringId.MenuColumnClearSorting: return "Clear Sorting";
				case GridStringId.MenuColumnGroup: return "Group By This Column";
				case GridStringId.MenuColumnUnGroup: return "UnGroup";
				case GridStringId.MenuColumnHide: return "Hide This Column";
				case GridStringId.MenuColumnColumnCustomization: return "Column Chooser";
				case GridStringId.MenuColumnBestFit: return "Best Fit";
				case GridStringId.MenuColumnBestFitAllColumns: return "Best Fit (all columns)";
				case GridStringId.MenuColumnFilterEditor: return "Filter Editor...";
				case GridStringId.MenuColumnClearFilter: return "Clear Filter";
				case GridStringId.MenuGroupPanelFullExpand: return "Full Expand";
				case GridStringId.MenuGroupPanelFullCollapse: return "Full Collapse";
				case GridStringId.MenuGroupPanelClearGrouping: return "Clear Grouping";
				case GridStringId.MenuGroupPanelShow: return "Show Group By Box";
				case GridStringId.MenuGroupPanelHide: return "Hide Group By Box";
				case GridStringId.GridGroupPanelText: return "Drag a column header here to group by that column";
				case GridStringId.CustomizationCaption: return "Customization";
				case GridStringId.FilterBuilderCaption: return "Filter Editor";
				case GridStringId.CustomFilterDialogCaption: return "Custom AutoFilter";
				case GridStringId.CustomFilterDialogOkButton: return "OK";
				case GridStringId.CustomFilterDialogCancelButton: return "Cancel";
				// Ids without a case, such as PrintDesignerGridView, give their enum name here,
				// where DevExpress gives a text for each id.
				default: return id.ToString();
			}
		}
	}
}

namespace DevExpress.XtraGrid.Menu
{
	/// <summary>A grid view's popup menu; items carry their GridStringId in Tag.</summary>
	public class GridViewMenu : DXPopupMenu
	{
		public GridViewMenu(GridView view) { View = view; }
		public GridView View { get; private set; }

		protected DXMenuItem CreateMenuItem(GridStringId id, EventHandler click, bool enabled, bool beginGroup)
		{
			DXMenuItem item = new DXMenuItem(GridLocalizer.Active.GetLocalizedString(id), click);
			item.Tag = id;
			item.Enabled = enabled;
			item.BeginGroup = beginGroup;
			Items.Add(item);
			return item;
		}

		protected DXMenuCheckItem CreateMenuCheckItem(GridStringId id, bool check, EventHandler click, bool beginGroup)
		{
			DXMenuCheckItem item = new DXMenuCheckItem(GridLocalizer.Active.GetLocalizedString(id), check);
			item.Tag = id;
			item.BeginGroup = beginGroup;
			item.Click += click;
			Items.Add(item);
			return item;
		}
	}

	/// <summary>The menu of a column header or of the group panel.</summary>
	public class GridViewColumnMenu : GridViewMenu
	{
		public GridViewColumnMenu(GridView view, GridColumn column) : base(view)
		{
			Column = column;
			CreateItems();
		}

		public GridColumn Column { get; private set; }

		/// <summary>
		/// This stub adds only sorting, grouping, hiding, best fit, column chooser, filter editor
		/// and group expand or collapse items. The DevExpress column menu also holds items such as
		/// showing the group panel, the find panel and the auto filter row.
		/// </summary>
		protected virtual void CreateItems()
		{
			GridView view = View;
			GridColumn c = Column;
			bool sortable = c != null && view.CanSortColumn(c) && view.OptionsCustomization.AllowSort;
			if (c != null)
			{
				CreateMenuCheckItem(GridStringId.MenuColumnSortAscending, c.SortOrder == ColumnSortOrder.Ascending, (s, e) => Sort(ColumnSortOrder.Ascending), false).Enabled = sortable;
				CreateMenuCheckItem(GridStringId.MenuColumnSortDescending, c.SortOrder == ColumnSortOrder.Descending, (s, e) => Sort(ColumnSortOrder.Descending), false).Enabled = sortable;
				CreateMenuItem(GridStringId.MenuColumnClearSorting, (s, e) => Sort(ColumnSortOrder.None), sortable && c.SortOrder != ColumnSortOrder.None && c.GroupIndex < 0, false);
				bool groupable = view.OptionsCustomization.AllowGroup && c.OptionsColumn.AllowGroup;
				if (c.GroupIndex < 0)
					CreateMenuItem(GridStringId.MenuColumnGroup, (s, e) => c.Group(), groupable, true);
				else
					CreateMenuItem(GridStringId.MenuColumnUnGroup, (s, e) => c.UnGroup(), groupable, true);
				CreateMenuItem(GridStringId.MenuColumnHide, (s, e) => c.Visible = false, c.OptionsColumn.AllowMove && c.GroupIndex < 0, false);
			}
			CreateMenuItem(GridStringId.MenuColumnColumnCustomization, (s, e) => view.ColumnsCustomization(System.Drawing.Point.Empty), true, c == null);
			if (c != null)
				CreateMenuItem(GridStringId.MenuColumnBestFit, (s, e) => c.BestFit(), view.CanResizeColumn(c), true);
			CreateMenuItem(GridStringId.MenuColumnBestFitAllColumns, (s, e) => view.BestFitColumns(), true, c == null);
			if (view.OptionsCustomization.AllowFilter && view.OptionsFilter.AllowFilterEditor)
				CreateMenuItem(GridStringId.MenuColumnFilterEditor, (s, e) => view.ShowFilterEditor(c), true, true);
			if (view.GroupCount > 0)
			{
				CreateMenuItem(GridStringId.MenuGroupPanelFullExpand, (s, e) => view.ExpandAllGroups(), true, true);
				CreateMenuItem(GridStringId.MenuGroupPanelFullCollapse, (s, e) => view.CollapseAllGroups(), true, false);
				CreateMenuItem(GridStringId.MenuGroupPanelClearGrouping, (s, e) => view.ClearGrouping(), true, false);
			}
		}

		void Sort(ColumnSortOrder order)
		{
			View.BeginDataUpdate();
			try
			{
				if (order != ColumnSortOrder.None)
					View.ClearSorting();
				Column.SortOrder = order;
			}
			finally
			{
				View.EndDataUpdate();
			}
		}
	}
}
