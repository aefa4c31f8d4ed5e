// Stand-in for DevExpress.XtraBars.Bar and OptionsBar (outside library not available): a toolbar, main menu or status bar
// with its links, dock place (style, row, column) and visibility kept for real; shown as a ToolStrip, MenuStrip or StatusStrip
// in the manager's dock control.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
	public class OptionsBar
	{
		private readonly Bar bar;
		private bool useWholeRow;
		private bool drawDragBorder = true;
		private bool drawSizeGrip;
		private bool multiLine;

		internal OptionsBar(Bar bar)
		{
			this.bar = bar;
		}

		/// <summary>
		/// Bar never reads these options, so setting them changes nothing here, unlike DevExpress,
		/// where they control the quick customization button, closing the bar, renaming and
		/// deleting it, and rotating it when docked vertically.
		/// </summary>
		public bool AllowQuickCustomization { get; set; }
		public bool DisableClose { get; set; }
		public bool DisableCustomization { get; set; }
		/// <summary>Hidden bars are left out of the customization list.</summary>
		public bool Hidden { get; set; }
		public bool RotateWhenVertical { get; set; }
		public bool AllowDelete { get; set; }
		public bool AllowRename { get; set; }

		public bool UseWholeRow
		{
			get { return useWholeRow; }
			set { useWholeRow = value; bar.LayoutChanged(); }
		}

		public bool MultiLine
		{
			get { return multiLine; }
			// Setting MultiLine here only lays the dock control out again, and the bar's links
			// stay on one line; DevExpress instead wraps the links onto more lines when the bar is
			// too short for them.
			set { multiLine = value; bar.LayoutChanged(); }
		}

		public bool DrawDragBorder
		{
			get { return drawDragBorder; }
			set { drawDragBorder = value; bar.UpdateStripLook(); }
		}

		public bool DrawSizeGrip
		{
			get { return drawSizeGrip; }
			set { drawSizeGrip = value; bar.UpdateStripLook(); }
		}
	}

	[ToolboxItem(false), DesignTimeVisible(false)]
	public class Bar : Component, ILinksOwner
	{
		private BarManager manager;
		private readonly BarItemLinkCollection itemLinks;
		private readonly LinksInfo linksPersistInfo;
		private readonly OptionsBar optionsBar;
		private string barName = string.Empty;
		private string text = string.Empty;
		private bool visible = true;
		private BarDockStyle dockStyle = BarDockStyle.Top;
		private BarCanDockStyle canDockStyle = BarCanDockStyle.All;
		private int dockRow = -1;
		private int dockCol = -1;
		private int offset;
		private Point floatLocation;
		private Size floatSize;
		private int barItemHorzIndent;
		private int barItemVertIndent;
		private bool customizedByUser;
		private List<LinkPersistInfo> defaultLinks;
		private ToolStrip strip;
		private BarDockControl host;

		public event EventHandler VisibleChanged;

		public Bar()
		{
			itemLinks = new BarItemLinkCollection(this);
			linksPersistInfo = new LinksInfo(itemLinks);
			optionsBar = new OptionsBar(this);
		}

		public Bar(BarManager manager)
			: this(manager, string.Empty)
		{
		}

		public Bar(BarManager manager, string name)
			: this()
		{
			barName = name ?? string.Empty;
			text = barName;
			if (manager != null)
				manager.Bars.Add(this);
		}

		public BarManager Manager
		{
			get { return manager; }
		}

		internal void SetManager(BarManager value)
		{
			if (manager == value)
				return;
			if (manager != null)
				Place(null);
			manager = value;
			foreach (BarItemLink link in itemLinks)
				if (link.Item.Manager == null && manager != null)
					link.Item.Manager = manager;
			RecreateStrip();
		}

		public string BarName
		{
			get { return barName; }
			set { barName = value ?? string.Empty; }
		}

		public string Text
		{
			get { return text; }
			set
			{
				text = value ?? string.Empty;
				if (strip != null)
					strip.Text = text;
			}
		}

		public OptionsBar OptionsBar
		{
			get { return optionsBar; }
		}

		public BarItemLinkCollection ItemLinks
		{
			get { return itemLinks; }
		}

		public LinksInfo LinksPersistInfo
		{
			get { return linksPersistInfo; }
		}

		public bool Visible
		{
			get { return visible; }
			set
			{
				if (visible == value)
					return;
				visible = value;
				UpdatePlacement();
				EventHandler handler = VisibleChanged;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
		}

		public BarDockStyle DockStyle
		{
			get { return dockStyle; }
			set
			{
				if (dockStyle == value)
					return;
				dockStyle = value;
				ApplyLayoutStyle();
				UpdatePlacement();
			}
		}

		public BarCanDockStyle CanDockStyle
		{
			get { return canDockStyle; }
			// Only stored here, and neither Bar nor the dock control reads it, whereas DevExpress
			// uses it to limit where the user can dock the bar.
			set { canDockStyle = value; }
		}

		/// <summary>The row in the dock control; -1 until the bar is placed, then the row it sits in. ApplyDockRowCol or Visible applies a new value.</summary>
		public int DockRow
		{
			get { return dockRow; }
			set { dockRow = value; }
		}

		public int DockCol
		{
			get { return dockCol; }
			set { dockCol = value; }
		}

		/// <summary>
		/// The dock control here packs a row's bars end to end and never reads Offset, unlike
		/// DevExpress, where Offset is the bar's position within its dock row.
		/// </summary>
		public int Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		public bool IsFloating
		{
			get { return dockStyle == BarDockStyle.None || dockStyle == BarDockStyle.Standalone; }
		}

		public Point FloatLocation
		{
			get { return floatLocation; }
			set { floatLocation = value; }
		}

		public Size FloatSize
		{
			get { return floatSize; }
			set { floatSize = value; }
		}

		public int BarItemHorzIndent
		{
			get { return barItemHorzIndent; }
			set { barItemHorzIndent = value; }
		}

		public int BarItemVertIndent
		{
			get { return barItemVertIndent; }
			set { barItemVertIndent = value; }
		}

		public bool IsMainMenu
		{
			get { return manager != null && manager.MainMenu == this; }
		}

		public bool IsStatusBar
		{
			get { return manager != null && manager.StatusBar == this; }
		}

		/// <summary>True once the user changed the links while customizing; Reset brings back the links from before.</summary>
		public bool IsCustomizedByUser
		{
			get { return customizedByUser; }
		}

		public BarItemLink AddItem(BarItem item)
		{
			return itemLinks.Add(item);
		}

		public void ClearLinks()
		{
			itemLinks.Clear();
		}

		public void Reset()
		{
			customizedByUser = false;
			if (defaultLinks == null)
				return;
			List<LinkPersistInfo> links = defaultLinks;
			itemLinks.Clear();
			foreach (LinkPersistInfo info in links)
				itemLinks.Add(info.Item, info.BeginGroup);
		}

		/// <summary>Places the bar again at its DockRow and DockCol.</summary>
		public void ApplyDockRowCol()
		{
			if (host != null)
				host.PerformLayout();
			else
				UpdatePlacement();
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(text) ? barName : text;
		}

		internal ToolStrip Strip
		{
			get { return strip; }
		}

		internal bool IsVertical
		{
			get { return dockStyle == BarDockStyle.Left || dockStyle == BarDockStyle.Right; }
		}

		internal void SetDockRowCol(int row, int col)
		{
			dockRow = row;
			dockCol = col;
		}

		/// <summary>Links built by code become the defaults that Reset brings back; a change while customizing is the user's.</summary>
		void ILinksOwner.OnLinksChanged()
		{
			if (manager != null && manager.IsCustomizing)
				customizedByUser = true;
			else if (!customizedByUser)
			{
				defaultLinks = new List<LinkPersistInfo>();
				foreach (BarItemLink link in itemLinks)
					defaultLinks.Add(new LinkPersistInfo(link.Item, link.BeginGroup));
			}
			RebuildStrip();
		}

		/// <summary>The strip kind follows the bar's role: main menu, status bar or toolbar.</summary>
		internal void RecreateStrip()
		{
			System.Windows.Forms.Form owner = strip == null ? null : strip.FindForm();
			if (host != null)
				Place(null);
			if (strip != null)
			{
				if (owner != null && owner.MainMenuStrip == strip)
					ClearMainMenuStrip(owner);
				strip.Dispose();
				strip = null;
			}
			if (manager == null)
				return;
			if (IsStatusBar)
				strip = new StatusStrip();
			else if (IsMainMenu)
			{
				strip = new MenuStrip();
				System.Windows.Forms.Form form = manager.Form as System.Windows.Forms.Form;
				if (form != null)
					form.MainMenuStrip = (MenuStrip)strip;
			}
			else
				strip = new ToolStrip();
			strip.Dock = System.Windows.Forms.DockStyle.None;
			strip.AutoSize = false;
			strip.Text = text;
			strip.MouseUp += Strip_MouseUp;
			ApplyLayoutStyle();
			UpdateStripLook();
			RebuildStrip();
			UpdatePlacement();
		}

		/// <summary>
		/// Mono's Form.MainMenuStrip setter refreshes the MDI items of the strip it is given, so null
		/// throws there; Mono's field is cleared instead where the form has it.
		/// </summary>
		private static void ClearMainMenuStrip(System.Windows.Forms.Form form)
		{
			FieldInfo field = typeof(System.Windows.Forms.Form).GetField("main_menu_strip", BindingFlags.Instance | BindingFlags.NonPublic);
			if (field != null)
				field.SetValue(form, null);
			else
				form.MainMenuStrip = null;
		}

		private void Strip_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right && manager != null && strip.GetItemAt(e.Location) == null)
				manager.ShowToolbarsPopup(strip.PointToScreen(e.Location));
		}

		internal void RebuildStrip()
		{
			if (strip == null || (manager != null && manager.IsInitializing))
				return;
			strip.SuspendLayout();
			BarItemLinkCollection.Fill(strip.Items, itemLinks, IsStatusBar ? LinkHostKind.StatusBar : IsMainMenu ? LinkHostKind.MainMenu : LinkHostKind.ToolBar);
			strip.ResumeLayout();
			LayoutChanged();
		}

		/// <summary>Stacks the items along the dock side; the status bar's spring (fill width) panels need the table layout.</summary>
		private void ApplyLayoutStyle()
		{
			if (strip != null)
				strip.LayoutStyle = IsVertical ? ToolStripLayoutStyle.VerticalStackWithOverflow
					: IsStatusBar ? ToolStripLayoutStyle.Table : ToolStripLayoutStyle.HorizontalStackWithOverflow;
		}

		internal void UpdateStripLook()
		{
			if (strip == null)
				return;
			strip.GripStyle = optionsBar.DrawDragBorder && !IsMainMenu && !IsStatusBar ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden;
			StatusStrip status = strip as StatusStrip;
			if (status != null)
				status.SizingGrip = optionsBar.DrawSizeGrip;
		}

		internal void LayoutChanged()
		{
			if (host != null)
				host.PerformLayout();
		}

		/// <summary>Shows the bar in the dock control of its DockStyle while it is visible.</summary>
		internal void UpdatePlacement()
		{
			if (manager == null || manager.IsInitializing || strip == null)
				return;
			// A bar whose DockStyle is None or Standalone is placed in the top dock control here,
			// and FloatLocation and FloatSize are never read; DevExpress shows a None bar in a
			// floating window of its own and a Standalone bar in a standalone dock control.
			Place(visible ? manager.GetDockControl(IsFloating ? BarDockStyle.Top : dockStyle) : null);
		}

		private void Place(BarDockControl target)
		{
			if (host == target)
			{
				if (host != null)
					host.PerformLayout();
				return;
			}
			if (host != null)
				host.RemoveBar(this);
			host = target;
			if (host != null)
				host.AddBar(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (manager != null)
					manager.Bars.Remove(this);
				Place(null);
				if (strip != null)
				{
					strip.Dispose();
					strip = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
