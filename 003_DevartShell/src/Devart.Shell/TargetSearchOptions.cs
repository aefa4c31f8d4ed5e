namespace Devart.Shell
{
	/// <summary>
	/// The operations the find and replace window asks a search target for, as the
	/// <see cref="FindReplaceOperations"/> bits that grant them (test with (ops &amp; X) == X).
	/// </summary>
	public static class TargetSearchOptions
	{
		public const FindReplaceOperations CanFind = FindReplaceOperations.Find;
		/// <summary>
		/// Find All needs no more than Find: every target lists its hits through FindAll.
		/// </summary>
		public const FindReplaceOperations CanFindAll = FindReplaceOperations.Find;
		public const FindReplaceOperations CanReplace = FindReplaceOperations.Replace;
		public const FindReplaceOperations CanMarkAll = FindReplaceOperations.MarkAll;
		/// <summary>
		/// Regular expressions and wildcards reach a target as the Regex its Find takes, so every
		/// target that finds supports them.
		/// </summary>
		public const FindReplaceOperations SupportsRegex = FindReplaceOperations.Find;
		public const FindReplaceOperations SupportsWildcards = FindReplaceOperations.Find;
	}
}
