/*
 * Tests OptionsEditGrid, which shows an option group's options as grid rows and writes edits back
 * to the group. Each group here is a class whose bool properties carry Category and DisplayName
 * attributes, and whose class carries CategoryInfo entries. The values live in the dictionary
 * inside OptionValues. Tests find a row by its Id cell and set its Value cell, then check the
 * group's stored value and the grid's rows. A group that also implements IOptionGroupController
 * decides which options are shown, enabled and renamed, and which rows are refreshed after a
 * write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.Utils;
using Xunit;

namespace Program.Tests.Controls
{
	[Collection("Controls.Services")]
	public class OptionsEditGridTests : IDisposable
	{
		/// <summary>
		/// A new editor is created for each test, and its first child control is the grid that View
		/// reads.
		/// </summary>
		private readonly OptionsEditGrid editor;

		public OptionsEditGridTests()
		{
			ControlsHost.Register();
			editor = new OptionsEditGrid();
			editor.CreateControl();
		}

		public void Dispose()
		{
			editor.Dispose();
		}

		private CustomGridView View
		{
			// Takes the editor's first child as the grid and returns that grid's main view.
			get { return (CustomGridView)((CustomGridControl)editor.Controls[0]).MainView; }
		}

		/// <summary>
		/// Scans the data rows for the one whose Id cell equals optionId, and returns -1 when the
		/// option has no row.
		/// </summary>
		private int RowOf(string optionId)
		{
			for (int handle = 0; handle < View.DataRowCount; handle++)
				if ((string)View.GetRowCellValue(handle, "Id") == optionId)
					return handle;
			return -1;
		}

		private void Edit(string optionId, bool value)
		{
			int handle = RowOf(optionId);
			Assert.True(handle >= 0, optionId + " is not shown");
			// Setting the Value cell is how an edit reaches the option group.
			View.SetRowCellValue(handle, View.Columns["Value"], value);
		}

		[Fact]
		public void EditingAGroupShowsItsOptionsAndWritesChangesBack()
		{
			EditorOptions group = new EditorOptions();

			editor.EditOptionGroup(group, null);

			// The categories come back as Display then General, the reverse of their attribute
			// order.
			Assert.Equal(new[] { "Display", "General" }, Names(editor.Categories));
			// Sorted by category, then by name; an undeclared category sorts first.
			Assert.Equal(new[] { "Orphan", "Word wrap", "Alpha option", "Hidden option", "Show things" }, Names(editor.Options));
			// Two category rows and the three options that are browsable in a declared category.
			Assert.Equal(5, editor.VisibleItemCount);
			// Hidden is not browsable and Orphan's category is not declared, so neither gets a
			// row, even though both appear in Options.
			Assert.Equal(-1, RowOf("Hidden"));
			Assert.Equal(-1, RowOf("Orphan"));
			Assert.Equal("Show things", View.GetRowCellValue(RowOf("ShowThings"), "Text"));
			// ShowThings was set to true in the EditorOptions constructor.
			Assert.Equal(true, View.GetRowCellValue(RowOf("ShowThings"), "Value"));

			Edit("ShowThings", false);
			// Until now WordWrap reads as false, because GetValue returns false for unset names.
			Edit("WordWrap", true);

			Assert.Equal(false, group.GetValue("ShowThings"));
			Assert.Equal(true, group.GetValue("WordWrap"));
		}

		[Fact]
		public void ADisplayCategoryLimitsTheRowsToIt()
		{
			editor.EditOptionGroup(new EditorOptions(), null);

			editor.DisplayCategory = "Display";
			// Only Word wrap is in Display, so exactly one row is visible.
			Assert.Equal(1, editor.VisibleItemCount);
			Assert.True(RowOf("WordWrap") >= 0);

			editor.DisplayCategory = "NoSuchCategory";
			// An unknown category shows no rows.
			Assert.Equal(0, editor.VisibleItemCount);

			// Back to all categories: grouped again (collapsed), with no row filtered out.
			editor.DisplayCategory = null;
			// The 2 is the two collapsed category rows; expanding them adds the three option rows,
			// for 5.
			Assert.Equal(2, editor.VisibleItemCount);
			View.ExpandAllGroups();
			Assert.Equal(5, editor.VisibleItemCount);
		}

		[Fact]
		public void TheOptionFilterMatchesTextLiterally()
		{
			editor.EditOptionGroup(new PromptOptions(), null);

			// The apostrophe is matched as plain text, so only "Don't ask again" is kept.
			editor.OptionFilter = "don't";
			Assert.True(RowOf("DontAsk") >= 0);
			Assert.Equal(-1, RowOf("Percent"));

			// % is matched literally, so "100%" keeps Percent but drops Percentage, whose text
			// says 1000.
			editor.OptionFilter = "100%";
			Assert.True(RowOf("Percent") >= 0);
			Assert.Equal(-1, RowOf("Percentage"));

			editor.OptionFilter = null;
			// Clearing the filter brings back all three options.
			Assert.Equal(3, View.DataRowCount);
		}

		[Fact]
		public void TheGroupsControllerDecidesWhatIsShownAndWritten()
		{
			ControlledOptions group = new ControlledOptions();

			// The second argument is the context passed to every controller call, and SetValue
			// records it in Context.
			editor.EditOptionGroup(group, "context");

			Assert.Same(group, editor.Controller);
			// The controller hides Hidden and renames Second.
			Assert.Equal(-1, RowOf("Hidden"));
			Assert.Equal("Second, as the controller says", View.GetRowCellValue(RowOf("Second"), "Text"));

			// A disabled option is not written.
			Edit("Locked", true);
			// Locked keeps the false that GetValue returns for an unset name.
			Assert.Equal(false, group.GetValue("Locked"));

			// Writing First also changes Second, which the controller lists for a refresh.
			Edit("First", true);
			Assert.Equal("context", group.Context);
			Assert.Equal(true, group.GetValue("Second"));
			Assert.Equal(true, View.GetRowCellValue(RowOf("Second"), "Value"));
		}

		[Fact]
		public void ARefreshOfAnOptionNotShownIsSkipped()
		{
			RefreshHiddenOptions group = new RefreshHiddenOptions();
			editor.EditOptionGroup(group, null);

			// RefreshHiddenOptions also asks to refresh Hidden, which has no row. Second is still
			// refreshed.
			Edit("First", true);

			Assert.Equal(true, View.GetRowCellValue(RowOf("Second"), "Value"));
		}

		private static string[] Names(IList<CategoryInfoAttribute> categories)
		{
			List<string> names = new List<string>();
			foreach (CategoryInfoAttribute category in categories)
				names.Add(category.Name);
			return names.ToArray();
		}

		private static string[] Names(IList<OptionInfo> options)
		{
			List<string> names = new List<string>();
			foreach (OptionInfo option in options)
				names.Add(option.Name);
			return names.ToArray();
		}

		/// <summary>
		/// Stores values by option name. GetValue returns false for any name never set, so every
		/// bool option starts out false.
		/// </summary>
		public class OptionValues : IOptionGroup
		{
			private readonly Dictionary<string, object> values = new Dictionary<string, object>();

			public object GetValue(string name)
			{
				object value;
				return values.TryGetValue(name, out value) ? value : false;
			}

			public virtual void SetValue(string name, object value)
			{
				values[name] = value;
			}
		}

		/// <summary>
		/// Declares the two categories the grid groups by. Nowhere is not declared, which keeps
		/// Orphan out of the rows.
		/// </summary>
		[CategoryInfo("General", "General", Description = "General options")]
		[CategoryInfo("Display", "Display")]
		public class EditorOptions : OptionValues
		{
			public EditorOptions()
			{
				SetValue("ShowThings", true);
			}

			[Category("General"), DisplayName("Show things"), Description("Shows things.")]
			public bool ShowThings { get { return (bool)GetValue("ShowThings"); } }

			[Category("General"), DisplayName("Alpha option")]
			public bool Alpha { get { return (bool)GetValue("Alpha"); } }

			[Category("General"), DisplayName("Hidden option"), Browsable(false)]
			public bool Hidden { get { return false; } }

			[Category("Nowhere")]
			public bool Orphan { get { return false; } }

			[Category("Display"), DisplayName("Word wrap")]
			public bool WordWrap { get { return (bool)GetValue("WordWrap"); } }

			/// <summary>
			/// It has no Category attribute and does not appear among the options.
			/// </summary>
			public bool NotAnOption { get { return false; } }
		}

		[CategoryInfo("Main", "Main")]
		public class PromptOptions : OptionValues
		{
			[Category("Main"), DisplayName("Don't ask again")]
			public bool DontAsk { get { return false; } }

			[Category("Main"), DisplayName("Zoom to 100% on open")]
			public bool Percent { get { return false; } }

			/// <summary>
			/// It differs from Percent only by the extra 0, so a literal "100%" filter can tell the
			/// two apart.
			/// </summary>
			[Category("Main"), DisplayName("Zoom to 1000 on open")]
			public bool Percentage { get { return false; } }
		}

		[CategoryInfo("Main", "Main")]
		public class ControlledOptions : OptionValues, IOptionGroupController
		{
			public object Context;

			[Category("Main")]
			public bool First { get { return false; } }

			[Category("Main")]
			public bool Second { get { return false; } }

			[Category("Main")]
			public bool Locked { get { return false; } }

			[Category("Main")]
			public bool Hidden { get { return false; } }

			/// <summary>
			/// Decisions are made by name: Hidden is hidden and Locked is disabled.
			/// </summary>
			public bool IsVisible(object context, IOptionGroup optionGroup, string optionName) { return optionName != "Hidden"; }
			public bool IsEnabled(object context, IOptionGroup optionGroup, string optionName) { return optionName != "Locked"; }
			public string GetName(object context, IOptionGroup optionGroup, string optionName) { return null; }

			public string GetDisplayText(object context, IOptionGroup optionGroup, string optionName)
			{
				// Only Second gets its own display text.
				return optionName == "Second" ? "Second, as the controller says" : null;
			}

			public string GetDescription(object context, IOptionGroup optionGroup, string optionName) { return null; }
			public object GetValue(object context, IOptionGroup optionGroup, string optionName) { return optionGroup.GetValue(optionName); }

			/// <summary>
			/// Records the context and stores the value. A write to First also copies the value to
			/// Second and lists Second for refresh, so the grid rereads that row.
			/// </summary>
			public void SetValue(object context, IOptionGroup optionGroup, string optionName, object value, IList<string> optionsToRefresh)
			{
				Context = context;
				optionGroup.SetValue(optionName, value);
				if (optionName == "First")
				{
					optionGroup.SetValue("Second", value);
					optionsToRefresh.Add("Second");
				}
			}

			public bool OnValueChanging(object context, IOptionGroup optionGroup, string optionName, object newValue, IList<string> optionsToRefresh) { return true; }
			public bool HasSpecialEditor(object context, IOptionGroup optionGroup, string optionName) { return false; }
			public bool Edit(object context, IOptionGroup optionGroup, string optionName, IList<string> optionsToRefresh) { return false; }
		}

		/// <summary>
		/// Re-implements only the interface's SetValue. It runs the inherited public SetValue, then
		/// also asks to refresh Hidden, which the controller keeps out of the grid.
		/// </summary>
		public class RefreshHiddenOptions : ControlledOptions, IOptionGroupController
		{
			void IOptionGroupController.SetValue(object context, IOptionGroup optionGroup, string optionName, object value, IList<string> optionsToRefresh)
			{
				SetValue(context, optionGroup, optionName, value, optionsToRefresh);
				optionsToRefresh.Add("Hidden");
			}
		}
	}
}
