/*
 * Shows a checked list of a ColumnView's columns so the user can choose which are visible and,
 * when reordering is allowed, drag them into a new order. Each time the form becomes visible the
 * list is rebuilt from the view. OK writes the checks, and in reorder mode the list order, back to
 * the view inside one BeginUpdate/EndUpdate. A mouse-down that starts neither on the check glyph
 * nor a real drag toggles the item. A shared lock counter keeps the select-all box and the item
 * checks from re-triggering each other.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using Devart.Shell.Controls;

namespace Devart.Shell.Controls
{
	public class FormCustomizeColumns : SizeableDialog
	{
		private CheckedListBox chkColumns;
		private DevExpress.XtraEditors.SimpleButton btOk;
		private DevExpress.XtraEditors.SimpleButton btCancel;
		private DevExpress.XtraEditors.CheckEdit chkAll;
		private DevExpress.XtraEditors.CheckEdit chkSort;
		/// <summary>
		/// Index of the item whose drag began in MouseDown; -1 otherwise, which makes DragDrop
		/// ignore the drop.
		/// </summary>
		private int dragObjectIndex = -1;
		
		/// <summary>
		/// Set by DragOver so MouseDown can tell after DoDragDrop returns that the drag reached the
		/// list and the item must not be toggled.
		/// </summary>
		private bool wasOver;
		
		private ColumnView view;
		private bool allowReorder;
		
		/// <summary>
		/// Check glyph width, measured on the first paint; while it is 0, any X above 0 counts as
		/// outside the glyph.
		/// </summary>
		private int idealCheckSize;
		/// <summary>
		/// Nonzero while chkAll_CheckStateChanged or chkColumns_ItemCheck is changing checks, so
		/// the other handler returns at once.
		/// </summary>
		private int lockCheckUpdate;
		
		private System.ComponentModel.Container components;

		private FormCustomizeColumns()
		{
			InitializeComponent();

			InitializeStrings();
		}

		public FormCustomizeColumns(ColumnView view, bool allowReorder) : this()
		{
			this.view = view;
			// Put the dialog in the center of the grid control
			Location = view.GridControl.PointToScreen(new Point(
				view.GridControl.Width / 2 - Width / 2,
				view.GridControl.Height / 2 - Height / 2));

			this.allowReorder = allowReorder;
			chkColumns.AllowDrop = allowReorder;
			// Sorting is offered only when reordering is off; in reorder mode the 20 pixels it
			// used go to the list, and chkAll moves down into its place.
			chkSort.Visible = !allowReorder;

			if (allowReorder) // Need more space
			{
				chkAll.Top += 20;
				chkColumns.Height += 20;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Closing only hides the form so it can be shown again; it is refilled each time it
		/// becomes visible. ShowDialog hides a modal form itself and gives its owner back, which
		/// Mono does only for a close that goes through.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (!Modal)
			{
				e.Cancel = true;
				Hide();
			}
			
			base.OnClosing (e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			
			// Measured once, since a Graphics is only at hand while painting.
			if (idealCheckSize == 0)
				idealCheckSize = CheckBoxRenderer.GetGlyphSize(e.Graphics, System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal).Width;
		}

		/// <summary>
		/// Lists visible columns in grid order, then inserts each hidden column at its
		/// AbsoluteIndex, clamped to the end. With reload the checks mirror column visibility;
		/// without it the current checks are kept per column.
		/// </summary>
		private void FillItems(bool reload)
		{
			List<GridColumn> columns = new List<GridColumn>(view.Columns.Count);

			foreach (GridColumn col in view.VisibleColumns)
				if (col.OptionsColumn.ShowInCustomizationForm)
					columns.Add(col);

			foreach (GridColumn col in view.Columns)
				if (!col.Visible && col.OptionsColumn.ShowInCustomizationForm)
					columns.Insert((col.AbsoluteIndex < columns.Count) ? col.AbsoluteIndex : columns.Count, col);					

			if (reload)
			{
				chkColumns.Items.Clear();
				
				for (int i = 0; i < columns.Count; i++)
					chkColumns.Items.Add(columns[i], columns[i].Visible);
			}
			else
			{
				// Copied before Clear, which also empties CheckedItems.
				ArrayList arrayCheckedItems = new ArrayList(chkColumns.CheckedItems);
				chkColumns.Items.Clear();
				
				for (int i = 0; i < columns.Count; i++)
				{
					GridColumn column = columns[i];
					chkColumns.Items.Add(column, arrayCheckedItems.Contains(column));
				}
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.chkColumns = new System.Windows.Forms.CheckedListBox();
			this.btOk = new DevExpress.XtraEditors.SimpleButton();
			this.btCancel = new DevExpress.XtraEditors.SimpleButton();
			this.chkAll = new DevExpress.XtraEditors.CheckEdit();
			this.chkSort = new DevExpress.XtraEditors.CheckEdit();
			this.SuspendLayout();
			// 
			// chkColumns
			// 
			this.chkColumns.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.chkColumns.CheckOnClick = true;
			this.chkColumns.Location = new System.Drawing.Point(8, 8);
			this.chkColumns.Name = "chkColumns";
			this.chkColumns.Size = new System.Drawing.Size(202, 214);
			this.chkColumns.IntegralHeight = false;
			this.chkColumns.TabIndex = 0;
			this.chkColumns.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.chkColumns.MouseDown += new MouseEventHandler(chkColumns_MouseDown);
			this.chkColumns.DragOver += new DragEventHandler(chkColumns_DragOver);
			this.chkColumns.DragDrop += new DragEventHandler(chkColumns_DragDrop);
			this.chkColumns.ItemCheck += new ItemCheckEventHandler(this.chkColumns_ItemCheck);
			// 
			// btOk
			// 
			this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOk.Location = new System.Drawing.Point(56, 276);
			this.btOk.Name = "btOk";
			this.btOk.Size = new System.Drawing.Size(75, 25);
			this.btOk.TabIndex = 1;
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			this.btOk.Text = "OK";
			this.btOk.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(136, 276);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 25);
			this.btCancel.TabIndex = 2;
			this.btCancel.Text = "Cancel";
			this.btCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			// 
			// chkAll
			// 
			this.chkAll.Location = new System.Drawing.Point(8, 222);
			this.chkAll.Properties.AutoWidth = true;
			this.chkAll.Text = "Select / Deselect &all";			
			this.chkAll.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.chkAll.CheckStateChanged += new System.EventHandler(this.chkAll_CheckStateChanged);
			// 
			// chkSort
			// 
			this.chkSort.Location = new System.Drawing.Point(8, 245);
			this.chkSort.Text = "&Sort alphabetically";
			this.chkSort.Properties.AutoWidth = true;
			this.chkSort.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.chkSort.CheckedChanged += new System.EventHandler(this.chkSort_CheckedChanged);
			// 
			// FormCustomizeColumns
			// 
			this.AcceptButton = this.btOk;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(220, 310);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.chkColumns);
			this.Controls.Add(this.chkAll);
			this.Controls.Add(this.chkSort);
			this.MinimumSize = new Size (200, 300);
			this.Name = "FormCustomizeColumns";
			this.Text = "Visible Columns";
			this.StartPosition = FormStartPosition.Manual;
			this.HelpButton = true;
			this.VisibleChanged += new EventHandler(FormCustomizeColumns_VisibleChanged);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Replaces the designer's literal texts with resource strings, so it must run after
		/// InitializeComponent.
		/// </summary>
		private void InitializeStrings()
		{
			btOk.Text = ControlsRes.FormCustomizeColumns_btOk_Text;
			btCancel.Text = ControlsRes.FormCustomizeColumns_btCancel_Text;
			Text = ControlsRes.FormCustomizeColumns_this_Text;
			chkAll.Text = ControlsRes.FormCustomizeColumns_chkAll_Text;	
			chkSort.Text = ControlsRes.FormCustomizeColumns_chkSort_Text;
		}

		#endregion
		
		private void FormCustomizeColumns_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible)
			{
				FillItems(true);
				// FillItems rebuilt the list in view order, so the current sort setting is applied
				// again.
				if (chkSort.Checked)
					chkSort_CheckedChanged(chkSort, EventArgs.Empty);
			}
		}

		private void chkColumns_MouseDown(object sender, MouseEventArgs e)
		{
			// Multiple clicks or reordering not allowed: nothing to drag
			if (e.Clicks > 1 || !allowReorder)
				return;

			// Begin dragging (drag&drop)
			dragObjectIndex = chkColumns.IndexFromPoint(new Point(e.X, e.Y));
			// IndexFromPoint gives -1 when the point is below the last item.
			if (dragObjectIndex != -1)
			{
				try
				{
					wasOver = false;					
					
					object selectedItem = chkColumns.SelectedItem;
					if (selectedItem != null)
					{
						// Allow drag and drop if the mouse is not over the check box
						bool allowDragDrop = allowReorder;
						// Example: with a 13-pixel glyph, a left-to-right click at X 10 is on the
						// glyph and only the list's own check-on-click applies. At X 40 a drag
						// starts. Right-to-left, on a 200-pixel list, the glyph covers X above
						// 187.
						if (allowReorder)
						{
							if (chkColumns.RightToLeft == RightToLeft.Yes)
								allowDragDrop = e.X < chkColumns.ClientSize.Width - idealCheckSize;
							else
								allowDragDrop = e.X > idealCheckSize;
						}
						
						// DoDragDrop blocks until the drop ends; DragOver and DragDrop run inside
						// it while dragObjectIndex is still set.
						DragDropEffects ddeResult = allowDragDrop ? chkColumns.DoDragDrop(selectedItem, DragDropEffects.Move) : DragDropEffects.None;						
						
						// The click is not done over the checkbox and nothing was dragged over the list: toggle the item.
						if (allowDragDrop && !wasOver && ddeResult == DragDropEffects.None)
							chkColumns.SetItemChecked(dragObjectIndex, !chkColumns.GetItemChecked(dragObjectIndex));
					}
				}
				finally
				{
					// Reset even if DoDragDrop throws, so a later drop is not treated as coming
					// from this list.
					dragObjectIndex = -1;
				}
			}
		}

		private void chkColumns_DragOver(object sender, DragEventArgs e)
		{
			wasOver = true;
			Point pt = chkColumns.PointToClient(new Point(e.X, e.Y));
			int targetIndex = chkColumns.IndexFromPoint(pt);
			
			// Over empty space or over the dragged item itself, the cursor shows that no drop is
			// possible.
			e.Effect = (targetIndex == -1 || targetIndex == dragObjectIndex) ? DragDropEffects.None : DragDropEffects.Move;
		}

		private void chkColumns_DragDrop(object sender, DragEventArgs e)
		{
			// Clear the drag or drop operation			
			e.Effect = DragDropEffects.None;
			if (dragObjectIndex == -1)
				return;
			
			Point pt = chkColumns.PointToClient(new Point(e.X, e.Y));
			int targetIndex = chkColumns.IndexFromPoint(pt);
			
			// Drag on the same item: nothing to do
			if (dragObjectIndex == targetIndex || targetIndex == -1 || targetIndex == dragObjectIndex)			
				return;
				
			// Acquire, delete and reinsert the source item
			chkColumns.BeginUpdate();
			try
			{
				object sourceItem = chkColumns.Items[dragObjectIndex];
				object targetItem = chkColumns.Items[targetIndex];
				
			    // Read before Remove, because removing the item loses its check state.
			    bool isChecked = chkColumns.CheckedItems.IndexOf(sourceItem) != -1;
					
				// Both branches leave the item at targetIndex. Dragging down from 1 to 3 removes
				// it and inserts it at 3, after the item that was at 3. Dragging up puts it before
				// the target.
				if (targetIndex == chkColumns.Items.Count - 1)
				{
					chkColumns.Items.Remove (sourceItem);
					chkColumns.Items.Add (sourceItem);
				}
				else
				{						
					chkColumns.Items.Remove (sourceItem);
					chkColumns.Items.Insert(targetIndex, sourceItem);	
				}

				// The index now holds the moved item, so its saved check is reapplied and it is
				// selected.
				chkColumns.SetItemChecked (targetIndex, isChecked);
				chkColumns.SetSelected(targetIndex, true);
				e.Effect = DragDropEffects.Move;
			}
			finally
			{
				chkColumns.EndUpdate();
			}
		}
		
		private void btOk_Click(object sender, System.EventArgs e)
		{
			// Batches the changes so the grid lays out once.
			view.BeginUpdate();
			try
			{
				// Get the position of each column				
				if (allowReorder)
				{
					// Every listed column is hidden first; unlisted ones keep their visibility. Each checked item
					// then takes the next visible index, so grid order follows list order.
					foreach (GridColumn column in view.Columns)
						if (column.OptionsColumn.ShowInCustomizationForm)
							column.VisibleIndex = -1; // Temporarily hide

					for (int i = 0; i < chkColumns.Items.Count; i++)
					{
						GridColumn column = (GridColumn) chkColumns.Items[i];		
						if (chkColumns.CheckedIndices.Contains(i))
							column.VisibleIndex = view.VisibleColumns.Count;
					}
				}
				else
				{
					// Only visibility changes here; VisibleIndex order of shown columns is left to
					// the grid.
					foreach (GridColumn column in view.Columns)
						if (column.OptionsColumn.ShowInCustomizationForm)
							column.Visible = chkColumns.CheckedItems.Contains(column);
				}
			}
			finally
			{
				view.EndUpdate();
			}
		}

		private void chkAll_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (lockCheckUpdate > 0)
				return;
				
			// Without the lock, each SetItemChecked would raise ItemCheck and set chkAll back to
			// Indeterminate mid-loop.
			lockCheckUpdate++;
			try
			{
				// Select all
				for (int i = 0; i < chkColumns.Items.Count; i++ )
					chkColumns.SetItemChecked(i, chkAll.Checked);
			}
			finally
			{
				lockCheckUpdate--;
			}
		}

		private void chkColumns_ItemCheck(object sender, ItemCheckEventArgs e)
		{			
			if (lockCheckUpdate > 0)
				return;
				
			lockCheckUpdate++;
			try
			{
				// ItemCheck fires before the change, so CheckedIndices still holds the old count.
				// Example: 5 items with 4 checked; checking the fifth gives 4 + 1 == 5, so
				// Checked. Unchecking the only checked item gives 1 - 1 == 0, so Unchecked.
				if (e.NewValue == CheckState.Checked && chkColumns.CheckedIndices.Count + 1 == chkColumns.Items.Count)
				{
					chkAll.CheckState = CheckState.Checked;
				}
				else if (e.NewValue == CheckState.Unchecked && chkColumns.CheckedIndices.Count - 1 == 0)
				{					
					chkAll.CheckState = CheckState.Unchecked;
				}
				else
				{
					chkAll.CheckState = CheckState.Indeterminate;
				}				
			}
			finally
			{
				lockCheckUpdate--;
			}			
		}

		private void chkSort_CheckedChanged(object sender, EventArgs e)
		{
			// Clearing Sorted does not restore the earlier order, so the list is refilled in view
			// order with its checks kept.
			chkColumns.Sorted = chkSort.Checked;
			if (!chkSort.Checked)	
				FillItems(false);
		}	
	}
}
