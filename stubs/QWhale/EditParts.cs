// Stand-in for the QWhale.Editor option objects and helpers (outside library not available): gutter, scrolling, outlining,
// braces, white space, printing, key list, display lines, edit line styles, painter and draw event data, kept as plain values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace QWhale.Editor
{
	public enum EditBorderStyle { None, Single, Fixed3D }

	[Flags]
	public enum BracesOptions { None = 0, Highlight = 0x1, HighlightText = 0x2 }

	[Flags]
	public enum GutterOptions { None = 0, PaintLineNumbers = 0x1, PaintBookMarks = 0x2, PaintLineModificators = 0x4 }

	[Flags]
	public enum NavigateOptions { None = 0, BeyondEol = 0x1, UpAtLineBegin = 0x2, DownAtLineEnd = 0x4, MoveOnRightButton = 0x8 }

	[Flags]
	public enum IndentOptions { None = 0, AutoIndent = 0x1, SmartIndent = 0x2, JumpToIndent = 0x4 }

	[Flags]
	public enum OutlineOptions { None = 0, DrawLines = 0x1, DrawButtons = 0x2, ShowHints = 0x4 }

	[Flags]
	public enum PrintOptions
	{
		None = 0, LineNumbers = 0x1, PageNumbers = 0x2, WordWrap = 0x4, PrintSelection = 0x8, UseColors = 0x10, UseHeader = 0x20,
		UseFooter = 0x40, DisplayProgress = 0x80
	}

	[Flags]
	public enum ScrollingOptions { None = 0, SmoothScroll = 0x1 }

	[Flags]
	public enum LineStyleOptions { None = 0, BeyondEol = 0x1, DottedMarker = 0x2 }

	[Flags]
	public enum SelectionOptions
	{
		None = 0, DrawBorder = 0x1, SelectBeyondEol = 0x2, UseColors = 0x4, DisableSelection = 0x200, DisableDragging = 0x20000
	}

	public enum SelectionType { None, Stream, Block }

	public enum SelectionState { None, Select, SelectWord, Drag }

	public enum DrawStage { Before, After }

	[Flags]
	public enum DrawState { None = 0, Control = 0x1, Gutter = 0x2, Text = 0x4, BeyondEol = 0x8, WhiteSpace = 0x10 }

	[Flags]
	public enum HitTest { None = 0, Text = 0x1, BeyondEol = 0x2, Gutter = 0x4, BeyondEof = 0x8 }

	public static class EditConsts
	{
		public static string DefaultCodeCompletionChars = ".";
		public static int DefaultCompletionStartDelay = 300;
		public static SelectionOptions DefaultSelectionOptions = SelectionOptions.SelectBeyondEol | SelectionOptions.DisableSelection |
			SelectionOptions.DisableDragging;
		public static int DefaultWrapImageIndex = 0;
		public static char[] DefaultDelimiters = " \t,.;:()[]{}<>+-*/%=!&|^~?\"'\\@#$".ToCharArray();
		public const char WordWrapSymbol = '\u21B5';
	}

	public class HitTestInfo
	{
		public HitTest HitTest;
		public Point Position;
	}

	public class Gutter
	{
		private SyntaxEdit owner;
		private bool visible = true;
		private int width = 18;
		private GutterOptions options = GutterOptions.PaintBookMarks;
		private Color brushColor = SystemColors.Control;

		public Gutter(SyntaxEdit owner)
		{
			this.owner = owner;
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; owner.Invalidate(); }
		}

		public int Width
		{
			get { return width; }
			set { width = value; owner.Invalidate(); }
		}

		public GutterOptions Options
		{
			get { return options; }
			set { options = value; owner.Invalidate(); }
		}

		public Color BrushColor
		{
			get { return brushColor; }
			set { brushColor = value; owner.Invalidate(); }
		}

		public ImageList Images { get; set; }

		public int BookMarkImageIndex { get; set; }

		/// <summary>The gutter area (with the line numbers) in client coordinates.</summary>
		public Rectangle Rect
		{
			get
			{
				int w = visible ? width : 0;
				if ((options & GutterOptions.PaintLineNumbers) != 0)
					w += owner.Painter.FontWidth * Math.Max(3, owner.Lines.Count.ToString().Length) + 6;
				return new Rectangle(0, 0, w, owner.ClientRect.Height);
			}
		}
	}

	public class Scrolling
	{
		private SyntaxEdit owner;
		private int windowOriginX;
		private int windowOriginY;
		private int updateCount;
		private RichTextBoxScrollBars scrollBars = RichTextBoxScrollBars.Both;
		internal HScrollBar hScrollBar = new HScrollBar();
		internal VScrollBar vScrollBar = new VScrollBar();

		public Scrolling(SyntaxEdit owner)
		{
			this.owner = owner;
			hScrollBar.Dock = DockStyle.Bottom;
			vScrollBar.Dock = DockStyle.Right;
			hScrollBar.Scroll += delegate { WindowOriginX = hScrollBar.Value; };
			vScrollBar.Scroll += delegate { WindowOriginY = vScrollBar.Value; };
		}

		public event EventHandler HorizontalScroll;
		public event EventHandler VerticalScroll;

		public int WindowOriginX
		{
			get { return windowOriginX; }
			set
			{
				value = Math.Max(0, value);
				if (value == windowOriginX)
					return;
				windowOriginX = value;
				Update();
				if (HorizontalScroll != null)
					HorizontalScroll(owner, EventArgs.Empty);
			}
		}

		public int WindowOriginY
		{
			get { return windowOriginY; }
			set
			{
				value = Math.Max(0, Math.Min(value, owner.DisplayLines.Count - 1));
				if (value == windowOriginY)
					return;
				windowOriginY = value;
				Update();
				if (VerticalScroll != null)
					VerticalScroll(owner, EventArgs.Empty);
			}
		}

		public RichTextBoxScrollBars ScrollBars
		{
			get { return scrollBars; }
			set { scrollBars = value; Update(); }
		}

		public ScrollingOptions Options { get; set; }

		public int DefaultHorzScrollSize { get; set; }

		public HScrollBar HScrollBar
		{
			get { return hScrollBar; }
		}

		public VScrollBar VScrollBar
		{
			get { return vScrollBar; }
		}

		public bool HorzScrollbarVisible
		{
			get { return hScrollBar.Visible; }
		}

		public bool VertScrollbarVisible
		{
			get { return vScrollBar.Visible; }
		}

		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			if (updateCount > 0 && --updateCount == 0)
				Update();
		}

		/// <summary>Shows the bars the ScrollBars setting asks for (forced ones always) and sets their ranges.</summary>
		internal void Update()
		{
			if (updateCount > 0)
				return;
			bool forcedH = scrollBars == RichTextBoxScrollBars.ForcedBoth || scrollBars == RichTextBoxScrollBars.ForcedHorizontal;
			bool forcedV = scrollBars == RichTextBoxScrollBars.ForcedBoth || scrollBars == RichTextBoxScrollBars.ForcedVertical;
			bool wantH = forcedH || scrollBars == RichTextBoxScrollBars.Both || scrollBars == RichTextBoxScrollBars.Horizontal;
			bool wantV = forcedV || scrollBars == RichTextBoxScrollBars.Both || scrollBars == RichTextBoxScrollBars.Vertical;
			int lines = owner.DisplayLines.Count;
			int maxLen = owner.MaxDisplayLength();
			bool showV = wantV && (forcedV || lines > owner.VisibleLineCount);
			bool showH = wantH && !owner.WordWrap && (forcedH || maxLen > owner.VisibleColumnCount);
			vScrollBar.Visible = showV;
			hScrollBar.Visible = showH;
			vScrollBar.Maximum = Math.Max(0, owner.DisplayLines.Count - 1 + Math.Max(1, owner.VisibleLineCount) - 1); // wrapped at the width left by the bars
			vScrollBar.LargeChange = Math.Max(1, owner.VisibleLineCount);
			vScrollBar.Value = Math.Min(windowOriginY, vScrollBar.Maximum);
			hScrollBar.Maximum = Math.Max(0, maxLen + Math.Max(1, owner.VisibleColumnCount));
			hScrollBar.LargeChange = Math.Max(1, owner.VisibleColumnCount);
			hScrollBar.Value = Math.Min(windowOriginX, hScrollBar.Maximum);
			owner.Invalidate();
		}
	}

	public class Outlining
	{
		private SyntaxEdit owner;

		public Outlining(ISyntaxEdit owner)
		{
			this.owner = owner as SyntaxEdit;
		}

		protected ISyntaxEdit Owner
		{
			get { return owner; }
		}

		public virtual bool AllowOutlining { get; set; }

		public virtual OutlineOptions OutlineOptions { get; set; }

		public virtual Color OutlineColor { get; set; }

		/// <summary>Plain stand-in: no region is ever collapsed, so every line is visible.</summary>
		public virtual bool IsVisible(int line)
		{
			return true;
		}
	}

	public class Braces
	{
		public BracesOptions BracesOptions { get; set; }
		public Color BackColor { get; set; }
		public FontStyle FontStyle { get; set; }
	}

	public class WhiteSpace
	{
		private SyntaxEdit owner;
		private bool visible;

		public WhiteSpace(SyntaxEdit owner)
		{
			this.owner = owner;
			SymbolColor = SystemColors.ControlDark;
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; owner.Invalidate(); }
		}

		public Color SymbolColor { get; set; }
	}

	public class Printing
	{
		public Printing()
		{
			AllowedOptions = Options = PrintOptions.PageNumbers | PrintOptions.UseColors;
		}

		public PrintOptions AllowedOptions { get; set; }
		public PrintOptions Options { get; set; }
	}

	/// <summary>The editor's shortcut table: key (with modifiers) to the action it runs.</summary>
	public class KeyList
	{
		private SyntaxEdit owner;
		private Dictionary<Keys, Action> actions = new Dictionary<Keys, Action>();

		public KeyList(SyntaxEdit owner)
		{
			this.owner = owner;
			InitShortcuts();
		}

		public void InitShortcuts()
		{
			actions.Clear();
			actions[Keys.Control | Keys.C] = actions[Keys.Control | Keys.Insert] = owner.Copy;
			actions[Keys.Control | Keys.X] = actions[Keys.Shift | Keys.Delete] = owner.Cut;
			actions[Keys.Control | Keys.V] = actions[Keys.Shift | Keys.Insert] = owner.Paste;
			actions[Keys.Control | Keys.A] = owner.SelectAllText;
			actions[Keys.Control | Keys.Z] = actions[Keys.Alt | Keys.Back] = owner.Undo;
			actions[Keys.Control | Keys.Y] = actions[Keys.Control | Keys.Shift | Keys.Z] = owner.Redo;
			actions[Keys.Control | Keys.Space] = owner.ListMembers;
			actions[Keys.Control | Keys.Shift | Keys.Space] = owner.ParameterInfo;
		}

		internal bool Execute(Keys keyData)
		{
			Action action;
			if (!actions.TryGetValue(keyData, out action))
				return false;
			action();
			return true;
		}
	}

	/// <summary>Maps text positions (tabs as one char) to display positions (tabs expanded to the tab stop). With WordWrap each text
	/// line is broken into display lines at the visible width (after the last space before it, where there is one).</summary>
	public class DisplayLines
	{
		private SyntaxEdit owner;
		private List<Point> rows = new List<Point>(); // with WordWrap: each display line's first display column (X) and text line (Y)
		private List<int> firstRows = new List<int>(); // each text line's first display line
		private object wrapKey;

		public DisplayLines(SyntaxEdit owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return Wrapped() ? rows.Count : owner.Lines.Count; }
		}

		public string this[int index]
		{
			get
			{
				if (!Wrapped())
					return index >= 0 && index < owner.Lines.Count ? Expand(owner.Lines[index]) : string.Empty;
				if (index < 0 || index >= rows.Count)
					return string.Empty;
				string s = Expand(owner.Lines[rows[index].Y]);
				return s.Substring(rows[index].X, Math.Min(NextStart(index), s.Length) - rows[index].X);
			}
		}

		private int TabSize
		{
			get { return Math.Max(1, owner.Lines.TabStops[0]); }
		}

		/// <summary>With WordWrap, (re)breaks the text lines when the text, the visible width or the tab size changed.</summary>
		private bool Wrapped()
		{
			if (!owner.WordWrap)
				return false;
			int width = owner.VisibleColumnCount;
			object key = Tuple.Create(owner.Lines, owner.TextSourceCore.version, width, TabSize);
			if (key.Equals(wrapKey))
				return true;
			wrapKey = key;
			rows.Clear();
			firstRows.Clear();
			for (int i = 0; i < owner.Lines.Count; i++)
			{
				string s = Expand(owner.Lines[i]);
				firstRows.Add(rows.Count);
				rows.Add(new Point(0, i));
				for (int start = 0; s.Length - start > width; rows.Add(new Point(start, i)))
				{
					int space = s.LastIndexOf(' ', start + width - 1, width - 1);
					start = space >= 0 ? space + 1 : start + width;
				}
			}
			return true;
		}

		/// <summary>Where the display line after a wrapped one starts, when it belongs to the same text line.</summary>
		private int NextStart(int index)
		{
			return index + 1 < rows.Count && rows[index + 1].Y == rows[index].Y ? rows[index + 1].X : int.MaxValue;
		}

		/// <summary>The text line a display line shows (Y) and the display column of that line it starts at (X).</summary>
		internal Point RowStart(int index)
		{
			return Wrapped() && index >= 0 && index < rows.Count ? rows[index] : new Point(0, index);
		}

		internal string Expand(string s)
		{
			if (s.IndexOf('\t') < 0)
				return s;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (char ch in s)
				if (ch == '\t')
					sb.Append(' ', TabSize - sb.Length % TabSize);
				else
					sb.Append(ch);
			return sb.ToString();
		}

		/// <summary>The display column of a text position in its text line (tabs expanded, not wrapped).</summary>
		internal int Column(int x, int y)
		{
			if (y < 0 || y >= owner.Lines.Count)
				return x;
			string s = owner.Lines[y];
			int col = 0;
			for (int i = 0; i < x; i++)
				col = i < s.Length && s[i] == '\t' ? col + TabSize - col % TabSize : col + 1;
			return col;
		}

		public Point PointToDisplayPoint(Point position)
		{
			return PointToDisplayPoint(position.X, position.Y);
		}

		public Point PointToDisplayPoint(int x, int y)
		{
			int col = Column(x, y);
			if (y < 0 || y >= owner.Lines.Count || !Wrapped())
				return new Point(col, y);
			int row = firstRows[y];
			while (NextStart(row) <= col)
				row++;
			return new Point(col - rows[row].X, row);
		}

		public Point DisplayPointToPoint(Point position)
		{
			return DisplayPointToPoint(position.X, position.Y);
		}

		public Point DisplayPointToPoint(int x, int y)
		{
			if (Wrapped() && y >= 0 && y < rows.Count)
			{
				// A column beyond a wrapped display line stays on its last character.
				x = Math.Min(rows[y].X + x, NextStart(y) - 1);
				y = rows[y].Y;
			}
			if (y < 0 || y >= owner.Lines.Count)
				return new Point(x, y);
			string s = owner.Lines[y];
			int col = 0;
			int i = 0;
			for (; i < s.Length; i++)
			{
				int next = s[i] == '\t' ? col + TabSize - col % TabSize : col + 1;
				if (next > x)
					return new Point(x - col >= next - x ? i + 1 : i, y);
				col = next;
			}
			return new Point(i + (x - col), y);
		}
	}

	public interface IEditLineStyle
	{
		string Name { get; set; }
		Color ForeColor { get; set; }
		Color BackColor { get; set; }
		Color PenColor { get; set; }
		int ImageIndex { get; set; }
		LineStyleOptions Options { get; set; }
	}

	public class EditLineStyle : IEditLineStyle
	{
		public string Name { get; set; }
		public Color ForeColor { get; set; }
		public Color BackColor { get; set; }
		public Color PenColor { get; set; }
		public int ImageIndex { get; set; }
		public LineStyleOptions Options { get; set; }
	}

	/// <summary>The named styles the text source's line styles refer to by index.</summary>
	public class EditLineStyles : IEnumerable
	{
		private List<IEditLineStyle> list = new List<IEditLineStyle>();

		public int Count
		{
			get { return list.Count; }
		}

		public IEditLineStyle this[int index]
		{
			get { return list[index]; }
		}

		public int AddLineStyle(string name, Color foreColor, Color backColor, Color penColor, int imageIndex, LineStyleOptions options)
		{
			EditLineStyle style = new EditLineStyle();
			style.Name = name;
			style.ForeColor = foreColor;
			style.BackColor = backColor;
			style.PenColor = penColor;
			style.ImageIndex = imageIndex;
			style.Options = options;
			list.Add(style);
			return list.Count - 1;
		}

		public int IndexOfName(string name)
		{
			return list.FindIndex(s => s.Name == name);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public delegate void StyleModifierDelegate(int lineIndex, int charIndex, ref int style);

	public class EditSyntaxPaint
	{
		/// <summary>Called per character with the style index a character is painted with; may change it.</summary>
		public StyleModifierDelegate StyleModifier { get; set; }
	}

	public interface IPainter
	{
		Font Font { get; set; }
		int LineHeight { get; }
		int FontWidth { get; }
		Color ForeColor { get; set; }
		Color BackColor { get; set; }
		int StringWidth(string text);
		int StringWidth(string text, int pos, int len);
		int CharWidth(char ch, int count);
		void DrawLine(int x1, int y1, int x2, int y2);
		void DrawPolygon(Point[] points, Color color);
		void DrawWave(Rectangle rect, Color color);
		void FillRectangle(Rectangle rect);
		void ExcludeClipRect(Rectangle rect);
		void Clear();
	}

	/// <summary>Draws on the Graphics of the paint in progress (no-ops outside painting); text is measured as monospaced.</summary>
	public class Painter : IPainter
	{
		private Font font;
		private int lineHeight;
		private float charWidth;
		internal Graphics Graphics;

		public Painter(Font font)
		{
			Font = font;
		}

		public Font Font
		{
			get { return font; }
			set
			{
				font = value;
				lineHeight = font.Height;
				Size size = TextRenderer.MeasureText("MMMMMMMMMMMMMMMMMMMM", font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding);
				charWidth = Math.Max(1f, size.Width / 20f);
			}
		}

		public int LineHeight
		{
			get { return lineHeight; }
		}

		public int FontWidth
		{
			get { return (int)Math.Round(charWidth); }
		}

		internal float CharWidthF
		{
			get { return charWidth; }
		}

		public Color ForeColor { get; set; }

		public Color BackColor { get; set; }

		public int StringWidth(string text)
		{
			return StringWidth(text, 0, text.Length);
		}

		public int StringWidth(string text, int pos, int len)
		{
			return (int)Math.Round(Math.Max(0, len) * charWidth);
		}

		public int CharWidth(char ch, int count)
		{
			return (int)Math.Round(count * charWidth);
		}

		public void DrawLine(int x1, int y1, int x2, int y2)
		{
			if (Graphics != null)
				using (Pen pen = new Pen(ForeColor))
					Graphics.DrawLine(pen, x1, y1, x2, y2);
		}

		public void DrawPolygon(Point[] points, Color color)
		{
			if (Graphics != null)
				using (SolidBrush brush = new SolidBrush(color))
					Graphics.FillPolygon(brush, points);
		}

		public void DrawWave(Rectangle rect, Color color)
		{
			if (Graphics == null || rect.Width <= 0)
				return;
			using (Pen pen = new Pen(color))
			{
				int y = rect.Bottom - 2;
				for (int x = rect.Left; x < rect.Right - 1; x += 2)
					Graphics.DrawLine(pen, x, (x / 2) % 2 == 0 ? y : y - 1, x + 2, (x / 2) % 2 == 0 ? y - 1 : y);
			}
		}

		public void FillRectangle(Rectangle rect)
		{
			if (Graphics != null)
				using (SolidBrush brush = new SolidBrush(BackColor))
					Graphics.FillRectangle(brush, rect);
		}

		public void ExcludeClipRect(Rectangle rect)
		{
			if (Graphics != null)
				Graphics.ExcludeClip(rect);
		}

		/// <summary>Drops cached measurements (after a system colour or font change).</summary>
		public void Clear()
		{
			Font = font;
		}
	}

	public class DrawInfo
	{
		public int Line;
		public int Char;
		public string Text = string.Empty;
	}

	public class CustomDrawEventArgs : EventArgs
	{
		public CustomDrawEventArgs(IPainter painter, Rectangle rect, DrawStage drawStage, DrawState drawState, DrawInfo drawInfo)
		{
			Painter = painter;
			Rect = rect;
			DrawStage = drawStage;
			DrawState = drawState;
			DrawInfo = drawInfo;
		}

		public IPainter Painter { get; private set; }
		public Rectangle Rect { get; private set; }
		public DrawStage DrawStage { get; private set; }
		public DrawState DrawState { get; private set; }
		public DrawInfo DrawInfo { get; private set; }
		public bool Handled { get; set; }
	}

	public delegate void CustomDrawEventHandler(object sender, CustomDrawEventArgs e);
}
