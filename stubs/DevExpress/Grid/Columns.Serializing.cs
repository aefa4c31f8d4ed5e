// Stand-in for the DevExpress.XtraGrid.Columns.Serializing namespace (outside library not available): the project
// imports it but calls nothing in it, so it only has to exist.
namespace DevExpress.XtraGrid.Columns.Serializing
{
	internal static class ColumnSerializing
	{
	}
}
