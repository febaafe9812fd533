/*
 * Hosts the controls screen: a search box, a browse/filter bar, bulk verify and exclude buttons,
 * and a child FragControls list that shows the results. Each search or filter asks
 * AssessmentController for a list of ReportControl items and passes it through
 * SearchResultsReceived into the child list, then refreshes the bulk-button icons. The
 * "pref_excludedcontrols" user preference is read before every query as the include-hidden flag,
 * and the show/hide toggle writes it. Picks from the browse activities come back through
 * OnActivityResult. The fragment registers as a table observer while its view exists, so outside
 * data changes also refresh the list.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using DatabaseUtility;
using static DorveMexController.Controllers;
using CalbeRel;

namespace DorveMexView
{
	/// <summary>
	/// Also relays observation-filter changes to registered observers and lets a caller start
	/// activities whose results come back to this fragment.
	/// </summary>
	public class MainFragControls : Fragment, ITableObserver
	{
		// Search
		private ImageView m_btnSearch;
		private EditText m_etSearch;

		// Browse Controls
		private TextView m_tvBrowseControls;
		private ImageView m_btnBrowseControls;
		private ImageView m_btnBrowseControlsCancel;
		private ImageView m_btnVerifyAll; 
		private ImageView m_btnExcludeAll;
		private ImageView m_ivObservationCount;
		private ImageView m_btnShowHideControls;
		private ImageView m_btnShowHideObservations;
		private ProgressBar m_pbChecking;
		/// <summary>
		/// Mirrors the "app_pref_showobservationcount" preference and decides whether the
		/// observation-count icon is visible.
		/// </summary>
		private bool m_bShowObservations;
		/// <summary>
		/// Tag list last returned by the browse activity, sent back to it when the user reopens the
		/// browse screen from the filter text.
		/// </summary>
		private string[] m_asLastTagsFound;

		// Controls List
		private FragControls m_fragControls;

		// Filtered Observations
		private List<IFilteredObservationObserver> m_lstFilteredObservationObservers = 
			new List<IFilteredObservationObserver>();

		// Requests
		public const int REQUEST_BROWSECONTROLS = 1;
		/// <summary>
		/// Both of these request codes lead to the same refresh in OnActivityResult.
		/// </summary>
		public const int REQUEST_ADDCUSTOMCONTROL = 2;
		public const int REQUEST_ADDOBSERVATION = 3;
		/// <summary>
		/// OnActivityResult has no case for this code, so an OK result with it does nothing here.
		/// </summary>
		public const int REQUEST_DOWNLOAD_WITH_SELECTION = 4;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View layout = inflater.Inflate(Resource.Layout.main_frag_controls, container, false);
			m_etSearch = layout.FindViewById(Resource.Id.etSearch) as EditText;
			m_btnBrowseControls = layout.FindViewById(Resource.Id.ivBrowse) as ImageView;
			// A child fragment that already exists, for example one restored by the child fragment
			// manager, is reused and only relinked to this parent; otherwise a new one is created
			// and committed into the container.
			m_fragControls = ChildFragmentManager.FindFragmentById(Resource.Id.frag_controls_list) as FragControls;
			if (m_fragControls == null) 
			{
				FragmentTransaction trans = ChildFragmentManager.BeginTransaction();
				m_fragControls = new FragControls(this);
				trans.Replace(Resource.Id.frag_controls_list, m_fragControls);
				trans.Commit();
			}
			else m_fragControls.ParentFragControls = this;

			// Search
			m_btnSearch = layout.FindViewById(Resource.Id.btnSearch) as ImageView;
			m_btnSearch.Click += OnSearchClickedAsync;

			// Browse Controls
			m_tvBrowseControls = layout.FindViewById(Resource.Id.tvBrowseControls) as TextView;
			m_tvBrowseControls.Click += OnBrowseClickedFromTextView;
			m_btnBrowseControls = layout.FindViewById(Resource.Id.ivBrowse) as ImageView;
			m_btnBrowseControls.Click += OnBrowseClicked;		
			m_btnVerifyAll = layout.FindViewById(Resource.Id.btnMarkAllVerified) as ImageView;
			m_btnVerifyAll.Click += OnVerifyAllClicked;
			m_ivObservationCount = layout.FindViewById(Resource.Id.ivCount) as ImageView;
			m_btnExcludeAll = layout.FindViewById(Resource.Id.btnMarkAllIncluded) as ImageView;
			m_btnExcludeAll.Click += OnExcludeAllClicked;
			m_btnBrowseControlsCancel = layout.FindViewById(Resource.Id.ivBrowseCancel) as ImageView;
			m_btnBrowseControlsCancel.Click += OnClickCancelFilterAsync;
			m_pbChecking = layout.FindViewById(Resource.Id.pbChecking) as ProgressBar;

			// Add Custom Control
			ImageView btnAddCustomControl = layout.FindViewById(Resource.Id.ivAdd) as ImageView;
			m_btnShowHideControls = layout.FindViewById(Resource.Id.ivShowExcluded) as ImageView;
			m_btnShowHideObservations = layout.FindViewById(Resource.Id.ivShowObs) as ImageView;

			btnAddCustomControl.Click += OnClickAddCustomControl;
			m_btnShowHideControls.Click += OnClickShowHideControls;
			m_btnShowHideObservations.Click += OnClickShowHideObservations;
			// The observation-count flag is set to true and saved each time the view is created,
			// so it does not carry over from the last view.
			m_bShowObservations = true;
			ViewUtility.SetUserPreference("app_pref_showobservationcount", Activity, m_bShowObservations);
			SetShowHideImage();

			// Help?
			ImageView ivHelp = layout.FindViewById(Resource.Id.ivHelp) as ImageView;
			ivHelp.Click += (object sender, EventArgs e) => { HelpManager.ShowDialog(Activity, HelpManager.HelpDialog.CONTROLS); };

			// Each edit to the search text starts a new search.
			m_etSearch.AfterTextChanged += OnSearchTextChangedAsync;
			// Fills the list with every control once, then registers for table changes;
			// OnDestroyView unregisters to match.
			GetAllReportControlsAsync();
			ObservableTable<ReportControl>.RegisterObserver(this);
			return layout;
		}

		private async void GetAllReportControlsAsync()
		{
			// The excluded-controls preference doubles as the include-hidden flag passed to the
			// controller.
			ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bIncludeHidden);
			SearchResultsReceived(await AssessmentController.SearchAllReportControlsAsync(bIncludeHidden));
		}

		/// <summary>
		/// Clears any browse filter by loading all controls again, resetting the label to the
		/// all-controls text and showing the browse icon in place of the cancel icon.
		/// </summary>
		private async void OnClickCancelFilterAsync(object sender, EventArgs e)
		{
			ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bIncludeHidden);
			SearchResultsReceived(await AssessmentController.SearchAllReportControlsAsync(bIncludeHidden));
			m_tvBrowseControls.Text = Resources.GetString(Resource.String.view_controls_allcontrols);
			SetBrowseControlsIcon(true);
		}

		/// <summary>
		/// Exactly one of the two icons is visible: true shows browse (no filter active), false
		/// shows cancel (a filter can be cleared).
		/// </summary>
		private void SetBrowseControlsIcon(bool bBrowse)
		{
			if (bBrowse)
			{
				m_btnBrowseControlsCancel.Visibility = ViewStates.Gone;
				m_btnBrowseControls.Visibility = ViewStates.Visible;
			}
			else
			{
				m_btnBrowseControlsCancel.Visibility = ViewStates.Visible;
				m_btnBrowseControls.Visibility = ViewStates.Gone;
			}
		}

		public override void OnDestroyView()
		{
			ObservableTable<ReportControl>.UnregisterObserver(this);
			base.OnDestroyView();
		}

		/// <summary>
		/// Flips the excluded-controls preference, updates its icon, then has the child re-run its
		/// last search so the list follows the new setting.
		/// </summary>
		private async void OnClickShowHideControls(object sender, EventArgs e)
		{
			ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bShowExcluded);
			bShowExcluded = !bShowExcluded;
			ViewUtility.SetUserPreference("pref_excludedcontrols", Activity, bShowExcluded);
			SetShowHideImage();
			await m_fragControls.RepeatLastSearchAsync();
		}

		/// <summary>
		/// Flips the observation-count flag, saves it, updates the icon and re-runs the child's
		/// last search.
		/// </summary>
		private async void OnClickShowHideObservations(object sender, EventArgs e)
		{
			m_bShowObservations = !m_bShowObservations;
			ViewUtility.SetUserPreference("app_pref_showobservationcount", Activity, m_bShowObservations);
			SetShowHideObservations();
			await m_fragControls.RepeatLastSearchAsync();
		}

		/// <summary>
		/// Sets the icon for the show hide excluded images
		/// </summary>
		private void SetShowHideImage()
		{
			ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bShowExcluded);
			// The exclude-all button is shown only while excluded controls are in the list.
			if (bShowExcluded)
			{
				m_btnShowHideControls.SetImageResource(Resource.Drawable.icon_shownotexcluded);
				m_btnExcludeAll.Visibility = ViewStates.Visible;
			}
			else 
			{
				m_btnShowHideControls.SetImageResource(Resource.Drawable.icon_showexcluded);
				m_btnExcludeAll.Visibility = ViewStates.Gone;
			}
		}

		private void SetShowHideObservations()
		{
			if (m_bShowObservations)
			{
				m_btnShowHideObservations.SetImageResource(Resource.Drawable.icon_showobservations);
				m_ivObservationCount.Visibility = ViewStates.Visible;
			}
			else
			{
				m_btnShowHideObservations.SetImageResource(Resource.Drawable.icon_hideobservations);
				m_ivObservationCount.Visibility = ViewStates.Gone;
			}
		}

		private void OnClickAddCustomControl(object sender, EventArgs e)
		{
			Intent intent = new Intent(Activity, typeof(ActivityAddCustomControl));
			StartActivityForResult(intent, REQUEST_ADDCUSTOMCONTROL);
			ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
		}

		/// <summary>
		/// After the user confirms, the progress bar replaces the verify-all button until the child
		/// finishes, and then the bulk icons are refreshed.
		/// </summary>
		private void OnVerifyAllClicked(object sender, EventArgs e)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
			string sTitle = Resources.GetString(Resource.String.main_markverified);
			builder.SetTitle(sTitle);
			builder.SetMessage(sTitle + "?");
			builder.SetPositiveButton(Resource.String.button_yes, async (s, i) => 
			{
				m_pbChecking.Visibility = ViewStates.Visible;
				m_btnVerifyAll.Visibility = ViewStates.Gone;
				await m_fragControls.VerifyAllAsync();
				m_pbChecking.Visibility = ViewStates.Gone;
				m_btnVerifyAll.Visibility = ViewStates.Visible;
				SetMultiButtons();
			});
			builder.SetNegativeButton(Resource.String.button_no, (s, i) => { });
			builder.Show();
		}

		/// <summary>
		/// Same confirm-and-progress flow as verify-all, but it also calls NotifyReportObservations
		/// after the child's exclude pass.
		/// </summary>
		private void OnExcludeAllClicked(object sender, EventArgs e)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
			string sTitle = Resources.GetString(Resource.String.main_markincluded);
			builder.SetTitle(sTitle);
			builder.SetMessage(sTitle + "?");
			builder.SetPositiveButton(Resource.String.button_yes, async (s, i) => 
			{
				m_pbChecking.Visibility = ViewStates.Visible;
				m_btnExcludeAll.Visibility = ViewStates.Gone;
				await m_fragControls.ExcludeAllAsync();
				m_pbChecking.Visibility = ViewStates.Gone;
				m_btnExcludeAll.Visibility = ViewStates.Visible;
				SetMultiButtons();
				AssessmentController.NotifyReportObservations();
			});
			builder.SetNegativeButton(Resource.String.button_no, (s, i) => { });
			builder.Show();
		}

		private async void OnSearchTextChangedAsync(object sender, AfterTextChangedEventArgs e)
		{
			ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bIncludeHidden);
			SearchResultsReceived(await AssessmentController.SearchReportControlsAsync(m_etSearch.Text, bIncludeHidden));
		}

		/// <summary>
		/// A null result leaves the current list and icons unchanged.
		/// </summary>
		private void SearchResultsReceived(List<ReportControl> lstResults)
		{
			if (lstResults != null)
			{
				m_fragControls.UpdateControlsList(lstResults);
				SetMultiButtons();
			}
		}

		/// <summary>
		/// Set the icon on the exclude/verify all buttons
		/// </summary>
		private void SetMultiButtons()
		{
			// Runs before AllIncluded and AllVerified are read, so each icon matches the state of
			// the list now shown.
			m_fragControls.GetMultiState();
			if (m_fragControls.AllIncluded) m_btnExcludeAll.SetImageResource(Resource.Drawable.icon_allincluded);
			else m_btnExcludeAll.SetImageResource(Resource.Drawable.icon_allexcluded);
			if (m_fragControls.AllVerified) m_btnVerifyAll.SetImageResource(Resource.Drawable.icon_allverified);
			else m_btnVerifyAll.SetImageResource(Resource.Drawable.icon_allunverified);
		}

		/// <summary>
		/// Handles the search button when in search view (when search text visible)
		/// and cancels the search view if the search button is triggered.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event args.</param>
		private async void OnSearchClickedAsync(object sender, EventArgs e)
		{
			// The search button toggles: when the box is hidden it opens it, and when the box is
			// visible it closes it and restores the earlier results.
			if (m_etSearch.Visibility == ViewStates.Gone)
			{
				m_etSearch.Visibility = ViewStates.Visible; // show the search box
				m_btnSearch.SetImageResource(Resource.Drawable.icon_searchactive);

				// set focus
				m_etSearch.Text = "";
				m_etSearch.RequestFocus();
				m_tvBrowseControls.Visibility = ViewStates.Gone;

				// show keyboard
				InputMethodManager imm = Activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
				imm.ShowSoftInput(m_etSearch, ShowFlags.Forced);
			}
			else
			{
				// First restores the last tag search, then re-runs the last search, in that order.
				await CancelSearchButtonsAsync();
				await RepeatLastSearchAsync();
			}
		}

		/// <summary>
		/// Hides the search box and keyboard, shows the filter label again and reloads the last
		/// tag-based search.
		/// </summary>
		private async System.Threading.Tasks.Task CancelSearchButtonsAsync()
		{
			// close search component
			m_etSearch.Visibility = ViewStates.Gone;
			m_btnSearch.SetImageResource(Resource.Drawable.icon_search);
			m_tvBrowseControls.Visibility = ViewStates.Visible;

			// hide the keyboard
			InputMethodManager imm = Activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
			imm.HideSoftInputFromWindow(m_etSearch.WindowToken, 0);

			// reset the search
			ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bIncludeHidden);
			SearchResultsReceived(await AssessmentController.RepeatLastTagSearchAsync(bIncludeHidden));
		}

		private async System.Threading.Tasks.Task RepeatLastSearchAsync()
		{
			ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bIncludeHidden);
			SearchResultsReceived(await AssessmentController.RepeatLastSearchAsync(bIncludeHidden));
		}

		/// <summary>
		/// Handles the browse clicked event from the text view containing the last tag clicked
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event args.</param>
		private async void OnBrowseClickedFromTextView(object sender, EventArgs e)
		{
			// Extract the group and the tag from the selection text
			int iColonIndex = m_tvBrowseControls.Text.IndexOf(':');
			if (iColonIndex == -1)
			{
				OnBrowseClicked(sender, e);
				return; // "All Controls", "Not Yet Verified" 
			}
			string sGroupName = m_tvBrowseControls.Text.Substring(0, iColonIndex);

			// Close the control search if we're in search view
			if (m_etSearch.Visibility == ViewStates.Visible)
			{
				await CancelSearchButtonsAsync();
			}

			// Open the activity
			Intent intent = new Intent(Activity, typeof(ActivityBrowseControlTags));
			intent.PutExtra("GroupName", sGroupName);
			intent.PutExtra("TagListSent", m_asLastTagsFound);
			StartActivityForResult(intent, REQUEST_BROWSECONTROLS);
			ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
		}

		/// <summary>
		/// Handles the filter clicked event when no previous selection has been made
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event args.</param>
		private async void OnBrowseClicked(object sender, EventArgs e)
		{
			// Starts browsing at the group level, since no earlier group selection is known.
			if (m_etSearch.Visibility == ViewStates.Visible)
			{
				await CancelSearchButtonsAsync();
			}
			Intent intent = new Intent(Activity, typeof(ActivityBrowseControlGroups));
			StartActivityForResult(intent, REQUEST_BROWSECONTROLS);
			ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			// Any result other than OK, for example a cancelled activity, still re-runs the last
			// search.
			if (resultCode == (int)Result.Ok)
			{
				switch(requestCode)
				{
					case REQUEST_BROWSECONTROLS:
			            // A null data intent leaves the current filter and tag list as they are.
			            if (data != null)
			            {
							string sControlTag = data.GetStringExtra("ControlTag");
							string sControlGroup = data.GetStringExtra("ControlGroup");
							// The returned tag list is kept so the same browse screen can be
							// reopened later from the filter label.
							m_asLastTagsFound = data.GetStringArrayExtra("TagList");
							ProcessBrowseControlsResultAsync(sControlTag, sControlGroup);
			            }
						break;
				   	case REQUEST_ADDCUSTOMCONTROL:
				   	case REQUEST_ADDOBSERVATION:
						// a control or observation has been added - refresh
						m_fragControls.RepeatLastSearchAsync();
						break;
				}
			}
			else
			{
				RepeatLastSearchAsync();
			}
		}
				
		/// <summary>
		/// Applies a browse pick by matching the tag text against the localized label strings: the
		/// all-controls label loads everything, the not-yet-verified label loads unverified
		/// controls, and any other text filters by tag. A null or empty tag changes nothing.
		/// </summary>
		private async void ProcessBrowseControlsResultAsync(string sControlTag, string sControlGroup)
		{
			ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bIncludeHidden);

			if (sControlTag == null || sControlTag == "") return;
			if (sControlTag == Resources.GetString(Resource.String.view_controls_allcontrols))
			{
				SearchResultsReceived(await AssessmentController.SearchAllReportControlsAsync(bIncludeHidden));
				m_tvBrowseControls.Text = Resources.GetString(Resource.String.view_controls_allcontrols);
				SetBrowseControlsIcon(true);
			}
			else if (sControlTag == Resources.GetString(Resource.String.view_controls_notyetverified))
			{
				SearchResultsReceived(await AssessmentController.GetUnverifiedControlsAsync(bIncludeHidden));
				m_tvBrowseControls.Text = Resources.GetString(Resource.String.view_controls_notyetverified);
				SetBrowseControlsIcon(false);
			}
			else // display the grouped selection with a underline on the groupname
			{
				// Builds the "Group: Tag" label that OnBrowseClickedFromTextView parses later. For
				// group "Fire" and tag "Alarms" the text is "Fire: Alarms", and the underline
				// covers characters 0 to 4, only the group name.
				SpannableStringBuilder ssb = new SpannableStringBuilder(sControlGroup + ": " + sControlTag);
				ssb.SetSpan(new UnderlineSpan(), 0, sControlGroup.Length, SpanTypes.ExclusiveExclusive);
				m_tvBrowseControls.TextFormatted = ssb;
				SearchResultsReceived(await AssessmentController.FilterByControlTagAsync(sControlTag, bIncludeHidden));
				// The cancel icon is shown so the user can drop this tag filter.
				SetBrowseControlsIcon(false);
			}
		}

		// allows the MainActivity to launch an add observation from the FragObservations view
		public void ChildStartActivityForResult(Intent intent, int iRequestCode)
		{
			// Starting the activity from this fragment sends its result to this fragment's
			// OnActivityResult, where REQUEST_ADDOBSERVATION triggers a refresh.
			StartActivityForResult(intent, iRequestCode);
			ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
		}

		// Register the observation filter observer
		public void RegisterObsFilterObserver(IFilteredObservationObserver obs)
		{
			// Observers are kept in the order they were added, and the same observer can be added
			// more than once.
			m_lstFilteredObservationObservers.Add(obs);
		}

		// Notify observers that the filter has changed
		public void ObsFilterChanged()
		{
			// Calls FilterChanged on each observer in the order they were registered.
			foreach (IFilteredObservationObserver observer in m_lstFilteredObservationObservers)
			{
				observer.FilterChanged();
			}
		}

		/// <summary>
		/// Callback when the ReportControls and ReportObservations change from anywhere
		/// </summary>
		public void TableUpdated()
		{
			// General table changes let the child update its current list through
			// UpdateListAfterExternalChange.
			TableUpdateAsync();
		}

		/// <summary>
		/// Callback when the ReportControls and ReportObservations change by characteristic changes
		/// </summary>
		public void TableUpdatedFromCharacteristics()
		{
			// Changes coming from characteristics instead make the child re-run its last search in
			// full.
			TableUpdateFromCharacteristicsAsync();
		}

		private async void TableUpdateAsync()
		{
			await m_fragControls.UpdateListAfterExternalChange();
			// The icons are refreshed only after the child has finished updating, so they reflect
			// the new list.
			SetMultiButtons();
		}

		private async void TableUpdateFromCharacteristicsAsync()
		{
			await m_fragControls.RepeatLastSearchAsync();
			SetMultiButtons();
		}
	}
}
