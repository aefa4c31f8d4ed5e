using System;
using System.Collections.Generic;
using QWhale.Editor;
using QWhale.Syntax.CodeCompletion;
using Devart.Shell.LanguageService;

namespace Devart.Shell
{
	/// <summary>
	/// The text source of the shell's syntax editors.
	/// </summary>
	internal class CustomTextSource : QWhale.Editor.TextSource.TextSource
	{
	}

	/// <summary>
	/// The selection of a shell syntax editor.
	/// </summary>
	internal class CustomSelection : Selection
	{
		public CustomSelection(CustomSyntaxEdit owner)
			: base(owner)
		{
		}
	}

	/// <summary>
	/// The outlining of a shell syntax editor; it stays off while the editor suppresses outlining.
	/// </summary>
	internal class CustomOutlining : Outlining
	{
		public CustomOutlining(CustomSyntaxEdit owner)
			: base(owner)
		{
		}

		public override bool AllowOutlining
		{
			get { return base.AllowOutlining; }
			set { base.AllowOutlining = value && !((CustomSyntaxEdit)Owner).SuppressOutlining; }
		}
	}

	/// <summary>
	/// A quick info tip shown by a shell syntax editor.
	/// </summary>
	internal class CustomQuickInfo : QuickInfo
	{
	}

	/// <summary>
	/// Completion arguments that can carry the code templates matching a typed shortcut.
	/// </summary>
	internal class CustomCompletionArgs : CodeCompletionArgs
	{
		private IList<ICodeTemplate> templates;

		public IList<ICodeTemplate> Templates
		{
			get { return templates; }
			set { templates = value; }
		}
	}
}
