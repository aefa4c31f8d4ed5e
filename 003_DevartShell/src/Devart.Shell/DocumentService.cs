using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Devart.Shell.Controls;
using Devart.Shell.Data.Controls;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	#region IEditorFactory
	/// <summary>
	/// Creates the documents of one editor. A module hands it out from GetService for the
	/// factory's GUID, registered under HKLM\&lt;RegistryRoot&gt;Editors\{factory}.
	/// </summary>
	public interface IEditorFactory
	{
		IDocument CreateDocument(string moniker, Encoding encoding, IHierarchy hierarchy, INode node, bool isNew);
	}
	#endregion

	#region AbstractDocumentService
	/// <summary>
	/// Keeps the open documents. A document is created by the editor factory registered under
	/// HKLM\&lt;RegistryRoot&gt;Editors\{factory} with the values "Module" (owning module),
	/// "Extensions" (";"-separated, such as ".txt;.log") and "Filter" (a file dialog filter); the
	/// factory is chosen by its id or, for Guid.Empty, by the moniker's extension.
	/// </summary>
	public abstract partial class AbstractDocumentService : IDocumentService, IEnumerable, IService
	{
		private const string EditorsKey = "Editors";
		private const string MruListsKey = "MRU Lists";
		private const string RecentFilesName = "Recent Files";

		private List<IDocument> documents = new List<IDocument>();
		private string defaultFileDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

		private IDocument activeDocument;
		private IFileChangeService fileChange;
		private IDocument askedReload;
		private Dictionary<IDocument, DateTime> writeTimes = new Dictionary<IDocument, DateTime>();
		private MruList recentFiles;

		public event DocumentSavedEventHandler DocumentSaved;
		public event DocumentEventHandler DocumentActivated;
		public event DocumentEventHandler DocumentClosed;
		public event DocumentEventHandler DocumentReloaded;
		public event EventHandler ActiveDocumentChanged;

		#region Documents
		public int Count
		{
			get { return documents.Count; }
		}

		/// <summary>
		/// The document last activated (the window service sets it when a document window
		/// activates); before any, the document of the active document window.
		/// </summary>
		public IDocument ActiveDocument
		{
			get
			{
				if (activeDocument != null)
					return activeDocument;
				if (!ServiceManager.IsServiceLoaded(typeof(IWindowService)))
					return null;
				IDocumentWindow window = ServiceManager.Windows.ActiveDocumentWindow;
				return window != null ? window.Document : null;
			}
			set
			{
				if (value != null && !documents.Contains(value))
					return;
				bool changed = activeDocument != value;
				activeDocument = value;
				if (value != null && DocumentActivated != null)
					DocumentActivated(value);
				if (changed && ActiveDocumentChanged != null)
					ActiveDocumentChanged(this, EventArgs.Empty);
			}
		}

		public IDocument CreateDocument(string moniker, string viewName, Guid factoryId, bool isNew, Encoding encoding, IHierarchy hierarchy, INode node)
		{
			return InternalCreateDocument(moniker, ref viewName, factoryId, isNew, encoding, hierarchy, node, false);
		}

		public IDocument FindDocument(string moniker)
		{
			foreach (IDocument document in documents)
				if (string.Compare(document.Moniker, moniker, StringComparison.OrdinalIgnoreCase) == 0)
					return document;
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return documents.ToArray().GetEnumerator();
		}

		/// <summary>
		/// A document of a file on disk is watched while it is open (Files_FileChanged), from the
		/// file's write time as it was loaded.
		/// </summary>
		public void AddDocument(IDocument document)
		{
			if (document != null && !documents.Contains(document))
			{
				documents.Add(document);
				if (!document.IsNew && IsFileDocument(document.Moniker) && FileChange != null)
				{
					FileChange.AddFile(document.Moniker);
					writeTimes[document] = File.GetLastWriteTimeUtc(document.Moniker);
				}
			}
		}

		public void RemoveDocument(IDocument document)
		{
			if (documents.Remove(document) && IsFileDocument(document.Moniker) && FileChange != null)
				FileChange.RemoveFile(document.Moniker);
			writeTimes.Remove(document);
			if (activeDocument == document)
			{
				activeDocument = null;
				if (ActiveDocumentChanged != null)
					ActiveDocumentChanged(this, EventArgs.Empty);
			}
		}

		public bool CloseDocuments()
		{
			return CloseDocuments(documents.ToArray(), SaveOptions.PromptToSave);
		}

		public bool CloseDocuments(ICollection documents)
		{
			return CloseDocuments(documents, SaveOptions.PromptToSave);
		}

		/// <summary>
		/// The user is asked about the modified ones first (Cancel keeps all open and returns
		/// false), and they are saved with saveOptions; then each document is told, removed,
		/// disposed, and DocumentClosed raised.
		/// </summary>
		public bool CloseDocuments(ICollection documents, SaveOptions saveOptions)
		{
			if (documents == null)
				return true;
			ArrayList itemInfos = new ArrayList();
			foreach (IDocument document in documents)
				if (document != null)
					itemInfos.Add(new ItemSaveInfo(document, saveOptions & ~SaveOptions.PromptToSave, null));
			if (!SaveItems(itemInfos, saveOptions, true, false))
				return false;
			foreach (ItemSaveInfo info in itemInfos)
			{
				IDocument document = (IDocument)info.Item;
				Document own = document as Document;
				if (own != null)
					own.OnClose();
				RemoveDocument(document);
				OnDocumentClosed(document);
				IDisposable disposable = document as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
			return true;
		}

		protected virtual void OnDocumentClosed(IDocument document)
		{
			if (DocumentClosed != null)
				DocumentClosed(document);
		}

		/// <summary>
		/// Raises DocumentReloaded for a document that read its file again.
		/// </summary>
		public void OnDocumentReloaded(IDocument document)
		{
			if (DocumentReloaded != null)
				DocumentReloaded(document);
		}

		/// <summary>
		/// Returns the open document with the moniker, or creates it with the editor factory.
		/// viewName comes back as the document's name for the view to show, when one was asked
		/// for. Unless silent, a failure is reported and null returned.
		/// </summary>
		public IDocument InternalCreateDocument(string moniker, ref string viewName, Guid factoryId, bool isNew, Encoding encoding, IHierarchy hierarchy, INode node, bool silent)
		{
			IDocument document = FindDocument(moniker);
			try
			{
				if (document == null)
				{
					IEditorFactory factory = FindEditorFactory(factoryId, moniker);
					if (factory == null)
						throw new MessageException(string.Format(CultureInfo.CurrentCulture, "No editor is registered for \"{0}\".", moniker));
					document = factory.CreateDocument(moniker, encoding, hierarchy, node, isNew);
					AddDocument(document);
					if (!isNew && IsFileDocument(moniker))
						SetRecentFile(moniker, true);
				}
				if (document != null && !string.IsNullOrEmpty(viewName))
					viewName = document.MapLogicalView(viewName);
				return document;
			}
			catch (Exception ex)
			{
				if (!silent)
					ServiceManager.HandleException(this, ex);
				return null;
			}
		}
		#endregion

		#region File changes
		/// <summary>
		/// The shell's file-change service, with Files_FileChanged attached on first use; null
		/// where the shell has none.
		/// </summary>
		private IFileChangeService FileChange
		{
			get
			{
				if (fileChange == null)
				{
					fileChange = ServiceManager.FileChange;
					if (fileChange != null)
						fileChange.FileChanged += new FileSystemEventHandler(Files_FileChanged);
				}
				return fileChange;
			}
		}

		/// <summary>
		/// An open document whose file was changed outside the program reads it again: at once
		/// when unmodified, when the user agrees (OutsideEditorFileModification) when modified.
		/// The further notices of the same change that come while the user is asked are dropped, and
		/// so are those that find the file's write time still the one of the document's last load or
		/// save (under Mono the second notice of an outside write can come after the document was
		/// reloaded, saved and modified).
		/// </summary>
		private void Files_FileChanged(object sender, FileSystemEventArgs e)
		{
			IDocument document = FindDocument(e.FullPath);
			IPersistFileFormat persist = document as IPersistFileFormat;
			DateTime written = File.GetLastWriteTimeUtc(e.FullPath);
			DateTime loaded;
			if (persist == null || document == askedReload || (writeTimes.TryGetValue(document, out loaded) && loaded == written))
				return;
			if (document.Modified)
			{
				askedReload = document;
				try
				{
					if (!ServiceManager.Messages.AskQuestion(null, document.Moniker + Environment.NewLine + Environment.NewLine + ShellSR.OutsideEditorFileModification))
						return;
				}
				finally
				{
					askedReload = null;
				}
			}
			persist.Load(document.Moniker);
			writeTimes[document] = written;
			OnDocumentReloaded(document);
		}
		#endregion

		#region Recent files
		/// <summary>
		/// The files last opened or saved, newest first (the File > Recent Files items), kept in
		/// HKCU\&lt;RegistryRoot&gt;MRU Lists\Recent Files.
		/// </summary>
		public StringCollection RecentFiles
		{
			get
			{
				if (recentFiles == null)
				{
					recentFiles = new MruList();
					recentFiles.MaxCount = 30;
					recentFiles.ItemName = "File";
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ServiceManager.Shell.RegistryRoot + MruListsKey))
						recentFiles.LoadFromRegistry(key, RecentFilesName);
				}
				return recentFiles.ItemList;
			}
		}

		/// <summary>
		/// Puts the file first in RecentFiles (the oldest beyond MaxCount drop out), or with add
		/// false takes it out, and stores the list.
		/// </summary>
		public void SetRecentFile(string fileName, bool add)
		{
			StringCollection files = RecentFiles;
			files.Remove(fileName);
			if (add)
				files.Insert(0, fileName);
			while (files.Count > recentFiles.MaxCount)
				files.RemoveAt(files.Count - 1);
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ServiceManager.Shell.RegistryRoot + MruListsKey))
				recentFiles.SaveToRegistry(key, RecentFilesName);
		}
		#endregion

		#region Editor factories
		/// <summary>
		/// The id of the factory registered for the moniker's extension, or Guid.Empty.
		/// </summary>
		public Guid FindEditorFactoryId(string moniker)
		{
			string extension = Path.GetExtension(moniker ?? string.Empty);
			foreach (KeyValuePair<Guid, RegistryKey> entry in OpenEditorKeys())
			{
				try
				{
					string extensions = entry.Value.GetValue("Extensions") as string;
					if (!string.IsNullOrEmpty(extension) && extensions != null)
						foreach (string registered in extensions.Split(';'))
							if (string.Compare(registered.Trim(), extension, StringComparison.OrdinalIgnoreCase) == 0)
								return entry.Key;
				}
				finally
				{
					entry.Value.Close();
				}
			}
			return Guid.Empty;
		}

		private IEditorFactory FindEditorFactory(Guid factoryId, string moniker)
		{
			if (factoryId == Guid.Empty)
				factoryId = FindEditorFactoryId(moniker);
			if (factoryId == Guid.Empty)
				return null;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceManager.Shell.RegistryRoot + EditorsKey + @"\" + factoryId.ToString("B"), false);
			if (key == null)
				return null;
			try
			{
				string module = key.GetValue("Module") as string;
				IModule owner = string.IsNullOrEmpty(module) ? null : ServiceManager.Modules.LoadModule(new Guid(module));
				return owner != null ? owner.GetService(factoryId) as IEditorFactory : null;
			}
			finally
			{
				key.Close();
			}
		}

		private static List<KeyValuePair<Guid, RegistryKey>> OpenEditorKeys()
		{
			List<KeyValuePair<Guid, RegistryKey>> result = new List<KeyValuePair<Guid, RegistryKey>>();
			RegistryKey editors = Registry.LocalMachine.OpenSubKey(ServiceManager.Shell.RegistryRoot + EditorsKey, false);
			if (editors == null)
				return result;
			try
			{
				foreach (string name in editors.GetSubKeyNames())
				{
					Guid id;
					try
					{
						id = new Guid(name);
					}
					catch (FormatException ex)
					{
						Tracer.WriteException(ex);
						continue;
					}
					RegistryKey key = editors.OpenSubKey(name, false);
					if (key != null)
						result.Add(new KeyValuePair<Guid, RegistryKey>(id, key));
				}
			}
			finally
			{
				editors.Close();
			}
			return result;
		}

		/// <summary>
		/// The filters of the registered editors, then All Files.
		/// </summary>
		public string GetOpenDialogFilter(FilterUsages usages)
		{
			StringBuilder filter = new StringBuilder();
			foreach (KeyValuePair<Guid, RegistryKey> entry in OpenEditorKeys())
			{
				try
				{
					string editorFilter = entry.Value.GetValue("Filter") as string;
					if (!string.IsNullOrEmpty(editorFilter))
						filter.Append(editorFilter).Append('|');
				}
				finally
				{
					entry.Value.Close();
				}
			}
			filter.Append("All Files (*.*)|*.*");
			return filter.ToString();
		}
		#endregion

		#region Saving
		public string DefaultFileDirectory
		{
			get { return defaultFileDirectory; }
			set { defaultFileDirectory = value; }
		}

		/// <summary>
		/// A rooted path is a file; other monikers name virtual documents.
		/// </summary>
		public bool IsFileDocument(string moniker)
		{
			if (string.IsNullOrEmpty(moniker) || moniker.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return false;
			return Path.IsPathRooted(moniker);
		}

		/// <summary>
		/// Writes a document that supports IPersistFileFormat; a new document, SaveAs or a virtual
		/// moniker asks for the file name. Returns false when the user cancels.
		/// </summary>
		public bool SaveDocument(IDocument document, SaveOptions saveOptions, string newMoniker)
		{
			IPersistFileFormat persist = document as IPersistFileFormat;
			if (persist == null)
				return true;
			if ((saveOptions & SaveOptions.PromptToSave) != 0 && !ServiceManager.Messages.AskQuestion(null, ShellSR.DocumentModification))
				return true;
			string oldMoniker = document.Moniker;
			string fileName = newMoniker;
			int formatIndex = 0;
			if (fileName == null && ((saveOptions & SaveOptions.SaveAs) != 0 || document.IsNew || !IsFileDocument(oldMoniker)))
			{
				fileName = AskFileName(document, persist, out formatIndex);
				if (fileName == null)
					return false;
			}
			// The program's own write is no outside change (nor is a late notice of it, by the write
			// time kept); a new name is watched instead of the old.
			string target = fileName ?? oldMoniker;
			if (FileChange != null)
				FileChange.IgnoreFile(target, true);
			try
			{
				persist.Save(target, formatIndex, false);
				writeTimes[document] = File.GetLastWriteTimeUtc(target);
			}
			finally
			{
				if (FileChange != null)
					FileChange.IgnoreFile(target, false);
			}
			if (document.Moniker != oldMoniker && documents.Contains(document) && FileChange != null)
			{
				if (IsFileDocument(oldMoniker))
					FileChange.RemoveFile(oldMoniker);
				FileChange.AddFile(document.Moniker);
			}
			SetRecentFile(document.Moniker, true);
			OnDocumentSaved(document, oldMoniker);
			return true;
		}

		private string AskFileName(IDocument document, IPersistFileFormat persist, out int formatIndex)
		{
			ArrayList formats = new ArrayList();
			formatIndex = 0;
			persist.GetFormatList(formats, ref formatIndex);
			using (CustomFileDialog dialog = new CustomFileDialog())
			{
				dialog.FileDialogType = FileDialogType.SaveDialog;
				dialog.Filter = formats.Count > 0 ? string.Join("|", (string[])formats.ToArray(typeof(string))) : "All Files (*.*)|*.*";
				dialog.FilterIndex = formatIndex + 1;
				dialog.InitialDirectory = defaultFileDirectory;
				dialog.FileName = document.Name;
				if (dialog.ShowDialog(ServiceManager.MainWindow) != DialogResult.OK)
					return null;
				formatIndex = dialog.FilterIndex - 1;
				defaultFileDirectory = Path.GetDirectoryName(dialog.FileName);
				return dialog.FileName;
			}
		}

		protected virtual void OnDocumentSaved(IDocument document, string oldMoniker)
		{
			if (DocumentSaved != null)
				DocumentSaved(document, oldMoniker);
		}

		/// <summary>
		/// Saves the items that need it (modified or new). With prompt the user is asked first in
		/// the save prompt, which lists them (a project's documents indented): Yes saves those left
		/// selected, No none, Cancel returns false. With close the documents are closed afterwards.
		/// </summary>
		public bool SaveItems(ArrayList itemInfos, SaveOptions saveOptions, bool prompt, bool close)
		{
			List<ItemSaveInfo> toSave = new List<ItemSaveInfo>();
			foreach (ItemSaveInfo info in itemInfos)
				if (NeedsSaving(info.Item) || (info.SaveOptions & SaveOptions.SaveAs) != 0)
					toSave.Add(info);
			if (prompt && toSave.Count > 0)
				using (SavePromptForm form = new SavePromptForm())
				{
					foreach (ItemSaveInfo info in toSave)
						form.AddItem(ItemName(info.Item), info.Item is IDocument && ((IDocument)info.Item).Hierarchy != null, true);
					DialogResult answer = form.ShowDialog(ServiceManager.MainWindow);
					if (answer == DialogResult.Cancel)
						return false;
					List<string> chosen = new List<string>();
					if (answer == DialogResult.Yes)
						foreach (SaveItem item in form.GetSelectedItems())
							chosen.Add((string)item.Item);
					toSave.RemoveAll(delegate(ItemSaveInfo info) { return !chosen.Contains(ItemName(info.Item)); });
				}
			foreach (ItemSaveInfo info in toSave)
			{
				IDocument document = info.Item as IDocument;
				if (document != null)
				{
					if (!SaveDocument(document, info.SaveOptions & ~SaveOptions.PromptToSave, info.NewMoniker))
						return false;
				}
				else if (info.Item is IPersistFileFormat)
					((IPersistFileFormat)info.Item).Save(info.NewMoniker ?? ItemName(info.Item), 0, false);
			}
			if (close)
				foreach (ItemSaveInfo info in itemInfos)
				{
					IDocument document = info.Item as IDocument;
					if (document == null)
						continue;
					RemoveDocument(document);
					IDisposable disposable = document as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
			return true;
		}

		private static bool NeedsSaving(object item)
		{
			IDocument document = item as IDocument;
			if (document != null)
				return document.Modified || document.IsNew;
			IProject project = item as IProject;
			return project != null && (project.Modified || project.IsNew);
		}

		private static string ItemName(object item)
		{
			IDocument document = item as IDocument;
			if (document != null)
				return document.IsNew ? document.Name : document.Moniker;
			IProject project = item as IProject;
			return project != null ? project.Name : Convert.ToString(item, CultureInfo.CurrentCulture);
		}
		#endregion

		public virtual void Unload()
		{
			documents.Clear();
		}
	}
	#endregion

	#region DocumentService
	/// <summary>
	/// The Studio shell's document service.
	/// </summary>
	public class DocumentService : AbstractDocumentService
	{
	}
	#endregion
}
