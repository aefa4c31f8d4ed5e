/*
 * Second wizard page, which collects a settings file name and folder. For export these name the
 * file to write; for import and reset, rbSave and rbDontSave offer to save the current settings
 * first. Its behavior depends on the action type stored by the main page: import enables Next,
 * while export and reset enable Finish, in each case only when both boxes are filled. SaveState
 * passes the path, name, save choice and checkFileName to the wizard, and the browse dialog hands
 * its choice back through the same wizard properties.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using System.IO;
using Devart.Shell;
using Devart.Shell.Utils;
using Devart.Shell.Wizard;

namespace Devart.Shell.Wizards {
  internal class SaveSettingsPage : WizardPage {
    #region Fields
    /// <summary>
    /// Set on reload and on any text edit, and cleared once the browse dialog has supplied the
    /// file.
    /// </summary>
    private bool checkFileName = false;
    
    // controls
    private System.ComponentModel.IContainer components;
    private Label lbDescription;
    private Label lbFileNameDescription;
    private Label lbPathDescription;
    private RadioButton rbSave;
    private TextBox tbFileName;
    private TextBox tbPath;
    private RadioButton rbDontSave;
    private Button btnBrowse;
    #endregion
      
    public SaveSettingsPage(IWizard wizard) : base(wizard) {
      InitializeComponent();
      InitializeStrings();
      
      SubscribeEvents();
      
      // Devart Bind Controls
      
      this.rbSave.Font = WinUtils.FontTahomaBold; // Devart WinUtils
      
      this.rbDontSave.Font = WinUtils.FontTahomaBold; // Devart WinUtils
      
        // End Of Devart Bind Controls
    }

    #region properties & methods
    /// <summary>
    /// True if either box is empty.
    /// </summary>
    private bool PathEmpty {
      get {
        return (string.IsNullOrEmpty(tbFileName.Text)) || 
                  (string.IsNullOrEmpty(tbPath.Text));
      }
    }
    
    /// <summary>
    /// The texts are copied back from the wizard properties after the dialog returns true.
    /// checkFileName is cleared last because those assignments fire TextChanged, which sets it to
    /// true again.
    /// </summary>
    private void btnBrowse_Click(object sender, EventArgs e) {
      if( ((UserSettingsWizard)Wizard).ShowSettingsDialog( DialogType.SaveDialog,
                            tbPath.Text, tbFileName.Text)) {
        tbFileName.Text = Wizard.GetProperty("WizardPropertySettingsFileName").ToString();
        tbPath.Text = Wizard.GetProperty("WizardPropertySettingsPath").ToString();
        checkFileName = false;
      }
    }
    
    private void TextBox_TextChanged(object sender, EventArgs e) {
      SetNextFinishButtonState(!PathEmpty);
      checkFileName = true;
    }

    /// <summary>
    /// The button state and Back are refreshed on every load. Texts, visibility and the generated
    /// file name are rebuilt only when reload is true, so a return without reload keeps the user's
    /// edits.
    /// </summary>
    protected override void LoadStateInternal(bool reload){
      base.LoadStateInternal(reload);
      
      SetNextFinishButtonState(true);
      Wizard.SetButtonsState(WizardButtons.Back,true);
      
      if(!reload)
        return;
        
      checkFileName = true;
               
      ActionType actionType = 
          (ActionType)Wizard.GetProperty("WizardPropertyActionType");
      
      // For Export, whose description is hidden, the resource text set in InitializeStrings stays.
      if(actionType == ActionType.Import)
        lbDescription.Text = ShellRes.SaveSettingsPage_lbDescription_Text;
      else if(actionType == ActionType.Reset) 
        lbDescription.Text = ShellSR.SaveSettingsPage_lbDescription_TextLoadDefault;
      
      // Checking rbSave and filling both boxes can fire the handlers, which recompute Next and
      // Finish.
      UpdateControls(actionType);
      UpdateControlsContent(actionType); 
    }

    /// <summary>
    /// For export, rbSave is hidden but still checked, so the save flag is stored as true. The cast
    /// requires the wizard to be a UserSettingsWizard.
    /// </summary>
    public override void SaveState() {
      base.SaveState();
      
      Wizard.SetProperty("WizardPropertySettingsPath", tbPath.Text);
      Wizard.SetProperty("WizardPropertySettingsFileName", tbFileName.Text);
      Wizard.SetProperty("WizardPropertySettingsNeedSave", rbSave.Checked);
      ((UserSettingsWizard)Wizard).CheckFileName = checkFileName; 
    }

    /// <summary>
    /// Unboxes the action type, so the main page must have stored it before any handler here runs.
    /// An action other than these three leaves the buttons unchanged.
    /// </summary>
    private void SetNextFinishButtonState(bool enable) {
      ActionType actionType = 
          (ActionType)Wizard.GetProperty("WizardPropertyActionType");
      if(actionType == ActionType.Import) {
        Wizard.SetButtonsState(WizardButtons.Finish, false);
        Wizard.SetButtonsState(WizardButtons.Next, enable && !PathEmpty);
      }
      else if(actionType == ActionType.Export || actionType == ActionType.Reset) {
        Wizard.SetButtonsState(WizardButtons.Next, false);
        Wizard.SetButtonsState(WizardButtons.Finish, enable && !PathEmpty);
      }
    }
    
    /// <summary>
    /// The save choice and its description are shown only for import and reset. rbSave is checked
    /// on every reload, so each reload starts from the save option.
    /// </summary>
    private void UpdateControls(ActionType actionType)  {
      rbSave.Visible = rbDontSave.Visible = lbDescription.Visible = 
          (actionType == ActionType.Import || actionType == ActionType.Reset);
      
      rbSave.Checked = true;
      
      if (actionType == ActionType.Import)
        rbDontSave.Text = ShellSR.UserSettingsImportDontSave;
      else if (actionType == ActionType.Reset)
        rbDontSave.Text = ShellSR.UserSettingsResetDontSave;
    }
     
    private void rbSave_CheckedChanged(object sender, EventArgs e) {
      SetBrowseControlsState(rbSave.Checked);
      // For rbDontSave the argument is true, but SetNextFinishButtonState still requires both
      // boxes to be filled.
      SetNextFinishButtonState(rbSave.Checked ? 
                                  !string.IsNullOrEmpty(tbFileName.Text) &&
                                  !string.IsNullOrEmpty(tbPath.Text) : true);
    }

    private void SetBrowseControlsState(bool enabled) {
      // Enables or disables the file name and folder inputs together.
      lbFileNameDescription.Enabled = lbPathDescription.Enabled = 
      btnBrowse.Enabled =  
      tbPath.Enabled = tbFileName.Enabled = enabled;
    }
    
    private void UpdateControlsContent(ActionType actionType) {
      tbFileName.Text = GenerateFileName(actionType);
      // The folder comes from the wizard's stored path, the same one GenerateFileName searches.
      tbPath.Text = (string)Wizard.GetProperty("WizardPropertySettingsPath");
    }
    
    /// <summary>
    /// Builds Exported for export or CurrentSettings otherwise, then a dash and today's date as
    /// yyyy-MM-dd in the invariant culture. If the folder holds any .settings file, the first free
    /// numeric suffix from 1 upward is added, even when the unsuffixed name is free. With
    /// Exported-&lt;date&gt;-1.settings present the result is Exported-&lt;date&gt;-2.settings;
    /// with only unrelated files present it is Exported-&lt;date&gt;-1.settings.
    /// </summary>
    private string GenerateFileName(ActionType actionType) {
      DateTime time = DateTime.Now;
      string sep = "-";    
      string fileName = 
        (actionType == ActionType.Export ? "Exported" : "CurrentSettings") + 
        sep + time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        
      string path = (string)Wizard.GetProperty("WizardPropertySettingsPath");
      string searchPattern = "*" + UserSettingsManager.UserSettingsExtentsion;
      List<string> files = 
          new List<string>(FileUtils.GetFiles(path, searchPattern, false));
      
      if(files.Count > 0) {
        string name = null;
        for(int i = 1; true; i++) {
          name = fileName + sep + i.ToString();
          // Candidates are compared as full paths built with Path.Combine, using List.Contains,
          // which is exact and case-sensitive.
          if(!files.Contains(Path.Combine(path, name + 
              UserSettingsManager.UserSettingsExtentsion))) {
            
            fileName = name;
            break;
          }
        }
      }
      return fileName + UserSettingsManager.UserSettingsExtentsion;
    }
    
    private void SubscribeEvents() {
      this.rbSave.CheckedChanged += new EventHandler(rbSave_CheckedChanged);
      btnBrowse.Click += new EventHandler(btnBrowse_Click);
      tbFileName.TextChanged += new EventHandler(TextBox_TextChanged);
      // Both text boxes share one handler, so an edit to either recomputes the buttons and marks
      // the name for checking.
      tbPath.TextChanged += new EventHandler(TextBox_TextChanged);
    }
    #endregion
    
    protected override void Dispose(bool disposing)  {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region WinForms Designer
    private void InitializeComponent()
    {
      this.lbDescription = new System.Windows.Forms.Label();
      this.lbFileNameDescription = new System.Windows.Forms.Label();
      this.lbPathDescription = new System.Windows.Forms.Label();
      this.rbSave = new System.Windows.Forms.RadioButton();
      this.tbFileName = new System.Windows.Forms.TextBox();
      this.tbPath = new System.Windows.Forms.TextBox();
      this.rbDontSave = new System.Windows.Forms.RadioButton();
      this.btnBrowse = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lbDescription
      // 
      this.lbDescription.AutoSize = true;
      this.lbDescription.Location = new System.Drawing.Point(37, 27);
      this.lbDescription.Name = "lbDescription";
      this.lbDescription.Size = new System.Drawing.Size(0, 13);
      this.lbDescription.TabIndex = 7;
      
      this.lbDescription.Text = "Would you like to save your current settings before importing new settings?";
      this.lbDescription.FlatStyle = FlatStyle.System;
      // 
      // lbFileNameDescription
      // 
      this.lbFileNameDescription.AutoSize = true;
      this.lbFileNameDescription.Location = new System.Drawing.Point(56, 96);
      this.lbFileNameDescription.Name = "lbFileNameDescription";
      this.lbFileNameDescription.Size = new System.Drawing.Size(0, 13);
      this.lbFileNameDescription.TabIndex = 2;
      
      this.lbFileNameDescription.Text = "Settings file &name:";
      this.lbFileNameDescription.FlatStyle = FlatStyle.System;
      // 
      // lbPathDescription
      // 
      this.lbPathDescription.AutoSize = true;
      this.lbPathDescription.Location = new System.Drawing.Point(56, 137);
      this.lbPathDescription.Name = "lbPathDescription";
      this.lbPathDescription.Size = new System.Drawing.Size(0, 13);
      this.lbPathDescription.TabIndex = 4;
      
      this.lbPathDescription.Text = "Store my settings in this &directory:";
      this.lbPathDescription.FlatStyle = FlatStyle.System;
      // 
      // rbSave
      // 
      this.rbSave.AutoSize = true;
      this.rbSave.Location = new System.Drawing.Point(40, 76);
      this.rbSave.Name = "rbSave";
      this.rbSave.Size = new System.Drawing.Size(14, 13);
      this.rbSave.TabIndex = 0;
      this.rbSave.TabStop = true;
      this.rbSave.UseVisualStyleBackColor = true;
      
      this.rbSave.Text = "Yes, &save my current settings";
      this.rbSave.FlatStyle = FlatStyle.System;
      // 
      // tbFileName
      // 
      this.tbFileName.Location = new System.Drawing.Point(59, 112);
      this.tbFileName.Name = "tbFileName";
      this.tbFileName.Size = new System.Drawing.Size(282, 20);
      this.tbFileName.TabIndex = 3;
      // 
      // tbPath
      // 
      this.tbPath.Location = new System.Drawing.Point(59, 153);
      this.tbPath.Name = "tbPath";
      this.tbPath.Size = new System.Drawing.Size(282, 20);
      this.tbPath.TabIndex = 5;
      // 
      // rbDontSave
      // 
      this.rbDontSave.AutoSize = true;
      this.rbDontSave.Location = new System.Drawing.Point(43, 190);
      this.rbDontSave.Name = "rbDontSave";
      this.rbDontSave.Size = new System.Drawing.Size(14, 13);
      this.rbDontSave.TabIndex = 1;
      this.rbDontSave.TabStop = true;
      this.rbDontSave.UseVisualStyleBackColor = true;
      
      this.rbDontSave.Text = "No, just import new settings, over&writing my current settings";
      this.rbDontSave.FlatStyle = FlatStyle.System;
      // 
      // btnBrowse
      // 
      this.btnBrowse.Location = new System.Drawing.Point(347, 152);
      this.btnBrowse.Name = "btnBrowse";
      this.btnBrowse.Size = new System.Drawing.Size(75, 23);
      this.btnBrowse.TabIndex = 6;
      this.btnBrowse.UseVisualStyleBackColor = true;
      
      this.btnBrowse.Text = "B&rowse ...";
      this.btnBrowse.FlatStyle = FlatStyle.System;
      // 
      // SaveSettingsPage
      // 
      this.Controls.Add(this.btnBrowse);
      this.Controls.Add(this.rbDontSave);
      this.Controls.Add(this.tbPath);
      this.Controls.Add(this.tbFileName);
      this.Controls.Add(this.rbSave);
      this.Controls.Add(this.lbPathDescription);
      this.Controls.Add(this.lbFileNameDescription);
      this.Controls.Add(this.lbDescription);
      this.Name = "SaveSettingsPage";
      this.Size = new System.Drawing.Size(523, 273);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
    
    #region InitializeStrings
    /// <summary>
    /// Resource strings replace the designer literals. LoadStateInternal later sets lbDescription
    /// again for import and reset.
    /// </summary>
    private void InitializeStrings() {
      this.lbDescription.Text = ShellRes.SaveSettingsPage_lbDescription_Text;
      this.lbFileNameDescription.Text = ShellRes.SaveSettingsPage_lbFileNameDescription_Text;
      this.lbPathDescription.Text = ShellRes.SaveSettingsPage_lbPathDescription_Text;
      this.rbSave.Text = ShellRes.SaveSettingsPage_rbSave_Text;
      this.rbDontSave.Text = ShellRes.SaveSettingsPage_rbDontSave_Text;
      this.btnBrowse.Text = ShellRes.SaveSettingsPage_btnBrowse_Text;
    }
    #endregion
  }
}
