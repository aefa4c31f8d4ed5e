using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using Devart.Shell.Data;
using Devart.Shell.Utils;

namespace Devart.Shell
{
	#region OutputAction
	/// <summary>
	/// A change to the output panes, queued to the UI thread with its pane name and arguments.
	/// </summary>
	public enum OutputAction
	{
		OutputText,
		OutputError,
		SetActivePane,
		Clear
	}

	public delegate void OutputActionDelegate(OutputAction action, string paneName, object[] args);
	#endregion

	#region OutputPane
	/// <summary>
	/// A named pane of the output window. Panes are listed by Position. A group pane gets no time
	/// stamps and keeps its scroll setting after each write.
	/// </summary>
	public class OutputPane
	{
		private string name;
		private string caption;
		private int iconIndex;
		private int position;
		private bool showTime;
		private bool canContainErrors;
		private bool isGroup;

		public OutputPane(string name, string caption, int iconIndex, int position, bool showTime, bool canContainErrors)
		{
			this.name = name;
			this.caption = caption;
			this.iconIndex = iconIndex;
			this.position = position;
			this.showTime = showTime;
			this.canContainErrors = canContainErrors;
		}

		public string Name
		{
			get { return name; }
		}

		public string Caption
		{
			get { return caption; }
		}

		/// <summary>
		/// Index into the shell's image list; -1 for none.
		/// </summary>
		public int IconIndex
		{
			get { return iconIndex; }
		}

		public int Position
		{
			get { return position; }
		}

		/// <summary>
		/// Each write is stamped with the time when the Shell option ShowEventTime is on.
		/// </summary>
		public bool ShowTime
		{
			get { return showTime; }
		}

		/// <summary>
		/// Lines of the pane may lead to errors, and keep them when old lines are trimmed.
		/// </summary>
		public bool CanContainErrors
		{
			get { return canContainErrors; }
		}

		public bool IsGroup
		{
			get { return isGroup; }
			set { isGroup = value; }
		}

		public override string ToString()
		{
			return caption;
		}
	}
	#endregion

	#region OutputService
	/// <summary>
	/// Keeps the output panes by name and in display order, and queues the derived service's work
	/// to the UI thread through outputActionHandler. The "General" pane always exists; the pane list
	/// goes to the UI cache and the pane shown last is kept per user under
	/// HKCU\&lt;RegistryRoot&gt;Output ("ActivePane").
	/// </summary>
	public abstract class OutputService : IOutputService, IService, ICacheable
	{
		public const string GeneralPane = "General";
		private const string OutputKey = "Output";
		private const string ActivePaneValue = "ActivePane";

		protected readonly Dictionary<string, OutputPane> panes = new Dictionary<string, OutputPane>();
		protected readonly List<OutputPane> sortedPanes = new List<OutputPane>();
		protected IToolWindow outputWindow;
		protected OutputActionDelegate outputActionHandler;
		private ISynchronizeInvoke synchronizingObject;

		protected OutputService()
		{
			Initialize();
		}

		#region IOutputService
		public IToolWindow Window
		{
			get { return outputWindow; }
		}

		public abstract string ActivePane { get; set; }
		public abstract void OutputString(string paneName, string text, bool activatePane);
		public abstract void OutputErrorString(string paneName, string text, IError error);
		public abstract void Clear(string paneName);
		/// <summary>
		/// Whether the next text written to the pane scrolls it to the end.
		/// </summary>
		public abstract void SetScroll(string paneName, bool enabled);
		#endregion

		/// <summary>
		/// The shell's UI-thread object; null when the shell set none, and then actions run on the
		/// calling thread.
		/// </summary>
		protected ISynchronizeInvoke SynchronizingObject
		{
			get { return synchronizingObject; }
		}

		/// <summary>
		/// Runs from the constructor, before the derived constructor's body.
		/// </summary>
		protected virtual void Initialize()
		{
			synchronizingObject = ServiceManager.SyncInvoke;
			outputActionHandler = new OutputActionDelegate(OnOutputAction);
			AddPane(GeneralPane, ShellSR.OutputControlPaneGeneral, -1, 0, true, true);
		}

		protected virtual OutputPane CreateOutputPane(string name, string caption, int iconIndex, int position, bool showTime, bool canContainErrors)
		{
			return new OutputPane(name, caption, iconIndex, position, showTime, canContainErrors);
		}

		/// <summary>
		/// Creates the pane unless one with the name exists, and returns the pane of that name.
		/// </summary>
		protected OutputPane AddPane(string name, string caption, int iconIndex, int position, bool showTime, bool canContainErrors)
		{
			OutputPane pane = GetPane(name);
			if (pane != null)
				return pane;
			pane = CreateOutputPane(name, caption, iconIndex, position, showTime, canContainErrors);
			panes.Add(name, pane);
			// After the panes of the same or a lower position, so equal positions keep their order.
			int index = 0;
			while (index < sortedPanes.Count && sortedPanes[index].Position <= position)
				index++;
			sortedPanes.Insert(index, pane);
			return pane;
		}

		/// <summary>
		/// The pane with the name, or null.
		/// </summary>
		protected OutputPane GetPane(string name)
		{
			OutputPane pane;
			if (name != null && panes.TryGetValue(name, out pane))
				return pane;
			return null;
		}

		protected virtual void OnInvalidPane(string paneName)
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "There is no output pane '{0}'.", paneName), "paneName");
		}

		/// <summary>
		/// Runs an action on the UI thread; the derived service handles the actions it queues.
		/// </summary>
		protected virtual void OnOutputAction(OutputAction action, string paneName, object[] args)
		{
			throw new ArgumentOutOfRangeException("action");
		}

		#region User settings
		private static string SettingsKey
		{
			get
			{
				IShell shell = ServiceManager.Shell;
				return shell == null ? null : shell.RegistryRoot + OutputKey;
			}
		}

		/// <summary>
		/// Shows the pane shown at the last exit, else the first pane when none is shown.
		/// </summary>
		protected virtual void LoadUserSettings()
		{
			string paneName = null;
			string keyName = SettingsKey;
			if (keyName != null)
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, false))
				{
					if (key != null)
						paneName = key.GetValue(ActivePaneValue) as string;
				}
			}
			if (GetPane(paneName) == null)
			{
				if (!string.IsNullOrEmpty(ActivePane) || sortedPanes.Count == 0)
					return;
				paneName = sortedPanes[0].Name;
			}
			ActivePane = paneName;
		}

		protected virtual void SaveUserSettings()
		{
			string keyName = SettingsKey;
			if (keyName == null || string.IsNullOrEmpty(ActivePane))
				return;
			try
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
					key.SetValue(ActivePaneValue, ActivePane);
			}
			catch (Exception e)
			{
				Tracer.WriteException(e);
			}
		}
		#endregion

		#region ICacheable
		/// <summary>
		/// Writes the pane list: count, then name, caption, icon, position, time and error flags
		/// of each pane in display order.
		/// </summary>
		public virtual void SaveToCache(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(sortedPanes.Count);
			foreach (OutputPane pane in sortedPanes)
			{
				writer.Write(pane.Name);
				writer.Write(pane.Caption ?? string.Empty);
				writer.Write(pane.IconIndex);
				writer.Write(pane.Position);
				writer.Write(pane.ShowTime);
				writer.Write(pane.CanContainErrors);
			}
			writer.Flush();
		}

		/// <summary>
		/// Adds the cached panes that do not exist yet.
		/// </summary>
		public virtual void LoadFromCache(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string name = reader.ReadString();
				string caption = reader.ReadString();
				int iconIndex = reader.ReadInt32();
				int position = reader.ReadInt32();
				bool showTime = reader.ReadBoolean();
				bool canContainErrors = reader.ReadBoolean();
				AddPane(name, caption, iconIndex, position, showTime, canContainErrors);
			}
		}

		/// <summary>
		/// Drops the panes read from a broken cache; the General pane stays.
		/// </summary>
		public virtual void DiscardLoadedData()
		{
			for (int i = sortedPanes.Count - 1; i >= 0; i--)
			{
				OutputPane pane = sortedPanes[i];
				if (pane.Name != GeneralPane && pane.Name != ActivePane)
				{
					sortedPanes.RemoveAt(i);
					panes.Remove(pane.Name);
				}
			}
		}
		#endregion

		public virtual void Unload()
		{
		}
	}
	#endregion
}
