/*
 * Replaces the Windows Forms splitter drag with one driven by hand: a left press takes native
 * mouse capture, each mouse move draws an XOR outline of the new position on the parent, and
 * releasing the button or moving the control ends the drag and applies the new SplitPosition. The
 * drag state is shared across these handlers in the fields mousePos, splitterPos and
 * prevRectangle. prevRectangle records the outline now shown, so it can be erased by drawing it
 * again. One GDI pattern brush is created on first use and deleted in Dispose.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Devart.Common;

namespace Devart.Shell.Controls {
  public class SplitterEx : Splitter {

    /// <summary>
    /// True between StartDrag and FinishDrag; it routes mouse moves and the button release to this
    /// class's own drag instead of the base Splitter.
    /// </summary>
    bool mouseCaptured = false;

    /// <summary>
    /// Screen position of the cursor at the press; each later position is turned into a delta from
    /// it.
    /// </summary>
    Point mousePos;
    /// <summary>
    /// SplitPosition at the press, which the delta is added to or subtracted from on release.
    /// </summary>
    int splitterPos;

    /// <summary>
    /// The outline inverted on the parent right now, in parent client coordinates; Empty means
    /// nothing is drawn.
    /// </summary>
    Rectangle prevRectangle = Rectangle.Empty;

    /// <summary>
    /// Cached GDI brush handle, created lazily by GetPatternedBrush and freed in Dispose.
    /// </summary>
    IntPtr patternedBrush = IntPtr.Zero;

    protected override void Dispose(bool disposing) {
      if (disposing) {
        // The GDI brush is an unmanaged handle, so it has to be deleted here or it leaks.
        if (patternedBrush != IntPtr.Zero) {
          UnsafeNativeMethods.DeleteObject(patternedBrush);
          patternedBrush = IntPtr.Zero;
        }
      }
      base.Dispose(disposing);
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      if (e.Button == MouseButtons.Left) {
        // Returning without calling the base handler keeps the base Splitter from starting its own
        // drag.
        StartDrag();
        return;
      }

      base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e) {
      // A release is handled here only if this class started the drag; any other release goes to
      // the base.
      if (e.Button == MouseButtons.Left && mouseCaptured) {
        FinishDrag();
        return;
      }

      base.OnMouseUp(e);
    }

    protected override void OnMove(System.EventArgs e) {
      // If the splitter itself moves, Left/Top and the drawn outline no longer match, so the drag
      // is ended at once.
      if (mouseCaptured) {
        FinishDrag();
      }
      base.OnMove(e);
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      if (mouseCaptured) {
        ShowFeedback();
        return;
      }
      base.OnMouseMove(e);
    }

    void StartDrag() {
      mouseCaptured = true;
      // Read without the capture the press took: while captured, Mono's Splitter reports the
      // position of its own drag, which this class bypasses.
      Capture = false;
      splitterPos = SplitPosition;
      // Native capture keeps mouse messages arriving at this control while the cursor is outside
      // it.
      UnsafeNativeMethods.SetCapture(this.Handle);

      // Control.MousePosition is in screen coordinates, so moves are measured as differences and
      // need no conversion.
      mousePos = Control.MousePosition;
    }

    void FinishDrag() {
      mouseCaptured = false;
      UnsafeNativeMethods.ReleaseCapture();
      
      // If the mouse never moved, no outline was drawn and SplitPosition is left as it was.
      if (prevRectangle != Rectangle.Empty) {
        // Drawing the same rectangle again with PATINVERT restores the pixels under it and erases
        // the outline.
        DrawRectangle(ref prevRectangle);
        prevRectangle = Rectangle.Empty;
        switch (Dock) {
          case DockStyle.Left:
            SplitPosition = Control.MousePosition.X - mousePos.X + splitterPos;
            break;
          case DockStyle.Right:
            // For Right/Bottom docking, moving the cursor toward the panel shrinks it, so the
            // delta is subtracted. Example: splitterPos 200, press at x=500, release at x=520
            // gives 200 - 520 + 500 = 180.
            SplitPosition = splitterPos - Control.MousePosition.X + mousePos.X;
            break;
          case DockStyle.Top:
            SplitPosition = Control.MousePosition.Y - mousePos.Y + splitterPos;
            break;
          case DockStyle.Bottom:
            SplitPosition = splitterPos - Control.MousePosition.Y + mousePos.Y;
            break;
        }
      }
    }

    void ShowFeedback() {
      // Sizes come from the parent because the outline spans the parent's client area.
      Size parentSize = Parent.Size;
      int pos = 0, pos1 = 0, pos2 = 0;

      switch (Dock) {
        case DockStyle.Left:
          // Candidate left edge of the outline: the splitter's own Left plus the cursor's
          // horizontal travel since the press.
          pos = Control.MousePosition.X - mousePos.X + Left;
          pos1 = MinSize;
          // Upper limit so that at least MinExtra pixels stay on the far side. Example: parent
          // width 600, MinExtra 25, Width 4 gives pos2 = 571.
          pos2 = parentSize.Width - MinExtra - Width;
          break;
        case DockStyle.Right:
          pos = Control.MousePosition.X - mousePos.X + Left;
          pos1 = MinExtra;
          pos2 = parentSize.Width - MinSize - Width;
          break;
        case DockStyle.Top:
          pos = Control.MousePosition.Y - mousePos.Y + Top;
          pos1 = MinSize;
          pos2 = parentSize.Height - MinExtra - Height;
          break;
        case DockStyle.Bottom:
          pos = Control.MousePosition.Y - mousePos.Y + Top;
          pos1 = MinExtra;
          pos2 = parentSize.Height - MinSize - Height;
          break;
      }

      // Clamp into [pos1, pos2 - 1]. Example: Left 100 and a 30 px move give pos 130, which stays;
      // a result of 571 or more becomes 570.
      if (pos < pos1) pos = pos1;
      if (pos >= pos2) pos = pos2 - 1;

      Rectangle rc = Rectangle.Empty;
      switch (Dock) {
        case DockStyle.Left:
        case DockStyle.Right:
          rc = new Rectangle(pos, 0, Width, parentSize.Height);
          break;
        case DockStyle.Top:
        case DockStyle.Bottom:
          rc = new Rectangle(0, pos, parentSize.Width, Height);
          break;
      }
      
      // Redraws only when the outline actually moves, because drawing the same rectangle twice
      // would erase it.
      if (prevRectangle != rc) {
        if (prevRectangle != Rectangle.Empty) {
          // When the old and new outlines overlap, only the strips that are not shared are
          // inverted, so the overlap stays drawn and does not flicker.
          if (prevRectangle.IntersectsWith(rc)) {
            Rectangle prevExcludedRect = prevRectangle;
            Rectangle excludedRect = rc;
            switch (Dock) {
              case DockStyle.Left:
              case DockStyle.Right:
                if (prevRectangle.Left > rc.Left) {
                  excludedRect.Width = prevRectangle.Left - rc.Left;
                  prevExcludedRect.X = rc.Right;
                  prevExcludedRect.Width = prevRectangle.Right - rc.Right;
                }
                else {
                  // Example: old outline x 100..104 and new x 102..106. The old strip becomes
                  // 100..102 (width 2) and the new strip 104..106 (width 2); 102..104 is left
                  // alone.
                  prevExcludedRect.Width = rc.Left - prevRectangle.Left;
                  excludedRect.X = prevRectangle.Right;
                  excludedRect.Width = rc.Right - prevRectangle.Right;
                }
                break;
              case DockStyle.Top:
              case DockStyle.Bottom:
                if (prevRectangle.Top > rc.Top) {
                  excludedRect.Height = prevRectangle.Top - rc.Top;
                  prevExcludedRect.Y = rc.Bottom;
                  prevExcludedRect.Height = prevRectangle.Bottom - rc.Bottom;
                }
                else {
                  prevExcludedRect.Height = rc.Top - prevRectangle.Top;
                  excludedRect.Y = prevRectangle.Bottom;
                  excludedRect.Height = rc.Bottom - prevRectangle.Bottom;
                }
                break;
            }
            DrawRectangle(ref prevExcludedRect);
            DrawRectangle(ref excludedRect);
          }
          else {
            // With no overlap, the old outline is erased whole and the new one drawn whole.
            DrawRectangle(ref prevRectangle);
            DrawRectangle(ref rc);
          }
        }
        else {
          DrawRectangle(ref rc);
        }

        prevRectangle = rc;
      }
    }

    IntPtr GetPatternedBrush() {
      // The brush is built once and reused for every outline of every drag.
      if (patternedBrush != IntPtr.Zero) {
        return patternedBrush;
      }

      // We cannot just create a solid color brush. Windows always try to build its own
      // pattern but it cannot occur on a monitor with a different bitsperpixel (Windows is interpolating colors in the approximation?).
      byte[] pattern = new byte[] { 0x39,0x32,0x44,0,0x22,0x51,0x54,0,0x1A,0x53,0x14,0,0x89,0x19,0x70,0 };
      // Builds a 2x2, 32-bit-per-pixel bitmap from the bytes above, to be used as the brush
      // pattern.
      IntPtr hBmPattern = UnsafeNativeMethods.CreateBitmap(2, 2, 1, 32, pattern);

      NativeMethods.LOGBRUSH logBrush = new NativeMethods.LOGBRUSH();

      logBrush.lbColor = ColorTranslator.ToWin32(Color.Black);
      logBrush.lbStyle = UnsafeNativeMethods.BS_PATTERN;
      logBrush.lbHatch = hBmPattern.ToInt32();

      patternedBrush = UnsafeNativeMethods.CreateBrushIndirect(ref logBrush);
      // Only the brush is cached; the temporary bitmap handle is deleted once the brush exists.
      UnsafeNativeMethods.DeleteObject(hBmPattern);

      return patternedBrush;
    }

    void DrawRectangle(ref Rectangle rc) {
      IntPtr hPatternedBrush = GetPatternedBrush();
      IntPtr parentHWnd = Parent.Handle;
      // DCX_LOCKWINDOWUPDATE lets drawing on the parent go ahead even if its window updates are
      // locked; DCX_CACHE takes a shared DC, which must be released below.
      IntPtr hParentDC = UnsafeNativeMethods.GetDCEx(parentHWnd, IntPtr.Zero,
        UnsafeNativeMethods.DCX_CACHE | UnsafeNativeMethods.DCX_LOCKWINDOWUPDATE);

      IntPtr hOldBrush = UnsafeNativeMethods.SelectObject(hParentDC, hPatternedBrush);
      // PATINVERT XORs the brush pattern into the parent's pixels, so a second call on the same
      // rectangle undoes the first.
      UnsafeNativeMethods.BitBlt(hParentDC, rc.X, rc.Y, rc.Width, rc.Height, hParentDC, 0, 0, UnsafeNativeMethods.PATINVERT);
      // The parent DC's previous brush is selected back before the DC is released.
      UnsafeNativeMethods.SelectObject(hParentDC, hOldBrush);

      UnsafeNativeMethods.ReleaseDC(parentHWnd, hParentDC);
    }

  }

}
