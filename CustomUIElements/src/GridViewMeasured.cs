using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CustomUIElements
{
	/// <summary>
	/// A grid whose items share their row's tallest height, tracked in MaxRowHeight.
	/// </summary>
	public class GridViewMeasured : GridView
	{
		public int[] MaxRowHeight { get; set; }

		public GridViewMeasured(Context context) : base(context) {}

		public GridViewMeasured(Context context, IAttributeSet attrs) : base(context, attrs) {}

		public GridViewMeasured(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			if (changed)
			{
				IGridViewMeasuredAdapter adapter = Adapter as IGridViewMeasuredAdapter;
				if (adapter != null)
				{
					// One slot is allocated per item, though only Count / NumColumns rows are
					// indexed. Heights reset on every changed layout.
					MaxRowHeight = new int[adapter.GetCount()];

					if (NumColumns > 1)
					{
						var columnWidth = MeasuredWidth / NumColumns;

						// Items are measured at an equal share of the width. For example, 900 px
						// across 3 columns gives 300.
						adapter.MeasureItems(columnWidth);
					}
				}
			}

			base.OnLayout(changed, left, top, right, bottom);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int expandSpec;

			// For WrapContent, measuring with an AtMost spec of MaxValue >> 2 lets the
			// grid take the full height of its content, for use inside scrolling parents. The
			// shift keeps the size within the bits the spec allows.
			if (LayoutParameters.Height == ViewGroup.LayoutParams.WrapContent)
			{
				expandSpec = MeasureSpec.MakeMeasureSpec(int.MaxValue >> 2, MeasureSpecMode.AtMost);
			}
			else
			{
				expandSpec = heightMeasureSpec;
			}

			base.OnMeasure(widthMeasureSpec, expandSpec);
		}
	}
}
