using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Devart.Shell;
using Devart.Shell.Studio;
using Devart.Shell.Wizard;
using Devart.Shell.Wizards;
using Microsoft.Win32;
using Program.Tests.Studio;
using Program.Tests.Windows;
using Xunit;

namespace Program.Tests.Features
{
	[Collection("Shell")]
	public class SettingsWizardTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "ProgramTestsWizard_" + Guid.NewGuid().ToString("N"));

		public SettingsWizardTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private static void Set(string group, string name, object value)
		{
			ServiceManager.Options.StartEditGroup(group).SetValue(name, value);
			ServiceManager.Options.FinishEditGroup(group, true);
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Shows the modal form that opens while action runs and hands it to whileShown from a
		/// timer; whatever happens, every form the run opened is closed and a failure is thrown
		/// afterwards.
		/// </summary>
		internal static void RunModal(Action action, Predicate<Form> isTheForm, Action<Form> whileShown)
		{
			Exception failure = null;
			using (Timer timer = new Timer())
			{
				timer.Interval = 50;
				int ticks = 0;
				timer.Tick += delegate
				{
					Form shown = null;
					foreach (Form open in Application.OpenForms)
						if (open.Modal && isTheForm(open))
							shown = open;
					if (shown == null && ++ticks < 100)
						return;
					timer.Stop();
					try
					{
						if (shown == null)
							throw new InvalidOperationException("The dialog did not show.");
						whileShown(shown);
					}
					catch (Exception ex)
					{
						failure = ex;
					}
					finally
					{
						if (shown != null && shown.Visible)
							shown.Close();
					}
				};
				timer.Start();
				action();
			}
			if (failure != null)
				throw new InvalidOperationException("Running the dialog: " + failure.Message, failure);
		}

		/// <summary>
		/// Runs the wizard as Tools > Import and Export Settings does, on its first page, picking
		/// the action and stepping through the pages it leads to.
		/// </summary>
		private static void RunWizard(string action, Action<UserSettingsWizard> steps)
		{
			UserSettingsWizard wizard = new UserSettingsWizard();
			RunModal(delegate { Assert.True(wizard.Execute()); }, delegate(Form f) { return f is WizardForm; }, delegate(Form form)
			{
				Find<RadioButton>(wizard.CurrentPage, action).Checked = true;
				wizard.GoNext();
				steps(wizard);
			});
		}

		/// <summary>
		/// In the running Studio, on the settings its Studio.reg registers: a Text editor option is
		/// exported to a file, reset to its default and imported back from the file.
		/// </summary>
		[Fact]
		public void ExportsResetsAndImportsAnOptionInStudio()
		{
			using (StudioHost host = new StudioHost())
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(host.Root + @"Dialogs\Wizards"))
					key.SetValue("UserSettingsFolder", folder);
				string file = Path.Combine(folder, "mine.settings");
				bool running = false;
				StudioWindowRun.Run(host, delegate(MainForm main)
				{
					// Idle comes again while the wizard's dialogs run.
					if (running)
						return false;
					running = true;
					Set("Text", "TabSize", 8);

					RunWizard("rbExport", delegate(UserSettingsWizard export)
					{
						Assert.Equal(UserSettingsWizard.PageSettingsSelectionExport, export.CurrentPageId);
						export.GoNext();
						Find<TextBox>(export.CurrentPage, "tbFileName").Text = "mine.settings";
						export.Finish();
						Assert.Equal(UserSettingsWizard.PageSettingsExportFinish, export.CurrentPageId);
					});
					Assert.Contains("Name=\"TabSize\" Value=\"8\"", File.ReadAllText(file));

					RunWizard("rbReset", delegate(UserSettingsWizard reset)
					{
						Find<RadioButton>(reset.CurrentPage, "rbDontSave").Checked = true;
						reset.Finish();
						Assert.Equal(UserSettingsWizard.PageSettingsResetFinish, reset.CurrentPageId);
					});
					Assert.Equal(4, ServiceManager.Options.GetValue("Text", "TabSize"));

					RunWizard("rbImport", delegate(UserSettingsWizard import)
					{
						Find<RadioButton>(import.CurrentPage, "rbDontSave").Checked = true;
						import.GoNext();
						// Browse asks for the file in an Open dialog.
						RunModal(Find<Button>(import.CurrentPage, "btnBrowse").PerformClick, delegate(Form f) { return !(f is WizardForm); }, delegate(Form open)
						{
							foreach (Control c in AllControls(open))
							{
								ComboBox box = c as ComboBox;
								if (box != null && box.DropDownStyle != ComboBoxStyle.DropDownList)
									box.Text = file;
							}
							((Button)open.AcceptButton).PerformClick();
						});
						import.Finish();
						Assert.Equal(UserSettingsWizard.PageSettingsImportFinish, import.CurrentPageId);
					});
					Assert.Equal(8, ServiceManager.Options.GetValue("Text", "TabSize"));
					return true;
				});
				Assert.Equal(new[] { "mine.settings" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName));
			}
		}

		/// <summary>
		/// With Find and Replace open on Find, the exported Find in Files options are the stored
		/// ones, not those of Find.
		/// </summary>
		[Fact]
		public void ExportKeepsTheFindInFilesOptionsWhileFindIsShown()
		{
			using (StudioHost host = new StudioHost())
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(host.Root + @"Tool Windows\Find And Replace"))
					key.SetValue("sifOptions", (int)TextSearchOptions.FileNamesOnly, RegistryValueKind.DWord);
				StringWriter text = new StringWriter();
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					// The helper keeps the window of the process's first shell.
					FindReplaceHelper.FindReplaceWindow = ServiceManager.Windows.FindToolWindow(ToolWindows.FindReplace);
					typeof(FindReplaceHelper).GetField("findAndReplace", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
					FindReplaceHelper.StartSearch(SearchMode.Find);
					FindReplaceControl.SaveOptionsToXml(new XmlTextWriter(text));
				}));
				Assert.Contains("<sifOptions>FileNamesOnly</sifOptions>", text.ToString());
			}
		}

		private static IEnumerable<Control> AllControls(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control child in AllControls(c))
					yield return child;
			}
		}
	}
}
