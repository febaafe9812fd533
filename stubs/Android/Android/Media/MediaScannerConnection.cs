// Stand-in for Android.Media.MediaScannerConnection of Mono.Android: the media scanner, a device
// part that adds files to the phone's gallery. Nothing indexes files here, so a scan only tells the
// listener each path is done, with its file Uri.
using Android.Content;

namespace Android.Media
{
	public class MediaScannerConnection : Java.Lang.Object
	{
		public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
		{
			foreach (string path in paths ?? new string[0])
			{
				callback?.OnScanCompleted(path, Android.Net.Uri.FromFile(new Java.IO.File(path)));
			}
		}

		public interface IOnScanCompletedListener
		{
			void OnScanCompleted(string path, Android.Net.Uri uri);
		}
	}
}
