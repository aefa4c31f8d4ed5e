/*
 * Two controllers toggle a grid check column: one from the column header across all rows, one from
 * a group row across that group's data rows. Each toggle flips State, writes that state into each
 * covered row's cell through view.SetCellCheckState inside a batched update, then sets
 * CheckedCount and UncheckedCount from TotalCount. The header controller also asks the view to
 * update the states of group rows registered for the column in view.GroupCheckColumns, and raises
 * view notifications before and after. A group toggle on a row within a multi-row selection
 * applies to every selected group row that has a controller.
 */
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraGrid.Columns;
using System.Windows.Forms;

namespace Devart.Shell.Controls
{
	public class HeaderCheckController : BaseCheckController
	{
		public HeaderCheckController(GridColumn column)
			: base(column)
		{
		}

		public override void Toggle()
		{
			ToggleInternal();
			view.LayoutChanged();
		}

		private void ToggleInternal()
		{
			// Indeterminate counts as checked, so a partly checked column clears on the first
			// click rather than filling.
			this.State = (this.State == CheckState.Checked || this.State == CheckState.Indeterminate) ?
				CheckState.Unchecked : CheckState.Checked;
			this.objectState = ObjectState.Normal;

			int i = 0;
			// Handles 0 to TotalCount - 1 are walked; invalid handles are skipped but still use up
			// a slot.
			long numberOfChecks = this.TotalCount;
			CheckEdit repository = CheckColumnGridView.GetCheckEdit(this.Column);
			// State has already flipped here, so without a check editor the cells, counts and
			// notifications stay unchanged.
			if(repository == null)
				return;
			view.OnBeforeHeaderCheckToggle(column, this.State == CheckState.Checked);

			// The same test picks the matching end call in finally, so the batch is closed even if
			// a cell write throws.
			if (view.ActiveFilterEnabled && !string.IsNullOrEmpty(view.ActiveFilterString))
				view.BeginDataUpdate();
			else view.DataController.BeginUpdate();

			try
			{
				while(i < numberOfChecks)
				{
					if(!view.IsValidRowHandle(i))
					{
						i++;
						continue;
					}
					view.SetCellCheckState(Column, i, this.State, repository);
					i++;
				}

			}
			finally
			{
				if (view.ActiveFilterEnabled && !string.IsNullOrEmpty(view.ActiveFilterString))
					view.EndDataUpdate();
				else view.DataController.CancelUpdate();

			}

			// Counts are set from TotalCount instead of being recounted, since every row now holds
			// State.
			if(this.State == CheckState.Checked)
			{
				this.CheckedCount = this.TotalCount;
				this.UncheckedCount = 0;
			}
			if(this.State == CheckState.Unchecked)
			{
				this.UncheckedCount = this.TotalCount;
				this.CheckedCount = 0;
			}

			// Group rows of this column now hold stale states after the rows changed, so each is
			// updated.
			if (view.GroupCheckColumns.ContainsKey(this.Column))
			{
				foreach (int rowHandle in view.GroupCheckColumns[this.Column].Keys)
				{
					view.UpdateCheckStates(this.Column, rowHandle);
				}
			}
			// No toggled notification for an empty column.
			if (numberOfChecks > 0)
				view.OnHeaderCheckToggled(this.Column, this.State == CheckState.Checked);
		}

	}

	public class GroupCheckController : BaseCheckController
	{
		private int rowHandle;

		public GroupCheckController(GridColumn column, int rowHandle)
			: base(column)
		{
			this.rowHandle = rowHandle;
		}

		public int RowHandle
		{
			get
			{
				return this.rowHandle;
			}
			set
			{
				this.rowHandle = value;
			}
		}

		public override void Toggle()
		{
			// Only selected group rows with a controller for this column are toggled, and the data
			// is refreshed once after all of them.
			if (view.IsRowSelected(rowHandle) && view.SelectedRowsCount > 1)
			{
				foreach (int selectedRowHandle in view.GetSelectedRows())
				{
					GroupCheckController controller = view.IsGroupRow(selectedRowHandle) ? view.GroupCheckColumns[column][selectedRowHandle] as GroupCheckController : null;
					if (controller != null)
						controller.ToggleInternal();
				}
				view.RefreshData();
				return;
			}
			else
			{
				ToggleInternal();
			}
			view.RefreshData();
		}

		private void ToggleInternal()
		{
			this.State = (this.State == CheckState.Checked || this.State == CheckState.Indeterminate) ?
				CheckState.Unchecked : CheckState.Checked;
			this.objectState = ObjectState.Normal;
			int i = 0;
			long numberOfChecks = this.TotalCount;
			CheckEdit repository = CheckColumnGridView.GetCheckEdit(this.Column);
			if (repository == null)
				return;

			if (view.ActiveFilterEnabled && !string.IsNullOrEmpty(view.ActiveFilterString))
				view.BeginDataUpdate();
			else view.DataController.BeginUpdate();

			try
			{
				// If the group's first data row handle is 5 and TotalCount is 3, handles 5, 6 and
				// 7 are set.
				for (; i < numberOfChecks; i++)
				{
					// The group's data rows, those of its inner groups included, follow its first
					// data row.
					int nestedRowHandle = view.GetDataRowHandleByGroupRowHandle(this.rowHandle) + i;
					view.SetCellCheckState(Column, nestedRowHandle, this.State, repository);
				}
			}
			finally
			{
				if (view.ActiveFilterEnabled && !string.IsNullOrEmpty(view.ActiveFilterString))
					view.EndDataUpdate();
				else view.DataController.CancelUpdate();
			}

			if (this.State == CheckState.Checked)
			{
				this.CheckedCount = this.TotalCount;
				this.UncheckedCount = 0;
			}
			if (this.State == CheckState.Unchecked)
			{
				this.UncheckedCount = this.TotalCount;
				this.CheckedCount = 0;
			}
		}

	}
}
