using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Devart.Shell.Data;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// The Studio's menus, toolbars and popup menus over the main form's bar manager (the
	/// "BarManager" global). Bar items follow their commands; visible toolbars and the main menu
	/// are updated when the application goes idle, menus and popups when they open. It is also the
	/// popup service: popups for hierarchy nodes come from the provider registered for the nodes'
	/// hierarchy type.
	/// </summary>
	public sealed class StudioCommandBarService : ICommandBarService, IPopupService, IService, ICacheable
	{
		private class PopupProvider
		{
			public string PopupName;
			public ICommandTarget Target;
		}

		private readonly Dictionary<string, CommandBarBase> bars = new Dictionary<string, CommandBarBase>(StringComparer.Ordinal);
		private readonly List<CommandBarBase> barList = new List<CommandBarBase>();
		private readonly Dictionary<Type, PopupProvider> popupProviders = new Dictionary<Type, PopupProvider>();
		private BarManager barManager;
		private bool idleHooked;
		private int popupShowing;
		/// <summary>
		/// The AddCommandBar and AddBarControl calls made so far (their arguments), which the UI
		/// cache keeps and replays.
		/// </summary>
		private readonly List<object[]> setupCalls = new List<object[]>();

		/// <summary>
		/// The main form's bar manager; without a main form the service keeps its own.
		/// </summary>
		private BarManager BarManager
		{
			get
			{
				if (barManager == null)
				{
					IGlobalsService globals = ServiceManager.TryGetService<IGlobalsService>();
					if (globals != null && globals.GetVariableExists("BarManager"))
						barManager = globals["BarManager"] as BarManager;
					if (barManager == null)
						barManager = new BarManager();
				}
				return barManager;
			}
		}

		#region ICommandBarService
		public ICommandBar this[string name]
		{
			get
			{
				CommandBarBase bar;
				if (name == null || !bars.TryGetValue(name, out bar))
					return null;
				return bar;
			}
		}

		public void AddCommandBar(CommandBarType type, string name, string displayName, string parentName, int order, bool visible, string commandName, string commandGroup)
		{
			AddCommandBar(type, name, displayName, parentName, order, visible, commandName, commandGroup, Guid.Empty);
		}

		/// <summary>
		/// A menu without a parent is the main menu; a menu whose parent was not created (its
		/// feature is off) is dropped, and so is a second bar of the same name. A menu placed in its
		/// parent shows its command (or, without one, a command of its own).
		/// </summary>
		public void AddCommandBar(CommandBarType type, string name, string displayName, string parentName, int order, bool visible, string commandName, string commandGroup, Guid menuId)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (bars.ContainsKey(name))
				return;
			setupCalls.Add(new object[] { type, name, displayName, parentName, order, visible, commandName, commandGroup, menuId });
			ICommand command = null;
			if (commandName != null)
				command = ServiceManager.Commands.FindCommand(commandName, commandGroup);
			CommandBarBase bar;
			switch (type)
			{
				case CommandBarType.Toolbar:
					bar = new StudioToolBar(BarManager, name, displayName, order, menuId, visible);
					break;
				case CommandBarType.Popup:
				case CommandBarType.PopupList:
					bar = new PopupCommandBar(BarManager, type, name, displayName, menuId, type == CommandBarType.PopupList ? command : null);
					break;
				default:
					if (type == CommandBarType.MenuBar || parentName == null)
					{
						bar = new MainMenuBar(BarManager, name, displayName, menuId);
						break;
					}
					CommandBarBase parent;
					if (!bars.TryGetValue(parentName, out parent))
						return;
					if (command == null)
						command = new Command(commandName ?? name, commandGroup, null, displayName, displayName, -1, CommandBehaviour.Bar);
					IInternalBarControl control = parent.InsertControl(command, CommandBarControlType.SubMenu, order);
					bar = new SubMenuBar(BarManager, name, displayName, menuId, parent, control);
					bar.Visible = visible;
					break;
			}
			bars.Add(name, bar);
			barList.Add(bar);
			if (!idleHooked)
			{
				Application.Idle += new EventHandler(Application_Idle);
				idleHooked = true;
			}
		}

		/// <summary>
		/// Controls for a bar that was not created, or for a command that is not registered, are
		/// dropped (their feature is off).
		/// </summary>
		public void AddBarControl(CommandBarControlType type, string commandName, string commandGroup, string barName, int order, object tag)
		{
			CommandBarBase bar;
			if (barName == null || !bars.TryGetValue(barName, out bar))
				return;
			setupCalls.Add(new object[] { type, commandName, commandGroup, barName, order, tag as string });
			ICommand command = ServiceManager.Commands.FindCommand(commandName, commandGroup);
			if (command == null)
				return;
			bar.InsertControl(command, type, order).Tag = tag;
		}

		public IEnumerator<ICommandBar> GetEnumerator()
		{
			foreach (CommandBarBase bar in barList)
				yield return bar;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Puts the toolbars in one row under the main menu, ordered by their default position, and
		/// gives them their default visibility; bars hidden by default follow the UI contexts.
		/// </summary>
		public void ResetToolbarsLayout()
		{
			ArrayList toolbars = new ArrayList();
			foreach (CommandBarBase bar in barList)
				if (bar is StudioToolBar)
					toolbars.Add(bar);
			toolbars.Sort(new ToolbarPositionComparer());
			for (int i = 0; i < toolbars.Count; i++)
			{
				StudioToolBar toolbar = (StudioToolBar)toolbars[i];
				Bar bar = toolbar.ToolBar;
				bar.DockStyle = BarDockStyle.Top;
				bar.DockRow = 1;
				bar.DockCol = i;
				bar.Offset = 0;
				toolbar.Visibility = toolbar.DefaultVisible ? Visibility.Visible : Visibility.Hidden;
				toolbar.Visible = toolbar.DefaultVisible;
				bar.ApplyDockRowCol();
			}
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			foreach (CommandBarBase bar in barList.ToArray())
				if ((bar is StudioToolBar && bar.Visible) || bar is MainMenuBar)
					bar.UpdateControls();
		}

		#region IPopupService
		/// <summary>
		/// Popups of hierarchy nodes: the popup bar shown for the nodes of a hierarchy type and the
		/// command target their commands go to.
		/// </summary>
		public void RegisterPopupProvider(Type hierarchyType, string popupName, ICommandTarget provider)
		{
			PopupProvider entry = new PopupProvider();
			entry.PopupName = popupName;
			entry.Target = provider;
			popupProviders[hierarchyType] = entry;
		}

		/// <summary>
		/// True while a popup is being updated and opened.
		/// </summary>
		public bool PopupMenuVisible
		{
			get { return popupShowing > 0; }
		}

		/// <summary>
		/// Shows the popup registered for the hierarchy of the first node; the objects are the
		/// instance its commands get.
		/// </summary>
		public void ShowPopup(Point position, ICollection objects, ICommandTarget target)
		{
			PopupProvider entry = null;
			IEnumerator items = objects == null ? null : objects.GetEnumerator();
			INode node = items != null && items.MoveNext() ? items.Current as INode : null;
			if (node != null && node.ParentHierarchy != null)
				popupProviders.TryGetValue(node.ParentHierarchy.GetType(), out entry);
			PopupCommandBar bar = entry == null || entry.PopupName == null ? null : this[entry.PopupName] as PopupCommandBar;
			if (bar == null)
				return;
			popupShowing++;
			try
			{
				bar.ShowPopup(position, target, objects);
			}
			finally
			{
				popupShowing--;
			}
		}

		public ICommandTarget GetPopupProvider(Type objectType)
		{
			PopupProvider entry;
			if (objectType == null || !popupProviders.TryGetValue(objectType, out entry))
				return null;
			return entry.Target;
		}

		public CommandStatus UpdateCommand(ICommand command, ICollection objects, ICommandTarget target)
		{
			if (target == null)
				return CommandStatus.NotSupported;
			return target.UpdateCommand(command, objects);
		}

		public CommandStatus InvokeCommand(ICommand command, ICollection objects, ICommandTarget target)
		{
			if (target == null)
				return CommandStatus.NotSupported;
			return target.InvokeCommand(command, objects);
		}
		#endregion

		public void Unload()
		{
			if (idleHooked)
			{
				Application.Idle -= new EventHandler(Application_Idle);
				idleHooked = false;
			}
			foreach (CommandBarBase bar in barList)
				bar.Clear();
			bars.Clear();
			barList.Clear();
			popupProviders.Clear();
			setupCalls.Clear();
		}

		#region ICacheable
		/// <summary>
		/// Each call is written as its argument count and its arguments: nine for a bar, six for a
		/// control (whose tag is kept when it is a string).
		/// </summary>
		public void SaveToCache(Stream stream)
		{
			StreamHelper.WriteInt(stream, setupCalls.Count);
			foreach (object[] call in setupCalls)
			{
				StreamHelper.WriteInt(stream, call.Length);
				StreamHelper.WriteInt(stream, Convert.ToInt32(call[0]));
				for (int i = 1; i < 4; i++)
					StreamHelper.WriteString(stream, (string)call[i]);
				StreamHelper.WriteInt(stream, (int)call[4]);
				if (call.Length == 9)
				{
					StreamHelper.WriteInt(stream, (bool)call[5] ? 1 : 0);
					StreamHelper.WriteString(stream, (string)call[6]);
					StreamHelper.WriteString(stream, (string)call[7]);
					StreamHelper.WriteString(stream, call[8].ToString());
				}
				else
					StreamHelper.WriteString(stream, (string)call[5]);
			}
		}

		public void LoadFromCache(Stream stream)
		{
			int count = StreamHelper.ReadInt(stream);
			for (int i = 0; i < count; i++)
			{
				int length = StreamHelper.ReadInt(stream);
				int type = StreamHelper.ReadInt(stream);
				string s1 = StreamHelper.ReadString(stream);
				string s2 = StreamHelper.ReadString(stream);
				string s3 = StreamHelper.ReadString(stream);
				int order = StreamHelper.ReadInt(stream);
				if (length == 9)
				{
					bool visible = StreamHelper.ReadInt(stream) != 0;
					string commandName = StreamHelper.ReadString(stream);
					string commandGroup = StreamHelper.ReadString(stream);
					Guid menuId = new Guid(StreamHelper.ReadString(stream));
					AddCommandBar((CommandBarType)type, s1, s2, s3, order, visible, commandName, commandGroup, menuId);
				}
				else
					AddBarControl((CommandBarControlType)type, s1, s2, s3, order, StreamHelper.ReadString(stream));
			}
		}

		public void DiscardLoadedData()
		{
			Unload();
		}
		#endregion
	}
}
