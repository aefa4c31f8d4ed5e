/*
 * A 25-pixel bar painted with the current skin's bar element, or with a window-to-control gradient
 * when no skin is active, carrying one expand/collapse button. Clicking that button only raises
 * Toggle. The owner then sets Collapsed, which swaps the button's image and tooltip and calls the
 * OnCollapsedChanged hook. Subclasses can place more flat, transparent buttons through AddButton,
 * and the optional top and bottom lines are drawn over the background.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;

using Devart.Shell;
using Devart.Common;

namespace Devart.Shell.Controls
{
    public class SplitterControl : UserControl
    {
        private CalculatorButton btnExpand;

        /// <summary>
        /// Buttons are 24 pixels square in a 25-pixel bar, which leaves one spare row for the top
        /// line.
        /// </summary>
        protected const int ButtonSize = 24;
        protected const int ImageSize = 16;
        /// <summary>
        /// Distance from the right edge to the expand button's left side when it is right-aligned.
        /// </summary>
        protected const int ButtonIndent = 36;
        private bool isCollapsed = false;
        private bool drawBottomLine = false;
        private bool drawTopLine = false;
        private int buttonTop = 0;
        private HorizontalAlignment expandButtonAlignment;

        public SplitterControl()
            : base()
        {
            // Starts in the expanded state with image 78; the alignment setter below places it.
            btnExpand = this.AddButton(ControlsSR.CollapseToolbarToolTip, 78, this.Width - ButtonIndent);
            btnExpand.Enabled = true;
            this.ExpandButtonAlignment = HorizontalAlignment.Right;
            btnExpand.Click += new System.EventHandler(this.expandButton_Click);
            this.Height = 25;
        }

        public bool Collapsed
        {
            get { return isCollapsed; }
            set
            {
                // Setting the same value does nothing, so image, tooltip and hook change only on a
                // real switch.
                if (isCollapsed == value)
                    return;

                isCollapsed = value;
                // Collapsed shows image 79 with the expand tooltip; expanded shows 78 with the
                // collapse tooltip.
                if (isCollapsed)
                {
                    btnExpand.Image = ServiceManager.Images.GetImage(79);
                    btnExpand.ToolTip = ControlsSR.ExpandToolbarToolTip;
                }
                else
                {
                    btnExpand.Image = ServiceManager.Images.GetImage(78);
                    btnExpand.ToolTip = ControlsSR.CollapseToolbarToolTip;
                }
                OnCollapsedChanged();
            }
        }

        public bool DrawBottomLine
        {
            get { return drawBottomLine; }
            set { drawBottomLine = value; Invalidate(); }
        }

        public bool DrawTopLine
        {
            get { return drawTopLine; }
            set 
            { 
                drawTopLine = value;
                // With the top line, every CalculatorButton moves down one pixel, so it spans rows
                // 1 to 24 and stays clear of the line at row 0.
                buttonTop = drawTopLine ? 1 : 0;
                foreach (Control control in Controls)
                {
                    if (control is CalculatorButton)
                        control.Top = buttonTop;
                }
                Invalidate(); 
            }
        }

        public HorizontalAlignment ExpandButtonAlignment
        {
            get { return this.expandButtonAlignment; }
            set
            {
                this.expandButtonAlignment = value;	
                switch (this.expandButtonAlignment)
                {
                    case HorizontalAlignment.Right:
                        btnExpand.Anchor = AnchorStyles.Right | AnchorStyles.Top;
                        // E.g. a 300-pixel-wide bar puts the button at 264, and the right anchor
                        // keeps that gap on resize.
                        btnExpand.Left = this.Width - ButtonIndent;
                        break;
                    case HorizontalAlignment.Left:
                        btnExpand.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                        btnExpand.Left = 12;
                        break;
                    case HorizontalAlignment.Center:
                        btnExpand.Anchor = AnchorStyles.Top;
                        // E.g. width 300 gives (300 - 24) / 2 = 138; OnResize recomputes this on
                        // every size change.
                        btnExpand.Left = (this.Width - ButtonSize) / 2;
                        break;
                }
            }
        }

        protected SimpleButton ExpandButton
        {
            get { return btnExpand; }
        }

        /// <summary>
        /// Raised on each expand-button click with new HandledEventArgs; Collapsed is not changed
        /// by the click.
        /// </summary>
        public event HandledEventHandler Toggle;

        protected virtual void OnCollapsedChanged()
        { 
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (expandButtonAlignment == HorizontalAlignment.Center)
                btnExpand.Left = (this.Width - ButtonSize) / 2;
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Skin painting draws the default look and feel's bar skin element over the whole
            // client area.
            if (UserLookAndFeel.Default.Style == DevExpress.LookAndFeel.LookAndFeelStyle.Skin)
            {
                SkinElementInfo info = new SkinElementInfo(BarSkins.GetSkin(UserLookAndFeel.Default)[BarSkins.SkinBar], this.ClientRectangle);
                ObjectPainter.DrawObject(new GraphicsCache(e.Graphics), SkinElementPainter.Default, info);
            }
            else
            {
                LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, SystemColors.Window, SystemColors.Control, LinearGradientMode.Vertical);
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
                brush.Dispose();
            }
            // Both lines use the button shadow colour, on the last and the first pixel row.
            if (drawBottomLine)
                e.Graphics.DrawLine(SystemPens.ButtonShadow, 0, this.Height - 1, this.Width, this.Height - 1);
			if (drawTopLine)
				e.Graphics.DrawLine(SystemPens.ButtonShadow, 0, 0, this.Width, 0);
		}

		protected override void WndProc(ref Message m)
		{
			// Background erasing is suppressed; OnPaint fills the whole client area itself.
			if (m.Msg == NativeMethods.WM_ERASEBKGND)
			{
				m.Result = new IntPtr(0);
				return;
			}
			base.WndProc (ref m);
		}

        /// <summary>
        /// position is the x coordinate; the button starts at y 0, takes its image by index and
        /// joins Controls, so DrawTopLine can move it too.
        /// </summary>
        protected CalculatorButton AddButton(string toolTipText, int imageIndex, int position)
        {
            CalculatorButton button = new CalculatorButton();
            button.ToolTip = toolTipText;
            button.Image = ServiceManager.Images.GetImage(imageIndex);
            button.Location = new Point(position, 0);
            button.Size = new Size(ButtonSize, ButtonSize);
            button.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
            button.Appearance.BackColor = Color.Transparent;
            button.Appearance.Options.UseBackColor = true;
            Controls.Add(button);
            return button;
        }

        private void expandButton_Click(object sender, System.EventArgs e)
        {
            if (Toggle != null)
                Toggle(this, new HandledEventArgs());
        }
    }
}
