// Stand-in for Android.Widget.Toast and PopupWindow of Mono.Android. What they show is recorded
// for the device program to print and answer:
//   Toast.Shown         every toast shown, oldest first; take them off as they are printed
//   PopupWindow.Showing the popups showing now, oldest first; tap a view in one's ContentView
//                       (PerformClick) to answer it, or Dismiss() it as a tap outside would
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public class Toast : Java.Lang.Object
	{
		public static readonly ConcurrentQueue<Toast> Shown = new ConcurrentQueue<Toast>();

		private Toast(string text, ToastLength duration)
		{
			Text = text;
			Duration = duration;
		}

		public string Text { get; }

		public ToastLength Duration { get; }

		public static Toast MakeText(Context context, int resId, ToastLength duration)
		{
			return new Toast(context.Resources.GetString(resId), duration);
		}

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(text, duration);
		}

		public void Show()
		{
			Shown.Enqueue(this);
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public class PopupWindow : Java.Lang.Object
	{
		public static readonly List<PopupWindow> Showing = new List<PopupWindow>();

		private IOnDismissListener m_onDismiss;

		public PopupWindow(Context context)
		{
			Context = context;
		}

		internal Context Context { get; }

		public View ContentView { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

		public int AnimationStyle { get; set; } = -1;

		public bool Focusable { get; set; }

		public bool OutsideTouchable { get; set; }

		public bool IsShowing
		{
			get { return Showing.Contains(this); }
		}

		public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
		{
			if (!IsShowing)
			{
				Showing.Add(this);
				ContentView?.DispatchAttached(true);
			}
		}

		// The dismiss listener hears of it
		public void Dismiss()
		{
			if (Showing.Remove(this))
			{
				ContentView?.DispatchAttached(false);
				m_onDismiss?.OnDismiss();
			}
		}

		public void SetOnDismissListener(IOnDismissListener onDismissListener)
		{
			m_onDismiss = onDismissListener;
		}

		public interface IOnDismissListener
		{
			void OnDismiss();
		}
	}
}
