// Stand-in for Android.Text.Util.MatchOptions of Mono.Android: the kinds of link Linkify finds,
// the part of the namespace the app imports.
using System;

namespace Android.Text.Util
{
	[Flags]
	public enum MatchOptions
	{
		WebUrls = 1,
		EmailAddresses = 2,
		PhoneNumbers = 4,
		All = 15
	}
}
