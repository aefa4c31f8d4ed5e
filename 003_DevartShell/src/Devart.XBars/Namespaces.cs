// The namespaces Devart.XBars and Devart.XBars.Native: StudioWindowService names them in using
// directives but calls none of their types (the Studio's command bars are in Devart.Shell.Studio).
namespace Devart.XBars
{
	internal static class NamespaceDoc
	{
	}
}

namespace Devart.XBars.Native
{
	internal static class NamespaceDoc
	{
	}
}
