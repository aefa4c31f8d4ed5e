// Stand-in for the DevExpress.XtraEditors.Repository editor settings (outside library not available): text, button, combo, MRU, popup, memo, check and image-combo settings that their editors read.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItemTextEdit : RepositoryItem
	{
		public bool ValidateOnEnterKey { get; set; }

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			RepositoryItemTextEdit source = item as RepositoryItemTextEdit;
			if (source == null)
				return;
			ValidateOnEnterKey = source.ValidateOnEnterKey;
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new TextEdit();
		}
	}

	public class RepositoryItemMemoEdit : RepositoryItemTextEdit
	{
		protected override BaseEdit CreateEditorCore()
		{
			return new MemoEdit();
		}
	}

	public class RepositoryItemButtonEdit : RepositoryItemTextEdit
	{
		/// <summary>
		/// This collection starts empty in this stub, whereas DevExpress puts one default button
		/// into Buttons when the item is created. Here, code that reads Buttons[0] on a fresh item
		/// finds nothing. The default button lives only in defaultButtons, which GetShownButtons
		/// hands to the editor while this collection stays empty.
		/// </summary>
		private readonly EditorButtonCollection buttons = new EditorButtonCollection();
		private TextEditStyles textEditStyle = TextEditStyles.Standard;
		private EditorButtonCollection defaultButtons;

		public event ButtonPressedEventHandler ButtonClick;

		public RepositoryItemButtonEdit()
		{
			buttons.CollectionChanged += delegate { OnPropertiesChanged(); };
		}

		public EditorButtonCollection Buttons
		{
			get { return buttons; }
		}

		public TextEditStyles TextEditStyle
		{
			get { return textEditStyle; }
			set { textEditStyle = value; OnPropertiesChanged(); }
		}

		protected virtual ButtonPredefines DefaultButtonKind
		{
			get { return ButtonPredefines.Ellipsis; }
		}

		/// <summary>The buttons an editor shows: the collection, or one button of the default kind while it is empty.</summary>
		internal EditorButtonCollection GetShownButtons()
		{
			if (buttons.Count > 0)
				return buttons;
			if (defaultButtons == null)
			{
				defaultButtons = new EditorButtonCollection();
				defaultButtons.Add(new EditorButton(DefaultButtonKind));
			}
			return defaultButtons;
		}

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			RepositoryItemButtonEdit source = item as RepositoryItemButtonEdit;
			if (source == null)
				return;
			textEditStyle = source.textEditStyle;
			buttons.Assign(source.buttons);
			ButtonClick = source.ButtonClick;
		}

		protected internal virtual void RaiseButtonClick(ButtonPressedEventArgs e)
		{
			if (ButtonClick != null)
				ButtonClick(OwnerEdit ?? (object)this, e);
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new ButtonEdit();
		}
	}

	public class RepositoryItemPopupBase : RepositoryItemButtonEdit
	{
		private Size popupFormSize = Size.Empty;

		public event CancelEventHandler QueryPopUp;
		public event CloseUpEventHandler CloseUp;

		public bool ImmediatePopup { get; set; }
		public bool ShowPopupCloseButton { get; set; }

		public Size PopupFormSize
		{
			get { return popupFormSize; }
			set { popupFormSize = value; }
		}

		public int PopupFormWidth
		{
			get { return popupFormSize.Width; }
			set { popupFormSize = new Size(value, popupFormSize.Height); }
		}

		protected override ButtonPredefines DefaultButtonKind
		{
			get { return ButtonPredefines.Combo; }
		}

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			RepositoryItemPopupBase source = item as RepositoryItemPopupBase;
			if (source == null)
				return;
			ImmediatePopup = source.ImmediatePopup;
			ShowPopupCloseButton = source.ShowPopupCloseButton;
			popupFormSize = source.popupFormSize;
			QueryPopUp = source.QueryPopUp;
			CloseUp = source.CloseUp;
		}

		protected internal virtual void RaiseQueryPopUp(CancelEventArgs e)
		{
			if (QueryPopUp != null)
				QueryPopUp(OwnerEdit ?? (object)this, e);
		}

		protected internal virtual void RaiseCloseUp(CloseUpEventArgs e)
		{
			if (CloseUp != null)
				CloseUp(OwnerEdit ?? (object)this, e);
		}
	}

	public class RepositoryItemComboBox : RepositoryItemPopupBase
	{
		private readonly ComboBoxItemCollection items;

		public event ListBoxDrawItemEventHandler DrawItem;

		public RepositoryItemComboBox()
		{
			items = CreateItemCollection();
			items.ListChanged += delegate { OnPropertiesChanged(); };
			AutoComplete = true;
		}

		public ComboBoxItemCollection Items
		{
			get { return items; }
		}

		public bool AutoComplete { get; set; }
		public bool CaseSensitiveSearch { get; set; }

		internal bool HasDrawItemHandler
		{
			get { return DrawItem != null; }
		}

		protected virtual ComboBoxItemCollection CreateItemCollection()
		{
			return new ComboBoxItemCollection();
		}

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			RepositoryItemComboBox source = item as RepositoryItemComboBox;
			if (source == null)
				return;
			AutoComplete = source.AutoComplete;
			CaseSensitiveSearch = source.CaseSensitiveSearch;
			DrawItem = source.DrawItem;
			items.BeginUpdate();
			items.Clear();
			foreach (object value in source.items)
				items.Add(value);
			items.EndUpdate();
		}

		protected internal virtual void RaiseDrawItem(ListBoxDrawItemEventArgs e)
		{
			if (DrawItem != null)
				DrawItem(OwnerEdit ?? (object)this, e);
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new ComboBoxEdit();
		}
	}

	public class RepositoryItemMRUEdit : RepositoryItemComboBox
	{
		private int maxItemCount = 7;

		public int MaxItemCount
		{
			get { return maxItemCount; }
			set { maxItemCount = Math.Max(1, value); }
		}

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			RepositoryItemMRUEdit source = item as RepositoryItemMRUEdit;
			if (source == null)
				return;
			maxItemCount = source.maxItemCount;
		}

		protected internal virtual void AddMRUItem(object value)
		{
			if (value == null || value.ToString().Length == 0)
				return;
			Items.BeginUpdate();
			try
			{
				int index = Items.IndexOf(value);
				if (index >= 0)
					Items.RemoveAt(index);
				Items.Insert(0, value);
				while (Items.Count > maxItemCount)
					Items.RemoveAt(Items.Count - 1);
			}
			finally
			{
				Items.EndUpdate();
			}
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new MRUEdit();
		}
	}

	public class RepositoryItemPopupContainerEdit : RepositoryItemPopupBase
	{
		public event QueryResultValueEventHandler QueryResultValue;
		public event QueryDisplayTextEventHandler QueryDisplayText;

		public PopupContainerControl PopupControl { get; set; }

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			RepositoryItemPopupContainerEdit source = item as RepositoryItemPopupContainerEdit;
			if (source == null)
				return;
			PopupControl = source.PopupControl;
			QueryResultValue = source.QueryResultValue;
			QueryDisplayText = source.QueryDisplayText;
		}

		public override string GetDisplayText(object editValue)
		{
			string text = base.GetDisplayText(editValue);
			if (QueryDisplayText == null)
				return text;
			QueryDisplayTextEventArgs e = new QueryDisplayTextEventArgs(editValue, text);
			QueryDisplayText(OwnerEdit ?? (object)this, e);
			return e.DisplayText;
		}

		protected internal virtual void RaiseQueryResultValue(QueryResultValueEventArgs e)
		{
			if (QueryResultValue != null)
				QueryResultValue(OwnerEdit ?? (object)this, e);
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new PopupContainerEdit();
		}
	}

	public class RepositoryItemImageComboBox : RepositoryItemComboBox
	{
		public new ImageComboBoxItemCollection Items
		{
			get { return (ImageComboBoxItemCollection)base.Items; }
		}

		public ImageList SmallImages { get; set; }

		protected override ComboBoxItemCollection CreateItemCollection()
		{
			return new ImageComboBoxItemCollection();
		}

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			RepositoryItemImageComboBox source = item as RepositoryItemImageComboBox;
			if (source != null)
				SmallImages = source.SmallImages;
		}

		public override string GetDisplayText(object editValue)
		{
			ImageComboBoxItem item = Items.GetItem(editValue);
			return item != null ? item.Description : base.GetDisplayText(editValue);
		}
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		private CheckStyles checkStyle = CheckStyles.Standard;
		private int radioGroupIndex = -1;
		private string caption = string.Empty;

		public CheckStyles CheckStyle
		{
			get { return checkStyle; }
			set { checkStyle = value; OnPropertiesChanged(); }
		}

		public int RadioGroupIndex
		{
			get { return radioGroupIndex; }
			set { radioGroupIndex = value; OnPropertiesChanged(); }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value ?? string.Empty; OnPropertiesChanged(); }
		}

		public bool AutoWidth { get; set; }

		/// <summary>
		/// This stub has none of DevExpress's ValueChecked, ValueUnchecked or ValueGrayed settings.
		/// Null and DBNull give Indeterminate, and any other value goes through Convert.ToBoolean.
		/// So 1 or the string "True" reads as Checked, and a value that cannot convert reads as
		/// Unchecked.
		/// </summary>
		public virtual CheckState GetStateByValue(object value)
		{
			if (value == null || value is DBNull)
				return CheckState.Indeterminate;
			if (IsTrue(value))
				return CheckState.Checked;
			return CheckState.Unchecked;
		}

		/// <summary>
		/// The result is always true, false or null, since this stub has no ValueChecked,
		/// ValueUnchecked or ValueGrayed to return instead.
		/// </summary>
		public virtual object GetValueByState(CheckState state)
		{
			switch (state)
			{
				case CheckState.Checked: return true;
				case CheckState.Unchecked: return false;
				default: return null;
			}
		}

		private static bool IsTrue(object value)
		{
			try
			{
				return Convert.ToBoolean(value);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override string GetDisplayText(object editValue)
		{
			return GetStateByValue(editValue).ToString();
		}

		public override BaseEditViewInfo CreateViewInfo()
		{
			return new CheckEditViewInfo(this);
		}

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			RepositoryItemCheckEdit source = item as RepositoryItemCheckEdit;
			if (source == null)
				return;
			checkStyle = source.checkStyle;
			radioGroupIndex = source.radioGroupIndex;
			caption = source.caption;
			AutoWidth = source.AutoWidth;
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new CheckEdit();
		}
	}
}
