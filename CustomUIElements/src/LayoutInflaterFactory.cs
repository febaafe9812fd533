using System;
using Java.Lang;
using Android.Views;
using Android.Util;

namespace CustomUIElements
{
    /// <summary>
    /// Registered on a LayoutInflater, this factory inflates the measured grid classes when the
    /// custom subclass attribute is present.
    /// </summary>
    public class LayoutInflaterFactory : Java.Lang.Object, LayoutInflater.IFactory
    {
        // This class adds support for custom view types 
        // to be inflated from a resource file
        private const string NAMESPACE = "http://melrolix.dorvemex";
        private const string SUBCLASS = "subclass";
        private const string MEASUREDRELATIVELAYOUT = "MeasuredRelativeLayout";
        private const string MEASUREDGRIDVIEW = "MeasuredGridView";

        public View OnCreateView(string name, Android.Content.Context context, IAttributeSet attrs)
        {
            // Get the subclass string value
            string subclass = attrs.GetAttributeValue(NAMESPACE, SUBCLASS);
			// A null result lets the inflater fall back to its normal creation of the element.
			View view = null;
			if (subclass == MEASUREDRELATIVELAYOUT)
			{
				view = new GridViewItemMeasured(context, attrs);
			} else if(subclass == MEASUREDGRIDVIEW){
				view = new GridViewMeasured(context, attrs);
			}
            return view;
        }
    }
}
