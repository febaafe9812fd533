using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using CalbeRel;

namespace DorveMexView
{
    /// <summary>
    /// Spinner adapter over a site information option list, in the list's order. Each row shows
    /// the option's Value, and each item is the option's Id as text, the form in which answers are
    /// stored.
    /// </summary>
    class AdapSiteInfoOption : BaseAdapter
    {
        private readonly Context m_context;
        private readonly List<SiteInfoOption> m_lstOptions;

        public AdapSiteInfoOption(Context context, List<SiteInfoOption> lstOptions)
        {
            m_context = context;
            m_lstOptions = lstOptions;
        }

        public override int Count
        {
            get { return m_lstOptions.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return m_lstOptions[position].Id.ToString();
        }

        public override long GetItemId(int position)
        {
            return m_lstOptions[position].Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TextView tvOption = convertView as TextView;
            if (tvOption == null)
            {
                LayoutInflater inflater = m_context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                tvOption = inflater.Inflate(Android.Resource.Layout.SimpleSpinnerItem, parent, false) as TextView;
            }
            tvOption.Text = m_lstOptions[position].Value;
            return tvOption;
        }

        /// <summary>
        /// Returns the position of the option with this id, or -1 when the list has none.
        /// </summary>
        public int GetPositionOfId(int id)
        {
            return m_lstOptions.FindIndex(option => option.Id == id);
        }
    }
}
