using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Devart.Shell.Controls;

namespace Devart.Shell
{
	/// <summary>
	/// The host the shell runs in.
	/// </summary>
	public enum IdeType
	{
		/// <summary>A plain application hosting the shell's parts.</summary>
		Application,
		/// <summary>The Studio main window.</summary>
		Studio,
		/// <summary>Visual Studio 2005 and later.</summary>
		VisualStudio,
		MsVS2005 = VisualStudio,
		/// <summary>Visual Studio .NET 2002/2003.</summary>
		VisualStudio70
	}

	public delegate void IdeClosingEventHandler(ref bool cancel);

	public delegate void ModulesUnloadingEventHandler();

	/// <summary>
	/// The running shell.
	/// </summary>
	[Guid("1CF6914C-3A33-5A95-8483-9B3FE1EEB563")]
	public interface IShell
	{
		string ApplicationName { get; }
		IdeType IdeType { get; }
		Version IdeVersion { get; }
		/// <summary>
		/// The shell's registry path under HKLM and HKCU, ending with a separator.
		/// </summary>
		string RegistryRoot { get; }
		IProductInfo ProductInfo { get; }
		CultureInfo LocaleInfo { get; }
		string ConfigFolder { get; }
		string TemporaryDirectory { get; }
		/// <summary>
		/// The parameters the shell was started with.
		/// </summary>
		IShellInitParameters InitParameters { get; }
		event IdeClosingEventHandler IdeClosing;
		event ModulesUnloadingEventHandler ModulesUnloading;
	}

	/// <summary>
	/// A loadable part of the shell: it owns services and tool windows by GUID and adds its UI
	/// when asked.
	/// </summary>
	public interface IModule
	{
		void Attach();
		void Detach();
		void SetupUI();
		object GetService(Guid serviceId);
		IToolWindowControl CreateToolWindowControl(Guid windowId);
	}

	[Guid("34725097-90D7-56BC-A6D2-710BC2F21E96")]
	public interface IModuleManager
	{
		IModule LoadModule(Guid moduleId);
		void LoadStartupModules();
		void SetModuleInstance(Guid moduleId, IModule module);
	}

	#region Windows

	/// <summary>
	/// A window of the shell: a tool window or a document window.
	/// </summary>
	public interface IWindow
	{
		string Caption { get; set; }
		bool Visible { get; set; }
		/// <summary>
		/// The objects the property browser shows while the window is active.
		/// </summary>
		ICollection SelectedObjects { get; set; }
		void Activate();
		/// <summary>
		/// Shows the window and gives the focus back to the control that had it.
		/// </summary>
		void ShowNoActivate();
		void Close();
	}

	public interface IToolWindow : IWindow
	{
		IHelpContext HelpContext { get; set; }
		/// <summary>
		/// The hosted control; reading it creates the control.
		/// </summary>
		Control HostedControl { get; }
		Guid Id { get; }
		bool IsControlCreated { get; }
		bool IsFloating { get; set; }
		/// <summary>
		/// True when the window docks; false when it is a tab in the document area.
		/// </summary>
		bool Linkable { get; set; }
		bool AutoHides { get; set; }
		WindowVisibility Visibility { get; set; }
	}

	/// <summary>
	/// A view of a document, such as its text or its designer.
	/// </summary>
	public interface IDocumentView
	{
		string Name { get; }
		/// <summary>
		/// The control showing the view.
		/// </summary>
		IDocumentViewControl Control { get; }
		bool Visible { get; set; }
		/// <summary>
		/// The UI context active while the view is.
		/// </summary>
		string UIContext { get; }
	}

	public interface IDocumentWindow : IWindow
	{
		IDocument Document { get; }
		IDocumentView ActiveView { get; set; }
		/// <summary>
		/// The document's name, modified or read-only state changed.
		/// </summary>
		void OnDocumentStateChanged();
		/// <summary>
		/// The document was closed; the window goes.
		/// </summary>
		void OnDocumentClosed();
	}

	/// <summary>
	/// A document open in the shell.
	/// </summary>
	public interface IDocument
	{
		string Moniker { get; }
		Guid EditorFactoryId { get; }
		/// <summary>
		/// The window showing the document; the window sets itself here when it opens.
		/// </summary>
		IDocumentWindow Window { get; set; }
		string Name { get; }
		bool IsNew { get; }
		bool Modified { get; }
		IDocumentViewCollection Views { get; }
		/// <summary>
		/// The name in Views of the view shown for the logical view name (such as "Text").
		/// </summary>
		string MapLogicalView(string logicalViewName);
		/// <summary>
		/// The project item of the document, or null.
		/// </summary>
		INode Item { get; }
		IHierarchy Hierarchy { get; }
		/// <summary>
		/// The document's OLE undo manager, or null when it keeps its own undo list.
		/// </summary>
		object UndoManager { get; }
		bool CanUndo { get; }
		bool CanRedo { get; }
		void Undo();
		void Redo();
		bool ReadOnly { get; }
		/// <summary>
		/// The name of the view shown first.
		/// </summary>
		string InitialView { get; }
		/// <summary>
		/// The image of the document's tab; negative for none.
		/// </summary>
		int ImageId { get; }
		/// <summary>
		/// The control the document outline window shows for the document, or null.
		/// </summary>
		Control OutlineControl { get; }
		/// <summary>
		/// Creates the view's control if needed and shows the view.
		/// </summary>
		void OpenView(IDocumentView view);
	}

	public delegate void WindowEventHandler(IWindow window);

	public delegate void DocumentWindowEventHandler(IDocumentWindow window, IDocumentView view, IDocumentView oldView);

	[Guid("9D779CCC-A89F-51F6-829F-B6C69152FB87")]
	public interface IWindowService : IEnumerable
	{
		/// <summary>
		/// The owner for modal dialogs.
		/// </summary>
		IWin32Window DialogOwner { get; }
		IWindow ActiveWindow { get; }
		IDocumentWindow ActiveDocumentWindow { get; }
		/// <summary>
		/// The shell window hosting the control, or null.
		/// </summary>
		IWindow GetWindowFromControl(Control control);
		IToolWindow FindToolWindow(Guid windowId);
		IDocumentWindow CreateDocumentWindow(IDocument document);
		/// <summary>
		/// Applies the current visual style to a control and its children.
		/// </summary>
		void AdjustControlsStyle(Control control);
		/// <summary>
		/// A modal window opens; the shell's windows stop taking input until LeaveModalMode.
		/// </summary>
		void EnterModalMode(IntPtr handle);
		void LeaveModalMode();
		event WindowEventHandler WindowActivated;
		event DocumentWindowEventHandler WindowActiveViewChanged;
	}

	/// <summary>
	/// A control hosted in a tool window.
	/// </summary>
	public interface IToolWindowControl
	{
		IToolWindow Window { get; set; }
		Size FloatingSize { get; }
		string ShortcutContext { get; }
		string UIContext { get; }
		void OnToolWindowActivated();
		bool OnToolWindowClosing();
		void OnToolWindowClosed();
		event EventHandler Activated;
		event EventHandler FloatingSizeChanged;
	}

	[Guid("752698D9-F048-54AD-93DE-C56127690B5C")]
	public interface IDocumentService : IEnumerable
	{
		/// <summary>
		/// The document of the active document window; the window service sets it on activation.
		/// </summary>
		IDocument ActiveDocument { get; set; }
		int Count { get; }
		/// <summary>
		/// Returns the open document with the moniker or creates it with the editor factory
		/// (Guid.Empty: the one registered for the extension); null when that fails.
		/// </summary>
		IDocument CreateDocument(string moniker, string viewName, Guid factoryId, bool isNew, Encoding encoding, IHierarchy hierarchy, INode node);
		IDocument FindDocument(string moniker);
		/// <summary>
		/// Closes all documents, asking to save the modified ones; false when the user cancels.
		/// </summary>
		bool CloseDocuments();
		bool CloseDocuments(ICollection documents);
		bool CloseDocuments(ICollection documents, SaveOptions saveOptions);
		/// <summary>
		/// Saves the document (under newMoniker when given); false when the save was cancelled.
		/// </summary>
		bool SaveDocument(IDocument document, SaveOptions saveOptions, string newMoniker);
		/// <summary>
		/// True when the moniker names a file on disk rather than a virtual document.
		/// </summary>
		bool IsFileDocument(string moniker);
		/// <summary>
		/// Raised after a document is saved, with the moniker it had before.
		/// </summary>
		event DocumentSavedEventHandler DocumentSaved;
		event DocumentEventHandler DocumentActivated;
		event DocumentEventHandler DocumentClosed;
		/// <summary>
		/// Raised after a document read its file again.
		/// </summary>
		event DocumentEventHandler DocumentReloaded;
		event EventHandler ActiveDocumentChanged;
	}

	#endregion

	#region Help

	public enum HelpKeywordUsage
	{
		/// <summary>The keyword F1 looks up.</summary>
		LookupF1
	}

	public class HelpKeyword
	{
		private readonly string keyword;
		private readonly HelpKeywordUsage usage;

		public HelpKeyword(string keyword, HelpKeywordUsage usage)
		{
			this.keyword = keyword;
			this.usage = usage;
		}

		public string Keyword
		{
			get { return keyword; }
		}

		public HelpKeywordUsage Usage
		{
			get { return usage; }
		}
	}

	/// <summary>
	/// The help keywords of a window.
	/// </summary>
	public interface IHelpContext
	{
		IList<HelpKeyword> Keywords { get; }
	}

	public interface IHelpContextProvider
	{
		IHelpContext HelpContext { get; }
	}

	[Guid("0586C709-1CB4-5868-AE06-639A12A91D9B")]
	public interface IHelpService
	{
		IHelpContext CreateEmptyHelpContext();
		/// <summary>
		/// Shows the topic of the context's F1 keyword; returns false when there is none.
		/// </summary>
		bool ShowHelp(IHelpContext context);
	}

	#endregion

	#region UI services

	[Guid("AAFD4362-D3F8-5E24-8194-FB1580784B71")]
	public interface IVisualStyleService
	{
		VisualStyle Style { get; }
		event EventHandler StyleChanged;
	}

	/// <summary>
	/// The shell's images: strips of 16x16 images, each image known by its id.
	/// </summary>
	[Guid("921E46C2-7A65-507A-A3B6-28E562CA1DA0")]
	public interface IImageRepository
	{
		ImageList ImageList { get; }
		Image GetImage(int imageId);
		/// <summary>
		/// The index of the image in ImageList, or -1.
		/// </summary>
		int GetImageIndex(int imageId);
	}

	[Guid("F66B4F14-8D2E-52CE-A55F-A79600E2CF08")]
	public interface IStatusBarService
	{
		void SetText(string text);
		void SetText(string text, Color foreColor, Color backColor);
		/// <summary>
		/// Shows the caret of the active text editor: 1-based line, column (tabs expanded) and
		/// character.
		/// </summary>
		void SetLineColumnChar(int line, int column, int character);
	}

	/// <summary>
	/// Shows the wait cursor; calls nest.
	/// </summary>
	[Guid("E6C7C425-0134-5733-A827-A580F3D370EB")]
	public interface IWaitService
	{
		void Start();
		void Stop();
	}

	[Guid("00D8F4A7-54FD-54C4-B90C-578C9C5C8A0E")]
	public interface IMessageService
	{
		string DefaultCaption { get; }
		/// <summary>
		/// With args the text is a format.
		/// </summary>
		void ShowMessage(IWin32Window owner, string text, params object[] args);
		void ShowMessageFormatted(IWin32Window owner, string format, params object[] args);
		void ShowWarning(IWin32Window owner, string text, params object[] args);
		void ShowError(IWin32Window owner, string text, params object[] args);
		/// <summary>
		/// Shows the exception's message as an error.
		/// </summary>
		void ShowError(IWin32Window owner, Exception exception);
		bool AskQuestion(IWin32Window owner, string text, params object[] args);
		/// <summary>
		/// Shows the buttons given and returns the index of the one chosen; closing the box
		/// returns cancelButton.
		/// </summary>
		int ShowCustomMessage(IWin32Window owner, string text, string caption, string[] buttons, int defaultButton, int cancelButton, MessageBoxIcon icon);
		int ShowCustomMessage(IWin32Window owner, string text, string caption, string details, string[] buttons, int defaultButton, int cancelButton, MessageBoxIcon icon, bool showDontShowAgain, out bool dontShowAgain);
	}

	public delegate void OptionsChangedEventHandler(string groupId);

	/// <summary>
	/// Named options of one group.
	/// </summary>
	public interface IOptionGroup
	{
		object GetValue(string name);
		void SetValue(string name, object value);
	}

	[Guid("1F936B8A-9BDE-5FA7-A0FD-85D58A766503")]
	public interface IOptionService
	{
		IOptionGroup GetOptionGroup(string groupId);
		object GetValue(string groupId, string optionName);
		/// <summary>
		/// Returns the group to edit; FinishEditGroup applies or drops the changes.
		/// </summary>
		IOptionGroup StartEditGroup(string groupId);
		void FinishEditGroup(string groupId, bool apply);
		void EditOptions(string pageId);
		event OptionsChangedEventHandler OptionsChanged;
	}

	[Guid("BD4A8A8C-89E8-5173-A8B8-EA4BD9F7289A")]
	public interface IShortcutManager
	{
		/// <summary>
		/// True while a command is run from a shortcut.
		/// </summary>
		bool InCommandShortcutProcessing { get; }
		event KeyEventHandler KeyDown;
		event KeyEventHandler KeyUp;
	}

	/// <summary>
	/// The command bars of the shell; the popup part is IPopupService.
	/// </summary>
	[Guid("2CF774FC-4FE6-5CF2-A313-6FD150A9BE95")]
	public interface ICommandBarService : IEnumerable<ICommandBar>
	{
		/// <summary>
		/// The bar with the name, or null.
		/// </summary>
		ICommandBar this[string name] { get; }
		void AddCommandBar(CommandBarType type, string name, string displayName, string parentName, int order, bool visible, string commandName, string commandGroup);
		/// <summary>
		/// menuId names the bar for hosts that know menus by GUID; Guid.Empty for none.
		/// </summary>
		void AddCommandBar(CommandBarType type, string name, string displayName, string parentName, int order, bool visible, string commandName, string commandGroup, Guid menuId);
		/// <summary>
		/// Places the command on the bar at the given order; tag is kept with the control.
		/// </summary>
		void AddBarControl(CommandBarControlType type, string commandName, string commandGroup, string barName, int order, object tag);
	}

	/// <summary>
	/// Popup menus for objects, with the command target of the objects' provider.
	/// </summary>
	[Guid("7E938F95-7074-5F49-89A1-A95D86E88C45")]
	public interface IPopupService
	{
		bool PopupMenuVisible { get; }
		void ShowPopup(Point position, ICollection objects, ICommandTarget target);
		/// <summary>
		/// The command target registered for objects of the type, or null.
		/// </summary>
		ICommandTarget GetPopupProvider(Type objectType);
		CommandStatus UpdateCommand(ICommand command, ICollection objects, ICommandTarget target);
		CommandStatus InvokeCommand(ICommand command, ICollection objects, ICommandTarget target);
	}

	public class SyncInvokeCompleteEventArgs : EventArgs
	{
		private readonly Exception exception;

		public SyncInvokeCompleteEventArgs(Exception exception)
		{
			this.exception = exception;
		}

		public Exception Exception
		{
			get { return exception; }
		}
	}

	/// <summary>
	/// Runs calls on the UI thread; errors of asynchronous calls are raised as UnhandledError.
	/// </summary>
	public interface ISynchronizeInvokeEx : ISynchronizeInvoke, IDisposable
	{
		event EventHandler<SyncInvokeCompleteEventArgs> UnhandledError;
		bool IsDisposed { get; }
	}

	#endregion

	/// <summary>
	/// Picks folders for the folder browser dialog.
	/// </summary>
	public interface IFolderBrowserProvider
	{
		/// <summary>
		/// The folder selected at start.
		/// </summary>
		string Directory { get; }
		/// <summary>
		/// The subfolders of a path; null asks for the roots.
		/// </summary>
		List<string> GetDirectories(string path);
		string FormatSelectedPath(string path);
		void Cancel();
	}

	public interface IScalableControl
	{
		bool ScaleControls { get; set; }
		void PerformFontScaling();
	}

	/// <summary>
	/// An item of the shell's painted list box.
	/// </summary>
	public interface IListBoxItem
	{
		string Text { get; }
		Color ForeColor { get; }
		int ImageIndex { get; }
		int OverlayIndex { get; }
		object Tag { get; set; }
	}

	/// <summary>
	/// A part of an item's text in its own colour.
	/// </summary>
	public class ColorizedItem
	{
		private readonly string text;
		private readonly Color foreColor;

		public ColorizedItem(string text, Color foreColor)
		{
			this.text = text;
			this.foreColor = foreColor;
		}

		public string Text
		{
			get { return text; }
		}

		public Color ForeColor
		{
			get { return foreColor; }
		}
	}

	/// <summary>
	/// A list box item whose text is drawn in coloured parts, left to right.
	/// </summary>
	public interface IListBoxMultiColorItem : IListBoxItem
	{
		List<ColorizedItem> ColorInfo { get; }
	}
}
