using System;
using System.Drawing;
using System.Windows.Forms;
using Devart.Shell.Controls;
using Devart.Shell.Utils;

namespace Devart.Shell.Studio.Controls
{
	/// <summary>
	/// The Output tool window: a drop-down of the panes, a Clear All button and the text of the
	/// pane the output service shows. Text flushed by the service is appended; double-clicking a
	/// line that leads to an error navigates to it. Edit > Copy copies the selected text, Select
	/// All selects it all.
	/// </summary>
	internal class OutputControl : ToolWindowControl, IClipboardUser
	{
		private ToolStrip toolBar;
		private ToolStripLabel lPanes;
		private ToolStripComboBox cbPanes;
		private ToolStripButton btClear;
		private TextBox tbOutput;
		private Font outputFont;

		private StudioOutputService service;
		private StudioOutputPane shownPane;
		private bool updating;

		public OutputControl()
		{
			InitializeComponent();
			InitializeStrings();
			MiscUtils.SetToolWindowControlLayout(this, tbOutput);
			IImageRepository images = ServiceManager.Images;
			Image clearImage = images == null ? null : images.GetImage(63);
			if (clearImage != null)
			{
				btClear.Image = clearImage;
				btClear.DisplayStyle = ToolStripItemDisplayStyle.Image;
			}
			RegisterCommandHandlers("ClearAll", "Standard", new CommandHandler(ClearAll_Invoke), new CommandHandler(ClearAll_Update));
			RegisterCommandHandlers("SelectAll", "Standard", new CommandHandler(SelectAll_Invoke), new CommandHandler(ClearAll_Update));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (service != null)
				{
					service.UpdatePane -= new EventHandler(Service_UpdatePane);
					service.TextFlushed -= new OutputEventHandler(Service_TextFlushed);
					service = null;
				}
				if (outputFont != null)
				{
					outputFont.Dispose();
					outputFont = null;
				}
			}
			base.Dispose(disposing);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// The service is taken only now, so creating the window never asks for the service
			// while the service itself is being created.
			if (service == null)
			{
				service = ServiceManager.Output as StudioOutputService;
				if (service == null)
					return;
				service.UpdatePane += new EventHandler(Service_UpdatePane);
				service.TextFlushed += new OutputEventHandler(Service_TextFlushed);
			}
			if (string.IsNullOrEmpty(service.ActivePane) && service.Panes.Count > 0)
				service.ActivePane = service.Panes[0].Name;
			ShowActivePane();
		}

		private void InitializeComponent()
		{
			this.toolBar = new System.Windows.Forms.ToolStrip();
			this.lPanes = new System.Windows.Forms.ToolStripLabel();
			this.cbPanes = new System.Windows.Forms.ToolStripComboBox();
			this.btClear = new System.Windows.Forms.ToolStripButton();
			this.tbOutput = new System.Windows.Forms.TextBox();
			this.outputFont = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
			this.toolBar.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolBar
			// 
			this.toolBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.toolBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.lPanes, this.cbPanes, this.btClear });
			this.toolBar.Name = "toolBar";
			this.toolBar.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolBar.TabIndex = 0;
			// 
			// lPanes
			// 
			this.lPanes.Name = "lPanes";
			// 
			// cbPanes
			// 
			this.cbPanes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPanes.Name = "cbPanes";
			this.cbPanes.Size = new System.Drawing.Size(180, 21);
			this.cbPanes.SelectedIndexChanged += new System.EventHandler(this.cbPanes_SelectedIndexChanged);
			// 
			// btClear
			// 
			this.btClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btClear.Name = "btClear";
			this.btClear.Click += new System.EventHandler(this.btClear_Click);
			// 
			// tbOutput
			// 
			this.tbOutput.BackColor = System.Drawing.SystemColors.Window;
			this.tbOutput.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tbOutput.Font = this.outputFont;
			this.tbOutput.HideSelection = false;
			this.tbOutput.MaxLength = 0;
			this.tbOutput.Multiline = true;
			this.tbOutput.Name = "tbOutput";
			this.tbOutput.ReadOnly = true;
			this.tbOutput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbOutput.TabIndex = 1;
			this.tbOutput.WordWrap = false;
			this.tbOutput.DoubleClick += new System.EventHandler(this.tbOutput_DoubleClick);
			// 
			// OutputControl
			// 
			this.Controls.Add(this.tbOutput);
			this.Controls.Add(this.toolBar);
			this.Name = "OutputControl";
			this.toolBar.ResumeLayout(false);
			this.toolBar.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void InitializeStrings()
		{
			lPanes.Text = ShellSR.OutputPaneMenuItemFormat;
			btClear.Text = ShellSR.ClearAllCmdText;
			btClear.ToolTipText = ShellSR.ClearAllCmdTooltip;
		}

		#region Panes and text

		private StudioOutputPane FindPane(string name)
		{
			foreach (OutputPane pane in service.Panes)
				if (pane.Name == name)
					return pane as StudioOutputPane;
			return null;
		}

		/// <summary>
		/// Shows the service's active pane. The caret of the pane left is kept in it and restored
		/// when it is shown again; a pane without a kept caret is shown from its end. Text of the
		/// pane already shown is in the box (TextFlushed keeps it so), unless the pane was cleared.
		/// </summary>
		private void ShowActivePane()
		{
			if (service == null || IsDisposed)
				return;
			StudioOutputPane pane = FindPane(service.ActivePane);
			updating = true;
			try
			{
				if (cbPanes.Items.Count != service.Panes.Count)
				{
					cbPanes.Items.Clear();
					foreach (OutputPane item in service.Panes)
						cbPanes.Items.Add(item);
				}
				cbPanes.SelectedItem = pane;
			}
			finally
			{
				updating = false;
			}

			if (pane == shownPane)
			{
				if (pane != null && pane.Text.Length == 0 && tbOutput.TextLength > 0)
					tbOutput.Clear();
				return;
			}
			if (shownPane != null)
				shownPane.CarriagePosition = CaretPosition;
			shownPane = pane;
			tbOutput.AccessibleName = pane == null ? null : ShellSR.OutputPaneNamePrefix + pane.Caption;
			tbOutput.Text = pane == null ? string.Empty : pane.Text.ToString();
			if (pane != null && pane.CarriagePosition.Y >= 0)
				CaretPosition = pane.CarriagePosition;
			else
				ScrollToEnd();
		}

		/// <summary>
		/// The caret as (column, line).
		/// </summary>
		private Point CaretPosition
		{
			get
			{
				int index = tbOutput.SelectionStart;
				int line = tbOutput.GetLineFromCharIndex(index);
				int lineStart = tbOutput.GetFirstCharIndexFromLine(line);
				return new Point(lineStart < 0 ? 0 : index - lineStart, line);
			}
			set
			{
				int lineStart = tbOutput.GetFirstCharIndexFromLine(value.Y);
				if (lineStart < 0)
				{
					ScrollToEnd();
					return;
				}
				tbOutput.Select(Math.Min(lineStart + value.X, tbOutput.TextLength), 0);
				tbOutput.ScrollToCaret();
			}
		}

		private void ScrollToEnd()
		{
			tbOutput.Select(tbOutput.TextLength, 0);
			tbOutput.ScrollToCaret();
		}

		private void ClearShownPane()
		{
			if (service != null && shownPane != null)
				service.Clear(shownPane.Name);
		}

		#endregion

		#region Event handlers

		private void Service_UpdatePane(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(Service_UpdatePane), new object[] { sender, e });
				return;
			}
			ShowActivePane();
		}

		/// <summary>
		/// Null text with Refresh set means the pane's text was trimmed or started: it is loaded
		/// whole. Line -1 keeps the caret where it is; otherwise the view goes to the end.
		/// </summary>
		private void Service_TextFlushed(object sender, OutputEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new OutputEventHandler(Service_TextFlushed), new object[] { sender, e });
				return;
			}
			if (IsDisposed || shownPane == null || e.Pane != shownPane.Name)
				return;
			int selectionStart = tbOutput.SelectionStart;
			int selectionLength = tbOutput.SelectionLength;
			if (e.Refresh || e.Text == null)
				tbOutput.Text = shownPane.Text.ToString();
			else if (e.Text.Length > 0)
				tbOutput.AppendText(e.Text);
			else
				return;
			if (e.Line >= 0)
			{
				ScrollToEnd();
			}
			else
			{
				selectionStart = Math.Min(selectionStart, tbOutput.TextLength);
				tbOutput.Select(selectionStart, Math.Min(selectionLength, tbOutput.TextLength - selectionStart));
				tbOutput.ScrollToCaret();
			}
		}

		private void cbPanes_SelectedIndexChanged(object sender, EventArgs e)
		{
			OutputPane pane = cbPanes.SelectedItem as OutputPane;
			if (!updating && service != null && pane != null)
				service.ActivePane = pane.Name;
		}

		private void btClear_Click(object sender, EventArgs e)
		{
			ClearShownPane();
		}

		private void tbOutput_DoubleClick(object sender, EventArgs e)
		{
			if (shownPane == null)
				return;
			IError error;
			if (!shownPane.Errors.TryGetValue(tbOutput.GetLineFromCharIndex(tbOutput.SelectionStart), out error))
				return;
			IErrorListService errorList = ServiceManager.ErrorList;
			if (errorList != null)
				errorList.NavigateToError(error);
			else if (error.ErrorProvider != null)
				error.ErrorProvider.NavigateToError(error);
		}

		private void ClearAll_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			ClearShownPane();
		}

		private void ClearAll_Update(ICommand command, ref CommandStatus status, object instance)
		{
			if (shownPane == null || tbOutput.TextLength == 0)
				status = CommandStatus.Disabled;
		}

		private void SelectAll_Invoke(ICommand command, ref CommandStatus status, object instance)
		{
			// Not SelectAll: Mono's selects nothing while the caret is at the end of the text; and after a
			// selection made with the mouse or Shift+arrow, Mono's Select(0, TextLength) alone selects nothing.
			tbOutput.Select(0, 0);
			tbOutput.Select(0, tbOutput.TextLength);
		}

		#endregion

		#region IClipboardUser

		public bool CanCopy
		{
			get { return tbOutput.SelectionLength > 0; }
		}

		public bool CanCut
		{
			get { return false; }
		}

		public bool CanPaste
		{
			get { return false; }
		}

		public void Copy()
		{
			tbOutput.Copy();
		}

		public void Cut()
		{
		}

		public void Paste()
		{
		}

		#endregion
	}
}
