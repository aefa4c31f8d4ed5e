// Stand-in for QWhale.Syntax, QWhale.Syntax.Lexer, QWhale.Syntax.CodeCompletion, QWhale.Language(s) (outside library not
// available): the lexer and parser contracts a language plugs in, and the completion providers, arguments and snippets the
// editor shows.
using System;
using System.Collections.Generic;
using System.Drawing;
using QWhale.Common;
using QWhale.Editor.CodeCompletion;

namespace QWhale.Syntax
{
	public static class SyntaxConsts
	{
		public static char DefaultCaretSymbol = '\u00B6';
		public static int DefaultCompletionDelay = 100;
	}

	[Flags]
	public enum SyntaxOptions
	{
		None = 0,
		Outline = 0x1,
		SmartIndent = 0x2,
		CodeCompletion = 0x4,
		HasTips = 0x8
	}

	public interface ILexStyle
	{
		string Name { get; set; }
		Color ForeColor { get; set; }
		Color BackColor { get; set; }
		FontStyle FontStyle { get; set; }
	}

	public interface ILexStyles
	{
		int Count { get; }
		ILexStyle this[int index] { get; }
	}

	public interface ILexScheme
	{
		ILexStyles Styles { get; }
	}

	public interface ILexer
	{
		ILexScheme Scheme { get; }
	}

	public interface IParser
	{
		IStringList Strings { get; set; }
	}

	/// <summary>A lexer that also parses; CodeCompletion fills the arguments (provider, positions, NeedShow) for a request.</summary>
	public interface ISyntaxParser : ILexer, IParser
	{
		SyntaxOptions Options { get; }
		void CodeCompletion(Point position, QWhale.Syntax.CodeCompletion.CodeCompletionArgs e);
	}
}

namespace QWhale.Syntax.Lexer
{
	/// <summary>Only named by using directives; the lexer contracts live in QWhale.Syntax.</summary>
	internal static class NamespaceDoc
	{
	}
}

namespace QWhale.Syntax.CodeCompletion
{
	public enum CodeCompletionType
	{
		None,
		ListMembers,
		CompleteWord,
		ParameterInfo,
		QuickInfo,
		CodeSnippets
	}

	/// <summary>The items a completion window lists: text to insert and a description.</summary>
	public interface ICodeCompletionProvider
	{
		int Count { get; }
		string GetText(int index);
		string GetDescription(int index);
	}

	public interface ICompleteWordProvider : ICodeCompletionProvider
	{
		/// <summary>Index of the best item for the typed text (or -1); singular is set when exactly one item matches.</summary>
		int FindMember(string text, out bool singular);
		bool MaxMatch { get; }
		bool GetFullMatch(int index);
	}

	public interface ICodeSnippet
	{
		string Title { get; }
		string Code { get; }
	}

	public interface ICodeSnippets : ICodeCompletionProvider
	{
		ICodeSnippet GetSnippet(int index);
	}

	/// <summary>A quick info tip: one item, its text.</summary>
	public class QuickInfo : IQuickInfo
	{
		private string text = string.Empty;

		public string Text
		{
			get { return text; }
			set { text = value ?? string.Empty; }
		}

		public int Count
		{
			get { return 1; }
		}

		public string GetText(int index)
		{
			return text;
		}

		public string GetDescription(int index)
		{
			return text;
		}
	}

	public class CodeCompletionArgs : EventArgs
	{
		public CodeCompletionType CompletionType { get; set; }
		public char KeyChar { get; set; }
		public Point StartPosition { get; set; }
		public Point EndPosition { get; set; }
		public Point DisplayPosition { get; set; }
		public bool NeedShow { get; set; }
		public ICodeCompletionProvider Provider { get; set; }

		/// <summary>Starts a new request of the given kind at the position.</summary>
		public virtual void Init(CodeCompletionType completionType, Point position)
		{
			CompletionType = completionType;
			StartPosition = EndPosition = DisplayPosition = position;
			KeyChar = '\0';
			NeedShow = false;
			Provider = null;
		}
	}

	public delegate void CodeCompletionEventHandler(object sender, CodeCompletionArgs e);
}

namespace QWhale.Language
{
	/// <summary>Only named by using directives.</summary>
	internal static class NamespaceDoc
	{
	}
}

namespace QWhale.Languages
{
	/// <summary>Only named by using directives.</summary>
	internal static class NamespaceDoc
	{
	}
}

namespace QWhale.Languages.Options
{
	/// <summary>Only named by using directives.</summary>
	internal static class NamespaceDoc
	{
	}
}
