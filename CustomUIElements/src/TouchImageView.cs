/*
 * A zoomable, pannable ImageView that draws through its own matrix. Each measure pass fits the
 * image inside the view, centres it and resets the zoom. fSaveScale holds the zoom as a multiplier
 * over that fitted size, kept between minScale and maxScale. The touch handler gives each event to
 * the pinch and double-tap detectors, whose listeners call DoScaling, then pans on drag within the
 * right and bottom limits and treats a nearly still press as a click.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CustomUIElements
{
    public class TouchImageView : ImageView
    {
        private class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            private TouchImageView m_parent;
            public ScaleListener(TouchImageView parent)
            {
                m_parent = parent;
            }

            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                m_parent.mode = ZOOM;
                return true;
            }

            /// <summary>
            /// Passes an absolute target scale: a saved scale of 1.5 with a gesture factor of 1.1
            /// asks for 1.65.
            /// </summary>
            public override bool OnScale(ScaleGestureDetector detector)
            {
                m_parent.DoScaling(m_parent.fSaveScale * detector.ScaleFactor, detector.FocusX, detector.FocusY);
                return true;
            }
        }

        private class DoubleTapListener : GestureDetector.SimpleOnGestureListener
        {
            private TouchImageView m_parent;

            public DoubleTapListener(TouchImageView parent)
            {
                m_parent = parent;
            }

            /// <summary>
            /// Toggles between the extremes: at minScale it zooms to maxScale, and at any larger
            /// zoom it returns to minScale, which recentres the image.
            /// </summary>
            public override bool OnDoubleTap(MotionEvent e)
            {
                float fScaleTo = m_parent.maxScale;
                if (m_parent.fSaveScale > m_parent.minScale)
                {
                    fScaleTo = m_parent.minScale;
                }
                m_parent.DoScaling(fScaleTo, e.GetX(), e.GetY());
                return true;
            }

        }

		// these matrices will be used to move and zoom image
		private Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();
		
		// we can be in one of these 3 states
		const int NONE = 0;
		const int DRAG = 1;
		const int ZOOM = 2;
		private int mode = NONE;
		
		// remember some things for zooming
		private PointF last = new PointF();
		private PointF start = new PointF();
        /// <summary>
        /// Zoom bounds, as multiples of the fitted size.
        /// </summary>
        private float minScale = 1f;
        private float maxScale = 3f;
        private float[] m;
        private Context m_context;

        /// <summary>
        /// Half the empty margin left on each axis when the image is fitted, in view pixels.
        /// </summary>
        private float redundantXSpace; 
		private float redundantYSpace;
		
		private float width; 
		private float height;
		private float m_fScale;
        /// <summary>
        /// Current zoom over the fitted size; 1 means fitted.
        /// </summary>
        private float fSaveScale = 1f;
		/// <summary>
		/// A press that ends less than 3 pixels from where it began on both axes counts as a click.
		/// </summary>
		const int CLICK = 3;
		/// <summary>
		/// How far the translation may go negative: the zoomed image's width or height minus the
		/// view's, so x is kept between -right and 0.
		/// </summary>
		private float right;
		private float bottom;
		/// <summary>
		/// The image's on-screen size at the fitted scale.
		/// </summary>
		private float origWidth;
		private float origHeight;
		private float bmWidth;
		private float bmHeight;
		
		private ScaleGestureDetector mScaleDetector;
		
		private GestureDetector m_DoubleTapGestureDetector;

		public TouchImageView (Context context) : base (context)
        {
			SharedConstructing(context);
		}
        
        public TouchImageView (Context context, IAttributeSet attrs) : base (context, attrs)
        {
            SharedConstructing(context);
		}
		
		private void SharedConstructing (Context context)
		{
			this.Clickable = true;
			
			mScaleDetector = new ScaleGestureDetector (context, new ScaleListener(this));
			m_DoubleTapGestureDetector = new GestureDetector(context, new DoubleTapListener(this));
			m_context = context;

			matrix.SetTranslate (1f, 1f);
			m = new float[9];
			ImageMatrix = matrix;
			// The matrix scale type is needed for ImageMatrix to be drawn as given.
			SetScaleType (ScaleType.Matrix);

			Touch += delegate(object sender, TouchEventArgs e) {
				MotionEvent mEvent = e.Event;

				// Both detectors see every event first, so a pinch can set mode to ZOOM before the
				// drag handling below runs.
				mScaleDetector.OnTouchEvent (mEvent);

                m_DoubleTapGestureDetector.OnTouchEvent(mEvent);

                matrix.GetValues(m);
				float x = m [Android.Graphics.Matrix.MtransX];
				float y = m [Android.Graphics.Matrix.MtransY];
				PointF curr = new PointF (mEvent.GetX (), mEvent.GetY ());

				switch (mEvent.Action) {
				case MotionEventActions.Down: //when the first finger is touching
				
					last.Set(mEvent.GetX(), mEvent.GetY());
					start.Set(last);
					
					mode = DRAG;
					break;

                case MotionEventActions.Move:
                    if (mode == DRAG){
						float deltaX = curr.X - last.X;
						float deltaY = curr.Y - last.Y;
						float scaleWidth = (float)System.Math.Round (origWidth * fSaveScale);
                        float scaleHeight = (float)System.Math.Round (origHeight * fSaveScale);
						
						// If the zoomed image is narrower than the view, horizontal moves are
						// dropped and only vertical ones are clamped; if it is shorter, the
						// reverse applies; otherwise both axes are clamped. Example: with right
						// 600, x at -590 and a move of -30, deltaX becomes -10, so x stops at
						// -600.
						if (scaleWidth < width) {
							deltaX = 0;
							if(y + deltaY > 0)
								deltaY = -y;
							else if(y + deltaY < -bottom)
								deltaY = -(y + bottom);
						}
						else if(scaleHeight < height) {
							deltaY = 0;
							if(x + deltaX > 0)
								deltaX = -x;
							else if (x + deltaX < -right)
								deltaX = -(x + right);
						}
						else {
							if(x + deltaX > 0)
								deltaX = -x;
							else if (x + deltaX < -right)
								deltaX = -(x + right);
								
							if(y + deltaY > 0)
								deltaY = -y;
							else if(y + deltaY < -bottom)
								deltaY = -(y + bottom);
						}

						matrix.PostTranslate(deltaX, deltaY);
						last.Set(curr.X, curr.Y); 
					}

					break;
					
				case MotionEventActions.Up: 
					{
						mode = NONE;
						// The distance from the Down point, not from the last Move, decides
						// whether PerformClick fires.
						int xDiff = (int)System.Math.Abs(curr.X - start.X);
						int yDiff = (int)System.Math.Abs(curr.Y - start.Y);
						if (xDiff < CLICK && yDiff < CLICK)
						{
                            PerformClick();
                        }
						break;
					}
				case MotionEventActions.PointerUp:
					mode = NONE;
					break;
				}
				
                // The matrix is reassigned and the view redrawn after every event, so changes made
                // by the detectors' listeners also show.
                ImageMatrix = matrix;
                Invalidate();
                // indicate event was handled
                e.Handled = true;
            };
		}
		
        /// <summary>
        /// The intrinsic size feeds the fit in OnMeasure, which is not recomputed until the next
        /// measure pass.
        /// </summary>
        public override void SetImageDrawable(Drawable drawable)
        {
        	base.SetImageDrawable(drawable);
        	if(drawable != null)
        	{
				bmWidth = drawable.IntrinsicWidth; 
				bmHeight = drawable.IntrinsicHeight;
			}
        }
        
        public override void SetImageBitmap(Bitmap bm)
        {
        	base.SetImageBitmap(bm);
			if(bm != null)
        	{
				bmWidth = bm.Width;
				bmHeight = bm.Height;
			}
        }

        /// <summary>
        /// Takes effect at the next scaling step; the current zoom is not changed.
        /// </summary>
        public void SetMaxZoom(float x)
        {
        	maxScale = x;
        }
        
        /// <summary>
        /// fNewScale is an absolute zoom over the fitted size, while fScale is the ratio applied to
        /// the matrix. Example: going from 2.5 toward 4 with maxScale 3, the zoom becomes 3 and the
        /// matrix is scaled by 1.2.
        /// </summary>
        private void DoScaling(float fNewScale, float fFocusX, float fFocusY)
        {
        	float fPrevScale = fSaveScale;
        	float fScale = fNewScale / fPrevScale;
            fSaveScale = fNewScale;
            
			if(fSaveScale > maxScale)
			{
                fSaveScale = maxScale;
                fScale = maxScale / fPrevScale;
            }
            else if(fSaveScale < minScale)
			{
				fSaveScale = minScale;
                fScale = minScale / fPrevScale;
            }
            
            // Reaching minScale rebuilds the matrix from scratch with CenterImage instead of
            // scaling it.
            if(fSaveScale == minScale)
            {
            	CenterImage();
				return;
            }

			// Panning limits for the new zoom: with a 1000 pixel view, an 800 pixel fitted width
			// and zoom 2, right is 600.
			right = width * fSaveScale - width - (2 * redundantXSpace * fSaveScale);
			bottom = height * fSaveScale - height - (2 * redundantYSpace * fSaveScale);
			// While the zoomed image still fits the view in either dimension, it is scaled about
			// the view's centre. On shrinking, the translation is pulled back inside the limits
			// along one axis only.
			if(origWidth * fSaveScale <= width || origHeight * fSaveScale <= height)
			{
				matrix.PostScale(fScale, fScale, width/2f, height/2f);
				if(fScale < 1)
				{
					//on Screen rotation or image re-size
					matrix.GetValues(m);
					float x = m [Android.Graphics.Matrix.MtransX];
					float y = m [Android.Graphics.Matrix.MtransY];
					if(fScale < 1) 
					{
						if(System.Math.Round((origWidth * fSaveScale)) < width) 
						{
							if(y < -bottom)
								matrix.PostTranslate(0, -(y + bottom));
							else if(y > 0)
								matrix.PostTranslate(0, -y);
						} 
						else 
						{
							if(x < -right) 
								matrix.PostTranslate(-(x + right), 0);
							else if(x > 0) 
								matrix.PostTranslate(-x, 0);
						}
					}
				}
			}
			else
			{
				// Once the image is larger than the view both ways, scaling follows the gesture
				// focus. Shrinking can then leave a gap at an edge, so both translations are
				// clamped to the limits.
				matrix.PostScale(fScale, fScale, fFocusX, fFocusY);
				matrix.GetValues(m);
				float x = m [Android.Graphics.Matrix.MtransX];
				float y = m [Android.Graphics.Matrix.MtransY];
				if(fScale < 1)
				{
					if(x < -right)
						matrix.PostTranslate(-(x + right), 0);
					else if(x > 0)
						matrix.PostTranslate(-x, 0);
						
					if(y < -bottom)
						matrix.PostTranslate(0, -(y + bottom));
					else if(y > 0)
						matrix.PostTranslate(0, -y);
				}
			}
		}
		
		/// <summary>
		/// Every measure pass resets the zoom to 1 and recentres, so a layout pass discards the
		/// user's zoom and pan. Example: a 1080 by 1920 view and a 4000 by 3000 bitmap give scales
		/// 0.27 and 0.64, so 0.27 is used, the image shows at 1080 by 810, and the vertical margin
		/// is 555 on each side.
		/// </summary>
		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
			// Calculate the image scale fit onto the screen
            if (bmWidth == 0 || bmHeight == 0)
            {
                return;
            }
            width = Android.Views.View.MeasureSpec.GetSize(widthMeasureSpec);
			height = Android.Views.View.MeasureSpec.GetSize(heightMeasureSpec);
			/** Calculate the scaling we need to fit the image onto the screen but keep its original 
				aspect ratio (larger size not clipped) **/ 
			float fScaleX = width / bmWidth;
			float fScaleY = height / bmHeight;
            m_fScale = System.Math.Min(fScaleX, fScaleY);
                        
            // This will neatly lock the picture in the middle of the screen, i.e. looking very 'stretched' on a larger device
            fSaveScale = 1f; // Reset image to original scale, this may have changed from last time the image was loaded
			redundantYSpace = height - (m_fScale * bmHeight);
			redundantXSpace = width - (m_fScale * bmWidth);
			redundantYSpace /= 2;
			redundantXSpace /= 2;

            CenterImage();
        }

        /// <summary>
        /// SetScale replaces the whole matrix, so any earlier zoom and pan are dropped. The limits
        /// are then recomputed with the current fSaveScale.
        /// </summary>
        private void CenterImage()
        {
            matrix.SetScale(m_fScale, m_fScale);
            matrix.PostTranslate(redundantXSpace, redundantYSpace);
            origWidth = width - 2 * redundantXSpace;
            origHeight = height - 2 * redundantYSpace;
            right = width * fSaveScale - width - (2 * redundantXSpace * fSaveScale);
            bottom = height * fSaveScale - height - (2 * redundantYSpace * fSaveScale);
			ImageMatrix = matrix;
		}

	}
}
