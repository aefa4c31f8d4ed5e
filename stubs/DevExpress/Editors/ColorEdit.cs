// Stand-in for DevExpress.XtraEditors.ColorEdit (outside library not available): a read-only text box naming the colour, whose drop button opens a ColorDialog; the colour is the edit value.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItemColorEdit : RepositoryItemPopupBase
	{
		public override string GetDisplayText(object editValue)
		{
			if (editValue is Color)
			{
				Color color = (Color)editValue;
				if (color.IsEmpty)
					return string.Empty;
				return color.IsNamedColor ? color.Name : string.Format("{0}, {1}, {2}", color.R, color.G, color.B);
			}
			return base.GetDisplayText(editValue);
		}

		protected override BaseEdit CreateEditorCore()
		{
			return new ColorEdit();
		}
	}
}

namespace DevExpress.XtraEditors
{
	public class ColorEdit : PopupBaseEdit
	{
		public event EventHandler ColorChanged;

		public ColorEdit()
		{
			InitEditValue(Color.Empty);
		}

		public new RepositoryItemColorEdit Properties
		{
			get { return (RepositoryItemColorEdit)base.Properties; }
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemColorEdit();
		}

		protected override bool IsTextEditable
		{
			get { return false; }
		}

		public Color Color
		{
			get { return EditValue is Color ? (Color)EditValue : Color.Empty; }
			set { EditValue = value; }
		}

		/// <summary>
		/// Opens a modal Windows ColorDialog here, unlike the DevExpress ColorEdit, which drops
		/// down a popup with Custom, Web and System colour tabs; CloseUp handlers still see the
		/// result and may reject it.
		/// </summary>
		public override void ShowPopup()
		{
			if (Properties.ReadOnly || !QueryPopup())
				return;
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.Color = Color;
				dialog.FullOpen = true;
				bool accept = dialog.ShowDialog(FindForm()) == DialogResult.OK;
				CloseUpEventArgs e = new CloseUpEventArgs(accept ? dialog.Color : Color, accept, accept ? PopupCloseMode.Normal : PopupCloseMode.Cancel);
				Properties.RaiseCloseUp(e);
				if (e.AcceptValue)
					SetEditValue(e.Value);
			}
		}

		protected override void OnEditValueChanged()
		{
			base.OnEditValueChanged();
			if (ColorChanged != null)
				ColorChanged(this, EventArgs.Empty);
		}

		protected override void UpdateInnerControl()
		{
			base.UpdateInnerControl();
			if (TextBox != null)
				TextBox.BackColor = Color.IsEmpty ? SystemColors.Window : Color;
		}
	}
}
