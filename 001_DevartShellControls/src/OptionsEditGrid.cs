/*
 * Displays an option group as a grid in which each row is one option, grouped under image category
 * rows, with a check box for the value, a read-only text column and an optional ellipsis button
 * column. EditOptionGroup reads the group's categories and options from OptionGroupInfo and fills
 * a category combo and the DataTable dtOptions that the grid is bound to. Values are read and
 * written through the controller when there is one, otherwise through the option group itself.
 * Mouse, Space and F2 input change the Value cell or open a special editor; committed row changes
 * reach dtOptions_RowChanged, which calls SetOptionValue, and UpdateGUI then redraws every option
 * queued in optionsToRefresh. The shared loading flag keeps writes the control makes to rows
 * itself from being sent back to the option group.
 */
#region Usings

using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

using DevExpress.XtraEditors.Repository;

using Devart.Shell.Utils;

#endregion

namespace Devart.Shell.Controls
{
  /// <summary>
  /// Represents the options editor control
  /// </summary>
  public sealed class OptionsEditGrid : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="OptionsEditGrid"/> class
    /// </summary>
    public OptionsEditGrid()
      : base()
    {
      // InitializeComponent must run first because InitializeGrid works on the grid, columns and
      // repository items that it creates.
      InitializeComponent();
      InitializeGrid();

      // Categories are kept both by Id for lookups and as a list whose sorted order drives the
      // category combo.
      categoryTable = new Dictionary<string, CategoryInfoAttribute>();
      categoryList = new List<CategoryInfoAttribute>();

      optionTable = new Dictionary<string, OptionInfo>();
      optionList = new List<OptionInfo>();
    }

    #region Properties

    /// <summary>
    /// Gets the option group whose options are currently displayed.
    /// </summary>
    public IOptionGroup OptionGroup
    {
      get { return this.optionGroup; }
    }

    /// <summary>
    /// Gets the option group controller
    /// </summary>
    public IOptionGroupController Controller
    {
      get { return this.controller; }
    }

    /// <summary>
    /// Gets the option edit context.
    /// </summary>
    public object Context
    {
      get { return this.editContext; }
    }

    /// <summary>
    /// Gets or set the category to be displayed.
    /// </summary>
    public string DisplayCategory
    {
      get { return this.displayCategory; }
      set
      {
        // string.Equals also copes with null, so assigning the current value again does not
        // rebuild the filter.
        if (!string.Equals(displayCategory, value))
        {
          this.displayCategory = value;
          this.ApplyCategoryFilter();
        }
      }
    }

    /// <summary>
    /// Gets the list of categories belonging to the specified option group.
    /// </summary>
    public IList<CategoryInfoAttribute> Categories
    {
      get { return this.categoryList; }
    }

    /// <summary>
    /// Gets the list of options belonging to the specified option group.
    /// </summary>
    public IList<OptionInfo> Options
    {
      get { return this.optionList; }
    }

    /// <summary>
    /// Gets or sets the substring used as a filter for option names.
    /// </summary>
    public string OptionFilter
    {
      get { return this.optionFilter; }
      set
      {
        if (!string.Equals(this.optionFilter, value))
        {
          this.optionFilter = value;

          // Builds a LIKE filter on the Text column after escaping LIKE special characters;
          // doubling apostrophes keeps input such as "it's" inside the quoted literal as 'it''s'.
          // A null or empty filter removes the filter.
          if (!string.IsNullOrEmpty(optionFilter))
            this.gcText.FilterInfo = new DevExpress.XtraGrid.Columns.ColumnFilterInfo(
                string.Format("[{0}] LIKE '%{1}%'", this.gcText.Name, DevExpress.Data.Filtering.Helpers.LikeData.Escape(this.optionFilter).Replace("'", "''")));
          else
            this.gcText.ClearFilter();
        }
      }
    }

    /// <summary>
    /// Gets the number of the options and categories that are visible in the grid.
    /// </summary>
    public int VisibleItemCount
    {
      get 
      {
        // RowCount counts group rows as well as data rows, so categories are included in the
        // result.
        if (this.gridView == null)
          return 0;

        return this.gridView.RowCount;
      }
    }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the current option or categoty is changed
    /// </summary>
    public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

    /// <summary>
    /// Occurs when value is changed
    /// </summary>
    public event EventHandler<SelectedItemChangedEventArgs> ValueChanged;

    private void OnValueChanged()
    {
      // Raises ValueChanged only when a data row is focused; when a category row is focused
      // nothing is sent.
      if (ValueChanged == null)
        return;

      string category;
      string option;
      if (!GetCurrentRowInfo(out category, out option))
      {
        ValueChanged(this, GetCurrentOption(option));
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Opens the specified option group.
    /// </summary>
    /// <param name="optionGroup">
    /// The option group which options are to be edited.
    /// </param>
    /// <param name="context">
    /// The option edit context.
    /// </param>
    public void EditOptionGroup(IOptionGroup optionGroup, object context)
    {
      // While loading is true, clearing and filling dtOptions is not treated as user edits by
      // dtOptions_RowChanged.
      this.loading = true;
      try
      {
        // All state is reset before the new group is stored, so passing a null group leaves an
        // empty grid with no controller.
        this.optionGroup = null;
        this.controller = null;
        this.editContext = null;

        this.categoryTable.Clear();
        this.categoryList.Clear();
        
        this.optionTable.Clear();
        this.optionList.Clear();
        
        this.dtOptions.Clear();
        
        this.optionGroup = optionGroup;
        this.editContext = context;

        if (optionGroup != null)
        {
          Type optionGroupType = optionGroup.GetType();
          // A controller from the type's metadata takes precedence; otherwise the group is used if
          // it implements the controller interface itself, and if neither applies all access goes
          // straight to the group.
          OptionGroupInfo info = OptionGroupInfo.FromType(optionGroupType);
          this.controller = info.Controller;
          if (this.controller == null)
            this.controller = optionGroup as IOptionGroupController;

          // Categories must be loaded before the table is filled, because FillOptionDataTable
          // skips options whose category id is not in categoryTable.
          this.LoadCategories(info);
          this.FillCategoryCombo();

          this.LoadOptions(info);
          this.FillOptionDataTable();
        }
      }
      finally
      {
        this.loading = false;
      }

      // Runs after loading is cleared so that the category filter and group expansion apply to the
      // newly filled rows.
      this.ApplyCategoryFilter();
      gridView.ExpandAllGroups();
    }

    /// <summary>
    /// Updates the current grid representation of the options
    /// </summary>
    public void UpdateOptions()
    {
      this.loading = true;
      try
      {
        // Re-reads the value and text of every row in the table; loading stops these writes from
        // being sent back as edits.
        foreach (DataRow row in this.dtOptions.Rows)
        {
          this.UpdateOptionAppearance((string)row[this.colId], row);
        }
      }
      finally
      {
        this.loading = false;
      }
    }

    private void LoadCategories(OptionGroupInfo info)
    {
      this.categoryTable.Clear();
      this.categoryList.Clear();

      foreach (CategoryInfoAttribute category in info.Categories)
      {
        // Dictionary.Add throws if two categories share an Id; LoadOptions has the same rule for
        // option ids.
        this.categoryTable.Add(category.Id, category);
        this.categoryList.Add(category);
      }

      categoryList.Sort(new CategoryInfoAttributeComparer());
    }

    private void LoadOptions(OptionGroupInfo info)
    {
      this.optionTable.Clear();
      this.optionList.Clear();

      foreach (OptionInfo option in info.Options)
      {
        this.optionList.Add(option);
        this.optionTable.Add(option.Id, option);
      }

      // The same comparer is used by gridView_CustomColumnSort, so the list order and the grid's
      // sort order agree.
      optionList.Sort(this.optionInfoComparer);
    }

    private void FillCategoryCombo()
    {
      this.riCategory.Items.Clear();

      for (int i = 0; i < categoryList.Count; i++)
      {
        CategoryInfoAttribute category = categoryList[i];
        DevExpress.XtraEditors.Controls.ImageComboBoxItem item = new DevExpress.XtraEditors.Controls.ImageComboBoxItem();
        item.Description = category.Name;
        // Value is the category name, not its id, because the Category column stores names; the
        // combo matches cell values to item values to show the image and description.
        item.Value = category.Name;
        // The index refers to the image list that InitializeGrid assigns to
        // riCategory.SmallImages.
        item.ImageIndex = ServiceManager.Images.GetImageIndex(category.ImageId);
        this.riCategory.Items.Add(item);
      }
    }

    private void FillOptionDataTable()
    {
      this.dtOptions.Clear();

      // A row is added only if the option is visible, has a category, that category is loaded, and
      // the display text is not empty; an option whose controller and OptionInfo both give empty
      // text is skipped.
      for (int i = 0; i < optionList.Count; i++)
      {
        OptionInfo info = optionList[i];
        if (!IsOptionVisible(info.Id))
          continue;
        if (info.CategoryInfo == null)
          continue;
        if (!categoryTable.ContainsKey(info.CategoryInfoId)) // category hidden
          continue;
        if (string.IsNullOrEmpty(GetOptionDisplayText(info.Id)))
          continue;

        DataRow row = dtOptions.NewRow();
        row[colId.Ordinal] = info.Id;
        row[colCategory.Ordinal] = info.CategoryInfo.Name;
        // The cells are filled while the row is still detached; adding it afterwards commits the
        // complete row in one step.
        UpdateOptionAppearance(info.Id, row);

        dtOptions.Rows.Add(row);
      }
    }
    
    private void UpdateOptionAppearance(string optionName, DataRow row)
    {
      // A null row means look the option up by id with a linear search; an option that has no row,
      // such as a hidden one, is ignored.
      if (row == null)
      {
        for (int i=0; i<dtOptions.Rows.Count; i++)
        {
          if ((string)dtOptions.Rows[i][colId] == optionName)
          {
            row = dtOptions.Rows[i];
            break;
          }
        }
      }

      if (row == null)
        return;

      // Setting cells on an attached row raises RowChanged, so callers set loading first to keep
      // this refresh from being written back as an edit.
      row[colValue.Ordinal] = GetOptionValue(optionName);
      row[colText.Ordinal] = GetOptionDisplayText(optionName);
    }

    private void ApplyCategoryFilter()
    {
      // displayCategory holds a category id, but the Category column holds names, so the id is
      // mapped to its name; an unknown id gets a placeholder name for the filter. With a single
      // category shown, grouping is removed and the column hidden; with none, the filter is
      // cleared and rows are grouped by category again.
      if (!string.IsNullOrEmpty(displayCategory))
      {
        string categoryName = "#invalid_category_id#";
        CategoryInfoAttribute category = null;
        if (categoryTable.TryGetValue(displayCategory, out category))
          categoryName = category.Name;
        gcCategory.FilterInfo = new DevExpress.XtraGrid.Columns.ColumnFilterInfo(
          string.Format("[{0}] = '{1}'", gcCategory.Name, categoryName == null ? null : categoryName.Replace("'", "''")));

        gridView.ClearGrouping();
        this.gridView.Columns[gcCategory.Name].Visible = false;
      }
      else
      {
        gcCategory.ClearFilter();
        this.gridView.Columns[gcCategory.Name].Visible = true;
        this.gridView.Columns[gcCategory.Name].GroupIndex = 0;
      }
    }

    /// <summary>
    /// Returns true when a group (category) row is focused and false for a data row. Non-negative
    /// handles are data rows; for a negative group handle, the category id is taken from the first
    /// option row of that group through optionTable.
    /// </summary>
    private bool GetCurrentRowInfo(out string categoryId, out string optionName)
    {
      categoryId = optionName = null;

      if (this.gridView.FocusedRowHandle >= 0)
      {
        DataRow optionRow = this.gridView.GetDataRow(this.gridView.FocusedRowHandle);
        if (optionRow != null)
          optionName = (string)optionRow[this.colId];

        return false;
      }
      else
      {
        DataRow categoryRow = this.gridView.GetDataRow(this.gridView.GetDataRowHandleByGroupRowHandle(this.gridView.FocusedRowHandle));
        if (categoryRow != null)
          categoryId = this.optionTable[(string)categoryRow[this.colId]].CategoryInfoId;

        return true;
      }
    }

    /// <summary>
    /// Unknown or null ids produce empty strings, and the args are marked as a category.
    /// </summary>
    private SelectedItemChangedEventArgs GetCurrentCategory(string categoryId)
    {
      string id = null;
      string name = null;
      string description = null;

      CategoryInfoAttribute category = null;
      if (categoryId != null && this.categoryTable.TryGetValue(categoryId, out category))
      {
        id = category.Id;
        name = category.Name;
        description = category.Description;
      }

      if (id == null) id = String.Empty;
      if (name == null) name = String.Empty;
      if (description == null) description = String.Empty;

      return new SelectedItemChangedEventArgs(id, name, description, false, true);
    }

    /// <summary>
    /// Name and description come from the controller with OptionInfo as a fallback; the args are
    /// marked as an option.
    /// </summary>
    private SelectedItemChangedEventArgs GetCurrentOption(string optionName)
    {
      string id = optionName;
      string name = GetOptionName(optionName);
      string description = GetOptionDescription(optionName);

      if (id == null) id = String.Empty;
      if (name == null) name = String.Empty;
      if (description == null) description = String.Empty;

      return new SelectedItemChangedEventArgs(id, name, description, true, false);
    }

    internal bool IsEnabled(int rowHandle)
    {
      // Reads the option id from the row's Id cell by column name and asks whether that option is
      // enabled.
      string optionName = (string)this.gridView.GetRowCellValue(rowHandle, this.colId.ColumnName);
      return IsOptionEnabled(optionName);
    }

    private bool HasSpecialEditor(int gridViewRowHandle)
    {
      // Without a controller, or for a group row, there is no special editor, so the ellipsis
      // column stays empty.
      if (this.controller == null || !this.gridView.IsDataRow(gridViewRowHandle))
        return false;

      string optionName = (string)this.gridView.GetDataRow(gridViewRowHandle)[this.colId];
      return this.controller.HasSpecialEditor(this.editContext, this.optionGroup, optionName);
    }

    /// <summary>
    /// Without a controller every option counts as enabled.
    /// </summary>
    private bool IsOptionEnabled(string optionName)
    {
      return this.controller == null ||
             this.controller.IsEnabled(this.editContext, this.optionGroup, optionName);
    }

    private bool IsOptionVisible(string optionName)
    {
      // Without a controller, visibility falls back to the OptionInfo Browsable flag.
      if (this.controller != null)
        return this.controller.IsVisible(this.editContext, this.optionGroup, optionName);
      else
        return this.optionTable[optionName].Browsable;
    }

    /// <summary>
    /// Uses the controller's result unless it is null or empty, then the OptionInfo property, then
    /// an empty string; a controller returning "" therefore yields OptionInfo.Name.
    /// GetOptionDisplayText and GetOptionDescription follow the same order.
    /// </summary>
    private string GetOptionName(string optionName)
    {
      string result = null;
      if (this.controller != null)
        result = this.controller.GetName(this.editContext, this.optionGroup, optionName);
      if (string.IsNullOrEmpty(result))
        result = this.optionTable[optionName].Name;

      if (result == null) result = String.Empty;
      return result;
    }
    
    private string GetOptionDisplayText(string optionName)
    {
      string result = null;
      if (this.controller != null)
        result = this.controller.GetDisplayText(this.editContext, this.optionGroup, optionName);
      if (string.IsNullOrEmpty(result))
        result = this.optionTable[optionName].DisplayText;

      if (result == null) result = String.Empty;
      return result;
    }

    private string GetOptionDescription(string optionName)
    {
      string result = null;
      if (this.controller != null)
        result = this.controller.GetDescription(this.editContext, this.optionGroup, optionName);
      if (string.IsNullOrEmpty(result))
        result = this.optionTable[optionName].Description;

      if (result == null) result = String.Empty;
      return result;
    }

    private object GetOptionValue(string optionName)
    {
      if (this.controller != null)
        return this.controller.GetValue(this.editContext, this.optionGroup, optionName);
      else
        return this.optionGroup.GetValue(optionName);
    }

    /// <summary>
    /// The controller may add ids of dependent options to optionsToRefresh during SetValue; the
    /// changed option is queued too, so UpdateGUI redraws all of them. On the path without a
    /// controller nothing is queued.
    /// </summary>
    private void SetOptionValue(string optionName, object value)
    {
      if (this.controller != null)
      {
        this.controller.SetValue(this.editContext, this.optionGroup, optionName, value, this.optionsToRefresh);
        this.optionsToRefresh.Add(optionName);
      }
      else
        this.optionGroup.SetValue(optionName, value);

      // The rows are refreshed before ValueChanged is raised, so handlers see the updated grid.
      UpdateGUI();
      OnValueChanged();
    }

    private void ToggleValue()
    {
      // Reads the focused Value cell; a null value leaves nothing to toggle.
      object boolValue = this.gridView.GetFocusedRowCellValue(this.gcValue);
      if (boolValue != null)
      {
        string optionName = (string)this.gridView.GetFocusedRowCellValue(this.gcId);
        object newValue = !((bool)boolValue);
        if (this.controller != null)
        {
          // The controller can reject the new value, in which case the cell is left unchanged.
          if (!this.controller.OnValueChanging(this.editContext, this.optionGroup, optionName, newValue, this.optionsToRefresh))
            return;
        }

        this.gridView.SetFocusedRowCellValue(this.gcValue, !((bool)boolValue));
        // Committing the current row raises dtOptions_RowChanged, which writes the value through
        // SetOptionValue.
        this.gridView.UpdateCurrentRow();
        this.UpdateGUI();
      }
    }

    private void EditValue(DataRow row)
    {
      // Callers check HasSpecialEditor first, which returns false without a controller, so
      // controller is set here. Edit returns true when the option changed, and only then is the
      // grid refreshed.
      string optionName = (string)row[this.colId];
      if (this.controller.Edit(this.editContext, this.optionGroup, optionName, this.optionsToRefresh))
      {
        this.optionsToRefresh.Add(optionName);
        UpdateGUI();
      }
    }

    private void UpdateGUI()
    {
      // loading keeps the rewritten rows from being sent back. LayoutChanged runs only if
      // something was refreshed, and the queue is emptied in finally even if a refresh throws.
      this.loading = true;
      try
      {
        for (int i = 0; i < this.optionsToRefresh.Count; i++)
        {
          UpdateOptionAppearance(this.optionsToRefresh[i], null);
        }
      }
      finally
      {
        this.loading = false;
        if (this.optionsToRefresh.Count > 0)
          this.gridView.LayoutChanged();
        this.optionsToRefresh.Clear();
      }
    }

    #endregion

    #region GUI

    private void InitializeGrid()
    {
      this.riCategory.SmallImages = ServiceManager.Images.ImageList;

      // The focused cell copies the focused row's appearance so it is not highlighted differently
      // from the rest of the row.
      this.gridView.Appearance.FocusedCell.Assign(this.gridView.Appearance.FocusedRow);
      this.gridView.Appearance.FocusedCell.Options.UseBackColor = true;
      this.gridView.Appearance.FocusedCell.Options.UseForeColor = true;
      this.gridView.Appearance.FocusedCell.Options.UseTextOptions = true;

      this.gridView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.gridView_CustomRowCellEdit);
      this.gridView.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.gridView_RowCellStyle);

      // Each grid column's Name equals its FieldName ("Value", "Text", "Category", "Id"), so
      // giving the DataColumns these names binds them to the grid columns.
      this.colValue.ColumnName = this.gcValue.Name;
      this.colText.ColumnName = this.gcText.Name;
      this.colCategory.ColumnName = this.gcCategory.Name;
      this.colId.ColumnName = this.gcId.Name;

      // Uses the designer sizes, with the editor column still at 22 px: 382 - 20 - 22 = 340 for
      // the text column.
      this.gcText.Width = this.gridControl.Width - this.gcValue.Width - this.gcEditor.Width;

      // Custom sort mode makes the grid call gridView_CustomColumnSort for the category column.
      this.gcCategory.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
      this.gcCategory.ColumnEdit = this.riCategory;
      this.gridView.Columns[gcCategory.Name].GroupIndex = 0;

      int w = riBtn.Buttons[0].Width;
      // The editor column is widened to the ellipsis button's width plus 25 px and made visible.
      this.gcEditor.Width = w + 25;
      this.gcEditor.Visible = true;
    }

    /// <summary>
    /// Creates the DataTable and grid objects; Value is typed bool for the check editor, and every
    /// committed row change goes to dtOptions_RowChanged.
    /// </summary>
    private void InitializeComponent()
    {
      this.dtOptions = new DataTable();
      this.colValue = new DataColumn();
      this.colText = new DataColumn();
      this.colCategory = new DataColumn();
      this.colId = new DataColumn();
      this.gridControl = new CustomGridControl();
      this.gridView = new CustomGridView();
      this.gcValue = new DevExpress.XtraGrid.Columns.GridColumn();
      this.gcText = new DevExpress.XtraGrid.Columns.GridColumn();
      this.gcCategory = new DevExpress.XtraGrid.Columns.GridColumn();
      this.gcId = new DevExpress.XtraGrid.Columns.GridColumn();
      this.gcEditor = new DevExpress.XtraGrid.Columns.GridColumn();
      this.riText = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
      this.riBtn = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
      this.chkActive = new OptionRepositoryItemCheckEdit();
      this.riCategory = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
      ((System.ComponentModel.ISupportInitialize)(this.dtOptions)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
      this.SuspendLayout();
      // 
      // chkActive
      // 
      this.chkActive.Master = this;
      // 
      // dtOptions
      // 
      this.dtOptions.Columns.AddRange(new System.Data.DataColumn[] {
            this.colValue,
            this.colText,
            this.colCategory,
            this.colId});
      this.dtOptions.TableName = "dtOptions";
      this.dtOptions.RowChanged += new System.Data.DataRowChangeEventHandler(this.dtOptions_RowChanged);
      // 
      // colValue
      // 
      this.colValue.ColumnMapping = System.Data.MappingType.Attribute;
      this.colValue.DataType = typeof(bool);
      // 
      // colId
      // 
      this.colId.ReadOnly = true;
      // 
      // riText
      // 
      this.riText.Name = "riText";
      this.riText.ReadOnly = true;
      // 
      // riBtn
      // 
      this.riBtn.Name = "riBtn";
      this.riBtn.ReadOnly = true;
      this.riBtn.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis));
      this.riBtn.Buttons[0].ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleLeft;
      
      // 
      // gridControl
      // 
      this.gridControl.CurrentPageOffset = 0;
      this.gridControl.DataSource = this.dtOptions;
      this.gridControl.EditImmediatelly = false;
      this.gridControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gridControl.RepositoryItems.Add(this.riText);
      this.gridControl.RepositoryItems.Add(this.chkActive);
      this.gridControl.RepositoryItems.Add(this.riCategory);
      this.gridControl.EmbeddedNavigator.Name = "";
      this.gridControl.Location = new System.Drawing.Point(8, 36);
      this.gridControl.MainView = this.gridView;
      this.gridControl.Name = "gridControl";
      this.gridControl.PopupMenu = null;
      this.gridControl.Size = new System.Drawing.Size(382, 150);
      this.gridControl.TabIndex = 1;
      this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
      // 
      // gridView
      // 
      this.gridView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
      this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcValue,
            this.gcText,
            this.gcCategory,
            this.gcId,
            this.gcEditor});
      this.gridView.GridControl = this.gridControl;
      this.gridView.KeepSelection = false;
      this.gridView.Name = "gridView";
      this.gridView.OptionsNavigation.UseTabKey = false;
      this.gridView.OptionsCustomization.AllowGroup = true;
      this.gridView.OptionsSelection.MultiSelect = false;
      this.gridView.OptionsSelection.UseIndicatorForSelection = false;
      this.gridView.OptionsView.ShowColumnHeaders = false;
      this.gridView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
      this.gridView.OptionsView.ShowGroupPanel = false;
      this.gridView.OptionsView.ShowIndicator = false;
      this.gridView.OptionsView.ShowVertLines = false;
      this.gridView.OptionsView.RowAutoHeight = true;
      this.gridView.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowAlways;

      this.gridView.MouseUp += new MouseEventHandler(this.gridView_MouseUp);
      this.gridView.MouseDown += new MouseEventHandler(this.gridView_MouseDown);
      this.gridView.KeyPress += new KeyPressEventHandler(this.gridView_KeyPress);
      this.gridView.KeyDown += new KeyEventHandler(this.gridView_KeyDown);
      this.gridView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.gridView_CustomRowCellEdit);
      this.gridView.CustomDrawGroupRow += new DevExpress.XtraGrid.Views.Base.RowObjectCustomDrawEventHandler(this.gridView_CustomDrawGroupRow);
      this.gridView.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridView_CustomColumnSort);
      this.gridView.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridView_FocusedRowChanged);
      // 
      // gcValue
      // 
      this.gcValue.FieldName = "Value";
      this.gcValue.Name = "Value";
      this.gcValue.OptionsColumn.AllowEdit = false;
      this.gcValue.OptionsColumn.FixedWidth = true;
      this.gcValue.Visible = true;
      this.gcValue.VisibleIndex = 0;
      this.gcValue.Width = 20;
      this.gcValue.ColumnEdit = this.chkActive;
      // 
      // gcText
      // 
      this.gcText.FieldName = "Text";
      this.gcText.Name = "Text";
      this.gcText.OptionsColumn.AllowEdit = false;
      this.gcText.OptionsColumn.AllowFocus = false;
      this.gcText.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.gcText.AppearanceCell.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
      this.gcText.AppearanceCell.Options.UseTextOptions = true;
      this.gcText.OptionsColumn.ReadOnly = true;
      this.gcText.Visible = true;
      this.gcText.VisibleIndex = 1;
      this.gcText.ColumnEdit = this.riText;
      // 
      // gcCategory
      // 
      this.gcCategory.FieldName = "Category";
      this.gcCategory.Name = "Category";
      // 
      // gcId
      // 
      this.gcId.FieldName = "Id";
      this.gcId.Name = "Id";
      // 
      // gcEditor
      // 
      this.gcEditor.Name = "gcEditor";
      this.gcEditor.OptionsColumn.FixedWidth = true;
      this.gcEditor.Width = 22;
      this.gcEditor.VisibleIndex = 2;
      this.gcEditor.Visible = false;
      this.gcEditor.OptionsColumn.AllowFocus = false;
      this.gcEditor.AppearanceCell.Options.UseTextOptions = true;
      this.gcEditor.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      // 
      // OptionsEditGrid
      // 
      this.Controls.Add(this.gridControl);
      this.Name = "OptionsEditGrid";
      this.Size = new System.Drawing.Size(400, 300);
      ((System.ComponentModel.ISupportInitialize)(this.dtOptions)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
      this.ResumeLayout(false);

    }

    private void gridView_CustomColumnSort(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnSortEventArgs e)
    {
      // Gets the option id from each DataRowView, looks up both OptionInfo entries and compares
      // them with optionInfoComparer; Handled tells the grid to use this result.
      string idName1 = (string)((System.Data.DataRowView)e.RowObject1).Row[this.colId.Ordinal];
      string idName2 = (string)((System.Data.DataRowView)e.RowObject2).Row[this.colId.Ordinal];
      OptionInfo o1 = this.optionTable[idName1];
      OptionInfo o2 = this.optionTable[idName2];
      e.Result = this.optionInfoComparer.Compare(o1, o2);
      e.Handled = true;
    }

    private void gridView_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
    {
      // Without subscribers there is no need to build the event data.
      if (this.SelectedItemChanged == null)
        return;

      string categoryId;
      string optionName;
      if (GetCurrentRowInfo(out categoryId, out optionName))
        this.SelectedItemChanged(this, GetCurrentCategory(categoryId));
      else
        this.SelectedItemChanged(this, GetCurrentOption(optionName));
    }

    private void gridView_CustomDrawGroupRow(object sender, DevExpress.XtraGrid.Views.Base.RowObjectCustomDrawEventArgs e)
    {
      DevExpress.XtraGrid.Views.Grid.ViewInfo.GridGroupRowInfo info = e.Info as DevExpress.XtraGrid.Views.Grid.ViewInfo.GridGroupRowInfo;

      // When the marker appears after the first character, the text before it is dropped and
      // ampersands are removed: "Category: [#image]A&B" becomes "[#image]AB". A marker at position
      // 0 is left as it is.
      int markPos = info.GroupText.IndexOf("[#image]");
      if (markPos > 0)
        info.GroupText = info.GroupText.Substring(markPos).Replace("&", "");
    }

    private void gridView_KeyDown(object sender, KeyEventArgs e)
    {
      // F2 opens the special editor of the focused option only when it is enabled and has one.
      if (e.KeyCode == Keys.F2 &&
          this.IsEnabled(this.gridView.FocusedRowHandle) &&
          this.HasSpecialEditor(this.gridView.FocusedRowHandle))
      {
        EditValue(this.gridView.GetDataRow(this.gridView.FocusedRowHandle));
      }
    }

    private void gridView_MouseUp(object sender, MouseEventArgs e)
    {
      // Only plain clicks (no modifiers, grid in its default state) act. A click in the editor
      // column opens the special editor; any other click toggles only if the matching MouseDown
      // set canToggle.
      if (this.gridView.IsDefaultState && Control.ModifierKeys == Keys.None)
      {
        DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo info = this.gridView.CalcHitInfo(e.X, e.Y);
        if (info.InRow && this.gridView.IsDataRow(info.RowHandle) && this.IsEnabled(info.RowHandle))
        {
          if (info.Column == this.gcEditor && HasSpecialEditor(info.RowHandle))
          {
            EditValue(this.gridView.GetDataRow(info.RowHandle));
            return;
          }

          if (this.canToggle) 
            this.ToggleValue();
        }
      }
    }

    private void gridView_MouseDown(object sender, MouseEventArgs e)
    {
      if (this.gridView.IsDefaultState && Control.ModifierKeys == Keys.None)
      {
        DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo info = this.gridView.CalcHitInfo(e.X, e.Y);
        if (info.InRow && this.gridView.IsDataRow(info.RowHandle) && this.IsEnabled(info.RowHandle))
        {
          // canToggle is true if the row was already selected before the press or the press hit
          // the check column, so the first click on the text of an unselected row only selects it.
          this.canToggle = this.gridView.IsRowSelected(info.RowHandle) ||
                           info.Column == this.gcValue;
        }
      }
    }

    private void gridView_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Space toggles only on a focused, enabled data row.
      if (e.KeyChar == ' ' && this.gridView.FocusedRowHandle >= 0 && this.IsEnabled(this.gridView.FocusedRowHandle))
        this.ToggleValue();
    }
    
    private void gridView_CustomRowCellEdit(object sender, DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventArgs e)
    {
      // Only editor-column cells of options with a special editor get the ellipsis button.
      if (e.Column == this.gcEditor && HasSpecialEditor(e.RowHandle))
        e.RepositoryItem = this.riBtn;
    }

    private void gridView_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
    {
      // The flag stops this handler from being re-entered while it runs.
      if (this.rowCellStyleChanging)
        return;

      this.rowCellStyleChanging = true;
      try
      {
        // Every cell of a disabled option except the check box is grayed; a selected row uses
        // InactiveCaptionText instead.
        if (e.Column != this.gcValue && !this.IsEnabled(e.RowHandle))
        {
          e.Appearance.ForeColor = this.gridView.IsRowSelected(e.RowHandle) ? System.Drawing.SystemColors.InactiveCaptionText : System.Drawing.SystemColors.GrayText;
        }
      }
      finally
      {
        this.rowCellStyleChanging = false;
      }
    }

    private void dtOptions_RowChanged(object sender, System.Data.DataRowChangeEventArgs e)
    {
      // Changes the control makes itself happen while loading is set and are ignored; other
      // committed changes are written to the option if it is enabled.
      if (this.loading)
        return;

      string optionName = (string)e.Row[this.colId];
      object optionValue = e.Row[this.colValue];
      
      if (!this.loading && IsOptionEnabled(optionName))
        this.SetOptionValue(optionName, optionValue);
    }

    #endregion

    #region Fields

    private DataTable dtOptions;
    private DataColumn colValue;
    private DataColumn colText;
    private DataColumn colCategory;
    private DataColumn colId;
    private CustomGridControl gridControl;
    private CustomGridView gridView;
    private DevExpress.XtraGrid.Columns.GridColumn gcValue;
    private DevExpress.XtraGrid.Columns.GridColumn gcText;
    private DevExpress.XtraGrid.Columns.GridColumn gcCategory;
    private DevExpress.XtraGrid.Columns.GridColumn gcId;
    private DevExpress.XtraGrid.Columns.GridColumn gcEditor;
    private OptionRepositoryItemCheckEdit chkActive;
    private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox riCategory;
    private DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit riText;
    private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit riBtn;

    /// <summary>
    /// Ids of options to redraw, filled by controller calls and setters and emptied by UpdateGUI.
    /// </summary>
    private List<string> optionsToRefresh = new List<string>();
    #endregion

    #region Private Fields

    private IOptionGroup optionGroup;
    private IOptionGroupController controller;
    private object editContext;

    private Dictionary<string, Devart.Shell.Utils.CategoryInfoAttribute> categoryTable;
    private List<Devart.Shell.Utils.CategoryInfoAttribute> categoryList;

    private Dictionary<string, Devart.Shell.Utils.OptionInfo> optionTable;
    private List<Devart.Shell.Utils.OptionInfo> optionList;

    /// <summary>
    /// Shared by LoadOptions and gridView_CustomColumnSort so both use the same order.
    /// </summary>
    readonly OptionInfoComparer optionInfoComparer = new OptionInfoComparer();
    /// <summary>
    /// Set while the control writes rows itself; dtOptions_RowChanged ignores changes made during
    /// that time.
    /// </summary>
    private bool loading;
    private bool rowCellStyleChanging;
    /// <summary>
    /// Set by gridView_MouseDown and read by gridView_MouseUp.
    /// </summary>
    private bool canToggle;

    /// <summary>
    /// Holds a category id, which ApplyCategoryFilter maps to a name.
    /// </summary>
    private string displayCategory;
    private string optionFilter;

    #endregion

    #region Nested Types

    /// <summary>
    /// Data for SelectedItemChanged and ValueChanged. GetCurrentOption and GetCurrentCategory
    /// always set exactly one of IsOption and IsCategory and never pass null strings.
    /// </summary>
    public class SelectedItemChangedEventArgs : EventArgs
    {
      public SelectedItemChangedEventArgs(string id, string name, string desc, bool isOption, bool isCategory)
        : base()
      {
        this.ID = id;
        this.Name = name;
        this.Description = desc;
        this.IsOption = isOption;
        this.IsCategory = isCategory;
      }

      public readonly string ID;
      public readonly string Name;
      public readonly string Description;
      public readonly bool IsOption;
      public readonly bool IsCategory;
    }

    #endregion
  }
}
