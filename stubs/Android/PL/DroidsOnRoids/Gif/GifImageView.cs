// Stand-in for PL.DroidsOnRoids.Gif.GifImageView of the android-gif-drawable binding: an image view
// that plays an animated GIF; playing is a renderer's job, so it shows its picture as any image view.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace PL.DroidsOnRoids.Gif
{
	public class GifImageView : ImageView
	{
		public GifImageView(Context context) : base(context)
		{
		}

		public GifImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}
