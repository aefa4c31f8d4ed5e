/*
 * Serves as the abstract base for shell windows that are shown as tab pages inside a DotNetMagic
 * TabbedGroups document manager, which is fetched lazily from the owning StudioWindowService.
 * Subclasses own documentPage and call DocumentPageCreated and DocumentPageRemoved to attach and
 * detach the middle-click close handler. Activation finds the leaf that holds the page, selects
 * the page, moves focus into it and reports itself to the service as the active window.
 * RemoveTabWindow undoes this. It detaches the page, clears the active window, hides an empty
 * manager and notifies the service. The selection list is kept here and pushed to the property
 * browser whenever it changes.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;

using Devart.Common;
using Devart.Common.Localization;
using Devart.Shell.Utils;
using DotNetMagicTabbedGroups = Crownwood.DotNetMagic.Controls.TabbedGroups;
using DotNetMagicTabGroupLeaf = Crownwood.DotNetMagic.Controls.TabGroupLeaf;
using DotNetMagicTabPage = Crownwood.DotNetMagic.Controls.TabPage;

namespace Devart.Shell.Studio
{
	internal abstract class StudioWindow : IWindow, IDisposable
	{
		#region Fields
		private ArrayList selectedObjects;
		private IHelpContext helpContext;
		private DotNetMagicTabbedGroups documentManager;
		protected DotNetMagicTabPage documentPage;
		protected StudioWindowService windows;
		#endregion

		#region .ctor & Dispose
		public StudioWindow(StudioWindowService windowService)
		{
			windows = windowService;
		}

		public abstract string Caption { get; set; }
		public abstract bool Visible { get; set; }
		public abstract void Close();
		public abstract void Dispose();
		#endregion

		#region Properties
		public IHelpContext HelpContext
		{
			get
			{
				return helpContext;
			}
			set
			{
				helpContext = value;
			}
		}
		public DotNetMagicTabPage DocumentPage
		{
			get
			{
				return this.documentPage;
			}
		}
		public object SelectedObject
		{
			get
			{
				// Returns the first element of the stored selection, or null when nothing is
				// selected.
				if (selectedObjects != null && selectedObjects.Count > 0)
					return selectedObjects[0];
				return null;
			}
			set
			{
				SetSelectedObjects(value, false);
			}
		}
		public ICollection SelectedObjects
		{
			get
			{
				return selectedObjects;
			}
			set
			{
				SetSelectedObjects(value, true);
			}
		}
		protected DotNetMagicTabbedGroups DocumentManager
		{
			get
			{
				// Cached on first use; this assumes the service's manager is a TabbedGroups
				// instance.
				if (documentManager == null)
				{
					documentManager = (DotNetMagicTabbedGroups)windows.DocumentManager;
				}
				return documentManager;
			}
		}
		#endregion

		#region Methods
		public virtual void Activate()
		{
			InternalActivate(this.documentPage);
		}

		protected void InternalActivate(Control controlToFocus)
		{
			// Does nothing when the page has not been placed in a tab control.
			if (this.documentPage.Parent == null)
				return;

			// True when this page was not the active tab page before the call; only then is the
			// service's focus handler raised below.
			bool oldActive = !(DocumentManager.ActiveTabPage == this.documentPage);
			// looking for the leaf, containing our Page
			DotNetMagicTabGroupLeaf leaf = this.DocumentManager.FirstLeaf();
			while (leaf.TabControl != this.documentPage.Parent)
				leaf = this.DocumentManager.NextLeaf(leaf);
			// select the leaf, containing our Page
			this.DocumentManager.ActiveLeaf = leaf;
			leaf.TabControl.SelectedTab = this.documentPage;
			// A leaf holding a single page gets an explicit ActivatePage call in addition to
			// SelectedTab.
			if (leaf.TabPages.Count == 1)
			{
				leaf.TabControl.ActivatePage(this.documentPage, this.documentPage, true);
			}
			
			// set focus
			if (controlToFocus == null)
			{
				// Without an explicit target, the page takes native focus. A page that is alone in
				// its leaf is also first written into its container's private focus fields.
				controlToFocus = this.documentPage;
				if (leaf.TabPages.Count == 1)
				{
					SetFocusedControlExplicitly(controlToFocus);
				}
				UnsafeNativeMethods.SetFocus(controlToFocus.Handle);
			}
			else
			{
				controlToFocus.Focus();
			}

			if (controlToFocus == this.documentPage)
			{
				// Moves focus from the page to its first tab-stop child, wrapping around if
				// needed.
				this.documentPage.SelectNextControl(this.documentPage, true, true, true, false);
			}
			if (oldActive)
			{
				// Raise event to refresh commands, if window activation was changed.
				windows.documentManager_PageGotFocus(this.documentPage.Parent, EventArgs.Empty);
			}
			windows.ActiveWindow = this;
		}

		/// <summary>
		/// Uses addAsCollection to choose whether the value is stored as a collection or as a
		/// single object. The property browser is refreshed only when that service is registered.
		/// </summary>
		private void SetSelectedObjects(object selection, bool addAsCollection)
		{
			WindowService.SetSelectedObjects(ref selectedObjects, selection, addAsCollection);

			IPropertyBrowserService browserService = ServiceManager.TryGetService<IPropertyBrowserService>();
			if (browserService != null)
				browserService.UpdateSelectedObject(false);
		}

		/// <summary>
		/// Uses reflection to clear the private unvalidatedControl and focusedControl fields on the
		/// manager's form whenever they hold a Control. Exceptions are traced and not rethrown.
		/// </summary>
		private void AvoidBug()
		{
			try
			{
				FieldInfo[] fields = typeof(System.Windows.Forms.ContainerControl)
					.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
				if (fields == null)
					return;
				ContainerControl tabForm = this.DocumentManager.FindForm();
				foreach (FieldInfo field in fields)
				{
					if (field.Name == "unvalidatedControl" || field.Name == "focusedControl")
					{
						if (field.GetValue(tabForm) is Control)
							field.SetValue(tabForm, null);
					}
				}
			}
			catch (Exception ex)
			{
				ServiceManager.TraceException(this, ex);
			}
		}

		/// <summary>
		/// Uses reflection to write ctrl into the private activeControl and focusedControl fields
		/// of its container control. It returns quietly when no container control is found.
		/// </summary>
		private void SetFocusedControlExplicitly(Control ctrl)
		{
			// this method's purpose - to set "validated" control as active control 
			try
			{
				// find all fileds, relayed on active and focused controls
				FieldInfo[] fields = typeof(System.Windows.Forms.ContainerControl)
					.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
				if (fields == null)
					return;

				ContainerControl containerCtrl = ctrl.GetContainerControl() as ContainerControl;
				if (containerCtrl == null)
					return;
				foreach (FieldInfo field in fields)
				{
					if (field.Name == "activeControl" || field.Name == "focusedControl")
					{
						field.GetValue(containerCtrl);
						field.SetValue(containerCtrl, ctrl);
					}
				}
			}
			catch (Exception ex)
			{
				ServiceManager.TraceException(this, ex);
			}
		}

		/// <summary>
		/// Calls the service's close notification only when a page exists, passing the window
		/// stored in the page's Tag. The form's focus fields are cleared last, after the page has
		/// been removed.
		/// </summary>
		protected void RemoveTabWindow()
		{
			Crownwood.DotNetMagic.Controls.TabControl tabControlToActivate;

			if (this.documentPage != null)
			{
				Crownwood.DotNetMagic.Controls.TabControl tabControl =
					this.documentPage.Parent as Crownwood.DotNetMagic.Controls.TabControl;
				if (tabControl != null)
				{
					// remove the tab page from a tab control
					tabControl.TabPages.Remove(this.documentPage);
				}
			}
			
			// if we remove active window
			if (windows.ActiveWindow == this)
				windows.ActiveWindow = null;

			tabControlToActivate = null;
			if (this.DocumentManager.ActiveLeaf != null)
				tabControlToActivate = this.DocumentManager.ActiveLeaf.TabControl;
			
			// hide Document Manager when there is nothing to display
			if (tabControlToActivate != null && tabControlToActivate.TabPages.Count == 0)
			{
				// Hides the manager once the active leaf has no tab pages left.
				this.DocumentManager.Visible = false;
			}
			
			if (this.documentPage != null)
				windows.OnTabbedWindowClosed(this.documentPage.Tag as IWindow);

			AvoidBug();
		}

		/// <summary>
		/// Activates the window and then restores the native focus that was saved, so the page is
		/// brought forward but keyboard focus stays where it was.
		/// </summary>
		public virtual void ShowNoActivate()
		{
			// save currently focused control
			IntPtr hWnd = UnsafeNativeMethods.GetFocus();
			Activate();
			// return focus
			UnsafeNativeMethods.SetFocus(hWnd);
		}

		protected void DocumentPageCreated()
		{
			if (this.documentPage != null)
			{
				this.documentPage.CaptionMouseUp += 
					new System.Windows.Forms.MouseEventHandler(this.documentPage_CaptionMouseUp);
			}
		}

		protected void DocumentPageRemoved()
		{
			if (this.documentPage != null)
			{
				// Detaching with a new delegate works because delegates with the same target and
				// method compare equal.
				this.documentPage.CaptionMouseUp -= 
					new System.Windows.Forms.MouseEventHandler(this.documentPage_CaptionMouseUp);
			}
		}

		private void documentPage_CaptionMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A middle click on the caption runs the standard Close command, but only while this
			// window is the shell's active window.
			if (e.Button == MouseButtons.Middle && ServiceManager.Windows.ActiveWindow == this)
			{
				ServiceManager.Commands.InvokeCommand("Close", "Standard", null);
			}
		}
		#endregion

	}
}
