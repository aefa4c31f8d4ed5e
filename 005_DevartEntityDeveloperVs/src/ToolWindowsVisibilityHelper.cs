/*
 * Remembers, for each of the three Entity Developer tool windows, whether the user wants it shown
 * under each command UI context. A separate set of choices is kept for debugging. Whenever the
 * active document frame or debugger mode changes, it shows or closes the windows to match. A
 * WindowStatus listener on each frame turns show and hide events into stored choices. Counters in
 * the listener absorb the events that ApplyVisibilities itself causes, so those are not recorded
 * as user choices. The choices are loaded from the current user's registry in the constructor,
 * with defaults if loading fails, and saved on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Devart.Shell;

namespace Devart.EntityDeveloper.Vs
{
  internal sealed class ToolWindowsVisibilityHelper: IVsSelectionEvents, IVsDebuggerEvents, IDisposable
  {
    /// <summary>
    /// Pairs a window with its listener and two maps from a context cookie to the wanted
    /// visibility. A cookie missing from a map means hidden.
    /// </summary>
    private sealed class WindowVisibility
    {
      internal readonly Dictionary<uint, bool> designModeVisibility = new Dictionary<uint, bool>();
      internal readonly Dictionary<uint, bool> debugModeVisibility = new Dictionary<uint, bool>();
      internal readonly IToolWindow window;
      internal readonly WindowStatus status;
      internal WindowVisibility(IToolWindow window, WindowStatus status)
      {
        this.window = window;
        this.status = status;
      }
    }

    /// <summary>
    /// skipCount counts shows and waitCount counts hides that ApplyVisibilities has caused but the
    /// frame has not reported yet. Only events beyond these counts reach owner.SetUserVisibility.
    /// </summary>
    private sealed class WindowStatus: IVsWindowFrameNotify3, IDisposable
    {
      private IToolWindow window;
      private ToolWindowsVisibilityHelper owner;
      private bool isDisposed;
      private bool tabDeactivated;
      private int skipCount = 0;
      private int waitCount = 0;
      internal WindowStatus(ToolWindowsVisibilityHelper owner, IToolWindow window)
      {
        this.owner = owner;
        this.window = window;
      }

      /// <summary>
      /// Example: ApplyVisibilities closes the window, so waitCount becomes 1. The following
      /// WinHidden lowers it to 0 instead of recording "hidden" for the context.
      /// </summary>
      internal void ApplyVisibility(bool value)
      {
        if (value)
          this.skipCount++;
        else
          this.waitCount++;
      }

      /// <summary>
      /// Called on every document frame change so that counts left from events that never arrived
      /// cannot swallow a real user action later.
      /// </summary>
      internal void Reset()
      {
        this.waitCount = this.skipCount = 0;
      }

      public int OnClose(ref uint pgrfSaveOptions)
      {
        return VSConstants.S_OK;
      }

      public int OnDockableChange(int fDockable, int x, int y, int w, int h)
      {
        return VSConstants.S_OK;
      }

      public int OnMove(int x, int y, int w, int h)
      {
        return VSConstants.S_OK;
      }

      /// <summary>
      /// Events arriving after Dispose are ignored, because owner and window are null by then.
      /// </summary>
      public int OnShow(int fShow)
      {
        if (this.isDisposed)
          return VSConstants.S_OK;

        switch ((__FRAMESHOW)fShow)
        {
          case __FRAMESHOW.FRAMESHOW_WinShown:
            if (this.skipCount > 0)
            {
              this.skipCount--;
            }
            else
            {
              this.owner.SetUserVisibility(true, this.window.Id);
            }
            break;
          case __FRAMESHOW.FRAMESHOW_WinHidden:
            // A hide caused by switching to another tab in the same dock group, or by an auto-hide
            // window collapsing, is not treated as the user closing the window.
            if (!this.tabDeactivated && !this.window.AutoHides)
            {
              if (this.waitCount <= 0)
              {
                this.owner.SetUserVisibility(false, this.window.Id);
              }
              else
              {
                this.waitCount--;
              }
            }
            break;
          case __FRAMESHOW.FRAMESHOW_TabDeactivated:
            this.tabDeactivated = true;
            break;
          case __FRAMESHOW.FRAMESHOW_TabActivated:
            this.tabDeactivated = false;
            break;
        }

        return VSConstants.S_OK;
      }

      public int OnSize(int x, int y, int w, int h)
      {
        return VSConstants.S_OK;
      }

      public void Dispose()
      {
        if (!this.isDisposed)
        {
          owner = null;
          window = null;
          this.isDisposed = true;
        }
      }
    }

    /// <summary>
    /// Path under HKCU, built from the shell registry root, where the choices are saved and read.
    /// </summary>
    private string registryKey;
    /// <summary>
    /// Cookies for the OtherDocUI and EdDocumentUI contexts. They are filled by SetCommandUiCookies
    /// and used as keys in the default choices.
    /// </summary>
    private uint otherDocumentContext;
    private uint edDocumentContext;
    private bool isDisposed;
    /// <summary>
    /// True while ApplyVisibilities runs, so that SetUserVisibility ignores changes it triggers
    /// synchronously.
    /// </summary>
    private bool setting;
    private bool debugging;
    private uint cmdUICookieSelection;
    private uint debuggerEventsCookie;
    /// <summary>
    /// The cookie of the active document frame's context. It is null when no document frame is
    /// active or the lookup fails.
    /// </summary>
    private uint? context;
    private List<WindowStatus> statuses = new List<WindowStatus>();
    private Dictionary<Guid, WindowVisibility> visibilities = new Dictionary<Guid, WindowVisibility>();
    private DTE dte;
    private IVsMonitorSelection selectionService;
    private IVsDebugger debugService;

    /// <summary>
    /// For each window, the wanted state is the entry for the current context in the debug or
    /// design map, chosen by mode. The local designModeUserVisibility holds the debug value while
    /// debugging. With no context or no entry, the window is wanted hidden.
    /// </summary>
    internal void ApplyVisibilities()
    {
      setting = true;
      try
      {
        foreach (var visibility in visibilities.Values)
        {
          bool designModeUserVisibility = false;
          if (context.HasValue)
          {
            if (debugging)
              visibility.debugModeVisibility.TryGetValue(context.Value, out designModeUserVisibility);
            else
              visibility.designModeVisibility.TryGetValue(context.Value, out designModeUserVisibility);
          }

          bool designModeAutoHides = visibility.window.AutoHides;
          bool picked = visibility.window.Visible;

          // It acts when the visible state differs from the wanted one, or when the window should
          // be hidden but auto-hides. For example, wanted false, Visible false and AutoHides true
          // still calls Close and raises waitCount.
          if (picked != designModeUserVisibility || !designModeUserVisibility && designModeAutoHides)
          {
            if (designModeUserVisibility)
              visibility.window.ShowNoActivate();
            else
              visibility.window.Close();

            visibility.status.ApplyVisibility(designModeUserVisibility);
          }
        }
      }
      finally
      {
        setting = false;
      }
    }

    /// <summary>
    /// Windows are attached first, because loading skips GUIDs that are not in visibilities.
    /// Cookies are fetched before the defaults, because ResetUserValues keys on them. Events are
    /// advised last, so no callback arrives before the state is ready.
    /// </summary>
    internal ToolWindowsVisibilityHelper(IServiceProvider serviceProvider)
    {
      registryKey = Path.Combine(ServiceManager.Shell.RegistryRoot, "WindowsVisibility");
      selectionService = serviceProvider.GetService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection;
      dte = (DTE)serviceProvider.GetService(typeof(DTE));
      debugService = (IVsDebugger)serviceProvider.GetService(typeof(IVsDebugger));
      IVsUIShell shell = serviceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell;
      AttachToWindow(shell, typeof(ModelExplorerToolWindow).GUID);
      AttachToWindow(shell, typeof(DatabaseExplorerToolWindow).GUID);
      AttachToWindow(shell, typeof(DiagramOverviewToolWindow).GUID);
      SetCommandUiCookies();
      // If loading fails, the defaults are used. If the key exists but is empty, loading succeeds,
      // nothing is stored, and every window stays hidden.
      if (!LoadUserValues())
        ResetUserValues();
      selectionService.AdviseSelectionEvents(this, out cmdUICookieSelection);
      debugService.AdviseDebuggerEvents(this, out debuggerEventsCookie);
    }

    internal void ResetUserValues()
    {
      // Windows that are not attached are skipped. Explorers default
      // to visible in both contexts, Diagram Overview only in the designer context. Debug mode
      // starts empty, so all are hidden while debugging.
      WindowVisibility visibility;
      if (visibilities.TryGetValue(typeof(ModelExplorerToolWindow).GUID, out visibility))
      {
        visibility.designModeVisibility.Clear();
        visibility.debugModeVisibility.Clear();
        visibility.designModeVisibility[edDocumentContext] = true;
        visibility.designModeVisibility[otherDocumentContext] = true;
      }

      if (visibilities.TryGetValue(typeof(DatabaseExplorerToolWindow).GUID, out visibility))
      {
        visibility.designModeVisibility.Clear();
        visibility.debugModeVisibility.Clear();
        visibility.designModeVisibility[edDocumentContext] = true;
        visibility.designModeVisibility[otherDocumentContext] = true;
      }

      if (visibilities.TryGetValue(typeof(DiagramOverviewToolWindow).GUID, out visibility))
      {
        visibility.designModeVisibility.Clear();
        visibility.debugModeVisibility.Clear();
        visibility.designModeVisibility[edDocumentContext] = true;
      }
    }

    /// <summary>
    /// Runs only once. Choices are saved before the event sinks are unadvised, and each listener is
    /// disposed so that late frame events do nothing.
    /// </summary>
    public void Dispose()
    {
      if (!isDisposed)
      {
        isDisposed = true;
        SaveUserValues();
        selectionService.UnadviseSelectionEvents(cmdUICookieSelection);
        selectionService = null;
        debugService.UnadviseDebuggerEvents(debuggerEventsCookie);
        debugService = null;
        foreach (WindowStatus status in statuses)
          status.Dispose();
        statuses.Clear();
        statuses = null;
      }
    }

    #region IVsDebuggerEvents Members
    public int OnModeChange(DBGMODE dbgmodeNew)
    {
      // Any mode other than Design counts as debugging. Visibilities are applied again only when
      // the mode actually switches, for example from Design to Run, but not from Run to Break.
      bool newMode = dbgmodeNew != DBGMODE.DBGMODE_Design;
      if (this.debugging != newMode)
      {
        this.debugging = newMode;
        ApplyVisibilities();
      }
      return VSConstants.S_OK;
    }
    #endregion

    #region IVsSelectionEvents members
    public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
    {
      return VSConstants.E_NOTIMPL;
    }

    public int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
    {
      VSConstants.VSSELELEMID id = (VSConstants.VSSELELEMID)elementid;

      switch (id)
      {
        // On a document frame change, the stale counts are cleared first, then the context is
        // recomputed and the windows are adjusted to the new choices.
        case VSConstants.VSSELELEMID.SEID_DocumentFrame:
          foreach (WindowStatus status in statuses)
            status.Reset();
          if (varValueNew != null)
            this.context = GetContext((IVsWindowFrame)varValueNew);
          else
            this.context = null;
          ApplyVisibilities();
          break;
      }

      return VSConstants.S_OK;
    }

    public int OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld, IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew)
    {
      return VSConstants.E_NOTIMPL;
    }
    #endregion

    /// <summary>
    /// Returns false when the key is missing, cannot be opened (only the three listed exception
    /// types are absorbed), or reading throws. Subkeys that are not GUIDs, or that belong to
    /// windows not attached, are skipped.
    /// </summary>
    private bool LoadUserValues()
    {
      RegistryKey baseKey = null;
      try
      {
        baseKey = Registry.CurrentUser.OpenSubKey(registryKey, false);
      }
      catch (Exception e)
      {
        if (!(e is ObjectDisposedException || e is ArgumentException || e is System.Security.SecurityException))
          throw;
      }

      if (baseKey == null)
        return false;

      try
      {
        string[] subKeys = baseKey.GetSubKeyNames();

        foreach (string name in subKeys)
        {
          Guid guid;
          if (!TryParse(name, out guid))
            continue;

          WindowVisibility visibility;
          if (!visibilities.TryGetValue(guid, out visibility))
            continue;

          RegistryKey rk = baseKey.OpenSubKey(name);
          try
          {
            LoadUserValues(rk, visibility.designModeVisibility);
            // The "Debug" subkey is only looked for when the window key has any subkeys at all.
            if (rk.SubKeyCount > 0)
            {
              RegistryKey debugmode = rk.OpenSubKey("Debug");
              try
              {
                if (debugmode != null)
                  LoadUserValues(debugmode, visibility.debugModeVisibility);
              }
              finally
              {
                if (debugmode != null)
                  debugmode.Dispose();
              }
            }
          }
          finally
          {
            if (rk != null)
              rk.Dispose();
          }
        }
      }
      catch
      {
        return false;
      }
      finally
      {
        baseKey.Close();
      }

      return true;
    }

    /// <summary>
    /// Value names are context cookies parsed as uint. The value "1" means shown and any other
    /// non-empty string means hidden. A non-string or empty value is skipped, leaving any earlier
    /// entry.
    /// </summary>
    private void LoadUserValues(RegistryKey key, Dictionary<uint, bool> destination)
    {
      string[] names = key.GetValueNames();
      foreach (string name in names)
      {
        uint command;
        if (!uint.TryParse(name, out command))
          continue;

        string value = key.GetValue(name) as string;
        if (!string.IsNullOrEmpty(value))
          destination[command] = value == "1";
      }
    }

    /// <summary>
    /// Opens the key writable, or creates it. If that fails with one of the three absorbed
    /// exceptions, nothing is saved. Each window is written under a subkey named by its GUID, with
    /// the debug map in a "Debug" subkey only when that map is not empty.
    /// </summary>
    private void SaveUserValues()
    {
      RegistryKey baseKey = null;
      try
      {
        baseKey = Registry.CurrentUser.OpenSubKey(registryKey, true);
        if (baseKey == null)
          baseKey = Registry.CurrentUser.CreateSubKey(registryKey);
      }
      catch (Exception e)
      {
        if (!(e is ObjectDisposedException || e is ArgumentException || e is System.Security.SecurityException))
          throw;
      }

      if (baseKey == null)
        return;

      try
      {
        foreach (WindowVisibility visibility in visibilities.Values)
        {
          Guid id = visibility.window.Id;
          string name = id.ToString();

          baseKey.DeleteSubKey(name, false);

          RegistryKey rk = baseKey.CreateSubKey(name);
          try
          {
            SaveUserValues(rk, visibility.designModeVisibility);
            if (visibility.debugModeVisibility.Count > 0)
            {
              RegistryKey debugmode = rk.CreateSubKey("Debug");
              try
              {
                SaveUserValues(debugmode, visibility.debugModeVisibility);
              }
              finally
              {
                if (debugmode != null)
                  debugmode.Dispose();
              }
            }
          }
          finally
          {
            if (rk != null)
              rk.Dispose();
          }
        }
      }
      catch
      {
        // Warn: Failed to save state of tool windows.
      }
      finally
      {
        baseKey.Close();
      }
    }

    private void SaveUserValues(RegistryKey destination, Dictionary<uint, bool> source)
    {
      foreach (var pair in source)
      {
        // Written as the strings "1" or "0", the only form LoadUserValues reads back as a flag.
        destination.SetValue(pair.Key.ToString(), (pair.Value) ? 1 : 0, RegistryValueKind.String);
      }
    }

    /// <summary>
    /// Called from WindowStatus when the user shows or hides a window. Nothing is recorded while
    /// ApplyVisibilities runs or while no context is known. The id must be an attached window's
    /// GUID, or the indexer throws.
    /// </summary>
    internal void SetUserVisibility(bool value, Guid id)
    {
      if (setting)
        return;

      WindowVisibility visibility = visibilities[id];
      if (context.HasValue)
      {
        if (debugging)
          visibility.debugModeVisibility[context.Value] = value;
        else
          visibility.designModeVisibility[context.Value] = value;
      }
    }

    /// <summary>
    /// Reads the command UI GUID a frame was tagged with, such as the ones the tool windows set in
    /// OnToolWindowCreated, and turns it into a context cookie. Returns null if either call does
    /// not return S_OK.
    /// </summary>
    private uint? GetContext(IVsWindowFrame windowFrame)
    {
      Guid logicalStatusGuid;
      if (windowFrame.GetGuidProperty((int)__VSFPROPID.VSFPROPID_CmdUIGuid, out logicalStatusGuid) != VSConstants.S_OK)
        return null;
      
      uint context;
      if (selectionService.GetCmdUIContextCookie(ref logicalStatusGuid, out context) != VSConstants.S_OK)
        return null;

      return context;
    }

    /// <summary>
    /// Wraps the Guid constructor, which throws on a malformed string, so that odd subkey names are
    /// simply skipped.
    /// </summary>
    private static bool TryParse(string s, out Guid guid)
    {
      try
      {
        guid = new Guid(s);
        return true;
      }
      catch
      {
        guid = Guid.Empty;
        return false;
      }
    }

    private void AttachToWindow(IVsUIShell shell, Guid guid)
    {
      Guid key = guid;
      IVsWindowFrame frame;
      
      // FTW_fFrameOnly only finds an existing frame. If the window has no frame yet, it is never
      // managed by this helper.
      if (shell.FindToolWindow((uint)__VSFINDTOOLWIN.FTW_fFrameOnly, ref key, out frame) != VSConstants.S_OK)
        return;

      IToolWindow toolWindow = ServiceManager.Windows.FindToolWindow(guid);

      if (toolWindow == null)
        return;

      // keep reference to listener to avoid collection
      WindowStatus listener = new WindowStatus(this, toolWindow);
      // Setting the listener as the frame's ViewHelper is what routes IVsWindowFrameNotify3 calls,
      // such as OnShow, to it.
      ErrorHandler.ThrowOnFailure(frame.SetProperty((int)__VSFPROPID.VSFPROPID_ViewHelper, listener));
      statuses.Add(listener);
      visibilities.Add(guid, new WindowVisibility(toolWindow, listener));
    }

    private void SetCommandUiCookies()
    {
      Guid docUiContext = Guids.OtherDocUI;
      // Return codes are not checked. A failed lookup leaves the cookie at its current value.
      selectionService.GetCmdUIContextCookie(ref docUiContext, out otherDocumentContext);
      docUiContext = Guids.EdDocumentUI;
      selectionService.GetCmdUIContextCookie(ref docUiContext, out edDocumentContext);
    }
  }
}
