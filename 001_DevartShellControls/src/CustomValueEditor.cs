/*
 * A modal dialog edits either an integer, through an editable combo box with preset choices, or a
 * string, through a text box. The runtime type of the value given to the constructor decides which
 * of the two controls is shown and enabled. That Enabled flag later tells the OK handler and
 * UsePasswordChar which mode is active. The public constructors chain down to the protected one,
 * which builds the controls, applies localized captions and sets the help keyword; only then are
 * the caller's captions and value applied. On OK a string is taken as typed, while an integer is
 * parsed with the current culture and checked against the range set by AllowZeroValue and
 * MaxValue; the accepted value is then exposed through Result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace Devart.Shell.Controls {
    public class CustomValueEditor : SizeableDialog
    {
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Label lbCaption;
        private System.Windows.Forms.ComboBox cbIntValue;
        private System.Windows.Forms.TextBox edStringValue;
        private bool allowZeroValue;
        private object result;
    
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Create a new instance of CustomValueEditor class.
        /// </summary>
        /// <param name="data">Input parameter of integer or string type for editing.</param>
        /// <param name="paramCaption">Caption string for editing parameter.</param>
        /// <param name="formCaption">Caption string for dialog.</param>
        /// <param name="okButtonCaption">Caption string for ok button.</param>
        public CustomValueEditor(object data, string paramCaption, string formCaption, string okButtonCaption) 
            : this(data, paramCaption)
        {
            // Runs after both chained constructors, so these captions replace the localized ones
            // set by InitializeStrings.
            this.Text = formCaption;
            this.btOk.Text = okButtonCaption;
        }

        ///<summary>
        /// Create a new instance of CustomValueEditor class.
        /// </summary>
        /// <param name="data">Input parameter of integer or string type for editing.</param>
        /// <param name="paramCaption">Caption string for editing parameter.</param>
        public CustomValueEditor(object data, string paramCaption) 
            : this()
        {
            this.lbCaption.Text = paramCaption;
            // Only int and string are accepted; any other type, including null, throws
            // ArgumentException before the width is adjusted.
            if (data is int)
            {
                this.cbIntValue.Text = data.ToString();
                this.cbIntValue.Visible = true;
                this.cbIntValue.Enabled = true;
            }
            else if (data is string)
            {
                this.edStringValue.Text = data.ToString();
                this.edStringValue.Visible = true;
                this.edStringValue.Enabled = true;
                // Moves focus here because the designer code makes the hidden combo box the active
                // control by default.
                this.ActiveControl = this.edStringValue;
            }
            else throw new ArgumentException("Unsupported type of parameter", "data");
 
            //adjust initial window width
            int minLeftMargin = this.lbCaption.Left;
            // Widens the form so the caption fits with the label's left offset repeated on the
            // right. For example, a label at Left 8 that is 300 wide needs 316 pixels. The width
            // is only ever increased here, never reduced.
            int minWndWidth = this.lbCaption.Width + 2 * minLeftMargin;
            if (minWndWidth > this.Width)
                this.Width = minWndWidth;
        }
		
        /// <summary>
        /// Constructor of "protected" type is defined for designer-aware purpose.
        /// </summary>
        protected CustomValueEditor()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Must follow InitializeComponent so the localized texts overwrite the designer's
            // literal captions.
            this.InitializeStrings();
            this.HelpKeyword = Devart.Shell.Utils.CommonHelpKeywords.OptionValueEditor;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get or set value for allowing zero result value
        /// (zero is not allowed by default).
        /// </summary>
        public bool AllowZeroValue
        {
            get { return allowZeroValue; }
            set { allowZeroValue = value; }
        }

        /// <summary>
        /// Get or set maximum value for current editor instance
        /// </summary>
        private int maxValue = Int32.MaxValue;
        /// <summary>
        /// Upper bound checked by btOk_Click in integer mode; the default puts no limit below what
        /// Convert.ToInt32 accepts.
        /// </summary>
        public int MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        /// <summary>
        /// Obtain result value obtained from editor.
        /// </summary>
        public object Result
        {
            // Stays null until OK succeeds, then holds the typed string or a boxed int, depending
            // on the mode.
            get { return result; }
        }

        /// <summary>
        /// Get or set value UseSystemPasswordChar property of edit field
        /// Only for "string" edit mode.
        /// </summary>
        public bool UsePasswordChar
        {
            get
            {
                // An enabled text box means string mode; in integer mode both accessors throw
                // InvalidOperationException.
                if (edStringValue.Enabled)
                    return edStringValue.UseSystemPasswordChar;
                else throw new InvalidOperationException();
            }
            set
            {
                if (edStringValue.Enabled)
                {
                    edStringValue.UseSystemPasswordChar = value;
                    // Password entry is limited to 20 characters; turning it off sets 0, which
                    // TextBox treats as its default limit.
                    edStringValue.MaxLength = (edStringValue.UseSystemPasswordChar ? 20 : 0);
                }
                else throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Get or set HelpKeyword that will be display by F1 command.
        /// </summary>
        public new string HelpKeyword
        {
            get { return base.HelpKeyword; }
            set { base.HelpKeyword = value; }
        }

        /// <summary>
        /// Replaces the preset choices of the integer combo box; null keeps the current list.
        /// </summary>
        public void SetEditorItems(string[] items)
        {
            if (items == null)
                return;
            cbIntValue.Items.Clear();
            cbIntValue.Items.AddRange(items);
        }

        public void SetCurrentItem(string item)
        {
            // Null or empty leaves the current combo box text and selection as they are.
            if (string.IsNullOrEmpty(item))
                return;
            cbIntValue.SelectedItem = item;
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btCancel = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.lbCaption = new System.Windows.Forms.Label();
            this.cbIntValue = new System.Windows.Forms.ComboBox();
            this.edStringValue = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btCancel.Location = new System.Drawing.Point(156, 56);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 25);
            this.btCancel.TabIndex = 3;
            this.btCancel.Text = "Cancel";
            // 
            // btOk
            // 
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btOk.Location = new System.Drawing.Point(71, 56);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 25);
            this.btOk.TabIndex = 2;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            this.btOk.Text = "OK";
            // 
            // lbCaption
            // 
            this.lbCaption.AutoSize = true;
            this.lbCaption.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbCaption.Location = new System.Drawing.Point(8, 8);
            this.lbCaption.Name = "lbCaption";
            this.lbCaption.Size = new System.Drawing.Size(133, 16);
            this.lbCaption.TabIndex = 0;
            // 
            // cbIntValue
            // 
            this.cbIntValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cbIntValue.Items.AddRange(new object[] {
            "10",
            "100",
            "1000",
            "10000"});
            this.cbIntValue.Location = new System.Drawing.Point(8, 24);
            this.cbIntValue.Name = "cbIntValue";
            this.cbIntValue.Size = new System.Drawing.Size(224, 21);
            this.cbIntValue.TabIndex = 1;
            this.cbIntValue.Visible = false;
            this.cbIntValue.Enabled = false;
            // 
            // edStringValue
            // 
            this.edStringValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.edStringValue.Name = "edStringValue";
            this.edStringValue.Location = new System.Drawing.Point(8, 24);
            this.edStringValue.Size = new System.Drawing.Size(224, 21);
            this.edStringValue.TabIndex = 1;
            this.edStringValue.Visible = false;
            this.edStringValue.Enabled = false;
            // 
            // CustomValueEditor
            // 
            this.AcceptButton = this.btOk;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(240, 86);
            this.Controls.Add(this.cbIntValue);
            this.Controls.Add(this.edStringValue);
            this.Controls.Add(this.lbCaption);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.ActiveControl = cbIntValue;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Name = "CustomValueEditor";
            this.Text = "Edit Value";
            this.ResumeLayout(false);
        }

        #endregion

        private void InitializeStrings()
        {
            this.btCancel.Text = ControlsRes.CustomValueEditor_btCancel_Text;
            this.btOk.Text = ControlsRes.CustomValueEditor_btOk_Text;
            this.Text = ControlsRes.CustomValueEditor_this_Text;
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // The string branch accepts any text, including empty, and closes the dialog straight
            // away.
            if (this.edStringValue.Enabled)
            {
                result = edStringValue.Text;
                DialogResult = DialogResult.OK;
            }
            else
            {
                // The lower bound is 1 unless zero is allowed. With the defaults, "0" fails, "5"
                // passes, and "abc" fails during parsing.
                int minVal = allowZeroValue ? 0 : 1;
                // Parse errors and the range MessageException both end in the catch, which
                // rethrows a new MessageException. DialogResult stays unset, so this handler does
                // not close the dialog, and focus goes back to the combo box.
                try
                {
                    int value = Convert.ToInt32(cbIntValue.Text, CultureInfo.CurrentCulture);
                    if ((value < minVal) || (value > maxValue))
                        throw new MessageException(ErrorsRes.InvalidValue);
                    result = value;
                    // close the dialog
                    DialogResult = DialogResult.OK;
                }
                catch (Exception ex)
                {
                    cbIntValue.Focus();
                    throw new MessageException(ErrorsRes.InvalidValue, ex);
                }
            }
        }
    }
}
