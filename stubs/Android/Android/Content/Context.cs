// Stand-in for Android.Content.Context of Mono.Android: the host's context, here holding the
// merged resources of every part.
using Android.Content.Res;

namespace Android.Content
{
	public class Context
	{
		protected Context()
		{
		}

		public virtual Resources Resources { get; } = new Resources();

		public virtual string PackageName
		{
			get { return null; }
		}

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}
	}
}
