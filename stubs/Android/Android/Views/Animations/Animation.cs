// Stand-in for Android.Views.Animations.Animation and AnimationUtils of Mono.Android: an
// animation loaded from a part's anim/ resources. Playing it is a renderer's job.
using Android.Content;
using Android.Content.Res;

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		internal Animation()
		{
		}
	}

	public static class AnimationUtils
	{
		// Throws Resources.NotFoundException for an id that names no anim/ file
		public static Animation LoadAnimation(Context context, int id)
		{
			Resources.FindFile("anim", id);
			return new Animation();
		}
	}
}
