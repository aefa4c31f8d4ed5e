using System.Windows.Forms;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// Label with a 3D border whose thickness is always forced to 2 pixels.
	/// </summary>
	public class LineControl : Label
	{
		private bool vertical;
		
		public LineControl()
		{
			this.BorderStyle = BorderStyle.Fixed3D;
			this.FlatStyle = FlatStyle.System;
			this.TabStop = false;
		}

		/// <summary>
		/// Gets or sets whether the line is vertical
		/// </summary>
		public bool Vertical
		{
			get { return vertical; }
			// Takes effect only on the next bounds change.
			set { vertical = value; }
		}

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			if (vertical)
				base.SetBoundsCore (x, y, 2, height, specified);
			else
				base.SetBoundsCore (x, y, width, 2, specified);
		}
	}
}
