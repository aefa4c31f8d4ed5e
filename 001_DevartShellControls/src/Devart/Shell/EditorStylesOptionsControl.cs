/*
 * Base options page that edits the font and the per-element foreground and background colours of
 * an editor style group. LoadToControls opens the group for editing and copies each style into
 * items as a clone. Colour, font and size edits then change only that copy and the current font
 * fields. ApplyChanges writes them back and closes the edit as accepted, while DiscardChanges
 * closes it as rejected. LoadToControls must run before the other handlers, since they read
 * optionGroup and items. The internalChange flag lets code move the font combo without the family
 * handler reacting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using Devart.Shell.Controls;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	/// <summary>
	/// Defines the base control for Edit Styles.
	/// </summary>
	public abstract class EditorStylesOptionsControl : BaseOptionsControl
	{
        private DevExpress.XtraEditors.SimpleButton btDefaults;
        /// <summary>
        /// The font family selector.
        /// </summary>
        protected DevExpress.XtraEditors.ComboBoxEdit cbFontFamily;
        /// <summary>
        /// The label that shows the font sample.
        /// </summary>
        protected Label lbFontSample;
        private DevExpress.XtraEditors.ComboBoxEdit cbSize;
        private IContainer components;
        /// <summary>
        /// The list of display items.
        /// </summary>
        protected DevExpress.XtraEditors.ListBoxControl lbItems;
        /// <summary>
        /// The foreground color editor.
        /// </summary>
        protected DevExpress.XtraEditors.ColorEdit cbForeColor;
        /// <summary>
        /// The background color editor.
        /// </summary>
        protected DevExpress.XtraEditors.ColorEdit cbBackColor;
        private Label lbFontSize;
        private Label lbDisplayItems;
        /// <summary>
        /// The foreground color caption.
        /// </summary>
        protected Label lbForeColor;
        /// <summary>
        /// The background color caption.
        /// </summary>
        protected Label lbBackColor;
        private Label lbFontSampleSignature;
        /// <summary>
        /// The font name caption.
        /// </summary>
        protected Label lbFontName;

        /// <summary>
        /// Backing store for the Items property.
        /// </summary>
        protected SortedList<string, ColoredElement> items;
        /// <summary>
        /// Represents the current name of the font.
        /// </summary>
        protected string currentFontName;
        /// <summary>
        /// Represents the current size of the font.
        /// </summary>
        protected int currentFontSize;
        /// <summary>
        /// Group opened by LoadToControls through StartEditGroup and closed by ApplyChanges or
        /// DiscardChanges; it stays null until LoadToControls runs.
        /// </summary>
        private IEditorStylesOptionGroup optionGroup;

        /// <summary>
        /// Indicates that a change is made internally and the change handlers should not react.
        /// </summary>
        protected bool internalChange;

        /// <summary>
        /// Represents the last font family.
        /// </summary>
        protected string lastFamily = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorStylesOptionsControl"/> class.
        /// </summary>
        public EditorStylesOptionsControl()
		{
			// InitializeStrings overwrites the designer captions with resource strings, so the
			// labels must already exist.
			InitializeComponent();
			InitializeStrings();
			// Only families that offer regular, bold, italic and bold-italic are listed.
			foreach (FontFamily family in FontFamily.Families)
				if (IsFontSupported(family))
					cbFontFamily.Properties.Items.Add(family.Name);
			// The first family is selected before the handler is subscribed and with
			// internalChange set, so neither currentFontName nor the sample changes here.
			UpdateCbFontSelectedIndex(0, false);
			// The combo offers sizes 6 to 24, while ValidateSize accepts any typed size from 4 to
			// 128.
			for (int i = 6; i <= 24; i++)
				cbSize.Properties.Items.Add(i);

			cbFontFamily.SelectedIndexChanged += new EventHandler(cbFontFamily_SelectedIndexChanged);
		}

		/// <summary>
		/// Releases all resources.
		/// </summary>
		/// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// A family is accepted only if all four style combinations are available; a family missing
        /// any of them is left out of the combo.
        /// </summary>
        private bool IsFontSupported(FontFamily family)
		{
			return family.IsStyleAvailable(FontStyle.Regular) &&
				family.IsStyleAvailable(FontStyle.Bold) &&
				family.IsStyleAvailable(FontStyle.Italic) &&
				family.IsStyleAvailable(FontStyle.Bold | FontStyle.Italic);
		}

        /// <summary>
        /// Updates the font selection index.
        /// </summary>
        /// <param name="index">The index to set the selected item to.</param>
        /// <param name="turnOnChangedEvent">If <b>true</b> - a changed event will be turned on.</param>
        protected void UpdateCbFontSelectedIndex(int index, bool turnOnChangedEvent)
        {
            // When turnOnChangedEvent is false, the flag makes cbFontFamily_SelectedIndexChanged
            // return at once. The finally block clears the flag even if the setter throws, so
            // later user changes are still handled.
            internalChange = !turnOnChangedEvent;
            try
            {
                cbFontFamily.SelectedIndex = index;
            }
            finally
            {
                internalChange = false;
            }
        }

		/// <summary>
		/// Populates the controls with information from the <see cref="BaseControl.Options"/> property of the <see cref="BaseOptionsControl.OptionsService"/>.
		/// </summary>
		public override void LoadToControls()
		{
			// The handler is detached so that filling the list box raises no key lookups while
			// items is being rebuilt.
			lbItems.SelectedIndexChanged -= new EventHandler(this.lbItemsSelectedIndexChanged);
            optionGroup = (IEditorStylesOptionGroup)ServiceManager.Options.StartEditGroup(OptionGroupId);
            items = new SortedList<string, ColoredElement>(optionGroup.Styles.Count);
            foreach (System.Collections.DictionaryEntry entry in optionGroup.Styles)
                items.Add((string)entry.Key, ((ColoredElement)entry.Value).Clone());
			currentFontName = optionGroup.FontName;
			currentFontSize = Convert.ToInt32(optionGroup.FontSize);
            // The list box is filled only on the first load; later loads keep its existing
            // entries.
            if (lbItems.Items.Count == 0)
            {
                foreach (ColoredElement element in items.Values)
                    lbItems.Items.Add(element.DisplayName);
            }
            lbItems.SelectedIndexChanged += new EventHandler(this.lbItemsSelectedIndexChanged);
            // The handler is also called directly because setting SelectedIndex to 0 raises no
            // event when it is already 0. The colour editors and sample must still show the
            // freshly loaded clones.
            lbItems.SelectedIndex = 0;
			lbItemsSelectedIndexChanged(null, null);
			// When a combo item matches, passing true lets the family handler take it as
			// currentFontName and redraw. Otherwise the saved name is kept.
			int fontIndex = FindComboBoxIndexByString(cbFontFamily, currentFontName);
			UpdateCbFontSelectedIndex(fontIndex, fontIndex >= 0);
            // The size is written in invariant format, matching the parsing in ValidateSize.
            cbSize.Text = currentFontSize.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Updates information from this control in the <see cref="BaseControl.Options"/> property of the <see cref="BaseOptionsControl.OptionsService"/> to accepted.
		/// </summary>
		public override void ApplyChanges()
		{
            // Every key in items is written back before the group is closed as accepted, including
            // entries replaced by btDefaultsClick.
            foreach (string key in items.Keys)
                optionGroup.Styles[key] = items[key];

            optionGroup.FontName = currentFontName;
            optionGroup.FontSize = currentFontSize;
            ServiceManager.Options.FinishEditGroup(OptionGroupId, true);
        }

		/// <summary>
		/// Discards the changes that were made in the children options controls.
		/// </summary>
		public override void DiscardChanges()
		{
            base.DiscardChanges();
            // Passing false ends the edit session opened in LoadToControls without keeping the
            // edits.
            ServiceManager.Options.FinishEditGroup(OptionGroupId, false);
        }

        /// <summary>
        /// Returns the current element key.
        /// </summary>
        protected string GetCurrentElementKey()
        {
            // The list box sorts by display name and items sorts by key, so positions don't line
            // up and the key is found by matching the display name. The method returns null when
            // nothing is loaded or no name matches. With duplicate display names, the first key in
            // key order wins.
            string ed = (string) lbItems.SelectedItem;
            if (items == null)
                return null;
            foreach (KeyValuePair<string, ColoredElement> pair in items)
            {
                if (string.Compare(ed, pair.Value.DisplayName, StringComparison.CurrentCulture) == 0)
                    return pair.Key;
            }
            
            return null;
        }
        
        /// <summary>
        /// Draws the font choosed.
        /// </summary>
		protected virtual void DrawFont()
		{
            WinUtils.FixFPU();
            try
            {
                lbFontSample.Font = new Font(currentFontName, currentFontSize);
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException from the Font constructor, such as for a size of zero or
                // less, is rethrown as a MessageException with the original as its inner
                // exception.
                throw new MessageException(ex.Message, ex);
            }
		}

        /// <summary>
        /// Occurs when changing the font family selection.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void cbFontFamily_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns while a programmatic selection or this handler's own redraw is in progress.
            // Setting the flag during the update makes any re-entrant selection change return at
            // once.
            if (internalChange)
                return;
            try
            {
                internalChange = true;
                WinUtils.FixFPU();
                currentFontName = (string)cbFontFamily.SelectedItem;
                DrawFont();
            }
            finally
            {
                internalChange = false;
            }
        }

        /// <summary>
        /// Occurs when changing the selection of the list.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void lbItemsSelectedIndexChanged(object sender, EventArgs e)
		{
            // Shows the selected element's colours and redraws the sample. Setting the colour
            // editors can raise their change handlers, which write the same values back.
            ColoredElement element = items[GetCurrentElementKey()];
            cbForeColor.Color = element.ForeColor;
            cbBackColor.Color = element.BackColor;
			DrawFont();
            lbFontSample.Invalidate();
		}

		private void InitializeComponent()
		{
			this.cbSize = new DevExpress.XtraEditors.ComboBoxEdit();
			this.lbFontSize = new Label();
			this.btDefaults = new DevExpress.XtraEditors.SimpleButton();
			this.cbForeColor = new DevExpress.XtraEditors.ColorEdit();
			this.lbItems = new DevExpress.XtraEditors.ListBoxControl();
			this.cbFontFamily = new DevExpress.XtraEditors.ComboBoxEdit();
			this.lbFontSample = new Label();
			this.cbBackColor = new DevExpress.XtraEditors.ColorEdit();
			this.lbDisplayItems = new Label();
			this.lbForeColor = new Label();
			this.lbBackColor = new Label();
			this.lbFontSampleSignature = new Label();
			this.lbFontName = new Label();
			((ISupportInitialize)(this.cbSize.Properties)).BeginInit();
			((ISupportInitialize)(this.cbFontFamily.Properties)).BeginInit();
			((ISupportInitialize)(this.cbForeColor.Properties)).BeginInit();
			((ISupportInitialize)(this.cbBackColor.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// cbSize
			// 
			this.cbSize.Location = new Point(232, 16);
			this.cbSize.Name = "cbSize";
			this.cbSize.Size = new Size(64, 21);
			this.cbSize.TabIndex = 25;
			this.cbSize.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
			this.cbSize.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
			this.cbSize.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbSize.Validating += new CancelEventHandler(this.cbSizeValidating);
			this.cbSize.SelectedIndexChanged += new EventHandler(this.cbSizeSelectedIndexChanged);
			// 
			// lbFontSize
			// 
			this.lbFontSize.AutoSize = true;
			this.lbFontSize.FlatStyle = FlatStyle.System;
			this.lbFontSize.Location = new Point(232, 0);
			this.lbFontSize.Name = "lbFontSize";
			this.lbFontSize.Size = new Size(29, 16);
			this.lbFontSize.TabIndex = 24;
			this.lbFontSize.Text = "&Size:";
			// 
			// btDefaults
			// 
			this.btDefaults.Location = new Point(304, 16);
			this.btDefaults.Name = "btDefaults";
			this.btDefaults.Size = new Size(80, 23);
			this.btDefaults.TabIndex = 26;
			this.btDefaults.Click += new EventHandler(this.btDefaultsClick);
			this.btDefaults.Text = "&Use Defaults";
			// 
			// cbForeColor
			// 
			this.cbForeColor.EditValue = Color.Empty;
			this.cbForeColor.Location = new Point(232, 65);
			this.cbForeColor.Name = "cbForeColor";
			this.cbForeColor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbForeColor.Size = new Size(152, 20);
			this.cbForeColor.TabIndex = 32;
			this.cbForeColor.EditValueChanged += new EventHandler(this.cbForeColorEditValueChanged);
			// 
			// lbItems
			// 
			this.lbItems.Location = new Point(8, 65);
			this.lbItems.Name = "lbItems";
			this.lbItems.Size = new Size(200, 121);
			this.lbItems.TabIndex = 28;
			this.lbItems.SortOrder = SortOrder.Ascending;
			// 
			// cbFontFamily
			// 
			this.cbFontFamily.Location = new Point(8, 16);
			this.cbFontFamily.Name = "cbFontFamily";
			this.cbFontFamily.Size = new Size(200, 21);
			this.cbFontFamily.TabIndex = 22;
			this.cbFontFamily.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
			this.cbFontFamily.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
			this.cbFontFamily.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			// 
			// lbFontSample
			// 
			this.lbFontSample.BackColor = Color.White;
			this.lbFontSample.BorderStyle = BorderStyle.FixedSingle;
			this.lbFontSample.Location = new Point(8, 213);
			this.lbFontSample.Name = "lbFontSample";
			this.lbFontSample.Size = new Size(384, 48);
			this.lbFontSample.TabIndex = 23;
			this.lbFontSample.TextAlign = ContentAlignment.MiddleCenter;
			this.lbFontSample.Text = "AaBbCcXxYyZz";
			// 
			// cbBackColor
			// 
			this.cbBackColor.EditValue = Color.Empty;
			this.cbBackColor.Location = new Point(232, 113);
			this.cbBackColor.Name = "cbBackColor";
			this.cbBackColor.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbBackColor.Size = new Size(152, 20);
			this.cbBackColor.TabIndex = 34;
			this.cbBackColor.ColorChanged += new EventHandler(this.cbBackColorColorChanged);
			// 
			// lbDisplayItems
			// 
			this.lbDisplayItems.AutoSize = true;
			this.lbDisplayItems.FlatStyle = FlatStyle.System;
			this.lbDisplayItems.Location = new Point(8, 49);
			this.lbDisplayItems.Name = "lbDisplayItems";
			this.lbDisplayItems.Size = new Size(75, 16);
			this.lbDisplayItems.TabIndex = 27;
			this.lbDisplayItems.Text = "&Display items:";
			// 
			// lbForeColor
			// 
			this.lbForeColor.AutoSize = true;
			this.lbForeColor.FlatStyle = FlatStyle.System;
			this.lbForeColor.Location = new Point(232, 49);
			this.lbForeColor.Name = "lbForeColor";
			this.lbForeColor.Size = new Size(87, 16);
			this.lbForeColor.TabIndex = 31;
			this.lbForeColor.Text = "Item fo&reground:";
			// 
			// lbBackColor
			// 
			this.lbBackColor.AutoSize = true;
			this.lbBackColor.FlatStyle = FlatStyle.System;
			this.lbBackColor.Location = new Point(232, 97);
			this.lbBackColor.Name = "lbBackColor";
			this.lbBackColor.Size = new Size(92, 16);
			this.lbBackColor.TabIndex = 33;
			this.lbBackColor.Text = "Item bac&kground:";
			// 
			// lbFontSampleSignature
			// 
			this.lbFontSampleSignature.AutoSize = true;
			this.lbFontSampleSignature.FlatStyle = FlatStyle.System;
			this.lbFontSampleSignature.Location = new Point(8, 196);
			this.lbFontSampleSignature.Name = "lbFontSampleSignature";
			this.lbFontSampleSignature.Size = new Size(46, 16);
			this.lbFontSampleSignature.TabIndex = 35;
			this.lbFontSampleSignature.Text = "Sample:";
			// 
			// lbFontName
			// 
			this.lbFontName.AutoSize = true;
			this.lbFontName.FlatStyle = FlatStyle.System;
			this.lbFontName.Location = new Point(8, 0);
			this.lbFontName.Name = "lbFontName";
			this.lbFontName.Size = new Size(219, 16);
			this.lbFontName.TabIndex = 21;
			this.lbFontName.Text = "&Font:";
			// 
			// EditorStylesOptionsControl
			// 
			this.Controls.Add(this.cbSize);
			this.Controls.Add(this.lbFontSize);
			this.Controls.Add(this.btDefaults);
			this.Controls.Add(this.cbForeColor);
			this.Controls.Add(this.lbItems);
			this.Controls.Add(this.cbFontFamily);
			this.Controls.Add(this.lbFontSample);
			this.Controls.Add(this.cbBackColor);
			this.Controls.Add(this.lbDisplayItems);
			this.Controls.Add(this.lbForeColor);
			this.Controls.Add(this.lbBackColor);
			this.Controls.Add(this.lbFontSampleSignature);
			this.Controls.Add(this.lbFontName);
			this.Name = "StyleEditorFontColorsOptions";
			this.Size = new Size(400, 271);
			((ISupportInitialize)(this.cbSize.Properties)).EndInit();
			((ISupportInitialize)(this.cbFontFamily.Properties)).EndInit();
			((ISupportInitialize)(this.cbForeColor.Properties)).EndInit();
			((ISupportInitialize)(this.cbBackColor.Properties)).EndInit();
			this.ResumeLayout(false);
		}
                
		private void InitializeStrings()
		{
            lbFontSize.Text = ControlsRes.EditorStylesOptionsControl_lbFontSize_Text;
            btDefaults.Text = ControlsRes.EditorStylesOptionsControl_btDefaults_Text;
            lbFontSample.Text = ControlsRes.EditorStylesOptionsControl_lbFontSample_Text;
            lbDisplayItems.Text = ControlsRes.EditorStylesOptionsControl_lbDisplayItems_Text;
            lbForeColor.Text = ControlsRes.EditorStylesOptionsControl_lbForeColor_Text;
            lbBackColor.Text = ControlsRes.EditorStylesOptionsControl_lbBackColor_Text;
            lbFontSampleSignature.Text = ControlsRes.EditorStylesOptionsControl_lbFontSampleSignature_Text;
            lbFontName.Text = ControlsRes.EditorStylesOptionsControl_lbFontName_Text;
		}

		private void cbForeColorEditValueChanged(object sender, EventArgs e)
		{
            ColoredElement element = items[GetCurrentElementKey()];
            // The chosen colour goes into the element, which is stored back under the same key.
            // The sample text takes the colour at once.
            element.ForeColor = cbForeColor.Color;
            lbFontSample.ForeColor = cbForeColor.Color;
            items[GetCurrentElementKey()] = element;
		}

		private void cbBackColorColorChanged(object sender, EventArgs e)
		{
			ColoredElement element = items[GetCurrentElementKey()];
			element.BackColor = cbBackColor.Color;
			// The sample background goes back to white and takes the chosen colour only when that
			// colour is neither Transparent nor Empty. The element keeps the chosen value either
			// way.
			lbFontSample.BackColor = Color.White;
			if (cbBackColor.Color != Color.Transparent && cbBackColor.Color != Color.Empty)
				lbFontSample.BackColor = cbBackColor.Color;
			items[GetCurrentElementKey()] = element;
		}

		private void cbSizeValidating(object sender, CancelEventArgs e)
		{
			ValidateSize();
		}

        private void cbSizeSelectedIndexChanged(object sender, EventArgs e)
		{
			ValidateSize();
		}

		private void ValidateSize()
		{
			// The text is cut after its last digit, so "12 pt" gives "12". With no digit the piece
			// is empty, and int.Parse throws a FormatException that is caught below.
			string font_point_size = cbSize.Text.Substring(0, 1 + cbSize.Text.LastIndexOfAny(new char[] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'}));
			try
			{
				int font_size = int.Parse(font_point_size, CultureInfo.InvariantCulture);
				// Sizes outside 4..128 are ignored, and currentFontSize keeps its previous value.
				if (font_size < 4 || font_size > 128)
					return;
				currentFontSize = font_size;
				// Rewriting the text leaves only the number, so "12 pt" becomes "12".
				cbSize.Text = currentFontSize.ToString(CultureInfo.InvariantCulture);
				DrawFont();
			}	
			catch (FormatException)	{}
			catch (OverflowException) {}
		}

		private void btDefaultsClick(object sender, EventArgs e)
		{
            float fontSize;
            // The default font name lands directly in currentFontName, and the float size is
            // truncated, so 9.75 becomes 9.
            IDictionary defaults = optionGroup.GetDefaults(out currentFontName, out fontSize);
            currentFontSize = (int)fontSize;
			// Passing true lets the family handler take the matched combo item as currentFontName
			// and redraw the sample.
			UpdateCbFontSelectedIndex(FindComboBoxIndexByString(cbFontFamily, currentFontName), true);
            cbSize.Text = currentFontSize.ToString(CultureInfo.InvariantCulture);
			// Default elements replace entries by key, and keys absent from the defaults keep
			// their edited values. The selected element's colours are then shown again.
			foreach (System.Collections.DictionaryEntry en in defaults)
                items[(string)en.Key] = (ColoredElement)en.Value;
			lbItemsSelectedIndexChanged(null, null);
		}

		private int FindComboBoxIndexByString(DevExpress.XtraEditors.ComboBoxEdit cbEdit, string template)
		{
			// Returns the index of the first item whose text starts with template, using a
			// culture-sensitive IndexOf, or -1 if there is none. For example, "Courier" matches
			// "Courier New" if that item comes first.
			for (int i = 0; i < cbEdit.Properties.Items.Count; i ++)
			{
				string val = cbEdit.Properties.Items[i].ToString();

				if (val.IndexOf(template) == 0)
					return i;
			}

			return -1;
		}
	}
}
