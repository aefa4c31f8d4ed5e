/*
 * Tab control whose DotNetMagic style follows the shell's visual style. It subscribes to style
 * changes, applies the current style once in the constructor, and unsubscribes on dispose. It
 * fetches the service with TryGetService and skips the unsubscribe when that returns null.
 */
using Crownwood.DotNetMagic.Controls;

namespace Devart.Shell.Controls {

  public class StyledTabControl: TabControl {

    public StyledTabControl() {
      ServiceManager.VisualStyle.StyleChanged += new System.EventHandler(VisualStyle_StyleChanged);
      VisualStyle_StyleChanged(null, System.EventArgs.Empty);
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        IVisualStyleService visualStyle = ServiceManager.TryGetService<IVisualStyleService>();
        if (visualStyle != null) {
          // A new delegate for the same instance and method compares equal, so this removes the
          // handler added in the constructor.
          visualStyle.StyleChanged -= new System.EventHandler(VisualStyle_StyleChanged);
        }
      }
      base.Dispose(disposing);
    }

    private void VisualStyle_StyleChanged(object sender, System.EventArgs e) {
      Style = ControlsHelper.GetDotNetMagicStyle(ServiceManager.VisualStyle.Style);
    }

  }

}
