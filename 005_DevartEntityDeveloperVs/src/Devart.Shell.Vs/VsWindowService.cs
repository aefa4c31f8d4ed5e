using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.Shell.Vs
{
	/// <summary>
	/// The shell's windows inside Visual Studio: the tool windows registered for the shell
	/// (WindowService reads them), whose controls the package's panes host; documents open in Visual
	/// Studio's editors.
	/// </summary>
	public class VsWindowService : WindowService
	{
		protected override IToolWindow CreateToolWindow(Guid windowId, Guid moduleId, string caption, Image icon)
		{
			VsToolWindow window = new VsToolWindow(windowId, moduleId, caption);
			InnerList.Add(window);
			return window;
		}

		/// <summary>
		/// Visual Studio makes one pane per tool window here.
		/// </summary>
		public override IToolWindow CreateToolWindow(Guid windowId)
		{
			return null;
		}

		public override IDocumentWindow CreateDocumentWindow(IDocument document)
		{
			return null;
		}

		internal override void SetFloatingSize(IToolWindow toolWindow, Size size)
		{
		}
	}

	/// <summary>
	/// A shell tool window shown in the Visual Studio frame with its id: the module named in its
	/// registration creates its control; showing and closing go to the frame.
	/// </summary>
	public class VsToolWindow : IToolWindow
	{
		private readonly Guid id;
		private readonly Guid moduleId;
		private string caption;
		private Control control;
		private ICollection selectedObjects;
		private IHelpContext helpContext;
		private bool linkable = true;
		private bool autoHides;
		private bool floating;
		private WindowVisibility visibility;

		public VsToolWindow(Guid id, Guid moduleId, string caption)
		{
			this.id = id;
			this.moduleId = moduleId;
			this.caption = caption;
		}

		/// <summary>
		/// The Visual Studio frame of the window; null when there is none and create is false.
		/// </summary>
		private IVsWindowFrame GetFrame(bool create)
		{
			IVsUIShell shell = Package.GetGlobalService(typeof(SVsUIShell)) as IVsUIShell;
			Guid key = id;
			IVsWindowFrame frame = null;
			if (shell != null)
				shell.FindToolWindow((uint)(create ? __VSFINDTOOLWIN.FTW_fForceCreate : __VSFINDTOOLWIN.FTW_fFrameOnly), ref key, out frame);
			return frame;
		}

		#region IToolWindow

		public Guid Id
		{
			get { return id; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		public Control HostedControl
		{
			get
			{
				if (control == null)
				{
					IModuleManager modules = ServiceManager.Modules;
					IModule module = modules != null ? modules.LoadModule(moduleId) : null;
					IToolWindowControl windowControl = module != null ? module.CreateToolWindowControl(id) : null;
					if (windowControl != null)
						windowControl.Window = this;
					control = windowControl as Control;
				}
				return control;
			}
		}

		public bool IsControlCreated
		{
			get { return control != null; }
		}

		public bool Visible
		{
			get
			{
				IVsWindowFrame frame = GetFrame(false);
				return frame != null && frame.IsVisible() == VSConstants.S_OK;
			}
			set
			{
				if (value)
					ShowNoActivate();
				else
					Close();
			}
		}

		public void Activate()
		{
			IVsWindowFrame frame = GetFrame(true);
			if (frame != null)
				frame.Show();
		}

		public void ShowNoActivate()
		{
			IVsWindowFrame frame = GetFrame(true);
			if (frame != null)
				frame.ShowNoActivate();
		}

		public void Close()
		{
			IVsWindowFrame frame = GetFrame(false);
			if (frame != null)
				frame.Hide();
		}

		public ICollection SelectedObjects
		{
			get { return selectedObjects; }
			set { selectedObjects = value; }
		}

		public IHelpContext HelpContext
		{
			get { return helpContext; }
			set { helpContext = value; }
		}

		public bool IsFloating
		{
			get { return floating; }
			set { floating = value; }
		}

		public bool Linkable
		{
			get { return linkable; }
			set { linkable = value; }
		}

		public bool AutoHides
		{
			get { return autoHides; }
			set { autoHides = value; }
		}

		public WindowVisibility Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		#endregion
	}
}
