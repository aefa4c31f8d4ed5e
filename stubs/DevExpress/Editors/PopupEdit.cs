// Stand-in for DevExpress.XtraEditors.PopupBaseEdit, ComboBoxEdit and MRUEdit (outside library not available): a ComboBox keeping the items, selection and edit value; the MRU editor puts entered text at the top of its list.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public class PopupBaseEdit : ButtonEdit
	{
		private PopupBaseForm popupForm;

		public new RepositoryItemPopupBase Properties
		{
			get { return (RepositoryItemPopupBase)base.Properties; }
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemPopupBase();
		}

		public event CancelEventHandler QueryPopUp
		{
			add { Properties.QueryPopUp += value; }
			remove { Properties.QueryPopUp -= value; }
		}

		public event CloseUpEventHandler CloseUp
		{
			add { Properties.CloseUp += value; }
			remove { Properties.CloseUp -= value; }
		}

		public virtual bool IsPopupOpen
		{
			get { return popupForm != null && popupForm.Visible; }
		}

		protected PopupBaseForm PopupForm
		{
			get { return popupForm; }
		}

		protected virtual PopupBaseForm CreatePopupForm()
		{
			return null;
		}

		protected virtual bool QueryPopup()
		{
			CancelEventArgs e = new CancelEventArgs();
			Properties.RaiseQueryPopUp(e);
			return !e.Cancel;
		}

		public virtual void ShowPopup()
		{
			if (IsPopupOpen || Properties.ReadOnly || !QueryPopup())
				return;
			if (popupForm == null)
				popupForm = CreatePopupForm();
			if (popupForm == null)
				return;
			popupForm.ShowPopupForm();
		}

		public void ClosePopup()
		{
			ClosePopup(PopupCloseMode.Normal);
		}

		public virtual void ClosePopup(PopupCloseMode closeMode)
		{
			ClosePopupCore(true, closeMode);
		}

		public virtual void CancelPopup()
		{
			ClosePopupCore(false, PopupCloseMode.Cancel);
		}

		protected virtual object GetPopupResultValue()
		{
			return EditValue;
		}

		protected void ClosePopupCore(bool accept, PopupCloseMode closeMode)
		{
			if (!IsPopupOpen)
				return;
			object value = accept ? GetPopupResultValue() : EditValue;
			CloseUpEventArgs e = new CloseUpEventArgs(value, accept, closeMode);
			popupForm.HidePopupForm();
			Properties.RaiseCloseUp(e);
			if (e.AcceptValue)
				SetEditValue(e.Value);
			Focus();
		}

		protected override void OnClickButton(EditorButton button)
		{
			base.OnClickButton(button);
			if (button.Kind == ButtonPredefines.Combo || button.Kind == ButtonPredefines.DropDown)
			{
				if (IsPopupOpen)
					ClosePopup();
				else
					ShowPopup();
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled)
				return;
			if ((e.KeyCode == Keys.Down && e.Alt) || e.KeyCode == Keys.F4)
			{
				ShowPopup();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Escape && IsPopupOpen)
			{
				CancelPopup();
				e.Handled = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && popupForm != null)
			{
				popupForm.Dispose();
				popupForm = null;
			}
			base.Dispose(disposing);
		}
	}

	public class ComboBoxEdit : PopupBaseEdit
	{
		private string autoSearchText = string.Empty;

		public event EventHandler SelectedIndexChanged;
		public event EventHandler SelectedValueChanged;

		public new RepositoryItemComboBox Properties
		{
			get { return (RepositoryItemComboBox)base.Properties; }
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemComboBox();
		}

		public event ListBoxDrawItemEventHandler DrawItem
		{
			add { Properties.DrawItem += value; OnPropertiesChanged(); }
			remove { Properties.DrawItem -= value; OnPropertiesChanged(); }
		}

		protected ComboBox ComboBox
		{
			get { return (ComboBox)InnerControl; }
		}

		protected override Control CreateInnerControl()
		{
			ComboBox comboBox = new InnerComboBox(this);
			comboBox.IntegralHeight = false;
			comboBox.TextChanged += delegate { OnInnerTextChanged(); };
			comboBox.SelectedIndexChanged += delegate { OnInnerSelectedIndexChanged(); };
			comboBox.DropDown += delegate { OnInnerDropDown(); };
			comboBox.DropDownClosed += delegate { OnInnerDropDownClosed(); };
			comboBox.DrawItem += delegate(object sender, DrawItemEventArgs e) { OnInnerDrawItem(e); };
			return comboBox;
		}

		protected override bool HasOwnButton(EditorButton button)
		{
			return button.Kind == ButtonPredefines.Combo || button.Kind == ButtonPredefines.DropDown;
		}

		public int SelectedIndex
		{
			get { return Properties.Items.IndexOf(EditValue); }
			set
			{
				if (value >= 0 && value < Properties.Items.Count)
					EditValue = Properties.Items[value];
				else
					EditValue = null;
			}
		}

		public object SelectedItem
		{
			get
			{
				int index = SelectedIndex;
				return index >= 0 ? Properties.Items[index] : null;
			}
			set { EditValue = value; }
		}

		public override bool IsPopupOpen
		{
			get { return ComboBox.DroppedDown; }
		}

		/// <summary>Text typed so far when the text cannot be edited; it picks the first item that starts with it.</summary>
		public string AutoSearchText
		{
			get { return autoSearchText; }
			set { autoSearchText = value ?? string.Empty; }
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.Handled || Properties.TextEditStyle == TextEditStyles.Standard || Properties.ReadOnly || char.IsControl(e.KeyChar))
				return;
			string text = autoSearchText + e.KeyChar;
			for (int i = 0; i < Properties.Items.Count; i++)
			{
				if (GetItemText(i).StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
				{
					autoSearchText = text;
					SetEditValue(Properties.Items[i]);
					break;
				}
			}
			e.Handled = true;
		}

		protected override void OnLeave(EventArgs e)
		{
			autoSearchText = string.Empty;
			base.OnLeave(e);
		}

		public override void ShowPopup()
		{
			if (!IsPopupOpen && !Properties.ReadOnly && QueryPopup())
				ComboBox.DroppedDown = true;
		}

		/// <summary>
		/// The closeMode argument is ignored here. Closing only collapses the inner ComboBox list,
		/// and the CloseUp that follows comes from DropDownClosed with the Normal mode. CancelPopup
		/// below also just collapses the list, so it does not put back an earlier value.
		/// </summary>
		public override void ClosePopup(PopupCloseMode closeMode)
		{
			ComboBox.DroppedDown = false;
		}

		public override void CancelPopup()
		{
			ComboBox.DroppedDown = false;
		}

		protected override void OnEditValueChanged()
		{
			base.OnEditValueChanged();
			// SelectedIndexChanged and SelectedValueChanged are raised on every edit value change,
			// even for typed text that leaves the index at -1. DevExpress raises
			// SelectedIndexChanged only when the index actually changes.
			OnSelectedIndexChanged(EventArgs.Empty);
		}

		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, e);
			if (SelectedValueChanged != null)
				SelectedValueChanged(this, e);
		}

		private void OnInnerSelectedIndexChanged()
		{
			if (IsInnerUpdate || ComboBox.SelectedIndex < 0)
				return;
			SetEditValue(Properties.Items[ComboBox.SelectedIndex]);
		}

		protected override void OnInnerTextChanged()
		{
			if (IsInnerUpdate || ComboBox.DropDownStyle == ComboBoxStyle.DropDownList)
				return;
			if (ComboBox.SelectedIndex >= 0 && ComboBox.Text == GetItemText(ComboBox.SelectedIndex))
				return;
			SetEditValue(ComboBox.Text);
		}

		private void OnInnerDropDown()
		{
			if (IsInnerUpdate)
				return;
			// A drop the user starts still opens the native list, and it is closed again on a
			// later message-loop turn when QueryPopUp cancels or the editor is read-only. In
			// DevExpress, a cancelled QueryPopUp keeps the popup from opening at all.
			if (!QueryPopup() || Properties.ReadOnly)
				BeginInvoke(new MethodInvoker(delegate { ComboBox.DroppedDown = false; }));
		}

		private void OnInnerDropDownClosed()
		{
			// CloseUp here always reports AcceptValue true and the Normal mode, even after Escape
			// or CancelPopup. DevExpress reports the real close mode and a false AcceptValue when
			// the popup is cancelled.
			Properties.RaiseCloseUp(new CloseUpEventArgs(EditValue, true, PopupCloseMode.Normal));
		}

		private void OnInnerDrawItem(DrawItemEventArgs e)
		{
			if (e.Index < 0 || e.Index >= Properties.Items.Count)
				return;
			ListBoxDrawItemEventArgs args = new ListBoxDrawItemEventArgs(e, Properties.Items[e.Index], Properties.Appearance);
			Properties.RaiseDrawItem(args);
			if (!args.Handled)
				args.DrawDefault();
		}

		/// <summary>Without a text editor the keys belong to the editor itself, so they take its own key path.</summary>
		private bool ProcessInnerKeyMessage(ref Message m, out bool handled)
		{
			handled = false;
			if (Properties.TextEditStyle == TextEditStyles.Standard)
				return false;
			handled = ProcessKeyMessage(ref m);
			return true;
		}

		private sealed class InnerComboBox : ComboBox
		{
			private readonly ComboBoxEdit owner;

			public InnerComboBox(ComboBoxEdit owner)
			{
				this.owner = owner;
			}

			protected override bool ProcessKeyMessage(ref Message m)
			{
				bool handled;
				if (owner.ProcessInnerKeyMessage(ref m, out handled))
					return handled;
				return base.ProcessKeyMessage(ref m);
			}

			/// <summary>
			/// Mono's ComboBox previews each key with its own handle, then hands it to its inner text box,
			/// which previews it again; the parents see the first preview only.
			/// </summary>
			protected override bool ProcessKeyPreview(ref Message m)
			{
				return false;
			}
		}

		private string GetItemText(int index)
		{
			object item = Properties.Items[index];
			return item == null ? string.Empty : item.ToString();
		}

		protected override void UpdateInnerControl()
		{
			ComboBox comboBox = InnerControl as ComboBox;
			if (comboBox == null)
				return;
			BeginInnerUpdate();
			try
			{
				ComboBoxStyle style = Properties.TextEditStyle == TextEditStyles.Standard && !Properties.ReadOnly ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
				if (comboBox.DropDownStyle != style)
					comboBox.DropDownStyle = style;
				DrawMode drawMode = Properties.HasDrawItemHandler ? DrawMode.OwnerDrawFixed : DrawMode.Normal;
				if (comboBox.DrawMode != drawMode)
					comboBox.DrawMode = drawMode;
				if (!IsSameItems(comboBox))
				{
					comboBox.BeginUpdate();
					comboBox.Items.Clear();
					foreach (object item in Properties.Items)
						comboBox.Items.Add(item ?? string.Empty);
					comboBox.EndUpdate();
				}
				int index = SelectedIndex;
				if (style == ComboBoxStyle.DropDownList)
				{
					if (comboBox.SelectedIndex != index)
						comboBox.SelectedIndex = index;
				}
				else
				{
					string text = GetDisplayText();
					if (comboBox.Text != text)
					{
						comboBox.SelectedIndex = index;
						if (index < 0)
							comboBox.Text = text;
					}
				}
			}
			finally
			{
				EndInnerUpdate();
			}
		}

		private bool IsSameItems(ComboBox comboBox)
		{
			if (comboBox.Items.Count != Properties.Items.Count)
				return false;
			for (int i = 0; i < comboBox.Items.Count; i++)
				if (!object.Equals(comboBox.Items[i], Properties.Items[i] ?? string.Empty))
					return false;
			return true;
		}
	}

	public class MRUEdit : ComboBoxEdit
	{
		public new RepositoryItemMRUEdit Properties
		{
			get { return (RepositoryItemMRUEdit)base.Properties; }
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemMRUEdit();
		}

		protected override void OnValidated(EventArgs e)
		{
			Properties.AddMRUItem(EditValue);
			base.OnValidated(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled && e.KeyCode == Keys.Enter && !IsPopupOpen)
				Properties.AddMRUItem(EditValue);
		}
	}
}
