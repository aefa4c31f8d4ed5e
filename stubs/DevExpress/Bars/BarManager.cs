// Stand-in for DevExpress.XtraBars.BarManager and its collections (outside library not available): owns the bars, items,
// categories and dock controls of a form, places the bars in the dock controls, shows popup menus for controls and the
// customization form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars.Customization;

namespace DevExpress.XtraBars
{
	[ToolboxItem(false)]
	public partial class BarManager : Component, ISupportInitialize
	{
		private readonly Bars bars;
		private readonly BarItems items;
		private readonly BarDockControls dockControls;
		private readonly BarManagerCategoryCollection categories = new BarManagerCategoryCollection();
		private readonly Dictionary<Control, PopupMenu> popupMenus = new Dictionary<Control, PopupMenu>();
		private Control form;
		private BarAndDockingController controller;
		private object images;
		private Bar mainMenu;
		private Bar statusBar;
		private int initCount;
		private Form customizationForm;
		private ContextMenuStrip toolbarsMenu;

		public event CreateCustomizationFormEventHandler CreateCustomizationForm;
		public event CreateToolbarEventHandler CreateToolbar;
		public event ShortcutItemClickEventHandler ShortcutItemClick;

		public BarManager()
		{
			bars = new Bars(this);
			items = new BarItems(this);
			dockControls = new BarDockControls(this);
			MenuAnimationType = AnimationType.System;
			AllowCustomization = true;
			AllowQuickCustomization = true;
			AllowShowToolbarsPopup = true;
			AllowMoveBarOnToolbar = true;
			UseF10KeyForMenu = true;
			ShowFullMenus = true;
		}

		public BarManager(IContainer container)
			: this()
		{
			if (container != null)
				container.Add(this);
		}

		#region Properties

		public Bars Bars
		{
			get { return bars; }
		}

		public BarItems Items
		{
			get { return items; }
		}

		public BarDockControls DockControls
		{
			get { return dockControls; }
		}

		public BarManagerCategoryCollection Categories
		{
			get { return categories; }
		}

		/// <summary>The form or control that holds the dock controls.</summary>
		public Control Form
		{
			get { return form; }
			set
			{
				form = value;
				if (!IsInitializing)
					AttachDockControls();
			}
		}

		public BarAndDockingController Controller
		{
			get { return controller; }
			set { controller = value; }
		}

		/// <summary>An ImageList; items take their image from it by ImageIndex.</summary>
		public object Images
		{
			get { return images; }
			set
			{
				images = value;
				foreach (BarItem item in items)
					item.UpdateLinks();
			}
		}

		public Bar MainMenu
		{
			get { return mainMenu; }
			set
			{
				if (mainMenu == value)
					return;
				Bar old = mainMenu;
				mainMenu = value;
				if (old != null)
					old.RecreateStrip();
				if (mainMenu != null)
					mainMenu.RecreateStrip();
			}
		}

		public Bar StatusBar
		{
			get { return statusBar; }
			set
			{
				if (statusBar == value)
					return;
				Bar old = statusBar;
				statusBar = value;
				if (old != null)
					old.RecreateStrip();
				if (statusBar != null)
					statusBar.RecreateStrip();
			}
		}

		public int MaxItemId { get; set; }
		public AnimationType MenuAnimationType { get; set; }
		public bool UseF10KeyForMenu { get; set; }
		public bool AllowCustomization { get; set; }
		public bool AllowQuickCustomization { get; set; }
		public bool AllowShowToolbarsPopup { get; set; }
		public bool AllowMoveBarOnToolbar { get; set; }
		public bool ShowFullMenus { get; set; }
		public bool ShowFullMenusAfterDelay { get; set; }
		public bool LargeIcons { get; set; }
		public bool ShowScreenTipsInToolbars { get; set; }
		public bool ShowShortcutInScreenTips { get; set; }

		/// <summary>True while the customization form is open.</summary>
		public bool IsCustomizing
		{
			get { return customizationForm != null; }
		}

		internal bool IsInitializing
		{
			get { return initCount > 0; }
		}

		#endregion

		#region Methods

		public void BeginInit()
		{
			initCount++;
		}

		public void EndInit()
		{
			if (initCount == 0 || --initCount > 0)
				return;
			AttachDockControls();
			foreach (Bar bar in bars)
			{
				bar.RebuildStrip();
				bar.UpdatePlacement();
			}
		}

		/// <summary>Shows the popup menu when the control is right-clicked; null removes it.</summary>
		public void SetPopupContextMenu(Control control, PopupMenu menu)
		{
			if (control == null)
				return;
			if (popupMenus.ContainsKey(control))
			{
				control.MouseUp -= PopupControl_MouseUp;
				popupMenus.Remove(control);
			}
			if (menu == null)
				return;
			popupMenus[control] = menu;
			if (menu.Manager == null)
				menu.Manager = this;
			control.MouseUp += PopupControl_MouseUp;
		}

		/// <summary>Opens the customization form (a handler of CreateCustomizationForm may supply it).</summary>
		public void Customize()
		{
			if (customizationForm != null)
			{
				customizationForm.Activate();
				return;
			}
			CreateCustomizationFormEventArgs e = new CreateCustomizationFormEventArgs();
			CreateCustomizationFormEventHandler handler = CreateCustomizationForm;
			if (handler != null)
				handler(this, e);
			Form result = e.CustomizationForm;
			if (result == null)
			{
				BarCustomizationForm defaultForm = new BarCustomizationForm();
				defaultForm.Init(this);
				result = defaultForm;
			}
			customizationForm = result;
			result.FormClosed += delegate
			{
				customizationForm = null;
				result.Dispose();
			};
			Form owner = form == null ? null : form.FindForm();
			if (owner != null && owner.Visible)
				result.Show(owner);
			else
				result.Show();
		}

		public void HideCustomization()
		{
			if (customizationForm != null)
				customizationForm.Close();
		}

		/// <summary>The right-click menu of the bar area: a check item per bar that shows or hides it, and Customize.</summary>
		internal void ShowToolbarsPopup(Point point)
		{
			if (!AllowShowToolbarsPopup || IsCustomizing)
				return;
			if (toolbarsMenu == null)
				toolbarsMenu = new ContextMenuStrip();
			BarItemLinkCollection.ClearItems(toolbarsMenu.Items);
			foreach (Bar bar in bars)
			{
				if (bar.OptionsBar.Hidden)
					continue;
				Bar target = bar;
				ToolStripMenuItem item = new ToolStripMenuItem(bar.ToString());
				item.Checked = bar.Visible;
				item.Enabled = !(bar.Visible && bar.OptionsBar.DisableClose);
				item.Click += delegate { target.Visible = !target.Visible; };
				toolbarsMenu.Items.Add(item);
			}
			if (AllowCustomization)
			{
				if (toolbarsMenu.Items.Count > 0)
					toolbarsMenu.Items.Add(new ToolStripSeparator());
				// The toolbars menu here is a plain WinForms ContextMenuStrip with a fixed English
				// caption. DevExpress paints this menu itself and takes its captions from its
				// localizer.
				toolbarsMenu.Items.Add("&Customize...", null, delegate { Customize(); });
			}
			if (toolbarsMenu.Items.Count > 0)
				toolbarsMenu.Show(point);
		}

		internal Image GetImage(int index)
		{
			// Only an ImageList yields images in this stub, and any other object in Images gives
			// no image. DevExpress also accepts its own image collections there.
			ImageList list = images as ImageList;
			if (list == null || index < 0 || index >= list.Images.Count)
				return null;
			return list.Images[index];
		}

		/// <summary>The dock control for a side; one is made on the form when the manager has none.</summary>
		internal BarDockControl GetDockControl(BarDockStyle style)
		{
			BarDockControl result = dockControls[style];
			if (result == null && form != null)
			{
				result = new BarDockControl();
				result.DockStyle = style;
				dockControls.Add(result);
				AttachDockControls();
			}
			return result;
		}

		/// <summary>Puts dock controls without a parent on the form and docks top and bottom before left and right.</summary>
		private void AttachDockControls()
		{
			if (form == null)
				return;
			BarDockControl[] order = new BarDockControl[] {
				dockControls[BarDockStyle.Right], dockControls[BarDockStyle.Left], dockControls[BarDockStyle.Bottom], dockControls[BarDockStyle.Top] };
			foreach (BarDockControl dock in order)
			{
				if (dock == null)
					continue;
				if (dock.Parent == null)
					form.Controls.Add(dock);
				dock.SendToBack();
			}
		}

		private void PopupControl_MouseUp(object sender, MouseEventArgs e)
		{
			PopupMenu menu;
			if (e.Button == MouseButtons.Right && popupMenus.TryGetValue((Control)sender, out menu))
				menu.ShowPopup(Control.MousePosition);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				HideCustomization();
				if (toolbarsMenu != null)
					toolbarsMenu.Dispose();
				foreach (Control control in new List<Control>(popupMenus.Keys))
					control.MouseUp -= PopupControl_MouseUp;
				popupMenus.Clear();
				foreach (Bar bar in new ArrayList(bars))
					bar.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
	}

	/// <summary>The manager's bars; adding a bar gives it the manager.</summary>
	public class Bars : CollectionBase
	{
		private readonly BarManager manager;

		internal Bars(BarManager manager)
		{
			this.manager = manager;
		}

		public Bar this[int index]
		{
			get { return (Bar)List[index]; }
		}

		/// <summary>The bar with this BarName, or null.</summary>
		public Bar this[string name]
		{
			get
			{
				foreach (Bar bar in InnerList)
					if (bar.BarName == name)
						return bar;
				return null;
			}
		}

		public int Add(Bar bar)
		{
			int index = IndexOf(bar);
			return index >= 0 ? index : List.Add(bar);
		}

		public void AddRange(Bar[] bars)
		{
			foreach (Bar bar in bars)
				Add(bar);
		}

		public void Remove(Bar bar)
		{
			if (List.Contains(bar))
				List.Remove(bar);
		}

		public bool Contains(Bar bar)
		{
			return List.Contains(bar);
		}

		public int IndexOf(Bar bar)
		{
			return List.IndexOf(bar);
		}

		public void Sort(IComparer comparer)
		{
			InnerList.Sort(comparer);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((Bar)value).SetManager(manager);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((Bar)value).SetManager(null);
		}

		protected override void OnClear()
		{
			foreach (Bar bar in InnerList)
				bar.SetManager(null);
		}
	}

	/// <summary>The manager's items; found by Name.</summary>
	public class BarItems : CollectionBase
	{
		private readonly BarManager manager;

		internal BarItems(BarManager manager)
		{
			this.manager = manager;
		}

		public BarItem this[int index]
		{
			get { return (BarItem)List[index]; }
		}

		public BarItem this[string name]
		{
			get
			{
				foreach (BarItem item in InnerList)
					if (item.Name == name)
						return item;
				return null;
			}
		}

		public int Add(BarItem item)
		{
			int index = List.IndexOf(item);
			return index >= 0 ? index : List.Add(item);
		}

		public void AddRange(BarItem[] items)
		{
			foreach (BarItem item in items)
				Add(item);
		}

		public void Remove(BarItem item)
		{
			if (List.Contains(item))
				List.Remove(item);
		}

		public bool Contains(BarItem item)
		{
			return List.Contains(item);
		}

		public int IndexOf(BarItem item)
		{
			return List.IndexOf(item);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			BarItem item = (BarItem)value;
			if (item.Manager != manager)
				item.SetManager(manager);
			item.UpdateLinks();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			BarItem item = (BarItem)value;
			if (item.Manager == manager)
				item.SetManager(null);
		}
	}

	/// <summary>The manager's dock controls; one added without a side gets the next of Top, Bottom, Left, Right.</summary>
	public class BarDockControls : CollectionBase
	{
		private static readonly BarDockStyle[] sides = new BarDockStyle[] { BarDockStyle.Top, BarDockStyle.Bottom, BarDockStyle.Left, BarDockStyle.Right };
		private readonly BarManager manager;

		internal BarDockControls(BarManager manager)
		{
			this.manager = manager;
		}

		public BarDockControl this[int index]
		{
			get { return (BarDockControl)List[index]; }
		}

		public BarDockControl this[BarDockStyle style]
		{
			get
			{
				foreach (BarDockControl dock in InnerList)
					if (dock.DockStyle == style)
						return dock;
				return null;
			}
		}

		public int Add(BarDockControl dockControl)
		{
			if (dockControl.DockStyle == BarDockStyle.None)
			{
				foreach (BarDockStyle side in sides)
				{
					if (this[side] == null)
					{
						dockControl.DockStyle = side;
						break;
					}
				}
			}
			dockControl.Manager = manager;
			return List.Add(dockControl);
		}

		public void AddRange(BarDockControl[] dockControls)
		{
			foreach (BarDockControl dock in dockControls)
				Add(dock);
		}
	}

	public class BarManagerCategory
	{
		private string name;

		public BarManagerCategory(string name)
		{
			this.name = name ?? string.Empty;
		}

		public string Name
		{
			get { return name; }
			set { name = value ?? string.Empty; }
		}

		public override string ToString()
		{
			return name;
		}
	}

	public class BarManagerCategoryCollection : CollectionBase
	{
		public BarManagerCategory this[int index]
		{
			get { return (BarManagerCategory)List[index]; }
		}

		public BarManagerCategory this[string name]
		{
			get
			{
				int index = IndexOf(name);
				return index < 0 ? null : this[index];
			}
		}

		public BarManagerCategory Add(string name)
		{
			BarManagerCategory category = new BarManagerCategory(name);
			List.Add(category);
			return category;
		}

		public int Add(BarManagerCategory category)
		{
			return List.Add(category);
		}

		public int IndexOf(string name)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].Name == name)
					return i;
			return -1;
		}

		public void Sort(IComparer comparer)
		{
			InnerList.Sort(comparer);
		}
	}
}
