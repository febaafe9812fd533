/*
 * Builds ReportControl rows for a SQLite table, either read from server XML nodes by CreateRecord
 * or made locally by CreateNewRecord with a negative id that no stored row uses yet. Rows are
 * exported as JSON objects keyed by Id, nested under a "ReportControl" property.
 * GetJsonStringAllObjectsAsync selects the rows of one assessment and passes them to
 * GetJsonStringSpecificObjects. CompareTo lets lists of controls be sorted by Code.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DatabaseUtility;
using SQLite;

namespace CalbeRel {
    /// <summary>
    /// Class to represent a control from generated report.
    /// </summary>
    public class ReportControl : ObservableTable<ReportControl>, System.IComparable
    {
		/// <summary>
		/// Shared by every CreateNewRecord call in the process and only ever decremented, so the
		/// first candidate id is -1.
		/// </summary>
		static int m_iNewPKValue = 0;

		[PrimaryKey]
		public int Id {get; set;}
        public int ControlId { get; set; }
        public int AssessmentId { get; set; }
        [MaxLength(30)]
        public string Status { get; set; } // Verified, Unverified, Undetermined.
        [MaxLength(15)]
        public string Code { get; set; }
        public string DetailHtml { get; set; }
        public bool Included { get; set; }
        public bool Custom { get; set; }
        public int PositiveCount { get; set; }
        public int NegativeCount { get; set; }

		/// <summary>
		/// Static function to standardize creation of new assessment record.
		/// </summary>
		/// <returns></returns>
		public static ReportControl CreateNewRecord( )
		{
			ReportControl record;
			do
			{
				// Decrementing before each lookup moves to the next candidate, and the loop
				// repeats while that id is already stored; for example, if -1 and -2 exist, the
				// new record gets -3. The .Result call blocks until each lookup completes.
				--m_iNewPKValue;
				record = DatabaseInterface.Database.FindAsync<ReportControl>(m_iNewPKValue).Result;
			}
			while (record != null);

			record = new ReportControl();
			record.Id = m_iNewPKValue;
			// The ids produced by this loop are negative, so ControlId comes out as 0 for a new
			// record.
			record.ControlId = (m_iNewPKValue < 0) ? 0 : m_iNewPKValue;
			// Negating the id gives a positive suffix, so id -3 yields the code "TEMP3".
			record.Code = "TEMP"+((-m_iNewPKValue).ToString()); // code should not be null
            record.Status = "Unverified";
            record.Custom = true;
            record.PositiveCount = 0;
            record.NegativeCount = 0;
            return record;
		}

		/// <summary>
		/// Data object reader
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static object CreateRecord( System.Xml.XmlNode node )
		{
			ReportControl control = new ReportControl();

			// int.Parse throws if the tag text is not an integer, so a node with a bad id,
			// control_id or assessment_id aborts the read.
			control.Id = int.Parse( DatabaseUtility.XmlParser.GetFirstItemByTag( node, "id" ) );
			control.ControlId = int.Parse( DatabaseUtility.XmlParser.GetFirstItemByTag( node, "control_id" ) );
			control.AssessmentId = int.Parse( DatabaseUtility.XmlParser.GetFirstItemByTag( node, "assessment_id" ) );
			control.Status = DatabaseUtility.XmlParser.GetFirstItemByTag( node, "status" );
            control.Code = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "code");
            control.DetailHtml = DatabaseUtility.XmlParser.GetFirstItemByTag( node, "detail" );
			// Only the exact text "1" counts as true; any other value, such as "true", gives
			// false.
			control.Included = DatabaseUtility.XmlParser.GetFirstItemByTag( node, "included" ) == "1";
			control.Custom = DatabaseUtility.XmlParser.GetFirstItemByTag( node, "custom" ) == "1";
            // The XML carries no counts, so both start at zero.
            control.PositiveCount = 0;
            control.NegativeCount = 0;
            return control;
		}

		/// <summary>
		/// Get name of tag in server xml database.
		/// </summary>
		/// <returns></returns>
		public static string XmlTag()
		{
			return "ReportControl";
		}

        /// <summary>
        /// Async function with sqlite database.
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="iAssessmentId"></param>
        /// <returns></returns>
        public static async Task<string> GetJsonStringAllObjectsAsync( DatabaseUtility.SQLiteAsyncConnection dbConnection, int iAssessmentId )
        {
            var lstReportControls = await dbConnection.Table<ReportControl>().Where(rc => rc.AssessmentId == iAssessmentId).ToListAsync();
            return GetJsonStringSpecificObjects(lstReportControls);
        }

        /// <summary>
        /// Do create the json string.
        /// </summary>
        /// <param name="lstReportControls"></param>
        /// <returns></returns>
        public static string GetJsonStringSpecificObjects(List<ReportControl> lstReportControls)
        {
            // An empty list still yields a ReportControl property, holding an empty object.
            JsonObject jsonObjectReportControls = new JsonObject();
            JsonObject jsonObjectControls = new JsonObject();

            foreach (var rc in lstReportControls)
            {
                JsonObject jsonObjectControl = new JsonObject();
                jsonObjectControl.Add("code", rc.Code);
                // AssessmentId, PositiveCount and NegativeCount are not written to the JSON.
                jsonObjectControl.Add("controlid", rc.ControlId);
                jsonObjectControl.Add("detail", rc.DetailHtml);
                jsonObjectControl.Add("status", rc.Status);
                // Booleans are written as 1 or 0, the same form CreateRecord reads back.
                jsonObjectControl.Add("included", rc.Included ? 1 : 0);
                jsonObjectControl.Add("custom", rc.Custom ? 1 : 0);
                // Each control is keyed by its Id as a string, so ids must be distinct within the
                // list.
                jsonObjectControls.Add(rc.Id.ToString(), jsonObjectControl);
            }
            jsonObjectReportControls.Add("ReportControl", jsonObjectControls);
            return jsonObjectReportControls.ToString();
        }

        /// <summary>
        /// Compares by code.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            ReportControl rc2 = obj as ReportControl;
            // A null argument, or one that is not a ReportControl, compares as equal.
            if (rc2 == null) return 0;
            return (Code.CompareTo(rc2.Code));
        }
    }

}
