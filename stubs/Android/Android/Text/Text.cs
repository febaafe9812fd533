// Stand-in for Android.Text's styled text of Mono.Android: ISpanned, ISpannable, IEditable,
// SpannableStringBuilder, SpanTypes, Selection, TextPaint and the text-change event arguments.
// SpannableStringBuilder keeps Android's rules: span ends move on edits by their point or mark
// flags, exclusive-exclusive spans never hold zero length, and the selection is two points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Widget;
using Java.Lang;

namespace Android.Text
{
	public interface ISpanned : ICharSequence
	{
		// The spans of a class (or a subclass) that overlap start..end; for an empty range, or
		// an empty span, those that touch it
		Java.Lang.Object[] GetSpans(int start, int end, Class type);

		// -1 when the span is not in the text
		int GetSpanStart(Java.Lang.Object tag);

		int GetSpanEnd(Java.Lang.Object tag);
	}

	public interface ISpannable : ISpanned
	{
		void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);

		void RemoveSpan(Java.Lang.Object what);
	}

	public interface IEditable : ISpannable
	{
		IEditable Replace(int st, int en, ICharSequence source);

		IEditable Replace(int st, int en, string source);

		IEditable Insert(int where, string text);

		IEditable Delete(int st, int en);
	}

	public enum SpanTypes
	{
		ExclusiveExclusive = 0x21
	}

	public class SpannableStringBuilder : Java.Lang.Object, IEditable
	{
		// The flag of a span's start (bits 4-5) or end (bits 0-1): a point moves to the far side
		// of text inserted at it, a mark stays before it
		private const int Point = 2;

		private readonly StringBuilder m_text = new StringBuilder();
		private readonly List<Span> m_spans = new List<Span>();

		public SpannableStringBuilder()
		{
		}

		public SpannableStringBuilder(ICharSequence text)
		{
			Replace(0, 0, text);
		}

		public SpannableStringBuilder(string text)
		{
			Replace(0, 0, text);
		}

		// The text view that watches this text for changes
		internal TextView Watcher { get; set; }

		// The selection, or -1 when there is none
		internal int SelectionStart { get; private set; } = -1;

		internal int SelectionEnd { get; private set; } = -1;

		public char CharAt(int index)
		{
			return m_text[index];
		}

		public int Length()
		{
			return m_text.Length;
		}

		public override string ToString()
		{
			return m_text.ToString();
		}

		public SpannableStringBuilder Append(char text)
		{
			return Append(text.ToString());
		}

		public SpannableStringBuilder Append(string text)
		{
			Replace(Length(), Length(), text);
			return this;
		}

		public SpannableStringBuilder Append(ICharSequence text)
		{
			Replace(Length(), Length(), text);
			return this;
		}

		public IEditable Insert(int where, string text)
		{
			return Replace(where, where, text);
		}

		public IEditable Delete(int st, int en)
		{
			return Replace(st, en, "");
		}

		public IEditable Replace(int st, int en, string source)
		{
			Change(st, en, source ?? "", null);
			return this;
		}

		// The source's spans come along (the same span objects), unless already in this text
		public IEditable Replace(int st, int en, ICharSequence source)
		{
			Change(st, en, source?.ToString() ?? "", source as ISpanned);
			return this;
		}

		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			SetSpan(what, start, end, (int)flags);
		}

		public void RemoveSpan(Java.Lang.Object what)
		{
			m_spans.RemoveAll(span => span.What == what);
		}

		public int GetSpanStart(Java.Lang.Object tag)
		{
			return m_spans.FirstOrDefault(span => span.What == tag)?.Start ?? -1;
		}

		public int GetSpanEnd(Java.Lang.Object tag)
		{
			return m_spans.FirstOrDefault(span => span.What == tag)?.End ?? -1;
		}

		// In order of their starts
		public Java.Lang.Object[] GetSpans(int start, int end, Class type)
		{
			return m_spans.Where(span => span.Start <= end && span.End >= start
					&& (span.Start == span.End || start == end || (span.Start != end && span.End != start))
					&& type.IsInstance(span.What))
				.OrderBy(span => span.Start).Select(span => span.What).ToArray();
		}

		internal void SetSelection(int start, int end)
		{
			if (start < 0 || end < start || end > Length())
			{
				throw new IndexOutOfRangeException("setSelection " + start + ", " + end + " out of 0.." + Length());
			}
			SelectionStart = start;
			SelectionEnd = end;
		}

		private void SetSpan(Java.Lang.Object what, int start, int end, int flags)
		{
			if (start < 0 || end < start || end > Length())
			{
				throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") is out of 0.." + Length());
			}
			if (flags == (int)SpanTypes.ExclusiveExclusive && start == end)
			{
				return;
			}
			Span span = m_spans.FirstOrDefault(s => s.What == what);
			if (span == null)
			{
				m_spans.Add(span = new Span { What = what });
			}
			span.Start = start;
			span.End = end;
			span.Flags = flags;
		}

		// st..en becomes text, with the watcher told before and after, as SpannableStringBuilder.replace
		private void Change(int st, int en, string text, ISpanned source)
		{
			if (st < 0 || en < st || en > Length())
			{
				throw new IndexOutOfRangeException("replace (" + st + " ... " + en + ") is out of 0.." + Length());
			}
			int before = en - st;
			if (before == 0 && text.Length == 0)
			{
				return;
			}
			Watcher?.SendBeforeTextChanged(this, st, before, text.Length);
			int selectionStart = SelectionStart;
			int selectionEnd = SelectionEnd;
			if (before > 0)
			{
				// Exclusive-exclusive spans inside the replaced text would be left empty
				m_spans.RemoveAll(span => span.Flags == (int)SpanTypes.ExclusiveExclusive && span.Start >= st && span.Start < en && span.End <= en
					&& (text.Length == 0 || span.Start > st || span.End < en));
			}
			m_text.Remove(st, before).Insert(st, text);
			foreach (Span span in m_spans)
			{
				span.Start = Moved(span.Start, st, en, text.Length, ((span.Flags >> 4) & 3) == Point);
				span.End = Moved(span.End, st, en, text.Length, (span.Flags & 3) == Point);
			}
			if (SelectionStart >= 0)
			{
				// A selection inside replaced text keeps its place relative to the new text
				SelectionStart = Moved(selectionStart, st, en, text.Length, true);
				SelectionEnd = Moved(selectionEnd, st, en, text.Length, true);
				if (before > 0 && text.Length > 0)
				{
					SelectionStart = selectionStart > st && selectionStart < en ? st + (selectionStart - st) * text.Length / before : SelectionStart;
					SelectionEnd = selectionEnd > st && selectionEnd < en ? st + (selectionEnd - st) * text.Length / before : SelectionEnd;
				}
			}
			if (source != null)
			{
				var builder = source as SpannableStringBuilder;
				foreach (Java.Lang.Object what in source.GetSpans(0, source.Length(), Class.FromType(typeof(Java.Lang.Object))).Where(what => GetSpanStart(what) < 0))
				{
					int flags = builder?.m_spans.First(span => span.What == what).Flags ?? (int)SpanTypes.ExclusiveExclusive;
					SetSpan(what, st + source.GetSpanStart(what), st + source.GetSpanEnd(what), flags);
				}
			}
			Watcher?.SendTextChanged(this, st, before, text.Length);
		}

		// Where a span's start or end goes when st..en is replaced by text of a length
		private static int Moved(int offset, int st, int en, int length, bool point)
		{
			if (offset < st)
			{
				return offset;
			}
			if (offset > en)
			{
				return offset + length - (en - st);
			}
			if (offset == st && (st < en || !point))
			{
				return st;
			}
			return point || offset == en ? st + length : st;
		}

		private sealed class Span
		{
			public Java.Lang.Object What;
			public int Start;
			public int End;
			public int Flags;
		}
	}

	// Changes what an edit puts into a text view: returns the text to use, or null to keep it
	public interface IInputFilter
	{
		ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
	}

	// Keeps a text to at most Max characters
	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		public InputFilterLengthFilter(int max)
		{
			Max = max;
		}

		public int Max { get; }

		public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			int keep = Max - (dest.Length() - (dend - dstart));
			if (keep >= end - start)
			{
				return null;
			}
			return new SpannableStringBuilder(source.ToString().Substring(start, Math.Max(0, keep)));
		}
	}

	public static class Selection
	{
		public static int GetSelectionStart(ICharSequence text)
		{
			return (text as SpannableStringBuilder)?.SelectionStart ?? -1;
		}
	}

	public class TextPaint : Android.Graphics.Paint
	{
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(ICharSequence text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public ICharSequence Text { get; }

		public int Start { get; }

		public int BeforeCount { get; }

		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable)
		{
			Editable = editable;
		}

		public IEditable Editable { get; }
	}
}
