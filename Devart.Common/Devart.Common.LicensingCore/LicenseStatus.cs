namespace Devart.Common.LicensingCore
{
	/// <summary>
	/// Values of ILaysenseInfo.LaysenseStatus as the licensing code names them.
	/// </summary>
	public static class LicenseStatus
	{
		public const int Valid = Devart.Shell.LaysenseStatus.Valid;
		public const int Invalid = Devart.Shell.LaysenseStatus.Invalid;
	}
}
