// Stand-in for Android.Runtime.JniHandleOwnership of Mono.Android: how a managed peer made from a
// Java handle owns it. No Java objects exist here, so views built this way start empty.
namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0
	}
}
