// Stand-in for DevExpress.XtraBars.BarEditItem, the static item's border and the manager's repository (outside library not
// available): the edit value is kept for real and shown by the editor the repository item creates, hosted in the strip; in the
// status bar a fill-width edit item is a spring status label that shows the value's text.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	public class BarEditItem : BarItem
	{
		private RepositoryItem edit;
		private object editValue;
		private int editHeight = -1;
		private bool autoFillWidth;
		private BorderStyles border = BorderStyles.Default;

		public event EventHandler EditValueChanged;

		public BarEditItem()
		{
		}

		public BarEditItem(BarManager manager, RepositoryItem edit)
		{
			this.edit = edit;
			Manager = manager;
		}

		/// <summary>The repository item that describes (and creates) the editor.</summary>
		public RepositoryItem Edit
		{
			get { return edit; }
			set
			{
				edit = value;
				foreach (BarItemLink link in Links)
					if (link.Collection != null && link.Collection.Owner != null)
						link.Collection.Owner.OnLinksChanged();
			}
		}

		public object EditValue
		{
			get { return editValue; }
			set
			{
				if (object.Equals(editValue, value))
					return;
				editValue = value;
				UpdateLinks();
				EventHandler handler = EditValueChanged;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
		}

		public int EditHeight
		{
			get { return editHeight; }
			set { editHeight = value; UpdateLinks(); }
		}

		public bool AutoFillWidth
		{
			get { return autoFillWidth; }
			set { autoFillWidth = value; UpdateLinks(); }
		}

		public BorderStyles Border
		{
			get { return border; }
			set { border = value; UpdateLinks(); }
		}

		internal override ToolStripItem CreateToolItem(BarItemLink link, LinkHostKind kind)
		{
			if (edit == null || (kind == LinkHostKind.StatusBar && autoFillWidth))
				return new ToolStripStatusLabel();
			RepositoryItem source = edit;
			BaseEdit editor = source.CreateEditor();
			editor.EditValue = editValue;
			editor.EditValueChanged += delegate { EditValue = editor.EditValue; };
			// The editor works on a copy of the repository item: it is brought up to date on changes and on entering it.
			EventHandler sync = delegate { editor.Properties.Assign(source); };
			source.PropertiesChanged += sync;
			editor.Enter += sync;
			ToolStripControlHost host = new ToolStripControlHost(editor);
			host.AutoSize = false;
			host.Disposed += delegate { source.PropertiesChanged -= sync; };
			return host;
		}

		internal override void UpdateToolItem(ToolStripItem ti, BarItemLink link)
		{
			base.UpdateToolItem(ti, link);
			ToolStripControlHost host = ti as ToolStripControlHost;
			if (host != null)
			{
				BaseEdit editor = (BaseEdit)host.Control;
				if (!object.Equals(editor.EditValue, editValue))
					editor.EditValue = editValue;
				int w = link.UserWidth > 0 ? link.UserWidth : Width > 0 ? Width : 100;
				host.Size = new System.Drawing.Size(w, editHeight > 0 ? editHeight : editor.GetPreferredSize(System.Drawing.Size.Empty).Height);
				return;
			}
			ToolStripStatusLabel label = (ToolStripStatusLabel)ti;
			label.Text = edit == null ? Convert.ToString(editValue) : edit.GetDisplayText(editValue);
			label.DisplayStyle = ToolStripItemDisplayStyle.Text;
			label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			label.Spring = autoFillWidth;
			// The label only shows the value; a disabled edit item is read-only, not greyed.
			label.Enabled = true;
			label.BorderSides = BarStaticItem.ToBorderSides(border);
			if (edit != null)
			{
				label.ForeColor = edit.Appearance.ForeColor;
				label.BackColor = edit.Appearance.BackColor;
			}
		}
	}

	public partial class BarStaticItem
	{
		private BorderStyles border = BorderStyles.Default;

		public BorderStyles Border
		{
			get { return border; }
			set { border = value; UpdateLinks(); }
		}

		private ToolStripStatusLabelBorderSides BorderSides
		{
			get { return ToBorderSides(border); }
		}

		internal static ToolStripStatusLabelBorderSides ToBorderSides(BorderStyles style)
		{
			return style == BorderStyles.NoBorder || style == BorderStyles.Default ? ToolStripStatusLabelBorderSides.None : ToolStripStatusLabelBorderSides.All;
		}
	}

	public partial class BarManager
	{
		private readonly RepositoryItemCollection repositoryItems = new RepositoryItemCollection();

		/// <summary>The repository items of the manager's edit items.</summary>
		public RepositoryItemCollection RepositoryItems
		{
			get { return repositoryItems; }
		}

		/// <summary>The editor of a bar edit item that has the focus, or null.</summary>
		public BaseEdit ActiveEditor
		{
			get
			{
				foreach (BarItem item in Items)
				{
					if (!(item is BarEditItem))
						continue;
					foreach (BarItemLink link in item.Links)
					{
						ToolStripControlHost host = link.ToolItem as ToolStripControlHost;
						if (host != null && host.Control.ContainsFocus)
							return host.Control as BaseEdit;
					}
				}
				return null;
			}
		}
	}
}
