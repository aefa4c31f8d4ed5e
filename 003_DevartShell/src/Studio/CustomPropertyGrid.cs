/*
 * Wraps a WinForms PropertyGrid, with its own toolbar hidden, under a DevExpress bar that holds
 * two grouped check buttons for categorized and alphabetical sorting. The constructor builds the
 * controls, replaces the designer hints with resource strings, assigns the shared image list and
 * presses the alphabetical button so the bar matches the grid's starting sort.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;

using Devart.Shell.Controls;

namespace Devart.Shell.Studio {
	internal class CustomPropertyGrid : XtraPanel {
        private PropertyGrid propertyGrid;
        private BarManager barManager;
        private BarDockControl barDockControlTop;
        private StyledBarAndDockingController barAndDockingController;
        private Bar toolBar;
        private BarCheckItem btCategorized;
        private BarCheckItem btAlphabetical;

        public CustomPropertyGrid() {
            this.InitializeComponent();
            // Must run after InitializeComponent, since it overwrites the hints the designer set.
            this.InitializeStrings();

            barManager.Images = ServiceManager.Images.ImageList;

            this.btCategorized.ImageIndex = ServiceManager.Images.GetImageIndex(401);
            this.btAlphabetical.ImageIndex = ServiceManager.Images.GetImageIndex(400);

            btAlphabetical.Down = true;
        }

        protected override void Dispose(bool disposing) {
            if(disposing && barManager != null) {
                barManager.Dispose();
                barManager = null;
            }
            base.Dispose(disposing);
        }

		public PropertyGrid Properties {
			get { return propertyGrid; }
		}
		public Bar Toolbar {
			get { return toolBar; }
		}


        #region From Designer
        private void InitializeComponent() {
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.barManager = new DevExpress.XtraBars.BarManager();
            this.toolBar = new DevExpress.XtraBars.Bar();
            this.barAndDockingController = new Devart.Shell.Controls.StyledBarAndDockingController();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.btCategorized = new DevExpress.XtraBars.BarCheckItem();
            this.btAlphabetical = new DevExpress.XtraBars.BarCheckItem();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController)).BeginInit();
            this.SuspendLayout();
            // 
            // barManager
            // 
            this.barManager.AllowCustomization = false;
            this.barManager.AllowQuickCustomization = false;
            this.barManager.AllowShowToolbarsPopup = false;
            this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.toolBar});
            this.barManager.Controller = this.barAndDockingController;
            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.Form = this;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.btCategorized,
            this.btAlphabetical});
            this.barManager.MaxItemId = 6;
            this.barManager.MenuAnimationType = DevExpress.XtraBars.AnimationType.System;
            // 
            // toolBar
            // 
            this.toolBar.BarName = "toolBar";
            this.toolBar.DockCol = 0;
            this.toolBar.DockRow = 0;
            this.toolBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.toolBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.btCategorized, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.btAlphabetical, false)});
            this.toolBar.OptionsBar.AllowQuickCustomization = false;
            this.toolBar.OptionsBar.DisableClose = true;
            this.toolBar.OptionsBar.DisableCustomization = true;
            this.toolBar.OptionsBar.DrawDragBorder = false;
            this.toolBar.OptionsBar.UseWholeRow = true;
            // 
            // barAndDockingController
            // 
            this.barAndDockingController.PropertiesBar.AllowLinkLighting = false;
            this.barAndDockingController.PropertiesBar.ScaleIcons = false;
            // 
            // btCategorized
            // 
            this.btCategorized.GroupIndex = 1;
            this.btCategorized.Id = -2;
            this.btCategorized.Name = "btCategorized";
            this.btCategorized.Manager = this.barManager;
            this.btCategorized.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.btCategorized.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.Standard;
            this.btCategorized.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.SortButton_ItemClick);
			this.btCategorized.Hint = "Categorized";
			// 
            // btAlphabetical
            // 
            this.btAlphabetical.GroupIndex = 1;
            this.btAlphabetical.Id = 4;
            this.btAlphabetical.Name = "btAlphabetical";
            this.btAlphabetical.Manager = this.barManager;
            this.btAlphabetical.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Default;
            this.btAlphabetical.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.Standard;
            this.btAlphabetical.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.SortButton_ItemClick);
            this.btAlphabetical.Hint = "Alphabetical";
			// 
			// propertyGrid
			// 
			this.propertyGrid.CommandsVisibleIfAvailable = true;
			this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid.HelpVisible = false;
			this.propertyGrid.LargeButtons = false;
			this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid.Location = new System.Drawing.Point(-1, 24);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			this.propertyGrid.TabIndex = 1;
			this.propertyGrid.ToolbarVisible = false;
			this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// CustomPropertyGrid
			// 
			this.Name = "CustomPropertyGrid";
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(this.barDockControlTop);
			((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.barAndDockingController)).EndInit();
			this.ResumeLayout(false);

        }
        #endregion

        private void InitializeStrings() {
            this.btCategorized.Hint = ShellRes.CustomPropertyGrid_btCategorized_Hint;
            this.btAlphabetical.Hint = ShellRes.CustomPropertyGrid_btAlphabetical_Hint;
        }
        #region Event handlers
        private void SortButton_ItemClick(object sender, ItemClickEventArgs e) {
			// Both buttons share GroupIndex 1, so the state of the alphabetical button alone
			// decides the sort; the grid is only touched when the sort actually changes.
			PropertySort sort = btAlphabetical.Checked ? PropertySort.Alphabetical : PropertySort.Categorized;
			if(sort != propertyGrid.PropertySort)
				propertyGrid.PropertySort = sort;
		}
        #endregion
    }
}
