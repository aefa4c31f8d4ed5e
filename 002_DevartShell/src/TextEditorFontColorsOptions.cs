/*
 * Font and color style page for the text editor that adds bold and italic boxes to the base style
 * editor and shows fixed-width families in bold. The constructor fills fixedPitchList through
 * Win32 font enumeration, and the family combo's drawing and selection handlers match names
 * against that list by ordinal comparison. Selecting an element loads its FontStyle into the two
 * boxes. Toggling either box rebuilds the style, stores it under the current key and redraws the
 * sample.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Devart.Common;
using Devart.Shell.Utils;

namespace Devart.Shell {

  public class TextEditorFontColorsOptions : EditorStylesOptionsControl {
    private List<string> fixedPitchList;
    private CheckEdit chkItalic;
    private CheckEdit chkBold;
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    public TextEditorFontColorsOptions() {
      InitializeComponent();
      InitializeStrings();

      // Shifts the color labels and combos 43 pixels down, since the bold and italic boxes sit at
      // y 60.
      new List<Control> {
        lbBackColor, lbForeColor, cbBackColor, cbForeColor
      }.ForEach(control => control.Top += 43);

      fixedPitchList = new List<string>(50);
      NativeMethods.LogFont logFont = new NativeMethods.LogFont();
      logFont.lfCharSet = (byte)NativeMethods.CharacterSetFlags.DEFAULT_CHARSET;
      logFont.lfPitchAndFamily = (byte)NativeMethods.PitchFlags.FIXED_PITCH;

      // EnumFontFamiliesEx runs EnumFontCallback before it returns, so the list is filled when the
      // constructor ends. The HDC is released before the Graphics is disposed.
      using(Graphics g = CreateGraphics()) {
        IntPtr hDC = g.GetHdc();
        UnsafeNativeMethods.EnumFontFamiliesEx(hDC, ref logFont, new UnsafeNativeMethods.FONTENUMPROC(this.EnumFontCallback), 0, 0);
        g.ReleaseHdc(hDC);
      }
    }

    protected override void Dispose(bool disposing) {
      if(disposing)
        if(components != null) components.Dispose();
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.chkItalic = new DevExpress.XtraEditors.CheckEdit();
      this.chkBold = new DevExpress.XtraEditors.CheckEdit();
      this.SuspendLayout();
      // 
      // chkItalic
      // 
      this.chkItalic.Location = new System.Drawing.Point(304, 60);
      this.chkItalic.Name = "chkItalic";
      this.chkItalic.Size = new System.Drawing.Size(72, 24);
      this.chkItalic.TabIndex = 30;
      this.chkItalic.CheckedChanged += new System.EventHandler(this.chkBoldCheckedChanged);
      this.chkItalic.Text = "&Italic";
      // 
      // chkBold
      // 
      this.chkBold.Location = new System.Drawing.Point(232, 60);
      this.chkBold.Name = "chkBold";
      this.chkBold.Size = new System.Drawing.Size(72, 24);
      this.chkBold.TabIndex = 29;
      this.chkBold.CheckedChanged += new System.EventHandler(this.chkBoldCheckedChanged);
      this.chkBold.Text = "&Bold";
      // 
      // cbFontFamily
      // 
      this.cbFontFamily.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.cbFontFamilyDrawItem);
      // 
      // lbFontSample
      // 
      this.lbFontSample.Paint += new System.Windows.Forms.PaintEventHandler(this.lbFontSamplePaint);
      // 
      // lbFontName
      // 
      this.lbFontName.Text = "&Font (bold type indicates fixed-width fonts):";

      this.Controls.Add(chkBold);
      this.Controls.Add(chkItalic);

      this.Name = "TextEditorFontColorsOptions";

      this.ResumeLayout(false);
    }

    private void InitializeStrings() {
      this.chkItalic.Text = TextEditorRes.TextEditorFontColorsOptions_chkItalic_Text;
      this.chkBold.Text = TextEditorRes.TextEditorFontColorsOptions_chkBold_Text;
      this.lbFontName.Text = TextEditorRes.TextEditorFontColorsOptions_lbFontName_Text;
    }
    #endregion

    protected override void cbFontFamily_SelectedIndexChanged(object sender, EventArgs e) {
      // The flag is set inside try and cleared in finally. A nested call caused by changing the
      // font therefore returns at once, and the flag resets even if creating the Font throws.
      if(internalChange) return;
      try {
        internalChange = true;
        FontStyle style = System.Drawing.FontStyle.Regular;

        // fixedPitchList stays null until the constructor assigns it after InitializeComponent, so
        // a call made earlier keeps the regular style.
        if(fixedPitchList != null)
          foreach(string fontFamilyName in fixedPitchList) {
            if(string.Compare(fontFamilyName, (string)cbFontFamily.SelectedItem, StringComparison.Ordinal) == 0)
              style = FontStyle.Bold;
          }

        WinUtils.FixFPU();
        cbFontFamily.Font = new Font(cbFontFamily.Font.Name, cbFontFamily.Font.Size, style);
      } finally {
        internalChange = false;
      }
      base.cbFontFamily_SelectedIndexChanged(sender, e);
    }

    /// <summary>
    /// Convenience routine for enabling/disabling the color controls based on whether the selected item can change them
    /// </summary>
    /// <param name="currentElement">TextElement to check</param>
    private void EnableControls(TextElement currentElement) {
      // An element with CanHaveForeColor but not CanHaveFontStyle gets an active fore color box
      // and disabled style boxes.
      cbForeColor.Enabled =
      (TextElement.CanHaveForeColor & currentElement.EnabledControls) != 0;
      cbBackColor.Enabled =
      (TextElement.CanHaveBackColor & currentElement.EnabledControls) != 0;
      chkBold.Enabled =
      chkItalic.Enabled =
      (TextElement.CanHaveFontStyle & currentElement.EnabledControls) != 0;
    }

    protected override void lbItemsSelectedIndexChanged(object sender, EventArgs e) {
      TextElement currentElement = (TextElement)items[GetCurrentElementKey()];
      EnableControls(currentElement);

      FontStyle storedStyle = currentElement.FontStyle;
      // The first assignment can raise chkBoldCheckedChanged while the italic box still shows the
      // previous element's value. The second assignment then corrects it, so the element keeps its
      // own style.
      chkBold.Checked = ((storedStyle & FontStyle.Bold) != 0);
      chkItalic.Checked = (storedStyle & FontStyle.Italic) != 0;
      base.lbItemsSelectedIndexChanged(sender, e);
    }

    private void cbFontFamilyDrawItem(object sender, ListBoxDrawItemEventArgs e) {
      if(e.Index == -1) return;
      e.Handled = true;
      WinUtils.FixFPU();
      Font font = new Font(e.Appearance.Font.Name, e.Appearance.Font.Size, System.Drawing.FontStyle.Regular);

      // On a match the regular font is disposed and replaced by a bold one. Whichever font is in
      // use is disposed after drawing.
      foreach(string fontFamilyName in fixedPitchList) {
        if(string.Compare(fontFamilyName, (string)cbFontFamily.Properties.Items[e.Index], StringComparison.Ordinal) == 0) {
          WinUtils.FixFPU();
          font.Dispose();
          font = new Font(e.Appearance.Font.Name, e.Appearance.Font.Size, System.Drawing.FontStyle.Bold);
          break;
        }
      }

      e.Appearance.DrawBackground(e.Cache, e.Bounds);
      Color color = Color.FromKnownColor(KnownColor.WindowText);
      if((e.State & DrawItemState.Focus) != 0)
        color = Color.FromKnownColor(KnownColor.HighlightText);
      using(SolidBrush brush = new SolidBrush(color)) {
        e.Graphics.DrawString((string)cbFontFamily.Properties.Items[e.Index], font, brush, e.Bounds, StringFormat.GenericDefault);
      }
      font.Dispose();
    }

    private void chkBoldCheckedChanged(object sender, EventArgs e) {
      TextElement currentElement = (TextElement)items[GetCurrentElementKey()];
      // Example: only Bold checked gives FontStyle.Bold, and both checked give Bold | Italic.
      FontStyle style = FontStyle.Regular;
      if(chkBold.Checked)
        style |= FontStyle.Bold;
      if(chkItalic.Checked)
        style |= FontStyle.Italic;
      currentElement.FontStyle = style;
      items[GetCurrentElementKey()] = (ColoredElement)currentElement;
      DrawFont();
    }

    private void lbFontSamplePaint(object sender, PaintEventArgs e) {
      if(((TextElement)items[GetCurrentElementKey()]).Bordered) {
        // Centers a rectangle the size of the text, wrapped at the client width minus 4. A 200 by
        // 50 client and a 120 by 20 text give the corner (40, 15).
        SizeF sizeF = e.Graphics.MeasureString(lbFontSample.Text, lbFontSample.Font, lbFontSample.ClientSize.Width - 4);
        PointF point1 = (PointF)(lbFontSample.ClientSize - sizeF);
        point1.X = point1.X / 2f;
        point1.Y = point1.Y / 2f;
        using(Pen pen = new Pen(lbFontSample.ForeColor, 1)) {
          e.Graphics.DrawRectangle(pen, point1.X, point1.Y, sizeF.Width, sizeF.Height);
        }
      }
    }

    protected override void DrawFont() {
      WinUtils.FixFPU();
      // An ArgumentException from the Font constructor, such as for an unusable name or size, is
      // rethrown as MessageException with the original as its inner exception.
      if(items == null)
        return;
      try {
        lbFontSample.Font = new Font(currentFontName, currentFontSize, ((TextElement)items[GetCurrentElementKey()]).FontStyle);
      } catch(ArgumentException e) {
        throw new MessageException(e.Message, e);
      }
    }

    private int EnumFontCallback(ref NativeMethods.ENUMLOGFONT lpelf, IntPtr lpntm, int FontType, IntPtr lParam) {
      // Adds the full name only when it differs from lastFamily and the fixed-pitch bit is set.
      // Returning 1 keeps the enumeration going.
      if(string.Compare(lpelf.elfFullName, lastFamily, StringComparison.CurrentCulture) != 0) {
        if((lpelf.elfLogFont.lfPitchAndFamily & (byte)NativeMethods.PitchFlags.FIXED_PITCH) != 0) {
          fixedPitchList.Add(lpelf.elfFullName);
        }
      }
      return 1;
    }
    public override string HelpKeyword { get { return Devart.Shell.Utils.CommonHelpKeywords.OptionsTextEditorFontColors; } }
    public override string OptionGroupId { get { return "Text"; } }

    public override void LoadToControls() {
      base.LoadToControls();
      // FindString gives -1 when no item has the plain-text caption.
      lbItems.SelectedIndex = lbItems.FindString(TextEditorSR.TextEditorOption_PlainText);
    }
  }
}
