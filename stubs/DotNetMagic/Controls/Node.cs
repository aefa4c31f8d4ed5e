// Stand-in for Crownwood.DotNetMagic.Controls.Node, NodeCollection and SelectedNodeCollection (outside library not available): the tree's node model, kept apart from the display so it works without a handle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Crownwood.DotNetMagic.Controls
{
	public class Node : IDisposable
	{
		private const string PathSeparator = "\\";
		private readonly NodeCollection nodes;
		private string text = string.Empty;
		private string tooltip = string.Empty;
		private Font nodeFont;
		private Image image;
		private Image selectedImage;
		private int imageIndex = -1;
		private int selectedImageIndex = -1;
		private bool expanded;
		private bool visible = true;
		private CheckState checkState = CheckState.Unchecked;
		private NodeCheckStates checkStates = NodeCheckStates.Unchecked;

		internal NodeCollection Owner;
		internal Rectangle NodeBounds;

		public Node()
		{
			nodes = new NodeCollection(this);
		}

		public Node(string text) : this()
		{
			Text = text;
		}

		#region Content

		public string Text
		{
			get { return text; }
			set
			{
				text = value ?? string.Empty;
				Changed();
			}
		}

		public object Tag { get; set; }

		public string Tooltip
		{
			get { return tooltip; }
			set { tooltip = value ?? string.Empty; }
		}

		public Font NodeFont
		{
			get { return nodeFont; }
			set
			{
				nodeFont = value;
				Changed();
			}
		}

		public Image Image
		{
			get { return image; }
			set
			{
				image = value;
				Changed();
			}
		}

		public Image SelectedImage
		{
			get { return selectedImage; }
			set
			{
				selectedImage = value;
				Changed();
			}
		}

		/// <summary>
		/// Index into the tree's ImageList; -1 (the default) shows no list image.
		/// </summary>
		public int ImageIndex
		{
			get { return imageIndex; }
			set
			{
				imageIndex = value;
				Changed();
			}
		}

		public int SelectedImageIndex
		{
			get { return selectedImageIndex; }
			set
			{
				selectedImageIndex = value;
				Changed();
			}
		}

		public void ResetImage()
		{
			image = null;
			imageIndex = -1;
			Changed();
		}

		public void ResetSelectedImage()
		{
			selectedImage = null;
			selectedImageIndex = -1;
			Changed();
		}

		#endregion

		#region Position

		public NodeCollection Nodes
		{
			get { return nodes; }
		}

		public Node Parent
		{
			get { return Owner == null ? null : Owner.ParentNode; }
		}

		/// <summary>
		/// The collection holding this node: the parent's Nodes, or the tree's Nodes for a root.
		/// </summary>
		public NodeCollection ParentNodes
		{
			get { return Owner; }
		}

		public TreeControl TreeControl
		{
			get { return Owner == null ? null : Owner.TreeControl; }
		}

		/// <summary>
		/// The tree control showing the node; null once the node left the tree.
		/// </summary>
		public object VC
		{
			get { return TreeControl; }
		}

		public int Index
		{
			get { return Owner == null ? -1 : Owner.IndexOf(this); }
		}

		public Node NextNode
		{
			get
			{
				int index = Index;
				return index >= 0 && index + 1 < Owner.Count ? Owner[index + 1] : null;
			}
		}

		public Node PreviousNode
		{
			get
			{
				int index = Index;
				return index > 0 ? Owner[index - 1] : null;
			}
		}

		public Node NextDisplayedNode
		{
			get
			{
				TreeControl tree = TreeControl;
				return tree == null ? null : tree.DisplayedNeighbour(this, 1);
			}
		}

		public Node PreviousDisplayedNode
		{
			get
			{
				TreeControl tree = TreeControl;
				return tree == null ? null : tree.DisplayedNeighbour(this, -1);
			}
		}

		/// <summary>
		/// Texts from the root down, joined by a backslash.
		/// </summary>
		public string FullPath
		{
			get
			{
				Node parent = Parent;
				if (parent == null)
					return text;
				string path = parent.FullPath;
				return path.EndsWith(PathSeparator) ? path + text : path + PathSeparator + text;
			}
		}

		/// <summary>
		/// The node's row in tree coordinates (unscrolled); empty while not displayed.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				TreeControl tree = TreeControl;
				if (tree == null)
					return Rectangle.Empty;
				tree.EnsureLayout();
				return NodeBounds;
			}
		}

		public bool Visible
		{
			get { return visible; }
			set
			{
				if (visible == value)
					return;
				visible = value;
				StructureChanged();
			}
		}

		#endregion

		#region Expand

		public bool IsExpanded
		{
			get { return expanded; }
		}

		public bool Expanded
		{
			get { return expanded; }
			set
			{
				if (value)
					Expand();
				else
					Collapse();
			}
		}

		/// <summary>
		/// Raises BeforeExpand, which may cancel, then AfterExpand. A handler of BeforeExpand may
		/// expand the node itself; AfterExpand is then not raised twice.
		/// </summary>
		public void Expand()
		{
			if (expanded)
				return;
			TreeControl tree = TreeControl;
			if (tree != null && !tree.OnBeforeExpand(this))
				return;
			if (expanded)
				return;
			expanded = true;
			StructureChanged();
			if (tree != null)
				tree.OnAfterExpand(this);
		}

		public void Collapse()
		{
			if (!expanded)
				return;
			TreeControl tree = TreeControl;
			expanded = false;
			StructureChanged();
			if (tree != null)
				tree.OnAfterCollapse(this);
		}

		public void Toggle()
		{
			if (expanded)
				Collapse();
			else
				Expand();
		}

		#endregion

		#region Check

		/// <summary>
		/// Setting raises BeforeCheck, which may cancel, then AfterCheck.
		/// </summary>
		public CheckState CheckState
		{
			get { return checkState; }
			set
			{
				if (checkState == value)
					return;
				TreeControl tree = TreeControl;
				if (tree != null && !tree.OnBeforeCheck(this))
					return;
				checkState = value;
				Changed();
				if (tree != null)
					tree.OnAfterCheck(this);
			}
		}

		public bool Checked
		{
			get { return checkState == CheckState.Checked; }
			set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
		}

		public NodeCheckStates CheckStates
		{
			get { return checkStates; }
			set
			{
				checkStates = value;
				StructureChanged();
			}
		}

		#endregion

		#region Selection and editing

		public bool IsSelected
		{
			get
			{
				TreeControl tree = TreeControl;
				return tree != null && tree.SelectedNodes.Contains(this);
			}
		}

		public void Select()
		{
			TreeControl tree = TreeControl;
			if (tree != null)
				tree.SelectNode(this);
		}

		public void BeginEdit()
		{
			TreeControl tree = TreeControl;
			if (tree != null)
				tree.BeginEditNode(this);
		}

		public void Remove()
		{
			if (Owner != null)
				Owner.Remove(this);
		}

		public void Dispose()
		{
			Remove();
		}

		#endregion

		private void Changed()
		{
			TreeControl tree = TreeControl;
			if (tree != null)
				tree.NodeChanged(this);
		}

		private void StructureChanged()
		{
			TreeControl tree = TreeControl;
			if (tree != null)
				tree.StructureChanged();
		}
	}

	/// <summary>
	/// Child nodes of a node, or the root nodes of a tree.
	/// </summary>
	public class NodeCollection : IList
	{
		private readonly List<Node> list = new List<Node>();
		private readonly Node parentNode;
		private readonly TreeControl tree;

		internal NodeCollection(Node parentNode)
		{
			this.parentNode = parentNode;
		}

		internal NodeCollection(TreeControl tree)
		{
			this.tree = tree;
		}

		public Node ParentNode
		{
			get { return parentNode; }
		}

		internal TreeControl TreeControl
		{
			get { return tree ?? (parentNode == null ? null : parentNode.TreeControl); }
		}

		public int Count
		{
			get { return list.Count; }
		}

		public Node this[int index]
		{
			get { return list[index]; }
		}

		public Node Add(Node node)
		{
			Insert(list.Count, node);
			return node;
		}

		/// <summary>
		/// A node that belongs to another collection is taken out of it first.
		/// </summary>
		public void Insert(int index, Node node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (node.Owner != null)
				node.Owner.Remove(node);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), node);
			node.Owner = this;
			TreeControl owner = TreeControl;
			if (owner != null)
				owner.StructureChanged();
		}

		public void Remove(Node node)
		{
			int index = list.IndexOf(node);
			if (index >= 0)
				RemoveAt(index);
		}

		/// <summary>
		/// The node and its descendants leave the tree's selection without selection events.
		/// </summary>
		public void RemoveAt(int index)
		{
			Node node = list[index];
			TreeControl owner = TreeControl;
			if (owner != null)
				owner.NodeRemoving(node);
			list.RemoveAt(index);
			node.Owner = null;
			if (owner != null)
				owner.StructureChanged();
		}

		public void Clear()
		{
			TreeControl owner = TreeControl;
			if (owner != null)
				owner.BeginUpdate();
			try
			{
				while (list.Count > 0)
					RemoveAt(list.Count - 1);
			}
			finally
			{
				if (owner != null)
					owner.EndUpdate();
			}
		}

		public int IndexOf(Node node)
		{
			return list.IndexOf(node);
		}

		public bool Contains(Node node)
		{
			return list.Contains(node);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		#region IList

		object IList.this[int index]
		{
			get { return list[index]; }
			set { throw new NotSupportedException(); }
		}

		int IList.Add(object value)
		{
			Add((Node)value);
			return list.Count - 1;
		}

		bool IList.Contains(object value)
		{
			return list.Contains(value as Node);
		}

		int IList.IndexOf(object value)
		{
			return list.IndexOf(value as Node);
		}

		void IList.Insert(int index, object value)
		{
			Insert(index, (Node)value);
		}

		void IList.Remove(object value)
		{
			Remove(value as Node);
		}

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		bool IList.IsReadOnly
		{
			get { return false; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)list).CopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return list; }
		}

		#endregion
	}

	/// <summary>
	/// The selected nodes of a tree in the order they were selected.
	/// </summary>
	public class SelectedNodeCollection : IEnumerable
	{
		private readonly List<Node> list = new List<Node>();

		internal SelectedNodeCollection()
		{
		}

		public int Count
		{
			get { return list.Count; }
		}

		public Node this[int index]
		{
			get { return list[index]; }
		}

		public bool Contains(Node node)
		{
			return list.Contains(node);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		internal void Add(Node node)
		{
			if (!list.Contains(node))
				list.Add(node);
		}

		internal bool Remove(Node node)
		{
			return list.Remove(node);
		}

		internal void Clear()
		{
			list.Clear();
		}
	}
}
