// Stand-in for Android.Text.Style's character spans of Mono.Android: bold or italic, subscript
// and superscript, underline, colour and link. Painting them is a renderer's job, so they change
// no paint here.
using Android.Graphics;

namespace Android.Text.Style
{
	public abstract class CharacterStyle : Java.Lang.Object
	{
		public abstract void UpdateDrawState(TextPaint tp);
	}

	public class StyleSpan : CharacterStyle
	{
		public StyleSpan(TypefaceStyle style)
		{
			Style = style;
		}

		public TypefaceStyle Style { get; }

		public override void UpdateDrawState(TextPaint tp)
		{
		}
	}

	public class SubscriptSpan : CharacterStyle
	{
		public override void UpdateDrawState(TextPaint tp)
		{
		}
	}

	public class SuperscriptSpan : CharacterStyle
	{
		public override void UpdateDrawState(TextPaint tp)
		{
		}
	}

	public class UnderlineSpan : CharacterStyle
	{
		public override void UpdateDrawState(TextPaint tp)
		{
		}
	}

	public class ForegroundColorSpan : CharacterStyle
	{
		public ForegroundColorSpan(Color color)
		{
			ForegroundColor = color;
		}

		public Color ForegroundColor { get; }

		public override void UpdateDrawState(TextPaint tp)
		{
		}
	}

	// A link; the device program lists what a tap on it would open
	public class URLSpan : CharacterStyle
	{
		public URLSpan(string url)
		{
			URL = url;
		}

		public string URL { get; }

		public override void UpdateDrawState(TextPaint tp)
		{
		}
	}
}
