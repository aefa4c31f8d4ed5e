/*
 * Hosts the studio's tool windows in a docking manager and its document windows in a tabbed-group
 * manager, and keeps an ordered stack of windows, most recent first, for the window menu and for
 * Ctrl+Tab switching. Initialize, when a main form service exists, builds the docking manager,
 * subscribes to its events and to options, style and service events, and registers the window
 * commands. The tabbed-group manager and the window stack are created together, the first time a
 * document window is opened or DocumentManager is read. Page changes and the Ctrl key state feed
 * UpdateWindowStack. BeginLayout and EndLayout nest through a counter and save and restore tabbed
 * tool windows around layout changes.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using Devart.XBars;
using Devart.XBars.Native;
using Devart.XEditors;
using Devart.XGrid;
using Devart.Ole.UndoManager;
using CD = Devart.Shell.CommonRes.ED.CommonRes;
using CR = Devart.Shell.Studio.ED.StudioRes;
using Devart.Shell.Controls;
using Devart.Shell.Utils;
using Devart.Shell.Interfaces.ED;
using System.Collections.Generic;
using Devart.Common;
using Devart.XData;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// Manages window docking dependences
	/// </summary>
	public sealed class StudioWindowService : WindowService, IStudioWindowService
	{
		/// <summary>
		/// Tab controls created by the document manager. They are added in
		/// documentManager_TabControlCreated and removed in documentManager_TabControlRemoved, so
		/// VisualStyleChanged can restyle every live one.
		/// </summary>
		private List<Crownwood.DotNetMagic.Controls.TabControl> tabControls = new List<Crownwood.DotNetMagic.Controls.TabControl>();

		/// <summary>
		/// Nothing is built here; the docking setup and command registration happen in Initialize.
		/// </summary>
		public StudioWindowService()
		{
		}

		#region Internal properties
		/// <summary>
		/// Created in Initialize and null before it runs.
		/// </summary>
		internal ImageList ImageList
		{
			get { return imageList; }
		}

		/// <summary>
		/// Windows ordered by recent use, with index 0 the most recent. It stays null until the
		/// document manager is created.
		/// </summary>
		internal ArrayList WindowStack
		{
			get { return windowStack; }
		}

		/// <summary>
		/// The getter rescans the windows and caches the result: true only when every
		/// StudioToolWindow auto-hides, so a list with no tool windows reports true. For example,
		/// three tool windows with one docked open gives false.
		/// </summary>
		private bool AutoHideAll
		{
			get
			{
				autoHideAll = true;
				for (int i = 0; i < InnerList.Count; i++)
				{
					StudioToolWindow wnd = InnerList[i] as StudioToolWindow;
					if (wnd != null && !wnd.AutoHides)
					{
						autoHideAll = false;
						break;
					}
				}
				return autoHideAll;
			}
			set
			{
				// The setter compares against the cached field, which the getter refreshes on each
				// read, and does nothing when the value is unchanged.
				if (autoHideAll != value)
				{
					autoHideAll = value;
					for (int i = 0; i < InnerList.Count; i++)
					{
						StudioToolWindow wnd = InnerList[i] as StudioToolWindow;
						if (wnd != null)
							wnd.AutoHides = autoHideAll;
					}
					// Turning auto-hide on slides the tool windows away, so focus moves to the
					// active document or to the main form.
					if (autoHideAll)
						OnToolWindowHidden();
				}
			}
		}

		/// <summary>
		/// Each change reorders the stack. Releasing Ctrl after cycling with NextDocument therefore
		/// moves the window finally reached to the top.
		/// </summary>
		private bool ControlPressed
		{
			get { return controlPressed; }
			set
			{
				if (controlPressed != value)
				{
					controlPressed = value;
					UpdateWindowStack();
				}
			}
		}

		private Hashtable icons = new Hashtable();

		/// <summary>
		/// ShowWindow command that shows a window without activating it.
		/// </summary>
		private const int SW_SHOWNA = 8;

		private DevExpress.XtraBars.BarManager barManager;
		private Crownwood.DotNetMagic.Docking.DockingManager dockingManager;
		private Crownwood.DotNetMagic.Controls.TabbedGroups documentManager;
		private IMainForm mainForm;
		private ToolTip toolTip;

		/// <summary>
		/// Cached by the AutoHideAll getter and setter, and copied into each new tool window by the
		/// protected CreateToolWindow.
		/// </summary>
		private bool autoHideAll;
		/// <summary>
		/// Tab under the mouse when its tooltip was last set. It is reset on page changes so the
		/// next mouse move sets the tooltip again.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.TabPage lastToolTipPage;
		private bool controlPressed;
		/// <summary>
		/// Set while SwitchDocument activates a window with Ctrl held, so UpdateWindowStack leaves
		/// the order untouched during a Ctrl+Tab cycle.
		/// </summary>
		private bool noStackChange;
		/// <summary>
		/// Set during RestoreTabbedWindows so restored pages that gain focus do not change
		/// ActiveWindow.
		/// </summary>
		private bool suppressPageGotFocus;
		private bool unloading;
		/// <summary>
		/// Active window captured by the outermost BeginLayout, together with whether it was a
		/// visible document window, and reactivated by EndLayout.
		/// </summary>
		private IWindow oldActiveWindow;
		private bool oldActiveWindowVisible;
		/// <summary>
		/// Nesting depth of BeginLayout calls; only the transitions from 0 and back to 0 do any
		/// work.
		/// </summary>
		private int layoutCounter;
		private ImageList imageList;
		/// <summary>
		/// Maps each RecentWindowN command to its number N, which is also its index into
		/// windowStack.
		/// </summary>
		private Hashtable commandToRecentWindow;
		/// <summary>
		/// Maximum number of recent-window menu items, read from the Shell option
		/// WindowMenuItemsCount.
		/// </summary>
		private int recentWindowsDisplayCount;
		private ArrayList windowStack;
		/// <summary>
		/// Stack position reached by NextDocument or PrevDocument during the current Ctrl+Tab
		/// cycle; it is reset to 0 when Ctrl is released.
		/// </summary>
		private int tabPressedCount;

		/// <summary>
		/// Set at the start of Unload and never cleared.
		/// </summary>
		internal bool Unloading
		{
			get { return unloading; }
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Called from OnRemoveComplete whenever a window leaves the collection. Once the stack is
		/// empty, it looks up top-level windows titled PopupBase and destroys the first one found.
		/// Only in that case does it also look up and destroy a NativePopupShadow window.
		/// </summary>
		internal void RemoveWindowFromStack(object window)
		{
      if (windowStack != null)
        windowStack.Remove(window);

			if (windowStack != null && windowStack.Count == 0)
			{
				IntPtr hPopupBase = UnsafeNativeMethods.FindWindowW(null, "PopupBase");
				if (hPopupBase != IntPtr.Zero)
				{
					UnsafeNativeMethods.DestroyWindow(hPopupBase);

					IntPtr hPopupShadow = UnsafeNativeMethods.FindWindowW(null, "NativePopupShadow");
					if (hPopupShadow != IntPtr.Zero)
						UnsafeNativeMethods.DestroyWindow(hPopupShadow);
				}
			}
		}
		#endregion Internal methods

		#region Protected overriden members
		/// <summary>
		/// Every step after the image list depends on the main form service. Without it, no docking
		/// manager is built, no event is subscribed and no command handler is registered.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			// 16x16 icons with 32-bit colour; Fuchsia pixels are treated as transparent.
			imageList = new ImageList();
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			imageList.ImageSize = new System.Drawing.Size(16, 16);
			imageList.TransparentColor = System.Drawing.Color.Fuchsia;
			mainForm = ServiceManager.GetService(typeof(IMainForm)) as IMainForm;
			if (mainForm != null)
			{
				barManager = (DevExpress.XtraBars.BarManager)mainForm.BarManager;
				toolTip = mainForm.ToolTip;

				ServiceManager.VisualStyle.StyleChanged += new EventHandler(VisualStyleChanged);
				// The docking style is derived from the current visual style. VisualStyleChanged,
				// subscribed just above, keeps it in step later.
				dockingManager = new StudioDockingManager(this.MainForm.DockingContainer, ControlsHelper.GetDotNetMagicStyle(ServiceManager.VisualStyle.Style));
				dockingManager.InnerControl = mainForm.DockingInnerControl;

				dockingManager.InnerMinimum = new System.Drawing.Size(50, 50);
				dockingManager.OuterControl = mainForm.DockingOuterControl;
				dockingManager.AllowRedocking = true;
				dockingManager.AllowResize = true;
				dockingManager.InsideFill = false;
				dockingManager.ContentAutoHideClosed += new Crownwood.DotNetMagic.Docking.DockingManager.ContentHandler(dockingManager_ContentAutoHideClosed);
				dockingManager.ContentHidden += new Crownwood.DotNetMagic.Docking.DockingManager.ContentHiddenHandler(dockingManager_ContentHidden);
				dockingManager.ContentHiding += new Crownwood.DotNetMagic.Docking.DockingManager.ContentHidingHandler(dockingManager_ContentHiding);
				dockingManager.DoubleClickDock += new Crownwood.DotNetMagic.Docking.DockingManager.DoubleClickDockHandler(dockingManager_DoubleClickDock);
				dockingManager.FloatingFormActivated += new Crownwood.DotNetMagic.Docking.DockingManager.FloatingFormHandler(dockingManager_FloatingFormActivated);
				dockingManager.WindowActivated += new Crownwood.DotNetMagic.Docking.DockingManager.WindowHandler(dockingManager_WindowActivated);
				dockingManager.LayoutChanged += new EventHandler(dockingManager_LayoutChanged);

				// The shortcut service may not exist yet. ServiceManager_ServiceCreated attaches
				// the key hooks once it is created.
				ServiceManager.ServiceCreated += new ServiceCreatedEventHandler(ServiceManager_ServiceCreated);
				ServiceManager.Shell.ModulesUnloading += new ModulesUnloadingEventHandler(Shell_BeforeIdeClosed);
				// Called once directly so recentWindowsDisplayCount holds a value before any
				// OptionsChanged event arrives.
				Options_OptionsChanged("Shell");
				ServiceManager.Options.OptionsChanged += new OptionsChangedEventHandler(Options_OptionsChanged);

				ICommandTarget target = ServiceManager.UIShell as ICommandTarget;
				ICommandService commands = ServiceManager.Commands;
				commandToRecentWindow = new Hashtable();
				// Probes RecentWindow0, RecentWindow1 and so on until FindCommand returns null. If
				// RecentWindow0 to RecentWindow9 exist, ten commands get the same pair of handlers
				// and are mapped to indices 0 to 9.
				for (int i = 0; ; ++i)
				{
					ICommand command = commands.FindCommand("RecentWindow" + i, "Standard");
					if (command == null)
						break;
					target.RegisterCommandHandlers(command.Name, command.Group, new CommandHandler(RecentWindow_Invoke), new CommandHandler(RecentWindow_Update));
					commandToRecentWindow.Add(command, i);
				}

				// Several commands share update handlers. The four group commands use
				// WindowTabbedGroup_Update, and CloseAllWindows shares WindowWindows_Update with
				// Windows.
				target.RegisterCommandHandlers("Close", "Standard",
					new CommandHandler(WindowCloseDocumentWindow_Invoke),
					new CommandHandler(WindowCloseDocumentWindow_Update));
				target.RegisterCommandHandlers("CloseAllButThis", "Standard",
					new CommandHandler(WindowCloseAllButThis_Invoke),
					new CommandHandler(WindowCloseAllButThis_Update));
				target.RegisterCommandHandlers("HideWindow", "Standard",
					new CommandHandler(WindowHide_Invoke),
					new CommandHandler(WindowHide_Update));
				target.RegisterCommandHandlers("Dockable", "Standard",
					new CommandHandler(WindowDockable_Invoke),
					new CommandHandler(WindowDockable_Update));
				target.RegisterCommandHandlers("Tabbed", "Standard",
					new CommandHandler(WindowTabbed_Invoke),
					new CommandHandler(WindowTabbed_Update));
				target.RegisterCommandHandlers("AutoHide", "Standard",
					new CommandHandler(WindowAutoHide_Invoke),
					new CommandHandler(WindowAutoHide_Update));
				target.RegisterCommandHandlers("AutoHideAll", "Standard",
					new CommandHandler(WindowAutoHideAll_Invoke),
					new CommandHandler(WindowAutoHideAll_Update));
				target.RegisterCommandHandlers("NewHorizontalGroup", "Standard",
					new CommandHandler(WindowNewHorizontalGroup_Invoke),
					new CommandHandler(WindowTabbedGroup_Update));
				target.RegisterCommandHandlers("NewVerticalGroup", "Standard",
					new CommandHandler(WindowNewVerticalGroup_Invoke),
					new CommandHandler(WindowTabbedGroup_Update));
				target.RegisterCommandHandlers("NextGroup", "Standard",
					new CommandHandler(WindowNextGroup_Invoke),
					new CommandHandler(WindowTabbedGroup_Update));
				target.RegisterCommandHandlers("PreviousGroup", "Standard",
					new CommandHandler(WindowPreviousGroup_Invoke),
					new CommandHandler(WindowTabbedGroup_Update));
				target.RegisterCommandHandlers("CloseAllWindows", "Standard",
					new CommandHandler(WindowCloseAll_Invoke),
					new CommandHandler(WindowWindows_Update));
				target.RegisterCommandHandlers("Windows", "Standard",
					new CommandHandler(WindowWindows_Invoke),
					new CommandHandler(WindowWindows_Update));
				// These two are registered with no update handler, and both go to
				// SwitchDocument_Invoke, which tells them apart by command name.
				target.RegisterCommandHandlers("NextDocument", "Standard", new CommandHandler(SwitchDocument_Invoke), null);
				target.RegisterCommandHandlers("PrevDocument", "Standard", new CommandHandler(SwitchDocument_Invoke), null);
				target.RegisterCommandHandlers("Prominent", "Standard",
					new CommandHandler(WindowProminent_Invoke),
					new CommandHandler(WindowProminent_Update));
				target.RegisterCommandHandlers("Rebalance", "Standard",
					new CommandHandler(WindowRebalance_Invoke),
					new CommandHandler(WindowRebalance_Update));
			}
		}

		/// <summary>
		/// A new tool window copies the cached auto-hide-all flag, so it auto-hides if the last
		/// AutoHideAll read or set was true.
		/// </summary>
		protected override IToolWindow CreateToolWindow(Guid windowId, Guid moduleId, string caption, System.Drawing.Image icon)
		{
			StudioToolWindow window = new StudioToolWindow(this, windowId, moduleId, caption, icon);
			window.AutoHides = autoHideAll; ;
			List.Add(window);
			return window;
		}

		/// <summary>
		/// Collection hook that keeps removed windows out of the recent-window stack.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			RemoveWindowFromStack(value);
		}

		/// <summary>
		/// For a floating tool window, the form itself is resized. The height becomes the requested
		/// height plus the tool-window caption height, and the width only ever grows. For example,
		/// a request of 300x200 with a 250-wide client area gives width 300 and height 200 plus the
		/// caption. A docked window only records the size for later floating. A zero dimension is
		/// left unchanged in both cases.
		/// </summary>
		internal override void SetFloatingSize(IToolWindow toolWindow, System.Drawing.Size wdSize)
		{
			Crownwood.DotNetMagic.Docking.FloatingForm floatingForm = toolWindow.HostedControl.FindForm() as Crownwood.DotNetMagic.Docking.FloatingForm;
			if (floatingForm != null)
			{
				if (wdSize.Height != 0)
					floatingForm.Height = wdSize.Height + SystemInformation.ToolWindowCaptionHeight;
				if (wdSize.Width != 0 && floatingForm.ClientSize.Width < wdSize.Width)
					floatingForm.Width = wdSize.Width;
			}
			else
				SetToolWindowSize(toolWindow as StudioToolWindow, wdSize);
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Builds the document area on first use, together with the window stack. The built-in
		/// shortcuts for close, prominent, rebalance, move and split are cleared, so these actions
		/// are reached through the registered commands instead. The manager starts hidden;
		/// CreateDocumentWindow makes it visible.
		/// </summary>
		private void CreateDocumentManager()
		{
      windowStack = new ArrayList();
			documentManager = new Crownwood.DotNetMagic.Controls.TabbedGroups();
			((System.ComponentModel.ISupportInitialize)(documentManager)).BeginInit();
			documentManager.Dock = System.Windows.Forms.DockStyle.Fill;
			documentManager.IDE2005StyleNormal = Crownwood.DotNetMagic.Controls.IDE2005Style.Manual;
			documentManager.IDE2005StyleProminent = Crownwood.DotNetMagic.Controls.IDE2005Style.Manual;
			documentManager.IDE2005StyleSelected = Crownwood.DotNetMagic.Controls.IDE2005Style.Manual;
			documentManager.OfficeStyleNormal = ((Crownwood.DotNetMagic.Controls.OfficeStyle)((((Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderFillLinearGradient | Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderBorderNone)
				| Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderFontRegular)
				| Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderTextTrim)));
			documentManager.OfficeStyleProminent = ((Crownwood.DotNetMagic.Controls.OfficeStyle)((((Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderFillLinearGradient | Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderBorderNone)
				| Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderFontRegular)
				| Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderTextTrim)));
			documentManager.OfficeStyleSelected = ((Crownwood.DotNetMagic.Controls.OfficeStyle)((((Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderFillLinearGradient | Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderBorderNone)
				| Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderFontRegular)
				| Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderTextTrim)));
			documentManager.CloseShortcut = System.Windows.Forms.Keys.None;
			documentManager.ProminentShortcut = System.Windows.Forms.Keys.None;
			documentManager.RebalanceShortcut = System.Windows.Forms.Keys.None;
			documentManager.MovePreviousShortcut = System.Windows.Forms.Keys.None;
			documentManager.MoveNextShortcut = System.Windows.Forms.Keys.None;
			documentManager.SplitVerticalShortcut = System.Windows.Forms.Keys.None;
			documentManager.SplitHorizontalShortcut = System.Windows.Forms.Keys.None;
			documentManager.Font = WinUtils.FontTahoma;
			documentManager.Style = dockingManager.Style;
			documentManager.Visible = false;
			documentManager.TabControlCreated += new Crownwood.DotNetMagic.Controls.TabbedGroups.TabControlCreatedHandler(documentManager_TabControlCreated);
			documentManager.TabControlRemoved += new Crownwood.DotNetMagic.Controls.TabbedGroups.TabControlRemovedHandler(documentManager_TabControlRemoved);
			documentManager.PageChanged += new Crownwood.DotNetMagic.Controls.TabbedGroups.PageChangeHandler(documentManager_PageChanged);
			documentManager.PageRemoving += new Crownwood.DotNetMagic.Controls.TabbedGroups.PageRemovingHandler(documentManager_PageRemoving);
			documentManager.PageCloseRequest += new Crownwood.DotNetMagic.Controls.TabbedGroups.PageCloseRequestHandler(documentManager_PageCloseRequest);
			documentManager.PageContextMenu += new Crownwood.DotNetMagic.Controls.TabbedGroups.PageContextMenuHandler(documentManager_PageContextMenu);
			mainForm.DockingInnerControl.Controls.Add(documentManager);
			((System.ComponentModel.ISupportInitialize)(documentManager)).EndInit();
			// Lets the main form take focus when the last document closes.
			ServiceManager.Documents.DocumentClosed += new DocumentEventHandler(Documents_DocumentClosed);
		}

		/// <summary>
		/// Only tool windows that are visible, docked rather than auto-hiding, and the front tab of
		/// their group have their hosted control created here. Other tabs in the same group stay
		/// uncreated.
		/// </summary>
		private void ForceVisibleToolWindowControlCreation()
		{
			for (int i = 0; i < Count; i++)
			{
				IToolWindow window = this[i] as IToolWindow;
				if (window != null && !window.AutoHides && !window.IsControlCreated)
					if (((IWindow)window).Visible)
					{
						if (((StudioToolWindow)window).Content.ParentWindowContent.CurrentContent == ((StudioToolWindow)window).Content)
						{
							// Forcing visible creation
							Control hostedControl = window.HostedControl;
						}
					}
			}
		}

		/// <summary>
		/// For each non-linkable tool window, meaning one tabbed into the document area, records
		/// that it was tabbed and whether it was visible, then calls SetLinkableInvisible. Linkable
		/// windows have the flag cleared. RestoreTabbedWindows later reads these two flags. The
		/// finally block restores the active window, event suppression and the visibility-event
		/// count even if a window throws.
		/// </summary>
		private void SaveTabbedWindows()
		{
			dockingManager.SurpressVisibleEvents++;
			// A local that hides the field of the same name; it covers only this save.
			IWindow oldActiveWindow = ActiveWindow;
			suppressEvents = true;
			try
			{
			        for (int i = 0; i < Count; i++)
			        {
			          StudioToolWindow window = this[i] as StudioToolWindow;
			          if (window != null)
			          {
			            if (!window.Linkable)
			            {
			              window.Content.Tabbed = true;
			              window.Content.TabbedVisible = window.Visible;
			              window.SetLinkableInvisible();
			            }
			            else
			              window.Content.Tabbed = false;
			          }
			        }
			}
			finally
			{
				ActiveWindow = oldActiveWindow;
				suppressEvents = false;
				dockingManager.SurpressVisibleEvents--;
			}
		}

		/// <summary>
		/// Merges into the stored floating size, with zero meaning keep. For example, a current
		/// size of 400x300 with a request of (0, 250) becomes 400x250.
		/// </summary>
		private void SetToolWindowSize(StudioToolWindow toolWindow, System.Drawing.Size size)
		{
			System.Drawing.Size floatingSize = toolWindow.Content.FloatingSize;
			if (size.Height != 0)
				floatingSize.Height = size.Height;
			if (size.Width != 0)
				floatingSize.Width = size.Width;
			toolWindow.Content.FloatingSize = floatingSize;
		}

		/// <summary>
		/// Moves the window of the active document tab to index 0, and leaves the order alone while
		/// noStackChange is set. For example, [A, B, C] with C active becomes [C, A, B]. A window
		/// not yet in the stack finds nothing to remove and is simply inserted, which is how new
		/// windows join it.
		/// </summary>
		private void UpdateWindowStack()
		{
			if (documentManager != null)
			{
				Crownwood.DotNetMagic.Controls.TabPage activeTabPage = documentManager.ActiveTabPage;
				if (!noStackChange && windowStack != null && activeTabPage != null)
				{
					IWindow window = ((Control) activeTabPage).Tag as IWindow;
					windowStack.Remove(window);
					windowStack.Insert(0, window);
				}
			}
		}

		/// <summary>
		/// When a tool window disappears, focus goes to the active document-area window if there is
		/// one. Otherwise the active window is cleared and the main form takes focus.
		/// </summary>
		private void OnToolWindowHidden()
		{
			IWindow window = ActiveDocumentWindow;
			if (window != null)
				window.Activate();
			else
			{
				ActiveWindow = null;
				((Form)MainForm).Focus();
			}
		}

		/// <summary>
		/// EnumThreadWindows callback. Each visible and enabled window of the thread is shown again
		/// without being activated, and returning true continues the enumeration.
		/// </summary>
		private static bool EnumWindowsCallbackProc(IntPtr hWnd, ref object objOut)
		{
			if (UnsafeNativeMethods.IsWindowVisible(hWnd) != 0 && UnsafeNativeMethods.IsWindowEnabled(hWnd))
				UnsafeNativeMethods.ShowWindow(hWnd, SW_SHOWNA);
			return true;
		}
		#endregion

		#region Public members
		#region Public properties
		/// <summary>
		/// Delegates to StudioLayoutManager; setting a layout also refreshes the main form caption.
		/// </summary>
		public override WindowsLayout Layout
		{
			get { return StudioLayoutManager.Layout; }
			set
			{
				StudioLayoutManager.Layout = value;
				mainForm.UpdateCaption();
			}
		}

		/// <summary>
		/// Falls back to the selected tab of the active tab group. That tab may hold a tool window
		/// tabbed into the document area, not only a document window.
		/// </summary>
		public override IWindow ActiveDocumentWindow
		{
			get
			{
				IWindow wnd = base.ActiveDocumentWindow;
				if (wnd != null)
					return wnd;
				
				if (documentManager != null && documentManager.ActiveLeaf != null)
				{
					Crownwood.DotNetMagic.Controls.TabControl tabControl = documentManager.ActiveLeaf.TabControl;
					if (tabControl != null && tabControl.SelectedTab != null)
						return (IWindow)tabControl.SelectedTab.Tag;
				}
				return null;
			}
		}

		public object DockingManager
		{
			get { return dockingManager; }
		}

		/// <summary>
		/// Reading this creates the document manager and window stack if they do not exist yet.
		/// </summary>
		public object DocumentManager
		{
			get
			{
				if (documentManager == null)
					CreateDocumentManager();
				return documentManager;
			}
		}

		public IMainForm MainForm
		{
			get { return mainForm; }
		}
		#endregion Public properties

		#region Public methods
		/// <summary>
		/// Returns null for a null document and reuses a window the document already has. Otherwise
		/// the document joins the document collection before its window is built. If the window
		/// constructor throws, the document is removed again and the exception is rethrown. The new
		/// window is activated before it is added to the collection and announced through
		/// OnWindowCreated.
		/// </summary>
		public override IDocumentWindow CreateDocumentWindow(IDocument document)
		{
			if (document == null)
				return null;
			if (documentManager == null)
				CreateDocumentManager();
			documentManager.Visible = true;
			StudioEditWindow window = document.Window as StudioEditWindow;
			if (window == null)
			{
				IList documents = (IList)ServiceManager.Documents;
				documents.Add(document);
				try
				{
					window = new StudioEditWindow(this, document);
				}
				catch
				{
					if (documents.Contains(document))
						documents.Remove(document);
					throw;
				}
				documentManager.Visible = true;
				window.Activate();
				List.Add(window);
				OnWindowCreated(window);
			}
			return window;
		}

		/// <summary>
		/// Makes another instance of an existing tool window, with its module, caption and icon,
		/// and returns null when no window has that id. Unlike the protected overload, this one
		/// does not set AutoHides.
		/// </summary>
		public override IToolWindow CreateToolWindow(Guid windowId)
		{
			StudioToolWindow existingWindow = FindToolWindow(windowId) as StudioToolWindow;
			if (existingWindow == null)
				return null;
			StudioToolWindow window = new StudioToolWindow(this, windowId, existingWindow.ModuleId, existingWindow.Caption, existingWindow.Icon);
			List.Add(window);
			return window;
		}

		/// <summary>
		/// Only tool windows are disposed here; document windows are left alone. TryGetService
		/// allows the visual style service to be missing.
		/// </summary>
		public override void Unload()
		{
			unloading = true;
			IVisualStyleService visualStyle = ServiceManager.TryGetService<IVisualStyleService>();
			if (visualStyle != null)
				visualStyle.StyleChanged -= new EventHandler(VisualStyleChanged);
			if (mainForm != null)
			{
				foreach (IWindow window in this)
				{
					if (window is IToolWindow)
						((IDisposable)window).Dispose();
				}
			}
		}
		#endregion Public methods

		#region IStudioWindowService Members
		/// <summary>
		/// Only the outermost call does the work. For example, Begin, Begin, End, End moves the
		/// counter 1, 2, 1, 0, so windows are saved on the first Begin and restored on the last
		/// End. WM_SETREDRAW with 0 stops the docking container from repainting until EndLayout
		/// sends 1.
		/// </summary>
		public void BeginLayout()
		{
			if (layoutCounter == 0)
			{
				oldActiveWindow = ActiveWindow;
				oldActiveWindowVisible = oldActiveWindow is IDocumentWindow && oldActiveWindow.Visible;
				// Raised once for the whole layout. SaveTabbedWindows raises and lowers it again
				// on its own, and EndLayout lowers this one.
				dockingManager.SurpressVisibleEvents++;
				SaveTabbedWindows();
				UnsafeNativeMethods.SendMessage(mainForm.DockingContainer.Handle, UnsafeNativeMethods.WM_SETREDRAW, 0, 0);
				suppressEvents = true;
			}
			layoutCounter++;
		}

		/// <summary>
		/// Restoring the tabbed windows comes first, so the saved active window exists again before
		/// it is reactivated. That reactivation happens while events are still suppressed. After
		/// suppression ends, a different ActiveWindow is activated so its events are raised.
		/// Repainting is then turned back on and the whole form, children included, is invalidated.
		/// </summary>
		public void EndLayout()
		{
			if (layoutCounter > 0)
				layoutCounter--;
			if (layoutCounter == 0)
			{
				RestoreTabbedWindows();
				if (oldActiveWindowVisible || (oldActiveWindow != null && oldActiveWindow.Visible))
					oldActiveWindow.Activate();
				suppressEvents = false;
				if (ActiveWindow != null && ActiveWindow != oldActiveWindow)
					ActiveWindow.Activate();
				dockingManager.SurpressVisibleEvents--;
				UnsafeNativeMethods.SendMessage(mainForm.DockingContainer.Handle, UnsafeNativeMethods.WM_SETREDRAW, 1, 0);
				((Form)mainForm).Invalidate(true);
				oldActiveWindow = null;
			}
		}

		/// <summary>
		/// Hides every non-linkable tool window and clears both saved flags, so a later
		/// RestoreTabbedWindows does not bring them back.
		/// </summary>
		public void RemoveTabbedWindows()
		{
			dockingManager.SurpressVisibleEvents++;
			for (int i = 0; i < Count; i++)
			{
				StudioToolWindow window = this[i] as StudioToolWindow;
				if (window != null)
					if (!window.Linkable)
					{
						window.Visible = false;
						window.Content.Tabbed = false;
						window.Content.TabbedVisible = false;
						window.SetLinkableInvisible();
					}
			}
			dockingManager.SurpressVisibleEvents--;
		}

		/// <summary>
		/// Puts back each tool window marked Tabbed and gives it its saved visibility. Visible ones
		/// other than the active window go to the end of the stack, the least recent place. Hosted
		/// controls are created only after focus handling is back on.
		/// </summary>
		public void RestoreTabbedWindows()
		{
			suppressPageGotFocus = true;
			dockingManager.SurpressVisibleEvents++;
			for (int i = 0; i < Count; i++)
			{
				StudioToolWindow window = this[i] as StudioToolWindow;
				if (window != null && window.Content.Tabbed)
				{
					window.SetTabbedInvisible();
					window.Visible = window.Content.TabbedVisible;
					if (window.Visible && ActiveWindow != window)
					{
						windowStack.Remove(window);
						windowStack.Add(window);
					}
				}
			}
			dockingManager.SurpressVisibleEvents--;
			suppressPageGotFocus = false;
			ForceVisibleToolWindowControlCreation();
		}

		/// <summary>
		/// Closes tool windows that are invisible or that have a PrevWindow or NextWindow, then
		/// records the tabbed state. In the second case, the index steps back one so the same slot
		/// is examined again.
		/// </summary>
		public void PrepareToSave()
		{
			for (int i = 0; i < Count; i++)
			{
				StudioToolWindow window = this[i] as StudioToolWindow;
				if (window != null)
				{
					bool invisible = window.Visibility == WindowVisibility.Invisible;
					if (window.PrevWindow != null || window.NextWindow != null)
					{
							i--;
							invisible = true;
					}
					if (invisible)
						window.Close();
				}
			}
			SaveTabbedWindows();
		}
		#endregion
		#endregion

		#region Private event handlers
		#region Document manager event handlers
		/// <summary>
		/// Each new tab control is tracked and styled. Styles above Light get close buttons on
		/// every tab; otherwise there is one close button and the scroll arrows. VisualStyleChanged
		/// repeats this rule.
		/// </summary>
		private void documentManager_TabControlCreated(Crownwood.DotNetMagic.Controls.TabbedGroups tg, Crownwood.DotNetMagic.Controls.TabControl tc)
		{
			tabControls.Add(tc);
			tc.Appearance = Crownwood.DotNetMagic.Controls.VisualAppearance.MultiBox;
			tc.IDE2005Style = Crownwood.DotNetMagic.Controls.IDE2005Style.Manual;
			tc.IDE2005HeaderBorder = true;
			tc.IDE2005PixelBorder = true;
			tc.IDEPixelBorder = true;
			tc.IDEPixelArea = true;
			tc.OfficeHeaderBorder = true;
			tc.OfficePixelBorder = true;
			tc.OfficeStyle = ((Crownwood.DotNetMagic.Controls.OfficeStyle)((Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderFillLinearGradient | Crownwood.DotNetMagic.Controls.OfficeStyle.HeaderFontRegular)));
			tc.CloseButtonsOnTabs = ServiceManager.VisualStyle.Style > VisualStyle.Light;
			tc.ShowClose = !tc.CloseButtonsOnTabs;
			tc.ShowArrows = tc.ShowClose;
			tc.DrawTabSeparators = false;
			tc.HotTrack = true;
			tc.ShowDropSelect = true;
			tc.Style = dockingManager.Style;
			tc.ToolTips = true;
			tc.TextTips = false;
			tc.DragOverSelect = true;
			tc.Font = WinUtils.FontTahoma;
			tc.PageGotFocus += new EventHandler(documentManager_PageGotFocus);
			tc.MouseMove += new MouseEventHandler(documentManager_MouseMove);
		}

		private void documentManager_TabControlRemoved(Crownwood.DotNetMagic.Controls.TabbedGroups tg, Crownwood.DotNetMagic.Controls.TabControl tc)
		{
			tabControls.Remove(tc);
		}

		/// <summary>
		/// Makes the window of the focused control's selected tab active, or clears the active
		/// window when no tab is selected. It is ignored while RestoreTabbedWindows runs.
		/// </summary>
		internal void documentManager_PageGotFocus(object sender, EventArgs e)
		{
			if (suppressPageGotFocus)
				return;
			Crownwood.DotNetMagic.Controls.TabControl tabControl = (Crownwood.DotNetMagic.Controls.TabControl)sender;
			IWindow newActiveWindow = null;
			if (tabControl.SelectedTab != null)
				newActiveWindow = tabControl.SelectedTab.Tag as IWindow;
			ActiveWindow = newActiveWindow;
		}

		/// <summary>
		/// An edit window's tab makes its document the active one. The caption is refreshed for
		/// tool-window tabs and when that document was already active. When no tab is left, the
		/// caption is refreshed and the main form takes focus. Every path ends by moving the active
		/// tab's window to the top of the stack.
		/// </summary>
		private void documentManager_PageChanged(Crownwood.DotNetMagic.Controls.TabbedGroups tg, Crownwood.DotNetMagic.Controls.TabPage tp)
		{
			lastToolTipPage = null;
			if (tp != null)
			{
				StudioEditWindow studioDocWnd = tp.Tag as StudioEditWindow;
				IToolWindow toolWnd = tp.Tag as IToolWindow;
				bool updateCaption = false;
				if (studioDocWnd != null)
				{
					updateCaption = ServiceManager.Documents.ActiveDocument == studioDocWnd.Document;
					ServiceManager.Documents.ActiveDocument = studioDocWnd.Document;
				}
				if (toolWnd != null || updateCaption)
					this.MainForm.UpdateCaption();
			}
			else
			{
				this.MainForm.UpdateCaption();
				((Form)this.MainForm).Focus();
			}

			UpdateWindowStack();
		}

		/// <summary>
		/// Closes through the window's own Close and cancels the tab control's removal, so closing
		/// always goes through the window's logic.
		/// </summary>
		private void documentManager_PageCloseRequest(Crownwood.DotNetMagic.Controls.TabbedGroups tg, Crownwood.DotNetMagic.Controls.TGCloseRequestEventArgs e)
		{
			StudioWindow window = null;
			if (e.TabPage != null)
				window = e.TabPage.Tag as StudioWindow;
			if (window != null)
			{
				window.Close();
				e.Cancel = true;
			}
		}

		/// <summary>
		/// The built-in menu is always cancelled. The clicked tab's window is activated before the
		/// popup is shown, so the popup commands act on it. Tool windows get PopupToolWindow and
		/// other windows get PopupDocumentWindow.
		/// </summary>
		private void documentManager_PageContextMenu(Crownwood.DotNetMagic.Controls.TabbedGroups tg, Crownwood.DotNetMagic.Controls.TGContextMenuEventArgs e)
		{
			e.Cancel = e.TabPage == null;
			if (e.Cancel)
				return;

			e.Cancel = true;
			if (ActiveWindow != e.TabPage.Tag)
				ActiveWindow = (IWindow)e.TabPage.Tag;
			ICommandBar bar = ServiceManager.CommandBars[ActiveWindow is IToolWindow ? "PopupToolWindow" : "PopupDocumentWindow"];
			if (bar != null)
				bar.ShowPopup(Control.MousePosition, null);
		}

		/// <summary>
		/// The tooltip is replaced only when the hovered tab changes, not on every mouse move. An
		/// empty string clears it when the pointer is over no tab.
		/// </summary>
		private void documentManager_MouseMove(object sender, MouseEventArgs e)
		{
			Crownwood.DotNetMagic.Controls.TabControl tabControl = (Crownwood.DotNetMagic.Controls.TabControl)sender;
			Crownwood.DotNetMagic.Controls.TabPage tabpage = tabControl.TabPageFromPoint(new System.Drawing.Point(e.X, e.Y));
			if (lastToolTipPage != tabpage)
			{
				if (tabpage != null)
					toolTip.SetToolTip(tabControl, tabpage.ToolTip);
				else
					toolTip.SetToolTip(tabControl, "");
				lastToolTipPage = tabpage;
			}
		}	
		#endregion

		#region Dockind manager event handlers
		/// <summary>
		/// If the active tool window sits inside the content that slid closed, focus moves to the
		/// document area or the main form.
		/// </summary>
		private void dockingManager_ContentAutoHideClosed(Crownwood.DotNetMagic.Docking.Content content, EventArgs e)
		{
			if (ActiveWindow is IToolWindow && content.Control.Contains(((IToolWindow)ActiveWindow).HostedControl))
				OnToolWindowHidden();
		}
		
		/// <summary>
		/// Finds the first created tool window whose hosted control is parented by the hidden
		/// content; it stays null when none matches. That window's control is told it closed only
		/// when the hide also closes it.
		/// </summary>
		private void dockingManager_ContentHidden(Crownwood.DotNetMagic.Docking.Content content, Crownwood.DotNetMagic.Docking.ContentHiddenEventArgs e)
		{
			IToolWindow window = null;
			foreach (IWindow wnd in this)
			{
				window = wnd as IToolWindow;
				if (window != null && window.IsControlCreated && window.HostedControl.Parent == content.Control)
					break;
				window = null;
			}

			if (window != null && e.CloseOnHide)
				((IToolWindowControl)window.HostedControl).OnToolWindowClosed();
			if (ActiveWindow is IToolWindow && content.Control.Contains(((IToolWindow)ActiveWindow).HostedControl))
				OnToolWindowHidden();
		}

		/// <summary>
		/// The hosted control can veto hiding: OnToolWindowClosing returning false cancels it.
		/// </summary>
		private void dockingManager_ContentHiding(Crownwood.DotNetMagic.Docking.Content content, System.ComponentModel.CancelEventArgs e)
		{
			IToolWindow window = null;
			foreach (IWindow wnd in this)
			{
				window = wnd as IToolWindow;
				if (window != null && window.IsControlCreated && window.HostedControl.Parent == content.Control)
					break;
				window = null;
			}

			if (window != null)
        e.Cancel = !((IToolWindowControl)window.HostedControl).OnToolWindowClosing();
		}

		/// <summary>
		/// After a double-click redock, the active tool window is activated again from a cleared
		/// ActiveWindow, with events suppressed. The finally block re-enables events even if
		/// activation throws.
		/// </summary>
		private void dockingManager_DoubleClickDock(Crownwood.DotNetMagic.Docking.DockingManager dm)
		{
			if (ActiveWindow is IToolWindow)
			{
				suppressEvents = true;
				try
				{
					IWindow oldActiveWindow = ActiveWindow;
					ActiveWindow = null;
					oldActiveWindow.Activate();
				}
				finally
				{
					suppressEvents = false;
				}
			}
		}

		/// <summary>
		/// Activates the window in the current content of the floating form's first tabbed zone
		/// window.
		/// </summary>
		private void dockingManager_FloatingFormActivated(Crownwood.DotNetMagic.Docking.DockingManager dm, Crownwood.DotNetMagic.Docking.FloatingForm ff)
		{
			((IWindow)((Crownwood.DotNetMagic.Docking.WindowContentTabbed)ff.Zone.Windows[0]).CurrentContent.Tag).Activate();
		}

		/// <summary>
		/// Ignored while a layout loads. A null docking window clears the active window. For a
		/// floating window, every visible, enabled window of the thread is shown again without
		/// activation, and then the floating window itself. A floating tool window whose control
		/// declares a non-empty FloatingSize is then resized to it.
		/// </summary>
		private void dockingManager_WindowActivated(Crownwood.DotNetMagic.Docking.DockingManager dm, Crownwood.DotNetMagic.Docking.Window wd)
		{
			if (StudioLayoutManager.IsLoading)
				return;
			IWindow window = null;
			if (wd != null)
			{
				Crownwood.DotNetMagic.Docking.WindowContentTabbed wna = (Crownwood.DotNetMagic.Docking.WindowContentTabbed)wd;
				if (wna.CurrentContent != null)
					window = (IWindow)wna.CurrentContent.Tag;
				if (wd.State == Crownwood.DotNetMagic.Docking.State.Floating)
				{
				  object o = null;
				  UnsafeNativeMethods.EnumThreadWindows(UnsafeNativeMethods.GetCurrentThreadId(), new UnsafeNativeMethods.EnumWindowsCallback2(EnumWindowsCallbackProc), ref o);
				  UnsafeNativeMethods.ShowWindow(wd.Handle, SW_SHOWNA);
				}
			}
			ActiveWindow = window;
			if (ActiveWindow is IToolWindow && wd.State == Crownwood.DotNetMagic.Docking.State.Floating)
			{
				IToolWindowControl control = ((IToolWindow)ActiveWindow).HostedControl as IToolWindowControl;
				if (control != null && control.FloatingSize != System.Drawing.Size.Empty)
					SetToolWindowSize(ActiveWindow as StudioToolWindow, control.FloatingSize);
			}
		}

		/// <summary>
		/// If the active tool window auto-hides and its control can no longer take focus, activity
		/// moves to the active document-area window.
		/// </summary>
		private void dockingManager_LayoutChanged(object sender, EventArgs e)
		{
			if (StudioLayoutManager.IsLoading)
				return;
			StudioToolWindow toolWindow = ActiveWindow as StudioToolWindow;
			if (toolWindow != null && toolWindow.AutoHides && (toolWindow.HostedControl != null && !toolWindow.HostedControl.CanFocus))
				ActiveWindow = ActiveDocumentWindow;
		}
		#endregion

		#region Shortcut event handlers
		/// <summary>
		/// Does nothing while the bars are being customised. While the main form is disabled, only
		/// Ctrl+Tab and Ctrl+Shift+Tab are handled, since LButton combined with Back has the value
		/// of Keys.Tab. They are passed as WM_KEYDOWN to the nearest tab control above the focused
		/// control, and marked handled if that control consumes them.
		/// </summary>
		private void hook_KeyDown(object sender, KeyEventArgs e)
		{
			if (barManager.IsCustomizing)
				return;

			if (mainForm.IsHandleCreated && !UnsafeNativeMethods.IsWindowEnabled(mainForm.Handle))
			{
				if (e.KeyData == (Keys.LButton | Keys.Back | Keys.Control) ||
					e.KeyData == (Keys.LButton | Keys.Back | Keys.Control | Keys.Shift))
				{
					IntPtr focus = UnsafeNativeMethods.GetFocus();
					Control control = Control.FromHandle(focus);
					if (control != null)
					{
						Crownwood.DotNetMagic.Controls.TabControl tabControl = null;
						while (tabControl == null)
						{
							if (control.Parent == null)
								break;
							tabControl = control.Parent as Crownwood.DotNetMagic.Controls.TabControl;
							control = control.Parent;
						}
						if (tabControl != null)
						{
							Message message = new Message();
							message.Msg = UnsafeNativeMethods.WM_KEYDOWN;
							message.WParam = (IntPtr)(int)e.KeyData;
							message.HWnd = tabControl.Handle;

							if (tabControl.PreProcessMessage(ref message))
								e.Handled = true;
						}
					}
				}
				return;
			}

			// Holding Ctrl freezes and commits the stack through ControlPressed.
			if (e.Control)
				ControlPressed = true;
		}

		/// <summary>
		/// Releasing Ctrl, while the main form is enabled, ends a Ctrl+Tab cycle. The window
		/// reached moves to the top of the stack and the next cycle starts from position 0.
		/// </summary>
		private void hook_KeyUp(object sender, KeyEventArgs e)
		{
			if (mainForm.IsHandleCreated && UnsafeNativeMethods.IsWindowEnabled(mainForm.Handle))
				if (!e.Control)
				{
					ControlPressed = false;
					tabPressedCount = 0;
				}
		}
		#endregion

		#region Shell event handlers
		/// <summary>
		/// Fires for each new service until the shortcut manager appears. It then unsubscribes
		/// itself and attaches the key hooks, so they are attached only once.
		/// </summary>
		private void ServiceManager_ServiceCreated(Guid serviceId, object service)
		{
			if (service is IShortcutManager)
			{
				ServiceManager.ServiceCreated -= new ServiceCreatedEventHandler(ServiceManager_ServiceCreated);
				ServiceManager.Shortcuts.KeyDown += new KeyEventHandler(hook_KeyDown);
				ServiceManager.Shortcuts.KeyUp += new KeyEventHandler(hook_KeyUp);
			}
		}

		/// <summary>
		/// When the last document closes and no other window is active, the main form takes focus.
		/// </summary>
		private void Documents_DocumentClosed(IDocument document)
		{
			if (ServiceManager.Documents.Count == 0)
				if (ActiveWindow == null || ActiveWindow == document.Window)
					((Form)MainForm).Focus();
		}

		/// <summary>
		/// The docking handlers are detached before the null check, so they are removed even when
		/// no document manager was ever created.
		/// </summary>
		private void Shell_BeforeIdeClosed()
		{
			if (mainForm != null)
			{
				dockingManager.ContentAutoHideClosed -= new Crownwood.DotNetMagic.Docking.DockingManager.ContentHandler(dockingManager_ContentAutoHideClosed);
				dockingManager.ContentHidden -= new Crownwood.DotNetMagic.Docking.DockingManager.ContentHiddenHandler(dockingManager_ContentHidden);
				dockingManager.DoubleClickDock -= new Crownwood.DotNetMagic.Docking.DockingManager.DoubleClickDockHandler(dockingManager_DoubleClickDock);
				dockingManager.FloatingFormActivated -= new Crownwood.DotNetMagic.Docking.DockingManager.FloatingFormHandler(dockingManager_FloatingFormActivated);
				dockingManager.WindowActivated -= new Crownwood.DotNetMagic.Docking.DockingManager.WindowHandler(dockingManager_WindowActivated);
				// Created with the first document window or caption update; closing may come first.
				if (documentManager == null)
					return;
				documentManager.TabControlCreated -= new Crownwood.DotNetMagic.Controls.TabbedGroups.TabControlCreatedHandler(documentManager_TabControlCreated);
				documentManager.TabControlRemoved -= new Crownwood.DotNetMagic.Controls.TabbedGroups.TabControlRemovedHandler(documentManager_TabControlRemoved);
				documentManager.PageChanged -= new Crownwood.DotNetMagic.Controls.TabbedGroups.PageChangeHandler(documentManager_PageChanged);
				documentManager.PageRemoving -= new Crownwood.DotNetMagic.Controls.TabbedGroups.PageRemovingHandler(documentManager_PageRemoving);
				documentManager.PageCloseRequest -= new Crownwood.DotNetMagic.Controls.TabbedGroups.PageCloseRequestHandler(documentManager_PageCloseRequest);
				documentManager.PageContextMenu -= new Crownwood.DotNetMagic.Controls.TabbedGroups.PageContextMenuHandler(documentManager_PageContextMenu);
			}
		}

		/// <summary>
		/// Reacts only to the Shell group; the stored value is read as an int.
		/// </summary>
		private void Options_OptionsChanged(string groupId)
		{
			if (groupId == "Shell")
				recentWindowsDisplayCount = (int)ServiceManager.Options.GetValue(groupId, "WindowMenuItemsCount");
		}
		#endregion

		#region Command event handlers
		#region Recent windows commands
		/// <summary>
		/// Command N shows stack entry N while N is below both the stack size and the display
		/// limit. For example, with 5 windows and a limit of 3, commands 0 to 2 read "&amp;1
		/// Caption" to "&amp;3 Caption", where the ampersand marks the digit as the menu mnemonic,
		/// and the rest are hidden. The active document-area window is checked.
		/// </summary>
		private void RecentWindow_Update(ICommand command, ref CommandStatus status, object instance)
		{
			int windowIndex = (int)commandToRecentWindow[command];
			if (windowIndex >= Math.Min(windowStack.Count, recentWindowsDisplayCount))
			{
				command.Enabled = false;
				command.Visible = false;
			}
			else
			{
				IWindow window = (IWindow)windowStack[windowIndex];
				command.Checked = ActiveDocumentWindow == window;
				command.Enabled = true;
				command.Visible = true;
				command.Text = string.Format(CultureInfo.CurrentCulture, "&{0} {1}", windowIndex + 1, window.Caption);
				command.ToolTip = window.Caption;
			}
		}

		/// <summary>
		/// Checks only the stack size, not the display limit.
		/// </summary>
		private void RecentWindow_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			int windowIndex = (int)commandToRecentWindow[command];
			if (windowIndex < windowStack.Count)
				((IWindow)windowStack[windowIndex]).Activate();
		}
		#endregion

		/// <summary>
		/// Enabled whenever a window is active in the document area, which may be a tabbed tool
		/// window.
		/// </summary>
		private void WindowCloseDocumentWindow_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = ActiveDocumentWindow != null;
		}

		/// <summary>
		/// Tool windows close directly. Document windows close through the document service, so its
		/// document-level closing applies.
		/// </summary>
		private void WindowCloseDocumentWindow_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDocumentService documents = ServiceManager.Documents;
			IWindow window = ActiveDocumentWindow;
			if (window is IToolWindow)
				window.Close();
			else if (window is IDocumentWindow)
				documents.CloseDocuments(new IDocument[] { ((IDocumentWindow)window).Document });
		}

		/// <summary>
		/// Hide, Dockable, Tabbed and AutoHide show only while the active window is a visible tool
		/// window.
		/// </summary>
		private void WindowHide_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IToolWindow window = ActiveWindow as IToolWindow;
			command.Enabled = command.Visible = window != null && window.Visible;
		}

		private void WindowHide_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ActiveWindow.Visible = false;
		}

		/// <summary>
		/// Dockable and Tabbed are checked for opposite values of Linkable, so exactly one of them
		/// is checked.
		/// </summary>
		private void WindowDockable_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IToolWindow window = ActiveWindow as IToolWindow;
			command.Enabled = command.Visible = window != null && window.Visible;
			command.Checked = command.Enabled && window.Linkable;
		}

		private void WindowDockable_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			((IToolWindow)ActiveWindow).Linkable = true;
		}

		private void WindowTabbed_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IToolWindow window = ActiveWindow as IToolWindow;
			command.Enabled = command.Visible = window != null && window.Visible;
			command.Checked = command.Enabled && !window.Linkable;
		}

		private void WindowTabbed_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			((IToolWindow)ActiveWindow).Linkable = false;
		}

		/// <summary>
		/// Auto-hide applies only to linkable windows, not to ones tabbed into the document area.
		/// </summary>
		private void WindowAutoHide_Update(ICommand command, ref CommandStatus status, object instance)
		{
			IToolWindow window = ActiveWindow as IToolWindow;
			command.Enabled = command.Visible = window != null && window.Visible && window.Linkable;
			command.Checked = command.Enabled && window.AutoHides;
		}

		private void WindowAutoHide_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			((IToolWindow)ActiveWindow).AutoHides = !((IToolWindow)ActiveWindow).AutoHides;
		}

		/// <summary>
		/// Enabled while some tool window is not auto-hiding; reading the property rescans every
		/// time.
		/// </summary>
		private void WindowAutoHideAll_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = !AutoHideAll;
		}

		private void WindowAutoHideAll_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			AutoHideAll = true;
		}

		/// <summary>
		/// All group commands need a document manager, no layout lock and a selected tab in the
		/// active group. Splitting also needs at least two tabs in that group, so one stays behind;
		/// for example, a group with a single tab hides both split commands. Next and previous need
		/// a neighbouring group.
		/// </summary>
		private void WindowTabbedGroup_Update(ICommand command, ref CommandStatus status, object instance)
		{
			bool tabbedEnabled = documentManager != null && !documentManager.LayoutLock && documentManager.ActiveLeaf.TabControl.SelectedIndex != -1;
			bool visible = tabbedEnabled && documentManager.ActiveLeaf.TabControl.TabPages.Count > 1;
			switch (command.Name)
			{
				case "NewHorizontalGroup":
				case "NewVerticalGroup":
					command.Visible = command.Enabled = visible;
					break;
				case "NextGroup":
					command.Visible = command.Enabled = tabbedEnabled && documentManager.NextLeaf(documentManager.ActiveLeaf) != null;
					break;
				case "PreviousGroup":
					command.Visible = command.Enabled = tabbedEnabled && documentManager.PreviousLeaf(documentManager.ActiveLeaf) != null;
					break;
			}
		}

		private void WindowNewHorizontalGroup_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			Crownwood.DotNetMagic.Controls.TabGroupLeaf leaf = documentManager.ActiveLeaf;
			leaf.NewVerticalGroup(leaf, false);
		}

		private void WindowNewVerticalGroup_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			Crownwood.DotNetMagic.Controls.TabGroupLeaf leaf = documentManager.ActiveLeaf;
			leaf.NewHorizontalGroup(leaf, false);
		}

		private void WindowNextGroup_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			Crownwood.DotNetMagic.Controls.TabGroupLeaf leaf = documentManager.ActiveLeaf;
			leaf.OnMoveNext(leaf, null);
		}

		private void WindowPreviousGroup_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			Crownwood.DotNetMagic.Controls.TabGroupLeaf leaf = documentManager.ActiveLeaf;
			leaf.OnMovePrevious(leaf, null);
		}

		/// <summary>
		/// Windows and CloseAllWindows appear only while the stack holds a window.
		/// </summary>
		private void WindowWindows_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = command.Visible = windowStack.Count > 0;
		}

		/// <summary>
		/// The chosen window is activated after the dialog closes, and the form is disposed when
		/// the block ends.
		/// </summary>
		private void WindowWindows_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			using (OpenWindowListForm form = new OpenWindowListForm())
			{
				form.ShowDialog(DialogOwner);
				IWindow window = form.WindowToActivate;
				if (window != null)
					window.Activate();
			}
		}

		/// <summary>
		/// Keeps the active document, or its parent when it is a dependent document, plus every
		/// dependent of that document. For example, with child C of P active, P, C and P's other
		/// children stay and an unrelated Q is closed. Visible tool windows tabbed into the
		/// document area are closed afterwards.
		/// </summary>
		private void WindowCloseAllButThis_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			IDocumentService documents = ServiceManager.Documents;
			IDocument activeDocument = documents.ActiveDocument;
			if (activeDocument is IDependedDocument)
				activeDocument = ((IDependedDocument)activeDocument).ParentDocument;
			List<IDocument> closingDocuments = new List<IDocument>();
			foreach (IDocument document in documents)
				if (document != activeDocument)
					if (!(document is IDependedDocument) || ((IDependedDocument)document).ParentDocument != activeDocument)
						closingDocuments.Add(document);
			documents.CloseDocuments(closingDocuments);

			CloseAllTabbedWindows();
		}

		/// <summary>
		/// Closes visible, non-linkable tool windows. The index steps back one for a window with a
		/// PrevWindow or NextWindow, so the same slot is examined again.
		/// </summary>
		private void CloseAllTabbedWindows()
		{
			StudioToolWindow toolWindow;
			for (int i = 0; i < Count; i++)
			{
				toolWindow = this[i] as StudioToolWindow;
				if (toolWindow != null && !toolWindow.Linkable && toolWindow.Visible)
				{
					if (toolWindow.PrevWindow != null || toolWindow.NextWindow != null)
						i--;
					toolWindow.Close();
				}
			}
		}

		/// <summary>
		/// Counts documents together with visible tabbed tool windows. For example, one document
		/// and one tabbed tool window make 2, which enables the command.
		/// </summary>
		private void WindowCloseAllButThis_Update(ICommand command, ref CommandStatus status, object instance)
		{
			int tabbedWindowCount = 0;
			StudioToolWindow toolWindow;
			foreach (IWindow window in this)
			{
				toolWindow = window as StudioToolWindow;
				if (toolWindow != null && !toolWindow.Linkable && toolWindow.Visible)
					tabbedWindowCount += 1;
			}
			command.Enabled = ServiceManager.Documents.Count + tabbedWindowCount > 1;
		}

		/// <summary>
		/// Tabbed tool windows are closed only when CloseDocuments returns true.
		/// </summary>
		private void WindowCloseAll_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (ServiceManager.Documents.CloseDocuments())
				CloseAllTabbedWindows();
		}

		/// <summary>
		/// Checked when the active group is the prominent one.
		/// </summary>
		private void WindowProminent_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = command.Visible = !documentManager.LayoutLock;
			command.Checked = command.Enabled && documentManager.ActiveLeaf != null && documentManager.ProminentLeaf == documentManager.ActiveLeaf;
		}

		/// <summary>
		/// Toggles prominence of the active group.
		/// </summary>
		private void WindowProminent_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (documentManager.ProminentLeaf == documentManager.ActiveLeaf)
				documentManager.ProminentLeaf = null;
			else
				documentManager.ProminentLeaf = documentManager.ActiveLeaf;
		}

		private void WindowRebalance_Update(ICommand command, ref CommandStatus status, object instance)
		{
			command.Enabled = command.Visible = !documentManager.LayoutLock;
		}

		/// <summary>
		/// Prominence is cleared first so all groups are rebalanced.
		/// </summary>
		private void WindowRebalance_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (documentManager.ProminentLeaf != null)
				documentManager.ProminentLeaf = null;
			documentManager.Rebalance();
		}

		/// <summary>
		/// Walks a position through the stack, wrapping at both ends. With three windows starting
		/// at 0, Next gives 1, 2 and then 3, which wraps to 0; Prev from 0 gives 2. With Ctrl held,
		/// activation does not reorder the stack, so repeated presses walk one fixed order. Without
		/// Ctrl, each activation moves the window to the top at once. A stack of one window or none
		/// does nothing.
		/// </summary>
		private void SwitchDocument_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (windowStack != null)
			{
				bool nextCommand = command.Name == "NextDocument";
				if (windowStack.Count > 1)
				{
					if (!nextCommand)
					{
						tabPressedCount--;
						if (tabPressedCount < 0)
							tabPressedCount = windowStack.Count - 1;
					}
					else
					{
						tabPressedCount++;
						if (tabPressedCount > windowStack.Count - 1)
							tabPressedCount -= windowStack.Count;
					}
					noStackChange = controlPressed;
					if (tabPressedCount < windowStack.Count)
						((IWindow)windowStack[tabPressedCount]).Activate();
					noStackChange = false;
				}
			}
		}
		#endregion

		#region Public event handlers
		/// <summary>
		/// Acts only when the tab being removed belongs to the most recent window. It then selects
		/// the next most recent window whose tab lives in the active group's tab control; otherwise
		/// the tab control's own choice stands. For example, with [A, B, C], removing A's tab while
		/// B is in another group and C is in the active group selects C.
		/// </summary>
		private void documentManager_PageRemoving(Crownwood.DotNetMagic.Controls.TabPage removingPage, ref Crownwood.DotNetMagic.Controls.TabPage nextSelectedTabPage)
		{
			if (windowStack != null && windowStack.Count > 1)
				if (windowStack[0] is StudioWindow && (windowStack[0] as StudioWindow).DocumentPage == removingPage)
					for (int i = 1; i < windowStack.Count; i++)
					{
						StudioWindow window = windowStack[i] as StudioWindow;
						if (window != null)
						{
							Crownwood.DotNetMagic.Controls.TabPage page = window.DocumentPage;
							if (page != null && page.Parent == documentManager.ActiveLeaf.TabControl)
							{
								nextSelectedTabPage = window.DocumentPage;
								break;
							}
						}
					}
		}

		/// <summary>
		/// Reapplies the new style to the docking manager and to every tracked tab control, with
		/// the same close-button rule used when the tab controls were created.
		/// </summary>
		private void VisualStyleChanged(object sender, EventArgs e)
		{
			VisualStyle style = ServiceManager.VisualStyle.Style;
			dockingManager.Style = ControlsHelper.GetDotNetMagicStyle(style);
			foreach (Crownwood.DotNetMagic.Controls.TabControl tabControl in tabControls)
			{
				tabControl.Style = ControlsHelper.GetDotNetMagicStyle(style);
				tabControl.CloseButtonsOnTabs = style > VisualStyle.Light;
				tabControl.ShowClose = !tabControl.CloseButtonsOnTabs;
				tabControl.ShowArrows = tabControl.ShowClose;
			}
		}
		#endregion
		#endregion
	}
}
