/*
 * Registers commands once per group and name, and routes their update and invoke calls along a
 * chain of command targets. It also writes the registrations to a stream cache and reads them
 * back. Command holds a command's texts and state and raises Changed only when a value actually
 * changes. CommandService keeps each command in a keyed dictionary and in a list in registration
 * order, plus a map from group to module id. AddCommand, RegisterCommandGroup and LoadFromCache
 * fill these collections, while Unload and DiscardLoadedData empty all three. Invoking always
 * updates first, and each call rebuilds the target list from the current active window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Devart.Shell.Data;

namespace Devart.Shell
{
	#region IListCommand
	/// <summary>
	/// A command that shows a list (such as the undo list) and is invoked for the chosen entry.
	/// </summary>
	public interface IListCommand
	{
		IList<string> Items { get; }
		int SelectedIndex { get; set; }
	}
	#endregion

	#region Command
	public class Command : ICommand, IListCommand
	{
		private string name;
		private string group;
		private string category;
		private string text;
		private string toolTip;
		private int imageIndex;
		private CommandBehaviour behaviour;
		private bool enabled = true;
		private bool visible = true;
		private bool isChecked;
		private List<string> items = new List<string>();
		/// <summary>
		/// -1 means no entry is chosen, and setting this raises no Changed.
		/// </summary>
		private int selectedIndex = -1;

		public Command(string name, string group, string category, string text, string toolTip, int imageIndex, CommandBehaviour behaviour)
		{
			this.name = name;
			this.group = group;
			this.category = category;
			this.text = text;
			this.toolTip = toolTip;
			this.imageIndex = imageIndex;
			this.behaviour = behaviour;
		}

		/// <summary>
		/// Raised when text, state or image change, so bar items can follow.
		/// </summary>
		public event EventHandler Changed;

		public string Name { get { return name; } }
		public string Group { get { return group; } }
		public string Category { get { return category; } }
		public CommandBehaviour Behaviour { get { return behaviour; } }

		/// <summary>
		/// Each setter compares first, so assigning the value already held raises no Changed.
		/// </summary>
		public string Text
		{
			get { return text; }
			set { if (text != value) { text = value; OnChanged(); } }
		}

		public string ToolTip
		{
			get { return toolTip; }
			set { if (toolTip != value) { toolTip = value; OnChanged(); } }
		}

		public int ImageIndex
		{
			get { return imageIndex; }
			set { if (imageIndex != value) { imageIndex = value; OnChanged(); } }
		}

		public bool Enabled
		{
			get { return enabled; }
			set { if (enabled != value) { enabled = value; OnChanged(); } }
		}

		public bool Visible
		{
			get { return visible; }
			set { if (visible != value) { visible = value; OnChanged(); } }
		}

		public bool Checked
		{
			get { return isChecked; }
			set { if (isChecked != value) { isChecked = value; OnChanged(); } }
		}

		public IList<string> Items
		{
			get { return items; }
		}

		public int SelectedIndex
		{
			get { return selectedIndex; }
			set { selectedIndex = value; }
		}

		protected virtual void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		public override string ToString()
		{
			// The group and name are joined by a dot, so a null group gives ".Open" for a command
			// named Open.
			return group + "." + name;
		}
	}
	#endregion

	#region CommandService
	/// <summary>
	/// Keeps the commands by group and name and routes them: the active window (and the control
	/// it hosts, or the control of a document window's active view) first, then the module
	/// registered for the command's group, then the shell. The first target that does not answer
	/// NotSupported decides; filters on those targets act inside their own CommandTargetHelper.
	/// </summary>
	public class CommandService : ICommandService, IService, ICacheable
	{
		/// <summary>
		/// Keyed by Key(name, group) with ordinal, case-sensitive comparison, and holds the same
		/// instances as commandList.
		/// </summary>
		private Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.Ordinal);
		/// <summary>
		/// Keeps registration order, which Commands exposes and SaveToCache writes.
		/// </summary>
		private List<ICommand> commandList = new List<ICommand>();
		/// <summary>
		/// Maps a group name (null stored as empty) to the id of the module that takes the group's
		/// commands. A later registration replaces an earlier one.
		/// </summary>
		private Dictionary<string, Guid> groups = new Dictionary<string, Guid>(StringComparer.Ordinal);

		private static string Key(string name, string group)
		{
			return (group ?? string.Empty) + "\u0001" + name;
		}

		/// <summary>
		/// Adding a command that exists returns the existing one with the new texts.
		/// </summary>
		public ICommand AddCommand(string name, string group, string category, string text, string toolTip, int imageIndex, CommandBehaviour behaviour)
		{
			// An empty name is rejected like null, with ArgumentNullException.
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");
			Command command;
			// A repeated registration changes only the text, tooltip and image; category and
			// behaviour stay as first given, and Changed fires only for values that differ.
			if (commands.TryGetValue(Key(name, group), out command))
			{
				command.Text = text;
				command.ToolTip = toolTip;
				command.ImageIndex = imageIndex;
				return command;
			}
			// The new command goes into both collections so lookups and the ordered list stay in
			// step.
			command = new Command(name, group, category, text, toolTip, imageIndex, behaviour);
			commands.Add(Key(name, group), command);
			commandList.Add(command);
			return command;
		}

		public ICommand FindCommand(string name, string group)
		{
			Command command;
			commands.TryGetValue(Key(name, group), out command);
			return command;
		}

		public IList<ICommand> Commands
		{
			// A read-only wrapper over the live list, so later registrations show through it.
			get { return commandList.AsReadOnly(); }
		}

		public void RegisterCommandGroup(string group, Guid moduleId)
		{
			groups[group ?? string.Empty] = moduleId;
		}

		public Guid GetCommandGroupModule(string group)
		{
			Guid moduleId;
			// An unregistered group leaves Guid.Empty, which GetTargets treats as having no
			// module.
			groups.TryGetValue(group ?? string.Empty, out moduleId);
			return moduleId;
		}

		public CommandStatus InvokeCommand(string name, string group, object instance)
		{
			ICommand command = FindCommand(name, group);
			// Unknown names throw here instead of reporting NotSupported as the ICommand overloads
			// do.
			if (command == null)
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Unknown command \"{0}\" in group \"{1}\".", name, group), "name");
			return InvokeCommand(command, instance);
		}

		public CommandStatus UpdateCommand(string name, string group, object instance)
		{
			ICommand command = FindCommand(name, group);
			if (command == null)
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Unknown command \"{0}\" in group \"{1}\".", name, group), "name");
			return UpdateCommand(command, instance);
		}

		/// <summary>
		/// Updates first and invokes only when the command is enabled and visible.
		/// </summary>
		public CommandStatus InvokeCommand(ICommand command, object instance)
		{
			// If the update returns NotSupported, that is returned, and the update has already
			// disabled the command. A supported command that is disabled or hidden returns
			// Disabled without being invoked. Otherwise the invoke walks a freshly built target
			// list and returns the first status other than NotSupported.
			CommandStatus status = UpdateCommand(command, instance);
			if (status == CommandStatus.NotSupported || !command.Enabled || !command.Visible)
				return status == CommandStatus.NotSupported ? status : CommandStatus.Disabled;
			foreach (ICommandTarget target in GetTargets(command))
			{
				status = target.InvokeCommand(command, instance);
				if (status != CommandStatus.NotSupported)
					return status;
			}
			return CommandStatus.NotSupported;
		}

		/// <summary>
		/// A command no target knows is disabled.
		/// </summary>
		public CommandStatus UpdateCommand(ICommand command, object instance)
		{
			// Targets are asked in routing order; the first answer other than NotSupported wins,
			// and later targets are not asked.
			foreach (ICommandTarget target in GetTargets(command))
			{
				CommandStatus status = target.UpdateCommand(command, instance);
				if (status != CommandStatus.NotSupported)
					return status;
			}
			// Reached when no target answers or the list is empty, so an unrouted command shows as
			// disabled.
			command.Enabled = false;
			return CommandStatus.NotSupported;
		}

		/// <summary>
		/// The targets in routing order, each once.
		/// </summary>
		protected virtual IList<ICommandTarget> GetTargets(ICommand command)
		{
			List<ICommandTarget> targets = new List<ICommandTarget>();
			// Window targets are gathered only once the window service is loaded; before that,
			// routing starts at the module.
			if (ServiceManager.IsServiceLoaded(typeof(IWindowService)))
			{
				IWindow window = ServiceManager.Windows.ActiveWindow;
				AddTarget(targets, window as ICommandTarget);
				// A tool window adds its hosted control, and a document window adds the control of
				// its active view, each placed after the window itself.
				IToolWindow toolWindow = window as IToolWindow;
				if (toolWindow != null)
					AddTarget(targets, toolWindow.HostedControl as ICommandTarget);
				IDocumentWindow documentWindow = window as IDocumentWindow;
				if (documentWindow != null && documentWindow.ActiveView != null)
					AddTarget(targets, documentWindow.ActiveView.Control as ICommandTarget);
			}
			// Guid.Empty, the unregistered case, skips the module; otherwise the module object
			// comes from LoadModule.
			Guid moduleId = GetCommandGroupModule(command.Group);
			if (moduleId != Guid.Empty)
			{
				IModuleManager modules = ServiceManager.Modules;
				if (modules != null)
					AddTarget(targets, modules.LoadModule(moduleId) as ICommandTarget);
			}
			// The shell is last, so any earlier target can take over a command the shell also
			// handles.
			AddTarget(targets, ServiceManager.Shell as ICommandTarget);
			return targets;
		}

		private static void AddTarget(List<ICommandTarget> targets, ICommandTarget target)
		{
			// Nulls and repeats are dropped, so an object reached twice, such as a shell that is
			// also the module target, is asked only once, at its first position.
			if (target != null && !targets.Contains(target))
				targets.Add(target);
		}

		/// <summary>
		/// Empties the commands, the ordered list and the group map together so they never
		/// disagree.
		/// </summary>
		public void Unload()
		{
			commands.Clear();
			commandList.Clear();
			groups.Clear();
		}

		#region ICacheable
		/// <summary>
		/// The commands and command groups set up by the modules' SetupUI, kept in the UI cache.
		/// </summary>
		public void SaveToCache(Stream stream)
		{
			// The layout is the command count, then for each command five strings (name, group,
			// category, text, tooltip) and two ints (image index, behaviour). Then come the group
			// count and, for each group, its name and its id as a Guid string. LoadFromCache reads
			// in exactly this order.
			StreamHelper.WriteInt(stream, commandList.Count);
			// The cast holds because AddCommand is the only place that fills commandList.
			foreach (Command command in commandList)
			{
				StreamHelper.WriteString(stream, command.Name);
				StreamHelper.WriteString(stream, command.Group);
				StreamHelper.WriteString(stream, command.Category);
				StreamHelper.WriteString(stream, command.Text);
				StreamHelper.WriteString(stream, command.ToolTip);
				StreamHelper.WriteInt(stream, command.ImageIndex);
				StreamHelper.WriteInt(stream, (int)command.Behaviour);
			}
			StreamHelper.WriteInt(stream, groups.Count);
			foreach (KeyValuePair<string, Guid> group in groups)
			{
				StreamHelper.WriteString(stream, group.Key);
				// Guid.ToString gives the form that new Guid(string) parses back on load.
				StreamHelper.WriteString(stream, group.Value.ToString());
			}
		}

		public void LoadFromCache(Stream stream)
		{
			int count = StreamHelper.ReadInt(stream);
			for (int i = 0; i < count; i++)
			{
				string name = StreamHelper.ReadString(stream);
				string group = StreamHelper.ReadString(stream);
				string category = StreamHelper.ReadString(stream);
				string text = StreamHelper.ReadString(stream);
				string toolTip = StreamHelper.ReadString(stream);
				int imageIndex = StreamHelper.ReadInt(stream);
				// Arguments are evaluated left to right, so behaviour is read after the image
				// index, matching the written order. Because this goes through AddCommand, an
				// already registered command only takes the cached texts, and an empty name
				// throws.
				AddCommand(name, group, category, text, toolTip, imageIndex, (CommandBehaviour)StreamHelper.ReadInt(stream));
			}
			count = StreamHelper.ReadInt(stream);
			for (int i = 0; i < count; i++)
			{
				string group = StreamHelper.ReadString(stream);
				// RegisterCommandGroup overwrites, so a cached group replaces a current
				// registration of the same name.
				RegisterCommandGroup(group, new Guid(StreamHelper.ReadString(stream)));
			}
		}

		public void DiscardLoadedData()
		{
			// Dropping loaded data is a full Unload, so commands and groups registered before the
			// load go too.
			Unload();
		}
		#endregion
	}
	#endregion
}
