using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using CustomUIElements;
using CalbeRel;

namespace DorveMexView
{
    /// <summary>Adapter for comments</summary>
    internal class AdapComments : ArrayAdapter<Comment>
    {
        /// <summary>Default constructor</summary>
        /// <param name="context">The context</param>
        public AdapComments(Context context) : base(context, Android.Resource.Layout.SimpleDropDownHighlightItem)
        {
        }

        /// <summary>Get the view for the item</summary>
        /// <param name="position">The position of the comment in the list</param>
        /// <param name="convertView">The view being converted</param>
        /// <param name="parent">The parent view</param>
        /// <returns>The constructed view</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Get the comment
            Comment comment = GetItem(position);
            // Convert view
            var textView = convertView as TextView;
            // Reused views are assumed to be the TextView from this layout; a non-TextView
            // convertView would leave textView null.
            if (convertView == null)
            {
                var inflater = Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                textView = inflater.Inflate(Android.Resource.Layout.SimpleDropDownHighlightItem, parent, false) as TextView;
            }
            // Add formatted text
            textView.TextFormatted = HtmlText.FromHtml(comment.CommentHtml);
            // Return the constructed view
            return textView;
        }
    }
}
