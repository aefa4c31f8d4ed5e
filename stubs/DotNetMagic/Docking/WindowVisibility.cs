// Stand-in for the docking library's build that the code was written against: its Content carries the
// shell's own WindowVisibility type (Content.Visibility, the same type as IToolWindow.Visibility), so the
// type lives in this assembly, under the shell's namespace, where Devart.Common and Devart.Shell see it.
namespace Devart.Shell
{
	/// <summary>
	/// How a tool window is shown: Visible in an active UI context, Invisible when shown but in no
	/// active context, Hidden when not shown, ForceMinimize to keep it collapsed, Disable to leave it out.
	/// </summary>
	public enum WindowVisibility
	{
		Visible,
		Invisible,
		Hidden,
		ForceMinimize,
		Disable
	}
}
