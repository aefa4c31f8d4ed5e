/*
 * Receives change notifications from a text source and keeps the owning editor in step with them.
 * After edits it moves wave-line error markers back onto the lines they belong to. On caret moves
 * it closes any hint that is flagged to close on mouse leave. For position-change events it
 * forwards the text change to the parent editor and updates the edit's TextChangedReason. It also
 * shifts stored search-result spans and any open code-completion window by the event's DeltaX and
 * DeltaY. Once disposed, or when the edit has no parent editor, notifications are ignored.
 */
using System;
using System.Drawing;
using System.Collections;
using QWhale.Common;
using QWhale.Editor.TextSource;
using QWhale.Syntax;
using QWhale.Languages;
using QWhale.Languages.Options;
using QWhale.Editor;
using QWhale.Editor.CodeCompletion;
using QWhale.Syntax.CodeCompletion;
using System.Collections.Generic;
using Devart.Shell.Utils;

namespace Devart.Shell
{
  /// <summary>
  /// The class keeps the synchronization between ITextSource and ICustomTextEditor
  /// </summary>
  internal class TextSourceNotifier: INotifier, IDisposable
  {
    private bool disposed;
    private CustomSyntaxEdit edit;
    /// <summary>
    /// Search hits supplied through SetResults; UpdateRange edits their spans in place.
    /// </summary>
    private IList<ISearchResult> results;

    public void SetResults(IList<ISearchResult> value)
    {
      results = value;
    }

    public TextSourceNotifier(CustomSyntaxEdit syntaxEdit)
    {
      edit = syntaxEdit;
    }

    ///<summary>
    /// Method notifying about the ITextSource modification.
    ///</summary>
    ///<param name="sender">
    /// The ITextSource object that is notifying. This should never be a 
    /// null reference for any managed .NET code.
    /// </param>
    ///<param name="e">
    /// An EventArgs that contains the event data.
    ///</param>
    public void Notification(object sender, EventArgs e)
    {
      if (disposed || edit.ParentEditor == null) return;
      TextSource source = (TextSource)sender;

      //Synchronize wave lines
      if ((source.State & NotifyState.Edit) != 0)
        this.SynchronizeWaveLines();

      if ((source.State & NotifyState.PositionChanged) != 0)
        ProcessCaretMoved(source);

      PositionChangedEventArgs pe = e as PositionChangedEventArgs;
      if (pe != null)
      {
        ((TextEditor.TextEditor)this.edit.ParentEditor).OnTextChanged(this.edit.ParentEditor, pe);
        
        // An insert adds the Edit flag to whatever reason is already set, while deletions and
        // UnBreak replace the whole value with Reload.
        if (pe.Reason == UpdateReason.Insert)
          edit.TextChangedReason |= TextChangedReason.Edit;
        else if (pe.Reason == UpdateReason.Delete ||
          pe.Reason == UpdateReason.DeleteBlock || pe.Reason == UpdateReason.UnBreak)
          edit.TextChangedReason = TextChangedReason.Reload;

        if (this.results != null && this.results.Count > 0)
          UpdateSearchResults(source, pe);

        ISyntaxEdit syntaxEditor = source.ActiveEdit;
        if (syntaxEditor.CodeCompletionBox.Visible)
          UpdateCodeCompletion(syntaxEditor.CodeCompletionBox, pe);
        if (syntaxEditor.CodeCompletionHint.Visible &&
          syntaxEditor.CodeCompletionHint.Provider is IParameterInfo)
          UpdateCodeCompletion(syntaxEditor.CodeCompletionHint, pe);
      }
    }
    
    /// <summary>
    /// Closes the hint only when it is visible and was opened with CloseOnMouseLeave.
    /// </summary>
    static private void ProcessCaretMoved(TextSource source)
    {
      ISyntaxEdit edit = source.ActiveEdit;
      
      if (edit.CodeCompletionHint.Visible &&
        (edit.CodeCompletionHint.CompletionFlags & CodeCompletionFlags.CloseOnMouseLeave) != 0)
          edit.CodeCompletionHint.Close(false);
    }

    static private void UpdateCodeCompletion(ICodeCompletionWindow completionWindow, 
      PositionChangedEventArgs e)
    {
      // A block insert closes a completion list outright rather than shifting it.
      if (e.Reason == UpdateReason.InsertBlock && completionWindow is ICodeCompletionBox)
      {
        completionWindow.Close(false);
        return;
      }
      
      // Other and Navigate never move a window. Break and UnBreak move only a parameter hint and
      // leave a completion list where it is.
      if (e.Reason == UpdateReason.Other || e.Reason == UpdateReason.Navigate ||
        (e.Reason == UpdateReason.Break || e.Reason == UpdateReason.UnBreak) &&
          !(completionWindow is ICodeCompletionHint))
        return;
      
      // EndPos is shifted by DeltaX horizontally and by DeltaY vertically, then the hint is
      // repainted.
      Point pos = completionWindow.EndPos;
      if (pos.Y == completionWindow.EndPos.Y)
        pos.X += e.DeltaX;
      pos.Y += e.DeltaY;
      completionWindow.EndPos = pos;

      ((completionWindow.OwnerControl as ISyntaxEdit).CodeCompletionHint as System.Windows.Forms.Control).Refresh();
    }

    #region Updating of the SearchResult
    
    /// <summary>
    /// Shifts a point vertically by dy, and horizontally by dx only when the point lies on the
    /// caret's row. For example, pt (5,2) with caret (3,2), dx 4, dy 1 gives (9,3); the same pt
    /// with caret on row 0 gives (5,3).
    /// </summary>
    private static Point Move(Point pt, int dx, int dy, Point caret)
    {
      bool sameRow = (caret.Y == pt.Y);
      pt.Offset(sameRow ? dx : 0, dy);
      return pt;
    }
    
    /// <summary>
    /// Calculate the new coordinates of the highlighting sign of the found 
    /// text if the text is modified.
    /// </summary>
    private static void UpdateRange(SearchResult result, Point caret, int dx, int dy, UpdateReason reason)
    {
      // For insertions, a positive intersect result with the caret leaves the span unchanged. A
      // negative result moves both ends, and zero moves only the end.
      if (reason == UpdateReason.Break || reason == UpdateReason.Insert ||
        reason == UpdateReason.InsertBlock)
      {
        //new highlight representator
        int before = result.TextSpan.GetIntersect(caret);
        if (before > 0) return; //inside representator
        if (before < 0)
          result.TextSpan.Start = Move(result.TextSpan.Start, dx, dy, caret);
        result.TextSpan.End = Move(result.TextSpan.End, dx, dy, caret);
        return;
      }
      
      //old highlight representator
      TextSpan oldR = new TextSpan(caret, Point.Subtract(caret,new Size(dx,dy)));
      int after = oldR.GetIntersect(result.TextSpan.End);
      // A result that ends exactly where the removed range starts keeps its span. A valid result
      // is flagged for recalculation only when its height is less than the removed range's height.
      if (after == 0 && oldR.Start == result.TextSpan.End)
      {
        if (result.State == SearchResultState.Valid)
          if (result.TextSpan.Size.Height < oldR.Size.Height)
            result.State = SearchResultState.NeedToCalcRectangle;
        return;
      }
      if (after < 0) return; //outside representator

      int before1 = oldR.GetIntersect(result.TextSpan.Start);
      // Moves the whole span by the deltas when the intersect result for its start is positive.
      if (before1 > 0)
      {
        result.TextSpan.Start = Move(result.TextSpan.Start, dx, dy, caret);
        result.TextSpan.End = Move(result.TextSpan.End, dx, dy, caret);
        return;
      }

      Point pt1 = result.TextSpan.Start;
      Point pt2 = result.TextSpan.End;
      // When the start's intersect result is negative, the span keeps its start and its end is
      // clipped: to the removed start if the end's result was zero, otherwise to the end moved by
      // the deltas.
      if (before1 < 0)
        pt2 = after == 0 ? oldR.Start : Move(result.TextSpan.End, dx, dy, caret);
      else
      {
        // Otherwise a result shorter than the removed range is flagged for recalculation. A valid
        // one collapses to an empty span at column 0 of its start row.
        result.State = result.TextSpan.Size.Height < oldR.Size.Height ?
          SearchResultState.NeedToCalcRectangle : SearchResultState.Valid;
        if (result.State == SearchResultState.Valid)
        {
          pt1.X = 0;
          pt2 = pt1;
        }
      }

      result.TextSpan.Start = pt1;
      result.TextSpan.End = pt2;
    }

    #endregion

    private void SynchronizeWaveLines()
    {
      // Does nothing while the source is inside BeginUpdate/EndUpdate.
      if (edit.Source.UpdateCount > 0) return;
      TextMarker textMarker;

      ITextMarkerCollection textMarkers = edit.ParentEditor.Markers;
      ITextStrings lines = edit.Source.Lines;
      int lineCount = lines.Count;
      int markerCount = textMarkers.Count;
      if (markerCount == 0) return;

      ArrayList markerPool = new ArrayList();
      Hashtable markerIndexes = new Hashtable();
      try
      {
        // Pool holds candidate markers; markerIndexes maps each marker's first native object,
        // which line items are later looked up by, to its pool slot or slots.
        PushMarkers(textMarkers, markerPool, markerIndexes);
        markerCount = markerPool.Count;

        // The outer loop stops early once as many matched lines have been handled as there are
        // pooled markers.
        for (int i = 0; i < lineCount && markerCount > 0; i++)
        {
          IStringItem stringItem = lines.GetItem(i);
          object obj = markerIndexes[stringItem];
          if (obj == null)
            continue;

          --markerCount;
          ArrayList indexes = obj as ArrayList;
          int count = indexes != null ? indexes.Count : 1;
          for (int j = 0; j < count; j++)
          {
            int index = indexes != null ? (int)indexes[j] : (int)obj;
            textMarker = (TextMarker)markerPool[index];
            TextSpan textSpan = textMarker.TextSpan;
            int strLen = stringItem.String.Length;
            // Skips a marker whose start column is past the line's end; for example, Left 10 on a
            // 10-character line is skipped. The marker stays in the pool and is deleted below.
            if (strLen < textSpan.Left + 1) continue;
            textSpan.Top = i;
            // Clips Right to the line length minus Left. For example, Left 4, Right 20 on a
            // 10-character line gives 6.
            textSpan.Right = Math.Min(textSpan.Right, strLen - textSpan.Left);
            // Assigning the span moves the marker to its new line bucket through the collection's
            // UpdateMarker.
            textMarker.TextSpan = textSpan;
            ((TextMarkerCollection)edit.ParentEditor.Markers).OnTextMarkerChanged(new TextMarkerEventArgs(textMarker));
            // A nulled slot marks the marker as placed, so the cleanup loop keeps it.
            markerPool[index] = null;
          }
          if (indexes != null) indexes.Clear();
        }

        // Markers still in the pool matched no line and are removed and reported as deleted.
        markerCount = markerPool.Count;
        for (int i = 0; i < markerCount; i++)
        {
          textMarker = markerPool[i] as TextMarker;
          if (textMarker != null)
          {
            ((TextMarkerCollection)textMarkers).Remove(textMarker);
            ((TextMarkerCollection)edit.ParentEditor.Markers).OnTextMarkerDeleted(new TextMarkerEventArgs(textMarker));
          }
        }
      }
      finally
      {
        markerPool.Clear();
        markerIndexes.Clear();
      }
    }
    
    /// <summary>
    /// Pools every wave-line marker except warnings that has at least one native object. The map
    /// value is a single pool index, or becomes an ArrayList once a second marker shares the key;
    /// for example, 0 becomes [0, 1].
    /// </summary>
    private void PushMarkers(ITextMarkerCollection markers, ArrayList markerPool, Hashtable markerIndexes)
    {
      int listIndex = 0;
      int lineCount = markers.Count;
      for (int i = 0; i < lineCount; i++)
      {
        foreach (TextMarker marker in markers[i])
        {
          if (marker.MarkerType != TextMarkerType.Warning && marker.QWhaleMarkerType == QWhaleMarkerType.WaveLine &&
            marker.NativeObjects != null && marker.NativeObjects.Count >= 1)
          {
            object key = marker.NativeObjects[0];
            object obj = markerIndexes[key];
            if (obj == null) markerIndexes.Add(key, listIndex);
            else
            {
              ArrayList list = obj as ArrayList;
              if (list == null)
              {
                list = new ArrayList();
                markerIndexes[key] = list;
                list.Add((int)obj);
              }
              list.Add(listIndex);
            }
            markerPool.Add(marker);
            listIndex++;
          }
        }
      }
    }

    private void UpdateSearchResults(TextSource source, PositionChangedEventArgs e)
    {
      // Caret moves and other non-edit updates never shift search results.
      if (e.Reason == UpdateReason.Other || e.Reason == UpdateReason.Navigate)
        return;

      Point caret = source.Position;

      foreach (SearchResult result in results)
        if (result.State != SearchResultState.NeedToCalcRectangle)
          UpdateRange(result, caret, e.DeltaX, e.DeltaY, e.Reason);
    }

    public void Dispose()
    {
      this.Dispose(true);
    }

    /// <summary>
    /// Drops the editor and result references and sets disposed, which makes Notification return
    /// immediately from then on.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) 
      {
        this.edit = null;
        this.results = null;
      }
      this.disposed = true;
    }
  }
}
