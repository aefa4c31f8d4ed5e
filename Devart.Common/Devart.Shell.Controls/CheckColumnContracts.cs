using System;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// A cell value of a check column that keeps its own check state; a disabled one is left out of
	/// the check counts and toggles.
	/// </summary>
	public interface ICheckable
	{
		CheckState CheckState { get; set; }
		bool Enabled { get; }
	}

	/// <summary>
	/// The mouse events a header or group check box reacts to.
	/// </summary>
	public enum MouseStateEvents
	{
		Over,
		Leave,
		PressButton
	}

	/// <summary>
	/// A cell of a check column changed its state.
	/// </summary>
	public class CheckChangedEventArgs : EventArgs
	{
		private readonly GridColumn column;
		private readonly int rowHandle;
		private readonly int listSourceRowIndex;
		private readonly CheckState state;

		public CheckChangedEventArgs(GridColumn column, int rowHandle, int listSourceRowIndex, CheckState state)
		{
			this.column = column;
			this.rowHandle = rowHandle;
			this.listSourceRowIndex = listSourceRowIndex;
			this.state = state;
		}

		public GridColumn Column
		{
			get { return column; }
		}

		public int RowHandle
		{
			get { return rowHandle; }
		}

		public int ListSourceRowIndex
		{
			get { return listSourceRowIndex; }
		}

		public CheckState State
		{
			get { return state; }
		}
	}

	/// <summary>
	/// The header check box of a column was toggled; IsChecked is the new state.
	/// </summary>
	public class HeaderCheckToggledEventArgs : EventArgs
	{
		private readonly GridColumn column;
		private readonly bool isChecked;

		public HeaderCheckToggledEventArgs(GridColumn column, bool isChecked)
		{
			this.column = column;
			this.isChecked = isChecked;
		}

		public GridColumn Column
		{
			get { return column; }
		}

		public bool IsChecked
		{
			get { return isChecked; }
		}
	}
}
