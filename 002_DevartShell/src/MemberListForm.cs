/*
 * Drop-down member list for code completion, also marked as a DevExpress bar object that never
 * asks to close on focus loss or clicks. ProcessKeyPreview records whether an unmodified Space was
 * pressed and sends Enter through CloseByEnter. CloseByEnter reads the insertedCompletion value
 * that Close records to decide whether Enter is also forwarded to the editor. For
 * ICompleteWordProvider lists, PerformSearch matches the text between StartPos and EndPos and
 * keeps the selection only when the provider's MaxMatch is set. Placement avoids covering a
 * visible parameter-info hint. The closed flag set by DoHide blocks searches until the next show.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QWhale.Editor;
using DevExpress.XtraBars.Controls;
using DevExpress.XtraBars;
using QWhale.Syntax.CodeCompletion;
using QWhale.Editor.CodeCompletion;

namespace Devart.Shell {
	internal class MemberListForm : CodeCompletionBox, IBarObject {
		private const int WS_THICKFRAME = 0x00040000;

		/// <summary>
		/// Set by an unmodified Space keydown and cleared by every keydown; Close then takes
		/// acceptance from the CommittedBySpace option.
		/// </summary>
		bool spaceBarPressed;
		/// <summary>
		/// Filled by FindMember in PerformSearch; CompleteWord closes with acceptance only when it
		/// is true.
		/// </summary>
		bool singular;
		bool closed;
		/// <summary>
		/// Guards Close against re-entry while the base close runs.
		/// </summary>
		bool closing;
		/// <summary>
		/// Index accepted by the last Close for a complete-word provider, or -1; CloseByEnter
		/// resets it before the base handles Enter.
		/// </summary>
		int insertedCompletion = -1;

		public MemberListForm(ISyntaxEdit owner) : base(owner) {
			Sorted = false;
			CompletionFlags |= CodeCompletionFlags.AcceptOnTab;
		}

		public override Control PrevFocused {
			get { return base.PrevFocused; }
			// When a hint becomes the previous focus, EnsureVisible repositions the list so it can
			// move off a parameter-info hint.
			set {
				base.PrevFocused = value;
				if (value is ICodeCompletionHint) {
					Point p = Location;
					EnsureVisible(ref p);
					Location = p;
				}
			}
		}

		protected override CreateParams CreateParams {
			get {
				CreateParams result = base.CreateParams;
				// Assigning only WS_THICKFRAME replaces every other style the base set and gives
				// the list a sizing border.
				result.Style = WS_THICKFRAME;
				return result;
			}
		}

		public override void Close(bool accept, bool setFocus) {
			if (!Visible || closing)
				return;

			closing = true;

			CompletionWindowManager.Instance.UnregisterWindow(this);

			if (spaceBarPressed) {
				accept = (bool)ServiceManager.Options.GetValue("Text", "CommittedBySpace");
				this.spaceBarPressed = false;
			}
			if (accept) {
				// The selected index is recorded only for complete-word providers; otherwise -1
				// marks that nothing was inserted.
				insertedCompletion = this.Visible && Provider is ICompleteWordProvider ? GetSelectedIndex() : -1;
			}

			base.Close(accept, true);

			// The selection returns to the first item after every close that gets this far.
			this.ListBox.SelectedIndex = 0;

			closing = false;
		}

		public void CompleteWord() {
			// Closes with acceptance only when the search ran and the provider reported a single
			// match.
			if (PerformSearch())
				if (singular)
					this.Close(true, true);
		}

		protected override void DoHide() {
			base.DoHide();
			closed = true;
		}

		protected override bool ProcessKeyPreview(ref Message m) {
			// The low 16 bits of WParam hold the virtual key code.
			Keys key = (Keys)(m.WParam.ToInt32() & 0xFFFF);
			switch (m.Msg) {

				case (int)Win32.Message.WM_KEYDOWN:
				case (int)Win32.Message.WM_SYSKEYDOWN:
					this.spaceBarPressed = false;
					
					if (key == Keys.Return) {
						return this.CloseByEnter(ref m);
					}
					if ((Control.ModifierKeys == Keys.None) && key == Keys.Space) {
						spaceBarPressed = true;
					}
					break;
				case (int)Win32.Message.WM_KEYUP:
					// After Delete is released, the remaining text is searched again and the
					// selection is cleared unless MaxMatch is set.
					if (key == Keys.Delete) {
						ICompleteWordProvider provider = Provider as ICompleteWordProvider;
						if (provider != null) {
							PerformSearch();
							if (!provider.MaxMatch)
								ListBox.SelectedIndex = -1;
						}
					}
					break;
			}
			return base.ProcessKeyPreview(ref m);
		}

		protected override void DoShow(System.Drawing.Point position) {
			CompletionWindowManager.Instance.RegisterWindow(this);
			closed = false;
			base.DoShow(position);
			ICompleteWordProvider provider = Provider as ICompleteWordProvider;
			if (provider != null) {
				// Same rule as in PerformSearch: without MaxMatch nothing starts selected.
				ListBox.SelectedIndex = provider.MaxMatch ? ListBox.SelectedIndex : -1;
			}
		}

		public override bool PerformSearch() {
			// A hidden list refuses to search and reports false, which also keeps CompleteWord
			// from closing it.
			if (closed)
				return false;
			this.singular = false;
			ICompleteWordProvider provider = Provider as ICompleteWordProvider;
			if (provider == null)
				return base.PerformSearch();
			
			string editText = GetEditText();
			int selectedIndex = provider.FindMember(editText, out singular);
			// Any negative result maps to -1, meaning no selection.
			ListBox.SelectedIndex = selectedIndex < 0 ? -1 : selectedIndex;
			if (!provider.MaxMatch)
				ListBox.SelectedIndex = -1;
			return true;
		}

		protected override ICodeCompletionEdit CreateCodeEdit() {
			return new MemberListHintControl(GetSyntaxEdit(), this);
		}

		#region IBarObject Members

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
		private bool CloseByEnter(ref Message m) {
			// Cleared first so a value left from an earlier close is not read as this Enter's
			// commit; the base key handling may call Close, which sets it.
			this.insertedCompletion = -1;
			bool res = base.ProcessKeyPreview(ref m);
			ICompleteWordProvider provider = Provider as ICompleteWordProvider;
			if (provider != null) {
				// Enter is re-sent to the editor when nothing was inserted, or when the inserted
				// item is a full match and BreakAfterCommit is on; e.g. insertedCompletion -1
				// always forwards.
				if (insertedCompletion < 0 ||
					provider.GetFullMatch(insertedCompletion) && (bool)ServiceManager.Options.GetValue("Text", "BreakAfterCommit"))
					Devart.Common.UnsafeNativeMethods.SendMessage(OwnerControl.Handle, m.Msg, (uint)(int)m.WParam,
						(uint)(int)m.LParam);
			}
			return res;
		}
		private string GetEditText() {
			string result = null;
			ISyntaxEdit syntax = GetSyntaxEdit();
			if (syntax != null) {
				Point End = this.EndPos;
				// Text comes back only for a single-line range with EndPos after StartPos,
				// otherwise null. When End.X passes the line end, the rest of the line from
				// StartPos is taken; e.g. "foo.Bar" with StartPos.X 4 and End.X 20 gives "Bar". A
				// StartPos.X at or past the line length leaves the whole line.
				if (End.Y == StartPos.Y)
				{
					if (End.X > StartPos.X)
					{
						result = syntax.Lines[End.Y];
						if (StartPos.X < result.Length)
							result = End.X < result.Length ? result.Substring(StartPos.X, End.X - StartPos.X) : result.Substring(StartPos.X);
					}
				}
			}
			return result;
		}
		public override void EnsureVisible(ref Point position) {
			SyntaxEdit syntaxEdit = OwnerControl as SyntaxEdit;
			Rectangle info = new Rectangle(position, Bounds.Size);
			Rectangle screen = Screen.GetBounds(position);
			// Only a visible parameter-info hint counts as a collision. The list first tries one
			// list height above StartPos, and if that crosses the screen top it goes one pixel
			// below the hint.
			bool intersect = syntaxEdit.CodeCompletionHint.Visible && syntaxEdit.CodeCompletionHint.Provider is IParameterInfo &&
				info.IntersectsWith(((Control)syntaxEdit.CodeCompletionHint).Bounds);

			if (intersect) {
				position = syntaxEdit.PointToScreen(syntaxEdit.TextToScreen(StartPos));
				position.Y -= info.Height;
				intersect = screen.Top > position.Y;
			}
			if (intersect) {
				position.Y = ((Control)syntaxEdit.CodeCompletionHint).Bounds.Bottom + 1;
			}
			base.EnsureVisible(ref position);
		}


		protected override void SetProvider(QWhale.Syntax.CodeCompletion.ICodeCompletionProvider provider) {
			base.SetProvider(provider);
			// Shows at most 10 rows; e.g. 25 items give 10 and 3 items give 3.
			if (provider != null) this.DropDownCount = Math.Min(10, provider.Count);
		}
	}
}
