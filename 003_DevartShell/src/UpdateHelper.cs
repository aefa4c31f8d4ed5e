/*
 * Checks a server for a newer product version and handles an update installer that was downloaded
 * earlier, keeping its state in an option group saved under the shell's registry root. The static
 * constructor loads the options once. CheckUpdatesStartup uses the date of the last check to
 * decide whether to call CheckUpdates. CheckUpdates saves the check date, requests the latest
 * version string asynchronously and, when the server's version is newer, hands over to
 * ShowUpdateManager, which fetches file info and opens ProductUpdateForm. The checkUpdatesStarted
 * flag marks a check in progress and is reset as each completion path finishes.
 * CheckNewProductAvailable offers to run a stored installer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Devart.Shell.Utils;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace Devart.Shell
{
  /// <summary>
  /// Contains methods and properties with information about required 
  /// Devart shell.
  /// </summary>
  public class UpdateHelper
  {
    /// <summary>
    /// Set when CheckUpdates starts and cleared when its result has been handled;
    /// CheckUpdatesStarted also reports true while ProductUpdateForm is downloading.
    /// </summary>
    private static bool checkUpdatesStarted;
    /// <summary>
    /// Shared by every method; each change is written to the registry at once through
    /// SaveUpdateOptions.
    /// </summary>
    private static UpdateOptionGroup optionsUpdate;

    // -------------------------------------------------------------------------
    static UpdateHelper()
    {
      // Loading update options
      optionsUpdate = UpdateOptionGroup.LoadUpdateOptions();
    }

    // -------------------------------------------------------------------------
    public static bool IsShellRegistered(IProductInfo productInfo)
    {
      // A null argument falls back to the shell's own product; the result is false whenever the
      // shell is not a ShellBase.
      if (productInfo == null)
        productInfo = ServiceManager.Shell.ProductInfo;

      ShellBase shellBase = ServiceManager.Shell as ShellBase;
      return shellBase != null && shellBase.IsRegisteredProduct(productInfo);
    }

    // -------------------------------------------------------------------------
    public static bool CheckUpdatesStarted
    {
      get { return checkUpdatesStarted || ProductUpdateForm.IsDownloading; }
    }

    /// <summary>
    /// Checks updates silently at startup when the last check is old enough.
    /// </summary>
    /// <param name="productInfo">Information about the product to check.</param>
    public static void CheckUpdatesStartup(IProductInfo productInfo)
    {
      // check update information every 3 days for beta builds, otherwise every 7 days
      bool updateCheck = true;

      // The value is written with ToShortDateString, so it has no time part and the interval
      // counts from midnight of that day. Example: a check five days ago is repeated for a beta
      // build, where 5 is not below 3, but skipped for other builds, where 5 is below 7. An
      // unparsable value is ignored and the check runs.
      string lastUpdateCheck = (string)optionsUpdate.GetValue("LastCheckUpdates");
      if (!string.IsNullOrEmpty(lastUpdateCheck))
      {
        DateTime? checkDate = null;
        try
        {
          checkDate = DateTime.Parse(lastUpdateCheck);
        }
        catch (FormatException)
        {
        }

        if (checkDate.HasValue)
        {
          if ((DateTime.Now - checkDate.Value) <
            TimeSpan.FromDays(productInfo.BuildType == BuildType.Beta ? 3 : 7))
          {
            updateCheck = false;
          }
        }
      }

      if (updateCheck)
        CheckUpdates(productInfo, true);
    }

    public static void CheckUpdates(IProductInfo productInfo, bool silent)
    {
      // The date is saved before the request is sent, so a failed or cancelled request still
      // counts as a check for the startup interval.
      checkUpdatesStarted = true;

      // saving time of last update check
      optionsUpdate.SetValue("LastCheckUpdates", DateTime.Now.ToShortDateString());
      UpdateOptionGroup.SaveUpdateOptions(optionsUpdate);

      // getting latest version from Devart servers
      string productSiteCode = productInfo.GetString(ProductInfoString.VersionLatestUri);

      HttpHandler httpHandler = new HttpHandler();
      // True only when productInfo implements ILaysenseInfo and its status is not Invalid; the
      // flag is passed to the server requests.
      bool isLaysense = productInfo is ILaysenseInfo && ((ILaysenseInfo)productInfo).LaysenseStatus != LaysenseStatus.Invalid;
      ShellBase shellBase = ServiceManager.Shell as ShellBase;
      
      // Runs when the download completes. Every branch resets checkUpdatesStarted except the
      // newer-version branch, where ShowUpdateManager becomes responsible for resetting it.
      httpHandler.DownloadStringCompleted += delegate(object sender, DownloadCompletedEventArgs<string> e)
      {
        if (e.Cancelled || ServiceManager.IsUnloading)
        {
          checkUpdatesStarted = false;
          return;
        }

        if (e.Error != null)
        {
          // Silent checks post a warning to the error list when one is available; in any other
          // case a message box is shown.
          if (silent && ServiceManager.ErrorList != null)
          {
            StringBuilder sb = new StringBuilder(e.Error.Message);
            sb.AppendLine();
            sb.AppendLine(ShellSR.ProductUpdate_ExpectedError);

            Error error = new Error(null, ErrorCategory.Warning, sb.ToString(), string.Empty, new TextSpan());
            ServiceManager.ErrorList.Add(error);
          }
          else
            ServiceManager.Messages.ShowError(ServiceManager.MainWindow, e.Error.Message, productInfo.GetString(ProductInfoString.ProductName));
          checkUpdatesStarted = false;
          return;
        }

        string latestVersion = e.Result;
        Version serverVersion;
        try
        {
          // An unparsable version string is rethrown after the flag is cleared, so the flag does
          // not stay set.
          serverVersion = new Version(latestVersion);
        }
        catch
        {
          checkUpdatesStarted = false;
          throw;
        }
        if (serverVersion > productInfo.Version)
        {
          ShowUpdateManager(productInfo, productSiteCode, latestVersion, optionsUpdate);
          return;
        }

        checkUpdatesStarted = false;

        // if latest version then the congratulation message
        if (!silent)
          ServiceManager.Messages.ShowMessage(ServiceManager.MainWindow, 
            ShellSR.ProductUpdate_LatestVersionMessage, 
            productInfo.GetString(ProductInfoString.ProductName));
      };

      httpHandler.GetLatestVersionAsync(ServiceManager.Shell, productSiteCode, 
        productInfo.BuildType, productInfo.GetString(ProductInfoString.GetFileInfoUri),
        productInfo.GetString(ProductInfoString.GetVersionInfoUri),
        isLaysense, ServiceManager.Shell.LocaleInfo, productInfo.Version.ToString(), 
        shellBase != null ? shellBase.ProductID : null, null);
    }

    // -------------------------------------------------------------------------
    public static void SetAutoUpdate(bool value)
    {
      optionsUpdate.SetValue("CanAutoUpdate", value);
      UpdateOptionGroup.SaveUpdateOptions(optionsUpdate);
    }

    // -------------------------------------------------------------------------
    internal static bool CheckNewProductAvailable(IProductInfo productInfo)
    {
      // Returns true only when it launches the stored installer. The installer is offered only
      // when a path is stored, the downloaded version differs from the IDE in major, minor or
      // build, and the registration state saved at download matches the current one.
      string updatePath = (string)optionsUpdate.GetValue("ProductUpdatePath");
      string hostVersionValue = (string)optionsUpdate.GetValue("DownloadedProductVersion");
      bool isRegisteredProduct = (bool)optionsUpdate.GetValue("IsRegisteredProduct");

      Version hostVersion = !string.IsNullOrEmpty(hostVersionValue) ? new Version(hostVersionValue) : null;
      Version ideVersion = ServiceManager.Shell.IdeVersion;
      bool sameIde = hostVersion != null && 
        (hostVersion.Major == ideVersion.Major && 
        hostVersion.Minor == ideVersion.Minor && 
        hostVersion.Build == ideVersion.Build);

      if (!string.IsNullOrEmpty(updatePath) && !sameIde && 
        isRegisteredProduct == IsShellRegistered(productInfo))
      {
        // A stored path whose file is gone clears both update options and returns false.
        if (!File.Exists(updatePath))
        {
          // remove update options
          optionsUpdate.SetValue("ProductUpdatePath", string.Empty);
          optionsUpdate.SetValue("DownloadedProductVersion", string.Empty);
          UpdateOptionGroup.SaveUpdateOptions(optionsUpdate);

          return false;
        }

        IList<Process> processes = MiscUtils.GetCurrentProcessInstances();
        // Returns without prompting when the running instances cannot be listed or more than one
        // is running; the options are kept.
        if (processes == null || processes.Count > 1)
          return false;

        bool dontShowAgain;
        bool run = ServiceManager.Messages.ShowCustomMessage(ServiceManager.MainWindow, 
            ShellSR.ProductUpdate_AskRunUpdate, productInfo.GetString(ProductInfoString.ProductName), string.Empty,
            new string[] {GlossaryRes.YesButton, GlossaryRes.NoButton}, 0, 1, MessageBoxIcon.Question, true, out dontShowAgain) == 0;

        // The stored update is cleared unless the user declines with the "don't show again" box
        // checked.
        if (!dontShowAgain || run)
        {
          // remove update options
          optionsUpdate.SetValue("ProductUpdatePath", string.Empty);
          optionsUpdate.SetValue("DownloadedProductVersion", string.Empty);
          UpdateOptionGroup.SaveUpdateOptions(optionsUpdate);
        }

        if (run)
        {
          Process process = new Process();
          process.StartInfo.FileName = updatePath;
          // The installer receives "/update /ProcessId" followed by the current process id.
          process.StartInfo.Arguments = string.Format(
            CultureInfo.CurrentCulture, "/update /ProcessId {0}", Process.GetCurrentProcess().Id);

          process.Start();

          return true;
        }
      }

      return false;
    }

    // -------------------------------------------------------------------------
    private static void ShowUpdateManager(IProductInfo productInfo, 
      string productSiteCode, string latestVersion,
      UpdateOptionGroup options)
    {
      // Credentials are read only for a registered shell, and the password only when a login is
      // stored.
      string login = null;
      string password = null;
      if (IsShellRegistered(productInfo))
      {
        login = (string)options.GetValue("ProductUserLogin");
        if (!string.IsNullOrEmpty(login))
          password = (string)options.GetValue("ProductUserPassword");
      }

      // A registered shell without a full login and password opens the form with no file info and
      // makes no request; the flag is cleared first.
      if (IsShellRegistered(productInfo) && (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password)))
      {
        checkUpdatesStarted = false;
        new ProductUpdateForm(latestVersion, null, options, productInfo).ShowDialog();
        return;
      }

      HttpHandler httpHandler = new HttpHandler();
      httpHandler.DownloadInfoCompleted += delegate(object sender, DownloadCompletedEventArgs<HttpFileInfo?> e)
      {
        checkUpdatesStarted = false;

        if (e.Cancelled)
          return;

        // A cancelled request shows nothing; on an error the form is still opened, with null file
        // info.
        string latest = latestVersion;
        HttpFileInfo? fileInfo = e.Error == null ? e.Result : null;
        new ProductUpdateForm(latest, fileInfo, options, productInfo).ShowDialog();
      };

      bool isLaysense = productInfo is ILaysenseInfo && ((ILaysenseInfo)productInfo).LaysenseStatus != LaysenseStatus.Invalid;
      // Login is only read for a registered shell, so the restricted request with credentials is
      // chosen exactly when the shell is registered; otherwise the public file-info request is
      // made.
      if (IsShellRegistered(productInfo) || !string.IsNullOrEmpty(login))
      {
        httpHandler.GetRestrictedFileInfoAsync(ServiceManager.Shell,
          productSiteCode, productInfo.BuildType, 
          productInfo.GetString(ProductInfoString.GetFileInfoUri),
          ProductUpdateForm.GetProductEdition(productInfo, login),
          isLaysense, ServiceManager.Shell.LocaleInfo, login,
          password, false);
      }
      else
      {
        httpHandler.GetFileInfoAsync(ServiceManager.Shell, productSiteCode, 
          productInfo.BuildType, productInfo.GetString(ProductInfoString.GetFileInfoUri),
          ProductUpdateForm.GetProductEdition(productInfo, null),
          isLaysense, ServiceManager.Shell.LocaleInfo);
      }
    }
  }

  /// <summary>
  /// Provides methods for saving shell update information.
  /// </summary>
  public class UpdateOptionGroup : SimpleOptionGroup
  {
    /// <summary>
    /// Appended to the shell's registry root under HKEY_CURRENT_USER.
    /// </summary>
    private const string UpdatesFolder = @"\Updates";

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateOptionGroup"/> class.
    /// </summary>
    public UpdateOptionGroup()
    {
      // Defaults used when a value is absent from the registry; the default update folder is the
      // user's personal folder.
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

    /// <summary>
    /// Saves update options to registry.
    /// </summary>
    /// <param name="options">Update options.</param>
    public static void SaveUpdateOptions(UpdateOptionGroup options)
    {
      // removing all current values
      Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
        ServiceManager.Shell.RegistryRoot + UpdatesFolder, true);
      // An existing key has all of its values deleted first, so the saved set contains exactly the
      // current options. A missing key is created, and the key is closed even if Save throws.
      if (key == null)
        key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ServiceManager.Shell.RegistryRoot + UpdatesFolder);
      else
        foreach (string valueName in key.GetValueNames())
          key.DeleteValue(valueName, false);

      // saving current information
      if (key != null)
      {
        try { options.Save(key); }
        finally { key.Close(); }
      }
    }

    /// <summary>
    /// Loads update option from registry.
    /// </summary>
    /// <returns>Update options.</returns>
    public static UpdateOptionGroup LoadUpdateOptions()
    {
      // When the key does not exist, the defaults from the constructor are returned.
      UpdateOptionGroup options = new UpdateOptionGroup();

      Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
        ServiceManager.Shell.RegistryRoot + UpdatesFolder);
      if (key != null)
      {
        try { options.Load(key); }
        finally { key.Close(); }
      }

      return options;
    }
  }
}
