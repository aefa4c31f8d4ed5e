/*
 * Mirrors the error list service's errors as rows of a details list view. The control subscribes
 * to the service only once its handle exists, then asks for an initial synchronization. After
 * that, each notification adds, removes, refills or selects rows, found by the IError object kept
 * in each row's Tag. Dispose detaches the same five handlers, and navigation hands the selected
 * row's error back to the service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Devart.Shell.Controls;
using Devart.Shell.Utils;

namespace Devart.Shell.Studio.Controls
{
	/// <summary>
	/// The Error List tool window: one row per error of the error list service, kept in step with
	/// its add, remove, change and sort notifications. Double-clicking a row (or Enter) goes to the
	/// error's location.
	/// </summary>
	internal class ErrorListControl : ToolWindowControl
	{
		private ListView lvErrors;
		private ColumnHeader chCategory;
		private ColumnHeader chDescription;
		private ColumnHeader chFile;
		private ColumnHeader chLine;
		private ColumnHeader chColumn;

		/// <summary>
		/// Set in OnHandleCreated and cleared in Dispose; it stays null when
		/// ServiceManager.ErrorList is not an ErrorListService, and then no rows ever arrive.
		/// </summary>
		private ErrorListService service;

		public ErrorListControl()
		{
			InitializeComponent();
			MiscUtils.SetToolWindowControlLayout(this, lvErrors);
		}

		protected override void Dispose(bool disposing)
		{
			// Detaching keeps the service from holding this control and calling its handlers after
			// disposal.
			if (disposing && service != null)
			{
				service.InitialSynchronize -= new EventHandler<ErrorListEventArgs>(Service_InitialSynchronize);
				service.ErrorsAdded -= new EventHandler<ErrorListEventArgs>(Service_ErrorsAdded);
				service.ErrorsRemoved -= new EventHandler<ErrorListEventArgs>(Service_ErrorsRemoved);
				service.ErrorsChanged -= new EventHandler<ErrorListEventArgs>(Service_ErrorsChanged);
				service.ErrorsSelected -= new EventHandler<ErrorListEventArgs>(Service_ErrorsSelected);
				service = null;
			}
			base.Dispose(disposing);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// The service is taken only now, so creating the window never asks for the service
			// while the service itself is being created; the rows come with the initial
			// synchronization.
			if (service == null)
			{
				service = ServiceManager.ErrorList as ErrorListService;
				// The field stays null, so a later handle creation tries to fetch the service
				// again.
				if (service == null)
					return;
				service.InitialSynchronize += new EventHandler<ErrorListEventArgs>(Service_InitialSynchronize);
				service.ErrorsAdded += new EventHandler<ErrorListEventArgs>(Service_ErrorsAdded);
				service.ErrorsRemoved += new EventHandler<ErrorListEventArgs>(Service_ErrorsRemoved);
				service.ErrorsChanged += new EventHandler<ErrorListEventArgs>(Service_ErrorsChanged);
				service.ErrorsSelected += new EventHandler<ErrorListEventArgs>(Service_ErrorsSelected);
				// Requested only after all handlers are attached, so the InitialSynchronize that
				// answers it is handled.
				service.RequestInitialSynchronization();
			}
		}

		private void InitializeComponent()
		{
			this.lvErrors = new System.Windows.Forms.ListView();
			this.chCategory = new System.Windows.Forms.ColumnHeader();
			this.chDescription = new System.Windows.Forms.ColumnHeader();
			this.chFile = new System.Windows.Forms.ColumnHeader();
			this.chLine = new System.Windows.Forms.ColumnHeader();
			this.chColumn = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lvErrors
			// 
			this.lvErrors.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lvErrors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chCategory, this.chDescription, this.chFile, this.chLine, this.chColumn });
			this.lvErrors.FullRowSelect = true;
			this.lvErrors.HideSelection = false;
			this.lvErrors.MultiSelect = false;
			this.lvErrors.Name = "lvErrors";
			this.lvErrors.TabIndex = 0;
			this.lvErrors.View = System.Windows.Forms.View.Details;
			this.lvErrors.DoubleClick += new System.EventHandler(this.lvErrors_DoubleClick);
			this.lvErrors.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvErrors_KeyDown);
			// 
			// columns
			// 
			this.chCategory.Text = "";
			this.chCategory.Width = 70;
			this.chDescription.Text = "Description";
			this.chDescription.Width = 400;
			this.chFile.Text = "File";
			this.chFile.Width = 150;
			this.chLine.Text = "Line";
			this.chLine.Width = 50;
			this.chColumn.Text = "Column";
			this.chColumn.Width = 60;
			// 
			// ErrorListControl
			// 
			this.Controls.Add(this.lvErrors);
			this.Name = "ErrorListControl";
			this.ResumeLayout(false);
		}

		#region Rows

		private static void FillItem(ListViewItem item, IError error)
		{
			// Location wins over Moniker; the File column shows only the file name, the tooltip
			// the full path.
			string file = string.IsNullOrEmpty(error.Location) ? error.Moniker : error.Location;
			bool hasSpan = error.Span != null && !(error.Span.IsEmpty && error.Span.Start.IsEmpty);
			// Clearing first lets the same method refill an existing row on change without
			// appending extra columns.
			item.SubItems.Clear();
			item.Text = error.Category.ToString();
			// A row shows the description on one line.
			item.SubItems.Add((error.Description ?? string.Empty).Replace("\r\n", " ").Replace('\n', ' ').Trim());
			item.SubItems.Add(string.IsNullOrEmpty(file) ? string.Empty : Path.GetFileName(file));
			item.SubItems.Add(hasSpan ? error.Span.Start.Y.ToString(CultureInfo.CurrentCulture) : string.Empty);
			item.SubItems.Add(hasSpan ? error.Span.Start.X.ToString(CultureInfo.CurrentCulture) : string.Empty);
			item.ToolTipText = file;
			item.Tag = error;
		}

		private ListViewItem FindItem(IError error)
		{
			// Rows match by reference to the same IError object, not by equal content; the search
			// is linear over all rows.
			foreach (ListViewItem item in lvErrors.Items)
				if (item.Tag == error)
					return item;
			return null;
		}

		private void AddErrors(IList<IError> errors)
		{
			// Suspends repainting while rows are added; the finally always resumes it, even if
			// filling a row throws.
			lvErrors.BeginUpdate();
			try
			{
				foreach (IError error in errors)
				{
					ListViewItem item = new ListViewItem();
					FillItem(item, error);
					lvErrors.Items.Add(item);
				}
			}
			finally
			{
				lvErrors.EndUpdate();
			}
		}

		private IError SelectedError
		{
			// MultiSelect is off, so at most the first selected row matters.
			get { return lvErrors.SelectedItems.Count > 0 ? lvErrors.SelectedItems[0].Tag as IError : null; }
		}

		private void NavigateToSelected()
		{
			IError error = SelectedError;
			if (error != null && service != null)
				service.NavigateToError(error);
		}

		#endregion

		#region Event handlers

		private void Service_InitialSynchronize(object sender, ErrorListEventArgs e)
		{
			// The initial synchronization replaces every row rather than merging with existing
			// ones.
			lvErrors.Items.Clear();
			AddErrors(e.Errors);
		}

		/// <summary>
		/// Sorting arrives as the removal of all rows and then their addition in the new order.
		/// </summary>
		private void Service_ErrorsAdded(object sender, ErrorListEventArgs e)
		{
			AddErrors(e.Errors);
		}

		private void Service_ErrorsRemoved(object sender, ErrorListEventArgs e)
		{
			lvErrors.BeginUpdate();
			try
			{
				foreach (IError error in e.Errors)
				{
					ListViewItem item = FindItem(error);
					if (item != null)
						lvErrors.Items.Remove(item);
				}
			}
			finally
			{
				lvErrors.EndUpdate();
			}
		}

		private void Service_ErrorsChanged(object sender, ErrorListEventArgs e)
		{
			foreach (IError error in e.Errors)
			{
				ListViewItem item = FindItem(error);
				if (item != null)
					FillItem(item, error);
			}
		}

		private void Service_ErrorsSelected(object sender, ErrorListEventArgs e)
		{
			// Errors without a row are skipped, so the selection may end up empty.
			lvErrors.SelectedItems.Clear();
			foreach (IError error in e.Errors)
			{
				ListViewItem item = FindItem(error);
				if (item != null)
				{
					item.Selected = true;
					item.Focused = true;
					item.EnsureVisible();
				}
			}
		}

		private void lvErrors_DoubleClick(object sender, EventArgs e)
		{
			NavigateToSelected();
		}

		private void lvErrors_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				NavigateToSelected();
				// Marking the key handled stops the list view from processing Enter any further.
				e.Handled = true;
			}
		}

		#endregion
	}
}
