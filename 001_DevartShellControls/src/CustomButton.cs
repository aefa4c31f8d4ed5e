/*
 * Draws a button itself when FlatStyle is Flat and leaves the other styles to the base Button. A
 * ButtonState field follows the mouse: Flat when idle, All while hovering and Pushed while
 * pressed. Each change invalidates the control so OnPaint redraws it with ControlPaint.DrawButton
 * and the image.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Devart.Shell.Controls
{
    public class CustomButton : Button
    {
        private ButtonState state = ButtonState.Flat;

        private void CustomPaint(Graphics graphics)
        {
            ControlPaint.DrawButton(graphics, ClientRectangle, state);
            if (Image != null)
                DrawImage(graphics);
        }

        private void DrawImage(Graphics graphics)
        {
            Point startPoint = new Point(0, 0);
            // Only MiddleCenter is centred. For example, a width of 80 and an image 16 wide give X
            // = 32. Every other alignment draws the image at the top-left corner.
            if (ImageAlign == ContentAlignment.MiddleCenter)
            {
                startPoint.X = (Width - Image.Width) / 2;
                startPoint.Y = (Height - Image.Height) / 2;
            }
            graphics.DrawImage(Image, new Rectangle(startPoint, Image.Size));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (FlatStyle == FlatStyle.Flat)
            {
                CustomPaint(e.Graphics);
            }
            else
                base.OnPaint(e);
        }


        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            state = ButtonState.Pushed;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            state = ButtonState.All;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            state = ButtonState.Flat;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The base handler, which raises Click, runs only when the button is released inside
            // it. The state then returns to hover either way.
            if (ClientRectangle.Contains(e.Location))
                base.OnMouseUp(e);

            OnMouseEnter(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // Dragging out with the left button held drops a pushed or hovered button back to
                // Flat.
                if (!ClientRectangle.Contains(e.Location))
                {
                    if (state == ButtonState.Pushed || state == ButtonState.All)
                    {
                        OnMouseLeave(e);
                        return;
                    }
                }
            }

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // Dragging back inside with the button still held restores the hover look, but not
                // the pushed one.
                if (ClientRectangle.Contains(e.Location) && state == ButtonState.Flat)
                {
                    state = ButtonState.All;
                    Invalidate();
                }
            }
        }
    }
}
