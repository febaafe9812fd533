/*
 * Downloads one assessment from the server into the local database, one table after another, and
 * keeps the task's download state and progress up to date. DownloadAsync runs a fixed series of
 * XmlToDatabaseDownloader requests. Every request shares one CancellationTokenSource, and every
 * request's result goes through CheckTaskComplete or CheckReturnArgsSucceededAsync. A failed check
 * has already called FailDownloadAsync, which rolls back and reports DOWNLOAD_FAILED, so the
 * caller only returns. Progress counts the completed steps against NUM_DOWNLOAD_STEPS. All status
 * text goes through MessageReturn, which in observation-only mode turns most messages into
 * exceptions. DownloadObservationsAsync is a shorter path that fetches only historic negative
 * observations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseUtility;
using System.Xml;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Security.Cryptography;
using System.Text;
using static DatabaseUtility.XmlHttpCommunicator;

namespace CalbeRel
{
    /// <summary>
    /// Each instance is bound to one TaskDetails and one result delegate. The delegate receives
    /// VERBOSE messages and exactly one final code for each finished run: DOWNLOAD_COMPLETE,
    /// DOWNLOAD_CANCELLED or DOWNLOAD_FAILED.
    /// </summary>
    public class TaskDownloader
    {
        /// <summary>
        /// The selection string drives the historic negative observation step. "0" skips it, "-1"
        /// reuses the list stored on the assessment, and any other value is sent as the list
        /// itself. The progress counter starts at zero only here, so a reused instance keeps
        /// counting from where it stopped.
        /// </summary>
        public TaskDownloader(TaskDetails task, Constants.OnDataReturn delDataReturn, bool bVerboseDownload
            , string selections, bool shouldGetNegObservations, bool isObservationDownloadOnly = false)
        {
            m_task = task;
            m_iNumTablesDownloaded = 0;
            m_delDownloadAssessmentReturn = delDataReturn;
            m_bVerboseDownload = bVerboseDownload;
            m_relatedAssessmentSelection = selections;
            m_bShouldGetNegObservations = shouldGetNegObservations;
            m_bIsObservationDownloadOnly = isObservationDownloadOnly;
        }

        /// <summary>
        /// The steps run in the order the later ones need. The assessment row must exist before the
        /// pictures step and the list lookup. Controls and observations must be stored before the
        /// counts are recalculated. Assessment files must be stored before their contents are
        /// fetched. Site information runs last because it is the final counted step before the task
        /// is marked DOWNLOADED.
        /// </summary>
        public async Task DownloadAsync()
        {
            bool bError = false;

            try
            {
                Logger.Info(string.Format("Downloading task '{0}' AssessmentId={1}...", m_task.PropertyName, m_task.AssessmentId));

                // The DOWNLOADING state and zero progress are written to the database before any
                // request is sent, so the stored task reflects an active download from the start.
                m_task.DownloadState = TaskDetails.DownloadStatus.DOWNLOADING;
                m_task.ProgressPC = 0;
                DatabaseInterface.UpdateRecord(m_task);

                // A fresh source is made for each run and handed to every downloader, so a single
                // Cancel call stops whichever request is running.
                m_cancellationTokenSource = new CancellationTokenSource();

                System.Console.WriteLine(URLConsts.ASSESSMENT_DETAILS + m_task.AssessmentId.ToString() + "/" + m_relatedAssessmentSelection);
                XmlToDatabaseDownloader downloader = new XmlToDatabaseDownloader(
                 URLConsts.ASSESSMENT_DETAILS + m_task.AssessmentId.ToString() + "/" + m_relatedAssessmentSelection ,
                    MessageReturn, new Constants.CreateRecord(Assessment.CreateRecord),
                    "details", DatabaseInterface.Database, false, false, 3);
                downloader.VerboseMessages = m_bVerboseDownload;

                XmlHttpCommunicatorReturnArgs returnargs = await (downloader.StartAsync (m_cancellationTokenSource));
                // The details step is checked but not counted in progress. If it fails,
                // CheckReturnArgsSucceededAsync has already rolled back and reported the failure.
                if ( !await CheckReturnArgsSucceededAsync(returnargs) ) return;

                // A successful reply with no assessment record still fails the download, because
                // later steps need the Assessment row.
                if (downloader.NumRecordsDownloaded == 0 )
                {
                    await FailDownloadAsync();
                    return;
                }

                // grab the related assessment selection from the assessment stored in the database
                // so when it's downloaded, it'll stay as it was
                string listOfRelatedAssessments = null;
                Assessment ass = await DatabaseInterface.Database.FindAsync<Assessment>(m_task.AssessmentId);
                // With "-1", a stored list of null turns off the negative observation step, so no
                // request is built from a null list. Any other selection, including "0", is saved
                // on the assessment so that a later "-1" download finds it.
                if ( m_relatedAssessmentSelection.Equals("-1") )
                {
                    listOfRelatedAssessments = ass.ObservationRelatedList;
                    if ( listOfRelatedAssessments == null )
                    {
                        m_bShouldGetNegObservations = false;
                    }
                }
                else
                {
                    await SaveListOfRelatedAssessments(ass, m_relatedAssessmentSelection);
                }

                downloader = new XmlToDatabaseDownloader(
                    URLConsts.SITE_INFO_STOCK_SENTENCES + m_task.AssessmentId.ToString() ,
                    MessageReturn, new Constants.CreateAssessmentRecord(SiteInfoStockSentence.CreateRecordWithAssessment),
                    m_task.AssessmentId, "SiteInformationStockSentence", DatabaseInterface.Database, false, 3);
                System.Console.WriteLine(URLConsts.SITE_INFO_STOCK_SENTENCES + m_task.AssessmentId.ToString());
                downloader.VerboseMessages = m_bVerboseDownload;

                returnargs = await (downloader.StartAsync(m_cancellationTokenSource));
                // From here on CheckTaskComplete is used. It fails the download on a bad code and
                // otherwise adds one step to the progress.
                if ( !await CheckTaskComplete(returnargs) ) return;

                // The pictures step only runs when the stock sentence request succeeded. It passes
                // the same return args on, so a picture problem never changes the outcome.
                returnargs = await DownloadAssessmentPicturesAsync(returnargs);
                if ( !await CheckTaskComplete(returnargs) ) return;

                downloader = new XmlToDatabaseDownloader(
                    URLConsts.REPORT_CONTROLS + m_task.AssessmentId.ToString(),
                    MessageReturn, new Constants.CreateRecord(ReportControl.CreateRecord),
                    ReportControl.XmlTag(), DatabaseInterface.Database,false,false, 3);
                System.Console.WriteLine(URLConsts.REPORT_CONTROLS + m_task.AssessmentId.ToString());
                downloader.VerboseMessages = m_bVerboseDownload;

                // A success code with zero controls fails the download here without counting a
                // step.
                returnargs = await (downloader.StartAsync(m_cancellationTokenSource));
                // If the code is not a success, CheckReturnArgsSucceededAsync has already failed
                // the download. The inner check only adds FailDownloadAsync for the
                // success-with-nothing case, so the failure is reported once either way.
                if (downloader.NumRecordsDownloaded == 0)
                {
                    if (await CheckReturnArgsSucceededAsync(returnargs)) await FailDownloadAsync();
                    return;
                }
                if (!await CheckTaskComplete(returnargs)) return;

                downloader = new XmlToDatabaseDownloader(
                    URLConsts.CONTROL_MAPPING + m_task.AssessmentId.ToString(),
                    MessageReturn, new Constants.CreateRecord(ControlMapping.CreateRecord),
                    ControlMapping.XmlTag(), DatabaseInterface.Database,false,false, 3);
                System.Console.WriteLine(URLConsts.CONTROL_MAPPING + m_task.AssessmentId.ToString());
                downloader.VerboseMessages = m_bVerboseDownload;
                downloader.Timeout = 20000;

                returnargs = await (downloader.StartAsync(m_cancellationTokenSource));
                if (downloader.NumRecordsDownloaded == 0)
                {
                    if (await CheckReturnArgsSucceededAsync(returnargs)) await FailDownloadAsync();
                    return;
                }
                if (!await CheckTaskComplete(returnargs)) return;

                // This overload gets no record creator or tag. SetupDataTableArgs must supply the
                // three creators and three tags for the table names, fields and data before
                // StartAsync is called.
                downloader = new XmlToDatabaseDownloader(
                    URLConsts.DATA_TABLES + m_task.AssessmentId.ToString(),
                    MessageReturn, null, m_task.AssessmentId, null, DatabaseInterface.Database,true, 3);
                downloader.SetupDataTableArgs(new Constants.CreateDataTableNamesRecord(DataTableNames.CreateRecord),
                    new Constants.CreateDataTablesFieldsRecord(DataTablesFields.CreateRecord),
                    new Constants.CreateDataTablesDataRecord(DataTablesData.CreateRecord),
                    DataTableNames.XmlTag(), DataTablesFields.XmlTag(), DataTablesData.XmlTag());
                System.Console.WriteLine(URLConsts.DATA_TABLES + m_task.AssessmentId.ToString());
                downloader.VerboseMessages = m_bVerboseDownload;
                returnargs = await (downloader.StartAsync(m_cancellationTokenSource));
                if (!await CheckTaskComplete(returnargs)) return;

                downloader = new XmlToDatabaseDownloader(
                    URLConsts.REPORT_ACTION_PRIORITY + m_task.AssessmentId.ToString(),
                    MessageReturn, new Constants.CreateAssessmentRecord(ReportActionPriority.CreateRecord),
                    m_task.AssessmentId, ReportActionPriority.XmlTag(), DatabaseInterface.Database, false, 3);
                System.Console.WriteLine(URLConsts.REPORT_ACTION_PRIORITY + m_task.AssessmentId.ToString());
                downloader.VerboseMessages = m_bVerboseDownload;
                returnargs = await (downloader.StartAsync(m_cancellationTokenSource));

                if (downloader.NumRecordsDownloaded == 0)
                {
                    if (await CheckReturnArgsSucceededAsync(returnargs)) await FailDownloadAsync();
                    return;
                }
                if (!await CheckTaskComplete(returnargs)) return;

                downloader = new XmlToDatabaseDownloader(
                    URLConsts.REPORT_OBSERVATION + m_task.AssessmentId.ToString(),
                    MessageReturn, new Constants.CreateRecord(ReportObservation.CreateRecord),
                    ReportObservation.XmlTag(), DatabaseInterface.Database,false,false, 3);
                System.Console.WriteLine(URLConsts.REPORT_OBSERVATION + m_task.AssessmentId.ToString());
                downloader.VerboseMessages = m_bVerboseDownload;
                // This runs before StartAsync, so it happens before any observation record of this
                // download is created.
                ReportObservation.ClearFileLinks();

                returnargs = await (downloader.StartAsync(m_cancellationTokenSource));
                if (!await CheckTaskComplete(returnargs)) return;

                // The step runs only when the selection is not "0" and negative observations are
                // still wanted. For example, selection "-1" with a stored list sends that list,
                // while a selection such as "12" sends "12".
                if ( !m_relatedAssessmentSelection.Equals("0") && m_bShouldGetNegObservations )
                {
                    // we used the entire span of assessments in linkedassessments unless we specifically
                    // selected just one from the download list.  When m_relatedAssessmentSelection is -1
                    // we're getting them all otherwise it's filtered to just get one set
                    if (!m_relatedAssessmentSelection.Equals("-1"))
                    {
                        listOfRelatedAssessments = m_relatedAssessmentSelection;
                    }
                    downloader = new XmlToDatabaseDownloader(
                        URLConsts.HISTORIC_NEGATIVE_OBSERVATIONS + listOfRelatedAssessments,
                        MessageReturn, new Constants.CreateAssessmentRecord(PreviousNegativeObservation.CreateRecord),
                        m_task.AssessmentId, "ReportObservationList", DatabaseInterface.Database, false, 3);
                    System.Console.WriteLine(URLConsts.HISTORIC_NEGATIVE_OBSERVATIONS + listOfRelatedAssessments);
                    downloader.VerboseMessages = m_bVerboseDownload;

                    returnargs = await (downloader.StartAsync(m_cancellationTokenSource));
                    if (!await CheckTaskComplete(returnargs)) return;
                }
                downloader = new XmlToDatabaseDownloader(
                    URLConsts.DYNAMIC_OBSERVATIONS + m_task.AssessmentId.ToString(),
                    MessageReturn, new Constants.CreateAssessmentRecord(DynamicObservation.CreateRecord),
                    m_task.AssessmentId, "DynamicObservation", DatabaseInterface.Database, false,3);
                System.Console.WriteLine(URLConsts.DYNAMIC_OBSERVATIONS + m_task.AssessmentId.ToString());
                downloader.VerboseMessages = m_bVerboseDownload;
                returnargs = await (downloader.StartAsync(m_cancellationTokenSource));
                if (!await CheckTaskComplete(returnargs)) return;

                List<DynamicObservation> dynamicObs = await DatabaseInterface.Database.Table<DynamicObservation>().ToListAsync();
                List<DynamicObservationMapping> dynamicObsMapping = await DatabaseInterface.Database.Table<DynamicObservationMapping>().ToListAsync();

                // The counts are recalculated only after the ReportObservation rows are stored,
                // because they are counted from that table. This step does not add to progress.
                await UpdateControlObservationCounts(m_task.AssessmentId);

                downloader = new XmlToDatabaseDownloader(
                    URLConsts.ASSESSMENT_FILES + m_task.AssessmentId.ToString(),
                    MessageReturn, new Constants.CreateAssessmentRecord(AssessmentFile.CreateRecord),
                    m_task.AssessmentId, AssessmentFile.XmlTag(), DatabaseInterface.Database, false, 3);
                System.Console.WriteLine(URLConsts.ASSESSMENT_FILES + m_task.AssessmentId.ToString());
                downloader.VerboseMessages = m_bVerboseDownload;
                returnargs = await (downloader.StartAsync(m_cancellationTokenSource));
                // The assessment files request is checked without counting. The file contents step
                // that follows is the counted one.
                if (!await CheckReturnArgsSucceededAsync(returnargs)) return;

                returnargs = await DownloadAllPicturesAsync(returnargs);
                if (!await CheckTaskComplete(returnargs)) return;

                // DownloadSiteInformation does its own failure handling and counts its own step,
                // so a false result only needs a return here.
                if ( !await DownloadSiteInformation() ) return;

                // Progress is forced to 100 here. With the optional negative step, the counted
                // steps number ten or eleven against NUM_DOWNLOAD_STEPS.
                m_task.ProgressPC = 100;
                m_task.DownloadState = TaskDetails.DownloadStatus.DOWNLOADED;
                DatabaseInterface.UpdateRecord(m_task);
                m_delDownloadAssessmentReturn.Invoke((int)SymetroServerInterface.eOperation.DOWNLOAD_COMPLETE, null);
                Logger.Info(string.Format("Finished downloading task '{0}' AssessmentId={1}", m_task.PropertyName, m_task.AssessmentId));
            }
            catch (OperationCanceledException e)
            {
                // A cancellation reports DOWNLOAD_CANCELLED without calling FailDownloadAsync. The
                // task state is then whatever Cancel wrote.
                Logger.Warning(e);
                m_delDownloadAssessmentReturn.Invoke((int)SymetroServerInterface.eOperation.DOWNLOAD_CANCELLED, null);
            }
            catch (System.Exception e)
            {
                Logger.Warning(e);
                MessageReturn(e.Message);
                bError = true;
            }

            // FailDownloadAsync is awaited after the catch block, so the rollback runs outside the
            // exception handler.
            if (bError)
                await FailDownloadAsync();
        }

        /// <summary>
        /// Fetches only the historic negative observations, sending the raw selection as the list.
        /// A failed check has already rolled back through FailDownloadAsync, which removes just the
        /// observations in observation-only mode. An exception, including one raised by
        /// MessageReturn, is reported as DOWNLOAD_FAILED with its message and without a rollback.
        /// </summary>
        public async Task DownloadObservationsAsync()
        {
            try
            {
                m_cancellationTokenSource = new CancellationTokenSource();

                if (!m_relatedAssessmentSelection.Equals("0") && m_bShouldGetNegObservations)
                {
                    XmlToDatabaseDownloader downloader = new XmlToDatabaseDownloader(
                        URLConsts.HISTORIC_NEGATIVE_OBSERVATIONS + m_relatedAssessmentSelection,
                        MessageReturn, new Constants.CreateAssessmentRecord(PreviousNegativeObservation.CreateRecord),
                        m_task.AssessmentId, "ReportObservationList", DatabaseInterface.Database, false, 3);
                    System.Console.WriteLine(URLConsts.HISTORIC_NEGATIVE_OBSERVATIONS + m_relatedAssessmentSelection);
                    downloader.VerboseMessages = m_bVerboseDownload;

                    XmlHttpCommunicatorReturnArgs returnargs = await (downloader.StartAsync(m_cancellationTokenSource));
                    // On success this also advances progress by one step, for example to 10 of 100
                    // on a fresh instance.
                    if (!await CheckTaskComplete(returnargs)) return;
                }
                m_delDownloadAssessmentReturn.Invoke((int)SymetroServerInterface.eOperation.DOWNLOAD_COMPLETE, null);
            }
            catch (OperationCanceledException)
            {
                m_delDownloadAssessmentReturn.Invoke((int)SymetroServerInterface.eOperation.DOWNLOAD_CANCELLED, null);
            }
            catch (System.Exception e)
            {
                m_delDownloadAssessmentReturn.Invoke((int)SymetroServerInterface.eOperation.DOWNLOAD_FAILED, e.Message);
            }
        }

        /// <summary>
        /// Writes the selection onto the assessment row, so a later download started with "-1"
        /// reads the same list.
        /// </summary>
        private async Task SaveListOfRelatedAssessments ( Assessment assCurrent, string list )
        {
            assCurrent.ObservationRelatedList = list;
            await DatabaseInterface.Database.UpdateAsync(assCurrent);
        }

        /// <summary>
        /// For each control of the assessment, two count queries over ReportObservation by Type are
        /// stored on the control, and each control is written back one at a time.
        /// </summary>
        private async Task UpdateControlObservationCounts(int assessmentId)
        {
            MessageReturn("Calculating Observation Counts");
            List<ReportControl> lisControls = await DatabaseInterface.Database.QueryAsync<ReportControl>("SELECT * FROM ReportControl WHERE AssessmentId = ?", assessmentId);
            foreach (ReportControl control in lisControls)
            {
                // Only the exact Type values 'Positive' and 'Negative' are counted, so
                // observations of any other type affect neither count.
                int positiveCount = await DatabaseInterface.Database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM ReportObservation WHERE AssessmentId = ? AND ControlId = ? AND Type = 'Positive'", assessmentId, control.ControlId);
                int negativeCount = await DatabaseInterface.Database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM ReportObservation WHERE AssessmentId = ? AND ControlId = ? AND Type = 'Negative'", assessmentId, control.ControlId);

                control.PositiveCount = positiveCount;
                control.NegativeCount = negativeCount;
                await DatabaseInterface.Database.UpdateAsync(control);
            }
        }

        /// <summary>
        /// Returns true only for SUCCESS. Any other code reports a message, calls FailDownloadAsync
        /// and returns false, so callers must not report the failure again.
        /// </summary>
        private async Task<bool> CheckReturnArgsSucceededAsync(XmlHttpCommunicatorReturnArgs returnargs)
        {
            switch (returnargs.Code)
            {
                case (int)SymetroServerInterface.eOperation.SUCCESS:
                    return true;
                // An expired session gets the localized resource text instead of the server's own
                // message.
                case (int)SymetroServerInterface.eOperation.SESSION_EXPIRED:
                    MessageReturn(AndroidContext.Instance.GetString(Resource.String.model_sessionexpired));
                    break;
                default:
                    MessageReturn(returnargs.Message);
                    break;
            }
            await FailDownloadAsync();
            return false;
        }

        /// <summary>
        /// Progress is set to 100 so the progress display ends. An observation-only download
        /// removes just the observations and keeps the rest of the task. A full download is marked
        /// not downloaded and its task data is deleted. DOWNLOAD_FAILED is reported last.
        /// </summary>
        private async Task FailDownloadAsync()
        {
            m_task.ProgressPC = 100;
            if (m_bIsObservationDownloadOnly)
            {
                await DatabaseInterface.DeleteAssessmentObservations(m_task);
            }
            else
            {
                m_task.DownloadState = TaskDetails.DownloadStatus.NOTDOWNLOADED;
                DatabaseInterface.UpdateRecord(m_task);
                await DatabaseInterface.DeleteTaskDataAsync(m_task, false);
            }
            m_delDownloadAssessmentReturn.Invoke((int)SymetroServerInterface.eOperation.DOWNLOAD_FAILED, AndroidContext.Instance.GetString(Resource.String.model_downloadfailed));
        }

        /// <summary>
        /// Fetches the company logo and the property photo named by the assessment row and stores
        /// their local paths. The incoming return args are only read for the early exit and are
        /// always returned unchanged.
        /// </summary>
        private async Task<XmlHttpCommunicatorReturnArgs> DownloadAssessmentPicturesAsync(XmlHttpCommunicatorReturnArgs returnargs)
        {
            if (returnargs.Code != (int)SymetroServerInterface.eOperation.SUCCESS)
                return returnargs;

            Assessment assessment = await DatabaseInterface.Database.FindAsync<Assessment>(m_task.AssessmentId);
            if ( assessment == null ) return returnargs;

            string sCouldntDownload = AndroidContext.Instance.GetString(Resource.String.model_couldntdownload);

            // company logo
            if ( assessment.CompanyLogoId != 0 )
            {
                // An id of 0 means there is no logo, so no request is made. A null path means the
                // file could not be fetched.
                string sFilePath = await DatabaseInterface.DownloadFileAsync(m_task.AssessmentId, assessment.CompanyLogoId, MessageReturn, m_bVerboseDownload);
                if ( sFilePath != null )
                {
                    assessment.CompanyLogoFilePath = sFilePath;
                }
                else
                {
                    // Setting the id to 0 on failure stops the row from pointing at a file that
                    // was never stored.
                    assessment.CompanyLogoId = 0;
                }
            }

            if (assessment.PropertyPhotoId != 0)
            {
                string sFilePath = await DatabaseInterface.DownloadFileAsync(m_task.AssessmentId, assessment.PropertyPhotoId, MessageReturn, m_bVerboseDownload);
                if (sFilePath != null)
                {
                    assessment.PropertyPhotoFilePath = sFilePath;
                }
                else
                {
                    assessment.PropertyPhotoId = 0;
                }
            }

            // The assessment is written once, after both pictures, so the paths and any reset ids
            // are saved together.
            await DatabaseInterface.Database.UpdateAsync(assessment);

            return returnargs;
        }

        /// <summary>
        /// Fetches the contents of every AssessmentFile row of this assessment. A file named
        /// exactly "SYMETRO Mobile Comments.htm" is imported into Comment rows instead of being
        /// kept.
        /// </summary>
        private async Task<XmlHttpCommunicatorReturnArgs> DownloadAllPicturesAsync(XmlHttpCommunicatorReturnArgs returnargs)
        {
            if (returnargs.Code != (int)SymetroServerInterface.eOperation.SUCCESS)
                return returnargs;

            List<AssessmentFile> lstFiles =
                await DatabaseInterface.Database.Table<AssessmentFile>().Where(assfile => assfile.AssessmentId == m_task.AssessmentId).ToListAsync();
            foreach (AssessmentFile f in lstFiles)
            {
                if (!await f.DownloadFileAsync(MessageReturn, m_bVerboseDownload))
                {
                    MessageReturn("Couldn't download file " + f.Id + " for " + m_task.PropertyName);

                    // A failed file cancels the shared source, sets the code to OK and sets
                    // progress to -1. The loop still goes on to the remaining files.
                    m_cancellationTokenSource.Cancel();
                    returnargs.Code = (int)SymetroServerInterface.eOperation.OK;
                    m_task.ProgressPC = -1;
                }
                else if (Path.GetFileName(f.FilePath) == "SYMETRO Mobile Comments.htm")
                {
                    StreamReader reader = null;
                    try
                    {
                        // The comments file is read line by line, and a row is made from each line
                        // between the body tags.
                        reader = new StreamReader(f.FilePath);
                        bool bInCommentZone = false;
                        while (!reader.EndOfStream)
                        {
                            // Read each line
                            string tempLine = reader.ReadLine();
                            // If we've reached the begin html body we can start inserting into the comments table
                            if (tempLine == "<body>")
                            {
                                // Matching is exact line equality, so a body tag carrying
                                // attributes or surrounding spaces never opens the zone.
                                bInCommentZone = true;
                            }
                            else
                            {
                                if (tempLine == "</body>")
                                {
                                    bInCommentZone = false;
                                }
                                // The tag lines themselves are never stored. For example, the
                                // lines "<body>", "<p>x</p>" and "</body>" produce one Comment
                                // with "<p>x</p>".
                                if (bInCommentZone)
                                {
                                    Comment com = new Comment();
                                    com.AssessmentId = m_task.AssessmentId;
                                    com.CommentHtml = tempLine;
                                    DatabaseInterface.InsertRecord(com);
                                }
                            }
                        }
                        // The reader is closed before DeleteFile so the file is no longer open
                        // when it is removed. The file record is deleted afterwards.
                        reader.Close();
                        // now that it's imported, we can delete the file record to keep it clean
                        f.DeleteFile();
                        DatabaseInterface.DeleteRecord(f);
                    }
                    catch (Exception e)
                    {
                        // On an error the reader is closed and the file and its record are kept.
                        // Comment rows already inserted stay in the table.
                        if (reader != null)
                            reader.Close();

                        MessageReturn(e.Message + " when importing comments");
                    }
                }
            }

            return returnargs;
        }

        /// <summary>
        /// Routes status text to the delegate as VERBOSE. In observation-only mode any other text
        /// throws, which ends DownloadObservationsAsync through its general catch as
        /// DOWNLOAD_FAILED.
        /// </summary>
        private void MessageReturn(string sMessage)
        {
            if (m_bIsObservationDownloadOnly)
            {
                // An empty negative observation list is the one message that is not fatal in
                // observation-only mode. It is shown as a localized notice instead.
                if (sMessage.Equals("No records found in ReportObservationList"))
                {
                    m_delDownloadAssessmentReturn.Invoke((int)SymetroServerInterface.eOperation.VERBOSE, AndroidContext.Instance.GetString(Resource.String.model_no_osbervation_records));
                }
                else
                    throw new Exception(sMessage);
            }
            else
                m_delDownloadAssessmentReturn.Invoke((int)SymetroServerInterface.eOperation.VERBOSE, sMessage);
        }

        /// <summary>
        /// Wraps CheckReturnArgsSucceededAsync and, on success, adds one completed step and writes
        /// the new progress to the task row.
        /// </summary>
        private async Task<bool> CheckTaskComplete(XmlHttpCommunicatorReturnArgs returnargs)
        {
            if(!await CheckReturnArgsSucceededAsync(returnargs)) return false;

            // The counter is shared by every counted step of the instance.
            m_iNumTablesDownloaded++;
            m_task.ProgressPC = PercentageComplete();
            DatabaseInterface.UpdateRecord(m_task);

            return true;
        }

        /// <summary>
        /// The task row is updated even when no download has started and there is no source to
        /// cancel.
        /// </summary>
        public void Cancel()
        {
            if (m_cancellationTokenSource != null)
            {
                m_cancellationTokenSource.Cancel();
            }

            // Progress -1 and NOTDOWNLOADED are written right away, without waiting for the
            // running request to notice the cancellation.
            m_task.ProgressPC = -1;
            m_task.DownloadState = TaskDetails.DownloadStatus.NOTDOWNLOADED;
            DatabaseInterface.UpdateRecord(m_task);
        }

        public int PercentageComplete()
        {
            // The counter is converted to float before dividing so the result is not cut to zero,
            // then truncated to int. For example, 3 of 10 steps gives 30.
            return (int)(((float)m_iNumTablesDownloaded / (float)NUM_DOWNLOAD_STEPS)  * 100);
        }

        /// <summary>
        /// Fetches the site characteristics sheet in one request. Its fields, field_sources,
        /// field_options and report_data sections are then stored in that order. Fields come first
        /// because sources and report data look up fields in the returned list by name. Only the
        /// final CheckTaskComplete counts a step.
        /// </summary>
        private async Task<bool> DownloadSiteInformation()
        {
                System.Console.WriteLine(URLConsts.SITE_CHARACTERISTICS + m_task.AssessmentId.ToString());

                // This step uses the communicator directly and parses the XmlDocument it returns,
                // rather than going through XmlToDatabaseDownloader.
                XmlHttpCommunicator xmlhttpcommunicator = new XmlHttpCommunicator(MessageReturn, URLConsts.SITE_CHARACTERISTICS + m_task.AssessmentId.ToString(), 3);
                XmlHttpCommunicatorReturnArgs returnargs = await xmlhttpcommunicator.StartAsync(m_cancellationTokenSource);

                if (!await CheckReturnArgsSucceededAsync(returnargs)) return false;

                var xmlDoc = returnargs.XmlDocumentRead;

                // for the site characteristics sheet, we need to download 
                // the fields and datasources into their tables and
                // the data from datasources into the site characteristics table
                // fields - download straight through
                List<ReportField> lstReportFields = await AddReportFields(xmlDoc);
                // A missing fields section or one with no ReportField elements leaves no field to
                // match against, so the download fails.
                if (lstReportFields == null || lstReportFields.Count == 0) return await FailSiteInformationAsync();

                // sources
                if (!await AddFieldSources(xmlDoc,lstReportFields) ) return await FailSiteInformationAsync();

                // source data
                List<ReportData> lstReportData = await DatabaseInterface.Database.Table<ReportData>().Where(rd => rd.AssessmentId == m_task.AssessmentId).ToListAsync();

                // insert a row of data for each section
                if (!await AddFieldOptions(xmlDoc)) return await FailSiteInformationAsync();

                // Report data runs after field sources, so a field named in both sections ends up
                // with the report_data value.
                if (!await AddReportData(xmlDoc, lstReportFields)) return await FailSiteInformationAsync();

            // Counting happens only after all four sections are stored, so a partial sheet never
            // raises progress.
            return await CheckTaskComplete(returnargs);
        }

        // A reply without one of the four sections fails the download
        private async Task<bool> FailSiteInformationAsync()
        {
            await FailDownloadAsync();
            return false;
        }

        /// <summary>
        /// Builds one ReportField per ReportField element under the first fields element and
        /// inserts them all in a single call. The returned list is the lookup used by the later
        /// sections.
        /// </summary>
        private async Task<List<ReportField>> AddReportFields(XmlDocument xmlDoc)
        {
            XmlElement loadNode = XmlParser.GetFirstElementByTag(xmlDoc, "fields");
            // Null is returned for a missing section. An empty section also reports the "no
            // records" text, which throws in observation-only mode.
            if (loadNode == null) return null;

            XmlNodeList xmlnodes = loadNode.GetElementsByTagName("ReportField");
            if (xmlnodes.Count == 0)
            {
                MessageReturn(AndroidContext.Instance.GetString(Resource.String.dbu_norecordsfound) + " ReportField");
                return null;
            }
            List<ReportField> listReportFields = new List<ReportField>();
            foreach (XmlNode n in xmlnodes)
            {
                
                ReportField r = ReportField.CreateAssessmentRecord(n,m_task.AssessmentId) as ReportField;
                listReportFields.Add(r);
            }
            await DatabaseInterface.Database.InsertAllAsync(listReportFields);
            
            return listReportFields;
        }

        /// <summary>
        /// Each child element of field_sources is named after a field. Its text, with CDATA
        /// stripped, becomes the field's DefaultData and the Value of that field's ReportData row.
        /// </summary>
        private async Task<bool> AddFieldSources(XmlDocument xmlDoc, List<ReportField> lstReportFields)
        {
            XmlElement loadNode = XmlParser.GetFirstElementByTag(xmlDoc, "field_sources");
            if (loadNode == null) return false;

            if (loadNode.HasChildNodes)
            {
                foreach (XmlNode nodeSource in loadNode.ChildNodes)
                {
                    string sFieldName = nodeSource.Name;

                    // A child that matches no field is still looked up in ReportData, but nothing
                    // is written for it.
                    ReportField rf = lstReportFields.Find(rfX => rfX.Field == sFieldName);

                    // update the db and clear the text
                    ReportData rd = await DatabaseInterface.Database.Table<ReportData>().Where(rdx => rdx.AssessmentId == 
                        m_task.AssessmentId && rdx.Field == sFieldName).FirstOrDefaultAsync();

                    if ( rf != null )
                    {
                        rf.DefaultData = XmlParser.StripCData(nodeSource.InnerText);
                        await DatabaseInterface.Database.UpdateAsync(rf);
                    }

                    bool bExisting = true;
                    if (rd == null)
                    {
                        bExisting = false;
                        rd = new ReportData();
                    }

                    // The ReportData row for this assessment and field is updated if it exists and
                    // inserted if not. Data takes the field's Wizard value.
                    if (rf != null)
                    {
                        rd.Value = XmlParser.StripCData(nodeSource.InnerText);
                        rd.AssessmentId = m_task.AssessmentId;
                        rd.Field = rf.Field;
                        rd.Data = rf.Wizard;
                        if (bExisting)
                            await DatabaseInterface.Database.UpdateAsync(rd);
                        else
                            await DatabaseInterface.Database.InsertAsync(rd);
                    }

                }
            }
            // A field_sources element with no children still counts as success.
            return true;
        }

        /// <summary>
        /// Each child of field_options is an option list named by its element name. Its children
        /// are id and value elements, taken in document order.
        /// </summary>
        private async Task<bool> AddFieldOptions(XmlDocument xmlDoc)
        {

            XmlElement loadNode = XmlParser.GetFirstElementByTag(xmlDoc, "field_options");
            if (loadNode == null) return false;

            if (loadNode.HasChildNodes)
            {
                foreach (XmlNode node in loadNode.ChildNodes)
                {
                    if (node.HasChildNodes)
                    {
                        List<SiteInfoOption> sio = new List<SiteInfoOption>();
                        int nId = 0;
                        foreach (XmlNode entry in node.ChildNodes)
                        {
                            if (entry.Name == "id")
                            {
                                // A failed parse leaves nId at 0, which causes the next value to
                                // be dropped unless the list is named Boolean.
                                int.TryParse(entry.InnerText, out nId);
                            }

                            else if (entry.Name == "value")
                            {
                                // A value is kept only after a non-zero id. For example, id 5,
                                // value Red, value Blue gives a single option 5/Red, and Blue is
                                // dropped because nId was reset.
                                if ((nId != 0) || (node.Name == "Boolean")) // if one of the defaults is "booleans" there could be 0's in there
                                {
                                    SiteInfoOption so = new SiteInfoOption();
                                    so.Id = nId;
                                    so.AssessmentId = m_task.AssessmentId;
                                    so.Value = entry.InnerText;
                                    so.ParentListName = node.Name;
                                    sio.Add(so);
                                    // Resetting after each kept value pairs every value with the
                                    // id that came just before it.
                                    nId = 0;
                                }
                            }
                        }
                        // The options are inserted one list at a time, and a list in which every
                        // value was dropped inserts an empty set.
                        await DatabaseInterface.Database.InsertAllAsync(sio);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Each child of report_data names a field. Its raw inner text, without the CDATA stripping
        /// that field_sources uses, is written over that field's ReportData row, or a new row is
        /// made.
        /// </summary>
        private async Task<bool> AddReportData ( XmlDocument xmlDoc, List<ReportField> listReportFields)
        {

            XmlElement loadNode = XmlParser.GetFirstElementByTag(xmlDoc, "report_data");
            if (loadNode == null) return false;

            if (loadNode.HasChildNodes)
            {
                foreach (XmlNode nodeRepData in loadNode.ChildNodes)
                {
                    // The lookup uses the field list returned by AddReportFields, not the
                    // database.
                    ReportField rf = listReportFields.Find(rfX => rfX.Field == nodeRepData.Name);

                    string sFieldName = nodeRepData.Name;
                    string sValue = nodeRepData.InnerText;
                    // A child whose name matches no field from the fields section is skipped.
                    if (rf == null) continue;
                    string sWizard = rf.Wizard; //templates

                    ReportData rd = await DatabaseInterface.Database.Table<ReportData>().Where(rdx => 
                        rdx.AssessmentId == m_task.AssessmentId &&
                        rdx.Field == sFieldName).FirstOrDefaultAsync();

                    bool bExisting = true;
                    if (rd == null)
                    {
                        bExisting = false;
                        rd = new ReportData();
                    }

                    // All four columns are set on both paths, so an existing row from
                    // field_sources has its Value replaced here.
                    rd.AssessmentId = m_task.AssessmentId;
                    rd.Field = sFieldName;
                    rd.Value = sValue;
                    rd.Data = sWizard;
                    if (bExisting)
                        await DatabaseInterface.Database.UpdateAsync(rd);
                    else
                        await DatabaseInterface.Database.InsertAsync(rd);
                }
            }
            return true;
        }

        /// <summary>
        /// Denominator of PercentageComplete. The counted steps are the CheckTaskComplete calls.
        /// </summary>
        private const int NUM_DOWNLOAD_STEPS = 10;

        private const string m_addressSlash = "/";
        /// <summary>
        /// Only the constructor resets this counter. CheckTaskComplete increments it.
        /// </summary>
        private int m_iNumTablesDownloaded;
        private Constants.OnDataReturn m_delDownloadAssessmentReturn;
        private TaskDetails m_task;
        /// <summary>
        /// Null until a download method runs. Cancel and the picture step cancel it.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource = null;

        private bool m_bVerboseDownload = false;
        /// <summary>
        /// The value "0", "-1" or a list that is sent as is. DownloadAsync may save it onto the
        /// assessment.
        /// </summary>
        private string m_relatedAssessmentSelection;
        /// <summary>
        /// DownloadAsync clears this when "-1" finds no stored list.
        /// </summary>
        private bool m_bShouldGetNegObservations = false;

        /// <summary>
        /// Selects how FailDownloadAsync rolls back and whether MessageReturn throws.
        /// </summary>
        private bool m_bIsObservationDownloadOnly = false;
        private static object THREADLOCK_DATALOADED = new object(); 
    }
}
