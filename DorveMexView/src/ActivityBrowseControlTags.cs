using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using static DorveMexController.Controllers;

namespace DorveMexView
{
    /// <summary>
    /// Second step of browsing the controls: the tags of one group that have controls, each with a
    /// tick while some of its controls are included and a cross when none is. A tap returns the
    /// tag, its group and the group's tag list; a long press includes or excludes every control of
    /// the tag.
    /// </summary>
    [Activity(Label = "ActivityBrowseControlTags", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityBrowseControlTags : Activity
    {
        // Extras read
        public const string INTENT_GROUPNAME = "GroupName";
        public const string INTENT_TAGLISTSENT = "TagListSent";
        // Extras of the result
        public const string RESULT_CONTROLTAG = "ControlTag";
        public const string RESULT_CONTROLGROUP = "ControlGroup";
        public const string RESULT_TAGLIST = "TagList";

        private string m_sGroupName;
        private string[] m_asTags;
        private AdapterBrowseControl m_adapTags;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewUtility.InitialiseActivity(this);
            SetContentView(Resource.Layout.activity_browse_controls);

            ActionBar.SetDisplayHomeAsUpEnabled(true);
            m_sGroupName = Intent.GetStringExtra(INTENT_GROUPNAME);
            TextView tvTitle = FindViewById(Resource.Id.tvBrowseTitle) as TextView;
            tvTitle.Text = m_sGroupName;

            m_adapTags = new AdapterBrowseControl(this);
            m_adapTags.ShowStatus = true;

            ListView lvTags = FindViewById(Resource.Id.lvBrowse) as ListView;
            lvTags.Adapter = m_adapTags;
            lvTags.ItemClick += OnItemClickTag;
            lvTags.ItemLongClick += OnItemLongClickTag;

            AddTagsAsync();
        }

        private async void AddTagsAsync()
        {
            // The list returned by the last browse of this group is shown again as it was. Without
            // one, the group's tags that have controls are looked up.
            m_asTags = Intent.GetStringArrayExtra(INTENT_TAGLISTSENT);
            if (m_asTags == null)
            {
                List<string> lstTagNames = await AssessmentController.GetControlTagNamesWithEntriesAsync(m_sGroupName);
                // Null means the group was not found
                m_asTags = lstTagNames == null ? new string[0] : lstTagNames.ToArray();
            }

            foreach (string sTag in m_asTags)
            {
                m_adapTags.Add(new AdapterBrowseControl.BrowseItem(Resource.Drawable.list, sTag));
            }
            m_adapTags.NotifyDataSetChanged();

            await AssessmentController.GetControlTagStatusAsync(new List<string>(m_asTags), m_adapTags.UpdateBrowseItemStatus);
        }

        private void OnItemClickTag(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent result = new Intent();
            result.PutExtra(RESULT_CONTROLTAG, m_adapTags.GetItem(e.Position).Text);
            result.PutExtra(RESULT_CONTROLGROUP, m_sGroupName);
            result.PutExtra(RESULT_TAGLIST, m_asTags);
            SetResult(Result.Ok, result);
            Finish();
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
        }

        private async void OnItemLongClickTag(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            AdapterBrowseControl.BrowseItem item = m_adapTags.GetItem(e.Position);

            // A tag with every control excluded has them all included, any other has them all
            // excluded
            bool bInclude = item.Status == AdapterBrowseControl.TagStatus.SCROLLCROSS;
            await AssessmentController.ToggleControlTagInclude(item.Text, bInclude);
            m_adapTags.UpdateBrowseItemStatus(item, !bInclude);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
        }
    }
}
