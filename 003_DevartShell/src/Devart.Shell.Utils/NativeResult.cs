namespace Devart.Shell.Utils
{
	/// <summary>
	/// HRESULT values returned by the OLE-style interfaces.
	/// </summary>
	public static class NativeResult
	{
		public const int SOk = 0;
		public const int SFalse = 1;
		public const int ENotImpl = unchecked((int)0x80004001);
		public const int EFail = unchecked((int)0x80004005);
		public const int EInvalidArg = unchecked((int)0x80070057);
	}
}
