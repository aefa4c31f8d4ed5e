using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using QWhale.Editor.TextSource;
using QWhale.Syntax.CodeCompletion;

namespace Devart.Shell.LanguageService
{
	/// <summary>
	/// What a language service can do.
	/// </summary>
	[Flags]
	public enum LanguageServiceOptions
	{
		None = 0,
		/// <summary>The source can show contours around blocks.</summary>
		CanHaveContours = 0x1
	}

	/// <summary>
	/// The parsed text of one document as a language service sees it: its lexer, parse, tips,
	/// templates and contours.
	/// </summary>
	public interface ISource
	{
		string Moniker { get; }
		/// <summary>
		/// The lexer the editor colours the text with (a QWhale ILexer), or null.
		/// </summary>
		object Lexer { get; }
		ILanguageService LanguageService { get; }
		LanguageServiceOptions Options { get; }
		/// <summary>
		/// When false the next parse covers the whole text.
		/// </summary>
		bool PartialParsing { get; set; }
		/// <summary>
		/// The block outlines to draw, or null.
		/// </summary>
		IList<TextSpan> Contours { get; }
		void Parse();
		/// <summary>
		/// The tip for the text at position and the span it covers, or null.
		/// </summary>
		string GetTipText(Point position, out TextSpan textSpan);
		/// <summary>
		/// The text to insert for dropped data, or null to let the editor insert it.
		/// </summary>
		string GetDroppedText(IDataObject data, bool copy);
		/// <summary>
		/// The templates whose shortcut ends at startPos; startPos moves back to the shortcut's
		/// start. Null when none.
		/// </summary>
		IList<ICodeTemplate> GetCodeTemplates(ref Point startPos);
	}

	/// <summary>
	/// A lexer of a language service, beyond what the editor's lexer does.
	/// </summary>
	public interface ICodeLexer
	{
		/// <summary>
		/// True when the lexer paints with its own colours rather than the option colours.
		/// </summary>
		bool UseNativeHighlighting { get; }
		/// <summary>
		/// The word delimiters of the language, given the editor's defaults; null keeps them.
		/// </summary>
		IList<char> GetSupportedDelimiters(char[] defaultDelimiters);
		/// <summary>
		/// Told whether the text of the line at column counts as plain text (typed is true while
		/// a key is being processed).
		/// </summary>
		void IsPlainText(IStringItem line, int column, bool typed, bool isPlainText);
	}

	/// <summary>
	/// A code snippet whose values are worked out for the place it is inserted at.
	/// </summary>
	public interface ICodeTemplate : ICodeSnippet
	{
		bool IsValid { get; }
		/// <summary>
		/// Works out the template's values; force does so even when they are known.
		/// </summary>
		void Load(bool force);
	}
}
