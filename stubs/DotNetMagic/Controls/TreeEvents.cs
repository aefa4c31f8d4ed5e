// Stand-in for Crownwood.DotNetMagic.Controls tree event args and handlers (outside library not available).
using System;
using System.ComponentModel;

namespace Crownwood.DotNetMagic.Controls
{
	public delegate void NodeEventHandler(TreeControl tc, NodeEventArgs e);
	public delegate void CancelNodeEventHandler(TreeControl tc, CancelNodeEventArgs e);
	public delegate void LabelEditEventHandler(TreeControl tc, LabelEditEventArgs e);

	public class NodeEventArgs : EventArgs
	{
		private readonly Node node;

		public NodeEventArgs(Node node)
		{
			this.node = node;
		}

		public Node Node
		{
			get { return node; }
		}
	}

	public class CancelNodeEventArgs : CancelEventArgs
	{
		private readonly Node node;

		public CancelNodeEventArgs(Node node)
		{
			this.node = node;
		}

		public Node Node
		{
			get { return node; }
		}
	}

	/// <summary>
	/// Label is the text the editor starts with (BeforeLabelEdit) or the text entered
	/// (AfterLabelEdit, null when the edit was cancelled).
	/// </summary>
	public class LabelEditEventArgs : CancelEventArgs
	{
		private readonly Node node;

		public LabelEditEventArgs(Node node, string label)
		{
			this.node = node;
			Label = label;
		}

		public Node Node
		{
			get { return node; }
		}

		public string Label { get; set; }
	}

	public class StartDragEventArgs : CancelEventArgs
	{
		private readonly Node node;

		public StartDragEventArgs(Node node)
		{
			this.node = node;
		}

		public Node Node
		{
			get { return node; }
		}
	}
}
