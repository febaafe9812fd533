/*
 * Shows a list of table names, one per row, in the listitem_tablename layout. UpdateData replaces
 * the whole contents with the given names and refreshes the list. GetView reuses a recycled row
 * when one is passed in and sets its text from the adapter's item at that position.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;


namespace DorveMexView
{
    class AdapterTableNames : ArrayAdapter<string>
    {
        private List<string> mTableNameList;
        private Context mContext;

        public AdapterTableNames(Context context) : base(context, Resource.Layout.listitem_tablename,
            Resource.Id.listitem_tablename)
        {
            mTableNameList = new List<string>();
            mContext = context;
        }

        /// <summary>
        /// The field keeps the caller's list, but rows are read from the adapter's own items, which
        /// are filled by Clear and then AddAll.
        /// </summary>
        public void UpdateData(List<string> tableNameList)
        {
            // The names replace what is already shown.
            mTableNameList = tableNameList;
            Clear();
            AddAll(mTableNameList);
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var convertViewHolder = convertView;
            // A new row is inflated only when there is no recycled view to reuse.
            if (convertViewHolder == null)
            {
                var inflater = mContext.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                convertViewHolder = inflater.Inflate(Resource.Layout.listitem_tablename, parent, false);
            }

            var tableName = convertViewHolder.FindViewById(Resource.Id.listitem_tablename) as TextView;
            tableName.Text = GetItem(position);
            return convertViewHolder;
        }
    }
}
