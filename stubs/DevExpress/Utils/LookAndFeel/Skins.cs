// Stand-in for DevExpress.Skins (outside library not available): named skin elements that paint as a plain gradient of control colours.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Drawing;

namespace DevExpress.Skins
{
	public class SkinElement
	{
		public SkinElement(string name)
		{
			ElementName = name;
		}

		public string ElementName { get; private set; }
	}

	public class Skin
	{
		private readonly Dictionary<string, SkinElement> elements = new Dictionary<string, SkinElement>();

		public Skin(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public SkinElement this[string elementName]
		{
			get
			{
				SkinElement element;
				if (!elements.TryGetValue(elementName, out element))
				{
					element = new SkinElement(elementName);
					elements[elementName] = element;
				}
				return element;
			}
		}
	}

	public static class BarSkins
	{
		public const string SkinBar = "Bar";
		private static readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();

		public static Skin GetSkin(UserLookAndFeel lookAndFeel)
		{
			string name = lookAndFeel == null ? string.Empty : lookAndFeel.SkinName ?? string.Empty;
			Skin skin;
			if (!skins.TryGetValue(name, out skin))
			{
				skin = new Skin(name);
				skins[name] = skin;
			}
			return skin;
		}
	}

	public class SkinElementInfo : ObjectInfoArgs
	{
		public SkinElementInfo(SkinElement element, Rectangle bounds)
		{
			Element = element;
			Bounds = bounds;
		}

		public SkinElement Element { get; private set; }
	}

	public class SkinElementPainter : ObjectPainter
	{
		private static readonly SkinElementPainter defaultPainter = new SkinElementPainter();

		public static SkinElementPainter Default
		{
			get { return defaultPainter; }
		}

		/// <summary>
		/// Paints every element as the same vertical gradient of system colours; DevExpress draws
		/// the element's image from the active skin.
		/// </summary>
		public override void DrawObject(ObjectInfoArgs e)
		{
			if (e.Graphics == null || e.Bounds.Width <= 0 || e.Bounds.Height <= 0)
				return;
			using (Brush brush = new LinearGradientBrush(e.Bounds, SystemColors.ControlLightLight, SystemColors.Control, LinearGradientMode.Vertical))
				e.Graphics.FillRectangle(brush, e.Bounds);
		}
	}
}
