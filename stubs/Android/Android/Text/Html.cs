// Stand-in for Android.Text.Html, FromHtmlOptions, SpannableString and InputTypes of Mono.Android.
// Html.FromHtml reads the tags a message uses, as Android's legacy mode does: <b>/<strong>,
// <i>/<em>, <u>, <a href>, <font color>, <br>, and block tags (<p>, <div>, <li>, headings) that end
// in blank lines; entities are decoded and other tags dropped.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Text.Style;

namespace Android.Text
{
	public static class Html
	{
		private static readonly Regex s_tokens = new Regex(@"<(/?)([a-zA-Z0-9]+)([^>]*)>|([^<]+)", RegexOptions.Compiled);

		public static ISpanned FromHtml(string source, FromHtmlOptions flags)
		{
			var text = new SpannableStringBuilder();
			var open = new Stack<(string Tag, int Start, Java.Lang.Object Span)>();
			foreach (Match match in s_tokens.Matches(source ?? ""))
			{
				if (match.Groups[4].Success)
				{
					text.Append(Regex.Replace(WebUtility.HtmlDecode(match.Groups[4].Value), @"\s+", " "));
					continue;
				}
				string tag = match.Groups[2].Value.ToLowerInvariant();
				bool closing = match.Groups[1].Length > 0;
				if (tag == "br")
				{
					text.Append("\n");
				}
				else if (tag == "p" || tag == "div" || tag == "li" || tag == "ul" || tag == "ol" || (tag.Length == 2 && tag[0] == 'h' && char.IsDigit(tag[1])))
				{
					EndBlock(text, tag == "p" ? 2 : 1);
				}
				else if (!closing)
				{
					Java.Lang.Object span = SpanFor(tag, match.Groups[3].Value);
					if (span != null)
					{
						open.Push((tag, text.Length(), span));
					}
				}
				else
				{
					foreach ((string Tag, int Start, Java.Lang.Object Span) entry in open)
					{
						if (entry.Tag == tag)
						{
							var rest = new Stack<(string, int, Java.Lang.Object)>();
							while (open.Peek().Tag != tag)
							{
								rest.Push(open.Pop());
							}
							open.Pop();
							text.SetSpan(entry.Span, entry.Start, text.Length(), SpanTypes.ExclusiveExclusive);
							while (rest.Count > 0)
							{
								open.Push(rest.Pop());
							}
							break;
						}
					}
				}
			}
			return text;
		}

		// A block ends in as many new lines as it needs, none at the start of the text
		private static void EndBlock(SpannableStringBuilder text, int lines)
		{
			string s = text.ToString();
			int have = s.Length - s.TrimEnd('\n').Length;
			if (s.Length > 0)
			{
				for (int i = have; i < lines; i++)
				{
					text.Append("\n");
				}
			}
		}

		private static Java.Lang.Object SpanFor(string tag, string attributes)
		{
			switch (tag)
			{
				case "b":
				case "strong":
					return new StyleSpan(TypefaceStyle.Bold);
				case "i":
				case "em":
					return new StyleSpan(TypefaceStyle.Italic);
				case "u":
					return new UnderlineSpan();
				case "a":
					Match href = Regex.Match(attributes, "href\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
					return new URLSpan(WebUtility.HtmlDecode(href.Groups[1].Value));
				case "font":
					Match color = Regex.Match(attributes, "color\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
					try
					{
						return color.Success ? new ForegroundColorSpan(Color.ParseColor(color.Groups[1].Value)) : null;
					}
					catch (ArgumentException)
					{
						return null;
					}
				default:
					return null;
			}
		}
	}

	public enum FromHtmlOptions
	{
		ModeLegacy = 0,
		ModeCompact = 63
	}

	// Text with spans; here it may also be edited
	public class SpannableString : SpannableStringBuilder
	{
		public SpannableString(string source)
		{
			Append(source ?? "");
		}

		public SpannableString(Java.Lang.ICharSequence source) : base(source)
		{
		}
	}

	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		ClassDatetime = 4,
		TextFlagCapSentences = 16384,
		TextFlagMultiLine = 131072,
		TextVariationPassword = 128,
		NumberFlagSigned = 4096,
		NumberFlagDecimal = 8192
	}
}
