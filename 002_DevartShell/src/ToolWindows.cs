/*
 * Holds fixed Guid values, each parsed once when the type is first used, that identify window
 * types by the names given here, such as the output, error list and find results windows. Code
 * elsewhere can compare a window's type against these fields instead of repeating the literals.
 */
using System;

namespace Devart.Shell {
	/// <exclude/>
	internal static class ToolWindows {
		// Window Types
		public static readonly System.Guid StartPage = new System.Guid("{22FAD0BA-CC6D-49EE-9C0C-0A12BA977E93}");
		public static readonly System.Guid Output = new System.Guid("{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}");
		public static readonly System.Guid Outline = new System.Guid("{25F7E850-FFA1-11D0-B63F-00A0C922E851}");
		public static readonly System.Guid PropertyBrowser = new System.Guid("{EEFA5220-E298-11D0-8F78-00A0C9110057}");
		public static readonly System.Guid ErrorList = new System.Guid("{D78612C7-9962-4B83-95D9-268046DAD23A}");
		public static readonly System.Guid FindReplace = new System.Guid("{6B756468-B215-4468-8EEC-53A50F1E4FED}");
		public static readonly System.Guid FindResults = new System.Guid("{EE938E4B-A05F-41CE-AA85-35B9636AD8C5}");
	}
}
