/*
 * Tracks the visual style stored as the VisualStyle option of the Shell group, and keeps Whidbey
 * when there is no option service or no usable value. The constructor reads the current value and
 * subscribes to option changes. Each change to the Shell group rereads the value and raises
 * StyleChanged only when the style actually differs. Unload detaches from the option service.
 */
using System;
using Devart.Shell;
using Devart.Shell.Controls;

namespace Devart.Common.Themes
{
	#region VisualStyleService
	/// <summary>
	/// The visual style chosen in the "Shell" option group (VisualStyle); StyleChanged follows
	/// changes of that option.
	/// </summary>
	public class VisualStyleService : IVisualStyleService, IService
	{
		private VisualStyle style = VisualStyle.Whidbey;
		private IOptionService options;

		public event EventHandler StyleChanged;

		public VisualStyleService()
		{
			options = ServiceManager.Options;
			if (options != null)
			{
				style = ReadStyle(style);
				options.OptionsChanged += new OptionsChangedEventHandler(Options_OptionsChanged);
			}
		}

		public VisualStyle Style
		{
			get { return style; }
		}

		private VisualStyle ReadStyle(VisualStyle fallback)
		{
			IOptionGroup group = options.GetOptionGroup("Shell");
			SimpleOptionGroup simple = group as SimpleOptionGroup;
			// A simple group that lacks the option keeps the fallback without calling GetValue.
			if (group == null || (simple != null && !simple.HasOption("VisualStyle")))
				return fallback;
			object value = group.GetValue("VisualStyle");
			return value is VisualStyle ? (VisualStyle)value : fallback;
		}

		private void Options_OptionsChanged(string groupId)
		{
			if (groupId != "Shell")
				return;
			// The current style is the fallback, so a missing or non-VisualStyle value leaves the
			// style as it is and raises nothing.
			VisualStyle newStyle = ReadStyle(style);
			if (newStyle == style)
				return;
			style = newStyle;
			if (StyleChanged != null)
				StyleChanged(this, EventArgs.Empty);
		}

		public void Unload()
		{
			if (options != null)
				options.OptionsChanged -= new OptionsChangedEventHandler(Options_OptionsChanged);
			options = null;
		}
	}
	#endregion
}
