/*
 * Defines one field of a data table for an assessment, parsed from an XML field node. CreateRecord
 * reads id, type, name, display name, max length, column and order, parsing numbers through
 * SafeIntParse. It then stamps the record with the assessment, table name and reference key passed
 * in. JointDataTable joins these definitions to DataTablesData by FieldId and counts them per
 * table to know how many values make up one row.
 */
using System.Xml;
using System.Runtime;
using DatabaseUtility;
using Android.Runtime;
using SQLite;

namespace CalbeRel
{
    public class DataTablesFields : ObservableTable<DataTablesFields>
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FieldId { get; set; }
        public string FieldType { get; set; }
        public string FieldName { get; set; }
        public string DisplayName { get; set; }
        public int MaxLength { get; set; }
        public int Column { get; set; }
        public int Order { get; set; }
        public int AssessmentId { get; set; }
        public string TableName { get; set; }
        public string TableReferenceKey { get; set; }
        public string Options { get; set; }

        public static object CreateRecord(XmlNode node, int assessmentId, string tableName, string tableRefKey)
        {
            var record = new DataTablesFields();

            record.FieldId = SafeIntParse(XmlParser.GetFirstItemByTag(node, "id"));
            record.FieldType = XmlParser.GetFirstItemByTag(node, "type");
            record.FieldName = XmlParser.GetFirstItemByTag(node, "name");

            // If the field type is dropdown or radio then we need to store the options too
            if (record.FieldType.Equals("dropdown") || record.FieldType.Equals("radio"))
            {
                // The node belongs to another document, so it is deep-imported into a new
                // XmlDocument. OuterXml then holds the whole field node, children included, as the
                // options text.
                var optionNode = new XmlDocument();
                optionNode.AppendChild(optionNode.ImportNode(node, true));
                record.Options = optionNode.OuterXml;
            }

            // A null result gives MaxLength -1. Any other text is parsed, so non-numeric text such
            // as abc gives 0.
            var maxLength = XmlParser.GetFirstItemByTag(node, "max_length");
            if (maxLength != null)
            {
                record.MaxLength = SafeIntParse(maxLength);
            } else
            {
                record.MaxLength = -1;
            }

            record.DisplayName = XmlParser.GetFirstItemByTag(node, "display_name");
            record.Column = SafeIntParse(XmlParser.GetFirstItemByTag(node, "column"));
            record.Order = SafeIntParse(XmlParser.GetFirstItemByTag(node, "order"));
            record.AssessmentId = assessmentId;
            record.TableName = tableName;
            record.TableReferenceKey = tableRefKey;

            return record;
        }


        /// <summary>
        /// int.TryParse leaves result at 0 on failure, so null, empty or text such as 12a all yield
        /// 0 instead of throwing.
        /// </summary>
        public static int SafeIntParse(string sValue)
        {
            int result;

            int.TryParse(sValue, out result);
            return result;
        }

        public static string XmlTag()
        {
            return "Field";
        }

    }
}
