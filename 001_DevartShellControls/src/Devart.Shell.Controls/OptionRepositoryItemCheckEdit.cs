using DevExpress.XtraEditors.Repository;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// The check box settings of the options grid's value column. Master is the grid the settings
	/// belong to; it says which option rows are enabled.
	/// </summary>
	public class OptionRepositoryItemCheckEdit : RepositoryItemCheckEdit
	{
		private OptionsEditGrid master;

		public OptionsEditGrid Master
		{
			get { return master; }
			set { master = value; }
		}

		/// <summary>
		/// False for the row of a disabled option; true when there is no master.
		/// </summary>
		public bool IsRowEnabled(int rowHandle)
		{
			return master == null || master.IsEnabled(rowHandle);
		}

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			OptionRepositoryItemCheckEdit source = item as OptionRepositoryItemCheckEdit;
			if (source != null)
				master = source.master;
		}
	}
}
