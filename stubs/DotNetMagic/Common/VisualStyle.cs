// Stand-in for Crownwood.DotNetMagic.Common.VisualStyle (outside library not available): the look the controls are asked to take; painting stays plain.
namespace Crownwood.DotNetMagic.Common
{
	public enum VisualStyle
	{
		Plain,
		IDE2005,
		Office2007Blue,
		Office2007Silver,
		Office2007Black,
		Office2007Seven
	}
}
