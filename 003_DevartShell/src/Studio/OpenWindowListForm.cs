/*
 * Shows a resizable dialog that lists the shell's open windows and lets the user activate, save or
 * close them. CreateList fills the list once at construction and stores each IWindow in its item's
 * Tag, which every button handler reads back. UpdateButtons runs on each selection change and
 * after closing windows, so button states follow the selection. Activate stores the chosen window
 * and closes the dialog with OK; the caller reads it back through WindowToActivate.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Devart.Shell.Controls;
using Devart.Shell.Utils;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace Devart.Shell.Studio
{
	internal class OpenWindowListForm : SizeableDialog
	{
		#region Fields
		private SimpleButton btActivate;
		private SimpleButton btSave;
		private SimpleButton btCloseWindow;
		private SimpleButton btClose;
		private ColumnHeader clName;
		private ColumnHeader clPath;
		private ListView listView;
		private SimpleButton btHelp;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components;
		private IWindow windowToActivate;
        #endregion

		/// <summary>
		/// Default constructor.
		/// </summary>
		public OpenWindowListForm()
		{
			// Form position and size are saved and restored between openings.
			this.useRegistrySaving = true;
			this.LayoutInfo = LayoutInfo.SavePosition | LayoutInfo.SaveSize | LayoutInfo.AllowSuperMaximize;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs after InitializeComponent so the resource strings replace the designer's
			// literal texts.
			InitializeStrings();
			this.Font = WinUtils.FontTahoma;

			// Fills the list only after the controls exist; the list is not refreshed while the
			// dialog stays open.
			CreateList();
			this.HelpKeyword = CommonHelpKeywords.WindowList;
		}

		#region Methods	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Gets window to activate.
		/// </summary>
		public IWindow WindowToActivate { get { return this.windowToActivate; } }

		#region Private Methods
		/// <summary>
		/// Tool windows are listed only when they are visible and not linkable. Every other window
		/// is treated as a document window, and its path column is filled only when its document
		/// supports IPersistFileFormat. The shell's active window starts selected and focused.
		/// </summary>
		private void CreateList()
		{
			this.listView.BeginUpdate();
			try
			{
				this.listView.Items.Clear();
				IDocument document;
				IToolWindow toolWindow;
				foreach (IWindow window in 
					ServiceManager.Windows)
				{
					string caption = window.Caption;
					string path = string.Empty;
					toolWindow = window as IToolWindow;
					if (toolWindow == null)
					{
						document = ((IDocumentWindow)window).Document;
						if (document is IPersistFileFormat)
						{
							path = document.Moniker;
						}
					}
					else if (toolWindow.Linkable || !toolWindow.Visible)
						continue;

					// Tag keeps the window so that activate, save and close can act on it later.
					ListViewItem item = this.listView.Items.Add(caption);
					item.SubItems.Add(path);
					item.Selected = ServiceManager.Windows.ActiveWindow == window;
					item.Focused = item.Selected;
					item.Tag = window;
				}
				if (!this.listView.Focused)
				{
					this.listView.Focus();
				}
			}
			finally
			{
				this.listView.EndUpdate();
			}
		}

		/// <summary>
		/// Activate needs exactly one selected item, and Close needs at least one. A selected
		/// document counts toward Save when it is modified, or when it is new and supports
		/// IPersistFileFormat; this test is OR-ed into Save's current state. With no selection,
		/// Save is disabled.
		/// </summary>
		private void UpdateButtons()
		{
			int selCount = this.listView.SelectedItems.Count;
			this.btActivate.Enabled = selCount == 1;
			this.btCloseWindow.Enabled = selCount > 0;
			if (selCount > 0)
			{
				foreach (ListViewItem listItem in this.listView.SelectedItems)
				{
					IDocumentWindow docWindow = listItem.Tag as IDocumentWindow;
					if (docWindow != null)
					{
						IDocument document;
						document = ((IDocumentWindow)listItem.Tag).Document;
						this.btSave.Enabled = this.btSave.Enabled || (document != null && (document.Modified || (document is IPersistFileFormat && document.IsNew)));
					}
				}
			}
			else 
				this.btSave.Enabled = false;
		}
		#endregion

		#endregion

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listView = new System.Windows.Forms.ListView();
			this.clName = new System.Windows.Forms.ColumnHeader();
			this.clPath = new System.Windows.Forms.ColumnHeader();
			this.btActivate = new DevExpress.XtraEditors.SimpleButton();
			this.btSave = new DevExpress.XtraEditors.SimpleButton();
			this.btCloseWindow = new DevExpress.XtraEditors.SimpleButton();
			this.btClose = new DevExpress.XtraEditors.SimpleButton();
			this.btHelp = new DevExpress.XtraEditors.SimpleButton();
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.clName,
																						this.clPath});
			this.listView.FullRowSelect = true;
			this.listView.Location = new System.Drawing.Point(8, 8);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(376, 248);
			this.listView.TabIndex = 0;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.HideSelection = false;
			this.listView.DoubleClick += new System.EventHandler(this.listView_DoubleClick);
			this.listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_KeyDown);
			this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
			// 
			// clName
			// 
			this.clName.Width = 150;
			this.clName.Text = "Name";
			// 
			// clPath
			// 
			this.clPath.Width = 222;
			this.clPath.Text = "Path";
			// 
			// btActivate
			// 
			this.btActivate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btActivate.Enabled = false;
			this.btActivate.Location = new System.Drawing.Point(392, 8);
			this.btActivate.Name = "btActivate";
			this.btActivate.Size = new System.Drawing.Size(104, 25);
			this.btActivate.TabIndex = 1;
			this.btActivate.Click += new System.EventHandler(this.btActivate_Click);
			this.btActivate.Text = "&Activate";
			// 
			// btSave
			// 
			this.btSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btSave.Enabled = false;
			this.btSave.Location = new System.Drawing.Point(392, 40);
			this.btSave.Name = "btSave";
			this.btSave.Size = new System.Drawing.Size(104, 25);
			this.btSave.TabIndex = 2;
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btSave.Text = "&Save";
			// 
			// btCloseWindow
			// 
			this.btCloseWindow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btCloseWindow.Enabled = false;
			this.btCloseWindow.Location = new System.Drawing.Point(392, 80);
			this.btCloseWindow.Name = "btCloseWindow";
			this.btCloseWindow.Size = new System.Drawing.Size(104, 25);
			this.btCloseWindow.TabIndex = 3;
			this.btCloseWindow.Click += new System.EventHandler(this.btCloseWindow_Click);
			this.btCloseWindow.Text = "&Close Window(s)";
			// 
			// btClose
			// 
			this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btClose.Location = new System.Drawing.Point(339, 272);
			this.btClose.Name = "btClose";
			this.btClose.Size = new System.Drawing.Size(75, 25);
			this.btClose.TabIndex = 4;
			this.btClose.Click += new System.EventHandler(this.btClose_Click);
			this.btClose.Text = "Close";
			// 
			// btHelp
			// 
			this.btHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btHelp.Location = new System.Drawing.Point(421, 272);
			this.btHelp.Name = "btHelp";
			this.btHelp.Size = new System.Drawing.Size(75, 25);
			this.btHelp.TabIndex = 5;
			this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
			this.btHelp.Text = "Help";
			// 
			// OpenWindowListForm
			// 
			this.CancelButton = this.btClose;
			this.ClientSize = new System.Drawing.Size(506, 309);
			this.ShowInTaskbar = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btHelp,
																		  this.btClose,
																		  this.btCloseWindow,
																		  this.btSave,
																		  this.btActivate,
																		  this.listView});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(310, 220);
			this.Name = "OpenWindowListForm";
			this.Text = "Windows";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.SizeChanged += new System.EventHandler(this.OpenWindowListForm_SizeChanged);
			this.ResumeLayout(false);

		}
		#endregion

		#region Strings initialization
		private void InitializeStrings()
		{
			this.clName.Text = ShellRes.OpenWindowListForm_clName_Text;
			this.clPath.Text = ShellRes.OpenWindowListForm_clPath_Text;
			this.btActivate.Text = ShellRes.OpenWindowListForm_btActivate_Text;
			this.btSave.Text = ShellRes.OpenWindowListForm_btSave_Text;
			this.btCloseWindow.Text = ShellRes.OpenWindowListForm_btCloseWindow_Text;
			this.btClose.Text = ShellRes.OpenWindowListForm_btClose_Text;
			this.btHelp.Text = ShellRes.OpenWindowListForm_btHelp_Text;
			this.Text = ShellRes.OpenWindowListForm_this_Text;
		}
		#endregion

		private void btClose_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Closes the documents of all selected document windows in one call. The last selected
		/// index is captured before any rows are removed.
		/// </summary>
		private void btCloseWindow_Click(object sender, System.EventArgs e)
		{
			this.listView.BeginUpdate();
			try
			{
				ArrayList documentsToClose = new ArrayList();
				ListView.SelectedListViewItemCollection items = this.listView.SelectedItems;
				
				for (int i = 0; i < items.Count; i++)
				{
					IDocumentWindow docWindow = items[i].Tag as IDocumentWindow;
					if (docWindow != null)
						documentsToClose.Add(docWindow.Document);
				}
				// close selected document windows
				bool result = ServiceManager.Documents.CloseDocuments(documentsToClose, SaveOptions.None);
				// close tool windows, closed during above operation
				int selectedIndex = this.listView.SelectedIndices[this.listView.SelectedIndices.Count - 1];
				// Walks backwards so that removing a row does not shift rows not yet visited. A
				// document row is removed only if its Document is now null. Tool windows are
				// closed only when the document close returned true.
				for (int i = items.Count - 1; i >= 0; i--)
				{
					IDocumentWindow docWindow = items[i].Tag as IDocumentWindow;
					if (docWindow != null)
					{
						if (docWindow.Document == null)
							this.listView.Items.RemoveAt(this.listView.SelectedIndices[i]);
					}
					else if ((items[i].Tag as IToolWindow) != null & result)
					{
						(items[i].Tag as IToolWindow).Close();
						this.listView.Items.RemoveAt(this.listView.SelectedIndices[i]);
					}
				}
				// Re-selects a row near the old position, clamped to the end. With 5 rows, the
				// last selection at index 4, and 2 rows removed, index 2 is selected.
				if (this.listView.Items.Count > 0 && this.listView.SelectedItems.Count == 0)
				{
					if (selectedIndex >= this.listView.Items.Count)
						selectedIndex = this.listView.Items.Count - 1;
					this.listView.Items[selectedIndex].Selected = true;
					this.listView.Items[selectedIndex].Focused = true;
				}
			}
			finally
			{
				this.listView.EndUpdate();
			}
			this.UpdateButtons();
		}

		/// <summary>
		/// Saves the selected documents in list order and stops at the first null document or
		/// failed save. Each saved row gets its caption and full path refreshed, since the caption
		/// or file name may change on save.
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
			int i;
			IDocumentService documents = ServiceManager.Documents;
			for (i = 0; i < this.listView.SelectedItems.Count; i++)
			{
				if (this.listView.SelectedItems[i].Tag is IToolWindow)
					continue;

				// get document's info
				IDocument doc = ((IDocumentWindow)this.listView.SelectedItems[i].Tag).Document;
				// save document
				if (doc == null || !documents.SaveDocument(doc, SaveOptions.None, null))
					break;
				// update list item
				string caption = doc.Window.Caption;
				string path;
				if (doc is IPersistFileFormat)
					path = Path.GetFullPath(doc.Moniker);
				else
					path = "";
				this.listView.SelectedItems[i].Text = caption;
				this.listView.SelectedItems[i].SubItems[1].Text = path;
			}
		}

		private void btActivate_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			// Only the first selected item is used; the button is enabled only when exactly one
			// item is selected.
			this.windowToActivate = this.listView.SelectedItems[0].Tag as IWindow;
		}

		private void listView_DoubleClick(object sender, System.EventArgs e)
		{
			this.btActivate.PerformClick();
		}

		private void listView_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter && this.btActivate.Enabled)
			{
				// Handles Enter here so the key press goes no further once activation has run.
				e.SuppressKeyPress = true;
				this.btActivate.PerformClick();
			}
		}

		private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.UpdateButtons();
		}

		private void btHelp_Click(object sender, System.EventArgs e)
		{
			ShowHelp();
		}

		private void OpenWindowListForm_SizeChanged(object sender, System.EventArgs e)
		{
			// Fills the rest of the width with the path column. For example, a client width of 372
			// with the name column at 150 gives 222.
			this.listView.Columns[1].Width = this.listView.ClientSize.Width - this.listView.Columns[0].Width;
		}
	}
}
