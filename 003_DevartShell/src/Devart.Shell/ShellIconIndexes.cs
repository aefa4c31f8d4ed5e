namespace Devart.Shell
{
	/// <summary>
	/// Image ids of the shell's standard commands in the image repository; Nothing is no image.
	/// </summary>
	public enum ShellIconIndexes
	{
		Nothing = -1,
		NewFile = 0,
		OpenFile,
		SaveFile,
		SaveAll,
		PageSetup,
		Print,
		Cut,
		Copy,
		Paste,
		Delete,
		Undo,
		Redo,
		Find,
		ReplaceText,
		FindInFiles,
		ReplaceInFiles,
		FindResults,
		NewFolder,
		Refresh,
		StopRefresh,
		NavigateBackward,
		NavigateForward,
		StartPage,
		DocumentOutline,
		Output,
		ErrorList,
		PropertyBrowser,
		Options,
		Help,
		WindowGroupLeftRight,
		WindowGroupUpDown,
		Close_all
	}
}
