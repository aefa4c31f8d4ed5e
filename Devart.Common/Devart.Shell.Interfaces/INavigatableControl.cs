namespace Devart.Shell.Interfaces
{
	/// <summary>
	/// A control with records that a navigator steps through.
	/// </summary>
	public interface INavigatableControl
	{
		int RecordCount { get; }
		/// <summary>
		/// Zero-based position of the current record.
		/// </summary>
		int Position { get; }
	}
}
