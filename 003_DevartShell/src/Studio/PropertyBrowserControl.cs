/*
 * Shows the objects selected through the property browser service in a property grid, plus a
 * drop-down of the components that share a container with the first selected object and an
 * optional panel with the selected property's name and description. The service's
 * SetSelectedObjects calls UpdateControls, which rebuilds componentList and the combo, then hands
 * the selection and site to the grid; showing the control also reruns it. Picking a combo entry
 * replaces the grid's selection with that one object. GetItemTexts turns each entry into a name
 * and a type text, which the owner-drawn combo and its sort both use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Devart.Shell.Controls;
using Devart.Shell.Utils;
using WinUtils = Devart.Shell.Utils.WinUtils;

namespace Devart.Shell.Studio
{
	internal class PropertyBrowserControl : ToolWindowControl
	{
		private IContainer components;
		private CustomPropertyGrid propertyGrid;
		private ComboBox cbComponents;
		private ToolTip toolTip;
		private SplitContainer splitter;
		private Label lPropertyName;
		private Label lPropertyDescription;
		private BarCheckItem btDescription;

		/// <summary>
		/// Maps each combo entry to the type text that the service's list filter returned, or to
		/// null; it stays null until UpdateControls first gets past its early return, and
		/// OnHandleCreated checks for that.
		/// </summary>
		private IDictionary<object, string/*type name*/> componentList;

		public PropertyBrowserControl()
		{
			this.InitializeComponent();
			InitializeStrings();
			this.lPropertyName.Font = WinUtils.FontTahomaBold;
			base.HelpKeyword = CommonHelpKeywords.Properties;
			MiscUtils.SetToolWindowControlLayout(this, splitter);
			// The handler is attached only when the style service is loaded; Dispose looks the
			// service up with TryGetService so that it also works when the service is absent.
			if (ServiceManager.IsServiceLoaded(typeof(IVisualStyleService)))
			{
				ServiceManager.VisualStyle.StyleChanged += new EventHandler(VisualStyleChanged);
				SetupVisualStyles();
			}
			// Starts inactive; cbName_DrawItem switches it on only when an entry's text is wider
			// than the combo.
			toolTip = new ToolTip();
			toolTip.Active = false;

			if (ServiceManager.PropertyBrowser.AllowShowDescription)
			{
				btDescription.ImageIndex = ServiceManager.Images.GetImageIndex(402);
				btDescription.Manager = propertyGrid.Toolbar.Manager;
				propertyGrid.Toolbar.LinksPersistInfo.Add(new LinkPersistInfo(btDescription, true));
				propertyGrid.Properties.SelectedGridItemChanged += new SelectedGridItemChangedEventHandler(Properties_SelectedGridItemChanged);

				lPropertyName.Location = new Point(4, 2);
				// The name label sits 4 px in from the left and 2 px from the top; the description
				// starts 2 px below it and fills the rest of Panel2 less an 8 px margin.
				lPropertyName.Size = new Size(splitter.Panel2.Width - 8, splitter.Panel2.Height - 8);

				lPropertyDescription.Left = 4;
				lPropertyDescription.Top = lPropertyName.Bottom + 2;
				lPropertyDescription.Height = splitter.Panel2.Height - lPropertyName.Height - 8;
			}
			else
				lPropertyName.Visible = lPropertyDescription.Visible = splitter.Panel2.Visible = false;

			// The panel starts collapsed in both branches; btDescription_Click expands it when the
			// button is checked.
			splitter.Panel2Collapsed = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IVisualStyleService visualStyle = ServiceManager.TryGetService<IVisualStyleService>();
				if (visualStyle != null)
				{
					visualStyle.StyleChanged -= new EventHandler(VisualStyleChanged);
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (this.componentList == null)
			{
				// With the non-forced update the service returns early if the selection is
				// unchanged; otherwise it reaches UpdateControls through the hosted control.
				ServiceManager.PropertyBrowser.UpdateSelectedObject(false);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.splitter.Invalidate();
			// Panel2 changes height when resized or toggled, so the description label is stretched
			// again below the name label.
			if (this.lPropertyDescription.Visible)
			{
				this.lPropertyDescription.Top = lPropertyName.Bottom + 2;
				this.lPropertyDescription.Height = this.splitter.Panel2.Height - this.lPropertyName.Height - 8;
			}

		}

		internal void UpdateControls()
		{
			// A hidden control skips the rebuild; PropertyBrowserControl_VisibleChanged runs it
			// again once the control is shown.
			if (this.IsDisposed || !this.Visible)
				return;

			ICollection selectedObjects = ServiceManager.PropertyBrowser.SelectedObjects;
			ISite site = null;
			// The grid is emptied before the combo is rebuilt. Setting the combo's SelectedItem
			// further down raises cbName_SelectedValueChanged, and the assignment after the loop
			// then replaces the grid's selection with the full array.
			propertyGrid.Properties.SelectedObjects = null;
			propertyGrid.Properties.Site = site;
			cbComponents.BeginUpdate();
			try
			{
				cbComponents.Items.Clear();
				// An empty selection keeps this small drop-down; a non-empty one gets 16 px per
				// visible item, e.g. 8 items give 128 px.
				cbComponents.DropDownHeight = 16; /*constant*/
				if (componentList == null)
					componentList = new Dictionary<object, string>();
				else
					componentList.Clear();

				object[] selectedArray = null;
				if (selectedObjects != null && selectedObjects.Count > 0)
				{
					selectedArray = new object[selectedObjects.Count];
					selectedObjects.CopyTo(selectedArray, 0);

					// Only the first selected object's site is used; the other selected objects'
					// containers are not listed.
					IComponent firstComponent = selectedArray[0] as IComponent;
					if (firstComponent != null)
						site = firstComponent.Site;

					if (site != null)
					{
						List<IComponent> list = new List<IComponent>();
						foreach (IComponent component in site.Container.Components)
						{
							string typeName;
							// OnComponentListFilter accepts every component and gives a null type
							// name when nothing handles SelectableListFilter; otherwise the
							// handler may hide the component or rename its type.
							if (((PropertyBrowserService)ServiceManager.PropertyBrowser).OnComponentListFilter(component, out typeName))
							{
								componentList.Add(component, typeName);
								list.Add(component);
							}
						}
						// Sorting is by display name only; all names carry the same leading space,
						// so the order is a case-insensitive comparison of the names.
						list.Sort((component1, component2) =>
						{
							string text1;
							string text2;
							string type;
							GetItemTexts(component1, out text1, out type, false);
							GetItemTexts(component2, out text2, out type, false);
							return string.Compare(text1, text2, StringComparison.OrdinalIgnoreCase);
						});
						cbComponents.Items.AddRange(list.ToArray());
					}
					// Without a site, or with an empty container, the combo lists the selected
					// objects themselves. If the filter rejects every component in a non-empty
					// container, the combo stays empty.
					if (site == null || site.Container.Components.Count == 0)
					{
						foreach (object item in selectedArray)
						{
							// Dictionary.Add throws ArgumentException when the same object appears
							// twice in the selection; the finally still ends the combo update.
							componentList.Add(item, null);
							cbComponents.Items.Add(item);
						}
					}
					// Only a single selection is preselected in the combo; a multi-selection
					// leaves it blank.
					if (selectedArray.Length == 1)
						cbComponents.SelectedItem = selectedArray[0];
					cbComponents.DropDownHeight = 16 * (cbComponents.MaxDropDownItems);
				}
				propertyGrid.Properties.SelectedObjects = selectedArray;
				propertyGrid.Properties.Site = site;
			}
			finally
			{
				cbComponents.EndUpdate();
			}
		}

		/// <summary>
		/// Checks the cases in order: type descriptors report their own component name, sited
		/// components with a name use the site name, and anything else uses its short type name.
		/// The type text is filled only when returnFullText is set, and the filter's name is
		/// preferred. Both texts get a leading space. For example, a sited Button named button1
		/// with no filter gives " button1" and " System.Windows.Forms.Button" if the site supplies
		/// an IDesignerHost.
		/// </summary>
		private void GetItemTexts(object item, out string itemText, out string typeText, bool returnFullText)
		{
			itemText = typeText = null;

			if (returnFullText)
				componentList.TryGetValue(item, out typeText);
			if (item is ICustomTypeDescriptor)
			{
				ICustomTypeDescriptor custom = (ICustomTypeDescriptor)item;
				itemText = " " + custom.GetComponentName();
				if (returnFullText)
				{
					if (string.IsNullOrEmpty(typeText))
						typeText = custom.GetClassName();
					typeText = " " + typeText;
				}
				return;
			}
			IComponent component = item as IComponent;
			ISite site = component == null ? null : component.Site;
			if (site != null && !string.IsNullOrEmpty(site.Name))
			{
				itemText = " " + site.Name;
				IServiceProvider provider = component.Site;
				IDesignerHost host = null;
				if (provider != null)
					host = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (returnFullText && host != null)
				{
					if (string.IsNullOrEmpty(typeText))
						typeText = item.GetType().FullName;
					typeText = " " + typeText;
				}
				return;
			}
			itemText = " " + item.GetType().Name;
		}

		private void InitializeComponent()
		{
			this.propertyGrid = new CustomPropertyGrid();
			this.cbComponents = new System.Windows.Forms.ComboBox();
			this.splitter = new System.Windows.Forms.SplitContainer();
			this.lPropertyName = new System.Windows.Forms.Label();
			this.lPropertyDescription = new System.Windows.Forms.Label();
			this.btDescription = new DevExpress.XtraBars.BarCheckItem();
			this.SuspendLayout();
			// 
			// btDescription
			// 
			this.btDescription.Id = -3;
			this.btDescription.Name = "btDescription";
			this.btDescription.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
			this.btDescription.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.Standard;
			this.btDescription.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btDescription_Click);
			this.btDescription.Hint = "Show Property Description";
			// 
			// propertyGrid
			// 
			this.propertyGrid.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.propertyGrid.Location = new System.Drawing.Point(-1, 24);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.TabIndex = 1;
			// 
			// cbComponents
			// 
			this.cbComponents.BackColor = System.Drawing.SystemColors.Window;
			this.cbComponents.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbComponents.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbComponents.Dock = System.Windows.Forms.DockStyle.Top;
			this.cbComponents.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbComponents.Name = "lbName";
			this.cbComponents.Size = new System.Drawing.Size(100, 21);
			this.cbComponents.TabIndex = 0;
			this.cbComponents.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cbName_DrawItem);
			this.cbComponents.SelectedValueChanged += new EventHandler(this.cbName_SelectedValueChanged);			
			// 
			// splitter
			// 
			this.splitter.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.splitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitter.Name = "splitter";
			this.splitter.SplitterWidth = 5;
			this.splitter.TabIndex = 0;
			this.splitter.TabStop = false;
			this.splitter.Panel2.Size = new System.Drawing.Size(100, 30);
			this.splitter.SplitterDistance = 70;			
			this.splitter.Panel1.Controls.Add(this.propertyGrid);
			this.splitter.Panel1.Controls.Add(this.cbComponents);
			this.splitter.Panel2.Controls.Add(this.lPropertyName);
			this.splitter.Panel2.Controls.Add(this.lPropertyDescription);
			this.splitter.Paint += new System.Windows.Forms.PaintEventHandler(this.splitter_Paint);
			//
			// lPropertyName
			//
			this.lPropertyName.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.lPropertyName.AutoSize = true;
			this.lPropertyName.Dock = System.Windows.Forms.DockStyle.None;
			this.lPropertyName.Name = "lPropertyName";
			this.lPropertyName.TabIndex = 1;
			// 
			// lPropertyDescription
			// 
			this.lPropertyDescription.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.lPropertyDescription.AutoEllipsis = true;
			this.lPropertyDescription.AutoSize = false;
			this.lPropertyDescription.Dock = System.Windows.Forms.DockStyle.None;
			this.lPropertyDescription.Name = "lPropertyDescirption";
			this.lPropertyDescription.TabIndex = 1;
			// 
			// PropertyBrowserControl
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.splitter);
			this.Name = "PropertyBrowserControl";
			this.VisibleChanged += new System.EventHandler(this.PropertyBrowserControl_VisibleChanged);
			this.ResumeLayout(false);
		}

		private void InitializeStrings()
		{
			btDescription.Hint = ShellRes.PropertyBrowserControl_btDescription_Hint;
		}
		
		private void cbName_DrawItem(object sender, DrawItemEventArgs e)
		{
			// An index of -1 is raised while the combo has no entry to draw.
			if (e.Index == -1)
				return;
			e.DrawBackground();
			Brush brush;
			if ((e.State & DrawItemState.Selected) != 0)
				brush = SystemBrushes.HighlightText;
			else
				brush = SystemBrushes.WindowText;
			object item = cbComponents.Items[e.Index];
			string itemText, type = null;
			this.GetItemTexts(item, out itemText, out type, true);
			Font font = WinUtils.FontTahomaBold;
			SizeF bold = e.Graphics.MeasureString(itemText, font);
			SizeF regular = SizeF.Empty;
			if (!string.IsNullOrEmpty(type))
			{
				regular = e.Graphics.MeasureString(type, font);
			}
			toolTip.SetToolTip(cbComponents, itemText + type);
			// Both texts are measured in the bold font plus 20 px of margin; for example, 90 + 60
			// + 20 = 170 is wider than a 150 px combo, so the tooltip turns on.
			toolTip.Active = (bold.Width + regular.Width + 20 > cbComponents.Width);
			e.Graphics.DrawString(itemText, font, brush, e.Bounds, StringFormat.GenericDefault);
			if (!string.IsNullOrEmpty(type))
			{
				font = WinUtils.FontTahoma;
				// The type text is drawn in the regular font, starting at the measured width of
				// the bold name on the same row.
				e.Graphics.DrawString(type, font, brush, e.Bounds.X + bold.Width, e.Bounds.Y, StringFormat.GenericDefault);
			}
		}

		private void cbName_SelectedValueChanged(object sender, EventArgs e)
		{
			ISite site = null;
			// The site is cleared before the new object is set, so the grid never pairs the new
			// object with the previous object's site.
			propertyGrid.Properties.Site = null;
			object item = cbComponents.SelectedItem;
			IComponent component = item as IComponent;
			if (component != null)
				site = component.Site;

			propertyGrid.Properties.SelectedObject = item;
			propertyGrid.Properties.Site = site;
		}

		private void PropertyBrowserControl_VisibleChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		private void btDescription_Click(object sender, ItemClickEventArgs e)
		{
			splitter.Panel2Collapsed = !btDescription.Checked;
			// Lays the labels out again for the new panel height.
			OnResize(e);
		}

		public void Properties_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e)
		{
			GridItem selection = e.NewSelection;
			lPropertyName.Text = selection != null ? selection.Label : string.Empty;
			// Category rows have no PropertyDescriptor, so they show an empty description.
			lPropertyDescription.Text = selection != null && selection.PropertyDescriptor != null ? selection.PropertyDescriptor.Description : string.Empty;
		}

		private void splitter_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawRectangle(SystemPens.ControlDark, splitter.Panel1.Left - 1, splitter.Panel1.Bottom, splitter.Panel1.Right + 2, splitter.SplitterWidth - 1);
		}

		#region Visual Styles

		private void VisualStyleChanged(object sender, EventArgs e)
		{
			SetupVisualStyles();
		}

		private void SetupVisualStyles()
		{
			VisualStyle style = ServiceManager.VisualStyle.Style;
			// The comparison relies on enum order: WinXP and every style from VS2003_Standard on
			// let the grid overhang Panel1 by 1 px on each side, Standard insets it by 1 px, and
			// other styles leave it as it is. Top 24 leaves room for the top-docked combo.
			if (style == VisualStyle.WinXP || style >= VisualStyle.VS2003_Standard)
			{
				propertyGrid.Top = 24;
				propertyGrid.Left = -1;
				propertyGrid.Width = splitter.Panel1.Width + 2;
				propertyGrid.Height = splitter.Panel1.Height - propertyGrid.Top + 1;
			}
			else if (style == VisualStyle.Standard)
			{
				propertyGrid.Top = 24;
				propertyGrid.Left = 1;
				propertyGrid.Width = splitter.Panel1.Width - 2;
				propertyGrid.Height = splitter.Panel1.Height - propertyGrid.Top;
			}
		}
		#endregion
	}
}
