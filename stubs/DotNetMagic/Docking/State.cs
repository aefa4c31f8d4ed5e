// Stand-in for Crownwood.DotNetMagic.Docking.State and OfficeColor (outside library not available): where a docking window sits, and the kept Office 2003 back colour choice.
namespace Crownwood.DotNetMagic.Docking
{
	public enum State
	{
		Floating,
		DockTop,
		DockBottom,
		DockLeft,
		DockRight
	}

	public enum OfficeColor
	{
		Disable,
		Base,
		Light,
		Dark
	}
}
