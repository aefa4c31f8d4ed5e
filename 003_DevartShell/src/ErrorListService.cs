using System;
using System.Collections;
using System.Collections.Generic;
using Devart.Shell.Utils;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Devart.Shell
{
	/// <summary>
	/// Represents an error list service public interface.
	/// </summary>
	internal partial class ErrorListService : IErrorListService, IService
	{
		#region Fields
		/// <summary>
		/// Null when no window service exists or it has no error list window; SelectError and
		/// Window must allow for that.
		/// </summary>
		private IToolWindow window;
		private ISynchronizeInvoke synchronizingObject;
		private List<IError> errorList = new List<IError>();
		#endregion

		#region Ctor
		/// <summary>
		/// Creates an instance of the class.
		/// </summary>
		public ErrorListService()
		{
			IWindowService windowService = ServiceManager.TryGetService<IWindowService>();
			if (windowService != null)
				window = windowService.FindToolWindow(ToolWindows.ErrorList);

			// Subscribes once the document service exists, so a save under a new name can move
			// errors to the new moniker.
			MiscUtils.DoWhenServiceCreated<IDocumentService>(
				delegate(IDocumentService service)
				{
					service.DocumentSaved += new DocumentSavedEventHandler(DocumentSaved);
				});
			
			// Every notification below goes through this object, so event handlers run on its
			// thread, not the caller's.
			synchronizingObject = ServiceManager.SyncInvoke;
		}
		#endregion

		#region IService interface
		#region SyncRoot

		/// <summary>
		/// Gets the synchronize object (synchronizer) for concurrent access.
		/// </summary>
		/// <value>The synchronize object (synchronizer).</value>
		public object SyncRoot
		{
			// The list's own ICollection.SyncRoot. Every lock in this class uses it, so outside
			// code that locks it sees no mutation halfway through.
			get { return (((System.Collections.ICollection)errorList).SyncRoot); }
		}
		#endregion

		#endregion

		#region IErrorListService interface
		#region Methods
		#region RequestInitialSynchronization
		/// <summary>
		/// Causes the observer to synchronize with the error list datasource.
		/// </summary>
		public void RequestInitialSynchronization()
		{
			IError[] errorArray;

			lock (SyncRoot)
			{
				// The snapshot and the queued call are made under one lock, so the window starts
				// from a consistent copy that no later add or remove overtakes.
				errorArray = errorList.ToArray();
				EnqueueCall<ErrorListEventArgs>(
					new Action<ErrorListEventArgs>(OnInitialSynchronize),
					 new ErrorListEventArgs(errorArray));
			}
		}
		#endregion

		#region Add
		/// <summary>
		/// Adds an error object to the Error List.
		/// </summary>
		/// <param name="error">An <see cref="IError"/> object to be added.</param>
		/// <exception cref="OutOfMemoryException">The error list cannot grow.</exception>
		public void Add(IError error)
		{
			lock (SyncRoot)
			{
				errorList.Add(error);
				// Queued inside the lock so the order of notifications matches the order of
				// changes to the list.
				EnqueueCall<ErrorListEventArgs>(
					new Action<ErrorListEventArgs>(OnErrorsAdded),
					new ErrorListEventArgs(new IError[1] { error }));
			}
		}
		#endregion

		#region Add
		/// <summary>
		/// Adds a list of error objects to the Error List.
		/// </summary>
		/// <param name="error">The error object to be added.</param>
		/// <exception cref="OutOfMemoryException">The error list cannot grow.</exception>
		public void Add(IList<IError> error)
		{
			lock (SyncRoot)
			{
				errorList.AddRange(error);
				EnqueueCall<ErrorListEventArgs>(
					new Action<ErrorListEventArgs>(OnErrorsAdded),
					new ErrorListEventArgs(error));
			}
		}
		#endregion

		#region Clear
		/// <summary>
		/// Removes all errors from the Error List.
		/// </summary>
		public void Clear()
		{
			IList<IError> errorArray = new List<IError>();

			lock (SyncRoot)
			{
				// Providers are told about each error before the list is emptied.
				foreach (IError error in errorList)
					NotifyProviderOfErrorRemoval(error);

				// Snapshot taken before Clear, because the handlers run later and need the removed
				// items. Clearing an empty list raises no event.
				errorArray = errorList.ToArray();
				errorList.Clear();

				if (errorArray.Count > 0)
					EnqueueCall<ErrorListEventArgs>(
						new Action<ErrorListEventArgs>(OnErrorsRemoved),
						new ErrorListEventArgs(errorArray));
			}
		}
		#endregion

		#region RemoveError
		/// <summary>
		/// Removes the specified error object from the Error List.
		/// </summary>
		/// <param name="error">The error to be removed from ErrorList service.</param>
		public void RemoveError(IError error)
		{
			List<IError> errorRemoved = new List<IError>(1);

			lock (SyncRoot)
			{
				NotifyProviderOfErrorRemoval(error);

				// Only the first occurrence is removed. The event reports the error only if it was
				// found.
				if (errorList.IndexOf(error) >= 0)
				{
					errorList.Remove(error);
					errorRemoved.Add(error);
				}

				if (errorRemoved.Count > 0)
					EnqueueCall<ErrorListEventArgs>(
						new Action<ErrorListEventArgs>(OnErrorsRemoved),
						new ErrorListEventArgs(errorRemoved));
			}
		}
		#endregion

		#region RemoveError

		/// <summary>
		/// Removes errors from the Error List by a specified provider.
		/// </summary>
		/// <param name="errorProvider">The error provider for removing errors.</param>
		public void RemoveErrors(IErrorProvider errorProvider)
		{
			if (errorProvider == null)
				throw new ArgumentNullException("errorProvider");
			// A null provider is rejected here because it would match every error that has no
			// provider.
			RemoveErrors(delegate(IError error)
			{
				return error.ErrorProvider == errorProvider;
			});
		}
		#endregion

		#region RemoveError
		/// <summary>
		/// Removes errors from the Error List with a specified moniker.
		/// </summary>
		/// <param name="moniker">A string specifies the document name of the errors.</param>
		public void RemoveErrors(string moniker)
		{
			RemoveErrors(delegate(IError error)
			{
				// A null moniker matches errors whose moniker is also null.
				return error.Moniker == moniker;
			});
		}
		#endregion

		#region RemoveError
		/// <summary>
		/// Removes errors from the Error List depending on criteria.
		/// </summary>
		/// <param name="criteria">The criteria the error object is removed depends on.</param>
		public void RemoveErrors(Predicate<IError> criteria)
		{
			// The index advances only when an item is kept, because RemoveAt shifts later items
			// down. Example: [A, B, C] with A and B matching: index stays 0 for A and then B, C is
			// kept at 0, and the loop ends at index 1 with one item left.
			int index = 0;
			IError error;
			List<IError> removedErrors = new List<IError>();

			lock (SyncRoot)
			{
				// Count takes the same lock again. Monitor locks are reentrant, so this does not
				// block.
				while (index < Count)
				{
					error = errorList[index];

					if (criteria(error))
					{
						NotifyProviderOfErrorRemoval(error);
						errorList.RemoveAt(index);
						removedErrors.Add(error);
					}
					else
						index++;
				}

				if (removedErrors.Count > 0)
					EnqueueCall<ErrorListEventArgs>(
						new Action<ErrorListEventArgs>(OnErrorsRemoved),
						new ErrorListEventArgs(removedErrors));
			}
		}
		#endregion

		#region SortErrors
		/// <summary>
		/// Sorts the entire list of error objects based on criteria.
		/// </summary>
		/// <param name="comparison">A method used to compare Error objects.</param>
		public void SortErrors(Comparison<IError> comparison)
		{
			if (errorList.Count == 0)
				return;

			IList<IError> errorArray;

			lock (((System.Collections.ICollection)errorList).SyncRoot)
			{
				// The window is refreshed by removing every entry and then re-adding them all in
				// the new order, from one shared snapshot.
				errorList.Sort(comparison);
				errorArray = errorList.ToArray();
				EnqueueCall<ErrorListEventArgs>(
					new Action<ErrorListEventArgs>(OnErrorsRemoved),
					new ErrorListEventArgs(errorArray));

				EnqueueCall<ErrorListEventArgs>(
					new Action<ErrorListEventArgs>(OnErrorsAdded),
					new ErrorListEventArgs(errorArray));
			}
		}
		#endregion

		#region ForEach
		/// <summary>
		/// Provides the ability to iterate through the Error List
		/// with each error call the function that user specified.
		/// </summary>
		/// <param name="action">A predicate method to execute each error item.</param>
		public void ForEach(Predicate<IError> action)
		{
			if (errorList.Count == 0)
				return;

			List<IError> errorsChanged = new List<IError>();
			lock (SyncRoot)
			{
				// The action may change the error. Returning true marks it as changed, and all
				// changed errors are reported in one ErrorsChanged batch.
				foreach (IError error in errorList)
					if (action(error))
						errorsChanged.Add(error);

				if (errorsChanged.Count > 0)
					EnqueueCall<ErrorListEventArgs>(
						new Action<ErrorListEventArgs>(OnErrorsChanged),
						new ErrorListEventArgs(errorsChanged));
			}
		}
		#endregion

		#region NavigateToError
		/// <summary>
		/// Navigates to the document location specified by the error.
		/// </summary>
		/// <param name="error">An error object indicating the navigation location.</param>
		public void NavigateToError(IError error)
		{
			// Runs on the synchronizing thread because navigation may open an editor.
			EnqueueCall<IError>(new Action<IError>(NavigateToErrorInternal), error);
		}
		#endregion

		#region SelectError
		/// <summary>
		/// Selects the specified error in the list and display an error description.
		/// </summary>
		/// <param name="error">An error object to be selected.</param>
		public void SelectError(IError error)
		{
			// Selection is dropped when there is no error list window or it hosts no control.
			if (window == null || window.HostedControl == null)
				return;
			EnqueueCall<ErrorListEventArgs>(
				new Action<ErrorListEventArgs>(OnErrorsSelected),
				new ErrorListEventArgs(new IError[] { error }));
		}
		#endregion
		#endregion

		#region Propeties
		#region Item

		/// <summary>
		/// The index into the error list.
		/// </summary>
		/// <param name="index">Specifies the list index for retrieving an error.</param>
		public IError this[int index]
		{
			get { lock (SyncRoot) { return errorList[index]; } }
		}
		#endregion
		#region Count

		/// <summary>
		/// Gets the number of the errors in the list.
		/// </summary>
		/// <value>The number of the errors in the list.</value>
		public int Count
		{
			get { lock (SyncRoot) { return errorList.Count; } }
		}
		#endregion
		#region Window

		/// <summary>
		/// Gets the window that hosts user control.
		/// </summary>
		/// <value>The window object.</value>
		public IWindow Window
		{
			get { return window; }
		}
		#endregion
		#endregion
		#endregion

		#region Unload
		/// <summary>
		/// Unloads service.
		/// </summary>
		public void Unload()
		{
			lock (SyncRoot)
			{
				errorList.Clear();
				errorList = null;
				// After this, errorList is null and any other member throws. This must be the last
				// call on the service.
				window = null;
			}
		}
		#endregion
		#region NavigateToErrorInternal
		/// <summary>
		/// Navigates to the document location specified by the error.
		/// </summary>
		/// <param name="error">An error object indicating the navigation location.</param>
		private void NavigateToErrorInternal(IError error)
		{
			IErrorProvider errorProvider = error.ErrorProvider;
			bool navigationTried = false;

			// If the error has no error provider, attempt locating one by
			// opening an editor for the moniker specified.
			if (errorProvider == null && !string.IsNullOrEmpty(error.Moniker))
			{
				IDocumentWindow window = ServiceManager.UIShell.OpenEditor(
					error.Moniker, "Text", error.EditorFactoryId, null, null, null);
				if (window != null)
				{
					navigationTried = true;
					// The opened document may not be an error provider. errorProvider then stays
					// null.
					errorProvider = window.Document as IErrorProvider;

					lock (SyncRoot)
					{
						// Every error with the same moniker gets the provider, so later navigation
						// to them goes straight to it without opening the editor again.
						for (int i = 0; i < errorList.Count; i++)
						{
							IError item = errorList[i];
							if (item.Moniker == error.Moniker)
								item.ErrorProvider = errorProvider;
						}
					}
				}
			}

			// The failure message is shown only when an editor was opened but gave no provider and
			// the error has a non-empty span.
			if (errorProvider != null)
				errorProvider.NavigateToError(error);
			else if (navigationTried && !error.Span.IsEmpty)
				ServiceManager.Messages.ShowError(null, ShellSR.ErrorNavigationFailed);
		}
		#endregion
		#region Events
		#region ErrorsAdded

		/// <summary>
		/// Occurs when the shell adds an error to the error list.
		/// </summary>
		public event EventHandler<ErrorListEventArgs> ErrorsAdded;
		#endregion
		#region InitialSynchronize

		/// <summary>
		/// Occurs when the error list window is being synchronized with the underlying
		/// error list.
		/// </summary>
		public event EventHandler<ErrorListEventArgs> InitialSynchronize;
		#endregion
		#region ErrorsChanged

		/// <summary>
		/// Occurs when the shell changes the error entries in the error list.
		/// </summary>
		public event EventHandler<ErrorListEventArgs> ErrorsChanged;
		#endregion
		#region ErrorsRemoved

		/// <summary>
		/// Occurs when the shell removes an error from the error list.
		/// </summary>
		public event EventHandler<ErrorListEventArgs> ErrorsRemoved;
		#endregion
		#region ErrorsSelected

		/// <summary>
		/// Occurs when an error object is selected.
		/// </summary>
		internal event EventHandler<ErrorListEventArgs> ErrorsSelected;
		#endregion

		#region Private methods

		#region OnInitialSynchronize
		/// <summary>
		/// Raises the <see cref="InitialSynchronize"/> event.
		/// </summary>
		/// <param name="e"><see cref="ErrorListEventArgs"/> instance containing
		/// event data.</param>
		private void OnInitialSynchronize(ErrorListEventArgs e)
		{
			if (InitialSynchronize != null)
				InitialSynchronize(this, e);
		}
		#endregion

		#region OnErrorsAdded
		/// <summary>
		/// Raises the <see cref="ErrorsAdded"/> event.
		/// </summary>
		/// <param name="e"><see cref="ErrorListEventArgs"/> instance containing
		/// event data.</param>
		private void OnErrorsAdded(ErrorListEventArgs e)
		{
			if (ErrorsAdded != null)
				ErrorsAdded(this, e);
		}
		#endregion

		#region OnErrorsChanged
		/// <summary>
		/// Raises the <see cref="ErrorsChanged"/> event.
		/// </summary>
		/// <param name="e"><see cref="ErrorListEventArgs"/> instance containing
		/// event data.</param>
		private void OnErrorsChanged(ErrorListEventArgs e)
		{
			if (ErrorsChanged != null)
				ErrorsChanged(this, e);
		}
		#endregion

		#region OnErrorsRemoved
		/// <summary>
		/// Raises the <see cref="ErrorsRemoved"/> event.
		/// </summary>
		/// <param name="e"><see cref="ErrorListEventArgs"/> instance containing
		/// event data.</param>
		private void OnErrorsRemoved(ErrorListEventArgs e)
		{
			if (ErrorsRemoved != null)
				ErrorsRemoved(this, e);
		}
		#endregion

		#region OnErrorsSelected
		/// <summary>
		/// Raises the <see cref="ErrorsSelected"/> event.
		/// </summary>
		/// <param name="e"><see cref="ErrorListEventArgs"/> instance containing
		/// event data.</param>
		private void OnErrorsSelected(ErrorListEventArgs e)
		{
			if (ErrorsSelected != null)
				ErrorsSelected(this, e);
		}
		#endregion

		#endregion

		#region DocumentSaved

		/// <summary>
		/// A callback method that is invoked when a document is saved.
		/// </summary>
		/// <param name="document">A document object.</param>
		/// <param name="oldMoniker">The document old moniker.</param>
		private void DocumentSaved(IDocument document, string oldMoniker)
		{
			// Only a save under a new name affects errors. Saving under the same moniker changes
			// nothing.
			if (document.Moniker != oldMoniker)
			{
				List<IError> changedErrorList = new List<IError>();
				lock (SyncRoot)
				{
					IError error;
					for (int i = 0; i < Count; i++)
					{
						error = errorList[i];
						if (error.Moniker == oldMoniker)
						{
							error.Moniker = document.Moniker;
							// Location is rewritten only when it held the old moniker exactly.
							if (error.Location == oldMoniker)
								error.Location = document.Moniker;
							changedErrorList.Add(error);
						}
					}
					if (changedErrorList.Count > 0)
						EnqueueCall<ErrorListEventArgs>(
							new Action<ErrorListEventArgs>(OnErrorsChanged),
							new ErrorListEventArgs(changedErrorList));
				}
			}
		}
		#endregion

		/// <summary>
		/// BeginInvoke returns at once, so the method runs later on the synchronizing thread, after
		/// the caller's lock has been released. The parameter is captured now, in an ActionCaller,
		/// and passed as the single element of the argument array.
		/// </summary>
		private void EnqueueCall<T>(Action<T> method, T parameter) where T : class
		{
			ActionCaller<T> caller = new ActionCaller<T>(method, parameter);
			Action<ActionCaller<T>> methodCaller = delegate(ActionCaller<T> delegateCaller)
			{
				delegateCaller.Call();
			};
			synchronizingObject.BeginInvoke(methodCaller, new object[] { caller });
		}

		#endregion
	}
}
