using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// Button that paints its caption beside the image. The setter keeps the text to itself, so the
	/// base draws no caption and reading Text returns the base value.
	/// </summary>
	public class ImageButton : Button
	{
		private string text = string.Empty;

		public override string Text
		{
			set
			{
				text = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint (pevent);

			Graphics g = pevent.Graphics;
			Rectangle newBounds = this.ClientRectangle;

			if (this.Image != null)
			{
				// The caption area loses the image width and is shifted right only for MiddleLeft;
				// other alignments just narrow it.
				newBounds.Width -= this.Image.Width;
				if (this.ImageAlign == ContentAlignment.MiddleLeft)
					newBounds.X += this.Image.Width;
			}

			using (SolidBrush drawBrush = new SolidBrush(ForeColor))
			{
				StringFormat stringFormat = CreateStringFormatFlags();
				Color controlText = SystemColors.ControlDark;

				if (SystemInformation.HighContrast && !Enabled)
				{
					if (Application.RenderWithVisualStyles)
					{
						drawBrush.Color = controlText;
						g.DrawString(text, Font, drawBrush, newBounds, stringFormat);
					}
					else // Classic theme
					{
						// Classic theme disabled look: a light copy offset by (1,1), then the dark
						// text on top.
						drawBrush.Color = SystemColors.ControlLightLight;
						newBounds.Offset(1, 1);
						g.DrawString(text, Font, drawBrush, newBounds, stringFormat);
						drawBrush.Color = controlText;
						newBounds.Offset(-1, -1);
						g.DrawString(text, Font, drawBrush, newBounds, stringFormat);
					}
				}
				else // High Contrast API is off OR the Control is enabled
				{
					// Use the ForeColor of the Button
					drawBrush.Color = Enabled ? ForeColor : controlText;
					g.DrawString(text, Font, drawBrush, newBounds, stringFormat);
				}
			}
		}

		/// <summary>
		/// Centered layout honouring RightToLeft, AutoEllipsis, UseMnemonic and ShowKeyboardCues.
		/// </summary>
		private StringFormat CreateStringFormatFlags()
		{
			// StringFormat
			StringFormat stringFormat = new StringFormat();

			// Center the string horizontally
			stringFormat.Alignment = StringAlignment.Center;
			// Center the string vertically
			stringFormat.LineAlignment = StringAlignment.Center;

			// RightToLeft
			if (this.RightToLeft == RightToLeft.Yes)
				stringFormat.FormatFlags = StringFormatFlags.DirectionRightToLeft;

			// Ellipsis
			if (this.AutoEllipsis)
				stringFormat.Trimming = StringTrimming.EllipsisWord;
			else
				stringFormat.Trimming = StringTrimming.Word;

			// When UseMnemonics is false do nothing, when true use keyboard cues
			stringFormat.HotkeyPrefix = HotkeyPrefix.None;

			// With UseMnemonic off the prefix stays None, so '&' is drawn literally.
			if (this.UseMnemonic)
			{
				// ShowKeyboardCues determines when the control applies an underline to the mnemonic
				if (this.ShowKeyboardCues)
					stringFormat.HotkeyPrefix = HotkeyPrefix.Show;
				else
					stringFormat.HotkeyPrefix = HotkeyPrefix.Hide;
			}

			return stringFormat;

		}
	}
}
