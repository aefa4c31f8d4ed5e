// Stand-in for DevExpress.Utils.IDXMenuManager (outside library not available): the menu manager a grid hands to the dialogs it opens.
namespace DevExpress.Utils
{
	public interface IDXMenuManager
	{
	}
}
