using System;

using Devart.Shell.Controls;
using Devart.Shell.Utils;

using System.Windows.Forms;
using System.Drawing;

using DevExpress.XtraBars;

namespace Devart.Shell {

	/// <summary>
	/// Represents Find Results control
	/// </summary>
	public class FindResultsControl : ToolWindowControl, IClipboardUser, ITextSearchProvider {

		private PopupMenu popupMenu;
		private BarManager barManager;
		private BarDockControl barDockControlTop;
		private Bar toolBar;
		private BarButtonItem biCopy;
		private BarButtonItem biGotoCurrent;
		private BarButtonItem biGotoPrev;
		private BarButtonItem biGotoNext;
		private BarButtonItem biClear;
		private StyledBarAndDockingController barAndDockingController;
		private ITextEditor edResults;
		private ITextMarker marker;
		/// <summary>
		/// Result lists keyed by document moniker, set by SetResults and emptied by ClearResults.
		/// </summary>
		private SearchResults results;
		/// <summary>
		/// Zero-based index of the result last navigated to, or -1 when none; it is reset whenever
		/// the text is rewritten or cleared.
		/// </summary>
		private int selectedLine = -1;

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (popupMenu != null) {
					popupMenu.Dispose();
					popupMenu = null;
				}
				if (barManager != null) {
					barManager.Dispose();
					barManager = null;
				}
			}
			base.Dispose(disposing);
		}

		public FindResultsControl() {

			InitializeComponent();
			InitializeStrings();
			InitEditor();
			MiscUtils.SetToolWindowControlLayout(this, edResults as Control);

			// images:
			barManager.Images = ServiceManager.Images.ImageList;

			biCopy.ImageIndex = ServiceManager.Images.GetImageIndex(7);
			biGotoCurrent.ImageIndex = ServiceManager.Images.GetImageIndex(60);
			biGotoPrev.ImageIndex = ServiceManager.Images.GetImageIndex(61);
			biGotoNext.ImageIndex = ServiceManager.Images.GetImageIndex(62);
			biClear.ImageIndex = ServiceManager.Images.GetImageIndex(63);

			InitPopupMenu();
			// Buttons start out matching the still-empty editor.
			UpdateToolBar();

			this.HelpKeyword = CommonHelpKeywords.FindTextResults;
		}

		public int Count {
			get {
				// Subtracts the header line and the footer line; for example, options, 3 results
				// and a footer make 5 lines and give 3. With fewer than two lines the result is
				// clamped to 0.
				int result = edResults.LinesCount - 2;
				return (result >= 0) ? result : 0;
			}
		}

		public void SetResults(SearchResults results, string searchOptions) {
			if (results == null) {
				return;
			}

			this.results = results;
			// The edits are grouped into one compound action, and the finally block closes it even
			// if appending throws.
			edResults.StartCompoundAction(string.Empty);
			try {
				edResults.Text = string.Empty;
				edResults.AppendText(searchOptions + Environment.NewLine);
				foreach (SearchResultList resList in results.Values) {
					foreach (ISearchResult item in resList) {
						edResults.AppendText(item.Description + Environment.NewLine);
					}
				}
				// The footer gets no trailing newline, so it stays the last line, which Count and
				// GetCurrentResultLine rely on.
				edResults.AppendText(results.Footer);
				if (Count > 0) {
					// Puts the caret on the first result line so Go To Location is available at
					// once.
					edResults.CaretPosition = new Point(0, 1);
				}
			} finally {
				edResults.FinishCompoundAction();
			}
			selectedLine = -1;
			UpdateToolBar();
		}

		public void BindResults(ISearchable target) {
			// Hands the target only the list for its own moniker, and only when some results are
			// shown.
			if (target != null && Count > 0 &&
				!string.IsNullOrEmpty(target.DocumentMoniker) && results.ContainsKey(target.DocumentMoniker)) {
				target.TrackResults(results[target.DocumentMoniker]);
			}
		}

		#region Commands

		#region PopupMenu

		private void InitPopupMenu() {
			popupMenu = new PopupMenu(barManager);
			// The true argument starts a new group, separating Clear and the navigation items from
			// Copy.
			popupMenu.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(biCopy),
				new LinkPersistInfo(biClear, true),
				new LinkPersistInfo(biGotoCurrent, true),
				new LinkPersistInfo(biGotoNext),
				new LinkPersistInfo(biGotoPrev)
			});
			popupMenu.Name = "popupMenu";

			barManager.SetPopupContextMenu(edResults as Control, popupMenu);
		}

		#endregion

		#region ToolBar

		private void UpdateToolBar() {
			// Go To Location needs the caret on a result line, Previous and Next need any result,
			// Clear needs more than one line, and Copy follows CanCopy.
			bool isEmptyResult = (Count == 0);
			biGotoCurrent.Enabled = !isEmptyResult && GetCurrentResultLine() > -1;
			biGotoPrev.Enabled = !isEmptyResult;
			biGotoNext.Enabled = !isEmptyResult;
			biClear.Enabled = edResults.LinesCount > 1;
			biCopy.Enabled = CanCopy;
		}

		#endregion

		#region Results

		/// <summary>
		/// Returns the index of the result on the current line, or -1
		/// </summary>
		private int GetCurrentResultLine() {
			if (edResults.CaretPosition.Y != 0 && edResults.CaretPosition.Y < edResults.LinesCount - 1) {
				return edResults.CaretPosition.Y - 1;
			}
			return -1;
		}

		private bool GotoCurrentResult() {
			int line = GetCurrentResultLine();
			// GotoResult runs only for a result line; otherwise false leaves a double-click
			// unhandled.
			return line > -1 &&	GotoResult(line);
		}

		private void GotoPrevResult() {
			// Wraps around: from index 0 or from no selection it goes to the last result, so with
			// Count 5 and selectedLine 0 it goes to 4.
			if (selectedLine < 1) {
				GotoResult(Count - 1);
			} else {
				GotoResult(selectedLine - 1);
			}
		}

		private void GotoNextResult() {
			// Wraps around: from the last result or from no selection it goes to index 0.
			if (selectedLine < 0 || selectedLine == Count - 1) {
				GotoResult(0);
			} else {
				GotoResult(selectedLine + 1);
			}
		}

		private void ClearResults() {
			// After clearing, Count is 0, so Previous and Next become disabled.
			results.Clear();
			results.ProcessedItemsCount = 0;
			edResults.Text = string.Empty;
			selectedLine = -1;
			UpdateToolBar();
		}

		private bool GotoResult(int index) {
			bool result = false;
			ISearchResult item = GetResultByIndex(index);
			// The index is stored even when the item is missing, Missed or cannot be opened, so
			// the next step and the marker still advance from it.
			selectedLine = index;

			if (item != null && item.State != SearchResultState.Missed) {
				ISearchable match = ActivateDocument(item.Moniker);
				if (match != null) {
					match.GoToResult(item);
					result = true;
				}
			}

			if (marker != null) {
				marker.Delete();
			}
			// The old marker is removed so only one triangle shows, placed at line index+1 to skip
			// the header.
			marker = edResults.Markers.Add(TextMarkerType.GutterTriangleRight, new TextSpan(0, selectedLine + 1, 0, selectedLine + 1));
			UpdateToolBar();

			(edResults as Control).Invalidate();
			(edResults as Control).Refresh();
			return result;
		}

		private ISearchResult GetResultByIndex(int index) {
			// Walks the lists in the same order SetResults wrote them, with i counting results in
			// earlier lists; for lists of 2 and 3 items, index 3 gives the second list's item 1.
			// An index past the end gives null.
			int i = 0;
			foreach (var items in results.Values) {
				if (index < (i + items.Count)) {
					return items[index - i];
				}
				i += items.Count;
			}
			return null;
		}

		/// <summary>
		/// Searches for a resource in the open documents/windows or 
		/// opens the document/window (if current was not found) with the found resource
		/// and navigates to this resource
		/// </summary>
		private ISearchable ActivateDocument(string moniker) {
			// The list for the moniker also carries the view and editor factory used to open the
			// document.
			var info = results[moniker];
			var doc = ServiceManager.Documents.CreateDocument(moniker, info.View, info.EditorFactoryId, false, null, null, null);
			if (doc == null) {
				return null;
			}
			// A document opened without a window gets one before its active view is read.
			if (doc.Window == null) {
				ServiceManager.Windows.CreateDocumentWindow(doc);
			}

			var activeProvider = doc.Window.ActiveView.Control as ITextSearchProvider;
			// Navigation fails when the active view exposes no text search provider or no search
			// target.
			if (activeProvider == null) {
				return null;
			}
			var match = activeProvider.SearchTarget;
			if (match != null) {
				// For a dependent document the parent window is activated first, then the
				// document's own window.
				if (doc is IDependedDocument) {
					((IDependedDocument)doc).ParentDocument.Window.Activate();
				}
				doc.Window.Activate();
			} else {
				return null;
			}
			return match as ISearchable;
		}

		#endregion

		#endregion

		#region IClipboardUser Members

		public bool CanCopy {
			get {
				var clipboardUser = edResults as IClipboardUser;
				// Copying is offered only while the editor has focus inside this control.
				if (clipboardUser == null || ActiveControl != edResults) {
					return false;
				}
				return clipboardUser.CanCopy;
			}
		}

		public void Copy() {
			var clipboardUser = edResults as IClipboardUser;
			if (clipboardUser != null) {
				clipboardUser.Copy();
			}
		}

		/// <summary>
		/// The editor is read-only, so cut and paste are never offered.
		/// </summary>
		public bool CanPaste {
			get {
				return false;
			}
		}

		public void Cut() {
			// do nothing
		}

		public bool CanCut {
			get {
				return false;
			}
		}

		public void Paste() {
			// do nothing
		}

		#endregion

		#region ITextSearchProvider Members

		public int ItemCount {
			get {
				// Item count and search target come from the editor's own search provider, or 0
				// and null when it has none.
				return (SearchTarget == null) ? 0 : SearchTarget.ItemCount;
			}
		}

		public ITextSearchProvider NextTarget {
			get { return null; }
		}

		public ITextSearchProvider SearchTarget {
			get {
				ITextSearchProvider target = edResults as ITextSearchProvider;
				return (target == null) ? null : target.SearchTarget;
			}
		}

		public void SetSearchFilter(string filter) {
			// do nothing
		}

		#endregion

		#region Init components

		private void InitEditor() {
			// The created editor must be both a Control and an ITextEditor, since it is used
			// through both.
			Control control = ServiceManager.TextEditors.CreateEditor(TextEditorType.Advanced) as Control;
			control.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			control.Font = WinUtils.FontCourier;
			control.Name = "edResults";
			control.Size = new System.Drawing.Size(272, 338);
			edResults = control as ITextEditor;

			// The editor's PopupMenuBar property is cleared here, and InitPopupMenu then attaches
			// this control's own menu.
			edResults.ReadOnly = true;
			((IPropertyProvider)edResults).SetProperty("PopupMenuBar", null);
			((IPropertyProvider)edResults).SetProperty("BorderVisible", false);
			// Set only where the editor supports the property.
			if (((IPropertyProvider)edResults).IsPropertySupported("SelectWordEnabled")) {
				((IPropertyProvider)edResults).SetProperty("SelectWordEnabled", false);
			}
			// Caret moves refresh the toolbar so Go To Location follows the current line.
			edResults.CaretPositionChanged += new EventHandler<CaretPositionChangedEventArgs>(edResults_CaretPositionChanged);
			edResults.MouseAction += new EventHandler<TextMouseEventArgs>(edResults_MouseAction);

			SuspendLayout();
			Controls.Add(control);
			ResumeLayout(false);
		}

		private void InitializeComponent() {
			barManager = new DevExpress.XtraBars.BarManager();
			toolBar = new DevExpress.XtraBars.Bar();
			biCopy = new DevExpress.XtraBars.BarButtonItem();
			biGotoCurrent = new DevExpress.XtraBars.BarButtonItem();
			biGotoPrev = new DevExpress.XtraBars.BarButtonItem();
			biGotoNext = new DevExpress.XtraBars.BarButtonItem();
			biClear = new DevExpress.XtraBars.BarButtonItem();
			barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			barAndDockingController = new Devart.Shell.Controls.StyledBarAndDockingController();
			((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.barAndDockingController)).BeginInit();
			this.SuspendLayout();
			// 
			// barManager
			// 
			this.barManager.AllowCustomization = false;
			this.barManager.AllowMoveBarOnToolbar = false;
			this.barManager.AllowQuickCustomization = false;
			this.barManager.AllowShowToolbarsPopup = false;
			this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
			this.toolBar});
			this.barManager.Controller = this.barAndDockingController;
			this.barManager.DockControls.Add(this.barDockControlTop);
			this.barManager.Form = this;
			this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
			this.biCopy,
			this.biGotoCurrent,
			this.biGotoPrev,
			this.biGotoNext,
			this.biClear});
			this.barManager.MaxItemId = 4;
			this.barManager.MenuAnimationType = DevExpress.XtraBars.AnimationType.Unfold;
			this.barManager.ShowScreenTipsInToolbars = true;
			// 
			// toolBar
			// 
			this.toolBar.BarName = "toolBar";
			this.toolBar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
			this.toolBar.DockCol = 0;
			this.toolBar.DockRow = 1;
			this.toolBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.toolBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.biGotoCurrent),
			new DevExpress.XtraBars.LinkPersistInfo(this.biGotoPrev, true),
			new DevExpress.XtraBars.LinkPersistInfo(this.biGotoNext),
			new DevExpress.XtraBars.LinkPersistInfo(this.biClear, true)});
			this.toolBar.OptionsBar.AllowQuickCustomization = false;
			this.toolBar.OptionsBar.DisableClose = true;
			this.toolBar.OptionsBar.DrawDragBorder = false;
			this.toolBar.OptionsBar.RotateWhenVertical = false;
			this.toolBar.OptionsBar.UseWholeRow = true;
			// 
			// biCopy
			// 
			this.biCopy.Id = 0;
			this.biCopy.Name = "biGotoCurrent";
			this.biCopy.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biCopy_ItemClick);
			this.biCopy.Caption = "&Copy";
			// 
			// biGotoCurrent
			// 
			this.biGotoCurrent.Id = 1;
			this.biGotoCurrent.Name = "biGotoCurrent";
			this.biGotoCurrent.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biGotoCurrent_ItemClick);
			this.biGotoCurrent.Caption = "&Go To Location";
			this.biGotoCurrent.Hint = "Go to the location on the current line";
			// 
			// biGotoPrev
			// 
			this.biGotoPrev.Id = 2;
			this.biGotoPrev.Name = "biGotoPrev";
			this.biGotoPrev.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biGotoPrev_ItemClick);
			this.biGotoPrev.Caption = "Go To &Previous Location";
			this.biGotoPrev.Hint = "Go to the previous location in the list";
			// 
			// biGotoNext
			// 
			this.biGotoNext.Id = 3;
			this.biGotoNext.Name = "biGotoNext";
			this.biGotoNext.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biGotoNext_ItemClick);
			this.biGotoNext.Caption = "Go To &Next Location";
			this.biGotoNext.Hint = "Go to the next location in the list";
			// 
			// biClear
			// 
			this.biClear.Id = 4;
			this.biClear.Name = "biClear";
			this.biClear.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biClear_ItemClick);
			this.biClear.Caption = "C&lear All";
			this.biClear.Hint = "Clear All";
			// 
			// barAndDockingController
			// 
			this.barAndDockingController.PaintStyleName = "Office2003";
			this.barAndDockingController.PropertiesBar.AllowLinkLighting = false;
			this.barAndDockingController.PropertiesBar.ScaleIcons = false;
			// 
			// FindResultsControl
			// 
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.Controls.Add(this.barDockControlTop);
			this.Name = "FindResultsControl";
			this.Size = new System.Drawing.Size(272, 360);
			((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.barAndDockingController)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Runs after InitializeComponent and replaces its fixed captions and hints with resource
		/// strings.
		/// </summary>
		private void InitializeStrings() {
			this.biCopy.Caption = ShellRes.FindResultsControl_biCopy_Caption;
			this.biGotoCurrent.Caption = ShellRes.FindResultsControl_biGotoCurrent_Caption;
			this.biGotoCurrent.Hint = ShellRes.FindResultsControl_biGotoCurrent_Hint;
			this.biGotoPrev.Caption = ShellRes.FindResultsControl_biGotoPrev_Caption;
			this.biGotoPrev.Hint = ShellRes.FindResultsControl_biGotoPrev_Hint;
			this.biGotoNext.Caption = ShellRes.FindResultsControl_biGotoNext_Caption;
			this.biGotoNext.Hint = ShellRes.FindResultsControl_biGotoNext_Hint;
			this.biClear.Caption = ShellRes.FindResultsControl_biClear_Caption;
			this.biClear.Hint = ShellRes.FindResultsControl_biClear_Hint;
		}

		#endregion

		private void biCopy_ItemClick(object sender, ItemClickEventArgs e) {
			Copy();
		}

		private void biGotoCurrent_ItemClick(object sender, ItemClickEventArgs e) {
			GotoCurrentResult();
		}

		private void biGotoPrev_ItemClick(object sender, ItemClickEventArgs e) {
			GotoPrevResult();
		}

		private void biGotoNext_ItemClick(object sender, ItemClickEventArgs e) {
			GotoNextResult();
		}

		private void biClear_ItemClick(object sender, ItemClickEventArgs e) {
			ClearResults();
		}

		private void edResults_MouseAction(object sender, TextMouseEventArgs e) {
			// A double-click goes to the result on the caret line and is marked handled only when
			// navigation succeeds.
			if (e.DoubleClick) {
				e.Handled = GotoCurrentResult();
			}
		}

		private void edResults_CaretPositionChanged(object sender, CaretPositionChangedEventArgs e) {
			UpdateToolBar();
		}

	}
}
