// Stand-in for QWhale.Editor.TextSource (outside library not available): the text source as a list of line objects that
// keep their identity as lines move, edits with undo/redo, bookmarks and line styles that move with the text, notifiers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using QWhale.Common;
using QWhale.Editor;

namespace QWhale.Editor.TextSource
{
	/// <summary>
	/// Holds the text as a list of line objects, and TextStrings sends its setter and Add back into
	/// SetLine and AddLine, so line edits run through InsertText or DeleteText. Those two record
	/// undo steps tagged with the current update group, move bookmarks and line styles through a
	/// PointMover delegate, and widen the changed line span. BeginUpdate and EndUpdate nest, and
	/// the outermost EndUpdate hands the collected state to the notifiers, then to each edit that
	/// is a SyntaxEdit. Undo and Redo replay the newest group from the end, recording into the
	/// opposite list.
	/// </summary>
	public enum UpdateReason
	{
		Other,
		Navigate,
		Insert,
		Delete,
		Break,
		UnBreak,
		InsertBlock,
		DeleteBlock,
		UpdateChanges
	}

	[Flags]
	public enum NotifyState
	{
		None = 0,
		Edit = 0x1,
		PositionChanged = 0x2,
		BlockChanged = 0x4,
		Outline = 0x8,
		TextParsed = 0x10,
		SyntaxChanged = 0x20,
		IncrementalSearchChanged = 0x40,
		BookMarkChanged = 0x80,
		ModifiedChanged = 0x100,
		CountChanged = 0x200
	}

	[Flags]
	public enum UndoOptions
	{
		None = 0,
		AllowUndo = 0x1,
		GroupUndo = 0x2,
		DoNotJoinUndoActionText = 0x4
	}

	public enum UndoState
	{
		None,
		Undoing,
		Redoing
	}

	[Flags]
	public enum SearchOptions
	{
		None = 0,
		CaseSensitive = 0x1,
		WholeWordsOnly = 0x2,
		BackwardSearch = 0x4,
		SelectionOnly = 0x8,
		RegularExpressions = 0x10000
	}

	public class PositionChangedEventArgs : EventArgs
	{
		private UpdateReason reason;
		private int deltaX;
		private int deltaY;

		public PositionChangedEventArgs(UpdateReason reason, int deltaX, int deltaY)
		{
			this.reason = reason;
			this.deltaX = deltaX;
			this.deltaY = deltaY;
		}

		public UpdateReason Reason
		{
			get { return reason; }
		}

		public int DeltaX
		{
			get { return deltaX; }
		}

		public int DeltaY
		{
			get { return deltaY; }
		}
	}

	#region Lines

	public interface IStringItem
	{
		string String { get; set; }
	}

	/// <summary>One line; the object stays with its text when lines above it are inserted or removed.</summary>
	public class StringItem : IStringItem
	{
		private string text;

		public StringItem(string text)
		{
			this.text = text ?? string.Empty;
		}

		public string String
		{
			get { return text; }
			set { text = value ?? string.Empty; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public interface ITextStrings : IStringList
	{
		new int Count { get; }
		new string this[int index] { get; set; }
		int Add(string s);
		IStringItem GetItem(int index);
		bool IsDelimiter(char ch);
		char[] Delimiters { get; set; }
		int[] TabStops { get; set; }
		bool UseSpaces { get; set; }
		string GetTextAt(Point position);
	}

	public class TextStrings : ITextStrings
	{
		private static readonly char[] defaultDelimiters = " \t,.;:()[]{}<>+-*/%=!&|^~?\"'\\@#$".ToCharArray();
		private TextSource owner;
		private char[] delimiters = defaultDelimiters;
		private int[] tabStops = new int[] { 4 };
		private bool useSpaces;

		public TextStrings(TextSource owner)
		{
			this.owner = owner;
		}

		internal List<StringItem> Items
		{
			get { return owner.items; }
		}

		public int Count
		{
			get { return Items.Count; }
		}

		/// <summary>Setting a line changes the text of its line object in place.</summary>
		public string this[int index]
		{
			get { return Items[index].String; }
			set { owner.SetLine(index, value); }
		}

		public int Add(string s)
		{
			return owner.AddLine(s);
		}

		public IStringItem GetItem(int index)
		{
			return index >= 0 && index < Items.Count ? Items[index] : null;
		}

		public bool IsDelimiter(char ch)
		{
			return char.IsWhiteSpace(ch) || Array.IndexOf(delimiters, ch) >= 0;
		}

		public char[] Delimiters
		{
			get { return delimiters; }
			set { delimiters = value ?? defaultDelimiters; }
		}

		public int[] TabStops
		{
			get { return tabStops; }
			set { tabStops = value != null && value.Length > 0 ? value : new int[] { 4 }; }
		}

		public int TabSize
		{
			get { return Math.Max(1, tabStops[0]); }
		}

		public bool UseSpaces
		{
			get { return useSpaces; }
			set { useSpaces = value; }
		}

		/// <summary>The word at the position, or an empty string.</summary>
		public string GetTextAt(Point position)
		{
			int start, end;
			if (!GetWord(position, out start, out end))
				return string.Empty;
			return this[position.Y].Substring(start, end - start);
		}

		internal bool GetWord(Point position, out int start, out int end)
		{
			start = end = 0;
			if (position.Y < 0 || position.Y >= Count)
				return false;
			string s = this[position.Y];
			int x = Math.Min(position.X, s.Length);
			if ((x >= s.Length || IsDelimiter(s[x])) && x > 0 && !IsDelimiter(s[x - 1]))
				x--;
			if (x >= s.Length || IsDelimiter(s[x]))
				return false;
			start = x;
			while (start > 0 && !IsDelimiter(s[start - 1]))
				start--;
			end = x;
			while (end < s.Length && !IsDelimiter(s[end]))
				end++;
			return true;
		}

		int IStringList.Count
		{
			get { return Count; }
		}

		string IStringList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = value; }
		}
	}

	#endregion

	#region Undo

	/// <summary>One undoable step: text inserted at, or deleted from, Position. Steps of one update share UpdateCount.</summary>
	public class UndoData
	{
		private UpdateReason reason;
		private Point position;
		private string text;
		private bool deleted;
		private int updateCount;
		private Point caretPos;

		public UndoData(UpdateReason reason, Point position, string text, bool deleted, int updateCount, Point caretPos)
		{
			this.reason = reason;
			this.position = position;
			this.text = text;
			this.deleted = deleted;
			this.updateCount = updateCount;
			this.caretPos = caretPos;
		}

		public UpdateReason Reason
		{
			get { return reason; }
		}

		public Point Position
		{
			get { return position; }
		}

		public string Text
		{
			get { return text; }
			internal set { text = value; }
		}

		public bool Deleted
		{
			get { return deleted; }
		}

		public int UpdateCount
		{
			get { return updateCount; }
		}

		public Point CaretPos
		{
			get { return caretPos; }
		}
	}

	#endregion

	#region Bookmarks and line styles

	public class BookMark
	{
		public delegate void BookMarkChangedEventHandler(BookMark bookMark);

		private int line;
		private int pos;
		private int index;

		public BookMark(int line, int pos, int index)
		{
			this.line = line;
			this.pos = pos;
			this.index = index;
		}

		public event BookMarkChangedEventHandler RangeChanged;

		public virtual int Line
		{
			get { return line; }
			set { line = value; }
		}

		public virtual int Pos
		{
			get { return pos; }
			set { pos = value; }
		}

		public int Index
		{
			get { return index; }
			set { index = value; }
		}

		public virtual IRange Range
		{
			get { return new QWhale.Common.Range(pos, line, pos, line); }
		}

		/// <summary>Moves the mark by an edit; returns false when its line was removed.</summary>
		internal virtual bool Move(TextSource.PointMover mover, out bool changed)
		{
			bool deleted;
			Point p = mover(new Point(pos, line), true, out deleted);
			changed = deleted || p.X != pos || p.Y != line;
			if (deleted)
			{
				Clear();
				return false;
			}
			pos = p.X;
			line = p.Y;
			return true;
		}

		internal virtual void Clear()
		{
			pos = -1;
			line = -1;
		}

		internal void OnRangeChanged()
		{
			if (RangeChanged != null)
				RangeChanged(this);
		}
	}

	public interface ILineStyle
	{
		int Index { get; }
		int Priority { get; }
		int Line { get; }
		int Pos { get; }
		IRange Range { get; }
	}

	/// <summary>A style applied to a whole line (empty range) or to a range of characters; it moves with the text.</summary>
	public class LineStyle : BookMark, ILineStyle
	{
		private int priority;
		private QWhale.Common.Range range;

		public LineStyle(int index, int priority, QWhale.Common.Range range)
			: base(range.StartPoint.Y, range.StartPoint.X, index)
		{
			this.priority = priority;
			this.range = range;
		}

		public int Priority
		{
			get { return priority; }
			set { priority = value; }
		}

		public override int Line
		{
			get { return range.StartPoint.Y; }
			set { range.StartPoint = new Point(range.StartPoint.X, value); }
		}

		public override int Pos
		{
			get { return range.StartPoint.X; }
			set { range.StartPoint = new Point(value, range.StartPoint.Y); }
		}

		public override IRange Range
		{
			get { return range; }
		}

		internal bool ContainsLine(int line)
		{
			return line >= range.StartPoint.Y && line <= Math.Max(range.StartPoint.Y, range.EndPoint.Y);
		}

		internal override bool Move(TextSource.PointMover mover, out bool changed)
		{
			bool startDeleted, endDeleted;
			bool whole = range.IsEmpty;
			Point start = mover(range.StartPoint, whole, out startDeleted);
			Point end = whole ? start : mover(range.EndPoint, false, out endDeleted);
			changed = start != range.StartPoint || end != range.EndPoint;
			if (whole ? startDeleted : (start == end && TextSource.Compare(range.StartPoint, range.EndPoint) < 0))
			{
				Clear();
				changed = true;
				return false;
			}
			range.StartPoint = start;
			range.EndPoint = end;
			return true;
		}

		internal override void Clear()
		{
			range.StartPoint = new Point(-1, -1);
			range.EndPoint = new Point(-1, -1);
		}
	}

	public interface IBookMarks : IEnumerable
	{
		int Count { get; }
		BookMark this[int index] { get; }
		void SetBookMark(BookMark bookMark);
		void ClearBookMark(int index);
		void ToggleBookMark(Point position, int index);
	}

	public class BookMarks : IBookMarks
	{
		private TextSource owner;
		internal List<BookMark> List = new List<BookMark>();

		public BookMarks(TextSource owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return List.Count; }
		}

		public BookMark this[int index]
		{
			get { return List[index]; }
		}

		/// <summary>Adds the bookmark; a bookmark already on that line is cleared.</summary>
		public void SetBookMark(BookMark bookMark)
		{
			BookMark old = List.Find(b => b.Line == bookMark.Line);
			if (old != null)
				Remove(old);
			List.Add(bookMark);
			owner.BookMarksChanged(bookMark.Line);
		}

		/// <summary>Clears the most recently set bookmark with this index.</summary>
		public void ClearBookMark(int index)
		{
			BookMark bookMark = List.FindLast(b => b.Index == index);
			if (bookMark != null)
				Remove(bookMark);
		}

		public void ToggleBookMark(Point position, int index)
		{
			BookMark bookMark = List.Find(b => b.Line == position.Y);
			if (bookMark != null)
				Remove(bookMark);
			else
				SetBookMark(new BookMark(position.Y, position.X, index));
		}

		public void ClearAllBookMarks()
		{
			foreach (BookMark bookMark in List.ToArray())
				Remove(bookMark);
		}

		private void Remove(BookMark bookMark)
		{
			int line = bookMark.Line;
			List.Remove(bookMark);
			bookMark.Clear();
			owner.BookMarksChanged(line);
			bookMark.OnRangeChanged();
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
	}

	public interface ILineStyles : IEnumerable
	{
		int Count { get; }
		ILineStyle this[int index] { get; set; }
		void RemoveAt(int index);
		int IndexOf(ILineStyle lineStyle);
		int GetLineStyles(int line, IList<ILineStyle> list);
		ILineStyle SetLineStyle(IRange range, int priority, int index);
		ILineStyle SetLineStyle(Point position, int priority, int index);
	}

	public class LineStyles : ILineStyles
	{
		private TextSource owner;
		internal List<LineStyle> List = new List<LineStyle>();

		public LineStyles(TextSource owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return List.Count; }
		}

		public ILineStyle this[int index]
		{
			get { return List[index]; }
			set { List[index] = (LineStyle)value; }
		}

		public void RemoveAt(int index)
		{
			List.RemoveAt(index);
		}

		public int IndexOf(ILineStyle lineStyle)
		{
			return List.IndexOf(lineStyle as LineStyle);
		}

		/// <summary>Adds the styles covering the line to the list, highest priority first; returns how many.</summary>
		public int GetLineStyles(int line, IList<ILineStyle> list)
		{
			List<LineStyle> found = List.FindAll(s => s.ContainsLine(line));
			found.Sort((a, b) => b.Priority.CompareTo(a.Priority));
			foreach (LineStyle style in found)
				list.Add(style);
			return found.Count;
		}

		public ILineStyle SetLineStyle(IRange range, int priority, int index)
		{
			return Add(new LineStyle(index, priority, new QWhale.Common.Range(range.StartPoint, range.EndPoint)));
		}

		public ILineStyle SetLineStyle(Point position, int priority, int index)
		{
			return Add(new LineStyle(index, priority, new QWhale.Common.Range(position, position)));
		}

		private LineStyle Add(LineStyle style)
		{
			List.Add(style);
			owner.BookMarksChanged(style.Line);
			return style;
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
	}

	#endregion

	#region Code snippets

	public class CodeSnippetRange : QWhale.Common.Range
	{
		public CodeSnippetRange(Point startPoint, Point endPoint)
			: base(startPoint, endPoint)
		{
		}
	}

	/// <summary>The fields of the snippet being filled in.</summary>
	public class CodeSnippetRanges : List<CodeSnippetRange>
	{
		public bool FindSnippet(Point position, bool exact, out int index)
		{
			for (index = 0; index < Count; index++)
			{
				CodeSnippetRange range = this[index];
				if (exact ? range.StartPoint == position :
					TextSource.Compare(range.StartPoint, position) <= 0 && TextSource.Compare(position, range.EndPoint) <= 0)
					return true;
			}
			index = -1;
			return false;
		}
	}

	#endregion

	public interface ITextSource
	{
		IList<ISyntaxEdit> Edits { get; }
		ISyntaxEdit ActiveEdit { get; set; }
		void AddNotifier(INotifier notifier);
		void RemoveNotifier(INotifier notifier);
		int BeginUpdate();
		int BeginUpdate(UpdateReason reason);
		int EndUpdate();
		int UpdateCount { get; }
		NotifyState State { get; set; }
		ITextStrings Lines { get; }
		string Text { get; set; }
		bool ReadOnly { get; set; }
		bool Modified { get; set; }
		Point Position { get; set; }
		void InsertBlock(string text);
		IBookMarks BookMarks { get; }
		ILineStyles LineStyles { get; }
		void LinesChanged(int first, int last);
		UndoOptions UndoOptions { get; set; }
		IList<UndoData> UndoList { get; }
		IList<UndoData> RedoList { get; }
		UndoState UndoState { get; }
		void Undo();
		void Redo();
	}

	public class TextSource : Component, ITextSource
	{
		internal delegate Point PointMover(Point p, bool lineMark, out bool deleted);

		internal List<StringItem> items = new List<StringItem>();
		private TextStrings lines;
		private List<INotifier> notifiers = new List<INotifier>();
		private List<ISyntaxEdit> edits = new List<ISyntaxEdit>();
		private ISyntaxEdit activeEdit;
		private int updateCount;
		private NotifyState state;
		private int firstChanged = int.MaxValue;
		private int lastChanged = -1;
		private bool readOnly;
		private bool modified;
		private bool parsePending;
		private Point position;
		private BookMarks bookMarks;
		private LineStyles lineStyles;
		private UndoOptions undoOptions = UndoOptions.AllowUndo | UndoOptions.GroupUndo;
		private List<UndoData> undoList = new List<UndoData>();
		private List<UndoData> redoList = new List<UndoData>();
		private UndoState undoState;
		private int undoGroup;
		private int groupCounter;
		private bool lastJoinable;
		private CodeSnippetRanges codeSnippets = new CodeSnippetRanges();
		internal int version; // counts the LinesChanged calls (every text change makes one), so views can tell their wrapped lines are stale

		public TextSource()
		{
			lines = new TextStrings(this);
			bookMarks = new BookMarks(this);
			lineStyles = new LineStyles(this);
			items.Add(new StringItem(string.Empty));
		}

		#region Edits and notifiers

		public IList<ISyntaxEdit> Edits
		{
			get { return edits; }
		}

		public ISyntaxEdit ActiveEdit
		{
			get { return activeEdit != null && edits.Contains(activeEdit) ? activeEdit : (edits.Count > 0 ? edits[0] : null); }
			set { activeEdit = value; }
		}

		public void AddNotifier(INotifier notifier)
		{
			if (!notifiers.Contains(notifier))
				notifiers.Add(notifier);
		}

		public void RemoveNotifier(INotifier notifier)
		{
			notifiers.Remove(notifier);
		}

		public int BeginUpdate()
		{
			return BeginUpdate(UpdateReason.Other);
		}

		public int BeginUpdate(UpdateReason reason)
		{
			if (updateCount == 0)
				undoGroup = ++groupCounter;
			return ++updateCount;
		}

		/// <summary>The outermost EndUpdate reports the collected state to the notifiers and to the edits.</summary>
		public int EndUpdate()
		{
			if (updateCount > 0)
				updateCount--;
			if (updateCount == 0 && (state != NotifyState.None || lastChanged >= 0))
				Notify(EventArgs.Empty);
			return updateCount;
		}

		public int UpdateCount
		{
			get { return updateCount; }
		}

		public NotifyState State
		{
			get { return state; }
			set { state = value; }
		}

		private void Notify(EventArgs e)
		{
			NotifyState s = state;
			int first = firstChanged == int.MaxValue ? 0 : firstChanged;
			int last = lastChanged;
			foreach (INotifier notifier in notifiers.ToArray())
				notifier.Notification(this, e);
			if (e is PositionChangedEventArgs)
				return;
			state = NotifyState.None;
			firstChanged = int.MaxValue;
			lastChanged = -1;
			foreach (ISyntaxEdit edit in edits.ToArray())
			{
				SyntaxEdit syntaxEdit = edit as SyntaxEdit;
				if (syntaxEdit != null)
					syntaxEdit.SourceStateChanged(s, first, last);
			}
		}

		internal void StateChanged(NotifyState s)
		{
			Changed(s);
		}

		private void Changed(NotifyState s)
		{
			state |= s;
			if (updateCount == 0)
				Notify(EventArgs.Empty);
		}

		public void LinesChanged(int first, int last)
		{
			version++;
			firstChanged = Math.Min(firstChanged, Math.Min(first, last));
			lastChanged = Math.Max(lastChanged, Math.Max(first, last));
		}

		internal void BookMarksChanged(int line)
		{
			if (line >= 0)
				LinesChanged(line, line);
			Changed(NotifyState.BookMarkChanged);
		}

		#endregion

		#region Text

		public ITextStrings Lines
		{
			get { return lines; }
		}

		public string Text
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < items.Count; i++)
				{
					if (i > 0)
						sb.Append(Environment.NewLine);
					sb.Append(items[i].String);
				}
				return sb.ToString();
			}
			set
			{
				BeginUpdate(UpdateReason.Other);
				try
				{
					items.Clear();
					foreach (string s in SplitLines(value ?? string.Empty))
						items.Add(new StringItem(s));
					bookMarks.ClearAllBookMarks();
					foreach (LineStyle style in lineStyles.List.ToArray())
					{
						lineStyles.List.Remove(style);
						style.Clear();
						style.OnRangeChanged();
					}
					undoList.Clear();
					redoList.Clear();
					codeSnippets.Clear();
					position = Point.Empty;
					modified = false;
					parsePending = true;
					LinesChanged(0, int.MaxValue);
					state |= NotifyState.Edit | NotifyState.CountChanged | NotifyState.PositionChanged;
					Notify(new PositionChangedEventArgs(UpdateReason.Other, 0, 0));
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		internal static string[] SplitLines(string text)
		{
			return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
		}

		public bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; }
		}

		public bool Modified
		{
			get { return modified; }
			set
			{
				if (modified != value)
				{
					modified = value;
					Changed(NotifyState.ModifiedChanged);
				}
			}
		}

		public Point Position
		{
			get { return position; }
			set
			{
				Point p = ValidatePosition(value);
				if (p != position)
				{
					position = p;
					Changed(NotifyState.PositionChanged);
				}
			}
		}

		internal Point ValidatePosition(Point p)
		{
			p.Y = Math.Max(0, Math.Min(p.Y, items.Count - 1));
			p.X = Math.Max(0, p.X);
			return p;
		}

		/// <summary>Compares two text positions in reading order.</summary>
		internal static int Compare(Point a, Point b)
		{
			return a.Y != b.Y ? a.Y.CompareTo(b.Y) : a.X.CompareTo(b.X);
		}

		internal void SetLine(int index, string value)
		{
			string old = items[index].String;
			value = value ?? string.Empty;
			if (value.Length > old.Length && value.StartsWith(old, StringComparison.Ordinal))
			{
				InsertText(new Point(old.Length, index), value.Substring(old.Length), UpdateReason.Other);
				return;
			}
			Replace(new Point(0, index), new Point(old.Length, index), value ?? string.Empty, UpdateReason.Other);
		}

		internal int AddLine(string s)
		{
			int last = items.Count - 1;
			InsertText(new Point(items[last].String.Length, last), Environment.NewLine + s, UpdateReason.Other);
			return items.Count - 1;
		}

		public void InsertBlock(string text)
		{
			position = InsertText(position, text, UpdateReason.InsertBlock);
			Changed(NotifyState.PositionChanged);
		}

		internal string GetText(Point start, Point end)
		{
			start = Clip(start);
			end = Clip(end);
			if (Compare(start, end) > 0)
			{
				Point t = start;
				start = end;
				end = t;
			}
			if (start.Y == end.Y)
				return items[start.Y].String.Substring(start.X, end.X - start.X);
			StringBuilder sb = new StringBuilder(items[start.Y].String.Substring(start.X));
			for (int i = start.Y + 1; i < end.Y; i++)
				sb.Append(Environment.NewLine).Append(items[i].String);
			sb.Append(Environment.NewLine).Append(items[end.Y].String.Substring(0, end.X));
			return sb.ToString();
		}

		/// <summary>Clips a position to the text (column to the line length).</summary>
		internal Point Clip(Point p)
		{
			p.Y = Math.Max(0, Math.Min(p.Y, items.Count - 1));
			p.X = Math.Max(0, Math.Min(p.X, items[p.Y].String.Length));
			return p;
		}

		/// <summary>Replaces the text between start and end; the caret goes to the end of the new text.</summary>
		internal Point Replace(Point start, Point end, string text, UpdateReason reason)
		{
			BeginUpdate(reason);
			try
			{
				start = Clip(start);
				end = Clip(end);
				if (Compare(start, end) != 0)
					DeleteText(start, end, reason == UpdateReason.Insert || reason == UpdateReason.InsertBlock ? UpdateReason.DeleteBlock : reason);
				return string.IsNullOrEmpty(text) ? start : InsertText(start, text, reason);
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>Inserts text at the position (padding the line when the position lies beyond its end); returns the end of the
		/// inserted text, which is where the caret goes.</summary>
		internal Point InsertText(Point at, string text, UpdateReason reason)
		{
			at = ValidatePosition(at);
			if (string.IsNullOrEmpty(text))
				return at;
			BeginUpdate(reason);
			try
			{
				string line = items[at.Y].String;
				if (at.X > line.Length)
				{
					string pad = new string(' ', at.X - line.Length);
					RecordUndo(reason, new Point(line.Length, at.Y), pad, false);
					line += pad;
				}
				string[] parts = SplitLines(text);
				string prefix = line.Substring(0, at.X);
				string suffix = line.Substring(at.X);
				Point end;
				if (parts.Length == 1)
				{
					items[at.Y].String = prefix + parts[0] + suffix;
					end = new Point(at.X + parts[0].Length, at.Y);
				}
				else
				{
					List<StringItem> added = new List<StringItem>();
					if (at.X == 0 && parts[parts.Length - 1].Length == 0)
					{
						// Whole lines inserted before a line: that line keeps its object.
						for (int i = 0; i < parts.Length - 1; i++)
							added.Add(new StringItem(parts[i]));
						items.InsertRange(at.Y, added);
					}
					else
					{
						items[at.Y].String = prefix + parts[0];
						for (int i = 1; i < parts.Length; i++)
							added.Add(new StringItem(parts[i] + (i == parts.Length - 1 ? suffix : string.Empty)));
						items.InsertRange(at.Y + 1, added);
					}
					end = new Point(parts[parts.Length - 1].Length, at.Y + parts.Length - 1);
				}
				RecordUndo(reason, at, string.Join(Environment.NewLine, parts), false);
				int dy = end.Y - at.Y;
				MoveMarks(delegate(Point p, bool lineMark, out bool deleted)
				{
					deleted = false;
					if (p.Y > at.Y)
						p.Y += dy;
					else if (p.Y == at.Y && p.X >= at.X && !(lineMark && dy == 0))
						p = new Point(end.X + p.X - at.X, end.Y);
					return p;
				});
				AfterEdit(reason, at, end.X - at.X, dy, dy > 0 ? int.MaxValue : at.Y);
				return end;
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>Deletes the text between two positions and returns it; the caret goes to the start.</summary>
		internal string DeleteText(Point start, Point end, UpdateReason reason)
		{
			start = Clip(start);
			end = Clip(end);
			if (Compare(start, end) > 0)
			{
				Point t = start;
				start = end;
				end = t;
			}
			if (start == end)
				return string.Empty;
			BeginUpdate(reason);
			try
			{
				string text = GetText(start, end);
				if (start.Y == end.Y)
				{
					string s = items[start.Y].String;
					items[start.Y].String = s.Substring(0, start.X) + s.Substring(end.X);
				}
				else if (start.X == 0 && end.X == 0)
					items.RemoveRange(start.Y, end.Y - start.Y); // whole lines: the line after keeps its object
				else
				{
					items[start.Y].String = items[start.Y].String.Substring(0, start.X) + items[end.Y].String.Substring(end.X);
					items.RemoveRange(start.Y + 1, end.Y - start.Y);
				}
				RecordUndo(reason, start, text, true);
				MoveMarks(delegate(Point p, bool lineMark, out bool deleted)
				{
					deleted = false;
					if (lineMark && start.X == 0 && end.X == 0)
					{
						// Whole lines went away: marks on them are cleared, marks below move up.
						if (p.Y < start.Y)
							return p;
						deleted = p.Y < end.Y;
						return deleted ? start : new Point(p.X, p.Y - (end.Y - start.Y));
					}
					if (Compare(p, start) <= 0)
						return p;
					if (Compare(p, end) >= 0)
						return p.Y == end.Y ? new Point(start.X + p.X - end.X, start.Y) : new Point(p.X, p.Y - (end.Y - start.Y));
					// Inside the deleted text: a line mark whose line went away is cleared, anything else collapses to the start.
					deleted = lineMark && (p.Y > start.Y || (start.X == 0 && end.Y > start.Y));
					return start;
				});
				position = start;
				AfterEdit(reason, start, start.X - end.X, start.Y - end.Y, end.Y > start.Y ? int.MaxValue : start.Y);
				return text;
			}
			finally
			{
				EndUpdate();
			}
		}

		private void AfterEdit(UpdateReason reason, Point at, int dx, int dy, int lastLine)
		{
			modified = true;
			parsePending = true;
			LinesChanged(at.Y, lastLine);
			state |= NotifyState.Edit | NotifyState.PositionChanged | NotifyState.ModifiedChanged | (dy != 0 ? NotifyState.CountChanged : NotifyState.None);
			Point caret = position;
			position = at;
			Notify(new PositionChangedEventArgs(reason, dx, dy));
			position = caret;
		}

		private void MoveMarks(PointMover mover)
		{
			List<BookMark> changed = new List<BookMark>();
			foreach (BookMark bookMark in bookMarks.List.ToArray())
			{
				bool moved;
				if (!bookMark.Move(mover, out moved))
					bookMarks.List.Remove(bookMark);
				if (moved)
					changed.Add(bookMark);
			}
			foreach (LineStyle style in lineStyles.List.ToArray())
			{
				bool moved;
				if (!style.Move(mover, out moved))
					lineStyles.List.Remove(style);
				if (moved)
					changed.Add(style);
			}
			if (changed.Count > 0)
				state |= NotifyState.BookMarkChanged;
			foreach (BookMark bookMark in changed)
				bookMark.OnRangeChanged();
		}

		#endregion

		#region Undo

		public UndoOptions UndoOptions
		{
			get { return undoOptions; }
			set { undoOptions = value; }
		}

		public IList<UndoData> UndoList
		{
			get { return undoList; }
		}

		public IList<UndoData> RedoList
		{
			get { return redoList; }
		}

		public UndoState UndoState
		{
			get { return undoState; }
		}

		private void RecordUndo(UpdateReason reason, Point at, string text, bool deleted)
		{
			if ((undoOptions & UndoOptions.AllowUndo) == 0)
				return;
			List<UndoData> list = undoState == UndoState.Undoing ? redoList : undoList;
			if (undoState == UndoState.None)
				redoList.Clear();
			// A typed character (the first step of its update) joins the previous typed step unless DoNotJoinUndoActionText is set.
			bool joinable = undoState == UndoState.None && reason == UpdateReason.Insert && !deleted && text.IndexOf('\n') < 0 &&
				(list.Count == 0 || list[list.Count - 1].UpdateCount != undoGroup);
			if (joinable && lastJoinable && (undoOptions & UndoOptions.DoNotJoinUndoActionText) == 0 && list.Count > 0)
			{
				UndoData last = list[list.Count - 1];
				if (!last.Deleted && last.Position.Y == at.Y && last.Position.X + last.Text.Length == at.X)
				{
					last.Text += text;
					return;
				}
			}
			lastJoinable = joinable;
			list.Add(new UndoData(reason, at, text, deleted, undoGroup, position));
		}

		/// <summary>Undoes the last group of steps (one update).</summary>
		public void Undo()
		{
			Replay(undoList, UndoState.Undoing);
		}

		public void Redo()
		{
			Replay(redoList, UndoState.Redoing);
		}

		private void Replay(List<UndoData> list, UndoState replayState)
		{
			if (list.Count == 0 || readOnly)
				return;
			int group = list[list.Count - 1].UpdateCount;
			UndoState oldState = undoState;
			undoState = replayState;
			lastJoinable = false;
			BeginUpdate(UpdateReason.Other);
			try
			{
				Point caret = position;
				while (list.Count > 0 && list[list.Count - 1].UpdateCount == group)
				{
					UndoData data = list[list.Count - 1];
					list.RemoveAt(list.Count - 1);
					if (data.Deleted)
						caret = InsertText(data.Position, data.Text, UpdateReason.Insert);
					else
					{
						string[] parts = SplitLines(data.Text);
						Point end = parts.Length == 1 ? new Point(data.Position.X + parts[0].Length, data.Position.Y) :
							new Point(parts[parts.Length - 1].Length, data.Position.Y + parts.Length - 1);
						DeleteText(data.Position, end, UpdateReason.Delete);
						caret = data.Position;
					}
				}
				position = caret;
			}
			finally
			{
				EndUpdate();
				undoState = oldState;
			}
		}

		#endregion

		#region Marks, snippets, parsing

		public IBookMarks BookMarks
		{
			get { return bookMarks; }
		}

		public ILineStyles LineStyles
		{
			get { return lineStyles; }
		}

		public CodeSnippetRanges CodeSnippets
		{
			get { return codeSnippets; }
		}

		/// <summary>Returns whether a reparse was pending (text changed since the last call), and clears it.</summary>
		public bool EndFmtTimer()
		{
			bool result = parsePending;
			parsePending = false;
			return result;
		}

		public bool NeedCodeCompletion()
		{
			return !readOnly;
		}

		public bool NeedQuickInfoTips()
		{
			return true;
		}

		#endregion
	}
}
