using System;
using System.Threading.Tasks;
using System.Xml;
using DatabaseUtility;
using SQLite;
using Android.Content;

namespace CalbeRel
{
    /// <summary>
    /// A scheduled task row read from a CalendarTaskList element. Equality and hash use Id only,
    /// and sorting uses StartDate only.
    /// </summary>
    public class TaskDetails : ObservableTable<TaskDetails>, IComparable
    {
        /// <summary>
        /// SQLite-net stores this enum as its integer value by default, so reordering or inserting
        /// members changes the meaning of rows already saved.
        /// </summary>
        public enum DownloadStatus { NOTDOWNLOADED, DOWNLOADED, DOWNLOADING, DELETING, VALIDATING,UPLOADING, UPLOADFAILED, OUTOFDATE, ONSITE }

        #region Download

        /// <summary>
        /// Only one downloader is kept per task. Any earlier one is told to cancel before its
        /// reference is overwritten.
        /// </summary>
        public async Task DownloadAsync(DatabaseUtility.Constants.OnDataReturn delDataReturn, bool bVerboseDownload, string selections, Boolean shouldGetNegObservations)
        {
            CancelDownload();

            m_downloader = new TaskDownloader(this, delDataReturn, bVerboseDownload, selections, shouldGetNegObservations, false);
            await m_downloader.DownloadAsync();
        }

        public async Task DownloadObservationsAsync(DatabaseUtility.Constants.OnDataReturn delDataReturn, string selections)
        {
            CancelDownload();

            // Verbose output is off, negative observations are on, and the final flag is set,
            // unlike the full download.
            m_downloader = new TaskDownloader(this, delDataReturn, false, selections, true, true);
            await m_downloader.DownloadObservationsAsync();
        }

        public void CancelDownload()
        {
            if (m_downloader != null)
            {
                m_downloader.Cancel();
            }
        }

        #endregion

        #region Upload

        public void Upload(DatabaseUtility.Constants.OnDataReturn delDataReturn, bool bVerboseMessages, bool bUploadComments, bool bUploadFiles, Context context)
        {
            // Any earlier uploader is cancelled before the new one replaces it, so at most one is
            // referenced.
            if (m_uploader != null)
            {
                m_uploader.Cancel();
            }

            m_uploader = new TaskUploader(this, delDataReturn, bVerboseMessages, bUploadComments, bUploadFiles, context);
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Returns null when a task with this id already exists locally, so an existing row and its
        /// DownloadState are never overwritten. Missing or non-numeric id, start_date or end_date
        /// values throw.
        /// </summary>
        public static object CreateRecord(XmlNode node)
        {
            int iTaskID = int.Parse(XmlParser.GetFirstItemByTag(node, "id"));

            TaskDetails td;
            try
            {
                // This blocks on the async lookup. Any exception, including one wrapped by Result,
                // is treated as no existing row.
                td = DatabaseInterface.Database.FindAsync<TaskDetails>(iTaskID).Result;
            }
            catch
            {
                td = null;
            }
            if (td != null)
            {
                return null;
            }

            td = new TaskDetails();
            td.Id = iTaskID;
            td.StartDate = DateTime.Parse(XmlParser.GetFirstItemByTag(node, "start_date"));
            td.EndDate = DateTime.Parse(XmlParser.GetFirstItemByTag(node, "end_date"));
            td.PropertyName = XmlParser.GetFirstItemByTag(node, "property_name");
            td.PropertyAddress1 = XmlParser.GetFirstItemByTag(node, "property_address_1");
            td.PropertyAddress2 = XmlParser.GetFirstItemByTag(node, "property_address_2");
            td.PropertyTown = XmlParser.GetFirstItemByTag(node, "property_town");
            td.PropertyCountry = XmlParser.GetFirstItemByTag(node, "property_country");
            td.PropertyPostcode = XmlParser.GetFirstItemByTag(node, "property_postcode");
            td.PropertyOwner = XmlParser.GetFirstItemByTag(node, "client_full_name");
            td.ClientCompanyName = XmlParser.GetFirstItemByTag(node, "client_company_name");
            td.ClientEmployeeName = XmlParser.GetFirstItemByTag(node, "client_employee_name");
            td.ClientEmployeeEmail = XmlParser.GetFirstItemByTag(node, "client_employee_email");
            td.ClientEmployeePhone = XmlParser.GetFirstItemByTag(node, "client_employee_phone");
            td.ClientEmployeeMobile = XmlParser.GetFirstItemByTag(node, "client_employee_phone_mobile");
            // These keys fall back to 0 when the value is missing or not numeric, instead of
            // throwing.
            td.TaskTypeId = SafeIntParse(XmlParser.GetFirstItemByTag(node, "task_type_id"));
            td.TaskParentId = SafeIntParse(XmlParser.GetFirstItemByTag(node, "task_parent_id"));
            td.AssessmentId = SafeIntParse(XmlParser.GetFirstItemByTag(node, "assessment_id"));
            td.TaskColour = XmlParser.GetFirstItemByTag(node, "task_color");
            td.AssessmentStatus = XmlParser.GetFirstItemByTag(node, "assessment_status");
            string sTentative = XmlParser.GetFirstItemByTag(node, "tentative");
            // Only the exact string "1" counts as true. "true", "yes" and "01" all give false.
            td.IsTentative = sTentative == "1";
            string sTaskTypeStructureHook = XmlParser.GetFirstItemByTag(node, "task_type_structure_hook");
            // The assessment flag comes from the structure hook text, not from TaskTypeId.
            td.IsAssessmentTask = sTaskTypeStructureHook == "bookings.attend_site.assessment";
            td.TaskStatus = SafeIntParse(XmlParser.GetFirstItemByTag(node, "task_status"));
            string sChargeable = XmlParser.GetFirstItemByTag(node, "chargeable");
            td.IsChargeable = sChargeable == "1";
            td.JobStartTime = XmlParser.GetFirstItemByTag(node, "job_start_time");
            td.JobDetail = XmlParser.GetFirstItemByTag(node, "diary_job_detail");
            // New records always start as not downloaded.
            td.DownloadState = DownloadStatus.NOTDOWNLOADED;
            return td;
        }

        /// <summary>
        /// TryParse sets the out value to 0 on failure, so null, empty, non-numeric and
        /// out-of-range input all give 0. For example, "42" gives 42 and "abc" gives 0.
        /// </summary>
        private static int SafeIntParse(string sValue)
        {
            int.TryParse(sValue, out int iValue);
            return iValue;
        }

        #region Properties

        /// <summary>
        /// External to allow for multiple tasks on a per-day view
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        /// <summary>
        /// Date of the task
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// End date of the task. N/A for SYMETRO task
        /// </summary>
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Property name
        /// </summary>
        [MaxLength(50)]
        public string PropertyName { get; set; }
        /// <summary>
        /// Property address field 1
        /// </summary>
        public string PropertyAddress1 { get; set; }
        /// <summary>
        /// Property address field 2
        /// </summary>
        public string PropertyAddress2 { get; set; }
        /// <summary>
        /// Property town or city
        /// </summary>
        public string PropertyTown { get; set; }
        /// <summary>
        /// Country of the property
        /// </summary>
        public string PropertyCountry { get; set; }
        /// <summary>
        /// Property post code
        /// </summary>
        public string PropertyPostcode { get; set; }
        /// <summary>
        /// Owner of the property
        /// </summary>
        public string PropertyOwner { get; set; }
        /// <summary>
        /// Client company name
        /// </summary>
        public string ClientCompanyName { get; set; }
        /// <summary>
        /// Client employee name
        /// </summary>
        public string ClientEmployeeName { get; set; }
        /// <summary>
        /// Client employee email
        /// </summary>
        public string ClientEmployeeEmail { get; set; }
        /// <summary>
        /// Client employee telephone
        /// </summary>
        public string ClientEmployeePhone { get; set; }
        /// <summary>
        /// Client employee mobile
        /// </summary>
        public string ClientEmployeeMobile { get; set; }

        [Indexed]
        /// <summary>
        /// Lookup table key for task type
        /// </summary>
        public int TaskTypeId { get; set; }
        [Indexed]
        /// <summary>
        /// Lookup table key for task parent ID
        /// </summary>
        public int TaskParentId { get; set; }
        [Indexed]
        /// <summary>
        /// External key for assessment data if "TaskTypeId" indicates this is an assessment task
        /// </summary>
        public int AssessmentId { get; set; }
        /// <summary>
        /// Encoded color for the task as system might recognise as an assessment even if not a site assessment.
        /// Formatted as RGB A.
        /// </summary>
        public string TaskColour { get; set; }
        /// <summary>
        /// Status of the assessment (Complete, Draft, Late, Upcoming)
        /// </summary>
        public string AssessmentStatus { get; set; }
        /// <summary>
        /// Is this task tentative?
        /// </summary>
        public bool IsTentative { get; set; }
        /// <summary>
        /// Is this an assessment task? Determined by the task hook rather than the task ID.
        /// </summary>
        public bool IsAssessmentTask { get; set; }
        /// <summary>
        /// Status of the task 0 = pending, 1 = complete.
        /// </summary>
        public int TaskStatus { get; set; }
        /// <summary>
        /// Is this task chargeable
        /// </summary>
        public bool IsChargeable { get; set; }
        /// <summary>
        /// Advised time for the task
        /// </summary>
        public string JobStartTime { get; set; }
        /// <summary>
        /// Job details for the task
        /// </summary>
        public string JobDetail { get; set; }
        /// <summary>
        /// Progress percentage of the Task being downloaded
        /// </summary>
        public int ProgressPC { get; set; }


        public DownloadStatus DownloadState { get; set; }

        /// <summary>
        /// Each get runs a blocking database lookup. Any failure, including no matching row,
        /// returns null.
        /// </summary>
        public TaskType LinkTaskType
        {
            get
            {
                try
                {
                    return DatabaseInterface.Database.FindAsync<TaskType>(TaskTypeId).Result;
                }
                catch
                {
                    return null;
                }
            }
        }

        public TaskType LinkTaskParent
        {
            get
            {
                try
                {
                    return DatabaseInterface.Database.FindAsync<TaskType>(TaskParentId).Result;
                }
                catch
                {
                    return null;
                }
            }
        }

        public Assessment LinkAssessment
        {
            get
            {
                try
                {
                    return DatabaseInterface.Database.FindAsync<Assessment>(AssessmentId).Result;
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion

        #endregion


        /// <summary>
        /// Name of the XML element whose records CreateRecord parses.
        /// </summary>
        public static string XmlTag()
        {
            return "CalendarTaskList";
        }

        /// <summary>
        /// A non-TaskDetails argument compares as equal (0) rather than throwing. Tasks with the
        /// same StartDate have no further ordering.
        /// </summary>
        public int CompareTo(object obj)
        {
            if(!(obj is TaskDetails))
            {
                return 0;
            }
            return DateTime.Compare(this.StartDate, (obj as TaskDetails).StartDate);
        }

        /// <summary>
        /// Two instances with the same Id are equal even when every other field differs.
        /// GetHashCode returns Id so it stays consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TaskDetails))
            {
                return false;
            }
            return this.Id == (obj as TaskDetails).Id;
        }
        public override int GetHashCode()
        {
            return this.Id;
        }



        private TaskDownloader m_downloader;
        private TaskUploader m_uploader;

    }

    /// <summary>
    /// Lookup row for task types, referenced by TaskTypeId and TaskParentId.
    /// </summary>
    public class TaskType
    {
        #region Data Access

        /// <summary>
        /// Unlike TaskDetails, this does no existing-row check. A missing or non-numeric id throws.
        /// </summary>
        public static object CreateRecord(XmlNode node)
        {
            TaskType tt = new TaskType();

            tt.Id = int.Parse(XmlParser.GetFirstItemByTag(node, "id"));
            tt.Name = XmlParser.GetFirstItemByTag(node, "name");
            return tt;
        }

        #endregion

        #region Properties
        [PrimaryKey]
        public int Id { get; set; }
        [MaxLength(70)]
        public string Name { get; set; }
        #endregion

        public static string XmlTag()
        {
            return "TaskType";
        }

    }

}
