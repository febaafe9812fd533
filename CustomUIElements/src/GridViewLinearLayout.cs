/*
 * Lays out an adapter's views as a grid built from nested linear layouts, without recycling.
 * Setting Adapter rebuilds everything, and UpdateDataSet can be called again after the data
 * changes. The outer layout is vertical and holds one horizontal row per NumColumns items, with
 * each item getting an equal share of its row's width. Each child's click handler turns the index
 * stored in its Tag into an ItemClick event.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Graphics;

namespace CustomUIElements
{
	public class GridViewLinearLayout : LinearLayout
	{
		public delegate void OnItemClick(object sender, AdapterView.ItemClickEventArgs e);

		public event OnItemClick ItemClick;
		private BaseAdapter m_Adapter;

		private int m_iColumns;
		public int NumColumns {
			get {
				return m_iColumns; 
			}
			set {
				m_iColumns = value;
			}
		}
		private Context m_context;

		public GridViewLinearLayout (Context context) : base (context)
		{
			InitialiseCommon (context);
		}

		public GridViewLinearLayout (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			int[] attrsArray = { Android.Resource.Attribute.NumColumns };
			Android.Content.Res.TypedArray ta = context.ObtainStyledAttributes(attrs, attrsArray);
			// Columns default to 3 in the constructors that take attributes; the first leaves zero,
			// which never ends a row.
			NumColumns = ta.GetInt (0, 3);
			ta.Recycle ();
			InitialiseCommon (context);
		}

		public GridViewLinearLayout (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			int[] attrsArray = { Android.Resource.Attribute.NumColumns };
			Android.Content.Res.TypedArray ta = context.ObtainStyledAttributes(attrs, attrsArray);
			NumColumns = ta.GetInt (0, 3);
			ta.Recycle ();
			InitialiseCommon (context);
		}

		private void InitialiseCommon(Context context)
		{
			m_context = context;
			Orientation = Orientation.Vertical;
		}

		public BaseAdapter Adapter {
			get {
				return m_Adapter;				
			}
			set {
				m_Adapter = value;
                UpdateDataSet();
			}
		}


        /// <summary>
        /// Discards all rows and asks the adapter for a new view per position, never passing a view
        /// to recycle. For example, 7 items in 3 columns give rows of 3, 3 and 1 items.
        /// </summary>
        public void UpdateDataSet()
        {
            this.RemoveAllViews();

            int iCount = 0;

            LinearLayout llRow = null;
            InitialiseLinearLayout (ref llRow);

            bool bGridItemsFilled = false;
            for (int i = 0; i < Adapter.Count; i++)
            {
				// Width 0 with weight 1 lets the row split its width evenly among its items.
				LinearLayout.LayoutParams llParamsChild = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1f);

				View view = Adapter.GetView (i, null, llRow);
				view.Tag = i; // allow for identification of correct mediaAdapter
				view.Clickable = true;
				view.Click += OnGridItemClicked;
				view.LayoutParameters = llParamsChild;
                llRow.AddView(view);

                if (++iCount == m_iColumns)
                {
                    this.AddView (llRow);
                    InitialiseLinearLayout(ref llRow);
                    iCount = 0;
                    bGridItemsFilled = true;
                }
            }

            // Fill out the last line
            if (iCount != 0) 
            {
                // A spacer weighted by the missing columns keeps the last row's items as wide as
                // those above; with 7 items and 3 columns it gets weight 2. When no row was ever
                // filled, the few items share the whole width instead.
                if (bGridItemsFilled)
                {
					View view = new View (m_context);
					LinearLayout.LayoutParams llParamsChild = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, m_iColumns - iCount);
					view.LayoutParameters = llParamsChild;
					llRow.AddView(view);
                }
				this.AddView (llRow);
			}
        }

		private void OnGridItemClicked(object sender, EventArgs e)
		{
			View v = sender as View;
			if (v == null)
			{
				return;
			}

			if (ItemClick == null) 
			{
				return;
			}
			// The position comes from the Tag; the parent argument is null and the id is 0.
			AdapterView.ItemClickEventArgs args = new AdapterView.ItemClickEventArgs (null, v, (int) v.Tag, 0);
			ItemClick (this, args);
		}

		private void InitialiseLinearLayout(ref LinearLayout llRow)
		{
			llRow = new LinearLayout (m_context);
			llRow.Orientation = Orientation.Horizontal;
			llRow.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		}
	}
}
