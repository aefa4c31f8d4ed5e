using System;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Studio;
using DevExpress.XtraBars;
using Program.Tests.Studio;
using Xunit;

namespace Program.Tests.Windows
{
	/// <summary>
	/// A module that, when the shell builds its UI, adds the command WindowsProbe.Probe and the
	/// toolbar "Windows Probe" with it as a button, and answers the command's group as its target.
	/// </summary>
	public class ProbeToolbarModule : IModule, ICommandTarget
	{
		public static readonly Guid Id = new Guid("{9B3F0C12-5D7E-4A61-8E2B-7C4D1A0F3E59}");
		public const string Group = "WindowsProbe";
		public const string BarName = "WindowsProbeBar";
		public static int Invoked;
		/// <summary>
		/// Set, the module's update disables the command.
		/// </summary>
		public static bool Unavailable;

		public void Attach() { }
		public void Detach() { }
		public object GetService(Guid serviceId) { return null; }
		public IToolWindowControl CreateToolWindowControl(Guid windowId) { return null; }

		public void SetupUI()
		{
			ServiceManager.Commands.AddCommand("Probe", Group, "Tools", "Probe", "Probe tip", -1, CommandBehaviour.Default);
			ServiceManager.Commands.RegisterCommandGroup(Group, Id);
			ServiceManager.CommandBars.AddCommandBar(CommandBarType.Toolbar, BarName, "Windows Probe", null, 10, true, null, null);
			ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Command, "Probe", Group, BarName, 10, null);
		}

		public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update) { }

		public CommandStatus UpdateCommand(ICommand command, object instance)
		{
			if (command.Group != Group)
				return CommandStatus.NotSupported;
			if (Unavailable)
				command.Enabled = false;
			return CommandStatus.Supported;
		}

		public CommandStatus InvokeCommand(ICommand command, object instance)
		{
			if (command.Group != Group)
				return CommandStatus.NotSupported;
			Invoked++;
			return CommandStatus.Supported;
		}
	}

	[Collection("Shell")]
	public class CommandBarTests
	{
		private static StudioHost NewHost()
		{
			StudioHost host = new StudioHost();
			host.Keys.RegisterModule(ProbeToolbarModule.Id, typeof(ProbeToolbarModule));
			ProbeToolbarModule.Invoked = 0;
			ProbeToolbarModule.Unavailable = false;
			return host;
		}

		/// <summary>
		/// Text, Enabled and Checked set on the command show on its toolbar button, and a click on
		/// the button invokes the command through its module.
		/// </summary>
		[Fact]
		public void TheToolbarButtonFollowsItsCommandAndAClickInvokesIt()
		{
			using (StudioHost host = NewHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					ICommand probe = ServiceManager.Commands.FindCommand("Probe", ProbeToolbarModule.Group);
					ToolStripButton button = (ToolStripButton)StudioWindowRun.ShownItem(
						StudioWindowRun.FindItem(ProbeToolbarModule.BarName, ProbeToolbarModule.Group, "Probe").Links[0]);

					probe.Text = "Probe Now";
					probe.Enabled = false;
					probe.Checked = true;
					Assert.Equal("Probe Now", button.Text);
					Assert.False(button.Enabled);
					Assert.True(button.Checked);

					probe.Enabled = true;
					probe.Checked = false;
					Assert.True(button.Enabled);
					Assert.False(button.Checked);
					button.PerformClick();
					Assert.Equal(1, ProbeToolbarModule.Invoked);
				}));
			}
		}

		/// <summary>
		/// View > Toolbars has a checked item per toolbar: a click hides the toolbar (its strip leaves
		/// the main form) and unchecks the item, the next shows it again.
		/// </summary>
		[Fact]
		public void ViewToolbarsHidesAndShowsAToolbar()
		{
			using (StudioHost host = NewHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate(MainForm form)
				{
					ICommandBar toolbar = ServiceManager.CommandBars[ProbeToolbarModule.BarName];
					BarItem toggle = StudioWindowRun.FindItem("CRViewToolbarsMenu", "Standard", "ToggleToolbar" + ProbeToolbarModule.BarName);
					ToolStrip strip = StudioWindowRun.ShownItem(
						StudioWindowRun.FindItem(ProbeToolbarModule.BarName, ProbeToolbarModule.Group, "Probe").Links[0]).Owner;
					Assert.True(toolbar.Visible);
					Assert.Same(form, strip.FindForm());

					StudioWindowRun.Click(toggle);
					Assert.False(toolbar.Visible);
					Assert.Null(strip.FindForm());
					ServiceManager.Commands.UpdateCommand("ToggleToolbar" + ProbeToolbarModule.BarName, "Standard", null);
					Assert.False(((BarBaseButtonItem)toggle).Down);

					StudioWindowRun.Click(toggle);
					Assert.True(toolbar.Visible);
					Assert.Same(form, strip.FindForm());
					ServiceManager.Commands.UpdateCommand("ToggleToolbar" + ProbeToolbarModule.BarName, "Standard", null);
					Assert.True(((BarBaseButtonItem)toggle).Down);
				}));
			}
		}
			/// <summary>
		/// A toolbar hidden through View > Toolbars is written hidden to Layout.xml when Studio
		/// closes and stays hidden, its toggle unchecked, on the next start.
		/// </summary>
		[Fact]
		public void AToolbarHiddenThroughTheViewMenuStaysHiddenOnTheNextStart()
		{
			using (StudioHost host = NewHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					StudioWindowRun.Click(StudioWindowRun.FindItem("CRViewToolbarsMenu", "Standard", "ToggleToolbar" + ProbeToolbarModule.BarName));
					Assert.False(ServiceManager.CommandBars[ProbeToolbarModule.BarName].Visible);
				}));

				bool visible = true;
				bool toggleChecked = true;
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					visible = ServiceManager.CommandBars[ProbeToolbarModule.BarName].Visible;
					ServiceManager.Commands.UpdateCommand("ToggleToolbar" + ProbeToolbarModule.BarName, "Standard", null);
					toggleChecked = ServiceManager.Commands.FindCommand("ToggleToolbar" + ProbeToolbarModule.BarName, "Standard").Checked;
				}));
				Assert.False(visible);
				Assert.False(toggleChecked);
			}
		}

		/// <summary>
		/// A command made invisible takes its button off the toolbar. A click on an enabled button
		/// updates the command first: when its module now disables it, it is not invoked and the
		/// button turns disabled.
		/// </summary>
		[Fact]
		public void AnInvisibleCommandHasNoButtonAndOneDisabledOnClickIsNotInvoked()
		{
			using (StudioHost host = NewHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					ICommand probe = ServiceManager.Commands.FindCommand("Probe", ProbeToolbarModule.Group);
					BarItem item = StudioWindowRun.FindItem(ProbeToolbarModule.BarName, ProbeToolbarModule.Group, "Probe");
					ToolStripItem button = StudioWindowRun.ShownItem(item.Links[0]);

					probe.Visible = false;
					Assert.False(button.Available);
					probe.Visible = true;
					Assert.True(button.Available);

					ProbeToolbarModule.Unavailable = true;
					Assert.True(button.Enabled);
					StudioWindowRun.Click(item);
					Assert.Equal(0, ProbeToolbarModule.Invoked);
					Assert.False(button.Enabled);
				}));
			}
		}
	}
}
