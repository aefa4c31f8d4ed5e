using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Devart.Common.Vs;
using Devart.Shell;
using System.Windows.Forms;
using Devart.Common.Design;

namespace Devart.EntityDeveloper.Vs
{
  internal static class NuGetLoader
  {
    private const string NugetPackageExtensionProductName = "Entity Developer";

    /// <summary>
    /// True only when the IDE registry root under HKLM has an InstalledProducts subkey named
    /// "NuGetPackage" (key names match in any case, as the registry's do). A missing
    /// InstalledProducts key gives false.
    /// </summary>
    public static bool IsAvailable(DTE dte)
    {
      string installerRegistryPath = dte.RegistryRoot + "\\InstalledProducts";
      RegistryKey installedProducts = Registry.LocalMachine.OpenSubKey(installerRegistryPath, false);

      if (installedProducts == null)
        return false;

      string[] values = installedProducts.GetSubKeyNames();

      return values.Any<string>(s => string.Equals(s, "NuGetPackage", System.StringComparison.OrdinalIgnoreCase));
    }

    public static void InstallPackage(DTE dte, string packageName, string version, bool preRelease, string targetProject)
    {
      // DoEvents lets pending window messages run, so the output pane appears before installation
      // starts.
      Shell.ServiceManager.Output.Window.Activate();
      Application.DoEvents();

      // Exceptions from either executor are caught, so the output window is always left shown
      // without focus afterwards.
      try
      {
        // IDE version 9 and above uses the new executor. Lower versions use the old one, which
        // takes no DTE.
        if ((int)VcUtils.VsVersionNumber() >= 9)
        {
          NuGetNewExecutor.InstallPackage(dte, packageName, version, preRelease, targetProject);
        }
        else
        {
            NuGetOldExecutor.InstallPackage(packageName, version, preRelease, targetProject);
        }
      }
      catch
      {
          // Error: Failed to install package.
      }

      Shell.ServiceManager.Output.Window.ShowNoActivate();
      Application.DoEvents();
    }
  }
}
