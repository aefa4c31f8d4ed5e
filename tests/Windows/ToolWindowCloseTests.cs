using System;
using Devart.Shell;
using Devart.Shell.Controls;
using Microsoft.Win32;
using Program.Tests.Studio;
using Xunit;

namespace Program.Tests.Windows
{
	/// <summary>
	/// A module that provides the tool window "Probe Window"; its control can refuse to close and
	/// counts the closes it is told of.
	/// </summary>
	public class ProbeWindowModule : IModule
	{
		public static readonly Guid Id = new Guid("{4E2A7C90-1B6D-4F38-A5E1-0D9C3B8F7A26}");
		public static readonly Guid WindowId = new Guid("{B71D5E03-8C2F-4A94-9E6B-2F0A4D1C5E87}");

		public void Attach() { }
		public void Detach() { }
		public void SetupUI() { }
		public object GetService(Guid serviceId) { return null; }

		public IToolWindowControl CreateToolWindowControl(Guid windowId)
		{
			return windowId == WindowId ? new ProbeWindowControl() : null;
		}
	}

	public class ProbeWindowControl : ToolWindowControl
	{
		public bool RefuseClose;
		public int Closed;

		public override bool OnToolWindowClosing()
		{
			return !RefuseClose;
		}

		public override void OnToolWindowClosed()
		{
			Closed++;
		}
	}

	[Collection("Shell")]
	public class ToolWindowCloseTests
	{
		/// <summary>
		/// The hosted control of a tool window can refuse to close it; a close it allows hides the
		/// window, tells the control once, and takes the activation off the window.
		/// </summary>
		[Fact]
		public void TheHostedControlCanRefuseTheCloseAndIsToldOfTheCloseOnce()
		{
			using (StudioHost host = new StudioHost())
			{
				host.Keys.RegisterModule(ProbeWindowModule.Id, typeof(ProbeWindowModule));
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(host.Root + @"ToolWindows\" + ProbeWindowModule.WindowId.ToString("B")))
				{
					key.SetValue("Caption", "Probe Window");
					key.SetValue("Module", ProbeWindowModule.Id.ToString("B"));
				}
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					IToolWindow window = ServiceManager.Windows.FindToolWindow(ProbeWindowModule.WindowId);
					window.Activate();
					ProbeWindowControl control = (ProbeWindowControl)window.HostedControl;
					Assert.True(window.Visible);
					Assert.Same(window, ServiceManager.Windows.ActiveWindow);

					control.RefuseClose = true;
					window.Close();
					Assert.True(window.Visible);
					Assert.Equal(0, control.Closed);

					control.RefuseClose = false;
					window.Close();
					Assert.False(window.Visible);
					Assert.Equal(1, control.Closed);
					Assert.NotSame(window, ServiceManager.Windows.ActiveWindow);
				}));
			}
		}
	}
}
