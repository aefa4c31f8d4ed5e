// Stand-in for Crownwood.DotNetMagic.Docking.Content (outside library not available): one dockable control with its titles, image, sizes and where it sits (docked side, tabs, auto-hidden, floating, visible); the manager shows it from these values.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Docking
{
	public class Content
	{
		private Devart.Shell.WindowVisibility visibility;
		public enum Property
		{
			Control,
			Title,
			FullTitle,
			ImageList,
			ImageIndex,
			CaptionBar,
			CloseButton
		}

		public delegate void PropChangeHandler(Content obj, Property prop);

		public event PropChangeHandler PropertyChanged;

		private readonly DockingManager manager;
		private Control control;
		private string title = string.Empty;
		private string fullTitle = string.Empty;
		private ImageList imageList;
		private int imageIndex = -1;
		private string uniqueName = string.Empty;
		private object tag;
		private bool visible;
		private bool docked = true;
		private bool autoHidden;
		private bool captionBar = true;
		private bool closeButton = true;
		private bool tabbed;
		private bool tabbedVisible;
		private Size displaySize = new Size(200, 200);
		private Point displayLocation = Point.Empty;
		private Size autoHideSize = new Size(200, 200);
		private Size floatingSize = new Size(250, 300);
		private OfficeColor office2003BackColor = OfficeColor.Disable;
		private Restore defaultRestore;
		private Restore autoHideRestore;
		private Restore dockingRestore;
		private Restore floatingRestore;

		public Content(DockingManager manager)
		{
			this.manager = manager;
			EnsureRestore();
		}

		public Content(DockingManager manager, Control control, string title) : this(manager)
		{
			this.control = control;
			this.title = title ?? string.Empty;
			this.fullTitle = this.title;
		}

		#region Properties
		public Control Control
		{
			get { return control; }
			set
			{
				if (control == value)
					return;
				control = value;
				OnPropertyChanged(Property.Control);
			}
		}

		public string Title
		{
			get { return title; }
			set
			{
				value = value ?? string.Empty;
				if (title == value)
					return;
				title = value;
				OnPropertyChanged(Property.Title);
			}
		}

		public string FullTitle
		{
			get { return fullTitle; }
			set
			{
				value = value ?? string.Empty;
				if (fullTitle == value)
					return;
				fullTitle = value;
				OnPropertyChanged(Property.FullTitle);
			}
		}

		public ImageList ImageList
		{
			get { return imageList; }
			set
			{
				imageList = value;
				OnPropertyChanged(Property.ImageList);
			}
		}

		public int ImageIndex
		{
			get { return imageIndex; }
			set
			{
				imageIndex = value;
				OnPropertyChanged(Property.ImageIndex);
			}
		}

		public string UniqueName
		{
			get { return uniqueName; }
			set { uniqueName = value ?? string.Empty; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		/// <summary>
		/// The shell's visibility state of the window this content holds; kept, not acted on.
		/// </summary>
		public Devart.Shell.WindowVisibility Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		/// <summary>
		/// Setting it on a content of the manager shows or hides it; otherwise only the value is kept.
		/// </summary>
		public bool Visible
		{
			get { return visible; }
			set
			{
				if (visible == value)
					return;
				if (InManager)
				{
					if (value)
						manager.ShowContent(this);
					else
						manager.HideContent(this);
				}
				else
					visible = value;
			}
		}

		/// <summary>
		/// True when docked at a side of the container, false when floating.
		/// </summary>
		public bool Docked
		{
			get { return docked; }
			set
			{
				if (docked == value)
					return;
				docked = value;
				Changed();
			}
		}

		public bool AutoHidden
		{
			get { return autoHidden; }
			set
			{
				if (autoHidden == value)
					return;
				if (value && manager != null)
					manager.PrepareAutoHide(this, null, 0);
				autoHidden = value;
				Changed();
			}
		}

		public bool IsDocked
		{
			get { return docked; }
		}

		public bool IsAutoHidden
		{
			get { return autoHidden; }
		}

		public bool CaptionBar
		{
			get { return captionBar; }
			set
			{
				captionBar = value;
				OnPropertyChanged(Property.CaptionBar);
			}
		}

		public bool CloseButton
		{
			get { return closeButton; }
			set
			{
				closeButton = value;
				OnPropertyChanged(Property.CloseButton);
			}
		}

		/// <summary>
		/// Kept for the caller, which tabs the content in its document area itself.
		/// </summary>
		public bool Tabbed
		{
			get { return tabbed; }
			set { tabbed = value; }
		}

		public bool TabbedVisible
		{
			get { return tabbedVisible; }
			set { tabbedVisible = value; }
		}

		/// <summary>
		/// Size when docked: the width counts at the left or right, the height at the top or bottom.
		/// </summary>
		public Size DisplaySize
		{
			get { return displaySize; }
			set { displaySize = value; }
		}

		/// <summary>
		/// Screen location of the floating form.
		/// </summary>
		public Point DisplayLocation
		{
			get { return displayLocation; }
			set { displayLocation = value; }
		}

		public Size AutoHideSize
		{
			get { return autoHideSize; }
			set { autoHideSize = value; }
		}

		public Size FloatingSize
		{
			get { return floatingSize; }
			set { floatingSize = value; }
		}

		public OfficeColor Office2003BackColor
		{
			get { return office2003BackColor; }
			set { office2003BackColor = value; }
		}

		/// <summary>
		/// Where the content goes when shown: its State is the side, or Floating.
		/// </summary>
		public Restore DefaultRestore
		{
			get { return defaultRestore; }
			set { defaultRestore = value; }
		}

		public Restore AutoHideRestore
		{
			get { return autoHideRestore; }
			set { autoHideRestore = value; }
		}

		public Restore DockingRestore
		{
			get { return dockingRestore; }
			set { dockingRestore = value; }
		}

		public Restore FloatingRestore
		{
			get { return floatingRestore; }
			set { floatingRestore = value; }
		}

		/// <summary>
		/// The window showing the content (docked, floating or slid out of its auto-hide strip), or null.
		/// </summary>
		public WindowContent ParentWindowContent
		{
			get { return manager == null ? null : manager.WindowFor(this); }
		}

		/// <summary>
		/// The auto-hide strip holding the content, or null.
		/// </summary>
		public AutoHidePanel AutoHidePanel
		{
			get { return manager == null ? null : manager.AutoHidePanelFor(this); }
		}

		internal bool InManager
		{
			get { return manager != null && manager.Contents.Contains(this); }
		}

		internal bool ShownFlag
		{
			get { return visible; }
			set { visible = value; }
		}

		internal bool DockedFlag
		{
			get { return docked; }
			set { docked = value; }
		}

		internal bool AutoHiddenFlag
		{
			get { return autoHidden; }
			set { autoHidden = value; }
		}

		internal RestoreZoneAffinity Zone
		{
			get { return (RestoreZoneAffinity)dockingRestore; }
		}

		internal RestoreContentFloatingAffinity Floating
		{
			get { return (RestoreContentFloatingAffinity)floatingRestore; }
		}

		internal RestoreAutoHideAffinity AutoHide
		{
			get { return (RestoreAutoHideAffinity)autoHideRestore; }
		}

		/// <summary>
		/// The window inside the zone or floating form, whichever the content uses now.
		/// </summary>
		internal RestoreWindowContent WindowPlace
		{
			get { return (RestoreWindowContent)(docked ? dockingRestore.Child : floatingRestore.Child); }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Makes this the selected tab of its window, or brings its floating form to the front.
		/// </summary>
		public void BringToFront()
		{
			if (manager != null && visible)
				manager.BringContentToFront(this);
		}

		/// <summary>
		/// Brings the restore objects up to date with where the content is now.
		/// </summary>
		public void RecordRestore()
		{
			EnsureRestore();
			((RestoreContentState)defaultRestore).State = autoHidden ? AutoHide.State : (docked ? Zone.State : State.Floating);
			if (manager != null)
				manager.RecordSizes(this);
		}

		/// <summary>
		/// Makes the restore objects (set from a layout, say) usable again: missing or foreign ones
		/// are replaced, and a shown content is placed anew from them.
		/// </summary>
		public void ReconnectRestore()
		{
			EnsureRestore();
			if (visible && InManager)
				manager.LayoutContents();
		}

		internal void EnsureRestore()
		{
			State side = State.DockLeft;
			if (dockingRestore is RestoreContentState && ((RestoreContentState)dockingRestore).State != State.Floating)
				side = ((RestoreContentState)dockingRestore).State;
			if (!(defaultRestore is RestoreContentState))
				defaultRestore = new RestoreContentState(side);
			if (!(dockingRestore is RestoreZoneAffinity))
				dockingRestore = new RestoreZoneAffinity(side);
			if (!(dockingRestore.Child is RestoreWindowContent))
				dockingRestore.Child = new RestoreWindowContent();
			if (Zone.State == State.Floating)
				Zone.State = State.DockLeft;
			if (!(floatingRestore is RestoreContentFloatingAffinity))
				floatingRestore = new RestoreContentFloatingAffinity();
			if (!(floatingRestore.Child is RestoreWindowContent))
				floatingRestore.Child = new RestoreWindowContent();
			if (!(autoHideRestore is RestoreAutoHideAffinity))
				autoHideRestore = new RestoreAutoHideAffinity(Zone.State);
			if (AutoHide.State == State.Floating)
				AutoHide.State = Zone.State;
		}

		public override string ToString()
		{
			return title;
		}

		private void Changed()
		{
			if (visible && InManager)
				manager.LayoutContents();
		}

		protected virtual void OnPropertyChanged(Property prop)
		{
			if (manager != null)
				manager.OnContentPropertyChanged(this, prop);
			if (PropertyChanged != null)
				PropertyChanged(this, prop);
		}
		#endregion
	}
}
