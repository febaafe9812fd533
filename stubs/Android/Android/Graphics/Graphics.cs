// Stand-in for Android.Graphics.Canvas, Paint, Color, Rect, RectF, Point, PointF, Shader,
// Typeface and TypefaceStyle of Mono.Android. Drawing on a canvas is a renderer's job: nothing is
// drawn here.
using System;
using System.Globalization;

namespace Android.Graphics
{
	public class Canvas : Java.Lang.Object
	{
		public Canvas()
		{
		}

		/// <summary>
		/// The bitmap is not kept, so drawing leaves its pixels as they were, whereas an Android
		/// canvas made this way draws into that bitmap.
		/// </summary>
		public Canvas(Bitmap bitmap)
		{
		}

		public void DrawPaint(Paint paint)
		{
		}

		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
		{
		}

		public void DrawOval(RectF oval, Paint paint)
		{
		}

		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
		{
		}

		public void DrawText(string text, float x, float y, Paint paint)
		{
		}
	}

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }

		public bool AntiAlias { get; set; }

		public float TextSize { get; set; } = 12f;

		// No font is measured here: each character is taken as half the text size wide and the
		// text as the text size high, above the baseline
		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			bounds.Set(0, -(int)TextSize, (int)(TextSize * (end - start) / 2), 0);
		}
	}

	// A colour as 8-bit alpha, red, green and blue
	public struct Color
	{
		private readonly uint m_argb;

		private Color(uint argb)
		{
			m_argb = argb;
		}

		public Color(int argb) : this(unchecked((uint)argb))
		{
		}

		public Color(int r, int g, int b) : this(r, g, b, 255)
		{
		}

		public Color(int r, int g, int b, int a) : this((uint)(((a & 0xFF) << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF)))
		{
		}

		public byte A => (byte)(m_argb >> 24);
		public byte R => (byte)(m_argb >> 16);
		public byte G => (byte)(m_argb >> 8);
		public byte B => (byte)m_argb;

		public int ToArgb()
		{
			return unchecked((int)m_argb);
		}

		public static implicit operator int(Color color)
		{
			return color.ToArgb();
		}

		public static Color Argb(int alpha, int red, int green, int blue)
		{
			return new Color(red, green, blue, alpha);
		}

		public static Color Rgb(int red, int green, int blue)
		{
			return new Color(red, green, blue);
		}

		// #RRGGBB, #AARRGGBB or a colour's name; throws ArgumentException otherwise, as Android does
		public static Color ParseColor(string colorString)
		{
			string s = colorString?.Trim() ?? "";
			if (s.StartsWith("#") && (s.Length == 7 || s.Length == 9) && uint.TryParse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
			{
				return new Color(s.Length == 7 ? value | 0xFF000000 : value);
			}
			// Only these names are known here; Android also accepts names such as cyan and
			// magenta, which throw ArgumentException in this stub.
			switch (s.ToLowerInvariant())
			{
				case "red": return Red;
				case "blue": return Blue;
				case "green": return Green;
				case "black": return Black;
				case "white": return White;
				case "gray": case "grey": return Gray;
				case "yellow": return Yellow;
				case "transparent": return Transparent;
			}
			throw new ArgumentException("Unknown color");
		}

		public static Color Transparent => new Color(0u);
		public static Color Black => new Color(0xFF000000);
		public static Color White => new Color(0xFFFFFFFF);
		public static Color Red => new Color(0xFFFF0000);
		public static Color Green => new Color(0xFF00FF00);
		public static Color Blue => new Color(0xFF0000FF);
		public static Color Yellow => new Color(0xFFFFFF00);
		public static Color Gray => new Color(0xFF888888);

		public static Color OrangeRed
		{
			get { return new Color(0xFFFF4500); }
		}

		public static Color ForestGreen
		{
			get { return new Color(0xFF228B22); }
		}

		public static Color DarkGray
		{
			get { return new Color(0xFFA9A9A9); }
		}

		public static Color LightGray
		{
			get { return new Color(0xFFD3D3D3); }
		}

		public override string ToString()
		{
			return "#" + m_argb.ToString("X8");
		}
	}

	public class Rect : Java.Lang.Object
	{
		public Rect()
		{
		}

		public Rect(int left, int top, int right, int bottom)
		{
			Set(left, top, right, bottom);
		}

		public int Left { get; set; }

		public int Top { get; set; }

		public int Right { get; set; }

		public int Bottom { get; set; }

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Width()
		{
			return Right - Left;
		}

		public int Height()
		{
			return Bottom - Top;
		}

		public int CenterX()
		{
			return (Left + Right) >> 1;
		}
	}

	public class RectF : Java.Lang.Object
	{
		public RectF(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public float Left { get; set; }

		public float Top { get; set; }

		public float Right { get; set; }

		public float Bottom { get; set; }
	}

	public class Point : Java.Lang.Object
	{
		public int X { get; set; }

		public int Y { get; set; }
	}

	public class PointF : Java.Lang.Object
	{
		public PointF()
		{
		}

		public PointF(float x, float y)
		{
			Set(x, y);
		}

		public float X { get; set; }

		public float Y { get; set; }

		public void Set(float x, float y)
		{
			X = x;
			Y = y;
		}

		public void Set(PointF p)
		{
			Set(p.X, p.Y);
		}
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3
	}

	// A font; text is not drawn here, so only its style is kept
	public class Typeface : Java.Lang.Object
	{
		private Typeface(TypefaceStyle style)
		{
			Style = style;
		}

		public static Typeface Default { get; } = new Typeface(TypefaceStyle.Normal);

		public static Typeface DefaultBold { get; } = new Typeface(TypefaceStyle.Bold);

		public TypefaceStyle Style { get; }
	}

	public class Shader : Java.Lang.Object
	{
		public sealed class TileMode : Java.Lang.Object
		{
			public static readonly TileMode Clamp = new TileMode();
			public static readonly TileMode Repeat = new TileMode();
			public static readonly TileMode Mirror = new TileMode();

			private TileMode()
			{
			}
		}
	}
}
