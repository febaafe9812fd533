/*
 * Runs the observations tab, which has two modes switched by a pair of toggle buttons. In report
 * mode, two child FragObservations lists show negative and positive observations. Filter icons
 * choose which of the two lists is visible, and an optional control filter is read from
 * AssessmentController.ReportControlFilterBy. In historical mode, a third child list shows past
 * negative observations, which can be imported singly or in bulk through add activities, or
 * downloaded from related assessments. OnActivityResult refreshes that list after each successful
 * return. For downloads it saves the chosen assessments, shows a progress overlay and starts an
 * async download, and the download's callback, DownloadComplete, removes the overlay. OnCreateView
 * must run before anything else, since it binds every view field and child fragment.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using CustomUIElements;
using DatabaseUtility;
using Newtonsoft.Json;
using static DorveMexController.Controllers;
using CalbeRel;
using System;
using System.Collections.Generic;

namespace DorveMexView
{
    /// <summary>
    /// Receives FilterChanged through IFilteredObservationObserver and re-reads the shared control
    /// filter from AssessmentController.
    /// </summary>
    public class MainFragObservations : Fragment, IFilteredObservationObserver
    {
        /// <summary>
        /// Bar that shows the active control filter; it is visible only while ReportControlFilterBy
        /// holds a control.
        /// </summary>
        LinearLayout m_llFilter;
        TextView m_tvControlId;
        TextView m_tvControlDetail;
        FrameLayout m_frameNegativeObs;
        FrameLayout m_framePositiveObs;
        /// <summary>
        /// Child lists shown in report mode; StartFiltering and StopFiltering switch their
        /// ShouldFilterObservations flags and reload them.
        /// </summary>
        FragObservations m_fragNegativeObs;
        FragObservations m_fragPositiveObs;
        /// <summary>
        /// Historical list: its selection feeds the import buttons, and it is refreshed after each
        /// successful activity result.
        /// </summary>
        FragObservations m_fragHistoricNegativeObs;
        ImageView m_ivAllObservations;
        ImageView m_ivPositiveObservations;
        ImageView m_ivNegativeObservations;

        View m_vGreyLine;

        private LinearLayout m_reportObservationView;
        private LinearLayout m_historicObservationView;

        private ToggleButton m_reportToggleButton;

        private ToggleButton m_historicToggleButton;

        /// <summary>
        /// True in report mode and false in historical mode; UpdateVisibleLayout reads it to decide
        /// which container is shown.
        /// </summary>
        private bool m_isReportObservationSelected;
        private TextView m_observationLabel;

        private Button m_importButton;
        private Button m_downloadHistoricButton;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater,
            Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment framework attaches the returned view
            // itself.
            View v = inflater.Inflate(Resource.Layout.frag_observationtab2, container, false);

            m_llFilter = v.FindViewById(Resource.Id.llFilter) as LinearLayout;
            m_tvControlId = v.FindViewById(Resource.Id.tvControlId) as TextView;
            m_tvControlDetail = v.FindViewById(Resource.Id.tvControlDescription) as TextView;

            ImageView ivRemove = v.FindViewById(Resource.Id.ivRemoveControlId) as ImageView;

            m_frameNegativeObs = v.FindViewById(Resource.Id.flNegativeObservations) as FrameLayout;
            m_framePositiveObs = v.FindViewById(Resource.Id.flPositiveObservations) as FrameLayout;

            m_ivAllObservations = v.FindViewById(Resource.Id.ivAllObservations) as ImageView;
            m_ivPositiveObservations = v.FindViewById(Resource.Id.ivPositiveObservations) as ImageView;
            m_ivNegativeObservations = v.FindViewById(Resource.Id.ivNegativeObservations) as ImageView;

            m_vGreyLine = v.FindViewById<View>(Resource.Id.vGrayLine);
            m_reportObservationView = v.FindViewById(Resource.Id.reportObservationView) as LinearLayout;
            m_historicObservationView = v.FindViewById(Resource.Id.historicObservationView) as LinearLayout;
            m_observationLabel = v.FindViewById(Resource.Id.observationLabel) as TextView;
            m_reportToggleButton = v.FindViewById(Resource.Id.comparativeToggleButton) as ToggleButton;
            m_historicToggleButton = v.FindViewById(Resource.Id.historicToggleButton) as ToggleButton;
            m_importButton = v.FindViewById(Resource.Id.importButton) as Button;
            m_downloadHistoricButton = v.FindViewById(Resource.Id.downloadHistoricButton) as Button;

            m_isReportObservationSelected = true;
            m_ivAllObservations.Click += OnClickAllObservations;
            m_ivPositiveObservations.Click += OnClickPositiveObservations;
            m_ivNegativeObservations.Click += OnClickNegativeObservations;
            ivRemove.Click += OnClickRemoveFilter;
            m_importButton.Click += OnClickAddPreviousObservation;
            m_downloadHistoricButton.Click += OnClickDownloadHistoricObservations;

            // With no user, m_currentAssessment stays null, so SaveRelatedAssessmentList later
            // returns false.
            User user = DatabaseInterface.GetUser();
            if (user == null)
            {
                Toast.MakeText(Activity, "Can't find the existing User", ToastLength.Short).Show();
            }
            else
            {
                m_currentAssessment = AssessmentController.GetRecordById<Assessment>(user.ActiveAssessmentID);
            }

            UpdateVisibleLayout();

            // Looks for child fragments already registered with ParentFragmentManager, so a
            // recreated view reuses them instead of stacking duplicates. When none exist, both
            // lists are created and committed in one transaction.
            m_fragNegativeObs = (FragObservations)ParentFragmentManager.FindFragmentById(
                Resource.Id.flNegativeObservations);

            if (m_fragNegativeObs == null)
            {
                var ft = ParentFragmentManager.BeginTransaction();

                // The first constructor argument matches the IsPositiveObservations value that the
                // else branch sets on reused fragments.
                m_fragNegativeObs = new FragObservations(false, false);
                m_fragPositiveObs = new FragObservations(true, false);

                ft.Replace(Resource.Id.flNegativeObservations, m_fragNegativeObs);
                ft.Replace(Resource.Id.flPositiveObservations, m_fragPositiveObs);
                // Commit only schedules the transaction, but the fragment objects already exist,
                // so the filtering calls below can set their flags at once.
                ft.Commit();
            }
            else
            {
                m_fragPositiveObs = (FragObservations)ParentFragmentManager.FindFragmentById(
                    Resource.Id.flPositiveObservations);

                m_fragNegativeObs.IsPositiveObservations = false;
                m_fragPositiveObs.IsPositiveObservations = true;
            }

            m_fragHistoricNegativeObs = (FragObservations)ParentFragmentManager.FindFragmentById(
                Resource.Id.flHistoricalNegativeObservations);
            if (m_fragHistoricNegativeObs == null)
            {
                var ft = ParentFragmentManager.BeginTransaction();
                // The second constructor argument is true only for this historical list.
                m_fragHistoricNegativeObs = new FragObservations(false, true);
                ft.Replace(Resource.Id.flHistoricalNegativeObservations, m_fragHistoricNegativeObs);
                ft.Commit();
            }

            // Reapplies a control filter left set in AssessmentController; when none is set,
            // StopFiltering also reloads both lists unfiltered.
            if (AssessmentController.ReportControlFilterBy == null)
                StopFiltering();
            else
                StartFiltering();

            // Each new view starts with both lists shown, whatever filter was chosen before.
            UpdateObservations(ObservationFilter.All);

            ImageView ivHelpImage = v.FindViewById(Resource.Id.imgHelpImageReportObservation) as ImageView;
            ImageView ivHistoricalHelpImage = v.FindViewById(Resource.Id.imgHelpImageHistoricalObservation) as ImageView;

            ivHelpImage.Click += (object sender, EventArgs e) =>
            {
                HelpManager.ShowDialog(Activity, HelpManager.HelpDialog.OBSERVATIONS);
            };

            ivHistoricalHelpImage.Click += (object sender, EventArgs e) =>
            {
                HelpManager.ShowDialog(Activity, HelpManager.HelpDialog.HISTORICAL_OBSERVATIONS);
            };

            m_reportToggleButton.Click += ReportObservationTogglePressed;
            m_historicToggleButton.Click += HistoricObservationTogglePressed;

            return v;
        }

        /// <summary>
        /// A ToggleButton flips Checked before its Click fires, so Checked being false here means
        /// the already active button was tapped. Setting it back to true keeps exactly one of the
        /// pair checked, making the two buttons act like radio buttons.
        /// </summary>
        private void ReportObservationTogglePressed(object sender, EventArgs eventArgs)
        {
            if (m_reportToggleButton.Checked)
            {
                m_historicToggleButton.Checked = false;
                // The label and layout change only when the mode actually changes.
                if (!m_isReportObservationSelected)
                {
                    m_isReportObservationSelected = true;
                    m_observationLabel.SetText(Resource.String.report_observation);
                    UpdateVisibleLayout();
                }
            }
            else
            {
                m_reportToggleButton.Checked = true;
            }
        }

        /// <summary>
        /// Mirrors ReportObservationTogglePressed for the historical button.
        /// </summary>
        private void HistoricObservationTogglePressed(object sender, EventArgs eventArgs)
        {
            if (m_historicToggleButton.Checked)
            {
                m_reportToggleButton.Checked = false;
                if (m_isReportObservationSelected)
                {
                    m_isReportObservationSelected = false;
                    m_observationLabel.SetText(Resource.String.historical_observation_label);
                    UpdateVisibleLayout();
                }
            }
            else
            {
                m_historicToggleButton.Checked = true;
            }
        }

        /// <summary>
        /// Lets callers switch modes in code. No click event fires, so both toggles are set here by
        /// hand.
        /// </summary>
        public void SwitchToReportObservationView()
        {
            if (!m_isReportObservationSelected)
            {
                m_historicToggleButton.Checked = false;
                m_isReportObservationSelected = true;
                m_observationLabel.SetText(Resource.String.report_observation);
                UpdateVisibleLayout();
                m_reportToggleButton.Checked = true;
            }
        }

        enum ObservationFilter
        {
            All,
            Negative,
            Positive
        }

        /// <summary>
        /// Invisible, unlike Gone, keeps the hidden container's layout space.
        /// </summary>
        private void UpdateVisibleLayout()
        {
            if (m_isReportObservationSelected)
            {
                m_historicObservationView.Visibility = ViewStates.Invisible;
                m_reportObservationView.Visibility = ViewStates.Visible;
            }
            else
            {
                m_reportObservationView.Visibility = ViewStates.Invisible;
                m_historicObservationView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Stores the filter, then shows one or both frames and swaps the icons so the chosen one
        /// is drawn in its selected form. For example, Negative hides the positive frame, fills the
        /// red icon, switches the all icon to alllist and hides the grey separator, which is shown
        /// only when both lists are visible.
        /// </summary>
        private void UpdateObservations(ObservationFilter eObsFilter)
        {
            m_eFilter = eObsFilter;

            switch (m_eFilter)
            {
                case ObservationFilter.All:
                    {
                        m_frameNegativeObs.Visibility = ViewStates.Visible;
                        m_framePositiveObs.Visibility = ViewStates.Visible;

                        m_ivAllObservations.SetImageResource(Resource.Drawable.list);
                        m_ivNegativeObservations.SetImageResource(Resource.Drawable.redx2);
                        m_ivPositiveObservations.SetImageResource(Resource.Drawable.greentick);

                        m_vGreyLine.Visibility = ViewStates.Visible;
                    }
                    break;
                case ObservationFilter.Negative:
                    {
                        m_frameNegativeObs.Visibility = ViewStates.Visible;
                        m_framePositiveObs.Visibility = ViewStates.Gone;

                        m_ivAllObservations.SetImageResource(Resource.Drawable.alllist);
                        m_ivNegativeObservations.SetImageResource(Resource.Drawable.redfilled);
                        m_ivPositiveObservations.SetImageResource(Resource.Drawable.greentick);

                        m_vGreyLine.Visibility = ViewStates.Gone;
                    }
                    break;
                case ObservationFilter.Positive:
                    {
                        m_frameNegativeObs.Visibility = ViewStates.Gone;
                        m_framePositiveObs.Visibility = ViewStates.Visible;

                        m_ivAllObservations.SetImageResource(Resource.Drawable.alllist);
                        m_ivNegativeObservations.SetImageResource(Resource.Drawable.redx2);
                        m_ivPositiveObservations.SetImageResource(Resource.Drawable.greenfilled);

                        m_vGreyLine.Visibility = ViewStates.Gone;
                    }
                    break;
            }
        }
        /// <summary>
        /// Current list filter; it is only written by UpdateObservations.
        /// </summary>
        ObservationFilter m_eFilter;

        private void OnClickNegativeObservations(object sender, EventArgs e)
        {
            UpdateObservations(ObservationFilter.Negative);
        }

        private void OnClickPositiveObservations(object sender, EventArgs e)
        {
            UpdateObservations(ObservationFilter.Positive);
        }

        private void OnClickAllObservations(object sender, EventArgs e)
        {
            UpdateObservations(ObservationFilter.All);
        }

        private void OnClickRemoveFilter(object sender, EventArgs e)
        {
            StopFiltering();
        }

        /// <summary>
        /// Branches on how many past observations are selected. One selection opens
        /// ActivityAddObservation with its id and needs a linked control. None shows a toast.
        /// Several are converted and passed as a JSON list to ActivityAddMultiObservations.
        /// </summary>
        void OnClickAddPreviousObservation(object sender, EventArgs eventArgs)
        {
            List<PreviousNegativeObservation> historicObservations = m_fragHistoricNegativeObs.GetSelectedObservation();

            if (historicObservations.Count == 1)
            {
                ReportControl reportControl = historicObservations[0].LinkReportControl;
                if(reportControl == null)
                {
                    Toast.MakeText(Activity, Resource.String.control_not_found, ToastLength.Short).Show();
                    return;
                }

                Intent intent = new Intent(Activity, typeof(ActivityAddObservation));
                intent.PutExtra(IntentParameters.AddHistoric, historicObservations[0].Id);
                StartActivityForResult(intent, REQUEST_ADDPREV_OBSERVATION);
                ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
            }
            else if (historicObservations.Count == 0)
            {
                Toast.MakeText(Activity, Resource.String.no_observation_selected, ToastLength.Short).Show();
            }
            else
            {
                // Example: three selections, one without a linked control, give a JSON list of
                // two, because ConvertToReportObservations skips that one.
                Intent intent = new Intent(Activity, typeof(ActivityAddMultiObservations));
                List<ReportObservation> observations = ConvertToReportObservations(historicObservations);
                string sObservation = JsonConvert.SerializeObject(observations);
                intent.PutExtra(IntentParameters.AddList, sObservation);
                StartActivityForResult(intent, REQUEST_ADD_MULTI_HISTORIC_OBS);
                ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
            }
        }

        /// <summary>
        /// Builds a new ReportObservation from each past negative observation. Problem, solution,
        /// comments and other text are copied, while priority, period and Resolved are reset to 0.
        /// The old priority is kept by name, and each copy is marked as having a verified control.
        /// </summary>
        List<ReportObservation> ConvertToReportObservations(List<PreviousNegativeObservation> negativeObservations)
        {
            List<ReportObservation> results = new List<ReportObservation>();

            foreach (PreviousNegativeObservation nob in negativeObservations)
            {
                ReportObservation reportObservation = ReportObservation.CreateNewRecord();
                reportObservation.ControlId = nob.ControlId;
                reportObservation.Problem = nob.Problem;
                reportObservation.ActionPriorityId = 0;
                reportObservation.ActionPeriod = 0;
                reportObservation.Type = nob.Type;
                reportObservation.Solution = nob.Solution;
                reportObservation.Comments = nob.Comments;
                reportObservation.AssessmentId = nob.AssessmentId;
                reportObservation.Publish = nob.Publish;
                reportObservation.Resolved = 0;
                reportObservation.Resolution = nob.Resolution;
                reportObservation.ReportControlId = nob.ReportControlId;
                reportObservation.PreviousPriorityName = nob.ActionPriorityName;
                reportObservation.ControlVerified = true;

                ReportControl control = nob.LinkReportControl;
                // This overwrites the ReportControlId set above with the linked control's id. A
                // past observation with no linked control is left out, as the single selection
                // path refuses it.
                if (control == null) continue;
                reportObservation.ReportControlId = control.Id;

                results.Add(reportObservation);
            }
            return results;
        }

        /// <summary>
        /// In local-login mode it only shows the offline message. Otherwise it opens
        /// ActivityRelatedAssessments with the active task id and the assessment's saved
        /// ObservationRelatedList. With no user it returns silently.
        /// </summary>
        void OnClickDownloadHistoricObservations(object sender, EventArgs eventArgs)
        {
            if (UserAccountController.isLocalLogin())
            {
                Toast.MakeText(Activity, GetString(Resource.String.offline_mode), ToastLength.Long).Show();
            }
            else
            {
                Intent intent = new Intent(Activity, typeof(ActivityRelatedAssessments));
                User user = DatabaseInterface.GetUser();
                if (user == null)
                {
                    return;
                }
                Assessment currentAssessment = AssessmentController.GetRecordById<Assessment>(user.ActiveAssessmentID);
                intent.PutExtra(IntentParameters.ParentId, user.ActiveTaskDetailsID);
                intent.PutExtra(IntentParameters.CurrentRelatedList, currentAssessment.ObservationRelatedList);
                intent.PutExtra(IntentParameters.Type, "Type_new");
                intent.PutExtra(IntentParameters.IsOutstanding, true);
                intent.PutExtra(IntentParameters.IsObservationDownload, true);
                StartActivityForResult(intent, ActivityTask.REQUEST_SELECT_RELATED_ASSESSMENT);
                ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
            }
        }

        /// <summary>
        /// Only Ok results are handled. After the switch, the historical list is refreshed for any
        /// Ok result, including request codes not listed here.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (resultCode == (int)Android.App.Result.Ok)
            {
                switch (requestCode)
                {
                    case REQUEST_ADDPREV_OBSERVATION:
                    case REQUEST_ADD_MULTI_HISTORIC_OBS:
                        {
                            m_fragHistoricNegativeObs.ResetView(true);
                            ((TabActivityOnSite)(Activity)).UpdateControls();
                        }
                        break;
                    case ActivityTask.REQUEST_SELECT_RELATED_ASSESSMENT:
                        {
                            m_fragHistoricNegativeObs.ResetView(false);
                            // A failed save only shows a toast, and the download below still
                            // starts with the same selections.
                            string relatedSelections = data.GetStringExtra(IntentParameters.AssessmentSelections);
                            if (!SaveRelatedAssessmentList(relatedSelections))
                            {
                                Toast.MakeText(Activity, Resource.String.error_can_not_find_assessment, ToastLength.Short).Show();
                            }
                            // m_progressFragment must be set before the download can finish,
                            // because CheckAndRemoveProgressView reads it.
                            m_progressFragment = AddProgressFragment();
                            TaskDetails td = DatabaseInterface.GetTaskByAssessmentId(
                                    m_currentAssessment.Id);

                            SymetroTasksController.DownloadObservationsAsync(
                                td,
                               DownloadComplete,
                               relatedSelections
                                );
                        }
                        break;
                }
                m_fragHistoricNegativeObs.UpdateHistoricListAsync(null);
            }
        }

        /// <summary>
        /// Adds a progress fragment to the activity's root content container,
        /// Android.Resource.Id.Content, so it covers the whole screen until it is removed.
        /// </summary>
        public FragProgressBar AddProgressFragment()
        {
            FragmentManager fm = ParentFragmentManager;
            FragmentTransaction ft = fm.BeginTransaction();
            FragProgressBar fragProgress = FragProgressBar.NewInstance(GetString(Resource.String.OfflineModePleaseWait));
            ft.Add(Android.Resource.Id.Content, fragProgress);
            ft.Commit();
            return fragProgress;
        }

        /*
         * save any related assessment list to the one key assessment for previous negative observation fragment use
         * */
        private bool SaveRelatedAssessmentList(string selections)
        {
            // Stores the selections on the current assessment. UpdateAsync is not awaited, so true
            // is returned before the write completes.
            if (m_currentAssessment == null)
            {
                return false;
            }
            m_currentAssessment.ObservationRelatedList = selections;
            DatabaseInterface.Database.UpdateAsync(m_currentAssessment);
            return true;
        }

        /// <summary>
        /// Callback from the download. It is also passed to UpdateHistoricListAsync, which calls it
        /// only with code 3 when the refreshed list is empty. CheckAndRemoveProgressView's IsAdded
        /// check lets that second run pass safely.
        /// </summary>
        public void DownloadComplete(int iCode, object oData)
        {
            switch (iCode)
            {
                // On success the historical list reloads with this method as its callback, and the
                // progress view is removed straight away.
                case DatabaseUtility.Constants.SUCCESS:
                    m_fragHistoricNegativeObs.UpdateHistoricListAsync(new Constants.OnDataReturn(DownloadComplete));
                    CheckAndRemoveProgressView();
                    break;
                // For these three codes, oData is shown as the toast text; a value that is not a
                // string makes oData as string null.
                case DatabaseUtility.Constants.UNKNOWN_RESPONSE:
                case DatabaseUtility.Constants.INVALID_CREDENTIALS:
                case DatabaseUtility.Constants.BAD_RESULT:
                    CheckAndRemoveProgressView();
                    Toast.MakeText(Activity, oData as string, ToastLength.Short).Show();
                    break;
                case DatabaseUtility.Constants.NETWORK_DOWN:
                    CheckAndRemoveProgressView();
                    Toast.MakeText(Activity, GetString(Resource.String.error_network_connection_down), ToastLength.Short).Show();
                    break;
                // Any other code leaves the progress view on screen.
                default: break;
            }
        }

        /// <summary>
        /// The IsAdded check makes a repeat call harmless once the fragment has been removed.
        /// </summary>
        private void CheckAndRemoveProgressView()
        {
            if (m_progressFragment.IsAdded)
            {
                m_progressFragment.Remove();
            }
        }

        // ------------------------------------------
        // filtering functionality - modifies fragments on how to filter observation details
        // uses IFilteredObservationObserver
        // ------------------------------------------

        public void StartFiltering()
        {
            // With a control set, it shows the filter bar, flags both lists to filter, reloads
            // them and fills in the control's code and HTML detail.
            ReportControl control = AssessmentController.ReportControlFilterBy;

            if (control != null)
            {
                m_llFilter.Visibility = ViewStates.Visible;

                m_fragNegativeObs.ShouldFilterObservations = true;
                m_fragPositiveObs.ShouldFilterObservations = true;

                m_fragNegativeObs.UpdateListAsync();
                m_fragPositiveObs.UpdateListAsync();

                 m_tvControlId.Text = control.Code;
                m_tvControlDetail.TextFormatted = HtmlText.FromHtml(control.DetailHtml);
            }
            else
                m_llFilter.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Clears the shared filter as well as the flags, so a later StartFiltering or
        /// FilterChanged keeps the bar hidden until a new control is set.
        /// </summary>
        private void StopFiltering()
        {
            m_llFilter.Visibility = ViewStates.Gone;

            m_fragNegativeObs.ShouldFilterObservations = false;
            m_fragPositiveObs.ShouldFilterObservations = false;

            AssessmentController.ReportControlFilterBy = null;

            m_fragNegativeObs.UpdateListAsync();
            m_fragPositiveObs.UpdateListAsync();
        }

        /// <summary>
        /// Observer callback that re-reads ReportControlFilterBy through StartFiltering.
        /// </summary>
        public void FilterChanged()
        {
            this.StartFiltering();
        }

        /// <summary>
        /// Request codes matched in OnActivityResult, next to
        /// ActivityTask.REQUEST_SELECT_RELATED_ASSESSMENT.
        /// </summary>
        public const int REQUEST_ADDPREV_OBSERVATION = 1; // go Add Observation for historical observations
        public const int REQUEST_ADD_MULTI_HISTORIC_OBS = 2;

        /// <summary>
        /// Loaded in OnCreateView from the user's active assessment; used to save related
        /// selections and to look up the task for a download.
        /// </summary>
        private Assessment m_currentAssessment;

        /// <summary>
        /// Set by AddProgressFragment; it stays null until the first download request.
        /// </summary>
        private FragProgressBar m_progressFragment;
    }
}
