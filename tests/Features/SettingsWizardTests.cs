using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Wizard;
using Devart.Shell.Wizards;
using Microsoft.Win32;
using Program.Tests.Shell;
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

		/// <summary>
		/// The categories the wizard offers (HKLM) and the folder it starts in (HKCU).
		/// </summary>
		private void Register(ShellHost host)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(host.Root + @"UserSettings\Shell"))
				key.SetValue("Category", "Shell");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(host.Root + @"Dialogs\Wizards"))
				key.SetValue("UserSettingsFolder", folder);
		}

		private static void Set(string name, object value)
		{
			ServiceManager.Options.StartEditGroup("Shell").SetValue(name, value);
			ServiceManager.Options.FinishEditGroup("Shell", true);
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

		private static bool RunWizard(UserSettingsWizard wizard, Action<Form> steps)
		{
			bool executed = false;
			RunModal(delegate { executed = wizard.Execute(); }, delegate(Form f) { return f is WizardForm; }, steps);
			return executed;
		}

		[Fact]
		public void ExportsTheSettingsToAFileAndImportsThemBack()
		{
			using (ShellHost host = ShellHost.Start())
			{
				Register(host);
				string file = Path.Combine(folder, "mine.settings");
				List<string> finished = new List<string>();
				Set("WindowMenuItemsCount", 7);

				UserSettingsWizard export = new UserSettingsWizard();
				export.SetProperty(UserSettingsWizard.WizardPropertyExecutionFinishEvent,
					new EventHandler<StringEventArgs>(delegate(object sender, StringEventArgs e) { finished.Add(e.Value); }));
				Assert.True(RunWizard(export, delegate(Form form)
				{
					export.GoNext();
					Assert.Equal(UserSettingsWizard.PageSettingsSelectionExport, export.CurrentPageId);
					export.GoNext();
					Assert.Equal(UserSettingsWizard.PageSaveSettingsExport, export.CurrentPageId);
					Assert.Equal(folder, Find<TextBox>(export.CurrentPage, "tbPath").Text);
					Find<TextBox>(export.CurrentPage, "tbFileName").Text = "mine.settings";
					export.Finish();
					Assert.Equal(UserSettingsWizard.PageSettingsExportFinish, export.CurrentPageId);
				}));
				Assert.True(File.Exists(file));
				Assert.Contains(file, Assert.Single(finished));

				Set("WindowMenuItemsCount", 3);
				UserSettingsWizard import = new UserSettingsWizard();
				Assert.True(RunWizard(import, delegate(Form form)
				{
					Find<RadioButton>(import.CurrentPage, "rbImport").Checked = true;
					import.GoNext();
					Assert.Equal(UserSettingsWizard.PageSaveSettingsImport, import.CurrentPageId);
					Find<RadioButton>(import.CurrentPage, "rbDontSave").Checked = true;
					import.GoNext();
					Assert.Equal(UserSettingsWizard.PageSettingsSelectionImport, import.CurrentPageId);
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
				}));

				Assert.Equal(7, ServiceManager.Options.GetValue("Shell", "WindowMenuItemsCount"));
				Assert.Empty(host.Reported);
				Assert.Equal(new[] { "mine.settings" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName));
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
