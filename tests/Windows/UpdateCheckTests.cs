using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Devart.Shell;
using Program.Tests.Shell;
using Xunit;

namespace Program.Tests.Windows
{
	[Collection("Shell")]
	public class UpdateCheckTests
	{
		/// <summary>
		/// The check asks the update server stand-in on a free local port: a newer version in its
		/// folder opens the update window with that version and the update file; the same version
		/// ends the check with no window and nothing in the Error List.
		/// </summary>
		[Fact]
		public void TheCheckOffersANewerVersionOfTheServerAndNotTheSame()
		{
			string folder = Path.Combine(Path.GetTempPath(), "ProgramTestsUpdates" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string versionFile = Path.Combine(folder, UpdateServer.Server.VersionFileName);
			File.WriteAllText(versionFile, "1.2.0.0");
			File.WriteAllText(Path.Combine(folder, "StudioSetup.exe"), "setup");
			string shown = null;
			SynchronizationContext previousContext = SynchronizationContext.Current;
			try
			{
				using (UpdateServer.Server server = new UpdateServer.Server(folder, FreePort()))
				using (ShellHost host = ShellHost.Start(new UpdateProduct(server.Prefix)))
				using (Control thread = new Control())
				using (System.Windows.Forms.Timer closeUpdateWindow = new System.Windows.Forms.Timer())
				{
					// The downloads complete on this thread (the control's), as on the program's UI
					// thread; the update window they open is read and closed from its modal loop.
					Assert.NotEqual(IntPtr.Zero, thread.Handle);
					SynchronizationContext.SetSynchronizationContext(new ControlContext(thread));
					closeUpdateWindow.Interval = 30;
					closeUpdateWindow.Tick += delegate { shown = UpdateWindowText(true) ?? shown; };
					closeUpdateWindow.Start();
					IProductInfo product = host.ProductInfo;

					UpdateHelper.CheckUpdates(product, true);
					Assert.True(ShellHost.Pump(delegate { return shown != null; }));
					Assert.Contains("1.2.0.0", shown);
					Assert.Contains("StudioSetup.exe", shown);

					shown = null;
					File.WriteAllText(versionFile, "1.0.0.0");
					UpdateHelper.CheckUpdates(product, true);
					Assert.True(ShellHost.Pump(delegate { return !UpdateHelper.CheckUpdatesStarted; }));
					Application.DoEvents();
					Assert.Null(shown);
					Assert.Equal(0, ServiceManager.ErrorList.Count);
				}
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previousContext);
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// A product that names no update address: the silent check lists one warning that gives
		/// the reason and says once that the check failed.
		/// </summary>
		[Fact]
		public void ACheckWithoutAnUpdateAddressWarnsOnceWithItsReason()
		{
			using (ShellHost host = ShellHost.Start())
			{
				UpdateHelper.CheckUpdates(new UpdateProduct(null), true);
				Assert.True(ShellHost.Pump(delegate { return !UpdateHelper.CheckUpdatesStarted; }));

				Assert.Equal(1, ServiceManager.ErrorList.Count);
				IError warning = ServiceManager.ErrorList[0];
				Assert.Equal(ErrorCategory.Warning, warning.Category);
				Assert.Contains("No update address", warning.Description);
				string[] parts = warning.Description.Split(new string[] { ShellSR.ProductUpdate_ExpectedError }, StringSplitOptions.None);
				Assert.Equal(2, parts.Length);
			}
		}

		/// <summary>
		/// The texts of the open update window, which is closed; null when none is open.
		/// </summary>
		private static string UpdateWindowText(bool close)
		{
			foreach (Form form in Application.OpenForms)
			{
				if (!(form is ProductUpdateForm))
					continue;
				string text = string.Empty;
				foreach (Control control in form.Controls)
					text += control.Text + "\n";
				if (close)
					form.Close();
				return text;
			}
			return null;
		}

		/// <summary>
		/// Posts to the thread of a control: Mono's WindowsFormsSynchronizationContext posts through
		/// one control of the first thread that used it, which in a test process need not be this one.
		/// </summary>
		private sealed class ControlContext : SynchronizationContext
		{
			private readonly Control control;

			public ControlContext(Control control)
			{
				this.control = control;
			}

			public override void Post(SendOrPostCallback d, object state)
			{
				control.BeginInvoke(d, state);
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}
		}

		private static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Version 1.0 of a preview build without licence information, whose update server is at
		/// prefix (none when null).
		/// </summary>
		private sealed class UpdateProduct : IProductInfo
		{
			private readonly string prefix;

			public UpdateProduct(string prefix)
			{
				this.prefix = prefix;
			}

			public Version Version { get { return new Version(1, 0, 0, 0); } }
			public BuildType BuildType { get { return BuildType.Beta; } }
			public Icon Icon { get { return SystemIcons.Application; } }

			public string GetString(ProductInfoString id)
			{
				if (prefix != null && id == ProductInfoString.GetVersionInfoUri)
					return prefix + "version";
				if (prefix != null && id == ProductInfoString.GetFileInfoUri)
					return prefix + "fileinfo";
				return id == ProductInfoString.Name ? "Studio" : null;
			}
		}
	}
}
