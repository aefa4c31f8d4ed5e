// Stand-in for the namespaces DevExpress.XtraBars.Docking, DevExpress.XtraBars.Ribbon and DevExpress.XtraTabbedMdi
// (outside library not available): the project names them in using directives but calls none of their types.
namespace DevExpress.XtraBars.Docking
{
	internal static class NamespaceDoc
	{
	}
}

namespace DevExpress.XtraBars.Ribbon
{
	internal static class NamespaceDoc
	{
	}
}

namespace DevExpress.XtraTabbedMdi
{
	internal static class NamespaceDoc
	{
	}
}
