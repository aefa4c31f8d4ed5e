/*
 * Shows one or more IHierarchy sources as a lazily loaded tree. Each INode is linked to its tree
 * Node through treeNodesByNode, and each hierarchy is mapped through nodesByHierarchy to the node
 * that hosts it. A collapsed node that can have children gets a single placeholder child.
 * Expanding it calls UnfoldNode or UnfoldHierarchy, which either loads children at once or records
 * unfoldingNode and finishes when the hierarchy raises Refreshed. While any hierarchy is
 * refreshing, the tree is locked and hierarchy change events are queued in operations, then
 * replayed by DoOperations on unlock. On top of this sit back/forward navigation history,
 * three-state check propagation, type-ahead search, drag/drop handed to hierarchy drop targets,
 * and command routing to popup providers.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;

using CrownwoodCheckState = Crownwood.DotNetMagic.Controls.CheckState;
using WinCheckState = System.Windows.Forms.CheckState;
using System.Collections.Generic;

using Devart.Shell.Utils;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// Summary description for HierarchyControl.
	/// </summary>
	public class HierarchyControl : CustomTreeView, IHierarchyWindow, ICommandTarget
	{
		/// <summary>
		/// Designer container that owns the navigation, find and wait-node timers, so disposing it
		/// stops them as well.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Hierarchy

		/// <summary>
		/// Changing the mode through the NodeCheckMode property also rewrites the checkbox style of
		/// every existing tree node.
		/// </summary>
		private NodeCheckMode nodeCheckMode = NodeCheckMode.None;

		private bool allowDefaultAction = true;
		private bool allowPopupMenu = true;

		/// <summary>
		/// Mirrored into the base SelectMode by the MultipleSelect setter: Explorer when true,
		/// Single when false.
		/// </summary>
		private bool multipleSelect = false;

		/// <summary>
		/// When true, SelectionChanged for user moves is deferred until navigationTimer ticks (300
		/// ms, set in InitializeComponent), so fast arrow-key movement does not raise it once per
		/// node.
		/// </summary>
		private bool navigationWait = false;

		/// <summary>
		/// When false, AddHierarchy, HierarchyRefreshed and the collapse handler select the first
		/// root or the collapsed node rather than leave the tree with no selection.
		/// </summary>
		private bool allowHasNoSelection = false;

		#region Navigation

		/// <summary>
		/// Position of the current entry in navigationHistory; CanNavigateBack and
		/// CanNavigateForward compare it against the list bounds.
		/// </summary>
		private int navigationIndex;

		#endregion

		#region Unfolding

		/// <summary>
		/// Node whose children a hierarchy is loading asynchronously. UnfoldNode sets it when
		/// GetChildCount returns -1, HierarchyRefreshed or HierarchyAsyncError finish with it, and
		/// waitNodeTimer uses it to show a loading caption.
		/// </summary>
		private INode unfoldingNode;
		/// <summary>
		/// Compared with the sender of Refreshed and AsyncError to tell the end of an unfold from
		/// an ordinary refresh.
		/// </summary>
		private IHierarchy unfoldingHierarchy;

		#region Refreshing

		/// <summary>
		/// Snapshot of the selected node's parent, index and caption, taken in
		/// HierarchyRefreshStarted so HierarchyRefreshed can reselect an equivalent node after the
		/// children are rebuilt; an index of -1 means there is nothing to restore.
		/// </summary>
		private Node refreshingParentTreeNode;
		private int refreshingParentTreeNodeIndex;
		private string refreshingNodeText;
		#endregion

		#endregion

		#region Drag/Drop

		/// <summary>
		/// Source of a single-node drag, and below it the list for a multi-node drag; the drag
		/// handlers use them to refuse drops onto a dragged node, its descendants or any node in
		/// the dragged set.
		/// </summary>
		private Node dragTreeNode;
		private IList<INode> dragTreeNodes = null;

		#endregion

		#region State

		/// <summary>
		/// Started when a placeholder is expanded; if loading outlasts its 200 ms interval, the
		/// tick appends the loading text to the unfolding node's caption.
		/// </summary>
		private Timer waitNodeTimer;
		/// <summary>
		/// Set by BeforeCheck when the clicked node was Mixed, so AfterCheck can force it to
		/// Checked.
		/// </summary>
		private bool toMixed;
		/// <summary>
		/// Makes the BeforeCheck and AfterCheck handlers return at once while the control changes
		/// check states itself, so those changes do not start a new SetNodeChecked pass.
		/// </summary>
		private bool updatingState = false;

		#endregion

		#region Private

		/// <summary>
		/// INode to tree Node map. AddTreeNode adds every node it creates and DeleteTreeNode
		/// removes it. All INode-based members find tree nodes only through this table. AddTreeNode
		/// returns an already mapped node rather than adding a second entry.
		/// </summary>
		private Hashtable treeNodesByNode = new Hashtable();
		/// <summary>
		/// Hierarchy to host INode map; a null value means the hierarchy's roots sit at the top
		/// level, while a nested hierarchy maps to the node that contains it.
		/// </summary>
		private Hashtable nodesByHierarchy = new Hashtable();

		/// <summary>
		/// Node requested through SelectNode; BeforeSelect lets this node through even while the
		/// tree is locked, then clears the field so the exemption applies to one selection only.
		/// </summary>
		private Node selectedTreeNode;

		/// <summary>
		/// Hierarchy events received while LockedInternal is true, replayed in arrival order by
		/// DoOperations.
		/// </summary>
		private List<InternalOperation> operations = new List<InternalOperation>();
		private NavigationTimer navigationTimer;
		/// <summary>
		/// Back/forward history, capped at 50 entries by NavigationSelectionChanged.
		/// </summary>
		private List<NavigationHistoryItem> navigationHistory = new List<NavigationHistoryItem>();
		/// <summary>
		/// Hierarchies currently refreshing. Each RefreshStarted adds an entry, and each Refreshed
		/// or AsyncError removes one. A non-empty list locks the tree.
		/// </summary>
		private List<IHierarchy> workingHierarchies = new List<IHierarchy>();
		/// <summary>
		/// True during NavigateInternal, so the selections it makes are not recorded as new history
		/// entries.
		/// </summary>
		private bool navigating;
		/// <summary>
		/// True while the base class handles a dialog key; NavigationSelectionChanged ignores
		/// selection changes made during that time.
		/// </summary>
		private bool processingDialogKey;

		/// <summary>
		/// Registered hierarchies in the order they were added. The Refresh command reloads
		/// hierarchies[0], and it also supplies the popup provider when it is the only one.
		/// </summary>
		private ArrayList hierarchies = new ArrayList();

		/// <summary>
		/// Type-ahead search: each key press appends to findText and restarts findTimer, whose 1000
		/// ms tick empties the buffer.
		/// </summary>
		private Timer findTimer;
		private StringBuilder findText = new StringBuilder(10);

		/// <summary>
		/// Null when no check-all pass is pending. False while a pass runs with children loaded
		/// synchronously. True when Checked must wait until every hierarchy in hierarchiesToCheck
		/// has raised Refreshed.
		/// </summary>
		private bool? checkAfterRefreshed = null;
		/// <summary>
		/// Node that the current check pass applies to, or null for the whole tree; while it is
		/// set, BeforeCheck cancels user check clicks.
		/// </summary>
		private INode checkActionNode = null;
		private List<IHierarchy> hierarchiesToCheck = new List<IHierarchy>();

		/// <summary>
		/// Caption of the placeholder child; IsWaitNode treats a node with this text and no Tag as
		/// the placeholder.
		/// </summary>
		private const string fakeNode = "_FakeNodeText_";

		/// <summary>
		/// BeforeExpand cancels expanding a placeholder-only node unless this is true; UnfoldNode
		/// and HierarchyRefreshed set it around their own Expand calls once real children exist.
		/// </summary>
		private bool canExpand = false;
		/// <summary>
		/// Makes BeforeExpand skip all loading logic, for expansions made while children are being
		/// filled in by code.
		/// </summary>
		private bool forceToExpand = false;
		/// <summary>
		/// Lets programmatic selection pass BeforeSelect and makes OnAfterSelectionChanged raise
		/// SelectionChanged at once even with NavigationWait on.
		/// </summary>
		private bool forceToSelect = false;
		/// <summary>
		/// While true, BeforeSelect cancels non-forced selection changes, covering those the tree
		/// makes while a node is being removed.
		/// </summary>
		private bool removingTreeNode = false;
		private bool readOnly = false;
		/// <summary>
		/// True while the base class handles mouse down or a dialog key; BeforeSelect accepts a
		/// non-forced selection only while it is set.
		/// </summary>
		private bool userAction = false;
		/// <summary>
		/// Set between BeginUpdateCommand and EndUpdateCommand; command_Update forwards command
		/// updates to the popup service only in such cycles or while a popup is showing.
		/// </summary>
		private bool commandUpdating = false;
		/// <summary>
		/// Makes LockedInternal true during DoHierarchyNodeChildrenRemoved so events raised
		/// meanwhile are queued, without changing the cursor or raising Lock.
		/// </summary>
		private bool lockedSilently = false;
		/// <summary>
		/// Nesting count for BeginLock/EndLock. It affects Locked only, so it blocks user input but
		/// does not cause hierarchy events to be queued.
		/// </summary>
		private int lockedExternalCount = 0;

		/// <summary>
		/// Nodes reported through AsyncError with a non-Continue action during a check pass;
		/// InternalSetTreeNodeChecked leaves them and their subtrees untouched. SetNodeChecked
		/// empties it when the pass ends.
		/// </summary>
		private IList<INode> errorNodes = null;

		/// <summary>
		/// Re-entrancy guard for command_Update and command_Invoke; a nested call returns
		/// ContinueChain.
		/// </summary>
		private bool commandProcessing = false;
		private bool showingPopup = false;
		/// <summary>
		/// Maps icon and overlay index pairs to entries of the ImageList the constructor assigns to
		/// the tree.
		/// </summary>
		private ImagesCache imagesCache = new ImagesCache();

		#endregion

		#endregion

		#region Event handlers

		/// <summary>
		/// Delegates created once in the constructor, so exactly these instances are attached in
		/// RegisterHierarchyEvents and detached in UnregisterHierarchyEvents.
		/// </summary>
		private EventHandler<NodeAddedEventArgs> nodeMovedHandler;
		private EventHandler<NodeAddedEventArgs> nodeAddedHandler;
		private EventHandler<NodeEventArgs> nodeChangedHandler;
		private EventHandler<NodeEventArgs> nodeChildrenInvalidatedHandler;
		private EventHandler<NodeEventArgs> nodeDeletedHandler;
		private EventHandler<HierarchyAsyncErrorEventArgs> asyncErrorHandler;
		private EventHandler<NodeEventArgs> nodeChildrenRemovedHandler;
		private EventHandler<NodeEventArgs> refreshStartedHandler;
		private EventHandler refreshedHandler;

		#endregion

		#region Constructor, destructor

		/// <summary>
		/// InitializeComponent runs first because it creates the timers and sets the designer
		/// properties. The tree's ImageList is then taken from imagesCache so indexes from
		/// GetImageIndex refer to it.
		/// </summary>
		public HierarchyControl()
		{
			//
			// Required designer support
			//
			InitializeComponent();

			this.ImageList = imagesCache.Images;

			nodeMovedHandler = new EventHandler<NodeAddedEventArgs>(HierarchyNodeMoved);
			nodeAddedHandler = new EventHandler<NodeAddedEventArgs>(HierarchyNodeAdded);
			nodeChangedHandler = new EventHandler<NodeEventArgs>(HierarchyNodeChanged);
			nodeChildrenInvalidatedHandler = new EventHandler<NodeEventArgs>(HierarchyNodeChildrenInvalidated);
			nodeDeletedHandler = new EventHandler<NodeEventArgs>(HierarchyNodeDeleted);
			asyncErrorHandler = new EventHandler<HierarchyAsyncErrorEventArgs>(HierarchyAsyncError);
			nodeChildrenRemovedHandler = new EventHandler<NodeEventArgs>(HierarchyNodeChildrenRemoved);
			refreshStartedHandler = new EventHandler<NodeEventArgs>(HierarchyRefreshStarted);
			refreshedHandler = new EventHandler(HierarchyRefreshed);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Detaches from every registered hierarchy so those objects stop raising events into a
			// disposed control.
			if (disposing)
			{
				foreach (IHierarchy item in hierarchies)
					UnregisterHierarchyEvents(item);
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Public properties

		/// <summary>
		/// A value indicating whether the tree is locked by items operations.
		/// </summary>
		public bool Locked
		{
			// Blocks keyboard, mouse, label editing, popup menus and RefreshNode while either
			// internal or external locking is active.
			get { return LockedInternal || lockedExternalCount > 0; }
		}

		bool LockedInternal
		{
			// Only this internal part decides whether hierarchy events are queued instead of
			// applied.
			get { return workingHierarchies.Count > 0 || lockedSilently; }
		}

		/// <summary>
		/// A value indicating whether the tree is read-only.
		/// </summary>
		public bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; }
		}

		/// <summary>
		/// A value indicating whether showing of popup-menu by right-clicking mouse or
		/// using WinMenu key is allowed.
		/// </summary>
		public bool AllowPopupMenu
		{
			get { return allowPopupMenu; }
			set { allowPopupMenu = value; }
		}

		/// <summary>
		/// A value indicating whether the tree is in the process of removing a node.
		/// </summary>
		public bool RemovingTreeNode
		{
			get { return removingTreeNode; }
			set { removingTreeNode = value; }
		}

		/// <summary>
		/// A value indicating whether any of hierarchies are added.
		/// This is readonly property.
		/// </summary>
		public bool HasHierarchies
		{
			get { return hierarchies.Count > 0; }
		}

		/// <summary>
		/// Indicates how the control reacts to checking of nodes and accepts values from enum NodeCheckMode.
		/// </summary>
		public NodeCheckMode NodeCheckMode
		{
			get { return nodeCheckMode; }
			set 
			{ 
				nodeCheckMode = value; 
				// Any mode other than None uses three-state checkboxes. Existing nodes are updated
				// recursively, and placeholders are skipped.
				this.CheckStates = (nodeCheckMode == NodeCheckMode.None) ? CheckStates.None : CheckStates.ThreeStateCheck;
				NodeCheckStates nodeCheckStates = (this.CheckStates == CheckStates.ThreeStateCheck) ? 
					NodeCheckStates.ThreeStateCheck : NodeCheckStates.Unchecked;
				SetTreeNodesCheckStatesRecursive(this.Nodes, nodeCheckStates);
			}
		}
		
		/// <summary>
		/// A value indicating whether multiple selection is enabled.
		/// </summary>
		public bool MultipleSelect
		{
			get { return multipleSelect; }
			set 
			{
				multipleSelect = value;
				this.SelectMode = multipleSelect ? SelectMode.Explorer : SelectMode.Single;
			}
		}

		/// <summary>
		/// Allow default action for nodes. This action is getting by calling node's IHierarchyNode.OnDoubleClick method.
		/// </summary>
		public bool AllowDefaultAction
		{
			get { return allowDefaultAction; }
			set 
			{
				allowDefaultAction = value;
				// When true, the base control toggles expansion on double-click, and
				// HierarchyControl_DoubleClick does nothing; the control's own double-click action
				// runs only when this is false.
				this.DoubleClickExpand = allowDefaultAction ? ClickExpandAction.Toggle : ClickExpandAction.None;
			}
		}

#region IHierarchyWindow Members
		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// This property hides CustomTreeView.SelectedNode to prevent serializing.
		/// </summary>
		public new Node SelectedNode
		{
			get
			{
				// Both accessors throw, so callers must use SelectNode and GetSelectedNode; code
				// inside the control reaches the real value through base.SelectedNode.
				throw new NotSupportedException("SelectedNode");
			}
			set
			{
				throw new NotSupportedException("SelectedNode");
			}
		}

		public INode FocusedNode
		{
			get
			{
				Node node = this.FocusNode;
				// Placeholders have no Tag, so focusing one yields null here.
				return node == null ? null : node.Tag as INode;
			}
			set
			{
				// A null or unmapped node sets the focus node to null.
				this.FocusNode = GetTreeNode(value);
			}
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// A value indicating whether there is no selected node (and the control does not select item automatically.)
		/// </summary>
		public bool AllowHasNoSelection
		{
			get { return allowHasNoSelection; }
			set { allowHasNoSelection = value; }
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// Currently edited node.
		/// </summary>
		public INode EditNode
		{
			get
			{
				return this.LabelEditNode == null ? null : this.LabelEditNode.Tag as INode;
			}
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// List of selected source objects.
		/// </summary>
		public IList<INode> SelectedNodes
		{
			get
			{
				// Builds a new list on each call, so callers get a snapshot that later selection
				// changes do not alter.
				SelectedNodeCollection snodes = base.SelectedNodes;
				List<INode> list = new List<INode>(snodes.Count);
				for (int i = 0; i < snodes.Count; i++)
					list.Add((INode)snodes[i].Tag);
				return list;
			}
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void BeginLock()
		{
			// A counter rather than a flag, so nested BeginLock/EndLock pairs work; every
			// BeginLock must be matched by one EndLock.
			lockedExternalCount++;
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void EndLock()
		{
			lockedExternalCount--;
		}
#endregion

#endregion

#region Protected methods and events

		#region Tree events
		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="n"></param>
		public override void OnAfterDeselect(Node n)
		{
			base.OnAfterDeselect(n);
		}

		/// <summary>
		/// Overridden
		/// </summary>
		/// <param name="node"></param>
		public override void OnAfterSelect(Node node)
		{
			base.OnAfterSelect(node);
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		public override void OnAfterSelectionChanged()
		{
			base.OnAfterSelectionChanged();
			// Raises SelectionChanged at once unless NavigationWait is on and the change is not
			// forced. Otherwise the timer is started with an empty item so its tick raises the
			// event later; this is skipped while navigating or when the timer is already running.
			if (!navigationWait || forceToSelect)
			{
				OnSelectionChanged();
			}
			else if (!navigating && !navigationTimer.Enabled && 
				navigationWait && !forceToSelect)
			{
				navigationTimer.NavigationItem = NavigationHistoryItem.Empty;
				navigationTimer.Start();
			}
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="n"></param>
		/// <returns></returns>
		public override bool OnBeforeExpand(Node n)
		{
			// A null node or a placeholder without an INode Tag is passed on to the base class
			// unchanged.
			INode nodeTag = n == null ? null : n.Tag as INode;
			// Nodes that are always leaves never expand, unless they carry a nested hierarchy.
			if (nodeTag != null && nodeTag.IsAlwaysLeaf && !nodeTag.HasNestedHierarchy)
				return false;
			return base.OnBeforeExpand(n);
		}
#endregion

		#region Hierarchy operations
		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="hierarchy"></param>
		public void AddHierarchy(IHierarchy hierarchy)
		{
			// Registers the hierarchy at the top level (null host node) and loads its roots, then
			// selects the first root if nothing is selected and an empty selection is not allowed;
			// SelectTreeNode ignores a null node.
			this.UnfoldHierarchy(hierarchy, null);
			Node nodeToSelect = null;
			if (!allowHasNoSelection && this.SelectedNodes.Count == 0 && this.Nodes.Count > 0)
				nodeToSelect = this.Nodes[0];
			this.SelectTreeNode(nodeToSelect, true);
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="hierarchy"></param>
		public void RemoveHierarchy(IHierarchy hierarchy)
		{
			if (hierarchy == null)
				return;
			this.DeleteHierarchy(hierarchy);
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void ExpandNode(INode node)
		{
			Node treeNode = GetTreeNode(node);
			if (treeNode != null)
				treeNode.Expand();
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void CollapseNode(INode node)
		{
			Node treeNode = GetTreeNode(node);
			if (treeNode != null)
				treeNode.Collapse();
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		public void EditNodeText(INode node)
		{
			// Selects the node while clearing other selections, ends any edit in progress, then
			// starts editing only if the node allows it and has a tree node.
			SelectNode(node, true);
			EndEditLabel();
			if (node != null && node.CanEditText)
			{
				Node treeNode = GetTreeNode(node);
				if (treeNode != null)
					treeNode.BeginEdit();
			}
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public bool IsNodeExpanded(INode node)
		{
			Node treeNode = GetTreeNode(node);
			return treeNode != null && treeNode.IsExpanded;
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public bool IsNodeSelected(INode node)
		{
			Node treeNode = GetTreeNode(node);
			return treeNode != null && treeNode.IsSelected;
		}

		public bool IsNodeChecked(INode node)
		{
			Node treeNode = GetTreeNode(node);
			return treeNode != null && treeNode.Checked;
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="clearCurrent"></param>
		public void SelectNode(INode node, bool clearCurrent)
		{
			// Null with clearCurrent deselects everything. Null without it still resets the
			// refresh snapshot, but then selects nothing, because GetTreeNode(null) returns null.
			if (node == null && clearCurrent)
			{
				this.DeselectAll();
				return;
			}
			// Clearing the refresh snapshot stops a later HierarchyRefreshed from moving the
			// selection back to the node that was selected before this explicit choice.
			this.refreshingNodeText = null;
			this.refreshingParentTreeNode = null;
			this.refreshingParentTreeNodeIndex = -1;
			this.selectedTreeNode = GetTreeNode(node);
			SelectTreeNode(selectedTreeNode, clearCurrent);
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		public void DeselectNode(INode node)
		{
			Node treeNode = GetTreeNode(node);
			// Clears the selection only when this node is the current base selection; other
			// selected nodes stay selected.
			if (treeNode != null && treeNode == base.SelectedNode)
				base.SelectedNode = null;
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="checkState"></param>
		public void SetNodeChecked(INode node, WinCheckState checkState)
		{
			// With checkboxes off this does nothing. CheckAll rejects Indeterminate with
			// ArgumentException and first unfolds the node's hierarchy so every descendant exists;
			// VisibleState applies the state only to nodes already in the tree.
			if (this.NodeCheckMode != NodeCheckMode.None)
			{
				checkActionNode = node;
				try
				{
					if (this.NodeCheckMode == NodeCheckMode.CheckAll)
					{
						if (checkState == WinCheckState.Indeterminate)
							throw new ArgumentException();
						this.UnfoldNodesCompletely(node, checkState);
					}
					else
						this.InternalSetNodeChecked(checkState);
				}
				finally
				{
					// Nodes that failed during this pass are forgotten so they do not block the
					// next pass.
					if (errorNodes != null)
					{
						errorNodes.Clear();
						errorNodes = null;
					}
					checkActionNode = null;
				}
			}
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public INode GetTopLevelNode(INode node)
		{
			Node treeNode = GetTreeNode(node);
			// Follows Parent links to the tree root, which for a nested hierarchy is the top node
			// of the hosting hierarchy, not the nested hierarchy's own root.
			if (treeNode != null)
				for (; treeNode.Parent != null;treeNode = treeNode.Parent);
			return treeNode == null ? null : (INode)treeNode.Tag;
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// This method is similar to DeleteObject except it handles global Windows cursor and calls IHierarchyWindow.OnAfterDelete.
		/// </summary>
		/// <param name="node"></param>
		public void DeleteNode(INode node)
		{
			if(node != null)
				try
				{
					// Returns without change when the node refuses deletion or the confirmation is
					// declined; the outer finally still ends label editing.
					if(!node.CanDeleteNode || !node.ConfirmDeleteNode()) return;

					ServiceManager.Wait.Start();
					try
					{
						bool focused = this.Focused;
							
						Node treeNode = GetTreeNode(node);
						// When the node is its parent's only child, the parent is selected first
						// so the selection does not jump elsewhere once the child disappears;
						// forceToSelect lets that selection past BeforeSelect.
						if (treeNode != null && treeNode.Parent != null && treeNode.ParentNodes.Count == 1)
						{
							forceToSelect = true;
							try
							{
								this.SelectNode(treeNode.Parent, false, false);
							}
							finally
							{
								forceToSelect = false;
							}
						}

						// The hierarchy removes the node; the tree itself changes when the
						// hierarchy raises NodeDeleted, handled at once or queued if the tree is
						// locked.
						node.ParentHierarchy.DeleteNode(node);
						if(focused) this.Focus();
					}
					finally
					{
						ServiceManager.Wait.Stop();
					}
				}
				finally
				{
					this.EndEditLabel();
				}
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public string GetNodePath(INode node)
		{
			// Collects captions from the node up to the root, reverses them and joins them with
			// the character 0x01. Example: root "A", child "B", grandchild "C" gives "A\x1B\x1C".
			// An unmapped node yields an empty string, and siblings with equal captions share a
			// path.
			string path = string.Empty;
			Node treeNode = GetTreeNode(node);
			if (treeNode != null)
			{
				ArrayList list = new ArrayList();
				do
				{
					list.Add(treeNode.Text);
					treeNode = treeNode.Parent;
				}
				while (treeNode != null);
				list.Reverse();
				foreach (string item in list)
				{
					if (path != string.Empty)
						path += "\x1";
					path += item;
				}
			}
			return path;
		}
#endregion

		#region "Events"
		/// <summary>
		/// Occurs when the visualized node's checkbox is checked or unchecked. 
		/// </summary>
		public event EventHandler<NodeStateChangeEventArgs> NodeStateChanged;

		/// <summary>
		/// Occurs when tree node is selected. 
		/// </summary>
		public event EventHandler SelectionChanged;
		/// <summary>
		/// Raised by CreateDataObject; the handler's sender is the node's hierarchy, and the
		/// handler may replace the data object.
		/// </summary>
		public event DataObjectCreatedEventHandler DataObjectCreated;
#endregion

#region CommandTarget

		/// <summary>
		/// Gets a string that uniquely identifies this command target in the scope of the current Application.
		/// </summary>
		public virtual string ShortcutContext
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Notifies command target that a CommandBarsManager update cycle is starting. 
		/// Use this method when the command target updates related commands multiple times in the same update cycle (e.g. by using RegisterCommandHandlers).
		/// </summary>
		public void BeginUpdateCommand()
		{
			commandUpdating = true;
		}

		/// <summary>
		/// Notifies command target that a CommandBarsManager update cycle has ended. 
		/// Only use this method in conjuction with BeginUpdateCommand().
		/// </summary>
		public void EndUpdateCommand()
		{
			commandUpdating = false;
		}

		/// <summary>
		/// Registers command handlers that apply to a specified command. 
		/// The commandGroup is useful in non-GUI standalone command target components, whilst it is likely to be ignored by control command targets (such as the HierarchyControl). 
		/// You typically call this method from your component's name.
		/// </summary>
		/// <param name="commandName">A name of a command</param>
		/// <param name="commandGroup">A command group as registered by an application CommandsBarsManager</param>
		/// <param name="invoke">A command handler called when the command is invoked (e.g. via a shortcut or a toolbar button)</param>
		/// <param name="update">A command handler called when the command is updated (i.e. when the command needs to represent its actual state graphically)</param>
		public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update)
		{
			// This control does not accept registered handlers; commands reach it only through
			// UpdateCommand and InvokeCommand.
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Processes the UpdateCommand method for a specific instance of a command and updates its appearance.
		/// </summary>
		/// <param name="command">The ICommand that raised the event.</param>
		/// <param name="instance">Specific instance of a command such as menu command, toolbar button, etc.</param>
		public CommandStatus UpdateCommand(ICommand command, object instance)
		{
			// The status stays NotProcessed unless command_Update handles the command.
			CommandStatus status = CommandStatus.NotProcessed;
			command_Update(command, ref status, instance);
			return status;
		}

		/// <summary>
		/// Processes the InvokeCommand method for a specific instance of a command, such as a button click or a keyboard shortcut.
		/// </summary>
		/// <param name="command">The ICommand that raised the event.</param>
		/// <param name="instance">Specific instance of a command such as menu command, toolbar button, etc.</param>
		public CommandStatus InvokeCommand(ICommand command, object instance)
		{
			CommandStatus status = CommandStatus.NotProcessed;
			command_Invoke(command, ref status, instance);
			return status;
		}
#endregion

		#region Navigation

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public bool CanNavigateBack
		{
			// Example: with 3 entries and index 2, back is possible and forward is not; with index
			// 0, only forward is possible.
			get { return navigationHistory.Count > 0 && navigationIndex > 0; }
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public bool CanNavigateForward
		{
			get { return navigationHistory.Count > 0 && 
					navigationIndex + 1 < navigationHistory.Count; }
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// A value indicating whether a user has to stop navigating(with arrow keys, mouse, etc.) to invoke SelectionChanged in 1/3 second.
		/// </summary>
		public bool NavigationWait
		{
			get { return navigationWait; }
			set { navigationWait = value; }
		}
		#endregion

		#region Other

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void UpdateNodesText()
		{
			// Walks from the first node along NextNode links and copies each INode's current Text
			// into the caption; placeholders, having no Tag, are skipped.
			for (Node node=this.GetFirstNode(); node != null; node = node.NextNode)
			{
				INode anode = node.Tag as INode;
				if (anode != null)
					node.Text = anode.Text;
			}
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void NavigateBack()
		{
			NavigateInternal(false);
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void NavigateForward()
		{
			NavigateInternal(true);
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void RefreshNode()
		{
			// Ignored while locked. The refresh only starts here; the tree is rebuilt through the
			// hierarchy's RefreshStarted and Refreshed events.
			Node treeNode = GetSelectedTreeNode();
			if (treeNode == null || this.Locked)
				return;
			INode nodeTag = (INode)treeNode.Tag;
			if (nodeTag == null)
				return;
			nodeTag.ParentHierarchy.StartRefresh(nodeTag);
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void CancelOperation()
		{
			// stop loading
			for (int i = 0; i < workingHierarchies.Count; i++ )
			{
				IHierarchy hy = workingHierarchies[i];
				hy.StopRefresh();
			}
			CollapseUnfoldingNode();

			AddWaitingNode(GetTreeNode(unfoldingNode));
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		public void ClearHierarchies()
		{
			// Detaches every hierarchy, empties both maps, the hierarchy list, the tree and the
			// navigation history, then raises CanNavigateChanged.
			ICollection keys = nodesByHierarchy.Keys;
			foreach (IHierarchy hy in keys)
				this.UnregisterHierarchyEvents(hy);
			lock (treeNodesByNode.SyncRoot)
				treeNodesByNode.Clear();
			lock (nodesByHierarchy.SyncRoot)
				nodesByHierarchy.Clear();
			lock (hierarchies.SyncRoot)
				hierarchies.Clear();
			this.Nodes.Clear();
			NodeContentCleared(false);

			navigationHistory.Clear();
			this.OnCanNavigateChanged();
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		public void SetTopNode(INode node)
		{
			Node treeNode = GetTreeNode(node);
			if (treeNode != null)
				base.SetTopNode(treeNode, false, true);
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="visible"></param>
		public void SetNodeVisible(INode node, bool visible)
		{
			Node treeNode = GetTreeNode(node);
			if (treeNode != null)
				treeNode.Visible = visible;
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="checkState"></param>
		public void SetTreeNodesChecked(INode node, WinCheckState checkState)
		{
			// Changes check states only visually: updatingState keeps the check handlers quiet, no
			// NodeStateChanged is raised, and ancestors are not recalculated. A null node applies
			// the state to each root.
			updatingState = true;
			if (node == null)
			{
				foreach (Node tn in this.Nodes)
				{
					InternalSetTreeNodeChecked(tn, checkState, false);
				}
			}
			else
			{
				Node treeNode = GetTreeNode(node);
				if (treeNode != null)
					InternalSetTreeNodeChecked(treeNode, checkState, false);
			}
			updatingState = false;
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <returns></returns>
		public INode GetSelectedNode()
		{
			Node treeNode = GetSelectedTreeNode();
			return treeNode != null ? (INode)treeNode.Tag : null;
		}

		/// <summary>
		/// Interface implementation of IHierarchyWindow.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public System.Windows.Forms.IDataObject CreateDataObject(INode node)
		{
			// The node must implement IHierarchyDropSource; DataObjectCreated subscribers may
			// replace the object returned.
			IDataObject dataObject = ((IHierarchyDropSource)node).CreateDataObject();
			OnDataObjectCreated(node, ref dataObject);
			return dataObject;
		}

		public void CopyNodes()
		{
			// For several nodes, copies only if every node has a data object; it gathers each
			// object's "CF_DATA_OBJECT_ID" string and puts the list on the clipboard under
			// "CF_DATA_OBJECT_IDS". For one node it copies its data object, or its caption when it
			// has none.
			IList<INode> nodes = this.SelectedNodes;
			int cnt = nodes.Count;
			if (cnt == 0)
				return;
			if (cnt > 1)
			{
				foreach (INode node in nodes)
					if (!((IHierarchyDropSource)node).HasDataObject)
						return;
				List<string> ids = new List<string>(nodes.Count);
				foreach (INode node in nodes)
				{
					IDataObject dataObject = ((IHierarchyDropSource)node).CreateDataObject();
					if (dataObject == null)
						continue;
					object data = dataObject.GetData("CF_DATA_OBJECT_ID");
					if (data != null)
					 	ids.Add((string)data);
				}
				MiscUtils.SetDataToClipboard(ids, System.Windows.Forms.DataFormats.GetFormat("CF_DATA_OBJECT_IDS").Name);
			}
			else
			{
				INode node = nodes[0];
				object data = string.Empty;
				if (node != null)
				{
					if (((IHierarchyDropSource)node).HasDataObject)
					{
						IDataObject dataObject = CreateDataObject(node);
						if (dataObject != null)
							data = dataObject;
					}
					else
						data = node.Text;
				}
				if (data != null)
					MiscUtils.SetDataToClipboard(data, true);
			}
		}
#endregion

		#region WinForms events

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="keyData"></param>
		/// <returns></returns>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// While locked, every dialog key is swallowed; Escape first ends an active label edit
			// and is consumed if one was active.
			if (this.Locked || (keyData == Keys.Escape && this.EndEditLabel()))
				return true;

			// userAction lets arrow-key selections pass BeforeSelect. processingDialogKey makes
			// NavigationSelectionChanged ignore them, so they reach the history only through
			// navigationTimer when NavigationWait is on.
			userAction = true;
			processingDialogKey = true;
			try
			{
				return base.ProcessDialogKey(keyData);
			}
			finally
			{
				userAction = false;
				processingDialogKey = false;
			}
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// With checkboxes on, a space typed when no search is in progress is left to
			// OnKeyDown, which toggles the checkbox, and is not added to the search text.
			if (this.Locked || (this.NodeCheckMode != NodeCheckMode.None && 
				findText.Length == 0 && Char.IsWhiteSpace(e.KeyChar)))
				return;
			base.OnKeyPress(e);

			findText.Append(e.KeyChar);
			// Stop then Start restarts the full interval, so the buffer is kept as long as keys
			// arrive less than a second apart.
			if (findTimer.Enabled)
			{
				findTimer.Stop();
				findTimer.Start();
			}
			else
				findTimer.Start();

			NavigationFindNode();
		}
	
		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="charCode"></param>
		/// <returns></returns>
		protected override bool IsInputChar(char charCode)
		{
			// Every character is treated as input so type-ahead search sees all keys.
			return true;
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// While locked, clicks are ignored completely, so the mouse cannot select or expand
			// anything.
			if (this.Locked)
				return;

			userAction = true;
			try
			{
				base.OnMouseDown(e);
			}
			finally
			{
				userAction = false;
			}
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// AutoEdit is switched off when focus arrives and back on at the next mouse button
			// release.
			AutoEdit = true;
		}

		/// <summary>
		/// Overridden
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGotFocus(EventArgs e)
		{
			AutoEdit = false;
			// Clearing userAction during focus handling makes BeforeSelect cancel any selection
			// the base class tries while taking focus, unless it is forced.
			bool oldAction = userAction;
			userAction = false;
			base.OnGotFocus(e);
			userAction = oldAction;
		}

		/// <summary>
		/// Overridden
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			this.EndEditLabel();
			base.OnMouseWheel(e);
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// A locked empty tree paints the loading text in OnPaint; repainting redraws it for
			// the new size.
			if (Locked && Nodes.Count == 0)
				Refresh();
		}

		/// <summary>
		/// Overridden
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Delete, F2 and F5 act only when the containing form is modal. Multiply is swallowed.
			// Space toggles the selected node's checkbox when checkboxes are on and no modifier is
			// held.
			Form form = this.FindForm();
			bool isFormModal = (form != null && form.Modal);
			INode node = GetSelectedNode();
			switch (e.KeyCode)
			{
				case Keys.Multiply:
					e.Handled = true;
					break;

				case Keys.Space:
					if (e.Modifiers != Keys.None || this.NodeCheckMode == NodeCheckMode.None || base.SelectedNode == null)
						break;
					base.SelectedNode.Checked = !base.SelectedNode.Checked;
					break;

				case Keys.Delete:
					if (!isFormModal || readOnly || e.Modifiers != Keys.None)
						break;
					this.DeleteNode(node);
					break;
	
				// Return raises NodeDoubleClick even with modifiers held; if the node's own
				// OnDoubleClick returns false and there are no modifiers, the node's expansion is
				// toggled.
				case Keys.Return:
					if (node != null)
						this.OnNodeDoubleClick(node.ParentHierarchy, node);
					if (node == null || e.Modifiers != Keys.None || node.OnDoubleClick())
						break;
					Node treeNode = GetTreeNode(node);
					if (treeNode == null)
						break;
					treeNode.Toggle();
					break;

				case Keys.F2:
					if (!isFormModal || node == null || e.Modifiers != Keys.None)
						break;
					this.EditNodeText(node);
					break;

				case Keys.F5:
					if (isFormModal && e.Modifiers == Keys.None)
						this.RefreshNode();
					break;
			}
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			// The Apps key or Shift+F10 opens the popup below the centre of the selected node, the
			// keyboard counterpart of a right click.
			if(e.KeyCode == Keys.Apps && e.Modifiers == Keys.None ||
				(e.KeyCode == Keys.F10 && e.Modifiers == Keys.Shift))
			{
				INode node = GetSelectedNode();
				if(node != null)
				{
					Node selectedTreeNode = GetSelectedTreeNode();
					Point p = new Point(selectedTreeNode.Bounds.Left + selectedTreeNode.Bounds.Width / 2, selectedTreeNode.Bounds.Bottom);
					ShowPopupMenu(PointToScreen(NodePointToClient(p)));
					
					e.Handled = true;
				}
			}
			base.OnKeyUp(e);
		}

		/// <summary>
		/// Overridden
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if(this.Locked && this.Nodes.Count == 0)
			{
				// Shown while a hierarchy is loading into an empty tree.
				e.Graphics.DrawString(StringsRes.TreeNodeLoading + "...", this.Font, System.Drawing.Brushes.Black, DrawRectangle);
			}
		}
#endregion

		#region Internal events

		/// <summary>
		/// Indicates that tree nodes selection is changed.
		/// </summary>
		protected virtual void OnSelectionChanged()
		{
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}
#endregion

#region Helpers

		/// <summary>
		/// Case-insensitive prefix search in display order starting at treeNode, wrapping to the
		/// first node once if the end is reached. Example: nodes "Alpha", "Beta", "Bravo", start
		/// "Bravo", text "a": Bravo fails, the end is reached, the scan wraps and returns Alpha.
		/// Null if nothing matches.
		/// </summary>
		private Node FindTreeNodeByText(Node treeNode, string findText)
		{
			bool processedFromTop = false;
			if (treeNode == null)
			{
				processedFromTop = true;
				treeNode = GetFirstNode();
			}
			while (treeNode != null)
			{
				if (String.Compare(treeNode.Text, 0, findText, 0, findText.Length, true) == 0)
					return treeNode;
				treeNode = treeNode.NextDisplayedNode;
				if (!processedFromTop && treeNode == null)
				{
					processedFromTop = true;
					treeNode = GetFirstNode();
				}
			}
			return null;
		}

		/// <summary>
		/// Null or already selected nodes are ignored; forceToSelect lets the selection past
		/// BeforeSelect, and the third argument keeps other selected nodes only when clearSelection
		/// is false.
		/// </summary>
		private void SelectTreeNode(Node nodeToSelect, bool clearSelection)
		{
			if (nodeToSelect != null && !nodeToSelect.IsSelected)
			{
				forceToSelect = true;
				try
				{
					SelectNode(nodeToSelect, false, !clearSelection);
				}
				finally
				{
					forceToSelect = false;
				}
			}
		}

#endregion

		#region Hierarchy events

		/// <summary>
		/// Node moved event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HierarchyNodeMoved(object sender, NodeAddedEventArgs e)
		{
			// Queued while a refresh holds the internal lock, so the tree is not changed under a
			// hierarchy in mid-refresh; DoOperations replays the queue in the same order.
			if (this.LockedInternal)
				operations.Add(new InternalOperation("NodeMovedOperation", e));
			else
				DoHierarchyNodeMoved(e);
		}

		/// <summary>
		/// Node added event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HierarchyNodeAdded(object sender, NodeAddedEventArgs e)
		{
			if (this.LockedInternal)
				operations.Add(new InternalOperation("NodeAdded", e));
			else
				DoHierarchyNodeAdded(e);
		}
		
		/// <summary>
		/// Node deleted event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HierarchyNodeDeleted(object sender, NodeEventArgs e)
		{
			if (this.LockedInternal)
				operations.Add(new InternalOperation("NodeDeleted", e));
			else
				DoHierarchyNodeDeleted(e);
		}

		/// <summary>
		/// Node changed event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HierarchyNodeChanged(object sender, NodeEventArgs e)
		{
			if (this.LockedInternal)
				operations.Add(new InternalOperation("NodeChanged", e));
			else
				DoHierarchyNodeChanged(e);
		}

		private void HierarchyNodeChildrenRemoved(object sender, NodeEventArgs e)
		{
			if (this.LockedInternal)
				operations.Add(new InternalOperation("NodeChildrenRemoved", e));
			else
				this.DoHierarchyNodeChildrenRemoved(e);
		}

		private void HierarchyNodeChildrenInvalidated(object sender, NodeEventArgs e)
		{
			// Not queued: the loading caption timer is stopped and the parent's children are added
			// at once; nodes already mapped are left as they are.
			waitNodeTimer.Stop();
			GetChildren(e.Hierarchy, e.Node);
		}

		/// <summary>
		/// An Async Error event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HierarchyAsyncError(object sender, HierarchyAsyncErrorEventArgs e)
		{
			// When the error allows continuing, HierarchyError subscribers may set ErrorAction.
			// For any action other than Continue, the node is added to errorNodes and the handler
			// returns without unlocking. handled is true only when no subscriber exists.
			bool handled = true;
			if (e.CanContinue)
			{
				handled = !OnHierarchyError(e);
				if (e.ErrorAction != HierarchyErrorAction.Continue)
				{
					if (e.Node != null)
					{
						if (errorNodes == null)
							errorNodes = new List<INode>();
						errorNodes.Add(e.Node);
					}
					return;
				}
			}
			else
				this.OnHierarchyError(e);
			
			waitNodeTimer.Stop();
			
			// The exception is shown to the user only when no subscriber took it (or it cannot
			// continue) and the operation was not cancelled; otherwise it is only written to the
			// trace.
			if (handled && (e.AsyncOperation == null || !e.AsyncOperation.CancelRequested))
				ServiceManager.HandleException(this, e.Exception);
			else
			{
				int level = Tracer.Enter("HierarchyControl.HierarchyAsyncError" +
					(e.AsyncOperation == null ? string.Empty :
					" on AsyncOperation.Name == " + e.AsyncOperation.Name));
				Tracer.WriteException(e.Exception);
				Tracer.Leave(level);
			}

			IHierarchy hierarchy = (IHierarchy)sender;
			// The failed hierarchy's queued events are dropped, the unfolding node is collapsed
			// and gets its caption and placeholder back so it can be expanded again, and any
			// pending check-all is abandoned.
			ClearOperations(hierarchy);
			if (hierarchy == unfoldingHierarchy)
			{
				this.CollapseUnfoldingNode();
				// Get tree node by unfolding list, not ordinary node by INode
				Node treeNode = GetTreeNode(unfoldingNode);
				if (treeNode != null)
				{
					treeNode.Text = unfoldingNode.Text;
					AddWaitingNode(treeNode);
				}
			}
			if (hierarchiesToCheck.Contains(hierarchy))
				hierarchiesToCheck.Remove(hierarchy);
			checkAfterRefreshed = null;
			
			// Unlocks with afterError true so Unlock subscribers can tell a failed load from a
			// normal one.
			this.UnlockTree(hierarchy, true);
			if (workingHierarchies.Count == 0)
				this.DoOperations();
		}

		private void HierarchyRefreshStarted(object sender, NodeEventArgs e)
		{
			// Snapshot for HierarchyRefreshed. With no selection the caption is empty and the
			// parent and index keep their previous values.
			Node treeNode = this.GetSelectedTreeNode();
			this.refreshingNodeText = string.Empty;
			if (treeNode != null)
			{
				refreshingParentTreeNodeIndex = treeNode.Index;
				this.refreshingParentTreeNode = treeNode.Parent;
				this.refreshingNodeText = treeNode.Text;
			}
			LockTree(e.Hierarchy);
		}

		private void HierarchyRefreshed(object sender, EventArgs e)
		{
			// True when this is the last working hierarchy. Only then are queued events replayed
			// and the first-root fallback selection applied.
			bool internalOperations = workingHierarchies.Count <= 1;

			Node selectedTreeNode = null;
			this.BeginUpdate();
			try
			{
				if (internalOperations)
					DoOperations();

				IHierarchy hierarchy = (IHierarchy)sender;

				if (this.NodeCheckMode != NodeCheckMode.None)
				{
					CheckNodesOnRefreshed(hierarchy);
					if (this.NodeCheckMode == NodeCheckMode.VisibleState)
						checkActionNode = null;
				}

				// An unfold has finished. The caption is restored, removing the loading suffix.
				// The node is expanded only if real children replaced the placeholder, and
				// canExpand lets that Expand past BeforeExpand.
				if (unfoldingHierarchy == hierarchy)
				{
					// Get tree node by unfolding list, not ordinary node by INode
					Node treeNode = GetTreeNode(unfoldingNode);
					if (treeNode != null)
					{
						treeNode.Text = unfoldingNode.Text;
						if (this.GetWaitNode(treeNode) == null)
						{
							canExpand = true;
							try
							{
								treeNode.Expand();
							}
							finally
							{
								canExpand = false;
							}
						}
					}
					unfoldingNode = null;
					unfoldingHierarchy = null;
					if (this.FocusNode != null)
						selectedTreeNode = this.FocusNode;
				}
				else 
				{
					if (refreshingParentTreeNode != null)
					{
						// The parent recorded before the refresh no longer belongs to the tree;
						// the method returns here and the finally block still unlocks the tree and
						// ends the update.
						if (refreshingParentTreeNode.TreeControl == null ||
							refreshingParentTreeNode.VC == null)
						{
							if (this.Nodes.Count > 0)
								selectedTreeNode = this.Nodes[0];
							return;
						}
					}
					// Restores the selection in order: a child with the old caption, else the
					// child at the old index, else the last child, else the parent. Example: the
					// old index 3 with 2 children left selects index 1; no children left selects
					// the parent.
					if (refreshingParentTreeNode == null || refreshingParentTreeNode.IsExpanded)
					{
						int parentNodesCount;
						NodeCollection nodes = refreshingParentTreeNode == null ? this.Nodes :refreshingParentTreeNode.Nodes;
						if (refreshingParentTreeNodeIndex >= 0)
						{
							foreach (Node treeNode in nodes)
								if (treeNode.Text == refreshingNodeText)
								{
									selectedTreeNode = treeNode;
									break;
								}
							if (selectedTreeNode == null)
							{
								parentNodesCount = nodes.Count;
								if (refreshingParentTreeNodeIndex < parentNodesCount)
									selectedTreeNode = nodes[refreshingParentTreeNodeIndex];
								else if (parentNodesCount > 0)
									selectedTreeNode = nodes[parentNodesCount - 1];
								else 
									selectedTreeNode = refreshingParentTreeNode;
							}
						}
					}
					else if (refreshingParentTreeNode.IsExpanded == false)
						selectedTreeNode = refreshingParentTreeNode;

					// Reset so a later refresh does not reuse this snapshot.
					refreshingParentTreeNodeIndex = -1;
					refreshingNodeText = string.Empty;
				}
				if (!allowHasNoSelection && internalOperations && selectedTreeNode == null && 
					SelectedNodes.Count == 0 && Nodes.Count > 0)
					selectedTreeNode = Nodes[0];
				SelectTreeNode(selectedTreeNode, true);
			}
			finally
			{
				// Unlocking in finally releases the tree even when reselection throws.
				UnlockTree((IHierarchy)sender, false);
				EndUpdate();
			}
		}
		#endregion

		private void DoHierarchyNodeChanged(NodeEventArgs e)
		{
			this.UpdateTreeNode(e.Node);
		}

		/// <summary>
		/// Does processing of the node added.
		/// </summary>
		private void DoHierarchyNodeAdded(NodeAddedEventArgs e)
		{
			// A null ParentNode means a root of the hierarchy, placed under its host node. If the
			// parent still holds only its placeholder, its children are not loaded yet, so the new
			// node is skipped and appears when the parent is first expanded.
			INode parentNode = e.ParentNode == null ? (INode)this.nodesByHierarchy[e.Hierarchy] : e.ParentNode;
			Node parentTreeNode = GetTreeNode(parentNode);
			if (GetWaitNode(parentTreeNode) == null)
				AddTreeNode(e.NewNode, parentNode, e.PreviousSiblingNode);
		}

		/// <summary>
		/// Does processing of the node moved.
		/// </summary>
		private void DoHierarchyNodeMoved(NodeAddedEventArgs e)
		{
			// Moves the existing tree node with its subtree and mapping: it is removed and
			// reinserted after the previous sibling under the new parent, and the selection is
			// restored if the moved node or one of its descendants was selected.
			Node treeNodeForNewNode = GetTreeNode(e.NewNode);
			if (treeNodeForNewNode == null)
				return;

			/**
			 * We move only selected nodes or nodes inside the selected,
			 * so we search for a selected node for restoring selection after move.
			 **/
			INode nodeToSelect = null;
			if (treeNodeForNewNode.IsSelected)
				nodeToSelect = (INode)treeNodeForNewNode.Tag;
			else 
			{
				Node selectedNode = this.GetSelectedTreeNode();
				if(selectedNode != null && IsOneOfChildren(treeNodeForNewNode, selectedNode))
				{
					if(selectedNode.IsSelected)
						nodeToSelect = (INode)selectedNode.Tag;
				}
			}
			
			removingTreeNode = true;
			try
			{
				treeNodeForNewNode.Remove();
			}
			finally
			{
				removingTreeNode = false;
			}

			INode parentNode = e.ParentNode == null ? (INode)this.nodesByHierarchy[e.Hierarchy] : e.ParentNode;
			Node parentTreeNode = GetTreeNode(parentNode);
			Node siblingTreeNode = e.PreviousSiblingNode == null ? null : GetTreeNode(e.PreviousSiblingNode);
			AddTreeNodeToCollection(treeNodeForNewNode,
				siblingTreeNode,
				parentTreeNode == null ? Nodes : parentTreeNode.Nodes);

			if (nodeToSelect != null)
			{
				this.SelectNode(nodeToSelect, true);
				this.Refresh();
				EnsureDisplayed(treeNodeForNewNode);
			}
		}
		
		/// <summary>
		/// Does processing of the node deleted.
		/// </summary>
		private void DoHierarchyNodeDeleted(NodeEventArgs e)
		{
			// Ends label editing on the node, removes the first nested hierarchy hosted by it,
			// then chooses a neighbour to select before the tree node is deleted.
			Node treeNode = GetTreeNode(e.Node);
			if (treeNode == LabelEditNode)
				EndEditLabel();

			// deleting nested hierarchy...
			foreach (IHierarchy hy in nodesByHierarchy.Keys)
				if (nodesByHierarchy[hy] == e.Node)
				{
					this.RemoveHierarchy(hy);
					break;
				}

			// delete tree nodes...
			Node nextOrPreviousTreeNode = null;
			bool parentIsExpanded = false;
			if (treeNode != null)
			{
				parentIsExpanded = treeNode.Parent == null || treeNode.Parent.IsExpanded;
				// Neighbour choice: the next sibling if there is one; otherwise the nearest
				// previous displayed node that is a sibling or the parent. Example: deleting the
				// last of three children selects the second; deleting an only child selects the
				// parent.
				if (parentIsExpanded)
				{
					// another try to choose next or previous node...
					Node parTreeNode = treeNode.Parent;
					int ind = treeNode.ParentNodes.IndexOf(treeNode) + 1;
					Node nextNode = ind < treeNode.ParentNodes.Count ? treeNode.ParentNodes[ind] : null;
					while (nextNode != null && nextNode.Parent == treeNode)
					{
						nextNode = nextNode.NextDisplayedNode;
					}
					if (nextNode == null || nextNode.Parent != treeNode.Parent)
					{
						Node prevNode = treeNode.PreviousDisplayedNode;
						while (prevNode != null && prevNode != treeNode.Parent && prevNode.Parent != treeNode.Parent)
						{
							prevNode = prevNode.PreviousDisplayedNode;
						}
						nextOrPreviousTreeNode = prevNode;
					}
					if (nextOrPreviousTreeNode == null)
						nextOrPreviousTreeNode = nextNode;
				}
			}
			this.DeleteNodeRecursive(e.Node);
			// The neighbour is selected only when the deletion left nothing selected. With the
			// tree empty, OnAfterSelectionChanged is raised directly so listeners learn the
			// selection is gone.
			if (parentIsExpanded && this.SelectedNodes.Count == 0)
			{
				forceToSelect = true;
				try
				{
					if (nextOrPreviousTreeNode != null)
						SelectNode(nextOrPreviousTreeNode, false, false);
					else if (Nodes.Count > 0)
						SelectNode(Nodes[0], false, false);
					else 
						OnAfterSelectionChanged();
				}
				finally
				{
					forceToSelect = false;
				}
			}
			// An empty tree cannot navigate, so the history is cleared and CanNavigateChanged
			// raised.
			if (Nodes.Count == 0)
			{
				if (navigationHistory != null)
				{
					navigationHistory.Clear();
					OnCanNavigateChanged();
				}
			}
		}

		private void DoHierarchyNodeChildrenRemoved(NodeEventArgs e)
		{
			// lockedSilently makes events raised during this removal queue up, without the cursor
			// change and Lock event of a real lock.
			lockedSilently = true;
			try	
			{
				INode parentNode = e.Node;
				NodeCollection parentTreeNodes = null;
				// Parent resolution: the event's node, else the hierarchy's host node, else the
				// top-level collection when the hierarchy has no host.
				if (parentNode == null)
				{
					parentNode = (INode)this.nodesByHierarchy[e.Hierarchy];
					if (parentNode == null)
						parentTreeNodes = this.Nodes;
				}
				Node parentTreeNode = null;
				if (parentTreeNodes == null)
				{
					parentTreeNode = GetTreeNode(parentNode);
					if (parentTreeNode != null)
						parentTreeNodes = parentTreeNode.Nodes;
				}

				this.BeginUpdate();
				try
				{
					// All children are deleted; only the last one forces a selection update.
					if (parentTreeNodes != null)
						while(parentTreeNodes.Count > 0)
							this.DeleteTreeNodeRecursive(parentTreeNodes[0], parentTreeNodes.Count == 1);
					if(parentTreeNode != null)
					{
						// Expandable parents get a placeholder back. IsExpanded is read before
						// Collapse because AfterCollapse sets it to false. A parent that was
						// expanded is then re-expanded empty with forceToExpand, so no load is
						// started.
						if (this.CanAddWaitingNode(parentNode))
							this.AddWaitingNode(parentTreeNode);
						bool expandAgain = parentNode.IsExpanded;
						parentTreeNode.Collapse();
						try
						{
							if(expandAgain)
							{
								parentTreeNode.Nodes.Clear();
								forceToExpand = true;
								parentTreeNode.Expand();
								forceToExpand = false;
							}
						}
						finally
						{
							forceToExpand = false;
						}
					}
				}
				finally
				{
					EndUpdate();
				}
				if (Nodes.Count == 0 && navigationHistory != null)
				{
					navigationHistory.Clear();
					OnCanNavigateChanged();
				}
			}
			finally
			{
				lockedSilently = false;
			}
		}

		/// <summary>
		/// Does delayed operations after refreshing.
		/// </summary>
		private void DoOperations()
		{
			// Runs the queue front first and removes each entry after handling it, inside one
			// BeginUpdate/EndUpdate pair; if a handler throws, that entry stays at the head.
			this.BeginUpdate();
			try
			{
				while (operations.Count > 0)
				{
					InternalOperation operation = operations[0];
					switch (operation.Name)
					{
						case "NodeAdded":
							DoHierarchyNodeAdded((NodeAddedEventArgs)operation.Args);
							break;
						case "NodeDeleted":
							DoHierarchyNodeDeleted((NodeEventArgs)operation.Args);
							break;
						case "NodeChanged":
							DoHierarchyNodeChanged((NodeEventArgs)operation.Args);
							break;
						case "NodeMovedOperation":
							DoHierarchyNodeMoved((NodeAddedEventArgs)operation.Args);
							break;
						case "NodeChildrenRemoved":
							DoHierarchyNodeChildrenRemoved((NodeEventArgs)operation.Args);
							break;
					}
					operations.RemoveAt(0);
				}
			}
			finally
			{
				this.EndUpdate();
			}
		}

		/// <summary>
		/// Clear operations on the specified hierarchy.
		/// </summary>
		/// <param name="hierarchy"></param>
		private void ClearOperations(IHierarchy hierarchy)
		{
			// Removes every queued event whose hierarchy matches; i is decremented after a removal
			// so the entry shifted into that slot is still checked.
			InternalOperation removingOperation;
			IHierarchy operationHierarchy;
			for (int i = 0; i < operations.Count; i++ )
			{
				removingOperation = operations[i];
				operationHierarchy = null;
				if (removingOperation.Args is NodeAddedEventArgs)
					operationHierarchy = 
						(removingOperation.Args as NodeAddedEventArgs).Hierarchy;
				else if (removingOperation.Args is NodeEventArgs)
					operationHierarchy = 
						(removingOperation.Args as NodeEventArgs).Hierarchy;
				if (operationHierarchy == hierarchy)
				{
					operations.Remove(removingOperation);
					i--;
				}
			}
		}

		/// <summary>
		/// Returns whether an edit was in progress, and ends it through the base overload when
		/// there was one.
		/// </summary>
		private bool EndEditLabel()
		{
			if (this.LabelEditNode != null)
			{
				EndEditLabel(true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the first level of the childs.
		/// </summary>
		/// <param name="hierarchy"></param>
		/// <param name="parentNode"></param>
		private void GetChildren(IHierarchy hierarchy, INode parentNode)
		{
			// A null parentNode asks the hierarchy for its roots and attaches them under the host
			// node. If no children arrive and the placeholder is still there, it is removed so the
			// node shows as a leaf.
			INode parNode = parentNode == null ? (INode)nodesByHierarchy[hierarchy] : parentNode;
			Node parTreeNode = GetTreeNode(parNode);
			IList childs = null;
			this.BeginUpdate();
			try 
			{
				childs = hierarchy.GetChildren(parentNode);
				if (childs != null)
				{
					for (int i = 0; i < childs.Count; i++)
						AddTreeNode((INode)childs[i], parNode);
				}
			}
			finally
			{
				EndUpdate();
				if ((childs == null || childs.Count == 0) &&
					GetWaitNode(parTreeNode) != null)
					parTreeNode.Nodes.Clear();
			}
		}

		/// <summary>
		/// Gets all levels of childs.
		/// </summary>
		/// <param name="hierarchy"></param>
		/// <param name="parentNode"></param>
		private void GetChildrenRecursive(IHierarchy hierarchy, INode parentNode)
		{
			// Does nothing while the hierarchy is refreshing, since the results will arrive
			// through its events. Children whose INode says they were expanded are expanded and
			// loaded too, restoring the saved expansion.
			if (hierarchy.IsRefreshing)
				return;
			INode parNode = parentNode == null ? (INode)nodesByHierarchy[hierarchy] : parentNode;
			Node parTreeNode = GetTreeNode(parNode);
			IList childs = hierarchy.GetChildren(parentNode);
			this.BeginUpdate();
			try
			{
				if (childs != null)
				{
					for (int i = 0; i < childs.Count; i++)
					{
						INode node = (INode)childs[i];
						Node treeNode = AddTreeNode(node, parNode);
						if (node.IsExpanded && treeNode != null)
						{
							treeNode.Expand();
							GetChildrenRecursive(node.ParentHierarchy, node);
						}
					}
				}
			}
			finally
			{
				this.EndUpdate();
			}
			if ((childs == null || childs.Count == 0) &&
				GetWaitNode(parTreeNode) != null)
				parTreeNode.Nodes.Clear();
		}

		/// <summary>
		/// Throws OperationAbortedException while refreshing; HierarchyControl_BeforeExpand catches
		/// it and restores the placeholder. A child count of -1 means the load is asynchronous: the
		/// node is recorded and HierarchyRefreshed finishes the work.
		/// </summary>
		private void UnfoldNode(IHierarchy hierarchy, INode parentNode)
		{
			if (hierarchy.IsRefreshing)
				throw new OperationAbortedException();
			int nodeCount = hierarchy.GetChildCount(parentNode);
			if (nodeCount == -1)
			{
				INode node = parentNode == null ? (INode)nodesByHierarchy[hierarchy] : parentNode;
				unfoldingNode = node;
				unfoldingHierarchy = hierarchy;
			}
			else
			{
				// Synchronous case: children are loaded now. If a placeholder is still present it
				// is removed.
				GetChildrenRecursive(hierarchy, parentNode);
				INode node = parentNode == null ? (INode)nodesByHierarchy[hierarchy] : parentNode;
				Node parTreeNode = GetTreeNode(node);
				if (parTreeNode != null)
				{
					if (GetWaitNode(parTreeNode) != null)
						parTreeNode.Nodes.Clear();
					else
					{
						// only for treenodes which is not wait-node!
						// in this case canExpand don't set on true, then Expand method don't send event BeforeExpand
						this.canExpand = true;
						try
						{
							parTreeNode.Expand();
						}
						finally
						{
							canExpand = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets TreeNode by node.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private Node GetTreeNode(INode node)
		{
			// Null and unmapped nodes both give null.
			if (node == null)
				return null;
			return (Node)treeNodesByNode[node];
		}

		/// <summary>
		/// Locks tree while tree nodes are expanded.
		/// </summary>
		/// <param name="hierarchy"></param>
		private void LockTree(IHierarchy hierarchy)
		{
			// Only the first lock raises Lock, disables user expand/collapse and shows the wait
			// cursor; further hierarchies just join the list.
			bool raiseLock = workingHierarchies.Count == 0;
			workingHierarchies.Add(hierarchy);
			if (raiseLock)
			{
				this.CanUserExpandCollapse = false;
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				OnLock();
			}
		}

		/// <summary>
		/// Unlocks tree while tree nodes are expanded.
		/// </summary>
		/// <param name="hierarchy"></param>
		private void UnlockTree(IHierarchy hierarchy, bool afterError)
		{
			// An unlock with no working hierarchies is ignored. The last unlock re-enables the
			// tree, replays queued events, raises Unlock and repaints an empty tree to remove the
			// loading text.
			if (workingHierarchies.Count == 0)
				return;
			workingHierarchies.Remove(hierarchy);
			if (workingHierarchies.Count == 0)
			{
				this.CanUserExpandCollapse = true;
				this.Cursor = System.Windows.Forms.Cursors.Arrow;
				DoOperations();
				OnUnlock(afterError);
				if (Nodes.Count == 0)
					Refresh();
			}
		}

		/// <summary>
		/// If current node being expanded appears to empty, collapses it.
		/// </summary>
		private void CollapseUnfoldingNode()
		{
			if (unfoldingNode != null)
				CollapseNode(unfoldingNode);
		}

		/// <summary>
		/// Registers events on the specified hierarchy.
		/// </summary>
		/// <param name="hierarchy"></param>
		private void RegisterHierarchyEvents(IHierarchy hierarchy)
		{
			// Attaches the nine stored handlers; each call must be balanced by
			// UnregisterHierarchyEvents or the handlers run twice.
			hierarchy.NodeMoved += nodeMovedHandler;
			hierarchy.NodeAdded += nodeAddedHandler;
			hierarchy.NodeChanged += nodeChangedHandler;
			hierarchy.NodeChildrenInvalidated += nodeChildrenInvalidatedHandler;
			hierarchy.NodeDeleted += nodeDeletedHandler;
			hierarchy.AsyncError += asyncErrorHandler;
			hierarchy.NodeChildrenRemoved += nodeChildrenRemovedHandler;
			hierarchy.RefreshStarted += refreshStartedHandler;
			hierarchy.Refreshed += refreshedHandler;
		}

		/// <summary>
		/// Removes events on the specified hierarchy.
		/// </summary>
		/// <param name="hierarchy"></param>
		private void UnregisterHierarchyEvents(IHierarchy hierarchy)
		{
			hierarchy.NodeMoved -= nodeMovedHandler;
			hierarchy.NodeAdded -= nodeAddedHandler;
			hierarchy.NodeChanged -= nodeChangedHandler;
			hierarchy.NodeChildrenInvalidated -= nodeChildrenInvalidatedHandler;
			hierarchy.NodeDeleted -= nodeDeletedHandler;
			hierarchy.AsyncError -= asyncErrorHandler;
			hierarchy.NodeChildrenRemoved -= nodeChildrenRemovedHandler;
			hierarchy.RefreshStarted -= refreshStartedHandler;
			hierarchy.Refreshed -= refreshedHandler;
		}

		/// <summary>
		/// Adds new tree node t your tree.
		/// </summary>
		/// <param name="treeNode">Tree node to add.</param>
		/// <param name="siblingTreeNode">If siblingTreeNode == null means insert as first, else insert after node.</param>
		/// <param name="treeNodes"></param>
		private void AddTreeNodeToCollection(Node treeNode, Node siblingTreeNode, NodeCollection treeNodes)
		{
			// Inserts after the sibling; a null sibling inserts at index 0, a missing or last
			// sibling appends. Example: [A,B,C] with sibling B inserts at 2, giving [A,B,X,C]. The
			// parent's expanded state is recorded and restored by Toggle if the insert changed it.
			bool parentStateExpanded = false;
			if (treeNodes.ParentNode != null)
				parentStateExpanded = treeNodes.ParentNode.IsExpanded;
			if (treeNodes.Count == 0)
				// no nodes
				treeNodes.Add(treeNode);
			else if (siblingTreeNode == null)
				// add to the beginning
				treeNodes.Insert(0, treeNode);
			else
			{
				int ind = treeNodes.IndexOf(siblingTreeNode);
				if (ind == -1 || (ind = ind + 1) == treeNodes.Count)
					// not found or last
					treeNodes.Add(treeNode);
				else
					// insert
					treeNodes.Insert(ind, treeNode);
			}
			if (treeNodes.ParentNode != null &&
				parentStateExpanded != treeNodes.ParentNode.IsExpanded)
				treeNodes.ParentNode.Toggle();
		}

		/// <summary>
		/// Adds new tree node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="parentNode"></param>
		/// <returns></returns>
		private Node AddTreeNode(INode node, INode parentNode)
		{
			// Appends at the end of the parent's children, as used when loading children in order.
			return AddTreeNode(node, parentNode, null, true);
		}

		/// <summary>
		/// Adds new tree node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="parentNode"></param>
		/// <param name="siblingNode">If siblingNode == null adds new node as first child.</param>
		/// <returns></returns>
		private Node AddTreeNode(INode node, INode parentNode, INode siblingNode)
		{
			// Positions the node after siblingNode, as used for nodes added by hierarchy events.
			return AddTreeNode(node, parentNode, siblingNode, false);
		}

		/// <summary>
		/// Adds new tree node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="parentNode"></param>
		/// <param name="siblingNode">If siblingNode == null adds new node as first child.</param>
		/// <param name="alwaysAdd">Always add at end of nodes</param>
		/// <returns></returns>
		private Node AddTreeNode(INode node, INode parentNode, INode siblingNode, bool alwaysAdd)
		{
			// An already mapped node is returned unchanged, so duplicates are never created.
			if (node == null)
				return null;
			Node treeNode = GetTreeNode(node);
			if (treeNode != null)
				return treeNode;

			NodeCollection nodes = null;
			// With a known parent its placeholder is removed and the node goes under it; a null
			// parent means the top level; a parent INode that has no tree node means the node is
			// not added and null is returned.
			Node parentTreeNode = GetTreeNode(parentNode);
			if (parentTreeNode != null)
			{
				if (this.GetWaitNode(parentTreeNode) != null)
					parentTreeNode.Nodes.Clear();
				nodes = parentTreeNode.Nodes;
			}
			else if (parentNode == null)
				nodes = this.Nodes;
			else
				return null;

			if (nodes == null)
				return treeNode;

			Node waitNode = GetWaitNode(parentTreeNode);
			if (waitNode == null)
			{
				treeNode = new Node();
				if(alwaysAdd)
					nodes.Add(treeNode);
				else
				{
					Node siblingTreeNode = GetTreeNode(siblingNode);
					AddTreeNodeToCollection(treeNode, siblingTreeNode, nodes);
				}
			}
			else
			{
				// change fake node if exists...
				treeNode = waitNode;
				treeNode.Visible = true;
				treeNode.ResetImage();
				treeNode.ResetSelectedImage();
			}

			// Tag links the tree node back to its INode; every Node-to-INode lookup in the control
			// relies on it.
			treeNode.Text = node.Text;
			treeNode.Tooltip = node.ToolTip;
			treeNode.Tag = node;
			treeNode.ImageIndex = imagesCache.GetImageIndex(node.IconIndex, node.OverlayIndex);
			treeNode.SelectedImageIndex = treeNode.ImageIndex;
			treeNode.NodeFont = node.Font;
			// Expandable nodes get a three-state checkbox. If the INode says it is expanded, it is
			// expanded without loading, and its children are expected from the caller. Otherwise
			// it gets a placeholder so the expand glyph shows and the first expand triggers a
			// load.
			if (CanAddWaitingNode(node))
			{
				if (node.IsExpanded)
				{
					forceToExpand = true;
					try
					{
						treeNode.Expand();
					}
					finally
					{
						forceToExpand = false;
					}
				}
				else
					AddWaitingNode(treeNode);
				treeNode.CheckStates = this.NodeCheckMode == NodeCheckMode.None ? 
					NodeCheckStates.Unchecked :  NodeCheckStates.ThreeStateCheck;
			}
			else
				treeNode.CheckStates = this.NodeCheckMode == NodeCheckMode.None ? 
					NodeCheckStates.Unchecked : NodeCheckStates.UncheckedCheck;
			// The new node starts Checked only when its parent is fully Checked, otherwise
			// Unchecked; updatingState keeps the check handlers from treating this as a user
			// click.
			updatingState = true;
			InternalSetTreeNodeChecked(treeNode, 
				(parentTreeNode != null && parentTreeNode.CheckState == CrownwoodCheckState.Checked) ?
				WinCheckState.Checked : WinCheckState.Unchecked, false);
			updatingState = false;

			// Registered last, so GetTreeNode finds the node only after it is fully set up.
			lock (treeNodesByNode.SyncRoot)
				treeNodesByNode.Add(node, treeNode);

			return treeNode;
		}

		private bool CanAddWaitingNode(INode node)
		{
			// Leaves get no placeholder unless they host a nested hierarchy.
			return !node.IsAlwaysLeaf || node.HasNestedHierarchy;
		}

		private void AddWaitingNode(Node parentTreeNode)
		{
			// The placeholder has no images and no checkbox. GetWaitNode recognises it only as the
			// sole child, so it is meant for nodes without real children.
			if (parentTreeNode != null && GetWaitNode(parentTreeNode) == null) 
			{
				Node node = new Node(fakeNode);
				node.Image = null;
				node.SelectedImage = null;
				node.CheckStates = NodeCheckStates.None;
				parentTreeNode.Nodes.Add(node);
			}
		}

		/// <summary>
		/// Deletes tree node and removes it from hash table.
		/// </summary>
		/// <param name="treeNode"></param>
		private void DeleteTreeNode(Node treeNode)
		{
			// The node is unmapped, then removed and disposed. removingTreeNode makes BeforeSelect
			// cancel selection changes during the removal. A placeholder has no Tag and is only
			// removed.
			if (treeNode == null)
				return;

			lock (treeNodesByNode.SyncRoot)
			{
				if (treeNode.Tag != null)
				{
					treeNodesByNode.Remove(treeNode.Tag);
				}
			}

			removingTreeNode = true;
			try
			{
				treeNode.Remove();
				treeNode.Dispose();
			}
			finally
			{
				removingTreeNode = false;
			}
		}

		/// <summary>
		/// Deletes children tree nodes recursively.
		/// </summary>
		/// <param name="parentTreeNodes"></param>
		/// <param name="hierarchy"></param>
		private void DeleteHierarchyTreeNodeRecursive(NodeCollection parentTreeNodes, IHierarchy hierarchy)
		{
			// Walks backwards so removals do not shift entries not yet visited. Nodes of the
			// hierarchy are deleted with their subtrees. Other nodes are searched, which finds a
			// nested hierarchy's roots under its host. Placeholders are skipped.
			int count = parentTreeNodes.Count - 1;
			for (int i = count; i > -1; i--)
			{
				Node node = parentTreeNodes[i];
				if(!IsWaitNode(node))
				{
					if ((object)((INode)node.Tag).ParentHierarchy == hierarchy)
						DeleteTreeNodeRecursive(node, true);
					else 
						DeleteHierarchyTreeNodeRecursive(node.Nodes, hierarchy);
				}
			}
		}

		/// <summary>
		/// Deletes parent node, after it deletes children nodes.
		/// </summary>
		/// <param name="parentTreeNode"></param>
		/// <param name="raiseSelectionChanged"></param>
		private void DeleteTreeNodeRecursive(Node parentTreeNode, bool raiseSelectionChanged)
		{
			// Children are removed depth-first before the node itself. forceToSelect is set only
			// around this node, and only when requested.
			while (parentTreeNode.Nodes.Count > 0)
				DeleteTreeNodeRecursive(parentTreeNode.Nodes[0], false);

			if (raiseSelectionChanged)
				forceToSelect = true;
			try
			{
				DeleteTreeNode(parentTreeNode);
			}
			finally
			{
				if (raiseSelectionChanged)
					forceToSelect = false;
			}				
		}

		/// <summary>
		/// Finds tree node and deletes it.
		/// </summary>
		/// <param name="parentNode">Node in our hierarchy whose tree node is deleted</param>
		private void DeleteNodeRecursive(INode parentNode)
		{
			Node parTreeNode = GetTreeNode(parentNode);
			if (parTreeNode != null)
			{
				Node nextOrPreviousTreeNode = parTreeNode.PreviousNode == null ? 
					parTreeNode.NextNode : parTreeNode.PreviousNode;

				DeleteTreeNodeRecursive(parTreeNode, true);
			}
		}

		/// <summary>
		/// Deletes Hierarchy
		/// </summary>
		/// <param name="hierarchy"></param>
		private void DeleteHierarchy(IHierarchy hierarchy)
		{
			// Removes the hierarchy's history entries (i-- keeps the index on the shifted entry)
			// and raises CanNavigateChanged only if any were removed. A registered hierarchy is
			// then detached, its tree nodes deleted and HierarchyRemoved raised.
			if (hierarchy == null)
				return;
			int initialCount = navigationHistory.Count;

			for (int i = 0; i < navigationHistory.Count; i++)
				if (navigationHistory[i].hierarchy == hierarchy)
					navigationHistory.RemoveAt(i--);
			if (initialCount != navigationHistory.Count)
				OnCanNavigateChanged();

			if (nodesByHierarchy.Contains(hierarchy))
			{
				hierarchy.HierarchyWindow = null;

				this.UnregisterHierarchyEvents(hierarchy);

				this.DeleteHierarchyTreeNodeRecursive(this.Nodes, hierarchy);

				lock (nodesByHierarchy.SyncRoot)
					nodesByHierarchy.Remove(hierarchy);
				lock (hierarchies.SyncRoot)
					hierarchies.Remove(hierarchy);
				NodeContentCleared(false);
				OnHierarchyRemoved(hierarchy);
			}
		}

		/// <summary>
		/// Updates node text, tooltip, image.
		/// Collapses and expands it if needed.
		/// Creates waiting node if needed.
		/// </summary>
		/// <param name="node"></param>
		private void UpdateTreeNode(INode node)
		{
			// Refreshes caption, tooltip, image and font. A collapsed expandable node with no
			// children gets a placeholder, and the tree's expanded state follows the INode's
			// IsExpanded through Toggle.
			Node treeNode = GetTreeNode(node);
			if (treeNode != null)
			{
				treeNode.Text = node.Text;
				treeNode.Tooltip = node.ToolTip;
				treeNode.ImageIndex = imagesCache.GetImageIndex(node.IconIndex, 
					node.OverlayIndex);
				treeNode.SelectedImageIndex = treeNode.ImageIndex;
				treeNode.NodeFont = node.Font;
				if (CanAddWaitingNode(node) && !node.IsExpanded && 
					treeNode.Nodes.Count == 0)
					AddWaitingNode(treeNode);
				if (treeNode.IsExpanded != node.IsExpanded)
					treeNode.Toggle();
			}
		}

		/// <summary>
		/// Determines whether specified node is WaitNode that is empty node.
		/// </summary>
		/// <param name="treeNode"></param>
		/// <returns></returns>
		private bool IsWaitNode(Node treeNode)
		{
			return treeNode != null && treeNode.Text.Equals(fakeNode) && treeNode.Tag == null;
		}
		
		/// <summary>
		/// Gets WaitNode that is empty node.
		/// </summary>
		/// <param name="treeNode"></param>
		/// <returns>WaitNode object if node is exists, else - returns null</returns>
		private Node GetWaitNode(Node treeNode)
		{
			// Returns the placeholder only when it is the single child. Example: a node with
			// children [placeholder] gives the placeholder; [placeholder, real] gives null.
			bool res = treeNode != null && treeNode.Nodes.Count == 1 && IsWaitNode(treeNode.Nodes[0]); 
			if (!res)
				return null;
			return treeNode.Nodes[0];
		}

		private void ShowPopupMenu(Point position)
		{
			if (!allowPopupMenu)
				return;
			ICommandTarget target = null;
			ICollection nodes = GetSelectedNodes(out target) as ICollection;
			if (nodes != null)
			{
				try
				{
					// showingPopup makes command_Update forward command updates to the popup
					// service while the menu is shown.
					showingPopup = true;
					((IPopupService)ServiceManager.CommandBars).ShowPopup(position, nodes, target);
				}
				finally
				{
					showingPopup = false;
				}
			}
		}

		private IList<INode> GetSelectedNodes(out ICommandTarget primaryCommandTarget)
		{
			// With one registered hierarchy its popup provider is used whatever is selected.
			// Otherwise the target is the provider shared by all selected nodes' hierarchies; it
			// becomes null as soon as two nodes' providers differ.
			IList<INode> snodes = this.SelectedNodes;
			primaryCommandTarget = null;
			if (hierarchies.Count == 1)
				primaryCommandTarget = ((IPopupService)ServiceManager.CommandBars).GetPopupProvider(hierarchies[0].GetType());
			else
			{
				for (int i = 0; i < snodes.Count; i++)
				{
					INode node = snodes[i];
					if (primaryCommandTarget == null)
						primaryCommandTarget = ((IPopupService)ServiceManager.CommandBars).GetPopupProvider(node.ParentHierarchy.GetType());
					else
					{
						ICommandTarget res = ((IPopupService)ServiceManager.CommandBars).GetPopupProvider(node.ParentHierarchy.GetType());
						if (res != primaryCommandTarget)
						{
							primaryCommandTarget = null;
							return snodes;
						}
					}
				}
			}
			return snodes;
		}

		/// <summary>
		/// Unfolds hierarchy to the specified node.
		/// </summary>
		private void UnfoldHierarchy(IHierarchy hierarchy, INode parentNode)
		{
			// The first call for a hierarchy attaches events, records its host node, sets its
			// HierarchyWindow and raises HierarchyAdded. Every call raises HierarchyUnfolding and
			// then loads the roots under the host node.
			if (hierarchy == null)
				return;
			lock (nodesByHierarchy.SyncRoot)
				if (!nodesByHierarchy.Contains(hierarchy))
				{
					RegisterHierarchyEvents(hierarchy);
					nodesByHierarchy.Add(hierarchy, parentNode);
					hierarchy.HierarchyWindow = this;
					OnHierarchyAdded(hierarchy);
				}
			lock (hierarchies.SyncRoot)
				if (!hierarchies.Contains(hierarchy))
					hierarchies.Add(hierarchy);
			OnHierarchyUnfolding(parentNode, hierarchy);

			this.UnfoldNode(hierarchy, null);
		}
		
		/// <summary>
		/// Sets node state in depend of chld nodes state.
		/// </summary>
		/// <param name="treeNode"></param>
		/// <param name="check">Indicates whether to check or to mix node.</param>
		private void SetNodeState(Node treeNode, bool check)
		{
			// Recomputes a node from its children. check=true gives Checked only when every child
			// is Checked; check=false gives Unchecked only when every child is Unchecked; any
			// other mix gives Mixed. Example: children Checked and Unchecked give Mixed either
			// way.
			bool mixed = false;
			if (check)
			{
				foreach (Node node in treeNode.Nodes)
					if (node.CheckState != CrownwoodCheckState.Checked)
					{
						mixed = true;
						break;
					}
			}
			else
			{
				foreach (Node node in treeNode.Nodes)
					if (node.CheckState != CrownwoodCheckState.Unchecked)
					{
						mixed = true;
						break;
					}
			}
			if (mixed)
				treeNode.CheckState = CrownwoodCheckState.Mixed;
			else if (check)
				treeNode.CheckState = CrownwoodCheckState.Checked;
			else
				treeNode.CheckState = CrownwoodCheckState.Unchecked;
		}

		/// <summary>
		/// Sets state to each parent node.
		/// </summary>
		/// <param name="treeNode"></param>
		/// <param name="check"></param>
		private void UpdateParentState(Node treeNode, bool check)
		{
			// Repeats SetNodeState for each ancestor up to the root.
			Node node = treeNode.Parent;				
			if (node != null)
			{
				SetNodeState(node, check);
				if (node.Parent != null)
					UpdateParentState(node, check);
			}
		}

		/// <summary>
		/// Sets node's state and state of node's child nodes, iterates by all child nodes recursively.
		/// </summary>
		/// <param name="treeNode"></param>
		/// <param name="checkState"></param>
		/// <param name="isRoot"></param>
		private void InternalSetTreeNodeChecked(Node treeNode, WinCheckState checkState, bool isRoot)
		{
			// Nodes in errorNodes keep their state and their subtrees are left untouched.
			if (errorNodes != null)
			{
				INode hiNode = treeNode.Tag as INode;
				if (hiNode != null)
				{
					int index = errorNodes.IndexOf(hiNode);
					if (index > -1)
						return;
				}
			}

			CrownwoodCheckState state = CrownwoodCheckState.Unchecked;
			// Indeterminate marks the node Mixed without touching its children and is rejected in
			// CheckAll mode.
			if (checkState == WinCheckState.Indeterminate)
			{
				if (this.NodeCheckMode == NodeCheckMode.CheckAll)
					throw new ArgumentException();
				treeNode.CheckState = CrownwoodCheckState.Mixed;
			}
			else
			{
				state = checkState == WinCheckState.Checked ? CrownwoodCheckState.Checked : CrownwoodCheckState.Unchecked;
				// Children are set recursively unless only a placeholder is present. The node
				// becomes Mixed if any child ends up different. Example: checking a parent whose
				// child is in errorNodes and stays Unchecked leaves the parent Mixed.
				if (GetWaitNode(treeNode) == null)
					foreach (Node node in treeNode.Nodes)
					{
						InternalSetTreeNodeChecked(node, checkState, false);
						if (node.Checked)
							state = state == CrownwoodCheckState.Unchecked ? CrownwoodCheckState.Mixed : state;
						else
							state = state == CrownwoodCheckState.Checked ? CrownwoodCheckState.Mixed : state;
					}
				treeNode.CheckState = state;
			}
			// Only the node the pass started from recalculates its ancestors.
			if (isRoot)
				UpdateParentState(treeNode, treeNode.Checked);
		}

		private void CheckNodesOnRefreshed(IHierarchy hierarchy)
		{
			// While a check-all waits, each finished hierarchy leaves hierarchiesToCheck. When the
			// last one finishes, Checked is applied and the flag is set to false.
			if (checkAfterRefreshed != null && (bool)checkAfterRefreshed)
			{
				if (hierarchiesToCheck.Contains(hierarchy))
					hierarchiesToCheck.Remove(hierarchy);
				if (hierarchiesToCheck.Count == 0)
				{
					InternalSetNodeChecked(WinCheckState.Checked);
					checkAfterRefreshed = false;
				}
			}
		}

		/// <summary>
		/// Unfolds all hierarchies or single node with nested hierarchy to set state.
		/// </summary>
		/// <param name="node">Expanding source object. null - expand all nodes</param>
		/// <param name="checkState">State to set to hierarchies</param>
		private void UnfoldNodesCompletely(INode node, WinCheckState checkState)
		{
			// Leaves are checked directly. Otherwise each hierarchy involved, either all of them
			// or only the node's own, is asked to load the node's subtree. A null result marks it
			// as loading asynchronously.
			if (node != null && node.IsAlwaysLeaf)
			{
				InternalSetNodeChecked(checkState);
				return;
			}

			// create unfolded hierarchies
			ArrayList list;
			if (node == null)
				list = new ArrayList(hierarchies);
			else
			{
				list = new ArrayList();
				list.Add(node.ParentHierarchy);
			}

			checkAfterRefreshed = false;
			
			for (int i = 0; i < list.Count; i++)
			{
				IHierarchy hy = (IHierarchy)list[i];
				if (!hy.IsRefreshing)
				{
					if (hy.GetChildrenRecursive(node) == null)
					{
						// no nodes unfold asyncronously...
						checkAfterRefreshed = true;
						hierarchiesToCheck.Add(hy);
					}
				}
			}
			list.Clear();

			// Pumps window messages until each pending hierarchy stops refreshing; i is reset to 0
			// after a wait so the list is scanned again from the start.
			for (int i = 0; i < hierarchiesToCheck.Count; i++)
			{
				IHierarchy hy = hierarchiesToCheck[i];
				if (hy.IsRefreshing)
					i = 0;
				while (hy.IsRefreshing)
					Application.DoEvents();
			}

			// Still false means every subtree loaded at once, so the state is applied now; true
			// leaves it to CheckNodesOnRefreshed.
			if (checkAfterRefreshed != null && !((bool)checkAfterRefreshed))
				InternalSetNodeChecked(checkState);
		}

		private void InternalSetNodeChecked(WinCheckState checkState)
		{
			// Applies the state to the whole tree when checkActionNode is null, otherwise to that
			// node. NodeStateChanged is raised in both cases, even when the node has no tree node.
			updatingState = true;
			try
			{
				if (checkActionNode == null)
				{
					foreach (Node tn in this.Nodes)
					{
						this.InternalSetTreeNodeChecked(tn, checkState, true);
					}
					SimulateNodeStateChanged(null, checkState);
				}
				else
				{
					Node treeNode = GetTreeNode(checkActionNode);
					if (treeNode != null)
						InternalSetTreeNodeChecked(treeNode, checkState, true);
					SimulateNodeStateChanged(checkActionNode, checkState);
				}
			}
			finally
			{
				updatingState = false;
			}
		}

		/// <summary>
		/// Raises NodeStateChanged event.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="checkState"></param>
		private void SimulateNodeStateChanged(INode node, WinCheckState checkState)
		{
			// The event list is every topmost fully Checked node plus its descendants from
			// CollectNodes, built from the whole tree whatever node changed.
			ArrayList revealRoots = new ArrayList();
			RevealRootNodesChecked(revealRoots, this.Nodes);

			List<INode> list = new List<INode>();
			foreach (INode node1 in revealRoots)
			{
				list.Add(node1);
				if (!node1.IsAlwaysLeaf && node1.ParentHierarchy != null)
					CollectNodes(list, node1);
			}
			if (NodeStateChanged != null)
				NodeStateChanged(this, new NodeStateChangeEventArgs(node, checkState, list));
		}

		private void RevealRootNodesChecked(ArrayList list, NodeCollection treeNodes)
		{
			// A Checked node is added without descending. Unchecked and Mixed nodes are searched
			// below. Nodes without an INode Tag are skipped.
			foreach (Node node in treeNodes)
			{
				if (!(node.Tag is INode))
					continue;
				switch (node.CheckState)
				{
					case CrownwoodCheckState.Checked:
						list.Add(node.Tag);
						break;
					case CrownwoodCheckState.Unchecked:
					case CrownwoodCheckState.Mixed:
						RevealRootNodesChecked(list, node.Nodes);
						break;
				}
			}
		}

		private void CollectNodes(IList<INode> nodes, INode node)
		{
			IList children = null;
			// VisibleState reports only loaded children that are Checked, and none under a
			// placeholder. Other modes ask the hierarchy for all children, so descendants missing
			// from the tree are reported too.
			if (this.NodeCheckMode == NodeCheckMode.VisibleState)
			{
				Node treeNode = treeNodesByNode[node] as Node;
				if (treeNode != null && GetWaitNode(treeNode) == null)
				{
					children = new ArrayList();
					for (int i = 0; i < treeNode.Nodes.Count; i++)
					{
						Node childNode = treeNode.Nodes[i];
						if (childNode.CheckState == CrownwoodCheckState.Checked)
							((ArrayList)children).Add(childNode.Tag);
					}
				}
			}
			else
				children = node.ParentHierarchy.GetChildren(node);
			if (children != null)
			{
				foreach (INode childNode in children)
				{
					nodes.Add(childNode);
					if (!childNode.IsAlwaysLeaf && childNode.ParentHierarchy != null)
						CollectNodes(nodes, childNode);
				}
			}
		}

		private void SetTreeNodesCheckStatesRecursive(NodeCollection treeNodes, NodeCheckStates states)
		{
			foreach (Node treeNode in treeNodes)
			{
				// Placeholders are skipped so they keep no checkbox.
				if (IsWaitNode(treeNode))
					continue;
				treeNode.CheckStates = states;
				SetTreeNodesCheckStatesRecursive(treeNode.Nodes, states);
			}
		}

		private bool IsOneOfChildren(Node parentTreeNode, Node treeNode)
		{
			// True only for a strict descendant, found by walking treeNode's parents; a node is
			// not its own child.
			if (parentTreeNode == null || treeNode == null || treeNode == parentTreeNode)
				return false;
			return (treeNode.Parent == parentTreeNode) || IsOneOfChildren(parentTreeNode, treeNode.Parent);
		}

		private Node GetSelectedTreeNode()
		{
			if (base.SelectedNode != null)
				return base.SelectedNode;
			// Falls back to the focus node, but only when its VC is set.
			if (this.FocusNode != null && this.FocusNode.VC != null)
				return this.FocusNode;
			return null;
		}

		private void NavigationFindNode()
		{
			string findString = findText.ToString();
			Node node = base.SelectedNode;
			// A multi-character prefix that already matches the selection keeps it. A single
			// character starts after the selection, so repeated presses of different first letters
			// move forward.
			if (node != null && findString.Length > 1 && 
				String.Compare(node.Text, 0, findString, 0, findString.Length, true) == 0)
				return;
			Node treeNode = node == null ? null : ((findString.Length == 1) ? node.NextDisplayedNode : node);
			Node foundNode = this.FindTreeNodeByText(treeNode, findString);
			if (foundNode == null)
			{
				// When nothing matches and every typed character is the same, the single letter is
				// searched from after the start. Example: typing "b" twice gives "bb"; if no
				// caption starts with "bb", the next "b" node is selected.
				bool anotherLetter = true;
				char repeatedChar = this.findText[0];
				for (int i = 1; i < this.findText.Length && anotherLetter && this.findText.Length > 1; i++)
					anotherLetter = repeatedChar.Equals(this.findText[i]);
				if (anotherLetter)
					foundNode = FindTreeNodeByText(treeNode == null ? 
						null : treeNode.NextDisplayedNode, findString[0].ToString());
			}

			if (foundNode != null)
			{
				forceToSelect = true;
				try
				{
					// The old selection is cleared and the match selected with forceToSelect so
					// BeforeSelect accepts it.
					this.ClearSelection();
					foundNode.Select();
				}
				finally
				{
					forceToSelect = false;
				}
			}
		}

		/// <summary>
		/// Adds navigation stuff to history.
		/// </summary>
		/// <param name="navigationItem"></param>
		private void NavigationSelectionChanged(NavigationHistoryItem navigationItem, bool removeCurrent)
		{
			// Ignored during dialog-key handling. At 50 entries the oldest is dropped and the
			// index shifted. Entries after the current one are discarded before adding. Example:
			// [A,B,C] at index 0 plus D gives [A,D] at index 1.
			if (processingDialogKey)
				return;
			if (navigationHistory.Count == 50)
			{
				navigationHistory.RemoveAt(0);
				if (navigationIndex > 0)
					navigationIndex--;
			}
			int index = removeCurrent ? navigationIndex : navigationIndex + 1;
			// With removeCurrent, the current entry is dropped as well, and every entry whose path
			// starts with its path is removed, then adjacent duplicates are collapsed.
			string path = removeCurrent ? navigationHistory[navigationIndex].path : string.Empty;
			while (index < navigationHistory.Count)
				navigationHistory.RemoveAt(navigationHistory.Count - 1);
			if (path != string.Empty)
			{ 
				ClearPathNavigations(path);
				ClearRepeatedNavigations();
			}
			navigationHistory.Add(navigationItem);
			navigationIndex = navigationHistory.Count - 1;
			OnCanNavigateChanged();
		}

		/// <summary>
		/// Searchs for nodes with specified path and removes them from navigation history.
		/// </summary>
		/// <param name="path"></param>
		private void ClearPathNavigations(string path)
		{
			// Prefix match, so entries of descendant nodes go too, as does any entry whose path
			// merely begins with the same characters; i-- keeps the index on the shifted entry.
			for (int i = 0; i < navigationHistory.Count; i++)
				if (navigationHistory[i].path.StartsWith(path))
					navigationHistory.RemoveAt(i--);
		}

		/// <summary>
		/// Removes repeated nodes from navigation history.
		/// </summary>
		private void ClearRepeatedNavigations()
		{
			// Removes the earlier of two adjacent equal paths. Example: [A,A,B] removes index 0,
			// giving [A,B].
			if (navigationHistory.Count < 1)
				return;
			NavigationHistoryItem previousItem = navigationHistory[0];
			NavigationHistoryItem currentItem;
			for (int i = 1; i < navigationHistory.Count; i++)
			{
				currentItem = navigationHistory[i];
				if (previousItem.path == currentItem.path)
					navigationHistory.RemoveAt(i-- - 1);
				previousItem = currentItem;
			}
		}

		/// <summary>
		/// Navigates Back or Previous
		/// </summary>
		/// <param name="forward"></param>
		private void NavigateInternal(bool forward)
		{
			// The index moves only when the selection still matches the current entry. Otherwise
			// the current entry itself is reopened, so Back first returns to the last recorded
			// place.
			this.navigating = true;
			try
			{
				if (forward && this.CanNavigateForward ||
					!forward && this.CanNavigateBack)
				{
					NavigationHistoryItem navItem =
						navigationHistory[navigationIndex];

					INode node = GetSelectedNode();
					string path = this.GetNodePath(node);
					if (path == navItem.path)
					{
						this.navigationIndex += forward ? 1 : -1;
					}
					OnCanNavigateChanged();

					navItem = navigationHistory[navigationIndex];
					path = navItem.path;
					// The recorded path is made relative to the hierarchy's host node. Example:
					// entry "Host\x1Table" with host path "Host" gives "Table" for ExpandPath.
					string hierPath = string.Empty;
					INode hierNode = (INode)this.nodesByHierarchy[navItem.hierarchy];
					if (hierNode != null)
					{
						hierPath = GetNodePath(hierNode);
						if (hierPath != string.Empty)
							path = path.Remove(0, hierPath.Length).TrimStart('\x1');
					}

					node = navItem.hierarchy.ExpandPath(path, false, false);
					if (node != null)
					{
						// If the resolved node's path differs from the recorded one, the current
						// entry is replaced with the new path.
						path = GetNodePath(node);
						if (path != navItem.path)
						{
							NavigationSelectionChanged(new NavigationHistoryItem(GetNodePath(node), node.ParentHierarchy), true);
						}

						this.SelectNode(node, true);							
						Node treeNode = GetTreeNode(node);
						if (treeNode != null)
						{
							base.IgnoreEnsureDisplayedH = false;
							try
							{
								this.EnsureDisplayed(treeNode);
							}
							finally
							{
								base.IgnoreEnsureDisplayedH = false;
							}
						}
					}
					else
					{
						// Path no longer found: its entries are removed and the index moves to the
						// last remaining entry.
						this.ClearPathNavigations(navItem.path);
						ClearRepeatedNavigations();
						navigationIndex = navigationHistory.Count - 1;
						OnCanNavigateChanged();
					}
				}
			}
			finally
			{
				this.navigating = false;
			}
		}

		private void OnCanNavigateChanged()
		{
			if (CanNavigateChanged != null)
				CanNavigateChanged(this, EventArgs.Empty);
		}

		private void OnHierarchyUnfolding(INode parentNode, IHierarchy nestedHierarchy)
		{
			if (HierarchyUnfolding != null)
				HierarchyUnfolding(this, new HierarchyUnfoldingEventArgs(parentNode, nestedHierarchy));
		}

		/// <summary>
		/// Invokes HierarchyError event.
		/// </summary>
		/// <param name="e"></param>
		private bool OnHierarchyError(HierarchyAsyncErrorEventArgs e)
		{
			// Returns whether any subscriber received the error; HierarchyAsyncError uses this to
			// decide whether to show the exception.
			if (HierarchyError != null)
			{
				HierarchyError(this, e);
				return true;
			}
			return false;
		}
#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.navigationTimer = new Devart.Shell.Controls.NavigationTimer(this.components);
			this.findTimer = new System.Windows.Forms.Timer(this.components);
			this.waitNodeTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// navigationTimer
			// 
			this.navigationTimer.Interval = 300;
			this.navigationTimer.Tick += new System.EventHandler(this.navigationTimer_Tick);
			// 
			// findTimer
			// 
			this.findTimer.Interval = 1000;
			this.findTimer.Tick += new System.EventHandler(this.findTimer_Tick);
			// 
			// waitNodeTimer
			// 
			this.waitNodeTimer.Interval = 200;
			this.waitNodeTimer.Tick += new System.EventHandler(this.waitNodeTimer_Tick);
			// 
			// HierarchyControl
			// 
			this.AllowDefaultAction = true;
			this.AllowDrop = true;
			this.NodeCheckMode = Devart.Shell.Controls.NodeCheckMode.None;
			this.AllowPopupMenu = true;
			this.ExpandOnDragHover = false;
			this.LabelEdit = true;
			this.MultipleSelect = false;
			this.MouseWheelUnits = 3;
			this.Name = "HierarchyControl";
			this.AfterCheck += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.HierarchyControl_AfterCheck);
			this.BeforeCheck += new Crownwood.DotNetMagic.Controls.CancelNodeEventHandler(this.HierarchyControl_BeforeCheck);
			this.BeforeExpand += new Crownwood.DotNetMagic.Controls.CancelNodeEventHandler(this.HierarchyControl_BeforeExpand);
			this.BeforeLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.HierarchyControl_BeforeLabelEdit);
			this.BeforeSelect += new Crownwood.DotNetMagic.Controls.CancelNodeEventHandler(this.HierarchyControl_BeforeSelect);
			this.AfterLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.HierarchyControl_AfterLabelEdit);
			this.AfterCollapse += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.HierarchyControl_AfterCollapse);
			this.AfterSelect += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.HierarchyControl_AfterSelect);
			this.AfterExpand += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.HierarchyControl_AfterExpand);
			this.DoubleClick += new System.EventHandler(this.HierarchyControl_DoubleClick);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HierarchyControl_MouseUp);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.HierarchyControl_DragEnter);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.HierarchyControl_DragOver);
			this.DragLeave += new System.EventHandler(this.HierarchyControl_DragLeave);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.HierarchyControl_DragDrop);
			this.ResumeLayout(false);

		}
#endregion

#region WinForm events

		private void HierarchyControl_BeforeExpand(TreeControl tc, CancelNodeEventArgs e)
		{
			// A pending deferred selection is recorded before the tree changes.
			if (navigationTimer.Enabled)
			{
				navigationTimer.Stop();
				this.navigationTimer_Tick(navigationTimer, EventArgs.Empty);
			}
			Node treeNode = e.Node;
			INode node = (INode)treeNode.Tag;
			// A node without an INode Tag is a placeholder; it is emptied so it expands with no
			// children.
			if (node == null)
			{ // it must be fake node, just expand it...
				treeNode.Nodes.Clear();
				return;
			}

			// must expand
			if (forceToExpand)
				return;

			// A placeholder-only node starts loading. The loading timer runs, and failures restore
			// the placeholder, cancel the expand and report the error.
			Node waitNode = this.GetWaitNode(treeNode);
			if (waitNode != null)
			{
				waitNodeTimer.Start();
				try
				{
					INode nodeValue = (INode)treeNode.Tag;
					// Expanding a checked node in VisibleState records it as the check target, so
					// CheckNodesOnRefreshed checks its children once the hierarchy raises
					// Refreshed.
					if (this.NodeCheckMode == NodeCheckMode.VisibleState && 
						treeNode.CheckState == CrownwoodCheckState.Checked)
					{
						checkActionNode = nodeValue;
						this.checkAfterRefreshed = true;
					}
						
					if (nodeValue.HasNestedHierarchy)
						UnfoldHierarchy(nodeValue.NestedHierarchy, nodeValue);
					else
						UnfoldNode(nodeValue.ParentHierarchy, nodeValue);
				}
				catch(Exception ex)
				{
					waitNodeTimer.Stop();
					this.AddWaitingNode(treeNode);
					e.Cancel = true;
					ServiceManager.HandleException(this, ex);
				}
				// An asynchronous load cancels this expand and HierarchyRefreshed expands the node
				// later; a synchronous load has already expanded it inside UnfoldNode.
				if (!canExpand)
					e.Cancel = true;
			}
		}

		private void HierarchyControl_AfterExpand(TreeControl tc, Crownwood.DotNetMagic.Controls.NodeEventArgs e)
		{
			// Saving the state on the INode lets GetChildrenRecursive and AddTreeNode restore the
			// expansion when nodes are rebuilt.
			Node treeNode = e.Node;
			INode node = (INode)treeNode.Tag;
			if (node != null)
				node.IsExpanded = true;

		}

		private void HierarchyControl_BeforeCheck(TreeControl tc, CancelNodeEventArgs e)
		{
			// Internal changes pass. User clicks are refused while a check pass runs, and a click
			// on a Mixed node is flagged for AfterCheck.
			if (updatingState)
				return;
			if (this.checkActionNode != null)
			{
				e.Cancel = true;
				return;
			}
			
			if (e.Node.CheckState == CrownwoodCheckState.Mixed)
				toMixed = true;
		}

		/// <summary>
		/// A click on a Mixed node becomes Checked and any other Mixed result becomes Unchecked, so
		/// a click only ever produces Checked or Unchecked before the change is propagated.
		/// </summary>
		private void HierarchyControl_AfterCheck(TreeControl tc, Crownwood.DotNetMagic.Controls.NodeEventArgs e)
		{
			if (updatingState)
				return;
			updatingState = true;
			if (toMixed)
			{
				e.Node.CheckState = CrownwoodCheckState.Checked;
				toMixed = false;
			}
			try
			{
				if (e.Node.CheckState == CrownwoodCheckState.Mixed)
					e.Node.CheckState = CrownwoodCheckState.Unchecked;
			}
			finally
			{
				updatingState = false;
			}
			
			WinCheckState state = WinCheckState.Unchecked;
			if (e.Node.CheckState == CrownwoodCheckState.Checked)
				state = WinCheckState.Checked;
			else if (e.Node.CheckState == CrownwoodCheckState.Mixed)
				state = WinCheckState.Indeterminate;
			this.SetNodeChecked((INode)e.Node.Tag, state);

			// In CheckAll mode, a node whose children still could not be loaded is unchecked
			// again.
			if (this.NodeCheckMode == NodeCheckMode.CheckAll &&
				this.GetWaitNode(e.Node) != null)
			{
				try
				{
					updatingState = true;
					e.Node.Checked = false;
				}
				finally
				{
					updatingState = false;
				}
			}
		}

		private void HierarchyControl_BeforeLabelEdit(TreeControl tc, Crownwood.DotNetMagic.Controls.LabelEditEventArgs e)
		{
			// Cancelled when locked, read-only or refused by the node. The editor starts from
			// EditText, which may differ from the displayed caption.
			e.Cancel = this.Locked || readOnly;
			if (!e.Cancel)
			{
				INode node = (INode)e.Node.Tag;
				e.Cancel = !node.CanEditText;
				e.Label = node.EditText;
			}
		}

		private void HierarchyControl_AfterLabelEdit(TreeControl tc, Crownwood.DotNetMagic.Controls.LabelEditEventArgs e)
		{
			INode node = (INode)e.Node.Tag;
			// A null, empty or unchanged label is discarded.
			if (e.Label == null || e.Label.Equals(string.Empty) || node.EditText.Equals(e.Label))
			{
				e.Cancel = true;
				return;
			}
			e.Node.Text = e.Label;
			try
			{
				node.EditText = e.Label;
			}
			catch (Exception ex)
			{
				ServiceManager.HandleException(this, ex);
				e.Cancel = true;
			}
				
			// The caption is taken back from node.Text after the edit, so whatever the hierarchy
			// stored is displayed. After a failure the editor reopens.
			e.Label = node.Text;
			e.Node.Text = node.Text;
			e.Node.Tooltip = node.ToolTip;
			if (e.Cancel)
				e.Node.BeginEdit();
		}

		private void HierarchyControl_BeforeSelect(TreeControl tc, CancelNodeEventArgs e)
		{
			IList<INode> snodes = this.SelectedNodes;

			// Only forced or user-initiated selections pass, and reselecting the current node is
			// refused.
			if ((!forceToSelect && !userAction) ||
				(snodes.Count > 0 && this.GetSelectedTreeNode() == e.Node))
			{ //for the first mouse click...
				e.Cancel = true;
				return;
			}

			// For user selections, a lock refuses every node except the one SelectNode asked for,
			// as does a removal in progress. BeforeNodeSelected subscribers see the decision so
			// far and may change it.
			if (!forceToSelect)
			{
				if ((Locked && this.selectedTreeNode != e.Node) || removingTreeNode)
					e.Cancel = true;
				if (e.Node.Tag is INode && BeforeNodeSelected != null)
				{
					CancelNodeEventArgs ea = new CancelNodeEventArgs(e.Node);
					ea.Cancel = e.Cancel;
					BeforeNodeSelected(tc, ea);
					e.Cancel = ea.Cancel;
				}
			}
			this.selectedTreeNode = null;
		}

		/// <summary>
		/// Ends editing and cancels any deferred item. With NavigationWait on, user moves are
		/// recorded by the timer tick. Other selections are recorded at once unless
		/// NavigateInternal made them.
		/// </summary>
		private void HierarchyControl_AfterSelect(TreeControl tc, Crownwood.DotNetMagic.Controls.NodeEventArgs e)
		{
			this.EndEditLabel();
			
			this.navigationTimer.Stop();

			INode node = (INode)e.Node.Tag;
			NavigationHistoryItem navigationItem =
				new NavigationHistoryItem(GetNodePath(node), node.ParentHierarchy);

			// navigation with arrows, mouses moves and so on...
			if (navigationWait && userAction && !forceToSelect)
			{
				navigationTimer.NavigationItem = navigationItem;
				navigationTimer.Start();
			}
			else 
			{
				if (!navigating)
					NavigationSelectionChanged(navigationItem, false);
			}
		}

		private void HierarchyControl_AfterCollapse(TreeControl tc, Crownwood.DotNetMagic.Controls.NodeEventArgs e)
		{
			// Collapsing writes the state back to the INode. If the selection was inside the
			// hidden subtree, or nothing was selected, the collapsed node is selected; with
			// AllowHasNoSelection and no selection, the focus is cleared instead.
			Node selTreeNode = GetSelectedTreeNode();
			Node nodeToSelect = e.Node;
			INode node = (INode)nodeToSelect.Tag;
			if (node != null)
				node.IsExpanded = false;
			if (selTreeNode == null || IsOneOfChildren(nodeToSelect, selTreeNode))
			{
				if (selTreeNode == null && AllowHasNoSelection)
				{
					this.FocusNode = null;
					return;
				}
				this.SelectTreeNode(nodeToSelect, true);
			}

		}

		private void HierarchyControl_MouseUp(object sender, MouseEventArgs e)
		{
			// A right button release shows the popup at the screen cursor position unless the tree
			// is locked.
			if (!this.Locked && e.Button == MouseButtons.Right)
				ShowPopupMenu(Cursor.Position);
		}

		private void HierarchyControl_DoubleClick(object sender, EventArgs e)
		{
			// Raises NodeDoubleClick, then toggles expansion if the node's OnDoubleClick returns
			// false; exceptions are reported rather than propagated.
			if (!this.Locked && !allowDefaultAction)
			{
				Node treeNode = GetNodeAt(PointToClient(Control.MousePosition));
				if (treeNode == null)
					return;
				INode node = (INode)treeNode.Tag;
				try
				{
					OnNodeDoubleClick(node.ParentHierarchy, node);
					if (!node.OnDoubleClick())
						treeNode.Toggle();
				}
				catch(Exception ex)
				{
					ServiceManager.HandleException(this, ex);
				}
			}
		}

		protected override void StartDrag(StartDragEventArgs args) 
		{
			this.EndEditLabel();

			// The base drag is always cancelled and the control starts DoDragDrop itself.
			args.Cancel = true;
			IList<INode> nodes = this.SelectedNodes;
			// A multi-node drag needs a data object from every node, and any creation error aborts
			// it. The objects are packed as a list under "CF_DATA_OBJECTS". After a Move, the
			// dragged nodes are reselected.
			if (nodes.Count > 1)
			{// multiple...
				foreach (INode node in nodes)
					if (!((IHierarchyDropSource)node).HasDataObject)
						return;
				List<IDataObject> dataObjects = new List<IDataObject>(nodes.Count);

				foreach (INode node in nodes)
				{
					IDataObject dataObject = null;
					try
					{
						dataObject = ((IHierarchyDropSource)node).CreateDataObject();
					}
					catch(Exception ex)
					{
						ServiceManager.HandleException(this, ex);
						return;
					}
					if (dataObject != null)
						dataObjects.Add(dataObject);
				}

				// Set for the duration of the blocking DoDragDrop so the drag handlers refuse
				// drops onto the dragged nodes.
				dragTreeNodes = nodes;

				if (DoDragDrop(new DataObject(System.Windows.Forms.DataFormats.GetFormat("CF_DATA_OBJECTS").Name, dataObjects), DragDropEffects.All) == DragDropEffects.Move)
					for (int i = 0; i < dragTreeNodes.Count; i++)
						this.SelectNode(dragTreeNodes[i], i == 0);

				dragTreeNodes = null;
			}
			else 
			{
				// single
				this.dragTreeNode = args.Node;
				INode node = (INode)dragTreeNode.Tag;

				if (((IHierarchyDropSource)node).HasDataObject)
				{
					IDataObject dataObject = null;
					try
					{
						dataObject = CreateDataObject(node);
					}
					catch(Exception ex)
					{
						ServiceManager.HandleException(this, ex);
						return;
					}
					if (dataObject != null)
					{
						// DragOver selects the node under the pointer; if the drop was not a Move,
						// the original selection is restored.
						Node selectedNode = base.SelectedNode;
						if (DoDragDrop(dataObject, DragDropEffects.All) != DragDropEffects.Move &&
							base.SelectedNode != selectedNode)
							base.SelectedNode = selectedNode;
					}
				}
				else
					dragTreeNode = null;
			}
		}
#endregion

		/// <summary>
		/// Raises Lock event.
		/// </summary>
		protected virtual void OnLock()
		{
			if (this.Lock != null)
				this.Lock(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises Unlock event.
		/// </summary>
		protected virtual void OnUnlock(bool afterError)
		{
			if (this.Unlock != null)
				this.Unlock(this, new UnlockEventArgs(afterError));
		}

		/// <summary>
		/// The handler's sender is the node's hierarchy, and the data object it leaves in the
		/// arguments replaces the original.
		/// </summary>
		private void OnDataObjectCreated(INode node, ref IDataObject dataObject)
		{
			DataObjectCreatedEventHandler handler = this.DataObjectCreated;
			if(handler !=  null)
			{
				DataObjectCreatedArgs args = new DataObjectCreatedArgs(node, dataObject);
				handler(node.ParentHierarchy, args);
				dataObject = args.DataObject;
			}
		}

		private void HierarchyControl_DragLeave(object sender, EventArgs e)
		{
			// Only the focus node's hierarchy is told, and only when it is a drop target.
			Node resNode = this.FocusNode;
			if (resNode != null)
			{
				INode node = resNode.Tag as INode;
				if (node.ParentHierarchy is IHierarchyDropTarget)
				{
					IHierarchyDropTarget target = (IHierarchyDropTarget)node.ParentHierarchy;
					target.DragLeave();
				}
			}
		}

		private void HierarchyControl_DragEnter(object sender, DragEventArgs e)
		{
			// The target is the node at the pointer's height, else the focus node. Drops onto a
			// dragged node, its descendants or any node in the dragged set get no effect.
			// Otherwise the node's hierarchy chooses the effect when it is a drop target.
			Node resNode = GetNodeAt(PointToClient(new Point(e.X, e.Y)).Y);
			DragDropEffects effects = DragDropEffects.None;
			if (resNode == null)
				resNode = this.FocusNode;
			if (resNode != null)
			{
				INode node = resNode.Tag as INode;
				if (dragTreeNode == resNode || IsOneOfChildren(dragTreeNode, resNode) ||
					(dragTreeNodes != null && dragTreeNodes.IndexOf(node) > -1))
				{
					e.Effect = effects;
					return;
				}
				if (node.ParentHierarchy is IHierarchyDropTarget)
				{
					IHierarchyDropTarget target = (IHierarchyDropTarget)node.ParentHierarchy;
					target.DragEnter(e.Data, e.KeyState, node, out effects);
				}
			}
			e.Effect = effects;
		}

		private void HierarchyControl_DragOver(object sender, DragEventArgs e)
		{
			// A read-only tree refuses every drop.
			if (readOnly)
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			Node resNode = GetNodeAt(PointToClient(new Point(e.X, e.Y)).Y);
			DragDropEffects effect = DragDropEffects.None;
			if (resNode == null)
				resNode = this.FocusNode;
			if (resNode != null)
			{
				INode node = resNode.Tag as INode;
				if (dragTreeNode == resNode || IsOneOfChildren(dragTreeNode, resNode) ||
					(dragTreeNodes != null && dragTreeNodes.IndexOf(node) > -1))
				{
					e.Effect = effect;
					return;
				}
				if (node.ParentHierarchy is IHierarchyDropTarget)
				{
					// The hovered target is selected while dragging; StartDrag restores the
					// original selection if the drop is not a Move.
					if (base.SelectedNode != resNode)
						base.SelectedNode = resNode;
					IHierarchyDropTarget target = (IHierarchyDropTarget)node.ParentHierarchy;
					target.DragOver(e.Data, e.KeyState, node, out effect);
				}
			}
			e.Effect = effect;
		}

		private void HierarchyControl_DragDrop(object sender, DragEventArgs e)
		{
			Node resNode = GetNodeAt(PointToClient(new Point(e.X, e.Y)).Y);
			DragDropEffects effect = DragDropEffects.None;
			if (resNode == null)
				resNode = this.FocusNode;
			if (resNode != null)
			{
				Node parentNode = null;
				Node prevNode = resNode;
				if (prevNode != null)
				{
					parentNode = prevNode.Parent;
					// The upper half of the target node inserts before it, so the previous sibling
					// (or null for the first child) becomes the anchor; the lower half inserts
					// after it. Example: upper half of the third child anchors on the second.
					if (PointToClient(new Point(e.X, e.Y)).Y <= (prevNode.Bounds.Bottom + prevNode.Bounds.Top) / 2)
						if (prevNode.Index == 0)
							prevNode = null;
						else
							prevNode = prevNode.ParentNodes[prevNode.Index - 1];
				}
				// A drop whose anchor is the dragged node itself is ignored.
				if (dragTreeNode == null || dragTreeNode != prevNode)
				{
					INode node = resNode.Tag as INode;
					IHierarchyDropTarget target = (IHierarchyDropTarget)node.ParentHierarchy;

					INode nodePrev = prevNode == null ? null : (INode)prevNode.Tag;
					INode nodeParent = parentNode == null ? null : (INode)parentNode.Tag;

					target.Drop(e.Data, e.KeyState, nodeParent, nodePrev, out effect);
				}
			}
			e.Effect = effect;
		}

		private void navigationTimer_Tick(object sender, EventArgs e)
		{
			// Records the deferred item unless navigating, resets it and raises SelectionChanged
			// when NavigationWait is on; BeforeExpand also calls it directly to flush a pending
			// item.
			navigationTimer.Stop();
			if (!navigating)
				NavigationSelectionChanged(navigationTimer.NavigationItem, false);
			navigationTimer.NavigationItem = NavigationHistoryItem.Empty;
			if (navigationWait)
				OnSelectionChanged();
		}

		private void findTimer_Tick(object sender, EventArgs e)
		{
			findTimer.Stop();
			// An emptied buffer makes the next key start a new search.
			findText.Remove(0, findText.Length);
		}

		private void waitNodeTimer_Tick(object sender, EventArgs e)
		{
			waitNodeTimer.Stop();
			Node treeNode = GetTreeNode(unfoldingNode);
			// The suffix is removed when HierarchyRefreshed or HierarchyAsyncError set the caption
			// back to the node's Text.
			if(treeNode != null)
				treeNode.Text = unfoldingNode.Text + " (" + StringsRes.TreeNodeLoading + ")";
		}

		#endregion

		#region Events
		/// <summary>
		/// Raised from BeforeSelect for user selections only, never for forced ones.
		/// </summary>
		public event CancelNodeEventHandler BeforeNodeSelected;

		/// <summary>
		/// Occurs when user clicks Refresh button.
		/// </summary>
		public event EventHandler RefreshInvoked;

		/// <summary>
		/// Occurs when tree is locked.
		/// </summary>
		public event EventHandler Lock;

		/// <summary>
		/// Occurs when tree is unlocked.
		/// </summary>
		public event EventHandler<UnlockEventArgs> Unlock;

		/// <summary>
		/// Occurs when hierarchy is added to tree.
		/// </summary>
		public event EventHandler HierarchyAdded;
		/// <summary>
		/// Occurs when hierarchy is removed from tree.
		/// </summary>
		public event EventHandler HierarchyRemoved;
		/// <summary>
		/// Occurs when node is double-clicked.
		/// </summary>
		public event EventHandler<NodeEventArgs> NodeDoubleClick;
		/// <summary>
		/// Occurs when back/forward commands are available/not available.
		/// </summary>
		public event EventHandler CanNavigateChanged;
		/// <summary>
		/// Occurs before the hierarchy that has nested hierarchy is unfolded. This event allows user to reset nested hierarchy for unfolding.
		/// </summary>
		public event EventHandler<HierarchyUnfoldingEventArgs> HierarchyUnfolding;
		/// <summary>
		/// Occurs when hierarchy complets asyncronous operation with error.
		/// </summary>
		public event EventHandler<HierarchyAsyncErrorEventArgs> HierarchyError;

		private void OnRefreshInvoked()
		{
			if (RefreshInvoked != null)
				RefreshInvoked(this, EventArgs.Empty);
			}
		/// <summary>
		/// HierarchyAdded and HierarchyRemoved use the hierarchy, not the control, as sender.
		/// </summary>
		private void OnHierarchyAdded(IHierarchy hierarchy)
			{
			if (HierarchyAdded != null)
				HierarchyAdded(hierarchy, EventArgs.Empty);
			}
		private void OnHierarchyRemoved(IHierarchy hierarchy)
			{
			if (HierarchyRemoved != null)
				HierarchyRemoved(hierarchy, EventArgs.Empty);
			}
		private void OnNodeDoubleClick(IHierarchy hierarchy, INode node)
		{
			if (NodeDoubleClick != null)
				NodeDoubleClick(this, new NodeEventArgs(hierarchy, node));
		}
		#endregion

		#region Command target methods

		private void command_Update(ICommand command, ref CommandStatus status, object instance)
		{
			// A nested call during processing returns ContinueChain so the next target in the
			// chain handles it.
			if (commandProcessing)
			{
				status = CommandStatus.ContinueChain;
				return;
			}
			
			// Back and Forward are enabled from the history bounds without consulting the popup
			// service.
			if (command.Name == "HierarchyNavigationBackward")
			{
				command.Enabled = this.CanNavigateBack;
				status = CommandStatus.Processed;
				return;
			}
			if (command.Name == "HierarchyNavigationForward")
			{
				command.Enabled = this.CanNavigateForward;
				status = CommandStatus.Processed;
				return;
			}

			ICommandTarget commandHandler = null;
			ICollection nodes = this.GetSelectedNodes(out commandHandler) as ICollection;
			bool processed = nodes != null || commandHandler != null;
		
			if (processed)
			{
				commandProcessing = true;
				try
				{
					// Refresh stays enabled on an empty tree that still has hierarchies, so it can
					// reload them.
					if (command.Name == "Refresh" && this.HasHierarchies  && this.Nodes.Count == 0)
					{
						status = CommandStatus.Processed;
						command.Enabled = true;
					}
					else
					{
						// Other commands are forwarded to the popup service only during an update
						// cycle, while a popup is showing or visible, during shortcut processing,
						// or when no shortcut manager exists; otherwise the status stays
						// NotProcessed.
						bool showing = commandUpdating || showingPopup;
						showing = showing || ((IPopupService)ServiceManager.CommandBars).PopupMenuVisible;
						
						IShortcutManager shortcutManager = ServiceManager.GetService<IShortcutManager>();
						showing = showing || shortcutManager == null || shortcutManager.InCommandShortcutProcessing;

						if (showing)
							status = ((IPopupService)ServiceManager.CommandBars).UpdateCommand(command, nodes, commandHandler);
					}
				}
				finally
				{
					commandProcessing = false;
				}
			}
		}

		private void command_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (commandProcessing)
				status = CommandStatus.ContinueChain;
			else
			{
				commandProcessing = true;
				try
				{
					if (command.Name == "HierarchyNavigationBackward")
					{
						this.NavigateBack();
						status = CommandStatus.Processed;
					}
					else if (command.Name == "HierarchyNavigationForward")
					{
						this.NavigateForward();
						status = CommandStatus.Processed;
					}
					else
					{
						ICommandTarget commandHandler = null;
						// Refresh on an empty tree re-adds the first hierarchy. Since it is
						// already registered, AddHierarchy only raises HierarchyUnfolding and
						// reloads its roots.
						if (command.Name == "Refresh" && this.HasHierarchies && this.Nodes.Count == 0)
						{
							status = CommandStatus.Processed;
							this.AddHierarchy((IHierarchy)hierarchies[0]);
							return;
						}

						ICollection nodes = this.GetSelectedNodes(out commandHandler) as ICollection;
					
						// All other commands are handed to the popup service with the selection
						// and the shared target from GetSelectedNodes.
						status = ((IPopupService)ServiceManager.CommandBars).InvokeCommand(command, nodes, commandHandler);
					}
				}
				finally
				{
					commandProcessing = false;
				}
			}
		}
		#endregion
	}
}
