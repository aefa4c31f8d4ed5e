/*
 * A resizable dialog that shows a caption label above a text editor, with OK, Cancel and Help
 * buttons below. The editor comes from the shared editor service and is added after the designer
 * layout. Its top and height are recomputed from the measured caption text when the window handle
 * is created and when the caption changes, so it fills the space between the label and the button
 * row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell.Controls;

namespace Devart.Shell {
	internal class CodeEditorForm : SizeableDialog, ICodeEditorForm {
		private System.Windows.Forms.Label lbCaption;
		private Control edCode;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btHelp;
		
		public CodeEditorForm() {
			InitializeComponent();
			this.btOK.Text = GlossaryRes.OkButton;
			this.btCancel.Text = GlossaryRes.CancelButton;
			this.btHelp.Text = GlossaryRes.HelpButton;

			// The left edge and width match the label, so both sit at the 8-pixel margin of the
			// 600-pixel client area.
			edCode = ServiceManager.TextEditors.CreateEditor(TextEditorType.RichTextBox) as Control;
			edCode.Anchor =	AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			edCode.Left = 8;
			edCode.Width = 584;

			this.Controls.Add(edCode);
		}

		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			ResizeEditor();
		}

		private void ResizeEditor() {
			// Measuring text needs a window handle. Before one exists, the label keeps its
			// designer height of 14 and only the editor is placed.
			if (IsHandleCreated) {
				using (Graphics graphics = Graphics.FromHwnd(this.Handle)) {
					lbCaption.Height = (int)graphics.MeasureString(lbCaption.Text, lbCaption.Font, lbCaption.Width).Height;
				}
			}
			edCode.Top = lbCaption.Top + lbCaption.Height + 8;
			// Example: with a client height of 400, a label top of 8 and a measured height of 14,
			// the editor starts at 30 and gets 400 - 30 - 25 - 16 = 329 pixels, leaving room for
			// the 25-pixel buttons.
			edCode.Height = this.ClientSize.Height - edCode.Top - btOK.Height - 16;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.lbCaption = new System.Windows.Forms.Label();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.btHelp = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbCaption
			// 
			this.lbCaption.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left);
			this.lbCaption.AutoSize = false;
			this.lbCaption.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbCaption.Location = new System.Drawing.Point(8, 8);
			this.lbCaption.Name = "lbCaption";
			this.lbCaption.Size = new System.Drawing.Size(584, 14);
			this.lbCaption.TabIndex = 0;
			// 
			// btOK
			// 
			this.btOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btOK.Location = new System.Drawing.Point(357, 367);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 25);
			this.btOK.TabIndex = 2;
			// 
			// btCancel
			// 
			this.btCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btCancel.Location = new System.Drawing.Point(437, 367);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 25);
			this.btCancel.TabIndex = 3;
			// 
			// btHelp
			// 
			this.btHelp.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btHelp.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btHelp.Location = new System.Drawing.Point(517, 367);
			this.btHelp.Name = "btHelp";
			this.btHelp.Size = new System.Drawing.Size(75, 25);
			this.btHelp.TabIndex = 4;
			this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
			// 
			// CodeEditorForm
			// 
			this.AcceptButton = this.btOK;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(600, 400);
			this.Controls.Add(this.lbCaption);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btHelp);
			this.MinimumSize = new System.Drawing.Size(320, 200);
			this.Name = "CodeEditorForm";
			this.ResumeLayout(false);

		}
		#endregion
		#region ICodeEditorForm Members

		public string Caption {
			get { return this.Text; }
			set { 
				this.Text = value;
				// A new title can arrive after the handle exists, so the editor layout is redone
				// here.
				ResizeEditor();
			}
		}

		public string CodeDescription {
			get { return lbCaption.Text; }
			set { lbCaption.Text = value; }
		}

		public ICodeEditor Editor {
			get { return (ICodeEditor)this.edCode; }
		}

		string ICodeEditorForm.HelpKeyword {
			get {
				return HelpKeyword;
			}
			set {
				HelpKeyword = value;
			}
		}

		private void btHelp_Click(object sender, EventArgs e) {
			ShowHelp();
		}

		DialogResult ICodeEditorForm.ShowDialog() {
			return this.ShowDialog();
		}

		#endregion
	}
}
