// Stand-in for AndroidX.Core.Content.FileProvider and
// AndroidX.Core.Content.Resources.ResourcesCompat of the AndroidX libraries. A file is shared as
// content://<authority>/root/<its absolute path>, as a FileProvider whose paths hold
// <root-path name="root" path="" /> gives it; the device program writes a capture to that path.
using Android.Content;
using Android.Graphics.Drawables;
using Res = Android.Content.Res.Resources;

namespace AndroidX.Core.Content
{
	public static class FileProvider
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			return Android.Net.Uri.Content(authority, "/root" + file.AbsolutePath);
		}
	}
}

namespace AndroidX.Core.Content.Resources
{
	public static class ResourcesCompat
	{
		// Drawables here are blank placeholders with no size of their own; throws
		// Resources.NotFoundException for an id that names no drawable
		public static Drawable GetDrawable(Res res, int id, Res.Theme theme)
		{
			Res.FindFile("drawable", id);
			return Drawable.FromResource(res, id);
		}
	}
}
