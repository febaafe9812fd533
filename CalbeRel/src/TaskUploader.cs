/*
 * Uploads one task's local changes in a fixed order and rewrites local ids as the server replies.
 * The constructor starts the work at once. UploadAsync marks the task UPLOADING, checks the
 * session, then sends each kind of data through UploadJson or Upload. Upload parses each reply
 * into a map from local id to server id, and ReplaceIdAsync writes those ids into the tables
 * before the next step sends anything that refers to them. Progress and the final outcome go
 * through the caller's OnDataReturn delegate with eOperation codes. Cancellation is checked before
 * each send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Android.Content;
using DatabaseUtility;
using static DatabaseUtility.XmlHttpCommunicator;

namespace CalbeRel
{
    /// <summary>
    /// Sends one downloaded task's local work to the server: new files, stock sentences, controls
    /// with their tag mappings, observations, report data, data table rows and the related
    /// assessments. Each reply confirms the upload and gives the server's id for every local
    /// (negative) id, which then replaces it in every table that refers to it.
    /// </summary>
    public class TaskUploader
    {
        /// <summary>
        /// The upload starts here on a thread-pool task, so the caller learns of progress and the
        /// outcome only through delDataReturn, possibly before this constructor has returned.
        /// </summary>
        public TaskUploader(TaskDetails task, Constants.OnDataReturn delDataReturn, bool bVerboseMessages, bool bUploadComments, bool bUploadFiles, Context context)
        {
            m_task = task;
            m_delDataReturn = delDataReturn;
            m_bVerboseMessages = bVerboseMessages;
            m_bUploadComments = bUploadComments;
            m_bUploadFiles = bUploadFiles;
            m_cancellationTokenSource = new CancellationTokenSource();

            // UploadAsync catches its own failures and reports them through the delegate, so the
            // task returned here is not kept.
            Task.Run(UploadAsync);
        }

        /// <summary>
        /// Upload checks this before each send, so a send already under way completes and its ids
        /// are still written before the next Upload throws.
        /// </summary>
        public void Cancel()
        {
            m_cancellationTokenSource.Cancel();
        }

        private async Task UploadAsync()
        {
            int iAssessmentId = m_task.AssessmentId;
            try
            {
                Logger.Info(string.Format("Uploading task '{0}' AssessmentId={1}...", m_task.PropertyName, iAssessmentId));
                // UPLOADING is saved before any network call. The task then ends as DOWNLOADED or
                // UPLOADFAILED, but a cancel leaves it UPLOADING.
                m_task.DownloadState = TaskDetails.DownloadStatus.UPLOADING;
                DatabaseInterface.UpdateRecord(m_task);
                // With no stored user the id is 0, and that 0 is sent with every JSON payload.
                m_iUserId = DatabaseInterface.GetUser()?.Id ?? 0;

                // The session is checked first, so an expired one stops the upload before any
                // data is sent
                MessageReturn(AndroidContext.Instance.GetString(Resource.String.model_checkingservices));
                XmlHttpCommunicatorReturnArgs returnargs = await new XmlHttpCommunicator(MessageReturn, URLConsts.STATUS_CHECK_UP).StartAsync(m_cancellationTokenSource);
                if (returnargs.Code == (int)SymetroServerInterface.eOperation.SESSION_EXPIRED)
                    throw new Exception(AndroidContext.Instance.GetString(Resource.String.model_sessionexpired));
                // Any code other than SUCCESS (0), e.g. NETWORK_DOWN (1) or BAD_RESULT (2), ends
                // the upload with the communicator's own message.
                if (returnargs.Code != (int)SymetroServerInterface.eOperation.SUCCESS)
                    throw new Exception(returnargs.Message);

                // Files first, so that observations go up with the server's file ids
                if (m_bUploadFiles)
                {
                    await UploadFilesAsync(iAssessmentId);
                }
                if (m_bUploadComments)
                {
                    await UploadCommentsAsync(iAssessmentId);
                }

                var db = DatabaseInterface.Database;
                // Each loop turns a local negative id into the server's, e.g. a reply pair {-3:
                // 812} makes StockSentence -3 into 812.
                foreach (var id in UploadJson(URLConsts.STOCK_SENTENCES_UP, StockSentence.GetJsonStringNewObjects(db), "StockSentence"))
                {
                    await ReplaceIdAsync("UPDATE StockSentence SET Id = ? WHERE Id = ?", id);
                }
                // Site-info sentences also repoint their mappings, so mapping rows that pointed at
                // -3 follow the sentence to 812.
                foreach (var id in UploadJson(URLConsts.SITE_INFO_STOCK_SENTENCES_UP + iAssessmentId, SiteInfoStockSentence.GetJsonStringNewObjects(db), "SiteInfoStockSentence"))
                {
                    await ReplaceIdAsync("UPDATE SiteInfoStockSentence SET Id = ? WHERE Id = ?", id);
                    await ReplaceIdAsync("UPDATE SiteInfoStockSentenceMapping SET StockSentenceId = ? WHERE StockSentenceId = ?", id);
                }
                // All of the assessment's controls are sent, but only ids listed in the reply are
                // rewritten, in the controls, their tag mappings and their observations. This runs
                // before mappings and observations are sent, so those carry the server's control
                // ids.
                foreach (var id in UploadJson(URLConsts.REPORT_CONTROLS_UP + iAssessmentId, await ReportControl.GetJsonStringAllObjectsAsync(db, iAssessmentId), "ReportControl"))
                {
                    await ReplaceIdAsync("UPDATE ReportControl SET Id = ? WHERE Id = ?", id);
                    await ReplaceIdAsync("UPDATE ControlMapping SET ReportControlId = ? WHERE ReportControlId = ?", id);
                    await ReplaceIdAsync("UPDATE ReportObservation SET ReportControlId = ? WHERE ReportControlId = ?", id);
                }

                // The tags of the custom controls, which are the ones edited on the device
                var lstCustomControlIds = (await db.Table<ReportControl>().Where(rc => rc.AssessmentId == iAssessmentId && rc.Custom).ToListAsync()).Select(rc => rc.Id).ToList();
                // Mappings are filtered in memory against the custom control ids, which by now are
                // the server's ids.
                var lstMappings = (await db.Table<ControlMapping>().ToListAsync()).Where(cm => lstCustomControlIds.Contains(cm.ReportControlId)).ToList();
                // The reply's ids are discarded here; a failed reply still throws and stops the
                // upload.
                UploadJson(URLConsts.CONTROL_MAPPING_UP + iAssessmentId, ControlMapping.GetJsonStringSpecifiedObjects(lstMappings), "ControlMapping");

                // Each returned observation id replaces the local one in observations, in the
                // dynamic mappings that added it, and in the observation list of every file of
                // this assessment. The files are reloaded for each id, so each read sees the
                // earlier rewrites.
                foreach (var id in UploadJson(URLConsts.REPORT_OBSERVATION_UP + iAssessmentId, await ReportObservation.GetJsonStringAllObjectsAsync(db, iAssessmentId), "ReportObservation"))
                {
                    await ReplaceIdAsync("UPDATE ReportObservation SET Id = ? WHERE Id = ?", id);
                    await ReplaceIdAsync("UPDATE DynamicObservationMapping SET AddedObservationId = ? WHERE AddedObservationId = ?", id);
                    foreach (var file in await db.Table<AssessmentFile>().Where(f => f.AssessmentId == iAssessmentId).ToListAsync())
                    {
                        // A file is rewritten only when it lists the old id, e.g. a file listing
                        // -5 gets 640 in its place after the pair {-5: 640}.
                        if (file.GetObservationIds().Contains(id.Key))
                        {
                            file.RemoveObservationId(id.Key);
                            file.AddObservationId(id.Value);
                            await db.UpdateAsync(file);
                        }
                    }
                }

                // The reply's ids are ignored; only a successful reply matters here.
                UploadJson(URLConsts.REPORT_DATA_UP + iAssessmentId, await ReportData.GetJsonStringAllObjectsAsync(db, iAssessmentId), "ReportData");

                // New rows are sent under their negated RawId and come back with their RowId
                foreach (var id in UploadJson(URLConsts.DATA_TABLES_UP + iAssessmentId, await JointDataTable.GetJsonStringAllDataTablesAsync(db, iAssessmentId), "DataTables"))
                {
                    // Negating the key recovers the RawId, e.g. the pair {-7: 33} sets RowId 33 on
                    // this assessment's rows that still have RowId -1 and RawId 7.
                    await db.ExecuteAsync("UPDATE DataTablesData SET RowId = ? WHERE AssessmentId = ? AND RowId = -1 AND RawId = ?", id.Value, iAssessmentId, -id.Key);
                }

                // Related assessments go up only when the assessment exists and has a list, and
                // their failure uses the related-assessment string rather than the general one.
                Assessment assessment = await db.FindAsync<Assessment>(iAssessmentId);
                if (assessment?.ObservationRelatedList != null)
                {
                    JsonObject jsonRelated = new JsonObject();
                    jsonRelated.Add("related_assessments", assessment.ObservationRelatedList);
                    UploadJson(URLConsts.HISTORIC_NEG_OBSERVATION_UP + iAssessmentId, jsonRelated.ToString(), "HistoricNegativeObservations",
                        Resource.String.model_related_assessment_uploadunsuccessful);
                }

                // Observers are told before the task becomes DOWNLOADED, so they reread rows that
                // now hold the server's ids.
                NotifyTablesUpdated();
                m_task.DownloadState = TaskDetails.DownloadStatus.DOWNLOADED;
                DatabaseInterface.UpdateRecord(m_task);
                m_delDataReturn((int)SymetroServerInterface.eOperation.UPLOAD_COMPLETE, AndroidContext.Instance.GetString(Resource.String.model_uploadedsuccessfully));
                Logger.Info(string.Format("Finished uploading task '{0}' AssessmentId={1}", m_task.PropertyName, iAssessmentId));
            }
            catch (OperationCanceledException)
            {
                // A cancel reports UPLOAD_CANCELLED with no message. It leaves the task's state
                // and any ids already replaced as they are, and no tables are announced.
                m_delDataReturn((int)SymetroServerInterface.eOperation.UPLOAD_CANCELLED, null);
            }
            catch (Exception e)
            {
                // Every other failure lands here, including the session, reply and parse errors
                // thrown by Upload. It saves UPLOADFAILED and reports the localised failure text
                // followed by the exception's message.
                Logger.Warning(e);
                // Earlier steps may already have rewritten ids, so observers are told even though
                // the upload failed.
                NotifyTablesUpdated();
                m_task.DownloadState = TaskDetails.DownloadStatus.UPLOADFAILED;
                DatabaseInterface.UpdateRecord(m_task);
                m_delDataReturn((int)SymetroServerInterface.eOperation.UPLOAD_FAILED,
                    AndroidContext.Instance.GetString(Resource.String.model_uploadunsuccessful) + ": " + e.Message);
            }
        }

        /// <summary>
        /// Sends each file added on the device; a new property photo goes to the property's own
        /// address.
        /// </summary>
        private async Task UploadFilesAsync(int iAssessmentId)
        {
            var db = DatabaseInterface.Database;
            Assessment assessment = await db.FindAsync<Assessment>(iAssessmentId);
            // Only files with a negative id, which have not yet been given a server id, are sent.
            foreach (AssessmentFile file in await db.Table<AssessmentFile>().Where(f => f.AssessmentId == iAssessmentId && f.Id < 0).ToListAsync())
            {
                // PropertyPhotoId still holds the file's local id here, so comparing it with
                // file.Id finds the property photo.
                bool bPropertyPhoto = assessment != null && assessment.PropertyPhotoId == file.Id;
                string sUrl = (bPropertyPhoto ? URLConsts.PROPERTY_FILE_UP : URLConsts.ASSESSMENT_FILE_UP) + iAssessmentId;
                int iFailure = bPropertyPhoto ? Resource.String.model_propertyphotofailed : Resource.String.model_uploadfilesunsuccessful;
                // A file's reply holds one new id with no old one, so Upload keys it by file.Id;
                // the file name labels any failure message.
                foreach (var id in Upload(new FileUploader(sUrl, file.FilePath), Path.GetFileName(file.FilePath), iFailure, file.Id))
                {
                    await ReplaceIdAsync("UPDATE AssessmentFile SET Id = ? WHERE Id = ?", id);
                    await ReplaceIdAsync("UPDATE Assessment SET PropertyPhotoId = ? WHERE PropertyPhotoId = ?", id);
                    // Every observation of the assessment is passed the old and new file id and is
                    // then saved unconditionally.
                    foreach (ReportObservation observation in await db.Table<ReportObservation>().Where(obs => obs.AssessmentId == iAssessmentId).ToListAsync())
                    {
                        observation.UpdateAssessmentFilePKs(id.Key, id.Value);
                        await db.UpdateAsync(observation);
                    }
                }
            }
        }

        /// <summary>
        /// The comments go up as the page that a download turns back into comments: one comment a
        /// line between the body tags.
        /// </summary>
        private async Task UploadCommentsAsync(int iAssessmentId)
        {
            var lstComments = await DatabaseInterface.Database.Table<Comment>().Where(c => c.AssessmentId == iAssessmentId).ToListAsync();
            // With no comments, no file is written and nothing is sent.
            if (lstComments.Count == 0)
                return;

            // The folder name includes the assessment id, so the fixed file name cannot clash
            // between assessments.
            string sFolder = Path.Combine(Path.GetTempPath(), "DorveMexUpload" + iAssessmentId);
            Directory.CreateDirectory(sFolder);
            string sPath = Path.Combine(sFolder, COMMENTS_FILE_NAME);
            try
            {
                // The download reads a comment a line; the line breaks of a comment's HTML show nothing
                File.WriteAllLines(sPath, new[] { "<html>", "<body>" }.Concat(lstComments.Select(c => c.CommentHtml.Replace("\r", "").Replace("\n", ""))).Concat(new[] { "</body>", "</html>" }));
                // The comments file goes to the same address as assessment files, and its reply
                // ids are ignored because no record holds a local id for it.
                Upload(new FileUploader(URLConsts.ASSESSMENT_FILE_UP + iAssessmentId, sPath), COMMENTS_FILE_NAME, Resource.String.model_uploadfilesunsuccessful);
            }
            finally
            {
                // This runs even when the write or the upload throws, and that exception still
                // reaches UploadAsync.
                Directory.Delete(sFolder, true);
            }
        }

        /// <summary>
        /// Nothing is sent for a null payload, which is what the builders give when there is
        /// nothing new.
        /// </summary>
        private Dictionary<int, int> UploadJson(string sUrl, string sJson, string sWhat, int iFailure = 0)
        {
            if (sJson == null)
                return new Dictionary<int, int>();
            // A failure id of 0 means none was given, so the general upload-failed string is used.
            return Upload(new FileUploader(sUrl, sJson, m_iUserId), sWhat, iFailure == 0 ? Resource.String.model_uploadunsuccessful : iFailure);
        }

        /// <summary>
        /// Returns the server's id for each local id in the reply. A single file's reply gives its
        /// new id alone, which belongs to iLocalId.
        /// </summary>
        private Dictionary<int, int> Upload(FileUploader uploader, string sWhat, int iFailure, int iLocalId = 0)
        {
            // A cancelled source throws OperationCanceledException here, which UploadAsync reports
            // as cancelled.
            m_cancellationTokenSource.Token.ThrowIfCancellationRequested();
            string sFailure = AndroidContext.Instance.GetString(iFailure) + " (" + sWhat + ")";
            // UploadFile sends its progress through MessageReturn. A false result becomes an
            // exception carrying the failure text and sWhat, e.g. "… (StockSentence)".
            if (!uploader.UploadFile(MessageReturn))
                throw new Exception(sFailure);

            XmlDocument xmlReply = new XmlDocument();
            try
            {
                xmlReply.LoadXml(uploader.XmlStringReturned);
            }
            catch (XmlException)
            {
                // Reply text that cannot be parsed becomes an invalid-XML failure naming the
                // payload.
                throw new Exception(AndroidContext.Instance.GetString(Resource.String.model_invalidxml) + " (" + sWhat + ")");
            }
            // A missing Session or valid element also counts as expired, because GetFirstItemByTag
            // then gives null, which is not "1".
            if (XmlParser.GetFirstItemByTag(XmlParser.GetFirstElementByTag(xmlReply, "Session"), "valid") != "1")
                throw new Exception(AndroidContext.Instance.GetString(Resource.String.model_sessionexpired));
            // A success value other than "1", or none at all, fails with the server's message
            // appended.
            if (XmlParser.GetFirstItemByTag(xmlReply, "success") != "1")
                throw new Exception(AndroidContext.Instance.GetString(Resource.String.model_xmlnotsuccess) + " (" + sWhat + ") " + XmlParser.GetFirstItemByTag(xmlReply, "message"));

            var ids = new Dictionary<int, int>();
            // An element such as <id><old>-3</old><new>812</new></id> maps -3 to 812. An id with
            // no old child is keyed by iLocalId, and one with no new child uses its whole text, so
            // <id>640</id> for a file with local id -5 gives {-5: 640}. A repeated old id keeps
            // the last new id, and text that is not a number throws FormatException, which fails
            // the upload.
            foreach (XmlElement id in xmlReply.GetElementsByTagName("id"))
            {
                string sOld = XmlParser.GetFirstItemByTag(id, "old");
                ids[sOld == null ? iLocalId : int.Parse(sOld)] = int.Parse(XmlParser.GetFirstItemByTag(id, "new") ?? id.InnerText);
            }
            if (m_bVerboseMessages)
                MessageReturn(AndroidContext.Instance.GetString(Resource.String.model_uploadedsuccessfully) + " (" + sWhat + ")");
            return ids;
        }

        /// <summary>
        /// Every statement passed here takes the new id first and the old id second, matching "SET
        /// … = ? WHERE … = ?".
        /// </summary>
        private Task<int> ReplaceIdAsync(string sSql, KeyValuePair<int, int> id)
        {
            return DatabaseInterface.Database.ExecuteAsync(sSql, id.Value, id.Key);
        }

        /// <summary>
        /// Only these five tables are announced; the other tables written during the upload are
        /// not.
        /// </summary>
        private void NotifyTablesUpdated()
        {
            ObservableTable<AssessmentFile>.NotifyTableUpdated();
            ObservableTable<ReportControl>.NotifyTableUpdated();
            ObservableTable<ReportObservation>.NotifyTableUpdated();
            ObservableTable<StockSentence>.NotifyTableUpdated();
            ObservableTable<SiteInfoStockSentence>.NotifyTableUpdated();
        }

        /// <summary>
        /// Progress text shares the result callback under the VERBOSE code, so callers tell
        /// progress from outcome by the code.
        /// </summary>
        private void MessageReturn(string sMessage)
        {
            m_delDataReturn((int)SymetroServerInterface.eOperation.VERBOSE, sMessage);
        }

        /// <summary>
        /// This name labels the uploaded comments file and appears in its failure message.
        /// </summary>
        private const string COMMENTS_FILE_NAME = "SYMETRO Mobile Comments.htm";

        private TaskDetails m_task;
        private Constants.OnDataReturn m_delDataReturn;
        /// <summary>
        /// When set, each successful upload also sends a message naming its payload.
        /// </summary>
        private bool m_bVerboseMessages;
        private bool m_bUploadComments;
        private bool m_bUploadFiles;
        /// <summary>
        /// One source serves each uploader; both the status check and every Upload observe it.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;
        /// <summary>
        /// Set at the start of UploadAsync, before any JSON upload reads it.
        /// </summary>
        private int m_iUserId;
    }
}
