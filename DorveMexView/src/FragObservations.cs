using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using CustomUIElements;
using DatabaseUtility;
using Java.Lang;
using static DorveMexController.Controllers;
using CalbeRel;
using DorveMexView.Enumerations;
using System;
using System.Collections.Generic;

namespace DorveMexView
{
    /// <summary>
    /// Shows one observation list in one of three modes: positive, negative, or historic
    /// (selectable past observations). The mode flags must be set before OnCreateView, since that
    /// is where the adapter and header columns are chosen.
    /// </summary>
    public class FragObservations : Fragment, ITableObserver
    {
        private ListView m_lvObservations;
        private AdapterReportObservation m_adapObservations;
        private AdapterHistoricObservation m_adapHistoricObservation;
        private ReportObservation m_obsClicked;
        private ProgressBar m_pbLoading;
        private int m_iNumUpdateCalls;
        private IParcelable listViewState;
        public const int EDIT_EXISTING = 1;
        public bool IsPositiveObservations { private get; set; }

        public bool ShouldFilterObservations { private get; set; }

        public bool IsHistoricObservations { private get; set; }

        /// <summary>Default constructor. When used particpant obervations are handled</summary>
        public FragObservations()
        {
            IsPositiveObservations = true;
            IsHistoricObservations = false;
            ShouldFilterObservations = false;
        }
        /// <summary>When a positive observation is being handled</summary>
        /// <param name="bPositiveObservations">true if it is a positive observation, false if Negative</param>
        /// <param name="bIsHistoricObservations">true if historic observations are shown</param>
        public FragObservations(bool bPositiveObservations, bool bIsHistoricObservations)
        {
            IsPositiveObservations = bPositiveObservations;
            IsHistoricObservations = bIsHistoricObservations;
            ShouldFilterObservations = false;
        }

        /// <summary>Create view for the fragment</summary>
        /// <param name="inflater">The inflater</param>
        /// <param name="container">View group container</param>
        /// <param name="savedInstanceState">Bundle</param>
        /// <returns>Inflated view</returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View ret = inflater.Inflate(Resource.Layout.of_lv_observations, container, false);
            // Get items associated with the view
            m_lvObservations = ret.FindViewById(Resource.Id.lvObservations) as ListView;
            // Only one of the two adapters is created, so the other stays null and its update
            // method returns early; ResetView and GetSelectedObservation need the historic adapter
            // and are only usable in historic mode.
            if (!IsHistoricObservations)
            {
                // Create and set the adapter
                m_adapObservations = new AdapterReportObservation(Activity, IsHistoricObservations);
                m_lvObservations.Adapter = m_adapObservations;
                // Item clicks (edit/delete popup) are wired only for report observations; historic
                // rows have no click handler here.
                m_lvObservations.ItemClick += OnClickObservation;
            }
            else
            {
                m_adapHistoricObservation = new AdapterHistoricObservation(Activity);
                m_lvObservations.Adapter = m_adapHistoricObservation;
            }
            // Set header visibilities
            LinearLayout lyHeader = (ret.FindViewById(Resource.Id.lyHeader) as LinearLayout);
            if (IsHistoricObservations)
            {
                var txtPositiveProblems = (lyHeader.FindViewById(Resource.Id.tvColProblemHeader) as TextView);
                txtPositiveProblems.Visibility = ViewStates.Gone;
            }
            else
            {
                if (IsPositiveObservations)
                {
                    var txtNegativeProblem = lyHeader.FindViewById(Resource.Id.tvColPositiveProblemHeader) as TextView;
                    txtNegativeProblem.Visibility = ViewStates.Gone;
                    var txtNegativeSolution = lyHeader.FindViewById(Resource.Id.tvColPositiveSolutionHeader) as TextView;
                    txtNegativeSolution.Visibility = ViewStates.Gone;
                }
                else
                {
                    var txtPositiveProblems = (lyHeader.FindViewById(Resource.Id.tvColProblemHeader) as TextView);
                    txtPositiveProblems.Visibility = ViewStates.Gone;
                }
                var txtOtherContributingFactor = lyHeader.FindViewById(Resource.Id.tvColOtherHeader) as TextView;
                txtOtherContributingFactor.Visibility = ViewStates.Gone;
            }
            // Get the loading bar
            m_pbLoading = ret.FindViewById<ProgressBar>(Resource.Id.pbLoadingObservation);
            // Counts in-flight list loads. A load that finishes while another is still pending
            // drops its result, so only the last request fills the list.
            m_iNumUpdateCalls = 0;
            // Set the list first
            if (IsHistoricObservations)
            {
                UpdateHistoricListAsync(null);
            }
            else
            {
                UpdateListAsync();
            }
            // Restores the scroll position captured in OnPause or before a delete; the list may
            // still be loading at this point, so the update methods restore it again after
            // filling.
            if (listViewState != null)
            {
                Console.WriteLine("Trying to restore ListView state");
                m_lvObservations.OnRestoreInstanceState(listViewState);
            }
            // Reloads the list whenever the observation table changes; this must be balanced by
            // the unregister in OnDestroyView or a destroyed view would keep receiving updates.
            ObservableTable<ReportObservation>.RegisterObserver(this);
            return ret;
        }

        /// <summary>Save the listview state at runtime</summary>
        public override void OnPause()
        {
            Console.WriteLine("Saving listview state @ onPause");
            listViewState = m_lvObservations.OnSaveInstanceState();
            base.OnPause();
        }

        /// <summary>Fragment about to be destroyed</summary>
        public override void OnDestroyView()
        {
            ObservableTable<ReportObservation>.UnregisterObserver(this);
            base.OnDestroyView();
        }

        /// <summary>Asynchronously update the list item of observations</summary>
        public async void UpdateListAsync()
        {
            // Returns in historic mode, where this adapter is never created.
            if (m_adapObservations == null)
                return;
            // Example: two rapid calls raise the counter to 2; whichever finishes first sees 2 and
            // discards its result, drops it to 1, and the later one sees 1 and fills the list.
            m_iNumUpdateCalls++;
            m_adapObservations.Clear();
            // Show the loading screen
            m_pbLoading.Visibility = ViewStates.Visible;
            // Get the list asynchronously
            List<ReportObservation> lstObs = await AssessmentController.GetReportObservationsAsync(IsPositiveObservations, ShouldFilterObservations);
            // If only 1 is being called, not busy switching the observation bank
            if (m_iNumUpdateCalls == 1)
            {
                // Update the list if mulitple calls
                m_pbLoading.Visibility = ViewStates.Gone;
                // Cleared again because rows may have been added between the first clear and the
                // await returning.
                m_adapObservations.Clear();
                if (lstObs != null)
                    m_adapObservations.AddAll(lstObs);
            }
            // Decremented on every path, including discarded results, so the counter returns to 0
            // once all loads finish.
            m_iNumUpdateCalls--;
            if (listViewState != null)
            {
                Console.WriteLine("Trying to restore ListView state");
                m_lvObservations.OnRestoreInstanceState(listViewState);
            }
        }

        /// <summary>Reset view</summary>
        /// <param name="saveAdded">Save added observations to list</param>
        public void ResetView(bool saveAdded = false)
        {
            m_adapHistoricObservation.ResetSelection(saveAdded);
        }

        /// <summary>Asynchronously update the list item of observations</summary>
        public async void UpdateHistoricListAsync(Constants.OnDataReturn delReturn)
        {
            // Returns when not in historic mode, where this adapter is never created.
            if (m_adapHistoricObservation == null)
                return;
            m_iNumUpdateCalls++;
            m_adapHistoricObservation.Clear();
            // Show the loading screen
            m_pbLoading.Visibility = ViewStates.Visible;
            // Used together with the loaded list: if historic observations exist but the list
            // comes back empty, the caller is told through delReturn with code 3.
            bool bHistoricExists = await AssessmentController.GetHistoricObservationsExistsAsync();
            // Get the list asynchronously
            List<PreviousNegativeObservation> lstHistoricObservations = await AssessmentController.GetHistoricObservationsAsync();
            // If only 1 is being called, not busy switching the observation bank
            if (m_iNumUpdateCalls == 1)
            {
                // Update the list if mulitple calls
                m_pbLoading.Visibility = ViewStates.Gone;
                m_adapHistoricObservation.Clear();
                if (lstHistoricObservations != null)
                {
                    m_adapHistoricObservation.AddAll(lstHistoricObservations);
                    // Single & evaluates both sides without short-circuiting; with bool operands
                    // the result is the same as &&.
                    if (lstHistoricObservations.Count == 0 & bHistoricExists && delReturn != null)
                    {
                        delReturn(3, GetString(Resource.String.of_historic_observations_exists_empty));
                    }
                }
            }
            m_iNumUpdateCalls--;
            if (listViewState != null)
            {
                Console.WriteLine("Trying to restore ListView state");
                m_lvObservations.OnRestoreInstanceState(listViewState);
            }
        }

        /// <summary>Get the selected observation from the historic list</summary>
        /// <returns>The selected observation</returns>
        public List<PreviousNegativeObservation> GetSelectedObservation()
        {
            return m_adapHistoricObservation.GetSelectedObservation();
        }

        /// <summary>Click on an observation</summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Item click event args</param>
        private void OnClickObservation(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Get the observation
            m_obsClicked = m_adapObservations.GetItem(e.Position);
            ReportControl reportControl = m_obsClicked.LinkReportControl;
            // Clicks on rows without a linked report control are ignored, since the popup title is
            // built from it.
            if (m_obsClicked is null || reportControl is null) return;
            // Create a new quick action
            QuickAction qaClick = new(Activity, 
                isImageViewer: false, isTileView: false);
            // Add edit and delete action items
            qaClick.AddActionItem(new ActionItem((int)OnSite.AssessObservationOption.Edit,
                Resources.GetString(Resource.String.of_edit),
                AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.action_about, null)));
            qaClick.AddActionItem(new ActionItem((int)OnSite.AssessObservationOption.Delete,
                Resources.GetString(Resource.String.of_delete),
                AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.action_delete_2, null)));
            // Add an event handler for the click on the observation
            qaClick.Click += OnClickObsQuickAction;
            // Set the title
            string sObsTitle = HtmlText.FromHtml(reportControl.DetailHtml).ToString();
            // Popup title is cut to the first 30 characters plus "...", e.g. a 45-character detail
            // becomes 33 characters.
            if (sObsTitle.Length > 30)
                sObsTitle = sObsTitle[0..30] + "...";
            qaClick.Title = reportControl.Code + " - " + sObsTitle;
            // Get the item selected
            View vItem = m_lvObservations.GetChildAt(e.Position - m_lvObservations.FirstVisiblePosition);
            // Show the popup
            qaClick.Show(vItem);
        }

        /// <summary>Click of the click on an observation (Edit or delete)</summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Item click event args</param>
        private void OnClickObsQuickAction(object sender, QuickAction.ItemClickEventArgs e)
        {
            // Both actions act on m_obsClicked, the observation stored by the last row click.
            switch (e.Action.ActionId)
            {
                case (int)OnSite.AssessObservationOption.Edit:
                    // Edit the observation
                    Intent intentedit = new(Activity, typeof(ActivityAddObservation));
                    intentedit.PutExtra("EditExisting", m_obsClicked.Id);
                    // The result returns to OnActivityResult with this request code.
                    StartActivityForResult(intentedit, EDIT_EXISTING);
                    ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
                    break;
                case (int)OnSite.AssessObservationOption.Delete:
                    // Save the listview state
                    listViewState = m_lvObservations.OnSaveInstanceState();
                    // Delete the observation
                    ReportControl reportControl = m_obsClicked.LinkReportControl;
                    // The linked control keeps separate positive and negative counts; the one
                    // matching the observation type is lowered by one.
                    if (m_obsClicked.Type == "Positive")
                    {
                        // Decrement
                        reportControl.PositiveCount -= 1;
                    }
                    else
                    {
                        // Decrement
                        reportControl.NegativeCount -= 1;
                    }
                    // Update report control
                    AssessmentController.UpdateRecord(reportControl);
                    // Update the mapping
                    UpdateObservationMapping();
                    // Delete the observation
                    _ = AssessmentController.DeleteRecordAsync(m_obsClicked);
                    // Delete files
                    UpdateFileReferences(m_obsClicked.Id, m_obsClicked.ProblemFile);
                    UpdateFileReferences(m_obsClicked.Id, m_obsClicked.SolutionFile);
                    UpdateFileReferences(m_obsClicked.Id, m_obsClicked.CommentsFile);
                    // Update the list
                    UpdateListAsync();
                    // Update controls
                    (Activity as TabActivityOnSite).UpdateControls();
                    break;
            }
        }

        /// <summary>Return from an activity</summary>
        /// <param name="requestCode">Request code of the associated activity</param>
        /// <param name="resultCode">The result (ok or cancel)</param>
        /// <param name="data">Intent data</param>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Cancelled edits change nothing.
            if (resultCode == (int)Android.App.Result.Ok)
            {
                switch (requestCode)
                {
                    case EDIT_EXISTING:
                        // Update controls
                        (Activity as TabActivityOnSite).UpdateControls();
                        return;
                }
            }
            return;
        }

        /// <summary>Update the problem solution mappings when deleting an observation</summary>
        private async void UpdateObservationMapping()
        {
            // Check if it has mapping and remove it
            DynamicObservationMapping mapping = await AssessmentController.GetMappingFromReportObservationAsync(m_obsClicked);
            if (mapping != null)
            {
                // Unlock the mapping
                mapping.AddedObservationId = int.MaxValue;
                // Update the mapping
                AssessmentController.UpdateRecord(mapping);
            }
        }

        /// <summary>Update the file references on delete</summary>
        /// <param name="observationId">Observation to update</param>
        /// <param name="ids">File Ids to update</param>
        private void UpdateFileReferences(int observationId, string ids)
        {
            if (string.IsNullOrEmpty(ids))
                return;
            // File fields hold comma-separated ids; each must parse as an int or Convert.ToInt32
            // throws.
            string[] colIds = ids.Split(',', System.StringSplitOptions.None);
            foreach (string id in colIds)
            {
                // Get the file, remove associated id, and save it
                AssessmentFile file = AssessmentController.GetRecordById<AssessmentFile>(Convert.ToInt32(id));
                file.RemoveObservationId(observationId);
                AssessmentController.UpdateRecord(file);
            }
        }

        public void TableUpdated()
        {
            // Table notifications can arrive off the UI thread, and the list and adapter must only
            // be touched on the UI thread.
            Activity.RunOnUiThread(() =>
            {
                UpdateListAsync();
            });
        }
    }
}
