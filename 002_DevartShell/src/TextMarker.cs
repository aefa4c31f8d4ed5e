/*
 * Represents editor markers such as bookmarks, error wave lines and line styles over a text span,
 * and keeps them grouped by their top line. Each TextMarker fixes its QWhale display kind from its
 * TextMarkerType when it is built, and derives a priority from the current type.
 * TextMarkerCollection stores one list of markers per top line, with the lists sorted by line so a
 * binary search can find them. Assigning a marker's TextSpan first moves it to the list for its
 * new top line and then raises TextSpanChanged. The collection handles that event by dropping
 * markers whose span was reset to (-1,-1) and empty, and raising TextMarkerChanged for every other
 * marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QWhale.Editor.TextSource;
using QWhale.Common;

namespace Devart.Shell
{
  #region TextMarker
  
  internal class TextMarker : ITextMarker
  {
    private CustomSyntaxEdit textEditor;
    private TextMarkerType markerType;
    private QWhaleMarkerType qwhaleMarkerType;
    private TextSpan textSpan;
    private string toolTip;
    /// <summary>
    /// Editor-side objects, such as LineStyle instances, that draw this marker; the MarkerType
    /// setter uses this collection to find which source line styles belong to the marker.
    /// </summary>
    private NativeObjectCollection nativeObjects;
    /// <summary>
    /// Cleared by TextMarkerCollection.Remove so that removing the same marker a second time
    /// returns early.
    /// </summary>
    private bool isValid;

    public TextMarker(CustomSyntaxEdit textEditor, TextMarkerType markerType, TextSpan textSpan)
    {
      this.textEditor = textEditor;
      this.markerType = markerType;
      this.textSpan = textSpan;
      this.isValid = true;
      this.nativeObjects = new NativeObjectCollection(this);

      switch (markerType)
      {
        case TextMarkerType.Bookmark:
          qwhaleMarkerType = QWhaleMarkerType.Bookmark;
          break;
        case TextMarkerType.SmartError:
        case TextMarkerType.SyntaxError:
        case TextMarkerType.Warning:
        case TextMarkerType.CompilerError:
          qwhaleMarkerType = QWhaleMarkerType.WaveLine;
          break;
        default:
          qwhaleMarkerType = QWhaleMarkerType.LineStyle;
          break;
      }
    }

    public bool IsValid
    {
      get { return isValid; }
      set { isValid = value; }
    }
    
    public TextMarkerType MarkerType
    {
      get { return markerType; }
      set
      {
        // Only markers drawn as line styles can be retyped; bookmarks and wave lines throw
        // instead.
        if (markerType != value)
        {
          if (qwhaleMarkerType == QWhaleMarkerType.LineStyle)
          {
            // The field is assigned before the new LineStyle objects are built so that Priority
            // below already returns the value for the new type.
            this.markerType = value;
            LineStyle marker = null;
            ITextSource source = textEditor.Source;
            // BeginUpdate and the EndUpdate in finally batch the replacements into a single
            // update, even if a replacement throws.
            source.BeginUpdate(UpdateReason.Navigate);
            try
            {
              for (int i = 0; i < source.LineStyles.Count; i++)
              {
                marker = source.LineStyles[i] as LineStyle;
                // Each source line style owned by this marker is swapped in place at the same
                // index. The replacement uses the editor line style whose name equals the new enum
                // name, and the marker's current span.
                if (this.nativeObjects.Contains(marker))
                {
                  this.nativeObjects.Remove(marker);
                  marker = new LineStyle(textEditor.LineStyles.IndexOfName(value.ToString()),
                    this.Priority, new Range(this.TextSpan.Start, this.TextSpan.End));
                  this.nativeObjects.Add(marker);
                  source.LineStyles[i] = marker;
                  // Sets the bookmark-changed flag and reports the affected lines so the replaced
                  // style gets repainted.
                  source.State |= NotifyState.BookMarkChanged;
                  source.LinesChanged(marker.Pos, marker.Line);
                }
              }
            }
            finally
            {
              source.EndUpdate();
            }
          }
          else throw new InvalidOperationException("Cannot change this marker type.");
        }
      }
    }
    
    internal QWhaleMarkerType QWhaleMarkerType
    {
      get { return qwhaleMarkerType; }
    }

    public NativeObjectCollection NativeObjects
    {
      get { return nativeObjects; }
    }

    /// <summary>
    /// Fixed numeric rank per type. For example, Error gives 90, Bookmark 80 and
    /// DelayedExecutedCode 20; any type not listed gets 100, which is above every listed value.
    /// </summary>
    public int Priority
    {
      get
      {
        switch (markerType)
        {
          case TextMarkerType.Error:
            return 90;
          case TextMarkerType.Bookmark:
            return 80;
          case TextMarkerType.CompilerError:
            return 70;
          case TextMarkerType.SmartError:
            return 60;
          case TextMarkerType.Warning:
            return 50;
          case TextMarkerType.TodoItem:
          case TextMarkerType.MatchedBrace:
          case TextMarkerType.UnmatchedBrace:
            return 40;
          case TextMarkerType.ExecutedCode:
            return 30;
          case TextMarkerType.DelayedExecutedCode:
            return 20;
          default:
            return 100;
        }
      }
    }
    
    public TextSpan TextSpan
    {
      get { return this.textSpan; }
      // UpdateMarker looks up the marker's current bucket using the old textSpan.Top, so it must
      // run before the field is overwritten. The event is raised last, so handlers see the new
      // span.
      set
      {
        ((TextMarkerCollection)textEditor.ParentEditor.Markers).UpdateMarker(this, value.Top);
        this.textSpan = value;
        this.OnTextSpanChanged();
      }
    }

    public string ToolTip
    {
      get { return toolTip; }
      set { toolTip = value; }
    }
    
    public void Delete()
    {
      // Removal is left to the editor, which receives this marker.
      textEditor.RemoveMarker(this);
    }

    private void OnTextSpanChanged()
    {
      if (TextSpanChanged != null)
        TextSpanChanged(this);
    }

    public event TextMarkerPositionChangedEventHandler TextSpanChanged;
    public delegate void TextMarkerPositionChangedEventHandler(TextMarker textMarker);
  }
  
  #endregion

  #region TextMarkerCollection

  /// <summary>
  /// Each list item is an IList&lt;ITextMarker&gt; holding every marker that shares one top line.
  /// The items stay in ascending line order, which is required by the BinarySearch calls.
  /// </summary>
  internal class TextMarkerCollection : CollectionBase, ITextMarkerCollection
  {
    public event EventHandler<TextMarkerEventArgs> TextMarkerAdded;
    public event EventHandler<TextMarkerEventArgs> TextMarkerAdding;
    public event EventHandler<TextMarkerEventArgs> TextMarkerChanged;
    public event EventHandler<TextMarkerEventArgs> TextMarkerDeleted;

    private CollectionItemsComparer searchComparer;
    private TextEditor.TextEditor textEditor;

    private class CollectionItemsComparer : IComparer
    {
      public int Compare(object x, object y)
      {
        // x is a bucket and y is a line number. A bucket's line is read from its first marker, so
        // buckets must never be empty; InternalDeleteMarker removes a bucket once it empties.
        TextMarker tm = (TextMarker)((IList)x)[0];
        int lineNumber = (int)y;

        return tm.TextSpan.Top - lineNumber;
      }
    }

    public TextMarkerCollection(TextEditor.TextEditor textEditor)
    {
      this.textEditor = textEditor;
      searchComparer = new CollectionItemsComparer();
    }

    public IList<ITextMarker> GetMarkers(int line)
    {
      // Returns the shared bucket list itself, or null when no marker starts on that line.
      int index = InnerList.BinarySearch(line, searchComparer);
      if (index < 0) return null;

      return List[index] as IList<ITextMarker>;
    }

    public IList<ITextMarker> this[int index]
    {
      // The index counts buckets in line order and is not a line number.
      get { return List[index] as IList<ITextMarker>; }
    }

    internal void Add(TextMarker textMarker)
    {
      InternalAddMarker(textMarker, textMarker.TextSpan.Top);
    }

    internal void Remove(TextMarker textMarker)
    {
      // The IsValid check and reset make a second call for the same marker a no-op.
      if (!textMarker.IsValid)
        return;

      textMarker.IsValid = false;
      InternalDeleteMarker(textMarker);
    }

    internal void UpdateMarker(TextMarker textMarker, int newLineNumber)
    {
      // Does nothing when the top line is unchanged, or when the marker is not found in the bucket
      // for its current line.
      if (textMarker.TextSpan.Top == newLineNumber)
        return;
      IList<ITextMarker> markers = GetMarkers(textMarker.TextSpan.Top);
      if (markers != null && markers.Contains(textMarker))
      {
        InternalDeleteMarker(textMarker);
        InternalAddMarker(textMarker, newLineNumber);
      }
    }
    
    public ITextMarker Add(TextMarkerType markerType, TextSpan textSpan)
    {
      TextMarker textMarker = new TextMarker(textEditor.SyntaxEdit, markerType, textSpan);
      TextMarkerEventArgs args = new TextMarkerEventArgs(textMarker);
      if (!OnTextMarkerAdding(args) || args.Cancel)
        return null;
      textEditor.SyntaxEdit.CreateMarker(textMarker);
      return textMarker;
    }

    internal void OnTextMarkerAdded(TextMarkerEventArgs e)
    {
      if (TextMarkerAdded != null)
        TextMarkerAdded(textEditor, e);
    }
    
    internal bool OnTextMarkerAdding(TextMarkerEventArgs e)
    {
      if (TextMarkerAdding == null)
        return e.TextMarker.MarkerType != TextMarkerType.TodoItem;
      TextMarkerAdding(textEditor, e);
      return true;
    }

    internal void OnTextMarkerChanged(TextMarkerEventArgs e)
    {
      if (TextMarkerChanged != null)
        TextMarkerChanged(textEditor, e);
    }
    
    internal void OnTextMarkerDeleted(TextMarkerEventArgs e)
    {
      if (TextMarkerDeleted != null)
        TextMarkerDeleted(textEditor, e);
    }

    private void InternalAddMarker(TextMarker textMarker, int line)
    {
      int mainIndex = InnerList.BinarySearch(line, searchComparer);
      if (mainIndex >= 0)
      {
        ((IList<ITextMarker>)List[mainIndex]).Add(textMarker);
      }
      else if (mainIndex < 0)
      {
        // A negative BinarySearch result is the bitwise complement of the insertion point. For
        // example, -3 becomes 3 - 1 = 2, so the new bucket goes at index 2, which keeps the
        // buckets sorted.
        mainIndex = mainIndex * -1 - 1;

        IList<ITextMarker> markers = new List<ITextMarker>();
        markers.Add(textMarker);
        if (mainIndex >= List.Count)
          List.Add(markers);
        else
          List.Insert(mainIndex, markers);
      }
      // Paired with the unsubscribe in InternalDeleteMarker, so UpdateMarker's delete-then-add
      // keeps exactly one subscription per stored marker.
      textMarker.TextSpanChanged += new TextMarker.TextMarkerPositionChangedEventHandler(textMarker_TextSpanChanged);
    }

    private void InternalDeleteMarker(TextMarker textMarker)
    {
      IList<ITextMarker> markers = GetMarkers(textMarker.TextSpan.Top);
      if (markers == null || !markers.Remove(textMarker))
        return;
      // Removes the empty bucket so the comparer never reads element 0 of an empty list.
      if (markers.Count == 0)
        List.Remove(markers);
      textMarker.TextSpanChanged -= new TextMarker.TextMarkerPositionChangedEventHandler(textMarker_TextSpanChanged);
    }

    private void textMarker_TextSpanChanged(TextMarker textMarker)
    {
      TextSpan textSpan = textMarker.TextSpan;
      // A span reset to Start (-1,-1) and empty means the marker's text is gone. In that case the
      // marker is removed and reported as deleted instead of changed.
      if (textSpan.Start.X == -1 && textSpan.Start.Y == -1 && textSpan.IsEmpty)
      {
        this.Remove(textMarker);
        this.OnTextMarkerDeleted(new TextMarkerEventArgs(textMarker));
      }
      else
      {
        this.OnTextMarkerChanged(new TextMarkerEventArgs(textMarker));
      }
    }
  }
  #endregion
}
