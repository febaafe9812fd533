// Stand-in for Android.Media.ExifInterface, Orientation and ThumbnailUtils of Mono.Android: a
// picture's EXIF orientation is read through SkiaSharp; no video decoder is here, so a video's
// thumbnail is a blank frame of the size asked.
using System.IO;
using Android.Graphics;
using Android.Provider;
using SkiaSharp;

namespace Android.Media
{
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";

		private readonly string m_filename;

		public ExifInterface(string filename)
		{
			m_filename = filename;
		}

		// Only the orientation tag is read; the default when the file has none
		public int GetAttributeInt(string tag, int defaultValue)
		{
			using (SKCodec codec = tag == TagOrientation && File.Exists(m_filename) ? SKCodec.Create(m_filename) : null)
			{
				return codec == null ? defaultValue : (int)codec.EncodedOrigin;
			}
		}
	}

	// The EXIF orientation values
	public enum Orientation
	{
		Rotate180 = 3,
		Rotate90 = 6,
		Rotate270 = 8
	}

	public static class ThumbnailUtils
	{
		// A blank 96 by 96 frame for a video file that exists, else null
		public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind)
		{
			if (!File.Exists(filePath))
			{
				return null;
			}
			var pixels = new SKBitmap(96, 96);
			pixels.Erase(SKColors.Black);
			return new Bitmap(pixels);
		}
	}
}
