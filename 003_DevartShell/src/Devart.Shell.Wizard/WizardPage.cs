using System.Drawing;
using System.Windows.Forms;

namespace Devart.Shell.Wizard
{
	#region WizardPage
	/// <summary>
	/// One step of a wizard. The wizard creates it from its registered type with the wizard as the
	/// only argument, loads it each time it is shown (reload is true on the first showing and after
	/// NextTimeReload) and saves it before moving on.
	/// </summary>
	public class WizardPage : UserControl
	{
		private readonly IWizard wizard;
		private string caption;
		private string description;
		private string helpKeyword;
		private bool canContinue = true;
		private bool reload = true;

		public WizardPage(IWizard wizard)
		{
			this.wizard = wizard;
		}

		protected IWizard Wizard
		{
			get { return wizard; }
		}

		/// <summary>
		/// Shown in the wizard's header while the page is current.
		/// </summary>
		public string Caption
		{
			get { return caption; }
			set
			{
				caption = value;
				OnHeaderChanged();
			}
		}

		public string Description
		{
			get { return description; }
			set
			{
				description = value;
				OnHeaderChanged();
			}
		}

		public string HelpKeyword
		{
			get { return helpKeyword; }
			set { helpKeyword = value; }
		}

		/// <summary>
		/// False keeps Next and Finish off when the wizard sets the buttons.
		/// </summary>
		protected virtual bool CanContinue
		{
			get { return canContinue; }
			set
			{
				if (canContinue != value)
				{
					canContinue = value;
					UpdateButtons();
				}
			}
		}

		internal bool CanContinueState
		{
			get { return CanContinue; }
		}

		/// <summary>
		/// Lets the wizard set the buttons again from the page's routes and CanContinue.
		/// </summary>
		protected void UpdateButtons()
		{
			Wizard owner = wizard as Wizard;
			if (owner != null && owner.CurrentPage == this)
				owner.UpdateButtons();
		}

		public void NextTimeReload()
		{
			reload = true;
		}

		public void LoadState()
		{
			bool reloadNow = reload;
			reload = false;
			LoadStateInternal(reloadNow);
		}

		protected virtual void LoadStateInternal(bool reload)
		{
			UpdateButtons();
		}

		/// <summary>
		/// Hands what the user chose to the wizard.
		/// </summary>
		public virtual void SaveState()
		{
		}

		private void OnHeaderChanged()
		{
			Wizard owner = wizard as Wizard;
			if (owner != null && owner.CurrentPage == this)
				owner.UpdateHeader();
		}
	}
	#endregion

	#region FinishPage
	/// <summary>
	/// The last page: shows the wizard's "ResultMessage" once the operation has run.
	/// </summary>
	public class FinishPage : WizardPage
	{
		private TextBox tbResult;

		public FinishPage(IWizard wizard)
			: base(wizard)
		{
			InitializeComponent();
		}

		protected override void LoadStateInternal(bool reload)
		{
			base.LoadStateInternal(reload);
			if (reload)
				tbResult.Text = Wizard.GetProperty("ResultMessage") as string;
		}

		private void InitializeComponent()
		{
			this.tbResult = new TextBox();
			this.SuspendLayout();
			// 
			// tbResult
			// 
			this.tbResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tbResult.BackColor = SystemColors.Control;
			this.tbResult.BorderStyle = BorderStyle.None;
			this.tbResult.Location = new Point(40, 24);
			this.tbResult.Multiline = true;
			this.tbResult.Name = "tbResult";
			this.tbResult.ReadOnly = true;
			this.tbResult.ScrollBars = ScrollBars.Vertical;
			this.tbResult.Size = new Size(440, 240);
			this.tbResult.TabIndex = 0;
			this.tbResult.TabStop = false;
			// 
			// FinishPage
			// 
			this.Controls.Add(this.tbResult);
			this.Name = "FinishPage";
			this.Size = new Size(520, 290);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
	#endregion
}
