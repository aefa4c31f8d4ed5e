// Stand-in for Crownwood.DotNetMagic.Controls tab look enums (outside library not available): kept as set, painting stays plain.
using System;

namespace Crownwood.DotNetMagic.Controls
{
	public enum VisualAppearance
	{
		MultiDocument,
		MultiBox
	}

	public enum IDE2005Style
	{
		Standard,
		Manual
	}

	[Flags]
	public enum OfficeStyle
	{
		None = 0,
		HeaderFillLinearGradient = 1,
		HeaderBorderNone = 2,
		HeaderFontRegular = 4,
		HeaderTextTrim = 8
	}
}
