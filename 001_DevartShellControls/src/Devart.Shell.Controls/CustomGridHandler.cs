using DevExpress.XtraGrid.Views.Grid.Handler;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// The mouse and key handler of a CustomGridView.
	/// </summary>
	public class CustomGridHandler : GridHandler
	{
		public CustomGridHandler(CustomGridView view)
			: base(view)
		{
		}

		public new CustomGridView View
		{
			get { return (CustomGridView)base.View; }
		}
	}
}
