/*
 * Runs a dialog where the user browses drives and folders on the left, builds an ordered list of
 * folder paths on the right, and can save that list under a name as a named folder set. The
 * constructor fills namedSets and the set combo from the caller's dictionary. An activeSet that is
 * not a known name is read as a semicolon-separated list of paths. Every navigation step ends in
 * UpdateDirectoryNavigationControls, which lists the subfolders of the path shown in
 * cbAvailableFolders. The currentSet and disableValueChanging fields link the combo's change
 * events, so switching sets can offer to save edits first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Devart.Shell.Controls;
using Devart.Shell.Utils;
using Devart.Shell.Interfaces;
using DevExpress.XtraEditors.Controls;
using ImageListBoxItem = Devart.Shell.Controls.ImageListBoxItem;
using ListBox = System.Windows.Forms.ListBox;

namespace Devart.Shell {
	internal class ChooseFolderForm : SizeableDialog	{
		#region Constructor
		public ChooseFolderForm(Dictionary<string, string[]> set, string activeSet)
		{
			InitializeComponent();
			InitializeStrings();

			// Each list's Tag holds the button that FolderList_SelectedValueChanged enables when
			// that list has a selection.
			lbxDirectoryContent.Tag = btnAddFolder;
			lbxDirectoryContent.ImageList = ServiceManager.Images.ImageList;
			lbxSelectedFolders.Tag = btnRemoveFolder;
			// These Tags are the step added to the selected index by btnNavigateToItem_Clicked: -1
			// moves an item up, 1 moves it down.
			btnPrevItem.Tag = -1;
			btnNextItem.Tag = 1;

			// Index 0 is the default unnamed set entry; btnDelete_Clicked selects index 0 to
			// return to it.
			cbNamedFolders.Properties.Items.Add(ShellRes.ChooseFolderForm_cbNamedFolders_Text);
			cbNamedFolders.SelectedIndex = 0;

			ServiceManager.Windows.AdjustControlsStyle(this);

			// When set is null, activeSet is ignored entirely and the dialog starts with an empty
			// selection.
			if (set != null) {
				foreach (KeyValuePair<string, string[]> pair in set) {
					namedSets[pair.Key] = pair.Value;
					cbNamedFolders.Properties.Items.Add(pair.Key);
				}

				if (activeSet != null && namedSets.ContainsKey(activeSet))
					cbNamedFolders.SelectedIndex = cbNamedFolders.Properties.Items.IndexOf(activeSet); 
				else if (!String.IsNullOrEmpty(activeSet)) {
					// For example, "C:\A;D:\B" gives two entries. Empty segments, such as those
					// from ";;", are added as empty strings because Split keeps them.
					string[] set_elements = activeSet.Split(";".ToCharArray());
					foreach (string set_element in set_elements)
						lbxSelectedFolders.Items.Add(set_element);
				}
			}

			IImageRepository images = ServiceManager.Images;
			btnPrevItem.Image = images.GetImage(ImageIndexes.Up);
			btnNextItem.Image = images.GetImage(ImageIndexes.Down);
			btnAddFolder.Image = images.GetImage(ImageIndexes.Right);
			btnRemoveFolder.Image = images.GetImage(ImageIndexes.Left);
			btnUpDir.Image = images.GetImage(ImageIndexes.Folder);

			btnOK.Enabled = lbxSelectedFolders.Items.Count > 0;
			UpdateDirectoryNavigationControls(rootPath);
		}
		#endregion

		#region Fields
		private IContainer components;
		private System.Windows.Forms.Label lbFolderSet;
		private SimpleButton btnApply;
		private SimpleButton btnDelete;
		private System.Windows.Forms.GroupBox gbAvailableFolders;
		private SimpleButton btnUpDir;
		private DevExpress.XtraEditors.MRUEdit cbAvailableFolders;
		private SimpleButton btnAddFolder;
		private SimpleButton btnRemoveFolder;
		private SimpleButton btnPrevItem;
		private SimpleButton btnNextItem;
		private System.Windows.Forms.ListBox lbxSelectedFolders;
		private System.Windows.Forms.Label lbSelectedFolders;
		private SimpleButton btnCancel;
		private SimpleButton btnOK;
		private Devart.Shell.Controls.ImageListBox lbxDirectoryContent;
		private DevExpress.XtraEditors.ComboBoxEdit cbNamedFolders;
		private System.Windows.Forms.Label lbText;
		/// <summary>
		/// Pseudo path that stands for the list of logical drives. It is shown in the path box and
		/// recognised by text comparison.
		/// </summary>
		private const string rootPath = "My Computer";
		#endregion

		#region Private Methods
		/// <summary>
		/// Shows fullPath in the path box and refills the left list with its subfolders. After
		/// Clear nothing is selected, so Add is normally disabled until the user picks an item.
		/// </summary>
		private void UpdateDirectoryNavigationControls(string fullPath) {
			cbAvailableFolders.Text = fullPath;
			string[] names = GetFolders(fullPath);
			lbxDirectoryContent.Items.Clear();
			if (names != null && names.Length > 0)
				foreach (string name in names)
					lbxDirectoryContent.Items.Add(new ImageListBoxItem(name, ServiceManager.Images.GetImageIndex(ImageIndexes.Folder)));
			btnAddFolder.Enabled = lbxDirectoryContent.SelectedIndex >= 0 && lbxDirectoryContent.Items.Count > 0;
			btnUpDir.Enabled = fullPath != rootPath;
		}
		/// <summary>
		/// Returns drive roots for an empty path or rootPath, otherwise the names of the immediate
		/// subdirectories. It returns null on I/O, argument or access errors, which callers handle
		/// as an empty list.
		/// </summary>
		private static string[] GetFolders(string path)
		{
			string[] names = null;

			try {
				if (String.IsNullOrEmpty(path) || path == rootPath) 
					names = Environment.GetLogicalDrives();
				else {
					names = Directory.GetDirectories(path);
					// Keeps only the last segment, e.g. "C:\Data\Logs" becomes "Logs".
					for (int i = 0; i < names.Length; i++) 
						names[i] = Path.GetFileName(names[i]);
				}
			}
			catch (IOException) { }
			catch (ArgumentException) { }
			catch (UnauthorizedAccessException) { }
			
			return names;
		}
		/// <summary>
		/// Maps a set name to its folder paths. Default-set entries are keyed by their joined paths
		/// and hold null.
		/// </summary>
		private Dictionary<String, String[]> namedSets =
			new Dictionary<string,string[]>();
		/// <summary>
		/// Compares the list with the stored array by membership only: equal length and every list
		/// item found. Stored {A,B} against list {B,A} gives false. A name that is not stored
		/// counts as modified unless it is the default text.
		/// </summary>
		private bool IsNamedSetModified(string name) {
			if (namedSets.ContainsKey(name)) {
				string[] set = namedSets[name];
				if (set != null) {
					if (set.Length == lbxSelectedFolders.Items.Count) {
						for (int i = 0; i < lbxSelectedFolders.Items.Count; i++)
							if (Array.IndexOf(set, lbxSelectedFolders.Items[i]) < 0)
								return true;
					}
					else
						return true;
				} else return lbxSelectedFolders.Items.Count > 0;
			}
			else
				return name != ShellRes.ChooseFolderForm_cbNamedFolders_Text;
			return false;
		}
		private bool IsDefaultNamedSet(string namedSetName) {
			return String.IsNullOrEmpty(namedSetName) || namedSetName == ShellRes.ChooseFolderForm_cbNamedFolders_Text;
		}
		/// <summary>
		/// Adds a new, non-default name to the combo once, then stores a snapshot of the current
		/// list.
		/// </summary>
		private void AddNamedSet(string namedSetName) {
			if (!namedSets.ContainsKey(namedSetName) && !IsDefaultNamedSet(namedSetName))
				cbNamedFolders.Properties.Items.Add(namedSetName);
			UpdateNamedSet(namedSetName);
		}
		private void UpdateNamedSet(string name) { 
			if (IsDefaultNamedSet(name)) {
				// For a default set the key is the joined path string and the value is null. For
				// example, list {C:\A, D:\B} is stored under the key "C:\A;D:\B".
				namedSets[ComposeDefaultSet()] = null;
				return;
			}
			string[] stringsArray = new string[lbxSelectedFolders.Items.Count];
			// Copies the items so that later list edits do not change the stored array.
			lbxSelectedFolders.Items.CopyTo(stringsArray, 0);
			namedSets[name] = stringsArray;
		}
		/// <summary>
		/// Joins the selected paths with ";" and no trailing separator; an empty list gives an
		/// empty string. This is the format the constructor splits for activeSet.
		/// </summary>
		private string ComposeDefaultSet() {
			StringBuilder sb = new StringBuilder();
			string[] stringsArray = new string[lbxSelectedFolders.Items.Count];
			lbxSelectedFolders.Items.CopyTo(stringsArray, 0);
			for (int i = 0; i < stringsArray.Length; i++) {
				sb.Append(stringsArray[i]);
				if (i < stringsArray.Length - 1)
					sb.Append(";");
			}
			return sb.ToString();
		}
		/// <summary>
		/// Appends a separator when the path has none, e.g. "C:" becomes "C:\", so the path is used
		/// as the drive root. Returns true only when it changed the path. rootPath is never
		/// altered.
		/// </summary>
		private static bool UpdatePath(ref string path) {
			if (path != rootPath) {
				if (path.IndexOf(Path.DirectorySeparatorChar) == -1) {
					path += Path.DirectorySeparatorChar;
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Overriden Methods
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
		/// <summary>
		/// For an existing path, returns the text before the last separator ("C:\Data\Logs" becomes
		/// "C:\Data"), or empty when there is no parent. For a path that does not exist, returns
		/// the longest leading run of segments that does exist, e.g. "C:\Data\Missing\X" gives
		/// "C:\Data".
		/// </summary>
		private string GetParentDirectory(string path) {
			if (Directory.Exists(path)) {
				if (Directory.GetParent(path) == null)
					return String.Empty;
				return path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));
			}
			string[] dirNames = path.Split(Path.DirectorySeparatorChar);
			string dirName = String.Empty;
			foreach (string dir in dirNames) {
				string path2Dir = dirName;
				if (!String.IsNullOrEmpty(path2Dir))
					path2Dir += Path.DirectorySeparatorChar;
				path2Dir += dir;
				if (!Directory.Exists(path2Dir))
					break;
				dirName = path2Dir;
			}
			return dirName;
		}
		#endregion

		#region Designer generated code

		/// <summary>
		/// Creates the controls, lays them out and wires their events; it must run before anything
		/// touches the controls. btnOK.Click is wired to btnApply_Clicked, so pressing OK also
		/// saves the current set.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.lbFolderSet = new System.Windows.Forms.Label();
			this.btnApply = new DevExpress.XtraEditors.SimpleButton();
			this.btnDelete = new DevExpress.XtraEditors.SimpleButton();
			this.gbAvailableFolders = new System.Windows.Forms.GroupBox();
			this.lbxDirectoryContent = new Devart.Shell.Controls.ImageListBox();
			this.btnUpDir = new DevExpress.XtraEditors.SimpleButton();
			this.cbAvailableFolders = new DevExpress.XtraEditors.MRUEdit();
			this.btnAddFolder = new DevExpress.XtraEditors.SimpleButton();
			this.btnRemoveFolder = new DevExpress.XtraEditors.SimpleButton();
			this.btnPrevItem = new DevExpress.XtraEditors.SimpleButton();
			this.btnNextItem = new DevExpress.XtraEditors.SimpleButton();
			this.lbxSelectedFolders = new System.Windows.Forms.ListBox();
			this.lbSelectedFolders = new System.Windows.Forms.Label();
			this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
			this.btnOK = new DevExpress.XtraEditors.SimpleButton();
			this.cbNamedFolders = new DevExpress.XtraEditors.ComboBoxEdit();
			this.lbText = new System.Windows.Forms.Label();
			this.gbAvailableFolders.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbAvailableFolders.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbNamedFolders.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// lbFolderSet
			// 
			this.lbFolderSet.AutoSize = true;
			this.lbFolderSet.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbFolderSet.Location = new System.Drawing.Point(8, 52);
			this.lbFolderSet.Name = "lbFolderSet";
			this.lbFolderSet.Size = new System.Drawing.Size(56, 13);
			this.lbFolderSet.TabIndex = 0;
			this.lbFolderSet.Text = "Folder &set:";
			// 
			// btnApply
			// 
			this.btnApply.Enabled = false;
			this.btnApply.Location = new System.Drawing.Point(240, 68);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(80, 23);
			this.btnApply.TabIndex = 1;
			this.btnApply.Text = "&Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Clicked);
			// 
			// btnDelete
			// 
			this.btnDelete.Enabled = false;
			this.btnDelete.Location = new System.Drawing.Point(328, 68);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(80, 23);
			this.btnDelete.TabIndex = 2;
			this.btnDelete.Text = "&Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Clicked);
			// 
			// gbAvailableFolders
			// 
			this.gbAvailableFolders.Controls.Add(this.lbxDirectoryContent);
			this.gbAvailableFolders.Controls.Add(this.btnUpDir);
			this.gbAvailableFolders.Controls.Add(this.cbAvailableFolders);
			this.gbAvailableFolders.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbAvailableFolders.Location = new System.Drawing.Point(8, 98);
			this.gbAvailableFolders.Name = "gbAvailableFolders";
			this.gbAvailableFolders.Size = new System.Drawing.Size(224, 215);
			this.gbAvailableFolders.TabIndex = 3;
			this.gbAvailableFolders.TabStop = false;
			this.gbAvailableFolders.Text = "A&vailable folders";
			// 
			// lbxDirectoryContent
			// 
			this.lbxDirectoryContent.Location = new System.Drawing.Point(8, 48);
			this.lbxDirectoryContent.Name = "lbxDirectoryContent";
			this.lbxDirectoryContent.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lbxDirectoryContent.Size = new System.Drawing.Size(208, 159);
			this.lbxDirectoryContent.TabIndex = 2;
			this.lbxDirectoryContent.SelectedValueChanged += new System.EventHandler(this.FolderList_SelectedValueChanged);
			this.lbxDirectoryContent.MouseDoubleClick += new MouseEventHandler(lbxDirectoryContent_MouseDoubleClick);
			// 
			// btnUpDir
			// 
			this.btnUpDir.Enabled = false;
			this.btnUpDir.Location = new System.Drawing.Point(194, 18);
			this.btnUpDir.Name = "btnUpDir";
			this.btnUpDir.Size = new System.Drawing.Size(23, 23);
			this.btnUpDir.TabIndex = 1;
			this.btnUpDir.Click += new System.EventHandler(this.btnUpDir_Click);
			// 
			// cbAvailableFolders
			// 
			this.cbAvailableFolders.EditValue = "";
			this.cbAvailableFolders.Location = new System.Drawing.Point(8, 18);
			this.cbAvailableFolders.Name = "cbAvailableFolders";
			this.cbAvailableFolders.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbAvailableFolders.Properties.ValidateOnEnterKey = true;
			this.cbAvailableFolders.Size = new System.Drawing.Size(180, 20);
			this.cbAvailableFolders.TabIndex = 0;
			this.cbAvailableFolders.Validating += new System.ComponentModel.CancelEventHandler(this.cbAvailableFolders_Validating);
			this.cbAvailableFolders.TextChanged += new System.EventHandler(this.cbAvailableFolders_TextChanged);
			// 
			// btnAddFolder
			// 
			this.btnAddFolder.Enabled = false;
			this.btnAddFolder.Location = new System.Drawing.Point(240, 188);
			this.btnAddFolder.Name = "btnAddFolder";
			this.btnAddFolder.Size = new System.Drawing.Size(23, 23);
			this.btnAddFolder.TabIndex = 4;
			this.btnAddFolder.Click += new System.EventHandler(this.btnAddFolder_Clicked);
			// 
			// btnRemoveFolder
			// 
			this.btnRemoveFolder.Enabled = false;
			this.btnRemoveFolder.Location = new System.Drawing.Point(240, 217);
			this.btnRemoveFolder.Name = "btnRemoveFolder";
			this.btnRemoveFolder.Size = new System.Drawing.Size(23, 23);
			this.btnRemoveFolder.TabIndex = 5;
			this.btnRemoveFolder.Click += new System.EventHandler(this.btnRemoveFolder_Clicked);
			// 
			// btnPrevItem
			// 
			this.btnPrevItem.Location = new System.Drawing.Point(473, 114);
			this.btnPrevItem.Name = "btnPrevItem";
			this.btnPrevItem.Size = new System.Drawing.Size(23, 23);
			this.btnPrevItem.TabIndex = 7;
			this.btnPrevItem.Click += new System.EventHandler(this.btnNavigateToItem_Clicked);
			// 
			// btnNextItem
			// 
			this.btnNextItem.Location = new System.Drawing.Point(473, 145);
			this.btnNextItem.Name = "btnNextItem";
			this.btnNextItem.Size = new System.Drawing.Size(23, 23);
			this.btnNextItem.TabIndex = 8;
			this.btnNextItem.Click += new System.EventHandler(this.btnNavigateToItem_Clicked);
			// 
			// lbxSelectedFolders
			// 
			this.lbxSelectedFolders.FormattingEnabled = true;
			this.lbxSelectedFolders.HorizontalScrollbar = true;
			this.lbxSelectedFolders.Location = new System.Drawing.Point(271, 114);
			this.lbxSelectedFolders.Name = "lbxSelectedFolders";
			this.lbxSelectedFolders.ScrollAlwaysVisible = true;
			this.lbxSelectedFolders.Size = new System.Drawing.Size(194, 199);
			this.lbxSelectedFolders.TabIndex = 6;
			this.lbxSelectedFolders.SelectedValueChanged += new System.EventHandler(this.FolderList_SelectedValueChanged);
			// 
			// lbSelectedFolders
			// 
			this.lbSelectedFolders.AutoSize = true;
			this.lbSelectedFolders.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbSelectedFolders.Location = new System.Drawing.Point(271, 98);
			this.lbSelectedFolders.Name = "lbSelectedFolders";
			this.lbSelectedFolders.Size = new System.Drawing.Size(86, 13);
			this.lbSelectedFolders.TabIndex = 10;
			this.lbSelectedFolders.Text = "S&elected folders:";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(416, 321);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Enabled = false;
			this.btnOK.Location = new System.Drawing.Point(328, 321);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 23);
			this.btnOK.TabIndex = 9;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(btnApply_Clicked);
			// 
			// cbNamedFolders
			// 
			this.cbNamedFolders.Location = new System.Drawing.Point(8, 68);
			this.cbNamedFolders.Name = "cbNamedFolders";
			this.cbNamedFolders.Properties.AutoComplete = false;
			this.cbNamedFolders.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbNamedFolders.Size = new System.Drawing.Size(224, 20);
			this.cbNamedFolders.TabIndex = 0;
			this.cbNamedFolders.Text = "<Unnamed folder set>";
			this.cbNamedFolders.SelectedIndexChanged += new System.EventHandler(this.cbNamedFolders_SelectedIndexChanged);
			this.cbNamedFolders.TextChanged += new System.EventHandler(this.cbNamedFolders_TextChanged);
			this.cbNamedFolders.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(cbNamedFolders_EditValueChanging);
			// 
			// lbText
			// 
			this.lbText.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbText.Location = new System.Drawing.Point(8, 9);
			this.lbText.Name = "lbText";
			this.lbText.Size = new System.Drawing.Size(481, 34);
			this.lbText.TabIndex = 11;
			this.lbText.Text = "Choose the search folders from available folders. You may also create a new set o" +
				"f search folders or modify an existing set of search folders.";
			// 
			// ChooseFolderForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(502, 351);
			this.Controls.Add(this.lbText);
			this.Controls.Add(this.cbNamedFolders);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lbxSelectedFolders);
			this.Controls.Add(this.lbSelectedFolders);
			this.Controls.Add(this.btnNextItem);
			this.Controls.Add(this.btnPrevItem);
			this.Controls.Add(this.btnRemoveFolder);
			this.Controls.Add(this.btnAddFolder);
			this.Controls.Add(this.gbAvailableFolders);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.lbFolderSet);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChooseFolderForm";
			this.Text = "Choose Search Folders";
			this.gbAvailableFolders.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbAvailableFolders.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbNamedFolders.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// Replaces the designer texts with resource strings, including the default set name that
		/// IsDefaultNamedSet compares against.
		/// </summary>
		private void InitializeStrings() {
			lbFolderSet.Text = ShellRes.ChooseFolderForm_lbFolderSet_Text;
			btnApply.Text = ShellRes.ChooseFolderForm_btnApply_Text;
			btnDelete.Text = ShellRes.ChooseFolderForm_btnDelete_Text;
			gbAvailableFolders.Text = ShellRes.ChooseFolderForm_gbAvailableFolders_Text;
			lbSelectedFolders.Text = ShellRes.ChooseFolderForm_lbSelectedFolders_Text;
			btnCancel.Text = ShellRes.ChooseFolderForm_btnCancel_Text;
			btnOK.Text = ShellRes.ChooseFolderForm_btnOK_Text;
			cbNamedFolders.Text = ShellRes.ChooseFolderForm_cbNamedFolders_Text;
			lbText.Text = ShellRes.ChooseFolderForm_lbText_Text;
			Text = ShellRes.ChooseFolderForm_this_Text;
		}

		#region Event handlers
		#region Handle directory navigation
		/// <summary>
		/// An empty parent (drive root) goes to the drive list. I/O or access errors also fall back
		/// to rootPath, and finally always refreshes the view.
		/// </summary>
		private void btnUpDir_Click(object sender, EventArgs e) {
			string fullPath = String.Empty;
			try {
				fullPath = GetParentDirectory(cbAvailableFolders.Text);
				if (String.IsNullOrEmpty(fullPath))
					fullPath = rootPath;
				UpdatePath(ref fullPath);
			} catch (IOException) {
				fullPath = rootPath;
			} catch (UnauthorizedAccessException) {
				fullPath = rootPath;
			} finally {
				UpdateDirectoryNavigationControls(fullPath);
			}
		}
		/// <summary>
		/// Scans visible items from TopIndex for the one under the cursor. It stops early once an
		/// item lies below the click, because later items are lower still.
		/// </summary>
		private void lbxDirectoryContent_MouseDoubleClick(object sender, MouseEventArgs e) {
			for (int i = lbxDirectoryContent.TopIndex; i < lbxDirectoryContent.Items.Count; i++) {
				Rectangle rect = lbxDirectoryContent.GetItemRectangle(i);
				if (rect.Contains(e.Location)) {
					// From the drive list the base is empty, so Path.Combine returns the drive
					// name itself, e.g. "C:\".
					string basePath = cbAvailableFolders.Text == rootPath ? String.Empty : cbAvailableFolders.Text;
					UpdatePath(ref basePath);
					UpdateDirectoryNavigationControls(Path.Combine(basePath, ((ImageListBoxItem)lbxDirectoryContent.Items[i]).Text));
					break;
				} else if (rect.Y > e.Y)
					break;
			}
		}
		/// <summary>
		/// Adds the full path of each selected folder, skipping exact text duplicates. It then
		/// selects the item after the last selected one, so repeated clicks add folders in turn. An
		/// ArgumentException from Path.Combine resets the view to the drive list.
		/// </summary>
		private void btnAddFolder_Clicked(object sender, EventArgs e) {
			string basePath = cbAvailableFolders.Text;
			int lastIndex = lbxDirectoryContent.SelectedIndices[lbxDirectoryContent.SelectedIndices.Count - 1];
			try {
				for (int i = 0; i < lbxDirectoryContent.SelectedIndices.Count; i++) {
					ImageListBoxItem item = lbxDirectoryContent.Items[lbxDirectoryContent.SelectedIndices[i]] as ImageListBoxItem;
					string path = Path.Combine(basePath, item.Text);
					if (!lbxSelectedFolders.Items.Contains(path))
						lbxSelectedFolders.Items.Add(path);
				}
				if ((++lastIndex) < lbxDirectoryContent.Items.Count) {
					lbxDirectoryContent.UnSelectAll();
					lbxDirectoryContent.SelectedIndex = lastIndex;
				}
				btnOK.Enabled = lbxSelectedFolders.Items.Count > 0;
			} catch (ArgumentException) {
				UpdateDirectoryNavigationControls(rootPath);
			}
		}
		/// <summary>
		/// Copies the selection before removing, because removing items changes SelectedItems. The
		/// selection then moves to the last removed index, clamped to the end. For example, with
		/// A,B,C,D and B,C removed, index 2 is clamped to 1, which selects D.
		/// </summary>
		private void btnRemoveFolder_Clicked(object sender, EventArgs e) {
			ArrayList removedItems = new ArrayList(lbxSelectedFolders.SelectedItems.Count);
			removedItems.AddRange(lbxSelectedFolders.SelectedItems);
			int index = lbxSelectedFolders.SelectedIndices[lbxSelectedFolders.SelectedIndices.Count - 1];
			foreach (object item in removedItems) {
				lbxSelectedFolders.Items.Remove(item);
			}
			if (lbxSelectedFolders.Items.Count > 0)
				lbxSelectedFolders.SelectedIndex = index < lbxSelectedFolders.Items.Count ? index : lbxSelectedFolders.Items.Count - 1;
			btnOK.Enabled = lbxSelectedFolders.Items.Count > 0;
		}

		/// <summary>
		/// A ListBox sender is read directly; any other sender is cast to ImageListBox. The Tag
		/// button is enabled only when the list has items and a selection.
		/// </summary>
		private void FolderList_SelectedValueChanged(object sender, EventArgs e) {
			SimpleButton buttonToSetEnable;
			int itemsCount, selectedIndex;
			ListBox listBoxItem = sender as ListBox;
			if (listBoxItem != null) {
				itemsCount = listBoxItem.Items.Count;
				selectedIndex = listBoxItem.SelectedIndex;
				buttonToSetEnable = (SimpleButton)listBoxItem.Tag;
			} else {
				ImageListBox imageListBoxItem = (ImageListBox)sender;
				itemsCount = imageListBoxItem.Items.Count;
				selectedIndex = imageListBoxItem.SelectedIndex;
				buttonToSetEnable = (SimpleButton)imageListBoxItem.Tag;
			}
			buttonToSetEnable.Enabled = itemsCount > 0 && selectedIndex >= 0;
		}
		/// <summary>
		/// Runs only after the text has changed. Drive names as returned by GetLogicalDrives, or
		/// existing directories, are normalised and added to the history. Otherwise a warning is
		/// shown, but navigation still happens and gives an empty list.
		/// </summary>
		private void cbAvailableFolders_Validating(object sender, CancelEventArgs e) {
			string text = cbAvailableFolders.Text;
			if (!availableFoldersNeedValidate || text == rootPath)
				return;

			List<string> driveNames = new List<string>(Directory.GetLogicalDrives());
			if (driveNames.IndexOf(text) >= 0 || Directory.Exists(text)) {
				UpdatePath(ref text);
				cbAvailableFolders.Properties.Items.Add(text);
				cbAvailableFolders.Text = text;
			} else
				ServiceManager.Messages.ShowWarning(null, StringsRes.FolderNotExistWarning, text);

			UpdateDirectoryNavigationControls(text);
			availableFoldersNeedValidate = false;
		}
		/// <summary>
		/// Set by TextChanged and cleared after validation, so unchanged text is not checked again.
		/// </summary>
		private bool availableFoldersNeedValidate = false;
		private void cbAvailableFolders_TextChanged(object sender, EventArgs e) {
			availableFoldersNeedValidate = true;
		}
		/// <summary>
		/// A move past either end is ignored. BeginUpdate keeps the list from redrawing between the
		/// remove and the insert.
		/// </summary>
		private void btnNavigateToItem_Clicked(object sender, EventArgs e) {
			int originalItemIndex = lbxSelectedFolders.SelectedIndex;
			if (originalItemIndex >= 0) {
				lbxSelectedFolders.BeginUpdate();
				try {
					int moveItemIndex = originalItemIndex + (int)((SimpleButton)sender).Tag;
					if (moveItemIndex >= 0 && moveItemIndex < lbxSelectedFolders.Items.Count) {
						object objectToMove = lbxSelectedFolders.Items[originalItemIndex];
						lbxSelectedFolders.Items.RemoveAt(originalItemIndex);
						lbxSelectedFolders.Items.Insert(moveItemIndex, objectToMove);
						lbxSelectedFolders.SelectedIndex = moveItemIndex;
					}
				} finally {
					lbxSelectedFolders.EndUpdate();
				}
			}
		}
		#endregion
		#endregion

		#region Working with named sets
		/// <summary>Gets the name of the selected named set</summary>
		public string SelectedNamedSet {
			// For the default set, returns the joined paths, which is the same format the
			// constructor accepts as activeSet.
			get {
				if (IsDefaultNamedSet(cbNamedFolders.Text))
					return ComposeDefaultSet();
				return cbNamedFolders.Text;
			}
		}
		/// <summary>Gets the named sets</summary>
		public Dictionary<String, String[]> NamedSets {
			// Returns the live dictionary, so changes made later in the dialog are visible through
			// it.
			get {
				return namedSets;
			}
		}
		/// <summary>
		/// Records the name being left, so SelectedIndexChanged can check it for edits. This is
		/// skipped during deletion.
		/// </summary>
		private void cbNamedFolders_EditValueChanging(object sender, ChangingEventArgs e) {
			if (disableValueChanging)
				return;
			currentSet = (string)e.OldValue;
		}
		private void cbNamedFolders_TextChanged(object sender, EventArgs e) {
			// Apply and Delete are enabled only for non-default names. Typing a new name and
			// pressing Apply creates that set.
			btnApply.Enabled = btnDelete.Enabled = !IsDefaultNamedSet(cbNamedFolders.Text);
			btnOK.Enabled = lbxSelectedFolders.Items.Count > 0;
		}
		private string currentSet = String.Empty;
		private void btnApply_Clicked(object sender, EventArgs e) {
			AddNamedSet(cbNamedFolders.Text);
		}
		/// <summary>
		/// Sets currentSet to the default text, so the switch to index 0 does not offer to save the
		/// deleted set. IsNamedSetModified returns false for that text unless it is a stored key.
		/// </summary>
		private void btnDelete_Clicked(object sender, EventArgs e) {
			try {
				disableValueChanging = true;
				string sourceFolderSetName = cbNamedFolders.Text;
				if (namedSets.ContainsKey(sourceFolderSetName))
					namedSets.Remove(sourceFolderSetName);
				if (cbNamedFolders.Properties.Items.Contains(cbNamedFolders.Text))
					cbNamedFolders.Properties.Items.Remove(cbNamedFolders.Text);
				currentSet = ShellRes.ChooseFolderForm_cbNamedFolders_Text;
				cbNamedFolders.SelectedIndex = 0;
				// Recomputes Remove's state after the switch has reloaded the selected list.
				btnRemoveFolder.Enabled = lbxSelectedFolders.Items.Count > 0 && lbxSelectedFolders.SelectedIndex >= 0;
			} finally {
				disableValueChanging = false;
			}
		}
		private bool disableValueChanging;
		/// <summary>
		/// Ignores out-of-range indices. If the set being left was edited, it asks to save: Yes
		/// saves under the old name, and Cancel returns before the list is reloaded. Otherwise the
		/// list is refilled from namedSets for the new name; unknown names and null entries give an
		/// empty list.
		/// </summary>
		private void cbNamedFolders_SelectedIndexChanged(object sender, EventArgs e) {
			if (cbNamedFolders.SelectedIndex < 0 || cbNamedFolders.SelectedIndex >= cbNamedFolders.Properties.Items.Count)
				return;
			if (!String.IsNullOrEmpty(currentSet) && IsNamedSetModified(currentSet)) {
				// Right-to-left cultures get right-aligned, RTL-reading message boxes.
				MessageBoxOptions options = 0;
				if (ServiceManager.CultureInfo.TextInfo.IsRightToLeft)
					options |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;

				DialogResult result = MessageBox.Show(ServiceManager.MainWindow, "Save changes to the named folder set?", null, 
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, options);

				if (result == DialogResult.Yes)
					AddNamedSet(currentSet);
				else if (result == DialogResult.Cancel)
					return;
			}

			lbxSelectedFolders.Items.Clear();
			string[] items = namedSets.ContainsKey(cbNamedFolders.Text)
				? namedSets[cbNamedFolders.Text] : null;
			if (items != null)
				foreach (string item in items)
					lbxSelectedFolders.Items.Add(item);
			// Stores the new name so the next switch compares against this set.
			currentSet = cbNamedFolders.Properties.Items[cbNamedFolders.SelectedIndex].ToString();
			btnOK.Enabled = lbxSelectedFolders.Items.Count > 0;
		}

		protected override string HelpKeyword {
			get {
				return CommonHelpKeywords.ChooseSearchFoldersForm;
			}
		}
		#endregion
	}
}
