namespace Devart.Shell
{
	/// <summary>
	/// The arrangement of the tool windows: the default one, the one kept while debugging, and the
	/// one with the tool windows tabbed in the document area.
	/// </summary>
	public enum WindowsLayout
	{
		Default,
		Debug,
		Tabbed
	}
}
