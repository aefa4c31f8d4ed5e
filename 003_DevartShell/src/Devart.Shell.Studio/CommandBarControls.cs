using System;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// A command placed on a command bar: its bar item carries the control in Tag.
	/// </summary>
	internal interface IInternalBarControl
	{
		CommandBarBase Parent { get; }
		CommandBarControlType Type { get; }
		ICommand Command { get; }
		int Position { get; }
		BarItem BarItem { get; }
		object Tag { get; set; }
		/// <summary>
		/// Shows the command's text, tooltip, image, enabled, visible and checked state on the item.
		/// </summary>
		void Update();
	}

	/// <summary>
	/// The bar item follows its command: changes of a shell Command show at once, and a click
	/// invokes the command through the parent bar.
	/// </summary>
	internal abstract class CommandBarControl : IInternalBarControl
	{
		private readonly CommandBarBase parent;
		private readonly CommandBarControlType type;
		private readonly int position;
		private readonly BarItem barItem;
		private ICommand command;
		private bool registered;
		private object tag;

		protected CommandBarControl(CommandBarBase parent, CommandBarControlType type, ICommand command, int position)
		{
			if (command == null)
				throw new ArgumentNullException("command");
			this.parent = parent;
			this.type = type;
			this.position = position;
			Bind(command);
			barItem = CreateBarItem();
			barItem.Name = parent.Name + "." + command.Group + "." + command.Name;
			barItem.Tag = this;
			barItem.Manager = parent.Manager;
			barItem.ItemClick += new ItemClickEventHandler(BarItem_ItemClick);
		}

		protected abstract BarItem CreateBarItem();

		public CommandBarBase Parent
		{
			get { return parent; }
		}

		public CommandBarControlType Type
		{
			get { return type; }
		}

		/// <summary>
		/// A menu's command may be registered after its menu: the registered one then replaces
		/// the command the menu was made with.
		/// </summary>
		public ICommand Command
		{
			get
			{
				if (!registered)
				{
					ICommandService commands = ServiceManager.TryGetService<ICommandService>();
					ICommand found = commands == null ? null : commands.FindCommand(command.Name, command.Group);
					if (found != null)
					{
						registered = true;
						if (found != command)
							Bind(found);
					}
				}
				return command;
			}
		}

		public int Position
		{
			get { return position; }
		}

		public BarItem BarItem
		{
			get { return barItem; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		private void Bind(ICommand value)
		{
			Command shellCommand = command as Command;
			if (shellCommand != null)
				shellCommand.Changed -= new EventHandler(Command_Changed);
			command = value;
			shellCommand = command as Command;
			if (shellCommand != null)
				shellCommand.Changed += new EventHandler(Command_Changed);
		}

		/// <summary>
		/// While the bars route an update, the control is brought up to date once at the end.
		/// </summary>
		private void Command_Changed(object sender, EventArgs e)
		{
			if (!CommandBarBase.Routing)
				Update();
		}

		private void BarItem_ItemClick(object sender, ItemClickEventArgs e)
		{
			OnClick();
		}

		protected virtual void OnClick()
		{
			parent.RouteInvoke(Command);
		}

		/// <summary>
		/// An empty command text keeps the caption (a menu shows its bar's display name). Only
		/// changed values are set, so an update that changes nothing repaints nothing.
		/// </summary>
		public virtual void Update()
		{
			ICommand current = Command;
			if (!String.IsNullOrEmpty(current.Text) && barItem.Caption != current.Text)
				barItem.Caption = current.Text;
			string hint = current.ToolTip ?? String.Empty;
			if (barItem.Hint != hint)
				barItem.Hint = hint;
			barItem.Enabled = current.Enabled;
			barItem.Visibility = current.Visible ? BarItemVisibility.Always : BarItemVisibility.Never;
			Command shellCommand = current as Command;
			if (shellCommand != null && barItem.ImageIndex != shellCommand.ImageIndex)
				barItem.ImageIndex = shellCommand.ImageIndex;
		}
	}

	/// <summary>
	/// A button, or for a sub-menu or sub-toolbar in a toolbar a drop-down of links.
	/// </summary>
	internal sealed class CommandBarButton : CommandBarControl
	{
		public CommandBarButton(CommandBarBase parent, CommandBarControlType type, ICommand command, int position)
			: base(parent, type, command, position)
		{
		}

		protected override BarItem CreateBarItem()
		{
			if (Type == CommandBarControlType.SubMenu || Type == CommandBarControlType.SubToolBar)
				return new BarSubItem();
			return new BarButtonItem();
		}

		public override void Update()
		{
			base.Update();
			BarBaseButtonItem button = BarItem as BarBaseButtonItem;
			if (button != null)
				button.Down = Command.Checked;
		}
	}

	/// <summary>
	/// A sub-menu item of a menu; the menu bar made with it holds its links.
	/// </summary>
	internal sealed class SubMenuControl : CommandBarControl
	{
		public SubMenuControl(CommandBarBase parent, CommandBarControlType type, ICommand command, int position)
			: base(parent, type, command, position)
		{
		}

		protected override BarItem CreateBarItem()
		{
			return new BarSubItem();
		}
	}

	/// <summary>
	/// A combo box, text box or history list in a toolbar over a list command: the entries are
	/// the command's items, the edit value its selected one. A chosen entry is selected and the
	/// command invoked; typed text becomes the first entry and is updated while typing goes on.
	/// </summary>
	internal sealed class CommandBarComboBox : CommandBarControl
	{
		private bool updating;
		private bool typed;

		public CommandBarComboBox(CommandBarBase parent, CommandBarControlType type, ICommand command, int position)
			: base(parent, type, command, position)
		{
		}

		private BarEditItem EditItem
		{
			get { return (BarEditItem)BarItem; }
		}

		protected override BarItem CreateBarItem()
		{
			BarEditItem item = new BarEditItem();
			if (Type == CommandBarControlType.TextBox)
				item.Edit = new RepositoryItemTextEdit();
			else if (Type == CommandBarControlType.DropDownHistory)
				item.Edit = new RepositoryItemMRUEdit();
			else
				item.Edit = new RepositoryItemComboBox();
			item.EditValueChanged += new EventHandler(EditItem_EditValueChanged);
			return item;
		}

		public override void Update()
		{
			base.Update();
			IListCommand list = Command as IListCommand;
			if (list == null)
				return;
			updating = true;
			try
			{
				RepositoryItemComboBox combo = EditItem.Edit as RepositoryItemComboBox;
				if (combo != null && !SameEntries(combo, list))
				{
					combo.Items.BeginUpdate();
					combo.Items.Clear();
					foreach (string entry in list.Items)
						combo.Items.Add(entry);
					combo.Items.EndUpdate();
				}
				int index = list.SelectedIndex;
				EditItem.EditValue = index >= 0 && index < list.Items.Count ? list.Items[index] : null;
			}
			finally
			{
				updating = false;
			}
		}

		private static bool SameEntries(RepositoryItemComboBox combo, IListCommand list)
		{
			if (combo.Items.Count != list.Items.Count)
				return false;
			for (int i = 0; i < list.Items.Count; i++)
				if (!Equals(combo.Items[i], list.Items[i]))
					return false;
			return true;
		}

		private void EditItem_EditValueChanged(object sender, EventArgs e)
		{
			if (updating)
				return;
			IListCommand list = Command as IListCommand;
			if (list != null)
			{
				string text = Convert.ToString(EditItem.EditValue);
				int index = list.Items.IndexOf(text);
				if (index < 0 && Type != CommandBarControlType.ComboBox)
				{
					if (typed && list.Items.Count > 0)
						list.Items[0] = text;
					else
						list.Items.Insert(0, text);
					typed = true;
					index = 0;
				}
				else
					typed = false;
				list.SelectedIndex = index;
			}
			Parent.RouteInvoke(Command);
		}
	}
}
