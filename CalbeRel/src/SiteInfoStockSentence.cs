/*
 * Stores site information stock sentences, either read from XML with the ids given there or
 * created locally with negative ids. CreateRecord parses a node. CreateRecordWithAssessment does
 * the same and also inserts a SiteInfoStockSentenceMapping row for the assessment. CreateNewRecord
 * hands out a fresh negative id for a custom sentence. GetJsonStringNewObjects picks out every
 * sentence with a negative id and serialises them under SiteInfoSentenceList, keyed by that id.
 */
using System.Xml;
using System.Collections.Generic;
using System.Runtime;
using Android.Runtime;
using DatabaseUtility;
using SQLite;
using System.Json;

namespace CalbeRel
{
    public class SiteInfoStockSentence : ObservableTable<SiteInfoStockSentence>
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int ReportFieldId { get; set; }
        public string DetailHtml { get; set; }
        public string Status { get; set; }
        public int ClientCompanyId { get; set; }
        public bool IsGlobal { get; set; }

        public const string XmlTag = "SiteInformationStockSentence";

        /// <summary>
        /// Shared by all calls in the process and only ever decremented. It starts again at 0
        /// whenever the process starts, so CreateNewRecord checks the database for each candidate
        /// id.
        /// </summary>
        private static int m_iNewPrimaryKeyIdValue = 0;

        public static SiteInfoStockSentence CreateNewRecord()
        {
            SiteInfoStockSentence match;
            // Steps down until it finds an id with no stored row. Starting from 0, it tries -1; if
            // -1 exists it tries -2, and returns -2 if that is free. The new sentence is not
            // inserted here.
            do
            {
                --m_iNewPrimaryKeyIdValue;
                match = DatabaseInterface.Database.FindAsync<SiteInfoStockSentence>(m_iNewPrimaryKeyIdValue).Result;
            }
            while (match != null);

            return new SiteInfoStockSentence
            {
                Id = m_iNewPrimaryKeyIdValue,
                Status = "Custom",
                IsGlobal = false,
                ClientCompanyId = 0
            };
        }

        public static object CreateRecord(XmlNode node)
        {
            var record = new SiteInfoStockSentence();


            var id = XmlParser.GetFirstItemByTag(node, "id");
            // The id has no fallback: int.Parse throws if it is missing or not an integer.
            record.Id = int.Parse(id);

            var reportFieldIdString = XmlParser.GetFirstItemByTag(node, "report_field_id");
            // A null or empty report_field_id gives -1, and a null or empty client_company_id
            // below gives 0. Non-numeric text in either still throws.
            record.ReportFieldId = string.IsNullOrEmpty(reportFieldIdString) ? -1 : int.Parse(reportFieldIdString);

            record.DetailHtml = XmlParser.GetFirstItemByTag(node, "detail");

            record.Status = XmlParser.GetFirstItemByTag(node, "status");

            var clientCompanyIdString = XmlParser.GetFirstItemByTag(node, "client_company_id");
            record.ClientCompanyId = string.IsNullOrEmpty(clientCompanyIdString) ? 0 : int.Parse(clientCompanyIdString);

            // Only the exact text 1 marks the sentence as global.
            record.IsGlobal = XmlParser.GetFirstItemByTag(node, "global") == "1";

            return record;
        }

        public static object CreateRecordWithAssessment(XmlNode node, int assessmentId)
        {
            var ss = (SiteInfoStockSentence)CreateRecord(node);

            SiteInfoStockSentenceMapping.CreateRecord(ss.Id, assessmentId);

            return ss;
        }

        // Returns null if there are no new site information sentences created by the user
        public static string GetJsonStringNewObjects(DatabaseUtility.SQLiteAsyncConnection dbConnection)
        {
            // Loads the whole table and filters it in memory, blocking on .Result.
            List<SiteInfoStockSentence> allSentences = dbConnection.Table<SiteInfoStockSentence>().ToListAsync().Result;
            List<SiteInfoStockSentence> newSentences = new List<SiteInfoStockSentence>();
            foreach (var sentence in allSentences)
                if (sentence.Id < 0)
                {
                    newSentences.Add(sentence);
                }

            return GetJsonStringSpecificObjects(newSentences);
        }

        private static string GetJsonStringSpecificObjects(List<SiteInfoStockSentence> sentenceList)
        {
            if (sentenceList.Count == 0)
            {
                return null;
            }

            JsonObject root = new JsonObject();
            JsonObject allSentences = new JsonObject();
            foreach (SiteInfoStockSentence sentence in sentenceList)
            {
                JsonObject record = new JsonObject();
                // ReportFieldId is sent as a number, while global is sent as the string 1 or 0.
                // Each record is keyed by its id as text, for example -2.
                record.Add("fieldId", sentence.ReportFieldId);
                record.Add("detail", sentence.DetailHtml);
                record.Add("status", sentence.Status);
                record.Add("global", sentence.IsGlobal ? "1" : "0");
                allSentences.Add(sentence.Id.ToString(), record);
            }

            root.Add("SiteInfoSentenceList", allSentences);

            return root.ToString();
        }

        public override string ToString()
        {
            return $"[SiteInfoStockSentence: \nfieldId={ReportFieldId}\nsentence={DetailHtml}\nstatus={Status}\nisGlobal={(IsGlobal ? "YES" : "NO")}]";
        }

    }
}
