/*
 * The Model Explorer tool window pane. It gets a themed toolbar when themes are on. When its frame
 * is created, it sets its caption and the icon at index 1 of bitmap resource 500, and tags the
 * frame with the Model Explorer command UI context GUID.
 */
using System;
using System.Runtime.InteropServices;
using Devart.Shell;
using Devart.Shell.Vs;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.EntityDeveloper.Vs
{
  [Guid("1AE700D5-5141-45fa-9782-A37E7A653D06")]
  public class ModelExplorerToolWindow : VsToolWindowPane
  {
    public const string ToolWindowCaption = "Model Explorer";

    public ModelExplorerToolWindow()
    {
      // Without themes, ToolBar stays unset and the window has no toolbar.
      if (EntityDeveloperPackage.UseThemes)
        this.ToolBar = new System.ComponentModel.Design.CommandID(Guids.guidEd_VsCmdSet, 1360);

    }

    public override void OnToolWindowCreated()
    {
      base.OnToolWindowCreated();

      this.Caption = ToolWindowCaption;
      this.BitmapResourceID = 500;
      this.BitmapIndex = 1;

      // Set logical status for the window.
      IVsWindowFrame frame = (IVsWindowFrame) this.Frame;
      frame.SetProperty((int) __VSFPROPID.VSFPROPID_CmdUIGuid, Guids.ModelExplorer);
    }
  }
}
