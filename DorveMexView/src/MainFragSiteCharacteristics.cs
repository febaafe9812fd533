/*
 * Builds two editable forms, site information and site characteristics, from report field
 * definitions, with one input control per field grouped under wizard-step sections, and two toggle
 * buttons switch which form is visible. Each control loads its stored value and records it in a
 * shared answer map. On edit it writes the new value back through AssessmentController, reruns the
 * show/hide logic for dependent fields and re-enables the update button. Controls stay disabled
 * until the change-flag count reaches the field total of both forms. After the user confirms, the
 * update button tests each visible field's control logic and dynamic observation conditions
 * against the recorded answers, marks report controls included or excluded in bulk, then inserts
 * or updates the matching observations. Both forms share the answer, row, section and change-flag
 * maps, so field ids and wizard-step names act as keys across the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using CustomUIElements;
using DatabaseUtility;
using Fragment = AndroidX.Fragment.App.Fragment;
using static DorveMexController.Controllers;
using CalbeRel;
using static CalbeRel.DatabaseInterface;
using Console = System.Console;

namespace DorveMexView
{
    public partial class MainFragSiteCharacteristics : Fragment
    {
        /// <summary>
        /// The two forms are built into these layouts; UpdateVisibleLayout switches only the two
        /// scroll views, never the layouts themselves.
        /// </summary>
        private LinearLayout m_layoutCharacteristics;
        private LinearLayout m_layoutInformation;
        private ScrollView m_scrollViewCharacteristics;
        private ScrollView m_scrollViewInformation;

        /// <summary>
        /// Option lists keyed by a field's OptionsSource, read by select spinners and
        /// checkbox-group dialogs; each form build replaces it with a freshly loaded dictionary.
        /// </summary>
        private Dictionary<string, List<SiteInfoOption>> m_dictLists;
        /// <summary>
        /// Stock sentences per textarea field id; each list holds the field's own sentences
        /// followed by the global ones, and a field gets an entry only when that combined list is
        /// not empty.
        /// </summary>
        private Dictionary<int, List<SiteInfoStockSentence>> m_dictStockSentenceLists;

        /// <summary>
        /// Background colour read from the site detail label at creation, reused as the background
        /// of every wizard-step title.
        /// </summary>
        private Color m_bgcolour;

        /// <summary>
        /// Checked state of the options in the open checkbox-group dialog, indexed like that
        /// field's option list; rebuilt each time a dialog opens and read by the OK handler.
        /// </summary>
        private bool[] m_abOptionsChecked;
        /// <summary>
        /// Button that opened the current checkbox-group dialog; the dialog callbacks carry no
        /// field, so the OK handler reads the field from this button's tag.
        /// </summary>
        private Button m_btnLastClicked;

        private ToggleButton m_siteInfoToggleButton;
        private ToggleButton m_siteCharToggleButton;
        private TextView m_siteDetailLabel;
        private Button mUpdateButton;
        /// <summary>
        /// False after an update has run; while false, the next edit calls EnableUpdateButton.
        /// While true, edits leave the button as it is.
        /// </summary>
        private bool mCanUpdate;
        /// <summary>
        /// True while the information form is shown; the toggle handlers change it only when the
        /// selection really switches.
        /// </summary>
        private bool m_isSiteInfoSelected;

        /// <summary>
        /// Current task, read once at creation; its AssessmentId limits the bulk ReportControl
        /// updates to this assessment.
        /// </summary>
        private TaskDetails m_taskDetails;

        /// <summary>
        /// Ids of fields for which the textarea does not offer adding its text as a stock sentence;
        /// rebuilt by each form build.
        /// </summary>
        private List<int> m_lstExcludedIds;

        /// <summary>
        /// Row layout (label plus control) for each field id across both forms; conditional logic
        /// shows or hides these rows.
        /// </summary>
        private Dictionary<int, LinearLayout> mDictionaryQuestions;

        /// <summary>
        /// Field definitions of each form, replaced when the asynchronous build loads them; until
        /// then they are empty lists, so they count as zero fields.
        /// </summary>
        private List<ReportField> mSiteInformationFields;
        private List<ReportField> mSiteCharacteristicFields;

        /// <summary>
        /// Latest answer for each field id as a string, which is what conditional and control logic
        /// compare against; radio and single checkbox answers are "0" or "1", and an unset date is
        /// the all-zero date string.
        /// </summary>
        private Dictionary<int, string> mDictionaryAnswers;

        /// <summary>
        /// Section layout for each wizard-step name; a name used by both forms maps to the one
        /// section created first, so later fields of either form go into it.
        /// </summary>
        private Dictionary<string, LinearLayout> mDictionaryWizardSteps;

        /// <summary>
        /// One entry per built control, added when its view is created and set again on each edit;
        /// the entry count therefore tells how many controls exist across both forms.
        /// </summary>
        private Dictionary<int, bool> mDictionaryChangedFlag;

        /// <summary>
        /// Dynamic observations grouped by ReportFieldKey; the update pass looks them up by each
        /// field's Field value.
        /// </summary>
        private Dictionary<string, List<DynamicObservation>> mDictionaryDynamicObservations;

        /// <summary>
        /// Report control ids collected during an update pass; an id found in both sets ends up
        /// included.
        /// </summary>
        private HashSet<int> mIncludeControlList;
        private HashSet<int> mExcludeControlList;

        /// <summary>
        /// Creates every dictionary before the two form builds start, because the builds and the
        /// control handlers write into them. Both builds are started without waiting, so they
        /// interleave on the UI thread, and the view is returned before either has finished.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.fragSiteCharacteristics, container, false);

            m_siteDetailLabel = rootView.FindViewById<TextView>(Resource.Id.llSiteDetailLabel);
            // The label's background must be a plain colour drawable; any other drawable gives
            // null and the next line throws.
            var colorDrawable = m_siteDetailLabel.Background as ColorDrawable;
            m_bgcolour = colorDrawable.Color;

			m_siteInfoToggleButton = rootView.FindViewById(Resource.Id.toggleSiteInfo) as ToggleButton;
			m_siteCharToggleButton = rootView.FindViewById(Resource.Id.toggleSiteChar) as ToggleButton;

            // The information form is shown first, matching the label text and the toggle states
            // set in the layout.
            m_isSiteInfoSelected = true;

            m_layoutInformation = rootView.FindViewById(Resource.Id.llSiteInfo) as LinearLayout;
			m_layoutCharacteristics = rootView.FindViewById(Resource.Id.llSiteChar) as LinearLayout;

			m_scrollViewInformation = rootView.FindViewById(Resource.Id.svSiteInfo) as ScrollView;
			m_scrollViewCharacteristics = rootView.FindViewById(Resource.Id.svSiteChar) as ScrollView;
            mUpdateButton = rootView.FindViewById(Resource.Id.btnUpdate) as Button;
            // The update button stays disabled until the build that creates the last control
            // enables it directly; mCanUpdate is true here, so edits made before that do not
            // enable it.
            mCanUpdate = true;
            mUpdateButton.Enabled = false;
            mUpdateButton.Click += UpdateButtonPressed;

            // Read before the builds start, because UpdateAllControls needs its AssessmentId.
            m_taskDetails = UserAccountController.GetCurrentTask();

            mSiteInformationFields = new List<ReportField>();
            mSiteCharacteristicFields = new List<ReportField>();
            mDictionaryQuestions = new Dictionary<int, LinearLayout>();
            mDictionaryAnswers = new Dictionary<int, string>();
            // Shared by the two form builds below, which run at once
            mDictionaryWizardSteps = new Dictionary<string, LinearLayout>();
            mDictionaryChangedFlag = new Dictionary<int, bool>();
            mDictionaryDynamicObservations = new Dictionary<string, List<DynamicObservation>>();
            mIncludeControlList = new HashSet<int>();
            mExcludeControlList = new HashSet<int>();

            // Each call returns at its first await, so both forms load at the same time. Each
            // build runs the initial show/hide logic for its own form once its loop is done.
            UpdateSiteDetailsAsync(m_layoutInformation, true);
            UpdateSiteDetailsAsync(m_layoutCharacteristics, false);

            // Applies the initial visibility: information shown, characteristics invisible.
            UpdateVisibleLayout();

            m_siteInfoToggleButton.Click += SiteInfoToggleButtonPressed;
			m_siteCharToggleButton.Click += SiteCharToggleButtonPressed;

            // Loaded in the background; the grouped observations are only read when the update
            // pass runs.
            SetupDynamicObservations();

            return rootView;
        }

        /// <summary>
        /// Asks for confirmation first. Yes runs the full control and observation pass and then
        /// disables the button until the next edit calls EnableUpdateButton; No closes the dialog
        /// with no change.
        /// </summary>
        private void UpdateButtonPressed(object sender, EventArgs e)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            string message = Context.Resources.GetString(Resource.String.site_info_update_text);
            builder.SetMessage(message);
            builder.SetTitle(Resource.String.site_info_update);
            builder.SetPositiveButton(Resource.String.yes, async (s, i) =>
            {
                await CheckAllControlAndObservationLogic();
                mCanUpdate = false;
                mUpdateButton.Enabled = false;
            });
            builder.SetNegativeButton(Resource.String.no, (s, i) => { /* Do nothing */ });
            builder.Show();
        }

        /// <summary>
        /// Adds a progress fragment over the activity's content view through the parent fragment
        /// manager and returns it, so that the caller can remove it when the work ends.
        /// </summary>
        public FragProgressBar AddProgressFragment()
        {
            AndroidX.Fragment.App.FragmentManager fm = ParentFragmentManager;
            AndroidX.Fragment.App.FragmentTransaction ft = fm.BeginTransaction();
            var f = FragProgressBar.NewInstance(GetString(Resource.String.observation_database_progress_task_text));
            ft.Add(Android.Resource.Id.Content, f);
            ft.Commit();
            return f;
        }

        /// <summary>
        /// Called by the edit handlers only while mCanUpdate is false, that is, after an update has
        /// run.
        /// </summary>
        private void EnableUpdateButton()
        {
            mCanUpdate = true;
            mUpdateButton.Enabled = true;
        }

        /// <summary>
        /// The two toggles act as one selector with exactly one checked. Checking this one unchecks
        /// the other, and the label and visible form change only if the selection actually moved.
        /// </summary>
        private void SiteCharToggleButtonPressed(object sender, EventArgs e)
		{
            if (m_siteCharToggleButton.Checked)
            {
                m_siteInfoToggleButton.Checked = false;
                if (m_isSiteInfoSelected)
                {
                    m_isSiteInfoSelected = false;
                    m_siteDetailLabel.SetText(Resource.String.site_char_label);
                    UpdateVisibleLayout();
                }
            }
            else
            {
                // Tapping the already selected toggle unchecks it; checking it again here keeps
                // one toggle selected.
                m_siteCharToggleButton.Checked = true;
            }
        }

		/// <summary>
		/// Mirror of the characteristics handler, keeping exactly one toggle checked and switching
		/// to the information form.
		/// </summary>
		private void SiteInfoToggleButtonPressed(object sender, EventArgs e)
		{
			if (m_siteInfoToggleButton.Checked)
			{
				m_siteCharToggleButton.Checked = false;
                if (!m_isSiteInfoSelected)
				{
					m_isSiteInfoSelected = true;
					m_siteDetailLabel.SetText(Resource.String.site_info_label);
					UpdateVisibleLayout();
				}
			}
			else
			{
				m_siteInfoToggleButton.Checked = true;
			}
		}

        /// <summary>
        /// Hides one scroll view and shows the other depending on m_isSiteInfoSelected. Invisible,
        /// unlike Gone, keeps the hidden view's layout space, so both forms stay measured.
        /// </summary>
        private void UpdateVisibleLayout()
        {
            if (m_isSiteInfoSelected)
            {
                m_scrollViewCharacteristics.Visibility = ViewStates.Invisible;
                m_scrollViewInformation.Visibility = ViewStates.Visible;
            }
            else
            {
                m_scrollViewInformation.Visibility = ViewStates.Invisible;
                m_scrollViewCharacteristics.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Builds one form. It clears the layout, loads its fields, exclusion list, option lists
        /// and stock sentences, then adds one row per field under its wizard-step section and
        /// finally runs the initial show/hide logic for that form. Being async void, the caller
        /// cannot wait for it. It returns early, without building rows or running that logic, when
        /// the fields or the option lists come back null.
        /// </summary>
        public async void UpdateSiteDetailsAsync(LinearLayout siteLayout, bool isSiteInfoConstructed)
        {
            // Clear out the layout
            siteLayout.RemoveAllViewsInLayout();

            // Get the report fields
            List<ReportField> lstFields = await AssessmentController.GetReportFieldsAsync(isSiteInfoConstructed);
            // Stores the list where the conditional logic, the enable pass and the update pass
            // look for this form's fields.
            if (isSiteInfoConstructed)
            {
                mSiteInformationFields = lstFields;
            }
            else
            {
                mSiteCharacteristicFields = lstFields;
            }

            // Collect the ids of the fields that are excluded from adding stock sentences
            List<ExcludedStockSentenceField> excludedFields = await Database.Table<ExcludedStockSentenceField>().ToListAsync();
            // Recreated on each build, so each form's build refills it from the same table.
            m_lstExcludedIds = new List<int>();

            foreach (ExcludedStockSentenceField field in excludedFields)
            {
                m_lstExcludedIds.Add(field.Id);
            }

            // Checked after the exclusion list has been loaded, so that list is set even when no
            // fields come back.
            if (lstFields == null)
            {
                return;
            }

            // Create dictionary of option lists used on the wizard pages
            m_dictLists = await AssessmentController.GetSiteInfoOptions();
            // Without option lists no rows are built and the form stays empty.
            if (m_dictLists == null)
            {
                return;
            }

            m_dictStockSentenceLists = new Dictionary<int, List<SiteInfoStockSentence>>();

            // Get the global list of stock sentences with a reportFieldId = 0
            List<SiteInfoStockSentence> globalStockSentenceList = await AssessmentController.GetSiteInfoStockSentencesForReport(0);
            // For each field: record its stock sentences, skip it if the fragment is detached or
            // the field has no wizard step, find or create its section, then build and add its
            // row.
            foreach (ReportField field in lstFields)
            {
                // Populate dictionary of lists of stock sentences
                if (field.Type.Equals("textarea"))
                {
                    List<SiteInfoStockSentence> stockSentenceList = await AssessmentController.GetSiteInfoStockSentencesForReport(field.Id);
                    // Example: a textarea with 2 own sentences and 3 global ones gets a list of 5,
                    // own first. With no own and no global sentences it gets no entry, and its
                    // insert option is not enabled.
                    if (stockSentenceList.Count > 0 || globalStockSentenceList.Count > 0)
                    {
                        // The global sentences are appended to the list the controller returned
                        // for this field.
                        stockSentenceList.AddRange(globalStockSentenceList);
                        m_dictStockSentenceLists.Add(field.Id, stockSentenceList);
                    }
                }

                // When the fragment is detached, Activity is null and views cannot be built; the
                // stock-sentence entry is still recorded.
                if (Activity == null)
                {
                    continue;
                }

                // Fields with no wizard step get no row, no answer and no change flag.
                if (field.WizardStep == null)
                {
                    continue;
                }

                // Create a section layout for each wizard step
                LinearLayout layoutWizardStep;
                // The first field of a step creates its section: a one-pixel grey line, the step
                // title and another line. Later fields with the same step name, from either form,
                // add their rows into that section.
                if (mDictionaryWizardSteps.ContainsKey(field.WizardStep))
                {
                    layoutWizardStep = mDictionaryWizardSteps[field.WizardStep];
                }
                else
                {
                    layoutWizardStep = new LinearLayout(Activity);
                    layoutWizardStep.LayoutParameters = new ViewGroup.LayoutParams(
                        ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent);
                    layoutWizardStep.Orientation = Orientation.Vertical;

                    mDictionaryWizardSteps.Add(field.WizardStep, layoutWizardStep);

                    // A section joins the form being built when its step first appears, so
                    // sections follow the order of first appearance in the field list.
                    siteLayout.AddView(layoutWizardStep);

                    var vHorizontalLine = new View(Activity);
                    vHorizontalLine.SetBackgroundColor(new Color(136, 136, 136));
                    vHorizontalLine.LayoutParameters = new ViewGroup.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent,
                        1);
                    layoutWizardStep.AddView(vHorizontalLine);

                    var tvTitle = new TextView(Activity);
                    tvTitle.Text = field.WizardStep;
                    tvTitle.SetTextAppearance(Android.Resource.Style.TextAppearanceLarge);
                    tvTitle.SetBackgroundColor(m_bgcolour);
                    tvTitle.SetPadding(10, 0, 0, 0);
                    layoutWizardStep.AddView(tvTitle);

                    vHorizontalLine = new View(Activity);
                    vHorizontalLine.SetBackgroundColor(new Color(136, 136, 136));
                    vHorizontalLine.LayoutParameters = new ViewGroup.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent,
                        1);
                    layoutWizardStep.AddView(vHorizontalLine);
                }

                // Create a layout for the current report field
                LinearLayout llField = new LinearLayout(Activity);
                llField.LayoutParameters = new ViewGroup.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent);
                llField.Orientation = Orientation.Horizontal;

                // Create label & get width for field
                var iWidth = siteLayout.Width;
                // The label takes a third of the form's current width and the control takes the
                // rest. Example: a width of 900 gives a label of 300 and a control of 600. Before
                // the layout has been measured, Width is 0.
                var iLabelWidth = iWidth / 3;
                var tv = new TextView(Activity);
                tv.SetTextAppearance(Android.Resource.Style.TextAppearanceMedium);
                // The wizard prompt is preferred; the report label is used only when there is no
                // prompt.
                if (field.WizardPrompt != null)
                {
                    tv.Text = field.WizardPrompt;
                }
                else
                {
                    tv.Text = field.ReportLabel;
                }
                tv.LayoutParameters = new LinearLayout.LayoutParams(iLabelWidth, ViewGroup.LayoutParams.MatchParent);
                tv.Gravity = GravityFlags.CenterVertical;
                tv.SetPadding(10, 0, 5, 0);
                llField.AddView(tv);

                // Get the View control for the report field and add it the LinearLayout
                View v = await GetFieldViewAsync(field);

                // Width left for the control after the label's third.
                LinearLayout.LayoutParams newParams = new LinearLayout.LayoutParams(iWidth - iLabelWidth, ViewGroup.LayoutParams.MatchParent);

                // Per-type adjustments: date fields in the Characteristics wizard centre their
                // text, dates elsewhere get a 17 left margin, and checkboxes in the
                // Characteristics wizard are indented by 270.
                if (field.Type == "date")
                {
                    if (field.Wizard.Equals("Characteristics"))
                    {
                        if (v is TextView textView)
                        {
                            textView.Gravity = GravityFlags.Center;
                        }
                    }
                    else
                    {
                        newParams.SetMargins(17, 0, 0, 0);
                    }
                }
                else if (field.Type == "checkbox")
                {
                    if (field.Wizard.Equals("Characteristics"))
                    {
                        if(v is CheckBox checkbox)
                        {
                            newParams.SetMargins(270, 0, 0, 0);
                        }
                    }
                }

                v.LayoutParameters = newParams;
                // CheckBox and RadioButton derive from Button, so checkboxes and checkbox-group
                // buttons both get centred here, after GetFieldViewAsync set vertical centring.
                if (v is Button btn)
                {
                    btn.Gravity = GravityFlags.Center;
                }

                llField.AddView(v);

                // Dictionary.Add throws on a repeated field id.
                mDictionaryQuestions.Add(field.Id, llField);

                // Add current layout to the site layout
                layoutWizardStep.AddView(llField);

                // Once the views of all fields are built, enable the update button and the fields
                if (mDictionaryChangedFlag.Count == mSiteInformationFields.Count + mSiteCharacteristicFields.Count)
                {
                    // The change-flag count grows by one per built control across both forms. When
                    // it equals the field total of both lists, the build that made the last
                    // control enables the controls of both forms at once. Example: 12 information
                    // fields and 8 characteristic fields are enabled when the 20th control is
                    // built.
                    mUpdateButton.Enabled = true;
                    EnableAllFields(true);
                    EnableAllFields(false);
                }
            }
            // Finished with all fields

            if (isSiteInfoConstructed)
            {
                // Runs once the form's rows exist, so each field's dependent rows start shown or
                // hidden according to the stored answers.
                ConditionalLogicRunOnInit(true);
            }
            else
            {
                ConditionalLogicRunOnInit(false);
            }
        }

        /// <summary>
        /// Groups the loaded observations by report field key, keeping load order within each
        /// group.
        /// </summary>
        private async void SetupDynamicObservations()
        {
            List<DynamicObservation> dynamicObservations = await AssessmentController.GetDynamicObservationsAsync();
            foreach (DynamicObservation observation in dynamicObservations)
            {
                if (mDictionaryDynamicObservations.ContainsKey(observation.ReportFieldKey))
                {
                    // The list is changed in place; the assignment below stores the same list
                    // again.
                    List<DynamicObservation> updatedList = mDictionaryDynamicObservations[observation.ReportFieldKey];
                    updatedList.Add(observation);
                    mDictionaryDynamicObservations[observation.ReportFieldKey] = updatedList; 
                }
                else
                {
                    List<DynamicObservation> newList = new List<DynamicObservation>();
                    newList.Add(observation);
                    mDictionaryDynamicObservations.Add(observation.ReportFieldKey, newList);
                }
            }
        }

        /// <summary>
        /// Creates the input control for a field's type, fills it with the stored value and records
        /// that value as the initial answer. It wires the change handler, sets the view id to the
        /// field id and leaves the control disabled for EnableAllFields. Every type, including the
        /// placeholder, adds a change flag and tags the view with its field, which the handlers
        /// read back through GetFieldAndControl.
        /// </summary>
        private async Task<View> GetFieldViewAsync(ReportField field)
        {
            View vReturn;
            switch (field.Type)
            {
                // Show the data in the read only field type
                case "label":
                    // Read-only: no handler and no id, so EnableAllFields and the handlers never
                    // touch it.
                    TextView tv = new TextView(Activity);
                    tv.Text = await AssessmentController.GetSiteInfoReportDataString(field);
                    mDictionaryAnswers.Add(field.Id, tv.Text);
                    vReturn = tv;
                    break;

                // Show data in an edit text control for the number type
                case "number":
                case "text":
                    // The text is set before the handler is attached, so loading the stored value
                    // does not write it back.
                    EditText et = new EditText(Activity);
                    et.Text = await AssessmentController.GetSiteInfoReportDataString(field);
                    mDictionaryAnswers.Add(field.Id, et.Text);
                    if(field.Type == "number")
                    {
                        // Signed whole numbers only; no decimal flag is set.
                        et.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned;
                    }
                    else
                    {
                        et.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences;
                    }
                    // AfterTextChanged fires on each change, so every keystroke saves the full
                    // text and reruns the show/hide logic.
                    et.AfterTextChanged += OnAfterTextChanged;
                    et.Enabled = false;
                    // The id lets EnableAllFields find this control inside its section with
                    // FindViewById.
                    et.Id = field.Id;
                    vReturn = et;
                    break;

                // Show an Edit text with HTML and a heading title telling the user they can insert stock sentences
                case "textarea":
                    EditTextHtml editTextHtml = new EditTextHtml(Activity);
                    // Passes the field id together with ValidateStockSentence, which saves new
                    // stock sentences for this field.
                    editTextHtml.SetReportData(field.Id, ValidateStockSentence);
                    editTextHtml.SetInsertStockSentence(GetString(Resource.String.insert_stock_sentences));
                    // Fields listed in the exclusion table do not get the add-to-stock-sentence
                    // option.
                    if (!m_lstExcludedIds.Contains(field.Id))
                    {
                        editTextHtml.SetAddToStockSentence();
                    }

                    // The stored HTML is rendered; the recorded answer is the plain text, while
                    // the change handler saves HTML.
                    editTextHtml.TextFormatted = HtmlText.FromHtml(await AssessmentController.GetSiteInfoReportDataString(field));
                    mDictionaryAnswers.Add(field.Id, editTextHtml.Text);

                    editTextHtml.AfterTextChanged += OnAfterHtmlTextChanged;

                    List<SiteInfoStockSentence> listStockSentences = null;
                    // A textarea with no entry gets no sentences and its insert option stays
                    // disabled.
                    if (m_dictStockSentenceLists.ContainsKey(field.Id))
                    {
                        listStockSentences = m_dictStockSentenceLists[field.Id];
                    }

                    if (listStockSentences != null)
                    {
                        foreach (SiteInfoStockSentence sentence in listStockSentences)
                        {
                            editTextHtml.AddSentence(HtmlText.FromHtml(sentence.DetailHtml), 0);
                        }
                        editTextHtml.EnableInsertStockSentence(true);
                    }
                    editTextHtml.Id = field.Id;
                    editTextHtml.EnableField(false);
                    vReturn = editTextHtml;
                    break;

                case "radio":
                    // Yes has id 1 and No has id 0. The pressed button's id is the value saved by
                    // RadioGroupButtonPressed, and EnableAllFields uses these ids to find the
                    // buttons.
                    RadioGroup radioGroup = new RadioGroup(Activity);
                    radioGroup.Orientation = Orientation.Horizontal;
                    radioGroup.SetPadding(0,30,0,30);
                    radioGroup.SetHorizontalGravity(GravityFlags.CenterHorizontal);
                    RadioButton yesButton = new RadioButton(Activity);
                    yesButton.SetPadding(5, 30, 30, 30);
                    RadioButton noButton = new RadioButton(Activity);
                    noButton.SetPadding(5, 30, 30, 30);
                    yesButton.Text = "Yes";
                    // Each button carries its own field tag because the click handler reads the
                    // field from the pressed button; the group's tag is set after the switch.
                    yesButton.Id = 1;
                    yesButton.Tag = new FieldToJavaAdapter(field);
                    yesButton.Click += RadioGroupButtonPressed;
                    noButton.Text = "No";
                    noButton.Id = 0;
                    noButton.Tag = new FieldToJavaAdapter(field);
                    noButton.Click += RadioGroupButtonPressed;
                    string stringAnswer = await AssessmentController.GetSiteInfoReportDataString(field);
                    // A null or non-numeric stored value parses to 0 and checks No. Example: "1"
                    // checks Yes; "abc" checks No but "abc" is kept as the answer, while null is
                    // recorded as "0".
                    int answer = 0;
                    int.TryParse(stringAnswer, out answer);
                    if (stringAnswer == null)
                    {
                        stringAnswer = "0";
                    }
                    mDictionaryAnswers.Add(field.Id, stringAnswer);
                    if (answer == 0)
                    {
                        noButton.Checked = true;
                        yesButton.Checked = false;
                    }
                    else
                    {
                        yesButton.Checked = true;
                        noButton.Checked = false;
                    }
                    yesButton.Enabled = false;
                    noButton.Enabled = false;
                    radioGroup.AddView(yesButton);
                    radioGroup.AddView(noButton);
                    radioGroup.Id = field.Id;
                    vReturn = radioGroup;
                    break;

                // Data from Server model
                case "select":
                    // The option list is looked up by OptionsSource; a missing key throws
                    // KeyNotFoundException here.
                    Spinner spinselect = new Spinner(Activity);
                    var adapter = new AdapSiteInfoOption(Activity, m_dictLists[field.OptionsSource]);
                    spinselect.Adapter = adapter;
                    // The stored value is an option id. 0 or an unparsable value leaves the
                    // spinner on its first item and records no answer; so does an id that is not
                    // in the adapter.
                    int.TryParse(await AssessmentController.GetSiteInfoReportDataString(field), out int iSelectedId);
                    if (iSelectedId != 0)
                    {
                        int iPos = adapter.GetPositionOfId(iSelectedId);
                        if (iPos >= 0)
                        {
                            spinselect.SetSelection(iPos);
                            // The recorded answer here is the adapter item at that position
                            // converted to a string, while OnItemSelectedSpinner records the
                            // option id.
                            mDictionaryAnswers.Add(field.Id, (string)spinselect.GetItemAtPosition(iPos));
                        }
                    }
                    // The handler is attached after the stored selection is applied.
                    spinselect.ItemSelected += OnItemSelectedSpinner;
                    spinselect.Id = field.Id;
                    spinselect.Enabled = false;
                    vReturn = spinselect;
                    break;

                // Data from the option lists
                case "checkboxgroup":
                    // The button text lists the selected option values; a click opens a
                    // multi-choice dialog. No answer is recorded until the dialog's OK saves one.
                    Button btnShowOptions = new Button(Activity);
                    btnShowOptions.Text = await GetOptionsString(field);
                    btnShowOptions.Click += OnClickShowCheckboxOptions;
                    btnShowOptions.Id = field.Id;
                    btnShowOptions.Enabled = false;
                    vReturn = btnShowOptions;
                    break;

                // Data from "Date"
                case "date":
                    // A null or all-zero stored date shows the select-date hint, starts the picker
                    // at today and records the all-zero string as the answer. An unreadable date
                    // also shows the hint but keeps the raw stored string as the answer.
                    var dateText = new TextView(Context);
                    dateText.SetPadding(0, 15, 0, 15);
                    var dateAnswer = await AssessmentController.GetSiteInfoReportDataString(field);
                    mDictionaryAnswers.Add(field.Id, dateAnswer);
                    DateTime date;
                    if (dateAnswer == null || dateAnswer.Equals("0000-00-00 00:00:00"))
                    {
                        dateText.SetText("", TextView.BufferType.Normal);
                        dateText.SetHint(Resource.String.select_date);
                        date = System.DateTime.Now;
                        mDictionaryAnswers[field.Id] = "0000-00-00 00:00:00";
                    }
                    else
                    {
                        try
                        {
                            date = DynamicDataTable.ConvertDateFromDatabase(dateAnswer);
                            dateText.SetText(DynamicDataTable.ConvertDateToDisplayString(date), TextView.BufferType.Normal);
                        }
                        catch (System.Exception e)
                        {
                            dateText.SetText("", TextView.BufferType.Normal);
                            dateText.SetHint(Resource.String.select_date);
                            date = System.DateTime.Now;
                        }
                    }
                    dateText.SetTextSize(ComplexUnitType.Sp, 18);
                    dateText.Clickable = true;
                    // The click handler captures the date variable; each pick updates it, so
                    // reopening the picker starts at the last chosen date.
                    dateText.Click += delegate(object o, EventArgs args)
                    {
                        // The picker takes a zero-based month, hence MM minus 1: a March date
                        // passes 2.
                        DatePickerDialog dialog = new DatePickerDialog(Context, 5,
                            async (sender, e) =>
                            {
                                // Displays the picked date, saves it in database form, records it,
                                // reruns the show/hide logic for the form named by the field's
                                // Wizard, re-enables the update button if needed and flags the
                                // change.
                                dateText.SetText(DynamicDataTable.ConvertDateToDisplayString(e.Date), TextView.BufferType.Normal);
                                date = e.Date;
                                await AssessmentController.UpdateReportDataFromField(field, DynamicDataTable.ConvertDateToString(e.Date));
                                mDictionaryAnswers[field.Id] = DynamicDataTable.ConvertDateToString(date);

                                ConditionalLogicOnChange(field, field.Wizard.Equals("Information"));

                                if (!mCanUpdate)
                                {
                                    EnableUpdateButton();
                                }

                                mDictionaryChangedFlag[field.Id] = true;
                            },
                            int.Parse(date.ToString("yyyy")),
                            int.Parse(date.ToString("MM")) - 1,
                            int.Parse(date.ToString("dd"))
                        );

                        // Stretches the picker's first child to fill the dialog.
                        FrameLayout.LayoutParams dParams = new FrameLayout.LayoutParams(
                            ViewGroup.LayoutParams.MatchParent,
                            ViewGroup.LayoutParams.MatchParent);
                        ((ViewGroup)dialog.DatePicker).GetChildAt(0).LayoutParameters = dParams;

                        dialog.Show();
                    };
                    dateText.Id = field.Id;
                    dateText.Enabled = false;
                    vReturn = dateText;
                    break;

                // Data from "Checkbox"
                case "checkbox":
                    // Same parsing as the radio group: null or non-numeric means unchecked, and
                    // null is recorded as "0".
                    var singleCheckbox = new CheckBox(Context);
                    singleCheckbox.SetPadding(0, 15, 0, 15);
                    var stringChecked = await AssessmentController.GetSiteInfoReportDataString(field);
                    int checkAnswer;
                    int.TryParse(stringChecked, out checkAnswer);
                    if (stringChecked == null)
                    {
                        stringChecked = "0";
                    }
                    mDictionaryAnswers.Add(field.Id, stringChecked);
                    if (checkAnswer == 0)
                    {
                        singleCheckbox.Checked = false;
                    }
                    else
                    {
                        singleCheckbox.Checked = true;
                    }
                    singleCheckbox.Click += async delegate (object sender, EventArgs e)
                    {
                        // Click fires after the box toggles, so Checked is already the new state
                        // and is saved as "1" or "0".
                        if (singleCheckbox.Checked)
                        {
                            await AssessmentController.UpdateReportDataFromField(field, "1");
                            mDictionaryAnswers[field.Id] = "1";
                        }
                        else
                        {
                            await AssessmentController.UpdateReportDataFromField(field, "0");
                            mDictionaryAnswers[field.Id] = "0";
                        }

                        if (!mCanUpdate)
                        {
                            EnableUpdateButton();
                        }

                        mDictionaryChangedFlag[field.Id] = true;
                    };
                    singleCheckbox.Id = field.Id;
                    singleCheckbox.Enabled = false;
                    vReturn = singleCheckbox;
                    break;

                // Data from "Image"
                case "image":
                // Image fields and any unknown type get a grey placeholder with no id and no
                // handler.
                default:
                    vReturn = new View(Activity);
                    vReturn.SetBackgroundColor(Color.Gray);
                    break;
            }

            // Add the field to a dictionary of changed fields
            mDictionaryChangedFlag.Add(field.Id, true);

            // Add the field model to the View in the tag
            vReturn.Tag = new FieldToJavaAdapter(field);

            // Vertically center the data in the field
            if (vReturn is TextView tvderived)
            {
                // EditText, Button, CheckBox and RadioGroup-free text controls all derive from
                // TextView, so they get vertical centring here; the caller later switches buttons
                // to full centring.
                tvderived.Gravity = GravityFlags.CenterVertical;
            }

            return vReturn;
        }

        /// <summary>
        /// Enables the inputs of one form. Each field's control is found by its id inside its
        /// wizard-step section. Fields whose section was never created are skipped, and labels and
        /// placeholders are left as they are.
        /// </summary>
        private void EnableAllFields(bool isSiteInfoFields)
        {
            List<ReportField> fieldList;
            if (isSiteInfoFields)
            {
                fieldList = mSiteInformationFields;
            }
            else
            {
                fieldList = mSiteCharacteristicFields;
            }

            foreach (ReportField field in fieldList)
            {
                // FindViewById returns the first view with that id in the section, so field ids
                // must be unique within a section.
                LinearLayout layout = mDictionaryWizardSteps.GetValueOrDefault(field.WizardStep);
                if (layout != null)
                {
                    switch (field.Type)
                    {
                        case "number":
                        case "text":
                            EditText et = layout.FindViewById(field.Id) as EditText;
                            if (et != null)
                            {
                                et.Enabled = true;
                            }

                            break;

                        // Show an Edit text with HTML and a heading title telling the user they can insert stock sentences
                        case "textarea":
                            EditTextHtml editTextHtml = layout.FindViewById(field.Id) as EditTextHtml;
                            if (editTextHtml != null)
                            {
                                editTextHtml.EnableField(true);
                            }

                            break;

                        case "radio":
                            RadioGroup radioGroup = layout.FindViewById(field.Id) as RadioGroup;
                            if (radioGroup != null)
                            {
                                // The two buttons are found by the ids 1 and 0 given to them in
                                // GetFieldViewAsync.
                                RadioButton yesButton = radioGroup.FindViewById(1) as RadioButton;
                                yesButton.Enabled = true;

                                RadioButton noButton = radioGroup.FindViewById(0) as RadioButton;
                                noButton.Enabled = true;
                            }

                            break;

                        // Data from Server model
                        case "select":
                            Spinner spinselect = layout.FindViewById(field.Id) as Spinner;
                            if (spinselect != null)
                            {
                                spinselect.Enabled = true;
                            }

                            break;

                        // Data from the option lists
                        case "checkboxgroup":
                            Button btnShowOptions = layout.FindViewById(field.Id) as Button;
                            if (btnShowOptions != null)
                            {
                                btnShowOptions.Enabled = true;
                            }

                            break;

                        // Data from "Date"
                        case "date":
                            TextView dateText = layout.FindViewById(field.Id) as TextView;
                            if (dateText != null)
                            {
                                dateText.Enabled = true;
                            }

                            break;

                        // Data from "Checkbox"
                        case "checkbox":
                            CheckBox singleCheckbox = layout.FindViewById(field.Id) as CheckBox;
                            if (singleCheckbox != null)
                            {
                                singleCheckbox.Enabled = true;
                            }

                            break;

                        // Data from "Image"
                        case "image":
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// After the fixed pause, treats each field of the form as a parent and shows or hides its
        /// children from the stored answers. Because children are also reached through recursion, a
        /// field may be evaluated more than once.
        /// </summary>
        private void ConditionalLogicRunOnInit(bool isSiteInfoFields)
        {
            List<ReportField> fieldList;
            if (isSiteInfoFields)
            {
                fieldList = mSiteInformationFields;
            }
            else
            {
                fieldList = mSiteCharacteristicFields;
            }

            // Wait for Questions to populate
            Thread.Sleep(750);

            foreach (ReportField field in fieldList)
            {
                ConditionalLogicOnChange(field, isSiteInfoFields);
            }
        }

        /// <summary>
        /// Applies show/hide rules to the direct children of a field in the same form. A child is
        /// shown when its show condition holds for the parent's answer, it has a row and the parent
        /// is visible; it is then saved as not hidden, its section is shown and its own children
        /// are evaluated. Otherwise its row goes Gone and it is saved as hidden, all its
        /// descendants are hidden, and the section is hidden if nothing in it is still visible.
        /// </summary>
        private void ConditionalLogicOnChange(ReportField parentField, bool isSiteInfoFields)
        {
            List<ReportField> fieldList;
            if (isSiteInfoFields)
            {
                fieldList = mSiteInformationFields;
            }
            else
            {
                fieldList = mSiteCharacteristicFields;
            }

            foreach (ReportField field in fieldList)
            {
                if (field.ParentId == parentField.Id)
                {
                    // A missing row or answer leaves null; with no row neither branch runs, so a
                    // field without a row keeps its state.
                    mDictionaryQuestions.TryGetValue(field.Id, out LinearLayout questionLayout);
                    mDictionaryAnswers.TryGetValue(parentField.Id, out string parentAnswer);
                    bool isDateQuestion = parentField.Type.Equals("date");

                    string fieldShowLogicValue = field.ShowLogicValue;

                    // A hidden parent keeps its children hidden even when its answer matches.
                    if (CheckConditionMet(parentAnswer, fieldShowLogicValue, field.ShowLogicOperator, isDateQuestion)
                        && questionLayout != null && !parentField.IsHidden)
                    {
                        questionLayout.Visibility = ViewStates.Visible;
                        field.IsHidden = false;
                        UpdateHiddenReportData(field);
                        ShowSectionHeader(field.WizardStep);

                        // Recursive call to perform nested conditional logic
                        ConditionalLogicOnChange(field, isSiteInfoFields);
                    }
                    else if (questionLayout != null)
                    {
                        // Example: the parent's answer changes so the condition fails; the child
                        // row goes Gone, its descendants follow, and the step section goes Gone if
                        // no other field in the step is visible.
                        questionLayout.Visibility = ViewStates.Gone;
                        field.IsHidden = true;
                        UpdateHiddenReportData(field);

                        // If any questions of a hidden question are showing, that question's "Gone" logic must be run
                        HideAnyChildFields(field, isSiteInfoFields);
                        CheckToHideSectionHeader(field.WizardStep, isSiteInfoFields);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first hiding of every descendant that has a row, saving each one's hidden status.
        /// It needs ParentId links to form a tree; a cycle would recurse without end.
        /// </summary>
        private void HideAnyChildFields(ReportField parent, bool isSiteInfoFields)
        {
            List<ReportField> fieldList;
            if (isSiteInfoFields)
            {
                fieldList = mSiteInformationFields;
            }
            else
            {
                fieldList = mSiteCharacteristicFields;
            }

            foreach (ReportField field in fieldList)
            {
                // Recursion only continues through children that have a row, so descendants below
                // a child with no row are left alone.
                if (field.ParentId == parent.Id)
                {
                    mDictionaryQuestions.TryGetValue(field.Id, out LinearLayout questionLayout);
                    if (questionLayout != null)
                    {
                        questionLayout.Visibility = ViewStates.Gone;
                        field.IsHidden = true;
                        UpdateHiddenReportData(field);
                        HideAnyChildFields(field, isSiteInfoFields);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the whole section layout, meaning the step header and all its rows, for the given
        /// step name.
        /// </summary>
        private void ShowSectionHeader(string wizardStep)
        {
            LinearLayout sectionLayout = mDictionaryWizardSteps.GetValueOrDefault(wizardStep);
            if (sectionLayout != null)
            {
                sectionLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Hides a step's section when every field of this form in that step is hidden, and shows
        /// it otherwise. Fields of the other form that share the step name are not checked.
        /// </summary>
        private void CheckToHideSectionHeader(string wizardStep, bool isSiteInfoFields)
        {
            List<ReportField> fieldList;
            if (isSiteInfoFields)
            {
                fieldList = mSiteInformationFields;
            }
            else
            {
                fieldList = mSiteCharacteristicFields;
            }

            bool hideHeader = true;
            foreach (ReportField field in fieldList)
            {
                // A single visible field keeps the section; fields never hidden count as visible.
                if (field.WizardStep.Equals(wizardStep) && !field.IsHidden)
                {
                    hideHeader = false;
                }
            }

            LinearLayout sectionLayout = mDictionaryWizardSteps.GetValueOrDefault(wizardStep);
            if (hideHeader && sectionLayout != null)
            {
                sectionLayout.Visibility = ViewStates.Gone;
            }
            else if (sectionLayout != null)
            {
                sectionLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Async void: callers carry on at once, and the hidden status is saved later.
        /// </summary>
        private async void UpdateHiddenReportData(ReportField field)
        {
            await AssessmentController.UpdateReportDataHiddenStatus(field);
        }

        /// <summary>
        /// Runs the update pass. It resets both control sets and collects control ids from the
        /// control logic of each visible field. It queues each dynamic observation whose condition
        /// holds for its field's answer, then writes the control flags, adds the observations and
        /// reports the count. Hidden fields contribute neither control changes nor observations.
        /// The progress fragment stays up until the observations are written, or until the control
        /// writes are done when there are none to add.
        /// </summary>
        private async Task CheckAllControlAndObservationLogic()
        {
            mIncludeControlList.Clear();
            mExcludeControlList.Clear();

            // Combine site info and site char fields to cycle through them all
            List<ReportField> siteDetailFields = new List<ReportField>(mSiteInformationFields);
            siteDetailFields.AddRange(mSiteCharacteristicFields);

            // Observations and their field ids are added together, so index i of each list belongs
            // to the same match.
            List<DynamicObservation> observationsToAddList = new List<DynamicObservation>();
            List<int> fieldIdsList = new List<int>();

            FragProgressBar progressFragment = AddProgressFragment();

            foreach (ReportField field in siteDetailFields)
            {
                // Fields with no recorded answer, such as a checkbox group never confirmed, pass a
                // null answer.
                mDictionaryAnswers.TryGetValue(field.Id, out string answer);
                bool isDateQuestion = field.Type.Equals("date");

                // Also no need to retag if the field is hidden
                if (!field.IsHidden && CheckConditionMet(answer, field.ControlLogicValue, field.ControlLogicOperator, isDateQuestion))
                {
                    // Condition is met
                    await UpdateControlIdList(field, true);
                }
                else if (!field.IsHidden)
                {
                    await UpdateControlIdList(field, false);
                }

                // The observations are keyed by ReportFieldKey and matched against the field's
                // Field value, not its id.
                mDictionaryDynamicObservations.TryGetValue(field.Field, out List<DynamicObservation> observationList);
                if (observationList != null)
                {
                    foreach (DynamicObservation observation in observationList)
                    {
                        if (!field.IsHidden && observation != null && CheckConditionMet(answer, observation.LogicValue, observation.LogicOperator, isDateQuestion))
                        {
                            // Condition is met. Add dynamic observation
                            observationsToAddList.Add(observation);
                            // The field id travels with the observation so a date tag in its
                            // detail can be filled from this field's answer.
                            fieldIdsList.Add(field.Id);
                        }
                    }
                }
            }

            // The control flags are written before any observation is added.
            await UpdateAllControls();

            if (observationsToAddList.Count > 0)
            {
                int result = await AddDynamicObservations(observationsToAddList, fieldIdsList);

                progressFragment.Remove();

                // A shortfall, including the -1 from a failed update, is only logged and no dialog
                // appears. Example: 3 queued with 2 written gives no dialog.
                if (result != observationsToAddList.Count)
                {
                    Console.WriteLine("Couldn't update or insert all Dynamic Observations");
                }
                else
                {
                    AlertDialog.Builder builderUpdate = new AlertDialog.Builder(Context);
                    string message;
                    // The plural message is used above one; exactly one uses the singular message.
                    if (result > 1)
                    {
                        message = result + " " + Context.Resources.GetString(Resource.String.site_info_observations_added);
                    }
                    else
                    {
                        message = result + " " + Context.Resources.GetString(Resource.String.site_info_observation_added);
                    }
                    builderUpdate.SetMessage(message);
                    builderUpdate.SetTitle(Resource.String.site_info_observations_return);
                    builderUpdate.SetNeutralButton(Resource.String.positive, (sender, e) => { /* Do nothing */ });
                    builderUpdate.Show();
                }
            }
            else
            {
                if(progressFragment != null)
                {
                    progressFragment.Remove();
                }
            }
        }

        /// <summary>
        /// Gets the exclude and include hooks for the field's condition outcome and adds the report
        /// control ids of the mappings found for each hook to the matching set.
        /// </summary>
        private async Task UpdateControlIdList(ReportField field, bool isConditionMet)
        {
            string excludeHook = field.GetTagList(isConditionMet, useIncludeHook:false);
            string includeHook = field.GetTagList(isConditionMet, useIncludeHook: true);

            List<ControlMapping> excludeMappings = await AssessmentController.GetPropertyMappingsByStructureHook(excludeHook);
            List<ControlMapping> includeMappings = await AssessmentController.GetPropertyMappingsByStructureHook(includeHook);

            if (excludeMappings != null && excludeMappings.Count > 0)
            {
                UpdateControlSetFromMappings(excludeMappings, false);
            }
            if (includeMappings != null && includeMappings.Count > 0)
            {
                UpdateControlSetFromMappings(includeMappings, true);
            }
        }

        /// <summary>
        /// Writes the collected sets to ReportControl for this assessment. Ids in both sets are
        /// dropped from the exclude list, so include wins. Example: include {4, 7} and exclude {7,
        /// 9} set Included to 0 for 9 and to 1 for 4 and 7. Table observers are notified only when
        /// rows changed, and the host activity, which must be a TabActivityOnSite, then refreshes
        /// its controls.
        /// </summary>
        private async Task UpdateAllControls()
        {
            // Reconstruct the exclude list so that it doesn't include controls in both lists
            List<int> newExcludeList = mExcludeControlList.Except(mIncludeControlList).ToList();

            SQLiteAsyncConnection database = DatabaseInterface.CreateDBConnection();

            // Call a method that will take the mappings and write it to the database to update the Has Photos field
            if (newExcludeList.Count > 0)
            {
                string excludeControlIdStringList = GetStringListOfControlIds(newExcludeList);
                // The list holds one placeholder per id, and the arguments supply the assessment
                // id first and then the ids in the same order.
                var updateSQL = "UPDATE ReportControl SET Included = 0 WHERE AssessmentId = ?"
                                + " AND Id IN " + excludeControlIdStringList;
                List<object> args = new List<object> { m_taskDetails.AssessmentId };
                args.AddRange(newExcludeList.Cast<object>());
                int rowsUpdated = await database.ExecuteAsync(updateSQL, args.ToArray());
                if (rowsUpdated > 0)
                {
                    ObservableTable<ReportControl>.NotifyTableUpdated();
                }
            }

            // The include set is written in full, after the exclude write, so its values are the
            // ones that remain.
            if (mIncludeControlList.Count > 0)
            {
                List<int> includeList = mIncludeControlList.ToList();
                string includeControlIdStringList = GetStringListOfControlIds(includeList);
                var updateSQL = "UPDATE ReportControl SET Included = 1 WHERE AssessmentId = ?"
                                + " AND Id IN " + includeControlIdStringList;
                List<object> args = new List<object> { m_taskDetails.AssessmentId };
                args.AddRange(includeList.Cast<object>());
                int rowsUpdated = await database.ExecuteAsync(updateSQL, args.ToArray());
                if (rowsUpdated > 0)
                {
                    ObservableTable<ReportControl>.NotifyTableUpdated();
                }
            }

            ((TabActivityOnSite)Activity).UpdateControls();
        }

        /// <summary>
        /// Writes each queued observation with its field id. When the mapping already points to an
        /// added observation, that observation is refreshed from the dynamic one. Otherwise a new
        /// positive observation is created for the report control, the control's positive count and
        /// status are updated and the new id is stored in the mapping. The result is the sum of the
        /// write counts, 0 when the lists differ in length, or -1 as soon as an update fails;
        /// writes before that are kept.
        /// </summary>
        private async Task<int> AddDynamicObservations(List<DynamicObservation> observationsToAddList, List<int> fieldIdsList)
        {
            int updatesOrInsertions = 0;

            if (observationsToAddList.Count != fieldIdsList.Count)
            {
                return 0;
            }

            for (int i = 0; i < observationsToAddList.Count; i++)
            {
                DynamicObservation dynamicObservation = observationsToAddList[i];
                int fieldId = fieldIdsList[i];

                DynamicObservationMapping mapping = await AssessmentController.GetMappingFromDynamicObservationAsync(dynamicObservation);

                // int.MaxValue in AddedObservationId marks a mapping for which no observation has
                // been added yet; the insert branch below replaces it with the new id.
                if (mapping.AddedObservationId != int.MaxValue)
                {
                    // Mapping found, get existing observation and update it
                    ReportObservation existingObservation = await AssessmentController.GetPositiveObservationByIdAsync(mapping.AddedObservationId);
                    // If the mapped observation is no longer found, nothing is written or counted,
                    // so the total falls short of the queued count.
                    if (existingObservation != null)
                    {
                        // Update the observation regardless if changed
                        existingObservation.Comments = dynamicObservation.Detail;
                        // Comments was just set to the raw detail; this call replaces it when the
                        // detail holds the date tag and an answer exists.
                        UpdateObservationDetail(existingObservation, dynamicObservation, fieldId);
                        existingObservation.UpdateCommentsFiles(new List<AssessmentFile>());
                        // Opportunity is cleared and the attached comment files are emptied on
                        // every refresh.
                        existingObservation.Opportunity = null;
                        existingObservation.Publish = dynamicObservation.AutoPublish ? 1 : 0;
                        existingObservation.ControlVerified = dynamicObservation.AutoVerify;

                        int result = AssessmentController.UpdateRecord(existingObservation);

                        // -1 stops the loop, so later observations in the list are not written.
                        if (result != -1)
                        {
                            updatesOrInsertions += result;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                }
                else
                {
                    // No Mapping found, create a new observation
                    ReportObservation newObservation = ReportObservation.CreateNewRecord();
                    // The assessment id comes from UserAccountController, not from the task read
                    // at creation.
                    newObservation.AssessmentId = UserAccountController.GetCurrentAssessmentId();

                    ReportControl control = dynamicObservation.GetReportControl(newObservation.AssessmentId);
                    newObservation.ControlId = control.ControlId;
                    newObservation.ReportControlId = control.Id;

                    UpdateObservationDetail(newObservation, dynamicObservation, fieldId);
                    newObservation.UpdateCommentsFiles(new List<AssessmentFile>());
                    newObservation.Publish = dynamicObservation.AutoPublish ? 1 : 0;
                    newObservation.ControlVerified = dynamicObservation.AutoVerify;

                    newObservation.Type = GetString(Resource.String.positive);
                    // The type is the text of the positive string resource.
                    int result = InsertRecord(newObservation);

                    // The control and the mapping are updated only when exactly one row was
                    // inserted; after that the next pass refreshes this observation instead of
                    // inserting another.
                    if (result == 1)
                    {
                        control.PositiveCount += 1;
                        control.Status = dynamicObservation.AutoVerify ? GetString(Resource.String.verified) 
                                                                        : GetString(Resource.String.categorized);
                        AssessmentController.UpdateRecord(control);

                        mapping.AddedObservationId = newObservation.Id;
                        AssessmentController.UpdateRecord(mapping);
                    }
                    // The insert result is added whatever its value.
                    updatesOrInsertions += result;
                }
            }

            ((TabActivityOnSite)Activity).UpdateControls();

            return updatesOrInsertions;
        }

        /// <summary>
        /// Sets the observation's comments from the dynamic observation's detail. When the detail
        /// holds the date tag, the answer of the field given by fieldId fills it in.
        /// </summary>
        private void UpdateObservationDetail(ReportObservation reportObservation, DynamicObservation dynamicObservation, int fieldId)
        {
            // Where the detail has the date tag, the tag is replaced by the field's answer,
            // converted to display form if it parses. If it doesn't parse, the raw stored string
            // goes in. A missing answer is parsed as empty text, which fails like any unreadable
            // date.
            if (dynamicObservation.Detail.Contains(GetString(Resource.String.insert_tag_date)))
            {
                mDictionaryAnswers.TryGetValue(fieldId, out string dateString);
                try
                {
                    DateTime date = DynamicDataTable.ConvertDateFromDatabase(dateString ?? string.Empty);
                    dateString = DynamicDataTable.ConvertDateToDisplayString(date);
                }
                catch (FormatException e)
                {
                }

                // With no recorded answer dateString stays null, so Comments is left as it was.
                // Other exceptions from the conversion are not caught.
                if (dateString != null)
                {
                    string initialComment = dynamicObservation.Detail;
                    string finalComment = initialComment.Replace(GetString(Resource.String.insert_tag_date), dateString);
                    reportObservation.Comments = finalComment;
                }
            }
            else
            {
                reportObservation.Comments = dynamicObservation.Detail;
            }
        }

        // Checkbox or Radio button 
        private async void RadioGroupButtonPressed(object sender, EventArgs e)
        {
            // The sender must be a RadioButton tagged with its field; otherwise nothing happens.
            if (!GetFieldAndControl(sender, out ReportField field, out RadioButton radioButton)) return;

            // The button id, 1 for Yes or 0 for No, is saved as the answer.
            string selectedId = radioButton.Id.ToString();
            await AssessmentController.UpdateReportDataFromField(field, selectedId);
            mDictionaryAnswers[field.Id] = selectedId;

            // A Wizard of "Information" selects the information form's field list; any other value
            // selects the characteristics list.
            ConditionalLogicOnChange(field, field.Wizard.Equals("Information"));

            // The button is re-enabled only once an update has run and disabled it.
            if (!mCanUpdate)
            {
                EnableUpdateButton();
            }

            mDictionaryChangedFlag[field.Id] = true;
        }

        /// <summary>
        /// Builds one SQL placeholder per id: 3 ids give "(?, ?, ?)" and 0 ids give "()". The
        /// values themselves are passed as arguments.
        /// </summary>
        private string GetStringListOfControlIds(List<int> controlIdList)
        {
            string idString = "()";
            if (controlIdList.Count > 0)
            {
                idString = "(";

                for (int i = 0; i < controlIdList.Count; i++)
                {
                    if (i < controlIdList.Count - 1)
                    {
                        idString += "?, ";
                    }
                    else
                    {
                        idString += "?";
                    }
                }

                idString += ")";
            }

            return idString;
        }

        /// <summary>
        /// The sets ignore repeated ids, so a control mapped by several fields is written once.
        /// </summary>
        private void UpdateControlSetFromMappings(List<ControlMapping> mappings, bool isIncluded)
        {
            if (mappings.Count > 0)
            {
                for (int i = 0; i < mappings.Count; i++)
                {
                    if (isIncluded)
                    {
                        mIncludeControlList.Add(mappings[i].ReportControlId);
                    }
                    else
                    {
                        mExcludeControlList.Add(mappings[i].ReportControlId);
                    }
                }
            }
        }

        /// <summary>
        /// Succeeds only when the sender is a T and a View whose tag is a FieldToJavaAdapter
        /// holding a field. On failure rf is null, though control may already be set.
        /// </summary>
        private bool GetFieldAndControl<T>(object sender, out ReportField rf, out T control) where T : class
        {
            rf = null;

            //extract the control out of the control event sender
            control = sender as T;
            if(control == null)
            {
                return false;
            }

            //find the ReportField object that was assigned to the control
            View v = sender as View;
            if (v == null)
            {
                return false;
            }

            FieldToJavaAdapter fieldAdapter = v.Tag as FieldToJavaAdapter;
            if (fieldAdapter == null || fieldAdapter.ReportField == null)
            {
                return false;
            }

            rf = fieldAdapter.ReportField;
            return true;
        }

        /// <summary>
        /// Saves text as a new stock sentence for the field unless the same HTML already exists
        /// among the field's own sentences; global sentences are not checked. A toast reports
        /// saved, duplicate, or the maximum-sentences message when the controller declines the
        /// record.
        /// </summary>
        public async void ValidateStockSentence(int fieldId, string text)
        {
            List<SiteInfoStockSentence> stockSentenceList = await AssessmentController.GetSiteInfoStockSentencesForReport(fieldId);
            bool isNewSentence = true;
            
            // Loop over previous sentences to check if sentence is new
            foreach (SiteInfoStockSentence sentence in stockSentenceList)
            {
                // Exact, case-sensitive comparison of the HTML text.
                if (text.Equals(sentence.DetailHtml))
                {
                    isNewSentence = false;
                }
            }

            if (isNewSentence)
            {
                SiteInfoStockSentence newStockSentence = SiteInfoStockSentence.CreateNewRecord();
                newStockSentence.ReportFieldId = fieldId;
                newStockSentence.DetailHtml = text;
                // A false result is reported with the maximum-sentences message.
                bool bCanAddStockSentence = AssessmentController.UpdateOrCreateRecord(newStockSentence);
                
                if (!bCanAddStockSentence)
                {
                    Toast.MakeText(Context, Resource.String.max_site_info_stock_sentences, ToastLength.Short).Show();
                }
                else
                {
                    Toast.MakeText(Context, Resource.String.stock_sentence_save, ToastLength.Short).Show();
                }
            }
            else
            {
                Toast.MakeText(Context, Resource.String.duplicate_stock_sentence, ToastLength.Short).Show();
            }
        }

        //event listener for edit text box
        private async void OnAfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Saves the full text on every change, records it as the answer and reruns the
            // show/hide logic for the field's form.
            if (!GetFieldAndControl(sender, out ReportField field, out EditText et)) return;

            await AssessmentController.UpdateReportDataFromField(field, et.Text);
            mDictionaryAnswers[field.Id] = et.Text;

            ConditionalLogicOnChange(field, field.Wizard.Equals("Information"));

            if (!mCanUpdate)
            {
                EnableUpdateButton();
            }

            mDictionaryChangedFlag[field.Id] = true;
        }

        private async void OnAfterHtmlTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (!GetFieldAndControl(sender, out ReportField field, out EditTextHtml eth)) return;

            // The saved value is HTML, but the answer used by the logic is the plain text.
            await AssessmentController.UpdateReportDataFromField(field, eth.GetHtml());
            mDictionaryAnswers[field.Id] = eth.Text;

            ConditionalLogicOnChange(field, field.Wizard.Equals("Information"));

            if (!mCanUpdate)
            {
                EnableUpdateButton();
            }

            mDictionaryChangedFlag[field.Id] = true;
        }

        //event listener for select control
        private async void OnItemSelectedSpinner(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The position indexes the field's option list directly, so the adapter must list
            // options in the same order.
            if (!GetFieldAndControl(sender, out ReportField field, out Spinner spin)) return;

            List<SiteInfoOption> lstOptions = m_dictLists[field.OptionsSource];
            // Example: position 2 with an option id of 15 saves and records "15".
            string sNewId = lstOptions[e.Position].Id.ToString();

            await AssessmentController.UpdateReportDataFromField(field, sNewId);
            mDictionaryAnswers[field.Id] = sNewId;

            ConditionalLogicOnChange(field, field.Wizard.Equals("Information"));

            if (!mCanUpdate)
            {
                EnableUpdateButton();
            }

            mDictionaryChangedFlag[field.Id] = true;
        }

        //event listener for button to display checkbox options
        private async void OnClickShowCheckboxOptions(object sender, EventArgs e)
        {
            if (!GetFieldAndControl(sender, out ReportField field, out Button btn)) return;
            // The dialog callbacks do not carry the button, so it is kept here for the OK handler.
            m_btnLastClicked = btn;

            List<SiteInfoOption> lstOptions = m_dictLists[field.OptionsSource];
            if (lstOptions == null)
            {
                return;
            }

            // Dialog labels follow the option list order, and the checked array has one slot per
            // option.
            string[] asOptions = new string[lstOptions.Count];     //for dialog
            m_abOptionsChecked = new bool[asOptions.Length];       //for wizard page display

            int iIndex = 0;
            foreach (SiteInfoOption sio in lstOptions)
            {
                asOptions[iIndex++] = sio.Value;
            }

            string sValueString = await AssessmentController.GetSiteInfoReportDataString(field);
            // The stored value is comma-separated option ids; unparsable parts become 0. Example:
            // "3,7" checks the options whose ids are 3 and 7.
            if (sValueString != null)
            {
                string[] asValues = sValueString.Split(',');
                int[] aiValues = new int[asValues.Length];
                for (int i = 0; i < asValues.Length; i++)
                {
                    int.TryParse(asValues[i], out aiValues[i]);
                }

                iIndex = 0;
                foreach (SiteInfoOption sio in lstOptions)
                {
                    asOptions[iIndex] = sio.Value;
                    foreach (int iIdUsed in aiValues)
                        if (sio.Id == iIdUsed) m_abOptionsChecked[iIndex] = true;

                    iIndex++;
                }
            }

            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(field.WizardPrompt != null ? field.WizardPrompt : field.ReportLabel);
            builder.SetPositiveButton(Resource.String.positive, HandleCheckboxGroupOK);
            // The same array supplies the initial checks and is flipped by the multi-click
            // handler, then read on OK.
            builder.SetMultiChoiceItems(asOptions, m_abOptionsChecked, HandleCheckboxGroupMulticlick);
            builder.Show();
        }

        /// <summary>
        /// Returns the values of the stored option ids joined with "; " in option-list order, the
        /// text of the none resource when nothing matches, or null after a toast on any exception.
        /// Example: options 1 Brick, 2 Wood, 3 Steel with "3,1" stored give "Brick; Steel".
        /// </summary>
        private async Task<string> GetOptionsString(ReportField field)
        {
            string sReturn = string.Empty;

            try
            {
                // A missing OptionsSource key throws here and is caught below.
                List<SiteInfoOption> lstOptions = m_dictLists[field.OptionsSource];
                if (lstOptions == null)
                {
                    return null;
                }

                string sValueString = await AssessmentController.GetSiteInfoReportDataString(field);
                
                if (sValueString != null)
                {
                    string[] asValues = sValueString.Split(',');
                    int[] aiValues = new int[asValues.Length];
                    for (int i = 0; i < asValues.Length; i++) int.TryParse(asValues[i], out aiValues[i]);

                    foreach (SiteInfoOption sio in lstOptions)
                    {
                        foreach (int iIdUsed in aiValues)
                            if (sio.Id == iIdUsed) sReturn = sReturn + sio.Value + "; ";
                    }
                }

                if (sReturn.Length == 0)
                {
                    return Activity.Resources.GetString(Resource.String.none);
                }
                else
                {
                    // Removes the trailing "; " left after the last value.
                    return sReturn.Substring(0, sReturn.Length - 2);
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(Activity, e.Message + " in GetOptionsString", ToastLength.Short).Show();
                return null;
            }
        }

        /// <summary>
        /// Saves the ids of the checked options, comma-joined in option-list order, for the field
        /// of the last clicked button, records them and refreshes the button text. Example: options
        /// 1, 2, 3 with the first and third checked save "1,3"; none checked saves an empty string.
        /// </summary>
        private async void HandleCheckboxGroupOK(object sender, DialogClickEventArgs e)
        {
            Button btn = m_btnLastClicked;
            if (btn == null) return;

            FieldToJavaAdapter ftojadap = btn.Tag as FieldToJavaAdapter;
            if (ftojadap == null || ftojadap.ReportField == null)
            {
                return;
            }
            ReportField field = ftojadap.ReportField;

            List<SiteInfoOption> lstOptions = m_dictLists[field.OptionsSource];
            if (lstOptions == null)
            {
                return;
            }

            string sIDsSelected = string.Empty;
            for (int iIndex = 0; iIndex < m_abOptionsChecked.Length; iIndex++)
            {
                if (m_abOptionsChecked[iIndex])
                {
                    sIDsSelected = sIDsSelected + lstOptions[iIndex].Id + ",";
                }
            }
            // Removes the trailing comma when at least one option was checked.
            if (sIDsSelected.Length > 0)
            {
                sIDsSelected = sIDsSelected.Substring(0, sIDsSelected.Length - 1);
            }

            await AssessmentController.UpdateReportDataFromField(field, sIDsSelected);
            mDictionaryAnswers[field.Id] = sIDsSelected;

            if (!mCanUpdate)
            {
                EnableUpdateButton();
            }

            btn.Text = await GetOptionsString(field);
        }

        /// <summary>
        /// Flips the item instead of reading the event's checked state; this stays in step because
        /// each click toggles exactly one item once.
        /// </summary>
        private void HandleCheckboxGroupMulticlick(object sender, DialogMultiChoiceClickEventArgs e)
        {
            m_abOptionsChecked[e.Which] = !m_abOptionsChecked[e.Which];
        }

        /// <summary>
        /// Disposes the characteristics form's views before the base class tears the view down.
        /// </summary>
        public override void OnDestroyView()
        {
            // Only the characteristics layout is walked.
            DisposeRecursive(m_layoutCharacteristics);
            base.OnDestroyView();
        }

        /// <summary>
        /// Disposes only leaves: views with no children, including empty groups. Groups that have
        /// children are walked but not disposed themselves.
        /// </summary>
        private void DisposeRecursive(View view)
        {
            if (view is ViewGroup viewGroup && viewGroup.ChildCount != 0)
            {
                for (int i = 0; i < viewGroup.ChildCount; i++) DisposeRecursive(viewGroup.GetChildAt(i));
            }
            else
            {
                view.Dispose();
            }
        }
    }
}
