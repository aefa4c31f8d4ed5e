// Stand-in for DevExpress.XtraBars.Customization.BarCustomizationForm (outside library not available): lists the manager's
// bars with a check box each that shows or hides the bar.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars.Customization
{
	/// <summary>
	/// This stub's customization form has only a checked list of bars and a Close button. The
	/// DevExpress customization form also has pages for commands and options.
	/// </summary>
	public class BarCustomizationForm : Form
	{
		private readonly CheckedListBox barList = new CheckedListBox();
		private readonly Button closeButton = new Button();
		private BarManager manager;
		private bool filling;

		public BarCustomizationForm()
		{
			Text = "Customize";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(260, 300);
			barList.Dock = DockStyle.Fill;
			barList.CheckOnClick = true;
			barList.IntegralHeight = false;
			barList.ItemCheck += barList_ItemCheck;
			closeButton.Text = "Close";
			closeButton.Dock = DockStyle.Bottom;
			closeButton.Click += delegate { Close(); };
			CancelButton = closeButton;
			Controls.Add(barList);
			Controls.Add(closeButton);
		}

		public BarManager Manager
		{
			get { return manager; }
		}

		public void Init(BarManager manager)
		{
			this.manager = manager;
			FillBars();
		}

		/// <summary>The bars not hidden from customization, checked when visible.</summary>
		private void FillBars()
		{
			filling = true;
			barList.Items.Clear();
			if (manager != null)
			{
				foreach (Bar bar in manager.Bars)
					if (!bar.OptionsBar.Hidden)
						barList.Items.Add(bar, bar.Visible);
			}
			filling = false;
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			FillBars();
		}

		private void barList_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (filling)
				return;
			Bar bar = (Bar)barList.Items[e.Index];
			if (bar.OptionsBar.DisableClose && e.NewValue != CheckState.Checked)
				e.NewValue = e.CurrentValue;
			else
				bar.Visible = e.NewValue == CheckState.Checked;
		}
	}
}
