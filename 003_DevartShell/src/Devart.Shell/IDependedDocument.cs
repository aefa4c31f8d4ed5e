namespace Devart.Shell
{
	/// <summary>
	/// A document shown inside another one (such as a designer's code view): undo and redo apply
	/// while the parent document's window is active.
	/// </summary>
	public interface IDependedDocument
	{
		IDocument ParentDocument { get; }
	}
}

// Shell.cs and MainForm.cs name this namespace in their usings; IDependedDocument, which they use,
// sits in Devart.Shell, where StudioShell, FindResultsControl and StudioWindowService find it.
namespace Devart.Shell.Designer { }
