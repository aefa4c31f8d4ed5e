// Stand-in for QWhale.Common (outside library not available): ranges, the notifier contract, the string list the parsers
// read and the window DC calls used to paint a border.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace QWhale.Common
{
	public interface IRange
	{
		Point StartPoint { get; set; }
		Point EndPoint { get; set; }
		bool IsEmpty { get; }
	}

	public class Range : IRange
	{
		private Point startPoint;
		private Point endPoint;

		public Range()
		{
		}

		public Range(int x1, int y1, int x2, int y2)
			: this(new Point(x1, y1), new Point(x2, y2))
		{
		}

		public Range(Point startPoint, Point endPoint)
		{
			this.startPoint = startPoint;
			this.endPoint = endPoint;
		}

		public Point StartPoint
		{
			get { return startPoint; }
			set { startPoint = value; }
		}

		public Point EndPoint
		{
			get { return endPoint; }
			set { endPoint = value; }
		}

		public bool IsEmpty
		{
			get { return startPoint == endPoint; }
		}
	}

	/// <summary>
	/// Receives the text source's notifications: sender is the source, e is a PositionChangedEventArgs for an edit
	/// or EventArgs.Empty when an update ends with a changed state.
	/// </summary>
	public interface INotifier
	{
		void Notification(object sender, EventArgs e);
	}

	public interface IStringList
	{
		int Count { get; }
		string this[int index] { get; set; }
	}

	public static class OSUtils
	{
		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
	}
}
