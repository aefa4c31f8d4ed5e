using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Devart.Shell.Controls
{
	#region CategoryListEventArgs
	internal sealed class CategoryListEventArgs : EventArgs
	{
		private object selectedItem;

		public CategoryListEventArgs(object selectedItem)
		{
			this.selectedItem = selectedItem;
		}

		/// <summary>
		/// The selected template (a FileItemInfo), or null when none is selected.
		/// </summary>
		public object SelectedItem
		{
			get { return selectedItem; }
		}
	}
	#endregion

	#region CategoryListView
	/// <summary>
	/// A list of item templates grouped by category: the categories on the left (when
	/// ShowCategories), the templates of the chosen category on the right, and the chosen
	/// template's description below (when ShowDescription). Double-clicking a template raises
	/// DoubleClick.
	/// </summary>
	internal class CategoryListView : UserControl
	{
		private const string SplitterValue = "CategoriesWidth";
		private const string CategoryValue = "Category";
		private const string TemplateValue = "Template";

		private SplitContainer split;
		private Label lbCategories;
		private System.Windows.Forms.ListBox lbxCategories;
		private Label lbTemplates;
		private ListView lvTemplates;
		private Label lbDescription;
		private bool showCategories;
		private bool showDescription = true;
		private int savedWidth = -1;

		public event EventHandler<CategoryListEventArgs> SelectedIndexChanged;

		public CategoryListView()
		{
			split = new SplitContainer();
			lbCategories = new Label();
			lbxCategories = new System.Windows.Forms.ListBox();
			lbTemplates = new Label();
			lvTemplates = new ListView();
			lbDescription = new Label();

			lbCategories.Dock = DockStyle.Top;
			lbCategories.Height = 18;
			lbCategories.Text = "&Categories:";
			lbxCategories.Dock = DockStyle.Fill;
			lbxCategories.IntegralHeight = false;
			lbxCategories.TabIndex = 1;
			lbxCategories.SelectedIndexChanged += new EventHandler(lbxCategories_SelectedIndexChanged);
			split.Panel1.Controls.Add(lbxCategories);
			split.Panel1.Controls.Add(lbCategories);

			lbTemplates.Dock = DockStyle.Top;
			lbTemplates.Height = 18;
			lbTemplates.Text = "&Templates:";
			lvTemplates.Dock = DockStyle.Fill;
			lvTemplates.View = View.List;
			lvTemplates.MultiSelect = false;
			lvTemplates.HideSelection = false;
			lvTemplates.TabIndex = 1;
			IImageRepository images = ServiceManager.IsServiceRegistered(typeof(IImageRepository)) ? ServiceManager.Images : null;
			if (images != null)
				lvTemplates.SmallImageList = images.ImageList;
			lvTemplates.SelectedIndexChanged += new EventHandler(lvTemplates_SelectedIndexChanged);
			lvTemplates.MouseDoubleClick += new MouseEventHandler(lvTemplates_MouseDoubleClick);
			split.Panel2.Controls.Add(lvTemplates);
			split.Panel2.Controls.Add(lbTemplates);

			split.Dock = DockStyle.Fill;
			split.Panel1Collapsed = true;
			split.TabIndex = 0;

			lbDescription.Dock = DockStyle.Bottom;
			lbDescription.Height = 20;
			lbDescription.AutoEllipsis = true;
			lbDescription.TextAlign = ContentAlignment.MiddleLeft;

			Controls.Add(split);
			Controls.Add(lbDescription);
		}

		#region Properties
		/// <summary>
		/// Shows the category list; without it the templates of ShowGroups are listed.
		/// </summary>
		public bool ShowCategories
		{
			get { return showCategories; }
			set
			{
				showCategories = value;
				split.Panel1Collapsed = !value;
			}
		}

		public bool ShowDescription
		{
			get { return showDescription; }
			set
			{
				showDescription = value;
				lbDescription.Visible = value;
			}
		}

		public string CategoryHeader
		{
			get { return lbCategories.Text; }
			set { lbCategories.Text = value; }
		}

		public string TemplateHeader
		{
			get { return lbTemplates.Text; }
			set { lbTemplates.Text = value; }
		}

		/// <summary>
		/// The selected template, or null.
		/// </summary>
		public FileItemInfo SelectedItem
		{
			get { return lvTemplates.SelectedItems.Count > 0 ? (FileItemInfo)lvTemplates.SelectedItems[0].Tag : null; }
		}
		#endregion

		#region Categories and templates
		private sealed class Category
		{
			public readonly string Name;
			public readonly GroupInfo Group;

			public Category(string name, GroupInfo group)
			{
				Name = name;
				Group = group;
			}

			/// <summary>
			/// A category without a group lists the templates of all groups.
			/// </summary>
			public IEnumerable<GroupInfo> Groups
			{
				get { return Group != null ? new GroupInfo[] { Group } : (IEnumerable<GroupInfo>)NewItemInfoCollector.Groups; }
			}

			public override string ToString()
			{
				return string.IsNullOrEmpty(Name) && Group == null ? "(All)" : Name;
			}
		}

		/// <summary>
		/// Adds a category; a null group lists the templates of all groups. The first category
		/// added is selected.
		/// </summary>
		public void AddCategory(string name, GroupInfo group)
		{
			lbxCategories.Items.Add(new Category(name, group));
			if (lbxCategories.SelectedIndex < 0)
				lbxCategories.SelectedIndex = 0;
		}

		/// <summary>
		/// Lists the templates of the groups, in order.
		/// </summary>
		public void ShowGroups(List<GroupInfo> groups)
		{
			FillTemplates(groups);
		}

		private void FillTemplates(IEnumerable<GroupInfo> groups)
		{
			lvTemplates.BeginUpdate();
			try
			{
				lvTemplates.Items.Clear();
				IImageRepository images = lvTemplates.SmallImageList != null ? ServiceManager.Images : null;
				foreach (GroupInfo group in groups)
					foreach (FileItemInfo item in group.Items)
					{
						ListViewItem listItem = new ListViewItem(item.DisplayName);
						listItem.Tag = item;
						listItem.ImageIndex = images != null ? images.GetImageIndex(item.ImageId) : -1;
						lvTemplates.Items.Add(listItem);
					}
				if (lvTemplates.Items.Count > 0)
					lvTemplates.Items[0].Selected = true;
			}
			finally
			{
				lvTemplates.EndUpdate();
			}
			OnSelectionChanged();
		}

		private void SelectTemplate(string displayName)
		{
			foreach (ListViewItem listItem in lvTemplates.Items)
				if (listItem.Text == displayName)
				{
					listItem.Selected = true;
					listItem.EnsureVisible();
					break;
				}
		}

		private void OnSelectionChanged()
		{
			FileItemInfo item = SelectedItem;
			lbDescription.Text = item != null ? item.Description : string.Empty;
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, new CategoryListEventArgs(item));
		}
		#endregion

		#region Registry
		/// <summary>
		/// Restores the width of the category list and, when saved, the selected category and
		/// template.
		/// </summary>
		public void LoadRegistryInfo(RegistryKey key)
		{
			object width = key.GetValue(SplitterValue);
			savedWidth = width is int ? (int)width : -1;
			string category = key.GetValue(CategoryValue) as string;
			if (category != null)
				for (int i = 0; i < lbxCategories.Items.Count; i++)
					if (lbxCategories.Items[i].ToString() == category)
					{
						lbxCategories.SelectedIndex = i;
						break;
					}
			string template = key.GetValue(TemplateValue) as string;
			if (template != null)
				SelectTemplate(template);
		}

		/// <summary>
		/// The saved width is applied once the dialog has its final (scaled) size: applied before,
		/// it would grow with the dialog's scaling.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (savedWidth >= split.Panel1MinSize && savedWidth <= split.Width - split.Panel2MinSize - split.SplitterWidth)
				split.SplitterDistance = savedWidth;
		}

		/// <summary>
		/// Saves the width of the category list; with saveSelection also the selected category
		/// and template, otherwise any saved selection is removed.
		/// </summary>
		public void SaveRegistryInfo(RegistryKey key, bool saveSelection)
		{
			key.SetValue(SplitterValue, split.SplitterDistance, RegistryValueKind.DWord);
			FileItemInfo item = SelectedItem;
			if (saveSelection && lbxCategories.SelectedItem != null && item != null)
			{
				key.SetValue(CategoryValue, lbxCategories.SelectedItem.ToString());
				key.SetValue(TemplateValue, item.DisplayName);
			}
			else
			{
				key.DeleteValue(CategoryValue, false);
				key.DeleteValue(TemplateValue, false);
			}
		}
		#endregion

		#region Event handlers
		private void lbxCategories_SelectedIndexChanged(object sender, EventArgs e)
		{
			Category category = lbxCategories.SelectedItem as Category;
			FillTemplates(category != null ? category.Groups : new GroupInfo[0]);
		}

		private void lvTemplates_SelectedIndexChanged(object sender, EventArgs e)
		{
			OnSelectionChanged();
		}

		private void lvTemplates_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (lvTemplates.GetItemAt(e.X, e.Y) != null)
				OnDoubleClick(EventArgs.Empty);
		}
		#endregion
	}
	#endregion
}
