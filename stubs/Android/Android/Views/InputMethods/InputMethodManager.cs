// Stand-in for Android.Views.InputMethods.InputMethodManager, ShowFlags and HideSoftInputFlags of
// Mono.Android: the phone's soft keyboard, which here only records whether it is up; the device
// program types into views itself.
using Android.OS;

namespace Android.Views.InputMethods
{
	public class InputMethodManager : Java.Lang.Object
	{
		internal static readonly InputMethodManager Instance = new InputMethodManager();

		private InputMethodManager()
		{
		}

		public bool IsAcceptingText { get; private set; }

		// For a view that can take text and has the focus
		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			IsAcceptingText = view is Android.Widget.EditText && view.IsShown;
			return IsAcceptingText;
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			bool wasUp = IsAcceptingText;
			IsAcceptingText = false;
			return wasUp && windowToken != null;
		}
	}

	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2
	}

	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2
	}
}
