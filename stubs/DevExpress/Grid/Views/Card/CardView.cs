// Stand-in for DevExpress.XtraGrid.Views.Card (outside library not available): a view that shows each row as a card
// of "caption: value" lines, laid out left to right, with its hit test.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Card.ViewInfo;

namespace DevExpress.XtraGrid.Views.Card
{
	public class CardOptionsView : ColumnViewOptionsView
	{
		public CardOptionsView() { ShowEmptyFields = ShowCardCaption = true; }
		public bool ShowEmptyFields { get; set; }
		public bool ShowCardCaption { get; set; }
	}

	public class CardView : ColumnView
	{
		// The layout of the view; also read by name through reflection.
		private CardViewInfo fViewInfo;

		public CardView()
		{
			fViewInfo = new CardViewInfo(this);
			CardWidth = 200;
		}

		protected override ColumnViewOptionsView CreateOptionsView() { return new CardOptionsView(); }
		public new CardOptionsView OptionsView { get { return (CardOptionsView)OptionsViewCore; } }
		public int CardWidth { get; set; }
		protected override DevExpress.XtraGrid.Views.Base.Handler.BaseViewHandler CreateHandler() { return new CardHandler(this); }

		/// <summary>Focuses the card and field clicked, moves with the arrow keys.</summary>
		class CardHandler : DevExpress.XtraGrid.Views.Base.Handler.BaseViewHandler
		{
			public CardHandler(CardView view) : base(view) { }
			CardView Card { get { return (CardView)View; } }

			public override bool OnMouseDown(MouseEventArgs e)
			{
				CardHitInfo hi = Card.CalcHitInfo(e.Location);
				if (!hi.InCard) return false;
				Card.FocusedRowHandle = hi.RowHandle;
				if (hi.Column != null && hi.Column.OptionsColumn.AllowFocus) Card.FocusedColumn = hi.Column;
				return true;
			}

			/// <summary>
			/// Only Left and Right are handled here, and each moves by a whole card. DevExpress's
			/// card view also moves between fields with Up and Down, which this stub passes on
			/// unhandled.
			/// </summary>
			public override bool OnKeyDown(KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
				{
					Card.MoveBy(e.KeyCode == Keys.Left ? -1 : 1);
					return true;
				}
				return false;
			}
		}
		public string CardCaptionFormat { get; set; }
		protected internal new CardViewInfo ViewInfo { get { return fViewInfo; } }
		protected internal override BaseViewInfo ViewInfoCore { get { return fViewInfo; } }

		public new CardHitInfo CalcHitInfo(Point pt) { return fViewInfo.CalcCardHitInfo(pt); }
		public CardHitInfo CalcHitInfo(int x, int y) { return CalcHitInfo(new Point(x, y)); }
		protected override BaseHitInfo CalcHitInfoCore(Point pt) { return CalcHitInfo(pt); }

		internal string GetCardCaption(int rowHandle)
		{
			return string.IsNullOrEmpty(CardCaptionFormat) ? "Record " + (rowHandle + 1) : string.Format(CardCaptionFormat, rowHandle + 1);
		}

		protected internal override void Draw(DXPaintEventArgs e, Rectangle bounds)
		{
			Graphics g = e.Graphics;
			fViewInfo.Calc(g, bounds);
			g.FillRectangle(SystemBrushes.AppWorkspace, bounds);
			foreach (CardInfo card in fViewInfo.Cards)
			{
				bool selected = IsRowSelected(card.RowHandle) || card.RowHandle == FocusedRowHandle;
				g.FillRectangle(SystemBrushes.Window, card.Bounds);
				g.DrawRectangle(selected ? SystemPens.Highlight : SystemPens.ControlDark, card.Bounds);
				if (!card.CaptionBounds.IsEmpty)
				{
					g.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Control, card.CaptionBounds);
					TextRenderer.DrawText(g, GetCardCaption(card.RowHandle), Control.DefaultFont, card.CaptionBounds,
						selected ? SystemColors.HighlightText : SystemColors.ControlText, TextFormatFlags.VerticalCenter);
				}
				foreach (CardFieldInfo field in card.Fields)
				{
					TextRenderer.DrawText(g, field.Column.Caption + ":", Control.DefaultFont, field.CaptionBounds, SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
					TextRenderer.DrawText(g, GetRowCellDisplayText(card.RowHandle, field.Column), Control.DefaultFont, field.ValueBounds,
						SystemColors.WindowText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
					if (card.RowHandle == FocusedRowHandle && field.Column == FocusedColumn)
						ControlPaint.DrawFocusRectangle(g, field.ValueBounds);
				}
			}
		}
	}

	public enum CardHitTest { None = 0, Card = 1, CardCaption = 2, CardExpandButton = 3, Field = 4, FieldCaption = 5, FieldValue = 6, EmptyArea = 7 }

	public class CardHitInfo : BaseHitInfo
	{
		public CardHitInfo() { RowHandle = DevExpress.Data.DataController.InvalidRow; }
		public CardHitTest HitTest { get; set; }
		public int RowHandle { get; set; }
		public GridColumn Column { get; set; }
		public bool InCard { get { return HitTest != CardHitTest.None && HitTest != CardHitTest.EmptyArea; } }
		public bool InCardCaption { get { return HitTest == CardHitTest.CardCaption; } }
		public bool InField { get { return HitTest == CardHitTest.Field || HitTest == CardHitTest.FieldCaption || HitTest == CardHitTest.FieldValue; } }
	}
}

namespace DevExpress.XtraGrid.Views.Card.ViewInfo
{
	public class CardFieldInfo
	{
		public GridColumn Column { get; set; }
		public Rectangle Bounds { get; set; }
		public Rectangle CaptionBounds { get; set; }
		public Rectangle ValueBounds { get; set; }
	}

	public class CardInfo
	{
		public CardInfo(int rowHandle) { RowHandle = rowHandle; Fields = new List<CardFieldInfo>(); }
		public int RowHandle { get; private set; }
		public Rectangle Bounds { get; set; }
		public Rectangle CaptionBounds { get; set; }
		/// <summary>The card without its caption.</summary>
		public Rectangle ClientBounds { get; set; }
		public List<CardFieldInfo> Fields { get; private set; }
	}

	public class CardInfoCollection : List<CardInfo>
	{
		public CardInfo CardInfoByRow(int rowHandle) { return Find(c => c.RowHandle == rowHandle); }
	}

	public class CardViewInfo : BaseViewInfo
	{
		public CardViewInfo(CardView view) : base(view) { Cards = new CardInfoCollection(); }
		public new CardView View { get { return (CardView)base.View; } }
		public CardInfoCollection Cards { get; private set; }

		public override void Calc(Graphics g, Rectangle bounds)
		{
			base.Calc(g, bounds);
			Cards.Clear();
			CardView view = View;
			int line = Control.DefaultFont.Height + 4;
			int x = bounds.Left + 8;
			int y = bounds.Top + 8;
			// Cards are laid out in one row, and the loop stops at the first card that would start
			// past the right edge. Unlike DevExpress's card view, there is no scrolling to further
			// cards.
			for (int i = 0; i < view.RowCount && x < bounds.Right; i++)
			{
				int handle = view.GetVisibleRowHandle(i);
				CardInfo card = new CardInfo(handle);
				int top = y;
				if (view.OptionsView.ShowCardCaption)
				{
					card.CaptionBounds = new Rectangle(x, top, view.CardWidth, line);
					top += line;
				}
				int clientTop = top;
				foreach (GridColumn c in view.VisibleColumns)
				{
					object value = view.GetRowCellValue(handle, c);
					if (!view.OptionsView.ShowEmptyFields && (value == null || value is DBNull)) continue;
					CardFieldInfo field = new CardFieldInfo();
					field.Column = c;
					field.Bounds = new Rectangle(x, top, view.CardWidth, line);
					field.CaptionBounds = new Rectangle(x + 2, top, view.CardWidth * 2 / 5, line);
					field.ValueBounds = Rectangle.FromLTRB(field.CaptionBounds.Right, top, x + view.CardWidth - 2, top + line);
					card.Fields.Add(field);
					top += line;
				}
				card.Bounds = Rectangle.FromLTRB(x, y, x + view.CardWidth, top + 2);
				card.ClientBounds = Rectangle.FromLTRB(x, clientTop, x + view.CardWidth, top + 2);
				Cards.Add(card);
				x += view.CardWidth + 10;
			}
		}

		public override BaseHitInfo CalcHitInfo(Point pt) { return CalcCardHitInfo(pt); }

		public CardHitInfo CalcCardHitInfo(Point pt)
		{
			CardHitInfo hi = new CardHitInfo();
			hi.HitPoint = pt;
			hi.View = View;
			if (!IsReady || !Bounds.Contains(pt)) return hi;
			hi.HitTest = CardHitTest.EmptyArea;
			foreach (CardInfo card in Cards)
			{
				if (!card.Bounds.Contains(pt)) continue;
				hi.RowHandle = card.RowHandle;
				hi.HitTest = card.CaptionBounds.Contains(pt) ? CardHitTest.CardCaption : CardHitTest.Card;
				foreach (CardFieldInfo field in card.Fields)
					if (field.Bounds.Contains(pt))
					{
						hi.Column = field.Column;
						hi.HitTest = field.CaptionBounds.Contains(pt) ? CardHitTest.FieldCaption : (field.ValueBounds.Contains(pt) ? CardHitTest.FieldValue : CardHitTest.Field);
					}
			}
			return hi;
		}
	}
}
