/*
 * Lets the user pick related assessments and returns the choice to the calling activity.
 * ActivityRelatedAssessments reads its settings from Intent extras, builds an
 * AdapterRelatedAssessments and queries the RelatedAssessment rows for the parent id. Outside
 * observation-download mode, the adapter adds a leading new-assessment option and a trailing
 * in-progress option, and per-checkbox Click handlers keep those two exclusive. In
 * observation-download mode, OnCheckedChanged allows free multiple ticks. The add menu action
 * returns the chosen ids in the result Intent as a comma-separated string.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DorveMexController;
using CalbeRel;
using DatabaseUtility;
using System.Collections.Generic;
using System.Linq;
using System;

using System.Threading.Tasks;
using Android.Content.PM;
using Android.Runtime;
using Android.Graphics;

namespace DorveMexView
{
    [Activity(Label = "ActivityRelatedAssessments", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityRelatedAssessments : Activity
    {
        LinearLayout mWarningMessageSection;

        AdapterRelatedAssessments mAdapter;
        ListView mRelatedAssessmentListView;

        /// <summary>
        /// Whether the in-progress option is offered; read from IS_OUTSTANDING, with a default of
        /// true.
        /// </summary>
        bool mIsOutstanding = true;

        /// <summary>
        /// Parent assessment whose related rows are listed. It is -1 when the extra is missing,
        /// which makes LoadAssessmentsAsync skip the query.
        /// </summary>
        int mParentId;
        bool mIsObservationDownload;
        /// <summary>
        /// Ids the caller already chose, as a comma-separated string such as "12,40"; they are
        /// converted into RelatedAssessmentIds so those rows start ticked.
        /// </summary>
        string mRelatedAssessmentStringList;

        private List<RelatedAssessment> relatedAssessmentRecords { get; set; }
        /// <summary>
        /// Stays null when no current list was passed, and UpdateData then preselects nothing.
        /// </summary>
        private List<int> RelatedAssessmentIds;

        public const string INTENT_TYPE = "Type";
        public const string TYPE_DOWNLOADED = "Type_downloaded";
        public const string TYPE_NEW = "Type_new";

        public const string PARENT_ID = "parent_id";
        public const string CURRENT_RELATED_LIST = "current_related_list";
        public const string IS_OUTSTANDING = "is_outstanding";
        public const string IS_OBSERVATION_DOWNLOAD = "is_observation_download";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewUtility.InitialiseActivity(this);

            SetContentView(Resource.Layout.view_related_assessment_list);

            TextView selectPrevAssHeader = FindViewById(Resource.Id.selectPrevAssHeader) as TextView;
            View relatedAss_divider = FindViewById<View>(Resource.Id.relatedAss_divider);
            mWarningMessageSection = FindViewById(Resource.Id.warningMessageSection) as LinearLayout;
            TextView warningMessage = FindViewById(Resource.Id.warningMessage) as TextView;

            mRelatedAssessmentListView = FindViewById(Resource.Id.relatedAssessmentItem) as ListView;
            ImageView helpImageView = FindViewById(Resource.Id.helpImageView) as ImageView;
            View helpTextSeparator = FindViewById<View>(Resource.Id.helpTextSeparator);

            // Created before LoadAssessmentsAsync starts, because that method returns early while
            // the adapter is null.
            mAdapter = new AdapterRelatedAssessments(this);

            ActionBar.SetTitle(Resource.String.context_downloadSelection);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // The caller must put the Type extra; without it GetStringExtra returns null and
            // Equals cannot be called on it.
            bool isDownloaded = Intent.GetStringExtra(INTENT_TYPE).Equals(TYPE_DOWNLOADED);
            mIsObservationDownload = Intent.GetBooleanExtra(IS_OBSERVATION_DOWNLOAD, false);
            mParentId = Intent.GetIntExtra(PARENT_ID, -1);
            
            mRelatedAssessmentStringList = Intent.GetStringExtra(CURRENT_RELATED_LIST);
            
            if (!string.IsNullOrEmpty(mRelatedAssessmentStringList))
            {
                RelatedAssessmentIds = ConvertRelatedStringToList(mRelatedAssessmentStringList);
            }

            //Warning message is always hidden, unless we are downloading
            if (!isDownloaded)
            {
                mWarningMessageSection.Visibility = ViewStates.Gone;
            }
            else
            {
                mWarningMessageSection.Visibility = ViewStates.Visible;
            }

            //For downloading of observations, the logic is different so we need to hide items, rename headers etc
            if (mIsObservationDownload)
            {
                selectPrevAssHeader.Visibility = ViewStates.Gone;
                relatedAss_divider.Visibility = ViewStates.Gone;
                helpImageView.Visibility = ViewStates.Gone;
                helpTextSeparator.Visibility = ViewStates.Gone;

                ActionBar.SetTitle(Resource.String.context_downloadObservationSelection);

                // Observation mode shows the warning even when the type is not downloaded,
                // overriding the choice made above.
                mWarningMessageSection.Visibility = ViewStates.Visible;
                warningMessage.Text = GetString(Resource.String.observation_warning);
            }

            mIsOutstanding = Intent.GetBooleanExtra(IS_OUTSTANDING, true);

            // This is the same view as helpImageView; observation mode hides it, so this dialog is
            // only reachable in the normal mode.
            ImageView helpImgView = FindViewById(Resource.Id.helpImageView) as ImageView;
            helpImgView.Click += (sender, e) =>
            {
                 HelpManager.ShowDialog(this, HelpManager.HelpDialog.ASSESSMENTSELECTION);
            };

            mRelatedAssessmentListView.Adapter = mAdapter;
            
            //following safeguards against a rare crash observed in the wild
            mRelatedAssessmentListView.ScrollingCacheEnabled = false;
            // Started without awaiting so OnCreate returns at once; the list fills when the query
            // completes.
            _ = LoadAssessmentsAsync();
        }
        
        public async Task LoadAssessmentsAsync()
        {
            // Nothing is loaded when the parent id extra was missing, so the list stays empty.
            if (mAdapter == null || mParentId == -1)
            {
                return;
            }

            //create a database connection
            SQLiteAsyncConnection database = DatabaseInterface.CreateDBConnection();

            // Newest site visit first, so the assessment rows run from the latest to the oldest.
            relatedAssessmentRecords = await database.QueryAsync<RelatedAssessment>("SELECT * FROM RelatedAssessment WHERE AssessmentParentId = ? ORDER BY SiteVisitDate DESC", mParentId);
            
            //add in the extra wrappers to the list
            mAdapter.Clear();
            // Clear removes the rows shown so far. UpdateData then adds the option rows around the
            // query results and preselects any row whose id is in RelatedAssessmentIds.
            mAdapter.UpdateData(relatedAssessmentRecords, mIsOutstanding, RelatedAssessmentIds, mIsObservationDownload);

            mAdapter.NotifyDataSetChanged();
        }

        private List<int> ConvertRelatedStringToList(string stringList)
        {
            List<int> convertedList = new List<int>();

            // "12,40" yields 12 and 40; any piece that is not an integer, such as an empty one,
            // makes int.Parse throw.
            List<string> list = stringList.Split(',').ToList();
            foreach(string id in list)
            {
                convertedList.Add(int.Parse(id));
            }

            return convertedList;
        }
        
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.add_relatedAssessment_options_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                //only home button
                case Android.Resource.Id.Home:
                    //up button pressed
                    OnBackPressed();
                    break;

                case Resource.Id.action_add_related:
                    SetResult(Result.Ok);

                    // With nothing chosen, a toast is shown and the activity stays open for
                    // another try.
                    if (!mAdapter.IsSelectionMade())
                    {
                        Toast.MakeText(this, "Please make at least one selection", ToastLength.Short).Show();
                    }
                    else
                    {
                        string selections = mAdapter.GetSelections();

                        Intent returnIntent = new Intent();
                        // The receiver must read these exact key strings. The selections value
                        // comes from GetSelections, e.g. "0" for a completely new assessment or
                        // "12,40" for two assessments.
                        returnIntent.PutExtra("assessment_seclections", selections);
                        returnIntent.PutExtra("download_negative_observations", true);

                        SetResult(Result.Ok, returnIntent);
                       
                        Finish();
                    }
                    break;

                case Resource.Id.action_cancel_related:
                    SetResult(Result.Canceled);
                    Finish();

                    //set the animation for exiting the activity
                    ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);

                    break;

                default:
                    //execute default behaviour
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }

        public override void OnBackPressed()
        {
            // Back and the Up button both end with a Canceled result and the downward exit
            // animation.
            SetResult(Result.Canceled);
            base.OnBackPressed();

            //set the animation for exiting the activity
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
        }
    }

    /// <summary>
    /// Each row binds to an AssessmentAdapterWrapper whose selected flag lasts across row reuse.
    /// mSelectedIds tracks the chosen ids; UpdateData gives the new-assessment row id 0 and the
    /// in-progress row id -1.
    /// </summary>
    class AdapterRelatedAssessments : ArrayAdapter<AdapterRelatedAssessments.AssessmentAdapterWrapper>, Android.Widget.CompoundButton.IOnCheckedChangeListener
    {
        private readonly List<AdapterRelatedAssessments.AssessmentAdapterWrapper> mListItemsAdapterWrapper;
        private readonly Context mContext;
        private readonly HashSet<int> mSelectedIds = new HashSet<int>();
        /// <summary>
        /// One Click handler per checkbox instance, so a reused checkbox drops its previous row's
        /// handler before getting a new one.
        /// </summary>
        private readonly Dictionary<CheckBox, EventHandler> mClickHandlers = new Dictionary<CheckBox, EventHandler>();

        private bool mIsDownloadObservationsOnly;

        private bool mOutstanding = true;
        /// <summary>
        /// Set true once any id is ticked or preselected. The Click path only ever sets it to true,
        /// while OnCheckedChanged clears it when the set empties.
        /// </summary>
        private bool mSelectionMade = false;

        public AdapterRelatedAssessments(Context context) : base(context, Resource.Layout.view_related_assessment_items)
        {
            mListItemsAdapterWrapper = new List<AssessmentAdapterWrapper>();

            mContext = context;
        }

        /// <summary>
        /// Holds one row's display text and its ticked state. The id is 0 or -1 for the two option
        /// rows and the number parsed from the reference otherwise.
        /// </summary>
        internal class AssessmentAdapterWrapper
        {
            readonly long Id;
            readonly string Label;
            readonly string Reference;
            readonly string Date;

            bool IsSelected;

            /// <summary>
            /// Constructor taking in the standard object parameters
            /// </summary>
            /// <param name="id">object id</param>
            /// <param name="reference">reference for the assessment</param>
            /// <param name="label">label for the assessment</param>
            /// <param name="date">site visit date</param>
            public AssessmentAdapterWrapper(long id, string reference, string label, string date)
            {
                Id = id;
                Reference = reference;
                Label = label;
                Date = date;

                IsSelected = false;
            }

            /// <summary>
            /// Constructor taking in the standard object parameters as well as setting selected
            /// </summary>
            /// <param name="id">object id</param>
            /// <param name="reference">reference for the assessment</param>
            /// <param name="label">label for the assessment</param>
            /// <param name="date">site visit date</param>
            /// <param name="isSelected">determines if the item is currently being chosen</param>
            public AssessmentAdapterWrapper(long id, string reference, string label, string date, bool isSelected)
            {
                Id = id;
                Reference = reference;
                Label = label;
                Date = date;

                IsSelected = isSelected;
            }

            /// <summary>
            /// returns the current object id
            /// </summary>
            /// <returns>the id</returns>
            public long GetId()
            {
                return Id;
            }

            /// <summary>
            /// returns the reference for the assessment
            /// </summary>
            /// <returns>Reference</returns>
            public string GetReference()
            {
                return Reference;
            }

            /// <summary>
            /// returns the current object label
            /// </summary>
            /// <returns>the label</returns>
            public string GetLabel()
            {
                return Label;
            }

            /// <summary>
            /// returns the object date
            /// </summary>
            /// <returns>the date</returns>
            public string GetDate()
            {
                return Date;
            }

            /// <summary>
            /// returns if the current option has been selected
            /// </summary>
            /// <returns>if the option is selected</returns>
            public bool IsOptionSelected()
            {
                return IsSelected;
            }

            /// <summary>
            /// sets the current option's ticked status
            /// </summary>
            /// <param name="ticked"></param>
            public void SetSelected(bool ticked)
            {
                IsSelected = ticked;
            }
        }

        /// <summary>
        /// sets the data required for the adapter to function properly
        /// </summary>
        /// <param name="relatedAssessments">List of related assessment objects to display</param>
        public void UpdateData(List<CalbeRel.RelatedAssessment> relatedAssessments, bool thereIsOutstanding, List<int> idList, bool isDownloadObservationsOnly = false)
        {   
            //sets whether the in-progress assessment option is shown in the list
            mOutstanding = thereIsOutstanding;

            mIsDownloadObservationsOnly = isDownloadObservationsOnly;

            //adds the downloading option unless we downloading observations only
            if (!isDownloadObservationsOnly)
            {
                // Added first so it sits at index 0, which the Click handler relies on.
                mListItemsAdapterWrapper.Add(new AssessmentAdapterWrapper(0, "", "Completely New Assessment", ""));
            }

            //add in each Assessment
            foreach (var assessment in relatedAssessments)
            {
                string visitDate = assessment.SiteVisitDate.ToString("dd/MM/yyyy");

                // Drops the first three characters and parses the rest, so "ABC123" gives 123.
                // This number is the id used for preselection and returned by GetSelections.
                int assessmentId = Convert.ToInt32(assessment.ReferenceNumber.Substring(3));

                //see if the item was added previously
                bool previouslySelected = false;

                if (idList != null)
                {
                    // An id found in idList both ticks the row and enters mSelectedIds, so it is
                    // returned even if the user changes nothing.
                    foreach (int currentId in idList)
                    {
                        if (assessmentId == currentId)
                        {
                            previouslySelected = true;
                            mSelectedIds.Add(currentId);
                        }
                    }
                    // Any preselected id counts as a selection, so the add action can succeed
                    // straight away.
                    if (mSelectedIds.Count > 0)
                    {
                        mSelectionMade = true;
                    }
                }
                
                mListItemsAdapterWrapper.Add(new AssessmentAdapterWrapper(
                        assessmentId, assessment.ReferenceNumber, "- " + assessment.TaskTypeName + " - " + assessment.MainConsultantName, visitDate, previouslySelected));
            }

           if (thereIsOutstanding && !isDownloadObservationsOnly)
            {
                // Added last so the Click handler finds it at the last index; it exists only with
                // outstanding work outside observation mode.
                mListItemsAdapterWrapper.Add(new AssessmentAdapterWrapper(-1, "", "In-Progress Assessment", ""));
            }

            AddAll(mListItemsAdapterWrapper);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// gets the view to display for a specific item in the adapter
        /// </summary>
        /// <param name="position">coordinates of adapter item</param>
        /// <param name="convertView">current view to inspect</param>
        /// <param name="parent">the parent of the current view</param>
        /// <returns>View to be displayed</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            // A reused row's Click handler is replaced, so each checkbox has one for its own row.
            if (row == null)
            {
                LayoutInflater inflater = mContext.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                //set the views current content
                row = inflater.Inflate(Resource.Layout.view_related_assessment_items, parent, false);
            }

            //grab the elements
            TextView referenceNumber = row.FindViewById(Resource.Id.adapterReferenceNumber) as TextView;
            TextView adapterLabel = row.FindViewById(Resource.Id.adapterLabel) as TextView;
            TextView visitDate = row.FindViewById(Resource.Id.adapterSiteVisitDate) as TextView;
            var checkBox = row.FindViewById(Resource.Id.adapterCheckBox) as CheckBox;

            //grab the object to set the content
            AssessmentAdapterWrapper item = GetItem(position);

            //fill in the elements
            referenceNumber.Text = item.GetReference();
            adapterLabel.Text = item.GetLabel();
            visitDate.Text = item.GetDate();
            // The position in Tag is how OnCheckedChanged finds the item.
            checkBox.Tag = position;
            // No listener is added before this assignment. In observation mode a reused box still
            // has this adapter as its listener, so OnCheckedChanged may run with the new position
            // and simply reapply the same state.
            checkBox.Checked = item.IsOptionSelected();
            // Keeps the checkbox from taking focus away from the list row.
            checkBox.Focusable = false;
            checkBox.FocusableInTouchMode = false;

            long optionId = item.GetId();

            //dont allow this selection if we are downloading observations only
            if (!mIsDownloadObservationsOnly)
            {
                // Click fires only for user taps, not for the Checked assignment above, so
                // rebinding never runs this. The closure captures this binding's checkBox,
                // position and optionId.
                EventHandler onClick = (object o, System.EventArgs e) =>
                {
                    if (checkBox.Checked)
                    {
                        int last = mListItemsAdapterWrapper.Count - 1;

                        // With rows [new, 12, 40, in-progress], ticking new unticks every other
                        // row and clears the set, leaving only 0 after the Add below.
                        if (optionId == 0)
                        {
                            mListItemsAdapterWrapper[0].SetSelected(true);
                            for (int i = 1; i < mListItemsAdapterWrapper.Count; i++)
                            {
                                mListItemsAdapterWrapper[i].SetSelected(false);
                            }
                            mSelectedIds.Clear();

                        }
                        // Ticking in-progress unticks the first row and every row between it and
                        // the last, leaving only -1 in the set.
                        if (optionId == -1)
                        {
                            mListItemsAdapterWrapper[0].SetSelected(false);
                            mListItemsAdapterWrapper[last].SetSelected(true);
                            for (int i = 1; i < last; i++)
                            {
                                mListItemsAdapterWrapper[i].SetSelected(false);
                            }
                            mSelectedIds.Clear();
                        }

                        // Ticking an assessment removes both option rows from the selection, so
                        // ticking 40 after 12 leaves {12, 40}.
                        if (optionId != 0 && optionId != -1)
                        {
                            mListItemsAdapterWrapper[0].SetSelected(false);
                            mSelectedIds.Remove(0);

                            if (mOutstanding)
                            {
                                mListItemsAdapterWrapper[last].SetSelected(false);
                                mSelectedIds.Remove(-1);
                            }

                            mListItemsAdapterWrapper[position].SetSelected(true);
                        }
                        mSelectedIds.Add((int)optionId);

                        NotifyDataSetChanged();
                        mSelectionMade = true;
                    }
                    else
                    {
                        // An assessment row is unticked only while another id remains. Otherwise
                        // the wrapper keeps its ticked state and the redraw puts the tick back, so
                        // the last choice, or an option row, cannot be unticked this way.
                        if (optionId != 0 && optionId != -1 && mSelectedIds.Count > 1)
                        {
                            mListItemsAdapterWrapper[position].SetSelected(false);
                            mSelectedIds.Remove((int)optionId);
                        }

                        NotifyDataSetChanged();
                    }


                };
                // Removes the handler this checkbox got for its previous row before adding the new
                // one, so one tap runs one handler.
                if (mClickHandlers.TryGetValue(checkBox, out EventHandler oldClick)) checkBox.Click -= oldClick;
                mClickHandlers[checkBox] = onClick;
                checkBox.Click += onClick;
            }
            else
            {
                // Observation mode uses OnCheckedChanged instead, which permits any number of
                // ticks and lets the selection become empty.
                checkBox.SetOnCheckedChangeListener(this);
            }

            return row;
        }

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            int position = (int)buttonView.Tag;

            AssessmentAdapterWrapper item = GetItem(position);
            // Kept on the item, so a reused row is ticked again when it shows it
            item.SetSelected(isChecked);

            //Toggle selected added assessments
            if (isChecked)
            {
                // The long id is cast to int for the set, and repeated reports of the same tick
                // add nothing.
                mSelectedIds.Add((int)item.GetId());
                mSelectionMade = true;
            }
            else
            {
                mSelectedIds.Remove((int)item.GetId());
                if (mSelectedIds.Count == 0)
                {
                    mSelectionMade = false;
                }
            }
        }

        public bool IsSelectionMade()
        {
            return mSelectionMade;
        }

        /// <summary>
        /// Joins the ids with commas in the set's enumeration order, so {12, 40} gives "12,40".
        /// Comparing each id with Last() skips the trailing comma, which works because set values
        /// are unique. The activity calls this only after IsSelectionMade returns true.
        /// </summary>
        public string GetSelections()
        {
            string selections = null;
            int last = mSelectedIds.Last();
            foreach (int i in mSelectedIds)
            {
                selections += i.ToString();
                if (i!=last)
                {
                    selections += ",";
                }

            }

            return selections;
        }

    }
}
