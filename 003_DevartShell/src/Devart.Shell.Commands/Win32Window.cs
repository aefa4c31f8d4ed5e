using System;
using System.Windows.Forms;

namespace Devart.Shell.Commands
{
	/// <summary>
	/// A window known only by its handle, for owners of dialogs and ServiceManager.MainWindow.
	/// </summary>
	public class Win32Window : IWin32Window
	{
		private IntPtr handle;

		public Win32Window(IntPtr handle)
		{
			this.handle = handle;
		}

		public IntPtr Handle
		{
			get { return handle; }
		}
	}
}
