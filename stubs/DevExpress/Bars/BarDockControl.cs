// Stand-in for DevExpress.XtraBars.BarDockControl and the dock rows of DevExpress.XtraBars.Helpers.Docking (outside library
// not available): a docked strip area that lays out its visible bars in rows ordered by DockRow and DockCol.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars.Helpers.Docking;

namespace DevExpress.XtraBars
{
	[ToolboxItem(false)]
	public class BarDockControl : Control
	{
		private readonly List<Bar> bars = new List<Bar>();
		private BarDockStyle dockStyle = BarDockStyle.None;
		private BarManager manager;
		private bool inLayout;

		public BarDockControl()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			TabStop = false;
			Size = Size.Empty;
		}

		public BarDockStyle DockStyle
		{
			get { return dockStyle; }
			set
			{
				dockStyle = value;
				switch (value)
				{
					case BarDockStyle.Top: Dock = System.Windows.Forms.DockStyle.Top; break;
					case BarDockStyle.Bottom: Dock = System.Windows.Forms.DockStyle.Bottom; break;
					case BarDockStyle.Left: Dock = System.Windows.Forms.DockStyle.Left; break;
					case BarDockStyle.Right: Dock = System.Windows.Forms.DockStyle.Right; break;
					default: Dock = System.Windows.Forms.DockStyle.None; break;
				}
			}
		}

		public BarManager Manager
		{
			get { return manager; }
			internal set { manager = value; }
		}

		/// <summary>The rows of visible bars, top to bottom (left to right for side docks).</summary>
		public DockRowCollection Rows
		{
			get
			{
				DockRowCollection rows = new DockRowCollection();
				foreach (List<Bar> row in BuildRows())
				{
					DockRow dockRow = new DockRow();
					foreach (Bar bar in row)
						dockRow.Add(new DockRowObject(bar));
					rows.Add(dockRow);
				}
				return rows;
			}
		}

		internal bool IsVertical
		{
			get { return dockStyle == BarDockStyle.Left || dockStyle == BarDockStyle.Right; }
		}

		internal void AddBar(Bar bar)
		{
			if (!bars.Contains(bar))
				bars.Add(bar);
			Controls.Add(bar.Strip);
			PerformLayout();
		}

		internal void RemoveBar(Bar bar)
		{
			bars.Remove(bar);
			if (bar.Strip != null)
				Controls.Remove(bar.Strip);
			PerformLayout();
		}

		/// <summary>Bars by DockRow then DockCol; a whole-row bar gets a row of its own, a bar not yet placed goes to the last row.</summary>
		private List<List<Bar>> BuildRows()
		{
			List<Bar> sorted = new List<Bar>(bars);
			sorted.Sort(delegate(Bar x, Bar y)
			{
				int rx = x.DockRow < 0 ? int.MaxValue : x.DockRow, ry = y.DockRow < 0 ? int.MaxValue : y.DockRow;
				if (rx != ry)
					return rx.CompareTo(ry);
				if (x.OptionsBar.UseWholeRow != y.OptionsBar.UseWholeRow)
					return x.OptionsBar.UseWholeRow ? -1 : 1;
				int cx = x.DockCol < 0 ? int.MaxValue : x.DockCol, cy = y.DockCol < 0 ? int.MaxValue : y.DockCol;
				return cx != cy ? cx.CompareTo(cy) : bars.IndexOf(x).CompareTo(bars.IndexOf(y));
			});
			List<List<Bar>> rows = new List<List<Bar>>();
			List<Bar> current = null;
			int currentRow = int.MinValue;
			foreach (Bar bar in sorted)
			{
				bool whole = bar.OptionsBar.UseWholeRow || bar.IsMainMenu || bar.IsStatusBar;
				int row = bar.DockRow < 0 ? currentRow : bar.DockRow;
				if (current == null || whole || row != currentRow || IsWhole(current[0]))
				{
					current = new List<Bar>();
					rows.Add(current);
					currentRow = row;
				}
				current.Add(bar);
			}
			return rows;
		}

		private static bool IsWhole(Bar bar)
		{
			return bar.OptionsBar.UseWholeRow || bar.IsMainMenu || bar.IsStatusBar;
		}

		/// <summary>Places the strips row by row and sizes the dock control to fit them; rows and columns are written back to the bars.</summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			if (inLayout)
				return;
			inLayout = true;
			try
			{
				bool vertical = IsVertical;
				int across = 0;
				List<List<Bar>> rows = BuildRows();
				for (int r = 0; r < rows.Count; r++)
				{
					int along = 0, thickness = 0;
					for (int c = 0; c < rows[r].Count; c++)
					{
						Bar bar = rows[r][c];
						bar.SetDockRowCol(r, c);
						ToolStrip strip = bar.Strip;
						Size size = Measure(strip, vertical);
						int length = vertical ? size.Height : size.Width;
						int thick = vertical ? size.Width : size.Height;
						int room = (vertical ? ClientSize.Height : ClientSize.Width) - along;
						if (IsWhole(bar) || c == rows[r].Count - 1 && length > room)
							length = Math.Max(room, 0);
						strip.Bounds = vertical ? new Rectangle(across, along, thick, length) : new Rectangle(along, across, length, thick);
						along += length;
						thickness = Math.Max(thickness, thick);
					}
					across += thickness;
				}
				if (vertical && Width != across)
					Width = across;
				else if (!vertical && Height != across)
					Height = across;
			}
			finally
			{
				inLayout = false;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Right && manager != null)
				manager.ShowToolbarsPopup(PointToScreen(e.Location));
		}

		/// <summary>The strip's size from its items' preferred sizes (the strip's own preferred size follows its current height).</summary>
		private static Size Measure(ToolStrip strip, bool vertical)
		{
			int along = vertical ? strip.Padding.Vertical : strip.Padding.Horizontal;
			int thick = 0;
			if (strip.GripStyle == ToolStripGripStyle.Visible)
				along += 4 + (vertical ? strip.GripMargin.Vertical : strip.GripMargin.Horizontal);
			foreach (ToolStripItem item in strip.Items)
			{
				if (!item.Available)
					continue;
				Size size = item.AutoSize ? item.GetPreferredSize(Size.Empty) : item.Size;
				along += vertical ? size.Height + item.Margin.Vertical : size.Width + item.Margin.Horizontal;
				thick = Math.Max(thick, vertical ? size.Width + item.Margin.Horizontal : size.Height + item.Margin.Vertical);
			}
			// The minimum thickness is a fixed pixel count per strip kind in this stub, whereas
			// DevExpress takes bar sizes from the paint style, skin and fonts.
			thick = Math.Max(thick + (vertical ? strip.Padding.Horizontal : strip.Padding.Vertical), strip is StatusStrip ? 22 : strip is MenuStrip ? 24 : 25);
			return vertical ? new Size(thick, along) : new Size(along, thick);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			PerformLayout();
		}
	}
}

namespace DevExpress.XtraBars.Helpers.Docking
{
	/// <summary>One bar in a dock row.</summary>
	public class DockRowObject
	{
		private readonly object dockable;

		public DockRowObject(object dockable)
		{
			this.dockable = dockable;
		}

		public object Dockable
		{
			get { return dockable; }
		}
	}

	/// <summary>The bars of one row of a dock control, in column order.</summary>
	public class DockRow : CollectionBase
	{
		public DockRowObject this[int index]
		{
			get { return (DockRowObject)List[index]; }
		}

		public int Add(DockRowObject item)
		{
			return List.Add(item);
		}
	}

	public class DockRowCollection : CollectionBase
	{
		public DockRow this[int index]
		{
			get { return (DockRow)List[index]; }
		}

		public int Add(DockRow row)
		{
			return List.Add(row);
		}
	}
}
