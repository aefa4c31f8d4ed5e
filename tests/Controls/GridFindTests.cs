/*
 * Checks the grid's text search, called through its ISearchable side, on a three-row table with
 * Name and Fruit columns. Find focuses the first matching cell after the focused one. FindNext
 * carries on from there and reports on the status bar when the pass ends. FindAll fills a list of
 * results, and GoToResult focuses the cell of any of them again. xUnit builds a new instance for
 * each test, so every test starts from the same rows and focus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using DevExpress.XtraGrid.Views.Grid;
using Devart.Shell;
using Devart.Shell.Controls;
using Xunit;

namespace Program.Tests.Controls
{
	/// <summary>
	/// Test classes in the same xUnit collection run one at a time, which matters because they
	/// share the ControlsHost services and its status bar.
	/// </summary>
	[Collection("Controls.Services")]
	public class GridFindTests : IDisposable
	{
		private readonly DataTable table = new DataTable();
		private readonly CustomGridControl grid = new CustomGridControl();
		private readonly CustomGridView view = new CustomGridView();

		public GridFindTests()
		{
			// The tests read the search status from ControlsHost.StatusBar, so the host is
			// registered before the grid is made.
			ControlsHost.Register();
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Fruit", typeof(string));
			// Row handles follow insertion order: 0 is one/apple, 1 is two/banana, 2 is
			// three/Bandana; the capital B is what the case-sensitive test tells apart.
			table.Rows.Add("one", "apple");
			table.Rows.Add("two", "banana");
			table.Rows.Add("three", "Bandana");
			grid.MainView = view;
			grid.DataSource = table;
			grid.CreateControl();
		}

		public void Dispose()
		{
			grid.Dispose();
			table.Dispose();
		}

		/// <summary>
		/// Every search call goes through the interface rather than through the grid's own members.
		/// </summary>
		private ISearchable Searchable
		{
			get { return grid; }
		}

		[Fact]
		public void FindFocusesTheCellThatMatches()
		{
			bool found = Searchable.Find("banana", TextSearchOptions.None, null);

			Assert.True(found);
			Assert.Equal(1, view.FocusedRowHandle);
			Assert.Equal("Fruit", view.FocusedColumn.FieldName);
			Assert.False(ControlsHost.StatusBar.Highlighted);
		}

		[Fact]
		public void FindNextGoesOnAndReportsPassingTheEnd()
		{
			// With no options, "ban" first hits banana at handle 1, and because case is ignored
			// the next hit is Bandana at handle 2.
			Assert.True(Searchable.Find("ban", TextSearchOptions.None, null));
			Assert.Equal(1, view.FocusedRowHandle);

			Assert.True(Searchable.FindNext());
			Assert.Equal(2, view.FocusedRowHandle);

			// No hit after the last one: the pass ends, shown highlighted.
			Assert.False(Searchable.FindNext());
			Assert.True(ControlsHost.StatusBar.Highlighted);
			Assert.Contains(StringsRes.PassedEnd, ControlsHost.StatusBar.Text);
		}

		[Fact]
		public void OnlyACyclingSearchWrapsToTheTop()
		{
			// Focus starts on the last row, so apple in row 0 lies behind it and only a Cycling
			// search gets back to it.
			view.FocusedRowHandle = 2;
			Assert.False(Searchable.Find("apple", TextSearchOptions.None, null));
			Assert.Equal(2, view.FocusedRowHandle);

			Assert.True(Searchable.Find("apple", TextSearchOptions.Cycling, null));
			Assert.Equal(0, view.FocusedRowHandle);
		}

		[Fact]
		public void FindAllListsEveryCellWithItsLocation()
		{
			List<ISearchResult> results = new List<ISearchResult>();

			Assert.True(Searchable.FindAll("an", TextSearchOptions.None, null, results));

			// "banana" holds two hits, "Bandana" two more.
			Assert.Equal(4, results.Count);
			// The location text counts from one: row handle 1 in the second column reads cell[2,
			// 2], and handle 2 reads cell[3, 2].
			Assert.Equal("Table: cell[2, 2]", results[0].LocationInfo);
			Assert.Equal("Table: cell[3, 2]", results[3].LocationInfo);
			// ColumnNumber counts from zero, so the Fruit column that the text calls 2 is 1 here.
			Assert.Equal(1, ((SearchResult)results[3]).ColumnNumber);
		}

		[Fact]
		public void GoingToAFoundResultFocusesItsCell()
		{
			List<ISearchResult> results = new List<ISearchResult>();
			Searchable.FindAll("an", TextSearchOptions.None, null, results);

			Searchable.GoToResult(results[0]);
			Assert.Equal(1, view.FocusedRowHandle);
			Assert.Equal("Fruit", view.FocusedColumn.FieldName);

			Searchable.GoToResult(results[3]);
			Assert.Equal(2, view.FocusedRowHandle);
		}

		[Fact]
		public void OnlyTheListedColumnsAreSearched()
		{
			// The list holds column Names, not field names. "t" is first found in "two", and apple
			// is missed because Fruit is left out.
			grid.ColumnsToSearch = new List<string> { view.Columns["Name"].Name };

			Assert.True(Searchable.Find("t", TextSearchOptions.None, null));
			Assert.Equal(1, view.FocusedRowHandle);
			Assert.Equal("Name", view.FocusedColumn.FieldName);

			List<ISearchResult> results = new List<ISearchResult>();
			Assert.False(Searchable.FindAll("apple", TextSearchOptions.None, null, results));
		}

		[Fact]
		public void DetailHitsAreCheckedAgainstTheDetailViewsOwnColumns()
		{
			DataSet data = new DataSet();
			DataTable baskets = data.Tables.Add("Baskets");
			baskets.Columns.Add("Name", typeof(string));
			baskets.Columns.Add("Fruit", typeof(string));
			DataTable notes = data.Tables.Add("Notes");
			notes.Columns.Add("Owner", typeof(string));
			notes.Columns.Add("Text", typeof(string));
			// The relation makes each basket row a master whose Notes rows form a detail view with
			// columns of their own.
			data.Relations.Add("Notes", baskets.Columns["Name"], notes.Columns["Owner"]);
			baskets.Rows.Add("one", "banana");
			notes.Rows.Add("one", "banana split");
			using (CustomGridControl master = new CustomGridControl())
			{
				GridView plainView = new GridView();
				master.MainView = plainView;
				master.DataSource = data;
				master.DataMember = "Baskets";
				master.CreateControl();
				// Only the basket's Fruit is searched, not the note's Text, second like it.
				master.ColumnsToSearch = new List<string> { plainView.Columns["Fruit"].Name };
				ISearchable searchable = master;

				List<ISearchResult> results = new List<ISearchResult>();
				Assert.True(searchable.FindAll("banana", TextSearchOptions.None, null, results));
				Assert.Single(results);

				Assert.True(searchable.Find("banana", TextSearchOptions.None, null));
				Assert.False(searchable.FindNext());
			}
		}

		[Fact]
		public void OptionsAndExpressionsReachTheCells()
		{
			// Case-sensitive "Ban" skips banana at handle 1 and lands on Bandana at handle 2.
			Assert.True(Searchable.Find("Ban", TextSearchOptions.CaseSensitive, null));
			Assert.Equal(2, view.FocusedRowHandle);

			List<ISearchResult> results = new List<ISearchResult>();
			// The text is null and the expression decides alone: "^t" matches "two" and "three" in
			// Name, so there are two results.
			Assert.True(Searchable.FindAll(null, TextSearchOptions.None, new Regex("^t"), results));
			Assert.Equal(2, results.Count);
		}

		[Fact]
		public void AnEmptyGridReportsNotFound()
		{
			// Clearing the bound table empties the grid through data binding.
			table.Rows.Clear();

			Assert.False(Searchable.Find("apple", TextSearchOptions.None, null));
			Assert.False(Searchable.FindNext());
			Assert.Contains(StringsRes.NotFoundStatus, ControlsHost.StatusBar.Text);
		}
	}
}
