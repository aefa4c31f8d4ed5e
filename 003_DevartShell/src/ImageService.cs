/*
 * Lazily builds a shared repository of 16x16 images and fills it from registry subkeys under the
 * shell's "Resources\Images\" key. Each subkey named by a non-negative integer supplies an
 * assembly file, a resource name and a transparent color, and these are added as one image strip.
 * A failure at any step is traced, and that entry or the whole scan is skipped, so a bad entry
 * never stops the others.
 */
using System;
using Devart.Shell.Utils;
using Microsoft.Win32;

namespace Devart.Shell
{
	/// <summary>
	/// Image service.
	/// </summary>
	internal class ImageService
	{
		private static ImageRepository imageRepository = null;
		/// <summary>
		/// Gets the image repository.
		/// </summary>
		/// <value>The image repository.</value>
		public static IImageRepository ImageRepository
		{
			get
			{
				// The repository is created and scanned only on the first read; later reads return
				// the same instance.
				if (imageRepository == null)
					CreateImageRepository();
				return imageRepository;
			}
		}
		/// <summary>
		/// Creates the image repository.
		/// </summary>
		private static void CreateImageRepository()
		{
			imageRepository = new ImageRepository(new System.Drawing.Size(16, 16));

			DetectImages();
		}
		/// <summary>
		/// Detects the images.
		/// </summary>
		private static void DetectImages()
		{
			RegistryKey rkey = null;
			try
			{
				rkey = Registry.LocalMachine.OpenSubKey(
					ServiceManager.Shell.RegistryRoot + @"Resources\Images\", false);
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}

			// Without the images key, the repository stays empty but usable.
			if (rkey == null)
				return;

			string[] names = null;

			try
			{
				names = rkey.GetSubKeyNames();
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}

			try
			{
				if (names == null)
					return;
				foreach (string keyName in names)
				{
					RegistryKey key = null;
					try
					{
						key = rkey.OpenSubKey(keyName, false);
					}
					catch (Exception ex)
					{
						Tracer.WriteException(ex);
					}

					if (key == null)
						continue;
					try
					{
						int imageId = -1;
						try
						{
							// The subkey name is the strip id: "3" gives id 3, while "abc" or "-1"
							// is traced and skipped.
							imageId = int.Parse(keyName);
							if (imageId < 0)
								throw new System.ArgumentException("invalid strip id");

						}
						catch (Exception ex)
						{
							Tracer.WriteException(ex);
							continue;
						}
						try
						{
							string asmFile = key.GetValue("ResourceAssembly", "") as string;

							string imgKey = key.GetValue("ResourceName", "") as string;

							System.Drawing.Color transparentColor = System.Drawing.Color.Fuchsia;

							string ctext = key.GetValue("TransparentColor", "Fuchsia") as string;

							// Separators are tried in order: comma, dot, semicolon, then space.
							// "255, 0, 255" gives three trimmed parts and becomes RGB(255,0,255);
							// otherwise the whole text, such as the default "Fuchsia", goes to
							// ColorDataConverter.
							string[] cspecs = ctext.Split(new char[] { ',' });
							if (cspecs.Length != 3)
							{
								cspecs = ctext.Split(new char[] { '.' });
								if (cspecs.Length != 3)
								{
									cspecs = ctext.Split(new char[] { ';' });
									if (cspecs.Length != 3)
									{
										cspecs = ctext.Split(new char[] { ' ' });
									}
								}
							}
							if (cspecs.Length == 3)
							{
								transparentColor = System.Drawing.Color.FromArgb(
									int.Parse(cspecs[0].Trim()),
									int.Parse(cspecs[1].Trim()),
									int.Parse(cspecs[2].Trim()));
							}
							else
							{
								transparentColor = (System.Drawing.Color)new ColorDataConverter().ConvertFrom(ctext);
							}
							imageRepository.AddImageStrip(
								asmFile, imgKey, imageId, transparentColor);
						}
						catch (Exception ex)
						{
							Tracer.WriteException(ex);
							continue;
						}
					}
					finally
					{
						// This also runs when an invalid id hits continue inside the try.
						key.Close();
					}
				}
			}
			finally
			{
				rkey.Close();
			}
		}
	}
}
