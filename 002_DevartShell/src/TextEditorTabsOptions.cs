/*
 * Options page for the text editor's indenting and tab settings, backed by the "Text" option
 * group. LoadToControls opens the group for editing and fills the controls. ValidateControls
 * checks both size fields. ApplyChanges writes the controls back and commits the group, while
 * DiscardChanges closes it without committing. The optionGroup field is set only by
 * LoadToControls, so that call has to come before ApplyChanges.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Data;

using DevExpress.XtraEditors;

using Devart.Shell;
using Devart.Shell.Utils;
using Devart.Shell.Controls;

#endregion

namespace Devart.Shell
{
  public class TextEditorTabsOptions : BaseOptionsControl
  {
    IContainer components;
    Label lbIndenting;
    LineControl lbIndentingPan;
    Label lbTabs;
    LineControl lbTabsPan;
    /// <summary>
    /// The three indent radios share RadioGroupIndex 0 in the designer, so checking one unchecks
    /// the other two.
    /// </summary>
    private CheckEdit rbBlockIndent;
    private CheckEdit rbNoneIndent;
    private CheckEdit rbSmartIndent;
    TextEdit edTabSize;
    Label lbTabSize;
    Panel panel1;
    /// <summary>
    /// Insert spaces and Keep tabs share RadioGroupIndex 1 inside panel1, so they form a pair
    /// separate from the indent radios.
    /// </summary>
    private CheckEdit rbInsertSpaces;
    CheckEdit rbKeepTabs;
    private TextEdit edIndentSize;
    private Label lbIndentSize;

    /// <summary>
    /// Edit handle returned by StartEditGroup; it stays null until LoadToControls runs, and
    /// ApplyChanges needs it set.
    /// </summary>
    IOptionGroup optionGroup;

    public TextEditorTabsOptions()
    {
      InitializeComponent();
      // Runs after InitializeComponent so the resource strings replace the designer's literal
      // texts instead of being overwritten by them.
      InitializeStrings();

      // When the feature is off, the indent size row is hidden and panel1 moves up to keep the
      // same gap below the tab size row. With the designer sizes the gap is 177 - 167 = 10, so
      // panel1 moves from 177 to 142 + 10 = 152.
      if (!ServiceManager.GetService<IShell>().InitParameters.Features.IndentSizeOption)
      {
        int space = panel1.Top - lbIndentSize.Bottom;
        lbIndentSize.Visible = edIndentSize.Visible = false;
        panel1.Top = lbTabSize.Bottom + space;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
          components.Dispose();
      }
      base.Dispose(disposing);
    }

    public override string HelpKeyword
    {
      get { return CommonHelpKeywords.OptionsTextEditorTabs; }
    }

    public override void LoadToControls()
    {
      optionGroup = ServiceManager.Options.StartEditGroup("Text");
      IndentStyle indentStyle = (IndentStyle)optionGroup.GetValue("IndentStyle");
      // Any stored value other than Block or Smart, None included, selects the None radio.
      switch (indentStyle)
      {
        case IndentStyle.Block:
          rbBlockIndent.Checked = true;
          break;
        case IndentStyle.Smart:
          rbSmartIndent.Checked = true;
          break;
        default:
          rbNoneIndent.Checked = true;
          break;
      }

      edTabSize.Text = optionGroup.GetValue("TabSize").ToString();
      edIndentSize.Text = optionGroup.GetValue("IndentSize").ToString();      
      // The stored value must be a boxed bool or the cast throws. When it is false, Insert spaces
      // is checked explicitly because the designer checks neither radio of that pair.
      rbKeepTabs.Checked = (bool) optionGroup.GetValue("KeepTabs");
      if (!rbKeepTabs.Checked)
        rbInsertSpaces.Checked = true;

    }

    public override void ApplyChanges()
    {
      if (rbBlockIndent.Checked)
        optionGroup.SetValue("IndentStyle", IndentStyle.Block);
      else if (rbSmartIndent.Checked)
        optionGroup.SetValue("IndentStyle", IndentStyle.Smart);
      else
        optionGroup.SetValue("IndentStyle", IndentStyle.None);

      // Converts with no range check, because ValidateControls is what holds these fields to 1
      // through 60. Non-numeric text that got this far would throw here.
      optionGroup.SetValue("TabSize", Convert.ToInt32(edTabSize.Text,
        CultureInfo.InvariantCulture));
      optionGroup.SetValue("IndentSize", Convert.ToInt32(edIndentSize.Text, CultureInfo.InvariantCulture));

      optionGroup.SetValue("KeepTabs", rbKeepTabs.Checked);

      // Passing true commits the edits made through optionGroup; DiscardChanges passes false for
      // the same group.
      ServiceManager.Options.FinishEditGroup("Text", true);
    }

    public override void DiscardChanges()
    {
      base.DiscardChanges();

      ServiceManager.Options.FinishEditGroup("Text", false);
    }

    public override void ValidateControls()
    {
      // Each field must parse as an invariant-culture integer from 1 to 60. On failure the
      // offending editor gets focus and a MessageException is thrown with the same text for both
      // fields. For example, "0" or "61" fails the range check and "abc" fails parsing.
      int tabSize = 0;
      try
      {
        tabSize = Convert.ToInt32(edTabSize.Text, CultureInfo.InvariantCulture);
      }
      catch
      {
        edTabSize.Focus();

        throw new MessageException(TextEditorSR.EnterValidTabSize);
      }

      if ((tabSize < 1) || (tabSize > 60))
      {
        edTabSize.Focus();

        throw new MessageException(TextEditorSR.EnterValidTabSize);
      }

      try
      {
        // The tabSize variable is reused here to hold the indent size.
        tabSize = Convert.ToInt32(edIndentSize.Text, CultureInfo.InvariantCulture);
      }
      catch
      {
        edIndentSize.Focus();

        throw new MessageException(TextEditorSR.EnterValidTabSize);
      }

      if ((tabSize < 1) || (tabSize > 60))
      {
        edIndentSize.Focus();

        throw new MessageException(TextEditorSR.EnterValidTabSize);
      }
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.lbIndenting = new System.Windows.Forms.Label();
      this.lbTabs = new System.Windows.Forms.Label();
      this.lbIndentingPan = new Devart.Shell.Controls.LineControl();
      this.lbTabsPan = new Devart.Shell.Controls.LineControl();
      this.rbBlockIndent = new DevExpress.XtraEditors.CheckEdit();
      this.rbNoneIndent = new DevExpress.XtraEditors.CheckEdit();
      this.rbSmartIndent = new DevExpress.XtraEditors.CheckEdit();
      this.edTabSize = new DevExpress.XtraEditors.TextEdit();
      this.lbTabSize = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.rbKeepTabs = new DevExpress.XtraEditors.CheckEdit();
      this.rbInsertSpaces = new DevExpress.XtraEditors.CheckEdit();
      this.edIndentSize = new DevExpress.XtraEditors.TextEdit();
      this.lbIndentSize = new System.Windows.Forms.Label();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // lbIndenting
      // 
      this.lbIndenting.AutoSize = true;
      this.lbIndenting.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbIndenting.Location = new System.Drawing.Point(8, 0);
      this.lbIndenting.Name = "lbIndenting";
      this.lbIndenting.Size = new System.Drawing.Size(0, 13);
      this.lbIndenting.TabIndex = 100;
      this.lbIndenting.Text = "Indenting";
      // 
      // lbIndentingPan
      // 
      this.lbIndentingPan.Location = new System.Drawing.Point(10, 6);
      this.lbIndentingPan.Name = "lbIndentingPan";
      this.lbIndentingPan.Size = new System.Drawing.Size(394, 2);
      this.lbIndentingPan.Vertical = false;
      // 
      // lbTabs
      // 
      this.lbTabs.AutoSize = true;
      this.lbTabs.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbTabs.Location = new System.Drawing.Point(8, 105);
      this.lbTabs.Name = "lbTabs";
      this.lbTabs.Size = new System.Drawing.Size(0, 13);
      this.lbTabs.TabIndex = 100;
      this.lbTabs.Text = "Tabs";
      // 
      // lbTabsPan
      // 
      this.lbTabsPan.Location = new System.Drawing.Point(10, 111);
      this.lbTabsPan.Name = "lbTabsPan";
      this.lbTabsPan.Size = new System.Drawing.Size(394, 2);
      this.lbTabsPan.Vertical = false;
      // 
      // rbBlockIndent
      // 
      this.rbBlockIndent.Checked = true;
      this.rbBlockIndent.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
      this.rbBlockIndent.Properties.RadioGroupIndex = 0;
      this.rbBlockIndent.Location = new System.Drawing.Point(16, 48);
      this.rbBlockIndent.Name = "rbBlockIndent";
      this.rbBlockIndent.Size = new System.Drawing.Size(120, 18);
      this.rbBlockIndent.TabIndex = 102;
      this.rbBlockIndent.TabStop = true;
      this.rbBlockIndent.Text = "&Block";
      // 
      // rbNoneIndent
      // 
      this.rbNoneIndent.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
      this.rbNoneIndent.Properties.RadioGroupIndex = 0;
      this.rbNoneIndent.Location = new System.Drawing.Point(16, 24);
      this.rbNoneIndent.Name = "rbNoneIndent";
      this.rbNoneIndent.Size = new System.Drawing.Size(120, 18);
      this.rbNoneIndent.TabIndex = 101;
      this.rbNoneIndent.Text = "&None";
      // 
      // rbSmartIndent
      // 
      this.rbSmartIndent.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
      this.rbSmartIndent.Properties.RadioGroupIndex = 0;
      this.rbSmartIndent.Location = new System.Drawing.Point(16, 72);
      this.rbSmartIndent.Name = "rbSmartIndent";
      this.rbSmartIndent.Size = new System.Drawing.Size(120, 18);
      this.rbSmartIndent.TabIndex = 103;
      this.rbSmartIndent.Text = "&Smart";
      // 
      // edTabSize
      // 
      this.edTabSize.Location = new System.Drawing.Point(120, 125);
      this.edTabSize.Name = "edTabSize";
      this.edTabSize.Size = new System.Drawing.Size(64, 20);
      this.edTabSize.TabIndex = 107;
      // 
      // lbTabSize
      // 
      this.lbTabSize.AutoSize = true;
      this.lbTabSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbTabSize.Location = new System.Drawing.Point(16, 129);
      this.lbTabSize.Name = "lbTabSize";
      this.lbTabSize.Size = new System.Drawing.Size(0, 13);
      this.lbTabSize.TabIndex = 106;
      this.lbTabSize.Text = "&Tab size:";
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.rbKeepTabs);
      this.panel1.Controls.Add(this.rbInsertSpaces);
      this.panel1.Location = new System.Drawing.Point(16, 177);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(200, 48);
      this.panel1.TabIndex = 115;
      // 
      // rbKeepTabs
      // 
      this.rbKeepTabs.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
      this.rbKeepTabs.Properties.RadioGroupIndex = 1;
      this.rbKeepTabs.Location = new System.Drawing.Point(0, 24);
      this.rbKeepTabs.Name = "rbKeepTabs";
      this.rbKeepTabs.Size = new System.Drawing.Size(200, 24);
      this.rbKeepTabs.TabIndex = 117;
      this.rbKeepTabs.Text = "&Keep tabs";
      // 
      // rbInsertSpaces
      // 
      this.rbInsertSpaces.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
      this.rbInsertSpaces.Properties.RadioGroupIndex = 1;
      this.rbInsertSpaces.Location = new System.Drawing.Point(0, 0);
      this.rbInsertSpaces.Name = "rbInsertSpaces";
      this.rbInsertSpaces.Size = new System.Drawing.Size(168, 24);
      this.rbInsertSpaces.TabIndex = 115;
      this.rbInsertSpaces.Text = "&Insert spaces";
      // 
      // edIndentSize
      // 
      this.edIndentSize.Location = new System.Drawing.Point(120, 150);
      this.edIndentSize.Name = "edIndentSize";
      this.edIndentSize.Size = new System.Drawing.Size(64, 20);
      this.edIndentSize.TabIndex = 109;
      // 
      // lbIndentSize
      // 
      this.lbIndentSize.AutoSize = true;
      this.lbIndentSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbIndentSize.Location = new System.Drawing.Point(16, 154);
      this.lbIndentSize.Name = "lbIndentSize";
      this.lbIndentSize.Size = new System.Drawing.Size(61, 13);
      this.lbIndentSize.TabIndex = 108;
      this.lbIndentSize.Text = "Indent si&ze:";
      // 
      // TextEditorTabsOptions
      // 
      this.Controls.Add(this.edIndentSize);
      this.Controls.Add(this.lbIndentSize);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.edTabSize);
      this.Controls.Add(this.lbTabSize);
      this.Controls.Add(this.rbBlockIndent);
      this.Controls.Add(this.rbNoneIndent);
      this.Controls.Add(this.rbSmartIndent);
      this.Controls.Add(this.lbIndenting);
      this.Controls.Add(this.lbTabs);
      this.Controls.Add(this.lbIndentingPan);
      this.Controls.Add(this.lbTabsPan);
      this.Name = "TextEditorTabsOptions";
      this.Size = new System.Drawing.Size(408, 292);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    private void InitializeStrings()
    {
      lbIndenting.Text = TextEditorRes.TextEditorTabsOptions_lbIndenting_Text;
      lbTabs.Text = TextEditorRes.TextEditorTabsOptions_lbTabs_Text;
      rbBlockIndent.Text = TextEditorRes.TextEditorTabsOptions_rbBlockIndent_Text;
      rbNoneIndent.Text = TextEditorRes.TextEditorTabsOptions_rbNoneIndent_Text;
      rbSmartIndent.Text = TextEditorRes.TextEditorTabsOptions_rbSmartIndent_Text;
      lbTabSize.Text = TextEditorRes.TextEditorTabsOptions_lbTabSize_Text;
      rbKeepTabs.Text = TextEditorRes.TextEditorTabsOptions_rbKeepTabs_Text;
      rbInsertSpaces.Text = TextEditorRes.TextEditorTabsOptions_rbInsertSpaces_Text;
      lbIndentSize.Text = TextEditorRes.TextEditorTabsOptions_lbIndentSize_Text;
    }
  }
}
