// Stand-in for Android.Webkit.MimeTypeMap of Mono.Android: the MIME types of file extensions.
using System.Collections.Generic;

namespace Android.Webkit
{
	public class MimeTypeMap : Java.Lang.Object
	{
		private static readonly Dictionary<string, string> s_types = new Dictionary<string, string>
		{
			{ "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" }, { "gif", "image/gif" }, { "mp4", "video/mp4" },
			{ "3gp", "video/3gpp" }, { "txt", "text/plain" }, { "htm", "text/html" }, { "html", "text/html" }, { "pdf", "application/pdf" }
		};

		private MimeTypeMap()
		{
		}

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		// Null for an extension it does not know
		public string GetMimeTypeFromExtension(string extension)
		{
			return extension != null && s_types.TryGetValue(extension.ToLowerInvariant(), out string type) ? type : null;
		}
	}
}
