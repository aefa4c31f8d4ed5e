/*
 * Gives the text editor's option pages their localized labels. Each static property asks one
 * shared ResourceManager for the string stored under a key equal to the property's own name. That
 * manager is built on first use over the TextEditorRes resources of this assembly. Every lookup
 * passes the culture held in Culture, so setting it once switches every later label; left null,
 * the lookup falls back to the current UI culture of the calling thread.
 */
namespace Devart.Shell {
	using System;

	/// <summary>
	/// Strings of the text editor's option pages, read from TextEditorRes.resx.
	/// </summary>
	internal class TextEditorRes {
		/// <summary>
		/// Created on the first read of ResourceManager, then shared by every string property;
		/// nothing in the class resets it.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;
		/// <summary>
		/// Stays null until Culture is set; a null culture makes GetString use the calling thread's
		/// current UI culture.
		/// </summary>
		private static global::System.Globalization.CultureInfo resourceCulture;

		/// <summary>
		/// Every other member is static, so no instance is needed to read a string.
		/// </summary>
		internal TextEditorRes() {
		}

		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				// ReferenceEquals tests for null without calling any equality override, so the
				// manager is built on the first call and reused afterwards. The base name must
				// match the name of the embedded resource, or the lookups cannot find their
				// strings.
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("Devart.Shell.TextEditorRes", typeof(TextEditorRes).Assembly);
				return resourceMan;
			}
		}

		/// <summary>
		/// A change here affects only later lookups; strings already read keep the culture they
		/// were read in.
		/// </summary>
		internal static global::System.Globalization.CultureInfo Culture {
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		/// The key passed to GetString is a literal equal to the property name. It must match a
		/// resx entry exactly, since the manager compares names with case sensitivity by default.
		/// </summary>
		internal static string TextEditorFontColorsOptions_chkBold_Text {
			get { return ResourceManager.GetString("TextEditorFontColorsOptions_chkBold_Text", resourceCulture); }
		}

		internal static string TextEditorFontColorsOptions_chkItalic_Text {
			get { return ResourceManager.GetString("TextEditorFontColorsOptions_chkItalic_Text", resourceCulture); }
		}

		internal static string TextEditorFontColorsOptions_lbFontName_Text {
			get { return ResourceManager.GetString("TextEditorFontColorsOptions_lbFontName_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkAutoList_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkAutoList_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkBracketMatching_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkBracketMatching_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkCharTyped_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkCharTyped_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkHScroll_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkHScroll_Text", resourceCulture); }
		}

		/// <summary>
		/// Like each property here, this reads the resource again on every access and keeps no
		/// cached copy.
		/// </summary>
		internal static string TextEditorGeneralOptions_chkHideNavigationBarIfEmpty_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkHideNavigationBarIfEmpty_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkIndicatorMargin_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkIndicatorMargin_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkLineNumbers_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkLineNumbers_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkNavigationBar_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkNavigationBar_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkParameterInfo_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkParameterInfo_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkQuickInfo_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkQuickInfo_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkVScroll_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkVScroll_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_chkVirtualWhitespace_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_chkVirtualWhitespace_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_lbDisplay_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_lbDisplay_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_lbSettings_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_lbSettings_Text", resourceCulture); }
		}

		internal static string TextEditorGeneralOptions_lbStatementCompletion_Text {
			get { return ResourceManager.GetString("TextEditorGeneralOptions_lbStatementCompletion_Text", resourceCulture); }
		}

		internal static string TextEditorTabsOptions_lbIndentSize_Text {
			get { return ResourceManager.GetString("TextEditorTabsOptions_lbIndentSize_Text", resourceCulture); }
		}

		internal static string TextEditorTabsOptions_lbIndenting_Text {
			get { return ResourceManager.GetString("TextEditorTabsOptions_lbIndenting_Text", resourceCulture); }
		}

		internal static string TextEditorTabsOptions_lbTabSize_Text {
			get { return ResourceManager.GetString("TextEditorTabsOptions_lbTabSize_Text", resourceCulture); }
		}

		internal static string TextEditorTabsOptions_lbTabs_Text {
			get { return ResourceManager.GetString("TextEditorTabsOptions_lbTabs_Text", resourceCulture); }
		}

		internal static string TextEditorTabsOptions_rbBlockIndent_Text {
			get { return ResourceManager.GetString("TextEditorTabsOptions_rbBlockIndent_Text", resourceCulture); }
		}

		internal static string TextEditorTabsOptions_rbInsertSpaces_Text {
			get { return ResourceManager.GetString("TextEditorTabsOptions_rbInsertSpaces_Text", resourceCulture); }
		}

		internal static string TextEditorTabsOptions_rbKeepTabs_Text {
			get { return ResourceManager.GetString("TextEditorTabsOptions_rbKeepTabs_Text", resourceCulture); }
		}

		internal static string TextEditorTabsOptions_rbNoneIndent_Text {
			get { return ResourceManager.GetString("TextEditorTabsOptions_rbNoneIndent_Text", resourceCulture); }
		}

		/// <summary>
		/// This returns the text for whatever culture Culture holds at the moment of the call. A
		/// caller that stores the result will not follow a later change of Culture unless it reads
		/// the property again.
		/// </summary>
		internal static string TextEditorTabsOptions_rbSmartIndent_Text {
			get { return ResourceManager.GetString("TextEditorTabsOptions_rbSmartIndent_Text", resourceCulture); }
		}
	}
}
