/*
 * Draws a scrollable, single-selection list of IListBoxItem rows by itself, each with an optional
 * image and plain or multi-colored text, and raises events when the selection changes, when
 * activation changes and when an item is chosen. Every row has the same height, set in
 * UpdateMetrics from the font and image heights. Row positions, the scroll extent, hit testing and
 * the visible index range in itemsRange are therefore multiples of that height plus itemsPadding.
 * itemsRange is recomputed after each resize, scroll or wheel turn, and it limits which rows
 * OnPaint draws. Keystrokes are read in WndProc, and the selection is kept as selectedIndex plus a
 * separate active flag that controls the highlight and Enter.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Wintellect.PowerCollections;

using Devart.Common;
using Devart.Shell.Utils;

namespace Devart.Shell.Controls
{
  /// <summary>
  /// Provides data for ListBox's event.
  /// </summary>
  public class ListBoxEventArgs : EventArgs
  {
    /// <summary>
    /// Gets a selected item.
    /// </summary>
    private IListBoxItem selectedItem;
    /// <summary>
    /// Filled by ListBox.OnItemSelected with the data-source entry at the selected index just
    /// before ItemSelected is raised.
    /// </summary>
    public IListBoxItem SelectedItem
    {
      get { return selectedItem; }
      set { selectedItem = value; }
    }

    public ListBoxEventArgs() { }
  }

  /// <summary>
  /// Represents a list of text items displayed by <see cref="ListBox"/> instances.
  /// </summary>
  public class ListBox : ScrollableControl
  {
    #region ScrollOptions

    /// <summary>
    /// Bit flags passed to ScrollToItem and tested with ContainsFlag. ItemOnTop puts an item lying
    /// below the view at the top edge instead of the bottom edge, and SuppressVerticalScroll keeps
    /// the vertical position.
    /// </summary>
    [Flags]
    private enum ScrollingOptions
    {
      Default = 0,
      ItemOnTop = 1,
      SuppressVerticalScroll = 2,
      SuppressHorizontalScroll = 4
    }

    #endregion
    #region Colors

    /// <summary>
    /// Default value of SelectionBackColor.
    /// </summary>
    private static readonly Color Wheat = Color.FromArgb(255, 255, 236, 181);
    private static readonly Color DarkWheat = Color.FromArgb(255, 229, 195, 101);  

    private static readonly Color White = Color.FromArgb(255, 255, 252, 242);

    private static readonly Pen BorderPen = new Pen(DarkWheat);

    #endregion
    #region Fields

    /// <summary>
    /// Used as the left and top inset of each row and as the gap between an item's image and its
    /// text.
    /// </summary>
    private const int itemElementPadding = 2;

    /// <summary>
    /// While true, the selected row is filled and can use SelectionForeColor, and Enter raises
    /// ItemSelected. While false, the selected row is only outlined.
    /// </summary>
    private bool isItemsActive = false;

    private ImageList imageList;
    /// <summary>
    /// Left 2, top 2, right 0, bottom 1: top and bottom together add 3 pixels to each row's height.
    /// </summary>
    private readonly Padding itemPadding = new Padding(itemElementPadding, itemElementPadding, 0, 1);

    /// <summary>
    /// -1 means no selection.
    /// </summary>
    private int selectedIndex = -1;
    /// <summary>
    /// Only Height is ever set. Row widths come from the control's width.
    /// </summary>
    private Size itemSize = new Size();

    /// <summary>
    /// First and last row index computed by GetItemsRange for the current view. After ResetMetrics
    /// it is (0,0).
    /// </summary>
    private Pair<int, int> itemsRange;

    /// <summary>
    /// Row height and scroll extent are recomputed only when DataSource or ImageList is assigned.
    /// </summary>
    private IList<IListBoxItem> dataSource;

    /// <summary>
    /// Pixel gap below each row. Row pitch is itemSize.Height plus this value.
    /// </summary>
    private int itemsPadding = 1;
    private Color selectionBackColor = Wheat;
    /// <summary>
    /// Color.Empty keeps each item's or segment's own color.
    /// </summary>
    private Color selectionForeColor = Color.Empty;
    /// <summary>
    /// ByItem makes one scroll step equal one row and snaps the parent's height to whole rows in
    /// WndProc.
    /// </summary>
    private ScrollMode scrollMode;

    #endregion
    public ListBox()
    {
      BackColor = SystemColors.ControlDark;
      // Turns on auto-scroll and full user painting before any row is drawn.
      SetPredefinedProperties();
      InitializeComponent();
    }

    #region Properties

    public IList<IListBoxItem> DataSource
    {
      get { return dataSource; }
      // Resets the selection to -1, raising SelectedIndexChanged if there was one, then rebuilds
      // row height, scroll extent and visible range.
      set
      {
        dataSource = value;
        UpdateMetrics();
      }
    }

    public ImageList ImageList
    {
      get { return imageList; }
      // Image height can raise the row height: a font 13 high with 16-pixel images gives 16+2+1 =
      // 19, so the pitch is 20.
      set
      {
        imageList = value;
        UpdateMetrics();
      }
    }

    public bool IsItemsActive
    {
      get
      {
        return isItemsActive;
      }
      // ActivationChanged fires only on a real change. The setter does not repaint, so its callers
      // invalidate.
      set
      {
        if (isItemsActive != value)
        {
          isItemsActive = value;
          OnActivationChanged();
        }
      }
    }

    public int SelectedIndex
    {
      get { return selectedIndex; }
      // The value is not clamped, unlike keyboard moves, which pass through AdjustIndex. Scrolling
      // happens first, with ItemOnTop, then the index changes and the control repaints.
      set
      {
        ScrollToItem(value, ScrollingOptions.ItemOnTop);
        SetSelectedIndex(value);
        Invalidate();
      }
    }

    public Color SelectionBackColor
    {
      get { return selectionBackColor; }
      set { selectionBackColor = value; }
    }

    public Color SelectionForeColor
    {
      get { return selectionForeColor; }
      set { selectionForeColor = value; }
    }

    /// <summary>
    /// Guards hit testing, scrolling, painting and keyboard handling against a null or empty list.
    /// </summary>
    public bool IsDataSourceValid
    {
      get
      {
        return dataSource != null && dataSource.Count > 0;
      }
    }

    public ScrollMode ScrollMode
    {
      get { return scrollMode; }
      // UpdateMetrics reads this, so a change affects the scroll step only at the next metrics
      // update.
      set { scrollMode = value; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Converts content coordinates to client coordinates: with pitch 20 and vertical scroll 40,
    /// row 3 starts at 60-40 = 20.
    /// </summary>
    public Rectangle GetItemRectangle(int index)
    {
      Rectangle r = GetItemRect(index);
      r.Location = DisplayToViewport(r.Location);
      return r;

    }

    public bool IsItemVisible(int index)
    {
      return index >= itemsRange.First && index <= itemsRange.Second;
    }
    #endregion

    #region Protected Methods

    public event ListBoxEventHandler ItemSelected;

    /// <summary>
    /// Nothing is raised while no row is selected. Enter (when active) and a double-click both come
    /// through here.
    /// </summary>
    protected virtual void OnItemSelected()
    {
      if (selectedIndex >= 0 && ItemSelected != null)
      {
        ListBoxEventArgs e = new ListBoxEventArgs();
        e.SelectedItem = dataSource[selectedIndex];
        ItemSelected(this, e);
      }
    }

    public event EventHandler SelectedIndexChanged;

    protected virtual void OnSelectedIndexChanged()
    {
      if (SelectedIndexChanged != null)
        SelectedIndexChanged(this, EventArgs.Empty);
    }

    public event EventHandler ActivationChanged;

    protected virtual void OnActivationChanged()
    {
      if (ActivationChanged != null)
        ActivationChanged(this, EventArgs.Empty);
    }
    #endregion
    #region Private Methods

    /// <summary>
    /// The single place where selectedIndex changes. It raises SelectedIndexChanged only on a real
    /// change and does not repaint.
    /// </summary>
    private void SetSelectedIndex(int newIndex)
    {
      if (selectedIndex != newIndex)
      {
        selectedIndex = newIndex;
        OnSelectedIndexChanged();
      }
    }

    /// <summary>
    /// Clamps to 0..Count-1: 7 with 5 items gives 4, and -3 gives 0. It needs a non-null
    /// dataSource.
    /// </summary>
    private void AdjustIndex(ref int index)
    {
      if (index >= this.dataSource.Count)
        index = dataSource.Count - 1;
      else if (index < 0)
        index = 0;
    }

    /// <summary>
    /// Adds the scroll offset to get a content y and divides by the pitch: with pitch 20, scroll 40
    /// and a click at y 15, 55/20 = row 2. Clicks below the last row map to the last row.
    /// </summary>
    private int PointToIndex(Point viewPortPoint)
    {
      int result = -1;
      if (IsDataSourceValid)
      {
        int y = VerticalScroll.Value + viewPortPoint.Y;
        result = y / (itemSize.Height + itemsPadding);

        if (result >= dataSource.Count)
          result = dataSource.Count - 1;
      }
      return result;
    }

    private void UpdateDrawItemsRange()
    {
      // With no data, itemsRange keeps its previous value.
      if (!IsDataSourceValid)
        return;

      //Get items indexes of the top of the visible rectangle and the bottom of the visible rectangle
      //The bottom rectangle of the item is included in this.Height, but the top rectangle is not
      //To calculate correctly the count of visible items 
      //the bounds of the visible rectangle (top/bottom) should be equal
      itemsRange = GetItemsRange(VerticalScroll.Value, VerticalScroll.Value + this.Height);
    }

    /// <summary>
    /// With pitch 20, start 30 and end 130: First = 1 (partly visible), Second = 6-1 = 5 (the last
    /// row ending inside the view), capped at Count-1.
    /// </summary>
    private Pair<int, int> GetItemsRange(float startPoint, float endPoint)
    {
      float itemHeight = itemSize.Height + itemsPadding;

      Pair<int, int> range = new Pair<int, int>();
      range.First = (int)Math.Floor(startPoint / itemHeight);
      range.Second = Math.Min((int)Math.Floor(endPoint / itemHeight) - 1, dataSource.Count -  1);

      return range;
    }

    private void SetPredefinedProperties()
    {
      this.AutoScroll = true;
      this.VScroll = true;
      this.HScroll = false;

      this.BackColor = SystemColors.Window;

      // User painting with double buffering lets OnPaint draw everything, and ResizeRedraw
      // repaints the whole control on resize.
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.ResizeRedraw, true);
    }

    /// <summary>
    /// Returns early if the item is fully in view. Otherwise only the vertical position moves. With
    /// pitch 20, row height 19 and a 100-pixel view at 0, item 6 (120..139) gets offset 139-100+1 =
    /// 40 by default, or 120 with ItemOnTop. OnScroll is then called so itemsRange follows the new
    /// position.
    /// </summary>
    private void ScrollToItem(int itemIndex, ScrollingOptions options)
    {
      if (!IsDataSourceValid)
        return ;

      Rectangle itemRect = GetItemRect(itemIndex);
      Rectangle visibleRect = Rectangle.Empty;
      visibleRect.Location = new Point(HorizontalScroll.Value, VerticalScroll.Value);
      visibleRect.Size = new Size(this.Width, this.Height);

      if (visibleRect.Top <= itemRect.Top && visibleRect.Bottom >= itemRect.Bottom)
        return;

      bool scrollUp = visibleRect.Y > itemRect.Y;

      Point p = new Point(HorizontalScroll.Value, VerticalScroll.Value);

      //Set the vertical scroll position
      if (VScroll && !ContainsFlag(options, ScrollingOptions.SuppressVerticalScroll))
      {
        int verticalOffset = 0;
        if (scrollUp)
          verticalOffset = itemRect.Top - visibleRect.Top;
        else
          verticalOffset = ContainsFlag(options, ScrollingOptions.ItemOnTop) ?
            itemRect.Top - visibleRect.Top : itemRect.Bottom - visibleRect.Bottom + 1;

        p.Y = p.Y + verticalOffset;
      }

      AutoScrollPosition = p;

      OnScroll(new ScrollEventArgs(ScrollEventType.ThumbPosition, VerticalScroll.Value, ScrollOrientation.VerticalScroll));
    }

    /// <summary>
    /// True when every bit of value is set, so Default (0) always matches.
    /// </summary>
    private bool ContainsFlag(ScrollingOptions options, ScrollingOptions value)
    {
      return (options & value) == value;
    }

    /// <summary>
    /// When active, the proposed index is taken. When inactive, the index stays and the list
    /// becomes active, so the first arrow press only restores the highlight.
    /// </summary>
    private void CheckSelectedIndex(int index, out int newIndex, out bool isActive)
    {
      if (isItemsActive)
      {
        newIndex = index;
        isActive = isItemsActive;
      }
      else
      {
        isActive = true;
        newIndex = selectedIndex;
      }
    }

    /// <summary>
    /// wParam is read as a key code, and the return value tells WndProc the key was consumed. A
    /// page is the row count in itemsRange: selected 3 with range 2..6 moves to 3+5 = 8, then is
    /// clamped.
    /// </summary>
    private bool ProcessKeyDown(int wParam)
    {
      bool result;
      int tempIndex = selectedIndex;
      bool tempSelected = isItemsActive;

      bool ctrl, shift, alt;
      WinUtils.GetControlKeys(out ctrl, out shift, out alt);

    
      //Up
      if (result = wParam == 0x26)
        CheckSelectedIndex(selectedIndex - 1, out tempIndex, out tempSelected);
      //Down
      else if (result = wParam == 0x28)
        CheckSelectedIndex(selectedIndex + 1, out tempIndex, out tempSelected);
      //PageDown
      else if (result = wParam == 0x22)
      {
        // Paging always activates, and Shift jumps to the last or first row.
        tempSelected = true;
        tempIndex = shift ? dataSource.Count - 1 : selectedIndex + (itemsRange.Second + 1 - itemsRange.First);
      }
      //PageUp
      else if (result = wParam == 0x21)
      {
        tempSelected = true;
        tempIndex = shift ? 0 : selectedIndex - (itemsRange.Second + 1 - itemsRange.First);
      }
      //Enter
      else if (result = (wParam == 0x0D && selectedIndex >= 0 && isItemsActive))
        OnItemSelected();

      // The index is clamped, scrolled into view and set before activation changes, so
      // ActivationChanged handlers see the new index. Enter reaches here with the index unchanged.
      if (result)
      {
        AdjustIndex(ref tempIndex);
        Invalidate();
        ScrollToItem(tempIndex, ScrollingOptions.Default);
        SetSelectedIndex(tempIndex);
        this.IsItemsActive = tempSelected;
      }
      return result;
    }

    /// <summary>
    /// Clears the selection, the visible range and the scroll extent before UpdateMetrics
    /// recomputes them.
    /// </summary>
    private void ResetMetrics()
    {
      SetSelectedIndex(-1);
      itemsRange = new Pair<int, int>();
      AutoScrollMinSize = Size.Empty;
    }

    /// <summary>
    /// Font 13 high with no images: row 13+3 = 16, pitch 17, so 10 items give a scroll height of
    /// 170.
    /// </summary>
    private void UpdateMetrics()
    {
      ResetMetrics();

      int labelHeight = Font.Height;
      int imageHeight = imageList != null ? imageList.ImageSize.Height : 0;

      itemSize.Height = Math.Max(labelHeight, imageHeight) + itemPadding.Bottom + itemPadding.Top;

      if (IsDataSourceValid)
      {
        int itemHeight = itemSize.Height + itemsPadding;
        this.AutoScrollMinSize = new Size(0 , dataSource.Count * itemHeight);

        if (scrollMode == Devart.Shell.Controls.ScrollMode.ByItem)
          VerticalScroll.SmallChange = itemHeight;

        UpdateDrawItemsRange();
        Invalidate();
      }
    }

    #endregion
    /// <summary>
    /// wp.cy is the proposed parent height. Its excess over the list is kept fixed, and the list
    /// part is trimmed to whole rows: pitch 20, parent 130, list 100, proposed 175 gives padding
    /// 30, remainder 145%20 = 5, result 170. Whole rows are then added until the parent's minimum
    /// height is met.
    /// </summary>
    private void SetParentWindowSize(ref NativeMethods.WINDOWPOS wp)
    {
      if (wp.cy > 0)
      {
        int itemHeight = itemSize.Height + itemsPadding;

        int padding = Parent.Height - this.Height;
        int remainder = (wp.cy - padding) % itemHeight;
        wp.cy = wp.cy - remainder;

        while (wp.cy < this.Parent.MinimumSize.Height)
          wp.cy += itemHeight;
      }
    }

    private void Draw(Graphics g, int index)
    {
      Rectangle r = GetItemRectangle(index);
      bool selected = index == selectedIndex;

      DrawControlElements(selected, g, r);

      DrawItemContent(selected, dataSource[index], g, r);
    }

    /// <summary>
    /// Content coordinates, not shifted by scrolling. X is always 0 and the width is the control
    /// width.
    /// </summary>
    private Rectangle GetItemRect(int index)
    {
      Rectangle rect = Rectangle.Empty;

      rect.Location = new Point(0, index * (itemSize.Height + itemsPadding));
      rect.Height = itemSize.Height;
      rect.Width = this.Width;

      return rect;
    }

    protected virtual void DrawControlElements(bool itemSelected, Graphics g, Rectangle drawRectangle)
    {
      Rectangle rect = drawRectangle;
      // The width is one pixel less than the client width so the outline's right edge stays
      // visible.
      rect.Width = ClientRectangle.Width - 1;
      rect.Height = itemSize.Height;

      if (itemSelected)
      {
        if (isItemsActive)
        {
          using (SolidBrush brush = new SolidBrush(selectionBackColor))
            g.FillRectangle(brush, rect);
        }

        g.DrawRectangle(new Pen(selectionBackColor), rect);
      }
    }

    /// <summary>
    /// drawRectangle is a struct copy, so moving its X here affects only this call. An image is
    /// centred vertically: a 19-pixel row with a 16-pixel image gives y + ceil(3/2) = y + 2.
    /// </summary>
    protected virtual void DrawItemContent(bool itemSelected, IListBoxItem item, Graphics g, Rectangle drawRectangle)
    {
      drawRectangle.X += itemPadding.Left;

      if (imageList != null && item.ImageIndex != -1)
      {
        Image image = GetItemImage(item);

        int imgY = drawRectangle.Y + (int)Math.Ceiling((itemSize.Height - image.Height) / 2f);

        g.DrawImageUnscaled(image, drawRectangle.X, imgY);

        drawRectangle.X += image.Width + itemElementPadding;
      }

      TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;

      IListBoxMultiColorItem multiColorItem = item as IListBoxMultiColorItem;

      List<ColorizedItem> colorInfo = multiColorItem != null ? multiColorItem.ColorInfo : null;

      bool overrideColors = itemSelected && isItemsActive && selectionForeColor != Color.Empty;

      if(colorInfo == null || colorInfo.Count == 0)
      {
        TextRenderer.DrawText(g, item.Text, this.Font, drawRectangle, overrideColors ? selectionForeColor : item.ForeColor, flags);
        return;
      }


      // Segments are drawn left to right, each shifted by its measured width. NoPadding keeps the
      // segments touching.
      foreach (ColorizedItem colorSpec in colorInfo)
      {
        string text = colorSpec.Text;

        TextRenderer.DrawText(g, text,
                            Font, drawRectangle, overrideColors ? selectionForeColor : colorSpec.ForeColor, flags);

        Size s = TextRenderer.MeasureText(g, text, Font, drawRectangle.Size, flags);

        drawRectangle.X += s.Width;
      }
    }

    /// <summary>
    /// Called only when imageList is set and ImageIndex is not -1. Overrides can supply images from
    /// elsewhere.
    /// </summary>
    protected virtual Image GetItemImage(IListBoxItem item)
    {
      return imageList.Images[item.ImageIndex];
    }

    private Point DisplayToViewport(Point displayPoint)
    {
      Point p = Point.Empty;

      p.X = displayPoint.X - HorizontalScroll.Value;
      p.Y = displayPoint.Y - VerticalScroll.Value;

      return p;
    }

    #region Override Methods

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      if (IsDataSourceValid)
      {
        // Draws through Second+1 to include the partly visible bottom row, capped at the last
        // item.
        int cnt = Math.Min(itemsRange.Second + 1, dataSource.Count - 1);

        for (int i = itemsRange.First; i <= cnt; i++)
        {
          Draw(e.Graphics, i);
        }
      }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      UpdateDrawItemsRange();
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      // Setting Handled after the base call stops the wheel message from being passed on to
      // default handling.
      HandledMouseEventArgs he = (HandledMouseEventArgs)e;

      base.OnMouseWheel(he);
      UpdateDrawItemsRange();
      
      he.Handled = true;
    }

    protected override void OnScroll(ScrollEventArgs e)
    {
      base.OnScroll(e);
      // Also runs for the synthetic scroll raised by ScrollToItem.
      UpdateDrawItemsRange();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      // Taking focus first makes later key messages reach WndProc.
      this.Select();

      int index = PointToIndex(e.Location);
      if (index >= 0)
      {
        ScrollToItem(index, ScrollingOptions.SuppressHorizontalScroll);
        SetSelectedIndex(index);
        IsItemsActive = true;
      }

      base.OnMouseDown(e);

      Invalidate();
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
      base.OnMouseDoubleClick(e);
      // Raises ItemSelected for the row that the preceding mouse-down selected, whatever the
      // active flag is.
      OnItemSelected();
    }

    protected override void WndProc(ref Message m)
    {
      bool processed = false;
      // Keys are handled before base processing, and the result is set to 1 afterwards for every
      // consumed message.
      if (IsDataSourceValid && m.Msg == NativeMethods.WM_KEYDOWN)
        processed = ProcessKeyDown((int)m.WParam);
      else if (m.Msg == 0x20A) //Forces the mouse wheel scrolling to be handled in the OnMouseWheel 
        processed = true;
      else if(IsDataSourceValid && scrollMode == Devart.Shell.Controls.ScrollMode.ByItem && m.Msg == 0x0046)
      {
        // The structure is rewritten in place only when its hwnd is the parent's handle.
        NativeMethods.WINDOWPOS windowPos = (NativeMethods.WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.WINDOWPOS));

        if (windowPos.hwnd == Parent.Handle)
        {
          SetParentWindowSize(ref windowPos);
          Marshal.StructureToPtr(windowPos, m.LParam, true);
        }
      }
    
      base.WndProc(ref m);

      if (processed)
        m.Result = new IntPtr(1);
    }

    #endregion
    #region Component Designer generated code

    private System.ComponentModel.IContainer components;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

    #endregion
  }

  /// <summary>
  /// Default implementation of IListBoxItem interface.
  /// </summary>
  public class ListBoxItem : IListBoxItem
  {
    private Color foreColor;
    private string text;
    private object tag;

    /// <summary>
    /// Items built this way use the system control-text color.
    /// </summary>
    public ListBoxItem(string text, int imageIndex) : this(text, imageIndex, SystemColors.ControlText) { }

    /// <summary>
    /// -1 means no image, and DrawItemContent then skips the image.
    /// </summary>
    private int imageIndex = -1;

    public ListBoxItem(string text, int imageIndex, Color foreColor)
    {
      this.imageIndex = imageIndex;
      this.text = text;
      this.foreColor = foreColor;
    }

    /// <summary>
    /// Gets or sets a user-defined object that contains 
    /// data about the ListBoxItem.
    /// </summary>
    public object Tag
    {
      get { return tag; }
      set { tag = value; }
    }

    /// <summary>
    /// Gets the item's text color
    /// </summary>
    public Color ForeColor
    {
      get { return foreColor; }
    }

    /// <summary>
    /// Gets the item's image index
    /// </summary>
    public int ImageIndex
    {
      get { return imageIndex; }
    }

    public int OverlayIndex
    {
      get { return 0; }
    }

    /// <summary>
    /// Gets the item's text.
    /// </summary>
    public string Text
    {
      get { return text; }
    }
  }
}
