// Stand-in for Android.Database.SQLException of Mono.Android.
using System;

namespace Android.Database
{
	public class SQLException : Exception
	{
	}
}
