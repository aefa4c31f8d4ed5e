namespace Devart.Shell.Controls
{
	/// <summary>
	/// A page of the options dialog: LoadToControls opens the page's option group for editing,
	/// ApplyChanges or DiscardChanges closes it.
	/// </summary>
	public class BaseOptionsControl : ScalableControl, IOptionPage
	{
		/// <summary>
		/// The option group the page edits.
		/// </summary>
		public virtual string OptionGroupId
		{
			get { return string.Empty; }
		}

		public virtual string HelpKeyword
		{
			get { return string.Empty; }
		}

		public virtual void LoadToControls()
		{
		}

		public virtual void ValidateControls()
		{
		}

		public virtual void ApplyChanges()
		{
		}

		public virtual void DiscardChanges()
		{
		}
	}
}
