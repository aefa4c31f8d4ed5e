namespace Devart.Shell {
	using System;

	/// <summary>
	/// Strings of the text editor's commands, bars and messages, read from TextEditorSR.resx.
	/// </summary>
	internal class TextEditorSR {
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal TextEditorSR() {
		}

		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("Devart.Shell.TextEditorSR", typeof(TextEditorSR).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Globalization.CultureInfo Culture {
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static string AutoCompletionAction {
			get { return ResourceManager.GetString("AutoCompletionAction", resourceCulture); }
		}

		internal static string ButtonCancel {
			get { return ResourceManager.GetString("ButtonCancel", resourceCulture); }
		}

		internal static string ButtonOK {
			get { return ResourceManager.GetString("ButtonOK", resourceCulture); }
		}

		internal static string EditAdvancedBar_DisplayName {
			get { return ResourceManager.GetString("EditAdvancedBar_DisplayName", resourceCulture); }
		}

		internal static string EditBookmarksBar_DisplayName {
			get { return ResourceManager.GetString("EditBookmarksBar_DisplayName", resourceCulture); }
		}

		internal static string EditClearBookmarksCmdText {
			get { return ResourceManager.GetString("EditClearBookmarksCmdText", resourceCulture); }
		}

		internal static string EditClearBookmarksCmdToolTip {
			get { return ResourceManager.GetString("EditClearBookmarksCmdToolTip", resourceCulture); }
		}

		internal static string EditDecreaseIndentCmdText {
			get { return ResourceManager.GetString("EditDecreaseIndentCmdText", resourceCulture); }
		}

		internal static string EditDecreaseIndentCmdToolTip {
			get { return ResourceManager.GetString("EditDecreaseIndentCmdToolTip", resourceCulture); }
		}

		internal static string EditGotoCmdText {
			get { return ResourceManager.GetString("EditGotoCmdText", resourceCulture); }
		}

		internal static string EditGotoCmdTooltip {
			get { return ResourceManager.GetString("EditGotoCmdTooltip", resourceCulture); }
		}

		internal static string EditIncreaseIndentCmdText {
			get { return ResourceManager.GetString("EditIncreaseIndentCmdText", resourceCulture); }
		}

		internal static string EditIncreaseIndentCmdToolTip {
			get { return ResourceManager.GetString("EditIncreaseIndentCmdToolTip", resourceCulture); }
		}

		internal static string EditMakeLowerCmdText {
			get { return ResourceManager.GetString("EditMakeLowerCmdText", resourceCulture); }
		}

		internal static string EditMakeLowerCmdTooltip {
			get { return ResourceManager.GetString("EditMakeLowerCmdTooltip", resourceCulture); }
		}

		internal static string EditMakeUpperCmdText {
			get { return ResourceManager.GetString("EditMakeUpperCmdText", resourceCulture); }
		}

		internal static string EditMakeUpperCmdTooltip {
			get { return ResourceManager.GetString("EditMakeUpperCmdTooltip", resourceCulture); }
		}

		internal static string EditNextBookmarkCmdText {
			get { return ResourceManager.GetString("EditNextBookmarkCmdText", resourceCulture); }
		}

		internal static string EditNextBookmarkCmdToolTip {
			get { return ResourceManager.GetString("EditNextBookmarkCmdToolTip", resourceCulture); }
		}

		internal static string EditOutliningBar_DisplayName {
			get { return ResourceManager.GetString("EditOutliningBar_DisplayName", resourceCulture); }
		}

		internal static string EditPrevBookmarkCmdText {
			get { return ResourceManager.GetString("EditPrevBookmarkCmdText", resourceCulture); }
		}

		internal static string EditPrevBookmarkCmdToolTip {
			get { return ResourceManager.GetString("EditPrevBookmarkCmdToolTip", resourceCulture); }
		}

		internal static string EditStartOutliningCmdText {
			get { return ResourceManager.GetString("EditStartOutliningCmdText", resourceCulture); }
		}

		internal static string EditStartOutliningCmdTooltip {
			get { return ResourceManager.GetString("EditStartOutliningCmdTooltip", resourceCulture); }
		}

		internal static string EditStopOutliningCmdText {
			get { return ResourceManager.GetString("EditStopOutliningCmdText", resourceCulture); }
		}

		internal static string EditStopOutliningCmdTooltip {
			get { return ResourceManager.GetString("EditStopOutliningCmdTooltip", resourceCulture); }
		}

		internal static string EditToggleAllOutliningCmdText {
			get { return ResourceManager.GetString("EditToggleAllOutliningCmdText", resourceCulture); }
		}

		internal static string EditToggleAllOutliningCmdTooltip {
			get { return ResourceManager.GetString("EditToggleAllOutliningCmdTooltip", resourceCulture); }
		}

		internal static string EditToggleBookmarkCmdText {
			get { return ResourceManager.GetString("EditToggleBookmarkCmdText", resourceCulture); }
		}

		internal static string EditToggleBookmarkCmdToolTip {
			get { return ResourceManager.GetString("EditToggleBookmarkCmdToolTip", resourceCulture); }
		}

		internal static string EditToggleExpansionCmdText {
			get { return ResourceManager.GetString("EditToggleExpansionCmdText", resourceCulture); }
		}

		internal static string EditToggleExpansionCmdTooltip {
			get { return ResourceManager.GetString("EditToggleExpansionCmdTooltip", resourceCulture); }
		}

		internal static string EditViewSpacesCmdText {
			get { return ResourceManager.GetString("EditViewSpacesCmdText", resourceCulture); }
		}

		internal static string EditViewSpacesCmdTooltip {
			get { return ResourceManager.GetString("EditViewSpacesCmdTooltip", resourceCulture); }
		}

		internal static string EditWordWrapCmdText {
			get { return ResourceManager.GetString("EditWordWrapCmdText", resourceCulture); }
		}

		internal static string EditWordWrapCmdTooltip {
			get { return ResourceManager.GetString("EditWordWrapCmdTooltip", resourceCulture); }
		}

		internal static string EnterValidTabSize {
			get { return ResourceManager.GetString("EnterValidTabSize", resourceCulture); }
		}

		internal static string GoToLineCaption {
			get { return ResourceManager.GetString("GoToLineCaption", resourceCulture); }
		}

		internal static string GoToLineLabel {
			get { return ResourceManager.GetString("GoToLineLabel", resourceCulture); }
		}

		internal static string ShowLineNumbersCmdText {
			get { return ResourceManager.GetString("ShowLineNumbersCmdText", resourceCulture); }
		}

		internal static string ShowLineNumbersCmdTooltip {
			get { return ResourceManager.GetString("ShowLineNumbersCmdTooltip", resourceCulture); }
		}

		internal static string TextEditorOption_PlainText {
			get { return ResourceManager.GetString("TextEditorOption_PlainText", resourceCulture); }
		}
	}
}
