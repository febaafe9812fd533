// Stand-in for Android.Views.IWindowManager, Display and GravityFlags of Mono.Android: the phone's
// one screen, 1080 by 1920 pixels at 3 pixels to the dp.
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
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
		}
	}

	public enum GravityFlags
	{
		NoGravity = 0
	}
}
