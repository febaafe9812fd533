/*
 * Shows the data table names stored for one assessment as a clickable list and hands a tapped row
 * to the host activity. OnCreateView inflates the layout, attaches an empty AdapterTableNames and
 * starts UpdateTableNames. That method queries the DataTableNames rows for mAssessmentId and
 * pushes their TableName values to the adapter once the query completes.
 */
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using DatabaseUtility;
using CalbeRel;
using System.Collections.Generic;


namespace DorveMexView
{
	public class MainFragTables : Fragment
	{	
		TextView mDataTableLabel;
		ListView mDataTablesList;
		AdapterTableNames mAdapter;

		List<string> mDataTableNames;
		int mAssessmentId;

		public MainFragTables(int assessmentId)
		{
			mAssessmentId = assessmentId;
			mDataTableNames = new List<string>();
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.view_tenant_list_headers, container, false);

			//report label
			mDataTableLabel = view.FindViewById(Resource.Id.dataTableLabel) as TextView;

			//report list
			mDataTablesList = view.FindViewById(Resource.Id.dataTablesList) as ListView;

			// The adapter must exist before UpdateTableNames runs, because the query result is
			// handed straight to it.
			mAdapter = new AdapterTableNames(Activity);
			mDataTablesList.Adapter = mAdapter;

			// UpdateTableNames is async void, so OnCreateView returns before the query finishes
			// and the list first shows empty.
			UpdateTableNames();

			ImageView helpImageView = view.FindViewById(Resource.Id.helpImageView) as ImageView;
			helpImageView.Click += (sender, e) =>
			{
				HelpManager.ShowDialog(Activity, HelpManager.HelpDialog.DATATABLESMAIN);
			};

			mDataTablesList.Clickable = true;
			// The host must be a TabActivityOnSite or the cast throws. The row position is passed
			// on shifted by three, so the first row sends 3.
			mDataTablesList.ItemClick += (sender, e) =>
			{
				//call the main activity function to swap the page
				((TabActivityOnSite)Activity).DataTableSelected(e.Position+3);
			};
			
			return view;
		}

		/// <summary>
		/// mDataTableNames is refilled, so calling this again lists each name once.
		/// </summary>
		public async void UpdateTableNames()
		{
			//create a database connection
			SQLiteAsyncConnection database = DatabaseInterface.CreateDBConnection();

			//holds records.
			List<DataTableNames> queriedData = await database.QueryAsync<DataTableNames>("SELECT * FROM DataTableNames WHERE AssessmentId = ?", mAssessmentId);
			mDataTableNames.Clear();

			// Names keep the order the query returns them in; no ORDER BY is given.
			foreach (DataTableNames name in queriedData)
			{
				mDataTableNames.Add(name.TableName);

			}

			//tell the adapter what the current status is
			mAdapter.UpdateData(mDataTableNames);
		}

	}
}
