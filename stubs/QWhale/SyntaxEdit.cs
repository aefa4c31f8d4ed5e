// Stand-in for QWhale.Editor.SyntaxEdit (outside library not available): a control that keeps its text in a TextSource and
// paints it plainly (no syntax colours); caret, selection, typing, Enter, Tab, clipboard, undo, find/replace, incremental
// search, code completion windows and word wrap work for real.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using QWhale.Common;
using QWhale.Editor.CodeCompletion;
using QWhale.Editor.TextSource;
using QWhale.Syntax;
using QWhale.Syntax.CodeCompletion;

namespace QWhale.Editor
{
	public interface ISyntaxEdit
	{
		ITextSource Source { get; set; }
		ITextStrings Lines { get; }
		Point Position { get; set; }
		Selection Selection { get; }
		bool ReadOnly { get; set; }
		ICodeCompletionBox CodeCompletionBox { get; }
		ICodeCompletionHint CodeCompletionHint { get; }
	}

	public class SyntaxEdit : Control, ISyntaxEdit
	{
		private class SearchHit
		{
			public Point Start;
			public Point End;
			public Match Match;
		}

		protected CodeCompletionArgs codeCompletionArgs;
		protected Keys lastKey;
		protected Point incrSearchPosition;
		protected Match searchMatch;
		protected string searchText;
		private Regex searchExpression;

		private ITextSource source;
		private Selection selection;
		private Painter painter;
		private Gutter gutter;
		private Scrolling scrolling;
		private Outlining outlining;
		private Braces braces = new Braces();
		private WhiteSpace whiteSpace;
		private Printing printing = new Printing();
		private KeyList keyList;
		private DisplayLines displayLines;
		private EditLineStyles lineStyles = new EditLineStyles();
		private EditSyntaxPaint syntaxPaint = new EditSyntaxPaint();
		private ILexer lexer;
		private ICodeCompletionBox codeCompletionBox;
		private ICodeCompletionHint codeCompletionHint;
		private EditBorderStyle borderStyle;
		private Color borderColor = Color.Empty;
		private bool wordWrap;
		private SearchOptions searchOptions;
		private Point searchPos;
		private bool firstSearch = true;
		private QWhale.Common.Range searchScope;
		private bool inIncrementalSearch;
		private string incrementalSearchString = string.Empty;
		private List<IRange> markedRanges = new List<IRange>();

		public SyntaxEdit()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			Cursor = Cursors.IBeam;
			painter = new Painter(Font);
			codeCompletionArgs = new CodeCompletionArgs();
			gutter = new Gutter(this);
			whiteSpace = new WhiteSpace(this);
			displayLines = new DisplayLines(this);
			outlining = new Outlining(this);
			Source = CreateTextSource();
			selection = CreateSelection();
			scrolling = new Scrolling(this);
			keyList = new KeyList(this);
			Controls.Add(scrolling.VScrollBar);
			Controls.Add(scrolling.HScrollBar);
			scrolling.Update();
		}

		#region Factories

		public virtual SyntaxEdit CreateSyntaxEdit()
		{
			return new SyntaxEdit();
		}

		protected virtual ITextSource CreateTextSource()
		{
			return new QWhale.Editor.TextSource.TextSource();
		}

		protected virtual Selection CreateSelection()
		{
			return new Selection(this);
		}

		protected virtual ICodeCompletionBox CreateCodeCompletionBox()
		{
			return new CodeCompletionBox(this);
		}

		protected virtual ICodeCompletionHint CreateCodeCompletionHint()
		{
			return new CodeCompletionHint(this);
		}

		/// <summary>A second view on the same text source (the caller places it).</summary>
		protected virtual ISyntaxEdit CreateSplitEdit(bool vert)
		{
			SyntaxEdit edit = CreateSyntaxEdit();
			edit.Source = Source;
			return edit;
		}

		#endregion

		#region Text and parts

		public ITextSource Source
		{
			get { return source; }
			set
			{
				if (value == null || value == source)
					return;
				if (source != null)
					source.Edits.Remove(this);
				source = value;
				if (!source.Edits.Contains(this))
					source.Edits.Add(this);
				if (lexer is IParser)
					((IParser)lexer).Strings = source.Lines;
				if (scrolling != null)
					scrolling.Update();
			}
		}

		internal QWhale.Editor.TextSource.TextSource TextSourceCore
		{
			get { return (QWhale.Editor.TextSource.TextSource)source; }
		}

		public ITextStrings Lines
		{
			get { return source.Lines; }
		}

		public ITextStrings Strings
		{
			get { return source.Lines; }
		}

		[Browsable(false)]
		public override string Text
		{
			get { return source != null ? source.Text : base.Text; }
			set
			{
				if (source != null)
					source.Text = value;
				else
					base.Text = value;
			}
		}

		public bool ReadOnly
		{
			get { return source.ReadOnly; }
			set { source.ReadOnly = value; }
		}

		public Point Position
		{
			get { return source.Position; }
			set { source.Position = value; }
		}

		public Selection Selection
		{
			get { return selection; }
		}

		public IPainter Painter
		{
			get { return painter; }
		}

		public Gutter Gutter
		{
			get { return gutter; }
		}

		public Scrolling Scrolling
		{
			get { return scrolling; }
		}

		public Outlining Outlining
		{
			get { return outlining; }
			set { outlining = value ?? new Outlining(this); }
		}

		public Braces Braces
		{
			get { return braces; }
		}

		public WhiteSpace WhiteSpace
		{
			get { return whiteSpace; }
		}

		public Printing Printing
		{
			get { return printing; }
		}

		public KeyList KeyList
		{
			get { return keyList; }
		}

		public DisplayLines DisplayLines
		{
			get { return displayLines; }
		}

		public EditLineStyles LineStyles
		{
			get { return lineStyles; }
		}

		public EditSyntaxPaint SyntaxPaint
		{
			get { return syntaxPaint; }
		}

		/// <summary>Setting a lexer hands it the lines and reports SyntaxChanged to the edits of the source.</summary>
		public ILexer Lexer
		{
			get { return lexer; }
			set
			{
				lexer = value;
				if (lexer is IParser)
					((IParser)lexer).Strings = source.Lines;
				TextSourceCore.StateChanged(NotifyState.SyntaxChanged);
			}
		}

		public EditBorderStyle BorderStyle
		{
			get { return borderStyle; }
			set { borderStyle = value; Invalidate(); }
		}

		public Color BorderColor
		{
			get { return borderColor; }
			set { borderColor = value; Invalidate(); }
		}

		public bool WordWrap
		{
			get { return wordWrap; }
			set
			{
				// The text line at the top stays there while its lines are (un)wrapped.
				int top = displayLines.DisplayPointToPoint(0, scrolling.WindowOriginY).Y;
				wordWrap = value;
				scrolling.WindowOriginY = displayLines.PointToDisplayPoint(0, top).Y;
				scrolling.Update();
			}
		}

		public NavigateOptions NavigateOptions { get; set; }

		public IndentOptions IndentOptions { get; set; }

		public bool UseDefaultMenu { get; set; }

		public event EventHandler SelectionChanged;

		public event EventHandler GutterClick;

		public event CustomDrawEventHandler CustomDraw;

		public event CodeCompletionEventHandler NeedCodeCompletion;

		internal void OnSelectionChangedCore()
		{
			Invalidate();
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}

		public void ClearSelection()
		{
			selection.Clear();
		}

		public void UpdateWordWrap()
		{
			scrolling.Update();
		}

		#endregion

		#region Source notifications

		internal void SourceStateChanged(NotifyState state, int first, int last)
		{
			if (!IsDisposed)
				OnSourceStateChanged(state, first, last);
		}

		protected virtual void OnSourceStateChanged(NotifyState state, int first, int last)
		{
			if ((state & NotifyState.Edit) != 0)
				selection.Validate();
			if ((state & (NotifyState.Edit | NotifyState.CountChanged)) != 0)
				scrolling.Update();
			if ((state & NotifyState.PositionChanged) != 0 && source.ActiveEdit == this)
			{
				MakeVisible(Position, false);
				CheckCompletionWindows();
			}
			Invalidate();
		}

		private void CheckCompletionWindows()
		{
			CodeCompletionWindow box = codeCompletionBox as CodeCompletionWindow;
			if (box != null && !box.ContainsFocus)
				box.CheckClose();
			CodeCompletionWindow hint = codeCompletionHint as CodeCompletionWindow;
			if (hint != null)
				hint.CheckClose();
		}

		#endregion

		#region Coordinates

		internal int TextLeft
		{
			get { return gutter.Rect.Width + 2; }
		}

		public Rectangle ClientRect
		{
			get
			{
				Rectangle r = ClientRectangle;
				if (scrolling != null && scrolling.VertScrollbarVisible)
					r.Width -= scrolling.VScrollBar.Width;
				if (scrolling != null && scrolling.HorzScrollbarVisible)
					r.Height -= scrolling.HScrollBar.Height;
				return r;
			}
		}

		/// <summary>Width of the client area, with or without the gutter.</summary>
		public int GetClientWidth(bool withGutter)
		{
			return Math.Max(0, ClientRect.Width - (withGutter ? 0 : gutter.Rect.Width));
		}

		/// <summary>The client area; the text area (gutter left out) when textOnly is set.</summary>
		public Rectangle GetClientRect(bool textOnly)
		{
			Rectangle r = ClientRect;
			if (textOnly)
			{
				int g = gutter.Rect.Width;
				r.X += g;
				r.Width = Math.Max(0, r.Width - g);
			}
			return r;
		}

		internal int VisibleLineCount
		{
			get { return Math.Max(1, ClientRect.Height / Math.Max(1, painter.LineHeight)); }
		}

		internal int VisibleColumnCount
		{
			get { return Math.Max(1, (int)((ClientRect.Width - TextLeft) / painter.CharWidthF)); }
		}

		internal int MaxDisplayLength()
		{
			int max = 0;
			for (int i = 0; i < Lines.Count; i++)
			{
				string line = Lines[i];
				max = Math.Max(max, line.IndexOf('\t') < 0 ? line.Length : displayLines.Column(line.Length, i));
			}
			return max;
		}

		/// <summary>Client point of a display position (column with tabs expanded, line).</summary>
		public Point DisplayToScreen(int x, int y)
		{
			return new Point(TextLeft + (int)Math.Round((x - scrolling.WindowOriginX) * painter.CharWidthF),
				(y - scrolling.WindowOriginY) * painter.LineHeight);
		}

		public Point TextToScreen(Point position)
		{
			return TextToScreen(position.X, position.Y);
		}

		public Point TextToScreen(int x, int y)
		{
			Point d = displayLines.PointToDisplayPoint(x, y);
			return DisplayToScreen(d.X, d.Y);
		}

		/// <summary>Text position under a client point.</summary>
		public Point ScreenToText(Point point)
		{
			int line = scrolling.WindowOriginY + (int)Math.Floor((double)point.Y / Math.Max(1, painter.LineHeight));
			line = Math.Max(0, Math.Min(line, displayLines.Count - 1));
			int col = scrolling.WindowOriginX + (int)Math.Round((point.X - TextLeft) / painter.CharWidthF);
			Point p = displayLines.DisplayPointToPoint(Math.Max(0, col), line);
			if ((NavigateOptions & NavigateOptions.BeyondEol) == 0)
				p.X = Math.Min(p.X, Lines[p.Y].Length);
			return p;
		}

		public void GetHitTest(Point point, HitTestInfo info)
		{
			info.Position = ScreenToText(point);
			int line = scrolling.WindowOriginY + point.Y / Math.Max(1, painter.LineHeight);
			if (point.X < gutter.Rect.Right)
				info.HitTest = HitTest.Gutter;
			else if (line >= displayLines.Count)
				info.HitTest = HitTest.BeyondEof;
			else
			{
				int col = scrolling.WindowOriginX + (int)((point.X - TextLeft) / painter.CharWidthF);
				info.HitTest = col >= displayLines[line].Length ? HitTest.BeyondEol : HitTest.Text;
			}
		}

		/// <summary>Scrolls so the position is in view (to the middle when center is set).</summary>
		public void MakeVisible(Point position, bool center)
		{
			Point d = displayLines.PointToDisplayPoint(position);
			int lines = VisibleLineCount;
			if (center && (d.Y < scrolling.WindowOriginY || d.Y >= scrolling.WindowOriginY + lines))
				scrolling.WindowOriginY = d.Y - lines / 2;
			else if (d.Y < scrolling.WindowOriginY)
				scrolling.WindowOriginY = d.Y;
			else if (d.Y >= scrolling.WindowOriginY + lines)
				scrolling.WindowOriginY = d.Y - lines + 1;
			int cols = VisibleColumnCount;
			if (wordWrap)
				scrolling.WindowOriginX = 0;
			else if (d.X < scrolling.WindowOriginX)
				scrolling.WindowOriginX = d.X;
			else if (d.X >= scrolling.WindowOriginX + cols)
				scrolling.WindowOriginX = d.X - cols + 1;
		}

		public void MoveToLine(int line)
		{
			Position = new Point(Position.X, line);
			MakeVisible(Position, true);
		}

		public void MoveFileBegin()
		{
			selection.Clear();
			Position = Point.Empty;
			selection.Clear();
			MakeVisible(Position, false);
		}

		#endregion

		#region Keyboard and editing

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Tab:
				case Keys.Return:
				case Keys.Escape:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled)
				return;
			lastKey = e.KeyCode;
			if (ProcessKey(e.KeyData))
				e.Handled = true;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			lastKey = Keys.None;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.Handled || char.IsControl(e.KeyChar))
				return;
			e.Handled = true;
			if (inIncrementalSearch)
				IncrementalSearch(e.KeyChar.ToString(), false);
			else
				ProcessKeyPress(e.KeyChar);
		}

		/// <summary>Runs the action of a key (navigation, deletion, Enter, Tab, shortcuts); returns whether it had one.</summary>
		internal bool ProcessKey(Keys keyData)
		{
			Keys code = keyData & Keys.KeyCode;
			if (code == Keys.ShiftKey || code == Keys.ControlKey || code == Keys.Menu)
				return false;
			if (inIncrementalSearch)
			{
				if (code == Keys.Back)
				{
					IncrementalSearch(string.Empty, true);
					return true;
				}
				if ((keyData & (Keys.Control | Keys.Alt)) == 0 && code != Keys.Escape && code != Keys.Return &&
					(code < Keys.PageUp || code > Keys.Down))
					return false;
				FinishIncrementalSearch();
				if (code == Keys.Escape || code == Keys.Return)
					return true;
			}
			if (keyList.Execute(keyData))
				return true;
			bool shift = (keyData & Keys.Shift) != 0;
			bool ctrl = (keyData & Keys.Control) != 0;
			Point pos = Position;
			switch (code)
			{
				case Keys.Left:
					if (ctrl)
						MoveTo(WordStart(pos, true), shift);
					else if (pos.X > 0)
						MoveTo(new Point(Math.Min(pos.X, Lines[pos.Y].Length + ((NavigateOptions & NavigateOptions.BeyondEol) != 0 ? int.MaxValue / 2 : 0)) - 1, pos.Y), shift);
					else if (pos.Y > 0)
						MoveTo(new Point(Lines[pos.Y - 1].Length, pos.Y - 1), shift);
					break;
				case Keys.Right:
					if (ctrl)
						MoveTo(WordEnd(pos), shift);
					else if (pos.X < Lines[pos.Y].Length || (NavigateOptions & NavigateOptions.BeyondEol) != 0)
						MoveTo(new Point(pos.X + 1, pos.Y), shift);
					else if (pos.Y < Lines.Count - 1)
						MoveTo(new Point(0, pos.Y + 1), shift);
					break;
				case Keys.Up:
					if (ctrl)
						scrolling.WindowOriginY--;
					else
						MoveLines(pos, -1, shift);
					break;
				case Keys.Down:
					if (ctrl)
						scrolling.WindowOriginY++;
					else
						MoveLines(pos, 1, shift);
					break;
				case Keys.PageUp:
					MoveLines(pos, -VisibleLineCount, shift);
					break;
				case Keys.PageDown:
					MoveLines(pos, VisibleLineCount, shift);
					break;
				case Keys.Home:
					if (ctrl)
						MoveTo(Point.Empty, shift);
					else
					{
						string line = Lines[pos.Y];
						int indent = line.Length - line.TrimStart().Length;
						MoveTo(new Point(pos.X != indent ? indent : 0, pos.Y), shift);
					}
					break;
				case Keys.End:
					if (ctrl)
						MoveTo(new Point(Lines[Lines.Count - 1].Length, Lines.Count - 1), shift);
					else
						MoveTo(new Point(Lines[pos.Y].Length, pos.Y), shift);
					break;
				case Keys.Back:
					DeleteLeft(ctrl);
					break;
				case Keys.Delete:
					DeleteRight(ctrl);
					break;
				case Keys.Return:
					if (ReadOnly || shift || ctrl)
						return false;
					ProcessEnter();
					break;
				case Keys.Tab:
					if (ReadOnly || ctrl)
						return false;
					if (shift)
						IndentSelection(true);
					else if (!ProcessTab(Position) && !selection.IsEmpty)
						IndentSelection(false);
					break;
				case Keys.Escape:
					if (codeCompletionBox != null && codeCompletionBox.Visible)
						codeCompletionBox.Close(false);
					else if (codeCompletionHint != null && codeCompletionHint.Visible)
						codeCompletionHint.Close(false);
					else
						return false;
					break;
				default:
					return false;
			}
			return true;
		}

		private void MoveTo(Point pos, bool extend)
		{
			Point old = Position;
			pos.Y = Math.Max(0, Math.Min(pos.Y, Lines.Count - 1));
			pos.X = Math.Max(0, pos.X);
			if ((NavigateOptions & NavigateOptions.BeyondEol) == 0)
				pos.X = Math.Min(pos.X, Lines[pos.Y].Length);
			Point from = selection.IsEmpty ? old : selection.SelStart;
			Position = pos;
			if (extend)
				selection.SetSelection(SelectionType.Stream, from, pos);
			else
				selection.Clear();
			firstSearch = true;
			MakeVisible(pos, false);
		}

		/// <summary>Moves the caret count lines down (up when negative); with WordWrap by display lines, keeping the display column.</summary>
		private void MoveLines(Point pos, int count, bool extend)
		{
			Point d = displayLines.PointToDisplayPoint(pos);
			MoveTo(wordWrap ? displayLines.DisplayPointToPoint(d.X, Math.Max(0, Math.Min(d.Y + count, displayLines.Count - 1))) :
				new Point(pos.X, pos.Y + count), extend);
		}

		private Point WordStart(Point pos, bool skipBack)
		{
			string line = Lines[pos.Y];
			int x = Math.Min(pos.X, line.Length);
			if (x == 0)
				return pos.Y > 0 && skipBack ? new Point(Lines[pos.Y - 1].Length, pos.Y - 1) : new Point(0, pos.Y);
			while (x > 0 && char.IsWhiteSpace(line[x - 1]))
				x--;
			bool delim = x > 0 && Lines.IsDelimiter(line[x - 1]);
			while (x > 0 && !char.IsWhiteSpace(line[x - 1]) && Lines.IsDelimiter(line[x - 1]) == delim)
				x--;
			return new Point(x, pos.Y);
		}

		private Point WordEnd(Point pos)
		{
			string line = Lines[pos.Y];
			int x = pos.X;
			if (x >= line.Length)
				return pos.Y < Lines.Count - 1 ? new Point(0, pos.Y + 1) : new Point(line.Length, pos.Y);
			bool delim = Lines.IsDelimiter(line[x]);
			while (x < line.Length && !char.IsWhiteSpace(line[x]) && Lines.IsDelimiter(line[x]) == delim)
				x++;
			while (x < line.Length && char.IsWhiteSpace(line[x]))
				x++;
			return new Point(x, pos.Y);
		}

		private bool DeleteSelection()
		{
			if (selection.IsEmpty)
				return false;
			Point first = selection.First;
			TextSourceCore.DeleteText(first, selection.Last, UpdateReason.DeleteBlock);
			selection.SetSelection(SelectionType.None, first, first);
			Position = first;
			return true;
		}

		private void DeleteLeft(bool word)
		{
			if (ReadOnly || DeleteSelection())
				return;
			Point pos = Position;
			if (pos.X > Lines[pos.Y].Length)
				Position = new Point(pos.X - 1, pos.Y);
			else if (pos.X > 0)
				TextSourceCore.DeleteText(word ? WordStart(pos, false) : new Point(pos.X - 1, pos.Y), pos, UpdateReason.Delete);
			else if (pos.Y > 0)
				TextSourceCore.DeleteText(new Point(Lines[pos.Y - 1].Length, pos.Y - 1), pos, UpdateReason.UnBreak);
			firstSearch = true;
		}

		private void DeleteRight(bool word)
		{
			if (ReadOnly || DeleteSelection())
				return;
			Point pos = Position;
			if (pos.X < Lines[pos.Y].Length)
				TextSourceCore.DeleteText(pos, word ? WordEnd(pos) : new Point(pos.X + 1, pos.Y), UpdateReason.Delete);
			else if (pos.Y < Lines.Count - 1)
				TextSourceCore.DeleteText(pos, new Point(0, pos.Y + 1), UpdateReason.UnBreak);
			firstSearch = true;
		}

		/// <summary>Inserts text at the caret in place of the selection; the caret goes after it.</summary>
		private void InsertAtCaret(string text, UpdateReason reason)
		{
			Point start = selection.IsEmpty ? Position : selection.First;
			Point end = selection.IsEmpty ? start : selection.Last;
			Point pos = TextSourceCore.Replace(start, end, text, reason);
			selection.SetSelection(SelectionType.None, pos, pos);
			Position = pos;
			firstSearch = true;
		}

		/// <summary>Indents (or outdents) the selected lines by one tab stop; the caret's line when nothing is selected.</summary>
		internal void IndentSelection(bool outdent)
		{
			if (ReadOnly)
				return;
			Rectangle r = selection.IsEmpty ? new Rectangle(Position, Size.Empty) : selection.SelectionRect;
			int last = r.Bottom > r.Top && r.Right == 0 && !selection.IsEmpty ? r.Bottom - 1 : r.Bottom;
			string indent = Lines.UseSpaces ? new string(' ', Lines.TabStops[0]) : "\t";
			// The caret stays with its text: as far from the end of its line as before.
			int fromEnd = Lines[Position.Y].Length - Position.X;
			source.BeginUpdate(UpdateReason.InsertBlock);
			try
			{
				for (int i = r.Top; i <= last; i++)
				{
					if (!outdent)
						TextSourceCore.InsertText(new Point(0, i), indent, UpdateReason.InsertBlock);
					else
					{
						string line = Lines[i];
						int n = line.StartsWith("\t") ? 1 : Math.Min(Lines.TabStops[0], line.Length - line.TrimStart(' ').Length);
						if (n > 0)
							TextSourceCore.DeleteText(new Point(0, i), new Point(n, i), UpdateReason.DeleteBlock);
					}
				}
			}
			finally
			{
				source.EndUpdate();
			}
			Position = new Point(Math.Max(0, Lines[Position.Y].Length - fromEnd), Position.Y);
			if (r.Top != last || !selection.IsEmpty)
				selection.SetSelection(SelectionType.Stream, new Point(0, r.Top), new Point(Lines[last].Length, last));
		}

		public virtual void ProcessKeyPress(char keyChar)
		{
			if (!ReadOnly && !char.IsControl(keyChar))
				InternalProcessKey(keyChar);
		}

		/// <summary>Types a character; a code completion character then asks for completion.</summary>
		protected virtual void InternalProcessKey(char ch)
		{
			InsertAtCaret(ch.ToString(), UpdateReason.Insert);
			if (EditConsts.DefaultCodeCompletionChars.IndexOf(ch) >= 0 && IsValidText(Position))
			{
				codeCompletionArgs.Init(CodeCompletionType.ListMembers, Position);
				codeCompletionArgs.KeyChar = ch;
				codeCompletionArgs.NeedShow = true;
				if (TextSourceCore.NeedCodeCompletion())
					DoCodeCompletion(lexer as ISyntaxParser, Position, true, codeCompletionArgs);
				OnNeedCompletion(codeCompletionArgs);
			}
		}

		/// <summary>Whether the position is in plain text (not a comment or string); the plain stand-in has no parser state.</summary>
		public virtual bool IsValidText(Point position)
		{
			return true;
		}

		/// <summary>Breaks the line at the caret, indenting the new line like the current one with AutoIndent.</summary>
		public virtual bool ProcessEnter()
		{
			if (ReadOnly)
				return false;
			string indent = string.Empty;
			if ((IndentOptions & IndentOptions.AutoIndent) != 0)
			{
				string line = Lines[Position.Y];
				indent = line.Substring(0, line.Length - line.TrimStart().Length);
				if (indent.Length > Position.X)
					indent = indent.Substring(0, Position.X);
			}
			InsertAtCaret(Environment.NewLine + indent, UpdateReason.Break);
			return true;
		}

		/// <summary>Tab: a snippet named by the word before the caret, else a tab (spaces when UseSpaces) or a block indent.</summary>
		public virtual bool ProcessTab(Point position)
		{
			if (ReadOnly)
				return false;
			if (!selection.IsEmpty)
			{
				IndentSelection(false);
				return true;
			}
			string line = Lines[position.Y];
			int x = Math.Min(position.X, line.Length);
			int start = x;
			while (start > 0 && !Lines.IsDelimiter(line[start - 1]))
				start--;
			if (start < x && InsertNewSnippet(position, line.Substring(start, x - start)))
				return true;
			if (Lines.UseSpaces)
			{
				int col = displayLines.Column(position.X, position.Y);
				InsertAtCaret(new string(' ', Lines.TabStops[0] - col % Lines.TabStops[0]), UpdateReason.Insert);
			}
			else
				InsertAtCaret("\t", UpdateReason.Insert);
			return true;
		}

		protected virtual bool InsertNewSnippet(Point position, string s)
		{
			return false;
		}

		public void Copy()
		{
			if (!selection.IsEmpty)
				Clipboard.SetText(selection.SelectedText);
		}

		public void Cut()
		{
			if (selection.IsEmpty || ReadOnly)
				return;
			Copy();
			DeleteSelection();
		}

		public void Paste()
		{
			if (ReadOnly || !Clipboard.ContainsText())
				return;
			InsertAtCaret(Clipboard.GetText(), UpdateReason.InsertBlock);
		}

		internal void SelectAllText()
		{
			MoveFileBegin();
			selection.SelectFileEnd();
		}

		public void Undo()
		{
			source.Undo();
			selection.Clear();
			MakeVisible(Position, false);
		}

		public void Redo()
		{
			source.Redo();
			selection.Clear();
			MakeVisible(Position, false);
		}

		/// <summary>Replaces the text between start and end by text (one undo step); the caret goes after it when moveCaret
		/// is set, and the new text is selected when selectText is set.</summary>
		public virtual void InsertTextFromProvider(ICodeCompletionProvider provider, string text, Point startPos, Point endPos,
			bool moveCaret, UpdateReason reason, bool selectText)
		{
			if (ReadOnly)
				return;
			source.BeginUpdate(reason);
			try
			{
				Point end = TextSourceCore.Replace(startPos, endPos, text ?? string.Empty, reason);
				Point start = TextSourceCore.Clip(startPos);
				if (moveCaret)
					Position = end;
				if (selectText)
					selection.SetSelection(SelectionType.Stream, start, end);
				else
					selection.Clear();
			}
			finally
			{
				source.EndUpdate();
			}
		}

		#endregion

		#region Code completion

		public ICodeCompletionBox CodeCompletionBox
		{
			get
			{
				if (codeCompletionBox == null)
					codeCompletionBox = CreateCodeCompletionBox();
				return codeCompletionBox;
			}
		}

		public ICodeCompletionHint CodeCompletionHint
		{
			get
			{
				if (codeCompletionHint == null)
					codeCompletionHint = CreateCodeCompletionHint();
				return codeCompletionHint;
			}
		}

		public bool CodeCompletionWindowFocused(out Control focused)
		{
			focused = null;
			Control box = codeCompletionBox as Control;
			Control hint = codeCompletionHint as Control;
			if (box != null && box.Visible && box.ContainsFocus)
				focused = box;
			else if (hint != null && hint.Visible && hint.ContainsFocus)
				focused = hint;
			return focused != null;
		}

		/// <summary>Asks the parser (when there is one) to fill the completion arguments.</summary>
		protected virtual void DoCodeCompletion(ISyntaxParser parser, Point position, bool useThread, CodeCompletionArgs e)
		{
			if (parser != null)
				parser.CodeCompletion(position, e);
			ShowCompletion(e);
		}

		/// <summary>Raises NeedCodeCompletion, then shows what the arguments ask for.</summary>
		protected virtual void OnNeedCompletion(CodeCompletionArgs e)
		{
			if (NeedCodeCompletion != null)
				NeedCodeCompletion(this, e);
			ShowCompletion(e);
		}

		private void ShowCompletion(CodeCompletionArgs e)
		{
			if (!e.NeedShow || e.Provider == null || IsDisposed)
				return;
			e.NeedShow = false;
			Point location = PointToScreen(TextToScreen(e.DisplayPosition));
			location.Y += painter.LineHeight;
			if (e.Provider is IQuickInfo || e.Provider is IParameterInfo)
				ShowCodeCompletionHint(e.Provider, location, e.StartPosition, e.EndPosition, e.DisplayPosition, false, true, this);
			else if (e.Provider.Count > 0)
			{
				CodeCompletionWindow box = CodeCompletionBox as CodeCompletionWindow;
				if (box != null)
					box.Popup(e.Provider, location, e.StartPosition, e.EndPosition, e.DisplayPosition, true, true, this);
			}
		}

		public void ShowCodeCompletionHint(ICodeCompletionProvider provider, Point location, Point startPos, Point endPos,
			Point displayPos, bool setFocus, bool ensureVisible, Control prevFocus)
		{
			CodeCompletionWindow hint = CodeCompletionHint as CodeCompletionWindow;
			if (hint != null)
				hint.Popup(provider, location, startPos, endPos, displayPos, setFocus, ensureVisible, prevFocus ?? this);
		}

		private static bool IsWordChar(char ch)
		{
			return char.IsLetterOrDigit(ch) || ch == '_';
		}

		/// <summary>Starts a request of the given kind for the word at the caret.</summary>
		protected virtual void ListMembers(CodeCompletionArgs e, CodeCompletionType completionType)
		{
			Point pos = Position;
			string line = Lines[pos.Y];
			int start = Math.Min(pos.X, line.Length);
			while (start > 0 && IsWordChar(line[start - 1]))
				start--;
			e.Init(completionType, pos);
			e.StartPosition = e.DisplayPosition = new Point(start, pos.Y);
			e.EndPosition = pos;
			e.NeedShow = true;
			if (TextSourceCore.NeedCodeCompletion())
				DoCodeCompletion(lexer as ISyntaxParser, pos, false, e);
			OnNeedCompletion(e);
		}

		protected virtual void ParameterInfo(CodeCompletionArgs e)
		{
			ListMembers(e, CodeCompletionType.ParameterInfo);
		}

		public void ListMembers()
		{
			ListMembers(codeCompletionArgs, CodeCompletionType.ListMembers);
		}

		public void ParameterInfo()
		{
			ParameterInfo(codeCompletionArgs);
		}

		public virtual void CodeSnippets()
		{
			ListMembers(codeCompletionArgs, CodeCompletionType.CodeSnippets);
		}

		/// <summary>Puts the snippet's code in place of the text between start and end, indented like the start line.</summary>
		public virtual void InsertCodeSnippet(ICodeSnippet snippet, Point startPos, Point endPos, bool useIndent)
		{
			if (snippet == null || ReadOnly)
				return;
			string code = snippet.Code ?? string.Empty;
			if (useIndent)
			{
				string line = Lines[Math.Min(startPos.Y, Lines.Count - 1)];
				string indent = line.Substring(0, line.Length - line.TrimStart().Length);
				code = code.Replace("\r\n", "\n").Replace("\n", Environment.NewLine + indent);
			}
			InsertTextFromProvider(null, code, startPos, endPos, true, UpdateReason.InsertBlock, false);
		}

		internal void WindowClosed(ICodeCompletionWindow window, ClosingEventArgs e)
		{
			if (window is ICodeCompletionBox)
				OnCloseCodeCompletionBox(window, e);
			else
				CloseCodeCompletionHint(window, e);
		}

		/// <summary>An accepted item replaces the text the box stands for (a snippet is inserted as a snippet).</summary>
		protected virtual void OnCloseCodeCompletionBox(ICodeCompletionWindow window, ClosingEventArgs e)
		{
			if (!e.Accept || e.Provider == null || e.SelectedIndex < 0 || e.SelectedIndex >= e.Provider.Count)
				return;
			ICodeSnippets snippets = e.Provider as ICodeSnippets;
			if (snippets != null)
				InsertCodeSnippet(snippets.GetSnippet(e.SelectedIndex), window.StartPos, window.EndPos, true);
			else
				InsertTextFromProvider(e.Provider, e.Provider.GetText(e.SelectedIndex), window.StartPos, window.EndPos, true,
					UpdateReason.InsertBlock, false);
		}

		protected virtual void CloseCodeCompletionHint(object sender, ClosingEventArgs e)
		{
			Invalidate();
		}

		#endregion

		#region Search

		public SearchOptions SearchOptions
		{
			get { return searchOptions; }
			set { searchOptions = value; }
		}

		/// <summary>Where the next search starts (after the last match, or at it when searching backward).</summary>
		public Point SearchPos
		{
			get { return searchPos; }
			set { searchPos = value; }
		}

		/// <summary>Set while no search has run since the caret was moved by the user; the search then starts at the caret.</summary>
		public bool FirstSearch
		{
			get { return firstSearch; }
			set
			{
				firstSearch = value;
				if (value)
					searchScope = null;
			}
		}

		public bool InIncrementalSearch
		{
			get { return inIncrementalSearch; }
		}

		public string IncrementalSearchString
		{
			get { return incrementalSearchString; }
		}

		private Regex CreateRegex(string text, SearchOptions options, Regex expression)
		{
			if (expression != null)
				return expression;
			string pattern = (options & SearchOptions.RegularExpressions) != 0 ? text : Regex.Escape(text);
			if ((options & SearchOptions.WholeWordsOnly) != 0)
				pattern = @"(?<![\w])(?:" + pattern + @")(?![\w])";
			return new Regex(pattern, (options & SearchOptions.CaseSensitive) != 0 ? RegexOptions.None :
				RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		private QWhale.Common.Range GetScope(SearchOptions options)
		{
			if ((options & SearchOptions.SelectionOnly) != 0)
			{
				if ((firstSearch || searchScope == null) && !selection.IsEmpty)
					searchScope = new QWhale.Common.Range(selection.First, selection.Last);
				if (searchScope != null)
					return searchScope;
			}
			int last = Lines.Count - 1;
			return new QWhale.Common.Range(Point.Empty, new Point(Lines[last].Length, last));
		}

		private List<SearchHit> FindHits(Regex regex, SearchOptions options)
		{
			List<SearchHit> hits = new List<SearchHit>();
			QWhale.Common.Range scope = GetScope(options);
			for (int i = scope.StartPoint.Y; i <= scope.EndPoint.Y && i < Lines.Count; i++)
			{
				string line = Lines[i];
				foreach (Match m in regex.Matches(line))
				{
					Point start = new Point(m.Index, i);
					Point end = new Point(m.Index + m.Length, i);
					if (m.Length > 0 && TextSource.TextSource.Compare(start, scope.StartPoint) >= 0 &&
						TextSource.TextSource.Compare(end, scope.EndPoint) <= 0)
						hits.Add(new SearchHit { Start = start, End = end, Match = m });
				}
			}
			return hits;
		}

		/// <summary>Finds the next match from SearchPos (wrapping round the scope), selects it and moves the caret to it. The text
		/// and expression are kept for FindNext, FindPrevious and ReplaceCurrent.</summary>
		protected virtual bool DoFind(string str, SearchOptions options, Regex expression, bool silent)
		{
			searchOptions = options;
			if (string.IsNullOrEmpty(str) && expression == null)
				return false;
			searchText = str;
			searchExpression = expression;
			bool backward = (options & SearchOptions.BackwardSearch) != 0;
			Point from = searchPos;
			if (firstSearch)
				from = selection.IsEmpty ? Position : selection.First;
			else if (!inIncrementalSearch && !selection.IsEmpty && (from == selection.First || from == selection.Last))
				from = backward ? selection.First : selection.Last;
			List<SearchHit> hits = FindHits(CreateRegex(str, options, expression), options);
			SearchHit hit = null;
			if (!backward)
			{
				hit = hits.Find(h => TextSource.TextSource.Compare(h.Start, from) >= 0);
				if (hit == null && hits.Count > 0)
					hit = hits[0];
			}
			else
			{
				hit = hits.FindLast(h => TextSource.TextSource.Compare(h.Start, from) < 0);
				if (hit == null && hits.Count > 0)
					hit = hits[hits.Count - 1];
			}
			if (hit == null)
				return false;
			GetScope(options);
			firstSearch = false;
			searchMatch = hit.Match;
			selection.SetSelection(SelectionType.Stream, hit.Start, hit.End);
			Position = backward ? hit.Start : hit.End;
			searchPos = backward ? hit.Start : hit.End;
			MakeVisible(Position, true);
			return true;
		}

		public bool Find(string text, SearchOptions options, Regex expression)
		{
			if (inIncrementalSearch)
				incrSearchPosition = searchPos;
			return DoFind(text, options, expression, false);
		}

		/// <summary>Adds every match in the scope to ranges; returns whether there was one.</summary>
		public bool Find(string text, SearchOptions options, Regex expression, IList<IRange> ranges)
		{
			if (string.IsNullOrEmpty(text) && expression == null)
				return false;
			List<SearchHit> hits = FindHits(CreateRegex(text, options, expression), options);
			foreach (SearchHit hit in hits)
				ranges.Add(new QWhale.Common.Range(hit.Start, hit.End));
			return hits.Count > 0;
		}

		public virtual bool FindNext()
		{
			return DoFind(searchText, searchOptions & ~SearchOptions.BackwardSearch, searchExpression, false);
		}

		public virtual bool FindPrevious()
		{
			return DoFind(searchText, searchOptions | SearchOptions.BackwardSearch, searchExpression, false);
		}

		public virtual string GetTextToSearchAtCursor()
		{
			return selection.IsEmpty ? Lines.GetTextAt(Position) : selection.SelectedText;
		}

		/// <summary>Highlights every match (clearing earlier marks when asked); returns the count.</summary>
		public int MarkAll(string text, SearchOptions options, Regex expression, bool clearPrevious)
		{
			if (clearPrevious)
				markedRanges.Clear();
			int count = 0;
			if (!string.IsNullOrEmpty(text) || expression != null)
				foreach (SearchHit hit in FindHits(CreateRegex(text, options, expression), options))
				{
					markedRanges.Add(new QWhale.Common.Range(hit.Start, hit.End));
					count++;
				}
			Invalidate();
			return count;
		}

		protected virtual bool DoReplace(string str, string replaceWith, SearchOptions options, Regex expr, bool silent)
		{
			return DoFind(str, options, expr, silent) && !ReadOnly && DoReplace(str, replaceWith, options, searchMatch) == DialogResult.Yes;
		}

		/// <summary>Replaces the selected match (regular expression replacements expand groups).</summary>
		protected virtual DialogResult DoReplace(string str, string replaceWith, SearchOptions options, Match match)
		{
			if (ReadOnly || selection.IsEmpty)
				return DialogResult.No;
			string text = (options & SearchOptions.RegularExpressions) != 0 && match != null && match.Success ?
				match.Result(replaceWith ?? string.Empty) : replaceWith;
			Point start = selection.First;
			Point end = TextSourceCore.Replace(start, selection.Last, text, UpdateReason.InsertBlock);
			selection.SetSelection(SelectionType.None, end, end);
			Position = end;
			searchPos = (options & SearchOptions.BackwardSearch) != 0 ? start : end;
			return DialogResult.Yes;
		}

		/// <summary>Replaces the selection when it is the current match, then finds the next one; returns whether it replaced.</summary>
		public bool ReplaceCurrent(string replaceWith, SearchOptions options, Match match)
		{
			bool replaced = false;
			if (match != null && !selection.IsEmpty && string.Equals(selection.SelectedText, match.Value,
				(options & SearchOptions.CaseSensitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
				replaced = DoReplace(searchText, replaceWith, options, match) == DialogResult.Yes;
			DoFind(searchText, options, searchExpression, true);
			return replaced;
		}

		/// <summary>Replaces every match in the scope as one undo step; adds the start of each replacement to positions.</summary>
		public int DoReplaceAll(string str, string replaceWith, SearchOptions options, Regex expression, IList<Point> positions)
		{
			if (ReadOnly || (string.IsNullOrEmpty(str) && expression == null))
				return 0;
			List<SearchHit> hits = FindHits(CreateRegex(str, options, expression), options);
			bool regex = (options & SearchOptions.RegularExpressions) != 0 || expression != null;
			source.BeginUpdate(UpdateReason.InsertBlock);
			try
			{
				int shift = 0;
				int line = -1;
				foreach (SearchHit hit in hits)
				{
					if (hit.Start.Y != line)
					{
						line = hit.Start.Y;
						shift = 0;
					}
					string text = regex ? hit.Match.Result(replaceWith ?? string.Empty) : (replaceWith ?? string.Empty);
					if (positions != null)
						positions.Add(new Point(hit.Start.X + shift, line));
					shift += text.Length - hit.Match.Length;
				}
				for (int i = hits.Count - 1; i >= 0; i--)
				{
					SearchHit hit = hits[i];
					string text = regex ? hit.Match.Result(replaceWith ?? string.Empty) : (replaceWith ?? string.Empty);
					TextSourceCore.Replace(hit.Start, hit.End, text, UpdateReason.InsertBlock);
				}
			}
			finally
			{
				source.EndUpdate();
			}
			selection.Clear();
			return hits.Count;
		}

		public void StartIncrementalSearch(bool reverse)
		{
			inIncrementalSearch = true;
			incrementalSearchString = string.Empty;
			incrSearchPosition = Position;
			searchPos = Position;
			firstSearch = false;
			searchOptions = reverse ? searchOptions | SearchOptions.BackwardSearch : searchOptions & ~SearchOptions.BackwardSearch;
			OnSourceStateChanged(NotifyState.IncrementalSearchChanged, 0, 0);
		}

		public void FinishIncrementalSearch()
		{
			if (!inIncrementalSearch)
				return;
			inIncrementalSearch = false;
			incrementalSearchString = string.Empty;
			firstSearch = true;
			OnSourceStateChanged(NotifyState.IncrementalSearchChanged, 0, 0);
		}

		/// <summary>Adds key to (or, with deleteLast, drops the last character of) the search string and finds it from where
		/// the incremental search started. A character that finds nothing is not kept.</summary>
		public virtual bool IncrementalSearch(string key, bool deleteLast)
		{
			if (!inIncrementalSearch)
				StartIncrementalSearch((searchOptions & SearchOptions.BackwardSearch) != 0);
			string s = deleteLast ? (incrementalSearchString.Length > 0 ? incrementalSearchString.Substring(0, incrementalSearchString.Length - 1) :
				string.Empty) : incrementalSearchString + key;
			bool result = true;
			if (s.Length == 0)
			{
				selection.Clear();
				Position = incrSearchPosition;
				searchPos = incrSearchPosition;
			}
			else
			{
				searchPos = incrSearchPosition;
				result = DoFind(s, searchOptions, null, true);
			}
			if (result)
				incrementalSearchString = s;
			OnSourceStateChanged(NotifyState.IncrementalSearchChanged, 0, 0);
			return result;
		}

		#endregion

		#region Mouse, focus, painting

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (CanFocus && !Focused)
				Focus();
			if (e.X < gutter.Rect.Right)
			{
				if (GutterClick != null)
					GutterClick(this, EventArgs.Empty);
			}
			else if (e.Button == MouseButtons.Left || (e.Button == MouseButtons.Right &&
				(NavigateOptions & NavigateOptions.MoveOnRightButton) != 0 && !selection.IsPosInSelection(ScreenToText(e.Location))))
			{
				FinishIncrementalSearch();
				Point pos = ScreenToText(e.Location);
				if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Shift) != 0)
					MoveTo(pos, true);
				else
				{
					MoveTo(pos, false);
					if (e.Button == MouseButtons.Left && e.Clicks == 2)
						selection.SelectWord();
					else if (e.Button == MouseButtons.Left)
					{
						selection.Anchor = pos;
						selection.Selecting = true;
						selection.SelectionState = SelectionState.Select;
					}
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (selection.Selecting && (e.Button & MouseButtons.Left) != 0)
			{
				Point pos = ScreenToText(e.Location);
				Point from = selection.Anchor;
				if (selection.SelectionState == SelectionState.SelectWord)
				{
					bool forward = TextSource.TextSource.Compare(pos, from) >= 0;
					pos = forward ? WordEnd(pos) : WordStart(pos, false);
				}
				Position = pos;
				selection.SetSelection(SelectionType.Stream, from, pos);
				MakeVisible(pos, false);
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			selection.Selecting = false;
			selection.SelectionState = SelectionState.None;
			base.OnMouseUp(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			scrolling.WindowOriginY -= e.Delta / 120 * 3;
			base.OnMouseWheel(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			source.ActiveEdit = this;
			Invalidate();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			Invalidate();
			base.OnLostFocus(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			if (painter.Font != Font)
				painter.Font = Font;
			scrolling.Update();
			base.OnFontChanged(e);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (scrolling != null)
				scrolling.Update();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (source != null)
					source.Edits.Remove(this);
				Form box = codeCompletionBox as Form;
				if (box != null)
					box.Dispose();
				Form hint = codeCompletionHint as Form;
				if (hint != null)
					hint.Dispose();
			}
			base.Dispose(disposing);
		}

		private void RaiseCustomDraw(CustomDrawEventArgs e)
		{
			if (CustomDraw != null)
				CustomDraw(this, e);
		}

		/// <summary>Plain painting, by display lines: gutter (line numbers, bookmark and line style images, at a text line's first
		/// display line), line style and mark backgrounds, selection, the text in one colour, the caret.</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			painter.Graphics = g;
			try
			{
				g.Clear(BackColor);
				Rectangle client = ClientRect;
				painter.ForeColor = ForeColor;
				painter.BackColor = BackColor;
				RaiseCustomDraw(new CustomDrawEventArgs(painter, client, DrawStage.Before, DrawState.Control, new DrawInfo()));
				int lh = Math.Max(1, painter.LineHeight);
				float cw = painter.CharWidthF;
				int left = TextLeft;
				int originX = scrolling.WindowOriginX;
				Rectangle gutterRect = gutter.Rect;
				if (gutterRect.Width > 0)
					using (SolidBrush brush = new SolidBrush(gutter.BrushColor))
						g.FillRectangle(brush, gutterRect);
				Point selFirst = selection.First, selLast = selection.Last;
				List<ILineStyle> styles = new List<ILineStyle>();
				for (int i = 0; i * lh < client.Bottom; i++)
				{
					int row = scrolling.WindowOriginY + i;
					if (row >= displayLines.Count)
						break;
					int y = i * lh;
					Point start = displayLines.RowStart(row);
					int line = start.Y;
					string disp = displayLines[row];
					styles.Clear();
					source.LineStyles.GetLineStyles(line, styles);
					for (int k = styles.Count - 1; k >= 0; k--)
					{
						ILineStyle style = styles[k];
						if (style.Index < 0 || style.Index >= lineStyles.Count)
							continue;
						IEditLineStyle editStyle = lineStyles[style.Index];
						if (!editStyle.BackColor.IsEmpty)
							FillSpan(g, editStyle.BackColor, row, style.Range.IsEmpty ? new Point(0, line) : style.Range.StartPoint,
								style.Range.IsEmpty ? new Point(int.MaxValue / 4, line) : style.Range.EndPoint, y, left, lh, client);
						if (start.X == 0 && editStyle.ImageIndex >= 0 && gutter.Images != null && editStyle.ImageIndex < gutter.Images.Images.Count && gutterRect.Width > 0)
							g.DrawImage(gutter.Images.Images[editStyle.ImageIndex], 1, y);
					}
					foreach (IRange mark in markedRanges)
						FillSpan(g, Color.LightGray, row, mark.StartPoint, mark.EndPoint, y, left, lh, client);
					if (!selection.IsEmpty)
						FillSpan(g, Focused ? SystemColors.Highlight : SystemColors.ControlLight, row, selFirst, selLast, y, left, lh, client);
					if (gutterRect.Width > 0 && start.X == 0)
						PaintGutterLine(g, line, y, gutterRect);
					string visible = disp.Length > originX ? disp.Substring(originX) : string.Empty;
					if (visible.Length > 0)
						TextRenderer.DrawText(g, visible, Font, new Point(left, y), ForeColor, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
					string marks = whiteSpace.Visible ? WhiteSpaceMarks(line, start.X, disp.Length) : string.Empty;
					if (marks.Length > originX)
						TextRenderer.DrawText(g, marks.Substring(originX), Font, new Point(left, y), whiteSpace.SymbolColor, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
					DrawInfo info = new DrawInfo { Line = row, Char = originX, Text = visible };
					RaiseCustomDraw(new CustomDrawEventArgs(painter, new Rectangle(left, y, painter.StringWidth(visible), lh), DrawStage.After,
						DrawState.Text, info));
				}
				if (Focused)
				{
					Point caret = TextToScreen(Position);
					if (caret.X >= left)
						g.FillRectangle(SystemBrushes.WindowText, caret.X, caret.Y, 2, lh);
				}
				if (borderStyle != EditBorderStyle.None)
					ControlPaint.DrawBorder(g, ClientRectangle, borderColor.IsEmpty ? SystemColors.ControlDark : borderColor, ButtonBorderStyle.Solid);
			}
			finally
			{
				painter.Graphics = null;
			}
			base.OnPaint(e);
		}

		/// <summary>The line's display columns (length of them from column from) with a dot for each space, an arrow for each tab
		/// and blanks for the rest.</summary>
		private string WhiteSpaceMarks(int line, int from, int length)
		{
			string text = Lines[line];
			StringBuilder marks = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				marks.Append(text[i] == ' ' ? '\u00B7' : text[i] == '\t' ? '\u2192' : ' ');
				marks.Append(' ', Math.Max(0, displayLines.Column(i + 1, line) - marks.Length));
			}
			return from < marks.Length ? marks.ToString(from, Math.Min(length, marks.Length - from)).TrimEnd(' ') : string.Empty;
		}

		/// <summary>Fills the part of a display line that lies between two text positions.</summary>
		private void FillSpan(Graphics g, Color color, int row, Point first, Point last, int y, int left, int lh, Rectangle client)
		{
			int line = displayLines.RowStart(row).Y;
			if (line < first.Y || line > last.Y)
				return;
			Point d1 = displayLines.PointToDisplayPoint(first);
			Point d2 = line == last.Y ? displayLines.PointToDisplayPoint(Math.Min(last.X, Lines[line].Length + 1), line) : new Point(0, int.MaxValue);
			if (row < d1.Y || row > d2.Y)
				return;
			int x1 = row == d1.Y ? DisplayToScreen(d1.X, row).X : left;
			int x2 = row == d2.Y ? DisplayToScreen(d2.X, row).X : client.Right;
			x1 = Math.Max(x1, left);
			if (x2 > x1)
				using (SolidBrush brush = new SolidBrush(color))
					g.FillRectangle(brush, x1, y, x2 - x1, lh);
		}

		private void PaintGutterLine(Graphics g, int line, int y, Rectangle gutterRect)
		{
			if ((gutter.Options & GutterOptions.PaintLineNumbers) != 0)
				TextRenderer.DrawText(g, (line + 1).ToString(), Font, new Rectangle(gutter.Visible ? gutter.Width : 0, y,
					gutterRect.Width - (gutter.Visible ? gutter.Width : 0) - 4, painter.LineHeight), SystemColors.GrayText,
					TextFormatFlags.Right | TextFormatFlags.NoPadding);
			if (!gutter.Visible || (gutter.Options & GutterOptions.PaintBookMarks) == 0)
				return;
			foreach (BookMark bookMark in source.BookMarks)
				if (bookMark.Line == line)
				{
					if (gutter.Images != null && gutter.BookMarkImageIndex >= 0 && gutter.BookMarkImageIndex < gutter.Images.Images.Count)
						g.DrawImage(gutter.Images.Images[gutter.BookMarkImageIndex], 1, y);
					else
						g.FillRectangle(Brushes.SteelBlue, 3, y + 2, Math.Max(4, gutter.Width - 6), Math.Max(4, painter.LineHeight - 4));
				}
		}

		#endregion
	}
}
