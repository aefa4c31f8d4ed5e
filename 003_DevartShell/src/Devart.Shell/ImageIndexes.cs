namespace Devart.Shell
{
	/// <summary>
	/// Ids in the image repository of the shell's images beyond the command icons
	/// (ShellIconIndexes): they follow Close_all in the shell's strip.
	/// </summary>
	internal static class ImageIndexes
	{
		public const int Folder = (int)ShellIconIndexes.Close_all + 1;
		public const int Up = Folder + 1;
		public const int Down = Up + 1;
		public const int Left = Down + 1;
		public const int Right = Left + 1;
	}
}
