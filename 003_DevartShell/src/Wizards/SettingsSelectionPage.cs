/*
 * Shows a checkable tree of user-setting categories read from a registry key under HKLM, and turns
 * the checked, visible category nodes into a list of category and module pairs that it stores as a
 * wizard property. For export the tree is built when the page is reloaded; for import it stays
 * empty until Browse loads a settings file, whose entries are merged with the registered ones and
 * then used to hide nodes that have no match. Checking a node copies its state to every descendant
 * and recomputes its ancestors as checked, unchecked or mixed. Two flags stop the check handler
 * from re-entering itself and from changing wizard buttons while the tree is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using Devart.Shell.Wizard;
using Devart.Shell.Utils;
using Microsoft.Win32;
using CheckState = Crownwood.DotNetMagic.Controls.CheckState;

namespace Devart.Shell.Wizards
{
  #region SettingsSelectionPage
  internal class SettingsSelectionPage : WizardPage
  {
    #region Fields
    /// <summary>
    /// Kept in each node's Tag by CreateNode and cast back by the other methods; a node with no
    /// Category acts only as a group for its children.
    /// </summary>
    private struct NodeState
    {
      public static readonly NodeState Empty = new NodeState();

      public string Caption;
      public string Description;
      public string Category;
      public Guid ModuleId;
    }

    /// <summary>
    /// Set while tcSettings_AfterCheck runs, so any AfterCheck raised by the check-state changes it
    /// makes itself returns at once.
    /// </summary>
    private bool suppressCheckStateChanges;
    /// <summary>
    /// Set during InitSettingsTree so that checking the root after a rebuild leaves the wizard
    /// buttons alone.
    /// </summary>
    private bool suppressButtonStateUpdate;
    /// <summary>
    /// Entries loaded by btnBrowse_Click. SetNodeVisibility reads them on import, so they must be
    /// assigned before InitSettingsTree runs for an import.
    /// </summary>
    private List<UserSettingInfo> settings;

    private IContainer components;
    private TreeControl tcSettings;
    private Label lbDescription;
    private Button btnBrowse;
    private Label lbSettingsDescription;
    private Label lbHelpSelect;
    #endregion

    #region Constructors
    public SettingsSelectionPage(IWizard wizard)
      : base(wizard)
    {
      InitializeComponent();
      InitializeStrings();

      // Must follow InitializeComponent, because it sizes labels from the designed tree bounds.
      InitializeDynamicSettings();
    }
    #endregion

    #region Methods
    private void InitializeDynamicSettings()
    {
      SuspendLayout();

      // A MaximumSize height of 0 leaves height unlimited, so the help text wraps within the tree
      // width less 10 and is then centred over the tree.
      lbHelpSelect.MaximumSize = new Size(tcSettings.Width - 10, 0);
      lbHelpSelect.Location = new Point(tcSettings.Location.X + tcSettings.Width / 2 - lbHelpSelect.Width / 2,
        tcSettings.Location.Y + tcSettings.Height / 2 - lbHelpSelect.Height / 2);

      int predictWidth = Width - tcSettings.Location.X;

      // With the designed sizes, predictWidth is 492 - 40 = 452, so the label becomes 452 - 329 =
      // 123 wide and 220 - 34 - 16 = 170 high.
      lbSettingsDescription.MaximumSize = lbSettingsDescription.Size = new Size(predictWidth - lbSettingsDescription.Location.X, tcSettings.Height - lbSettingsDescription.Location.Y - tcSettings.Location.Y);

      ResumeLayout(false);
    }

    /// <summary>
    /// Rebuilds the tree from scratch, expands it, then checks the root so the check handler pushes
    /// that state down to every node.
    /// </summary>
    private void InitSettingsTree()
    {
      suppressButtonStateUpdate = true;
      try
      {
        tcSettings.Nodes.Clear();
        String settingsPath = ((IPropertyProvider)Wizard).GetProperty("UserSettings").ToString();
        ArrangeNode(Registry.LocalMachine.OpenSubKey(settingsPath), tcSettings.Nodes);
        tcSettings.ExpandAll();

        tcSettings.Nodes[0].Checked = true;
      }
      finally
      {
        suppressButtonStateUpdate = false;
      }
    }

    /// <summary>
    /// Builds the tree depth-first, one node per key. When CreateNode rejects a key, its whole
    /// subtree is skipped.
    /// </summary>
    private void ArrangeNode(RegistryKey key, NodeCollection nodes)
    {
      if (key == null)
        return;

      Node node = CreateNode(key);
      if (node == null)
        return;

      nodes.Add(node);

      bool defaultVisibility = false;
      if ((ActionType)((IPropertyProvider)Wizard).GetProperty("WizardPropertyActionType") == ActionType.Import)
        defaultVisibility = SetNodeVisibility(node);

      foreach (string subkeyName in key.GetSubKeyNames())
        ArrangeNode(key.OpenSubKey(subkeyName), node.Nodes);

      // On import, a group node is shown only if one of its children is visible. Children are
      // processed first, so hiding works bottom-up: a group whose only child is a hidden group is
      // hidden as well.
      if (defaultVisibility)
      {
        bool defaultNodeVisibility = false;
        foreach (Node childNode in node.Nodes)
        {
          if (childNode.Visible)
          {
            defaultNodeVisibility = true;
            break;
          }
        }

        node.Visible = defaultNodeVisibility;
      }
    }

    /// <summary>
    /// A node with a Category is shown only when some imported entry matches both its ModuleId and
    /// its Category. Returning true marks a group node whose visibility the caller decides from its
    /// children.
    /// </summary>
    private bool SetNodeVisibility(Node node)
    {
      NodeState state = (NodeState)node.Tag;
      bool showParentNode = true;
      bool showLeafNode = true;
      if (!string.IsNullOrEmpty(state.Category))
      {
        showLeafNode = false;
        showParentNode = false;
        foreach (UserSettingInfo info in settings)
        {
          if (info.ModuleId == state.ModuleId && info.Category == state.Category)
          {
            showLeafNode = true;
            break;
          }
        }
      }

      node.Visible = showLeafNode;

      return showParentNode;
    }

    /// <summary>
    /// Returns null, dropping the key, when ModuleId is not a valid GUID (the error is traced) or
    /// when a ModuleId is given without a Category. The fallback passed for Caption and Description
    /// is the key's last path segment, for example "Fonts" for a key named "...\Settings\Fonts".
    /// </summary>
    private static Node CreateNode(RegistryKey key)
    {
      NodeState state = NodeState.Empty;
      state.Category = (string)key.GetValue("Category", null);

      string moduleId = (string)key.GetValue("ModuleId", null);
      if (!String.IsNullOrEmpty(moduleId))
      {
        try
        {
          state.ModuleId = new Guid(moduleId);
        }
        catch (ArgumentException e)
        {
          ServiceManager.TraceException(state, e);
          return null;
        }
      }

      if (String.IsNullOrEmpty(state.Category) && state.ModuleId != Guid.Empty)
        return null;

      String fileName = Path.GetFileName(key.Name);

      state.Caption = MiscUtils.GetStringResource(key, "Caption", fileName);
      state.Description = MiscUtils.GetStringResource(key, "Description", fileName);

      return new Node() { Text = state.Caption, CheckStates = NodeCheckStates.Normal, Tag = state };
    }

    /// <summary>
    /// Walks the tree depth-first and adds one entry for each node that is checked, visible and has
    /// a non-null Category.
    /// </summary>
    private void InitSettings(List<UserSettingInfo> settings, Node node)
    {
      NodeState state = (NodeState)node.Tag;
      if (node.Checked && node.Visible && state.Category != null)
      {
        UserSettingInfo info;
        info.Category = state.Category;
        info.ModuleId = state.ModuleId;
        settings.Add(info);
      }

      foreach (Node child in node.Nodes)
        InitSettings(settings, child);
    }

    /// <summary>
    /// Copies the parent's state down through every level, hidden nodes included.
    /// </summary>
    private void UpdateChildrenCheckState(Node parentNode)
    {
      foreach (Node node in parentNode.Nodes)
      {
        node.CheckState = parentNode.CheckState;
        UpdateChildrenCheckState(node);
      }
    }

    /// <summary>
    /// The checked and unchecked flags count every child, hidden ones too, but the combined state
    /// is used only when more than one child is visible. Otherwise the node copies its single
    /// visible child, or becomes Unchecked if none is visible. Example: visible children Checked
    /// and Unchecked give Mixed. The method then recurses up to the root.
    /// </summary>
    private void UpdateNodeCheckState(Node node)
    {
      if (node == null)
        return;

      bool hasChecked = false;
      bool hasUnchecked = false;
      int visibleCount = 0;
      CheckState visibleState = CheckState.Unchecked;
      foreach (Node child in node.Nodes)
      {
        if (child.CheckState == CheckState.Checked)
          hasChecked = true;
        else if (child.CheckState == CheckState.Unchecked)
          hasUnchecked = true;
        else if (child.CheckState == CheckState.Mixed)
        {
          hasChecked = true;
          hasUnchecked = true;
        }

        if (child.Visible)
        {
          visibleCount++;
          visibleState = child.CheckState;
        }

        // Once both flags are set and two visible children have been seen, the result is Mixed
        // whatever the remaining children are.
        if (hasChecked && hasUnchecked && visibleCount > 1)
          break;
      }

      if (visibleCount > 1)
      {
        if (hasChecked && hasUnchecked)
          node.CheckState = CheckState.Mixed;
        else if (hasChecked)
          node.CheckState = CheckState.Checked;
        else if (hasUnchecked)
          node.CheckState = CheckState.Unchecked;
      }
      else
        node.CheckState = visibleState;

      UpdateNodeCheckState(node.Parent);
    }

    /// <summary>
    /// Switches between the "select a file" prompt and the description label, and enables Finish
    /// only when a file has been loaded.
    /// </summary>
    private void SetImportView(bool enable)
    {
      Wizard.SetButtonsState(WizardButtons.Finish, enable);
      lbHelpSelect.Visible = !enable;
      lbDescription.Visible = enable;
      if (!enable)
        lbHelpSelect.BringToFront();
    }
    #endregion

    #region Event Handlers
    protected override void LoadStateInternal(bool reload)
    {
      base.LoadStateInternal(reload);

      ActionType action = (ActionType)((IPropertyProvider)Wizard).GetProperty("WizardPropertyActionType");

      // On a non-reload visit the buttons follow the root: they are disabled only when the tree
      // has nodes and its root is fully unchecked.
      UpdateButtonsState(reload || tcSettings.Nodes.Count == 0 || tcSettings.Nodes[0].CheckState != CheckState.Unchecked);

      if (action == ActionType.Import && tcSettings.Nodes.Count == 0)
      {
        btnBrowse.Visible = true;
        SetImportView(false);
      }

      if (!reload)
        return;

      if (action == ActionType.Export)
      {
        Caption = ShellSR.PageSettingsSelectionCaptionExport;
        Description = ShellSR.PageSettingsSelectionDescriptionExport;
      }
      else
      {
        Caption = ShellSR.PageSettingsSelectionCaptionImport;
        Description = ShellSR.PageSettingsSelectionDescriptionImport;
      }

      // The import tree is built only by btnBrowse_Click, once a file is chosen.
      if (action == ActionType.Import)
        return;

      InitSettingsTree();
    }

    public override void SaveState()
    {
      base.SaveState();

      // With an empty tree, the previously stored property is left unchanged.
      if (tcSettings.Nodes.Count != 0)
      {
        List<UserSettingInfo> settings = new List<UserSettingInfo>();
        InitSettings(settings, tcSettings.Nodes[0]);
        ((IPropertyProvider)Wizard).SetProperty("WizardPropertyUserSettings", settings);
      }
    }

    private void tcSettings_AfterSelect(TreeControl tc, Crownwood.DotNetMagic.Controls.NodeEventArgs e)
    {
      NodeState state = (NodeState)e.Node.Tag;
      lbSettingsDescription.Text = state.Description;
    }

    private void tcSettings_AfterCheck(TreeControl tc, Crownwood.DotNetMagic.Controls.NodeEventArgs e)
    {
      if (suppressCheckStateChanges)
        return;

      suppressCheckStateChanges = true;
      try
      {
        // Selects the toggled node, and the explicit OnAfterSelect call then shows that node's
        // description.
        tcSettings.SelectedNode = e.Node;

        UpdateChildrenCheckState(e.Node);
        UpdateNodeCheckState(e.Node.Parent);

        tcSettings.OnAfterSelect(e.Node);

        if (!suppressButtonStateUpdate)
        {
          // Climbs while the node is unchecked, so buttons stay enabled if any ancestor is checked
          // or mixed. Only a fully unchecked path up to an unchecked root disables them.
          Node node = e.Node;
          while (node.Parent != null && node.CheckState == CheckState.Unchecked)
            node = node.Parent;
          UpdateButtonsState(node.CheckState != CheckState.Unchecked);
        }
      }
      finally
      {
        suppressCheckStateChanges = false;
      }
    }

    /// <summary>
    /// Export enables Next and keeps Finish off; import does the reverse. For any other action the
    /// buttons are left unchanged.
    /// </summary>
    private void UpdateButtonsState(bool enable)
    {
      ActionType action = (ActionType)((IPropertyProvider)Wizard).GetProperty("WizardPropertyActionType");
      if (action == ActionType.Export)
      {
        Wizard.SetButtonsState(WizardButtons.Next, enable);
        Wizard.SetButtonsState(WizardButtons.Finish, false);
      }
      else if (action == ActionType.Import)
      {
        Wizard.SetButtonsState(WizardButtons.Next, false);
        Wizard.SetButtonsState(WizardButtons.Finish, enable);
      }
    }

    private void btnBrowse_Click(object sender, EventArgs e)
    {
      UserSettingsWizard wizard = (UserSettingsWizard)Wizard;
      string type = ((IPropertyProvider)Wizard).GetProperty("WizardPropertySettingsPath").ToString();

      // If the dialog is cancelled, the page keeps its current tree and settings.
      if (!wizard.ShowSettingsDialog(DialogType.OpenDialog, type, null))
        return;

      string settingsPath = (string)((IPropertyProvider)Wizard).GetProperty("WizardPropertyNewSettingsPath");
      string settingsFileName = (string)((IPropertyProvider)Wizard).GetProperty("WizardPropertyNewSettingsFileName");
      String settingsKey = (string)((IPropertyProvider)Wizard).GetProperty("UserSettings");

      settings = UserSettingsManager.GetSettingsFromFile(Path.Combine(settingsPath, settingsFileName));
      List<UserSettingInfo> allSettings = UserSettingsManager.GetSettingsFromRegistry(Registry.LocalMachine.OpenSubKey(settingsKey));

      MergeSettings(settings, allSettings);

      InitSettingsTree();
      // Comes last, because the root check in InitSettingsTree does not touch the buttons while
      // the suppress flag is set.
      SetImportView(true);
    }

    private void tcSettings_KeyDown(object sender, KeyEventArgs e)
    {
      // Space toggles the selected node, which raises the same AfterCheck handling as a mouse
      // check.
      if (e.KeyCode == Keys.Space && tcSettings.SelectedNode != null)
        tcSettings.SelectedNode.Checked = !tcSettings.SelectedNode.Checked;
    }
    #endregion

    #region Utility methods
    /// <summary>
    /// Matching uses Category alone, so a replacement entry may carry a different ModuleId than the
    /// one read from the file.
    /// </summary>
    private static void MergeSettings(List<UserSettingInfo> currentSettings, List<UserSettingInfo> allSettings)
    {
      for (int i = 0; i < currentSettings.Count; i++)
      {
        UserSettingInfo info = allSettings.Find(
          delegate(UserSettingInfo registeredInfo)
          {
            return registeredInfo.Category == currentSettings[i].Category;
          });

        // if settings are registered (not orphans), they should be replaced
        if (!UserSettingInfo.IsEmpty(info))
          currentSettings[i] = info;

        // else leave the user defined
      }
    }
    #endregion

    #region Dispose
    /// <summary>
    /// Disposes the designer container only when called from Dispose, then lets the base page
    /// release its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Places the tree on the left with the description labels to its right. The Browse button and
    /// the help prompt start hidden until LoadStateInternal shows them for an import.
    /// </summary>
    private void InitializeComponent()
    {
      this.tcSettings = new Crownwood.DotNetMagic.Controls.TreeControl();
      this.lbDescription = new System.Windows.Forms.Label();
      this.btnBrowse = new System.Windows.Forms.Button();
      this.lbSettingsDescription = new System.Windows.Forms.Label();
      this.lbHelpSelect = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // tcSettings
      // 
      this.tcSettings.AutoEdit = false;
      this.tcSettings.FocusNode = null;
      this.tcSettings.HotBackColor = System.Drawing.Color.Empty;
      this.tcSettings.HotForeColor = System.Drawing.Color.Empty;
      this.tcSettings.Location = new System.Drawing.Point(40, 16);
      this.tcSettings.Name = "tcSettings";
      this.tcSettings.SelectedNode = null;
      this.tcSettings.SelectedNoFocusBackColor = System.Drawing.SystemColors.Control;
      this.tcSettings.Size = new System.Drawing.Size(280, 220);
      this.tcSettings.TabIndex = 0;
      this.tcSettings.AfterCheck += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.tcSettings_AfterCheck);
      this.tcSettings.AfterSelect += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.tcSettings_AfterSelect);
      this.tcSettings.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tcSettings_KeyDown);
      // 
      // lbDescription
      // 
      this.lbDescription.AutoSize = true;
      this.lbDescription.Location = new System.Drawing.Point(329, 16);
      this.lbDescription.Name = "lbDescription";
      this.lbDescription.Size = new System.Drawing.Size(0, 13);
      this.lbDescription.TabIndex = 3;
      this.lbDescription.Visible = true;
      this.lbDescription.Text = "Description:";
      this.lbDescription.FlatStyle = System.Windows.Forms.FlatStyle.System;
      // 
      // btnBrowse
      // 
      this.btnBrowse.Location = new System.Drawing.Point(40, 243);
      this.btnBrowse.Name = "btnBrowse";
      this.btnBrowse.Size = new System.Drawing.Size(75, 23);
      this.btnBrowse.TabIndex = 4;
      this.btnBrowse.UseVisualStyleBackColor = true;
      this.btnBrowse.Visible = false;
      this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
      this.btnBrowse.Text = "B&rowse ...";
      this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
      // 
      // lbSettingsDescription
      // 
      this.lbSettingsDescription.AutoSize = false;
      this.lbSettingsDescription.Location = new System.Drawing.Point(329, 34);
      this.lbSettingsDescription.Name = "lbSettingsDescription";
      this.lbSettingsDescription.TabIndex = 5;
      this.lbSettingsDescription.UseMnemonic = false;
      this.lbSettingsDescription.FlatStyle = System.Windows.Forms.FlatStyle.System;
      // 
      // lbHelpSelect
      // 
      this.lbHelpSelect.AutoSize = true;
      this.lbHelpSelect.BackColor = System.Drawing.SystemColors.Window;
      this.lbHelpSelect.Location = new System.Drawing.Point(52, 177);
      this.lbHelpSelect.Name = "lbHelpSelect";
      this.lbHelpSelect.Size = new System.Drawing.Size(0, 13);
      this.lbHelpSelect.TabIndex = 6;
      this.lbHelpSelect.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      this.lbHelpSelect.Visible = false;
      this.lbHelpSelect.Text = "Click 'Browse...' button to select settings file.";
      this.lbHelpSelect.FlatStyle = System.Windows.Forms.FlatStyle.System;
      // 
      // SettingsSelectionPage
      // 
      this.Controls.Add(this.lbHelpSelect);
      this.Controls.Add(this.lbSettingsDescription);
      this.Controls.Add(this.btnBrowse);
      this.Controls.Add(this.lbDescription);
      this.Controls.Add(this.tcSettings);
      this.Name = "SettingsSelectionPage";
      this.Size = new System.Drawing.Size(492, 294);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// Runs after InitializeComponent and replaces its literal texts with resource strings.
    /// </summary>
    private void InitializeStrings()
    {
      this.lbDescription.Text = ShellRes.SettingsSelectionPage_lbDescription_Text;
      this.btnBrowse.Text = ShellRes.SettingsSelectionPage_btnBrowse_Text;
      this.lbHelpSelect.Text = ShellRes.SettingsSelectionPage_lbHelpSelect_Text;
    }
    #endregion
  }
  #endregion
}
