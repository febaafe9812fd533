// Stand-in for Android.Graphics.Drawables.Drawable, ColorDrawable and BitmapDrawable of
// Mono.Android: a picture of a size. The drawables in the parts' resources are blank placeholders
// with no size of their own, known by their resource name.
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		protected Drawable()
		{
			IntrinsicWidth = -1;
			IntrinsicHeight = -1;
		}

		internal Drawable(int intrinsicWidth, int intrinsicHeight)
		{
			IntrinsicWidth = intrinsicWidth;
			IntrinsicHeight = intrinsicHeight;
		}

		// -1 when it has no size of its own, as a shape
		public int IntrinsicWidth { get; }

		public int IntrinsicHeight { get; }

		// The name of the drawable resource it was made from, or null
		internal string Name { get; private set; }

		// Its resource's name, as a person would recognise the picture
		public override string ToString()
		{
			return Name ?? (IntrinsicWidth > 0 ? "picture " + IntrinsicWidth + "x" + IntrinsicHeight : GetType().Name);
		}

		// Throws Resources.NotFoundException for an id that names no drawable
		internal static Drawable FromResource(Resources res, int id)
		{
			string name = ResourceIdManager.GetName("drawable", id) ?? throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			return new Drawable(-1, -1) { Name = name };
		}
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable()
		{
		}

		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) : base(bitmap?.Width ?? -1, bitmap?.Height ?? -1)
		{
			Bitmap = bitmap;
		}

		public BitmapDrawable(Resources res, Bitmap bitmap) : this(bitmap)
		{
		}

		public Bitmap Bitmap { get; }

		public Shader.TileMode TileModeX { get; set; }

		public Shader.TileMode TileModeY { get; set; }
	}
}
