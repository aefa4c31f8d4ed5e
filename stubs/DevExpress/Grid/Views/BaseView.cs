// Stand-in for DevExpress.XtraGrid.Views.Base.BaseView (outside library not available): a view of the grid control's
// data; keeps its update lock, parent/detail links and forwards mouse and keys from the control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Base.Handler;
using DevExpress.XtraGrid.Views.Base.ViewInfo;

namespace DevExpress.XtraGrid.Views.Base
{
	public enum SynchronizationMode { None, Full, Columns, Data, Layout, Visual }

	/// <summary>Where a detail view hangs: its master view and row.</summary>
	public class MasterRowInfo
	{
		public MasterRowInfo(int parentControllerRow, int relationIndex)
		{
			ParentControllerRow = parentControllerRow;
			RelationIndex = relationIndex;
		}
		public int ParentControllerRow { get; private set; }
		public int RelationIndex { get; private set; }
	}

	public class ViewParentInfo
	{
		public ViewParentInfo(BaseView parentView, MasterRowInfo masterRow)
		{
			ParentView = parentView;
			MasterRow = masterRow;
		}
		public BaseView ParentView { get; private set; }
		public MasterRowInfo MasterRow { get; private set; }
	}

	public abstract class BaseView : Component, ISupportInitialize
	{
		GridControl gridControl;
		int lockUpdate;
		int lockDataUpdate;
		int lockSynchronization;
		bool initializing;
		BaseViewHandler handler;
		BorderStyles borderStyle = BorderStyles.Default;

		protected BaseView()
		{
			Name = string.Empty;
			SourceRowHandle = DevExpress.Data.DataController.InvalidRow;
		}

		#region Properties
		public string Name { get; set; }
		public object Tag { get; set; }

		public GridControl GridControl
		{
			get { return gridControl; }
			set { SetGridControl(value); }
		}

		protected internal virtual void SetGridControl(GridControl control)
		{
			if (gridControl == control) return;
			gridControl = control;
			OnGridControlChanged();
		}

		protected virtual void OnGridControlChanged() { }

		public BaseView ParentView { get { return ParentInfo == null ? null : ParentInfo.ParentView; } }
		public ViewParentInfo ParentInfo { get; internal set; }
		/// <summary>The master row this detail view belongs to (row handle in the parent view).</summary>
		public int SourceRowHandle { get; internal set; }
		public int DetailLevel { get { return ParentView == null ? 0 : ParentView.DetailLevel + 1; } }
		public bool IsDetailView { get { return ParentView != null; } }
		public virtual bool IsEmpty { get { return RowCount == 0; } }
		public abstract int RowCount { get; }
		public abstract int DataRowCount { get; }

		public BorderStyles BorderStyle
		{
			get { return borderStyle; }
			set { borderStyle = value; Invalidate(); }
		}

		public UserLookAndFeel LookAndFeel { get { return gridControl == null ? null : gridControl.LookAndFeel; } }

		public bool IsFocusedView { get { return gridControl != null && gridControl.FocusedView == this; } }

		protected static Keys ModifierKeys { get { return Control.ModifierKeys; } }

		protected internal BaseViewInfo ViewInfo { get { return ViewInfoCore; } }
		protected internal virtual BaseViewInfo ViewInfoCore { get { return null; } }

		protected internal virtual BaseViewHandler Handler
		{
			get
			{
				if (handler == null)
					handler = CreateHandler();
				return handler;
			}
		}

		protected virtual BaseViewHandler CreateHandler() { return new BaseViewHandler(this); }

		protected internal virtual bool CanSynchronized { get { return false; } }
		protected internal virtual bool CanCalculateLayout { get { return gridControl != null && !initializing && lockUpdate == 0; } }
		#endregion

		#region Update lock
		public bool IsLockUpdate { get { return lockUpdate > 0; } }

		public virtual void BeginUpdate() { lockUpdate++; }

		public virtual void EndUpdate()
		{
			if (lockUpdate == 0) return;
			lockUpdate--;
			EndUpdateCore(lockUpdate == 0);
		}

		public virtual void CancelUpdate() { if (lockUpdate > 0) lockUpdate--; }

		/// <summary>Runs when an update level ends; synchronized is true when the last level ended.</summary>
		protected internal virtual void EndUpdateCore(bool synchronized)
		{
			if (lockUpdate == 0)
				LayoutChanged();
		}

		public virtual void BeginDataUpdate()
		{
			lockDataUpdate++;
			BeginUpdate();
		}

		public virtual void EndDataUpdate() { EndDataUpdateCore(false); }

		protected internal virtual void EndDataUpdateCore(bool sortOnly)
		{
			if (lockDataUpdate > 0) lockDataUpdate--;
			if (lockDataUpdate == 0)
				OnDataUpdateEnded(sortOnly);
			EndUpdate();
		}

		protected bool IsDataUpdateLocked { get { return lockDataUpdate > 0; } }
		protected virtual void OnDataUpdateEnded(bool sortOnly) { }

		protected internal virtual void BeginSynchronization() { lockSynchronization++; }
		protected internal virtual void EndSynchronization() { if (lockSynchronization > 0) lockSynchronization--; }
		protected bool IsSynchronizationLocked { get { return lockSynchronization > 0; } }
		protected internal virtual void OnViewPropertiesChanged(SynchronizationMode mode) { }

		public virtual void BeginInit() { initializing = true; }

		public virtual void EndInit()
		{
			initializing = false;
			OnLoaded();
		}

		protected virtual void OnLoaded() { LayoutChanged(); }
		protected internal virtual void CheckLoaded() { }
		#endregion

		#region Layout and painting
		public virtual void LayoutChanged()
		{
			if (gridControl != null && !IsLockUpdate)
				gridControl.OnViewLayoutChanged(this);
		}

		public virtual void Invalidate()
		{
			if (gridControl != null && !IsLockUpdate)
				gridControl.Invalidate();
		}

		protected internal virtual ViewDrawArgs CreateDrawArgs(DXPaintEventArgs e, GraphicsCache cache)
		{
			if (cache == null)
				cache = new GraphicsCache(e);
			return new ViewDrawArgs(cache, ViewInfo, ViewInfo == null ? Rectangle.Empty : ViewInfo.Bounds);
		}

		/// <summary>Paints the view into the given bounds of the grid control.</summary>
		protected internal virtual void Draw(DXPaintEventArgs e, Rectangle bounds) { }

		public BaseHitInfo CalcHitInfo(Point pt) { return CalcHitInfoCore(pt); }
		protected virtual BaseHitInfo CalcHitInfoCore(Point pt) { return ViewInfo == null ? new BaseHitInfo(pt) : ViewInfo.CalcHitInfo(pt); }

		public void Focus()
		{
			if (gridControl == null) return;
			gridControl.FocusedView = this;
			gridControl.Focus();
		}
		#endregion

		#region Copies
		/// <summary>Makes an empty view of the same kind, used for detail views.</summary>
		protected internal virtual BaseView CreateInstance()
		{
			return (BaseView)Activator.CreateInstance(GetType());
		}

		#endregion

		#region Mouse and keys
		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseUp;
		public event MouseEventHandler MouseMove;
		public event EventHandler DoubleClick;
		public event KeyEventHandler KeyDown;
		public event KeyPressEventHandler KeyPress;

		protected internal virtual void RaiseMouseDown(MouseEventArgs e) { if (MouseDown != null) MouseDown(this, e); }
		protected internal virtual void RaiseMouseUp(MouseEventArgs e) { if (MouseUp != null) MouseUp(this, e); }
		protected internal virtual void RaiseMouseMove(MouseEventArgs e) { if (MouseMove != null) MouseMove(this, e); }
		protected internal virtual void RaiseDoubleClick(EventArgs e) { if (DoubleClick != null) DoubleClick(this, e); }
		protected internal virtual void RaiseKeyDown(KeyEventArgs e) { if (KeyDown != null) KeyDown(this, e); }
		protected internal virtual void RaiseKeyPress(KeyPressEventArgs e) { if (KeyPress != null) KeyPress(this, e); }
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && gridControl != null)
				gridControl.OnViewDisposed(this);
			base.Dispose(disposing);
		}
	}
}
