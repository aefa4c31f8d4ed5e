using System.Collections;
using System.Drawing;

namespace Devart.Shell
{
	/// <summary>
	/// A span of text from Start to End, points given as (column, line).
	/// </summary>
	public class TextSpan
	{
		private Point start;
		private Point end;

		public TextSpan()
		{
		}

		public TextSpan(Point start, Point end)
		{
			this.start = start;
			this.end = end;
		}

		public TextSpan(int startColumn, int startLine, int endColumn, int endLine)
			: this(new Point(startColumn, startLine), new Point(endColumn, endLine))
		{
		}

		public Point Start
		{
			get { return start; }
			set { start = value; }
		}

		public Point End
		{
			get { return end; }
			set { end = value; }
		}

		/// <summary>
		/// True when Start and End are the same point.
		/// </summary>
		public bool IsEmpty
		{
			get { return start == end; }
		}

		public int Left
		{
			get { return start.X; }
		}

		/// <summary>
		/// The first line; setting it moves the span to that line, keeping its line count.
		/// </summary>
		public int Top
		{
			get { return start.Y; }
			set
			{
				end.Y += value - start.Y;
				start.Y = value;
			}
		}

		/// <summary>
		/// The column of End.
		/// </summary>
		public int Right
		{
			get { return end.X; }
			set { end.X = value; }
		}

		/// <summary>
		/// The line of End.
		/// </summary>
		public int Bottom
		{
			get { return end.Y; }
		}

		/// <summary>
		/// Columns and lines from Start to End.
		/// </summary>
		public Size Size
		{
			get { return new Size(end.X - start.X, end.Y - start.Y); }
		}

		/// <summary>
		/// -1 when the point lies before Start, 1 when it lies after End, 0 when it lies within the
		/// span, ends included. Points compare by line, then column.
		/// </summary>
		public int GetIntersect(Point point)
		{
			if (Compare(point, start) < 0)
				return -1;
			if (Compare(point, end) > 0)
				return 1;
			return 0;
		}

		private static int Compare(Point p1, Point p2)
		{
			return p1.Y != p2.Y ? p1.Y.CompareTo(p2.Y) : p1.X.CompareTo(p2.X);
		}
	}

	/// <summary>
	/// How an outline node shows in the outline tree.
	/// </summary>
	public enum VisibilityState
	{
		Visible,
		/// <summary>The node is left out, its children too.</summary>
		Hidden,
		/// <summary>The node is left out and its children take its place.</summary>
		HiddenChildren
	}

	public interface IOutlineNode
	{
		string Text { get; }
		int ImageIndex { get; }
		/// <summary>
		/// Null for nodes without a place in the text.
		/// </summary>
		TextSpan TextSpan { get; }
		IOutlineNode Parent { get; }
		bool HasChildren { get; }
		IEnumerable Nodes { get; }
		VisibilityState Visibility { get; }
	}

	/// <summary>
	/// An outline node shown inside a group of its siblings with the same positive GroupIndex.
	/// </summary>
	public interface IOutlineGroupNode : IOutlineNode
	{
		int GroupIndex { get; }
		string GroupTitle { get; }
	}

	public delegate void OutlineChangedEventHandler(IOutlineNode node, bool buildDelay, string errorMessage);

	public delegate void OutlineChangingEventHandler(IOutlineNode node);

	/// <summary>
	/// The outline of a document.
	/// </summary>
	public interface IOutline
	{
		IOutlineNode Root { get; }
		IOutlineNode ActiveNode { get; }
		/// <summary>
		/// Moves the document to the node; returns false when the node has no place to go to.
		/// </summary>
		bool Navigate(IOutlineNode node);
		void Synchronize(IOutlineNode node);
		event OutlineChangedEventHandler OutlineChanged;
		event OutlineChangingEventHandler OutlineChanging;
	}
}
