/*
 * Represents a stock sentence row tied to a control code and a client, holding HTML detail and a
 * positive flag. Rows come from XML through CreateRecord or are made locally by CreateNewRecord
 * with an unused negative Id. GetJsonStringNewObjects picks out the locally made rows whose code
 * does not start with "TEMP". It passes them to GetJsonStringSpecificObjects, which builds one
 * JSON object keyed by Id under ControlSentenceList.
 */
using System.Xml;
using SQLite;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Json;
using DatabaseUtility;

namespace CalbeRel
{
    public class StockSentence : ObservableTable<StockSentence>
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string ClientName { get; set; }
        public string ControlCode { get; set; }
        public string DetailHtml { get; set; }
        public bool IsPositive { get; set; }

        /// <summary>
        /// Decremented across calls for the life of the process, so locally made sentences get
        /// negative Ids, which GetJsonStringNewObjects treats as new.
        /// </summary>
        private static int m_iNewPKValue = 0;

        public static StockSentence CreateNewRecord()
        {
            StockSentence item;
            do
            {
                m_iNewPKValue--;
                item = DatabaseInterface.Database.FindAsync<StockSentence>(m_iNewPKValue).Result;
            } while (item != null);  // continue to decrement until we find a key not in use

            // The loop ends with item null, so a fresh object is built with the first free
            // negative key; it is returned without being stored.
            item = new StockSentence();
            item.Id = m_iNewPKValue;

            return item;
        }

        public static object CreateRecord(XmlNode node)
        {
            StockSentence sentence = new StockSentence();
            sentence.Id = int.Parse(DatabaseUtility.XmlParser.GetFirstItemByTag(node, "id"));
            string sClientId = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "client_company_id");
            // A missing or empty client id becomes 0, while non-numeric text makes int.Parse
            // throw.
            sentence.ClientId = string.IsNullOrEmpty(sClientId) ? 0 : int.Parse(sClientId);
            string sClientName = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "client_company_name");
            sentence.ClientName = string.IsNullOrEmpty(sClientName) ? "Not Available" : sClientName;
            sentence.ControlCode = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "code");
            sentence.DetailHtml = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "detail");
            // Only the exact text "1" marks a sentence as positive; "true", "0" or an empty value
            // give false.
            sentence.IsPositive = DatabaseUtility.XmlParser.GetFirstItemByTag(node, "is_positive") == "1";
            return sentence;
        }

        public static string XmlTag()
        {
            return "ControlSentenceList";
        }

        public static string GetJsonStringNewObjects(DatabaseUtility.SQLiteAsyncConnection dbConnection)
        {
            // Every row in the table is read, with the query waited on synchronously through
            // Result.
            List<StockSentence> lstSend = dbConnection.Table<StockSentence>().ToListAsync().Result;
            List<StockSentence> lstConfirmedNew = new List<StockSentence>();

            foreach(StockSentence sentence in lstSend)
            {
                // Only negative Ids count as new, and codes starting with TEMP are held back: Id
                // -3 with code ABC is sent, Id -4 with code TEMP1 is skipped, and Id 12 is
                // skipped.
                if ((sentence.Id < 0) && (false == sentence.ControlCode.StartsWith("TEMP")))
                    lstConfirmedNew.Add(sentence);
            }

            return GetJsonStringSpecificObjects(lstConfirmedNew);
        }

        public static string GetJsonStringSpecificObjects(List<StockSentence> lstSentences)
        {
            // An empty list gives null rather than an empty JSON object.
            if (lstSentences.Count == 0)
                return null;

            JsonObject jsonTop = new JsonObject();
            JsonObject jsonSentences = new JsonObject();

            foreach (StockSentence sentence in lstSentences)
            {
                JsonObject newSentence = new JsonObject();
                newSentence.Add("code", sentence.ControlCode);
                newSentence.Add("detail", sentence.DetailHtml);
                newSentence.Add("positive", (sentence.IsPositive) ? "1" : "0");
                // Each entry is keyed by the Id as text, giving for example
                // {"ControlSentenceList":{"-3":{"code":"ABC","detail":"...","positive":"1"}}}.
                jsonSentences.Add(sentence.Id.ToString(), newSentence);
            }

            jsonTop.Add("ControlSentenceList", jsonSentences);
            return jsonTop.ToString();
        }

        public override string ToString()
        {
            return string.Format("[StockSentence: \ncontrolCode={0}\nclientID={1}\nclientName={2}\nsentence={3}\nisPositive={4}", ControlCode, ClientId, ClientName, DetailHtml, IsPositive ? "YES" : "NO");
        }
    }
}
