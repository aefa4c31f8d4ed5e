/*
 * Turns the application's VisualStyle into the matching settings of two UI libraries: a
 * DotNetMagic style, a DevExpress paint style name and a DevExpress skin name.
 * SetupDevExpressStyle applies one VisualStyle to a BarAndDockingController. It sets the paint
 * style and look-and-feel, and for the black skin it adds bar colour overrides. The four
 * skin-based styles share one lookup table, used both for skin names and for applying skins.
 */
using System.Collections.Generic;
using System.Drawing;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Customization;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraGrid.Views.Base;
using Crownwood.DotNetMagic.Common;

namespace Devart.Shell.Controls
{
	public class ControlsHelper
	{
		public static Crownwood.DotNetMagic.Common.VisualStyle GetDotNetMagicStyle(Devart.Shell.Controls.VisualStyle style)
		{
			switch (style)
			{
				// IDE and IDE2005 both map to the IDE2005 DotNetMagic style.
				case VisualStyle.IDE:
				case VisualStyle.IDE2005:
					return Crownwood.DotNetMagic.Common.VisualStyle.IDE2005;
				case VisualStyle.Office2007Silver:
					return Crownwood.DotNetMagic.Common.VisualStyle.Office2007Silver;
				case VisualStyle.Office2007Blue:
					return Crownwood.DotNetMagic.Common.VisualStyle.Office2007Blue;
				case VisualStyle.Office2007Black:
					return Crownwood.DotNetMagic.Common.VisualStyle.Office2007Black;
				case VisualStyle.Seven:
					return Crownwood.DotNetMagic.Common.VisualStyle.Office2007Seven;
			}

			// Any style not listed, including future enum values, falls back to Plain.
			return Crownwood.DotNetMagic.Common.VisualStyle.Plain;
		}

		public static string GetDevExpressStyle(VisualStyle style)
		{
			switch (style)
			{
				case VisualStyle.IDE:
					return "Office2003";
				case VisualStyle.IDE2005:
					return "OfficeXP";
				case VisualStyle.Office2007Silver:
				case VisualStyle.Office2007Blue:
				case VisualStyle.Office2007Black:
				case VisualStyle.Seven:
					return "Skin";
				default:
					return "Office2000";
			}
		}

		static Dictionary<VisualStyle, string> styleToSkinName = new Dictionary<VisualStyle, string>
		{
			{VisualStyle.Office2007Silver, "Office 2010 silver"},
			{VisualStyle.Office2007Blue, "Office 2010 blue"},
			{VisualStyle.Office2007Black, "Office 2010 black"},
			{VisualStyle.Seven, "Seven Classic"}
		};


		/// <summary>
		/// Only the four skin-based styles have a skin name. For example, Seven gives "Seven
		/// Classic", and IDE gives an empty string.
		/// </summary>
		public static string GetDevExpressSkinName(VisualStyle style)
		{
			string res;
			if (styleToSkinName.TryGetValue(style, out res))
				return res;

			return string.Empty;
		}

		public static void SetupDevExpressStyle(BarAndDockingController controller, VisualStyle style)
		{
			// BeginInit and EndInit group all the changes into one update, and the finally block
			// ends the update even if a setter throws.
			controller.BeginInit();
			try
			{
				bool setForeBackColor = false;
				switch (style)
				{
					case VisualStyle.IDE:
						controller.PaintStyleName = "Office2003";
						controller.LookAndFeel.SetStyle(DevExpress.LookAndFeel.LookAndFeelStyle.Style3D, false, false);
						break;
					case VisualStyle.IDE2005:
						controller.PaintStyleName = "OfficeXP";
						// IDE2005 differs from IDE only in the second SetStyle flag, besides the
						// paint style name.
						controller.LookAndFeel.SetStyle(DevExpress.LookAndFeel.LookAndFeelStyle.Style3D, true, false);
						break;
					case VisualStyle.Office2007Silver:
					case VisualStyle.Office2007Blue:
					case VisualStyle.Office2007Black:
					case VisualStyle.Seven:
						controller.PaintStyleName = "Skin";				
						// The dictionary indexer is safe here because each of the four case labels
						// has an entry in styleToSkinName.
						controller.LookAndFeel.SetSkinStyle(styleToSkinName[style]);
						
						// Only the black skin gets a white bar text on a transparent background.
						if (style == VisualStyle.Office2007Black)
						{
							controller.AppearancesBar.Bar.ForeColor = Color.White;
							controller.AppearancesBar.Bar.BackColor = Color.Transparent;
							setForeBackColor = true;
						}

						break;
					default:
						controller.PaintStyleName = "Office2000";
						controller.LookAndFeel.SetStyle(DevExpress.LookAndFeel.LookAndFeelStyle.Style3D, false, false);
						break;
				}

				// The Use flags are written for every style, so switching away from the black skin
				// turns the white-on-transparent override off again.
				controller.AppearancesBar.Bar.Options.UseForeColor = setForeBackColor;
				controller.AppearancesBar.Bar.Options.UseBackColor = setForeBackColor;
			}
			finally
			{
				controller.EndInit();
			}

		}
	}
}
