namespace Devart.Shell.Controls
{
	/// <summary>
	/// The shell's visual styles, from the plainest. Code compares styles by this order: IDE and
	/// all after it draw without borders, Office2007Silver and all after it are skinned.
	/// </summary>
	public enum VisualStyle
	{
		/// <summary>Plain GDI drawing.</summary>
		GDI,
		Standard,
		Light,
		WinXP,
		VS2003_Standard,
		VS2003_Dark,
		VS2005_Dark,
		VS2008_Standard,
		/// <summary>The Office 2003 look, offered as the old style.</summary>
		IDE,
		Style2003 = IDE,
		/// <summary>The Visual Studio 2005 look.</summary>
		IDE2005,
		VS2005 = IDE2005,
		/// <summary>The silver skin, shown in the menu as Silver.</summary>
		Office2007Silver,
		Office2007 = Office2007Silver,
		Whidbey = Office2007Silver,
		Office2007Blue,
		Blue = Office2007Blue,
		Office2007Black,
		Black = Office2007Black,
		Seven,
		WindowsSeven = Seven,
		Red,
		Fluentui
	}

	/// <summary>
	/// How a hierarchy control treats check boxes.
	/// </summary>
	public enum NodeCheckMode
	{
		/// <summary>No check boxes.</summary>
		None,
		/// <summary>Checking a node loads its whole subtree and checks all of it.</summary>
		CheckAll,
		/// <summary>Checking a node checks only the nodes loaded in the tree.</summary>
		VisibleState
	}

	/// <summary>
	/// How the shell's list box scrolls.
	/// </summary>
	public enum ScrollMode
	{
		ByPixel,
		/// <summary>One scroll step is one item and the list shows whole items only.</summary>
		ByItem
	}

	/// <summary>
	/// A change of a hierarchy held back while the tree is busy, replayed by name.
	/// </summary>
	internal class InternalOperation
	{
		private readonly string name;
		private readonly System.EventArgs args;

		public InternalOperation(string name, System.EventArgs args)
		{
			this.name = name;
			this.args = args;
		}

		public string Name
		{
			get { return name; }
		}

		public System.EventArgs Args
		{
			get { return args; }
		}
	}
}
