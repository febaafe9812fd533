// Stand-in for Android.App.Application of Mono.Android: the application's own context, one for the
// process (the last one made), made when first wanted.
using Android.Content;

namespace Android.App
{
	public class Application : Context
	{
		private static Application s_current;

		public Application()
		{
			s_current = this;
		}

		public static Context Context
		{
			get { return s_current ?? new Application(); }
		}

		public override Context ApplicationContext
		{
			get { return this; }
		}
	}
}
