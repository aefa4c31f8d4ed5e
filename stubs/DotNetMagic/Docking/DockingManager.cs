// Stand-in for Crownwood.DotNetMagic.Docking.DockingManager (outside library not available): keeps the contents and where each sits (the model lives in the contents and their restore objects), and shows them with panels, splitters and tab controls: docked zones at the sides, auto-hide strips, floating forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Docking
{
	public class DockingManager
	{
		public delegate void ContentHandler(Content c, EventArgs cea);
		public delegate void ContentHidingHandler(Content c, CancelEventArgs cea);
		public delegate void ContentHiddenHandler(Content c, ContentHiddenEventArgs cea);
		public delegate void ContextMenuHandler(ContextMenuStrip cm, CancelEventArgs cea);
		public delegate void DoubleClickDockHandler(DockingManager dm);
		public delegate void FloatingFormHandler(DockingManager dm, FloatingForm ff);
		public delegate void WindowHandler(DockingManager dm, Window wd);

		public event ContentHandler ContentShown;
		public event ContentHandler ContentClosed;
		public event ContentHandler ContentAutoHideClosed;
		public event ContentHidingHandler ContentHiding;
		public event ContentHiddenHandler ContentHidden;
		public event ContextMenuHandler ContextMenu;
		public event DoubleClickDockHandler DoubleClickDock;
		public event FloatingFormHandler FloatingFormActivated;
		public event WindowHandler WindowActivated;
		public event EventHandler LayoutChanged;

		private static readonly State[] Sides = { State.DockTop, State.DockBottom, State.DockLeft, State.DockRight };

		private readonly ContainerControl container;
		private readonly ContentCollection contents;
		private VisualStyle style;
		private Control innerControl;
		private Control outerControl;
		private Size innerMinimum = new Size(20, 20);
		private bool allowFloating = true;
		private bool allowRedocking = true;
		private bool allowResize = true;
		private bool insideFill;
		private int surpressVisibleEvents;
		private string textShowAll = "Show All";
		private string textHideAll = "Hide All";

		private readonly Dictionary<State, AutoHidePanel> autoHidePanels = new Dictionary<State, AutoHidePanel>();
		private readonly Dictionary<string, Zone> zones = new Dictionary<string, Zone>();
		private readonly Dictionary<string, FloatingForm> floatingForms = new Dictionary<string, FloatingForm>();
		private readonly Dictionary<Content, WindowContent> windowOf = new Dictionary<Content, WindowContent>();
		private readonly Timer autoHideTimer;
		private WindowContentTabbed popup;
		private Content popupContent;
		private Window activeWindow;
		private bool laying;
		private bool layoutAgain;

		public DockingManager(ContainerControl container, VisualStyle vs)
		{
			if (container == null)
				throw new ArgumentNullException("container");
			this.container = container;
			style = vs;
			contents = new ContentCollection(this);
			foreach (State side in Sides)
			{
				AutoHidePanel panel = new AutoHidePanel(this, side);
				autoHidePanels[side] = panel;
				container.Controls.Add(panel);
			}
			autoHideTimer = new Timer();
			autoHideTimer.Interval = 300;
			autoHideTimer.Tick += new EventHandler(AutoHideTimer_Tick);
			container.VisibleChanged += new EventHandler(Container_VisibleChanged);
			ArrangeDocked();
		}

		#region Properties
		public ContainerControl Container
		{
			get { return container; }
		}

		public ContentCollection Contents
		{
			get { return contents; }
		}

		public VisualStyle Style
		{
			get { return style; }
			set { style = value; }
		}

		/// <summary>
		/// The control that fills the middle; docked zones are placed between it and OuterControl.
		/// </summary>
		public Control InnerControl
		{
			get { return innerControl; }
			set
			{
				innerControl = value;
				ArrangeDocked();
			}
		}

		public Control OuterControl
		{
			get { return outerControl; }
			set
			{
				outerControl = value;
				ArrangeDocked();
			}
		}

		public Size InnerMinimum
		{
			get { return innerMinimum; }
			set { innerMinimum = value; }
		}

		public bool AllowFloating
		{
			get { return allowFloating; }
			set { allowFloating = value; }
		}

		public bool AllowRedocking
		{
			get { return allowRedocking; }
			set { allowRedocking = value; }
		}

		public bool AllowResize
		{
			get { return allowResize; }
			set
			{
				allowResize = value;
				foreach (Zone zone in zones.Values)
					zone.Splitter.Enabled = value;
			}
		}

		public bool InsideFill
		{
			get { return insideFill; }
			set { insideFill = value; }
		}

		/// <summary>
		/// While above zero, ContentShown, ContentHidden and ContentClosed are not raised.
		/// </summary>
		public int SurpressVisibleEvents
		{
			get { return surpressVisibleEvents; }
			set { surpressVisibleEvents = value; }
		}

		public string TextShowAll
		{
			get { return textShowAll; }
			set { textShowAll = value; }
		}

		public string TextHideAll
		{
			get { return textHideAll; }
			set { textHideAll = value; }
		}
		#endregion

		#region Showing and hiding
		public bool ShowContent(Content c)
		{
			if (c == null || !contents.Contains(c))
				return false;
			if (c.ShownFlag)
				return true;
			c.ShownFlag = true;
			Place(c);
			LayoutContents();
			if (surpressVisibleEvents == 0 && ContentShown != null)
				ContentShown(c, EventArgs.Empty);
			return true;
		}

		public bool HideContent(Content c)
		{
			return HideContent(c, false);
		}

		public void HideAllContents()
		{
			foreach (Content c in contents.Copy())
				HideContent(c);
		}

		internal void ShowAllContents()
		{
			foreach (Content c in contents.Copy())
				ShowContent(c);
		}

		/// <summary>
		/// Auto-hides the content together with the contents tabbed with it, or puts them back
		/// where they were docked.
		/// </summary>
		public void ToggleContentAutoHide(Content c)
		{
			if (c == null || !contents.Contains(c))
				return;
			List<Content> group = GroupOf(c);
			if (popupContent != null && group.Contains(popupContent))
				CloseAutoHide();
			if (!c.AutoHiddenFlag)
			{
				string stubKey = Restore.NewKey();
				for (int i = 0; i < group.Count; i++)
				{
					PrepareAutoHide(group[i], stubKey, i);
					group[i].DockedFlag = true;
					group[i].AutoHiddenFlag = true;
				}
			}
			else
			{
				foreach (Content g in group)
				{
					g.AutoHiddenFlag = false;
					if (g.ShownFlag)
						Place(g);
				}
			}
			LayoutContents();
		}

		public AutoHidePanel AutoHidePanelForState(State state)
		{
			AutoHidePanel panel;
			return autoHidePanels.TryGetValue(state, out panel) ? panel : null;
		}

		internal bool HideContent(Content c, bool closeOnHide)
		{
			if (c == null || !c.ShownFlag)
				return false;
			if (popupContent == c)
				CloseAutoHide();
			RecordSizes(c);
			c.ShownFlag = false;
			LayoutContents();
			if (surpressVisibleEvents == 0)
			{
				if (ContentHidden != null)
					ContentHidden(c, new ContentHiddenEventArgs(closeOnHide));
				if (ContentClosed != null)
					ContentClosed(c, EventArgs.Empty);
			}
			return true;
		}

		/// <summary>
		/// Closing by the user (close button, floating form): the ContentHiding handlers may refuse.
		/// </summary>
		internal void CloseContent(Content c)
		{
			CancelEventArgs e = new CancelEventArgs();
			if (ContentHiding != null)
				ContentHiding(c, e);
			if (!e.Cancel)
				HideContent(c, true);
		}

		/// <summary>
		/// Floats a docked window with its tabs, or docks a floating one back where it was.
		/// </summary>
		internal void ToggleFloating(WindowContent window)
		{
			List<Content> group = new List<Content>();
			foreach (Content c in window.Contents)
				group.Add(c);
			if (group.Count == 0)
				return;
			if (window.State == State.Floating)
			{
				foreach (Content c in group)
					c.DockedFlag = true;
				LayoutContents();
			}
			else
				Float(group);
			if (DoubleClickDock != null)
				DoubleClickDock(this);
		}

		/// <summary>
		/// Shows the contents, tabbed, in a new floating form.
		/// </summary>
		internal void Float(List<Content> group)
		{
			if (!allowFloating || group.Count == 0)
				return;
			string formKey = Restore.NewKey();
			string windowKey = Restore.NewKey();
			for (int i = 0; i < group.Count; i++)
			{
				Content c = group[i];
				RecordSizes(c);
				c.Floating.FormKey = formKey;
				RestoreWindowContent place = (RestoreWindowContent)c.Floating.Child;
				place.WindowKey = windowKey;
				place.WindowOrder = 0;
				place.TabIndex = i;
				c.DisplayLocation = group[0].DisplayLocation;
				c.FloatingSize = group[0].FloatingSize;
				c.DockedFlag = false;
				c.AutoHiddenFlag = false;
			}
			LayoutContents();
		}

		/// <summary>
		/// Docks the content in a new zone at the outer edge of that side.
		/// </summary>
		internal void DockContentAt(Content c, State side)
		{
			if (!allowRedocking || side == State.Floating)
				return;
			int order = -1;
			foreach (Content other in contents)
				if (other.Zone.State == side && other.Zone.ZoneKey != null)
					order = Math.Max(order, other.Zone.ZoneOrder);
			RecordSizes(c);
			c.Zone.State = side;
			c.Zone.ZoneKey = Restore.NewKey();
			c.Zone.ZoneOrder = order + 1;
			RestoreWindowContent place = (RestoreWindowContent)c.Zone.Child;
			place.WindowKey = Restore.NewKey();
			place.WindowOrder = 0;
			place.TabIndex = 0;
			c.DockedFlag = true;
			c.AutoHiddenFlag = false;
			LayoutContents();
		}

		internal void PrepareAutoHide(Content c, string stubKey, int index)
		{
			c.EnsureRestore();
			RestoreAutoHideAffinity autoHide = c.AutoHide;
			autoHide.State = c.Zone.State;
			autoHide.StubKey = stubKey ?? ((RestoreWindowContent)c.Zone.Child).WindowKey ?? Restore.NewKey();
			autoHide.TabIndex = index;
		}

		/// <summary>
		/// The contents that share the window (or auto-hide tab stub) of c, c among them.
		/// </summary>
		private List<Content> GroupOf(Content c)
		{
			List<Content> group = new List<Content>();
			if (c.ShownFlag)
				foreach (Content other in contents)
					if (other.ShownFlag && SamePlace(c, other))
						group.Add(other);
			if (!group.Contains(c))
				group.Add(c);
			return group;
		}

		private static bool SamePlace(Content a, Content b)
		{
			if (a.AutoHiddenFlag != b.AutoHiddenFlag)
				return false;
			if (a.AutoHiddenFlag)
				return a.AutoHide.State == b.AutoHide.State && a.AutoHide.StubKey == b.AutoHide.StubKey;
			if (a.DockedFlag != b.DockedFlag)
				return false;
			if (a.DockedFlag && a.Zone.ZoneKey != b.Zone.ZoneKey)
				return false;
			if (!a.DockedFlag && a.Floating.FormKey != b.Floating.FormKey)
				return false;
			return a.WindowPlace.WindowKey == b.WindowPlace.WindowKey;
		}

		/// <summary>
		/// Gives a content about to be shown the keys it still lacks. A content never placed joins
		/// the outermost docked window on its side as a new tab, or opens a new zone there.
		/// </summary>
		private void Place(Content c)
		{
			c.EnsureRestore();
			if (c.AutoHiddenFlag)
			{
				if (c.AutoHide.StubKey == null)
					c.AutoHide.StubKey = Restore.NewKey();
				return;
			}
			if (!c.DockedFlag && !allowFloating)
				c.DockedFlag = true;
			if (!c.DockedFlag)
			{
				RestoreWindowContent place = (RestoreWindowContent)c.Floating.Child;
				if (c.Floating.FormKey == null)
					c.Floating.FormKey = Restore.NewKey();
				if (place.WindowKey == null)
					place.WindowKey = Restore.NewKey();
				return;
			}
			RestoreZoneAffinity zone = c.Zone;
			RestoreWindowContent window = (RestoreWindowContent)zone.Child;
			if (zone.ZoneKey == null)
			{
				Content outer = null;
				int maxOrder = -1;
				foreach (Content other in contents)
					if (other != c && other.ShownFlag && other.DockedFlag && !other.AutoHiddenFlag && other.Zone.State == zone.State
						&& other.Zone.ZoneKey != null && (outer == null || other.Zone.ZoneOrder > outer.Zone.ZoneOrder))
						outer = other;
				foreach (Content other in contents)
					if (other != c && other.Zone.State == zone.State && other.Zone.ZoneKey != null)
						maxOrder = Math.Max(maxOrder, other.Zone.ZoneOrder);
				if (outer != null)
				{
					RestoreWindowContent outerWindow = (RestoreWindowContent)outer.Zone.Child;
					zone.ZoneKey = outer.Zone.ZoneKey;
					zone.ZoneOrder = outer.Zone.ZoneOrder;
					window.WindowKey = outerWindow.WindowKey;
					window.WindowOrder = outerWindow.WindowOrder;
					window.TabIndex = NextTabIndex(zone.ZoneKey, window.WindowKey, c);
				}
				else
				{
					zone.ZoneKey = Restore.NewKey();
					zone.ZoneOrder = maxOrder + 1;
					window.WindowKey = Restore.NewKey();
					window.WindowOrder = 0;
					window.TabIndex = 0;
				}
			}
			else if (window.WindowKey == null)
			{
				window.WindowKey = Restore.NewKey();
				window.WindowOrder = 0;
				foreach (Content other in contents)
					if (other != c && other.Zone.ZoneKey == zone.ZoneKey)
						window.WindowOrder = Math.Max(window.WindowOrder, ((RestoreWindowContent)other.Zone.Child).WindowOrder + 1);
			}
		}

		private int NextTabIndex(string zoneKey, string windowKey, Content c)
		{
			int next = 0;
			foreach (Content other in contents)
				if (other != c && other.Zone.ZoneKey == zoneKey && ((RestoreWindowContent)other.Zone.Child).WindowKey == windowKey)
					next = Math.Max(next, ((RestoreWindowContent)other.Zone.Child).TabIndex + 1);
			return next;
		}
		#endregion

		#region Content notifications
		internal void OnContentAdded(Content c)
		{
			if (c.ShownFlag)
			{
				Place(c);
				LayoutContents();
			}
		}

		internal void OnContentRemoved(Content c)
		{
			if (popupContent == c)
				CloseAutoHide();
			if (c.ShownFlag)
			{
				RecordSizes(c);
				c.ShownFlag = false;
			}
			LayoutContents();
		}

		internal void OnContentPropertyChanged(Content c, Content.Property prop)
		{
			WindowContent window = WindowFor(c);
			if (window != null)
				window.RefreshContents();
			AutoHidePanel panel = AutoHidePanelFor(c);
			if (panel != null)
				panel.RefreshStubs();
		}

		internal WindowContent WindowFor(Content c)
		{
			WindowContent window;
			return windowOf.TryGetValue(c, out window) ? window : null;
		}

		internal AutoHidePanel AutoHidePanelFor(Content c)
		{
			if (!c.ShownFlag || !c.AutoHiddenFlag || !contents.Contains(c))
				return null;
			return AutoHidePanelForState(c.AutoHide.State);
		}

		internal void BringContentToFront(Content c)
		{
			WindowContent window = WindowFor(c);
			if (window == null)
				return;
			window.SelectContent(c);
			FloatingForm form = window.FindForm() as FloatingForm;
			if (form != null && form.Visible)
				form.BringToFront();
		}

		/// <summary>
		/// Takes the sizes the user gave the displayed content (splitters, floating form, slid-out
		/// window) back into the content.
		/// </summary>
		internal void RecordSizes(Content c)
		{
			WindowContent window = WindowFor(c);
			if (window == null)
				return;
			if (window == popup)
			{
				c.AutoHideSize = popup.Size;
				return;
			}
			Zone zone = window.Parent as Zone;
			if (zone == null)
				return;
			FloatingForm form = zone.FindForm() as FloatingForm;
			if (form != null)
			{
				if (form.Visible)
				{
					c.DisplayLocation = form.Location;
					c.FloatingSize = form.Size;
				}
			}
			else if (zone.State == State.DockLeft || zone.State == State.DockRight)
			{
				if (zone.Width > 0)
					c.DisplaySize = new Size(zone.Width, c.DisplaySize.Height);
			}
			else if (zone.Height > 0)
				c.DisplaySize = new Size(c.DisplaySize.Width, zone.Height);
		}

		internal void RecordZoneSizes(Zone zone)
		{
			foreach (Window w in zone.Windows)
				foreach (Content c in ((WindowContent)w).Contents)
					RecordSizes(c);
		}
		#endregion

		#region Display
		private sealed class WindowSpec
		{
			public string Key;
			public int Order;
			public int First;
			public readonly List<Content> Contents = new List<Content>();
		}

		private sealed class ZoneSpec
		{
			public string Key;
			public State State;
			public int Order;
			public int First;
			public readonly Dictionary<string, WindowSpec> Windows = new Dictionary<string, WindowSpec>();
		}

		/// <summary>
		/// Brings the displayed zones, floating forms and auto-hide strips in line with the contents.
		/// </summary>
		internal void LayoutContents()
		{
			if (laying)
			{
				layoutAgain = true;
				return;
			}
			laying = true;
			container.SuspendLayout();
			try
			{
				do
				{
					layoutAgain = false;
					LayoutOnce();
				}
				while (layoutAgain);
			}
			finally
			{
				container.ResumeLayout();
				laying = false;
			}
			if (LayoutChanged != null)
				LayoutChanged(this, EventArgs.Empty);
		}

		private void LayoutOnce()
		{
			Dictionary<string, ZoneSpec> docked = new Dictionary<string, ZoneSpec>();
			Dictionary<string, ZoneSpec> floating = new Dictionary<string, ZoneSpec>();
			Dictionary<State, Dictionary<string, WindowSpec>> hidden = new Dictionary<State, Dictionary<string, WindowSpec>>();
			foreach (State side in Sides)
				hidden[side] = new Dictionary<string, WindowSpec>();

			for (int i = 0; i < contents.Count; i++)
			{
				Content c = contents[i];
				if (!c.ShownFlag)
					continue;
				Place(c);
				if (c.AutoHiddenFlag)
				{
					WindowSpec stub = SpecFor(hidden[c.AutoHide.State], c.AutoHide.StubKey ?? string.Empty, 0, i);
					stub.Contents.Add(c);
				}
				else
				{
					ZoneSpec zone;
					if (c.DockedFlag)
						zone = SpecFor(docked, c.Zone.ZoneKey ?? string.Empty, c.Zone.State, c.Zone.ZoneOrder, i);
					else
						zone = SpecFor(floating, c.Floating.FormKey ?? string.Empty, State.Floating, 0, i);
					RestoreWindowContent place = c.WindowPlace;
					SpecFor(zone.Windows, place.WindowKey ?? string.Empty, place.WindowOrder, i).Contents.Add(c);
				}
			}
			if (popupContent != null && !(popupContent.ShownFlag && popupContent.AutoHiddenFlag && contents.Contains(popupContent)))
				CloseAutoHide();

			windowOf.Clear();
			if (popup != null)
				windowOf[popupContent] = popup;

			// Docked zones.
			foreach (string key in new List<string>(zones.Keys))
				if (!docked.ContainsKey(key) || zones[key].State != docked[key].State)
				{
					Zone zone = zones[key];
					zones.Remove(key);
					zone.SetWindows(new List<KeyValuePair<string, List<Content>>>());
					container.Controls.Remove(zone.Splitter);
					container.Controls.Remove(zone);
					zone.Splitter.Dispose();
					zone.Dispose();
				}
			foreach (ZoneSpec spec in docked.Values)
			{
				Zone zone;
				if (!zones.TryGetValue(spec.Key, out zone))
				{
					zone = new Zone(this, spec.State);
					zone.Splitter = new Splitter();
					zone.Splitter.Dock = zone.Dock;
					zone.Splitter.MinSize = 30;
					zone.Splitter.Enabled = allowResize;
					zone.Splitter.MinExtra = (spec.State == State.DockLeft || spec.State == State.DockRight) ? innerMinimum.Width : innerMinimum.Height;
					zone.Splitter.SplitterMoved += new SplitterEventHandler(Splitter_SplitterMoved);
					zone.Splitter.Tag = zone;
					Size size = spec.Windows.Count > 0 ? FirstContent(spec).DisplaySize : new Size(200, 200);
					if (spec.State == State.DockLeft || spec.State == State.DockRight)
						zone.Width = Math.Max(30, size.Width);
					else
						zone.Height = Math.Max(30, size.Height);
					zones[spec.Key] = zone;
					container.Controls.Add(zone);
					container.Controls.Add(zone.Splitter);
				}
				zone.Order = spec.Order;
				zone.First = spec.First;
				FillZone(zone, spec);
			}
			ArrangeDocked();

			// Floating forms.
			foreach (string key in new List<string>(floatingForms.Keys))
				if (!floating.ContainsKey(key))
				{
					FloatingForm form = floatingForms[key];
					floatingForms.Remove(key);
					form.Zone.SetWindows(new List<KeyValuePair<string, List<Content>>>());
					form.CloseByManager();
				}
			foreach (ZoneSpec spec in floating.Values)
			{
				FloatingForm form;
				if (!floatingForms.TryGetValue(spec.Key, out form))
				{
					form = new FloatingForm(this);
					Content first = FirstContent(spec);
					Size size = first.FloatingSize;
					if (size.Width < 50 || size.Height < 50)
						size = new Size(250, 300);
					Point location = first.DisplayLocation;
					if (location == Point.Empty)
					{
						Point origin = container.IsHandleCreated ? container.PointToScreen(Point.Empty) : container.Location;
						location = new Point(origin.X + 100, origin.Y + 100);
					}
					form.SetPlace(new Rectangle(location, size));
					floatingForms[spec.Key] = form;
				}
				FillZone(form.Zone, spec);
				form.RefreshTitle();
			}
			ShowFloatingForms();

			// Auto-hide strips.
			foreach (State side in Sides)
			{
				List<WindowSpec> stubs = new List<WindowSpec>(hidden[side].Values);
				stubs.Sort(CompareWindows);
				List<KeyValuePair<string, List<Content>>> list = new List<KeyValuePair<string, List<Content>>>();
				foreach (WindowSpec stub in stubs)
				{
					stub.Contents.Sort(delegate(Content a, Content b)
					{
						int r = a.AutoHide.TabIndex.CompareTo(b.AutoHide.TabIndex);
						return r != 0 ? r : contents.IndexOf(a).CompareTo(contents.IndexOf(b));
					});
					list.Add(new KeyValuePair<string, List<Content>>(stub.Key, stub.Contents));
				}
				autoHidePanels[side].SetStubs(list);
			}
		}

		private void FillZone(Zone zone, ZoneSpec spec)
		{
			List<WindowSpec> windows = new List<WindowSpec>(spec.Windows.Values);
			windows.Sort(CompareWindows);
			List<KeyValuePair<string, List<Content>>> list = new List<KeyValuePair<string, List<Content>>>();
			foreach (WindowSpec window in windows)
			{
				window.Contents.Sort(delegate(Content a, Content b)
				{
					int r = a.WindowPlace.TabIndex.CompareTo(b.WindowPlace.TabIndex);
					return r != 0 ? r : contents.IndexOf(a).CompareTo(contents.IndexOf(b));
				});
				list.Add(new KeyValuePair<string, List<Content>>(window.Key, window.Contents));
			}
			zone.SetWindows(list);
			foreach (Window w in zone.Windows)
				foreach (Content c in ((WindowContent)w).Contents)
					windowOf[c] = (WindowContent)w;
		}

		private static Content FirstContent(ZoneSpec spec)
		{
			foreach (WindowSpec window in spec.Windows.Values)
				if (window.Contents.Count > 0)
					return window.Contents[0];
			return null;
		}

		private static int CompareWindows(WindowSpec a, WindowSpec b)
		{
			int r = a.Order.CompareTo(b.Order);
			return r != 0 ? r : a.First.CompareTo(b.First);
		}

		private static ZoneSpec SpecFor(Dictionary<string, ZoneSpec> specs, string key, State state, int order, int index)
		{
			ZoneSpec spec;
			if (!specs.TryGetValue(key, out spec))
			{
				spec = new ZoneSpec();
				spec.Key = key;
				spec.State = state;
				spec.Order = order;
				spec.First = index;
				specs[key] = spec;
			}
			return spec;
		}

		private static WindowSpec SpecFor(Dictionary<string, WindowSpec> specs, string key, int order, int index)
		{
			WindowSpec spec;
			if (!specs.TryGetValue(key, out spec))
			{
				spec = new WindowSpec();
				spec.Key = key;
				spec.Order = order;
				spec.First = index;
				specs[key] = spec;
			}
			return spec;
		}

		/// <summary>
		/// Orders the docked controls in the container: the inner control is docked last, then the
		/// zones from the innermost out, each followed by its splitter, then the auto-hide strips,
		/// then the outer control.
		/// </summary>
		private void ArrangeDocked()
		{
			List<Zone> sorted = new List<Zone>(zones.Values);
			sorted.Sort(delegate(Zone a, Zone b)
			{
				int r = a.Order.CompareTo(b.Order);
				return r != 0 ? r : a.First.CompareTo(b.First);
			});
			List<Control> sequence = new List<Control>();
			foreach (Zone zone in sorted)
			{
				sequence.Add(zone.Splitter);
				sequence.Add(zone);
			}
			foreach (State side in Sides)
				sequence.Add(autoHidePanels[side]);

			Control.ControlCollection controls = container.Controls;
			bool hasOuter = outerControl != null && controls.Contains(outerControl);
			foreach (Control c in sequence)
			{
				if (!controls.Contains(c))
					controls.Add(c);
				if (hasOuter)
				{
					int outer = controls.IndexOf(outerControl);
					int index = controls.IndexOf(c);
					controls.SetChildIndex(c, index < outer ? outer - 1 : outer);
				}
				else
					controls.SetChildIndex(c, controls.Count - 1);
			}
			if (popup != null)
				popup.BringToFront();
		}

		private void ShowFloatingForms()
		{
			Form owner = container.FindForm();
			if (owner == null || !owner.Visible || !owner.IsHandleCreated)
				return;
			foreach (FloatingForm form in floatingForms.Values)
				if (!form.Visible)
					form.Show(owner);
		}

		private void Container_VisibleChanged(object sender, EventArgs e)
		{
			ShowFloatingForms();
		}

		private void Splitter_SplitterMoved(object sender, SplitterEventArgs e)
		{
			Zone zone = ((Control)sender).Tag as Zone;
			if (zone != null)
				RecordZoneSizes(zone);
		}

		internal void OnFloatingFormMoved(FloatingForm form)
		{
			RecordZoneSizes(form.Zone);
		}

		internal void CloseFloatingForm(FloatingForm form)
		{
			foreach (Window w in new List<Window>(form.Zone.Windows))
				foreach (Content c in ((WindowContent)w).Contents.Copy())
					CloseContent(c);
		}
		#endregion

		#region Auto-hide slide out
		/// <summary>
		/// Slides the auto-hidden content out beside its strip; with activate it takes the focus.
		/// It slides back when neither the focus nor the mouse is in it any more.
		/// </summary>
		internal void OpenAutoHide(Content c, bool activate)
		{
			if (c == null || !c.ShownFlag || !c.AutoHiddenFlag || !contents.Contains(c))
				return;
			if (popupContent != c)
			{
				CloseAutoHide();
				AutoHidePanel panel = autoHidePanels[c.AutoHide.State];
				WindowContentTabbed window = new WindowContentTabbed(this, c.AutoHide.State);
				window.IsSlideOut = true;
				Rectangle strip = panel.Bounds;
				Size size = c.AutoHideSize;
				int width = Math.Max(50, size.Width);
				int height = Math.Max(50, size.Height);
				switch (panel.State)
				{
					case State.DockLeft:
						window.Bounds = new Rectangle(strip.Right, strip.Top, width, strip.Height);
						break;
					case State.DockRight:
						window.Bounds = new Rectangle(strip.Left - width, strip.Top, width, strip.Height);
						break;
					case State.DockTop:
						window.Bounds = new Rectangle(strip.Left, strip.Bottom, strip.Width, height);
						break;
					default:
						window.Bounds = new Rectangle(strip.Left, strip.Top - height, strip.Width, height);
						break;
				}
				popup = window;
				popupContent = c;
				windowOf[c] = window;
				container.Controls.Add(window);
				window.BringToFront();
				window.SetContents(new List<Content>(new Content[] { c }));
				autoHideTimer.Start();
			}
			if (activate)
				popup.WindowDetailGotFocus(popup.WindowDetails[0]);
		}

		internal void CloseAutoHide()
		{
			if (popup == null)
				return;
			WindowContentTabbed window = popup;
			Content c = popupContent;
			popup = null;
			popupContent = null;
			autoHideTimer.Stop();
			if (window.Width > 0 && window.Height > 0)
				c.AutoHideSize = window.Size;
			window.SetContents(new List<Content>());
			windowOf.Remove(c);
			if (activeWindow == window)
				activeWindow = null;
			container.Controls.Remove(window);
			window.Dispose();
			if (ContentAutoHideClosed != null)
				ContentAutoHideClosed(c, EventArgs.Empty);
		}

		private void AutoHideTimer_Tick(object sender, EventArgs e)
		{
			if (popup == null)
			{
				autoHideTimer.Stop();
				return;
			}
			if (popup.ContainsFocus)
				return;
			Point mouse = Control.MousePosition;
			if (popup.RectangleToScreen(popup.ClientRectangle).Contains(mouse))
				return;
			AutoHidePanel panel = autoHidePanels[popupContent.AutoHide.State];
			if (panel.Visible && panel.RectangleToScreen(panel.ClientRectangle).Contains(mouse))
				return;
			CloseAutoHide();
		}
		#endregion

		#region Activation and context menu
		internal void OnWindowGotFocus(Window window)
		{
			if (activeWindow == window)
				return;
			activeWindow = window;
			if (WindowActivated != null)
				WindowActivated(this, window);
		}

		/// <summary>
		/// Another tab chosen in the active window activates it again, now for that tab's content.
		/// </summary>
		internal void OnCurrentContentChanged(Window window)
		{
			if (activeWindow == window && WindowActivated != null)
				WindowActivated(this, window);
		}

		internal void OnWindowLostFocus(Window window)
		{
			// Mono raises Leave while the window still holds the focus, so ContainsFocus isn't asked.
			if (activeWindow == window)
				activeWindow = null;
		}

		internal void OnFloatingFormActivated(FloatingForm form)
		{
			if (FloatingFormActivated == null || form.Zone.Windows.Count == 0)
				return;
			WindowContent window = form.Zone.Windows[0] as WindowContent;
			if (window != null && window.CurrentContent != null)
				FloatingFormActivated(this, form);
		}

		/// <summary>
		/// Shows the menu for the contents cc (the window clicked): one item per content of the
		/// manager to show or hide it, then show all and hide all.
		/// </summary>
		public virtual void OnShowContextMenu(ContentCollection cc, Point screenPos)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			foreach (Content c in contents)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(c.Title, null, new EventHandler(MenuContent_Click));
				item.Checked = c.Visible;
				item.Tag = c;
				menu.Items.Add(item);
			}
			if (menu.Items.Count > 0)
				menu.Items.Add(new ToolStripSeparator());
			menu.Items.Add(new ToolStripMenuItem(textShowAll, null, new EventHandler(MenuShowAll_Click)));
			menu.Items.Add(new ToolStripMenuItem(textHideAll, null, new EventHandler(MenuHideAll_Click)));
			if (OnContextMenu(cc, menu))
				menu.Show(screenPos);
		}

		/// <summary>
		/// Lets the ContextMenu handlers change the menu; false when one of them cancels showing it.
		/// </summary>
		protected virtual bool OnContextMenu(ContentCollection cc, ContextMenuStrip cm)
		{
			CancelEventArgs e = new CancelEventArgs();
			if (ContextMenu != null)
				ContextMenu(cm, e);
			return !e.Cancel;
		}

		private void MenuContent_Click(object sender, EventArgs e)
		{
			Content c = (Content)((ToolStripItem)sender).Tag;
			if (c.Visible)
				CloseContent(c);
			else
				ShowContent(c);
		}

		private void MenuShowAll_Click(object sender, EventArgs e)
		{
			ShowAllContents();
		}

		private void MenuHideAll_Click(object sender, EventArgs e)
		{
			HideAllContents();
		}
		#endregion
	}
}
