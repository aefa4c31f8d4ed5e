using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using DevExpress.LookAndFeel;
using Devart.Shell.Controls;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	/// <summary>
	/// Base of the shell's window services: the collection of the shell's windows, the active
	/// window and the modal dialogs open over the shell. The tool windows are created after
	/// Initialize from HKLM\&lt;RegistryRoot&gt;ToolWindows\{window}: "Module" (the module that
	/// creates the window's control), "Caption" (a string resource name when "ResourceAssembly" is
	/// given) and an optional "Icon" (an image id of the image repository).
	/// </summary>
	public abstract class WindowService : CollectionBase, IWindowService, IService
	{
		private const string ToolWindowsKey = "ToolWindows";

		private IWindow activeWindow;
		private IWindow lastDocumentWindow;
		private readonly List<IntPtr> modalWindows = new List<IntPtr>();
		private WindowsLayout layout;
		/// <summary>
		/// While set, activation changes raise no events.
		/// </summary>
		protected bool suppressEvents;

		public event WindowEventHandler WindowActivated;
		public event DocumentWindowEventHandler WindowActiveViewChanged;
		/// <summary>
		/// Raised for each document window the service creates.
		/// </summary>
		public event WindowEventHandler WindowCreated;

		protected WindowService()
		{
			Initialize();
			CreateRegisteredToolWindows();
		}

		#region Collection
		public IWindow this[int index]
		{
			get { return (IWindow)InnerList[index]; }
		}

		public void Remove(IWindow window)
		{
			if (InnerList.Contains(window))
				List.Remove(window);
		}

		/// <summary>
		/// A removed window stops being the active or the last document window.
		/// </summary>
		protected override void OnRemove(int index, object value)
		{
			if (activeWindow == value)
				activeWindow = null;
			if (lastDocumentWindow == value)
				lastDocumentWindow = null;
			base.OnRemove(index, value);
		}
		#endregion

		#region Overridables
		protected virtual void Initialize()
		{
		}

		protected abstract IToolWindow CreateToolWindow(Guid windowId, Guid moduleId, string caption, Image icon);

		/// <summary>
		/// Another instance of an existing tool window; null when there is none with the id.
		/// </summary>
		public abstract IToolWindow CreateToolWindow(Guid windowId);

		public abstract IDocumentWindow CreateDocumentWindow(IDocument document);

		/// <summary>
		/// Sizes a tool window for when it floats; a zero dimension keeps that side.
		/// </summary>
		internal abstract void SetFloatingSize(IToolWindow toolWindow, Size size);

		public virtual WindowsLayout Layout
		{
			get { return layout; }
			set { layout = value; }
		}

		/// <summary>
		/// The active window when it is a document window, else the document window active last.
		/// </summary>
		public virtual IWindow ActiveDocumentWindow
		{
			get
			{
				if (activeWindow is IDocumentWindow)
					return activeWindow;
				return lastDocumentWindow;
			}
		}

		public virtual void Unload()
		{
		}

		protected virtual void OnWindowCreated(IWindow window)
		{
			if (WindowCreated != null)
				WindowCreated(window);
		}
		#endregion

		#region IWindowService
		/// <summary>
		/// The modal window opened last, else the main window.
		/// </summary>
		public IWin32Window DialogOwner
		{
			get
			{
				for (int i = modalWindows.Count - 1; i >= 0; i--)
				{
					Control control = Control.FromHandle(modalWindows[i]);
					if (control != null && !control.IsDisposed)
						return control;
				}
				return ServiceManager.MainWindow;
			}
		}

		/// <summary>
		/// Setting it moves the UI contexts of the old window's control or view to the new one's,
		/// makes a document window's document the active document, and tells an activated tool
		/// window's control. Unless events are suppressed, the property browser takes the window's
		/// selection and WindowActivated is raised.
		/// </summary>
		public IWindow ActiveWindow
		{
			get { return activeWindow; }
			set
			{
				if (activeWindow == value)
					return;
				IWindow oldWindow = activeWindow;
				activeWindow = value;
				string oldContext = GetUIContext(oldWindow);
				string newContext = GetUIContext(value);
				if (oldContext != newContext)
				{
					SetUIContextActive(oldContext, false);
					SetUIContextActive(newContext, true);
				}

				IDocumentWindow documentWindow = value as IDocumentWindow;
				if (documentWindow != null)
				{
					lastDocumentWindow = documentWindow;
					IDocumentService documents = ServiceManager.TryGetService<IDocumentService>();
					if (documents != null && documentWindow.Document != null && documents.ActiveDocument != documentWindow.Document)
						documents.ActiveDocument = documentWindow.Document;
				}
				IToolWindow toolWindow = value as IToolWindow;
				if (toolWindow != null && toolWindow.IsControlCreated)
				{
					IToolWindowControl control = toolWindow.HostedControl as IToolWindowControl;
					if (control != null)
						control.OnToolWindowActivated();
				}

				if (suppressEvents)
					return;
				IPropertyBrowserService browser = ServiceManager.TryGetService<IPropertyBrowserService>();
				if (browser != null)
					browser.UpdateSelectedObject(false);
				if (WindowActivated != null)
					WindowActivated(value);
			}
		}

		IDocumentWindow IWindowService.ActiveDocumentWindow
		{
			get { return ActiveDocumentWindow as IDocumentWindow; }
		}

		/// <summary>
		/// The window whose hosted control or document view holds the control; else the window
		/// in the Tag of the nearest parent that carries one (a document tab page).
		/// </summary>
		public IWindow GetWindowFromControl(Control control)
		{
			if (control == null)
				return null;
			foreach (IWindow window in InnerList)
			{
				IToolWindow toolWindow = window as IToolWindow;
				if (toolWindow != null)
				{
					if (toolWindow.IsControlCreated && ContainsControl(toolWindow.HostedControl, control))
						return window;
					continue;
				}
				IDocumentWindow documentWindow = window as IDocumentWindow;
				if (documentWindow != null && documentWindow.Document != null && documentWindow.Document.Views != null)
				{
					IDocumentViewCollection views = documentWindow.Document.Views;
					for (int i = 0; i < views.Count; i++)
						if (ContainsControl(views[i].Control as Control, control))
							return window;
				}
			}
			for (Control parent = control; parent != null; parent = parent.Parent)
			{
				IWindow window = parent.Tag as IWindow;
				if (window != null && InnerList.Contains(window))
					return window;
			}
			return null;
		}

		/// <summary>
		/// The first tool window with the id, or null.
		/// </summary>
		public IToolWindow FindToolWindow(Guid windowId)
		{
			foreach (object window in InnerList)
			{
				IToolWindow toolWindow = window as IToolWindow;
				if (toolWindow != null && toolWindow.Id == windowId)
					return toolWindow;
			}
			return null;
		}

		/// <summary>
		/// Gives the docking tabs of the control and its children the docking style of the current
		/// visual style, and the editors and grids the matching look and feel (the skin of the
		/// skinned styles, flat 3D otherwise).
		/// </summary>
		public void AdjustControlsStyle(Control control)
		{
			IVisualStyleService styleService = ServiceManager.TryGetService<IVisualStyleService>();
			if (control != null && styleService != null)
				AdjustControlStyle(control, styleService.Style);
		}

		/// <summary>
		/// A zero handle stands for a dialog shown by the caller without one yet.
		/// </summary>
		public void EnterModalMode(IntPtr handle)
		{
			modalWindows.Add(handle);
		}

		public void LeaveModalMode()
		{
			if (modalWindows.Count > 0)
				modalWindows.RemoveAt(modalWindows.Count - 1);
		}

		public bool InModalMode
		{
			get { return modalWindows.Count > 0; }
		}
		#endregion

		#region Helpers for the windows
		/// <summary>
		/// Called by a document window when it shows another view; the view's UI context follows
		/// when the window is active.
		/// </summary>
		internal void OnWindowActiveViewChanged(IDocumentWindow window, IDocumentView view, IDocumentView oldView)
		{
			if (window == activeWindow)
			{
				if (oldView != null)
					SetUIContextActive(oldView.UIContext, false);
				if (view != null)
					SetUIContextActive(view.UIContext, true);
			}
			if (WindowActiveViewChanged != null)
				WindowActiveViewChanged(window, view, oldView);
		}

		/// <summary>
		/// A window left the document area. When no window is active any more, the document window
		/// shown there takes over.
		/// </summary>
		internal void OnTabbedWindowClosed(IWindow window)
		{
			if (lastDocumentWindow == window)
				lastDocumentWindow = null;
			if (suppressEvents || activeWindow != null)
				return;
			IWindow next = ActiveDocumentWindow;
			if (next != null && next != window && next.Visible)
				next.Activate();
		}

		/// <summary>
		/// Replaces the list with the objects of the selection (addAsCollection) or with the
		/// selection itself; null leaves an empty list.
		/// </summary>
		public static void SetSelectedObjects(ref ArrayList selectedObjects, object selection, bool addAsCollection)
		{
			ArrayList list = new ArrayList();
			if (selection != null)
			{
				ICollection collection = selection as ICollection;
				if (addAsCollection && collection != null)
					list.AddRange(collection);
				else
					list.Add(selection);
			}
			selectedObjects = list;
		}
		#endregion

		#region Private methods
		private void CreateRegisteredToolWindows()
		{
			IShell shell = ServiceManager.Shell;
			if (shell == null)
				return;
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(shell.RegistryRoot + ToolWindowsKey, false);
				if (key == null)
					return;
				foreach (string name in key.GetSubKeyNames())
				{
					try
					{
						using (RegistryKey windowKey = key.OpenSubKey(name, false))
						{
							if (windowKey == null)
								continue;
							Guid windowId = new Guid(name);
							Guid moduleId = new Guid((string)windowKey.GetValue("Module"));
							string caption = MiscUtils.GetStringResource(windowKey, "Caption", string.Empty);
							Image icon = null;
							object iconId = windowKey.GetValue("Icon");
							IImageRepository images = ServiceManager.Images;
							if (iconId != null && images != null)
							{
								Image image = images.GetImage(Convert.ToInt32(iconId, System.Globalization.CultureInfo.InvariantCulture));
								if (image != null)
									icon = (Image)image.Clone();
							}
							if (FindToolWindow(windowId) == null)
								CreateToolWindow(windowId, moduleId, caption, icon);
						}
					}
					catch (Exception ex)
					{
						Tracer.WriteException(ex);
					}
				}
			}
			finally
			{
				if (key != null)
					key.Close();
			}
		}

		private static string GetUIContext(IWindow window)
		{
			IToolWindow toolWindow = window as IToolWindow;
			if (toolWindow != null)
			{
				IToolWindowControl control = toolWindow.IsControlCreated ? toolWindow.HostedControl as IToolWindowControl : null;
				return control != null ? control.UIContext : null;
			}
			IDocumentWindow documentWindow = window as IDocumentWindow;
			if (documentWindow != null && documentWindow.ActiveView != null)
				return documentWindow.ActiveView.UIContext;
			return null;
		}

		private static void SetUIContextActive(string context, bool active)
		{
			if (string.IsNullOrEmpty(context))
				return;
			IUIContextsService contexts = ServiceManager.GetService<IUIContextsService>();
			if (contexts != null)
				contexts.SetUIContextActive(context, active);
		}

		private static bool ContainsControl(Control host, Control control)
		{
			return host != null && (host == control || host.Contains(control));
		}

		private static void AdjustControlStyle(Control control, VisualStyle style)
		{
			Crownwood.DotNetMagic.Controls.TabControl tabControl = control as Crownwood.DotNetMagic.Controls.TabControl;
			if (tabControl != null)
				tabControl.Style = ControlsHelper.GetDotNetMagicStyle(style);
			PropertyInfo property = control.GetType().GetProperty("LookAndFeel", typeof(UserLookAndFeel));
			UserLookAndFeel lookAndFeel = property != null ? property.GetValue(control, null) as UserLookAndFeel : null;
			if (lookAndFeel != null)
			{
				string skin = ControlsHelper.GetDevExpressSkinName(style);
				if (skin.Length > 0)
					lookAndFeel.SetSkinStyle(skin);
				else
					lookAndFeel.SetStyle(LookAndFeelStyle.Style3D, style == VisualStyle.IDE2005, false);
			}
			foreach (Control child in control.Controls)
				AdjustControlStyle(child, style);
		}
		#endregion
	}
}
