/*
 * Draws a text label over a ProgressBar, right-aligned and placed just below the vertical middle.
 * Each constructor loads the progress drawable from a resource and sets the text colour to dark
 * gray. Callers then set Text, Colour or TextSize, or call SetTextColour to pick light gray for
 * dark mode. OnDraw first draws the base bar, then draws the label on top, but only when Text is
 * not empty.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace CustomUIElements
{
    public class TextProgressBar : ProgressBar
    {
        private readonly Context mContext;
        private string m_sText = "";
        private Color m_color = Color.DarkGray;
        /// <summary>
        /// This size is in density-independent units. OnDraw multiplies it by the screen density,
        /// so 22 on a density-2 screen draws at 44 pixels.
        /// </summary>
        private float m_fTextSize = 22;

        public TextProgressBar(Context context) : base(context)
        {
            InitialiseDrawable();
            mContext = context;
        }

        public TextProgressBar(Context context, IAttributeSet attr) : base(context, attr)
        {
            InitialiseDrawable();
            mContext = context;
        }

        public TextProgressBar(Context context, IAttributeSet attr, int iDefStyle) : base(context, attr, iDefStyle)
        {
            InitialiseDrawable();
            mContext = context;
        }

        private void InitialiseDrawable()
        {
            Drawable drawable = AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.progressbarstates, null);
            ProgressDrawable = drawable;
            m_color = Color.DarkGray;
        }

        public void SetTextColour(bool isDarkMode)
        {
            if (isDarkMode)
            {
                m_color = Color.LightGray;
            }
            else
            {
                m_color = Color.DarkGray;
            }
        }

        public string Text
        {
            get => m_sText;
            set => m_sText = value;
        }

        public Color Colour
        {
            get => m_color;
            set => m_color = value;
        }

        public float TextSize
        {
            get => m_fTextSize;
            set => m_fTextSize = value;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (m_sText != "")
            {
                Paint textPaint = new Paint
                {
                    AntiAlias = true,
                    Color = m_color,
                    TextSize = m_fTextSize * Resources.DisplayMetrics.Density
                };

                Rect textBounds = new Rect();
                textPaint.GetTextBounds(m_sText, 0, m_sText.Length, textBounds);

                // The text's right edge ends PaddingLeft pixels in from the view's right edge. For
                // example, a width of 300, text 100 wide and padding 10 give x = 190.
                int textWidth = textBounds.Width() + this.PaddingLeft;
                int x = Width - textWidth;
                // y is the text baseline, set one text height below the centre, so the text fills
                // the band just under the middle of the bar.
                int y = (Height / 2) + textBounds.Height();

                canvas.DrawText(m_sText, x, y, textPaint);
            }
        }
    }
}
