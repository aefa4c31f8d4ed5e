using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using DevExpress.XtraBars;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// A command bar of the Studio over a bar, sub-menu or popup menu of the bar manager (the
	/// native item). Its controls are ordered by position; a new hundred of positions starts a
	/// group. Commands go to the target of a shown popup first, then to the command service.
	/// </summary>
	internal abstract class CommandBarBase : ICommandBar
	{
		protected BarManager barManager;
		protected object nativeItem;
		protected Visibility visibility;
		private readonly CommandBarType type;
		private readonly string name;
		private readonly string displayName;
		private readonly Guid id;
		private static int routing;

		protected CommandBarBase(BarManager barManager, CommandBarType type, string name, string displayName, Guid id)
		{
			this.barManager = barManager;
			this.type = type;
			this.name = name;
			this.displayName = displayName;
			this.id = id;
		}

		#region Properties
		public virtual string Name
		{
			get { return name; }
		}

		public virtual string DisplayName
		{
			get { return displayName; }
		}

		public CommandBarType Type
		{
			get { return type; }
		}

		/// <summary>
		/// The id of the menu for hosts that know menus by GUID; Guid.Empty for none.
		/// </summary>
		public Guid Id
		{
			get { return id; }
		}

		public abstract bool Visible { get; set; }

		public virtual Visibility Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		public abstract LinksInfo LinksPersistInfo { get; }

		public abstract BarItemLinkCollection BarItemLinks { get; }

		internal BarManager Manager
		{
			get { return barManager; }
		}

		/// <summary>
		/// The target and instance the commands of the bar go to before the command service.
		/// </summary>
		internal virtual ICommandTarget Target
		{
			get { return null; }
		}

		internal virtual object Instance
		{
			get { return null; }
		}
		#endregion

		#region Controls
		protected abstract IInternalBarControl CreateBarControl(ICommand command, CommandBarControlType type, int position);

		protected abstract void ClearLinks();

		public void AddControl(ICommand command, CommandBarControlType type, int position)
		{
			InsertControl(command, type, position);
		}

		/// <summary>
		/// Command places the command the way the bar shows commands: as a button.
		/// </summary>
		internal IInternalBarControl InsertControl(ICommand command, CommandBarControlType type, int position)
		{
			if (command == null)
				throw new ArgumentNullException("command");
			if (type == CommandBarControlType.Command)
				type = CommandBarControlType.Button;
			IInternalBarControl control = CreateBarControl(command, type, position);
			BarItemLinkCollection links = BarItemLinks;
			int index = links.Count;
			for (int i = 0; i < links.Count; i++)
			{
				IInternalBarControl other = links[i].Item.Tag as IInternalBarControl;
				if (other != null && other.Position > position)
				{
					index = i;
					break;
				}
			}
			links.Insert(index, control.BarItem);
			UpdateBeginGroup(index);
			UpdateBeginGroup(index + 1);
			control.Update();
			return control;
		}

		private void UpdateBeginGroup(int index)
		{
			BarItemLinkCollection links = BarItemLinks;
			if (index <= 0 || index >= links.Count)
				return;
			IInternalBarControl previous = links[index - 1].Item.Tag as IInternalBarControl;
			IInternalBarControl current = links[index].Item.Tag as IInternalBarControl;
			if (previous != null && current != null)
				links[index].BeginGroup = previous.Position / 100 != current.Position / 100;
		}

		/// <summary>
		/// Asks the targets for the state of every control's command and shows it.
		/// </summary>
		public virtual void UpdateControls()
		{
			BarItemLinkCollection links = BarItemLinks;
			for (int i = 0; i < links.Count; i++)
				InternalUpdateControl(links[i].Item.Tag as IInternalBarControl);
		}

		protected void InternalUpdateControl(IInternalBarControl control)
		{
			if (control == null)
				return;
			routing++;
			try
			{
				RouteUpdate(control.Command);
			}
			finally
			{
				routing--;
			}
			control.Update();
		}

		/// <summary>
		/// True while a bar asks the targets for a command's state.
		/// </summary>
		internal static bool Routing
		{
			get { return routing > 0; }
		}

		internal void Clear()
		{
			ClearLinks();
		}

		/// <summary>
		/// The controls a menu holds: buttons and sub-menus.
		/// </summary>
		protected IInternalBarControl CreateMenuControl(ICommand command, CommandBarControlType type, int position)
		{
			switch (type)
			{
				case CommandBarControlType.Button:
					return new CommandBarButton(this, type, command, position);
				case CommandBarControlType.SubMenu:
					return new SubMenuControl(this, type, command, position);
				default:
					throw UnsupportedControl(type);
			}
		}

		protected static ArgumentException UnsupportedControl(CommandBarControlType type)
		{
			return new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Controls of type '{0}' are not supported.", type.ToString()));
		}
		#endregion

		#region Command routing
		/// <summary>
		/// A command the command service does not know (the own command of a menu) is not routed.
		/// </summary>
		internal CommandStatus RouteUpdate(ICommand command)
		{
			ICommandTarget target = Target;
			if (target != null)
			{
				CommandStatus status = target.UpdateCommand(command, Instance);
				if (status != CommandStatus.NotSupported && status != CommandStatus.ContinueChain)
					return status;
			}
			ICommandService commands = RegisteredCommands(command);
			if (commands == null)
				return CommandStatus.NotSupported;
			return commands.UpdateCommand(command.Name, command.Group, Instance);
		}

		internal CommandStatus RouteInvoke(ICommand command)
		{
			ICommandTarget target = Target;
			if (target != null)
			{
				CommandStatus status = target.InvokeCommand(command, Instance);
				if (status != CommandStatus.NotSupported && status != CommandStatus.ContinueChain)
					return status;
			}
			ICommandService commands = RegisteredCommands(command);
			if (commands == null)
				return CommandStatus.NotSupported;
			return commands.InvokeCommand(command.Name, command.Group, Instance);
		}

		/// <summary>
		/// The command service when it holds this very command, else null.
		/// </summary>
		internal static ICommandService RegisteredCommands(ICommand command)
		{
			ICommandService commands = ServiceManager.TryGetService<ICommandService>();
			if (commands == null || command.Name == null || commands.FindCommand(command.Name, command.Group) != command)
				return null;
			return commands;
		}
		#endregion

		public virtual void ShowPopup(Point position, ICommandTarget target)
		{
			throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, "The command bar '{0}' is not a popup menu.", name));
		}

		public override string ToString()
		{
			return String.IsNullOrEmpty(DisplayName) ? Name : DisplayName;
		}
	}

	/// <summary>
	/// A menu inside another bar: the links of the sub-menu item that its parent shows. Its
	/// commands are updated each time it opens.
	/// </summary>
	internal sealed class SubMenuBar : CommandBarBase
	{
		private readonly CommandBarBase parent;
		private readonly IInternalBarControl control;

		public SubMenuBar(BarManager barManager, string name, string displayName, Guid id, CommandBarBase parent, IInternalBarControl control)
			: base(barManager, CommandBarType.Menu, name, displayName, id)
		{
			this.parent = parent;
			this.control = control;
			BarSubItem subItem = (BarSubItem)control.BarItem;
			if (!String.IsNullOrEmpty(displayName))
				subItem.Caption = displayName;
			subItem.Popup += new EventHandler(SubItem_Popup);
			this.nativeItem = subItem;
		}

		private BarSubItem SubItem
		{
			get { return (BarSubItem)this.nativeItem; }
		}

		private void SubItem_Popup(object sender, EventArgs e)
		{
			UpdateControls();
		}

		/// <summary>
		/// Kept as the Visible of the menu's command, which its update handler may change.
		/// </summary>
		public override bool Visible
		{
			get { return control.Command.Visible; }
			set
			{
				control.Command.Visible = value;
				control.Update();
			}
		}

		public override LinksInfo LinksPersistInfo
		{
			get { return SubItem.LinksPersistInfo; }
		}

		public override BarItemLinkCollection BarItemLinks
		{
			get { return SubItem.ItemLinks; }
		}

		internal override ICommandTarget Target
		{
			get { return parent.Target; }
		}

		internal override object Instance
		{
			get { return parent.Instance; }
		}

		protected override IInternalBarControl CreateBarControl(ICommand command, CommandBarControlType type, int position)
		{
			return CreateMenuControl(command, type, position);
		}

		protected override void ClearLinks()
		{
			SubItem.ClearLinks();
		}
	}

	/// <summary>
	/// A context menu. ShowPopup updates its commands through the given target and shows it; the
	/// target stays until the next ShowPopup, since items are clicked after the call returns. A
	/// popup list shows the entries of its list command instead and invokes it for the chosen one.
	/// </summary>
	internal sealed class PopupCommandBar : CommandBarBase
	{
		private readonly ICommand listCommand;
		private readonly List<BarItem> listItems = new List<BarItem>();
		private ICommandTarget target;
		private object instance;

		public PopupCommandBar(BarManager barManager, CommandBarType type, string name, string displayName, Guid id, ICommand listCommand)
			: base(barManager, type, name, displayName, id)
		{
			this.listCommand = listCommand;
			PopupMenu popup = new PopupMenu(barManager);
			popup.Name = name;
			this.nativeItem = popup;
		}

		private PopupMenu Popup
		{
			get { return (PopupMenu)this.nativeItem; }
		}

		/// <summary>
		/// A popup is shown only by ShowPopup.
		/// </summary>
		public override bool Visible
		{
			get { return false; }
			set { }
		}

		public override LinksInfo LinksPersistInfo
		{
			get { return Popup.LinksPersistInfo; }
		}

		public override BarItemLinkCollection BarItemLinks
		{
			get { return Popup.ItemLinks; }
		}

		internal override ICommandTarget Target
		{
			get { return target; }
		}

		internal override object Instance
		{
			get { return instance; }
		}

		public override void ShowPopup(Point position, ICommandTarget target)
		{
			ShowPopup(position, target, null);
		}

		internal void ShowPopup(Point position, ICommandTarget target, object instance)
		{
			this.target = target;
			this.instance = instance;
			if (listCommand != null)
				FillList();
			else
				UpdateControls();
			Popup.ShowPopup(position);
		}

		/// <summary>
		/// The list command's update handler fills its entries.
		/// </summary>
		private void FillList()
		{
			RouteUpdate(listCommand);
			Popup.ClearLinks();
			foreach (BarItem item in listItems)
				item.Dispose();
			listItems.Clear();
			IListCommand list = listCommand as IListCommand;
			if (list == null || !listCommand.Enabled || !listCommand.Visible)
				return;
			for (int i = 0; i < list.Items.Count; i++)
			{
				int index = i;
				BarButtonItem item = new BarButtonItem(barManager, list.Items[i]);
				item.ItemClick += delegate
				{
					list.SelectedIndex = index;
					RouteInvoke(listCommand);
				};
				listItems.Add(item);
				Popup.AddItem(item);
			}
		}

		protected override IInternalBarControl CreateBarControl(ICommand command, CommandBarControlType type, int position)
		{
			return CreateMenuControl(command, type, position);
		}

		protected override void ClearLinks()
		{
			Popup.ClearLinks();
		}
	}
}
