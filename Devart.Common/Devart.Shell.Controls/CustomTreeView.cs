using Crownwood.DotNetMagic.Controls;
using Devart.Shell.Utils;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// The shell's tree: the DotNetMagic tree in the shell's font.
	/// </summary>
	public class CustomTreeView : TreeControl
	{
		public CustomTreeView()
		{
			Font = WinUtils.FontTahoma;
		}

		/// <summary>
		/// Called after nodes were removed in bulk: a tree left empty forgets its focused and
		/// selected nodes. With refresh the tree is repainted at once.
		/// </summary>
		protected void NodeContentCleared(bool refresh)
		{
			if (Nodes.Count == 0)
			{
				FocusNode = null;
				ClearSelection();
			}
			if (refresh)
				Refresh();
			else
				Invalidate();
		}
	}
}
