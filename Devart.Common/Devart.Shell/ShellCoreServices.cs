using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Devart.Shell
{
	// The shell core's contracts that Devart.Common must name: the services ServiceManager's
	// accessors return (Commands, Globals, ErrorList, FileChange, UIContexts, UIShell, Projects,
	// TextEditors, PropertyBrowser, Output), IShell.InitParameters, and the types the members of
	// the shared contracts need. Implemented in 003_DevartShell/src.

	#region CommandBehaviour
	/// <summary>
	/// How the UI treats a command when it restores menus, toolbars, key mappings and the status
	/// bar, and whether it is saved or undone.
	/// </summary>
	[Flags]
	public enum CommandBehaviour
	{
		Default = 0,
		NoConfigRestore = 0x1,
		NoToolbarRestore = 0x2,
		NoKeyMappingAssign = 0x4,
		NoStatusbarRestore = 0x8,
		NotToBeSaved = 0x10,
		NoUndo = 0x20,
		Bar = 0x40
	}
	#endregion

	#region ICommandService
	[Guid("F03220A7-D395-5887-8128-34EFDC35C18A")]
	public interface ICommandService
	{
		ICommand AddCommand(string name, string group, string category, string text, string toolTip, int imageIndex, CommandBehaviour behaviour);
		ICommand FindCommand(string name, string group);
		/// <summary>
		/// Routes the command to its targets; returns NotSupported when nobody handled it.
		/// </summary>
		CommandStatus InvokeCommand(string name, string group, object instance);
		CommandStatus UpdateCommand(string name, string group, object instance);
		/// <summary>
		/// Names the module whose command target handles the group's commands.
		/// </summary>
		void RegisterCommandGroup(string group, Guid moduleId);
		IList<ICommand> Commands { get; }
	}
	#endregion

	#region IGlobalsService
	/// <summary>
	/// Named values shared by the shell's parts, such as the main form's BarManager.
	/// </summary>
	[Guid("111C5A6A-8562-53EE-B31A-44F58653D8D0")]
	public interface IGlobalsService
	{
		object this[string variableName] { get; set; }
		bool GetVariableExists(string variableName);
		string[] GetVariableNames();
		bool GetVariablePersists(string variableName);
		void SetVariablePersists(string variableName, bool value);
	}
	#endregion

	#region IFileChangeService
	[Guid("AC469B4B-2DDB-5966-9E79-E61EF9CFA257")]
	public interface IFileChangeService
	{
		bool EnableRaisingEvents { get; set; }
		void AddFile(string fileName);
		void RemoveFile(string fileName);
		void IgnoreFile(string fileName, bool ignore);
		event FileSystemEventHandler FileChanged;
		event FileSystemEventHandler FileDeleted;
		event RenamedEventHandler FileRenamed;
	}
	#endregion

	#region ErrorCategory
	public enum ErrorCategory
	{
		Error,
		Warning,
		Message
	}
	#endregion

	#region IError
	/// <summary>
	/// An entry of the error list: what went wrong and where (document moniker and text span).
	/// </summary>
	public interface IError
	{
		ErrorCategory Category { get; }
		string Description { get; }
		string Moniker { get; set; }
		string Location { get; set; }
		TextSpan Span { get; }
		/// <summary>
		/// The editor to open the moniker with; Guid.Empty for the default one.
		/// </summary>
		Guid EditorFactoryId { get; }
		/// <summary>
		/// Navigates to the error; null until a document that knows the error is found.
		/// </summary>
		IErrorProvider ErrorProvider { get; set; }
	}
	#endregion

	#region IErrorProvider
	public interface IErrorProvider
	{
		void NavigateToError(IError error);
		/// <summary>
		/// Told when the error list drops one of the provider's errors.
		/// </summary>
		void OnErrorRemoved(IError error);
	}
	#endregion

	#region ErrorListEventArgs
	public class ErrorListEventArgs : EventArgs
	{
		private IList<IError> errors;

		public ErrorListEventArgs(IList<IError> errors)
		{
			this.errors = errors ?? new IError[0];
		}

		public IList<IError> Errors
		{
			get { return errors; }
		}
	}
	#endregion

	#region IErrorListService
	[Guid("B057CBEF-C769-5421-8954-2268435B1078")]
	public interface IErrorListService
	{
		object SyncRoot { get; }
		void RequestInitialSynchronization();
		void Add(IError error);
		void Add(IList<IError> errors);
		void Clear();
		void RemoveError(IError error);
		void RemoveErrors(IErrorProvider errorProvider);
		void RemoveErrors(string moniker);
		void RemoveErrors(Predicate<IError> criteria);
		void SortErrors(Comparison<IError> comparison);
		/// <summary>
		/// The action returns true for each error it changed.
		/// </summary>
		void ForEach(Predicate<IError> action);
		void NavigateToError(IError error);
		void SelectError(IError error);
		IError this[int index] { get; }
		int Count { get; }
		IWindow Window { get; }
		event EventHandler<ErrorListEventArgs> ErrorsAdded;
		event EventHandler<ErrorListEventArgs> InitialSynchronize;
		event EventHandler<ErrorListEventArgs> ErrorsChanged;
		event EventHandler<ErrorListEventArgs> ErrorsRemoved;
	}
	#endregion

	#region UI contexts
	/// <summary>
	/// A named state of the UI (such as "Text" while a text editor is active) and the tool windows
	/// and command bars shown while it is active.
	/// </summary>
	public interface IUIContext
	{
		string Name { get; }
		Guid Id { get; }
		IList<IToolWindow> ToolWindows { get; }
		/// <summary>
		/// The command bars (or, until they exist, their names) shown with the context.
		/// </summary>
		IList<object> CommandBars { get; }
	}

	public interface IUIContextCollection : IEnumerable<IUIContext>
	{
		int Count { get; }
		IUIContext this[int index] { get; }
	}

	[Guid("5F09790F-442B-5920-9C18-F4C38DFFD739")]
	public interface IUIContextsService
	{
		IUIContextCollection ActiveContexts { get; }
		void RegisterUIContext(string name, Guid id);
		void SetUIContextActive(string name, bool active);
		/// <summary>
		/// While suspended, activations are recorded but the UI is updated only on resuming.
		/// </summary>
		void SetUIContextChangesSuspense(bool suspend);
		void SetCommandBarAutoVisibility(string contextName, string commandBarName);
	}
	#endregion

	public delegate void DocumentSavedEventHandler(IDocument document, string oldMoniker);

	#region UI shell
	[Flags]
	public enum SaveOptions
	{
		None = 0,
		/// <summary>Asks for a new file name.</summary>
		SaveAs = 0x1,
		/// <summary>Asks the user whether to save.</summary>
		PromptToSave = 0x2,
		/// <summary>A document saved under a new name becomes the project's item.</summary>
		RotateCurrentDocumentToProject = 0x4
	}

	/// <summary>
	/// A project open in the shell.
	/// </summary>
	public interface IProject
	{
		string Name { get; }
		bool IsNew { get; }
		bool Modified { get; }
		/// <summary>
		/// Adds the file to the project under the folder node (null: the project's top level); with
		/// copyFile the file is copied into the project's folder, isNew marks a just created file.
		/// </summary>
		void AddFileItem(INode folder, string moniker, bool copyFile, bool isNew);
		/// <summary>
		/// The project's item with the moniker (compared ignoring case), or null; recursive also
		/// searches the items of nested folders.
		/// </summary>
		object GetItemByMoniker(string moniker, bool recursive);
	}

	public delegate void ProjectEventHandler(IProject project);

	/// <summary>
	/// The shell's document and project operations with their UI.
	/// </summary>
	[Guid("F5B005B0-EF2F-56A4-923A-7DB0CB7A6672")]
	public interface IUIShell
	{
		IDocumentWindow OpenEditor(string moniker, string viewName, Guid factoryId, Encoding encoding, IHierarchy hierarchy, INode node);
		void OpenFilesViaOpenDialog(string initialDirectory, out Encoding encoding, string defaultFileFilter);
		bool ShowNewItemDialog(string[] groups, IProject project, INode folder);
		bool SaveProject(IProject project, SaveOptions saveOptions);
	}
	#endregion

	#region Command bars
	public enum CommandBarType
	{
		MenuBar,
		Menu,
		Toolbar,
		ToolBar = Toolbar,
		/// <summary>A context menu.</summary>
		Popup,
		PopupMenu = Popup,
		/// <summary>A drop-down list of a command (such as the undo list).</summary>
		PopupList
	}

	public enum CommandBarControlType
	{
		Command,
		Button,
		SubMenu,
		SubToolBar,
		ComboBox,
		TextBox,
		DropDownHistory
	}
	#endregion

	#region Documents
	public interface IDocumentViewCollection
	{
		int Count { get; }
		IDocumentView this[int index] { get; }
		/// <summary>
		/// The view with the name, or null.
		/// </summary>
		IDocumentView this[string name] { get; }
	}

	/// <summary>
	/// A control that works with the clipboard.
	/// </summary>
	public interface IClipboardUser
	{
		bool CanCut { get; }
		bool CanCopy { get; }
		bool CanPaste { get; }
		void Cut();
		void Copy();
		void Paste();
	}

	/// <summary>
	/// A text editor control of the shell.
	/// </summary>
	public interface ITextEditor : IClipboardUser, ICommandTarget
	{
		string Text { get; set; }
		/// <summary>
		/// The caret as (column, line).
		/// </summary>
		Point CaretPosition { get; set; }
		int LinesCount { get; }
		bool IsEmpty { get; }
		bool Modified { get; set; }
		bool ReadOnly { get; set; }
		/// <summary>
		/// The document whose view the editor shows, or null.
		/// </summary>
		IDocument Document { get; set; }
		/// <summary>
		/// The editor's OLE undo manager, or null.
		/// </summary>
		object UndoManager { get; }
		ITextMarkerCollection Markers { get; }
		void AppendText(string text);
		/// <summary>
		/// Edits up to the matching FinishCompoundAction undo as one step named name.
		/// </summary>
		void StartCompoundAction(string name);
		void FinishCompoundAction();
		event EventHandler<TextChangedEventArgs> TextChanged;
		event EventHandler<CaretPositionChangedEventArgs> CaretPositionChanged;
		event EventHandler<TextMouseEventArgs> MouseAction;
	}

	/// <summary>
	/// A text editor for code: snippets can be inserted and, with a debugger, breakpoints set.
	/// </summary>
	public interface ICodeEditor : ITextEditor
	{
		/// <summary>
		/// Inserts the code at the caret.
		/// </summary>
		void InsertCodeSnippet(string code);
	}

	/// <summary>
	/// A dialog that edits a piece of code.
	/// </summary>
	public interface ICodeEditorForm
	{
		string Caption { get; set; }
		string CodeDescription { get; set; }
		string HelpKeyword { get; set; }
		ICodeEditor Editor { get; }
		DialogResult ShowDialog();
	}

	[Guid("E7A30263-D12A-521D-9B5D-54CF8343BCC4")]
	public interface ITextEditorService
	{
		/// <summary>
		/// The editor of the active document view, or null.
		/// </summary>
		ITextEditor ActiveEditor { get; set; }
		ITextEditor CreateEditor(TextEditorType editorType);
		/// <summary>
		/// A new code editor dialog; its editor is one CreateEditor makes.
		/// </summary>
		ICodeEditorForm CreateCodeEditorForm();
		event EventHandler ActiveEditorChanged;
	}
	#endregion

	#region Projects
	public interface IProjectCollection : IEnumerable
	{
		int Count { get; }
		/// <summary>
		/// The project opened from the file, or null.
		/// </summary>
		IProject this[string fileName] { get; }
	}

	[Guid("645F31D7-7DFF-560D-A206-30204EBA3425")]
	public interface IProjectService
	{
		IProjectCollection Projects { get; }
		IProject CurrentProject { get; }
		/// <summary>
		/// The project explorer window.
		/// </summary>
		IWindow Window { get; }
		/// <summary>
		/// Creates the project of the given type (Guid.Empty: from the file) from the file; null
		/// when the file is no project.
		/// </summary>
		IProject CreateProject(Guid projectType, string fileName, bool isNew);
		event ProjectEventHandler ProjectAdded;
		event ProjectEventHandler ProjectRemoved;
	}
	#endregion

	#region Tool window services
	/// <summary>
	/// Raised with the new and the previous selection of the property browser.
	/// </summary>
	public delegate void BrowseObjectChangedEventHandler(object curSelection, object prevSelection);

	[Guid("0DA7C977-FB7A-535E-B519-8FDC20A83B6B")]
	public interface IPropertyBrowserService
	{
		IWindow Window { get; }
		bool AllowShowDescription { get; }
		ICollection SelectedObjects { get; }
		void ClearSelectedObject();
		/// <summary>
		/// Takes the selection of the active window; with force the grid is refreshed even when the
		/// selection is the same.
		/// </summary>
		void UpdateSelectedObject(bool force);
		event BrowseObjectChangedEventHandler SelectionChanged;
	}

	/// <summary>
	/// The output window's named panes ("General", ...). Calls from other threads are queued to
	/// the UI thread.
	/// </summary>
	[Guid("D92023A4-B966-5CC2-828C-324916377986")]
	public interface IOutputService
	{
		IToolWindow Window { get; }
		/// <summary>
		/// The name of the pane shown; empty when none is.
		/// </summary>
		string ActivePane { get; set; }
		/// <summary>
		/// Writes the text as a line of the pane; with activatePane the pane is shown first.
		/// </summary>
		void OutputString(string paneName, string text, bool activatePane);
		/// <summary>
		/// Writes the text as a line of the pane that leads to the error.
		/// </summary>
		void OutputErrorString(string paneName, string text, IError error);
		void Clear(string paneName);
	}
	#endregion

	#region Delegates
	public delegate void AppAboutFormHandler(IProductInfo productInfo);

	public delegate void AppDropFilesHandler(IList<string> fileNames);
	#endregion

	#region IShellFeatures
	/// <summary>
	/// Optional parts of the shell; a part that is off registers neither its commands nor its
	/// services.
	/// </summary>
	public interface IShellFeatures
	{
		bool ProjectSupport { get; }
		bool FindReplace { get; }
		bool DocumentOutline { get; }
		bool OutputWindow { get; }
		bool ErrorList { get; }
		bool PropertyBrowser { get; }
		bool SettingsManagment { get; }
		bool OptionsWindow { get; }
		bool Shortcuts { get; }
		bool ForceShowAtTaskBar { get; }
		bool SearchHiddenTextByDefault { get; }
		bool IndentSizeOption { get; }
		bool AdvancedTextEditorOptions { get; }
		AppAboutFormHandler AppAboutFormHandler { get; }
		AppDropFilesHandler AppDropFilesHandler { get; }
	}
	#endregion

	#region IShellInitParameters
	public interface IShellInitParameters
	{
		string ApplicationName { get; }
		IdeType IdeType { get; }
		Version IdeVersion { get; }
		string IdeEdition { get; }
		/// <summary>
		/// Registry path under HKLM and HKCU, ending with a separator.
		/// </summary>
		string RegistryRoot { get; }
		IProductInfo ProductInfo { get; }
		IShellFeatures Features { get; }
	}
	#endregion
}
