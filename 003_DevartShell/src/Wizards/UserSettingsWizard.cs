/*
 * Runs a wizard that exports the user's settings to a file, imports them from a file, or resets
 * them, choosing the page sequence from the selected action type. Pages talk to the wizard through
 * named properties via SetProperty and GetProperty, and CanShowPage allows only the page-to-page
 * steps listed for the current action. Setting a new action type clears the chosen file name and
 * reloads the starting folder from the registry. On execution the folder is remembered and the
 * action runs through UserSettingsManager. Any error callback turns the result message into a
 * failure report and refreshes the finish page if it is showing.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Microsoft.Win32;

using Devart.Shell.Wizard;
using Devart.Shell.Utils;

#endregion

namespace Devart.Shell.Wizards
{
  using WizardPage = Devart.Shell.Wizard.WizardPage;
  using Wizard = Devart.Shell.Wizard.Wizard;

  internal sealed class UserSettingsWizard : Wizard
  {
    /// <summary>
    /// Page IDs used both to register pages and to check navigation. One page class is registered
    /// under several IDs, and the ID is what tells the steps apart.
    /// </summary>
    public const string PageMainSettings         = "PageMainSettings";
    public const string PageSaveSettingsExport   = "PageSaveSettingsExport";
    public const string PageSaveSettingsImport   = "PageSaveSettingsImport";
    public const string PageSaveSettingsReset    = "PageSaveSettingsReset";
    public const string PageSettingsSelectionExport = "PageSettingsSelectionExport";
    public const string PageSettingsSelectionImport = "PageSettingsSelectionImport";
    public const string PageSettingsResetFinish  = "PageSettingsResetFinish";
    public const string PageSettingsImportFinish = "PageSettingsImportFinish";
    public const string PageSettingsExportFinish = "PageSettingsExportFinish";
    
    /// <summary>
    /// Property names that pages pass to SetProperty and GetProperty. Only GetProperty answers the
    /// two NewSettings names, and only SetProperty accepts WizardPropertyUserSettings.
    /// </summary>
    public const string WizardPropertyActionType                = "WizardPropertyActionType";
    public const string WizardPropertySettingsPath              = "WizardPropertySettingsPath";
    public const string WizardPropertySettingsFileName          = "WizardPropertySettingsFileName";
    public const string WizardPropertyNewSettingsPath           = "WizardPropertyNewSettingsPath";
    public const string WizardPropertyNewSettingsFileName       = "WizardPropertyNewSettingsFileName";
    public const string WizardPropertySettingsNeedSave          = "WizardPropertySettingsNeedSave";
    public const string WizardPropertyUserSettings              = "WizardPropertyUserSettings";
    public const string WizardPropertyExecutionFinishEvent      = "WizardPropertyExecutionFinishEvent";

    /// <summary>
    /// Folder and file for the export, and for the backup taken before an import or reset. They are
    /// filled from the registry, the save dialog, pages, or IsPageValid.
    /// </summary>
    private string        currentSettingsPath;
    private string        currentSettingsFileName;
    /// <summary>
    /// Folder and file of the settings file to import. Only the open dialog in ShowSettingsDialog
    /// sets them.
    /// </summary>
    private string        newSettingsPath;
    private string        newSettingsFileName;
    private ActionType    actionType;
    /// <summary>
    /// When false, no backup is written, the recent folder is not saved and the save pages skip
    /// file-name validation.
    /// </summary>
    private bool          needSaveCurrentSettings = true;
    private List<UserSettingInfo>     userSettings;
    /// <summary>
    /// Starts true and is cleared by the error handler. Nothing here sets it back, so from then on
    /// ResultMessage returns errorMessage.
    /// </summary>
    private bool          operationSuccess = true;
    private string        errorMessage;
    /// <summary>
    /// True while the save-page file name still needs validating. IsPageValid clears it once
    /// validation succeeds.
    /// </summary>
    private bool          checkFileName = true;
    private UserSettingsProcessErrorHandler errorHandler;

    public UserSettingsWizard()
    {
      this.Name             = "UserSettingsWizard";
      this.Caption          = ShellSR.UserSettingsWizard_Caption;
      this.actionText       = ShellSR.ExecuteCmdText;
      // The same delegate is passed to every UserSettingsManager call, so all errors land in one
      // handler.
      this.errorHandler     = new UserSettingsProcessErrorHandler(UserSettingsManager_OnErrorOccured);
      // Chooses the starting folder before any page is shown.
      this.InitSettingsPath();
    }

    public bool CheckFileName
    {
      get { return this.checkFileName; }
      set { this.checkFileName = value; }
    }
    
    public bool ShowSettingsDialog(DialogType dialogType, string path, string fileName)
    {
      // The open dialog picks the file to import; the save dialog picks the file to write.
      FileDialog fileDialog = dialogType == DialogType.OpenDialog ?
         (FileDialog)new OpenFileDialog() : new SaveFileDialog() ;

      fileDialog.InitialDirectory = path;
      fileDialog.FileName = fileName;
      fileDialog.Filter = GlossaryRes.UserSettingsFileFilter + "|" + GlossaryRes.AnyFileFilter;
      fileDialog.FilterIndex = 1;
      
      DialogResult dlgResult;
      IWindowService windowService = ServiceManager.TryGetService<IWindowService>();

      // Modal mode is entered only when a window service exists, and it is always left in finally,
      // even if ShowDialog throws. Without the service, the main window owns the dialog.
      if (windowService != null)
        windowService.EnterModalMode(IntPtr.Zero);
      try
      {
        dlgResult = fileDialog.ShowDialog(windowService != null ? windowService.DialogOwner : ServiceManager.MainWindow);
      }
      finally
      {
        if (windowService != null)
          windowService.LeaveModalMode();
      }
      if (dlgResult == DialogResult.OK)
      {
        // Splits the chosen full name into folder and file. Cancelling leaves all fields as they
        // were and returns false.
        if (dialogType == DialogType.OpenDialog)
          FileUtils.DecomposePath(fileDialog.FileName, out this.newSettingsPath, out this.newSettingsFileName);
        else
          FileUtils.DecomposePath(fileDialog.FileName, out this.currentSettingsPath, out this.currentSettingsFileName);
        return true;
      }
      return false;
    }
    
    /// <summary>
    /// Handlers are added through SetProperty with WizardPropertyExecutionFinishEvent and read back
    /// through GetProperty.
    /// </summary>
    public event EventHandler<StringEventArgs> ExecutionFinish;

    /// <summary>
    /// Per-user key that holds the last folder used. CreateSubKey in InitSettingsPath and
    /// SaveRecentPath creates it when it is missing.
    /// </summary>
    private static string RecentSettingsPathKey
    {
      get { return ServiceManager.Shell.RegistryRoot + @"Dialogs\Wizards"; }
    }
    
    /// <summary>
    /// Key whose UserSettingsFolder value gives the default folder when no recent one is stored.
    /// </summary>
    private static string DefaultSettingsPathKey
    {
      get { return ServiceManager.Shell.RegistryRoot + @"Folders\"; }
    }

    /// <summary>
    /// Opened under HKEY_LOCAL_MACHINE in GetCurrentSettings, and returned as a string for the
    /// UserSettings property.
    /// </summary>
    private static string UserSettingsKey
    {
      get { return ServiceManager.Shell.RegistryRoot + @"UserSettings"; }
    }
    
    private string CurrentSettingsFullPath 
    {
      get 
      {
        // A relative result is resolved against the process's current directory. Example: an empty
        // folder and file my.settings combine to my.settings, which GetFullPath turns into a full
        // path under the current directory. A null folder or file name makes Path.Combine throw
        // ArgumentNullException.
        string path = Path.Combine(this.currentSettingsPath, this.currentSettingsFileName);
        if (!Path.IsPathRooted(path))
          path = Path.GetFullPath(path);
        return path;
      }
    }
    
    private string NewSettingsFullPath 
    {
      // Unlike CurrentSettingsFullPath, this path is not made absolute.
      get { return Path.Combine(this.newSettingsPath, this.newSettingsFileName); }
    }

    /// <summary>
    /// Lookup order is the recent folder first; if that is empty, the default folder; if that does
    /// not exist (a null value included), the user's Personal folder. A recent folder is used
    /// without checking that it exists.
    /// </summary>
    private void InitSettingsPath()
    {
      string pathRegistryKey = RecentSettingsPathKey;
      RegistryKey softwareKey = null;
      try
      {
        softwareKey = Registry.CurrentUser.CreateSubKey(pathRegistryKey);
        currentSettingsPath = softwareKey.GetValue("UserSettingsFolder") as string;
        if (String.IsNullOrEmpty(currentSettingsPath))
        {
          softwareKey = Registry.CurrentUser.CreateSubKey(DefaultSettingsPathKey);
          currentSettingsPath = softwareKey.GetValue("UserSettingsFolder") as string;
          if (!Directory.Exists(currentSettingsPath))
            currentSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
      }
      finally
      {
        if (softwareKey != null)
          softwareKey.Close();
      }
    }
    
    /// <summary>
    /// Writes currentSettingsPath as the recent folder only when current settings are being saved
    /// and the stored value differs.
    /// </summary>
    private void SaveRecentPath()
    {
      if (!this.needSaveCurrentSettings)
        return;

      RegistryKey softwareKey = null;
      try
      {
        softwareKey = Registry.CurrentUser.CreateSubKey(RecentSettingsPathKey);
        string value = softwareKey.GetValue("UserSettingsFolder") as string;
        if (String.IsNullOrEmpty(value) || value != this.currentSettingsPath)
          softwareKey.SetValue("UserSettingsFolder", this.currentSettingsPath);
      }
      finally
      {
        if (softwareKey != null)
          softwareKey.Close();
      }
    }

    #region Properties

    public override void SetProperty(string propertyName, object value)
    {
      // The action type goes through OnActionTypeChanging, so a real change also clears the file
      // name and reloads the folder. Names not listed here are ignored. Each call with the
      // finish-event name adds another handler rather than replacing one.
      if (propertyName == WizardPropertyActionType)
        OnActionTypeChanging((ActionType)value);
      else if (propertyName == WizardPropertySettingsPath)
        this.currentSettingsPath = value.ToString();
      else if (propertyName == WizardPropertySettingsFileName)
        this.currentSettingsFileName = value.ToString();
      else if (propertyName == WizardPropertySettingsNeedSave)
        this.needSaveCurrentSettings = (bool)value;
      else if (propertyName == WizardPropertyUserSettings)
        this.userSettings = (List<UserSettingInfo>)value;
      else if (propertyName == WizardPropertyExecutionFinishEvent)
        this.ExecutionFinish += (EventHandler<StringEventArgs>)value;
    }
    
    public override object GetProperty(string propertyName)
    {
      // Any name not matched below returns null.
      object result = null;

      // UserSettings yields the registry key path, not the list. ResultMessage builds the success
      // text on demand while operationSuccess is true and otherwise returns the stored
      // errorMessage. VisibleOpenResult is always false.
      if (propertyName == WizardPropertyActionType)
        result = this.actionType;
      else if (propertyName == WizardPropertySettingsPath)
        result = this.currentSettingsPath;
      else if (propertyName == WizardPropertySettingsFileName)
        result = this.currentSettingsFileName;
      else if (propertyName == WizardPropertyNewSettingsPath)
        result = this.newSettingsPath;
      else if (propertyName == WizardPropertyNewSettingsFileName)
        result = this.newSettingsFileName;
      else if (propertyName == WizardPropertySettingsNeedSave)
        result = this.needSaveCurrentSettings;
      else if (propertyName == "UserSettings")
        result = UserSettingsWizard.UserSettingsKey;
      else if (propertyName == WizardPropertyExecutionFinishEvent)
        result = this.ExecutionFinish;
      else if (propertyName == "ResultMessage")
        result = operationSuccess ? GenerateOperationResultMessage(operationSuccess, null) : errorMessage;
      else if (propertyName == "VisibleOpenResult")
        result = false;

      return result;
    }
    
    public override bool IsPropertySupported(string propertyName)
    {
      // Reports support only for VisibleOpenResult.
      return propertyName == "VisibleOpenResult";
    }

    #endregion
    
    #region Forward and Backward Direction

    private bool ProcessForwardDirection(string currentPageId, string candidateId)
    {
      // No current page means the wizard is choosing its first page, which is always allowed.
      if (String.IsNullOrEmpty(currentPageId))
        return true;
      
      // Steps onto a finish page are accepted whatever the action type. The action-specific
      // helpers below never allow them.
      if (currentPageId == PageSettingsSelectionImport && candidateId == PageSettingsImportFinish ||
          currentPageId == PageSettingsSelectionExport && candidateId == PageSettingsImportFinish ||
          currentPageId == PageSaveSettingsImport      && candidateId == PageSettingsImportFinish ||
          currentPageId == PageSaveSettingsExport      && candidateId == PageSettingsExportFinish ||
          currentPageId == PageSaveSettingsReset       && candidateId == PageSettingsResetFinish)
        return true;
      
      // Full forward chains: Export goes Main, SettingsSelectionExport, SaveSettingsExport,
      // ExportFinish. Import goes Main, SaveSettingsImport, SettingsSelectionImport, ImportFinish.
      // Reset goes Main, SaveSettingsReset, ResetFinish. Any other pair, or an action type
      // matching none of the three, is refused.
      if (actionType == ActionType.Export)
        return ProcessForwardExportAction(currentPageId, candidateId);
      else if (actionType == ActionType.Import)
        return ProcessForwardImportAction(currentPageId, candidateId);
      else if (actionType == ActionType.Reset)
        return ProcessForwardResetAction(currentPageId, candidateId);

      return false;
    }

    private static bool ProcessForwardExportAction(string currentPageId, string candidateId)
    {
      if (currentPageId == PageMainSettings && candidateId == PageSettingsSelectionExport ||
          currentPageId == PageSettingsSelectionExport && candidateId == PageSaveSettingsExport)
        return true;

      return false;
    }
    
    private static bool ProcessForwardImportAction(string currentPageId, string candidateId)
    {
      if (currentPageId == PageMainSettings && candidateId == PageSaveSettingsImport ||
          currentPageId == PageSaveSettingsImport && candidateId == PageSettingsSelectionImport)
        return true;

      return false;
    }
    
    private static bool ProcessForwardResetAction(string currentPageId, string candidateId)
    {
      if (currentPageId == PageMainSettings && candidateId == PageSaveSettingsReset)
        return true;

      return false;
    }

    private bool ProcessBackwardDirection(string currentPageId, string candidateId)
    {
      // Backward steps mirror the forward chain for the current action. No step leaves a finish
      // page backward, and an unmatched action type refuses every step.
      if (actionType == ActionType.Export)
        return ProcessBackwardExportAction(currentPageId, candidateId);
      else if (actionType == ActionType.Import)
        return ProcessBackwardImportAction(currentPageId, candidateId);
      else if (actionType == ActionType.Reset)
        return ProcessBackwardResetAction(currentPageId, candidateId);

      return false;
    }

    private static bool ProcessBackwardExportAction(string currentPageId, string candidateId)
    {
      if (currentPageId == PageSettingsSelectionExport && candidateId == PageMainSettings ||
          currentPageId == PageSaveSettingsExport      && candidateId == PageSettingsSelectionExport)
        return true;

      return false;
    }

    private static bool ProcessBackwardImportAction(string currentPageId, string candidateId)
    {
      // For import, the selection page goes back to the save page, and the save page goes back to
      // the main page.
      if (currentPageId == PageSettingsSelectionImport && candidateId == PageSaveSettingsImport ||
          currentPageId == PageSaveSettingsImport      && candidateId == PageMainSettings)
        return true;
      
      return false;
    }

    private static bool ProcessBackwardResetAction(string currentPageId, string candidateId)
    {
      if (currentPageId == PageSaveSettingsReset && candidateId == PageMainSettings)
        return true;
      
      return false;
    }

    #endregion
    
    protected override UISequenceSteps GetUISequenceStep(string pageId)
    {
      // Decided by the current page, not by the pageId argument. Any page between the main page
      // and a finish page counts as Started and finish pages count as Completed. Anything else,
      // such as the main page, is left to the base class.
      if (base.CurrentPageId == PageSettingsSelectionExport ||
          base.CurrentPageId == PageSettingsSelectionImport ||
          base.CurrentPageId == PageSaveSettingsExport      ||
          base.CurrentPageId == PageSaveSettingsReset       ||
          base.CurrentPageId == PageSaveSettingsImport)
        return UISequenceSteps.Started;
      if (base.CurrentPageId == PageSettingsImportFinish   ||
          base.CurrentPageId == PageSettingsExportFinish   || 
          base.CurrentPageId == PageSettingsResetFinish)
        return UISequenceSteps.Completed;
      return base.GetUISequenceStep(pageId);
    }

    #region Base class implementation

    protected override void RegisterPages()
    {
      // SaveSettingsPage and FinishPage are registered three times and SettingsSelectionPage
      // twice, each time under its own ID and help keyword, so one page class serves several
      // actions.
      base.RegisterPage(typeof(MainSettingsPage),     PageMainSettings,
                        ShellSR.PageMainSettingsCaption, ShellSR.PageMainSettingsDescription,
                        CommonHelpKeywords.StartSettingsPage);
      
      base.RegisterPage(typeof(SaveSettingsPage),     PageSaveSettingsReset,
                        ShellSR.PageSaveSettingsCaption, ShellSR.PageSaveSettingsDescription,
                        CommonHelpKeywords.SaveSettingsPageReset);
      
      base.RegisterPage(typeof(SettingsSelectionPage),PageSettingsSelectionExport,
                        ShellSR.PageSettingsSelectionCaptionExport, ShellSR.PageSettingsSelectionDescriptionExport,
                        CommonHelpKeywords.SettingsSelectionPageExport);
      
      base.RegisterPage(typeof(SaveSettingsPage),     PageSaveSettingsExport,
                        ShellSR.PageSaveSettingsCaption, ShellSR.PageSaveSettingsDescription,
                        CommonHelpKeywords.SaveSettingsPageExport);
      
      base.RegisterPage(typeof(SaveSettingsPage),     PageSaveSettingsImport,
                        ShellSR.PageSaveSettingsCaption, ShellSR.PageSaveSettingsDescription,
                        CommonHelpKeywords.SaveSettingsPageImport);
      
      base.RegisterPage(typeof(SettingsSelectionPage),PageSettingsSelectionImport,
                        ShellSR.PageSettingsSelectionCaptionImport, ShellSR.PageSettingsSelectionDescriptionImport,
                        CommonHelpKeywords.SettingsSelectionPageImport);

      base.RegisterPage(typeof(FinishPage),           PageSettingsImportFinish,
                        ShellSR.PageSettingsImportFinish, ShellSR.FinishPage_Description,
                        CommonHelpKeywords.SettingsFinishPageImport);
      
      base.RegisterPage(typeof(FinishPage),           PageSettingsExportFinish,
                        ShellSR.PageSettingsExportFinish, ShellSR.FinishPage_Description,
                        CommonHelpKeywords.SettingsFinishPageExport);
      
      base.RegisterPage(typeof(FinishPage),           PageSettingsResetFinish,
                        ShellSR.PageSettingsResetFinish, ShellSR.FinishPage_Description,
                        CommonHelpKeywords.SettingsFinishPageReset);
    }

    protected override bool CanShowPage(bool forward, string currentPageId, string candidateId)
    {
      // Backward and forward moves are checked against separate tables of allowed steps.
      if (!forward)
        return ProcessBackwardDirection(currentPageId, candidateId);

      return ProcessForwardDirection(currentPageId, candidateId);
    }

    protected override void DoExecuteInternal()
    {
      // The folder is recorded before the action runs, so it is saved even if the action then
      // reports errors.
      this.SaveRecentPath();

      // An action type matching none of the cases runs nothing.
      switch (this.actionType)
      {
        case ActionType.Export :
          ProcessExportOperation();
          break;
        case ActionType.Import :
          ProcessImportOperation();
          break;
        case ActionType.Reset :
          ProcessResetOperation();
          break;
      }
    }

    protected override bool IsPageValid(string pageId)
    {
      // Base validation must pass first. Only the three save-settings pages add a file check.
      if (!base.IsPageValid(pageId))
        return false;
      
      if (pageId == PageSaveSettingsReset || pageId == PageSaveSettingsExport || pageId == PageSaveSettingsImport)
      {
        // If the name is already validated or no backup is wanted, the page is valid without
        // touching the file name.
        if (!this.checkFileName || !this.needSaveCurrentSettings)
          return true;

        Exception fileNameEx = null;
        try
        {
          string settingsPath = CurrentSettingsFullPath;
          // ValidateFile may rewrite settingsPath through ref. Success clears checkFileName so
          // later calls skip the check, and the possibly changed path is split back into folder
          // and file.
          this.checkFileName = !base.ValidateFile(ref settingsPath, false);
          if (!this.checkFileName)
          {
            this.currentSettingsPath = Path.GetDirectoryName(settingsPath);
            this.currentSettingsFileName = Path.GetFileName(settingsPath);
            // A name without an extension gets .settings. Example: a validated name backup in
            // folder D becomes backup.settings in D.
            if (!Path.HasExtension(this.currentSettingsFileName))
              this.currentSettingsFileName += ".settings";
          }
        }
        catch (ArgumentException ex)
        {
          fileNameEx = ex;
        }
        catch (System.Security.SecurityException ex)
        {
          fileNameEx = ex;
        }
        catch (NotSupportedException ex)
        {
          fileNameEx = ex;
        }
        catch (PathTooLongException ex)
        {
          fileNameEx = ex;
        }
        // Path errors are shown as a warning. The result still comes from checkFileName, so an
        // error thrown before ValidateFile succeeds leaves the page invalid.
        if (fileNameEx != null)
          ServiceManager.Messages.ShowWarning(null, fileNameEx.Message);
        return !this.checkFileName;
      }
      
      return true;
    }

    #endregion

    #region Internals

    private void ProcessImportOperation()
    {
      // With saving on, the current registry settings are first exported to the backup file. Then
      // the entries chosen in userSettings are imported from the selected file.
      if (this.needSaveCurrentSettings)
        UserSettingsManager.ExportSettings(this.CurrentSettingsFullPath, GetCurrentSettings(), errorHandler);
      
      UserSettingsManager.ImportSettings(this.NewSettingsFullPath, userSettings, errorHandler);
    }

    private void ProcessExportOperation()
    {
      // Export writes the selected userSettings to the current file. No backup step applies.
      UserSettingsManager.ExportSettings(this.CurrentSettingsFullPath, userSettings, errorHandler);
    }

    private void ProcessResetOperation()
    {
      // Read once and used for both the backup and the reset, so both act on the same list.
      List<UserSettingInfo> currentSettings = GetCurrentSettings();

      if (this.needSaveCurrentSettings)
        UserSettingsManager.ExportSettings(this.CurrentSettingsFullPath, currentSettings, errorHandler);

      UserSettingsManager.ResetSettings(currentSettings, errorHandler);
    }

    private static List<UserSettingInfo> GetCurrentSettings()
    {
      List<UserSettingInfo> result = null;

      // Reads from HKEY_LOCAL_MACHINE, not the per-user hive used for folders. A missing key gives
      // a null key, which using accepts and the manager receives as it is.
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UserSettingsWizard.UserSettingsKey))
        result = UserSettingsManager.GetSettingsFromRegistry(key);

      return result;
    }

    private void OnActionTypeChanging(ActionType newType)
    {
      // Only a real change clears the file name and reloads the starting folder, so a name picked
      // for one action does not carry over. The import-source path is kept.
      if (actionType != newType)
      {
        this.actionType = newType;
        this.currentSettingsFileName = null; 
        this.InitSettingsPath();
      }
    }
    
    private void UserSettingsManager_OnErrorOccured(UserSettingInfo info, IUserSettings controller, System.Exception ex, ref bool cancel)
    {
      // A callback with neither a controller nor an exception gets cancel set to false and does
      // not count as a failure.
      if (controller == null && ex == null)
      {
        cancel = false;
        return;
      }
      
      // Any other callback marks the run failed and leaves cancel as the caller passed it.
      this.operationSuccess = false;
      this.errorMessage = GenerateOperationResultMessage( false, ex);
      // If the finish page is current, it is told to reload and then reloads its state at once, so
      // it shows the new error message.
      WizardPage finishPage = base.CurrentPage as FinishPage;
      if (finishPage != null)
      {
        finishPage.NextTimeReload();
        finishPage.LoadState();
      }
    }
    
    private string GenerateOperationResultMessage(bool success, Exception ex)
    {
      string message = null; 
      // Example: a failed export whose exception message is 'Access denied' gives the fail text, a
      // newline, the full export path, a blank line, then 'Access denied'. Reset, or any action
      // other than export or import, adds no path.
      if (actionType == ActionType.Export)
      {
        message = success ? ShellSR.UserSettingsSuccessExportedTo : ShellSR.UserSettingsFailExportedTo;
        message += Environment.NewLine + this.CurrentSettingsFullPath;
      }
      else if (actionType == ActionType.Import)
      {
        message = success ? ShellSR.UserSettingsSuccessImportedFrom : ShellSR.UserSettingsFailImportedFrom;
        message += Environment.NewLine + this.NewSettingsFullPath;
      }
      else
      {
        message = success ? ShellSR.UserSettingsSuccessReset : ShellSR.UserSettingsFailReset;
      }

      if (ex != null)
        message += Environment.NewLine + Environment.NewLine + ex.Message;

      return message;

    }
    #endregion
  }
}
