/*
 * Mirrors an outline model as a tree view and keeps the two in step. When the outline raises a
 * change, the control rebuilds at once, posts the rebuild through SyncInvoke, or delays it with a
 * 2-second timer; builds are also deferred while the control is not on screen. A rebuild merges
 * into the existing tree: BuildNode and SyncExistingNode mark tree nodes that still match outline
 * nodes, InsertNewNode adds the missing ones, and RefineNode then deletes every unmatched node.
 * After each build the text filter is reapplied and the selection is moved to the outline's active
 * node.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Threading;
using Crownwood.DotNetMagic.Controls;
using Wintellect.PowerCollections;

namespace Devart.Shell.Controls {

  public class TreeOutlineControl : CustomTreeView {

    IOutline outline;
    bool timerEnabled;
    /// <summary>
    /// Runs on a thread-pool thread, so its callback must hand the rebuild back to the UI through
    /// SyncInvoke.
    /// </summary>
    System.Threading.Timer timer;
    /// <summary>
    /// Set when a build was skipped because the control was hidden; OnPaint consumes it.
    /// </summary>
    bool updateWhenShown;
    bool isUnderVs;
    /// <summary>
    /// Starts true so the first UpdateTree call always builds.
    /// </summary>
    bool modified = true;
    string filter = string.Empty;
    OutlineNodesComparer comparer = new OutlineNodesComparer();

    public TreeOutlineControl(IOutline outline) {
      BorderStyle = Crownwood.DotNetMagic.Controls.TreeBorderStyle.None;
      DoubleClickExpand = ClickExpandAction.None;
      ImageList = ServiceManager.Images.ImageList;
      SetStyle(ControlStyles.DoubleBuffer, true);
      // Created stopped; OutlineChanged starts it only for delayed builds.
      timer = new System.Threading.Timer(timer_Tick, null, Timeout.Infinite, Timeout.Infinite);
      this.outline = outline;
      if (outline != null) {
        outline.OutlineChanged += OutlineChanged;
        outline.OutlineChanging += OutlineChanging;
      }
      // Cached once; under Visual Studio, keys are also routed through ProcessDialogKey and
      // immediate rebuilds are posted instead of run inline.
      isUnderVs = ServiceManager.Shell.IdeType == IdeType.VisualStudio;
      SelectedNoFocusBackColor = SystemColors.InactiveCaption;
    }

    public void RecreateHandle() {
      base.RecreateHandle();
    }

    public void SynchronizeDocumentOutline() {
      // BuildTree already synchronizes selection when it rebuilds, so the extra sync is needed
      // only when the tree was up to date.
      bool syncSelection = !modified;
      UpdateTree();
      if (syncSelection)
        SynchronizeSelection();
    }

    public void UpdateTree() {
      if (modified) {
        // Stops any pending delayed rebuild, since the forced build below makes it redundant.
        timer.Change(Timeout.Infinite, Timeout.Infinite);
        BuildTree(true);
      }
    }

    #region OutlineNodesComparer
    /// <summary>
    /// Used for two jobs at once: ordering tree nodes against an outline node by text position for
    /// a binary search, and remembering the closest node seen during that search.
    /// </summary>
    class OutlineNodesComparer : IComparer {

      Node nearest;

      public Node NearestNode {
        get { return nearest; }
      }

      public void Reset() {
        nearest = null;
      }

      /// <summary>
      /// Prefers the smaller vertical distance, then the smaller horizontal one; ties go to node2.
      /// For a target at (5,10), starts (3,10) and (5,12) give distances (2,0) and (0,2), so node1
      /// wins.
      /// </summary>
      public Node GetNearest(Node node1, Node node2, Point point) {
        TextSpan ts1 = ((TreeNodeValue)node1.Tag).Node.TextSpan;
        TextSpan ts2 = ((TreeNodeValue)node2.Tag).Node.TextSpan;
        Size dist1 = GetDistance(ts1.Start, point);
        Size dist2 = GetDistance(ts2.Start, point);
        return (dist1.Height < dist2.Height || (dist1.Height == dist2.Height && dist1.Width < dist2.Width)) ? 
          node1 : node2;
      }

      /// <summary>
      /// x is always a tree Node and y the IOutlineNode being searched for, matching the call in
      /// FindNodeByTextSpan.
      /// </summary>
      public int Compare(object x, object y) {
		    IOutlineNode node1 = ((TreeNodeValue)((Node)x).Tag).Node;
		    IOutlineNode node2 = (IOutlineNode)y;
        if (node1.Equals(node2))
          return 0;

        // Every comparison feeds the probed node into the running nearest choice, so a failed
        // search still leaves a best candidate.
        if (nearest != null)
          nearest = GetNearest(nearest, (Node)x, node2.TextSpan.Start);
        else
          nearest = (Node)x;

        // Orders by Top, then by Left within the same line.
        if (node1.TextSpan.Top == node2.TextSpan.Top)
          return node1.TextSpan.Left - node2.TextSpan.Left;
        return node1.TextSpan.Top - node2.TextSpan.Top;
      }

      Size GetDistance(Point p1, Point p2) {
        return new Size(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
      }
    }
    #endregion OutlineNodesComparer

    #region TreeNodeValue
    /// <summary>
    /// Attached as the Tag of every tree node built here; Matched is the mark that RefineNode reads
    /// to decide which nodes survive a rebuild.
    /// </summary>
    class TreeNodeValue {
		  public IOutlineNode Node;
		  public bool Matched;
      public bool IsGroup;

      public TreeNodeValue(IOutlineNode node) {
        Node = node;
        // New nodes start matched so RefineNode keeps them in the pass that created them.
        Matched = true;
      }

      public TreeNodeValue(IOutlineNode node, bool isGroup)
        : this(node) {
        IsGroup = isGroup;
      }
    }
    #endregion TreeNodeValue

    public event EventHandler TreeUpdated;

    public string Filter {
      get { return filter; }
      set {
        // Case-insensitive comparison, so changing only the letter case does not reapply the
        // filter.
        if (string.Compare(filter, value, true) != 0) {
          filter = value;
          ApplyFilter();
        }
      }
    }

    #region Private methods

    /// <summary>
    /// Resolves the parent chain first and searches only inside the parent's children; a null node,
    /// a node without a parent or an unresolved parent falls back to the root node.
    /// </summary>
    Node FindNode(IOutlineNode node) {
      if (node != null && node.Parent != null) {
        Node parentNode = FindNode(node.Parent);
        if (parentNode != null) {
          if (node.TextSpan != null)
            return FindNodeByTextSpan(node, parentNode);
          else
            return FindNodeByValue(node, parentNode);
        }
		  }
      return Nodes.Count > 0 ? Nodes[0] : null;
	  }

    /// <summary>
    /// Matches by reference and returns the parent itself when no child holds the node.
    /// </summary>
    static Node FindNodeByValue(IOutlineNode node, Node parentNode) {
      foreach (Node childNode in parentNode.Nodes) {
        if (((TreeNodeValue)childNode.Tag).Node == node)
          return childNode;
      }
      return parentNode;
    }

    Node FindNodeByTextSpan(IOutlineNode node, Node parentNode) {
      try {
        int index;
        // A positive result is taken as an exact hit at index; otherwise the comparer's nearest
        // node is refined below.
        if (Algorithms.BinarySearch(parentNode.Nodes, node, comparer, out index) > 0) {
          return parentNode.Nodes[index];
        }
        if (comparer.NearestNode != null) {
          Node nearestNode = comparer.NearestNode;
          Node compareResult = null;
          bool reverseComparison = true;
          // Walks toward the start of the siblings while each step yields a closer node, stopping
          // at the first one that is not closer.
          for (int i = comparer.NearestNode.Index; i >= 0; i--) {
            compareResult = comparer.GetNearest(nearestNode, comparer.NearestNode.Parent.Nodes[i], node.TextSpan.Start);
            if (compareResult == nearestNode)
              break;
            nearestNode = compareResult;
            reverseComparison = false;
          }
          // The forward walk runs only when the backward walk never replaced the candidate.
          if (reverseComparison) {
            for (int i = comparer.NearestNode.Index; i < comparer.NearestNode.Parent.Nodes.Count; i++) {
              compareResult = comparer.GetNearest(nearestNode, comparer.NearestNode.Parent.Nodes[i], node.TextSpan.Start);
              if (compareResult == nearestNode)
                break;
              nearestNode = compareResult;
            }
          }
          return nearestNode;
        }
      }
      finally {
        // Clears the nearest node so the next search does not inherit it.
        comparer.Reset();
      }
      return parentNode;
    }

    void BuildTree(bool forceBuild) {
      ToolWindowControl parentCtrl = Parent as ToolWindowControl;
      // Builds only when the control can take focus and its tool window, if any, is on screen,
      // unless the caller forces it.
      bool canBuild = (CanFocus && (parentCtrl == null || parentCtrl.IsOnScreen) || forceBuild);
      if (!canBuild) {
        updateWhenShown = true;
        return;
      }
      if (outline == null || outline.Root == null)
        return;
      BeginUpdate();
      try {
        IOutlineNode outlineRoot = outline.Root;
        // A childless outline root wipes the tree; otherwise the existing nodes are kept and
        // merged into.
        if (!outlineRoot.HasChildren)
          Nodes.Clear();
		    if (Nodes.Count == 0)
          Nodes.Add(new Node());
		    Node rootNode = Nodes[0];
        // The root tree node is reused and refreshed in place rather than recreated.
        rootNode.Tag = new TreeNodeValue(outlineRoot);
        rootNode.Text = outlineRoot.Text;
        rootNode.ImageIndex = rootNode.SelectedImageIndex = outlineRoot.ImageIndex;        
        if (outlineRoot.HasChildren) {
          int place = 0;
          BuildNode(outlineRoot, null, ref place, true);
          // Unmatched nodes left after BuildNode are removed here, which is what deletes outline
          // items that disappeared.
          if (rootNode.Nodes != null)
            RefineNode(rootNode);
          rootNode.Expand();
        }
 
        ApplyFilter();
        SynchronizeSelection();
      }
      finally {
        EndUpdate();
        // Cleared in finally, so even a failed build marks the tree as current and TreeUpdated
        // still fires.
        modified = false;
        OnTreeUpdated();
      }

    }

    void RefineNode(Node treeNode) {
      // Walks backwards so removals and replacements do not shift children still to be visited.
      for (int i = treeNode.Nodes.Count - 1; i >= 0; i--) {
        Node childNode = treeNode.Nodes[i];
        TreeNodeValue childNodeValue = (TreeNodeValue)childNode.Tag;
        if (childNodeValue.Matched) {
          // Resets the mark of each surviving node so the next build starts with everything
          // unmatched.
          childNodeValue.Matched = false;
          if (childNodeValue.IsGroup) {
            RefineNode(childNode);
            // A group left with one member is replaced by that member at the same index, so
            // one-item groups are never shown.
            if (childNode.Nodes.Count == 1) {
              // Delete single subnode
              treeNode.Nodes.RemoveAt(i);
              treeNode.Nodes.Insert(i, childNode.Nodes[0]);
            }
          }
        } else {
          childNode.Remove();
        }
      }
    }

    void BuildNode(IOutlineNode node, Node parentTreeNode, ref int place, bool refineList) {
      // A leaf outline node drops any stale tree children, except at the root, whose clearing
      // BuildTree handles.
      if (!node.HasChildren) {//should remove all children here as well
        if (parentTreeNode != Nodes[0])
          parentTreeNode.Nodes.Clear();
        return;
      }
      if (parentTreeNode == null)
        parentTreeNode = Nodes[0];
      foreach (IOutlineNode childNode in node.Nodes) {
        // Hidden nodes are skipped entirely; a HiddenChildren node is replaced by its own children
        // at this level.
        VisibilityState visibility = childNode.Visibility;
        if (visibility == VisibilityState.Hidden) {
          continue;
        }
        else if (visibility == VisibilityState.HiddenChildren && childNode.HasChildren) {
          // since we should show all children we want to process HiddenChildren node's children instead of the node itself
          foreach (IOutlineNode hiddenChildNode in childNode.Nodes) {
            // initiate a search among parentTreeNode children (with the index place)
            if (!SyncExistingNode(hiddenChildNode, parentTreeNode, ref place))
              InsertNewNode(hiddenChildNode, parentTreeNode, ref place); //create and insert a new node if we have not found a corresponding existing node
          }
        }
        else {
          // initiate a search among parentTreeNode children (with the index place)
          if (!SyncExistingNode(childNode, parentTreeNode, ref place)) {
            InsertNewNode(childNode, parentTreeNode, ref place); //create and insert a new node if we have not found a corresponding existing node
          }
        }
      }
    }

    /// <summary>
    /// Search for the node corresponding to the outlineNode among parentTreeNode children starting from the place index.
    /// If found syncronize it, else return false.
    /// </summary>
    /// <returns>True if we have found the corresponding node, if not - false</returns>
    bool SyncExistingNode(IOutlineNode outlineNode, Node parentTreeNode, ref int place) {

      // Nodes scanned without a match are marked unmatched; if a later node matches, place jumps
      // past them and RefineNode removes them.
      for (int i = place; i < parentTreeNode.Nodes.Count; i++) {
        Node childTreeNode = parentTreeNode.Nodes[i];
        TreeNodeValue childNodeValue = (TreeNodeValue)childTreeNode.Tag;
        // An equal plain node does not count as a match when the outline node now needs to sit
        // inside a group, so a group node is inserted instead.
        if (outlineNode.Equals(childNodeValue.Node) && (childNodeValue.IsGroup ||
          !IsGroupCandidate(outlineNode, parentTreeNode, childTreeNode))) { //if nodes are equal and if the outlineNode is not a group candidate
          childNodeValue.Matched = true;
          childNodeValue.Node = outlineNode; //if childNodeValue.Node == outlineNode it will not change anything
        } else {
          childNodeValue.Matched = false;
        }
        if (childNodeValue.IsGroup) { //this child is a group
          if (childNodeValue.Matched && IsSameGroup(outlineNode, childNodeValue.Node as IOutlineGroupNode)) { //if it is the needed group
            // New group members are placed after the group's last matched child.
            int groupPlace = GetGroupPlace(childTreeNode);
            if (!SyncExistingNode(outlineNode, childTreeNode, ref groupPlace)) //search for the corresponding node in the group
              InsertNewNode(outlineNode, childTreeNode, ref groupPlace);
            // place is not advanced, so following outline nodes of the same group can still land
            // in this group.
            return true;
          } else { //go to the next child in parentTreeNode
            // A group that is not the wanted one is stepped over and the search continues with the
            // next position.
            place += 1;
            return SyncExistingNode(outlineNode, parentTreeNode, ref place);
          }
        } else { //childTreeNode is not a group
          if (childNodeValue.Matched) { //if the childNode and the outlineNode are equal
            childTreeNode.ImageIndex = childTreeNode.SelectedImageIndex = childNodeValue.Node.ImageIndex;
            childTreeNode.Text = childNodeValue.Node.Text;

            //search among childTreeNode children for the outlineNode children
            int place2 = 0; 
            BuildNode(outlineNode, childTreeNode, ref place2, true);
            if (childTreeNode.Nodes != null) //we have some empty groups in the tree
              RefineNode(childTreeNode);
            // The next outline sibling is searched from just after this node, preserving order.
            place = i + 1; //sync the current node in parentTreeNode with the outlineNode
            return true;
          }
        }
      }//for
      return false;
    }

    /// <summary>
    /// True when the outline node belongs to a numbered group (GroupIndex above zero), the tree
    /// node is a plain node, and the parent is not already that group.
    /// </summary>
    bool IsGroupCandidate(IOutlineNode node, Node parentNode, Node currentNode) {
      IOutlineGroupNode outlineNode = node as IOutlineGroupNode;
      TreeNodeValue parentValue = (TreeNodeValue)parentNode.Tag;
      TreeNodeValue currentValue = (TreeNodeValue)currentNode.Tag;

      return (outlineNode != null && outlineNode.GroupIndex > 0 && !currentValue.IsGroup &&
        (!parentValue.IsGroup || !IsSameGroup(node, parentValue.Node as IOutlineGroupNode)));
    }

    bool IsSameGroup(IOutlineNode node, IOutlineGroupNode currentGroup) {
      IOutlineGroupNode outlineNode = node as IOutlineGroupNode;
      return (outlineNode != null && outlineNode.GroupIndex > 0 && outlineNode.GroupIndex == currentGroup.GroupIndex);
    }

    /// <summary>
    /// Returns the count of children up to and including the last matched one; for [matched,
    /// matched, unmatched] it returns 2, and with no match it returns 0.
    /// </summary>
    int GetGroupPlace(Node groupNode) {
      int count = groupNode.Nodes != null ? groupNode.Nodes.Count : 0;
      for (; count > 0; count--) {
        TreeNodeValue value = (TreeNodeValue)groupNode.Nodes[count - 1].Tag;
        if (value.Matched)
          break;
      }
      return count;
    }

    /// <summary>
    /// A wrapper group node is needed unless the parent tree node already represents the same
    /// GroupIndex.
    /// </summary>
    bool NeedAddGroupNode(IOutlineGroupNode node, Node parentNode) {
      IOutlineGroupNode existingParentGroup = ((TreeNodeValue)parentNode.Tag).Node as IOutlineGroupNode;
      return (node != null && node.GroupIndex > 0 && (existingParentGroup == null || existingParentGroup.GroupIndex != node.GroupIndex));
    }

    void InsertNewNode(IOutlineNode node, Node parentNode, ref int place) {
      if (parentNode == null)
        parentNode = Nodes[0];
      bool addGroupNode = NeedAddGroupNode(node as IOutlineGroupNode, parentNode);
      // A group wrapper shows GroupTitle; the outline node itself is then inserted inside it by
      // the recursive call below, where NeedAddGroupNode is false because the parent now has the
      // same group.
      Node newNode = new Node(addGroupNode ? ((IOutlineGroupNode)node).GroupTitle : node.Text);
      newNode.ImageIndex = newNode.SelectedImageIndex = node.ImageIndex;
      newNode.Tag = new TreeNodeValue(node, addGroupNode);
      // A position past the end appends.
      if (place >= parentNode.Nodes.Count)
        parentNode.Nodes.Add(newNode);
      else
        parentNode.Nodes.Insert(place, newNode);

      if (addGroupNode) {
        int groupPlace = 0;
        InsertNewNode(node, newNode, ref groupPlace);
      }
      else {
        if (node.HasChildren) {
          int childPlace = 0;
          foreach (IOutlineNode childNode in node.Nodes) {
            if (childNode.Visibility == VisibilityState.Visible) {
              // place runs ahead of the child count here, so each child in a new, empty node is
              // appended in outline order.
              childPlace++;
              InsertNewNode(childNode, newNode, ref childPlace);
            }
            else if (childNode.Visibility == VisibilityState.HiddenChildren && childNode.HasChildren) {
              // since we should show all children we want to process HiddenChildren node's children instead of the node itself
              foreach (IOutlineNode hiddenChildNode in childNode.Nodes) {
                childPlace++;
                InsertNewNode(hiddenChildNode, newNode, ref childPlace);
              }
            }
          }
        }
      }
      // Moves the caller's cursor past the node just inserted.
      place++;
    }

    void NavigateOutline() {
      // Uses the node under the current mouse position, including when reached from the Return
      // key.
      Node node = GetNodeAt(PointToClient(Control.MousePosition));
      if (node != null) {
        bool expandNode = true;
        if (outline != null) {
          IDocumentWindow docWindow = ServiceManager.Windows.GetWindowFromControl(outline as Control) as IDocumentWindow;
          if (docWindow != null)
            docWindow.Activate();
          // navigate and expand the node only if it has not available location
          expandNode = !outline.Navigate(((TreeNodeValue)node.Tag).Node);
        }
        if (expandNode)
          node.Toggle();
      }

    }

    #endregion Private methods

    #region Event Handlers

    protected override void OnDoubleClick(EventArgs e) {
      base.OnDoubleClick(e);
      NavigateOutline();
    }

    public override void OnAfterSelect(Node node) {
      // Only user selections made while focused are pushed to the outline; selections set by
      // SynchronizeSelection while unfocused are not echoed back.
      if (Focused && node.Tag != null) { // tag == null if we've collapsed all child nodes before doing it
        outline.Synchronize(((TreeNodeValue)node.Tag).Node);
        Refresh();
      }
      base.OnAfterSelect(node);
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      base.OnKeyDown(e);
      if (isUnderVs)
        ProcessDialogKey(e.KeyData);
      if (e.KeyCode == Keys.Return)
        NavigateOutline();
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      base.OnMouseDown(e);
      Node node = GetNodeAt(e.X, e.Y);
      // Selects on any mouse button, so a right click also moves the selection.
      if (node != null)
        SelectedNode = node;
    }

    protected override void OnPaint(PaintEventArgs e) {
      try {
        // The deferred build runs on the first paint that has a visible area, and its exceptions
        // are reported without stopping the paint.
        if (updateWhenShown && !e.Graphics.IsVisibleClipEmpty) {
          updateWhenShown = false;
          BuildTree(false);
        }
      }
      catch (Exception ex) {
        ServiceManager.HandleException(this, ex);
      }
      base.OnPaint(e);
    }

    void SynchronizeSelection() {
      if (outline != null) {
        IOutlineNode activeNode = outline.ActiveNode;
        Node selectedTreeNode = FindNode(activeNode);
        // Nodes hidden by the filter are not selected.
        if (selectedTreeNode != null && selectedTreeNode.Visible) {
          SelectedNode = selectedTreeNode;
          EnsureDisplayed(selectedTreeNode);
        }
      }
    }

    void OnBuildTree(object sender, EventArgs args) {
      BuildTree(false);
    }

    void timer_Tick(object state) {
      // A tick after OutlineChanging cleared the flag does nothing.
      if (timerEnabled) {
        timer.Change(Timeout.Infinite, Timeout.Infinite);
        // Marshals the rebuild to the UI thread because this callback runs on a pool thread.
        ServiceManager.SyncInvoke.BeginInvoke(new EventHandler(OnBuildTree), new object[] { this, EventArgs.Empty });
      }
      timerEnabled = false;
    }

    void OutlineChanged(IOutlineNode node, bool buildDelay, string errorMessage) {
      // Set before the error check, so a failed parse still leaves the tree marked stale for the
      // next UpdateTree.
      modified = true;
      if (!string.IsNullOrEmpty(errorMessage))
        return;
      if (!buildDelay) {
        if (ServiceManager.Shell.IdeType == IdeType.VisualStudio)
          ServiceManager.SyncInvoke.BeginInvoke(new EventHandler(OnBuildTree), new object[] { this, EventArgs.Empty });
        else {
          BuildTree(false);
        }
      }
      else if (buildDelay && !timerEnabled) {
        timerEnabled = true;
        timer.Change(2000, 2000);
      }
    }

    void OutlineChanging(IOutlineNode node) {
      // Cancels a pending delayed rebuild while the outline is being changed.
      timerEnabled = false;
    }

    void ApplyFilter() {
      BeginUpdate();
      try {
        // The filter is escaped, so it is a case-insensitive literal substring test; an empty
        // filter matches every node.
        Regex matchExpression = new Regex(".*" + Regex.Escape(filter) + ".*", RegexOptions.IgnoreCase);
        if (Nodes.Count > 0) {
          Node rootNode = Nodes[0];
          if (rootNode != null && rootNode.Nodes != null) {
            // The root node itself is never filtered, only its descendants.
            foreach (Node r in rootNode.Nodes)
              CheckFilterMatch(r, matchExpression);
          }
        }
      }
      finally {
        EndUpdate();
        if (SelectedNode != null)
          EnsureDisplayed(SelectedNode);
      }
    }

    bool CheckFilterMatch(Node node, Regex regex) {
      // A node stays visible when its own text matches or any descendant matches; the |= still
      // evaluates every child, so all descendants get their visibility updated. With filter "get",
      // a node "Class A" with child "GetName" stays visible.
      node.Visible = regex.IsMatch(node.Text);
      if (node.Nodes != null) {
        foreach (Node child in node.Nodes)
          node.Visible |= CheckFilterMatch(child, regex);
      }
      return node.Visible;
    }
    #endregion Event Handlers

    void OnTreeUpdated() {
      if (TreeUpdated != null)
        TreeUpdated(this, EventArgs.Empty);
    }

  }// TreeOutlineControl
}// Devart.Shell.Controls
