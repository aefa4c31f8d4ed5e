using System;
using System.Collections.Generic;
using System.Globalization;

namespace Devart.Shell
{
	/// <summary>
	/// The kind of search the find and replace window runs.
	/// </summary>
	public enum SearchMode
	{
		Find,
		Replace,
		FindInFiles,
		ReplaceInFiles
	}

	/// <summary>
	/// How the find text is matched; Regex and Wildcard follow the order of the Use box.
	/// </summary>
	public enum SearchPattern
	{
		Regex = 0,
		Wildcard = 1,
		Simple = 2
	}

	/// <summary>
	/// Where a search looks. The Look In box names the places as the user sees them; the search
	/// itself knows one document, the open documents and files, which are the same values.
	/// </summary>
	public enum LookInPlace
	{
		Nothing,
		CurrentDocument,
		Document = CurrentDocument,
		CurrentWindow,
		Selection,
		AllOpenDocuments,
		OpenDocuments = AllOpenDocuments,
		CurrentProject,
		Directory,
		Files = Directory
	}

	/// <summary>
	/// The results found in one document, with the editor and the name of the view they belong to
	/// (what opening the document again needs).
	/// </summary>
	public class SearchResultList : List<ISearchResult>
	{
		private Guid editorFactoryId;
		private string view;

		public SearchResultList(Guid editorFactoryId, string view, IEnumerable<ISearchResult> results)
			: base(results)
		{
			this.editorFactoryId = editorFactoryId;
			this.view = view;
		}

		public Guid EditorFactoryId { get { return editorFactoryId; } }
		public string View { get { return view; } }
	}

	/// <summary>
	/// The results of a search by document moniker, and how many documents were searched.
	/// </summary>
	public class SearchResults : Dictionary<string, SearchResultList>
	{
		private int processedItemsCount;

		public SearchResults()
			: base(StringComparer.OrdinalIgnoreCase)
		{
		}

		public int ProcessedItemsCount
		{
			get { return processedItemsCount; }
			set { processedItemsCount = value; }
		}

		public int ResultsCount
		{
			get
			{
				int count = 0;
				foreach (SearchResultList list in Values)
					count += list.Count;
				return count;
			}
		}

		/// <summary>
		/// The summary line under the results.
		/// </summary>
		public string Footer
		{
			get
			{
				return string.Format(CultureInfo.CurrentCulture, "Matching lines: {0}    Matching files: {1}    Total files searched: {2}",
					ResultsCount, Count, processedItemsCount);
			}
		}
	}
}
