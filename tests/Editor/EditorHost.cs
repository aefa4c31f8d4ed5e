/*
 * Starts a ShellHost with the shell services and TextEditorModule written into its registry, then
 * initializes it. The module is registered as the provider of ITextEditorService, of the "Text"
 * option group and of the editor factory. OpenDocument loads that module and opens a file through
 * its factory. TempFile records every path so that Dispose, after disposing the shell, deletes the
 * files left. AnsweringMessageService records every text it is given and answers at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.TextEditor;
using Microsoft.Win32;
using Program.Tests.Shell;

namespace Program.Tests.Editor
{
	/// <summary>
	/// The shell started as Studio.reg registers the text editor: TextEditorModule owns
	/// ITextEditorService, the "Text" option group and the editor factory of .txt/.xml files.
	/// Temp files made through TempFile are deleted with the host.
	/// </summary>
	internal sealed class EditorHost : IDisposable
	{
		public readonly ShellHost Shell;
		private readonly List<string> files = new List<string>();

		private EditorHost(ShellHost shell)
		{
			Shell = shell;
		}

		public static EditorHost Start()
		{
			ShellHost shell = new ShellHost();
			// If any registration or Initialize throws, the half-built shell is disposed before
			// the exception goes on.
			try
			{
				// Service GUIDs are written in "B" format, braces included, each mapped to the
				// shell's own module.
				foreach (Type service in ShellHost.ShellServices)
					shell.RegisterService(service.GUID.ToString("B"), ShellHost.ShellModule);
				shell.RegisterService(typeof(IImageRepository).GUID.ToString("B"), ShellHost.ShellModule);
				// The module's id in the same braces format is the value under every Module key
				// written below.
				string module = TextEditorModule.ModuleId.ToString("B");
				shell.RegisterModule(TextEditorModule.ModuleId, typeof(TextEditorModule));
				shell.RegisterService(typeof(ITextEditorService).GUID.ToString("B"), module);
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(shell.Root + @"Options\Groups\Text"))
					key.SetValue("Module", module);
				// The factory is registered for .txt and .xml under its own GUID key.
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(shell.Root + @"Editors\" + TextEditorModule.EditorFactoryId.ToString("B")))
				{
					key.SetValue("Module", module);
					key.SetValue("Extensions", ".txt;.xml");
				}
				// Initialize runs only after every key is written.
				shell.Initialize();
				return new EditorHost(shell);
			}
			catch
			{
				shell.Dispose();
				throw;
			}
		}

		/// <summary>
		/// An editor as the text editor service creates it.
		/// </summary>
		public static Devart.Shell.TextEditor.TextEditor CreateEditor()
		{
			return (Devart.Shell.TextEditor.TextEditor)ServiceManager.TextEditors.CreateEditor(TextEditorType.Plain);
		}

		public string TempFile(string extension, string text, Encoding encoding)
		{
			// "N" gives the GUID as 32 hex digits, so each call yields a new file name.
			string path = Path.Combine(Path.GetTempPath(), "ProgramTestsEditor" + Guid.NewGuid().ToString("N") + extension);
			// The path is recorded before writing. With null text only the name is reserved and no
			// file is made.
			files.Add(path);
			if (text != null)
				File.WriteAllText(path, text, encoding);
			return path;
		}

		/// <summary>
		/// The document the editor factory opens for the file, with its editor.
		/// </summary>
		public static TextDocument OpenDocument(string path, out Devart.Shell.TextEditor.TextEditor editor)
		{
			IEditorFactory factory = (IEditorFactory)ServiceManager.Modules.LoadModule(TextEditorModule.ModuleId).GetService(TextEditorModule.EditorFactoryId);
			TextDocument document = (TextDocument)factory.CreateDocument(path, null, null, null, false);
			// MapLogicalView turns the logical name "Text" into the key of the view holding the
			// editor.
			editor = (Devart.Shell.TextEditor.TextEditor)document.Views[document.MapLogicalView("Text")].Control;
			return document;
		}

		public void Dispose()
		{
			Shell.Dispose();
			foreach (string file in files)
				if (File.Exists(file))
				{
					// Attributes are set to Normal first so that a read-only file can still be
					// deleted.
					File.SetAttributes(file, FileAttributes.Normal);
					File.Delete(file);
				}
		}
	}

	/// <summary>
	/// The shell's message service replaced: ShowCustomMessage answers with the button index
	/// given, AskQuestion with Yes; every text asked or shown is kept.
	/// </summary>
	internal sealed class AnsweringMessageService : IMessageService
	{
		/// <summary>
		/// Index of the button every custom message answers with; 0 unless a test sets it.
		/// </summary>
		public int CustomAnswer;
		public readonly List<string> Texts = new List<string>();

		public string DefaultCaption
		{
			get { return "ProgramTests"; }
		}

		public void ShowMessage(IWin32Window owner, string text, params object[] args) { Texts.Add(text); }
		/// <summary>
		/// The format string is kept unformatted.
		/// </summary>
		public void ShowMessageFormatted(IWin32Window owner, string format, params object[] args) { Texts.Add(format); }
		public void ShowWarning(IWin32Window owner, string text, params object[] args) { Texts.Add(text); }
		public void ShowError(IWin32Window owner, string text, params object[] args) { Texts.Add(text); }
		public void ShowError(IWin32Window owner, Exception exception) { Texts.Add(exception.Message); }

		public bool AskQuestion(IWin32Window owner, string text, params object[] args)
		{
			Texts.Add(text);
			return true;
		}

		public int ShowCustomMessage(IWin32Window owner, string text, string caption, string[] buttons, int defaultButton, int cancelButton, MessageBoxIcon icon)
		{
			Texts.Add(text);
			return CustomAnswer;
		}

		public int ShowCustomMessage(IWin32Window owner, string text, string caption, string details, string[] buttons, int defaultButton, int cancelButton, MessageBoxIcon icon, bool showDontShowAgain, out bool dontShowAgain)
		{
			// The don't-show-again box is always reported unchecked.
			dontShowAgain = false;
			Texts.Add(text);
			return CustomAnswer;
		}
	}
}
