// Stand-in for Android.Graphics.Bitmap, BitmapFactory and Matrix of Mono.Android, handing on to
// SkiaSharp as Android hands on to Skia: pictures are really decoded, scaled, rotated and encoded.
using System;
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		internal Bitmap(SKBitmap pixels)
		{
			Pixels = pixels;
		}

		internal SKBitmap Pixels { get; private set; }

		public int Width
		{
			get { return Pixels.Width; }
		}

		public int Height
		{
			get { return Pixels.Height; }
		}

		// A new bitmap of the same pixels; all bitmaps here are 8 bits a channel
		public Bitmap Copy(Config config, bool isMutable)
		{
			return new Bitmap(Pixels.Copy());
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (SKData data = Pixels.Encode(format.Format, quality))
			{
				if (data == null)
				{
					return false;
				}
				data.SaveTo(stream);
				return true;
			}
		}

		// A new bitmap of that size, all transparent black
		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			var pixels = new SKBitmap(width, height);
			pixels.Erase(SKColors.Transparent);
			return new Bitmap(pixels);
		}

		// The part x,y,width,height of source, transformed by m; the new bitmap holds the whole
		// transformed part, as on Android
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			SKMatrix matrix = m?.Value ?? SKMatrix.Identity;
			var part = new SKRect(0, 0, width, height);
			SKRect bounds = matrix.MapRect(part);
			var result = new SKBitmap(Math.Max(1, (int)Math.Round(bounds.Width)), Math.Max(1, (int)Math.Round(bounds.Height)));
			using (var canvas = new SKCanvas(result))
			using (SKImage image = SKImage.FromBitmap(source.Pixels))
			{
				canvas.Clear(SKColors.Transparent);
				canvas.Translate(-bounds.Left, -bounds.Top);
				canvas.Concat(in matrix);
				var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : SKSamplingOptions.Default;
				canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), part, sampling, null);
			}
			return new Bitmap(result);
		}

		protected override void Dispose(bool disposing)
		{
			Pixels?.Dispose();
			Pixels = null;
		}

		public sealed class Config
		{
			public static readonly Config Argb8888 = new Config();
			public static readonly Config Rgb565 = new Config();

			private Config()
			{
			}
		}

		public sealed class CompressFormat
		{
			public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

			public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);

			private CompressFormat(SKEncodedImageFormat format)
			{
				Format = format;
			}

			internal SKEncodedImageFormat Format { get; }
		}
	}

	public static class BitmapFactory
	{
		// Null when the file is missing or is no picture; with InJustDecodeBounds only the size is
		// read into the options, and null is returned
		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			using (SKCodec codec = File.Exists(pathName) ? SKCodec.Create(pathName) : null)
			{
				if (codec == null)
				{
					return null;
				}
				int sample = 1;
				while (opts != null && sample * 2 <= opts.InSampleSize)
				{
					sample *= 2;
				}
				int width = Math.Max(1, codec.Info.Width / sample);
				int height = Math.Max(1, codec.Info.Height / sample);
				if (opts != null)
				{
					opts.OutWidth = width;
					opts.OutHeight = height;
					if (opts.InJustDecodeBounds)
					{
						return null;
					}
				}
				SKBitmap pixels = SKBitmap.Decode(codec);
				if (pixels != null && sample > 1)
				{
					SKBitmap sampled = pixels.Resize(new SKSizeI(width, height), new SKSamplingOptions(SKFilterMode.Linear));
					pixels.Dispose();
					pixels = sampled;
				}
				return pixels == null ? null : new Bitmap(pixels);
			}
		}

		public static Bitmap DecodeFile(string pathName)
		{
			return DecodeFile(pathName, null);
		}

		// Drawables here are blank placeholders, so each decodes to a blank 48 by 48 picture;
		// throws Resources.NotFoundException for an id that names no drawable
		public static Bitmap DecodeResource(Resources res, int id)
		{
			Resources.FindFile("drawable", id);
			var pixels = new SKBitmap(48, 48);
			pixels.Erase(SKColors.Transparent);
			return new Bitmap(pixels);
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }

			// Decodes at 1/InSampleSize of the size, rounded down to a power of two
			public int InSampleSize { get; set; }

			public int OutWidth { get; set; }

			public int OutHeight { get; set; }
		}
	}

	// Android's Matrix is Skia's: a 3 by 3 affine transform, values in the same order
	public class Matrix : Java.Lang.Object
	{
		public const int MtransX = 2;
		public const int MtransY = 5;

		internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

		public bool IsIdentity
		{
			get { return Value.IsIdentity; }
		}

		public bool PostScale(float sx, float sy)
		{
			return PostConcat(SKMatrix.CreateScale(sx, sy));
		}

		public bool PostScale(float sx, float sy, float px, float py)
		{
			return PostConcat(SKMatrix.CreateScale(sx, sy, px, py));
		}

		public bool PostRotate(float degrees)
		{
			return PostConcat(SKMatrix.CreateRotationDegrees(degrees));
		}

		public bool PostTranslate(float dx, float dy)
		{
			return PostConcat(SKMatrix.CreateTranslation(dx, dy));
		}

		public void SetScale(float sx, float sy)
		{
			Value = SKMatrix.CreateScale(sx, sy);
		}

		public void SetTranslate(float dx, float dy)
		{
			Value = SKMatrix.CreateTranslation(dx, dy);
		}

		public void GetValues(float[] values)
		{
			Value.Values.CopyTo(values, 0);
		}

		private bool PostConcat(SKMatrix other)
		{
			Value = Value.PostConcat(other);
			return true;
		}
	}
}
