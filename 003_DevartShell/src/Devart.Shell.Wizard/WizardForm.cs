/*
 * Shows a wizard's pages in a fixed-size dialog. The public methods fill in the header, swap in
 * the current page, and set which buttons are enabled and what they say. Button clicks and help
 * requests go back to the wizard through GoBack, GoNext, Finish and ShowHelp. Cancel closes the
 * dialog on its own through its DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell.Controls;

namespace Devart.Shell.Wizard
{
	/// <summary>
	/// The dialog a Wizard runs in: a header with the page's caption and description, the current
	/// page, and the Help, Back, Next, Finish and Cancel buttons, which hand on to the wizard.
	/// </summary>
	internal class WizardForm : Form
	{
		#region Fields
		private readonly Wizard wizard;
		private Panel pnHeader;
		private Label lbCaption;
		private Label lbDescription;
		private LineControl lnHeader;
		private Panel pnPage;
		private Panel pnButtons;
		private LineControl lnButtons;
		private Button btnHelp;
		private Button btnBack;
		private Button btnNext;
		private Button btnFinish;
		private Button btnCancel;
		#endregion

		public WizardForm(Wizard wizard)
		{
			this.wizard = wizard;
			InitializeComponent();
			InitializeStrings();
		}

		#region Methods
		public void ShowPage(WizardPage page)
		{
			// Layout is held until the new page is docked, and the finally block resumes it even
			// if adding the page throws. Clear takes the previous page off the panel without
			// disposing it.
			pnPage.SuspendLayout();
			try
			{
				pnPage.Controls.Clear();
				page.Dock = DockStyle.Fill;
				pnPage.Controls.Add(page);
			}
			finally
			{
				pnPage.ResumeLayout();
			}
		}

		public void SetHeader(string caption, string description)
		{
			lbCaption.Text = caption;
			lbDescription.Text = description;
		}

		public void SetFinishText(string text)
		{
			// A null or empty text keeps the current caption.
			if (!String.IsNullOrEmpty(text))
				btnFinish.Text = text;
		}

		public void UpdateButtons(WizardButtons enabled)
		{
			btnBack.Enabled = (enabled & WizardButtons.Back) != 0;
			btnNext.Enabled = (enabled & WizardButtons.Next) != 0;
			btnFinish.Enabled = (enabled & WizardButtons.Finish) != 0;
			// Enter goes to Next when it is on, else to Finish, else nowhere. For example, Back |
			// Finish (5) enables Back and Finish and makes Finish the accept button.
			if (btnNext.Enabled)
				AcceptButton = btnNext;
			else if (btnFinish.Enabled)
				AcceptButton = btnFinish;
			else
				AcceptButton = null;
		}

		/// <summary>
		/// After the operation Cancel turns into Close, which ends the dialog with OK.
		/// </summary>
		public void SetCompleted(bool completed)
		{
			// btnCancel is also the form's CancelButton, so Esc follows the same switch and closes
			// with OK once the operation is completed.
			btnCancel.Text = completed ? ShellRes.Wizard_btnClose_Text : ShellRes.Wizard_btnCancel_Text;
			btnCancel.DialogResult = completed ? DialogResult.OK : DialogResult.Cancel;
		}

		public void SetHelpEnabled(bool enabled)
		{
			btnHelp.Enabled = enabled;
		}

		public void CloseWith(DialogResult result)
		{
			DialogResult = result;
			Close();
		}

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			// Marking the request handled stops it from going further. F1 and the title-bar help
			// button (HelpButton is on) both end in the wizard's help.
			hevent.Handled = true;
			wizard.ShowHelp();
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			wizard.GoBack();
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			wizard.GoNext();
		}

		private void btnFinish_Click(object sender, EventArgs e)
		{
			wizard.Finish();
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			wizard.ShowHelp();
		}
		#endregion

		#region WinForms Designer
		/// <summary>
		/// pnPage (Fill) is added before pnButtons and pnHeader, so it is docked last and takes the
		/// space the header and the button bar leave.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnHeader = new Panel();
			this.lbCaption = new Label();
			this.lbDescription = new Label();
			this.lnHeader = new LineControl();
			this.pnPage = new Panel();
			this.pnButtons = new Panel();
			this.lnButtons = new LineControl();
			this.btnHelp = new Button();
			this.btnBack = new Button();
			this.btnNext = new Button();
			this.btnFinish = new Button();
			this.btnCancel = new Button();
			this.pnHeader.SuspendLayout();
			this.pnButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnHeader
			// 
			this.pnHeader.BackColor = SystemColors.Window;
			this.pnHeader.Controls.Add(this.lnHeader);
			this.pnHeader.Controls.Add(this.lbDescription);
			this.pnHeader.Controls.Add(this.lbCaption);
			this.pnHeader.Dock = DockStyle.Top;
			this.pnHeader.Name = "pnHeader";
			this.pnHeader.Size = new Size(544, 60);
			this.pnHeader.TabIndex = 0;
			// 
			// lbCaption
			// 
			this.lbCaption.AutoEllipsis = true;
			this.lbCaption.Font = new Font(this.Font, FontStyle.Bold);
			this.lbCaption.Location = new Point(12, 10);
			this.lbCaption.Name = "lbCaption";
			this.lbCaption.Size = new Size(520, 16);
			this.lbCaption.UseMnemonic = false;
			// 
			// lbDescription
			// 
			this.lbDescription.AutoEllipsis = true;
			this.lbDescription.Location = new Point(24, 30);
			this.lbDescription.Name = "lbDescription";
			this.lbDescription.Size = new Size(508, 26);
			this.lbDescription.UseMnemonic = false;
			// 
			// lnHeader
			// 
			this.lnHeader.Dock = DockStyle.Bottom;
			this.lnHeader.Name = "lnHeader";
			// 
			// pnPage
			// 
			this.pnPage.Dock = DockStyle.Fill;
			this.pnPage.Name = "pnPage";
			this.pnPage.TabIndex = 1;
			// 
			// pnButtons
			// 
			this.pnButtons.Controls.Add(this.btnCancel);
			this.pnButtons.Controls.Add(this.btnFinish);
			this.pnButtons.Controls.Add(this.btnNext);
			this.pnButtons.Controls.Add(this.btnBack);
			this.pnButtons.Controls.Add(this.btnHelp);
			this.pnButtons.Controls.Add(this.lnButtons);
			this.pnButtons.Dock = DockStyle.Bottom;
			this.pnButtons.Name = "pnButtons";
			this.pnButtons.Size = new Size(544, 44);
			this.pnButtons.TabIndex = 2;
			// 
			// lnButtons
			// 
			this.lnButtons.Dock = DockStyle.Top;
			this.lnButtons.Name = "lnButtons";
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnHelp.Location = new Point(12, 12);
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = new Size(75, 23);
			this.btnHelp.TabIndex = 4;
			this.btnHelp.Click += new EventHandler(this.btnHelp_Click);
			// 
			// btnBack
			// 
			this.btnBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnBack.Location = new Point(213, 12);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new Size(75, 23);
			this.btnBack.TabIndex = 0;
			this.btnBack.Click += new EventHandler(this.btnBack_Click);
			// 
			// btnNext
			// 
			this.btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnNext.Location = new Point(294, 12);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new Size(75, 23);
			this.btnNext.TabIndex = 1;
			this.btnNext.Click += new EventHandler(this.btnNext_Click);
			// 
			// btnFinish
			// 
			this.btnFinish.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnFinish.Location = new Point(375, 12);
			this.btnFinish.Name = "btnFinish";
			this.btnFinish.Size = new Size(75, 23);
			this.btnFinish.TabIndex = 2;
			this.btnFinish.Click += new EventHandler(this.btnFinish_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(457, 12);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 3;
			// 
			// WizardForm
			// 
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(544, 404);
			this.Controls.Add(this.pnPage);
			this.Controls.Add(this.pnButtons);
			this.Controls.Add(this.pnHeader);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WizardForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.pnHeader.ResumeLayout(false);
			this.pnButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region InitializeStrings
		private void InitializeStrings()
		{
			this.btnHelp.Text = ShellRes.Wizard_btnHelp_Text;
			this.btnBack.Text = ShellRes.Wizard_btnBack_Text;
			this.btnNext.Text = ShellRes.Wizard_btnNext_Text;
			this.btnFinish.Text = ShellRes.Wizard_btnFinish_Text;
			this.btnCancel.Text = ShellRes.Wizard_btnCancel_Text;
		}
		#endregion
	}
}
