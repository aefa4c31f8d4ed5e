/*
 * A DevExpress image list box lets the user rename its selected item in place, using a borderless
 * text box laid over the item's text. Editing starts on F2, or on a click on the item that is
 * already the only selection. That click arms a timer set to the double-click time, and the tick
 * starts editing only if that item is still the sole selection; a double click in the meantime
 * disarms it. BeginEditItem handlers can veto the start. When the editor loses focus, EndEditItem
 * reports the text, the item index and whether Escape or Cancel rejected the edit. A custom view
 * info and item painter draw a plain border in place of the selection bar while editing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors.Drawing;
using System.ComponentModel;

namespace Devart.Shell.Controls
{
    public class InplaceEdit : TextBox
    {
        /// <summary>
        /// Set true on every entry and cleared only by Escape or Cancel, so Enter or simply
        /// clicking away counts as acceptance.
        /// </summary>
        private bool accepted;
        public bool Accepted
        {
            get { return accepted; }
        }

        public void Cancel()
        {
            // Cleared before hiding, since the owner reads Accepted when the editor's Leave event
            // fires.
            accepted = false;
            this.Hide();
            ReturnFocus();
        }

        protected override void OnEnter(EventArgs e)
        {
            accepted = true;
            base.OnEnter(e);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Enter and Escape both hide the box and refocus the parent; returning true stops the
            // key from reaching the form's accept or cancel buttons.
            if (keyData == Keys.Enter || keyData == Keys.Escape)
            {
                if (keyData == Keys.Escape)
                    accepted = false;
                this.Hide();
                ReturnFocus();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected override void OnLeave(EventArgs e)
        {
            // Any loss of focus hides the editor, which also makes the owner's IsEditing false.
            Visible = false;
            base.OnLeave(e);
        }

        private void ReturnFocus()
        {
            if (this.Parent != null)
                this.Parent.Focus();
        }
    };


    public class EditableImageListBox : ImageListBox
    {
        /// <summary>
        /// The timer's Tag holds the item picked by a qualifying click; a second click within the
        /// interval stops the timer, so a double click never starts an edit.
        /// </summary>
        private Timer clickTimer;
        private InplaceEdit edInplace;
        /// <summary>
        /// Handlers set Cancel to keep BeginEdit from showing the editor.
        /// </summary>
        public new event CancelEventHandler BeginEditItem;
        public event EventHandler<EndEditItemEventArgs> EndEditItem;

        public EditableImageListBox()
        {
            clickTimer = new Timer();
            clickTimer.Interval = SystemInformation.DoubleClickTime;
            clickTimer.Tick += new EventHandler(clickTimer_Tick);

            edInplace = new InplaceEdit();
            edInplace.BorderStyle = BorderStyle.None;
            edInplace.Visible = false;
            edInplace.Leave += new EventHandler(edInplace_Leave);
            this.Controls.Add(edInplace);

            // Scrolling moves focus to the list, so any open edit ends through the editor's Leave
            // instead of drifting off its item.
            base.ScrollInfo.HScroll_Scroll += new ScrollEventHandler(ScrollInfo_Scroll);
            base.ScrollInfo.VScroll_Scroll += new ScrollEventHandler(ScrollInfo_Scroll);
        }

        new private class EditableILBViewInfo : ImageListBoxViewInfo
        {

            public EditableILBViewInfo(DevExpress.XtraEditors.BaseImageListBoxControl item)
                : base(item)
            {
            }

            protected override BaseListBoxItemPainter CreateItemPainter()
            {
                return new CustomListBoxItemPainter();
            }

            public bool IsEditing
            {
                get
                {
                    return ((EditableImageListBox)base.OwnerControl).IsEditing;
                }
            }

            private class CustomListBoxItemPainter : ListBoxItemPainter
            {
                protected override void DrawItemBar(ListBoxItemObjectInfoArgs e)
                {
                    // While editing, the focused item gets only a rectangle around its text area.
                    if (((EditableILBViewInfo)e.ViewInfo).IsEditing && ((e.ItemState & DrawItemState.Focus) != 0))
                        e.Cache.Graphics.DrawRectangle(SystemPens.ActiveBorder, e.TextRect);
                    else
                        base.DrawItemBar(e);
                }
            }

        }

        public bool IsEditing
        {
            get { return edInplace.Visible; }
        }

        //
        // Handles item clicking, a single click on the selected item remembers it
        // for entering edit mode when the click timer expires
        //
        private bool ProcessItemClick(MouseEventArgs e)
        {
            int index = IndexFromPoint(e.Location);
            // The click is rejected and the remembered item dropped when: the button is not left,
            // the timer is already running, no item was hit, the item was not already selected, it
            // differs from the remembered item, or several items are selected.
            if (e.Button != MouseButtons.Left || clickTimer.Enabled ||
                index < 0 || !SelectedIndices.Contains(index) ||
                (clickTimer.Tag != null && clickTimer.Tag != Items[index]) ||
                SelectedIndices.Count > 1)
            {
                clickTimer.Stop();
                clickTimer.Tag = null;
                return false;
            }
            // Button-down stores the item here; the matching mouse-up then finds Tag set, checks
            // again and starts the timer.
            clickTimer.Tag = Items[index];
            return true;
        }

        private void BeginEdit()
        {
            CancelEventArgs args = new CancelEventArgs(false);
            if (BeginEditItem != null)
                BeginEditItem(this, args);
            if (args.Cancel)
                return;
            // Made visible first so that Focus can succeed and the repaint from Invalidate sees
            // IsEditing as true.
            edInplace.Visible = true;
            // The item's text rectangle is clipped to the client area and inset. A 100x18
            // rectangle at (0,20) becomes 97x16 at (2,21): 2 pixels in on the left, 1 on the
            // right, 1 top and bottom.
            Rectangle rc = ViewInfo.GetItemByIndex(SelectedIndex).TextRect;
            rc.Intersect(ClientRectangle);
            rc.Y += 1;
            rc.Height -= 2;
            rc.X += 2;
            rc.Width -= 3;
            edInplace.Bounds = rc;
            edInplace.Text = SelectedItem.ToString();
            edInplace.Focus();
            edInplace.SelectAll();
            Invalidate();
        }

        private void OnEndEditItem()
        {
            if (EndEditItem == null)
                return;
            // Canceled is fixed at construction, so Refresh runs exactly when the edit was
            // accepted; with no subscribers nothing happens.
            EndEditItemEventArgs args = new EndEditItemEventArgs(!edInplace.Accepted, edInplace.Text, SelectedIndex);
            EndEditItem(this, args);
            if (!args.Canceled)
                Refresh();
        }


        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x201)
            {
                // The low and high 16-bit words of LParam give the point. The check runs before
                // base.WndProc handles the message, so it sees the selection as it was before this
                // click.
                MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 0,
                    m.LParam.ToInt32() & 0xFFFF, (int)(((uint)m.LParam.ToInt32() & 0xFFFF0000) >> 16), 0);
                ProcessItemClick(args);
            }
            base.WndProc(ref m);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (IsEditing)
                return;
            // F2 opens the editor only when an item is selected and no edit is already running.
            if (e.KeyCode == Keys.F2 && SelectedIndex >= 0)
                BeginEdit();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Read again on every mouse-up so a changed system double-click time takes effect.
            clickTimer.Interval = SystemInformation.DoubleClickTime;
            if (clickTimer.Tag != null && ProcessItemClick(e))
                clickTimer.Start();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                clickTimer.Tag = null;
                clickTimer.Stop();
                // A double click discards a running edit instead of committing it.
                if (IsEditing)
                    edInplace.Cancel();
            }
            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Refocusing the list closes the editor through its Leave handler before the list
            // scrolls.
            if (IsEditing)
                this.Focus();
            base.OnMouseWheel(e);
        }

        private void clickTimer_Tick(object sender, EventArgs e)
        {
            clickTimer.Stop();
            // Edits only if the remembered item is still the sole selection once the interval has
            // passed.
            if (SelectedItems.Count == 1 && SelectedItem == clickTimer.Tag)
                BeginEdit();

            clickTimer.Tag = null;
        }

        private void edInplace_Leave(object sender, EventArgs e)
        {
            // Enter, Escape, Cancel and clicking elsewhere all take focus from the editor, so
            // EndEditItem is raised from here.
            OnEndEditItem();
            Invalidate();
        }

        private void ScrollInfo_Scroll(object sender, ScrollEventArgs e)
        {
            this.Focus();
        }

        protected override BaseStyleControlViewInfo CreateViewInfo()
        {
            return new EditableILBViewInfo(this);
        }
    }

    /// <summary>
    /// Carries the outcome of an in-place edit; the values are read-only, so handlers cannot alter
    /// them.
    /// </summary>
    public class EndEditItemEventArgs : EventArgs
    {
        private bool canceled;
        private string newText;
        private int index;

        public EndEditItemEventArgs(bool canceled, string newText, int index)
        {
            this.canceled = canceled;
            this.newText = newText;
            this.index = index;
        }

        public bool Canceled
        {
            get { return canceled; }
        }

        public string NewText
        {
            get { return newText; }
        }

        public int Index
        {
            get { return index; }
        }
    }

}
