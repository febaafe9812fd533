/*
 * Shows the affected persons table by giving FragmentDataTables its quoted table name before the
 * base view is built, then setting the header text.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace DorveMexView
{
    public class FragmentAffectedPersonsTable : FragmentDataTables
    {
        public FragmentAffectedPersonsTable(int assessmentId) : base(assessmentId)
        {

        }

        private const string mAffectedPersonsTable = "'Affected Persons'";

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // This must be set before base.OnCreateView, which draws the table using
            // mQueryTableName.
            mQueryTableName = mAffectedPersonsTable;

            var view = base.OnCreateView(inflater, container, savedInstanceState);

            mTableHeader.SetText(Resource.String.affected_persons_table);

            return view;
        }


    }
}
