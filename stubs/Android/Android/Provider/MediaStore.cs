// Stand-in for Android.Provider.MediaStore and ThumbnailKind of Mono.Android: the names of the
// media provider. The camera is a device part that the device program answers.
namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";

		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri
				{
					get { return Android.Net.Uri.Parse("content://media/external/images/media"); }
				}
			}
		}

		public static class Video
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri
				{
					get { return Android.Net.Uri.Parse("content://media/external/video/media"); }
				}
			}
		}

		public static class MediaColumns
		{
			public const string Data = "_data";
		}
	}

	public enum ThumbnailKind
	{
		MicroKind = 3
	}
}
