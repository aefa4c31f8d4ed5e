/*
 * Wraps a DevExpress Bar set up as the application's top main menu and registers it with the bar
 * manager as its MainMenu. The base class reaches the bar through nativeItem, which the overriding
 * properties cast back to Bar. The base class also asks CreateBarControl for each command it
 * places, and here that allows only buttons and submenus.
 */
using System;
using System.Globalization;

namespace Devart.Shell.Studio
{
  using DevExpress.XtraBars;

  internal sealed class MainMenuBar : CommandBarBase
	{
    public MainMenuBar(BarManager barManager, string name, string displayName, Guid id)
      : base(barManager, CommandBarType.MenuBar, name, displayName, id)
		{
      // The bar is docked on top at row 0, column 0, stretched over the whole row and allowed to
      // wrap onto several lines. Closing, drag borders and customization are turned off.
      Bar mainMenu = new Bar();
      mainMenu.BarName = name;
      mainMenu.Text = displayName;
      mainMenu.BarItemHorzIndent = 7;
      mainMenu.DockCol = 0;
      mainMenu.DockRow = 0;
      mainMenu.DockStyle = BarDockStyle.Top;
      mainMenu.OptionsBar.AllowQuickCustomization = false;
      mainMenu.OptionsBar.DisableClose = true;
      mainMenu.OptionsBar.DisableCustomization = true;
      mainMenu.OptionsBar.DrawDragBorder = false;
      mainMenu.OptionsBar.Hidden = true;
      mainMenu.OptionsBar.MultiLine = true;
      mainMenu.OptionsBar.UseWholeRow = true;
      barManager.Bars.Add(mainMenu);
      barManager.MainMenu = mainMenu;

      // Set last, after the bar is added to the manager. The Visible, LinksPersistInfo and
      // BarItemLinks overrides all read it.
      this.nativeItem = mainMenu;
		}
    
    public override bool Visible
    {
      get { return ((Bar)this.nativeItem).Visible; }
      set { ((Bar)this.nativeItem).Visible = value; }
    }

    public override LinksInfo LinksPersistInfo
    {
      get { return ((Bar)this.nativeItem).LinksPersistInfo; }
    }
    
    public override BarItemLinkCollection BarItemLinks
    {
      get { return ((Bar)this.nativeItem).ItemLinks; }
    }

    protected override IInternalBarControl CreateBarControl(ICommand command, CommandBarControlType type, int position)
    {
      IInternalBarControl result;
      switch (type)
      {
        case CommandBarControlType.Button:
          result = new CommandBarButton(this, type, command, position);
          break;
        case CommandBarControlType.SubMenu:
          result = new SubMenuControl(this, type, command, position);
          break;
        default:
          // Any other control type, such as a combo box, is rejected here, unlike on the toolbars.
          throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Controls of type '{0}' are not supported.", type.ToString()));
      }

      return result;
    }

    protected override void ClearLinks()
    {
      ((Bar)this.nativeItem).ClearLinks();
      // After its links are removed, the bar is also detached from the manager's MainMenu slot.
      barManager.MainMenu = null;
    }

  }
}
