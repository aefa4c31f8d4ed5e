/*
 * Tests how HierarchyControl loads a tree lazily, using a small in-memory Tree of Item nodes:
 * roots A and B, with A holding A1 and A2. The control asks for a node's children through
 * GetChildren only when that node first expands, and it shows a placeholder child until then. Tree
 * records each parent it is asked for in Asked, so the tests can count the reads. Tree also raises
 * NodeAdded and NodeDeleted on demand. This lets the tests check how the control handles additions
 * under loaded and unloaded parents, deletion of the selected node, a failing read, and a leaf
 * that carries a nested hierarchy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Devart.Shell;
using Devart.Shell.Controls;
using Xunit;

namespace Program.Tests.Controls
{
	[Collection("Controls.Services")]
	public class HierarchyControlTests : IDisposable
	{
		/// <summary>
		/// The tree is fresh for each test and is filled in the constructor before the control
		/// receives it.
		/// </summary>
		private readonly Tree tree = new Tree();
		private readonly HierarchyControl control = new HierarchyControl();
		private readonly Item a;
		private readonly Item b;

		public HierarchyControlTests()
		{
			ControlsHost.Register();
			a = tree.Add(null, "A");
			b = tree.Add(null, "B");
			tree.Add(a, "A1");
			tree.Add(a, "A2");
			control.CreateControl();
		}

		public void Dispose()
		{
			control.Dispose();
		}

		[Fact]
		public void ChildrenLoadOnlyWhenTheirNodeExpands()
		{
			control.AddHierarchy(tree);

			Assert.Equal(2, control.Nodes.Count);
			// Adding the hierarchy reads only the roots, which are asked for with a null parent.
			Assert.Equal(new object[] { null }, tree.Asked.ToArray());
			// A's children are not read yet: it shows a placeholder to expand.
			Assert.Equal(1, control.Nodes[0].Nodes.Count);
			// The placeholder has no Tag, while a loaded node's Tag is its Item.
			Assert.Null(control.Nodes[0].Nodes[0].Tag);

			control.ExpandNode(a);

			Assert.Equal(new object[] { null, a }, tree.Asked.ToArray());
			Assert.True(control.IsNodeExpanded(a));
			Assert.Equal(2, control.Nodes[0].Nodes.Count);
			Assert.Same(a.Children[1], control.Nodes[0].Nodes[1].Tag);
			// The path joins the node texts from the root down, separated by the \x1 character:
			// "A", then "A2".
			Assert.Equal("A\x1" + "A2", control.GetNodePath(a.Children[1]));

			// A second expand reads nothing again.
			control.CollapseNode(a);
			control.ExpandNode(a);
			// A count of 2 means Asked still holds only null and a.
			Assert.Equal(2, tree.Asked.Count);
		}

		[Fact]
		public void ANodeWithoutChildrenLosesItsPlaceholder()
		{
			control.AddHierarchy(tree);

			control.ExpandNode(b);

			// B has no children, so the read returns an empty list and the placeholder is removed,
			// leaving zero child nodes.
			Assert.Equal(0, control.Nodes[1].Nodes.Count);
			Assert.Equal(new object[] { null, b }, tree.Asked.ToArray());
		}

		[Fact]
		public void ANodeAddedUnderAnUnloadedParentWaitsForTheLoad()
		{
			control.AddHierarchy(tree);

			Item late = tree.Add(a, "A3");
			// A has not been read yet, so the add event changes nothing visible. Expanding A then
			// reads all three children, and the new item becomes the third node.
			tree.RaiseAdded(a, late, a.Children[1]);
			Assert.Equal(1, control.Nodes[0].Nodes.Count);

			control.ExpandNode(a);
			Assert.Equal(3, control.Nodes[0].Nodes.Count);
			Assert.Same(late, control.Nodes[0].Nodes[2].Tag);

			// Under a loaded parent the new node shows at once, after its sibling.
			Item later = tree.Add(a, "A4");
			// late is given as the previous sibling, so later lands at index 3, right after it.
			tree.RaiseAdded(a, later, late);
			Assert.Equal(4, control.Nodes[0].Nodes.Count);
			Assert.Same(later, control.Nodes[0].Nodes[3].Tag);
		}

		[Fact]
		public void AFailedLoadKeepsThePlaceholderForAnotherTry()
		{
			control.AddHierarchy(tree);
			List<Exception> reported = new List<Exception>();
			ExceptionHandlerDelegate saved = ServiceManager.HandleExceptionDelegate;
			// Replaces the global exception handler with one that records exceptions. The finally
			// block restores the saved handler so later tests get the original.
			ServiceManager.HandleExceptionDelegate = delegate(object sender, Exception ex) { reported.Add(ex); };
			try
			{
				tree.Failure = new InvalidOperationException("no connection");
				// GetChildren throws here. The control reports the exception once through the
				// handler, leaves A collapsed and keeps its placeholder.
				control.ExpandNode(a);

				Assert.Same(tree.Failure, Assert.Single(reported));
				Assert.False(control.IsNodeExpanded(a));
				Assert.Equal(1, control.Nodes[0].Nodes.Count);
				Assert.Null(control.Nodes[0].Nodes[0].Tag);

				tree.Failure = null;
				// With the failure cleared, the same expand loads both children.
				control.ExpandNode(a);
				Assert.True(control.IsNodeExpanded(a));
				Assert.Equal(2, control.Nodes[0].Nodes.Count);
			}
			finally
			{
				ServiceManager.HandleExceptionDelegate = saved;
			}
		}

		[Fact]
		public void ALeafWithANestedHierarchyExpandsIntoIt()
		{
			Tree nested = new Tree();
			nested.Add(null, "N1");
			// Nested also makes IsAlwaysLeaf true. Expanding B shows the nested tree's root N1 as
			// its only child.
			b.Nested = nested;
			control.AddHierarchy(tree);

			control.ExpandNode(b);

			Assert.True(control.IsNodeExpanded(b));
			Assert.Equal(1, control.Nodes[1].Nodes.Count);
			Assert.Same(nested.Roots[0], control.Nodes[1].Nodes[0].Tag);
		}

		[Fact]
		public void DeletingTheSelectedNodeSelectsItsNextSibling()
		{
			control.AddHierarchy(tree);
			control.ExpandNode(a);
			Item first = a.Children[0];
			Item second = a.Children[1];
			control.SelectNode(first, true);

			// Deleting the selected A1 removes its node and moves the selection to A2, its next
			// sibling.
			tree.RaiseDeleted(first);

			Assert.Same(second, control.GetSelectedNode());
			Assert.Equal(1, control.Nodes[0].Nodes.Count);
		}

		/// <summary>
		/// Test node. Text, tooltip and edit text all come from one string; it has icon index -1,
		/// cannot be edited or deleted, and belongs to its Tree. Tree.Add fills Children directly.
		/// </summary>
		internal class Item : INode
		{
			public readonly List<Item> Children = new List<Item>();
			private readonly Tree tree;
			private string text;

			public Item(Tree tree, string text)
			{
				this.tree = tree;
				this.text = text;
			}

			public string Text { get { return text; } }
			public object NodeObject { get { return this; } }
			public string ToolTip { get { return text; } }
			public string EditText { get { return text; } set { text = value; } }
			public bool CanEditText { get { return false; } }
			public int IconIndex { get { return -1; } }
			public int OverlayIndex { get { return 0; } }
			public Font Font { get { return null; } }
			public bool IsExpanded { get; set; }
			/// <summary>
			/// Setting this makes the item both always a leaf and the holder of a nested hierarchy.
			/// </summary>
			public IHierarchy Nested;
			public bool IsAlwaysLeaf { get { return Nested != null; } }
			public bool HasNestedHierarchy { get { return Nested != null; } }
			public IHierarchy NestedHierarchy { get { return Nested; } }
			public IHierarchy ParentHierarchy { get { return tree; } }
			public bool CanDeleteNode { get { return false; } }
			public bool ConfirmDeleteNode() { return false; }
			public bool OnDoubleClick() { return false; }
		}

		/// <summary>
		/// A small synchronous hierarchy that records which parents it was asked for.
		/// </summary>
		internal class Tree : IHierarchy
		{
			public readonly List<Item> Roots = new List<Item>();
			public readonly List<object> Asked = new List<object>();
			public Exception Failure;

			/// <summary>
			/// Appends to Roots when parent is null, otherwise to the parent's Children. It raises
			/// no event, so tests call RaiseAdded themselves.
			/// </summary>
			public Item Add(Item parent, string text)
			{
				Item item = new Item(this, text);
				(parent == null ? Roots : parent.Children).Add(item);
				return item;
			}

			public void RaiseAdded(Item parent, Item item, Item previous)
			{
				NodeAdded(this, new NodeAddedEventArgs(this, parent, item, previous));
			}

			/// <summary>
			/// Looks for the item only among the roots and one level below them, which covers every
			/// item these tests delete, then raises NodeDeleted.
			/// </summary>
			public void RaiseDeleted(Item item)
			{
				foreach (Item root in Roots)
					root.Children.Remove(item);
				Roots.Remove(item);
				NodeDeleted(this, new NodeEventArgs(this, item));
			}

			private List<Item> ChildrenOf(INode parent)
			{
				return parent == null ? Roots : ((Item)parent).Children;
			}

			public IHierarchyWindow HierarchyWindow { get; set; }
			public bool IsRefreshing { get { return false; } }

			public int GetChildCount(INode parentNode)
			{
				return ChildrenOf(parentNode).Count;
			}

			/// <summary>
			/// Throws Failure before recording, so a failed read leaves Asked unchanged. Otherwise
			/// it returns a copy, so later Add calls do not change a list the control already
			/// holds.
			/// </summary>
			public IList GetChildren(INode parentNode)
			{
				if (Failure != null)
					throw Failure;
				Asked.Add(parentNode);
				return new ArrayList(ChildrenOf(parentNode));
			}

			public IList GetChildrenRecursive(INode parentNode) { return GetChildren(parentNode); }
			public INode ExpandPath(string path, bool select, bool expand) { return null; }
			public void StartRefresh(INode node) { }
			public void StopRefresh() { }
			public void DeleteNode(INode node) { }

			public event EventHandler<NodeAddedEventArgs> NodeAdded;
			/// <summary>
			/// The tests never raise these events, so their accessors are empty and any handler the
			/// control attaches is dropped.
			/// </summary>
			public event EventHandler<NodeAddedEventArgs> NodeMoved { add { } remove { } }
			public event EventHandler<NodeEventArgs> NodeChanged { add { } remove { } }
			public event EventHandler<NodeEventArgs> NodeDeleted;
			public event EventHandler<NodeEventArgs> NodeChildrenInvalidated { add { } remove { } }
			public event EventHandler<NodeEventArgs> NodeChildrenRemoved { add { } remove { } }
			public event EventHandler<NodeEventArgs> RefreshStarted { add { } remove { } }
			public event EventHandler Refreshed { add { } remove { } }
			public event EventHandler<HierarchyAsyncErrorEventArgs> AsyncError { add { } remove { } }
		}
	}
}
