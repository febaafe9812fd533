using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CustomUIElements;
using DatabaseUtility;
using static DorveMexController.Controllers;
using CalbeRel;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace DorveMexView
{
    /// <summary>
    /// Pager for the on-site screen. Page order is key info (0), site characteristics (1), tables
    /// container (2), then one page per present data table, then controls, observations, files and
    /// comments. With two data tables present there are 7 + 2 = 9 pages and controls sits at 5.
    /// </summary>
    class OnSitePagerAdapter : FragmentStatePagerAdapter
    {
		const int NUM_ITEMS = 7;

		private int mNumberOfFragments;
		private int mAssessmentId;

		/// <summary>
		/// Six flags in a fixed order: site tenants, previous fires, water systems, water samples,
		/// affected persons, site compliance. A slot set to true means that table exists for this
		/// assessment.
		/// </summary>
		bool[] mDataTablesFlagArray;
		private int mNumberOfDataTables;

		// Keep a copy of the controls fragment so we can attach the survey controller
		private MainFragControls mFragmentControls;

		// Keep a copy of the observations fragment so we can filter the observations
		private MainFragObservations mFragmentObservations;

		// Values to determine fragment positions
		private int mSiteTenantsPosition = 0;
		/// <summary>
		/// A stored value of zero means the table is absent. A present table gets a slot from 1
		/// upward, and its page index is 2 plus that slot.
		/// </summary>
		private int mPreviousFiresPosition = 0;
		private int mWaterSystemsPosition = 0;
		private int mWaterSamplesPosition = 0;
		private int mAffectedPersonsPosition = 0;
		private int mSiteCompliancePosition = 0;

		/// <summary>
		/// The count passed in must equal the number of true flags, otherwise the pages named by
		/// GetItem and the value of Count disagree.
		/// </summary>
		public OnSitePagerAdapter(FragmentManager fragman, int assessmentId, bool[] tableFlagArray, int numberOfDataTables) : base(fragman)
        {
			mAssessmentId = assessmentId;
			mDataTablesFlagArray = tableFlagArray;
			mNumberOfFragments = NUM_ITEMS + numberOfDataTables;
			mNumberOfDataTables = numberOfDataTables;

			// Slots are handed out in flag order with no gaps. If only water systems and affected
			// persons are present they get slots 1 and 2, which are pages 3 and 4.
			int iPos = 1;
			if (tableFlagArray[0]) { mSiteTenantsPosition = iPos; iPos++; }
			if (tableFlagArray[1]) { mPreviousFiresPosition = iPos; iPos++; }
			if (tableFlagArray[2]) { mWaterSystemsPosition = iPos; iPos++; }
			if (tableFlagArray[3]) { mWaterSamplesPosition = iPos; iPos++; }
			if (tableFlagArray[4]) { mAffectedPersonsPosition = iPos; iPos++; }
			if (tableFlagArray[5]) { mSiteCompliancePosition = iPos; iPos++; }
		}

        /// <summary>
        /// The fixed pages are tested before the data table pages. Their indices never collide
        /// because the data table pages fill exactly 3 through 2 + mNumberOfDataTables.
        /// </summary>
        public override Fragment GetItem(int iPosition)
        {
			// This is the key information
			if (iPosition == 0) return new MainFragKeyInfo();

			// This is the site characteristics
			else if (iPosition == 1) return new MainFragSiteCharacteristics();

			// This is the Tables container frag
			else if (iPosition == 2) return new MainFragTables(mAssessmentId);

			// This is the controls frag
			else if (iPosition == 3 + mNumberOfDataTables) { mFragmentControls = new MainFragControls(); return mFragmentControls; }

			// This is the observations frag
			else if (iPosition == 4 + mNumberOfDataTables) { mFragmentObservations = new MainFragObservations(); return mFragmentObservations; }

			// Files tab
			else if (iPosition == 5 + mNumberOfDataTables) return new MainFragFiles();

			// Comments tab
			else if (iPosition == 6 + mNumberOfDataTables) return new MainFragComments();

			// Datatables retrieving
			// Site tenants
			else if (mSiteTenantsPosition != 0 && iPosition == 2 + mSiteTenantsPosition) return new FragmentSiteTenantsTable(mAssessmentId);
			else if (mPreviousFiresPosition != 0 && iPosition == 2 + mPreviousFiresPosition) return new FragmentPreviousFiresTable(mAssessmentId);
			else if (mWaterSystemsPosition != 0 && iPosition == 2 + mWaterSystemsPosition) return new FragmentWaterSystemsTable(mAssessmentId);
			else if (mWaterSamplesPosition != 0 && iPosition == 2 + mWaterSamplesPosition) return new FragmentWaterSamplesTable(mAssessmentId);
			else if (mAffectedPersonsPosition != 0 && iPosition == 2 + mAffectedPersonsPosition) return new FragmentAffectedPersonsTable(mAssessmentId);
			else if (mSiteCompliancePosition != 0 && iPosition == 2 + mSiteCompliancePosition) return new FragmentSiteComplianceTable(mAssessmentId);

			// This is reached only when the index is out of range for the computed layout.
			return null;
		}

		// Expose the controls fragment object so we can update the survey controller
		public MainFragControls GetFragmentControls() { return mFragmentControls; }
		/// <summary>
		/// Like the controls fragment, this is set only after GetItem has created the observations
		/// page, and is null before that.
		/// </summary>
		public MainFragObservations GetFragmentObservations() { return mFragmentObservations; }

		public override int Count
		{
			get { return mNumberOfFragments; }
		}
	}

	/// <summary>
	/// The action bar has seven tabs but the pager has 7 + n pages. All n data table pages are
	/// mapped to the single tables tab, so each direction of navigation has to adjust by n.
	/// </summary>
	[Activity( Label = "ActivityTabContainer", ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorPortrait, WindowSoftInputMode =SoftInput.AdjustResize)]
	public class TabActivityOnSite : FragmentActivity, IFilteredObservationObserver
	{
		/// <summary>
		/// The adapter is kept across calls so that InitialiseTabs builds it, and counts the data
		/// tables, only once.
		/// </summary>
		OnSitePagerAdapter m_pageradapter;
		ViewPager m_viewpager;

		// data tables flag array
		bool[] mDataTableFlagArray = new bool[6];

		int mAssessmentId;
		/// <summary>
		/// OnSaveInstanceState always sets this flag. On recreation its presence triggers an
		/// asynchronous rebuild of the tabs.
		/// </summary>
		const string RECREATE_ALL_ONSITE = "RecreateAllOnsite";
		const string ASSESSMENT_ID = "assessment_id";

		/// <summary>
		/// HandlePageSwipe sets this so that the reselect which follows a swipe is not treated as a
		/// user tap on the tables tab.
		/// </summary>
		bool mSwiped = false;

		int mNumberOfDataTables;

		/// <summary>
		/// These must match DataTableNames.TableName exactly. Any other name is ignored and its
		/// page is never shown.
		/// </summary>
		const string site_tenants = "Site Tenants";
		const string previous_fires = "Previous Fires";
		const string water_systems = "Water Systems";
		const string water_samples = "Water Samples";
		const string affected_persons = "Affected Persons";
		const string site_compliance = "Site Compliance";

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			ViewUtility.InitialiseActivity(this);

			// The assessment id must be set before the flags are read, because the table query
			// filters on it.
			mAssessmentId = Intent.Extras.GetInt(ASSESSMENT_ID);

			// Check which tables are present - this must be done after mAssessmentId has been set
			SetupDataTablesFlagArray(bundle);

			RequestWindowFeature(WindowFeatures.ActionBar);
			SetContentView(Resource.Layout.TabContainer);

			// If not, we haven't initialised - wait and see
			if (bundle != null)
			{
				// On restore, ViewUtility is initialised again asynchronously before the tabs are
				// built. A saved bundle without the flag builds no tabs at all.
				if (bundle.GetBoolean(RECREATE_ALL_ONSITE)) InitialiseTabsAsync();
			}
			else
			{
				InitialiseTabs();
			}

			ActionBar.Title = "";
			ActionBar.SetDisplayHomeAsUpEnabled(true);
		}

		/// <summary>
		/// The pager stays hidden behind a progress bar until the asynchronous initialisation
		/// finishes, so it is not shown half-built.
		/// </summary>
		private async void InitialiseTabsAsync()
		{
			View viewContainer = FindViewById(Resource.Id.tabContainer);
			m_viewpager = viewContainer.JavaCast<ViewPager>();
			ProgressBar pbRecovering = FindViewById<ProgressBar>(Resource.Id.pbRecovering);
			pbRecovering.Visibility = ViewStates.Visible;
			m_viewpager.Visibility = ViewStates.Gone;

			await ViewUtility.InitialiseAsync(ApplicationContext);

			InitialiseTabs();
			pbRecovering.Visibility = ViewStates.Gone;
			m_viewpager.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Rebuilds the flags from the DataTableNames rows for this assessment. Duplicate rows for
		/// the same table leave it counted once, and the bundle argument is not used.
		/// </summary>
		private void SetupDataTablesFlagArray(Bundle bundle)
		{
			// Initialise the array to false
			for (int i = 0; i < 6; i++)
			{
				mDataTableFlagArray[i] = false;
			}

			// each position corresponds to that table in the order below

			var db = DatabaseInterface.CreateSynchronousDBConnection();
			var query = db.Query<DataTableNames>("SELECT * FROM DataTableNames WHERE AssessmentId = ?", mAssessmentId);

			foreach (var dtName in query)
			{
				switch (dtName.TableName)
				{
					case site_tenants:
						mDataTableFlagArray[0] = true;
						break;
					case previous_fires:
						mDataTableFlagArray[1] = true;
						break;
					case water_systems:
						mDataTableFlagArray[2] = true;
						break;
					case water_samples:
						mDataTableFlagArray[3] = true;
						break;
					case affected_persons:
						mDataTableFlagArray[4] = true;
						break;
					case site_compliance:
						mDataTableFlagArray[5] = true;
						break;
					default:
						break;
				}
			}
		}

		private void InitTab(int iResTitle)
		{
			ActionBar.Tab tab = ActionBar.NewTab();
			tab.SetText(iResTitle);
			tab.TabSelected += HandleTabSelected;
			tab.TabReselected += HandleTabReselected;
			ActionBar.AddTab(tab);
		}

		/// <summary>
		/// The tab order must match the slots that HandleTabSelected expects: slot 0 is the key
		/// info title and slot 6 is comments.
		/// </summary>
		private void InitialiseTabs()
		{
			if (m_pageradapter == null)
			{
				// Counting is done only when the adapter is created, so repeated calls do not
				// inflate mNumberOfDataTables.
				foreach (bool bTable in mDataTableFlagArray)
				{
					if (bTable)
						mNumberOfDataTables++;
				}

				m_pageradapter = new OnSitePagerAdapter(SupportFragmentManager, mAssessmentId, mDataTableFlagArray, mNumberOfDataTables);
			}

			View viewContainer = FindViewById(Resource.Id.tabContainer);
			m_viewpager = viewContainer.JavaCast<ViewPager>();

			InitTab(Resource.String.tab_keyinfo);
			InitTab(Resource.String.tab_sitecharacteristics);
			InitTab(Resource.String.tab_tables);
			InitTab(Resource.String.tab_controls);
			InitTab(Resource.String.tab_observations);
			InitTab(Resource.String.tab_images);
			InitTab(Resource.String.tab_comments);

			// These indices must follow the adapter layout at 3 + n and 4 + n. The observations
			// fragment is registered as a filter observer of the controls fragment, and so is this
			// activity.
			var controlsFragment = m_pageradapter.InstantiateItem(m_viewpager, mNumberOfDataTables + 3) as MainFragControls;
			var observationsFragment = m_pageradapter.InstantiateItem(m_viewpager, mNumberOfDataTables + 4) as MainFragObservations;

			// Register the observations fragment with the controls fragment
			controlsFragment.RegisterObsFilterObserver(observationsFragment);
			controlsFragment.RegisterObsFilterObserver(this);

			ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;

			m_viewpager.PageSelected += HandlePageSwipe;
			m_viewpager.Adapter = m_pageradapter;
			// Every page is kept alive so the controls and observations fragments cached in the
			// adapter stay the ones actually on screen.
			m_viewpager.OffscreenPageLimit = 7 + mNumberOfDataTables;
		}

		/// <summary>
		/// Keeps the tab bar in step with the page. Pages 2 through 2 + n all select tab 2. Pages
		/// from 3 + n select page − n, so with n = 2 page 6 selects tab 4.
		/// </summary>
		private void HandlePageSwipe(object sender, ViewPager.PageSelectedEventArgs eventArgs)
		{
			mSwiped = true;

			if (eventArgs.Position >= 2 && eventArgs.Position <= (2 + mNumberOfDataTables))
			{
				// Any of the dataTables (inclusive)
				ActionBar.SetSelectedNavigationItem(2);
			}
			else if (eventArgs.Position >= (3 + mNumberOfDataTables))
			{
				// Selecting a tab from code raises TabSelected, which converts the index back to
				// the same page.
				ActionBar.SetSelectedNavigationItem(eventArgs.Position - mNumberOfDataTables);
			}
			else
			{
				ActionBar.SetSelectedNavigationItem(eventArgs.Position);
			}

			HideKeyboard();
			RemoveDeleteMode();
		}

		private void RemoveDeleteMode()
		{
		}

		/* This method hides the keyboard*/
		private void HideKeyboard()
		{
			Context context = Window.Context;
			InputMethodManager inputMgr = context.GetSystemService(Context.InputMethodService) as InputMethodManager;
			if (inputMgr != null)
			{
				if (context is FragmentActivity)
				{
					FragmentActivity activity = context as FragmentActivity;
					// No view may have focus, in which case the token is null.
					IBinder token = activity.CurrentFocus?.WindowToken;

					inputMgr.HideSoftInputFromWindow(token, 0);
					//Remove focus from all views.
					activity.Window.DecorView.ClearFocus();
				}
			}
		}

		/// <summary>
		/// This is the inverse of the mapping in HandlePageSwipe. Tabs below 3 map one to one, and
		/// with n = 2 tab 5 goes to page 7.
		/// </summary>
		private void HandleTabSelected(object sender, ActionBar.TabEventArgs eventArgs)
		{
			// Since we have defined a unique number of elements (atm) unlike previously.
			// Assign to currentItem position appropriately given what was selected in the NavTab.
			// Any index >=3 would now have the dataTable displacement applied to it
			if (ActionBar.SelectedNavigationIndex == 2 && m_viewpager.CurrentItem > 2 && m_viewpager.CurrentItem <= 2 + mNumberOfDataTables)
			{
				// A swipe back onto a data table page selects the tables tab, which stays on that page
			}
			else if (ActionBar.SelectedNavigationIndex < 3)
			{
				m_viewpager.CurrentItem = ActionBar.SelectedNavigationIndex;
			}
			else
			{
				m_viewpager.CurrentItem = ActionBar.SelectedNavigationIndex + mNumberOfDataTables;
			}
		}

		/// <summary>
		/// A tap on the tables tab while a data table page is showing returns to the tables
		/// container on page 2.
		/// </summary>
		private void HandleTabReselected(object sender, ActionBar.TabEventArgs eventArgs)
		{
			if (mSwiped == false)
			{
				if (ActionBar.SelectedNavigationIndex == 2)
				{
					/* If we currently are on the table fragment and the user presses tables then return to
					 * the fragment containing the table elements
					 */
					m_viewpager.SetCurrentItem(2, true);
				}
			}

			// The flag is cleared on every reselect so that only the first reselect after a swipe
			// is suppressed.
			mSwiped = false;
		}

		/// <summary>
		/// Takes a pager index, that is 2 plus the table slot, and not a tab index.
		/// </summary>
		public void DataTableSelected(int position)
		{
			m_viewpager.SetCurrentItem(position, true);
		}

		/// <summary>
		/// The controls fragment must already have been created by the adapter, otherwise
		/// GetFragmentControls returns null.
		/// </summary>
		public void UpdateControls()
		{
			m_pageradapter.GetFragmentControls().TableUpdatedFromCharacteristics();
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();

			ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.activity_back_base, menu);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					OnBackPressed();
					return true;

				default:
					break;
			}

			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Jumps to the observations page at 4 + n after switching it to the report observation
		/// view.
		/// </summary>
		public void FilterChanged()
		{
			// this is a delegate method called by the controls fragment when the observations filter changes
			m_pageradapter.GetFragmentObservations().SwitchToReportObservationView();
			// and set the view on the observation tab
			m_viewpager.CurrentItem = mNumberOfDataTables + 4;
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			outState.PutBoolean(RECREATE_ALL_ONSITE, true);
			base.OnSaveInstanceState(outState);
		}
	}
}
