/*
 * Exercises the check boxes a CheckColumnGridView draws in a column header and on group rows. Each
 * test gets a fresh table (an object-typed Checked column plus Name and Kind) bound to a grid
 * whose view subclass exposes layout bounds. Tests fill rows, register the column as a header
 * and/or group check column, and may group by Name and Kind. They then compare the counts and
 * CheckState the controllers report, either after direct calls (Toggle, UpdateCheckStates,
 * SetCellCheckState) or after simulated presses at laid-out bounds.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using Devart.Shell.Controls;
using Xunit;

namespace Program.Tests.Controls
{
	public class CheckColumnTests : IDisposable
	{
		private readonly DataTable table = new DataTable();
		private readonly Grid grid = new Grid();
		private readonly View view = new View();
		private readonly GridColumn column;

		public CheckColumnTests()
		{
			// Checked is typed object so a cell can hold a bool or a Checkable carrying its own
			// state and enabled flag.
			table.Columns.Add("Checked", typeof(object));
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Kind", typeof(string));
			grid.MainView = view;
			grid.DataSource = table;
			grid.CreateControl();
			// The column is looked up only after the grid is bound and created, and gets a check
			// editor so it is treated as a check column.
			column = view.Columns["Checked"];
			column.ColumnEdit = new RepositoryItemCheckEdit();
		}

		public void Dispose()
		{
			grid.Dispose();
			table.Dispose();
		}

		/// <summary>
		/// Looked up on each use, so a test always sees the controller the view currently keeps for
		/// the column.
		/// </summary>
		private BaseCheckController Header
		{
			get { return view.CheckColumns[column]; }
		}

		[Fact]
		public void HeaderCountsRowsAndTogglesAllOfThem()
		{
			table.Rows.Add(true, "a");
			table.Rows.Add(false, "b");
			table.Rows.Add(true, "c");
			view.AddCheckColumn(column);

			// Rows a and c hold true and b false, so 2 checked against 1 unchecked makes the
			// header mixed.
			Assert.Equal(2, view.GetCheckedCount(column, true));
			Assert.Equal(1, view.GetCheckedCount(column, false));
			Assert.Equal(CheckState.Indeterminate, Header.State);

			bool? toggledTo = null;
			view.HeaderCheckToggled += delegate(object sender, HeaderCheckToggledEventArgs e) { toggledTo = e.IsChecked; };
			// A partial selection clears on the first click.
			Header.ProcessMouseEvent(MouseStateEvents.PressButton);
			Assert.Equal(CheckState.Unchecked, Header.State);
			Assert.False(toggledTo.Value);
			foreach (DataRow row in table.Rows)
				Assert.Equal(false, row[0]);

			// From Unchecked a toggle checks all three rows, and the event now reports true.
			Header.Toggle();
			Assert.Equal(CheckState.Checked, Header.State);
			Assert.True(toggledTo.Value);
			Assert.Equal(3, view.GetCheckedCount(column, true));
			foreach (DataRow row in table.Rows)
				Assert.Equal(true, row[0]);

			// A cell edited afterwards shows in the header after a recount.
			table.Rows[1][0] = false;
			// Row b back to false gives 2 of 3 checked after the recount, so the header is mixed
			// again.
			view.UpdateCheckStates(column);
			Assert.Equal(CheckState.Indeterminate, Header.State);
			Assert.Equal(2, view.GetCheckedCount(column, true));

			// A click on the header's box, below the group panel the grid shows, clears them all.
			Assert.True(view.OptionsView.ShowGroupPanel);
			// Bounds come from the laid-out view info, so the group panel above the headers is
			// already accounted for.
			Rectangle header = view.HeaderBounds(column);
			grid.Click(new Point(header.X + header.Width / 2, header.Y + header.Height / 2));
			Assert.Equal(CheckState.Unchecked, Header.State);
			foreach (DataRow row in table.Rows)
				Assert.Equal(false, row[0]);
		}

		[Fact]
		public void GroupBoxesCountTheirOwnRowsAndTheHeaderAddsThemUp()
		{
			table.Rows.Add(true, "x");
			table.Rows.Add(true, "x");
			table.Rows.Add(false, "y");
			view.AddCheckColumn(column);
			view.AddGroupCheckColumn(column);
			// Grouping is set after the group check column is added; the assertions below show a
			// controller exists for each resulting group.
			view.Columns["Name"].GroupIndex = 0;

			BaseCheckController groupX = null, groupY = null;
			// Group controllers are keyed by row handle; the first child row's Name tells group x
			// from group y.
			foreach (GroupCheckController group in view.GroupCheckColumns[column].Values)
			{
				if ((string)view.GetDataRow(view.GetChildRowHandle(group.RowHandle, 0))["Name"] == "x")
					groupX = group;
				else
					groupY = group;
			}
			Assert.Equal(CheckState.Checked, groupX.State);
			Assert.Equal(CheckState.Unchecked, groupY.State);
			// Group x has 2 of 2 checked and y 0 of 1, so the header sees 2 of 3.
			Assert.Equal(CheckState.Indeterminate, Header.State);
			Assert.Equal(2, view.GetCheckedCount(column, true));

			// Checking group y touches y's rows only.
			groupY.Toggle();
			Assert.Equal(CheckState.Checked, groupY.State);
			Assert.Equal(true, table.Rows[2][0]);
			// With y's only row checked, all 3 rows are, so the recount gives Checked and a count
			// of 3.
			view.UpdateCheckStates(column);
			Assert.Equal(CheckState.Checked, Header.State);
			Assert.Equal(3, view.GetCheckedCount(column, true));
		}

		[Fact]
		public void OuterGroupsCountTheRowsOfTheirInnerGroupsAndTheHeaderEachRowOnce()
		{
			table.Rows.Add(true, "x", "k");
			table.Rows.Add(false, "x", "k");
			table.Rows.Add(true, "y", "k");
			view.AddCheckColumn(column);
			view.AddGroupCheckColumn(column);
			view.Columns["Name"].GroupIndex = 0;
			view.Columns["Kind"].GroupIndex = 1;

			// Handles run in tree order: -1 is group x, -2 its group k.
			Assert.Equal(CheckState.Indeterminate, view.GroupCheckColumns[column][-1].State);
			// Inner group k under x holds one true and one false row, so 1 is checked.
			Assert.Equal(1, view.GetCheckedCount(column, -2, true));
			// The header counts the three rows once each, however many group levels hold them: 2
			// true, 1 false.
			Assert.Equal(2, view.GetCheckedCount(column, true));
			Assert.Equal(1, view.GetCheckedCount(column, false));

			// Toggling mixed group x clears both of its rows, reached through inner group k, and
			// leaves y's row alone.
			view.GroupCheckColumns[column][-1].Toggle();
			Assert.Equal(false, table.Rows[0][0]);
			Assert.Equal(false, table.Rows[1][0]);
			Assert.Equal(true, table.Rows[2][0]);
		}

		[Fact]
		public void AGroupCheckColumnAddedToAGroupedViewHasABoxOnEachGroup()
		{
			table.Rows.Add(true, "x");
			table.Rows.Add(false, "y");
			view.Columns["Name"].GroupIndex = 0;

			// Here grouping exists before the column is added, and boxes still appear on both
			// groups.
			view.AddGroupCheckColumn(column);

			// Handle -1 is group x (its row true) and -2 is group y (its row false).
			Assert.Equal(CheckState.Checked, view.GroupCheckColumns[column][-1].State);
			Assert.Equal(CheckState.Unchecked, view.GroupCheckColumns[column][-2].State);
		}

		[Fact]
		public void APressOnAGroupRowTogglesItsBoxOnlyOverTheBox()
		{
			table.Rows.Add(false, "x");
			view.AddGroupCheckColumn(column);
			view.Columns["Name"].GroupIndex = 0;
			// The column shows its caption, so the group's box sits 2 px into the column.
			int boxLeft = view.HeaderBounds(column).X + 2;
			// Handle -1 is the only group, x; both clicks land at its vertical middle.
			Rectangle row = view.RowBounds(-1);

			// 30 px past the box's left edge misses the box, so the row stays false.
			grid.Click(new Point(boxLeft + 30, row.Y + row.Height / 2));
			Assert.Equal(false, table.Rows[0][0]);

			// 6 px in lands on the box and checks the row.
			grid.Click(new Point(boxLeft + 6, row.Y + row.Height / 2));
			Assert.Equal(true, table.Rows[0][0]);
		}

		[Fact]
		public void ToggleOfOneOfSeveralSelectedGroupsTogglesEachOnce()
		{
			table.Rows.Add(true, "x");
			table.Rows.Add(false, "y");
			view.AddGroupCheckColumn(column);
			view.Columns["Name"].GroupIndex = 0;
			// Multiselect is needed for both group rows to be selected at once.
			view.OptionsSelection.MultiSelect = true;
			foreach (int handle in view.GroupCheckColumns[column].Keys)
				view.SelectRow(handle);

			// With x (true) and y (false) both selected, each group flips once, so they swap
			// rather than both taking x's new value.
			view.GroupCheckColumns[column][-1].Toggle();

			Assert.Equal(false, table.Rows[0][0]);
			Assert.Equal(true, table.Rows[1][0]);
		}

		[Fact]
		public void DisabledRowsCountApartAndAllDisabledLocksTheHeader()
		{
			table.Rows.Add(new Checkable(CheckState.Checked, false), "a");
			table.Rows.Add(new Checkable(CheckState.Unchecked, false), "b");
			view.AddCheckColumn(column);

			// Both rows are disabled, so they count apart and neither the checked nor the
			// unchecked count includes them.
			Assert.Equal(2, Header.DisabledCount);
			Assert.Equal(0, view.GetCheckedCount(column, true) + view.GetCheckedCount(column, false));
			Assert.Equal(ObjectState.Disabled, Header.ObjectState);

			// Hover and press are ignored while disabled: the object state and both cell states
			// stay as they were.
			Header.ProcessMouseEvent(MouseStateEvents.Over);
			Header.ProcessMouseEvent(MouseStateEvents.PressButton);
			Assert.Equal(ObjectState.Disabled, Header.ObjectState);
			Assert.Equal(CheckState.Checked, ((Checkable)table.Rows[0][0]).CheckState);
			Assert.Equal(CheckState.Unchecked, ((Checkable)table.Rows[1][0]).CheckState);
		}

		[Fact]
		public void StateFollowsTheEnabledRowsOnly()
		{
			// Built without a grid so the counts can be set by hand.
			HeaderCheckController header = new HeaderCheckController(column);

			// Two enabled rows both checked, one disabled row: checked.
			header.TotalCount = 3;
			// 3 rows minus 1 disabled leaves 2 enabled, and both are checked.
			header.DisabledCount = 1;
			header.CheckedCount = 2;
			header.UpdateState();
			Assert.Equal(CheckState.Checked, header.State);

			// No rows at all: unchecked, and the box stays usable.
			header.Reset();
			header.UpdateState();
			Assert.Equal(CheckState.Unchecked, header.State);
			Assert.NotEqual(ObjectState.Disabled, header.ObjectState);

			// An indeterminate cell counts in the total only, so the box is mixed.
			header.TotalCount = 2;
			// With the counts from Reset, 1 checked out of 2 gives the mixed state.
			header.CheckedCount = 1;
			header.UpdateState();
			Assert.Equal(CheckState.Indeterminate, header.State);
		}

		[Fact]
		public void ToggleOfAnEmptyColumnSendsNoNotification()
		{
			view.AddCheckColumn(column);
			bool toggled = false;
			view.HeaderCheckToggled += delegate { toggled = true; };

			// There are no rows to change, so no event fires and the checked count stays 0.
			Header.Toggle();

			Assert.False(toggled);
			Assert.Equal(0, view.GetCheckedCount(column, true));
		}

		[Fact]
		public void CheckableCellsChangeInPlaceAndReportOnlyRealChanges()
		{
			Checkable first = new Checkable(CheckState.Checked, true);
			Checkable second = new Checkable(CheckState.Unchecked, true);
			table.Rows.Add(first, "a");
			table.Rows.Add(second, "b");
			view.AddCheckColumn(column);
			int changes = 0;
			view.CheckChanged += delegate { changes++; };

			// Row 0 is already Checked, so only row 1's change from Unchecked raises CheckChanged,
			// and the Checkable instance is updated in place.
			view.SetCellCheckState(column, 0, CheckState.Checked);
			view.SetCellCheckState(column, 1, CheckState.Checked);

			Assert.Same(first, table.Rows[0][0]);
			Assert.Equal(CheckState.Checked, second.CheckState);
			Assert.Equal(1, changes);
		}

		/// <summary>
		/// Opens the protected mouse handlers so a test can press and release at a grid point.
		/// </summary>
		private class Grid : GridControl
		{
			public void Click(Point pt)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0));
			}
		}

		/// <summary>
		/// Opens the view's layout info so tests can aim clicks at a column header or a row.
		/// </summary>
		private class View : CheckColumnGridView
		{
			public Rectangle HeaderBounds(GridColumn column)
			{
				return ViewInfo.ColumnsInfo[column].Bounds;
			}

			public Rectangle RowBounds(int rowHandle)
			{
				return ViewInfo.GetGridRowInfo(rowHandle).Bounds;
			}
		}

		/// <summary>
		/// A cell value with its own check state; Enabled false makes the row count as disabled.
		/// </summary>
		private class Checkable : ICheckable
		{
			private readonly bool enabled;

			public Checkable(CheckState state, bool enabled)
			{
				CheckState = state;
				this.enabled = enabled;
			}

			public CheckState CheckState { get; set; }

			public bool Enabled
			{
				get { return enabled; }
			}
		}
	}
}
