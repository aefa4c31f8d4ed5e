/*
 * Gives typed read access to the shell's string resources. One ResourceManager over the
 * "Devart.Shell.ShellRes" resources of this class's assembly is created on first use and kept in a
 * static field. Each string property calls GetString with a key identical to its own name and with
 * the Culture value, so every read goes back to the manager instead of a cached string. A null
 * Culture makes lookups use the current UI culture, and assigning it changes every later read. The
 * properties are grouped by the form or control name their key starts with.
 */
namespace Devart.Shell {
	using System;

	/// <summary>
	/// Strings of the shell's forms and controls (captions, hints, descriptions), read from
	/// ShellRes.resx.
	/// </summary>
	internal class ShellRes {
		/// <summary>
		/// Null until the first read of ResourceManager creates it. Afterwards every accessor
		/// shares this one instance.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;
		/// <summary>
		/// Null by default, which GetString treats as the current thread's UI culture.
		/// </summary>
		private static global::System.Globalization.CultureInfo resourceCulture;

		/// <summary>
		/// Has no effect; every member of the class is static.
		/// </summary>
		internal ShellRes() {
		}

		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				// Created on first access only; later reads return the same instance.
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("Devart.Shell.ShellRes", typeof(ShellRes).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Globalization.CultureInfo Culture {
			get { return resourceCulture; }
			// Affects only lookups made after the assignment. Strings already read and stored by
			// callers keep the text they had.
			set { resourceCulture = value; }
		}

		/// <summary>
		/// The key equals the property name. GetString returns null when the key is absent from the
		/// resolved culture and all its fallbacks, so a missing entry shows up as null and not as
		/// an exception.
		/// </summary>
		internal static string ChooseFolderForm_btnApply_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_btnApply_Text", resourceCulture); }
		}

		internal static string ChooseFolderForm_btnCancel_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_btnCancel_Text", resourceCulture); }
		}

		/// <summary>
		/// Lookup walks from Culture, or the current UI culture, to its parent cultures and finally
		/// the neutral resources: for example de-AT, then de, then neutral.
		/// </summary>
		internal static string ChooseFolderForm_btnDelete_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_btnDelete_Text", resourceCulture); }
		}

		internal static string ChooseFolderForm_btnOK_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_btnOK_Text", resourceCulture); }
		}

		/// <summary>
		/// Renaming this property without renaming the resource entry breaks the lookup, because
		/// the key string is spelled out separately from the property name.
		/// </summary>
		internal static string ChooseFolderForm_cbNamedFolders_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_cbNamedFolders_Text", resourceCulture); }
		}

		internal static string ChooseFolderForm_gbAvailableFolders_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_gbAvailableFolders_Text", resourceCulture); }
		}

		internal static string ChooseFolderForm_lbFolderSet_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_lbFolderSet_Text", resourceCulture); }
		}

		internal static string ChooseFolderForm_lbSelectedFolders_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_lbSelectedFolders_Text", resourceCulture); }
		}

		/// <summary>
		/// The string is returned exactly as stored; any formatting of it happens at the call site.
		/// </summary>
		internal static string ChooseFolderForm_lbText_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_lbText_Text", resourceCulture); }
		}

		internal static string ChooseFolderForm_this_Text {
			get { return ResourceManager.GetString("ChooseFolderForm_this_Text", resourceCulture); }
		}

		/// <summary>
		/// These two keys end in _Hint, not _Text; the suffix is part of the key and must match the
		/// resource entry exactly.
		/// </summary>
		internal static string CustomPropertyGrid_btAlphabetical_Hint {
			get { return ResourceManager.GetString("CustomPropertyGrid_btAlphabetical_Hint", resourceCulture); }
		}

		internal static string CustomPropertyGrid_btCategorized_Hint {
			get { return ResourceManager.GetString("CustomPropertyGrid_btCategorized_Hint", resourceCulture); }
		}

		/// <summary>
		/// FindReplaceControl keys start here and run to lbReplace. In ordinal key order,
		/// biFindInFiles comes before biFind_Caption because 'I' sorts before '_'.
		/// </summary>
		internal static string FindReplaceControl_biFindInFiles_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biFindInFiles_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biFindInFiles_Description {
			get { return ResourceManager.GetString("FindReplaceControl_biFindInFiles_Description", resourceCulture); }
		}

		internal static string FindReplaceControl_biFind_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biFind_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biFind_Description {
			get { return ResourceManager.GetString("FindReplaceControl_biFind_Description", resourceCulture); }
		}

		/// <summary>
		/// Each biRegex caption is a separate key, so a missing translation affects only that one
		/// item, which falls back to the neutral text.
		/// </summary>
		internal static string FindReplaceControl_biRegexAnyOneCharacterInTheSet_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexAnyOneCharacterInTheSet_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexAnyOneCharacterNotInTheSet_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexAnyOneCharacterNotInTheSet_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexAnySingleCharacter_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexAnySingleCharacter_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexBeginningOfLine_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexBeginningOfLine_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexBeginningOfWord_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexBeginningOfWord_Caption", resourceCulture); }
		}

		/// <summary>
		/// Reads go through the shared manager like every other accessor, so the value follows any
		/// change to Culture made before this call.
		/// </summary>
		internal static string FindReplaceControl_biRegexESC_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexESC_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexEndOfLine_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexEndOfLine_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexEndOfWord_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexEndOfWord_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexIdentifier_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexIdentifier_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexInteger_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexInteger_Caption", resourceCulture); }
		}

		/// <summary>
		/// Keys are case-sensitive by default, so the spelling here must match the resource entry
		/// exactly.
		/// </summary>
		internal static string FindReplaceControl_biRegexLineBreak_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexLineBreak_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexOneOrMore_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexOneOrMore_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexOr_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexOr_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexQuotedString_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexQuotedString_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexReplaceFindWhat_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceFindWhat_Caption", resourceCulture); }
		}

		/// <summary>
		/// TE1 to TE9 are nine separate keys. Each needs its own entry in every translated resource
		/// set, or that culture shows the neutral text for it.
		/// </summary>
		internal static string FindReplaceControl_biRegexReplaceTE1_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceTE1_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexReplaceTE2_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceTE2_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexReplaceTE3_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceTE3_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexReplaceTE4_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceTE4_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexReplaceTE5_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceTE5_Caption", resourceCulture); }
		}

		/// <summary>
		/// Like its TE neighbours, this differs from them only by the digit in the key.
		/// </summary>
		internal static string FindReplaceControl_biRegexReplaceTE6_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceTE6_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexReplaceTE7_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceTE7_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexReplaceTE8_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceTE8_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexReplaceTE9_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexReplaceTE9_Caption", resourceCulture); }
		}

		/// <summary>
		/// Still in the biRegex set, which ends with ZeroOrMore below.
		/// </summary>
		internal static string FindReplaceControl_biRegexSpaceOrTab_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexSpaceOrTab_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexTagExpression_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexTagExpression_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biRegexZeroOrMore_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biRegexZeroOrMore_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biReplaceInFiles_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biReplaceInFiles_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biReplaceInFiles_Description {
			get { return ResourceManager.GetString("FindReplaceControl_biReplaceInFiles_Description", resourceCulture); }
		}

		internal static string FindReplaceControl_biReplace_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biReplace_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biReplace_Description {
			get { return ResourceManager.GetString("FindReplaceControl_biReplace_Description", resourceCulture); }
		}

		/// <summary>
		/// The biWC captions form a separate set from the biRegex ones. The two share no keys even
		/// where the words match: AnySingleCharacter, AnyOneCharacterInTheSet,
		/// AnyOneCharacterNotInTheSet and ESC exist under both prefixes.
		/// </summary>
		internal static string FindReplaceControl_biWCAnyCharacter_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biWCAnyCharacter_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biWCAnyOneCharacterInTheSet_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biWCAnyOneCharacterInTheSet_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biWCAnyOneCharacterNotInTheSet_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biWCAnyOneCharacterNotInTheSet_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biWCAnySingleCharacter_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biWCAnySingleCharacter_Caption", resourceCulture); }
		}

		/// <summary>
		/// AnySingleDigit appears only under biWC; the biRegex set has no key with that name.
		/// </summary>
		internal static string FindReplaceControl_biWCAnySingleDigit_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biWCAnySingleDigit_Caption", resourceCulture); }
		}

		internal static string FindReplaceControl_biWCESC_Caption {
			get { return ResourceManager.GetString("FindReplaceControl_biWCESC_Caption", resourceCulture); }
		}

		/// <summary>
		/// The btn keys below end in _Text, unlike the bi entries above, which end in _Caption or
		/// _Description.
		/// </summary>
		internal static string FindReplaceControl_btnChooseFolder_Text {
			get { return ResourceManager.GetString("FindReplaceControl_btnChooseFolder_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_btnFindAll_Text {
			get { return ResourceManager.GetString("FindReplaceControl_btnFindAll_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_btnFind_Text {
			get { return ResourceManager.GetString("FindReplaceControl_btnFind_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_btnMark_Text {
			get { return ResourceManager.GetString("FindReplaceControl_btnMark_Text", resourceCulture); }
		}

		/// <summary>
		/// PatternListFind and PatternListReplace are separate keys, so the two buttons can carry
		/// different text in each culture.
		/// </summary>
		internal static string FindReplaceControl_btnPatternListFind_Text {
			get { return ResourceManager.GetString("FindReplaceControl_btnPatternListFind_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_btnPatternListReplace_Text {
			get { return ResourceManager.GetString("FindReplaceControl_btnPatternListReplace_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_btnReplaceAll_Text {
			get { return ResourceManager.GetString("FindReplaceControl_btnReplaceAll_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_btnReplace_Text {
			get { return ResourceManager.GetString("FindReplaceControl_btnReplace_Text", resourceCulture); }
		}

		/// <summary>
		/// Check box texts, one key per box, ordered by key.
		/// </summary>
		internal static string FindReplaceControl_chkCase_Text {
			get { return ResourceManager.GetString("FindReplaceControl_chkCase_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_chkFileNamesOnly_Text {
			get { return ResourceManager.GetString("FindReplaceControl_chkFileNamesOnly_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_chkIncludeSubFolders_Text {
			get { return ResourceManager.GetString("FindReplaceControl_chkIncludeSubFolders_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_chkKeepOpen_Text {
			get { return ResourceManager.GetString("FindReplaceControl_chkKeepOpen_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_chkSearchHidden_Text {
			get { return ResourceManager.GetString("FindReplaceControl_chkSearchHidden_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_chkSearchUp_Text {
			get { return ResourceManager.GetString("FindReplaceControl_chkSearchUp_Text", resourceCulture); }
		}

		/// <summary>
		/// chkUse has its own key, separate from the Regex and Wildcard caption sets above.
		/// </summary>
		internal static string FindReplaceControl_chkUse_Text {
			get { return ResourceManager.GetString("FindReplaceControl_chkUse_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_chkWord_Text {
			get { return ResourceManager.GetString("FindReplaceControl_chkWord_Text", resourceCulture); }
		}

		/// <summary>
		/// The ex entries are the last keys before the lb labels in FindReplaceControl.
		/// </summary>
		internal static string FindReplaceControl_exFindOptions_Text {
			get { return ResourceManager.GetString("FindReplaceControl_exFindOptions_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_exResultOptions_Text {
			get { return ResourceManager.GetString("FindReplaceControl_exResultOptions_Text", resourceCulture); }
		}

		/// <summary>
		/// The FindReplaceControl group ends with lbReplace below.
		/// </summary>
		internal static string FindReplaceControl_lbFileTypes_Text {
			get { return ResourceManager.GetString("FindReplaceControl_lbFileTypes_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_lbFind_Text {
			get { return ResourceManager.GetString("FindReplaceControl_lbFind_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_lbLookIn_Text {
			get { return ResourceManager.GetString("FindReplaceControl_lbLookIn_Text", resourceCulture); }
		}

		internal static string FindReplaceControl_lbReplace_Text {
			get { return ResourceManager.GetString("FindReplaceControl_lbReplace_Text", resourceCulture); }
		}

		/// <summary>
		/// Caption and Hint are separate keys: biClear has both, biCopy has only a caption, and the
		/// three biGoto entries have both.
		/// </summary>
		internal static string FindResultsControl_biClear_Caption {
			get { return ResourceManager.GetString("FindResultsControl_biClear_Caption", resourceCulture); }
		}

		internal static string FindResultsControl_biClear_Hint {
			get { return ResourceManager.GetString("FindResultsControl_biClear_Hint", resourceCulture); }
		}

		internal static string FindResultsControl_biCopy_Caption {
			get { return ResourceManager.GetString("FindResultsControl_biCopy_Caption", resourceCulture); }
		}

		internal static string FindResultsControl_biGotoCurrent_Caption {
			get { return ResourceManager.GetString("FindResultsControl_biGotoCurrent_Caption", resourceCulture); }
		}

		internal static string FindResultsControl_biGotoCurrent_Hint {
			get { return ResourceManager.GetString("FindResultsControl_biGotoCurrent_Hint", resourceCulture); }
		}

		/// <summary>
		/// GotoNext and GotoPrev are read independently; one can resolve while the other falls back
		/// to neutral text.
		/// </summary>
		internal static string FindResultsControl_biGotoNext_Caption {
			get { return ResourceManager.GetString("FindResultsControl_biGotoNext_Caption", resourceCulture); }
		}

		internal static string FindResultsControl_biGotoNext_Hint {
			get { return ResourceManager.GetString("FindResultsControl_biGotoNext_Hint", resourceCulture); }
		}

		internal static string FindResultsControl_biGotoPrev_Caption {
			get { return ResourceManager.GetString("FindResultsControl_biGotoPrev_Caption", resourceCulture); }
		}

		internal static string FindResultsControl_biGotoPrev_Hint {
			get { return ResourceManager.GetString("FindResultsControl_biGotoPrev_Hint", resourceCulture); }
		}

		/// <summary>
		/// MainSettingsPage keys come in two sets of three, a description label and a radio button
		/// for each of Export, Import and Reset.
		/// </summary>
		internal static string MainSettingsPage_lbExportDescription_Text {
			get { return ResourceManager.GetString("MainSettingsPage_lbExportDescription_Text", resourceCulture); }
		}

		internal static string MainSettingsPage_lbImportDescription_Text {
			get { return ResourceManager.GetString("MainSettingsPage_lbImportDescription_Text", resourceCulture); }
		}

		internal static string MainSettingsPage_lbResetDescription_Text {
			get { return ResourceManager.GetString("MainSettingsPage_lbResetDescription_Text", resourceCulture); }
		}

		/// <summary>
		/// rbExport, rbImport and rbReset below are looked up separately from their lb description
		/// keys above.
		/// </summary>
		internal static string MainSettingsPage_rbExport_Text {
			get { return ResourceManager.GetString("MainSettingsPage_rbExport_Text", resourceCulture); }
		}

		internal static string MainSettingsPage_rbImport_Text {
			get { return ResourceManager.GetString("MainSettingsPage_rbImport_Text", resourceCulture); }
		}

		internal static string MainSettingsPage_rbReset_Text {
			get { return ResourceManager.GetString("MainSettingsPage_rbReset_Text", resourceCulture); }
		}

		/// <summary>
		/// NewItemForm has no OK-button key in this class; only Cancel, Help and the name label are
		/// read here.
		/// </summary>
		internal static string NewItemForm_btCancel_Text {
			get { return ResourceManager.GetString("NewItemForm_btCancel_Text", resourceCulture); }
		}

		internal static string NewItemForm_btHelp_Text {
			get { return ResourceManager.GetString("NewItemForm_btHelp_Text", resourceCulture); }
		}

		internal static string NewItemForm_lbName_Text {
			get { return ResourceManager.GetString("NewItemForm_lbName_Text", resourceCulture); }
		}

		/// <summary>
		/// OpenWindowListForm keys cover its buttons, its two list columns clName and clPath, and
		/// the form's own this_Text.
		/// </summary>
		internal static string OpenWindowListForm_btActivate_Text {
			get { return ResourceManager.GetString("OpenWindowListForm_btActivate_Text", resourceCulture); }
		}

		internal static string OpenWindowListForm_btCloseWindow_Text {
			get { return ResourceManager.GetString("OpenWindowListForm_btCloseWindow_Text", resourceCulture); }
		}

		internal static string OpenWindowListForm_btClose_Text {
			get { return ResourceManager.GetString("OpenWindowListForm_btClose_Text", resourceCulture); }
		}

		internal static string OpenWindowListForm_btHelp_Text {
			get { return ResourceManager.GetString("OpenWindowListForm_btHelp_Text", resourceCulture); }
		}

		internal static string OpenWindowListForm_btSave_Text {
			get { return ResourceManager.GetString("OpenWindowListForm_btSave_Text", resourceCulture); }
		}

		/// <summary>
		/// The column keys follow the same pattern as the buttons: prefix, column name, then _Text.
		/// </summary>
		internal static string OpenWindowListForm_clName_Text {
			get { return ResourceManager.GetString("OpenWindowListForm_clName_Text", resourceCulture); }
		}

		internal static string OpenWindowListForm_clPath_Text {
			get { return ResourceManager.GetString("OpenWindowListForm_clPath_Text", resourceCulture); }
		}

		internal static string OpenWindowListForm_this_Text {
			get { return ResourceManager.GetString("OpenWindowListForm_this_Text", resourceCulture); }
		}

		/// <summary>
		/// The only PropertyBrowserControl key, and like the CustomPropertyGrid entries it ends in
		/// _Hint.
		/// </summary>
		internal static string PropertyBrowserControl_btDescription_Hint {
			get { return ResourceManager.GetString("PropertyBrowserControl_btDescription_Hint", resourceCulture); }
		}

		/// <summary>
		/// SaveSettingsPage keys cover a browse button, three description labels and the two radio
		/// buttons rbDontSave and rbSave.
		/// </summary>
		internal static string SaveSettingsPage_btnBrowse_Text {
			get { return ResourceManager.GetString("SaveSettingsPage_btnBrowse_Text", resourceCulture); }
		}

		internal static string SaveSettingsPage_lbDescription_Text {
			get { return ResourceManager.GetString("SaveSettingsPage_lbDescription_Text", resourceCulture); }
		}

		internal static string SaveSettingsPage_lbFileNameDescription_Text {
			get { return ResourceManager.GetString("SaveSettingsPage_lbFileNameDescription_Text", resourceCulture); }
		}

		internal static string SaveSettingsPage_lbPathDescription_Text {
			get { return ResourceManager.GetString("SaveSettingsPage_lbPathDescription_Text", resourceCulture); }
		}

		/// <summary>
		/// rbDontSave and rbSave are distinct keys, each resolved by culture on its own.
		/// </summary>
		internal static string SaveSettingsPage_rbDontSave_Text {
			get { return ResourceManager.GetString("SaveSettingsPage_rbDontSave_Text", resourceCulture); }
		}

		internal static string SaveSettingsPage_rbSave_Text {
			get { return ResourceManager.GetString("SaveSettingsPage_rbSave_Text", resourceCulture); }
		}

		/// <summary>
		/// This key is separate from SaveSettingsPage_btnBrowse_Text, so the two browse buttons can
		/// be translated differently.
		/// </summary>
		internal static string SettingsSelectionPage_btnBrowse_Text {
			get { return ResourceManager.GetString("SettingsSelectionPage_btnBrowse_Text", resourceCulture); }
		}

		internal static string SettingsSelectionPage_lbDescription_Text {
			get { return ResourceManager.GetString("SettingsSelectionPage_lbDescription_Text", resourceCulture); }
		}

		internal static string SettingsSelectionPage_lbHelpSelect_Text {
			get { return ResourceManager.GetString("SettingsSelectionPage_lbHelpSelect_Text", resourceCulture); }
		}

		/// <summary>
		/// Unlike the other Wizard keys, this one has no _Text suffix; the property name and key
		/// still match character for character.
		/// </summary>
		internal static string Wizard_FileNotFound {
			get { return ResourceManager.GetString("Wizard_FileNotFound", resourceCulture); }
		}

		/// <summary>
		/// Wizard button keys from here to the end follow the usual prefix, control name, _Text
		/// pattern.
		/// </summary>
		internal static string Wizard_btnBack_Text {
			get { return ResourceManager.GetString("Wizard_btnBack_Text", resourceCulture); }
		}

		internal static string Wizard_btnCancel_Text {
			get { return ResourceManager.GetString("Wizard_btnCancel_Text", resourceCulture); }
		}

		internal static string Wizard_btnClose_Text {
			get { return ResourceManager.GetString("Wizard_btnClose_Text", resourceCulture); }
		}

		internal static string Wizard_btnFinish_Text {
			get { return ResourceManager.GetString("Wizard_btnFinish_Text", resourceCulture); }
		}

		internal static string Wizard_btnHelp_Text {
			get { return ResourceManager.GetString("Wizard_btnHelp_Text", resourceCulture); }
		}

		/// <summary>
		/// Like every accessor here, returns null when the key is missing, so code that
		/// concatenates or measures the text should allow for null.
		/// </summary>
		internal static string Wizard_btnNext_Text {
			get { return ResourceManager.GetString("Wizard_btnNext_Text", resourceCulture); }
		}
	}
}
