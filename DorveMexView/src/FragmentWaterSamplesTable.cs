using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using DatabaseUtility;
using CalbeRel;
using System;

namespace DorveMexView
{
	/// <summary>
	/// Fragment showing the water samples data table
	/// </summary>
	public class FragmentWaterSamplesTable : FragmentDataTables
	{
		/// <summary>
		/// Table name kept in single quotes, presumably so it can be placed as a literal in the
		/// base class query.
		/// </summary>
		const string mWaterSamplesTable = "'Water Samples'";

		public FragmentWaterSamplesTable(int assessmentId) : base(assessmentId)
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// The table name must be set before calling the base view creation; only after that call
		/// is mTableHeader ready for its header text.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			//set the query table name
			mQueryTableName = mWaterSamplesTable;

			//load the standard fragment view
			View view = base.OnCreateView(inflater, container, savedInstanceState);

			//bespoke for this fragment - change the header
			mTableHeader.SetText(Resource.String.text_water_samples_header);
			
			return view;
		}
	}
}
