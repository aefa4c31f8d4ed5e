/*
 * A user control whose ScaleControl runs at most once: PerformFontScaling or a framework scaling
 * call reaches it, it runs the overridable AdjustControls hook, scales, then sets a flag that
 * blocks any later scaling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace Devart.Shell.Controls
{

	public class ScalableControl : UserControl, IScalableControl
	{
		private bool scaled;
		bool skipAdjust;
		private bool scaleChildren = true;
		public ScalableControl()
		{
			this.Font = Devart.Shell.Utils.WinUtils.FontTahoma;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		}

		#region IScalableControl Members

		public bool ScaleControls
		{
			get { return scaleChildren; }
			set { scaleChildren = value; }
		}

		/// <summary>
		/// Wraps the switch to font auto-scaling in BeginInit and EndInit on each child that
		/// supports it, then sets the mode back to Inherit.
		/// </summary>
		public void PerformFontScaling()
		{
			if (scaled)
				return;
			foreach (Control ctrl in Controls)
			{
				ISupportInitialize si = ctrl as ISupportInitialize;
				if (si != null)
					si.BeginInit();
			}

			SuspendLayout();
			this.AutoScaleMode = AutoScaleMode.Font;
			ResumeLayout(false);

			foreach (Control ctrl in Controls)
			{
				ISupportInitialize si = ctrl as ISupportInitialize;
				if (si != null)
					si.EndInit();
			}
			this.AutoScaleMode = AutoScaleMode.Inherit;
		}

		#endregion

		/// <summary>
		/// When ScaleControls is false, children keep their size while the control itself scales.
		/// </summary>
		protected override Boolean ScaleChildren
		{
			get { return scaleChildren; }
		}

		protected virtual void AdjustControls()
		{
		}


		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			if (scaled)
				return;

			AdjustControls();

			// Makes the one SetBoundsCore call made during base scaling skip AdjustControls, which
			// already ran above.
			skipAdjust = true;
			base.ScaleControl (factor, specified);
			scaled = true;
		}


		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			base.SetBoundsCore (x, y, width, height, specified);
			if (!skipAdjust)
				AdjustControls();
			skipAdjust = false;
		}

	}
}
