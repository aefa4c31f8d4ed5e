/*
 * Builds a desktop shell's standard command set, its command handlers and its UI cache, and
 * carries out the file, project and editor operations of the IUIShell interface. SetupUI forces
 * core services into existence, registers the "Standard" command group and adds every generic
 * command, with some gated by feature flags in ShellInitParameters. RegisterGenericCommandHandlers
 * binds those commands to static handlers, which locate their target through ServiceManager at
 * call time. Cached UI data goes through the serviceCache table: InternalLoadUICache fills it from
 * a file in the config folder and each service takes its slice when it is created. CreateUICache
 * writes that file back.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using Microsoft.Win32;

using Devart.Common;
using Devart.Common.Themes;
using Devart.Shell.Controls;
using Devart.Shell.Interfaces;
using Devart.Shell.Designer;
using Devart.Shell.Utils;
using Devart.Shell.Wizards;
using Devart.Shell.Data;
using Devart.Shell.Data.Controls;

namespace Devart.Shell
{
	#region Shell

	/// <summary>
	/// Shell base that registers itself as the IUIShell service and persists per-service UI state
	/// in a binary cache file. Derived shells supply the application identity used in the cache
	/// check and may override the dialog caption, the new-item dialog setup and the integrity
	/// check.
	/// </summary>
	[Guid("DC9AE732-CD96-46B6-A75E-3FCB47A3122E")]
	public abstract class Shell: ShellBase, IService, IUIShell
	{
		#region Cache constants
		/// <summary>
		/// Cache file name, joined with ConfigFolder, so the cache exists separately for each
		/// configured folder.
		/// </summary>
		private const string CacheFileName = "uicache.dat";
		/// <summary>
		/// Written into the header by CreateUICache and compared on load; a header with any other
		/// value makes InternalLoadUICache reject the file.
		/// </summary>
		private const int CacheFileMagic = 0x46434955;
		/// <summary>
		/// Trailing marker written after the last service entry; a load that does not find it right
		/// after the entries treats the whole file as invalid.
		/// </summary>
		private const int CacheFileEnd = 0x26252423;
		/// <summary>
		/// Header version; a file carrying any other value is rejected and rebuilt, so it must
		/// change whenever the entry layout changes.
		/// </summary>
		private const int CacheFileVersion = 0x105;
		#endregion

		#region Setup generic UI

		/// <summary>
		/// Absolute config folder path, set in InitializeCore; ConfigFolder and both cache file
		/// helpers read it, so they must not run before initialization.
		/// </summary>
		protected string configFolderPath;

		/// <summary>
		/// Adds each built-in command and one editor popup to the command and command-bar services.
		/// The handlers for these commands are bound separately in RegisterGenericCommandHandlers,
		/// and both methods test the same feature flags, so a flag check added to one must be
		/// matched in the other.
		/// </summary>
		protected void SetupGenericUI()
		{
			// Both services are fetched once up front; every AddCommand and AddBarControl below
			// goes through these two references.
			ICommandService commandService = ServiceManager.Commands;
			ICommandBarService commandBarService = ServiceManager.CommandBars;
			// The init parameters decide which optional commands exist at all: a command skipped
			// here is never created, not merely hidden.
			ShellInitParameters iParams = (ShellInitParameters)this.InitParameters;

			#region File
			// MenuFileNew only chooses between two captions; the NewFile command is registered
			// either way.
			if (iParams.UI.MenuFileNew)
				commandService.AddCommand("NewFile", "Standard", "File",
					ShellSR.NewFileCmdText, ShellSR.NewFileCmdTooltip, (int)ShellIconIndexes.NewFile, (CommandBehaviour)0);
			else
				commandService.AddCommand("NewFile", "Standard", "File",
					ShellSR.NewFileCmdText2, ShellSR.NewFileCmdTooltip, (int)ShellIconIndexes.NewFile, (CommandBehaviour)0);
			// The behaviour argument is a flag set; (CommandBehaviour)0 means no flags, and
			// combinations are built with bitwise OR as in the lines that follow.
			commandService.AddCommand("Open", "Standard", "File",
				ShellSR.OpenFileCmdText, ShellSR.OpenFileCmdTooltip, (int)ShellIconIndexes.OpenFile, CommandBehaviour.NoToolbarRestore);
			commandService.AddCommand("Close", "Standard", "File",
				ShellSR.FileCloseCmdText, ShellSR.FileCloseCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoToolbarRestore));
			commandService.AddCommand("Save", "Standard", "File",
				ShellSR.SaveFileCmdText, null, (int)ShellIconIndexes.SaveFile, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoToolbarRestore));
			commandService.AddCommand("SaveAs", "Standard", "File",
				ShellSR.FileSaveAsCmdText, ShellSR.FileSaveAsCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoToolbarRestore));
			commandService.AddCommand("SaveAll", "Standard", "File",
				ShellSR.SaveAllCmdText, ShellSR.SaveAllCmdTooltip, (int)ShellIconIndexes.SaveAll,
				CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("PageSetup", "Standard", "File",
				ShellSR.FilePageSetupCmdText, ShellSR.FilePageSetupCmdTooltip, (int)ShellIconIndexes.PageSetup, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign));
			commandService.AddCommand("Print", "Standard", "File",
				ShellSR.FilePrintCmdText, ShellSR.FilePrintCmdTooltip, (int)ShellIconIndexes.Print, CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("Exit", "Standard", "File",
				ShellSR.ExitCmdText, ShellSR.ExitCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);
			#endregion

			#region Edit
			commandService.AddCommand("Cut", "Standard", "Edit",
				ShellSR.CutCmdText, ShellSR.CutCmdTooltip, (int)ShellIconIndexes.Cut, CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("Copy", "Standard", "Edit",
				ShellSR.CopyCmdText, ShellSR.CopyCmdTooltip, (int)ShellIconIndexes.Copy, CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("Paste", "Standard", "Edit",
				ShellSR.PasteCmdText, ShellSR.PasteCmdTooltip, (int)ShellIconIndexes.Paste, CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("Delete", "Standard", "Edit",
				ShellSR.EditDeleteCmdText, ShellSR.EditDeleteCmdTooltip, (int)ShellIconIndexes.Delete, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoToolbarRestore));
			commandService.AddCommand("Rename", "Standard", "Edit",
				ShellSR.RenameCmdText, ShellSR.RenameCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign | CommandBehaviour.NoToolbarRestore));
			commandService.AddCommand("Undo", "Standard", "Edit",
				ShellSR.UndoCmdText, ShellSR.UndoCmdTooltip, (int)ShellIconIndexes.Undo, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoToolbarRestore));
			commandService.AddCommand("Redo", "Standard", "Edit",
				ShellSR.RedoCmdText, ShellSR.RedoCmdTooltip, (int)ShellIconIndexes.Redo, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoToolbarRestore));
			commandService.AddCommand("SelectAll", "Standard", "Edit",
				ShellSR.SelectAllCmdText, ShellSR.SelectAllCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign));
			commandService.AddCommand("ClearAll", "Standard", "Edit",
				ShellSR.ClearAllCmdText, ShellSR.ClearAllCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign));
			commandService.AddCommand("GoToError", "Standard", "Edit",
				ShellSR.GoToErrorCmdText, ShellSR.GoToErrorCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign));
			#endregion

			#region Edit -> Find
			// The whole search family, including the find-results view command, depends on
			// FindReplace; RegisterGenericCommandHandlers binds handlers only under the same flag.
			if (iParams.Features.FindReplace)
			{
				commandService.AddCommand("Find", "Standard", "Edit",
					ShellSR.EditFindCmdText, ShellSR.EditFindCmdTooltip, (int)ShellIconIndexes.Find, (CommandBehaviour)0);
				commandService.AddCommand("FindNext", "Standard", "Edit",
					ShellSR.EditFindNextCmdText, ShellSR.EditFindNextCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
				// The two "Selected" variants carry no caption or tooltip, unlike their
				// neighbours.
				commandService.AddCommand("FindNextSelected", "Standard", "Edit",
					null, null, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
				commandService.AddCommand("FindPrevious", "Standard", "Edit",
					ShellSR.EditFindPreviousCmdText, ShellSR.EditFindPreviousCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
				commandService.AddCommand("FindPreviousSelected", "Standard", "Edit",
					null, null, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
				commandService.AddCommand("IncSearch", "Standard", "Edit",
					ShellSR.EditIncSearchCmdText, ShellSR.EditIncSearchCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
				commandService.AddCommand("IncSearchReverse", "Standard", "Edit",
					ShellSR.EditReverseIncSearchCmdText, ShellSR.EditReverseIncSearchCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
				commandService.AddCommand("IncSearchFromBegin", "Standard", "Edit",
					ShellSR.EditIncSearchFromBeginCmdText, ShellSR.EditIncSearchFromBeginCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
				commandService.AddCommand("Replace", "Standard", "Edit",
					ShellSR.EditFindReplaceCmdText, ShellSR.EditFindReplaceCmdTooltip, (int)ShellIconIndexes.ReplaceText, (CommandBehaviour)0);
				commandService.AddCommand("FindInFiles", "Standard", "Edit",
					ShellSR.EditFindInFilesCmdText, ShellSR.EditFindInFilesCmdTooltip, (int)ShellIconIndexes.FindInFiles, (CommandBehaviour)0);
				commandService.AddCommand("ReplaceInFiles", "Standard", "Edit",
					ShellSR.EditReplaceInFilesCmdText, ShellSR.EditReplaceInFilesCmdTooltip, (int)ShellIconIndexes.ReplaceInFiles, (CommandBehaviour)0);
				commandService.AddCommand("ShowFindResults", "Standard", "View",
					ShellSR.ViewFindTextResultsCmdText, ShellSR.ViewFindTextResultsCmdTooltip, (int)ShellIconIndexes.FindResults, (CommandBehaviour)0);
			}
			#endregion

			#region Edit | Project
			// AddFolder belongs to the Edit category but is shared with project operations, as the
			// region name says.
			commandService.AddCommand("AddFolder", "Standard", "Edit",
				ShellSR.AddFolderCmdText, ShellSR.AddFolderCmdTooltip, (int)ShellIconIndexes.NewFolder, CommandBehaviour.NoConfigRestore);
			#endregion

			#region View
			commandService.AddCommand("SyncDocOutline", "Standard", "View",
				ShellSR.SyncDocOutlineCmdText, ShellSR.SyncDocOutlineCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign));
			commandService.AddCommand("Refresh", "Standard", "View",
				ShellSR.RefreshCmdText, ShellSR.RefreshCmdTooltip, (int)ShellIconIndexes.Refresh,
				CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("StopRefresh", "Standard", "View",
				ShellSR.StopRefreshCmdText, ShellSR.StopRefreshCmdTooltip, (int)ShellIconIndexes.StopRefresh,
				CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("HierarchyNavigationBackward", "Standard", "View",
				ShellSR.HierarchyNavigationBackwardCmdText, ShellSR.HierarchyNavigationBackwardCmdToolTip, (int)ShellIconIndexes.NavigateBackward,
				CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("HierarchyNavigationForward", "Standard", "View",
				ShellSR.HierarchyNavigationForwardCmdText, ShellSR.HierarchyNavigationForwardCmdToolTip, (int)ShellIconIndexes.NavigateForward,
				CommandBehaviour.NoConfigRestore);

			commandService.AddCommand("ShowStartPage", "Standard", "View",
				ShellSR.ViewStartPageCmdText, ShellSR.ViewStartPageCmdTooltip, (int)ShellIconIndexes.StartPage, (CommandBehaviour)0);
			// Each tool-window command is registered only when its feature flag is set; the
			// matching Show* handler is registered under the same flag.
			if (iParams.Features.DocumentOutline)
				commandService.AddCommand("ShowDocOutline", "Standard", "View",
					ShellSR.ViewDocOutlineCmdText, ShellSR.ViewDocOutlineCmdTooltip, (int)ShellIconIndexes.DocumentOutline, (CommandBehaviour)0);
			if (iParams.Features.OutputWindow)
				commandService.AddCommand("ShowOutput", "Standard", "View",
					ShellSR.ViewOutputCmdText, ShellSR.ViewOutputCmdTooltip, (int)ShellIconIndexes.Output, (CommandBehaviour)0);
			if (iParams.Features.ErrorList)
				commandService.AddCommand("ShowErrorList", "Standard", "View",
					ShellSR.ViewErrorListCmdText, ShellSR.ViewErrorListCmdTooltip, (int)ShellIconIndexes.ErrorList, (CommandBehaviour)0);
			if (iParams.Features.PropertyBrowser)
				commandService.AddCommand("ShowProperties", "Standard", "View",
					ShellSR.PropertiesCmdText, ShellSR.PropertiesCmdTooltip, (int)ShellIconIndexes.PropertyBrowser, CommandBehaviour.NoToolbarRestore);
			#endregion

			#region Tools
			commandService.AddCommand("CustomizeUI", "Standard", "Tools",
				ShellSR.ViewCustomizeCmdText, ShellSR.ViewCustomizeCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);
			commandService.AddCommand("ResetToolbars", "Standard", "Tools",
				ShellSR.ToolsResetToolbarsCmdText, ShellSR.ToolsResetToolbarsCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);
			if (iParams.Features.SettingsManagment)
				commandService.AddCommand("SettingsWizard", "Standard", "Tools",
					ShellSR.ManageSettingCmdText, ShellSR.ManageSettingCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);
			if (iParams.Features.OptionsWindow)
				commandService.AddCommand("Options", "Standard", "Tools",
					ShellSR.ViewOptionsCmdText, ShellSR.ViewOptionsCmdTooltip, (int)ShellIconIndexes.Options, (CommandBehaviour)0);


			#endregion

			#region Help
			commandService.AddCommand("F1Help", "Standard", "Help",
				ShellSR.HelpCmdText, ShellSR.HelpCmdTooltip, (int)ShellIconIndexes.Help, (CommandBehaviour)0);
			commandService.AddCommand("Feedback", "Standard", "Help", ShellSR.FeedbackCmdText,
			  ShellSR.FeedbackCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);
			commandService.AddCommand("SuggestFeature", "Standard", "Help", ShellSR.SuggestFeatureCmdText,
			  ShellSR.SuggestFeatureCmdTooltip, (int)ShellIconIndexes.Nothing,
			  (CommandBehaviour)0);
			commandService.AddCommand("CheckUpdates", "Standard", "Help", ShellSR.CheckUpdatesCmdText,
			  string.Empty, (int)ShellIconIndexes.Nothing,
			  CommandBehaviour.NoKeyMappingAssign);
			commandService.AddCommand("About", "Standard", "Help", ShellSR.AboutCmdText,
			  ShellSR.AboutCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoToolbarRestore);

			#endregion

			// NoCommands and the two undo/redo list popups pass a null category, so they are not
			// tied to any menu category.
			commandService.AddCommand("NoCommands", "Standard", null,
			  ShellSR.NoCommandsCmdText, ShellSR.NoCommandsCmdText, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
			// The four navigation commands have no caption; NextDocView and PrevDocView share
			// SwitchDocView_Invoke, which tells them apart by command name.
			commandService.AddCommand("NextDocView", "Standard", "Window", null, null, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoKeyMappingAssign);
			commandService.AddCommand("PrevDocView", "Standard", "Window", null, null, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoKeyMappingAssign);

			commandService.AddCommand("NextDocument", "Standard", "Window", null, null, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoKeyMappingAssign);
			commandService.AddCommand("PrevDocument", "Standard", "Window", null, null, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoKeyMappingAssign);
			// The list-popup commands are filled from the active document's undo manager by
			// UndoList_Update, and the command name decides undo or redo.
			commandService.AddCommand("UndoListPopup", "Standard", null, null, null, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoKeyMappingAssign | CommandBehaviour.NoStatusbarRestore));
			commandService.AddCommand("RedoListPopup", "Standard", null, null, null, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoKeyMappingAssign | CommandBehaviour.NoStatusbarRestore));

			#region Window
			// Window-state commands are all registered with the Window category; several skip
			// configuration restore.
			commandService.AddCommand("HideWindow", "Standard", "Window", ShellSR.WindowHideCmdText, ShellSR.WindowHideCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("Dockable", "Standard", "Window", ShellSR.WindowDockableCmdText, ShellSR.WindowDockableCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("Tabbed", "Standard", "Window", ShellSR.WindowTabbedCmdText, ShellSR.WindowTabbedCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("AutoHide", "Standard", "Window", ShellSR.WindowAutoHideCmdText, ShellSR.WindowAutoHideCmdTooltip, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("AutoHideAll", "Standard", "Window",
				ShellSR.WindowAutoHideAllCmdText, ShellSR.WindowAutoHideAllCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);

			commandService.AddCommand("NewHorizontalGroup", "Standard", "Window", ShellSR.WindowNewHorizontalGroupCmdText, ShellSR.WindowNewHorizontalGroupCmdTooltip, (int)ShellIconIndexes.WindowGroupLeftRight, CommandBehaviour.NoConfigRestore);

			commandService.AddCommand("NewVerticalGroup", "Standard", "Window",
				ShellSR.WindowNewVerticalGroupCmdText, ShellSR.WindowNewVerticalGroupCmdTooltip, (int)ShellIconIndexes.WindowGroupUpDown,
				CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("NextGroup", "Standard", "Window",
				ShellSR.WindowNextGroupCmdText, ShellSR.WindowNextGroupCmdTooltip, (int)ShellIconIndexes.Nothing,
				CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("PreviousGroup", "Standard", "Window",
				ShellSR.WindowPreviousGroupCmdText, ShellSR.WindowPreviousGroupCmdTooltip, (int)ShellIconIndexes.Nothing,
				CommandBehaviour.NoConfigRestore);

			commandService.AddCommand("CloseAllWindows", "Standard", "Window",
				ShellSR.WindowCloseAllCmdText, ShellSR.WindowCloseAllCmdTooltip, (int)ShellIconIndexes.Close_all,
				CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("ResetWindowsLayout", "Standard", "Window",
				ShellSR.WindowResetLayoutCmdText, ShellSR.WindowResetLayoutCmdTooltip, (int)ShellIconIndexes.Nothing,
				(CommandBehaviour)0);
			commandService.AddCommand("Windows", "Standard", "Window",
				ShellSR.WindowWindowsCmdText, ShellSR.WindowWindowsCmdTooltip, (int)ShellIconIndexes.Nothing,
				CommandBehaviour.NoConfigRestore);
			commandService.AddCommand("Prominent", "Standard", "Window", ShellSR.WindowProminentCmdText, ShellSR.WindowProminentCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign));
			commandService.AddCommand("Rebalance", "Standard", "Window",
				ShellSR.WindowRebalanceCmdText, ShellSR.WindowRebalanceCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign));
			#endregion

			#region Popup
			// Context-menu commands with a null category, used from popups rather than from a
			// top-level menu.
			commandService.AddCommand("CloseAllButThis", "Standard", null, ShellSR.CloseAllButThis, ShellSR.CloseAllButThisTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoToolbarRestore));
			commandService.AddCommand("CopyFullPath", "Standard", null, ShellSR.CopyFullPathCmdText, ShellSR.CopyFullPathCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign));
			commandService.AddCommand("OpenContaningFolder", "Standard", null, ShellSR.OpenContainingFolderCmdText, ShellSR.OpenContainingFolderCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)(CommandBehaviour.NoConfigRestore | CommandBehaviour.NoKeyMappingAssign));
			#endregion

			// Skins
			commandService.AddCommand("SkinMenu", "Standard", "Tools", ShellSR.SkinMenu_DisplayName, null, (int)ShellIconIndexes.Nothing, CommandBehaviour.NoKeyMappingAssign);
			// Skin commands are registered here; no handler for them is bound in this class.
			commandService.AddCommand("SkinSilver", "Standard", "Tools",
				ShellSR.SkinSilverCmdText, ShellSR.SkinSilverCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);
			commandService.AddCommand("SkinBlue", "Standard", "Tools",
				ShellSR.SkinBlueCmdText, ShellSR.SkinBlueCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);
			commandService.AddCommand("SkinBlack", "Standard", "Tools",
				ShellSR.SkinBlackCmdText, ShellSR.SkinBlackCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);
			commandService.AddCommand("SkinWindowsSeven", "Standard", "Tools",
				ShellSR.SkinWindowsSevenCmdText, ShellSR.SkinWindowsSevenCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);
			commandService.AddCommand("SkinOldStyle", "Standard", "Tools",
				ShellSR.SkinOldStyleCmdText, ShellSR.SkinOldStyleCmdTooltip, (int)ShellIconIndexes.Nothing, (CommandBehaviour)0);

			// Commands bars
			commandBarService.AddCommandBar(CommandBarType.Popup, "PopupPlainTextEditor", null, null, -1, false, null, null, Guid.Empty);
			// Fills the plain-text editor popup created on the line above with clipboard,
			// selection and go-to-error commands; the popup must exist before controls are added
			// to it.
			commandBarService.AddBarControl(CommandBarControlType.Command, "Cut", "Standard", "PopupPlainTextEditor", 1010, null);
			commandBarService.AddBarControl(CommandBarControlType.Command, "Copy", "Standard", "PopupPlainTextEditor", 1020, null);
			commandBarService.AddBarControl(CommandBarControlType.Command, "Paste", "Standard", "PopupPlainTextEditor", 1030, null);
			commandBarService.AddBarControl(CommandBarControlType.Command, "SelectAll", "Standard", "PopupPlainTextEditor", 1510, null);
			commandBarService.AddBarControl(CommandBarControlType.Command, "ClearAll", "Standard", "PopupPlainTextEditor", 1520, null);
			commandBarService.AddBarControl(CommandBarControlType.Command, "GoToError", "Standard", "PopupPlainTextEditor", 2010, null);
		}
		#endregion

		#region Command Handlers

		/// <summary>
		/// Binds handlers through this object's ICommandTarget. Each registration pairs an invoke
		/// handler with an optional update handler that sets the command's enabled, visible or text
		/// state; null means the command has no update logic here.
		/// </summary>
		protected void RegisterGenericCommandHandlers()
		{
			ICommandTarget commandTarget = this;
			ShellInitParameters iParams = (ShellInitParameters)this.InitParameters;

			commandTarget.RegisterCommandHandlers("Open", "Standard",
				new CommandHandler(Open_Invoke), null);
			commandTarget.RegisterCommandHandlers("NewFile", "Standard",
				new CommandHandler(NewFile_Invoke), null);
			commandTarget.RegisterCommandHandlers("SaveAs", "Standard",
				new CommandHandler(SaveAs_Invoke), new CommandHandler(SaveAs_Update));
			commandTarget.RegisterCommandHandlers("SaveAll", "Standard",
				new CommandHandler(SaveAll_Invoke), new CommandHandler(SaveAll_Update));

			// Must track the FindReplace check in SetupGenericUI so a handler is never bound to a
			// command that was not created.
			if (iParams.Features.FindReplace)
			{
				commandTarget.RegisterCommandHandlers("Find", "Standard",
					new CommandHandler(Find_Invoke), null);
				commandTarget.RegisterCommandHandlers("Replace", "Standard",
					new CommandHandler(Replace_Invoke), null);
				commandTarget.RegisterCommandHandlers("FindInFiles", "Standard",
					new CommandHandler(FindInFiles_Invoke), null);
				commandTarget.RegisterCommandHandlers("ReplaceInFiles", "Standard",
					new CommandHandler(ReplaceInFiles_Invoke), null);
				commandTarget.RegisterCommandHandlers("ShowFindResults", "Standard",
					new CommandHandler(ShowFindResults_Invoke), null);
				// All three incremental-search commands share one update handler, enabled only
				// when the active editor offers ITextSearchProvider.
				commandTarget.RegisterCommandHandlers("IncSearch", "Standard",
					new CommandHandler(SearchIncremental_Invoke), new CommandHandler(SearchIncremental_Update));
				commandTarget.RegisterCommandHandlers("IncSearchReverse", "Standard",
					new CommandHandler(ReverseSearchIncremental_Invoke), new CommandHandler(SearchIncremental_Update));
				commandTarget.RegisterCommandHandlers("IncSearchFromBegin", "Standard",
					new CommandHandler(SearchIncrementalBegin_Invoke), new CommandHandler(SearchIncremental_Update));

				// register ISearchable
				FindReplaceHelper.RegisterSearch(this);
			}

			commandTarget.RegisterCommandHandlers("ShowStartPage", "Standard",
				new CommandHandler(ShowStartPage_Invoke), null);
			if (iParams.Features.PropertyBrowser)
				commandTarget.RegisterCommandHandlers("ShowProperties", "Standard",
					new CommandHandler(ShowProperties_Invoke), null);
			if (iParams.Features.OutputWindow)
				commandTarget.RegisterCommandHandlers("ShowOutput", "Standard",
					new CommandHandler(ShowOutput_Invoke), null);
			if (iParams.Features.ErrorList)
				commandTarget.RegisterCommandHandlers("ShowErrorList", "Standard",
					new CommandHandler(ShowErrorList_Invoke), null);
			if (iParams.Features.DocumentOutline)
				commandTarget.RegisterCommandHandlers("ShowDocOutline", "Standard",
					new CommandHandler(ShowDocOutline_Invoke), null);

			if (iParams.Features.SettingsManagment)
				commandTarget.RegisterCommandHandlers("SettingsWizard", "Standard",
					new CommandHandler(SettingsWizard_Invoke), null);
			if (iParams.Features.OptionsWindow)
				commandTarget.RegisterCommandHandlers("Options", "Standard",
					new CommandHandler(ToolsOptions_Invoke), null);

			// Undo and redo list popups share both handlers, and each handler uses command.Name to
			// pick the undo or the redo stack.
			commandTarget.RegisterCommandHandlers("UndoListPopup", "Standard",
				new CommandHandler(UndoList_Invoke), new CommandHandler(UndoList_Update));
			commandTarget.RegisterCommandHandlers("RedoListPopup", "Standard",
				new CommandHandler(UndoList_Invoke), new CommandHandler(UndoList_Update));

			// The document-level handlers are registered last and are also reachable through the
			// internal static method, so other command targets can reuse the same set.
			RegisterDocumentCommandHandlers(commandTarget);
		}

		/// <summary>
		/// Registers the undo, redo, clipboard, save and view-switching handlers on any command
		/// target. All of them are static and resolve the active document or window at call time,
		/// so one registration serves whatever document is active.
		/// </summary>
		internal static void RegisterDocumentCommandHandlers(ICommandTarget commandTarget)
		{
			commandTarget.RegisterCommandHandlers("Undo", "Standard",
				new CommandHandler(Undo_Invoke), new CommandHandler(Undo_Update));
			commandTarget.RegisterCommandHandlers("Redo", "Standard",
				new CommandHandler(Redo_Invoke), new CommandHandler(Redo_Update));

			commandTarget.RegisterCommandHandlers("Cut", "Standard",
				new CommandHandler(ClipboardCmd_Invoke), new CommandHandler(ClipboardCmd_Update));
			commandTarget.RegisterCommandHandlers("Copy", "Standard",
				new CommandHandler(ClipboardCmd_Invoke), new CommandHandler(ClipboardCmd_Update));
			commandTarget.RegisterCommandHandlers("Paste", "Standard",
				new CommandHandler(ClipboardCmd_Invoke), new CommandHandler(ClipboardCmd_Update));

			commandTarget.RegisterCommandHandlers("Save", "Standard",
				new CommandHandler(Save_Invoke), new CommandHandler(Save_Update));

			commandTarget.RegisterCommandHandlers("NextDocView", "Standard",
				new CommandHandler(SwitchDocView_Invoke), null);
			commandTarget.RegisterCommandHandlers("PrevDocView", "Standard",
				new CommandHandler(SwitchDocView_Invoke), null);
		}

		/// <summary>
		/// Walks up the Parent chain from child and returns true when it reaches parent, so a
		/// control counts as contained in itself; a null child returns false.
		/// </summary>
		private static bool Contains(Control parent, Control child)
		{
			while (child != null)
			{
				if (child == parent) return true;
				child = child.Parent;
			}

			return false;
		}

		#endregion

		#region Public method

		/// <summary>
		/// Runs the settings wizard modally; it backs the SettingsWizard command and is public so
		/// other code can start it too.
		/// </summary>
		public static void ExecuteSettingsWizard()
		{
			UserSettingsWizard wizard = new UserSettingsWizard();
			wizard.Execute();
		}

		#endregion

		#region CommandsInvoke

		/// <summary>
		/// Opens files chosen in the open dialog, with no initial folder or default filter; the
		/// selected encoding is not used here.
		/// </summary>
		private static void Open_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			Encoding encoding;
			ServiceManager.UIShell.OpenFilesViaOpenDialog(null, out encoding, null);
		}

		private static void NewFile_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ServiceManager.UIShell.ShowNewItemDialog(null, null, (INode)null);
		}

		/// <summary>
		/// Enables Save As when the active document supports IPersistFileFormat or when the project
		/// window is active with a current project, and puts the target's name into the caption.
		/// When it is disabled, the generic SelectedItem text is used instead. The name is
		/// shortened once more to 40 characters before it is formatted into SaveAsCmdText.
		/// </summary>
		private static void SaveAs_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;
			IProjectService projectService = ServiceManager.TryGetService<IProjectService>();
			// Project mode requires all three conditions: a project service exists, its window is
			// the active window, and a current project is set.
			bool projectMode = (projectService != null) && (ServiceManager.Windows.ActiveWindow == projectService.Window)
				&& projectService.CurrentProject != null;
			command.Enabled = (currentDocument != null && currentDocument is IPersistFileFormat) || projectMode;

			string activeItemText = "";
			if (command.Enabled)
			{
				if (projectMode)
				{
					activeItemText = ServiceManager.Projects.CurrentProject.Name;
				}
				else
				{
					activeItemText = FileUtils.GetShortPath(currentDocument.Moniker);
				}
			}
			else
			{
				activeItemText = ShellSR.SelectedItem;
			}
			activeItemText = FileUtils.GetShortPath(activeItemText, 40);

			command.Text = string.Format(CultureInfo.CurrentCulture, ShellSR.SaveAsCmdText, activeItemText);
		}

		/// <summary>
		/// Saves the current project under a new name when the project window is active or no
		/// document is open; otherwise it saves the active document under a new name. It does
		/// nothing when there is neither a current project nor a document.
		/// </summary>
		private static void SaveAs_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IProjectService projectService = ServiceManager.TryGetService<IProjectService>();
			IDocumentService documentService = ServiceManager.Documents;
			IDocument currentDocument = documentService.ActiveDocument;

			if (projectService != null && (currentDocument == null || ServiceManager.Windows.ActiveWindow == projectService.Window)
				&& projectService.CurrentProject != null)
			{
				ServiceManager.UIShell.SaveProject(projectService.CurrentProject, SaveOptions.SaveAs | SaveOptions.RotateCurrentDocumentToProject);
			}
			else if (currentDocument != null)
			{
				documentService.SaveDocument(currentDocument, SaveOptions.SaveAs | SaveOptions.RotateCurrentDocumentToProject, null);
			}
		}

		/// <summary>
		/// Enabled when at least one document is open or at least one project is loaded; either
		/// missing service counts as zero.
		/// </summary>
		private static void SaveAll_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IProjectService projectService = ServiceManager.TryGetService<IProjectService>();
			IDocumentService documentService = ServiceManager.TryGetService<IDocumentService>();
			command.Enabled = (documentService != null && documentService.Count > 0) ||
				(projectService != null && projectService.Projects.Count > 0);
		}

		/// <summary>
		/// A null project asks SaveProject to gather every project and every open document.
		/// </summary>
		private static void SaveAll_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ServiceManager.UIShell.SaveProject(null, SaveOptions.None);
		}

		/// <summary>
		/// When undo applies, the state comes from the OLE undo manager if the document has one:
		/// enabled exactly when a last-undo description can be read with SOk. Otherwise it falls
		/// back to the document's own CanUndo. When undo does not apply, the status is set to
		/// Unsupported.
		/// </summary>
		private static void Undo_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;

			if (IsUndoRedoSupported())
			{
				Devart.Ole.UndoManager.IOleUndoManager undoManager = currentDocument.UndoManager as Devart.Ole.UndoManager.IOleUndoManager;

				if (undoManager == null)
				{
					command.Enabled = currentDocument.CanUndo;
				}
				else
				{
					string desc;
					command.Enabled = undoManager.GetLastUndoDescription(out desc) == NativeResult.SOk;
				}
			}
			else
				status = CommandStatus.Unsupported;
		}

		/// <summary>
		/// Undoes a single step: UndoTo(null) on the OLE manager, or the document's Undo when there
		/// is no manager.
		/// </summary>
		private static void Undo_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;

			if (IsUndoRedoSupported())
			{
				Devart.Ole.UndoManager.IOleUndoManager undoManager = (Devart.Ole.UndoManager.IOleUndoManager)currentDocument.UndoManager;

				if (undoManager == null)
				{
					currentDocument.Undo();
				}
				else
				{
					undoManager.UndoTo(null);
				}
			}
			else
				status = CommandStatus.Unsupported;
		}

		/// <summary>
		/// The redo counterpart of Undo_Update, reading the last-redo description and falling back
		/// to CanRedo.
		/// </summary>
		private static void Redo_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;

			if (IsUndoRedoSupported())
			{
				Devart.Ole.UndoManager.IOleUndoManager undoManager = currentDocument.UndoManager as Devart.Ole.UndoManager.IOleUndoManager;

				if (undoManager == null)
				{
					command.Enabled = currentDocument.CanRedo;
				}
				else
				{
					string desc;
					command.Enabled = undoManager.GetLastRedoDescription(out desc) == NativeResult.SOk;
				}
			}
			else
				status = CommandStatus.Unsupported;
		}

		/// <summary>
		/// Redoes a single step through RedoTo(null) or the document's own Redo.
		/// </summary>
		private static void Redo_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;

			if (IsUndoRedoSupported())
			{
				Devart.Ole.UndoManager.IOleUndoManager undoManager = (Devart.Ole.UndoManager.IOleUndoManager)currentDocument.UndoManager;

				if (undoManager == null)
				{
					currentDocument.Redo();
				}
				else
				{
					undoManager.RedoTo(null);
				}
			}
			else
				status = CommandStatus.Unsupported;
		}

		/// <summary>
		/// The four find and replace handlers differ only in the SearchMode passed to
		/// FindReplaceHelper.
		/// </summary>
		private static void Find_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			FindReplaceHelper.StartSearch(SearchMode.Find);
		}

		private static void Replace_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			FindReplaceHelper.StartSearch(SearchMode.Replace);
		}

		private static void FindInFiles_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			FindReplaceHelper.StartSearch(SearchMode.FindInFiles);
		}

		private static void ReplaceInFiles_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			FindReplaceHelper.StartSearch(SearchMode.ReplaceInFiles);
		}

		/// <summary>
		/// Starts a forward incremental search on the active editor's search target. The flags
		/// passed are reverse=false and from-beginning=false; the two sibling handlers pass (true,
		/// false) and (false, true). The status is set to Supported even when no editor is active.
		/// </summary>
		private static void SearchIncremental_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ITextSearchProvider editor = ServiceManager.TextEditors.ActiveEditor as ITextSearchProvider;
			if (editor != null)
				FindReplaceHelper.StartIncrementalSearch(editor.SearchTarget as ISearchable, false, false);
			status = CommandStatus.Supported;
		}

		private static void ReverseSearchIncremental_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ITextSearchProvider editor = ServiceManager.TextEditors.ActiveEditor as ITextSearchProvider;
			if (editor != null)
				FindReplaceHelper.StartIncrementalSearch(editor.SearchTarget as ISearchable, true, false);
			status = CommandStatus.Supported;
		}

		private static void SearchIncrementalBegin_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ITextSearchProvider editor = ServiceManager.TextEditors.ActiveEditor as ITextSearchProvider;
			if (editor != null)
				FindReplaceHelper.StartIncrementalSearch(editor.SearchTarget as ISearchable, false, true);
			status = CommandStatus.Supported;
		}

		/// <summary>
		/// Enabled only when the active editor implements ITextSearchProvider.
		/// </summary>
		private static void SearchIncremental_Update(ICommand command, ref CommandStatus status, object instance)
		{
			ITextSearchProvider editor = ServiceManager.TextEditors.ActiveEditor as ITextSearchProvider;
			command.Enabled = (editor != null);
		}

		/// <summary>
		/// Activates the start page only when that tool window can be found.
		/// </summary>
		private static void ShowStartPage_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IToolWindow startPageWindow = ServiceManager.Windows.FindToolWindow(ToolWindows.StartPage);
			if (startPageWindow != null)
				startPageWindow.Activate();
		}

		/// <summary>
		/// These Show* handlers activate their service's window directly; they are bound only when
		/// the matching feature flag is set.
		/// </summary>
		private static void ShowProperties_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ServiceManager.PropertyBrowser.Window.Activate();
		}

		private static void ShowOutput_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ServiceManager.Output.Window.Activate();
		}

		private static void ShowErrorList_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ServiceManager.ErrorList.Window.Activate();
		}

		/// <summary>
		/// Activates the document outline window when it can be found.
		/// </summary>
		private static void ShowDocOutline_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IToolWindow startPageWindow = ServiceManager.Windows.FindToolWindow(ToolWindows.Outline);
			if (startPageWindow != null)
				startPageWindow.Activate();
		}

		/// <summary>
		/// Shows the results window with no new result set; the true argument is passed straight to
		/// ShowResults.
		/// </summary>
		private static void ShowFindResults_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			FindReplaceHelper.ShowResults((SearchResults)null, true);
		}

		private static void SettingsWizard_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ExecuteSettingsWizard();
		}

		/// <summary>
		/// Opens the options editor, passing the invocation argument when it is a string and null
		/// otherwise.
		/// </summary>
		private static void ToolsOptions_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ServiceManager.Options.EditOptions(instance as string);
		}

		/// <summary>
		/// Rebuilds the popup list from the OLE undo manager each time it updates. The list is
		/// cleared, then the enumerator is read one unit at a time and every description that
		/// returns SOk is added. The command is enabled and visible only when at least one entry
		/// was added, so documents without an OLE undo manager hide the popup.
		/// </summary>
		private static void UndoList_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;

			if (IsUndoRedoSupported())
			{
				bool enabled = false;
				Devart.Ole.UndoManager.IOleUndoManager undoManager = currentDocument.UndoManager as Devart.Ole.UndoManager.IOleUndoManager;
				if (undoManager != null)
				{
					IListCommand list = command as IListCommand;
					if (list != null)
					{
						list.Items.Clear();

						Devart.Ole.UndoManager.IEnumOleUndoUnits undoUnits;
						int result;
						if (command.Name == "UndoListPopup")
							result = undoManager.EnumUndoable(out undoUnits);
						else
							result = undoManager.EnumRedoable(out undoUnits);

						if (result == NativeResult.SOk)
						{
							Devart.Ole.UndoManager.IOleUndoUnit[] units = new Devart.Ole.UndoManager.IOleUndoUnit[1];
							int fetched;
							// The loop stops on the first fetch that does not return SOk or
							// returns no unit; units whose description fails are skipped but still
							// consume their place in the stack.
							while (undoUnits.Next(1, units, out fetched) == NativeResult.SOk && fetched > 0)
							{
								string desc;
								if (units[0].GetDescription(out desc) == NativeResult.SOk)
									list.Items.Add(desc);
							}
						}
						enabled = (list.Items.Count > 0);
					}
				}
				command.Enabled = enabled;
				command.Visible = enabled;
			}
			else
				status = CommandStatus.Unsupported;
		}

		/// <summary>
		/// Undoes or redoes everything from the top of the stack down to the selected list entry.
		/// For example, SelectedIndex 2 fetches three units and calls UndoTo on the third, which
		/// rolls back three steps. The active view's repainting is suspended for the whole batch.
		/// </summary>
		private static void UndoList_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;
			Devart.Ole.UndoManager.IOleUndoManager undoManager = currentDocument.UndoManager as Devart.Ole.UndoManager.IOleUndoManager;

			if (undoManager != null)
			{
				IListCommand list = command as IListCommand;
				Devart.Ole.UndoManager.IEnumOleUndoUnits undoUnits;
				bool Undo = command.Name == "UndoListPopup";
				int result;
				if (Undo)
					result = undoManager.EnumUndoable(out undoUnits);
				else
					result = undoManager.EnumRedoable(out undoUnits);

				if (result == NativeResult.SOk)
				{
					Control control = currentDocument.Window.ActiveView.Control as Control;
					if (control != null)
						UnsafeNativeMethods.SendMessage(control.Handle, UnsafeNativeMethods.WM_SETREDRAW, 0, 0);
					// SelectedIndex counts from the top of the list, so SelectedIndex + 1 units
					// cover the entries from the top through the selected one.
					Devart.Ole.UndoManager.IOleUndoUnit[] units = new Devart.Ole.UndoManager.IOleUndoUnit[list.SelectedIndex + 1];
					int fetched;
					if (undoUnits.Next(units.Length, units, out fetched) == NativeResult.SOk && fetched > 0)
					{
						if (Undo)
							undoManager.UndoTo(units[units.Length - 1]);
						else
							undoManager.RedoTo(units[units.Length - 1]);
					}
					if (control != null)
					{
						// Redraw is re-enabled and Invalidate(true) repaints the control and its
						// children once, because no paint was done while redraw was off.
						UnsafeNativeMethods.SendMessage(control.Handle, UnsafeNativeMethods.WM_SETREDRAW, 1, 0);
						control.Invalidate(true);
					}
				}
			}
		}

		/// <summary>
		/// Decides which control the command acts on and reports its clipboard state. A focused
		/// text editor wins; otherwise it is the active document view's control or the active tool
		/// window's hosted control, if either implements IClipboardUser. Non-editor targets count
		/// only when their control contains the focus. When there is no target, the status is
		/// Unsupported.
		/// </summary>
		private static void ClipboardCmd_Update(ICommand command, ref CommandStatus status, object instance)
		{
			// find out who to send command to
			bool clipboardUserByTextEditor = false;
			IClipboardUser obj = null;
			ITextEditor editor = null;
			// The text editor service is queried only when it is already loaded, so an update does
			// not force it to be created.
			if (ServiceManager.IsServiceLoaded(typeof(ITextEditorService)))
				editor = ServiceManager.TextEditors.ActiveEditor;
			if (editor != null && ((Control)editor).Focused)
			{
				obj = editor;
				clipboardUserByTextEditor = true;
			}
			else
			{
				IWindow activeWindow = ServiceManager.Windows.ActiveWindow;
				if (activeWindow is IDocumentWindow && ((IDocumentWindow)activeWindow).ActiveView != null)
					obj = ((IDocumentWindow)activeWindow).ActiveView.Control as IClipboardUser;
				else if (activeWindow is IToolWindow)
					obj = ((IToolWindow)activeWindow).HostedControl as IClipboardUser;
			}

			// define the command status
			bool enabled = false;

			// A document view whose control is itself a text editor is treated like the focused
			// editor and skips the focus check.
			clipboardUserByTextEditor |= (obj is ITextEditor);

			if (obj != null && (clipboardUserByTextEditor || (obj as Control).ContainsFocus))
			{
				// Only Paste, Copy and Cut are bound to this handler; any other name leaves
				// enabled false while still reporting Supported.
				switch (command.Name)
				{
					case "Paste":
						enabled = obj.CanPaste;
						break;

					case "Copy":
						enabled = obj.CanCopy;
						break;

					case "Cut":
						enabled = obj.CanCut;
						break;
				}

				command.Visible = true;
				command.Enabled = enabled;
				status = CommandStatus.Supported;
			} else
				status = CommandStatus.Unsupported;
		}

		/// <summary>
		/// Resolves the target the same way as ClipboardCmd_Update, minus the focus and
		/// loaded-service checks, and calls Paste, Copy or Cut according to the command name.
		/// </summary>
		private static void ClipboardCmd_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			// find out who to send command to
			IClipboardUser obj = null;
			ITextEditor editor = ServiceManager.TextEditors.ActiveEditor;
			if (editor != null && ((Control)editor).Focused)
			{
				obj = editor;
			}
			else
			{
				IWindow activeWindow = ServiceManager.Windows.ActiveWindow;
				if (activeWindow is IDocumentWindow && ((IDocumentWindow)activeWindow).ActiveView != null)
					obj = ((IDocumentWindow)activeWindow).ActiveView.Control as IClipboardUser;
				else if (activeWindow is IToolWindow)
					obj = ((IToolWindow)activeWindow).HostedControl as IClipboardUser;
			}

			// do execute command
			string commandName = command.Name;
			status = CommandStatus.Supported;
			if (obj != null)
			{
				if (commandName == "Paste")
					obj.Paste();
				else if (commandName == "Copy")
					obj.Copy();
				else if (commandName == "Cut")
					obj.Cut();
			}
			else
				status = CommandStatus.Unsupported;
		}

		/// <summary>
		/// When the project window is active the document is ignored and the command targets the
		/// current project. A document can be saved when it is modified, or when it is new and its
		/// moniker is a file document. The caption takes the shortened moniker, or the name for a
		/// new document or when the moniker shortens to empty.
		/// </summary>
		private static void Save_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;
			IProject currentProject = null;
			IProjectService projectService = ServiceManager.TryGetService<IProjectService>();
			if (projectService != null)
			{
				currentProject = projectService.CurrentProject;
				if (ServiceManager.Windows.ActiveWindow == projectService.Window)
					currentDocument = null;
			}

			bool enabled = false;
			bool visible = true;
			string text = "";
			if (currentDocument != null)
			{
				enabled = currentDocument != null &&
					(currentDocument.Modified || ((currentDocument.IsNew) && (ServiceManager.Documents.IsFileDocument(currentDocument.Moniker))));
				if (enabled)
				{
					text = FileUtils.GetShortPath(currentDocument.IsNew ? currentDocument.Name : currentDocument.Moniker, 40);
					if (currentDocument != null && string.IsNullOrEmpty(text))
					{
						text = FileUtils.GetShortPath(currentDocument.Name, 40);
					}
				}
			}
			else if (currentProject != null)
			{
				text = FileUtils.GetShortPath(currentProject.Name, 40);
				enabled = (currentProject.IsNew || currentProject.Modified);
				// In project mode the command is hidden when a non-null invocation argument is not
				// an IProjectItem.
				visible = instance == null || instance is IProjectItem;
			}

			command.Text = ShellSR.SaveFileCmdText + " " + text;
			command.Enabled = enabled;
			command.Visible = visible;
		}

		/// <summary>
		/// Uses the same target choice as Save_Update: the active document unless the project
		/// window is active, otherwise the current project; with neither there is nothing to save.
		/// </summary>
		private static void Save_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;
			IProject currentProject = null;
			IProjectService projectService = ServiceManager.TryGetService<IProjectService>();
			if (projectService != null)
			{
				currentProject = projectService.CurrentProject;
				if (ServiceManager.Windows.ActiveWindow == projectService.Window)
					currentDocument = null;
			}

			if (currentDocument != null)
				ServiceManager.Documents.SaveDocument(currentDocument, SaveOptions.None, null);
			else if (currentProject != null)
				ServiceManager.UIShell.SaveProject(currentProject, SaveOptions.None);
		}

		/// <summary>
		/// Moves the active view to the next or previous visible view of the active document,
		/// wrapping at both ends. For example, with 3 views, active index 1 and NextDocView, it
		/// tries 2, then wraps to 0. The loop runs count-1 times, so when no other view is visible
		/// it stops on the last index it tried.
		/// </summary>
		private static void SwitchDocView_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDocumentWindow activeDocWindow = ServiceManager.Windows.ActiveWindow as IDocumentWindow;
			if (activeDocWindow == null)
			{
				status = CommandStatus.Unsupported;
				return;
			}

			IDocumentViewCollection views = activeDocWindow.Document.Views;
			int count = views.Count;
			int viewIndex = -1;
			// The linear search leaves viewIndex at -1 when the active view is not in the
			// collection; the first step then moves it to 0, or, stepping back, to count-2.
			for (int i = 0; i < count; i++)
			{
				if (activeDocWindow.ActiveView == views[i])
				{
					viewIndex = i;
					break;
				}
			}
			int step = (command.Name == "NextDocView") ? 1 : -1;
			for (int i = 1; i < count; i++)
			{
				viewIndex += step;
				// Wrap-around: passing the end returns to 0, and going below 0 adds count.
				if (viewIndex >= count)
					viewIndex = 0;
				else if (viewIndex < 0)
					viewIndex += count;

				if (views[viewIndex].Visible)
					break;
			}
			activeDocWindow.ActiveView = views[viewIndex];
		}

		/// <summary>
		/// Undo and redo apply only when the active document belongs to the active window, directly
		/// or as an IDependedDocument whose parent document's window is active. The object casts
		/// force reference comparison across the window interfaces.
		/// </summary>
		private static bool IsUndoRedoSupported()
		{
			IDocument currentDocument = ServiceManager.Documents.ActiveDocument;
			IWindow activeWindow = ServiceManager.Windows.ActiveWindow;
			if (currentDocument == null || activeWindow == null)
				return false;
			if ((object)currentDocument.Window == (object)activeWindow)
				return true;
			IDependedDocument dependedDocument = currentDocument as IDependedDocument;
			if (dependedDocument == null)
				return false;
			return dependedDocument.ParentDocument != null && (object)dependedDocument.ParentDocument.Window == (object)activeWindow;
		}

		#endregion

		/// <summary>
		/// All setup is deferred to InitializeCore and SetupUI; the constructor only passes the
		/// parameters to the base.
		/// </summary>
		public Shell(ShellInitParameters parameters): base(parameters) { }

		/// <summary>
		/// Maps each service id (Guid) to the MemoryStream read from the cache file. Entries are
		/// removed as services consume them, so what is left belongs to services that have not been
		/// created yet.
		/// </summary>
		private Hashtable serviceCache = new Hashtable();

		/// <summary>
		/// Derived shells may return a caption for the open dialog; null or empty falls back to the
		/// resource caption.
		/// </summary>
		protected virtual string OpenFileDialogCaption
		{
			get { return null; }
		}

		/// <summary>
		/// Creates the config folder under the user's application-data folder when it is missing.
		/// The ServiceCreated handler is attached before base.InitializeCore, so services created
		/// during base initialization also reach OnServiceCreated. The integrity check runs last.
		/// </summary>
		public override void InitializeCore()
		{
			configFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ((ShellInitParameters)this.InitParameters).ConfigFolderName);
			if (!Directory.Exists(configFolderPath))
				Directory.CreateDirectory(configFolderPath);
			Tracer.WriteStartLine();
			ServiceManager.ServiceCreated += new ServiceCreatedEventHandler(OnServiceCreated);
			base.InitializeCore();

			CheckIntegrity();
		}

		/// <summary>
		/// Adds this shell under the IUIShell GUID after the base services; RecreateCore calls it
		/// again after clearing all services.
		/// </summary>
		protected override void RegisterCoreServices()
		{
			base.RegisterCoreServices();
			ServiceManager.AddService(typeof(IUIShell).GUID, this);
		}

		/// <summary>
		/// Empty hook called at the end of InitializeCore for derived shells.
		/// </summary>
		protected virtual void CheckIntegrity() { }

		/// <summary>
		/// Resets to a clean core: removes every service, unloads every module and re-registers
		/// only the core services. The module manager is captured first because removing services
		/// would make it unreachable through ServiceManager.
		/// </summary>
		protected virtual void RecreateCore()
		{
			ModuleManager moduleManager = (ModuleManager)ServiceManager.Modules;
			ServiceManager.RemoveAllServices();
			moduleManager.UnloadAllModules();
			RegisterCoreServices();
		}

		/// <summary>
		/// Registers factories keyed by interface GUID, so each service is built on first request.
		/// </summary>
		protected override void RegisterObjectsWithGuid()
		{
			base.RegisterObjectsWithGuid();
			RegisterObjectWithGuid(typeof(IMessageService).GUID,
				new ObjectCreator(CreateMessageService));
			RegisterObjectWithGuid(typeof(IPopupService).GUID,
				new ObjectCreator(CreatePopupService));
			RegisterObjectWithGuid(typeof(IVisualStyleService).GUID,
				new ObjectCreator(CreateVisualStyleService));
		}

		private object CreateMessageService()
		{
			return new MessageService();
		}

		/// <summary>
		/// The popup service is the command-bar service itself, so both ids resolve to the same
		/// object.
		/// </summary>
		private object CreatePopupService()
		{
			return ServiceManager.GetService(typeof(ICommandBarService));
		}
		private object CreateVisualStyleService()
		{
			return new VisualStyleService();
		}
	
		/// <summary>
		/// Leaves an empty file at the cache path and opens it for writing: an existing file is
		/// deleted and OpenWrite creates it anew, while a missing one is created and closed first.
		/// </summary>
		private FileStream CreateCacheFile()
		{
			string fileName = Path.Combine(ConfigFolder, CacheFileName);
			if (File.Exists(fileName))
				File.Delete(fileName);
			else
				File.Create(fileName).Close();
			return File.OpenWrite(fileName);
		}

		/// <summary>
		/// Returns null instead of throwing when no cache file exists; InternalLoadUICache reads
		/// that as a failed load.
		/// </summary>
		private FileStream OpenChacheFile()
		{
			string fileName = Path.Combine(ConfigFolder, CacheFileName);
			if (File.Exists(fileName))
				return File.OpenRead(fileName);
			return null;
		}

		/// <summary>
		/// Loads the UI cache and rebuilds it once on failure. A false result or an exception
		/// clears the partly filled table, makes every loaded ICacheable service discard its data
		/// and writes a new cache with the core recreated. It then loads again. An exception on the
		/// second attempt becomes a MessageException; a second false result only clears the table.
		/// </summary>
		protected void LoadUICache()
		{
			bool flag = false;
			try
			{
				flag = !InternalLoadUICache();
			}
			catch (Exception e)
			{
				Tracer.WriteException(e);
				flag = true;
			}
			finally
			{
				if (flag)
					ClearServiceCache();
			}

			if (flag)
			{
				foreach (Guid serviceId in ServiceManager.ListServices())
				{
					if (ServiceManager.IsServiceLoaded(serviceId))
					{
						ICacheable service = ServiceManager.GetService(serviceId) as ICacheable;
						if (service != null)
							service.DiscardLoadedData();
					}
				}

				// recreateCore=true runs SetupUI to produce fresh data and then tears the services
				// down, so the second load starts from newly created services.
				CreateUICache(true);
				GC.Collect();
				try
				{
					flag = !InternalLoadUICache();
				}
				catch (Exception e)
				{
					flag = true;
					Tracer.WriteException(e);
					throw new MessageException(ErrorsRes.AppStartupFailed, e);
				}
				finally
				{
					if (flag)
						ClearServiceCache();
				}
			}
		}

		/// <summary>
		/// Reads the file into serviceCache and hands each entry to services that are already
		/// loaded. The layout is the header, the application code, then any number of entries (a
		/// ServiceCacheInfo followed by its stream) and the end marker. A wrong magic, version,
		/// code or end marker returns false; services created later get their entry through
		/// OnServiceCreated.
		/// </summary>
		private bool InternalLoadUICache()
		{
			FileStream fileStream = OpenChacheFile();

			if (fileStream == null)
				return false;

			try
			{
				ServiceCacheFileHeader header = (ServiceCacheFileHeader)StreamHelper.ReadStructure(fileStream, typeof(ServiceCacheFileHeader));

				if (header.Magic != CacheFileMagic || header.Version != CacheFileVersion)
					return false;

				if (StreamHelper.ReadInt(fileStream) != GetApplicationCode())
					return false;

				int cacheInfoSize = Marshal.SizeOf(typeof(ServiceCacheInfo));
				// An entry is read only while more than one ServiceCacheInfo's size remains.
				// Anything shorter must be the end marker, which is why running out of data before
				// the marker counts as failure.
				while (fileStream.Position + cacheInfoSize < fileStream.Length)
				{
					ServiceCacheInfo cacheInfo = (ServiceCacheInfo)StreamHelper.ReadStructure(fileStream, typeof(ServiceCacheInfo));
					serviceCache[cacheInfo.ServiceId] = StreamHelper.ReadStream(fileStream);
				}

				if (fileStream.Position >= fileStream.Length)
					return false;

				if (StreamHelper.ReadInt(fileStream) != CacheFileEnd)
					return false;

				// Entries for services not yet created stay in the table until OnServiceCreated
				// claims them.
				foreach (Guid serviceId in ServiceManager.ListLoadedServices())
					LoadServiceCache(serviceId, ServiceManager.GetService(serviceId));
			}
			finally
			{
				if (fileStream != null)
					fileStream.Close();
			}
			return true;
		}

		/// <summary>
		/// Closes every remaining stream before emptying the table; the loop only reads the keys,
		/// so clearing afterwards is required.
		/// </summary>
		private void ClearServiceCache()
		{
			foreach (Guid serviceId in serviceCache.Keys)
			{
				MemoryStream stream = serviceCache[serviceId] as MemoryStream;
				if (stream != null)
				{
					stream.Close();
					stream.Dispose();
				}
			}
			serviceCache.Clear();
		}

		/// <summary>
		/// Lets the modules build their UI, then writes the cache in the layout InternalLoadUICache
		/// expects. Only services that are loaded and implement ICacheable are written; one whose
		/// SaveToCache throws is logged and left out, and the others are still written. The finally
		/// block recreates the core even when writing fails.
		/// </summary>
		protected void CreateUICache(bool recreateCore)
		{
			ModuleManager moduleManager = (ModuleManager)ServiceManager.Modules;
			try
			{
				moduleManager.SetupUI();
				FileStream fileStream = CreateCacheFile();
				ServiceCacheFileHeader header = new ServiceCacheFileHeader(CacheFileMagic, CacheFileVersion);
				StreamHelper.WriteStructure(fileStream, header);
				StreamHelper.WriteInt(fileStream, GetApplicationCode());
				foreach (Guid serviceId in ServiceManager.ListServices())
				{
					// skip unloaded
					ICacheable service = ServiceManager.TryGetService(serviceId) as ICacheable;
					if (service != null)
					{
						MemoryStream stream = new MemoryStream();
						try
						{
							service.SaveToCache(stream);
						}
						catch(Exception e)
						{
							Tracer.WriteException(e);
							continue;
						}
						// The entry header records the stream's length so the loader can read
						// exactly that many bytes back.
						ServiceCacheInfo cacheInfo = new ServiceCacheInfo(serviceId, (int)stream.Length);
						StreamHelper.WriteStructure(fileStream, cacheInfo);
						StreamHelper.WriteStream(fileStream, stream);
						stream.Close();
					}
				}
				StreamHelper.WriteInt(fileStream, CacheFileEnd);
				fileStream.Close();
			}
			finally
			{
				if (recreateCore)
					RecreateCore();
			}
		}
		
		/// <summary>
		/// Gives a service its cached stream at most once: after LoadFromCache the stream is closed
		/// and removed, whether it succeeded or not. Exceptions go to
		/// ServiceManager.HandleException instead of propagating.
		/// </summary>
		private void LoadServiceCache(Guid serviceId, object service)
		{
			if (service is ICacheable)
			{
				MemoryStream stream = serviceCache[serviceId] as MemoryStream;
				if (stream != null)
				{
					try
					{
						((ICacheable)service).LoadFromCache(stream);
					}
					catch (Exception e)
					{
						ServiceManager.HandleException(this, e);
					}
					finally
					{
						stream.Close();
						stream.Dispose();
						serviceCache.Remove(serviceId);
					}
				}
			}
		}

		/// <summary>
		/// Identifies the application and build that wrote a cache. The hashes of the IDE type, IDE
		/// major.minor version, application name, product version and build type are combined, so a
		/// change in any of them almost always changes the code and causes the file to be rebuilt.
		/// The arithmetic is unchecked, so overflow wraps instead of throwing.
		/// </summary>
		protected virtual int GetApplicationCode()
		{
			// warning! code depends on names of serializable objects, so be careful if object class name are changed!
			int ide = IdeType.ToString().GetHashCode();
			int idever = new Version(IdeVersion.Major, IdeVersion.Minor).GetHashCode();
			int appName = ApplicationName.GetHashCode();
			// A missing product version string hashes as an empty string instead of failing.
			int productver = (ProductInfo.GetString(ProductInfoString.ProductVersion) ?? string.Empty).GetHashCode();
			int buildType = ProductInfo.BuildType.ToString().GetHashCode();
			return unchecked(ide * idever ^ appName * productver ^ buildType ^ 331865858);
		}

		public override string ConfigFolder
		{
			get { return configFolderPath; }
		}

		/// <summary>
		/// Empty; shell teardown happens elsewhere.
		/// </summary>
		public void Unload()
		{
		}

		/// <summary>
		/// The GetService calls force these four services to be created and their results are
		/// discarded. The "Standard" group is registered before SetupGenericUI adds commands to it.
		/// </summary>
		public override void SetupUI()
		{
			base.SetupUI();
			ServiceManager.GetService(typeof(IOptionService));
			ServiceManager.GetService(typeof(IWindowService));
			ServiceManager.GetService(typeof(IOutputService));
			ServiceManager.GetService(typeof(IDocumentService));
			ServiceManager.Commands.RegisterCommandGroup("Standard", typeof(ShellBase).GUID);
			SetupGenericUI();
		}

		protected virtual void RegisterCommandHandlers()
		{
			RegisterGenericCommandHandlers();
		}

		/// <summary>
		/// Every new service first receives its cached data. When the image repository appears and
		/// a "BarManager" global exists, that bar manager takes the repository's image list.
		/// </summary>
		protected virtual void OnServiceCreated(Guid serviceId, object service)
		{
			LoadServiceCache(serviceId, service);
			if (serviceId == typeof(IImageRepository).GUID && ServiceManager.Globals.GetVariableExists("BarManager"))
			{
				SetupImagesForBarManager(service);
			}
		}

		private void SetupImagesForBarManager(object service)
		{
			(ServiceManager.Globals["BarManager"] as DevExpress.XtraBars.BarManager).Images = ((IImageRepository)service).ImageList;
		}

		#region IUIShell Members

		/// <summary>
		/// The mode is fixed; assigning any value throws InvalidOperationException.
		/// </summary>
		public virtual GUIMode GUIMode
		{
			get { return GUIMode.VisualStudioWindows; }
			set
			{
				throw new InvalidOperationException("The GUI mode changing is not allowed.");
			}
		}

		/// <summary>
		/// With project support, it first tries to open the path as a project and returns true if
		/// that works. Otherwise, or when the project attempt fails, it opens the file in an editor
		/// and returns whether a window resulted.
		/// </summary>
		public bool OpenFile(string filePath, Encoding encoding)
		{
			if (((ShellInitParameters)this.InitParameters).Features.ProjectSupport)
			{
				IProjectWorkspace projectWorkspace = (IProjectWorkspace)ServiceManager.Projects;
				if (projectWorkspace != null)
				{
					if (projectWorkspace.OpenProject(filePath))
						return true;
				}
			}
			return OpenEditor(filePath, null, Guid.Empty, encoding, null, null) != null;
		}

		/// <summary>
		/// Returns true at once when the path names a project that is already loaded and not new.
		/// Otherwise the open projects are closed first, and a refusal to close aborts with false.
		/// The path is then turned into a new project, with an error message shown when that fails.
		/// </summary>
		public bool OpenProject(string projectFilePath)
		{
			if (!((ShellInitParameters)this.InitParameters).Features.ProjectSupport) return false;
			// avoid exceptions in command                        
			if (string.IsNullOrEmpty(projectFilePath))
				return false;
			IProjectService projects = ServiceManager.Projects;
			if (projects == null)
				return false;
			IProject project = projects.Projects[projectFilePath];
			if (project != null && !project.IsNew)
				return true;
			if (!CloseProject(null, SaveOptions.None))
				return false;
			project = projects.CreateProject(Guid.Empty, projectFilePath, false);
			if (project == null)
			{
				ServiceManager.Messages.ShowError(null, string.Format(CultureInfo.CurrentCulture, ShellSR.FileCouldNotBeOpenedAsProject, projectFilePath));
				return false;
			}
			return this.OpenProject(project);
		}

		/// <summary>
		/// Already-open projects succeed without change; otherwise the current projects are closed
		/// before this one is added to the workspace.
		/// </summary>
		public bool OpenProject(IProject project)
		{
			if (!((ShellInitParameters)this.InitParameters).Features.ProjectSupport) return false;
			if (project == null)
				return false;
			IProjectWorkspace projectWorkspace = (IProjectWorkspace)ServiceManager.Projects;
			if (projectWorkspace == null)
				return false;
			if (projectWorkspace.IsProjectOpened(project))
				return true;
			if (!CloseProject(null, SaveOptions.None))
				return false;
			return projectWorkspace.AddProject(project);
		}

		/// <summary>
		/// Creates or finds the document for the moniker and returns its activated window, or null.
		/// A moniker that is open as a project is refused with a message. An existing window is
		/// switched to the named view, and a view name that maps to no view throws
		/// ArgumentException. A new window is created when the document has none.
		/// </summary>
		public IDocumentWindow OpenEditor(string moniker, string viewName, Guid factoryId, Encoding encoding, IHierarchy hierarchy, INode node)
		{
			AbstractDocumentService documentService = ServiceManager.Documents as AbstractDocumentService;
			if (documentService == null)
				return null;

			IProjectService projectService = ServiceManager.Projects;
			if (projectService != null && projectService.Projects[moniker] != null)
			{
				ServiceManager.Messages.ShowCustomMessage(null, String.Format(CultureInfo.CurrentCulture, ShellSR.FileOpenedAsProject, moniker),
					null, new string[] { GlossaryRes.OkButton }, 0, 0, MessageBoxIcon.Asterisk);
				return null;
			}

			IDocument doc = documentService.InternalCreateDocument(moniker, ref viewName, factoryId, false, encoding, hierarchy, node, false);
			if (doc == null)
				return null;
			IDocumentWindow window = doc.Window;
			if (window == null)
				window = ServiceManager.Windows.CreateDocumentWindow(doc);
			else if (!string.IsNullOrEmpty(viewName))
			{
				IDocumentView view = doc.Views[doc.MapLogicalView(viewName)];
				if (view == null)
					throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Invalid argument \"{0}\" in method \"{1}\".", "viewName", "OpenEditor"));
				window.ActiveView = view;
			}
			window.Activate();
			return window;
		}

		/// <summary>
		/// Builds one batch for SaveItems. A given project contributes itself plus each document
		/// whose item is set and whose hierarchy is that project. A null project contributes every
		/// project, when project support is on, and every open document.
		/// </summary>
		public bool SaveProject(IProject project, SaveOptions saveOptions)
		{
			DocumentService documentService = (DocumentService)ServiceManager.Documents;
			ArrayList itemInfos = new ArrayList();
			IProjectService projectService = ((ShellInitParameters)this.InitParameters).Features.ProjectSupport ? ServiceManager.Projects : null;
			if (project != null)
				itemInfos.Add(new ItemSaveInfo(project, saveOptions, null));
			else if (projectService != null)
			{
				foreach (IProject p in projectService.Projects)
					itemInfos.Add(new ItemSaveInfo(p, saveOptions, null));
			}

			foreach (IDocument doc in documentService)
			{
				if (project == null || (doc.Item != null && doc.Hierarchy == project))
					itemInfos.Add(new ItemSaveInfo(doc, saveOptions, null));
			}

			return documentService.SaveItems(itemInfos, saveOptions, false, false);
		}

		/// <summary>
		/// Asks the workspace to remove its projects, returning false if that is refused. It then
		/// collects every open project and document and passes them to SaveItems with both flags
		/// true, unlike SaveProject. With no document service it returns true.
		/// </summary>
		public bool CloseProject(IProject project, SaveOptions saveOptions)
		{
			project = null;
			DocumentService documentService = (DocumentService)ServiceManager.TryGetService<IDocumentService>();
			ArrayList itemInfos = new ArrayList();
			if (documentService == null)
			{
				if (project == null)
					return true;
				throw new InvalidOperationException("Document service is not initialized.");
			}

			IProjectWorkspace projectWorkspace = null;
			if (((ShellInitParameters)this.InitParameters).Features.ProjectSupport && ServiceManager.IsServiceLoaded(typeof(IProjectService)))
				projectWorkspace = (IProjectWorkspace)ServiceManager.Projects;
			if (projectWorkspace != null)
			{
				if (!projectWorkspace.RemoveProject(null))
					return false;
				if (project != null)
					itemInfos.Add(new ItemSaveInfo(project, saveOptions, null));
				else
				{
					foreach (IProject p in ((IProjectService)projectWorkspace).Projects)
						itemInfos.Add(new ItemSaveInfo(p, saveOptions, null));
				}
			}

			foreach (IDocument doc in documentService)
			{
				if (project == null || (doc.Item != null && doc.Hierarchy == project))
					itemInfos.Add(new ItemSaveInfo(doc, saveOptions, null));
			}

			return documentService.SaveItems(itemInfos, saveOptions, true, true);
		}

		/// <summary>
		/// Fills the dialog parameters from the arguments, lets UpdateNewItemDialogInitParams
		/// adjust them, and returns what the dialog reports.
		/// </summary>
		public bool ShowNewItemDialog(string[] groups, IProject project, INode folder)
		{
			NewItemFormInitParams initParams = new NewItemFormInitParams();
			initParams.Groups = groups;
			initParams.Project = project;
			initParams.Node = folder;
			UpdateNewItemDialogInitParams(ref initParams);
			return NewItemForm.Show(ref initParams);
		}

		/// <summary>
		/// With a project the dialog is an "add to project" form with no categories and an Add
		/// button; without one it is the general new-file form with categories and a Create button.
		/// Each case sets its own help keyword.
		/// </summary>
		protected virtual void UpdateNewItemDialogInitParams(ref NewItemFormInitParams initParams)
		{
			if (initParams.Project != null)
			{
				initParams.DialogCaption = string.Format(CultureInfo.CurrentCulture, ShellSR.NewItemForm_TextProject, initParams.Project.Name);
				initParams.ButtonNewText = GlossaryRes.AddButton;
				initParams.ShowCategories = false;
				// F1 help support
				initParams.HelpKeyword = CommonHelpKeywords.AddNewFileForm;
			}
			else
			{
				initParams.DialogCaption = ShellSR.NewFileForm_Text;
				initParams.ButtonNewText = GlossaryRes.CreateButton;
				initParams.ShowCategories = true;
				// F1 help support
				initParams.HelpKeyword = CommonHelpKeywords.NewItemForm;
			}
		}

		/// <summary>
		/// Shows a multi-select open dialog whose filter comes from the document service. It
		/// returns trimmed file names and the chosen encoding, or null when cancelled or when the
		/// document service is missing. The folder of the first selected file becomes the new
		/// default directory.
		/// </summary>
		public string[] SelectDocumentFilesViaOpenDialog(string initialDirectory, out Encoding encoding, string defaultFileFilter)
		{
			string[] result = null;
			encoding = null;
			DocumentService documentService = ServiceManager.Documents as DocumentService;
			if (documentService != null)
			{
				CustomFileDialog dialog = new CustomFileDialog();
				dialog.FileDialogType = FileDialogType.OpenDialog;
				dialog.Filter = documentService.GetOpenDialogFilter(FilterUsages.Read
					| FilterUsages.ProjectItem);
				int filterIndex = 1;
				// Selects the filter entry whose pattern matches the default filter's pattern,
				// ignoring case. For example, with "Text|*.txt|All|*.*" and a default of
				// "Any|*.*", the match is at i=3 and the index is 3/2+1 = 2. FilterIndex counts
				// from 1, so no match leaves the first entry.
				if (!string.IsNullOrEmpty(defaultFileFilter))
				{
					string[] defaultFilterItems = defaultFileFilter.Split('|');
					if (defaultFilterItems.Length > 1)
					{
						string[] filterItems = dialog.Filter.Split('|');
						for (int i = 1; i < filterItems.Length; i = i + 2)
						{
							if (String.Compare(filterItems[i], defaultFilterItems[1], true, CultureInfo.InvariantCulture) == 0)
							{
								filterIndex = i / 2 + 1;
								break;
							}
						}
					}
				}
				dialog.FilterIndex = filterIndex;
				dialog.Multiselect = true;
				dialog.RestoreDirectory = true;
				dialog.InitialDirectory = initialDirectory ?? documentService.DefaultFileDirectory;
				string fileDialogCaption = OpenFileDialogCaption;
				if (string.IsNullOrEmpty(fileDialogCaption))
					fileDialogCaption = ShellSR.OpenFileDialogCaption;
				dialog.Title = fileDialogCaption;

				// The window service's modal mode is entered before the dialog and always left in
				// the finally block, even when ShowDialog throws. Without that service the main
				// window owns the dialog.
				IWindowService window = ServiceManager.TryGetService<IWindowService>();
				if (window != null)
					window.EnterModalMode(IntPtr.Zero);
				DialogResult res;
				try
				{
					res = dialog.ShowDialog(window != null ? window.DialogOwner : (IWin32Window)ServiceManager.MainWindow);
				}
				finally
				{
					if (window != null)
						window.LeaveModalMode();
				}
				if (res == DialogResult.OK)
				{
					encoding = dialog.Encoding;
					int count = dialog.FileNames.Length;
					result = new string[count];
					for (int i = 0; i < count; i++)
					{
						result[i] = dialog.FileNames[i].Trim();
					}
					documentService.DefaultFileDirectory = Path.GetDirectoryName(result[0]);
				}
			}
			return result;
		}

		/// <summary>
		/// Opens each selected file in order and stops at the first one that fails. UI context
		/// changes are suspended for the batch and always resumed.
		/// </summary>
		public void OpenFilesViaOpenDialog(string initialDirectory, out Encoding encoding, string defaultFileFilter)
		{
			string[] fileNames = SelectDocumentFilesViaOpenDialog(initialDirectory, out encoding, defaultFileFilter);
			if (fileNames != null)
			{
				ServiceManager.UIContexts.SetUIContextChangesSuspense(true);
				try
				{
					foreach (string fileName in fileNames)
						if (!OpenFile(fileName, encoding))
							break;
				}
				finally
				{
					ServiceManager.UIContexts.SetUIContextChangesSuspense(false);
				}
			}
		}

		#endregion
	}
	#endregion
}
