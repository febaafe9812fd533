/*
 * Shows the site compliance table by setting the quoted table name before FragmentDataTables
 * builds and draws the view, then setting the header text once the base has found mTableHeader.
 */
using Android.OS;
using Android.Views;

namespace DorveMexView
{
    public class FragmentSiteComplianceTable : FragmentDataTables
    {
        public FragmentSiteComplianceTable(int assessmentId) : base(assessmentId)
        {
        }

        /// <summary>
        /// The quotes belong to the expected format; DynamicDataTable strips them before querying.
        /// </summary>
        private const string mSiteComplianceTable = "'Site Compliance'";

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            mQueryTableName = mSiteComplianceTable;

            var view = base.OnCreateView(inflater, container, savedInstanceState);

            mTableHeader.SetText(Resource.String.site_compliance_table);

            return view;
        }
    }
}
