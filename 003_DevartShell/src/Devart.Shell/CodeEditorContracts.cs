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
}
