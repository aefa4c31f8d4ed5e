using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Shell.Controls
{
	/// <summary>
	/// An image list of the shell's images with overlays: each icon and overlay pair (image ids
	/// of ServiceManager.Images; overlay 0 for none) gets one entry, made on first use.
	/// </summary>
	public class ImagesCache
	{
		private readonly ImageList images = new ImageList();
		private readonly Dictionary<long, int> indexes = new Dictionary<long, int>();

		public ImagesCache()
		{
			images.ColorDepth = ColorDepth.Depth32Bit;
			images.ImageSize = new Size(16, 16);
		}

		public ImageList Images
		{
			get { return images; }
		}

		/// <summary>
		/// The index of the icon drawn with the overlay over it, or -1 when there is no icon.
		/// </summary>
		public int GetImageIndex(int iconIndex, int overlayIndex)
		{
			if (iconIndex < 0)
				return -1;
			long key = ((long)iconIndex << 32) | (uint)overlayIndex;
			int index;
			if (indexes.TryGetValue(key, out index))
				return index;
			IImageRepository repository = ServiceManager.Images;
			Image icon = repository != null ? repository.GetImage(iconIndex) : null;
			if (icon == null)
				return -1;
			Bitmap bitmap = new Bitmap(images.ImageSize.Width, images.ImageSize.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.DrawImage(icon, new Rectangle(Point.Empty, bitmap.Size));
				Image overlay = overlayIndex > 0 ? repository.GetImage(overlayIndex) : null;
				if (overlay != null)
					g.DrawImage(overlay, new Rectangle(Point.Empty, bitmap.Size));
			}
			images.Images.Add(bitmap);
			index = images.Images.Count - 1;
			indexes.Add(key, index);
			return index;
		}
	}
}
