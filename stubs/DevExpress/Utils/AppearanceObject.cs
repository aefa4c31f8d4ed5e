// Stand-in for DevExpress.Utils.AppearanceObject (outside library not available): keeps colours, font and text options, draws with plain GDI+.
using System;
using System.Drawing;
using DevExpress.Utils.Drawing;

namespace DevExpress.Utils
{
	public class AppearanceOptions
	{
		public bool UseForeColor { get; set; }
		public bool UseBackColor { get; set; }
		public bool UseFont { get; set; }
		public bool UseTextOptions { get; set; }

		public void Assign(AppearanceOptions source)
		{
			UseForeColor = source.UseForeColor;
			UseBackColor = source.UseBackColor;
			UseFont = source.UseFont;
			UseTextOptions = source.UseTextOptions;
		}
	}

	public class TextOptions
	{
		public HorzAlignment HAlignment { get; set; }
		public VertAlignment VAlignment { get; set; }
		public WordWrap WordWrap { get; set; }
		public Trimming Trimming { get; set; }

		public void Assign(TextOptions source)
		{
			HAlignment = source.HAlignment;
			VAlignment = source.VAlignment;
			WordWrap = source.WordWrap;
			Trimming = source.Trimming;
		}

		public StringFormat GetStringFormat()
		{
			StringFormat format = new StringFormat();
			format.Alignment = ToAlignment((int)HAlignment);
			format.LineAlignment = VAlignment == VertAlignment.Default ? StringAlignment.Center : ToAlignment((int)VAlignment);
			if (WordWrap != WordWrap.Wrap)
				format.FormatFlags |= StringFormatFlags.NoWrap;
			switch (Trimming)
			{
				case Trimming.None: format.Trimming = StringTrimming.None; break;
				case Trimming.Character: format.Trimming = StringTrimming.Character; break;
				case Trimming.Word: format.Trimming = StringTrimming.Word; break;
				case Trimming.EllipsisWord: format.Trimming = StringTrimming.EllipsisWord; break;
				case Trimming.EllipsisPath: format.Trimming = StringTrimming.EllipsisPath; break;
				default: format.Trimming = StringTrimming.EllipsisCharacter; break;
			}
			return format;
		}

		private static StringAlignment ToAlignment(int value)
		{
			return value == 2 ? StringAlignment.Center : value == 3 ? StringAlignment.Far : StringAlignment.Near;
		}
	}

	public class AppearanceObject
	{
		private static readonly AppearanceObject controlAppearance = new AppearanceObject();
		private readonly AppearanceOptions options = new AppearanceOptions();
		private readonly TextOptions textOptions = new TextOptions();
		private Font font;
		private Color foreColor = Color.Empty;
		private Color backColor = Color.Empty;

		public event EventHandler Changed;

		public static AppearanceObject ControlAppearance
		{
			get { return controlAppearance; }
		}

		public AppearanceOptions Options
		{
			get { return options; }
		}

		public TextOptions TextOptions
		{
			get { return textOptions; }
		}

		public HorzAlignment HAlignment
		{
			get { return textOptions.HAlignment; }
		}

		public Font Font
		{
			get { return font ?? Control_DefaultFont; }
			set { font = value; options.UseFont = value != null; OnChanged(); }
		}

		public int FontHeight
		{
			get { return Font.Height; }
		}

		public Color ForeColor
		{
			get { return foreColor.IsEmpty ? SystemColors.ControlText : foreColor; }
			set { foreColor = value; options.UseForeColor = true; OnChanged(); }
		}

		public Color BackColor
		{
			get { return backColor; }
			set { backColor = value; options.UseBackColor = true; OnChanged(); }
		}

		private static Font Control_DefaultFont
		{
			get { return System.Windows.Forms.Control.DefaultFont; }
		}

		public void Assign(AppearanceObject source)
		{
			if (source == null)
				return;
			font = source.font;
			foreColor = source.foreColor;
			backColor = source.backColor;
			options.Assign(source.options);
			textOptions.Assign(source.textOptions);
			OnChanged();
		}

		public void FillRectangle(GraphicsCache cache, Rectangle bounds)
		{
			if (backColor.IsEmpty || backColor == Color.Transparent)
				return;
			using (Brush brush = new SolidBrush(backColor))
				cache.Graphics.FillRectangle(brush, bounds);
		}

		/// <summary>
		/// Fills only a solid BackColor here; DevExpress also draws a second colour with a gradient
		/// mode and a background image, which this stub has no members for.
		/// </summary>
		public void DrawBackground(GraphicsCache cache, Rectangle bounds)
		{
			FillRectangle(cache, bounds);
		}

		protected virtual void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}
	}
}
