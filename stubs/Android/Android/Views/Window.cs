// Stand-in for Android.Views.Window, IWindowManager, Display, GravityFlags, WindowFeatures and
// SoftInput of Mono.Android: the phone's one screen, 1080 by 1920 pixels at 3 pixels to the dp. A
// window's decor view is the content frame (Android.Resource.Id.Content) that a layout is set
// into; the window keeps which of its views has the focus, and is the token of its views.
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;

namespace Android.Views
{
	public class Window : Java.Lang.Object, IBinder
	{
		private readonly Decor m_decor;

		internal Window(Context context)
		{
			Context = context;
			m_decor = new Decor(context, this) { Id = Android.Resource.Id.Content };
		}

		public Context Context { get; }

		public View DecorView
		{
			get { return m_decor; }
		}

		public View CurrentFocus { get; private set; }

		public SoftInput SoftInputMode { get; private set; }

		public void SetSoftInputMode(SoftInput mode)
		{
			SoftInputMode = mode;
		}

		internal void SetFocus(View view)
		{
			View old = CurrentFocus;
			if (old != view)
			{
				CurrentFocus = view;
				old?.DispatchFocusChanged(false);
				view?.DispatchFocusChanged(true);
			}
		}

		// The root of a window's views
		internal sealed class Decor : Android.Widget.FrameLayout
		{
			public Decor(Context context, Window window) : base(context)
			{
				Window = window;
			}

			public new Window Window { get; }
		}
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	internal sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay
		{
			get { return Display.Screen; }
		}
	}

	public class Display : Java.Lang.Object
	{
		internal static readonly Display Screen = new Display(1080, 1920, 3f);

		private readonly float m_density;

		private Display(int width, int height, float density)
		{
			Width = width;
			Height = height;
			m_density = density;
		}

		internal int Width { get; }

		internal int Height { get; }

		public void GetSize(Point outSize)
		{
			outSize.X = Width;
			outSize.Y = Height;
		}

		public void GetMetrics(DisplayMetrics outMetrics)
		{
			outMetrics.Density = m_density;
			outMetrics.WidthPixels = Width;
			outMetrics.HeightPixels = Height;
		}
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		CenterHorizontal = 1,
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		Center = 17,
		Top = 48,
		Bottom = 80,
		Start = 8388611,
		End = 8388613
	}

	public enum WindowFeatures
	{
		NoTitle = 1,
		IndeterminateProgress = 5,
		ActionBar = 8,
		ActionBarOverlay = 9
	}

	[Flags]
	public enum SoftInput
	{
		StateUnspecified = 0,
		StateHidden = 2,
		StateAlwaysHidden = 3,
		StateVisible = 4,
		AdjustResize = 16,
		AdjustPan = 32
	}
}
