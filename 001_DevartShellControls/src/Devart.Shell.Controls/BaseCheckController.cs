using System.Windows.Forms;
using DevExpress.Utils.Drawing;
using DevExpress.XtraGrid.Columns;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// The tri-state check box of a check column's header or of a group row in a
	/// CheckColumnGridView: it keeps the counts of checked, unchecked and disabled rows below it,
	/// the state they add up to, and the box's hot or pressed look.
	/// </summary>
	public abstract class BaseCheckController
	{
		protected GridColumn column;
		protected CheckColumnGridView view;
		protected ObjectState objectState = ObjectState.Normal;
		private CheckState state = CheckState.Unchecked;
		private long totalCount;
		private long checkedCount;
		private long uncheckedCount;
		private long disabledCount;

		protected BaseCheckController(GridColumn column)
		{
			this.column = column;
			view = column.View as CheckColumnGridView;
		}

		public GridColumn Column
		{
			get { return column; }
		}

		public CheckColumnGridView CheckColumnGridView
		{
			get { return view; }
		}

		public CheckState State
		{
			get { return state; }
			set { state = value; }
		}

		public ObjectState ObjectState
		{
			get { return objectState; }
		}

		public long TotalCount
		{
			get { return totalCount; }
			set { totalCount = value; }
		}

		public long CheckedCount
		{
			get { return checkedCount; }
			set { checkedCount = value; }
		}

		public long UncheckedCount
		{
			get { return uncheckedCount; }
			set { uncheckedCount = value; }
		}

		public long DisabledCount
		{
			get { return disabledCount; }
			set { disabledCount = value; }
		}

		/// <summary>
		/// Zeroes the counts before a recount.
		/// </summary>
		public void Reset()
		{
			totalCount = checkedCount = uncheckedCount = disabledCount = 0;
		}

		/// <summary>
		/// Sets the state from the counts: Checked when every enabled row is checked, Unchecked
		/// when every enabled row is unchecked (or there are no rows), Indeterminate otherwise.
		/// The box is disabled when there are rows and all of them are disabled.
		/// </summary>
		public void UpdateState()
		{
			long enabled = totalCount - disabledCount;
			if (totalCount > 0 && enabled <= 0)
			{
				objectState = ObjectState.Disabled;
				state = CheckState.Unchecked;
				return;
			}
			if (objectState == ObjectState.Disabled)
				objectState = ObjectState.Normal;
			if (enabled > 0 && checkedCount == enabled)
				state = CheckState.Checked;
			else if (uncheckedCount == enabled)
				state = CheckState.Unchecked;
			else
				state = CheckState.Indeterminate;
		}

		/// <summary>
		/// Hot while the mouse is over the box; a press toggles. A disabled box ignores the mouse.
		/// </summary>
		public void ProcessMouseEvent(MouseStateEvents mouseEvent)
		{
			if (objectState == ObjectState.Disabled)
				return;
			switch (mouseEvent)
			{
				case MouseStateEvents.Over:
					objectState = ObjectState.Hot;
					break;
				case MouseStateEvents.Leave:
					objectState = ObjectState.Normal;
					break;
				case MouseStateEvents.PressButton:
					objectState = ObjectState.Pressed;
					Toggle();
					break;
			}
		}

		/// <summary>
		/// Checks or unchecks all rows below the box.
		/// </summary>
		public abstract void Toggle();
	}
}
