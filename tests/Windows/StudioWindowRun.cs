using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.ErrorReport;
using Devart.Shell.Studio;
using DevExpress.XtraBars;
using Microsoft.Win32;
using Program.Tests.Studio;

namespace Program.Tests.Windows
{
	/// <summary>
	/// Starts StudioShell on a StudioHost as Studio/Program.cs does and runs steps on the running
	/// main form from Application.Idle, one after another (a step returns false to be asked again on
	/// a later idle, e.g. while a timer has not fired yet); when the last step is done, or one
	/// throws, the main form is closed and Run returns, rethrowing what a step threw.
	/// </summary>
	internal static class StudioWindowRun
	{
		public static void Run(StudioHost host, params Func<MainForm, bool>[] steps)
		{
			Run(host, null, steps);
		}

		/// <summary>
		/// As Run, with the arguments after "Studio.exe" parsed by the shell as the process's command
		/// line (null: none).
		/// </summary>
		public static void Run(StudioHost host, string arguments, params Func<MainForm, bool>[] steps)
		{
			List<Exception> reported = new List<Exception>();
			Exception failure = null;
			int next = 0;
			bool closing = false;
			int exitCode = Environment.ExitCode;
			EventHandler idle = delegate
			{
				MainForm form = ServiceManager.TryGetService<IMainForm>() as MainForm;
				if (closing || form == null || !form.Visible)
					return;
				try
				{
					while (next < steps.Length && steps[next](form))
						next++;
				}
				catch (Exception ex)
				{
					failure = ex;
				}
				if (failure != null || next == steps.Length)
				{
					closing = true;
					form.Close();
				}
			};
			// Keeps the message loop ticking so that Idle comes again while a step waits.
			Timer tick = new Timer();
			tick.Interval = 30;
			tick.Tick += delegate { };
			// Should the run hang, whatever is open is closed so that the start returns.
			Timer guard = new Timer();
			guard.Interval = 8000;
			guard.Tick += delegate
			{
				guard.Stop();
				if (failure == null)
					failure = new TimeoutException("Step " + next + " of " + steps.Length + " did not finish.");
				List<Form> open = new List<Form>();
				foreach (Form form in Application.OpenForms)
					open.Add(form);
				foreach (Form form in open)
					form.Close();
			};

			using (RegistryKey shellOptions = Registry.CurrentUser.CreateSubKey(host.Root + @"Options\Shell"))
			{
				// No update check (it would go to the network) and no splash.
				shellOptions.SetValue("CheckUpdatesOnStartup", 0, RegistryValueKind.DWord);
				shellOptions.SetValue("ShowSplash", 0, RegistryValueKind.DWord);
			}
			// The layout manager keeps the layout file's path and the docking streams in statics from
			// the first shell of the process (the program starts one); each run starts as a fresh
			// process would, with its own configuration folder.
			foreach (string field in new string[] { "layoutFilePath", "defaultLayout", "debugLayout" })
				typeof(StudioLayoutManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			UnhandledExceptionHelper.ReportDelegate = delegate(object sender, Exception ex, bool terminating, bool fatal, bool showMessage)
			{
				reported.Add(ex);
			};
			Application.Idle += idle;
			tick.Start();
			guard.Start();
			try
			{
				if (arguments == null)
					StudioShell.Start(host.CreateParameters(GUIMode.Windows));
				else
					using (StudioShell shell = new CommandLineStudioShell(host.CreateParameters(GUIMode.Windows), "\"Studio.exe\" " + arguments))
						shell.Start();
			}
			finally
			{
				tick.Dispose();
				guard.Dispose();
				Application.Idle -= idle;
				UnhandledExceptionHelper.ReportDelegate = null;
				Environment.ExitCode = exitCode;
			}
			if (failure != null)
				throw new Exception("A step on the running Studio failed: " + failure.Message, failure);
			if (reported.Count > 0)
				throw new Exception("The shell reported: " + reported[0].Message, reported[0]);
		}

		/// <summary>
		/// A step that runs once and is done.
		/// </summary>
		public static Func<MainForm, bool> Do(Action<MainForm> action)
		{
			return delegate(MainForm form)
			{
				action(form);
				return true;
			};
		}

		/// <summary>
		/// The bar item of commandGroup.commandName on the command bar barName.
		/// </summary>
		public static BarItem FindItem(string barName, string commandGroup, string commandName)
		{
			string name = barName + "." + commandGroup + "." + commandName;
			ICommandBar bar = ServiceManager.CommandBars[barName];
			foreach (BarItemLink link in ((CommandBarBase)bar).BarItemLinks)
				if (link.Item.Name == name)
					return link.Item;
			throw new InvalidOperationException(name + " is not on " + barName + ".");
		}

		/// <summary>
		/// A click on the item's first link, as its toolbar button or menu item raises it.
		/// </summary>
		public static void Click(BarItem item)
		{
			BarItemLink link = item.Links[0];
			ToolStripItem shown = ShownItem(link);
			if (shown != null)
				shown.PerformClick();
			else
				typeof(BarItemLink).GetMethod("PerformClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, null);
		}

		/// <summary>
		/// The ToolStripItem that shows the link, or null while it is not built (a closed menu).
		/// </summary>
		public static ToolStripItem ShownItem(BarItemLink link)
		{
			ToolStripItem item = (ToolStripItem)typeof(BarItemLink).GetField("ToolItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(link);
			return item == null || item.IsDisposed ? null : item;
		}

		/// <summary>
		/// The ToolStrips among the control's children, at any depth.
		/// </summary>
		public static List<ToolStrip> Strips(Control control)
		{
			List<ToolStrip> strips = new List<ToolStrip>();
			foreach (Control child in control.Controls)
			{
				ToolStrip strip = child as ToolStrip;
				if (strip != null)
					strips.Add(strip);
				strips.AddRange(Strips(child));
			}
			return strips;
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			Control[] found = parent.Controls.Find(name, true);
			if (found.Length == 0)
				throw new InvalidOperationException(name + " was not found in " + parent.GetType().Name + ".");
			return (T)found[0];
		}
	}
}
