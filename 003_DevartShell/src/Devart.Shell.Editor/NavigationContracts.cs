using System.Runtime.InteropServices;
namespace Devart.Shell.Editor
{
	/// <summary>
	/// The shell's navigation service, registered by ShellBase under this interface's GUID.
	/// </summary>
	[Guid("37E496DC-23A4-5A9B-ACAE-F8F52D0A719A")]
	public interface INavigationService
	{
	}

	/// <summary>
	/// The shell's service for asynchronous operations, registered by ShellBase under this
	/// interface's GUID.
	/// </summary>
	[Guid("5B113BF7-9B59-5BE5-A564-CA3735DCABD0")]
	public interface IAsyncOperationService
	{
	}
}
