/*
 * Describes one named data table that belongs to an assessment. It is built from an XML node whose
 * name and key children fill TableName and Key. JointDataTable reads these rows for each
 * assessment. It uses TableName to gather the table's data and Key as the property name in the
 * exported JSON.
 */
using System.Runtime;
using DatabaseUtility;
using SQLite;
using System.Xml;

namespace CalbeRel
{
    public class DataTableNames : ObservableTable<DataTableNames>
    {
        /// <summary>
        /// Stored in a column named _id and assigned by SQLite on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }
        public string TableName { get; set; }
        public string Key { get; set; }
        public int AssessmentId { get; set; }

        public static object CreateRecord(XmlNode node, int assessmentId)
        {


            var record = new DataTableNames()
            {
                AssessmentId = assessmentId,
                TableName = XmlParser.GetFirstItemByTag(node, "name"),
                Key = XmlParser.GetFirstItemByTag(node, "key"),
            };

            return record;
        }

        private static int SafeIntParse(string sValue)
        {
            int result;
            int.TryParse(sValue, out result);
            return result;
        }

        public static string XmlTag()
        {
            return "table_names";
        }

    }
}
