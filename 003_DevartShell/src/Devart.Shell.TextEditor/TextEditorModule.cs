/*
 * Holds the text editor's "Text" settings and the module that serves the editor. TextOptionGroup
 * registers plain options through its base class and builds its element styles from GetDefaults.
 * Its font setters push the font name and size into every style. GetValue and SetValue send
 * "FontColorsOptions" to the style list, and Save and Load store the font plus one
 * "fore;back;style" registry value per style key. TextEditorModule creates its service on first
 * request, returns itself as the editor factory, and picks the document class from the moniker's
 * extension.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Devart.Shell.TextEditor
{
	#region TextOptionGroup
	/// <summary>
	/// The "Text" option group: the editor's display, tab and completion settings, and the font and
	/// the styles of the text elements ("FontColorsOptions", a SortedList of TextElement).
	/// </summary>
	public class TextOptionGroup : SimpleOptionGroup, IEditorStylesOptionGroup
	{
		public const string FontColorsOptions = "FontColorsOptions";
		private const string DefaultFontName = "Courier New";
		private const float DefaultFontSize = 10;

		/// <summary>
		/// SetValue can swap this list wholesale, so the font setters, Save and Load always act on
		/// whichever list is current.
		/// </summary>
		private SortedList styles;
		private string fontName = DefaultFontName;
		private float fontSize = DefaultFontSize;

		public TextOptionGroup()
		{
			AddOption("WordWrap", false);
			AddOption("ShowLineNumbers", false);
			AddOption("ShowWhiteSpaces", false);
			AddOption("ShowIndicatorMargin", true);
			AddOption("ShowHScroll", true);
			AddOption("ShowVScroll", true);
			AddOption("ShowNavigationBar", true);
			AddOption("HideNavigationBarIfEmpty", false);
			AddOption("VirtualWhitespace", false);
			AddOption("BracketMatching", true);
			AddOption("IndentStyle", IndentStyle.Smart);
			AddOption("TabSize", 4);
			AddOption("IndentSize", 4);
			AddOption("KeepTabs", true);
			AddOption("AutoListMembers", true);
			AddOption("ShowAfterFirstCharTyped", false);
			AddOption("ShowParameterInfo", true);
			AddOption("ShowQuickInfo", true);
			AddOption("CommittedBySpace", false);
			AddOption("BreakAfterCommit", false);
			string name;
			float size;
			// The out font values are dropped because the field initializers already hold the same
			// defaults.
			styles = (SortedList)GetDefaults(out name, out size);
		}

		#region IEditorStylesOptionGroup
		public IDictionary Styles
		{
			get { return styles; }
		}

		public string FontName
		{
			get { return fontName; }
			set
			{
				// No family chosen (the default one is not installed) keeps the current font.
				if (string.IsNullOrEmpty(value))
					return;
				fontName = value;
				// A list installed through SetValue keeps its own element fonts until this setter
				// or FontSize runs again.
				foreach (TextElement element in styles.Values)
					element.FontName = value;
			}
		}

		public float FontSize
		{
			get { return fontSize; }
			set
			{
				// Unlike FontName, no value is rejected, so zero or a negative size reaches every
				// element.
				fontSize = value;
				foreach (TextElement element in styles.Values)
					element.FontSize = value;
			}
		}

		public IDictionary GetDefaults(out string fontName, out float fontSize)
		{
			fontName = DefaultFontName;
			fontSize = DefaultFontSize;
			// Plain Text controls all three parts, while the other elements name only the parts
			// they set.
			ControlState all = ControlState.ForeColor | ControlState.BackColor | ControlState.FontStyle;
			// With ordinal ordering, "BraceMatching" sorts before "Plain Text", and Save writes
			// the values in that order.
			SortedList result = new SortedList(StringComparer.Ordinal);
			result.Add("Plain Text", new TextElement(TextEditorSR.TextEditorOption_PlainText, SystemColors.WindowText, SystemColors.Window, FontStyle.Regular, all, false));
			result.Add("Whitespace", new TextElement("Visible White Space", Color.DarkCyan, Color.Transparent, FontStyle.Regular, ControlState.ForeColor, false));
			result.Add("BraceMatching", new TextElement("Brace Matching", Color.Empty, Color.LightGray, FontStyle.Bold, ControlState.BackColor | ControlState.FontStyle, false));
			result.Add("SelectedLine", new TextElement("Selected Line", Color.Empty, Color.FromArgb(0xE8, 0xF2, 0xFE), FontStyle.Regular, ControlState.ForeColor | ControlState.BackColor, false));
			result.Add("Select Marker", new TextElement("Select Marker", Color.Gray, Color.Transparent, FontStyle.Regular, ControlState.ForeColor, true));
			// Each call builds new element objects, so callers get a copy they may change without
			// touching the live styles.
			foreach (TextElement element in result.Values)
			{
				element.FontName = fontName;
				element.FontSize = fontSize;
			}
			return result;
		}
		#endregion

		public override object GetValue(string name)
		{
			// The match ignores case, so "fontcolorsoptions" also returns the style list.
			if (string.Compare(name, FontColorsOptions, StringComparison.OrdinalIgnoreCase) == 0)
				return styles;
			return base.GetValue(name);
		}

		public override void SetValue(string name, object value)
		{
			if (string.Compare(name, FontColorsOptions, StringComparison.OrdinalIgnoreCase) == 0)
				styles = (SortedList)value;
			else
				base.SetValue(name, value);
		}

		/// <summary>
		/// Also writes the font and, per element, "Style.&lt;key&gt;" as "fore;back;style" ARGB and
		/// FontStyle numbers.
		/// </summary>
		public override void Save(RegistryKey key)
		{
			base.Save(key);
			key.SetValue("FontName", fontName);
			// The invariant culture makes "10.5" parse back in Load whatever the user's locale is.
			key.SetValue("FontSize", fontSize.ToString(CultureInfo.InvariantCulture));
			foreach (DictionaryEntry entry in styles)
			{
				TextElement element = (TextElement)entry.Value;
				// For example, Select Marker is written as "Style.Select Marker" =
				// "-8355712;16777215;0", which is Gray, Transparent and Regular.
				key.SetValue("Style." + entry.Key, string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}",
					element.ForeColor.ToArgb(), element.BackColor.ToArgb(), (int)element.FontStyle));
			}
		}

		public override void Load(RegistryKey key)
		{
			base.Load(key);
			// A FormatException stops the loop. Styles read before it keep their loaded values,
			// and the rest keep their current ones.
			try
			{
				string name = key.GetValue("FontName") as string;
				// A missing or empty font name keeps the current font.
				if (!string.IsNullOrEmpty(name))
					FontName = name;
				string size = key.GetValue("FontSize") as string;
				if (!string.IsNullOrEmpty(size))
					FontSize = float.Parse(size, CultureInfo.InvariantCulture);
				// Only keys already in the list are looked up, so registry values for other keys
				// are ignored.
				foreach (DictionaryEntry entry in styles)
				{
					string[] parts = (key.GetValue("Style." + entry.Key) as string ?? string.Empty).Split(';');
					// A missing value becomes an empty string, which splits into one part and so
					// is skipped.
					if (parts.Length != 3)
						continue;
					TextElement element = (TextElement)entry.Value;
					// Color.FromArgb(int) gives a plain ARGB color, so a saved system color such
					// as WindowText comes back fixed and no longer follows the system scheme.
					element.ForeColor = Color.FromArgb(int.Parse(parts[0], CultureInfo.InvariantCulture));
					element.BackColor = Color.FromArgb(int.Parse(parts[1], CultureInfo.InvariantCulture));
					element.FontStyle = (FontStyle)int.Parse(parts[2], CultureInfo.InvariantCulture);
				}
			}
			catch (FormatException ex)
			{
				Devart.Shell.Utils.Tracer.WriteException(ex);
			}
		}
	}
	#endregion

	#region TextEditorModule
	/// <summary>
	/// The text editor's module: it hands out the text editor service and the editor factory of
	/// text and XML documents, creates the "Text" option group and pages, and adds the editor's
	/// commands and bars.
	/// </summary>
	public class TextEditorModule : IModule, IOptionProvider, IEditorFactory
	{
		public static readonly Guid ModuleId = new Guid("6C1F2E4A-3B7D-4E58-9A16-0D2C8B5F7E31");
		public static readonly Guid EditorFactoryId = new Guid("A4E3D2C1-5B6F-4A78-8C9D-1E2F3A4B5C6D");

		/// <summary>
		/// This is created on first request in GetService and cleared by Detach, so a later request
		/// builds a fresh service.
		/// </summary>
		private TextEditorService service;

		public void Attach()
		{
		}

		public void Detach()
		{
			service = null;
		}

		public void SetupUI()
		{
			TextEditorUI.SetupUI();
		}

		public object GetService(Guid serviceId)
		{
			if (serviceId == typeof(ITextEditorService).GUID)
			{
				if (service == null)
					service = new TextEditorService();
				return service;
			}
			if (serviceId == EditorFactoryId)
				return this;
			return null;
		}

		public IToolWindowControl CreateToolWindowControl(Guid windowId)
		{
			return null;
		}

		public IOptionGroup CreateOptionGroup(string id)
		{
			// This compare is exact and case-sensitive, unlike the page ids below, so "text" gives
			// null.
			return id == "Text" ? new TextOptionGroup() : null;
		}

		public IOptionPage CreateOptionPage(string id)
		{
			// Page ids compare ignoring case, as the registry's key names do (Mono keeps them lower case).
			switch (id.ToLowerInvariant())
			{
				case "texteditorgeneral":
					return new TextEditorGeneralOptions();
				case "texteditortabs":
					return new TextEditorTabsOptions();
				case "texteditorfontcolors":
					return new TextEditorFontColorsOptions();
				default:
					return null;
			}
		}

		/// <summary>
		/// ".xml" files open as XmlDocument, the others as TextDocument; an existing file is read.
		/// </summary>
		public IDocument CreateDocument(string moniker, Encoding encoding, IHierarchy hierarchy, INode node, bool isNew)
		{
			TextDocument document;
			// "a.XML" matches, while "a.xml.bak" has the extension ".bak" and opens as a
			// TextDocument.
			if (string.Compare(Path.GetExtension(moniker), ".xml", StringComparison.OrdinalIgnoreCase) == 0)
				document = new XmlDocument(moniker, encoding, hierarchy, node, isNew);
			else
			{
				document = new TextDocument(moniker, encoding, hierarchy, node);
				// XmlDocument takes isNew in its constructor, whereas TextDocument needs it set
				// afterwards.
				document.IsNew = isNew;
			}
			// The factory id is set before Load, so it is already in place while the file is read.
			document.EditorFactoryId = EditorFactoryId;
			// New documents and monikers with no file on disk stay empty instead of failing.
			if (!isNew && File.Exists(moniker))
				document.Load(moniker);
			return document;
		}
	}
	#endregion
}
