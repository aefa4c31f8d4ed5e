/*
 * Provides the data behind the example form: a tree of named nodes that acts as hierarchy, outline
 * and folder source, a group of four boolean options, and two small data tables. Each SampleNode
 * adds itself to its parent's Children list, so the tree exists only through those lists.
 * SampleTree builds all nodes in its constructor and gives them consecutive line numbers, which
 * become their outline text spans. Folder lookups walk the Children lists by name, starting from
 * the root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using Devart.Shell;
using Devart.Shell.Utils;

namespace ControlsExample
{
	#region SampleNode
	/// <summary>
	/// A node of the sample tree: a folder of the hierarchy, an entry of the outline.
	/// </summary>
	internal class SampleNode : INode, IOutlineNode
	{
		/// <summary>
		/// Filled only by the constructors of child nodes. IconIndex, IsAlwaysLeaf, HasChildren and
		/// Nodes are all derived from it.
		/// </summary>
		public readonly List<SampleNode> Children = new List<SampleNode>();
		private readonly SampleTree tree;
		private readonly SampleNode parent;
		private readonly TextSpan span;
		private string text;

		public SampleNode(SampleTree tree, SampleNode parent, string text, int line)
		{
			this.tree = tree;
			this.parent = parent;
			this.text = text;
			span = new TextSpan(0, line, text.Length, line);
			if (parent != null)
				parent.Children.Add(this);
		}

		public string Text { get { return text; } }
		public string ToolTip { get { return text; } }
		/// <summary>
		/// The setter replaces the text that Text, ToolTip and the outline show.
		/// </summary>
		public string EditText { get { return text; } set { text = value; } }
		public bool CanEditText { get { return true; } }
		/// <summary>
		/// Nodes with children get 0 and leaves get 1. The outline's ImageIndex returns the same
		/// value, so Shop and the three first-level folders get 0 and the other six nodes get 1.
		/// </summary>
		public int IconIndex { get { return Children.Count > 0 ? 0 : 1; } }
		public int OverlayIndex { get { return 0; } }
		public Font Font { get { return null; } }
		public bool IsExpanded { get; set; }
		public bool IsAlwaysLeaf { get { return Children.Count == 0; } }
		public bool HasNestedHierarchy { get { return false; } }
		public IHierarchy NestedHierarchy { get { return null; } }
		public IHierarchy ParentHierarchy { get { return tree; } }
		public bool CanDeleteNode { get { return false; } }
		public bool ConfirmDeleteNode() { return false; }
		public bool OnDoubleClick() { return false; }
		public object NodeObject { get { return this; } }

		public int ImageIndex { get { return IconIndex; } }
		public TextSpan TextSpan { get { return span; } }
		public IOutlineNode Parent { get { return parent; } }
		public bool HasChildren { get { return Children.Count > 0; } }
		public IEnumerable Nodes { get { return Children; } }
		public VisibilityState Visibility { get { return VisibilityState.Visible; } }
	}
	#endregion

	#region SampleTree
	/// <summary>
	/// The sample folders of a small shop project: the hierarchy of HierarchyControl, the outline
	/// of TreeOutlineControl and the folders of FolderBrowserForm.
	/// </summary>
	internal class SampleTree : IHierarchy, IOutline, IFolderBrowserProvider
	{
		public readonly SampleNode Root;
		/// <summary>
		/// The constructor leaves this at the last node it creates, Yearly. Navigate replaces it.
		/// </summary>
		private SampleNode active;

		public SampleTree()
		{
			Root = new SampleNode(this, null, "Shop", 1);
			int line = 2;
			// Only the first name in each string is a level. The rest become siblings under it, so
			// Customers gets Orders and Addresses as its two children. Lines run from 2 for
			// Customers to 10 for Yearly.
			foreach (string folder in new[] { "Customers/Orders/Addresses", "Products/Categories/Prices", "Reports/Monthly/Yearly" })
			{
				string[] names = folder.Split('/');
				SampleNode node = new SampleNode(this, Root, names[0], line++);
				for (int i = 1; i < names.Length; i++)
					active = new SampleNode(this, node, names[i], line++);
			}
		}

		private List<SampleNode> ChildrenOf(SampleNode node)
		{
			// A null node means the top level, which holds Root alone. Otherwise the node's own
			// live list is returned.
			return node == null ? new List<SampleNode> { Root } : node.Children;
		}

		#region IHierarchy
		public IHierarchyWindow HierarchyWindow { get; set; }
		public bool IsRefreshing { get { return false; } }
		public int GetChildCount(INode parentNode) { return GetChildren(parentNode).Count; }
		/// <summary>
		/// Copies into a new ArrayList, so callers cannot change a node's Children. A parent that
		/// is not a SampleNode makes the cast throw. GetChildrenRecursive returns the same single
		/// level.
		/// </summary>
		public IList GetChildren(INode parentNode) { return new ArrayList(ChildrenOf((SampleNode)parentNode)); }
		public IList GetChildrenRecursive(INode parentNode) { return GetChildren(parentNode); }
		public INode ExpandPath(string path, bool select, bool expand) { return null; }
		public void StartRefresh(INode node) { }
		public void StopRefresh() { }
		public void DeleteNode(INode node) { }
		/// <summary>
		/// These accessors drop every handler, so controls are never told of node changes.
		/// </summary>
		public event EventHandler<NodeAddedEventArgs> NodeAdded { add { } remove { } }
		public event EventHandler<NodeAddedEventArgs> NodeMoved { add { } remove { } }
		public event EventHandler<NodeEventArgs> NodeChanged { add { } remove { } }
		public event EventHandler<NodeEventArgs> NodeDeleted { add { } remove { } }
		public event EventHandler<NodeEventArgs> NodeChildrenInvalidated { add { } remove { } }
		public event EventHandler<NodeEventArgs> NodeChildrenRemoved { add { } remove { } }
		public event EventHandler<NodeEventArgs> RefreshStarted { add { } remove { } }
		public event EventHandler Refreshed { add { } remove { } }
		public event EventHandler<HierarchyAsyncErrorEventArgs> AsyncError { add { } remove { } }
		#endregion

		#region IOutline
		IOutlineNode IOutline.Root { get { return Root; } }
		public IOutlineNode ActiveNode { get { return active; } }
		/// <summary>
		/// Any node that is not a SampleNode makes the cast throw, and a null node clears the
		/// active node. The result is true in every other case.
		/// </summary>
		public bool Navigate(IOutlineNode node) { active = (SampleNode)node; return true; }
		public void Synchronize(IOutlineNode node) { }
		public event OutlineChangedEventHandler OutlineChanged { add { } remove { } }
		public event OutlineChangingEventHandler OutlineChanging { add { } remove { } }
		#endregion

		#region IFolderBrowserProvider
		/// <summary>
		/// The folder the dialog opens at, in the file system's separators as it expects.
		/// </summary>
		public string Directory { get { return "Shop" + System.IO.Path.DirectorySeparatorChar + "Products"; } }

		/// <summary>
		/// The names under the path, whose names are separated by backslashes as the tree's full paths.
		/// </summary>
		public List<string> GetDirectories(string path)
		{
			// The search starts from the top level, which is [Shop]. "Shop\Products" leads through
			// Shop to Products and returns Categories and Prices. A null path returns ["Shop"]. A
			// name that does not match, including the single empty name of an empty path, empties
			// the level for the rest of the path.
			List<SampleNode> level = ChildrenOf(null);
			if (path != null)
				foreach (string name in path.Split('\\'))
				{
					SampleNode node = level.Find(delegate(SampleNode child) { return child.Text == name; });
					level = node == null ? new List<SampleNode>() : node.Children;
				}
			return level.ConvertAll(delegate(SampleNode node) { return node.Text; });
		}

		/// <summary>
		/// Paths are returned unchanged.
		/// </summary>
		public string FormatSelectedPath(string path) { return path; }
		public void Cancel() { }
		#endregion
	}
	#endregion

	#region SampleOptions
	/// <summary>
	/// The options OptionsEditGrid edits.
	/// </summary>
	[CategoryInfo("Editing", "Editing", Description = "How documents are edited")]
	[CategoryInfo("Saving", "Saving")]
	internal class SampleOptions : SimpleOptionGroup
	{
		public SampleOptions()
		{
			// These keys must match the ones the properties pass to GetValue. Each property casts
			// the value to bool, so a non-bool value here would throw when read.
			AddOption("WordWrap", true);
			AddOption("ShowLineNumbers", false);
			AddOption("AutoSave", true);
			AddOption("MakeBackups", false);
		}

		/// <summary>
		/// The category names must match the two CategoryInfo attributes on the class.
		/// </summary>
		[Category("Editing"), DisplayName("Wrap long lines"), Description("Long lines wrap at the window's edge.")]
		public bool WordWrap { get { return (bool)GetValue("WordWrap"); } }

		[Category("Editing"), DisplayName("Show line numbers")]
		public bool ShowLineNumbers { get { return (bool)GetValue("ShowLineNumbers"); } }

		[Category("Saving"), DisplayName("Save before building")]
		public bool AutoSave { get { return (bool)GetValue("AutoSave"); } }

		[Category("Saving"), DisplayName("Keep a backup copy")]
		public bool MakeBackups { get { return (bool)GetValue("MakeBackups"); } }
	}
	#endregion

	#region SampleTables
	internal static class SampleTables
	{
		/// <summary>
		/// Products: name, category, price and whether they are in stock.
		/// </summary>
		public static DataTable Products()
		{
			DataTable table = new DataTable("Products");
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Category", typeof(string));
			table.Columns.Add("Price", typeof(decimal));
			table.Columns.Add("InStock", typeof(bool));
			// Banana and Bandana both contain "ban", the search text the Grids page starts with.
			table.Rows.Add("Apple", "Fruit", 1.20m, true);
			table.Rows.Add("Banana", "Fruit", 0.80m, true);
			table.Rows.Add("Carrot", "Vegetable", 0.50m, false);
			table.Rows.Add("Bread", "Bakery", 2.40m, true);
			table.Rows.Add("Bandana", "Clothing", 6.00m, false);
			table.Rows.Add("Cheese", "Dairy", 4.10m, true);
			return table;
		}

		/// <summary>
		/// Tasks grouped by list, with a Done check box.
		/// </summary>
		public static DataTable Tasks()
		{
			DataTable table = new DataTable("Tasks");
			// Done comes first and is bool, which the Grids page's check editor and check columns
			// need. The List values form three groups: Design, Code and Ship.
			table.Columns.Add("Done", typeof(bool));
			table.Columns.Add("Task", typeof(string));
			table.Columns.Add("List", typeof(string));
			table.Rows.Add(true, "Write the spec", "Design");
			table.Rows.Add(false, "Review the spec", "Design");
			table.Rows.Add(true, "Build the grid", "Code");
			table.Rows.Add(true, "Build the tree", "Code");
			table.Rows.Add(false, "Release", "Ship");
			return table;
		}
	}
	#endregion
}
