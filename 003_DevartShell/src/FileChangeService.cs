using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	/// <summary>
	/// Represents the service to watch a file events.
	/// </summary>
	public class FileChangeService : IFileChangeService
	{
		#region Fields
		private bool includeSubdirectories;
		private ISynchronizeInvokeEx syncInvoke;
		private bool enableRaisingEvents = true;
		/// <summary>
		/// Watch for changes to name, last write time and creation time.
		/// </summary>
		private NotifyFilters notifyFilter = NotifyFilters.FileName
			| NotifyFilters.LastWrite | NotifyFilters.CreationTime;
		private string path = String.Empty;
		/// <summary>
		/// One FileSystemWatcher per watched file, keyed by FileInfo. Keys compare by reference, so
		/// lookups scan them with EqualsFileInfo, which ignores case.
		/// </summary>
		private Hashtable watchers = new Hashtable();
		/// <summary>
		/// Events stored while raising is disabled, keyed by full path. Keys sort, so they fire in
		/// path order.
		/// </summary>
		private SortedList changes = new SortedList();
		private ArrayList fileEventsToFire = new ArrayList();
		#endregion

		#region Ctor

		/// <summary>
		/// Creates an instance of the class.
		/// </summary>
		/// <param name="syncInvoke">The ISynchronizeInvokeEx object.</param>
		public FileChangeService(ISynchronizeInvokeEx syncInvoke)
		{
			this.syncInvoke = syncInvoke;
		}
		#endregion

		#region Properties
		#region EnableRaisingEvents
		/// <summary>
		/// Gets or sets a value that indicates whether the events are enabled.
		/// </summary>
		/// <value>The can raise events value.</value>
		/// <returns>true if the component is enabled to raise events; otherwise,
		/// false. The default value is true.</returns>
		public bool EnableRaisingEvents
		{
			get { return enableRaisingEvents; }
			set
			{
				// Setting the same value does nothing. Enabling flushes the stored events.
				if (value == enableRaisingEvents)
					return;
				SetEnableRaisingEvents(value);
			}
		}
		#endregion
		#endregion

		#region Methods

		#region AddFile
		/// <summary>
		/// Add the file to notification.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		public void AddFile(string fileName)
		{
			// A null or empty name is ignored.
			if (fileName == null || fileName.Equals(String.Empty))
				return;

			lock (watchers.SyncRoot)
			{
				// The name keeps its case: lowercasing it breaks watching on case-sensitive file systems.
				FileInfo fileInfo = GetFileInfoInstance(fileName);

				foreach (FileInfo info in watchers.Keys)
					if (EqualsFileInfo(fileInfo, info))
						return;

				FileSystemWatcher watcher = GetWatcherInstance(
					fileInfo.DirectoryName, fileInfo.Name);

				// A null watcher means the directory or filter was rejected. The file is then
				// silently left untracked.
				if (watcher != null)
					watchers.Add(fileInfo, watcher);
			}
		}
		#endregion

		#region RemoveFile
		/// <summary>
		/// Removes the file from the notification.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		public void RemoveFile(string fileName)
		{
			if (fileName == null || fileName.Equals(String.Empty))
				return;

			lock (watchers.SyncRoot)
			{
				try
				{
					FileInfo fileInfo = GetFileInfoInstance(fileName);

					bool searched = true;
					// The search restarts after each removal because a Hashtable cannot be changed
					// while its keys are enumerated. The loop ends when no matching key is left.
					while (searched)
					{
						FileInfo existingInfo = null;

						searched = false;
						foreach (FileInfo info in watchers.Keys)
						{
							if (EqualsFileInfo(fileInfo, info))
							{
								existingInfo = info;
								searched = true;
								break;
							}
						}

						if (existingInfo != null)
						{
							FileSystemWatcher watchher = (FileSystemWatcher)watchers[existingInfo];
							// Events are switched off before disposal so no handler runs on a
							// watcher that is being torn down.
							watchher.EnableRaisingEvents = false;
							watchher.Dispose();
							watchers.Remove(existingInfo);
						}
					}
				}
				catch (InvalidCastException)
				{
				}
			}
		}
		#endregion

		#region IgnoreFile
		/// <summary>
		/// Ignores events to increase performance.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <param name="ignore">The ignore events.</param>
		public void IgnoreFile(string fileName, bool ignore)
		{
			if (fileName == null || fileName.Equals(String.Empty))
				return;
			try
			{
				FileInfo fileInfo = GetFileInfoInstance(fileName);
				// Only the watcher's own raising is toggled. Changes made while a file is ignored
				// are neither raised nor stored.
				foreach (FileInfo info in watchers.Keys)
					if (EqualsFileInfo(fileInfo, info))
					{
						FileSystemWatcher watchher = (FileSystemWatcher)watchers[info];
						if (watchher != null)
							watchher.EnableRaisingEvents = !ignore;
					}
			}
			catch (InvalidCastException)
			{
			}
		}
		#endregion

		#region GetWatcherInstance

		/// <summary>
		/// Gets the new FileWatcher object.
		/// </summary>
		/// <param name="path">The path to file.</param>
		/// <param name="filter">The file name.</param>
		private FileSystemWatcher GetWatcherInstance(string path, string filter)
		{
			FileSystemWatcher fileSysWatcher = null;
			try
			{
				fileSysWatcher = new FileSystemWatcher(path, filter);
				// Handlers are marshalled to the syncInvoke thread.
				fileSysWatcher.SynchronizingObject = syncInvoke;
				fileSysWatcher.EnableRaisingEvents = true;
				fileSysWatcher.Filter = filter;
				fileSysWatcher.Path = path;
				fileSysWatcher.NotifyFilter = notifyFilter;
				fileSysWatcher.IncludeSubdirectories = includeSubdirectories;
				fileSysWatcher.Changed += new FileSystemEventHandler(OnFileChanged);
				fileSysWatcher.Deleted += new FileSystemEventHandler(OnFileDeleted);
				fileSysWatcher.Renamed += new RenamedEventHandler(OnFileRenamed);
			}
			catch (ArgumentNullException)
			{
			}
			catch (ArgumentException)
			{
			}
			return fileSysWatcher;
		}
		#endregion

		#region SetEnableRaisingEvents
		/// <summary>
		/// Sets the RaisingEvents in true or false.
		/// </summary>
		/// <param name="enableRaisingEvents">The events are enabled.</param>
		private void SetEnableRaisingEvents(bool enableRaisingEvents)
		{
			lock (watchers.SyncRoot)
			{
				// The flag is set before flushing, so events that arrive during the flush fire
				// directly.
				this.enableRaisingEvents = enableRaisingEvents;

				if (enableRaisingEvents)
					FireStoredEvents();
			}
		}
		#endregion

		#region GetFileInfoInstance

		/// <summary>
		/// Gets FileInfo object.
		/// </summary>
		/// <param name="fileName">The path to file.</param>
		private FileInfo GetFileInfoInstance(string fileName)
		{
			// Path and access failures are rewrapped as MessageException. Access errors include
			// the file name in the message.
			try
			{
				return new FileInfo(fileName);
			}
			catch (ArgumentNullException argNEx)
			{
				throw new MessageException(
					ErrorsRes.InvalidFileName, argNEx);
			}
			catch (ArgumentException argEx)
			{
				throw new MessageException(
					ErrorsRes.InvalidFileName, argEx);
			}
			catch (PathTooLongException pathEx)
			{
				throw new MessageException(
					ErrorsRes.InvalidFileName, pathEx);
			}
			catch (NotSupportedException notEx)
			{
				throw new MessageException(
					ErrorsRes.InvalidFileName, notEx);
			}
			catch (UnauthorizedAccessException unauEx)
			{
				throw new MessageException(String.Format(
					CultureInfo.CurrentCulture, ErrorsRes.AccessDenied, fileName),
					unauEx);
			}
			catch (System.Security.SecurityException secEx)
			{
				throw new MessageException(String.Format(
					CultureInfo.CurrentCulture, ErrorsRes.AccessDenied, fileName),
					secEx);
			}
		}
		#endregion

		#region EqualsFileInfo
		/// <summary>
		/// Compares the two FileInfo objects for matching.
		/// </summary>
		/// <param name="file1">The FileInfo object.</param>
		/// <param name="file2">The second FileInfo object.</param>
		private bool EqualsFileInfo(FileInfo file1, FileInfo file2)
		{
			if (file1 == null || file2 == null)
				return false;
			// Full paths compare without regard to case. A null is never equal to anything.
			return String.Compare(file1.FullName, file2.FullName, true) == 0;
		}
		#endregion

		#region FireStoredEvents

		/// <summary>
		/// Fires all stored events.
		/// </summary>
		private void FireStoredEvents()
		{
			lock (changes.SyncRoot)
			{
				try
				{
					for (int i = 0; i < changes.Count; i++)
					{
						FileEvent fileEvt = (FileEvent)changes.GetByIndex(i);
						if (fileEvt != null)
							FireEvent(fileEvt.Method, new object[] { this, fileEvt.FileEventArgs });
					}

					// Cleared only after every stored event has been dispatched.
					changes.Clear();
				}
				catch (InvalidCastException)
				{
				}
				catch (NullReferenceException)
				{
				}
			}
		}
		#endregion

		#region StoreEvent

		/// <summary>
		/// Stores an event to be fired later.
		/// </summary>
		/// <param name="watcher">The FileWatcher object.</param>
		/// <param name="method">The Delegate object.</param>
		/// <param name="fileEventArgs">The EventArgs object.</param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private void StoreEvent(object watcher, System.Delegate method,
		   EventArgs fileEventArgs)
		{
			if (watcher == null)
				return;
			string keyStr = String.Empty;
			if (fileEventArgs is FileSystemEventArgs)
				keyStr = ((FileSystemEventArgs)fileEventArgs).FullPath;
			else if (fileEventArgs is RenamedEventArgs)
				keyStr = ((RenamedEventArgs)fileEventArgs).FullPath;
			if (keyStr.Equals(String.Empty))
				return;
			lock (changes.SyncRoot)
			{
				try
				{
					// RenamedEventArgs derives from FileSystemEventArgs, so every stored event
					// replaces any earlier one for the same path. Example: a change and then a
					// delete of the same file while raising is disabled leave only the delete to
					// fire.
					if (fileEventArgs is FileSystemEventArgs)
						changes.Remove(keyStr);
					changes.Add(keyStr, new FileEvent(watcher, method, fileEventArgs));
				}
				catch (ArgumentNullException)
				{
				}
				catch (NotSupportedException)
				{
				}
				catch (ArgumentException)
				{
				}
			}
		}
		#endregion

		#region FireEvent

		/// <summary>
		/// Fires the event onto the event queue.
		/// </summary>
		/// <param name="dlg">A list of Delegates.</param>
		/// <param name="pList">A list of parameters.</param>
		private void FireEvent(System.Delegate dlg, params object[] pList)
		{
			FileSystemEventArgs fsea = pList[1] as FileSystemEventArgs;

			#region Search In fileEventsToFire

			lock (fileEventsToFire.SyncRoot)
			{
				// A path stays in fileEventsToFire only while BeginInvoke queues its handler.
				// Another event for the same path arriving in that window is dropped.
				foreach (object obj in fileEventsToFire)
				{
					FileSystemEventArgs existsFsea = (FileSystemEventArgs)obj;
					if (existsFsea.FullPath.Equals(fsea.FullPath))
						return;
				}
			}
			#endregion

			lock (fileEventsToFire.SyncRoot)
				fileEventsToFire.Add(fsea);

			// Dispatched only if a handler is attached and the sync object is not disposed.
			if (dlg != null && syncInvoke != null && !syncInvoke.IsDisposed)
				syncInvoke.BeginInvoke(dlg, pList);

			lock (fileEventsToFire.SyncRoot)
				fileEventsToFire.Remove(fsea);
		}
		#endregion

		#region Events

		#region OnFileChange

		/// <summary>
		/// Defines the OnFileChanged.
		/// </summary>
		/// <param name="sender">The FileSystemWatcher object.</param>
		/// <param name="e">The System.EventArgs object.</param>
		private void OnFileChanged(object sender, System.IO.FileSystemEventArgs e)
		{
			// While raising is disabled, events are stored and fired later instead of being fired
			// now.
			if (enableRaisingEvents)
				FireEvent(FileChanged, sender, e);
			else
				StoreEvent(sender, FileChanged, e);
		}
		#endregion

		#region OnFileDeleted

		/// <summary>
		/// Defines the OnFileDeleted.
		/// </summary>
		/// <param name="sender">The FileSystemWatcher object.</param>
		/// <param name="e">The FileSystemEventArgs object.</param>
		private void OnFileDeleted(object sender, System.IO.FileSystemEventArgs e)
		{
			if (enableRaisingEvents)
				FireEvent(FileDeleted, sender, e);
			else
				StoreEvent(sender, FileDeleted, e);
		}
		#endregion

		#region OnFileRenamed

		/// <summary>
		/// Defines the OnFileRenamed.
		/// </summary>
		/// <param name="sender">The FileSystemWatcher object.</param>
		/// <param name="e">The RenamedEventArgs object.</param>
		private void OnFileRenamed(object sender, System.IO.RenamedEventArgs e)
		{
			if (enableRaisingEvents)
				FireEvent(FileRenamed, sender, e);
			else
				StoreEvent(sender, FileRenamed, e);
		}
		#endregion

		#region FileChanged
		/// <summary>
		/// Occurs when a file is changed.
		/// </summary>
		public event FileSystemEventHandler FileChanged;
		#endregion

		#region FileDeleted
		/// <summary>
		/// Occurs when a file is deleted.
		/// </summary>
		public event FileSystemEventHandler FileDeleted;
		#endregion

		#region FileRenamed
		/// <summary>
		/// Occurs when a file is renamed.
		/// </summary>
		public event RenamedEventHandler FileRenamed;
		#endregion
		#endregion

		#endregion
	}
}
