// Stand-in for DevExpress.XtraEditors simple controls (outside library not available): XtraForm as a Form, SimpleButton as a Button, LabelControl as a Label with an optional line, PanelControl/XtraPanel as a Panel, GroupControl as a GroupBox.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
	public enum ImageLocation { Default, TopCenter, TopLeft, TopRight, MiddleCenter, MiddleLeft, MiddleRight, BottomCenter, BottomLeft, BottomRight }

	public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

	public enum LineLocation { Default, Top, Bottom, Left, Right, Center }

	public enum LabelLineOrientation { Default, Horizontal, Vertical }

	/// <summary>
	/// This is an empty subclass, so the form keeps the plain WinForms look, unlike DevExpress's
	/// XtraForm, which paints itself with its LookAndFeel skin.
	/// </summary>
	public class XtraForm : Form
	{
	}

	public class SimpleButton : Button
	{
		private readonly AppearanceObject appearance = new AppearanceObject();
		private BorderStyles buttonStyle = BorderStyles.Default;
		private string toolTip = string.Empty;

		public SimpleButton()
		{
			appearance.Changed += delegate { ApplyAppearance(); };
			UseVisualStyleBackColor = true;
		}

		public AppearanceObject Appearance
		{
			get { return appearance; }
		}

		public BorderStyles ButtonStyle
		{
			get { return buttonStyle; }
			set
			{
				buttonStyle = value;
				FlatStyle = value == BorderStyles.UltraFlat || value == BorderStyles.Flat || value == BorderStyles.HotFlat || value == BorderStyles.NoBorder ? FlatStyle.Flat : FlatStyle.Standard;
				if (value == BorderStyles.NoBorder || value == BorderStyles.UltraFlat)
					FlatAppearance.BorderSize = value == BorderStyles.NoBorder ? 0 : 1;
			}
		}

		public string ToolTip
		{
			get { return toolTip; }
			set
			{
				toolTip = value ?? string.Empty;
				BaseControl.SetToolTip(this, toolTip);
			}
		}

		private void ApplyAppearance()
		{
			if (appearance.Options.UseBackColor)
			{
				UseVisualStyleBackColor = false;
				BackColor = appearance.BackColor;
			}
			if (appearance.Options.UseForeColor)
				ForeColor = appearance.ForeColor;
			if (appearance.Options.UseFont)
				Font = appearance.Font;
		}
	}

	public class CalculatorButton : SimpleButton
	{
	}

	public class LabelControl : Label
	{
		private readonly AppearanceObject appearance = new AppearanceObject();
		private LabelAutoSizeMode autoSizeMode = LabelAutoSizeMode.Default;
		private bool lineVisible;
		private LineLocation lineLocation = LineLocation.Default;
		private LabelLineOrientation lineOrientation = LabelLineOrientation.Default;

		public LabelControl()
		{
			AutoSize = true;
			appearance.Changed += delegate { Invalidate(); };
		}

		public AppearanceObject Appearance
		{
			get { return appearance; }
		}

		public LabelAutoSizeMode AutoSizeMode
		{
			get { return autoSizeMode; }
			set
			{
				autoSizeMode = value;
				// Horizontal and Vertical both just switch on WinForms AutoSize, which sizes the
				// label to its text on one line. DevExpress's Vertical mode keeps the width and
				// wraps the text over more lines.
				AutoSize = value != LabelAutoSizeMode.None;
			}
		}

		public bool LineVisible
		{
			get { return lineVisible; }
			set { lineVisible = value; Invalidate(); }
		}

		public LineLocation LineLocation
		{
			get { return lineLocation; }
			set { lineLocation = value; Invalidate(); }
		}

		public LabelLineOrientation LineOrientation
		{
			get { return lineOrientation; }
			set { lineOrientation = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle bounds = ClientRectangle;
			Font font = appearance.Options.UseFont ? appearance.Font : Font;
			Color foreColor = appearance.Options.UseForeColor ? appearance.ForeColor : ForeColor;
			if (!Enabled)
				foreColor = SystemColors.GrayText;
			if (appearance.Options.UseBackColor && !appearance.BackColor.IsEmpty)
				using (Brush brush = new SolidBrush(appearance.BackColor))
					e.Graphics.FillRectangle(brush, bounds);
			TextOptions options = appearance.TextOptions;
			using (StringFormat format = options.GetStringFormat())
			{
				if (options.VAlignment == VertAlignment.Default)
					format.LineAlignment = StringAlignment.Near;
				if (UseMnemonic)
					format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
				using (Brush brush = new SolidBrush(foreColor))
					e.Graphics.DrawString(Text, font, brush, bounds, format);
			}
			if (lineVisible)
				DrawLine(e.Graphics, font, bounds);
		}

		private void DrawLine(Graphics graphics, Font font, Rectangle bounds)
		{
			int textWidth = string.IsNullOrEmpty(Text) ? 0 : (int)graphics.MeasureString(Text, font).Width + 4;
			// LineOrientation is never read, and Left, Right and Center fall into the default
			// case, so every line here is horizontal. DevExpress draws a vertical line for the
			// vertical orientation.
			switch (lineLocation)
			{
				case LineLocation.Top:
					graphics.DrawLine(SystemPens.ControlDark, bounds.Left, bounds.Top, bounds.Right, bounds.Top);
					break;
				case LineLocation.Bottom:
					graphics.DrawLine(SystemPens.ControlDark, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
					break;
				default:
					int y = bounds.Top + bounds.Height / 2;
					if (textWidth < bounds.Width)
						graphics.DrawLine(SystemPens.ControlDark, bounds.Left + textWidth, y, bounds.Right, y);
					break;
			}
		}
	}

	public class PanelControl : Panel
	{
		private BorderStyles borderStyle = BorderStyles.Default;

		public PanelControl()
		{
			base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		}

		public new BorderStyles BorderStyle
		{
			get { return borderStyle; }
			set
			{
				borderStyle = value;
				base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None
					: value == BorderStyles.Style3D ? System.Windows.Forms.BorderStyle.Fixed3D : System.Windows.Forms.BorderStyle.FixedSingle;
			}
		}
	}

	public class XtraPanel : Panel
	{
	}

	public class GroupControl : GroupBox
	{
		private string caption = string.Empty;
		private bool showCaption = true;

		public bool ShowCaption
		{
			get { return showCaption; }
			set
			{
				showCaption = value;
				base.Text = value ? caption : string.Empty;
			}
		}

		public override string Text
		{
			get { return caption; }
			set
			{
				caption = value ?? string.Empty;
				base.Text = showCaption ? caption : string.Empty;
			}
		}
	}
}
