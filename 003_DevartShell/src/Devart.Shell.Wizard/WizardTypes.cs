using System;

namespace Devart.Shell.Wizard
{
	#region IWizard
	/// <summary>
	/// What a wizard page sees of its wizard: the named properties the pages share and the
	/// enabled state of the navigation buttons.
	/// </summary>
	public interface IWizard : IPropertyProvider
	{
		void SetButtonsState(WizardButtons buttons, bool enabled);
	}
	#endregion

	#region WizardButtons
	[Flags]
	public enum WizardButtons
	{
		None = 0,
		Back = 1,
		Next = 2,
		Finish = 4
	}
	#endregion

	#region UISequenceSteps
	/// <summary>
	/// Where a page stands in the wizard's run: before the operation (Started) or after it
	/// (Completed, where only Close is left).
	/// </summary>
	public enum UISequenceSteps
	{
		None,
		Started,
		Completed
	}
	#endregion

	#region ActionType
	/// <summary>
	/// What the settings wizard does with the user's settings.
	/// </summary>
	public enum ActionType
	{
		Export,
		Import,
		Reset
	}
	#endregion

	#region DialogType
	public enum DialogType
	{
		OpenDialog,
		SaveDialog
	}
	#endregion

	#region StringEventArgs
	public class StringEventArgs : EventArgs
	{
		private readonly string value;

		public StringEventArgs(string value)
		{
			this.value = value;
		}

		public string Value
		{
			get { return value; }
		}
	}
	#endregion
}
