// Stand-in for Wintellect.PowerCollections.Pair (outside library not available): a pair of two values.
namespace Wintellect.PowerCollections
{
	public struct Pair<TFirst, TSecond>
	{
		public TFirst First;
		public TSecond Second;

		public Pair(TFirst first, TSecond second)
		{
			First = first;
			Second = second;
		}
	}
}
