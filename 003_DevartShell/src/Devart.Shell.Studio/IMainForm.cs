using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// The Studio main window as the shell's parts see it: its bar manager, the controls the
	/// docking windows live in, and its caption.
	/// </summary>
	[Guid("E99133ED-BC79-5FEE-A699-EC1B83B2EEAF")]
	public interface IMainForm : IWin32Window
	{
		/// <summary>
		/// The DevExpress BarManager of the main menu, toolbars and status bar.
		/// </summary>
		object BarManager { get; }
		/// <summary>
		/// The control the docking manager docks the tool windows in.
		/// </summary>
		ContainerControl DockingContainer { get; }
		/// <summary>
		/// The control inside the docked windows that holds the document area.
		/// </summary>
		Control DockingInnerControl { get; }
		/// <summary>
		/// The control outside the docked windows (the bars' side).
		/// </summary>
		Control DockingOuterControl { get; }
		ToolTip ToolTip { get; }
		bool IsHandleCreated { get; }
		bool IsDisposed { get; }
		bool Visible { get; }
		FormWindowState WindowState { get; }
		/// <summary>
		/// Rebuilds the caption from the project, the debug state and the active window.
		/// </summary>
		void UpdateCaption();
		void Activate();
	}
}
