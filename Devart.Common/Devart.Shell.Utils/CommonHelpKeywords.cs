/*
 * Holds the shell's F1 help keywords as constant strings, each starting with "Shell." and nested
 * by dots from window to page to operation, in the form MiscUtils.ShowHelpFromF1Keyword looks up
 * with LookupF1 usage.
 */
namespace Devart.Shell.Utils
{
	/// <summary>
	/// F1 keywords of the shell's dialogs and windows.
	/// </summary>
	public static class CommonHelpKeywords
	{
		public const string AddNewFileForm = "Shell.AddNewFileForm";
		public const string ChooseSearchFoldersForm = "Shell.ChooseSearchFoldersForm";
		public const string CustomFilterDialog = "Shell.CustomFilterDialog";
		public const string DocumentOutline = "Shell.DocumentOutline";
		public const string FilterBuilderDialog = "Shell.FilterBuilderDialog";
		public const string FindReplaceForm = "Shell.FindReplaceForm";
		public const string FindTextResults = "Shell.FindTextResults";
		public const string NewItemForm = "Shell.NewItemForm";
		public const string OptionValueEditor = "Shell.OptionValueEditor";
		/// <summary>
		/// The three text editor option pages share the "Shell.Options.TextEditor." prefix, one
		/// keyword per page.
		/// </summary>
		public const string OptionsTextEditorFontColors = "Shell.Options.TextEditor.FontColors";
		public const string OptionsTextEditorGeneral = "Shell.Options.TextEditor.General";
		public const string OptionsTextEditorTabs = "Shell.Options.TextEditor.Tabs";
		public const string Properties = "Shell.Properties";
		public const string SavePrompt = "Shell.SavePrompt";
		/// <summary>
		/// The settings keywords name the page, then the operation: the save and finish pages each
		/// have Export, Import and Reset keywords, the selection page only Export and Import.
		/// </summary>
		public const string SaveSettingsPageExport = "Shell.Settings.SavePage.Export";
		public const string SaveSettingsPageImport = "Shell.Settings.SavePage.Import";
		public const string SaveSettingsPageReset = "Shell.Settings.SavePage.Reset";
		public const string SettingsFinishPageExport = "Shell.Settings.FinishPage.Export";
		public const string SettingsFinishPageImport = "Shell.Settings.FinishPage.Import";
		public const string SettingsFinishPageReset = "Shell.Settings.FinishPage.Reset";
		public const string SettingsSelectionPageExport = "Shell.Settings.SelectionPage.Export";
		public const string SettingsSelectionPageImport = "Shell.Settings.SelectionPage.Import";
		/// <summary>
		/// The start page keyword carries no operation suffix.
		/// </summary>
		public const string StartSettingsPage = "Shell.Settings.StartPage";
		public const string StringsEditor = "Shell.StringsEditor";
		public const string VisibleColumns = "Shell.VisibleColumns";
		public const string WindowList = "Shell.WindowList";
	}
}
