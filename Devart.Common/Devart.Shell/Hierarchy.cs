using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Shell
{
	/// <summary>
	/// A node of a hierarchy shown by a hierarchy window.
	/// </summary>
	public interface INode
	{
		string Text { get; }
		string ToolTip { get; }
		/// <summary>
		/// Text offered for label editing; setting it renames the node.
		/// </summary>
		string EditText { get; set; }
		bool CanEditText { get; }
		int IconIndex { get; }
		int OverlayIndex { get; }
		Font Font { get; }
		bool IsExpanded { get; set; }
		bool IsAlwaysLeaf { get; }
		bool HasNestedHierarchy { get; }
		IHierarchy NestedHierarchy { get; }
		IHierarchy ParentHierarchy { get; }
		bool CanDeleteNode { get; }
		bool ConfirmDeleteNode();
		/// <summary>
		/// Runs the node's default action; returns true when it handled the double click.
		/// </summary>
		bool OnDoubleClick();
		/// <summary>
		/// The object the node shows (such as a code template), or null.
		/// </summary>
		object NodeObject { get; }
	}

	/// <summary>
	/// A source of nodes. A null parent node means the hierarchy's top level.
	/// </summary>
	public interface IHierarchy
	{
		IHierarchyWindow HierarchyWindow { get; set; }
		bool IsRefreshing { get; }
		/// <summary>
		/// Returns -1 when the children are being loaded asynchronously; Refreshed follows then.
		/// </summary>
		int GetChildCount(INode parentNode);
		IList GetChildren(INode parentNode);
		/// <summary>
		/// Returns null when the subtree is being loaded asynchronously; Refreshed follows then.
		/// </summary>
		IList GetChildrenRecursive(INode parentNode);
		INode ExpandPath(string path, bool select, bool expand);
		void StartRefresh(INode node);
		void StopRefresh();
		void DeleteNode(INode node);

		event EventHandler<NodeAddedEventArgs> NodeAdded;
		event EventHandler<NodeAddedEventArgs> NodeMoved;
		event EventHandler<NodeEventArgs> NodeChanged;
		event EventHandler<NodeEventArgs> NodeDeleted;
		event EventHandler<NodeEventArgs> NodeChildrenInvalidated;
		event EventHandler<NodeEventArgs> NodeChildrenRemoved;
		event EventHandler<NodeEventArgs> RefreshStarted;
		event EventHandler Refreshed;
		event EventHandler<HierarchyAsyncErrorEventArgs> AsyncError;
	}

	/// <summary>
	/// A window showing hierarchies.
	/// </summary>
	public interface IHierarchyWindow
	{
		bool Locked { get; }
		INode FocusedNode { get; set; }
		INode EditNode { get; }
		IList<INode> SelectedNodes { get; }
		bool AllowHasNoSelection { get; set; }
		bool NavigationWait { get; set; }
		bool CanNavigateBack { get; }
		bool CanNavigateForward { get; }
		void BeginLock();
		void EndLock();
		void AddHierarchy(IHierarchy hierarchy);
		void RemoveHierarchy(IHierarchy hierarchy);
		void ClearHierarchies();
		void ExpandNode(INode node);
		void CollapseNode(INode node);
		void EditNodeText(INode node);
		bool IsNodeExpanded(INode node);
		bool IsNodeSelected(INode node);
		void SelectNode(INode node, bool clearCurrent);
		void DeselectNode(INode node);
		void SetNodeChecked(INode node, CheckState checkState);
		void SetTreeNodesChecked(INode node, CheckState checkState);
		void SetNodeVisible(INode node, bool visible);
		void SetTopNode(INode node);
		INode GetTopLevelNode(INode node);
		INode GetSelectedNode();
		void DeleteNode(INode node);
		string GetNodePath(INode node);
		void UpdateNodesText();
		void NavigateBack();
		void NavigateForward();
		void RefreshNode();
		void CancelOperation();
		IDataObject CreateDataObject(INode node);
	}

	/// <summary>
	/// A node that can be dragged or copied.
	/// </summary>
	public interface IHierarchyDropSource
	{
		bool HasDataObject { get; }
		IDataObject CreateDataObject();
	}

	/// <summary>
	/// A hierarchy that accepts dropped data.
	/// </summary>
	public interface IHierarchyDropTarget
	{
		void DragEnter(IDataObject data, int keyState, INode node, out DragDropEffects effect);
		void DragOver(IDataObject data, int keyState, INode node, out DragDropEffects effect);
		void DragLeave();
		void Drop(IDataObject data, int keyState, INode parentNode, INode previousNode, out DragDropEffects effect);
	}

	public class NodeEventArgs : EventArgs
	{
		private readonly IHierarchy hierarchy;
		private readonly INode node;

		public NodeEventArgs(IHierarchy hierarchy, INode node)
		{
			this.hierarchy = hierarchy;
			this.node = node;
		}

		public IHierarchy Hierarchy
		{
			get { return hierarchy; }
		}

		/// <summary>
		/// Null means the hierarchy's top level.
		/// </summary>
		public INode Node
		{
			get { return node; }
		}
	}

	public class NodeAddedEventArgs : EventArgs
	{
		private readonly IHierarchy hierarchy;
		private readonly INode parentNode;
		private readonly INode newNode;
		private readonly INode previousSiblingNode;

		/// <param name="previousSiblingNode">The node after which the new node goes; null puts it first.</param>
		public NodeAddedEventArgs(IHierarchy hierarchy, INode parentNode, INode newNode, INode previousSiblingNode)
		{
			this.hierarchy = hierarchy;
			this.parentNode = parentNode;
			this.newNode = newNode;
			this.previousSiblingNode = previousSiblingNode;
		}

		public IHierarchy Hierarchy
		{
			get { return hierarchy; }
		}

		public INode ParentNode
		{
			get { return parentNode; }
		}

		public INode NewNode
		{
			get { return newNode; }
		}

		public INode PreviousSiblingNode
		{
			get { return previousSiblingNode; }
		}
	}

	/// <summary>
	/// What a hierarchy does after an asynchronous error its handler has seen.
	/// </summary>
	public enum HierarchyErrorAction
	{
		Continue,
		Skip,
		Abort
	}

	/// <summary>
	/// An operation running in the background.
	/// </summary>
	public interface IAsyncOperation
	{
		string Name { get; }
		bool CancelRequested { get; }
	}

	public class HierarchyAsyncErrorEventArgs : EventArgs
	{
		private readonly Exception exception;
		private readonly INode node;
		private readonly IAsyncOperation asyncOperation;
		private readonly bool canContinue;
		private HierarchyErrorAction errorAction = HierarchyErrorAction.Continue;

		public HierarchyAsyncErrorEventArgs(Exception exception, INode node, IAsyncOperation asyncOperation, bool canContinue)
		{
			this.exception = exception;
			this.node = node;
			this.asyncOperation = asyncOperation;
			this.canContinue = canContinue;
		}

		public Exception Exception
		{
			get { return exception; }
		}

		public INode Node
		{
			get { return node; }
		}

		public IAsyncOperation AsyncOperation
		{
			get { return asyncOperation; }
		}

		/// <summary>
		/// Whether the operation can go on after the error; ErrorAction then says how.
		/// </summary>
		public bool CanContinue
		{
			get { return canContinue; }
		}

		public HierarchyErrorAction ErrorAction
		{
			get { return errorAction; }
			set { errorAction = value; }
		}
	}

	/// <summary>
	/// The checked nodes after a check change: Node is the node checked (null for all), Nodes the
	/// checked nodes with their loaded descendants.
	/// </summary>
	public class NodeStateChangeEventArgs : EventArgs
	{
		private readonly INode node;
		private readonly CheckState checkState;
		private readonly IList<INode> nodes;

		public NodeStateChangeEventArgs(INode node, CheckState checkState, IList<INode> nodes)
		{
			this.node = node;
			this.checkState = checkState;
			this.nodes = nodes;
		}

		public INode Node
		{
			get { return node; }
		}

		public CheckState CheckState
		{
			get { return checkState; }
		}

		public IList<INode> Nodes
		{
			get { return nodes; }
		}
	}

	/// <summary>
	/// A data object made for a node; handlers may replace it.
	/// </summary>
	public class DataObjectCreatedArgs : EventArgs
	{
		private readonly INode node;
		private IDataObject dataObject;

		public DataObjectCreatedArgs(INode node, IDataObject dataObject)
		{
			this.node = node;
			this.dataObject = dataObject;
		}

		public INode Node
		{
			get { return node; }
		}

		public IDataObject DataObject
		{
			get { return dataObject; }
			set { dataObject = value; }
		}
	}

	public delegate void DataObjectCreatedEventHandler(object sender, DataObjectCreatedArgs e);
}
