/*
 * Draws a group box flicker-free through an off-screen GDI bitmap. WndProc takes over WM_PAINT and
 * swallows WM_ERASEBKGND. OnPaint fills the background, lets the base draw only the frame by
 * blanking the caption, and then draws the caption itself over a filled strip at x = 6. The
 * caption colour is cached in textColor and recomputed by UpdateTextColor on construction, enable
 * changes, ForeColor changes and theme changes.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

using Devart.Common;

namespace Devart.Shell.Controls
{
  /// <summary>
  /// CustomGroupBox
  /// </summary>
  public class CustomGroupBox : GroupBox
  {
    // Without Theme = State = Normal and State = Disabled are the same
    // State: Normal = 1, Disabled = 2

    VisualStyleElement groupBoxElement;
    VisualStyleRenderer visualStyleRenderer;

    string text;
    /// <summary>
    /// The memory DC and bitmap form the back buffer. Both are created in InitBackBuffer and
    /// released together in DestroyBackBuffer.
    /// </summary>
    IntPtr backDc = IntPtr.Zero;
    IntPtr backHbm = IntPtr.Zero;
    Size lastBufferSize;
    Graphics backGraphics = null;

    private Color textColor;
    private bool useThemeTextColor = true;
    
    #region public members

    /// <summary>
    /// CustomGroupBox constructor
    /// </summary>
    public CustomGroupBox()
    {
      this.groupBoxElement = VisualStyleElement.Button.GroupBox.Normal;
      UpdateTextColor();
    }

    #endregion public members

    #region protected members

    /// <summary>
    /// Disposing
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
        DestroyBackBuffer();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Text
    /// </summary>
    public override string Text
    {
      get
      {
        // The caption lives in this field rather than in the base control. OnPaint can therefore
        // hide it from base.OnPaint by clearing the field.
        return this.text;
      }
      set
      {
        this.text = value;
        Invalidate();
      }
    }

    protected override void OnForeColorChanged(EventArgs e)
    {
      base.OnForeColorChanged(e);
      // An explicit ForeColor turns off the theme colour and is applied to the caption at once.
      useThemeTextColor = false;
      UpdateTextColor();
      Invalidate();
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
      base.OnEnabledChanged(e);
      UpdateTextColor();
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      CheckBackBuffer();
      
      // Without a device context for the buffer (no gdi32) the group box paints straight on e.
      PaintEventArgs args = backGraphics == null ? e : new PaintEventArgs(backGraphics, e.ClipRectangle);

      PaintBackground(args.Graphics, e.ClipRectangle);
      
      // With the caption empty, the base paints only the frame. The caption is restored straight
      // afterwards so the custom drawing below uses it.
      string somText = text;
      this.text = String.Empty;
      base.OnPaint(args);
      this.text = somText;


      SolidBrush brush = new SolidBrush(this.BackColor);

      SizeF textSize = args.Graphics.MeasureString(text, Font);
      // The brush fills the caption strip over the frame line, so the text sits on the back colour
      // instead of being crossed by the border.
      Rectangle textRect = new Rectangle(6, 0, (int)textSize.Width + 1, (int)textSize.Height + 1);


      args.Graphics.FillRectangle(brush, textRect);

      GroupBoxState state = this.Enabled ? GroupBoxState.Normal : GroupBoxState.Disabled;
      
      TextFormatFlags flags = TextFormatFlags.TextBoxControl | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.PreserveGraphicsTranslateTransform;

      if (!ShowKeyboardCues)
        flags |= TextFormatFlags.HidePrefix;

      
      TextRenderer.DrawText(args.Graphics, text, Font, textRect, this.textColor, flags);

      brush.Dispose();
      if (args == e)
        return;
      // The finished back buffer is copied to the screen in a single draw, which avoids visible
      // flicker.
      Bitmap offscreen = Image.FromHbitmap(backHbm);
      e.Graphics.DrawImage(offscreen, 0, 0);
      offscreen.Dispose();
    }

    protected virtual void PaintBackground(Graphics g, Rectangle bounds)
    {
      SolidBrush b = new SolidBrush(BackColor);
      g.FillRectangle(b, bounds);
      b.Dispose();
    }

    /// <summary>
    /// WndProc
    /// </summary>
    /// <param name="m">m</param>
    protected override void WndProc(ref Message m)
    {
      // Paints only when an update region exists. An empty rectangle from GetUpdateRect is widened
      // to the whole control, and EndPaint is called even if BeginPaint gives no DC.
      if (m.Msg == (int)NativeMethods.WM_PAINT)
      {
        Rectangle r = Rectangle.Empty;
        if (UnsafeNativeMethods.GetUpdateRect(this.Handle, ref r, 0) != 0)
        {
          NativeMethods.PAINTSTRUCT ps = new NativeMethods.PAINTSTRUCT();
          IntPtr paintHdc = UnsafeNativeMethods.BeginPaint(this.Handle, ref ps);
          if (paintHdc != IntPtr.Zero)
          {
            if (r.Equals(Rectangle.Empty))
              r = new Rectangle(new Point(), Size);
            
            Graphics graphics1 = Graphics.FromHdc(paintHdc);

            PaintEventArgs pe = new PaintEventArgs(graphics1, r);
            OnPaint(pe);
            graphics1.Dispose();
          }
          UnsafeNativeMethods.EndPaint(this.Handle, ref ps);
          m.Result = new IntPtr(0);
          return;
        }
      }
      else 
        if (m.Msg == NativeMethods.WM_ERASEBKGND)
        {
          m.Result = new IntPtr(0);
          return;
        }
        else
          if(m.Msg == 0x031A) //WM_THEMECHANGED
            UpdateTextColor();

      base.WndProc(ref m);
    }

    #endregion protected members

    #region private members

    void CheckBackBuffer()
    {
      // Grows the buffer with a 50-pixel margin. Example: a 150 px wide buffer and a control now
      // 200 px wide lead to a new 250 px buffer. Shrinking never reallocates.
      if (lastBufferSize == Size.Empty || backDc == IntPtr.Zero)
      {
        InitBackBuffer(Width, Height);
        return;
      }
      int newWidth = this.Width;
      int newHeight = this.Height;
      bool renew = false;
      if (this.Width > lastBufferSize.Width)
      {
        newWidth = this.Width + 50;
        renew = true;
      }
      if (this.Height > lastBufferSize.Height)
      {
        newHeight = this.Height + 50;
        renew = true;
      }
      if (renew)
        InitBackBuffer(newWidth, newHeight);
    }

    void InitBackBuffer(int width, int height)
    {
      if (backDc != IntPtr.Zero)
        DestroyBackBuffer();
      // If no screen DC is available, the buffer stays empty, and OnPaint draws straight onto the
      // paint graphics.
      IntPtr screenDC = UnsafeNativeMethods.GetDC(Handle);
      if (screenDC == IntPtr.Zero)
        return;
      backDc = UnsafeNativeMethods.CreateCompatibleDC(screenDC);
      backHbm = UnsafeNativeMethods.CreateCompatibleBitmap(screenDC, width, height);
      lastBufferSize = new Size(width, height);
      UnsafeNativeMethods.ReleaseDC(Handle, screenDC);
      UnsafeNativeMethods.SelectObject(backDc, backHbm);
      backGraphics = Graphics.FromHdc(backDc);
    }

    void DestroyBackBuffer()
    {
      if (backGraphics != null)
      {
        backGraphics.Dispose();
        backGraphics = null;
      }
      if (backDc != IntPtr.Zero)
      {
        UnsafeNativeMethods.DeleteDC(backDc);
        backDc = IntPtr.Zero;
      }
      if (backHbm != IntPtr.Zero)
      {
        UnsafeNativeMethods.DeleteObject(backHbm);
        backHbm = IntPtr.Zero;
      }
    }

    void InitializeRenderer(int state)
    {
      if (this.visualStyleRenderer == null)
        visualStyleRenderer = new VisualStyleRenderer(groupBoxElement.ClassName, groupBoxElement.Part, state);
      else
        visualStyleRenderer.SetParameters(groupBoxElement.ClassName, groupBoxElement.Part, state);
    }

    /// <summary>
    /// Disabled controls use a colour derived from the back colour. Enabled ones use the theme text
    /// colour when visual styles are on and no ForeColor has been set, otherwise ForeColor.
    /// </summary>
    private void UpdateTextColor()
    {
      if (Enabled)
      {
        if (Application.RenderWithVisualStyles && this.useThemeTextColor)
        {
          GroupBoxState state = this.Enabled ? GroupBoxState.Normal : GroupBoxState.Disabled;
          this.InitializeRenderer((int)state);
          this.textColor = visualStyleRenderer.GetColor(ColorProperty.TextColor);
        }
        else
          this.textColor = ForeColor;
      }
      else
        this.textColor = DisabledTextColor(BackColor);
    }

    static Color DisabledTextColor(Color backColor)
    {
      Color textColor = SystemColors.ControlDark;
      // A background darker than the system control colour gets a darkened version of itself,
      // otherwise ControlDark is used.
      if (CustomGroupBox.GetLuminocity(backColor) < CustomGroupBox.GetLuminocity(SystemColors.Control))
        textColor = ControlPaint.Dark(backColor);
      return textColor;
    }

    static int GetLuminocity(Color col)
    {
      int iMax = Math.Max(Math.Max(col.R, col.G), col.B);
      int iMin = Math.Min(Math.Min(col.R, col.G), col.B);
      int iSum = iMax + iMin;
      // HSL lightness scaled to 0–240 and rounded: white gives (510 × 240 + 255) / 510 = 240, and
      // black gives 0.
      return (iSum * 240 + 255) / 510;
    }

    #endregion private members
  }
}
