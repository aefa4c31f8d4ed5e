// Stand-in for DevExpress.XtraGrid.GridControl (outside library not available): a control that binds its data source
// to its main view, paints that view plainly, scrolls it with a vertical scroll bar, and hands mouse and keys to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Scrolling;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;

namespace DevExpress.XtraGrid
{
	/// <summary>The views registered in a grid control.</summary>
	public class ViewCollection : CollectionBase
	{
		readonly GridControl owner;
		public ViewCollection(GridControl owner) { this.owner = owner; }
		public BaseView this[int index] { get { return (BaseView)List[index]; } }
		public int Add(BaseView view) { return List.Contains(view) ? List.IndexOf(view) : List.Add(view); }
		public void AddRange(BaseView[] views) { foreach (BaseView v in views) Add(v); }
		public void Remove(BaseView view) { if (List.Contains(view)) List.Remove(view); }
		public bool Contains(BaseView view) { return List.Contains(view); }
		public int IndexOf(BaseView view) { return List.IndexOf(view); }

		protected override void OnInsertComplete(int index, object value)
		{
			if (owner != null && ((BaseView)value).GridControl != owner)
				((BaseView)value).SetGridControl(owner);
		}
	}

	/// <summary>All views a grid control currently shows, detail views included.</summary>
	public class BaseViewCollection : ReadOnlyCollectionBase
	{
		internal BaseViewCollection() { }
		public BaseView this[int index] { get { return (BaseView)InnerList[index]; } }
		internal void Add(BaseView view) { if (!InnerList.Contains(view)) InnerList.Add(view); }
		internal void Remove(BaseView view) { InnerList.Remove(view); }
		public bool Contains(BaseView view) { return InnerList.Contains(view); }
	}

	public class GridControl : Control, ISupportInitialize, IPrintableTable, INavigatorActions
	{
		/// <summary>Tracks a column header being dragged to a new position or to the group panel.</summary>
		public class GridDragController
		{
			public bool IsDragging { get { return DragObject != null; } }
			public object DragObject { get; private set; }
			public void StartDrag(object dragObject) { DragObject = dragObject; }
			public void CancelDrag() { DragObject = null; }
			internal object EndDrag()
			{
				object o = DragObject;
				DragObject = null;
				return o;
			}
		}

		object dataSource;
		string dataMember = string.Empty;
		BaseView mainView;
		BaseView defaultView;
		BaseView focusedView;
		readonly ViewCollection viewCollection;
		readonly BaseViewCollection views = new BaseViewCollection();
		readonly RepositoryItemCollection repositoryItems = new RepositoryItemCollection();
		readonly VCrkScrollBar scrollBar;
		bool initializing;
		int lockScroll;

		public GridControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw
				| ControlStyles.Selectable, true);
			viewCollection = new ViewCollection(this);
			LookAndFeel = new UserLookAndFeel(this);
			DragController = new GridDragController();
			EmbeddedNavigator = new ControlNavigator();
			EmbeddedNavigator.NavigatableControl = this;
			TabStop = true;
			scrollBar = new VCrkScrollBar();
			scrollBar.Dock = DockStyle.Right;
			scrollBar.Visible = false;
			scrollBar.ValueChanged += OnScrollBarValueChanged;
			Controls.Add(scrollBar);
			Size = new Size(400, 200);
		}

		#region Data and views
		public object DataSource
		{
			get { return dataSource; }
			set
			{
				if (dataSource == value) return;
				dataSource = value;
				BindMainView();
			}
		}

		public string DataMember
		{
			get { return dataMember; }
			set
			{
				dataMember = value ?? string.Empty;
				BindMainView();
			}
		}

		void BindMainView()
		{
			if (initializing) return;
			ColumnView view = mainView as ColumnView;
			if (view != null)
				view.SetDataSource(dataSource, dataMember);
		}

		public BaseView MainView
		{
			get { return mainView; }
			set
			{
				if (mainView == value) return;
				if (mainView != null) views.Remove(mainView);
				mainView = value;
				if (value != null)
				{
					if (value.GridControl != this) value.SetGridControl(this);
					viewCollection.Add(value);
					views.Add(value);
				}
				focusedView = value;
				BindMainView();
				OnViewLayoutChanged(value);
			}
		}

		/// <summary>The view printed and exported; the main view unless set otherwise.</summary>
		public BaseView DefaultView { get { return defaultView ?? mainView; } }

		public void SetDefaultView(BaseView view) { defaultView = view == mainView ? null : view; }

		public BaseView FocusedView
		{
			get { return focusedView ?? mainView; }
			set
			{
				if (focusedView == value) return;
				focusedView = value;
				Invalidate();
			}
		}

		public ViewCollection ViewCollection { get { return viewCollection; } }
		public BaseViewCollection Views { get { return views; } }
		public RepositoryItemCollection RepositoryItems { get { return repositoryItems; } }
		public ControlNavigator EmbeddedNavigator { get; private set; }
		public IDXMenuManager MenuManager { get; set; }
		public UserLookAndFeel LookAndFeel { get; private set; }
		public bool ServerMode { get; set; }
		public bool UseDisabledStatePainter { get; set; }
		protected internal GridDragController DragController { get; private set; }

		/// <summary>The view the navigator works on: the focused view.</summary>
		protected internal ColumnView NavView { get { return FocusedView as ColumnView; } }

		/// <summary>
		/// Any point inside the client area gives the main view in this stub. DevExpress returns
		/// the view under the point, and that can be a detail view.
		/// </summary>
		public BaseView GetViewAt(Point pt) { return ClientRectangle.Contains(pt) ? mainView : null; }

		internal void OnDetailViewCreated(BaseView view) { views.Add(view); }
		internal void OnDetailViewRemoved(BaseView view)
		{
			views.Remove(view);
			if (focusedView == view) FocusedView = mainView;
		}

		internal void OnViewDisposed(BaseView view)
		{
			views.Remove(view);
			viewCollection.Remove(view);
			if (mainView == view) mainView = null;
			if (focusedView == view) focusedView = null;
			if (defaultView == view) defaultView = null;
		}
		#endregion

		#region Navigator
		bool INavigatorActions.IsActionEnabled(NavigatorButtonType type)
		{
			ColumnView view = NavView;
			if (view == null) return false;
			switch (type)
			{
				case NavigatorButtonType.First:
				case NavigatorButtonType.Prev:
				case NavigatorButtonType.PrevPage:
					return view.RowCount > 0 && view.GetVisibleIndex(view.FocusedRowHandle) > 0;
				case NavigatorButtonType.Next:
				case NavigatorButtonType.NextPage:
				case NavigatorButtonType.Last:
					return view.RowCount > 0 && view.GetVisibleIndex(view.FocusedRowHandle) < view.RowCount - 1;
				case NavigatorButtonType.EndEdit:
				case NavigatorButtonType.CancelEdit:
					return view.IsEditing;
				case NavigatorButtonType.Edit:
					return !view.IsEditing && view.Editable;
				// Append, Remove and other buttons stay disabled in this stub, unlike the
				// DevExpress navigator, which can add and delete records.
				default:
					return false;
			}
		}

		void INavigatorActions.DoAction(NavigatorButtonType type)
		{
			ColumnView view = NavView;
			if (view == null) return;
			switch (type)
			{
				case NavigatorButtonType.First: view.MoveFirst(); break;
				case NavigatorButtonType.Prev: view.MovePrev(); break;
				// The page buttons move by a fixed ten rows here, whereas the DevExpress navigator
				// moves by a page of visible rows.
				case NavigatorButtonType.PrevPage: view.MoveBy(-10); break;
				case NavigatorButtonType.Next: view.MoveNext(); break;
				case NavigatorButtonType.NextPage: view.MoveBy(10); break;
				case NavigatorButtonType.Last: view.MoveLast(); break;
				case NavigatorButtonType.Edit: view.ShowEditor(); break;
				case NavigatorButtonType.EndEdit: view.CloseEditor(); break;
				case NavigatorButtonType.CancelEdit: view.HideEditor(); break;
			}
		}
		#endregion

		#region Init
		public virtual void BeginInit() { initializing = true; }

		public virtual void EndInit()
		{
			initializing = false;
			BindMainView();
			OnViewLayoutChanged(mainView);
		}
		#endregion

		#region Layout and painting
		internal Rectangle GetViewBounds()
		{
			Rectangle r = ClientRectangle;
			if (scrollBar.Visible) r.Width -= scrollBar.Width;
			return r;
		}

		internal void OnViewLayoutChanged(BaseView view)
		{
			if (view != mainView || view == null) return;
			UpdateScrollBar();
			Invalidate();
		}

		void UpdateScrollBar()
		{
			GridView view = mainView as GridView;
			if (view == null || view.ViewInfo == null)
			{
				scrollBar.Visible = false;
				return;
			}
			lockScroll++;
			try
			{
				if (!view.ViewInfo.IsReady)
					view.ViewInfo.Calc(null, GetViewBounds());
				int capacity = view.ViewInfo.VisibleRowCapacity;
				bool needed = view.RowCount > capacity;
				if (scrollBar.Visible != needed)
				{
					scrollBar.Visible = needed;
					view.ViewInfo.Calc(null, GetViewBounds());
					capacity = view.ViewInfo.VisibleRowCapacity;
				}
				if (needed)
				{
					scrollBar.Minimum = 0;
					scrollBar.LargeChange = Math.Max(1, capacity);
					scrollBar.SmallChange = 1;
					scrollBar.Maximum = Math.Max(0, view.RowCount - 1);
					scrollBar.Value = Math.Min(view.TopRowIndex, Math.Max(0, scrollBar.Maximum - scrollBar.LargeChange + 1));
				}
			}
			finally
			{
				lockScroll--;
			}
		}

		void OnScrollBarValueChanged(object sender, EventArgs e)
		{
			if (lockScroll > 0) return;
			GridView view = mainView as GridView;
			if (view == null) return;
			if (view.IsEditing) view.CloseEditor();
			view.TopRowIndex = scrollBar.Value;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (mainView == null)
			{
				e.Graphics.FillRectangle(SystemBrushes.Window, ClientRectangle);
				return;
			}
			mainView.Draw(new DXPaintEventArgs(e), GetViewBounds());
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (mainView is GridView && ((GridView)mainView).ViewInfo.IsReady)
				((GridView)mainView).ViewInfo.Calc(null, GetViewBounds());
			UpdateScrollBar();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}
		#endregion

		#region Mouse and keys
		/// <summary>
		/// Mouse input always goes to the focused view in this stub, rather than to the view under
		/// the pointer as in DevExpress.
		/// </summary>
		BaseView MouseView { get { return FocusedView; } }

		static DXMouseEventArgs ToDX(MouseEventArgs e) { return DXMouseEventArgs.GetMouseArgs(e); }

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Focused && !ContainsFocus) Focus();
			base.OnMouseDown(e);
			BaseView view = MouseView;
			if (view == null) return;
			DXMouseEventArgs args = ToDX(e);
			view.RaiseMouseDown(args);
			if (!args.Handled) view.Handler.OnMouseDown(args);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			BaseView view = MouseView;
			if (view == null) return;
			DXMouseEventArgs args = ToDX(e);
			view.RaiseMouseUp(args);
			if (!args.Handled) view.Handler.OnMouseUp(args);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			BaseView view = MouseView;
			if (view == null) return;
			DXMouseEventArgs args = ToDX(e);
			view.RaiseMouseMove(args);
			if (!args.Handled) view.Handler.OnMouseMove(args);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			BaseView view = MouseView;
			if (view == null) return;
			view.Handler.OnMouseWheel(e);
			UpdateScrollBar();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			BaseView view = MouseView;
			if (view != null)
				view.Handler.OnMouseLeave(e);
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			BaseView view = MouseView;
			if (view == null) return;
			Point pt = PointToClient(Control.MousePosition);
			DXMouseEventArgs args = new DXMouseEventArgs(MouseButtons.Left, 2, pt.X, pt.Y, 0);
			view.RaiseDoubleClick(args);
			if (!args.Handled) view.Handler.OnDoubleClick(args);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right:
				case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
				case Keys.Enter: case Keys.Escape:
					return true;
				case Keys.Tab:
					GridView view = MouseView as GridView;
					return view != null && view.OptionsNavigation.UseTabKey;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			BaseView view = MouseView;
			if (view == null || e.Handled) return;
			view.RaiseKeyDown(e);
			if (!e.Handled && view.Handler.OnKeyDown(e))
				e.Handled = true;
			UpdateScrollBar();
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			BaseView view = MouseView;
			if (view == null || e.Handled) return;
			view.RaiseKeyPress(e);
			if (!e.Handled && view.Handler.OnKeyPress(e))
				e.Handled = true;
		}
		#endregion

		#region Printing
		public virtual void ShowPrintPreview()
		{
			PrintableComponentLink link = new PrintableComponentLink();
			link.Component = this;
			link.ShowPreviewDialog(this, LookAndFeel);
		}

		public void Print()
		{
			PrintableComponentLink link = new PrintableComponentLink();
			link.Component = this;
			link.Print();
		}

		string IPrintableTable.Title { get { return Name; } }

		IList<string> IPrintableTable.GetHeaders()
		{
			List<string> headers = new List<string>();
			ColumnView view = DefaultView as ColumnView;
			if (view != null)
				foreach (GridColumn c in view.VisibleColumns)
					headers.Add(c.Caption);
			return headers;
		}

		IList<string[]> IPrintableTable.GetRows()
		{
			List<string[]> rows = new List<string[]>();
			ColumnView view = DefaultView as ColumnView;
			if (view == null) return rows;
			GridView grid = view as GridView;
			for (int i = 0; i < view.RowCount; i++)
			{
				int handle = view.GetVisibleRowHandle(i);
				if (grid != null && grid.IsGroupRow(handle))
				{
					rows.Add(new string[] { new string(' ', grid.GetRowLevel(handle) * 2) + grid.GetGroupRowDisplayText(handle) });
					continue;
				}
				List<string> cells = new List<string>();
				foreach (GridColumn c in view.VisibleColumns)
					cells.Add(view.GetRowCellDisplayText(handle, c));
				rows.Add(cells.ToArray());
			}
			return rows;
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (BaseView view in new ArrayList(viewCollection))
					view.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
