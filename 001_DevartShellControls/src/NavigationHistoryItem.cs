namespace Devart.Shell.Controls
{
	/// <summary>
	/// An entry of the navigation history: a path and the hierarchy it points to.
	/// </summary>
	internal struct NavigationHistoryItem
	{
		/// <summary>
		/// Empty has an empty path, while default(NavigationHistoryItem) has a null one, so the two
		/// differ.
		/// </summary>
		public static readonly NavigationHistoryItem Empty;

		public string path;
		public IHierarchy hierarchy;

		static NavigationHistoryItem()
		{
			Empty = new NavigationHistoryItem(string.Empty, null);
		}

		public NavigationHistoryItem(string path, IHierarchy hierarchy)
		{
			this.path = path;
			this.hierarchy = hierarchy;
		}
	}
}
