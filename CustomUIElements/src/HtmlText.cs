/*
 * Turns a small HTML subset into a styled Android string in one forward pass. FromHtml repeatedly
 * calls GetNextElement, which reads one element starting at the current index and leaves it in the
 * shared static s_ctPassed. An element is a tag up to '>', an entity up to ';' (both read through
 * GetDelimitedString), or a single character. A style tag records the builder length when it opens
 * and sets a span from there when it closes. List tags write the tab-separated markers that
 * HtmlTextBuilder reads back, and all parsing state is static and shared between calls.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;

namespace CustomUIElements
{
	public class HtmlText
	{
		private class CharType
		{
			public ElementType ElementType { get; set; }

			public string DataTag { get; set; }

			public string DataEscape { get; set; }

			public char DataChar { get; set; }
		}

		private enum ElementType
		{
			CHAR,
			TAG,
			ESCAPE
		}

		/// <summary>
		/// Holds the element last read by GetNextElement and is overwritten on each call, so
		/// FromHtml must use it before reading the next one.
		/// </summary>
		private static CharType s_ctPassed = new CharType();
		
		private static int s_iStrongStart = 0;
		
		private static int s_iEmStart = 0;
		
		private static int s_iSubStart = 0;
		
		private static int s_iSupStart = 0;
		
		/// <summary>
		/// Number for the next ordered-list item; each ol tag sets it back to 1.
		/// </summary>
		private static int s_iOlNumber = 0;
		
		private static bool s_bLiIsUl = false;
		
		/// <summary>
		/// A li writes a marker only while this is set, so a li outside ul or ol adds nothing.
		/// </summary>
		private static bool s_bInAList = false;
		
		private HtmlText()
		{
		}

		public static ISpanned FromHtml(string sSource)
		{
			SpannableStringBuilder sb = new SpannableStringBuilder();
			if (sSource == null)
			{
				return sb;
			}

			int i = 0;
			s_iStrongStart = s_iEmStart = s_iSubStart = s_iSupStart = 0;

			// Parsing stops at the end of the source, or when a '<' or '&' has no closing
			// delimiter, so everything after an unclosed tag or entity is dropped: "a<b" yields
			// "a".
			while (GetNextElement(sSource, ref i))
			{
				if (s_ctPassed.ElementType == ElementType.TAG)
				{
					// Tags match only as whole strings, so a tag with attributes such as "p
					// class=x" hits no case and is ignored, like any unknown tag.
					switch (s_ctPassed.DataTag.ToLower())
					{
						case "p":
							break;
						case "/p":
							break;
						case "br":
						case "br/":
						case "br /":
							sb.Append('\n');
							break;
						case "b":
						case "strong":
							s_iStrongStart = sb.Length();
							break;
						case "/b":
						case "/strong":
							// A closing tag with no opener in this call styles from the start.
							sb.SetSpan(new StyleSpan(TypefaceStyle.Bold), s_iStrongStart, sb.Length(), SpanTypes.ExclusiveExclusive);
							break;
						case "i":
						case "em":
							s_iEmStart = sb.Length();
							break;
						case "/i":
						case "/em":
							sb.SetSpan(new StyleSpan(TypefaceStyle.Italic), s_iEmStart, sb.Length(), SpanTypes.ExclusiveExclusive);
							break;
						case "sub":
							s_iSubStart = sb.Length();
							break;
						case "/sub":
							sb.SetSpan(new SubscriptSpan(), s_iSubStart, sb.Length(), SpanTypes.ExclusiveExclusive);
							break;
						case "sup":
							s_iSupStart = sb.Length();
							break;
						case "/sup":
							sb.SetSpan(new SuperscriptSpan(), s_iSupStart, sb.Length(), SpanTypes.ExclusiveExclusive);
							break;
						case "ul":
							s_bLiIsUl = true;
							s_bInAList = true;
							break;
						case "ol":
							s_bLiIsUl = false;
							s_iOlNumber = 1;
							s_bInAList = true;
							break;
						case "/ul":
							s_bInAList = false;
							break;
						case "/ol":
							s_bInAList = false;
							break;
						case "li":
							if (s_bInAList)
							{
								// The marker is the format HtmlTextBuilder recognises: a newline,
								// a tab, then "•" or the number and a dot, then another tab; the
								// third ordered item gives "\n\t3.\t".
								sb.Append("\n\t");
								if (!s_bLiIsUl)
								{
									sb.Append(s_iOlNumber++ + ".\t");
								}
								else
								{
									sb.Append("•\t");
								}
							}
							break;
					}
				}
				else if (s_ctPassed.ElementType == ElementType.ESCAPE)
				{
					// Only named entities are handled; unknown names and numeric forms such as
					// "#39" append nothing.
					switch (s_ctPassed.DataEscape.ToLower())
					{
						case "quot":
							sb.Append("\"");
							break;
						case "nbsp":
							sb.Append(" ");
							break;
						case "euro":
							sb.Append("€");
							break;
						case "amp":
							sb.Append("&");
							break;
						case "lt":
							sb.Append("<");
							break;
						case "gt":
							sb.Append(">");
							break;
						case "pound":
							sb.Append("£");
							break;
						case "yen":
							sb.Append("¥");
							break;
						case "cent":
							sb.Append("¢");
							break;
						case "copy":
							sb.Append("©");
							break;
						case "reg":
							sb.Append("®");
							break;
						case "ntilde":
							sb.Append("ñ");
							break;
						case "szlig":
							sb.Append("ß");
							break;
						case "frac14":
							sb.Append("¼");
							break;
						case "frac12":
							sb.Append("½");
							break;
						case "frac34":
							sb.Append("¾");
							break;
						case "times":
							sb.Append("×");
							break;
						case "divide":
							sb.Append("÷");
							break;
					}
				}
				else if (s_ctPassed.DataChar != '\n')
				{
					// Newlines in the source are dropped, so line breaks come only from br and li.
					sb.Append(s_ctPassed.DataChar);
				}
			}

			return sb;
		}

		/// <summary>
		/// Returns false at the end of the input or on an unclosed tag or entity. Otherwise it
		/// fills s_ctPassed and leaves the index just after the element.
		/// </summary>
		private static bool GetNextElement(String sSource, ref int iSourcePos)
		{
			if (iSourcePos >= sSource.Length)
			{
				return false;
			}

			char c = sSource[iSourcePos++];

			if (c == '<')
			{
				s_ctPassed.ElementType = ElementType.TAG;
				s_ctPassed.DataTag = GetDelimitedString(sSource, ref iSourcePos, '>');
				if (s_ctPassed.DataTag == null)
				{
					return false;
				}
			}
			else if (c == '&')
			{
				s_ctPassed.ElementType = ElementType.ESCAPE;
				s_ctPassed.DataEscape = GetDelimitedString(sSource, ref iSourcePos, ';');
				if (s_ctPassed.DataEscape == null)
				{
					return false;
				}
			}
			else
			{
				s_ctPassed.ElementType = ElementType.CHAR;
				s_ctPassed.DataChar = c;
			}

			return true;
		}

		/// <summary>
		/// Collects characters from the index up to the delimiter and moves the index past it; for
		/// example, "&lt;br&gt;" read from index 1 gives "br" with the index at 4. Returns null if
		/// the index is already at the end or the end comes before the delimiter.
		/// </summary>
		private static string GetDelimitedString(String sSource, ref int iSourcePos, char cDelimeter)
		{
			String dataTagBuilder = "";
			if (iSourcePos >= sSource.Length)
			{
				return null;
			}
			while (sSource[iSourcePos] != cDelimeter)
			{
				dataTagBuilder += sSource[iSourcePos++];
				
				if (iSourcePos >= sSource.Length)
				{
					return null;
				}
			}
			iSourcePos++;

			return dataTagBuilder;
		}
	}
}
