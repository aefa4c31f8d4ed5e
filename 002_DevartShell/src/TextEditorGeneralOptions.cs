/*
 * Options page for general text editor settings that binds each check box to a boolean in the
 * "Text" option group. LoadToControls opens the group with StartEditGroup and keeps it in
 * optionGroup, so it must run before ApplyChanges. ApplyChanges writes every box back and closes
 * the group with true, while DiscardChanges closes it with false. Two boxes depend on others: the
 * char-typed box is enabled only with auto list, and hide-if-empty only with the navigation bar.
 * Without the advanced options feature, the constructor hides the completion and scrollbar boxes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Devart.Shell.Utils;
using Devart.Shell.Controls;

namespace Devart.Shell {
  public class TextEditorGeneralOptions : BaseOptionsControl {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;
    private Label lbSettings;
    private LineControl lbSettingsPan;
    private CheckEdit chkVirtualWhitespace;
    private CheckEdit chkBracketMatching;
    private Label lbDisplay;
    private LineControl lbDisplayPan;
    private CheckEdit chkLineNumbers;
    private CheckEdit chkIndicatorMargin;
    private CheckEdit chkVScroll;
    private CheckEdit chkHScroll;
    private CheckEdit chkNavigationBar;
    private CheckEdit chkHideNavigationBarIfEmpty;
    private Label lbStatementCompletion;
    private LineControl lbStatementCompletionPan;
    private CheckEdit chkAutoList;
    private CheckEdit chkCharTyped;
    private CheckEdit chkParameterInfo;
    private CheckEdit chkQuickInfo;
    /// <summary>
    /// Group returned by StartEditGroup in LoadToControls; it is null until then.
    /// </summary>
    private IOptionGroup optionGroup;

    public TextEditorGeneralOptions() {
      InitializeComponent();
      InitializeStrings();

      // The completion options are removed and the rest moved up first, and only then are the
      // scrollbar boxes hidden. The scroll boxes are still visible during the move, so they shift
      // up with the other controls.
      if(!ServiceManager.GetService<IShell>().InitParameters.Features.AdvancedTextEditorOptions) {
        HideCompletionOptionsAndAlignToTop();
        HideScrollsOptions();
      }
    }
    protected override void Dispose(bool disposing) {
      if(disposing)
        if(components != null) components.Dispose();
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.lbDisplay = new System.Windows.Forms.Label();
      this.lbSettings = new System.Windows.Forms.Label();
      this.lbSettingsPan = new Devart.Shell.Controls.LineControl();
      this.chkVirtualWhitespace = new DevExpress.XtraEditors.CheckEdit();
      this.chkBracketMatching = new DevExpress.XtraEditors.CheckEdit();
      this.chkIndicatorMargin = new DevExpress.XtraEditors.CheckEdit();
      this.chkVScroll = new DevExpress.XtraEditors.CheckEdit();
      this.chkHScroll = new DevExpress.XtraEditors.CheckEdit();
      this.lbDisplayPan = new Devart.Shell.Controls.LineControl();
      this.chkLineNumbers = new DevExpress.XtraEditors.CheckEdit();
      this.chkAutoList = new DevExpress.XtraEditors.CheckEdit();
      this.chkCharTyped = new DevExpress.XtraEditors.CheckEdit();
      this.chkParameterInfo = new DevExpress.XtraEditors.CheckEdit();
      this.chkQuickInfo = new DevExpress.XtraEditors.CheckEdit();
      this.lbStatementCompletionPan = new Devart.Shell.Controls.LineControl();
      this.lbStatementCompletion = new System.Windows.Forms.Label();
      this.chkNavigationBar = new DevExpress.XtraEditors.CheckEdit();
      this.chkHideNavigationBarIfEmpty = new DevExpress.XtraEditors.CheckEdit();
      this.SuspendLayout();
      // 
      // lbSettings
      // 
      this.lbSettings.AutoSize = true;
      this.lbSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbSettings.Location = new System.Drawing.Point(8, 112);
      this.lbSettings.Name = "lbSettings";
      this.lbSettings.Size = new System.Drawing.Size(0, 13);
      this.lbSettings.TabIndex = 100;
      this.lbSettings.Text = "Settings";
      // 
      // lbSettingsPan
      // 
      this.lbSettingsPan.Location = new System.Drawing.Point(10, 118);
      this.lbSettingsPan.Name = "lbTextSettingsPan";
      this.lbSettingsPan.Size = new System.Drawing.Size(394, 2);
      this.lbSettingsPan.Vertical = false;
      // 
      // chkVirtualWhitespace
      // 
      this.chkVirtualWhitespace.Location = new System.Drawing.Point(16, 128);
      this.chkVirtualWhitespace.Name = "chkVirtualWhitespace";
      this.chkVirtualWhitespace.Size = new System.Drawing.Size(152, 18);
      this.chkVirtualWhitespace.TabIndex = 5;
      this.chkVirtualWhitespace.Text = "Vi&rtual white space";
      // 
      // chkBracketMatching
      // 
      this.chkBracketMatching.Location = new System.Drawing.Point(16, 152);
      this.chkBracketMatching.Name = "chkBracketMatching";
      this.chkBracketMatching.Size = new System.Drawing.Size(216, 18);
      this.chkBracketMatching.TabIndex = 6;
      this.chkBracketMatching.Text = "&Bracket matching";
      // 
      // chkIndicatorMargin
      // 
      this.chkIndicatorMargin.Location = new System.Drawing.Point(16, 215);
      this.chkIndicatorMargin.Name = "chkIndicatorMargin";
      this.chkIndicatorMargin.Size = new System.Drawing.Size(144, 18);
      this.chkIndicatorMargin.TabIndex = 8;
      this.chkIndicatorMargin.Text = "&Indicator margin";
      // 
      // chkVScroll
      // 
      this.chkVScroll.Location = new System.Drawing.Point(16, 238);
      this.chkVScroll.Name = "chkVScroll";
      this.chkVScroll.Size = new System.Drawing.Size(216, 18);
      this.chkVScroll.TabIndex = 9;
      this.chkVScroll.Text = "&Vertical scrollbar";
      // 
      // chkHScroll
      // 
      this.chkHScroll.Location = new System.Drawing.Point(16, 263);
      this.chkHScroll.Name = "chkHScroll";
      this.chkHScroll.Size = new System.Drawing.Size(216, 16);
      this.chkHScroll.TabIndex = 10;
      this.chkHScroll.Text = "&Horizontal scrollbar";
      // 
      // lbDisplay
      // 
      this.lbDisplay.AutoSize = true;
      this.lbDisplay.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbDisplay.Location = new System.Drawing.Point(8, 176);
      this.lbDisplay.Name = "lbDisplay";
      this.lbDisplay.Size = new System.Drawing.Size(0, 13);
      this.lbDisplay.TabIndex = 100;
      this.lbDisplay.Text = "Display";
      // 
      // lbDisplayPan
      // 
      this.lbDisplayPan.Location = new System.Drawing.Point(10, 182);
      this.lbDisplayPan.Name = "lbDisplayPan";
      this.lbDisplayPan.Size = new System.Drawing.Size(394, 2);
      this.lbDisplayPan.Vertical = false;
      // 
      // chkLineNumbers
      // 
      this.chkLineNumbers.Location = new System.Drawing.Point(16, 192);
      this.chkLineNumbers.Name = "chkLineNumbers";
      this.chkLineNumbers.Size = new System.Drawing.Size(144, 18);
      this.chkLineNumbers.TabIndex = 7;
      this.chkLineNumbers.Text = "&Line numbers";
      // 
      // chkAutoList
      // 
      this.chkAutoList.Location = new System.Drawing.Point(16, 16);
      this.chkAutoList.Name = "chkAutoList";
      this.chkAutoList.Size = new System.Drawing.Size(344, 18);
      this.chkAutoList.TabIndex = 1;
      this.chkAutoList.Text = "&Auto list members";
      this.chkAutoList.CheckedChanged += new System.EventHandler(this.chkAutoList_CheckedChanged);
      // 
      // chkCharTyped
      // 
      this.chkCharTyped.Location = new System.Drawing.Point(32, 40);
      this.chkCharTyped.Name = "chkCharTyped";
      this.chkCharTyped.Size = new System.Drawing.Size(400, 18);
      this.chkCharTyped.TabIndex = 2;
      this.chkCharTyped.Text = "&Show completion list after a character is typed";
      // 
      // chkParameterInfo
      // 
      this.chkParameterInfo.Location = new System.Drawing.Point(16, 65);
      this.chkParameterInfo.Name = "chkParameterInfo";
      this.chkParameterInfo.Size = new System.Drawing.Size(208, 16);
      this.chkParameterInfo.TabIndex = 3;
      this.chkParameterInfo.Text = "&Parameter information";
      // 
      // chkQuickInfo
      // 
      this.chkQuickInfo.Location = new System.Drawing.Point(16, 88);
      this.chkQuickInfo.Name = "chkQuickInfo";
      this.chkQuickInfo.Size = new System.Drawing.Size(208, 16);
      this.chkQuickInfo.TabIndex = 4;
      this.chkQuickInfo.Text = "&Quick information";
      // 
      // lbStatementCompletionPan
      // 
      this.lbStatementCompletionPan.Location = new System.Drawing.Point(10, 6);
      this.lbStatementCompletionPan.Name = "lbAdvancePan";
      this.lbStatementCompletionPan.Size = new System.Drawing.Size(394, 2);
      this.lbStatementCompletionPan.Vertical = false;
      // 
      // lbStatementCompletion
      // 
      this.lbStatementCompletion.AutoSize = true;
      this.lbStatementCompletion.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lbStatementCompletion.Location = new System.Drawing.Point(8, 0);
      this.lbStatementCompletion.Name = "lbStatementCompletion";
      this.lbStatementCompletion.Size = new System.Drawing.Size(111, 13);
      this.lbStatementCompletion.TabIndex = 108;
      this.lbStatementCompletion.Text = "Statement completion";
      // 
      // chkNavigationBar
      // 
      this.chkNavigationBar.Location = new System.Drawing.Point(166, 192);
      this.chkNavigationBar.Name = "chkNavigationBar";
      this.chkNavigationBar.Size = new System.Drawing.Size(216, 18);
      this.chkNavigationBar.CheckedChanged += new System.EventHandler(this.chkNavigationBar_CheckedChanged);
      this.chkNavigationBar.TabIndex = 112;
      this.chkNavigationBar.Text = "&Navigation bar";
      // 
      // chkHideNavigationBarIfEmpty
      // 
      this.chkHideNavigationBarIfEmpty.Location = new System.Drawing.Point(182, 215);
      this.chkHideNavigationBarIfEmpty.Name = "chkHideNavigationBarIfEmpty";
      this.chkHideNavigationBarIfEmpty.Size = new System.Drawing.Size(216, 18);
      this.chkHideNavigationBarIfEmpty.TabIndex = 113;
      this.chkHideNavigationBarIfEmpty.Text = "Hide if &empty";
      // 
      // TextEditorGeneralOptions
      // 
      this.Controls.Add(this.chkNavigationBar);
      this.Controls.Add(this.chkHideNavigationBarIfEmpty);
      this.Controls.Add(this.lbStatementCompletion);
      this.Controls.Add(this.lbDisplay);
      this.Controls.Add(this.lbSettings);
      this.Controls.Add(this.lbStatementCompletionPan);
      this.Controls.Add(this.lbSettingsPan);
      this.Controls.Add(this.lbDisplayPan);
      this.Controls.Add(this.chkQuickInfo);
      this.Controls.Add(this.chkParameterInfo);
      this.Controls.Add(this.chkAutoList);
      this.Controls.Add(this.chkCharTyped);
      this.Controls.Add(this.chkVirtualWhitespace);
      this.Controls.Add(this.chkBracketMatching);
      this.Controls.Add(this.chkIndicatorMargin);
      this.Controls.Add(this.chkVScroll);
      this.Controls.Add(this.chkHScroll);
      this.Controls.Add(this.chkLineNumbers);
      this.Name = "TextEditorGeneralOptions";
      this.Size = new System.Drawing.Size(408, 304);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    private void InitializeStrings() {
      this.lbDisplay.Text = TextEditorRes.TextEditorGeneralOptions_lbDisplay_Text;  
      this.lbSettings.Text = TextEditorRes.TextEditorGeneralOptions_lbSettings_Text;
      this.chkVirtualWhitespace.Text = TextEditorRes.TextEditorGeneralOptions_chkVirtualWhitespace_Text;
      this.chkBracketMatching.Text = TextEditorRes.TextEditorGeneralOptions_chkBracketMatching_Text;
      this.chkIndicatorMargin.Text = TextEditorRes.TextEditorGeneralOptions_chkIndicatorMargin_Text;
      this.chkVScroll.Text = TextEditorRes.TextEditorGeneralOptions_chkVScroll_Text;
      this.chkHScroll.Text = TextEditorRes.TextEditorGeneralOptions_chkHScroll_Text;
      this.chkLineNumbers.Text = TextEditorRes.TextEditorGeneralOptions_chkLineNumbers_Text;
      this.chkAutoList.Text = TextEditorRes.TextEditorGeneralOptions_chkAutoList_Text;
      this.chkCharTyped.Text = TextEditorRes.TextEditorGeneralOptions_chkCharTyped_Text;
      this.chkParameterInfo.Text = TextEditorRes.TextEditorGeneralOptions_chkParameterInfo_Text;
      this.chkQuickInfo.Text = TextEditorRes.TextEditorGeneralOptions_chkQuickInfo_Text;
      this.lbStatementCompletion.Text = TextEditorRes.TextEditorGeneralOptions_lbStatementCompletion_Text;
      this.chkNavigationBar.Text = TextEditorRes.TextEditorGeneralOptions_chkNavigationBar_Text;
      this.chkHideNavigationBarIfEmpty.Text = TextEditorRes.TextEditorGeneralOptions_chkHideNavigationBarIfEmpty_Text;
    }

    #endregion

    public override string HelpKeyword { get { return Devart.Shell.Utils.CommonHelpKeywords.OptionsTextEditorGeneral; } }

    public override void LoadToControls() {
      optionGroup = ServiceManager.Options.StartEditGroup("Text");
      // Each value is unboxed to bool. A null value throws NullReferenceException and a non-bool
      // value throws InvalidCastException.
      chkParameterInfo.Checked = (bool)optionGroup.GetValue("ShowParameterInfo");
      chkQuickInfo.Checked = (bool)optionGroup.GetValue("ShowQuickInfo");
      chkAutoList.Checked = (bool)optionGroup.GetValue("AutoListMembers");
      chkCharTyped.Checked = (bool)optionGroup.GetValue("ShowAfterFirstCharTyped");
      // The dependent box state is also set here because chkAutoList_CheckedChanged runs only when
      // Checked actually changes.
      chkCharTyped.Enabled = chkAutoList.Checked;

      chkVirtualWhitespace.Checked = (bool)optionGroup.GetValue("VirtualWhitespace");
      chkBracketMatching.Checked = (bool)optionGroup.GetValue("BracketMatching");
      chkLineNumbers.Checked = (bool)optionGroup.GetValue("ShowLineNumbers");
      chkIndicatorMargin.Checked = (bool)optionGroup.GetValue("ShowIndicatorMargin");
      chkVScroll.Checked = (bool)optionGroup.GetValue("ShowVScroll");
      chkHScroll.Checked = (bool)optionGroup.GetValue("ShowHScroll");
      chkNavigationBar.Checked = (bool)optionGroup.GetValue("ShowNavigationBar");
      // Enabled is set here as well, so the dependent box follows the navigation bar even when no
      // change event fires.
      chkHideNavigationBarIfEmpty.Enabled = chkNavigationBar.Checked;
      chkHideNavigationBarIfEmpty.Checked = (bool)optionGroup.GetValue("HideNavigationBarIfEmpty");
    }

    public override void ApplyChanges() {
      // Writes the same keys that LoadToControls read. optionGroup must already have been set by
      // LoadToControls, or this line throws NullReferenceException.
      optionGroup.SetValue("AutoListMembers", chkAutoList.Checked);
      optionGroup.SetValue("ShowAfterFirstCharTyped", chkCharTyped.Checked);
      optionGroup.SetValue("ShowParameterInfo", chkParameterInfo.Checked);
      optionGroup.SetValue("ShowQuickInfo", chkQuickInfo.Checked);
      optionGroup.SetValue("VirtualWhitespace", chkVirtualWhitespace.Checked);
      optionGroup.SetValue("BracketMatching", chkBracketMatching.Checked);
      optionGroup.SetValue("ShowLineNumbers", chkLineNumbers.Checked);
      optionGroup.SetValue("ShowIndicatorMargin", chkIndicatorMargin.Checked);
      optionGroup.SetValue("ShowVScroll", chkVScroll.Checked);
      optionGroup.SetValue("ShowHScroll", chkHScroll.Checked);
      optionGroup.SetValue("ShowNavigationBar", chkNavigationBar.Checked);
      optionGroup.SetValue("HideNavigationBarIfEmpty", chkHideNavigationBarIfEmpty.Checked);
      // The group is closed with true here, after all values are set; DiscardChanges closes the
      // same group with false.
      ServiceManager.Options.FinishEditGroup("Text", true);
    }

    public override void DiscardChanges() {
      base.DiscardChanges();
      Devart.Shell.ServiceManager.Options.FinishEditGroup("Text", false);
    }

    private void chkAutoList_CheckedChanged(object sender, EventArgs e) {
      chkCharTyped.Enabled = chkAutoList.Checked;
    }

    /// <summary>
    /// Only hides the boxes and moves nothing, so their space stays empty.
    /// </summary>
    internal void HideScrollsOptions() {
      chkVScroll.Visible = false;
      chkHScroll.Visible = false;
    }

    /// <summary>
    /// Like HideScrollsOptions, hides the boxes without moving other controls.
    /// </summary>
    internal void HideNavigationBarOptions() {
      chkNavigationBar.Visible = false;
      chkHideNavigationBarIfEmpty.Visible = false;
    }

    private void chkNavigationBar_CheckedChanged(object sender, EventArgs e) {
      chkHideNavigationBarIfEmpty.Enabled = chkNavigationBar.Checked;
    }

    internal void HideCompletionOptionsAndAlignToTop() {
      // A second call returns here, so the controls are not moved up twice.
      if(!lbStatementCompletion.Visible) //since all these options visible or not at the same time
        return;

      // The offset is the distance from the completion header to the settings header. With the
      // designer values it is 112 - 0 = 112, so lbSettings lands where lbStatementCompletion was
      // and the display section follows. Every control still visible is moved, the scrollbar boxes
      // included.
      var topValue = lbSettings.Top - lbStatementCompletion.Top;
      lbStatementCompletion.Visible = false;
      lbStatementCompletionPan.Visible = false;
      chkAutoList.Visible = false;
      chkCharTyped.Visible = false;
      chkParameterInfo.Visible = false;
      chkQuickInfo.Visible = false;
      foreach(Control c in Controls) {
        if(c.Visible)
          c.Top -= topValue;
      }
      base.PerformFontScaling();
    }

  }
}
