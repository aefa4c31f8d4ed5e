/*
 * Keeps a document's plain text in a field or, when an editor exists, in that editor; the private
 * Text property routes reads and writes between the two. Load reads the file under a memory
 * reservation using an explicit or detected encoding, and Save writes it back with the Encoding
 * property. The loading flag keeps editor change events raised by programmatic text assignment
 * from reaching OnUserTextChange. Modified state is held both in the base document and in the
 * editor, and SetModified keeps the two in step. XmlDocument reuses all of this with a "Code"
 * view, a UTF-8 default and an XML declaration for new files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Devart.Shell.Utils;

namespace Devart.Shell
{
  public class TextDocument : Document, IPersistFileFormat, ISupportEncoding
  {
    private ITextEditor textEditor;
    private bool loading;
    private string text;
    private Encoding encoding;

    public TextDocument(string fileName, Encoding encoding, IHierarchy hierarchy, INode item)
      : this(fileName, encoding, hierarchy, item, "Text")
    {
    }

    protected TextDocument(string fileName, Encoding encoding, IHierarchy hierarchy, INode item, string primaryView)
      : base(hierarchy, item, primaryView)
    {
      this.encoding = encoding;

      FileName = fileName;
      Name = Path.GetFileName(fileName);
      CreatePrimaryView(primaryView);
    }

    protected void CreatePrimaryView(string viewType)
    {
      // The view is created and then fetched back by its type name to build its control.
      views.Add(new DocumentView(viewType, GlossaryRes.Text, "Text", String.Empty, -1));

      CreateViewControl(views[viewType]);
    }

    #region Properties

    public override int ImageId
    {
      get
      {
        // The comparison ignores case, so ".TXT" also gets the text icon.
        if (String.Compare(Path.GetExtension(FileName), ".txt", StringComparison.InvariantCultureIgnoreCase) == 0)
          return 44;
        return 42;
      }
    }

    public override bool Modified
    {
      get
      {
        // The document counts as modified if either the base flag or the editor's flag is set.
        bool modified = base.Modified;
        if (!modified && textEditor != null)
          modified = textEditor.Modified;
        return modified;
      }
    }

    /// <summary>
    /// Undo manager from the editor.
    /// </summary>
    public override object UndoManager
    {
      get
      {
        if (textEditor != null)
          return textEditor.UndoManager;
        return base.UndoManager;
      }
    }

    protected virtual TextEditorType EditorType
    {
      get { return TextEditorType.Plain; }
    }

    protected virtual Encoding DefaultEncoding
    {
      get { return Encoding.Default; }
    }

    private string Text
    {
      get
      {
        if (textEditor != null)
          return textEditor.Text;
        return text;
      }
      set
      {
        if (textEditor != null)
          textEditor.Text = value;
        else
          text = value;
      }
    }
    #endregion

    #region Methods

    public override string MapLogicalView(string viewName)
    {
      if (String.IsNullOrEmpty(viewName))
        return String.Empty;
      // Any view name other than "Text" maps to the empty string.
      if (viewName.Equals("Text", StringComparison.OrdinalIgnoreCase))
        return "Text";
      return String.Empty;
    }

    public override void Load(string fileName)
    {
      FileName = fileName;
      Name = Path.GetFileName(fileName);
      try
      {
        // Memory is reserved at four times the file length before reading (MemoryFailPoint counts
        // megabytes, and rejects a size of zero). Mono has no MemoryFailPoint, so it reads unchecked.
        int length = FileUtils.GetFileLength(fileName);
        // For example, a 3,000,000-byte file gives 12,000,000, so 12,000,000 / 1,048,576 + 1 = 12
        // MB is reserved; an empty file gives 1, so 1 MB is reserved.
        if (length > 0)
          length = length * 4;
        else
          length = 1;
        // A using statement accepts null, and otherwise releases the reservation when the block
        // ends.
        using (Type.GetType("Mono.Runtime") == null ? new MemoryFailPoint(length / (1024 * 1024) + 1) : null)
        {
          // An explicit encoding wins; a detected Encoding.Default is replaced by DefaultEncoding
          // for this read only, while any other detected encoding is stored for later saves.
          Encoding fileEncoding = encoding;
          if (fileEncoding == null)
          {
            fileEncoding = FileUtils.GetFileEncoding(fileName);
            if (fileEncoding == Encoding.Default)
              fileEncoding = DefaultEncoding;
            else
              encoding = fileEncoding;
          }
          StreamReader sr = new StreamReader(fileName, fileEncoding);
          if (sr != null)
          {
            string textValue;
            try
            {
              textValue = sr.ReadToEnd();
            }
            finally
            {
              sr.Close();
            }
            // CanOpenText can veto the content, and the resulting OperationAbortedException is not
            // caught here.
            if (!CanOpenText(textValue))
              throw new OperationAbortedException();
            // Suppresses the state-change handling that would otherwise run on the editor's
            // TextChanged.
            loading = true;
            Text = textValue;
            loading = false;
          }
          isNew = false;
          // Read-only follows the file's ReadOnly attribute.
          ReadOnly = File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) != 0;
          SetModified(false);
        }
      }
      catch (InsufficientMemoryException)
      {
        throw new MessageException(String.Format(CultureInfo.InvariantCulture, ErrorsRes.FileSizeTooLarge, fileName));
      }
      catch (OutOfMemoryException)
      {
        throw new MessageException(String.Format(CultureInfo.InvariantCulture, ErrorsRes.FileSizeTooLarge, fileName));
      }
    }

    public override void Save(string fileName, int formatIndex, bool saveCopy)
    {
      // A null or empty name saves to the current file.
      if (fileName == "" || fileName == null)
        fileName = FileName;

      // Overwrites the file rather than appending, using the explicit encoding or DefaultEncoding.
      StreamWriter sw = new StreamWriter(fileName, false, Encoding);
      try
      {
        sw.Write(Text);
        sw.Flush();
      }
      finally
      {
        sw.Close();
      }
      // Saving a copy leaves the file name, the new flag and the modified state untouched.
      if (saveCopy)
        return;
      isNew = false;
      if (fileName != FileName)
      {
        FileName = fileName;
        this.name = Path.GetFileName(fileName);

        if (!Modified)
        {
          if (Window != null)
            Window.OnDocumentStateChanged();
        }
      }
      SetModified(false);
    }

    public override void OpenView(IDocumentView view)
    {
      // Views without a control get an editor created on demand before the base opens them.
      if (view.Control == null)
        CreateViewControl(view);
      base.OpenView(view);
    }

    public override void OnClose()
    {
      base.OnClose();
      // The error list is touched only when its service is already loaded.
      if (ServiceManager.IsServiceLoaded(typeof(IErrorListService)))
        ServiceManager.ErrorList.RemoveErrors(Moniker);
    }

    public override void SetModified(bool modified)
    {
      // Keeps the editor flag in step, since Modified ORs it with the base flag.
      if (textEditor != null)
        textEditor.Modified = modified;
      base.SetModified(modified);
    }

    protected override void CreateViewControl(IDocumentView view)
    {
      base.CreateViewControl(view);
      // An editor is created only when the base did not supply a control.
      if (view.Control == null)
      {
        textEditor = (ITextEditor)ServiceManager.TextEditors.CreateEditor(EditorType);
        ((IPropertyProvider)textEditor).SetProperty("Inplaced", false);
        textEditor.TextChanged += textEditor_TextChanged;
        ((DocumentView)view).Control = textEditor as IDocumentViewControl;
        textEditor.Document = this;
        this.loading = true;
        textEditor.Text = Text;
        this.loading = false;
      }
      view.Visible = true;
    }
    #endregion

    #region IPersistFileFormat Members

    public override void GetFormatList(IList formatList, ref int currentFormatIndex)
    {
      // The filter goes to the front and is selected, so subclasses that insert ahead of it shift
      // it down.
      formatList.Insert(0, GlossaryRes.TextFileFilter);
      currentFormatIndex = 0;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (textEditor != null)
          textEditor.TextChanged -= textEditor_TextChanged;
      }
      base.Dispose(disposing);
    }
    #endregion

    private void OnUserTextChange()
    {
      // The window is notified of user edits only while the document is new or the editor is
      // empty.
      if (isNew || textEditor.IsEmpty)
      {
        if (Window != null)
          Window.OnDocumentStateChanged();
      }
    }

    private void textEditor_TextChanged(object sender, TextChangedEventArgs args)
    {
      if (!loading)
        OnUserTextChange();
    }

    #region ISupportEncoding Members
    public virtual Encoding Encoding
    {
      get
      {
        // Without a stored encoding, DefaultEncoding is used, so subclasses change what Save
        // writes.
        if (encoding == null)
          return DefaultEncoding;
        return encoding;
      }
      set
      {
        encoding = value;
      }
    }
    #endregion
  }

  public class XmlDocument : TextDocument
  {
    public XmlDocument(string moniker, Encoding encoding, IHierarchy hierarchy, INode item, bool isNew)
      : base(moniker, encoding, hierarchy, item, "Code")
    {
      // The base constructor has already created the "Code" editor, so the declaration can be
      // written into it directly; the document is then reset to unmodified and new, so the
      // prefilled text does not count as an edit.
      if (isNew)
      {
        ((ITextEditor)(IDocumentViewControl)Views["Code"].Control).Text = @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
        SetModified(false);
        this.IsNew = true;
      }
    }

    protected override TextEditorType EditorType
    {
      get
      {
        // Under the MsVS2005 IDE type, the plain editor from the base is used instead of the XML
        // editor.
        if (ServiceManager.Shell.IdeType != IdeType.MsVS2005)
          return TextEditorType.Xml;
        return base.EditorType;
      }
    }

    public override int ImageId
    {
      get { return 45; }
    }

    protected override Encoding DefaultEncoding
    {
      get
      {
        return Encoding.UTF8;
      }
    }

    public override string MapLogicalView(string viewName)
    {
      if (String.IsNullOrEmpty(viewName))
        return String.Empty;
      // Both "Text" and "Code" map to the single "Code" view.
      if (viewName.Equals("Text", StringComparison.OrdinalIgnoreCase)
        || viewName.Equals("Code", StringComparison.OrdinalIgnoreCase))
        return "Code";
      return String.Empty;
    }

    public override void GetFormatList(IList formatList, ref int currentFormatIndex)
    {
      base.GetFormatList(formatList, ref currentFormatIndex);
      // Inserted after the base call, so the XML filter sits ahead of the text filter and index 0
      // selects it.
      formatList.Insert(0, GlossaryRes.XmlFileFilter);
      currentFormatIndex = 0;
    }
  }
}
