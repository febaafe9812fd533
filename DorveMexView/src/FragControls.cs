/*
 * Shows the report controls from the assessment's last search as a list. Each row offers icons to
 * include or exclude the control and to verify it, plus an observation count that opens the
 * control's observations. FragControls runs the search through AssessmentController, reading the
 * "pref_excludedcontrols" preference, and refills the AdapterControls it owns, either always or
 * only when the rows on screen differ. Tapping a row opens a QuickAction menu; the chosen action
 * either starts an activity through the parent fragment or sets the controller's observation
 * filter. AdapterControls draws rows with placeholder text, then fills them in a UI-thread
 * continuation that first checks the row still shows the same control. Icon taps persist changes
 * with AssessmentController.UpdateRecord.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using CustomUIElements;
using CalbeRel;
using static DorveMexController.Controllers;
using AndroidX.Core.Content;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using AndroidX.Fragment.App;

namespace DorveMexView
{
    /// <summary>
    /// Fragment holding the controls list; it relies on a MainFragControls parent for starting
    /// activities and for observation-filter changes.
    /// </summary>
    public class FragControls : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// The parent that gets filter-change notices and starts activities for this fragment. It
        /// stays null when the parameterless constructor is used until it is assigned.
        /// </summary>
        public MainFragControls ParentFragControls { private get; set; }
        private ListView m_lvControls;
        private AdapterControls m_adapter;
        /// <summary>
        /// Row chosen by the last item click, kept for the QuickAction callback, which receives
        /// only the action.
        /// </summary>
        private ReportControl m_rcLastClicked;

        /// <summary>
        /// Filled by GetMultiState. Both flags stay at their default false until it runs.
        /// </summary>
        public bool AllIncluded { get; private set; }
        public bool AllVerified { get; private set; }

        /// <summary>
        /// Android recreates fragments through a public parameterless constructor, so this one must
        /// exist even though it leaves ParentFragControls unset.
        /// </summary>
        public FragControls()
        {

        }

        public FragControls(MainFragControls parent)
        {
            ParentFragControls = parent;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_controls, container, false);

            m_lvControls = v.FindViewById(Resource.Id.lstControls) as ListView;
            m_adapter = new AdapterControls(Activity);
            // Rows only show their include and verify icons when ShowButtons is true; the adapter
            // defaults it to false.
            m_adapter.ShowButtons = true;
            // Lets the adapter pass observation-count taps back through GoToObservations.
            m_adapter.ParentFragment = this;
            m_lvControls.Adapter = m_adapter;

            m_lvControls.ItemClick += OnControlClick;
            m_lvControls.ScrollingCacheEnabled = false;
            
            // Not awaited, so the view is returned at once and the list fills when the search
            // completes. m_adapter is already set here, so the method's null guard passes.
            _ = RepeatLastSearchAsync();

            return v;
        }

        public override void OnDestroyView()
        {
            // Empties the adapter so it holds no controls once the view is gone; a later
            // OnCreateView builds a new adapter.
            m_adapter.Clear();
            base.OnDestroyView();
        }

        /// <summary>
        /// Reloads unconditionally and keeps the user's scroll position. The position is read
        /// before the adapter is cleared, because clearing resets what the list reports as visible.
        /// </summary>
        public async Task RepeatLastSearchAsync()
        {
            if (m_adapter == null)
            {
                return;
            }
            int iCurrentScrollPos = m_lvControls.FirstVisiblePosition;

            m_adapter.Clear();

            ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bShowExcluded);
            // Runs the controller's stored last search again, including excluded controls only
            // when the preference is on.
            List<ReportControl> lstControls = await AssessmentController.RepeatLastSearchAsync(bShowExcluded);
            
            UpdateControlsList(lstControls);

            // Puts the previously first visible row back at the top, e.g. row 14 stays at the top
            // after the reload.
            m_lvControls.SetSelectionFromTop(iCurrentScrollPos, 0);
            m_adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Replaces the list only when the rows on screen would change, so an unchanged refresh
        /// leaves the list alone. Worked case: an empty list reports LastVisiblePosition -1; with 0
        /// results neither check fires and the loop is empty, so nothing changes; with 3 results
        /// the second check replaces the list.
        /// </summary>
        public async Task RepeatLastSearchIfDifferentAsync()
        {
            ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bShowExcluded);
            List<ReportControl> lstControls = await AssessmentController.RepeatLastSearchAsync(bShowExcluded);
            // Sorted here so indexes line up with the adapter, which UpdateControlsList also fills
            // from a sorted list.
            lstControls.Sort();

            bool bChanged = false;
            // If no result comes back at the last visible index, the rows on screen cannot all
            // still exist.
            if(lstControls.Count <= m_lvControls.LastVisiblePosition)
            {
                bChanged = true;
            }
            else if (m_lvControls.LastVisiblePosition < 0 && lstControls.Count > 0)
            {
                bChanged = true;
            }
            else
            {
                try
                {
                    // Only rows on screen are compared, by Id, up to LastVisiblePosition. Both lists
                    // are sorted the same way, so matching indexes can be compared directly.
                    for (int i = m_lvControls.FirstVisiblePosition; i <= m_lvControls.LastVisiblePosition; i++)

                    {
                        ReportControl rcAdapter = m_adapter.GetItem(i);
                        ReportControl rcList = lstControls[i];

                        if (rcAdapter.Id != rcList.Id)
                        {
                            bChanged = true;
                            break;
                        }
                    }
                }
                catch (Java.Lang.IndexOutOfBoundsException)
                {
                    bChanged = true;
                }
            }

            if (bChanged)
            {
                UpdateControlsList(lstControls);
            }
        }

        /// <summary>
        /// Unlike RepeatLastSearchIfDifferentAsync, always replaces the contents, and unlike
        /// RepeatLastSearchAsync, does not restore the scroll position.
        /// </summary>
        public async Task UpdateListAfterExternalChange()
        {
            ViewUtility.GetUserPreference("pref_excludedcontrols", Activity, out bool bShowExcluded);
            List<ReportControl> lstControls = await AssessmentController.RepeatLastSearchAsync(bShowExcluded);
            lstControls.Sort();
            UpdateControlsList(lstControls);
        }

        private void OnControlClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (m_adapter == null)
            {
                return;
            }

            // Read from the adapter at click time; later callbacks use this stored control even if
            // the list has since been refilled.
            m_rcLastClicked = m_adapter.GetItem(e.Position);

            QuickAction qa = new QuickAction(Activity, isImageViewer: false, isTileView: false);

            ActionItem[] aryActions = new ActionItem[]
            {
                new ActionItem( (int)QuickAction.Action.AddPositiveObservation, Resources.GetString(Resource.String.control_positiveobservation), ContextCompat.GetDrawable(Context, Resource.Drawable.positive24dp)),
                new ActionItem( (int)QuickAction.Action.AddNegativeObservation, Resources.GetString(Resource.String.control_negativeobservation), ContextCompat.GetDrawable(Context, Resource.Drawable.negative24dp)),
                new ActionItem( (int)QuickAction.Action.Edit,   Resources.GetString(Resource.String.general_edit), ContextCompat.GetDrawable(Context, Resource.Drawable.ic_pencil_white_24dp)),
                new ActionItem( (int)QuickAction.Action.Filter, Resources.GetString(Resource.String.control_filterby), ContextCompat.GetDrawable(Context, Resource.Drawable.ic_action_mini_send))
            };
            // The four actions are added in a fixed order. Their ActionIds are what
            // OnControlQuickActionClick switches on.
            foreach (ActionItem ai in aryActions) qa.AddActionItem(ai);

            qa.Click += OnControlQuickActionClick;
            // GetChildAt takes an index among visible children, not an adapter position. With
            // position 12 and first visible 10, the menu anchors to child 2.
            qa.Show(m_lvControls.GetChildAt(e.Position - m_lvControls.FirstVisiblePosition));
        }

        /// <summary>
        /// Each launching case fills an intent with the clicked control's Id and a request code.
        /// Filter sets the controller's filter and leaves the intent null, so no activity starts.
        /// </summary>
        private void OnControlQuickActionClick(object sender, QuickAction.ItemClickEventArgs e)
        {
            Intent intntNewActivity = null;
            int iActivityCode = 0;
            switch (e.Action.ActionId)
            {
                case (int)QuickAction.Action.AddPositiveObservation:
                    intntNewActivity = new Intent(Activity, typeof(ActivityAddObservation));
                    intntNewActivity.PutExtra("Type", "Positive");
                    intntNewActivity.PutExtra("ReportControlId", m_rcLastClicked.Id);
                    iActivityCode = (int)ActivityCodes.AddObservation;
                    break;
                case (int)QuickAction.Action.AddNegativeObservation:
                    intntNewActivity = new Intent(Activity, typeof(ActivityAddObservation));
                    intntNewActivity.PutExtra("Type", "Negative");
                    intntNewActivity.PutExtra("ReportControlId", m_rcLastClicked.Id);
                    iActivityCode = (int)ActivityCodes.AddObservation;
                    break;
                case (int)QuickAction.Action.Edit:
                    intntNewActivity = new Intent(Activity, typeof(ActivityAddCustomControl));
                    intntNewActivity.PutExtra("EditExisting", m_rcLastClicked.Id);
                    iActivityCode = (int)ActivityCodes.EditReportControl;
                    break;
                case (int)QuickAction.Action.Filter:
                    AssessmentController.ReportControlFilterBy = m_rcLastClicked;
                    if (ParentFragControls != null) ParentFragControls.ObsFilterChanged();
                    break;
            }

            // Started through the parent fragment together with the request code that identifies
            // the action.
            if (intntNewActivity != null) ParentFragControls.ChildStartActivityForResult(intntNewActivity, iActivityCode);
        }

        /// <summary>
        /// Used by row observation-count taps; does the same as the Filter quick action, but
        /// without its null check on the parent.
        /// </summary>
        public void GoToObservations(ReportControl control)
        {
            AssessmentController.ReportControlFilterBy = control;
            ParentFragControls.ObsFilterChanged();
        }

        /// <summary>
        /// Sorts the caller's list in place before copying it into the adapter, so the passed list
        /// comes back reordered.
        /// </summary>
        public void UpdateControlsList(List<ReportControl> lstControls)
        {
            if (m_adapter == null)
            {
                return;
            }

            lstControls.Sort();

            m_adapter.Clear();
            m_adapter.AddAll(lstControls);
        }

        /// <summary>
        /// Scans the adapter's rows and stops early once both flags are false. An empty list leaves
        /// both true. Only a status exactly equal to "Verified" counts as verified.
        /// </summary>
        public void GetMultiState()
        {
            if(m_adapter == null)
            {
                return;
            }

            List<ReportControl> lrc = m_adapter.GetReportControls();

            AllIncluded = true;
            AllVerified = true;

            foreach (ReportControl rc in lrc)
            {
                if (AllIncluded && rc.Included == false)
                {
                    AllIncluded = false;
                }
                if (AllVerified && rc.Status != "Verified")
                {
                    AllVerified = false;
                }
                if (AllIncluded == false && AllVerified == false)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Passes a copy of the current rows to the controller, then reloads so the rows show the
        /// new state.
        /// </summary>
        public async Task VerifyAllAsync()
        {
            if(m_adapter == null)
            {
                return;
            }

            List<ReportControl> lstRC = m_adapter.GetReportControls();
            await AssessmentController.VerifyAllAsync(lstRC);
            await RepeatLastSearchAsync();
        }

        /// <summary>
        /// Same flow as VerifyAllAsync, but excludes every listed control.
        /// </summary>
        public async Task ExcludeAllAsync()
        {
            if (m_adapter == null)
            {
                return;
            }

            List<ReportControl> lstRC = m_adapter.GetReportControls();
            await AssessmentController.ExcludeAllAsync(lstRC);
            await RepeatLastSearchAsync();
        }
    }
    /// <summary>
    /// Row adapter for ReportControl items. Rows are drawn in two steps: GetView resets the row,
    /// and LoadReportControl fills the details later.
    /// </summary>
    class AdapterControls : ArrayAdapter<ReportControl>
    {
        public bool ShowButtons { get; set; }
        public FragControls ParentFragment { get; set; }
        public AdapterControls(Context context)
            : base(context, Resource.Layout.view_controls_list_item_normal)
        {
            ShowButtons = false;
        }

        /// <summary>
        /// Recycled rows keep the widgets and listeners of a previous control, so every field is
        /// reset here. The "..." text marks the row as awaiting its load, and the Id tag names the
        /// control it is meant for.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View viewReportControl = convertView;
            if (viewReportControl == null)
            {
                LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
                viewReportControl = inflater.Inflate(Resource.Layout.view_controls_list_item_normal, parent, false);
            }

            TextView tvControlName = viewReportControl.FindViewById(Resource.Id.tvControlName) as TextView;
            ImageView ivIncludeInReport = viewReportControl.FindViewById(Resource.Id.ivIncludeInReport) as ImageView;
            ImageView ivVerified = viewReportControl.FindViewById(Resource.Id.ivVerified) as ImageView;
            TextView tvObservationCount = viewReportControl.FindViewById(Resource.Id.tvObservationsCount) as TextView;
            TextView tvControlDescription = viewReportControl.FindViewById(Resource.Id.tvControlDescription) as TextView;

            ReportControl rcControl = GetItem(position);

            tvControlName.Text = rcControl.Code;
            tvControlDescription.Text = "...";
            tvControlDescription.Tag = rcControl.Id;
            ivIncludeInReport.Visibility = ViewStates.Gone;
            ivVerified.Visibility = ViewStates.Gone;

            LoadReportControl(rcControl, tvControlDescription, ivIncludeInReport, ivVerified, tvObservationCount);

            return viewReportControl;
        }

        /// <summary>
        /// Fills a row's description, observation count and icons. Preferences are read on each
        /// call, so a changed setting shows on the next redraw.
        /// </summary>
        private void LoadReportControl(ReportControl control, TextView tvControlDescription, ImageView ivIncludeInReport, ImageView ivVerified, TextView tvObservationsCount)
        {
            // Only a row still showing the "..." placeholder is loaded. GetView sets it just
            // before calling here.
            if (tvControlDescription.Text != "...") return;

            // The same preference the fragment uses to include excluded controls in the search.
            ViewUtility.GetUserPreference("pref_excludedcontrols", Context, out bool bShowExcluded);
            ViewUtility.GetUserPreference("app_pref_showobservationcount", Context, out bool bShowObservationsCount);

            // Shown as "positive/negative". With 12 and 3 the text is "12/3": green covers indexes
            // 0 to 2 ("12"), red covers 3 to 4 ("3"), and the slash stays uncoloured.
            string countText = control.PositiveCount + "/" + control.NegativeCount;
            SpannableString spannableCount = new SpannableString(countText);
            spannableCount.SetSpan(new Android.Text.Style.ForegroundColorSpan(new Android.Graphics.Color(23, 158, 23)), 0, control.PositiveCount.ToString().Length, SpanTypes.ExclusiveExclusive);
            spannableCount.SetSpan(new Android.Text.Style.ForegroundColorSpan(new Android.Graphics.Color(255, 38, 38)), control.PositiveCount.ToString().Length + 1, countText.Length, SpanTypes.ExclusiveExclusive);

            ISpanned detailText = null;
            OnIconClickListener includelistener = null;
            OnIconClickListener verifylistener = null;
            OnIconClickListener goToObservations = null;

            // HtmlText keeps static parse state, so the HTML is parsed here on the UI thread; the
            // listeners are built off it. The lambda has no await, so all three locals are
            // assigned before the continuation runs.
            detailText = HtmlText.FromHtml(control.DetailHtml);
            // StartNew with an async lambda returns a Task of a Task. The continuation below is
            // attached to the outer one.
            Task.Factory.StartNew(async () =>
            {
                includelistener = new OnIconClickListener(this, ivIncludeInReport, ivVerified, tvObservationsCount, control, true);
                verifylistener = new OnIconClickListener(this, ivIncludeInReport, ivVerified, tvObservationsCount, control, false);
                goToObservations = new OnIconClickListener(this, ivIncludeInReport, ivVerified, tvObservationsCount, control, false);
            }).ContinueWith((t) =>
            {
                // A row that has been reused for another control meanwhile is left to that load
                if (t.Status == TaskStatus.RanToCompletion && (int)tvControlDescription.Tag == control.Id)
                {
                    if (detailText != null)
                    {
                        tvControlDescription.TextFormatted = detailText;
                    }

                    // The include icon appears only when excluded controls are listed and buttons
                    // are enabled; otherwise every visible row is included anyway.
                    if (bShowExcluded && ShowButtons)
                    {
                        ivIncludeInReport.Visibility = ViewStates.Visible;
                        SetIncludedInReportImage(control.Included, ivIncludeInReport, ivVerified);
                    }
                    else
                    {
                        ivIncludeInReport.Visibility = ViewStates.Gone;
                    }

                    if (bShowObservationsCount)
                    {
                        tvObservationsCount.Visibility = ViewStates.Visible;
                        tvObservationsCount.SetText(spannableCount, TextView.BufferType.Spannable);
                    }
                    else
                    {
                        tvObservationsCount.Visibility = ViewStates.Gone;
                    }

                    // The icon is set before the visibility decision below, which overrides the
                    // visibility SetIncludedInReportImage applied just above.
                    SetVerifiedImage(control.Status, ivVerified);
                    if (ShowButtons && control.Included)
                    {
                        ivVerified.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        ivVerified.Visibility = ViewStates.Gone;
                    }

                    if (includelistener != null)
                    {
                        ivIncludeInReport.SetOnClickListener(includelistener);
                    }
                    if (verifylistener != null)
                    {
                        ivVerified.SetOnClickListener(verifylistener);
                    }
                    if (goToObservations != null)
                    {
                        // goToObservations is built as a non-include listener, but OnClick checks
                        // for the count view first, so it always opens observations.
                        tvObservationsCount.SetOnClickListener(goToObservations);
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void GotoObservations(ReportControl control)
        {
            ParentFragment.GoToObservations(control);
        }

        /// <summary>
        /// Redraws the icons for the new Included value, then saves the control through the
        /// controller.
        /// </summary>
        private static void SetIncludedInReport(ImageView ivIncludeInReport, ImageView ivVerified, ReportControl rc)
        {
            SetIncludedInReportImage(rc.Included, ivIncludeInReport, ivVerified);
            AssessmentController.UpdateRecord(rc);
        }

        /// <summary>
        /// An excluded control also hides its verify icon, since verifying applies only to included
        /// controls.
        /// </summary>
        private static void SetIncludedInReportImage(bool bIncluded, ImageView ivIncludeInReport, ImageView ivVerified)
        {
            if (bIncluded)
            {
                ivIncludeInReport.SetImageResource(Resource.Drawable.ic_notes_white_36dp);
                ivVerified.Visibility = ViewStates.Visible;
            }
            else
            {
                ivIncludeInReport.SetImageResource(Resource.Drawable.ic_notes_remove_white_36dp);
                ivVerified.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Redraws the verified icon, then saves the control through the controller.
        /// </summary>
        private static void SetVerified(ImageView ivVerified, ReportControl rc)
        {
            SetVerifiedImage(rc.Status, ivVerified);
            AssessmentController.UpdateRecord(rc);
        }

        /// <summary>
        /// Any status other than exactly "Verified" gets the question icon.
        /// </summary>
        private static void SetVerifiedImage(string sStatus, ImageView ivVerified)
        {
            if (sStatus == "Verified")
            {
                ivVerified.SetImageResource(Resource.Drawable.ic_done_white_36dp);
            }
            else
            {
                ivVerified.SetImageResource(Resource.Drawable.ic_progressquestion_white_36dp);
            }
        }

        /// <summary>
        /// Returns a new list, so callers can keep using it after the adapter is cleared or
        /// refilled.
        /// </summary>
        public List<ReportControl> GetReportControls()
        {
            List<ReportControl> lrc = new List<ReportControl>();
            for (int i = 0; i < Count; i++)
            {
                lrc.Add(GetItem(i));
            }
            return lrc;
        }

        /// <summary>
        /// Java-backed click listener bound to one control's row widgets. One class serves the
        /// include icon, the verify icon and the count text.
        /// </summary>
        public class OnIconClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private ReportControl m_control;
            private bool m_bIsInclude;
            private ImageView m_ivIncludeInReport;
            private ImageView m_ivVerified;
            private TextView m_tvObservationsCount;
            /// <summary>
            /// Used to reach the fragment when the observation count is tapped.
            /// </summary>
            private AdapterControls m_parent;

            public OnIconClickListener(AdapterControls parent, ImageView ivIncludeInReport, ImageView ivVerified, TextView tvObservationsCount, ReportControl control, bool bIsInclude)
            {
                m_control = control;
                m_ivIncludeInReport = ivIncludeInReport;
                m_ivVerified = ivVerified;
                m_bIsInclude = bIsInclude;
                m_tvObservationsCount = tvObservationsCount;
                m_parent = parent;
            }

            /// <summary>
            /// The clicked view is checked first: the count text opens observations. After that,
            /// m_bIsInclude picks between toggling inclusion and toggling verification.
            /// </summary>
            public void OnClick(View view)
            {
                if (view == m_tvObservationsCount)
                {
                    m_parent.GotoObservations(m_control);
                    return;
                }

                if (m_bIsInclude)
                {
                    m_control.Included = !m_control.Included;
                    SetIncludedInReport(m_ivIncludeInReport, m_ivVerified, m_control);

                    // Called after the record update, so the controller can refresh anything built
                    // from the report's observations.
                    AssessmentController.NotifyReportObservations();
                }
                else
                {
                    // The status toggles in two states. Any value other than "Verified", including
                    // null, becomes "Verified".
                    if (m_control.Status == "Verified")
                    {
                        m_control.Status = "Unverified";
                    }
                    else
                    {
                        m_control.Status = "Verified";
                    }
                    SetVerified(m_ivVerified, m_control);
                }
            }
        }
    }
}
