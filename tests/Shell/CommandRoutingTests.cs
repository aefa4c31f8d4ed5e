/*
 * Tests the shell's command routing and keyboard shortcuts through the static ServiceManager. Each
 * test starts its own ShellHost, so its registrations live in a throwaway registry root and are
 * gone when the using block ends. Commands are added to ServiceManager.Commands, and handlers go
 * on the shell, on a filter or on a module. The recorded calls then show which target was asked
 * and in what order. The shortcut tests bind keys to commands, call ShortcutManager.OnKeyDown
 * directly, and carry the bindings through Save, a second manager and XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Devart.Shell;
using Xunit;

namespace Program.Tests.Shell
{
	/// <summary>
	/// A command target of its own, routed through the shell's CommandTargetHelper; used as a
	/// filter and as a module's target.
	/// </summary>
	public class TestCommandTarget : ICommandTarget
	{
		/// <summary>
		/// Every registration is kept in this one helper, so UpdateCommand and InvokeCommand see
		/// exactly the handlers given to RegisterCommandHandlers on this instance.
		/// </summary>
		private CommandTargetHelper helper = new CommandTargetHelper();

		public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update)
		{
			helper.RegisterCommandHandlers(commandName, commandGroup, invoke, update);
		}

		public CommandStatus UpdateCommand(ICommand command, object instance)
		{
			return helper.UpdateCommand(command, instance);
		}

		public CommandStatus InvokeCommand(ICommand command, object instance)
		{
			return helper.InvokeCommand(command, instance);
		}
	}

	/// <summary>
	/// A module that handles the commands of its group.
	/// </summary>
	public class CommandTestModule : TestCommandTarget, IModule
	{
		/// <summary>
		/// Static because the shell creates the module from its registry entry and the test never
		/// holds the instance; it outlives each test, so it must be cleared before use.
		/// </summary>
		public static readonly List<string> Invoked = new List<string>();

		public CommandTestModule()
		{
			// Registered in the constructor, so the handler exists as soon as the module is
			// created; only Run in group Module is handled, with no update handler.
			RegisterCommandHandlers("Run", "Module", delegate(ICommand c, ref CommandStatus s, object i) { Invoked.Add("module"); }, null);
		}

		public void Attach() { }
		public void Detach() { }
		public void SetupUI() { }
		public object GetService(Guid serviceId) { return null; }
		public IToolWindowControl CreateToolWindowControl(Guid windowId) { return null; }
	}

	[Collection("Shell")]
	public class CommandRoutingTests
	{
		private static ICommand AddHello()
		{
			return ServiceManager.Commands.AddCommand("Hello", "Standard", "Edit", "Hello", "Hi", -1, CommandBehaviour.Default);
		}

		/// <summary>
		/// The update handler records the call, renames the command to Updated and sets the status
		/// to updateStatus, so a test sees both that update ran and what status it gave; the invoke
		/// handler records the instance it was passed.
		/// </summary>
		private static void HandleInShell(ShellHost host, string name, List<string> calls, CommandStatus updateStatus)
		{
			host.Shell.RegisterCommandHandlers(name, "Standard",
				delegate(ICommand c, ref CommandStatus s, object i) { calls.Add("invoke " + i); },
				delegate(ICommand c, ref CommandStatus s, object i) { calls.Add("update"); c.Text = "Updated"; s = updateStatus; });
		}

		[Fact]
		public void UpdateAndInvokeReachTheShellsHandlers()
		{
			using (ShellHost host = ShellHost.Start())
			{
				List<string> calls = new List<string>();
				ICommand command = AddHello();
				HandleInShell(host, "Hello", calls, CommandStatus.Supported);

				// The update handler sets the returned status and also changes the command's Text,
				// which the next assert reads back from the ICommand object.
				Assert.Equal(CommandStatus.Supported, ServiceManager.Commands.UpdateCommand("Hello", "Standard", null));
				Assert.Equal("Updated", command.Text);
				// Invoking runs the update handler again first, which is why calls ends with a
				// second update before invoke 5.
				Assert.Equal(CommandStatus.Supported, ServiceManager.Commands.InvokeCommand("Hello", "Standard", 5));
				Assert.Equal(new[] { "update", "update", "invoke 5" }, calls);
			}
		}

		[Fact]
		public void FilterTakesOverUntilRemoved()
		{
			using (ShellHost host = ShellHost.Start())
			{
				List<string> calls = new List<string>();
				AddHello();
				HandleInShell(host, "Hello", calls, CommandStatus.Supported);
				TestCommandTarget filter = new TestCommandTarget();
				// The filter has no update handler, and the first invoke records only filter:
				// while the filter is in place, neither of the shell's handlers runs.
				filter.RegisterCommandHandlers("Hello", "Standard", delegate(ICommand c, ref CommandStatus s, object i) { calls.Add("filter"); }, null);

				host.Shell.AddCommandsFilter(filter);
				ServiceManager.Commands.InvokeCommand("Hello", "Standard", null);
				host.Shell.RemoveCommandsFilter(filter);
				// With the filter removed, the shell handles the command again; the null instance
				// concatenates to an empty string, giving the trailing space in "invoke ".
				ServiceManager.Commands.InvokeCommand("Hello", "Standard", null);

				Assert.Equal(new[] { "filter", "update", "invoke " }, calls);
			}
		}

		[Fact]
		public void CommandDisabledByItsUpdateIsNotInvoked()
		{
			using (ShellHost host = ShellHost.Start())
			{
				List<string> calls = new List<string>();
				ICommand command = AddHello();
				HandleInShell(host, "Hello", calls, CommandStatus.Disabled);

				// InvokeCommand returns the status the update handler set, the command's Enabled
				// becomes false, and the invoke handler never runs.
				Assert.Equal(CommandStatus.Disabled, ServiceManager.Commands.InvokeCommand("Hello", "Standard", null));
				Assert.False(command.Enabled);
				Assert.Equal(new[] { "update" }, calls);
			}
		}

		[Fact]
		public void CommandNoTargetKnowsIsDisabledAndAnUnknownNameIsAnError()
		{
			using (ShellHost host = ShellHost.Start())
			{
				ICommand command = ServiceManager.Commands.AddCommand("Orphan", "Standard", "Edit", "Orphan", null, -1, CommandBehaviour.Default);

				// A command that was added but that no target handles comes back NotSupported and
				// disabled; a name never added throws ArgumentException instead of returning a
				// status.
				Assert.Equal(CommandStatus.NotSupported, ServiceManager.Commands.InvokeCommand("Orphan", "Standard", null));
				Assert.False(command.Enabled);
				Assert.Throws<ArgumentException>(() => ServiceManager.Commands.InvokeCommand("Missing", "Standard", null));
			}
		}

		[Fact]
		public void ModuleRegisteredForTheGroupIsAskedBeforeTheShell()
		{
			using (ShellHost host = ShellHost.Start())
			{
				Guid moduleId = Guid.NewGuid();
				host.RegisterModule(moduleId, typeof(CommandTestModule));
				List<string> calls = new List<string>();
				ServiceManager.Commands.AddCommand("Run", "Module", "Edit", "Run", null, -1, CommandBehaviour.Default);
				// The shell also handles Run/Module, so an empty calls list shows the module
				// answered and the shell was never reached.
				host.Shell.RegisterCommandHandlers("Run", "Module", delegate(ICommand c, ref CommandStatus s, object i) { calls.Add("shell"); }, null);
				CommandTestModule.Invoked.Clear();

				// Binding the Module group to moduleId sends Run to the module; it comes after
				// both handlers are in place and before the invoke.
				ServiceManager.Commands.RegisterCommandGroup("Module", moduleId);
				ServiceManager.Commands.InvokeCommand("Run", "Module", null);

				Assert.Equal(new[] { "module" }, CommandTestModule.Invoked);
				Assert.Empty(calls);
			}
		}
	}

	[Collection("Shell")]
	public class ShortcutTests
	{
		[Fact]
		public void ShortcutInvokesItsCommand()
		{
			using (ShellHost host = ShellHost.Start())
			{
				int invoked = 0;
				ServiceManager.Commands.AddCommand("Hello", "Standard", "Edit", "Hello", null, -1, CommandBehaviour.Default);
				host.Shell.RegisterCommandHandlers("Hello", "Standard", delegate(ICommand c, ref CommandStatus s, object i) { invoked++; }, null);
				ShortcutManager shortcuts = (ShortcutManager)ServiceManager.Shortcuts;

				shortcuts.SetShortcut("Hello", "Standard", Keys.Control | Keys.H);

				// True for the bound Ctrl+H and false for Ctrl+J, which no command has; invoked
				// ending at 1 shows the unbound key ran nothing.
				Assert.True(shortcuts.OnKeyDown(Keys.Control | Keys.H));
				Assert.False(shortcuts.OnKeyDown(Keys.Control | Keys.J));
				Assert.Equal(1, invoked);
			}
		}

		[Fact]
		public void KeyDownHandlerThatTakesTheKeyStopsTheCommand()
		{
			using (ShellHost host = ShellHost.Start())
			{
				int invoked = 0;
				ServiceManager.Commands.AddCommand("Hello", "Standard", "Edit", "Hello", null, -1, CommandBehaviour.Default);
				host.Shell.RegisterCommandHandlers("Hello", "Standard", delegate(ICommand c, ref CommandStatus s, object i) { invoked++; }, null);
				ShortcutManager shortcuts = (ShortcutManager)ServiceManager.Shortcuts;
				shortcuts.SetShortcut("Hello", "Standard", Keys.F5);
				// A KeyDown subscriber that sets Handled still makes OnKeyDown return true, but
				// the command is skipped, so invoked stays 0.
				shortcuts.KeyDown += delegate(object sender, KeyEventArgs e) { e.Handled = true; };

				Assert.True(shortcuts.OnKeyDown(Keys.F5));
				Assert.Equal(0, invoked);
			}
		}

		[Fact]
		public void KeysMoveToTheLastCommandGivenThemAndSurviveSaveAndXml()
		{
			using (ShellHost host = ShellHost.Start())
			{
				ServiceManager.Commands.AddCommand("A", "Standard", "Edit", "A", null, -1, CommandBehaviour.Default);
				ServiceManager.Commands.AddCommand("B", "Standard", "Edit", "B", null, -1, CommandBehaviour.Default);
				ShortcutManager shortcuts = (ShortcutManager)ServiceManager.Shortcuts;
				shortcuts.SetShortcut("A", "Standard", Keys.Control | Keys.Shift | Keys.F);
				// Giving B the same keys takes them from A: a key combination belongs to one
				// command, the last one given it.
				shortcuts.SetShortcut("B", "Standard", Keys.Control | Keys.Shift | Keys.F);
				Assert.Equal(Keys.None, shortcuts.GetShortcut("A", "Standard"));
				Assert.Equal("B", shortcuts.FindCommand(Keys.Control | Keys.Shift | Keys.F).Name);

				// Save writes the bindings and a new ShortcutManager reads them back, so the move
				// from A to B is stored and not just held in memory.
				shortcuts.Save();
				ShortcutManager reread = new ShortcutManager();
				try
				{
					Assert.Equal(Keys.Control | Keys.Shift | Keys.F, reread.GetShortcut("B", "Standard"));
					Assert.Equal(Keys.None, reread.GetShortcut("A", "Standard"));

					// The reread bindings are written inside a Shortcuts element, giving the
					// reader below a wrapper to step into.
					StringWriter text = new StringWriter();
					XmlTextWriter writer = new XmlTextWriter(text);
					writer.WriteStartElement("Shortcuts");
					reread.SaveToXml(writer);
					writer.WriteEndElement();
					writer.Flush();
					// B is rebound to F2 first, so that loading the XML visibly restores
					// Ctrl+Shift+F.
					shortcuts.SetShortcut("B", "Standard", Keys.F2);

					XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString()));
					// MoveToContent lands on Shortcuts and Read steps to its first child, where
					// LoadFromXml starts; afterwards the reader must sit on the closing Shortcuts
					// tag, so LoadFromXml reads just its own content.
					reader.MoveToContent();
					reader.Read();
					shortcuts.LoadFromXml(reader);
					Assert.Equal(XmlNodeType.EndElement, reader.NodeType);
					Assert.Equal(Keys.Control | Keys.Shift | Keys.F, shortcuts.GetShortcut("B", "Standard"));
				}
				finally
				{
					// The second manager is disposed even if an assert fails; TestShell.Dispose
					// only disposes the manager that ServiceManager holds.
					reread.Dispose();
				}
			}
		}

		[Fact]
		public void DefaultsComeFromTheInstallationAndResetReturnsToThem()
		{
			// Built by hand instead of with Start, so the installation's Shortcuts key can be
			// written before Initialize runs.
			using (ShellHost host = new ShellHost())
			{
				foreach (Type service in ShellHost.ShellServices)
					host.RegisterService(service.GUID.ToString("B"), ShellHost.ShellModule);
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(host.Root + "Shortcuts"))
					key.SetValue("Standard.Hello", "Ctrl+H");
				host.Initialize();
				ShortcutManager shortcuts = (ShortcutManager)ServiceManager.Shortcuts;
				Assert.Equal(Keys.Control | Keys.H, shortcuts.GetShortcut("Hello", "Standard"));

				shortcuts.SetShortcut("Hello", "Standard", Keys.F6);
				shortcuts.Save();
				// ResetSettings drops the saved F6 and returns to the installation default; a
				// manager created afterwards also reads Ctrl+H, so the reset reached the stored
				// settings too.
				shortcuts.ResetSettings(null);

				Assert.Equal(Keys.Control | Keys.H, shortcuts.GetShortcut("Hello", "Standard"));
				ShortcutManager reread = new ShortcutManager();
				reread.Dispose();
				Assert.Equal(Keys.Control | Keys.H, reread.GetShortcut("Hello", "Standard"));
			}
		}
	}
}
