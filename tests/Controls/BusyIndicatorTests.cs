/*
 * Tests the wait dialog, the loading circle and the wait control on real Windows Forms controls.
 * The constructor registers fake shell services in the static ServiceManager, which is why the
 * class joins the serial "Controls.Services" collection. The drawing tests decide that spokes were
 * drawn by scanning a rendered bitmap for pixels much greener than red.
 */
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell.Controls;
using Program.Tests.Shell;
using Xunit;

namespace Program.Tests.Controls
{
	[Collection("Controls.Services")]
	public class BusyIndicatorTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so the services are registered again before
		/// every test.
		/// </summary>
		public BusyIndicatorTests()
		{
			ControlsHost.Register();
		}

		[Fact]
		public void WaitDialogShowsItsTextWithATurningCircleAndCancelReturns()
		{
			using (WaitControlDialog dialog = new WaitControlDialog())
			{
				dialog.WaitText = "Loading rows";
				dialog.WaitDescription = "Reading the table";

				DialogResult result = ControlsHost.RunModal(dialog, dialog.ShowDialog, delegate(Form shown)
				{
					WaitControl wait = (WaitControl)Find(shown, typeof(WaitControl));
					Assert.Equal("Loading rows", wait.Text);
					LoadingCircle circle = (LoadingCircle)Find(wait, typeof(LoadingCircle));
					Assert.True(circle.Active);
					// The circle draws its spokes in its colour over the white back.
					using (Bitmap frame = new Bitmap(circle.Width, circle.Height))
						Assert.True(ShellHost.Pump(delegate
						{
							circle.DrawToBitmap(frame, new Rectangle(Point.Empty, frame.Size));
							// A pixel counts as a spoke when G exceeds R by more than 40; for
							// example, G 200 and R 100 passes, while the white back (255, 255)
							// does not.
							for (int x = 0; x < frame.Width; x++)
								for (int y = 0; y < frame.Height; y++)
									if (frame.GetPixel(x, y).G > frame.GetPixel(x, y).R + 40)
										return true;
							return false;
						}));
					((Button)shown.Controls.Find("btCancel", true)[0]).PerformClick();
				});

				Assert.Equal(DialogResult.Cancel, result);
			}
		}

		[Fact]
		public void CircleResizedWhileStoppedDrawsItsSpokesAtTheNewSizeOnceStarted()
		{
			using (Form form = new Form())
			{
				LoadingCircle circle = new LoadingCircle();
				circle.Size = new Size(20, 20);
				form.Controls.Add(circle);
				form.Show();
				circle.Size = new Size(80, 80);
				circle.Active = true;
				// The spokes sit around the new centre (40, 39), outside a buffer left at 20 x 20.
				using (Bitmap frame = new Bitmap(80, 80))
					Assert.True(ShellHost.Pump(delegate
					{
						circle.DrawToBitmap(frame, new Rectangle(Point.Empty, frame.Size));
						// Only columns 20 and beyond on row 39 are checked, so a hit must come
						// from outside the old 20 x 20 area.
						for (int x = 20; x < frame.Width; x++)
							if (frame.GetPixel(x, 39).G > frame.GetPixel(x, 39).R + 40)
								return true;
						return false;
					}));
			}
		}

		[Fact]
		public void WaitControlTakenOffItsPanelIgnoresThePanelsResize()
		{
			using (Panel panel = new Panel())
			using (WaitControl wait = WaitControl.PlaceStandardWaitControl(panel, "Loading rows"))
			{
				// The wait control is removed before the resize, so a resize that put it back
				// would fail the null-parent check.
				panel.Controls.Remove(wait);
				panel.Size = new Size(300, 200);
				Assert.Null(wait.Parent);
			}
		}

		/// <summary>
		/// Depth-first search in Controls order that returns the first match or null; the parent
		/// itself is never tested.
		/// </summary>
		private static Control Find(Control parent, System.Type type)
		{
			foreach (Control child in parent.Controls)
			{
				if (type.IsInstanceOfType(child))
					return child;
				Control found = Find(child, type);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
