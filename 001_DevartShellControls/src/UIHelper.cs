/*
 * Static helpers that build DevExpress toolbars and grids in code, and read from them later. A
 * caller brackets setup between a begin and an end call: BeginInitBarManager or BeginInitGrid
 * suspends the container's layout and starts initialization. Then the Add methods attach toolbars,
 * buttons, combo boxes or columns. Last, EndInitBarManager or EndInitGrid ends initialization and
 * resumes the same container's layout. The grid helpers later read or change selection through the
 * grid's MainView, which is assumed to be the GridView that BeginInitGrid installs. The bar
 * helpers share ServiceManager.Images, so button image indexes resolve into the list the manager
 * was given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace Devart.Shell.Controls
{
  public static class UIHelper
  {
    /// <summary>
    /// The manager is returned still inside BeginInit with the container's layout suspended;
    /// EndInitBarManager must be called afterwards to end initialization and resume the container's
    /// layout.
    /// </summary>
    public static BarManager BeginInitBarManager(Control containerControl)
    {
      containerControl.SuspendLayout();
      // The dock control is added to the container and registered in the manager's DockControls,
      // so docked toolbars have a surface to attach to.
      BarDockControl dockControl = new BarDockControl();
      containerControl.Controls.Add(dockControl);
      StyledBarAndDockingController barAndDockingController = new StyledBarAndDockingController();
      barAndDockingController.PropertiesBar.AllowLinkLighting = false;
      barAndDockingController.PropertiesBar.ScaleIcons = false;
      BarManager barManager = new BarManager();		
      barManager.BeginInit();
      barManager.AllowCustomization = false;
      barManager.AllowShowToolbarsPopup = false;
      barManager.AllowQuickCustomization = false;
      barManager.Controller = barAndDockingController;
      barManager.DockControls.Add(dockControl);      
      // Form is set to the container, and EndInitBarManager relies on this to find the control
      // whose layout it resumes.
      barManager.Form = containerControl;
      barManager.MenuAnimationType = AnimationType.System;
      // The manager uses the shared image list, so the indexes that AddButton maps through
      // ServiceManager.Images point into this same list.
      barManager.Images = ServiceManager.Images.ImageList;
      return barManager;
    }
    
    public static Bar AddToolBar(BarManager barManager)
    {
      Bar bar = new Bar();
      bar.CanDockStyle = BarCanDockStyle.Top;
      bar.DockStyle = BarDockStyle.Top;
      bar.OptionsBar.AllowQuickCustomization = false;
      bar.OptionsBar.DisableClose = true;
      bar.OptionsBar.DisableCustomization = true;
      bar.OptionsBar.DrawDragBorder = false;
      bar.OptionsBar.UseWholeRow = true;
      barManager.Bars.Add(bar);
      return bar;
    }
    
    public static BarButtonItem AddButton(BarManager barManager, string text, string hint, int imageIndex)
    {
      BarButtonItem item = new BarButtonItem();
      item.Enabled = true;
      item.Caption = text;
      item.Hint = hint;
      // The caller's imageIndex is not used directly; it is mapped through
      // ServiceManager.Images.GetImageIndex into the shared list the manager shows.
      item.ImageIndex = ServiceManager.Images.GetImageIndex(imageIndex);
      barManager.Items.Add(item);
      return item;
    }

    public static BarButtonItem AddToolButton(Bar toolBar, string text, string hint, int imageIndex)
    {
      return AddToolButton(toolBar, text, hint, imageIndex, false);
    }
    
    /// <summary>
    /// The button is registered in the manager's Items by AddButton and then linked onto this
    /// toolbar; beginGroup marks the link as the start of a new group.
    /// </summary>
    public static BarButtonItem AddToolButton(Bar toolBar, string text, string hint, int imageIndex, bool beginGroup)
    {
      BarButtonItem item = AddButton(toolBar.Manager, text, hint, imageIndex);
      toolBar.LinksPersistInfo.Add(new LinkPersistInfo(item, beginGroup));
      return item;
    }

    /// <summary>
    /// The combo box uses a repository item registered with the manager, so its editor settings
    /// stay tied to that manager. With DisableTextEditor the user cannot type text and can only
    /// choose from its items.
    /// </summary>
    public static BarEditItem AddToolComboBox(Bar toolBar, string text, string hint, int width, bool beginGroup)
    {
      RepositoryItemComboBox riComboBox = new RepositoryItemComboBox();
      riComboBox.AutoComplete = false;
      riComboBox.AllowFocused = false;
      riComboBox.TextEditStyle = TextEditStyles.DisableTextEditor;
      riComboBox.EditValueChangedFiringMode = EditValueChangedFiringMode.Buffered;
      toolBar.Manager.RepositoryItems.Add(riComboBox);
      BarEditItem item = new BarEditItem(toolBar.Manager, riComboBox);
      item.Width = width;
      item.Enabled = true;
      item.Caption = text;
      // The caption is painted only when text is given; with null or empty text the item keeps its
      // default paint style.
      if (!string.IsNullOrEmpty(text))
        item.PaintStyle = BarItemPaintStyle.Caption;
      toolBar.Manager.Items.Add(item);
      toolBar.LinksPersistInfo.Add(new LinkPersistInfo(item, beginGroup));
      return item;
    }
    
    public static ComboBoxEdit GetActiveComboBoxEdit(BarManager manager)
    {
      // This is a direct cast, so any active editor that is not a ComboBoxEdit throws
      // InvalidCastException; when no editor is active, null passes through as null.
      return (ComboBoxEdit) manager.ActiveEditor;
    }
    
    public static RepositoryItemComboBox GetRepositoryItemComboBox(BarEditItem toolComboBox)
    {
      return (RepositoryItemComboBox) toolComboBox.Edit;
    }
    
    public static void EndInitBarManager(BarManager barManager)
    {   
      barManager.EndInit();
      // This resumes the container passed to BeginInitBarManager, because that container was
      // stored in Form.
      barManager.Form.ResumeLayout(true);
    }
    
    /// <summary>
    /// The grid is returned inside BeginInit, with its view and the container's layout also
    /// pending, so columns can be added before EndInitGrid finishes the setup.
    /// </summary>
    public static CustomGridControl BeginInitGrid(Control containerControl, string emptyLabelText)
    {
      containerControl.SuspendLayout();
      CustomGridControl gridControl = new CustomGridControl();
      gridControl.BeginInit();
      gridControl.AllowDisplayCurrentText = true;
      gridControl.TabStop = true;
      gridControl.Dock = DockStyle.Fill;
      gridControl.ColumnsToSearch = null;
      gridControl.CurrentPageOffset = 0;
      gridControl.EditImmediatelly = true;
      gridControl.FirstSearch = false;
      gridControl.Name = "gridControl";
      gridControl.PopupMenu = null;
      gridControl.Visible = true;

      // This view becomes both the only entry in ViewCollection and MainView, and the other
      // helpers cast MainView back to GridView.
      GridView viewBackup = new GridView();
      viewBackup.BeginInit();
      viewBackup.GridControl = gridControl;
      viewBackup.Name = "gvBackupListView";
      viewBackup.OptionsCustomization.AllowColumnMoving = false;
      viewBackup.OptionsCustomization.AllowFilter = false;
      viewBackup.OptionsNavigation.UseTabKey = false;
      viewBackup.OptionsView.ShowGroupPanel = false;
      viewBackup.OptionsView.ShowIndicator = false;
      viewBackup.OptionsSelection.MultiSelect = false;
      viewBackup.OptionsSelection.EnableAppearanceFocusedCell = false;
      viewBackup.OptionsSelection.EnableAppearanceHideSelection = false;
      gridControl.ViewCollection.Add(viewBackup);
      gridControl.MainView = viewBackup;

      // The grid is added to the container here, so in EndInitGrid gridControl.Parent is the
      // container whose layout was suspended.
      containerControl.Controls.Add(gridControl);

      // add empty label in grid
      if (!string.IsNullOrEmpty(emptyLabelText))
      {
        // empty label
        Label lbEmpty = new Label();
        lbEmpty.AutoSize = false;
        lbEmpty.TextAlign = ContentAlignment.MiddleCenter;
        lbEmpty.Dock = DockStyle.Fill;
        lbEmpty.BackColor = Color.Transparent;
        lbEmpty.Name = "lbEmpty";
        lbEmpty.Text = emptyLabelText;
        gridControl.Controls.Add(lbEmpty);

        // empty label visible
        viewBackup.RowCountChanged += delegate
          {
            lbEmpty.Visible = viewBackup.RowCount == 0;
          };
      }

      return gridControl;
    }

    public static DevExpress.XtraGrid.Columns.GridColumn AddGridColumn(CustomGridControl gridControl, string name, string caption)
    {
      GridView view = (GridView)gridControl.MainView;
      DevExpress.XtraGrid.Columns.GridColumn column = new DevExpress.XtraGrid.Columns.GridColumn();
      column.FieldName = name;
      column.Name = name;
      column.Caption = caption;
      column.OptionsColumn.AllowEdit = false;
      column.OptionsColumn.AllowFocus = false;
      column.Visible = true;
      // VisibleIndex is the column count before the add, so columns appear in call order: the
      // first gets 0, the second 1, and so on.
      column.VisibleIndex = view.Columns.Count;
      view.Columns.Add(column);
      return column;
    }
    
    public static void EndInitGrid(CustomGridControl gridControl)
    {
      GridView viewBackup = (GridView)gridControl.MainView;
      // The view's EndInit runs before the grid's, matching the order in which BeginInitGrid
      // started them.
      viewBackup.EndInit();
      gridControl.EndInit();
      gridControl.Parent.ResumeLayout(true);
    }
    
    public static DataRowView GetGridSelectedRow(CustomGridControl gridControl)
    {
      GridView viewBackup = (GridView) gridControl.MainView;
      // This returns null when no row or more than one row is selected, so callers get a row only
      // for a single selection.
      if (viewBackup.SelectedRowsCount != 1)
        return null;
      return (DataRowView) viewBackup.GetRow(viewBackup.GetSelectedRows()[0]);
    }

    /// <summary>
    /// When nothing is selected this returns an empty array, not null.
    /// </summary>
    public static DataRowView[] GetGridSelectedRows(CustomGridControl gridControl)
    {
      GridView viewBackup = (GridView)gridControl.MainView;
      List<DataRowView> res = new List<DataRowView>();
      foreach (int i in viewBackup.GetSelectedRows())
        res.Add((DataRowView) viewBackup.GetRow(i));
      return res.ToArray();
    }

    /// <summary>
    /// The predicate is applied to DataTable rows in data-source order, and the first match is
    /// selected and focused. GetRowHandle converts the data-source index into the view's row
    /// handle.
    /// </summary>
    public static void SelectGridRow(CustomGridControl gridControl, Predicate<DataRow> checkRowDelegate)
    {
      GridView viewBackup = (GridView)gridControl.MainView;
      DataTable dataTable = (DataTable) gridControl.DataSource;
      for (int i = 0; i < dataTable.Rows.Count; i++)
      {
        if (!checkRowDelegate(dataTable.Rows[i]))
          continue;
        viewBackup.SelectRow(viewBackup.GetRowHandle(i));
        viewBackup.FocusedRowHandle = viewBackup.GetRowHandle(i);
        // Scanning stops at the first match, so later rows that also match are left unselected.
        return;
      }
      // This is reached only when no row matches, including for an empty table, and it leaves
      // nothing selected.
      viewBackup.ClearSelection();
    }
    
    public static ComboBoxEdit CreateComboBoxEdit()
    {
      return new ComboBoxEdit();
    }
    
    /// <summary>
    /// With DisableTextEditor the user can pick items from the list but cannot type free text.
    /// </summary>
    public static ComboBoxWithActiveItem CreateComboBoxWithActiveItem()
    {
      ComboBoxWithActiveItem comboBoxEdit = new ComboBoxWithActiveItem();
      comboBoxEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
      return comboBoxEdit;
    }
  }
}
