using System.IO;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Studio;
using Program.Tests.Editor;
using Program.Tests.Studio;
using TabControl = Crownwood.DotNetMagic.Controls.TabControl;
using TabPage = Crownwood.DotNetMagic.Controls.TabPage;
using Xunit;

namespace Program.Tests.Windows
{
	[Collection("Shell")]
	public class ToolWindowTests
	{
		/// <summary>
		/// View > Output shows the Output tool window of the window service; closing it hides it,
		/// and the menu item shows it again.
		/// </summary>
		[Fact]
		public void ViewOutputShowsTheOutputWindowAgainAfterItIsClosed()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					IToolWindow output = ServiceManager.Windows.FindToolWindow(ToolWindows.Output);
					output.Close();
					Assert.False(output.Visible);

					StudioWindowRun.Click(StudioWindowRun.FindItem("CRViewMenu", "Standard", "ShowOutput"));
					Assert.True(output.Visible);
					Assert.Same(output, ServiceManager.Windows.ActiveWindow);

					output.Close();
					Assert.False(output.Visible);
					StudioWindowRun.Click(StudioWindowRun.FindItem("CRViewMenu", "Standard", "ShowOutput"));
					Assert.True(output.Visible);
				}));
			}
		}

		/// <summary>
		/// Closing Studio writes Layout.xml to the configuration folder; the next start loads it and
		/// shows the tool windows that were shown (Document Outline, opened by the user) and not
		/// those that were closed (Error List).
		/// </summary>
		[Fact]
		public void TheNextStartShowsTheToolWindowsShownWhenStudioClosed()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					ServiceManager.Windows.FindToolWindow(ToolWindows.Outline).Activate();
					ServiceManager.Windows.FindToolWindow(ToolWindows.ErrorList).Close();
					ServiceManager.Windows.FindToolWindow(ToolWindows.Output).Activate();
				}));
				Assert.True(File.Exists(Path.Combine(LayoutFolder(host), "Layout.xml")));

				bool outlineVisible = false, errorListVisible = true;
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					outlineVisible = ServiceManager.Windows.FindToolWindow(ToolWindows.Outline).Visible;
					errorListVisible = ServiceManager.Windows.FindToolWindow(ToolWindows.ErrorList).Visible;
				}));
				Assert.True(outlineVisible);
				Assert.False(errorListVisible);
			}
		}

		/// <summary>
		/// A first start shows the default layout: Output and Error List tabbed in one window below
		/// the documents, Properties beside them. Window > Reset Window Layout puts a window moved
		/// (auto-hidden) back.
		/// </summary>
		[Fact]
		public void AFirstStartShowsTheDefaultLayoutAndResetPutsMovedWindowsBack()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					StudioToolWindow output = (StudioToolWindow)ServiceManager.Windows.FindToolWindow(ToolWindows.Output);
					StudioToolWindow errorList = (StudioToolWindow)ServiceManager.Windows.FindToolWindow(ToolWindows.ErrorList);
					StudioToolWindow properties = (StudioToolWindow)ServiceManager.Windows.FindToolWindow(ToolWindows.PropertyBrowser);
					Assert.Same(output.Content.ParentWindowContent, errorList.Content.ParentWindowContent);
					Assert.Equal(DockStyle.Bottom, output.Content.ParentWindowContent.Parent.Dock);
					Assert.Equal(DockStyle.Right, properties.Content.ParentWindowContent.Parent.Dock);

					output.Activate();
					StudioWindowRun.Click(StudioWindowRun.FindItem("CRWindowMenu", "Standard", "AutoHide"));
					Assert.True(output.AutoHides);
					ServiceManager.AddService(typeof(IMessageService).GUID, new AnsweringMessageService());
					StudioWindowRun.Click(StudioWindowRun.FindItem("CRWindowMenu", "Standard", "ResetWindowsLayout"));
					Assert.False(output.AutoHides);
					Assert.Equal(DockStyle.Bottom, output.Content.ParentWindowContent.Parent.Dock);
				}));
			}
		}

		/// <summary>
		/// Of several objects shown in Properties, the one picked in its list is the one its grid
		/// shows.
		/// </summary>
		[Fact]
		public void AnObjectPickedInPropertiesIsTheOneItsGridShows()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					IToolWindow properties = ServiceManager.Windows.FindToolWindow(ToolWindows.PropertyBrowser);
					properties.Activate();
					System.Version picked = new System.Version(1, 2);
					((PropertyBrowserService)ServiceManager.PropertyBrowser).SelectedObjects = new object[] { new System.Version(3, 4), picked };
					StudioWindowRun.Find<ComboBox>(properties.HostedControl, "lbName").SelectedItem = picked;
					Assert.Same(picked, StudioWindowRun.Find<CustomPropertyGrid>(properties.HostedControl, "propertyGrid").Properties.SelectedObject);
				}));
			}
		}

		/// <summary>
		/// Choosing another tab of a docked window makes its tool window the active one, so Window >
		/// Hide hides that window.
		/// </summary>
		[Fact]
		public void ATabChosenInADockedWindowIsTheOneWindowHideHides()
		{
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					StudioToolWindow output = (StudioToolWindow)ServiceManager.Windows.FindToolWindow(ToolWindows.Output);
					IToolWindow errorList = ServiceManager.Windows.FindToolWindow(ToolWindows.ErrorList);
					errorList.Activate();
					TabPage page = (TabPage)output.Content.Control.Parent;
					((TabControl)page.Parent).SelectedTab = page;
					Assert.Same(output, ServiceManager.Windows.ActiveWindow);

					StudioWindowRun.Click(StudioWindowRun.FindItem("CRWindowMenu", "Standard", "HideWindow"));
					Assert.False(output.Visible);
					Assert.True(errorList.Visible);
				}));
			}
		}

		/// <summary>
		/// The focus coming into a tool window's control from the document, as a click into it brings
		/// it, raises the control's Activated, by which its tool window makes itself active (Mono's
		/// X11 driver sends no WM_MOUSEACTIVATE, and its docking windows miss a second click).
		/// </summary>
		[Fact]
		public void TheFocusComingIntoAToolWindowsControlRaisesItsActivated()
		{
			string path = Path.Combine(Path.GetTempPath(), "ProgramTestsTool" + System.Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(path, "text");
			using (StudioHost host = new StudioHost())
			{
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					IToolWindow output = ServiceManager.Output.Window;
					output.Activate();
					IDocumentWindow document = ServiceManager.UIShell.OpenEditor(path, null, System.Guid.Empty, null, null, null);
					document.Activate();
					((Control)document.ActiveView.Control).Focus();
					bool activated = false;
					((IToolWindowControl)output.HostedControl).Activated += delegate { activated = true; };

					StudioWindowRun.Find<TextBox>(output.HostedControl, "tbOutput").Focus();
					Assert.True(activated);
				}));
			}
			File.Delete(path);
		}

		/// <summary>
		/// A Layout.xml cut short is not applied: the next start shows the default tool windows, as
		/// a first start does, and reports no error.
		/// </summary>
		[Fact]
		public void ABrokenLayoutFileGivesTheDefaultLayout()
		{
			using (StudioHost host = new StudioHost())
			{
				bool defaultOutput = false, defaultErrorList = false;
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					defaultOutput = ServiceManager.Windows.FindToolWindow(ToolWindows.Output).Visible;
					defaultErrorList = ServiceManager.Windows.FindToolWindow(ToolWindows.ErrorList).Visible;
					Flip(ToolWindows.Output);
					Flip(ToolWindows.ErrorList);
				}));
				string file = Path.Combine(LayoutFolder(host), "Layout.xml");
				string xml = File.ReadAllText(file);
				File.WriteAllText(file, xml.Substring(0, xml.Length * 2 / 3));

				bool output = !defaultOutput, errorList = !defaultErrorList;
				StudioWindowRun.Run(host, StudioWindowRun.Do(delegate
				{
					output = ServiceManager.Windows.FindToolWindow(ToolWindows.Output).Visible;
					errorList = ServiceManager.Windows.FindToolWindow(ToolWindows.ErrorList).Visible;
				}));
				Assert.Equal(defaultOutput, output);
				Assert.Equal(defaultErrorList, errorList);
			}
		}

		private static void Flip(System.Guid windowId)
		{
			IToolWindow window = ServiceManager.Windows.FindToolWindow(windowId);
			if (window.Visible)
				window.Close();
			else
				window.Activate();
		}

		private static string LayoutFolder(StudioHost host)
		{
			return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), host.ConfigFolderName);
		}
	}
}
