/*
 * An ImageView that measures itself to span its parent's longer dimension and sizes the other
 * dimension to keep the image's aspect ratio. The image size is taken from the drawable at
 * construction and from every non-null bitmap or drawable set later. Until that size is known,
 * ordinary ImageView measuring applies.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;

namespace CustomUIElements
{
	public class StretchedImageView : ImageView
	{
		private int m_iImageWidth;
		private int m_iImageHeight;

		public StretchedImageView (Context context) : base (context)
		{
		}

		public StretchedImageView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			SetDrawableDimensions ();
		}

		public StretchedImageView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			SetDrawableDimensions ();
		}

		public StretchedImageView (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
			SetDrawableDimensions ();
		}

		/// <summary>
		/// Reads the intrinsic size of any drawable already present when the view is constructed.
		/// </summary>
		private void SetDrawableDimensions()
		{
			if (this.Drawable != null) {
				m_iImageWidth = Drawable.IntrinsicWidth;
				m_iImageHeight = Drawable.IntrinsicHeight;
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			if (m_iImageWidth == 0 || m_iImageHeight == 0) {
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
				return;
			}

			// Only the spec sizes are used, whatever their modes. Example: a 1080 by 1920 parent
			// and a 400 by 300 image take the taller branch, so the height becomes 1920 less
			// vertical padding and the width becomes 400 times 6.4, that is 2560, less horizontal
			// padding. The ratio uses the parent size before padding is removed.
			int parentHeight = Android.Views.View.MeasureSpec.GetSize(heightMeasureSpec);
			int parentWidth = Android.Views.View.MeasureSpec.GetSize(widthMeasureSpec);
			int iResultWidth, iResultHeight;
			// Need to stretch to fill the screen of either parentHeight or parentWidth
			if (parentHeight > parentWidth) {
				iResultHeight = parentHeight - this.PaddingTop - this.PaddingBottom;
				float ratio = (float) parentHeight / (float) m_iImageHeight;
				iResultWidth = (int) (m_iImageWidth * ratio) - this.PaddingLeft - this.PaddingRight;
			} else {
				iResultWidth = parentWidth - this.PaddingLeft - this.PaddingRight;
				float ratio = (float) parentWidth / (float) m_iImageWidth;
				iResultHeight = (int) (m_iImageHeight * ratio) - this.PaddingTop - this.PaddingBottom;
			}

			SetMeasuredDimension (iResultWidth, iResultHeight);
		}

		/// <summary>
		/// Recording the bitmap's size lets the next measure pass use it; a null bitmap keeps the
		/// previous size.
		/// </summary>
		public override void SetImageBitmap(Bitmap bm)
		{
			base.SetImageBitmap (bm);
			// Set the dimensions of the image as these are used to calculate scaling
            if (bm != null)
            {
				m_iImageWidth = bm.Width;
                m_iImageHeight = bm.Height;
            }
		}

		public override void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
		{
			base.SetImageDrawable (drawable);
			// Set the dimensions of the image as these are used to calculate scaling
            if (drawable != null)
            {
				m_iImageWidth = drawable.IntrinsicWidth;
				m_iImageHeight = drawable.IntrinsicHeight;
			}
        }
	}
}
