/*
 * Wraps a DevExpress toolbar for one command bar and groups its items under a bar-manager category
 * named after the display name. It keeps the bar's default position and visibility for later use.
 * It tells changes made through its own Visible setter apart from visibility changes made any
 * other way. Only the latter update the base class's visibility state, and the set of active UI
 * contexts decides between Visible and Hidden. Controls are created by type: combo-like types
 * share one class and button-like types share another.
 */
using System;
using System.Globalization;

using DevExpress.XtraBars;

using Devart.Shell.Controls;

namespace Devart.Shell.Studio
{
  internal sealed class StudioToolBar : CommandBarBase
	{
    private Bar toolBar;
    private BarManagerCategory category;
    private bool innerVisibleChanging;
    /// <summary>
    /// Read through DefaultPosition, which ToolbarPositionComparer sorts on.
    /// </summary>
    private int defaultPosition;
    private bool defaultVisible;
    
    public StudioToolBar(BarManager barManager, string name, string displayName, int position, Guid id, bool visible)
      : base(barManager, CommandBarType.ToolBar, name, displayName, id)
		{
      this.defaultPosition = position;
      this.defaultVisible = visible;
      
      this.toolBar = new Bar(barManager, name);
      toolBar.Text = displayName;
      toolBar.DockStyle = BarDockStyle.Top;
      // The bar starts hidden whatever the visible argument says. That argument is only stored as
      // DefaultVisible.
      toolBar.Visible = false;
      toolBar.VisibleChanged += new EventHandler(toolBar_VisibleChanged);
      // Toolbars with the same display name reuse one category rather than adding a duplicate.
      if (barManager.Categories.IndexOf(displayName) < 0)
        category = barManager.Categories.Add(displayName);
      else
        category = barManager.Categories[displayName];

      this.nativeItem = toolBar;
		}
    
    internal int DefaultPosition
    {
      get { return this.defaultPosition; }
    }
    
    internal bool DefaultVisible
    {
      get { return this.defaultVisible; }
    }
    
    internal Bar ToolBar
    {
      get { return this.toolBar; }
    }
    
    private void toolBar_VisibleChanged(object sender, EventArgs e)
    {
      // Skipped while the Visible setter is assigning, so only changes made elsewhere reach the
      // visibility state.
      if (!innerVisibleChanging)
      {
        bool contextsInclude = false;
        IUIContextCollection activeContexts = ServiceManager.UIContexts.ActiveContexts;
      
        // Hiding the bar marks it Closed without looking at any context.
        if (!toolBar.Visible)
        {
          visibility = Visibility.Closed;
          return;
        }
        
        // The bar counts as Visible if any active context lists it among its command bars;
        // otherwise the shown bar is recorded as Hidden. Example: with two active contexts where
        // only the second holds this bar, the first pass leaves the flag false, the second sets it
        // and breaks, giving Visible.
        foreach (IUIContext context in activeContexts)
        {
          contextsInclude = false;
          for (int i = 0; i < context.CommandBars.Count; i++)
          {
            if (context.CommandBars[i] == this)
            {
              contextsInclude = true;
              break;
            }
          }
          if (contextsInclude)
            break;
        }
      
        if (contextsInclude)
          visibility = Visibility.Visible;
        else
          visibility = Visibility.Hidden;
      }
    }
    
    protected override IInternalBarControl CreateBarControl(ICommand command, CommandBarControlType type, int position)
    {
      IInternalBarControl result = null;
      switch (type)
      {
        case CommandBarControlType.ComboBox:
        case CommandBarControlType.TextBox:
        case CommandBarControlType.DropDownHistory:
          result = new CommandBarComboBox(this, type, command, position);
          break;
        case CommandBarControlType.Button:
        case CommandBarControlType.SubMenu:
        case CommandBarControlType.SubToolBar:
          result = new CommandBarButton(this, type, command, position);
          break;
        default:
          throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Controls of type '{0}' are not supported.", type.ToString()));
      }
      // Every created item is put in this toolbar's category, whatever its type.
      result.BarItem.Category = category;
      return result;
    }

    protected override void ClearLinks()
    {
      toolBar.ClearLinks();
    }

    public override void UpdateControls()
    {
      // Walks from the last link to the first, so if an update removes a link, the indices still
      // to be visited stay valid.
      for (int i = toolBar.ItemLinks.Count - 1; i >= 0; i--)
      {
        InternalUpdateControl(toolBar.ItemLinks[i].Item.Tag as IInternalBarControl);
      }
    }
    
    public override string Name
    {
      get { return this.toolBar.BarName; }
    }
    
    public override string DisplayName
    {
      get { return this.toolBar.Text; }
    }

    public override bool Visible
    {
      get { return this.toolBar.Visible; }
      set 
      { 
        // Assigning only on a real change avoids a redundant VisibleChanged. The flag is reset in
        // finally even if the assignment throws.
        if (this.toolBar.Visible != value)
        {
          this.innerVisibleChanging = true;
          try
          {
            this.toolBar.Visible = value;
          }
          finally
          {
            this.innerVisibleChanging = false;
          }
        }
      }
    }
    
    public override LinksInfo LinksPersistInfo
    {
      get { return this.toolBar.LinksPersistInfo; }
    }
    
    public override BarItemLinkCollection BarItemLinks
    {
      get { return this.toolBar.ItemLinks; }
    }
	}
}
