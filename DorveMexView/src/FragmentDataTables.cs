/*
 * Hosts one data table screen: a subclass sets mQueryTableName, then OnCreateView inflates the
 * layout, wires the buttons and draws the table through DynamicDataTable. Adding a row inserts it
 * and redraws the table. Toggling delete mode redraws the table with a Delete column, and ticks on
 * those rows reach two id lists through AddRowIdToList. Submitting flags downloaded rows as
 * deleted and removes rows created on the device, then leaves delete mode, which clears both lists
 * and redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Fragment = AndroidX.Fragment.App.Fragment;

using CalbeRel;

namespace DorveMexView
{
    public class FragmentDataTables : Fragment
    {
        protected TableLayout mTableLayout;
        protected TextView mTableHeader;
        protected TextView mNoMessageTextView;
        protected ImageView mAddRowButton;
        protected ImageView mDeleteModeButton;
        protected ImageView mHelpButton;
        protected Button mDeleteSubmitButton;

        protected string mQueryTableName;
        protected int mAssessmentId;

        protected bool mDeleteMode = false;
        /// <summary>
        /// Ticked rows that came from the server, by RowId; their items are only flagged isDeleted.
        /// </summary>
        protected List<long> mWebRowsToDelete = new List<long>();
        /// <summary>
        /// Ticked rows created on the device (RowId -1), by RawId; their items are removed from the
        /// database.
        /// </summary>
        protected List<long> mNewRowsToDelete = new List<long>();

        public FragmentDataTables(int assessmentId)
        {
            mAssessmentId = assessmentId;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_data_tables, container, false);

            mTableLayout = view.FindViewById(Resource.Id.control_tab_datatables_layout) as TableLayout;
            mTableHeader = view.FindViewById(Resource.Id.datatables_header) as TextView;
            mNoMessageTextView = view.FindViewById(Resource.Id.no_message) as TextView;
            mAddRowButton = view.FindViewById(Resource.Id.button_addRow) as ImageView;
            mDeleteModeButton = view.FindViewById(Resource.Id.button_deleteMode) as ImageView;
            mDeleteSubmitButton = view.FindViewById(Resource.Id.datatables_submitDelete) as Button;
            mHelpButton = view.FindViewById(Resource.Id.help_imageView) as ImageView;

            mAddRowButton.Click += AddNewRow;

            mDeleteModeButton.Click += ToggleDeleteMode;
            mDeleteMode = false;

            mDeleteSubmitButton.Visibility = ViewStates.Gone;
            mDeleteSubmitButton.Click += DeleteSelectedRows;

            mHelpButton.Click +=(sender, e) => {
                HelpManager.ShowDialog(Activity, HelpManager.HelpDialog.DATATABLESPAGE);
            };

            // Not awaited, so the view is returned while the table is still being filled in.
            DynamicDataTable.UpdateTable(Activity.Window.Context, mAssessmentId, mQueryTableName, mTableLayout, mNoMessageTextView, mDeleteMode, AddRowIdToList);

            return view;
        }


        private async void AddNewRow(object sender, EventArgs eventArgs)
        {
            // This is to prevent the user from adding 2 rows down the chord
            mAddRowButton.Clickable = false;
            // Delete mode is blocked as well, so a toggle can't clear and redraw the table while
            // this insert and redraw run.
            mDeleteModeButton.Clickable = false;

            bool insertSuccess = await DynamicDataTable.CreateNewDataRow(Activity.Window.Context, mAssessmentId, mQueryTableName, mTableLayout);

            if (insertSuccess)
            {
                DynamicDataTable.ClearTable(Activity.Window.Context, mTableLayout);
                await DynamicDataTable.UpdateTable(Activity.Window.Context, mAssessmentId, mQueryTableName, mTableLayout, mNoMessageTextView, mDeleteMode, AddRowIdToList);
            }

            mAddRowButton.Clickable = true;
            mDeleteModeButton.Clickable = true;
        }

        private async void ToggleDeleteMode(object sender, EventArgs eventArgs)
        {
            await SetDeleteMode(!mDeleteMode);
        }

        /// <summary>
        /// Redraws the table in or out of delete mode and returns true when done;
        /// DeleteSelectedRows also calls it with false after a submit.
        /// </summary>
        public async Task<bool> SetDeleteMode(bool inDeleteMode)
        {
            mDeleteMode = inDeleteMode;
            // The redrawn rows have no ticks, so no row stays picked
            mWebRowsToDelete.Clear();
            mNewRowsToDelete.Clear();

            // Both buttons stay unclickable during the redraw; the add button is only restored
            // below when leaving delete mode.
            mDeleteModeButton.Clickable = false;
            mAddRowButton.Clickable = false;


            DynamicDataTable.ClearTable(Activity.Window.Context, mTableLayout);
            await DynamicDataTable.UpdateTable(Activity.Window.Context, mAssessmentId, mQueryTableName, mTableLayout, mNoMessageTextView, mDeleteMode, AddRowIdToList);


            if (mDeleteMode)
            {
                mDeleteSubmitButton.Visibility = ViewStates.Visible;
                mAddRowButton.Clickable = false;
            }
            else
            {
                mDeleteSubmitButton.Visibility = ViewStates.Gone;
                mAddRowButton.Clickable = true;
            }

            mDeleteModeButton.Clickable = true;

            return true;
        }

        /// <summary>
        /// Applies the ticked deletions, then calls SetDeleteMode(false), which clears both lists
        /// and redraws; UpdateTable's query leaves out items flagged isDeleted.
        /// </summary>
        private async void DeleteSelectedRows(object sender, EventArgs eventArgs)
        {
            mDeleteSubmitButton.Clickable = false;

            var database = DatabaseInterface.CreateDBConnection();

            if (mWebRowsToDelete.Count > 0)
            {
                string commaSeparatedWebIds = GenerateCommaSeparatedString(mWebRowsToDelete);

                // Server rows are matched by RowId and table name, and their items are only
                // flagged and updated, so the records stay in the database.
                var dataTablesDataList = await database.QueryAsync<DataTablesData>("SELECT * FROM DataTablesData WHERE TableName = ? AND RowId IN " + commaSeparatedWebIds, mQueryTableName.Trim('\''));

                foreach (DataTablesData dataItem in dataTablesDataList)
                {
                    dataItem.isDeleted = true;
                    DatabaseInterface.UpdateRecord(dataItem);
                }
            }

            if (mNewRowsToDelete.Count > 0)
            {
                string commaSeparatedNewIds = GenerateCommaSeparatedString(mNewRowsToDelete);

                // All items of a new row share its RawId, so this selects every field item of each
                // ticked row, and each item is deleted.
                var dataTablesDataList = await database.QueryAsync<DataTablesData>("SELECT * FROM DataTablesData WHERE TableName = ? AND RawId IN " + commaSeparatedNewIds, mQueryTableName.Trim('\''));

                foreach (DataTablesData dataItem in dataTablesDataList)
                {
                    dataItem.isDeleted = true;
                    DatabaseInterface.DeleteRecord(dataItem);
                }
            }

            mDeleteSubmitButton.Clickable = true;

            await SetDeleteMode(false);
        }

        /// <summary>
        /// Callback that UpdateTable passes to the drawn rows: addRow true records a tick, and
        /// false removes it. RowId -1 marks a row created on the device, which is tracked by RawId;
        /// any other RowId is tracked directly. Remove drops only the first matching entry.
        /// </summary>
        private void AddRowIdToList(long rowId, long rawId, bool addRow)
        {
            if (addRow == true)
            {
                if (rowId != -1)
                {
                    mWebRowsToDelete.Add(rowId);
                }
                else
                {
                    mNewRowsToDelete.Add(rawId);
                }
            }
            else
            {
                if (rowId != -1)
                {
                    mWebRowsToDelete.Remove(rowId);
                }
                else
                {
                    mNewRowsToDelete.Remove(rawId);
                }
            }
        }

        /// <summary>
        /// Builds an SQL IN list: [12, 40, 7] gives "(12, 40, 7)", and [5] skips the loop and gives
        /// "(5)". The list must hold at least one id, and both callers check this before calling.
        /// </summary>
        private string GenerateCommaSeparatedString(List<long> idList)
        {
            string commaSeparatedList = "(";

            for (int i = 0; i < idList.Count - 1; i++)
            {
                commaSeparatedList += idList[i] + ", ";
            }

            commaSeparatedList += idList[idList.Count - 1];

            commaSeparatedList += ")";

            return commaSeparatedList;
        }
    }
}
