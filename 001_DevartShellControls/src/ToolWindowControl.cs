/*
 * Base user control hosted in a shell tool window, wiring it into help, activation, keyboard
 * handling and command routing. It raises Activated on mouse activation and on focus entry. It
 * applies its F1 keyword to a lazily created help context and passes that context to the window it
 * is given. Commands go first to locally registered handlers, then to the active child that is a
 * command target, whose result wins unless it is NotSupported. Virtual members supply defaults for
 * subclasses to override.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Devart.Common;
using Devart.Shell.Utils;

namespace Devart.Shell.Controls {

  public class ToolWindowControl: UserControl, IToolWindowControl, ICommandTarget, IHelpContextProvider {

    private System.ComponentModel.IContainer components;

    private IToolWindow window;

    private string helpKeyword;

    protected CommandTargetHelper commandHelper;

    private IHelpContext helpContext;

    private bool notStudio;

    public ToolWindowControl() {
      InitializeComponent();

      Font = WinUtils.FontTahoma;

      IdeType ideType = ServiceManager.Shell.IdeType;
      // True only for the two Visual Studio IDE types; WndProc then raises Enter on WM_SETFOCUS as
      // well.
      notStudio = (ideType == IdeType.VisualStudio70) || (ideType == IdeType.VisualStudio);
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
          components = null;
        }
      }
      base.Dispose(disposing);
    }

    public virtual IHelpContext HelpContext {
      get {
        // Created on first read; stays null while no help service is available, and is then
        // retried on the next read.
        if (helpContext == null) {
          IHelpService helpService = ServiceManager.Help;
          if (helpService != null) {
            helpContext = helpService.CreateEmptyHelpContext();
            if (!String.IsNullOrEmpty(helpKeyword))
              helpContext.Keywords.Add(new HelpKeyword(helpKeyword, HelpKeywordUsage.LookupF1));
          }
        }

        return helpContext;
      }
    }

    public virtual bool IsOnScreen {
      get {
        // A hidden window is reported off screen without any rectangle test.
        if (UnsafeNativeMethods.IsWindowVisible(Handle) == 0)
          return false;

        Rectangle r1 = WinUtils.GetWindowRect(Handle);
        IntPtr hParent = UnsafeNativeMethods.GetAncestor(Handle, UnsafeNativeMethods.GA_PARENT);
        IntPtr hDesktop = UnsafeNativeMethods.GetDesktopWindow();
        bool onScreen = true;

        // Clips the window rectangle by each ancestor up to the desktop. Example: a child at x
        // 0..100 inside a parent scrolled to x 150..300 has an empty intersection, so it is off
        // screen.
        while ((hParent != IntPtr.Zero) && (hParent != hDesktop)) {
          r1.Intersect(WinUtils.GetWindowRect(hParent));
          if ((r1.Width <= 0) || (r1.Height <= 0)) {
            onScreen = false;
            break;
          }
          hParent = UnsafeNativeMethods.GetAncestor(hParent, UnsafeNativeMethods.GA_PARENT);
        }

        return onScreen;
      }
    }

    public string HelpKeyword {
      get {
        return helpKeyword;
      }
      set {
        if (helpKeyword != value) {
          helpKeyword = value;

          // Keeps an existing help context in step with the new keyword; if there is no context
          // yet, the keyword is applied when the context is created.
          if (helpContext != null) {
            helpContext.Keywords.Clear();
            if (!String.IsNullOrEmpty(helpKeyword))
              helpContext.Keywords.Add(new HelpKeyword(helpKeyword, HelpKeywordUsage.LookupF1));
          }
        }
      }
    }

    public virtual IToolWindow Window {
      get {
        return window;
      }
      set {
        if (window != value) {
          window = value;
          // The window receives this control's help context, which triggers its lazy creation.
          if (window != null)
            window.HelpContext = HelpContext;
        }
      }
    }

    public virtual Size FloatingSize {
      get {
        return Size.Empty;
      }
    }

    protected CommandTargetHelper CommandHelper {
      get {
        // Created lazily so that UpdateCommand and InvokeCommand can skip local handlers when
        // nothing was registered.
        if (commandHelper == null)
          commandHelper = new CommandTargetHelper();

        return commandHelper;
      }
    }

    protected virtual ICommandTarget ActiveCommandTarget {
      get {
        return ActiveControl as ICommandTarget;
      }
    }

    protected virtual bool CanProcessTab {
      get {
        return true;
      }
    }

    public event EventHandler FloatingSizeChanged;

    protected void OnFloatingSizeChanged() {
      if (FloatingSizeChanged != null)
        FloatingSizeChanged(this, EventArgs.Empty);
    }

    protected override bool ProcessMnemonic(char charCode) {
      // Mnemonics such as Alt+letter act only while this control's window is the shell's active
      // window.
      return (window != null) && (ServiceManager.Windows.ActiveWindow == window) && base.ProcessMnemonic(charCode);
    }

    public static Shortcut GetShortcut(int vkCode) {
      // The high bit (0x8000) of GetKeyState marks a key as down; each pressed modifier adds its
      // Keys flag. Example: 'S' (0x53) with Ctrl down gives 0x53 + Keys.Control, i.e.
      // Shortcut.CtrlS.
      ushort vkShift = UnsafeNativeMethods.GetKeyState(UnsafeNativeMethods.VK_SHIFT);
      ushort vkControl = UnsafeNativeMethods.GetKeyState(UnsafeNativeMethods.VK_CONTROL);
      ushort vkMenu = UnsafeNativeMethods.GetKeyState(UnsafeNativeMethods.VK_MENU);

      if ((vkControl & 0x8000) != 0)
        vkCode += (int)Keys.Control;
      if ((vkMenu & 0x8000) != 0)
        vkCode += (int)Keys.Alt;
      if ((vkShift & 0x8000) != 0)
        vkCode += (int)Keys.Shift;

      return (Shortcut)vkCode;
    }

    /// <summary>
    /// WM_MOUSEACTIVATE raises Activated on any click into the control; so does the focus coming
    /// into it (OnEnter), for a system that sends no WM_MOUSEACTIVATE. When notStudio is set,
    /// WM_SETFOCUS also raises Enter.
    /// </summary>
    protected override void WndProc(ref Message m) {
      int message = m.Msg;
      if (message == UnsafeNativeMethods.WM_MOUSEACTIVATE)
        OnActivated();

      if (notStudio && (message == UnsafeNativeMethods.WM_SETFOCUS))
        OnEnter(EventArgs.Empty);

      base.WndProc(ref m);
    }

    protected override void OnEnter(EventArgs e) {
      OnActivated();
      base.OnEnter(e);
    }

    protected override bool ProcessKeyPreview(ref Message m) {
      int msg = m.Msg;
      if (msg == UnsafeNativeMethods.WM_KEYDOWN) {
        Shortcut shortcut = GetShortcut(m.WParam.ToInt32());

        // The child that owns the key message gets first chance at it through PreProcessMessage;
        // if the child handles it, preview stops here.
        Control ctrl = Control.FromChildHandle(m.HWnd);
        if ((ctrl != null) && (ctrl != this) && ctrl.PreProcessMessage(ref m))
          return true;

        // Outside the plain VisualStudio IDE type, Escape returns focus to the active document's
        // window if that window is not already active.
        if ((ServiceManager.Shell.IdeType != IdeType.VisualStudio) && (shortcut == (Shortcut)Keys.Escape)) {
          IDocument active = ServiceManager.Documents.ActiveDocument;
          if ((active != null) && (active.Window != ServiceManager.Windows.ActiveWindow)) {
            active.Window.Activate();
            return true;
          }
        }
      }

      return base.ProcessKeyPreview(ref m);
    }

    protected override bool ProcessTabKey(bool forward) {
      // Moves among tab stops, nested ones included, wrapping around past the last control.
      if (CanProcessTab)
        return SelectNextControl(ActiveControl, forward, true, true, true);
      else
        return base.ProcessTabKey(forward);
    }

    private void OnActivated() {
      if (Activated != null)
        Activated(this, EventArgs.Empty);
    }

    private void InitializeComponent() {
      this.Name = "ToolWindowControl";
    }

    public virtual void OnToolWindowActivated() {
    }

    public virtual bool OnToolWindowClosing() {
      return true;
    }

    public virtual void OnToolWindowClosed() {
    }

    public virtual string ShortcutContext {
      get {
        return null;
      }
    }

    public virtual string UIContext {
      get {
        return null;
      }
    }

    public event EventHandler Activated;

    #region ICommandTarget Members

    public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update) {
      CommandHelper.RegisterCommandHandlers(commandName, commandGroup, invoke, update);
    }

    public CommandStatus UpdateCommand(ICommand command, object instance) {
      CommandStatus status = CommandStatus.NotSupported;

      if (commandHelper != null)
        status = commandHelper.UpdateCommand(command, instance);

      // Invisible from the local handlers is final; otherwise the active child may override, and a
      // NotSupported answer from it keeps the local status.
      if (status != CommandStatus.Invisible) {
        CommandStatus prevStatus = status;

        ICommandTarget target = ActiveCommandTarget;
        if (target != null && target != this)
          status = target.UpdateCommand(command, instance);
        if (status == CommandStatus.NotSupported)
          status = prevStatus;
      }

      return status;
    }

    public CommandStatus InvokeCommand(ICommand command, object instance) {
      CommandStatus status = CommandStatus.NotSupported;

      if (commandHelper != null)
        status = commandHelper.InvokeCommand(command, instance);

      if (status != CommandStatus.Invisible) {
        CommandStatus prevStatus = status;

        ICommandTarget target = ActiveCommandTarget;
        if (target != null)
          status = target.InvokeCommand(command, instance);

        if (status == CommandStatus.NotSupported)
          status = prevStatus;
      }

      return status;
    }

    #endregion
  }

}
