using System;
using System.Windows.Forms;

using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace Devart.Shell.Controls
{
  /// <summary>
  /// Represents an element of the <see cref="Devart.Shell.Controls.ImageListBox"/>
  /// containing the options of the item. 
  /// </summary>
  public class ImageListBoxItem : DevExpress.XtraEditors.Controls.ImageListBoxItem
  {
    private string text = string.Empty;

    public ImageListBoxItem()
    {
    }

    public ImageListBoxItem(string text, int imageId) : base(text, imageId)
    {
      this.text = text;
    }

    /// <summary>
    /// The tag becomes the base item's value, while the display text is kept separately here, so
    /// the value and the shown text can differ.
    /// </summary>
    public ImageListBoxItem(string text, int imageId, object tag) : base(tag, imageId)
    {
      this.text = text;
    }

    /// <summary>
    /// Specifies the index of the image associated with an item in an <see cref="Devart.Shell.Controls.ImageListBox"/>.        
    /// </summary>
    public override int ImageIndex
    {
      get { return base.ImageIndex; }
      set { base.ImageIndex = value; }
    }

    /// <summary>
    /// Specifies the text to be placed in the descendant control.
    /// </summary>
    public string Text
    {
      get { return text; }
      set { text = value; }
    }

    /// <summary>
    /// Text wins. Only when it is null or empty does the base value's string form show. If both are
    /// missing, the empty or null text is returned.
    /// </summary>
    public override string ToString()
    {
      string text = Text;
      if (string.IsNullOrEmpty(text))
      {
        if (Value != null)
          text = Value.ToString();
      }
      return text;
    }
  }

  /// <summary>
  /// Represents an <see cref="DevExpress.XtraEditors.ImageListBoxControl"/> accessible from
  /// the Windows Forms Designer. 
  /// </summary>
  public class ImageListBox : ImageListBoxControl
  {
    /// <summary>
    /// Imagelist index property name.
    /// </summary>
    public const string ImageIndex = "ImageIndex";

    /// <summary>
    /// Any mode other than StartsWith builds a contains pattern.
    /// </summary>
    private FilterModes filterMode = FilterModes.StartsWith;

    /// <summary>
    /// Initializes a new instance of the <see cref="Devart.Shell.Controls.ImageListBox"/> class with default settings.
    /// </summary> 
    public ImageListBox()
    {
      HorizontalScrollbar = true;
    }

    /// <summary>
    /// Gets or sets the ForceSelectionOnFocus property.
    /// </summary>
    public bool ForceSelectionOnFocus { get; set; }

    public FilterModes FilterMode
    {
      get { return filterMode; }
      set { filterMode = value; }
    }

    /// <summary>
    /// Adds an item with the specified <paramref name="text"/>, <paramref name="value"/>,
    /// and <paramref name="imageIndex"/> to the end of the list.
    /// </summary>
    /// <param name="text">
    /// The text of an item.
    /// </param>
    /// <param name="imageIndex">
    /// The index of the image associated with an item.
    /// </param>
    /// <param name="value">
    /// A string representing the actual value of this <see cref="Devart.Shell.Controls.ImageListBox"/>.
    /// </param> 
    public void AddItem(string text, int imageIndex, object value)
    {
      Items.Add(new ImageListBoxItem(text, imageIndex, value));
    }

    public void SetFilter(string text)
    {
      try
      {
        // Null or empty input leaves this empty, which clears any active filter.
        string filter = string.Empty;
        if (text != null && text.Length > 0)
        {
          string pattern = filterMode == FilterModes.StartsWith ?
            LikeData.CreateStartsWithPattern(text) : LikeData.CreateContainsPattern(text);
          // Matches the "Column" field with Like. LikeData builds the pattern from the raw text.
          filter = new BinaryOperator("Column", pattern, BinaryOperatorType.Like).ToString();
        }
        DataAdapter.FilterExpression = filter;
      }
      catch
      {
        // Any failure while building or applying the filter clears the filter, so every item is
        // shown instead of an exception surfacing.
        DataAdapter.FilterExpression = string.Empty;
      }
    }

    #region Protected Methods

    public override void BeginUpdate()
    {
      // The item update is opened inside the control update and closed before it, so the two nest
      // like brackets.
      base.BeginUpdate();
      Items.BeginUpdate();
    }

    public override void EndUpdate()
    {
      Items.EndUpdate();
      base.EndUpdate();
    }

    protected override object GetDataSourceValue(int index, string dataMember)
    {
      // For the "ImageIndex" member, the item's own ImageIndex is returned. Items of other types
      // and all other members fall through to the base.
      if (dataMember == ImageIndex)
      {
        var imageListBoxItem = GetItem(index) as ImageListBoxItem;
        if  (imageListBoxItem != null)
          return imageListBoxItem.ImageIndex;
      }
      return base.GetDataSourceValue(index, dataMember);
    }

    protected override void OnGotFocus(EventArgs e)
    {
      // Selects the first item only when nothing is selected and the list is not empty.
      if (ForceSelectionOnFocus && SelectedIndex < 0 && Items.Count > 0)
        SelectedIndex = 0;

      base.OnGotFocus(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Only Ctrl+A with no other modifier. Handled is set before the base runs, so the base sees
      // the key as consumed.
      if (!e.Handled && e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
      {
        SelectAll();
        e.Handled = true;
      }

      base.OnKeyDown(e);
    }
    #endregion
  }
}
