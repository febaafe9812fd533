/*
 * Checks that a downloaded assessment's local data is complete enough to use, and records the
 * outcome on its TaskDetails row. StartAsync marks the task VALIDATING and then checks, in order,
 * that the assessment row exists, that it has report controls, that each control has a mapping,
 * that each file is on disk, and that action priorities and report fields exist. Controls with no
 * mapping and files missing from disk are deleted rather than failing the check. Any exception
 * thrown is reported through the message delegate and leaves the task NOTDOWNLOADED; otherwise the
 * task becomes DOWNLOADED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseUtility;

namespace CalbeRel
{
    public class TaskValidator
    {
        /// <summary>
        /// The task row whose AssessmentId drives every query and whose DownloadState is written at
        /// each stage.
        /// </summary>
        private TaskDetails m_taskDetails;
        private Constants.OnMessageReturn m_delMessageReturn;

        public TaskValidator(TaskDetails taskDetails, Constants.OnMessageReturn delMessageReturn)
        {
            m_taskDetails = taskDetails;
            m_delMessageReturn = delMessageReturn;
        }

        public async Task<bool> StartAsync(System.Threading.CancellationTokenSource source)
        {
            // Cancellation is checked only here, before any state change; a cancelled token throws
            // out of the method with the task row untouched, and a later cancel does not stop
            // validation.
            source.Token.ThrowIfCancellationRequested();

            m_taskDetails.DownloadState = TaskDetails.DownloadStatus.VALIDATING;
            // VALIDATING is saved first, so a run that stops partway leaves that state in the
            // database.
            DatabaseInterface.UpdateRecord(m_taskDetails);

            try
            {
                Assessment ass = await DatabaseInterface.Database.Table<Assessment>().Where(a => a.Id == m_taskDetails.AssessmentId).FirstOrDefaultAsync();
                if (ass == null)
                    throw new Exception("Assessment invalid " + m_taskDetails.AssessmentId);

                List<ReportControl> lstControls = await DatabaseInterface.Database.Table<ReportControl>().Where(control => m_taskDetails.AssessmentId == control.AssessmentId).ToListAsync();
                // An assessment with no controls fails outright, since there is nothing here to
                // repair.
                if (lstControls.Count == 0)
                    throw new Exception("Assessment invalid (" + m_taskDetails.PropertyName + "): No report controls");

                List<ReportControl> lstControlsToDelete = new List<ReportControl>();
                bool bFoundInvalidControl = false;
                foreach (ReportControl rc in lstControls)
                {
                    // Each control needs at least one ControlMapping row; controls with none are
                    // queued and deleted together after the loop.
                    if (await DatabaseInterface.Database.Table<ControlMapping>().Where(map => rc.Id == map.ReportControlId).FirstOrDefaultAsync() == null)
                    {
                        m_delMessageReturn("Invalid control mapping found.  Deleted control: " + rc.Code + " from assessment " + m_taskDetails.AssessmentId + " (" + m_taskDetails.PropertyName + ")");
                        lstControlsToDelete.Add(rc);
                        bFoundInvalidControl = true;
                    }
                }
                if (bFoundInvalidControl)
                    System.Threading.Thread.Sleep(2000);
                // All queued controls are deleted in one transaction, so either all of them go or
                // none do; an empty list deletes nothing.
                await DatabaseInterface.Database.RunInTransactionAsync((SQLite.SQLiteConnection conn) =>
                {
                    foreach (ReportControl rc in lstControlsToDelete)
                    {
                        conn.Delete(rc);
                    }
                });

                foreach (AssessmentFile assFile in await DatabaseInterface.Database.Table<AssessmentFile>().Where(assfile => m_taskDetails.AssessmentId == assfile.AssessmentId).ToListAsync())
                {
                    if (assFile.VerifyDownloaded() == false)
                    {
                        // A file missing on disk is removed from the table instead of failing
                        // validation; only a delete count below 1 is fatal.
                        if (DeleteFileFromDatabase(assFile) < 1)
                            throw new Exception("Assessment invalid (" + m_taskDetails.PropertyName + "): Invalid assessment file " + assFile.FilePath);
                    }
                }

                // Both checks below need at least one row for this assessment, otherwise
                // validation fails.
                if ((await DatabaseInterface.Database.Table<ReportActionPriority>().Where(rap => m_taskDetails.AssessmentId == rap.AssessmentId).ToListAsync()).Count == 0)
                    throw new Exception("Assessment invalid (" + m_taskDetails.PropertyName + "): No report action priorities");

                if ((await DatabaseInterface.Database.Table<ReportField>().Where(rf => m_taskDetails.AssessmentId == rf.AssessmentId).ToListAsync()).Count == 0)
                    throw new Exception("Assessment invalid (" + m_taskDetails.PropertyName + "): No report fields");
            }
            catch (Exception e)
            {
                // Every failure above, including database errors, ends here: the message is
                // reported and the state is reset to NOTDOWNLOADED.
                m_delMessageReturn(e.Message);
                m_taskDetails.DownloadState = TaskDetails.DownloadStatus.NOTDOWNLOADED;
                DatabaseInterface.UpdateRecord(m_taskDetails);
                return false;
            }

            // Reached only when every check passes; controls and files removed during the run stay
            // removed.
            m_taskDetails.DownloadState = TaskDetails.DownloadStatus.DOWNLOADED;
            DatabaseInterface.UpdateRecord(m_taskDetails);
            return true;
        }


        private int DeleteFileFromDatabase(AssessmentFile assFile)
        {
            return DatabaseInterface.DeleteRecord(assFile);
        }
    }
}
