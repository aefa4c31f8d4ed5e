/*
 * Shows a modal dialog where the user picks a file template from a category list, names the new
 * item and creates it as a document. The static Show gathers template info and builds the form,
 * whose constructor applies the NewItemFormInitParams to captions, button layout and visible
 * groups. Picking a template stores it in selectedNewItem and proposes an unused name through
 * GenerateItemName and CheckNameUsage. Add checks the name's characters and whether it is taken,
 * then closes the dialog with OK. Show then creates the document, ensures it has a window,
 * registers it in the project when one is given, activates it and inserts the template's code
 * snippet.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.Interfaces;
using Devart.Shell.Utils;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using DevExpress.XtraEditors;

namespace Devart.Shell
{
  //============================================================================
  internal sealed class NewItemForm : SizeableDialog
  {
    private IContainer components;
    private LabelControl lbName;
    private TextEdit edName;
    private SimpleButton btAdd;
    private SimpleButton btCancel;
    private SimpleButton btHelp;
    private CategoryListView lvNewItems;

    private NewItemFormInitParams initParameters;
    private FileItemInfo selectedNewItem;

    /// <summary>
    /// Returns true only when the dialog ends with OK, an item is still selected and the document
    /// service returns a document. The ref parameter is only copied by the constructor and is not
    /// written back.
    /// </summary>
    internal static bool Show(ref NewItemFormInitParams parameters)
    {
      // Must run before the form is built, because the constructor and ShowGroups read
      // NewItemInfoCollector.Groups and GroupTable.
      NewItemInfoCollector.GatherInfo();

      NewItemForm form = new NewItemForm(ref parameters);
      if (form.ShowDialog(ServiceManager.Windows.DialogOwner) == DialogResult.OK && 
        form.selectedNewItem != null)
      {
        // Computed once so the document and the project file item get the same moniker, including
        // the appended extension.
        string itemMoniker = form.NewItemMoniker;
        IDocument document = ServiceManager.Documents.CreateDocument(itemMoniker, 
          form.selectedNewItem.InitialViewName, form.selectedNewItem.FactoryId, 
          true, null, null, null);
        if (document == null)
          return false;

        // CreateDocument may return a document without a window; one is created here because
        // Activate below dereferences document.Window.
        if (document.Window == null)
          ServiceManager.Windows.CreateDocumentWindow(document);

        // regardless of AddNewItem dialog or AddFromTemplate dialog 
        // set node and project for document
        if (parameters.Project != null)
          parameters.Project.AddFileItem(parameters.Node, itemMoniker, false, true);

        document.Window.Activate();

        // Runs after activation; it does nothing unless the template carries a CodeTemplate.
        ProcessNewDocument(document, form.selectedNewItem);
        return true;
      }
      else
        form.Dispose();

      return false;
    }

    /// <summary>
    /// Looks up the view mapped to the logical "Code" view and inserts the snippet only when that
    /// view exists and its control is an ICodeEditor; in any other case the document is left as
    /// created.
    /// </summary>
    private static void ProcessNewDocument(IDocument document, FileItemInfo itemInfo)
    {
      if (itemInfo.CodeTemplate != null)
      {
        IDocumentView codeView = document.Views[document.MapLogicalView("Code")];
        if (codeView != null)
        {
          ICodeEditor editor = codeView.Control as ICodeEditor;
          if (editor != null)
            editor.InsertCodeSnippet(itemInfo.CodeTemplate);
        }
      }
    }

    public NewItemForm(ref NewItemFormInitParams parameters)
    {
      initParameters = parameters;
      useRegistrySaving = true;

      InitializeComponent();
      // Replaces the designer texts with resource strings; it runs before the custom texts below
      // so that non-empty init parameters take precedence.
      InitializeStrings();

      if (initParameters.HideDescription)
        lvNewItems.ShowDescription = false;

      if (initParameters.HideHelpButton)
      {
        // Example with the designer layout: btHelp.Right 523 minus btCancel.Right 443 gives 80, so
        // Cancel moves to 448 and Add to 368, closing the gap at the right edge.
        int widthDelta = btHelp.Right - btCancel.Right;

        btHelp.Visible = false;
        btCancel.Left += widthDelta;
        btAdd.Left += widthDelta;
      }

      if (initParameters.ShowCategories)
      {
        lvNewItems.ShowCategories = true;

        // The empty-named category with a null group is added before any real group.
        lvNewItems.AddCategory(string.Empty, null);
        foreach (GroupInfo group in NewItemInfoCollector.Groups)
          lvNewItems.AddCategory(group.DisplayName, group);
      }
      else
        ShowGroups(parameters.Groups);

      if (!string.IsNullOrEmpty(initParameters.DialogCaption))
        Text = initParameters.DialogCaption;
      if (!string.IsNullOrEmpty(initParameters.LabelCategoriesText))
        lvNewItems.CategoryHeader = initParameters.LabelCategoriesText;
      if (!string.IsNullOrEmpty(initParameters.LabelTemplatesText))
        lvNewItems.TemplateHeader = initParameters.LabelTemplatesText;
      if (!string.IsNullOrEmpty(initParameters.LabelNameText))
        lbName.Text = initParameters.LabelNameText;
      if (!string.IsNullOrEmpty(initParameters.ButtonNewText))
        btAdd.Text = initParameters.ButtonNewText;
      if (!string.IsNullOrEmpty(initParameters.ButtonCancelText))
        btCancel.Text = initParameters.ButtonCancelText;
      if (!string.IsNullOrEmpty(initParameters.ButtonHelpText))
        btHelp.Text = initParameters.ButtonHelpText;
      if (!string.IsNullOrEmpty(initParameters.HelpKeyword))
        HelpKeyword = initParameters.HelpKeyword;
      if (initParameters.DialogSize != Size.Empty)
        Size = initParameters.DialogSize;

      // Applied last so the style covers the controls after all of the changes above.
      ServiceManager.Windows.AdjustControlsStyle(this);
    }

    // -------------------------------------------------------------------------
    internal string NewItemMoniker
    {
      // Return valid new item moniker
      get
      { 
        // Appends the selected pattern's extension unless the typed name already ends with it,
        // ignoring case. Example: pattern "Item{0}.txt" and typed "Notes" gives "Notes.txt", while
        // "Notes.TXT" is kept as typed. Requires selectedNewItem to be set.
        string result = edName.Text; 

        string patternExtension = Path.GetExtension(selectedNewItem.Pattern);
        if (string.Compare(Path.GetExtension(result), patternExtension, StringComparison.InvariantCultureIgnoreCase) != 0)
          result += patternExtension;
        return result;
      }
    }

    // -------------------------------------------------------------------------
    internal void ShowGroups(string[] groups)
    {
      // Keys are lowercased before the GroupTable lookup; null keys and keys with no matching
      // group are skipped.
      List<GroupInfo> groupsList = new List<GroupInfo>();
      if (groups == null)
        groupsList = NewItemInfoCollector.Groups;
      else
      {
        foreach (string key in groups)
        {
          if (key == null)
            continue;
          GroupInfo group = NewItemInfoCollector.GroupTable[key.ToLower()] as GroupInfo;
          if (group != null)
            groupsList.Add(group);
        }
      }
      lvNewItems.ShowGroups(groupsList);
    }

    // -------------------------------------------------------------------------
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    // -------------------------------------------------------------------------
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // Puts focus on the template list when the dialog opens.
      lvNewItems.Select();
    }

    //-------------------------------------------------------------------------
    protected override void LoadRegistryAdditionalInfo(Microsoft.Win32.RegistryKey key)
    {
      lvNewItems.LoadRegistryInfo(key);
    }

    //-------------------------------------------------------------------------
    protected override void SaveRegistryAdditionalInfo(Microsoft.Win32.RegistryKey key)
    {
      lvNewItems.SaveRegistryInfo(key, false);
    }

    // -------------------------------------------------------------------------
    private string GenerateItemName(FileItemInfo item)
    {
      // Formats Pattern with a counter starting at 1 and returns the first result that
      // CheckNameUsage accepts silently. Example: with "Item1.txt" already open, pattern
      // "Item{0}.txt" yields "Item2.txt".
      string file_moniker = string.Empty;
      int file_no = 1;

      while (true)
      {
        file_moniker = string.Format(CultureInfo.CurrentCulture, item.Pattern, file_no);
        if (CheckNameUsage(file_moniker, true))
          break;

        file_no++;
      }

      return file_moniker;
    }

    //-------------------------------------------------------------------------
    private bool CheckNameUsage(string name, bool silent)
    {
      // A name is rejected when any open document has it or the target project already holds an
      // item with that moniker. The silent flag suppresses the warnings; GenerateItemName probes
      // silently, and Add reports the conflict.
      if (ServiceManager.Documents.FindDocument(name) != null)
      {
        if (!silent)
          ServiceManager.Messages.ShowWarning(this, ShellSR.DocumentNameUsed, name);
        return false;
      }

      if (initParameters.Project != null && 
        initParameters.Project.GetItemByMoniker(name, true) != null)
      {
        if (!silent)
          ServiceManager.Messages.ShowWarning(this, string.Format(CultureInfo.CurrentCulture, ShellSR.FileItemAlreadyExists, name, initParameters.Project.Name));
        return false;
      }

      return true;
    }

    /// <summary>
    /// Updates the buttons according to state of controls and selected items.
    /// </summary>
    private void UpdateControls()
    {
      // The name box is enabled only while a template is selected, so Add also requires a
      // selection and a non-empty name.
      btAdd.Enabled = edName.Enabled && edName.Text != "";
    }

    private void InitializeComponent()
    {
      components = new Container();
      this.btAdd = new SimpleButton();
      this.btCancel = new SimpleButton();
      this.btHelp = new SimpleButton();
      this.lbName = new LabelControl();
      this.edName = new TextEdit();
      this.lvNewItems = new CategoryListView();

      this.SuspendLayout();
      // 
      // lvNewItems
      // 
      this.lvNewItems.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) 
        | AnchorStyles.Left) 
        | AnchorStyles.Right;
      this.lvNewItems.Location = new Point(10, 0);
      this.lvNewItems.Name = "lvNewItems";
      this.lvNewItems.Size = new Size(513, 305);
      this.lvNewItems.TabIndex = 1;
      this.lvNewItems.SelectedIndexChanged += new EventHandler<CategoryListEventArgs>(this.lvNewItems_SelectedIndexChanged);
      this.lvNewItems.DoubleClick += new EventHandler(this.lvNewItems_DoubleClick);
      // 
      // btAdd
      // 
      this.btAdd.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
      this.btAdd.Location = new Point(288, 346);
      this.btAdd.Name = "btAdd";
      this.btAdd.Size = new Size(75, 25);
      this.btAdd.TabIndex = 6;
      this.btAdd.Click += new EventHandler(this.btAdd_Click);
      // 
      // btCancel
      // 
      this.btCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.Location = new Point(368, 346);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new Size(75, 25);
      this.btCancel.TabIndex = 7;
      this.btCancel.Click += new EventHandler(this.btCancel_Click);
      this.btCancel.Text = "Cancel";
      // 
      // btHelp
      // 
      this.btHelp.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
      this.btHelp.Location = new Point(448, 346);
      this.btHelp.Name = "btHelp";
      this.btHelp.Size = new Size(75, 25);
      this.btHelp.TabIndex = 8;
      this.btHelp.Click += new EventHandler(this.btHelp_Click);
      this.btHelp.Text = "Help";
      // 
      // lbName
      // 
      this.lbName.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
      this.lbName.AutoSize = true;
      this.lbName.Location = new Point(8, 320);
      this.lbName.Name = "lbName";
      this.lbName.Size = new Size(33, 17);
      this.lbName.TabIndex = 4;
      this.lbName.Text = "&Name:";
      // 
      // edName
      // 
      this.edName.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left) 
        | AnchorStyles.Right);
      this.edName.Location = new Point(51, 316);
      this.edName.Name = "edName";
      this.edName.Size = new Size(472, 21);
      this.edName.TabIndex = 5;
      this.edName.Text = "";
      this.edName.TextChanged += new EventHandler(this.edName_TextChanged);
      // 
      // NewItemForm
      // 
      this.AcceptButton = this.btAdd;
      this.CancelButton = this.btCancel;
      this.ClientSize = new Size(535, 378);
      this.MinimumSize = new Size(500, 350);
      this.Controls.Add(this.edName);
      this.Controls.Add(this.lbName);
      this.Controls.Add(this.btCancel);
      this.Controls.Add(this.btHelp);
      this.Controls.Add(this.btAdd);
      this.Controls.Add(this.lvNewItems);
      this.MinimizeBox = false;
      this.MaximizeBox = false;
      this.HelpButton = false;
      this.Name = "NewItemForm";
      this.StartPosition = FormStartPosition.CenterParent;
      this.ResumeLayout(false);
    }

    //--------------------------------------------------------------------------
    private void InitializeStrings()
    {
      btCancel.Text = ShellRes.NewItemForm_btCancel_Text;
      btHelp.Text = ShellRes.NewItemForm_btHelp_Text;
      lbName.Text = ShellRes.NewItemForm_lbName_Text;
    }

    // -------------------------------------------------------------------------
    private void lvNewItems_SelectedIndexChanged(object sender, CategoryListEventArgs e)
    {
      // A null selection disables the name controls but keeps the previous selectedNewItem; Add
      // stays disabled through UpdateControls.
      if (e.SelectedItem != null)
      {
        lbName.Enabled = edName.Enabled = true;
        selectedNewItem = (FileItemInfo)e.SelectedItem;
        // Overwrites any typed name; setting Text raises TextChanged, which also runs
        // UpdateControls.
        edName.Text = GenerateItemName(selectedNewItem);
      }
      else
        lbName.Enabled = edName.Enabled = false;

      UpdateControls();
    }

    private void btAdd_Click(object sender, System.EventArgs e)
    {
      // Characters are checked first; the name conflict check then uses the moniker with the
      // extension already appended.
      if (edName.Text.IndexOfAny(Constants.InvalidCharacters) >= 0)
      {
        ServiceManager.Messages.ShowWarning(this, string.Format(CultureInfo.CurrentCulture, ErrorsRes.FileNameHasInvalidCharacters, FileUtils.GetInvalidCharsString(false)));
        return;
      }

      // Setting OK closes the modal dialog; on a conflict a warning is shown and the dialog stays
      // open.
      if (CheckNameUsage(NewItemMoniker, false))
        DialogResult = DialogResult.OK;
    }

    void btCancel_Click(object sender, EventArgs e)
    {
      // Clearing the selection makes the second condition in Show fail, in addition to the
      // button's Cancel DialogResult.
      selectedNewItem = null;
    }

    void btHelp_Click(object sender, EventArgs e)
    {
      ShowHelp();
    }

    void edName_TextChanged(object sender, EventArgs e)
    {
      UpdateControls();
    }
   
    void lvNewItems_DoubleClick(object sender, EventArgs e)
    {
      // Double-click acts as Add only when Add is enabled, so it goes through the same validation.
      if (btAdd.Enabled)
        btAdd.PerformClick();
    }
  }
}
