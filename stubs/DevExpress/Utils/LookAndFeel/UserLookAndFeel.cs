// Stand-in for DevExpress.LookAndFeel (outside library not available): keeps the chosen style and skin name; painting stays plain.
using System;

namespace DevExpress.LookAndFeel
{
	public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

	public class UserLookAndFeel : IDisposable
	{
		private static readonly UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel(null);
		private LookAndFeelStyle style = LookAndFeelStyle.Skin;
		private string skinName = string.Empty;
		private bool useWindowsXPTheme;
		private bool useDefaultLookAndFeel = true;

		public UserLookAndFeel(object owner)
		{
			Owner = owner;
		}

		public static UserLookAndFeel Default
		{
			get { return defaultLookAndFeel; }
		}

		public object Owner { get; private set; }

		public LookAndFeelStyle Style
		{
			get { return UsesDefault ? defaultLookAndFeel.style : style; }
		}

		public string SkinName
		{
			get { return UsesDefault ? defaultLookAndFeel.skinName : skinName; }
		}

		private bool UsesDefault
		{
			get { return this != defaultLookAndFeel && useDefaultLookAndFeel; }
		}

		/// <summary>
		/// Raises no StyleChanged event, unlike DevExpress, whose UserLookAndFeel notifies
		/// subscribers when its style changes.
		/// </summary>
		public void SetStyle(LookAndFeelStyle style, bool useWindowsXPTheme, bool useDefaultLookAndFeel)
		{
			this.style = style;
			this.useWindowsXPTheme = useWindowsXPTheme;
			this.useDefaultLookAndFeel = useDefaultLookAndFeel;
		}

		public void SetSkinStyle(string skinName)
		{
			this.skinName = skinName;
			style = LookAndFeelStyle.Skin;
			useDefaultLookAndFeel = false;
		}

		public void Dispose()
		{
		}
	}
}
