// Part of the DevExpress.XtraGrid stand-in (outside library not available): the column chooser of a grid view, a
// checked list of its columns whose checks become the columns' visibility.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;

namespace DevExpress.XtraGrid.Views.Grid
{
	internal class ColumnCustomizationForm : Form
	{
		readonly GridView view;
		readonly CheckedListBox list = new CheckedListBox();

		/// <summary>
		/// This stub is a checked list of columns that is applied on OK. DevExpress's column
		/// chooser instead lists the hidden columns so they can be dragged onto the view.
		/// </summary>
		public ColumnCustomizationForm(GridView view)
		{
			this.view = view;
			Text = GridLocalizer.Active.GetLocalizedString(GridStringId.CustomizationCaption);
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(240, 300);
			list.CheckOnClick = true;
			list.IntegralHeight = false;
			list.SetBounds(8, 8, 224, 250);
			list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			foreach (GridColumn c in view.Columns)
				if (c.OptionsColumn.ShowInCustomizationForm)
					list.Items.Add(c, c.Visible);
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			ok.SetBounds(76, 266, 75, 25);
			ok.Click += delegate { Apply(); };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			cancel.SetBounds(157, 266, 75, 25);
			Controls.AddRange(new Control[] { list, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		void Apply()
		{
			view.BeginUpdate();
			try
			{
				for (int i = 0; i < list.Items.Count; i++)
					((GridColumn)list.Items[i]).Visible = list.GetItemChecked(i);
			}
			finally
			{
				view.EndUpdate();
			}
		}
	}
}
