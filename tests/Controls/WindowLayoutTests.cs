/*
 * Saves a form's layout under a registry key with RegUtils and loads it into another form. The
 * tests check that only the parts named by the LayoutInfo flags are applied, how saved maximized
 * and minimized states and oversized widths come back, and that a SizeableDialog reopens at its
 * closing size. Each test registers the control services first and deletes the whole registry root
 * afterwards, so every test starts with no saved layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell.Controls;
using Devart.Shell.Utils;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests.Controls
{
	/// <summary>
	/// xUnit never runs tests of one collection in parallel, and these tests all write the same
	/// registry key.
	/// </summary>
	[Collection("Controls.Services")]
	public class WindowLayoutTests : IDisposable
	{
		private readonly string key = ControlsHost.RegistryRoot + @"Windows\Layout";

		public WindowLayoutTests()
		{
			ControlsHost.Register();
		}

		public void Dispose()
		{
			// Passing false keeps the delete quiet when a test saved nothing under the root.
			Registry.CurrentUser.DeleteSubKeyTree(ControlsHost.RegistryRoot.TrimEnd('\\'), false);
		}

		[Fact]
		public void PositionAndSizeComeBackAsSaved()
		{
			using (Form saved = new Form())
			using (Form loaded = new Form())
			{
				saved.StartPosition = FormStartPosition.Manual;
				saved.Bounds = new Rectangle(10, 20, 300, 200);
				RegUtils.SaveRegistryWindowInfo(key, saved, LayoutInfo.SavePosition | LayoutInfo.SaveSize);

				RegUtils.LoadRegistryWindowInfo(key, loaded, LayoutInfo.SavePosition | LayoutInfo.SaveSize, null);

				Assert.Equal(new Rectangle(10, 20, 300, 200), loaded.Bounds);
				Assert.Equal(FormStartPosition.Manual, loaded.StartPosition);
			}
		}

		[Fact]
		public void OnlyWhatIsAskedForIsApplied()
		{
			using (Form saved = new Form())
			using (Form loaded = new Form())
			{
				saved.Bounds = new Rectangle(10, 20, 300, 200);
				RegUtils.SaveRegistryWindowInfo(key, saved, LayoutInfo.SavePosition | LayoutInfo.SaveSize);
				// Set after saving, so loading only the size keeps position 50,60 and takes 300 by
				// 200.
				loaded.Bounds = new Rectangle(50, 60, 250, 150);

				RegUtils.LoadRegistryWindowInfo(key, loaded, LayoutInfo.SaveSize, null);

				Assert.Equal(new Rectangle(50, 60, 300, 200), loaded.Bounds);
			}
		}

		[Fact]
		public void AMaximizedWindowReopensMaximizedOnlyWhenAllowed()
		{
			using (Form saved = new Form())
			{
				saved.WindowState = FormWindowState.Maximized;
				RegUtils.SaveRegistryWindowInfo(key, saved, LayoutInfo.State);
			}
			using (Form plain = new Form())
			using (Form allowed = new Form())
			{
				// Without the Maximized flag the saved maximized state is not restored and the
				// form stays Normal.
				RegUtils.LoadRegistryWindowInfo(key, plain, LayoutInfo.State, FormWindowState.Normal);
				RegUtils.LoadRegistryWindowInfo(key, allowed, LayoutInfo.State | LayoutInfo.Maximized, FormWindowState.Normal);

				Assert.Equal(FormWindowState.Normal, plain.WindowState);
				Assert.Equal(FormWindowState.Maximized, allowed.WindowState);
			}
		}

		[Fact]
		public void AMinimizedWindowReopensNormal()
		{
			using (Form saved = new Form())
			{
				saved.WindowState = FormWindowState.Minimized;
				RegUtils.SaveRegistryWindowInfo(key, saved, LayoutInfo.State);
			}
			using (Form loaded = new Form())
			{
				// A minimized state is expected back as Normal, even with Maximized allowed and
				// Maximized as the default.
				RegUtils.LoadRegistryWindowInfo(key, loaded, LayoutInfo.State | LayoutInfo.Maximized, FormWindowState.Maximized);

				Assert.Equal(FormWindowState.Normal, loaded.WindowState);
			}
		}

		[Fact]
		public void WithoutASavedLayoutTheDefaultStateApplies()
		{
			using (Form loaded = new Form())
			{
				loaded.Bounds = new Rectangle(50, 60, 250, 150);

				// Nothing is stored under the key, so the default state argument is what applies.
				RegUtils.LoadRegistryWindowInfo(key, loaded, LayoutInfo.State | LayoutInfo.SaveSize, FormWindowState.Maximized);

				Assert.Equal(FormWindowState.Maximized, loaded.WindowState);
			}
		}

		[Fact]
		public void ASizeLargerThanTheScreenIsCutUnlessAllowed()
		{
			// Working area of the screen that holds the top-left corner; the saved width is 500
			// pixels wider than it.
			Rectangle area = Screen.GetWorkingArea(new Rectangle(0, 0, 100, 100));
			using (Form saved = new Form())
			{
				saved.Bounds = new Rectangle(0, 0, area.Width + 500, 100);
				RegUtils.SaveRegistryWindowInfo(key, saved, LayoutInfo.SaveSize);
			}
			using (Form cut = new Form())
			using (Form super = new Form())
			{
				RegUtils.LoadRegistryWindowInfo(key, cut, LayoutInfo.SaveSize, null);
				RegUtils.LoadRegistryWindowInfo(key, super, LayoutInfo.SaveSize | LayoutInfo.AllowSuperMaximize, null);

				Assert.Equal(area.Width, cut.Width);
				Assert.Equal(area.Width + 500, super.Width);
			}
		}

		[Fact]
		public void ASizeableDialogReopensWithTheSizeItWasClosedAt()
		{
			using (LayoutDialog first = new LayoutDialog())
			{
				// The delegate resizes the first dialog while it is shown; the second dialog is
				// expected to open at that size.
				ControlsHost.RunModal(first, first.ShowDialog, delegate(Form shown) { shown.Size = new Size(420, 310); });
			}
			using (LayoutDialog second = new LayoutDialog())
			{
				Size size = Size.Empty;
				ControlsHost.RunModal(second, second.ShowDialog, delegate(Form shown) { size = shown.Size; });

				// Font scaling applies again on reopening; rounding may leave a pixel.
				Assert.InRange(size.Width, 419, 421);
				Assert.InRange(size.Height, 309, 311);
			}
		}

		private class LayoutDialog : SizeableDialog
		{
			public LayoutDialog()
			{
				Name = "LayoutDialog";
				FormBorderStyle = FormBorderStyle.Sizable;
				Size = new Size(300, 200);
				// Only the size is saved for this dialog.
				LayoutInfo = Devart.Shell.Utils.LayoutInfo.SaveSize;
			}
		}
	}
}
