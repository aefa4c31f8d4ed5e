using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	/// <summary>
	/// The open documents as search targets (the find window's All Open Documents place): the walk
	/// starts at the active document and goes through the others in the order they were opened.
	/// </summary>
	public abstract partial class AbstractDocumentService : ITextSearchProvider
	{
		private List<Regex> searchFilter = new List<Regex>();
		private List<IDocument> searchWalk = new List<IDocument>();
		private int searchIndex;

		/// <summary>
		/// The number of open documents the filter lets through that can be searched.
		/// </summary>
		int ITextSearchProvider.ItemCount
		{
			get
			{
				int count = 0;
				foreach (IDocument document in documents)
					if (PassesSearchFilter(document) && GetSearchTarget(document) != null)
						count++;
				return count;
			}
		}

		/// <summary>
		/// The target of the active document (or of the first searchable one); the walk starts
		/// again from it.
		/// </summary>
		ITextSearchProvider ITextSearchProvider.SearchTarget
		{
			get
			{
				searchWalk.Clear();
				searchIndex = 0;
				IDocument active = ActiveDocument;
				if (active != null && documents.Contains(active))
					searchWalk.Add(active);
				foreach (IDocument document in documents)
					if (document != active)
						searchWalk.Add(document);
				return NextSearchTarget();
			}
		}

		/// <summary>
		/// The target of the next open document in the walk, or null after the last one.
		/// </summary>
		ITextSearchProvider ITextSearchProvider.NextTarget
		{
			get
			{
				searchIndex++;
				return NextSearchTarget();
			}
		}

		/// <summary>
		/// Limits the walk to documents whose file names match the filter ("*.sql;*.txt"; empty for
		/// all).
		/// </summary>
		void ITextSearchProvider.SetSearchFilter(string filter)
		{
			searchFilter.Clear();
			foreach (string mask in (filter ?? string.Empty).Split(';'))
			{
				string m = mask.Trim();
				if (m.Length > 0)
					searchFilter.Add(new Regex(MiscUtils.MakePattern(m == "*.*" ? "*" : m, true), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
			}
		}

		private ITextSearchProvider NextSearchTarget()
		{
			for (; searchIndex < searchWalk.Count; searchIndex++)
			{
				IDocument document = searchWalk[searchIndex];
				if (!documents.Contains(document) || !PassesSearchFilter(document))
					continue;
				ITextSearchProvider target = GetSearchTarget(document);
				if (target != null)
					return target;
			}
			return null;
		}

		private bool PassesSearchFilter(IDocument document)
		{
			if (searchFilter.Count == 0)
				return true;
			string name = Path.GetFileName(document.Moniker ?? string.Empty);
			foreach (Regex mask in searchFilter)
				if (mask.IsMatch(name))
					return true;
			return false;
		}

		/// <summary>
		/// The target of the document's active view, else of the first of its views that has one.
		/// </summary>
		private static ITextSearchProvider GetSearchTarget(IDocument document)
		{
			ITextSearchProvider provider = null;
			if (document.Window != null && document.Window.ActiveView != null)
				provider = document.Window.ActiveView.Control as ITextSearchProvider;
			if (provider == null && document.Views != null)
				for (int i = 0; i < document.Views.Count && provider == null; i++)
					if (document.Views[i] != null)
						provider = document.Views[i].Control as ITextSearchProvider;
			if (provider == null)
				return null;
			ITextSearchProvider target = provider.SearchTarget;
			return target is ISearchable ? target : null;
		}
	}
}
