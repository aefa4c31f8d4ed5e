using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// What of a window's layout is kept in the registry.
	/// </summary>
	[Flags]
	public enum LayoutInfo
	{
		None = 0,
		SavePosition = 0x1,
		SaveSize = 0x2,
		Size = SaveSize,
		/// <summary>Whether the window was minimized, normal or maximized.</summary>
		State = 0x4,
		/// <summary>A window closed maximized opens maximized.</summary>
		Maximized = 0x8,
		/// <summary>The window may be larger than the screen's working area.</summary>
		AllowSuperMaximize = 0x10
	}

	/// <summary>
	/// Keeps window layouts under HKCU: Left, Top, Width, Height and State values in the given key.
	/// </summary>
	public static class RegUtils
	{
		public delegate void RegistryInfoHandler(RegistryKey key);

		public static void LoadRegistryWindowInfo(string keyName, Form form, LayoutInfo info, RegistryInfoHandler handler)
		{
			LoadRegistryWindowInfo(keyName, form, info, FormWindowState.Normal, handler);
		}

		public static void LoadRegistryWindowInfo(string keyName, Form form, LayoutInfo info, FormWindowState defaultState)
		{
			LoadRegistryWindowInfo(keyName, form, info, defaultState, null);
		}

		/// <summary>
		/// Applies the saved layout; without a saved one the form keeps its own and gets the default
		/// state when State is asked for. A size saved with font scale factors is divided by them,
		/// since the window is scaled again when its handle is created.
		/// </summary>
		public static void LoadRegistryWindowInfo(string keyName, Form form, LayoutInfo info, FormWindowState defaultState, RegistryInfoHandler handler)
		{
			RegistryKey key = null;
			try
			{
				key = Registry.CurrentUser.OpenSubKey(keyName, false);
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}
			if (key == null)
			{
				if ((info & LayoutInfo.State) != 0)
					form.WindowState = defaultState;
				return;
			}
			try
			{
				Rectangle bounds = form.Bounds;
				if ((info & LayoutInfo.SavePosition) != 0)
				{
					bounds.X = ReadInt(key, "Left", bounds.X);
					bounds.Y = ReadInt(key, "Top", bounds.Y);
					form.StartPosition = FormStartPosition.Manual;
				}
				if ((info & LayoutInfo.SaveSize) != 0)
				{
					bounds.Width = ReadInt(key, "Width", bounds.Width);
					bounds.Height = ReadInt(key, "Height", bounds.Height);
					bounds.Width = (int)Math.Round(bounds.Width / ReadScale(key, "ScaleX"));
					bounds.Height = (int)Math.Round(bounds.Height / ReadScale(key, "ScaleY"));
				}
				if ((info & LayoutInfo.AllowSuperMaximize) == 0)
				{
					Rectangle area = Screen.GetWorkingArea(bounds);
					bounds.Width = Math.Min(bounds.Width, area.Width);
					bounds.Height = Math.Min(bounds.Height, area.Height);
				}
				form.Bounds = bounds;
				if ((info & LayoutInfo.State) != 0)
				{
					FormWindowState state = (FormWindowState)ReadInt(key, "State", (int)defaultState);
					// A window is not reopened minimized.
					if (state == FormWindowState.Minimized || (state == FormWindowState.Maximized && (info & LayoutInfo.Maximized) == 0))
						state = FormWindowState.Normal;
					form.WindowState = state;
				}
				if (handler != null)
					handler(key);
			}
			finally
			{
				key.Close();
			}
		}

		public static void SaveRegistryWindowInfo(string keyName, Form form, LayoutInfo info)
		{
			SaveRegistryWindowInfo(keyName, form, info, 1f, 1f, null);
		}

		/// <summary>
		/// Saves the normal (restored) bounds, with the font scale factors the size was reached at.
		/// </summary>
		public static void SaveRegistryWindowInfo(string keyName, Form form, LayoutInfo info, float scaleX, float scaleY, RegistryInfoHandler handler)
		{
			RegistryKey key = null;
			try
			{
				key = Registry.CurrentUser.CreateSubKey(keyName);
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}
			if (key == null)
				return;
			try
			{
				Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
				if ((info & LayoutInfo.SavePosition) != 0)
				{
					key.SetValue("Left", bounds.X);
					key.SetValue("Top", bounds.Y);
				}
				if ((info & LayoutInfo.SaveSize) != 0)
				{
					key.SetValue("Width", bounds.Width);
					key.SetValue("Height", bounds.Height);
					key.SetValue("ScaleX", scaleX.ToString(CultureInfo.InvariantCulture));
					key.SetValue("ScaleY", scaleY.ToString(CultureInfo.InvariantCulture));
				}
				if ((info & LayoutInfo.State) != 0)
					key.SetValue("State", (int)form.WindowState);
				if (handler != null)
					handler(key);
			}
			finally
			{
				key.Close();
			}
		}

		private static float ReadScale(RegistryKey key, string name)
		{
			float scale;
			string value = key.GetValue(name) as string;
			return value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out scale) && scale > 0 ? scale : 1f;
		}

		private static int ReadInt(RegistryKey key, string name, int defaultValue)
		{
			object value = key.GetValue(name);
			return value is int ? (int)value : defaultValue;
		}
	}
}
