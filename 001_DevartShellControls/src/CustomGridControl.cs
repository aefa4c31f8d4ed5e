/*
 * Extends the XtraGrid control with shell features: a context menu opened by right-click or the
 * keyboard menu key, in-place editing held off during right-clicks, navigator counts shifted by a
 * page offset, print preview of a chosen view, and a cell-by-cell text search through the main
 * view and its detail views. Search state lives in shared fields. currentPosition holds a path of
 * row handles, one per nesting level, plus a column index. The states and statuses stacks record
 * each entered master row, and the selection stack holds selected rows per level. Find or FindAll
 * must run first, since they call InitSearchProcess. FindNext then alternates GetTextToSearch,
 * which reads one cell and advances the column, with MoveForward, which moves to the next row.
 * Focus changes in every subscribed view are forwarded to one external selection handler.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Windows.Forms;
using Devart.Shell.Utils;
using Devart.Shell.Interfaces;
using System.Text.RegularExpressions;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Scrolling;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Card;
using DevExpress.XtraGrid.Views.Card.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraPrinting.Preview.Native;
using System.Reflection;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// Signature of BeforeShowPopupMenu handlers; the point is in screen coordinates, as passed to
	/// ShowPopupMenu.
	/// </summary>
	public delegate void ShowPopupMenuHandler(object sender, Point point);

	public class CustomGridControl : GridControl, INavigatableControl, ITextSearchProvider, ISearchable, ITargetSelection
	{
		#region Popup menu
		/// <summary>
		/// Set on every mouse down and read on mouse up, so the menu opens only when the right
		/// button was pressed over one of the accepted hit-test areas.
		/// </summary>
		private bool canShowMenu;
		public bool CanShowMenu { get { return canShowMenu; } }
		/// <summary>
		/// Raised just before the popup opens, with the screen point where it will appear.
		/// </summary>
		public event ShowPopupMenuHandler BeforeShowPopupMenu;

		/// <summary>
		/// Gets or sets a menu displayed when shift+f10 or menu key pressed.
		/// </summary>
		public PopupMenu PopupMenu
		{
			get { return popupMenu; }
			set { popupMenu = value; }
		}

		/// <summary>
		/// Shows popup menu at the specified screen point.
		/// </summary>
		/// <param name="point"></param>
		private void ShowPopupMenu(Point point)
		{
			// When no menu is assigned, nothing is shown and the event is not raised.
			if (popupMenu != null)
			{
				OnBeforeShowPopupMenu(point);
				popupMenu.ShowPopup(point);
			}
		}

		/// <summary>
		/// Raises <b>BeforeShowPopupMenu</b> event.
		/// </summary>
		/// <param name="point"></param>
		protected void OnBeforeShowPopupMenu(Point point)
		{
			if (BeforeShowPopupMenu != null)
				BeforeShowPopupMenu(this, point);
		}

		/// <summary>
		/// Event handler for HandleWndProc message.
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			const int WM_CONTEXTMENU = 0x007B;

			// A WM_CONTEXTMENU whose LParam is -1 comes from the keyboard and carries no cursor
			// position, so the menu is anchored at the control's top-left corner in screen
			// coordinates; every other message, including mouse-originated context menu messages,
			// goes to the base.
			if (m.Msg == WM_CONTEXTMENU && (int) m.LParam == -1)
			{
				ShowPopupMenu(this.PointToScreen(Point.Empty));
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		/// <summary>
		/// Event handler for <see cref="Control.MouseUp"/> event. 
		/// If right button was pressed, context menu is displayed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void gridControl_MouseUp(object sender, MouseEventArgs e)
		{
			// Cursor.Position is already in screen coordinates, which is what ShowPopupMenu
			// expects.
			if ((e.Button == MouseButtons.Right) && this.CanShowMenu)
			{
				ShowPopupMenu(Cursor.Position);
			}
		}

		#endregion
		#region DragMouseUp

		/// <summary>
		/// Focuses the control, determines whether popup menu can be shown 
		/// and forbids editing when a cell is clicked by the right button.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Focus is taken first, so the grid gets keyboard focus even when the click is outside
			// any view.
			Focus();
			// Reset on every press, so a left click or a click over an unlisted area never
			// inherits true from an earlier right click.
			canShowMenu = false;
			// The cursor position is converted to client coordinates for GetViewAt and
			// CalcHitInfo.
			Point pt = PointToClient(Cursor.Position);
			ColumnView view = GetViewAt(pt) as ColumnView;
			if (view == null)
			{
				base.OnMouseDown(e);
				return;
			}
			if (view is GridView)
			{
				GridHitInfo hi = view.CalcHitInfo(pt) as GridHitInfo;
				// A right click on a data cell must not open that cell's editor, so editing is
				// switched off here and restored on mouse up or mouse leave.
				if (hi.InRowCell && e.Button == MouseButtons.Right)
					ForbidToEdit(view, hi.Column, hi.RowHandle);
				// The menu is allowed only for a right press over one of these hit-test values,
				// compared numerically against GridHitTest as written.
				canShowMenu = e.Button == MouseButtons.Right && (hi.HitTest == (GridHitTest) 9
					|| hi.HitTest == (GridHitTest) 14 || hi.HitTest == (GridHitTest) 19
					|| hi.HitTest == (GridHitTest) 6 || hi.HitTest == (GridHitTest) 12
					|| hi.HitTest == (GridHitTest) 24 || hi.HitTest == (GridHitTest) 11);
			}
			else
				if (view is CardView)
				{
					CardHitInfo hi = view.CalcHitInfo(pt) as CardHitInfo;
					if (hi.InField && e.Button == MouseButtons.Right)
						ForbidToEdit(view, hi.Column, hi.RowHandle);
					// Same rule for card views: a right press on a field blocks editing, and the
					// menu is allowed only for the listed CardHitTest values.
					canShowMenu = e.Button == MouseButtons.Right && (hi.HitTest == (CardHitTest) 7
						|| hi.HitTest == (CardHitTest) 1 || hi.HitTest == (CardHitTest) 2
						|| hi.HitTest == (CardHitTest) 4 || hi.HitTest == (CardHitTest) 5
						|| hi.HitTest == (CardHitTest) 6 || hi.HitTest == (CardHitTest) 0);
				}
			// The base handler runs after ForbidToEdit, so it sees the Editable option already
			// switched off.
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Restores editable option when mouse leaves the control.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			// Has no effect unless ForbidToEdit recorded a view, so calling it on every leave is
			// harmless.
			AllowToEdit(mouseDownView);
		}

		/// <summary>
		/// Event handler for <see cref="Control.MouseUp"/> event.
		/// If current view is dragging and cursor is not on group panel, 
		/// drag process will be cancelled.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			bool onGroupPanel = false;
			// A column drag is cancelled unless the drop is over a grid view's column panel,
			// filter panel, grouped column or group panel; over a card view or outside any view it
			// is always cancelled.
			if (DragController.IsDragging && (DragController.DragObject is GridColumn))
			{
				Point pt = PointToClient(Cursor.Position);
				ColumnView view = GetViewAt(pt) as ColumnView;
				if (view is GridView)
				{
					GridHitInfo hi = ((GridView) view).CalcHitInfo(pt);
					onGroupPanel = hi.InColumnPanel || hi.InFilterPanel || hi.InGroupColumn || hi.InGroupPanel;
				}
				if (!onGroupPanel)
					DragController.CancelDrag();
			}
			base.OnMouseUp(e);
			// Editing is restored only after base processing, so the click itself completes with
			// editing off.
			AllowToEdit(mouseDownView);
		}
		#endregion
		#region Key processing

		/// <summary>
		/// Cancels editing through the embedded navigator when Escape is pressed.
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		public override bool PreProcessMessage(ref Message msg)
		{
			const int WM_KEYDOWN = 0x0100;

			// PreProcessMessage sees the key before normal dispatch, so Escape can be claimed here
			// before the focused editor handles it.
			if (msg.Msg == WM_KEYDOWN)
			{
				Keys key = (Keys) msg.WParam.ToInt32();
				if (key == Keys.Escape)
				{
					NavigatorButton cancelButton = EmbeddedNavigator.Buttons.CancelEdit;
					// The cancel button is used only when both its current and default enabled
					// flags are set; returning true marks the key as handled, so the base never
					// sees it.
					if (cancelButton != null && cancelButton.Enabled && cancelButton.DefaultEnabled)
					{
						((INavigatorOwner) EmbeddedNavigator).OnButtonClick(new NavigatorButtonClickEventArgs(cancelButton));
						return true;
					}
				}
			}
			return base.PreProcessMessage(ref msg);
		}
		#endregion
		#region Forbid to edit

		/// <summary>
		/// Gets or sets whether in-place editing is activated immediately after the focused cell is clicked.
		/// </summary>
		public bool EditImmediatelly
		{
			get { return editImmediatelly; }
			set { editImmediatelly = value; }
		}
		/// <summary>
		/// The view whose Editable option ForbidToEdit switched off, and that option's previous
		/// value; both are set together, and mouseDownView is cleared once the value is written
		/// back.
		/// </summary>
		private ColumnView mouseDownView;
		private bool editable;
		
		/// <summary>
		/// Disables editable option for grid view if EditImmediatelly is true.
		/// </summary>
		/// <param name="view"></param>
		/// <param name="column"></param>
		/// <param name="rowHandle"></param>
		private void ForbidToEdit(ColumnView view, GridColumn column, int rowHandle)
		{
			// Does nothing unless EditImmediatelly is set, because the option is off by default.
			if (editImmediatelly)
			{
				// Only a click on a cell other than the focused one is blocked; clicking the
				// focused cell keeps normal behaviour. An open editor is closed first so it does
				// not stay active while editing is disabled.
				if (view.FocusedRowHandle != rowHandle || view.FocusedColumn != column)
				{
					if (view.IsEditing)
						view.CloseEditor();
					this.editable = view.OptionsBehavior.Editable;
					view.OptionsBehavior.Editable = false;
					this.mouseDownView = view;
				}
			}
		}

		/// <summary>
		/// Restores initial grid view EditBehavior option.
		/// </summary>
		/// <param name="view"></param>
		private void AllowToEdit(ColumnView view)
		{
			// Writes the saved value back to the view recorded by ForbidToEdit and forgets that
			// view, so a second call does nothing.
			if (editImmediatelly && this.mouseDownView != null)
			{
				this.mouseDownView.OptionsBehavior.Editable = this.editable;
				this.mouseDownView = null;
			}
		}
		#endregion
		#region IDataSets
		/// <summary>
		/// Gets or sets the number of records preceding the first returned in the
		/// current page. Used to evaluate NavigatorRecordsCount and NavigatorPosition properties.
		/// </summary>
		public int CurrentPageOffset
		{
			get { return currentPageOffset; }
			set { currentPageOffset = value; }
		}
		/// <summary>
		/// Added to row positions from NavView so navigator figures refer to the whole result
		/// rather than the current page; for example, an offset of 200 with 50 rows on the page
		/// gives a record count of 250.
		/// </summary>
		private int currentPageOffset;

		int INavigatableControl.RecordCount
		{
			get
			{
				if (NavView == null)
					return 0;
				return NavView.RowCount + currentPageOffset;
			}
		}

		int INavigatableControl.Position
		{
			get
			{
				if (NavView == null)
					return 0;
				int result = NavView.FocusedRowHandle;
				// A handle of int.MinValue, or one at or past the row count, is reported as
				// position 0.
				if (result == int.MinValue || result >= NavView.RowCount)
					return 0;
				// The handle one above int.MinValue is reported as the page's last row: with 50
				// rows and offset 200 this gives 249, and with no rows Math.Max keeps it at 200.
				if (result == -2147483647)
					return Math.Max(NavView.RowCount - 1, 0) + currentPageOffset;
				// An ordinary handle is shifted by the offset; handle 10 with offset 200 gives
				// 210.
				return result + this.currentPageOffset;
			}
		}

		/// <summary>
		/// Resubscribes view events after main view has been changed.
		/// </summary>
		public void OnMainViewChanged()
		{
			// Only when an external selection listener is attached are the subscriptions rebuilt,
			// which moves them onto the views of the new main view.
			if (this.externalSelectionHandler != null)
			{
				UnregisterEventListeners();
				RegisterEventListeners();
			}
		}

		/// <summary>
		/// Finds vertical scroll bar and ends initialization.
		/// </summary>
		public override void EndInit()
		{
			// Keeps the first child control that is a VCrkScrollBar for MarkTargetCell to scroll;
			// if there is none, the field ends up null.
			foreach (Control control in base.Controls)
			{
				vScrollBar = control as VCrkScrollBar;
				if (vScrollBar != null)
					break;
			}
			base.EndInit();
		}
		#endregion
		#region IViewMenu
		/// <summary>
		/// Indicates whether all rows of the focused view can be selected.
		/// </summary>
		public bool CanSelectAll
		{
			get
			{
				ColumnView view = this.FocusedView as ColumnView;
				// Requires keyboard focus on the grid itself and at least one row in the focused
				// column view.
				return view != null && view.RowCount > 0 && this.Focused;
			}
		}

		/// <summary>
		/// Selects all in focused view. 
		/// Executes only if <b>CanSelectAll</b> is true.
		/// </summary>
		public void SelectAll()
		{
			((ColumnView) this.FocusedView).SelectAll();
		}
		#endregion
		#region IRequiresMerging

		/// <summary>
		/// Gets view that should be exported.
		/// If DataSet is collection and one of grid views has details, detail view is selected.
		/// </summary>
		/// <returns></returns>
		public ColumnView GetViewToExport()
		{
			// Normally the main view is exported. When the data source has more than one table or
			// list item, the focused view is used instead. If that focused view is a grid whose
			// focused row can be expanded into a detail, the row is expanded and the first detail
			// view is returned.
			ColumnView view = (ColumnView) this.MainView;
			bool moreThanOne = false;
			if ((DataSource is DataSet) && (((DataSet) DataSource).Tables.Count > 1))
				moreThanOne = true;
			else
				if ((DataSource is IList) && (((IList) DataSource).Count > 1))
					moreThanOne = true;
			if (moreThanOne)
			{
				view  = (ColumnView) this.FocusedView;
				if (view is GridView)
				{
					if ((((GridView) view).ViewRepository.Views.Count > 0) && ((GridView) view).CanExpandMasterRow(view.FocusedRowHandle))
					{
						// The row is expanded so a detail view exists for GetDetailView; relation
						// index 0 selects the first relation.
						if (!((GridView) view).GetMasterRowExpanded(view.FocusedRowHandle))
							((GridView) view).SetMasterRowExpanded(view.FocusedRowHandle, true);
						view = (ColumnView) ((GridView) view).GetDetailView(view.FocusedRowHandle, 0);
					}
				}
			}
			return view;
		}
		#endregion
		#region Printing
		public const string FolderKeyPrinting = @"Printing\";
		public const string PrintBarManager = "PrintManager";
		/// <summary>
		/// Shows print preview window.
		/// </summary>
		public override void ShowPrintPreview()
		{
			ColumnView viewToPrint = GetViewToExport();
			BaseView prevDefaultView = DefaultView;
			// The chosen view temporarily becomes the default view so the printable link prints
			// it; the previous default is restored after the preview dialog returns.
			SetDefaultView(viewToPrint);
			// Layout settings for the preview form and its bar manager are stored under the shell
			// registry root followed by the Printing folder key.
			string rootKey = ServiceManager.Shell.RegistryRoot + FolderKeyPrinting;
			PrintPreviewFormExBase.fLayoutKey = rootKey;
			PrintBarManagerConfigurator.LayoutVersionKey = rootKey + PrintBarManager;
			PrintableComponentLink link = new PrintableComponentLink();
			link.PrintingSystem = PrintHelper.GetCurrentPS() as PrintingSystem;
			link.Component = this;
			link.ShowPreviewDialog(this, this.LookAndFeel);

			// Card views are left with empty fields shown once the preview closes.
			if (viewToPrint is CardView)
				((CardView) viewToPrint).OptionsView.ShowEmptyFields = true;
			SetDefaultView(prevDefaultView);
		}
		#endregion
		#region ITextSearchProvider members

		/// <summary>
		/// The grid presents itself as a single search target with no successor; SearchTarget
		/// returns the control itself.
		/// </summary>
		public int ItemCount
		{
			get { return 1; }
		}

		public ITextSearchProvider NextTarget
		{
			get { return null; }
		}

		public ITextSearchProvider SearchTarget
		{
			get { return this; }
		}

		/// <summary>
		/// The filter is ignored.
		/// </summary>
		public void SetSearchFilter(string filter) {	}

		TextSearchOptions ISearchable.Options
		{
			get { return this.searchOptions; }
			set { this.searchOptions = value; }
		}

		public FindReplaceOperations SupportedOperations
		{
			// Only find, find in files and marking are advertised; the replace and mark-all
			// members below return false or 0.
			get { return FindReplaceOperations.Find | FindReplaceOperations.FindInFiles | FindReplaceOperations.Mark; }
		}

		/// <summary>
		/// Indicates that search is first.
		/// </summary>
		public bool FirstSearch
		{
			get { return firstSearch; }
			set { firstSearch = value; }
		}

		/// <summary>
		/// Gets active document moniker.
		/// </summary>
		public string DocumentMoniker
		{
			get
			{
				// All three document properties look up the document window hosting the grid;
				// outside a document window they return null or Guid.Empty.
				IDocument document = RetrieveDocument();
				if (document != null)
					return document.Moniker;
				else
					return null;
			}
		}

		/// <summary>
		/// Gets an active document view.
		/// </summary>
		public string DocumentView
		{
			get
			{
				IDocument document = RetrieveDocument();
				if (document != null)
					return document.Window.ActiveView.Name;
				else
					return null;
			}
		}

		/// <summary>
		/// Gets an editor factory identifier.
		/// </summary>
		public Guid EditorFactoryId
		{
			get
			{
				IDocument document = RetrieveDocument();
				if (document != null)
					return document.EditorFactoryId;
				else
					return Guid.Empty;
			}
		}
		#endregion
		#region IEditableObject members

		/// <summary>
		/// Indicates whether to display current text.
		/// </summary>
		public bool AllowDisplayCurrentText
		{
			get { return this.allowDisplayCurrentText; }
			set { this.allowDisplayCurrentText = value; }
		}

		/// <summary>
		/// Gets view text value.
		/// </summary>
		public string CurrentText
		{
			get
			{
				// Empty when the focused view has no rows or AllowDisplayCurrentText is false;
				// otherwise it is the display text of the focused cell.
				string result = String.Empty;
				ColumnView view = this.FocusedView as ColumnView;
				if (!view.IsEmpty && allowDisplayCurrentText)
					result = view.GetFocusedDisplayText();
				return result;
			}
		}
		#endregion
		#region ISelectionContainer members

		/// <summary>
		/// Retrieves ITargetSelection interface.
		/// </summary>
		public ITargetSelection TargetSelection
		{
			// The grid is its own selection target; Release has nothing to free.
			get { return this; }
		}

		public void Release() { }
		#endregion
		#region ITextSearcherTarget members

		public bool FindAll(string what, TextSearchOptions options,
			Regex expression, IList<ISearchResult> results)
		{
			string textToSearch;
			List<ISearchResult> searchResults = new List<ISearchResult>();
			// Main views with more than 10000 rows first ask the user; declining returns false
			// with nothing added. Passing false to InitSearchProcess starts the scan at the first
			// cell rather than the focused one.
			if (!CanStartSearch(MainView as ColumnView))
				return false;
			InitSearchProcess(what, options, expression, false);

			do
			{
				textToSearch = GetTextToSearch();
				if (textToSearch != null)
				{
					this.textSearcher.Text = textToSearch;
					this.textSearcher.GetAllEntries(searchResults);
					if (searchResults.Count > 0)
					{
						// GetTextToSearch advances the column after reading it, so subtracting
						// searchDirection recovers the matched cell; a forward read of column 3
						// leaves column 4, and 4 - 1 = 3.
						int column = this.currentPosition.column - searchDirection;
						GridColumn gridColumn = GetView(this.currentPosition.viewLocation).Columns[column];
						if (gridColumn != null)
						{
							// When ColumnsToSearch is null, every column is searched; otherwise a
							// match counts only in columns whose Name is listed.
							if (this.ColumnsToSearch == null || this.ColumnsToSearch.Contains(gridColumn.Name))
							{
								string viewName = ObtainTableName(this.currentPosition.viewLocation);
								// The location text is one-based and uses the last handle in the
								// path as the row; handle 0 in column 2 gives "cell[1, 3]".
								string locationInfo = String.Format("{0}: cell[{1}, {2}]", viewName,
									this.currentPosition.viewLocation[this.currentPosition.viewLocation.Count - 1] + 1, column + 1);
								foreach (SearchResult searchResult in searchResults)
								{
									searchResult.Moniker = DocumentMoniker;
									// Each result gets its own copy of the path, because
									// currentPosition's list keeps changing as the scan moves on.
									searchResult.ViewLocation = new List<int>(this.currentPosition.viewLocation);
									searchResult.ColumnNumber = column;
									searchResult.LocationInfo = locationInfo;
									searchResult.TextSpan = null;
									results.Add(searchResult);
								}
							}
						}
						// Cleared so this cell's matches are not added again when the next cell is
						// searched.
						searchResults.Clear();
					}
				}
			} while (textToSearch != null);
			return results.Count > 0;
		}

		public bool Find(string what, TextSearchOptions options, Regex expression)
		{
			ColumnView firstView = MainView as ColumnView;
			// Searching starts at the focused cell unless InSelection is set, in which case it
			// starts from the beginning of the selection.
			if (firstView != null && !firstView.IsEmpty)
			{
				this.firstSearch = true;
				InitSearchProcess(what, options, expression, (options & TextSearchOptions.InSelection) == 0);
				// If the user declines a large search, the method returns without searching;
				// canceledByUser then makes FindNext report not found.
				if (!CanStartSearch(firstView))
					return true;
				return FindNext();
			}
			else
			{
				// With no rows, or a main view that is not a column view, the search is marked
				// uninitialized so later FindNext calls also report not found.
				IsSearchInitialized = false;
				ProcessResult(SearchStatus.NotFound);
				return false;
			}
		}

		public bool FindNext()
		{
			bool result = false;

			if (!IsSearchInitialized || this.canceledByUser)
			{
				ProcessResult(SearchStatus.NotFound);
			}
			else
			{
				string textToSearch;
				ITextAddress firstEntry = null;
				// Cells are read until a match falls in an allowed column or the cells run out; a
				// match in an excluded column leaves result false, so the loop continues.
				do
				{
					textToSearch = GetTextToSearch();
					if (textToSearch != null)
					{
						this.textSearcher.Text = textToSearch;
						firstEntry = this.textSearcher.GetFirst();
						// The column that matched, in the view that was read, is one step behind
						// currentPosition.column, because GetTextToSearch advanced it after reading.
						GridColumn column = GetView(this.currentPosition.viewLocation).Columns[this.currentPosition.column - searchDirection];
						if ((column != null && (this.ColumnsToSearch == null || this.ColumnsToSearch.Contains(column.Name))) || firstEntry == null)
							result = firstEntry != null;
					}
				} while (textToSearch != null && !result);

				if (result)
				{
					this.firstSearch = false;
					// Focuses and selects the matched cell, one step behind the advanced column.
					MarkTargetCell(this.currentPosition.viewLocation, this.currentPosition.column - searchDirection);
					// The top status entry becomes true so that RestoreViewState keeps this
					// level's master row expanded when the search leaves it, leaving the match
					// visible.
					this.statuses.Pop();
					this.statuses.Push(true);
					ProcessResult(SearchStatus.Found);
				}
				// When the cells run out, StartReached is reported and the position (and, for
				// InSelection, the selection) is reset, so the next FindNext begins a fresh pass.
				if (textToSearch == null)
				{
					this.firstSearch = true;
					ProcessResult(SearchStatus.StartReached);
					if ((this.searchOptions & TextSearchOptions.InSelection) != 0)
						InitSelection();
					InitSearchPosition((this.searchOptions & TextSearchOptions.InSelection) == 0);
				}
			}
			return result;
		}

		public bool FindPrevious()
		{
			return false;
		}

		public int MarkAll(string str, TextSearchOptions options,
			Regex expression, bool clearPrevious)
		{
			return 0;
		}

		public bool ReplaceCurrent(string replaceWith, TextSearchOptions options, Match match)
		{
			return false;
		}

		public int ReplaceAll(string replaceWhat, string replaceWith,
			TextSearchOptions options, Regex expression, IList<ISearchResult> results)
		{
			return 0;
		}

		public void GoToResult(ISearchResult searchResult)
		{
			// Expects the SearchResult objects built by FindAll, whose ViewLocation and
			// ColumnNumber identify the cell.
			SearchResult result = (SearchResult) searchResult;
			MarkTargetCell(result.ViewLocation, result.ColumnNumber);
		}

		public void TrackResults(IList<ISearchResult> results) { }

		public void SearchIncremental(bool reverse, bool searchFromBegin) { }

		/// <summary>
		/// Gets rectangle.
		/// </summary>
		public Rectangle SelectionRectangle
		{
			get
			{
				FieldInfo field;
				// Gives the screen bounds of the last cell read, one step behind the advanced
				// column. The non-public fViewInfo field is read by reflection. Card views give
				// the whole card's client bounds and grid views give the single cell; if no layout
				// entry exists for it, the result is Rectangle.Empty.
				ColumnView view  = this.GetView(this.currentPosition.viewLocation);
				int x = this.currentPosition.column;
				x -= searchDirection;

				if (view is CardView)
				{
					CardView cardView = view as CardView;
					field = typeof (CardView).GetField("fViewInfo", BindingFlags.Instance | BindingFlags.NonPublic);
					CardViewInfo viewInfo = field.GetValue(cardView) as CardViewInfo;
					CardInfo info = viewInfo.Cards.CardInfoByRow(this.currentPosition.viewLocation[
						this.currentPosition.viewLocation.Count - 1]);
					if (info != null)
						return RectangleToScreen(info.ClientBounds);
				}
				else
					if (view is GridView)
					{
						GridView gridView = view as GridView;
						field = typeof (GridView).GetField("fViewInfo", BindingFlags.Instance | BindingFlags.NonPublic);
						GridViewInfo viewInfo = field.GetValue(gridView) as GridViewInfo;
						GridCellInfo info = viewInfo.GetGridCellInfo(this.currentPosition.viewLocation[
							this.currentPosition.viewLocation.Count - 1], x);
						if (info != null)
							return RectangleToScreen(info.Bounds);
					}
				return Rectangle.Empty;
			}
		}
		#endregion
		#region ITargetSelection members

		public bool IsEmpty
		{
			get
			{
				// The selection counts as non-empty when any view has more than one selected row,
				// or a grid view has exactly one selected row that is a non-empty, collapsed
				// master row.
				foreach (ColumnView view in base.Views)
				{
					int[] selectedRows = view.GetSelectedRows();
					GridView gridView = view as GridView;
					if (selectedRows.Length > 1)
						return false;
					else
						if (gridView != null && selectedRows.Length == 1 && gridView.IsMasterRow(selectedRows[0])
							&& !gridView.IsMasterRowEmpty(selectedRows[0]) && !gridView.GetMasterRowExpanded(selectedRows[0]))
							return false;
				}
				return true;
			}
		}

		public event EventHandler TargetSelectionChanged
		{
			// Only one external handler is kept: adding one replaces the previous handler and
			// resubscribes to all current views, while removing clears it whichever handler is
			// passed.
			add
			{
				UnregisterEventListeners();
				this.externalSelectionHandler = value;
				RegisterEventListeners();
			}
			remove
			{
				this.externalSelectionHandler = null;
				UnregisterEventListeners();
			}
		}
		#endregion
		#region Private members

		/// <summary>
		/// Number of rows to ask user whether to start search or not.
		/// </summary>
		private const int rowsSearchLimit = 10000;
		private bool canceledByUser;

		private bool CanStartSearch(ColumnView view)
		{
			this.canceledByUser = false;
			// Only the row count of the view passed in is checked, so detail rows are not counted;
			// a reply of button index 1, Cancel, aborts the search.
			if (view.RowCount > rowsSearchLimit)
				if (ServiceManager.Messages.ShowCustomMessage(null, ControlsSR.TooMuchDataForSearch,
					ServiceManager.Messages.DefaultCaption, new string[] { GlossaryRes.OkButton,
						GlossaryRes.CancelButton }, 0, 1, MessageBoxIcon.Question) == 1)
				{
					this.canceledByUser = true;
					return false;
				}
			return true;
		}

		/// <summary>
		/// Retrieves next view location and gets cell values to search.
		/// </summary>
		/// <returns></returns>
		private string GetTextToSearch()
		{
			// Scans from currentPosition and returns the display text of the next cell whose
			// GetCellValue is not null, leaving the column one step past that cell. Rows that are
			// not searchable, or whose GetRow is null, are skipped. When a row is finished,
			// MoveForward moves on and resets the column. The result is null once IsEndReached
			// holds.
			int row;
			object valueToSearch;
			string result = null;

			while (!IsEndReached())
			{
				ColumnView view  = GetView(this.currentPosition.viewLocation);
				row = this.currentPosition.viewLocation[this.currentPosition.viewLocation.Count - 1];
				if (IsRowSearchable(view, row))
				{
					valueToSearch = view.GetRow(row);
					if (valueToSearch != null)
					{
						// The column loop stops once the index leaves the range 0 to Columns.Count
						// - 1, in either direction.
						for (; this.currentPosition.column >= 0 && this.currentPosition.column < view.Columns.Count && !IsEndReached();)
						{
							// GetCellValue decides only whether a cell is read; the returned text
							// always comes from GetRowCellDisplayText.
							result = GetCellValue(view, row, this.currentPosition.column);
							if (result != null)
							{
								try
								{
									// The finally block advances the column even though the method
									// returns here, which is why callers subtract searchDirection.
									return view.GetRowCellDisplayText(row, view.Columns[this.currentPosition.column]);
								}
								finally
								{
									this.currentPosition.column += searchDirection;
								}
							}
							else
							{
								this.currentPosition.column += searchDirection;
							}
						}
					}
				}
				if (!IsEndReached())
					MoveForward();
			}
			return null;
		}

		/// <summary>
		/// Retrieves cell value.
		/// Virtual method can be used to redefine how to retrieve different data sources.
		/// </summary>
		/// <param name="view"></param>
		/// <param name="row"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		protected virtual string GetCellValue(ColumnView view, int row, int column)
		{
			return view.GetRowCellDisplayText(row, view.Columns[column]);
		}

		/// <summary>
		/// Indicates whether row can be used in search or no. Needed only is Selection search option is selected.
		/// </summary>
		/// <param name="view"></param>
		/// <param name="row"></param>
		/// <returns></returns>
		private bool IsRowSearchable(ColumnView view, int row)
		{
			// Without InSelection every row qualifies. With it, the top of the selection stack
			// holds this level's selected handles. A collapsed master row qualifies when selected.
			// An expanded master row qualifies when selected and either several rows are selected
			// or, searching backward, lastState is false. Any other row qualifies only when
			// selected among several.
			if ((this.searchOptions & TextSearchOptions.InSelection) == 0)
				return true;
			int[] selectedRows = (int[]) this.selection.Peek();
			bool selected = IsRowSelected(selectedRows, row);
			GridView gridView = view as GridView;
			if (gridView != null && gridView.IsMasterRow(row) && !gridView.IsMasterRowEmpty(row))
			{
				if (!gridView.GetMasterRowExpanded(row))
				{
					if (selected)
						return true;
				}
				else
				{
					if (selected && this.searchDirection < 0)
						if (!this.lastState || selectedRows.Length > 1)
							return true;
					if (selected && selectedRows.Length > 1)
						return true;
				}
				return false;
			}
			else
				if (selected && selectedRows.Length > 1)
					return true;
			return false;
		}

		/// <summary>
		/// Initializes search process.
		/// </summary>
		/// <param name="what"></param>
		/// <param name="options"></param>
		/// <param name="expression"></param>
		/// <param name="obtainFocusedCell"></param>
		private void InitSearchProcess(string what, TextSearchOptions options, Regex expression, bool obtainFocusedCell)
		{
			this.IsSearchInitialized = true;
			this.searchText = what;
			this.searchOptions = options;
			// Direction is -1 for Backwards and +1 otherwise; it is added to column and row
			// indexes throughout the scan.
			this.searchDirection = ((this.searchOptions & TextSearchOptions.Backwards) != 0) ? -1 : 1;
			this.textSearcher = new FindReplaceUtils(what, String.Empty, options, expression);
			if ((options & TextSearchOptions.InSelection) != 0)
				InitSelection();
			InitSearchPosition(obtainFocusedCell);
		}

		/// <summary>
		/// Initializes selection.
		/// </summary>
		private void InitSelection()
		{
			// Rebuilds the stack with one entry for the main view; for grid views, group rows are
			// replaced by their data rows and duplicates are dropped.
			ColumnView mainView = (ColumnView) MainView;
			GridView gridView = mainView as GridView;
			this.selection.Clear();
			int[] mainViewSelection = mainView.GetSelectedRows();
			if (gridView != null)
			{
				ArrayList selectedRowHandles = new ArrayList();
				foreach (int rowHandle in mainViewSelection)
					RetrieveChildRowsHandles(gridView, rowHandle, selectedRowHandles);
				this.selection.Push(selectedRowHandles.ToArray(typeof (int)));
			}
			else
			{
				this.selection.Push(mainViewSelection);
			}
		}

		/// <summary>
		/// Initializes positions.
		/// </summary>
		/// <param name="obtainFocusedCell"></param>
		private void InitSearchPosition(bool obtainFocusedCell)
		{
			// Every position reset also clears the bound flag and both expansion stacks, so a new
			// pass starts with balanced stacks.
			this.IsBoundPassed = false;
			this.lastState = false;
			ClearViewInfo();

			if (obtainFocusedCell)
			{
				foreach (ColumnView view in base.Views)
				{
					if (view == FocusedView)
					{
						int[] viewLocation = ObtainViewLocation(view);
						if (viewLocation != null && viewLocation.Length >= 1)
						{
							// Pushes one state entry per element of the focused path, matching the
							// entries RestoreViewState will pop when climbing out.
							foreach (int row in viewLocation)
								UpdateViewInfo(true, false);
							// Starts at the focused column's absolute index, or at column 0 when
							// no column is focused.
							this.startPosition = new SearchPosition(viewLocation, (view.FocusedColumn != null)
								? view.FocusedColumn.AbsoluteIndex : 0);
							this.currentPosition.Clone(this.startPosition);
							break;
						}
						else
						{
							throw new MessageException("Can't obtain focused view");
						}
					}
				}
				// A backward search starting on a master row does not first descend into that
				// row's details.
				this.processMasterRow = (this.searchDirection < 0) ? false : true;
			}
			else
			{
				this.processMasterRow = true;
				UpdateViewInfo(true, false);
				// Otherwise the scan starts at row 0, column 0 of the main view. A backward search
				// in a selection instead starts at the last row and column, descending into the
				// last detail row when that row is a selected master row.
				this.currentPosition = new SearchPosition(new int[] { 0 }, 0);
				if (this.searchDirection < 0 && (this.searchOptions & TextSearchOptions.InSelection) != 0)
				{
					this.currentPosition = new SearchPosition(new int[] { MainView.DataRowCount - 1 },
						((ColumnView) MainView).Columns.Count - 1);
					if (IsRowSelected((int[]) this.selection.Peek(), MainView.DataRowCount - 1))
						MoveBackwardSelection(true);
					this.currentPosition.column = GetView(this.currentPosition.viewLocation).Columns.Count - 1;
				}
				// startPosition is made equal to the starting position so that IsEndReached can
				// tell when a cycling search has come full circle.
				this.startPosition.Clone(this.currentPosition);
			}
		}

		/// <summary>
		/// Recursively retrieves all child row handles. Used to support search in selection feature correctly.
		/// </summary>
		/// <param name="gridView"></param>
		/// <param name="rowHandle"></param>
		/// <param name="rowsCollection"></param>
		private void RetrieveChildRowsHandles(GridView gridView, int rowHandle, IList rowsCollection)
		{
			// Group rows are expanded recursively into their data row handles; each data handle is
			// added to the list only once.
			if (!gridView.IsGroupRow(rowHandle))
			{
				if (!rowsCollection.Contains(rowHandle))
					rowsCollection.Add(rowHandle);
			}
			else
			{
				for (int i = 0; i < gridView.GetChildRowCount(rowHandle); i++)
				{
					int childRowHandle = gridView.GetChildRowHandle(rowHandle, i);
					if (gridView.IsGroupRow(childRowHandle))
						RetrieveChildRowsHandles(gridView, childRowHandle, rowsCollection);
					else
					{
						if (!rowsCollection.Contains(childRowHandle))
							rowsCollection.Add(childRowHandle);
					}
				}
			}
		}

		/// <summary>
		/// Checks whether row is selected or not.
		/// </summary>
		/// <param name="selectedRows"></param>
		/// <param name="row"></param>
		/// <returns></returns>
		private bool IsRowSelected(int[] selectedRows, int row)
		{
			// A -1 anywhere in the array means every row is selected; this is how the {-1, -1}
			// entries pushed for collapsed selected master rows work.
			return (Array.IndexOf(selectedRows, row) != -1) || (Array.IndexOf(selectedRows, -1) != -1);
		}

		/// <summary>
		/// Calculates next position to use in next repeat.
		/// </summary>
		private void MoveForward()
		{
			try
			{
				// Chooses the selection-aware or the standard walk by option and direction; the
				// finally block then resets the column to the first or last column of the view now
				// reached, even if the move threw.
				if ((this.searchOptions & TextSearchOptions.InSelection) != 0)
				{
					if (this.searchDirection > 0)
						MoveForwardSelection();
					else
						MoveBackwardSelection(false);
				}
				else
					MoveForwardStandard(false);
			}
			finally
			{
					this.currentPosition.column = (this.searchDirection < 0)
						? GetView(this.currentPosition.viewLocation).Columns.Count - 1 : 0;
			}
		}

		private void MoveForwardStandard(bool onlyMasterCheck)
		{
			List<int> viewLocation = this.currentPosition.viewLocation;
			ColumnView view = GetView(viewLocation);
			GridView gridView = view as GridView;
			int currentRow = viewLocation[viewLocation.Count - 1];
			// An expandable master row, unless already handled, is entered before moving on.
			// Forward appends detail row 0; backward appends the detail's last row and recurses to
			// reach the deepest last row. Each descent pushes that row's expansion state.
			if (gridView != null && gridView.IsMasterRow(currentRow) && !gridView.IsMasterRowEmpty(currentRow)
				&& this.processMasterRow)
			{
				if (this.searchDirection > 0)
				{
					viewLocation.Add(0);
					UpdateViewInfo(gridView.GetMasterRowExpanded(currentRow), false);
				}
				else
				{
					List<int> prevViewLocation = new List<int>(viewLocation);
					prevViewLocation.Add(0);
					UpdateViewInfo(gridView.GetMasterRowExpanded(currentRow), false);
					view = GetView(prevViewLocation);
					viewLocation.Add(view.DataRowCount - 1);
					MoveForwardStandard(true);
				}
				return;
			}
			// In check-only mode, only the descent above is tried, never a row step.
			if (onlyMasterCheck)
				return;

			this.processMasterRow = true;
			int index;
			int value;
			index = 0;
			value = 0;
			// Past the last row going forward, levels are removed while the parent row is also
			// last. For example, path [2, 4] with 5 detail rows and 10 main rows drops 4, and
			// since 2 < 9 the path becomes [3].
			if (currentRow == view.DataRowCount - 1 && this.searchDirection > 0)
			{
				do
				{
					if (viewLocation.Count == 1)
					{
						// At the top level the bound is marked passed; with Cycling the path
						// restarts at row 0 with fresh state stacks.
						this.IsBoundPassed = true;
						if ((this.searchOptions & TextSearchOptions.Cycling) != 0)
						{
							viewLocation.Clear();
							ClearViewInfo();
							UpdateViewInfo(true, false);
							viewLocation.Add(0);
						}
						return;
					}
					else
					{
						index = viewLocation.Count - 1;
						viewLocation.RemoveAt(index--);
						RestoreViewState();
						value = viewLocation[index];
					}
				}
				while (value >= GetView(viewLocation).DataRowCount - 1);
				viewLocation[index] = value + 1;
			}
			else
			{
				if (currentRow == 0 && this.searchDirection < 0)
				{
					if (viewLocation.Count == 1)
					{
						this.IsBoundPassed = true;
						if ((this.searchOptions & TextSearchOptions.Cycling) != 0)
						{
							viewLocation.Clear();
							ClearViewInfo();
							UpdateViewInfo(true, false);
							viewLocation.Add(MainView.DataRowCount - 1);
							this.processMasterRow = true;
							// Cycling backward restarts at the main view's last row and descends
							// into it if it is an expandable master row.
							MoveForwardStandard(true);
						}
					}
					else
					{
						viewLocation.RemoveAt(viewLocation.Count - 1);
						RestoreViewState();
						// Returning to the parent master row with processMasterRow false lets that
						// row be searched itself without descending into it again.
						this.processMasterRow = false;
						MoveForwardStandard(true); // On zero index checking
							// if view is expandeable.
					}
				}
				else
				{
					// Moves one row in the search direction, then checks whether the new row is an
					// expandable master row to enter.
					viewLocation[viewLocation.Count - 1] = currentRow + this.searchDirection;
					MoveForwardStandard(true); // On zero index checking
						// if this view is expandable.
				}
			}
		}

		private void MoveForwardSelection()
		{
			List<int> viewLocation = this.currentPosition.viewLocation;
			ColumnView view = GetView(viewLocation);
			GridView gridView = view as GridView;
			int currentRow = viewLocation[viewLocation.Count - 1];
			int[] selectedRows = null;
			// Same walk, driven by the selection: a collapsed selected master row is entered with
			// all of its rows treated as selected; an expanded one is entered with its detail's
			// own selection; a collapsed unselected one is stepped over.
			if (gridView != null && gridView.IsMasterRow(currentRow) && !gridView.IsMasterRowEmpty(currentRow))
			{
				selectedRows = (int[]) this.selection.Peek();
				bool selected = IsRowSelected(selectedRows, currentRow);
				bool isLast = false;

				if (!gridView.GetMasterRowExpanded(currentRow))
				{
					if (selected)
					{
						viewLocation.Add(0);
						UpdateViewInfo(false, false);
						this.selection.Push(new int[] { -1, -1}); // All rows selected
					}
					else
					{
						if (currentRow == view.DataRowCount - 1)
							isLast = true;
						else
							viewLocation[viewLocation.Count - 1] = ++currentRow;
					}
				}
				else
				{
					viewLocation.Add(0);
					UpdateViewInfo(true, false);
					ColumnView childView = (ColumnView) gridView.GetDetailView(currentRow, 0);
					this.selection.Push(childView.GetSelectedRows());
				}
				if (!isLast)
					return;
			}
			int index; 

			if (currentRow == view.DataRowCount - 1)
			{
				index = 0;
				do
				{
					// Leaving a level pops its selection and selects those rows in the view again.
					// At the top level the path wraps to row 0 and the bound is marked passed,
					// whether or not Cycling is set.
					RestoreSelection(view, (int[]) this.selection.Pop());
					if (viewLocation.Count == 1)
					{
						viewLocation.Clear();
						ClearViewInfo();
						UpdateViewInfo(true, false);
						viewLocation.Add(0);
						this.IsBoundPassed = true;
						return;
					}
					else
					{
						index = viewLocation.Count - 1;
						viewLocation.RemoveAt(index--);
						RestoreViewState();
						currentRow = viewLocation[index];
						view = GetView(viewLocation);
					}
				} while (currentRow >= view.DataRowCount - 1);
				viewLocation[index] = currentRow + 1;
			}
			else
			{
				viewLocation[viewLocation.Count - 1] = currentRow + this.searchDirection;
			}
		}

		private void MoveBackwardSelection(bool onlyMasterCheck)
		{
			List<int> viewLocation = this.currentPosition.viewLocation;
			ColumnView view = GetView(viewLocation);
			GridView gridView = view as GridView;
			int currentRow = viewLocation[viewLocation.Count - 1];
			int[] selectedRows = null;
			bool isStart = false;
			// Mirror of MoveForwardSelection for backward search: a master row is entered at its
			// detail's last row, then the method recurses to reach nested last rows.
			if (gridView != null && gridView.IsMasterRow(currentRow) && !gridView.IsMasterRowEmpty(currentRow)
				&& this.processMasterRow)
			{
				selectedRows = (int[]) this.selection.Peek();
				bool selected = IsRowSelected(selectedRows, currentRow);
				if (!gridView.GetMasterRowExpanded(currentRow))
				{
					if (selected)
					{
						viewLocation.Add(0);
						UpdateViewInfo(false, false);
						viewLocation[viewLocation.Count - 1] = GetView(viewLocation).DataRowCount - 1;
						this.selection.Push(new int[] { -1, -1}); // All rows selected
						MoveBackwardSelection(true);
					}
					else
					{
						isStart = true;
					}
				}
				else
				{
					ColumnView childView = (ColumnView) gridView.GetDetailView(currentRow, 0);
					this.selection.Push(childView.GetSelectedRows());
					viewLocation.Add(childView.DataRowCount - 1);
					UpdateViewInfo(true, false);
					MoveBackwardSelection(true);
				}
				if (!isStart)
					return;
			}
			if (onlyMasterCheck && !isStart)
				return;

			this.processMasterRow = true;
			if (currentRow == 0)
			{
				RestoreSelection(view, (int[]) this.selection.Pop());
				if (viewLocation.Count == 1)
				{
					// At top-level row 0, the position returns to the start and the bound is
					// marked passed.
					this.currentPosition.Clone(this.startPosition);
					this.IsBoundPassed = true;
					return;
				}
				else
				{
					viewLocation.RemoveAt(viewLocation.Count - 1);
					RestoreViewState();
					// processMasterRow is cleared so the parent master row is searched itself but
					// not entered again.
					this.processMasterRow = false;
				}
			}
			else
			{
				viewLocation[viewLocation.Count - 1] = currentRow + this.searchDirection;
				MoveBackwardSelection(true);
			}
		}

		/// <summary>
		/// Checks whether search reached end or not.
		/// </summary>
		private bool IsBoundReached()
		{
			// Once passed, the bound stays passed until InitSearchPosition clears the flag.
			if (this.IsBoundPassed)
				return this.IsBoundPassed;
			this.IsBoundPassed = CheckBounds();
			return this.IsBoundPassed;
		}

		/// <summary>
		/// Checks whether current position has reached the end.
		/// </summary>
		/// <returns></returns>
		private bool CheckBounds()
		{
			ColumnView dataView = null;
			if (this.searchDirection > 0)
			{
				// Forward end means every level's row is the last in its view, the last row is not
				// a non-empty master row with details still ahead, and the column has moved past
				// the last column; for example, path [9] in a 10-row, 5-column view with column 5.
				for (int i = 0; i < this.currentPosition.viewLocation.Count; i++)
				{
					dataView = GetView(this.currentPosition.viewLocation.GetRange(0, i + 1));
					if (this.currentPosition.viewLocation[i] < dataView.DataRowCount - 1)
						return false;
				}

				GridView gridView = dataView as GridView;
				int row = this.currentPosition.viewLocation[this.currentPosition.viewLocation.Count - 1];
				if (gridView != null && gridView.IsMasterRow(row) && !gridView.IsMasterRowEmpty(row))
					return false;
				else
					if (this.currentPosition.column == dataView.Columns.Count)
						return true;
			}
			else
			{
				// Backward end means top-level row 0 with the column moved below 0.
				if (this.currentPosition.viewLocation.Count == 1 && this.currentPosition.viewLocation[0] == 0
					&& this.currentPosition.column == -1)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Checks whether end of search reached or not.
		/// </summary>
		/// <returns></returns>
		private bool IsEndReached()
		{
			if (IsBoundReached())
			{
				// Without Cycling, passing the bound ends the search; with Cycling, it ends only
				// once the position is back at the start.
				if ((this.searchOptions & TextSearchOptions.Cycling) == 0)
				{
					return true;
				}
				else
				{
					if (this.currentPosition == this.startPosition)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Obtains current view location.
		/// </summary>
		/// <param name="view"></param>
		/// <returns></returns>
		private int[] ObtainViewLocation(ColumnView view)
		{
			// Builds the path from the main view down to the view's focused row. The last element
			// is the focused row, with a group row replaced by its first descendant data row.
			// Earlier elements are each level's SourceRowHandle, found by walking up through
			// ParentView. For example, focused row 2 in a detail opened from master row 3 gives
			// [3, 2].
			BaseView baseView = view;
			int[] result = new int[view.DetailLevel + 1];
			int index = result.Length - 1;
			int breakHandle = view.FocusedRowHandle;
			
			GridView gridView = view as GridView;
			if (gridView != null && gridView.IsGroupRow(breakHandle))
			{
				GridView tempView;
				int tempBreakHandle;
				do
				{
					tempView = gridView;
					tempBreakHandle = gridView.GetChildRowHandle(breakHandle, 0);
					breakHandle = tempBreakHandle;
				}
				while (tempView.IsGroupRow(tempBreakHandle));
			}
			result[index] = breakHandle;
			index--;
			for (;index >= 0; index--)
			{
				result[index] = baseView.SourceRowHandle;
				baseView = baseView.ParentView;
			}
			return result;
		}

		/// <summary>
		/// Retrieves view based on collection of view positions.
		/// </summary>
		/// <param name="viewLocation"></param>
		/// <returns></returns>
		private ColumnView GetView(List<int> viewLocation)
		{
			// Follows every element but the last as a master row, expanding it and taking the
			// detail of relation 0; it stops at the first non-master row and returns the view
			// reached. Rows along the path are left expanded.
			ColumnView view = MainView as ColumnView;
			if (viewLocation.Count > 1)
			{
				GridView gridView = MainView as GridView;
				for (int i = 0; i < viewLocation.Count - 1 && gridView != null; i++)
				{
					if (!gridView.IsMasterRow(viewLocation[i]))
						break;
					gridView.SetMasterRowExpanded(viewLocation[i], true);
					view = gridView.GetDetailView(viewLocation[i], 0) as ColumnView;
					gridView = view as GridView;
				}
			}
			return view;
		}

		/// <summary>
		/// Marks found row.
		/// </summary>
		/// <param name="viewLocation"></param>
		/// <param name="column"></param>
		private void MarkTargetCell(List<int> viewLocation, int column)
		{
			try
			{
				// While set, UpdateSelection forwards nothing, so the programmatic focus changes
				// below raise no external selection notifications; the finally block always clears
				// it.
				this.InMarkProcess = true;
				ColumnView view = GetView(viewLocation);
				CardView cardView = view as CardView;
				GridView gridView = view as GridView;
				int row = viewLocation[viewLocation.Count - 1];

				if (view != MainView)
				{
					// For a target in a detail view, the grid's vertical scroll bar is moved to
					// the top-level row when the target is in a card view or its row is not fully
					// visible.
					if (cardView != null || (gridView != null && gridView.IsRowVisible(row) != RowVisibleState.Visible))
						vScrollBar.Value = viewLocation[0];
				}
				view.FocusedRowHandle = row;
				view.FocusedColumn = view.Columns[column];
				this.FocusedView = view;
				view.ClearSelection();
				// With InvertSelection set, the cell is focused but neither selected nor given
				// input focus; cell multi-select selects just the cell, otherwise the whole row is
				// selected.
				if (gridView != null && !gridView.OptionsSelection.InvertSelection)
				{
					if (gridView.OptionsSelection.MultiSelect && gridView.OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect)
						gridView.SelectCell(row, view.FocusedColumn);
					else
						gridView.SelectRow(row);
					view.Focus();
				}
			}
			finally
			{
				this.InMarkProcess = false;
			}
		}

		/// <summary>
		/// Retrieves message to display in status bar.
		/// </summary>
		/// <param name="status"></param>
		private void ProcessResult(SearchStatus status)
		{
			// The status bar text is FindStatus formatted with the search text, plus a suffix for
			// NotFound and StartReached; every status except Found is shown highlighted.
			string message = String.Format(StringsRes.FindStatus, this.searchText);
			switch (status)
			{
				case SearchStatus.NotFound:
					message = message + " " + StringsRes.NotFoundStatus;
					break;
				case SearchStatus.StartReached:
					message = message + " " + StringsRes.PassedEnd;
					break;
			}
			if (status != SearchStatus.Found)
				ServiceManager.StatusBar.SetText(message, SystemColors.HighlightText, SystemColors.Highlight);
			else
				ServiceManager.StatusBar.SetText(message);
		}

		/// <summary>
		/// Restores selection.
		/// </summary>
		/// <param name="view"></param>
		/// <param name="selectedRows"></param>
		private void RestoreSelection(ColumnView view, int[] selectedRows)
		{
			foreach (int selectedRow in selectedRows)
				view.SelectRow(selectedRow);
		}

		/// <summary>
		/// Restores expanding of master rows to state.
		/// </summary>
		private void RestoreViewState()
		{
			// Called after a level is removed, so the last handle is the parent master row. One
			// entry is popped from each stack in pairs. A true status, meaning a match was found
			// beneath the row, keeps it expanded; otherwise its recorded state is restored, and
			// lastState keeps that state for IsRowSearchable.
			List<int> viewLocation = this.currentPosition.viewLocation;
			GridView view = GetView(viewLocation) as GridView;
			int currentRow = viewLocation[viewLocation.Count - 1];
			this.lastState = (bool) this.states.Pop();
			if (view != null)
			{
				if ((bool) this.statuses.Pop())
					view.SetMasterRowExpanded(currentRow, true);
				else
					view.SetMasterRowExpanded(currentRow, this.lastState);
			}
		}

		/// <summary>
		/// Clears views info collections.
		/// </summary>
		private void ClearViewInfo()
		{
			this.states.Clear();
			this.statuses.Clear();
		}

		/// <summary>
		/// Updates views information.
		/// </summary>
		/// <param name="expanded"></param>
		/// <param name="searchState"></param>
		private void UpdateViewInfo(bool expanded, bool searchState)
		{
			// states records whether a master row was expanded when the search entered it, and
			// statuses whether a match was found beneath it; both stacks are always pushed and
			// popped together.
			this.states.Push(expanded);
			this.statuses.Push(searchState);
		}

		/// <summary>
		/// Obtains current table name if possible.
		/// </summary>
		/// <param name="viewLocation"></param>
		/// <returns></returns>
		private string ObtainTableName(List<int> viewLocation)
		{
			// A single-table DataSet gives the table name, top-level rows of other sources give
			// "Table", and nested rows give the ToString of their parent row object.
			string result = String.Empty;
			DataSet ds = DataSource as DataSet;
			if (ds != null && ds.Tables.Count == 1)
			{
				result = ds.Tables[0].TableName;
			}
			else
				if (viewLocation.Count == 1)
				{
					result = "Table";
				}
				else
				{
					List<int> tempList = viewLocation.GetRange(0, viewLocation.Count - 1);
					ColumnView view = GetView(tempList);
					result = view.GetRow(tempList[tempList.Count - 1]).ToString();
				}
			return result;
		}

		/// <summary>
		/// Retrieves an active document.
		/// </summary>
		/// <returns></returns>
		private IDocument RetrieveDocument()
		{
			IWindow window = ServiceManager.Windows.GetWindowFromControl(this);
			if (window is IDocumentWindow)
				return ((IDocumentWindow) window).Document;
			else
				return null;
		}
		#endregion
		#region Event handling
		/// <summary>
		/// Names of the columns in which matches count; null means all columns.
		/// </summary>
		private List<string> columnsToSearch;
		public List<string> ColumnsToSearch
		{
			get { return this.columnsToSearch; }
			set { this.columnsToSearch = value; }
		}

		/// <summary>
		/// When false, the next move treats the current master row as already handled and does not
		/// descend into it.
		/// </summary>
		private bool processMasterRow = true;
		private EventHandler externalSelectionHandler;
		/// <summary>
		/// Together with characters 0 through 32, these make up the delimiters array built by
		/// InitDelimiters.
		/// </summary>
		private static string DefaultDelimiters = ";.,:'\"{}[]()?!@#$%^&*-+=|\\/<>";

		private void RegisterEventListeners()
		{
			// Every subscribed view is recorded, so unsubscribing reaches exactly the views that
			// were subscribed, even after the set of views changes.
			foreach (ColumnView view in base.Views)
			{
				RegisterViewEvents(view);
				this.subscribedViews.Add(view);
			}
		}

		private void UnregisterEventListeners()
		{
			foreach (ColumnView view in this.subscribedViews)
				UnregisterViewEvents(view);
			this.subscribedViews.Clear();
		}

		private void RegisterViewEvents(ColumnView view)
		{
			GridView gridView = view as GridView;
			view.FocusedColumnChanged += this.focusedColumnChangedHandler;
			view.FocusedRowChanged += this.focusedRowChangedHandler;
			if (gridView != null)
			{
				gridView.MasterRowExpanded  += this.viewMasterRowExpandedHandler;
				gridView.MasterRowCollapsing += this.viewMasterRowCollapsingHandler;
			}
		}

		private void UnregisterViewEvents(ColumnView view)
		{
			GridView gridView = view as GridView;
			view.FocusedColumnChanged -= this.focusedColumnChangedHandler;
			view.FocusedRowChanged -= this.focusedRowChangedHandler;
			if (gridView != null)
			{
				gridView.MasterRowExpanded -= this.viewMasterRowExpandedHandler;
				gridView.MasterRowCollapsing -= this.viewMasterRowCollapsingHandler;
			}
		}

		private void UpdateSelection()
		{
			// Forwards focus changes to the external handler with null sender and arguments,
			// except while MarkTargetCell is moving the focus.
			if (!this.InMarkProcess && this.externalSelectionHandler != null)
				this.externalSelectionHandler(null, null);
		}

		private void InitDelimiters()
		{
			// Indexes 0 through 32 hold characters 0 through 32, and the punctuation follows from
			// index 33; with 29 punctuation characters the array holds 62.
			this.delimiters = new char[((DefaultDelimiters != null) ? DefaultDelimiters.Length : 0) + 32 + 1];
			for (int i = 0; i <= 32; i++)
			{
				this.delimiters[i] = (char) i;
			}
			if (DefaultDelimiters != null)
			{
				for (int j = 0; j < DefaultDelimiters.Length; j++)
				{
					this.delimiters[32 + j + 1] = DefaultDelimiters[j];
				}
			}
		}
		#endregion
		#region Internal handlers

		private void GridView_MasterRowExpanded(object sender, CustomMasterRowEventArgs e)
		{
			// Detail views that appear when a row is expanded are subscribed, and collapsing a row
			// unsubscribes its detail before it goes away.
			BaseView view = ((GridView) sender).GetDetailView(e.RowHandle, e.RelationIndex);
			this.RegisterViewEvents((ColumnView) view);
			this.subscribedViews.Add(view);
		}

		private void GridView_MasterRowCollapsing(object sender, MasterRowCanExpandEventArgs e)
		{
			BaseView view = ((GridView) sender).GetDetailView(e.RowHandle, e.RelationIndex);
			this.UnregisterViewEvents((ColumnView) view);
			this.subscribedViews.Remove(view);
		}

		private void FocusedColumnChangedHandler(object sender, FocusedColumnChangedEventArgs e)
		{
			UpdateSelection();
		}

		private void FocusedRowChangedHandler(object sender, FocusedRowChangedEventArgs e)
		{
			UpdateSelection();
		}
		#endregion
		#region Construction/Destruction

		/// <summary>
		/// Creates GridControl.
		/// </summary>
		public CustomGridControl()
			: base()
		{
			base.UseDisabledStatePainter = false;
			this.MouseUp += new MouseEventHandler(this.gridControl_MouseUp);
			InitDelimiters();
			// The handlers are created once and stored, so that += and -= always use the same
			// delegate instances.
			this.focusedColumnChangedHandler = new FocusedColumnChangedEventHandler(FocusedColumnChangedHandler);
			this.focusedRowChangedHandler = new FocusedRowChangedEventHandler(FocusedRowChangedHandler);
			this.viewMasterRowExpandedHandler = new CustomMasterRowEventHandler(GridView_MasterRowExpanded);
			this.viewMasterRowCollapsingHandler = new MasterRowCanExpandEventHandler(GridView_MasterRowCollapsing);
		}
		#endregion
		#region Fields

		private bool editImmediatelly;
		private char[] delimiters;
		/// <summary>
		/// One array of selected row handles per nesting level of the current search path; the top
		/// of the stack belongs to the current level.
		/// </summary>
		private readonly Stack selection = new Stack();
		private readonly Stack states = new Stack();
		private readonly Stack statuses = new Stack();
		/// <summary>
		/// startPosition marks where a pass began, and currentPosition is the cell the scan will
		/// read next.
		/// </summary>
		private SearchPosition startPosition = new SearchPosition(new int[1], 0);
		private SearchPosition currentPosition = new SearchPosition(new int[1], 0);
		private TextSearchOptions searchOptions;
		private string searchText;
		private int searchDirection;
		private FindReplaceUtils textSearcher;
		private bool firstSearch;
		/// <summary>
		/// Set by InitSearchProcess and cleared by Find on an empty main view; while false,
		/// FindNext only reports not found.
		/// </summary>
		private bool IsSearchInitialized;
		private bool IsBoundPassed;
		private bool InMarkProcess;
		private bool lastState;
		private bool allowDisplayCurrentText = true;
		private PopupMenu popupMenu;
		private readonly ArrayList subscribedViews = new ArrayList();
		private VCrkScrollBar vScrollBar;
		private readonly FocusedColumnChangedEventHandler focusedColumnChangedHandler;
		private readonly FocusedRowChangedEventHandler focusedRowChangedHandler;
		private readonly CustomMasterRowEventHandler viewMasterRowExpandedHandler;
		private readonly MasterRowCanExpandEventHandler viewMasterRowCollapsingHandler;
		#endregion
	} // class CustomGridControl
} // namespace Devart.Shell.Controls
