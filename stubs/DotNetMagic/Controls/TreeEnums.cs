// Stand-in for Crownwood.DotNetMagic.Controls tree enums (outside library not available): check states and styles, selection mode, double-click action, border.
namespace Crownwood.DotNetMagic.Controls
{
	public enum CheckState
	{
		Unchecked,
		Checked,
		Mixed
	}

	/// <summary>
	/// Check boxes for the whole tree: used by nodes whose own NodeCheckStates is Unchecked.
	/// </summary>
	public enum CheckStates
	{
		None,
		ThreeStateCheck
	}

	/// <summary>
	/// Check box of one node. Unchecked takes the tree's CheckStates; Normal and UncheckedCheck
	/// show a two-state box, ThreeStateCheck a box that clicks through Checked and Mixed.
	/// </summary>
	public enum NodeCheckStates
	{
		Unchecked,
		None,
		Normal,
		UncheckedCheck,
		ThreeStateCheck
	}

	public enum SelectMode
	{
		Single,
		Explorer
	}

	public enum ClickExpandAction
	{
		None,
		Toggle
	}

	public enum TreeBorderStyle
	{
		None,
		Theme
	}
}
