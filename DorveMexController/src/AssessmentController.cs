/*
 * Reads and writes the SQLite records that belong to the assessment open in the app. Most methods
 * first get the current assessment id from Controllers.UserAccountController and stop with null,
 * false or no action when it is 0. Otherwise they query tables filtered by that id. Report
 * controls are found through ControlsSearcher: the instance in m_searcher serves the delegating
 * search methods and the repeat-search calls, while tag scans build their own searcher. Bulk
 * changes to controls run in one transaction and then call
 * ObservableTable<ReportControl>.NotifyTableUpdated so observers see the new state. Other methods
 * cover media files, tag mappings, observations, comments, report fields, site-info options and
 * the per-assessment file folder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using CalbeRel;
using Android.Content;
using System.IO;
using CustomUIElements;
using DatabaseUtility;
using SQLite;

namespace DorveMexController
{
	public class AssessmentController
	{
        private Context mContext;
        /// <summary>
        /// Control that GetReportObservationsAsync narrows to when its caller passes
        /// bFilterByControl as true. It is null by default, and while null no narrowing happens
        /// whatever the flag says.
        /// </summary>
        public ReportControl ReportControlFilterBy
		{ get; set; } = null;

        /// <summary>
        /// Kept for the life of this controller. The delegating search methods and both
        /// repeat-search methods use this one instance. Methods that build their own
        /// ControlsSearcher leave it untouched.
        /// </summary>
        ControlsSearcher m_searcher = new ControlsSearcher();

        public AssessmentController(Context context)
        {
            mContext           = context;
        }

        public Task<int> DeleteRecordAsync(object record)
        {
            return DatabaseInterface.Database.DeleteAsync(record);
        }

        /// <summary>
        /// Uses the user's ActiveAssessmentID rather than GetCurrentAssessmentId. The result is
        /// null when GetUser returns no user.
        /// </summary>
        public async Task<List<ReportControl>> GetReportControls()
        {
            User user = DatabaseInterface.GetUser();
            if (user == null)
                return null;
            return await DatabaseInterface.GetReportControls(user.ActiveAssessmentID);
        }

        /// <summary>
        /// With no user, returns a task whose result is null instead of an empty list. Otherwise it
        /// returns every AssessmentFile whose AssessmentId matches the user's active assessment.
        /// </summary>
        public Task<List<AssessmentFile>> GetAssesmentFilesAsync()
        {
            User user = DatabaseInterface.GetUser();
            if (user == null)
                return Task<List<AssessmentFile>>.Factory.StartNew(() => { return null; });
            return DatabaseInterface.Database.Table<AssessmentFile>().Where(assfile => assfile.AssessmentId == user.ActiveAssessmentID).ToListAsync();
        }

		/// <summary>
		/// When AssessmentFile.CreateNew returns null, nothing is saved and null is returned.
		/// Otherwise the path is set and the record goes through UpdateOrCreateRecord, which turns
		/// a failure into false, and the object is returned either way.
		/// </summary>
		public AssessmentFile CreateAssessmentFile(string sFilePath)
		{
            AssessmentFile file = AssessmentFile.CreateNew();
            if (file != null)
            {
                file.FilePath = sFilePath;
                UpdateOrCreateRecord<AssessmentFile>(file);
            }
            return file;
		}

		/// <summary>
		/// Finds the stored file with the same file name as the adapter's path; directories are
		/// ignored. The list comes through Controllers.AssessmentController, not through this
		/// instance.
		/// </summary>
		public async Task<AssessmentFile> GetAssessmentFileAsync(MediaAdapter mediaAdapter)
		{
			List<AssessmentFile> lstAssessmentFiles = await Controllers.AssessmentController.GetAssesmentFilesAsync();

			string sFileName = Path.GetFileName(mediaAdapter.GetFilePath());

			foreach (AssessmentFile file in lstAssessmentFiles)
			{
				string sFileNameCheck = Path.GetFileName(file.FilePath);

				// Any name containing ".BMP" or ".bmp" is compared as the text before its first
				// dot plus ".jpg". For example, "site.plan.bmp" becomes "site.jpg", which then has
				// to equal a stored name exactly. Other names must match exactly, including case.
				if (sFileName.Contains(".BMP") || sFileName.Contains(".bmp"))
				{
					string sFileNameNew = sFileName.Split('.')[0] + ".jpg";

					if (sFileNameCheck == sFileNameNew) 
						return file;
				}
				else
				{
					if (sFileNameCheck == sFileName) return file;
				}
			}
            return null;
		}

        /// <summary>
        /// Returns true only when the adapter verifies and no stored file matches it. In both other
        /// cases the delegate gets a localized message, and false is returned.
        /// </summary>
        public async Task<bool> CanAddAssessmentFileAsync(MediaAdapter mediaAdapter, Constants.OnMessageReturn delMessageReturn)
        {
            if (mediaAdapter.Verify())
            {
                AssessmentFile expectedFile = await GetAssessmentFileAsync(mediaAdapter);
                if (expectedFile != null)
                {
                    string sMessageReturn = AndroidContext.Instance.GetString(Resource.String.filealreadyinlist);
                    string sFileName      = Path.GetFileName(expectedFile.FilePath);
                    // Appends the matching file's name in brackets, e.g. "<message> (photo1.jpg)",
                    // so the user sees which stored file clashed.
                    sMessageReturn        = sMessageReturn + " (" + sFileName + ")";
                    delMessageReturn(sMessageReturn);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                string sMessageReturn = AndroidContext.Instance.GetString(Resource.String.couldntloadimage);
                sMessageReturn        = sMessageReturn + " " + mediaAdapter.GetFilePath();
                delMessageReturn(sMessageReturn);
            }
            return false;
        }

		/// <summary>
		/// Waits on the async lookup with Result, so the calling thread blocks until the query
		/// completes.
		/// </summary>
		public T GetRecord<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : new()
		{
            return DatabaseInterface.Database.FindAsync<T>(predicate).Result;
		}

		public T GetRecordById<T>(int iId) where T : new()
		{
			return DatabaseInterface.Database.FindAsync<T>(iId).Result;
		}

		/// <summary>
		/// Any exception from the database layer is caught and reported as false, so callers see
		/// only success or failure.
		/// </summary>
		public bool UpdateOrCreateRecord<T>(T record) where T : ObservableTable<T>
		{
			try
			{
                return DatabaseInterface.UpdateOrCreateRecord<T>(record);
			}
			catch
			{
                return false;
			}
            
		}

        /// <summary>
        /// Any exception becomes -1. That keeps it apart from 0 or a positive count that
        /// DatabaseInterface.UpdateRecord may return.
        /// </summary>
        public int UpdateRecord<T>(T record) where T : ObservableTable<T>
        {
            try
            {
                return DatabaseInterface.UpdateRecord<T>(record);
            }
            catch
            {
                return -1;
            }
        }

        #region Control Tags
        public async Task<List<ControlTagCategory>> GetControlTagCategoriesAsync()
        {
            return await DatabaseInterface.Database.Table<ControlTagCategory>().ToListAsync();
        }

        /// <summary>
        /// Returns every group whose ControlCategoryId equals the category's Id. The category must
        /// not be null.
        /// </summary>
        public async Task<List<ControlTagGroup>> GetControlTagGroupsAsync(ControlTagCategory cat)
        {
            return await DatabaseInterface.Database.Table<ControlTagGroup>().Where(ctg => ctg.ControlCategoryId == cat.Id).ToListAsync();
        }

        /// <summary>
        /// Looks up the first group whose name equals sGroupName and returns that group's tags. The
        /// result is null when no group has the name, and an empty list when the group has no tags.
        /// </summary>
        public async Task<List<ControlTag>> GetControlTagsAsync(string sGroupName)
        {
            ControlTagGroup group = await DatabaseInterface.Database.Table<ControlTagGroup>().Where(ctg => ctg.Group == sGroupName).FirstOrDefaultAsync();
            if (group == null)
                return null;
            return await DatabaseInterface.Database.Table<ControlTag>().Where(ct => ct.ControlGroupId == group.Id).ToListAsync();
        }

        /// <summary>
        /// Keeps a tag name only when filtering by that tag finds at least one control, hidden ones
        /// included. It runs one search per tag, in order, and sorts the surviving names with the
        /// default string comparer. The result is null when no group has the name.
        /// </summary>
        public async Task <List<string>> GetControlTagNamesWithEntriesAsync(string sGroupName)
        {
            ControlTagGroup group = await DatabaseInterface.Database.Table<ControlTagGroup>().Where(ctg => ctg.Group == sGroupName).FirstOrDefaultAsync();
            if (group == null)
                return null;
            List<ControlTag> lstControlTags = await DatabaseInterface.Database.Table<ControlTag>().Where(ct => ct.ControlGroupId == group.Id).ToListAsync();
            List<string> lstTagNamesReturn  = new List<string>();

            ControlsSearcher searcher       = new ControlsSearcher();
            foreach(ControlTag tag in lstControlTags)
            {
                List<ReportControl> lstControls = await searcher.FilterByControlTagAsync(tag.Name, true, tag.Id);

                if (lstControls.Count > 0)
                {
                    lstTagNamesReturn.Add(tag.Name);
                }
            }
            lstTagNamesReturn.Sort();
            return lstTagNamesReturn;
        }
        #endregion

        #region Observations

        /// <summary>
        /// bPositiveObservations picks Type "Positive" or "Negative". A control filter is added
        /// only when bFilterByControl is true and ReportControlFilterBy is set. The result is null
        /// when there is no current assessment.
        /// </summary>
        public async Task<List<ReportObservation>> GetReportObservationsAsync(bool bPositiveObservations, bool bFilterByControl)
        {

            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();
            
            if (iAssessmentId == 0)
                return null;

            ReportControl rcToFilter = null;
            if (ReportControlFilterBy != null && bFilterByControl)
                rcToFilter = ReportControlFilterBy;

            List<ReportObservation> lstReturn;
            
            if (rcToFilter != null)
            {
                if (bPositiveObservations)
                    lstReturn = await DatabaseInterface.Database.Table<ReportObservation>().Where(ro => ro.AssessmentId == iAssessmentId && ro.Type == "Positive" && rcToFilter.Id == ro.ReportControlId).ToListAsync();
                else
                    lstReturn = await DatabaseInterface.Database.Table<ReportObservation>().Where(ro => ro.AssessmentId == iAssessmentId && ro.Type == "Negative" && rcToFilter.Id == ro.ReportControlId).ToListAsync();
            }
            else
            {
                if (bPositiveObservations)
                    lstReturn = await DatabaseInterface.Database.Table<ReportObservation>().Where(ro => ro.AssessmentId == iAssessmentId && ro.Type == "Positive").ToListAsync();
                else
                    lstReturn = await DatabaseInterface.Database.Table<ReportObservation>().Where(ro => ro.AssessmentId == iAssessmentId && ro.Type == "Negative").ToListAsync();
            }

            // Drops observations whose linked control exists but has Included set to false.
            // Observations with no linked control stay. The names to remove are gathered first and
            // removed in a second loop, because removing from a List during its own foreach
            // throws.
            await Task.Run(() =>
            {
                List<ReportObservation> lstObsToRemove = new List<ReportObservation>();
                foreach (ReportObservation obs in lstReturn)
                {
                    ReportControl rc = obs.LinkReportControl;
                    if (rc != null && rc.Included == false)
                        lstObsToRemove.Add(obs);
                }

                foreach (ReportObservation obs in lstObsToRemove)
                    lstReturn.Remove(obs);
            });

            return lstReturn;
        }

        /// <summary>
        /// Walks every ObservationMapping of the current assessment and keeps the linked
        /// PreviousNegativeObservation only when that observation and its linked ReportControl both
        /// exist. The result is null with no assessment and an empty list when nothing qualifies.
        /// </summary>
        public async Task<List<PreviousNegativeObservation>> GetHistoricObservationsAsync()
        {

            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

            if (iAssessmentId == 0)
                return null;

            List<PreviousNegativeObservation> lstHistoricObservation = new List<PreviousNegativeObservation>();

            List<ObservationMapping> lstMaps = await DatabaseInterface.Database.Table<ObservationMapping>().Where(mapping => mapping.AssessmentId == iAssessmentId).ToListAsync();
 
            foreach(ObservationMapping map in lstMaps)
            {
                PreviousNegativeObservation obs = map.Link;
                if (obs != null)
                {
                    ReportControl rc = obs.LinkReportControl;
                    if (rc != null)
                        lstHistoricObservation.Add(obs);
                }
            }

            return lstHistoricObservation;
        }

        /// <summary>
        /// Counts mappings in the database without loading them. False covers both no current
        /// assessment and zero mappings.
        /// </summary>
        public async Task<bool> GetHistoricObservationsExistsAsync()
        {
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

            if (iAssessmentId == 0)
                return false;

            int iCount = await DatabaseInterface.Database.Table<ObservationMapping>().Where(mapping => mapping.AssessmentId == iAssessmentId).CountAsync();
            if (iCount > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns a two-element array: [0] is the verified count and [1] is the total, counting
        /// only controls with Included set. For example, with 5 controls, 4 included and 3 of those
        /// "Verified", the result is {3, 4}. There is no early return on assessment id 0; that id
        /// is queried like any other.
        /// </summary>
        public async Task<int[]> GetControlsVerifiedAsync()
        {
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();
            
            List<ReportControl> lstRc = await DatabaseInterface.Database.Table<ReportControl>().Where(rc => rc.AssessmentId == iAssessmentId).ToListAsync();
            int iVerified = 0;
            int iTotal    = 0;
            foreach(ReportControl rc in lstRc)
            {
                if (rc.Included)
                {
                    iTotal++;
                    if (rc.Status == "Verified")
                        iVerified++;
                }
            }

            int[] aControlsVerified = new int[2];
            aControlsVerified[0] = iVerified;
            aControlsVerified[1] = iTotal;
            
            return aControlsVerified;
        }
        #endregion

        #region Control List / Search

        /// <summary>
        /// These methods pass straight to m_searcher, so a later RepeatLastSearchAsync works with
        /// the searches run through this same instance.
        /// </summary>
        public Task<List<ReportControl>> SearchAllReportControlsAsync(bool bIncludeHidden)
        {
            return m_searcher.SearchAllReportControlsAsync(bIncludeHidden);
        }

        public Task<List<ReportControl>> SearchReportControlsAsync(string sTextToFind, bool bIncludeHidden)
        {
            return m_searcher.SearchReportControlsAsync(sTextToFind, bIncludeHidden);
        }

        public Task<List<ReportControl>> FilterByControlTagAsync(string sTag, bool bIncludeHidden)
        {
            return m_searcher.FilterByControlTagAsync(sTag, bIncludeHidden);
        }

        public Task<List<ReportControl>> GetUnverifiedControlsAsync(bool bIncludeHidden)
        {
            return m_searcher.GetUnverifiedControlsAsync(bIncludeHidden);
        }

        public async Task<List<ReportControl>> RepeatLastSearchAsync(bool bIncludeHidden)
        {
            return await m_searcher.RepeatLastSearchAsync(bIncludeHidden);
        }

        #endregion

        #region Free Text / Comments

        /// <summary>
        /// With no current assessment, returns a task whose result is 0 and inserts nothing.
        /// Otherwise it inserts one Comment holding the HTML as given and returns the insert task.
        /// </summary>
        public Task<int> CreateComment(string sTextHtml)
        {
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();
            if (iAssessmentId == 0)
                return Task<int>.Factory.StartNew(() => { return 0; });

            Comment comment = new Comment();
            comment.AssessmentId = iAssessmentId;
            comment.CommentHtml  = sTextHtml;
            return DatabaseInterface.Database.InsertAsync(comment);
        }

        /// <summary>
        /// Returns the current assessment's comments in query order, or null when no assessment is
        /// open.
        /// </summary>
        public async Task<List<Comment>> GetAllCommentsAsync()
        {
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

            if (iAssessmentId == 0)
                return null;

            return await DatabaseInterface.Database.Table<Comment>().Where(c => c.AssessmentId == iAssessmentId).ToListAsync();
        }

        #endregion

        /// <summary>
        /// Builds the text of an SQL IN list from the mappings' ReportControlId values. For
        /// example, ids 4, 9 and 12 give "(4, 9, 12)" and no mappings give "()". The output holds
        /// only the integers' text, commas, spaces and brackets.
        /// </summary>
        private string GetListofControlIds(List<ControlMapping> mappings)
        {
            string returnString = "()";
            if (mappings.Count > 0)
            {
                returnString = "(";
                for (int i = 0; i < mappings.Count; i++)
                {
                    // A separator follows every id except the last, so the list never ends in ",
                    // ".
                    if (i < mappings.Count - 1)
                    {
                        returnString += $"{mappings[i].ReportControlId.ToString()}, ";
                    }
                    else
                    {
                        returnString += $"{mappings[i].ReportControlId.ToString()}";
                    }
                }
                returnString += ")";
            }
            return returnString;
        }


        /// <summary>
        /// Returns the names of tags whose StructureHookId equals the current task's TaskTypeId, in
        /// query order. GetCurrentTask must return a task, because its TaskTypeId is read inside
        /// the query.
        /// </summary>
        public async Task<List<string>> GetControlTagsForCurrentTaskTypeAsync()
        {
            TaskDetails taskdetails                           = Controllers.UserAccountController.GetCurrentTask();
            List<ControlTag> lstControlTags                   = await DatabaseInterface.Database.Table<ControlTag>().Where(ct => ct.StructureHookId == taskdetails.TaskTypeId).ToListAsync();
            List<string> lstControlTagsForCurrentTaskType     = new List<string>();
            
            foreach(ControlTag tag in lstControlTags)
            {
                lstControlTagsForCurrentTaskType.Add(tag.Name);
            }
            return lstControlTagsForCurrentTaskType;
        }

        /// <summary>
        /// Resolves a property structure hook to controls in three steps: the first tag with that
        /// PropertyStructureHook, then that tag's mappings, then the mapped controls. The result is
        /// null for a null hook and an empty list when there is no tag or no mappings.
        /// </summary>
        public async Task<List<ReportControl>> GetPropertyControlsByStructureHook(string sHook)
        {

            // The task details are read before the null check, and the task's own AssessmentId is
            // used below instead of GetCurrentAssessmentId.
            TaskDetails taskDetails = Controllers.UserAccountController.GetCurrentTask();

            if (sHook == null)
                return null;

            ControlTag tag = await DatabaseInterface.Database.Table<ControlTag>().Where(controlTag => controlTag.PropertyStructureHook == sHook).FirstOrDefaultAsync();

            List<ControlMapping> mappings;

            if (tag != null)
                mappings = await DatabaseInterface.Database.Table<ControlMapping>().Where(controlMapping=> controlMapping.ControlTagId == tag.Id).ToListAsync();
            else
                mappings = new List<ControlMapping>();

            List<ReportControl> controls;

            if (mappings != null && mappings.Count > 0)
            {
                string strControlList = GetListofControlIds(mappings);

                DatabaseUtility.SQLiteAsyncConnection conn = DatabaseInterface.CreateDBConnection();
                // Runs raw SQL on a separate connection from CreateDBConnection. The assessment id
                // is bound to the ? placeholder, and the id list is joined into the text, e.g.
                // "... AND Id IN (4, 9)".
                controls = await conn.QueryAsync<ReportControl>(@"SELECT * FROM ReportControl WHERE AssessmentId = ? AND Id IN " + strControlList, taskDetails.AssessmentId);
            }
            else
            {
                controls = new List<ReportControl>();
            }
            return controls;
        }


		/// <summary>
		/// Same tag lookup as GetPropertyControlsByStructureHook, but it returns the mappings
		/// themselves: null for a null hook, an empty list when no tag has the hook, otherwise that
		/// tag's mappings.
		/// </summary>
		public async Task<List<ControlMapping>> GetPropertyMappingsByStructureHook(string sHook)
		{

			if (sHook == null)
				return null;

			ControlTag tag = await DatabaseInterface.Database.Table<ControlTag>().Where(controlTag => controlTag.PropertyStructureHook == sHook).FirstOrDefaultAsync();

			List<ControlMapping> mappings;

			if (tag != null)
				mappings = await DatabaseInterface.Database.Table<ControlMapping>().Where(controlMapping => controlMapping.ControlTagId == tag.Id).ToListAsync();
			else
				mappings = new List<ControlMapping>();

			if (tag == null)
				return new List<ControlMapping>();

			return mappings;
		}

        /// <summary>
        /// Collects the names of tags mapped to the control. Mappings whose LinkControlTag is null
        /// are skipped, and the order follows the mapping query.
        /// </summary>
        public async Task<List<string>> GetControlTagsForControlAsync(ReportControl rc)
        {
            List<string> lstReturn               = new List<string>();
            List<ControlMapping> lstControlMaps  = await DatabaseInterface.Database.Table<ControlMapping>().Where(map => map.ReportControlId == rc.Id).ToListAsync();
            foreach(ControlMapping map in lstControlMaps)
            {
                ControlTag tag = map.LinkControlTag;
                if (tag != null)
                    lstReturn.Add(tag.Name);
            }
            return lstReturn;
        }

        /// <summary>
        /// Replaces the control's tag mappings with those named in lstTags. All existing mappings
        /// are read first and deleted in one transaction, so the end state holds only the given
        /// tags.
        /// </summary>
        public async Task CreateMappingsAsync(ReportControl rc, List<string> lstTags)
        {
            List<ControlMapping> lstExistingMappings    = await DatabaseInterface.Database.Table<ControlMapping>().Where(mapping => mapping.ReportControlId == rc.Id).ToListAsync();

            await DatabaseInterface.Database.RunInTransactionAsync((SQLiteConnection dbconn) => 
            {
                foreach(ControlMapping mapping in lstExistingMappings)
                {
                    dbconn.Delete(mapping);
                }
                return;
            });

            // The new mappings are added one at a time outside the transaction. Each name resolves
            // to the first ControlTag with that Name, and names with no tag are skipped. Each save
            // goes through UpdateOrCreateRecord, so a failed save only returns false and the loop
            // continues.
            foreach(string sTag in lstTags)
            {
                ControlTag ctFromTag = await DatabaseInterface.Database.Table<ControlTag>().Where(ct => ct.Name == sTag).FirstOrDefaultAsync();
                if (ctFromTag != null)
                {
                    ControlMapping cmNew       = new ControlMapping();
                    cmNew.ControlTagId         = ctFromTag.Id;
                    cmNew.ReportControlId      = rc.Id;
                    UpdateOrCreateRecord<ControlMapping>(cmNew);
                }
            }
        }

        #region Report Fields


        public async Task UpdatePropertyPhotoAsync(string sFilePath, int iId)
        {

            // An id of zero is no file, so it returns without changing the assessment.
            if (iId == 0)
                return;

            // Sets both the photo id and its path on the current assessment.
            // DatabaseInterface.UpdateRecord is called directly, so this class's
            // catch-to-minus-one wrapper is not involved.
            Assessment pAssessment   = await Controllers.UserAccountController.GetCurrentAssessmentAsync();

            pAssessment.PropertyPhotoId       = iId;
            pAssessment.PropertyPhotoFilePath = sFilePath;

            DatabaseInterface.UpdateRecord<Assessment>(pAssessment);
        }

        /// <summary>
        /// The resized copy goes into the assessment folder under the source file's name. When
        /// GetFileRoot returns null, concatenating gives just the bare file name.
        /// </summary>
        public async Task<bool> ResizeImageAsync(MediaAdapter imageAdapter, int iSize)
        {
			string sFileName = Path.GetFileName(imageAdapter.GetFilePath());
			string sNewPath  = GetFileRoot() + sFileName;

			return await imageAdapter.ResizeFileAsync(sNewPath, iSize);
        }

        #endregion

        #region ControlTag Buttons

        /// <summary>
        /// Acts as a toggle. If every control is already "Verified", all become "Unverified";
        /// otherwise all become "Verified". For example, 3 verified and 1 unverified become 4
        /// verified. An empty list picks "Unverified" but updates nothing.
        /// </summary>
        public async Task VerifyAllAsync(List<ReportControl> lstControls)
        {
            bool bAllVerified = true;
            foreach(ReportControl rc in lstControls)
            {
                if (rc.Status != "Verified")
                {
                    bAllVerified = false;
                    break;
                }
            }

            string sNewStatus = bAllVerified ? "Unverified" : "Verified";

            // Only rows whose status actually changes are updated, all in one transaction. The
            // passed-in objects are changed in memory too, so callers holding them see the new
            // status.
            await DatabaseInterface.Database.RunInTransactionAsync((SQLiteConnection dbconn) =>
            {
                foreach (ReportControl rc in lstControls)
                {
                    if (rc.Status != sNewStatus)
                    {
                        rc.Status = sNewStatus;
                        dbconn.Update(rc);
                    }
                }
                return;
            });

            // Signals observers once, after the whole transaction, rather than once per row.
            ObservableTable<ReportControl>.NotifyTableUpdated();
        }

        /// <summary>
        /// Acts as a toggle on Included. If every control is included, all are excluded; if any is
        /// excluded, all are included. The same transaction and notify steps as VerifyAllAsync
        /// follow.
        /// </summary>
        public async Task ExcludeAllAsync(List<ReportControl> lstControls)
        {
            bool bAllIncluded = true;
            foreach (ReportControl rc in lstControls)
            {
                if (!rc.Included)
                {
                    bAllIncluded = false;
                    break;
                }
            }

            bool bNewIncludedStatus = bAllIncluded ? false : true;

            await DatabaseInterface.Database.RunInTransactionAsync((SQLiteConnection dbconn) =>
            {
                foreach (ReportControl rc in lstControls)
                {
                    if (rc.Included != bNewIncludedStatus)
                    {
                        rc.Included = bNewIncludedStatus;
                        dbconn.Update(rc);
                    }
                }
                return;
            });
            ObservableTable<ReportControl>.NotifyTableUpdated();
        }

        // Used for exlcude buttons
        public delegate void ReturnTagStatus(string sTagName, bool bAllExcluded);


        /// <summary>
        /// Calls delReturnStatus once per tag name, in list order, after that tag's controls are
        /// fetched with hidden ones included. A fresh searcher is used, so m_searcher's last search
        /// is unchanged.
        /// </summary>
        public async Task GetControlTagStatusAsync(List<string> lstTagNames, ReturnTagStatus delReturnStatus)
        {
            ControlsSearcher searcher = new ControlsSearcher();
            foreach(string tag in lstTagNames)
            {
                List<ReportControl> lstControls = await searcher.FilterByControlTagAsync(tag, true);
                // True only when no control under the tag is included. A tag with no controls
                // reports true.
                bool bAllExcluded               = true;
                foreach(ReportControl rc in lstControls)
                {
                    if (rc.Included == true)
                    {
                        bAllExcluded = false;
                        break;
                    }
                }
                delReturnStatus(tag, bAllExcluded);
            }
        }

        #endregion

        /// <summary>
        /// Sets Included to the given value on every control under the tag, hidden ones included.
        /// It updates only rows that differ, in one transaction, then notifies observers. A fresh
        /// searcher is used here as well.
        /// </summary>
        public async Task ToggleControlTagInclude(string sControlTag, bool bNewIncludeStatus)
        {
            ControlsSearcher searcher    = new ControlsSearcher();
            List<ReportControl> lstControls = await searcher.FilterByControlTagAsync(sControlTag, true);

            await DatabaseInterface.Database.RunInTransactionAsync((SQLiteConnection dbconn) =>
            {
                foreach (ReportControl rc in lstControls)
                {
                    if (rc.Included != bNewIncludeStatus)
                    {
                        rc.Included = bNewIncludeStatus;
                        dbconn.Update(rc);
                    }
                }
                return;
            });
            ObservableTable<ReportControl>.NotifyTableUpdated();
        }

        public async Task<List<ReportControl>> RepeatLastTagSearchAsync(bool bIncludeHidden)
        {
            return await m_searcher.RepeatLastTagSearchAsync(bIncludeHidden);
        }

        #region Priorities

        /// <summary>
        /// Sorts with ReportActionPriority's default comparison. List.Sort throws
        /// InvalidOperationException when the type has none. The result is null when no assessment
        /// is open.
        /// </summary>
        public async Task<List<ReportActionPriority>> GetRiskActionPrioritiesAsync()
        {
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();
            
            if (iAssessmentId == 0)
                return null;

            List<ReportActionPriority> lstPriorities = await DatabaseInterface.Database.Table<ReportActionPriority>().Where(rap=>rap.AssessmentId == iAssessmentId).ToListAsync();
            lstPriorities.Sort();
            return lstPriorities;
        }

        #endregion

        /// <summary>
        /// Raises the ReportObservation table-updated signal for changes made elsewhere, since the
        /// observation methods here write nothing themselves.
        /// </summary>
        public void NotifyReportObservations()
        {
            ObservableTable<ReportObservation>.NotifyTableUpdated();
        }

        /// <summary>
        /// getSiteInfo picks fields with Wizard "Information"; otherwise it picks
        /// "Characteristics". A NullReferenceException anywhere inside gives null, the same result
        /// as no current assessment.
        /// </summary>
        public async Task<List<ReportField>> GetReportFieldsAsync(bool getSiteInfo)
        {
            try
            {

                int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

                if (iAssessmentId == 0)
                    return null;

                if (getSiteInfo)
                {
                    List<ReportField> lstReportInfoFields = await DatabaseInterface.Database.Table<ReportField>().Where(rf => rf.AssessmentId == iAssessmentId && rf.Wizard == "Information").ToListAsync();
                    return lstReportInfoFields;
                }
                else
                {
                    List<ReportField> lstReportCharFields = await DatabaseInterface.Database.Table<ReportField>().Where(rf => rf.AssessmentId == iAssessmentId && rf.Wizard == "Characteristics").ToListAsync();
                    return lstReportCharFields;
                }
            }
            catch (NullReferenceException)
            {
                
                return null;
            }

        }

        /// <summary>
        /// Falls back to the field's DefaultData whenever no stored ReportData is found, including
        /// when no assessment is open, because GetSiteInfoReportData then returns null.
        /// </summary>
        public async Task<string> GetSiteInfoReportDataString(ReportField field)
        {
            ReportData retrievedData = await GetSiteInfoReportData(field);

            if (retrievedData == null)
                return field.DefaultData;

            return retrievedData.Value;
        }

        /// <summary>
        /// Follows each DynamicObservationMapping of the current assessment to its linked
        /// DynamicObservation and skips links that are null. A NullReferenceException gives null.
        /// </summary>
        public async Task<List<DynamicObservation>> GetDynamicObservationsAsync()
        {
            try
            {
                int assessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

                if (assessmentId == 0)
                    return null;

                List<DynamicObservationMapping> dynamicMappingList = await DatabaseInterface.Database.Table<DynamicObservationMapping>().Where(obsmapping => obsmapping.AssessmentId == assessmentId).ToListAsync();

                List<DynamicObservation> dynamicObservations = new List<DynamicObservation>();

                foreach (DynamicObservationMapping mapping in dynamicMappingList)
                {
                    DynamicObservation dynamicObservation = mapping.Link;
                    if (dynamicObservation != null)
                        dynamicObservations.Add(dynamicObservation);                
                }
                return dynamicObservations;
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }

		/// <summary>
		/// Finds the first mapping for the current assessment whose DynamicObservationId equals the
		/// observation's Id. It returns null when none exists, when no assessment is open, or on a
		/// NullReferenceException.
		/// </summary>
		public async Task<DynamicObservationMapping> GetMappingFromDynamicObservationAsync(DynamicObservation observation)
		{
			int assessmentId;
			try
			{
				assessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();
				if (assessmentId == 0)
					return null;
				return await DatabaseInterface.Database.Table<DynamicObservationMapping>().Where(obsmapping => obsmapping.AssessmentId == assessmentId && obsmapping.DynamicObservationId == observation.Id).FirstOrDefaultAsync();
			}
			catch (NullReferenceException)
			{
				return null;
			}
		}

		/// <summary>
		/// Same as the method above, but matches the mapping's AddedObservationId against the
		/// report observation's Id.
		/// </summary>
		public async Task<DynamicObservationMapping> GetMappingFromReportObservationAsync(ReportObservation observation)
		{
			int assessmentId;
			try
			{
                assessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();
				if (assessmentId == 0)
					return null;
				return await DatabaseInterface.Database.Table<DynamicObservationMapping>().Where(obsmapping => obsmapping.AssessmentId == assessmentId && obsmapping.AddedObservationId == observation.Id).FirstOrDefaultAsync();
			}
			catch (NullReferenceException)
			{
				return null;
			}
		}

		/// <summary>
		/// Matches only on the assessment and the observation id. Type is not part of the query.
		/// </summary>
		public async Task<ReportObservation> GetPositiveObservationByIdAsync(int observationId)
		{
			int assessmentId;
			try
			{
                assessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();
				if (assessmentId == 0)
					return null;
				return await DatabaseInterface.Database.Table<ReportObservation>().Where(posobservation => posobservation.AssessmentId == assessmentId && posobservation.Id == observationId).FirstOrDefaultAsync();
			}
			catch (NullReferenceException)
			{
				return null;
			}
		}

        /// <summary>
        /// Looks up stored data by the field's Field name within the current assessment and takes
        /// the first match. The result is null when there is none or no assessment is open.
        /// </summary>
        public async Task<ReportData> GetSiteInfoReportData(ReportField field)
        {
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

            if (iAssessmentId == 0)
                return null;

            return await DatabaseInterface.Database.Table<ReportData>().Where(rd => rd.AssessmentId == iAssessmentId && rd.Field == field.Field).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Groups the assessment's options by ParentListName after sorting them, so each list keeps
        /// sorted order. List.Sort needs SiteInfoOption to be comparable.
        /// </summary>
        public async Task<Dictionary<string, List<SiteInfoOption>>> GetSiteInfoOptions()
        {
            try
            {
                int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

                if (iAssessmentId == 0)
                    return null;

                List<SiteInfoOption> lstInfo                    = await DatabaseInterface.Database.Table<SiteInfoOption>().Where(sio=>sio.AssessmentId == iAssessmentId).ToListAsync();
                Dictionary<string, List<SiteInfoOption>> dictSiteInfoOptions = new Dictionary<string, List<SiteInfoOption>>();
                await Task.Run(() =>
                {
                    lstInfo.Sort();

                    foreach (SiteInfoOption info in lstInfo)
                    {
                        // The first option seen for a list also adds an in-memory placeholder with
                        // Id 0 and Value "-" ahead of it. For example, options A and B in "Roof"
                        // and C in "Walls" give {"Roof": [-, A, B], "Walls": [-, C]}. The
                        // placeholder is never saved.
                        if (!dictSiteInfoOptions.ContainsKey(info.ParentListName))
                        {
                            dictSiteInfoOptions.Add(info.ParentListName, new List<SiteInfoOption>());

                            SiteInfoOption noData = new SiteInfoOption();
                            noData.Id = 0;
                            noData.Value = "-";
                            noData.AssessmentId = iAssessmentId;
                            noData.ParentListName = info.ParentListName;
                            dictSiteInfoOptions[info.ParentListName].Add(noData);
                        }
                        dictSiteInfoOptions[info.ParentListName].Add(info);
                    }
                });
                return dictSiteInfoOptions;
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }

        /// <summary>
        /// For each stock-sentence mapping of the assessment, it runs one query and keeps the
        /// sentence only when its ReportFieldId equals fieldId. With 20 mappings that is 20
        /// lookups. The result is null when no assessment is open.
        /// </summary>
        public async Task<List<SiteInfoStockSentence>> GetSiteInfoStockSentencesForReport(int fieldId)
        {
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

            if (iAssessmentId == 0)
                return null;

            List<SiteInfoStockSentence> fullStockSentenceList = new List<SiteInfoStockSentence>();

            List<SiteInfoStockSentenceMapping> stockSentenceMapplings = await DatabaseInterface.Database.Table<SiteInfoStockSentenceMapping>().Where(mapping => mapping.AssessmentId == iAssessmentId).ToListAsync();
            foreach(SiteInfoStockSentenceMapping mapping in stockSentenceMapplings)
            {
                SiteInfoStockSentence stockSentence = await DatabaseInterface.Database.Table<SiteInfoStockSentence>().Where(stockSentence => stockSentence.Id == mapping.StockSentenceId && stockSentence.ReportFieldId == fieldId).FirstOrDefaultAsync();
                if (stockSentence != null)
                    fullStockSentenceList.Add(stockSentence);
            }

            // If the field id is > 0 its a stock sentence that was added by the user.
            if (fieldId > 0)
            {
                List<SiteInfoStockSentence> lstAddedSentences = await DatabaseInterface.Database.Table<SiteInfoStockSentence>().Where(ss=>ss.ReportFieldId == fieldId && ss.Status == "Custom").ToListAsync();
                fullStockSentenceList.AddRange(lstAddedSentences);
            }

            return fullStockSentenceList;
        }

        /// <summary>
        /// Upserts the value for one field, keyed by assessment id plus field name. A new record
        /// copies Field, Value, IsHidden and the field's Wizard into Data. An existing record
        /// refreshes Value, Data and IsHidden.
        /// </summary>
        public async Task UpdateReportDataFromField(ReportField field, string sData)
        {
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

            if (iAssessmentId == 0)
                return;

            ReportData retrievedData = await DatabaseInterface.Database.Table<ReportData>().Where(rd => rd.AssessmentId == iAssessmentId && rd.Field == field.Field).FirstOrDefaultAsync();
            if (retrievedData == null)
            {
                retrievedData             = new ReportData();
                retrievedData.AssessmentId = iAssessmentId;
                retrievedData.Field       = field.Field;
                retrievedData.Value       = sData;
                retrievedData.IsHidden    = field.IsHidden;
                retrievedData.Data        = field.Wizard;

                 DatabaseInterface.InsertRecord<ReportData>(retrievedData);
            }
            else
            {
                retrievedData.Value     = sData;
                retrievedData.Data      = field.Wizard;
                retrievedData.IsHidden  = field.IsHidden;

                 DatabaseInterface.UpdateRecord<ReportData>(retrievedData);
            }
        }

        /// <summary>
        /// Copies only IsHidden from the field onto stored data that already exists. When nothing
        /// is stored yet, no record is created.
        /// </summary>
        public async Task UpdateReportDataHiddenStatus(ReportField field)
        {
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();

            if (iAssessmentId == 0)
                return;

            ReportData retrievedData = await DatabaseInterface.Database.Table<ReportData>().Where(rd => rd.AssessmentId == iAssessmentId && rd.Field == field.Field).FirstOrDefaultAsync();
            if (retrievedData != null)
            {
                retrievedData.IsHidden  = field.IsHidden;
                
                DatabaseInterface.UpdateRecord<ReportData>(retrievedData);
            }
        }

		/// <summary>
		/// Returns the assessment's file folder from DatabaseInterface and creates it when absent;
		/// Directory.CreateDirectory also creates any missing parent folders. The result is null
		/// with no current assessment.
		/// </summary>
		public string GetFileRoot()
		{
            int iAssessmentId = Controllers.UserAccountController.GetCurrentAssessmentId();
            if (iAssessmentId == 0)
                return null;

            string sPath     = DatabaseInterface.GetFileRoot(iAssessmentId);

            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }
            return sPath;
            
		}
    }
}
