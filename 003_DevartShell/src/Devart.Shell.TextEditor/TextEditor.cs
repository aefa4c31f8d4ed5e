/*
 * Wraps a CustomSyntaxEdit in a UserControl and adapts it to the shell's editor interfaces. These
 * cover text and caret access, a case-insensitive table of named properties, clipboard operations,
 * command handlers registered by name and group, search forwarding, and an OLE undo manager built
 * over the editor's own undo and redo lists. Caret moves reach the editor through CaretNotifier,
 * and edits arrive through OnTextChanged; both raise the public events. StartCompoundAction and
 * FinishCompoundAction must be called in pairs: they bracket a source update and let
 * TextUndoManager name the steps added between them. TextEditorService picks the editor class for
 * each editor type and tracks the active editor, whose caret is shown in the status bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QWhale.Common;
using QWhale.Editor;
using QWhale.Editor.TextSource;
using Devart.Ole.UndoManager;
using Devart.Shell.Utils;

namespace Devart.Shell.TextEditor
{
	#region TextEditor
	/// <summary>
	/// The shell's text editor control: a CustomSyntaxEdit filling the control, with the editor's
	/// markers, undo manager, named properties ("Inplaced", "PopupMenuBar", "BorderVisible",
	/// "SelectWordEnabled", "ShowErrorHints") and the text, caret and mouse events.
	/// </summary>
	[ToolboxItem(false)]
	public class TextEditor : UserControl, ITextEditor, IPropertyProvider, IDocumentViewControl, ITextSearchProvider, ICustomizableTextEditor
	{
		#region CaretNotifier
		/// <summary>
		/// Registered on the text source by the constructor. It forwards a notification only when
		/// the position flag is set and the caret has reached a new point. lastPosition starts at
		/// (0,0), so the first reported move gives (0,0) as its old position.
		/// </summary>
		private class CaretNotifier : INotifier
		{
			private TextEditor owner;
			private Point lastPosition;

			public CaretNotifier(TextEditor owner)
			{
				this.owner = owner;
			}

			public void Notification(object sender, EventArgs e)
			{
				ITextSource source = (ITextSource)sender;
				// The state flag filters out notifications about other changes. The comparison
				// drops a repeated report of the same point.
				if ((source.State & NotifyState.PositionChanged) == 0 || source.Position == lastPosition)
					return;
				Point oldPosition = lastPosition;
				lastPosition = source.Position;
				owner.OnCaretPositionChanged(new CaretPositionChangedEventArgs(oldPosition, lastPosition));
			}
		}
		#endregion

		private CustomSyntaxEdit syntaxEdit;
		private TextMarkerCollection markers;
		private TextUndoManager undoManager;
		private IDocument document;
		private CommandTargetHelper commandTarget = new CommandTargetHelper();
		/// <summary>
		/// Holds only the keys added in the constructor, and lookups ignore case, so "inplaced"
		/// finds "Inplaced". GetProperty and SetProperty throw for any other name.
		/// </summary>
		private Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Names of the view settings set through Font, WordWrap or ShowLineNumbers, each stored
		/// once. IsPropertyCustomized reads this list.
		/// </summary>
		private List<string> customizedProperties = new List<string>();
		private TextColorizer colorizer;
		private bool showNavigationBar;
		private bool hideNavigationBarIfEmpty;
		private bool modified;
		/// <summary>
		/// Each entry is the undo list length when a compound action began. This lets each nested
		/// finish tell whether its own span added steps.
		/// </summary>
		private Stack<int> compoundActions = new Stack<int>();

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<CaretPositionChangedEventArgs> CaretPositionChanged;
		public event EventHandler<TextMouseEventArgs> MouseAction;

		public TextEditor()
		{
			// These five keys are the whole set SetProperty accepts. They are written straight
			// into the table, so none of SetProperty's side effects on the inner editor run for
			// these defaults.
			properties["Inplaced"] = true;
			properties["ShowErrorHints"] = false;
			properties["BorderVisible"] = true;
			properties["SelectWordEnabled"] = true;
			properties["PopupMenuBar"] = null;
			markers = new TextMarkerCollection(this);
			syntaxEdit = new CustomSyntaxEdit(this);
			syntaxEdit.Dock = DockStyle.Fill;
			syntaxEdit.Source.AddNotifier(new CaretNotifier(this));
			syntaxEdit.MouseDown += syntaxEdit_MouseDown;
			undoManager = new TextUndoManager(this);
			Controls.Add(syntaxEdit);
			RegisterCommandHandlers();
		}

		#region Properties
		internal CustomSyntaxEdit SyntaxEdit
		{
			get { return syntaxEdit; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text
		{
			get { return syntaxEdit.Text; }
			set
			{
				// The reload runs inside one BeginUpdate/EndUpdate pair with the Reload reason.
				// The finally block closes the update even if setting the text throws. A null
				// value loads as empty text.
				syntaxEdit.Source.BeginUpdate(UpdateReason.Other);
				try
				{
					syntaxEdit.TextChangedReason = TextChangedReason.Reload;
					syntaxEdit.Text = value ?? string.Empty;
				}
				finally
				{
					syntaxEdit.Source.EndUpdate();
				}
			}
		}

		public Point CaretPosition
		{
			get { return syntaxEdit.Position; }
			set
			{
				// Clearing first leaves a plain caret at the new point instead of a selection
				// ending there.
				syntaxEdit.Selection.Clear();
				syntaxEdit.Position = value;
			}
		}

		public int LinesCount
		{
			get { return syntaxEdit.Lines.Count; }
		}

		public bool IsEmpty
		{
			// A source with no lines and a source with one empty line both count as empty.
			get { return syntaxEdit.Lines.Count == 0 || (syntaxEdit.Lines.Count == 1 && syntaxEdit.Lines[0].Length == 0); }
		}

		/// <summary>
		/// Set by any edit; cleared when the document is saved or loaded.
		/// </summary>
		public bool Modified
		{
			get { return modified; }
			set { modified = value; }
		}

		public bool ReadOnly
		{
			get { return syntaxEdit.ReadOnly; }
			set { syntaxEdit.ReadOnly = value; }
		}

		public IDocument Document
		{
			get { return document; }
			set { document = value; }
		}

		public object UndoManager
		{
			get { return undoManager; }
		}

		public ITextMarkerCollection Markers
		{
			get { return markers; }
		}

		public TextColorizer Colorizer
		{
			get { return colorizer; }
			set
			{
				colorizer = value;
				// Markers are modified on the fly only while a colorizer is set. Invalidate
				// repaints so the change shows at once.
				syntaxEdit.EnableModifyMarkersOnTheFly = value != null;
				syntaxEdit.Invalidate();
			}
		}

		public bool ShowNavigationBar
		{
			get { return showNavigationBar; }
			set { showNavigationBar = value; }
		}

		public bool HideNavigationBarIfEmpty
		{
			get { return hideNavigationBarIfEmpty; }
			set { hideNavigationBarIfEmpty = value; }
		}

		/// <summary>
		/// True when the property was set on this editor, so the text options leave it alone.
		/// </summary>
		public bool IsPropertyCustomized(string name)
		{
			return customizedProperties.Contains(name);
		}

		public override Font Font
		{
			get { return base.Font; }
			set
			{
				base.Font = value;
				// syntaxEdit is null until the constructor body assigns it. A Font set before that
				// reaches only the base control and is not marked customized.
				if (syntaxEdit != null)
				{
					syntaxEdit.Font = value;
					MarkCustomized("Font");
				}
			}
		}

		public bool WordWrap
		{
			get { return syntaxEdit.WordWrap; }
			set
			{
				syntaxEdit.SetWordWrap(value);
				MarkCustomized("WordWrap");
			}
		}

		public bool ShowLineNumbers
		{
			get { return syntaxEdit.ShowLineNumbers; }
			set
			{
				syntaxEdit.ShowLineNumbers = value;
				MarkCustomized("ShowLineNumbers");
			}
		}

		private void MarkCustomized(string name)
		{
			if (!customizedProperties.Contains(name))
				customizedProperties.Add(name);
		}
		#endregion

		#region Text
		public void AppendText(string text)
		{
			syntaxEdit.AppendText(text);
		}

		/// <summary>
		/// Must be matched by FinishCompoundAction. For example, with 5 steps on the undo list at
		/// the start and 7 at the finish, the finish reports that steps were added. A finish with
		/// the count still at 5 reports none.
		/// </summary>
		public void StartCompoundAction(string name)
		{
			compoundActions.Push(syntaxEdit.Source.UndoList.Count);
			syntaxEdit.Source.BeginUpdate(UpdateReason.Other);
			undoManager.StartAction(name);
		}

		public void FinishCompoundAction()
		{
			// A finish with no matching start is ignored, so no update is closed that was never
			// begun.
			if (compoundActions.Count == 0)
				return;
			int undoCount = compoundActions.Pop();
			syntaxEdit.Source.EndUpdate();
			// The comparison with the saved count tells the undo manager whether this span added
			// any undo step. The manager names the steps only when it did.
			undoManager.FinishAction(syntaxEdit.Source.UndoList.Count > undoCount);
		}

		/// <summary>
		/// Called by the source notifier for each change of the text. The first edit tells the
		/// document's window, which marks the tab.
		/// </summary>
		internal void OnTextChanged(object sender, PositionChangedEventArgs e)
		{
			// Changes with the Navigate or Other reason leave Modified alone. Once Modified is
			// set, the window is not notified again until something clears it.
			if (e.Reason != UpdateReason.Navigate && e.Reason != UpdateReason.Other && !modified)
			{
				modified = true;
				if (document != null && document.Window != null)
					document.Window.OnDocumentStateChanged();
			}
			if (TextChanged != null)
				TextChanged(sender, new TextChangedEventArgs(syntaxEdit.Source.Position, e.DeltaX, e.DeltaY));
		}

		protected virtual void OnCaretPositionChanged(CaretPositionChangedEventArgs e)
		{
			ShowCaretPosition();
			if (CaretPositionChanged != null)
				CaretPositionChanged(this, e);
		}

		/// <summary>
		/// The active editor's caret goes to the status bar.
		/// </summary>
		internal void ShowCaretPosition()
		{
			// Only the editor the service reports as active writes to the status bar, and only if
			// both services exist.
			ITextEditorService editors = ServiceManager.TryGetService<ITextEditorService>();
			if (editors == null || editors.ActiveEditor != this || ServiceManager.StatusBar == null)
				return;
			Point position = syntaxEdit.Position;
			ServiceManager.StatusBar.SetLineColumnChar(position.Y + 1, syntaxEdit.DisplayLines.PointToDisplayPoint(position).X + 1, position.X + 1);
		}

		private void syntaxEdit_MouseDown(object sender, MouseEventArgs e)
		{
			bool handled = false;
			if (MouseAction != null)
			{
				// Clicks > 1 marks a double click, and the mouse location is converted to a text
				// position for the handlers.
				TextMouseEventArgs args = new TextMouseEventArgs(e.Button, syntaxEdit.ScreenToText(e.Location), e.Clicks > 1);
				MouseAction(this, args);
				handled = args.Handled;
			}
			// A handled double click, or any with SelectWordEnabled off, drops the word selection
			// the editor made for it.
			if (e.Clicks > 1 && (handled || !(bool)properties["SelectWordEnabled"]))
				syntaxEdit.Selection.Clear();
		}
		#endregion

		#region IPropertyProvider
		public bool IsPropertySupported(string name)
		{
			return properties.ContainsKey(name);
		}

		public object GetProperty(string name)
		{
			object value;
			if (!properties.TryGetValue(name, out value))
				throw new ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Unknown property \"{0}\".", name), "name");
			return value;
		}

		public void SetProperty(string name, object value)
		{
			if (!properties.ContainsKey(name))
				throw new ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Unknown property \"{0}\".", name), "name");
			properties[name] = value;
			// The name has already passed the case-insensitive key check, so it is upper-cased
			// before the side effects are matched.
			switch (name.ToUpperInvariant())
			{
				case "POPUPMENUBAR":
					// Anything that is not an ICommandBar, null included, leaves the editor
					// without a popup menu.
					syntaxEdit.PopupMenu = value as ICommandBar;
					break;
				case "BORDERVISIBLE":
					// true gives a single-line border, false none.
					syntaxEdit.BorderStyle = (bool)value ? EditBorderStyle.Single : EditBorderStyle.None;
					break;
				case "INPLACED":
					// Turning in-place mode off applies the shell's text options, but only when
					// the options service is present.
					if (!(bool)value && ServiceManager.Options != null)
						syntaxEdit.ApplyOptions();
					break;
			}
		}
		#endregion

		#region IClipboardUser
		public bool CanCut
		{
			// Cut and Paste need a writable editor; Copy only needs a selection.
			get { return !ReadOnly && !syntaxEdit.Selection.IsEmpty; }
		}

		public bool CanCopy
		{
			get { return !syntaxEdit.Selection.IsEmpty; }
		}

		public bool CanPaste
		{
			get { return !ReadOnly && Clipboard.ContainsText(); }
		}

		public void Cut()
		{
			syntaxEdit.Cut();
		}

		public void Copy()
		{
			syntaxEdit.Copy();
		}

		public void Paste()
		{
			syntaxEdit.Paste();
		}
		#endregion

		#region ICommandTarget
		private void RegisterCommandHandlers()
		{
			// Each command is bound under its group to an invoke handler and an update handler, or
			// to no update handler for GotoLine and SelectAll. Next and Previous Bookmark share
			// one invoke handler that checks command.Name, and so do the two indent commands.
			commandTarget.RegisterCommandHandlers("ToggleBookmark", "TextEditor", ToggleBookmark_Invoke, Gutter_Update);
			commandTarget.RegisterCommandHandlers("WordWrap", "TextEditor", WordWrap_Invoke, WordWrap_Update);
			commandTarget.RegisterCommandHandlers("ShowLineNumbers", "TextEditor", ShowLineNumbers_Invoke, ShowLineNumbers_Update);
			commandTarget.RegisterCommandHandlers("MakeUpper", "TextEditor", MakeUpper_Invoke, Selection_Update);
			commandTarget.RegisterCommandHandlers("MakeLower", "TextEditor", MakeLower_Invoke, Selection_Update);
			commandTarget.RegisterCommandHandlers("NextBookmark", "TextEditor", GoToBookmark_Invoke, Bookmarks_Update);
			commandTarget.RegisterCommandHandlers("PrevBookmark", "TextEditor", GoToBookmark_Invoke, Bookmarks_Update);
			commandTarget.RegisterCommandHandlers("ClearBookmarks", "TextEditor", ClearBookmarks_Invoke, Bookmarks_Update);
			commandTarget.RegisterCommandHandlers("ViewSpaces", "TextEditor", ViewSpaces_Invoke, ViewSpaces_Update);
			commandTarget.RegisterCommandHandlers("IncreaseIndent", "TextEditor", Indent_Invoke, Indent_Update);
			commandTarget.RegisterCommandHandlers("DecreaseIndent", "TextEditor", Indent_Invoke, Indent_Update);
			commandTarget.RegisterCommandHandlers("GotoLine", "TextEditor", GotoLine_Invoke, null);
			commandTarget.RegisterCommandHandlers("SelectAll", "Standard", SelectAll_Invoke, null);
		}

		/// <summary>
		/// Adds handlers to the same table that holds the editor's own commands.
		/// </summary>
		public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update)
		{
			commandTarget.RegisterCommandHandlers(commandName, commandGroup, invoke, update);
		}

		public CommandStatus UpdateCommand(ICommand command, object instance)
		{
			return commandTarget.UpdateCommand(command, instance);
		}

		public CommandStatus InvokeCommand(ICommand command, object instance)
		{
			return commandTarget.InvokeCommand(command, instance);
		}

		private void Gutter_Update(ICommand command, ref CommandStatus status, object instance)
		{
			// Toggle Bookmark is enabled only while the gutter is visible.
			command.Enabled = syntaxEdit.Gutter.Visible;
			status = CommandStatus.Supported;
		}

		private void ToggleBookmark_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			syntaxEdit.ToggleBookmark();
			status = CommandStatus.Supported;
		}

		private void WordWrap_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Checked = WordWrap;
			status = CommandStatus.Supported;
		}

		private void WordWrap_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			WordWrap = !WordWrap;
			status = CommandStatus.Supported;
		}

		private void ShowLineNumbers_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Checked = ShowLineNumbers;
			status = CommandStatus.Supported;
		}

		private void ShowLineNumbers_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ShowLineNumbers = !ShowLineNumbers;
			status = CommandStatus.Supported;
		}

		private void Selection_Update(ICommand command, ref CommandStatus status, object instance)
		{
			// Upper and lower case need a writable editor with a non-empty selection;
			// ChangeSelectionCase checks the same conditions again.
			command.Enabled = !ReadOnly && !syntaxEdit.Selection.IsEmpty;
			status = CommandStatus.Supported;
		}

		private void MakeUpper_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ChangeSelectionCase(true);
			status = CommandStatus.Supported;
		}

		private void MakeLower_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ChangeSelectionCase(false);
			status = CommandStatus.Supported;
		}

		private void ChangeSelectionCase(bool upper)
		{
			if (ReadOnly || syntaxEdit.Selection.IsEmpty)
				return;
			// The bounds are saved before the text is replaced and set again afterwards, so the
			// recased text stays selected as a stream selection.
			Point start = syntaxEdit.Selection.SelStart;
			Point end = syntaxEdit.Selection.SelEnd;
			string text = syntaxEdit.Selection.SelectedText;
			// Casing follows the current culture's rules.
			syntaxEdit.Selection.SelectedText = upper ? text.ToUpper(System.Globalization.CultureInfo.CurrentCulture) : text.ToLower(System.Globalization.CultureInfo.CurrentCulture);
			syntaxEdit.Selection.SetSelection(SelectionType.Stream, start, end);
		}

		/// <summary>
		/// The bookmarks ToggleBookmark set (index int.MaxValue), by line.
		/// </summary>
		private List<BookMark> GetBookmarks()
		{
			// Index int.MaxValue separates these bookmarks from any others held by the source.
			List<BookMark> bookmarks = new List<BookMark>();
			foreach (BookMark bookmark in syntaxEdit.Source.BookMarks)
				if (bookmark.Index == int.MaxValue)
					bookmarks.Add(bookmark);
			// Sorting by line lets FindIndex and FindLastIndex find the nearest bookmark in each
			// direction.
			bookmarks.Sort(delegate(BookMark x, BookMark y) { return x.Line.CompareTo(y.Line); });
			return bookmarks;
		}

		private void Bookmarks_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = GetBookmarks().Count > 0;
		}

		/// <summary>
		/// Next and Previous Bookmark: the caret goes to the first bookmark after (or the last before)
		/// its line, going round at the end.
		/// </summary>
		private void GoToBookmark_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			List<BookMark> bookmarks = GetBookmarks();
			bool next = command.Name == "NextBookmark";
			int line = CaretPosition.Y;
			int index = next ? bookmarks.FindIndex(delegate(BookMark b) { return b.Line > line; }) : bookmarks.FindLastIndex(delegate(BookMark b) { return b.Line < line; });
			if (index < 0)
				index = next ? 0 : bookmarks.Count - 1;
			// With no bookmarks the index is 0 or -1, and neither is valid, so the caret does not
			// move.
			if (bookmarks.Count > 0)
				MoveCaret(new Point(bookmarks[index].Pos, bookmarks[index].Line));
		}

		private void ClearBookmarks_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			foreach (BookMark bookmark in GetBookmarks())
				syntaxEdit.Source.BookMarks.ToggleBookMark(new Point(bookmark.Pos, bookmark.Line), int.MaxValue);
		}

		private void ViewSpaces_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Checked = syntaxEdit.WhiteSpace.Visible;
		}

		private void ViewSpaces_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			syntaxEdit.WhiteSpace.Visible = !syntaxEdit.WhiteSpace.Visible;
		}

		private void Indent_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = !ReadOnly;
		}

		/// <summary>
		/// Increase and Decrease Indent, on the selected lines or the caret's line.
		/// </summary>
		private void Indent_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			// Any command other than IncreaseIndent unindents.
			if (command.Name == "IncreaseIndent")
				syntaxEdit.Selection.Indent();
			else
				syntaxEdit.Selection.Unindent();
		}

		/// <summary>
		/// Asks for a line number and moves the caret to the start of that line.
		/// </summary>
		private void GotoLine_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			using (GoToLineForm form = new GoToLineForm(CaretPosition.Y + 1, LinesCount))
			{
				if (form.ShowDialog(FindForm()) == DialogResult.OK)
					MoveCaret(new Point(0, form.Line - 1));
			}
		}

		private void SelectAll_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			syntaxEdit.SelectAll();
		}

		private void MoveCaret(Point position)
		{
			// Setting CaretPosition clears the selection first, then MakeVisible brings the new
			// point into view.
			CaretPosition = position;
			syntaxEdit.MakeVisible(position, true);
		}
		#endregion

		#region ITextSearchProvider
		public int ItemCount
		{
			get { return syntaxEdit.ItemCount; }
		}

		public ITextSearchProvider SearchTarget
		{
			get { return syntaxEdit; }
		}

		public ITextSearchProvider NextTarget
		{
			get { return syntaxEdit.NextTarget; }
		}

		public void SetSearchFilter(string filter)
		{
			syntaxEdit.SetSearchFilter(filter);
		}
		#endregion

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			syntaxEdit.Focus();
		}

		/// <summary>
		/// A typed character without Alt is text, not a mnemonic (Mono offers it to the main menu).
		/// </summary>
		protected override bool ProcessDialogChar(char charCode)
		{
			// Only characters typed with Alt go to base mnemonic handling. For all other
			// characters this returns false, so the editor keeps them.
			return (ModifierKeys & Keys.Alt) != 0 && base.ProcessDialogChar(charCode);
		}

		protected override void Dispose(bool disposing)
		{
			// A disposed editor is cleared as the active one, but only when the text editor
			// service is already loaded.
			if (disposing && ServiceManager.IsServiceLoaded(typeof(ITextEditorService)) && ServiceManager.TextEditors.ActiveEditor == this)
				ServiceManager.TextEditors.ActiveEditor = null;
			base.Dispose(disposing);
		}
	}
	#endregion

	#region CodeEditor
	/// <summary>
	/// A text editor for code: snippets are inserted at the caret, and with a debugger the gutter
	/// sets breakpoints.
	/// </summary>
	[ToolboxItem(false)]
	public class CodeEditor : TextEditor, ICodeEditor
	{
		public CodeEditor()
		{
			SyntaxEdit.AllowBreakpoints = true;
		}

		public void InsertCodeSnippet(string code)
		{
			// Null or empty code is ignored, and so is any snippet in a read-only editor;
			// otherwise the code is written through the selection.
			if (string.IsNullOrEmpty(code) || ReadOnly)
				return;
			SyntaxEdit.Selection.SelectedText = code;
		}
	}
	#endregion

	#region TextUndoManager
	/// <summary>
	/// The OLE undo manager of a text editor: its units are the steps of the editor's own undo
	/// and redo lists, one unit per compound action or edit.
	/// </summary>
	internal class TextUndoManager : IOleUndoManager
	{
		/// <summary>
		/// Hands out a fixed list of units in order. Next returns 0 when it filled every requested
		/// slot and 1 when the list ran out first. For example, with 3 units, Next(2) returns 0,
		/// and a second Next(2) fetches 1 unit and returns 1.
		/// </summary>
		private class UnitEnumerator : IEnumOleUndoUnits
		{
			private List<IOleUndoUnit> units;
			private int index;

			public UnitEnumerator(List<IOleUndoUnit> units)
			{
				this.units = units;
			}

			public int Next(int count, IOleUndoUnit[] result, out int fetched)
			{
				fetched = 0;
				while (fetched < count && index < units.Count)
					result[fetched++] = units[index++];
				return fetched == count ? 0 : 1;
			}

			public int Reset()
			{
				index = 0;
				return 0;
			}
		}

		private TextEditor editor;
		/// <summary>
		/// Maps the UpdateCount of an undo step to the name of the compound action that produced
		/// it.
		/// </summary>
		private Dictionary<int, string> names = new Dictionary<int, string>();
		/// <summary>
		/// Names of the open compound actions, pushed by nested starts; only the outermost one is
		/// kept.
		/// </summary>
		private Stack<string> actions = new Stack<string>();

		public TextUndoManager(TextEditor editor)
		{
			this.editor = editor;
		}

		private ITextSource Source
		{
			get { return editor.SyntaxEdit.Source; }
		}

		internal void StartAction(string name)
		{
			actions.Push(name);
		}

		/// <summary>
		/// The steps the outermost compound action added get its name; an action that added none
		/// names nothing.
		/// </summary>
		internal void FinishAction(bool added)
		{
			if (actions.Count == 0)
				return;
			string name = actions.Pop();
			// Only the newest undo entry's UpdateCount is keyed. GetUnits groups steps by that
			// same count, so the name covers every step that shares it.
			if (actions.Count == 0 && added)
				names[Source.UndoList[Source.UndoList.Count - 1].UpdateCount] = name;
		}

		private List<IOleUndoUnit> GetUnits(IList<UndoData> list, UndoState state)
		{
			List<IOleUndoUnit> units = new List<IOleUndoUnit>();
			// The int.MinValue start makes the first entry open a group unless its UpdateCount is
			// int.MinValue.
			int group = int.MinValue;
			// Walks from the end so the newest step comes first, and emits one unit per run of
			// adjacent entries with the same UpdateCount. For example, counts 4, 4, 7 give two
			// units, 7 first and then 4. Groups without a name get an empty description.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (list[i].UpdateCount == group)
					continue;
				group = list[i].UpdateCount;
				string name;
				names.TryGetValue(group, out name);
				units.Add(new TextUndoUnit(list[i], name ?? string.Empty, Source, state));
			}
			return units;
		}

		public int Add(IOleUndoUnit unit)
		{
			// The units come from the editor's own lists; other units have no place in them.
			return NativeResult.ENotImpl;
		}

		public int UndoTo(IOleUndoUnit unit)
		{
			// Returns S_FALSE when there is nothing to undo. A null unit undoes the last step; any
			// other unit carries out its own Do.
			if (Source.UndoList.Count == 0)
				return NativeResult.SFalse;
			if (unit == null)
				Source.Undo();
			else
				unit.Do(this);
			return NativeResult.SOk;
		}

		public int RedoTo(IOleUndoUnit unit)
		{
			// Works the same way as UndoTo, using the redo list.
			if (Source.RedoList.Count == 0)
				return NativeResult.SFalse;
			if (unit == null)
				Source.Redo();
			else
				unit.Do(this);
			return NativeResult.SOk;
		}

		public int EnumUndoable(out IEnumOleUndoUnits units)
		{
			// Each enumeration is built fresh from the current list. Undo units carry
			// UndoState.None and redo units UndoState.Undoing.
			units = new UnitEnumerator(GetUnits(Source.UndoList, UndoState.None));
			return NativeResult.SOk;
		}

		public int EnumRedoable(out IEnumOleUndoUnits units)
		{
			units = new UnitEnumerator(GetUnits(Source.RedoList, UndoState.Undoing));
			return NativeResult.SOk;
		}

		public int GetLastUndoDescription(out string description)
		{
			return GetDescription(Source.UndoList, UndoState.None, out description);
		}

		public int GetLastRedoDescription(out string description)
		{
			return GetDescription(Source.RedoList, UndoState.Undoing, out description);
		}

		private int GetDescription(IList<UndoData> list, UndoState state, out string description)
		{
			description = null;
			List<IOleUndoUnit> units = GetUnits(list, state);
			// An empty list returns E_FAIL with a null description. Otherwise units[0] is the
			// newest group, since GetUnits walks from the end.
			if (units.Count == 0)
				return NativeResult.EFail;
			return units[0].GetDescription(out description);
		}
	}
	#endregion

	#region TextEditorService
	/// <summary>
	/// Creates the shell's text editors and keeps the one last focused.
	/// </summary>
	public class TextEditorService : ITextEditorService
	{
		private ITextEditor activeEditor;

		public event EventHandler ActiveEditorChanged;

		public ITextEditor ActiveEditor
		{
			get { return activeEditor; }
			set
			{
				// Setting the same editor again does nothing, so the event fires only on a real
				// change. A TextEditor shows its caret before listeners run.
				if (activeEditor == value)
					return;
				activeEditor = value;
				if (value is TextEditor)
					((TextEditor)value).ShowCaretPosition();
				if (ActiveEditorChanged != null)
					ActiveEditorChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Plain text gets a TextEditor; code, XML and rich text editors are CodeEditors, with the
		/// popup menu of their kind when the command bar service has it.
		/// </summary>
		public ITextEditor CreateEditor(TextEditorType editorType)
		{
			TextEditor editor = editorType == TextEditorType.Plain ? new TextEditor() : new CodeEditor();
			// XML editors also turn on error hints.
			if (editorType == TextEditorType.Xml)
				editor.SetProperty("ShowErrorHints", true);
			string popupName = editorType == TextEditorType.Plain ? "PopupTextEditor" : "PopupCodeEditor";
			ICommandBarService bars = ServiceManager.TryGetService<ICommandBarService>();
			// When the command bar service or the named popup is missing, the editor keeps its
			// null popup menu property.
			if (bars != null && bars[popupName] != null)
				editor.SetProperty("PopupMenuBar", bars[popupName]);
			return editor;
		}

		/// <summary>
		/// The code editor dialog, with a rich text editor from CreateEditor.
		/// </summary>
		public ICodeEditorForm CreateCodeEditorForm()
		{
			return new CodeEditorForm();
		}
	}
	#endregion
}
