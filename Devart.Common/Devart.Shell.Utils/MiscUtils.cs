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
	}
}
