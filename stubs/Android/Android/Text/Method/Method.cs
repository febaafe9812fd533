// Stand-in for Android.Text.Method.IMovementMethod and LinkMovementMethod of Mono.Android: how a
// text view moves through its text; with links, a tap on one opens it.
namespace Android.Text.Method
{
	public interface IMovementMethod
	{
	}

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		private LinkMovementMethod()
		{
		}

		public static IMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}
