// Stand-in for DevExpress.XtraEditors.PopupContainerEdit and PopupContainerControl (outside library not available): a text box with a drop button that shows the container control in a popup form; OK takes the value the owner hands back, Cancel keeps the old one.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public class PopupContainerEdit : PopupBaseEdit
	{
		public new RepositoryItemPopupContainerEdit Properties
		{
			get { return (RepositoryItemPopupContainerEdit)base.Properties; }
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemPopupContainerEdit();
		}

		public event QueryResultValueEventHandler QueryResultValue
		{
			add { Properties.QueryResultValue += value; }
			remove { Properties.QueryResultValue -= value; }
		}

		public event QueryDisplayTextEventHandler QueryDisplayText
		{
			add { Properties.QueryDisplayText += value; }
			remove { Properties.QueryDisplayText -= value; }
		}

		protected override PopupBaseForm CreatePopupForm()
		{
			if (Properties.PopupControl == null)
				return null;
			return new PopupContainerForm(this);
		}

		protected override object GetPopupResultValue()
		{
			QueryResultValueEventArgs e = new QueryResultValueEventArgs(EditValue);
			Properties.RaiseQueryResultValue(e);
			return e.Value;
		}
	}

	public class PopupContainerControl : PanelControl
	{
		public PopupContainerControl()
		{
			Visible = false;
		}

		public PopupContainerEdit OwnerEdit { get; internal set; }
	}
}
