/*
 * A bar and docking controller that takes on the application's visual style at construction and
 * again whenever the style service raises StyleChanged. It applies each style through
 * ControlsHelper.SetupDevExpressStyle.
 */
using System;
using DevExpress.XtraBars;

namespace Devart.Shell.Controls
{
	public sealed class StyledBarAndDockingController : BarAndDockingController
	{
		public StyledBarAndDockingController()
			: base()
		{
			// ServiceManager.VisualStyle is read straight away, so the style service has to be
			// available when the controller is created.
			ServiceManager.VisualStyle.StyleChanged += VisualStyle_StyleChanged;
			VisualStyle_StyleChanged(null, EventArgs.Empty);
		}

		public StyledBarAndDockingController(System.ComponentModel.IContainer components)
			: base(components)
		{
			ServiceManager.VisualStyle.StyleChanged += VisualStyle_StyleChanged;
			VisualStyle_StyleChanged(null, EventArgs.Empty);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// TryGetService is used so that disposal still works when the style service is no
				// longer loaded, and it unsubscribes only when the service is found.
				IVisualStyleService visualStyleService = ServiceManager.TryGetService<IVisualStyleService>();
				if (visualStyleService != null)
					visualStyleService.StyleChanged -= VisualStyle_StyleChanged;
			}

			base.Dispose(disposing);
		}

		private void VisualStyle_StyleChanged(object sender, EventArgs e)
		{
			ControlsHelper.SetupDevExpressStyle(this, ServiceManager.VisualStyle.Style);
		}
	}
}
