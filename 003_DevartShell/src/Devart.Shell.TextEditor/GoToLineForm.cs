/*
 * Builds a fixed-size modal dialog with a label, a number box and OK and Cancel buttons, and
 * returns the chosen number through Line after the caller's ShowDialog. The caller passes the
 * current 1-based line and the line count, and the box is held to that range. Enter and Escape map
 * to the two buttons.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Devart.Shell.TextEditor
{
	#region GoToLineForm
	/// <summary>
	/// Asks for a line number from 1 to the editor's line count (Edit > Go To).
	/// </summary>
	internal class GoToLineForm : Form
	{
		private NumericUpDown lineEdit = new NumericUpDown();

		public GoToLineForm(int line, int lineCount)
		{
			Text = TextEditorSR.GoToLineCaption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(260, 90);

			Label label = new Label();
			label.AutoSize = true;
			label.Location = new Point(12, 12);
			label.Text = string.Format(CultureInfo.CurrentCulture, TextEditorSR.GoToLineLabel, lineCount);

			lineEdit.Location = new Point(12, 32);
			lineEdit.Width = 236;
			lineEdit.Minimum = 1;
			// With a line count of 0, Maximum becomes 1, so it never falls below Minimum.
			lineEdit.Maximum = Math.Max(1, lineCount);
			lineEdit.Value = Math.Max(1, Math.Min(line, lineCount));
			// Selecting the whole text lets a typed number replace the current one.
			lineEdit.Select(0, lineEdit.Text.Length);

			Button ok = new Button();
			ok.Text = TextEditorSR.ButtonOK;
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(92, 60);

			Button cancel = new Button();
			cancel.Text = TextEditorSR.ButtonCancel;
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(173, 60);

			Controls.AddRange(new Control[] { label, lineEdit, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// The line chosen, 1-based.
		/// </summary>
		public int Line
		{
			get { return (int)lineEdit.Value; }
		}
	}
	#endregion
}
