/*
 * Adds check boxes to the column headers and group rows of chosen columns of a grid view, and
 * keeps, for each, counts of checked, unchecked and disabled cells. AddCheckColumn and
 * AddGroupCheckColumn register controllers in two dictionaries. Data changes, regrouping and the
 * end of a locked update recount them through UpdateAllCheckStates and the two UpdateCheckStates
 * overloads. The custom-draw handlers paint each box from its controller, and the mouse handlers
 * hit-test the boxes, track hover and toggle controllers. A check edited in the focused cell is
 * copied to the other selected rows, and the CheckChanged event reports cell changes. The
 * suppressMouseUp flag carries a consumed press from MouseDown to MouseUp, and checkColumnsDirty
 * defers recounts requested while the view is locked.
 */
namespace Devart.Shell.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.Data;
    using DevExpress.Utils;
    using DevExpress.Utils.Drawing;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Drawing;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Base.ViewInfo;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using Devart.Shell.Utils;
    using Wintellect.PowerCollections;

    public class CheckColumnGridView : CustomGridView
    {
        internal const int HeadCheckRowHandle = 0;
        /// <summary>
        /// Set when MouseDown consumes a press on a check box or a check cell. MouseUp copies it
        /// into Handled and clears it. While it is set, the header of activeColumnWithCheck is
        /// drawn hot.
        /// </summary>
        private bool suppressMouseUp;
        /// <summary>
        /// Column whose header received the current left-button press. MouseUp clears it.
        /// </summary>
        private GridColumn activeColumnWithCheck;
        /// <summary>
        /// Set when a recount is asked for while updates are locked. EndUpdateCore then runs
        /// UpdateAllCheckStates once the lock is gone.
        /// </summary>
        private bool checkColumnsDirty;

        /// <summary>
        /// Per column, the group controllers keyed by group row handle. Each value is a
        /// GroupCheckController, and GetGroupCheckController and CustomDrawGroupRow cast to that
        /// type.
        /// </summary>
        private Dictionary<GridColumn, Dictionary<int, BaseCheckController>> groupCheckColumns;
        /// <summary>
        /// Per column, the controller behind its header check box.
        /// </summary>
        private Dictionary<GridColumn, BaseCheckController> checkColumns;

        public CheckColumnGridView()
        {
            // The view handles its own events. Every check-box behaviour in this class starts from
            // one of these handlers.
            MouseDown += new MouseEventHandler(CustomGridView_MouseDown);
            MouseUp += new MouseEventHandler(CustomGridView_MouseUp);
            EndGrouping += new EventHandler(CustomGridView_EndGrouping);
            CustomDrawColumnHeader += new ColumnHeaderCustomDrawEventHandler(CustomGridView_CustomDrawColumnHeader);
            CustomDrawGroupRow += new RowObjectCustomDrawEventHandler(CustomGridView_CustomDrawGroupRow);
            DoubleClick += new EventHandler(CustomGridView_DoubleClick);
            KeyPress += new KeyPressEventHandler(CustomGridView_KeyPress);
            MouseMove += new MouseEventHandler(CustomGridView_MouseMove);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a standalone CheckEdit from the column's repository item, taking ColumnEdit first
        /// and then RealColumnEdit. Assign copies the item's settings, so GetStateByValue and
        /// CheckState map values exactly as the grid's in-place editor does. The result is null
        /// when the editor is not a RepositoryItemCheckEdit. Otherwise the caller owns the new
        /// control and disposes it, as every caller here does in a finally block.
        /// </summary>
        public static CheckEdit GetCheckEdit(GridColumn column)
        {
            var repositoryItemCheckEdit = ((column.ColumnEdit ?? column.RealColumnEdit) as RepositoryItemCheckEdit);
            if (repositoryItemCheckEdit == null)
            {
                return null;
            }

            var checkEdit = repositoryItemCheckEdit.CreateEditor();
            checkEdit.Properties.Assign(repositoryItemCheckEdit);

            return checkEdit as CheckEdit;
        }

        /// <summary>
        /// Computes and returns the Best Width value for the specified column.
        /// </summary>
        /// <param name="column">column whose width should be returned.</param>
        /// <returns>The Best Width value for the specified column.</returns>
        public override int CalcColumnBestWidth(GridColumn column)
        {
            int result = base.CalcColumnBestWidth(column);
            if (CheckColumns.ContainsKey(column))
            {
                // Leaves room for the header check box. For example, a base best width of 60
                // becomes 75.
                result += 15;
            }
            return result;
        }

        /// <summary>
        /// Created on first read, so callers never get null. HasCheckColumns reads the field
        /// instead, so testing for emptiness does not create the dictionary.
        /// </summary>
        protected internal Dictionary<GridColumn, BaseCheckController> CheckColumns
        {
            get
            {
                if (checkColumns == null)
                {
                    checkColumns = new Dictionary<GridColumn, BaseCheckController>();
                }

                return checkColumns;
            }

            set
            {
                checkColumns = value;
            }
        }

        /// <summary>
        /// Created on first read, like CheckColumns. HasGroupCheckColumns tests the field without
        /// creating it.
        /// </summary>
        protected internal Dictionary<GridColumn, Dictionary<int, BaseCheckController>> GroupCheckColumns
        {
            get
            {
                if (groupCheckColumns == null)
                {
                    groupCheckColumns = new Dictionary<GridColumn, Dictionary<int, BaseCheckController>>();
                }

                return groupCheckColumns;
            }

            set
            {
                groupCheckColumns = value;
            }
        }

        private bool HasCheckColumns
        {
            get { return checkColumns != null && checkColumns.Count > 0; }
        }

        private bool HasGroupCheckColumns
        {
            get { return groupCheckColumns != null && groupCheckColumns.Count > 0; }
        }

        public void AddCheckColumn(GridColumn checkColumn)
        {
            if (checkColumn == null)
            {
                throw new ArgumentException("column cannot be null");
            }

            // A second call for the same column replaces its controller with a fresh one. The
            // caption is hidden, so the header draw centres the box, and filtering is turned off
            // for the column.
            CheckColumns[checkColumn] = new HeaderCheckController(checkColumn);
            checkColumn.OptionsColumn.ShowCaption = false;
            checkColumn.OptionsFilter.AllowFilter = false;

            // Counts the column at once, so the new header box shows the current data.
            UpdateCheckStates(checkColumn);
        }

        public bool IsCheckColumn(GridColumn column)
        {
            return HasCheckColumns && checkColumns.ContainsKey(column);
        }

        public void ClearCheckColumns()
        {
            if (HasCheckColumns)
                checkColumns.Clear();
        }

        public void ClearGroupCheckColumns()
        {
            if (HasGroupCheckColumns)
                groupCheckColumns.Clear();
        }

        /// <summary>
        /// Passing false returns the unchecked count, not the total. Disabled cells fall in neither
        /// count, so both results can be less than the row count. An unregistered column gives 0.
        /// </summary>
        public long GetCheckedCount(GridColumn column, bool checkedCount)
        {
            BaseCheckController headerCheckController;
            if (HasCheckColumns && CheckColumns.TryGetValue(column, out headerCheckController))
            {
                if (checkedCount == false)
                    return headerCheckController.UncheckedCount;
                return headerCheckController.CheckedCount;
            }

            return 0L;
        }

        /// <summary>
        /// Same as the header overload, but reads the controller of one group row. An unknown
        /// column or handle gives 0.
        /// </summary>
        public long GetCheckedCount(GridColumn column, int groupRow, bool checkedCount)
        {
            Dictionary<int, BaseCheckController> checkControllers;
            BaseCheckController checkController;

            if (HasGroupCheckColumns && GroupCheckColumns.TryGetValue(column, out checkControllers) && checkControllers.TryGetValue(groupRow, out checkController))
            {
                if (checkedCount == false)
                    return checkController.UncheckedCount;
                return checkController.CheckedCount;
            }

            return 0L;
        }

        public void AddGroupCheckColumn(GridColumn checkColumn)
        {
            if (checkColumn == null)
            {
                throw new ArgumentException("column cannot be null");
            }

            // Replacing the dictionary drops any existing group controllers. The current groups
            // get new ones here, and EndGrouping refills it after each regrouping.
            GroupCheckColumns[checkColumn] = new Dictionary<int, BaseCheckController>();
            // GroupInfo lists nested groups as well as top-level ones, so every group row at every
            // level gets its own controller.
            foreach (GroupRowInfo info in DataControllerCore.GroupInfo)
                GroupCheckColumns[checkColumn][info.Handle] = new GroupCheckController(checkColumn, info.Handle);
            // Recounts the header and all the new group controllers together.
            UpdateCheckStates(checkColumn);
        }

        public void UpdateAllCheckStates()
        {
            // While the view is locked, only the flag is set. EndUpdateCore runs this again after
            // the lock is released.
            if (IsLockUpdate)
            {
                checkColumnsDirty = true;
                return;
            }

            // Merging the two key sets into a Set means a column registered both ways is recounted
            // once. UpdateCheckStates(column) already handles both its header and its groups.
            var columns = new Set<GridColumn>();
            columns.AddMany(CheckColumns.Keys);
            columns.AddMany(GroupCheckColumns.Keys);

            columns.ForEach(delegate(GridColumn column)
            {
                UpdateCheckStates(column);
            });
        }

        /// <summary>
        /// Recounts the header controller of a column. When the view is grouped and the column has
        /// group controllers, the header totals are the sums of the top-level group totals.
        /// Otherwise the visible rows are scanned. Counts accumulate, so Reset must come first.
        /// </summary>
        public virtual void UpdateCheckStates(GridColumn checkColumn)
        {
            if (isDisposing)
                return;

            BaseCheckController activeCheckController = null;
            if (CheckColumns.TryGetValue(checkColumn, out activeCheckController))
            {
                // The reset happens before the editor check, so a column without a check editor is
                // left with zeroed counts rather than stale ones.
                activeCheckController.Reset();
                activeCheckController.UpdateState();
            }

            CheckEdit checkEdit = GetCheckEdit(checkColumn);
            if (checkEdit == null)
                return;

            try
            {
                Dictionary<int, BaseCheckController> groupCheckController = null;
                // The grouped path is taken only when the view currently has groups and the column
                // has group controllers. Otherwise the flat scan below counts visible rows.
                if (DataControllerCore.GroupInfo.Count > 0 && GroupCheckColumns.TryGetValue(checkColumn, out groupCheckController))
                {
                    foreach (int rowHandle in groupCheckController.Keys)
                    {
                        // Each group is recounted before it is read, so the totals added to the
                        // header are fresh.
                        UpdateCheckStates(checkColumn, rowHandle);

                        GroupCheckController groupCheck = GetGroupCheckController(checkColumn, rowHandle);

                        // Only top-level groups are added up: an inner group's rows are already
                        // counted by its outer group.
                        if (activeCheckController != null && GetRowLevel(rowHandle) == 0)
                        {
                            // Example: top-level group A has 3 checked rows, its inner group A1
                            // has 2 of them, and top-level group B has 1. Only A and B are added,
                            // so the header's checked count is 4.
                            activeCheckController.CheckedCount += groupCheck.CheckedCount;
                            activeCheckController.UncheckedCount += groupCheck.UncheckedCount;
                            activeCheckController.DisabledCount += groupCheck.DisabledCount;
                            activeCheckController.TotalCount += groupCheck.TotalCount;
                        }
                    }

                    if (activeCheckController != null)
                    {
                        activeCheckController.UpdateState();
                    }

                    // The return skips the flat scan, which would count the same rows a second
                    // time.
                    return;
                }

                if (activeCheckController == null)
                    return;

                int columnIndex = checkColumn.AbsoluteIndex;
                // Handles 0 to n-1 are treated as the visible data rows. TotalCount takes n before
                // the loop, so rows that fail IsValidRowHandle still count toward the total.
                int n = DataControllerCore.VisibleListSourceRowCount;

                activeCheckController.TotalCount = n;

                for (int i = 0; i < n; i++)
                {
                    if (IsValidRowHandle(i))
                    {
                        object cellValue = GetDataRow(i)[columnIndex];
                        CheckState state = checkEdit.Properties.GetStateByValue(cellValue);
                        var checkValue = cellValue as ICheckable;
                        // A disabled ICheckable counts as disabled whatever its state. A cell
                        // whose state is neither Checked nor Unchecked counts only in the total.
                        // Example: 5 rows with 2 checked, 1 unchecked, 1 disabled and 1
                        // indeterminate give a total of 5 and counts of 2, 1 and 1.
                        if (checkValue != null && !checkValue.Enabled)
                        {
                            activeCheckController.DisabledCount++;
                        }
                        else if (state == CheckState.Checked)
                        {
                            activeCheckController.CheckedCount++;
                        }
                        else if (state == CheckState.Unchecked)
                        {
                            activeCheckController.UncheckedCount++;
                        }
                    }
                }

                activeCheckController.UpdateState();
            }
            finally
            {
                // The temporary editor is disposed on every path, including the returns inside the
                // try block.
                checkEdit.Dispose();
            }
        }

        /// <summary>
        /// Recounts the controller of a single group row from that group's data rows. Handles that
        /// are not group rows, columns without a check editor, and rows without a controller are
        /// ignored.
        /// </summary>
        public void UpdateCheckStates(GridColumn checkColumn, int rowHandle)
        {
            if (isDisposing)
                return;

            // Data row handles are ignored, because only group rows have group controllers.
            if (!IsGroupRow(rowHandle))
                return;

            CheckEdit checkEdit = GetCheckEdit(checkColumn);
            if (checkEdit == null)
                return;

            GroupCheckController activeCheckController = GetGroupCheckController(checkColumn, rowHandle);
            if (activeCheckController == null)
                return;

            try
            {
                // Counts are built with += and ++, so they must start from zero.
                activeCheckController.Reset();
                int columnIndex = checkColumn.AbsoluteIndex;
                // Finds the GroupRowInfo whose handle matches, since only GroupInfo gives the
                // group's range of child data rows.
                foreach (GroupRowInfo info in DataControllerCore.GroupInfo)
                {
                    if (info.Handle == rowHandle)
                    {
                        // The group's data rows, those of its inner groups included, follow one
                        // another from its first data row.
                        int n = info.ChildControllerRowCount;
                        activeCheckController.TotalCount = n;

                        for (int i = 0; i < n; i++)
                        {
                            // ChildControllerRow is the data row handle of the group's first row,
                            // so adding i walks its contiguous block.
                            object cellValue = GetDataRow(info.ChildControllerRow + i)[columnIndex];
                            CheckState state = checkEdit.Properties.GetStateByValue(cellValue);
                            var checkValue = cellValue as ICheckable;
                            if (checkValue != null && !checkValue.Enabled)
                            {
                                activeCheckController.DisabledCount++;
                            }
                            else if (state == CheckState.Checked)
                            {
                                activeCheckController.CheckedCount++;
                            }
                            else if (state == CheckState.Unchecked)
                            {
                                activeCheckController.UncheckedCount++;
                            }
                        }
                        activeCheckController.UpdateState();
                    }
                }
            }
            finally
            {
                checkEdit.Dispose();
            }
        }

        public void SetCellCheckState(GridColumn column, int rowHandle, CheckState state)
        {
            // With no editor, a cell that does not hold an ICheckable is set to null instead of to
            // a value for the state.
            SetCellCheckState(column, rowHandle, state, null);
        }

        public event EventHandler<CheckChangedEventArgs> CheckChanged;
        public event EventHandler<HeaderCheckToggledEventArgs> BeforeHeaderCheckToggle;
        public event EventHandler<HeaderCheckToggledEventArgs> HeaderCheckToggled;

        /// <summary>
        /// Raises HeaderCheckToggled with the column and the new state when there are handlers.
        /// </summary>
        protected internal void OnHeaderCheckToggled(GridColumn column, bool isChecked)
        {
            if (HeaderCheckToggled != null)
            {
                HeaderCheckToggled(this, new HeaderCheckToggledEventArgs(column, isChecked));
            }
        }

        /// <summary>
        /// Raises BeforeHeaderCheckToggle with the column and the state about to be applied.
        /// </summary>
        protected internal void OnBeforeHeaderCheckToggle(GridColumn column, bool isChecked)
        {
            if (BeforeHeaderCheckToggle != null)
            {
                BeforeHeaderCheckToggle(this, new HeaderCheckToggledEventArgs(column, isChecked));
            }
        }

        /// <summary>
        /// An ICheckable cell is changed in place and raises CheckChanged only when its state
        /// differs. Any other cell is rewritten through the editor, which converts the state into
        /// the column's value type. For example, an editor with integer check values stores the
        /// value that means checked. A DBNull cell skips the editor, and the editor's current
        /// EditValue is stored as it is. On these paths CheckChanged is raised even when the value
        /// is unchanged.
        /// </summary>
        protected internal virtual void SetCellCheckState(GridColumn column, int rowHandle, CheckState state, CheckEdit checkEdit)
        {
            DataRow row = GetDataRow(rowHandle);

            var obj = row[column.AbsoluteIndex] as ICheckable;
            if (obj != null)
            {
                if (obj.CheckState != state)
                {
                    obj.CheckState = state;
                    // Event arguments carry both the row handle and its list source index, so
                    // handlers can reach the underlying record.
                    OnCheckChanged(new CheckChangedEventArgs(column, rowHandle, DataController.GetListSourceRowIndex(rowHandle), state));
                }

                return;
            }

            if (checkEdit != null)
            {
                object value = row[column.AbsoluteIndex];
                if (DBNull.Value != value)
                {
                    checkEdit.EditValue = row[column.AbsoluteIndex];
                    checkEdit.CheckState = state;
                }
                row[column.AbsoluteIndex] = checkEdit.EditValue;
                // AcceptChanges clears the DataRow's pending-change state, so the write is not
                // left as an uncommitted edit.
                row.AcceptChanges();
            }
            else
            {
                row[column.AbsoluteIndex] = null;
                row.AcceptChanges();
            }

            OnCheckChanged(new CheckChangedEventArgs(column, rowHandle, DataController.GetListSourceRowIndex(rowHandle), state));
        }

        protected internal override void SelectFocusedCellCore(KeyEventArgs e)
        {
            // This applies only in cell-select mode with no modifier keys held, and only when no
            // column is focused or the focused column is a check column.
            if (IsCellSelect && Control.ModifierKeys == Keys.None && (FocusedColumn == null || IsCheckColumn(FocusedColumn)))
            {
                // When the left button is down on a data cell that is already selected,
                // SelectFocusedCell is called instead of the base handling. Every other case falls
                // through to the base method.
                if (!IsGroupRow(FocusedRowHandle) && Control.MouseButtons == MouseButtons.Left && IsCellSelected(FocusedRowHandle, FocusedColumn))
                {
                    SelectFocusedCell();
                    return;
                }
            }

            base.SelectFocusedCellCore(e);
        }

        /// <summary>
        /// Runs when the in-place editor's value changes. For a CheckEdit it posts the value,
        /// copies it to every other selected row, raises CheckChanged and recounts the focused
        /// column.
        /// </summary>
        protected override void OnActiveEditor_ValueChanged(object sender, EventArgs e)
        {
            base.OnActiveEditor_ValueChanged(sender, e);
            var editor = sender as CheckEdit;

            if (editor == null)
            {
                return;
            }

            bool isCheckColumn = CheckColumns.ContainsKey(FocusedColumn) || GroupCheckColumns.ContainsKey(FocusedColumn);
            CheckChangedEventArgs args = null;

            if (isCheckColumn && EditingCell != null)
            {
                // Built from EditingCell before PostEditor runs, capturing the cell and the state
                // the user set.
                args = new CheckChangedEventArgs(EditingCell.Column, EditingCell.RowHandle, DataController.GetListSourceRowIndex(EditingCell.RowHandle), editor.CheckState);
            }

            PostEditor();

            // A fresh editor with the column's settings converts the posted value for each other
            // selected row in SetCheckColumnValue.
            CheckEdit srcEditor = GetCheckEdit(FocusedColumn);

            // With an active filter on a check column, the batch runs as a data update, so the
            // data is reprocessed once at EndDataUpdate after all rows change. Otherwise
            // BeginUpdate only defers repainting.
            if ((ActiveFilterEnabled && !string.IsNullOrEmpty(ActiveFilterString)) && isCheckColumn)
                this.BeginDataUpdate();
            else
                this.BeginUpdate();

            try
            {
                if (args != null)
                    OnCheckChanged(args);

                if (SelectedRowsCount > 0)
                {
                    int[] selectedRows = DataControllerCore.Selection.GetSelectedRows();
                    GridColumn focColumn = FocusedColumn;
                    foreach (int selRowIndex in selectedRows)
                    {
                        // Skips the focused row, whose value PostEditor has already written.
                        if (selRowIndex != FocusedRowHandle && IsValidRowHandle(selRowIndex))
                        {
                            SetCheckColumnValue(focColumn, selRowIndex, editor.EditValue, srcEditor);
                        }
                    }
                }
            }
            finally
            {
                if ((ActiveFilterEnabled && !string.IsNullOrEmpty(ActiveFilterString)) && isCheckColumn)
                    EndDataUpdate();
                else
                    this.EndUpdate();

                srcEditor.Dispose();
            }

            if (isCheckColumn)
            {
                // One recount after the whole batch, rather than one per changed row.
                UpdateCheckStates(FocusedColumn);
            }
        }

        protected override void OnDataController_VisibleRowCountChanged(object sender, EventArgs e)
        {
            // Filtering, adding or removing rows changes what the visible-row scan sees, so the
            // counts are rebuilt.
            UpdateAllCheckStates();
            base.OnDataController_VisibleRowCountChanged(sender, e);
        }

        protected override void OnDataController_ListChanged(object sender, ListChangedEventArgs e)
        {
            base.OnDataController_ListChanged(sender, e);
            // The list change is processed by the base first, then every check column is
            // recounted.
            UpdateAllCheckStates();
        }

        protected internal override void EndUpdateCore(bool synchronized)
        {
            base.EndUpdateCore(synchronized);

            // The base call comes first so that IsLockUpdate reflects the released level. A nested
            // EndUpdate that leaves the view locked does not recount.
            if (!IsLockUpdate && checkColumnsDirty)
                UpdateAllCheckStates();
        }

        protected virtual void OnCheckControllerToggle(BaseCheckController activeCheck)
        {
            if (activeCheck != null)
            {
                // A press on a box is passed to its controller as a button press, and the
                // controller changes its own state.
                activeCheck.ProcessMouseEvent(MouseStateEvents.PressButton);
            }
        }

        protected void OnCheckChanged(CheckChangedEventArgs args)
        {
            if (CheckChanged != null)
            {
                CheckChanged(this, args);
            }
        }

        private GroupCheckController GetGroupCheckController(GridColumn column, int rowHandle)
        {
            if (!HasGroupCheckColumns)
                return null;

            BaseCheckController checkController;

            Dictionary<int, BaseCheckController> columnCheckers;
            // Returns null when there are no group columns, when the column is not registered, or
            // when the handle has no controller.
            groupCheckColumns.TryGetValue(column, out columnCheckers);
            if (columnCheckers != null && columnCheckers.TryGetValue(rowHandle, out checkController))
                return (GroupCheckController)checkController;

            return null;
        }

        private void DrawCheckBox(Graphics graphics, BaseCheckController checkController, Rectangle checkboxBounds)
        {
            // Paints a check glyph with the painter for the view's look and feel. CheckState comes
            // from the controller's State and the hover or disabled look from its ObjectState.
            // CalcObjectBounds fits the glyph inside the given rectangle.
            CheckObjectInfoArgs info = new CheckObjectInfoArgs(AppearanceObject.ControlAppearance);
            CheckObjectPainter painter = CheckPainterHelper.GetPainter(LookAndFeel);
            info.Bounds = checkboxBounds;
            info.CheckState = checkController.State;
            info.State = checkController.ObjectState;
            ObjectPainter.CalcObjectBounds(graphics, painter, info);
            var cache = new GraphicsCache(graphics);
            ObjectPainter.DrawObject(cache, painter, info);
            // The GraphicsCache is disposed here. The Graphics it wraps belongs to the paint
            // event.
            cache.Dispose();
        }

        /// <summary>
        /// Works out the state for another selected row from the focused editor's value. An
        /// ICheckable gives its own state. A null value drops the editor, so SetCellCheckState
        /// writes null, or sets an ICheckable cell to Unchecked. A non-null value with no editor
        /// leaves the row untouched.
        /// </summary>
        private void SetCheckColumnValue(GridColumn column, int rowHandle, object value, CheckEdit checkEdit)
        {
            var checkable = value as ICheckable;
            CheckState state = CheckState.Unchecked;

            if (checkable != null)
            {
                state = checkable.CheckState;
            }
            else if (value == null)
                checkEdit = null;
            else if (checkEdit != null)
            {
                object oldValue = DataController.GetListSourceRowValue(DataController.GetListSourceRowIndex(rowHandle), column.AbsoluteIndex);
                // When the row's old value has the same type as the new one, or is null, the
                // editor maps the value to a state. Otherwise the value is read as a bool: true
                // gives Checked and false leaves Unchecked.
                if (oldValue == null || value == null || oldValue.GetType() == value.GetType())
                {
                    checkEdit.EditValue = value;
                    state = checkEdit.CheckState;
                }
                else
                {
                    if ((bool)value)
                        state = CheckState.Checked;
                }
            }
            else
            {
                return;
            }
            
            SetCellCheckState(column, rowHandle, state, checkEdit);
        }

        /// <summary>
        /// Opens the in-place editor on the focused cell, toggles it, and posts the value in
        /// finally, so the edit is written even if Toggle throws. The toggle fires
        /// OnActiveEditor_ValueChanged, which copies it to the rest of the selection.
        /// </summary>
        private void ToggleCheckEdit()
        {
            BeginUpdate();
            ShowEditor();
            try
            {
                var checkEdit = ActiveEditor as CheckEdit;

                if (checkEdit != null)
                    checkEdit.Toggle();
            }
            finally
            {
                PostEditor();
                EndUpdate();
            }
        }

        private void CustomGridView_CustomDrawColumnHeader(object sender, ColumnHeaderCustomDrawEventArgs e)
        {
            BaseCheckController checkController = null;
            // Only registered header columns are drawn here. Other headers, or ones another
            // handler has already drawn, keep the default drawing.
            if (e.Handled || e.Column == null || !CheckColumns.TryGetValue(e.Column, out checkController))
                return;

            e.Handled = true;


            if (e.Column.OptionsColumn.ShowCaption)
            {
                // With the caption shown, it is moved 20 pixels right to make room for the box at
                // the left edge.
                e.Info.CaptionRect = new Rectangle(e.Bounds.X + 20, e.Info.CaptionRect.Y, e.Info.Bounds.Width - 20, e.Info.CaptionRect.Height);
            }

            if (suppressMouseUp && e.Info.Column == activeColumnWithCheck)
            {
                // Keeps the header pressed-looking while a press that started on its box is held.
                e.Info.State = ObjectState.Hot;
            }

            e.Painter.DrawObject(e.Info);
            if (checkController.ObjectState == ObjectState.Disabled)
            {
                // A disabled controller leaves the header without a check box.
                return;
            }

            Rectangle checkBounds = Rectangle.Empty;

            int checkBoxSize = WinUtils.SystemHasLargeFonts ? 16 : 13;

            if (!e.Column.OptionsColumn.ShowCaption)
            {
                // Centred in the header. For example, a header 40 by 21 with a 13-pixel box puts
                // it at an offset of (13, 4).
                checkBounds = new Rectangle(e.Bounds.X + (e.Bounds.Width - checkBoxSize) / 2, e.Bounds.Y + (e.Bounds.Height - checkBoxSize) / 2, checkBoxSize, checkBoxSize);
            }
            else
            {
                // Placed 2 pixels from the left edge and centred vertically next to the shifted
                // caption.
                checkBounds = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + (e.Bounds.Height - checkBoxSize) / 2, checkBoxSize, checkBoxSize);
            }

            DrawCheckBox(e.Cache.Graphics, checkController, checkBounds);

            e.Handled = true;

        }

        private void CustomGridView_CustomDrawGroupRow(object sender, RowObjectCustomDrawEventArgs e)
        {
            if (e.Handled || !HasGroupCheckColumns)
                return;

            // The group row is painted in its normal state first, then one box per group check
            // column goes on top.
            e.Info.State = ObjectState.Normal;
            e.Appearance.FillRectangle(e.Cache, e.Bounds);
            e.Painter.DrawObject(e.Info);

            foreach (var kvp in GroupCheckColumns)
            {
                // Every group row is expected to have a controller in each group column, which
                // AddGroupCheckColumn and EndGrouping create.
                GroupCheckController groupCheck = (GroupCheckController)kvp.Value[e.RowHandle];

                if (groupCheck.ObjectState == ObjectState.Disabled)
                    continue;

                int xPos = ViewInfo.GetColumnLeftCoord(kvp.Key);

                // The box goes 2 pixels in when the caption is shown, or about the centre of the
                // column when it is hidden. MouseDown hit-tests with the same sum.
                if (kvp.Key.OptionsColumn.ShowCaption)
                    xPos += 2;
                else
                    xPos += kvp.Key.VisibleWidth / 2 - 6;

                // Example: column left 100, visible width 40, caption hidden and panel left 20
                // give xPos = 100 + 14 + 20 = 134.
                xPos += ViewInfo.ViewRects.ColumnPanelLeft;

                Rectangle checkBounds = new Rectangle(xPos, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

                DrawCheckBox(e.Cache.Graphics, groupCheck, checkBounds);

                e.Handled = true;
            }
        }

        private void CustomGridView_DoubleClick(object sender, EventArgs ea)
        {
            if (groupCheckColumns == null || groupCheckColumns.Count == 0)
                return;

            DXMouseEventArgs e = (DXMouseEventArgs)ea;
            GridHitInfo hitInfo = CalcHitInfo(e.X, e.Y);
        }

        /// <summary>
        /// Regrouping produces new group rows, so each current group handle in every group check
        /// column gets a new controller before the recount.
        /// </summary>
        private void CustomGridView_EndGrouping(object sender, EventArgs e)
        {
            if (RowCount == 0)
                return;

            foreach (GridColumn col in GroupCheckColumns.Keys)
            {
                for (int i = 0; i < DataControllerCore.GroupInfo.Count; i++)
                {
                    int rowHandle = DataControllerCore.GroupInfo[i].Handle;

                    GroupCheckColumns[col][rowHandle] = new GroupCheckController(col, rowHandle);
                }

                // While the data controller is locked, the recount waits for EndUpdateCore through
                // the dirty flag.
                if (DataController.LockUpdate > 0 && IsLockUpdate)
                {
                    checkColumnsDirty = true;
                    continue;
                }

                UpdateCheckStates(col);
            }
        }

        private void CustomGridView_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void CustomGridView_MouseDown(object sender, MouseEventArgs e)
        {
            // Only left presses in an editable view are handled, with no modifier other than Alt.
            if (!Editable || e.Button != MouseButtons.Left || ((Control.ModifierKeys & ~Keys.Alt) != 0))
            {
                return;
            }

            DXMouseEventArgs ea = e as DXMouseEventArgs;
            GridHitInfo info = CalcHitInfo(e.X, e.Y);

            // A single press on a data cell of a check-editor column focuses and selects it and
            // then toggles it. No editor needs to be opened first.
            if (IsDefaultState && info.InRow &&
                info.Column != null && info.Column.RealColumnEdit is RepositoryItemCheckEdit)
            {
                ProcessMouseDown(info, ea);
                if (info.InRowCell)
                {
                    ToggleCheckEdit();
                }
            }

            if (CheckColumns.Count > 0 || GroupCheckColumns.Count > 0)
            {
                BaseCheckController activeCheck = null;
                // A press on a check column header outside its box returns early. Sorting and
                // dragging are left to the grid, and MouseUp will not be suppressed.
                if (info.HitTest == GridHitTest.Column)
                {
                    if (checkColumns.TryGetValue(info.Column, out activeCheck) && !CheckBoxHitTest(info.Column, e.Location))
                    {
                        ea.Handled = false;
                        suppressMouseUp = false;
                        return;
                    }

                    activeColumnWithCheck = info.Column;
                }
                else if (info.HitTest == GridHitTest.Row && IsGroupRow(info.RowHandle))
                {
                    // A group row press on the box of the nearest column, where
                    // CustomDrawGroupRow draws it, uses that column's group controller for the
                    // row. Elsewhere, or with no controller, the click is left to the grid.
                    GridColumn column = ViewInfo.GetNearestColumn(e.Location);
                    // Recomputes the left edge used by CustomDrawGroupRow. Only a press within one
                    // box width of it selects the group controller.
                    int boxLeft = ViewInfo.GetColumnLeftCoord(column) + ViewInfo.ViewRects.ColumnPanelLeft + (column.OptionsColumn.ShowCaption ? 2 : column.VisibleWidth / 2 - 6);

                    if (e.X >= boxLeft && e.X < boxLeft + (WinUtils.SystemHasLargeFonts ? 16 : 13))
                        activeCheck = GetGroupCheckController(column, info.RowHandle);
                    if (activeCheck != null)
                        ProcessMouseDown(info, ea);
                }

                if (activeCheck != null)
                {
                    OnCheckControllerToggle(activeCheck);
                    // suppress any other actions
                    ea.Handled = true;
                    // The flag makes MouseUp handled as well, so the release does not trigger the
                    // grid's own click behaviour.
                    suppressMouseUp = true;
                }
            }
        }

        private void CustomGridView_MouseMove(object sender, MouseEventArgs e)
        {
            // Updates hover state for header and group boxes. A header or row is repainted only
            // when its controller's state actually changed.
            if (!HasCheckColumns && !HasGroupCheckColumns)
            {
                return;
            }

            GridHitInfo info = CalcHitInfo(e.X, e.Y);
            foreach (KeyValuePair<GridColumn, BaseCheckController> kvp in CheckColumns)
            {
                ObjectState currState = kvp.Value.ObjectState;
                // A header counts as hovered only when the pointer is inside its check box, tested
                // with CheckBoxHitTest.
                bool overHeader = info.InColumn && kvp.Key == info.Column && CheckBoxHitTest(info.Column, e.Location);
                kvp.Value.ProcessMouseEvent(overHeader ? MouseStateEvents.Over : MouseStateEvents.Leave);

                if (currState != kvp.Value.ObjectState)
                {
                    InvalidateColumnHeader(kvp.Key);
                }
            }

            GridColumn col = ViewInfo.GetNearestColumn(e.Location);
            if (col == null)
                return;

            int colPos = ViewInfo.GetColumnLeftCoord(col);

            foreach (KeyValuePair<GridColumn, Dictionary<int, BaseCheckController>> pair in GroupCheckColumns)
            {
                BaseCheckController checkController = null;
                // info.RowHandle is looked up even when the pointer is not over a row. A handle
                // with no controller is skipped.
                if (pair.Value.TryGetValue(info.RowHandle, out checkController))
                {
                    ObjectState state = checkController.ObjectState;

                    // The group hover zone is any point less than 15 pixels to the right of the
                    // nearest column's left coordinate, on a group row of that column.
                    bool overGroup = info.HitTest == GridHitTest.Row && IsGroupRow(info.RowHandle) && col == pair.Key && info.HitPoint.X - colPos < 15;
                    checkController.ProcessMouseEvent(overGroup ? MouseStateEvents.Over : MouseStateEvents.Leave);

                    if (state != checkController.ObjectState)
                    {
                        InvalidateRow(info.RowHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Tests whether a point falls inside a column's header check box. The box spans the
        /// header's own bounds in height, which start below the group panel when it is shown. It
        /// sits at the left edge when the caption is shown and is centred otherwise.
        /// </summary>
        private bool CheckBoxHitTest(GridColumn column, Point pt)
        {
            Rectangle checkbox = Rectangle.Empty;
            int checkBoxSize = WinUtils.SystemHasLargeFonts ? 16 : 13;

            // Uses the header bounds at the point, so a point over another column's header fails.
            // Example: a header at X = 100 and 60 wide with a 13-pixel box and no caption gives a
            // box from 124 to 136.
            GridColumnInfoArgs info = ViewInfo.CalcColumnHitInfo(pt, ViewInfo.ColumnsInfo);
            if (info.Column != column)
                return false;

            if (column.OptionsColumn.ShowCaption)
            {
                checkbox = new Rectangle(info.Bounds.X, info.Bounds.Y, checkBoxSize, info.Bounds.Height);
            }
            else
            {
                checkbox = new Rectangle(info.Bounds.X + info.Bounds.Width / 2 - checkBoxSize / 2, info.Bounds.Y, checkBoxSize, info.Bounds.Height);
            }

            return checkbox.Contains(pt);
        }

        private void CustomGridView_MouseUp(object sender, MouseEventArgs e)
        {
            var args = e as DXMouseEventArgs;
            // A release that ends a consumed press is marked handled, and the press state is
            // cleared for the next click.
            args.Handled = suppressMouseUp;
            suppressMouseUp = false;
            activeColumnWithCheck = null;
        }

        /// <summary>
        /// Focuses the pressed cell. An existing multi-row selection that includes the row is kept,
        /// so a toggle there is copied to the whole selection. Otherwise the selection is reset to
        /// the pressed row or cell, depending on MultiSelectMode.
        /// </summary>
        private void ProcessMouseDown(GridHitInfo info, DXMouseEventArgs args)
        {
            if (info.Column != null)
            {
                FocusedColumn = info.Column;
            }

            FocusedRowHandle = info.RowHandle;
            if (SelectedRowsCount == 1 || !IsRowSelected(info.RowHandle))
            {
                ClearSelection();
                if (OptionsSelection.MultiSelectMode == GridMultiSelectMode.RowSelect)
                {
                    SelectRow(info.RowHandle);
                }
                else
                {
                    SelectCell(info.RowHandle, info.Column);
                }
            }

            // Marks the press as consumed, so the grid takes no default action and MouseUp is
            // handled too.
            suppressMouseUp = true;
            args.Handled = true;
        }

    }
}
