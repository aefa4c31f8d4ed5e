// Stand-in for Crownwood.DotNetMagic.Docking.Zone (outside library not available): a panel docked at one side (or filling a floating form) that stacks its windows with splitters between them.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Docking
{
	public class Zone : Panel
	{
		private readonly DockingManager manager;
		private readonly State state;
		private List<Window> windows = new List<Window>();
		private Dictionary<string, WindowContentTabbed> byKey = new Dictionary<string, WindowContentTabbed>();
		private readonly List<Splitter> splitters = new List<Splitter>();

		internal Splitter Splitter;
		internal int Order;
		internal int First;

		internal Zone(DockingManager manager, State state)
		{
			this.manager = manager;
			this.state = state;
			switch (state)
			{
				case State.DockLeft:
					Dock = DockStyle.Left;
					break;
				case State.DockRight:
					Dock = DockStyle.Right;
					break;
				case State.DockTop:
					Dock = DockStyle.Top;
					break;
				case State.DockBottom:
					Dock = DockStyle.Bottom;
					break;
				default:
					Dock = DockStyle.Fill;
					break;
			}
		}

		internal State State
		{
			get { return state; }
		}

		/// <summary>
		/// The windows from the top (or left) down.
		/// </summary>
		public List<Window> Windows
		{
			get { return windows; }
		}

		/// <summary>
		/// Shows one window per entry (key and contents), reusing the windows kept under those keys.
		/// </summary>
		internal void SetWindows(List<KeyValuePair<string, List<Content>>> specs)
		{
			List<Window> next = new List<Window>();
			Dictionary<string, WindowContentTabbed> nextByKey = new Dictionary<string, WindowContentTabbed>();
			foreach (KeyValuePair<string, List<Content>> spec in specs)
			{
				WindowContentTabbed window;
				if (!byKey.TryGetValue(spec.Key, out window))
				{
					window = new WindowContentTabbed(manager, state);
					window.Key = spec.Key;
				}
				nextByKey[spec.Key] = window;
				next.Add(window);
			}
			foreach (KeyValuePair<string, WindowContentTabbed> old in byKey)
				if (!nextByKey.ContainsKey(old.Key))
				{
					old.Value.SetContents(new List<Content>());
					Controls.Remove(old.Value);
					old.Value.Dispose();
				}
			bool same = next.Count == windows.Count;
			for (int i = 0; same && i < next.Count; i++)
				same = next[i] == windows[i];
			windows = next;
			byKey = nextByKey;
			if (!same)
				Stack();
			for (int i = 0; i < specs.Count; i++)
				((WindowContentTabbed)windows[i]).SetContents(specs[i].Value);
		}

		private void Stack()
		{
			SuspendLayout();
			foreach (Splitter splitter in splitters)
			{
				Controls.Remove(splitter);
				splitter.Dispose();
			}
			splitters.Clear();
			Controls.Clear();
			int count = windows.Count;
			if (count > 0)
			{
				bool across = state == State.DockTop || state == State.DockBottom;
				int share = Math.Max(40, (across ? Width : Height) / count);
				windows[count - 1].Dock = DockStyle.Fill;
				Controls.Add(windows[count - 1]);
				for (int i = count - 2; i >= 0; i--)
				{
					Splitter splitter = new Splitter();
					splitter.Dock = across ? DockStyle.Left : DockStyle.Top;
					splitter.MinSize = 30;
					splitters.Add(splitter);
					Controls.Add(splitter);
					Window window = windows[i];
					window.Dock = across ? DockStyle.Left : DockStyle.Top;
					if (across)
						window.Width = share;
					else
						window.Height = share;
					Controls.Add(window);
				}
			}
			ResumeLayout();
		}
	}
}
