/*
 * Converts edited styled text back into the HTML subset that HtmlText reads, as one string wrapped
 * in <p>. GetHtml walks every character and uses StartTag to open tags for bold, italic,
 * superscript and subscript spans. It uses EndTag to close a tag once its span no longer covers
 * the position, and it escapes the characters that HtmlText decodes as entities. Newlines and tabs
 * go to NewLineFound and TabFound, which recognise HtmlText's list markers ("\t•\t", "\t1.\t",
 * "\t12.\t"), skip them and emit ul, ol and li tags. Open tags are tracked in local flags passed
 * by reference.
 */
using System;
using System.Text.RegularExpressions;

using Android.Content.Res;
using Android.Text;
using Android.Text.Style;

namespace CustomUIElements
{
    public class HtmlTextBuilder
    {
        /// <summary>
        /// Digit count of the number marker that GetBulletingTypeAtCurrentPos found last. TabFound
        /// reads it right after that call, so no other call to the check may come in between.
        /// </summary>
        private static int m_iGetBulletingTypeNumberDigits;

        public enum BulletingType
        {
            None,
            Bullet,
            Number
        }

        private HtmlTextBuilder()
        {
        }

        public static string GetHtml(IEditable str)
        {
            string html = "<p>";

            // These flags record which tags are open in the output so far; the bTagNow flags below
            // record which styles cover the current position.
            bool bTagOpenBold = false;
            bool bTagOpenItalic = false;
            bool bTagOpenSuperscript = false;
            bool bTagOpenSubscript = false;
            bool bTagOpenUl = false;
            bool bTagOpenOl = false;
            bool bTagNowBold;
            bool bTagNowItalic;
            bool bTagNowSuperscript;
            bool bTagNowSubscript;
            char c;

            // Each character is processed in three steps: open the tags whose spans cover it,
            // close the tags that no longer cover it, then emit the character. The loop index may
            // jump forward over list markers. A last pass past the end closes the styles that
            // ended before the last character.
            for (int i = 0; i <= str.Length(); i++)
            {
                Java.Lang.Object[] charObjs = str.GetSpans(i, i, Java.Lang.Class.FromType(typeof(CharacterStyle)));
                bTagNowBold = false;
                bTagNowItalic = false;
                bTagNowSuperscript = false;
                bTagNowSubscript = false;
                foreach (Java.Lang.Object span in charObjs)
                {
                    CharacterStyle cs = span as CharacterStyle;
                    if (cs != null)
                    {
                        StyleSpan ss = cs as StyleSpan;
                        if (ss != null)
                        {
                            if (ss.Style == Android.Graphics.TypefaceStyle.Bold)
                            {
                                StartTag(ref bTagNowBold, ref bTagOpenBold, ref html, "<strong>");
                            }
                            if (ss.Style == Android.Graphics.TypefaceStyle.Italic)
                            {
                                StartTag(ref bTagNowItalic, ref bTagOpenItalic, ref html, "<em>");
                            }
                        }
                        if (cs is SuperscriptSpan)
                        {
                            StartTag(ref bTagNowSuperscript, ref bTagOpenSuperscript, ref html, "<sup>");
                        }
                        if (cs is SubscriptSpan)
                        {
                            StartTag(ref bTagNowSubscript, ref bTagOpenSubscript, ref html, "<sub>");
                        }
                    }
                }
                
                if (!bTagNowBold && bTagOpenBold)
                {
                    EndTag(ref bTagOpenBold, ref html, "</strong>");
                }
                if (!bTagNowItalic && bTagOpenItalic)
                {
                    EndTag(ref bTagOpenItalic, ref html, "</em>");
                }
                if (!bTagNowSuperscript && bTagOpenSuperscript)
                {
                    EndTag(ref bTagOpenSuperscript, ref html, "</sup>");
                }
                if (!bTagNowSubscript && bTagOpenSubscript)
                {
                    EndTag(ref bTagOpenSubscript, ref html, "</sub>");
                }
                // The extra pass at the end only closes styles, since there is no character to
                // emit.
                if (i == str.Length())
                {
                    break;
                }


                c = str.CharAt(i);
                if (c == '\n')
                {
                    // NewLineFound leaves i on the newline, so the newline itself is still written
                    // below, after any <br />.
                    NewLineFound(ref i, ref html, str, ref bTagOpenUl, ref bTagOpenOl);
                }
                else if (c == '\t')
                {
                    // TabFound moves i past a list marker to the first character of the item; a
                    // plain tab leaves i unchanged and is written as it is.
                    TabFound(ref i, ref html, str, ref bTagOpenUl, ref bTagOpenOl);
                }

                // If a marker ends the text, i reaches the length here, so nothing is written and
                // the next increment ends the loop without the closing pass.
                if (i < str.Length())// Just check the length as we have already brought i forward
                {
                    c = str.CharAt(i);
                    // Each entity written here is one that HtmlText decodes; any other character
                    // is copied unchanged.
                    switch (c)
                    {
                        case '&':
                            html += "&amp;";
                            break;
                        case '£':
                            html += "&pound;";
                            break;
                        case '€':
                            html += "&euro;";
                            break;
                        case '¥':
                            html += "&yen;";
                            break;
                        case '¢':
                            html += "&cent;";
                            break;
                        case '×':
                            html += "&times;";
                            break;
                        case '÷':
                            html += "&divide;";
                            break;
                        case '"':
                            html += "&quot;";
                            break;
                        case '>':
                            html += "&gt;";
                            break;
                        case '<':
                            html += "&lt;";
                            break;
                        default:
                            html += str.CharAt(i);
                            break;
                    }
                }
            }

            // Styles and lists still open when the text ends are closed here, before the closing
            // </p>.
            if (bTagOpenBold)
            {
                html += "</strong>";
            }
            if (bTagOpenItalic)
            {
                html += "</em>";
            }
            if (bTagOpenSuperscript)
            {
                html += "</sup>";
            }
            if (bTagOpenSubscript)
            {
                html += "</sub>";
            }
            if (bTagOpenUl)
            {
                html += "</ul>";
            }
            if (bTagOpenOl)
            {
                html += "</ol>";
            }

            html += "</p>";

            return html;
        }

        /// <summary>
        /// Closes any open list unless the next character is a tab, which may start another item,
        /// and writes &lt;br /&gt; unless a list marker follows. For example, "a\n\t•\tb" gives
        /// "&lt;p&gt;a\n&lt;ul&gt;&lt;li&gt;b&lt;/ul&gt;&lt;/p&gt;".
        /// </summary>
        private static void NewLineFound(ref int i, ref string sHtml, IEditable str, ref bool bBullet, ref bool bNumber)
        {
			//only if it is the last new line we are going to see then close the stack
			if (i == str.Length()-1 || str.CharAt(i+1) != '\t') {
				if (bBullet) {
					sHtml += "</ul>";
					bBullet = false;
				}
				if (bNumber) {
					sHtml += "</ol>";
					bNumber = false;
				}
			}

            // At the last character i+1 equals the length, which fails every bounds check, so a
            // trailing newline always gets a <br />.
            if (GetBulletingTypeAtCurrentPos(str, i+1) == BulletingType.None)
            {
                sHtml += "<br />";
            }
        }

        /// <summary>
        /// Looks for a marker that starts at the tab itself. A bullet marker skips its three
        /// characters and opens a ul if none is open, closing an open ol first.
        /// </summary>
        private static void TabFound(ref int i, ref string sHtml, IEditable str, ref bool bBullet, ref bool bNumber)
        {
            BulletingType bulletingType = GetBulletingTypeAtCurrentPos(str, i);

            if (bulletingType == BulletingType.Bullet)
            {
                i += 3;
                if (bBullet)
                {
                    sHtml += "<li>";
                }
                else
                {
                    if (bNumber)
                    {
                        sHtml += "</ol>";
                        bNumber = false;
                    }
                    sHtml += "<ul><li>";
                    bBullet = true;
                }
            }
            else if (bulletingType == BulletingType.Number)
            {
                // A number marker is the tab, the digits, the dot and the tab, so one digit skips
                // 4 characters and two digits skip 5.
                StartNumbering(ref i, ref sHtml, ref bBullet, ref bNumber, m_iGetBulletingTypeNumberDigits + 3);
            }
        }

        /// <summary>
        /// Advances i past the marker, then either adds another li to the open ol or closes an open
        /// ul and starts a new ol.
        /// </summary>
        private static void StartNumbering(ref int i, ref string sHtml, ref bool bBullet, ref bool bNumber, int iCharsToMove)
        {
            i += iCharsToMove;
            if (bNumber)
            {
                sHtml += "<li>";
            }
            else
            {
                if (bBullet)
                {
                    sHtml += "</ul>";
                    bBullet = false;
                }
                sHtml += "<ol><li>";
                bNumber = true;
            }
        }

        /// <summary>
        /// Always marks the style as present at this character but writes the opening tag only when
        /// the tag is not already open, so a run of styled characters opens one tag.
        /// </summary>
        private static void StartTag(ref bool bTagNow, ref bool bTag, ref string sHtml, string sTag)
        {
            bTagNow = true;
            if (!bTag)
            {
                sHtml += sTag;
                bTag = true;
            }
        }

        /// <summary>
        /// Inserts the closing tag before the last character emitted: before the whole entity
        /// (&amp;amp;) or line break (&lt;br /&gt; and newline) that wrote it, and before any tag
        /// opened at the current character. That character ended the styled run, because the style
        /// was found absent only after it was appended.
        /// </summary>
        private static void EndTag(ref bool bTag, ref string sHtml, string sTag)
        {
            bTag = false;
            Match lastEmitted = Regex.Match(sHtml, "(&[a-z]+;|(<br />)?\n|[^>])(<[^>]*>)*\\z");
            sHtml = sHtml.Insert(lastEmitted.Index, sTag);
        }

        /// <summary>
        /// Each test checks the bounds before reading, so every read stays inside the text: a
        /// bullet marker needs 3 characters from iPtr and a number marker 4 or 5. Only the tabs,
        /// the bullet and the dot are compared, and a number with three or more digits gives None.
        /// </summary>
        private static BulletingType GetBulletingTypeAtCurrentPos(IEditable str, int iPtr)
        {
            if ((iPtr < (str.Length() - 2)) && (str.CharAt(iPtr) == '\t') && ((str.CharAt(iPtr + 1) == '•')) && (str.CharAt(iPtr + 2) == '\t'))
            {
                return BulletingType.Bullet;
            }
            else
            {
                if ((iPtr < (str.Length() - 3)) && (str.CharAt(iPtr) == '\t') && ((str.CharAt(iPtr + 2)) == '.') && (str.CharAt(iPtr + 3) == '\t'))
                {
                    m_iGetBulletingTypeNumberDigits = 1;
                    return BulletingType.Number;
                }
                else
                {
                    if ((iPtr < (str.Length() - 4)) && (str.CharAt(iPtr) == '\t') && ((str.CharAt(iPtr + 3)) == '.') && (str.CharAt(iPtr + 4) == '\t'))
                    {
                        m_iGetBulletingTypeNumberDigits = 2;
                        return BulletingType.Number;
                    }
                    else
                    {
                        return BulletingType.None;
                    }
                }
            }
        }
    }
}
