/*
 * Provides an Android screen for creating a report control or editing an existing one, and for
 * choosing the tags associated with it. OnCreate builds the views and, without waiting, starts
 * either a fresh load or a recovery from saved state. Both paths first fill m_rcEditing and the
 * associated-tag adapter, then build the expandable list of available tags. Clicking an available
 * tag adds it to the associated list, and clicking an associated tag removes it. Saving writes the
 * record and then its tag mappings before finishing with an Ok result.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using CalbeRel;
using static DorveMexController.Controllers;
using Java.Security;

namespace DorveMexView
{
    /// <summary>
    /// Locked to portrait, which avoids orientation-change restarts; other configuration changes
    /// can still recreate it through OnSaveInstanceState and OnCreate.
    /// </summary>
    [Activity(Label = "ActivityAddCustomControl", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityAddCustomControl : Activity
    {
        #region Members

        /// <summary>
        /// Intent extra key holding the integer id of the ReportControl to edit. When the extra is
        /// absent, SetupControlEditingAsync creates a new record.
        /// </summary>
        public const string INTENT_EDITEXISTING = "EditExisting";
        public const string DATA_REPORTCONTROLID = "ReportControlId";
        /// <summary>
        /// Bundle flag written by OnSaveInstanceState. It tells OnCreate to rebuild from the bundle
        /// rather than from the database defaults.
        /// </summary>
        private const string RECREATE_ALL_CUSTOM_CONTROL = "RecreateAllCustomControl";
        /// <summary>
        /// Bundle key for the associated tag names as they stood when state was saved, including
        /// unsaved edits.
        /// </summary>
        private const string ASSOCIATED_TAGS = "AssociatedTags";

        private CustomUIElements.EditTextHtml m_ethControlDetail;
        private TextView m_tvControlId;
        private ListView m_lvAssociatedTags;
        /// <summary>
        /// Holds the tag names shown in m_lvAssociatedTags, and is the only source for the tags
        /// saved and restored.
        /// </summary>
        ArrayAdapter<string> m_adapAssociatedTags;
        private ExpandableListView m_lvAvailableTags;
        SimpleExpandableListAdapter m_adapAvailableTags;
        /// <summary>
        /// Record being created or edited; it is null until SetupControlEditingAsync runs.
        /// </summary>
        private ReportControl m_rcEditing;
        #endregion

        #region Overriden Methods
        /// <summary>
        /// Views and handlers are wired up before the async load starts, because that load writes
        /// into m_adapAssociatedTags and m_lvAvailableTags.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ViewUtility.InitialiseActivity(this);
            //create the adapter for associated tag listview the one for available tag will be replaced later
            m_adapAssociatedTags = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1);

            SetContentView(Resource.Layout.activity_add_custom_control);

            m_ethControlDetail = FindViewById(Resource.Id.ethControlDetail) as CustomUIElements.EditTextHtml;
            m_ethControlDetail.Hint = Resources.GetString(Resource.String.Detail);

            m_lvAssociatedTags = FindViewById(Resource.Id.lvAssociatedTags) as ListView;
            m_tvControlId = FindViewById(Resource.Id.tvControlAssessmentId) as TextView;

            // The empty view is added to the list's parent because ListView only shows an
            // EmptyView that is already part of the layout.
            TextView tvNoTags = new TextView(this);
            tvNoTags.Text = Resources.GetString(Resource.String.NoTags);

            ((ViewGroup)m_lvAssociatedTags.Parent).AddView(tvNoTags);
            m_lvAssociatedTags.EmptyView = tvNoTags;
            m_lvAssociatedTags.ItemClick += OnItemClickAssociatedTags;
            m_lvAssociatedTags.Adapter = m_adapAssociatedTags;
            m_lvAvailableTags = FindViewById(Resource.Id.lvAvailableTags) as ExpandableListView;

            // Show the back button.
            ActionBar.SetTitle(Resource.String.NewControl);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // RecoverAsync and InitialiseAsync are async void, so OnCreate returns before data is
            // loaded. If a bundle arrives without the flag, neither runs and m_rcEditing stays
            // null.
            if (bundle != null)
            {
                if (bundle.GetBoolean(RECREATE_ALL_CUSTOM_CONTROL))
                    RecoverAsync(bundle);
            }
            else
                InitialiseAsync();

            ImageView ivOpenHelpDialog = FindViewById(Resource.Id.ivHelpButton) as ImageView;
            ivOpenHelpDialog.Click += (sender, e) =>
            {
                HelpManager.ShowDialog(this, HelpManager.HelpDialog.ADDCONTROL);
            };
        }



        /// <summary>
        /// Create an adapter based on the skin use to display the available tags
        /// Custom skin will be grouped by Taxonomic Group -> tag
        /// </summary>
        /// <returns> task</returns>
        private async Task CreateAdapterAsync()
        {
            //skin grouped by; Taxonomic Group -> tag hierarchy
            if (m_rcEditing.Custom)
            {
                // The adapter pairs the nth group entry with the nth child list, so
                // CreateGroupListAsync and CreateChildListAsync must walk categories and groups in
                // the same order.
                m_adapAvailableTags =
                    new SimpleExpandableListAdapter(
                        this, await CreateGroupListAsync(),
                        Android.Resource.Layout.SimpleExpandableListItem1,
                        new string[] { "Group Item" },
                        new int[] { Android.Resource.Id.Text1 },
                        await CreateChildListAsync(),
                        Android.Resource.Layout.SimpleExpandableListItem2,
                        new string[] { "Sub Item" },
                        new int[] { Android.Resource.Id.Text1 });

                // Set this adapter to show the data
                m_lvAvailableTags.SetAdapter(m_adapAvailableTags);
                // Set the onclick for available tags
                m_lvAvailableTags.ChildClick += OnClickAvailableTags;
            }
            // non-custom control: hide the available tags
            // prevent adding tags and changing detail.
            else
            {
                TextView tvOnlyChangeCustomControl = FindViewById(Resource.Id.tvOnlyChangeCustomControl) as TextView;
                m_lvAvailableTags.Visibility = ViewStates.Gone;
                tvOnlyChangeCustomControl.Visibility = ViewStates.Visible;
                // Without this handler, clicking an associated tag no longer removes it, so the
                // tag list of a non-custom control cannot be changed.
                m_lvAssociatedTags.ItemClick -= OnItemClickAssociatedTags;
            }
        }

        /// <summary>
        /// Reads the clicked child's "Sub Item" value, which CreateChildListAsync set to the tag
        /// name, and appends it to the associated list only if it is not already there.
        /// </summary>
        private void OnClickAvailableTags(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            //find which tag was selected
            var item = m_adapAvailableTags.GetChild
                (e.GroupPosition, e.ChildPosition).JavaCast<JavaDictionary>();

            //get the associated tags text
            string strSubItem = item["Sub Item"].ToString();
            bool bDup = false;

            //check for duplicate
            for (int i = 0; i < m_adapAssociatedTags.Count; ++i)
            {
                string strTag = m_adapAssociatedTags.GetItem(i).ToString();
                // The comparison is exact and case-sensitive, so "Oak" and "oak" count as
                // different tags and both can be added.
                if (strSubItem == strTag)
                {
                    bDup = true;
                    break;
                }
            }
            //if not in the list add it
            if (!bDup)
            {
                m_adapAssociatedTags.Add(strSubItem);
                m_adapAssociatedTags.NotifyDataSetChanged();

            }
        }

        /// <summary>
        /// Programmattically create a list to hold onto the tag groups i.e. the first level of the group
        /// hierarchical format
        /// </summary>
        private async Task<JavaList<IDictionary<string, object>>> CreateGroupListAsync()
        {
            // Each group becomes a one-entry map whose "Group Item" key matches the from-key given
            // to the adapter.
            JavaList<IDictionary<string, object>> result = new JavaList<IDictionary<string, object>>();

            //not custom, return empty list.
            if (!m_rcEditing.Custom)
            {
                return result;
            }
            // Categories are fetched in full, and then one group query is awaited per category, in
            // sequence.
            List<ControlTagCategory> lstCtc = await AssessmentController.GetControlTagCategoriesAsync();

            foreach (ControlTagCategory ctc in lstCtc)
            {
                //Get taxgroups for each category
                List<ControlTagGroup> lstCtg = await AssessmentController.GetControlTagGroupsAsync(ctc);
                foreach (ControlTagGroup ctg in lstCtg)
                {
                    JavaDictionary<string, object> dict = new JavaDictionary<string, object>();
                    dict.Add("Group Item", ctg.Group);
                    result.Add(dict);
                }
            }
            return result;
        }

        /// <summary>
        /// Programmattically create a list to hold onto the tag and the taxgroups i.e. the second level of the group
        /// hierarchy format
        /// </summary>
        private async Task<JavaList<IList<IDictionary<string, object>>>> CreateChildListAsync()
        {
            // Builds one inner list per group, in the same category-then-group order as
            // CreateGroupListAsync. For example, with groups A and B, the first inner list holds
            // A's tags and the second holds B's.
            JavaList<IList<IDictionary<string, object>>> result = new JavaList<IList<IDictionary<string, object>>>();

            if (!m_rcEditing.Custom)
                return result;
            List<ControlTagCategory> lstCtc = await AssessmentController.GetControlTagCategoriesAsync();
            foreach (ControlTagCategory ctc in lstCtc)
            {
                //Get taxgroups to populate the tags
                List<ControlTagGroup> lstCtg = await AssessmentController.GetControlTagGroupsAsync(ctc);
                foreach (ControlTagGroup ctg in lstCtg)
                {
                    JavaList<IDictionary<string, object>> secList = new JavaList<IDictionary<string, object>>();

                    //For each group get the tags
                    List<ControlTag> lstTags = await AssessmentController.GetControlTagsAsync(ctg.Group);
                    foreach (ControlTag tag in lstTags)
                    {
                        JavaDictionary<string, object> dict = new JavaDictionary<string, object>();
                        dict.Add("Sub Item", tag.Name);
                        secList.Add(dict);
                    }
                    result.Add(secList);
                }
            }
            return result;
        }
        /// <summary>
        /// Removes the clicked entry by value; ArrayAdapter.Remove drops the first matching string.
        /// </summary>
        private void OnItemClickAssociatedTags(object sender, AdapterView.ItemClickEventArgs e)
        {

            // Remove tag from list
            m_adapAssociatedTags.Remove(m_adapAssociatedTags.GetItem(e.Position));
            m_adapAssociatedTags.NotifyDataSetChanged();
        }


        /// <summary>
        /// Restores after recreation. The stored record and tags are loaded again, the adapter is
        /// rebuilt, and then the loaded tags are replaced with the saved names so that unsaved
        /// edits are kept.
        /// </summary>
        private async void RecoverAsync(Bundle bundle)
        {
            // The false argument is passed through to ViewUtility.InitialiseAsync; the shown code
            // does not indicate what it controls.
            await ViewUtility.InitialiseAsync(this.ApplicationContext, false);

            await SetupControlEditingAsync();
            await CreateAdapterAsync();

            m_tvControlId.Text = m_rcEditing.Code;

            string[] associatedtags = bundle.GetStringArray(ASSOCIATED_TAGS);
            // Clear is needed because SetupControlEditingAsync has just added the stored tags;
            // without it, every tag would appear twice.
            m_adapAssociatedTags.Clear();
            foreach (var tag in associatedtags)
                m_adapAssociatedTags.Add(tag);
        }
        /// <summary>
        /// First-run path. Besides the code and tags, it fills the detail editor from the record's
        /// HTML, which RecoverAsync does not do.
        /// </summary>
        private async void InitialiseAsync()
        {
            await SetupControlEditingAsync();
            await CreateAdapterAsync();

            m_tvControlId.Text = m_rcEditing.Code;
            m_ethControlDetail.TextFormatted = CustomUIElements.HtmlText.FromHtml(m_rcEditing.DetailHtml);
        }
        private async Task SetupControlEditingAsync()
        {
            // Int32.MaxValue is the default used when the extra is missing, so it marks creation
            // of a new control; an actual id of Int32.MaxValue would also be treated as new.
            int iExistingReportControlId = Intent.GetIntExtra(INTENT_EDITEXISTING, Int32.MaxValue);
            if (iExistingReportControlId != Int32.MaxValue)
            {
                m_rcEditing = AssessmentController.GetRecordById<ReportControl>(iExistingReportControlId);

                // While tags load, the list is empty and shows a spinner; afterwards a fresh "no
                // tags" text becomes the empty view again.
                ProgressBar pb = new ProgressBar(this);
                m_lvAssociatedTags.EmptyView = pb;
                List<string> lstTags = await AssessmentController.GetControlTagsForControlAsync(m_rcEditing);
                m_adapAssociatedTags.AddAll(lstTags);

                TextView tvNoTags = new TextView(this);
                tvNoTags.Text = Resources.GetString(Resource.String.NoTags);
                m_lvAssociatedTags.EmptyView = tvNoTags;
            }
            else
            {
                m_rcEditing = ReportControl.CreateNewRecord();
                // A new control starts with the tags returned for the current task type, and the
                // user can then edit that list.
                m_adapAssociatedTags.AddAll(await AssessmentController.GetControlTagsForCurrentTaskTypeAsync());
            }
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.EditorMenu, menu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Home button click
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;

                // Save button click
                case Resource.Id.itemSave:
                    // The task is discarded, so the menu handler returns at once; Finish happens
                    // only after the record and mappings are written.
                    _ = SaveReportControlAsync();
                    return true;

                case Resource.Id.itemCross:
                    //pass to the screen telling this is abort
                    SetResult(Android.App.Result.Canceled);
                    Finish();
                    ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Copies the current assessment id and the editor's HTML into the record and marks it
        /// included. The record is written before the mappings are created from it and from the
        /// adapter's tag names.
        /// </summary>
        private async Task SaveReportControlAsync()
        {
            // Set fields
            m_rcEditing.AssessmentId = UserAccountController.GetCurrentAssessmentId();

            m_rcEditing.DetailHtml = m_ethControlDetail.GetHtml();

            m_rcEditing.Included = true;

            // Update the report control record
            AssessmentController.UpdateOrCreateRecord<ReportControl>(m_rcEditing);

            // Tags are read from the adapter, so the mappings match exactly what the list shows.
            List<string> lstAssociatedTags = new List<string>();
            for (int i = 0; i < m_adapAssociatedTags.Count; ++i)
                lstAssociatedTags.Add(m_adapAssociatedTags.GetItem(i).ToString());

            await AssessmentController.CreateMappingsAsync(m_rcEditing, lstAssociatedTags);

            // Pass information to previous activity
            SetResult(Android.App.Result.Ok);
            Finish();
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            // The animation is set after base.OnBackPressed so that it applies to the transition
            // started by finishing.
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Any recreated instance with this bundle goes through RecoverAsync instead of
            // InitialiseAsync.
            outState.PutBoolean(RECREATE_ALL_CUSTOM_CONTROL, true);

            // The array size comes from the adapter count, so an empty list saves an empty array,
            // and RecoverAsync then leaves the list empty.
            string[] arrTags = new string[m_adapAssociatedTags.Count];
            for (int i = 0; i < m_adapAssociatedTags.Count; ++i)
            {
                arrTags[i] = m_adapAssociatedTags.GetItem(i);
            }
            outState.PutStringArray(ASSOCIATED_TAGS, arrTags);

            base.OnSaveInstanceState(outState);
        }
        #endregion
    }

}
