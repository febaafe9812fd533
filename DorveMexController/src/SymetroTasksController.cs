/*
 * Manages the tasks stored on the device: it lists and selects tasks, downloads or deletes their
 * data, and uploads them. TaskDetails.DownloadState decides whether a download or an upload may
 * start. A download first deletes the task's database data and its file directory, then starts
 * TaskDetails.DownloadAsync. Results and errors go back to the caller through
 * Constants.OnDataReturn callbacks instead of exceptions, and the storage progress bars are
 * refreshed after each delete or download.
 */
using DatabaseUtility;
using CalbeRel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static DorveMexController.Controllers;
using CustomUIElements;

namespace DorveMexController
{
    public class SymetroTasksController
    {
        public const string ONLYDELETEONE = ("OnlyDeleteOne");
        public async System.Threading.Tasks.Task<List<T>> GetAllRecordsFromTableAsync<T>() where T : new()
        {
            return await DatabaseInterface.GetAllRecordsAsync<T>();
        }

        #region Download Methods

        public async Task<List<TaskDetails>> GetTasksOnDateAsync(DateTime date)
        {
            return await DatabaseInterface.GetTasksOnDateAsync(date);
        }

        /// <summary>
        /// The return value tells the caller whether a download was started. In the UPLOADING state
        /// nothing happens. In DOWNLOADING the click cancels the running download and returns
        /// false. NOTDOWNLOADED and DOWNLOADED start a fire-and-forget download, so true comes back
        /// before the download ends. Any other state, such as UPLOADFAILED, returns false.
        /// </summary>
        public bool DownloadTask(TaskDetails task, Constants.OnDataReturn delDataReturn, bool bVerboseDownload, string selections, bool shouldGetNegObservations)
        {
            switch(task.DownloadState)
            {
                case (TaskDetails.DownloadStatus.UPLOADING):
                    {
                        // Download is not permitted
                        return false;
                    }
                case (TaskDetails.DownloadStatus.DOWNLOADING):
                    {
                        task.CancelDownload();
                        return false;
                    }
                case (TaskDetails.DownloadStatus.NOTDOWNLOADED):
                case (TaskDetails.DownloadStatus.DOWNLOADED):
                    {
                        DownloadTaskAsync(task, delDataReturn, bVerboseDownload, selections, shouldGetNegObservations);
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Existing observations for the task are deleted first, and the observation download
        /// starts only after that delete has finished. There is no try/catch here, so failures are
        /// not turned into a delDataReturn message.
        /// </summary>
        public async void DownloadObservationsAsync(TaskDetails task, Constants.OnDataReturn delDataReturn, string selections)
        {
            
            
                await DatabaseInterface.DeleteAssessmentObservations(task);
                await task.DownloadObservationsAsync(delDataReturn, selections);


        }

        /// <summary>
        /// async void, so exceptions here cannot be caught by the caller of DownloadTask; they are
        /// reported through delDataReturn as a failed download.
        /// </summary>
        async void DownloadTaskAsync(TaskDetails task, Constants.OnDataReturn delDataReturn, bool bVerboseDownload, string selections, bool shouldGetNegObservations)
        {
            // DeleteTaskDataAsync is passed null as its message callback, so its delete messages
            // are not reported during a download. The true flag selects the download icon for the
            // delete step.
            try
            {
                // Delete existing data
                await DeleteTaskDataAsync(task, null, true);
            
            

                await task.DownloadAsync(delDataReturn, bVerboseDownload, selections, shouldGetNegObservations);
            }
            catch (Exception e)
            {
                delDataReturn((int)SymetroServerInterface.eOperation.DOWNLOAD_FAILED, e.Message);
            }

            // This runs after both a successful and a failed download, so the storage bars reflect
            // whatever is left on disk.
            StorageIndicator.UpdateAllProgressBars();

        }

        /// <summary>
        /// A running download is cancelled before its data is deleted. Database rows go first, then
        /// the task's file root directory, which is removed recursively.
        /// </summary>
        public async Task DeleteTaskDataAsync(TaskDetails task, Constants.OnDataReturn delMessages, bool bUseDownloadIcon = false)
        {
            if (task.DownloadState == TaskDetails.DownloadStatus.DOWNLOADING)
                task.CancelDownload();

            await DatabaseInterface.DeleteTaskDataAsync(task, bUseDownloadIcon);

            try
            {
                DirectoryInfo di = new DirectoryInfo(DatabaseInterface.GetFileRoot(task.AssessmentId));
                di.Delete(true);
            }
            catch (IOException e) // when directory has already been deleted
            {
                // An IOException reports code 3 and returns early, after refreshing the storage bars.
                delMessages?.Invoke(3, e.Message);
                // DirectoryInfo.Delete throws DirectoryNotFoundException, which derives from
                // IOException, when the directory is missing. This catch therefore covers a
                // directory that was already deleted.
                StorageIndicator.UpdateAllProgressBars();
                return;
            }

            // If we made it to this point, directory deletion was successful.
            delMessages?.Invoke(Constants.SUCCESS, null);


            StorageIndicator.UpdateAllProgressBars();

        }

        #endregion

        #region Upload Methods

        /// <summary>
        /// Upload is allowed only for DOWNLOADED or UPLOADFAILED tasks, so a failed upload can be
        /// retried. Upload is called without awaiting, so true means the upload was started, not
        /// that it finished.
        /// </summary>
        public bool UploadTask(TaskDetails task, Constants.OnDataReturn delDataReturn, bool bVerboseMessages, bool bUploadComments, bool bUploadFiles, Android.Content.Context context)
        {
            switch(task.DownloadState)
            {
                case (TaskDetails.DownloadStatus.UPLOADING):
                case (TaskDetails.DownloadStatus.NOTDOWNLOADED):
                case (TaskDetails.DownloadStatus.DOWNLOADING):
                    {
                        // Button Click is not allowed
                        return false;
                    }
                case (TaskDetails.DownloadStatus.DOWNLOADED):
                case (TaskDetails.DownloadStatus.UPLOADFAILED):
                    {
                        task.Upload(delDataReturn, bVerboseMessages, bUploadComments, bUploadFiles, context);
                        return true;
                    }
            }
            return false;
        }

        #endregion

        #region Getters

        public TaskDetails GetTaskById(int iTaskId)
        {
            return DatabaseInterface.GetTaskById(iTaskId);
        }

        public TaskDetails GetTaskByAssessmentId(int iAssessmendId)
        {
            return DatabaseInterface.GetTaskByAssessmentId(iAssessmendId);
        }

        public async Task<List<TaskDetails>> GetAllDownloadTasksAsync()
        {
            // Everything except NOTDOWNLOADED, so Uploading and Downloading tasks are included
            // too.
            return await DatabaseInterface.Database.Table<TaskDetails>().Where(td => (td.DownloadState != TaskDetails.DownloadStatus.NOTDOWNLOADED)).ToListAsync();
        }

        /// <summary>
        /// The chosen task's assessment id and task id are written onto the stored user record and
        /// saved through UpdateUser.
        /// </summary>
        public void SelectTask(TaskDetails task)
        {
            User user = DatabaseInterface.GetUser();

            user.ActiveAssessmentID = task.AssessmentId;
            user.ActiveTaskDetailsID = task.Id;

            Controllers.UserAccountController.UpdateUser(user);
        }

        #endregion

        /// <summary>
        /// A new token source is created for each call and is never cancelled here, so the
        /// validation cannot be stopped from this class.
        /// </summary>
        public async Task ValidateAllTasksAsync(Constants.OnMessageReturn delMessages)
        {
            await DatabaseInterface.SetTaskDetailsDownloadedStateAsync(new System.Threading.CancellationTokenSource(), delMessages);
        }


    }
}
