using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// Converts color texts as stored in the registry and in settings: a known or system color
	/// name, "#RRGGBB" / "#AARRGGBB", or what ColorConverter reads, in the invariant culture.
	/// </summary>
	public class ColorDataConverter : ColorConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
			{
				text = text.Trim();
				if (text.StartsWith("#") && (text.Length == 7 || text.Length == 9))
				{
					int argb = int.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					return text.Length == 7 ? Color.FromArgb(255, Color.FromArgb(argb)) : Color.FromArgb(argb);
				}
				return base.ConvertFrom(context, CultureInfo.InvariantCulture, text);
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
