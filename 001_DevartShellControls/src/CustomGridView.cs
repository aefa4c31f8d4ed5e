/*
 * Extends the XtraGrid grid view with custom column customization, filtering, sorting, best-fit
 * sizing and editing behaviour. A ColumnViewHelper is created in the constructor and supplies the
 * bar manager for the grid context menu. Filter dialogs and the column customization form are
 * wired to F1 help keywords. BestFitColumns sets the inBestFit flag around each width calculation
 * so that RaiseCustomColumnDisplayText measures only the first line of text. If the layout is not
 * ready, BestFitColumns is deferred and replayed from LayoutChanged. Several hooks depend on flags
 * that callers set beforehand, such as KeepSelection and AllowEditorNullInput.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Wintellect.PowerCollections;
using Devart.Shell.Utils;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.Data;
using DevExpress.XtraGrid.Views;
using DevExpress.Utils.Drawing;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Filter;
using DevExpress.XtraGrid.Views.Grid.Handler;
using DevExpress.XtraGrid.FilterEditor;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.Utils.Paint;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Base.Handler;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Columns.Serializing;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Container;

namespace Devart.Shell.Controls
{
  /// <summary>
  /// CustomGridView
  /// </summary>
  public class CustomGridView : GridView
  {
    protected bool isDisposing;
    ColumnViewHelper helper;
    /// <summary>
    /// One-shot flag: when set, the next focused-row change is swallowed and the flag is cleared,
    /// so it affects exactly one change.
    /// </summary>
    bool keepSelection;
    bool allowEditorNullInput;
    bool alwaysShowHint;
    bool useGdiPlusPainter;
    bool inBestFit;
    /// <summary>
    /// Created lazily by FromCustomizeColumns and thrown away whenever
    /// AllowReorderingDuringCustomization changes, so the form always reflects the current flag.
    /// </summary>
    private FormCustomizeColumns customizationForm;
    private bool allowReorderingDuringCustomization;
    private string customizationHelpKeyword = CommonHelpKeywords.VisibleColumns;
    /// <summary>
    /// Built on first access of Handler and then reused for the life of the view.
    /// </summary>
    private BaseViewHandler viewHandler;

    #region Constructors (1) 

    /// <summary>
    /// CustomGridView constructor
    /// </summary>
    public CustomGridView()
    {
      // Goes through a virtual factory so a subclass can supply its own helper, and it runs before
      // the event wiring in InitializeComponent.
      this.helper = CreateColumnViewHelper();
      this.InitializeComponent();
    }

    #endregion Constructors 

    #region Properties (10) 

    public ColumnViewHelper Helper
    {
      get { return this.helper; }
    }

    public bool KeepSelection
    {
      get { return this.keepSelection; }
      set { this.keepSelection = value; }
    }

    public bool UseGdiPlusPainter
    {
      get { return this.useGdiPlusPainter; }
      set { this.useGdiPlusPainter = value; }
    }

    public bool AlwaysShowHint
    {
      get { return this.alwaysShowHint; }
      set { this.alwaysShowHint = value; }
    }

    public bool AllowEditorNullInput
    {
      get { return this.allowEditorNullInput; }
      set { this.allowEditorNullInput = value; }
    }

    public bool AllowReorderingDuringCustomization
    {
      get { return this.allowReorderingDuringCustomization; }
      set
      {
        // Changing the flag disposes the cached form, so the next ColumnsCustomization call builds
        // a new one with the new setting.
        if (this.allowReorderingDuringCustomization == value) return;
        if (customizationForm != null)
        {
          this.customizationForm.Dispose();
          this.customizationForm = null;
        }
        this.allowReorderingDuringCustomization = value;
      }
    }

    public string CustomizationHelpKeyword
    {
      get { return customizationHelpKeyword; }
      set { customizationHelpKeyword = value; }
    }

    protected bool AllowHeaders { get; set; }

    protected internal override bool CanShowHint
    {
      // Hints show when the base view allows them or when AlwaysShowHint is set.
      get { return base.CanShowHint | this.alwaysShowHint; }
    }

    #endregion Properties 

    #region Methods (23) 

    // Public Methods (12) 
    public override void ColumnsCustomization(Point showPoint)
    {
      // hack: showPoint Points to a spot in the customization window, instead of the bottom left corner for the customization window
      this.FromCustomizeColumns.ShowDialog();
    }

    // Protected Methods (11) 

    protected override void DoChangeFocusedRowInternal(int newRowHandle, bool updateCurrentRow)
    {
      // Consumes the flag: the focus stays on the current row for this one call, and later calls
      // behave normally.
      if (this.keepSelection)
      {
        this.keepSelection = false;
        return;
      }
      base.DoChangeFocusedRowInternal(newRowHandle, updateCurrentRow);
    }

    protected override void Dispose(bool disposing)
    {
      this.isDisposing = true;
      if (disposing)
      {
        // Detaches the handler attached in InitializeComponent before the helper is released.
        this.SelectionChanged -= this.ViewSelectionChanged;

        if (helper != null)
        {
          helper.Dispose();
          helper = null;
        }
      }
      base.Dispose(disposing);
    }

    protected internal override void DoShowGridMenu(GridMenuEventArgs e)
    {
      RaiseShowGridMenu(e);
      // Handlers of the ShowGridMenu event can veto the menu by clearing Allow, and then nothing
      // is shown.
      if (!e.Allow) return;
      ColumnViewHelper.DoShowGridMenu(this.helper.BarManager, e);
    }

    protected internal override void RaiseInvalidValueException(DevExpress.XtraEditors.Controls.InvalidValueExceptionEventArgs e)
    {
      // Replaces the editor's error text with the resource message, using the literal NULL when
      // there is no value.
      e.ErrorText = string.Format(ErrorsRes.EditorInvalidValue, e.Value == null ? "NULL" : e.Value.ToString());
      base.RaiseInvalidValueException(e);
    }

    protected override Form CreateFilterBuilderDialog(FilterColumnCollection filterColumns, FilterColumn defaultFilterColumn)
    {
      // The filter builder gets a minimum size and an F1 handler that opens the filter builder
      // help keyword.
      FilterBuilder builder = new CustomFilterBuilder(filterColumns, GridControl.MenuManager, GridControl.LookAndFeel, this, defaultFilterColumn);
      builder.MinimumSize = new Size(300, 150);
      builder.HelpRequested += FilterBuilder_HelpRequested;
     
      return builder;
    }

    protected override FilterCustomDialog CreateCustomFilterDialog(GridColumn column)
    {
      FilterCustomDialog dlg = base.CreateCustomFilterDialog(column);
      ServiceManager.Windows.AdjustControlsStyle(dlg);
      dlg.HelpRequested += CustomFilter_HelpRequested;
      return dlg;
    }

    protected override object[] GetFilterPopupValues(GridColumn column, bool showAll)
    {
      // The ordered set uses the data controller's value comparer, so popup values come out sorted
      // and without duplicates.
      OrderedSet<object> values = new OrderedSet<object>((x, y) => DataController.ValueComparer.Compare(x, y));

      int maxCount = OptionsFilter.ColumnFilterPopupMaxRecordsCount;
      // Independent of the options cap: the scan stops once this many distinct values have been
      // collected.
      int maxCountLimit = 303;

      bool shouldRoundDateTime = IsRoundDateTime(column);

      if (!DataController.IsReady || !DataController.IsColumnValid(column.ColumnHandle))
        return null;
      bool needDisplayText = false;
      // When the sort client sorts by display text, the popup lists display text instead of raw
      // values.
      if ((this.DataController.SortClient != null) && this.DataController.SortClient.RequireDisplayText(this.DataController.Columns[column.ColumnHandle]))
        needDisplayText = true;
      if (!DataController.IsReady)
        return null;
      // showAll scans every source row, otherwise only the rows that pass the current filter. The
      // count is trimmed to ColumnFilterPopupMaxRecordsCount unless that option is -1.
      int count = showAll ? DataController.ListSourceRowCount : DataController.GetVisibleListSourceRowCount(((DataController)this.DataController).FilterHelper.VisibleListSourceRows);
      if (maxCount != -1 && count > maxCount)
        count = maxCount;

      if (!DataController.IsColumnValid(column.ColumnHandle) || count < 1)
        return null;
      DataColumnInfo columnInfo = DataController.Columns[column.ColumnHandle];
      // Rounding applies only to raw DateTime or nullable DateTime columns, never to display text.
      bool canRoundDateTime = !needDisplayText && (columnInfo.Type.Equals(typeof(DateTime)) || columnInfo.Type.Equals(typeof(DateTime?)));

      for (int n = 0; n < count; n++)
      {
        int currentRow = showAll ? n : ((DataController)this.DataController).FilterHelper.VisibleListSourceRows.GetRow(n);
        object val = DataController.Helper.GetRowValue(currentRow, column.ColumnHandle);

        if (needDisplayText)
          val = DataController.SortClient.GetDisplayText(currentRow, columnInfo, val);
        // Null, DBNull and non-comparable values are skipped, because the ordered set must compare
        // every entry.
        if (val == null || val is DBNull) continue;
        if (!(val is IComparable)) continue;
        // The time part is dropped, so 09:15 and 17:40 on the same day collapse into a single
        // popup entry for that day.
        if (canRoundDateTime && shouldRoundDateTime && val is DateTime)
        {
          DateTime dtValue = (DateTime)val;
          val = new DateTime(dtValue.Year, dtValue.Month, dtValue.Day);
        }
        values.Add(val);
        if (values.Count >= maxCountLimit)
          break;
      }
      return values.ToArray();
    }

    protected override void RaiseShownEditor()
    {
      base.RaiseShownEditor();
      // Selects the whole text by setting start 0 and maximal length instead of calling SelectAll.
      if (OptionsBehavior.AutoSelectAllInEditor)
      {
        if (this.ActiveEditor is TextEdit)
        {
          // HACK: XtraGrid and other controls calls SelectAll to TextEdit on Enter event
          // TextEdit::SelectAll method works wrong sometime
          // we use SelectionStart = 0; SelectionLength = Int32.Max to select text of the TextEdit    
          TextEdit edit = (TextEdit)this.ActiveEditor;
          edit.SelectionStart = 0;
          edit.SelectionLength = Int32.MaxValue;
        }
      }
    }    
    #endregion Methods 

    #region ResharperTeam
    /// <summary>
    /// For a group row, returns that group's child count. Without grouping, returns RowCount.
    /// Otherwise it walks group row handles downward from -1 and sums the children of groups on the
    /// deepest level (GroupCount - 1), which gives the number of data rows.
    /// </summary>
    protected internal int GetRealDataRowCount(int rowHandle)
    {
      if (IsGroupRow(rowHandle))
        return GetChildRowCount(rowHandle);
      if (this.GroupCount == 0)
        return RowCount;
      int childCount = 0;
      for (int groupRowHandle = -1; IsValidRowHandle(groupRowHandle); groupRowHandle--)
        if (GetRowLevel(groupRowHandle) == this.GroupCount - 1)
          childCount += GetChildRowCount(groupRowHandle);
      return childCount;
    }
    #endregion	
    #region Methods - ProtectedInternal (9) 
    protected internal override ViewDrawArgs CreateDrawArgs(DXPaintEventArgs e, GraphicsCache cache)
    {
      ViewDrawArgs args = base.CreateDrawArgs(e, cache);
      // With UseGdiPlusPainter the draw cache paints through XPaint instead of the default
      // painter.
      if (useGdiPlusPainter)
        args.Cache.Paint = new XPaint();
      return args;
    }

    protected internal override void DoMouseSortColumn(GridColumn column, Keys key)
    {
      // Does nothing if the column can't be sorted or the current row's edits cannot be committed.
      if (!CanSortColumn(column)) return;
      if (!UpdateCurrentRow()) return;
      ColumnSortOrder order = ColumnSortOrder.None;
      // Synchronization and a data-update lock wrap the whole change, so clearing the sort and
      // setting the new order are applied as one update. The finally blocks release both locks
      // even on failure.
      BeginSynchronization();
      try
      {
        // this lock is for Clear and ToggleSortOrder
        BeginDataUpdate();
        try
        {
          // Click cycle: None goes to Ascending, and Ascending goes to Descending. Ctrl+click on
          // an Ascending column leaves order None and removes its sort. Descending falls through
          // to None.
          switch (column.SortOrder)
          {
            case ColumnSortOrder.None:
              order = ColumnSortOrder.Ascending;
              break;
            case ColumnSortOrder.Ascending:
              if (key != Keys.Control)
                order = ColumnSortOrder.Descending;
              break;
          }
          // Shift or Ctrl keep the other sorted columns. A plain click on an ungrouped column
          // first clears every sort, so this column becomes the only sort key.
          switch (key)
          {
            case Keys.Shift:
              break;
            case Keys.Control:
              break;
            default:
              // KeyIsPressed = false
              if (column.GroupIndex == -1)
                // if column is not grouped
                ClearSorting();
              else
                if (column.SortOrder == ColumnSortOrder.Descending)
                  // this condition is for OptionsCustomization.AllowSortClear = false: reset filter after click on sorted descending column
                  order = ColumnSortOrder.Ascending;
              break;
          }
          OnBeforeMouseSortColumn();
          column.SortOrder = order;
        }
        finally
        {
          EndDataUpdateCore(true);
        }
      }
      finally
      {
        EndSynchronization();
      }
      // Other views synchronized with this one are told that the column settings changed.
      if (CanSynchronized)
        OnViewPropertiesChanged(SynchronizationMode.Columns);
    }

    public override int CalcColumnBestWidth(GridColumn column)
    {
      // The flag is set only during the base calculation, and the finally block resets it even if
      // the calculation throws.
      this.inBestFit = true;
      try
      {
        return base.CalcColumnBestWidth(column);
      }
      finally
      {
        this.inBestFit = false;
      }
    }

    /// <summary>
    /// Set when BestFitColumns is called before the layout can be calculated. LayoutChanged checks
    /// it and reruns the fit.
    /// </summary>
    private bool doBestFitWhenReady = false;
    
    public override void BestFitColumns()
    {
      // Records the request and returns, and LayoutChanged repeats the call once the view info is
      // ready.
      if (!ViewInfo.IsReady || !CanCalculateLayout)
      {
        doBestFitWhenReady = true;
        return;
      }
      doBestFitWhenReady = false;
      

      Cursor old = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;
      try
      {
        CheckLoaded();
        int columnWidthSum = 0;
        
        // A detail view with zero width is first laid out at its master row's detail size, so
        // column widths can be measured.
        if (ParentView != null)
        {
          Rectangle viewRects = ViewInfo.ViewRects.Bounds;
          if (viewRects.Width == 0)
            ViewInfo.Calc(null, new Rectangle(new Point(0, 0), ((GridViewInfo)ParentView.ViewInfo).CalcDetailRowSize(this.ParentInfo.MasterRow.ParentControllerRow)));
        }

        
        foreach (GridColumn column in this.Columns)
        {
          if (CanResizeColumn(column))
          {
            int width = CalcColumnBestWidth(column);
            width = Math.Max(GetColumnMinWidth(column), width);
            // Extra measuring runs only when the view has data rows. It never lets the width fall
            // below GetColumnMinWidth and caps it at GetColumnMaxWidth when that is positive.
            if (this.GetRealDataRowCount(0) > 0)
            {
              GridCellInfo cell = new GridCellInfo();
              cell.Appearance = PaintAppearance.Row;
              cell.ColumnInfo = new GridColumnInfoArgs(column);
              cell.ColumnInfo.Bounds = new Rectangle(0, 0, 100, 20);
              cell.RowInfo = new GridDataRowInfo(ViewInfo, 0, 0);
              ViewInfo.CreateCellEditViewInfo(cell, true);
              // For right-aligned cells, a sample text is measured in a 100×20 dummy cell. The
              // result plus a 100-pixel margin, minus the cell's value area, plus the column
              // indent, becomes a lower bound for the width.
              if (cell.ViewInfo.PaintAppearance.HAlignment == DevExpress.Utils.HorzAlignment.Far)
              {
                cell.Bounds = new Rectangle(cell.ColumnInfo.Bounds.Left, cell.RowInfo.Bounds.Top + cell.RowInfo.RowLineHeight * cell.ColumnInfo.Info.StartRow, 
                  cell.ColumnInfo.Bounds.Width, cell.RowInfo.RowLineHeight * cell.ColumnInfo.Info.RowCount);
                ViewInfo.CalcRowCellDrawInfoCore(cell.RowInfo, cell.ColumnInfo, cell, null, false);
                cell.ViewInfo.SetDisplayText("999,99"); // needed for correct size calculation
                int indent = GetColumnIndent(column);
                int minWidth = cell.ViewInfo.CalcBestFit(ViewInfo.GInfo.AddGraphics(null)).Width + 100;
                width = Math.Max(minWidth - cell.CellValueRect.Size.Width + indent, width);
              }
              if (GetColumnMaxWidth(column) > 0)
                width = Math.Min(GetColumnMaxWidth(column), width);
            }
            column.width = width;
          }
        }
        List<GridColumn> columnsWithWidthMoreThanMax = new List<GridColumn>();
        int moreMaxWidthColumnIndex = -1;
        int totalWidth = ViewInfo.ViewRects.ColumnPanelWidth;
        // Any resizable visible column wider than a third of the column panel is a candidate for
        // shrinking, but only when the widths together overflow the panel.
        int maxColumnSize = totalWidth / 3;
        foreach (GridColumn column in this.VisibleColumns)
        {
          columnWidthSum += column.Width;
          if (column.Width > maxColumnSize && CanResizeColumn(column))
            columnsWithWidthMoreThanMax.Add(column);
        }
        if (columnWidthSum > ViewInfo.ViewRects.ColumnPanelWidth && columnsWithWidthMoreThanMax.Count > 0)
        {
          int decreaseBy = 0;
          columnsWithWidthMoreThanMax.ForEach(x => decreaseBy += x.Width - maxColumnSize);

          // Example: panel 600 gives a cap of 200. Widths 300, 250 and 100 sum to 650, and the
          // excess over the cap is 150. Each oversized column gets (600 - 650 + 150) / 2 = 50 on
          // top of the cap, so both become 250 and the total fits 600 exactly. A negative share is
          // clamped to 0.
          int distributeBy = (totalWidth - columnWidthSum + decreaseBy) / columnsWithWidthMoreThanMax.Count;
          if (distributeBy < 0)
            distributeBy = 0;
          if (moreMaxWidthColumnIndex > -1 && this.Columns[moreMaxWidthColumnIndex].Width - decreaseBy > maxColumnSize)
            this.Columns[moreMaxWidthColumnIndex].Width -= decreaseBy;
          else
            for (int i = 0; i < columnsWithWidthMoreThanMax.Count; i++)
            {
              GridColumn column = columnsWithWidthMoreThanMax[i];
              // A candidate already narrower than the target keeps its width, and its unused room
              // is split among the remaining candidates. The last candidate is always set to the
              // target.
              if (column.Width < maxColumnSize + distributeBy && i < columnsWithWidthMoreThanMax.Count - 1)
                distributeBy += (maxColumnSize + distributeBy - column.Width) / (columnsWithWidthMoreThanMax.Count - i - 1);
              else
                column.Width = maxColumnSize + distributeBy;
            }
        }
        // Recomputes the view info from the new widths and relayouts. That relayout passes through
        // LayoutChanged, where the deferred flag is already cleared.
        ViewInfo.RecalcColumnWidthes();
        LayoutChanged();
      }
      finally
      {
        Cursor.Current = old;
      }
    }

    public override void LayoutChanged()
    {
      base.LayoutChanged();
      // Replays a best fit that was requested before the layout was ready.
      if (doBestFitWhenReady)
        BestFitColumns();
    }

    protected internal override void RaiseCustomColumnDisplayText(CustomColumnDisplayTextEventArgs e)
    {
      base.RaiseCustomColumnDisplayText(e);
      if (this.inBestFit)
      {
        // During best fit, display text is cut at the first CR or LF, so multi-line values are
        // sized by their first line only.
        int index = e.DisplayText.IndexOfAny(new char[] { '\r', '\n' });
        if (index > -1)
          e.DisplayText = e.DisplayText.Substring(0, index);
      }
    }
    
    protected override void GetHeadersText(StringBuilder sb)
    {
      // Header text is copied only when the AllowHeaders property is set. Otherwise nothing is
      // added to the builder.
      if (AllowHeaders)
        base.GetHeadersText(sb);
    }

    protected internal override void SelectFocusedCellCore(KeyEventArgs e)
    {
      // Only a plain left-button action on an already selected data cell, with no modifier keys
      // and no focused column, takes the simple SelectFocusedCell path. Every other case uses the
      // base key-aware logic.
      if (!IsCellSelect || ModifierKeys != 0
        || (FocusedColumn != null || IsGroupRow(FocusedRowHandle) || Control.MouseButtons != MouseButtons.Left) ||
        !IsCellSelected(FocusedRowHandle, FocusedColumn))
      {
        base.SelectFocusedCellCore(e);
      }
      else
        base.SelectFocusedCell();
    }

    protected override string GetRowCellDisplayTextCore(int rowHandle, GridColumn column, BaseEditViewInfo bev, object value)
    {

      // Check editors show the text of true or false, and the indeterminate state shows the
      // editor's NullText.
      if (bev is CheckEditViewInfo)
      {
        bev.EditValue = value;
        switch (((CheckEditViewInfo)bev).CheckState)
        {
          case CheckState.Checked:
            return true.ToString();
          case CheckState.Unchecked:
            return false.ToString();
          case CheckState.Indeterminate:
            return bev.Item.NullText;
        }
      }
      return base.GetRowCellDisplayTextCore(rowHandle, column, bev, value);
    }

    protected override void OnActiveEditor_ValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
    {
      // Unless AllowEditorNullInput is set, an editor change to null is cancelled before the base
      // handler runs.
      if (!this.AllowEditorNullInput && e.NewValue == null)
        e.Cancel = true;
      base.OnActiveEditor_ValueChanging(sender, e);
    }
    #endregion 


    protected virtual ColumnViewHelper CreateColumnViewHelper()
    {
      return new ColumnViewHelper(this);
    }

    #region Methods - ProtectedOverride (2) 

    protected internal override BaseView CreateInstance()
    {
      // Clones share this view's grid control.
      CustomGridView ret = new CustomGridView();
      ret.SetGridControl(this.GridControl);
      return ret;
    }

    protected internal override BaseViewHandler Handler
    {
      get
      {
        if (viewHandler == null)
          viewHandler = new CustomGridHandler(this);
        return viewHandler;
      }
    }

    #endregion Methods 

    #region Methods - Private (6) 

    /// <summary>
    /// Best fit measures at most 10 rows.
    /// </summary>
    private void InitializeComponent()
    {
      this.SelectionChanged += this.ViewSelectionChanged;
      this.ShowingEditor += this.CustomGridView_ShowingEditor;
      this.BestFitMaxRowCount = 10;
    }

    private void customizationForm_HelpRequested(object sender, HelpEventArgs hlpevent)
    {
      MiscUtils.ShowHelpFromF1Keyword(customizationHelpKeyword);
    }

    private void ViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // After a Ctrl+A refresh that leaves exactly two rows selected, the focused row is
      // repainted.
      if (e.Action == CollectionChangeAction.Refresh && State == GridState.CtrlA && SelectedRowsCount == 2)
        this.InvalidateRow(FocusedRowHandle);
    }

    private void CustomGridView_ShowingEditor(object sender, CancelEventArgs e)
    {
      // Editing is blocked when the underlying DataTable column is read-only. Rows that are not
      // DataRows, or fields without a matching column, are left as they are.
      DataRow row = GetDataRow(FocusedRowHandle);
      GridColumn column = FocusedColumn;
      if ((row != null) && ((column != null)))
      {
        DataColumn dataColumn = row.Table.Columns[column.FieldName];
        if (dataColumn != null)
          e.Cancel = dataColumn.ReadOnly;
      }
    }

    /// <summary>
    /// ColumnsCustomization shows this form modally, and it is reused across calls until the
    /// reordering flag changes or it is disposed.
    /// </summary>
    protected virtual FormCustomizeColumns FromCustomizeColumns
    {
      get
      {
        if (this.customizationForm == null)
        {
          this.customizationForm = new FormCustomizeColumns(this, this.allowReorderingDuringCustomization);
          this.customizationForm.HelpRequested += customizationForm_HelpRequested;
        }
        return this.customizationForm;
      }
    }

    /// <summary>
    /// The two dialog help handlers open fixed help keywords, while the customization form uses the
    /// CustomizationHelpKeyword property.
    /// </summary>
    void FilterBuilder_HelpRequested(object sender, HelpEventArgs hlpevent)
    {
      MiscUtils.ShowHelpFromF1Keyword(CommonHelpKeywords.FilterBuilderDialog);
    }
    void CustomFilter_HelpRequested(object sender, HelpEventArgs hlpevent)
    {
      MiscUtils.ShowHelpFromF1Keyword(CommonHelpKeywords.CustomFilterDialog);
    }
    #endregion Methods
  }
}
