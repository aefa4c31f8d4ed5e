// Namespaces of the program's own code that the Studio window files name in their usings
// (StudioWindowService, StudioToolWindow, StudioWindow). What those files use from them is in
// other namespaces, so here they are declared by name only.
namespace Devart.XEditors { }
namespace Devart.XGrid { }
namespace Devart.XData { }
namespace Devart.Shell.Interfaces.ED { }
namespace Devart.Shell.Components { }
namespace Devart.Common.Localization { }
