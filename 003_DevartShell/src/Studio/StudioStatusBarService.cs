/*
 * Adds a text panel, an animation panel and a caret-position panel to the main form's status bar,
 * if a main form service is loaded. Every public setter checks the shared ISynchronizeInvoke: off
 * the UI thread it posts the request with BeginInvoke, otherwise it calls OnStatusAction directly.
 * OnStatusAction then dispatches on the StatusAction value. The bar's visibility follows the
 * Shell/ShowStatusBar option, the text colors follow the visual style, and Unload detaches both
 * handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using Devart.Shell;
using Devart.Shell.Controls;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;

namespace Devart.Shell.Studio
{
	/// <summary>
	/// StatusBar service for VS.
	/// </summary>
	public class StudioStatusBarService : IStatusBarService, IService
	{
		#region Fields
		/// <summary>
		/// A disabled text editor used as a label; its repository appearance holds the current
		/// colors, which the one-argument SetText reuses.
		/// </summary>
		private BarEditItem textPanel = new BarEditItem();
		private RepositoryItemTextEdit textPanelEdit = new RepositoryItemTextEdit();
		private BarStaticItem animationPanel = new BarStaticItem();
		private BarStaticItem caretPosPanel = new BarStaticItem();
		private Bar statusBar;
		/// <summary>
		/// Toggled to show the animation panel only while a bitmap is set.
		/// </summary>
		private BarItemLink animationPanelLink;
		private Bitmap animation;
		/// <summary>
		/// Created once so that ImageAnimator.Animate and StopAnimate receive the same delegate.
		/// </summary>
		private EventHandler frameChangedEventHandler;
		private ISynchronizeInvoke synchronizingObject;
		/// <summary>
		/// Posted with an argument array of the action and the payload array, matching the params
		/// signature of OnStatusAction.
		/// </summary>
		private StatusBarActionDelegate statusActionHandler;
		#endregion

		#region Constructors

		/// <summary>
		/// Creates the status bar panels on the main form's bar manager.
		/// </summary>
		public StudioStatusBarService()
		{
			BarManager barManager = null;
			// Without a main form, the panels are never added to a bar and statusBar stays null;
			// the thread marshalling fields are still set below.
			if (ServiceManager.IsServiceLoaded(typeof(IMainForm)))
				barManager = (BarManager)((IMainForm)ServiceManager.GetService(typeof(IMainForm))).BarManager;

			if (barManager != null)
			{
				this.statusBar = barManager.StatusBar;

				barManager.Items.Add(textPanel);
				textPanel.Border = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
				textPanel.Edit = textPanelEdit;
				// AutoFillWidth makes the text panel take the space the other panels leave, and
				// disabling it keeps the text read-only.
				textPanel.AutoFillWidth = true;
				textPanel.Enabled = false;
				textPanel.EditHeight = 19;
				textPanelEdit.Appearance.BackColor = System.Drawing.Color.Transparent;
				textPanelEdit.Appearance.ForeColor = System.Drawing.SystemColors.ControlText;
				textPanelEdit.Appearance.Options.UseBackColor = true;
				textPanelEdit.Appearance.Options.UseForeColor = true;
				textPanelEdit.AutoHeight = true;
				textPanelEdit.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
				statusBar.ItemLinks.Add(textPanel);

				barManager.Items.Add(animationPanel);
				animationPanel.AutoSize = BarStaticItemSize.Content;
				animationPanel.Border = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
				animationPanel.LeftIndent = 2;
				animationPanel.PaintStyle = BarItemPaintStyle.CaptionGlyph;
				animationPanelLink = statusBar.ItemLinks.Add(animationPanel);
				animationPanelLink.Visible = false;
				frameChangedEventHandler = new EventHandler(FrameChanged);

				barManager.Items.Add(caretPosPanel);
				caretPosPanel.AutoSize = BarStaticItemSize.None;
				caretPosPanel.Border = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
				caretPosPanel.LeftIndent = 2;
				caretPosPanel.TextAlignment = StringAlignment.Center;
				// A fixed 150 px width keeps the bar from shifting as the caret numbers change
				// length.
				caretPosPanel.Width = 150;
				statusBar.ItemLinks.Add(caretPosPanel);

				var options = ServiceManager.GetService<IOptionService>();
				// The stored option is unboxed to bool, so a value of any other type throws here.
				Visible = (bool)options.GetValue("Shell", "ShowStatusBar");
				options.OptionsChanged += new OptionsChangedEventHandler(optionService_OptionsChanged);
				
				ServiceManager.VisualStyle.StyleChanged += new EventHandler(VisualStyleChanged);
				SetupVisualStyles();
			}
			synchronizingObject = ServiceManager.SyncInvoke;
			statusActionHandler = new StatusBarActionDelegate(OnStatusAction);
		}

		#endregion

		#region Animation panel

		/// <summary>
		/// Gets or sets animation image
		/// </summary>
		public Bitmap Animation
		{
			get
			{
				return animation;
			}
			set
			{
				// The stored bitmap changes only once SetAnimation runs, so two posts made before
				// the first one runs both pass this check.
				if (animation != value)
				{
					if (synchronizingObject.InvokeRequired)
						synchronizingObject.BeginInvoke(statusActionHandler, new object[] { StatusAction.Animation, new object[] { value } });
					else
						OnStatusAction(StatusAction.Animation, new object[] { value });
				}
			}
		}
		#endregion

		#region Visible property

		/// <summary>
		/// Gets or sets visible state of status bar
		/// </summary>
		public bool Visible
		{
			get
			{
				return statusBar.Visible;
			}
			set
			{
				if (value != statusBar.Visible)
				{
					statusBar.Visible = value;
				}
			}
		}
		#endregion

		#region StatusBarText

		/// <summary>
		/// Sets the text in the status bar
		/// </summary>
		public void SetText(string text)
		{
			// Keeps whatever colors SetupVisualStyles or the previous SetText left.
			SetText(text, textPanelEdit.Appearance.ForeColor, textPanelEdit.Appearance.BackColor);
		}
		/// <summary>
		/// Sets the text in the status bar with custom colors.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="foreColor"></param>
		/// <param name="backColor"></param>
		public void SetText(string text, System.Drawing.Color foreColor, System.Drawing.Color backColor)
		{
			if (synchronizingObject.InvokeRequired)
				synchronizingObject.BeginInvoke(statusActionHandler, new object[] { StatusAction.SetText, new object[] { text, foreColor, backColor } });
			else
				OnStatusAction(StatusAction.SetText, new object[] { text, foreColor, backColor });
		}

		/// <summary>
		/// Sets caret position in the status bar.
		/// </summary>
		/// <param name="line">Line number</param>
		/// <param name="column">Column number</param>
		/// <param name="character">Character number</param>
		public void SetLineColumnChar(int line, int column, int character)
		{
			// The three numbers are formatted into ShellSR.CaretPosition in that order, using the
			// current culture.
			if (synchronizingObject.InvokeRequired)
				synchronizingObject.BeginInvoke(statusActionHandler, new object[] { StatusAction.SetLineColumnChar, new object[] { line, column, character } });
			else
				OnStatusAction(StatusAction.SetLineColumnChar, new object[] { line, column, character });
		}

		#endregion StatusBarText

		#region Progress Methods

		/// <summary>
		/// Updates progress information in the status bar.
		/// </summary>
		/// <param name="inProgress">Indicates that the operation is still in progress.</param>
		/// <param name="label">Label that prefixes the progress indicator.</param>
		/// <param name="complete">How much progress has been completed on the operation.</param>
		/// <param name="total">Total progress that must be completed on the operation.</param>
		public void Progress(bool inProgress, string label, int complete, int total)
		{
			if (synchronizingObject.InvokeRequired)
				synchronizingObject.BeginInvoke(statusActionHandler, new object[] { StatusAction.Progress, new object[] { inProgress, label, complete, total } });
			else
				OnStatusAction(StatusAction.Progress, new object[] { inProgress, label, complete, total });
		}

		/// <summary>
		/// Removes any progress information from the status bar.
		/// </summary>
		public void Clear()
		{
			// The Clear action carries no payload because its case reads no arguments.
			if (synchronizingObject.InvokeRequired)
				synchronizingObject.BeginInvoke(statusActionHandler, new object[] { StatusAction.Clear, null });
			else
				OnStatusAction(StatusAction.Clear);
		}

		#endregion

		#region Unload

		public void Unload()
		{
			// TryGetService lets Unload run even when either service is already gone.
			IOptionService options = ServiceManager.TryGetService<IOptionService>();
			if (options != null)
			{
				options.OptionsChanged -= new OptionsChangedEventHandler(optionService_OptionsChanged);
			}
			IVisualStyleService visualStyle = ServiceManager.TryGetService<IVisualStyleService>();
			if (visualStyle != null)
			{
				visualStyle.StyleChanged -= new EventHandler(VisualStyleChanged);
			}
		}
		#endregion

		#region Visual Styles

		private void SetupVisualStyles()
		{
			// Most VS styles keep the default text color on a transparent background, VS2003_Dark
			// uses white text, and every other style falls back to the control colors.
			switch (ServiceManager.VisualStyle.Style)
			{
				default:
					textPanelEdit.Appearance.ForeColor = SystemColors.ControlText;
					textPanelEdit.Appearance.BackColor = SystemColors.Control;
					break;
				case VisualStyle.VS2003_Standard:
				case VisualStyle.VS2005_Dark:
				case VisualStyle.VS2008_Standard:
					textPanelEdit.Appearance.ForeColor = SystemColors.ControlText;
					textPanelEdit.Appearance.BackColor = Color.Transparent;
					break;
				case VisualStyle.VS2003_Dark:
					textPanelEdit.Appearance.ForeColor = Color.White;
					textPanelEdit.Appearance.BackColor = Color.Transparent;
					break;
			}
			// Refresh repaints the panel with the new appearance.
			textPanel.Refresh();
		}

		private void VisualStyleChanged(object sender, EventArgs e)
		{
			SetupVisualStyles();
		}
		#endregion

		#region Implementation

		/// <summary>
		/// OnStatusAction method that normalizes combination of status
		/// message and animation showing.
		/// </summary>
		private void OnStatusAction(StatusAction action, params object[] args)
		{
			switch (action)
			{
				case StatusAction.Animation:
					SetAnimation(args[0] as Bitmap);
					break;
				case StatusAction.SetLineColumnChar:
					caretPosPanel.Caption = string.Format(CultureInfo.CurrentCulture, ShellSR.CaretPosition, args[0], args[1], args[2]);
					break;
				case StatusAction.SetText:
					// The colors arrive boxed and are unboxed back to Color.
					InternalSetText(args[0] as string, (System.Drawing.Color)args[1], (System.Drawing.Color)args[2]);
					break;
				case StatusAction.Clear:
					// SetText runs on the UI thread here, so it applies at once and keeps the
					// current colors; the text becomes a single space.
					SetText(string.Empty);
					caretPosPanel.Caption = "";
					break;
			}
		}

		private void SetAnimation(Bitmap newAnimation)
		{
			if (newAnimation != null)
			{
				animationPanel.Glyph = newAnimation;
				if (ImageAnimator.CanAnimate(newAnimation))
				{
					// ImageAnimator only starts bitmaps with several frames; a still image is just
					// shown as the glyph.
					ImageAnimator.Animate(newAnimation, frameChangedEventHandler);
				}
				animationPanelLink.Visible = true;
			}
			else
			{
				animationPanelLink.Visible = false;
				animationPanel.Glyph = null;
				if (ImageAnimator.CanAnimate(animation))
				{
					ImageAnimator.StopAnimate(animation, frameChangedEventHandler);
				}
			}
			// The bitmap is stored last, so the null branch can still reach the previous one to
			// stop it.
			animation = newAnimation;
		}


		private void InternalSetText(string text, System.Drawing.Color foreColor, System.Drawing.Color backColor)
		{
			textPanelEdit.Appearance.ForeColor = foreColor;
			textPanelEdit.Appearance.BackColor = backColor;

			// The leading space pads the text away from the panel border.
			textPanel.EditValue = " " + text;
			textPanel.Refresh();
		}

		private void FrameChanged(object sender, EventArgs e)
		{
			// ImageAnimator may raise this on its own thread, so the call is posted to the UI
			// thread before the frame is advanced.
			if (synchronizingObject.InvokeRequired)
			{
				synchronizingObject.BeginInvoke(new EventHandler(FrameChanged), new object[] { sender, e });
			}
			else
			{
				// Moves the bitmap to its current frame; Invalidate then repaints the link with
				// it.
				ImageAnimator.UpdateFrames(animation);
				if (animationPanelLink != null)
				{
					animationPanelLink.Invalidate();
				}
			}
		}

		private void optionService_OptionsChanged(string optionGroupId)
		{
			// Only the Shell option group is reread; changes to other groups leave the status bar
			// as it is.
			if (optionGroupId == "Shell")
			{
				var options = ServiceManager.GetService<IOptionService>();
				Visible = (bool)options.GetValue("Shell", "ShowStatusBar");
			}
		}
		#endregion

	}

}
