/*
 * Stores report answers as SQLite rows keyed by an auto-incremented id and serialises them to
 * JSON. The rows come either from a query for all visible rows of one assessment or from a list
 * the caller supplies, and the query path hands its results to the list serialiser.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseUtility;
using SQLite;
using System.Json;
using System.Linq;

namespace CalbeRel
{
    /// <summary>
    /// Class representing an answer stored for a field of an assessment report
    /// </summary>
    public class ReportData : ObservableTable<ReportData>
    {
        [PrimaryKey, AutoIncrement]
        public int InternalId { get; set; }

        public int AssessmentId { get; set; }
        [MaxLength(40)]
        public string Field { get; set; }
        public string Value { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Rows with this set are left out of the per-assessment JSON export.
        /// </summary>
        public bool IsHidden { get; set; }

        public static async Task<string> GetJsonStringAllObjectsAsync(DatabaseUtility.SQLiteAsyncConnection dbConnection, int iAssessmentId)
        {
            //Get objects from table
            List<ReportData> lstReportData = await dbConnection.Table<ReportData>()
                                                                        .Where(rd => rd.AssessmentId == iAssessmentId && rd.IsHidden == false)
                                                                        .ToListAsync();

            //Stop if no data was found
            if (lstReportData.Count == 0)
            {
                // Null, not an empty JSON object, signals that the assessment has no visible
                // answers.
                return null;
            }

            //return string
            return GetJsonStringSpecificObjects(lstReportData);
        }


        /// <summary>
        /// Produces {"ReportData": {"&lt;InternalId&gt;": {"data", "field", "value"}}}; e.g. a row
        /// with InternalId 7 becomes the entry keyed "7". An empty list yields an empty inner
        /// object.
        /// </summary>
        public static string GetJsonStringSpecificObjects(List<ReportData> lstReportData)
        {
            JsonObject outerJSONObject = new JsonObject();
            JsonObject innerJSONObject = new JsonObject();

            foreach (ReportData rd in lstReportData)
            {
                JsonObject jsrd = new JsonObject();
                jsrd.Add("data", rd.Data);
                jsrd.Add("field", rd.Field);
                jsrd.Add("value", rd.Value);

                innerJSONObject.Add(rd.InternalId.ToString(), jsrd);
            }

            outerJSONObject.Add("ReportData", innerJSONObject);

            return outerJSONObject.ToString();
        }
    }
}
