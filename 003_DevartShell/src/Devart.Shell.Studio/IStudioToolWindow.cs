namespace Devart.Shell.Studio
{
	/// <summary>
	/// A Studio tool window: the docking content's unique name is what layouts know it by.
	/// </summary>
	public interface IStudioToolWindow : IToolWindow
	{
		string UniqueName { get; }
	}
}
