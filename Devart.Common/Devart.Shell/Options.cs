using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Devart.Shell
{
	/// <summary>
	/// A page of the options dialog.
	/// </summary>
	public interface IOptionPage
	{
		string HelpKeyword { get; }
		/// <summary>
		/// Opens the page's option group for editing and shows its values.
		/// </summary>
		void LoadToControls();
		/// <summary>
		/// Throws when a control holds a value that cannot be applied.
		/// </summary>
		void ValidateControls();
		void ApplyChanges();
		void DiscardChanges();
	}

	/// <summary>
	/// Decides, for an option group edited in the options grid, how each option shows and edits.
	/// The context is the one passed to the grid's EditOptionGroup. Methods that change values add
	/// the names of other options whose value or text changed as well to optionsToRefresh.
	/// </summary>
	public interface IOptionGroupController
	{
		bool IsVisible(object context, IOptionGroup optionGroup, string optionName);
		bool IsEnabled(object context, IOptionGroup optionGroup, string optionName);
		/// <summary>
		/// Null or empty leaves the option's own text in place; the same holds for the display
		/// text and the description.
		/// </summary>
		string GetName(object context, IOptionGroup optionGroup, string optionName);
		string GetDisplayText(object context, IOptionGroup optionGroup, string optionName);
		string GetDescription(object context, IOptionGroup optionGroup, string optionName);
		object GetValue(object context, IOptionGroup optionGroup, string optionName);
		void SetValue(object context, IOptionGroup optionGroup, string optionName, object value, IList<string> optionsToRefresh);
		/// <summary>
		/// Returns false to keep the old value.
		/// </summary>
		bool OnValueChanging(object context, IOptionGroup optionGroup, string optionName, object newValue, IList<string> optionsToRefresh);
		/// <summary>
		/// Whether the option is edited in a dialog of its own, opened by Edit.
		/// </summary>
		bool HasSpecialEditor(object context, IOptionGroup optionGroup, string optionName);
		/// <summary>
		/// Returns true when the value changed.
		/// </summary>
		bool Edit(object context, IOptionGroup optionGroup, string optionName, IList<string> optionsToRefresh);
	}

	/// <summary>
	/// The look of one kind of element in an editor: its colours.
	/// </summary>
	public class ColoredElement
	{
		private string displayName;
		private Color foreColor;
		private Color backColor;

		public ColoredElement(string displayName, Color foreColor, Color backColor)
		{
			this.displayName = displayName;
			this.foreColor = foreColor;
			this.backColor = backColor;
		}

		public string DisplayName
		{
			get { return displayName; }
			set { displayName = value; }
		}

		public Color ForeColor
		{
			get { return foreColor; }
			set { foreColor = value; }
		}

		public Color BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}

		public virtual ColoredElement Clone()
		{
			return (ColoredElement)MemberwiseClone();
		}
	}

	/// <summary>
	/// An option group holding the font and the element styles of an editor.
	/// </summary>
	public interface IEditorStylesOptionGroup : IOptionGroup
	{
		/// <summary>
		/// Element key to its ColoredElement.
		/// </summary>
		IDictionary Styles { get; }
		string FontName { get; set; }
		float FontSize { get; set; }
		/// <summary>
		/// The default styles, with the default font.
		/// </summary>
		IDictionary GetDefaults(out string fontName, out float fontSize);
	}
}
