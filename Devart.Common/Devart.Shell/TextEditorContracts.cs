using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Shell
{
	#region TextEditorType
	/// <summary>
	/// The kind of editor ITextEditorService.CreateEditor makes.
	/// </summary>
	public enum TextEditorType
	{
		Plain,
		Advanced,
		Xml,
		RichTextBox
	}
	#endregion

	#region Markers
	/// <summary>
	/// What a text marker shows. The editor draws each kind with the line style of the same name.
	/// </summary>
	public enum TextMarkerType
	{
		Unknown,
		Bookmark,
		Breakpoint,
		DisabledBreakpoint,
		InvalidBreakpoint,
		InvalidDisabledBreakpoint,
		ExecutionPoint,
		ExecutionPointBreakpoint,
		ExecutionPointDisabledBreakpoint,
		StatementEnd,
		ExecutedCode,
		DelayedExecutedCode,
		Error,
		ErrorMarker,
		ErrorWave,
		HtmlValidatorErrorMarker,
		SmartError,
		SyntaxError,
		CompilerError,
		Warning,
		TodoItem,
		MatchedBrace,
		UnmatchedBrace,
		LatestFind,
		MarkSearched,
		MarkSearchedIncremental,
		Contour,
		RoundedBorder,
		AltRoundedBorder,
		CustomWaveRed,
		CustomWaveBlue,
		GutterTriangleRight
	}

	/// <summary>
	/// A mark on a span of an editor's text; it moves with the text.
	/// </summary>
	public interface ITextMarker
	{
		TextMarkerType MarkerType { get; set; }
		TextSpan TextSpan { get; set; }
		string ToolTip { get; set; }
		/// <summary>
		/// Markers with a lower value are drawn over those with a higher one.
		/// </summary>
		int Priority { get; }
		void Delete();
	}

	public class TextMarkerEventArgs : CancelEventArgs
	{
		private ITextMarker textMarker;

		public TextMarkerEventArgs(ITextMarker textMarker)
		{
			this.textMarker = textMarker;
		}

		public ITextMarker TextMarker
		{
			get { return textMarker; }
		}
	}

	/// <summary>
	/// The markers of an editor, as one list of markers per line that has any, in line order.
	/// </summary>
	public interface ITextMarkerCollection
	{
		/// <summary>
		/// The number of lines with markers.
		/// </summary>
		int Count { get; }
		IList<ITextMarker> this[int index] { get; }
		/// <summary>
		/// The markers of the line, or null.
		/// </summary>
		IList<ITextMarker> GetMarkers(int line);
		/// <summary>
		/// Null when a TextMarkerAdding handler cancels.
		/// </summary>
		ITextMarker Add(TextMarkerType markerType, TextSpan textSpan);
		event EventHandler<TextMarkerEventArgs> TextMarkerAdded;
		event EventHandler<TextMarkerEventArgs> TextMarkerAdding;
		event EventHandler<TextMarkerEventArgs> TextMarkerChanged;
		event EventHandler<TextMarkerEventArgs> TextMarkerDeleted;
	}
	#endregion

	#region Event args
	/// <summary>
	/// Why an editor's text changed since the reason was last cleared.
	/// </summary>
	[Flags]
	public enum TextChangedReason
	{
		None = 0,
		/// <summary>Typed or inserted text.</summary>
		Edit = 0x1,
		/// <summary>Text was removed or replaced as a whole.</summary>
		Reload = 0x2
	}

	public class TextChangedEventArgs : EventArgs
	{
		private Point position;
		private int deltaX;
		private int deltaY;

		public TextChangedEventArgs(Point position, int deltaX, int deltaY)
		{
			this.position = position;
			this.deltaX = deltaX;
			this.deltaY = deltaY;
		}

		/// <summary>
		/// Where the change happened (column, line).
		/// </summary>
		public Point Position { get { return position; } }
		/// <summary>
		/// Columns added (negative: removed) on the line of Position.
		/// </summary>
		public int DeltaX { get { return deltaX; } }
		/// <summary>
		/// Lines added (negative: removed).
		/// </summary>
		public int DeltaY { get { return deltaY; } }
	}

	public class CaretPositionChangedEventArgs : EventArgs
	{
		private Point oldPosition;
		private Point newPosition;

		public CaretPositionChangedEventArgs(Point oldPosition, Point newPosition)
		{
			this.oldPosition = oldPosition;
			this.newPosition = newPosition;
		}

		public Point OldPosition { get { return oldPosition; } }
		public Point NewPosition { get { return newPosition; } }
	}

	/// <summary>
	/// A mouse click in an editor's text; a handler sets Handled to stop the editor's own handling.
	/// </summary>
	public class TextMouseEventArgs : EventArgs
	{
		private MouseButtons button;
		private Point position;
		private bool doubleClick;
		private bool handled;

		public TextMouseEventArgs(MouseButtons button, Point position, bool doubleClick)
		{
			this.button = button;
			this.position = position;
			this.doubleClick = doubleClick;
		}

		public MouseButtons Button { get { return button; } }
		/// <summary>
		/// The place in the text (column, line) under the mouse.
		/// </summary>
		public Point Position { get { return position; } }
		public bool DoubleClick { get { return doubleClick; } }
		public bool Handled
		{
			get { return handled; }
			set { handled = value; }
		}
	}
	#endregion

	/// <summary>
	/// The control of a document view.
	/// </summary>
	public interface IDocumentViewControl
	{
	}

	public delegate void DocumentEventHandler(IDocument document);

	/// <summary>
	/// The debugger; code editors show breakpoints only while it is registered.
	/// </summary>
	[System.Runtime.InteropServices.Guid("3B0C6E52-8A4F-5D3E-9C71-2F6A4B8D1E07")]
	public interface IDebuggerService
	{
		bool HasDebugSession { get; }
	}
}
