// Stand-in for Crownwood.DotNetMagic.Common.ConversionHelper (outside library not available): sizes and points written to and read from layout strings ("W,H", "X,Y").
using System;
using System.Drawing;
using System.Globalization;

namespace Crownwood.DotNetMagic.Common
{
	public static class ConversionHelper
	{
		public static string SizeToString(Size size)
		{
			return PairToString(size.Width, size.Height);
		}

		public static Size StringToSize(string text)
		{
			int[] pair = StringToPair(text);
			return new Size(pair[0], pair[1]);
		}

		public static string PointToString(Point point)
		{
			return PairToString(point.X, point.Y);
		}

		public static Point StringToPoint(string text)
		{
			int[] pair = StringToPair(text);
			return new Point(pair[0], pair[1]);
		}

		private static string PairToString(int first, int second)
		{
			return first.ToString(CultureInfo.InvariantCulture) + "," + second.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Missing or unreadable parts read as 0, so an absent attribute gives an empty size or point.
		/// </summary>
		private static int[] StringToPair(string text)
		{
			int[] pair = new int[2];
			if (string.IsNullOrEmpty(text))
				return pair;
			string[] parts = text.Split(',');
			for (int i = 0; i < parts.Length && i < 2; i++)
				int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out pair[i]);
			return pair;
		}
	}
}
