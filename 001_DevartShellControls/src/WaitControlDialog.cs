/*
 * A fixed-size dialog that shows a WaitControl, an optional wrapping description label and a
 * Cancel button that closes with DialogResult.Cancel. ResizeDialog sets the height from the
 * description text and places the button below it. It has effect only after the window handle
 * exists, so it runs again in OnLoad.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Devart.Shell.Utils;

namespace Devart.Shell.Controls
{
  public class WaitControlDialog : SizeableDialog
  {
    #region Controls
    
    private WaitControl waitControl;
    private System.Windows.Forms.Button btCancel;
    private System.Windows.Forms.Label lbCaption;

    #endregion

    public WaitControlDialog() : this(null)
    {
    }
    
    public WaitControlDialog(string helpKeyword)
    {
      InitializeComponent();
      InitializeStrings();
      HelpKeyword = helpKeyword;
      HelpButton = true;
      // For a Russian locale, the dialog is widened and the Cancel button moved by 20 pixels to
      // make room.
      if (ServiceManager.Shell.LocaleInfo.TwoLetterISOLanguageName.Equals("ru", StringComparison.InvariantCultureIgnoreCase))
      {
        Width += 20;
        btCancel.Left += 20;
      }

      ResizeDialog();
    }

    /// <summary>
    /// Gets or sets WaitControl.Text.
    /// </summary>
    public string WaitText
    {
      get { return waitControl.Text; }
      set { waitControl.Text = value; }
    }

    /// <summary>
    /// Gets or sets "description" label visible and caption.
    /// </summary>
    public string WaitDescription
    {
      get { return lbCaption.Text; }
      set
      {
        lbCaption.Text = value;
        // Empty or null text hides the description label, and the layout is then recalculated.
        lbCaption.Visible = !string.IsNullOrEmpty(value);
        ResizeDialog();
      }
    }

    /// <summary>
    /// Gets or sets caption Cancel button .
    /// </summary>
    public string CancelButtonText
    {
      get { return btCancel.Text; }
      set { btCancel.Text = value; }
    }

    protected override void OnLoad(System.EventArgs e)
    {
      base.OnLoad(e);
      // This resize is needed because the constructor's call did nothing before the handle
      // existed.
      ResizeDialog();
    }
    
    /// <summary>
    /// The description is measured at the label's width so that wrapped lines are counted. The
    /// button sits 8 pixels below it and the client area ends 10 pixels under the button. With the
    /// description hidden: y = 75 + 0 + 8 = 83, height = 83 + 25 + 10 = 118, and the button's X =
    /// 300 - 85 = 215.
    /// </summary>
    private void ResizeDialog()
    {
      int heightAddDescription = 0;

      if (IsHandleCreated)
      {
        if (lbCaption.Visible)
        {
          using (Graphics dc = Graphics.FromHwnd(Handle))
          {
            heightAddDescription = (int)dc.MeasureString(lbCaption.Text, lbCaption.Font, lbCaption.Width).Height;
            lbCaption.Height = heightAddDescription;
          }
        }

        int controlYPosition = lbCaption.Top + heightAddDescription + 8;
        ClientSize = new Size(ClientSize.Width, controlYPosition + btCancel.Height + 10);
        btCancel.Location = new Point(ClientSize.Width - 85, controlYPosition);
      }
    }                  
    
    private void InitializeComponent()
    {            
      this.lbCaption = new System.Windows.Forms.Label();
      this.waitControl = new Devart.Shell.Controls.WaitControl();
      this.btCancel = new System.Windows.Forms.Button();
      //
      // waitControl
      //
      this.waitControl.BackColor = SystemColors.Control;
      this.waitControl.Font = WinUtils.FontTahomaBold;
      this.waitControl.Location = new System.Drawing.Point(20, 20);
      this.waitControl.Visible = true;
      this.waitControl.TabIndex = 1;
      // 
      // lbCaption
      // 
      this.lbCaption.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
      this.lbCaption.AutoSize = false;
      this.lbCaption.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbCaption.Location = new System.Drawing.Point(20, 75);
      this.lbCaption.Name = "lbCaption";
      this.lbCaption.Size = new System.Drawing.Size(270, 14);
      this.lbCaption.Visible = false;
      this.lbCaption.TabIndex = 2;
      // 
      // btCancel
      // 
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btCancel.Location = new System.Drawing.Point(215, 75);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(75, 25);
      this.btCancel.TabIndex = 3;
      this.btCancel.Text = "Cancel";
      // 
      // WaitControlDialog
      // 
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.ShowInTaskbar = false;
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.lbCaption,
            this.btCancel,
            this.waitControl});
      this.ClientSize = new System.Drawing.Size(300, 110);
      this.Name = "WaitControlDialog";
      this.ResumeLayout(false);
    }
        
    private void InitializeStrings()
    {
      // The resource string replaces the designer's "Cancel" text.
      btCancel.Text = ControlsRes.WaitControlDialog_btCancel_Text;
    }
  }
}
