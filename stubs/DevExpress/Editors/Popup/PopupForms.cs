// Stand-in for DevExpress.XtraEditors.Popup popup forms (outside library not available): a borderless owned Form under the editor that hosts the popup container and its OK/Cancel buttons.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Popup
{
	public class PopupBaseForm : Form
	{
		private readonly PopupBaseEdit ownerEdit;

		public PopupBaseForm(PopupBaseEdit ownerEdit)
		{
			this.ownerEdit = ownerEdit;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ControlBox = false;
			Text = string.Empty;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			KeyPreview = true;
		}

		public PopupBaseEdit OwnerEdit
		{
			get { return ownerEdit; }
		}

		protected virtual Size CalcFormSize()
		{
			Size size = ownerEdit.Properties.PopupFormSize;
			return new Size(size.Width > 0 ? size.Width : ownerEdit.Width, size.Height > 0 ? size.Height : 200);
		}

		public virtual void ShowPopupForm()
		{
			Size = CalcFormSize();
			Rectangle editBounds = ownerEdit.RectangleToScreen(ownerEdit.ClientRectangle);
			Rectangle screen = Screen.FromControl(ownerEdit).WorkingArea;
			int y = editBounds.Bottom + Height <= screen.Bottom ? editBounds.Bottom : Math.Max(screen.Top, editBounds.Top - Height);
			int x = Math.Max(screen.Left, Math.Min(editBounds.Left, screen.Right - Width));
			Location = new Point(x, y);
			Form owner = ownerEdit.FindForm();
			if (owner != null && owner != this)
				Owner = owner;
			Show();
			Activate();
		}

		public virtual void HidePopupForm()
		{
			Hide();
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			if (Visible && ownerEdit.IsPopupOpen)
				ownerEdit.CancelPopup();
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == Keys.Escape)
			{
				ownerEdit.CancelPopup();
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}
	}

	public class PopupContainerForm : PopupBaseForm
	{
		protected bool fShowOkButton;
		protected BlobCloseButtonStyle fCloseButtonStyle = BlobCloseButtonStyle.Glyph;
		private readonly Panel buttonPanel;
		private readonly SimpleButton okButton;
		private readonly SimpleButton closeButton;
		private bool showOk;
		private bool showClose;

		public PopupContainerForm(PopupContainerEdit ownerEdit)
			: base(ownerEdit)
		{
			buttonPanel = new Panel();
			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.Height = 30;
			okButton = new SimpleButton();
			okButton.Text = "OK";
			okButton.Click += delegate { OwnerEdit.ClosePopup(PopupCloseMode.ButtonClick); };
			closeButton = new SimpleButton();
			closeButton.Text = "Cancel";
			closeButton.Click += delegate { OwnerEdit.CancelPopup(); };
			buttonPanel.Controls.Add(okButton);
			buttonPanel.Controls.Add(closeButton);
			buttonPanel.Resize += delegate { LayoutButtons(); };
			Controls.Add(buttonPanel);
		}

		public new PopupContainerEdit OwnerEdit
		{
			get { return (PopupContainerEdit)base.OwnerEdit; }
		}

		public SimpleButton OkButton
		{
			get { return okButton; }
		}

		public SimpleButton CloseButton
		{
			get { return closeButton; }
		}

		protected override Size CalcFormSize()
		{
			Size size = OwnerEdit.Properties.PopupFormSize;
			PopupContainerControl control = OwnerEdit.Properties.PopupControl;
			int height = control.Height + (showOk || showClose ? buttonPanel.Height : 0) + (Height - ClientSize.Height);
			return new Size(size.Width > 0 ? size.Width : OwnerEdit.Width, size.Height > 0 ? size.Height : height);
		}

		public override void ShowPopupForm()
		{
			PopupContainerControl control = OwnerEdit.Properties.PopupControl;
			showOk = fShowOkButton;
			// With the default Glyph style and no OK button, no close button and no bottom panel
			// appear in this stub, while DevExpress shows a close glyph in the popup's bottom bar
			// for that style.
			showClose = fCloseButtonStyle == BlobCloseButtonStyle.Caption || fShowOkButton;
			okButton.Visible = showOk;
			closeButton.Visible = showClose;
			buttonPanel.Visible = showOk || showClose;
			if (control != null)
			{
				control.OwnerEdit = OwnerEdit;
				control.Dock = DockStyle.Fill;
				if (control.Parent != this)
				{
					Controls.Add(control);
					control.BringToFront();
				}
				control.Visible = true;
			}
			LayoutButtons();
			base.ShowPopupForm();
			if (control != null)
				control.SelectNextControl(null, true, true, true, true);
		}

		private void LayoutButtons()
		{
			int right = buttonPanel.ClientSize.Width - 4;
			foreach (SimpleButton button in new SimpleButton[] { closeButton, okButton })
			{
				if (button == okButton ? !showOk : !showClose)
					continue;
				button.SetBounds(right - 75, 3, 75, 24);
				right -= 79;
			}
		}
	}
}
