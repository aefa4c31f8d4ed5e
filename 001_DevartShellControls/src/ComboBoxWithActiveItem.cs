/*
 * A DevExpress combo box that treats one string, the active item, as a command rather than a
 * value. Choosing that string cancels the edit, clears the selection and raises ActiveItemPressed
 * with the previous value. The list is filled lazily: opening the popup, or pressing Up or Down
 * while Initialized is false, raises Initialize. Arrow keys are intercepted so they skip index 0
 * and never land on the active item. IsActive turns all of this behaviour off.
 */
using System;
using DevExpress.XtraEditors;
using System.ComponentModel;
using DevExpress.XtraEditors.Controls;

namespace Devart.Shell.Controls
{
	public class ComboBoxWithActiveItem : ComboBoxEdit
	{
		private bool initialized;
		private bool canBeEmpty;
		private string activeItem;
		private bool isActive = true;

		public ComboBoxWithActiveItem()
			: this(null)
		{

		}

		public ComboBoxWithActiveItem(string activeItem)
			: base()
		{
			QueryPopUp += new CancelEventHandler(ComboBoxWithActiveItem_QueryPopUp);
			this.activeItem = activeItem;
		}

		protected virtual string ActiveItem
		{
			get { return activeItem; }
		}

		public bool Initialized
		{
			get { return initialized; }
			set { initialized = value; }
		}

		public bool CanBeEmpty
		{
			get { return canBeEmpty; }
			set { canBeEmpty = value; }
		}

		public bool IsActive
		{
			get { return isActive; }
			set { isActive = value; }
		}

		public event CancelEventHandler Initialize;
		public event EventHandler<ActiveItemPressedEventArgs> ActiveItemPressed;

		public void Clear()
		{
			this.Properties.Items.Clear();
			Initialized = false;
			// After Clear, the active item (when there is one) sits at index 0, which is the slot
			// the arrow-key handling skips.
			if (isActive && !string.IsNullOrEmpty(ActiveItem))
				this.Properties.Items.Add(ActiveItem);
		}

		public void RefreshText()
		{
			this.Properties.BeginUpdate();
			this.Properties.EndUpdate();
		}

		public void SetValue(object item)
		{
			if (item != null)
			{
				// Once the list is active and initialized, only existing items are accepted, and
				// an unknown item raises ArgumentException. Otherwise the item is appended so it
				// can be selected.
				if (IsActive && Initialized)
				{
					if (!Properties.Items.Contains(item))
					{
						if (item == null)
							throw new ArgumentNullException("item");
						else
							throw new ArgumentException("Invalid item: " + item.ToString());
					}
				}
				else
				{
					Properties.Items.Add(item);
				}
				SelectedItem = item;
			}
			else
			{
				Clear();
				SelectedItem = null;
			}
		}

		protected virtual void OnInitialize(CancelEventArgs e)
		{
			if (IsActive && Initialize != null)
				Initialize(this, e);
		}

		protected override bool ProcessKeyPreview(ref System.Windows.Forms.Message m)
		{
			// Standard text style gets keys through ProcessKeyPreview, and the other styles
			// through ProcessKeyMessage. Each path checks the style so that a keystroke is handled
			// only once.
			if (IsActive && Properties.TextEditStyle == TextEditStyles.Standard && ProcessActiveItem(m))
			{
				return true;
			}

			return base.ProcessKeyPreview(ref m);
		}

		protected override bool ProcessKeyMessage(ref System.Windows.Forms.Message m)
		{
			if (IsActive && Properties.TextEditStyle != TextEditStyles.Standard &&
				ProcessActiveItem(m))
				return true;

			return base.ProcessKeyMessage(ref m);
		}

		protected virtual void OnActiveItemPressed(object oldValue)
		{
			Initialized = false;
			SelectedIndex = -1;
			if (ActiveItemPressed != null)
				ActiveItemPressed(this, new ActiveItemPressedEventArgs(oldValue));
		}

		protected override void OnEditValueChanging(ChangingEventArgs e)
		{
			// The match is on the string form of the new value. Cancelling keeps the active item
			// from ever becoming the edit value.
			if (IsActive && !string.IsNullOrEmpty(ActiveItem) && e.NewValue != null && e.NewValue.ToString() == ActiveItem)
			{
				OnActiveItemPressed(e.OldValue);
				e.Cancel = true;
			}

			base.OnEditValueChanging(e);
		}

		private bool ProcessActiveItem(System.Windows.Forms.Message m)
		{
			// Only key-down messages with the popup closed are handled, so navigation inside the
			// open list is left to the base editor.
			if (m.Msg == Devart.Common.NativeMethods.WM_KEYDOWN && !this.IsPopupOpen)
			{
				System.Windows.Forms.Keys key = (System.Windows.Forms.Keys)(int)m.WParam;
				if (!Initialized)
				{
					if (key == System.Windows.Forms.Keys.Down ||
						key == System.Windows.Forms.Keys.Up)
					{
						OnInitialize(new CancelEventArgs());
					}
				}

				// Initialized is checked again after OnInitialize, so that a handler that sets it
				// lets the same keystroke move the selection.
				if (Initialized)
				{
					if (key == System.Windows.Forms.Keys.Down && SelectedIndex == -1)
					{
						// Down from no selection jumps to index 1, past the active item at index
						// 0.
						SelectedIndex = 1;
						return true;
					}
					else if (key == System.Windows.Forms.Keys.Up)
					{
						// Up at index 1 never reaches index 0. With CanBeEmpty it clears the
						// selection; otherwise the key is swallowed and the selection stays.
						if (SelectedIndex == 1 || SelectedIndex == -1)
						{
							if (CanBeEmpty)
								SelectedIndex = -1;
							return true;
						}
					}
				}
			}

			return false;
		}

		private void ComboBoxWithActiveItem_QueryPopUp(object sender, CancelEventArgs e)
		{
			if (!initialized)
			{
				OnInitialize(e);
			}
		}
	}
}
