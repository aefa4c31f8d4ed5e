/*
 * A borderless, read-only, word-wrapping multiline text box used as a label, so its text can be
 * selected and copied. It stays out of the tab order. On focus it shows an I-beam cursor and
 * destroys the caret, so no blinking cursor appears.
 */
using System.Windows.Forms;

using Devart.Common;

namespace Devart.Shell.Controls {
  public class TextLabel : TextBox {

    public TextLabel()
      : base() {
      this.AutoSize = false;
      this.BorderStyle = BorderStyle.None;
      this.TabStop = false;
      this.Cursor = Cursors.Arrow;
      this.ReadOnly = true;
      this.Multiline = true;
      this.AcceptsTab = false;
      AcceptsReturn = false;
      this.HideSelection = true;
      this.WordWrap = true;
    }

    protected override void OnGotFocus(System.EventArgs e) {
      base.OnGotFocus(e);
      this.Cursor = Cursors.IBeam;
      UnsafeNativeMethods.DestroyCaret();
    }

    protected override void OnLostFocus(System.EventArgs e) {
      base.OnLostFocus(e);
      this.Cursor = Cursors.Arrow;
    }

  }

}
