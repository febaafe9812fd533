// Stand-in for AndroidX.Core.Content.ContextCompat of the AndroidX libraries: a context's colours
// and drawables by resource id.
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		// As ARGB
		public static int GetColor(Context context, int id)
		{
			return context.Resources.GetColor(id).ToArgb();
		}

		public static Drawable GetDrawable(Context context, int id)
		{
			return Resources.ResourcesCompat.GetDrawable(context.Resources, id, context.Theme);
		}
	}
}
