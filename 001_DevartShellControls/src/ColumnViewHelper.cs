/*
 * Sets up a grid column view's border and multi-selection, and replaces the grid's built-in
 * context menu with a BarManager popup menu. The popup copies the original items: caption, image,
 * enabled and checked state, and group separators. Each copy forwards its click to the original
 * item. Only one such popup is kept in a static field, and it is disposed with its items before
 * the next one is built.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using DevExpress.XtraBars;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Views.Base;
using BorderStylesX = DevExpress.XtraEditors.Controls.BorderStyles;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Menu;

namespace Devart.Shell.Controls
{
	public class ColumnViewHelper
	{
		protected ColumnView view;
		
		public ColumnViewHelper(ColumnView view)
		{
			this.view = view;
			// Border removal depends on the enum order of VisualStyle: IDE and every style after
			// it get no border. Without a loaded style service, the view keeps the default border.
			if (ServiceManager.IsServiceLoaded(typeof(IVisualStyleService)) && ServiceManager.VisualStyle.Style >= VisualStyle.IDE)
				view.BorderStyle = BorderStylesX.NoBorder;
			else
				view.BorderStyle = BorderStylesX.Default;
			view.OptionsSelection.MultiSelect = true;
		}

		public void Dispose()
		{
			view = null;
		}

		protected BarManager barManager;
		public BarManager BarManager
		{
			get { return barManager; }
			set { barManager = value; }
		}

		public static void DoShowGridMenu(BarManager barManager, GridMenuEventArgs e)
		{
			PopupMenu popupMenu = GetGridMenu(barManager, e.MenuType, e.Menu);
			// Setting Allow to false stops the grid from showing its own menu, even when no popup
			// is built.
			e.Allow = false;

			if (popupMenu != null)
				popupMenu.ShowPopup(e.Menu.View.GridControl.PointToScreen(e.Point));
		}

		private static PopupMenu GetGridMenu(BarManager barManager, GridMenuType menuType, GridViewMenu originalMenu)
		{
			// Returns null for an unknown menu type or a missing BarManager, which leaves the
			// caller showing nothing.
			if (menuType == GridMenuType.Unknown || barManager == null)
				return null;

			// Disposes the previous popup before creating a new one, so repeated right-clicks do
			// not keep adding bar items to the manager.
			ReleaseLastGridMenu();
			PopupMenu myPopupMenu = new PopupMenu(barManager);
			lastGridMenu = myPopupMenu;

			for (int i = 0; i < originalMenu.Items.Count; i++)
			{
				DXMenuItem originalMenuItem = originalMenu.Items[i];
				BarButtonItem barbuttonItem = new BarButtonItem(barManager, originalMenuItem.Caption);
				if (originalMenuItem.Image != null)
				{
					// Clearing ImageIndex makes the button use the copied Glyph image instead of
					// one from an image list.
					barbuttonItem.ImageIndex = -1;
					barbuttonItem.Glyph = originalMenuItem.Image;
				}
				barbuttonItem.Enabled = originalMenuItem.Enabled;
				// Check style lets Down mirror the Checked state of a DXMenuCheckItem.
				barbuttonItem.ButtonStyle = BarButtonStyle.Check;
				if ((originalMenuItem.Tag is GridStringId) && ((GridStringId)originalMenuItem.Tag == GridStringId.MenuColumnColumnCustomization))
					barbuttonItem.Caption = ControlsRes.FormCustomizeColumns_this_Text + "...";
				if ((originalMenuItem.Tag is GridStringId) && ((GridStringId)originalMenuItem.Tag == (GridStringId.MenuColumnHide)))
					barbuttonItem.Caption = ControlsSR.HideColumn;
				if (originalMenuItem is DXMenuCheckItem)
					barbuttonItem.Down = ((DXMenuCheckItem)originalMenuItem).Checked;

				myPopupMenu.AddItem(barbuttonItem);
				barbuttonItem.Links[0].BeginGroup = originalMenuItem.BeginGroup;
				// The original DXMenuItem is stored in Tag so that PopupMenu_ItemClick can raise
				// that item's own click event.
				barbuttonItem.Tag = originalMenu.Items[i];
				barbuttonItem.ItemClick += new ItemClickEventHandler(PopupMenu_ItemClick);
			}

			return myPopupMenu;
		}

		private static PopupMenu lastGridMenu;

		private static void ReleaseLastGridMenu()
		{
			if (lastGridMenu == null)
				return;
			// The item links are first copied into a list because disposing an item can change
			// ItemLinks while it is being enumerated.
			List<BarItem> items = new List<BarItem>();
			foreach (BarItemLink link in lastGridMenu.ItemLinks)
				items.Add(link.Item);
			foreach (BarItem item in items)
				item.Dispose();
			lastGridMenu.Dispose();
			lastGridMenu = null;
		}

		protected static void PopupMenu_ItemClick(object sender, ItemClickEventArgs e)
		{ //Fire event on the menu item
			((DXMenuItem)e.Item.Tag).GenerateClickEvent();
		}
	}
}
