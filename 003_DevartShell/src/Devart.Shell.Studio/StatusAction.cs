using System;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// A change to the status bar, queued to the UI thread with its arguments.
	/// </summary>
	internal enum StatusAction
	{
		SetText,
		SetLineColumnChar,
		Animation,
		Progress,
		Clear
	}

	internal delegate void StatusBarActionDelegate(StatusAction action, params object[] args);
}
