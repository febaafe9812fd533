// Stand-in for AndroidX.Core.Widget.TextViewCompat of the AndroidX libraries.
using Android.Widget;

namespace AndroidX.Core.Widget
{
	public static class TextViewCompat
	{
		public static void SetTextAppearance(TextView textView, int resId)
		{
			textView.SetTextAppearance(resId);
		}
	}
}
