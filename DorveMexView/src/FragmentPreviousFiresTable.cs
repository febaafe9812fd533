/*
 * Shows the previous fires table by setting the quoted table name before FragmentDataTables builds
 * and draws the view, then setting the header text once the base has found mTableHeader.
 */
using Android.OS;
using Android.Views;

namespace DorveMexView
{
    public class FragmentPreviousFiresTable : FragmentDataTables
    {
        public FragmentPreviousFiresTable(int assessmentId) : base(assessmentId)
        {
        }

        /// <summary>
        /// The quotes belong to the expected format; DynamicDataTable strips them before querying.
        /// </summary>
        private const string mPreviousFiresTable = "'Previous Fires'";

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            mQueryTableName = mPreviousFiresTable;

            var view = base.OnCreateView(inflater, container, savedInstanceState);

            mTableHeader.SetText(Resource.String.previous_fires_table);

            return view;
        }
    }
}
