/*
 * A Visual Studio tool window pane for the Entity Developer database explorer. The constructor
 * adds a toolbar only when the package uses themes. Once the frame exists, the pane sets its
 * caption and icon, and registers a command UI context GUID with the frame.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Devart.Shell;
using Devart.Shell.Vs;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.EntityDeveloper.Vs
{
  [Guid("4E5CF7E6-7F4B-49e2-8289-1A93380F6B36")]
  public class DatabaseExplorerToolWindow : VsToolWindowPane
  {
    public const string ToolWindowCaption = "Database Explorer - Entity Developer";

    public DatabaseExplorerToolWindow()
    {
      // When themes are off, ToolBar is never assigned and the pane has no toolbar.
      if (EntityDeveloperPackage.UseThemes)
        this.ToolBar = new System.ComponentModel.Design.CommandID(Guids.guidEd_VsCmdSet, 1361);
    }

    public override void OnToolWindowCreated()
    {
      base.OnToolWindowCreated();

      this.Caption = ToolWindowCaption;
      this.BitmapResourceID = 500;
      this.BitmapIndex = 0;

      // Set logical status for the window.
      IVsWindowFrame frame = (IVsWindowFrame) this.Frame;
      // VSFPROPID_CmdUIGuid names the command UI context that the shell activates while this frame
      // is active.
      frame.SetProperty((int) __VSFPROPID.VSFPROPID_CmdUIGuid, Guids.DatabaseExplorer);
    }
  }
}
