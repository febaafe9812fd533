/*
 * ReportObservation is a SQLite-mapped observation record for an assessment and report control,
 * holding problem, solution, comments, priority and resolution details. Attachments live in three
 * comma-separated strings of AssessmentFile ids, which instance helpers turn into file lists by
 * database lookups and back again. CreateRecord builds records from XML and also fills a static
 * index from file id to observation ids, which lasts until ClearFileLinks empties it. New unsaved
 * records take descending negative keys from a static counter. Observations are serialized to JSON
 * keyed by their id.
 */
using System;
using System.Collections.Generic;
using DatabaseUtility;
using SQLite;
using System.Linq;
using System.Linq.Expressions;

namespace CalbeRel
{
    public class ReportObservation : ObservableTable<ReportObservation>
    {
        /// <summary>
        /// Static index from file id to the ids of observations that reference it. It is shared by
        /// every instance, filled only by AddFileLinks during CreateRecord, read by
        /// ObservationsByFile and emptied only by ClearFileLinks. Importing the same observation
        /// twice lists it twice.
        /// </summary>
        static Dictionary<int, List<int>> m_fileObservations = new Dictionary<int, List<int>>();

        /// <summary>
        /// Last negative key handed out by CreateNewRecord. It is process-wide and starts at 0, so
        /// the first key tried is -1.
        /// </summary>
        static int m_iNewPKValue = 0;

        [PrimaryKey]
        public int Id { get; set; }
        public int AssessmentId { get; set; }
        public int ControlId { get; set; }
        public int ReportControlId { get; set; }
        public string Type { get; set; }
        public string Problem { get; set; }
        public string ProblemFile { get; set; }
        public string Solution { get; set; }
        public string SolutionFile { get; set; }
        public int ActionPriorityId { get; set; }
        public int ActionPeriod { get; set; }
        public string Comments { get; set; }
        public string CommentsFile { get; set; }
        /// <summary>
        /// The constructor defaults this to 1, and CreateRecord then replaces it with the parsed
        /// XML value.
        /// </summary>
        public int Publish { get; set; }
        public int Resolved { get; set; }
        public string Resolution { get; set; }
        public string Opportunity { get; set; }
        /// <summary>
        /// Neither CreateRecord nor the JSON output reads or writes this property or
        /// ControlVerified.
        /// </summary>
        public string PreviousPriorityName { get; set; }
        public bool ControlVerified { get; set; }

        public ReportObservation()
        {
            Publish = 1;
        }

        public ReportControl LinkReportControl
        {
            get
            {
                try
                {
                    // Blocks on the async lookup. A failed lookup is caught, so callers get null
                    // both when the row is absent and when the query throws.
                    return DatabaseInterface.Database.FindAsync<ReportControl>(this.ReportControlId).Result;
                }
                catch
                {
                    return null;
                }
            }
        }

        public List<AssessmentFile> GetProblemFiles()
        {
            return this.ParseFileField(this.ProblemFile);
        }

        public void UpdateProblemFiles(List<AssessmentFile> lstFiles)
        {
            ProblemFile = this.CreateFileField(lstFiles);
        }

        public List<AssessmentFile> GetSolutionFiles()
        {
            return this.ParseFileField(this.SolutionFile);
        }

        public void UpdateSolutionFiles(List<AssessmentFile> lstFiles)
        {
            SolutionFile = this.CreateFileField(lstFiles);
        }

        public List<AssessmentFile> GetCommentsFiles()
        {
            return this.ParseFileField(this.CommentsFile);
        }

        public void UpdateCommentsFiles(List<AssessmentFile> lstFiles)
        {
            CommentsFile = this.CreateFileField(lstFiles);
        }

        /// <summary>
        /// Empty entries are removed by the split. An entry that fails Int32.Parse, or whose lookup
        /// throws, is skipped by the empty catch, and ids with no row are dropped. For example,
        /// "3,,x,7" yields the files with ids 3 and 7 that exist.
        /// </summary>
        private List<AssessmentFile> ParseFileField(string sFileIDs)
        {
            if (sFileIDs == null)
            {
                return new List<AssessmentFile>();
            }

            char[] cSeperator = { ',' };
            string[] sFileIDSplit = sFileIDs.Split(cSeperator, StringSplitOptions.RemoveEmptyEntries);
            List<AssessmentFile> lstFiles = new List<AssessmentFile>();

            foreach (string sFileID in sFileIDSplit)
            {
                try
                {
                    int iID = Int32.Parse(sFileID);
                    AssessmentFile file = DatabaseInterface.Database.FindAsync<AssessmentFile>(iID).Result;

                    if (file != null)
                    {
                        lstFiles.Add(file);
                    }
                }
                catch { }
            }
            
            return lstFiles;
        }

        /// <summary>
        /// Builds the comma-separated id string read by ParseFileField. An empty list gives an
        /// empty string, not null.
        /// </summary>
        private string CreateFileField(List<AssessmentFile> lstFiles)
        {
            string sFileField = string.Empty;

            if (lstFiles.Count == 0)
            {
                return sFileField;
            }

            foreach (AssessmentFile file in lstFiles)
            {
                sFileField = sFileField + file.Id.ToString() + ",";
            }

            // Each id is followed by a comma, so the trailing one is cut off; ids 4 and 9 become
            // "4,9," and then "4,9". The empty-list return above keeps this Substring from getting
            // a length of -1.
            sFileField = sFileField.Substring(0, sFileField.Length - 1);
            return sFileField;
        }

        /// <summary>
        /// Probes the database with ever lower negative keys until one has no row, then returns an
        /// instance that is not yet inserted. For example, with the counter at 0 and -1 already
        /// stored, -1 is skipped and -2 is returned, leaving the counter at -2 for the next call.
        /// </summary>
        public static ReportObservation CreateNewRecord()
        {
            ReportObservation observation;
            do
            {
                m_iNewPKValue--;
                observation = DatabaseInterface.Database.FindAsync<ReportObservation>(m_iNewPKValue).Result;
            } while (observation != null);
            ReportObservation newObservation = new ReportObservation();
            newObservation.Id = m_iNewPKValue;
            return newObservation;
        }

        /// <summary>
        /// Every field is read from child tags of the node, and Publish overrides the constructor
        /// default. PreviousPriorityName and ControlVerified keep their defaults.
        /// </summary>
        public static object CreateRecord(System.Xml.XmlNode node)
        {
            ReportObservation observation = new ReportObservation();

            observation.Id = SafeParseInt(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "id"));
            observation.AssessmentId = SafeParseInt(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "assessment_id"));
            observation.ControlId = SafeParseInt(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "control_id"));
            observation.ReportControlId = SafeParseInt(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "report_control_id"));
            observation.Type = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "type");
            observation.Problem = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "problem");
            observation.ProblemFile = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "problem_file");
            observation.Solution = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "solution");
            observation.SolutionFile = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "solution_file");
            observation.ActionPriorityId = SafeParseInt(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "action_priority_id"));
            observation.ActionPeriod = SafeParseInt(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "action_period"));
            observation.Comments = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "comments");
            observation.CommentsFile = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "comments_file");
            observation.Publish = SafeParseInt(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "publish"));
            observation.Resolved = SafeParseInt(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "resolved"));
            observation.Resolution = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "resolution");
            observation.Opportunity = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "opportunity");

            // Links are registered under the id read from XML, so ObservationsByFile reports
            // imported ids.
            AddFileLinks(observation.Id, observation.ProblemFile);
            AddFileLinks(observation.Id, observation.SolutionFile);
            AddFileLinks(observation.Id, observation.CommentsFile);

            return observation;
        }

        public static void ClearFileLinks()
        {
            m_fileObservations.Clear();
        }

        /// <summary>
        /// Unlike ParseFileField, this keeps empty pieces and does not catch errors, so an empty or
        /// non-numeric entry makes Convert.ToInt32 throw out of CreateRecord. Because ToList runs
        /// before ForEach, no id from that string is added in that case.
        /// </summary>
        private static void AddFileLinks(int observationId, string fileIds)
        {
            if (string.IsNullOrEmpty(fileIds)) return;

            var ids = fileIds.Split(',').Select(id => Convert.ToInt32(id)).ToList();
            ids.ForEach(id =>
            {
                if (!m_fileObservations.ContainsKey(id))
                {
                    m_fileObservations.Add(id, new List<int>());
                }
                m_fileObservations[id].Add(observationId);
            });
        }

        /// <summary>
        /// Returns null for a file no observation references; otherwise the observation ids in
        /// insertion order, e.g. "12,30" for file 5 listed by observations 12 and 30.
        /// </summary>
        public static string ObservationsByFile(int fileId)
        {
            if (!m_fileObservations.ContainsKey(fileId)) return null;

            return string.Join(",",
                m_fileObservations[fileId]
                    .Select(observationId => observationId.ToString())
                    .ToArray());
        }

        /// <summary>
        /// Replaces every occurrence of iOldPK with iNewPK, keeps other numeric ids in order and
        /// drops non-numeric entries. For example, "3,-2,7" with old key -2 and new key 15 becomes
        /// "3,15,7". Null input comes back as an empty string.
        /// </summary>
        private string UpdatePKs(string sFileIDs, int iOldPK, int iNewPK)
        {
            if (sFileIDs == null || sFileIDs.Length == 0)
            {
                return string.Empty;
            }

            char[] cSeperator = { ',' };
            string[] sSplitString = sFileIDs.Split(cSeperator, StringSplitOptions.RemoveEmptyEntries);
            int iFileId;
            string sNewIds = string.Empty;

            foreach (string sFileId in sSplitString)
            {
                if (Int32.TryParse(sFileId, out iFileId))
                {
                    if (iFileId == iOldPK)
                    {
                        sNewIds += iNewPK.ToString();
                    }
                    else
                    {
                        sNewIds += iFileId.ToString();
                    }
                    sNewIds += ",";
                }
            }

            return sNewIds.Substring(0, sNewIds.Length - 1);
        }

        /// <summary>
        /// Rewrites all three attachment fields in memory only; the caller must save the record for
        /// the change to persist.
        /// </summary>
        public void UpdateAssessmentFilePKs(int iOldPK, int iNewPK)
        {
            this.ProblemFile = this.UpdatePKs(this.ProblemFile, iOldPK, iNewPK);
            this.SolutionFile = this.UpdatePKs(this.SolutionFile, iOldPK, iNewPK);
            this.CommentsFile = this.UpdatePKs(this.CommentsFile, iOldPK, iNewPK);
        }

        public static string XmlTag()
        {
            return "ReportObservation";
        }

        /// <summary>
        /// Returns null rather than an empty JSON object when the assessment has no observations.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> GetJsonStringAllObjectsAsync(DatabaseUtility.SQLiteAsyncConnection dbConnection, int iAssessmentId)
        {
            List<ReportObservation> lstReportObservations = await dbConnection.Table<ReportObservation>().Where(obs => obs.AssessmentId == iAssessmentId).ToListAsync();
            if (lstReportObservations.Count == 0)
            {
                return null;
            }

            return GetJsonStringSpecificObjects(lstReportObservations);
        }

        /// <summary>
        /// Produces {"ReportObservations": {"&lt;id&gt;": {...}}}. Each observation's id appears
        /// only as its key, and AssessmentId is not written. Attachment fields are passed through
        /// as their raw comma-separated strings.
        /// </summary>
        public static string GetJsonStringSpecificObjects(List<ReportObservation> lstReportObservations)
        {
            var jsonGatheringObservations = new System.Json.JsonObject();
            var jsonObservations = new System.Json.JsonObject();

            foreach (ReportObservation observation in lstReportObservations)
            {
                var jsonObservation = new System.Json.JsonObject();
                jsonObservation.Add("controlid", observation.ControlId);
                jsonObservation.Add("reportcontrolid", observation.ReportControlId);
                jsonObservation.Add("type", observation.Type);
                jsonObservation.Add("problem", observation.Problem);
                jsonObservation.Add("problemfiles", observation.ProblemFile);
                jsonObservation.Add("solution", observation.Solution);
                jsonObservation.Add("solutionfiles", observation.SolutionFile);
                jsonObservation.Add("actionpriorityid", observation.ActionPriorityId);
                jsonObservation.Add("actionperiod", observation.ActionPeriod);
                jsonObservation.Add("comments", observation.Comments);
                jsonObservation.Add("commentsfiles", observation.CommentsFile);
                // Publish and Resolved are written as strings, while the other integer fields are
                // written as JSON numbers.
                jsonObservation.Add("publishinpdf", observation.Publish.ToString());
                jsonObservation.Add("resolved", observation.Resolved.ToString());
                jsonObservation.Add("resolution", observation.Resolution);
                jsonObservation.Add("commercialopportunity", observation.Opportunity);

                jsonObservations.Add(observation.Id.ToString(), jsonObservation);
            }
            jsonGatheringObservations.Add("ReportObservations", jsonObservations);

            return jsonGatheringObservations.ToString();
        }
    }
}
