// Stand-in for Android.Resource of Mono.Android: the framework's own resource ids, the real values.
namespace Android
{
	public sealed class Resource
	{
		public sealed class Attribute
		{
			public const int NumColumns = 16843032;
		}
	}
}
