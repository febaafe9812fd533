/*
 * Records the id of a stock sentence field to exclude, taken from an XML node's text. CreateRecord
 * inserts the record immediately and returns it.
 */
using System;
using System.Xml;
using DatabaseUtility;
using SQLite;

namespace CalbeRel
{
    public class ExcludedStockSentenceField : ObservableTable<ExcludedStockSentenceField>
    {
        [PrimaryKey]
        public int Id { get; set; }

        public static object CreateRecord(XmlNode node)
        {
            // Int32.Parse throws if the text is not an integer, before anything is inserted.
            var excludedField = new ExcludedStockSentenceField
            {
                Id = Int32.Parse(node.InnerText)
            };

            DatabaseInterface.InsertRecord(excludedField);

            return excludedField;
        }

        public static string XmlTag()
        {
            return "rows";
        }
    }
}
