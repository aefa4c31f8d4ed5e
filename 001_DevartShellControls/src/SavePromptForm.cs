/*
 * Asks the user which pending items to save before closing. Callers add items with AddItem, show
 * the dialog, then read the DialogResult set by the Yes, No or Cancel button together with
 * GetSelectedItems. Each item is wrapped in a SaveItem that carries its starting selection and an
 * indent flag. OnLoad copies those flags into the multi-select list, and the owner-drawn list
 * paints each wrapper's ToString text, so indented items show a two-space prefix.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using Devart.Shell;
using Devart.Shell.Utils;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// Wraps one listed object; the list box holds these wrappers, not the objects themselves.
	/// </summary>
	public class SaveItem
	{
		public object Item;
		public bool Select;
		private bool indent;

		public SaveItem(object item, bool indent, bool select)
		{
			Item = item;
			Select = select;
			this.indent = indent;
		}

		/// <summary>
		/// Produces the shown text and adds two leading spaces when indented, e.g. "Query1" becomes
		/// "  Query1"; a null Item throws here.
		/// </summary>
		public override string ToString()
		{
			string res = Item.ToString();
			if (this.indent)
				res = "  " + res;
			return res;
		}

	}

	public class SavePromptForm : SizeableDialog
	{
		#region Component Designer generated code
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;
        private LabelControl lbPrompt;
        private ListBoxControl lbxDocuments;
        private SimpleButton btYes;
        private SimpleButton btNo;
        private SimpleButton btCancel;
        private SimpleButton btHelp;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lbPrompt = new DevExpress.XtraEditors.LabelControl();
            this.lbxDocuments = new DevExpress.XtraEditors.ListBoxControl();
            this.btYes = new DevExpress.XtraEditors.SimpleButton();
            this.btNo = new DevExpress.XtraEditors.SimpleButton();
            this.btCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btHelp = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // lbPrompt
            // 
            this.lbPrompt.AutoSize = true;
            this.lbPrompt.Location = new System.Drawing.Point(11, 8);
            this.lbPrompt.Name = "lbPrompt";
            this.lbPrompt.Size = new System.Drawing.Size(190, 14);
            this.lbPrompt.TabIndex = 4;
            this.lbPrompt.Text = "&Save changes to the following items?";
            // 
            // lbxDocuments
            // 
            this.lbxDocuments.HorizontalScrollbar = true;
            this.lbxDocuments.ImeMode = System.Windows.Forms.ImeMode.On;
            this.lbxDocuments.Location = new System.Drawing.Point(11, 26);
            this.lbxDocuments.Name = "lbxDocuments";
            this.lbxDocuments.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lbxDocuments.Size = new System.Drawing.Size(356, 173);
            this.lbxDocuments.TabIndex = 5;
            // 
            // btYes
            // 
            this.btYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btYes.Location = new System.Drawing.Point(52, 229);
            this.btYes.Name = "btYes";
            this.btYes.TabIndex = 0;
            this.btYes.Text = "&Yes";
            // 
            // btNo
            // 
            this.btNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btNo.Location = new System.Drawing.Point(132, 229);
            this.btNo.Name = "btNo";
            this.btNo.TabIndex = 1;
            this.btNo.Text = "&No";
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(212, 229);
            this.btCancel.Name = "btCancel";
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "Cancel";
            // 
            // btHelp
            // 
            this.btHelp.Location = new System.Drawing.Point(292, 229);
            this.btHelp.Name = "btHelp";
            this.btHelp.TabIndex = 3;
            this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
            this.btHelp.Text = "Help";
            // 
            // SavePromptForm
            // 
            this.AcceptButton = this.btYes;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(378, 263);
            this.Controls.Add(this.btHelp);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btNo);
            this.Controls.Add(this.btYes);
            this.Controls.Add(this.lbxDocuments);
            this.Controls.Add(this.lbPrompt);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SavePromptForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

		}
		#endregion

        private bool allowSelectItems = true;

		public SavePromptForm()
		{
			InitializeComponent();
			// Replaces the designer texts with resource strings; the caption then takes the
			// application name.
			InitializeStrings();
			Text = ServiceManager.Shell.ApplicationName;
			HelpKeyword = CommonHelpKeywords.SavePrompt;
			this.lbxDocuments.DrawItem += new ListBoxDrawItemEventHandler(this.lbxDocuments_DrawItem);
			this.lbxDocuments.MeasureItem += new MeasureItemEventHandler(this.lbxDocuments_MeasureItem);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			lbxDocuments = null;
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Copies each SaveItem's Select flag into the list selection once the form loads; items
		/// added after this point are not touched here.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			for (int i = 0; i < lbxDocuments.Items.Count; i++)
				lbxDocuments.SetSelected(i, ((SaveItem)lbxDocuments.Items[i]).Select);
			// Puts first focus on Yes, which is also the AcceptButton, so Enter answers Yes.
			btYes.Focus();
		}

		public bool ShowCancelButton
		{
			// Only toggles the button's Enabled state; the button stays on the form.
			get { return btCancel.Enabled; }
			set
			{
				if (value == btCancel.Enabled)
					return;
				btCancel.Enabled = value;
			}
		}

		public bool AllowSelectItems
		{
			get { return allowSelectItems; }
			set { this.allowSelectItems = value; }
		}

		
		public void AddItem(object item, bool indent, bool select)
		{
			SaveItem saveItem = new SaveItem(item, indent, select);
			lbxDocuments.Items.Add(saveItem);
		}

		/// <summary>
		/// Returns the selected SaveItem wrappers, so callers read each one's Item field to reach
		/// the object that was added.
		/// </summary>
		public ICollection GetSelectedItems()
		{
			return lbxDocuments.SelectedItems;
		}

		private void InitializeStrings()
		{
			lbPrompt.Text = Devart.Shell.Controls.ControlsRes.SavePromptForm_lbPrompt_Text;
			btYes.Text = Devart.Shell.Controls.ControlsRes.SavePromptForm_btYes_Text;
			btNo.Text = Devart.Shell.Controls.ControlsRes.SavePromptForm_btNo_Text;
			btCancel.Text = Devart.Shell.Controls.ControlsRes.SavePromptForm_btCancel_Text;
			btHelp.Text = Devart.Shell.Controls.ControlsRes.SavePromptForm_btHelp_Text;
		}

		/// <summary>
		/// Paints each row itself: fills the row background, draws the wrapper's text at the row's
		/// top-left, and marks the event handled so the default drawing is skipped.
		/// </summary>
		private void lbxDocuments_DrawItem(object sender, ListBoxDrawItemEventArgs e)
		{
			SaveItem item = (SaveItem)lbxDocuments.Items[e.Index];

			Color backColor = e.Appearance.BackColor;

			Rectangle rect = e.Bounds;

			using (Brush backgroundBrush = new SolidBrush(backColor))
			{
				e.Graphics.FillRectangle(backgroundBrush, rect);
			}

			using (Brush drawBrush = new SolidBrush(e.Appearance.ForeColor))
				e.Graphics.DrawString(item.ToString(), e.Appearance.Font,
					drawBrush, rect.Left, rect.Top);
			e.Handled = true;
		}

		private void lbxDocuments_MeasureItem(object sender, MeasureItemEventArgs e)
		{
			int itemHeight = lbxDocuments.ItemHeight;
			// Rows grow by a quarter when the system uses large fonts, e.g. an item height of 16
			// becomes 20.
			if (WinUtils.SystemHasLargeFonts)
				itemHeight = (int)(itemHeight * 1.25);
			e.ItemHeight = itemHeight;
		}

		/// <summary>
		/// Opens help for the SavePrompt keyword through the base dialog's help handling.
		/// </summary>
		private void btHelp_Click(object sender, EventArgs e)
		{
			ShowHelp();
		}
	}
}
