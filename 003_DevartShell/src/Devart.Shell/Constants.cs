using System;
using System.IO;

namespace Devart.Shell
{
	/// <summary>
	/// Values the shell's parts share.
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// The characters a file name may not contain.
		/// </summary>
		public static readonly char[] InvalidCharacters = Path.GetInvalidFileNameChars();

		/// <summary>
		/// The menu ids of the code editor's and the syntax editor's context menus.
		/// </summary>
		public static readonly Guid CodeEditorMenuId = new Guid("D80480D0-A20B-427F-BF0A-A6E5E0007661");
		public static readonly Guid SyntaxEditorMenuId = new Guid("D6B39464-4C1F-492E-B390-489361EC8F8C");
	}
}
