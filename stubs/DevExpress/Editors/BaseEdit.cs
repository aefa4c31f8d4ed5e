// Stand-in for DevExpress.XtraEditors.BaseControl/BaseEdit (outside library not available): a control that hosts the WinForms control doing the job and keeps the edit value with its changing (cancelable) and changed events.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public class BaseControl : Control
	{
		private static ToolTip toolTips;
		internal static void SetToolTip(Control control, string text)
		{
			if (toolTips == null)
				toolTips = new ToolTip();
			toolTips.SetToolTip(control, text);
		}
	}

	public class BaseEdit : BaseControl
	{
		private readonly RepositoryItem properties;
		private Control innerControl;
		private object editValue;
		private int innerUpdate;

		public BaseEdit()
		{
			properties = CreateRepositoryItem();
			properties.SetOwnerEdit(this);
			SetStyle(ControlStyles.Selectable, false);
		}

		public RepositoryItem Properties
		{
			get { return properties; }
		}

		[Browsable(false)]
		public virtual object EditValue
		{
			get { return editValue; }
			set { SetEditValue(value); }
		}

		public override string Text
		{
			get { return GetDisplayText(); }
			set { EditValue = value; }
		}

		public event EventHandler EditValueChanged
		{
			add { properties.EditValueChanged += value; }
			remove { properties.EditValueChanged -= value; }
		}

		public event ChangingEventHandler EditValueChanging
		{
			add { properties.EditValueChanging += value; }
			remove { properties.EditValueChanging -= value; }
		}

		protected Control InnerControl
		{
			get { return innerControl; }
		}

		protected bool IsInnerUpdate
		{
			get { return innerUpdate > 0; }
		}

		protected virtual RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItem();
		}

		protected virtual string GetDisplayText()
		{
			return properties.GetDisplayText(editValue);
		}

		/// <summary>Puts a WinForms control in place of the editor's face; its input events reach the editor.</summary>
		protected void SetInnerControl(Control control)
		{
			if (innerControl != null)
			{
				Controls.Remove(innerControl);
				innerControl.Dispose();
			}
			innerControl = control;
			if (control == null)
				return;
			control.Dock = DockStyle.Fill;
			control.KeyDown += delegate(object sender, KeyEventArgs e) { OnKeyDown(e); };
			control.KeyUp += delegate(object sender, KeyEventArgs e) { OnKeyUp(e); };
			control.KeyPress += delegate(object sender, KeyPressEventArgs e) { OnKeyPress(e); };
			control.MouseDown += delegate(object sender, MouseEventArgs e) { OnMouseDown(e); };
			control.MouseUp += delegate(object sender, MouseEventArgs e) { OnMouseUp(e); };
			control.MouseMove += delegate(object sender, MouseEventArgs e) { OnMouseMove(e); };
			control.Click += delegate(object sender, EventArgs e) { OnClick(e); };
			control.DoubleClick += delegate(object sender, EventArgs e) { OnDoubleClick(e); };
			control.GotFocus += delegate(object sender, EventArgs e) { OnGotFocus(e); };
			control.LostFocus += delegate(object sender, EventArgs e) { OnLostFocus(e); };
			control.Enabled = Enabled;
			control.Font = Font;
			Controls.Add(control);
			UpdateInnerControl();
		}

		protected void BeginInnerUpdate()
		{
			innerUpdate++;
		}

		protected void EndInnerUpdate()
		{
			innerUpdate--;
		}

		/// <summary>Sets the value once EditValueChanging lets it; false when cancelled.</summary>
		protected internal bool SetEditValue(object value)
		{
			if (object.Equals(value, editValue))
				return true;
			ChangingEventArgs e = new ChangingEventArgs(editValue, value);
			OnEditValueChanging(e);
			if (e.Cancel)
			{
				UpdateInnerControl();
				return false;
			}
			editValue = e.NewValue;
			UpdateInnerControl();
			OnEditValueChanged();
			OnTextChanged(EventArgs.Empty);
			return true;
		}

		protected void InitEditValue(object value)
		{
			editValue = value;
			UpdateInnerControl();
		}

		protected virtual void OnEditValueChanging(ChangingEventArgs e)
		{
			properties.RaiseEditValueChanging(e);
		}

		protected virtual void OnEditValueChanged()
		{
			properties.RaiseEditValueChanged(EventArgs.Empty);
		}

		/// <summary>Shows the current value and settings in the inner control.</summary>
		protected virtual void UpdateInnerControl()
		{
		}

		protected internal virtual void OnPropertiesChanged()
		{
			if (innerControl != null)
				innerControl.Enabled = Enabled && properties.Enabled;
			UpdateInnerControl();
		}

		public virtual bool DoValidate()
		{
			CancelEventArgs e = new CancelEventArgs();
			OnValidating(e);
			if (e.Cancel)
				return false;
			OnValidated(EventArgs.Empty);
			return true;
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			if (innerControl != null)
				innerControl.Enabled = Enabled && properties.Enabled;
			base.OnEnabledChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			if (innerControl != null)
				innerControl.Font = Font;
			base.OnFontChanged(e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			if (innerControl != null)
				innerControl.BackColor = BackColor;
			base.OnBackColorChanged(e);
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			if (innerControl != null)
				innerControl.ForeColor = ForeColor;
			base.OnForeColorChanged(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			if (innerControl != null && !innerControl.Focused && innerControl.CanFocus)
				innerControl.Focus();
			base.OnGotFocus(e);
		}

		public new bool Focus()
		{
			return innerControl != null && innerControl.CanFocus ? innerControl.Focus() : base.Focus();
		}

		public override bool Focused
		{
			get { return base.Focused || (innerControl != null && innerControl.Focused); }
		}
	}
}
