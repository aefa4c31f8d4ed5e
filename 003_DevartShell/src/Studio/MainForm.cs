/*
 * Main window of the standalone studio shell. The constructor builds the bar manager, status bar
 * and docking panels and publishes the bar manager in ServiceManager.Globals. It then hooks the
 * document service, either at once or when that service is created later. Caption changes are
 * requested through UpdateCaption, which only sets a flag and posts an empty message; WndProc then
 * rebuilds the caption once through InternalUpdateCaption, so a burst of requests collapses into
 * one rebuild. Window size and state are read from the registry when the handle is created and
 * written back once, on close.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Devart.Common;
using Devart.Shell.Commands;
using Devart.Shell.Controls;
using Devart.Shell.Designer;
using Devart.Shell.Utils;

using DevExpress.XtraBars;
using DevExpress.XtraBars.Customization;
using DevExpress.XtraTabbedMdi;

namespace Devart.Shell.Studio
{
	internal sealed class MainForm : Form, IMainForm
	{
		#region Constructors

		public MainForm()
		{
			// Tracer.Enter returns an indent level that must be handed back to Tracer.Leave below.
			int traceIndent = Tracer.Enter("MainForm");
			InitializeComponent();
			Font = WinUtils.FontTahoma;
			Tracer.WriteInfoLine("InitializeComponent complete");
			barManager.UseF10KeyForMenu = false;

			this.Icon = ServiceManager.Shell.ProductInfo.Icon;
			// The starting size is 80% of the primary working area, e.g. 1920x1040 gives 1536x832.
			// CreateHandle can then replace it with the layout stored in the registry.
			this.Width = Screen.PrimaryScreen.WorkingArea.Width * 80 / 100;
			this.Height = Screen.PrimaryScreen.WorkingArea.Height * 80 / 100;

			Tracer.WriteInfoLine("Form state loaded");

			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

			if (ServiceManager.VisualStyle == null)
				throw new InvalidOperationException("The IVisualStyleService cannot be loaded.");

			ServiceManager.Globals["BarManager"] = barManager;

			// The document service may not exist yet; in that case ServiceCreated is watched, and
			// the subscription happens once the service appears.
			IDocumentService documents = ServiceManager.TryGetService<IDocumentService>();
			if (documents != null)
				documents.ActiveDocumentChanged += new EventHandler(Documents_ActiveDocumentChanged);
			else
				ServiceManager.ServiceCreated += new ServiceCreatedEventHandler(ServiceManager_ServiceCreated);
			Tracer.Leave(traceIndent);

			if (ServiceManager.GetService<IShell>().InitParameters.Features.ForceShowAtTaskBar)
				Activated += new EventHandler(MainForm_Activated);
		}

		/// <summary>
		/// Builds "project - base caption [debugging] - window", e.g. project P, base Studio and a
		/// modified document a.sql give "P - Studio - a.sql*". An active tool window tab takes
		/// precedence over the active document. Services that are not loaded yet are skipped rather
		/// than created.
		/// </summary>
		private void InternalUpdateCaption()
		{
			StringBuilder sb = new StringBuilder(256);

			var projects = ServiceManager.TryGetService<IProjectService>();
			if (projects != null)
			{
				var project = projects.CurrentProject;
				if (project != null)
				{
					sb.Append(project.Name);
					sb.Append(" - ");
				}
			}

			sb.Append(originalText);

			// IsServiceLoaded is checked first, so building the caption does not force the
			// debugger service to load.
			if (ServiceManager.IsServiceLoaded(typeof(IDebuggerService)) && ServiceManager.Debugger.HasDebugSession)
				sb.Append(" [" + GlossaryRes.Debugging + "]");

			bool updated = false;
			if (ServiceManager.IsServiceLoaded(typeof(IWindowService)))
			{
				var docManager = (Crownwood.DotNetMagic.Controls.TabbedGroups)((StudioWindowService)ServiceManager.Windows).DocumentManager;
				Crownwood.DotNetMagic.Controls.TabPage tabPage = docManager.ActiveTabPage;
				if (tabPage != null)
				{
					IToolWindow toolWindow = tabPage.Tag as IToolWindow;
					if (toolWindow != null)
					{
						sb.Append(" - " + toolWindow.Caption);
						updated = true;
					}
				}
			}

			if (ServiceManager.IsServiceLoaded(typeof(IDocumentService)) && !updated)
			{
				IDocument document = ServiceManager.Documents.ActiveDocument;
				if (document != null)
				{
					// A dependent document is shown with its parent's name, read-only mark and
					// modified star.
					if (document is IDependedDocument && ((IDependedDocument)document).ParentDocument != null)
						document = ((IDependedDocument)document).ParentDocument;
					sb.Append(" - ");
					if (document.Name != "")
					{
						sb.Append(document.Name);
						if (document.ReadOnly)
						{
							sb.Append(' ');
							sb.Append(ShellSR.CaptionReadOnly);
						}
					}
					else
					{
						sb.Append(document.Name);
					}
					if (document.Modified)
						sb.Append('*');
				}
			}

			Text = sb.ToString();
		}

		#endregion

		#region Events

		internal event WndProcDelegate WindowProcedure;

		#endregion

		#region Methods

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams p = base.CreateParams;
				p.ExStyle |= 0x10;	// WS_EX_NOPARENTNOTIFY
				return p;
			}
		}

		protected override void CreateHandle()
		{
			base.CreateHandle();
			// DragAcceptFiles needs the window handle, so it runs right after base.CreateHandle.
			// The stored size and state are applied here, falling back to maximized when nothing
			// is stored.
			UnsafeNativeMethods.DragAcceptFiles(this.Handle, true);
			RegUtils.LoadRegistryWindowInfo(ServiceManager.Shell.RegistryRoot + @"Windows\MainForm", this, LayoutInfo.Size |
				LayoutInfo.State | LayoutInfo.Maximized, FormWindowState.Maximized);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Dispose resets this to a zero handle.
			ServiceManager.MainWindow = (IWin32Window)this;
		}

		protected override void OnLoad(EventArgs e)
		{
			if (this.DesignMode)
				return;
			IComparer comparer = new ObjectToStringComparer();
			// Toolbars and categories are sorted once the form loads; barManager_CreateToolbar
			// re-sorts when toolbars are added while the form is visible.
			barManager.Bars.Sort(comparer);
			barManager.Categories.Sort(comparer);
			base.OnLoad(e);
			this.UpdateCaption();
		}

		protected override void WndProc(ref Message m)
		{
			// Applies the flag set by UpdateCaption. The posted message exists only to get here,
			// but any other message also triggers a pending rebuild.
			if (this.updateCaptionRequired)
			{
				this.updateCaptionRequired = false;
				this.InternalUpdateCaption();
			}

			// A WindowProcedure subscriber that returns true consumes the message, and the base
			// handler never sees it. With several subscribers, only the last subscriber's return
			// value counts.
			if (this.WindowProcedure != null && this.WindowProcedure(ref m))
				return;

			// ObjectDisposedException thrown while a message is handled is traced and swallowed,
			// so the message loop keeps running.
			try
			{
				base.WndProc(ref m);
				// After the base handler fills MINMAXINFO, the maximized position is moved up and
				// left by twice the edge thickness, e.g. an edge of 2 pixels places the maximized
				// window at (-4, -4).
				if (m.Msg == NativeMethods.WM_GETMINMAXINFO)
				{
					NativeMethods.MINMAXINFO minmax = (NativeMethods.MINMAXINFO)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.MINMAXINFO));
					minmax.ptMaxPosition.X = -UnsafeNativeMethods.GetSystemMetrics(45 /* SM_CXEDGE */) * 2;
					minmax.ptMaxPosition.Y = -UnsafeNativeMethods.GetSystemMetrics(46 /* SM_CYEDGE */) * 2;
					Marshal.StructureToPtr(minmax, m.LParam, true);
				}
				else if (m.Msg == NativeMethods.WM_SYSCOLORCHANGE)
				{
					ServiceManager.Globals["WM_SYSCOLORCHANGE"] = true;
				}
			}
			catch (ObjectDisposedException ex)
			{
				Tracer.WriteException(ex);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// The flag makes the layout save and the hiding happen only on the first call.
			if (this.applicationClosed)
				return;
			this.applicationClosed = true;

			base.OnClosed(e);
			RegUtils.SaveRegistryWindowInfo(ServiceManager.Shell.RegistryRoot + @"Windows\MainForm", this,
				LayoutInfo.Size | LayoutInfo.State | LayoutInfo.Maximized);
			this.Visible = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (barManager != null)
				{
					barManager.Dispose();
					barManager = null;
					// Clears the global published in the constructor, so the disposed manager is
					// no longer handed out.
					ServiceManager.Globals["BarManager"] = null;
				}

				ServiceManager.MainWindow = new Win32Window(IntPtr.Zero);
				if (components != null)
					components.Dispose();

				IDocumentService documents = ServiceManager.TryGetService<IDocumentService>();
				// Removing a newly created delegate works because delegates compare equal by
				// target and method.
				if (documents != null)
					documents.ActiveDocumentChanged -= new EventHandler(Documents_ActiveDocumentChanged);
			}
			base.Dispose(disposing);
		}

		protected override void OnHelpRequested(HelpEventArgs e)
		{
			// Help requests that arrive while the window is disabled, such as behind a modal
			// dialog, are ignored and not marked handled.
			if (UnsafeNativeMethods.IsWindowEnabled(Handle))
			{
				var service = ServiceManager.GetService(typeof(IWebBrowserService)) as IWebBrowserService;
				if (service != null)
					service.ShowBrowser();

				e.Handled = true;
				base.OnHelpRequested(e);
			}
		}

		#endregion

		#region Properties

		public object BarManager
		{
			get { return barManager; }
		}

		public string CaptionBase
		{
			get { return originalText; }
			set
			{
				// Before the handle exists, the value is only stored; OnLoad builds the caption
				// later.
				originalText = value;
				if (IsHandleCreated)
					this.UpdateCaption();
			}
		}

		public Control DockingOuterControl
		{
			get { return dockingOuterControl; }
		}

		public Control DockingInnerControl
		{
			get { return dockingInnerControl; }
		}

		public ContainerControl DockingContainer
		{
			get { return backgroundControl; }
		}

		public ToolTip ToolTip
		{
			get { return toolTip; }
		}

		/// <summary>
		/// Coalesces requests: while one is pending, further calls return at once. Message 0 is an
		/// empty message posted only to make WndProc run. Without a handle, only the flag is set,
		/// and the next message handled applies it.
		/// </summary>
		public void UpdateCaption()
		{
			if (this.updateCaptionRequired)
				return;

			this.updateCaptionRequired = true;
			if (this.IsHandleCreated)
				UnsafeNativeMethods.PostMessage(this.Handle, 0, 0, 0);
		}

		#endregion

		#region InitializeComponent

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip = new System.Windows.Forms.ToolTip(components);
			this.barManager = new DevExpress.XtraBars.BarManager();
			this.statusBar = new DevExpress.XtraBars.Bar();
			this.barAndDockingController = new Devart.Shell.Controls.StyledBarAndDockingController(components);
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.backgroundControl = new System.Windows.Forms.UserControl();
			this.dockingOuterControl = new System.Windows.Forms.Panel();
			this.dockingInnerControl = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.barAndDockingController)).BeginInit();
			this.SuspendLayout();
			// 
			// barManager
			// 
			this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.statusBar});
			this.barManager.Controller = this.barAndDockingController;
			this.barManager.DockControls.Add(this.barDockControlTop);
			this.barManager.DockControls.Add(this.barDockControlBottom);
			this.barManager.DockControls.Add(this.barDockControlLeft);
			this.barManager.DockControls.Add(this.barDockControlRight);
			this.barManager.Form = this;
			this.barManager.MaxItemId = 0;
			this.barManager.StatusBar = this.statusBar;
			this.barManager.MenuAnimationType = DevExpress.XtraBars.AnimationType.None;
			this.barManager.CreateCustomizationForm += new DevExpress.XtraBars.CreateCustomizationFormEventHandler(this.barManager_CreateCustomizationForm);
			this.barManager.CreateToolbar += new DevExpress.XtraBars.CreateToolbarEventHandler(this.barManager_CreateToolbar);
			this.barManager.ShortcutItemClick += new DevExpress.XtraBars.ShortcutItemClickEventHandler(this.barManager_ShortcutItemClick);
			// 
			// statusBar
			// 
			this.statusBar.BarName = "StatusBar";
			this.statusBar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
			this.statusBar.DockCol = 0;
			this.statusBar.DockRow = 0;
			this.statusBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
			this.statusBar.OptionsBar.AllowQuickCustomization = false;
			this.statusBar.OptionsBar.DisableClose = true;
			this.statusBar.OptionsBar.DisableCustomization = true;
			this.statusBar.OptionsBar.DrawDragBorder = false;
			this.statusBar.OptionsBar.DrawSizeGrip = true;
			this.statusBar.OptionsBar.Hidden = true;
			this.statusBar.OptionsBar.UseWholeRow = true;
			// 
			// barAndDockingController
			// 
			this.barAndDockingController.PropertiesBar.AllowLinkLighting = false;
			this.barAndDockingController.PropertiesBar.ScaleIcons = false;
			// 
			// dockingOuterControl
			// 
			this.dockingOuterControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.dockingOuterControl.Name = "dockingOuterControl";
			this.dockingOuterControl.Size = new System.Drawing.Size(792, 0);
			this.dockingOuterControl.TabIndex = 4;
			// 
			// dockingInnerControl
			// 
			this.dockingInnerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dockingInnerControl.Name = "dockingInnerControl";
			this.dockingInnerControl.Size = new System.Drawing.Size(792, 573);
			this.dockingInnerControl.TabIndex = 5;
			// 
			// backgroundControl
			// 
			this.backgroundControl.BackColor = System.Drawing.SystemColors.ControlDark;
			this.backgroundControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.backgroundControl.Name = "backgroundControl";
			this.backgroundControl.TabIndex = 0;
			this.backgroundControl.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.barDockControlLeft,
            this.barDockControlRight,
            this.barDockControlBottom,
            this.barDockControlTop,
            this.dockingInnerControl,
            this.dockingOuterControl});
			// 
			// MainForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(792, 573);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.backgroundControl});
			this.MinimumSize = new System.Drawing.Size(200, 200);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.WindowState = System.Windows.Forms.FormWindowState.Normal;
			((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.barAndDockingController)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		#region Event handlers

		private void barManager_CreateCustomizationForm(object sender, CreateCustomizationFormEventArgs e)
		{
			BarCustomizationForm customForm = new BarCustomizationForm();
			customForm.Init(barManager);
			e.CustomizationForm = customForm;
		}

		private void barManager_CreateToolbar(object sender, DevExpress.XtraBars.CreateToolbarEventArgs e)
		{
			// Re-sorts only while the form is visible; during start-up OnLoad sorts everything
			// once.
			if (this.Visible == true)
				barManager.Bars.Sort(new ObjectToStringComparer());
		}

		private void barManager_ShortcutItemClick(object sender, ShortcutItemClickEventArgs e)
		{
			// Cancelling the event keeps the bar manager from acting on item shortcuts itself.
			e.Cancel = true;
		}

		private void ServiceManager_ServiceCreated(Guid serviceId, object service)
		{
			IDocumentService documentService = service as IDocumentService;
			if (documentService != null)
			{
				// The handler removes itself after the first document service appears, so the
				// subscription is made only once.
				ServiceManager.ServiceCreated -= new ServiceCreatedEventHandler(ServiceManager_ServiceCreated);
				documentService.ActiveDocumentChanged += new EventHandler(Documents_ActiveDocumentChanged);
			}
		}

		private void Documents_ActiveDocumentChanged(object sender, EventArgs e)
		{
			this.UpdateCaption();
		}

		private void MainForm_Activated(object sender, EventArgs e)
		{
			// Runs once: the handler is unsubscribed on the first activation, and it is registered
			// only when ForceShowAtTaskBar is set.
			Activated -= new EventHandler(MainForm_Activated);
			// Bring MainForm to top (The 2 calls are needed to ensure that the window
			// gets to the top). Save current window state first.
			FormWindowState state = WindowState;
			UnsafeNativeMethods.ShowWindow(Handle, NativeMethods.SW_HIDE);
			UnsafeNativeMethods.ShowWindow(Handle, NativeMethods.SW_SHOW);
			WindowState = state;
		}

		#endregion

		#region IMainForm implementation

		bool IMainForm.IsHandleCreated
		{
			get { return IsHandleCreated; }
		}

		bool IMainForm.IsDisposed
		{
			get { return IsDisposed; }
		}

		bool IMainForm.Visible
		{
			get { return Visible; }
		}

		FormWindowState IMainForm.WindowState
		{
			get { return WindowState; }
		}

		void IMainForm.Activate()
		{
			Activate();
		}

		#endregion

		#region Fields

		private System.ComponentModel.IContainer components;
		private ToolTip toolTip;
		private StyledBarAndDockingController barAndDockingController;
		private BarDockControl barDockControlTop;
		private BarDockControl barDockControlBottom;
		private BarDockControl barDockControlLeft;
		private BarDockControl barDockControlRight;
		private Bar statusBar;
		private BarManager barManager;
		private UserControl backgroundControl;
		private Panel dockingOuterControl;
		private Panel dockingInnerControl;
		/// <summary>
		/// Set by UpdateCaption and cleared in WndProc just before the caption is rebuilt.
		/// </summary>
		private bool updateCaptionRequired;
		/// <summary>
		/// Guards OnClosed so the registry save runs only once.
		/// </summary>
		private bool applicationClosed;
		/// <summary>
		/// Base caption set through CaptionBase; it is empty until then.
		/// </summary>
		private string originalText = string.Empty;
		#endregion

	}
}
