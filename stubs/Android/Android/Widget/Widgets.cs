// Stand-in for Android.Widget's views of Mono.Android: TextView, EditText, Button, CompoundButton,
// CheckBox, RadioButton, RadioGroup, ToggleButton, ImageView, ProgressBar, LinearLayout,
// FrameLayout, ScrollView, RelativeLayout, TableLayout, TableRow and DatePicker. They keep their
// state as on the device; text views raise the text-change events whenever their text changes,
// and an EditText holds an editable text with a selection; a compound button tells its listener
// and CheckedChange handlers when its check changes, and a radio group keeps one of its buttons
// checked. A layout's android:text, android:hint, android:checked, android:inputType and
// android:orientation are read when it is inflated.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
	public class TextView : View
	{
		private SpannableStringBuilder m_text = new SpannableStringBuilder();

		public TextView(Context context) : base(context)
		{
			TextFormatted = null;
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Text = Attribute(attrs, "text");
			Hint = Attribute(attrs, "hint");
		}

		public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		public string Text
		{
			get { return m_text.ToString(); }
			set { TextFormatted = new SpannableStringBuilder().Append(value ?? ""); }
		}

		private IInputFilter[] m_filters = new IInputFilter[0];

		// Each edit of the text goes through them, as a length limit
		public void SetFilters(IInputFilter[] filters)
		{
			m_filters = filters ?? new IInputFilter[0];
		}

		public IInputFilter[] GetFilters()
		{
			return m_filters;
		}

		// A copy of the text given (through the filters), spans and all; the cursor goes to its start
		public ICharSequence TextFormatted
		{
			get { return m_text; }
			set
			{
				ICharSequence given = value ?? new SpannableStringBuilder();
				foreach (IInputFilter filter in m_filters)
				{
					given = filter.FilterFormatted(given, 0, given.Length(), new SpannableStringBuilder(), 0, 0) ?? given;
				}
				var text = new SpannableStringBuilder(given);
				int before = m_text.Length();
				SendBeforeTextChanged(m_text, 0, before, text.Length());
				m_text.Watcher = null;
				m_text = text;
				text.Watcher = this;
				text.SetSelection(0, 0);
				SendTextChanged(text, 0, before, text.Length());
			}
		}

		public string Hint { get; set; }

		public GravityFlags Gravity { get; set; }

		public Typeface Typeface { get; private set; }

		public IMovementMethod MovementMethod { get; set; }

		public InputTypes InputType { get; set; }

		// The colour set last, if any
		internal Color? TextColor { get; private set; }

		internal bool SingleLine { get; private set; }

		public int Length()
		{
			return m_text.Length();
		}

		public void SetText(string text, BufferType type)
		{
			Text = text;
		}

		public void SetText(ICharSequence text, BufferType type)
		{
			TextFormatted = text;
		}

		public void SetText(int resid)
		{
			Text = Resources.GetString(resid);
		}

		public void SetHint(int resid)
		{
			Hint = Resources.GetString(resid);
		}

		/// <summary>
		/// Android applies the style (bold or italic) to the typeface, and Typeface then returns
		/// that derived face. This stub keeps tf as given and ignores style.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style)
		{
			Typeface = tf;
		}

		/// <summary>
		/// This stub ignores it; on Android it caps the width the view is laid out at.
		/// </summary>
		public void SetMaxWidth(int maxPixels)
		{
		}

		public void SetSingleLine(bool singleLine)
		{
			SingleLine = singleLine;
		}

		// How the text looks is a renderer's concern
		public void SetTextAppearance(int resId)
		{
		}

		public void SetTextColor(Color color)
		{
			TextColor = color;
		}

		/// <summary>
		/// This stub ignores it and keeps no size; Android changes the size of the drawn text.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size)
		{
		}

		public void SetMinLines(int minLines)
		{
		}

		public void SetHorizontallyScrolling(bool whether)
		{
		}

		internal void SendBeforeTextChanged(ICharSequence text, int start, int before, int after)
		{
			BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(text, start, before, after));
		}

		internal void SendTextChanged(SpannableStringBuilder text, int start, int before, int after)
		{
			TextChanged?.Invoke(this, new TextChangedEventArgs(text, start, before, after));
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(text));
		}

		// An attribute's text, a "@string/name" read from the resources
		private string Attribute(IAttributeSet attrs, string name)
		{
			string value = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, name);
			return value != null && value.StartsWith("@string/") ? Resources.GetString(Resources.GetIdentifier(value.Substring(8), "string", null)) : value;
		}

		public sealed class BufferType
		{
			public static readonly BufferType Normal = new BufferType();
			public static readonly BufferType Spannable = new BufferType();
			public static readonly BufferType Editable = new BufferType();

			private BufferType()
			{
			}
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
			Focusable = FocusableInTouchMode = true;
		}

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Focusable = FocusableInTouchMode = true;
			string type = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "inputType") ?? "";
			// Only the "number" prefix, any other text and "Password" are read here. On Android
			// "phone", "datetime" and others have their own classes. On Android "numberPassword"
			// uses the number password variation rather than TextVariationPassword, which this
			// stub adds.
			InputType = type.StartsWith("number") ? InputTypes.ClassNumber : type.Length > 0 ? InputTypes.ClassText : InputTypes.Null;
			if (type.Contains("Password"))
			{
				InputType |= InputTypes.TextVariationPassword;
			}
		}

		public IEditable EditableText
		{
			get { return (IEditable)TextFormatted; }
		}

		public int SelectionStart
		{
			get { return ((SpannableStringBuilder)TextFormatted).SelectionStart; }
		}

		public int SelectionEnd
		{
			get { return ((SpannableStringBuilder)TextFormatted).SelectionEnd; }
		}

		/// <summary>
		/// Android keeps a backward selection, with SelectionStart after SelectionEnd; this stub
		/// puts the two in order.
		/// </summary>
		public void SetSelection(int start, int stop)
		{
			((SpannableStringBuilder)TextFormatted).SetSelection(System.Math.Min(start, stop), System.Math.Max(start, stop));
		}

		// Enter replaces the selection with a new line, unless the field is one line
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Enter || SingleLine || !Enabled)
			{
				return base.OnKeyDown(keyCode, e);
			}
			EditableText.Replace(SelectionStart, SelectionEnd, "\n");
			return true;
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}

		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class CompoundButton : Button
	{
		private bool m_checked;
		private bool m_broadcasting;
		private IOnCheckedChangeListener m_listener;

		public CompoundButton(Context context) : base(context)
		{
		}

		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_checked = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "checked") == "true";
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		// The listener and handlers hear of a change, though not of one they make themselves
		public bool Checked
		{
			get { return m_checked; }
			set
			{
				if (m_checked == value)
				{
					return;
				}
				m_checked = value;
				if (m_broadcasting)
				{
					return;
				}
				m_broadcasting = true;
				try
				{
					m_listener?.OnCheckedChanged(this, value);
					CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
					CheckedStateChanged?.Invoke(this, value);
				}
				finally
				{
					m_broadcasting = false;
				}
			}
		}

		// For the radio group that holds it
		internal event Action<CompoundButton, bool> CheckedStateChanged;

		public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
		{
			m_listener = listener;
		}

		public virtual void Toggle()
		{
			Checked = !Checked;
		}

		// Unchecked by its group: its own listeners hear of it, the group does not
		internal void SetCheckedQuietly(bool value)
		{
			Action<CompoundButton, bool> group = CheckedStateChanged;
			CheckedStateChanged = null;
			Checked = value;
			CheckedStateChanged = group;
		}

		// A click toggles the check before the click handlers run
		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}

		public interface IOnCheckedChangeListener
		{
			void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}

		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	// A tap checks it; only its group unchecks it
	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context)
		{
		}

		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public override void Toggle()
		{
			if (!Checked)
			{
				Checked = true;
			}
		}
	}

	public class ToggleButton : CompoundButton
	{
		public ToggleButton(Context context) : base(context)
		{
		}

		public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	// Keeps at most one of its radio buttons checked
	public class RadioGroup : LinearLayout
	{
		// The last id given to a radio button added with none, counted up as View.generateViewId does
		private static int s_lastGeneratedId;

		private bool m_changing;

		public RadioGroup(Context context) : base(context)
		{
			Orientation = Orientation.Vertical;
		}

		/// <summary>
		/// Android defaults a RadioGroup from XML to vertical. Here the LinearLayout constructor
		/// makes it horizontal unless android:orientation says vertical.
		/// </summary>
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public int CheckedRadioButtonId { get; private set; } = NoId;

		public void Check(int id)
		{
			if (FindViewById(id) is RadioButton button)
			{
				button.Checked = true;
			}
			else
			{
				// Android unchecks the group's checked button before checking another id. Here,
				// for an id that is no radio button in the group, that button stays checked while
				// CheckedRadioButtonId moves to the id.
				SetChecked(id);
			}
		}

		public void ClearCheck()
		{
			(FindViewById(CheckedRadioButtonId) as RadioButton)?.SetCheckedQuietly(false);
			SetChecked(NoId);
		}

		public void SetHorizontalGravity(GravityFlags horizontalGravity)
		{
		}

		internal override void OnChildAdded(View child)
		{
			if (child is RadioButton button)
			{
				// As on Android, so that the group can find it to uncheck it
				if (button.Id == NoId)
				{
					button.Id = System.Threading.Interlocked.Increment(ref s_lastGeneratedId);
				}
				if (button.Checked)
				{
					(FindViewById(CheckedRadioButtonId) as RadioButton)?.SetCheckedQuietly(false);
					SetChecked(button.Id);
				}
				button.CheckedStateChanged += OnButtonChecked;
			}
		}

		private void OnButtonChecked(CompoundButton button, bool isChecked)
		{
			if (m_changing || !isChecked)
			{
				return;
			}
			m_changing = true;
			(FindViewById(CheckedRadioButtonId) as RadioButton)?.SetCheckedQuietly(false);
			m_changing = false;
			SetChecked(button.Id);
		}

		private void SetChecked(int id)
		{
			CheckedRadioButtonId = id;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId)
			{
				CheckedId = checkedId;
			}

			public int CheckedId { get; }
		}
	}

	public class ImageView : View
	{
		private ScaleType m_scaleType;

		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Drawable = DrawableAttribute(attrs, "src");
		}

		/// <summary>
		/// Android reads android:src here as well; this stub leaves Drawable null.
		/// </summary>
		public ImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Drawable Drawable { get; private set; }

		public Matrix ImageMatrix { get; set; } = new Matrix();


		public virtual void SetImageDrawable(Drawable drawable)
		{
			Drawable = drawable;
		}

		public virtual void SetImageResource(int resId)
		{
			SetImageDrawable(resId == 0 ? null : Drawable.FromResource(Resources, resId));
		}

		// The picture is shown at its own size
		public virtual void SetImageBitmap(Bitmap bm)
		{
			Drawable = bm == null ? null : new Drawable(bm.Width, bm.Height);
		}

		public void SetScaleType(ScaleType scaleType)
		{
			m_scaleType = scaleType;
		}

		public sealed class ScaleType
		{
			public static readonly ScaleType Matrix = new ScaleType();

			private ScaleType()
			{
			}
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		/// <summary>
		/// Android clamps the progress to the range 0 to Max; this stub keeps any value given.
		/// </summary>
		public int Progress { get; set; }

		public int Max { get; set; } = 100;

		public Drawable ProgressDrawable { get; set; }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Orientation = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
		}

		public Orientation Orientation { get; set; }

		internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height)
		{
			return new LayoutParams(width, height);
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, float weight) : base(width, height)
			{
				Weight = weight;
			}

			public float Weight { get; set; }
		}
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	public class TableLayout : LinearLayout
	{
		public TableLayout(Context context) : base(context)
		{
			Orientation = Orientation.Vertical;
		}

		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Orientation = Orientation.Vertical;
		}

		internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height)
		{
			return new LayoutParams(width, height);
		}

		public new class LayoutParams : LinearLayout.LayoutParams
		{
			/// <summary>
			/// Android's TableLayout.LayoutParams always uses MATCH_PARENT as the width; this stub
			/// keeps the width given.
			/// </summary>
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, float initWeight) : base(width, height, initWeight)
			{
			}
		}
	}

	public class TableRow : LinearLayout
	{
		public TableRow(Context context) : base(context)
		{
			Orientation = Orientation.Horizontal;
		}

		public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Orientation = Orientation.Horizontal;
		}

		internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height)
		{
			return new LayoutParams(width, height);
		}

		public new class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams(int column) : base(MatchParent, WrapContent)
			{
				Column = column;
			}

			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, float initWeight) : base(width, height, initWeight)
			{
			}

			public int Column { get; set; } = -1;
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height)
		{
			return new LayoutParams(width, height);
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
			{
				Gravity = gravity;
			}

			public GravityFlags Gravity { get; set; }
		}
	}

	// Its content scrolls; nothing is out of sight here, so scrolling only moves ScrollY
	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context)
		{
		}

		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public void SmoothScrollTo(int x, int y)
		{
			// This stub jumps at once; Android animates the scroll and stays within the content.
			ScrollTo(x, y);
		}
	}

	// A date, its month counted from 0 as on Android; its first child holds the pickers
	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context)
		{
			AddView(new LinearLayout(context));
			DateTime = System.DateTime.Today;
		}

		public DatePicker(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public System.DateTime DateTime { get; set; }

		public int Year => DateTime.Year;

		public int Month => DateTime.Month - 1;

		public int DayOfMonth => DateTime.Day;

		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			DateTime = new System.DateTime(year, month + 1, dayOfMonth);
		}
	}
}
