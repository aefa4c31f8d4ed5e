/*
 * Replaces the docking library's content context menu with four commands (hide, dockable, tabbed,
 * auto-hide), and each acts on the window service's active window when it is a StudioToolWindow.
 * The check marks mirror that window's Linkable and AutoHides state. The menu is shown only if the
 * OnContextMenu event lets it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Docking;

namespace Devart.Shell.Studio
{
  internal sealed class StudioDockingManager : DockingManager
  {
    /// <summary>
    /// The localized texts for the manager's show-all and hide-all commands are set once, at
    /// construction.
    /// </summary>
    public StudioDockingManager(ContainerControl container, VisualStyle vs) : base(container, vs)
    {
      TextShowAll = StringsRes.DockingManager_ShowAll;
      TextHideAll = StringsRes.DockingManager_HideAll;
    }

    public override void OnShowContextMenu(Crownwood.DotNetMagic.Docking.ContentCollection cc, System.Drawing.Point screenPos)
    {      
      ContextMenuStrip menu = new ContextMenuStrip();

      // The target window comes from the window service, not from cc. If the active window is not
      // a StudioToolWindow, the items are added unchecked and every handler below does nothing.
      StudioToolWindow window = ServiceManager.Windows.ActiveWindow as StudioToolWindow;
      ToolStripMenuItem item = new ToolStripMenuItem(ShellSR.AppWindowService_Hide, null, Content_Hide);
      menu.Items.Add(item);
      item = new ToolStripMenuItem(ShellSR.AppWindowService_Dockable, null, Content_DockableChange);
      // Dockable and Tabbed use Linkable and its negation, so when a window is found exactly one
      // of the two is checked.
      if (window != null)
        item.Checked = window.Linkable;
      menu.Items.Add(item);
      item = new ToolStripMenuItem(ShellSR.AppWindowService_Tabbed, null, Content_TabbedChange);
      if (window != null)
        item.Checked = !window.Linkable;
      menu.Items.Add(item);
      item = new ToolStripMenuItem(ShellSR.AppWindowService_AutoHide, null, Content_AutoHideChange);
      if (window != null)
        item.Checked = window.AutoHides;
      menu.Items.Add(item);

      // Allow the user to modify the menu via an event
      if (OnContextMenu(cc, menu))
      {
        menu.Show(screenPos);
      }
    }

    #region Event Handlers
    /// <summary>
    /// Scans Contents for the very Content object the active window owns and hides only the first
    /// match. If none matches, nothing is hidden.
    /// </summary>
    private void Content_Hide(object sender, EventArgs e)
    {
      StudioToolWindow window = ServiceManager.Windows.ActiveWindow as StudioToolWindow;

      if ((sender is ToolStripMenuItem) && 
        (window != null))
        foreach (Content c in Contents)
        {
          if (c == window.Content)
          {
            HideContent(c);
            break;
          }
        }
    }

    /// <summary>
    /// Only switches a tabbed window to dockable. Clicking it on a window that is already dockable
    /// changes nothing, so it is not a toggle.
    /// </summary>
    private void Content_DockableChange(object sender, EventArgs e)
    {
      StudioToolWindow window = ServiceManager.Windows.ActiveWindow as StudioToolWindow;
      if ((sender is ToolStripMenuItem) && 
        (window != null))
        if (!window.Linkable)
          window.Linkable = true;
    }

    private void Content_TabbedChange(object sender, EventArgs e)
    {
      StudioToolWindow window = ServiceManager.Windows.ActiveWindow as StudioToolWindow;

      if ((sender is ToolStripMenuItem) && 
        (window != null))
        if (window.Linkable)
          window.Linkable = false;
    }

    /// <summary>
    /// Flips auto-hide. The AutoHides setter ignores tabbed windows, so on them this click has no
    /// effect.
    /// </summary>
    private void Content_AutoHideChange(object sender, EventArgs e)
    {
      StudioToolWindow window = ServiceManager.Windows.ActiveWindow as StudioToolWindow;

      if ((sender is ToolStripMenuItem) && 
        (window != null))
        window.AutoHides = !window.AutoHides;
    }
    #endregion
  }

}
