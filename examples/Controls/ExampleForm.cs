/*
 * Builds a demonstration window of shell controls on six tab pages. Each page method returns a
 * control that Page docks to fill its tab. The helpers compose the pages: Table splits space into
 * equal percent cells, Framed wraps a control in a captioned group box, Stack puts one control
 * over another that fills, and Bar lines up buttons. The tree field is shared by the Trees page
 * and the folder dialog, and the answer label receives every dialog's result through Answer. Field
 * initializers run before the constructor body, so both fields exist before any page method reads
 * them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace ControlsExample
{
	/// <summary>
	/// One page per group of controls, one button per dialog; the dialogs' answers show on their
	/// page.
	/// </summary>
	internal class ExampleForm : Form
	{
		/// <summary>
		/// One instance is used by the Trees page controls and by the FolderBrowserForm button, so
		/// both show the same nodes.
		/// </summary>
		private readonly SampleTree tree = new SampleTree();
		/// <summary>
		/// Only DialogsPage places this label, so a result written by the WaitControlDialog button
		/// on the busy page also appears on the Dialogs tab.
		/// </summary>
		private readonly Label answer = new Label();

		public ExampleForm()
		{
			Text = "Controls Example";
			ClientSize = new Size(960, 640);
			System.Windows.Forms.TabControl pages = new System.Windows.Forms.TabControl();
			pages.Dock = DockStyle.Fill;
			pages.TabPages.Add(Page("Grids", GridsPage()));
			pages.TabPages.Add(Page("Trees", TreesPage()));
			pages.TabPages.Add(Page("Lists", ListsPage()));
			pages.TabPages.Add(Page("Dialogs", DialogsPage()));
			pages.TabPages.Add(Page("Busy indicators", BusyPage()));
			pages.TabPages.Add(Page("Edit and cosmetic", CosmeticPage()));
			// WinForms docks the last added control first. The status strip is added after the
			// Fill-docked pages, so if it docks to an edge, that edge is reserved before the pages
			// fill the rest.
			Controls.Add(pages);
			Controls.Add(ExampleHost.Instance.StatusStrip);
		}

		#region Pages
		/// <summary>
		/// CustomGridControl with its find, print preview, column chooser and filter builder;
		/// CheckColumnGridView with header and group-row check boxes; OptionsEditGrid.
		/// </summary>
		private Control GridsPage()
		{
			CustomGridControl grid = new CustomGridControl();
			CustomGridView view = new CustomGridView();
			grid.MainView = view;
			grid.DataSource = SampleTables.Products();
			TextBox what = new TextBox();
			// "ban" matches both Banana and Bandana in the Products table, so Find and then Find
			// next have two rows to step between.
			what.Text = "ban";
			FlowLayoutPanel bar = Bar(what,
				Button("Find", delegate { grid.Find(what.Text, TextSearchOptions.Cycling, null); }),
				Button("Find next", delegate { grid.FindNext(); }),
				Button("Print preview...", delegate { grid.ShowPrintPreview(); }),
				Button("Columns...", delegate { view.ColumnsCustomization(Point.Empty); }),
				Button("Filter...", delegate { view.ShowFilterEditor(null); }));

			CustomGridControl checkGrid = new CustomGridControl();
			CheckColumnGridView checkView = new CheckColumnGridView();
			checkGrid.MainView = checkView;
			checkGrid.DataSource = SampleTables.Tasks();
			// The lookups by name rely on the view's columns having been made from the Tasks table
			// by the DataSource assignment above, so that assignment must come first.
			GridColumn done = checkView.Columns["Done"];
			done.ColumnEdit = new RepositoryItemCheckEdit();
			// The same Done column gets both the header check box and the group-row check boxes.
			checkView.AddCheckColumn(done);
			checkView.AddGroupCheckColumn(done);
			// Grouping by List gives three group rows: Design and Code with two tasks each, Ship
			// with one. ExpandAllGroups runs after grouping so the task rows show.
			checkView.Columns["List"].GroupIndex = 0;
			checkView.ExpandAllGroups();

			OptionsEditGrid options = new OptionsEditGrid();
			options.EditOptionGroup(new SampleOptions(), null);

			// This is a two-by-two table. The top-left cell then spans both columns, so the find
			// grid has the first row to itself. GetControlFromPosition returns the group box that
			// Framed just made.
			TableLayoutPanel table = Table(2, 2);
			table.Controls.Add(Framed("CustomGridControl, CustomGridView", Stack(bar, grid)), 0, 0);
			table.SetColumnSpan(table.GetControlFromPosition(0, 0), 2);
			table.Controls.Add(Framed("CheckColumnGridView", checkGrid), 0, 1);
			table.Controls.Add(Framed("OptionsEditGrid", options), 1, 1);
			return table;
		}

		private Control TreesPage()
		{
			HierarchyControl hierarchy = new HierarchyControl();
			// The hierarchy must be added before its root can be expanded. Expanding the root
			// shows Customers, Products and Reports.
			hierarchy.AddHierarchy(tree);
			hierarchy.ExpandNode(tree.Root);
			TreeOutlineControl outline = new TreeOutlineControl(tree);
			outline.UpdateTree();
			TableLayoutPanel table = Table(2, 1);
			table.Controls.Add(Framed("HierarchyControl", hierarchy), 0, 0);
			table.Controls.Add(Framed("TreeOutlineControl", outline), 1, 0);
			return table;
		}

		private Control ListsPage()
		{
			// Each name's index i is also its image index and its colour index, so the image list
			// and ExampleHost.Colors need at least four entries.
			string[] names = { "Customers", "Orders", "Products", "Reports" };
			ImageList images = ExampleHost.Instance.ImageList;

			Devart.Shell.Controls.ListBox list = new Devart.Shell.Controls.ListBox();
			List<IListBoxItem> items = new List<IListBoxItem>();
			for (int i = 0; i < names.Length; i++)
				items.Add(new ListBoxItem(names[i], i));
			list.ImageList = images;
			list.DataSource = items;
			// Set after DataSource, so there is an item 0 to select.
			list.SelectedIndex = 0;

			EditableImageListBox editable = new EditableImageListBox();
			editable.ImageList = images;
			for (int i = 0; i < names.Length; i++)
				editable.AddItem(names[i], i, names[i]);
			// F2, or a click on the selected item, renames it.
			editable.EndEditItem += delegate(object sender, EndEditItemEventArgs e)
			{
				// The handler is what stores the new name. It writes e.NewText to the item at
				// e.Index only when the edit was not canceled, and it relies on that item being an
				// ImageListBoxItem.
				if (!e.Canceled)
					((Devart.Shell.Controls.ImageListBoxItem)editable.Items[e.Index]).Text = e.NewText;
			};

			ImageListView view = new ImageListView();
			for (int i = 0; i < names.Length; i++)
			{
				ImageListViewItem item = new ImageListViewItem(names[i], null);
				item.LargeImage = ExampleHost.Glyph(ExampleHost.Colors[i], 32);
				item.SmallImage = images.Images[i];
				view.Items.Add(item);
			}

			ComboBoxWithActiveItem combo = new ComboBoxWithActiveItem("<New report...>");
			combo.Clear();
			List<string> reports = new List<string> { "Monthly", "Yearly" };
			// The list is refilled from the reports when it drops down; the active item adds a
			// report, which SetValue puts in the list.
			combo.Initialize += delegate
			{
				// Clearing first keeps repeated drop-downs from adding the reports twice. Setting
				// Initialized marks the list as filled.
				combo.Clear();
				foreach (string report in reports)
					combo.Properties.Items.Add(report);
				combo.Initialized = true;
			};
			combo.ActiveItemPressed += delegate
			{
				// The list starts with two reports, so the first press adds "Report 3" and the
				// next adds "Report 4".
				string report = "Report " + (reports.Count + 1);
				reports.Add(report);
				combo.SetValue(report);
			};
			combo.Dock = DockStyle.Top;

			TableLayoutPanel table = Table(2, 2);
			table.Controls.Add(Framed("ListBox", list), 0, 0);
			table.Controls.Add(Framed("EditableImageListBox (F2 renames)", editable), 1, 0);
			table.Controls.Add(Framed("ImageListView", view), 0, 1);
			table.Controls.Add(Framed("ComboBoxWithActiveItem", combo), 1, 1);
			return table;
		}

		private Control DialogsPage()
		{
			// Answer reads this same list after the dialog closes, so it shows whatever the form
			// left in it, for example "alpha, beta, gamma" if nothing changed.
			List<string> strings = new List<string> { "alpha", "beta", "gamma" };
			FlowLayoutPanel bar = Bar(
				Button("StringsEditorForm...", delegate
				{
					// The result and the value are read inside each using block, while the form is
					// not yet disposed.
					using (StringsEditorForm form = new StringsEditorForm(strings, true))
						Answer("StringsEditorForm", form.ShowDialog(this), string.Join(", ", strings.ToArray()));
				}),
				Button("CustomValueEditor...", delegate
				{
					using (CustomValueEditor form = new CustomValueEditor(4, "Tab size:"))
						Answer("CustomValueEditor", form.ShowDialog(this), form.Result);
				}),
				Button("FolderBrowserForm...", delegate
				{
					using (FolderBrowserForm form = new FolderBrowserForm(tree, null))
						Answer("FolderBrowserForm", form.ShowDialog(this), form.SelectedPath);
				}),
				Button("CodeEditorForm...", delegate
				{
					// The shell hands out the code editor dialog through its text editor service.
					ICodeEditorForm form = ServiceManager.TextEditors.CreateCodeEditorForm();
					// The interface is cast to IDisposable for the using block, so an
					// implementation that is not disposable would throw InvalidCastException here.
					using ((IDisposable)form)
					{
						form.CodeDescription = "The query that fills the Products grid:";
						form.Caption = "CodeEditorForm";
						form.Editor.Text = "SELECT Name, Category, Price\r\nFROM Products\r\nWHERE InStock = 1";
						// Unlike the other dialogs, this one is shown without an owner. The answer
						// shows the query text as the editor holds it after closing.
						Answer("CodeEditorForm", form.ShowDialog(), form.Editor.Text);
					}
				}));
			answer.Dock = DockStyle.Fill;
			return Stack(bar, answer);
		}

		private Control BusyPage()
		{
			LoadingCircle circle = new LoadingCircle();
			circle.SetCircleAppearance(12, 4, 16, 32);
			circle.Active = true;

			Panel waitPanel = new Panel();
			waitPanel.Dock = DockStyle.Fill;
			// PlaceStandardWaitControl returns the control it placed in the panel, and that
			// control is made visible at once.
			WaitControl.PlaceStandardWaitControl(waitPanel, "Loading products...").Visible = true;

			FlowLayoutPanel bar = Bar(Button("WaitControlDialog...", delegate
			{
				using (WaitControlDialog form = new WaitControlDialog())
				{
					form.WaitText = "Loading...";
					form.WaitDescription = "Reading the sample rows; Cancel stops it.";
					// The answer shows WaitText as set just above, unless the dialog changes it.
					Answer("WaitControlDialog", form.ShowDialog(this), form.WaitText);
				}
			}));

			TableLayoutPanel table = Table(2, 1);
			table.Controls.Add(Framed("LoadingCircle", circle), 0, 0);
			table.Controls.Add(Framed("WaitControl, WaitControlDialog", Stack(bar, waitPanel)), 1, 0);
			return table;
		}

		private Control CosmeticPage()
		{
			MemoPopupEdit memo = new MemoPopupEdit();
			memo.Text = "Notes: the popup edits several lines.";
			memo.Dock = DockStyle.Top;

			TextLabel label = new TextLabel();
			label.Text = "A TextLabel: this text can be selected and copied, but not edited.";

			CustomGroupBox group = new CustomGroupBox();
			group.Text = "Saving";
			CheckBox check = new CheckBox();
			check.Text = "Save before building";
			// The group box does no layout of its own, so the check box gets fixed bounds: 200 by
			// 24 at (12, 24).
			check.SetBounds(12, 24, 200, 24);
			group.Controls.Add(check);

			CustomButton flat = new CustomButton();
			flat.FlatStyle = FlatStyle.Flat;
			flat.Image = ExampleHost.Glyph(Color.SeaGreen, 16);
			flat.Size = new Size(28, 28);
			ImageButton imageButton = new ImageButton();
			imageButton.Image = ExampleHost.Glyph(Color.IndianRed, 16);
			imageButton.ImageAlign = ContentAlignment.MiddleLeft;
			imageButton.Text = "ImageButton";
			imageButton.Size = new Size(140, 28);

			Panel left = new Panel();
			left.Dock = DockStyle.Left;
			left.BackColor = Color.AliceBlue;
			SplitterEx splitter = new SplitterEx();
			splitter.Dock = DockStyle.Left;
			Panel right = new Panel();
			right.Dock = DockStyle.Fill;
			right.BackColor = Color.Honeydew;
			SplitterControl strip = new SplitterControl();
			strip.Dock = DockStyle.Top;
			// The handler flips Collapsed, so each toggle alternates between collapsed and
			// expanded.
			strip.Toggle += delegate { strip.Collapsed = !strip.Collapsed; };
			Panel split = new Panel();
			split.Dock = DockStyle.Fill;
			// Later controls dock first. The strip takes the top, then left and the splitter take
			// the left edge, and right, which is first in the list, fills what remains. Reordering
			// these would change the layout.
			split.Controls.AddRange(new Control[] { right, splitter, left, strip });

			StyledTabControl tabs = new StyledTabControl();
			foreach (string title in new[] { "General", "Advanced" })
			{
				Crownwood.DotNetMagic.Controls.TabPage tab = new Crownwood.DotNetMagic.Controls.TabPage(title);
				Label content = new Label();
				content.Text = "The " + title + " page";
				content.Dock = DockStyle.Fill;
				tab.Controls.Add(content);
				tabs.TabPages.Add(tab);
			}

			// The SplitterEx cell spans columns 0 and 1 of the second row. split.Parent is the
			// group box from Framed, which must already be in the table for SetColumnSpan to
			// apply.
			TableLayoutPanel table = Table(3, 2);
			table.Controls.Add(Framed("MemoPopupEdit, TextLabel", Stack(memo, label)), 0, 0);
			table.Controls.Add(Framed("CustomGroupBox", group), 1, 0);
			table.Controls.Add(Framed("CustomButton, ImageButton", Bar(flat, imageButton)), 2, 0);
			table.Controls.Add(Framed("SplitterEx, SplitterControl", split), 0, 1);
			table.SetColumnSpan(split.Parent, 2);
			table.Controls.Add(Framed("StyledTabControl", tabs), 2, 1);
			return table;
		}
		#endregion

		#region Layout helpers
		private void Answer(string dialog, DialogResult result, object value)
		{
			// For example: "StringsEditorForm returned OK: alpha, beta, gamma".
			answer.Text = string.Format("{0} returned {1}: {2}", dialog, result, value);
		}

		private static System.Windows.Forms.TabPage Page(string text, Control content)
		{
			System.Windows.Forms.TabPage page = new System.Windows.Forms.TabPage(text);
			content.Dock = DockStyle.Fill;
			page.Controls.Add(content);
			return page;
		}

		private static Button Button(string text, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.AutoSize = true;
			button.Click += click;
			return button;
		}

		/// <summary>
		/// Docked to the top and auto-sized, so the bar is only as tall as its controls.
		/// </summary>
		private static FlowLayoutPanel Bar(params Control[] controls)
		{
			FlowLayoutPanel bar = new FlowLayoutPanel();
			bar.AutoSize = true;
			bar.Dock = DockStyle.Top;
			bar.Controls.AddRange(controls);
			return bar;
		}

		/// <summary>
		/// The top control over the rest, which fills.
		/// </summary>
		private static Panel Stack(Control top, Control rest)
		{
			Panel panel = new Panel();
			// rest is added first so that top, added later, docks first. Otherwise the Fill
			// control would take the whole panel and top would overlap it.
			rest.Dock = DockStyle.Fill;
			top.Dock = DockStyle.Top;
			panel.Controls.Add(rest);
			panel.Controls.Add(top);
			return panel;
		}

		private static GroupBox Framed(string caption, Control control)
		{
			GroupBox box = new GroupBox();
			box.Text = caption;
			box.Dock = DockStyle.Fill;
			// A Dock the caller already set is kept. For example, the combo docked to the top
			// keeps its height instead of stretching to fill the frame.
			if (control.Dock == DockStyle.None)
				control.Dock = DockStyle.Fill;
			box.Controls.Add(control);
			return box;
		}

		private static TableLayoutPanel Table(int columns, int rows)
		{
			TableLayoutPanel table = new TableLayoutPanel();
			table.ColumnCount = columns;
			table.RowCount = rows;
			for (int i = 0; i < columns; i++)
				table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / columns));
			for (int i = 0; i < rows; i++)
				table.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / rows));
			return table;
		}
		#endregion
	}
}
