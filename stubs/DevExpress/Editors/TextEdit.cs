// Stand-in for DevExpress.XtraEditors.TextEdit, ButtonEdit and MemoEdit (outside library not available): a TextBox (multi-line for the memo) keeping the text as the edit value, with editor buttons as plain buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public class TextEdit : BaseEdit
	{
		public TextEdit()
		{
			SetInnerControl(CreateInnerControl());
			Size = new Size(100, InnerControl.PreferredSize.Height);
		}

		public new RepositoryItemTextEdit Properties
		{
			get { return (RepositoryItemTextEdit)base.Properties; }
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemTextEdit();
		}

		protected virtual Control CreateInnerControl()
		{
			TextBox textBox = new TextBox();
			textBox.TextChanged += delegate { OnInnerTextChanged(); };
			return textBox;
		}

		protected TextBox TextBox
		{
			get { return InnerControl as TextBox; }
		}

		public int SelectionStart
		{
			get
			{
				ComboBox comboBox = InnerControl as ComboBox;
				return comboBox != null ? comboBox.SelectionStart : TextBox.SelectionStart;
			}
			set
			{
				ComboBox comboBox = InnerControl as ComboBox;
				if (comboBox != null)
					comboBox.SelectionStart = value;
				else
					TextBox.SelectionStart = value;
			}
		}

		public int SelectionLength
		{
			get
			{
				ComboBox comboBox = InnerControl as ComboBox;
				return comboBox != null ? comboBox.SelectionLength : TextBox.SelectionLength;
			}
			set
			{
				ComboBox comboBox = InnerControl as ComboBox;
				if (comboBox != null)
					comboBox.SelectionLength = value;
				else
					TextBox.SelectionLength = value;
			}
		}

		public string SelectedText
		{
			get
			{
				ComboBox comboBox = InnerControl as ComboBox;
				return comboBox != null ? comboBox.SelectedText : TextBox.SelectedText;
			}
			set
			{
				ComboBox comboBox = InnerControl as ComboBox;
				if (comboBox != null)
					comboBox.SelectedText = value;
				else
					TextBox.SelectedText = value;
			}
		}

		public virtual void SelectAll()
		{
			Select(0, Text.Length);
		}

		public void DeselectAll()
		{
			SelectionLength = 0;
		}

		public void Select(int start, int length)
		{
			ComboBox comboBox = InnerControl as ComboBox;
			if (comboBox != null)
			{
				if (comboBox.DropDownStyle != ComboBoxStyle.DropDownList)
					comboBox.Select(start, length);
			}
			else
				TextBox.Select(start, length);
		}


		protected virtual bool IsTextEditable
		{
			get { return !Properties.ReadOnly; }
		}

		protected virtual void OnInnerTextChanged()
		{
			if (!IsInnerUpdate)
				SetEditValue(InnerControl.Text);
		}

		protected override void UpdateInnerControl()
		{
			TextBox textBox = TextBox;
			if (textBox == null)
				return;
			BeginInnerUpdate();
			try
			{
				textBox.ReadOnly = !IsTextEditable;
				textBox.BorderStyle = Properties.BorderStyle == BorderStyles.NoBorder ? BorderStyle.None : BorderStyle.Fixed3D;
				string text = GetDisplayText();
				if (textBox.Text != text)
					textBox.Text = text;
			}
			finally
			{
				EndInnerUpdate();
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled && e.KeyCode == Keys.Enter && Properties.ValidateOnEnterKey)
				DoValidate();
		}
	}

	public class MemoEdit : TextEdit
	{
		public new RepositoryItemMemoEdit Properties
		{
			get { return (RepositoryItemMemoEdit)base.Properties; }
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemMemoEdit();
		}

		protected override Control CreateInnerControl()
		{
			TextBox textBox = (TextBox)base.CreateInnerControl();
			textBox.Multiline = true;
			textBox.AcceptsReturn = true;
			textBox.ScrollBars = ScrollBars.Vertical;
			return textBox;
		}

		public string[] Lines
		{
			get { return TextBox.Lines; }
			set { EditValue = string.Join(Environment.NewLine, value); }
		}
	}

	public class ButtonEdit : TextEdit
	{
		private readonly List<Button> buttonControls = new List<Button>();

		public ButtonEdit()
		{
			UpdateButtons();
		}

		public new RepositoryItemButtonEdit Properties
		{
			get { return (RepositoryItemButtonEdit)base.Properties; }
		}

		public event ButtonPressedEventHandler ButtonClick
		{
			add { Properties.ButtonClick += value; }
			remove { Properties.ButtonClick -= value; }
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemButtonEdit();
		}

		protected override bool IsTextEditable
		{
			get { return base.IsTextEditable && Properties.TextEditStyle == TextEditStyles.Standard; }
		}

		/// <summary>Buttons the inner control already shows itself (a combo box's arrow) get no plain button.</summary>
		protected virtual bool HasOwnButton(EditorButton button)
		{
			return false;
		}

		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			if (InnerControl == null || IsSameButtons())
				return;
			foreach (Button control in buttonControls)
			{
				Controls.Remove(control);
				control.Dispose();
			}
			buttonControls.Clear();
			foreach (EditorButton button in Properties.GetShownButtons())
			{
				if (!button.Visible || HasOwnButton(button))
					continue;
				EditorButton editorButton = button;
				Button control = new Button();
				control.Tag = button;
				control.Text = button.Caption.Length > 0 ? button.Caption : GetKindText(button.Kind);
				control.Image = button.Image;
				control.Enabled = button.Enabled;
				// A button whose Width is 0 or less gets a fixed 20 pixels here, whereas
				// DevExpress sizes such a button to fit its content.
				control.Width = button.Width > 0 ? button.Width : 20;
				control.Dock = DockStyle.Right;
				control.TabStop = false;
				control.Click += delegate { PerformClick(editorButton); };
				buttonControls.Add(control);
				Controls.Add(control);
			}
		}

		private bool IsSameButtons()
		{
			int i = 0;
			foreach (EditorButton button in Properties.GetShownButtons())
			{
				if (!button.Visible || HasOwnButton(button))
					continue;
				if (i >= buttonControls.Count || buttonControls[i].Tag != button)
					return false;
				i++;
			}
			return i == buttonControls.Count;
		}

		/// <summary>
		/// Predefined kinds become text on a plain Button here, while DevExpress draws each kind as
		/// a skinned glyph.
		/// </summary>
		private static string GetKindText(ButtonPredefines kind)
		{
			switch (kind)
			{
				case ButtonPredefines.Combo:
				case ButtonPredefines.DropDown:
				case ButtonPredefines.Down: return "\u25BC";
				case ButtonPredefines.Up: return "\u25B2";
				case ButtonPredefines.Left: return "<";
				case ButtonPredefines.Right: return ">";
				case ButtonPredefines.Plus: return "+";
				case ButtonPredefines.Minus: return "-";
				case ButtonPredefines.Close:
				case ButtonPredefines.Delete: return "X";
				case ButtonPredefines.OK: return "OK";
				default: return "...";
			}
		}

		public void PerformClick(EditorButton button)
		{
			if (button == null || !Enabled || !button.Enabled)
				return;
			OnClickButton(button);
		}

		protected virtual void OnClickButton(EditorButton button)
		{
			Properties.RaiseButtonClick(new ButtonPressedEventArgs(button));
		}
	}
}
