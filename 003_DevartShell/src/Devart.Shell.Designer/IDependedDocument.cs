namespace Devart.Shell.Designer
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
