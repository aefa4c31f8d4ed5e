/*
 * Holds the settings a host fills in before starting the shell. These are the GUI mode, the
 * feature switches, the menu switches, and a parameter object that bundles the application name,
 * IDE type, version and edition, registry root, product info, features, UI settings and
 * configuration folder. The feature and menu objects are created with defaults by each parameter
 * object, and the host then changes only what it needs. All members are plain get/set storage with
 * no validation or side effects.
 */
using System;
using System.Collections.Generic;
using Devart.Common;

namespace Devart.Shell
{
	#region GUIMode
	/// <summary>
	/// Passed to ICommandLineProvider.IsGUIModeSupported and DoWork, so a provider can refuse or
	/// adapt its work for the mode the shell runs in.
	/// </summary>
	public enum GUIMode
	{
		Windows,
		Console,
		VisualStudioWindows
	}
	#endregion

	#region ShellFeatures
	/// <summary>
	/// Every flag starts on except ForceShowAtTaskBar and SearchHiddenTextByDefault, which start
	/// off. Both handlers start null until the host assigns them.
	/// </summary>
	public class ShellFeatures : IShellFeatures
	{
		private bool projectSupport = true;
		private bool findReplace = true;
		private bool documentOutline = true;
		private bool outputWindow = true;
		private bool errorList = true;
		private bool propertyBrowser = true;
		private bool settingsManagment = true;
		private bool optionsWindow = true;
		private bool shortcuts = true;
		/// <summary>
		/// Defaults to false and stays false unless the host sets it.
		/// </summary>
		private bool forceShowAtTaskBar;
		private bool searchHiddenTextByDefault;
		private bool indentSizeOption = true;
		private bool advancedTextEditorOptions = true;
		/// <summary>
		/// Null by default; a host sets it only when it supplies its own about form.
		/// </summary>
		private AppAboutFormHandler appAboutFormHandler;
		private AppDropFilesHandler appDropFilesHandler;

		public bool ProjectSupport { get { return projectSupport; } set { projectSupport = value; } }
		public bool FindReplace { get { return findReplace; } set { findReplace = value; } }
		public bool DocumentOutline { get { return documentOutline; } set { documentOutline = value; } }
		public bool OutputWindow { get { return outputWindow; } set { outputWindow = value; } }
		public bool ErrorList { get { return errorList; } set { errorList = value; } }
		public bool PropertyBrowser { get { return propertyBrowser; } set { propertyBrowser = value; } }
		public bool SettingsManagment { get { return settingsManagment; } set { settingsManagment = value; } }
		public bool OptionsWindow { get { return optionsWindow; } set { optionsWindow = value; } }
		public bool Shortcuts { get { return shortcuts; } set { shortcuts = value; } }
		public bool ForceShowAtTaskBar { get { return forceShowAtTaskBar; } set { forceShowAtTaskBar = value; } }
		public bool SearchHiddenTextByDefault { get { return searchHiddenTextByDefault; } set { searchHiddenTextByDefault = value; } }
		public bool IndentSizeOption { get { return indentSizeOption; } set { indentSizeOption = value; } }
		public bool AdvancedTextEditorOptions { get { return advancedTextEditorOptions; } set { advancedTextEditorOptions = value; } }
		public AppAboutFormHandler AppAboutFormHandler { get { return appAboutFormHandler; } set { appAboutFormHandler = value; } }
		public AppDropFilesHandler AppDropFilesHandler { get { return appDropFilesHandler; } set { appDropFilesHandler = value; } }
	}
	#endregion

	#region ShellUISettings
	/// <summary>
	/// Which menus and menu parts the shell builds; the Hide* flags build a menu but keep it hidden.
	/// </summary>
	public class ShellUISettings
	{
		/// <summary>
		/// Public fields rather than properties. By default every menu and part is built and none
		/// is hidden, because all four Hide fields start false.
		/// </summary>
		public bool MenuFile = true;
		public bool MenuFileNew = true;
		public bool MenuEdit = true;
		public bool MenuView = true;
		public bool MenuViewOtherWindows = true;
		public bool MenuViewToolbars = true;
		public bool MenuTools = true;
		public bool MenuWindow = true;
		public bool MenuHelp = true;
		public bool MenuRecentFiles = true;
		public bool Opening = true;
		public bool Printing = true;
		public bool ToolbarsCustomization = true;
		public bool OpenedWindows = true;
		public bool HideMenuEdit;
		public bool HideMenuView;
		public bool HideMenuTools;
		public bool HideMenuWindows;
	}
	#endregion

	#region ShellInitParameters
	public class ShellInitParameters : IShellInitParameters
	{
		private string applicationName;
		private IdeType ideType;
		/// <summary>
		/// Defaults to 1.0 when the host sets no version.
		/// </summary>
		private Version ideVersion = new Version(1, 0);
		private string ideEdition;
		private string registryRoot;
		private IProductInfo productInfo;
		/// <summary>
		/// Each parameter object creates its own ShellFeatures and ShellUISettings, so changing one
		/// object's flags leaves another's defaults intact. Assigning through the setters replaces
		/// the whole object.
		/// </summary>
		private ShellFeatures features = new ShellFeatures();
		private ShellUISettings ui = new ShellUISettings();
		/// <summary>
		/// Stays null until the host assigns a folder name.
		/// </summary>
		private string configFolderName;

		public string ApplicationName { get { return applicationName; } set { applicationName = value; } }
		public IdeType IdeType { get { return ideType; } set { ideType = value; } }
		public Version IdeVersion { get { return ideVersion; } set { ideVersion = value; } }
		public string IdeEdition { get { return ideEdition; } set { ideEdition = value; } }
		public string RegistryRoot { get { return registryRoot; } set { registryRoot = value; } }
		public IProductInfo ProductInfo { get { return productInfo; } set { productInfo = value; } }
		public ShellFeatures Features { get { return features; } set { features = value; } }
		public ShellUISettings UI { get { return ui; } set { ui = value; } }
		/// <summary>
		/// Folder under the user's application data that holds the configuration and UI cache.
		/// </summary>
		public string ConfigFolderName { get { return configFolderName; } set { configFolderName = value; } }

		/// <summary>
		/// Hands out the same ShellFeatures object as the public property, typed as IShellFeatures,
		/// so changes made through Features are seen by consumers of the interface.
		/// </summary>
		IShellFeatures IShellInitParameters.Features
		{
			get { return features; }
		}
	}
	#endregion
}
