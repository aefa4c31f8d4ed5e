using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Devart.Shell.Utils
{
	public static class MiscUtils
	{
		/// <summary>
		/// The bitmap embedded in the assembly under a name ending with "." + name, or null.
		/// </summary>
		public static Bitmap GetBitmap(Assembly assembly, string name)
		{
			foreach (string resourceName in assembly.GetManifestResourceNames())
			{
				if (resourceName == name || resourceName.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
				{
					using (Stream stream = assembly.GetManifestResourceStream(resourceName))
						return new Bitmap(stream);
				}
			}
			return null;
		}

		/// <summary>
		/// Opens the address in a new window of the default browser.
		/// </summary>
		public static void OpenLinkNewWindow(string url)
		{
			if (string.IsNullOrEmpty(url))
				return;
			ProcessStartInfo startInfo = new ProcessStartInfo(url);
			startInfo.UseShellExecute = true;
			Process.Start(startInfo);
		}

		public static void SetDataToClipboard(object data)
		{
			SetDataToClipboard(data, true);
		}

		/// <summary>
		/// With copy the data stays on the clipboard after the program ends.
		/// </summary>
		public static void SetDataToClipboard(object data, bool copy)
		{
			Clipboard.SetDataObject(data, copy);
		}

		public static void SetDataToClipboard(object data, string format)
		{
			DataObject dataObject = new DataObject();
			dataObject.SetData(format, data);
			Clipboard.SetDataObject(dataObject, true);
		}

		/// <summary>
		/// Shows the help topic of an F1 keyword; returns false when there is no keyword or no
		/// help service.
		/// </summary>
		public static bool ShowHelpFromF1Keyword(string keyword)
		{
			IHelpService helpService = ServiceManager.Help;
			if (string.IsNullOrEmpty(keyword) || helpService == null)
				return false;
			IHelpContext context = helpService.CreateEmptyHelpContext();
			context.Keywords.Add(new HelpKeyword(keyword, HelpKeywordUsage.LookupF1));
			return helpService.ShowHelp(context);
		}

		/// <summary>
		/// Calls the action with the service now when it is loaded, otherwise once when it is
		/// created.
		/// </summary>
		public static void DoWhenServiceCreated<T>(Action<T> action) where T : class
		{
			T service = ServiceManager.TryGetService<T>();
			if (service != null)
			{
				action(service);
				return;
			}
			ServiceCreatedEventHandler handler = null;
			handler = delegate(Guid serviceId, object created)
			{
				if (serviceId != typeof(T).GUID || !(created is T))
					return;
				ServiceManager.ServiceCreated -= handler;
				action((T)created);
			};
			ServiceManager.ServiceCreated += handler;
		}

		/// <summary>
		/// Compares byte by byte, then by length; null sorts first.
		/// </summary>
		public static int Compare(byte[] a, byte[] b)
		{
			if (a == null || b == null)
				return a == null ? (b == null ? 0 : -1) : 1;
			for (int i = 0; i < a.Length && i < b.Length; i++)
				if (a[i] != b[i])
					return a[i].CompareTo(b[i]);
			return a.Length.CompareTo(b.Length);
		}

		/// <summary>
		/// The running processes of this program's executable, this one included; null when they
		/// cannot be listed.
		/// </summary>
		public static IList<Process> GetCurrentProcessInstances()
		{
			try
			{
				Process current = Process.GetCurrentProcess();
				string path = current.MainModule.FileName;
				List<Process> result = new List<Process>();
				foreach (Process process in Process.GetProcessesByName(current.ProcessName))
				{
					try
					{
						if (string.Compare(process.MainModule.FileName, path, StringComparison.OrdinalIgnoreCase) == 0)
							result.Add(process);
					}
					catch (Exception)
					{
						// A process that exited or cannot be inspected is left out.
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
				return null;
			}
		}

		/// <summary>
		/// Lets the main control of a tool window fill the space its bar dock controls leave.
		/// </summary>
		public static void SetToolWindowControlLayout(Control toolWindowControl, Control mainControl)
		{
			if (toolWindowControl == null || mainControl == null)
				return;
			if (mainControl.Parent != toolWindowControl)
				toolWindowControl.Controls.Add(mainControl);
			mainControl.Dock = DockStyle.Fill;
			// Docking runs from the back of the z-order, so the front control takes what is left.
			mainControl.BringToFront();
		}

		/// <summary>
		/// The regular expression for a wildcard text: * any characters, ? one character, # one
		/// digit, [set] and [!set] one character in or not in the set, \ takes the next character
		/// as it is. With wholeText the expression must match the whole text (as for file names).
		/// </summary>
		public static string MakePattern(string wildcards, bool wholeText)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			string text = wildcards ?? string.Empty;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch (c)
				{
					case '*':
						sb.Append(".*");
						break;
					case '?':
						sb.Append('.');
						break;
					case '#':
						sb.Append(@"\d");
						break;
					case '\\':
						if (i + 1 < text.Length)
							sb.Append(System.Text.RegularExpressions.Regex.Escape(text[++i].ToString()));
						else
							sb.Append(@"\\");
						break;
					case '[':
						int end = text.IndexOf(']', i + 1);
						if (end < 0)
						{
							sb.Append(@"\[");
							break;
						}
						string set = text.Substring(i + 1, end - i - 1);
						sb.Append('[');
						if (set.StartsWith("!", StringComparison.Ordinal))
						{
							sb.Append('^');
							set = set.Substring(1);
						}
						sb.Append(set.Replace(@"\", @"\\").Replace("[", @"\[")).Append(']');
						i = end;
						break;
					default:
						sb.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString()));
						break;
				}
			}
			return wholeText ? "^" + sb.ToString() + "$" : sb.ToString();
		}

		/// <summary>
		/// The builder's text without the leading characters given; the builder is not changed.
		/// </summary>
		public static string TrimStart(System.Text.StringBuilder text, char[] trimChars)
		{
			int start = 0;
			while (start < text.Length && Array.IndexOf(trimChars, text[start]) >= 0)
				start++;
			return text.ToString(start, text.Length - start);
		}

		/// <summary>
		/// The ordinal position of value in the builder at or after startIndex, or -1.
		/// </summary>
		public static int IndexOf(System.Text.StringBuilder text, int startIndex, string value)
		{
			if (string.IsNullOrEmpty(value))
				return startIndex <= text.Length ? startIndex : -1;
			for (int i = startIndex; i <= text.Length - value.Length; i++)
			{
				int j = 0;
				while (j < value.Length && text[i + j] == value[j])
					j++;
				if (j == value.Length)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The string value name of the key, or defaultValue when it is missing or empty. When the key
		/// has a "ResourceAssembly" value, the text is first looked up as a string resource of that
		/// assembly (its name or file), in each of its .resources.
		/// </summary>
		public static string GetStringResource(Microsoft.Win32.RegistryKey key, string name, string defaultValue)
		{
			string value = key.GetValue(name) as string;
			if (string.IsNullOrEmpty(value))
				return defaultValue;
			string assemblyName = key.GetValue("ResourceAssembly") as string;
			if (string.IsNullOrEmpty(assemblyName))
				return value;
			try
			{
				Assembly assembly = File.Exists(assemblyName) ? Assembly.LoadFrom(assemblyName) : Assembly.Load(assemblyName);
				const string extension = ".resources";
				foreach (string resource in assembly.GetManifestResourceNames())
				{
					if (!resource.EndsWith(extension, StringComparison.Ordinal))
						continue;
					string text = new System.Resources.ResourceManager(resource.Substring(0, resource.Length - extension.Length), assembly).GetString(value);
					if (text != null)
						return text;
				}
			}
			catch (IOException)
			{
			}
			catch (BadImageFormatException)
			{
			}
			return value;
		}

		/// <summary>
		/// Hidden strings stay undecoded in this build: there is no decoder behind this name.
		/// </summary>
		public static string FromBase64(string text)
		{
			throw new NotSupportedException("Hidden strings are not decoded.");
		}

		/// <summary>
		/// The caption for a tab of the document area: a caption wider than a third of the area
		/// (at least 100 pixels) keeps its start and end around "...".
		/// </summary>
		public static string GetShortCaption(string caption, Control documentArea)
		{
			if (string.IsNullOrEmpty(caption) || documentArea == null || documentArea.Width <= 0)
				return caption;
			int maxWidth = Math.Max(100, documentArea.Width / 3);
			Font font = documentArea.Font;
			if (TextRenderer.MeasureText(caption, font).Width <= maxWidth)
				return caption;
			int head = caption.Length / 2;
			int tail = caption.Length - head;
			string result = caption;
			while (head > 1 && tail > 1)
			{
				if (head >= tail)
					head--;
				else
					tail--;
				result = caption.Substring(0, head) + "..." + caption.Substring(caption.Length - tail);
				if (TextRenderer.MeasureText(result, font).Width <= maxWidth)
					break;
			}
			return result;
		}
	}
}
