/*
 * Base for the shell's resizable dialogs: it sets the Tahoma font, strips the caption icons and
 * turns on font-based auto-scaling when the handle is created. If LayoutInfo is set to anything
 * but None, the window layout is read from the registry under the shell's Dialogs key before the
 * handle exists and written back on close, with the scale ratios measured in ScaleControl. Handle
 * creation and closing bracket the dialog with the window service's EnterModalMode and
 * LeaveModalMode. WndProc ties the dialog to its owner for minimizing and restoring, and help
 * requests go to the F1 keyword.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using DevExpress.Utils;
using DevExpress.XtraEditors;

using Devart.Shell;
using Devart.Shell.Utils;
using Devart.Common;

namespace Devart.Shell.Controls
{
	public class SizeableDialog : XtraForm
	{
        #region Component Designer generated code
		
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SizeableDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		}

		#endregion 

		/// <summary>
		/// Added to the extended style in CreateParams; with the icons removed in CreateHandle, the
		/// caption gets the dialog-frame look without an icon.
		/// </summary>
		private const int WS_EX_DLGMODALFRAME = 0x00000001;
		private const int WM_SETICON = 0x0080;

		private Devart.Shell.Utils.LayoutInfo layoutInfo;
		protected bool useRegistrySaving;

		private bool helpRequested;

		public SizeableDialog()
		{
			InitializeComponent();
			Font = Devart.Shell.Utils.WinUtils.FontTahoma;
		}

		/// <summary>
		/// Any value other than None turns registry saving on; setting None afterwards leaves it
		/// on.
		/// </summary>
		protected Devart.Shell.Utils.LayoutInfo LayoutInfo
		{
			get { return layoutInfo; }
			set
			{
				if (layoutInfo != value)
				{
					layoutInfo = value;
					if (layoutInfo != Devart.Shell.Utils.LayoutInfo.None)
						useRegistrySaving = true;
				}
			}
		}

		protected bool hasParentWindow;
		protected float scaleX = 1;
		protected float scaleY = 1;
		public bool UseBarManager
		{
			get { return useBarManager; }
			set { useBarManager = value; }
		}

		private bool useBarManager = false;

		private string helpKeyword = string.Empty;
		protected virtual string HelpKeyword
		{
			get { return helpKeyword; }
			set { helpKeyword = value; }
		}

		/// <summary>
		/// Names the registry subkey under Dialogs, e.g. a form named SavePromptForm uses the
		/// Dialogs\SavePromptForm subkey.
		/// </summary>
		protected virtual string RegistryBranch
		{
			get { return this.Name; }
		}

		#region Scale Mode
		protected virtual void AdjustControls()
		{
		}

		/// <summary>
		/// Runs on every handle creation: subclasses adjust their layout first, and font
		/// auto-scaling is set only for dialogs without a parent window.
		/// </summary>
		protected virtual void InitScaleMode()
		{
 			SuspendLayout();
			try
			{
				AdjustControls();
				if (!hasParentWindow)
					AutoScaleMode = AutoScaleMode.Font;
				AutoScaleDimensions = new SizeF(6, 13);
			}
			finally
			{
				ResumeLayout(false);
			}
		}

		#endregion

		protected virtual void LoadRegistryAdditionalInfo(RegistryKey key)
		{
		}

		protected virtual void SaveRegistryAdditionalInfo(RegistryKey key)
		{
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ExStyle |= WS_EX_DLGMODALFRAME;
				return cp; 
			}
		}

		protected override void CreateHandle()
		{
			// The registry layout is loaded while the form is hidden and the earlier visibility
			// comes back after the handle exists, so stored bounds are in place before the window
			// shows.
			bool visible = Visible;

			if (!DesignMode)
			{
				if (visible)
					Visible = false;
				if (useRegistrySaving)
					RegUtils.LoadRegistryWindowInfo(ServiceManager.Shell.RegistryRoot + "Dialogs\\" + RegistryBranch, this, layoutInfo, new RegUtils.RegistryInfoHandler(LoadRegistryAdditionalInfo));

			}
			
			base.CreateHandle ();

			if (!DesignMode)
			{
	        	// WM_SETICON with a null icon for both the small (0) and big (1) slot removes the
	        	// window's icons.
	        	UnsafeNativeMethods.SendMessage(Handle, WM_SETICON, 0, 0);
    	    	UnsafeNativeMethods.SendMessage(Handle, WM_SETICON, 1, 0);

				if (visible)
					Visible = true;
				// Paired with LeaveModalMode in OnClosed; the service is optional and skipped when
				// absent.
				IWindowService windowService = ServiceManager.TryGetService<IWindowService>();
				if (windowService != null)
					windowService.EnterModalMode(this.Handle);
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			InitScaleMode();
		}

		protected override void OnClosed(EventArgs e)
		{
			// Layout is saved before the base close handling, passing scaleX and scaleY from
			// ScaleControl.
			if (useRegistrySaving)
				RegUtils.SaveRegistryWindowInfo(ServiceManager.Shell.RegistryRoot + "Dialogs\\" + RegistryBranch, this, layoutInfo, scaleX, scaleY, new RegUtils.RegistryInfoHandler(SaveRegistryAdditionalInfo));

			IWindowService windowService = ServiceManager.TryGetService<IWindowService>();
			if (windowService != null)
				windowService.LeaveModalMode();

			base.OnClosed (e);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			// When the form itself holds focus as it shows, focus moves to the first tab-stop
			// child; with none, the form keeps it.
			if (Visible)
				if (Focused)
					if (!SelectNextControl(null, true, true, true, true))
						Focus();
		}

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			int width = Width;
			int height = Height;
			base.ScaleControl (factor, specified);
			// Uses the real size change rather than the requested factor, e.g. a width going from
			// 400 to 500 gives 1.25; an axis whose factor is 1 stays at 1.
			scaleX = (factor.Width != 1) ? (float)Width / (float)width : 1;
			scaleY = (factor.Height != 1) ? (float)Height / (float)height : 1;
		}

		/// <summary>
		/// State for hiding the dialog while its owner is minimized and showing both again when the
		/// application is reactivated.
		/// </summary>
		private bool ignoreAppActivation;
		private bool ignoreShowWindowMessage;
		private bool isHidden;
		private Devart.Common.NativeMethods.WINDOWPLACEMENT ownerLastPlacement;

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == NativeMethods.WM_SYSCOMMAND)
			{
				int command = m.WParam.ToInt32();
				// The caption help button raises HelpRequested with the cursor point packed in
				// LParam, and default handling stops only when help was shown.
				if (command == Devart.Common.VSNativeMethods.SC_CONTEXTHELP)
				{
					if (HelpButton)
					{
						HelpEventArgs hlp = new HelpEventArgs(new Point((int)m.LParam));
						OnHelpRequested(hlp);
						if (hlp.Handled)
							return;
					}
				}
				else if (command == Devart.Common.VSNativeMethods.SC_MINIMIZE)
				{
					// Minimizing the dialog minimizes its owner instead; without an owner the
					// default minimize runs.
					IntPtr owner = Devart.Common.UnsafeNativeMethods.GetWindow(this.Handle, Devart.Common.VSNativeMethods.GW_OWNER);
					if (owner != IntPtr.Zero)
					{
						Devart.Common.UnsafeNativeMethods.ShowWindow(owner, Devart.Common.NativeMethods.SW_MINIMIZE);
						m.Result = IntPtr.Zero;
						return;
					}
				}
			}
			else if (m.Msg == NativeMethods.WM_ACTIVATEAPP)
			{
				// The first activation message after hiding is consumed if the dialog had been
				// foreground; otherwise a hidden dialog restores its owner's saved placement and
				// shows itself.
				if (ignoreAppActivation)
					ignoreAppActivation = false;
				else if (isHidden)
				{
					IntPtr owner = Devart.Common.UnsafeNativeMethods.GetWindow(this.Handle, Devart.Common.VSNativeMethods.GW_OWNER);
					if (owner != IntPtr.Zero)
					{
						UnsafeNativeMethods.ShowWindow(owner, ownerLastPlacement.showCmd);
						Devart.Common.UnsafeNativeMethods.SetWindowPlacement(owner, ref ownerLastPlacement);
					}
					Devart.Common.UnsafeNativeMethods.ShowWindow(this.Handle, Devart.Common.NativeMethods.SW_SHOW);

					isHidden = false;
				}
			}
			else if (m.Msg == NativeMethods.WM_SHOWWINDOW)
			{
				// Swallows the WM_SHOWWINDOW that the dialog's own SW_HIDE below produces.
				if (ignoreShowWindowMessage)
				{
					ignoreShowWindowMessage = false;
					m.Result = IntPtr.Zero;
					return;
				}

				// SW_PARENTCLOSING arrives as the owner is minimized: the owner's placement is
				// saved and the dialog hides itself until the application is activated again.
				if ((int)m.LParam == NativeMethods.SW_PARENTCLOSING)
				{
					IntPtr owner = UnsafeNativeMethods.GetWindow(this.Handle, Devart.Common.VSNativeMethods.GW_OWNER);
					if (owner != IntPtr.Zero)
					{
						ignoreAppActivation = UnsafeNativeMethods.GetForegroundWindow() == this.Handle;
						// GetWindowPlacement needs the length field set to the structure size.
						ownerLastPlacement.length = Marshal.SizeOf(typeof(Devart.Common.NativeMethods.WINDOWPLACEMENT));
						UnsafeNativeMethods.GetWindowPlacement(owner, ref ownerLastPlacement);
						ignoreShowWindowMessage = true;
						Devart.Common.UnsafeNativeMethods.ShowWindow(this.Handle, Devart.Common.NativeMethods.SW_HIDE);
						isHidden = true;
						m.Result = IntPtr.Zero;
						return;
					}
				}
			}
			base.WndProc (ref m);
		}

		/// <summary>
		/// Already handled requests only reach the base; otherwise the F1 keyword is shown, and the
		/// flag blocks re-entry while that runs.
		/// </summary>
		protected override void OnHelpRequested(HelpEventArgs e)
		{
			if (e.Handled)
			{
				base.OnHelpRequested(e);
				return;
			}

			if (helpRequested)
				return;

			try
			{
				helpRequested = true;
				e.Handled = MiscUtils.ShowHelpFromF1Keyword(HelpKeyword);
				base.OnHelpRequested(e);
			}
			finally
			{
				helpRequested = false;
			}
		}

		/// <summary>
		/// Lets buttons ask for help as if F1 were pressed at the current cursor position.
		/// </summary>
		protected void ShowHelp()
		{
			HelpEventArgs he = new HelpEventArgs(Cursor.Position);
			OnHelpRequested(he);
		}
	}

}
