using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Devart.Shell;
using Xunit;

namespace Program.Tests.Controls
{
	/// <summary>
	/// Tests that put services into the static ServiceManager run one at a time.
	/// </summary>
	[CollectionDefinition("Controls.Services", DisableParallelization = true)]
	public class ControlsServicesCollection
	{
	}

	/// <summary>
	/// The few shell services the controls reach for, registered as the program does: by the
	/// GUID of the service interface.
	/// </summary>
	internal static class ControlsHost
	{
		public static readonly FakeStatusBar StatusBar = new FakeStatusBar();
		public static readonly FakeWindows Windows = new FakeWindows();

		/// <summary>
		/// The shell's registry root under HKCU for this run; tests that write below it delete
		/// their keys.
		/// </summary>
		public static readonly string RegistryRoot = @"Software\ProgramTests.Controls." + Guid.NewGuid().ToString("N") + @"\";

		public static void Register()
		{
			ServiceManager.AddService(typeof(IShell).GUID, new FakeShell());
			ServiceManager.AddService(typeof(IImageRepository).GUID, new FakeImages());
			ServiceManager.AddService(typeof(IStatusBarService).GUID, StatusBar);
			ServiceManager.AddService(typeof(IWindowService).GUID, Windows);
			ServiceManager.AddService(typeof(IVisualStyleService).GUID, new Devart.Common.Themes.VisualStyleService());
		}

		/// <summary>
		/// Runs a modal dialog, handing it to <paramref name="whileShown"/> from a timer once it
		/// shows; the dialog is closed afterwards whatever the handler did, and a failure in the
		/// handler is thrown once the dialog is gone.
		/// </summary>
		public static DialogResult RunModal(Form form, Func<DialogResult> showDialog, Action<Form> whileShown)
		{
			Form shown = null;
			Exception failure = null;
			DialogResult result;
			using (Timer timer = new Timer())
			{
				timer.Interval = 50;
				int ticks = 0;
				timer.Tick += delegate
				{
					ticks++;
					if (shown == null)
					{
						foreach (Form open in Application.OpenForms)
							if (form == null ? open.Modal : open == form)
								shown = open;
						if (shown == null && ticks < 100)
							return;
					}
					if (shown == null)
					{
						// Whatever shows instead is closed rather than left waiting.
						timer.Stop();
						failure = new InvalidOperationException("The dialog did not show.");
						foreach (object open in new System.Collections.ArrayList(Application.OpenForms))
							if (((Form)open).Modal)
								((Form)open).Close();
						return;
					}
					timer.Stop();
					try
					{
						whileShown(shown);
					}
					catch (Exception ex)
					{
						// Kept for the test: an exception in a message loop would be shown in a box.
						failure = ex;
					}
					finally
					{
						if (shown.Visible)
							shown.Close();
					}
				};
				timer.Start();
				result = showDialog();
			}
			if (failure != null)
				throw new InvalidOperationException("Running the dialog: " + failure.Message, failure);
			return result;
		}
	}

	internal class FakeShell : IShell
	{
		public string ApplicationName { get { return "Controls Tests"; } }
		public IdeType IdeType { get { return IdeType.Studio; } }
		public Version IdeVersion { get { return new Version(1, 0); } }
		public string RegistryRoot { get { return ControlsHost.RegistryRoot; } }
		public IProductInfo ProductInfo { get { return null; } }
		public CultureInfo LocaleInfo { get { return CultureInfo.InvariantCulture; } }
		public string ConfigFolder { get { return System.IO.Path.GetTempPath(); } }
		public string TemporaryDirectory { get { return System.IO.Path.GetTempPath(); } }
		public IShellInitParameters InitParameters { get { return null; } }
		public event IdeClosingEventHandler IdeClosing { add { } remove { } }
		public event ModulesUnloadingEventHandler ModulesUnloading { add { } remove { } }
	}

	internal class FakeImages : IImageRepository
	{
		private readonly ImageList list = new ImageList();
		public ImageList ImageList { get { return list; } }
		public Image GetImage(int imageId) { return null; }
		public int GetImageIndex(int imageId) { return -1; }
	}

	internal class FakeStatusBar : IStatusBarService
	{
		public string Text;
		public bool Highlighted;
		public void SetText(string text) { Text = text; Highlighted = false; }
		public void SetText(string text, Color foreColor, Color backColor) { Text = text; Highlighted = true; }
		public void SetLineColumnChar(int line, int column, int character) { }
	}

	/// <summary>
	/// No control is hosted in a shell window, so find results carry no document moniker.
	/// </summary>
	internal class FakeWindows : IWindowService
	{
		public IWin32Window DialogOwner { get { return null; } }
		public IWindow ActiveWindow { get { return null; } }
		public IDocumentWindow ActiveDocumentWindow { get { return null; } }
		public IWindow GetWindowFromControl(Control control) { return null; }
		public IToolWindow FindToolWindow(Guid windowId) { return null; }
		public IDocumentWindow CreateDocumentWindow(IDocument document) { return null; }
		public void AdjustControlsStyle(Control control) { }
		public void EnterModalMode(IntPtr handle) { }
		public void LeaveModalMode() { }
		public System.Collections.IEnumerator GetEnumerator() { return new IWindow[0].GetEnumerator(); }
		public event WindowEventHandler WindowActivated { add { } remove { } }
		public event DocumentWindowEventHandler WindowActiveViewChanged { add { } remove { } }
	}
}
