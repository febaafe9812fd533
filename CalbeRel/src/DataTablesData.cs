/*
 * Holds one cell of a data table: the value of one field (FieldId) in one row (RowId) of a named
 * table for an assessment. CreateRecord builds the record but does not save it, and JointDataTable
 * joins these rows with their field definitions to export them.
 */
using System.Xml;
using System.Runtime;
using DatabaseUtility;
using Android.Runtime;
using SQLite;
namespace CalbeRel
{
    public class DataTablesData : ObservableTable<DataTablesData>
    {
        [PrimaryKey, AutoIncrement, Column("_id")]
        public long UniqueId { get; set; }
        public int FieldId { get; set; }
        public string Value { get; set; }
        public int AssessmentId { get; set; }
        public long RowId { get; set; }
        public long RawId { get; set; }
        public bool isDeleted { get; set; }
        public string TableName { get; set; }

        public static object CreateRecord(string value, int fieldId, long rowId, int assessmentId, string tableName)
        {
            // RawId starts at -1 and isDeleted at false. When exporting, JointDataTable keys a row
            // by RowId, or by RawId negated when RowId is -1.
            var record = new DataTablesData()
            {
                Value = value,
                FieldId = fieldId,
                RowId = rowId,
                AssessmentId = assessmentId,
                TableName = tableName,
                RawId = -1,
                isDeleted = false
            };

            return record;
        }
        public long GetUniqueId()
        {
            return UniqueId;
        }

        public static string XmlTag()
        {
            return "field_";
        }

    }
}
