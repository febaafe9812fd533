// Stand-in for Android.Graphics.Canvas, Paint, Color, Rect, RectF, Point, PointF and
// TypefaceStyle of Mono.Android. Drawing on a canvas is a renderer's job: nothing is drawn here.
namespace Android.Graphics
{
	public class Canvas : Java.Lang.Object
	{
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

	public struct Color
	{
		private readonly uint m_argb;

		private Color(uint argb)
		{
			m_argb = argb;
		}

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
		Bold = 1,
		Italic = 2
	}
}
