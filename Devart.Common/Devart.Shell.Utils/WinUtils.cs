/*
 * Supplies shared shell fonts, a screen-DPI check, modifier-key state, and helpers for window
 * bounds and shell icons. The fonts and the DPI flag are built on first read and kept in static
 * fields, so every later caller gets the same instance. Native calls run only on Win32NT.
 * Elsewhere GetWindowRect uses the managed control behind the handle, and icons fall back to the
 * application icon.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Devart.Data.Utils;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// Fonts, icons and window helpers of the shell.
	/// </summary>
	public static class WinUtils
	{
		/// <summary>
		/// Guards each P/Invoke in this class: FixFPU, GetWindowRect and GetShellIcon all check it
		/// first.
		/// </summary>
		private static readonly bool hasWin32 = Environment.OSVersion.Platform == PlatformID.Win32NT;
		private static Font fontTahoma;
		private static Font fontTahomaBold;
		private static Font fontCourier;
		/// <summary>
		/// Null means not yet measured; a failed measurement is cached as false.
		/// </summary>
		private static bool? largeFonts;

		public static Font FontTahoma
		{
			get
			{
				// The font is shared by all callers, so disposing it would break every other user.
				if (fontTahoma == null)
					fontTahoma = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point);
				return fontTahoma;
			}
		}

		public static Font FontTahomaBold
		{
			get
			{
				if (fontTahomaBold == null)
					fontTahomaBold = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point);
				return fontTahomaBold;
			}
		}

		public static Font FontCourier
		{
			get
			{
				if (fontCourier == null)
					fontCourier = new Font("Courier New", 10f, FontStyle.Regular, GraphicsUnit.Point);
				return fontCourier;
			}
		}

		/// <summary>
		/// True when the screen runs above 96 dpi.
		/// </summary>
		public static bool SystemHasLargeFonts
		{
			get
			{
				if (largeFonts == null)
				{
					try
					{
						// A graphics object for the zero handle reports the screen's horizontal
						// dpi: 120 gives true, 96 gives false.
						using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
							largeFonts = g.DpiX > 96f;
					}
					catch (Exception)
					{
						largeFonts = false;
					}
				}
				return largeFonts.Value;
			}
		}

		[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int _fpreset();

		/// <summary>
		/// Resets the floating-point unit, which native code may leave in a state that spoils font
		/// creation. Call it before creating a font.
		/// </summary>
		public static void FixFPU()
		{
			if (hasWin32)
				_fpreset();
		}

		public static void GetControlKeys(out bool ctrl, out bool shift, out bool alt)
		{
			// Reads the keyboard state at the moment of the call, not at any earlier input event.
			Keys modifiers = Control.ModifierKeys;
			ctrl = (modifiers & Keys.Control) != 0;
			shift = (modifiers & Keys.Shift) != 0;
			alt = (modifiers & Keys.Alt) != 0;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[DllImport("user32.dll", EntryPoint = "GetWindowRect")]
		private static extern bool GetWindowRectNative(IntPtr hWnd, out RECT rect);

		/// <summary>
		/// The window's bounds in screen coordinates.
		/// </summary>
		public static Rectangle GetWindowRect(IntPtr hWnd)
		{
			if (hasWin32)
			{
				RECT r;
				GetWindowRectNative(hWnd, out r);
				// RECT holds right and bottom edges, so FromLTRB turns them into a size: left 100
				// and right 400 give a width of 300.
				return Rectangle.FromLTRB(r.left, r.top, r.right, r.bottom);
			}
			Control control = Control.FromHandle(hWnd);
			if (control == null)
				return Rectangle.Empty;
			// A child's bounds are relative to its parent, so they are mapped to screen
			// coordinates; a top-level control's bounds are already on screen.
			return control.Parent != null ? control.Parent.RectangleToScreen(control.Bounds) : control.Bounds;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			/// <summary>
			/// The fixed lengths let Marshal.SizeOf give SHGetFileInfo the struct size it expects.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		private const uint SHGFI_ICON = 0x100;
		private const uint SHGFI_LARGEICON = 0x0;
		private const uint SHGFI_SMALLICON = 0x1;
		private const uint SHGFI_OPENICON = 0x2;
		private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
		private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SHGetFileInfo(string path, uint fileAttributes, ref SHFILEINFO info, uint size, uint flags);

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		public static Icon GetDriveIcon(string drive, IconSize size)
		{
			// Passing no SHGFI_USEFILEATTRIBUTES makes the shell look at the actual drive.
			return GetShellIcon(drive, 0, size, 0);
		}

		/// <summary>
		/// The folder icon; an empty path gives the generic folder icon.
		/// </summary>
		public static Icon GetFolderIcon(string path, IconSize size, bool open)
		{
			// With SHGFI_USEFILEATTRIBUTES the shell builds the icon from the name and directory
			// attribute without reading the disk, so "folder" need not exist.
			return GetShellIcon(string.IsNullOrEmpty(path) ? "folder" : path, FILE_ATTRIBUTE_DIRECTORY, size,
				SHGFI_USEFILEATTRIBUTES | (open ? SHGFI_OPENICON : 0));
		}

		/// <summary>
		/// Without the Windows shell the plain application icon stands for every item.
		/// </summary>
		private static Icon GetShellIcon(string path, uint attributes, IconSize size, uint flags)
		{
			if (hasWin32)
			{
				SHFILEINFO info = new SHFILEINFO();
				flags |= SHGFI_ICON | (size == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON);
				SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags);
				if (info.hIcon != IntPtr.Zero)
				{
					// The clone owns its own copy of the icon, so the shell's handle can be
					// destroyed right away; the caller owns the returned Icon.
					Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
					DestroyIcon(info.hIcon);
					return icon;
				}
			}
			// Also reached on Win32 when the shell returns no icon; gives 16 pixels for Small and
			// 32 otherwise.
			int side = size == IconSize.Small ? 16 : 32;
			return new Icon(SystemIcons.Application, side, side);
		}
	}
}
