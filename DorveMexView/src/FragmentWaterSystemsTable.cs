using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using DatabaseUtility;
using CalbeRel;
using System;

namespace DorveMexView
{
	/// <summary>
	/// Fragment showing the water systems data table
	/// </summary>
	public class FragmentWaterSystemsTable : FragmentDataTables
	{
		/// <summary>
		/// Table name kept in single quotes, presumably so it can be placed as a literal in the
		/// base class query.
		/// </summary>
		const string mWaterSystemsTable = "'Water Systems'";

		public FragmentWaterSystemsTable(int assessmentId) : base(assessmentId)
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// The table name must be set before the base view creation runs, and the header can only
		/// be changed once that call returns.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			//set the query table name
			mQueryTableName = mWaterSystemsTable;

			//load the standard fragment view
			View view = base.OnCreateView(inflater, container, savedInstanceState);

			//bespoke for this fragment - change the header
			mTableHeader.SetText(Resource.String.text_water_systems_header);
			
			return view;
		}
	}
}
