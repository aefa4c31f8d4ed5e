/*
 * Hosts an IDocument as a tab page in the document manager's active leaf. The constructor links
 * the document back to this window, builds the page, and loads a DocumentHostControl with the
 * document's views. It then inserts the page at the front of the leaf. State changes refresh the
 * page title, tooltip and image and the main form caption. Closing is delegated to the document
 * service, and OnDocumentClosed tears down the tab and may pass activation to another document
 * window.
 */
using System;

using Crownwood.DotNetMagic.Controls;

using Devart.Shell.Interfaces;
using Devart.Shell.Utils;

namespace Devart.Shell.Studio
{
  #region StudioEditWindow
  internal sealed class StudioEditWindow : StudioWindow, IDocumentWindow
  {
    private DocumentHostControl documentHostControl;
    private EventHandler controlActivateHandler;
    private IDocument document;

    public StudioEditWindow(StudioWindowService windows, IDocument document)
      : base(windows)
    {
      this.document = document;
      // The back-link is set before OnDocumentStateChanged, which reads the document's name and
      // state.
      this.document.Window = this;

      // documentPage is the inherited page field. It must exist before DocumentPageCreated and
      // OnDocumentStateChanged, which write its Title, ToolTip and Image.
      documentPage = new TabPage();
      ((System.Windows.Forms.Control)documentPage).Font = WinUtils.FontTahoma;
      DocumentPageCreated();
      OnDocumentStateChanged();

      ((System.Windows.Forms.Control)documentPage).Tag = this;
      documentHostControl = new DocumentHostControl(document);
      documentHostControl.TabStop = true;
      controlActivateHandler = new EventHandler(this.ControlActivate);

      // IsLoading stays true while views are opened and is reset in the finally block even if
      // OpenView throws. Only views that are Visible and already have a Control are opened. The
      // one whose Name equals InitialView becomes active; if none matches, the host control's own
      // choice stands.
      documentHostControl.IsLoading = true;
      try
      {
        IDocumentView docView;
        for (int i = 0; i < document.Views.Count; i++)
        {
          docView = document.Views[i];
          if (docView.Visible && (docView.Control != null))
          {
            documentHostControl.OpenView(docView);
            if (document.InitialView == docView.Name)
              documentHostControl.ActiveView = docView;
          }
        }
      }
      finally
      {
        documentHostControl.IsLoading = false;
      }

      ((System.Windows.Forms.Control)documentPage).Controls.Add(documentHostControl);
      UpdateDocumentPageImage();

      TabControl tabs = DocumentManager.ActiveLeaf.TabControl;

      // Slow, but only way to work around .Net DockingManager.
      if (tabs.TabPages.Count == 0)
        tabs.EnableSelectPage = false;
      DocumentManager.ActiveLeaf.TabPages.Insert(0, documentPage);
      if (!tabs.EnableSelectPage)
        tabs.EnableSelectPage = true;
    }

    /// <summary>
    /// DocumentPageRemoved runs first, while the page still exists. The host control and page are
    /// then disposed and the fields cleared, so later calls that read the page or host control
    /// fail.
    /// </summary>
    public override void Dispose()
    {
      DocumentPageRemoved();

      documentHostControl.Dispose();
      ((System.ComponentModel.Component)documentPage).Dispose();

      document = null;
      documentHostControl = null;
      documentPage = null;

      GC.SuppressFinalize(this);
    }

    #region Properties
    public override string Caption
    {
      get { return documentPage.Title; }
      // The setter ignores its value; the title is always derived from the document in
      // OnDocumentStateChanged.
      set {}
    }

    public override bool Visible
    {
      get { return documentPage.Visible; }
      set { documentPage.Visible = value; }
    }

    public IDocument Document
    {
      get { return document; }
    }

    public IDocumentView ActiveView
    {
      get { return documentHostControl.ActiveView; }
      set
      {
        // Setting the current view again is a no-op. A null is rejected only when it differs from
        // the current view. A view that is hidden or has no control is first opened through the
        // document.
        if (documentHostControl.ActiveView != value)
        {
          if (value == null)
            throw new ArgumentException("The active document view cannot be NULL.", "value");

          if (!value.Visible || (value.Control == null))
          {
            document.OpenView(value);
          }

          documentHostControl.ActiveView = value;
        }
      }
    }

    public IHierarchy Hierarchy
    {
      get { return document.Hierarchy; }
    }

    public INode Item
    {
      get { return document.Item; }
    }

    public bool DrawBorders
    {
      get { return documentHostControl.DrawBorders; }
      set { documentHostControl.DrawBorders = value; }
    }
    #endregion

    #region Methods
    public override void Activate()
    {
      // The previous view is saved and set again in the finally block, so the view that was active
      // before is restored after InternalActivate. The activation target is the view's control, or
      // the page when no view is active.
      IDocumentView oldView = ActiveView;
      try
      {
        InternalActivate((ActiveView != null) ? (System.Windows.Forms.Control)ActiveView.Control : documentPage);
      }
      finally
      {
        ActiveView = oldView;
      }
    }

    public void OnViewOpen(IDocumentView view)
    {
      documentHostControl.OpenView(view);
    }

    public void CloseView(IDocumentView view)
    {
      documentHostControl.CloseView(view);
    }

    /// <summary>
    /// Example: a modified document named Query1 gets the title "Query1*" after shortening and
    /// mnemonic escaping. For IPersistFileFormat documents the tooltip is the moniker, plus a space
    /// and the read-only caption when ReadOnly; other documents just show their name.
    /// </summary>
    public void OnDocumentStateChanged()
    {
      string caption = MiscUtils.GetShortCaption(document.Name, DocumentManager);
      if (document.Modified)
        caption += "*";
      documentPage.Title = FileUtils.DuplicateMnemonicChar(caption);

      if (document is IPersistFileFormat)
        documentPage.ToolTip = document.Moniker + (document.ReadOnly ? " " + ShellSR.CaptionReadOnly : string.Empty);
      else
        documentPage.ToolTip = document.Name;

      UpdateDocumentPageImage();
      windows.MainForm.UpdateCaption();
    }

    public void OnDocumentClosed()                                              
    {
      // The active view's UI context is switched off before the tab and the window-service entry
      // are removed.
      if (ActiveView != null)
        ServiceManager.UIContexts.SetUIContextActive(ActiveView.UIContext, false);
      RemoveTabWindow();
      windows.Remove(this);

      // Reassigns the active document only when a tool window now has focus and this document was
      // still the active one. It then picks the first document window found in WindowStack.
      if ((windows.ActiveWindow is IToolWindow) && (this.Document == ServiceManager.Documents.ActiveDocument))
      {
        // find last document active
        foreach (IWindow wnd in windows.WindowStack)
          if (wnd is IDocumentWindow)
          {
            IDocument doc = ((IDocumentWindow)wnd).Document;
            ServiceManager.Documents.ActiveDocument = doc;
            break;
          }
      }
    }

    public override void Close()
    {
      // Closing goes through the document service with a save prompt. Removing the tab is left to
      // OnDocumentClosed.
      ServiceManager.Documents.CloseDocuments(new IDocument[] {document}, SaveOptions.PromptToSave);
    }

    public void SwapViews(IDocumentView view1, IDocumentView view2)
    {
      documentHostControl.SwapViews(view1, view2);
    }

    private void UpdateDocumentPageImage()
    {
      // A negative ImageId leaves the page's current image unchanged.
      int icon = document.ImageId;
      if (icon >= 0)
        documentPage.Image = ServiceManager.Images.GetImage(icon);
    }
    #endregion

    #region Event Handlers
    private void ControlActivate(object sender, EventArgs e)
    {
      if (windows.ActiveWindow != this)
        Activate();
    }
    #endregion
  }
  #endregion
}
