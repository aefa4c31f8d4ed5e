using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Devart.Shell;

namespace VisualStudioExample
{
	/// <summary>
	/// The module that creates the controls of the package's tool windows is the product's and not in
	/// these files: this one makes a list naming the window, registered for the three windows as an
	/// installation would (Program.Register).
	/// </summary>
	[Guid("3D4DBACD-6B94-4272-9BAA-A0A7D5BA7551")]
	public sealed class ExplorerModule : IModule
	{
		public void Attach()
		{
		}

		public void Detach()
		{
		}

		public void SetupUI()
		{
		}

		public object GetService(Guid serviceId)
		{
			return null;
		}

		public IToolWindowControl CreateToolWindowControl(Guid windowId)
		{
			return new ExplorerControl();
		}
	}

	public sealed class ExplorerControl : ListBox, IToolWindowControl
	{
		private IToolWindow window;

		public IToolWindow Window
		{
			get { return window; }
			set
			{
				window = value;
				Items.Add(value.Caption);
			}
		}

		public Size FloatingSize
		{
			get { return Size; }
		}

		public string ShortcutContext
		{
			get { return null; }
		}

		public string UIContext
		{
			get { return null; }
		}

		public void OnToolWindowActivated()
		{
		}

		public bool OnToolWindowClosing()
		{
			return true;
		}

		public void OnToolWindowClosed()
		{
		}

		public event EventHandler Activated;
		public event EventHandler FloatingSizeChanged;
	}
}
