/*
 * A small white user control that shows a spinning loading circle next to a label, used as a busy
 * indicator. Setting Text resizes the control to fit the label. PlaceStandardWaitControl adds the
 * control hidden to a parent and keeps it centred by handling the parent's SizeChanged. When the
 * control is shown, it starts the spinner and paints itself at once. Dispose detaches it from the
 * parent's resize events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Devart.Common;

namespace Devart.Shell.Controls
{
  public class WaitControl : UserControl
  {
    #region Designer events

    private Label lbWait;
    private LoadingCircle loadingCircle;
    private System.ComponentModel.IContainer components = null;

    private void InitializeComponent()
    {
      this.lbWait = new System.Windows.Forms.Label();
      this.loadingCircle = new Devart.Shell.Controls.LoadingCircle();
      this.SuspendLayout();
      // 
      // lbWait
      // 
      this.lbWait.AutoSize = true;
      this.lbWait.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.lbWait.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(78)))), ((int)(((byte)(78)))), ((int)(((byte)(78)))));
      this.lbWait.Location = new System.Drawing.Point(40, 8);
      this.lbWait.Margin = new System.Windows.Forms.Padding(3, 0, 10, 0);
      this.lbWait.Name = "lbWait";
      this.lbWait.Size = new System.Drawing.Size(0, 23);
      this.lbWait.TabIndex = 0;
      this.lbWait.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // loadingCircle
      // 
      this.loadingCircle.Active = true;
      this.loadingCircle.BackColor = System.Drawing.Color.White;
      this.loadingCircle.Color = System.Drawing.Color.MediumSeaGreen;
      this.loadingCircle.InnerCircleRadius = 7;
      this.loadingCircle.Location = new System.Drawing.Point(0, 0);
      this.loadingCircle.Margin = new System.Windows.Forms.Padding(0);
      this.loadingCircle.Name = "loadingCircle";
      this.loadingCircle.NumberSpoke = 13;
      this.loadingCircle.OuterCircleRadius = 12;
      this.loadingCircle.RotationSpeed = 50;
      this.loadingCircle.Size = new System.Drawing.Size(40, 40);
      this.loadingCircle.SpokeThickness = 2;
      this.loadingCircle.TabIndex = 1;
      // 
      // WaitControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.lbWait);
      this.Controls.Add(this.loadingCircle);
      this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
      this.Name = "WaitControl";
      this.Size = new System.Drawing.Size(139, 40);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    public WaitControl()
    {
      // Child controls are created only outside design mode; otherwise lbWait stays null, which
      // the Text setter checks for.
      if (!DesignMode)
      {
        // turn off opaque painting and selection
        SetStyle(ControlStyles.Opaque | ControlStyles.Selectable, false);
        SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);

        InitializeComponent();
      }
    }

    public override string Text
    {
      get { return base.Text; }
      set
      {
        base.Text = value;
        if (lbWait != null)
        {
          lbWait.Text = value;
          // The label is centred vertically, and the control's width is set to end at the label's
          // right margin. For example, with height 40 and label height 23, Y is (40-23)/2 = 8, and
          // the width becomes 40 plus the label width plus 10.
          lbWait.Location = new Point(lbWait.Location.X, (this.Size.Height - lbWait.Size.Height) / 2);
          this.Size = new Size(lbWait.Location.X + lbWait.Size.Width + lbWait.Margin.Right, this.Size.Height);
        }
      }
    }
      
    public override Color BackColor
    {
      set
      {
        base.BackColor = value;
        loadingCircle.BackColor = value;
      }
    }
      
    public static WaitControl PlaceStandardWaitControl(Control parent, string text)
    {
      return PlaceStandardWaitControl(parent, text, BorderStyle.FixedSingle);
    }
    
    public static WaitControl PlaceStandardWaitControl(Control parent, string text, BorderStyle borderStyle)
    {
      WaitControl waitControl = new WaitControl();
      waitControl.Visible = false;
      waitControl.Text = text;
      waitControl.BorderStyle = borderStyle;
      // The control is subscribed before it is added and then centred at once, so it starts
      // centred and stays centred as the parent resizes.
      parent.SizeChanged += waitControl.ParentResized;
      parent.Controls.Add(waitControl);
      waitControl.ParentResized(parent, EventArgs.Empty);
      return waitControl;
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
      // The circle spins only while the control is visible.
      loadingCircle.Active = Visible;
      base.OnVisibleChanged(e);
      
      if (Visible)
      {
        // paint the control immediately
        BringToFront();
        // When shown, the control paints itself synchronously and sends WM_PAINT to the label, so
        // it appears without waiting for the message loop to repaint.
        using (Graphics g = CreateGraphics())
        {
          OnPaintBackground(new PaintEventArgs(g, Bounds));
          OnPaint(new PaintEventArgs(g, Bounds));
          UnsafeNativeMethods.SendMessage(lbWait.Handle, (int)UnsafeNativeMethods.WinMessages.WM_PAINT, 0, 0);
        }
      }
    }

    private void ParentResized(object sender, EventArgs e)
    {
      if (Parent == null)
        return;
      // For example, in a 400x300 client area a 139x40 control lands at Left 130 and Top 130.
      Left = (Parent.ClientSize.Width - Width) / 2;
      Top = (Parent.ClientSize.Height - Height) / 2;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      // Unsubscribing here means the parent's SizeChanged no longer refers to this disposed
      // control.
      if (disposing && Parent != null)
      {
        Parent.SizeChanged -= ParentResized;
      }
      base.Dispose(disposing);
    }
  }
}
