// Stand-in for DevExpress.XtraEditors.ViewInfo and .Drawing list-box types (outside library not available): item bounds from the ListBox and a painter drawing the selection bar, image and text.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Drawing;

namespace DevExpress.XtraEditors.ViewInfo
{
	public class BaseStyleControlViewInfo
	{
		private readonly Control ownerControl;

		public BaseStyleControlViewInfo(Control owner)
		{
			ownerControl = owner;
		}

		public Control OwnerControl
		{
			get { return ownerControl; }
		}
	}

	public class ListBoxItemInfo
	{
		public ListBoxItemInfo(int index, object item, Rectangle bounds, Rectangle textRect, Rectangle imageRect)
		{
			Index = index;
			Item = item;
			Bounds = bounds;
			TextRect = textRect;
			ImageRect = imageRect;
		}

		public int Index { get; private set; }
		public object Item { get; private set; }
		public Rectangle Bounds { get; private set; }
		public Rectangle TextRect { get; private set; }
		public Rectangle ImageRect { get; private set; }
	}

	public class BaseListBoxViewInfo : BaseStyleControlViewInfo
	{
		private BaseListBoxItemPainter itemPainter;

		public BaseListBoxViewInfo(BaseListBoxControl owner)
			: base(owner)
		{
		}

		public new BaseListBoxControl OwnerControl
		{
			get { return (BaseListBoxControl)base.OwnerControl; }
		}

		public BaseListBoxItemPainter ItemPainter
		{
			get { return itemPainter ?? (itemPainter = CreateItemPainter()); }
		}

		protected virtual BaseListBoxItemPainter CreateItemPainter()
		{
			return new ListBoxItemPainter();
		}

		protected virtual int ImageWidth(int index)
		{
			return 0;
		}

		public ListBoxItemInfo GetItemByIndex(int index)
		{
			if (index < 0 || index >= OwnerControl.GetItemCount())
				return null;
			return CalcItemInfo(index, OwnerControl.GetItemRectangle(index));
		}

		private ListBoxItemInfo CalcItemInfo(int index, Rectangle bounds)
		{
			int imageWidth = ImageWidth(index);
			Rectangle imageRect = new Rectangle(bounds.X + 2, bounds.Y, imageWidth, bounds.Height);
			int textLeft = bounds.X + 2 + (imageWidth > 0 ? imageWidth + 2 : 0);
			Rectangle textRect = new Rectangle(textLeft, bounds.Y, Math.Max(0, bounds.Right - textLeft), bounds.Height);
			return new ListBoxItemInfo(index, OwnerControl.GetItem(index), bounds, textRect, imageRect);
		}

		internal ListBoxItemObjectInfoArgs CreateItemInfoArgs(GraphicsCache cache, int index, Rectangle bounds, DrawItemState state)
		{
			ListBoxItemInfo item = CalcItemInfo(index, bounds);
			ListBoxItemObjectInfoArgs args = new ListBoxItemObjectInfoArgs(this, cache, item, state);
			args.Appearance.Assign(OwnerControl.Appearance);
			if (!OwnerControl.Appearance.Options.UseFont)
				args.Appearance.Font = OwnerControl.Font;
			if (!OwnerControl.Appearance.Options.UseForeColor)
				args.Appearance.ForeColor = OwnerControl.ForeColor;
			return args;
		}
	}

	public class ImageListBoxViewInfo : BaseListBoxViewInfo
	{
		public ImageListBoxViewInfo(BaseImageListBoxControl owner)
			: base(owner)
		{
		}

		protected override int ImageWidth(int index)
		{
			ImageList images = ((BaseImageListBoxControl)OwnerControl).ImageList;
			return images == null ? 0 : images.ImageSize.Width;
		}
	}

	public class ListBoxScrollInfo
	{
		/// <summary>
		/// Both events fire only through RaiseHScroll and RaiseVScroll, which always pass
		/// ThumbPosition with a new value of 0 whatever the real scroll position; DevExpress list
		/// box scroll events report the actual scroll type and value.
		/// </summary>
		public event ScrollEventHandler HScroll_Scroll;
		public event ScrollEventHandler VScroll_Scroll;

		internal void RaiseHScroll(object sender)
		{
			if (HScroll_Scroll != null)
				HScroll_Scroll(sender, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
		}

		internal void RaiseVScroll(object sender)
		{
			if (VScroll_Scroll != null)
				VScroll_Scroll(sender, new ScrollEventArgs(ScrollEventType.ThumbPosition, 0));
		}
	}
}

namespace DevExpress.XtraEditors.Drawing
{
	using DevExpress.XtraEditors.ViewInfo;

	public class ListBoxItemObjectInfoArgs : StyleObjectInfoArgs
	{
		private readonly BaseListBoxViewInfo viewInfo;
		private readonly ListBoxItemInfo itemInfo;

		public ListBoxItemObjectInfoArgs(BaseListBoxViewInfo viewInfo, GraphicsCache cache, ListBoxItemInfo itemInfo, DrawItemState itemState)
			: base(new AppearanceObject())
		{
			this.viewInfo = viewInfo;
			this.itemInfo = itemInfo;
			Cache = cache;
			Bounds = itemInfo.Bounds;
			ItemState = itemState;
		}

		public BaseListBoxViewInfo ViewInfo
		{
			get { return viewInfo; }
		}

		public DrawItemState ItemState { get; private set; }

		public int Index
		{
			get { return itemInfo.Index; }
		}

		public object Item
		{
			get { return itemInfo.Item; }
		}

		public Rectangle TextRect
		{
			get { return itemInfo.TextRect; }
		}

		public Rectangle ImageRect
		{
			get { return itemInfo.ImageRect; }
		}
	}

	public class BaseListBoxItemPainter : ObjectPainter
	{
	}

	public class ListBoxItemPainter : BaseListBoxItemPainter
	{
		/// <summary>
		/// Paints the item with fixed system colors (Highlight, ControlLight, HighlightText) and
		/// the owner's BackColor, with no skin or look-and-feel; DevExpress draws list items
		/// through the active skin.
		/// </summary>
		public override void DrawObject(ObjectInfoArgs e)
		{
			ListBoxItemObjectInfoArgs args = (ListBoxItemObjectInfoArgs)e;
			Color back = args.ViewInfo.OwnerControl.BackColor;
			using (Brush brush = new SolidBrush(back))
				args.Cache.Graphics.FillRectangle(brush, args.Bounds);
			DrawItemBar(args);
			DrawItemImage(args);
			DrawItemText(args);
		}

		protected virtual void DrawItemBar(ListBoxItemObjectInfoArgs e)
		{
			if ((e.ItemState & DrawItemState.Selected) == 0)
				return;
			bool focused = e.ViewInfo.OwnerControl.Focused;
			e.Cache.Graphics.FillRectangle(focused ? SystemBrushes.Highlight : SystemBrushes.ControlLight, e.Bounds);
			if ((e.ItemState & DrawItemState.Focus) != 0 && (e.ItemState & DrawItemState.NoFocusRect) == 0)
				ControlPaint.DrawFocusRectangle(e.Cache.Graphics, e.Bounds);
		}

		protected virtual void DrawItemImage(ListBoxItemObjectInfoArgs e)
		{
			Image image = e.ViewInfo.OwnerControl.GetItemImage(e.Index);
			if (image != null)
				e.Cache.Graphics.DrawImage(image, e.ImageRect.X, e.ImageRect.Y + (e.ImageRect.Height - image.Height) / 2, image.Width, image.Height);
		}

		protected virtual void DrawItemText(ListBoxItemObjectInfoArgs e)
		{
			bool selected = (e.ItemState & DrawItemState.Selected) != 0 && e.ViewInfo.OwnerControl.Focused;
			Color color = selected ? SystemColors.HighlightText : e.Appearance.ForeColor;
			string text = e.Item == null ? string.Empty : e.Item.ToString();
			TextRenderer.DrawText(e.Cache.Graphics, text, e.Appearance.Font, e.TextRect, color, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}
	}
}
