using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Devart.Shell;
using Devart.Shell.Utils;
using Devart.Common;
using System.Text.RegularExpressions;
using Devart.Shell.Interfaces;
using System.Globalization;

namespace Devart.Shell
{
	/// <summary>

	/// Helper class providing main methods to work with the "Find" and "Replace" commands.

	/// </summary>

    public class FindReplaceHelper
    {
        #region Static variables

        static IToolWindow findReplaceWnd;
        static FindReplaceControl findAndReplace;
        static IToolWindow findResultsWnd;
        static FindResultsControl findResultsControl;

        static ITextSearchProvider provider;
        static ISearchable searchTarget;

        static bool lastResult;
        static int occurrences;
        static bool incremental;
        static bool showingNextTarget;
        static bool inSearchProcess;

        static bool disableProcessResult;
        #endregion

		#region Initialization

		/// <summary>
		/// Runs once, on first use of the class. It finds both tool windows, hooks Find Next and
		/// Find Previous when the shell accepts commands, and rebinds results whenever the active
		/// view changes.
		/// </summary>
		static FindReplaceHelper()
        {
            FindReplaceWindow = ServiceManager.Windows.FindToolWindow(ToolWindows.FindReplace);
            findResultsWnd = ServiceManager.Windows.FindToolWindow(ToolWindows.FindResults);

			ICommandTarget commandTarget = ServiceManager.Shell as ICommandTarget;
			if (commandTarget != null)
			{
				commandTarget.RegisterCommandHandlers(
					"FindNext", 
					"Standard", 
					new CommandHandler(FindNext_Invoke), 
					new CommandHandler(FindNextOrPrevious_Update));

				commandTarget.RegisterCommandHandlers(
					"FindPrevious", 
					"Standard", 
					new CommandHandler(FindPrevious_Invoke), 
					new CommandHandler(FindNextOrPrevious_Update));
			}

			ServiceManager.Windows.WindowActiveViewChanged += new DocumentWindowEventHandler(
				Windows_WindowActiveViewChanged);
		}

		private static void FindNext_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			PerformFind();
			status = CommandStatus.Default;
		}

		private static void FindNextOrPrevious_Update(ICommand command, ref CommandStatus status, object instance)
		{
			// Always enabled, even with no target. The invoke handlers cope with a null target.
			command.Enabled = true;
		}

		private static void FindPrevious_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			if (searchTarget != null)
			{
				// Reverse is set on the target only for this one call and cleared afterwards.
				searchTarget.Options |= TextSearchOptions.Reverse;
				PerformFind();
				searchTarget.Options &= ~TextSearchOptions.Reverse;
			}
			status = CommandStatus.Default;
		}

		private static void Windows_WindowActiveViewChanged(IDocumentWindow window, IDocumentView view, IDocumentView oldView)
		{
			// Only views whose control is a search provider rebind the results window. Other views
			// leave the previous binding in place.
			ITextSearchProvider textSearchProvider = view.Control as ITextSearchProvider;
			if (textSearchProvider != null)
				BindResults(textSearchProvider.SearchTarget as ISearchable);
		}

        private FindReplaceHelper()
        {
        }

		/// <summary>

		/// Registers search commands.

		/// </summary>

		/// <param name="commandTarget">Specifies <see cref="ICommandTarget"/> object.</param>

		public static void RegisterSearch(ICommandTarget commandTarget)
		{
			commandTarget.RegisterCommandHandlers(
				"FindNextSelected",
				"Standard",
				new CommandHandler(FindNextSelected_Invoke),
				new CommandHandler(FindNextOrPrevious_Update));

			commandTarget.RegisterCommandHandlers(
				"FindPreviousSelected",
				"Standard",
				new CommandHandler(FindPreviousSelected_Invoke),
				new CommandHandler(FindNextOrPrevious_Update));
		}

		#endregion
		#region Public methods and properties
		/// <summary>

		/// Gets or sets the Find Replace tool window.

		/// </summary>

		internal static IToolWindow FindReplaceWindow
        {
            get { return findReplaceWnd; }
            set { findReplaceWnd = value; }
        }
        /// <summary>

        /// Gets the control hosted in the Find Replace tool window.

        /// </summary>

        internal static FindReplaceControl FindReplaceControl
        {
            get
            {
                // The control is cached after the first successful cast. A null result is tried
                // again on the next get.
                if (findAndReplace == null && findReplaceWnd != null)
                {
                    findAndReplace = findReplaceWnd.HostedControl as FindReplaceControl;
                }

                return findAndReplace;
            }
        }

        /// <summary>

        /// Gets or sets the current Look In value for performing find and replace operations.

        /// </summary>

        public static LookInPlace LookIn
        {
            get
            {
                if (FindReplaceControl != null)
                    return FindReplaceControl.CurrentLookIn;
                // Without the control, searches act on the current document.
                return LookInPlace.Document;
            }
            set
            {
                if (FindReplaceControl != null)
                    FindReplaceControl.CurrentLookIn = value;
            }
        }

        /// <summary>

        /// Gets the Searchable target corresponds to find operation in Document mode.

        /// </summary>

        internal static ISearchable SearchTarget
        {
            get { return searchTarget; }
        }

        /// <summary>

        /// Gets whether target moves to next when find or replace operations are performed.

        /// </summary>

        internal static bool ShowingNextTarget
        {
            get { return showingNextTarget; }
        }

		/// <summary>

		/// Gets whether any target is asking to found items. Used when drawing find result matches.

		/// </summary>

		internal static bool InSearchProcess
		{
			get { return inSearchProcess; }
		}

        #region Search Methods

        /// <summary>

        /// Sets the search target used for find next/previous operations.

        /// </summary>

        /// <param name="target">Specifies the target for "Incremental Search" mode.</param>

        /// <param name="reverse">Specify whether the search is in the opposite direction.</param>

        /// <param name="searchFromBegin">true for search with the start target position and false with the highlighted one.</param>

        public static void StartIncrementalSearch(ISearchable target, bool reverse, bool searchFromBegin)
        {
            if (target == null)
                return;
            incremental = true;
			searchTarget = target;
            Reset();
            searchTarget.SearchIncremental(reverse, searchFromBegin);
            searchTarget.Options &= TextSearchOptions.Reverse;
            searchTarget.Options |= TextSearchOptions.LookForHighlightErrors;
		}

        /// <summary>

        /// Sets the search target for find operations.

        /// </summary>

        /// <param name="provider">Specifies the current search target through <see cref="ITextSearchProvider"/>.</param>

        internal static void UpdateTarget(ITextSearchProvider provider)
        {
            // Cleared first, so a null provider, or one whose target is not ISearchable, leaves no
            // earlier target behind.
            searchTarget = null;
            FindReplaceHelper.provider = provider;
            if (provider != null)
                searchTarget = provider.SearchTarget as ISearchable;
        }

        /// <summary>

        /// Shows the find and replace dialog and start a search operation with the current contents as a start text.

        /// </summary>

		/// <param name="searchMode">The search mode.</param>

		public static void StartSearch(SearchMode searchMode)
		{
			FindReplaceControl.InitSearch(searchMode);
            // With no target the box is emptied instead of keeping earlier text.
            FindReplaceControl.FindWhat = searchTarget != null ? searchTarget.CurrentText : string.Empty;
            findReplaceWnd.Activate();
        }

        /// <summary>

        /// Shows the results of a search operation in the results grid.

        /// </summary>

        /// <param name="results">Specifies the results collection to show.</param>

		/// <param name="find">True if showing results of a find operation, otherwise false.</param>

		public static void ShowResults(SearchResults results, bool find)
		{
			ShowResults(results, FormatSearchOptions(find), find);
		}

        /// <summary>

        /// Shows the results of a search operation in the results grid.

        /// </summary>

        /// <param name="results">Specifies the results collection to show.</param>

        /// <param name="message">Specifies the message to display above results.</param>

        public static void ShowResults(SearchResults results, string message, bool activate)
        {
            // The results control is resolved on the first show. Until then BindResults does
            // nothing.
            if (findResultsControl == null)
            	findResultsControl = findResultsWnd.HostedControl as FindResultsControl;
            findResultsControl.SetResults(results, message);
            if (activate)
            	findResultsWnd.Activate();
        }

        /// <summary>

        /// Binds the results shown in the Find Results window.

        /// </summary>

        /// <param name="target">Specifies the target for which the results must be shown. </param>

		internal static void BindResults(ISearchable target)
		{
			if (findResultsControl != null)
				findResultsControl.BindResults(target);
		}
		#endregion

		#region Private Methods

		/// <summary>

		/// Makes the necessary operations after a find or replace operation.

		/// </summary>

		/// <param name="result">Specifies the result of the operation.</param>

		private static void ProcessSearchResult(bool result)
        {
            ProcessSearchResult(result, false);
        }

		/// <summary>

		/// Makes the necessary operations after a find or replace operation.

		/// </summary>

		/// <param name="result">Specifies the result of the operation.</param>

		/// <param name="silent">Specifies whether displays a result message.</param>

		private static void ProcessSearchResult(bool result, bool silent)
        {
            // Set while MarkAll or ReplaceAll works on one target. Result handling, lastResult
            // included, is skipped completely meanwhile.
            if (disableProcessResult)
                return;

            // After a miss, PerformFind continues this target with FindNext instead of starting
            // over with Find.
            if (searchTarget != null && !result)
                searchTarget.FirstSearch = false;

            // Incremental search always stays within the one document, whatever Look In says.
            switch (incremental ? LookInPlace.Document : LookIn)
            {
                case LookInPlace.OpenDocuments:
                case LookInPlace.CurrentProject:
            	case LookInPlace.Files:
                    if (result)
                    {
                        occurrences++;
                        ShowTarget();
                    }
                    else
                    {
                        // On a miss in a multi-target Look In, the search moves on to the
                        // provider's next target and starts there with Find(true). Each such step
                        // recurses once, so a run of targets without a match nests as deep as that
                        // run is long. The early return leaves lastResult and the window position
                        // to the inner call.
                        SetNextTarget(provider.NextTarget);
                        if (searchTarget != null)
                        {
                            Find(true);
                            return;
                        }
                        if (!silent)
                            ServiceManager.Messages.ShowMessage(null, (occurrences > 0) ? StringsRes.ResultNoMoreOccurrences : StringsRes.ResultNotFound);
                        // The counter is cleared and the target goes back to the provider's
                        // starting one, so the next Find Next begins the cycle again.
                        occurrences = 0;
                        SetNextTarget(provider.SearchTarget);
                    }
                    break;
                default:
                    if (!result && !silent)
                    {
                        // lastResult true means the previous search hit, so a miss now means the
                        // document has been searched through rather than holding no match.
                        ServiceManager.Messages.ShowMessage(null, lastResult ? StringsRes.ResultFindComplete : StringsRes.ResultNotFound);
						// update ComboBox list
						findAndReplace.UpdateTargetLookInList(searchTarget);
					}
					// Show the target only if the Find Replace window is active.
					// Otherwise, the Find All operation will try to activate a document
					// in the middle of the operation.
                    else if (findReplaceWnd.Visible)
                        ShowTarget();
                    break;
            }

            // Only a visible floating window is moved off the match.
            if (result && findReplaceWnd.Visible && findReplaceWnd.IsFloating)
                MoveSearchWindow();

            lastResult = result;
        }

		/// <summary>

		/// Performs a search with the current FindWhat values.

		/// </summary>

		/// <returns></returns>

		internal static bool PerformFind()
        {
			// False when there is no target. The result never reaches ProcessSearchResult, so a
			// miss shows no message and never moves on to another document.
			bool result = false;

			try
			{
				inSearchProcess = true;

				if (searchTarget != null)

					if (FindReplaceControl.Modified)
					{
						// Changed find settings restart the target with Find using the current
						// text, options and regex. Unchanged settings continue with FindNext once
						// the first search is over.
						searchTarget.FirstSearch = true;

						result = searchTarget.Find(FindReplaceControl.FindWhat, FindReplaceControl.CurrentOptions, FindReplaceControl.Regex);
					}
					else if (searchTarget.FirstSearch)
					{
						result = searchTarget.Find(FindReplaceControl.FindWhat, FindReplaceControl.CurrentOptions, FindReplaceControl.Regex);
					}
					else
						result = searchTarget.FindNext();
			}
			finally
			{
				inSearchProcess = false;
			}

			return result;
		}


		/// <summary>

		/// Makes the modifications needed to search in the current document mode.

		/// </summary>

		private static void UpdateSearchSource()
        {
            // Files builds a new provider each time from the directories, pattern and subfolder
            // option. Other modes keep the current provider, which must already be set, and only
            // change its file filter.
            if (FindReplaceControl.CurrentLookIn == LookInPlace.Files)
            {
				provider = new FileSearchProvider(
					FindReplaceControl.SearchDirectories,
					FindReplaceControl.SearchFilePattern,
					(FindReplaceControl.CurrentOptions & TextSearchOptions.SearchSubfolders) != 0);
				searchTarget = provider.SearchTarget as ISearchable;
			}
            else
            {
                provider.SetSearchFilter(FindReplaceControl.SearchFilePattern);
                searchTarget = provider.SearchTarget as ISearchable;
            }
        }

        #endregion

        #region Local Search Methods

		/// <summary>

		/// Calls to Find or FindNext members of the target and make the necessary operations after the operation.

		/// </summary>

		/// <param name="firstSearch">Specifies whether it is the first of this kind.</param>

		/// <returns>True if the item is found, false otherwise.</returns>

		public static bool Find(bool firstSearch)
		{
			if (FindReplaceControl.Modified)
			{
				// Changed settings discard the counters and the last result and re-resolve the
				// target, so this call always starts with Find.
				Reset();
				firstSearch = true;
				// We must update the find in because it could be changed
				// For this we need to update the searchTarget to initialize the proper provider
				UpdateSearchSource();
			}
			try
			{
				inSearchProcess = true;

				// A missing target still goes through result handling, so the not-found message or
				// the move to the next target still happens.
				if (searchTarget == null)
					ProcessSearchResult(false);
				else
					ProcessSearchResult(firstSearch ?
						searchTarget.Find(FindReplaceControl.FindWhat,
							FindReplaceControl.CurrentOptions, FindReplaceControl.Regex) : 
						searchTarget.FindNext(),
						(FindReplaceControl.CurrentOptions & TextSearchOptions.NoMessages) != 0);
				return lastResult;
			}
			catch (OperationAbortedException)
			{ }
			finally
			{
				inSearchProcess = false;
			}
			return false;
		}

		/// <summary>

		/// Calls to FindAll and adds results to a SearchResults collection or shows them in the results grid.

		/// </summary>

		/// <param name="results">Specifies a SearchResults collection or null.</param>

		public static void FindAll(SearchResults results)
		{
			bool search = false;
			// Null results marks the top-level call, which gets a fresh collection, a reset and a
			// rebuilt source. A non-null collection marks a nested per-target call that only adds
			// to it.
			if (results == null)
			{
				results = new SearchResults();
				Reset();
				// We must update the find in because it could be changed
				// For this we need to update the searchTarget to initialize the proper provider
				UpdateSearchSource();
			}
			else
				search = true;

			try
			{
				LookInPlace lookIn = LookIn;

				if (!search && (
					lookIn == LookInPlace.OpenDocuments ||
					lookIn == LookInPlace.CurrentProject ||
					lookIn == LookInPlace.Files))
				{
					// Every target the provider yields is visited, and each nested call fills the
					// shared results. The loop ends when NextTarget returns null or something that
					// is not ISearchable. The starting target is restored afterwards.
					ISearchable firstTarget = searchTarget;
					do
					{
						if (searchTarget != null)
							FindAll(results);
						searchTarget = provider.NextTarget as ISearchable;
					} while (searchTarget != null);
					searchTarget = firstTarget;
				}
				else
				{
					List<ISearchResult> resultsList = new List<ISearchResult>();

					try
					{
						inSearchProcess = true;
						if (searchTarget != null && searchTarget.FindAll(FindReplaceControl.FindWhat, FindReplaceControl.CurrentOptions, FindReplaceControl.Regex, resultsList))
						{
							//we need show only one result - when The "FindAll" is clicked in the FindReplaceWindow.

							if ((FindReplaceControl.CurrentOptions & TextSearchOptions.FirstResultOnly) != 0 && resultsList.Count > 0)
							{
								ISearchResult item = resultsList[0];
								item.LocationInfo = item.MatchTextLine = string.Empty;
								resultsList.Clear();
								resultsList.Add(item);
							}
							// Entries are keyed by document moniker, so a second pass over the
							// same document replaces its entry.
							results[searchTarget.DocumentMoniker] = new SearchResultList(searchTarget.EditorFactoryId, searchTarget.DocumentView, resultsList);

							BindResults(searchTarget);
						}
					}
					finally
					{
						inSearchProcess = false;
					}
				}

				if (!search)
				{
					// update processed items count
					results.ProcessedItemsCount = provider.ItemCount;
					// A floating find window is closed before the results are shown. A docked one
					// stays open.
					if (FindReplaceWindow.IsFloating)
						FindReplaceWindow.Close();
					ShowResults(results, true);
				}
			}
			catch (OperationAbortedException)
			{
				// Nested per-target calls rethrow so the outer loop stops. The top-level call
				// swallows the exception and skips showing results.
				if (search) // throw exception only for search destination.
					throw;
			}
		}

		/// <summary>

		/// Calls to MarkAll method to make any increasing or highlight change in one or more documents.

		/// </summary>

		/// <param name="allTargets">Specifies in which scopes to make the modifications.</param>

		/// <returns>Returns the number of modifications done.</returns>

		public static int MarkAll(bool allTargets)
		{
			// This local shadows the static counter, which MarkAll changes only through Reset.
			int occurrences = 0;
			if (allTargets)
				Reset();
			try
			{
				ISearchable firstTarget = searchTarget;

				// Only OpenDocuments walks several documents, starting from the provider's own
				// target. Any other Look In marks just the current target.
				if (allTargets && LookIn == LookInPlace.OpenDocuments)
				{
					searchTarget = provider.SearchTarget as ISearchable;
					firstTarget = searchTarget;

					do
					{
						if (searchTarget != null)
							occurrences += MarkAll(false);
						searchTarget = provider.NextTarget as ISearchable;
					} while (searchTarget != null);

					searchTarget = firstTarget;
				}
				else
				{
					disableProcessResult = true;

					if (searchTarget != null)
						occurrences = searchTarget.MarkAll(FindReplaceControl.FindWhat, FindReplaceControl.CurrentOptions,
							FindReplaceControl.Regex, false);
					disableProcessResult = false;
				}

				// The not-found message comes only from the top-level call, after all documents
				// were marked.
				if (allTargets && occurrences == 0)
					ServiceManager.Messages.ShowMessage(null, StringsRes.ResultNotFound);
			}
			catch (OperationAbortedException)
			{
				disableProcessResult = false;
				// Here the rule is inverted: the nested per-document call (allTargets false)
				// rethrows to its caller and the top-level call swallows it.
				if (!allTargets)
					throw;
			}
			return occurrences;
		}

		/// <summary>

		/// Calls to Replace method to make a replacement operation in a documents and once the process finished calls to the Find method to continue the operation.

		/// </summary>

		/// <param name="firstSearch">Specifies if this is the first operation of this kind.</param>

		/// <returns>Returns true if a match was found or false otherwise.</returns>

		public static bool Replace(bool firstSearch)
		{
			if (FindReplaceControl.Modified)
			{
				Reset();
				firstSearch = true;
				// We must update the find in because it could be changed
				// For this we need to update the searchTarget to initialize the proper provider
				UpdateSearchSource();
			}

			inSearchProcess = true;
			try
			{
				// A replacement happens only when the previous search on this target found a
				// match. The first call, a call with no target, or a call after a miss only
				// searches. So the first click selects a match, and the second replaces it and
				// moves to the next.
				if (searchTarget == null || firstSearch || !lastResult)
					return Find(true);

				searchTarget.ReplaceCurrent(FindReplaceControl.ReplaceWith,
					FindReplaceControl.CurrentOptions, null);

				inSearchProcess = true;

				return Find(false);
			}
			finally
			{
				inSearchProcess = false;
			}
		}

		/// <summary>

		/// Calls to ReplaceAll to scan the searchable target for a match value and replace that value with a specified text value, and also adds the changed items to the results argument.

		/// </summary>

		/// <param name="results">Specifies the change results collection.</param>

		/// <returns>The number of changes done.</returns>

		public static int ReplaceAll(SearchResults results)
		{
			int resultsCount = 0;
			bool search = false;
			if (results == null)
			{
				results = new SearchResults();
				Reset();
				UpdateSearchSource();
			}
			else
				search = true;

			try
			{
				inSearchProcess = true;

				LookInPlace lookIn = LookIn;

				if (!search && (
					lookIn == LookInPlace.OpenDocuments ||
					lookIn == LookInPlace.CurrentProject ||
					lookIn == LookInPlace.Files))
				{
					ISearchable firstTarget = searchTarget;
					do
					{
						if (searchTarget != null)
							resultsCount += ReplaceAll(results);
						searchTarget = provider.NextTarget as ISearchable;
					} while (searchTarget != null);
					searchTarget = firstTarget;
				}
				else if (searchTarget != null)
				{
					List<ISearchResult> resultsList = new List<ISearchResult>();
					try
					{
						disableProcessResult = true;
						resultsCount = searchTarget.ReplaceAll(FindReplaceControl.FindWhat, FindReplaceControl.ReplaceWith,
							FindReplaceControl.CurrentOptions, FindReplaceControl.Regex, resultsList);
						// Unlike FindAll, an entry is written even when nothing was replaced, so
						// every processed document appears in the results.
						results[searchTarget.DocumentMoniker] = new SearchResultList(searchTarget.EditorFactoryId, searchTarget.DocumentView, resultsList);

						BindResults(searchTarget);
					}
					finally
					{
						disableProcessResult = false;
					}
				}

				if (!search)
				{
					results.ProcessedItemsCount = provider.ItemCount;
					ShowResults(results, false);
				}

				// The count is the total over all targets. 3 replacements in one document and 2 in
				// another report 5.
				if (!search && resultsCount > 0)
				{
					ServiceManager.Messages.ShowMessageFormatted(findAndReplace, StringsRes.ReplaceAllDone, resultsCount);
				}
				else if (!search)
				{
					ServiceManager.Messages.ShowMessage(findAndReplace, StringsRes.ResultNotFound);
				}
			}
			catch (OperationAbortedException)
			{
				if (search)
					throw;
			}
			finally
			{
				inSearchProcess = false;
			}
			return resultsCount;
		}
        #endregion
        #endregion

		#region Local Methods

		/// <summary>

		/// Resets the incremental, lastResult and occurrences variables.

		/// </summary>

		private static void Reset()
        {
            incremental = false;
            lastResult = false;
            occurrences = 0;
        }

		/// <summary>

		/// Sets the next/previous target.

		/// </summary>

		/// <param name="target">Specifies the target to set it as searchTarget value</param>

		private static void SetNextTarget(object target)
        {
            // The control receives both the old and the new target, and either may be null.
            ISearchable prev = searchTarget;
            searchTarget = target as ISearchable;
            findAndReplace.UpdateTarget(prev, searchTarget);
        }

		/// <summary>

		/// Shows the next/previous target when target is changed.

		/// </summary>

		private static void ShowTarget()
        {
            IDocument document = ServiceManager.Documents.FindDocument(searchTarget.DocumentMoniker);
            Control targetControl = searchTarget as Control;
            // Nothing is shown when the target is a control that can take focus, or when no open
            // document matches its moniker.
            if ((targetControl != null && targetControl.CanFocus) || document == null)
                return;

            // The flag is set only while the document window is being shown. A visible find window
            // keeps focus by using ShowNoActivate.
            showingNextTarget = true;
            if (findReplaceWnd.Visible)
                document.Window.ShowNoActivate();
            else
                document.Window.Activate();
            showingNextTarget = false;
        }

		/// <summary>

		/// Formats a message to show in the result grid.

		/// </summary>

		/// <param name="find">True if is called from a find operation or false if is called form a replace operation.</param>

		/// <returns>The formatted string message.</returns>
		private static string FormatSearchOptions(bool find)
        {
            string options = FindReplaceControl.FormatOptions();
            if (!find)
            	return string.Format(CultureInfo.CurrentCulture, StringsRes.ReplaceAllHeaderFormat, 
                    FindReplaceControl.FindWhat, FindReplaceControl.ReplaceWith, FindReplaceControl.GetLookInItem(LookIn), options);
            return string.Format(CultureInfo.CurrentCulture, StringsRes.FindAllHeaderFormat, 
                FindReplaceControl.FindWhat, FindReplaceControl.GetLookInItem(LookIn), options);
        }

		/// <summary>

		/// Move the Search window to a empty place out the rectangle bounds.

		/// </summary>

		private static void MoveSearchWindow()
        {
            // There is nothing to move before the control has been obtained.
            if (findAndReplace == null)
                return;

            IntPtr hWnd = IntPtr.Zero;
            // When the control has no form of its own, or sits in the main window, the native
            // parent chain is walked. If it reaches the main window the control is docked and
            // nothing moves. Otherwise hWnd ends at the window just below the desktop, whose
            // rectangle is used.
            Form findForm = findAndReplace.FindForm();
            if (findForm == null || findForm == ServiceManager.MainWindow)
            {
                IntPtr parentWnd = ServiceManager.MainWindow.Handle;
                // Loop to the uppest parent window for Myself
                IntPtr desktopWindow = UnsafeNativeMethods.GetDesktopWindow();
                hWnd = findAndReplace.Handle;
                while (true)
                {
                    IntPtr next = UnsafeNativeMethods.GetAncestor(hWnd, UnsafeNativeMethods.GA_PARENT);
                    if (next == IntPtr.Zero || next == desktopWindow)
                        break;
                    if (next == parentWnd)
                        return; // Do nothing if the window is child window
                    hWnd = next;
                }
            }
            Rectangle selectionRegion = searchTarget.TargetSelection.SelectionRectangle;
            Rectangle bounds = new Rectangle();

            if (findForm != null)
                bounds = findForm.Bounds;
            else
                bounds = WinUtils.GetWindowRect(hWnd);

            // The window moves only when it overlaps the selection.
            if (bounds.IntersectsWith(selectionRegion))
            {
                Point point = GetNearPoint(bounds, selectionRegion);
                if (findForm != null)
                    findForm.SetBounds(point.X, point.Y, 100, 100, BoundsSpecified.Location);
                else
                    UnsafeNativeMethods.SetWindowPos(hWnd, IntPtr.Zero, point.X, point.Y, 0, 0, UnsafeNativeMethods.SWP_NOSIZE | 
						UnsafeNativeMethods.SWP_NOZORDER);
            }
        }

		/// <summary>

		/// Gets the point of a moved rectangle to put it against other rectangle.

		/// </summary>

		/// <param name="bounds">Specifies the bounds to move.</param>

		/// <param name="rect">Sepcifies the rectangle to put the bounds agains.</param>

		/// <returns>The new X and Y values for the bounds.</returns>

		private static Point GetNearPoint(Rectangle bounds, Rectangle rect)
        {
            const int TOOLWINDOW_MARGIN = 10;

            Rectangle area = Screen.GetWorkingArea(rect);
            int x = bounds.Left;
            int y = bounds.Top;

            // The order of preference is right of the selection, then left, then above, then
            // below. Right side, for example: area width 1920, rect.Right 1200 and margin 10 leave
            // 710 pixels, so a 400-wide window goes to x = 1210.
            if (area.Width - rect.Right - TOOLWINDOW_MARGIN >= bounds.Width)
            {
                x = rect.Right + TOOLWINDOW_MARGIN;
            }
            else if ((area.Width - (area.Width - rect.Left) - TOOLWINDOW_MARGIN) >= bounds.Width)
            {
                x = rect.Left - bounds.Width - TOOLWINDOW_MARGIN;
            }
            else if (rect.Top - bounds.Height - TOOLWINDOW_MARGIN >= area.Top)
            {
                y = rect.Top - bounds.Height - TOOLWINDOW_MARGIN;
            }
            else
            {
                // The window goes below the selection, pulled up if needed so a caption height
                // plus the margin stays inside the working area's bottom.
                y = rect.Bottom + TOOLWINDOW_MARGIN;
                if (y + SystemInformation.ToolWindowCaptionHeight + TOOLWINDOW_MARGIN > area.Bottom)
                {
                    y = area.Bottom - SystemInformation.ToolWindowCaptionHeight - TOOLWINDOW_MARGIN;
                }
            }
            return new Point(x, y);
        }
		#endregion
		#region Selected Methods
		/// <summary>

		/// Performs a find next selected operation.

		/// </summary>

		/// <param name="command"></param>

		/// <param name="status"></param>

		/// <param name="instance"></param>

		private static void FindNextSelected_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			InitializeSearchTarget();
			if (searchTarget != null)
			{
				FindReplaceControl.FindWhat = searchTarget.CurrentText;
				bool selected = searchTarget.TargetSelection.SelectionRectangle.Width != 0;
				if (PerformFind() && selected)
					searchTarget.FindNext();
			}
		}

		/// <summary>

		/// Performs a find previous selected operation.

		/// </summary>

		/// <param name="command"></param>

		/// <param name="status"></param>

		/// <param name="instance"></param>

		private static void FindPreviousSelected_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			InitializeSearchTarget();
			if (searchTarget != null)
			{
				FindReplaceControl.FindWhat = searchTarget.CurrentText;
				// Reverse is added to the control's options for this one search and then removed
				// from both the control's and the target's options.
				FindReplaceControl.CurrentOptions |= TextSearchOptions.Reverse;
				bool selected = searchTarget.TargetSelection.SelectionRectangle.Width != 0;
				if (PerformFind() && selected)
					searchTarget.FindNext();
				FindReplaceControl.CurrentOptions &= ~TextSearchOptions.Reverse;
				searchTarget.Options &= ~TextSearchOptions.Reverse;
			}
		}

		/// <summary>

		/// Initializes and prepares the object search for find selected operations.

		/// </summary>

		private static void InitializeSearchTarget()
		{
			ITextSearchProvider searchProvider = ServiceManager.TextEditors.ActiveEditor as ITextSearchProvider;
			if (searchProvider != null)
			{
				// FirstSearch makes PerformFind start with Find on the new text instead of
				// continuing the previous search.
				searchTarget = searchProvider.SearchTarget as ISearchable;
				if (searchTarget != null)
					searchTarget.FirstSearch = true;
			}
		}
		#endregion
	}
}
