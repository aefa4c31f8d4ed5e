// Stand-in for QWhale.Editor.Selection (outside library not available): the stream selection between two text positions
// (block selection is not kept apart: every selection is a stream).
using System;
using System.Drawing;
using QWhale.Editor.TextSource;

namespace QWhale.Editor
{
	public class Selection
	{
		private SyntaxEdit owner;
		private Point start;
		private Point end;
		internal Point Anchor;
		internal bool Selecting;

		public Selection(ISyntaxEdit owner)
		{
			this.owner = owner as SyntaxEdit;
		}

		protected ISyntaxEdit Owner
		{
			get { return owner; }
		}

		public SelectionState SelectionState { get; set; }

		public bool IsEmpty
		{
			get { return start == end; }
		}

		/// <summary>Where the selection was started (may lie after SelEnd).</summary>
		public Point SelStart
		{
			get { return start; }
		}

		public Point SelEnd
		{
			get { return end; }
		}

		internal Point First
		{
			get { return TextSource.TextSource.Compare(start, end) <= 0 ? start : end; }
		}

		internal Point Last
		{
			get { return TextSource.TextSource.Compare(start, end) <= 0 ? end : start; }
		}

		/// <summary>Location is the first selected position (column, line); Right and Bottom give the last.</summary>
		public Rectangle SelectionRect
		{
			get
			{
				Point first = First;
				Point last = Last;
				return new Rectangle(first.X, first.Y, last.X - first.X, last.Y - first.Y);
			}
		}

		public string SelectedText
		{
			get { return IsEmpty ? string.Empty : owner.TextSourceCore.GetText(First, Last); }
			set
			{
				if (owner.ReadOnly)
					return;
				Point at = IsEmpty ? owner.Position : First;
				Point endPos = owner.TextSourceCore.Replace(at, IsEmpty ? at : Last, value ?? string.Empty, UpdateReason.InsertBlock);
				SetSelection(SelectionType.Stream, endPos, endPos);
				owner.Position = endPos;
			}
		}

		public void SetSelection(SelectionType selectionType, Point selStart, Point selEnd)
		{
			if (start == selStart && end == selEnd)
				return;
			start = selStart;
			end = selEnd;
			owner.OnSelectionChangedCore();
		}

		/// <summary>Unselects (the text stays).</summary>
		public void Clear()
		{
			Point pos = owner.Position;
			SetSelection(SelectionType.None, pos, pos);
		}

		public bool IsPosInSelection(Point position)
		{
			return !IsEmpty && TextSource.TextSource.Compare(First, position) <= 0 && TextSource.TextSource.Compare(position, Last) < 0;
		}

		/// <summary>Extends the selection from its start (the caret when empty) to the end of the text.</summary>
		public void SelectFileEnd()
		{
			Point from = IsEmpty ? owner.Position : start;
			int last = owner.Lines.Count - 1;
			Point to = new Point(owner.Lines[last].Length, last);
			SetSelection(SelectionType.Stream, from, to);
			owner.Position = to;
		}

		/// <summary>Indents the selected lines (the caret's line when nothing is selected) by one tab stop.</summary>
		public void Indent()
		{
			owner.IndentSelection(false);
		}

		/// <summary>Takes one tab stop of indent off the selected lines (the caret's line when nothing is selected).</summary>
		public void Unindent()
		{
			owner.IndentSelection(true);
		}

		/// <summary>Takes the caret as the point the next mouse or keyboard selection starts from.</summary>
		public void UpdateSelStart(bool keepSelection)
		{
			Anchor = owner.Position;
			if (!keepSelection)
				SetSelection(SelectionType.None, Anchor, Anchor);
		}

		public void SelectWord()
		{
			int wordStart, wordEnd;
			Point pos = owner.Position;
			if (((TextStrings)owner.Lines).GetWord(pos, out wordStart, out wordEnd))
			{
				SetSelection(SelectionType.Stream, new Point(wordStart, pos.Y), new Point(wordEnd, pos.Y));
				owner.Position = new Point(wordEnd, pos.Y);
			}
		}

		/// <summary>Starts a mouse selection from the current selection start.</summary>
		public void StartSelection()
		{
			Anchor = IsEmpty ? owner.Position : First;
			Selecting = true;
			SelectionState = SelectionState.Select;
		}

		internal void Validate()
		{
			TextSource.TextSource source = owner.TextSourceCore;
			Point s = source.Clip(start), e = source.Clip(end);
			if (s != start || e != end)
				SetSelection(SelectionType.None, s, e);
		}
	}
}
