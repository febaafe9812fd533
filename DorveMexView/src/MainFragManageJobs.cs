using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalbeRel;
using DatabaseUtility;
using static DorveMexController.Controllers;

namespace DorveMexView
{
    /// <summary>
    /// The jobs page: the user's assessment tasks, each downloaded, uploaded, cleared from the phone
    /// or opened on site from a tap. The list follows every change of the tasks table, so a
    /// running download shows its progress.
    /// </summary>
    public class MainFragManageJobs : AndroidX.Fragment.App.Fragment, ITableObserver
    {
        private AdapterTaskDetails m_adapter;
        /// <summary>
        /// The task whose related assessments are being picked for its download.
        /// </summary>
        private TaskDetails m_taskToDownload;
        private readonly System.Collections.Generic.Dictionary<int, TaskDetails> m_dictTasks = new System.Collections.Generic.Dictionary<int, TaskDetails>();
        /// <summary>
        /// Fills begun so far: only the last one begun applies what it read.
        /// </summary>
        private int m_iFills;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.frag_manage_jobs, container, false);

            m_adapter = new AdapterTaskDetails(Activity) { ShowFullDetails = true };
            ListView lvTasks = rootView.FindViewById<ListView>(Resource.Id.lvTasks);
            lvTasks.Adapter = m_adapter;
            lvTasks.EmptyView = rootView.FindViewById(Resource.Id.tvNoTasks);
            lvTasks.ItemClick += (s, e) => ShowTaskActions(m_adapter.GetItem(e.Position));

            rootView.FindViewById<Button>(Resource.Id.btnValidateAll).Click += async (s, e) =>
            {
                await SymetroTasksController.ValidateAllTasksAsync(sMessage => Activity?.RunOnUiThread(() => Toast.MakeText(Activity, sMessage, ToastLength.Short).Show()));
            };

            FillTasksAsync();
            // Balanced by the unregister in OnDestroyView
            ObservableTable<TaskDetails>.RegisterObserver(this);
            return rootView;
        }

        public override void OnDestroyView()
        {
            ObservableTable<TaskDetails>.UnregisterObserver(this);
            base.OnDestroyView();
        }

        public void TableUpdated()
        {
            // Tasks change on the threads that download them
            Activity?.RunOnUiThread(FillTasksAsync);
        }

        /// <summary>
        /// A task already listed keeps its object, which holds its running download or upload, and
        /// takes the state stored for it. A fill overtaken by a later one drops its older reading.
        /// </summary>
        private async void FillTasksAsync()
        {
            int iFill = ++m_iFills;
            var lstTasks = (await SymetroTasksController.GetAllRecordsFromTableAsync<TaskDetails>()).Where(td => td.IsAssessmentTask).ToList();
            if (iFill != m_iFills)
            {
                return;
            }
            for (int i = 0; i < lstTasks.Count; i++)
            {
                if (m_dictTasks.TryGetValue(lstTasks[i].Id, out TaskDetails listed))
                {
                    listed.DownloadState = lstTasks[i].DownloadState;
                    listed.ProgressPC = lstTasks[i].ProgressPC;
                    lstTasks[i] = listed;
                }
                m_dictTasks[lstTasks[i].Id] = lstTasks[i];
            }
            lstTasks.Sort();
            m_adapter.Clear();
            m_adapter.AddAll(lstTasks);
            m_adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Offers what the task's state allows: a download, or its cancel while it runs; and for a
        /// task on the phone, opening it on site, uploading it, downloading it again or clearing it.
        /// </summary>
        private void ShowTaskActions(TaskDetails task)
        {
            int[] aiActions;
            switch (task.DownloadState)
            {
                case TaskDetails.DownloadStatus.NOTDOWNLOADED:
                    aiActions = new[] { Resource.String.job_download };
                    break;
                case TaskDetails.DownloadStatus.DOWNLOADING:
                    aiActions = new[] { Resource.String.job_canceldownload };
                    break;
                case TaskDetails.DownloadStatus.DOWNLOADED:
                case TaskDetails.DownloadStatus.UPLOADFAILED:
                    aiActions = new[] { Resource.String.job_open, Resource.String.job_upload, Resource.String.job_downloadagain, Resource.String.job_delete };
                    break;
                default:
                    Toast.MakeText(Activity, Resource.String.job_busy, ToastLength.Short).Show();
                    return;
            }

            new AlertDialog.Builder(Activity)
                .SetTitle(task.PropertyName)
                .SetItems(aiActions.Select(GetString).ToArray(), (s, e) => DoTaskAction(task, aiActions[e.Which]))
                .Show();
        }

        private void DoTaskAction(TaskDetails task, int iAction)
        {
            switch (iAction)
            {
                case Resource.String.job_download:
                case Resource.String.job_downloadagain:
                    PickRelatedAssessments(task);
                    break;
                case Resource.String.job_canceldownload:
                    // A second download of a running one cancels it
                    SymetroTasksController.DownloadTask(task, null, false, null, false);
                    break;
                case Resource.String.job_open:
                    SymetroTasksController.SelectTask(task);
                    Intent intent = new Intent(Activity, typeof(TabActivityOnSite));
                    intent.PutExtra("assessment_id", task.AssessmentId);
                    StartActivity(intent);
                    ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
                    break;
                case Resource.String.job_upload:
                    ViewUtility.GetUserPreference(ViewUtility.PREF_VERBOSEUPLOADMESSAGES, Activity, out bool bVerbose);
                    ViewUtility.GetUserPreference(ViewUtility.PREF_UPLOADCOMMENTS, Activity, out bool bUploadComments);
                    SymetroTasksController.UploadTask(task, TaskReturn(Resource.String.job_uploaded, bVerbose), bVerbose, bUploadComments, true, Activity);
                    break;
                case Resource.String.job_delete:
                    new AlertDialog.Builder(Activity)
                        .SetTitle(task.PropertyName)
                        .SetMessage(Resource.String.job_deleteconfirm)
                        .SetPositiveButton(Resource.String.yes, async (s, e) => await SymetroTasksController.DeleteTaskDataAsync(task, TaskReturn(Resource.String.job_deleted, false)))
                        .SetNegativeButton(Resource.String.no, (s, e) => { })
                        .Show();
                    break;
            }
        }

        /// <summary>
        /// A download starts once the assessments whose history comes with it are picked.
        /// </summary>
        private void PickRelatedAssessments(TaskDetails task)
        {
            m_taskToDownload = task;
            Intent intent = new Intent(Activity, typeof(ActivityRelatedAssessments));
            intent.PutExtra(IntentParameters.Type, task.DownloadState == TaskDetails.DownloadStatus.NOTDOWNLOADED ? ActivityRelatedAssessments.TYPE_NEW : ActivityRelatedAssessments.TYPE_DOWNLOADED);
            intent.PutExtra(IntentParameters.ParentId, task.Id);
            intent.PutExtra(IntentParameters.CurrentRelatedList, task.LinkAssessment?.ObservationRelatedList);
            // Only a task already on the phone has an assessment in progress to keep
            intent.PutExtra(IntentParameters.IsOutstanding, task.DownloadState != TaskDetails.DownloadStatus.NOTDOWNLOADED);
            intent.PutExtra(IntentParameters.IsObservationDownload, false);
            StartActivityForResult(intent, ActivityTask.REQUEST_SELECT_RELATED_ASSESSMENT);
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, Activity);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == ActivityTask.REQUEST_SELECT_RELATED_ASSESSMENT && resultCode == (int)Result.Ok)
            {
                ViewUtility.GetUserPreference(ViewUtility.PREF_VERBOSEDOWNLOADMESSAGES, Activity, out bool bVerbose);
                SymetroTasksController.DownloadTask(m_taskToDownload, TaskReturn(Resource.String.job_downloaded, bVerbose), bVerbose,
                    data.GetStringExtra(IntentParameters.AssessmentSelections), data.GetBooleanExtra("download_negative_observations", true));
            }
        }

        /// <summary>
        /// Reports the end of a download, upload or clear-up in a toast; its step messages only
        /// when they are asked for.
        /// </summary>
        private Constants.OnDataReturn TaskReturn(int iDoneText, bool bVerbose)
        {
            return (iCode, oData) => Activity?.RunOnUiThread(() =>
            {
                if (iCode == Constants.SUCCESS)
                    Toast.MakeText(Activity, iDoneText, ToastLength.Short).Show();
                else if (iCode == Constants.CANCELLED)
                    Toast.MakeText(Activity, Resource.String.job_cancelled, ToastLength.Short).Show();
                else if (oData is string sMessage && (bVerbose || iCode != Constants.MSG))
                    Toast.MakeText(Activity, sMessage, ToastLength.Short).Show();
            });
        }
    }
}
