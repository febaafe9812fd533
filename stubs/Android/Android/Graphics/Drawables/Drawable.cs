// Stand-in for Android.Graphics.Drawables.Drawable of Mono.Android: a picture of a size. The
// drawables in the parts' resources are blank placeholders with no size of their own.
namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal Drawable(int intrinsicWidth, int intrinsicHeight)
		{
			IntrinsicWidth = intrinsicWidth;
			IntrinsicHeight = intrinsicHeight;
		}

		// -1 when it has no size of its own, as a shape
		public int IntrinsicWidth { get; }

		public int IntrinsicHeight { get; }
	}
}
