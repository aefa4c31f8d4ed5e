namespace Devart.Shell.Utils
{
	/// <summary>
	/// Window messages the shell sends and handles.
	/// </summary>
	public static class Messages
	{
		public const int WM_CLOSE = 0x0010;
		public const int WM_COPYDATA = 0x004A;
		public const int WM_DROPFILES = 0x0233;
	}
}
