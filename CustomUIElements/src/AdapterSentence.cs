/*
 * Feeds an adapter view with ISpanned items, one per row, each inflated from the adapstocksentence
 * layout. GetView writes the item into the row's tvText view, so the styling carried by each span
 * is kept when shown.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using Android.Text;
using Java.Lang;

namespace CustomUIElements
{
	/// <summary>
	/// The one and only purpose of this class is to enable the selection of a 
	/// single word of the same font as the surrounding sentence
	/// </summary>
	public class AdapterSentence : ArrayAdapter<Android.Text.ISpanned>
	{
        public AdapterSentence (Context context) : base (context, Resource.Layout.adapstocksentence)
		{
        }
        public AdapterSentence(Context context, List<ISpanned> items) : base(context, Resource.Layout.adapstocksentence, items)
        {
        }
        public AdapterSentence(Context context, ISpanned[] items) : base(context, Resource.Layout.adapstocksentence, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ISpanned item = GetItem(position);
            View view = convertView;
            // A recycled view is reused only when it is a GridViewItemMeasured. Any other view, or
            // none, leads to a fresh inflation that is not yet attached to the parent.
            if (convertView == null || !(convertView is GridViewItemMeasured))
            {
                LayoutInflater vi = Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                view = vi.Inflate(Resource.Layout.adapstocksentence, parent, false);
            }

            // TextFormatted keeps the spans of the item, where a plain string would lose them.
            TextView tvText = view.FindViewById(Resource.Id.tvText) as TextView;
            tvText.TextFormatted = item;
            return view;
        }
    }
}
