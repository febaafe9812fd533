// Stand-in for Android.Views.View and ViewGroup of Mono.Android: views keep their state (id, tag,
// visibility, enabled, background, focus, scroll, layout params, children), raise their events,
// and are measured and attached as on the device. Drawing is a renderer's job: nothing is drawn
// here. Focus is the window's: a view that takes it is its window's CurrentFocus.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		private IOnClickListener m_clickListener;
		private IOnLongClickListener m_longClickListener;
		private EventHandler m_click;
		private bool m_attached;
		private int m_scrollX;
		private int m_scrollY;

		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
		}

		/// <summary>
		/// defStyle is ignored and only these five attributes are read, so padding and any other
		/// attribute in a layout has no effect here; Android's constructor also applies the default
		/// style and reads padding.
		/// </summary>
		public View(Context context, IAttributeSet attrs, int defStyle) : this(context)
		{
			string visibility = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "visibility");
			Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			Enabled = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "enabled") != "false";
			Clickable = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "clickable") == "true";
			Focusable = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "focusable") == "true";
			Background = DrawableAttribute(attrs, "background");
		}

		// A colour (#RRGGBB, @color/name) or a drawable (@drawable/name) named by an attribute
		internal Drawable DrawableAttribute(IAttributeSet attrs, string name)
		{
			string value = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, name);
			if (value == null)
			{
				return null;
			}
			if (value.StartsWith("@drawable/") || value.StartsWith("@mipmap/"))
			{
				return Drawable.FromResource(Resources, ResourceIdManager.GetId(value.StartsWith("@drawable/") ? "drawable" : "mipmap", value.Substring(value.IndexOf('/') + 1)));
			}
			Color? color = Resources.ParseColorValue(value);
			return color == null ? null : new ColorDrawable(color.Value);
		}

		// A peer of a Java view that does not exist here: it starts with no context
		protected View(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public Context Context { get; }

		public Resources Resources
		{
			get { return Context.Resources; }
		}

		public int Id { get; set; } = NoId;

		public Java.Lang.Object Tag { get; set; }

		public ViewStates Visibility { get; set; }

		public bool Enabled { get; set; } = true;

		public bool Clickable { get; set; }

		public bool Focusable { get; set; }

		public bool FocusableInTouchMode { get; set; }

		public bool LongClickable { get; set; }

		public bool Selected { get; set; }

		public Drawable Background { get; set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		internal ViewGroup ParentView { get; set; }

		// The group that holds it, or null
		public IViewParent Parent
		{
			get { return ParentView; }
		}

		// The top of the tree this view is in
		public View RootView
		{
			get
			{
				View view = this;
				while (view.ParentView != null)
				{
					view = view.ParentView;
				}
				return view;
			}
		}

		// The window of the tree this view is in, null while it is in none
		internal Window Window
		{
			get { return (RootView as Window.Decor)?.Window; }
		}

		public IBinder WindowToken
		{
			get { return m_attached ? Window : null; }
		}

		// Visible, as every view above it, in a window
		public bool IsShown
		{
			get
			{
				for (View view = this; view != null; view = view.ParentView)
				{
					if (view.Visibility != ViewStates.Visible)
					{
						return false;
					}
				}
				return m_attached;
			}
		}

		public bool IsFocused
		{
			get { return Window != null && Window.CurrentFocus == this; }
		}

		public bool HasFocus
		{
			get
			{
				View focus = Window?.CurrentFocus;
				for (View view = focus; view != null; view = view.ParentView)
				{
					if (view == this)
					{
						return true;
					}
				}
				return false;
			}
		}

		public int ScrollX
		{
			get { return m_scrollX; }
		}

		public int ScrollY
		{
			get { return m_scrollY; }
		}

		// No layout pass runs here, so every view stays at 0,0 with no size
		public int Left { get; }

		public int Top { get; }

		public int Right { get; }

		public int Bottom { get; }

		public int Width
		{
			get { return Right - Left; }
		}

		public int Height
		{
			get { return Bottom - Top; }
		}

		public int PaddingLeft { get; private set; }

		public int PaddingTop { get; private set; }

		public int PaddingRight { get; private set; }

		public int PaddingBottom { get; private set; }

		public int MeasuredWidth { get; private set; }

		public int MeasuredHeight { get; private set; }

		public Animation Animation { get; private set; }

		public event EventHandler Click
		{
			add
			{
				m_click += value;
				Clickable = true;
			}
			remove { m_click -= value; }
		}

		public event EventHandler<LongClickEventArgs> LongClick
		{
			add
			{
				m_longClick += value;
				LongClickable = true;
			}
			remove { m_longClick -= value; }
		}

		private EventHandler<LongClickEventArgs> m_longClick;

		public event EventHandler<TouchEventArgs> Touch;

		public event EventHandler<KeyEventArgs> KeyPress;

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public void SetOnClickListener(IOnClickListener listener)
		{
			m_clickListener = listener;
			Clickable = true;
		}

		// Calls the click listener and the Click handlers; true when there was one
		public virtual bool PerformClick()
		{
			bool handled = m_clickListener != null || m_click != null;
			m_clickListener?.OnClick(this);
			m_click?.Invoke(this, EventArgs.Empty);
			return handled;
		}

		public void SetOnLongClickListener(IOnLongClickListener listener)
		{
			m_longClickListener = listener;
			LongClickable = true;
		}

		// The listener first, then the LongClick handlers while none has handled it
		public bool PerformLongClick()
		{
			bool handled = m_longClickListener != null && m_longClickListener.OnLongClick(this);
			if (!handled && m_longClick != null)
			{
				var args = new LongClickEventArgs(true);
				m_longClick(this, args);
				handled = args.Handled;
			}
			return handled;
		}

		public void SetBackgroundColor(Color color)
		{
			Background = new ColorDrawable(color);
		}

		public void SetBackgroundResource(int resid)
		{
			Background = resid == 0 ? null : Drawable.FromResource(Resources, resid);
		}

		// Takes the window's focus when it can be focused and is in a window
		public bool RequestFocus()
		{
			Window window = Window;
			// Either focus flag is enough here. In touch mode, Android also needs
			// FocusableInTouchMode. A group that cannot take focus itself passes the request to
			// its descendants in Android, while here it just returns false.
			if (!(Focusable || FocusableInTouchMode) || !IsShown || !Enabled || window == null)
			{
				return false;
			}
			window.SetFocus(this);
			return true;
		}

		public void ClearFocus()
		{
			if (HasFocus)
			{
				Window.SetFocus(null);
			}
		}

		internal void DispatchFocusChanged(bool hasFocus)
		{
			OnFocusChanged(hasFocus);
			FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
		}

		protected virtual void OnFocusChanged(bool gainFocus)
		{
		}

		public void ScrollTo(int x, int y)
		{
			if (x != m_scrollX || y != m_scrollY)
			{
				int oldX = m_scrollX;
				int oldY = m_scrollY;
				m_scrollX = x;
				m_scrollY = y;
				OnScrollChanged(x, y, oldX, oldY);
			}
		}

		public void ScrollBy(int x, int y)
		{
			ScrollTo(m_scrollX + x, m_scrollY + y);
		}

		protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
		}

		// Runs on the UI thread later
		public bool Post(Action action)
		{
			return PostDelayed(action, 0);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Looper.MainLooper.Post(action, delayMillis, this);
			return true;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return FindViewById(id).JavaCast<T>();
		}

		// A touch as the window delivers it: the Touch handlers first, then OnTouchEvent
		public bool DispatchTouchEvent(MotionEvent e)
		{
			if (Enabled && Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
				{
					return true;
				}
			}
			return OnTouchEvent(e);
		}

		// A tap (up) on an enabled clickable view clicks it
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			// Unlike Android, a tap here never takes focus first for a view focusable in touch
			// mode, and the click runs at once rather than from a posted message. LongClickable
			// alone also does not make the view consume the touch here, as it does in Android.
			if (Enabled && Clickable && e.Action == MotionEventActions.Up)
			{
				PerformClick();
			}
			return Clickable;
		}

		// A key as the window delivers it: the KeyPress handlers first, then OnKeyDown or OnKeyUp
		public bool DispatchKeyEvent(KeyEvent e)
		{
			if (Enabled && KeyPress != null)
			{
				var args = new KeyEventArgs(true, e.KeyCode, e);
				KeyPress(this, args);
				if (args.Handled)
				{
					return true;
				}
			}
			return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			return false;
		}

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			return false;
		}

		public virtual View FindViewById(int id)
		{
			return id != NoId && Id == id ? this : null;
		}

		public virtual void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		/// <summary>
		/// No measure cache and no check here. Android throws when OnMeasure returns without
		/// calling SetMeasuredDimension; this stub does not.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(DefaultSize(widthMeasureSpec), DefaultSize(heightMeasureSpec));
		}

		// As View.getDefaultSize with no minimum: the size offered, unless it is unspecified
		private static int DefaultSize(int measureSpec)
		{
			MeasureSpecMode mode = MeasureSpec.GetMode(measureSpec);
			return mode == MeasureSpecMode.Exactly || mode == MeasureSpecMode.AtMost ? MeasureSpec.GetSize(measureSpec) : 0;
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		// Drawing is a renderer's job; a request to redraw has nothing to do here
		public void Invalidate()
		{
		}

		public void PostInvalidate()
		{
		}

		public void StartAnimation(Animation animation)
		{
			Animation = animation;
		}

		/// <summary>
		/// Left and Top are always 0 here, so the location is always 0,0. Android also subtracts
		/// scroll offsets and adds the window's place on the screen.
		/// </summary>
		public void GetLocationOnScreen(int[] location)
		{
			location[0] = 0;
			location[1] = 0;
			for (View view = this; view != null; view = view.ParentView)
			{
				location[0] += view.Left;
				location[1] += view.Top;
			}
		}

		/// <summary>
		/// The whole screen here; Android leaves out the areas covered by the system bars and the
		/// soft keyboard.
		/// </summary>
		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			outRect.Set(0, 0, Display.Screen.Width, Display.Screen.Height);
		}

		protected virtual void OnAttachedToWindow()
		{
		}

		protected virtual void OnDetachedFromWindow()
		{
		}

		// Called when this view's tree is shown in a window or leaves it
		internal virtual void DispatchAttached(bool attached)
		{
			if (m_attached != attached)
			{
				m_attached = attached;
				if (attached)
				{
					OnAttachedToWindow();
				}
				else
				{
					OnDetachedFromWindow();
				}
			}
		}

		internal bool IsAttached
		{
			get { return m_attached; }
		}

		public interface IOnClickListener
		{
			void OnClick(View v);
		}

		public interface IOnLongClickListener
		{
			bool OnLongClick(View v);
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public static class MeasureSpec
		{
			private const int ModeMask = unchecked((int)0xC0000000);

			public static int GetSize(int measureSpec)
			{
				return measureSpec & ~ModeMask;
			}

			public static MeasureSpecMode GetMode(int measureSpec)
			{
				return (MeasureSpecMode)(measureSpec & ModeMask);
			}

			public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
			{
				return (size & ~ModeMask) | ((int)mode & ModeMask);
			}
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public MotionEvent Event { get; }
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
			{
				Handled = handled;
				KeyCode = keyCode;
				Event = e;
			}

			public bool Handled { get; set; }

			public Keycode KeyCode { get; }

			public KeyEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}
	}

	public interface IViewParent
	{
	}

	public abstract class ViewGroup : View, IViewParent
	{
		private readonly List<View> m_children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public int ChildCount
		{
			get { return m_children.Count; }
		}

		public View GetChildAt(int index)
		{
			return index >= 0 && index < m_children.Count ? m_children[index] : null;
		}

		public void AddView(View child)
		{
			AddView(child, -1);
		}

		// At an index from 0 to ChildCount, or -1 for the end
		public void AddView(View child, int index)
		{
			if (child.ParentView != null)
			{
				// Android raises Java.Lang.IllegalStateException here and
				// Java.Lang.IndexOutOfBoundsException for a bad index, not these .NET exceptions,
				// so a catch for the Java types does not see them.
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			}
			if (index < -1 || index > m_children.Count)
			{
				throw new IndexOutOfRangeException("index=" + index + " count=" + m_children.Count);
			}
			child.LayoutParameters ??= NewLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			m_children.Insert(index < 0 ? m_children.Count : index, child);
			child.ParentView = this;
			child.DispatchAttached(IsAttached);
			OnChildAdded(child);
		}

		internal virtual void OnChildAdded(View child)
		{
		}

		public void AddView(View child, ViewGroup.LayoutParams @params)
		{
			AddView(child, -1, @params);
		}

		public void AddView(View child, int index, ViewGroup.LayoutParams @params)
		{
			child.LayoutParameters = @params;
			AddView(child, index);
		}

		public int IndexOfChild(View child)
		{
			return m_children.IndexOf(child);
		}

		public void RemoveView(View view)
		{
			int index = m_children.IndexOf(view);
			if (index >= 0)
			{
				RemoveViewAt(index);
			}
		}

		public void RemoveViewAt(int index)
		{
			View child = m_children[index];
			child.ClearFocus();
			m_children.RemoveAt(index);
			child.ParentView = null;
			child.DispatchAttached(false);
		}

		public void RemoveAllViews()
		{
			while (m_children.Count > 0)
			{
				RemoveViewAt(m_children.Count - 1);
			}
		}

		// Without a new layout pass, which changes nothing here
		public void RemoveAllViewsInLayout()
		{
			RemoveAllViews();
		}

		public override View FindViewById(int id)
		{
			View found = base.FindViewById(id);
			for (int i = 0; found == null && i < m_children.Count; i++)
			{
				found = m_children[i].FindViewById(id);
			}
			return found;
		}

		// The layout params that this kind of group gives its children
		internal virtual LayoutParams NewLayoutParams(int width, int height)
		{
			// ViewGroup's default in Android is a plain LayoutParams of wrap_content both ways.
			// Here it is a MarginLayoutParams, so a cast to that type succeeds where Android's
			// would fail.
			return new MarginLayoutParams(width, height);
		}

		internal override void DispatchAttached(bool attached)
		{
			base.DispatchAttached(attached);
			foreach (View child in m_children)
			{
				child.DispatchAttached(attached);
			}
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public int LeftMargin { get; set; }

			public int TopMargin { get; set; }

			public int RightMargin { get; set; }

			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 1073741824,
		AtMost = -2147483648
	}
}
