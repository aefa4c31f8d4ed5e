// Stand-in for DevExpress.XtraEditors.ViewInfo.BaseEditViewInfo (outside library not available): an editor's value, display text and appearance for drawing a cell without an editor control.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.ViewInfo
{
	public class BaseEditViewInfo
	{
		private readonly RepositoryItem item;
		private readonly AppearanceObject paintAppearance = new AppearanceObject();
		private object editValue;
		private string displayText;

		public BaseEditViewInfo(RepositoryItem item)
		{
			this.item = item;
			paintAppearance.Assign(item.Appearance);
		}

		public RepositoryItem Item
		{
			get { return item; }
		}

		public AppearanceObject PaintAppearance
		{
			get { return paintAppearance; }
		}

		public Rectangle Bounds { get; set; }

		public virtual object EditValue
		{
			get { return editValue; }
			set
			{
				editValue = value;
				displayText = null;
			}
		}

		public string DisplayText
		{
			get { return displayText ?? (displayText = item.GetDisplayText(editValue)); }
		}

		public void SetDisplayText(string text)
		{
			displayText = text;
		}

		public virtual Size CalcBestFit(Graphics graphics)
		{
			Size size = TextRenderer.MeasureText(graphics, DisplayText, paintAppearance.Font);
			return new Size(size.Width + 4, size.Height + 4);
		}
	}

	public class CheckEditViewInfo : BaseEditViewInfo
	{
		public CheckEditViewInfo(RepositoryItemCheckEdit item)
			: base(item)
		{
		}

		public new RepositoryItemCheckEdit Item
		{
			get { return (RepositoryItemCheckEdit)base.Item; }
		}

		public CheckState CheckState
		{
			get { return Item.GetStateByValue(EditValue); }
		}

		public override Size CalcBestFit(Graphics graphics)
		{
			return new Size(19, 19);
		}
	}
}
