/*
 * Extends the QWhale SyntaxEdit control into the shell's text editor surface, connecting it to the
 * shell's option, status bar, window, image and debugger services through ServiceManager.
 * Construction applies fixed defaults, registers line styles named after TextMarkerType values and
 * builds a map from marker type to style index. ApplyOptions then pushes the "Text" option group
 * into fonts, colors, scrolling and gutter, and runs again whenever that group changes. Markers
 * from the parent editor become native wave lines, bookmarks or line styles here, and the
 * CustomDraw handler paints them together with contours and the word-wrap glyph. Searches arrive
 * through ISearchable and report progress and wrap-around on the status bar, while a 500 ms timer
 * driven by mouse movement shows quick-info hints taken from marker tooltips or the language
 * source.
 */
namespace Devart.Shell
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Globalization;
  using System.IO;
  using System.Reflection;
  using System.Security.Permissions;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using System.Text.RegularExpressions;

  using Devart.Common;
  using Devart.Shell.Utils;
  using QWhale.Common;
  using QWhale.Editor;
  using QWhale.Editor.TextSource;
  using QWhale.Editor.CodeCompletion;
  using QWhale.Syntax;
  using QWhale.Syntax.CodeCompletion;
  using QWhale.Syntax.Lexer;
  using Devart.Shell.LanguageService;

  [ToolboxItem(false)]
  internal class CustomSyntaxEdit: SyntaxEdit, ISearchable, ITargetSelection, ITextSearchProvider
  {
    private ITextEditor parentEditor;
    private ICommandBar popupMenu;
    private ISource codeSource;
    /// <summary>
    /// Cache key for wordWrapSymbolPoints: the glyph points are rebuilt only when the symbol size
    /// differs from this value, and -1 forces the first build.
    /// </summary>
    private int lastFontSize = -1;
    /// <summary>
    /// Requested scrollbar visibility. SetHorzScroll and SetVertScroll combine both flags into one
    /// ScrollBars value, so each setter relies on the other flag's last value.
    /// </summary>
    private bool horzScroll = true;
    private bool vertScroll = true;
    /// <summary>
    /// Created only for the first edit attached to a source, so split views that share that source
    /// do not register a second notifier.
    /// </summary>
    private TextSourceNotifier notifier;
    /// <summary>
    /// Nesting depth of BeginUpdate/EndUpdate. Redraw is switched off when the depth goes from 0 to
    /// 1 and back on when it returns to 0.
    /// </summary>
    private int updateCount;
    /// <summary>
    /// Screen position of the mouse when a hint was last shown or closed. ShowQuickInfo refuses a
    /// mouse hint while the pointer is still exactly there, and (-1,-1) means no such position.
    /// </summary>
    private Point lastQuickInfoPos = new Point(-1, -1);
    /// <summary>
    /// Set by PreDrawWordWrapSymbol when it blanks the wrap glyph cell, and consumed by the next
    /// beyond-end-of-line draw in DrawWordWrapSymbol.
    /// </summary>
    private bool drawWordWrapSymbol;
    private Point[] wordWrapSymbolPoints;
    /// <summary>
    /// Once SetShowGutter has been called, ApplyOptions no longer sets gutter visibility from the
    /// ShowIndicatorMargin option.
    /// </summary>
    private bool suppressGutterChanges;
    private bool suppressOutlining;

    /// <summary>
    /// True after an incremental search key failed to match. Further keys are then rejected until a
    /// character is deleted.
    /// </summary>
    private bool incSearchLastNotFound;
    /// <summary>
    /// Set when an incremental search wrapped past the text bound. OnSourceStateChanged shows the
    /// passed-end note once and then clears the flag.
    /// </summary>
    private bool incSearchBoundPassed;

    private bool isContoursEnabled;
    private Color contourColor;
    private bool shortCutsInitialized;
    /// <summary>
    /// Created only in InitCodeEditProperties, for lexers with tips or editors showing error hints.
    /// While it is null, all mouse quick-info handling is skipped.
    /// </summary>
    private Timer quickInfoTimer;
    /// <summary>
    /// Client mouse position at which the quick-info timer was last restarted, used to ignore move
    /// events that do not change the position.
    /// </summary>
    private Point timerStartPos = Point.Empty;
    /// <summary>
    /// Text span covered by the visible hint. An infoSpanEnd equal to Point.Empty means no span is
    /// recorded, and only then may a new hover arm the timer.
    /// </summary>
    private Point infoSpanStart = Point.Empty;
    private Point infoSpanEnd = Point.Empty;
    /// <summary>
    /// Reentrancy guard: InitCodeEditProperties calls ApplyOptions, which can raise source state
    /// changes back into OnSourceStateChanged.
    /// </summary>
    private bool internalSourceStateChanging;
    private bool allowBreakpoints;
    /// <summary>
    /// Indexed by the integer value of a TextMarkerType and holding its line style index, or -1
    /// when no style has that marker's name.
    /// </summary>
    private int[] markerToStyleMap = null;
    /// <summary>
    /// Range of text lines that fit the client area. It is recalculated before contours are drawn
    /// and lets DrawContour skip off-screen spans.
    /// </summary>
    private int startVisibleLine;
    private int endVisibleLine;

    /// <summary>
    /// These are static library defaults, so they are set once per process before the first
    /// instance is built: no completion trigger characters, zero completion start delay, some
    /// selection options cleared, no wrap image and a fixed caret symbol.
    /// </summary>
    static CustomSyntaxEdit()
    {
      EditConsts.DefaultCodeCompletionChars = string.Empty;
      EditConsts.DefaultCompletionStartDelay = 0;
      EditConsts.DefaultSelectionOptions &= ~(SelectionOptions)0x20200;
      EditConsts.DefaultWrapImageIndex = -1;
      SyntaxConsts.DefaultCaretSymbol = '\u00A4';
    }

    /// <summary>
    /// Passes a null parent, which skips the notifier, option handling, breakpoint styles and all
    /// marker handling.
    /// </summary>
    public CustomSyntaxEdit()
      : this(null)
    {
    }

    /// <summary>
    /// Maps directly to the WinForms OptimizedDoubleBuffer control style.
    /// </summary>
    public bool DoubleBuffer
    {
      get
      {
        return this.GetStyle(ControlStyles.OptimizedDoubleBuffer);
      }
      set
      {
        this.SetStyle(ControlStyles.OptimizedDoubleBuffer, value);
      }
    }

    /// <summary>
    /// Order matters here. InitEditProperties sets defaults that ApplyOptions later overrides, and
    /// InitLineStyles must run before InitializeMarkerToStyleMap because the map is built by
    /// looking up style names. codeCompletionArgs is a CustomCompletionArgs because
    /// InsertNewSnippet casts it to attach template lists.
    /// </summary>
    public CustomSyntaxEdit(ITextEditor parentEditor)
		{
      this.codeCompletionArgs = new CustomCompletionArgs();
      this.parentEditor = parentEditor;
			InitEditProperties();
      this.InitLineStyles();
      this.InitializeMarkerToStyleMap();
      // Only the first edit of the source gets the notifier. An edit made for a split view shares
      // the source and finds another edit at index 0.
      if (parentEditor != null && this.Source.Edits[0] == this)
      {
        this.notifier = new TextSourceNotifier(this);
        this.Source.AddNotifier(this.notifier);
      }

      // Options are applied now and again on every change; Dispose removes this handler.
      if (this.parentEditor != null && ServiceManager.Options != null)
      {
        ApplyOptions();
        ServiceManager.Options.OptionsChanged += this.OptionsChanged;
      }

      this.CustomDraw += this.OnCustomDraw;
      this.Scrolling.HorizontalScroll += this.OnScrollHorizontal;
      this.Outlining = new CustomOutlining(this);
		}

    /// <summary>
    /// Prefers the parent editor's document and otherwise asks the window service for the document
    /// window hosting this control. Returns null when neither gives a document.
    /// </summary>
    public IDocument Document
    {
      get
      {
        if (this.parentEditor != null && this.parentEditor.Document != null)
          return this.parentEditor.Document;
        IDocumentWindow document = ServiceManager.Windows.GetWindowFromControl(this) as IDocumentWindow;
        return document == null ? null : document.Document;
      }
    }

    /// <summary>
    /// Write-only, and the value must not be null because its lexer is read at once. Setting it
    /// also switches this edit's Lexer.
    /// </summary>
    public ISource CodeSource
    {
      set
      {
        this.codeSource = value;
        this.Lexer = this.codeSource.Lexer as ILexer;
      }
    }

    public ICommandBar PopupMenu
    {
      get
      {
        return this.popupMenu;
      }
      set
      {
        this.popupMenu = value;
      }
    }

    /// <summary>
    /// Only code editors with a registered debugger service react. The equality check keeps the
    /// GutterClick handler from being attached twice.
    /// </summary>
    public bool AllowBreakpoints
    {
      get
      {
        return this.allowBreakpoints;
      }
      set
      {
        if (this.allowBreakpoints == value)
          return;
        this.allowBreakpoints = value;
        if (this.parentEditor is ICodeEditor && ServiceManager.IsServiceRegistered(typeof(IDebuggerService)))
        {
          if (this.allowBreakpoints)
            this.GutterClick += this.EditorGutterClick;
          else
            this.GutterClick -= this.EditorGutterClick;
        };
      }
    }

    public TextChangedReason TextChangedReason
    {
      get;
      set;
    }

    internal int[] MarkerToStyleMap
    {
      get
      {
        return this.markerToStyleMap;
      }
    }

    /// <summary>
    /// True only when contours were requested and the current language source declares
    /// CanHaveContours.
    /// </summary>
    internal bool IsContoursEnabled
    {
      get
      {
        return this.isContoursEnabled && this.codeSource != null &&
          (this.codeSource.Options & LanguageServiceOptions.CanHaveContours) != 0;
      }
      set
      {
        this.isContoursEnabled = value;
      }
    }

    internal bool SuppressOutlining
    {
      get
      {
        return this.suppressOutlining;
      }
      set
      {
        this.suppressOutlining = value;
      }
    }

    internal ITextEditor ParentEditor
    {
      get
      {
        return this.parentEditor;
      }
    }

    /// <summary>
    /// When on, ModifySymbolStyle is installed as the paint style modifier so the parent editor's
    /// Colorizer can restyle single characters; turning it off removes the modifier.
    /// </summary>
    internal bool EnableModifyMarkersOnTheFly
    {
      get
      {
        return ((EditSyntaxPaint)this.SyntaxPaint).StyleModifier != null;
      }
      set
      {
        ((EditSyntaxPaint)this.SyntaxPaint).StyleModifier = value ? new StyleModifierDelegate(this.ModifySymbolStyle) : null;
      }
    }

    /// <summary>
    /// Nested calls are counted, and only the outermost call sends WM_SETREDRAW with 0 to stop
    /// painting.
    /// </summary>
    public void BeginUpdate()
    {
      if (this.updateCount == 0)
        UnsafeNativeMethods.SendMessage(this.Handle, UnsafeNativeMethods.WM_SETREDRAW, 0, 0);
      this.updateCount++;
    }

    /// <summary>
    /// Extra calls beyond the matching BeginUpdate return early. The last matching call turns
    /// redraw back on and repaints the whole control.
    /// </summary>
    public void EndUpdate()
    {
      if (this.updateCount <= 0)
        return;

      this.updateCount--;
      if (this.updateCount == 0)
      {
        UnsafeNativeMethods.SendMessage(this.Handle, UnsafeNativeMethods.WM_SETREDRAW, 1, 0);
        this.Refresh();
      }
    }

    /// <summary>
    /// Forces a synchronous parse when a deferred format is pending (EndFmtTimer reports true) or
    /// when the source is inside an update and modified. Otherwise the last parse result stays in
    /// use.
    /// </summary>
    internal void ImmediateParse()
    {
      if (this.Source == null || this.codeSource == null)
        return;

      TextSource source = (TextSource)this.Source;
      if (source.EndFmtTimer() || (source.UpdateCount != 0 && source.Modified))
      {
        source.BeginUpdate(UpdateReason.UpdateChanges);
        try
        {
          ((IParser)(this.Lexer as ISyntaxParser)).Strings = (IStringList)source.Lines;
          this.codeSource.Parse();
          // Raises the block, outline and parsed flags, so listeners refresh when EndUpdate runs.
          source.State |= NotifyState.BlockChanged | NotifyState.Outline | NotifyState.TextParsed;
        }
        finally
        {
          source.EndUpdate();
        }
      }
    }

    /// <summary>
    /// Checks focus on the edit that is active for the shared source, not on this instance. A
    /// focused completion window counts as focus when it was opened from that edit.
    /// </summary>
    internal bool IsFocusedEx()
    {
      if (this.IsDisposed)
        return false;

      CustomSyntaxEdit edit = this.Source.ActiveEdit as CustomSyntaxEdit;
      if (edit.Focused)
        return true;

      Control focusedControl;
      if (edit.CodeCompletionWindowFocused(out focusedControl))
      {
        CodeCompletionWindow win = focusedControl as CodeCompletionWindow;
        // When one completion window was opened from another that is still visible, the check
        // moves down one level to the window opened from the edit.
        if (win.PrevFocused is CodeCompletionWindow && win.PrevFocused.Visible)
          win = win.PrevFocused as CodeCompletionWindow;
        return win.PrevFocused == edit;
      }
      return false;
    }

    internal void AdjustSelection()
    {
      if (string.IsNullOrEmpty(this.Selection.SelectedText.Replace(Environment.NewLine, string.Empty)))
        return;

      Rectangle selectionRect = this.Selection.SelectionRect;
      int lastLine = selectionRect.Bottom;
      if (this.Position.X == 0 && this.Position.Y == lastLine && selectionRect.Height > 0)
        lastLine--;
      this.MoveToLine(lastLine);
      this.Position = new Point(this.Strings[this.Position.Y].Length, lastLine);
      this.Selection.SetSelection(SelectionType.Stream, new Point(0, selectionRect.Location.Y), this.Position);
    }

    /// <summary>
    /// Adds text at the end of the document. Read-only sources are changed line by line rather than
    /// through InsertBlock; for example lines ["x"] plus "a", newline, "b", newline become ["xa",
    /// "b", ""]. Empty or null text does nothing.
    /// </summary>
    internal void AppendText(string text)
    {
      if (string.IsNullOrEmpty(text))
        return;

      if (this.Source.ReadOnly)
      {
        ITextStrings lines = this.Lines;
        StringReader reader = new StringReader(text);
        this.Source.BeginUpdate(UpdateReason.InsertBlock);
        try
        {
          string line = reader.ReadLine();
          if (line != null)
            lines[lines.Count - 1] = lines[lines.Count - 1] + line;
          while ((line = reader.ReadLine()) != null)
            lines.Add(line);
          if (text.EndsWith(Environment.NewLine, StringComparison.Ordinal))
            lines.Add(string.Empty);
        }
        finally
        {
          // Removes the Edit flag before EndUpdate, so the pending notification does not report
          // these appended lines as an edit.
          this.Source.State &= ~NotifyState.Edit;
          this.Source.EndUpdate();
        }
      }
      else
      {
        this.Source.BeginUpdate(UpdateReason.InsertBlock);
        try
        {
          // The caret is placed at the current end, the block is inserted there, and the caret is
          // put back at that former end.
          Point endPos = new Point(this.Lines[this.Lines.Count - 1].Length, this.Lines.Count - 1);
          this.Source.Position = endPos;
          this.Source.InsertBlock(text);
          this.Source.Position = endPos;
        }
        finally
        {
          this.Source.EndUpdate();
        }
      }
    }

    /// <summary>
    /// Replaces startPos..endPos through the completion insertion path with no provider, as one
    /// InsertBlock update.
    /// </summary>
    internal void ReplaceText(Point startPos, Point endPos, string text)
    {
      this.InsertTextFromProvider((ICodeCompletionProvider)null, text, startPos, endPos, true, UpdateReason.InsertBlock, false);
    }

    /// <summary>
    /// Selects the caret line from column 0 to its end, without the line break.
    /// </summary>
    internal void SelectLine()
    {
      Point startPos = this.Source.Position;
      startPos.X = 0;
      Point endPos = new Point(this.Strings[startPos.Y].Length, startPos.Y);
      this.Selection.SetSelection(SelectionType.Stream, startPos, endPos);
    }

    /// <summary>
    /// Split views and clones share this edit's parent editor.
    /// </summary>
    public override SyntaxEdit CreateSyntaxEdit()
    {
      return new CustomSyntaxEdit(this.parentEditor);
    }

    /// <summary>
    /// Sets the global completion delay to zero so the snippet list opens at once. The finally
    /// block restores the previous value even when the base call throws.
    /// </summary>
    public override void CodeSnippets()
    {
      int oldDefaultCompletionDelay = SyntaxConsts.DefaultCompletionDelay;
      SyntaxConsts.DefaultCompletionDelay = 0;
      try
      {
        base.CodeSnippets();
      }
      finally
      {
        SyntaxConsts.DefaultCompletionDelay = oldDefaultCompletionDelay;
      }
    }

    /// <summary>
    /// Templates are loaded for the current context before insertion. An invalid template stops
    /// insertion with a MessageException that names its title.
    /// </summary>
    public override void InsertCodeSnippet(ICodeSnippet snippet, Point startPos, Point endPos, bool useIndent)
    {
      ICodeTemplate codeTemplate = snippet as ICodeTemplate;
      if (codeTemplate != null)
      {
        codeTemplate.Load(false); // calculate values for this context
        if (!codeTemplate.IsValid)
          throw new MessageException(string.Format(CultureInfo.CurrentCulture, ErrorsRes.InvalidTemplate, codeTemplate.Title));
      }
      base.InsertCodeSnippet(snippet, startPos, endPos, useIndent);
    }

    /// <summary>
    /// Tells a code lexer the line, the column, whether a key was recorded and the base verdict.
    /// The base result is returned unchanged.
    /// </summary>
    public override bool IsValidText(Point position)
    {
      bool result = base.IsValidText(position);
      ICodeLexer codeLexer = this.Lexer as ICodeLexer;
      if (codeLexer != null)
        codeLexer.IsPlainText(this.Source.Lines.GetItem(position.Y), position.X, this.lastKey != Keys.None, result);
      return result;
    }

    /// <summary>
    /// The first active snippet range is captured before base Enter processing. When one existed,
    /// the language service formats the block from its start and Enter is reported as handled.
    /// </summary>
    public override bool ProcessEnter()
    {
      TextSource source = (TextSource)this.Source;
      CodeSnippetRange cdrg = (source.CodeSnippets != null && source.CodeSnippets.Count > 0 ?
        source.CodeSnippets[0] : null) as CodeSnippetRange;

      bool result = base.ProcessEnter();
      if (this.codeSource != null && cdrg != null)
      {
        this.codeSource.LanguageService.FormatBlock(this.parentEditor, cdrg.StartPoint);

        result = true;
      }
      return result;
    }

    /// <summary>
    /// Ctrl+Space arrives here as a character and is dropped, so no space is typed.
    /// </summary>
    public override void ProcessKeyPress(char keyChar)
    {
      if (keyChar == ' ' && (Control.ModifierKeys & Keys.Control) != 0)
        return;
      base.ProcessKeyPress(keyChar);
    }

    /// <summary>
    /// With a selection, Tab reaches the base only when the position lies inside a code snippet;
    /// otherwise false is returned without calling base. With no selection, base always runs.
    /// </summary>
    public override bool ProcessTab(Point position)
    {
      int ind = 0;
      if (!this.Selection.IsEmpty)
      {
        TextSource source = (TextSource)this.Source;
        if (source.CodeSnippets == null ||
          !source.CodeSnippets.FindSnippet(position, false, out ind))
          return false;
      }
      return base.ProcessTab(position);
    }

    /// <summary>
    /// Moves the caret to the file start and extends the selection to the file end.
    /// </summary>
    public void SelectAll()
    {
      this.MoveFileBegin();
      this.Selection.SelectFileEnd();
    }

    /// <summary>
    /// Child controls keep their size when this control is scaled.
    /// </summary>
    protected override bool ScaleChildren
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Bookmarks can only be toggled while the gutter is shown.
    /// </summary>
    public void ToggleBookmark()
    {
      if (this.Gutter.Visible)
        this.Source.BookMarks.ToggleBookMark(this.Position, int.MaxValue);
    }

    /// <summary>
    /// Clearing infoSpanEnd lets a new hover arm the timer. Storing the mouse position stops
    /// ShowQuickInfo from reopening a hint at the same spot.
    /// </summary>
    protected override void CloseCodeCompletionHint(
      object sender, ClosingEventArgs e)
    {
      base.CloseCodeCompletionHint(sender, e);

      this.infoSpanEnd = Point.Empty;
      this.lastQuickInfoPos = Control.MousePosition;
    }

    /// <summary>
    /// The member list is a MemberListForm, which ListMembers relies on when it casts the box.
    /// </summary>
    protected override ICodeCompletionBox CreateCodeCompletionBox()
    {
      return new MemberListForm(this);
    }

    protected override ICodeCompletionHint CreateCodeCompletionHint()
    {
      return new CompletionInfoForm(this);
    }

    protected override QWhale.Editor.Selection CreateSelection()
    {
      return new Devart.Shell.CustomSelection(this);
    }

    /// <summary>
    /// The split edit is created through CreateSyntaxEdit, so it shares the parent editor, and it
    /// also gets this edit's popup menu.
    /// </summary>
    protected override ISyntaxEdit CreateSplitEdit(bool vert)
    {
      CustomSyntaxEdit edit = base.CreateSplitEdit(vert) as CustomSyntaxEdit;
      edit.PopupMenu = this.popupMenu;
      return edit;
    }

    protected override ITextSource CreateTextSource()
    {
      return new CustomTextSource();
    }

    /// <summary>
    /// The notifier exists only on the first edit of a source. The options handler is removed only
    /// after checking that the option service is loaded, before ServiceManager.Options is touched.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.notifier != null)
        {
          this.Source.RemoveNotifier(this.notifier);
          this.notifier.Dispose();
        }
        if (this.quickInfoTimer != null)
        {
          this.quickInfoTimer.Stop();
          this.quickInfoTimer.Tick -= this.quickInfoTimer_Tick;
          this.quickInfoTimer.Dispose();
          this.quickInfoTimer = null;
        }
        if (this.CodeCompletionHint.Visible)
          this.CodeCompletionHint.Close(false);

        if (ServiceManager.IsServiceLoaded(typeof(IOptionService)))
          ServiceManager.Options.OptionsChanged -= this.OptionsChanged;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Completion is skipped for ')' unless a hint is already open. Text is parsed synchronously
    /// first, so completion works on the current code.
    /// </summary>
    protected override void DoCodeCompletion(ISyntaxParser parser,
      Point position, bool useThread, CodeCompletionArgs e)
    {
      if (e.KeyChar == ')' && !this.CodeCompletionHint.Visible)
        return; //no hint on a closing bracket unless the hint is already shown

      this.ImmediateParse();
      base.DoCodeCompletion(parser, position, useThread, e);
    }

    /// <summary>
    /// Read-only edits refuse every drop. A language source may turn the dropped data into text
    /// that replaces the selection, and a key-state flag is passed along. Dropped code templates
    /// are inserted at the caret, or over the selection when the caret is inside it.
    /// </summary>
    protected virtual void DoEditorDragDrop(DragEventArgs e)
    {
      if (this.ReadOnly)
      {
        e.Effect = DragDropEffects.None;
        return;
      }
      else
        if (this.codeSource != null)
        {
          string text = this.codeSource.GetDroppedText(e.Data,
            (e.KeyState & 8) == 8);
          if (!string.IsNullOrEmpty(text))
          {
            this.Selection.Clear();
            this.Selection.SelectedText = text;
            e.Effect = DragDropEffects.None;
          }
        }

      if (e.Data.GetDataPresent("CF_CODE_TEMPLATE"))
      {
        Point startPos = this.Position;
        if (!this.Selection.IsPosInSelection(this.Position))
        {
          this.ClearSelection();
          this.InsertCodeSnippet(
            (ICodeSnippet)((INode)e.Data.GetData("CF_CODE_TEMPLATE")).NodeObject,
            startPos, startPos, false);
        }
        else
        {
          startPos = this.Selection.SelectionRect.Location;
          Point endPos = new Point(this.Selection.SelectionRect.Right, this.Selection.SelectionRect.Bottom);
          this.InsertCodeSnippet(
            (ICodeSnippet)((INode)e.Data.GetData("CF_CODE_TEMPLATE")).NodeObject,
            startPos, endPos, false);
        }
        // The effect is cleared once the template is inserted, so base.OnDragDrop, which
        // OnDragDrop calls next, sees no pending effect.
        e.Effect = DragDropEffects.None;
      }
    }

    /// <summary>
    /// Returns false when there is no language source or no template list for the text before
    /// position; GetCodeTemplates may move startPos back by ref. Several matches open a snippet
    /// completion list, and a single match is inserted directly over startPos..position.
    /// </summary>
    protected override bool InsertNewSnippet(Point position, string s)
    {
      if (this.codeSource == null)
        return false;

      Point startPos = position;
      IList<ICodeTemplate> snippets = this.codeSource.GetCodeTemplates(ref startPos);
      if (snippets == null)
        return false;

      this.ImmediateParse();

      // The template list is attached to the completion args only for this call. The finally block
      // detaches it so later completions do not reuse stale templates.
      if (snippets.Count > 1)
      {
        this.codeCompletionArgs.Init(CodeCompletionType.CodeSnippets, startPos);
        this.codeCompletionArgs.StartPosition = startPos;
        this.codeCompletionArgs.EndPosition = position;
        this.codeCompletionArgs.DisplayPosition = position;
        this.codeCompletionArgs.NeedShow = true;
        ((CustomCompletionArgs)this.codeCompletionArgs).Templates = snippets;
        try
        {
          if (((TextSource)this.Source).NeedCodeCompletion())
            this.DoCodeCompletion(this.Lexer as ISyntaxParser, position, true, this.codeCompletionArgs);

          this.OnNeedCompletion(this.codeCompletionArgs);
        }
        finally
        {
          ((CustomCompletionArgs)this.codeCompletionArgs).Templates = null;
        }
        return true;
      }

      InsertCodeSnippet(snippets[0], startPos, position, false);
      return true;
    }

    /// <summary>
    /// Raises KeyboardInputChanged after each processed character.
    /// </summary>
    protected override void InternalProcessKey(char ch)
    {
      base.InternalProcessKey(ch);
      this.OnKeyboardInputChanged();
    }

    /// <summary>
    /// A second member-list request while the list is visible completes the current word instead of
    /// reopening the list.
    /// </summary>
    protected override void ListMembers(CodeCompletionArgs e,
      CodeCompletionType completionType)
    {
      if (this.CodeCompletionBox.Visible && 
        completionType == CodeCompletionType.ListMembers)
        (this.CodeCompletionBox as MemberListForm).CompleteWord();
      else
        base.ListMembers(e, completionType);
    }

    /// <summary>
    /// Text inserted from a completion list forms one compound undo action on the parent editor,
    /// but snippet providers are excluded. The finally block closes the action even if insertion
    /// throws.
    /// </summary>
    protected override void OnCloseCodeCompletionBox(
      ICodeCompletionWindow window, ClosingEventArgs e)
    {
      bool startAction = (this.parentEditor != null) && !(e.Provider is ICodeSnippets);
      if (startAction)
        this.parentEditor.StartCompoundAction(TextEditorSR.AutoCompletionAction);
      try
      {
        base.OnCloseCodeCompletionBox(window, e);
      }
      finally
      {
        if (startAction)
          this.parentEditor.FinishCompoundAction();
      }
    }


    /// <summary>
    /// Focus is taken first so the dropped content goes into this edit.
    /// </summary>
    protected override void OnDragDrop(DragEventArgs drgevent)
    {
      if (this.CanFocus)
        this.Focus();
      this.DoEditorDragDrop(drgevent);
      base.OnDragDrop(drgevent);
    }

    /// <summary>
    /// The painter font is set before base handling, so measurements made during the change use the
    /// new font.
    /// </summary>
    protected override void OnFontChanged(EventArgs e)
    {
      this.Painter.Font = this.Font;
      base.OnFontChanged(e);
    }

    /// <summary>
    /// Registers the parent editor as the shell's active editor whenever this edit gains focus.
    /// </summary>
    protected override void OnGotFocus(EventArgs e)
    {
      ServiceManager.TextEditors.ActiveEditor = this.parentEditor;
      base.OnGotFocus(e);
    }

    /// <summary>
    /// Return is marked handled in read-only mode, so no line break is processed.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      e.Handled = this.ReadOnly && e.KeyCode == Keys.Return;
      base.OnKeyDown(e);
    }

    internal event KeyPressEventHandler KeyPressing;

    /// <summary>
    /// KeyPressing subscribers see the key first. A printable key in a read-only editor also shows
    /// a highlighted status bar warning, and the key still goes on to base.
    /// </summary>
    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      if (this.KeyPressing != null)
        this.KeyPressing(this, e);
      if (ServiceManager.StatusBar != null &&
        this.ReadOnly && !char.IsControl(e.KeyChar))
        ServiceManager.StatusBar.SetText(
        ErrorsRes.EditorIsReadOnly,
        SystemColors.HighlightText, SystemColors.Highlight);
      
      base.OnKeyPress(e);
    }

    /// <summary>
    /// The Apps key closes any completion list or hint and shows the popup menu one font height
    /// below the caret. If that point falls outside the text area, the area's top-left is used. The
    /// parent editor is the command target when present.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      if (e.KeyCode == Keys.Apps && this.popupMenu != null)
      {
        if (this.CodeCompletionBox.Visible)
          this.CodeCompletionBox.Close(false);
        if (this.CodeCompletionHint.Visible)
          this.CodeCompletionHint.Close(false);
        Point popupPoint = this.DisplayToScreen( 
          this.Position.X, this.Position.Y);
        popupPoint.Y += this.Font.Height;
        if (!this.GetClientRect().Contains(popupPoint))
          popupPoint = this.GetClientRect().Location;
        popupPoint = this.PointToScreen(popupPoint);
        this.popupMenu.ShowPopup(
          popupPoint, this.parentEditor != null ? this.parentEditor : this as ICommandTarget);
      }
    }

    internal event EventHandler KeyboardInputChanged;

    /// <summary>
    /// Losing focus ends any incremental search.
    /// </summary>
    protected override void OnLostFocus(EventArgs e)
    {
      base.OnLostFocus(e);
      if (this.InIncrementalSearch)
        this.FinishIncrementalSearch();
    }

    /// <summary>
    /// A Ctrl+click outside the current selection selects the clicked word and puts the selection
    /// into word state.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if ((Control.ModifierKeys & Keys.Control) == Keys.Control && 
        !this.Selection.IsPosInSelection(this.ScreenToText(e.Location)))
      {
        this.Selection.UpdateSelStart(false);
        this.Selection.SelectWord();
        this.Selection.StartSelection();
        this.Selection.SelectionState = SelectionState.SelectWord;
      }
    }

    /// <summary>
    /// Resetting lastQuickInfoPos lets a hint appear again when the mouse returns to the same
    /// point.
    /// </summary>
    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      if (this.quickInfoTimer != null)
      {
        this.quickInfoTimer.Stop();
        this.HideQuickInfo();
        this.lastQuickInfoPos = new Point(-1, -1);
      }
    }

    /// <summary>
    /// Closes a mouse hint once the pointer leaves its span. It then restarts the quick-info timer
    /// whenever the pointer moves, provided ShowQuickInfo is on, the source has a moniker and no
    /// hint span is recorded; the tick fires after the pointer rests for the timer interval.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (this.quickInfoTimer == null)
        return;

      Point textPosition = Point.Empty;
      bool hitInText = this.MouseToHint(out textPosition);
      if (this.CodeCompletionHint.Visible && this.infoSpanEnd != Point.Empty)
      {
        if (!hitInText || !IsPointInTextRange(textPosition, this.infoSpanStart, this.infoSpanEnd))
          this.HideQuickInfo();
      }

      if (this.codeSource != null)
      {
        IOptionGroup textGroup = ServiceManager.Options.GetOptionGroup("Text");
        if (!string.IsNullOrEmpty(this.codeSource.Moniker) &&
          textGroup.IsOptionSupported("ShowQuickInfo") &&
          (bool)ServiceManager.Options.GetValue("Text", "ShowQuickInfo") &&
          this.infoSpanEnd == Point.Empty)
        {
          // Only a real move restarts the timer, so repeated events at one point do not keep
          // postponing the tick.
          if (!this.quickInfoTimer.Enabled ||
            e.X != this.timerStartPos.X || e.Y != this.timerStartPos.Y)
          {
            this.quickInfoTimer.Stop();
            this.timerStartPos = new Point(e.X, e.Y);
            this.quickInfoTimer.Start();
          }
        }
      }
    }

    /// <summary>
    /// A right click focuses the edit and shows the popup menu at the cursor.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (this.popupMenu != null && e.Button == MouseButtons.Right)
      {
        if (this.CanFocus)
          this.Focus();
        this.popupMenu.ShowPopup(Cursor.Position, this.parentEditor != null ? this.parentEditor : this as ICommandTarget);
      }
    }

    /// <summary>
    /// Consumes a global flag set after a system color change, clearing the painter's cached colors
    /// once. Shortcuts are initialized on the first paint that happens while the dialog owner is
    /// not the main window.
    /// </summary>
    protected override void OnPaint(PaintEventArgs pe)
    {
      if (ServiceManager.Globals.GetVariableExists("WM_SYSCOLORCHANGE") && (bool)ServiceManager.Globals["WM_SYSCOLORCHANGE"])
      {
        this.Painter.Clear(); //clear cached back colors after a system color change
        ServiceManager.Globals["WM_SYSCOLORCHANGE"] = false;
      }

      if (!this.shortCutsInitialized && ServiceManager.Windows.DialogOwner.Handle != ServiceManager.MainWindow.Handle)
      {
        (this.KeyList as QWhale.Editor.KeyList).InitShortcuts();
        this.shortCutsInitialized = true;
      }
      
      base.OnPaint(pe);
    }

    /// <summary>
    /// Ignored after disposal and during its own reentrant call. A syntax change reapplies the
    /// lexer-dependent properties, and incremental search changes are shown on the status bar.
    /// </summary>
    protected override void OnSourceStateChanged(
      NotifyState state, int first, int last)
    {
      if (this.IsDisposed || this.internalSourceStateChanging)
        return;
      ICodeLexer cLex = this.Lexer as ICodeLexer;
      if (cLex != null && (state & NotifyState.SyntaxChanged) == NotifyState.SyntaxChanged)
      {
        try
        {
          this.internalSourceStateChanging = true;
          InitCodeEditProperties(cLex);
        }
        finally
        {
          this.internalSourceStateChanging = false;
        }
      }
      if (ServiceManager.TryGetService<IStatusBarService>() != null)
      {
        if ((state & NotifyState.IncrementalSearchChanged) != 0)
        {
          if (this.InIncrementalSearch)
          {
            string message = string.Format(CultureInfo.CurrentCulture,
              StringsRes.IncrementalSearchStatus, this.IncrementalSearchString);

            // The passed-end note is shown once, highlighted, and the flag is then reset.
            if (!this.incSearchBoundPassed)
              ServiceManager.StatusBar.SetText(message);
            else
            {
              ServiceManager.StatusBar.SetText(message + " " + StringsRes.PassedEnd,
                SystemColors.HighlightText, SystemColors.Highlight);
              this.incSearchBoundPassed = false;
            }
          }
          else
            ServiceManager.StatusBar.SetText(GlossaryRes.Ready);
        }
      }
      base.OnSourceStateChanged(state, first, last);
    }

    /// <summary>
    /// Remembers the parameter hint span, so mouse and scroll handlers can test against it and move
    /// the hint.
    /// </summary>
    protected override void ParameterInfo(CodeCompletionArgs e)
    {
      base.ParameterInfo(e);

      this.infoSpanStart = e.DisplayPosition;
      this.infoSpanEnd = e.EndPosition;
    }

    /// <summary>
    /// When another split view is active on the shared source, focus requests go to that view.
    /// </summary>
    protected override void Select(bool directed, bool forward)
    {
      if (this.Source.ActiveEdit == this || this.Source.ActiveEdit == null)
        base.Select(directed, forward);
      else
        ((Control)this.Source.ActiveEdit).Select();
    }

    /// <summary>
    /// Visibility changes during disposal are not passed to base.
    /// </summary>
    protected override void OnVisibleChanged(EventArgs e)
    {
      if (this.Disposing)
        return;

      base.OnVisibleChanged(e);
    }

    /// <summary>
    /// For this message, with a single border of a set color and outside Mono, the border is drawn
    /// here on the window DC in the border color and the message is reported as handled without
    /// base processing. The rectangle size comes from the window placement's normal position.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      int msg = m.Msg;
      if (msg == 0x0085 && this.BorderStyle == EditBorderStyle.Single &&
        this.BorderColor != Color.Empty && Type.GetType("Mono.Runtime") == null)
      {
        IntPtr hDc = OSUtils.GetWindowDC(this.Handle);
        try
        {
          Graphics g = Graphics.FromHdc(hDc);
          Pen borderPen = new Pen(this.BorderColor);
          try
          {
            NativeMethods.WINDOWPLACEMENT windowPlacement = new NativeMethods.WINDOWPLACEMENT();
            UnsafeNativeMethods.GetWindowPlacement(this.Handle, ref windowPlacement);
            g.DrawRectangle(borderPen, 0, 0, windowPlacement.rcNormalPosition_right - 
              windowPlacement.rcNormalPosition_left - 1, windowPlacement.rcNormalPosition_bottom - 
              windowPlacement.rcNormalPosition_top - 1);
            // Returning inside the try still runs both finally blocks, which dispose the pen and
            // graphics and release the DC.
            m.Result = (IntPtr)1;
            return;
          }
          finally
          {
            borderPen.Dispose();
            g.Dispose();
          }
        }
        finally
        {
          OSUtils.ReleaseDC(this.Handle, hDc);
        }
      }
      base.WndProc(ref m);
    }

    #region ISearchable Members

    /// <summary>
    /// During incremental search, it repeats the search for the current incremental string.
    /// Otherwise the BackwardSearch flag chooses base FindPrevious or base FindNext.
    /// </summary>
    public override bool FindNext()
    {
      if (this.InIncrementalSearch)
        return base.Find(this.IncrementalSearchString, this.SearchOptions, null);
      else
        if ((this.SearchOptions & QWhale.Editor.TextSource.SearchOptions.BackwardSearch) == 
          QWhale.Editor.TextSource.SearchOptions.BackwardSearch)
          return base.FindPrevious();
        else
          return base.FindNext();
    }

    /// <summary>
    /// The expression flips the BackwardSearch bit: the bit is cleared and then ORed with (bit was
    /// set ? 0 : bit). A forward setup searches backward once, and the second flip restores the
    /// caller's options.
    /// </summary>
    public override bool FindPrevious()
    {
      this.SearchOptions = (this.SearchOptions & ~QWhale.Editor.TextSource.SearchOptions.BackwardSearch) |
        ((this.SearchOptions & QWhale.Editor.TextSource.SearchOptions.BackwardSearch) ^ QWhale.Editor.TextSource.SearchOptions.BackwardSearch);
      bool result = this.FindNext();
      this.SearchOptions = (this.SearchOptions & ~QWhale.Editor.TextSource.SearchOptions.BackwardSearch) |
        ((this.SearchOptions & QWhale.Editor.TextSource.SearchOptions.BackwardSearch) ^ QWhale.Editor.TextSource.SearchOptions.BackwardSearch);
      return result;
    }

    /// <summary>
    /// With no selection, the word at the cursor is used unless it starts with a delimiter. A
    /// single-line selection is used as it is, and a multi-line one gives an empty string.
    /// </summary>
    public override string GetTextToSearchAtCursor()
    {
      if (this.Selection.IsEmpty)
      {
        string result = base.GetTextToSearchAtCursor();
        return result.Length > 0 && this.Lines.IsDelimiter(result[0]) ? string.Empty : result;
      }
      else
        if (this.Selection.SelectionRect.Top == this.Selection.SelectionRect.Bottom)
          return this.Selection.SelectedText;
        else
          return string.Empty;
    }

    /// <summary>
    /// Detects wrap-around by comparing the position before a search with SearchPos after it.
    /// Forward: moving from (10,5) to (2,1) means the end was passed. Backward: moving from (2,1)
    /// to (10,5) means the start was passed. On an equal line the X values decide.
    /// </summary>
    private bool IsBoundPassed(Point lastSearchPos)
    {
      if ((this.SearchOptions & QWhale.Editor.TextSource.SearchOptions.BackwardSearch) == 0)
      {
        if (lastSearchPos.Y > this.SearchPos.Y)
          return true; //go passed the text end
        if (lastSearchPos.Y == this.SearchPos.Y)
          return lastSearchPos.X > this.SearchPos.X;
        return false;
      }
      else
      {
        if (lastSearchPos.Y > this.SearchPos.Y)
          return false;
        if (lastSearchPos.Y == this.SearchPos.Y)
          return lastSearchPos.X < this.SearchPos.X;
        return true; //go passse the text begin
      }
    }

    /// <summary>
    /// After a miss, added keys are refused. Deleting a character clears the miss and refreshes the
    /// status bar without searching.
    /// </summary>
    public override bool IncrementalSearch(string key, bool deleteLast)
    {
      if (string.IsNullOrEmpty(this.IncrementalSearchString))
        this.incSearchLastNotFound = false;

      if (this.incSearchLastNotFound)
      {
        if (deleteLast)
        {
          this.OnSourceStateChanged(NotifyState.IncrementalSearchChanged, 0, 0);//show status bar message
          this.incSearchLastNotFound = false;
          return true;
        }
        else
          return false;
      }

      this.incSearchLastNotFound = false;

      // Built before the base call, so the not-found message shows the full attempted string.
      string s = this.IncrementalSearchString + key;
      Point lastSearchPos = this.SearchPos;
      bool result = base.IncrementalSearch(key, deleteLast);
      // incSearchBoundPassed is set before the state change is raised, so the status message
      // carries the passed-end note.
      if (this.IsBoundPassed(lastSearchPos))
      {
        this.incSearchBoundPassed = true;
        this.OnSourceStateChanged(NotifyState.IncrementalSearchChanged, 0, 0);//show status bar message
      }
      if (!result)
      {
        this.incSearchLastNotFound = true;
        if (ServiceManager.StatusBar != null)
          ServiceManager.StatusBar.SetText(
            string.Format(CultureInfo.CurrentCulture, StringsRes.IncrementalSearchStatus +
            " " + StringsRes.NotFoundStatus, s), SystemColors.HighlightText, SystemColors.Highlight);
      }
      return result;
    }

    /// <summary>
    /// Stores the options for later FindNext/FindPrevious calls. Incremental searches restart from
    /// the incremental start position, and backward ones put the caret at the selection start.
    /// After the base search the view scrolls left when the match starts left of it. Other searches
    /// report on the status bar, highlighted when they wrapped.
    /// </summary>
    protected override bool DoFind(string str, QWhale.Editor.TextSource.SearchOptions options, Regex expression, bool silent)
    {
      this.SearchOptions = options;

      if (this.InIncrementalSearch)
      {
        this.SearchPos = this.incrSearchPosition;
        if ((this.SearchOptions & QWhale.Editor.TextSource.SearchOptions.BackwardSearch) != 0)
          this.Position = this.Selection.SelectionRect.Location;
      }

      Point lastSearchPos = this.SearchPos;
      bool result = base.DoFind(str, options, expression, silent);
      if (this.SearchPos.X < this.Scrolling.WindowOriginX)
        this.Scrolling.WindowOriginX = this.SearchPos.X;
      
      if (this.InIncrementalSearch)
        return result;

      if (ServiceManager.StatusBar != null)
      {
        string message = string.Format(CultureInfo.CurrentCulture,
          StringsRes.FindStatus, str);

        if (this.IsBoundPassed(lastSearchPos))
        {
          message = message + " " + StringsRes.PassedEnd;
          ServiceManager.StatusBar.SetText(message, SystemColors.HighlightText, SystemColors.Highlight);
        }
        else
          ServiceManager.StatusBar.SetText(message);
      }
      return result;
    }

    /// <summary>
    /// Replaces only when the find succeeds and the edit is writable. Success means the replace
    /// step returned DialogResult.Yes.
    /// </summary>
    protected override bool DoReplace(string str, string replaceWith, QWhale.Editor.TextSource.SearchOptions options, Regex expr, bool silent)
    {
      return this.DoFind(str, options, expr, silent) && !this.ReadOnly &&
        this.DoReplace(str, replaceWith, options, this.searchMatch) == DialogResult.Yes;
    }
	  
    #endregion

    /// <summary>
    /// These marker types become a single character-range line style rather than one style per
    /// line.
    /// </summary>
    private bool IsCharacterMarker(TextMarkerType type)
    {
      return type == TextMarkerType.ExecutionPoint || type == TextMarkerType.StatementEnd ||
        type == TextMarkerType.MarkSearchedIncremental || type == TextMarkerType.LatestFind ||
        type == TextMarkerType.MarkSearched;
    }

    /// <summary>
    /// Turns a parent-editor marker into native editor objects kept in NativeObjects, then adds the
    /// marker to the parent's collection and raises the added event. Nothing happens without a
    /// parent editor.
    /// </summary>
    internal void CreateMarker(TextMarker textMarker)
    {
      if (this.parentEditor == null)
        return;

      switch (textMarker.QWhaleMarkerType)
      {
        // Wave lines get no native style. The line object is kept and the line is marked changed,
        // so the CustomDraw pass paints the wave.
        case QWhaleMarkerType.WaveLine:
          int waveLine = textMarker.TextSpan.Top;
          textMarker.NativeObjects.Add(this.Source.Lines.GetItem(waveLine));
          this.Source.BeginUpdate(UpdateReason.UpdateChanges);
          try
          {
            this.Source.LinesChanged(waveLine, waveLine);
            this.Source.State |= NotifyState.BlockChanged;
          }
          finally
          {
            this.Source.EndUpdate();
          }
          break;
        case QWhaleMarkerType.Bookmark:
          BookMark bookMark = new BookMark(textMarker.TextSpan.Top, textMarker.TextSpan.Left, 0);
          this.Source.BookMarks.SetBookMark(bookMark);
          textMarker.NativeObjects.Add(bookMark);
          break;
        case QWhaleMarkerType.LineStyle:
          // Styles are found by marker-type name, as InitLineStyles registers them.
          int styleIndex = this.LineStyles.IndexOfName(textMarker.MarkerType.ToString());
          if (this.IsCharacterMarker(textMarker.MarkerType))
            textMarker.NativeObjects.Add(this.Source.LineStyles.SetLineStyle(
              (IRange)new QWhale.Common.Range(textMarker.TextSpan.Left, textMarker.TextSpan.Top,
              textMarker.TextSpan.Right, textMarker.TextSpan.Bottom), 1, styleIndex));
          else
          {
            // Line-based markers get one style per line with the marker's priority. Example: span
            // (5,2)-(3,4) has height 2 and yields styles at (5,2), (0,3) and (0,4).
            TextSpan span = textMarker.TextSpan;
            if (span.Size.Height == 0)
              textMarker.NativeObjects.Add(this.Source.LineStyles.SetLineStyle(span.Start, textMarker.Priority, styleIndex));
            else
            {
              for (int i = 0; i <= span.Size.Height; i++)
              {
                Point linePos;
                if (i == 0)
                  linePos = span.Start;
                else
                  if (i == span.Size.Height)
                    linePos = new Point(0, span.Bottom);
                  else
                    linePos = new Point(0, span.Top + i);
                textMarker.NativeObjects.Add(this.Source.LineStyles.SetLineStyle(linePos, textMarker.Priority, styleIndex));
              }
            }
          }
          // Error markers are scrolled into view.
          if (textMarker.MarkerType == TextMarkerType.ErrorMarker)
            this.MakeVisible(textMarker.TextSpan.Start, false);
          break;
      }

      TextMarkerCollection markers = (TextMarkerCollection)this.parentEditor.Markers;
      markers.Add(textMarker);
      markers.OnTextMarkerAdded(new TextMarkerEventArgs(textMarker));
    }

    /// <summary>
    /// Reverses CreateMarker. Bookmarks are cleared by the stored bookmark's index, line styles by
    /// removing every source style held in NativeObjects, and wave lines by redrawing the line. The
    /// marker then leaves the parent's collection and the deleted event fires.
    /// </summary>
    internal void RemoveMarker(TextMarker textMarker)
    {
      if (this.parentEditor == null)
        return;

      switch (textMarker.QWhaleMarkerType)
      {
        case QWhaleMarkerType.WaveLine:
          int waveLine = textMarker.TextSpan.Top;
          this.Source.BeginUpdate(UpdateReason.UpdateChanges);
          try
          {
            this.Source.LinesChanged(waveLine, waveLine);
            this.Source.State |= NotifyState.BlockChanged;
          }
          finally
          {
            this.Source.EndUpdate();
          }
          break;
        case QWhaleMarkerType.Bookmark:
          this.Source.BookMarks.ClearBookMark(((BookMark)textMarker.NativeObjects[0]).Index);
          break;
        case QWhaleMarkerType.LineStyle:
          this.Source.BeginUpdate(UpdateReason.UpdateChanges);
          try
          {
            for (int i = 0; i < this.Source.LineStyles.Count; i++)
            {
              QWhale.Editor.TextSource.LineStyle lineStyle = (QWhale.Editor.TextSource.LineStyle)this.Source.LineStyles[i];
              if (textMarker.NativeObjects.Contains(lineStyle))
              {
                int line = lineStyle.Line;
                textMarker.NativeObjects.Remove(lineStyle);
                // The decrement keeps the loop on the element that moved into the freed slot. The
                // loop stops early once all of the marker's styles are gone.
                this.Source.LineStyles.RemoveAt(i--);
                this.Source.State |= NotifyState.BookMarkChanged;
                this.Source.LinesChanged(line, line);
                if (textMarker.NativeObjects.Count == 0)
                  break;
              }
            }
          }
          finally
          {
            this.Source.EndUpdate();
          }
          break;
      }

      textMarker.NativeObjects.Clear();
      TextMarkerCollection markers = (TextMarkerCollection)this.parentEditor.Markers;
      markers.Remove(textMarker);
      markers.OnTextMarkerDeleted(new TextMarkerEventArgs(textMarker));
    }

    /// <summary>
    /// The search text offered to a provider is the same default the find dialog gets.
    /// </summary>
    public virtual string CurrentText
    {
      get { return GetTextToSearchAtCursor(); }
    }
    public virtual string DocumentMoniker
    {
      get
      {
        IDocument doc = this.Document;
        return doc != null ? doc.Moniker : null;
      }
    }
    /// <summary>
    /// Name of the document window's active view, or null when there is no document.
    /// </summary>
    public virtual string DocumentView
    {
      get
      {
        IDocument doc = this.Document;
        return doc != null ? doc.Window.ActiveView.Name : null;
      }
    }

    public virtual Guid EditorFactoryId
    {
      get
      {
        IDocument doc = this.Document;
        return doc != null ? doc.EditorFactoryId : Guid.Empty;
      }
    }

    /// <summary>
    /// Search option values are cast straight between the shell and editor enums, so the two must
    /// share the same flag values.
    /// </summary>
    public virtual bool Find(string what, TextSearchOptions options, Regex expression)
    {
      return base.Find(what, (QWhale.Editor.TextSource.SearchOptions)options, expression);
    }

    /// <summary>
    /// Collects the matched ranges, then reports each as a zero-length SearchResult at the match
    /// start, with the line text, a 1-based line number and the document's Text view.
    /// </summary>
    public virtual bool FindAll(string text, TextSearchOptions options, Regex expression, IList<ISearchResult> results)
    {
      List<IRange> list = new List<IRange>();
      bool result = this.Find(text, (QWhale.Editor.TextSource.SearchOptions)options, expression, list);
      
      foreach (IRange r in list)
			{                  
				Point position = r.StartPoint;
        SearchResult searchResult = new SearchResult(this.Document.Moniker,
          new TextSpan(position, position), this.Lines[position.Y], position.Y + 1);
        searchResult.EditorFactoryId = this.Document.EditorFactoryId;
        searchResult.DocumentView = this.Document.MapLogicalView("Text");
        results.Add(searchResult); 
			}
      return result;
    }

    /// <summary>
    /// Moves the parent editor's caret to the result and focuses the parent; the result must be a
    /// SearchResult.
    /// </summary>
    public virtual void GoToResult(ISearchResult searchResult)
    {
      SearchResult sr = (SearchResult)searchResult;
      this.parentEditor.CaretPosition = sr.TextSpan.Start;
      ((Control)this.parentEditor).Select();
    }

    public virtual int MarkAll(string str, TextSearchOptions options, Regex expression, bool clearPrevious)
    {
      return base.MarkAll(str, (QWhale.Editor.TextSource.SearchOptions)options, expression, clearPrevious);
    }
    TextSearchOptions ISearchable.Options
    {
      get
      {
        return (TextSearchOptions)this.SearchOptions;
      }
      set
      {
        this.SearchOptions = (QWhale.Editor.TextSource.SearchOptions)value;
      }
    }

    public virtual void Release()
    {
    }

    /// <summary>
    /// Partial parsing is off during replace-all and turned back on in finally. Each replacement
    /// position is reported like a FindAll result.
    /// </summary>
    public virtual int ReplaceAll(string replaceWhat, string replaceWith, TextSearchOptions options, Regex expression, IList<ISearchResult> results)
    {
      if (this.codeSource != null)
        this.codeSource.PartialParsing = false;

      try
      {
        List<Point> positions = new List<Point>();
        int result = this.DoReplaceAll(replaceWhat, replaceWith, (QWhale.Editor.TextSource.SearchOptions)options, expression, positions);
        foreach (Point position in positions)
        {
          SearchResult searchResult = new SearchResult(this.Document.Moniker,
            new TextSpan(position, position), this.Lines[position.Y], position.Y + 1);
          searchResult.EditorFactoryId = this.Document.EditorFactoryId;
          searchResult.DocumentView = this.Document.MapLogicalView("Text");
          results.Add(searchResult);
        }
        return result;
      }
      finally
      {
        if (this.codeSource != null)
          this.codeSource.PartialParsing = true;
      }
    }

    /// <summary>
    /// A caller-supplied match becomes the current search text and marks the search as no longer
    /// the first. Without one, the last stored match is replaced.
    /// </summary>
    public virtual bool ReplaceCurrent(string replaceWith, TextSearchOptions options, Match match)
    {
      if (match != null)
      {
        this.searchText = match.Value;
        this.FirstSearch = false;
      }
      else
        match = this.searchMatch;

      return base.ReplaceCurrent(replaceWith, (QWhale.Editor.TextSource.SearchOptions)options, match);
    }

    /// <summary>
    /// Can move the caret to the document start before incremental search begins.
    /// </summary>
    public virtual void SearchIncremental(bool reverse, bool searchFromBegin)
    {
      if (searchFromBegin)
        this.parentEditor.CaretPosition = new Point(0, 0);
      this.StartIncrementalSearch(reverse);
    }

    /// <summary>
    /// Search, incremental search, count and mark-all are always offered. Replace is added only
    /// when writable, and bookmarks only with a visible gutter.
    /// </summary>
    public virtual FindReplaceOperations SupportedOperations
    {
      get
      {
        FindReplaceOperations result = FindReplaceOperations.Search | FindReplaceOperations.IncrementalSearch | FindReplaceOperations.Count | FindReplaceOperations.MarkAll;
        if (!this.ReadOnly)
          result |= FindReplaceOperations.Replace;
        if (this.Gutter.Visible)
          result |= FindReplaceOperations.Bookmarks;
        return result;
      }
    }

    public virtual ITargetSelection TargetSelection
    {
      get { return this; }
    }

    /// <summary>
    /// Results are tracked by the notifier created in the constructor.
    /// </summary>
    public virtual void TrackResults(IList<ISearchResult> results)
    {
      this.notifier.SetResults(results);
    }

    #region ITargetSelection Members

    public bool IsEmpty
    {
      get
      {
        return this.Selection.IsEmpty;
      }
    }

    /// <summary>
    /// Screen rectangle of the selection. The bottom corner is taken one line lower so the last
    /// line's height is included.
    /// </summary>
    public Rectangle SelectionRectangle
    {
      get
      {
        Rectangle rect = this.Selection.SelectionRect;
        Point client = this.PointToScreen(
          this.TextToScreen(rect.Location));
        Point client2 = this.PointToScreen(this.TextToScreen(
          new Point(rect.Right, rect.Bottom + 1)));
        rect = new Rectangle(client.X, client.Y,
          client2.X - client.X, client2.Y - client.Y);
        return rect;
      }
    }

    /// <summary>
    /// Subscriptions are forwarded to SelectionChanged.
    /// </summary>
    public virtual event System.EventHandler TargetSelectionChanged
    {
      add { this.SelectionChanged += value; }
      remove { this.SelectionChanged -= value; }
    }

    #endregion

    #region ITextSearchProvider Members

    /// <summary>
    /// The edit is a single search target with no successor, and search filters are ignored.
    /// </summary>
    public int ItemCount
    {
      get { return 1; }
    }

    public ITextSearchProvider NextTarget
    {
      get { return null; }
    }

    public ITextSearchProvider SearchTarget
    {
      get { return this; }
    }

    public void SetSearchFilter(string filter)
    {
      // do nothing
    }

    #endregion

    /// <summary>
    /// Text-area rectangle. Its height excludes a visible horizontal scrollbar, its left edge moves
    /// right by the width GetClientWidth(false) leaves out and back by a visible vertical
    /// scrollbar, and its width equals GetClientWidth(false).
    /// </summary>
    private Rectangle GetClientRect()
    {
      Rectangle rect = this.ClientRectangle;
      if (this.Scrolling.HorzScrollbarVisible)
        rect.Height -= this.Scrolling.HScrollBar.Height;
      rect.X += rect.Width - this.GetClientWidth(false);

      if (this.Scrolling.VertScrollbarVisible)
        rect.X -= this.Scrolling.VScrollBar.Width;
      rect.Width = this.GetClientWidth(false);
      return rect;
    }

    /// <summary>
    /// Runs on syntax changes. It adopts the lexer's delimiters, reapplies options, creates the
    /// quick-info timer the first time tips become possible, and turns outlining on unless it is
    /// suppressed.
    /// </summary>
    private void InitCodeEditProperties(ICodeLexer lexer)
    {
      IList<char> delimiters = lexer.GetSupportedDelimiters(EditConsts.DefaultDelimiters);
      if (delimiters != null)
      {
        char[] chars = new char[delimiters.Count];
        delimiters.CopyTo(chars, 0);
        this.Lines.Delimiters = chars;
      }

      ApplyOptions();
      if (this.quickInfoTimer == null)
      {
        // ShowErrorHints is read through IPropertyProvider, so the parent editor has to implement
        // that interface.
        if (((lexer as ISyntaxParser).Options & SyntaxOptions.HasTips) != 0 ||
          (this.parentEditor != null && (bool)(((IPropertyProvider)this.parentEditor).GetProperty("ShowErrorHints"))))//special error tip for XmlEdit
        {
          this.quickInfoTimer = new Timer();
          this.quickInfoTimer.Interval = 500;
          this.quickInfoTimer.Tick += this.quickInfoTimer_Tick;
          // Hooked together with the timer's creation, so the vertical scroll handler is attached
          // at most once.
          this.Scrolling.VerticalScroll += this.OnScrollVertical;
        }
      }

      if (!this.suppressOutlining)
      {
        this.Outlining.AllowOutlining = true;
        this.Outlining.OutlineOptions = OutlineOptions.DrawLines | OutlineOptions.DrawButtons | OutlineOptions.ShowHints;
        this.Outlining.OutlineColor = SystemColors.ControlDark;
      }
    }

    /// <summary>
    /// Defaults applied before any options: single border, hidden 18-pixel gutter with bookmark and
    /// modification marks, fixed-width font, outlining off, no default menu, and smooth scrolling
    /// with both bars forced. The scrolling changes are batched in one update.
    /// </summary>
    private void InitEditProperties()
    {
      this.BorderColor = SystemColors.ControlDark;
      this.BorderStyle = EditBorderStyle.Single;
      this.Braces.BracesOptions = BracesOptions.None;
      this.Gutter.BrushColor = SystemColors.Control;
      this.Gutter.Visible = false;
      this.Gutter.Options = GutterOptions.PaintBookMarks | GutterOptions.PaintLineModificators;
      this.Gutter.Width = 18;
      WinUtils.FixFPU();
      this.Font = new Font("Courier New", 9.75f);
      this.NavigateOptions = NavigateOptions.UpAtLineBegin |
        NavigateOptions.DownAtLineEnd | NavigateOptions.MoveOnRightButton;
      this.Outlining.AllowOutlining = false;
      // Text undo actions are kept separate instead of joined.
      this.Source.UndoOptions |= UndoOptions.DoNotJoinUndoActionText;

      this.UseDefaultMenu = false;

      Printing.AllowedOptions = PrintOptions.LineNumbers | PrintOptions.PageNumbers |
        PrintOptions.WordWrap | PrintOptions.PrintSelection | PrintOptions.UseColors | PrintOptions.UseHeader |
        PrintOptions.DisplayProgress;
      Printing.Options = ~(QWhale.Editor.PrintOptions)0xBA;

      this.Scrolling.BeginUpdate();
      try
      {
        this.Scrolling.DefaultHorzScrollSize = 0;
        this.Scrolling.Options = ScrollingOptions.SmoothScroll;

        this.Scrolling.ScrollBars = RichTextBoxScrollBars.ForcedBoth;
      }
      finally
      {
        this.Scrolling.EndUpdate();
      }
    }

    /// <summary>
    /// Styles are named after TextMarkerType values so that CreateMarker, the gutter click and
    /// InitializeMarkerToStyleMap can find them by name. The colors are defaults that ApplyOptions
    /// may replace from FontColorsOptions. Breakpoint styles with gutter images exist only for code
    /// editors with a debugger service.
    /// </summary>
    private void InitLineStyles()
    {
      this.Gutter.Images = ServiceManager.Images.ImageList;
      this.Gutter.BookMarkImageIndex = ServiceManager.Images.GetImageIndex(ImagesRes.ImageBookmark);

      this.LineStyles.AddLineStyle(TextMarkerType.Unknown.ToString(),
        Color.Empty, Color.Empty, Color.Empty, -1,
        LineStyleOptions.None);

      this.LineStyles.AddLineStyle(TextMarkerType.ErrorMarker.ToString(),
        Color.FromArgb(0xFF, 0xDB, 0xA3),
        Color.FromArgb(0x0, 0x0, 0x80),
        Color.Empty, -1, 
        LineStyleOptions.BeyondEol);
     
      this.LineStyles.AddLineStyle(TextMarkerType.StatementEnd.ToString(),
        Color.Black, Color.Empty, Color.Black, -1,
        LineStyleOptions.DottedMarker);
      this.LineStyles.AddLineStyle(TextMarkerType.ExecutionPoint.ToString(),
        Color.Black, Color.LightGreen, Color.Black, -1,
        LineStyleOptions.None);

      this.LineStyles.AddLineStyle(TextMarkerType.LatestFind.ToString(),
        Color.Empty, Color.LightGreen, Color.LightGreen, -1,
        LineStyleOptions.None);
      this.LineStyles.AddLineStyle(TextMarkerType.MarkSearched.ToString(),
        Color.Empty, Color.LightGray, Color.Black, -1,
        LineStyleOptions.DottedMarker);
      this.LineStyles.AddLineStyle(TextMarkerType.MarkSearchedIncremental.ToString(),
        Color.Empty, Color.LightBlue, Color.Empty, -1,
        LineStyleOptions.None);

      this.LineStyles.AddLineStyle(TextMarkerType.ErrorWave.ToString(),
        Color.Red, Color.FromArgb(0xCF, 0xD8, 0xF3), Color.Empty, -1,
        LineStyleOptions.BeyondEol);
      this.LineStyles.AddLineStyle(TextMarkerType.CustomWaveBlue.ToString(),
        Color.FromArgb(0x1D, 0x30, 0x7A),
        Color.FromArgb(0xF5, 0xC9, 0xC9),
        Color.Empty, -1,
        LineStyleOptions.BeyondEol);
      this.LineStyles.AddLineStyle(TextMarkerType.CustomWaveRed.ToString(),
        Color.Red,
        Color.FromArgb(0xCB, 0xED, 0xCD),
        Color.Empty, -1,
        LineStyleOptions.BeyondEol);
      this.LineStyles.AddLineStyle(TextMarkerType.Contour.ToString(),
        Color.Gray, Color.Empty, Color.Empty, -1,
        LineStyleOptions.None);

      this.LineStyles.AddLineStyle(TextMarkerType.RoundedBorder.ToString(),
        Color.White, SystemColors.ActiveCaption, Color.Empty, -1,
        LineStyleOptions.None);
      this.LineStyles.AddLineStyle(TextMarkerType.AltRoundedBorder.ToString(),
        Color.White, Color.Gray, Color.Empty, -1,
        LineStyleOptions.None);

      if (this.parentEditor is ICodeEditor && ServiceManager.IsServiceRegistered(typeof(IDebuggerService)))
      {
        this.LineStyles.AddLineStyle(TextMarkerType.Breakpoint.ToString(),
          Color.White, Color.DarkRed, Color.Empty, ServiceManager.Images.GetImageIndex(ImagesRes.Breakpoint),
          LineStyleOptions.None);
        this.LineStyles.AddLineStyle(TextMarkerType.DisabledBreakpoint.ToString(),
          Color.White, Color.DarkRed, Color.Empty, ServiceManager.Images.GetImageIndex(ImagesRes.BreakpointDisabled),
          LineStyleOptions.None);
        this.LineStyles.AddLineStyle(TextMarkerType.InvalidBreakpoint.ToString(),
          Color.Empty, Color.Empty, Color.Empty, ServiceManager.Images.GetImageIndex(ImagesRes.BreakpointInvalid),
          LineStyleOptions.None);
        this.LineStyles.AddLineStyle(TextMarkerType.InvalidDisabledBreakpoint.ToString(),
          Color.Empty, Color.Empty, Color.Empty, ServiceManager.Images.GetImageIndex(ImagesRes.BreakpointDisabledInvalid),
          LineStyleOptions.None);
        this.LineStyles.AddLineStyle(TextMarkerType.ExecutionPointBreakpoint.ToString(),
          Color.Black, Color.Yellow, Color.Empty, ServiceManager.Images.GetImageIndex(ImagesRes.BreakpointExecutionPoint),
          LineStyleOptions.None);
        this.LineStyles.AddLineStyle(TextMarkerType.ExecutionPointDisabledBreakpoint.ToString(),
          Color.Black, Color.LightGreen, Color.Empty, ServiceManager.Images.GetImageIndex(ImagesRes.BreakpointExecutionPointNotSupported),
          LineStyleOptions.None);
      }
    }

    /// <summary>
    /// A gutter click toggles a breakpoint on the clicked line. An existing style of any of the
    /// four breakpoint kinds is removed; otherwise a Breakpoint marker spanning the line is added
    /// through the parent editor. Empty lines and clicks outside the text get nothing.
    /// </summary>
    private void EditorGutterClick(object sender, EventArgs e)
    {
      if (this.parentEditor is ICodeEditor && ServiceManager.IsServiceRegistered(typeof(IDebuggerService)))
      {
        IDebuggerService debuggerService = (IDebuggerService)ServiceManager.GetService(typeof(IDebuggerService));

        int mousePosLineIndex = this.ScreenToText(this.PointToClient(Control.MousePosition)).Y;
        if (mousePosLineIndex < 0 || mousePosLineIndex >= this.Lines.Count)
          return;
        int breakpointStyleIndex = this.LineStyles.IndexOfName(TextMarkerType.Breakpoint.ToString());
        int disabledBreakpointStyleIndex = this.LineStyles.IndexOfName(TextMarkerType.DisabledBreakpoint.ToString());
        int invalidBreakpointStyleIndex = this.LineStyles.IndexOfName(TextMarkerType.InvalidBreakpoint.ToString());
        int invalidDisabledBreakpointStyleIndex = this.LineStyles.IndexOfName(TextMarkerType.InvalidDisabledBreakpoint.ToString());
        IList<ILineStyle> lineStyles = new List<ILineStyle>();
        this.Source.LineStyles.GetLineStyles(mousePosLineIndex, lineStyles);
        for (int i = 0; i < lineStyles.Count; i++)
        {
          ILineStyle lineStyle = lineStyles[i];
          if (lineStyle.Index == breakpointStyleIndex ||
                lineStyle.Index == disabledBreakpointStyleIndex ||
                lineStyle.Index == invalidBreakpointStyleIndex ||
                lineStyle.Index == invalidDisabledBreakpointStyleIndex)
          {
            this.Source.BeginUpdate(UpdateReason.UpdateChanges);
            try
            {
              // Only the first matching style is removed, after looking up its index in the source
              // list.
              int lineStyleIndex = this.Source.LineStyles.IndexOf(lineStyle);
              this.Source.LineStyles.RemoveAt(lineStyleIndex);
              this.Source.State |= NotifyState.BookMarkChanged;
              this.Source.LinesChanged(mousePosLineIndex, mousePosLineIndex);
            }
            finally
            {
              this.Source.EndUpdate();
            }
            return;
          }
        }
        if (this.Lines[mousePosLineIndex] != string.Empty)
        {
          TextSpan textSpan = new TextSpan(0, mousePosLineIndex, this.Lines[mousePosLineIndex].Length, mousePosLineIndex + 1);
          if (this.ParentEditor != null)
            this.ParentEditor.Markers.Add(TextMarkerType.Breakpoint, textSpan);
        }
      }
    }

    private void OnKeyboardInputChanged()
    {
      if (this.KeyboardInputChanged != null)
        this.KeyboardInputChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Hint anchor just below the end line, at the span's left-most column. A point outside the
    /// text area is clamped inside it, or the call returns false when clamping is off. The location
    /// is in screen coordinates.
    /// </summary>
    internal bool GetInfoLocation(Point spanStart, Point spanEnd, bool clamp, out Point location)
    {
      location = Point.Empty;
      Point topLeft = this.TextToScreen(
        Math.Min(spanStart.X, spanEnd.X), spanStart.Y);
      Point bottomLeft = this.TextToScreen(
        Math.Min(spanStart.X, spanEnd.X), spanEnd.Y);
      bottomLeft.X = topLeft.X;
      bottomLeft.Y += this.Painter.LineHeight;
      Rectangle clientRect = this.GetClientRect();
      if (!clientRect.Contains(bottomLeft))
      {
        if (!clamp)
          return false;
        bottomLeft = GetClampPoint(bottomLeft, clientRect);
      }
      location = this.PointToScreen(bottomLeft);
      return true;
    }

    /// <summary>
    /// Shows a hint either at the caret, which must be visible, or at the mouse, which must have
    /// moved since the last hint and be over text. Mouse hints prefer marker tooltips over language
    /// tips. When no text is found, infoSpanEnd is cleared, and bold tags are stripped from any
    /// text shown.
    /// </summary>
    internal void ShowQuickInfo(bool byMouse)
    {
      Point pos = Point.Empty;
      if (!byMouse)
      {
        if (!this.IsCaretVisible())
          return;
        pos = this.Position;
      }
      else
        if (this.lastQuickInfoPos == Control.MousePosition || !this.MouseToHint(out pos))
          return;

      string text = string.Empty;
      if (!byMouse || !this.FindMarkerWithInfoTip(pos, ref this.infoSpanStart, ref this.infoSpanEnd, ref text))
      {
        if (!((TextSource)this.Source).NeedQuickInfoTips() || !this.GetInfoText(pos, ref this.infoSpanStart, ref this.infoSpanEnd, ref text))
        {
          this.infoSpanEnd = Point.Empty;
          return;
        }
      }
      Point infoLocation;
      this.GetInfoLocation(this.infoSpanStart, this.infoSpanEnd, true, out infoLocation);
      // A mouse hint is dropped when the pointer is already at or below the hint's top edge.
      if (byMouse)
        if (Control.MousePosition.Y >= infoLocation.Y)
        {
          this.infoSpanEnd = Point.Empty;
          return;
        }
      this.lastQuickInfoPos = Control.MousePosition;

      QuickInfo info = new CustomQuickInfo();
      info.Text = text.Replace("<b>", "").Replace("</b>", "");
      // Caret hints lose CloseOnMouseLeave, so HideQuickInfo leaves them open.
      if (!byMouse)
        this.CodeCompletionHint.CompletionFlags &= ~CodeCompletionFlags.CloseOnMouseLeave;
      if (info != null)
        this.ShowCodeCompletionHint(info, infoLocation,
          infoSpanStart, infoSpanEnd, infoSpanStart, false, true, null);
      else
      {
        this.infoSpanStart = Point.Empty;
        this.infoSpanEnd = Point.Empty;
        infoLocation = Point.Empty;
        this.timerStartPos = Point.Empty;
      }
    }

    /// <summary>
    /// Returns the first marker on the point's line whose span contains the point and whose tooltip
    /// is not empty, along with its span.
    /// </summary>
    private bool FindMarkerWithInfoTip(Point posInText,
      ref Point rangeStart, ref Point rangeEnd, ref string text)
    {
      if (this.ParentEditor == null)
        return false;

      IList<ITextMarker> markers = ((TextMarkerCollection)this.ParentEditor.Markers).GetMarkers(posInText.Y);
      if (markers != null)
      {
        foreach (TextMarker marker in markers)
        {
          TextSpan span = marker.TextSpan;
          Point startPoint = new Point(span.Left, span.Top);
          Point endPoint = new Point(span.Right, span.Bottom);
          if (IsPointInTextRange(posInText, startPoint, endPoint) &&
            !string.IsNullOrEmpty(marker.ToolTip))
          {
            text = marker.ToolTip;
            rangeStart = startPoint;
            rangeEnd = endPoint;
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Moves a point onto the rectangle's edge when it lies outside. Example: with the rectangle
    /// spanning X 20..300, X 5 becomes 20 and X 350 becomes 300; Y is handled the same way.
    /// </summary>
    private static Point GetClampPoint(Point clientPoint, Rectangle clientRect)
    {
      if (clientPoint.X < clientRect.Left)
        clientPoint.X += clientRect.Left - clientPoint.X;
      else
        if (clientPoint.X > clientRect.Right)
          clientPoint.X -= clientPoint.X - clientRect.Right;

      if (clientPoint.Y < clientRect.Top)
        clientPoint.Y += clientRect.Top - clientPoint.Y;
      else
        if (clientPoint.Y > clientRect.Bottom)
          clientPoint.Y -= clientPoint.Y - clientRect.Bottom;

      return clientPoint;
    }

    /// <summary>
    /// Only the "Text" option group affects the editor.
    /// </summary>
    private void OptionsChanged(string groupId)
    {
      if (groupId == "Text")
        ApplyOptions();
    }

    private void SetBracketMatching(bool value)
    {
      this.Braces.BracesOptions = (value) ? BracesOptions.HighlightText : BracesOptions.None;
    }

    /// <summary>
    /// Example: horzScroll false and vertScroll true give ForcedVertical; both false give None.
    /// </summary>
    private void SetHorzScroll(bool value)
    {
      this.horzScroll = value;
      if (this.horzScroll && this.vertScroll)
        this.Scrolling.ScrollBars = RichTextBoxScrollBars.ForcedBoth;
      else
        if (this.horzScroll)
          this.Scrolling.ScrollBars = RichTextBoxScrollBars.ForcedHorizontal;
        else
          if (this.vertScroll)
            this.Scrolling.ScrollBars = RichTextBoxScrollBars.ForcedVertical;
          else
            this.Scrolling.ScrollBars = RichTextBoxScrollBars.None;
    }

    /// <summary>
    /// 1 gives auto indent with jump to indent, 2 adds smart indent, and any other value turns
    /// indentation off.
    /// </summary>
    private void SetIndentStyle(int value)
    {
      switch (value)
      {
        case 1:
          this.IndentOptions = IndentOptions.AutoIndent | IndentOptions.JumpToIndent;
          break;
        case 2:
          this.IndentOptions = IndentOptions.AutoIndent | IndentOptions.SmartIndent | IndentOptions.JumpToIndent;
          break;
        default:
          this.IndentOptions = IndentOptions.None;
          break;
      }
    }

    /// <summary>
    /// Backed by the gutter's PaintLineNumbers flag.
    /// </summary>
    internal bool ShowLineNumbers
    {
      get
      {
        return (this.Gutter.Options & GutterOptions.PaintLineNumbers) == GutterOptions.PaintLineNumbers;
      }
      set
      {
        if (value)
          this.Gutter.Options |= GutterOptions.PaintLineNumbers;
        else
          this.Gutter.Options &= ~GutterOptions.PaintLineNumbers;
      }
    }

    /// <summary>
    /// Turning wrap on resets the horizontal origin, and the horizontal scrollbar stays hidden
    /// while wrapping, whatever ShowHScroll says.
    /// </summary>
    internal void SetWordWrap(bool wrap)
    {
      this.WordWrap = wrap;
      if (this.WordWrap)
        this.Scrolling.WindowOriginX = 0;
      this.Scrolling.BeginUpdate();
      try
      {
        this.SetHorzScroll((bool)ServiceManager.Options.GetValue("Text", "ShowHScroll") && !this.WordWrap);
      }
      finally
      {
        this.Scrolling.EndUpdate();
      }
    }

    /// <summary>
    /// Makes gutter visibility fixed: later ApplyOptions calls no longer change it.
    /// </summary>
    public void SetShowGutter(bool value)
    {
      this.suppressGutterChanges = true;
      this.Gutter.Visible = value;
    }

    /// <summary>
    /// Pushes the "Text" option group into the editor within one source update. The order is lexer
    /// style colors, whitespace and brace colors, selected-line style, word wrap, then the
    /// navigation bar, font, line numbers, gutter, indent, tabs, scrollbars and print options, and
    /// last the marker style colors for syntax parsers. Inplaced editors without a lexer stop after
    /// word wrap, and properties the TextEditor marks as customized are kept.
    /// </summary>
    internal void ApplyOptions()
    {
      this.Source.BeginUpdate();
      try
      {
        TextEditor.TextEditor textEdit = this.parentEditor as TextEditor.TextEditor;
        SortedList elements = (SortedList)ServiceManager.Options.GetValue("Text", "FontColorsOptions");
        ICodeLexer cLexer = this.Lexer as ICodeLexer;
        // Scheme styles take each color or font style from the option element of the same name
        // only when that part is enabled. Lexers that use native highlighting are skipped.
        if (this.Lexer != null &&
          (cLexer == null || !cLexer.UseNativeHighlighting))
        {
          ILexScheme scheme = this.Lexer.Scheme;
          for (int i = 0; i < scheme.Styles.Count; i++)
          {
            if (elements[scheme.Styles[i].Name] != null)
            {
              TextElement element = (TextElement)elements[scheme.Styles[i].Name];
              if ((element.EnabledControls & ControlState.ForeColor) != 0)
                scheme.Styles[i].ForeColor = element.ForeColor;
              if ((element.EnabledControls & ControlState.FontStyle) != 0)
                scheme.Styles[i].FontStyle = element.FontStyle;
              if ((element.EnabledControls & ControlState.BackColor) != 0)
                scheme.Styles[i].BackColor = element.BackColor;
            }
          }
        }
        if (elements["Whitespace"] != null)
        {
          TextElement element = (TextElement)elements["Whitespace"];
          this.WhiteSpace.SymbolColor = element.ForeColor;
        }
        if (elements["BraceMatching"] != null)
        {
          TextElement element = (TextElement)elements["BraceMatching"];
          this.Braces.BackColor = element.BackColor;
          this.Braces.FontStyle = element.FontStyle;
        }

        // selLine is dereferenced only when a line style named SelectedLine exists.
        TextElement selLine = (TextElement)elements["SelectedLine"];
        foreach (IEditLineStyle lineStyle in this.LineStyles)
          if (lineStyle.Name == "SelectedLine")
          {
            lineStyle.ForeColor = selLine.ForeColor;
            lineStyle.BackColor = selLine.BackColor;
            break;
          }

        if (textEdit == null || !textEdit.IsPropertyCustomized("WordWrap"))
        {
          this.WordWrap = (bool)ServiceManager.Options.GetValue("Text", "WordWrap");
          if (this.WordWrap)
            this.Scrolling.WindowOriginX = 0;
        }

        // Inplaced editors without syntax highlighting keep their own settings.
        if ((bool)((IPropertyProvider)this.parentEditor).GetProperty("Inplaced") && 
          this.Lexer == null && !(textEdit is ISyntaxEditor))
          return;

        // Navigation bar settings apply only to syntax editors.
        if (textEdit != null && textEdit is ISyntaxEditor)
        {
          textEdit.ShowNavigationBar = (bool)ServiceManager.Options.GetValue("Text", "ShowNavigationBar");
          textEdit.HideNavigationBarIfEmpty = (bool)ServiceManager.Options.GetValue("Text", "HideNavigationBarIfEmpty");
        }
        // Without a lexer, the plain-text color and font style are used directly. With a lexer,
        // ForeColor is left empty and the font is regular, so the scheme styles supply colors and
        // weight.
        if (textEdit == null || !textEdit.IsPropertyCustomized("Font"))
        {
          TextElement element = (TextElement)(elements["Plain Text"]);
          //Necessary for true foreColors inheritance
          if (this.Lexer == null)
          {
            this.ForeColor = element.ForeColor;
            WinUtils.FixFPU();
            this.Font = new Font(element.FontName, element.FontSize, element.FontStyle);
          }
          else
          {
            this.ForeColor = Color.Empty;
            WinUtils.FixFPU();
            this.Font = new Font(element.FontName, element.FontSize, FontStyle.Regular);
          }
          // A transparent background in the options keeps the current back color.
          if (element.BackColor != Color.Transparent)
            this.BackColor = element.BackColor;
        }
        if (textEdit == null || !textEdit.IsPropertyCustomized("ShowLineNumbers"))
          this.ShowLineNumbers = (bool)ServiceManager.Options.GetValue("Text", "ShowLineNumbers");
        this.WhiteSpace.Visible = (bool)ServiceManager.Options.GetValue("Text", "ShowWhiteSpaces");
        if (!this.suppressGutterChanges)
          this.Gutter.Visible = (bool)ServiceManager.Options.GetValue("Text", "ShowIndicatorMargin");
        this.SetIndentStyle((int)ServiceManager.Options.GetValue("Text", "IndentStyle"));
        // A single tab stop taken from the TabSize option.
        this.Lines.TabStops = new int[] { (int)ServiceManager.Options.GetValue("Text", "TabSize") };
        this.SetVirtualWhitespace((bool)ServiceManager.Options.GetValue("Text", "VirtualWhitespace"));
        this.SetBracketMatching((bool)ServiceManager.Options.GetValue("Text", "BracketMatching"));
        this.Lines.UseSpaces = !(bool)ServiceManager.Options.GetValue("Text", "KeepTabs");
        this.Scrolling.BeginUpdate();
        try
        {
          this.SetHorzScroll((bool)ServiceManager.Options.GetValue("Text", "ShowHScroll") && !this.WordWrap);
          this.SetVertScroll((bool)ServiceManager.Options.GetValue("Text", "ShowVScroll"));
        }
        finally
        {
          this.Scrolling.EndUpdate();
        }

        // Printing line numbers follow the gutter setting.
        this.Printing.Options = (QWhale.Editor.PrintOptions)(this.ShowLineNumbers ? (int)this.Printing.Options |
          (int)QWhale.Editor.PrintOptions.LineNumbers :
          (int)this.Printing.Options & ~((int)QWhale.Editor.PrintOptions.LineNumbers));

        // Early returns still pass through finally, so on every path word wrap is refreshed, the
        // update ends and the control is invalidated.
        if (!(this.Lexer is ISyntaxParser))
          return;

        //The rest applies only to syntax parsers

        SortedList lexerElements = (SortedList)ServiceManager.Options.GetValue("Text", "FontColorsOptions");
        // Marker line styles take their colors from elements with the same names, and bordered
        // elements also set the pen color from the foreground.
        for (int i = 0; i < this.LineStyles.Count; i++)
        {
          if (lexerElements[this.LineStyles[i].Name] != null)
          {
            TextElement element = (TextElement)lexerElements[this.LineStyles[i].Name];
            this.LineStyles[i].ForeColor = element.ForeColor;
            this.LineStyles[i].BackColor = element.BackColor;
            if (element.Bordered)
              this.LineStyles[i].PenColor = element.ForeColor;
          }
        }
        // This color is what OnCustomDraw passes to DrawContour.
        if (elements["Select Marker"] != null)
          this.contourColor = ((TextElement)lexerElements["Select Marker"]).ForeColor;
      }
      finally
      {
        if (this.WordWrap)
          this.UpdateWordWrap();
        this.Source.EndUpdate();
        this.Invalidate();
      }
    }

    /// <summary>
    /// Uses the same combination table as SetHorzScroll.
    /// </summary>
    private void SetVertScroll(bool value)
    {
      this.vertScroll = value;
      if (this.horzScroll && this.vertScroll)
        this.Scrolling.ScrollBars = RichTextBoxScrollBars.ForcedBoth;
      else
        if (this.horzScroll)
          this.Scrolling.ScrollBars = RichTextBoxScrollBars.ForcedHorizontal;
        else
          if (this.vertScroll)
            this.Scrolling.ScrollBars = RichTextBoxScrollBars.ForcedVertical;
          else
            this.Scrolling.ScrollBars = RichTextBoxScrollBars.None;
    }

    /// <summary>
    /// Virtual whitespace is the BeyondEol navigation flag.
    /// </summary>
    private void SetVirtualWhitespace(bool value)
    {
      if (value)
        this.NavigateOptions |= NavigateOptions.BeyondEol;
      else
        this.NavigateOptions &= ~NavigateOptions.BeyondEol;
    }

    /// <summary>
    /// Asks the language source for a tip only when there is text at the position. A non-empty tip
    /// also gives the span it covers.
    /// </summary>
    private bool GetInfoText(Point posInText, ref Point rangeStart, ref Point rangeEnd, ref string text)
    {
      if (this.codeSource == null)
        return false;
      if (!string.IsNullOrEmpty(this.Lines.GetTextAt(posInText)))
      {
        TextSpan textSpan;
        text = this.codeSource.GetTipText(posInText, out textSpan);
        if (!string.IsNullOrEmpty(text))
        {
          rangeStart = textSpan.Start;
          rangeEnd = textSpan.End;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Only hints flagged CloseOnMouseLeave are closed, so caret hints stay open.
    /// </summary>
    private void HideQuickInfo()
    {
      if (this.CodeCompletionHint.Visible && (this.CodeCompletionHint.CompletionFlags & CodeCompletionFlags.CloseOnMouseLeave) != 0)
      {
        this.CodeCompletionHint.Close(false);
        this.infoSpanEnd = Point.Empty;
      }
    }

    /// <summary>
    /// GetCaretPos returns 0 when it fails. The caret counts as visible when a box 2 pixels wide
    /// and one line high at its position meets the text area.
    /// </summary>
    private bool IsCaretVisible()
    {
      Point pos;
      if (UnsafeNativeMethods.GetCaretPos(out pos) == 0)
        return false;
      if (!this.GetClientRect().IntersectsWith(new Rectangle(pos, new Size(2, this.Painter.LineHeight))))
        return false;
      return true;
    }

    private static bool IsPointInTextRange(Point pt, Point rangeStart, Point rangeEnd)
    {//there is something complex here, because there are 3 undefined results in quickInfo positioning
      //that can occure if ranges are backward, forward or one-line
      if (rangeStart.Y < rangeEnd.Y)//simply forward
      {
        if (pt.Y < rangeStart.Y || pt.Y > rangeEnd.Y)
          return false;
        if (pt.Y == rangeStart.Y && pt.X < rangeStart.X)
          return false;
        if (pt.Y == rangeEnd.Y && pt.X > rangeEnd.X)
          return false;
      }
      else
        if (rangeStart.Y > rangeEnd.Y)
        {//parser sometimes mangles pos and endPos for multilined text
          if (pt.Y < rangeEnd.Y || pt.Y > rangeStart.Y)
            return false;
          if (pt.Y == rangeEnd.Y && pt.X < rangeEnd.X)
            return false;
          if (pt.Y == rangeStart.Y && pt.X > rangeStart.X)
            return false;
        }
        else//oneline backward or forward
        {
          if (pt.Y < rangeStart.Y || pt.Y > rangeStart.Y)
            return false;
          if (rangeStart.X < rangeEnd.X)
          {
            if (pt.X < rangeStart.X || pt.X > rangeEnd.X)
              return false;
          }
          else
            if (pt.X < rangeEnd.X || pt.X > rangeStart.X)
              return false;
        }

      return true;
    }

    /// <summary>
    /// True only when the pointer is over text or beyond a line's end, and then gives its text
    /// position.
    /// </summary>
    private bool MouseToHint(out Point textPos)
    {
      textPos = Point.Empty;
      Point pt = this.PointToClient(Control.MousePosition);
      HitTestInfo hitInfo = new HitTestInfo();
      this.GetHitTest(pt, hitInfo);
      if ((hitInfo.HitTest & (QWhale.Editor.HitTest.Text | QWhale.Editor.HitTest.BeyondEol)) == 0)
        return false;

      textPos = this.ScreenToText(pt);
      return true;
    }

    /// <summary>
    /// Walks from the line at the vertical scroll origin, adding line height only for lines not
    /// hidden by outlining, until the total reaches the client bottom. Example: height 16, bottom
    /// 100, nothing collapsed gives endVisibleLine = startVisibleLine + 6, since 7 × 16 = 112 ≥
    /// 100.
    /// </summary>
    private void CalculateVisibleLines()
    {
      Rectangle r = this.GetClientRect(true);
      this.startVisibleLine = this.DisplayLines.DisplayPointToPoint(0, this.Scrolling.WindowOriginY).Y;
      int textHeight = 0;
      this.endVisibleLine = this.startVisibleLine;
      while (this.endVisibleLine < this.Lines.Count)
      {
        if (this.Outlining.IsVisible(this.endVisibleLine))
        {
          textHeight += this.Painter.LineHeight;
          if (textHeight >= r.Bottom)
            break;
        }
        this.endVisibleLine++;
      }
    }

    private bool IsLineVisible(int line)
    {
      return line >= this.startVisibleLine && line <= this.endVisibleLine;
    }

    /// <summary>
    /// Outlines a contour span, skipped when both end lines are outside the visible range. X values
    /// are kept right of the gutter, and a span with Right at int.MaxValue reaches the client edge.
    /// Each edge is drawn from its smaller to its larger point and then excluded from the clip, so
    /// later painting leaves it intact.
    /// </summary>
    private void DrawContour(IPainter painter, TextSpan span, Color color)
    {
      if (!IsLineVisible(span.Start.Y) && !IsLineVisible(span.End.Y))
        return;
      painter.ForeColor = color;
      Point start = this.TextToScreen(span.Start);
      Point end = this.TextToScreen(span.End);
      start.X = Math.Max(start.X, this.Gutter.Rect.Width);
      end.X = Math.Max(end.X, this.Gutter.Rect.Width);
      if (span.Right == int.MaxValue)
        end.X = this.ClientRect.Right - 1;
      Point[] polygon = GetPolygon(start, end, painter.LineHeight);
      if (polygon == null)
        return;
      // For a span ending on the next line left of its start column, edges 2 and 6 are cut to the
      // start and end X. When its end is not right of the horizontal origin, edges 3 to 6 are
      // skipped.
      bool sameLine = span.Bottom - span.Top == 1 && span.Right < span.Left;
      bool leftZero = sameLine && !(span.Right > this.Scrolling.WindowOriginX);
      for (int i = 0; i < polygon.Length; i++)
      {
        if (leftZero && i > 2 && i < 7)
          continue;
        Point start0 = polygon[i < polygon.Length - 1 ? i : 0];
        Point end0 = polygon[i < polygon.Length - 1 ? i + 1 : i];
        if (start0.X > end0.X || start0.Y > end0.Y)
        {
          end0 = polygon[i < polygon.Length - 1 ? i : 0];
          start0 = polygon[i < polygon.Length - 1 ? i + 1 : i];
        }
        if (sameLine && i == 2)
          start0.X = start.X;
        else
          if (sameLine && i == 6)
            end0.X = end.X;
        Rectangle excludeRect = new Rectangle(start0.X, start0.Y, 
          Math.Max(1, end0.X - start0.X + 1), Math.Max(1, end0.Y - start0.Y + 1));
        painter.DrawLine(start0.X, start0.Y, end0.X, end0.Y);
        painter.ExcludeClipRect(excludeRect);
      }
    }

    /// <summary>
    /// Paints wave underlines in the After stage. For text chunks it covers the part of the chunk
    /// overlapped by each wave marker on the line; beyond a line's end it draws a one-space wave
    /// when a marker's last line runs past that end. Syntax and HTML validator errors are red, the
    /// rest navy.
    /// </summary>
    private void DrawWaveLines(CustomDrawEventArgs e)
    {
      TextMarkerCollection markers = (TextMarkerCollection)this.ParentEditor.Markers;
      if (markers == null || markers.Count == 0 || (e.DrawState & (DrawState.Text | DrawState.BeyondEol)) == 0)
        return;

      Rectangle textRect;
      int lineIndex = e.DrawInfo.Line;
      int position = -1;
      if (!this.WordWrap)
        position = this.DisplayLines.DisplayPointToPoint(e.DrawInfo.Char, e.DrawInfo.Line).Y;
      else
        position = this.DisplayLines.DisplayPointToPoint(e.DrawInfo.Char, e.DrawInfo.Line).Y;
      IList<ITextMarker> markersToDraw = markers.GetMarkers(position);
      if (markersToDraw == null || markersToDraw.Count == 0)
        return;

      if ((e.DrawState & DrawState.Text) != 0)
      {
        foreach (TextMarker marker in markersToDraw)
        {
          textRect = this.ObtainRealTextRange(marker.TextSpan);
          if (marker.QWhaleMarkerType == QWhaleMarkerType.WaveLine &&
            lineIndex >= textRect.Top && lineIndex <= textRect.Bottom)
          {
            // A multi-line span is split per line: the first line runs from its start X to the
            // line end, the last line from column 0 to the end X, and the lines between are whole.
            if (textRect.Top != textRect.Bottom)
            {
              if (lineIndex == textRect.Top)
                textRect.Size = new Size(this.DisplayLines[lineIndex].Length - textRect.X, 0);
              else
                if (lineIndex == textRect.Bottom)
                  textRect.Location = new Point(0, textRect.Bottom);
                else
                  textRect = new Rectangle(0, 0, this.DisplayLines[lineIndex].Length, 0);
            }

            {
              if (textRect.Right >= e.DrawInfo.Char)
              {
                if (textRect.X <= e.DrawInfo.Char || textRect.X < e.DrawInfo.Char + e.DrawInfo.Text.Length)
                {
                  // The draw rectangle is narrowed on the left by the width of chunk text before
                  // the marker and on the right by the width after it. Example: a chunk at char 10
                  // with 8 chars and a marker from 12 to 15 is trimmed by 2 chars on the left and
                  // 3 on the right.
                  Rectangle drawRect = e.Rect;
                    if (textRect.X > e.DrawInfo.Char)
                    {
                      drawRect.X += e.Painter.StringWidth(e.DrawInfo.Text, 0, textRect.X - e.DrawInfo.Char);
                      drawRect.Width = e.Rect.Width - (drawRect.X - e.Rect.X);
                    }
                  if (textRect.Right < e.DrawInfo.Char + e.DrawInfo.Text.Length)
                    drawRect.Width -= e.Painter.StringWidth(e.DrawInfo.Text, textRect.Right - e.DrawInfo.Char,
                      e.DrawInfo.Char + e.DrawInfo.Text.Length - textRect.Right);
                  
                  e.Painter.DrawWave(drawRect, 
                    marker.MarkerType == TextMarkerType.SyntaxError || marker.MarkerType == TextMarkerType.HtmlValidatorErrorMarker ?
                    Color.Red : Color.Navy);
                }
              }
            }
          }
        }
      }
      else
        if ((e.DrawState & DrawState.BeyondEol) != 0)
        {
          foreach (TextMarker marker in markersToDraw)
          {
            textRect = this.ObtainRealTextRange(marker.TextSpan);
            if (marker.QWhaleMarkerType == QWhaleMarkerType.WaveLine &&
              lineIndex == textRect.Bottom && textRect.Right > this.DisplayLines[e.DrawInfo.Line].Length)
            {
              Rectangle drawRect = new Rectangle(e.Rect.Location,
                new Size(e.Painter.StringWidth(" "), e.Rect.Height));
              // With whitespace shown, the wave on the document's last line moves left by one
              // character width.
              if ((bool)ServiceManager.Options.GetValue("Text", "ShowWhiteSpaces") &&
                e.DrawInfo.Line == this.Lines.Count - 1)
                drawRect.X -= e.Painter.CharWidth('\0', 1);
              e.Painter.DrawWave(drawRect,
                    marker.MarkerType == TextMarkerType.SyntaxError || marker.MarkerType == TextMarkerType.HtmlValidatorErrorMarker ?
                    Color.Red : Color.Navy);
              }
          }
        }
    }

    /// <summary>
    /// Draws the wrap glyph at the right edge of the cell after a wrapped line, in the whitespace
    /// symbol color: first the polyline from point 3 on, then the filled arrowhead from points 0 to
    /// 2. Its size is 1.5 font widths, capped by the line height.
    /// </summary>
    private void DrawWordWrapSymbol(CustomDrawEventArgs e)
    {
      if ((e.DrawState & DrawState.BeyondEol) == 0 || !this.drawWordWrapSymbol)
        return;
      this.drawWordWrapSymbol = false;
      int height = e.Rect.Height;
      int symbolSize = Math.Min(e.Painter.FontWidth * 3 / 2, height);
      int xOffset = e.Rect.Right - symbolSize - 1;
      int yOffset = e.Rect.Top + height / 2 - symbolSize / 4;
      this.PreCalculateWordWrapSymbol(symbolSize);
      e.Painter.BackColor = e.Painter.ForeColor = this.WhiteSpace.SymbolColor;
      for (int i = 3; i < this.wordWrapSymbolPoints.Length - 1; i++)
      {
        Point p0 = new Point(xOffset + this.wordWrapSymbolPoints[i].X,
          yOffset + this.wordWrapSymbolPoints[i].Y);
        Point p1 = new Point(xOffset + this.wordWrapSymbolPoints[i + 1].X,
          yOffset + this.wordWrapSymbolPoints[i + 1].Y);
        if (p0.X <= p1.X)
          e.Painter.DrawLine(p0.X, p0.Y, p1.X, p1.Y);
        else
          e.Painter.DrawLine(p1.X, p1.Y, p0.X, p0.Y);
      }
      Point[] points = new Point[]{ new Point(xOffset + this.wordWrapSymbolPoints[0].X,
        yOffset + this.wordWrapSymbolPoints[0].Y),
        new Point(xOffset + this.wordWrapSymbolPoints[1].X,
        yOffset + this.wordWrapSymbolPoints[1].Y),
        new Point(xOffset + this.wordWrapSymbolPoints[2].X,
        yOffset + this.wordWrapSymbolPoints[2].Y)};
      e.Painter.DrawPolygon(points, e.Painter.BackColor);
    }

    /// <summary>
    /// Eight corners of a contour outline: along the top from the start, down the right side (end X
    /// on one line, client right otherwise), along the end line, down one line height, back to the
    /// left (start X or the gutter edge) and up to the start. When the end X is at the gutter edge,
    /// the end line's height is not added.
    /// </summary>
    private Point[] GetPolygon(Point startPt, Point endPt, int h)
    {
      if (startPt == endPt)
        return null;
      int left = this.Gutter.Rect.Width;
      int right = this.ClientRect.Right - 1;
      bool oneLine = startPt.Y == endPt.Y;
      bool isRight = endPt.X == left;
      Point[] points = new Point[8];
      for (int i = 0; i < points.Length; i++)
        switch (i)
        {
          case 0:
            points[i] = startPt;
            break;
          case 1:
            points[i] = new Point(oneLine ? endPt.X : right, startPt.Y);
            break;
          case 2:
            points[i] = new Point(oneLine ? endPt.X : right, endPt.Y);
            break;
          case 3:
            points[i] = endPt;
            break;
          case 4:
            points[i] = new Point(endPt.X, isRight ? endPt.Y : endPt.Y + h);
            break;
          case 5:
            points[i] = new Point(oneLine ? startPt.X : left, isRight ? endPt.Y : endPt.Y + h);
            break;
          case 6:
            points[i] = new Point(oneLine ? startPt.X : left, startPt.Y + h);
            break;
          case 7:
            points[i] = new Point(startPt.X, startPt.Y + h);
            break;
        }
      return points;
    }

    /// <summary>
    /// Converts a text span into display coordinates. The rectangle's Right and Bottom are the
    /// display end point.
    /// </summary>
    private Rectangle ObtainRealTextRange(TextSpan origSpan)
    {
      Point textRangleStart = this.DisplayLines.PointToDisplayPoint(origSpan.Left, origSpan.Top);
      Point textRangleEnd = this.DisplayLines.PointToDisplayPoint(origSpan.Right, origSpan.Bottom);
      return new Rectangle(textRangleStart, new Size(textRangleEnd.X - textRangleStart.X, textRangleEnd.Y - textRangleStart.Y));
    }

    /// <summary>
    /// Before stage: wrap glyph cells are blanked and, on the control pass, contours are drawn.
    /// After stage: the wrap glyph is drawn and, when there is a parent editor, wave lines too.
    /// </summary>
    private void OnCustomDraw(object sender, CustomDrawEventArgs e)
    {
      if (e.DrawStage == DrawStage.Before)
      {
        this.PreDrawWordWrapSymbol(e);
        if (e.DrawState == DrawState.Control && this.IsContoursEnabled)
        {
          IList<TextSpan> contours = this.codeSource.Contours;
          this.CalculateVisibleLines();
          if (contours != null && contours.Count > 0)
            foreach (TextSpan span in this.codeSource.Contours)
              this.DrawContour(e.Painter, span, this.contourColor);
        }
      }
      else
        if (e.DrawStage == DrawStage.After)
        {
          this.DrawWordWrapSymbol(e);
          if (this.parentEditor != null)
            this.DrawWaveLines(e);
        }
    }

    /// <summary>
    /// Builds the glyph in a size-by-size box, once for each size. Example with size 12: the
    /// arrowhead is (3,6), (6,3), (6,9); the polyline runs (0,0), (9,0), then arc points (11,2) and
    /// (11,4), then (9,6) and (6,6). xPoints is 2, so there are 9 points in all.
    /// </summary>
    private void PreCalculateWordWrapSymbol(int size)
    {
      if (this.lastFontSize == size)
        return;
      this.lastFontSize = size;
      int size4 = size / 4;
      int size2 = size / 2;
      int size34 = size * 3 / 4;
      int xPoints = Math.Max(2, (size4 + 1) / 2);
      int pointCount = 0;
      this.wordWrapSymbolPoints = new Point[xPoints + 7];
      this.wordWrapSymbolPoints[pointCount++] = new Point(size4, size2);
      this.wordWrapSymbolPoints[pointCount++] = new Point(size2, size4);
      this.wordWrapSymbolPoints[pointCount++] = new Point(size2, size34);
      this.wordWrapSymbolPoints[pointCount++] = new Point(0, 0);
      this.wordWrapSymbolPoints[pointCount++] = new Point(size34, 0);
      double arcStep = Math.PI / (xPoints + 1);
      double arcRadius = size4;
      for (int i = 1; i <= xPoints; i++)
      {
        double arcAngle = i * arcStep;
        this.wordWrapSymbolPoints[pointCount++] = new Point(
          size34 + (int)(Math.Sin(arcAngle) * arcRadius),
          size4 - (int)(Math.Cos(arcAngle) * arcRadius));
      }
      this.wordWrapSymbolPoints[pointCount++] = new Point(size34, size2);
      this.wordWrapSymbolPoints[pointCount++] = new Point(size2, size2);
    }

    /// <summary>
    /// A whitespace draw whose first character is the wrap symbol is blanked and marked handled.
    /// The glyph itself waits for the next beyond-end-of-line draw.
    /// </summary>
    private void PreDrawWordWrapSymbol(CustomDrawEventArgs e)
    {
      if ((e.DrawState & DrawState.WhiteSpace) != 0 && e.DrawInfo.Text[0] == EditConsts.WordWrapSymbol)
      {
        this.drawWordWrapSymbol = true;
        e.Painter.FillRectangle(e.Rect);
        e.Handled = true;
      }
    }

    /// <summary>
    /// The array is sized by the largest enum value rather than the count of names, so gaps between
    /// values stay -1. Names that have no registered style also stay -1.
    /// </summary>
    private void InitializeMarkerToStyleMap()
    {
      Type enumType = typeof(TextMarkerType);
      string[] names = Enum.GetNames(enumType);
      Array values = Enum.GetValues(enumType);
      int maxEnumValue = 0;
      for (int k = 0; k < values.Length; k++)
      {
        int value = (int)values.GetValue(k);
        if (value > maxEnumValue)
          maxEnumValue = value;
      }

      this.markerToStyleMap = new int[maxEnumValue + 1];
      for (int i = 0; i < this.markerToStyleMap.Length; i++)
        this.markerToStyleMap[i] = -1;

      for (int j = 0; j < names.Length; j++)
      {
        string name = names[j];
        int styleIndex = this.LineStyles.IndexOfName(name);
        if (styleIndex >= 0)
        {
          int value = (int)values.GetValue(j);
          this.markerToStyleMap[value] = styleIndex;
        }
      }
    }

    /// <summary>
    /// Runs for each symbol during painting while enabled. The parent's Colorizer names a marker
    /// type for the position, and a known type within the map's range replaces the style with the
    /// mapped entry, which may be -1.
    /// </summary>
    private void ModifySymbolStyle(int lineIndex, int charIndex, ref int style)
    {
      ICustomizableTextEditor editor = this.parentEditor as ICustomizableTextEditor;
      if (editor == null)
        return;
      if (editor.Colorizer == null)
        return;
      TextMarkerType marker = TextMarkerType.Unknown;
      editor.Colorizer(lineIndex, charIndex, ref marker);
      int index = (int)marker;
      if (marker != TextMarkerType.Unknown && index >= 0 && index < this.markerToStyleMap.Length)
        style = markerToStyleMap[index];
    }

    /// <summary>
    /// Horizontal scrolling repaints when contours are on, then does the same as vertical
    /// scrolling.
    /// </summary>
    private void OnScrollHorizontal(object sender, EventArgs e)
    {
      if (this.IsContoursEnabled)
        this.Invalidate();
      this.OnScrollVertical(sender, e);
    }

    /// <summary>
    /// A mouse hint rechecks the pointer through a synthetic move event, which may close it. A
    /// caret hint is moved to stay under its span.
    /// </summary>
    private void OnScrollVertical(object sender, EventArgs e)
    {
      if (!this.CodeCompletionHint.Visible)
        return;
      if ((this.CodeCompletionHint.CompletionFlags & CodeCompletionFlags.CloseOnMouseLeave) != 0)
        this.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, Control.MousePosition.X, Control.MousePosition.Y, 0));
      else
      {
        Point hintLocation;
        this.GetInfoLocation(this.infoSpanStart, this.infoSpanEnd, true, out hintLocation);
        this.CodeCompletionHint.Location = hintLocation;
      }
    }

    /// <summary>
    /// Fires once per rest: it stops the timer and shows a mouse hint unless a hint is already
    /// visible.
    /// </summary>
    private void quickInfoTimer_Tick(object sender, EventArgs e)
    {
      if (this.IsDisposed)
        return;
      this.quickInfoTimer.Stop();
      if (!this.CodeCompletionHint.Visible)
        this.ShowQuickInfo(true);
    }
  }
}
