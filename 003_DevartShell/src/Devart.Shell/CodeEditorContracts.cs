using System;
using System.Windows.Forms;

namespace Devart.Shell
{
	/// <summary>
	/// How the editor draws a marker: as a bookmark, a wave line under the text, or a line style.
	/// </summary>
	internal enum QWhaleMarkerType
	{
		Bookmark,
		WaveLine,
		LineStyle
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
	/// A text editor with syntax colouring and a navigation bar.
	/// </summary>
	public interface ISyntaxEditor : ICodeEditor
	{
	}

	/// <summary>
	/// Names the marker type whose line style paints the character; Unknown keeps the lexer's style.
	/// </summary>
	public delegate void TextColorizer(int lineIndex, int charIndex, ref TextMarkerType markerType);

	/// <summary>
	/// An editor whose characters a colorizer may paint with marker styles.
	/// </summary>
	public interface ICustomizableTextEditor
	{
		TextColorizer Colorizer { get; set; }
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
}
