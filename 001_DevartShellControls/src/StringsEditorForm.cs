/*
 * Edits a list of strings in a modal dialog built on ListEditorForm, which supplies the list box
 * and buttons. The caller's list is copied into the list box and written back, into the same list
 * instance, only when OK is clicked. The text box feeds Add and Replace. UpdateButtons recomputes
 * which buttons are enabled after each edit, and can also block values that exactly match an
 * existing entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Devart.Shell.Utils;

namespace Devart.Shell.Controls {

  public class StringsEditorForm : ListEditorForm {

    private System.Windows.Forms.TextBox edValue;
    private System.ComponentModel.Container components = null;

    private List<string> strings = null;
    private bool checkUnique = false;

    public StringsEditorForm(List<string> strings, bool checkUnique) {
      InitializeComponent();
      // Runs after InitializeComponent so the localized caption replaces the "Edit Values" set
      // there.
      InitializeStrings();
      this.checkUnique = checkUnique;

      this.strings = strings;
      foreach (string s in strings) {
        lbxValues.Items.Add(s);
      }

      btReplace.Enabled = (strings.Count > 0);
      btDelete.Enabled = btReplace.Enabled;

      if (strings.Count > 0)
        lbxValues.SelectedIndex = 0;
      else
        ActiveControl = edValue;

      UpdateButtons();

      this.HelpKeyword = CommonHelpKeywords.StringsEditor;
    }

    protected override void Dispose( bool disposing ) {
      if (disposing)
        if (components != null)
          components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// The same list the caller passed in; it reflects the edits only after OK.
    /// </summary>
    public List<string> Strings {
      get {
        return strings;
      }
    }

    private void UpdateButtons() {
      string item = string.Empty;
      if (lbxValues.SelectedItem != null)
        item = (string)lbxValues.SelectedItem;

      btDelete.Enabled = item != string.Empty;

      bool unique = true;
      if (checkUnique) {
        for (int i = 0; i < lbxValues.Items.Count; i++) {
          // Case-sensitive exact comparison; when checkUnique is set, a match with any entry, the
          // selected one included, disables both Add and Replace.
          if (String.Compare((string)lbxValues.Items[i], edValue.Text, false) == 0) {
            unique = false;
            break;
          }
        }
      }

      // Replace needs a selected item and non-empty text that differs from it, as well as the
      // uniqueness check.
      btReplace.Enabled = unique && item != string.Empty && edValue.Text != string.Empty && item != edValue.Text;
      btAdd.Enabled = unique && edValue.Text != string.Empty;
    }

    private void InitializeComponent() {
      this.edValue = new System.Windows.Forms.TextBox();

      this.SuspendLayout();

      // lbxValues
      this.lbxValues.Enter += new System.EventHandler(this.lbxValues_Enter);
      this.lbxValues.SelectedIndexChanged += new System.EventHandler(this.lbxValues_SelectedIndexChanged);
      // btAdd
      this.btAdd.Click += new System.EventHandler(this.Add_Click);
      // edValue
      this.edValue.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right);
      this.edValue.Location = new System.Drawing.Point(8, 168);
      this.edValue.Name = "edValue";
      this.edValue.Size = new System.Drawing.Size(296, 21);
      this.edValue.TabIndex = 1;
      this.edValue.TextChanged += new  System.EventHandler(this.edValue_TextChanged);
      this.edValue.Enter += new System.EventHandler(this.edValue_Enter);
      // btReplace
      this.btReplace.Click += new System.EventHandler(this.btReplace_Click);
      // btDelete
      this.btDelete.Click += new System.EventHandler(this.Delete_Click);
      // btOK
      btOK.Click += new System.EventHandler(this.btOK_Click);

      this.Controls.AddRange(new Control[] {
                                             this.edValue});
      this.Name = "StringsEditorForm";
      this.Text = "Edit Values";
      this.ResumeLayout(false);
    }

    private void InitializeStrings() {
      this.Text = ControlsRes.StringsEditorForm_this_Text;
    }

    private void btOK_Click(object sender, EventArgs e) {
      // Clears and refills the caller's list in place, so any other reference to that list sees
      // the result.
      strings.Clear();
      foreach (string s in lbxValues.Items)
        strings.Add(s);
    }

    private void lbxValues_SelectedIndexChanged(object sender, EventArgs e) {
      if (lbxValues.SelectedItem != null)
        edValue.Text = lbxValues.SelectedItem.ToString();
      else
        edValue.Text = string.Empty;
    }

    private void Add_Click(object sender, EventArgs e) {
      if (edValue.Text != string.Empty) {
        // Items.Add returns the new index; selecting it copies the text back into the box before
        // the box is cleared.
        lbxValues.SelectedIndex = lbxValues.Items.Add(edValue.Text);
        edValue.Text = string.Empty;
        UpdateButtons();
        edValue.Select();
      }
    }

    private void btReplace_Click(object sender, EventArgs e) {
      if (lbxValues.SelectedIndex >= 0) {
        lbxValues.Items[lbxValues.SelectedIndex] = edValue.Text;
        UpdateButtons();
      }
    }

    private void Delete_Click(object sender, EventArgs e) {
      if (lbxValues.SelectedIndex >= 0) {
        int idx = lbxValues.SelectedIndex;
        lbxValues.Items.RemoveAt(idx);
        // Keeps a selection after the delete: the same index if an item remains there, otherwise
        // the one before it. Example: 3 items, delete index 2, so idx becomes 1; deleting the only
        // item leaves no selection.
        if (idx >= lbxValues.Items.Count)
          idx--;
        if (idx >= 0)
          lbxValues.SelectedIndex = idx;
        UpdateButtons();
      }
    }

    private void lbxValues_Enter(object sender, EventArgs e) {
      // Enter confirms the dialog while the list has focus, but adds a value while the text box
      // has focus.
      AcceptButton = btOK;
    }

    private void edValue_Enter(object sender, EventArgs e) {
      edValue.SelectAll();
      AcceptButton = btAdd;
    }

    private void edValue_TextChanged(object sender, EventArgs e) {
      UpdateButtons();
    }

  }

}
