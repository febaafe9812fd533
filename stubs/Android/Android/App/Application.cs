// Stand-in for Android.App.Application of Mono.Android: the application's own context.
using Android.Content;

namespace Android.App
{
	public class Application : Context
	{
	}
}
