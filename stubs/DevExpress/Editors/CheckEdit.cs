// Stand-in for DevExpress.XtraEditors.CheckEdit (outside library not available): a CheckBox (a RadioButton in radio style) keeping Checked/CheckState as the edit value; radio-style editors of one group index uncheck each other.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public class CheckEdit : BaseEdit
	{
		public event EventHandler CheckedChanged;
		public event EventHandler CheckStateChanged;

		public CheckEdit()
		{
			InitEditValue(false);
			SetInnerControl(CreateButton());
			Size = new Size(75, 19);
		}

		public new RepositoryItemCheckEdit Properties
		{
			get { return (RepositoryItemCheckEdit)base.Properties; }
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemCheckEdit();
		}

		public override string Text
		{
			get { return Properties.Caption; }
			set { Properties.Caption = value; }
		}

		public CheckState CheckState
		{
			get { return Properties.GetStateByValue(EditValue); }
			set { SetEditValue(Properties.GetValueByState(value)); }
		}

		public bool Checked
		{
			get { return CheckState == CheckState.Checked; }
			set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
		}

		protected ButtonBase Button
		{
			get { return (ButtonBase)InnerControl; }
		}

		private ButtonBase CreateButton()
		{
			ButtonBase button;
			if (Properties.CheckStyle == CheckStyles.Radio)
			{
				RadioButton radio = new RadioButton();
				radio.AutoCheck = false;
				button = radio;
			}
			else
			{
				CheckBox check = new CheckBox();
				check.AutoCheck = false;
				button = check;
			}
			button.Click += delegate { Toggle(); };
			return button;
		}

		public virtual void Toggle()
		{
			if (Properties.ReadOnly || !Enabled)
				return;
			CheckState next;
			// Clicking never gives Indeterminate in this stub; DevExpress cycles through it when
			// Properties.AllowGrayed is true.
			if (Properties.CheckStyle == CheckStyles.Radio)
				next = CheckState.Checked;
			else
				next = CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
			SetEditValue(Properties.GetValueByState(next));
		}

		protected override void OnEditValueChanged()
		{
			base.OnEditValueChanged();
			if (Checked && Properties.CheckStyle == CheckStyles.Radio)
				UncheckGroup();
			OnCheckedChanged(EventArgs.Empty);
			OnCheckStateChanged(EventArgs.Empty);
		}

		protected virtual void OnCheckedChanged(EventArgs e)
		{
			if (CheckedChanged != null)
				CheckedChanged(this, e);
		}

		protected virtual void OnCheckStateChanged(EventArgs e)
		{
			if (CheckStateChanged != null)
				CheckStateChanged(this, e);
		}

		private void UncheckGroup()
		{
			if (Parent == null || Properties.RadioGroupIndex < 0)
				return;
			foreach (Control control in Parent.Controls)
			{
				CheckEdit other = control as CheckEdit;
				if (other != null && other != this && other.Properties.CheckStyle == CheckStyles.Radio &&
					other.Properties.RadioGroupIndex == Properties.RadioGroupIndex && other.Checked)
					other.Checked = false;
			}
		}

		protected internal override void OnPropertiesChanged()
		{
			bool radio = Properties.CheckStyle == CheckStyles.Radio;
			if (InnerControl != null && radio != (InnerControl is RadioButton))
				SetInnerControl(CreateButton());
			base.OnPropertiesChanged();
		}

		protected override void UpdateInnerControl()
		{
			ButtonBase button = InnerControl as ButtonBase;
			if (button == null)
				return;
			button.Text = Properties.Caption;
			CheckBox check = button as CheckBox;
			if (check != null)
				check.CheckState = CheckState;
			else
				((RadioButton)button).Checked = Checked;
			if (Properties.AutoWidth)
				Width = button.PreferredSize.Width;
		}
	}
}
