using System;

namespace Devart.EntityDeveloper.Vs
{
	/// <summary>
	/// The package's command set and the command UI contexts of its tool windows and documents.
	/// </summary>
	internal static class Guids
	{
		/// <summary>
		/// The command set of the package's commands and tool window toolbars.
		/// </summary>
		public static readonly Guid guidEd_VsCmdSet = new Guid("d4db82f8-c33c-4186-8f9b-91fd582d7ea4");

		// Each tool window's frame takes its own class GUID as its command UI GUID.
		public static readonly Guid ModelExplorer = new Guid("1AE700D5-5141-45fa-9782-A37E7A653D06");
		public static readonly Guid DatabaseExplorer = new Guid("4E5CF7E6-7F4B-49e2-8289-1A93380F6B36");
		public static readonly Guid DiagramOverview = new Guid("D435D75B-53D4-43e3-8935-611CC217D606");

		/// <summary>
		/// The command UI context of the designer's documents.
		/// </summary>
		public static readonly Guid EdDocumentUI = new Guid("ed9278a3-858b-4058-b104-d11971dd2330");
		/// <summary>
		/// The command UI context of the other documents.
		/// </summary>
		public static readonly Guid OtherDocUI = new Guid("f71e2cac-1ab1-433b-be28-25f3aea73439");
	}
}
