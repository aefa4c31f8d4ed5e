namespace Devart.Shell.Studio
{
	/// <summary>
	/// The Studio's window service: its docking manager, its windows by index, and the layout
	/// operations (tabbed tool windows are turned into docked ones while a layout is saved or
	/// loaded, and back afterwards).
	/// </summary>
	public interface IStudioWindowService : IWindowService
	{
		/// <summary>
		/// The DotNetMagic DockingManager of the tool windows.
		/// </summary>
		object DockingManager { get; }
		int Count { get; }
		IWindow this[int index] { get; }
		new IWindow ActiveWindow { get; set; }
		/// <summary>
		/// Starts a layout change; calls nest and each needs its EndLayout.
		/// </summary>
		void BeginLayout();
		void EndLayout();
		/// <summary>
		/// Hides the tool windows tabbed in the document area and forgets that they were tabbed.
		/// </summary>
		void RemoveTabbedWindows();
		/// <summary>
		/// Puts the windows recorded as tabbed back into the document area.
		/// </summary>
		void RestoreTabbedWindows();
		/// <summary>
		/// Closes the windows that are not to be saved and records the tabbed ones, before the
		/// layout is written.
		/// </summary>
		void PrepareToSave();
	}
}
