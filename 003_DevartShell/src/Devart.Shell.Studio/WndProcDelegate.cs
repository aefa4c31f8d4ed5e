using System.Windows.Forms;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// A hook on the main form's window procedure; returning true consumes the message.
	/// </summary>
	internal delegate bool WndProcDelegate(ref Message m);
}
