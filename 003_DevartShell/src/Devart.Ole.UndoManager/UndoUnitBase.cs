using System;
using System.Runtime.InteropServices;

namespace Devart.Ole.UndoManager
{
	/// <summary>
	/// An OLE undo unit: Do replays the unit through DoActionInternal and returns S_OK.
	/// </summary>
	[ComVisible(false)]
	public abstract class UndoUnitBase : IOleUndoUnit
	{
		protected UndoUnitBase()
		{
		}

		public abstract string Name { get; }

		public virtual int Do(IOleUndoManager undoManager)
		{
			DoActionInternal(undoManager);
			return 0;
		}

		public virtual int GetDescription(out string description)
		{
			description = Name;
			return 0;
		}

		protected abstract void DoActionInternal(IOleUndoManager undoManager);
	}
}
