/*
 * Lets the user create or edit one observation against a report control, in one of four modes
 * chosen from the launching Intent: following a previous negative observation, editing an
 * observation passed in as JSON and handed back to the caller, editing a stored observation, or
 * adding a new positive or negative one. OnCreate binds the widgets. SetupPageAsync then resolves
 * the observation, loads priorities, comments and stock sentences, and fills three attachable
 * sections. Click handlers record the tapped section in shared fields that the popup and camera
 * callbacks read later. SaveObservation copies widget state back, validates the action period,
 * then returns or persists the result.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using CalbeRel;
using static DorveMexController.Controllers;
using System.Collections.Generic;
using Android.Content.PM;
using CustomUIElements;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DorveMexView
{
    /// <summary>
    /// Runs in portrait only, following the sensor; unsaved edits still survive recreation through
    /// OnSaveInstanceState and RecoverAsync.
    /// </summary>
    [Activity(Label = "ActivityAddObservation", ScreenOrientation = ScreenOrientation.SensorPortrait)]
    public class ActivityAddObservation : Activity
    {
        /// <summary>
        /// Intent extra keys that select the mode; SetupObsEditing checks them in this order:
        /// historic id, multi historic flag, existing id, and otherwise a new observation.
        /// </summary>
        public const string INTENT_TYPE = "Type";
        public const string INTENT_EDITEXISTING = "EditExisting";
        public const string INTENT_ADDHISTORIC = "AddHistoric";
        public const string INTENT_ADDFROM_MULTI_HISTORIC = "AddFromMultiHistoric";
        public const string INTENT_ADDMULTI_HISTORIC = "AddMultiHistoric";
        /// <summary>
        /// Values of the Type extra, also stored as ReportObservation.Type; any value other than
        /// TYPE_POSITIVE makes a new observation negative.
        /// </summary>
        public const string TYPE_POSITIVE = "Positive";
        public const string TYPE_NEGATIVE = "Negative";
        /// <summary>
        /// Report control id, read only when a brand-new observation is created.
        /// </summary>
        public const string DATA_REPORTCONTROLID = "ReportControlId";

        /// <summary>
        /// Bundle keys shared by OnSaveInstanceState and RecoverAsync; RECREATE_ALL_ADD_OBSERVATION
        /// marks a Bundle written by this activity, and the priority, period, problem, actions and
        /// resolution keys are only written for negative observations.
        /// </summary>
        private const string RECREATE_ALL_ADD_OBSERVATION = "RecreateAllAddObservation";
        private const string RECREATE_PRIORITY_CHOICE = "RecreatePriorityChoice";
        private const string RECREATE_ACTION_PERIOD = "RecreateActionPeriod";
        private const string RECREATE_PROBLEM_TEXT = "RecreateProblemText";
        private const string RECREATE_PROBLEM_FILE_IDS = "RecreateProblemFileIDs";
        private const string RECREATE_ACTIONS_TEXT = "RecreateActionsText";
        private const string RECREATE_ACTIONS_FILE_IDS = "RecreateActionsFileIDs";
        private const string RECREATE_COMMENTS_TEXT = "RecreateCommentsText";
        private const string RECREATE_COMMENTS_FILE_IDS = "RecreateCommentsFileIDs";
        private const string RECREATE_IN_PDF = "RecreateInPdf";
        private const string RECREATE_COMMERCIAL_OPP = "RecreateCommercialOpp";
        private const string RECREATE_COMMERCIAL_OPP_TEXT = "RecreateCommercialOppText";
        private const string RECREATE_RESOLVED = "RecreateResolved";
        private const string RECREATE_RESOLVED_TEXT = "RecreateResolvedText";
        private const string RECREATE_VERIFIED = "RecreateVerified";
        /// <summary>
        /// Holds the ReportSection as an int, so a camera result that arrives after recreation
        /// still goes to the section that was tapped.
        /// </summary>
        private const string RECREATE_CAMERA_CLICKED = "RecreateCameraClicked";
        /// <summary>
        /// Matched in OnActivityResult to recognise the camera's result.
        /// </summary>
        private const int PHOTOACTIVITYREQUESTCODE = 1;
        // Widgets
        private Spinner m_spinReportActionPeriod;
        /// <summary>
        /// Filled with priority names in m_lstRAP order, so any spinner position indexes m_lstRAP
        /// directly, both in OnClickRiskPriority and in SaveObservation.
        /// </summary>
        private ArrayAdapter<string> m_adapReportActionPeriod;
        private TextView m_tvControlCode, m_tvControlText;
        private TextView m_tvRiskPriority, m_tvPreviousPriority, m_tvActionPeriod;
        private EditText m_etActionPeriod;
        private EditTextHtml m_ethResolution, m_ethCommercialOpportunity;
        private CheckBox m_cbStockSentenceProblem, m_cbStockSentenceAction, m_cbStockSentenceComment;
        private CheckBox m_cbPublishInPDF, m_cbCommercialOpportunity, m_cbResolvedOnSite, m_cbVerified;
        private LinearLayout m_layoutComments, m_layoutProblem, m_layoutActionsToResolve;
        /// <summary>
        /// Files unattached during this visit; they leave every section list but are kept here so
        /// UpdateFiles still writes their removed observation link.
        /// </summary>
        private List<AssessmentFile> m_removedFiles;

        /// <summary>
        /// One box per section; InitialiseEditBox binds its editor, buttons and counter, and
        /// ListFiles holds that section's attached files.
        /// </summary>
        private AttachableEditBox m_editboxProblem = new AttachableEditBox();
        private AttachableEditBox m_editboxActionsToResolve = new AttachableEditBox();
        private AttachableEditBox m_editboxComments = new AttachableEditBox();
        // Data
        private List<AssessmentFile> m_lstAllAssFiles = null; // cache
        /// <summary>
        /// The observation on screen; SetupObsEditing builds or loads it, and SaveObservation
        /// writes widget values back into it.
        /// </summary>
        private ReportObservation m_obsEditing;
        /// <summary>
        /// Control the observation belongs to; SaveObservation updates its counters and status and
        /// saves it together with the observation.
        /// </summary>
        private ReportControl m_rcReferringTo;
        private bool m_bPositive;
        /// <summary>
        /// Priorities in the same order as the spinner items.
        /// </summary>
        private List<ReportActionPriority> m_lstRAP;
        /// <summary>
        /// Section whose attach or unattach button was tapped last; the QuickAction item handlers
        /// read it, so it must be set before OnClickAttach or OnClickUnattach runs.
        /// </summary>
        private AttachableEditBox m_editboxClicked;
        private List<Comment> m_lstComments;
        private List<StockSentence> m_lstStockSentences;
        /// <summary>
        /// Section whose camera button was tapped last; OnActivityResult reads it to decide where
        /// the new photo goes.
        /// </summary>
        private ReportSection m_eReportSectionPhotoClicked;
        private const float THUMBNAILSIZE = 120f;
        private const float NEW_THUMBNAILSIZE = 210f;
        /// <summary>
        /// Set at the end of OnCreate; OnActivityResult polls it so a camera result is not handled
        /// before the page and section lists exist.
        /// </summary>
        private bool m_bOnCreateFinished;
        /// <summary>
        /// Thumbnail size in dp for the attach and unattach popups; multiplied by the display
        /// density to get pixels.
        /// </summary>
        private float m_thumbnailSize;
        /// <summary>
        /// True only when adding after a previous negative observation; SaveObservation then raises
        /// the control's counter even though m_bIsEditingObservation stays true.
        /// </summary>
        private bool m_isHistoric;
        /// <summary>
        /// True when the observation came in as JSON; SaveObservation then hands it back to the
        /// caller instead of saving it.
        /// </summary>
        private bool m_isMultiHistoric;

        /// <summary>
        /// Clears the file cache and the ready flag, binds every widget, sizes thumbnails, then
        /// runs SetupPageAsync on a fresh start or RecoverAsync when the Bundle carries this
        /// activity's marker. Because the method is async void, Android regards OnCreate as done at
        /// the first await, which is why m_bOnCreateFinished exists.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            m_lstAllAssFiles = null;
            m_bOnCreateFinished = false;
            base.OnCreate(savedInstanceState);
            ViewUtility.InitialiseActivity(this);
            SetContentView(Resource.Layout.activity_add_observation);
            m_removedFiles = new List<AssessmentFile>();
            // Setup widgets init
            m_tvControlCode = FindViewById(Resource.Id.textViewControlCode) as TextView;
            m_tvControlText = FindViewById(Resource.Id.textViewControlText) as TextView;
            m_tvRiskPriority = FindViewById(Resource.Id.textViewRiskPriority) as TextView;
            m_tvPreviousPriority = FindViewById(Resource.Id.textViewPreviousPriority) as TextView;
            m_tvActionPeriod = FindViewById(Resource.Id.textViewActionPeriod) as TextView;
            m_etActionPeriod = FindViewById(Resource.Id.editTextActionPeriod) as EditText;
            m_spinReportActionPeriod = FindViewById(Resource.Id.spinnerReportActionPeriod) as Spinner;
            // Items are added later by SetupPageAsync; each selection fires OnClickRiskPriority,
            // which rewrites the action period field.
            m_adapReportActionPeriod = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem);
            m_spinReportActionPeriod.Adapter = m_adapReportActionPeriod;
            m_spinReportActionPeriod.ItemSelected += OnClickRiskPriority;
            m_layoutComments = FindViewById(Resource.Id.linearLayoutComments) as LinearLayout;
            m_layoutProblem = FindViewById(Resource.Id.linearLayoutProblem) as LinearLayout;
            m_layoutActionsToResolve = FindViewById(Resource.Id.linearLayoutActionsToResolve) as LinearLayout;
            m_cbResolvedOnSite = FindViewById(Resource.Id.checkBoxResolvedOnSite) as CheckBox;
            m_ethResolution = FindViewById(Resource.Id.editTextHtmlResolution) as EditTextHtml;
            m_ethCommercialOpportunity = FindViewById(Resource.Id.editTextHtmlCommercialOpportunity) as EditTextHtml;
            m_cbStockSentenceProblem = FindViewById(Resource.Id.checkBoxStockSentenceProblem) as CheckBox;
            m_cbStockSentenceAction = FindViewById(Resource.Id.checkBoxStockSentenceActions) as CheckBox;
            m_cbStockSentenceComment = FindViewById(Resource.Id.checkBoxStockSentenceComment) as CheckBox;
            m_cbPublishInPDF = FindViewById(Resource.Id.checkBoxPublishInPDF) as CheckBox;
            m_cbCommercialOpportunity = FindViewById(Resource.Id.checkBoxCommercialOpportunity) as CheckBox;
            m_cbVerified = FindViewById(Resource.Id.checkBoxVerified) as CheckBox;
            // Attached before SetupPageAsync sets the Checked state, so setting it also shows or
            // hides the opportunity editor.
            m_cbCommercialOpportunity.CheckedChange += OnCheckChangeCommercialOpportunity;
            m_ethCommercialOpportunity.Hint = Resources.GetString(Resource.String.ThinkAboutSpottingSellingOpp);
            m_ethResolution.Hint = Resources.GetString(Resource.String.DescribeHowResolved);

            ImageView ivHelp = FindViewById(Resource.Id.imageViewRiskPriorityHelp) as ImageView;

            // Phones use 145; a screen at least 1200 px wide uses 210, or 260 when its density is
            // below 2.0. E.g. 1280 px at density 1.5 gives 260, while 1600 px at density 2.0 gives
            // 210.
            m_thumbnailSize = 145f;
            //true if it's a tablet
            if (Resources.DisplayMetrics.WidthPixels >= 1200)
            {
                m_thumbnailSize = NEW_THUMBNAILSIZE;
                //true if nexus tablet, must make it bigger
                if (Resources.DisplayMetrics.Density < 2.0f)
                {
                    m_thumbnailSize = 260f;
                }
            }

            ivHelp.Click += delegate {
                HelpManager.ShowDialog(this, HelpManager.HelpDialog.ADDOBSERVATION);
            };

            // A null Bundle means a fresh start; a Bundle without the marker skips setup and
            // recovery altogether.
            if (savedInstanceState == null)
            {
                // Setup widgets functionality
                await SetupPageAsync();
            }
            else
            {
                if (savedInstanceState.GetBoolean(RECREATE_ALL_ADD_OBSERVATION)) await RecoverAsync(savedInstanceState);
            }
            // From here OnActivityResult stops waiting and handles its result.
            m_bOnCreateFinished = true;
        }

        /// <summary>
        /// Rebuilds the page from the Intent exactly as on a fresh start, then overwrites the
        /// widgets with the saved values so the user's unsaved edits replace the stored ones.
        /// </summary>
        private async Task RecoverAsync(Bundle bundle)
        {
            await ViewUtility.InitialiseAsync(this.ApplicationContext, false);
            await SetupPageAsync();

            // Update page from existing data
            if (!m_bPositive)
            {
                m_spinReportActionPeriod.SetSelection(bundle.GetInt(RECREATE_PRIORITY_CHOICE));
                m_editboxProblem.EditTextHtml.TextFormatted = bundle.GetCharSequenceFormatted(RECREATE_PROBLEM_TEXT);
                GetAssessmentFiles(m_editboxProblem, bundle.GetIntArray(RECREATE_PROBLEM_FILE_IDS));
                m_editboxActionsToResolve.EditTextHtml.TextFormatted = bundle.GetCharSequenceFormatted(RECREATE_ACTIONS_TEXT);
                GetAssessmentFiles(m_editboxActionsToResolve, bundle.GetIntArray(RECREATE_ACTIONS_FILE_IDS));
                m_cbResolvedOnSite.Checked = bundle.GetBoolean(RECREATE_RESOLVED);
                m_ethResolution.TextFormatted = bundle.GetCharSequenceFormatted(RECREATE_RESOLVED_TEXT);
            }
            m_editboxComments.EditTextHtml.TextFormatted = bundle.GetCharSequenceFormatted(RECREATE_COMMENTS_TEXT);
            GetAssessmentFiles(m_editboxComments, bundle.GetIntArray(RECREATE_COMMENTS_FILE_IDS));
            m_cbPublishInPDF.Checked = bundle.GetBoolean(RECREATE_IN_PDF);
            m_cbCommercialOpportunity.Checked = bundle.GetBoolean(RECREATE_COMMERCIAL_OPP);
            m_ethCommercialOpportunity.TextFormatted = bundle.GetCharSequenceFormatted(RECREATE_COMMERCIAL_OPP_TEXT);
            m_cbVerified.Checked = bundle.GetBoolean(RECREATE_VERIFIED);
            // Restores the target section for a camera result that may be delivered after this
            // recreation.
            m_eReportSectionPhotoClicked = (ReportSection)bundle.GetInt(RECREATE_CAMERA_CLICKED);
            // The half-second wait runs on a pool thread, so the UI thread stays free meanwhile to
            // deliver the selection event that SetSelection above triggered; the line after the
            // await runs once that has happened.
            await Task.Run(() =>
            {
                Java.Lang.Thread.Sleep(500);
            });
            //Remove bug: Because OnItemSelected triggered will reset action period
            m_etActionPeriod.Text = bundle.GetString(RECREATE_ACTION_PERIOD);
        }

        /// <summary>
        /// Replaces the section's file list with the records for the saved ids, silently dropping
        /// ids that no longer have a record; e.g. ids {4, 9} where 9 is gone yield one file and a
        /// counter of 1. With an empty array the list is emptied and the counter is not refreshed
        /// here.
        /// </summary>
        private void GetAssessmentFiles(AttachableEditBox editbox, int[] ids)
        {
            editbox.ListFiles = new List<AssessmentFile>();
            foreach (int id in ids)
            {
                AssessmentFile assFile = AssessmentController.GetRecordById<AssessmentFile>(id);
                if (assFile != null) editbox.ListFiles.Add(assFile);
            }
            if (ids.Length != 0) UpdateNumAttachedFiles(editbox);
        }

        /// <summary>
        /// Builds the page for the current mode: loads priorities into the spinner, resolves the
        /// observation through SetupObsEditing, loads past comments and stock sentences, binds the
        /// editors, hides negative-only widgets for positive observations, then copies the
        /// observation's values and files into the widgets.
        /// </summary>
        private async Task SetupPageAsync()
        {
            m_lstRAP = await AssessmentController.GetRiskActionPrioritiesAsync();
            foreach (ReportActionPriority rap in m_lstRAP) m_adapReportActionPeriod.Add(rap.Name);
            // Assumed true here; SetupObsEditing clears it only for a brand-new observation, and
            // SaveObservation reads it to decide whether to raise the control's counters.
            m_bIsEditingObservation = true;
            SetupObsEditing(); // for either editing or adding following a historic observation

            // Get past comments, problems, actions
            m_lstComments = await AssessmentController.GetAllCommentsAsync();
            // Stock sentences are filtered by control code and positive flag, so this has to
            // follow SetupObsEditing, which sets both.
            m_lstStockSentences = await UserAccountController.GetAllStockSentencesAsync(m_rcReferringTo?.Code, m_bPositive);

            // Setup editboxes (must be done after getting comments & stock sentences, but before linking assessment files)
            InitialiseEditBox(m_editboxComments, m_layoutComments, Resources.GetString(Resource.String.CommentEnter),
                OnClickPhotoComments, OnClickAttachComments, OnClickUnattachComments);

            //only show the previous priority if it's an historical or multihistorical observation
            if (!m_isHistoric && !m_isMultiHistoric)
            {
                // The previous priority label is filled only in the historic and multi historic
                // paths, so it is hidden in every other mode.
                m_tvPreviousPriority.Visibility = ViewStates.Gone;
            }

            // Hide/show extra fields which depend on observation type
            if (m_bPositive)
            {
                // Positive observations have no priority, period, problem, actions or resolution,
                // so all those widgets are removed from the layout.
                m_tvRiskPriority.Visibility = ViewStates.Gone;
                m_tvActionPeriod.Visibility = ViewStates.Gone;
                m_spinReportActionPeriod.Visibility = ViewStates.Gone;
                m_etActionPeriod.Visibility = ViewStates.Gone;
                m_layoutProblem.Visibility = ViewStates.Gone;
                m_layoutActionsToResolve.Visibility = ViewStates.Gone;
                m_cbResolvedOnSite.Visibility = ViewStates.Gone;
                m_cbStockSentenceProblem.Visibility = ViewStates.Gone;
                m_cbStockSentenceAction.Visibility = ViewStates.Gone;
            }
            else
            {
                // Problem and actions editors are bound only for negative observations; for
                // positive ones these boxes keep a null editor, and the hidden stock sentence
                // boxes for them are not expected to be checked.
                InitialiseEditBox(m_editboxProblem, m_layoutProblem, Resources.GetString(Resource.String.NonComplianceEnter),
                OnClickPhotoProblem, OnClickAttachProblem, OnClickUnattachProblem);
                InitialiseEditBox(m_editboxActionsToResolve, m_layoutActionsToResolve, Resources.GetString(Resource.String.ActionsToResolveEnter),
                OnClickPhotoActionsToResolve, OnClickAttachActionsToResolve, OnClickUnattachActionsToResolve);
                // Attached before Checked is set below, so setting it also shows or hides the
                // resolution editor.
                m_cbResolvedOnSite.CheckedChange += OnCheckChangeResolvedOnSite;
            }

            // Apply data to editboxes
            m_cbPublishInPDF.Checked = m_obsEditing.Publish == 1;
            m_cbResolvedOnSite.Checked = m_obsEditing.Resolved == 1;
            m_cbCommercialOpportunity.Checked = m_obsEditing.Opportunity != null;
            // Find returns null when no priority has the stored id, and IndexOf(null) then gives
            // -1; a historic follow-up always has ActionPriorityId -1 and so hits this case.
            m_spinReportActionPeriod.SetSelection(m_lstRAP.IndexOf(m_lstRAP.Find(
                rle => rle.Id == m_obsEditing.ActionPriorityId)));

            // A stored period of 0 counts as unset and leaves the field untouched here.
            if (m_obsEditing.ActionPeriod != 0) m_etActionPeriod.Text = m_obsEditing.ActionPeriod.ToString();
            // Text is only loaded into editors that are visible; the resolution and opportunity
            // editors' visibility comes from the check boxes set above and their handlers.
            if (m_layoutProblem.Visibility == ViewStates.Visible && m_obsEditing.Problem != null)
                m_editboxProblem.EditTextHtml.TextFormatted = HtmlText.FromHtml(m_obsEditing.Problem);
            if (m_layoutActionsToResolve.Visibility == ViewStates.Visible && m_obsEditing.Solution != null)
                m_editboxActionsToResolve.EditTextHtml.TextFormatted = HtmlText.FromHtml(m_obsEditing.Solution);
            if (m_obsEditing.Comments != null)
                m_editboxComments.EditTextHtml.TextFormatted = HtmlText.FromHtml(m_obsEditing.Comments);
            if (m_ethCommercialOpportunity.Visibility == ViewStates.Visible && m_obsEditing.Opportunity != null)
                m_ethCommercialOpportunity.TextFormatted = HtmlText.FromHtml(m_obsEditing.Opportunity);
            if (m_ethResolution.Visibility == ViewStates.Visible && m_obsEditing.Resolution != null)
                m_ethResolution.TextFormatted = HtmlText.FromHtml(m_obsEditing.Resolution);

            // Setup assessment files
            m_editboxProblem.ListFiles = m_obsEditing.GetProblemFiles();
            m_editboxActionsToResolve.ListFiles = m_obsEditing.GetSolutionFiles();
            m_editboxComments.ListFiles = m_obsEditing.GetCommentsFiles();

            // Update num attached images to edit boxes
            UpdateNumAttachedFiles(m_editboxProblem);
            UpdateNumAttachedFiles(m_editboxActionsToResolve);
            UpdateNumAttachedFiles(m_editboxComments);

            // Setup action bar
            ActionBar.SetTitle(Resource.String.AddObservations);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // With no report control there is nothing to attach the observation to, so the
            // activity closes with a toast before the header is filled.
            if (m_rcReferringTo == null)
            {
                Android.Widget.Toast.MakeText(this, "Error creating observation - No report control", ToastLength.Long).Show();
                Finish();
                return;
            }

            // Update associated report control text
            m_tvControlCode.Text = m_rcReferringTo.Code;
            m_tvControlText.TextFormatted = HtmlText.FromHtml(m_rcReferringTo.DetailHtml);
        }

        /// <summary>
        /// False only for a brand-new observation; SaveObservation uses it together with
        /// m_isHistoric to decide whether the control's counters go up.
        /// </summary>
        private bool m_bIsEditingObservation;

        /// <summary>
        /// Chooses the mode from Intent extras, using int.MaxValue as the default that means an
        /// extra is absent, and sets m_obsEditing, m_rcReferringTo, m_bPositive, m_isHistoric and
        /// m_isMultiHistoric. A historic id wins over every other extra, then the multi historic
        /// flag, then an existing id; otherwise a new record is created.
        /// </summary>
        private void SetupObsEditing()
        {
            // Observation editing, previous observation or new observation
            int iHistoricId = Intent.GetIntExtra(INTENT_ADDHISTORIC, int.MaxValue);
            // Follow-ups to a previous observation are always negative.
            if (iHistoricId != int.MaxValue) // adding following a historic observation
            {
                m_obsEditing = SetUpObservationFromPrevious(iHistoricId);
                m_bPositive = false;
                m_isHistoric = true;
            }
            else // either editing or a new observation
            {
                // The observation arrives serialized and SaveObservation sends it back the same
                // way instead of saving it; its previous priority name and verified flag go
                // straight into the widgets.
                m_isMultiHistoric = Intent.GetBooleanExtra(INTENT_ADDMULTI_HISTORIC, false);
                if (m_isMultiHistoric)
                {
                    //get the data serialized through the intent
                    string serializedReportObservation = Intent.GetStringExtra(INTENT_ADDFROM_MULTI_HISTORIC);

                    //the obserbation is a historic observation
                    m_obsEditing = JsonConvert.DeserializeObject<ReportObservation>(serializedReportObservation);
                    m_bPositive = false;
                    m_isHistoric = false;

                    m_rcReferringTo = m_obsEditing.LinkReportControl;

                    m_tvPreviousPriority.Text = "Previous Priority: " + m_obsEditing.PreviousPriorityName;
                    m_cbVerified.Checked = m_obsEditing.ControlVerified;
                }
                else
                {
                    int iEditExistingId = Intent.GetIntExtra(INTENT_EDITEXISTING, int.MaxValue);
                    if (iEditExistingId != int.MaxValue)
                    {
                        // For an existing record, its stored Type decides whether the page shows
                        // the positive or negative layout.
                        m_obsEditing = AssessmentController.GetRecordById<ReportObservation>(iEditExistingId);
                        m_rcReferringTo = m_obsEditing.LinkReportControl;
                    }
                    else // new observation
                    {
                        // Only this branch marks the page as adding, which later makes
                        // SaveObservation raise the control's counter.
                        m_bIsEditingObservation = false;
                        m_obsEditing = ReportObservation.CreateNewRecord();
                        int iReportControlId = Intent.GetIntExtra(DATA_REPORTCONTROLID, int.MaxValue);
                        if (iReportControlId != int.MaxValue)
                        {
                            m_rcReferringTo = AssessmentController.GetRecordById<ReportControl>(iReportControlId);
                        }
                        m_obsEditing.ReportControlId = iReportControlId;
                        m_obsEditing.ControlId = m_rcReferringTo.ControlId;

                        // A missing or unknown type becomes negative; e.g. "Positive" gives
                        // positive, while null or "Other" gives negative.
                        string sType = Intent.GetStringExtra(INTENT_TYPE);
                        m_obsEditing.Type = sType == TYPE_POSITIVE ? TYPE_POSITIVE : TYPE_NEGATIVE;
                    }
                    m_isHistoric = false;
                    // Shared by the edit and new branches, so positive mode always follows the
                    // record's stored type.
                    m_bPositive = m_obsEditing.Type == TYPE_POSITIVE;
                }
            }
        }

        /// <summary>
        /// Binds one section's widgets by the child ids that every section layout shares, wires its
        /// three click handlers, starts it with an empty file list and a hidden counter, and fills
        /// the editor's suggestion lists: stock sentences under slot 0 and past comments under slot
        /// 1. Needs m_lstStockSentences and m_lstComments loaded first.
        /// </summary>
        private void InitialiseEditBox(
            AttachableEditBox editbox,
            LinearLayout layout,
            string sHint,
            EventHandler onClickPhoto, EventHandler onClickAttach, EventHandler onClickUnattach)
        {
            editbox.EditTextHtml = layout.FindViewById(Resource.Id.editTextHtml) as EditTextHtml;
            editbox.EditTextHtml.Hint = sHint;
            editbox.EditTextHtml.SetSentenceTitle(this.Resources.GetString(Resource.String.Sentences), 0);
            editbox.EditTextHtml.SetSentenceTitle(this.Resources.GetString(Resource.String.Comments), 1);
            editbox.ButtonPhoto = layout.FindViewById(Resource.Id.imageButtonPhoto1) as ImageView;
            editbox.ButtonAttach = layout.FindViewById(Resource.Id.imageButtonAttach1) as ImageView;
            editbox.ButtonUnattach = layout.FindViewById(Resource.Id.imageButtonUnattach1) as ImageView;
            editbox.TextViewNumAttachments = layout.FindViewById(Resource.Id.textViewNumberAttachedFiles1) as TextView;
            editbox.ButtonPhoto.Click += onClickPhoto;
            editbox.ButtonAttach.Click += onClickAttach;
            editbox.ButtonUnattach.Click += onClickUnattach;
            editbox.ListFiles = new List<AssessmentFile>(); //in case there's no attachments
            editbox.TextViewNumAttachments.Visibility = ViewStates.Gone;

            // add past sentences
            foreach (StockSentence ss in m_lstStockSentences)
            {
                editbox.EditTextHtml.AddSentence(HtmlText.FromHtml(ss.DetailHtml), 0);
            }

            foreach (Comment comment in m_lstComments)
            {
                editbox.EditTextHtml.AddSentence(HtmlText.FromHtml(comment.CommentHtml), 1);
            }
        }

        /// <summary>
        /// Makes a new record pre-filled from a previous negative observation, copying its texts,
        /// type, assessment and publish flag, but resetting priority to -1, period to 0 and
        /// resolved to 0 so the user chooses them again. It also sets m_rcReferringTo; if no
        /// previous record is found, a blank record is returned and the control stays null, so
        /// SetupPageAsync closes the page.
        /// </summary>
        private ReportObservation SetUpObservationFromPrevious(int previousObservationId)
        {
            ReportObservation obsReturn;
            obsReturn = ReportObservation.CreateNewRecord();
            PreviousNegativeObservation negOb = AssessmentController.GetRecordById<PreviousNegativeObservation>(previousObservationId);
            if (negOb != null)
            {
                obsReturn.ControlId = negOb.ControlId;
                obsReturn.Problem = negOb.Problem;
                obsReturn.ActionPriorityId = -1;
                obsReturn.ActionPeriod = 0;
                obsReturn.Type = negOb.Type;
                obsReturn.Solution = negOb.Solution;
                obsReturn.Comments = negOb.Comments;
                obsReturn.AssessmentId = negOb.AssessmentId;
                obsReturn.Publish = negOb.Publish;
                obsReturn.Resolved = 0;
                obsReturn.Resolution = negOb.Resolution;
                m_rcReferringTo = negOb.LinkReportControl;
                // Falls back to 0 when the previous observation has no linked control.
                obsReturn.ReportControlId = m_rcReferringTo?.Id ?? 0;
                m_tvPreviousPriority.Text = "Previous Priority: " + negOb.ActionPriorityName;

            }
            return obsReturn;
        }

        /// <summary>
        /// Opens the camera; the result returns to OnActivityResult under PHOTOACTIVITYREQUESTCODE,
        /// and the target section must already be stored in m_eReportSectionPhotoClicked.
        /// </summary>
        private void OnClickPhoto()
        {
            Intent intent = new Intent(this, typeof(CameraActivity));
            StartActivityForResult(intent, PHOTOACTIVITYREQUESTCODE);
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, this);
        }

        /// <summary>
        /// Each of these nine section handlers only records its section and delegates: photo
        /// handlers set m_eReportSectionPhotoClicked, attach and unattach handlers set
        /// m_editboxClicked.
        /// </summary>
        private void OnClickPhotoProblem(object sender, EventArgs e)
        {
            m_eReportSectionPhotoClicked = ReportSection.PROBLEM;
            OnClickPhoto();
        }

        private void OnClickAttachProblem(object sender, EventArgs e)
        {
            m_editboxClicked = m_editboxProblem;
            OnClickAttach(sender);
        }

        private void OnClickUnattachProblem(object sender, EventArgs e)
        {
            m_editboxClicked = m_editboxProblem;
            OnClickUnattach(sender);
        }

        private void OnClickPhotoActionsToResolve(object sender, EventArgs e)
        {
            m_eReportSectionPhotoClicked = ReportSection.ACTIONSTORESOLVE;
            OnClickPhoto();
        }

        private void OnClickAttachActionsToResolve(object sender, EventArgs e)
        {
            m_editboxClicked = m_editboxActionsToResolve;
            OnClickAttach(sender);
        }

        private void OnClickUnattachActionsToResolve(object sender, EventArgs e)
        {
            m_editboxClicked = m_editboxActionsToResolve;
            OnClickUnattach(sender);
        }

        private void OnClickPhotoComments(object sender, EventArgs e)
        {
            m_eReportSectionPhotoClicked = ReportSection.COMMENTS;
            OnClickPhoto();
        }

        private void OnClickAttachComments(object sender, EventArgs e)
        {
            m_editboxClicked = m_editboxComments;
            OnClickAttach(sender);
        }

        private void OnClickUnattachComments(object sender, EventArgs e)
        {
            m_editboxClicked = m_editboxComments;
            OnClickUnattach(sender);
        }

        /// <summary>
        /// Fetches a fresh list of all assessment files, removes those already in the clicked
        /// section, and shows the rest as thumbnails in a popup anchored to the tapped button. Each
        /// item's action id is a file id, which OnClickAttachItem looks up again. Removal goes
        /// through List.Remove, so it depends on AssessmentFile's Equals.
        /// </summary>
        private async void OnClickAttach(object sender)
        {
            // Use all assess files
            List<AssessmentFile> lstAllAssFiles = await AssessmentController.GetAssesmentFilesAsync();

            // Remove already-added files
            foreach (AssessmentFile assfile in m_editboxClicked.ListFiles) lstAllAssFiles.Remove(assfile);

            // Nothing left to offer: a short toast and no popup.
            if (lstAllAssFiles.Count == 0)
            {
                Android.Widget.Toast.MakeText(this, Resource.String.NoMoreAttachableAssFile, ToastLength.Short).Show();
                return;
            }

            // Use list of assess files
            QuickAction qaAttach = new QuickAction(this, true, false);
            qaAttach.SetImageSize(m_thumbnailSize);
            foreach (AssessmentFile assfile in lstAllAssFiles)
            {
                // Attach image
                MediaAdapter imageadapter = new MediaAdapter(this, assfile.FilePath);
                // Thumbnail pixels are size times density, e.g. 145 dp at density 2.0 gives 290
                // px.
                BitmapDrawable bitmapdrawable = new BitmapDrawable(imageadapter.GetThumbnailBitmap(m_thumbnailSize*this.Resources.DisplayMetrics.Density));
                qaAttach.AddActionItemImage(new ActionItem(assfile.Id, bitmapdrawable));
            }
            qaAttach.Click += OnClickAttachItem;
            qaAttach.Show(sender as View);
        }

        /// <summary>
        /// Loads the shared file cache if needed, looks the picked id up in it, links the file to
        /// this observation and appends it to the clicked section. The object added comes from
        /// m_lstAllAssFiles, not from the list shown in the popup, and the file record is only
        /// written back by UpdateFiles when the observation is saved.
        /// </summary>
        private async void OnClickAttachItem(object sender, QuickAction.ItemClickEventArgs e)
        {
            await InitFilesList();
            AssessmentFile assfileAdd = GetAssessmentFile(e.Action.ActionId, m_lstAllAssFiles);
            assfileAdd.AddObservationId(m_obsEditing.Id);
            if (assfileAdd != null) m_editboxClicked.ListFiles.Add(assfileAdd);
            UpdateNumAttachedFiles(m_editboxClicked);
        }

        /// <summary>
        /// Loads all assessment files on the first call and returns at once after that; files
        /// created later reach the cache only when added to it, as OnActivityResult does for new
        /// photos.
        /// </summary>
        private async Task InitFilesList()
        {
            if (m_lstAllAssFiles != null)
            {
                return;
            }
            m_lstAllAssFiles = await AssessmentController.GetAssesmentFilesAsync();
        }

        /// <summary>
        /// Linear search that returns the last file with the given id, or null when none matches.
        /// </summary>
        private AssessmentFile GetAssessmentFile(int iAssFileId, List<AssessmentFile> lstAssFile)
        {
            AssessmentFile assFileReturn = null;
            foreach (AssessmentFile assFile in lstAssFile)
                if (assFile.Id == iAssFileId)
                    assFileReturn = assFile;
            return assFileReturn;
        }

        /// <summary>
        /// Shows the clicked section's attached files in a popup; with none attached, only a toast
        /// appears.
        /// </summary>
        private void OnClickUnattach(object sender)
        {
            if (m_editboxClicked.ListFiles.Count == 0)
            {
                Android.Widget.Toast.MakeText(this, Resource.String.NoAttachedAssFile, ToastLength.Short).Show();
            }
            else
            {
                // this use attached file
                QuickAction qaUnattach = new QuickAction(this, true, false);
                qaUnattach.SetImageSize(m_thumbnailSize);
                foreach (AssessmentFile assFile in m_editboxClicked.ListFiles)
                {
                    // Attach image
                    MediaAdapter imageadapter = new MediaAdapter(this, assFile.FilePath);
                    using (BitmapDrawable bitmapdrawable = new BitmapDrawable(imageadapter.GetThumbnailBitmap(m_thumbnailSize*this.Resources.DisplayMetrics.Density)))
                    {
                        qaUnattach.AddActionItemImage(new ActionItem(assFile.Id, bitmapdrawable));
                    }
                }
                qaUnattach.Click += OnClickUnattachItem;
                qaUnattach.Show(sender as View);
            }
        }

        /// <summary>
        /// Removes this observation's id from the picked file and records the file in
        /// m_removedFiles, so its changed links are saved even after it leaves every section list;
        /// then it drops the file from the section and refreshes the counter.
        /// </summary>
        private void OnClickUnattachItem(object sender, QuickAction.ItemClickEventArgs e)
        {
            AssessmentFile assFile = GetAssessmentFile(e.Action.ActionId, m_editboxClicked.ListFiles);
            assFile.RemoveObservationId(m_obsEditing.Id);
            m_removedFiles.Add(assFile);
            if (assFile != null)
            {
                m_editboxClicked.ListFiles.Remove(assFile);
            }
            UpdateNumAttachedFiles(m_editboxClicked);
        }

        /// <summary>
        /// Inflates the OK and Cancel actions handled in OnOptionsItemSelected.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.AddObservation, menu);
            return true;
        }

        /// <summary>
        /// Home behaves like back. OK sets Result.Ok before calling SaveObservation, which leaves
        /// the page open when the action period is rejected; Cancel finishes with Result.Canceled
        /// and the downward transition.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;

                case Resource.Id.ButtonOKAddObservation:
                    SetResult(Result.Ok);
                    SaveObservation();
                    return true;

                case Resource.Id.ButtonCancelAddObservation:
                    SetResult(Result.Canceled);
                    Finish();
                    ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Gone rather than Invisible, so the hidden editor takes no space; SaveObservation reads
        /// the check box, not this visibility.
        /// </summary>
        private void OnCheckChangeResolvedOnSite(object sender, CheckBox.CheckedChangeEventArgs e)
        {
            if (e.IsChecked) m_ethResolution.Visibility = ViewStates.Visible;
            else m_ethResolution.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Same pattern for the commercial opportunity editor; setting Checked in SetupPageAsync
        /// and RecoverAsync also goes through here.
        /// </summary>
        private void OnCheckChangeCommercialOpportunity(object sender, CheckBox.CheckedChangeEventArgs e)
        {
            if (e.IsChecked) m_ethCommercialOpportunity.Visibility = ViewStates.Visible;
            else m_ethCommercialOpportunity.Visibility = ViewStates.Gone;
        }

        private void OnClickRiskPriority(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Choosing a priority replaces the action period with that priority's default days, or
            // with the stored period for the observation's own priority, which the spinner also
            // gives when it fires after setup. Restoring has to write the period after it fires.
            ReportActionPriority rap = m_lstRAP[e.Position];
            // E.g. an observation stored with priority id 3 and period 14: reselecting priority 3
            // gives 14, picking a priority whose PeriodDays is 30 gives 30, and with no stored
            // period priority 3's own PeriodDays is used.
            m_etActionPeriod.Text = (rap.Id == m_obsEditing?.ActionPriorityId && m_obsEditing.ActionPeriod != 0 ? m_obsEditing.ActionPeriod : rap.PeriodDays).ToString();
        }

        /// <summary>
        /// Marks the result as canceled before the base call finishes the activity, so back never
        /// reports success.
        /// </summary>
        public override void OnBackPressed()
        {
            SetResult(Result.Canceled);
            base.OnBackPressed();
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
        }

        /// <summary>
        /// Waits until OnCreate has finished, polling every half second on a pool thread, then
        /// handles only an OK camera result that carries data. The image is verified, turned into
        /// an assessment file, linked to the observation, added to the cache and to the section
        /// saved in m_eReportSectionPhotoClicked. A failed check or a null file shows a long toast
        /// that includes the image path.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (!m_bOnCreateFinished)
            {
                await Task.Run(() =>
                {
                    while (!m_bOnCreateFinished)
                    {
                        Java.Lang.Thread.Sleep(500);
                    }
                });
            }
            base.OnActivityResult(requestCode, resultCode, data);
            //check if camera is clicked
            if (resultCode == Result.Ok)
            {
                if (requestCode == PHOTOACTIVITYREQUESTCODE)
                {
                    // Save taken photo as an assfile 
                    if (data != null)
                    {
                        MediaAdapter imageAdapter = new MediaAdapter(this, data.Data);
                        bool bError = false;
                        if (imageAdapter.Verify())
                        {
                            // The cache must exist before the new file is appended to it below.
                            await InitFilesList();
                            // Save media media entry in assfile
                            AssessmentFile assfile = AssessmentController.CreateAssessmentFile(imageAdapter.GetFilePath());
                            if (assfile == null)
                            {
                                bError = true;
                            }
                            else
                            {
                                AttachableEditBox editbox = null;
                                // The section comes from the last camera tap, or from the Bundle
                                // after recreation.
                                switch (m_eReportSectionPhotoClicked)
                                {
                                    case ReportSection.PROBLEM: editbox = m_editboxProblem; break;
                                    case ReportSection.ACTIONSTORESOLVE: editbox = m_editboxActionsToResolve; break;
                                    case ReportSection.COMMENTS: editbox = m_editboxComments; break;
                                    default: break;
                                }
                                // Add link to report observation
                                assfile.AddObservationId(m_obsEditing.Id);
                                m_lstAllAssFiles.Add(assfile);
                                if (editbox != null)
                                {
                                    editbox.ListFiles.Add(assfile);
                                }
                                UpdateNumAttachedFiles(editbox);
                            }
                        }
                        else
                        {
                            bError = true;
                        }
                        if (bError)
                        {
                            String sError = Resources.GetString(Resource.String.ErrorSavingImage);
                            sError += " " + imageAdapter.GetFilePath();
                            Android.Widget.Toast.MakeText(this, sError, ToastLength.Long).Show();
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Copies widget state into m_obsEditing, validates the action period for negative
        /// observations and optionally saves stock sentences. In multi historic mode it then
        /// returns the observation as JSON; otherwise it saves the observation, updates the report
        /// control and writes every touched file record before finishing.
        /// </summary>
        private void SaveObservation()
        {
            m_obsEditing.AssessmentId = UserAccountController.GetCurrentAssessmentId();
            m_obsEditing.Comments = m_editboxComments.EditTextHtml.GetHtml();
            m_obsEditing.UpdateCommentsFiles(m_editboxComments.ListFiles);
            // Resolution and opportunity text are only copied when their box is checked; when
            // unchecked, the record keeps whatever text it already had.
            if (m_cbResolvedOnSite.Checked)
            {
                m_obsEditing.Resolution = m_ethResolution.GetHtml();
            }
            if (m_cbCommercialOpportunity.Checked)
            {
                m_obsEditing.Opportunity = m_ethCommercialOpportunity.GetHtml();
            }

            if (m_obsEditing.Type == ActivityAddObservation.TYPE_NEGATIVE)
            {
                m_obsEditing.Problem = m_editboxProblem.EditTextHtml.GetHtml();
                m_obsEditing.UpdateProblemFiles(m_editboxProblem.ListFiles);
                m_obsEditing.Solution = m_editboxActionsToResolve.EditTextHtml.GetHtml();
                m_obsEditing.UpdateSolutionFiles(m_editboxActionsToResolve.ListFiles);
                // The period must be between 1 and the chosen priority's PeriodDays, and text that
                // does not parse becomes 0. E.g. with PeriodDays 30, 14 is accepted, while 0, 45
                // or "abc" stop the save with a toast, focus on the field and a red label.
                ReportActionPriority rap = m_lstRAP[m_spinReportActionPeriod.SelectedItemPosition];
                m_obsEditing.ActionPriorityId = rap.Id;
                int actionPeriod;
                int.TryParse(m_etActionPeriod.Text, out actionPeriod);
                if (actionPeriod == 0 || actionPeriod > rap.PeriodDays) // If action period is 0 or more than the stipulated action period (Don't allow to save)
                {
                    Android.Widget.Toast.MakeText(this, Resource.String.Actionperiod, ToastLength.Short).Show();
                    m_etActionPeriod.RequestFocus();
                    m_tvActionPeriod.SetTextColor(Color.Red);
                    return;
                }
                m_obsEditing.ActionPeriod = actionPeriod;
                m_obsEditing.Resolved = m_cbResolvedOnSite.Checked ? 1 : 0;
            }
            m_obsEditing.Publish = m_cbPublishInPDF.Checked ? 1 : 0; // For both positive & negative obs

            // Each checked box saves that section's current HTML as a stock sentence for this
            // control and type; this happens before the multi historic return, so sentences are
            // stored in that mode too.
            if (m_cbStockSentenceProblem.Checked)
            {
                AddStockSentence(m_editboxProblem.EditTextHtml.GetHtml());
            }

            if (m_cbStockSentenceAction.Checked)
            {
                AddStockSentence(m_editboxActionsToResolve.EditTextHtml.GetHtml());
            }

            if (m_cbStockSentenceComment.Checked)
            {
                AddStockSentence(m_editboxComments.EditTextHtml.GetHtml());
            }

            // Nothing is saved in this path, neither the observation nor the file records; the
            // caller gets the observation back under the same key it was sent with, and the
            // verified flag travels inside the object.
            if (m_isMultiHistoric)
            {
                //the user has verified the observations
                m_obsEditing.ControlVerified = m_cbVerified.Checked;
                var returnIntent = new Intent();

                //transmit back the object through serialization

                string serializedObject = JsonConvert.SerializeObject(m_obsEditing);
                returnIntent.PutExtra(INTENT_ADDFROM_MULTI_HISTORIC, serializedObject);

                SetResult(Result.Ok, returnIntent);

                Finish();
                ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
                return;
            }

            // Update data in model
            bool bSuccess = AssessmentController.UpdateOrCreateRecord<ReportObservation>(m_obsEditing);
            if (!bSuccess)
            {
                Android.Widget.Toast.MakeText(this, Resource.String.ErrorSavingChanges, ToastLength.Short).Show();
            }
            else {
                //increment the negative count observation of the report control if the observation was not being edited
                //or if it's a historic observation being saved
                if (!m_bIsEditingObservation || m_isHistoric)
                {
                    // E.g. a new negative observation raises NegativeCount by 1, while editing a
                    // stored observation leaves both counts unchanged.
                    if (m_obsEditing.Type == ActivityAddObservation.TYPE_NEGATIVE)
                        m_rcReferringTo.NegativeCount++;
                    else
                        m_rcReferringTo.PositiveCount++;
                }

                //update the status of the report control based on the verification state
                m_rcReferringTo.Status = m_cbVerified.Checked ? "Verified" : "Unverified";

                //save the report control
                AssessmentController.UpdateRecord(m_rcReferringTo);

                // Files are written after the observation, so each one's added or removed
                // observation id is stored with it.
                UpdateFiles();
                Finish();
                ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
            }
        }

        /// <summary>
        /// Writes every file in the three sections plus the unattached ones, whether or not its
        /// links changed.
        /// </summary>
        private void UpdateFiles()
        {
            UpdateFiles(m_editboxProblem.ListFiles);
            UpdateFiles(m_editboxActionsToResolve.ListFiles);
            UpdateFiles(m_editboxComments.ListFiles);
            UpdateFiles(m_removedFiles);
        }

        private void UpdateFiles(List<AssessmentFile> files)
        {
            files.ForEach(file => AssessmentController.UpdateRecord(file));
        }

        /// <summary>
        /// Skips a section whose editor HTML is exactly an empty paragraph; otherwise it stores a
        /// sentence for the control code and positive flag. A failed save shows a toast but does
        /// not stop SaveObservation.
        /// </summary>
        private void AddStockSentence(String sSentence)
        {
            String sEmpty = "<p></p>";
            if (sSentence.Equals(sEmpty))
            {
                return;
            }
            StockSentence stocksentence = StockSentence.CreateNewRecord();
            stocksentence.ControlCode = m_rcReferringTo.Code;
            stocksentence.IsPositive = m_bPositive;
            stocksentence.DetailHtml = sSentence;

            bool bSuccess = AssessmentController.UpdateOrCreateRecord<StockSentence>(stocksentence);
            if (!bSuccess)
            {
                Android.Widget.Toast.MakeText(this, Resource.String.ErrorSavingChanges, ToastLength.Short).Show();
            }

        }

        private void UpdateNumAttachedFiles(AttachableEditBox editbox)
        {
            //just putting this here to protect, there is a race condition that might happen sometimes
            //can't test it because I can't reproduce... but this check makes it safe from a crash anyway
            if (editbox.TextViewNumAttachments == null || editbox.ListFiles == null)
                return;

            // Hides the counter when no files are attached and otherwise shows the count, e.g.
            // three files show "3".
            List<AssessmentFile> list = editbox.ListFiles;
            if (list.Count == 0)
            {
                editbox.TextViewNumAttachments.Visibility = ViewStates.Gone;
            }
            else
            {
                editbox.TextViewNumAttachments.Visibility = ViewStates.Visible;
                editbox.TextViewNumAttachments.Text = list.Count.ToString();
            }
        }

        /// <summary>
        /// Writes the marker plus every user-editable value that RecoverAsync restores. Sections
        /// are stored as arrays of file ids and reloaded by id, text is kept as formatted character
        /// sequences so styling survives, and negative-only fields are skipped for positive
        /// observations.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean(RECREATE_ALL_ADD_OBSERVATION, true);
            if (!m_bPositive)
            {
                outState.PutInt(RECREATE_PRIORITY_CHOICE, m_spinReportActionPeriod.SelectedItemPosition);
                outState.PutString(RECREATE_ACTION_PERIOD, m_etActionPeriod.Text);
                outState.PutCharSequence(RECREATE_PROBLEM_TEXT, m_editboxProblem.EditTextHtml.TextFormatted);
                outState.PutIntArray(RECREATE_PROBLEM_FILE_IDS, GetFileIDs(m_editboxProblem.ListFiles));
                outState.PutCharSequence(RECREATE_ACTIONS_TEXT, m_editboxActionsToResolve.EditTextHtml.TextFormatted);
                outState.PutIntArray(RECREATE_ACTIONS_FILE_IDS, GetFileIDs(m_editboxActionsToResolve.ListFiles));
                outState.PutBoolean(RECREATE_RESOLVED, m_cbResolvedOnSite.Checked);
                outState.PutCharSequence(RECREATE_RESOLVED_TEXT, m_ethResolution.TextFormatted);
            }
            outState.PutCharSequence(RECREATE_COMMENTS_TEXT, m_editboxComments.EditTextHtml.TextFormatted);
            outState.PutIntArray(RECREATE_COMMENTS_FILE_IDS, GetFileIDs(m_editboxComments.ListFiles));
            outState.PutBoolean(RECREATE_IN_PDF, m_cbPublishInPDF.Checked);
            outState.PutBoolean(RECREATE_COMMERCIAL_OPP, m_cbCommercialOpportunity.Checked);
            outState.PutCharSequence(RECREATE_COMMERCIAL_OPP_TEXT, m_ethCommercialOpportunity.TextFormatted);
            outState.PutBoolean(RECREATE_VERIFIED, m_cbVerified.Checked);
            outState.PutInt(RECREATE_CAMERA_CLICKED, (int)m_eReportSectionPhotoClicked);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Copies ids in list order into an array of the same length; an empty list gives an empty
        /// array, which GetAssessmentFiles accepts.
        /// </summary>
        private int[] GetFileIDs(List<AssessmentFile> list)
        {
            int[] ids = new int[list.Count];
            int count = 0;
            foreach (AssessmentFile file in list) ids[count++] = file.Id;
            return ids;
        }

        /// <summary>
        /// Says which section a camera photo belongs to; it crosses recreation as an int.
        /// </summary>
        private enum ReportSection { PROBLEM, ACTIONSTORESOLVE, COMMENTS }

        /// <summary>
        /// Groups one section's editor, buttons, counter and attached files, so the shared attach,
        /// unattach, counter, save and restore code can work on any of the three sections.
        /// </summary>
        private class AttachableEditBox
        {
            public EditTextHtml EditTextHtml { get; set; }
            public ImageView ButtonPhoto { get; set; }
            public ImageView ButtonAttach { get; set; }
            public ImageView ButtonUnattach { get; set; }
            public List<AssessmentFile> ListFiles { get; set; }
            public TextView TextViewNumAttachments { get; set; }
        }
    }
}
