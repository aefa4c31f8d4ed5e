using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using Devart.Shell;
using Devart.Shell.Controls;
using Xunit;

namespace Program.Tests.Controls
{
	/// <summary>
	/// Test classes in this collection run one at a time, since they share the ControlsHost
	/// services.
	/// </summary>
	[Collection("Controls.Services")]
	public class TreeOutlineControlTests : IDisposable
	{
		private readonly Outline outline = new Outline();
		private readonly Entry alpha;
		private readonly Entry beta;
		private readonly Entry gamma;
		private readonly TreeOutlineControl control;

		public TreeOutlineControlTests()
		{
			ControlsHost.Register();
			// Each Entry adds itself to its parent's Children, so construction order is child
			// order; the root has no parent.
			outline.Root = new Entry("file.cs", null, 0);
			alpha = new Entry("Alpha", outline.Root, 1);
			beta = new Entry("Beta", outline.Root, 5);
			gamma = new Entry("Gamma", outline.Root, 9);
			// Gamma's child matters to the filter test and to the HiddenChildren test.
			new Entry("alphaField", gamma, 10);
			outline.Active = beta;
			control = new TreeOutlineControl(outline);
			control.CreateControl();
		}

		public void Dispose()
		{
			control.Dispose();
		}

		/// <summary>
		/// Nodes[0] is the file's own node, so these are the outline's top-level entries.
		/// </summary>
		private NodeCollection Top
		{
			get { return control.Nodes[0].Nodes; }
		}

		[Fact]
		public void TreeFollowsTheOutlineAndItsActiveNode()
		{
			control.UpdateTree();

			Assert.Equal("file.cs", control.Nodes[0].Text);
			Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Texts(Top));
			Assert.Equal("Beta", control.SelectedNode.Text);

			// The caret moves to Gamma: the next sync selects it without a rebuild.
			outline.Active = gamma;
			// The test expects only the selection to change here, without the tree being rebuilt.
			control.SynchronizeDocumentOutline();
			Assert.Equal("Gamma", control.SelectedNode.Text);

			// The outline changes: Beta goes, Delta comes. Nodes still there are kept.
			Node alphaNode = Top[0];
			outline.Root.Children.Remove(beta);
			new Entry("Delta", outline.Root, 12);
			// RaiseChanged passes Root to the control's OutlineChanged handler; the next
			// synchronize is what applies the change.
			outline.RaiseChanged(false);
			control.SynchronizeDocumentOutline();
			Assert.Equal(new[] { "Alpha", "Gamma", "Delta" }, Texts(Top));
			// Assert.Same checks that Alpha keeps the same Node object, not just an equal text.
			Assert.Same(alphaNode, Top[0]);
		}

		[Fact]
		public void AnActiveNodeNotInTheTreeSelectsTheNearestByLine()
		{
			control.UpdateTree();

			// A position in the outline that has no node of its own, on line 8: Gamma (line 9)
			// is nearer than Beta (line 5).
			outline.Active = new Entry("local", null, 8) { ParentEntry = outline.Root };
			control.SynchronizeDocumentOutline();

			Assert.Equal("Gamma", control.SelectedNode.Text);
		}

		[Fact]
		public void FilterKeepsMatchesAndTheirParentsCaseInsensitively()
		{
			control.UpdateTree();

			// Matching ignores case, so "ALPHA" keeps Alpha and alphaField.
			control.Filter = "ALPHA";

			Assert.True(Top[0].Visible);
			Assert.False(Top[1].Visible);
			// Gamma itself does not match but its child does.
			Assert.True(Top[2].Visible);
			Assert.True(control.Nodes[0].Visible);

			// Filter characters are taken literally.
			control.Filter = "a.p";
			Assert.False(Top[0].Visible);

			control.Filter = string.Empty;
			Assert.True(Top[1].Visible);
		}

		[Fact]
		public void HiddenEntriesAreLeftOutAndHiddenParentsGiveWayToTheirChildren()
		{
			// Hidden leaves Beta out; with HiddenChildren, Gamma's place at the top is taken by
			// alphaField.
			beta.Shown = VisibilityState.Hidden;
			gamma.Shown = VisibilityState.HiddenChildren;

			control.UpdateTree();

			Assert.Equal(new[] { "Alpha", "alphaField" }, Texts(Top));
		}

		[Fact]
		public void DoubleClickOpensOnlyANodeTheOutlineCannotGoTo()
		{
			control.UpdateTree();
			using (Form form = new Form())
			{
				control.Dock = DockStyle.Fill;
				form.Controls.Add(control);
				form.Show();
				Node node = Top[2];
				Rectangle bounds = node.Bounds;
				// This point is five pixels into the node and halfway down it; the cursor is moved
				// there as well as being given in the event arguments.
				Point pt = new Point(bounds.X + 5, bounds.Y + bounds.Height / 2);
				Cursor.Position = control.PointToScreen(pt);
				bool expanded = node.Expanded;

				// Gamma has a place in the document: the double-click goes there, the node stays.
				DoubleClick(pt);
				Assert.Equal(expanded, node.Expanded);

				// With no place to go the node opens or closes, once.
				outline.CanNavigate = false;
				DoubleClick(pt);
				Assert.Equal(!expanded, node.Expanded);
			}
		}

		/// <summary>
		/// Raises what a double-click raises: DoubleClick, then MouseDoubleClick.
		/// </summary>
		private void DoubleClick(Point pt)
		{
			Raise("OnDoubleClick", EventArgs.Empty);
			Raise("OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, pt.X, pt.Y, 0));
		}

		private void Raise(string method, EventArgs e)
		{
			// The protected handler is looked up on Control by the argument's runtime type,
			// EventArgs or MouseEventArgs. Invoke dispatches virtually, so the control's own
			// overrides run.
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		private static string[] Texts(NodeCollection nodes)
		{
			List<string> texts = new List<string>();
			foreach (Node node in nodes)
				texts.Add(node.Text);
			return texts.ToArray();
		}

		/// <summary>
		/// Outline node double. Start and end of its span lie on the given line, ImageIndex is -1,
		/// and Visibility reads the Shown field that tests set.
		/// </summary>
		internal class Entry : IOutlineGroupNode
		{
			public readonly List<Entry> Children = new List<Entry>();
			public Entry ParentEntry;
			public int Group;
			private readonly string text;
			private readonly TextSpan span;

			public Entry(string text, Entry parent, int line)
			{
				this.text = text;
				ParentEntry = parent;
				span = new TextSpan(4, line, 20, line);
				if (parent != null)
					parent.Children.Add(this);
			}

			public string Text { get { return text; } }
			public int ImageIndex { get { return -1; } }
			public TextSpan TextSpan { get { return span; } }
			public IOutlineNode Parent { get { return ParentEntry; } }
			public bool HasChildren { get { return Children.Count > 0; } }
			public IEnumerable Nodes { get { return Children; } }
			public VisibilityState Visibility { get { return Shown; } }
			public VisibilityState Shown = VisibilityState.Visible;
			public int GroupIndex { get { return Group; } }
			public string GroupTitle { get { return "Group " + Group; } }
		}

		/// <summary>
		/// Outline double: Active may be any node, Navigate answers with CanNavigate, Synchronize
		/// does nothing, and handlers added to OutlineChanging are dropped.
		/// </summary>
		internal class Outline : IOutline
		{
			public Entry Root;
			public IOutlineNode Active;
			public bool CanNavigate = true;

			public void RaiseChanged(bool buildDelay)
			{
				// The third argument is passed as null.
				OutlineChanged(Root, buildDelay, null);
			}

			IOutlineNode IOutline.Root { get { return Root; } }
			public IOutlineNode ActiveNode { get { return Active; } }
			public bool Navigate(IOutlineNode node) { return CanNavigate; }
			public void Synchronize(IOutlineNode node) { }
			public event OutlineChangedEventHandler OutlineChanged;
			public event OutlineChangingEventHandler OutlineChanging { add { } remove { } }
		}
	}
}
