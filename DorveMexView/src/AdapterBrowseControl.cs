/*
 * Adapts a list of browse items into rows that show an icon, a text and an optional status image.
 * GetView ties each item to the status ImageView of the row it is drawn in. SetTagImage repaints
 * that view whenever the item's status or the adapter's ShowStatus flag changes, so the list does
 * not need redrawing. An item not yet tied to a row keeps its status and shows it once GetView
 * ties it.
 */
using CalbeRel;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace DorveMexView
{
    class AdapterBrowseControl : ArrayAdapter<AdapterBrowseControl.BrowseItem>
    {
        // Enums
        public enum TagStatus { UNKNOWN, SCROLLTICK, SCROLLCROSS };
        /// <summary>
        /// Holds one row's data plus the status view it was last drawn into; ivStatus stays null
        /// until GetView sets it, and is cleared when another item takes over that view.
        /// </summary>
        public class BrowseItem
        {
            public BrowseItem(int iResDrawable, string sText, TagStatus status = TagStatus.UNKNOWN)
            {
                ResDrawable = iResDrawable;
                Text = sText;
                Status = status;
            }

            public int ResDrawable { get; set; }
            public string Text { get; set; }
            public TagStatus Status { get; set; }
            public ImageView ivStatus { get; set; }
        }

        // ATTRIBUTES
        private bool m_bShowStatus;

        // METHODS

        public AdapterBrowseControl(Context context) : base(context, Resource.Layout.listitemBrowse)
        {
            // The list is still empty here, so this only sets the flag and repaints nothing.
            ShowStatus = false;
        }

        public bool ShowStatus
        {
            get
            {
                return m_bShowStatus;
            }
            set
            {
                m_bShowStatus = value;

                // Repaints every tied item so that toggling the flag shows or hides all status
                // images at once.
                for (int i = 0; i < this.Count; ++i)
                {
                    BrowseItem item = GetItem(i);
                    SetTagImage(item);
                }
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            BrowseItem bi = GetItem(position);

            View itemsView = convertView;

            // A recycled row already holds the child views, so only a null convertView needs
            // inflating.
            if (convertView == null)
            {
                // Inflate the row when no view is recycled
                LayoutInflater inflater = Context.GetSystemService("layout_inflater") as LayoutInflater;
                itemsView = inflater.Inflate(Resource.Layout.listitemBrowse, parent, false);
            }

            ImageView ivCheck = itemsView.FindViewById(Resource.Id.ivTag) as ImageView;
            TextView tvText = itemsView.FindViewById(Resource.Id.tvTag) as TextView;

            // assign the image
            if (bi.ResDrawable != 0)
                ivCheck.SetImageResource(bi.ResDrawable);

            // assign the text value
            if (bi.Text != null)
                tvText.Text = bi.Text;

            // Find tag status; a recycled row's image no longer belongs to the item it showed
            ImageView ivStatus = itemsView.FindViewById(Resource.Id.ivTagStatus) as ImageView;
            // Unties any item still pointing at this view, so a later status change on that item
            // cannot repaint the row that now shows bi.
            for (int i = 0; i < this.Count; ++i)
                if (GetItem(i).ivStatus == ivStatus) GetItem(i).ivStatus = null;
            bi.ivStatus = ivStatus;

            SetTagImage(bi);

            return itemsView;
        }

        private void SetTagImage(BrowseItem item)
        {
            // An item not yet drawn has no view; its status is applied when GetView ties it.
            if (item.ivStatus == null)
                return;

            // The image shows only for a known status with ShowStatus on; otherwise Gone hides it
            // and frees its space in the row.
            if (item.Status != TagStatus.UNKNOWN && ShowStatus)
            {
                item.ivStatus.Visibility = ViewStates.Visible;

                int resource = item.Status == TagStatus.SCROLLTICK? Resource.Drawable.scrolltick : Resource.Drawable.scrollcross;

                item.ivStatus.SetImageResource(resource);
            }
            else
                item.ivStatus.Visibility = ViewStates.Gone;

        }

        public void UpdateBrowseItemStatus(BrowseItem bi, bool bAllExcluded)
        {
            // True marks the item SCROLLCROSS and false marks it SCROLLTICK.
            bi.Status = bAllExcluded? TagStatus.SCROLLCROSS : TagStatus.SCROLLTICK;
            SetTagImage(bi);
        }

        public void UpdateBrowseItemStatus(string sTagName, bool bAllExcluded)
        {
            // Compares the text exactly and updates only the first match; if nothing matches,
            // nothing changes.
            for (int i = 0; i < this.Count; ++i)
            {
                BrowseItem bi = GetItem(i);

                if (bi.Text == sTagName)
                {
                    UpdateBrowseItemStatus(bi, bAllExcluded);
                    break;
                }
            }
        }
    }
}
