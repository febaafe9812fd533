/*
 * OnCreate adds the two special rows at once, then starts loading the groups without waiting.
 * Groups are appended category by category as they are read, and the list is redrawn once all are
 * in. Touching a special row ends the activity with that row's text as the result. A group opens
 * the tag list, and a tag chosen there is returned to this activity's caller in the same result
 * intent.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalbeRel;
using static DorveMexController.Controllers;

namespace DorveMexView
{
    /// <summary>
    /// First step of browsing the controls: "All Controls", "Not Yet Verified" and every tag group,
    /// category by category. The two special entries are returned at once as the ControlTag; a
    /// group opens ActivityBrowseControlTags, whose chosen tag is passed back to the caller.
    /// </summary>
    [Activity(Label = "ActivityBrowseControlGroups", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityBrowseControlGroups : Activity
    {
        /// <summary>
        /// OnActivityResult checks this request code to know that a reply came from the tag list.
        /// </summary>
        private const int REQUEST_BROWSE_TAGS = 1;
        // The two special entries head the list
        private const int POSITION_ALL_CONTROLS = 0;
        private const int POSITION_NOT_YET_VERIFIED = 1;

        /// <summary>
        /// The adapter holds the two special rows at positions 0 and 1, followed by the groups in
        /// the order they load.
        /// </summary>
        private AdapterBrowseControl m_adapGroups;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewUtility.InitialiseActivity(this);
            SetContentView(Resource.Layout.activity_browse_controls);

            ActionBar.SetDisplayHomeAsUpEnabled(true);
            TextView tvTitle = FindViewById(Resource.Id.tvBrowseTitle) as TextView;
            tvTitle.SetText(Resource.String.tab_controls);

            m_adapGroups = new AdapterBrowseControl(this);
            // These two rows must be added before any group so that their positions match
            // POSITION_ALL_CONTROLS and POSITION_NOT_YET_VERIFIED.
            m_adapGroups.Add(new AdapterBrowseControl.BrowseItem(Resource.Drawable.alllist, GetString(Resource.String.view_controls_allcontrols)));
            m_adapGroups.Add(new AdapterBrowseControl.BrowseItem(Resource.Drawable.icon_allunverified, GetString(Resource.String.view_controls_notyetverified)));

            ListView lvGroups = FindViewById(Resource.Id.lvBrowse) as ListView;
            lvGroups.Adapter = m_adapGroups;
            lvGroups.ItemClick += OnItemClickGroup;

            // This call is not awaited, so the special rows can be chosen before the groups have
            // loaded.
            AddGroupsAsync();
        }

        private async void AddGroupsAsync()
        {
            List<ControlTagCategory> lstCategories = await AssessmentController.GetControlTagCategoriesAsync();
            foreach (ControlTagCategory category in lstCategories)
            {
                List<ControlTagGroup> lstGroups = await AssessmentController.GetControlTagGroupsAsync(category);
                foreach (ControlTagGroup group in lstGroups)
                {
                    m_adapGroups.Add(new AdapterBrowseControl.BrowseItem(Resource.Drawable.list, group.Group));
                }
            }
            // Groups are added to the adapter as each one is read, but the list is redrawn only
            // after every category has been read.
            m_adapGroups.NotifyDataSetChanged();
        }

        private void OnItemClickGroup(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The touched row's text is both a special entry's result and the group name sent to
            // the tag list.
            string sText = m_adapGroups.GetItem(e.Position).Text;

            if (e.Position == POSITION_ALL_CONTROLS || e.Position == POSITION_NOT_YET_VERIFIED)
            {
                // MainFragControls recognises these entries by their text
                Intent result = new Intent();
                result.PutExtra(ActivityBrowseControlTags.RESULT_CONTROLTAG, sText);
                SetResult(Result.Ok, result);
                Finish();
                ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
                return;
            }

            Intent intent = new Intent(this, typeof(ActivityBrowseControlTags));
            // The group is passed by its displayed name.
            intent.PutExtra(ActivityBrowseControlTags.INTENT_GROUPNAME, sText);
            StartActivityForResult(intent, REQUEST_BROWSE_TAGS);
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, this);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A chosen tag is passed on to the caller; going back from the tags stays here
            if (requestCode == REQUEST_BROWSE_TAGS && resultCode == Result.Ok)
            {
                // The tag list's intent is passed on unchanged, so the caller gets whatever extras
                // that activity set.
                SetResult(Result.Ok, data);
                Finish();
                ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The action bar's up arrow goes through OnBackPressed, so both routes play the same
            // downward transition.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // base.OnBackPressed finishes the activity, and the closing animation is then set.
            base.OnBackPressed();

            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
        }
    }
}
