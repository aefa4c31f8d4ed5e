// Stand-in for DevExpress.XtraPrinting (outside library not available): a printing link that lays a component's table
// (captions and rows) out on pages and shows them in a plain preview window, or prints them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraPrinting.Preview;

namespace DevExpress.XtraPrinting
{
	/// <summary>What a printable component hands to a link: a title, column captions and rows of texts.</summary>
	internal interface IPrintableTable
	{
		string Title { get; }
		IList<string> GetHeaders();
		IList<string[]> GetRows();
	}

	public class PrintingSystem : Component
	{
		public PrintingSystem() { Pages = new List<Image>(); }
		public bool Landscape { get; set; }
		/// <summary>The pages of the last document built, as images (100 dpi).</summary>
		public List<Image> Pages { get; private set; }
		public int PageCount { get { return Pages.Count; } }
		internal TablePageLayout Layout { get; set; }
	}

	public class PrintableComponentLink : Component
	{
		public PrintableComponentLink() { }
		public PrintableComponentLink(PrintingSystem printingSystem) { PrintingSystem = printingSystem; }

		/// <summary>
		/// Any object is accepted here, and one that is not an IPrintableTable prints as a single
		/// empty page. DevExpress types this property as IPrintable and lays out what that
		/// interface produces.
		/// </summary>
		public object Component { get; set; }
		public PrintingSystem PrintingSystem { get; set; }
		public bool Landscape { get; set; }

		/// <summary>Lays the component's current rows out on pages.</summary>
		public void CreateDocument()
		{
			if (PrintingSystem == null) PrintingSystem = new PrintingSystem();
			TablePageLayout layout = new TablePageLayout(Component as IPrintableTable);
			PrintingSystem.Layout = layout;
			foreach (Image page in PrintingSystem.Pages)
				page.Dispose();
			PrintingSystem.Pages.Clear();
			Size size = Landscape || PrintingSystem.Landscape ? new Size(1169, 827) : new Size(827, 1169);
			Rectangle area = new Rectangle(50, 50, size.Width - 100, size.Height - 100);
			int next = 0;
			do
			{
				Bitmap page = new Bitmap(size.Width, size.Height);
				using (Graphics g = Graphics.FromImage(page))
				{
					g.Clear(Color.White);
					next = layout.DrawPage(g, area, next);
				}
				PrintingSystem.Pages.Add(page);
			}
			while (next < layout.RowCount);
		}

		/// <summary>
		/// The lookAndFeel argument is ignored in this stub, while DevExpress applies it to the
		/// preview window. The window here is always a plain form of page images.
		/// </summary>
		public void ShowPreviewDialog(IWin32Window owner, UserLookAndFeel lookAndFeel)
		{
			CreateDocument();
			using (PrintPreviewFormEx form = new PrintPreviewFormEx())
			{
				form.PrintingSystem = PrintingSystem;
				form.ShowDialog(owner);
			}
		}

		/// <summary>Prints on the default printer; without a printer there is nothing to do.</summary>
		public void Print()
		{
			CreateDocument();
			if (PrinterSettings.InstalledPrinters.Count == 0) return;
			TablePageLayout layout = PrintingSystem.Layout;
			using (PrintDocument document = new PrintDocument())
			{
				int next = 0;
				document.DefaultPageSettings.Landscape = Landscape || PrintingSystem.Landscape;
				document.BeginPrint += delegate { next = 0; };
				document.PrintPage += (sender, e) =>
				{
					next = layout.DrawPage(e.Graphics, e.MarginBounds, next);
					e.HasMorePages = next < layout.RowCount;
				};
				document.Print();
			}
		}
	}

	/// <summary>Draws a table page by page: captions on each page, then the rows that fit.</summary>
	internal class TablePageLayout
	{
		readonly IList<string> headers;
		readonly IList<string[]> rows;

		public TablePageLayout(IPrintableTable table)
		{
			headers = table == null ? new List<string>() : table.GetHeaders();
			rows = table == null ? new List<string[]>() : table.GetRows();
		}

		public int RowCount { get { return rows.Count; } }

		/// <summary>Draws the rows from firstRow on; returns the first row not drawn.</summary>
		public int DrawPage(Graphics g, Rectangle area, int firstRow)
		{
			int next = firstRow;
			using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
			using (Font bold = new Font(font, FontStyle.Bold))
			using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter, LineAlignment = StringAlignment.Center })
			{
				int lineHeight = (int)Math.Ceiling(font.GetHeight(g)) + 4;
				float width = (float)area.Width / Math.Max(1, headers.Count);
				int y = area.Top;
				for (int i = 0; i < headers.Count; i++)
				{
					RectangleF cell = new RectangleF(area.Left + i * width, y, width, lineHeight);
					g.FillRectangle(Brushes.Gainsboro, cell);
					g.DrawRectangle(Pens.Gray, cell.X, cell.Y, cell.Width, cell.Height);
					g.DrawString(headers[i], bold, Brushes.Black, RectangleF.Inflate(cell, -2, 0), format);
				}
				y += lineHeight;
				while (next < rows.Count && (y + lineHeight <= area.Bottom || next == firstRow))
				{
					string[] row = rows[next++];
					if (row.Length == 1 && headers.Count > 1)
						g.DrawString(row[0], bold, Brushes.Black, new RectangleF(area.Left, y, area.Width, lineHeight), format);
					else
						for (int i = 0; i < row.Length; i++)
						{
							RectangleF cell = new RectangleF(area.Left + i * width, y, width, lineHeight);
							g.DrawRectangle(Pens.LightGray, cell.X, cell.Y, cell.Width, cell.Height);
							g.DrawString(row[i], font, Brushes.Black, RectangleF.Inflate(cell, -2, 0), format);
						}
					y += lineHeight;
				}
			}
			return next;
		}
	}
}

namespace DevExpress.XtraPrinting.Preview
{
	/// <summary>A plain preview window: the pages, page navigation, zoom and close.</summary>
	public class PrintPreviewFormExBase : Form
	{
		/// <summary>Registry key where the preview keeps its layout.</summary>
		public static string fLayoutKey;
		readonly FlowLayoutPanel pages = new FlowLayoutPanel();
		readonly ToolStripLabel pageCount = new ToolStripLabel();
		PrintingSystem printingSystem;
		float zoom = 0.75f;

		public PrintPreviewFormExBase()
		{
			Text = "Print Preview";
			Size = new Size(800, 600);
			StartPosition = FormStartPosition.CenterParent;
			pages.Dock = DockStyle.Fill;
			pages.AutoScroll = true;
			pages.FlowDirection = FlowDirection.TopDown;
			pages.WrapContents = false;
			pages.BackColor = SystemColors.AppWorkspace;
			ToolStrip tools = new ToolStrip();
			tools.Items.Add("Print", null, delegate { Print(); });
			tools.Items.Add(new ToolStripSeparator());
			tools.Items.Add("Zoom in", null, delegate { SetZoom(zoom * 1.25f); });
			tools.Items.Add("Zoom out", null, delegate { SetZoom(zoom / 1.25f); });
			tools.Items.Add(pageCount);
			tools.Items.Add(new ToolStripSeparator());
			tools.Items.Add("Close", null, delegate { Close(); });
			Controls.Add(pages);
			Controls.Add(tools);
		}

		public PrintingSystem PrintingSystem
		{
			get { return printingSystem; }
			set
			{
				printingSystem = value;
				ShowPages();
			}
		}

		void SetZoom(float value)
		{
			zoom = Math.Max(0.1f, Math.Min(4f, value));
			ShowPages();
		}

		void ShowPages()
		{
			pages.SuspendLayout();
			foreach (Control c in pages.Controls)
				c.Dispose();
			pages.Controls.Clear();
			int count = printingSystem == null ? 0 : printingSystem.PageCount;
			for (int i = 0; i < count; i++)
			{
				Image page = printingSystem.Pages[i];
				PictureBox box = new PictureBox();
				box.SizeMode = PictureBoxSizeMode.StretchImage;
				box.Image = page;
				box.Size = new Size((int)(page.Width * zoom), (int)(page.Height * zoom));
				box.Margin = new Padding(12);
				pages.Controls.Add(box);
			}
			pages.ResumeLayout();
			pageCount.Text = count + (count == 1 ? " page" : " pages");
		}

		void Print()
		{
			if (PrinterSettings.InstalledPrinters.Count == 0)
			{
				MessageBox.Show(this, "No printers are installed.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			int index = 0;
			using (PrintDocument document = new PrintDocument())
			{
				document.PrintPage += (sender, e) =>
				{
					e.Graphics.DrawImage(printingSystem.Pages[index++], e.PageBounds);
					e.HasMorePages = index < printingSystem.PageCount;
				};
				document.Print();
			}
		}
	}

	public class PrintPreviewFormEx : PrintPreviewFormExBase
	{
	}
}

namespace DevExpress.XtraPrinting.Preview.Native
{
	public static class PrintHelper
	{
		static PrintingSystem current;

		/// <summary>The printing system shared by previews.</summary>
		public static object GetCurrentPS()
		{
			if (current == null) current = new PrintingSystem();
			return current;
		}
	}

	public static class PrintBarManagerConfigurator
	{
		/// <summary>Registry key where the preview's bar layout version is kept.</summary>
		public static string LayoutVersionKey { get; set; }
	}
}
