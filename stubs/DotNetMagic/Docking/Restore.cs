// Stand-in for the Crownwood.DotNetMagic.Docking Restore classes (outside library not available): where a content sat (side, zone, window, tab, auto-hide strip, floating form), kept as plain values and written to and read from XML attributes.
using System;
using System.Globalization;
using System.Xml;

namespace Crownwood.DotNetMagic.Docking
{
	public class Restore
	{
		private Restore child;

		public Restore Child
		{
			get { return child; }
			set { child = value; }
		}

		public virtual void SaveInternalToXml(XmlTextWriter xmlOut)
		{
		}

		/// <summary>
		/// Reads the attributes of the element the reader sits on; the reader is not moved.
		/// </summary>
		public virtual void LoadInternalFromXml(XmlTextReader xmlIn, int formatVersion)
		{
		}

		internal static string NewKey()
		{
			return Guid.NewGuid().ToString("N");
		}

		internal static int ReadInt(XmlTextReader xmlIn, string name)
		{
			int value;
			string text = xmlIn.GetAttribute(name);
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		internal static string ReadKey(XmlTextReader xmlIn, string name)
		{
			string text = xmlIn.GetAttribute(name);
			return string.IsNullOrEmpty(text) ? null : text;
		}

		internal static void WriteInt(XmlTextWriter xmlOut, string name, int value)
		{
			xmlOut.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// A restore that belongs to one content.
	/// </summary>
	public class RestoreContent : Restore
	{
	}

	/// <summary>
	/// The side (or Floating) the content takes.
	/// </summary>
	public class RestoreContentState : RestoreContent
	{
		private State state = State.DockLeft;

		public RestoreContentState()
		{
		}

		internal RestoreContentState(State state)
		{
			this.state = state;
		}

		internal State State
		{
			get { return state; }
			set { state = value; }
		}

		public override void SaveInternalToXml(XmlTextWriter xmlOut)
		{
			base.SaveInternalToXml(xmlOut);
			xmlOut.WriteAttributeString("State", state.ToString());
		}

		public override void LoadInternalFromXml(XmlTextReader xmlIn, int formatVersion)
		{
			base.LoadInternalFromXml(xmlIn, formatVersion);
			string text = xmlIn.GetAttribute("State");
			if (!string.IsNullOrEmpty(text) && Enum.IsDefined(typeof(State), text))
				state = (State)Enum.Parse(typeof(State), text);
		}
	}

	/// <summary>
	/// The side a content last docked to, with the contents it shared that place with.
	/// </summary>
	public class RestoreContentDockingAffinity : RestoreContentState
	{
		public RestoreContentDockingAffinity()
		{
		}
	}

	/// <summary>
	/// The docked zone a content sits in: its side, key and order (0 innermost). The child
	/// RestoreWindowContent names the window inside the zone.
	/// </summary>
	public class RestoreZoneAffinity : RestoreContentState
	{
		private string zoneKey;
		private int zoneOrder;

		public RestoreZoneAffinity()
		{
		}

		internal RestoreZoneAffinity(State state) : base(state)
		{
		}

		internal string ZoneKey
		{
			get { return zoneKey; }
			set { zoneKey = value; }
		}

		internal int ZoneOrder
		{
			get { return zoneOrder; }
			set { zoneOrder = value; }
		}

		public override void SaveInternalToXml(XmlTextWriter xmlOut)
		{
			base.SaveInternalToXml(xmlOut);
			xmlOut.WriteAttributeString("Zone", zoneKey ?? string.Empty);
			WriteInt(xmlOut, "ZoneOrder", zoneOrder);
		}

		public override void LoadInternalFromXml(XmlTextReader xmlIn, int formatVersion)
		{
			base.LoadInternalFromXml(xmlIn, formatVersion);
			zoneKey = ReadKey(xmlIn, "Zone");
			zoneOrder = ReadInt(xmlIn, "ZoneOrder");
		}
	}

	/// <summary>
	/// The floating form a content sits in, by key. The child RestoreWindowContent names the
	/// window inside the form.
	/// </summary>
	public class RestoreContentFloatingAffinity : RestoreContentState
	{
		private string formKey;

		public RestoreContentFloatingAffinity() : base(State.Floating)
		{
		}

		internal string FormKey
		{
			get { return formKey; }
			set { formKey = value; }
		}

		public override void SaveInternalToXml(XmlTextWriter xmlOut)
		{
			base.SaveInternalToXml(xmlOut);
			xmlOut.WriteAttributeString("Form", formKey ?? string.Empty);
		}

		public override void LoadInternalFromXml(XmlTextReader xmlIn, int formatVersion)
		{
			base.LoadInternalFromXml(xmlIn, formatVersion);
			formKey = ReadKey(xmlIn, "Form");
		}
	}

	/// <summary>
	/// The window (tab set) a content sits in: its key, its order in the zone and the content's
	/// tab index in it.
	/// </summary>
	public class RestoreWindowContent : RestoreContent
	{
		private string windowKey;
		private int windowOrder;
		private int tabIndex;

		internal string WindowKey
		{
			get { return windowKey; }
			set { windowKey = value; }
		}

		internal int WindowOrder
		{
			get { return windowOrder; }
			set { windowOrder = value; }
		}

		internal int TabIndex
		{
			get { return tabIndex; }
			set { tabIndex = value; }
		}

		public override void SaveInternalToXml(XmlTextWriter xmlOut)
		{
			base.SaveInternalToXml(xmlOut);
			xmlOut.WriteAttributeString("Window", windowKey ?? string.Empty);
			WriteInt(xmlOut, "WindowOrder", windowOrder);
			WriteInt(xmlOut, "TabIndex", tabIndex);
		}

		public override void LoadInternalFromXml(XmlTextReader xmlIn, int formatVersion)
		{
			base.LoadInternalFromXml(xmlIn, formatVersion);
			windowKey = ReadKey(xmlIn, "Window");
			windowOrder = ReadInt(xmlIn, "WindowOrder");
			tabIndex = ReadInt(xmlIn, "TabIndex");
		}
	}

	/// <summary>
	/// The side whose auto-hide strip holds the content.
	/// </summary>
	public class RestoreAutoHideState : RestoreContentState
	{
		public RestoreAutoHideState()
		{
		}

		internal RestoreAutoHideState(State state) : base(state)
		{
		}
	}

	/// <summary>
	/// The tab stub (group of tabs) of the auto-hide strip that holds the content, and its index.
	/// </summary>
	public class RestoreAutoHideAffinity : RestoreAutoHideState
	{
		private string stubKey;
		private int tabIndex;

		public RestoreAutoHideAffinity()
		{
		}

		internal RestoreAutoHideAffinity(State state) : base(state)
		{
		}

		internal string StubKey
		{
			get { return stubKey; }
			set { stubKey = value; }
		}

		internal int TabIndex
		{
			get { return tabIndex; }
			set { tabIndex = value; }
		}

		public override void SaveInternalToXml(XmlTextWriter xmlOut)
		{
			base.SaveInternalToXml(xmlOut);
			xmlOut.WriteAttributeString("Stub", stubKey ?? string.Empty);
			WriteInt(xmlOut, "TabIndex", tabIndex);
		}

		public override void LoadInternalFromXml(XmlTextReader xmlIn, int formatVersion)
		{
			base.LoadInternalFromXml(xmlIn, formatVersion);
			stubKey = ReadKey(xmlIn, "Stub");
			tabIndex = ReadInt(xmlIn, "TabIndex");
		}
	}
}
