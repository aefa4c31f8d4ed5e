using System;
using System.Drawing;
using System.Reflection;

namespace Devart.Shell.Studio
{
	#region SplashSettings
	/// <summary>
	/// The splash image (a manifest resource) and where the texts are drawn on it.
	/// </summary>
	public class SplashSettings
	{
		public Assembly ImageResourceAssembly;
		public string ImageResourceName;
		public string FormText;
		public PointF VersionTextPosition;
		public PointF LocalizationTextPosition;
		public PointF BuildTypeTextPosition;
		public PointF MiscTextPosition;
		public PointF CloseOnInputEventTextPosition;
	}
	#endregion

	#region StudioInitParameters
	public class StudioInitParameters : ShellInitParameters
	{
		private GUIMode guiMode = GUIMode.Windows;
		private bool useCommandLine = true;
		private bool autoUseConsole;
		private bool openFilesInNewInstance;
		private string mainFormCaption;
		private Assembly defaultLayoutResourceAssembly;
		private string defaultLayoutResourceName;
		private SplashSettings splashSettings = new SplashSettings();

		public GUIMode GUIMode { get { return guiMode; } set { guiMode = value; } }
		/// <summary>
		/// When false the process command line is not parsed.
		/// </summary>
		public bool UseCommandLine { get { return useCommandLine; } set { useCommandLine = value; } }
		/// <summary>
		/// True when the shell attaches or allocates the console itself.
		/// </summary>
		public bool AutoUseConsole { get { return autoUseConsole; } set { autoUseConsole = value; } }
		public bool OpenFilesInNewInstance { get { return openFilesInNewInstance; } set { openFilesInNewInstance = value; } }
		public string MainFormCaption { get { return mainFormCaption; } set { mainFormCaption = value; } }
		public Assembly DefaultLayoutResourceAssembly { get { return defaultLayoutResourceAssembly; } set { defaultLayoutResourceAssembly = value; } }
		public string DefaultLayoutResourceName { get { return defaultLayoutResourceName; } set { defaultLayoutResourceName = value; } }
		public SplashSettings SplashSettings { get { return splashSettings; } set { splashSettings = value; } }
	}
	#endregion
}
