// Stand-in for Android.Widget's views of Mono.Android: TextView, EditText, Button, CompoundButton,
// ToggleButton, ImageView, ProgressBar, LinearLayout, RelativeLayout, TableLayout and TableRow.
// They keep their state as on the device; text views raise the text-change events whenever their
// text changes, and an EditText holds an editable text with a selection. A layout's
// android:text, android:hint and android:orientation are read when it is inflated.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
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

		// A copy of the text given, spans and all; the cursor goes to its start
		public ICharSequence TextFormatted
		{
			get { return m_text; }
			set
			{
				var text = new SpannableStringBuilder(value);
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

		internal bool SingleLine { get; private set; }

		public int Length()
		{
			return m_text.Length();
		}

		public void SetText(string text, BufferType type)
		{
			Text = text;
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
		}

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

			private BufferType()
			{
			}
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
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
		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public bool Checked { get; set; }

		// A click toggles the check before the click handlers run
		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}
	}

	public class ToggleButton : CompoundButton
	{
		public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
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
		}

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
		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Orientation = Orientation.Vertical;
		}
	}

	public class TableRow : LinearLayout
	{
		public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Orientation = Orientation.Horizontal;
		}
	}
}
