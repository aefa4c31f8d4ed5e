/*
 * The Diagram Overview tool window pane. When the frame is created, the pane sets its caption,
 * picks entry 15 of the shared bitmap resource 500 as its icon, and tags the frame with its own
 * command UI context GUID.
 */
using System;
using System.Runtime.InteropServices;
using Devart.Shell;
using Devart.Shell.Vs;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.EntityDeveloper.Vs
{
  [Guid("D435D75B-53D4-43e3-8935-611CC217D606")]
  public class DiagramOverviewToolWindow : VsToolWindowPane
  {
    public const string ToolWindowCaption = "Diagram Overview";

    public override void OnToolWindowCreated()
    {
      base.OnToolWindowCreated();

      this.Caption = ToolWindowCaption;
      this.BitmapResourceID = 500;
      this.BitmapIndex = 15;

      // Set logical status for the window.
      IVsWindowFrame frame = (IVsWindowFrame) this.Frame;
      // Every tool window here tags its frame with a different Guids member, so each frame maps to
      // its own context.
      frame.SetProperty((int) __VSFPROPID.VSFPROPID_CmdUIGuid, Guids.DiagramOverview);
    }
  }
}
