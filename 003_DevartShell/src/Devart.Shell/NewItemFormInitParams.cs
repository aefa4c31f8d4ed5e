using System.Drawing;

namespace Devart.Shell
{
	/// <summary>
	/// What the New Item dialog shows and where the new item goes. Texts left null or empty keep
	/// the dialog's own; an empty DialogSize keeps its size.
	/// </summary>
	public struct NewItemFormInitParams
	{
		/// <summary>The template groups offered when categories are hidden; null offers all.</summary>
		public string[] Groups;
		/// <summary>The project the item is added to, or null for a plain document.</summary>
		public IProject Project;
		/// <summary>The project folder the item is added to.</summary>
		public INode Node;
		public bool ShowCategories;
		public bool HideDescription;
		public bool HideHelpButton;
		public string DialogCaption;
		public string LabelCategoriesText;
		public string LabelTemplatesText;
		public string LabelNameText;
		public string ButtonNewText;
		public string ButtonCancelText;
		public string ButtonHelpText;
		public string HelpKeyword;
		public Size DialogSize;
	}
}
