// Stand-in for Java.IO.File and Java.Net.URI of Mono.Android: a path name on the phone's storage.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public static readonly string Separator = "/";

		public File(string path)
		{
			Path = path;
		}

		public string Path { get; }

		public string AbsolutePath
		{
			get { return System.IO.Path.GetFullPath(Path); }
		}

		public Java.Net.URI ToURI()
		{
			return new Java.Net.URI(AbsolutePath);
		}
	}
}

namespace Java.Net
{
	public class URI : Java.Lang.Object
	{
		internal URI(string path)
		{
			Path = path;
		}

		// The decoded path of a file: URI
		public string Path { get; }
	}
}
