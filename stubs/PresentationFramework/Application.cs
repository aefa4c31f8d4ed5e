// Stands in for WPF's PresentationFramework, which Mono lacks: the Visual Studio shell packages
// (Microsoft.VisualStudio.Shell.15.0/Framework) ask it for the running WPF application to find
// their UI thread, and carry its theme attribute.
namespace System.Windows
{
	/// <summary>
	/// A WPF application; none runs in a WinForms host, so Current is null.
	/// </summary>
	public class Application
	{
		public static Application Current
		{
			get { return null; }
		}
	}

	public enum ResourceDictionaryLocation
	{
		None,
		SourceAssembly,
		ExternalAssembly
	}

	/// <summary>
	/// Where an assembly keeps its theme resources.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ThemeInfoAttribute : Attribute
	{
		public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
		{
			ThemeDictionaryLocation = themeDictionaryLocation;
			GenericDictionaryLocation = genericDictionaryLocation;
		}

		public ResourceDictionaryLocation ThemeDictionaryLocation { get; private set; }
		public ResourceDictionaryLocation GenericDictionaryLocation { get; private set; }
	}
}
