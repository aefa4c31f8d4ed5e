using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Devart.Shell.Controls;

namespace Devart.Shell
{
	#region WaitService
	/// <summary>
	/// Shows the wait cursor from the first Start to the matching last Stop.
	/// </summary>
	public class WaitService : IWaitService
	{
		private int count;
		private Cursor savedCursor;

		public bool IsWaiting
		{
			get { return count > 0; }
		}

		public void Start()
		{
			if (count++ == 0)
			{
				savedCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
			}
		}

		/// <summary>
		/// An unmatched Stop does nothing.
		/// </summary>
		public void Stop()
		{
			if (count == 0)
				return;
			if (--count == 0)
				Cursor.Current = savedCursor ?? Cursors.Default;
		}
	}
	#endregion

	#region ImageRepository
	/// <summary>
	/// The shell's images, loaded from strips: bitmaps of equally sized images side by side. A
	/// strip added with id N holds the images with ids N, N+1, ... so an image id is found in the
	/// strip with the greatest id not above it.
	/// </summary>
	public class ImageRepository : IImageRepository
	{
		private class Strip
		{
			public int Id;
			public int FirstIndex;
			public int Count;
		}

		private ImageList imageList = new ImageList();
		private List<Strip> strips = new List<Strip>();

		public ImageRepository(Size imageSize)
		{
			imageList.ImageSize = imageSize;
			imageList.ColorDepth = ColorDepth.Depth32Bit;
		}

		public ImageList ImageList
		{
			get { return imageList; }
		}

		/// <summary>
		/// Loads the strip from a manifest resource of the assembly (a file path, an assembly
		/// name, or empty for this assembly); transparentColor becomes transparent.
		/// </summary>
		public void AddImageStrip(string assemblyFile, string resourceName, int stripId, Color transparentColor)
		{
			Assembly assembly;
			if (string.IsNullOrEmpty(assemblyFile))
				assembly = typeof(ImageRepository).Assembly;
			else if (File.Exists(assemblyFile))
				assembly = Assembly.LoadFrom(assemblyFile);
			else
				assembly = Assembly.Load(assemblyFile);
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
					throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Resource \"{0}\" not found in \"{1}\".", resourceName, assembly.FullName));
				using (Bitmap bitmap = new Bitmap(stream))
					AddImageStrip(bitmap, stripId, transparentColor);
			}
		}

		/// <summary>
		/// Cuts the bitmap into images of ImageList.ImageSize, left to right.
		/// </summary>
		public void AddImageStrip(Image bitmap, int stripId, Color transparentColor)
		{
			Size size = imageList.ImageSize;
			int count = bitmap.Width / size.Width;
			Strip strip = new Strip();
			strip.Id = stripId;
			strip.FirstIndex = imageList.Images.Count;
			strip.Count = count;
			for (int i = 0; i < count; i++)
			{
				Bitmap image = new Bitmap(size.Width, size.Height);
				using (Graphics graphics = Graphics.FromImage(image))
					graphics.DrawImage(bitmap, new Rectangle(Point.Empty, size), new Rectangle(i * size.Width, 0, size.Width, size.Height), GraphicsUnit.Pixel);
				image.MakeTransparent(transparentColor);
				imageList.Images.Add(image);
			}
			strips.RemoveAll(delegate(Strip s) { return s.Id == stripId; });
			strips.Add(strip);
			strips.Sort(delegate(Strip a, Strip b) { return a.Id.CompareTo(b.Id); });
		}

		public int GetImageIndex(int imageId)
		{
			if (imageId < 0)
				return -1;
			for (int i = strips.Count - 1; i >= 0; i--)
			{
				Strip strip = strips[i];
				if (strip.Id <= imageId)
					return imageId - strip.Id < strip.Count ? strip.FirstIndex + imageId - strip.Id : -1;
			}
			return -1;
		}

		public Image GetImage(int imageId)
		{
			int index = GetImageIndex(imageId);
			return index >= 0 ? imageList.Images[index] : null;
		}
	}
	#endregion
}
