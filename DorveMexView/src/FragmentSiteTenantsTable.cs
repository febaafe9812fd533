using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using DatabaseUtility;
using CalbeRel;
using System;

namespace DorveMexView
{
	/// <summary>
	/// Fragment showing the site tenants data table
	/// </summary>
	public class FragmentSiteTenantsTable : FragmentDataTables
	{
		/// <summary>
		/// Table name kept in single quotes, presumably so it can be placed as a literal in the
		/// base class query.
		/// </summary>
		const string mSiteTenantsTable = "'Site Tenants'";

		public FragmentSiteTenantsTable(int assessmentId) : base(assessmentId)
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// The table name must be set before calling the base view creation, which builds the view
		/// and uses mQueryTableName.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			//set the query table name
			mQueryTableName = mSiteTenantsTable;

			//load the standard fragment view
			View view = base.OnCreateView(inflater, container, savedInstanceState);

			//bespoke for this fragment - change the header
			mTableHeader.SetText(Resource.String.text_site_tenants_header);
			
			return view;
		}
	}
}
