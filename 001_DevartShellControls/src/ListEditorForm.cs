/*
 * Dialog holding a list box, Add/Replace/Delete buttons and OK/Cancel/Help buttons, all anchored
 * so the list stretches with the form. The controls are protected fields, and Help is the only
 * button given a click handler here. OK and Cancel close the dialog through their DialogResult
 * values. The designer captions are replaced by localized resource strings right after
 * InitializeComponent.
 */
using System;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using Devart.Shell.CommonRes.ED;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors.Controls;

namespace Devart.Shell.Controls {
  /// <summary>
  /// Summary description for ListEditorForm.
  /// </summary>
  public class ListEditorForm : SizeableDialog {
    protected ListBoxControl lbxValues;
    protected Button btAdd;
    protected Button btReplace;
    protected Button btDelete;
    protected Button btOK;
    protected Button btCancel;
    protected Button btHelp;
    private System.ComponentModel.Container components = null;

    public ListEditorForm() {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      //
      // Strings initialization
      //
      InitializeStrings();
    }

    protected override void OnHandleCreated(EventArgs e) {
      base.OnHandleCreated(e);
      // The check happens once, when the handle is created, so a keyword set afterwards does not
      // enable the button.
      btHelp.Enabled = (HelpKeyword != "");
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    protected override void OnLoad(EventArgs e) {
      base.OnLoad(e);
      // The size at load time becomes the minimum, so the dialog can grow but not shrink below its
      // initial layout.
      MinimumSize = Size;
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.lbxValues = new DevExpress.XtraEditors.ListBoxControl();
      this.btAdd = new System.Windows.Forms.Button();
      this.btReplace = new System.Windows.Forms.Button();
      this.btDelete = new System.Windows.Forms.Button();
      this.btOK = new System.Windows.Forms.Button();
      this.btCancel = new System.Windows.Forms.Button();
      this.btHelp = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lbxValues
      // 
      this.lbxValues.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lbxValues.Location = new System.Drawing.Point(8, 8);
      this.lbxValues.Name = "lbxValues";
      this.lbxValues.Size = new System.Drawing.Size(296, 147);
      this.lbxValues.TabIndex = 0;
      // 
      // btAdd
      // 
      this.btAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btAdd.Location = new System.Drawing.Point(148, 203);
      this.btAdd.Name = "btAdd";
      this.btAdd.Size = new System.Drawing.Size(75, 25);
      this.btAdd.TabIndex = 3;
      this.btAdd.Text = "&Add";
      // 
      // btReplace
      // 
      this.btReplace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btReplace.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btReplace.Location = new System.Drawing.Point(68, 203);
      this.btReplace.Name = "btReplace";
      this.btReplace.Size = new System.Drawing.Size(75, 25);
      this.btReplace.TabIndex = 2;
      this.btReplace.Text = "&Replace";
      // 
      // btDelete
      // 
      this.btDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btDelete.Location = new System.Drawing.Point(228, 203);
      this.btDelete.Name = "btDelete";
      this.btDelete.Size = new System.Drawing.Size(75, 25);
      this.btDelete.TabIndex = 4;
      this.btDelete.Text = "&Delete";
      // 
      // btOK
      // 
      this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btOK.Location = new System.Drawing.Point(68, 235);
      this.btOK.Name = "btOK";
      this.btOK.Size = new System.Drawing.Size(75, 25);
      this.btOK.TabIndex = 5;
      this.btOK.Text = "OK";
      // 
      // btCancel
      // 
      this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btCancel.Location = new System.Drawing.Point(148, 235);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(75, 25);
      this.btCancel.TabIndex = 6;
      this.btCancel.Text = "Cancel";
      // 
      // btHelp
      // 
      this.btHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btHelp.Location = new System.Drawing.Point(228, 235);
      this.btHelp.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btHelp.Name = "btHelp";
      this.btHelp.Size = new System.Drawing.Size(75, 25);
      this.btHelp.TabIndex = 7;
      this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
      this.btHelp.Text = "Help";
      // 
      // StringsEditorForm
      // 
      this.AcceptButton = this.btOK;
      this.CancelButton = this.btCancel;
      this.ClientSize = new System.Drawing.Size(312, 269);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                          this.btHelp,
                          this.btCancel,
                          this.btOK,
                          this.btDelete,
                          this.btReplace,
                          this.btAdd,
                          this.lbxValues});
      this.Name = "StringsEditorForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ResumeLayout(false);
    }
    #endregion
    /// <summary>
    /// Must run after InitializeComponent, because the buttons must already exist and the designer
    /// texts are overwritten here.
    /// </summary>
    private void InitializeStrings() {
      btAdd.Text = ControlsRes.ListEditorForm_btAdd_Text;
      btReplace.Text = ControlsRes.ListEditorForm_btReplace_Text;
      btDelete.Text = ControlsRes.ListEditorForm_btDelete_Text;
      btOK.Text = ControlsRes.ListEditorForm_btOK_Text;
      btCancel.Text = ControlsRes.ListEditorForm_btCancel_Text;
      btHelp.Text = ControlsRes.ListEditorForm_btHelp_Text;
    }
    private void btHelp_Click(object sender, EventArgs e) {
      ShowHelp();
    }
  }
}
