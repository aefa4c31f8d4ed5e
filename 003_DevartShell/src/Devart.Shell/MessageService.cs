/*
 * Shows the shell's message boxes and a custom button dialog, resolving caption and owner the same
 * way for each. Every standard box goes through Show, which takes the owner from Owner (the given
 * window, else the main window). The caption comes from DefaultCaption: the shell's application
 * name, or Application.ProductName when there is no shell or no name. ShowCustomMessage builds a
 * private modal form whose buttons are numbered by their place in the array, and returns the
 * number of the one pressed.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Devart.Shell
{
	/// <summary>
	/// Message boxes of the shell, captioned with the application name and owned by the main
	/// window unless an owner is given.
	/// </summary>
	public class MessageService : IMessageService
	{
		public string DefaultCaption
		{
			get
			{
				IShell shell = ServiceManager.Shell;
				// Falls back so that a box shown while no shell is registered, or when its name is
				// empty, still gets a caption.
				return shell != null && !string.IsNullOrEmpty(shell.ApplicationName) ? shell.ApplicationName : Application.ProductName;
			}
		}

		private static string Format(string text, object[] args)
		{
			// Example: ShowWarning(null, "Use {0}") shows Use {0} literally, while
			// ShowWarning(null, "Use {0}", "x") shows Use x, so text with braces and no args is
			// never parsed as a format.
			return args != null && args.Length > 0 ? string.Format(CultureInfo.CurrentCulture, text, args) : text;
		}

		private static IWin32Window Owner(IWin32Window owner)
		{
			return owner ?? ServiceManager.MainWindow;
		}

		private DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(Owner(owner), text, DefaultCaption, buttons, icon);
		}

		/// <summary>
		/// With args the text is a format; with none it is shown as it is.
		/// </summary>
		public void ShowMessage(IWin32Window owner, string text, params object[] args)
		{
			Show(owner, Format(text, args), MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public void ShowMessageFormatted(IWin32Window owner, string format, params object[] args)
		{
			// Unlike the others this always formats, even with no args, so literal braces must be
			// written as {{ and }} or string.Format throws FormatException.
			Show(owner, string.Format(CultureInfo.CurrentCulture, format, args ?? new object[0]), MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public void ShowWarning(IWin32Window owner, string text, params object[] args)
		{
			Show(owner, Format(text, args), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public void ShowError(IWin32Window owner, string text, params object[] args)
		{
			Show(owner, Format(text, args), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void ShowError(IWin32Window owner, Exception exception)
		{
			// Only the message is shown; inner exceptions and the stack trace are not.
			Show(owner, exception.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public bool AskQuestion(IWin32Window owner, string text, params object[] args)
		{
			return Show(owner, Format(text, args), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		public int ShowCustomMessage(IWin32Window owner, string text, string caption, string[] buttons, int defaultButton, int cancelButton, MessageBoxIcon icon)
		{
			bool dontShowAgain;
			// No details, no check box, and the dontShowAgain result is discarded.
			return ShowCustomMessage(owner, text, caption, null, buttons, defaultButton, cancelButton, icon, false, out dontShowAgain);
		}

		/// <summary>
		/// Returns the index of the button chosen, or cancelButton when the box is closed.
		/// </summary>
		public int ShowCustomMessage(IWin32Window owner, string text, string caption, string details, string[] buttons, int defaultButton, int cancelButton, MessageBoxIcon icon, bool showDontShowAgain, out bool dontShowAgain)
		{
			// An empty caption falls back to DefaultCaption. The results are read inside the using
			// block, before the form and its check box are disposed.
			using (CustomMessageForm form = new CustomMessageForm(text, string.IsNullOrEmpty(caption) ? DefaultCaption : caption,
				details, buttons, defaultButton, cancelButton, icon, showDontShowAgain))
			{
				form.ShowDialog(Owner(owner));
				dontShowAgain = form.DontShowAgain;
				return form.Result;
			}
		}

		#region CustomMessageForm
		private class CustomMessageForm : Form
		{
			private int result;
			private CheckBox dontShowAgainBox;

			public CustomMessageForm(string text, string caption, string details, string[] buttons, int defaultButton, int cancelButton, MessageBoxIcon icon, bool showDontShowAgain)
			{
				Text = caption;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = FormStartPosition.CenterParent;
				MinimizeBox = false;
				MaximizeBox = false;
				ShowInTaskbar = false;
				AutoSize = true;
				AutoSizeMode = AutoSizeMode.GrowAndShrink;
				// Starting at cancelButton means that closing the window from its title bar
				// returns cancelButton, even when that index matches no button.
				result = cancelButton;

				TableLayoutPanel layout = new TableLayoutPanel();
				layout.AutoSize = true;
				layout.ColumnCount = 1;
				layout.Padding = new Padding(12);
				Controls.Add(layout);

				Label label = new Label();
				label.AutoSize = true;
				// A height of 0 means no height limit, so long text wraps at 480 pixels and grows
				// downward.
				label.MaximumSize = new Size(480, 0);
				label.Text = text;
				layout.Controls.Add(label);

				if (!string.IsNullOrEmpty(details))
				{
					TextBox detailsBox = new TextBox();
					detailsBox.Multiline = true;
					detailsBox.ReadOnly = true;
					detailsBox.ScrollBars = ScrollBars.Vertical;
					detailsBox.Size = new Size(480, 100);
					detailsBox.Text = details;
					layout.Controls.Add(detailsBox);
				}
				if (showDontShowAgain)
				{
					dontShowAgainBox = new CheckBox();
					dontShowAgainBox.AutoSize = true;
					dontShowAgainBox.Text = "Do not show this message again";
					layout.Controls.Add(dontShowAgainBox);
				}

				FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
				buttonPanel.AutoSize = true;
				buttonPanel.Anchor = AnchorStyles.Right;
				layout.Controls.Add(buttonPanel);
				// With null or empty buttons, a single OK button with index 0 is shown.
				string[] captions = buttons != null && buttons.Length > 0 ? buttons : new string[] { "OK" };
				for (int i = 0; i < captions.Length; i++)
				{
					Button button = new Button();
					button.Text = captions[i];
					button.Tag = i;
					button.AutoSize = true;
					button.Click += new EventHandler(button_Click);
					buttonPanel.Controls.Add(button);
					// A defaultButton or cancelButton outside 0 to Length-1 sets no accept or
					// cancel button, so Enter or Escape then picks no button.
					if (i == defaultButton)
						AcceptButton = button;
					if (i == cancelButton)
						CancelButton = button;
				}
			}

			public int Result
			{
				get { return result; }
			}

			public bool DontShowAgain
			{
				// False when the check box was never created.
				get { return dontShowAgainBox != null && dontShowAgainBox.Checked; }
			}

			private void button_Click(object sender, EventArgs e)
			{
				// The Tag set in the constructor gives the index. Setting DialogResult ends
				// ShowDialog, whose own return value is ignored in favour of Result.
				result = (int)((Button)sender).Tag;
				DialogResult = DialogResult.OK;
			}
		}
		#endregion
	}
}
