// Stand-in for QWhale.Editor.CodeCompletion (outside library not available): the completion list box (a ListBox in a popup
// form that filters on the typed text and inserts the chosen item) and the hint window showing its provider's text.
using System;
using System.Drawing;
using System.Windows.Forms;
using QWhale.Editor.TextSource;
using QWhale.Syntax.CodeCompletion;

namespace QWhale.Editor.CodeCompletion
{
	[Flags]
	public enum CodeCompletionFlags
	{
		None = 0,
		CloseOnMouseLeave = 0x1,
		AutoSelect = 0x2,
		AcceptOnTab = 0x4,
		AcceptOnEnter = 0x8,
		CloseOnLostFocus = 0x10
	}

	public interface IQuickInfo : ICodeCompletionProvider
	{
		string Text { get; set; }
	}

	public interface IParameterInfo : ICodeCompletionProvider
	{
		int SelIndex { get; set; }
	}

	public class ClosingEventArgs : EventArgs
	{
		public ClosingEventArgs(bool accept, ICodeCompletionProvider provider, int selectedIndex)
		{
			Accept = accept;
			Provider = provider;
			SelectedIndex = selectedIndex;
		}

		public bool Accept { get; set; }
		public ICodeCompletionProvider Provider { get; private set; }
		public int SelectedIndex { get; private set; }
	}

	public interface ICodeCompletionWindow
	{
		bool Visible { get; set; }
		Point Location { get; set; }
		Control OwnerControl { get; }
		ICodeCompletionProvider Provider { get; set; }
		Point StartPos { get; set; }
		Point EndPos { get; set; }
		Point DisplayPos { get; set; }
		CodeCompletionFlags CompletionFlags { get; set; }
		Control PopupControl { get; }
		void Close(bool accept);
	}

	public interface ICodeCompletionBox : ICodeCompletionWindow
	{
		bool PerformSearch();
	}

	public interface ICodeCompletionHint : ICodeCompletionWindow
	{
	}

	public interface ICodeCompletionEdit
	{
		void UpdateText(string text);
	}

	/// <summary>A popup form tied to an editor: the provider it shows and the text span (start, end) it stands for.</summary>
	public class CodeCompletionWindow : Form, ICodeCompletionWindow
	{
		protected Control prevFocused;
		private ISyntaxEdit owner;
		private ICodeCompletionProvider provider;
		private Control popupControl;
		private Point startPos;
		private Point endPos;
		private Point displayPos;
		private CodeCompletionFlags completionFlags;

		public CodeCompletionWindow(ISyntaxEdit owner)
		{
			this.owner = owner;
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			KeyPreview = false;
		}

		public Control OwnerControl
		{
			get { return owner as Control; }
		}

		public ISyntaxEdit GetSyntaxEdit()
		{
			return owner;
		}

		public ICodeCompletionProvider Provider
		{
			get { return provider; }
			set { SetProvider(value); }
		}

		protected virtual void SetProvider(ICodeCompletionProvider provider)
		{
			this.provider = provider;
		}

		public Point StartPos
		{
			get { return startPos; }
			set { startPos = value; }
		}

		public Point EndPos
		{
			get { return endPos; }
			set { endPos = value; }
		}

		public Point DisplayPos
		{
			get { return displayPos; }
			set { displayPos = value; }
		}

		public CodeCompletionFlags CompletionFlags
		{
			get { return completionFlags; }
			set { completionFlags = value; }
		}

		public virtual Control PrevFocused
		{
			get { return prevFocused; }
			set { prevFocused = value; }
		}

		public Control PopupControl
		{
			get
			{
				if (popupControl == null)
				{
					popupControl = CreatePopupControl();
					popupControl.Dock = DockStyle.Fill;
					Controls.Add(popupControl);
				}
				return popupControl;
			}
		}

		protected virtual Control CreatePopupControl()
		{
			return new Panel();
		}

		/// <summary>Shows the window for a provider at a screen position.</summary>
		internal void Popup(ICodeCompletionProvider provider, Point location, Point startPos, Point endPos, Point displayPos,
			bool setFocus, bool ensureVisible, Control prevFocus)
		{
			this.startPos = startPos;
			this.endPos = endPos;
			this.displayPos = displayPos;
			Provider = provider;
			if (!Visible)
				prevFocused = prevFocus ?? OwnerControl;
			if (ensureVisible)
				EnsureVisible(ref location);
			showFocused = setFocus;
			DoShow(location);
		}

		private bool showFocused;

		protected override bool ShowWithoutActivation
		{
			get { return !showFocused; }
		}

		protected virtual void DoShow(Point position)
		{
			Location = position;
			if (!Visible)
			{
				Form form = OwnerControl != null ? OwnerControl.FindForm() : null;
				if (form != null && form != this && !form.IsDisposed)
					Owner = form;
				Show();
			}
			if (showFocused)
				PopupControl.Focus();
		}

		protected virtual void DoHide()
		{
			if (Visible)
				Hide();
		}

		public void Close(bool accept)
		{
			Close(accept, true);
		}

		/// <summary>Hides the window and lets the editor act on it (insert the chosen item when accepted).</summary>
		public virtual void Close(bool accept, bool setFocus)
		{
			if (!Visible)
				return;
			int index = GetSelectedIndexCore();
			DoHide();
			SyntaxEdit edit = owner as SyntaxEdit;
			if (edit != null)
				edit.WindowClosed(this, new ClosingEventArgs(accept, provider, index));
			if (setFocus && prevFocused != null && !prevFocused.IsDisposed && prevFocused.CanFocus)
				prevFocused.Focus();
		}

		internal virtual int GetSelectedIndexCore()
		{
			return -1;
		}

		/// <summary>Keeps the window inside the working area of the screen it would appear on.</summary>
		public virtual void EnsureVisible(ref Point position)
		{
			Rectangle area = Screen.GetWorkingArea(position);
			if (position.X + Width > area.Right)
				position.X = Math.Max(area.Left, area.Right - Width);
			if (position.Y + Height > area.Bottom)
				position.Y = Math.Max(area.Top, position.Y - Height - (owner is SyntaxEdit ? ((SyntaxEdit)owner).Painter.LineHeight : 0));
			if (position.X < area.Left)
				position.X = area.Left;
			if (position.Y < area.Top)
				position.Y = area.Top;
		}

		/// <summary>Whether the caret is still inside the span this window stands for.</summary>
		protected virtual bool IsPositionValid()
		{
			if (owner == null)
				return false;
			Point pos = owner.Position;
			return pos.Y == startPos.Y && pos.X >= startPos.X && (endPos.Y != startPos.Y || pos.X <= Math.Max(endPos.X, startPos.X) + 1);
		}

		protected virtual bool NeedToClose()
		{
			return !IsPositionValid();
		}

		internal void CheckClose()
		{
			if (Visible && NeedToClose())
				Close(false, false);
		}

		protected void DoMouseWheel(object sender, MouseEventArgs e)
		{
			SyntaxEdit edit = owner as SyntaxEdit;
			if (edit != null)
				edit.Scrolling.WindowOriginY -= Math.Sign(e.Delta) * 3;
		}
	}

	/// <summary>The completion list: items from the provider, filtered on the text typed since StartPos.</summary>
	public class CodeCompletionBox : CodeCompletionWindow, ICodeCompletionBox
	{
		private class Item
		{
			public int Index;
			public string Text;

			public override string ToString()
			{
				return Text;
			}
		}

		private ListBox listBox;
		private ICodeCompletionEdit codeEdit;
		private bool sorted = true;
		private int dropDownCount = 8;

		public CodeCompletionBox(ISyntaxEdit owner)
			: base(owner)
		{
			CompletionFlags = CodeCompletionFlags.AcceptOnEnter;
			listBox = (ListBox)PopupControl;
			listBox.IntegralHeight = false;
			listBox.SelectedIndexChanged += delegate { UpdateDescription(); };
			listBox.DoubleClick += delegate { Close(true, true); };
			Control edit = CreateCodeEdit() as Control;
			if (edit != null)
			{
				codeEdit = (ICodeCompletionEdit)edit;
				edit.Dock = DockStyle.Bottom;
				edit.Visible = false;
				Controls.Add(edit);
			}
		}

		public ListBox ListBox
		{
			get { return listBox; }
		}

		public bool Sorted
		{
			get { return sorted; }
			set { sorted = value; listBox.Sorted = value; }
		}

		public int DropDownCount
		{
			get { return dropDownCount; }
			set { dropDownCount = Math.Max(1, value); UpdateSize(); }
		}

		protected override Control CreatePopupControl()
		{
			return new ListBox();
		}

		protected virtual ICodeCompletionEdit CreateCodeEdit()
		{
			return new CodeCompletionEdit(GetSyntaxEdit(), this);
		}

		protected override void SetProvider(ICodeCompletionProvider provider)
		{
			base.SetProvider(provider);
			listBox.BeginUpdate();
			try
			{
				listBox.Items.Clear();
				if (provider != null)
					for (int i = 0; i < provider.Count; i++)
						listBox.Items.Add(new Item { Index = i, Text = provider.GetText(i) });
			}
			finally
			{
				listBox.EndUpdate();
			}
			UpdateSize();
		}

		private void UpdateSize()
		{
			int rows = Math.Max(1, Math.Min(dropDownCount, listBox.Items.Count));
			int width = 200;
			foreach (object item in listBox.Items)
				width = Math.Max(width, TextRenderer.MeasureText(item.ToString(), listBox.Font).Width + SystemInformation.VerticalScrollBarWidth + 8);
			Control edit = codeEdit as Control;
			ClientSize = new Size(Math.Min(width, 600), rows * listBox.ItemHeight + 4 + (edit != null && edit.Visible ? edit.Height : 0));
		}

		/// <summary>The provider index of the selected item, or -1.</summary>
		public int GetSelectedIndex()
		{
			Item item = listBox.SelectedItem as Item;
			return item != null ? item.Index : -1;
		}

		internal override int GetSelectedIndexCore()
		{
			return GetSelectedIndex();
		}

		private string TypedText()
		{
			ISyntaxEdit edit = GetSyntaxEdit();
			if (edit == null || EndPos.Y != StartPos.Y || EndPos.X <= StartPos.X || StartPos.Y >= edit.Lines.Count)
				return string.Empty;
			string line = edit.Lines[StartPos.Y];
			if (StartPos.X >= line.Length)
				return string.Empty;
			return line.Substring(StartPos.X, Math.Min(EndPos.X, line.Length) - StartPos.X);
		}

		/// <summary>Selects the first item starting with the typed text (nothing when none does); returns whether one does.</summary>
		public virtual bool PerformSearch()
		{
			string text = TypedText();
			for (int i = 0; i < listBox.Items.Count; i++)
				if (listBox.Items[i].ToString().StartsWith(text, StringComparison.OrdinalIgnoreCase))
				{
					listBox.SelectedIndex = i;
					return true;
				}
			listBox.SelectedIndex = -1;
			return false;
		}

		private void UpdateDescription()
		{
			Control edit = codeEdit as Control;
			if (edit == null)
				return;
			int index = GetSelectedIndex();
			string description = index >= 0 && Provider != null ? Provider.GetDescription(index) : null;
			codeEdit.UpdateText(description);
			bool show = !string.IsNullOrEmpty(description);
			if (edit.Visible != show)
			{
				edit.Visible = show;
				UpdateSize();
			}
		}

		protected override void DoShow(Point position)
		{
			base.DoShow(position);
			PerformSearch();
		}

		/// <summary>Keys typed while the list has focus: Enter, Tab accept; Escape cancels; characters go to the editor and
		/// filter the list; a non-word character accepts the selection first.</summary>
		protected override bool ProcessKeyPreview(ref Message m)
		{
			const int WM_KEYDOWN = 0x100, WM_CHAR = 0x102, WM_SYSKEYDOWN = 0x104;
			SyntaxEdit edit = GetSyntaxEdit() as SyntaxEdit;
			if (edit == null || !Visible)
				return base.ProcessKeyPreview(ref m);
			if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN)
			{
				Keys key = (Keys)(m.WParam.ToInt32() & 0xFFFF);
				switch (key)
				{
					case Keys.Return:
						Close(GetSelectedIndex() >= 0, true);
						return true;
					case Keys.Tab:
						Close((CompletionFlags & CodeCompletionFlags.AcceptOnTab) != 0 && GetSelectedIndex() >= 0, true);
						return true;
					case Keys.Escape:
						Close(false, true);
						return true;
					case Keys.Back:
					case Keys.Delete:
					case Keys.Left:
					case Keys.Right:
					case Keys.Home:
					case Keys.End:
						edit.ProcessKey(key | Control.ModifierKeys);
						EndPos = edit.Position;
						if (edit.Position.Y != StartPos.Y || edit.Position.X < StartPos.X)
							Close(false, true);
						else
							PerformSearch();
						return true;
				}
			}
			else if (m.Msg == WM_CHAR)
			{
				char ch = (char)m.WParam.ToInt32();
				if (char.IsControl(ch))
					return true;
				if (!char.IsLetterOrDigit(ch) && ch != '_')
				{
					Close(GetSelectedIndex() >= 0, true);
					edit.ProcessKeyPress(ch);
					return true;
				}
				edit.ProcessKeyPress(ch);
				EndPos = edit.Position;
				PerformSearch();
				return true;
			}
			return base.ProcessKeyPreview(ref m);
		}
	}

	/// <summary>Shows the description of the selected item under the list.</summary>
	public class CodeCompletionEdit : Label, ICodeCompletionEdit
	{
		private ISyntaxEdit owner;
		private ICodeCompletionBox parent;

		public CodeCompletionEdit(ISyntaxEdit owner, ICodeCompletionBox parent)
		{
			this.owner = owner;
			this.parent = parent;
			AutoSize = false;
			Height = 40;
			BorderStyle = BorderStyle.FixedSingle;
			BackColor = SystemColors.Info;
			ForeColor = SystemColors.InfoText;
		}

		public void UpdateText(string text)
		{
			Text = text ?? string.Empty;
		}

		public virtual bool ContainsControl(Control control)
		{
			return control == this || Contains(control);
		}
	}

	/// <summary>The hint's content: the provider's text (quick info text, or the items one per line).</summary>
	public class CompletionHint : Control
	{
		private ICodeCompletionProvider provider;

		public CompletionHint()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = SystemColors.Info;
			ForeColor = SystemColors.InfoText;
		}

		public ICodeCompletionProvider Provider
		{
			get { return provider; }
			set
			{
				provider = value;
				ProviderChanged();
			}
		}

		protected virtual void ProviderChanged()
		{
			IQuickInfo info = provider as IQuickInfo;
			if (info != null)
				Text = info.Text;
			else if (provider != null)
			{
				string[] lines = new string[provider.Count];
				for (int i = 0; i < lines.Length; i++)
					lines[i] = provider.GetText(i);
				Text = string.Join(Environment.NewLine, lines);
			}
			else
				Text = string.Empty;
			Invalidate();
		}

		public override Size GetPreferredSize(Size proposedSize)
		{
			Size size = TextRenderer.MeasureText(Text.Length > 0 ? Text : " ", Font);
			return new Size(size.Width + 8, size.Height + 6);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.Clear(BackColor);
			TextRenderer.DrawText(e.Graphics, Text, Font, new Point(4, 3), ForeColor, TextFormatFlags.NoPrefix);
			ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
		}
	}

	/// <summary>The hint window (quick info, parameter info).</summary>
	public class CodeCompletionHint : CodeCompletionWindow, ICodeCompletionHint
	{
		public CodeCompletionHint(ISyntaxEdit owner)
			: base(owner)
		{
			CompletionFlags = CodeCompletionFlags.CloseOnMouseLeave;
		}

		protected override Control CreatePopupControl()
		{
			return new CompletionHint();
		}

		/// <summary>Refreshes the shown text and sizes the window to it.</summary>
		protected virtual void UpdateHint()
		{
			UpdateHintCore();
		}

		protected override void DoShow(Point position)
		{
			UpdateHintCore();
			base.DoShow(position);
		}

		private void UpdateHintCore()
		{
			CompletionHint hint = PopupControl as CompletionHint;
			if (hint != null && hint.Provider != Provider)
				hint.Provider = Provider;
			if (hint != null)
				ClientSize = hint.GetPreferredSize(Size.Empty);
		}

		protected override bool IsPositionValid()
		{
			if (Provider is IQuickInfo)
				return true;
			return base.IsPositionValid();
		}
	}
}
