using Devart.Shell.Editor;

namespace Devart.Shell.TextEditor
{
	/// <summary>
	/// Implementation of INavigationService; no member is called yet.
	/// </summary>
	internal class NavigationService : INavigationService
	{
	}

	/// <summary>
	/// Implementation of IAsyncOperationService; no member is called yet.
	/// </summary>
	internal class AsyncOperationService : IAsyncOperationService
	{
	}
}
