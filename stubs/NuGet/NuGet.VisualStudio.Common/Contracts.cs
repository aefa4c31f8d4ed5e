// Stands in for NuGet.VisualStudio.Common of Visual Studio's NuGet console: the host and console
// contracts that the package's NuGet executor calls by reflection.
namespace NuGet.VisualStudio
{
	/// <summary>
	/// Runs the console's commands.
	/// </summary>
	public interface IHost
	{
		void Initialize(IConsole console);
		void Execute(IConsole console, string command, object[] inputs);
	}

	/// <summary>
	/// Where the host writes.
	/// </summary>
	public interface IConsole
	{
		IConsoleDispatcher Dispatcher { get; }
		void WriteLine(string text);
		void Clear();
	}

	public interface IConsoleDispatcher
	{
		void Start();
	}
}
