/*
 * Shows the active document's outline control inside the Document Outline tool window, and a
 * centred "empty" label when there is nothing to show. The constructor subscribes to shell view,
 * activation and close events, and Dispose unsubscribes from them. A view change always reassigns
 * the document, while an activation reassigns only when the document differs. If the outline
 * window is hidden or this control cannot take focus, fetching the outline is deferred through a
 * flag that the next paint consumes. Each added outline control is tagged with its document, so
 * closing that document removes it.
 */
using System;
using System.Windows.Forms;
using Devart.Shell.Controls;
using Devart.Shell.Utils;

namespace Devart.Shell
{
  /// <summary>
  /// Outline tab of Document Outline window.
  /// </summary>
  internal sealed class OutlineWindowControl : ToolWindowControl
  {
    /// <summary>
    /// Found lazily on the first AssignDocument and then reused.
    /// </summary>
    private IToolWindow outlineWindow;
    private IDocument document;
    private Control currentControl;
    private Label emptyLabel;
    /// <summary>
    /// Set when an outline could not be fetched yet; OnPaint clears it and fetches the outline.
    /// </summary>
    private bool outlineUpdateRequired;

    public OutlineWindowControl()
    {
      this.HelpKeyword = CommonHelpKeywords.DocumentOutline;

      CreateEmtpyLabel();

      ServiceManager.Windows.WindowActiveViewChanged += WindowActiveViewChanged;
      ServiceManager.Documents.DocumentActivated += document_Activated;
      ServiceManager.Documents.DocumentClosed += document_Closed;
      document = ServiceManager.Documents.ActiveDocument;
      // The startup document's outline is not fetched here; the first paint does it.
      outlineUpdateRequired = document != null;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Services are looked up with null checks here, unlike the direct ServiceManager
        // properties used in the constructor.
        IDocumentService docService = ServiceManager.TryGetService<IDocumentService>();
        if (docService != null)
        {
          docService.DocumentActivated -= document_Activated;
          docService.DocumentClosed -= document_Closed;
        }
        IWindowService windowService = ServiceManager.TryGetService<IWindowService>();
        if (windowService != null)
        {
          windowService.WindowActiveViewChanged -= WindowActiveViewChanged;
        }
      }
      base.Dispose(disposing);
    }

    public Control CurrentControl
    {
      get { return currentControl; }
      set
      {
        // Replaced controls are only hidden, not removed, so switching back to a document reuses
        // its existing outline control.
        if (currentControl != value)
        {
          if (currentControl != null)
            currentControl.Visible = false;
          emptyLabel.Visible = value == null;
          if (value != null)
          {
            // Dock and Tag are set only on first add; the Tag records the owning document that
            // document_Closed uses for cleanup.
            if (Controls.IndexOf(value) == -1)
            {
              value.Dock = DockStyle.Fill;
              value.Tag = document;
              Controls.Add(value);
            }
            value.Visible = true;
          }
          currentControl = value;
        }
      }
    }

    public void AssignDocument(IDocument document, bool force)
    {
      if (this.document != document || force)
      {
        this.document = document;
        if (outlineWindow == null)
          outlineWindow = ServiceManager.Windows.FindToolWindow(ToolWindows.Outline);
        // Outline controls are fetched only while the tool window is visible and this control can
        // take focus; otherwise the next paint fetches them.
        if (document != null && outlineWindow != null && outlineWindow.Visible && CanFocus)
        {
          Control control = document.OutlineControl;
          if (control != null)
          {
            CurrentControl = control;
            return;
          }
        }
        else
          outlineUpdateRequired = true;
        // Reached when there is no document, the fetch was deferred or the document has no
        // outline, so the empty label shows.
        CurrentControl = null;
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      // Consumes the deferred update once the control is visible and painting.
      if (outlineUpdateRequired && document != null && Visible)
      {
        outlineUpdateRequired = false;
        CurrentControl = document.OutlineControl;
      }
    }

    private void CreateEmtpyLabel()
    {
      emptyLabel = new Label();
      emptyLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // The label leaves a 32-pixel band at the top and is anchored on all sides, so it resizes
      // with the control.
      emptyLabel.Location = new System.Drawing.Point(0, 32);
      emptyLabel.Size = new System.Drawing.Size(Width, Height - 32);
      emptyLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top |
        AnchorStyles.Bottom;
      emptyLabel.AutoSize = false;
      emptyLabel.Text = ShellSR.EmptyOutline;
      Controls.Add(emptyLabel);
    }

    private void WindowActiveViewChanged(IDocumentWindow window, IDocumentView view, IDocumentView oldView)
    {
      AssignDocument(window.Document, true);
    }

    private void document_Activated(IDocument doc)
    {
      AssignDocument(doc, false);
    }

    private void document_Closed(IDocument doc)
    {
      // If the closed document is the current one and still has a window, the view is cleared and
      // the document forgotten, which lets the block below run for it too.
      if (document == doc && doc.Window != null)
      {
        CurrentControl = null;
        document = null;
      }
      if (document != doc)
      {
        // The index advances only when nothing was removed, because RemoveAt shifts later controls
        // down one place.
        int i = 0;
        while (i < Controls.Count)
        {
          if (Controls[i].Tag == doc)
            Controls.RemoveAt(i);
          else
            i++;
        }
      }
    }
  }
}
