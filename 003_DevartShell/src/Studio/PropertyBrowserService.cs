using System;
using System.Collections;
using System.ComponentModel.Design;
using Devart.Shell.UI;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// Holds the property browser's selection and pushes every change to the window's control and
	/// to SelectionChanged subscribers.
	/// </summary>
	internal class PropertyBrowserService : IPropertyBrowserService
	{
		#region Fields

		private IToolWindow window;
		private ArrayList selectedObjects;
		private bool allowShowDescription;

		#endregion

		#region Constructors

		public PropertyBrowserService()
		{
			allowShowDescription = true;
			window = ServiceManager.Windows.FindToolWindow(ToolWindows.PropertyBrowser);
			selectedObjects = new ArrayList();
		}

		/// <summary>
		/// With no SelectableListFilter subscribers, every component is listed and typeName stays
		/// null. A subscriber can hide a component through Display or replace TypeName.
		/// </summary>
		internal bool OnComponentListFilter(System.ComponentModel.IComponent component, out string typeName)
		{
			typeName = null;
			if (SelectableListFilter != null)
			{
				typeName = component.GetType().FullName;
				IDesignerHost designerHost = null;
				var provider = component.Site;
				if (provider != null)
					designerHost = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
				var e = new SelectableListFilterEventArgs(designerHost, component, typeName);
				SelectableListFilter(this, e);
				if (!e.Display)
					return false;
				typeName = e.TypeName;
			}
			return true;
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Sets selected objects or single object.
		/// </summary>
		/// <param name="selection">Object or collection of objects.</param>
		/// <param name="addAsCollection">Indicates that choosen object should be added as collection item, not single object.</param>
		/// <param name="force">Force refresh.</param>
		private void SetSelectedObjects(object selection, bool addAsCollection, bool force)
		{
			if (!force)
			{
				// Unless forced, the refresh is skipped when nothing changed: the same list
				// instance, or the same single object given bare or as a one-element list.
				if (addAsCollection && this.selectedObjects == selection)
					return;
				if (selectedObjects.Count == 1)
				{
					if (selectedObjects[0] == selection)
						return;
					IList list = selection as IList;
					if (list != null && list.Count == 1 && list[0] == selectedObjects[0])
						return;
				}
			}

			// Snapshot taken before clearing, so SelectionChanged receives the previous set as
			// oldSelectedObjects.
			ICollection oldSelectedObjects = selectedObjects.Clone() as ICollection;
			selectedObjects.Clear();

			if (selection != null)
			{
				if (addAsCollection)
				{
					selectedObjects.AddRange(selection as ICollection);
				}
				else
				{
					selectedObjects.Add(selection);
				}
			}

			// The control is only refreshed once its window exists; otherwise it pulls the
			// selection itself in OnHandleCreated.
			if (window != null && window.IsControlCreated)
				((PropertyBrowserControl)window.HostedControl).UpdateControls();

			if (SelectionChanged != null)
				SelectionChanged(selectedObjects, oldSelectedObjects);
		}

		#endregion

		#region IPropertyBrowserService Members

		/// <summary>
		/// Indicates that property browser can display property description panel.
		/// </summary>
		public bool AllowShowDescription
		{
			get
			{
				return allowShowDescription;
			}
			set
			{
				allowShowDescription = value;
			}
		}

		/// <summary>
		/// Gets or sets currently selected object.
		/// </summary>
		public object SelectedObject
		{
			get
			{
				if (selectedObjects.Count > 0)
					return selectedObjects[0];
				return null;
			}
			set
			{
				SetSelectedObjects(value, false, false);
			}
		}

		/// <summary>
		/// Gets or sets collection of currently selected objects.
		/// </summary>
		public ICollection SelectedObjects
		{
			get
			{
				return selectedObjects;
			}
			set
			{
				SetSelectedObjects(value, true, false);
			}
		}

		public IWindow Window
		{
			get { return window; }
		}
		/// <summary>
		/// Enables filters for component browser drop down.
		/// </summary>
		public event EventHandler<SelectableListFilterEventArgs> SelectableListFilter;

		/// <summary>
		/// Clears selected object
		/// </summary>
		public void ClearSelectedObject()
		{
			SetSelectedObjects(null, false, false);
		}

		/// <summary>
		/// Updates selected object.
		/// </summary>
		public void UpdateSelectedObject(bool force)
		{
			object selection = null;
			IWindow activeWindow = ServiceManager.Windows.ActiveWindow;
			if (activeWindow != null)
			{
				// A copy, because passing selectedObjects itself would clear the list before it is
				// added back, and the same-instance check would skip the update. With no active
				// window the selection is cleared.
				if (activeWindow == window)
					selection = selectedObjects.Clone();
				else
					selection = activeWindow.SelectedObjects;
			}
			SetSelectedObjects(selection, true, force);
		}
		/// <summary>
		/// Occurs when selection has been changed.
		/// </summary>
		public event BrowseObjectChangedEventHandler SelectionChanged;

		#endregion

	}

}
