/*
 * These two types connect the text editor to the shell. TextEditorUI.SetupUI registers the
 * editor's commands, the "Text" UI context, and the toolbars, popups and menus that show those
 * commands, placing each command on bars by name. NativeObjectCollection holds QWhale bookmarks or
 * line styles for one TextMarker. Through their RangeChanged events it keeps the marker's TextSpan
 * in step with them and drops items whose ranges are reported cleared.
 */
#region Using directives

using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using QWhale.Editor;
using QWhale.Common;
using QWhale.Syntax;
using QWhale.Language;
using QWhale.Editor.TextSource;

using Devart.Shell.Utils;

#endregion

namespace Devart.Shell
{
  internal static class TextEditorUI
  {
    /// <summary>
    /// Every command and bar that a button names is registered earlier in this method, except the
    /// Standard commands (Cut, Copy, Paste, IncSearch, SyncDocOutline) and the CREditMenu bar,
    /// which are only referenced by name here.
    /// </summary>
    internal static void SetupUI()
    {
      // Setup Commands
      ICommandService commands = ServiceManager.Commands;

      // Each command is registered under the TextEditor category with its resource text and
      // tooltip. The later AddBarControl calls refer back to it by this name and category pair.
      commands.AddCommand("GotoLine", "TextEditor", "Edit", TextEditorSR.EditGotoCmdText,
        TextEditorSR.EditGotoCmdTooltip, -1, CommandBehaviour.NotToBeSaved);

      commands.AddCommand("DecreaseIndent", "TextEditor", "Edit",
        TextEditorSR.EditDecreaseIndentCmdText, TextEditorSR.EditDecreaseIndentCmdToolTip, 208,
          CommandBehaviour.NotToBeSaved);
      commands.AddCommand("IncreaseIndent", "TextEditor", "Edit",
        TextEditorSR.EditIncreaseIndentCmdText, TextEditorSR.EditIncreaseIndentCmdToolTip, 209,
          CommandBehaviour.NotToBeSaved);
      
      commands.AddCommand("ToggleBookmark", "TextEditor", "Edit",
        TextEditorSR.EditToggleBookmarkCmdText, TextEditorSR.EditToggleBookmarkCmdToolTip, 200,
          CommandBehaviour.NotToBeSaved);
      commands.AddCommand("PrevBookmark", "TextEditor", "Edit",
        TextEditorSR.EditPrevBookmarkCmdText, TextEditorSR.EditPrevBookmarkCmdToolTip, 201,
          CommandBehaviour.NotToBeSaved);
      commands.AddCommand("NextBookmark", "TextEditor", "Edit",
        TextEditorSR.EditNextBookmarkCmdText, TextEditorSR.EditNextBookmarkCmdToolTip, 202,
          CommandBehaviour.NotToBeSaved);
      commands.AddCommand("ClearBookmarks", "TextEditor", "Edit",
        TextEditorSR.EditClearBookmarksCmdText, TextEditorSR.EditClearBookmarksCmdToolTip, 203,
          CommandBehaviour.NotToBeSaved);

      commands.AddCommand("MakeUpper", "TextEditor", "Edit",
        TextEditorSR.EditMakeUpperCmdText, TextEditorSR.EditMakeUpperCmdTooltip, -1, CommandBehaviour.NotToBeSaved);
      commands.AddCommand("MakeLower", "TextEditor", "Edit",
        TextEditorSR.EditMakeLowerCmdText, TextEditorSR.EditMakeLowerCmdTooltip, -1, CommandBehaviour.NotToBeSaved);

      commands.AddCommand("ViewSpaces", "TextEditor", "Edit", TextEditorSR.EditViewSpacesCmdText,
        TextEditorSR.EditViewSpacesCmdTooltip, 213, CommandBehaviour.NotToBeSaved);
      commands.AddCommand("WordWrap", "TextEditor", "Edit", TextEditorSR.EditWordWrapCmdText,
        TextEditorSR.EditWordWrapCmdTooltip, 212, CommandBehaviour.NotToBeSaved);
      commands.AddCommand("ShowLineNumbers", "TextEditor", "Edit", TextEditorSR.ShowLineNumbersCmdText,
        TextEditorSR.ShowLineNumbersCmdTooltip, 219, CommandBehaviour.NotToBeSaved);

      // These two Bar-behaviour commands use the display name as both text and tooltip.
      // MenuEditOutlining is passed as the command of EditOutliningMenu and SubEditOutliningMenu,
      // while MenuEditBookmarks is passed only for SubEditBookmarksMenu.
      commands.AddCommand("MenuEditOutlining", "TextEditor", "Edit", TextEditorSR.EditOutliningBar_DisplayName,
        TextEditorSR.EditOutliningBar_DisplayName, -1, CommandBehaviour.Bar);
      commands.AddCommand("MenuEditBookmarks", "TextEditor", "Edit", TextEditorSR.EditBookmarksBar_DisplayName,
        TextEditorSR.EditBookmarksBar_DisplayName, -1, CommandBehaviour.Bar);

      commands.AddCommand("ToggleExpansion", "TextEditor", "Edit", TextEditorSR.EditToggleExpansionCmdText, TextEditorSR.EditToggleExpansionCmdTooltip,
        -1, CommandBehaviour.NotToBeSaved);
      commands.AddCommand("ToggleAllOutlining", "TextEditor", "Edit", TextEditorSR.EditToggleAllOutliningCmdText, TextEditorSR.EditToggleAllOutliningCmdTooltip,
        -1, CommandBehaviour.NotToBeSaved);
      commands.AddCommand("StopOutlining", "TextEditor", "Edit", TextEditorSR.EditStopOutliningCmdText, TextEditorSR.EditStopOutliningCmdTooltip,
        -1, CommandBehaviour.NotToBeSaved);
      commands.AddCommand("StartOutlining", "TextEditor", "Edit", TextEditorSR.EditStartOutliningCmdText, TextEditorSR.EditStartOutliningCmdTooltip,
        -1, CommandBehaviour.NotToBeSaved);

      // Both are registered with no text or tooltip, and ImmediateReparse also has no group.
      // Neither is placed on a bar in this method.
      commands.AddCommand("MoveToNavigationBar", "TextEditor", "Edit", null, null, -1, CommandBehaviour.Bar);

      commands.AddCommand("ImmediateReparse", "TextEditor", null, null, null,
        -1, CommandBehaviour.Bar);

      // Setup UIContext
      IUIContextsService uiContexts = ServiceManager.UIContexts;
      // The context is registered with Guid.Empty, and the auto-visibility call uses Text as both
      // the context name and the bar name; the Text toolbar itself is created just below.
      uiContexts.RegisterUIContext("Text", Guid.Empty);
      uiContexts.SetCommandBarAutoVisibility("Text", "Text");

      // Setup Toolbars
      ICommandBarService barService = ServiceManager.CommandBars;
      barService.AddCommandBar(CommandBarType.Toolbar, "Text", GlossaryRes.Text, null, 30, false, null, null);

      barService.AddCommandBar(CommandBarType.Popup, "PopupTextEditor", null, null, -1, false, null, null);

      // The three Edit submenus nest under CREditMenu. Only the outlining submenu passes a command
      // name and category, which tie it to MenuEditOutlining.
      barService.AddCommandBar(CommandBarType.Menu, "EditAdvancedMenu", TextEditorSR.EditAdvancedBar_DisplayName, "CREditMenu", 3010, true, null, null);
      barService.AddCommandBar(CommandBarType.Menu, "EditBookmarksMenu", TextEditorSR.EditBookmarksBar_DisplayName, "CREditMenu", 3020, true, null, null);
      barService.AddCommandBar(CommandBarType.Menu, "EditOutliningMenu", TextEditorSR.EditOutliningBar_DisplayName, "CREditMenu", 3030, true, "MenuEditOutlining", "TextEditor");

      // Setup toolbar buttons
      barService.AddBarControl(CommandBarControlType.Button, "DecreaseIndent", "TextEditor", "Text", 1010, null);
      barService.AddBarControl(CommandBarControlType.Button, "IncreaseIndent", "TextEditor", "Text", 1020, null);

      // The bookmark commands are placed separately on the Text toolbar, EditBookmarksMenu and
      // SubEditBookmarksMenu, and ToggleBookmark also on PopupTextEditor. Adding a bookmark
      // command therefore means adding one AddBarControl call for each bar that should show it.
      barService.AddBarControl(CommandBarControlType.Button, "ToggleBookmark", "TextEditor", "Text", 2010, null);
      barService.AddBarControl(CommandBarControlType.Button, "PrevBookmark", "TextEditor", "Text", 2020, null);
      barService.AddBarControl(CommandBarControlType.Button, "NextBookmark", "TextEditor", "Text", 2030, null);
      barService.AddBarControl(CommandBarControlType.Button, "ClearBookmarks", "TextEditor", "Text", 2040, null);

      // Setup shortcut menu for Text Editor
      barService.AddBarControl(CommandBarControlType.Button, "ToggleBookmark", "TextEditor",
        "PopupTextEditor", 510, null);
      // Cut, Copy and Paste come from the Standard category rather than TextEditor, so all three
      // popups reuse the shell's own clipboard commands.
      barService.AddBarControl(CommandBarControlType.Button, "Cut", "Standard", "PopupTextEditor", 1010, null);
      barService.AddBarControl(CommandBarControlType.Button, "Copy", "Standard", "PopupTextEditor", 1020, null);
      barService.AddBarControl(CommandBarControlType.Button, "Paste", "Standard", "PopupTextEditor", 1030, null);

      // Setup Menu Popup Toolbar
      barService.AddBarControl(CommandBarControlType.Button, "GotoLine", "TextEditor", "CREditMenu", 2020, null);

      barService.AddBarControl(CommandBarControlType.Button, "MakeUpper", "TextEditor",
        "EditAdvancedMenu", 510, null);
      barService.AddBarControl(CommandBarControlType.Button, "MakeLower", "TextEditor",
        "EditAdvancedMenu", 520, null);
      barService.AddBarControl(CommandBarControlType.Button, "ViewSpaces", "TextEditor",
        "EditAdvancedMenu", 530, null);
      barService.AddBarControl(CommandBarControlType.Button, "WordWrap", "TextEditor",
        "EditAdvancedMenu", 540, null);
      barService.AddBarControl(CommandBarControlType.Button, "ShowLineNumbers", "TextEditor",
        "EditAdvancedMenu", 550, null);
      barService.AddBarControl(CommandBarControlType.Button, "IncSearch", "Standard",
        "EditAdvancedMenu", 560, null);
      barService.AddBarControl(CommandBarControlType.Button, "IncreaseIndent", "TextEditor",
        "EditAdvancedMenu", 570, null);
      barService.AddBarControl(CommandBarControlType.Button, "DecreaseIndent", "TextEditor",
        "EditAdvancedMenu", 580, null);

      barService.AddBarControl(CommandBarControlType.Button, "ToggleBookmark", "TextEditor",
        "EditBookmarksMenu", 510, null);
      barService.AddBarControl(CommandBarControlType.Button, "PrevBookmark", "TextEditor",
        "EditBookmarksMenu", 520, null);
      barService.AddBarControl(CommandBarControlType.Button, "NextBookmark", "TextEditor",
        "EditBookmarksMenu", 530, null);
      barService.AddBarControl(CommandBarControlType.Button, "ClearBookmarks", "TextEditor",
        "EditBookmarksMenu", 540, null);

      barService.AddBarControl(CommandBarControlType.Button, "ToggleExpansion", "TextEditor",
        "EditOutliningMenu", 510, null);
      barService.AddBarControl(CommandBarControlType.Button, "ToggleAllOutlining", "TextEditor",
        "EditOutliningMenu", 520, null);
      barService.AddBarControl(CommandBarControlType.Button, "StopOutlining", "TextEditor",
        "EditOutliningMenu", 530, null);
      barService.AddBarControl(CommandBarControlType.Button, "StartOutlining", "TextEditor",
        "EditOutliningMenu", 540, null);

      // Setup Code Editor command bar
      barService.AddCommandBar(CommandBarType.Popup, "PopupCodeEditor", null, null, -1, false, null, null, Constants.CodeEditorMenuId);
      // Unlike PopupTextEditor, PopupCodeEditor and PopupSyntaxEditor are created with an extra
      // menu id from Constants. The code popup adds SyncDocOutline, and the syntax popup instead
      // gets bookmark and outlining submenus.
      barService.AddBarControl(CommandBarControlType.Button, "Cut", "Standard", "PopupCodeEditor", 3010, null);
      barService.AddBarControl(CommandBarControlType.Button, "Copy", "Standard", "PopupCodeEditor", 3020, null);
      barService.AddBarControl(CommandBarControlType.Button, "Paste", "Standard", "PopupCodeEditor", 3030, null);
      barService.AddBarControl(CommandBarControlType.Button, "SyncDocOutline", "Standard", "PopupCodeEditor", 3510, null);

      // Setup Syntax Editor command bar
      barService.AddCommandBar(CommandBarType.Popup, "PopupSyntaxEditor", null, null, -1, false, null, null, Constants.SyntaxEditorMenuId);
      barService.AddBarControl(CommandBarControlType.Button, "Cut", "Standard", "PopupSyntaxEditor", 1010, null);
      barService.AddBarControl(CommandBarControlType.Button, "Copy", "Standard", "PopupSyntaxEditor", 1020, null);
      barService.AddBarControl(CommandBarControlType.Button, "Paste", "Standard", "PopupSyntaxEditor", 1030, null);

      // These submenus repeat the Edit menu's outlining and bookmark items inside
      // PopupSyntaxEditor, so each set of four commands is added again under the new bar names.
      barService.AddCommandBar(CommandBarType.Menu, "SubEditOutliningMenu", TextEditorSR.EditOutliningBar_DisplayName, "PopupSyntaxEditor", 2010, true, "MenuEditOutlining", "TextEditor");
      barService.AddCommandBar(CommandBarType.Menu, "SubEditBookmarksMenu", TextEditorSR.EditBookmarksBar_DisplayName, "PopupSyntaxEditor", 2110, true, "MenuEditBookmarks", "TextEditor");

      barService.AddBarControl(CommandBarControlType.Button, "ToggleBookmark", "TextEditor",
        "SubEditBookmarksMenu", 510, null);
      barService.AddBarControl(CommandBarControlType.Button, "PrevBookmark", "TextEditor",
        "SubEditBookmarksMenu", 520, null);
      barService.AddBarControl(CommandBarControlType.Button, "NextBookmark", "TextEditor",
        "SubEditBookmarksMenu", 530, null);
      barService.AddBarControl(CommandBarControlType.Button, "ClearBookmarks", "TextEditor",
        "SubEditBookmarksMenu", 540, null);

      barService.AddBarControl(CommandBarControlType.Button, "ToggleExpansion", "TextEditor",
        "SubEditOutliningMenu", 510, null);
      barService.AddBarControl(CommandBarControlType.Button, "ToggleAllOutlining", "TextEditor",
        "SubEditOutliningMenu", 520, null);
      barService.AddBarControl(CommandBarControlType.Button, "StopOutlining", "TextEditor",
        "SubEditOutliningMenu", 530, null);
      barService.AddBarControl(CommandBarControlType.Button, "StartOutlining", "TextEditor",
        "SubEditOutliningMenu", 540, null);
    }
  }

  internal class NativeObjectCollection : CollectionBase
  {
    /// <summary>
    /// The marker whose type Add reads on every call and whose TextSpan both handlers overwrite.
    /// </summary>
    TextMarker marker;

    public NativeObjectCollection(TextMarker marker)
    {
      this.marker = marker;
    }

    /// <summary>
    /// Read-only, so items enter only through Add, which is where each one gets its event handler.
    /// </summary>
    public object this[int index]
    {
      get { return List[index]; }
    }

    public int Add(object value)
    {
      // Other marker types are stored with no subscription, so their range changes never reach the
      // marker. A value that is not of the type the marker type expects makes the cast throw
      // before the item is stored.
      switch (marker.QWhaleMarkerType)
      {
        case QWhaleMarkerType.Bookmark:
          ((QWhale.Editor.TextSource.BookMark)value).RangeChanged += 
            new QWhale.Editor.TextSource.BookMark.BookMarkChangedEventHandler(SynchronizeBookmarks);
          break;

        case QWhaleMarkerType.LineStyle:
          ((QWhale.Editor.TextSource.LineStyle)value).RangeChanged += 
            new QWhale.Editor.TextSource.BookMark.BookMarkChangedEventHandler(SynchronizeLineStyles);
          break;
      }
      return List.Add(value);
    }

    /// <summary>
    /// The handler to detach is chosen by the value's runtime type, not the marker type. A
    /// LineStyle detaches SynchronizeLineStyles; anything else is cast to BookMark, which throws
    /// InvalidCastException for other types. Removing through a new delegate works because
    /// delegates compare equal by target and method.
    /// </summary>
    public void Remove(object value)
    {
      QWhale.Editor.TextSource.LineStyle lineStyle = value as QWhale.Editor.TextSource.LineStyle;
      if (lineStyle != null)
        lineStyle.RangeChanged -= 
          new QWhale.Editor.TextSource.BookMark.BookMarkChangedEventHandler(SynchronizeLineStyles);
      else
        ((QWhale.Editor.TextSource.BookMark)value).RangeChanged -= 
          new QWhale.Editor.TextSource.BookMark.BookMarkChangedEventHandler(SynchronizeBookmarks);
      List.Remove(value);
    }

    /// <summary>
    /// Compares by reference with ==, so an item matches only if it is the same instance, whatever
    /// Equals it overrides. An empty list returns false.
    /// </summary>
    public bool Contains(object someObject)
    {
      for (int i = 0; i < List.Count; i++)
        if (List[i] == someObject)
          return true;
      return false;
    }

    /// <summary>
    /// With items A, B and C the span runs from A's start to C's end. If A moves to start (2,5),
    /// only the start becomes (2,5). If A is cleared, the start becomes B's start, and if C is
    /// cleared, the end becomes B's end. A change to B rebuilds the same span, and a cleared B is
    /// removed with the span untouched. With one item the span is simply that item's range, even a
    /// cleared one.
    /// </summary>
    private void SynchronizeLineStyles(QWhale.Editor.TextSource.BookMark bookMark)
    {
      bool bookMarkCleared = IsLineStyleRemoved(bookMark);

      if (List.Count > 1)
      {
        Point start = marker.TextSpan.Start;
        Point end = marker.TextSpan.End;

        // With several items, only the first sets the start and only the last sets the end; the
        // other end keeps its value. A change to a middle item leaves the span as it is.
        int index = List.IndexOf(bookMark);
        if (index == 0)
        {
          start = bookMark.Range.StartPoint;
          if (bookMarkCleared)
            start = ((QWhale.Editor.TextSource.BookMark)List[1]).Range.StartPoint;
        }
        else if (index == List.Count - 1)
        {
          end = bookMark.Range.EndPoint;
          if (bookMarkCleared)
            end = ((QWhale.Editor.TextSource.BookMark)List[index - 1]).Range.EndPoint;
        }
        marker.TextSpan = new TextSpan(start, end);
      }
      else
        marker.TextSpan = new TextSpan(bookMark.Range.StartPoint, bookMark.Range.EndPoint);

      // Removal comes after the span is rebuilt because the neighbour lookups above need the
      // cleared item still in the list at its index.
      if (bookMarkCleared)
        this.Remove(bookMark);
    }

    /// <summary>
    /// Unlike the line style handler, any bookmark change replaces the whole span with that
    /// bookmark's range, however many items the list holds. A cleared bookmark is then removed,
    /// which also detaches this handler.
    /// </summary>
    private void SynchronizeBookmarks(QWhale.Editor.TextSource.BookMark bookMark)
    {
      marker.TextSpan = new TextSpan(bookMark.Range.StartPoint, bookMark.Range.EndPoint);

      if (IsBookMarkRemoved(bookMark))
        this.Remove(bookMark);
    }
    
    /// <summary>
    /// A line style counts as cleared only when its start X and end Y are both -1 and the range
    /// reports itself empty. Any other range counts as live.
    /// </summary>
    private bool IsLineStyleRemoved(QWhale.Editor.TextSource.BookMark lineStyle)
    {
      QWhale.Common.IRange range = lineStyle.Range;
      if (range.StartPoint.X == -1 && range.EndPoint.Y == -1)
        return range.IsEmpty;
      return false;
    }

    /// <summary>
    /// A bookmark counts as removed only when Pos and Line are both -1; either one alone is not
    /// enough.
    /// </summary>
    private bool IsBookMarkRemoved(QWhale.Editor.TextSource.BookMark bookmark)
    {
      return (bookmark.Pos == -1) && (bookmark.Line == -1);
    }
  }
}
