/*
 * Hosts the editor's quick-info and parameter-info hint as a popup that tells the DevExpress bar
 * system it never needs closing on lost focus, outer clicks or menu clicks. Showing registers the
 * window with CompletionWindowManager and closing unregisters it. For parameter-info and
 * CustomQuickInfo providers, UpdateHint recomputes the position before the base class shows the
 * hint. Hiding sets CloseOnMouseLeave, and DoShow reads that flag to decide whether a quick-info
 * popup control is enabled. When the application loses activation the hint hides itself.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using QWhale.Editor;
using DevExpress.XtraBars.Controls;
using DevExpress.XtraBars;
using QWhale.Editor.CodeCompletion;

namespace Devart.Shell {
	internal class CompletionInfoForm : CodeCompletionHint, IBarObject {
		private const int WM_ACTIVATEAPP = 0x001C;

		public CompletionInfoForm(ISyntaxEdit owner)
			: base(owner) {
		}

		protected override CreateParams CreateParams {
			get {
				CreateParams result = base.CreateParams;
				// Clearing ExStyle drops every extended window style the base class set.
				result.ExStyle = 0;
				return result;
			}
		}

		protected override Control CreatePopupControl() {
			CompletionInfoControl res = new CompletionInfoControl(this);
			// Wheel events over the inner control are handled by this form's DoMouseWheel.
			res.MouseWheel += new MouseEventHandler(this.DoMouseWheel);
			return res;
		}

		#region Implementation of IBarObject

		public bool IsBarObject {
			get { return true; }
		}

		public bool ShouldCloseOnLostFocus(Control newFocus) {
			return false;
		}

		public bool ShouldCloseOnOuterClick(MouseInfoArgs e) {
			return false;
		}

		public BarManager Manager {
			get { return ServiceManager.Globals["BarManager"] as BarManager; }
		}
		public BarMenuCloseType ShouldCloseMenuOnClick(MouseInfoArgs e, Control child) {
			return BarMenuCloseType.None;
		}

		#endregion


		public override void Close(bool accept, bool setFocus) {
			// Closing a hidden hint does nothing, so only a shown window is unregistered.
			if (!Visible)
				return;

			CompletionWindowManager.Instance.UnregisterWindow(this);

			base.Close(accept, setFocus);
		}

		protected override void DoHide() {
			base.DoHide();
			// While this flag stays set, the next show of a quick-info provider leaves the popup
			// control disabled (see DoShow).
			CompletionFlags |= CodeCompletionFlags.CloseOnMouseLeave;
		}

		protected override void DoShow(Point position) {
			CompletionWindowManager.Instance.RegisterWindow(this);

			// Disabled only for a quick-info provider shown while CloseOnMouseLeave is set; e.g.
			// IQuickInfo with the flag set gives !true || false = false.
			PopupControl.Enabled = !(Provider is IQuickInfo) || (this.CompletionFlags & CodeCompletionFlags.CloseOnMouseLeave) == 0;

			bool provInfo = Provider is IParameterInfo;
			
			// For these providers the caller's position is discarded: UpdateHint sets Location,
			// and that value is what gets shown.
			if (provInfo || Provider is CustomQuickInfo) {
				UpdateHint();
				position = Location;
			}
			if (provInfo)
				CompletionFlags &= ~CodeCompletionFlags.AutoSelect;

			base.DoShow(position);

			// If the member list held focus before a parameter-info hint, the list's previous
			// focus becomes this hint, and its setter repositions the list away from it. This
			// hint's own previous focus becomes the editor.
			MemberListForm form = prevFocused as MemberListForm;
			if (provInfo && form != null) {
				form.PrevFocused = this;
				prevFocused = OwnerControl;
			}
		}

		protected override void UpdateHint() {
			base.UpdateHint();
			if (Provider is CustomQuickInfo) {
				CustomSyntaxEdit sEdit = GetSyntaxEdit() as CustomSyntaxEdit;
				System.Drawing.Point pos;
				Point down = new System.Drawing.Point(this.EndPos.X >= 0 ? this.EndPos.X : this.StartPos.X, this.EndPos.Y >= 0 ? this.EndPos.Y : sEdit.Position.Y);
				sEdit.GetInfoLocation(StartPos, down, true, out pos);
				this.EnsureVisible(ref pos);

				this.Location = pos;
				return;
			}
			if (Provider is IParameterInfo) {
				System.Drawing.Point pos;
				Point down = new System.Drawing.Point(Math.Max(this.DisplayPos.X, this.DisplayPos.X), this.DisplayPos.Y);
				
				CustomSyntaxEdit syntaxEdit = GetSyntaxEdit() as CustomSyntaxEdit;
				syntaxEdit.GetInfoLocation(this.DisplayPos, down, true, out pos);
				// Only X of the computed location is kept; Y is the caret row's screen offset plus
				// the client area's screen top plus one line height, which puts the hint just
				// below the caret line.
				System.Drawing.Point p = syntaxEdit.DisplayLines.PointToDisplayPoint(syntaxEdit.Position);
				p = syntaxEdit.DisplayToScreen(p.X, p.Y);
				p.Y += syntaxEdit.PointToScreen(syntaxEdit.ClientRect.Location).Y + syntaxEdit.Painter.LineHeight;
				pos = new Point(pos.X, p.Y);
				this.EnsureVisible(ref pos);
				this.Location = pos;
				return;
			}
		}

		protected override bool NeedToClose() {
			// Parameter info stays open exactly while IsPositionValid holds, bypassing the base
			// close test.
			if (Provider is IParameterInfo) 
				return !IsPositionValid();
			
			return base.NeedToClose();
		}

		protected override void WndProc(ref Message m) {
			// WM_ACTIVATEAPP with WParam zero signals that the application is being deactivated;
			// the message still reaches the base handler afterwards.
			if (m.Msg == WM_ACTIVATEAPP && m.WParam == IntPtr.Zero)
				this.DoHide();
			base.WndProc(ref m);
		}

		protected override bool IsPositionValid() {
			// Beyond the base check, a caret at or past the end of its line, or on an empty line,
			// also counts as valid; e.g. line length 5 with caret X 5 passes.
			if (base.IsPositionValid())
				return true;
			ISyntaxEdit edit = this.GetSyntaxEdit();
			if (edit != null) {
				int len = edit.Lines[edit.Position.Y].Length;
				if (edit.Position.X >= len || len == 0)
					return true;
			}
			return false;
		}
	}
}
