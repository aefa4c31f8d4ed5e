// Stand-in for Crownwood.DotNetMagic.Controls.TabbedGroups and TabGroupLeaf (outside library not available): groups of tab controls side by side or stacked, with the active leaf and page and the page events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Controls
{
	public class TabbedGroups : Control, ISupportInitialize
	{
		public delegate void TabControlCreatedHandler(TabbedGroups tg, TabControl tc);
		public delegate void TabControlRemovedHandler(TabbedGroups tg, TabControl tc);
		public delegate void PageChangeHandler(TabbedGroups tg, TabPage tp);
		public delegate void PageRemovingHandler(TabPage removingPage, ref TabPage nextSelectedTabPage);
		public delegate void PageCloseRequestHandler(TabbedGroups tg, TGCloseRequestEventArgs e);
		public delegate void PageContextMenuHandler(TabbedGroups tg, TGContextMenuEventArgs e);

		private const int Gap = 4;
		private TabGroupSequence root;
		private TabGroupLeaf activeLeaf;
		private TabGroupLeaf prominentLeaf;
		private bool initializing;
		private VisualStyle style = VisualStyle.Plain;

		public event TabControlCreatedHandler TabControlCreated;
		public event TabControlRemovedHandler TabControlRemoved;
		public event PageChangeHandler PageChanged;
		public event PageRemovingHandler PageRemoving;
		public event PageCloseRequestHandler PageCloseRequest;
		public event PageContextMenuHandler PageContextMenu;

		#region Properties

		public TabGroupLeaf ActiveLeaf
		{
			get
			{
				EnsureRoot();
				return activeLeaf;
			}
			set
			{
				EnsureRoot();
				if (value == null || value == activeLeaf || value.Owner != this)
					return;
				activeLeaf = value;
				OnPageChanged(ActiveTabPage);
			}
		}

		public TabPage ActiveTabPage
		{
			get { return activeLeaf == null ? null : activeLeaf.TabControl.SelectedTab; }
		}

		/// <summary>
		/// The leaf given most of the room; null shares the room by the group sizes.
		/// </summary>
		public TabGroupLeaf ProminentLeaf
		{
			get { return prominentLeaf; }
			set
			{
				prominentLeaf = value;
				PerformLayout();
			}
		}

		public VisualStyle Style
		{
			get { return style; }
			set
			{
				style = value;
				foreach (TabGroupLeaf leaf in Leaves())
					leaf.TabControl.Style = value;
			}
		}

		/// <summary>
		/// The layout lock, style variants and keyboard shortcuts are only stored in this stub: no
		/// key handling or layout code reads them, so pressing these keys does nothing here, unlike
		/// the library, which acts on them.
		/// </summary>
		public bool LayoutLock { get; set; }
		public IDE2005Style IDE2005StyleNormal { get; set; }
		public IDE2005Style IDE2005StyleProminent { get; set; }
		public IDE2005Style IDE2005StyleSelected { get; set; }
		public OfficeStyle OfficeStyleNormal { get; set; }
		public OfficeStyle OfficeStyleProminent { get; set; }
		public OfficeStyle OfficeStyleSelected { get; set; }
		public Keys CloseShortcut { get; set; }
		public Keys ProminentShortcut { get; set; }
		public Keys RebalanceShortcut { get; set; }
		public Keys MovePreviousShortcut { get; set; }
		public Keys MoveNextShortcut { get; set; }
		public Keys SplitVerticalShortcut { get; set; }
		public Keys SplitHorizontalShortcut { get; set; }

		#endregion

		#region ISupportInitialize

		void ISupportInitialize.BeginInit()
		{
			initializing = true;
		}

		/// <summary>
		/// The first leaf is made here, after the caller has subscribed TabControlCreated.
		/// </summary>
		void ISupportInitialize.EndInit()
		{
			initializing = false;
			EnsureRoot();
		}

		#endregion

		#region Leaves

		public TabGroupLeaf FirstLeaf()
		{
			List<TabGroupLeaf> leaves = Leaves();
			return leaves.Count > 0 ? leaves[0] : null;
		}

		public TabGroupLeaf NextLeaf(TabGroupLeaf leaf)
		{
			List<TabGroupLeaf> leaves = Leaves();
			int index = leaves.IndexOf(leaf);
			return index >= 0 && index + 1 < leaves.Count ? leaves[index + 1] : null;
		}

		public TabGroupLeaf PreviousLeaf(TabGroupLeaf leaf)
		{
			List<TabGroupLeaf> leaves = Leaves();
			int index = leaves.IndexOf(leaf);
			return index > 0 ? leaves[index - 1] : null;
		}

		/// <summary>
		/// Gives every group in every sequence an equal share again.
		/// </summary>
		public void Rebalance()
		{
			if (root != null)
				root.Rebalance();
			PerformLayout();
		}

		internal List<TabGroupLeaf> Leaves()
		{
			List<TabGroupLeaf> leaves = new List<TabGroupLeaf>();
			if (root != null)
				root.CollectLeaves(leaves);
			return leaves;
		}

		private void EnsureRoot()
		{
			if (root != null || initializing)
				return;
			root = new TabGroupSequence(null, false);
			TabGroupLeaf leaf = CreateLeaf(root);
			root.Items.Add(leaf);
			activeLeaf = leaf;
			PerformLayout();
		}

		private TabGroupLeaf CreateLeaf(TabGroupSequence parent)
		{
			TabGroupLeaf leaf = new TabGroupLeaf(this, parent);
			TabControl tc = leaf.TabControl;
			tc.Style = style;
			tc.SelectionChanged += delegate
			{
				if (leaf == activeLeaf)
					OnPageChanged(tc.SelectedTab);
			};
			tc.PageGotFocus += delegate { ActiveLeaf = leaf; };
			tc.MouseDown += delegate { ActiveLeaf = leaf; };
			tc.PageRemoving += delegate(TabPage removingPage, ref TabPage next)
			{
				if (PageRemoving != null)
					PageRemoving(removingPage, ref next);
			};
			tc.ClosePressed += delegate(object sender, TabPageEventArgs e)
			{
				TGCloseRequestEventArgs args = new TGCloseRequestEventArgs(e.Page);
				if (PageCloseRequest != null)
					PageCloseRequest(this, args);
				if (!args.Cancel && tc.TabPages.Contains(e.Page))
					tc.TabPages.Remove(e.Page);
			};
			tc.PageContextMenu += delegate(object sender, TabPageEventArgs e)
			{
				if (PageContextMenu != null)
					PageContextMenu(this, new TGContextMenuEventArgs(e.Page));
			};
			tc.PagesChanged += delegate { RemoveIfEmpty(leaf); };
			Controls.Add(tc);
			if (TabControlCreated != null)
				TabControlCreated(this, tc);
			return leaf;
		}

		/// <summary>
		/// Puts a new leaf beside leaf (stacked when vertical, side by side otherwise) and moves the
		/// leaf's selected page into it.
		/// </summary>
		internal void NewGroup(TabGroupLeaf leaf, bool vertical, bool before)
		{
			TabPage page = leaf.TabControl.SelectedTab;
			if (page == null || leaf.TabPages.Count < 2)
				return;
			TabGroupSequence parent = leaf.Parent;
			if (parent.Vertical != vertical && parent.Items.Count > 1)
			{
				TabGroupSequence sequence = new TabGroupSequence(parent, vertical);
				sequence.Space = leaf.Space;
				parent.Items[parent.Items.IndexOf(leaf)] = sequence;
				sequence.Items.Add(leaf);
				leaf.Parent = sequence;
				parent = sequence;
			}
			parent.Vertical = vertical;
			TabGroupLeaf newLeaf = CreateLeaf(parent);
			int index = parent.Items.IndexOf(leaf);
			parent.Items.Insert(before ? index : index + 1, newLeaf);
			parent.Rebalance();
			newLeaf.TabPages.Add(page);
			newLeaf.TabControl.SelectedTab = page;
			ActiveLeaf = newLeaf;
			PerformLayout();
		}

		/// <summary>
		/// Moves the selected page of leaf to target, which becomes the active leaf.
		/// </summary>
		internal void MovePage(TabGroupLeaf leaf, TabGroupLeaf target)
		{
			TabPage page = leaf.TabControl.SelectedTab;
			if (page == null || target == null)
				return;
			target.TabPages.Insert(0, page);
			target.TabControl.SelectedTab = page;
			ActiveLeaf = target;
		}

		/// <summary>
		/// An emptied leaf is dropped while other leaves remain; a sequence left with one item is
		/// replaced by that item.
		/// </summary>
		private void RemoveIfEmpty(TabGroupLeaf leaf)
		{
			if (leaf.TabPages.Count > 0 || leaf.Parent == null || Leaves().Count < 2)
				return;
			TabGroupSequence parent = leaf.Parent;
			parent.Items.Remove(leaf);
			leaf.Parent = null;
			if (parent.Items.Count == 1 && parent.Parent != null)
			{
				object only = parent.Items[0];
				TabGroupSequence grand = parent.Parent;
				grand.Items[grand.Items.IndexOf(parent)] = only;
				TabGroupLeaf onlyLeaf = only as TabGroupLeaf;
				if (onlyLeaf != null)
				{
					onlyLeaf.Parent = grand;
					onlyLeaf.Space = parent.Space;
				}
				else
				{
					((TabGroupSequence)only).Parent = grand;
					((TabGroupSequence)only).Space = parent.Space;
				}
			}
			if (prominentLeaf == leaf)
				prominentLeaf = null;
			Controls.Remove(leaf.TabControl);
			if (TabControlRemoved != null)
				TabControlRemoved(this, leaf.TabControl);
			if (activeLeaf == leaf)
			{
				activeLeaf = null;
				ActiveLeaf = FirstLeaf();
			}
			PerformLayout();
		}

		protected virtual void OnPageChanged(TabPage page)
		{
			if (PageChanged != null)
				PageChanged(this, page);
		}

		#endregion

		#region Layout

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			if (root != null)
				LayoutSequence(root, ClientRectangle);
		}

		private void LayoutSequence(TabGroupSequence sequence, Rectangle bounds)
		{
			int count = sequence.Items.Count;
			if (count == 0)
				return;
			double total = 0;
			double[] weights = new double[count];
			for (int i = 0; i < count; i++)
			{
				weights[i] = Math.Max(1, sequence.SpaceOf(i));
				if (prominentLeaf != null && sequence.Holds(i, prominentLeaf))
					weights[i] *= 4;
				total += weights[i];
			}
			int length = (sequence.Vertical ? bounds.Height : bounds.Width) - Gap * (count - 1);
			int pos = sequence.Vertical ? bounds.Top : bounds.Left;
			for (int i = 0; i < count; i++)
			{
				int size = i == count - 1 ?
					(sequence.Vertical ? bounds.Bottom : bounds.Right) - pos :
					(int)(Math.Max(0, length) * weights[i] / total);
				Rectangle r = sequence.Vertical ?
					new Rectangle(bounds.Left, pos, bounds.Width, Math.Max(0, size)) :
					new Rectangle(pos, bounds.Top, Math.Max(0, size), bounds.Height);
				TabGroupLeaf leaf = sequence.Items[i] as TabGroupLeaf;
				if (leaf != null)
					leaf.TabControl.Bounds = r;
				else
					LayoutSequence((TabGroupSequence)sequence.Items[i], r);
				pos += size + Gap;
			}
		}

		#endregion
	}

	/// <summary>
	/// One group of a TabbedGroups: a tab control and its pages.
	/// </summary>
	public class TabGroupLeaf
	{
		private readonly TabbedGroups owner;
		private readonly TabControl tabControl = new TabControl();

		internal TabGroupSequence Parent;
		internal int Space = 100;

		internal TabGroupLeaf(TabbedGroups owner, TabGroupSequence parent)
		{
			this.owner = owner;
			Parent = parent;
		}

		internal TabbedGroups Owner
		{
			get { return owner; }
		}

		public TabControl TabControl
		{
			get { return tabControl; }
		}

		public TabPageCollection TabPages
		{
			get { return tabControl.TabPages; }
		}

		/// <summary>
		/// Moves the selected page of leaf into a new group stacked above or below it.
		/// </summary>
		public void NewVerticalGroup(TabGroupLeaf leaf, bool before)
		{
			owner.NewGroup(leaf, true, before);
		}

		/// <summary>
		/// Moves the selected page of leaf into a new group to its left or right.
		/// </summary>
		public void NewHorizontalGroup(TabGroupLeaf leaf, bool before)
		{
			owner.NewGroup(leaf, false, before);
		}

		/// <summary>
		/// Moves the selected page to the next group.
		/// </summary>
		public void OnMoveNext(object sender, EventArgs e)
		{
			owner.MovePage(this, owner.NextLeaf(this));
		}

		/// <summary>
		/// Moves the selected page to the previous group.
		/// </summary>
		public void OnMovePrevious(object sender, EventArgs e)
		{
			owner.MovePage(this, owner.PreviousLeaf(this));
		}
	}

	/// <summary>
	/// Groups laid out in one direction; each item is a TabGroupLeaf or a nested sequence.
	/// </summary>
	internal class TabGroupSequence
	{
		public TabGroupSequence Parent;
		public bool Vertical;
		public int Space = 100;
		public readonly List<object> Items = new List<object>();

		public TabGroupSequence(TabGroupSequence parent, bool vertical)
		{
			Parent = parent;
			Vertical = vertical;
		}

		public int SpaceOf(int index)
		{
			TabGroupLeaf leaf = Items[index] as TabGroupLeaf;
			return leaf != null ? leaf.Space : ((TabGroupSequence)Items[index]).Space;
		}

		public bool Holds(int index, TabGroupLeaf leaf)
		{
			if (Items[index] == leaf)
				return true;
			TabGroupSequence sequence = Items[index] as TabGroupSequence;
			if (sequence == null)
				return false;
			List<TabGroupLeaf> leaves = new List<TabGroupLeaf>();
			sequence.CollectLeaves(leaves);
			return leaves.Contains(leaf);
		}

		public void CollectLeaves(List<TabGroupLeaf> leaves)
		{
			foreach (object item in Items)
			{
				TabGroupLeaf leaf = item as TabGroupLeaf;
				if (leaf != null)
					leaves.Add(leaf);
				else
					((TabGroupSequence)item).CollectLeaves(leaves);
			}
		}

		public void Rebalance()
		{
			foreach (object item in Items)
			{
				TabGroupLeaf leaf = item as TabGroupLeaf;
				if (leaf != null)
					leaf.Space = 100;
				else
				{
					((TabGroupSequence)item).Space = 100;
					((TabGroupSequence)item).Rebalance();
				}
			}
		}
	}

	public class TGCloseRequestEventArgs : CancelEventArgs
	{
		private readonly TabPage tabPage;

		public TGCloseRequestEventArgs(TabPage tabPage)
		{
			this.tabPage = tabPage;
		}

		public TabPage TabPage
		{
			get { return tabPage; }
		}
	}

	public class TGContextMenuEventArgs : CancelEventArgs
	{
		private readonly TabPage tabPage;

		public TGContextMenuEventArgs(TabPage tabPage)
		{
			this.tabPage = tabPage;
		}

		public TabPage TabPage
		{
			get { return tabPage; }
		}
	}
}
