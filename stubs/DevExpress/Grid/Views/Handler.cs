// Stand-in for the DevExpress.XtraGrid view handlers (outside library not available): turn the grid control's mouse
// and keys into view actions (focus, selection, sorting, group expanding, column sizing, editors, menus, copy).
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Base.Handler
{
	public class BaseViewHandler : IDisposable
	{
		public BaseViewHandler(BaseView view) { View = view; }
		public BaseView View { get; private set; }
		/// <summary>Each returns true when it handled the event.</summary>
		public virtual bool OnMouseDown(MouseEventArgs e) { return false; }
		public virtual bool OnMouseUp(MouseEventArgs e) { return false; }
		public virtual bool OnMouseMove(MouseEventArgs e) { return false; }
		public virtual bool OnMouseWheel(MouseEventArgs e) { return false; }
		public virtual bool OnDoubleClick(EventArgs e) { return false; }
		public virtual bool OnKeyDown(KeyEventArgs e) { return false; }
		public virtual bool OnKeyPress(KeyPressEventArgs e) { return false; }
		public virtual void OnMouseLeave(EventArgs e) { }
		public virtual void Dispose() { }
	}
}

namespace DevExpress.XtraGrid.Views.Grid.Handler
{
	using DevExpress.XtraGrid.Views.Base.Handler;

	public class GridHandler : BaseViewHandler
	{
		GridColumn sizingColumn;
		int sizingStartX, sizingStartWidth;
		GridHitInfo downHit;
		Point downPoint;

		public GridHandler(GridView gridView) : base(gridView) { }

		public new GridView View { get { return (GridView)base.View; } }

		public override bool OnMouseDown(MouseEventArgs e)
		{
			GridView view = View;
			GridHitInfo hit = view.CalcHitInfo(e.Location);
			downHit = hit;
			downPoint = e.Location;
			if (hit.HitTest == GridHitTest.ColumnEdge && e.Button == MouseButtons.Left && view.CanResizeColumn(hit.Column))
			{
				sizingColumn = hit.Column;
				sizingStartX = e.X;
				sizingStartWidth = hit.Column.VisibleWidth;
				view.SetState(GridState.Sizing);
				return true;
			}
			if (hit.InColumn && e.Button == MouseButtons.Left)
			{
				view.PressedColumn = hit.Column;
				view.SetState(GridState.ColumnDown);
				view.Invalidate();
				return true;
			}
			if (hit.HitTest == GridHitTest.RowGroupButton && e.Button == MouseButtons.Left)
			{
				view.SetRowExpanded(hit.RowHandle, !view.GetRowExpanded(hit.RowHandle));
				return true;
			}
			if (hit.InRow)
			{
				bool wasFocusedCell = hit.RowHandle == view.FocusedRowHandle && hit.Column != null && hit.Column == view.FocusedColumn;
				if (e.Button == MouseButtons.Right && view.IsRowSelected(hit.RowHandle))
					return false;
				view.FocusedRowHandle = hit.RowHandle;
				if (view.FocusedRowHandle != hit.RowHandle)
					return true;
				if (hit.Column != null && hit.Column.OptionsColumn.AllowFocus)
					view.FocusedColumn = hit.Column;
				view.SelectFocusedCellCore(new KeyEventArgs(Control.ModifierKeys));
				if (e.Button == MouseButtons.Left && hit.InRowCell && Control.ModifierKeys == Keys.None
					&& (wasFocusedCell || hit.Column.RealColumnEdit is DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit))
					view.ShowEditor();
				return true;
			}
			return false;
		}

		public override bool OnMouseUp(MouseEventArgs e)
		{
			GridView view = View;
			GridHitInfo hit = view.CalcHitInfo(e.Location);
			try
			{
				if (view.State == GridState.Sizing)
				{
					sizingColumn = null;
					return true;
				}
				GridControl.GridDragController drag = view.GridControl == null ? null : view.GridControl.DragController;
				if (view.State == GridState.ColumnDragging)
				{
					GridColumn dragged = drag == null ? null : drag.EndDrag() as GridColumn;
					view.PressedColumn = null;
					if (dragged != null)
						DropColumn(dragged, hit);
					view.Invalidate();
					return true;
				}
				if (view.State == GridState.ColumnDown)
				{
					GridColumn pressed = view.PressedColumn;
					view.PressedColumn = null;
					if (hit.InColumn && hit.Column == pressed && e.Button == MouseButtons.Left)
						view.DoMouseSortColumn(pressed, Control.ModifierKeys);
					view.Invalidate();
					return true;
				}
				if (e.Button == MouseButtons.Right && (hit.InColumnPanel || hit.InGroupPanel))
				{
					view.ShowColumnMenu(hit);
					return true;
				}
			}
			finally
			{
				if (view.State != GridState.Editing)
					view.SetState(GridState.Normal);
				downHit = null;
			}
			return false;
		}

		public override bool OnMouseMove(MouseEventArgs e)
		{
			GridView view = View;
			if (view.State == GridState.Sizing && sizingColumn != null)
			{
				sizingColumn.Width = Math.Max(sizingColumn.MinWidth, sizingStartWidth + e.X - sizingStartX);
				return true;
			}
			if (view.State == GridState.ColumnDown && view.PressedColumn != null && view.GridControl != null
				&& Math.Abs(e.X - downPoint.X) + Math.Abs(e.Y - downPoint.Y) > 4
				&& view.OptionsCustomization.AllowColumnMoving && view.PressedColumn.OptionsColumn.AllowMove)
			{
				view.GridControl.DragController.StartDrag(view.PressedColumn);
				view.SetState(GridState.ColumnDragging);
				return true;
			}
			if (view.State == GridState.ColumnDragging)
				return true;
			GridHitInfo hit = view.CalcHitInfo(e.Location);
			GridColumn hot = hit.InColumn ? hit.Column : null;
			if (view.GridControl != null)
				view.GridControl.Cursor = hit.HitTest == GridHitTest.ColumnEdge ? Cursors.VSplit : Cursors.Default;
			if (hot != view.HotColumn)
			{
				view.HotColumn = hot;
				view.Invalidate();
			}
			return false;
		}

		public override void OnMouseLeave(EventArgs e)
		{
			if (View.HotColumn != null)
			{
				View.HotColumn = null;
				View.Invalidate();
			}
		}

		public override bool OnMouseWheel(MouseEventArgs e)
		{
			View.TopRowIndex -= Math.Sign(e.Delta) * 3;
			return true;
		}

		public override bool OnDoubleClick(EventArgs e)
		{
			GridView view = View;
			if (view.GridControl == null) return false;
			GridHitInfo hit = view.CalcHitInfo(view.GridControl.PointToClient(Control.MousePosition));
			if (hit.HitTest == GridHitTest.ColumnEdge && view.CanResizeColumn(hit.Column))
			{
				hit.Column.Width = view.CalcColumnBestWidth(hit.Column);
				return true;
			}
			if (hit.InRow && view.IsGroupRow(hit.RowHandle) && hit.HitTest != GridHitTest.RowGroupButton)
			{
				view.SetRowExpanded(hit.RowHandle, !view.GetRowExpanded(hit.RowHandle));
				return true;
			}
			if (hit.InRowCell && !view.IsEditing)
			{
				view.ShowEditor();
				return view.IsEditing;
			}
			return false;
		}

		public override bool OnKeyDown(KeyEventArgs e)
		{
			GridView view = View;
			int page = view.ViewInfo.IsReady ? view.ViewInfo.VisibleRowCapacity : 10;
			switch (e.KeyCode)
			{
				case Keys.Up: return MoveFocus(-1, e);
				case Keys.Down: return MoveFocus(1, e);
				case Keys.PageUp: return MoveFocus(-page, e);
				case Keys.PageDown: return MoveFocus(page, e);
				case Keys.Home:
					if (e.Control || view.FocusedColumn == null) return MoveFocus(-view.RowCount, e);
					view.FocusedColumn = NextFocusableColumn(-1, true);
					return true;
				case Keys.End:
					if (e.Control || view.FocusedColumn == null) return MoveFocus(view.RowCount, e);
					view.FocusedColumn = NextFocusableColumn(1, true);
					return true;
				case Keys.Left:
				case Keys.Right:
					if (view.IsGroupRow(view.FocusedRowHandle))
					{
						view.SetRowExpanded(view.FocusedRowHandle, e.KeyCode == Keys.Right);
						return true;
					}
					GridColumn next = NextFocusableColumn(e.KeyCode == Keys.Left ? -1 : 1, false);
					if (next != null) view.FocusedColumn = next;
					return true;
				case Keys.Add:
				case Keys.Subtract:
					if (!view.IsGroupRow(view.FocusedRowHandle)) return false;
					view.SetRowExpanded(view.FocusedRowHandle, e.KeyCode == Keys.Add);
					return true;
				case Keys.Enter:
				case Keys.F2:
					if (view.IsEditing) view.CloseEditor(); else view.ShowEditor();
					return view.IsEditing || e.KeyCode == Keys.F2;
				case Keys.Escape:
					if (!view.IsEditing) return false;
					view.HideEditor();
					return true;
				case Keys.Tab:
					if (!view.OptionsNavigation.UseTabKey) return false;
					GridColumn tabColumn = NextFocusableColumn(e.Shift ? -1 : 1, false);
					if (tabColumn == null) return false;
					view.FocusedColumn = tabColumn;
					return true;
				case Keys.A:
					if (!e.Control || !view.OptionsSelection.MultiSelect) return false;
					view.SetState(GridState.CtrlA);
					try { view.SelectAll(); }
					finally { view.SetState(GridState.Normal); }
					return true;
				case Keys.C:
				case Keys.Insert:
					if (!e.Control) return false;
					view.CopyToClipboard();
					return true;
			}
			return false;
		}

		public override bool OnKeyPress(KeyPressEventArgs e)
		{
			GridView view = View;
			if (view.IsEditing || char.IsControl(e.KeyChar) || !view.Editable) return false;
			view.ShowEditor();
			if (view.ActiveEditor != null && !(view.ActiveEditor is DevExpress.XtraEditors.CheckEdit))
			{
				view.ActiveEditor.Text = e.KeyChar.ToString();
				view.ActiveEditor.Select();
				SendKeys.Send("{END}");
				return true;
			}
			return false;
		}

		/// <summary>A header dropped on the headers moves there; dropped on the group panel it groups the rows.</summary>
		void DropColumn(GridColumn column, GridHitInfo hit)
		{
			GridView view = View;
			if (hit.InGroupPanel)
			{
				if (view.OptionsCustomization.AllowGroup && column.OptionsColumn.AllowGroup)
					column.Group();
				return;
			}
			if (!hit.InColumnPanel || hit.Column == column) return;
			if (column.GroupIndex >= 0) column.UnGroup();
			column.VisibleIndex = hit.Column == null ? view.VisibleColumns.Count : hit.Column.VisibleIndex;
		}

		bool MoveFocus(int delta, KeyEventArgs e)
		{
			GridView view = View;
			if (view.RowCount == 0) return false;
			view.MoveBy(delta);
			view.SelectFocusedCellCore(e);
			return true;
		}

		GridColumn NextFocusableColumn(int direction, bool toEnd)
		{
			GridView view = View;
			int count = view.VisibleColumns.Count;
			int index = view.FocusedColumn == null ? (direction > 0 ? -1 : count) : view.VisibleColumns.IndexOf(view.FocusedColumn);
			GridColumn result = null;
			for (int i = index + direction; i >= 0 && i < count; i += direction)
			{
				GridColumn c = view.VisibleColumns[i];
				if (!c.OptionsColumn.AllowFocus) continue;
				result = c;
				if (!toEnd) break;
			}
			return result;
		}
	}
}
