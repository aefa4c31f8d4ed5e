using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace Devart.Shell
{
	[Flags]
	public enum TextSearchOptions
	{
		None = 0,
		CaseSensitive = 0x1,
		WholeWord = 0x2,
		/// <summary>Search from the end towards the start.</summary>
		Backwards = 0x4,
		Reverse = Backwards,
		SearchUp = Backwards,
		InSelection = 0x8,
		/// <summary>Go on from the other end after passing the bound.</summary>
		Cycling = 0x10,
		/// <summary>The text holds * and ? wildcards.</summary>
		UseWildcards = 0x20,
		SearchHidden = 0x40,
		IncludeSubFolder = 0x80,
		SearchSubfolders = IncludeSubFolder,
		FileNamesOnly = 0x100,
		KeepFilesOpen = 0x200,
		FirstResultOnly = 0x400,
		NoMessages = 0x800,
		ScrollIDocument = 0x1000,
		SelectionCapable = 0x2000,
		LookForHighlightErrors = 0x4000
	}

	/// <summary>
	/// What a search target can do.
	/// </summary>
	[Flags]
	public enum FindReplaceOperations
	{
		None = 0,
		Find = 0x1,
		Search = Find,
		Replace = 0x2,
		FindInFiles = 0x4,
		Mark = 0x8,
		MarkAll = Mark,
		IncrementalSearch = 0x10,
		Count = 0x20,
		Bookmarks = 0x40
	}

	public enum SearchStatus
	{
		Found,
		NotFound,
		/// <summary>The search passed its bound and starts again.</summary>
		StartReached
	}

	public enum SearchResultState
	{
		Valid,
		/// <summary>The text of the hit changed; the hit leads nowhere.</summary>
		Missed,
		/// <summary>An edit touched the hit; its bounds are to be worked out again.</summary>
		NeedToCalcRectangle
	}

	/// <summary>
	/// A place found in a text: the offset and length of the match.
	/// </summary>
	public interface ITextAddress
	{
		int Offset { get; }
		int Length { get; }
	}

	/// <summary>
	/// A hit listed in the find results.
	/// </summary>
	public interface ISearchResult
	{
		string Moniker { get; }
		string LocationInfo { get; set; }
		string MatchTextLine { get; set; }
		SearchResultState State { get; set; }
		/// <summary>
		/// The line shown in the find results.
		/// </summary>
		string Description { get; }
	}

	/// <summary>
	/// The selection a search can be limited to.
	/// </summary>
	public interface ITargetSelection
	{
		bool IsEmpty { get; }
		/// <summary>
		/// The selection in screen coordinates.
		/// </summary>
		Rectangle SelectionRectangle { get; }
		event EventHandler TargetSelectionChanged;
	}

	/// <summary>
	/// Something find and replace can search.
	/// </summary>
	public interface ISearchable
	{
		TextSearchOptions Options { get; set; }
		FindReplaceOperations SupportedOperations { get; }
		/// <summary>
		/// True until a search has run, so the next one starts with Find rather than FindNext.
		/// </summary>
		bool FirstSearch { get; set; }
		string DocumentMoniker { get; }
		string DocumentView { get; }
		Guid EditorFactoryId { get; }
		/// <summary>
		/// The text offered as the text to find.
		/// </summary>
		string CurrentText { get; }
		ITargetSelection TargetSelection { get; }
		bool Find(string what, TextSearchOptions options, Regex expression);
		bool FindNext();
		bool FindPrevious();
		bool FindAll(string what, TextSearchOptions options, Regex expression, IList<ISearchResult> results);
		int MarkAll(string what, TextSearchOptions options, Regex expression, bool clearPrevious);
		bool ReplaceCurrent(string replaceWith, TextSearchOptions options, Match match);
		int ReplaceAll(string replaceWhat, string replaceWith, TextSearchOptions options, Regex expression, IList<ISearchResult> results);
		void GoToResult(ISearchResult searchResult);
		void TrackResults(IList<ISearchResult> results);
		void SearchIncremental(bool reverse, bool searchFromBegin);
		void Release();
	}

	/// <summary>
	/// Hands out the search targets of a window, one after another.
	/// </summary>
	public interface ITextSearchProvider
	{
		int ItemCount { get; }
		ITextSearchProvider SearchTarget { get; }
		ITextSearchProvider NextTarget { get; }
		void SetSearchFilter(string filter);
	}

	/// <summary>
	/// A hit of a search: in a text document its span and line, in a grid its cell.
	/// </summary>
	public class SearchResult : ISearchResult, ITextAddress
	{
		private string moniker;
		private TextSpan textSpan;
		private string matchTextLine;
		private int lineNumber;
		private string locationInfo;
		private SearchResultState state = SearchResultState.Valid;
		private Guid editorFactoryId;
		private string documentView;
		private List<int> viewLocation;
		private int columnNumber;
		private int offset;
		private int length;

		/// <param name="lineNumber">One-based; 0 when the hit has no line.</param>
		public SearchResult(string moniker, TextSpan textSpan, string matchTextLine, int lineNumber)
		{
			this.moniker = moniker;
			this.textSpan = textSpan;
			this.matchTextLine = matchTextLine;
			this.lineNumber = lineNumber;
			if (textSpan != null)
			{
				offset = textSpan.Start.X;
				length = textSpan.End.Y == textSpan.Start.Y ? textSpan.End.X - textSpan.Start.X : 0;
			}
		}

		/// <summary>
		/// A hit in a single line of text, at offset with the given length.
		/// </summary>
		public SearchResult(string text, int offset, int length)
			: this(null, new TextSpan(offset, 0, offset + length, 0), text, 0)
		{
		}

		public string Moniker
		{
			get { return moniker; }
			set { moniker = value; }
		}

		public TextSpan TextSpan
		{
			get { return textSpan; }
			set { textSpan = value; }
		}

		public string MatchTextLine
		{
			get { return matchTextLine; }
			set { matchTextLine = value; }
		}

		public int LineNumber
		{
			get { return lineNumber; }
		}

		public string LocationInfo
		{
			get { return locationInfo; }
			set { locationInfo = value; }
		}

		public SearchResultState State
		{
			get { return state; }
			set { state = value; }
		}

		public Guid EditorFactoryId
		{
			get { return editorFactoryId; }
			set { editorFactoryId = value; }
		}

		public string DocumentView
		{
			get { return documentView; }
			set { documentView = value; }
		}

		/// <summary>
		/// Grid hits: the row handles from the main view down to the view of the hit.
		/// </summary>
		public List<int> ViewLocation
		{
			get { return viewLocation; }
			set { viewLocation = value; }
		}

		public int ColumnNumber
		{
			get { return columnNumber; }
			set { columnNumber = value; }
		}

		public int Offset
		{
			get { return offset; }
		}

		public int Length
		{
			get { return length; }
		}

		/// <summary>
		/// "moniker(line): text", or "moniker location: text" when a location is set.
		/// </summary>
		public string Description
		{
			get
			{
				StringBuilder sb = new StringBuilder(moniker);
				if (!string.IsNullOrEmpty(locationInfo))
					sb.Append(' ').Append(locationInfo);
				else if (lineNumber > 0)
					sb.Append('(').Append(lineNumber).Append(')');
				if (!string.IsNullOrEmpty(matchTextLine))
					sb.Append(": ").Append(matchTextLine.Trim());
				return sb.ToString();
			}
		}
	}

	/// <summary>
	/// Finds a text in a string by the find options: as typed, with wildcards, or by a regular
	/// expression given by the caller.
	/// </summary>
	public class FindReplaceUtils
	{
		private readonly Regex regex;
		private string text = string.Empty;

		public FindReplaceUtils(string what, string replaceWith, TextSearchOptions options, Regex expression)
		{
			regex = expression ?? new Regex(MakePattern(what ?? string.Empty, options), MakeRegexOptions(options));
		}

		/// <summary>
		/// The text searched.
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value ?? string.Empty; }
		}

		/// <summary>
		/// The first hit in Text, or null.
		/// </summary>
		public ITextAddress GetFirst()
		{
			Match match = regex.Match(text);
			return match.Success ? new SearchResult(text, match.Index, match.Length) : null;
		}

		/// <summary>
		/// Adds a SearchResult for every hit in Text.
		/// </summary>
		public void GetAllEntries(IList<ISearchResult> results)
		{
			foreach (Match match in regex.Matches(text))
			{
				// An empty match at the end of the text finds nothing there.
				if (match.Length == 0 && match.Index >= text.Length)
					continue;
				results.Add(new SearchResult(text, match.Index, match.Length));
			}
		}

		private static string MakePattern(string what, TextSearchOptions options)
		{
			string pattern = Regex.Escape(what);
			if ((options & TextSearchOptions.UseWildcards) != 0)
				pattern = pattern.Replace(@"\*", ".*").Replace(@"\?", ".");
			// No word character may touch the hit; \b would miss a text that starts or ends with a
			// symbol, such as "c#".
			if ((options & TextSearchOptions.WholeWord) != 0)
				pattern = @"(?<!\w)" + pattern + @"(?!\w)";
			return pattern;
		}

		private static RegexOptions MakeRegexOptions(TextSearchOptions options)
		{
			RegexOptions result = RegexOptions.CultureInvariant;
			if ((options & TextSearchOptions.CaseSensitive) == 0)
				result |= RegexOptions.IgnoreCase;
			if ((options & TextSearchOptions.Backwards) != 0)
				result |= RegexOptions.RightToLeft;
			return result;
		}
	}
}
