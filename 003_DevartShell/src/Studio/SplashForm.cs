/*
 * Shows a single, static splash screen drawn as a layered window with per-pixel alpha. Show loads
 * the image from the assembly resource named in the start-up settings, prepares the version,
 * edition, build-type and status texts, and displays the form; later calls only repaint it.
 * SetBitmap draws those texts onto the shared image and pushes the result to the window with
 * UpdateLayeredWindow. EnterModalLoop can hold the splash until a key press or mouse click. Hide
 * closes and disposes the form, so the next Show builds it again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Devart.Shell.Utils;
using Devart.Common;
using System.Globalization;
using System.ComponentModel;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using Devart.Shell.ErrorReport;

namespace Devart.Shell.Studio
{
	public class SplashForm: Form
	{
		#region Constructors and destructors

		/// <summary>
		/// When the assembly, the resource name or the resource stream is missing, the method
		/// returns without a splash and without an error.
		/// </summary>
		public static void Show(StudioInitParameters initParameters)
		{
			if (splashForm == null)
			{
				if (initParameters.SplashSettings.ImageResourceAssembly == null)
					return;
				if (string.IsNullOrEmpty(initParameters.SplashSettings.ImageResourceName))
					return;
				Stream imageStream = initParameters.SplashSettings.ImageResourceAssembly.GetManifestResourceStream(initParameters.SplashSettings.ImageResourceName);
				if (imageStream == null)
					return;
				splashImage = new Bitmap(imageStream);
				if (splashImage == null)
					return;
				splashForm = new SplashForm();

				// Positions the settings leave empty are filled in by CalculateGraphics on the
				// first draw.
				versionTextPosition = initParameters.SplashSettings.VersionTextPosition;
				localizationTextPosition = initParameters.SplashSettings.LocalizationTextPosition;
				buildTypeTextPosition = initParameters.SplashSettings.BuildTypeTextPosition;
				laysenseTextPosition = initParameters.SplashSettings.MiscTextPosition;
				closeOnInputEventTextPosition = initParameters.SplashSettings.CloseOnInputEventTextPosition;

				WinUtils.FixFPU();
				font = WinUtils.FontTahoma;
				boldFont = new Font(font.FontFamily, 8, FontStyle.Bold);
				editionFont = new Font(font.FontFamily, 9, FontStyle.Bold);
				Version version = initParameters.ProductInfo.Version;
				versionText = string.Format(CultureInfo.CurrentCulture, "{0} {1}.{2}.{3}", ShellSR.Version, version.Major, version.Minor, version.Build);
				if (version.Revision != 0)
					versionText += "." + version.Revision;
				editionText = initParameters.SplashSettings.FormText;
				if (string.IsNullOrEmpty(editionText))
				{
					editionText = initParameters.ProductInfo.GetString(ProductInfoString.Edition);
					// The " Edition" suffix is added for every interface language except Russian.
					if (!string.IsNullOrEmpty(editionText) && !ServiceManager.Shell.LocaleInfo.TwoLetterISOLanguageName.Equals("ru", System.StringComparison.InvariantCultureIgnoreCase))
						editionText += " Edition";
				}
				// Only alpha and beta builds get a label; other build types leave buildTypeText
				// null, and DrawInfo skips it.
				if (initParameters.ProductInfo.BuildType == BuildType.Alpha)
					buildTypeText = GlossaryRes.Alpha;
				else
					if (initParameters.ProductInfo.BuildType == BuildType.Beta)
						buildTypeText = GlossaryRes.Beta;

				int laysenseStatus = 0;
				var laysenseInfo = initParameters.ProductInfo as ILaysenseInfo;
				if (laysenseInfo != null)
					laysenseStatus = laysenseInfo.LaysenseStatus;
				if (laysenseStatus != 0)
				{
					// The format string is a ShellSR resource whose name is stored Base64-encoded.
					string sTrialDaysFmt = new StringResourceAttribute(typeof(ShellSR), MiscUtils.FromBase64("VHJpYWxEYXlz")).GetValue();
					// The status packs two 16-bit values: the low word fills {0} and the high word
					// fills {1}, e.g. 0x0003001E gives 30 and 3.
					laysenseText = string.Format(CultureInfo.CurrentCulture, sTrialDaysFmt, laysenseStatus & 0xFFFF, laysenseStatus >> 16 & 0xFFFF);
				}

				closeOnInputEventText = @"<press any key to continue>";

				// Show creates the handle and runs OnLoad, which sizes and centers the form. That
				// must happen before SetBitmap reads Left and Top to position the layered window.
				splashForm.Show();
				splashForm.SetBitmap(splashImage, 255);
			}
			((Control)splashForm).Update();
		}

		public static void Update()
		{
			if (splashForm != null)
			{
				// The cast calls Control.Update on the instance, because this static Update hides
				// the inherited method.
				splashForm.BringToFront();
				((Control)splashForm).Update();
			}
		}

		/// <summary>
		/// Clearing the flag stops the close prompt from being drawn. Disposing the form also
		/// disposes the splash image, so the next Show loads it again.
		/// </summary>
		public static void Hide()
		{
			if (splashForm != null)
			{
				closeOnInputIvent = false;
				splashForm.Close();
				splashForm.Dispose();
				splashForm = null;
				boldFont.Dispose();
				boldFont = null;
			}
		}

		/// <summary>
		/// Pumps messages by hand until a character key or a left mouse button release arrives.
		/// Before waiting, it redraws the image with the close prompt. Without a splash it only
		/// skips to the end.
		/// </summary>
		public static void EnterModalLoop()
		{
			if (splashForm != null)
			{
				Update();

				closeOnInputIvent = true;
				splashForm.SetBitmap(splashImage, 255);
				splashForm.Cursor = Cursors.Arrow;
				while (closeOnInputIvent)
				{
					NativeMethods.Message msg = new NativeMethods.Message();
					// PeekMessage only checks the queue. When nothing is queued, the thread sleeps
					// 5 ms instead of blocking.
					if (UnsafeNativeMethods.PeekMessage(ref msg, 0, 0, 0, 0))
					{
						// It's easier to determine unicode windows this way than keep list of window created by main thread.
						bool unicodeWindow = msg.hwnd != IntPtr.Zero && UnsafeNativeMethods.IsWindowUnicode(msg.hwnd);
						// GetMessageW or GetMessageA is chosen by the target window, so text
						// messages arrive in the encoding that window expects.
						if (unicodeWindow ? UnsafeNativeMethods.GetMessageW(ref msg, 0, 0, 0) :
							UnsafeNativeMethods.GetMessageA(ref msg, 0, 0, 0))
						{
							UnsafeNativeMethods.TranslateMessage(ref msg);
							// The character or click that ends the wait is taken from the queue
							// but never dispatched.
							if (msg.message == NativeMethods.WM_CHAR || msg.message == NativeMethods.WM_LBUTTONUP)
							{
								break;
							}
							if (unicodeWindow)
								UnsafeNativeMethods.DispatchMessageW(ref msg);
							else
								UnsafeNativeMethods.DispatchMessageA(ref msg);
						}
					}
					else
					{
						Thread.Sleep(5);
					}
				}
			}
			if (splashForm != null)
			{
				// Switches back to the wait cursor once the user has answered, since start-up goes
				// on.
				splashForm.Cursor = Cursors.WaitCursor;
				closeOnInputIvent = false;
				Update();
				splashForm.Refresh();
			}
		}

		private SplashForm()
		{
			InitializeComponent();
			Icon = ServiceManager.Shell.ProductInfo.Icon;
			FormBorderStyle = FormBorderStyle.None;
		}

		protected override
		void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				splashImage.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Draws the text overlay onto the bitmap itself, then selects the bitmap into a memory DC
		/// and passes it to UpdateLayeredWindow. Per-pixel alpha applies together with the constant
		/// opacity (0 is invisible, 255 is as drawn). Each call draws the texts over the same image
		/// again.
		/// </summary>
		public void SetBitmap(Bitmap bitmap, byte opacity)
		{
			DrawInfo(bitmap);

			IntPtr screenDc = UnsafeNativeMethods.GetDC(IntPtr.Zero);
			IntPtr memDc = UnsafeNativeMethods.CreateCompatibleDC(screenDc);
			IntPtr hBitmap = IntPtr.Zero;
			IntPtr hOldBitmap = IntPtr.Zero;

			try
			{
				// Color.FromArgb(0), fully transparent black, is the background passed for
				// transparent pixels, so the alpha channel is kept.
				hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
				hOldBitmap = UnsafeNativeMethods.SelectObject(memDc, hBitmap);
				NativeMethods.SIZE size = new NativeMethods.SIZE(bitmap.Width, bitmap.Height);
				NativeMethods.POINT pointSource = new NativeMethods.POINT(0, 0);
				NativeMethods.POINT topPos = new NativeMethods.POINT(this.Left, this.Top);
				NativeMethods.BLENDFUNCTION blend = new NativeMethods.BLENDFUNCTION();
				blend.BlendOp = NativeMethods.BlendOpValues.AC_SRC_OVER;
				blend.BlendFlags = NativeMethods.BlendFlagsValues.AC_NONE;
				blend.SourceConstantAlpha = opacity;
				blend.AlphaFormat = NativeMethods.BlendAlphaFormatValues.AC_SRC_ALPHA;
				
				UnsafeNativeMethods.UpdateLayeredWindow(this.Handle, screenDc, ref topPos, ref size, memDc, 
					ref pointSource, 0, ref blend, NativeMethods.ULWValues.ULW_ALPHA);
			}
			finally
			{
				// The old bitmap is restored into the memory DC before the GDI bitmap is deleted,
				// and the DC itself is deleted last.
				UnsafeNativeMethods.ReleaseDC(IntPtr.Zero, screenDc);
				if (hBitmap != IntPtr.Zero)
				{
					UnsafeNativeMethods.SelectObject(memDc, hOldBitmap);
					UnsafeNativeMethods.DeleteObject(hBitmap);
				}
				UnsafeNativeMethods.DeleteDC(memDc);
			}
		} 

		#endregion

		#region Properties

		protected override CreateParams CreateParams
		{
			get
			{
				// In the designer, the layered style is left out.
				if (DesignMode)
					return base.CreateParams;

				CreateParams cp = base.CreateParams;
				// Add WS_EX_LAYERED so that an alpha-blended user window can be created
				// Alpha-blended windows cannot have the WS_EX_TRANSPARENT extended window style.
				cp.ExStyle |= 0x80000;	// WS_EX_LAYERED
				
				return cp;
			}
		}

		#endregion

		#region Events

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The form takes the image size and is centered in the primary working area, e.g. a
			// 500x300 image on a 1920x1040 area gives Left 710 and Top 370.
			Size = splashImage.Size;
			Size screenSize = Screen.PrimaryScreen.WorkingArea.Size;
			Left = (screenSize.Width - Width) / 2;
			Top = (screenSize.Height - Height) / 2;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// SplashForm
			//
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = new Size(292, 266);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "SplashForm";
			this.ControlBox = false;
			this.Cursor = Cursors.Arrow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Fills in only the positions the settings left empty, and only on the first draw.
		/// Edition, version and status text are right-aligned 20 pixels from the right edge at y
		/// 100, 120 and 140, e.g. form width 500 and text width 80 give x 400. The prompt is
		/// centered horizontally, 18 pixels above the image bottom.
		/// </summary>
		private void CalculateGraphics(Graphics g)
		{
			if (graphicsCalculated)
				return;

			SizeF textSize;

			if (!string.IsNullOrEmpty(editionText))
			{
				textSize = g.MeasureString(editionText, editionFont);
				if (localizationTextPosition.IsEmpty)
					localizationTextPosition = new PointF(splashForm.Width - textSize.Width - 20, 100);
			}

			if (!string.IsNullOrEmpty(versionText))
			{
				textSize = g.MeasureString(versionText, font);
				if (versionTextPosition.IsEmpty)
					versionTextPosition = new PointF(splashForm.Width - textSize.Width - 20, 120);
			}

			if (buildTypeTextPosition.IsEmpty)
				buildTypeTextPosition = new PointF(8, 8);

			if (!string.IsNullOrEmpty(laysenseText))
			{
				textSize = g.MeasureString(laysenseText, boldFont);
				if (laysenseTextPosition.IsEmpty)
					laysenseTextPosition = new PointF(splashForm.Width - textSize.Width - 20, 140);
			}

			if (!string.IsNullOrEmpty(closeOnInputEventText))
			{
				textSize = g.MeasureString(closeOnInputEventText, boldFont);
				if (closeOnInputEventTextPosition.IsEmpty)
					closeOnInputEventTextPosition = new PointF((splashForm.Width - textSize.Width) * 0.5f, (splashImage.Height - 18));
			}

			graphicsCalculated = true;
		}

		private void DrawInfo(Bitmap bmp)
		{
			Graphics g = Graphics.FromImage(bmp);
			CalculateGraphics(g);
			if (!string.IsNullOrEmpty(versionText))
				g.DrawString(versionText, font, Brushes.Black, versionTextPosition.X, versionTextPosition.Y);
			if (!string.IsNullOrEmpty(editionText))
				g.DrawString(editionText, editionFont, Brushes.RoyalBlue, localizationTextPosition.X, localizationTextPosition.Y);
			if (!string.IsNullOrEmpty(buildTypeText))
				g.DrawString(buildTypeText, boldFont, Brushes.Red, buildTypeTextPosition.X, buildTypeTextPosition.Y);
			if (!string.IsNullOrEmpty(laysenseText))
				g.DrawString(laysenseText, boldFont, Brushes.Red, laysenseTextPosition.X, laysenseTextPosition.Y);
			// The prompt is drawn only while EnterModalLoop is waiting for input.
			if (closeOnInputIvent)
				if (!string.IsNullOrEmpty(closeOnInputEventText))
					g.DrawString(closeOnInputEventText, boldFont, Brushes.Brown, closeOnInputEventTextPosition.X, closeOnInputEventTextPosition.Y);
			g.Dispose();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Null when no splash is shown; every static entry point checks it first.
		/// </summary>
		private static SplashForm splashForm;

		/// <summary>
		/// True while EnterModalLoop waits; it also decides whether the prompt is drawn.
		/// </summary>
		private static bool closeOnInputIvent;

		private static Font font;
		private static Font boldFont;
		private static Font editionFont;
		private static Bitmap splashImage;
		private static string versionText;
		private static string editionText;
		private static string buildTypeText;
		private static string laysenseText;
		private static string closeOnInputEventText;

		/// <summary>
		/// An empty point means the default is used; other values come from SplashSettings.
		/// </summary>
		private static PointF versionTextPosition;
		private static PointF localizationTextPosition;
		private static PointF buildTypeTextPosition;
		private static PointF laysenseTextPosition;
		private static PointF closeOnInputEventTextPosition;
		private static bool graphicsCalculated;

		#endregion
	}
}
