/*
 * Runs a WinForms example form on a minimal set of shell services, with no shell of its own.
 * ExampleHost is one shared object that serves as the shell, image repository, status bar and
 * window service. Register adds it under those four service GUIDs, together with fresh instances
 * of four of the shell's own services. Main registers everything before it creates the form, and
 * sets the form as MainWindow before Application.Run. The host tracks entered dialogs on a stack,
 * so whoever asks for a dialog owner gets the newest dialog, or the main window when none is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Devart.Common.Themes;
using Devart.Shell;
using Devart.Shell.ErrorReport;
using Devart.Shell.TextEditor;

namespace ControlsExample
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			// The shell's exception handling, as the Studio's start has it: a dialog's
			// MessageException shows as its message and the dialog stays open.
			UnhandledExceptionHelper.Initialize(true);
			ExampleHost.Register();
			ExampleForm form = new ExampleForm();
			ServiceManager.MainWindow = form;
			Application.Run(form);
		}
	}

	#region ExampleHost
	/// <summary>
	/// The host's part: the few shell services the controls reach for. The shell's own visual
	/// style, message, globals and text editor services, and a shell, images, a status bar and
	/// windows of the example's own.
	/// </summary>
	internal class ExampleHost : IShell, IImageRepository, IStatusBarService, IWindowService
	{
		/// <summary>
		/// The order here fixes the image indexes: the constructor adds one glyph per colour, so
		/// Goldenrod is index 0 and IndianRed is index 3.
		/// </summary>
		public static readonly Color[] Colors = { Color.Goldenrod, Color.SteelBlue, Color.SeaGreen, Color.IndianRed };
		/// <summary>
		/// One instance, built on first use of the class; Register hands this same object out for
		/// four different services.
		/// </summary>
		public static readonly ExampleHost Instance = new ExampleHost();
		public readonly StatusStrip StatusStrip = new StatusStrip();
		private readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
		private readonly ImageList images = new ImageList();
		/// <summary>
		/// EnterModalMode pushes a handle and LeaveModalMode pops one; the top entry is what
		/// DialogOwner returns.
		/// </summary>
		private readonly Stack<IntPtr> modalWindows = new Stack<IntPtr>();

		private ExampleHost()
		{
			StatusStrip.Items.Add(status);
			// 32-bit depth keeps the alpha channel, so the transparent margin around each glyph
			// survives in the list.
			images.ColorDepth = ColorDepth.Depth32Bit;
			foreach (Color color in Colors)
				images.Images.Add(Glyph(color, 16));
		}

		/// <summary>
		/// A rounded square of the colour, the example's sample image.
		/// </summary>
		public static Image Glyph(Color color, int size)
		{
			// For size 16 the fill is a 12×12 square at (2,2), which leaves a 2-pixel transparent
			// border on every side.
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Brush brush = new SolidBrush(color))
				graphics.FillRectangle(brush, 2, 2, size - 4, size - 4);
			// Graphics and brush are disposed, but the bitmap goes to the caller.
			return bitmap;
		}

		public static void Register()
		{
			ServiceManager.AddService(typeof(IShell).GUID, Instance);
			ServiceManager.AddService(typeof(IImageRepository).GUID, Instance);
			ServiceManager.AddService(typeof(IStatusBarService).GUID, Instance);
			ServiceManager.AddService(typeof(IWindowService).GUID, Instance);
			// These four are created anew on each call to Register, unlike the shared Instance.
			ServiceManager.AddService(typeof(IGlobalsService).GUID, new GlobalsService());
			ServiceManager.AddService(typeof(IVisualStyleService).GUID, new VisualStyleService());
			ServiceManager.AddService(typeof(IMessageService).GUID, new MessageService());
			ServiceManager.AddService(typeof(ITextEditorService).GUID, new TextEditorService());
		}

		#region IShell
		public string ApplicationName { get { return "Controls Example"; } }
		public IdeType IdeType { get { return IdeType.Studio; } }
		public Version IdeVersion { get { return new Version(1, 0); } }
		public string RegistryRoot { get { return @"Software\ControlsExample\"; } }
		/// <summary>
		/// Callers get null here and from InitParameters.
		/// </summary>
		public IProductInfo ProductInfo { get { return null; } }
		public CultureInfo LocaleInfo { get { return CultureInfo.CurrentUICulture; } }
		/// <summary>
		/// Both folders resolve to the system temp path.
		/// </summary>
		public string ConfigFolder { get { return Path.GetTempPath(); } }
		public string TemporaryDirectory { get { return Path.GetTempPath(); } }
		public IShellInitParameters InitParameters { get { return null; } }
		/// <summary>
		/// Handlers are accepted and dropped; these events are never raised.
		/// </summary>
		public event IdeClosingEventHandler IdeClosing { add { } remove { } }
		public event ModulesUnloadingEventHandler ModulesUnloading { add { } remove { } }
		#endregion

		#region IImageRepository
		public ImageList ImageList { get { return images; } }
		public Image GetImage(int imageId) { return images.Images[GetImageIndex(imageId)]; }
		/// <summary>
		/// Any id maps onto one of the four glyphs; for example, -6 becomes 6 and 6 % 4 = 2, which
		/// is SeaGreen.
		/// </summary>
		public int GetImageIndex(int imageId) { return Math.Abs(imageId) % images.Images.Count; }
		#endregion

		#region IStatusBarService
		public void SetText(string text)
		{
			// Passing Color.Empty for both colours clears any colours a previous call set.
			SetText(text, Color.Empty, Color.Empty);
		}

		public void SetText(string text, Color foreColor, Color backColor)
		{
			status.Text = text;
			status.ForeColor = foreColor;
			status.BackColor = backColor;
		}

		/// <summary>
		/// The caret of the code editor dialog's editor: the example shows no caret position.
		/// </summary>
		public void SetLineColumnChar(int line, int column, int character)
		{
		}
		#endregion

		#region IWindowService
		/// <summary>
		/// The dialog shown last, over the main window.
		/// </summary>
		public IWin32Window DialogOwner
		{
			// If the top handle is not a WinForms control, Control.FromHandle yields null, and the
			// owner is null.
			get { return modalWindows.Count > 0 ? Control.FromHandle(modalWindows.Peek()) : ServiceManager.MainWindow; }
		}

		public void EnterModalMode(IntPtr handle) { modalWindows.Push(handle); }
		/// <summary>
		/// An extra leave on an empty stack is ignored instead of throwing.
		/// </summary>
		public void LeaveModalMode() { if (modalWindows.Count > 0) modalWindows.Pop(); }
		public IWindow ActiveWindow { get { return null; } }
		public IDocumentWindow ActiveDocumentWindow { get { return null; } }
		public IWindow GetWindowFromControl(Control control) { return null; }
		public IToolWindow FindToolWindow(Guid windowId) { return null; }
		public IDocumentWindow CreateDocumentWindow(IDocument document) { return null; }
		public void AdjustControlsStyle(Control control) { }
		/// <summary>
		/// An empty enumerator: the host never tracks any shell windows.
		/// </summary>
		public IEnumerator GetEnumerator() { return new IWindow[0].GetEnumerator(); }
		public event WindowEventHandler WindowActivated { add { } remove { } }
		public event DocumentWindowEventHandler WindowActiveViewChanged { add { } remove { } }
		#endregion
	}
	#endregion
}
