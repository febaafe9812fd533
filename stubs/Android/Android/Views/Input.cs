// Stand-in for Android.Views.MotionEvent, KeyEvent, GestureDetector and ScaleGestureDetector of
// Mono.Android: touches and keys as the device delivers them, one finger at a time.
using Android.Content;

namespace Android.Views
{
	public sealed class MotionEvent : Java.Lang.Object
	{
		private readonly float m_x;
		private readonly float m_y;

		private MotionEvent(long eventTime, MotionEventActions action, float x, float y)
		{
			EventTime = eventTime;
			Action = action;
			m_x = x;
			m_y = y;
		}

		// A touch at x,y in the view, which sits at the screen's origin
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			return new MotionEvent(eventTime, action, x, y);
		}

		public MotionEventActions Action { get; }

		public long EventTime { get; }

		public float RawX
		{
			get { return m_x; }
		}

		public float RawY
		{
			get { return m_y; }
		}

		public float GetX()
		{
			return m_x;
		}

		public float GetY()
		{
			return m_y;
		}
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		PointerUp = 6
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }

		public Keycode KeyCode { get; }
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1
	}

	public enum Keycode
	{
		Enter = 66
	}

	// Two downs within the double-tap time make a double tap
	public class GestureDetector : Java.Lang.Object
	{
		private const long DoubleTapTimeout = 300;

		private readonly SimpleOnGestureListener m_listener;
		private MotionEvent m_lastDown;

		public GestureDetector(Context context, SimpleOnGestureListener listener)
		{
			m_listener = listener;
		}

		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action != MotionEventActions.Down)
			{
				return false;
			}
			bool doubleTap = m_lastDown != null && e.EventTime - m_lastDown.EventTime <= DoubleTapTimeout;
			m_lastDown = doubleTap ? null : e;
			return doubleTap && m_listener.OnDoubleTap(e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object
		{
			public virtual bool OnDoubleTap(MotionEvent e)
			{
				return false;
			}
		}
	}

	// A scale needs two fingers, and touches here come one finger at a time, so no scale begins
	public class ScaleGestureDetector : Java.Lang.Object
	{
		public ScaleGestureDetector(Context context, SimpleOnScaleGestureListener listener)
		{
		}

		public float ScaleFactor
		{
			get { return 1f; }
		}

		public float FocusX { get; }

		public float FocusY { get; }

		public bool OnTouchEvent(MotionEvent e)
		{
			return true;
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object
		{
			public virtual bool OnScaleBegin(ScaleGestureDetector detector)
			{
				return true;
			}

			public virtual bool OnScale(ScaleGestureDetector detector)
			{
				return false;
			}
		}
	}
}
