/*
 * Checks a web service for a newer product version and manages a downloaded installer. Its state
 * is kept in an UpdateOptionGroup stored under the shell's registry root and loaded once by the
 * static constructor. CheckUpdatesStartup limits automatic checks by the date of the last check.
 * CheckUpdates saves that date and asks an HttpHandler for the latest version; a newer version
 * leads to ShowUpdateManager, which gets file info and opens ProductUpdateForm. The static
 * checkUpdatesStarted flag is raised when a check begins and cleared when it finishes, fails or is
 * cancelled. CheckNewProductAvailable later offers to run a previously downloaded installer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Text;
using Microsoft.Win32;
using Devart.Common.LicensingCore;
using Devart.Shell.Controls;
using Devart.Shell.Utils;

namespace Devart.Shell {
  public class UpdateHelper {

    /// <summary>
    /// Shared by all checks. CheckUpdatesStarted also reports true while ProductUpdateForm is
    /// downloading.
    /// </summary>
    private static bool checkUpdatesStarted = false;
    private static UpdateOptionGroup optionsUpdate;

    static UpdateHelper() {
      // Loading reads ServiceManager.Shell.RegistryRoot, so UpdateHelper can only be used once the
      // shell service is set.
      optionsUpdate = UpdateOptionGroup.LoadUpdateOptions();
    }

    public static bool IsShellRegistered(IProductInfo productInfo) {
      // A null argument falls back to the shell's own product info. Without a ShellBase shell, the
      // product counts as unregistered.
      if (productInfo == null)
        productInfo = ServiceManager.Shell.ProductInfo;
      ShellBase core = ServiceManager.Shell as ShellBase;
      return core != null ? core.IsRegisteredProduct(productInfo) : false;
    }

    public static bool CheckUpdatesStarted {
      get {
        return checkUpdatesStarted || ProductUpdateForm.IsDownloading;
      }
    }

    #region CheckUpdatesStartup
    public static void CheckUpdatesStartup(IProductInfo productInfo) {
      bool canCheckUpdatesStartup = true;
      // The date is written with ToShortDateString and read with DateTime.Parse, both in the
      // current culture. A string that won't parse is ignored and the check runs.
      string startupTimeString = (string)optionsUpdate.GetValue("LastCheckUpdates");
      if (!string.IsNullOrEmpty(startupTimeString)) {
        DateTime? lastCheckUpdates = null;
        try {
          lastCheckUpdates = DateTime.Parse(startupTimeString);
        }
        catch (FormatException) { }
        if (lastCheckUpdates != null) {
          // Professional builds check every 3 days, others every 7. Only a date is stored, so it
          // counts from midnight. Example: a date stored 3 days ago, read at 10:00, gives 3 days
          // 10 hours, which is not under 3, so a Professional build checks.
          if (DateTime.Now - lastCheckUpdates < TimeSpan.FromDays(productInfo.BuildType == BuildType.Professional ? 3 : 7)) {
            canCheckUpdatesStartup = false;
          }
        }
      }
      if (canCheckUpdatesStartup) {
          CheckUpdates(productInfo, true);
      }
    }
    #endregion

    #region CheckUpdates
    public static void CheckUpdates(IProductInfo productInfo, bool silent) {
      checkUpdatesStarted = true;

      // The date is saved before the request, so a failed or cancelled check still counts toward
      // the interval.
      optionsUpdate.SetValue("LastCheckUpdates", DateTime.Now.ToShortDateString());
      UpdateOptionGroup.SaveUpdateOptions(optionsUpdate);

      string productSiteCode = productInfo.GetString(ProductInfoString.WebSiteCode);

      HttpHandler handler = new HttpHandler();
      // Runs when the version reply arrives. A cancel, or a shell that is unloading, ends the
      // check quietly.
      handler.DownloadStringCompleted += delegate(object sender, DownloadCompletedEventArgs<string> e) {
        if (e.Cancelled || ServiceManager.IsUnloading) {
          checkUpdatesStarted = false;
          return;
        }
        if (e.Error != null) {
          // A silent check adds the error to the error list when one exists. Otherwise the error
          // is shown in a message box titled with the product name.
          if (silent && ServiceManager.ErrorList != null) {
            StringBuilder errorText = new StringBuilder(e.Error.Message);
            errorText.AppendLine();
            errorText.AppendLine(ShellSR.ProductUpdate_ExpectedError);

            Error error = new Error(null, ErrorCategory.Message, errorText.ToString(), string.Empty, new TextSpan());
            ServiceManager.ErrorList.Add(error);
          }
          else {
            ServiceManager.Messages.ShowError(ServiceManager.MainWindow, e.Error.Message, productInfo.GetString(ProductInfoString.Name));
          }
          checkUpdatesStarted = false;
          return;
        }

        string latestVersion = e.Result;
        Version serverVersion;
        try {
          // The reply must be a version string such as "5.1.2". A parse failure clears the flag
          // and rethrows out of the handler.
          serverVersion = new Version(latestVersion);
        }
        catch {
          checkUpdatesStarted = false;
          throw;
        }
        // Only a strictly higher server version goes on; ShowUpdateManager then clears the flag.
        if (serverVersion > productInfo.Version) {
          ShowUpdateManager(productInfo, productSiteCode, latestVersion, optionsUpdate);
        }
        else {
          checkUpdatesStarted = false;
          if (!silent) {
            ServiceManager.Messages.ShowMessage(
              ServiceManager.MainWindow, ShellSR.ProductUpdate_LatestVersionMessage, productInfo.GetString(ProductInfoString.Name));
          }
        }
      };

      ILaysenseInfo li = productInfo as ILaysenseInfo;
      // The key-info flag is set when the product has ILaysenseInfo and its status is not Valid.
      bool requiresKeyInfo = li != null && li.LaysenseStatus != LicenseStatus.Valid;
      ShellBase core = ServiceManager.Shell as ShellBase;
      // The per-user ProductID goes with the request, or null when the shell is not a ShellBase.
      handler.GetLatestVersionAsync(ServiceManager.Shell, productSiteCode, productInfo.BuildType,
        productInfo.GetString(ProductInfoString.WebSiteName), productInfo.GetString(ProductInfoString.Edition),
        requiresKeyInfo, ServiceManager.Shell.LocaleInfo, productInfo.Version.ToString(), core != null ? core.ProductID : null, null);
    }
    #endregion

    #region SetAutoUpdate
    public static void SetAutoUpdate(bool value) {
      optionsUpdate.SetValue("CanAutoUpdate", value);
      UpdateOptionGroup.SaveUpdateOptions(optionsUpdate);
    }
    #endregion

    internal static bool CheckNewProductAvailable(IProductInfo productInfo) {
      string newFilePath = (string)optionsUpdate.GetValue("ProductUpdatePath");
      string downloadedProductVersion = (string)optionsUpdate.GetValue("DownloadedProductVersion");
      bool registeredProduct = (bool)optionsUpdate.GetValue("IsRegisteredProduct");
      Version fileVersion = !string.IsNullOrEmpty(downloadedProductVersion) ? new Version(downloadedProductVersion) : null;
      Version currentIdeVersion = ServiceManager.Shell.IdeVersion;
      bool suitableIdeVersion = fileVersion != null && fileVersion.Major == currentIdeVersion.Major
        && fileVersion.Minor == currentIdeVersion.Minor && fileVersion.Build == currentIdeVersion.Build;

      // An offer needs three things: a stored installer path, a downloaded version that differs
      // from the IDE as above, and a registration state at download time equal to the current one.
      if (!string.IsNullOrEmpty(newFilePath) && !suitableIdeVersion && (registeredProduct == IsShellRegistered(productInfo))) {
        if (!File.Exists(newFilePath)) {
          // A missing installer file clears both stored values, so it is not looked for again.
          optionsUpdate.SetValue("ProductUpdatePath", string.Empty);
          optionsUpdate.SetValue("DownloadedProductVersion", string.Empty);
          UpdateOptionGroup.SaveUpdateOptions(optionsUpdate);
          return false;
        }
        else {
          IList<Process> instances = MiscUtils.GetCurrentProcessInstances();
          // Nothing is offered when the instance list is unavailable or more than one instance of
          // this process runs.
          if (instances == null || instances.Count > 1)
            return false;
          bool showNotAskAgain;
          bool result = ServiceManager.Messages.ShowCustomMessage(
            ServiceManager.MainWindow, ShellSR.ProductUpdate_AskRunUpdate, productInfo.GetString(ProductInfoString.Name), string.Empty,
            new string[] { GlossaryRes.YesButton, GlossaryRes.NoButton }, 0, 1, MessageBoxIcon.Question, true, out showNotAskAgain) == 0;
          // The stored installer is forgotten when the user accepts or the out flag comes back
          // false. It is kept only for a refusal with that flag set.
          if (!showNotAskAgain || result) {
            optionsUpdate.SetValue("ProductUpdatePath", string.Empty);
            optionsUpdate.SetValue("DownloadedProductVersion", string.Empty);
            UpdateOptionGroup.SaveUpdateOptions(optionsUpdate);
          }
          if (result) {
            Process pr = new Process();
            pr.StartInfo.FileName = newFilePath;
            // The installer gets /update and this process id. Returning true tells the caller an
            // update was launched.
            pr.StartInfo.Arguments = string.Format(CultureInfo.CurrentCulture, @"/update /ProcessId {0}", System.Diagnostics.Process.GetCurrentProcess().Id);
            pr.Start();
            return true;
          }
        }
      }
      return false;
    }

    #region ShowUpdateManager
    private static void ShowUpdateManager(IProductInfo productInfo, string productSiteCode, string latestVersion, UpdateOptionGroup options) {
      string login = null;
      string password = null;
      // Saved credentials are read only for a registered product, and the password only when a
      // login exists.
      if (IsShellRegistered(productInfo)) {
        login = (string)options.GetValue("ProductUserLogin");
        if (!string.IsNullOrEmpty(login)) {
          password = (string)options.GetValue("ProductUserPassword");
        }
      }

      // A registered product without full saved credentials opens the update form at once, with no
      // file info.
      if (IsShellRegistered(productInfo) && (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))) {
        checkUpdatesStarted = false;
        new ProductUpdateForm(latestVersion, null, options, productInfo).ShowDialog();
        return;
      }

      HttpHandler handler = new HttpHandler();
      handler.DownloadInfoCompleted += delegate(object sender, DownloadCompletedEventArgs<HttpFileInfo?> e) {
        // The flag is cleared first. A failed request still opens the form, with null file info.
        checkUpdatesStarted = false;
        if (e.Cancelled)
          return;
        new ProductUpdateForm(latestVersion, e.Error != null ? null : e.Result, options, productInfo).ShowDialog();
      };

      ILaysenseInfo li = productInfo as ILaysenseInfo;
      bool requiresKeyInfo = li != null && li.LaysenseStatus != LicenseStatus.Valid;
      // Here a registered product always has saved credentials, so it asks for restricted file
      // info with them. Unregistered products take the public request.
      if (IsShellRegistered(productInfo) || !string.IsNullOrEmpty(login)) { //get updates for current user
        handler.GetRestrictedFileInfoAsync(ServiceManager.Shell, productSiteCode, productInfo.BuildType,
          productInfo.GetString(ProductInfoString.WebSiteName), ProductUpdateForm.GetProductEdition(productInfo, login),
          requiresKeyInfo, ServiceManager.Shell.LocaleInfo, login, password, false);
      }
      else { // get free update
        handler.GetFileInfoAsync(ServiceManager.Shell, productSiteCode, productInfo.BuildType,
          productInfo.GetString(ProductInfoString.WebSiteName), ProductUpdateForm.GetProductEdition(productInfo, null),
          requiresKeyInfo, ServiceManager.Shell.LocaleInfo);
      }
    }
    #endregion
  }

  #region UpdateOptionGroup
  public class UpdateOptionGroup : SimpleOptionGroup {

    /// <summary>
    /// Appended to RegistryRoot to form the per-user key holding these options.
    /// </summary>
    private const string UpdatesFolder = @"\Updates";
    
    public UpdateOptionGroup()
      : base() {
      // Each option gets its default here; Load then replaces any that the registry holds.
      AddOption("LastCheckUpdates", string.Empty);
      AddOption("ProductUserLogin", string.Empty);
      AddOption("ProductUserPassword", string.Empty);
      AddOption("ProductSaveLoginInfo", false);
      AddOption("ProductSaveInstallation", false);
      AddOption("ProductJustDownload", false);
      AddOption("ProductUpdatePath", string.Empty);
      AddOption("DownloadedProductVersion", string.Empty);
      AddOption("IsRegisteredProduct", false);
      AddOption("ProductUpdateFolder", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
      AddOption("CanAutoUpdate", true);
    }

    public static void SaveUpdateOptions(UpdateOptionGroup options) {
      RegistryKey key = Registry.CurrentUser.OpenSubKey(ServiceManager.Shell.RegistryRoot + UpdatesFolder, true);
      if (key == null)
        key = Registry.CurrentUser.CreateSubKey(ServiceManager.Shell.RegistryRoot + UpdatesFolder);
      else {
        // Old values are deleted first, so the key holds only what Save writes.
        foreach (string valueName in key.GetValueNames()) {
          key.DeleteValue(valueName, false);
        }
      }
      if (key != null)
        try {
          options.Save(key);
        }
        finally {
          key.Close();
        }
    }

    public static UpdateOptionGroup LoadUpdateOptions() {
      UpdateOptionGroup options = new UpdateOptionGroup();
      // Opened read-only. A missing key leaves every option at its default.
      RegistryKey key = Registry.CurrentUser.OpenSubKey(ServiceManager.Shell.RegistryRoot + UpdatesFolder);
      if (key != null)
        try {
          options.Load(key);
        }
        finally {
          key.Close();
        }
      return options;
    }
  }
  #endregion
}
