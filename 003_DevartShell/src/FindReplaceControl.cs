/*
 * Hosts the Find and Replace tool window: MRU combo boxes, option check boxes and action buttons
 * whose layout and enabled state change across four search modes (find, find in files, replace,
 * replace in files). Two parallel sets of state are kept, each made of options, pattern and
 * look-in place: one for in-document search and one for search in files, and the current mode
 * decides which set the controls show and update. The sorted list lookInPlaces maps each available
 * LookInPlace to its provider and is rebuilt by UpdateProviders whenever documents, windows,
 * projects or the selection change; UpdateTarget hands the provider for the chosen place to
 * FindReplaceHelper, which runs the searches. Options and MRU lists are read from and written to
 * the current user's registry, and can also be exported to and imported from XML. A modified flag
 * records any change since Modified was last read, and the cached Regex is cleared whenever the
 * find text or a regex-affecting option changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using Devart.Shell.Controls;
using Devart.Shell.Utils;
using DevExpress.Data;
using DevExpress.Skins;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using RibbonButtonItem = DevExpress.XtraBars.BarButtonItem;
using Button = DevExpress.XtraEditors.SimpleButton;
using RibbonPopupMenu = DevExpress.XtraBars.PopupMenu;
using RibbonCheckButton = DevExpress.XtraEditors.CheckEdit;
using Label = System.Windows.Forms.Label;
using Devart.Common;
using Microsoft.Win32;
using Devart.Shell.Utils;
using System.Xml;

namespace Devart.Shell
{
  /// <summary>
  /// Represents a <b>Find and Replace toolwindow.</b>
  /// </summary>

  public class FindReplaceControl : ToolWindowControl
  {
    #region Private constants

    /// <summary>
    /// Value names under the Find And Replace tool window key; each "sif" name holds the
    /// search-in-files counterpart of the plain one. The same names are used as element names by
    /// the XML load and save methods.
    /// </summary>
    private const string OptionsKey = "Options";
    private const string SifOptionsKey = "sifOptions";
    private const string LastUsedPatternIndexKey = "LastUsedPatternIndex";
    private const string PatternKey = "Pattern";
    private const string SifPatternKey = "sifPattern";
    private const string LookInKey = "LookIn";
    private const string SifLookInKey = "sifLookIn";
    private const string FindWhatKey = "FindWhats";
    private const string ReplaceWithKey = "ReplaceWith";
    /// <summary>
    /// Value names for the MRU lists kept under the MRU Lists subkey.
    /// </summary>
    private const string MruFileFilter = "FileFilter";
    private const string MruFindWhat = "Find What";
    private const string MruReplaceWith = "Replace With";
    private const string FindAndReplace = "Find And Replace";
    private const string DirectoryNamedSets = "DirectoryNamedSets";
    /// <summary>
    /// Both path fragments end in a backslash, so RegistryRoot + fragment + FindAndReplace forms a
    /// full subkey path.
    /// </summary>
    private const string ToolWindowsKey = "Tool Windows\\";
    private const string MruListsKey = "MRU Lists\\";

    /// <summary>
    /// Named directory sets whose name is longer than this are not written as subkeys by
    /// SaveOptions.
    /// </summary>
    private const int RegistryKeyNameMaxLength = 255;
    /// <summary>
    /// Bit set in a pattern popup item's Tag to mark items that wrap the current selection in a
    /// prefix and a suffix rather than inserting one string; the remaining bits are an index into
    /// PatternBuilder.RegexStrings.
    /// </summary>
    private const int RegexFlag = 0x8000;
    /// <summary>
    /// System metric indices passed to GetSystemMetrics to read the sizing frame width and height,
    /// which AdjustSize adds to the floating window size.
    /// </summary>
    private const int SM_CXFRAME = 32;
    private const int SM_CYFRAME = 33;

    #endregion

    #region Private members

    /// <summary>
    /// Computed by AdjustSize and returned by FloatingSize.
    /// </summary>
    private Size floatingFormSize = Size.Empty;
    private ToolTip toolTip;
    private Label lbFileTypes;
    private CheckEdit chkIncludeSubFolders;
    private MRUEdit cbFileTypes;
    private RibbonPopupMenu regexPopup;
    private RibbonButtonItem biRegex_AnySingleCharacter;
    private RibbonButtonItem biRegex_ZeroOrMore;
    private RibbonButtonItem biRegex_OneOrMore;
    private RibbonButtonItem biRegex_BeginningOfLine;
    private RibbonButtonItem biRegex_EndOfLine;
    private RibbonButtonItem biRegex_BeginningOfWord;
    private RibbonButtonItem biRegex_EndOfWord;
    private RibbonButtonItem biRegex_LineBreak;
    private RibbonButtonItem biRegex_AnyOneCharacterInTheSet;
    private RibbonButtonItem biRegex_AnyOneCharacterNotInTheSet;
    private RibbonButtonItem biRegex_Or;
    private RibbonButtonItem biRegex_ESC;
    private RibbonButtonItem biRegex_TagExpression;
    private RibbonButtonItem biRegex_Identifier;
    private RibbonButtonItem biRegex_QuotedString;
    private RibbonButtonItem biRegex_SpaceOrTab;
    private RibbonButtonItem biRegex_Integer;
    private RibbonPopupMenu wildcardPopup;
    private RibbonButtonItem biWC_AnyCharacter;
    private RibbonButtonItem biWC_AnySingleCharacter;
    private RibbonButtonItem biWC_AnySingleDigit;
    private RibbonButtonItem biWC_AnyOneCharacterInTheSet;
    private RibbonButtonItem biWC_AnyOneCharacterNotInTheSet;
    private RibbonButtonItem biWC_ESC;
    private CheckEdit chkKeepOpen;
    private CheckEdit chkFileNamesOnly;
    private Button btnPatternListReplace;
    private RibbonButtonItem biRegexReplace_FindWhat;
    private RibbonPopupMenu replaceRegexPopup;
    private RibbonButtonItem biRegexReplace_TE1;
    private RibbonButtonItem biRegexReplace_TE2;
    private RibbonButtonItem biRegexReplace_TE3;
    private RibbonButtonItem biRegexReplace_TE4;
    private RibbonButtonItem biRegexReplace_TE5;
    private RibbonButtonItem biRegexReplace_TE6;
    private RibbonButtonItem biRegexReplace_TE7;
    private RibbonButtonItem biRegexReplace_TE8;
    private RibbonButtonItem biRegexReplace_TE9;
    private DevExpress.XtraBars.BarDockControl barDockControlBottom;
    private DevExpress.XtraBars.BarDockControl barDockControlLeft;
    private DevExpress.XtraBars.BarDockControl barDockControlRight;
    private Button btnChooseFolder;
    private Button btnMark;
    private MRUEdit cbFind;
    private MRUEdit cbReplace;
    private Label lbFind;
    private Label lbReplace;
    private CheckEdit chkCase;
    private CheckEdit chkWord;
    private CheckEdit chkUse;
    private ExpandableControl exResultOptions;
    private ExpandableControl exFindOptions;
    private Button btnFind;
    private Button btnFindAll;
    private Button btnReplace;
    private Button btnReplaceAll;
    private Button btnPatternListFind;
    private ComboBoxEdit cbLookIn;
    private Label lbLookIn;
    private CheckEdit chkSearchUp;
    private CheckEdit chkSearchHidden;
    private ComboBoxEdit cbUse;
    private DevExpress.XtraBars.BarManager barManager;
    private DevExpress.XtraBars.BarDockControl barDockControlTop;
    private DevExpress.XtraBars.Bar searchTools;
    private BarDropDownItem biSwitchFind;
    private RibbonPopupMenu findPopup;
    private RibbonButtonItem biFind;
    private RibbonButtonItem biFindInFiles;
    private BarDropDownItem biSwitchReplace;
    private RibbonPopupMenu replacePopup;
    private RibbonButtonItem biReplace;
    private RibbonButtonItem biReplaceInFiles;
    private StyledBarAndDockingController barAndDockingController;
    private PanelControl pnMain;
    private System.ComponentModel.Container components;

    /// <summary>
    /// Captured once in the constructor as the widest action button; AdjustControls gives every
    /// visible action button this size.
    /// </summary>
    private Size buttonSize;
    private SearchMode searchMode;
    /// <summary>
    /// Set as an out value by PatternBuilder.MakeRegexPattern while the Regex getter builds a regex
    /// pattern; ReplaceWith reads it.
    /// </summary>
    private int taggedExpCount;
    /// <summary>
    /// Cached compiled search expression; null means the Regex getter must build it again.
    /// </summary>
    private Regex regex;
    /// <summary>
    /// In-document options; sifOptions below holds the search-in-files options. The check boxes are
    /// copied into whichever set matches the current mode.
    /// </summary>
    private TextSearchOptions options;
    private TextSearchOptions sifOptions;
    /// <summary>
    /// Only assigned in Shell_IdeClosing; SaveOptions writes these values as the stored look-in
    /// places.
    /// </summary>
    private LookInPlace toStoreLookIn;
    private LookInPlace toStoreSifLookIn;
    /// <summary>
    /// Set after the panel first becomes visible, so pnMain_VisibleChanged initialises the controls
    /// only once.
    /// </summary>
    private bool loaded;
    /// <summary>
    /// Cleared while UpdateLookInList rewrites the combo, so cbLookIn_EditValueChanged does not
    /// store the transient text as the user's choice.
    /// </summary>
    private bool canChangeLookIn;
    /// <summary>
    /// The target whose TargetSelectionChanged event currently carries selectionChangedHandler;
    /// ChangeActiveTarget moves the subscription when the target changes.
    /// </summary>
    private ISearchable lastActiveTarget;
    private EventHandler selectionChangedHandler;
    private SearchPattern pattern = SearchPattern.Simple;
    private SearchPattern sifPattern = SearchPattern.Simple;
    /// <summary>
    /// Defaults used until LoadOptions reads stored values: the selection for in-document search
    /// and the current project for search in files.
    /// </summary>
    private LookInPlace lookIn = LookInPlace.Selection;
    private LookInPlace sifLookIn = LookInPlace.CurrentProject;
    /// <summary>
    /// The look-in text remembered by StoreLookIn when the search-in-files place was a directory;
    /// empty otherwise.
    /// </summary>
    private string sifLookInDirectory = string.Empty;
    /// <summary>
    /// Keys are LookInPlace values and values are their providers (the active target for Selection,
    /// the current project for CurrentProject, null for Nothing). Its sorted key order sets the
    /// order of the look-in combo items and the last fallback of DefaultLookIn.
    /// </summary>
    private SortedList lookInPlaces = new SortedList();
    /// <summary>
    /// Starts true so the first read of Modified reports a change.
    /// </summary>
    private bool modified = true;
    /// <summary>
    /// Keyed by look-in text. A non-null value is a named set's list of directories; a null value
    /// marks a plain directory text that was used or restored and is listed and saved by name only.
    /// </summary>
    private Dictionary<string, string[]> namedSets = new Dictionary<string, string[]>();

    #endregion

    #region Construction

    /// <summary>
    /// Constructs <b>FindReplaceControl</b> object.
    /// </summary>
    public FindReplaceControl()
    {
      // InitializeStrings then replaces the designer texts with resource strings, and
      // InitializeContextMenuItemsInfo tags the pattern popup items.
      InitializeComponent();
      InitializeStrings();
      InitializeContextMenuItemsInfo();

      // Read after InitializeStrings has set the button texts, since the action buttons are
      // AutoSize.
      buttonSize = ButtonSize;

      btnPatternListFind.Font = WinUtils.FontCourier;
      btnPatternListReplace.Font = WinUtils.FontCourier;
      // The folder and pattern buttons are made square, as tall as a combo box.
      btnChooseFolder.Size = btnPatternListFind.Size = btnPatternListReplace.Size = new Size(cbFileTypes.Height, cbFileTypes.Height);

      // CurrentPattern casts cbUse.SelectedIndex straight to SearchPattern, so the item order here
      // has to line up with that enum's numbering.
      cbUse.Properties.Items.Add(GlossaryRes.RegularExpressions);
      cbUse.Properties.Items.Add(GlossaryRes.Wildcards);

      cbUse.SelectedIndex = 0;

      chkFileNamesOnly.Location = new Point(16, 21);
      chkKeepOpen.Location = new Point(16, chkFileNamesOnly.Top + chkFileNamesOnly.Height + 5);

      // Fills the file type list, whose first item is always "*.*", before index 0 is selected.
      SetDefaultFileFilter();
      cbFileTypes.SelectedIndex = 0;

      // Unsubscribed in Dispose.
      ServiceManager.VisualStyle.StyleChanged += VisualStyleChanged;
      SetupVisualStyles();

      // Runs after cbUse has its items, because LoadOptions sets cbUse.SelectedIndex.
      LoadOptions();

      barManager.Images = ServiceManager.Images.ImageList;
      // The four mode items take images from the shared image list; UpdateToolBar copies these
      // indices onto the split buttons and the switch handlers compare them to choose a mode, so
      // they must be set before UpdateToolBar.
      biFind.ImageIndex = ServiceManager.Images.GetImageIndex(12);
      biReplace.ImageIndex = ServiceManager.Images.GetImageIndex(13);
      biFindInFiles.ImageIndex = ServiceManager.Images.GetImageIndex(14);
      biReplaceInFiles.ImageIndex = ServiceManager.Images.GetImageIndex(15);
      UpdateToolBar();

      // Kept in a field so the same delegate can be removed from one target and added to another
      // by ChangeActiveTarget, and invoked directly by UpdateProviders.
      selectionChangedHandler = new EventHandler(SelectionChanged);

      ServiceManager.Shell.IdeClosing += Shell_IdeClosing;
      ServiceManager.Documents.DocumentActivated += Documents_DocumentActivated;
      ServiceManager.Documents.DocumentClosed += Documents_DocumentClosed;
      ServiceManager.TextEditors.ActiveEditorChanged += ActiveTargetChanged;
      ServiceManager.Windows.WindowActiveViewChanged += Windows_WindowActiveViewChanged;
      ServiceManager.Windows.WindowActivated += Windows_WindowActivated;
      // Project events are subscribed only when the project service is already loaded.
      if (ServiceManager.IsServiceLoaded(typeof(IProjectService)))
      {
        ServiceManager.Projects.ProjectAdded += Projects_ProjectEventsHandler;
        ServiceManager.Projects.ProjectRemoved += Projects_ProjectEventsHandler;
      }

      HelpKeyword = CommonHelpKeywords.FindReplaceForm;
      // The FindNext command is routed to the Find Next button through FindNext_Invoke and
      // FindNext_Update.
      RegisterCommandHandlers("FindNext", "Standard", new CommandHandler(FindNext_Invoke), new CommandHandler(FindNext_Update));
    }

    #endregion


    #region IToolWindowControl Members

    /// <summary>
    /// The size computed by the last AdjustSize call.
    /// </summary>
    public override Size FloatingSize
    {
      get { return floatingFormSize; }
    }

    #endregion

    #region Handler private methods

    /// <summary>
    /// The setter replaces the text only with a non-empty value. An empty value keeps the current
    /// text, except that when the box is empty and the MRU list has items the first (most recent)
    /// item is shown.
    /// </summary>
    internal string FindWhat
    {
      get
      {
        return cbFind.Text;
      }
      set
      {
        if (value != string.Empty)
        {
          cbFind.Text = value;
        }
        else
        {
          if (cbFind.Properties.Items.Count > 0 &&
            cbFind.Text == string.Empty)
            cbFind.Text = cbFind.Properties.Items[0].ToString();
        }
      }
    }
    /// <summary>
    /// For a Simple pattern the replacement text goes through PatternBuilder.MakeReplacePattern
    /// using taggedExpCount as last set by the Regex getter; regex and wildcard replacements are
    /// returned as typed.
    /// </summary>
    internal string ReplaceWith
    {
      get
      {
        string str = cbReplace.Text;
        if (CurrentPattern == SearchPattern.Simple && !string.IsNullOrEmpty(str))
        {
          str = PatternBuilder.MakeReplacePattern(str, taggedExpCount);
        }
        return str;
      }
    }
    /// <summary>
    /// Read-and-clear: the finally block runs after the return value has been taken, so the caller
    /// gets the previous value and the flag is false afterwards. A second read returns false unless
    /// some handler set it again.
    /// </summary>
    internal bool Modified
    {
      get
      {
        try
        {
          return modified;
        }
        finally
        {
          modified = false;
        }
      }
    }
    /// <summary>
    /// Joins the labels of the active options with ", ", adding the separator only once the builder
    /// is non-empty. With only CaseSensitive and WholeWord set and the file type box disabled, the
    /// result is the case-sensitive label, ", ", then the whole-word label. UseWildcards
    /// contributes the selected cbUse text, and an enabled file type box adds its selection in
    /// double quotes.
    /// </summary>
    public string FormatOptions()
    {
      StringBuilder result = new StringBuilder(128);
      TextSearchOptions tempOptions = CurrentOptions;
      if ((tempOptions & TextSearchOptions.IncludeSubFolder) != 0)
      {
        result.AppendFormat(result.Length == 0 ? "{0}" : ", {0}", ShellSR.InclideSubfolder);
      }
      if ((tempOptions & TextSearchOptions.FileNamesOnly) != 0)
      {
        result.AppendFormat(result.Length == 0 ? "{0}" : ", {0}", ShellSR.FileNamesOnly);
      }
      if ((tempOptions & TextSearchOptions.CaseSensitive) != 0)
      {
        result.AppendFormat(result.Length == 0 ? "{0}" : ", {0}", ShellSR.CaseSensitive);
      }
      if ((tempOptions & TextSearchOptions.WholeWord) != 0)
      {
        result.AppendFormat(result.Length == 0 ? "{0}" : ", {0}", ShellSR.WholeWordsOnly);
      }
      if ((tempOptions & TextSearchOptions.UseWildcards) != 0)
      {
        result.AppendFormat(result.Length == 0 ? "{0}" : ", {0}", cbUse.SelectedItem.ToString());
      }
      if (cbFileTypes.Enabled)
      {
        result.AppendFormat(result.Length == 0 ? "{0}" : ", {0}", "\"" + cbFileTypes.SelectedItem.ToString() + "\"");
      }
      return result.ToString();
    }
    /// <summary>
    /// Layout and buttons are recomputed only when the mode changes, but the active target and
    /// providers are refreshed on every call, and the tooltips are created again each time.
    /// </summary>
    internal void InitSearch(SearchMode mode)
    {
      if (searchMode != mode)
      {
        searchMode = mode;
        AdjustControls();
        AdjustSize();
        UpdateButtons();
      }
      ChangeActiveTarget();
      UpdateProviders();

      CreateHints();
    }
    /// <summary>
    /// Releases the current search target, then writes options and MRU lists to the registry.
    /// </summary>
    internal void Close()
    {
      if (FindReplaceHelper.SearchTarget != null)
      {
        FindReplaceHelper.SearchTarget.Release();
      }
      this.SaveOptions();
    }
    /// <summary>
    /// Compares by reference; returns true and refreshes the buttons only when the target changed.
    /// </summary>
    internal bool UpdateTarget(ISearchable oldTarget, ISearchable newTarget)
    {
      bool result = !(oldTarget == newTarget);
      if (result)
      {
        UpdateButtons();
      }
      return result;
    }
    /// <summary>
    /// Inverse of GetLookIn. Directory maps to the remembered directory text, or to the combo's
    /// current text when none is remembered; Nothing and any other value map to an empty string.
    /// </summary>
    internal string GetLookInItem(LookInPlace place)
    {
      switch (place)
      {
        case LookInPlace.CurrentDocument:
          return GlossaryRes.LookInPlaceCurrentDocument;
        case LookInPlace.CurrentWindow:
          return GlossaryRes.LookInPlaceCurrentWindow;
        case LookInPlace.Selection:
          return GlossaryRes.LookInPlaceSelection;
        case LookInPlace.AllOpenDocuments:
          return GlossaryRes.LookInPlaceAllOpenDocuments;
        case LookInPlace.CurrentProject:
          return GlossaryRes.LookInPlaceCurrentProject;
        case LookInPlace.Directory:
          return string.IsNullOrEmpty(sifLookInDirectory) ? cbLookIn.Text : sifLookInDirectory;
      }
      return string.Empty;
    }
    #endregion

    /// <summary>
    /// TryGetService returns null when the visual style service is no longer available, so the
    /// unsubscribe is skipped in that case.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        IVisualStyleService vss = ServiceManager.TryGetService<IVisualStyleService>();
        if (vss != null)
        {
          vss.StyleChanged -= VisualStyleChanged;
        }

        if (barManager != null)
        {
          barManager.Dispose();
          barManager = null;
        }

        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }
    /// <summary>
    /// While any drop-down list is open the key is left to the popup and the base preview is not
    /// called. Escape hides the window only when it floats; Enter moves focus to the find box and
    /// runs Find All in FindInFiles mode or Find Next otherwise, and then still passes the key to
    /// the base method.
    /// </summary>
    protected override bool ProcessKeyPreview(ref Message m)
    {
      if (cbFind.IsPopupOpen || cbReplace.IsPopupOpen || cbLookIn.IsPopupOpen)
      {
        return false;
      }
      if (m.Msg == NativeMethods.WM_KEYDOWN)
      {
        if (FindReplaceHelper.FindReplaceWindow.IsFloating && (int)m.WParam == (int)Keys.Escape)
        {
          FindReplaceHelper.FindReplaceWindow.Visible = false;
          return true;
        }
        if ((int)m.WParam == (int)Keys.Enter)
        {
          cbFind.Select();
          if (btnFindAll.Enabled && searchMode == SearchMode.FindInFiles)
          {
            FindAllClicked(btnFindAll, EventArgs.Empty);
          }
          else if (btnFind.Enabled)
          {
            FindClicked(btnFind, EventArgs.Empty);
          }
        }
      }

      return base.ProcessKeyPreview(ref m);
    }
    /// <summary>
    /// Default options: include sub-folders and scroll the document, plus search hidden text when
    /// the shell feature asks for it by default.
    /// </summary>
    private static TextSearchOptions GetDefaultOptions()
    {
      TextSearchOptions options = TextSearchOptions.IncludeSubFolder | TextSearchOptions.ScrollIDocument;
      if (ServiceManager.GetService<IShell>().InitParameters.Features.SearchHiddenTextByDefault)
        options |= TextSearchOptions.SearchHidden;
      return options;
    }
    private static SearchPattern GetDefaultSearchPattern()
    {
      return SearchPattern.Simple;
    }
    private static int GetDefaultUseBoxIndex()
    {
      return (int)SearchPattern.Simple;
    }

    /// <summary>
    /// Resets both option sets and patterns to defaults; the live control is updated only if the
    /// tool window's control has been created. The registry is written in either case, with a null
    /// key so SaveOptionsToRegistry opens and closes its own.
    /// </summary>
    public static void ResetOptions()
    {
      FindReplaceControl control = null;
      IToolWindow window = FindReplaceHelper.FindReplaceWindow;
      if (window != null && window.IsControlCreated)
      {
        control = FindReplaceHelper.FindReplaceControl;
      }

      TextSearchOptions searchOptions = GetDefaultOptions();
      SearchPattern searchPattern = GetDefaultSearchPattern();
      int useBoxIndex = GetDefaultUseBoxIndex();

      if (control != null)
      {
        control.options = searchOptions;
        control.sifOptions = searchOptions;
        control.pattern = searchPattern;
        control.sifPattern = searchPattern;
        control.cbUse.SelectedIndex = useBoxIndex;
        control.UpdateControls();
      }
      SaveOptionsToRegistry(null, searchOptions, searchOptions, searchPattern, searchPattern, useBoxIndex);
    }

    /// <summary>
    /// Reads five elements in the same fixed order SaveOptionsToXml writes them; ReadElementString
    /// throws if the next element has another name, and the parses throw on bad text. The finally
    /// block still applies whatever was read so far, defaults for the rest, to the control and the
    /// registry before any exception propagates. Options are parsed by enum name, patterns and the
    /// index as integers.
    /// </summary>
    public static void LoadOptionsFromXml(XmlTextReader xmlIn)
    {
      TextSearchOptions searchOptions = GetDefaultOptions();
      TextSearchOptions sifSearchOptions = searchOptions;
      SearchPattern searchPattern = GetDefaultSearchPattern();
      SearchPattern sifPattern = searchPattern;
      int useBoxIndex = GetDefaultUseBoxIndex();
      try
      {
        string value = xmlIn.ReadElementString(OptionsKey);
        if (value != null)
        {
          searchOptions = (TextSearchOptions)Enum.Parse(typeof(TextSearchOptions), value);
        }
        value = xmlIn.ReadElementString(SifOptionsKey);
        if (value != null)
        {
          sifSearchOptions = (TextSearchOptions)Enum.Parse(typeof(TextSearchOptions), value);
        }
        value = xmlIn.ReadElementString(PatternKey);
        if (value != null)
        {
          searchPattern = (SearchPattern)int.Parse(value);
        }
        value = xmlIn.ReadElementString(SifPatternKey);
        if (value != null)
        {
          sifPattern = (SearchPattern)int.Parse(value);
        }
        value = xmlIn.ReadElementString(LastUsedPatternIndexKey);
        if (value != null)
        {
          useBoxIndex = int.Parse(value);
        }

      }
      finally
      {
        FindReplaceControl control = null;
        IToolWindow window = FindReplaceHelper.FindReplaceWindow;
        if (window != null && window.IsControlCreated)
        {
          control = FindReplaceHelper.FindReplaceControl;
        }

        if (control != null)
        {
          control.options = searchOptions;
          control.sifOptions = sifSearchOptions;
          control.pattern = searchPattern;
          control.sifPattern = sifPattern;
          control.cbUse.SelectedIndex = useBoxIndex;
          control.UpdateControls();
        }
        SaveOptionsToRegistry(null, searchOptions, sifSearchOptions, searchPattern, sifPattern, useBoxIndex);
      }
    }

    /// <summary>
    /// When the control exists, the set of the current mode is read from the live controls and the
    /// other set from the stored fields; for example in FindInFiles mode sifOptions comes from
    /// CurrentOptions and options from the field. Without a control the registry values are used,
    /// and without those the defaults.
    /// </summary>
    public static void SaveOptionsToXml(XmlTextWriter writer)
    {
      TextSearchOptions searchOptions = GetDefaultOptions();
      TextSearchOptions sifSearchOptions = GetDefaultOptions();
      SearchPattern searchPattern = GetDefaultSearchPattern();
      SearchPattern sifPattern = searchPattern;
      int useBoxIndex = GetDefaultUseBoxIndex();

      FindReplaceControl control = null;
      IToolWindow window = FindReplaceHelper.FindReplaceWindow;
      if (window != null && window.IsControlCreated)
        control = FindReplaceHelper.FindReplaceControl;

      if (control != null)
      {
        searchPattern = control.SearchInFiles ? control.pattern : control.CurrentPattern;
        sifPattern = control.SearchInFiles ? control.CurrentPattern : control.sifPattern;
        sifSearchOptions = control.SearchInFiles ? control.CurrentOptions : control.sifOptions;
        TextSearchOptions tempOptions = control.SearchInFiles ? control.options : control.CurrentOptions;
        searchOptions = tempOptions;
        useBoxIndex = control.cbUse.SelectedIndex;
      }
      else
      {
        string subkey = ServiceManager.Shell.RegistryRoot;
        RegistryKey key = null;
        try
        {
          key = Registry.CurrentUser.OpenSubKey(subkey + ToolWindowsKey + FindAndReplace);
          if (key != null)
          {
            // SaveOptionsToRegistry stores these values as integers, so the casts unbox them
            // directly.
            searchOptions = (TextSearchOptions)key.GetValue(OptionsKey, searchOptions);
            sifSearchOptions = (TextSearchOptions)key.GetValue(SifOptionsKey, sifSearchOptions);
            searchPattern = (SearchPattern)key.GetValue(PatternKey, searchPattern);
            sifPattern = (SearchPattern)key.GetValue(SifPatternKey, sifPattern);
            useBoxIndex = (int)key.GetValue(LastUsedPatternIndexKey, useBoxIndex);
          }
        }
        finally
        {
          if (key != null)
          {
            key.Close();
          }
        }
      }
      writer.WriteElementString(OptionsKey, searchOptions.ToString());
      writer.WriteElementString(SifOptionsKey, sifSearchOptions.ToString());
      writer.WriteElementString(PatternKey, Convert.ToString((int)searchPattern));
      writer.WriteElementString(SifPatternKey, Convert.ToString((int)sifPattern));
      writer.WriteElementString(LastUsedPatternIndexKey, Convert.ToString(useBoxIndex));
    }
    #region Handler properties
    /// <summary>
    /// Built from the check boxes. SearchUp is dropped in FindInFiles mode, UseWildcards is set for
    /// either pattern kind when the Use box is checked and enabled, ScrollIDocument is always
    /// present and SelectionCapable only when looking in the selection.
    /// </summary>
    internal TextSearchOptions CurrentOptions
    {
      get
      {
        TextSearchOptions result = (TextSearchOptions)0;
        if (chkIncludeSubFolders.Checked)
          result |= TextSearchOptions.IncludeSubFolder;
        if (chkFileNamesOnly.Checked)
          result |= TextSearchOptions.FileNamesOnly;
        if (chkKeepOpen.Checked)
          result |= TextSearchOptions.KeepFilesOpen;
        if (chkCase.Checked)
          result |= TextSearchOptions.CaseSensitive;
        if (chkSearchHidden.Checked)
          result |= TextSearchOptions.SearchHidden;
        if (chkSearchUp.Checked && searchMode != SearchMode.FindInFiles)
          result |= TextSearchOptions.SearchUp;
        if (chkWord.Checked)
          result |= TextSearchOptions.WholeWord;
        if (chkUse.Checked && chkUse.Enabled)
          result |= TextSearchOptions.UseWildcards;
        if (CurrentLookIn == LookInPlace.Selection)
        {
          result |= TextSearchOptions.SelectionCapable | TextSearchOptions.ScrollIDocument;
        }
        else
        {
          result |= TextSearchOptions.ScrollIDocument;
        }
        return result;
      }
      // Restores only the case, hidden text, search up and whole word boxes; the other flags in
      // value are ignored.
      set
      {
        chkCase.Checked = (value & TextSearchOptions.CaseSensitive) == TextSearchOptions.CaseSensitive;
        chkSearchHidden.Checked = (value & TextSearchOptions.SearchHidden) == TextSearchOptions.SearchHidden;
        chkSearchUp.Checked = (value & TextSearchOptions.SearchUp) == TextSearchOptions.SearchUp;
        chkWord.Checked = (value & TextSearchOptions.WholeWord) == TextSearchOptions.WholeWord;
      }
    }
    /// <summary>
    /// Derived from the combo text through GetLookIn, so any typed text counts as Directory. The
    /// setter ignores places missing from lookInPlaces; setting the text raises
    /// cbLookIn_EditValueChanged, which retargets and refreshes the buttons.
    /// </summary>
    internal LookInPlace CurrentLookIn
    {
      get
      {
        return GetLookIn(cbLookIn.Text);
      }
      set
      {
        if (lookInPlaces.Contains(value))
        {
          if (value != CurrentLookIn)
          {
            UpdateTarget(false);
          }
          cbLookIn.Text = GetLookInItem(value);
        }
      }
    }
    /// <summary>
    /// Simple whenever the Use box is unchecked, otherwise the cbUse index cast to SearchPattern.
    /// The setter enables cbUse only when Use is checked and enabled, and changes the selection
    /// only then.
    /// </summary>
    private SearchPattern CurrentPattern
    {
      get
      {
        if (!chkUse.Checked)
          return SearchPattern.Simple;
        else
          return (SearchPattern)cbUse.SelectedIndex;
      }
      set
      {
        chkUse.Checked = value != SearchPattern.Simple;
        cbUse.Enabled = chkUse.Checked && chkUse.Enabled;
        if (cbUse.Enabled)
          cbUse.SelectedIndex = (int)value;
      }
    }
    /// <summary>
    /// A named set with directories returns its list. Any other text is split on ';', so
    /// "C:\a;C:\b" gives two entries, and the text is recorded in namedSets with a null value so it
    /// joins the look-in list and is saved as a plain entry.
    /// </summary>
    internal StringCollection SearchDirectories
    {
      get
      {
        string[] directory = cbLookIn.Text.Split(";".ToCharArray());
        StringCollection result = new StringCollection();
        if (namedSets.ContainsKey(cbLookIn.Text) && namedSets[cbLookIn.Text] != null)
          result.AddRange(namedSets[cbLookIn.Text]);
        else
        {
          foreach (string s in directory)
            result.Add(s);

          if (!namedSets.ContainsKey(cbLookIn.Text))
            namedSets[cbLookIn.Text] = null;
        }

        return result;
      }
    }
    /// <summary>
    /// Built lazily. Simple clears the cache and returns null; regex and wildcard patterns are
    /// compiled only when the cache is empty, with Multiline, IgnoreCase unless Match case is
    /// checked, RightToLeft for Search up, and a whole-word wrapper. OptionsChanged,
    /// cbUse_EditValueChanged and cbFind_EditValueChanged clear the cache.
    /// </summary>
    internal Regex Regex
    {
      get
      {
        string pattern = null;
        switch (CurrentPattern)
        {
          case SearchPattern.Simple:
            regex = null;
            break;
          case SearchPattern.Regex:
            if (regex == null)
              pattern = PatternBuilder.MakeRegexPattern(FindWhat, out taggedExpCount);
            break;
          case SearchPattern.Wildcard:
            if (regex == null)
              pattern = MiscUtils.MakePattern(FindWhat, false);
            break;
        }
        if (pattern != null)
        {
          RegexOptions opt = RegexOptions.Multiline;
          if (!chkCase.Checked)
            opt |= RegexOptions.IgnoreCase;
          if (chkSearchUp.Checked)
            opt |= RegexOptions.RightToLeft;
          if (chkWord.Checked)
            pattern = PatternBuilder.EncloseByWholeWord(pattern);
          try
          {
            regex = new Regex(pattern, opt);
          }
          catch (ArgumentException e)
          {
            ServiceManager.Messages.ShowError(null, ErrorsRes.InvalidRegex, e.Message);
            modified = true;
            cbFind.Focus();
            throw new OperationAbortedException();
          }
        }
        return regex;

      }
    }
    /// <summary>
    /// Empty outside the in-files modes.
    /// </summary>
    internal string SearchFilePattern
    {
      get 
      {
        return SearchInFiles ? cbFileTypes.Text : string.Empty;
      }
    }
    #endregion

    /// <summary>
    /// The filter string alternates descriptions and patterns; with "Text|*.txt|SQL|*.sql" the list
    /// gets "*.*", then "*.txt;*.sql", then walking back from the last item "*.sql" and "*.txt". An
    /// odd item count stops after "*.*".
    /// </summary>
    private void SetDefaultFileFilter()
    {
      cbFileTypes.Properties.Items.Add("*.*");

      AbstractDocumentService documentService = ServiceManager.GetService<IDocumentService>() as AbstractDocumentService;
      string filters = documentService.GetOpenDialogFilter(FilterUsages.SearchIn);

      if (String.IsNullOrEmpty(filters))
        return;

      string[] items = filters.Split('|');

      System.Text.StringBuilder filtersString = new System.Text.StringBuilder(100);

      // An odd item count cannot be description/pattern pairs.
      if ((items.Length & 1) == 1)
        return;

      for (int i = 1; i < items.Length; i += 2)
      {
        if (i > 1)
          filtersString.Append(';');
        filtersString.Append(items[i]);
      }

      cbFileTypes.Properties.Items.Add(filtersString.ToString());

      // Steps down over odd indices, which hold the patterns, skipping ones already listed.
      for (int i = items.Length - 1; i >= 0; i -= 2)
      {
        if (!cbFileTypes.Properties.Items.Contains(items[i]))
          cbFileTypes.Properties.Items.Add(items[i]);
      }
    }

    private bool SearchInFiles
    {
      get
      {
        return searchMode == SearchMode.FindInFiles || searchMode == SearchMode.ReplaceInFiles;
      }
    }
    /// <summary>
    /// Widest of the five action buttons, at the Find button's height.
    /// </summary>
    private Size ButtonSize
    {
      get
      {
        return new Size(Math.Max(Math.Max(Math.Max(Math.Max(btnFind.Width,
                    btnFindAll.Width),
                    btnReplace.Width),
                    btnReplaceAll.Width),
                    btnMark.Width),
                    btnFind.Height);
      }
    }

    #region Handler methods
    /// <summary>
    /// Called from InitSearch, so a new ToolTip is created on each call.
    /// </summary>
    private void CreateHints()
    {
      toolTip = new ToolTip();
      toolTip.InitialDelay = 500;
      toolTip.ShowAlways = true;
      toolTip.SetToolTip(btnChooseFolder, ShellSR.FindReplaceControl_ChooseFolderHint);
      toolTip.SetToolTip(btnPatternListFind, ShellSR.FindReplaceControl_PatternListFindHint);
      toolTip.SetToolTip(btnPatternListReplace, ShellSR.FindReplaceControl_PatternListReplaceHint);
    }
    /// <summary>
    /// Saves the combo's place into the set of the current mode; for search in files a directory
    /// look-in also keeps its text.
    /// </summary>
    private void StoreLookIn()
    {
      if (SearchInFiles)
      {
        sifLookIn = CurrentLookIn;
        sifLookInDirectory = (sifLookIn == LookInPlace.Directory) ? cbLookIn.Text : string.Empty;
      }
      else
        lookIn = CurrentLookIn;
    }
    /// <summary>
    /// Drops the Selection place when the given target's selection is empty, then rebuilds the
    /// combo so a look-in of Selection falls back to the default place.
    /// </summary>
    internal void UpdateTargetLookInList(ISearchable targetToUpdate)
    {
      int i = lookInPlaces.IndexOfKey(LookInPlace.Selection);
      if (targetToUpdate != null && targetToUpdate.TargetSelection.IsEmpty && i != -1)
      {
        lookInPlaces.RemoveAt(i);
        UpdateLookInList(true);
      }
    }
    /// <summary>
    /// Pushes the stored set of the current mode into the controls, then lays them out. Each check
    /// box assignment raises OptionsChanged, which copies CurrentOptions back into the same set, so
    /// flags the CurrentOptions setter does not restore are taken from the current check boxes.
    /// </summary>
    private void UpdateControls()
    {
      CurrentOptions = SearchInFiles ? sifOptions : options;
      CurrentLookIn = SearchInFiles ? sifLookIn : lookIn;
      CurrentPattern = SearchInFiles ? sifPattern : pattern;
      AdjustControls();
      AdjustSize();
    }
    /// <summary>
    /// Both layouts are suspended so the many position changes lay out once at the end.
    /// </summary>
    private void AdjustControls()
    {
      pnMain.SuspendLayout();
      SuspendLayout();

      UpdateToolBar();


      bool bFindInFiles = searchMode == SearchMode.FindInFiles || searchMode == SearchMode.ReplaceInFiles;
      bool bReplaceOperation = searchMode == SearchMode.Replace || searchMode == SearchMode.ReplaceInFiles;

      btnPatternListReplace.Visible = bReplaceOperation;
      cbReplace.Visible = bReplaceOperation;
      lbReplace.Visible = bReplaceOperation;

      btnFind.Visible = searchMode != SearchMode.FindInFiles;
      btnFindAll.Visible = searchMode == SearchMode.FindInFiles;
      btnReplace.Visible = bReplaceOperation;
      btnReplaceAll.Visible = bReplaceOperation;
      btnMark.Visible = searchMode == SearchMode.Find;
      cbReplace.BringToFront();

      // The look-in text can be typed only in the in-files modes, where it may hold directory
      // paths.
      cbLookIn.Properties.TextEditStyle = bFindInFiles ? TextEditStyles.Standard : TextEditStyles.DisableTextEditor;

      int bShiftSize = 30;
      int iBtnWidth = this.buttonSize.Width;
      int iTempSpace = 8;
      // Replace modes have an extra row for the replace box, so the look-in row moves down from
      // 46/62 to 88/104.
      if (bReplaceOperation)
      {
        lbLookIn.Top = 88;
        cbLookIn.Top = 104;
      }
      else
      {
        lbLookIn.Top = 46;
        cbLookIn.Top = 62;
      }
      chkIncludeSubFolders.Top = cbLookIn.Bottom + iTempSpace;
      chkSearchHidden.Visible = chkSearchUp.Visible = !bFindInFiles;
      exResultOptions.Visible = lbFileTypes.Visible = cbFileTypes.Visible = btnChooseFolder.Visible = chkIncludeSubFolders.Visible = bFindInFiles;
      cbFileTypes.BringToFront();
      if (bFindInFiles)
      {
        cbLookIn.Size = cbFind.Size;
        btnChooseFolder.Top = cbLookIn.Top - 1;
        btnChooseFolder.Left = btnPatternListFind.Left;
        chkUse.Location = new Point(chkUse.Location.X, 66);
        cbUse.Location = new Point(cbUse.Location.X, 88);
        exFindOptions.Top = chkIncludeSubFolders.Bottom + iTempSpace;
      }
      else
      {
        cbLookIn.Size = new Size(btnPatternListFind.Right - cbFind.Left, cbLookIn.Height);
        chkUse.Location = new Point(chkUse.Location.X, 110);
        cbUse.Location = new Point(cbUse.Location.X, 132);
        exFindOptions.Top = cbLookIn.Top + bShiftSize;
      }
      // The result options group sits below the find options group at its current expanded or
      // collapsed height.
      exResultOptions.Top = exFindOptions.Top + (exFindOptions.IsExpanded ? exFindOptions.ExpandedHeight : exFindOptions.CollapsedHeight) + iTempSpace;
      ExpandableControl lastControl = bFindInFiles ? exResultOptions : exFindOptions;
      int iLastControlBottom = lastControl.Top + (lastControl.IsExpanded ? lastControl.ExpandedHeight : lastControl.CollapsedHeight) + iTempSpace;
      // Buttons are right-aligned in slots of button width plus 8. With width 272 and buttons of
      // 80 the slots start at 8, 96 and 184, matching the designer positions.
      if (bReplaceOperation)
      {
        btnFind.Size = btnReplace.Size = btnReplaceAll.Size = this.buttonSize;
        btnFind.Location = new Point(this.Width - (iBtnWidth + iTempSpace) * 3, iLastControlBottom);
        btnReplace.Location = new Point(this.Width - (iBtnWidth + iTempSpace) * 2, iLastControlBottom);
        btnReplaceAll.Location = new Point(this.Width - (iBtnWidth + iTempSpace) * 1, iLastControlBottom);
      }
      else
      {
        btnFindAll.Size = btnFind.Size = btnMark.Size = this.buttonSize;
        btnFindAll.Location = new Point(this.Width - (iBtnWidth + iTempSpace) * 1, iLastControlBottom);
        btnFind.Location = new Point(this.Width - (iBtnWidth + iTempSpace) * 2, iLastControlBottom);
        btnMark.Location = new Point(this.Width - (iBtnWidth + iTempSpace) * 1, iLastControlBottom);
      }

      pnMain.ResumeLayout();
      ResumeLayout();
    }
    /// <summary>
    /// Computes the floating window size from the layout and raises OnFloatingSizeChanged.
    /// </summary>
    private void AdjustSize()
    {
      int borderWidth = UnsafeNativeMethods.GetSystemMetrics(SM_CXFRAME);
      int borderHeight = UnsafeNativeMethods.GetSystemMetrics(SM_CYFRAME);
      int iTempSpace = 8;
      // width - set this to maximum width control for non-adjusting or resizeable areas
      int width = this.buttonSize.Width * 3 + iTempSpace * 4 + borderWidth * 2;
      floatingFormSize.Width = width;
      // height
      ExpandableControl lastControl;
      if (searchMode == SearchMode.FindInFiles || searchMode == SearchMode.ReplaceInFiles)
      {
        lastControl = exResultOptions;
        // The result options group is sized to its two check boxes plus 28 pixels of header and
        // padding.
        exResultOptions.Size = new Size(exResultOptions.Width, chkFileNamesOnly.Height + chkKeepOpen.Height + 28);
      }
      else
      {
        lastControl = exFindOptions;
      }

      // Height runs from the toolbar through the bottom of the last visible group, a gap, the
      // button row, another gap and both frame heights.
      int iLastControlBottom = barDockControlTop.Height + lastControl.Top + (lastControl.IsExpanded ? lastControl.ExpandedHeight : lastControl.CollapsedHeight) + iTempSpace + buttonSize.Height + iTempSpace + borderHeight * 2;
      floatingFormSize.Height = iLastControlBottom;
      OnFloatingSizeChanged();
    }
    /// <summary>
    /// Moves the selection-changed subscription from the previously active target to the current
    /// one; nothing happens when the target is unchanged.
    /// </summary>
    private void ChangeActiveTarget()
    {
      ISearchable activeTarget = GetActiveSearchTarget();
      if (activeTarget != lastActiveTarget)
      {
        if (lastActiveTarget != null && lastActiveTarget.TargetSelection != null)
        {
          lastActiveTarget.TargetSelection.TargetSelectionChanged -= selectionChangedHandler;
        }
        if (activeTarget != null && activeTarget.TargetSelection != null)
        {
          activeTarget.TargetSelection.TargetSelectionChanged += selectionChangedHandler;
        }
        lastActiveTarget = activeTarget;
      }
    }
    /// <summary>
    /// Each split button shows the mode last chosen from its drop-down. In a mode of the other
    /// group its caption stays as it was, unless it is still empty, in which case it starts as
    /// plain Find or Replace.
    /// </summary>
    private void UpdateToolBar()
    {
      if ((searchMode == SearchMode.Find || (string.Compare(biSwitchFind.Caption, string.Empty, true) == 0)))
      {
        biSwitchFind.Caption = ShellRes.FindReplaceControl_biFind_Caption;
        biSwitchFind.ImageIndex = biFind.ImageIndex;
      }
      else if (searchMode == SearchMode.FindInFiles)
      {
        biSwitchFind.Caption = ShellRes.FindReplaceControl_biFindInFiles_Caption;
        biSwitchFind.ImageIndex = biFindInFiles.ImageIndex;
      }

      if ((searchMode == SearchMode.Replace || string.Compare(biSwitchReplace.Caption, string.Empty, true) == 0))
      {
        biSwitchReplace.Caption = ShellRes.FindReplaceControl_biReplace_Caption;
        biSwitchReplace.ImageIndex = biReplace.ImageIndex;
      }
      else if (searchMode == SearchMode.ReplaceInFiles)
      {
        biSwitchReplace.Caption = ShellRes.FindReplaceControl_biReplaceInFiles_Caption;
        biSwitchReplace.ImageIndex = biReplaceInFiles.ImageIndex;
      }

      // The replace pattern list is enabled only for regular expressions; the find pattern list
      // follows the Use box.
      btnPatternListReplace.Enabled = CurrentPattern == SearchPattern.Regex;
      btnPatternListFind.Enabled = chkUse.Checked && chkUse.Enabled;

      biSwitchFind.Down = (searchMode == SearchMode.Find || searchMode == SearchMode.FindInFiles);
      biSwitchReplace.Down = (searchMode == SearchMode.Replace || searchMode == SearchMode.ReplaceInFiles);

      // The search mode may have switched between in-document and in-files places, so the look-in
      // combo is rebuilt with its selection checked.
      UpdateLookInList(true);
    }
    /// <summary>
    /// Missing values leave the field defaults in place. The MRU lists fill the find, replace and
    /// file type boxes, the file types without duplicates.
    /// </summary>
    private void LoadOptions()
    {
      string subkey = ServiceManager.Shell.RegistryRoot;
      RegistryKey key = null;
      try
      {
        key = Registry.CurrentUser.OpenSubKey(subkey + ToolWindowsKey + FindAndReplace);
        if (key != null)
        {
          options = (TextSearchOptions)key.GetValue(OptionsKey, options);
          sifOptions = (TextSearchOptions)key.GetValue(SifOptionsKey, sifOptions);
          cbUse.SelectedIndex = (int)key.GetValue(LastUsedPatternIndexKey, GetDefaultUseBoxIndex());
          pattern = (SearchPattern)key.GetValue(PatternKey, pattern);
          sifPattern = (SearchPattern)key.GetValue(SifPatternKey, sifPattern);
          lookIn = (LookInPlace)key.GetValue(LookInKey, lookIn);
          sifLookIn = (LookInPlace)key.GetValue(SifLookInKey, sifLookIn);
        }
        key = Registry.CurrentUser.OpenSubKey(subkey + MruListsKey + FindAndReplace);
        if (key != null)
        {
          MruList mruList = new MruList();
          mruList.MaxCount = cbFind.Properties.MaxItemCount;
          mruList.ItemName = "Find";
          mruList.LoadFromRegistry(key, MruFindWhat);
          foreach (string s in mruList.ItemList)
          {
            cbFind.Properties.Items.Add(s);
          }
          mruList.ItemList.Clear();
          mruList.ItemName = "Replace";
          mruList.LoadFromRegistry(key, MruReplaceWith);
          foreach (string s in mruList.ItemList)
          {
            cbReplace.Properties.Items.Add(s);
          }
          mruList.ItemList.Clear();
          mruList.ItemName = "Filter";
          mruList.LoadFromRegistry(key, MruFileFilter);
          foreach (string s in mruList.ItemList)
          {
            if (!cbFileTypes.Properties.Items.Contains(s))
            {
              cbFileTypes.Properties.Items.Add(s);
            }
          }
          // Under DirectoryNamedSets each subkey is a named set whose MRU items are its
          // directories, and each plain value holds a look-in text that is restored with a null
          // entry.
          key = key.OpenSubKey(DirectoryNamedSets);
          if (key != null)
          {
            foreach (string keyName in key.GetSubKeyNames())
            {
              mruList.ItemList.Clear();
              mruList.ItemName = "Directory";
              mruList.LoadFromRegistry(key, keyName);
              string[] directory = new string[mruList.ItemList.Count];
              mruList.ItemList.CopyTo(directory, 0);
              namedSets[keyName] = directory;
            }

            foreach (string value in key.GetValueNames())
              namedSets[key.GetValue(value).ToString()] = null;
          }

        }
      }
      finally
      {
        if (key != null)
        {
          key.Close();
        }
      }
    }
    /// <summary>
    /// A key passed in is left open for the caller; when key is null the tool window key is created
    /// or opened here and closed afterwards.
    /// </summary>
    public static void SaveOptionsToRegistry(RegistryKey key, TextSearchOptions options, TextSearchOptions sifOptions, SearchPattern pattern, SearchPattern sifPattern, int useBoxIndex)
    {
      bool needClose = false;
      try
      {
        if (key == null)
        {
          needClose = true;
          key = Registry.CurrentUser.CreateSubKey(ServiceManager.Shell.RegistryRoot + ToolWindowsKey + FindAndReplace);
        }
        if (key != null)
        {
          key.SetValue(OptionsKey, (int)options);
          key.SetValue(SifOptionsKey, (int)sifOptions);
          key.SetValue(PatternKey, (int)pattern);
          key.SetValue(SifPatternKey, (int)sifPattern);
          key.SetValue(LastUsedPatternIndexKey, useBoxIndex);
        }
      }
      finally
      {
        if (needClose && key != null)
        {
          key.Close();
        }
      }
    }
    /// <summary>
    /// The look-in places are written from toStoreLookIn and toStoreSifLookIn, which
    /// Shell_IdeClosing fills.
    /// </summary>
    private void SaveOptions()
    {
      string subkey = ServiceManager.Shell.RegistryRoot;
      RegistryKey key = null;
      try
      {
        key = Registry.CurrentUser.CreateSubKey(subkey + ToolWindowsKey + FindAndReplace);
        if (key != null)
        {
          SaveOptionsToRegistry(key, options, sifOptions, pattern, sifPattern, cbUse.SelectedIndex);
          key.SetValue(LookInKey, (int)toStoreLookIn);
          key.SetValue(SifLookInKey, (int)toStoreSifLookIn);
        }
        key = Registry.CurrentUser.CreateSubKey(subkey + MruListsKey + FindAndReplace);
        if (key != null)
        {
          MruList mruList = new MruList();
          mruList.MaxCount = cbFind.Properties.MaxItemCount; ;
          foreach (string s in cbFind.Properties.Items)
          {
            mruList.AddItem(s);
          }
          mruList.ItemName = "Find";
          mruList.SaveToRegistry(key, MruFindWhat);
          mruList.ItemList.Clear();
          foreach (string s in cbReplace.Properties.Items)
          {
            mruList.AddItem(s);
          }
          mruList.ItemName = "Replace";
          mruList.SaveToRegistry(key, MruReplaceWith);
          mruList.ItemList.Clear();
          foreach (string s in cbFileTypes.Properties.Items)
          {
            mruList.AddItem(s);
          }
          mruList.ItemName = "Filter";
          mruList.SaveToRegistry(key, MruFileFilter);
          // The DirectoryNamedSets subtree is deleted and created again so sets removed since the
          // last save do not survive; CreateSubKey first makes sure the subtree exists before
          // DeleteSubKeyTree.
          RegistryKey dirKey = key.CreateSubKey(DirectoryNamedSets);
          if (dirKey != null)
          {
            dirKey.Close();
            key.DeleteSubKeyTree(DirectoryNamedSets);
          }

          dirKey = key.CreateSubKey(DirectoryNamedSets);
          if (dirKey != null)
          {
            // Sets with directories become subkeys named after the set. Plain entries become
            // values named Directory0, Directory1 and so on, the counter growing only for plain
            // entries.
            int i = 0;
            foreach (KeyValuePair<string, string[]> pair in namedSets)
              if (pair.Value != null)
              {
                mruList.ItemList.Clear();
                mruList.ItemName = "Directory";
                foreach (string s in pair.Value)
                  mruList.AddItem(s);

                if (pair.Key.Length <= RegistryKeyNameMaxLength)
                  mruList.SaveToRegistry(dirKey, pair.Key);
              }
              else
                dirKey.SetValue(string.Format(CultureInfo.CurrentCulture, "Directory{0}", i++), pair.Key);
            
            dirKey.Close();
          }
        }
      }
      finally
      {
        if (key != null)
        {
          key.Close();
        }
      }
    }
    /// <summary>
    /// In the in-files modes the current project is preferred, then all open documents; otherwise,
    /// or when neither is available, the first place in sorted key order, and 0 when the list is
    /// empty.
    /// </summary>
    private LookInPlace DefaultLookIn
    {
      get {
        if (SearchInFiles && lookInPlaces.Contains(LookInPlace.CurrentProject))
          return LookInPlace.CurrentProject;

        if (SearchInFiles && lookInPlaces.Contains(LookInPlace.AllOpenDocuments))
          return LookInPlace.AllOpenDocuments;

        if (lookInPlaces != null && lookInPlaces.Count > 0)
          return (LookInPlace)lookInPlaces.GetKeyList()[0];

        return 0; }
    }
    /// <summary>
    /// Rebuilds lookInPlaces from scratch. In in-document modes an active tool window that provides
    /// a search target becomes CurrentWindow; otherwise an active document view that provides
    /// search becomes CurrentDocument, and failing both the document service itself is tried as the
    /// provider.
    /// </summary>
    private void UpdateProviders()
    {
      IDocumentService documents = ServiceManager.Documents;
      IWindowService windows = ServiceManager.Windows;

      lookInPlaces.Clear();

      ITextSearchProvider control = null;
      IToolWindow window = ServiceManager.Windows.ActiveWindow as IToolWindow;
      if (!SearchInFiles && window != null) // procedure call from tool window
      {
        control = window.HostedControl as ITextSearchProvider;
      }
      if (control != null && control.SearchTarget != null)
      {
        lookInPlaces[LookInPlace.CurrentWindow] = control;
      }
      else
      {
        IDocumentWindow activeDoc = ServiceManager.Windows.ActiveDocumentWindow as IDocumentWindow;
        if (activeDoc != null && activeDoc == ServiceManager.Windows.ActiveWindow)
        {
          control = activeDoc.ActiveView.Control as ITextSearchProvider;
          if (control != null)
          {
            lookInPlaces[LookInPlace.CurrentDocument] = control;
          }
        }
      }
      if (control == null)
      {
        control = documents as ITextSearchProvider;
        if (control.SearchTarget != null)
        {
          lookInPlaces[LookInPlace.CurrentDocument] = control;
        }
      }
      // Calling the selection handler directly adds the Selection place back when the active
      // target has a non-empty selection, or removes it otherwise.
      selectionChangedHandler(null, EventArgs.Empty);

      if (documents.Count > 0 && documents.ActiveDocument != null)
      {
        lookInPlaces[LookInPlace.AllOpenDocuments] = documents;
      }

      if (ServiceManager.IsServiceLoaded(typeof(IProjectService)))
      {
        IProjectService projects = ServiceManager.Projects;
        if (projects.Projects.Count > 0)
          lookInPlaces[LookInPlace.CurrentProject] = projects.CurrentProject;
      }
      // Nothing is added as a sentinel so the list is never empty.
      if (lookInPlaces.Count == 0)
      {
        lookInPlaces[LookInPlace.Nothing] = null;
      }
      UpdateTarget(true);
    }
    /// <summary>
    /// Looks up the provider for the current look-in; a Directory place that is not in the list
    /// yields null through the SortedList indexer. The modified flag is ORed so an earlier change
    /// is not lost.
    /// </summary>
    private void UpdateTarget(bool updateLookIn)
    {
      if (updateLookIn)
      {
        UpdateLookInList(true);
      }
      ISearchable oldTarget = FindReplaceHelper.SearchTarget;
      FindReplaceHelper.UpdateTarget(lookInPlaces[CurrentLookIn] as ITextSearchProvider);
      modified = UpdateTarget(oldTarget, FindReplaceHelper.SearchTarget) || modified;
    }
    /// <summary>
    /// When the stored place of the current mode is unavailable it falls back to DefaultLookIn,
    /// except in the in-files modes when its text is the remembered directory or a named set. The
    /// item list is then rebuilt from lookInPlaces without Directory; named sets are added in the
    /// in-files modes and removed otherwise.
    /// </summary>
    private void UpdateLookInList(bool updateLookIn)
    {
      canChangeLookIn = false;
      cbLookIn.Properties.BeginUpdate();
      try
      {
        if (updateLookIn)
        {
          LookInPlace lookInPlace = SearchInFiles ? sifLookIn:lookIn;
          if (!lookInPlaces.Contains(lookInPlace))
          {
            string s = GetLookInItem(lookInPlace);
            if (!SearchInFiles || string.IsNullOrEmpty(s) ||
                (sifLookInDirectory != s && !namedSets.ContainsKey(s)))
              lookInPlace = DefaultLookIn;
          }
          string lookInText = GetLookInItem(lookInPlace);
          if (cbLookIn.Text != lookInText)
          {
            cbLookIn.Text = lookInText;
            modified = true;
          }
        }

        cbLookIn.Properties.Items.Clear();
        foreach (LookInPlace place in lookInPlaces.Keys)
        {
          if (place != LookInPlace.Directory)
            cbLookIn.Properties.Items.Add(GetLookInItem(place));
        }

        if (SearchInFiles)
        {
          foreach (string value in namedSets.Keys)
          {
            if (!cbLookIn.Properties.Items.Contains(value))
              cbLookIn.Properties.Items.Add(value);
          }
        }
        else
        {
          foreach (string value in namedSets.Keys)
          {
            if (cbLookIn.Properties.Items.Contains(value))
              cbLookIn.Properties.Items.Remove(value);
          }
        }
      }
      finally
      {
        cbLookIn.Properties.EndUpdate();
        canChangeLookIn = true;
      }
    }
    /// <summary>
    /// The result and folder controls follow the mode and look-in. With find text and a target, the
    /// buttons follow the target's supported operations and the Use box is refreshed. Otherwise all
    /// buttons are set together: enabled only for a non-empty find text with a multi-file look-in,
    /// and all disabled for an empty find text.
    /// </summary>
    private void UpdateButtons()
    {
      ISearchable currentTarget = FindReplaceHelper.SearchTarget;
      LookInPlace lookInPlace = CurrentLookIn;

      chkFileNamesOnly.Enabled = searchMode == SearchMode.FindInFiles;
      chkKeepOpen.Enabled = searchMode == SearchMode.ReplaceInFiles;
      chkIncludeSubFolders.Enabled = lookInPlace == LookInPlace.Directory;
      btnChooseFolder.Enabled = SearchInFiles;
      cbFileTypes.Enabled = SearchInFiles && (lookInPlace == LookInPlace.Directory || lookInPlace == LookInPlace.CurrentProject);
      bool stateForButtons = false;
      if (cbFind.Text.Length > 0)
      {
        if (lookInPlace == LookInPlace.AllOpenDocuments || lookInPlace == LookInPlace.CurrentProject || lookInPlace == LookInPlace.Directory)
        {
          stateForButtons = true;
        }

        if (currentTarget != null)
        {
          btnFind.Enabled = (currentTarget.SupportedOperations & TargetSearchOptions.CanFind) == TargetSearchOptions.CanFind;
          btnFindAll.Enabled = (currentTarget.SupportedOperations & TargetSearchOptions.CanFindAll) == TargetSearchOptions.CanFindAll;
          btnReplaceAll.Enabled = btnReplace.Enabled = (currentTarget.SupportedOperations & TargetSearchOptions.CanReplace) == TargetSearchOptions.CanReplace;
          btnMark.Enabled = (currentTarget.SupportedOperations & TargetSearchOptions.CanMarkAll) == TargetSearchOptions.CanMarkAll;
          UpdateUseBox();
          return;
        }
      }
      SetButtonsState(stateForButtons);
    }
    /// <summary>
    /// Rebuilds cbUse with only the pattern kinds the target supports. The selected index is the
    /// stored pattern's enum value when that kind is supported and -1 when it is not; any other
    /// pattern selects the Simple index.
    /// </summary>
    private void UpdateUseBox()
    {
      ISearchable currentTarget = FindReplaceHelper.SearchTarget;
      bool regex = (currentTarget.SupportedOperations & TargetSearchOptions.SupportsRegex) == TargetSearchOptions.SupportsRegex;
      bool wildcards = (currentTarget.SupportedOperations & TargetSearchOptions.SupportsWildcards) == TargetSearchOptions.SupportsWildcards;

      chkUse.Enabled = regex || wildcards;

      cbUse.Enabled = chkUse.Checked;
      cbUse.Properties.Items.Clear();

      if (regex)
        cbUse.Properties.Items.Add(GlossaryRes.RegularExpressions);
      if (wildcards)
        cbUse.Properties.Items.Add(GlossaryRes.Wildcards);

      SearchPattern currentPattern = SearchInFiles ? sifPattern : pattern;
      switch (currentPattern)
      {
        case SearchPattern.Regex:
          cbUse.SelectedIndex = regex ? (int)currentPattern : -1;
          break;
        case SearchPattern.Wildcard:
          cbUse.SelectedIndex = wildcards ? (int)currentPattern : -1;
          break;
        default:
          cbUse.SelectedIndex = (int)SearchPattern.Simple;
          break;
      }
    }
    private void SetButtonsState(bool state)
    {
      btnFind.Enabled = state;
      btnFindAll.Enabled = state;
      btnReplace.Enabled = state;
      btnReplaceAll.Enabled = state;
      btnMark.Enabled = state;
    }
    /// <summary>
    /// Matched against the localised item strings; any other non-empty text is taken as a
    /// directory.
    /// </summary>
    private LookInPlace GetLookIn(string item)
    {
      if (string.IsNullOrEmpty(item))
        return LookInPlace.Nothing;
      if (item == GlossaryRes.LookInPlaceCurrentDocument)
        return LookInPlace.CurrentDocument;
      if (item == GlossaryRes.LookInPlaceCurrentWindow)
        return LookInPlace.CurrentWindow;
      if (item == GlossaryRes.LookInPlaceSelection)
        return LookInPlace.Selection;
      if (item == GlossaryRes.LookInPlaceAllOpenDocuments)
        return LookInPlace.AllOpenDocuments;
      if (item == GlossaryRes.LookInPlaceCurrentProject)
        return LookInPlace.CurrentProject;
      return LookInPlace.Directory;
    }
    /// <summary>
    /// Providers are rebuilt first because the in-files modes change which places exist and which
    /// set the controls show.
    /// </summary>
    private void SetSearchMode(SearchMode mode)
    {
      searchMode = mode;
      UpdateProviders();
      UpdateControls();
      UpdateButtons();
    }
    /// <summary>
    /// Moves the chosen find text to the top of the MRU list; an item already first, or not in the
    /// list, is left alone.
    /// </summary>
    private void MoveOnTopSelectedItem()
    {
      string value = (string)cbFind.SelectedItem;
      int index = cbFind.Properties.Items.IndexOf(value);
      if (index > 0)
      {
        cbFind.Properties.Items.BeginUpdate();
        cbFind.Properties.Items.RemoveAt(index);
        cbFind.Properties.Items.EndUpdate();
        cbFind.Properties.Items.Insert(0, value);
      }
    }
    #endregion

    #region Controls and Initialization

    /// <summary>
    /// Designer-style construction; texts are replaced by InitializeStrings and most positions are
    /// recomputed by AdjustControls. Expanding or collapsing either options group raises
    /// SearchOptions_StateChanged, which redoes the layout.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      btnMark = new SimpleButton();
      cbFind = new MRUEdit();
      cbReplace = new MRUEdit();
      lbFind = new Label();
      lbReplace = new Label();
      chkCase = new CheckEdit();
      chkWord = new CheckEdit();
      chkUse = new CheckEdit();
      exFindOptions = new ExpandableControl();
      chkSearchUp = new CheckEdit();
      chkSearchHidden = new CheckEdit();
      cbUse = new ComboBoxEdit();
      cbFileTypes = new MRUEdit();
      lbFileTypes = new Label();
      btnFind = new SimpleButton();
      btnFindAll = new SimpleButton();
      btnReplace = new SimpleButton();
      btnReplaceAll = new SimpleButton();
      btnPatternListFind = new SimpleButton();
      cbLookIn = new ComboBoxEdit();
      lbLookIn = new Label();
      barManager = new DevExpress.XtraBars.BarManager(this.components);
      searchTools = new DevExpress.XtraBars.Bar();
      biSwitchFind = new BarDropDownItem();
      findPopup = new DevExpress.XtraBars.PopupMenu(this.components);
      biFind = new DevExpress.XtraBars.BarButtonItem();
      biFindInFiles = new DevExpress.XtraBars.BarButtonItem();
      biSwitchReplace = new BarDropDownItem();
      replacePopup = new DevExpress.XtraBars.PopupMenu(this.components);
      biReplace = new DevExpress.XtraBars.BarButtonItem();
      biReplaceInFiles = new DevExpress.XtraBars.BarButtonItem();
      barAndDockingController = new Devart.Shell.Controls.StyledBarAndDockingController(this.components);
      barDockControlTop = new DevExpress.XtraBars.BarDockControl();
      barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
      barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
      barDockControlRight = new DevExpress.XtraBars.BarDockControl();
      biRegex_AnySingleCharacter = new DevExpress.XtraBars.BarButtonItem();
      biRegex_ZeroOrMore = new DevExpress.XtraBars.BarButtonItem();
      biRegex_OneOrMore = new DevExpress.XtraBars.BarButtonItem();
      biRegex_BeginningOfLine = new DevExpress.XtraBars.BarButtonItem();
      biRegex_EndOfLine = new DevExpress.XtraBars.BarButtonItem();
      biRegex_BeginningOfWord = new DevExpress.XtraBars.BarButtonItem();
      biRegex_EndOfWord = new DevExpress.XtraBars.BarButtonItem();
      biRegex_LineBreak = new DevExpress.XtraBars.BarButtonItem();
      biRegex_AnyOneCharacterInTheSet = new DevExpress.XtraBars.BarButtonItem();
      biRegex_AnyOneCharacterNotInTheSet = new DevExpress.XtraBars.BarButtonItem();
      biRegex_Or = new DevExpress.XtraBars.BarButtonItem();
      biRegex_ESC = new DevExpress.XtraBars.BarButtonItem();
      biRegex_TagExpression = new DevExpress.XtraBars.BarButtonItem();
      biRegex_Identifier = new DevExpress.XtraBars.BarButtonItem();
      biRegex_QuotedString = new DevExpress.XtraBars.BarButtonItem();
      biRegex_SpaceOrTab = new DevExpress.XtraBars.BarButtonItem();
      biRegex_Integer = new DevExpress.XtraBars.BarButtonItem();
      biWC_AnyCharacter = new DevExpress.XtraBars.BarButtonItem();
      biWC_AnySingleCharacter = new DevExpress.XtraBars.BarButtonItem();
      biWC_AnySingleDigit = new DevExpress.XtraBars.BarButtonItem();
      biWC_AnyOneCharacterInTheSet = new DevExpress.XtraBars.BarButtonItem();
      biWC_AnyOneCharacterNotInTheSet = new DevExpress.XtraBars.BarButtonItem();
      biWC_ESC = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_FindWhat = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_TE1 = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_TE2 = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_TE3 = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_TE4 = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_TE5 = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_TE6 = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_TE7 = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_TE8 = new DevExpress.XtraBars.BarButtonItem();
      biRegexReplace_TE9 = new DevExpress.XtraBars.BarButtonItem();
      pnMain = new PanelControl();
      btnPatternListReplace = new SimpleButton();
      chkIncludeSubFolders = new CheckEdit();
      btnChooseFolder = new SimpleButton();
      exResultOptions = new ExpandableControl();
      chkKeepOpen = new CheckEdit();
      chkFileNamesOnly = new CheckEdit();
      regexPopup = new DevExpress.XtraBars.PopupMenu(this.components);
      wildcardPopup = new DevExpress.XtraBars.PopupMenu(this.components);
      replaceRegexPopup = new DevExpress.XtraBars.PopupMenu(this.components);
      ((ISupportInitialize)(cbFind.Properties)).BeginInit();
      ((ISupportInitialize)(cbReplace.Properties)).BeginInit();
      this.exFindOptions.SuspendLayout();
      ((ISupportInitialize)(cbUse.Properties)).BeginInit();
      ((ISupportInitialize)(cbFileTypes.Properties)).BeginInit();
      ((ISupportInitialize)(cbLookIn.Properties)).BeginInit();
      ((ISupportInitialize)(this.barManager)).BeginInit();
      ((ISupportInitialize)(this.findPopup)).BeginInit();
      ((ISupportInitialize)(this.replacePopup)).BeginInit();
      ((ISupportInitialize)(this.barAndDockingController)).BeginInit();
      this.pnMain.SuspendLayout();
      this.exResultOptions.SuspendLayout();
      ((ISupportInitialize)(this.regexPopup)).BeginInit();
      ((ISupportInitialize)(this.wildcardPopup)).BeginInit();
      ((ISupportInitialize)(this.replaceRegexPopup)).BeginInit();
      this.SuspendLayout();
      // 
      // btnMark
      // 
      this.btnMark.AutoSize = true;
      this.btnMark.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.btnMark.Location = new Point(184, 386);
      this.btnMark.Name = "btnMark";
      this.btnMark.Size = new Size(80, 23);
      this.btnMark.TabIndex = 17;
      this.btnMark.Click += new EventHandler(this.MarkAllClicked);
      this.btnMark.Text = "&Bookmark All";
      // 
      // cbFind
      // 
      this.cbFind.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.cbFind.Location = new Point(8, 20);
      this.cbFind.Name = "cbFind";
      this.cbFind.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
      new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.cbFind.Properties.CaseSensitiveSearch = true;
      this.cbFind.Properties.ImmediatePopup = false;
      this.cbFind.Properties.MaxItemCount = 20;
      this.cbFind.Properties.EditValueChanged += new EventHandler(this.cbFind_EditValueChanged);
      this.cbFind.Size = new Size(230, 22);
      this.cbFind.TabIndex = 1;
      this.cbFind.CloseUp += new DevExpress.XtraEditors.Controls.CloseUpEventHandler(this.cbFind_CloseUp);
      // 
      // cbReplace
      // 
      this.cbReplace.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.cbReplace.Location = new Point(8, 62);
      this.cbReplace.Name = "cbReplace";
      this.cbReplace.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
      new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.cbReplace.Properties.CaseSensitiveSearch = true;
      this.cbReplace.Properties.ImmediatePopup = false;
      this.cbReplace.Properties.MaxItemCount = 20;
      this.cbReplace.Size = new Size(230, 22);
      this.cbReplace.TabIndex = 4;
      // 
      // lbFind
      // 
      this.lbFind.AutoSize = true;
      this.lbFind.FlatStyle = FlatStyle.System;
      this.lbFind.Location = new Point(8, 4);
      this.lbFind.Name = "lbFind";
      this.lbFind.Size = new Size(56, 13);
      this.lbFind.TabIndex = 0;
      this.lbFind.Text = "Fi&nd what:";
      // 
      // lbReplace
      // 
      this.lbReplace.AutoSize = true;
      this.lbReplace.FlatStyle = FlatStyle.System;
      this.lbReplace.Location = new Point(8, 46);
      this.lbReplace.Name = "lbReplace";
      this.lbReplace.Size = new Size(72, 13);
      this.lbReplace.TabIndex = 3;
      this.lbReplace.Text = "Re&place with:";
      // 
      // chkCase
      // 
      this.chkCase.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.chkCase.Location = new Point(16, 22);
      this.chkCase.Name = "chkCase";
      this.chkCase.Size = new Size(100, 16);
      this.chkCase.TabIndex = 8;
      this.chkCase.CheckedChanged += new EventHandler(this.OptionsChanged);
      this.chkCase.Text = "Match &case";
      // 
      // chkWord
      // 
      this.chkWord.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.chkWord.Location = new Point(16, 44);
      this.chkWord.Name = "chkWord";
      this.chkWord.Size = new Size(116, 16);
      this.chkWord.TabIndex = 9;
      this.chkWord.CheckedChanged += new EventHandler(this.OptionsChanged);
      this.chkWord.Text = "Match &whole word";
      // 
      // chkUse
      // 
      this.chkUse.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.chkUse.Location = new Point(16, 110);
      this.chkUse.Name = "chkUse";
      this.chkUse.Size = new Size(100, 16);
      this.chkUse.TabIndex = 12;
      this.chkUse.CheckedChanged += new EventHandler(this.UseCheckedChanged);
      this.chkUse.Text = "Us&e";
      // 
      // exFindOptions
      // 
      this.exFindOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.exFindOptions.CollapsedHeight = 20;
      this.exFindOptions.Controls.Add(this.chkUse);
      this.exFindOptions.Controls.Add(this.chkSearchUp);
      this.exFindOptions.Controls.Add(this.chkWord);
      this.exFindOptions.Controls.Add(this.chkSearchHidden);
      this.exFindOptions.Controls.Add(this.chkCase);
      this.exFindOptions.Controls.Add(this.cbUse);
      this.exFindOptions.Controls.Add(this.cbFileTypes);
      this.exFindOptions.Controls.Add(this.lbFileTypes);
      this.exFindOptions.IsExpanded = true;
      this.exFindOptions.Location = new Point(8, 134);
      this.exFindOptions.Name = "exFindOptions";
      this.exFindOptions.Size = new Size(256, 162);
      this.exFindOptions.TabIndex = 10;
      this.exFindOptions.Collapse += new EventHandler(this.SearchOptions_StateChanged);
      this.exFindOptions.Expand += new EventHandler(this.SearchOptions_StateChanged);
      this.exFindOptions.Text = "Find &options";
      // 
      // chkSearchUp
      // 
      this.chkSearchUp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.chkSearchUp.Location = new Point(16, 88);
      this.chkSearchUp.Name = "chkSearchUp";
      this.chkSearchUp.Size = new Size(200, 16);
      this.chkSearchUp.TabIndex = 11;
      this.chkSearchUp.CheckedChanged += new EventHandler(this.OptionsChanged);
      this.chkSearchUp.Text = "Search &up";
      // 
      // chkSearchHidden
      // 
      this.chkSearchHidden.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.chkSearchHidden.Checked = true;
      this.chkSearchHidden.CheckState = CheckState.Checked;
      this.chkSearchHidden.Location = new Point(16, 66);
      this.chkSearchHidden.Name = "chkSearchHidden";
      this.chkSearchHidden.Size = new Size(200, 16);
      this.chkSearchHidden.TabIndex = 10;
      this.chkSearchHidden.CheckedChanged += new EventHandler(this.OptionsChanged);
      this.chkSearchHidden.Text = "Search &hidden text";
      // 
      // comboUse
      // 
      this.cbUse.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.cbUse.EditValue = "";
      this.cbUse.Location = new Point(30, 128);
      this.cbUse.Name = "cbUse";
      this.cbUse.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
      new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.cbUse.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
      this.cbUse.Size = new Size(218, 22);
      this.cbUse.TabIndex = 13;
      this.cbUse.EditValueChanged += new EventHandler(this.cbUse_EditValueChanged);
      // 
      // cbFileTypes
      // 
      this.cbFileTypes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.cbFileTypes.Location = new Point(16, 127);
      this.cbFileTypes.Name = "cbFileTypes";
      this.cbFileTypes.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
      new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.cbFileTypes.Properties.ImmediatePopup = false;
      this.cbFileTypes.Size = new Size(232, 22);
      this.cbFileTypes.TabIndex = 22;
      this.cbFileTypes.Visible = false;
      this.cbFileTypes.EditValueChanged += new EventHandler(this.cbFileTypes_EditValueChanged);
      this.cbFileTypes.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbFileTypes_QueryPopUp);
      // 
      // lbFileTypes
      // 
      this.lbFileTypes.FlatStyle = FlatStyle.System;
      this.lbFileTypes.AutoSize = true;
      this.lbFileTypes.Location = new Point(13, 111);
      this.lbFileTypes.Name = "lbFileTypes";
      this.lbFileTypes.Size = new Size(119, 13);
      this.lbFileTypes.TabIndex = 21;
      this.lbFileTypes.Text = "Look at these file &types:";
      this.lbFileTypes.Visible = false;
      // 
      // btnFind
      // 
      this.btnFind.AutoSize = true;
      this.btnFind.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.btnFind.Location = new Point(8, 386);
      this.btnFind.Name = "btnFind";
      this.btnFind.Size = new Size(80, 23);
      this.btnFind.TabIndex = 14;
      this.btnFind.Click += new EventHandler(this.FindClicked);
      this.btnFind.Text = "&Find Next";
      // 
      // btnFindAll
      // 
      this.btnFindAll.AutoSize = true;
      this.btnFindAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.btnFindAll.Location = new Point(184, 386);
      this.btnFindAll.Name = "btnFindAll";
      this.btnFindAll.Size = new Size(80, 23);
      this.btnFindAll.TabIndex = 18;
      this.btnFindAll.Click += new EventHandler(this.FindAllClicked);
      this.btnFindAll.Text = "&Find All";
      // 
      // btnReplace
      // 
      this.btnReplace.AutoSize = true;
      this.btnReplace.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.btnReplace.Location = new Point(96, 386);
      this.btnReplace.Name = "btnReplace";
      this.btnReplace.Size = new Size(80, 23);
      this.btnReplace.TabIndex = 15;
      this.btnReplace.Click += new EventHandler(this.ReplaceClicked);
      this.btnReplace.Text = "&Replace";
      // 
      // btnReplaceAll
      // 
      this.btnReplaceAll.AutoSize = true;
      this.btnReplaceAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.btnReplaceAll.Location = new Point(184, 386);
      this.btnReplaceAll.Name = "btnReplaceAll";
      this.btnReplaceAll.Size = new Size(80, 23);
      this.btnReplaceAll.TabIndex = 16;
      this.btnReplaceAll.Click += new EventHandler(this.ReplaceAllClicked);
      this.btnReplaceAll.Text = "Replace &All";
      // 
      // btnPatternListFind
      // 
      this.btnPatternListFind.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.btnPatternListFind.Location = new Point(244, 19);
      this.btnPatternListFind.Name = "btnPatternListFind";
      this.btnPatternListFind.Size = new Size(20, 20);
      this.btnPatternListFind.TabIndex = 14;
      this.btnPatternListFind.Click += new EventHandler(this.btnPatternListFind_Clicked);
      this.btnPatternListFind.Text = @"►";
      // 
      // cbLookIn
      // 
      this.cbLookIn.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.cbLookIn.Location = new Point(8, 104);
      this.cbLookIn.Name = "cbLookIn";
      this.cbLookIn.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
      new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.cbLookIn.Properties.ImmediatePopup = false;
      this.cbLookIn.Properties.AutoComplete = false;
      this.cbLookIn.Properties.EditValueChanged += new EventHandler(this.cbLookIn_EditValueChanged);
      this.cbLookIn.Size = new Size(256, 22);
      this.cbLookIn.TabIndex = 7;
      // 
      // lbLookIn
      // 
      this.lbLookIn.AutoSize = true;
      this.lbLookIn.FlatStyle = FlatStyle.System;
      this.lbLookIn.Location = new Point(8, 88);
      this.lbLookIn.Name = "lbLookIn";
      this.lbLookIn.Size = new Size(45, 13);
      this.lbLookIn.TabIndex = 6;
      this.lbLookIn.Text = "&Look in:";
      // 
      // barManager
      // 
      this.barManager.AllowCustomization = false;
      this.barManager.AllowMoveBarOnToolbar = false;
      this.barManager.AllowQuickCustomization = false;
      this.barManager.AllowShowToolbarsPopup = false;
      this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
      this.searchTools});
      this.barManager.Controller = this.barAndDockingController;
      this.barManager.DockControls.Add(this.barDockControlTop);
      this.barManager.DockControls.Add(this.barDockControlBottom);
      this.barManager.DockControls.Add(this.barDockControlLeft);
      this.barManager.DockControls.Add(this.barDockControlRight);
      this.barManager.Form = this;
      this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
      this.biSwitchFind,
      this.biFind,
      this.biFindInFiles,
      this.biSwitchReplace,
      this.biReplace,
      this.biReplaceInFiles,
      this.biRegex_AnySingleCharacter,
      this.biRegex_ZeroOrMore,
      this.biRegex_OneOrMore,
      this.biRegex_BeginningOfLine,
      this.biRegex_EndOfLine,
      this.biRegex_BeginningOfWord,
      this.biRegex_EndOfWord,
      this.biRegex_LineBreak,
      this.biRegex_AnyOneCharacterInTheSet,
      this.biRegex_AnyOneCharacterNotInTheSet,
      this.biRegex_Or,
      this.biRegex_ESC,
      this.biRegex_TagExpression,
      this.biRegex_Identifier,
      this.biRegex_QuotedString,
      this.biRegex_SpaceOrTab,
      this.biRegex_Integer,
      this.biWC_AnyCharacter,
      this.biWC_AnySingleCharacter,
      this.biWC_AnySingleDigit,
      this.biWC_AnyOneCharacterInTheSet,
      this.biWC_AnyOneCharacterNotInTheSet,
      this.biWC_ESC,
      this.biRegexReplace_FindWhat,
      this.biRegexReplace_TE1,
      this.biRegexReplace_TE2,
      this.biRegexReplace_TE3,
      this.biRegexReplace_TE4,
      this.biRegexReplace_TE5,
      this.biRegexReplace_TE6,
      this.biRegexReplace_TE7,
      this.biRegexReplace_TE8,
      this.biRegexReplace_TE9});
      this.barManager.MaxItemId = 41;
      this.barManager.MenuAnimationType = DevExpress.XtraBars.AnimationType.None;
      // 
      // searchTools
      // 
      this.searchTools.BarName = "searchTools";
      this.searchTools.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
      this.searchTools.DockCol = 0;
      this.searchTools.DockRow = 0;
      this.searchTools.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
      this.searchTools.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
      new DevExpress.XtraBars.LinkPersistInfo(this.biSwitchFind),
      new DevExpress.XtraBars.LinkPersistInfo(this.biSwitchReplace, true)});
      this.searchTools.OptionsBar.AllowQuickCustomization = false;
      this.searchTools.OptionsBar.DisableClose = true;
      this.searchTools.OptionsBar.DrawDragBorder = false;
      this.searchTools.OptionsBar.RotateWhenVertical = false;
      this.searchTools.OptionsBar.UseWholeRow = true;
      // 
      // biSwitchFind
      // 
      this.biSwitchFind.DropDownControl = this.findPopup;
      this.biSwitchFind.Id = 0;
      this.biSwitchFind.Name = "biSwitchFind";
      this.biSwitchFind.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biSwitchFind_ItemClick);
      // 
      // findPopup
      // 
      this.findPopup.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
      new DevExpress.XtraBars.LinkPersistInfo(this.biFind),
      new DevExpress.XtraBars.LinkPersistInfo(this.biFindInFiles)});
      this.findPopup.Manager = this.barManager;
      this.findPopup.Name = "findPopup";
      // 
      // biFind
      // 
      this.biFind.Id = 1;
      this.biFind.Name = "biFind";
      this.biFind.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biFind_ItemClick);
      this.biFind.Caption = "Find";
      this.biFind.Description = "Switch to Find";
      // 
      // biFindInFiles
      // 
      this.biFindInFiles.Id = 2;
      this.biFindInFiles.Name = "biFindInFiles";
      this.biFindInFiles.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biFindInFiles_ItemClick);
      this.biFindInFiles.Caption = "Find in Files";
      this.biFindInFiles.Description = "Switch to Find in Files";
      // 
      // biSwitchReplace
      // 
      this.biSwitchReplace.DropDownControl = this.replacePopup;
      this.biSwitchReplace.Id = 3;
      this.biSwitchReplace.Name = "biSwitchReplace";
      this.biSwitchReplace.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biSwitchReplace_ItemClick);
      // 
      // replacePopup
      // 
      this.replacePopup.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
      new DevExpress.XtraBars.LinkPersistInfo(this.biReplace),
      new DevExpress.XtraBars.LinkPersistInfo(this.biReplaceInFiles)});
      this.replacePopup.Manager = this.barManager;
      this.replacePopup.Name = "replacePopup";
      // 
      // biReplace
      // 
      this.biReplace.Id = 4;
      this.biReplace.Name = "biReplace";
      this.biReplace.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biReplace_ItemClick);
      this.biReplace.Caption = "Replace";
      this.biReplace.Description = "Switch to Replace";
      // 
      // biReplaceInFiles
      // 
      this.biReplaceInFiles.Id = 5;
      this.biReplaceInFiles.Name = "biReplaceInFiles";
      this.biReplaceInFiles.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biReplaceInFiles_ItemClick);
      this.biReplaceInFiles.Caption = "Replace in Files";
      this.biReplaceInFiles.Description = "Switch to Replace in Files";
      // 
      // barAndDockingController
      // 
      this.barAndDockingController.PropertiesBar.AllowLinkLighting = false;
      this.barAndDockingController.PropertiesBar.MenuAnimationType = DevExpress.XtraBars.AnimationType.None;
      this.barAndDockingController.PropertiesBar.ScaleIcons = false;
      // 
      // biRegex_AnySingleCharacter
      // 
      this.biRegex_AnySingleCharacter.Id = 5;
      this.biRegex_AnySingleCharacter.Name = "biRegex_AnySingleCharacter";
      this.biRegex_AnySingleCharacter.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_AnySingleCharacter.Caption = ".  Any single character";
      // 
      // biRegex_ZeroOrMore
      // 
      this.biRegex_ZeroOrMore.Id = 6;
      this.biRegex_ZeroOrMore.Name = "biRegex_ZeroOrMore";
      this.biRegex_ZeroOrMore.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_ZeroOrMore.Caption = "*  Zero or more";
      // 
      // biRegex_OneOrMore
      // 
      this.biRegex_OneOrMore.Id = 23;
      this.biRegex_OneOrMore.Name = "biRegex_OneOrMore";
      this.biRegex_OneOrMore.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_OneOrMore.Caption = "+  One or more";
      // 
      // biRegex_BeginningOfLine
      // 
      this.biRegex_BeginningOfLine.Id = 8;
      this.biRegex_BeginningOfLine.Name = "biRegex_BeginningOfLine";
      this.biRegex_BeginningOfLine.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_BeginningOfLine.Caption = "^  Beginning of line";
      // 
      // biRegex_EndOfLine
      // 
      this.biRegex_EndOfLine.Id = 9;
      this.biRegex_EndOfLine.Name = "biRegex_EndOfLine";
      this.biRegex_EndOfLine.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_EndOfLine.Caption = "$  End of line";
      // 
      // biRegex_BeginningOfWord
      // 
      this.biRegex_BeginningOfWord.Id = 10;
      this.biRegex_BeginningOfWord.Name = "biRegex_BeginningOfWord";
      this.biRegex_BeginningOfWord.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_BeginningOfWord.Caption = "<  Beginning of word";
      // 
      // biRegex_EndOfWord
      // 
      this.biRegex_EndOfWord.Id = 11;
      this.biRegex_EndOfWord.Name = "biRegex_EndOfWord";
      this.biRegex_EndOfWord.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_EndOfWord.Caption = ">  End of word";
      // 
      // biRegex_LineBreak
      // 
      this.biRegex_LineBreak.Id = 12;
      this.biRegex_LineBreak.Name = "biRegex_LineBreak";
      this.biRegex_LineBreak.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_LineBreak.Caption = "\n  Line break";
      // 
      // biRegex_AnyOneCharacterInTheSet
      // 
      this.biRegex_AnyOneCharacterInTheSet.Id = 13;
      this.biRegex_AnyOneCharacterInTheSet.Name = "biRegex_AnyOneCharacterInTheSet";
      this.biRegex_AnyOneCharacterInTheSet.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_AnyOneCharacterInTheSet.Caption = "[ ]  Any one character in the set";
      // 
      // biRegex_AnyOneCharacterNotInTheSet
      // 
      this.biRegex_AnyOneCharacterNotInTheSet.Id = 14;
      this.biRegex_AnyOneCharacterNotInTheSet.Name = "biRegex_AnyOneCharacterNotInTheSet";
      this.biRegex_AnyOneCharacterNotInTheSet.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_AnyOneCharacterNotInTheSet.Caption = "[^ ]  Any one character not in the set";
      // 
      // biRegex_Or
      // 
      this.biRegex_Or.Id = 16;
      this.biRegex_Or.Name = "biRegex_Or";
      this.biRegex_Or.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_Or.Caption = "|  Or";
      // 
      // biRegex_ESC
      // 
      this.biRegex_ESC.Id = 17;
      this.biRegex_ESC.Name = "biRegex_ESC";
      this.biRegex_ESC.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_ESC.Caption = "\\  Escape Special Character";
      // 
      // biRegex_TagExpression
      // 
      this.biRegex_TagExpression.Id = 18;
      this.biRegex_TagExpression.Name = "biRegex_TagExpression";
      this.biRegex_TagExpression.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_TagExpression.Caption = "{ }  Tag Expression";
      // 
      // biRegex_Identifier
      // 
      this.biRegex_Identifier.Id = 19;
      this.biRegex_Identifier.Name = "biRegex_Identifier";
      this.biRegex_Identifier.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_Identifier.Caption = ":i  SQL identifier";
      // 
      // biRegex_QuotedString
      // 
      this.biRegex_QuotedString.Id = 20;
      this.biRegex_QuotedString.Name = "biRegex_QuotedString";
      this.biRegex_QuotedString.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_QuotedString.Caption = ":q  Quoted string";
      // 
      // biRegex_SpaceOrTab
      // 
      this.biRegex_SpaceOrTab.Id = 21;
      this.biRegex_SpaceOrTab.Name = "biRegex_SpaceOrTab";
      this.biRegex_SpaceOrTab.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_SpaceOrTab.Caption = ":b  Space or Tab";
      // 
      // biRegex_Integer
      // 
      this.biRegex_Integer.Id = 22;
      this.biRegex_Integer.Name = "biRegex_Integer";
      this.biRegex_Integer.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biRegex_Integer.Caption = ":z  Integer";
      // 
      // biWC_AnyCharacter
      // 
      this.biWC_AnyCharacter.Id = 24;
      this.biWC_AnyCharacter.Name = "biWC_AnyCharacter";
      this.biWC_AnyCharacter.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biWC_AnyCharacter.Caption = "*  Zero or more of any character";
      // 
      // biWC_AnySingleCharacter
      // 
      this.biWC_AnySingleCharacter.Id = 25;
      this.biWC_AnySingleCharacter.Name = "biWC_AnySingleCharacter";
      this.biWC_AnySingleCharacter.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biWC_AnySingleCharacter.Caption = "?  Any single character";
      // 
      // biWC_AnySingleDigit
      // 
      this.biWC_AnySingleDigit.Id = 26;
      this.biWC_AnySingleDigit.Name = "biWC_AnySingleDigit";
      this.biWC_AnySingleDigit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biWC_AnySingleDigit.Caption = "#  Any single digit";
      // 
      // biWC_AnyOneCharacterInTheSet
      // 
      this.biWC_AnyOneCharacterInTheSet.Id = 27;
      this.biWC_AnyOneCharacterInTheSet.Name = "biWC_AnyOneCharacterInTheSet";
      this.biWC_AnyOneCharacterInTheSet.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biWC_AnyOneCharacterInTheSet.Caption = "[ ]  Any one character in the set";
      // 
      // biWC_AnyOneCharacterNotInTheSet
      // 
      this.biWC_AnyOneCharacterNotInTheSet.Id = 28;
      this.biWC_AnyOneCharacterNotInTheSet.Name = "biWC_AnyOneCharacterNotInTheSet";
      this.biWC_AnyOneCharacterNotInTheSet.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biWC_AnyOneCharacterNotInTheSet.Caption = "[! ]  Any one character not in the set";
      // 
      // biWC_ESC
      // 
      this.biWC_ESC.Id = 29;
      this.biWC_ESC.Name = "biWC_ESC";
      this.biWC_ESC.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListFindItem_Clicked);
      this.biWC_ESC.Caption = "\\  Escape Special Character";
      // 
      // biRegexReplace_FindWhat
      // 
      this.biRegexReplace_FindWhat.Id = 30;
      this.biRegexReplace_FindWhat.Name = "biRegexReplace_FindWhat";
      this.biRegexReplace_FindWhat.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_FindWhat.Caption = "'Find What' Text";
      // 
      // biRegexReplace_TE1
      // 
      this.biRegexReplace_TE1.Id = 31;
      this.biRegexReplace_TE1.Name = "biRegexReplace_TE1";
      this.biRegexReplace_TE1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_TE1.Caption = "Tagged Expression 1";
      // 
      // biRegexReplace_TE2
      // 
      this.biRegexReplace_TE2.Id = 32;
      this.biRegexReplace_TE2.Name = "biRegexReplace_TE2";
      this.biRegexReplace_TE2.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_TE2.Caption = "Tagged Expression 2";
      // 
      // biRegexReplace_TE3
      // 
      this.biRegexReplace_TE3.Id = 33;
      this.biRegexReplace_TE3.Name = "biRegexReplace_TE3";
      this.biRegexReplace_TE3.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_TE3.Caption = "Tagged Expression 3";
      // 
      // biRegexReplace_TE4
      // 
      this.biRegexReplace_TE4.Id = 35;
      this.biRegexReplace_TE4.Name = "biRegexReplace_TE4";
      this.biRegexReplace_TE4.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_TE4.Caption = "Tagged Expression 4";
      // 
      // biRegexReplace_TE5
      // 
      this.biRegexReplace_TE5.Id = 36;
      this.biRegexReplace_TE5.Name = "biRegexReplace_TE5";
      this.biRegexReplace_TE5.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_TE5.Caption = "Tagged Expression 5";
      // 
      // biRegexReplace_TE6
      // 
      this.biRegexReplace_TE6.Id = 37;
      this.biRegexReplace_TE6.Name = "biRegexReplace_TE6";
      this.biRegexReplace_TE6.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_TE6.Caption = "Tagged Expression 6";
      // 
      // biRegexReplace_TE7
      // 
      this.biRegexReplace_TE7.Id = 38;
      this.biRegexReplace_TE7.Name = "biRegexReplace_TE7";
      this.biRegexReplace_TE7.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_TE7.Caption = "Tagged Expression 7";
      // 
      // biRegexReplace_TE8
      // 
      this.biRegexReplace_TE8.Id = 39;
      this.biRegexReplace_TE8.Name = "biRegexReplace_TE8";
      this.biRegexReplace_TE8.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_TE8.Caption = "Tagged Expression 8";
      // 
      // biRegexReplace_TE9
      // 
      this.biRegexReplace_TE9.Id = 40;
      this.biRegexReplace_TE9.Name = "biRegexReplace_TE9";
      this.biRegexReplace_TE9.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biPatternListReplaceItem_Clicked);
      this.biRegexReplace_TE9.Caption = "Tagged Expression 9";
      // 
      // pnMain
      // 
      this.pnMain.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
      this.pnMain.Controls.Add(this.btnPatternListReplace);
      this.pnMain.Controls.Add(this.exFindOptions);
      this.pnMain.Controls.Add(this.chkIncludeSubFolders);
      this.pnMain.Controls.Add(this.btnChooseFolder);
      this.pnMain.Controls.Add(this.btnPatternListFind);
      this.pnMain.Controls.Add(this.cbFind);
      this.pnMain.Controls.Add(this.lbFind);
      this.pnMain.Controls.Add(this.cbReplace);
      this.pnMain.Controls.Add(this.lbReplace);
      this.pnMain.Controls.Add(this.cbLookIn);
      this.pnMain.Controls.Add(this.lbLookIn);
      this.pnMain.Controls.Add(this.btnFind);
      this.pnMain.Controls.Add(this.btnFindAll);
      this.pnMain.Controls.Add(this.btnReplace);
      this.pnMain.Controls.Add(this.btnReplaceAll);
      this.pnMain.Controls.Add(this.btnMark);
      this.pnMain.Controls.Add(this.exResultOptions);
      this.pnMain.Location = new Point(0, 0);
      this.pnMain.Name = "pnMain";
      this.pnMain.Size = new Size(272, 442);
      this.pnMain.TabIndex = 6;
      this.pnMain.VisibleChanged += new EventHandler(this.pnMain_VisibleChanged);
      // 
      // btnPatternListReplace
      // 
      this.btnPatternListReplace.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.btnPatternListReplace.Location = new Point(244, 61);
      this.btnPatternListReplace.Name = "btnPatternListReplace";
      this.btnPatternListReplace.TabIndex = 22;
      this.btnPatternListReplace.Text = @"►";
      this.btnPatternListReplace.Click += new EventHandler(this.btnPatternListReplace_Clicked);
      // 
      // chkIncludeSubFolders
      // 
      this.chkIncludeSubFolders.Checked = true;
      this.chkIncludeSubFolders.CheckState = CheckState.Checked;
      this.chkIncludeSubFolders.Enabled = false;
      this.chkIncludeSubFolders.Location = new Point(8, 134);
      this.chkIncludeSubFolders.Name = "chkIncludeSubFolders";
      this.chkIncludeSubFolders.Properties.AutoWidth = true;
      this.chkIncludeSubFolders.Size = new Size(115, 17);
      this.chkIncludeSubFolders.TabIndex = 20;
      this.chkIncludeSubFolders.Text = "Include &sub-folders";
      this.chkIncludeSubFolders.Visible = false;
      // 
      // btnChooseFolder
      // 
      this.btnChooseFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.btnChooseFolder.Enabled = false;
      this.btnChooseFolder.Location = new Point(244, 62);
      this.btnChooseFolder.Name = "btnChooseFolder";
      this.btnChooseFolder.TabIndex = 19;
      this.btnChooseFolder.Text = "&...";
      this.btnChooseFolder.Visible = false;
      this.btnChooseFolder.Click += new EventHandler(this.btnChooseFolder_Clicked);
      // 
      // exResultOptions
      // 
      this.exResultOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.exResultOptions.CollapsedHeight = 20;
      this.exResultOptions.Controls.Add(this.chkKeepOpen);
      this.exResultOptions.Controls.Add(this.chkFileNamesOnly);
      this.exResultOptions.IsExpanded = true;
      this.exResultOptions.Location = new Point(8, 304);
      this.exResultOptions.Name = "exResultOptions";
      this.exResultOptions.Size = new Size(256, 74);
      this.exResultOptions.TabIndex = 21;
      this.exResultOptions.Collapse += new EventHandler(this.SearchOptions_StateChanged);
      this.exResultOptions.Expand += new EventHandler(this.SearchOptions_StateChanged);
      this.exResultOptions.Text = "&Result options";
      // 
      // chkKeepOpen
      // 
      this.chkKeepOpen.Enabled = false;
      this.chkKeepOpen.Location = new Point(16, 40);
      this.chkKeepOpen.Name = "chkKeepOpen";
      this.chkKeepOpen.Properties.AutoWidth = true;
      this.chkKeepOpen.Size = new Size(163, 30);
      this.chkKeepOpen.TabIndex = 4;
      this.chkKeepOpen.Text = "&Keep modified files open after\n Replace All";
      // 
      // chkFileNamesOnly
      // 
      this.chkFileNamesOnly.Enabled = false;
      this.chkFileNamesOnly.Location = new Point(16, 18);
      this.chkFileNamesOnly.Name = "chkFileNamesOnly";
      this.chkFileNamesOnly.Properties.AutoWidth = true;
      this.chkFileNamesOnly.Size = new Size(132, 17);
      this.chkFileNamesOnly.TabIndex = 3;
      this.chkFileNamesOnly.Text = "&Display file names only";
      // 
      // regexPopup
      // 
      this.regexPopup.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_AnySingleCharacter),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_ZeroOrMore),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_OneOrMore),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_BeginningOfLine, true),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_EndOfLine),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_BeginningOfWord),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_EndOfWord),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_LineBreak),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_AnyOneCharacterInTheSet, true),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_AnyOneCharacterNotInTheSet),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_Or),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_ESC),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_TagExpression),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_Identifier, true),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_QuotedString),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_SpaceOrTab),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegex_Integer)});
      this.regexPopup.Manager = this.barManager;
      this.regexPopup.Name = "regexPopup";
      // 
      // wildcardPopup
      // 
      this.wildcardPopup.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
      new DevExpress.XtraBars.LinkPersistInfo(this.biWC_AnyCharacter),
      new DevExpress.XtraBars.LinkPersistInfo(this.biWC_AnySingleCharacter),
      new DevExpress.XtraBars.LinkPersistInfo(this.biWC_AnySingleDigit),
      new DevExpress.XtraBars.LinkPersistInfo(this.biWC_AnyOneCharacterInTheSet),
      new DevExpress.XtraBars.LinkPersistInfo(this.biWC_AnyOneCharacterNotInTheSet),
      new DevExpress.XtraBars.LinkPersistInfo(this.biWC_ESC)});
      this.wildcardPopup.Manager = this.barManager;
      this.wildcardPopup.Name = "wildcardPopup";
      // 
      // replaceRegexPopup
      // 
      this.replaceRegexPopup.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_FindWhat),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_TE1),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_TE2),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_TE3),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_TE4),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_TE5),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_TE6),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_TE7),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_TE8),
      new DevExpress.XtraBars.LinkPersistInfo(this.biRegexReplace_TE9)});
      this.replaceRegexPopup.Manager = this.barManager;
      this.replaceRegexPopup.Name = "replaceRegexPopup";
      // 
      // FindReplaceControl
      // 
      this.Controls.Add(this.pnMain);
      this.Controls.Add(this.barDockControlLeft);
      this.Controls.Add(this.barDockControlRight);
      this.Controls.Add(this.barDockControlBottom);
      this.Controls.Add(this.barDockControlTop);
      this.Name = "FindReplaceControl";
      this.Size = new Size(272, 442);
      this.MinimumSize = new System.Drawing.Size(180, 200);

      ((ISupportInitialize)(cbFind.Properties)).EndInit();
      ((ISupportInitialize)(cbReplace.Properties)).EndInit();
      this.exFindOptions.ResumeLayout(false);
      this.exFindOptions.PerformLayout();
      ((ISupportInitialize)(cbUse.Properties)).EndInit();
      ((ISupportInitialize)(cbFileTypes.Properties)).EndInit();
      ((ISupportInitialize)(cbLookIn.Properties)).EndInit();
      ((ISupportInitialize)(this.barManager)).EndInit();
      ((ISupportInitialize)(this.findPopup)).EndInit();
      ((ISupportInitialize)(this.replacePopup)).EndInit();
      ((ISupportInitialize)(this.barAndDockingController)).EndInit();
      this.pnMain.ResumeLayout(false);
      this.pnMain.PerformLayout();
      this.exResultOptions.ResumeLayout(false);
      this.exResultOptions.PerformLayout();
      ((ISupportInitialize)(this.regexPopup)).EndInit();
      ((ISupportInitialize)(this.wildcardPopup)).EndInit();
      ((ISupportInitialize)(this.replaceRegexPopup)).EndInit();
      this.ResumeLayout(false);
    }
    /// <summary>
    /// Replaces the designer texts and captions with the shell's resource strings.
    /// </summary>
    private void InitializeStrings()
    {
      this.btnMark.Text = ShellRes.FindReplaceControl_btnMark_Text;
      this.lbFind.Text = ShellRes.FindReplaceControl_lbFind_Text;
      this.lbReplace.Text = ShellRes.FindReplaceControl_lbReplace_Text;
      this.chkCase.Text = ShellRes.FindReplaceControl_chkCase_Text;
      this.chkWord.Text = ShellRes.FindReplaceControl_chkWord_Text;
      this.chkUse.Text = ShellRes.FindReplaceControl_chkUse_Text;
      this.exFindOptions.Text = ShellRes.FindReplaceControl_exFindOptions_Text;
      this.chkSearchUp.Text = ShellRes.FindReplaceControl_chkSearchUp_Text;
      this.chkSearchHidden.Text = ShellRes.FindReplaceControl_chkSearchHidden_Text;
      this.lbFileTypes.Text = ShellRes.FindReplaceControl_lbFileTypes_Text;
      this.btnFind.Text = ShellRes.FindReplaceControl_btnFind_Text;
      this.btnFindAll.Text = ShellRes.FindReplaceControl_btnFindAll_Text;
      this.btnReplace.Text = ShellRes.FindReplaceControl_btnReplace_Text;
      this.btnReplaceAll.Text = ShellRes.FindReplaceControl_btnReplaceAll_Text;
      this.btnPatternListFind.Text = ShellRes.FindReplaceControl_btnPatternListFind_Text;
      this.lbLookIn.Text = ShellRes.FindReplaceControl_lbLookIn_Text;

      this.biFind.Caption = ShellRes.FindReplaceControl_biFind_Caption;
      this.biFind.Description = ShellRes.FindReplaceControl_biFind_Description;
      this.biFindInFiles.Caption = ShellRes.FindReplaceControl_biFindInFiles_Caption;
      this.biFindInFiles.Description = ShellRes.FindReplaceControl_biFindInFiles_Description;
      this.biReplace.Caption = ShellRes.FindReplaceControl_biReplace_Caption;
      this.biReplace.Description = ShellRes.FindReplaceControl_biReplace_Description;
      this.biReplaceInFiles.Caption = ShellRes.FindReplaceControl_biReplaceInFiles_Caption;
      this.biReplaceInFiles.Description = ShellRes.FindReplaceControl_biReplaceInFiles_Description;

      this.biRegex_AnySingleCharacter.Caption = ShellRes.FindReplaceControl_biRegexAnySingleCharacter_Caption;
      this.biRegex_ZeroOrMore.Caption = ShellRes.FindReplaceControl_biRegexZeroOrMore_Caption;
      this.biRegex_OneOrMore.Caption = ShellRes.FindReplaceControl_biRegexOneOrMore_Caption;
      this.biRegex_BeginningOfLine.Caption = ShellRes.FindReplaceControl_biRegexBeginningOfLine_Caption;
      this.biRegex_EndOfLine.Caption = ShellRes.FindReplaceControl_biRegexEndOfLine_Caption;
      this.biRegex_BeginningOfWord.Caption = ShellRes.FindReplaceControl_biRegexBeginningOfWord_Caption;
      this.biRegex_EndOfWord.Caption = ShellRes.FindReplaceControl_biRegexEndOfWord_Caption;
      this.biRegex_LineBreak.Caption = ShellRes.FindReplaceControl_biRegexLineBreak_Caption;
      this.biRegex_AnyOneCharacterInTheSet.Caption = ShellRes.FindReplaceControl_biRegexAnyOneCharacterInTheSet_Caption;
      this.biRegex_AnyOneCharacterNotInTheSet.Caption = ShellRes.FindReplaceControl_biRegexAnyOneCharacterNotInTheSet_Caption;
      this.biRegex_Or.Caption = ShellRes.FindReplaceControl_biRegexOr_Caption;
      this.biRegex_ESC.Caption = ShellRes.FindReplaceControl_biRegexESC_Caption;
      this.biRegex_TagExpression.Caption = ShellRes.FindReplaceControl_biRegexTagExpression_Caption;
      this.biRegex_Identifier.Caption = ShellRes.FindReplaceControl_biRegexIdentifier_Caption;
      this.biRegex_QuotedString.Caption = ShellRes.FindReplaceControl_biRegexQuotedString_Caption;
      this.biRegex_SpaceOrTab.Caption = ShellRes.FindReplaceControl_biRegexSpaceOrTab_Caption;
      this.biRegex_Integer.Caption = ShellRes.FindReplaceControl_biRegexInteger_Caption;

      this.biWC_AnyCharacter.Caption = ShellRes.FindReplaceControl_biWCAnyCharacter_Caption;
      this.biWC_AnySingleCharacter.Caption = ShellRes.FindReplaceControl_biWCAnySingleCharacter_Caption;
      this.biWC_AnySingleDigit.Caption = ShellRes.FindReplaceControl_biWCAnySingleDigit_Caption;
      this.biWC_AnyOneCharacterInTheSet.Caption = ShellRes.FindReplaceControl_biWCAnyOneCharacterInTheSet_Caption;
      this.biWC_AnyOneCharacterNotInTheSet.Caption = ShellRes.FindReplaceControl_biWCAnyOneCharacterNotInTheSet_Caption;
      this.biWC_ESC.Caption = ShellRes.FindReplaceControl_biWCESC_Caption;
      
      this.biRegexReplace_FindWhat.Caption = ShellRes.FindReplaceControl_biRegexReplaceFindWhat_Caption;
      this.biRegexReplace_TE1.Caption = ShellRes.FindReplaceControl_biRegexReplaceTE1_Caption;
      this.biRegexReplace_TE2.Caption = ShellRes.FindReplaceControl_biRegexReplaceTE2_Caption;
      this.biRegexReplace_TE3.Caption = ShellRes.FindReplaceControl_biRegexReplaceTE3_Caption;
      this.biRegexReplace_TE4.Caption = ShellRes.FindReplaceControl_biRegexReplaceTE4_Caption;
      this.biRegexReplace_TE5.Caption = ShellRes.FindReplaceControl_biRegexReplaceTE5_Caption;
      this.biRegexReplace_TE6.Caption = ShellRes.FindReplaceControl_biRegexReplaceTE6_Caption;
      this.biRegexReplace_TE7.Caption = ShellRes.FindReplaceControl_biRegexReplaceTE7_Caption;
      this.biRegexReplace_TE8.Caption = ShellRes.FindReplaceControl_biRegexReplaceTE8_Caption;
      this.biRegexReplace_TE9.Caption = ShellRes.FindReplaceControl_biRegexReplaceTE9_Caption;

      this.btnPatternListReplace.Text = ShellRes.FindReplaceControl_btnPatternListReplace_Text;
      this.chkIncludeSubFolders.Text = ShellRes.FindReplaceControl_chkIncludeSubFolders_Text;
      this.btnChooseFolder.Text = ShellRes.FindReplaceControl_btnChooseFolder_Text;
      this.exResultOptions.Text = ShellRes.FindReplaceControl_exResultOptions_Text;
      this.chkKeepOpen.Text = ShellRes.FindReplaceControl_chkKeepOpen_Text;
      this.chkFileNamesOnly.Text = ShellRes.FindReplaceControl_chkFileNamesOnly_Text;
    }
    /// <summary>
    /// Each Tag is an index into PatternBuilder.RegexStrings. Items with RegexFlag set are handled
    /// as wrappers by biPatternListFindItem_Clicked, whose switch picks their prefix and suffix
    /// entries; the others insert their single entry.
    /// </summary>
    private void InitializeContextMenuItemsInfo()
    {
      biRegex_AnySingleCharacter.Tag = 1;
      biRegex_ZeroOrMore.Tag = RegexFlag | 24;
      biRegex_OneOrMore.Tag = RegexFlag | 15;
      biRegex_BeginningOfLine.Tag = 4;
      biRegex_EndOfLine.Tag = 9;
      biRegex_BeginningOfWord.Tag = 5;
      biRegex_EndOfWord.Tag = 10;
      biRegex_LineBreak.Tag = 14;
      biRegex_AnyOneCharacterInTheSet.Tag = RegexFlag | 16;
      biRegex_AnyOneCharacterNotInTheSet.Tag = RegexFlag | 17;
      biRegex_Or.Tag = 21;
      biRegex_ESC.Tag = 11;
      biRegex_TagExpression.Tag = RegexFlag | 20;
      biRegex_Identifier.Tag = 12;
      biRegex_QuotedString.Tag = 22;
      biRegex_SpaceOrTab.Tag = 23;
      biRegex_Integer.Tag = 13;

      biWC_AnyCharacter.Tag = 0;
      biWC_AnySingleCharacter.Tag = 2;
      biWC_AnySingleDigit.Tag = 3;
      biWC_AnyOneCharacterInTheSet.Tag = RegexFlag | 16;
      biWC_AnyOneCharacterNotInTheSet.Tag = RegexFlag | 18;
      biWC_ESC.Tag = 11;
    }

    #endregion

    #region Handler events
    /// <summary>
    /// Clears the auto-search text each time the file type list is about to open.
    /// </summary>
    private void cbFileTypes_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
    {
      cbFileTypes.AutoSearchText = string.Empty;
    }

    /// <summary>
    /// Inserts a backslash followed by the clicked item's position in the popup, so the first item
    /// gives "\0" and Tagged Expression 2 gives "\2". Any selection is replaced, and the caret
    /// lands after the insert: with "ab", caret at 1 and Tagged Expression 2, the text becomes
    /// "a\2b" with the caret at 3.
    /// </summary>
    private void biPatternListReplaceItem_Clicked(object sender, ItemClickEventArgs e)
    {
      int selectionStart = cbReplace.SelectionStart;

      StringBuilder sb = new StringBuilder(cbReplace.Text);

      string itemText = string.Format(CultureInfo.CurrentCulture, @"\{0}", replaceRegexPopup.ItemLinks.IndexOf(e.Link));

      if (cbReplace.SelectionLength != 0)
        sb.Remove(cbReplace.SelectionStart, cbReplace.SelectionLength);
      sb.Insert(cbReplace.SelectionStart, itemText);
      selectionStart += itemText.Length;

      cbReplace.Text = sb.ToString();

      cbReplace.Focus();

      cbReplace.SelectionLength = 0;
      cbReplace.SelectionStart = selectionStart;
    }

    /// <summary>
    /// Items without RegexFlag replace the selection with their string and leave the caret after
    /// it. Flagged items wrap the selection instead of replacing it.
    /// </summary>
    private void biPatternListFindItem_Clicked(object sender, ItemClickEventArgs e)
    {
      BarItem item = e.Item;

      StringBuilder sb = new StringBuilder(cbFind.Text);
      int tag = (int)item.Tag;
      int selectionStart = cbFind.SelectionStart;
      bool regexEscaped = true;
      if ((tag & RegexFlag) == 0)
      {
        string textToInsert = PatternBuilder.RegexStrings[tag];
        if (cbFind.SelectionLength != 0)
          sb.Remove(cbFind.SelectionStart, cbFind.SelectionLength);
        sb.Insert(cbFind.SelectionStart, textToInsert);
        selectionStart += textToInsert.Length;
      }
      else
      {
        tag &= ~RegexFlag;
        string prefix, suffix;
        // Tags 16 to 18 use their own entry as prefix and entry 7 as suffix. Tags 15 and 24 wrap a
        // selection in entries 19 and 6 followed by their own entry, and with no selection insert
        // only their own entry. Any other flagged tag uses entries 20 and 8.
        switch (tag)
        {
          case 16:
          case 17:
          case 18:
            prefix = PatternBuilder.RegexStrings[tag];
            suffix = PatternBuilder.RegexStrings[7];
            break;
          case 15:
          case 24:
            if (cbFind.SelectionLength > 0)
            {
              prefix = PatternBuilder.RegexStrings[19];
              suffix = PatternBuilder.RegexStrings[6] + PatternBuilder.RegexStrings[tag];
            }
            else
            {
              regexEscaped = false;
              prefix = string.Empty;
              suffix = PatternBuilder.RegexStrings[tag];
            }
            break;
          default:
            prefix = PatternBuilder.RegexStrings[20];
            suffix = PatternBuilder.RegexStrings[8];
            break;
        }

        // The suffix is inserted first so that SelectionStart still points at the right place for
        // the prefix.
        sb.Insert(cbFind.SelectionStart + cbFind.SelectionLength, suffix);
        sb.Insert(cbFind.SelectionStart, prefix);
        selectionStart += prefix.Length;

        // With a wrapped selection the caret stays just after the prefix; for a bare operator it
        // moves past the inserted suffix.
        if (!regexEscaped)
          selectionStart += cbFind.SelectionLength + suffix.Length;
      }

      cbFind.Text = sb.ToString();

      cbFind.Focus();

      cbFind.SelectionLength = 0;
      cbFind.SelectionStart = selectionStart;
    }

    /// <summary>
    /// Shows the regex or the wildcard item list at the button's right edge, depending on the
    /// current pattern.
    /// </summary>
    private void btnPatternListFind_Clicked(object sender, EventArgs e)
    {
      (CurrentPattern == SearchPattern.Regex ? regexPopup : wildcardPopup).ShowPopup(btnPatternListFind.Parent.PointToScreen(new Point(btnPatternListFind.Right, btnPatternListFind.Top)));
    }
    private void btnPatternListReplace_Clicked(object sender, EventArgs e)
    {
      replaceRegexPopup.ShowPopup(btnPatternListReplace.Parent.PointToScreen(new Point(btnPatternListReplace.Right, btnPatternListReplace.Top)));
    }

    /// <summary>
    /// Only sets with directories are passed to the folder dialog; plain entries are kept aside and
    /// merged back afterwards unless the dialog returned a set with the same name.
    /// </summary>
    private void btnChooseFolder_Clicked(object sender, EventArgs e)
    {
      Dictionary<string, string[]> otherNamedSets = new Dictionary<string, string[]>();
      Dictionary<string, string[]> newNamedSets = new Dictionary<string, string[]>();
      foreach (KeyValuePair<string, string[]> pair in namedSets)
        if (pair.Value == null)
          otherNamedSets.Add(pair.Key, pair.Value);
        else
          newNamedSets.Add(pair.Key, pair.Value);
      using (ChooseFolderForm form = new ChooseFolderForm(newNamedSets, CurrentLookIn == LookInPlace.Directory ? cbLookIn.Text : string.Empty))
      {
        DialogResult result = form.ShowDialog(ServiceManager.Windows.DialogOwner);
        namedSets = form.NamedSets;

        foreach (KeyValuePair<string, string[]> pair in otherNamedSets)
        {
          if (!namedSets.ContainsKey(pair.Key))
            namedSets.Add(pair.Key, pair.Value);
        }

        // Rebuilding providers also rebuilds the look-in list, so new or renamed sets appear
        // before the selection is made.
        UpdateProviders();

        // On OK the chosen set is selected, being appended first when it is not yet listed, since
        // Add returns the new index.
        if (result == DialogResult.OK)
          cbLookIn.SelectedIndex = cbLookIn.Properties.Items.Contains(form.SelectedNamedSet) ?
            cbLookIn.Properties.Items.IndexOf(form.SelectedNamedSet) :
            cbLookIn.Properties.Items.Add(form.SelectedNamedSet);
      }
    }
    private void SearchOptions_StateChanged(object sender, EventArgs e)
    {
      UpdateControls();
    }
    /// <summary>
    /// The chosen MRU item is moved to the top before searching. StoreLookIn records the place
    /// actually used, and the wait cursor is stopped even when the search throws.
    /// </summary>
    private void FindClicked(object sender, EventArgs e)
    {
      MoveOnTopSelectedItem();
      ServiceManager.Wait.Start();
      try
      {
        StoreLookIn();
        cbFind.SelectAll();
        FindReplaceHelper.Find(false);
        cbFind.Focus();
      }
      finally
      {
        ServiceManager.Wait.Stop();
      }
    }
    /// <summary>
    /// Like FindClicked, without moving the MRU item or refocusing the find box.
    /// </summary>
    private void FindAllClicked(object sender, EventArgs e)
    {
      ServiceManager.Wait.Start();
      try
      {
        StoreLookIn();
        FindReplaceHelper.FindAll(null);
      }
      finally
      {
        ServiceManager.Wait.Stop();
      }
    }
    /// <summary>
    /// Same wait and StoreLookIn pattern as FindClicked.
    /// </summary>
    private void ReplaceClicked(object sender, EventArgs e)
    {
      ServiceManager.Wait.Start();
      try
      {
        StoreLookIn();
        FindReplaceHelper.Replace(false);
      }
      finally
      {
        ServiceManager.Wait.Stop();
      }
    }
    /// <summary>
    /// Same wait and StoreLookIn pattern as FindClicked.
    /// </summary>
    private void ReplaceAllClicked(object sender, EventArgs e)
    {
      ServiceManager.Wait.Start();
      try
      {
        StoreLookIn();
        FindReplaceHelper.ReplaceAll(null);
      }
      finally
      {
        ServiceManager.Wait.Stop();
      }
    }
    /// <summary>
    /// Same wait and StoreLookIn pattern as FindClicked.
    /// </summary>
    private void MarkAllClicked(object sender, EventArgs e)
    {
      ServiceManager.Wait.Start();
      try
      {
        StoreLookIn();
        FindReplaceHelper.MarkAll(true);
      }
      finally
      {
        ServiceManager.Wait.Stop();
      }
    }
    /// <summary>
    /// Only case, search up and whole word affect how the Regex getter builds the expression, so
    /// only those clear the cache; every change copies the check boxes into the set of the current
    /// mode.
    /// </summary>
    private void OptionsChanged(object sender, EventArgs e)
    {
      modified = true;
      if (sender == chkCase || sender == chkSearchUp || sender == chkWord)
      {
        regex = null;
      }
      if (SearchInFiles)
      {
        sifOptions = CurrentOptions;
      }
      else
      {
        options = CurrentOptions;
      }
    }
    /// <summary>
    /// Keeps the dependent controls in step with the Use box and stores the resulting pattern in
    /// the set of the current mode.
    /// </summary>
    private void UseCheckedChanged(object sender, EventArgs e)
    {
      cbUse.Enabled = chkUse.Checked && chkUse.Enabled;
      btnPatternListReplace.Enabled = CurrentPattern == SearchPattern.Regex;
      btnPatternListFind.Enabled = cbUse.Enabled;
      modified = true;
      if (SearchInFiles)
      {
        sifPattern = CurrentPattern;
      }
      else
      {
        pattern = CurrentPattern;
      }
    }
    /// <summary>
    /// The pattern is stored only while the Use box is enabled, so UpdateUseBox repopulating a
    /// disabled box does not overwrite it.
    /// </summary>
    private void cbUse_EditValueChanged(object sender, EventArgs e)
    {
      modified = true;
      regex = null;

      if (chkUse.Enabled)
      {
        if (SearchInFiles)
        {
          sifPattern = CurrentPattern;
        }
        else
        {
          pattern = CurrentPattern;
        }
      }
      btnPatternListFind.Enabled = btnPatternListReplace.Enabled = CurrentPattern == SearchPattern.Regex;
    }
    /// <summary>
    /// When no change is pending yet, the look-in counts as a change only if it differs from the
    /// stored place of the current mode. StoreLookIn is skipped while UpdateLookInList rewrites the
    /// combo.
    /// </summary>
    private void cbLookIn_EditValueChanged(object sender, EventArgs e)
    {
      LookInPlace lookInPlace = CurrentLookIn;
      if (!modified && lookInPlace != LookInPlace.Nothing)
      {
        modified = SearchInFiles ? ((sifLookIn == lookInPlace) == false) : ((lookIn == lookInPlace) == false);
      }

      if (canChangeLookIn)
        StoreLookIn();

      UpdateTarget(false);
      UpdateButtons();
    }
    /// <summary>
    /// New find text invalidates the cached regex and may enable or disable the buttons.
    /// </summary>
    private void cbFind_EditValueChanged(object sender, EventArgs e)
    {
      modified = true;
      regex = null;
      UpdateButtons();
    }
    private void cbFileTypes_EditValueChanged(object sender, EventArgs e)
    {
      modified = true;
    }
    private void biFind_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      SetSearchMode(SearchMode.Find);
    }
    private void biFindInFiles_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      SetSearchMode(SearchMode.FindInFiles);
    }
    private void biReplace_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      SetSearchMode(SearchMode.Replace);
    }
    private void biReplaceInFiles_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      SetSearchMode(SearchMode.ReplaceInFiles);
    }
    /// <summary>
    /// The split button's image index, set by UpdateToolBar, identifies which mode it currently
    /// stands for.
    /// </summary>
    private void biSwitchFind_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      if (biSwitchFind.ImageIndex == biFind.ImageIndex)
      {
        SetSearchMode(SearchMode.Find);
      }
      else
      {
        SetSearchMode(SearchMode.FindInFiles);
      }
    }
    private void biSwitchReplace_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      if (biSwitchReplace.ImageIndex == biReplace.ImageIndex)
      {
        SetSearchMode(SearchMode.Replace);
      }
      else
      {
        SetSearchMode(SearchMode.ReplaceInFiles);
      }
    }

    /// <summary>
    /// Ignored while a search runs. An empty selection removes the Selection place and lets the
    /// look-in fall back; a non-empty selection adds it, in in-document modes only, without
    /// changing the current look-in.
    /// </summary>
    private void SelectionChanged(object sender, EventArgs e)
    {
      if (FindReplaceHelper.InSearchProcess)
      {
        return;
      }
      ISearchable activeTarget = GetActiveSearchTarget();
      UpdateTarget(false); 
      if (activeTarget == null || (activeTarget.TargetSelection != null && activeTarget.TargetSelection.IsEmpty))
      {
        int i = lookInPlaces.IndexOfKey(LookInPlace.Selection);
        if (i > -1)
        {
          lookInPlaces.RemoveAt(i);
        }
        UpdateLookInList(true);
      }
      else if (!lookInPlaces.Contains(LookInPlace.Selection) && !SearchInFiles)
      {
        lookInPlaces[LookInPlace.Selection] = activeTarget;
        UpdateLookInList(false);
      }
    }
    /// <summary>
    /// Copies the live look-in places into the fields SaveOptions writes, then releases the target
    /// and saves.
    /// </summary>
    private void Shell_IdeClosing(ref bool cancel)
    {
      toStoreLookIn = lookIn;
      toStoreSifLookIn = sifLookIn;
      Close();
    }
    private void Projects_ProjectEventsHandler(IProject project)
    {
      ActiveTargetChanged(null, null);
    }
    /// <summary>
    /// Ignored during a search and while the find window itself is active. The selection
    /// subscription moves only while the window is visible, and providers are not rebuilt while the
    /// helper is showing the next target.
    /// </summary>
    private void ActiveTargetChanged(object sender, EventArgs e)
    {
      IToolWindow window = ServiceManager.Windows.ActiveWindow as IToolWindow;
      if (FindReplaceHelper.InSearchProcess || window == Window)
      {
        return;
      }
      if (FindReplaceHelper.FindReplaceWindow.Visible)
      {
        ChangeActiveTarget();
      }
      if (!FindReplaceHelper.ShowingNextTarget)
      {
        UpdateProviders();
      }
    }

    /// <summary>
    /// An active tool window other than this one decides alone: its provider's target, or null.
    /// Otherwise the active document view's target is used when the document window is the active
    /// window or when this window is active.
    /// </summary>
    private ISearchable GetActiveSearchTarget()
    {
      ISearchable result = null;
      ITextSearchProvider control = null;
      IToolWindow window = ServiceManager.Windows.ActiveWindow as IToolWindow;
      if (window != null && window != Window)
      {
        control = window.HostedControl as ITextSearchProvider;
        if (control != null)
        {
          return control.SearchTarget as ISearchable;
        }
        return null;
      }
      IDocumentWindow wnd = ServiceManager.Windows.ActiveDocumentWindow as IDocumentWindow;
      if (wnd != null)
      {
        if (wnd == ServiceManager.Windows.ActiveWindow || window == this.Window)
        {
          control = wnd.ActiveView.Control as ITextSearchProvider;
          if (control != null)
          {
            result = control.SearchTarget as ISearchable;
            if (result != null)
            {
              return result;
            }
          }
        }
      }
      return null;
    }
    private void Documents_DocumentActivated(IDocument document)
    {
      if (FindReplaceHelper.InSearchProcess)
      {
        return;
      }
      ChangeActiveTarget();

      if (!FindReplaceHelper.ShowingNextTarget)
      {
        UpdateProviders();
      }
    }
    /// <summary>
    /// Providers are rebuilt only when the last document has closed.
    /// </summary>
    private void Documents_DocumentClosed(IDocument document)
    {
      if (ServiceManager.Documents.Count == 0)
      {
        UpdateProviders();
      }
    }
    /// <summary>
    /// Treated the same as a window activation.
    /// </summary>
    private void Windows_WindowActiveViewChanged(IDocumentWindow window, IDocumentView view, IDocumentView oldView)
    {
      Windows_WindowActivated(null);
    }
    private void Windows_WindowActivated(IWindow window)
    {
      if (FindReplaceHelper.InSearchProcess)
      {
        return;
      }
      ChangeActiveTarget();
      if (Window != window && !FindReplaceHelper.ShowingNextTarget)
      {
        UpdateProviders();
      }
    }

    /// <summary>
    /// Initialises the controls and buttons on the first visibility change only.
    /// </summary>
    private void pnMain_VisibleChanged(object sender, EventArgs e)
    {
      if (loaded)
      {
        return;
      }
      UpdateControls();
      UpdateButtons();
      loaded = true;
    }
    /// <summary>
    /// Runs Find Next through the button, so the same handler and state apply.
    /// </summary>
    private void FindNext_Invoke(ICommand command, ref CommandStatus status, object instance)
    {
      btnFind.PerformClick();
      status = default(CommandStatus);
    }
    /// <summary>
    /// The command is enabled exactly when the Find Next button is.
    /// </summary>
    private void FindNext_Update(ICommand command, ref CommandStatus status, object instance)
    {
      command.Enabled = btnFind.Enabled;
      status = default(CommandStatus);
    }

    private void cbFind_CloseUp(object sender, DevExpress.XtraEditors.Controls.CloseUpEventArgs e)
    {
        MoveOnTopSelectedItem();
    }
    private void VisualStyleChanged(object sender, EventArgs e)
    {
      SetupVisualStyles();
    }
    /// <summary>
    /// Places the main panel below the toolbar: 26 pixels down with full width for Office2007 and
    /// later styles, 25 pixels down with one-pixel side and bottom margins for VS2005. Other styles
    /// leave the panel where it is.
    /// </summary>
    private void SetupVisualStyles()
    {
      VisualStyle visualStyle = ServiceManager.VisualStyle.Style;
      if (visualStyle >= VisualStyle.Office2007)
      {
        this.pnMain.Top = 26;
        this.pnMain.Left = 0;
        this.pnMain.Width = this.Width;
        this.pnMain.Height = this.Height - this.pnMain.Top;
      }
      else if (visualStyle == VisualStyle.VS2005)
      {
        this.pnMain.Top = 25;
        this.pnMain.Left = 1;
        this.pnMain.Width = this.Width - 2;
        this.pnMain.Height = this.Height - this.pnMain.Top - 1;
      }
    }

    #endregion
  }
}
