/*
 * A dialog that lets the user pick a folder from a tree whose contents come from an
 * IFolderBrowserProvider, loaded one level at a time on a BackgroundWorker. The constructor draws
 * the icons, fills the path box from the given path or the provider's Directory, splits that path
 * into segments, and starts loading the top level with the tree disabled and a loading animation
 * shown. Each finished load adds nodes with a placeholder child. If a node matches the next path
 * segment, loading continues into it until the path runs out or a segment is not found. Expanding
 * a node whose only child is the placeholder starts a load for it, and selecting a node writes its
 * provider-formatted path into the box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Data.Common;
using Crownwood.DotNetMagic.Controls;
using Devart.Common;
using Devart.Data.Utils;
using Devart.Shell.Utils;
using DevExpress.XtraEditors;
using Timer = System.Windows.Forms.Timer;
using Devart.Shell.Controls;

namespace Devart.DbForge.Wizards
{
	public class FolderBrowserForm : SizeableDialog
    {
        private SimpleButton btnCancel;
        private TreeControl tvDirectories;
        private ImageList imageList;
        private LabelControl lbSelectFolder;
        private TextEdit edSelectedPath;
        private LabelControl lbSelectedPath;
        private SimpleButton btnOk;
        private PanelControl treePanel;
		/// <summary>
		/// Started with each expand-triggered load. If the load has not finished after 200 ms, the
		/// tick marks the node's caption as loading. The completion handler stops it.
		/// </summary>
		private Timer waitNodeTimer;
      	/// <summary>
      	/// Text of the placeholder child. BeforeExpand recognises the placeholder as a node's only
      	/// child with ImageIndex -1, not by this text.
      	/// </summary>
      	private const string FakeNode = "FakeNode";
		/// <summary>
		/// Suffix appended to a loading node's caption. The constructor sets it empty, so nothing
		/// visible is appended and AfterSelect skips its trimming.
		/// </summary>
		private string nodeLoading;
        private Shell.IFolderBrowserProvider folderBrowserProvider;
		private System.ComponentModel.BackgroundWorker backWorker;
		/// <summary>
		/// Node whose children are being loaded, or null for the top level. FillDirectories sets it
		/// before the worker starts because both DoWork and the completion handler read it.
		/// </summary>
		private Node parentNode;
        private Devart.Shell.Controls.LoadingCircle refreshCircle;
        private System.Windows.Forms.Label lbLoading;
        /// <summary>
        /// Path segments not yet located in the tree during initial navigation. It is null once
        /// navigation ends or a segment is not found.
        /// </summary>
        private List<string> defaultDirectoryPath;
        private System.ComponentModel.IContainer components;

        public FolderBrowserForm(Shell.IFolderBrowserProvider provider, string path)
        {
            this.folderBrowserProvider = provider;
            InitializeComponent();

            InitializeStrings();
            this.HasDrives = false;
            this.nodeLoading = "";

			// Under a Russian UI locale the path box starts 14 px further right and is 14 px
			// narrower. Its right edge stays at 363, as with the designer values 88 + 275.
			if (string.Compare(Devart.Shell.ServiceManager.Shell.LocaleInfo.TwoLetterISOLanguageName, "ru", StringComparison.OrdinalIgnoreCase) == 0)
			{
				this.edSelectedPath.Location = new System.Drawing.Point(102, 295);
				this.edSelectedPath.Size = new System.Drawing.Size(261, 20);
			}

			Devart.Shell.IVisualStyleService visualStyle = Devart.Shell.ServiceManager.TryGetService<Devart.Shell.IVisualStyleService>();
            if (visualStyle != null && visualStyle.Style == Shell.Controls.VisualStyle.GDI)
            {
                this.treePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
                this.tvDirectories.BorderStyle = Crownwood.DotNetMagic.Controls.TreeBorderStyle.Theme;
            }

            // Gives the loading label and circle the tree's background so they sit over it without
            // a visible box.
            this.lbLoading.BackColor = this.refreshCircle.BackColor = this.tvDirectories.BackColor;
            
			this.SelectedPath = path;
            
            // These settings replace the designer's Depth24Bit and Transparent values.
            this.imageList.TransparentColor = System.Drawing.SystemColors.ButtonShadow;
            this.imageList.ColorDepth = ColorDepth.Depth16Bit;

            // Images are added in a fixed order: 0 drive, 1 closed folder, 2 open folder.
            // RunWorkerCompleted assigns these indices.
            System.Drawing.Icon driveIcon = Devart.Shell.Utils.WinUtils.GetDriveIcon("c:\\", IconSize.Small);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(driveIcon.Width, driveIcon.Height);
            System.Drawing.Graphics grfx = System.Drawing.Graphics.FromImage(bitmap);
            // Each icon is drawn onto a bitmap already filled with the tree's background, so its
            // transparent pixels take that colour.
            grfx.Clear(this.tvDirectories.BackColor);
            grfx.DrawIcon(driveIcon, 0, 0);
            this.imageList.Images.Add(bitmap);

            System.Drawing.Icon folderIcon = Devart.Shell.Utils.WinUtils.GetFolderIcon(string.Empty, IconSize.Small, false);
            bitmap = new System.Drawing.Bitmap(folderIcon.Width, folderIcon.Height);
            grfx = System.Drawing.Graphics.FromImage(bitmap);
            grfx.Clear(this.tvDirectories.BackColor);
            grfx.DrawIcon(folderIcon, 0, 0);
            this.imageList.Images.Add(bitmap);

            System.Drawing.Icon folderOpenIcon = Devart.Shell.Utils.WinUtils.GetFolderIcon(string.Empty, IconSize.Small, true);
            bitmap = new System.Drawing.Bitmap(folderOpenIcon.Width, folderOpenIcon.Height);
            grfx = System.Drawing.Graphics.FromImage(bitmap);
            grfx.Clear(this.tvDirectories.BackColor);
            grfx.DrawIcon(Devart.Shell.Utils.WinUtils.GetFolderIcon(string.Empty, IconSize.Small, true), 0, 0);
            this.imageList.Images.Add(bitmap);

            this.tvDirectories.ImageList = this.imageList;
            
			// With no path passed in, the provider's Directory is used. A DbException from it
			// leaves the box empty.
			try
            {
                if (string.IsNullOrEmpty(this.edSelectedPath.Text))
                    this.edSelectedPath.Text = this.folderBrowserProvider.Directory;
            }
            catch (DbException)
            {
                this.edSelectedPath.Text = string.Empty;
            }

			// Separators are trimmed from both ends, then the path is split. For example,
			// "C:\Work\Db\" becomes "C:\Work\Db", which gives the segments "C:", "Work" and "Db".
			char[] dirSepChars = new char[] {Path.DirectorySeparatorChar,
				Path.AltDirectorySeparatorChar};
			string defaultDirectoryText = this.edSelectedPath.Text.TrimEnd(dirSepChars).TrimStart(dirSepChars);

			if (!string.IsNullOrEmpty(defaultDirectoryText))
			{
				this.defaultDirectoryPath = new List<string>(5);
				this.defaultDirectoryPath.AddRange(defaultDirectoryText.Split(dirSepChars));
			}

            // The tree stays disabled with the animation running until navigation ends;
            // RunWorkerCompleted re-enables it.
            UpdateRefreshCirclePosition();
            ShowRefreshCircle(true);
            this.tvDirectories.Enabled = false;
			
			FillDirectories(null);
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

		public string SelectedPath
		{
			get { return this.edSelectedPath.Text; }
			set { this.edSelectedPath.Text = value; }
		}

        public bool HasDrives { get; set; }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateRefreshCirclePosition();
        }

        /// <summary>
        /// DoWork checks CancellationPending only after GetDirectories returns. It then yields a
        /// null result, which the completion handler ignores.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            this.folderBrowserProvider.Cancel();
            this.backWorker.CancelAsync();
        }

		/// <summary>
		/// Callers must not start a load while the worker is busy: BeforeExpand checks IsBusy, and
		/// the completion handler calls this only after the previous run has finished.
		/// </summary>
		private void FillDirectories(Node parentNode)
		{
			this.parentNode = parentNode;
			this.backWorker.RunWorkerAsync(parentNode);
		}

        private void UpdateRefreshCirclePosition()
        {
            // Centres the circle over the tree, 5 px above the middle. With a 353 px tree and a 30
            // px circle, it sits 161 px from the tree's left edge.
            this.refreshCircle.Left = this.tvDirectories.Left + (this.tvDirectories.Width - this.refreshCircle.Width) / 2;
            this.refreshCircle.Top = this.tvDirectories.Top + (this.tvDirectories.Height - this.refreshCircle.Height) / 2 - 5;

            // The label goes 3 px below the circle, centred under it and then shifted 5 px right.
            this.lbLoading.Top = this.refreshCircle.Top + this.refreshCircle.Height + 3;
            this.lbLoading.Left = this.refreshCircle.Left + this.refreshCircle.Width / 2 - this.lbLoading.Width / 2 + 5;
        }

        private void ShowRefreshCircle(bool show)
        {
            this.lbLoading.Visible = this.refreshCircle.Active = this.refreshCircle.Visible = show;
        }
        
		#region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.tvDirectories = new Crownwood.DotNetMagic.Controls.TreeControl();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.lbSelectFolder = new DevExpress.XtraEditors.LabelControl();
            this.edSelectedPath = new DevExpress.XtraEditors.TextEdit();
            this.lbSelectedPath = new DevExpress.XtraEditors.LabelControl();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.waitNodeTimer = new System.Windows.Forms.Timer(components);
            this.backWorker = new System.ComponentModel.BackgroundWorker();
			this.refreshCircle = new Shell.Controls.LoadingCircle();
			this.lbLoading = new System.Windows.Forms.Label();
            this.treePanel = new DevExpress.XtraEditors.PanelControl();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(288, 323);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "&Cancel";
            // 
            // tvDirectories
            //
            
            this.tvDirectories.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvDirectories.BorderStyle = Crownwood.DotNetMagic.Controls.TreeBorderStyle.None;
            this.tvDirectories.AutoEdit = false;
			this.tvDirectories.ForeColor = System.Drawing.Color.Black;
            this.tvDirectories.Location = new System.Drawing.Point(0, 0);
            this.tvDirectories.Name = "tvDirectories";
            this.tvDirectories.Size = new System.Drawing.Size(353, 260);
            this.tvDirectories.TabIndex = 1;
            this.tvDirectories.BeforeExpand += new Crownwood.DotNetMagic.Controls.CancelNodeEventHandler(this.tvDirectories_BeforeExpand);
            this.tvDirectories.AfterSelect += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.tvDirectories_AfterSelect);
            // 
            // treePanel
            // 
            this.treePanel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.treePanel.Location = new System.Drawing.Point(8, 24);
            this.treePanel.Name = "treePanel";
            this.treePanel.Size = new System.Drawing.Size(355, 262);
            this.treePanel.Controls.Add(this.tvDirectories);
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // lbSelectFolder
            // 
            this.lbSelectFolder.AutoSize = true;
            this.lbSelectFolder.Location = new System.Drawing.Point(10, 6);
            this.lbSelectFolder.Name = "lbSelectFolder";
            this.lbSelectFolder.TabIndex = 0;
			this.lbSelectFolder.Text = "&Select the folder:";
            // 
            // edSelectedPath
            // 
            this.edSelectedPath.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.edSelectedPath.Location = new System.Drawing.Point(88, 295);
            this.edSelectedPath.Name = "edSelectedPath";
            this.edSelectedPath.Size = new System.Drawing.Size(275, 20);
            this.edSelectedPath.TabIndex = 3;
            // 
            // lbSelectedPath
            // 
            this.lbSelectedPath.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.lbSelectedPath.AutoSize = true;
            this.lbSelectedPath.Location = new System.Drawing.Point(8, 298);
            this.lbSelectedPath.Name = "lbSelectedPath";
            this.lbSelectedPath.Size = new System.Drawing.Size(76, 13);
            this.lbSelectedPath.TabIndex = 2;
			this.lbSelectedPath.Text = "Selected &path:";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(207, 323);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "&OK";
            // 
            // refreshCircle
            // 
			this.refreshCircle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.refreshCircle.Active = false;
			this.refreshCircle.Visible = false;
			this.refreshCircle.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.refreshCircle.Name = "refreshCircle";
			this.refreshCircle.Size = new System.Drawing.Size(30, 30);
			this.refreshCircle.Location = new System.Drawing.Point(143, 134);
			this.refreshCircle.NumberSpoke = 13;
			this.refreshCircle.SpokeThickness = 2;
			this.refreshCircle.InnerCircleRadius = 7;
			this.refreshCircle.OuterCircleRadius = 12;
			this.refreshCircle.RotationSpeed = 50;
			this.refreshCircle.Color = System.Drawing.Color.MediumSeaGreen;
			this.refreshCircle.TabIndex = 26;

			this.lbLoading.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lbLoading.AutoSize = true;
			this.lbLoading.Visible = false;
			this.lbLoading.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lbLoading.Name = "lbLoading";
			this.lbLoading.Location = new System.Drawing.Point(143, 134);
			this.lbLoading.TabIndex = 27;
			this.lbLoading.Text = "Please wait...";
			this.lbLoading.FlatStyle = System.Windows.Forms.FlatStyle.System;
			// 
			// backWorker
			//
			this.backWorker.WorkerSupportsCancellation = true;
			this.backWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backWorker_DoWork);
			this.backWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backWorker_RunWorkerCompleted);
			// 
			// waitNodeTimer
			// 
			this.waitNodeTimer.Interval = 200;
			this.waitNodeTimer.Tick += new System.EventHandler(this.waitNodeTimer_Tick);
			//
            // FolderBrowserForm
            //
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.refreshCircle);
            this.Controls.Add(this.lbLoading);
			this.Controls.Add(this.edSelectedPath);
            this.Controls.Add(this.lbSelectedPath);
            this.Controls.Add(this.lbSelectFolder);
            this.Controls.Add(this.treePanel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(318, 288);
            this.ClientSize = new System.Drawing.Size(371, 354);
            this.Name = "FolderBrowserForm";
            this.Text = "Browse For Folder";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void InitializeStrings()
        {
            this.lbSelectFolder.Text = Shell.Controls.ControlsRes.FolderBrowserForm_lbSelectFolder_Text;
            this.lbSelectedPath.Text = Shell.Controls.ControlsRes.FolderBrowserForm_lbSelectedPath_Text;
            this.btnOk.Text = Shell.Controls.ControlsRes.FolderBrowserForm_btnOk_Text;
            this.lbLoading.Text = Shell.Controls.ControlsRes.FolderBrowserForm_lbLoading_Text;
            this.Text = Shell.Controls.ControlsRes.FolderBrowserForm_this_Text;
            this.btnCancel.Text = Shell.Controls.ControlsRes.FolderBrowserForm_btnCancel_Text;
        }

		#region Wait node
		private void waitNodeTimer_Tick(object sender, EventArgs e)
		{
			// The timer is stopped first so it fires once per load. The original caption goes into
			// Tag before the suffix is appended, so the caption can be restored and AfterSelect
			// knows to trim.
			this.waitNodeTimer.Stop();
			if (this.parentNode != null)
			{
				this.parentNode.Tag = this.parentNode.Text;
				this.parentNode.Text += nodeLoading;
			}
		}
		#endregion

		private void backWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			this.waitNodeTimer.Stop();
            // A null result means the load was cancelled, and the tree is left untouched.
            List<string> dirs = e.Result as List<string>;
            if (dirs == null)
                return;

			Crownwood.DotNetMagic.Controls.Node selNode = null;
			NodeCollection nodes = this.parentNode == null ? this.tvDirectories.Nodes : this.parentNode.Nodes;
			// Clearing the collection also removes the placeholder child that triggered this load.
			nodes.Clear();
			foreach (string dir in dirs)
			{
				Node newNode = nodes.Add(new Node(dir));
				// Top-level entries use the drive icon for both states when HasDrives is set; all
				// other nodes get closed/open folder icons.
				if (this.parentNode == null && this.HasDrives)
				{
					newNode.SelectedImageIndex = newNode.ImageIndex = 0;
				}
				else
				{
					newNode.ImageIndex = 1;
					newNode.SelectedImageIndex = 2;
				}
				// The placeholder gives every new node an expand button, so expanding it goes
				// through BeforeExpand to load its children.
				newNode.Nodes.Add(new Node(FakeNode));
                // Compares case-insensitively against the next remaining segment. If several
                // entries match, the last one is used.
                if (this.defaultDirectoryPath != null && this.defaultDirectoryPath.Count > 0 && string.Compare(dir, this.defaultDirectoryPath[0],
                    true, CultureInfo.CurrentCulture) == 0)
                    selNode = newNode;
			}

		    // A match consumes one segment. After the last segment the node is selected, and
		    // AfterSelect writes its path. Otherwise its children are loaded next while the tree
		    // stays disabled.
		    if (selNode != null)
		    {
		        this.defaultDirectoryPath.RemoveAt(0);

		        if (this.defaultDirectoryPath.Count == 0)
		        {
		            this.tvDirectories.SelectedNode = selNode;
		            this.defaultDirectoryPath = null;
		        }
		        else
		            FillDirectories(selNode);
		    }
		    else if (selNode == null && this.defaultDirectoryPath != null)
		    {
		        // With no match, selecting the parent and then nothing would make AfterSelect
		        // rewrite the box twice, so the typed path is saved and restored and navigation
		        // stops.
		        string text = this.SelectedPath;
		        this.tvDirectories.SelectedNode = this.parentNode;
		        this.tvDirectories.SelectedNode = null;
		        this.SelectedPath = text;
		        this.defaultDirectoryPath = null;
		    }

		    if (this.defaultDirectoryPath == null)
		    {
                ShowRefreshCircle(false);
		        this.tvDirectories.Enabled = true;
		    }

		    // Tag holds the caption from before the timer changed it. It is put back and cleared
		    // so AfterSelect stops trimming the path. A load done before the timer fired left
		    // Tag null and the caption as it was.
		    if (this.parentNode != null)
			{
				string text = this.parentNode.Tag as string;
				if (text != null && this.parentNode.Text != text)
				{
					this.parentNode.Text = text;
					this.parentNode.Tag = null;
				}
				// The loaded children have image indices 0 or 1, so this expand passes straight
				// through BeforeExpand.
				this.parentNode.Expand();
			}
		}

		private void backWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
		    try
		    {
                // Runs on the worker thread and asks the provider for the parent's full path, or
                // passes null for the top level.
                e.Result = this.folderBrowserProvider.GetDirectories(this.parentNode == null ? null : this.parentNode.FullPath);
		    }
            catch (Shell.VersionControl.VCException vcEx)
		    {
				// A version-control failure sets an Abort result and is rethrown as a
				// MessageException. Messages containing "authorization failed" are replaced by a
				// resource string.
				this.DialogResult = DialogResult.Abort;
				if (vcEx.Message.Contains("authorization failed"))
				{
					throw new Shell.MessageException(Shell.ControlsSR.ExAuthorizationFailed);
		        }
				else
					throw new Shell.MessageException(vcEx.Message);
		    }

            if (this.backWorker.CancellationPending)
            {
                e.Result = null;
                return;
            }
		}

		private void tvDirectories_BeforeExpand(object sender, Crownwood.DotNetMagic.Controls.CancelNodeEventArgs e)
		{
			// Only a node whose single child is the placeholder triggers a load; any other expand
			// proceeds normally.
			if (e.Node.Nodes.Count != 1 || e.Node.Nodes[0].ImageIndex != -1)
				return;

			// When a load is already running, the expand is cancelled without loading, so the user
			// has to expand again later.
			if (!this.backWorker.IsBusy)
			{
				FillDirectories(e.Node);
				this.waitNodeTimer.Start();
			}
			// The native expand is cancelled; the completion handler expands the node once its
			// children are in place.
			e.Cancel = true;
		}

		private void tvDirectories_AfterSelect(object sender, Crownwood.DotNetMagic.Controls.NodeEventArgs e)
		{
			if (this.tvDirectories.SelectedNode != null)
			{
				string fullPath = this.tvDirectories.SelectedNode.FullPath;
				// A non-null Tag means the loading suffix is still on the caption, so that many
				// characters are removed from the end of FullPath.
				if (this.tvDirectories.SelectedNode.Tag != null && !string.IsNullOrEmpty(nodeLoading))
					fullPath = fullPath.Remove(fullPath.Length - nodeLoading.Length);
				this.edSelectedPath.Text = fullPath;
			}
			else
				this.edSelectedPath.Text = string.Empty;

            // Runs even after the box is cleared, so the provider formats the empty path too.
            this.SelectedPath = this.folderBrowserProvider.FormatSelectedPath(this.SelectedPath);
		}
	}
}
