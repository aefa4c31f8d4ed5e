using System;
using System.Runtime.InteropServices;

namespace Devart.Ole.UndoManager
{
	/// <summary>
	/// A unit of the OLE undo model. Methods return HRESULTs (NativeResult).
	/// </summary>
	[Guid("894AD3B0-EF97-11CE-9BC9-00AA00608E01")]
	public interface IOleUndoUnit
	{
		/// <summary>
		/// Undoes (or redoes) the unit; the manager receives the opposite unit.
		/// </summary>
		int Do(IOleUndoManager undoManager);
		int GetDescription(out string description);
	}

	[Guid("B3E7C340-EF97-11CE-9BC9-00AA00608E01")]
	public interface IEnumOleUndoUnits
	{
		/// <summary>
		/// Fetches up to count units; S_OK only when all of them were fetched.
		/// </summary>
		int Next(int count, IOleUndoUnit[] units, out int fetched);
		int Reset();
	}

	/// <summary>
	/// The undo and redo stacks of a document.
	/// </summary>
	[Guid("D001F200-EF97-11CE-9BC9-00AA00608E01")]
	public interface IOleUndoManager
	{
		int Add(IOleUndoUnit unit);
		/// <summary>
		/// Undoes units from the top down to and including unit; null undoes the top one.
		/// </summary>
		int UndoTo(IOleUndoUnit unit);
		int RedoTo(IOleUndoUnit unit);
		/// <summary>
		/// Enumerates the undo stack from the top.
		/// </summary>
		int EnumUndoable(out IEnumOleUndoUnits units);
		int EnumRedoable(out IEnumOleUndoUnits units);
		int GetLastUndoDescription(out string description);
		int GetLastRedoDescription(out string description);
	}
}
