/*
 * A tool window that runs in one of two modes. When Linkable, its Content is managed by the
 * DockingManager; when tabbed, the content control sits on a TabPage in the document manager.
 * Windows sharing one Id form a doubly linked chain. The hosted control is created lazily: on
 * reading HostedControl, when the placeholder becomes visible, or when a tab page is built. A
 * failed creation is reported and never retried. Visibility, hiding, focus and activation each
 * branch on Linkable, and mode switches move the Content in or out of the manager's Contents while
 * its visible events are suppressed.
 */
using System;
using System.Globalization;
using System.Drawing;

using Devart.Shell.Interfaces;
using Devart.Shell.Utils;
using Devart.Shell.Components;

using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Docking;
using Crownwood.DotNetMagic.Controls;

namespace Devart.Shell.Studio
{
  #region StudioToolWindow
  internal sealed class StudioToolWindow : StudioWindow, IStudioToolWindow
  {
    private DockingManager dockingManager;
    private Guid id;
    private Guid moduleId = Guid.Empty;
    private System.Windows.Forms.Control hostedControl;
    private Content content;
    private EventHandler floatingSizeChangedHandler;
    private EventHandler controlActivateHandler;
    /// <summary>
    /// Links instances that share one Id. The constructor appends a new window at the tail, and
    /// Close unlinks it.
    /// </summary>
    private StudioToolWindow prevWindow, nextWindow;
    /// <summary>
    /// Windows start in dockable mode, with their Content added to the docking manager.
    /// </summary>
    private bool linkable = true;
    /// <summary>
    /// Set after a failed creation, so CreateHostedControl never tries again for this window.
    /// </summary>
    private bool invalidControl;
    private bool forceTabbedOnLoad = false;
    private Image icon;
    /// <summary>
    /// Guards against CreateHostedControl being re-entered while a control is being created.
    /// </summary>
    private bool creatingHostedControl;
    /// <summary>
    /// While true, ContentVisibleChanged leaves Visibility untouched; it is set from elsewhere in
    /// the assembly.
    /// </summary>
    private bool innerVisibleChanging;

    public StudioToolWindow(StudioWindowService windows, Guid windowId, string caption, Image icon)
      : base(windows)
    {
      dockingManager = (DockingManager)windows.DockingManager;
      id = windowId;
      this.icon = icon;

      // Without a docking manager, content stays null and no handlers are attached. The Visible
      // and Linkable setters test for this and then do nothing.
      if (dockingManager != null)
      {
        controlActivateHandler = new EventHandler(this.ControlActivate);
        floatingSizeChangedHandler = new EventHandler(this.floatingSizeChanged);

        // This empty control is what Content wraps; the real hosted control is added into it
        // later. GotFocus forwards focus to that control, and VisibleChanged triggers lazy
        // creation.
        System.Windows.Forms.Control contentControl = new System.Windows.Forms.Control();
        contentControl.TabStop = false;
        contentControl.GotFocus += new EventHandler(this.contentControl_GotFocus);
        contentControl.VisibleChanged += new EventHandler(this.contentControl_VisibleChanged);

        this.content = new Crownwood.DotNetMagic.Docking.Content(dockingManager, contentControl, caption);
        this.content.PropertyChanged += new Content.PropChangeHandler(this.content_PropertyChanged);
        // UniqueName is the Id in "B" format (braced) upper-cased, so every window with the same
        // Id gets the same name.
        this.content.UniqueName = windowId.ToString("B").ToUpper();

        if (icon != null)
        {
          // The icon is appended to the shared ImageList and indexed by position. For example,
          // with 5 images already present it gets index 5.
          content.ImageList = windows.ImageList;
          windows.ImageList.Images.Add(icon);
          content.ImageIndex = windows.ImageList.Images.Count - 1;
        }

        dockingManager.Contents.Add(content);
        // These manager events fire for every content; ContentVisibleChanged filters them down to
        // this window's own content.
        dockingManager.ContentShown += new DockingManager.ContentHandler(ContentVisibleChanged);
        dockingManager.ContentClosed += new DockingManager.ContentHandler(ContentVisibleChanged);
        content.Tag = this;
      }

      StudioToolWindow prev = null;
      // Finds the first tool window already registered with the same Id, then walks its chain to
      // the tail and appends this window there.
      foreach (IWindow wnd in windows)
      {
        if ((wnd is IToolWindow) && (((IToolWindow)wnd).Id == windowId))
        {
          prev = wnd as StudioToolWindow;
          break;
        }
      }

      if (prev != null)
      {
        while (prev.nextWindow != null)
          prev = prev.nextWindow;
        prev.nextWindow = this;

        this.prevWindow = prev;
      }
    }

    public StudioToolWindow(StudioWindowService windows, Guid windowId, Guid moduleId, string caption, Image icon)
      : this(windows, windowId, caption, icon)
    {
      // moduleId is assigned after the chained constructor finishes. This is safe because the
      // control is only built lazily, and that build reads moduleId.
      this.moduleId = moduleId;
    }


    public override void Dispose()
    {
      DocumentPageRemoved();

      // The window unhooks from the hosted control's events and clears its back-link before
      // disposing the control.
      if (hostedControl != null)
      {
        ((IToolWindowControl)hostedControl).Window = null;
        ((IToolWindowControl)hostedControl).Activated -= this.controlActivateHandler;
        ((IToolWindowControl)hostedControl).FloatingSizeChanged -= this.floatingSizeChangedHandler;
        hostedControl.Dispose();
        hostedControl = null;
      }

      if (icon != null)
      {
        icon.Dispose();
        icon = null;
      }

      // A new delegate for the same method and target compares equal, so these removals undo the
      // subscriptions made in the constructor.
      dockingManager.ContentShown -= new DockingManager.ContentHandler(ContentVisibleChanged);
      dockingManager.ContentClosed -= new DockingManager.ContentHandler(ContentVisibleChanged);
      dockingManager = null;
      documentPage = null;
      id = Guid.Empty;
      content = null;

      GC.SuppressFinalize(this);
    }

    #region Properties
    public override string Caption
    {
      get { return content.Title; }
      set { content.Title = value; }
    }

    public override bool Visible
    {
      get
      {
        // In dockable mode visibility is the Content's. In tabbed mode the window counts as
        // visible when its page exists and is parented in a tab control.
        if (Linkable)
          return (content != null) && content.Visible;
        else
          return (documentPage != null) && (((System.Windows.Forms.Control)documentPage).Parent != null);
      }
      set
      {
        // Setting the current value, or setting it with no docking manager, does nothing.
        // Otherwise the window shows or hides through the manager, or builds or removes its tab
        // page.
        if (Visible == value) return;
        if (dockingManager == null) return;

        if (Linkable)
        {
          if (value) 
            dockingManager.ShowContent(content);
          else 
            dockingManager.HideContent(content);
        }
        else
        {
          if (value) 
            GenerateDocumentPage();
          else 
            Hide();
        }
      }
    }

    public bool AutoHides
    {
      // Always false in tabbed mode. The setter toggles auto-hide only when the value actually
      // differs.
      get { return (Linkable) && ((content != null) && content.IsAutoHidden); }
      set
      {
        if ((content != null) && (Linkable))
          if (content.IsAutoHidden != value)
            dockingManager.ToggleContentAutoHide(content);
      }
    }

    public Image Icon
    {
      get { return icon; }
    }

    public Guid Id
    {
      get { return id; }
    }

    public bool IsControlCreated
    {
      get { return hostedControl != null; }
    }

    public bool IsFloating
    {
      get { return (content != null) && (!content.IsDocked); }
      set { }
    }

    public System.Windows.Forms.Control HostedControl
    {
      // The first read creates the control. It can still return null when creation failed or no
      // module is set.
      get 
      { 
        CreateHostedControl(); 
        return hostedControl; 
      }
    }

    public bool ForceTabbedOnLoad
    {
      get { return forceTabbedOnLoad; }
      set { forceTabbedOnLoad = value; }
    }

    public bool Linkable
    {
      get
      {
        return linkable;
      }
      set
      {
        // Visibility and active state are captured before the move. SurpressVisibleEvents is
        // raised so Contents changes raise no visible events, and the decrement happens in
        // finally. linkable is assigned only after the move because Hide and Visible branch on it.
        // The window is re-shown in the new mode only if it was visible, and reactivated after
        // suppression ends.
        if ((linkable != value) && (dockingManager != null))
        {
          bool vis = this.Visible;
          bool active = (windows.ActiveWindow == this);

          dockingManager.SurpressVisibleEvents++;
          try
          {
            if (linkable)
            {
              dockingManager.Contents.Remove(content);
            }
            else
            {
              // Leaving tabbed mode hides the tab page first. The control's Dock is reset from
              // Fill before the manager takes it back.
              Hide();
              content.Control.Dock = System.Windows.Forms.DockStyle.None;
              dockingManager.Contents.Add(content);
            }

            linkable = value;
            if (vis) Visible = true;
          }
          finally
          {
            dockingManager.SurpressVisibleEvents--;
          }

          if (active) Activate();
        }
      }
    }

    public Guid ModuleId
    {
      get { return moduleId; }
    }

    public string FullCaption
    {
      get { return (content != null) ? content.FullTitle : string.Empty; }
      set
      {
        if (content != null) 
          content.FullTitle = value;
      }
    }
    
    internal bool InnerVisibleChanging
    {
      get { return innerVisibleChanging; }
      set { innerVisibleChanging = value; }
    }

    internal Content Content
    {
      get { return content; }
    }

    public DockingManager DockingManager
    {
      get { return dockingManager; }
    }

    public string UniqueName
    {
      get { return (content != null) ? content.UniqueName : string.Empty; }
    }

    public StudioToolWindow PrevWindow
    {
      get { return prevWindow; }
    }

    public StudioToolWindow NextWindow
    {
      get { return nextWindow; }
    }

    public WindowVisibility Visibility
    {
      get { return content.Visibility; }
      set { content.Visibility = value; }
    }
    #endregion

    #region Methods
    public override void Activate()
    {
      // An already active window is only refocused.
      if (windows.ActiveWindow == this) 
        Focus();
      else
      {
        if (Linkable)
        {
          // In dockable mode the window is shown, then checked again because showing can fail. If
          // it is visible, an auto-hidden panel is slid out, the window is brought to front,
          // focused and made active; otherwise the active window is cleared.
          Visible = true;
          if (Visible)
          {
            ShowAutoHiddenWindow(true);
            content.BringToFront();
            Focus();
            windows.ActiveWindow = this;
          }
          else
          {
            windows.ActiveWindow = null;
          }
        }
        else
        {
          // In tabbed mode the page is built if missing, and the base activation runs only if the
          // page is then parented.
          if (!Visible)
            GenerateDocumentPage();
          if (Visible)
            base.Activate();
        }
      }
    }

    public override void ShowNoActivate()
    {
      // An auto-hidden window is slid out as if hovered, without activation; any other window uses
      // the base behaviour.
      if (!ShowAutoHiddenWindow(false))
        base.ShowNoActivate();
    }

    public override void Close()
    {
      // The hosted control can veto closing by returning false from OnToolWindowClosing.
      IToolWindowControl window = hostedControl as IToolWindowControl;
      if (window != null && !window.OnToolWindowClosing())
        return;

      Hide();

      // Only a window that is part of a chain is unlinked and removed from the service. A lone
      // window stays registered and is merely hidden.
      if ((prevWindow != null) || (nextWindow != null))
      {
        if (prevWindow != null) prevWindow.nextWindow = nextWindow;
        if (nextWindow != null) nextWindow.prevWindow = prevWindow;
        windows.Remove(this);
      }

      if (window != null)
        window.OnToolWindowClosed();
    }

    /// <summary>
    /// Like switching Linkable to true, but the Content is marked invisible before re-adding, so
    /// the window is not shown.
    /// </summary>
    public void SetLinkableInvisible()
    {
      if (linkable) return;

      Hide();
      linkable = true;
      content.Control.Dock = System.Windows.Forms.DockStyle.None;
      content.Visible = false;
      dockingManager.SurpressVisibleEvents++;
      dockingManager.Contents.Add(content);
      dockingManager.SurpressVisibleEvents--;
    }

    /// <summary>
    /// Switches to tabbed mode without building a tab page, so the window ends up invisible.
    /// </summary>
    public void SetTabbedInvisible()
    {
      if (!linkable) return;

      dockingManager.SurpressVisibleEvents++;
      Hide();
      dockingManager.Contents.Remove(content);
      dockingManager.SurpressVisibleEvents--;
      linkable = false;
    }

    private void Hide()
    {
      if (Linkable)
      {
        dockingManager.HideContent(content);
      }
      else
      {
        // In tabbed mode the page object is kept for reuse. Only the content control, the tab and
        // the window-stack entry are removed.
        if (!Visible) return;

        if (hostedControl != null)
          ((System.Windows.Forms.Control)documentPage).Controls.Remove(content.Control);
        RemoveTabWindow();
        windows.RemoveWindowFromStack(this);
      }
    }

    /// <summary>
    /// The page is created once, taking its title and image from the Content. Each call then moves
    /// the content control onto it, docks it to fill, inserts the page at index 0 of the active
    /// leaf, and makes the document manager visible.
    /// </summary>
    private void GenerateDocumentPage()
    {
      if (documentPage == null)
      {
        documentPage = new TabPage(content.FullTitle);                            
        ((System.Windows.Forms.Control)documentPage).Tag = this;
        ((System.Windows.Forms.Control)documentPage).Font = WinUtils.FontTahoma;
        documentPage.ImageList = content.ImageList;
        documentPage.ImageIndex = content.ImageIndex;
        DocumentPageCreated();
      }

      CreateHostedControl();
      ((System.Windows.Forms.Control)documentPage).Controls.Add(content.Control);
      content.Control.Visible = true;
      content.Control.Dock = System.Windows.Forms.DockStyle.Fill;
      content.Control.Refresh();

      DocumentManager.ActiveLeaf.TabPages.Insert(0, documentPage);
      ((System.Windows.Forms.Control)DocumentManager).Visible = true;
    }

    private void CreateHostedControl()
    {
      // Does nothing if a control exists, an earlier attempt failed, or creation is already
      // running.
      if (hostedControl == null  && !invalidControl)
      {
        if (creatingHostedControl)
          return;

        // This check sits outside the try, so a call from another thread throws to the caller and
        // does not mark the window invalid.
        if (ServiceManager.SyncInvoke.InvokeRequired)
          throw new InvalidOperationException("Cross-thread operation not valid: Cannot create ToolWindow Control from alternative thread.");

        creatingHostedControl = true;
        try
        {
          // Need to create the control?
          if (moduleId != Guid.Empty)
          {
            // A module that fails to load, or one that returns no control, ends up in the catch.
            // There the exception is reported and invalidControl is set, so creation is not
            // retried.
            IModule module = ServiceManager.Modules.LoadModule(moduleId);
            if (module == null)
              throw new OperationAbortedException();

            hostedControl = (System.Windows.Forms.Control)module.CreateToolWindowControl(id);
            if (hostedControl == null)
              throw new MessageException(string.Format(CultureInfo.CurrentCulture, "Failed to initialize tool window \"{0}\".", this.Caption));
          }

          hostedControl.TabStop = true;
          IToolWindowControl windowControl = hostedControl as IToolWindowControl;
          windowControl.Window = this;
          windowControl.Activated += this.controlActivateHandler;
          windowControl.FloatingSizeChanged += this.floatingSizeChangedHandler;

          hostedControl.Dock = System.Windows.Forms.DockStyle.Fill;
          // The wrapper takes its name from the hosted control, for example "ccOutput" for a
          // control named Output.
          content.Control.Name = "cc" + hostedControl.Name;
          content.Control.Controls.Add(hostedControl);
        }
        catch (Exception exc)
        {
          ServiceManager.HandleException(this, exc);
          invalidControl = true;
          return;
        }
        finally
        {
          creatingHostedControl = false;
        }
      }
    }

    private void Focus()
    {
      // A docked window asks its parent window content to focus its first detail. A tabbed window
      // ensures its page and activates. A dockable window with no parent window content is not
      // focused.
      if (content.ParentWindowContent != null)
      {
        content.ParentWindowContent.WindowDetailGotFocus(content.ParentWindowContent.WindowDetails[0]);
      }
      else if (!Linkable)
      {
        if (!Visible)
          GenerateDocumentPage();
        base.Activate();
      }
    }
    #endregion

    #region Event Handlers
    private void contentControl_GotFocus(object sender, EventArgs e)
    {
      // Focus is forwarded only once the hosted control's handle exists.
      if ((hostedControl != null) && hostedControl.IsHandleCreated)
        hostedControl.Focus();
    }

    private void contentControl_VisibleChanged(object sender, EventArgs e)
    {
      // Creation triggered by the placeholder becoming visible is skipped while a layout is
      // loading or the service is unloading. Afterwards the control is told it was activated,
      // unless this window is already the active one.
      if (!StudioLayoutManager.IsLoading && (sender as System.Windows.Forms.Control).Visible && !windows.Unloading && hostedControl == null)
      {
        CreateHostedControl();
        IToolWindowControl window = hostedControl as IToolWindowControl;
        if ((window != null) && ((System.Windows.Forms.Control)sender).Visible && (windows.ActiveWindow != this) && !StudioLayoutManager.IsLoading)
          window.OnToolWindowActivated();
      }
    }

    private void ContentVisibleChanged(Content c, EventArgs cea)
    {
      // Skipped while innerVisibleChanging is set and for events about other contents.
      if (innerVisibleChanging) return;
      if (c != content) return;

      // Hidden when not shown, Visible when shown: a window the user shows and leaves open is
      // saved with the layout, whether or not an active UI context lists it.
      Visibility = Visible ? WindowVisibility.Visible : WindowVisibility.Hidden;
    }

    private void ControlActivate(object sender, EventArgs e)
    {
      if (windows.ActiveWindow != this)
        Focus();
    }

    private void floatingSizeChanged(object senderControl, EventArgs e)
    {
      IToolWindowControl window = senderControl as IToolWindowControl;
      if (window != null)
      {
        // An empty size is ignored; any other size is stored through the window service.
        if (window.FloatingSize == System.Drawing.Size.Empty)
          return;

        windows.SetFloatingSize(this, window.FloatingSize);
      }
    }

    private bool ShowAutoHiddenWindow(bool activate)
    {
      // Returns false, meaning not handled, when the window is not auto-hidden or its panel, tab
      // stub or page cannot be found. Otherwise true.
      if (!AutoHides || (content == null) || (content.AutoHidePanel == null))
        return false;

      TabStub tabStub = content.AutoHidePanel.TabStubForContent(content);
      TabPage page = content.AutoHidePanel.TabPageForContent(content);

      if ((tabStub == null) || (page == null))
        return false;

      // Activation replays a click on the stub's page, while showing without activation replays a
      // hover over it.
      if (activate)
        content.AutoHidePanel.OnPageClicked(tabStub, tabStub.TabPages.IndexOf(page));
      else
        content.AutoHidePanel.OnPageOver(tabStub, tabStub.TabPages.IndexOf(page));

      return true;
    }

    private void content_PropertyChanged(Content obj, Content.Property prop)
    {
      // Only FullTitle changes are mirrored, and only once a tab page has been built. The page
      // title uses the shortened caption, and the tooltip and main form caption get the full one.
      if (documentPage != null)
        if (prop == Content.Property.FullTitle)
        {
          documentPage.Title = MiscUtils.GetShortCaption(obj.FullTitle, DocumentManager);
          Caption = obj.FullTitle;
          documentPage.ToolTip = obj.FullTitle;
          windows.MainForm.UpdateCaption();
        }
    }
    #endregion

  }
  #endregion




}
