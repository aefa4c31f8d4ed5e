/*
 * List view that draws a per-item image taken from ImageListViewItem rather than from image list
 * indices. The constructor's image lists hold no images; they set the 32- and 16-pixel cells that
 * the LargeIcon and SmallIcon layouts reserve. OnDrawItem scales the item's LargeImage or
 * SmallImage into that cell. Selected items are drawn through a colour matrix that blends each
 * pixel toward the system highlight colour.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace Devart.Shell
{
	/// <summary>
	/// Provides the ListView windows control with the preset images.
	/// </summary>
	public class ImageListView : System.Windows.Forms.ListView
    {
		/// <summary>
		/// Each RGB channel becomes 0.6 times the source plus 0.4 times the matching highlight
		/// channel, and alpha is unchanged.
		/// </summary>
		private ImageAttributes selectedImageDrawAttributes;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ImageListView()
        {
            this.DoubleBuffered = true;
            ImageList largeImageList = new ImageList();
			largeImageList.ColorDepth = ColorDepth.Depth32Bit;
			largeImageList.ImageSize = new Size(32, 32);
			largeImageList.TransparentColor = Color.Transparent;
            ImageList smallImageList = new ImageList();
			smallImageList.ColorDepth = ColorDepth.Depth32Bit;
            smallImageList.ImageSize = new Size(16, 16);
			smallImageList.TransparentColor = Color.Transparent;
			this.LargeImageList = largeImageList;
			this.SmallImageList = smallImageList;
			// OwnerDraw must be set for OnDrawItem to be called.
			this.OwnerDraw = true;
			float lighter = 0.6f;
			// 0.003921 is about 1/255 and turns the highlight byte into the 0..1 range. For a blue
			// channel of 215, the offset is 215 × 0.003921 × 0.4 ≈ 0.34, so a white pixel's blue
			// becomes 0.6 + 0.34 = 0.94.
			float weightedR = (float)(SystemColors.Highlight.R * 0.003921f * (1 - lighter));
			float weightedG = (float)(SystemColors.Highlight.G * 0.003921f * (1 - lighter));
			float weightedB = (float)(SystemColors.Highlight.B * 0.003921f * (1 - lighter));
			selectedImageDrawAttributes = new ImageAttributes();
			float[][] colorMatrixElements = {
											new float[] {lighter,  0,  0,  0, 0},
											new float[] {0,  lighter,  0,  0, 0},
											new float[] {0,  0,  lighter,  0, 0},
											new float[] {0,  0,  0,  1, 0},
											new float[] {weightedR, weightedG, weightedB, 0, 1}};

			ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);
			selectedImageDrawAttributes.SetColorMatrix(colorMatrix);
		}

        /// <summary>
        /// Overrides OnDrawItem.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // Default drawing is requested for every item, and plain ListViewItem entries get
            // nothing more.
            e.DrawDefault = true;
            base.OnDrawItem(e);
            ImageListViewItem item = e.Item as ImageListViewItem;
            if (item == null)
                return;

            Image image = null;


            int imageX = 0;
            int imageY = 0;
            int imageWidth = 0;
            int imageHeight = 0;
            int drawImageWidth = 0;
            int drawImageHeight = 0;

            // The small image sits at the left edge, centred vertically: a bounds height of 20
            // with a 16-pixel box gives an offset of 2. Both sides of the box come from the image
            // list width.
            if (View == View.SmallIcon)
            {
                drawImageWidth = this.SmallImageList.ImageSize.Width;
                drawImageHeight = this.SmallImageList.ImageSize.Width;

                image = item.SmallImage;
                if (image == null)
                    return;
                imageWidth = image.Width;
                imageHeight = image.Height;

                imageX = e.Bounds.X;
                imageY = e.Bounds.Y + (e.Bounds.Height - drawImageHeight) / 2;
            }
            else if (View == View.LargeIcon)
            {
                // The large image is centred horizontally, 2 pixels below the top: a bounds width
                // of 76 with a 32-pixel box gives an X offset of 22.
                drawImageWidth = this.LargeImageList.ImageSize.Width;
                drawImageHeight = this.LargeImageList.ImageSize.Width;
                image = item.LargeImage;
                if (image == null)
                    return;
                imageWidth = image.Width;
                imageHeight = image.Height;
                imageX = e.Bounds.X + (e.Bounds.Width - drawImageWidth) / 2;
                imageY = e.Bounds.Y + 2;
            }
            
            // The other views leave image null and draw no extra image.
            if (image == null)
                return;

            // The whole source image is scaled into the box; selected items go through the colour
            // matrix so they look tinted.
            if(SelectedItems.Contains(e.Item))
                e.Graphics.DrawImage(image, new Rectangle(imageX, imageY, drawImageWidth, drawImageHeight), 0, 0, imageWidth, imageHeight, GraphicsUnit.Pixel, selectedImageDrawAttributes);
            else
                e.Graphics.DrawImage(image, new Rectangle(imageX, imageY, drawImageWidth, drawImageHeight), 0, 0, imageWidth, imageHeight, GraphicsUnit.Pixel);
        }
    }

    /// <summary>
    /// Provides the ListView control with next properties: SmallImage, LargeImage.
    /// </summary>
	public class ImageListViewItem : ListViewItem
	{
		/// <summary>
		/// OnDrawItem draws these images in the SmallIcon and LargeIcon views; a null image leaves
		/// only the default drawing.
		/// </summary>
		private Image imageSmall;
		private Image imageLarge;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageListViewItem"/> class.
		/// </summary>
		public ImageListViewItem() : base() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageListViewItem"/> class with a specified <see cref="System.Windows.Forms.ListView"/> group and display text.
		/// </summary>
		/// <param name="displayText"></param>
		/// <param name="group"></param>
		public ImageListViewItem(String displayText, ListViewGroup group) :
			base(displayText, group) { }

		/// <summary>
		/// Gets or sets the small image.
		/// </summary>
		public Image SmallImage
		{
			get { return imageSmall; }
			set { imageSmall = value; }
		}

		/// <summary>
		/// Gets or sets the large image.
		/// </summary>
		public Image LargeImage
		{
			get { return imageLarge; }
			set { imageLarge = value; }
		}
	}
}
