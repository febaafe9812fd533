// Stand-in for Android.Net.Uri of Mono.Android: a URI such as file:///home/me/Pictures/a.jpg or
// content://authority/path, with its path decoded.
using System;
using System.Linq;

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		private readonly string m_authority;

		private Uri(string scheme, string authority, string path)
		{
			Scheme = scheme;
			m_authority = authority;
			Path = path;
		}

		// Null for a relative URI
		public string Scheme { get; }

		public string Path { get; }

		public string LastPathSegment
		{
			get { return Path?.Split('/').LastOrDefault(segment => segment.Length > 0); }
		}

		public static Uri FromFile(Java.IO.File file)
		{
			return new Uri("file", "", file.AbsolutePath);
		}

		public static Uri Parse(string uriString)
		{
			if (System.Uri.TryCreate(uriString, UriKind.Absolute, out System.Uri uri))
			{
				return new Uri(uri.Scheme, uri.Authority, System.Uri.UnescapeDataString(uri.AbsolutePath));
			}
			return new Uri(null, null, uriString);
		}

		internal static Uri Content(string authority, string path)
		{
			return new Uri("content", authority, path);
		}

		public override string ToString()
		{
			// Rebuilt from scheme, authority and escaped path, so a query or fragment is lost;
			// Android's Uri returns the parsed string.
			string path = string.Join("/", Path.Split('/').Select(System.Uri.EscapeDataString));
			return Scheme == null ? Path : Scheme + "://" + m_authority + path;
		}
	}
}
