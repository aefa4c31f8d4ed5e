// Stand-in for DevExpress.XtraGrid.Filter.FilterCustomDialog and DevExpress.XtraGrid.FilterEditor.FilterBuilder
// (outside library not available): plain dialogs that build a column filter (operator and value) and edit the view's
// filter criteria text, checked by the criteria parser.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Filter
{
	/// <summary>
	/// Unlike the DevExpress Custom AutoFilter dialog, which offers two conditions joined by And or
	/// Or, this stub builds a single condition from seven operators.
	/// </summary>
	public class FilterCustomDialog : XtraForm
	{
		static readonly string[] operatorTexts = { "equals", "does not equal", "is greater than", "is less than", "is greater than or equal to", "is less than or equal to", "is like" };
		static readonly BinaryOperatorType[] operators = { BinaryOperatorType.Equal, BinaryOperatorType.NotEqual, BinaryOperatorType.Greater, BinaryOperatorType.Less,
			BinaryOperatorType.GreaterOrEqual, BinaryOperatorType.LessOrEqual, BinaryOperatorType.Like };
		readonly ComboBox cbOperator = new ComboBox();
		readonly TextBox tbValue = new TextBox();

		public FilterCustomDialog(GridColumn column)
		{
			Column = column;
			Text = GridLocalizer.Active.GetLocalizedString(GridStringId.CustomFilterDialogCaption);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(380, 110);
			Label label = new Label { Text = column.Caption, Location = new Point(10, 12), AutoSize = true };
			cbOperator.DropDownStyle = ComboBoxStyle.DropDownList;
			cbOperator.Items.AddRange(operatorTexts);
			cbOperator.SelectedIndex = 0;
			cbOperator.SetBounds(10, 36, 170, 21);
			tbValue.SetBounds(190, 36, 180, 21);
			Button ok = new Button { Text = GridLocalizer.Active.GetLocalizedString(GridStringId.CustomFilterDialogOkButton), DialogResult = DialogResult.OK };
			ok.SetBounds(214, 74, 75, 25);
			Button cancel = new Button { Text = GridLocalizer.Active.GetLocalizedString(GridStringId.CustomFilterDialogCancelButton), DialogResult = DialogResult.Cancel };
			cancel.SetBounds(295, 74, 75, 25);
			Controls.AddRange(new Control[] { label, cbOperator, tbValue, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			BinaryOperator current = column.FilterInfo.FilterCriteria as BinaryOperator;
			if (current != null && current.RightOperand is OperandValue)
			{
				cbOperator.SelectedIndex = Array.IndexOf(operators, current.OperatorType);
				tbValue.Text = Convert.ToString(((OperandValue)current.RightOperand).Value);
			}
		}

		public GridColumn Column { get; private set; }

		/// <summary>The filter built from the chosen operator and value; empty when no value is given.</summary>
		public ColumnFilterInfo FilterInfo
		{
			get
			{
				if (tbValue.Text.Length == 0) return ColumnFilterInfo.Empty;
				BinaryOperator op = new BinaryOperator(Column.FieldName, ConvertValue(tbValue.Text), operators[Math.Max(0, cbOperator.SelectedIndex)]);
				return new ColumnFilterInfo(ColumnFilterType.Custom, null, op, op.ToString());
			}
		}

		object ConvertValue(string text)
		{
			Type type = Nullable.GetUnderlyingType(Column.ColumnType) ?? Column.ColumnType;
			if (type == typeof(object) || type == typeof(string) || cbOperator.SelectedIndex == operators.Length - 1) return text;
			try { return Convert.ChangeType(text, type); }
			catch (Exception) { return text; }
		}
	}
}

namespace DevExpress.XtraGrid.FilterEditor
{
	public class FilterBuilder : XtraForm
	{
		protected SimpleButton sbOK;
		protected SimpleButton sbCancel;
		protected SimpleButton sbApply;
		readonly TextBox tbFilter = new TextBox();
		readonly ListBox lbColumns = new ListBox();

		/// <summary>
		/// The menu manager and look-and-feel arguments are ignored, and the criteria are edited as
		/// plain text. The DevExpress filter editor builds them in a visual tree of conditions
		/// instead.
		/// </summary>
		public FilterBuilder(FilterColumnCollection columns, IDXMenuManager manager, UserLookAndFeel lookAndFeel, ColumnView view, FilterColumn fColumn)
		{
			Columns = columns;
			View = view;
			Text = GridLocalizer.Active.GetLocalizedString(GridStringId.FilterBuilderCaption);
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(480, 260);
			lbColumns.SetBounds(8, 8, 150, 206);
			lbColumns.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			if (columns != null)
				foreach (FilterColumn c in columns)
					lbColumns.Items.Add(c.FieldName);
			lbColumns.DoubleClick += delegate
			{
				if (lbColumns.SelectedItem != null)
					tbFilter.SelectedText = "[" + lbColumns.SelectedItem + "] ";
			};
			tbFilter.Multiline = true;
			tbFilter.ScrollBars = ScrollBars.Vertical;
			tbFilter.SetBounds(166, 8, 306, 206);
			tbFilter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			sbOK = new SimpleButton { Text = "OK" };
			sbOK.SetBounds(236, 224, 75, 25);
			sbOK.Click += delegate { if (ValidateFilter(true)) { DialogResult = DialogResult.OK; Close(); } };
			sbCancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
			sbCancel.SetBounds(316, 224, 75, 25);
			sbApply = new SimpleButton { Text = "Apply" };
			sbApply.SetBounds(396, 224, 75, 25);
			sbApply.Click += delegate { if (ValidateFilter(true) && View != null) View.ActiveFilterString = FilterString; };
			foreach (Control c in new Control[] { sbOK, sbCancel, sbApply })
				c.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { lbColumns, tbFilter, sbOK, sbCancel, sbApply });
			CancelButton = sbCancel;
			if (fColumn != null)
				lbColumns.SelectedItem = fColumn.FieldName;
			if (view != null)
				FilterString = view.ActiveFilterString;
		}

		public FilterColumnCollection Columns { get; private set; }
		public ColumnView View { get; private set; }

		public string FilterString
		{
			get { return tbFilter.Text.Trim(); }
			set { tbFilter.Text = value ?? string.Empty; }
		}

		public CriteriaOperator FilterCriteria
		{
			get { return CriteriaOperator.Parse(FilterString); }
			set { FilterString = CriteriaOperator.ToString(value); }
		}

		bool ValidateFilter(bool showError)
		{
			try
			{
				CriteriaOperator.Parse(FilterString);
				return true;
			}
			catch (CriteriaParserException ex)
			{
				if (showError) MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
		}
	}
}
