// Stand-in for Crownwood.DotNetMagic.Controls.TreeControl (outside library not available): a plain painted tree over the Node model, with single and explorer selection, check boxes, expand/collapse, label editing, drag start and the node events.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
	public class TreeControl : Control
	{
		private enum HitPart { None, Glyph, Check, Row }

		private const int Indent = 19;
		private const int CheckSize = 13;
		private const int ImageSize = 16;

		private readonly NodeCollection nodes;
		private readonly SelectedNodeCollection selectedNodes = new SelectedNodeCollection();
		private readonly List<Node> rows = new List<Node>();
		private readonly List<int> rowLevels = new List<int>();
		private readonly VScrollBar vScroll = new VScrollBar();
		private readonly HScrollBar hScroll = new HScrollBar();
		private readonly Timer editTimer = new Timer();
		private EditBox editBox;
		private Node focusNode;
		private Node anchorNode;
		private Node labelEditNode;
		private Node mouseDownNode;
		private Node editCandidate;
		private Node pendingSelect;
		private Point mouseDownPoint;
		private bool dragStarted;
		private int updateCount;
		private bool layoutDirty = true;
		private bool updatingScrollBars;
		private int contentWidth;
		private ImageList imageList;
		private TreeBorderStyle borderStyle = TreeBorderStyle.Theme;
		private CheckStates checkStates = CheckStates.None;
		private Color selectedNoFocusBackColor = SystemColors.Control;

		public TreeControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			nodes = new NodeCollection(this);
			SelectMode = SelectMode.Single;
			DoubleClickExpand = ClickExpandAction.Toggle;
			AutoEdit = true;
			CanUserExpandCollapse = true;
			ExpandOnDragHover = true;
			MouseWheelUnits = 3;
			vScroll.Dock = DockStyle.Right;
			hScroll.Dock = DockStyle.Bottom;
			vScroll.Visible = hScroll.Visible = false;
			vScroll.TabStop = hScroll.TabStop = false;
			vScroll.ValueChanged += delegate { Invalidate(); };
			hScroll.ValueChanged += delegate { Invalidate(); };
			Controls.Add(vScroll);
			Controls.Add(hScroll);
			editTimer.Interval = SystemInformation.DoubleClickTime;
			editTimer.Tick += EditTimer_Tick;
		}

		#region Properties

		public NodeCollection Nodes
		{
			get { return nodes; }
		}

		/// <summary>
		/// The focused node when it is selected, else the first selected node. Setting selects the
		/// node alone; null clears the selection.
		/// </summary>
		public Node SelectedNode
		{
			get
			{
				if (selectedNodes.Count == 0)
					return null;
				return focusNode != null && selectedNodes.Contains(focusNode) ? focusNode : selectedNodes[0];
			}
			set
			{
				if (value == null)
					DeselectAll();
				else
					SelectNode(value);
			}
		}

		public SelectedNodeCollection SelectedNodes
		{
			get { return selectedNodes; }
		}

		/// <summary>
		/// The node with the keyboard cursor; it need not be selected.
		/// </summary>
		public Node FocusNode
		{
			get { return focusNode; }
			set
			{
				focusNode = value != null && value.TreeControl == this ? value : null;
				Invalidate();
			}
		}

		public Node LabelEditNode
		{
			get { return labelEditNode; }
		}

		public CheckStates CheckStates
		{
			get { return checkStates; }
			set
			{
				checkStates = value;
				StructureChanged();
			}
		}

		public ImageList ImageList
		{
			get { return imageList; }
			set
			{
				imageList = value;
				StructureChanged();
			}
		}

		public TreeBorderStyle BorderStyle
		{
			get { return borderStyle; }
			set
			{
				borderStyle = value;
				StructureChanged();
			}
		}

		public Color SelectedNoFocusBackColor
		{
			get { return selectedNoFocusBackColor; }
			set
			{
				selectedNoFocusBackColor = value;
				Invalidate();
			}
		}

		public SelectMode SelectMode { get; set; }
		public ClickExpandAction DoubleClickExpand { get; set; }
		public Color HotBackColor { get; set; }
		public Color HotForeColor { get; set; }
		public bool ExpandOnDragHover { get; set; }
		public bool IgnoreEnsureDisplayedH { get; set; }

		/// <summary>
		/// Label editing is allowed at all; AutoEdit lets a click on the selected node start it.
		/// </summary>
		public bool LabelEdit { get; set; }
		public bool AutoEdit { get; set; }

		/// <summary>
		/// When false, clicks and keys no longer expand or collapse nodes.
		/// </summary>
		public bool CanUserExpandCollapse { get; set; }

		/// <summary>
		/// Rows scrolled per wheel notch.
		/// </summary>
		public int MouseWheelUnits { get; set; }

		/// <summary>
		/// The area the nodes are drawn in, inside the border and the scroll bars.
		/// </summary>
		public Rectangle DrawRectangle
		{
			get
			{
				Rectangle r = ClientRectangle;
				if (borderStyle != TreeBorderStyle.None)
					r.Inflate(-1, -1);
				if (vScroll.Visible)
					r.Width -= vScroll.Width;
				if (hScroll.Visible)
					r.Height -= hScroll.Height;
				r.Width = Math.Max(0, r.Width);
				r.Height = Math.Max(0, r.Height);
				return r;
			}
		}

		private int RowHeight
		{
			get { return Math.Max(Font.Height, ImageSize) + 2; }
		}

		private int ScrollY
		{
			get { return vScroll.Visible ? vScroll.Value : 0; }
			set { SetScroll(vScroll, value); }
		}

		private int ScrollX
		{
			get { return hScroll.Visible ? hScroll.Value : 0; }
			set { SetScroll(hScroll, value); }
		}

		#endregion

		#region Events

		public event CancelNodeEventHandler BeforeSelect;
		public event NodeEventHandler AfterSelect;
		public event CancelNodeEventHandler BeforeExpand;
		public event NodeEventHandler AfterExpand;
		public event NodeEventHandler AfterCollapse;
		public event CancelNodeEventHandler BeforeCheck;
		public event NodeEventHandler AfterCheck;
		public event LabelEditEventHandler BeforeLabelEdit;
		public event LabelEditEventHandler AfterLabelEdit;

		public virtual bool OnBeforeSelect(Node node)
		{
			CancelNodeEventArgs e = new CancelNodeEventArgs(node);
			if (BeforeSelect != null)
				BeforeSelect(this, e);
			return !e.Cancel;
		}

		public virtual void OnAfterSelect(Node node)
		{
			if (AfterSelect != null)
				AfterSelect(this, new NodeEventArgs(node));
		}

		public virtual void OnAfterDeselect(Node node)
		{
		}

		/// <summary>
		/// Called once after each change of the selected nodes.
		/// </summary>
		public virtual void OnAfterSelectionChanged()
		{
		}

		/// <summary>
		/// Returns false when a BeforeExpand handler cancelled the expand.
		/// </summary>
		public virtual bool OnBeforeExpand(Node node)
		{
			CancelNodeEventArgs e = new CancelNodeEventArgs(node);
			if (BeforeExpand != null)
				BeforeExpand(this, e);
			return !e.Cancel;
		}

		public virtual void OnAfterExpand(Node node)
		{
			if (AfterExpand != null)
				AfterExpand(this, new NodeEventArgs(node));
		}

		public virtual void OnAfterCollapse(Node node)
		{
			if (AfterCollapse != null)
				AfterCollapse(this, new NodeEventArgs(node));
		}

		public virtual bool OnBeforeCheck(Node node)
		{
			CancelNodeEventArgs e = new CancelNodeEventArgs(node);
			if (BeforeCheck != null)
				BeforeCheck(this, e);
			return !e.Cancel;
		}

		public virtual void OnAfterCheck(Node node)
		{
			if (AfterCheck != null)
				AfterCheck(this, new NodeEventArgs(node));
		}

		/// <summary>
		/// Called when the mouse drags a selected node; the tree itself starts no drag-and-drop.
		/// </summary>
		protected virtual void StartDrag(StartDragEventArgs args)
		{
		}

		#endregion

		#region Update and layout

		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			if (updateCount > 0)
				updateCount--;
			if (updateCount == 0)
				StructureChanged();
		}

		internal void StructureChanged()
		{
			layoutDirty = true;
			if (updateCount == 0)
				Invalidate();
		}

		internal void NodeChanged(Node node)
		{
			StructureChanged();
		}

		/// <summary>
		/// Lays the displayed nodes out in rows: visible nodes whose ancestors are all visible and
		/// expanded.
		/// </summary>
		internal void EnsureLayout()
		{
			if (!layoutDirty)
				return;
			layoutDirty = false;
			rows.Clear();
			rowLevels.Clear();
			contentWidth = 0;
			LayoutNodes(nodes, 0, true);
			UpdateScrollBars();
		}

		private void LayoutNodes(NodeCollection collection, int level, bool shown)
		{
			int rowHeight = RowHeight;
			foreach (Node node in collection)
			{
				bool displayed = shown && node.Visible;
				if (displayed)
				{
					int x = TextOffset(node, level);
					int width = TextRenderer.MeasureText(node.Text, node.NodeFont ?? Font).Width + 4;
					node.NodeBounds = new Rectangle(x, rows.Count * rowHeight, width, rowHeight);
					contentWidth = Math.Max(contentWidth, x + width);
					rows.Add(node);
					rowLevels.Add(level);
				}
				else
					node.NodeBounds = Rectangle.Empty;
				LayoutNodes(node.Nodes, level + 1, displayed && node.IsExpanded);
			}
		}

		private int TextOffset(Node node, int level)
		{
			int x = level * Indent + Indent;
			if (EffectiveCheckStates(node) != CheckStates.None || HasTwoStateCheck(node))
				x += CheckSize + 3;
			if (imageList != null || node.Image != null)
				x += ImageSize + 3;
			return x;
		}

		private CheckStates EffectiveCheckStates(Node node)
		{
			switch (node.CheckStates)
			{
				case NodeCheckStates.Unchecked:
					return checkStates;
				case NodeCheckStates.ThreeStateCheck:
					return CheckStates.ThreeStateCheck;
				default:
					return CheckStates.None;
			}
		}

		private static bool HasTwoStateCheck(Node node)
		{
			return node.CheckStates == NodeCheckStates.Normal || node.CheckStates == NodeCheckStates.UncheckedCheck;
		}

		private void UpdateScrollBars()
		{
			if (updatingScrollBars)
				return;
			updatingScrollBars = true;
			try
			{
				Rectangle r = ClientRectangle;
				if (borderStyle != TreeBorderStyle.None)
					r.Inflate(-1, -1);
				int height = rows.Count * RowHeight;
				bool needV = height > r.Height;
				bool needH = contentWidth > r.Width - (needV ? vScroll.Width : 0);
				needV = height > r.Height - (needH ? hScroll.Height : 0);
				SetRange(vScroll, needV, height, r.Height - (needH ? hScroll.Height : 0), RowHeight);
				SetRange(hScroll, needH, contentWidth, r.Width - (needV ? vScroll.Width : 0), Indent);
			}
			finally
			{
				updatingScrollBars = false;
			}
		}

		private static void SetRange(ScrollBar bar, bool needed, int total, int view, int step)
		{
			if (!needed)
			{
				bar.Value = 0;
				bar.Visible = false;
				return;
			}
			view = Math.Max(1, view);
			bar.Minimum = 0;
			bar.Maximum = Math.Max(0, total - 1);
			bar.LargeChange = view;
			bar.SmallChange = step;
			bar.Value = Math.Min(bar.Value, Math.Max(0, total - view));
			bar.Visible = true;
		}

		private static void SetScroll(ScrollBar bar, int value)
		{
			if (!bar.Visible)
				return;
			int max = Math.Max(0, bar.Maximum - bar.LargeChange + 1);
			bar.Value = Math.Max(0, Math.Min(value, max));
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			layoutDirty = true;
			if (updateCount == 0)
				EnsureLayout();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			StructureChanged();
		}

		#endregion

		#region Navigation

		/// <summary>
		/// The first displayed node.
		/// </summary>
		public Node GetFirstNode()
		{
			EnsureLayout();
			return rows.Count > 0 ? rows[0] : null;
		}

		internal Node DisplayedNeighbour(Node node, int step)
		{
			EnsureLayout();
			int index = rows.IndexOf(node);
			if (index < 0)
				return null;
			index += step;
			return index >= 0 && index < rows.Count ? rows[index] : null;
		}

		public Node GetNodeAt(Point point)
		{
			return GetNodeAt(point.Y);
		}

		public Node GetNodeAt(int x, int y)
		{
			return GetNodeAt(y);
		}

		/// <summary>
		/// The node on the row at client y.
		/// </summary>
		public Node GetNodeAt(int y)
		{
			EnsureLayout();
			Rectangle area = DrawRectangle;
			if (y < area.Top || y >= area.Bottom)
				return null;
			int index = (y - area.Top + ScrollY) / RowHeight;
			return index >= 0 && index < rows.Count ? rows[index] : null;
		}

		/// <summary>
		/// Turns a point in node coordinates (as Node.Bounds gives) into client coordinates.
		/// </summary>
		public Point NodePointToClient(Point point)
		{
			Rectangle area = DrawRectangle;
			return new Point(point.X + area.Left - ScrollX, point.Y + area.Top - ScrollY);
		}

		public void ExpandAll()
		{
			BeginUpdate();
			try
			{
				ExpandAll(nodes);
			}
			finally
			{
				EndUpdate();
			}
		}

		private static void ExpandAll(NodeCollection collection)
		{
			foreach (Node node in new System.Collections.ArrayList(collection))
			{
				node.Expand();
				ExpandAll(node.Nodes);
			}
		}

		/// <summary>
		/// Expands the node's ancestors and scrolls the node into view.
		/// </summary>
		public void EnsureDisplayed(Node node)
		{
			if (node == null || node.TreeControl != this)
				return;
			ExpandParents(node);
			EnsureLayout();
			Rectangle bounds = node.NodeBounds;
			if (bounds.IsEmpty)
				return;
			Rectangle area = DrawRectangle;
			if (bounds.Top < ScrollY)
				ScrollY = bounds.Top;
			else if (bounds.Bottom > ScrollY + area.Height)
				ScrollY = bounds.Bottom - area.Height;
			if (!IgnoreEnsureDisplayedH)
			{
				if (bounds.Right > ScrollX + area.Width)
					ScrollX = Math.Min(bounds.Left - Indent, bounds.Right - area.Width);
				if (bounds.Left - Indent < ScrollX)
					ScrollX = bounds.Left - Indent;
			}
		}

		/// <summary>
		/// Scrolls so that node is the top row; scrollHorizontal also brings its text start into
		/// view, and expandParents first expands its ancestors.
		/// </summary>
		public void SetTopNode(Node node, bool scrollHorizontal, bool expandParents)
		{
			if (node == null || node.TreeControl != this)
				return;
			if (expandParents)
				ExpandParents(node);
			EnsureLayout();
			if (node.NodeBounds.IsEmpty)
				return;
			ScrollY = node.NodeBounds.Top;
			if (scrollHorizontal)
				ScrollX = node.NodeBounds.Left - Indent;
		}

		private static void ExpandParents(Node node)
		{
			List<Node> parents = new List<Node>();
			for (Node parent = node.Parent; parent != null; parent = parent.Parent)
				parents.Insert(0, parent);
			foreach (Node parent in parents)
				parent.Expand();
		}

		#endregion

		#region Selection

		public void SelectNode(Node node)
		{
			SelectNode(node, false, false);
		}

		/// <summary>
		/// Selects node after BeforeSelect. In Explorer mode shift selects the range from the last
		/// anchor and ctrl adds the node to the selection; otherwise the node is selected alone.
		/// </summary>
		public void SelectNode(Node node, bool shift, bool ctrl)
		{
			if (node == null || node.TreeControl != this)
				return;
			bool explorer = SelectMode == SelectMode.Explorer;
			if (!shift && !ctrl && selectedNodes.Count == 1 && selectedNodes[0] == node)
			{
				focusNode = node;
				return;
			}
			if (!OnBeforeSelect(node))
				return;
			if (explorer && shift && anchorNode != null && anchorNode.TreeControl == this)
			{
				EnsureLayout();
				int from = rows.IndexOf(anchorNode);
				int to = rows.IndexOf(node);
				if (from >= 0 && to >= 0)
				{
					ClearSelectionExcept(null);
					for (int i = Math.Min(from, to); i <= Math.Max(from, to); i++)
						selectedNodes.Add(rows[i]);
				}
				else
					ClearSelectionExcept(node);
			}
			else
			{
				if (!(explorer && ctrl))
					ClearSelectionExcept(node);
				anchorNode = node;
			}
			selectedNodes.Add(node);
			focusNode = node;
			Invalidate();
			OnAfterSelect(node);
			OnAfterSelectionChanged();
		}

		/// <summary>
		/// Deselects every node without raising OnAfterSelectionChanged.
		/// </summary>
		public void ClearSelection()
		{
			ClearSelectionExcept(null);
			Invalidate();
		}

		/// <summary>
		/// Deselects every node; OnAfterSelectionChanged follows when something was selected.
		/// </summary>
		public void DeselectAll()
		{
			bool any = selectedNodes.Count > 0;
			ClearSelection();
			if (any)
				OnAfterSelectionChanged();
		}

		private void ClearSelectionExcept(Node keep)
		{
			List<Node> old = new List<Node>();
			foreach (Node node in selectedNodes)
				if (node != keep)
					old.Add(node);
			foreach (Node node in old)
			{
				selectedNodes.Remove(node);
				OnAfterDeselect(node);
			}
		}

		private void DeselectByUser(Node node)
		{
			if (selectedNodes.Remove(node))
			{
				focusNode = node;
				Invalidate();
				OnAfterDeselect(node);
				OnAfterSelectionChanged();
			}
		}

		private void SelectByUser(Node node, Keys modifiers)
		{
			bool ctrl = (modifiers & Keys.Control) != 0;
			bool shift = (modifiers & Keys.Shift) != 0;
			if (SelectMode == SelectMode.Explorer && ctrl && !shift && node.IsSelected)
				DeselectByUser(node);
			else
				SelectNode(node, shift, ctrl);
			EnsureDisplayed(node);
		}

		/// <summary>
		/// Drops a node leaving the tree, and its descendants, from the selection, focus and label
		/// edit without events.
		/// </summary>
		internal void NodeRemoving(Node node)
		{
			if (labelEditNode != null && IsInSubtree(labelEditNode, node))
			{
				labelEditNode = null;
				if (editBox != null)
					editBox.Visible = false;
			}
			List<Node> removed = new List<Node>();
			foreach (Node selected in selectedNodes)
				if (IsInSubtree(selected, node))
					removed.Add(selected);
			foreach (Node selected in removed)
				selectedNodes.Remove(selected);
			if (focusNode != null && IsInSubtree(focusNode, node))
				focusNode = null;
			if (anchorNode != null && IsInSubtree(anchorNode, node))
				anchorNode = null;
			if (mouseDownNode != null && IsInSubtree(mouseDownNode, node))
				mouseDownNode = null;
			if (editCandidate != null && IsInSubtree(editCandidate, node))
				editCandidate = null;
			if (pendingSelect != null && IsInSubtree(pendingSelect, node))
				pendingSelect = null;
		}

		private static bool IsInSubtree(Node node, Node root)
		{
			for (; node != null; node = node.Parent)
				if (node == root)
					return true;
			return false;
		}

		#endregion

		#region Check boxes

		/// <summary>
		/// A click on a three-state box moves Unchecked, Checked, Mixed, Unchecked; a two-state box
		/// toggles, Mixed going to Checked.
		/// </summary>
		private void ToggleCheckByUser(Node node)
		{
			if (EffectiveCheckStates(node) == CheckStates.ThreeStateCheck)
			{
				switch (node.CheckState)
				{
					case CheckState.Unchecked:
						node.CheckState = CheckState.Checked;
						break;
					case CheckState.Checked:
						node.CheckState = CheckState.Mixed;
						break;
					default:
						node.CheckState = CheckState.Unchecked;
						break;
				}
			}
			else if (HasTwoStateCheck(node))
				node.CheckState = node.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
		}

		#endregion

		#region Label edit

		/// <summary>
		/// Raises BeforeLabelEdit, which may cancel or change the starting text, then shows the
		/// editor over the node.
		/// </summary>
		internal void BeginEditNode(Node node)
		{
			if (!LabelEdit || node.TreeControl != this)
				return;
			EndEditLabel(false);
			LabelEditEventArgs e = new LabelEditEventArgs(node, node.Text);
			if (BeforeLabelEdit != null)
				BeforeLabelEdit(this, e);
			if (e.Cancel)
				return;
			EnsureDisplayed(node);
			EnsureLayout();
			if (node.NodeBounds.IsEmpty)
				return;
			if (editBox == null)
			{
				editBox = new EditBox(this);
				editBox.Visible = false;
				Controls.Add(editBox);
			}
			Rectangle area = DrawRectangle;
			Point location = NodePointToClient(node.NodeBounds.Location);
			editBox.Font = node.NodeFont ?? Font;
			editBox.Bounds = new Rectangle(location.X, location.Y,
				Math.Max(80, Math.Min(node.NodeBounds.Width + 40, area.Right - location.X)), node.NodeBounds.Height);
			editBox.Text = e.Label ?? node.Text;
			labelEditNode = node;
			editBox.Visible = true;
			editBox.Focus();
			editBox.SelectAll();
		}

		/// <summary>
		/// Ends a running label edit. AfterLabelEdit gets the entered text, or null when cancel is
		/// true; unless it cancels, the node takes the label.
		/// </summary>
		public void EndEditLabel(bool cancel)
		{
			if (labelEditNode == null)
				return;
			Node node = labelEditNode;
			labelEditNode = null;
			string label = cancel ? null : editBox.Text;
			if (editBox.Focused)
				Focus();
			editBox.Visible = false;
			LabelEditEventArgs e = new LabelEditEventArgs(node, label);
			if (AfterLabelEdit != null)
				AfterLabelEdit(this, e);
			if (!e.Cancel && e.Label != null && node.TreeControl == this)
				node.Text = e.Label;
		}

		private void EditTimer_Tick(object sender, EventArgs e)
		{
			editTimer.Stop();
			Node node = editCandidate;
			editCandidate = null;
			if (node != null && node.IsSelected)
				BeginEditNode(node);
		}

		private sealed class EditBox : TextBox
		{
			private readonly TreeControl tree;

			public EditBox(TreeControl tree)
			{
				this.tree = tree;
				BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			}

			protected override bool IsInputKey(Keys keyData)
			{
				Keys key = keyData & Keys.KeyCode;
				return key == Keys.Enter || key == Keys.Escape || base.IsInputKey(keyData);
			}

			protected override void OnKeyDown(KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
				{
					e.Handled = true;
					tree.EndEditLabel(e.KeyCode == Keys.Escape);
					return;
				}
				base.OnKeyDown(e);
			}

			protected override void OnLostFocus(EventArgs e)
			{
				base.OnLostFocus(e);
				tree.EndEditLabel(false);
			}
		}

		#endregion

		#region Mouse and keyboard

		private Node HitTest(Point point, out HitPart part)
		{
			part = HitPart.None;
			Node node = GetNodeAt(point.Y);
			if (node == null)
				return null;
			int level = rowLevels[rows.IndexOf(node)];
			int x = point.X - DrawRectangle.Left + ScrollX;
			int glyphLeft = level * Indent;
			if (x >= glyphLeft && x < glyphLeft + Indent)
				part = node.Nodes.Count > 0 ? HitPart.Glyph : HitPart.Row;
			else if (x >= glyphLeft + Indent && x < glyphLeft + Indent + CheckSize + 2 &&
				(EffectiveCheckStates(node) != CheckStates.None || HasTwoStateCheck(node)))
				part = HitPart.Check;
			else
				part = HitPart.Row;
			return node;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (labelEditNode != null)
				EndEditLabel(false);
			if (CanFocus && !Focused && !ContainsFocus)
				Focus();
			HitPart part;
			Node node = HitTest(e.Location, out part);
			mouseDownNode = null;
			editCandidate = null;
			pendingSelect = null;
			editTimer.Stop();
			if (node != null && e.Button == MouseButtons.Left)
			{
				if (part == HitPart.Glyph)
				{
					if (CanUserExpandCollapse)
						node.Toggle();
				}
				else if (part == HitPart.Check)
					ToggleCheckByUser(node);
				else
				{
					bool onlySelected = selectedNodes.Count == 1 && selectedNodes[0] == node;
					// A press on one of several selected nodes keeps them for a drag; the node is
					// selected alone on release.
					if (node.IsSelected && selectedNodes.Count > 1 && ModifierKeys == Keys.None)
						pendingSelect = node;
					else
						SelectByUser(node, ModifierKeys);
					mouseDownNode = node;
					mouseDownPoint = e.Location;
					dragStarted = false;
					if (onlySelected && LabelEdit && AutoEdit && e.Clicks == 1 && ModifierKeys == Keys.None)
						editCandidate = node;
				}
			}
			else if (node != null && e.Button == MouseButtons.Right && !node.IsSelected)
				SelectByUser(node, Keys.None);
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (mouseDownNode != null && !dragStarted && e.Button == MouseButtons.Left)
			{
				Size drag = SystemInformation.DragSize;
				if (Math.Abs(e.X - mouseDownPoint.X) > drag.Width / 2 || Math.Abs(e.Y - mouseDownPoint.Y) > drag.Height / 2)
				{
					dragStarted = true;
					editCandidate = null;
					Node node = mouseDownNode;
					mouseDownNode = null;
					StartDrag(new StartDragEventArgs(node));
				}
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (pendingSelect != null && !dragStarted && pendingSelect.TreeControl == this)
				SelectByUser(pendingSelect, Keys.None);
			pendingSelect = null;
			if (editCandidate != null && !dragStarted && GetNodeAt(e.Y) == editCandidate)
				editTimer.Start();
			else
				editCandidate = null;
			mouseDownNode = null;
			base.OnMouseUp(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			editTimer.Stop();
			editCandidate = null;
			HitPart part;
			Node node = HitTest(e.Location, out part);
			if (node != null && part == HitPart.Row && e.Button == MouseButtons.Left &&
				DoubleClickExpand == ClickExpandAction.Toggle && CanUserExpandCollapse)
				node.Toggle();
			base.OnMouseDoubleClick(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			ScrollY -= e.Delta / 120 * MouseWheelUnits * RowHeight;
			base.OnMouseWheel(e);
		}

		/// <summary>
		/// Arrow, Home, End, Page keys move the selection (Shift extends it in Explorer mode); Left
		/// and Right, Add and Subtract collapse and expand; F2 starts a label edit.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (labelEditNode != null || (keyData & Keys.Alt) != 0)
				return base.ProcessDialogKey(keyData);
			EnsureLayout();
			Keys key = keyData & Keys.KeyCode;
			Keys modifiers = keyData & Keys.Modifiers;
			Node current = focusNode ?? SelectedNode;
			int index = current == null ? -1 : rows.IndexOf(current);
			int page = Math.Max(1, DrawRectangle.Height / RowHeight - 1);
			Node target = null;
			bool handled = true;
			switch (key)
			{
				case Keys.Up:
					target = index < 0 ? GetFirstNode() : DisplayedNeighbour(current, -1);
					break;
				case Keys.Down:
					target = index < 0 ? GetFirstNode() : DisplayedNeighbour(current, 1);
					break;
				case Keys.Home:
					target = GetFirstNode();
					break;
				case Keys.End:
					target = rows.Count > 0 ? rows[rows.Count - 1] : null;
					break;
				case Keys.PageUp:
					target = rows.Count > 0 ? rows[Math.Max(0, index - page)] : null;
					break;
				case Keys.PageDown:
					target = rows.Count > 0 ? rows[Math.Min(rows.Count - 1, Math.Max(0, index) + page)] : null;
					break;
				case Keys.Left:
					if (current == null)
						break;
					if (current.IsExpanded && current.Nodes.Count > 0 && CanUserExpandCollapse)
						current.Collapse();
					else
						target = current.Parent;
					break;
				case Keys.Right:
					if (current == null)
						break;
					if (!current.IsExpanded && current.Nodes.Count > 0 && CanUserExpandCollapse)
						current.Expand();
					else if (current.IsExpanded)
						target = DisplayedNeighbour(current, 1) != null && DisplayedNeighbour(current, 1).Parent == current ?
							DisplayedNeighbour(current, 1) : null;
					break;
				case Keys.Add:
					if (current != null && CanUserExpandCollapse)
						current.Expand();
					break;
				case Keys.Subtract:
					if (current != null && CanUserExpandCollapse)
						current.Collapse();
					break;
				case Keys.F2:
					if (SelectedNode != null)
						BeginEditNode(SelectedNode);
					break;
				default:
					handled = false;
					break;
			}
			if (target != null)
				SelectByUser(target, modifiers & Keys.Shift);
			return handled || base.ProcessDialogKey(keyData);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			EnsureLayout();
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			Rectangle area = DrawRectangle;
			int rowHeight = RowHeight;
			int first = ScrollY / rowHeight;
			g.SetClip(area);
			for (int i = first; i < rows.Count; i++)
			{
				int y = area.Top + i * rowHeight - ScrollY;
				if (y >= area.Bottom)
					break;
				PaintNode(g, rows[i], rowLevels[i], area.Left - ScrollX, y, rowHeight);
			}
			g.ResetClip();
			if (borderStyle != TreeBorderStyle.None)
				g.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
			base.OnPaint(e);
		}

		private void PaintNode(Graphics g, Node node, int level, int left, int y, int rowHeight)
		{
			int x = left + level * Indent;
			if (node.Nodes.Count > 0)
			{
				Rectangle box = new Rectangle(x + (Indent - 9) / 2, y + (rowHeight - 9) / 2, 8, 8);
				g.FillRectangle(SystemBrushes.Window, box);
				g.DrawRectangle(SystemPens.ControlDark, box);
				int midY = box.Top + 4;
				g.DrawLine(SystemPens.ControlText, box.Left + 2, midY, box.Right - 2, midY);
				if (!node.IsExpanded)
					g.DrawLine(SystemPens.ControlText, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
			}
			x += Indent;
			if (EffectiveCheckStates(node) != CheckStates.None || HasTwoStateCheck(node))
			{
				Rectangle check = new Rectangle(x, y + (rowHeight - CheckSize) / 2, CheckSize, CheckSize);
				if (node.CheckState == CheckState.Mixed)
					ControlPaint.DrawMixedCheckBox(g, check, ButtonState.Checked | ButtonState.Flat);
				else
					ControlPaint.DrawCheckBox(g, check, (node.Checked ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat);
				x += CheckSize + 3;
			}
			bool selected = selectedNodes.Contains(node);
			if (imageList != null || node.Image != null)
			{
				Image image = selected ? (node.SelectedImage ?? ListImage(node.SelectedImageIndex)) : null;
				image = image ?? node.Image ?? ListImage(node.ImageIndex);
				if (image != null)
					g.DrawImage(image, new Rectangle(x, y + (rowHeight - ImageSize) / 2, ImageSize, ImageSize));
			}
			Rectangle text = new Rectangle(left + node.NodeBounds.Left, y, node.NodeBounds.Width, rowHeight);
			Color foreColor = ForeColor;
			if (selected)
			{
				bool focused = Focused || ContainsFocus;
				Color back = focused ? SystemColors.Highlight : selectedNoFocusBackColor;
				using (Brush brush = new SolidBrush(back))
					g.FillRectangle(brush, text);
				if (focused)
					foreColor = SystemColors.HighlightText;
			}
			TextRenderer.DrawText(g, node.Text, node.NodeFont ?? Font, text, foreColor,
				TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
			if (node == focusNode && Focused)
				ControlPaint.DrawFocusRectangle(g, text);
		}

		private Image ListImage(int index)
		{
			return imageList != null && index >= 0 && index < imageList.Images.Count ? imageList.Images[index] : null;
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				editTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
