using System.Collections.Generic;

namespace Devart.Shell
{
	/// <summary>
	/// What a command target did with a command.
	/// </summary>
	public enum CommandStatus
	{
		/// <summary>The target does not know the command; the next target is asked.</summary>
		NotSupported = 0,
		Unsupported = NotSupported,
		NotProcessed = NotSupported,
		/// <summary>The target handled the command.</summary>
		Supported = 1,
		Processed = Supported,
		Default = Supported,
		/// <summary>The target knows the command, which is unavailable now.</summary>
		Disabled = 2,
		/// <summary>The target hides the command; no other target is asked.</summary>
		Invisible = 3,
		/// <summary>The target is busy with the command; the next target is asked.</summary>
		ContinueChain = 4
	}

	/// <summary>
	/// A command of the shell's menus, toolbars and shortcuts, as a target sees it while updating
	/// or invoking it.
	/// </summary>
	public interface ICommand
	{
		string Name { get; }
		string Group { get; }
		string Text { get; set; }
		string ToolTip { get; set; }
		bool Enabled { get; set; }
		bool Visible { get; set; }
		bool Checked { get; set; }
	}

	public delegate void CommandHandler(ICommand command, ref CommandStatus status, object instance);

	public interface ICommandTarget
	{
		void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update);
		CommandStatus UpdateCommand(ICommand command, object instance);
		CommandStatus InvokeCommand(ICommand command, object instance);
	}

	/// <summary>
	/// Keeps the handlers registered per command name and routes updates and invocations to them.
	/// Filters added with AddCommandsFilter are asked first; the first whose answer is not
	/// NotSupported decides.
	/// </summary>
	public class CommandTargetHelper
	{
		private class Handlers
		{
			public string Group;
			public CommandHandler Invoke;
			public CommandHandler Update;
		}

		private readonly Dictionary<string, Handlers> handlers = new Dictionary<string, Handlers>();
		private readonly List<ICommandTarget> filters = new List<ICommandTarget>();

		/// <summary>
		/// A second registration for the same command name replaces the first.
		/// </summary>
		public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update)
		{
			Handlers entry = new Handlers();
			entry.Group = commandGroup;
			entry.Invoke = invoke;
			entry.Update = update;
			handlers[commandName] = entry;
		}

		public void AddCommandsFilter(ICommandTarget target)
		{
			if (!filters.Contains(target))
				filters.Add(target);
		}

		public void RemoveCommandsFilter(ICommandTarget target)
		{
			filters.Remove(target);
		}

		/// <summary>
		/// A registered command starts Supported, enabled and visible, then its update handler may
		/// change that. Disabled and Invisible are also applied to the command.
		/// </summary>
		public CommandStatus UpdateCommand(ICommand command, object instance)
		{
			CommandStatus status = AskFilters(command, instance, true);
			if (status != CommandStatus.NotSupported)
				return status;
			Handlers entry = Find(command);
			if (entry == null)
				return CommandStatus.NotSupported;
			status = CommandStatus.Supported;
			command.Enabled = true;
			command.Visible = true;
			if (entry.Update != null)
				entry.Update(command, ref status, instance);
			if (status == CommandStatus.Disabled)
				command.Enabled = false;
			else if (status == CommandStatus.Invisible)
				command.Visible = false;
			return status;
		}

		/// <summary>
		/// A registered command without an invoke handler reports NotSupported.
		/// </summary>
		public CommandStatus InvokeCommand(ICommand command, object instance)
		{
			CommandStatus status = AskFilters(command, instance, false);
			if (status != CommandStatus.NotSupported)
				return status;
			Handlers entry = Find(command);
			if (entry == null || entry.Invoke == null)
				return CommandStatus.NotSupported;
			status = CommandStatus.Supported;
			entry.Invoke(command, ref status, instance);
			return status;
		}

		private Handlers Find(ICommand command)
		{
			Handlers entry;
			if (command == null || command.Name == null || !handlers.TryGetValue(command.Name, out entry))
				return null;
			return entry;
		}

		private CommandStatus AskFilters(ICommand command, object instance, bool update)
		{
			foreach (ICommandTarget filter in filters.ToArray())
			{
				CommandStatus status = update ? filter.UpdateCommand(command, instance) : filter.InvokeCommand(command, instance);
				if (status != CommandStatus.NotSupported)
					return status;
			}
			return CommandStatus.NotSupported;
		}
	}
}
