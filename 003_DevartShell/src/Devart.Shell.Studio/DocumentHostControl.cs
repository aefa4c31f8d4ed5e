using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Devart.Shell.Utils;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// The content of a document's tab page: the controls of the document's open views, one shown
	/// at a time, with a strip of view buttons at the bottom when more than one view is open.
	/// </summary>
	internal sealed class DocumentHostControl : UserControl
	{
		private readonly IDocument document;
		private readonly List<IDocumentView> views = new List<IDocumentView>();
		private readonly Panel viewPanel;
		private readonly ToolStrip viewStrip;
		private IDocumentView activeView;
		private bool isLoading;

		public DocumentHostControl(IDocument document)
		{
			this.document = document;
			Dock = DockStyle.Fill;
			Font = WinUtils.FontTahoma;

			viewPanel = new Panel();
			viewPanel.Dock = DockStyle.Fill;
			viewStrip = new ToolStrip();
			viewStrip.Dock = DockStyle.Bottom;
			viewStrip.GripStyle = ToolStripGripStyle.Hidden;
			viewStrip.Visible = false;
			viewStrip.TabStop = false;
			Controls.Add(viewPanel);
			Controls.Add(viewStrip);
		}

		#region Properties
		/// <summary>
		/// Set while the window opens the document's first views; view changes are not reported
		/// then.
		/// </summary>
		public bool IsLoading
		{
			get { return isLoading; }
			set { isLoading = value; }
		}

		public bool DrawBorders
		{
			get { return viewPanel.BorderStyle != BorderStyle.None; }
			set { viewPanel.BorderStyle = value ? BorderStyle.FixedSingle : BorderStyle.None; }
		}

		/// <summary>
		/// Setting a view that is not open yet opens it. The other views' controls are hidden.
		/// </summary>
		public IDocumentView ActiveView
		{
			get { return activeView; }
			set
			{
				if (value == activeView)
					return;
				if (value != null && !views.Contains(value))
					OpenView(value);
				IDocumentView oldView = activeView;
				activeView = value;
				foreach (IDocumentView view in views)
				{
					Control control = view.Control as Control;
					if (control != null)
						control.Visible = view == value;
				}
				UpdateStrip();
				if (!isLoading)
				{
					WindowService windows = ServiceManager.TryGetService<IWindowService>() as WindowService;
					if (windows != null && document.Window != null)
						windows.OnWindowActiveViewChanged(document.Window, value, oldView);
				}
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds the view's control, hidden until the view is made active; the first view opened
		/// becomes active.
		/// </summary>
		public void OpenView(IDocumentView view)
		{
			if (view == null || views.Contains(view))
				return;
			views.Add(view);
			Control control = view.Control as Control;
			if (control != null)
			{
				control.Dock = DockStyle.Fill;
				control.Visible = false;
				viewPanel.Controls.Add(control);
			}
			if (activeView == null)
				ActiveView = view;
			else
				UpdateStrip();
		}

		/// <summary>
		/// Removes the view's control; when the view was active, the first view left takes its
		/// place.
		/// </summary>
		public void CloseView(IDocumentView view)
		{
			if (!views.Contains(view))
				return;
			views.Remove(view);
			Control control = view.Control as Control;
			if (control != null && control.Parent == viewPanel)
				viewPanel.Controls.Remove(control);
			if (activeView == view)
			{
				activeView = null;
				ActiveView = views.Count > 0 ? views[0] : null;
			}
			else
				UpdateStrip();
		}

		/// <summary>
		/// Exchanges the places of two open views in the view strip.
		/// </summary>
		public void SwapViews(IDocumentView view1, IDocumentView view2)
		{
			int index1 = views.IndexOf(view1);
			int index2 = views.IndexOf(view2);
			if (index1 < 0 || index2 < 0)
				return;
			views[index1] = view2;
			views[index2] = view1;
			UpdateStrip();
		}

		private void UpdateStrip()
		{
			for (int i = viewStrip.Items.Count - 1; i >= 0; i--)
				viewStrip.Items[i].Dispose();
			foreach (IDocumentView view in views)
			{
				ToolStripButton button = new ToolStripButton(view.Name);
				button.Checked = view == activeView;
				button.Tag = view;
				button.Click += new EventHandler(ViewButton_Click);
				viewStrip.Items.Add(button);
			}
			viewStrip.Visible = views.Count > 1;
		}

		/// <summary>
		/// Switches through the document window, so the document can open the view first.
		/// </summary>
		private void ViewButton_Click(object sender, EventArgs e)
		{
			IDocumentView view = (IDocumentView)((ToolStripItem)sender).Tag;
			if (document.Window != null)
				document.Window.ActiveView = view;
			else
				ActiveView = view;
		}
		#endregion
	}
}
