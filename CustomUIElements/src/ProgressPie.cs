/*
 * A ProgressBar drawn as a pie. OnDraw fills an oval over the measured size in the circle colour,
 * then paints a wedge in the arc colour whose angle follows Progress against Max, which default to
 * 0 and 100.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Graphics;

namespace CustomUIElements
{
	public class ProgressPie : ProgressBar
	{
		private Paint m_paintCircle = new Paint ();
		private Paint m_paintArc = new Paint ();

		public ProgressPie (Context context) : base (context)
		{
			SetDefaults ();
		}

		public ProgressPie (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			SetDefaults ();
		}

		public ProgressPie (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			SetDefaults ();
		}

		private void SetDefaults()
		{
			SetColourCircle (Color.OrangeRed);
			SetColourArc (Color.ForestGreen);
			Progress = 0;
			Max = 100;
		}

		protected override void OnDraw (Canvas canvas)
		{
			RectF rf = new RectF (0, 0, MeasuredWidth, MeasuredHeight);
			canvas.DrawOval (rf, m_paintCircle);
			// Example: Progress 25 of Max 100 sweeps 90 degrees, clockwise from the 3 o'clock
			// position.
			float fSweepAngle = (((float)Progress) / ((float)Max)) * 360;
			canvas.DrawArc (rf, 0, fSweepAngle, true, m_paintArc);
		}

		public void SetColourCircle(Color col)
		{
			m_paintCircle.Color = col;
		}

		public void SetColourArc(Color col)
		{
			m_paintArc.Color = col;
		}
	}
}
