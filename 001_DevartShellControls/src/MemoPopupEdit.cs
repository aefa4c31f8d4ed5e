/*
 * Provides a popup editor whose dropdown holds a multi-line MemoEdit. A change to the edit value
 * is copied into the memo; accepting the popup makes the memo text the result, and cancelling
 * resets the memo from the event value. When closed, the editor shows only the first line,
 * followed by an ellipsis if more text follows. The popup form enables OK only after the memo text
 * changes, and FindMemoEdit links the pieces by casting PopupControl.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
namespace Devart.Shell.Controls
{
    /// <summary>
    /// Popup form that shows an OK button and enables it only once the memo text changes after the
    /// popup opens.
    /// </summary>
    internal class MemoEditForm : PopupContainerForm
    {
        public MemoEditForm(PopupContainerEdit ownerEdit) : base(ownerEdit)
        {
            this.fShowOkButton = true;
            this.fCloseButtonStyle = BlobCloseButtonStyle.Caption;
            OkButton.Text = GlossaryRes.OkButton;
            CloseButton.Text = GlossaryRes.CancelButtonText;
            // The cast means this form works only with a MemoPopupEdit owner.
            MemoPopupEdit editor = (MemoPopupEdit)ownerEdit;
            MemoEdit memoEdit = editor.FindMemoEdit();
            memoEdit.TextChanged += new EventHandler(memoEdit_TextChanged);
        }
        public override void ShowPopupForm()
        {
            // OK starts disabled on every opening, so closing with OK requires an edit first.
            this.OkButton.Enabled = false;
            base.ShowPopupForm();
        }

        private void memoEdit_TextChanged(object sender, EventArgs e)
        {
            this.OkButton.Enabled = true;
        }
    }

    /// <summary>
    /// Popup body: a MemoEdit docked to fill a 300 x 200 container.
    /// </summary>
    internal class MemoEditPopupContainer : PopupContainerControl
    {
        private MemoEdit memoEdit;

        public MemoEditPopupContainer()
        {
            InitializeComponent();
        }

        public MemoEdit MemoEdit 
        {
            get { return memoEdit; } 
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() 
        {
            memoEdit = new MemoEdit();
            memoEdit.SuspendLayout();
            this.SuspendLayout();
            // 
            // memoEdit
            // 
            memoEdit.Dock = DockStyle.Fill;
            // 
            // MemoEditPopupContainer
            // 
            this.Name = "MemoEditPopupContainer";
            this.Controls.Add(memoEdit);
            this.Size = new System.Drawing.Size(300, 200);
            memoEdit.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
      
        private void btOk_Click(object sender, EventArgs e)
        {
            ((PopupBaseEdit)OwnerEdit).ClosePopup();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            ((PopupBaseEdit)OwnerEdit).CancelPopup();
        }

 
    }

    public class MemoPopupEdit : PopupContainerEdit
    {
        private MemoEditPopupContainer memoEditPopupContainer;
     
        public MemoPopupEdit()
        {
            InitializeComponent();
            this.Properties.PopupFormSize = new System.Drawing.Size(300, 200);
        }

        /// <summary>
        /// Disabling both disables the popup content and blocks typing in the edit box.
        /// </summary>
        public void SetEditorEnabled(bool enabled)
        {
            if (enabled) 
            {
                memoEditPopupContainer.Enabled = true;
                Properties.TextEditStyle = TextEditStyles.Standard;
            }
            else 
            {
                memoEditPopupContainer.Enabled = false;
                Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            }
        }

        /// <summary>
        /// Returns null, so no popup opens, while PopupControl is unset.
        /// </summary>
        protected override PopupBaseForm CreatePopupForm()
        {
            if (Properties.PopupControl == null)
                return null;
            return new MemoEditForm(this);
        }

        /// <summary>
        /// Expects PopupControl to be a MemoEditPopupContainer; the cast throws otherwise.
        /// </summary>
        internal MemoEdit FindMemoEdit()
        {
            MemoEditPopupContainer popup = (MemoEditPopupContainer)Properties.PopupControl;
            return popup.MemoEdit;
        }

        private void InitializeComponent()
        {
            this.memoEditPopupContainer = new MemoEditPopupContainer();
            this.memoEditPopupContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // Properties
            // 
            this.Properties.ShowPopupCloseButton = false;
            this.Properties.PopupControl = memoEditPopupContainer;
            this.Properties.TextEditStyle = TextEditStyles.Standard;
            this.Properties.EditValueChanged += new EventHandler(this.Properties_EditValueChanged);
            this.Properties.QueryResultValue += new QueryResultValueEventHandler(this.Properties_QueryResultValue);
            this.Properties.QueryDisplayText += new QueryDisplayTextEventHandler(this.Properties_QueryDisplayText);
            this.Properties.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.Properties_QueryPopUp);
            this.Properties.CloseUp += new CloseUpEventHandler(this.Properties_CloseUp);
            // 
            // MemoPopupEdit
            // 
            this.Name = "MemoPopupEdit";
            this.memoEditPopupContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Copies the value into the memo so the popup opens with it; a non-string value sets the
        /// memo text to null.
        /// </summary>
        private void Properties_EditValueChanged(object sender, EventArgs e)
        {
            MemoEdit memoEdit = FindMemoEdit();
            memoEdit.Text = this.EditValue as string;
        }

        /// <summary>
        /// The memo text becomes the editor's value when the popup is accepted.
        /// </summary>
        private void Properties_QueryResultValue(object sender, QueryResultValueEventArgs e)
        {
            MemoEdit memoEdit = FindMemoEdit();
            e.Value = memoEdit.Text;
        }

        /// <summary>
        /// Shows only the first line plus an ellipsis: abc, a line break, then def shows as abc...,
        /// a value starting with a line break shows as ..., and a single line shows unchanged.
        /// Null, empty or non-string values show as empty.
        /// </summary>
        private void Properties_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
        {
            string val = e.EditValue as string;
            if (string.IsNullOrEmpty(val))
            {
                e.DisplayText = string.Empty;
                return;
            }
            int idx = val.IndexOfAny(sink);
            if (idx == -1)
            {
                e.DisplayText = val;
                return;
            }
            if (idx == 0)
            {
                e.DisplayText = EllipsisText;
                return;
            }
            e.DisplayText = val.Substring(0, idx) + EllipsisText;
        }

        /// <summary>
        /// Either line-break character ends the displayed first line.
        /// </summary>
        private char[] sink = new char[] { '\r', '\n' };

        private const string EllipsisText = "...";

        /// <summary>
        /// Matches the popup width to the editor; the height stays at PopupFormSize.
        /// </summary>
        private void Properties_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Properties.PopupFormWidth = this.Width;
        }

        /// <summary>
        /// When the popup is cancelled, the memo is reset to the value in the event, so discarded
        /// edits are not shown the next time it opens.
        /// </summary>
        private void Properties_CloseUp(object sender, CloseUpEventArgs e)
        {
            if (!e.AcceptValue)
            {
                MemoEdit memoEdit = FindMemoEdit();
                memoEdit.Text = e.Value as string;
            }
        }
    }
}
