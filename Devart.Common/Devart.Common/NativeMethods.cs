/*
 * Win32 constants, marshalling structures and user32, shell32, kernel32 and gdi32 calls for the
 * shell's window and drawing code. NativeMethods supplies the sequential-layout structures that
 * the calls take by reference. UnsafeNativeMethods wraps most calls so that, when the platform is
 * not Win32NT (checked once into hasWin32), they either fall back to WinForms and System.Drawing
 * or return a neutral IntPtr.Zero, 0, false or true. Some declarations are plain public externs
 * with no such branch. The only state the fallbacks keep is captureControl, which SetCapture sets
 * and ReleaseCapture clears.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Devart.Common
{
	/// <summary>
	/// Win32 constants and structures.
	/// </summary>
	public static class NativeMethods
	{
		/// <summary>
		/// Message ids as they arrive in Message.Msg or the message field of the MSG structure; the
		/// LParam of WM_GETMINMAXINFO points to a MINMAXINFO.
		/// </summary>
		public const int WM_PAINT = 0x000F;
		public const int WM_ERASEBKGND = 0x0014;
		public const int WM_SHOWWINDOW = 0x0018;
		public const int WM_ACTIVATEAPP = 0x001C;
		public const int WM_SYSCOMMAND = 0x0112;
		public const int WM_SYSCOLORCHANGE = 0x0015;
		public const int WM_GETMINMAXINFO = 0x0024;
		public const int WM_KEYDOWN = 0x0100;
		public const int WM_CHAR = 0x0102;
		public const int WM_LBUTTONUP = 0x0202;

		/// <summary>
		/// Show commands for ShowWindow's cmdShow; the WinForms fallback there tests only SW_HIDE
		/// and SW_MINIMIZE and treats every other value as a show.
		/// </summary>
		public const int SW_HIDE = 0;
		public const int SW_SHOW = 5;
		public const int SW_MINIMIZE = 6;
		/// <summary>
		/// WM_SHOWWINDOW's LParam when the owner window is being minimized.
		/// </summary>
		public const int SW_PARENTCLOSING = 1;

		/// <summary>
		/// Sequential layout keeps the declared field order, so the marshaller lays out these
		/// structures as Win32 does; RECT holds edges, so its width is right minus left (left 10,
		/// right 110 gives 100).
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int X;
			public int Y;

			public POINT(int x, int y)
			{
				X = x;
				Y = y;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SIZE
		{
			public int cx;
			public int cy;

			public SIZE(int cx, int cy)
			{
				this.cx = cx;
				this.cy = cy;
			}
		}

		/// <summary>
		/// Filled in by the system for WM_GETMINMAXINFO; a handler changes ptMinTrackSize or
		/// ptMaxTrackSize in place to bound how far the window can be resized.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MINMAXINFO
		{
			public POINT ptReserved;
			public POINT ptMaxSize;
			public POINT ptMaxPosition;
			public POINT ptMinTrackSize;
			public POINT ptMaxTrackSize;
		}

		/// <summary>
		/// The MSG structure of the message loop.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Message
		{
			/// <summary>
			/// The field order matches MSG, so PeekMessage and GetMessageA/W can fill the same
			/// struct that is then passed to TranslateMessage and DispatchMessageA/W.
			/// </summary>
			public IntPtr hwnd;
			public int message;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public POINT pt;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			/// <summary>
			/// Passed by reference in the COPYDATASTRUCT overload of SendMessage; cbData is the
			/// byte count of the block at lpData, and dwData is a value of the sender's choosing.
			/// </summary>
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		/// <summary>
		/// These byte-based enums keep each BLENDFUNCTION field at exactly one byte.
		/// </summary>
		public enum BlendOpValues : byte
		{
			AC_SRC_OVER = 0
		}

		public enum BlendFlagsValues : byte
		{
			AC_NONE = 0
		}

		public enum BlendAlphaFormatValues : byte
		{
			AC_SRC_ALPHA = 1
		}

		/// <summary>
		/// Pack = 1 with four one-byte fields makes this four bytes, the layout UpdateLayeredWindow
		/// reads through pblend; SourceConstantAlpha runs from 0 (transparent) to 255 (opaque).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct BLENDFUNCTION
		{
			public BlendOpValues BlendOp;
			public BlendFlagsValues BlendFlags;
			public byte SourceConstantAlpha;
			public BlendAlphaFormatValues AlphaFormat;
		}

		/// <summary>
		/// Flags of UpdateLayeredWindow.
		/// </summary>
		public enum ULWValues
		{
			/// <summary>
			/// Bit flags for the flags argument of UpdateLayeredWindow: ULW_COLORKEY makes crKey
			/// pixels transparent, ULW_ALPHA blends through the BLENDFUNCTION, and ULW_OPAQUE draws
			/// without blending.
			/// </summary>
			ULW_COLORKEY = 1,
			ULW_ALPHA = 2,
			ULW_OPAQUE = 4
		}

		public enum CharacterSetFlags : byte
		{
			ANSI_CHARSET = 0,
			DEFAULT_CHARSET = 1
		}

		[Flags]
		public enum PitchFlags : byte
		{
			/// <summary>
			/// FIXED_PITCH and VARIABLE_PITCH are the low bits of LogFont.lfPitchAndFamily; the
			/// System.Drawing path of EnumFontFamiliesEx stores one of them there.
			/// </summary>
			DEFAULT_PITCH = 0,
			FIXED_PITCH = 1,
			VARIABLE_PITCH = 2
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct LogFont
		{
			/// <summary>
			/// CharSet.Auto marshals lfFaceName as UTF-16 on Windows NT; SizeConst 32 counts
			/// characters including the terminating null, so a face name keeps at most 31
			/// characters.
			/// </summary>
			public int lfHeight;
			public int lfWidth;
			public int lfEscapement;
			public int lfOrientation;
			public int lfWeight;
			public byte lfItalic;
			public byte lfUnderline;
			public byte lfStrikeOut;
			public byte lfCharSet;
			public byte lfOutPrecision;
			public byte lfClipPrecision;
			public byte lfQuality;
			public byte lfPitchAndFamily;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string lfFaceName;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct ENUMLOGFONT
		{
			/// <summary>
			/// The System.Drawing path of EnumFontFamiliesEx fills only elfFullName and the pitch
			/// bits of elfLogFont; every other field stays zero or null.
			/// </summary>
			public LogFont elfLogFont;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string elfFullName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string elfStyle;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PAINTSTRUCT
		{
			/// <summary>
			/// BeginPaint fills this in: hdc is the device context and rcPaint is the area to
			/// repaint, both valid until EndPaint is called with the same struct.
			/// </summary>
			public IntPtr hdc;
			public int fErase;
			public RECT rcPaint;
			public int fRestore;
			public int fIncUpdate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public byte[] rgbReserved;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public int flags;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPLACEMENT
		{
			/// <summary>
			/// Win32 expects length to hold the size of this struct (Marshal.SizeOf) before
			/// GetWindowPlacement or SetWindowPlacement is called.
			/// </summary>
			public int length;
			public int flags;
			public int showCmd;
			public POINT ptMinPosition;
			public POINT ptMaxPosition;
			public RECT rcNormalPosition;

			/// <summary>
			/// Read-only views of the restored bounds, so callers need not reach into the nested
			/// RECT.
			/// </summary>
			public int rcNormalPosition_left { get { return rcNormalPosition.left; } }
			public int rcNormalPosition_top { get { return rcNormalPosition.top; } }
			public int rcNormalPosition_right { get { return rcNormalPosition.right; } }
			public int rcNormalPosition_bottom { get { return rcNormalPosition.bottom; } }
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct LOGBRUSH
		{
			/// <summary>
			/// With lbStyle set to BS_PATTERN, lbHatch carries the handle of the pattern bitmap,
			/// for example one made by CreateBitmap, and lbColor is ignored.
			/// </summary>
			public int lbStyle;
			public int lbColor;
			public int lbHatch;
		}
	}

	/// <summary>
	/// Win32 constants of the Visual Studio interop headers.
	/// </summary>
	/// <summary>
	/// The show commands of ShowWindow (SW_*).
	/// </summary>
	public enum ShowWindowReason
	{
		/// <summary>
		/// The values equal the SW_ show commands, so ShowWindow(IntPtr, ShowWindowReason) casts a
		/// reason straight to cmdShow; Restore (9) has no constant in NativeMethods.
		/// </summary>
		Hide = 0,
		Show = 5,
		Minimize = 6,
		Restore = 9
	}

	public static class VSNativeMethods
	{
		/// <summary>
		/// SC_ values travel in the WParam of WM_SYSCOMMAND; GW_OWNER is the GetWindow command that
		/// asks for a window's owner.
		/// </summary>
		public const int SC_MINIMIZE = 0xF020;
		public const int SC_CONTEXTHELP = 0xF180;
		public const int GW_OWNER = 4;
	}

	/// <summary>
	/// Win32 functions. Where the shell runs without user32 (Mono on Linux), the window calls
	/// answer through WinForms or as if there were nothing to do; the DC and GDI calls give no
	/// device context, so their callers draw through System.Drawing instead.
	/// </summary>
	public static class UnsafeNativeMethods
	{
		public const int WM_SETFOCUS = 0x0007;
		public const int WM_SETREDRAW = 0x000B;
		public const int WM_KEYDOWN = 0x0100;
		public const int WM_MOUSEACTIVATE = 0x0021;

		/// <summary>
		/// Flags combine with |: SWP_NOSIZE | SWP_NOZORDER (0x5) in SetWindowPos moves a window and
		/// keeps its size and z-order.
		/// </summary>
		public const int SWP_NOSIZE = 0x1;
		public const int SWP_NOZORDER = 0x4;

		/// <summary>
		/// The processId that makes AttachConsole attach to the console of the parent process.
		/// </summary>
		public const int ATTACH_PARENT_PROCESS = -1;

		/// <summary>
		/// Virtual-key codes for GetKeyState; its non-Win32 path recognizes only these three.
		/// </summary>
		public const int VK_SHIFT = 0x10;
		public const int VK_CONTROL = 0x11;
		public const int VK_MENU = 0x12;

		/// <summary>
		/// GetAncestor flag asking for the parent; the WinForms fallback returns Control.Parent
		/// whatever flag is passed.
		/// </summary>
		public const int GA_PARENT = 1;

		/// <summary>
		/// BS_PATTERN is an lbStyle of LOGBRUSH, the DCX_ values are GetDCEx flags, and PATINVERT
		/// is a raster operation for BitBlt's rop that XORs the selected brush's pattern into the
		/// destination.
		/// </summary>
		public const int BS_PATTERN = 3;
		public const int DCX_CACHE = 0x2;
		public const int DCX_LOCKWINDOWUPDATE = 0x400;
		public const int PATINVERT = 0x005A0049;

		public enum WinMessages
		{
			WM_PAINT = 0x000F
		}

		/// <summary>
		/// Read once when the type is initialized; every wrapper below branches on it, so the
		/// fallbacks run on any platform not reported as Win32NT.
		/// </summary>
		private static readonly bool hasWin32 = Environment.OSVersion.Platform == PlatformID.Win32NT;

		#region user32

		[DllImport("user32.dll", EntryPoint = "GetUpdateRect")]
		private static extern int GetUpdateRectNative(IntPtr hWnd, ref NativeMethods.RECT rect, int erase);

		/// <summary>
		/// Returns nonzero when the window has an update region; rect receives its bounds.
		/// </summary>
		public static int GetUpdateRect(IntPtr hWnd, ref Rectangle rect, int erase)
		{
			// Without Win32, rect keeps the value passed in, and 0 reports that there is no update
			// region.
			if (!hasWin32)
				return 0;
			NativeMethods.RECT r = new NativeMethods.RECT();
			int result = GetUpdateRectNative(hWnd, ref r, erase);
			// The RECT edges become a Rectangle: left 10, top 20, right 110, bottom 70 gives X 10,
			// Y 20, Width 100, Height 50.
			rect = Rectangle.FromLTRB(r.left, r.top, r.right, r.bottom);
			return result;
		}

		/// <summary>
		/// No fallback here: the call always goes to user32, and each BeginPaint must be paired
		/// with an EndPaint that gets the same PAINTSTRUCT.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr BeginPaint(IntPtr hWnd, ref NativeMethods.PAINTSTRUCT ps);

		[DllImport("user32.dll")]
		public static extern bool EndPaint(IntPtr hWnd, ref NativeMethods.PAINTSTRUCT ps);

		[DllImport("user32.dll", EntryPoint = "GetDC")]
		private static extern IntPtr GetDCNative(IntPtr hWnd);

		/// <summary>
		/// Without user32 there is no device context: IntPtr.Zero.
		/// </summary>
		public static IntPtr GetDC(IntPtr hWnd)
		{
			return hasWin32 ? GetDCNative(hWnd) : IntPtr.Zero;
		}

		[DllImport("user32.dll", EntryPoint = "GetDCEx")]
		private static extern IntPtr GetDCExNative(IntPtr hWnd, IntPtr hrgnClip, int flags);

		public static IntPtr GetDCEx(IntPtr hWnd, IntPtr hrgnClip, int flags)
		{
			return hasWin32 ? GetDCExNative(hWnd, hrgnClip, flags) : IntPtr.Zero;
		}

		[DllImport("user32.dll", EntryPoint = "ReleaseDC")]
		private static extern int ReleaseDCNative(IntPtr hWnd, IntPtr hDC);

		public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			return hasWin32 ? ReleaseDCNative(hWnd, hDC) : 0;
		}

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessageNative(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
		{
			// Without Win32 the message is dropped and IntPtr.Zero stands in for the result.
			if (!hasWin32)
				return IntPtr.Zero;
			// The int arguments are widened to pointer-sized values to fit the native signature.
			return SendMessageNative(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
		}

		[DllImport("user32.dll", EntryPoint = "GetWindow")]
		private static extern IntPtr GetWindowNative(IntPtr hWnd, int cmd);

		/// <summary>
		/// Without user32 no window is found.
		/// </summary>
		public static IntPtr GetWindow(IntPtr hWnd, int cmd)
		{
			return hasWin32 ? GetWindowNative(hWnd, cmd) : IntPtr.Zero;
		}

		[DllImport("user32.dll", EntryPoint = "ShowWindow")]
		private static extern bool ShowWindowNative(IntPtr hWnd, int cmdShow);

		/// <summary>
		/// Without user32 the control is shown, hidden or minimized through WinForms.
		/// </summary>
		public static bool ShowWindow(IntPtr hWnd, int cmdShow)
		{
			if (hasWin32)
				return ShowWindowNative(hWnd, cmdShow);
			System.Windows.Forms.Control control = System.Windows.Forms.Control.FromHandle(hWnd);
			if (control == null)
				return false;
			// Win32's ShowWindow returns nonzero when the window was visible before the call, so
			// the fallback reads Visible before changing anything and returns that.
			bool wasVisible = control.Visible;
			// Only SW_HIDE hides; every other command, Restore (9) included, makes the control
			// visible, and only SW_MINIMIZE on a Form also minimizes it.
			if (cmdShow == NativeMethods.SW_HIDE)
				control.Visible = false;
			else
			{
				System.Windows.Forms.Form form = control as System.Windows.Forms.Form;
				if (cmdShow == NativeMethods.SW_MINIMIZE && form != null)
					form.WindowState = System.Windows.Forms.FormWindowState.Minimized;
				control.Visible = true;
			}
			return wasVisible;
		}

		public static bool ShowWindow(IntPtr hWnd, ShowWindowReason reason)
		{
			// The form is looked up only without Win32; on Win32 it stays null and the native
			// restore command does the un-minimizing.
			System.Windows.Forms.Form form = hasWin32 ? null : System.Windows.Forms.Control.FromHandle(hWnd) as System.Windows.Forms.Form;
			// The int overload never takes a form out of the minimized state, so Restore resets
			// WindowState here before the control is made visible.
			if (reason == ShowWindowReason.Restore && form != null && form.WindowState == System.Windows.Forms.FormWindowState.Minimized)
				form.WindowState = System.Windows.Forms.FormWindowState.Normal;
			return ShowWindow(hWnd, (int)reason);
		}

		[DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
		private static extern bool GetWindowPlacementNative(IntPtr hWnd, ref NativeMethods.WINDOWPLACEMENT placement);

		public static bool GetWindowPlacement(IntPtr hWnd, ref NativeMethods.WINDOWPLACEMENT placement)
		{
			// The && skips the native call without Win32, so false is returned and placement keeps
			// the value passed in.
			return hasWin32 && GetWindowPlacementNative(hWnd, ref placement);
		}

		[DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
		private static extern bool SetWindowPlacementNative(IntPtr hWnd, ref NativeMethods.WINDOWPLACEMENT placement);

		public static bool SetWindowPlacement(IntPtr hWnd, ref NativeMethods.WINDOWPLACEMENT placement)
		{
			return hasWin32 && SetWindowPlacementNative(hWnd, ref placement);
		}

		[DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
		private static extern IntPtr GetForegroundWindowNative();

		/// <summary>
		/// Without user32 the active form of the application answers.
		/// </summary>
		public static IntPtr GetForegroundWindow()
		{
			if (hasWin32)
				return GetForegroundWindowNative();
			// ActiveForm is null when no form of this application is active, which gives
			// IntPtr.Zero.
			System.Windows.Forms.Form form = System.Windows.Forms.Form.ActiveForm;
			return form != null ? form.Handle : IntPtr.Zero;
		}

		/// <summary>
		/// The control captured by the fallback SetCapture; ReleaseCapture takes no handle, so it
		/// uses this field to know whose Capture to clear, and a later SetCapture replaces it.
		/// </summary>
		private static System.Windows.Forms.Control captureControl;

		[DllImport("user32.dll", EntryPoint = "SetCapture")]
		private static extern IntPtr SetCaptureNative(IntPtr hWnd);

		/// <summary>
		/// Without user32 the control's Capture is set.
		/// </summary>
		public static IntPtr SetCapture(IntPtr hWnd)
		{
			if (hasWin32)
				return SetCaptureNative(hWnd);
			captureControl = System.Windows.Forms.Control.FromHandle(hWnd);
			if (captureControl != null)
				captureControl.Capture = true;
			// The fallback does not report which window held the capture before; it always returns
			// IntPtr.Zero.
			return IntPtr.Zero;
		}

		[DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
		private static extern bool ReleaseCaptureNative();

		public static bool ReleaseCapture()
		{
			if (hasWin32)
				return ReleaseCaptureNative();
			// False when nothing was captured through SetCapture or the capture was already
			// released.
			if (captureControl == null)
				return false;
			captureControl.Capture = false;
			captureControl = null;
			return true;
		}

		[DllImport("user32.dll", EntryPoint = "DestroyCaret")]
		private static extern bool DestroyCaretNative();

		public static bool DestroyCaret()
		{
			return hasWin32 && DestroyCaretNative();
		}

		[DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
		private static extern int IsWindowVisibleNative(IntPtr hWnd);

		/// <summary>
		/// Without user32 the control's own Visible state answers.
		/// </summary>
		public static int IsWindowVisible(IntPtr hWnd)
		{
			if (hasWin32)
				return IsWindowVisibleNative(hWnd);
			System.Windows.Forms.Control control = System.Windows.Forms.Control.FromHandle(hWnd);
			return control != null && control.Visible ? 1 : 0;
		}

		[DllImport("user32.dll", EntryPoint = "GetAncestor")]
		private static extern IntPtr GetAncestorNative(IntPtr hWnd, int flags);

		public static IntPtr GetAncestor(IntPtr hWnd, int flags)
		{
			if (hasWin32)
				return GetAncestorNative(hWnd, flags);
			System.Windows.Forms.Control control = System.Windows.Forms.Control.FromHandle(hWnd);
			// The flags are not consulted here; a control with no Parent gives IntPtr.Zero.
			return control != null && control.Parent != null ? control.Parent.Handle : IntPtr.Zero;
		}

		[DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
		private static extern IntPtr GetDesktopWindowNative();

		public static IntPtr GetDesktopWindow()
		{
			return hasWin32 ? GetDesktopWindowNative() : IntPtr.Zero;
		}

		[DllImport("user32.dll", EntryPoint = "GetKeyState")]
		private static extern short GetKeyStateNative(int virtualKey);

		/// <summary>
		/// The high bit (0x8000) is set while the key is down.
		/// </summary>
		public static ushort GetKeyState(int virtualKey)
		{
			// The cast keeps the bits: a pressed key's negative short, such as -128 (0xFF80),
			// becomes 65408 (0xFF80) with the high bit set, so callers test & 0x8000 the same way
			// on both paths.
			if (hasWin32)
				return (ushort)GetKeyStateNative(virtualKey);
			// Control.ModifierKeys covers only Shift, Control and Alt, so any other key reads as
			// up (0), and the toggle bit is never set on this path.
			System.Windows.Forms.Keys modifiers = System.Windows.Forms.Control.ModifierKeys;
			bool down = (virtualKey == VK_SHIFT && (modifiers & System.Windows.Forms.Keys.Shift) != 0) ||
				(virtualKey == VK_CONTROL && (modifiers & System.Windows.Forms.Keys.Control) != 0) ||
				(virtualKey == VK_MENU && (modifiers & System.Windows.Forms.Keys.Alt) != 0);
			return down ? (ushort)0x8000 : (ushort)0;
		}

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessageNative(IntPtr hWnd, int msg, int wParam, ref NativeMethods.COPYDATASTRUCT lParam);

		public static IntPtr SendMessage(IntPtr hWnd, int msg, uint wParam, uint lParam)
		{
			if (!hasWin32)
				return IntPtr.Zero;
			return SendMessageNative(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
		}

		public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref NativeMethods.COPYDATASTRUCT data)
		{
			// The struct goes by reference, so the receiver reads it during the synchronous send;
			// without Win32 nothing is sent.
			return hasWin32 ? SendMessageNative(hWnd, msg, wParam, ref data) : IntPtr.Zero;
		}

		[DllImport("user32.dll", EntryPoint = "PostMessage")]
		private static extern bool PostMessageNative(IntPtr hWnd, int msg, int wParam, int lParam);

		/// <summary>
		/// Without user32 the message is queued through BeginInvoke and handed to the control's
		/// WndProc.
		/// </summary>
		public static bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam)
		{
			if (hasWin32)
				return PostMessageNative(hWnd, msg, wParam, lParam);
			System.Windows.Forms.Control control = System.Windows.Forms.Control.FromHandle(hWnd);
			// BeginInvoke needs a created handle, so a control without one is reported as not
			// posted (false), as a failed PostMessage would be.
			if (control == null || !control.IsHandleCreated)
				return false;
			// BeginInvoke returns at once and runs the delegate later on the control's thread, so
			// the message is handled after the current one, as a posted message would be.
			control.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate
			{
				// The control can be disposed between posting and running; the message is then
				// dropped.
				if (control.IsDisposed)
					return;
				System.Windows.Forms.Message m = System.Windows.Forms.Message.Create(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
				// WndProc is protected, so it is reached through reflection, and the control
				// handles the message as if it had come from the queue.
				typeof(System.Windows.Forms.Control).GetMethod("WndProc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
					.Invoke(control, new object[] { m });
			});
			return true;
		}

		/// <summary>
		/// Public externs with no fallback; IsWindowUnicode tells whether the A or the W variants
		/// of GetMessage and DispatchMessage match a window.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool PeekMessage(ref NativeMethods.Message msg, int hWnd, int filterMin, int filterMax, int remove);

		[DllImport("user32.dll", CharSet = CharSet.Ansi)]
		public static extern bool GetMessageA(ref NativeMethods.Message msg, int hWnd, int filterMin, int filterMax);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern bool GetMessageW(ref NativeMethods.Message msg, int hWnd, int filterMin, int filterMax);

		[DllImport("user32.dll")]
		public static extern bool TranslateMessage(ref NativeMethods.Message msg);

		[DllImport("user32.dll", CharSet = CharSet.Ansi)]
		public static extern IntPtr DispatchMessageA(ref NativeMethods.Message msg);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr DispatchMessageW(ref NativeMethods.Message msg);

		[DllImport("user32.dll")]
		public static extern bool IsWindowUnicode(IntPtr hWnd);

		[DllImport("user32.dll", EntryPoint = "IsWindowEnabled")]
		private static extern bool IsWindowEnabledNative(IntPtr hWnd);

		/// <summary>
		/// Without user32 a control is enabled when it is, and a form also only while no other
		/// form is shown modally.
		/// </summary>
		public static bool IsWindowEnabled(IntPtr hWnd)
		{
			if (hasWin32)
				return IsWindowEnabledNative(hWnd);
			System.Windows.Forms.Control control = System.Windows.Forms.Control.FromHandle(hWnd);
			if (control == null || !control.Enabled)
				return false;
			// A form counts as disabled while another visible modal form is open, the way Win32
			// disables a dialog's owner; the modal form itself is skipped, so it stays enabled.
			if (control is System.Windows.Forms.Form)
				foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
					if (form != control && form.Modal && form.Visible)
						return false;
			return true;
		}

		[DllImport("user32.dll", EntryPoint = "GetFocus")]
		private static extern IntPtr GetFocusNative();

		/// <summary>
		/// Without user32 the innermost active control of the active form.
		/// </summary>
		public static IntPtr GetFocus()
		{
			if (hasWin32)
				return GetFocusNative();
			System.Windows.Forms.Control control = System.Windows.Forms.Form.ActiveForm;
			System.Windows.Forms.ContainerControl container = control as System.Windows.Forms.ContainerControl;
			// Follows ActiveControl through nested ContainerControls: a form whose ActiveControl
			// is a SplitContainer whose ActiveControl is a TextBox gives the TextBox.
			while (container != null && container.ActiveControl != null)
			{
				control = container.ActiveControl;
				container = control as System.Windows.Forms.ContainerControl;
			}
			// IsHandleCreated is checked so no handle is created just to report it; with no active
			// form the result is IntPtr.Zero.
			return control != null && control.IsHandleCreated ? control.Handle : IntPtr.Zero;
		}

		[DllImport("user32.dll", EntryPoint = "SetFocus")]
		private static extern IntPtr SetFocusNative(IntPtr hWnd);

		/// <summary>
		/// Without user32 the control of the handle takes the focus; returns the handle that had it.
		/// </summary>
		public static IntPtr SetFocus(IntPtr hWnd)
		{
			if (hasWin32)
				return SetFocusNative(hWnd);
			// Read before Focus, so the method returns the handle that had the focus before the
			// change, as Win32's SetFocus does.
			IntPtr previous = GetFocus();
			System.Windows.Forms.Control control = System.Windows.Forms.Control.FromHandle(hWnd);
			if (control != null)
				control.Focus();
			return previous;
		}

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll", EntryPoint = "SetParent")]
		private static extern IntPtr SetParentNative(IntPtr hWndChild, IntPtr hWndNewParent);

		/// <summary>
		/// Without user32 windows are not re-parented.
		/// </summary>
		public static IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
		{
			return hasWin32 ? SetParentNative(hWndChild, hWndNewParent) : IntPtr.Zero;
		}

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

		[DllImport("user32.dll", EntryPoint = "DestroyWindow")]
		private static extern bool DestroyWindowNative(IntPtr hWnd);

		public static bool DestroyWindow(IntPtr hWnd)
		{
			return hasWin32 && DestroyWindowNative(hWnd);
		}

		[DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
		private static extern IntPtr FindWindowWNative(string className, string windowName);

		/// <summary>
		/// Without user32 no native window is found.
		/// </summary>
		public static IntPtr FindWindowW(string className, string windowName)
		{
			return hasWin32 ? FindWindowWNative(className, windowName) : IntPtr.Zero;
		}

		[DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
		private static extern int GetSystemMetricsNative(int index);

		/// <summary>
		/// Without user32 the frame (32, 33) and edge (45, 46) sizes come from SystemInformation.
		/// </summary>
		public static int GetSystemMetrics(int index)
		{
			if (hasWin32)
				return GetSystemMetricsNative(index);
			switch (index)
			{
				case 32: return System.Windows.Forms.SystemInformation.FrameBorderSize.Width;
				case 33: return System.Windows.Forms.SystemInformation.FrameBorderSize.Height;
				case 45: return System.Windows.Forms.SystemInformation.Border3DSize.Width;
				case 46: return System.Windows.Forms.SystemInformation.Border3DSize.Height;
			}
			// Without Win32, every index other than those four returns 0.
			return 0;
		}

		[DllImport("user32.dll")]
		public static extern int GetCaretPos(out Point point);

		/// <summary>
		/// data is passed by reference to every callback call, so a callback can leave a result in
		/// it; a callback that returns false stops the enumeration.
		/// </summary>
		public delegate bool EnumWindowsCallback2(IntPtr hWnd, ref object data);

		[DllImport("user32.dll", EntryPoint = "EnumThreadWindows")]
		private static extern bool EnumThreadWindowsNative(int threadId, EnumWindowsCallback2 callback, ref object data);

		/// <summary>
		/// Without user32 the open forms are the thread's top-level windows; the callback stops
		/// the walk by returning false.
		/// </summary>
		public static bool EnumThreadWindows(int threadId, EnumWindowsCallback2 callback, ref object data)
		{
			if (hasWin32)
				return EnumThreadWindowsNative(threadId, callback, ref data);
			// OpenForms is copied first so that forms opened or closed by the callback do not
			// change the collection being walked; threadId is not used, so every open form of the
			// application is offered.
			System.Collections.Generic.List<System.Windows.Forms.Form> forms = new System.Collections.Generic.List<System.Windows.Forms.Form>();
			foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
				forms.Add(form);
			// Forms without a handle are skipped; a false from the callback ends the walk and the
			// method returns false.
			foreach (System.Windows.Forms.Form form in forms)
				if (form.IsHandleCreated && !callback(form.Handle, ref data))
					return false;
			return true;
		}

		/// <summary>
		/// pptDst and psize place and size the layered window, and hdcSrc with pprSrc gives its
		/// pixels; there is no fallback, so the call always reaches user32.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool UpdateLayeredWindow(IntPtr hWnd, IntPtr hdcDst, ref NativeMethods.POINT pptDst, ref NativeMethods.SIZE psize,
			IntPtr hdcSrc, ref NativeMethods.POINT pprSrc, int crKey, ref NativeMethods.BLENDFUNCTION pblend, NativeMethods.ULWValues flags);

		#endregion

		#region shell32 and kernel32

		[DllImport("shell32.dll", EntryPoint = "DragAcceptFiles")]
		private static extern void DragAcceptFilesNative(IntPtr hWnd, bool accept);

		/// <summary>
		/// Without shell32 no files are dropped on windows (WM_DROPFILES never comes).
		/// </summary>
		public static void DragAcceptFiles(IntPtr hWnd, bool accept)
		{
			if (hasWin32)
				DragAcceptFilesNative(hWnd, accept);
		}

		/// <summary>
		/// With index -1 returns the number of files dropped; with a null buffer, the length of the
		/// file name in characters.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		public static extern int DragQueryFileW(IntPtr hDrop, int index, byte[] buffer, int bufferSize);

		/// <summary>
		/// Frees the hDrop of a drop once DragQueryFileW has read the file names.
		/// </summary>
		[DllImport("shell32.dll")]
		public static extern void DragFinish(IntPtr hDrop);

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
		private static extern int GetCurrentThreadIdNative();

		public static int GetCurrentThreadId()
		{
			// ManagedThreadId is not an OS thread id, so it means something only when compared
			// with another value from this method.
			return hasWin32 ? GetCurrentThreadIdNative() : System.Threading.Thread.CurrentThread.ManagedThreadId;
		}

		[DllImport("kernel32.dll", EntryPoint = "AttachConsole")]
		private static extern bool AttachConsoleNative(int processId);

		/// <summary>
		/// Without kernel32 the process already writes to the terminal that started it.
		/// </summary>
		public static bool AttachConsole(int processId)
		{
			return hasWin32 ? AttachConsoleNative(processId) : true;
		}

		[DllImport("kernel32.dll")]
		public static extern bool AllocConsole();

		[DllImport("kernel32.dll", EntryPoint = "FreeConsole")]
		private static extern bool FreeConsoleNative();

		public static bool FreeConsole()
		{
			// Without Win32 there is no console to detach from, and true is returned.
			return hasWin32 ? FreeConsoleNative() : true;
		}

		#endregion

		#region gdi32

		/// <summary>
		/// Matches the native callback: returning 0 stops the enumeration, and any nonzero value
		/// asks for the next family.
		/// </summary>
		public delegate int FONTENUMPROC(ref NativeMethods.ENUMLOGFONT lpelf, IntPtr lpntm, int fontType, IntPtr lParam);

		[DllImport("gdi32.dll", CharSet = CharSet.Auto, EntryPoint = "EnumFontFamiliesEx")]
		private static extern int EnumFontFamiliesExNative(IntPtr hdc, ref NativeMethods.LogFont logFont, FONTENUMPROC callback, int lParam, int flags);

		/// <summary>
		/// Without gdi32 the installed families are listed through System.Drawing, each as fixed
		/// pitch when "iii" and "WWW" measure the same.
		/// </summary>
		public static int EnumFontFamiliesEx(IntPtr hdc, ref NativeMethods.LogFont logFont, FONTENUMPROC callback, int lParam, int flags)
		{
			if (hasWin32)
				return EnumFontFamiliesExNative(hdc, ref logFont, callback, lParam, flags);
			// A 1 by 1 bitmap exists only to give a Graphics for measuring text; hdc, logFont and
			// flags are not used on this path.
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bitmap))
				foreach (FontFamily family in FontFamily.Families)
				{
					// Families without a regular style are skipped, because new Font(family, 10)
					// asks for the regular style and throws for them.
					if (!family.IsStyleAvailable(FontStyle.Regular))
						continue;
					NativeMethods.ENUMLOGFONT elf = new NativeMethods.ENUMLOGFONT();
					elf.elfFullName = family.Name;
					// A monospaced family draws "iii" and "WWW" at the same width and gets
					// FIXED_PITCH (1); in a proportional family the widths differ and it gets
					// VARIABLE_PITCH (2).
					using (Font font = new Font(family, 10))
						elf.elfLogFont.lfPitchAndFamily = (byte)(g.MeasureString("iii", font).Width == g.MeasureString("WWW", font).Width
							? NativeMethods.PitchFlags.FIXED_PITCH : NativeMethods.PitchFlags.VARIABLE_PITCH);
					// lpntm is IntPtr.Zero and fontType is 0 here, so callbacks must not read text
					// metrics; a 0 from the callback stops the walk and is returned.
					if (callback(ref elf, IntPtr.Zero, 0, (IntPtr)lParam) == 0)
						return 0;
				}
			// 1 means every family with a regular style was offered to the callback.
			return 1;
		}

		// Without gdi32 the calls below make and draw nothing: handles are IntPtr.Zero, results 0
		// or false.

		[DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
		private static extern IntPtr CreateCompatibleDCNative(IntPtr hdc);

		public static IntPtr CreateCompatibleDC(IntPtr hdc)
		{
			return hasWin32 ? CreateCompatibleDCNative(hdc) : IntPtr.Zero;
		}

		[DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
		private static extern IntPtr CreateCompatibleBitmapNative(IntPtr hdc, int width, int height);

		public static IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height)
		{
			return hasWin32 ? CreateCompatibleBitmapNative(hdc, width, height) : IntPtr.Zero;
		}

		[DllImport("gdi32.dll", EntryPoint = "CreateBitmap")]
		private static extern IntPtr CreateBitmapNative(int width, int height, int planes, int bitsPerPixel, byte[] bits);

		public static IntPtr CreateBitmap(int width, int height, int planes, int bitsPerPixel, byte[] bits)
		{
			// bits holds the rows of the bitmap, each padded to a 16-bit boundary: with planes 1
			// and bitsPerPixel 1, an 8 by 8 pattern needs 8 rows of 2 bytes, 16 bytes in all.
			return hasWin32 ? CreateBitmapNative(width, height, planes, bitsPerPixel, bits) : IntPtr.Zero;
		}

		[DllImport("gdi32.dll", EntryPoint = "CreateBrushIndirect")]
		private static extern IntPtr CreateBrushIndirectNative(ref NativeMethods.LOGBRUSH brush);

		public static IntPtr CreateBrushIndirect(ref NativeMethods.LOGBRUSH brush)
		{
			// The brush returned is a GDI object that is freed with DeleteObject.
			return hasWin32 ? CreateBrushIndirectNative(ref brush) : IntPtr.Zero;
		}

		[DllImport("gdi32.dll", EntryPoint = "SelectObject")]
		private static extern IntPtr SelectObjectNative(IntPtr hdc, IntPtr obj);

		public static IntPtr SelectObject(IntPtr hdc, IntPtr obj)
		{
			// SelectObject returns the object that was selected before, which callers put back
			// before the DC is deleted.
			return hasWin32 ? SelectObjectNative(hdc, obj) : IntPtr.Zero;
		}

		[DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
		private static extern bool DeleteDCNative(IntPtr hdc);

		public static bool DeleteDC(IntPtr hdc)
		{
			return hasWin32 && DeleteDCNative(hdc);
		}

		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
		private static extern bool DeleteObjectNative(IntPtr obj);

		public static bool DeleteObject(IntPtr obj)
		{
			return hasWin32 && DeleteObjectNative(obj);
		}

		[DllImport("gdi32.dll", EntryPoint = "BitBlt")]
		private static extern bool BitBltNative(IntPtr hdc, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop);

		public static bool BitBlt(IntPtr hdc, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop)
		{
			// rop is a raster operation code such as PATINVERT; false means the copy failed, and
			// it is also the result without Win32.
			return hasWin32 && BitBltNative(hdc, x, y, width, height, hdcSrc, xSrc, ySrc, rop);
		}

		#endregion
	}
}
