// Stand-in for DevExpress.XtraBars.BarAndDockingController (outside library not available): keeps the paint style name,
// look and feel, bar appearance and bar properties that the shell sets; painting stays plain.
using System;
using System.ComponentModel;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
	public class BarManagerProperties
	{
		public bool AllowLinkLighting { get; set; }
		public bool ScaleIcons { get; set; }
		public AnimationType MenuAnimationType { get; set; }
	}

	public class BarManagerAppearances
	{
		private readonly AppearanceObject bar = new AppearanceObject();

		public AppearanceObject Bar
		{
			get { return bar; }
		}
	}

	[ToolboxItem(false)]
	public class BarAndDockingController : Component, ISupportInitialize
	{
		private readonly BarManagerProperties propertiesBar = new BarManagerProperties();
		private readonly BarManagerAppearances appearancesBar = new BarManagerAppearances();
		private readonly UserLookAndFeel lookAndFeel;
		private string paintStyleName = "Default";

		public BarAndDockingController()
		{
			lookAndFeel = new UserLookAndFeel(this);
		}

		public BarAndDockingController(IContainer container)
			: this()
		{
			if (container != null)
				container.Add(this);
		}

		public BarManagerProperties PropertiesBar
		{
			get { return propertiesBar; }
		}

		public BarManagerAppearances AppearancesBar
		{
			get { return appearancesBar; }
		}

		public UserLookAndFeel LookAndFeel
		{
			get { return lookAndFeel; }
		}

		public string PaintStyleName
		{
			get { return paintStyleName; }
			set { paintStyleName = value ?? "Default"; }
		}

		/// <summary>
		/// Empty in this stub, so nothing is held back between BeginInit and EndInit; in DevExpress
		/// this pair defers updates until EndInit.
		/// </summary>
		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				lookAndFeel.Dispose();
			base.Dispose(disposing);
		}
	}
}
