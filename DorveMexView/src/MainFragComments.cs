using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using CustomUIElements;
using static DorveMexController.Controllers;
using CalbeRel;
using AndroidX.Fragment.App;

namespace DorveMexView
{

    /// <summary>
    /// Fragment for MainPage comments.
    /// </summary>
    public class MainFragComments : AndroidX.Fragment.App.Fragment
    {
        #region Fields And Properties

        /// <summary>
        /// List View For Comments.
        /// </summary>
        ListView m_lvComments;

        /// <summary>
        /// List adapter for comments.
        /// </summary>
        AdapComments m_adapterComments;

        /// <summary>
        /// thr positon of the last item the user clicked from the list. 
        /// </summary>
        int m_iLastItemClicked;

        /// <summary>
        /// Comment add dialog Box.
        /// </summary>
        private DialogOneLineText m_dlgAddComment;

        #endregion    // Fields And Properties


        #region Initialisation Functions


        /// <summary>
        /// Builds the list, wires the add and help buttons, and starts loading comments without
        /// waiting, so the view is returned before the data arrives.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.fragmentcomments, container, false);

            m_lvComments = rootView.FindViewById(Resource.Id.lvComments) as ListView;
            m_adapterComments = new AdapComments(Activity);
            m_lvComments.Adapter = m_adapterComments;
            m_lvComments.ItemClick += OnItemClickComments;
            
            ImageView ivAdd = rootView.FindViewById(Resource.Id.imageViewCommentAdd) as ImageView;
            ivAdd.Click += OnAddClicked;

            ImageView ivHelp = rootView.FindViewById(Resource.Id.imageViewHelp) as ImageView;
            ivHelp.Click += (sender, e) =>
            {
                HelpManager.ShowDialog(Activity, HelpManager.HelpDialog.COMMENTS);
            };

            // Fire-and-forget: the list fills in later on the UI thread, and any exception from
            // the load is not observed here.
            var  _ = UpdateListAsync();
            

            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Reopens the add dialog when DialogOneLineText reports it was open before, since
            // OnPause dismisses it whenever the fragment leaves the foreground.
            if (DialogOneLineText.NeedsReopen())
            {
                ShowDialog();
            }
        }


        #endregion  // Initialisation

        #region Events

        /// <summary>
        /// Event handler for when user clicks an item in the list.
        /// </summary>
        /// <param name="sender">Not Used</param>
        /// <param name="e">The click event</param>
        private void OnItemClickComments(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Kept so the action menu and the edit dialog, which answer later, act on the same
            // row; a refresh in between can shift which comment sits at this position.
            m_iLastItemClicked = e.Position;
            Comment clicked = m_adapterComments.GetItem(m_iLastItemClicked);
            QuickAction qa = new QuickAction(Activity, false, false);
            // The comment is stored as HTML, so it is converted to plain text before it becomes
            // the menu title.
            string sTitle = HtmlText.FromHtml(clicked.CommentHtml).ToString();
            qa.Title = sTitle;
            qa.AddActionItem(new ActionItem(1, Resources.GetString(Resource.String.edit), AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.ic_action_editwhite)));
            qa.AddActionItem(new ActionItem(2, Resources.GetString(Resource.String.delete),AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.delete)));
            qa.Click += OnClickCommentAction;

            // Calculation because Show takes the LayoutParameters Y coordinate as absoute,
            // rather than relative to the list.
            qa.Show(m_lvComments.GetChildAt(m_iLastItemClicked - m_lvComments.FirstVisiblePosition));
        }

        /// <summary>
        /// Event handler when user interacts with the Comment Action Menu.
        /// </summary>
        /// <param name="sender">Not Used</param>
        /// <param name="e">The action the user took.</param>
        private async void OnClickCommentAction(object sender, QuickAction.ItemClickEventArgs e)
        {
            // Reads by the stored position rather than by a captured comment, so this relies on
            // the list being unchanged since the item was clicked.
            Comment currentComment = m_adapterComments.GetItem(m_iLastItemClicked);
            switch (e.Action.ActionId)
            {
                // Action ids 1 and 2 must match the ids given to the edit and delete items when
                // the menu was built.
                case 1:
                    DialogOneLineText dlg = new DialogOneLineText(Resources.GetString(Resource.String.comment_Edit_Message), currentComment.CommentHtml);
                    dlg.ClickOK += OnClickEditOK;
                    dlg.Show(ParentFragmentManager, "");

                    break;
                
                case 2:
                    // The delete reports how many records changed; the list only reloads when that
                    // is non-zero.
                    int iChanged = await AssessmentController.DeleteRecordAsync(currentComment);
                    await UpdateListAsync(iChanged);
                    break;
                
                
            }
        }

        /// <summary>
        /// Event handler when user interacts with the Edit Comment Dialog
        /// </summary>
        /// <param name="sTextHtml">The modified Html text.</param>
        private async void OnClickEditOK(string sTextHtml)
        {
            // Uses the position saved at click time; the comment object is edited in place and
            // then saved.
            Comment comment = m_adapterComments.GetItem(m_iLastItemClicked);
            comment.CommentHtml = sTextHtml;
            // Not awaited, so the reload below may read before the save has finished.
            AssessmentController.UpdateRecord(comment);
            await UpdateListAsync();
        }


        /// <summary>
        /// Event handler for when the comment add dialogue OK button is pressed.
        /// </summary>
        /// <param name="sTextHtml">The users entered text.</param>
        private async void OnClickAddOK(string sTextHtml)
        {
            // The number of created records decides whether the list reloads.
            int iCreated = await AssessmentController.CreateComment(sTextHtml);
            await UpdateListAsync(iCreated);
        }

        /// <summary>
        /// Event handler for when the user clicks the add Comment button.
        /// </summary>
        /// <param name="sender">Not Used.</param>
        /// <param name="e">Not Used.</param>
        private void OnAddClicked(object sender, EventArgs e)
        {
            ShowDialog();
        }

        #endregion  // Events
        
        
        /// <summary>
        /// Keeps the add dialog in a field so OnPause can dismiss it; the edit dialog is not kept
        /// and is not dismissed.
        /// </summary>
        private void ShowDialog()
        {
            m_dlgAddComment = new DialogOneLineText(Resources.GetString(Resource.String.comment_Add_Message));
            m_dlgAddComment.ClickOK += OnClickAddOK;
            m_dlgAddComment.Show(ParentFragmentManager, "");

        }

        #region Animation

        /// <summary>
        /// Updates the comments list if any record was changed.
        /// </summary>
        /// <param name="iChanged">The number of changed records.</param>

        private async Task UpdateListAsync(int iChanged)
        {
            // Zero changed records means nothing to show, so the database read is skipped.
            if (iChanged != 0)
                await UpdateListAsync();

        }

        #endregion
        /// <summary>
        /// Updates the comments list.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateListAsync()
        {
            // The adapter is cleared and refilled as a whole on the UI thread, because the await
            // may resume off it.
            var lstComment = await AssessmentController.GetAllCommentsAsync();

            // Activity is null once the fragment is detached; a load finishing after that shows
            // nothing.
            Activity?.RunOnUiThread(() =>
            {
                m_adapterComments.Clear();
                foreach (Comment c in lstComment)
                    m_adapterComments.Add(c);

                m_adapterComments.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Called by the Android system when the fragment goes out of the foreground.
        /// </summary>
        public override void OnPause()
        {
            // Dismissed here so the dialog does not outlive the fragment; OnStart shows it again
            // if needed.
            if (m_dlgAddComment != null)
                m_dlgAddComment.Dismiss();
            base.OnPause();
        }
    }
}
