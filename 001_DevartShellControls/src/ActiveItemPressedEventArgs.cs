/*
 * Carries the value the combo box held before its active item was pressed.
 */
using System;

namespace Devart.Shell.Controls
{
	public class ActiveItemPressedEventArgs : EventArgs
	{
		private object oldValue;

		public ActiveItemPressedEventArgs(object oldValue)
		{
			this.oldValue = oldValue;
		}

		public object OldValue
		{
			get { return oldValue; }
		}
	}
}
