using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Devart.Shell.Data;

namespace Devart.Shell
{
	/// <summary>
	/// Keeps the registered UI contexts and which of them are active. Changes made while
	/// suspended are applied together when the suspense ends. The contexts and the bars they
	/// show, registered by the modules' SetupUI, are kept in the UI cache.
	/// </summary>
	public class UIContextsService : IUIContextsService, IService, ICacheable
	{
		#region UIContext
		protected class UIContext : IUIContext
		{
			private string name;
			private Guid id;
			private List<IToolWindow> toolWindows = new List<IToolWindow>();
			private List<object> commandBars = new List<object>();

			public UIContext(string name, Guid id)
			{
				this.name = name;
				this.id = id;
			}

			public string Name { get { return name; } }
			public Guid Id { get { return id; } }
			public IList<IToolWindow> ToolWindows { get { return toolWindows; } }
			public IList<object> CommandBars { get { return commandBars; } }
		}

		private class UIContextCollection : IUIContextCollection
		{
			private List<IUIContext> items;

			public UIContextCollection(List<IUIContext> items)
			{
				this.items = items;
			}

			public int Count { get { return items.Count; } }
			public IUIContext this[int index] { get { return items[index]; } }

			public IEnumerator<IUIContext> GetEnumerator()
			{
				return items.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return items.GetEnumerator();
			}
		}
		#endregion

		private Dictionary<string, UIContext> contexts = new Dictionary<string, UIContext>(StringComparer.OrdinalIgnoreCase);
		private List<IUIContext> activeContexts = new List<IUIContext>();
		private int suspendCount;
		private bool changedWhileSuspended;

		/// <summary>
		/// A snapshot of the active contexts in activation order.
		/// </summary>
		public IUIContextCollection ActiveContexts
		{
			get { return new UIContextCollection(new List<IUIContext>(activeContexts)); }
		}

		public void RegisterUIContext(string name, Guid id)
		{
			if (!contexts.ContainsKey(name))
				contexts.Add(name, new UIContext(name, id));
		}

		public IUIContext FindUIContext(string name)
		{
			UIContext context;
			contexts.TryGetValue(name ?? string.Empty, out context);
			return context;
		}

		/// <summary>
		/// Unknown names are ignored, as is a null name (a view without a context).
		/// </summary>
		public void SetUIContextActive(string name, bool active)
		{
			IUIContext context = FindUIContext(name);
			if (context == null || activeContexts.Contains(context) == active)
				return;
			if (active)
				activeContexts.Add(context);
			else
				activeContexts.Remove(context);
			OnChanged();
		}

		public void SetUIContextChangesSuspense(bool suspend)
		{
			if (suspend)
				suspendCount++;
			else if (suspendCount > 0 && --suspendCount == 0 && changedWhileSuspended)
			{
				changedWhileSuspended = false;
				OnActiveContextsChanged();
			}
		}

		public void SetCommandBarAutoVisibility(string contextName, string commandBarName)
		{
			IUIContext context = FindUIContext(contextName);
			if (context == null)
				throw new ArgumentException("Unknown UI context \"" + contextName + "\".", "contextName");
			if (!context.CommandBars.Contains(commandBarName))
				context.CommandBars.Add(commandBarName);
		}

		private void OnChanged()
		{
			if (suspendCount > 0)
				changedWhileSuspended = true;
			else
				OnActiveContextsChanged();
		}

		/// <summary>
		/// Shows and hides what the contexts own; the Studio shell's service does this for its
		/// windows and bars.
		/// </summary>
		protected virtual void OnActiveContextsChanged()
		{
			if (ActiveContextsChanged != null)
				ActiveContextsChanged(this, EventArgs.Empty);
		}

		public event EventHandler ActiveContextsChanged;

		public virtual void Unload()
		{
			contexts.Clear();
			activeContexts.Clear();
		}

		#region ICacheable
		public void SaveToCache(Stream stream)
		{
			StreamHelper.WriteInt(stream, contexts.Count);
			foreach (UIContext context in contexts.Values)
			{
				StreamHelper.WriteString(stream, context.Name);
				StreamHelper.WriteString(stream, context.Id.ToString());
				StreamHelper.WriteInt(stream, context.CommandBars.Count);
				foreach (object bar in context.CommandBars)
					StreamHelper.WriteString(stream, bar is ICommandBar ? ((ICommandBar)bar).Name : (string)bar);
			}
		}

		public void LoadFromCache(Stream stream)
		{
			int count = StreamHelper.ReadInt(stream);
			for (int i = 0; i < count; i++)
			{
				string name = StreamHelper.ReadString(stream);
				RegisterUIContext(name, new Guid(StreamHelper.ReadString(stream)));
				int bars = StreamHelper.ReadInt(stream);
				for (int j = 0; j < bars; j++)
					SetCommandBarAutoVisibility(name, StreamHelper.ReadString(stream));
			}
		}

		public void DiscardLoadedData()
		{
			Unload();
		}
		#endregion
	}
}
