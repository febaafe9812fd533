/*
 * Makes each cell as tall as the tallest cell measured so far in its grid row. After the usual
 * measure it raises the parent's shared per-row maximum if this cell is taller, then reports that
 * maximum as its own height. With no parent, a single column, or no array yet from
 * GridViewMeasured's layout pass, the cell keeps its own height.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Java.Lang;

namespace CustomUIElements
{
	public class GridViewItemMeasured : RelativeLayout
	{
		public int Position { private get; set; }

		public GridViewMeasured ParentGridView { private get; set; }

		public GridViewItemMeasured(Context context) : base(context) {}

		public GridViewItemMeasured(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public GridViewItemMeasured(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public GridViewItemMeasured(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) {}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			try
			{
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			}
			catch (NullPointerException)
			{
			}
			if (ParentGridView == null) {
				return;
			}

			if (ParentGridView.NumColumns <= 1 || ParentGridView.MaxRowHeight == null) {
				return;
			}
			// For example, position 7 in a 3-column grid is row 2.
			var row = Position / ParentGridView.NumColumns;
			var height = MeasuredHeight;
			if (height > ParentGridView.MaxRowHeight[row])
			{
				ParentGridView.MaxRowHeight[row] = height;
			}

			SetMeasuredDimension(MeasuredWidth, ParentGridView.MaxRowHeight[row]);

		}
	}
}
