using Android.Content;
using Android.Views;
using Android.Widget;

namespace CustomUIElements
{

	/// <summary>
	/// Base of QuickAction: a popup window holding one root view, and the window manager that
	/// gives the screen size.
	/// </summary>
	public class PopupWindows : Java.Lang.Object, PopupWindow.IOnDismissListener
	{
		protected PopupWindow mWindow;
		protected IWindowManager mWindowManager;
		protected View mRootView;

		public PopupWindows (Context context)
		{
			mWindow = new PopupWindow (context);
			mWindowManager = context.GetSystemService (Context.WindowService) as IWindowManager;
		}

		public void SetContentView (View root)
		{
			mRootView = root;
			mWindow.ContentView = root;
		}

		/// <summary>
		/// Readies the window before it shows: sized to its content, focusable so back dismisses
		/// it, and dismissed by a touch outside.
		/// </summary>
		protected void PreShow (Context context)
		{
			if (mRootView == null) {
				throw new System.InvalidOperationException ("SetContentView was not called with a view to display.");
			}
			mWindow.Width = ViewGroup.LayoutParams.WrapContent;
			mWindow.Height = ViewGroup.LayoutParams.WrapContent;
			mWindow.Focusable = true;
			mWindow.OutsideTouchable = true;
			mWindow.ContentView = mRootView;
		}

		public void SetOnDismissListener (PopupWindow.IOnDismissListener listener)
		{
			mWindow.SetOnDismissListener (listener);
		}

		public void Dismiss ()
		{
			mWindow.Dismiss ();
		}

		public virtual void OnDismiss ()
		{
		}
	}
}
