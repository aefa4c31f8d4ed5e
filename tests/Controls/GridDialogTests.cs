/*
 * Tests the dialogs a grid opens itself. Each test gets a fresh three-row table bound to a
 * CustomGridControl, which sits in a shown owner form. Each test starts its dialog through
 * ControlsHost.RunModal and acts on the shown form in the callback. It then checks the grid state
 * once the dialog has closed, and Dispose releases the owner form and the table.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell.Controls;
using DevExpress.XtraPrinting.Preview;
using Xunit;

namespace Program.Tests.Controls
{
	/// <summary>
	/// The dialogs a grid opens on its own: print preview, column chooser and filter builder.
	/// </summary>
	[Collection("Controls.Services")]
	public class GridDialogTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test starts from these fresh objects.
		/// The constructor wires them together.
		/// </summary>
		private readonly DataTable table = new DataTable();
		private readonly Form owner = new Form();
		private readonly CustomGridControl grid = new CustomGridControl();
		private readonly CustomGridView view = new CustomGridView();

		public GridDialogTests()
		{
			ControlsHost.Register();
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Category", typeof(string));
			table.Rows.Add("Apple", "Fruit");
			table.Rows.Add("Banana", "Fruit");
			table.Rows.Add("Carrot", "Vegetable");
			grid.MainView = view;
			grid.DataSource = table;
			grid.Dock = DockStyle.Fill;
			owner.Controls.Add(grid);
			// Showing the owner gives the grid a live window. The column chooser test later checks
			// that the owner is enabled again.
			owner.Show();
		}

		public void Dispose()
		{
			owner.Dispose();
			table.Dispose();
		}

		[Fact]
		public void PrintPreviewLaysTheRowsOutAndGivesTheDefaultViewBack()
		{
			ControlsHost.RunModal(null, delegate
			{
				grid.ShowPrintPreview();
				return DialogResult.None;
			}, delegate(Form shown)
			{
				// The three short rows fit on a single page of the preview's printing system.
				Assert.Equal(1, Assert.IsAssignableFrom<PrintPreviewFormExBase>(shown).PrintingSystem.PageCount);
			});

			Assert.Same(view, grid.DefaultView);
			// The preview's layout key is the registry root joined with the grid's printing folder
			// key.
			Assert.Equal(ControlsHost.RegistryRoot + CustomGridControl.FolderKeyPrinting, PrintPreviewFormExBase.fLayoutKey);
		}

		[Fact]
		public void ColumnChooserHidesTheUncheckedColumnAndGivesTheOwnerBack()
		{
			ControlsHost.RunModal(null, delegate
			{
				view.ColumnsCustomization(Point.Empty);
				return DialogResult.None;
			}, delegate(Form shown)
			{
				Assert.IsType<FormCustomizeColumns>(shown);
				CheckedListBox columns = (CheckedListBox)shown.Controls.Find("chkColumns", true)[0];
				// Looks up the Category column's entry in the checked list by the column object
				// itself, and unchecks it before clicking OK.
				columns.SetItemChecked(columns.Items.IndexOf(view.Columns["Category"]), false);
				((IButtonControl)shown.Controls.Find("btOk", true)[0]).PerformClick();
			});

			Assert.False(view.Columns["Category"].Visible);
			Assert.True(view.Columns["Name"].Visible);
			// The owner form must be enabled again once the chooser closes.
			Assert.True(owner.Enabled);
		}

		[Fact]
		public void ReorderingChooserKeepsAnUnlistedColumnShown()
		{
			// Reordering turns on drag-and-drop in the list. Name is kept out of the list, and the
			// test expects it to stay visible after OK rather than be hidden like an unchecked
			// column.
			view.AllowReorderingDuringCustomization = true;
			view.Columns["Name"].OptionsColumn.ShowInCustomizationForm = false;
			ControlsHost.RunModal(null, delegate
			{
				view.ColumnsCustomization(Point.Empty);
				return DialogResult.None;
			}, delegate(Form shown)
			{
				Assert.True(((CheckedListBox)shown.Controls.Find("chkColumns", true)[0]).AllowDrop);
				((IButtonControl)shown.Controls.Find("btOk", true)[0]).PerformClick();
			});

			Assert.True(view.Columns["Name"].Visible);
			Assert.True(view.Columns["Category"].Visible);
		}

		[Fact]
		public void FilterBuilderIsTheGridsOwnAndItsFilterApplies()
		{
			ControlsHost.RunModal(null, delegate
			{
				view.ShowFilterEditor(null);
				return DialogResult.None;
			}, delegate(Form shown)
			{
				CustomFilterBuilder builder = Assert.IsType<CustomFilterBuilder>(shown);
				// Setting DialogResult to OK closes the builder without a click. The filter then
				// leaves the two Fruit rows.
				builder.FilterString = "[Category] = 'Fruit'";
				builder.DialogResult = DialogResult.OK;
			});

			Assert.Equal(2, view.DataRowCount);
		}
	}
}
