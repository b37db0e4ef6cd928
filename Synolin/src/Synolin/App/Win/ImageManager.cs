/*
 * Loads bitmaps from embedded assembly resources or disk files and keeps up to three per key, for
 * a control's normal, hover and pushed looks, in hashtables that Get reads back by name and
 * BtnState. The single instance is made on first access to Singleton, and its constructor loads
 * the window buttons, the logo bitmap and the logo icon from this assembly. ImportButtons takes
 * the hover and pushed looks from optional _over and _push resources, while ImportButton derives
 * them from one image through BuildImage, tinted with colors from Colors. A later import under the
 * same key overwrites the earlier entries, and several maps may hold the same Bitmap object.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;

namespace Synolin.App.Win
{
	public class ImageManager
	{
		/// <summary>
		/// Stays null when the icon resource is not in the assembly.
		/// </summary>
		Icon logoIcon = null;
		public Icon LogoIcon { get { return logoIcon; } }
		public static ImageManager Singleton
		{
			// The first read runs the constructor and loads the default resources; later reads
			// return the same instance.
			get{ if(singleton==null) singleton = new ImageManager();return singleton; }
		}
		static ImageManager singleton = null;
		/// <summary>
		/// Keys are case-sensitive: ImportButtons, ImportButtonsFromPath and ImportButton store
		/// lowercased names, while ImportImage stores the name as given.
		/// </summary>
		Hashtable imageMap = new Hashtable();
		Hashtable imageLightMap = new Hashtable();
		/// <summary>
		/// Where no separate hover image exists, this holds the same object as imageMap or
		/// imagePressedMap.
		/// </summary>
		Hashtable imageOverMap  = new Hashtable();
		/// <summary>
		/// ImportImage adds nothing here, so Get with Pushed returns null for its keys.
		/// </summary>
		Hashtable imagePressedMap  = new Hashtable();
		private ImageManager()
		{
			string[] imagesPath = { "Logo.bmp" };
			string[] buttonImages = new string[] { "win_min.png", "win_fit.png", "win_close.png", "resize.png" };
			ImportButtons("Synolin.App.Win.Ico", buttonImages);

			for( int i = 0; i < imagesPath.Length; i++ )
			{
				string n = imagesPath[i];
				ImportImage(n);
			}
			Stream s;
			s = GetType().Assembly.GetManifestResourceStream("Synolin.App.Win.Ico.Logo.ico");
			if (s != null)
				logoIcon = new Icon(s);
		}
		/// <summary>
		/// The key is the file name without extension, so "Logo.bmp" is read from
		/// "Synolin.App.Win.Ico.Logo.bmp" and stored as "Logo", keeping its case.
		/// </summary>
		private void ImportImage(string fileName)
		{
			ImportImage(this, "Synolin.App.Win.Ico." + fileName, Path.GetFileNameWithoutExtension(fileName));
		}
		/// <summary>
		/// Resources come from the assembly defining the type of assemblyObj. The decoded image is
		/// copied into a new Bitmap inside the using block, so the stored bitmap does not depend on
		/// the stream. If loading throws, the error is logged, null is returned and nothing is
		/// stored.
		/// </summary>
		public Bitmap ImportImage(object assemblyObj, string path, string name)
		{
			try
			{
				Stream s = assemblyObj.GetType().Assembly.GetManifestResourceStream(path);
				Bitmap img;
				using (Image loaded = Bitmap.FromStream(s)) img = new Bitmap(loaded);
				imageMap[name] = img;
				// The hover entry is the same Bitmap as the normal one.
				imageOverMap[name] = img;
				s.Close();
				return img;
			}
			catch(Exception x)
			{
				log4net.ILog log = log4net.LogManager.GetLogger("ImageManager");
				log.Error(x.ToString());
				return null;
			}
		}
		public void ImportButtons(string path, string[] buttonImages)
		{
			ImportButtons(this, path, buttonImages);
		}
        /// <summary>
        /// Files are read as path joined to each name with a backslash, so path is a directory
        /// without a trailing separator. Each file supplies all three looks with one Bitmap under
        /// its lowercased name without extension; a failing file is printed to the console and the
        /// loop goes on.
        /// </summary>
        public void ImportButtonsFromPath(string path, string[] buttonImages)
        {
            for (int i = 0; i < buttonImages.Length; i++)
            {
                try
                {
                    string buttonName = path;
                    string filePath = path + "\\" + buttonImages[i];
                    Bitmap img = (Bitmap)Image.FromFile(filePath);
                    imageMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()] = img;


                    string pushFileName = Path.GetFileNameWithoutExtension(buttonImages[i]) + "_push" + Path.GetExtension(buttonImages[i]);
                    string overFileName = Path.GetFileNameWithoutExtension(buttonImages[i]) + "_over" + Path.GetExtension(buttonImages[i]);

                    imagePressedMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()] = img;
                    imageOverMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()] = imagePressedMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()];
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }
		/// <summary>
		/// A file that throws, such as when its base resource is missing, is printed to the console
		/// and skipped, keeping whatever this pass already stored for it.
		/// </summary>
		public void ImportButtons(object assemblyObj, string path, string[] buttonImages)
		{
			for( int i = 0; i < buttonImages.Length; i++ )
			{
				try
				{
				string buttonName = path;
				// The resource name is path + "." + file, such as
				// "Synolin.App.Win.Ico.win_min.png".
				Stream s = assemblyObj.GetType().Assembly.GetManifestResourceStream(path + "." +buttonImages[i]);
				Bitmap img = (Bitmap)Bitmap.FromStream(s); ;
				imageMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()] = img;

				// From "win_min.png" these give "win_min_push.png" and "win_min_over.png", read
				// under the same resource prefix as the base image.
				string pushFileName =Path.GetFileNameWithoutExtension(buttonImages[i]) + "_push" + Path.GetExtension(buttonImages[i]);
				string overFileName =Path.GetFileNameWithoutExtension(buttonImages[i]) + "_over" + Path.GetExtension(buttonImages[i]);

				s = assemblyObj.GetType().Assembly.GetManifestResourceStream(buttonName + "." + pushFileName);
				if (s != null)
				{
					using (Image loaded = Bitmap.FromStream(s)) img = new Bitmap(loaded);
					imagePressedMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()] = img;
				}
				else
				{
					// Without a _push resource, the pushed look reuses the base bitmap.
					imagePressedMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()] = img;
				}
				if (s != null)
				s.Close();

				s = assemblyObj.GetType().Assembly.GetManifestResourceStream(buttonName + "." + overFileName);
				if (s != null)
				{
					using (Image loaded = Bitmap.FromStream(s)) img = new Bitmap(loaded);
					imageOverMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()] = img;
				}
				else
				{
					// Without an _over resource, the hover look reuses the pushed entry: the _push
					// image if one was found, otherwise the base image.
					imageOverMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()] = imagePressedMap[Path.GetFileNameWithoutExtension(buttonImages[i]).ToLower()];
				}
				if (s != null)
				s.Close();
				}
				catch (Exception e)
				{
					Console.WriteLine(e.ToString());
				}
			}
		}
		/// <summary>
		/// Picks which pixels BuildImage recolors in 24-bit images by their blue byte against the
		/// threshold: Up takes values above it, Down values below it and UpDown either, so only
		/// pixels exactly at the threshold are kept.
		/// </summary>
		enum BuildImageCkeck
		{
			Down= 0,
			Up = 1,
			UpDown =2,
		}
		/// <summary>
		/// Copies the bitmap while recoloring it. 32-bit ARGB input ignores the threshold and
		/// color, and only shifts RGB by gradient where alpha is above zero. Any other format is
		/// read as 3 bytes per pixel. The ARGB shift is clamped to 0-255; elsewhere the byte casts
		/// wrap, so 230 + 50 gives 24.
		/// </summary>
		unsafe private Bitmap BuildImage(Bitmap src_btm, int soglia, BuildImageCkeck check, Color color, int gradient)
		{
			// The copy has the source's size and pixel format, so one byte layout applies to both.
			Bitmap img = new Bitmap(src_btm.Width, src_btm.Height, src_btm.PixelFormat);
			int byte_x = src_btm.Width;
			int byte_y = src_btm.Height;
			System.Drawing.Imaging.BitmapData s = src_btm.LockBits(new Rectangle(0, 0, byte_x, byte_y), System.Drawing.Imaging.ImageLockMode.ReadOnly, src_btm.PixelFormat);
			System.Drawing.Imaging.BitmapData d = img.LockBits(new Rectangle(0, 0, byte_x, byte_y), System.Drawing.Imaging.ImageLockMode.WriteOnly, img.PixelFormat);
			if (src_btm.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
			{
				for (int j = 0; j < byte_y; j++)
				{
					for (int i = 0; i < byte_x; i++)
					{
						// Each pixel sits in memory as blue, green, red, alpha, and each row
						// starts Stride bytes after the previous one.
						byte b = ((byte*)s.Scan0.ToPointer())[s.Stride * j + i * 4];
						byte g = ((byte*)s.Scan0.ToPointer())[s.Stride * j + i * 4 + 1];
						byte r = ((byte*)s.Scan0.ToPointer())[s.Stride * j + i * 4 + 2];
						byte a = ((byte*)s.Scan0.ToPointer())[s.Stride * j + i * 4 + 3];//alpha
						byte grey = (byte)(0.299 * r + 0.587 * g + 0.114 * b);
						// Fully transparent pixels are copied unchanged; with gradient 50, red 220
						// becomes 255 after clamping and blue 10 becomes 60.
						if (a > 0)
						{
							if (gradient == 0)
							{
							}
							else
							{
								r = (byte)Math.Max(0, Math.Min(255, r + gradient));
								g = (byte)Math.Max(0, Math.Min(255, g + gradient));
								b = (byte)Math.Max(0, Math.Min(255, b + gradient));
							}
						}
						((byte*)(d.Scan0.ToPointer()))[d.Stride * j + i * 4] = b;
						((byte*)(d.Scan0.ToPointer()))[d.Stride * j + i * 4 + 1] = g;
						((byte*)(d.Scan0.ToPointer()))[d.Stride * j + i * 4 + 2] = r;
						((byte*)(d.Scan0.ToPointer()))[d.Stride * j + i * 4 + 3] = a;
					}
				}
			}
			else
			{
				for (int j = 0; j < byte_y; j++)
				{
					for (int i = 0; i < byte_x; i++)
					{
						// 24-bit rows are padded to a multiple of 4 bytes, so a width of 5 takes
						// 15 bytes but Stride is 16; that is why rows are addressed through
						// Stride.
						byte b = ((byte*)s.Scan0.ToPointer())[s.Stride * j + i * 3];
						byte g = ((byte*)s.Scan0.ToPointer())[s.Stride * j + i * 3 + 1];
						byte r = ((byte*)s.Scan0.ToPointer())[s.Stride * j + i * 3 + 2];
						// Only the blue byte is tested. With threshold 255 and Up no byte can
						// pass, so the image is copied unchanged, which is how ImportButton builds
						// the normal look.
						if (((check == BuildImageCkeck.Up || check == BuildImageCkeck.UpDown) && b > soglia)
							|| ((check == BuildImageCkeck.Down || check == BuildImageCkeck.UpDown) && b < soglia))
						{
							if (gradient == 0)
							{
								// The color's B goes to the blue byte and its R to the red byte.
								b = color.B;
								g = color.G;
								r = color.R;
							}
							else
							{
								// Under Up only this adding branch can run, under Down only the
								// subtracting one; here color.R goes into the blue byte and
								// color.B into the red byte.
								if (b > soglia)
								{
									b = (byte)(color.R + gradient);
									g = (byte)(color.G + gradient);
									r = (byte)(color.B + gradient);
								}
								else
								{
									b = (byte)(color.R - gradient);
									g = (byte)(color.G - gradient);
									r = (byte)(color.B - gradient);
								}
							}
						}
						((byte*)(d.Scan0.ToPointer()))[d.Stride * j + i * 3] = b;
						((byte*)(d.Scan0.ToPointer()))[d.Stride * j + i * 3 + 1] = g;
						((byte*)(d.Scan0.ToPointer()))[d.Stride * j + i * 3 + 2] = r;
					}
				}
			}
			// Both bitmaps must be unlocked before either can be drawn or locked again.
			src_btm.UnlockBits(s);
			img.UnlockBits(d);
			return img;
		}
		public void ImportButton(string name, string path, int soglia)
		{
			ImportButton(this, name, path, soglia, true);
		}
		public void ImportButton(object assemblyObj, string name, string path, int soglia)
		{
			ImportButton(assemblyObj, name, path, soglia, true);
		}
		/// <summary>
		/// All three looks come from one resource and are stored under the lowercased name; a
		/// missing resource stores nothing and raises no error. upSide chooses whether pixels with
		/// blue above or below soglia are tinted.
		/// </summary>
		public void ImportButton(object assemblyObj, string name, string path, int soglia, bool upSide)
		{
			Stream s = assemblyObj.GetType().Assembly.GetManifestResourceStream(path);
			if (s != null)
			{
				// The decoded image and the working copy are disposed at the end, while the three
				// images built from them are new bitmaps that stay in the maps.
				using (Bitmap loaded = (Bitmap)Bitmap.FromStream(s))
				using (Bitmap src_btm = loaded.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb ? new Bitmap(loaded) : new Bitmap(loaded.Width, loaded.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
				{
					// Any other format is drawn into the 24-bit copy (Clone keeps the format under Mono).
					if (loaded.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
						using (Graphics g = Graphics.FromImage(src_btm)) g.DrawImage(loaded, 0, 0, loaded.Width, loaded.Height);
					// Threshold 255 with Up matches no pixel, and gradient 0 changes nothing, so
					// the normal look is a plain copy.
					imageMap[name.ToLower()] = BuildImage(src_btm, 255, BuildImageCkeck.Up, Color.White, 0);
					// For a 32-bit ARGB source, threshold and color are ignored and every
					// non-transparent channel rises by 50, clamped; for a 24-bit one, pixels past
					// soglia take StdForeOverColor plus 50.
					imageOverMap[name.ToLower()] = BuildImage(src_btm, soglia, upSide == true ? BuildImageCkeck.Up : BuildImageCkeck.Down, Colors.StdForeOverColor, 50);
					// Gradient 0 makes this a plain copy for 32-bit ARGB sources; for 24-bit ones,
					// pixels past soglia become StdForeSelectedColor.
					imagePressedMap[name.ToLower()] = BuildImage(src_btm, soglia, upSide == true ? BuildImageCkeck.Up : BuildImageCkeck.Down, Colors.StdForeSelectedColor, 0);

					Color oColor = src_btm.GetPixel(0, 0);
				}
			}
		}
		/// <summary>
		/// Looks up the exact key without lowercasing and returns null when it is absent, so it
		/// also finds mixed-case keys stored by ImportImage.
		/// </summary>
		public Image Get(string name)
		{
			return (Image)imageMap[name];
		}
		/// <summary>
		/// Lowercases the name first, so it finds only lowercased keys; any state other than
		/// MouseOver or Pushed gets the normal look.
		/// </summary>
		public Image Get( string name, BtnState state )
		{
			name = name.ToLower();
			if( state == BtnState.Normal ) return (Image)imageMap[name];
			else if( state == BtnState.MouseOver ) return (Image)imageOverMap[name];
			else if( state == BtnState.Pushed )    return (Image)imagePressedMap[name];
			else return (Image)imageMap[name];
		}
	}
}
