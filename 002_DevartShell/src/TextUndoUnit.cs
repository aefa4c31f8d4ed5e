/*
 * Wraps a text source's undo history as an OLE undo unit. When the unit's state is Undoing it
 * calls Redo repeatedly, and otherwise Undo, stopping once its UndoData entry has left the
 * corresponding list or the list is empty. Do returns 0 on success and a negative error code when
 * an exception is thrown.
 */
using Devart.Ole.UndoManager;
using QWhale.Editor.TextSource;
using System.Runtime.InteropServices;

namespace Devart.Shell
{
    [ComVisible(false)]
  public class TextUndoUnit : UndoUnitBase
  {
    private UndoData undoData;
    private UndoState unitState;
    private string name;
    private ITextSource textSource;

    public TextUndoUnit(UndoData undoData, string name, ITextSource textSource, UndoState undoState) : base()
    {
      this.undoData = undoData;
      this.name = name;
      this.textSource = textSource;
      unitState = undoState;
    }

    public override string Name
    {
      get { return name; }
    }
    
    public override int Do(IOleUndoManager undoManager)
    {
      try
      {
        DoActionInternal(undoManager);
        return 0;
      }
      catch
      {
        // Any exception from the replay is turned into this return code instead of propagating to
        // the undo manager.
        return unchecked((int)0x80004004);
      }
    }
    
    protected override void DoActionInternal(IOleUndoManager undoManager)
    {
      if (unitState == UndoState.Undoing)
        while (textSource.RedoList.Count > 0)
        {
          textSource.Redo();
          // Stops as soon as this unit's entry is no longer in the list, so later entries are not
          // replayed.
          if (textSource.RedoList.IndexOf(undoData) < 0) break;
        }
      else
        while (textSource.UndoList.Count > 0)
        {
          textSource.Undo();
          if (textSource.UndoList.IndexOf(undoData) < 0) break;
        }
    }
  }
}
