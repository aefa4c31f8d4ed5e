using System;
using System.Drawing;

namespace Devart.Shell
{
	/// <summary>
	/// How a toolbar came to be shown or not: Hidden bars follow the active UI contexts, Closed
	/// bars were closed by the user.
	/// </summary>
	public enum Visibility
	{
		Visible,
		Hidden,
		Closed
	}

	/// <summary>
	/// A menu, toolbar or popup menu of the shell, as ICommandBarService hands it out.
	/// </summary>
	public interface ICommandBar
	{
		string Name { get; }
		string DisplayName { get; }
		CommandBarType Type { get; }
		bool Visible { get; set; }
		Visibility Visibility { get; set; }
		/// <summary>
		/// Places the command on the bar; controls are ordered by position.
		/// </summary>
		void AddControl(ICommand command, CommandBarControlType type, int position);
		/// <summary>
		/// Shows a popup bar at a screen point; its commands go to the target first (null for none).
		/// </summary>
		void ShowPopup(Point position, ICommandTarget target);
	}
}
